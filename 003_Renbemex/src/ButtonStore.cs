/*
 * Click handler that opens the store screen as a layer.
 */
using UnityEngine;

public class ButtonStore : MonoBehaviour {
    void OnClick()
    {
        UISystem.Instance.CreateLayer("Store/UIStore");
    }
}
