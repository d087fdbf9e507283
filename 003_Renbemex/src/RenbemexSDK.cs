/*
 * Connects the game to a passport service for login, third-party account binding, payments, gift
 * codes and social sharing. Construction runs InitRenbemexSDK once. That call builds the server
 * URLs from the game client's passport base URLs, picks the language and social network from the
 * client language, and fetches the user, payment and game-service objects from the service
 * manager. The social plugin is created lazily from that network choice and kept in a static
 * field. Most calls are asynchronous: results arrive through service or plugin callbacks and reach
 * the caller's CallbackInt on a later tick or on the main thread. Non-zero passport codes are
 * shown as message boxes keyed "passport_" plus the code.
 */
using UnityEngine;
using Renbemex;
using Renbemex.Service;
using Renbemex.Enum;

using Renbemex.Plugin.SNS;

using Renbemex.Service.Listener;
using Renbemex.Model;
using Renbemex.Model.Enum;

using Renbemex.Util;

/// <summary>
/// Singleton wrapper around the passport services; every public call assumes InitRenbemexSDK has run,
/// which the constructor guarantees.
/// </summary>
public class RenbemexSDK : Singleton<RenbemexSDK>
{ 
    //opapi post
    public const string sm_pp_server = "httpService.do";
    /// <summary>
    /// These suffixes are appended to base URLs that must already end with a path separator, since
    /// InitRenbemexSDK joins them with plain concatenation.
    /// </summary>
    public const string sm_pp_paymentWeb = "v2Pay.do";
    public const string sm_pp_loginWeb = "start.do";
    public const string sm_pp_payment = "pay.do";

    const string m_strAppID = "YOUR_FACEBOOK_APP_ID";
    const string m_strFaceBookURL = "https://www.facebook.com/connect/login_success.html";

    const string m_strvkAppID = "YOUR_VK_APP_ID";
    const string m_strvkAppKey = "YOUR_VK_APP_KEY";
    const string m_strvkURL = "https://oauth.vk.com/blank.html";
    const string m_strVKTokenKey = "FacebookToken";

    /// <summary>
    /// Stay null until InitRenbemexSDK fetches them from the service manager.
    /// </summary>
    Renbemex.Service.UserService m_RenbemexUserService;
    Renbemex.Service.GSService m_RenbemexGSService;
    public Renbemex.Service.PaymentService m_RenbemexPaymentService;
    
    /// <summary>
    /// Set before any setup work, so the second call made by the SNSPlugin getter returns at once.
    /// </summary>
    bool m_bInit = false;

    static Renbemex.Plugin.FaceBookPlugin m_fbPlugin = null;
    static Renbemex.Plugin.VKPlugin m_vkPlugin = null;
    static string m_strVKToken = null;
    static string m_strVKID = null;
    static string m_strFacebookID = null;

    /// <summary>
    /// 登陆到iFreeSDk的用户信息
    /// </summary>
    public Renbemex.Model.UserInfo RenbemexSDKUserInfo
    {
        get
        {
            // Returns null instead of throwing when the user service has not been fetched.
            if (m_RenbemexUserService == null) return null;
            return m_RenbemexUserService.UserInfo;
        }
    }

    public static Renbemex.Plugin.SNS.ISNSPlugin SNSPlugin
    {
        get
        {
            // Created lazily because m_SNSType is only set by InitRenbemexSDK; a session that has
            // not made the SDK yet (a guest's) makes it here first.
            if (m_SNSPlugin == null)
            {
                Instance.InitRenbemexSDK();
                m_SNSPlugin = Renbemex.Plugin.Factory.SNSPluginFactory2.getInstance(m_SNSType);
                // Uses the same app key, secret and redirect URL that ShareWeiBo passes to its own
                // plugin.
                m_SNSPlugin.init(GameClient.Instance.m_strAppKey, GameClient.Instance.m_strAppSectret, GameClient.Instance.m_strRedirectUrl);
            }
            return m_SNSPlugin;
        }
    }

