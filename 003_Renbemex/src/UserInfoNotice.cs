/*
 * Keeps the main screen's header and badges in step with the user data. OnUpdateUserInfo fills the
 * level, gem, coin and name labels, loads the head picture, and uses GameClient.NextTick to
 * schedule the creation or removal of the friend, mail, boss and salary badges. The thief and
 * play-ground handlers do the same for their markers. In English clients, Start greys three
 * feature buttons and points their clicks at this object's unlock message boxes while saving the
 * real targets. OnUpdateUserInfo gives those targets back once the player reaches levels 7, 11 and
 * 21.
 */
using UnityEngine;

public class UserInfoNotice : MonoBehaviour
{
    public UILabel m_pobjLvLabel;
    public UILabel m_pobjNameLabel;
    public UILabel m_pobjGemLabel;
    public UILabel m_pobjCoinLabel;
    public UIButton m_pobjSocietyButton;
    public UIButton m_pobjMenuButton;
    public UIButton m_pobActivityButton;
    public GameObject m_PlayerHeader;
    public GameObject m_objAwardParent;
    public GameObject m_objAwardPrefab;
    public GameObject m_objPlayGround;
    public GameObject m_objChopShopButton;
    public GameObject m_objMysticMazeButton;
    public UIGrid m_objGrid1;
    public UITexture m_objHeaderPic;
    public GameObject m_LabelNew;
    public GameObject m_LabelSigh;
    public GameObject m_BossNoticeButton;
    public GameObject m_ThieveNoticeButton;

    GameObject m_objLabelNew;
    GameObject m_objLabelSigh;
    GameObject m_objBossNotice;
    GameObject m_objThieveNotice;
    GameObject m_objAward;
    public UIGrid m_Gride;

    public GameObject m_buttonStrength;
    public GameObject m_buttonArena ;
    public GameObject m_buttonMuse ;
    GameObject m_objStrengthTarget ;
    GameObject m_objArenaTarget ;
    GameObject m_objMuseTarget ;
    string m_strStrengthFunction;
    string m_strArenaFunction ;
    string m_strMuseFunction ;


    ResourceSystem.Loader m_pobjLoader = null;

	void Start()
    {
        // In English clients this must run before OnUpdateUserInfo reaches availableBtn, because
        // the saved targets and function names are filled only here.
        if (GameClient.Instance.m_strLanguage == "en")
        {
            disabledBtn(m_buttonStrength);
            disabledBtn(m_buttonArena);
            disabledBtn(m_buttonMuse);
            //modify buttonFunctionName
            setLevelfunctionName(m_buttonStrength, "OnUnLock7", ref m_objStrengthTarget, ref m_strStrengthFunction);
            setLevelfunctionName(m_buttonArena, "OnUnLock11", ref m_objArenaTarget, ref m_strArenaFunction);
            setLevelfunctionName(m_buttonMuse, "OnUnLock21", ref m_objMuseTarget, ref m_strMuseFunction);

        }
    }
    void OnGetUserInfo(Response ret)
    {
        // On failure it only logs, and the labels keep their previous values.
        if (!ret.Success)
        {
            DebugLog.Log("Get User Info failure");
            return;
        }

        OnUpdateUserInfo();
    }


	void OnGetPlayGround(Response2 res)
	{
        if( !res.Success )
        {
            return;
        }
        // A stat of "0" always hides the play ground; any other value shows it only from level 10
        // and otherwise leaves it as it was.
        if (res.Data["stat"].ToString() == "0")
        {
			m_objPlayGround.SetActive(false);
		}
        else if( UserData.Instance.Info.Level >= 10)
        {
			m_objPlayGround.SetActive(true);
		}

        // The grid is repositioned whether or not the play ground button changed.
        m_Gride.Reposition();
	}

