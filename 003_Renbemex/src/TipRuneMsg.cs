/*
 * Fills a rune tip panel from a rune id, a level and an experience value. setRuneID sets the name,
 * stars, property sprite, condition, property key and experience text, then starts loading the
 * icon. setCardSkill shows only the skills tied to the given level. For each of those skills it
 * adds an icon and rewrites the right-panel skill labels through setOutside. The loader kept in
 * m_pobjLoader is reloaded when the application resumes.
 */
using UnityEngine;

public class TipRuneMsg : MonoBehaviour {

    #region Inspector书写参数
    public UILabel m_labName;
    public StarNumManager m_StarNumManager;
    public UITexture m_uitexRuneTex;
    public UILabel m_labelLevel;

    public UISprite m_property;
    /// <summary>
    /// 技能的技能插入位置
    /// </summary>
    public GameObject m_Skills;
    public GameObject m_SkillElement;

    public StringIDLabel m_labeOutCondition;
    public UILabel m_labeOutExpNum;
    public UILabel m_labeOutLevel;
    public UILabel m_labeOutRuneName;
    public StringIDLabel m_labeOutRuneProperty;
    public UILabel m_labeOutSkillName;
    public StringIDLabel m_labeOutSkillTxt;
    public GameObject m_ExpFrame;

    public StringIDLabel m_Stxt1;
    public StringIDLabel m_Stxt2;
    #endregion

    #region 私有变量
    private int m_n32SkillNum = 0;   //技能数目
    private string m_strID = null;
    private ResourceSystem.Loader m_pobjLoader = null;

    /// <summary>
    /// Public, so the icon spacing can be changed in the Inspector; 46 is its default.
    /// </summary>
    public float m_f32Height = 46.0f;
    #endregion

    #region Unity回调

    void Awake()
    {
        // Assigns the two caption string keys once, before any rune is set.
        m_Stxt1.stringID = "种族:";
        m_Stxt2.stringID = "发动条件";
    }

    #endregion

    #region 公有
    /// <summary>
    /// 设置对应的卡片信息
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    public void setRuneID(string id, int level, int exp)
    {
        RuneInfo info = Singleton<RuneDataBase>.Instance.GetRuneForID(id);

        m_strID = id;

        // An unknown rune clears only the left-side name, level, stars, sprite and image, then
        // returns. Skill icons, right-panel labels and experience text keep their earlier
        // contents.
        if (info == null)
        {
            m_property.spriteName = null;
            m_uitexRuneTex.mainTexture = null;
            m_labName.text = string.Empty;
            m_labelLevel.text = "0";
            m_StarNumManager.setStarNum(0);
            return;
        }

        // The sprite name is built from the property value, so property "2" gives "rune2".
        m_property.spriteName = "rune" + info.Property;

        m_labName.text = info.RuneName;
        m_labelLevel.text = level.ToString();
        m_StarNumManager.setStarNum(info.Star);

        // This call also sets the right panel's rune name, skill name, skill text and level
        // through setOutside.
        setCardSkill(id, level);
        //右侧说明

        m_labeOutCondition.text = info.Condition;

        string property = info.Property;
        // A property value outside 1 to 4 keeps "g_qua".
        string propertyString = "g_qua";
        #region 属性
        switch (property)
        {
            case "1":
                propertyString = "g_qua"; //血量
                break;
            case "2":
                propertyString = "w_qua"; //防御
                break;
            case "3":
                propertyString = "wi_qua"; //智力
                break;
            case "4":
                propertyString = "f_qua"; //灵力
                break;
        }
        #endregion

        m_labeOutRuneProperty.stringID = propertyString;

        // The experience text is shown only while level + 1 is below the cap, so ExpArray[level +
        // 1] is read only in that case. With a cap of 5, level 3 shows progress and level 4 shows
        // "max".
        if (level + 1 < RuneInfo.m_cn32MaxLevel)
        {
            m_labeOutExpNum.text = (exp - info.ExpArray[level]).ToString() + "/" + (info.ExpArray[level + 1] - info.ExpArray[level]).ToString();
        }
        else
        {
            m_labeOutExpNum.text = "max";
        }
        

        // The loader field is passed by ref so the call can set the loader that OnApplicationPause
        // reloads.
        ResourceSystem.Load(
                Common.GetRuneIconPath(info.RuneId), ref m_pobjLoader, true
                , delegate(Object asset)
                {
                    m_uitexRuneTex.mainTexture = asset as Texture;
                });
    }

