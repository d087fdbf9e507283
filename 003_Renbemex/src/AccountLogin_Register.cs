/*
 * Registration screen for a passport account. OnLoad fetches the game-server list, whether a
 * captcha is needed and a recommended server, and shows the server picker only on the Windows
 * player or in the editor. OnRegister validates the input and resolves a server ID from an invite
 * code or the picked server. It then runs CheckCaptcha, asks the passport service about the name
 * and calls RegistUserName. A successful registration stores the passport data through
 * savePassPort and logs into the game server, with OnLogin choosing the next screen. The fields
 * shared across these calls are the server list, the selected server ID and the current captcha
 * challenge.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class AccountLogin_Register : MonoBehaviour {

    /// <summary>
    /// Update lifts the window to this y while the invite-code input is selected, and 100 less
    /// while the captcha answer is selected, so the input stays clear of the keyboard.
    /// </summary>
    public float m_fKeyboardHeight = 320f;  //键盘弹出时窗口的高度
	const string m_strName = "LoginName";
	const string m_strPassword = "LoginPassword";
    /// <summary>
    /// Filled once from the server-list reply; SetSelect, OnRegister and the server-list layer all
    /// search it.
    /// </summary>
    private List<GameServer> m_GameServers = new List<GameServer>();
    public UIInput m_objAccount;
    public UIInput m_objPassword1;
    public UIInput m_objPassword2;
    public UIInput m_objResponse;
    public UIInput m_objCode;

    public UILabel m_labelNowServer;
    public UITexture m_pobjCaptchaTex;

    public GameObject m_objServer;


    /// <summary>
    /// Server ID chosen by SetSelect; it only ever holds an ID found in m_GameServers, and stays
    /// empty until one matches.
    /// </summary>
    private string m_strDefaultServer = string.Empty;
    /// <summary>
    /// Raw NEED_CAPTCHA value from the server list; only "Y" turns the captcha on.
    /// </summary>
    private string m_strCaptcha = string.Empty;
    private int m_n32DefaultServer;

	const string m_strCaptchaKey = "YOUR_RECAPTCHA_PUBLIC_KEY";
    const string m_strChallengeURL = "http://www.google.com/recaptcha/api/challenge?k=";
    const string m_strImageURL = "http://www.google.com/recaptcha/api/image?c=";
	/// <summary>
	/// Challenge token taken from the last GetCaptcha reply; it is sent with the typed answer to
	/// CheckCaptcha and RegistUserName.
	/// </summary>
	string m_strCaptchaChallenge;
	protected bool m_bNeedCaptcha;
	/// <summary>
	/// When true, the picked server is used if the invite code yields no server ID.
	/// </summary>
	protected bool m_bEnableUserSelectServer;

    void Awake() {
        UISprite[] uisprite = gameObject.transform.GetComponentsInChildren<UISprite>();
        foreach (UISprite temp in uisprite) {
            if (temp.atlas.name != "ui_text")
                continue;
            temp.MakePixelPerfect();
        }
    }

    void OnLoad(UISystem.LoadOperation op) {
	    op.bResetSprite = false;
	    op.bInLoading = true;
	    // The reply callback calls OnLoadOK for this object first, whatever the outcome.
	    GetLoginGameServers();
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.isEditor) {
			m_objServer.gameObject.SetActive(true);
			m_bEnableUserSelectServer = true;
		} else {
			m_objServer.gameObject.SetActive(false);
			m_bEnableUserSelectServer = false;
		}
    }

	void GetLoginGameServers() {
		Renbemex.PassPort.GetServerList(delegate(Renbemex.CallbackData callback){
            UISystem.Instance.OnLoadOK(base.gameObject);
            if (callback.Success) {
                Debug.Log(callback.data.ToJson());
                // Any nonzero returnCode, like a missing reply body or a transport failure, closes
                // this screen with Backward after the message.
                if (!callback.data["returnCode"].Equals("0")) {
                    RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
                    UISystem.Instance.Backward(gameObject);
                } else if (callback.data.Contains("returnObjs") && callback.data["returnObjs"] != null) {
                    if (callback.data["returnObjs"].Contains("NEED_CAPTCHA")) {
                        m_strCaptcha = callback.data["returnObjs"]["NEED_CAPTCHA"].ToString();
                    }
                    if (m_strCaptcha == "Y") {
                        m_bNeedCaptcha = true;
                        m_pobjCaptchaTex.transform.parent.gameObject.SetActive(true);
                        GetCaptcha();
                    }

                    if (callback.data["returnObjs"].Contains("GAME_SERVER")) {
                        // GAME_SERVER holds a JSON text inside the JSON reply, so it is parsed a
                        // second time into an array of server objects.
                        string strServers = callback.data["returnObjs"]["GAME_SERVER"].ToString();
                        JsonData serverList = JsonMapper.ToObject(strServers);
                        for (int i = 0; i < serverList.Count; i++) {
                            GameServer server = new GameServer(serverList[i]);
                            m_GameServers.Add(server);
                        }
                    }

                    // Must run after the list is filled, since SetSelect only accepts an ID
                    // present in m_GameServers.
                    if (callback.data["returnObjs"].Contains("RECOMMENT_SERVER_ID")) {
                        SetSelect(callback.data["returnObjs"]["RECOMMENT_SERVER_ID"].ToString());
                    }
                } else {
                    DebugLog.Log("Error: PassPort Account Error!");
                    UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                        Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                        msgBox.Init("http_io", "dialog_sclose");
                    });
					UISystem.Instance.Backward(gameObject);
                }
            } else {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                    Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                    msgBox.Init("http_io", "dialog_sclose");
                });
				UISystem.Instance.Backward(gameObject);
            }
		});
	}

	void GetCaptcha() {
        // The collider is turned off while the request runs so taps cannot start a second fetch,
        // and every outcome below turns it back on.
        if(m_pobjCaptchaTex.collider != null)
		    m_pobjCaptchaTex.collider.enabled = false;
		HttpClient.Instance.RequestUrl(m_strChallengeURL + m_strCaptchaKey, delegate(WWW www){
			if (!string.IsNullOrEmpty(www.error)) {
				// No challenge now: a tap on the captcha asks again.
				if (m_pobjCaptchaTex.collider == null){
					NGUITools.AddWidgetCollider(m_pobjCaptchaTex.gameObject);
				}
				m_pobjCaptchaTex.collider.enabled = true;
				return;
			}
			
			string str = www.text; 
			// The challenge is the text between "challenge : '" and the next "',"; a reply holding
			// "challenge : 'abc'," gives "abc".
			int delimiter1 = str.IndexOf("challenge : '"); 
			delimiter1 += "challenge : '".Length; 
			int delimiter2 = str.IndexOf("',", delimiter1); 
			m_strCaptchaChallenge = str.Substring(delimiter1, delimiter2 - delimiter1); 

			// The image request needs the challenge just parsed, so it starts only inside the
			// first reply.
			HttpClient.Instance.RequestUrl(m_strImageURL + m_strCaptchaChallenge, delegate(WWW www2){
				if (!string.IsNullOrEmpty(www2.error)) {
					// No picture now: a tap on the captcha asks again.
					if (m_pobjCaptchaTex.collider == null){
						NGUITools.AddWidgetCollider(m_pobjCaptchaTex.gameObject);
					}
					m_pobjCaptchaTex.collider.enabled = true;
					return;
				}
				m_pobjCaptchaTex.mainTexture = www2.texture;
				m_pobjCaptchaTex.MakePixelPerfect();

				if (m_pobjCaptchaTex.collider == null){
					NGUITools.AddWidgetCollider(m_pobjCaptchaTex.gameObject);
				}
				m_pobjCaptchaTex.collider.enabled = true;
			});

		});
	}

	void CheckCaptcha(Callback cb) {
		// Without a captcha the continuation runs at once, by NextTick like the verified path, so
		// both paths call it the same way.
		if (!m_bNeedCaptcha) {
		    GameClient.Instance.NextTick(cb);
			return;
		}

		string response_str = m_objResponse.text;
        if (string.IsNullOrEmpty(response_str)) {
            // An empty answer stops here and hides the overlay OnRegister showed; the continuation
            // is not called.
            RenbemexSDK.ShowAlphaMsgBox("passport_60022");
            UISystem.Instance.OnLoadOK(base.gameObject);
            return;
        }

        Renbemex.PassPort.CheckCaptcha(m_strCaptchaChallenge, response_str, delegate(Renbemex.CallbackData callback) {
            if (callback.Success) {
                if (!callback.data["returnCode"].Equals("0")) {
                    UISystem.Instance.OnLoadOK(base.gameObject);
                    RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
                } else {
				    GameClient.Instance.NextTick(cb);
                }
            } else {
                UISystem.Instance.OnLoadOK(base.gameObject);
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                    Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                    msgBox.Init("http_io", "dialog_sclose");
                });
            }
        });
	}

    /// <summary>
    /// Linear search by ID; an unknown ID leaves both the stored selection and the label as they
    /// were.
    /// </summary>
    public void SetSelect(string id) {
        GameServer[] it = m_GameServers.ToArray();
        for (int i = 0; i < it.Length; i++) {
            if (it[i].gsId.Equals(id)) {
                m_strDefaultServer = id;
                m_labelNowServer.text = it[i].gsName;
                break;
            }
        }
    }

    /// <summary>
    /// Runs every frame and overwrites only y, so x and z set elsewhere are kept.
    /// </summary>
    void Update() {
	    Vector3 temp = transform.localPosition;
	    if (m_objCode.selected) {
		    temp.y = m_fKeyboardHeight;
	    } else if (m_objResponse.selected) {
		    temp.y = m_fKeyboardHeight - 100f;
	    } else {
		    temp.y = 0f;
	    }
	    transform.localPosition = temp;
    }

    void OnSelectServer() {
        UISystem.Instance.CreateLayer("LoginRegister/AccountLogin/AccountLogin_ServerList", delegate (GameObject layer) {
            AccountLogin_ServerList serverlist = layer.GetComponent<AccountLogin_ServerList>();
            // SetSelect must precede Init, because AddServer marks the matching element while the
            // list is being built.
            serverlist.SetSelect(m_strDefaultServer);
            serverlist.Init(m_GameServers);
        });
    }

    void OnRegister() {
        string name = m_objAccount.text;
        if (string.IsNullOrEmpty(name)) {
            RenbemexSDK.ShowAlphaMsgBox("passport_accountEmpty");
            return;
        }

        // Both the account name and the password need at least 4 characters, and the confirmation
        // must equal the password exactly.
        if (name.Length < 4) {
            RenbemexSDK.ShowAlphaMsgBox("passport_nameLength");
            return;
        }

        string password1 = m_objPassword1.text;
        if (string.IsNullOrEmpty(password1)) {
            RenbemexSDK.ShowAlphaMsgBox("passport_passwordEmpty");
            return;
        }

        if (password1.Length < 4) {
            RenbemexSDK.ShowAlphaMsgBox("passport_passwordLength");
            return;
        }

        string password2 = m_objPassword2.text;
        if (string.IsNullOrEmpty(password2)) {
            RenbemexSDK.ShowAlphaMsgBox("passport_passwordagain");
            return;
        }

        if (!password1.Equals(password2)) {
            RenbemexSDK.ShowAlphaMsgBox("passport_pwdNotSame");
            return;
        }

        string inviteCode = m_objCode.text;
		string serverID = null;
		if (!string.IsNullOrEmpty(inviteCode)) {
			string inviteSign = string.Empty;
			string realCode = string.Empty;
			// A code of 9 or more characters splits into a 3-character sign and the code, so
			// "ABC123456" gives sign "ABC" and code "123456"; a shorter code keeps a fixed server
			// ID instead.
			if (inviteCode.Length >= 9) {
				inviteSign = inviteCode.Substring(0, 3);
				realCode = inviteCode.Substring(3);
			} else {
				serverID = "1004712903";
				realCode = inviteCode;
			}
			bool found = false;
            GameServer[] it = m_GameServers.ToArray();
            for (int i = 0; i < it.Length; i++) {
                GameServer server = it[i];
				if (string.IsNullOrEmpty(inviteSign)) {
					if (server.gsId == serverID) {
						found = true;
						break;
					}
				} else {
					// With a sign, the server is the first whose Common.GenerateGSKey(gsId) equals
					// it; without one, the fixed ID must appear in the list.
					if (Common.GenerateGSKey(server.gsId) == inviteSign) {
						serverID = server.gsId;
						found = true;
						break;
					}
				}
			}
			// An unmatched sign is an error only when servers exist; otherwise the invite code
			// gives no server and serverID is cleared.
			if (!found) {
				if (!string.IsNullOrEmpty(inviteSign) && it.Length > 0) {
					RenbemexSDK.ShowAlphaMsgBox("passport_errcode");
					return;
				}
				serverID = null;
			}
		}

		// The picked server can still be empty here if SetSelect never matched an ID.
		if (string.IsNullOrEmpty(serverID) && m_bEnableUserSelectServer) {
			serverID = m_strDefaultServer;
		}

        UISystem.Instance.ShowLoading(base.gameObject);

	    CheckCaptcha(delegate(){
            DebugLog.Log("Captcha check ok!");

	        Renbemex.PassPort.CheckGameActivatedByUdid(name, delegate(Renbemex.CallbackData callback) {
                // Here success is read from callback.res being 0, not from callback.Success as in
                // the other replies.
                if (callback.res == 0) {
                    // Code "0" does not register: it shows "passport_90102" and loads a fresh
                    // captcha. "90204" registers directly, "90405" asks for confirmation first,
                    // and any other code shows the generic error.
                    if(callback.data["returnCode"].Equals("0")) { 
                        UISystem.Instance.OnLoadOK(base.gameObject);
                        RenbemexSDK.ShowAlphaMsgBox("passport_90102");
					    GetCaptcha();
                        return;
	                }else if (callback.data["returnCode"].Equals("90204")) {
                        RegistUserName(name, password1, serverID, m_strCaptchaChallenge, m_objResponse.text);
					} else if (callback.data["returnCode"].Equals("90405")) {
						UISystem.Instance.OnLoadOK(base.gameObject);
						UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", delegate (GameObject layer) {
							Agree_Cancel_MsgBox msgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
							msgBox.Init("passport_tishi");
                            msgBox.SetCallback(delegate(int ret) {
                                // Only the confirming button (ret 1) registers; it re-shows the
                                // overlay, which was hidden before the dialog opened.
                                if (ret == 1) {
                                    UISystem.Instance.ShowLoading(base.gameObject);
                                    RegistUserName(name, password1, serverID, m_strCaptchaChallenge, m_objResponse.text);
                                } else {
                                    UISystem.Instance.OnLoadOK(base.gameObject);
                                }
                            });
						});
					} else {
						UISystem.Instance.OnLoadOK(base.gameObject);
						UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
							Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
							msgBox.Init("http_io", "dialog_sclose");
						});
						return;
					}
                } else {
                    UISystem.Instance.OnLoadOK(base.gameObject);
                    UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                        Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                        msgBox.Init("http_io", "dialog_sclose");
                    });
                }
            });
        });
    }

    void RegistUserName(string username, string password, string serverID, string challenge, string captcha) {
        Renbemex.PassPort.RegistUserName(username, password, serverID, challenge, captcha, delegate(Renbemex.CallbackData callback) {
            if (callback.Success) {
                if (!callback.data["returnCode"].Equals("0")) {
                    UISystem.Instance.OnLoadOK(base.gameObject);
                    RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
                    // A rejected registration fetches a new captcha, so the next attempt sends a
                    // fresh challenge.
                    GetCaptcha();
                } else if (callback.data.Contains("returnObjs") && callback.data["returnObjs"] != null) {
                    savePassPort(callback.data["returnObjs"]);
                    GameServerLogin.Login(new HttpClient.OnResponse(OnLogin));
                } else {
                    DebugLog.Log("Wait for 3 seconds to relogin");
                    // Called by name, so renaming ReLoginPassPord breaks this call; the overlay
                    // stays up while waiting.
                    Invoke("ReLoginPassPord", 3f);
                }
            } else {
                UISystem.Instance.OnLoadOK(base.gameObject);
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                    Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                    msgBox.Init("http_io", "dialog_sclose");
                });

                GetCaptcha();
            }
        });
    }

    void ReLoginPassPord() {
        string account = m_objAccount.text;
        // Logs in with the first password field, the one that was registered.
        string inputPassword = m_objPassword1.text;

        Renbemex.PassPort.LoginByUserName(account, inputPassword, delegate(Renbemex.CallbackData callback) {
            if (callback.Success) {
                if (!callback.data["returnCode"].Equals("0")) {
                    UISystem.Instance.OnLoadOK(base.gameObject);
                    RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
                } else if (callback.data.Contains("returnObjs") && callback.data["returnObjs"] != null) {
                    savePassPort(callback.data["returnObjs"]);
                    GameServerLogin.Login(new HttpClient.OnResponse(OnLogin));
                } else {
                    // Reschedules itself every 3 seconds as long as the reply succeeds without
                    // returnObjs.
                    Invoke("ReLoginPassPord", 3f);
                }
            } else {
                UISystem.Instance.OnLoadOK(base.gameObject);
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                    Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                    msgBox.Init("http_io", "dialog_sclose");
                });
            }
        });
    }

    void savePassPort(JsonData pp) {
        string inviteCode = m_objCode.text;
        if (!string.IsNullOrEmpty(inviteCode)) {

            string realCode = string.Empty;
            // Same split as OnRegister: "ABC123456" stores "123456", and a shorter code is stored
            // whole as invite_code.
            if (inviteCode.Length >= 9) {
                realCode = inviteCode.Substring(3);
            } else {
                realCode = inviteCode;
            }
            pp["invite_code"] = realCode;
        }
        UserPassportData.writePassPort(pp.ToJson());
    }

    void OnChangeCaptcha() {
		GetCaptcha();
	}

    void OnLogin(Response ret) {
        // The overlay is hidden first here; no credentials are saved, unlike the sign-in screen's
        // OnLogin.
        UISystem.Instance.OnLoadOK(base.gameObject);
		if (!ret.Success) {
			DebugLog.Log("Login Game Server Failed!");
			return;
		}
        if (int.Parse(ret.Data["isSetNick"].ToString()) == 0) {
            DebugLog.Log("isSetNick 0, prepare to change scene");
            HttpClient.Instance.Request("user.php?do=GetUserinfo", null, OnCheckVersion);
        } else {
		    UISystem.Instance.CreateLayer("LoginRegister/SetNickUI");
        }
    }

    void OnCheckVersion(Response ret) {
        // A failed request changes nothing on screen.
        if (ret.Success) {
            GameClient.Instance.LoadScene("update");
        }
    }

    void OnReturn() {
	    UISystem.Instance.Backward(base.gameObject);
    }
}
