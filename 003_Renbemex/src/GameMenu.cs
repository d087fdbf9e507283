/*
 * Game menu layer: most handlers open a named layer, exit asks for confirmation before logging
 * out, and the forum and blog buttons open a webview. On load and on refresh, a new-mail badge is
 * created under its parent while the user has unread mail and destroyed when there is none. The
 * client language hides one social button on load and picks which page the blog button opens.
 */
using Platform;
using UnityEngine;

public class GameMenu : MonoBehaviour {

    public GameObject m_labelNewEmailParent;
    /// <summary>
    /// The live badge instance; null means no badge is shown.
    /// </summary>
    GameObject m_objLabelNewEmail = null;
    public GameObject m_labelNewEmailPrefab;
    public GameObject m_objLuntan;
    public GameObject m_objWeibo;
    /// <summary>
    /// Opened by OnClickSoftBlog for any language other than "en" and "ru".
    /// </summary>
    public string m_WeiBoUrl = "http://weibo.example/cardgame";
    /// <summary>
    /// Opened by OnClickSoftBlog when the language is "en".
    /// </summary>
    public string m_FacebookUrl = "https://fanpage.example/CardGameFansPage";
    /// <summary>
    /// Opened by OnClickSoftBlog when the language is "ru".
    /// </summary>
    public string m_vkUrl = "https://fanpage.example/CardGameFansPage";
    /// <summary>
    /// Has no default here, so the forum button opens whatever value is assigned to this serialized
    /// field.
    /// </summary>
    public string m_ForumUrl;

	void OnExitGame()	{

        UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", (GameObject layer) =>
            {
                Agree_Cancel_MsgBox msgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
                msgBox.Init("exitLogin");
                msgBox.SetCallback((int ret) =>
                    {
                        // Only a result of 1 logs out; any other result just closes the box.
                        if (ret == 1)
                        {
                            GameClient.Instance.Logout();
                        }
                    });
            });
	}

	void OnRetrun()	{
        UISystem.Instance.Backward(gameObject);
	}
    private void OnLoad(UISystem.LoadOperation op)
    {
        // A positive unread count creates the badge once, and a zero or negative count removes an
        // existing one.
        if (UserData.Instance.Info.NewEmail > 0)
        {
            if (m_objLabelNewEmail == null)
                CreateNewMailLabel();
        }
        else if (m_objLabelNewEmail != null)
        {
            DestroyNewMailLabel();
        }
        // "ru" hides the weibo button and "en" hides the forum button; any other language keeps
        // both.
        if (GameClient.Instance.m_strLanguage == "ru")
        {
            m_objWeibo.SetActive(false);
        }
        else if (GameClient.Instance.m_strLanguage == "en")
        {
            m_objLuntan.SetActive(false);
     
        }
    }
    private void OnRefresh(UISystem.LoadOperation op)
    {
        if (UserData.Instance.Info.NewEmail > 0)
        {
            if (m_objLabelNewEmail == null)
                CreateNewMailLabel();
        }
        else if (m_objLabelNewEmail != null)
        {
            DestroyNewMailLabel();
        }
    }

    private void CreateNewMailLabel()
    {
        // The guard keeps repeated calls from stacking several badges.
        if (m_objLabelNewEmail != null)
            return;

        m_objLabelNewEmail = (GameObject)GameObject.Instantiate(m_labelNewEmailPrefab);
        m_objLabelNewEmail.transform.parent = m_labelNewEmailParent.transform;
        m_objLabelNewEmail.transform.localPosition = new Vector3(0, 0, -2); //panel的zdepth为-1时 所以要加在他的上面
        m_objLabelNewEmail.transform.localScale = Vector3.one;
    }

    private void DestroyNewMailLabel()
    {
        if (m_objLabelNewEmail != null)
            GameObject.Destroy(m_objLabelNewEmail);
    }
    private void OnClickMenuCards()
    {
        UISystem.Instance.CreateLayer("Menu_Cards/Menu_Cards");
    }

    private void OnClickMenuRune()
    {
        UISystem.Instance.CreateLayer("Menu_Runes/Menu_Runes");
    }

    private void OnClickUpdateRecord()
    {
        UISystem.Instance.CreateLayer("Menu_UpdateRecord/Menu_UpdateRecord");
    }

    private void OnClickHelp()
    {
        UISystem.Instance.CreateLayer("Menu_Help/Menu_Help");
    }

    private void OnClickAchievement()
    {
        UISystem.Instance.CreateLayer("Menu_Achievement/Menu_Achievement");
    }

    private void OnClickSetting()
    {
        UISystem.Instance.CreateLayer("Menu_Set/Menu_Set");
    }

    private void OnClickEmail()
    {
        UISystem.Instance.CreateLayer("Menu_Mail/Menu_Mail");
    }

    private void OnClickThieveList()
    {
        UISystem.Instance.CreateLayer("ThieveWar/ThieveList");
    }

    private void OnClickFightRecords()
    {
        UISystem.Instance.CreateLayer("Menu_FightRecords/Menu_FightRecords");
    }

    private void OnClickForum()
    {
        Platform.Platform.GetInstance().OpenWebview(m_ForumUrl);
    }
    private void OnClickSoftBlog()
    {
        // Uses the same language codes as OnLoad to choose between the three pages.
        if (GameClient.Instance.m_strLanguage == "en")
        {
            Platform.Platform.GetInstance().OpenWebview(m_FacebookUrl);
        }
        else if (GameClient.Instance.m_strLanguage == "ru")
        {
            Platform.Platform.GetInstance().OpenWebview(m_vkUrl);
        }
        else
        {
            Platform.Platform.GetInstance().OpenWebview(m_WeiBoUrl);	
        }
    }
}
