/*
 * Settings screen: shows the player's avatar, sound and auto-battle toggles and, for English, a
 * Facebook bind button, and opens the avatar picker and the nickname window as children. The
 * avatar choice is local: HeaderPrefab calls Select, which updates the texture and UserData, and
 * the choice is sent to the server only when the player leaves through OnRetrun.
 */
using UnityEngine;

public class Menu_SetInterface : MonoBehaviour {

    public GameObject m_objHeadersSetPrefab = null;
    private GameObject m_objHeadersSet = null;
    private GameObject m_objChangeName = null;
    public GameObject m_objChangeNickNameChs = null;
    public GameObject m_objChangeHead = null;
    public GameObject m_objChangeHeadChs = null;
    public GameObject m_objChangeNamePrefab = null;
    public UITexture m_uiTexHeader = null;
    public UISprite m_pobjBGMOn       = null,
					m_pobjBGMOff      = null,
					m_pobjSFXOn       = null,
					m_pobjSFXOff      = null,
					m_pobjAutoBattleOn= null,
					m_pobjAutoBattleOff= null,
                    m_pobjBGFacebook  = null;
	/// <summary>
	/// Passed by ref to every avatar load, so OnApplicationPause can reload the avatar texture
	/// after resume.
	/// </summary>
	ResourceSystem.Loader m_pobjLoader	= null;
	
    void OnRefresh()
    {
        if (GameClient.Instance.m_strLanguage == "en")
            UpdateFacebookTex();
    }

    /// <summary>
    /// Redraws the toggles from the current settings by calling the same handlers a click uses.
    /// </summary>
    private void OnLoad(UISystem.LoadOperation op)
    {
		ResourceSystem.Load(Common.GetCardHeadPath(UserData.Instance.Info.Avatar, UserData.Instance.Info.Sex + ""), ref m_pobjLoader, asset =>
        {
			m_uiTexHeader.mainTexture = asset as Texture;
        });

        // Any volume above zero counts as on and is reset to full: a stored 0.4 becomes 1.0
        // through OnBGMOn.
        if (AudioSystem.BGMVolume > 0.0f)
            OnBGMOn();
        else
            OnBGMOff();
        if (AudioSystem.SFXVolume > 0.0f)
            OnSFXOn();
        else
            OnSFXOff();
        if (UserSettings.AutoBattle)
            OnAutoBattleOn();
        else
            OnAutoBattleOff();

        m_objChangeNickNameChs.SetActive(false);
        m_objChangeHeadChs.SetActive(false);
        m_objChangeHead.SetActive(true);

        // Outside English the whole Facebook button, the sprite's parent, is hidden.
        if (GameClient.Instance.m_strLanguage != "en")
            m_pobjBGFacebook.transform.parent.gameObject.SetActive(false);
        else
            UpdateFacebookTex();
    }

    //选择相应的头像
    public void Select(string cardid)
    {
		ResourceSystem.Load(Common.GetCardHeadPath(cardid, UserData.Instance.Info.Sex + ""), ref m_pobjLoader, asset =>
        {
			m_uiTexHeader.mainTexture = asset as Texture;
        });
        // Only local; OnRetrun sends it to the server.
        UserData.Instance.Info.Avatar = cardid;
    }
    
	void OnApplicationPause(bool pause)
	{
		DebugLog.Log("OnApplicationPause = " + pause);
		if (pause)
			return;
		if (m_pobjLoader != null) 
		{
			m_pobjLoader.Reload();
		}
	}

    //点击换相应的头像
    void OnClickChangeHeader()
    {
        // Each click creates a new picker; the field holds the latest one, which OnRetrun
        // destroys.
        m_objHeadersSet = Instantiate(m_objHeadersSetPrefab) as GameObject;
        m_objHeadersSet.transform.parent = gameObject.transform;
        m_objHeadersSet.transform.localScale = Vector3.one;
        m_objHeadersSet.transform.localPosition = new Vector3(0, 0, -10);
        m_objHeadersSet.GetComponent<HeadersInterface>().Init(gameObject);
     }

    void OnClickChangeNickName()
    {
        m_objChangeName = Instantiate(m_objChangeNamePrefab) as GameObject;
        m_objChangeName.transform.parent = gameObject.transform;
        m_objChangeName.transform.localScale = Vector3.one;
        m_objChangeName.transform.localPosition = new Vector3(-100, 100, -25);
        m_objChangeName.GetComponent<ChangeNickNameInterface>().Init();
    }

    void OnRetrun()
    {
        // A back press with the picker open closes just the picker; only a press without it saves
        // the avatar and leaves the screen.
        if (m_objHeadersSet != null)
        {
            Destroy(m_objHeadersSet);
            m_objHeadersSet = null;
        }
        else
        {
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("Avatar", UserData.Instance.Info.Avatar);
            // The screen is left without waiting for the reply; a refused save is told and the
            // server's avatar read back.
            HttpClient.Instance.Request("user.php?do=EditAvatar", wwwForm, OnAckEditAvatar);
            UISystem.Instance.Backward(gameObject);
        }
    }

	void OnAckEditAvatar(Response res)
    {
        if (res.NetError || !res.Success)
        {
            string message = res.ErrorMessage;
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                layer.GetComponent<Alpha_MsgBox>().Init(message, "dialog_sclose");
            });
            UserData.Instance.RequestUserInfo();
        }
    }

    /// <summary>
    /// In each toggle pair the "blue" sprite marks the active side and "black" the other, and the
    /// setting is written at once.
    /// </summary>
    void OnBGMOn()
    {
        m_pobjBGMOn.spriteName = "blue";
        m_pobjBGMOff.spriteName = "black";
		AudioSystem.BGMVolume = 1.0f;
    }

    void OnBGMOff()
    {
		m_pobjBGMOn.spriteName = "black";
        m_pobjBGMOff.spriteName = "blue";
		AudioSystem.BGMVolume = 0.0f;
	}

    void OnSFXOn()
    {
        m_pobjSFXOn.spriteName = "blue";
        m_pobjSFXOff.spriteName = "black";
        AudioSystem.SFXVolume = 1.0f;
    }

    void OnSFXOff()
    {
		m_pobjSFXOn.spriteName = "black";
        m_pobjSFXOff.spriteName = "blue";
        AudioSystem.SFXVolume = 0.0f;
    }
	 
    void OnAutoBattleOn()
    {
        m_pobjAutoBattleOn.spriteName = "blue";
        m_pobjAutoBattleOff.spriteName = "black";
        UserSettings.AutoBattle = true;
    }

    void OnAutoBattleOff()
    {
		m_pobjAutoBattleOn.spriteName = "black";
        m_pobjAutoBattleOff.spriteName = "blue";
        UserSettings.AutoBattle = false;
	}

    void OnAckBindFacebook()
    {
        UISystem.Instance.CreateLayer("Menu_Set/BindFacebook");
    }

    /// <summary>
    /// A bound account shows the disconnect sprite, otherwise the connect sprite; OnRefresh repeats
    /// this for English.
    /// </summary>
    void UpdateFacebookTex()
    {
        if (UserPassportData.isBindType("facebook"))
            m_pobjBGFacebook.spriteName = "rect_FacebookDisconnect";
        else
            m_pobjBGFacebook.spriteName = "rect_FacebookConnect";
	}
}
