/*
 * Password-reset screen: OK sends the account name to the passport service's ForgetPwd. A loading
 * overlay covers the request and is hidden first in the reply. Code 0 shows the
 * "passport_FindPasswordOK" text, any other code shows "passport_" plus that code, and a transport
 * failure opens the generic error box.
 */
using UnityEngine;
using ProtoBuf;
using LitJson;

public class AccountLogin_findPassword : MonoBehaviour {

    public UIInput m_objAccount;

    void Start() {
	    UISprite[] uisprite = gameObject.transform.GetComponentsInChildren<UISprite>();
	    foreach (UISprite temp in uisprite) {
		    if (temp.atlas.name != "ui_text")
			    continue;
		    temp.MakePixelPerfect();
	    }
    }

    void OnClickOk() {
        string account = m_objAccount.text;
        // An empty name is rejected before any request, so no overlay is shown.
        if (string.IsNullOrEmpty(account)) {
            RenbemexSDK.ShowAlphaMsgBox("passport_accountEmpty");
            return;
        }

        UISystem.Instance.ShowLoading(base.gameObject);
        Renbemex.PassPort.ForgetPwd(account, delegate(Renbemex.CallbackData callback) {
            UISystem.Instance.OnLoadOK(base.gameObject);
            if (callback.Success) {
                if (!callback.data["returnCode"].Equals("0")) {
                    RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
                } else {
                    RenbemexSDK.ShowAlphaMsgBox("passport_FindPasswordOK");
                }
            } else {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                    Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                    msgBox.Init("http_io", "dialog_sclose");
                });
            }
        });
    }

    void OnReturn() {
	    UISystem.Instance.Backward(base.gameObject);
    }
}
