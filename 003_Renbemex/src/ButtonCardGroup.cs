/*
 * Click handler that opens the card group screen as a layer.
 */
using UnityEngine;

public class ButtonCardGroup : MonoBehaviour {
    void OnClick()
    {
        UISystem.Instance.CreateLayer("CardGroup/CardGroup");
    }
}