    void OnGetThieves(Response ret)
    {
        // Only the first thief decides the notice. Alive with FleeTime above zero creates it, dead
        // or below zero removes it, and an alive thief at exactly zero changes nothing.
        ThievesInfo thieves = UserData.Instance.Thieves;
        if (null != thieves && thieves.Count > 0)
        {
            if (null != thieves.Get(0) && !thieves.Get(0).isDead && thieves.Get(0).FleeTime > 0 && null == m_objThieveNotice)
            {
                // Work is deferred to the next tick; CreateThievesNotice checks the field again in
                // case another call queued it too.
                GameClient.Instance.NextTick(CreateThievesNotice);
            }

            if (null != thieves.Get(0) && (thieves.Get(0).isDead || thieves.Get(0).FleeTime < 0))
            {
                GameClient.Instance.NextTick(DestroyThievesNotice);
            }
        }
        else
        {
            if (null != m_objThieveNotice)
            {
                // When no thieves are left, an existing notice is removed on the next tick.
                GameClient.Instance.NextTick(DestroyThievesNotice); 
            }
        }

    }
    void CreateThievesNotice()
    {
        // Returns when a notice already exists, so repeated queued calls add only one.
        if (null != m_objThieveNotice)
            return;
        m_objThieveNotice = (GameObject)Instantiate(m_ThieveNoticeButton);
        m_objThieveNotice.transform.parent = m_PlayerHeader.transform;
        m_objThieveNotice.transform.localPosition = new Vector3(0, 0, -1);
        m_objThieveNotice.transform.localScale = Vector3.one;
        UISprite[] sprites = m_objThieveNotice.transform.GetComponentsInChildren<UISprite>();
        if (null == sprites)
            return;
        foreach (UISprite sprite in sprites)
        {
            // Only sprites from the ui_text atlas are resized to their native pixel size.
            if (sprite.atlas.name != "ui_text")
                continue;
            sprite.MakePixelPerfect();
        }
    }

    void DestroyThievesNotice()
    {
        // The field is not cleared. Unity treats a destroyed object as equal to null once
        // destruction completes, so the null checks elsewhere see the notice as gone.
        if (m_objThieveNotice != null)
            Destroy(m_objThieveNotice);
    }

    void CreateBossLabel()
    {
        if (null != m_objBossNotice)
            return;
        m_objBossNotice = (GameObject)Instantiate(m_BossNoticeButton);
        // The boss notice joins the m_Gride grid, so the grid is repositioned to make room for it.
        m_objBossNotice.transform.parent = m_Gride.transform;
        m_objBossNotice.transform.localPosition = new Vector3(0, 0, -1);
        m_objBossNotice.transform.localScale = Vector3.one;
        UISprite[] sprites = m_objBossNotice.transform.GetComponentsInChildren<UISprite>();
        if (null == sprites)
            return;
        foreach (UISprite sprite in sprites)
        {
            if (sprite.atlas.name != "ui_text")
                continue;
            sprite.MakePixelPerfect();
        }
        m_Gride.Reposition();
    }

    void DestroyBossLabel()
    {
        if (m_objBossNotice != null)
            Destroy(m_objBossNotice);

        // Destroy takes effect at the end of the frame, so the grid is repositioned on the next
        // tick, when the label no longer counts as a child.
        GameClient.Instance.NextTick(RefreshGrid);
    }

    void RefreshGrid()
    {
        m_Gride.Reposition();
    }
    void CreateNewMailLabel()
    {
        if (null != m_objLabelSigh)
            return;
        m_objLabelSigh = (GameObject)Instantiate(m_LabelSigh);
        m_objLabelSigh.transform.parent = m_pobjMenuButton.transform;
        // The mail marker sits at a fixed offset on the menu button, as the friend marker does on
        // the society button.
        m_objLabelSigh.transform.localPosition = new Vector3(-63, 13, -1);
        m_objLabelSigh.transform.localScale = Vector3.one;
    }
    void OnRefresh()
    {
        RefreshGrid();
    }

    void DestroyNewMailLabel()
    {
        if (m_objLabelSigh != null)
            Destroy(m_objLabelSigh);
    }

