/*
 * Runs the main menu screen. On load it starts the background camera effect and the music and,
 * outside local test, fires eight user and activity requests. The response handlers count those
 * replies down in CheckRet, which then tells UISystem that loading has finished and starts the
 * guide. Update then opens the activity layer once, after user info exists. The remaining handlers
 * each open one feature layer or prefab.
 */
using System;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;

public class MainInterface : MonoBehaviour
{
    int m_n32RequestCount = 0;
    public GameObject m_objUserSignAwardInterfacePrefab;
    public UITexture m_pobjBackground;
    JsonData m_JsActivitys = null;
    DateTime m_ServerTime;
    bool m_bActivity = false;
    bool m_bStart = false;
    GameObject m_pobjBackgroundCamera;
	
	void OnLoad(UISystem.LoadOperation op)
    {
        // Records in PlayerPrefs that the game has been entered; Save writes it out at once.
        PlayerPrefs.SetString("loginedGame","true");
        PlayerPrefs.Save();
        ResourceSystem.Load("Effects/EFF_JieMian/MainterfaceBackgroundCamera", delegate(Object asset)
        {
            GameObject backgroundCamera = (GameObject)Instantiate(asset);
            // The camera is kept so that OnHide can destroy it and OnRefresh knows whether to load
            // it again.
            m_pobjBackgroundCamera = backgroundCamera;
            backgroundCamera.transform.parent = m_pobjBackground.transform;
            backgroundCamera.transform.localPosition = Vector3.zero;
            backgroundCamera.transform.localScale = new Vector3(320.0f, 320.0f, 320.0f);
        });
        if (!GameClient.Instance.IsLocalTest)
			AfterLogin();        
        // Keeps UISystem in the loading state until CheckRet calls OnLoadOK after all replies; in
        // local test mode this lasts until OnTestLogin runs AfterLogin.
        op.bInLoading = true;
		ResourceSystem.Load("Sound/bgm_main", delegate(Object asset)
        {
            AudioSystem.PlayBGM(asset as AudioClip);
        });
    }
    void OnHide()
    {
        if (m_pobjBackgroundCamera == null)
            return;
        Destroy(m_pobjBackgroundCamera);
        m_pobjBackgroundCamera = null;
    }
	
