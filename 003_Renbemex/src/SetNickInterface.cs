/*
 * Nickname and sex selection for a new account. OnLoad loads the last-name, male and female name
 * tables for the current language one after another, selects male, and reports lost point 1.
 * OnClickStart checks the name and posts EditNickName with the sex and any invitation code. On
 * success the device is marked loginedGame, lost point 2 is reported and the update scene loads;
 * Master-based login first needs a Pcheck. Update lifts the panel while the name field has focus.
 */
using System;
using LitJson;
using UnityEngine;

public class SetNickInterface : MonoBehaviour
{
	public UISprite m_objWomanBackground;

	public UISprite m_objManBackground;

	public UISprite m_objIconSex;

	public UIInput m_objName;

	public UIInput m_objCode;

	public GameObject m_objRandomButton;

	public GameObject m_objLeft;

	public GameObject m_objRight;

	/// <summary>
	/// Each table is JSON with a name array. A table stays null until its load finishes, and a
	/// missing file stops the chain, so later tables stay null too.
	/// </summary>
	private JsonData m_objLastNameTable;

	private JsonData m_objManNameTable;

	private JsonData m_objWomanNameTable;

	/// <summary>
	/// 0 is male and 1 is female; the value is posted as the Sex field.
	/// </summary>
	private int m_n32Sex;

	/// <summary>
	/// Vertical local position used while the name input has focus.
	/// </summary>
	public float m_fKeyboardHeight = 250f;

	private void OnLoad(UISystem.LoadOperation op)
	{
		this.m_objCode.text = string.Empty;
		if (GameClient.Instance.m_strLanguage == "chs")
		{
			// The random-name button is shown only for chs.
			this.m_objRandomButton.SetActive(true);
		}
		string path = "last_name_" + Singleton<LanguageSystem>.Instance.CurrentLanguage;
		ResourceSystem.Load("Language/" + path, delegate(UnityEngine.Object asset)
		{
			if (asset == null)
			{
				return;
			}
			TextAsset textAsset = asset as TextAsset;
			this.m_objLastNameTable = JsonMapper.ToObject(textAsset.text);
			Resources.UnloadAsset(textAsset);
			// Each load starts inside the previous callback, so the order is always last names,
			// then male names, then female names.
			path = "man_name_" + Singleton<LanguageSystem>.Instance.CurrentLanguage;
			ResourceSystem.Load("Language/" + path, delegate(UnityEngine.Object asset1)
			{
				if (asset1 == null)
				{
					return;
				}
				textAsset = (asset1 as TextAsset);
				this.m_objManNameTable = JsonMapper.ToObject(textAsset.text);
				Resources.UnloadAsset(textAsset);
				path = "woman_name_" + Singleton<LanguageSystem>.Instance.CurrentLanguage;
				ResourceSystem.Load("Language/" + path, delegate(UnityEngine.Object asset2)
				{
					if (asset2 == null)
					{
						return;
					}
					textAsset = (asset2 as TextAsset);
					this.m_objWomanNameTable = JsonMapper.ToObject(textAsset.text);
					Resources.UnloadAsset(textAsset);
				});
			});
		});
		// Male is selected each time the layer loads.
		this.OnClickMan();
		WWWForm form = new WWWForm();
		form.AddField("LostPoint", "1");
		HttpClient.Instance.Request("user.php?do=EditLostPoint", form, new HttpClient.OnResponse(this.OnAckLostPoint));
	}

	private void OnAckLostPoint(Response res)
	{
		DebugLog.Log("Receive Lost Point ");
	}

	private void Update()
	{
		// Runs every frame. While the name field is selected, the panel moves up to
		// m_fKeyboardHeight and the side objects hide; otherwise the panel returns to y 0.
		Vector3 localPosition = base.transform.localPosition;
		if (this.m_objName.selected)
		{
			localPosition.y = this.m_fKeyboardHeight;
			this.m_objLeft.SetActive(false);
			this.m_objRight.SetActive(false);
		}
		else
		{
			this.m_objLeft.SetActive(true);
			this.m_objRight.SetActive(true);
			localPosition.y = 0f;
		}
		base.transform.localPosition = localPosition;
	}

