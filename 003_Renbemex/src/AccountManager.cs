/*
 * Account menu whose buttons open the e-mail binding, password change and password-reset layers
 * through CreateLayer by prefab path, and whose return button closes it with Backward; Start snaps
 * the "ui_text" sprites to pixel size.
 */
using UnityEngine;

public class AccountManager : MonoBehaviour {

    void Start() {
        UISprite[] uisprite = gameObject.transform.GetComponentsInChildren<UISprite>();
        foreach (UISprite temp in uisprite) {
            if (temp.atlas.name != "ui_text")
                continue;
            temp.MakePixelPerfect();
        }
    }

    void OnBindingEmail() {
        UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_BindingEmail");
    }

    void OnChangePassword() {
        UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_ChangePassword");
    }

    void OnFindPassword() {
        UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_findPassword");
    }

    void OnReturn() {
        UISystem.Instance.Backward(base.gameObject);
    }
}
