/*
 * Front screen of the account flow: each button handler opens another UI layer by path or steps
 * back, and Start resizes the text-atlas sprites. Registration goes through ShowPrivacy, which
 * opens the register layer directly. The other two privacy methods first show an agree/cancel box
 * and open the same register layer only when that box reports 1.
 */
using System;
using UnityEngine;

public class AccountLogin : MonoBehaviour {

	private void Start()
	{
		// 排版图文
		UISprite[] arrNode = gameObject.transform.GetComponentsInChildren<UISprite>();
		foreach(UISprite node in arrNode)
		{
			// Only sprites from the ui_text atlas are snapped to their native pixel size; all
			// others keep their scene scale.
			if(node.atlas.name != "ui_text")
			{
				continue;
			}
			
			node.MakePixelPerfect();
		}
	}

	private void OnLogin()
	{
		UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_Login");
	}
	
	private void OnRegister()
	{
		ShowPrivacy();
	}
	
	private void OnAccountManager()
	{
		UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountManager");
	}

	private void OnReturn()
	{
		UISystem.Instance.Backward(this.gameObject);
	}
	
	private void ShowMetroPrivacy()
	{
		string strLanguage = "Language/service_chs";
		ResourceSystem.Load(strLanguage,
			delegate(UnityEngine.Object asset) {
			TextAsset textAsset = (asset as TextAsset);
			string htmlStr = textAsset.text;
			// The text is copied out before the asset is unloaded, so the closure below still
			// holds it.
			Resources.UnloadAsset(textAsset);
			
			UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_HtmlMsgBox",
				delegate(GameObject layer) {
				
				Agree_Cancel_HtmlMsgBox msgBox = layer.GetComponent<Agree_Cancel_HtmlMsgBox>();
				msgBox.Init(htmlStr);
				msgBox.SetCallback(
					delegate(int ret) { 
						if(ret == 1)
						{
							UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_Register");
						}
					});
				});
		});
	}
	
	private void ShowWP8Privacy()
	{
		UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox",
			delegate(GameObject layer) {
			
			Agree_Cancel_MsgBox msgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
			msgBox.Init("policy_age");
			msgBox.SetCallback(
				delegate(int ret) { 
					if(ret == 1)
					{
						UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_Register");
					}
				});
		});
	}

	private void ShowPrivacy()
	{
		UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_Register");
	}
}