	private void OnClickStart()
	{
		// A false result from Common.CheckStringIllegal, checked against the label's font, shows
		// login_gameNameErr and sends no request.
		if (!Common.CheckStringIllegal(this.m_objName.text, this.m_objName.label.font))
		{
			RenbemexSDK.ShowAlphaMsgBox("login_gameNameErr");
			return;
		}
		WWWForm form = new WWWForm();
		form.AddField("NickName", this.m_objName.text);
		// The invitation code is sent only when it is not empty.
		if (!string.IsNullOrEmpty(UserPassportData.Invitation))
		{
			form.AddField("InviteCode", UserPassportData.Invitation);
		}
		form.AddField("Sex", this.m_n32Sex.ToString());
		HttpClient.Instance.Request("user.php?do=EditNickName", form, new HttpClient.OnResponse(this.OnAckEnterGame));
		UISystem.Instance.ShowLoading(base.gameObject);
	}

	private void OnAckEnterGame(Response res)
	{
		UISystem.Instance.OnLoadOK(base.gameObject);
		if (!res.Success)
		{
			// A failed request clears the typed name so the player enters a new one.
			this.m_objName.text = string.Empty;
		}
		else if (GameClient.Instance.m_LoginType == GameClient.LoginType.Login_Master)
		{
			// Master-based login needs a successful Pcheck before leaving, and a failed Pcheck
			// also clears the name.
			Master.Pcheck(delegate(Response retPcheck)
			{
				UISystem.Instance.OnLoadOK(base.gameObject);
				if (!retPcheck.Success)
				{
					this.m_objName.text = string.Empty;
				}
				else
				{
					UISystem.Instance.OnLoadOK(base.gameObject);
					PlayerPrefs.SetString("loginedGame", "true");
					PlayerPrefs.Save();
					WWWForm form = new WWWForm();
					form.AddField("LostPoint", "2");
					// No callback is passed, so the response is not handled.
					HttpClient.Instance.Request("user.php?do=EditLostPoint", form, null);
					GameClient.Instance.LoadScene("update");
				}
			});
		}
		else
		{
			PlayerPrefs.SetString("loginedGame", "true");
			PlayerPrefs.Save();
			WWWForm form = new WWWForm();
			form.AddField("LostPoint", "2");
			HttpClient.Instance.Request("user.php?do=EditLostPoint", form, null);
			GameClient.Instance.LoadScene("update");
			DebugLog.LogWarning("--------Register-----------");
			// The Register event is tracked only on this non-Master path.
			MATPlugins.MATtrackAction(MATPlugins.EventID.Register, 0.0, null);
		}
	}

	/// <summary>
	/// Sets sex 1 and swaps the backgrounds, so the chosen side gets the _2 sprite. In chs a new
	/// random name for that sex is generated.
	/// </summary>
	private void OnClickWoman()
	{
		this.m_n32Sex = 1;
		this.m_objManBackground.spriteName = "background_male_1";
		this.m_objWomanBackground.spriteName = "background_female_2";
		this.m_objIconSex.spriteName = "nichengnv";
		this.m_objWomanBackground.MakePixelPerfect();
		this.m_objManBackground.MakePixelPerfect();
		if (GameClient.Instance.m_strLanguage == "chs")
		{
			this.OnClickRandom();
		}
	}

	private void OnClickRandom()
	{
		// Joins a random last name with a random given name from the table for the current sex.
		// Integer Random.Range excludes its upper bound, e.g. Range(0, 5) picks 0 to 4 for a
		// five-entry array.
		string nickName = this.m_objLastNameTable["name"][UnityEngine.Random.Range(0, this.m_objLastNameTable["name"].Count)].ToString();
		if (this.m_n32Sex == 0)
		{
			nickName += this.m_objManNameTable["name"][UnityEngine.Random.Range(0, this.m_objManNameTable["name"].Count)].ToString();
		}
		else
		{
			nickName += this.m_objWomanNameTable["name"][UnityEngine.Random.Range(0, this.m_objWomanNameTable["name"].Count)].ToString();
		}
		this.m_objName.text = nickName;
	}

	/// <summary>
	/// Mirror of OnClickWoman: sets sex 0 and gives the _2 background to the male side.
	/// </summary>
	private void OnClickMan()
	{
		this.m_n32Sex = 0;
		this.m_objIconSex.spriteName = "nichengnan";
		this.m_objManBackground.spriteName = "background_male_2";
		this.m_objWomanBackground.spriteName = "background_female_1";
		this.m_objWomanBackground.MakePixelPerfect();
		this.m_objManBackground.MakePixelPerfect();
		if (GameClient.Instance.m_strLanguage == "chs")
		{
			this.OnClickRandom();
		}
	}
}
