/*
 * On click, destroys this object's message box, then opens recharge.
 */
using UnityEngine;

public class ChargeButton : MonoBehaviour {

    void OnClick()
    {
        UISystem.Instance.DestroyMessageBox(gameObject);
        UISystem.Instance.CreateLayer("Store/Recharge");
    }
}