    /// <summary>
    /// Pausing does nothing; only resuming reloads the rune icon.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        // 针对卡牌图片资源做特别处理
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
        {
            return;
        }

        if (null != m_pobjLoader)
        {
            m_pobjLoader.Reload();
        }
    }

    /// <summary>
    /// Toggles the frame and the experience label; this panel has no fill bar.
    /// </summary>
    public void showExp(bool bShow)
    {
        m_ExpFrame.SetActive(bShow);
        m_labeOutExpNum.gameObject.SetActive(bShow);
    }
    #endregion

    #region 私有方法

    void setProperty(string property)
    {
        switch (property)
        {
            case "1":
                m_property.spriteName = "rune2"; //血量
                break;
            case "2":
                m_property.spriteName = "rune3"; //防御
                break;
            case "3":
                m_property.spriteName = "rune4"; //攻击力
                break;
            case "4":
                m_property.spriteName = "rune5"; //灵力
                break;
        }
    }

    /// <summary>
    /// 设置卡片技能
    /// </summary>
    void setCardSkill(string id, int level)
    {
        RuneInfo info = Singleton<RuneDataBase>.Instance.GetRuneForID(id);
        string[] idarr = null;

        //删除原有的技能
        for (int i = 0; i < m_Skills.transform.childCount; i++)
        {
            Destroy(m_Skills.transform.GetChild(i).gameObject);
        }
        // Destroy is deferred, so the old icons are unparented here to keep them out of the new
        // list; the icon counter then restarts at zero.
        m_Skills.transform.DetachChildren();
        m_n32SkillNum = 0;

        //增加技能icon

        if (level == 0 && !string.IsNullOrEmpty(info.LockSkill1))
        {
            idarr = info.LockSkill1.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addSkillIcon(idarr[n32Index]);
                // Every call rewrites the same right-panel labels. With "a_b" the panel ends up
                // showing b, if b has skill data.
                setOutside(info, idarr[n32Index], level);
            }
        }

        if (level == 1 && !string.IsNullOrEmpty(info.LockSkill2))
        {
            idarr = info.LockSkill2.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addSkillIcon(idarr[n32Index]);
                setOutside(info, idarr[n32Index], level);
            }
        }

        if (level == 2 && !string.IsNullOrEmpty(info.LockSkill3))
        {
            idarr = info.LockSkill3.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addSkillIcon(idarr[n32Index]);
                setOutside(info, idarr[n32Index], level);
            }
        }

        if (level == 3 && !string.IsNullOrEmpty(info.LockSkill4))
        {
            idarr = info.LockSkill4.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addSkillIcon(idarr[n32Index]);
                setOutside(info, idarr[n32Index], level);
            }
        }

        if (level == 4 && !string.IsNullOrEmpty(info.LockSkill5))
        {
            idarr = info.LockSkill5.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addSkillIcon(idarr[n32Index]);
                setOutside(info, idarr[n32Index], level);
            }
        }

       
    }

    void addSkillIcon(string id)
    {
        // As on the card panel, setCardSkill removes the old icons and restarts m_n32SkillNum first.
        SkillData skillInfo = Singleton<SkillDataBase>.Instance.GetSkillData(id);
        if (skillInfo != null)
        {
            GameObject skillobj = Instantiate(m_SkillElement) as GameObject;
            skillobj.transform.parent = m_Skills.transform;
            // Icons stack upward at 46 × index; ids without skill data take no slot.
            skillobj.transform.localPosition = new Vector3(0,
                                                          m_f32Height * m_n32SkillNum,
                                                          0.0f);
            skillobj.transform.localScale = Vector3.one;

            CardSkillElement skillscript = skillobj.GetComponent<CardSkillElement>();
            skillscript.setSkill(skillInfo.Name, skillInfo.SkillCategory);
            m_n32SkillNum++;
        }
    }

    void setOutside(RuneInfo info, string id, int level)
    {
        SkillData skillInfo = Singleton<SkillDataBase>.Instance.GetSkillData(id);
        if (skillInfo != null)
        {
        // These labels change only when the skill id resolves to data; the level label shows the
        // raw level value.
        m_labeOutRuneName.text = info.RuneName;
        m_labeOutSkillName.text = skillInfo.Name;
        m_labeOutSkillTxt.text = skillInfo.Desc;
        m_labeOutLevel.text = level.ToString();
        }
    }


    #endregion

}
