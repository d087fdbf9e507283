/*
 * Blog tab of the activity pages. It sets its own tab sprite and swaps the logo sprite for
 * English. Its buttons either leave for a sibling page or pop up a share message box filled with
 * the user's invite code.
 */
using UnityEngine;

public class SoftBlogInterface : MonoBehaviour {
	
	public GameObject m_objSoftBlogMsgBoxPrefab;
	public UISprite m_objbackground_button_SoftBlog;
	public UISprite m_uiSpriteBlogLogo;

	private void Start()
	{
		m_objbackground_button_SoftBlog.spriteName = "button_rect_blue";
		// Only "en" changes the logo; every other language keeps the prefab's sprite.
		if (Singleton<LanguageSystem>.Instance.CurrentLanguage == "en")
		{
			m_uiSpriteBlogLogo.spriteName = "link_facebook";
		}
	}

	private void OnClickSignAward()
	{
		UISystem.Instance.Backward(gameObject);
		UISystem.Instance.CreateLayer("Activity/SignAwardInterface");
	}

	private void OnClickActivity()
	{
		UISystem.Instance.Backward(gameObject);
		UISystem.Instance.CreateLayer("Activity/ActivityInterface", 
		delegate(GameObject layer)
		{
			layer.GetComponent<ActivityInterface>().Enter();
		});
	}

	private void OnClickBuy()
	{		
		UISystem.Instance.Backward(gameObject);
        UISystem.Instance.CreateLayer("Store/Recharge");
	}

	private void OnClickClose()
	{		
		UISystem.Instance.Backward(gameObject);
	}

	private void OnClickSoftBlog()
	{
	}

	private void OnClickPopSoftBlog()
	{
		// The box opens over this layer instead of replacing it, so no Backward call comes first.
		UISystem.Instance.CreateMessageBox("CommonWindows/SoftBlogMsgBox", delegate(GameObject layer)
		{
			SoftBlogMsgBox msgBox = layer.GetComponent<SoftBlogMsgBox>();
			msgBox.Init("Push_weibo1", new string[] { UserData.Instance.Info.InviteCode });
		});
	}
}