    void CreateNewFriendLabel()
    {
        if (null != m_objLabelNew)
            return;
        m_objLabelNew = (GameObject)Instantiate(m_LabelNew);
        m_objLabelNew.transform.parent = m_pobjSocietyButton.transform;
        m_objLabelNew.transform.localPosition = new Vector3(-87, 0, -1);
        m_objLabelNew.transform.localScale = Vector3.one;
    }

    void DestroyNewFriendLabel()
    {
        if (m_objLabelNew != null)
            Destroy(m_objLabelNew);
    }

    void CreateAward()
    {
        if (null != m_objAward)
            return;
        m_objAward = Instantiate(m_objAwardPrefab) as GameObject;
        m_objAward.transform.parent = m_objAwardParent.transform;
        m_objAward.transform.localPosition = new Vector3(0, 0, -1);      
        m_objAward.GetComponent<UISprite>().MakePixelPerfect();
    }

    void DestroyAward()
    {
        if (m_objAward != null)
            Destroy(m_objAward);
    }

    void OnUpdateUserInfo()
    {
        UserInfo info = UserData.Instance.Info;
		if(info == null)    {
            return;
        }

        m_pobjLvLabel.text = info.Level.ToString();
        m_pobjGemLabel.text = info.Cash.ToString();
        m_pobjCoinLabel.text = info.Coins.ToString();
        m_pobjNameLabel.text = info.NickName;
		
        // Passing m_pobjLoader by ref keeps the loader, so OnApplicationPause can reload the head
        // texture when the app resumes.
        ResourceSystem.Load(
            Common.GetCardHeadPath(UserData.Instance.Info.Avatar, UserData.Instance.Info.Sex.ToString()), ref m_pobjLoader,
            delegate(Object asset)
            {
                m_objHeaderPic.mainTexture = asset as Texture;
            });

        // A badge change is scheduled only when its field disagrees with the data. For example,
        // FriendApplyNum 3 with no label queues CreateNewFriendLabel, and FriendApplyNum 0 with a
        // label queues its removal.
        if (info.FriendApplyNum > 0)
        {
            if(null == m_objLabelNew)
                GameClient.Instance.NextTick(CreateNewFriendLabel);
        }
        else
        {
            if (null != m_objLabelNew)
                GameClient.Instance.NextTick(DestroyNewFriendLabel);

        }



        if( info.NewEmail > 0 )
        {
            if (null == m_objLabelSigh)
                GameClient.Instance.NextTick(CreateNewMailLabel);
        }
        else
        {
            if (null != m_objLabelSigh)
                GameClient.Instance.NextTick(DestroyNewMailLabel);
        }


        if (info.Boss)
        {
            if (null == m_objBossNotice)
                GameClient.Instance.NextTick(CreateBossLabel);
        }
        else
        {
            if (null != m_objBossNotice)
                GameClient.Instance.NextTick(DestroyBossLabel);
        }


        // A SalaryCount below zero leaves the award icon untouched; only exactly zero removes it.
        if (info.SalaryCount > 0)
        {
            if (null == m_objAward)
                GameClient.Instance.NextTick(CreateAward);
        }
        else if ((null != m_objAward) && (info.SalaryCount == 0))
        {
            if (null != m_objAward)
                GameClient.Instance.NextTick(DestroyAward);
        }


        // Both feature buttons are managed only for the chs language; for any other language their
        // active state is left unchanged here.
        if (info.m_pobjData.Contains("DevoteActStatus") 
		&& Singleton<LanguageSystem>.Instance.CurrentLanguage == "chs"
		&& info.m_pobjData["DevoteActStatus"].Contains("maze")) 
		{
            if ((bool)info.DevoteActStatus["maze"])
			{
                m_objChopShopButton.SetActive(true);
            }
            else
            {
                m_objChopShopButton.SetActive(false);
            }


        }

        if (info.m_pobjData.Contains("openMysticalMaze")
        && Singleton<LanguageSystem>.Instance.CurrentLanguage == "chs")
        {
            // openMysticalMaze is compared as text, so only the value 1 shows the button.
            if (info.m_pobjData["openMysticalMaze"].ToString() == "1")
            {
                m_objMysticMazeButton.SetActive(true);
            }
            else
            {
                
                m_objMysticMazeButton.SetActive(false);
            }

        }
        #region level a function
        // The thresholds 7, 11 and 21 match OnUnLock7, OnUnLock11 and OnUnLock21; below them, the
        // greyed button keeps its redirected click.
        if (info.Level >= 7)
        {
            availableBtn(m_buttonStrength, m_objStrengthTarget, m_strStrengthFunction);
        }
        if(info.Level >= 11)
        {
            availableBtn(m_buttonArena, m_objArenaTarget, m_strArenaFunction);
        }
        if (info.Level >= 21)
        {
            availableBtn(m_buttonMuse, m_objMuseTarget, m_strMuseFunction);
        }
        #endregion
        UserData.Instance.ResuestPlayGroundState();

        m_objGrid1.Reposition();

    }

    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        // Only resuming (pause false) reloads the head texture through the loader kept by
        // OnUpdateUserInfo.
        if (pause) 
            return;
        if (m_pobjLoader != null)
            m_pobjLoader.Reload();

    }
   
    #region level unlock messages
    void OnUnLock7()
    {
        // The unlock level is passed as the format argument of the unlockButtonLevel text, here 7.
        UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
        {
            Alpha_MsgBox alpha_msg = layer.GetComponent<Alpha_MsgBox>();
            string[] strArray = { 7.ToString() };
            alpha_msg.Init("unlockButtonLevel", "dialog_sclose");
            alpha_msg.setFormatInfo(strArray);
            return;
        });
    }
    void OnUnLock11()
    {
        UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
        {
            Alpha_MsgBox alpha_msg = layer.GetComponent<Alpha_MsgBox>();
            string[] strArray = { 11.ToString() };
            alpha_msg.Init("unlockButtonLevel", "dialog_sclose");
            alpha_msg.setFormatInfo(strArray);
            return;
        });
    }
    void OnUnLock21()
    {
        UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
        {
            Alpha_MsgBox alpha_msg = layer.GetComponent<Alpha_MsgBox>();
            string[] strArray = { 21.ToString() };
            alpha_msg.Init("unlockButtonLevel", "dialog_sclose");
            alpha_msg.setFormatInfo(strArray);
            return;
        });
    }
    #endregion

    /// <summary>
    /// Activates the button. In English clients it also whitens the colors greyed by disabledBtn
    /// and restores the click target and function name saved by setLevelfunctionName.
    /// </summary>
    void availableBtn(GameObject obj, GameObject target, string functionName)
    {
        obj.SetActive(true);
        if (GameClient.Instance.m_strLanguage != "en")
            return;
        UIButton btn = obj.GetComponent<UIButton>();
        btn.hover = Color.white;
        btn.tweenTarget.GetComponent<UISprite>().color = Color.white;
        btn.defaultColor = Color.white;
        UIButtonMessage buttonMessage = obj.GetComponent<UIButtonMessage>();
        buttonMessage.target = target;
        buttonMessage.functionName = functionName;

    }
    /// <summary>
    /// Greys the button by copying its disabled color into the default, hover and sprite colors.
    /// The button stays active and clickable, so clicks reach the redirected unlock handler.
    /// </summary>
    void disabledBtn(GameObject obj)
    {
        obj.SetActive(true);
        UIButton btn = obj.GetComponent<UIButton>();
        btn.tweenTarget.GetComponent<UISprite>().color = btn.disabledColor;
        btn.defaultColor = btn.disabledColor;
        btn.hover = btn.disabledColor;
    }
    /// <summary>
    /// Saves the button's current message target and function into the ref fields, then points it
    /// at this object and the given unlock handler.
    /// </summary>
    void setLevelfunctionName(GameObject obj, string functionName, ref GameObject target, ref string fName)
    {
        UIButtonMessage buttonMessage = obj.GetComponent<UIButtonMessage>();
        target = buttonMessage.target;
        fName = buttonMessage.functionName;
        buttonMessage.target = gameObject;
        buttonMessage.functionName = functionName;
    }
}
