/*
 * Validates account, old password and a twice-entered new password, then sends a change-password
 * request under a loading overlay and reports the result as a keyed message. A nonzero returnCode
 * is shown as passport_ plus the code, and any failed call opens the network error box.
 */
using System;
using UnityEngine;

public class AccountLogin_ChangePassword : MonoBehaviour
{
	public UIInput		m_objAccount;
	public UIInput		m_objPassword1;
	public UIInput		m_objPassword2;
	public UIInput		m_objPasswordOld;

	private void Start()
	{
		// 排版图文
		UISprite[] arrNode = gameObject.transform.GetComponentsInChildren<UISprite>();
		foreach(UISprite node in arrNode)
		{
			if(node.atlas.name != "ui_text")
			{
				continue;
			}
			
			node.MakePixelPerfect();
		}
	}
	
	private void OnClickOk()
	{	
		string account = m_objAccount.text;
		// Account must be non-empty and at least 4 characters; each check shows its own key and
		// returns, so only the first problem is reported.
		if (string.IsNullOrEmpty(account))
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_accountEmpty");
			return;
		}
		if(account.Length < 4)
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_nameLength");
			return;
		}
		string oldpassword = m_objPasswordOld.text;
		if (string.IsNullOrEmpty(oldpassword))
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_passwordEmpty");
			return;
		}
		
		string password1 = m_objPassword1.text;
		if (string.IsNullOrEmpty(password1))
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_newpassword");
			return;
		}
		// Only the new password has a length rule; the old one just needs to be non-empty.
		if (password1.Length < 4)
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_passwordLength");
			return;
		}
		string password2 = m_objPassword2.text;
		if (string.IsNullOrEmpty(password2))
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_passwordagain");
			return;
		}
		// Both entries must match exactly, e.g. abcd and abcD are rejected.
		if(password1 != password2)
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_pwdNotSame");
			return;
		}
		
		UISystem.Instance.ShowLoading(this.gameObject);
		Renbemex.PassPort.ChangePwd(account, oldpassword, password1, delegate(Renbemex.CallbackData callback) { 
			UISystem.Instance.OnLoadOK(this.gameObject);
			
			if(callback.Success)
				{
				if (callback.data["returnCode"].Equals ("0"))
					{
					RenbemexSDK.ShowAlphaMsgBox ("passport_ChgPasswordOK");
					}
				else
					{
						RenbemexSDK.ShowAlphaMsgBox ("passport_"+ callback.data["returnCode"].ToString ());
					}
				}
			else
			{
				UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", 
					delegate(GameObject layer) {
					Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
					msgBox.Init("http_io", "dialog_sclose");
				});
			}
		});
	}
	
	private void OnReturn()
	{
		UISystem.Instance.Backward(this.gameObject);
	}
}
