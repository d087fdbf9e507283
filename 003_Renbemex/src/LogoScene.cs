/*
 * Logo screen. Start shows the version text and turns off background music when outside media is
 * playing. OnFadeIn starts the text tween and makes the background clickable. A click loads the
 * login scene and tracks an Open event.
 */
using UnityEngine;

public class LogoScene : MonoBehaviour
{
	public TweenColor m_pobjText;

	public UITexture m_pobjBackground;

	public UILabel m_pobjVersion;

	private void Start()
	{
		string text = "ver: " + GameClient.Instance.m_strGameVersion + " Build: " + GameClient.Instance.m_strBuildTime;
		// Languages other than ru also get the support contact line.
		if (GameClient.Instance.m_strLanguage != "ru")
		{
			text = text + "\nContact: " + GameClient.Instance.m_strSupportEmail;
		}
		this.m_pobjVersion.text = text;
		if (GameClient.Instance.Connector.MediaIsOutsidePlaying())
		{
			AudioSystem.DisableBGM = true;
		}
		if (!PlayerPrefs.HasKey("InstallGame"))
		{
			PlayerPrefs.SetString("InstallGame", "true");
		}
	}

	private void OnFadeIn()
	{
		this.m_pobjText.Play(true);
		this.m_pobjBackground.collider.enabled = true;
	}

	private void OnClick()
	{
		// Disabling the collider first blocks repeated clicks while the scene loads.
		this.m_pobjBackground.collider.enabled = false;
		GameClient.Instance.LoadScene("login");
		MATPlugins.MATtrackAction(MATPlugins.EventID.Open, 0.0, null);
	}
}
