/*
 * Drives the login screen through a chain of asynchronous logins that ends in the update scene.
 * Start reads config.cfg through the platform layer. PTMReadFileCallback stores the service URLs
 * and locale in GameClient and initializes the channel SDK; PTMInitCallback may then log in
 * without a click. Device-id, Facebook, VK and platform-account logins all reach
 * GameServerLogin.Login. OnLogin or OnMasterLogin then send the account either to nickname setup
 * or to GetUserinfo and the update scene. Most failure branches call OnLoadOK, so the loading
 * overlay closes and the screen can be used again.
 */
using System;
using LitJson;
using UnityEngine;

public class LoginRegisterUI : MonoBehaviour
{
	public GameObject m_objFacebook;

	public GameObject m_objVK;

	public GameObject m_objUIID;

	public GameObject m_objAccount;

	/// <summary>
	/// Set only in PTMInitCallback; until then an account-login click in Master mode shows the
	/// loading overlay but starts no platform login.
	/// </summary>
	private bool beSDKInit;

	private void Start()
	{
		// A missing logger is only reported, and startup continues.
		if (DebugLog.Instance == null)
		{
			Debug.LogError("DebugLog Init Failed");
		}
		// The string arguments name the receiver and this class's PTMReadFileCallback, so renaming
		// that method requires changing the string too.
		Platform.Platform.GetInstance().ReadFile("config.cfg", "LoginRegister", "PTMReadFileCallback");
		// Master login shows only the account object and device-id login shows both; any other
		// login type leaves both as they were set in the scene.
		if (GameClient.Instance.m_LoginType == GameClient.LoginType.Login_Master)
		{
			this.m_objAccount.SetActive(true);
			this.m_objUIID.SetActive(false);
		}
		else if (GameClient.Instance.m_LoginType == GameClient.LoginType.Login_UIID)
		{
			this.m_objAccount.SetActive(true);
			this.m_objUIID.SetActive(true);
		}
		// Sprites from the ui_text atlas are resized to their source pixel dimensions.
		UISprite[] componentsInChildren = base.gameObject.transform.GetComponentsInChildren<UISprite>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			UISprite sprite = componentsInChildren[i];
			if (sprite.atlas.name == "ui_text")
			{
				sprite.MakePixelPerfect();
			}
		}
	}

	private void OnLoad(UISystem.LoadOperation op)
	{
		// ShowPrivacy returns false as written, so this check never ends OnLoad early.
		if (this.ShowPrivacy())
		{
			return;
		}
		// Auto-login runs only in device-id mode with a stored game key. bInLoading keeps the
		// layer loading until a later callback calls OnLoadOK or loads a scene.
		if (GameClient.Instance.m_LoginType == GameClient.LoginType.Login_UIID && UserPassportData.hasLoginGameKey())
		{
			GameServerLogin.Login(new HttpClient.OnResponse(this.OnLogin));
			op.bInLoading = true;
		}
	}

	private void OnRefresh(UISystem.LoadOperation op)
	{
		this.ShowPrivacy();
	}

	private void OnClickUDIDLogin()
	{
		this.UDIDLogin();
	}

	private void UDIDLogin()
	{
		UISystem.Instance.ShowLoading(base.gameObject);
		Renbemex.PassPort.LoginByUdid(delegate(Renbemex.CallbackData callback)
		{
			// Three outcomes follow a successful call. A non-zero returnCode shows a message keyed
			// passport_ plus the code, e.g. code 5 shows passport_5. A non-null returnObjs goes on
			// to game-server login. Anything else retries with the overlay still up.
			if (callback.Success)
			{
				if (!callback.data["returnCode"].Equals("0"))
				{
					UISystem.Instance.OnLoadOK(base.gameObject);
					RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
				}
				else if (callback.data.Contains("returnObjs") && callback.data["returnObjs"] != null)
				{
					GameServerLogin.Login(new HttpClient.OnResponse(this.OnLogin));
				}
				else
				{
					DebugLog.Log("New UDID incoming! Wait for 3 seconds to relogin");
					// Invoke finds the method by its name, so this string must match UDIDLogin.
					// Retries repeat every 3 seconds until returnObjs appear or a call fails.
					base.Invoke("UDIDLogin", 3f);
				}
			}
			else
			{
				// A failed call closes the overlay and shows the http_io message.
				UISystem.Instance.OnLoadOK(base.gameObject);
				this.ShowPrivacy();
				UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
				{
					Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
					msgBox.Init("http_io", "dialog_sclose");
				});
			}
		});
	}

	private void OnLogin(Response ret)
	{
		// This failure path closes the overlay without showing a message box.
		if (!ret.Success)
		{
			UISystem.Instance.OnLoadOK(base.gameObject);
			this.ShowPrivacy();
			return;
		}
		// An isSetNick of 0 fetches user info and then moves to the update scene, and any other
		// value opens nickname setup. The field must parse as an integer, or int.Parse throws.
		if (int.Parse(ret.Data["isSetNick"].ToString()) == 0)
		{
			// The overlay stays up, and OnCheckVersion either loads the update scene or closes it.
			HttpClient.Instance.Request("user.php?do=GetUserinfo", null, new HttpClient.OnResponse(this.OnCheckVersion));
			return;
		}
		UISystem.Instance.OnLoadOK(base.gameObject);
		UISystem.Instance.CreateLayer("LoginRegister/SetNickUI");
	}

	private void OnClickAccountLogin()
	{
		if (GameClient.Instance.m_LoginType == GameClient.LoginType.Login_Master)
		{
			UISystem.Instance.ShowLoading(base.gameObject);
			if (this.beSDKInit)
			{
				Platform.Platform.GetInstance().Login("PTMLoginCallback");
			}
		}
		else if (GameClient.Instance.m_LoginType == GameClient.LoginType.Login_UIID)
		{
			// Device-id mode opens a separate account-login layer instead of using the SDK.
			UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin");
		}
	}

	/// <summary>
	/// With a stored game key, the platform login starts here right after SDK init, without a
	/// click.
	/// </summary>
	private void PTMInitCallback(string info)
	{
		DebugLog.Log("PTMInitCallback");
		this.beSDKInit = true;
		if (UserPassportData.hasLoginGameKey())
		{
			UISystem.Instance.ShowLoading(base.gameObject);
			Platform.Platform.GetInstance().Login("PTMLoginCallback");
		}
	}

	/// <summary>
	/// Each key that is absent becomes an empty string. A key that is present must hold a JSON
	/// string, because LitJson's explicit string cast throws otherwise.
	/// </summary>
	private void PTMReadFileCallback(string info)
	{
		DebugLog.Log("PTMReadFileCallback");
		JsonData jsonData = JsonMapper.ToObject(info);
		string passport = (!jsonData.Contains("Passport")) ? string.Empty : ((string)jsonData["Passport"]);
		string passportPay = (!jsonData.Contains("PassportPay")) ? string.Empty : ((string)jsonData["PassportPay"]);
		string gameName = (!jsonData.Contains("GameName")) ? string.Empty : ((string)jsonData["GameName"]);
		string origin = (!jsonData.Contains("Origin")) ? string.Empty : ((string)jsonData["Origin"]);
		string plat = (!jsonData.Contains("Plat")) ? string.Empty : ((string)jsonData["Plat"]);
		string locale = (!jsonData.Contains("Locale")) ? string.Empty : ((string)jsonData["Locale"]);
		string language = (!jsonData.Contains("Language")) ? string.Empty : ((string)jsonData["Language"]);
		string master = (!jsonData.Contains("Master")) ? string.Empty : ((string)jsonData["Master"]);
		string platform = (!jsonData.Contains("Platform")) ? string.Empty : ((string)jsonData["Platform"]);
		string channel = (!jsonData.Contains("Channel")) ? string.Empty : ((string)jsonData["Channel"]);
		GameClient.Instance.m_strPassPortLoginURL = passport;
		GameClient.Instance.m_strPassPortPayURL = passportPay;
		GameClient.Instance.m_strMasterLoginURL = master;
		GameClient.Instance.m_strGameName = gameName;
		GameClient.Instance.m_strLocale = locale;
		GameClient.Instance.m_strLanguage = language;
		GameClient.Instance.m_strOrigin = origin;
		GameClient.Instance.m_strChannel = channel;
		// The plat value goes to UserPassportData, not to GameClient.
		UserPassportData.m_plat = plat;
		// Only Android with one of the two listed channel values calls Init. Any other channel or
		// platform leaves the SDK uninitialized here, so beSDKInit stays false.
		if (platform == "Android")
		{
			DebugLog.Log("Android");
			if (channel == "TXWY")
			{
				DebugLog.Log("TXWY");
				GameClient.Instance.m_PlatType = GameClient.PlatType.Plat_TXWY;
				// Init reports back through the method named PTMInitCallback on the LoginRegister
				// receiver.
				Platform.Platform.GetInstance().Init("txwy", "TXWY_APP_ID", "TXWY_APP_KEY", string.Empty, "LoginRegister", "PTMInitCallback");
			}
			else if (channel == "KingSoft")
			{
				DebugLog.Log("KingSoft");
				GameClient.Instance.m_PlatType = GameClient.PlatType.Plat_Kingsoft;
				Platform.Platform.GetInstance().Init("kingsoft", "KINGSOFT_APP_ID", "KINGSOFT_APP_KEY", string.Empty, "LoginRegister", "PTMInitCallback");
			}
		}
		else
		{
			DebugLog.LogError("It's not android platform");
		}
	}

	private void PTMLoginCallback(string info)
	{
		DebugLog.Log("PTMLoginCallback");
		JsonData jsonData = JsonMapper.ToObject(info);
		// A missing status reads as 0, the success code, so the data field then decides the
		// outcome.
		int status = (!jsonData.Contains("status")) ? 0 : int.Parse(jsonData["status"].ToString());
		string errorMsg = (!jsonData.Contains("errorMsg")) ? string.Empty : jsonData["errorMsg"].ToString();
		string data = (!jsonData.Contains("data")) ? string.Empty : jsonData["data"].ToString();
		DebugLog.Log("status = " + status);
		DebugLog.Log("errorMsg = " + errorMsg);
		// Status 0 logs in to Master with uid and uname, -1 only closes the loading screen, and
		// other codes log and close it too.
		if (status == 0)
		{
			if (!string.IsNullOrEmpty(data))
			{
				JsonData dataJson = JsonMapper.ToObject(data);
				// The uid and uname values are forwarded as read, and a missing one becomes an
				// empty string.
				string uid = (!dataJson.Contains("uid")) ? string.Empty : dataJson["uid"].ToString();
				string pass = (!dataJson.Contains("uname")) ? string.Empty : dataJson["uname"].ToString();
				Master.Login(new HttpClient.OnResponse(this.OnMasterLogin), uid, pass);
			}
			else
			{
				DebugLog.LogError("data is empty");
			}
		}
		else if (status == -1)
		{
			UISystem.Instance.OnLoadOK(base.gameObject);
		}
		else
		{
			DebugLog.LogError("Login failed errmsg: " + errorMsg);
			UISystem.Instance.OnLoadOK(base.gameObject);
		}
	}

	/// <summary>
	/// Logout results from the platform are only logged.
	/// </summary>
	private void PTMLoginOutCallback(string info)
	{
		DebugLog.Log("PTMLoginOutCallback");
		DebugLog.Log("info = " + info);
	}

	/// <summary>
	/// Pay results from the platform are only logged.
	/// </summary>
	private void PTMPayCallback(string info)
	{
		DebugLog.Log("PTMPayCallback");
		DebugLog.Log("info = " + info);
	}

	private void OnClickFacebookLogin()
	{
		Singleton<RenbemexSDK>.Instance.GetOAuth_Facebook(delegate(int retgetoauth)
		{
			// The loading overlay appears only when OAuth returns 0; any other code shows
			// passport_svrerror.
			if (retgetoauth == 0)
			{
				UISystem.Instance.ShowLoading(base.gameObject);
				this.LoginGameByFacebook();
			}
			else
			{
				RenbemexSDK.ShowAlphaMsgBox("passport_svrerror");
			}
		});
	}

	/// <summary>
	/// Routes a Master login response. A failure, or a reply without current, closes the overlay. A
	/// new account goes through Pselect and game-server login to nickname setup. A returning
	/// account goes through game-server login and GetUserinfo.
	/// </summary>
	private void OnMasterLogin(Response ret)
	{
		if (!ret.Success)
		{
			UISystem.Instance.OnLoadOK(base.gameObject);
			this.ShowPrivacy();
			return;
		}
		DebugLog.Log(ret.Data.ToJson());
		// A reply without current is handled as an I/O failure.
		if (!ret.Data.Contains("current"))
		{
			UISystem.Instance.OnLoadOK(base.gameObject);
			this.ShowPrivacy();
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
			{
				Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
				msgBox.Init("http_io", "dialog_sclose");
			});
			UISystem.Instance.OnLoadOK(base.gameObject);
		}
		else if ((bool)ret.Data["new"])
		{
			Master.Pselect(delegate(Response retPselect)
			{
				DebugLog.Log("GameClient.Instance.MLogin.Pselect bak");
				// Pselect success is judged by Status equal to 1, not by Success.
				if (retPselect.Status != 1)
				{
					UISystem.Instance.OnLoadOK(base.gameObject);
					this.ShowPrivacy();
					UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
					{
						Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
						msgBox.Init("http_io", "dialog_sclose");
					});
				}
				else
				{
					DebugLog.Log("   -- retPselect.Success");
					GameServerLogin.Login(delegate(Response retMpLogin)
					{
						DebugLog.Log("GameClient.Instance.MLogin.MpLogin bak");
						if (!retMpLogin.Success)
						{
							UISystem.Instance.OnLoadOK(base.gameObject);
							this.ShowPrivacy();
							UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
							{
								Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
								msgBox.Init("http_io", "dialog_sclose");
							});
						}
						else
						{
							UISystem.Instance.OnLoadOK(base.gameObject);
							UISystem.Instance.CreateLayer("LoginRegister/SetNickUI");
						}
					});
				}
			});
		}
		else
		{
			// Returning accounts skip nickname setup and load the update scene once GetUserinfo
			// succeeds; a failed GetUserinfo closes the loading screen.
			GameServerLogin.Login(delegate(Response retMpLogin)
			{
				if (!retMpLogin.Success)
				{
					UISystem.Instance.OnLoadOK(base.gameObject);
					this.ShowPrivacy();
					UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
					{
						Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
						msgBox.Init("http_io", "dialog_sclose");
					});
				}
				else
				{
					HttpClient.Instance.Request("user.php?do=GetUserinfo", null, delegate(Response retInfo)
					{
						if (retInfo.Success)
						{
							GameClient.Instance.LoadScene("update");
						}
						else
						{
							UISystem.Instance.OnLoadOK(base.gameObject);
						}
					});
				}
			});
		}
	}

	/// <summary>
	/// After the SDK returns 0, this method runs again by name every 3 seconds until a game key is
	/// stored, repeating the SDK call each time. Then game-server login starts, and OnLogin handles
	/// the result.
	/// </summary>
	private void LoginGameByFacebook()
	{
		Singleton<RenbemexSDK>.Instance.LoginGameByFacebook(delegate(int ret)
		{
			if (ret == 0)
			{
				if (!UserPassportData.hasLoginGameKey())
				{
					base.Invoke("LoginGameByFacebook", 3f);
				}
				else
				{
					UISystem.Instance.ShowLoading(base.gameObject);
					GameServerLogin.Login(new HttpClient.OnResponse(this.OnLogin));
				}
			}
			else
			{
				UISystem.Instance.OnLoadOK(base.gameObject);
			}
		});
	}

	private void OnClickVKLogin()
	{
		// Each retry re-runs this whole handler, including the SDK call, every 3 seconds until a
		// game key exists. Unlike the Facebook path, no loading overlay is shown here.
		Singleton<RenbemexSDK>.Instance.LoginGameByVK(delegate(int ret)
		{
			if (ret == 0)
			{
				if (!UserPassportData.hasLoginGameKey())
				{
					base.Invoke("OnClickVKLogin", 3f);
				}
				else
				{
					GameServerLogin.Login(new HttpClient.OnResponse(this.OnLogin));
				}
			}
			else
			{
				UISystem.Instance.OnLoadOK(base.gameObject);
			}
		});
	}

	private void OnCheckVersion(Response ret)
	{
		// On success the overlay is left up, because the update scene replaces this one; on
		// failure it is closed.
		if (ret.Success)
		{
			GameClient.Instance.LoadScene("update");
		}
		else
		{
			UISystem.Instance.OnLoadOK(base.gameObject);
		}
	}

	/// <summary>
	/// Until PlayerPrefs holds loginedGame, shows the terms text from Language/service_chs with
	/// agree and cancel buttons; SetNickInterface sets that key. Agreeing starts device-id login
	/// and cancelling quits the application. Returns true when the dialog was opened, so the caller
	/// can stop its own flow.
	/// </summary>
	private bool ShowMetroPrivacy()
	{
		if (!PlayerPrefs.HasKey("loginedGame"))
		{
			string path = "Language/service_chs";
			ResourceSystem.Load(path, delegate(UnityEngine.Object asset)
			{
				TextAsset textAsset = asset as TextAsset;
				// The text is kept in htmlStr before the asset is unloaded, and the message box
				// uses that copy.
				string htmlStr = textAsset.text;
				Resources.UnloadAsset(textAsset);
				UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_HtmlMsgBox", delegate(GameObject layer)
				{
					Agree_Cancel_HtmlMsgBox msgBox = layer.GetComponent<Agree_Cancel_HtmlMsgBox>();
					msgBox.Init(htmlStr);
					msgBox.SetCallback(delegate(int ret)
					{
						if (ret == 1)
						{
							this.UDIDLogin();
						}
						else
						{
							Application.Quit();
						}
					});
				});
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// Works like ShowMetroPrivacy, but shows the policy_age text key instead of loading a file.
	/// </summary>
	private bool ShowWP8Privacy()
	{
		if (!PlayerPrefs.HasKey("loginedGame"))
		{
			UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", delegate(GameObject layer)
			{
				Agree_Cancel_MsgBox msgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
				msgBox.Init("policy_age");
				msgBox.SetCallback(delegate(int ret)
				{
					if (ret == 1)
					{
						this.UDIDLogin();
					}
					else
					{
						Application.Quit();
					}
				});
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows nothing and returns false, so OnLoad, OnRefresh and the failure paths carry on as if
	/// no dialog were needed.
	/// </summary>
	private bool ShowPrivacy()
	{
		return false;
	}
}
