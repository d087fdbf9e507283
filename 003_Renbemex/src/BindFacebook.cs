using UnityEngine;

/// <summary>
/// Facebook binding, opened from the settings screen: binds the player's passport account (its
/// password asked) to the Facebook user through RenbemexSDK, or unbinds it, and shows the bind
/// state that the settings screen reads when it comes back on top.
/// </summary>
public class BindFacebook : MonoBehaviour
{
	public UIInput m_objPassword;
	public StringIDLabel m_strLabelState;

	void OnLoad(UISystem.LoadOperation op)
	{
		ShowState();
	}

	void ShowState()
	{
		m_strLabelState.stringID = UserPassportData.isBindType("facebook") ? "bindFacebook_bound" : "bindFacebook_unbound";
	}

	void OnClickBind()
	{
		Bind(true);
	}

	void OnClickUnbind()
	{
		Bind(false);
	}

	/// <summary>A refusal is shown by RenbemexSDK; a success is kept in the stored passport.</summary>
	void Bind(bool bind)
	{
		string password = m_objPassword.text;
		if (string.IsNullOrEmpty(password))
		{
			RenbemexSDK.ShowAlphaMsgBox("passport_passwordEmpty");
			return;
		}
		CallbackInt done = delegate(int ret)
		{
			if (ret != 0)
				return;
			UserPassportData.writeBindType(bind ? "facebook" : string.Empty);
			ShowState();
		};
		if (bind)
			Singleton<RenbemexSDK>.Instance.BandFacebook(password, done);
		else
			Singleton<RenbemexSDK>.Instance.UnBandFacebook(password, done);
	}

	void OnReturn()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