	void OnRefresh(UISystem.LoadOperation op)
	{
        // Each return to the screen runs the client GC and raises the EnterMainUI guide event
        // before the camera check below.
        GameClient.Instance.GC();
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterMainUI);
        // Loads the background camera again only when OnHide has removed it.
        if (m_pobjBackgroundCamera != null)
            return;
        ResourceSystem.Load("Effects/EFF_JieMian/MainterfaceBackgroundCamera", delegate(Object asset)
        {
            GameObject backgroundCamera = (GameObject)Instantiate(asset);
            m_pobjBackgroundCamera = backgroundCamera;
            backgroundCamera.transform.parent = m_pobjBackground.transform;
            backgroundCamera.transform.localPosition = Vector3.zero;
            backgroundCamera.transform.localScale = new Vector3(320.0f, 320.0f, 320.0f);
        });
	}
    void OnDestroy()
    {
        // Background music is left playing when the object is destroyed inside the Windows editor.
        if (Application.platform != RuntimePlatform.WindowsEditor)
		    AudioSystem.Stop();
    }
    void AfterLogin()
    {
        UserData.Instance.RequestUserInfo();
        UserData.Instance.RequestThieves();
        UserData.Instance.RequestLegion();
        UserData.Instance.RequestUserCardGroup();
        UserData.Instance.RequestUserCards();
        UserData.Instance.RequestUserRunes();
        HttpClient.Instance.Request("activity.php?do=ActivityInfo", null, OnGetActivity);
        HttpClient.Instance.Request("user.php?do=GetBackGround", null, OnGetBackGround);
        // The count matches the eight requests above: six UserData calls plus the activity and
        // background requests.
        m_n32RequestCount = 8;
	}
    void OnTestLogin()
    {
        AfterLogin();
    }
    void OnGetUserInfo(Response ret)
    {
        if (ret.Success)
        {
            UserData.Instance.StartRequestUserInfo();
            // Chat always connects on devices, and in the editor only when the TCP flag is set.
            if (!Application.isEditor || GameClient.Instance.m_bConnectTcp)
            {
                ChatCenter.Instance.ConnectChat();
            }

            RenbemexSDK.ShareData();
        }
        CheckRet( ret );
    }
    void OnGetThieves(Response ret)
    {
        CheckRet( ret );
    }
    void OnGetBackGround(Response ret)
    {
        if (ret.Success)
        {
        }
        CheckRet(ret);
    }
    void OnGetActivity(Response ret)
    {
        CheckRet( ret );
        if (ret.Success)
        {
            m_JsActivitys = ret.Data;
            // Falls back to the device clock when the reply carries no server time.
            if (ret.IsServerTime)
            {
                m_ServerTime = ret.ServerTime;
            }
            else
            {
                m_ServerTime = DateTime.Now;
            }
        }
    }
    void OnGetUserLegion(Response ret)
    {
        CheckRet(ret);     
    }
    void CheckRet( Response ret )
    {
        // Replies are counted only until the screen has started; any later reply passes through
        // without changing the count.
        if (false == m_bStart)
        {
            m_n32RequestCount--;
            // The eighth reply brings 8 down to 0, reports loading as done to UISystem, and arms
            // the one-shot activity popup in Update.
            if (m_n32RequestCount <= 0)
            {
                UISystem.Instance.OnLoadOK(this.gameObject);
                m_bActivity = true;
                m_bStart = true;
                // Guide setup needs user info, so it is skipped when that reply did not fill it.
                if (UserData.Instance.Info != null)
                {
                    Singleton<GuideSystem>.Instance.InitGuideData();
                    Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterMainUI);
                }
            }
        }
		
        if (ret.Success)
        {
        }	
    }
    void OnGetUserCardGroup(Response ret)
    {
        CheckRet(ret);
    }
    void OnGetUserCards(Response ret)
    {
        CheckRet(ret);
    }
    void OnGetUserRunes(Response ret)
    {
        CheckRet(ret);
    }
	void Update()
	{
        // Waits until user info exists; m_bActivity stays set until then.
        if (UserData.Instance.Info == null)
            return;
        // m_bActivity is cleared first, so the activity layer is tried only once, even when the
        // data is missing or the guide blocks it.
        if (m_bActivity)
        {
            m_bActivity = false;
            if (null == m_JsActivitys)
            {
                DebugLog.Log("Activitys is null");
                return;
            }
            if (!Singleton<GuideSystem>.Instance.IsShowActivityUI())
                return;
            UISystem.Instance.CreateLayer("Activity/ActivityInterface", delegate(GameObject layer)
            {
                layer.GetComponent<ActivityInterface>().Init(m_JsActivitys, m_ServerTime);
            });
        }
	}

    void GuideFinish(Boolean complete)
    {
        if (!complete)
            return;
    }
    void OnSociety()
    {
        UISystem.Instance.CreateLayer("Society/SocietyMainInterface");
    }

    void OnShop()
    {
        UISystem.Instance.CreateLayer("Store/UIStore");
    }

    void OnMenu()
    {
        UISystem.Instance.CreateLayer("GameMenu/GameMenu");
    }

    void OnClickActivity()
    {
        UISystem.Instance.CreateLayer("Activity/ActivityInterface", delegate(GameObject layer)
        {
            layer.GetComponent<ActivityInterface>().Enter();
        });
    }

    void OnClickArenan()
    {
        UISystem.Instance.CreateLayer("Arena/Arena");
    }
    void OnButtonMap()
    {
        UISystem.Instance.CreateLayer("MapStage/MapUI");
    }
    void OnClickStrength()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenMainInterface");
    }

    void OnClickTemple()
    {
        UISystem.Instance.CreateLayer("Muse/muse_main");
    }

    void OnClickBossWar()
    {
        UISystem.Instance.CreateLayer("BossWar/BossWar");
    }

    void OnClickThieveWar()
    {
        UISystem.Instance.CreateLayer("ThieveWar/ThieveList");
    }

    void OnRewardStore()
    {
        UISystem.Instance.CreateLayer("Store/UIStore");
    }

    void OnClickChopShopBtn()
    {
        ResourceSystem.Load("GUI/ChopShop/ChopShop", delegate(Object prefab)
        {
            GameObject chopShop = (GameObject)Instantiate(prefab);
            chopShop.transform.parent = gameObject.transform;
            chopShop.transform.localScale = Vector3.one;
            // The chop shop is added as a child of this screen at z -120 rather than through
            // UISystem, and it receives this object in Init.
            chopShop.transform.localPosition = new Vector3(0, 0, -120);
            chopShop.GetComponent<ChopShopInterface>().Init(gameObject);
        });
    }

    void OnClickGame()
    {
        UISystem.Instance.CreateLayer("PlayGround/PlayGroundInterface");
        
    }

    void OnClickMysticMaze()
    {
        UISystem.Instance.CreateLayer("MysticMaze/MysticMazeUI", delegate(GameObject layer)
        {
        });
    }
}