    static Renbemex.Plugin.SNS.ISNSPlugin m_SNSPlugin = null;
	
    /// <summary>
    /// Holds the enum's zero value until InitRenbemexSDK assigns it; each branch of the language
    /// switch assigns it.
    /// </summary>
    static Renbemex.Enum.SNSTYPE m_SNSType;
    /// <summary>
    /// 初始化
    /// </summary>
    public  RenbemexSDK()
    {
        InitRenbemexSDK();
    }

    public void InitRenbemexSDK()
    {
        if (m_bInit)
            return;      

        m_bInit = true;

        // The direct payment endpoint is built on the login base URL, while the web payment page
        // uses the pay base URL.
        PPConfigs.PP_SERVER_URL = GameClient.Instance.m_strPassPortLoginURL + sm_pp_server;
        PPConfigs.PP_PaymentWebUrl = GameClient.Instance.m_strPassPortPayURL + sm_pp_paymentWeb;
        PPConfigs.PP_LoginWebUrl = GameClient.Instance.m_strPassPortLoginURL + sm_pp_loginWeb;
        PPConfigs.PP_PaymentUrl = GameClient.Instance.m_strPassPortLoginURL + sm_pp_payment;
        PPConfigs ppconfig = new PPConfigs();
        // The default applies to any language code other than "en" or "ru". For example, "en"
        // gives English and Facebook, "ru" gives Russian and VK, and "zh" keeps Simple_Chinese and
        // selects WEIBO.
        Language language = Language.Simple_Chinese;
       
        switch (GameClient.Instance.m_strLanguage)
       {
			case "en":
				language = Renbemex.Enum.Language.English;
				m_SNSType = Renbemex.Enum.SNSTYPE.FACEBOOK;
				break;
			case "ru":
				language = Renbemex.Enum.Language.Russian;
				m_SNSType = Renbemex.Enum.SNSTYPE.VK;
				break;
			default:
				m_SNSType = Renbemex.Enum.SNSTYPE.WEIBO;
				break;
       }
        // The client type and release channel are passed as fixed values, whatever device the game
        // runs on.
        ppconfig.init(GameClient.Instance.m_strGameName, ClientType.UnityAndroid, ReleaseChannel.Apple, language);
        PPServiceManager ppManager = PPServiceManager.GetInstance();
        ppManager.Init(ppconfig);
        // The manager must initialise each service before the getters below can return it.
        ppManager.InitUserService(null);
        ppManager.InitPaymentService(null);
        ppManager.InitGSService(null);
       
        m_RenbemexUserService = ppManager.GetUserService();
        m_RenbemexGSService = ppManager.GetGSService();
        m_RenbemexPaymentService = ppManager.GetPaymentService();

    }

    /// <summary>
    /// 把角色信息传给SDK,获得通行证
    /// </summary>
    public static void ShareData()
    {
        if (UserData.Instance.Info == null)
            return;
    }

    /// <summary>
    /// 得到通行证的充值渠道
    /// </summary>
    /// <param name="callback"></param>
	public bool GetRenbemexPayChannel(CallbackInt callback)
    {
        // Returns false without calling back when there is no payment service. True means a
        // request was sent, and the callback gets the server's returnCode on the main thread.
        if (m_RenbemexPaymentService == null)
            return false;
        m_RenbemexPaymentService.GetPayChannels(null, delegate(Renbemex.Model.ServerResultMsg result)
             {
                 // Loom.QueueOnMainThread moves the callback onto Unity's main thread before it
                 // touches game code.
                 Loom.QueueOnMainThread(() =>
                 {
                     callback(result.returnCode);
                 });
             });
        return true;
    }

