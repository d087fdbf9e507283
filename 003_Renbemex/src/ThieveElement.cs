/*
 * One row of the thief list: setThief fills the type, level, HP, attack count, names, head image
 * and flee state from a Thief, and sets the selected or normal background. A click sends the id up
 * the hierarchy and marks the row selected, and OnCancelSelect unmarks it when it is given the
 * same id. The head-image loader is kept so the image reloads on resume.
 */
using System;
using UnityEngine;

public class ThieveElement : MonoBehaviour
{
    public StringIDLabel m_strIDThieveType;
    public StringIDLabel m_strIDRunaway_1;
    public StringIDLabel m_strIDRunaway_2;
    public StringIDLabel m_strIDRunaway_3;
    public StringIDLabel m_labelLevel;
    public UILabel m_labelAttack;
    public UILabel m_labelAttackNum;
    public StringIDLabel m_labelDiscoverer;
    public StringIDLabel m_labelLastAttack;
    public UITexture m_texHeaderPic;
    public TimeCountdown m_labelRunawayTime;
    public UISprite m_sprBackground;
    /// <summary>
    /// Thief id from the last setThief call, used by the click and deselect handlers.
    /// </summary>
    string m_n32ID;
    ResourceSystem.Loader m_pobjLoader;

    void Awake()
    {
        //列表中适用Scrollview后最后一个启动面板会保持启动状态！故将Panel删除！
        UISprite[] sprites = transform.GetComponentsInChildren<UISprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].MakePixelPerfect();
        }
        UIPanel panel = transform.GetComponent<UIPanel>();
        if (panel != null)
            UnityEngine.Object.Destroy(panel);
    }
    public void setThief(Thief thief, bool isSelect)
    {
        m_n32ID = thief.ID;
        // Type 1 shows plain text, and any other type gets an NGUI color code before the text.
        if (thief.Type == 1)
            m_strIDThieveType.text = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("mysticThief");
        else
            m_strIDThieveType.text = "[8D4BBB]" + Singleton<LanguageSystem>.Instance.IDTable.GetUIString("eliteThief");
        m_labelLevel.text = "LEVEL." + thief.TypeID;

        // The HP/HPMax ratio picks the color: 30/100 = 0.3 is yellow, 20/100 = 0.2 is red, and
        // 50/100 is plain; HPMax 0 skips both colored branches, so no division by zero happens,
        // and "[-]" ends the color after the current HP.
        if (thief.HPMax > 0 && (float)thief.HP / (float)thief.HPMax < 0.5f && (float)thief.HP / (float)thief.HPMax > 0.2f)
        {
            m_labelAttack.text = "[ffff00]" + thief.HP.ToString() + "[-]/" + thief.HPMax.ToString();
        }
        else if (thief.HPMax > 0 && (float)thief.HP/(float)thief.HPMax <=0.2f)
        {
            m_labelAttack.text = "[ff0000]" + thief.HP.ToString() + "[-]/" + thief.HPMax.ToString();
        }
        else
        {
            m_labelAttack.text = thief.HP.ToString() + "/" + thief.HPMax.ToString();
        }
        m_labelAttackNum.text = thief.Round.ToString();
        m_labelDiscoverer.text = thief.NickName;
        m_labelLastAttack.text = thief.LastAttackerName;

        ResourceSystem.Load(Common.GetCardHeadPath(thief.Avatar, thief.Sex), ref m_pobjLoader, (UnityEngine.Object asset) =>
        {
            m_texHeaderPic.mainTexture = asset as Texture;
        });
        // Status 2 shows only the second runaway label whatever the flee time; otherwise a flee
        // time of zero or less shows the third label, and a positive one starts the countdown with
        // the first label.
        if (thief.Status == 2)
        {
            m_labelRunawayTime.gameObject.SetActive(false);
            m_strIDRunaway_1.gameObject.SetActive(false);
            m_strIDRunaway_2.gameObject.SetActive(true);
            m_strIDRunaway_3.gameObject.SetActive(false);
        }
        else
        {
            if (thief.FleeTime <= 0)
            {
                m_labelRunawayTime.gameObject.SetActive(false);
                m_strIDRunaway_1.gameObject.SetActive(false);
                m_strIDRunaway_2.gameObject.SetActive(false);
                m_strIDRunaway_3.gameObject.SetActive(true);
            }
            else
            {
                m_labelRunawayTime.gameObject.SetActive(true);
                m_strIDRunaway_1.gameObject.SetActive(true);
                m_labelRunawayTime.setTime(thief.FleeTime);
                m_strIDRunaway_2.gameObject.SetActive(false);
                m_strIDRunaway_3.gameObject.SetActive(false);
            }
        }
        // The background shows whether this row is the selected one.
        if(isSelect)
            m_sprBackground.spriteName = "thieveListback1";
        else
            m_sprBackground.spriteName = "thieveListback2";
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
    void OnClick()
    {
        // With RequireReceiver, Unity logs an error if no ancestor handles OnClickThieve.
        SendMessageUpwards("OnClickThieve", m_n32ID, SendMessageOptions.RequireReceiver);
        m_sprBackground.spriteName = "thieveListback1";
    }
    void OnCancelSelect(string id)
    {
        // Only the row whose id matches goes back to the normal background.
        if(id.Equals(m_n32ID))
            m_sprBackground.spriteName = "thieveListback2";
    }
}
