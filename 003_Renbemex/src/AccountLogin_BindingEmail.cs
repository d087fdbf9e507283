/*
 * Collects account, password and email, checks the input locally and sends a bind-email request. A
 * loading overlay stays up until the callback clears it, and a message chosen by the result is
 * then shown.
 */
using System;
using UnityEngine;

public class AccountLogin_BindingEmail : MonoBehaviour {

	public UIInput		m_objAccount;
	public UIInput		m_objPassword;
	public UIInput		m_objEmail;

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
		string password = m_objPassword.text;
		// Checks run in order and stop at the first failure: empty password, password under 4
		// characters, empty email; the account field is passed on unchecked.
		if (string.IsNullOrEmpty(password))
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_passwordEmpty");
			return;
		}
		if (password.Length < 4)
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_passwordLength");
			return;
		}
		string email = m_objEmail.text;
		if (string.IsNullOrEmpty(email))
		{
			RenbemexSDK.ShowAlphaMsgBox ("passport_emailEmpty");
			return;
		}
		UISystem.Instance.ShowLoading(this.gameObject);
		Renbemex.PassPort.BindEmailOutGame(account, password, email, delegate(Renbemex.CallbackData callback) { 
			UISystem.Instance.OnLoadOK(this.gameObject);
			
			if(callback.Success)
			{
				if (callback.data["returnCode"].Equals ("0"))
				{
					RenbemexSDK.ShowAlphaMsgBox ("passport_BindEmailOK");
				}
				else
				{
					// Any other code becomes a message key, e.g. code 12 gives passport_12.
					RenbemexSDK.ShowAlphaMsgBox ("passport_"+ callback.data["returnCode"].ToString ());
				}
			}
			else
			{
				// A res of -5 shows nothing; every other failure opens the network error box.
				if(callback.res != -5)
				{
					UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", 
						delegate(GameObject layer) {
						Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
						msgBox.Init("http_io", "dialog_sclose");
					});
				}
			}
		});
	}
	
	private void OnReturn()
	{
		UISystem.Instance.Backward(this.gameObject);
	}
}