    /// <summary>
    /// 得到通行证的充值渠道
    /// </summary>
    /// <param name="callback"></param>
	public bool GetRenbemexPayChannelProduct(string channelID,CallbackInt callback)
    {
        if (m_RenbemexPaymentService == null)
            return false;
        // Uses the channel list cached by an earlier GetRenbemexPayChannel; if it is empty or the id
        // is unknown, the method still returns true and the callback never fires.
        foreach (PayChanelInfo info in m_RenbemexPaymentService.PayChanelInfos)
        {
            if (info.pcId == channelID)
            {
                // Products are requested only while a channel has none cached. A channel that
                // already has products is answered through NextTick without a new request.
                if (info.PayChannelProductInfo == null)
                {
                    m_RenbemexPaymentService.GetPayChannelProducts(info.pcId, null, delegate(Renbemex.Model.ServerResultMsg serverReturnResult)
                    {
                        Loom.QueueOnMainThread(() =>
                        {
                            callback(serverReturnResult.returnCode);
                        });
                    });
                }
                else
                {
                    GameClient.Instance.NextTick(callback);
                }
                break;
            }
        }
        return true;
    }
    /// <summary>
    /// 通过iFreeSDK的得到通行证充值
    /// </summary>
    /// <param name="pcId"></param>
    /// <param name="productID"></param>
    /// <param name="callback"></param>
    public void webPay(string pcId, string productID, CallbackInt callback)
    {
        // Needs the products that GetRenbemexPayChannelProduct loaded, and a non-null
        // UserData.Instance.Info. If the channel or the product is not found, no payment is made
        // and the callback is never called.
        foreach (PayChanelInfo info in RenbemexSDK.Instance.m_RenbemexPaymentService.PayChanelInfos)
        {
            if (info.pcId == pcId && info.PayChannelProductInfo != null && info.PayChannelProductInfo.Count > 0)
            {
                foreach (PayChannelProductInfo proinfo in info.PayChannelProductInfo)
                {
                    if (proinfo.productId == productID)
                    {
                        DebugLog.Log("m_RenbemexPaymentService.Pay: " + proinfo.productName + "   " + proinfo.productId + "  " + UserData.Instance.Info.UserName + "   " + UserData.Instance.Info.UID);
                        m_RenbemexPaymentService.Pay(proinfo, GameClient.Instance.UDID, UserData.Instance.Info.UserName, UserData.Instance.Info.UID, null, delegate(ServerResultMsg result)
                        {
                            DebugLog.Log(" m_RenbemexPaymentService.Pay return ..");
                            if (result.returnCode != 0)
                            {
                                // The message box is extra; the callback still receives the same
                                // code, whether zero or not.
                                ShowAlphaMsgBox("passport_"+result.returnCode);
                            }
                            GameClient.Instance.NextTick(callback, result.returnCode);
                        });
                        break;
                    }
                }
                // The search stops after the first channel with a matching id, even when the
                // product is not in it.
                break;
            }
        }
    }

    /// <summary>
    /// 通过iFreeSDK的得到通行证充值
    /// </summary>
    /// <param name="callback"></param>
    public void webPay(Renbemex.Model.PayChannelProductInfo proinfo, CallbackInt callback)
    {
        // With a null product nothing is sent and the callback is never invoked.
        if (proinfo != null)
        {
            DebugLog.Log("m_RenbemexPaymentService.Pay: " + proinfo.productName + "   " + proinfo.productId + "  " + UserData.Instance.Info.UserName + "   " + UserData.Instance.Info.UID);
            m_RenbemexPaymentService.Pay(proinfo, GameClient.Instance.UDID, UserData.Instance.Info.UserName, UserData.Instance.Info.UID, null, (ServerResultMsg result) =>
                {
                    if (result.returnCode != 0)
                    {
                        ShowAlphaMsgBox("passport_" + result.returnCode);
                    }
                    GameClient.Instance.NextTick(callback, result.returnCode);
                });
        }
    }

    //显示通行证报错信息
    public static void ShowAlphaMsgBox(string strID)
    {
        //读表获得对应错误信息
        string id = strID;
        // Looks up the text for the given id. For example, "passport_1003" with no table entry
        // falls back to "passport_svrerror", and a warning logs the original id.
        string str = Singleton<LanguageSystem>.Instance.IDTable.GetUIString(id);
        if (str == null)
        {
            DebugLog.LogWarning("passport_svrerror id:" + strID);
            id = "passport_svrerror";
        }

        // The box is created on a later tick rather than inside the caller, which is often a
        // service callback.
        GameClient.Instance.NextTick(delegate
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
            {
                Alpha_MsgBox msg = layer.GetComponent<Alpha_MsgBox>();
                // Init receives the resolved id, so the box shows either the specific text or the
                // fallback text.
                msg.Init(id, "dialog_sclose");
            });
        });
    }

    #region OpenWebBrowser
    /// <summary>
    /// 打开webBrowser
    /// </summary>
    public static void OpenWebBrowser(string url)
    {
        Renbemex.Plugin.WebViewPlugin.getInstance().OpenWebBrowser(url);
    }
    public static void OpenWebView(string url)
    {
        Renbemex.Plugin.Factory.WebViewPluginFactory.GetInstance().OpenWebView(url);
    }
    #endregion

    #region Share
    /// <summary>
    /// Shares through the network chosen by the language. Without an access token it authorises
    /// first and then shares. The callback runs only when sharing succeeds; an authorisation or
    /// share failure is only logged.
    /// </summary>
    public static void Share(string txt,CallbackInt cb)
    {
        if (SNSPlugin != null)
        {
            // A non-empty token from an earlier authorisation skips the OAuth step.
            if (string.IsNullOrEmpty(SNSPlugin.access_token))
            {
                SNSPlugin.GetOAuth(delegate(ResultCode code, string rtnmsg)
                {
                    if (code == ResultCode.SUCCESS)
                    {
                        SNSPlugin.Share(txt, delegate(ResultCode c2, string m2)
                        {
                            if (c2 == ResultCode.SUCCESS)
                            {
                                Debug.Log("share succeed:" + m2);
                                GameClient.Instance.NextTick(cb);
                            }
                            else
                            {
                                if (m2 == null)
                                    m2 = "rtnmsg is null";
                                Debug.Log("share falied:" + m2);
                            }
                        });
                    }
                    else
                    {
                        if (rtnmsg == null)
                            rtnmsg = "rtnmsg is null";
                        Debug.Log("login failed:" + rtnmsg);
                    }
                });
            }
            else
            {
                SNSPlugin.Share(txt, delegate(ResultCode c2, string m2)
                {
                    if (c2 == ResultCode.SUCCESS)
                    {
                        Debug.Log("share succeed:" + m2);
                        GameClient.Instance.NextTick(cb);
                    }
                    else
                    {
                        if (m2 == null)
                            m2 = "rtnmsg is null";
                        Debug.Log("share falied:" + m2);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Always uses a WEIBO plugin from a separate factory, whatever the language chose, and seeds
    /// it with the token stored in UserSettings.
    /// </summary>
    public static void ShareWeiBo(string txt, CallbackInt cb)
    {
        Renbemex.Plugin.InterFace.ISNSPlugin sinaPlugin = Renbemex.Plugin.Factory.SNSPluginFactory.CreateInstance(Renbemex.Enum.SNSTYPE.WEIBO);
        sinaPlugin.init(GameClient.Instance.m_strAppKey, GameClient.Instance.m_strAppSectret, GameClient.Instance.m_strRedirectUrl, UserSettings.SNSToken);
        sinaPlugin.Share(txt,new System.Action<string>((string ret)=> {
            // Storing the refreshed token is queued on the main thread, while the response is
            // parsed on the thread that delivered it.
            Loom.QueueOnMainThread(() =>
            {
                DebugLog.Log("New sina token: " + sinaPlugin.token);
				UserSettings.SNSToken = sinaPlugin.token;

            });

            DebugLog.Log(ret);

            try
            {
                // The callback receives error_code when the JSON has one, 0 when it has none, and
                // -1 when the text is not JSON. For example, {"error_code":21327} gives 21327.
                LitJson.JsonData data = LitJson.JsonMapper.ToObject(ret);
                if (data.Contains("error_code"))
                {
                    GameClient.Instance.NextTick(cb, int.Parse(data["error_code"].ToString()));
                }
                else
                {
                    GameClient.Instance.NextTick(cb, 0);
                }
            }
            catch (LitJson.JsonException)
            {
                GameClient.Instance.NextTick(cb, -1);
            }
        }));
    }
    #endregion

    #region Faceboook
    /// <summary>
    /// Unlike the VK login, no OAuth happens here, so SNSPlugin must already hold a user_id and
    /// access_token, for example from GetOAuth_Facebook. Without a plugin, the callback gets -1 at
    /// once.
    /// </summary>
    public void LoginGameByFacebook(CallbackInt callback)
    {
        if (SNSPlugin != null)
            m_RenbemexUserService.LoginGame(SNSPlugin.user_id, "facebook", SNSPlugin.access_token, null, delegate(ServerResultMsg result)
            {

                if (result.returnCode == 0)
                {
                    if (!string.IsNullOrEmpty(result.returnObjs))
                    {
                        // The passport is stored only when the login succeeds with a non-empty
                        // payload; code 0 with an empty payload still reports 0 and stores
                        // nothing.
                        UserPassportData.writePassPort(result.returnObjs);
                    }
                }
                else
                {
                    ShowAlphaMsgBox("passport_" + result.returnCode);
                }
                GameClient.Instance.NextTick(callback, result.returnCode);
            });
        else
        {
            callback(-1);
        }
    }

    /// <summary>
    /// Authorises and then binds. A failed authorisation reports -2; with no plugin nothing happens
    /// and the callback never runs.
    /// </summary>
    public void BandFacebook(string password, CallbackInt callback)
    {
        if (SNSPlugin != null)
        {
            SNSPlugin.GetOAuth(delegate(ResultCode code, string rtnmsg)
            {
                if (code == ResultCode.SUCCESS)
                {
                   _BandFacebook(password, true, callback); 
                }
                else
                {
                    if (rtnmsg == null)
                        rtnmsg = "rtnmsg is null";
                    Debug.Log("login failed:" + rtnmsg);
                    GameClient.Instance.NextTick(callback, -2);
                }
            });
        }
    }

    /// <summary>
    /// Same flow as BandFacebook, but it passes false so the account is unbound.
    /// </summary>
    public void UnBandFacebook(string password, CallbackInt callback)
    {
        if (SNSPlugin != null)
        {
            SNSPlugin.GetOAuth(delegate(ResultCode code, string rtnmsg)
            {
                if (code == ResultCode.SUCCESS)
                {
                    _BandFacebook(password, false, callback);
                }
                else
                {
                    if (rtnmsg == null)
                        rtnmsg = "rtnmsg is null";
                    Debug.Log("login failed:" + rtnmsg);
                    GameClient.Instance.NextTick(callback, -2);
                }
            });
        }
    }
    void _BandFacebook(string password, bool isBind, CallbackInt callback)
    {
        // The initial value is always replaced by one of the two branches.
        string binded = "bind";
        if (isBind)
        {
            binded = User_ThirdPartyBind.BIND;
        }
        else
        {
            binded = User_ThirdPartyBind.UNBIND;
        }

        DebugLog.Log("ThirdPartyBind: " + GameClient.Instance.m_strGameName + "  " + GameClient.Instance.UDID + "  " + UserData.Instance.Info.UserName
            + "  facebook  " + UserData.Instance.Info.UID + "  " + binded);
        // The provider name is fixed as "facebook", while the id and token come from whichever
        // plugin SNSPlugin holds.
        m_RenbemexUserService.ThirdPartyBind(GameClient.Instance.m_strGameName, GameClient.Instance.UDID, UserData.Instance.Info.UserName, password, "facebook", SNSPlugin.user_id, SNSPlugin.access_token, binded, null, delegate(ServerResultMsg result)
        {
            if (result.returnCode != 0)
            {
                ShowAlphaMsgBox("passport_" + result.returnCode);
            }
            GameClient.Instance.NextTick(callback, result.returnCode);
        }
    );
    }

    //得到Facebook授权
    public void GetOAuth_Facebook(CallbackInt callback)
    {
        if (SNSPlugin != null)
        {
            SNSPlugin.GetOAuth(delegate(ResultCode code, string rtnmsg)
            {
                if (code == ResultCode.SUCCESS)
                {
                    GameClient.Instance.NextTick(callback, 0);
                }
                else
                {
                    if (rtnmsg == null)
                        rtnmsg = "rtnmsg is null";
                    Debug.Log("login failed:" + rtnmsg);
                    // Reports 0 on success and -3 when authorisation fails, so callers can tell
                    // this apart from -2, the bind and login failure code.
                    GameClient.Instance.NextTick(callback, -3);
                }
            });
        }
        else
        {
            callback(-1);

        }
    }

    public void ClearCookie()
    {
    }

    public void CleanFacebookToken()
    {
    }
    #endregion

    #region VK
    /// <summary>
    /// 通过VK登陆账号
    /// </summary>
    /// <param name="callback"></param>
    public void LoginGameByVK(CallbackInt callback)
    {
        if (SNSPlugin != null)
        {
            DebugLog.Log("VKPlugin.GetGetOAuth");
            SNSPlugin.GetOAuth(delegate(ResultCode code, string rtnmsg) 
            {
                if (code == ResultCode.SUCCESS)
                {
                    // Runs only after a successful OAuth, so the user_id and access_token are
                    // fresh.
                    m_RenbemexUserService.LoginGame(SNSPlugin.user_id, "vk", SNSPlugin.access_token, null, delegate(ServerResultMsg result)//返回游戏服务器生成的userInfo信息
                    {
                        DebugLog.Log("returnCode: " + result.returnCode);
                        DebugLog.Log("returnObjs: " + result.returnObjs);
                        if (result.returnCode == 0)
                        {
                            if (!string.IsNullOrEmpty(result.returnObjs))
                            {
                                UserPassportData.writePassPort(result.returnObjs);
                            }
                        }
                        else
                        {
                            ShowAlphaMsgBox("passport_" + result.returnCode);
                        }
                        GameClient.Instance.NextTick(callback, result.returnCode);
                     });
                   
                }
                else
                {
                    if (rtnmsg == null)
                        rtnmsg = "rtnmsg is null";
                    Debug.Log("login failed:" + rtnmsg);
                    // An authorisation failure reports -2 and never reaches the passport server.
                    GameClient.Instance.NextTick(callback, -2);
                }
            });
        
        }
        else
        {
            callback(-1);
        }
    }


    public void BandVK(string password, CallbackInt callback)
    {
        if (SNSPlugin != null)
        {
            SNSPlugin.GetOAuth(delegate(ResultCode code, string rtnmsg)
            {
                if (code == ResultCode.SUCCESS)
                {
                    _BandVK(password, true, callback);
                }
                else
                {
                    if (rtnmsg == null)
                        rtnmsg = "rtnmsg is null";
                    Debug.Log("login failed:" + rtnmsg);
                    GameClient.Instance.NextTick(callback, -2);
                }
            });
        }
    }

    public void UnBandVK(string password, CallbackInt callback)
    {
        if (SNSPlugin != null)
        {
            SNSPlugin.GetOAuth(delegate(ResultCode code, string rtnmsg)
            {
                if (code == ResultCode.SUCCESS)
                {
                    _BandVK(password, false, callback);
                }
                else
                {
                    if (rtnmsg == null)
                        rtnmsg = "rtnmsg is null";
                    Debug.Log("login failed:" + rtnmsg);
                    GameClient.Instance.NextTick(callback, -2);
                }
            });
        }
    }

    /// <summary>
    /// Same request as _BandFacebook, with "vk" as the provider name.
    /// </summary>
    void _BandVK(string password, bool isBind, CallbackInt callback)
    {
        string binded = "bind";
        if (isBind)
        {
            binded = User_ThirdPartyBind.BIND;
        }
        else
        {
            binded = User_ThirdPartyBind.UNBIND;
        }

        DebugLog.Log("ThirdPartyBind: " + GameClient.Instance.m_strGameName + "  " + GameClient.Instance.UDID + "  " + UserData.Instance.Info.UserName
            + "  vk  " + UserData.Instance.Info.UID + "  " + binded);
        m_RenbemexUserService.ThirdPartyBind(GameClient.Instance.m_strGameName, GameClient.Instance.UDID, UserData.Instance.Info.UserName, password, "vk", SNSPlugin.user_id, SNSPlugin.access_token, binded, null, delegate(ServerResultMsg result)
        {
            if (result.returnCode != 0)
            {
                ShowAlphaMsgBox("passport_" + result.returnCode);
            }
            GameClient.Instance.NextTick(callback, result.returnCode);
        }
    );
    }

	#endregion

    #region Xsollapay
    /// <summary>
    /// A new payment plugin is built for each call. Any non-zero server code is shown as a message
    /// box, but the caller receives -1, not that code.
    /// </summary>
    public void XsollaPay(CallbackInt callback)
    {
        Renbemex.Plugin.XsollaPay xsollaPay = new Renbemex.Plugin.XsollaPay();
        // The order names the player, the game and the channel; the amount is chosen on Xsolla's page.
        xsollaPay.init(new System.Collections.Generic.Dictionary<string, object> { { "udid", GameClient.Instance.UDID }, { "userName", UserData.Instance.Info.UserName },
            { "gameRoleId", UserData.Instance.Info.UID }, { "gameName", GameClient.Instance.m_strGameName }, { "payChannel", xsollaPay.payChannel } });
        xsollaPay.pay(delegate(ServerResultMsg result)
        {
            if (result.returnCode == 0)
            {
                GameClient.Instance.NextTick(callback, 0);
            }
            else
            {
                ShowAlphaMsgBox("passport_" + result.returnCode);
                GameClient.Instance.NextTick(callback, -1);
            }
        });
    }
    #endregion

    # region GiftCode

    /// <summary>
    /// Without user info, the method subscribes itself to m_envGetUserInfo so it runs again once
    /// the info arrives.
    /// </summary>
    void OnReceiveGiftCode()
    {
        if (UserData.Instance.Info == null)
        {
            UserData.Instance.m_envGetUserInfo += OnReceiveGiftCode;
            ShowAlphaMsgBox("礼包码获得（未登录）");
            return;
        }
        
        // Unsubscribes before prompting, so the next user-info event does not open the box a
        // second time.
        UserData.Instance.m_envGetUserInfo -= OnReceiveGiftCode;
        UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", delegate(GameObject layer)
        {
            Agree_Cancel_MsgBox msgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
            msgBox.Init("礼包码获得");
            msgBox.SetCallback(delegate(int ret)
            {
                // A result of 0 re-subscribes, so the prompt appears again on the next user-info
                // event. Any other result requests the gift.
                if(ret==0)
                {
                    UserData.Instance.m_envGetUserInfo += OnReceiveGiftCode;
                }
                else
                {
                    // The plugin is configured again before each request, with the server taken
                    // from the game host and the ids taken from the passport and the current role.
                    Renbemex.Plugin.GiftCodePlugin.getCurrent().api_key = "YOUR_GIFTCODE_API_KEY";
                    Renbemex.Plugin.GiftCodePlugin.getCurrent().secretKey = "YOUR_GIFTCODE_SECRET_KEY";
                    Renbemex.Plugin.GiftCodePlugin.getCurrent().project_name = "YOUR_GIFTCODE_PROJECT_NAME";
                    Renbemex.Plugin.GiftCodePlugin.getCurrent().project_server = GameClient.Instance.m_strHost;
                    Renbemex.Plugin.GiftCodePlugin.getCurrent().U_ID = UserPassportData.Uid;
                    Renbemex.Plugin.GiftCodePlugin.getCurrent().gameRoleId = UserData.Instance.Info.UID;	
                    Renbemex.Plugin.GiftCodePlugin.getCurrent().RequestGift();
                }
            });
        });
    }
    #endregion
}
