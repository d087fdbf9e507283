/*
 * Fills a card tip panel from a card id, a level, an energy value, an evolution flag, a wash time
 * and an evolution skill id. setCardSkill builds the skill icon column and setOutside fills the
 * right-side panel: name, race, wash time, experience bar and skill text rows. Each of them looks
 * the card up again by id. Both rebuild their lists from scratch on every call, so the panel can
 * be reused for another card. The card image loads through a loader kept in a field, which is
 * reloaded when the application resumes.
 */
using UnityEngine;

/// <summary>
/// 卡片提示页面
/// </summary>
public class TipCardMsg : MonoBehaviour {

    #region Inspector书写参数

    public UISprite m_uisprCardBackground;
    public UITexture m_uitexCardTex;
    public UILabel m_labelNextLevel;
    public UILabel m_labelTimeWait;
    public StarNumManager m_StarNumManager;

    //卡片主要数据
    public UILabel m_labelName;            //名字
    public UILabel m_labelAttack;          //攻击
    public UILabel m_labelHP;             //生命
    public UILabel m_labelLevel;          //等级
    public UILabel m_labelCost;           //消耗数值

    /// <summary>
    /// 技能的技能插入位置
    /// </summary>
    public GameObject m_Skills;
    /// <summary>
    /// m_SkillElement is cloned once per icon under m_Skills, and m_skillTxtElement once per text
    /// row under m_SkillTxts.
    /// </summary>
    public GameObject m_SkillElement;
    public GameObject m_SkillTxts;
    public GameObject m_skillTxtElement;

    /// <summary>
    /// The fill sprite and the "current/needed" label form the experience bar; showExp toggles them
    /// together with m_ExpFrame.
    /// </summary>
    public UISprite m_uisprExpRed;
    public UILabel m_labeExpNum;

    public UILabel m_labeOutLevel;
    public UILabel m_labeOutName;
    public StringIDLabel m_OutCardRace;
    public StringIDLabel m_OutWashTime;
    public StringIDLabel m_Stxt1;

    public GameObject m_ExpFrame;


    #endregion

    #region 私有变量

    /// <summary>
    /// Counts the icons placed in the current build and sets each new icon's vertical slot;
    /// setCardSkill resets it to zero.
    /// </summary>
    private int m_n32SkillNum = 0;   //技能数目
    private int m_n32ID = 0;
    private ResourceSystem.Loader m_pobjLoader = null;

    /// <summary>
    /// m_f32OffHeight is the gap left under each skill text row; m_f32Height is the spacing between
    /// icons.
    /// </summary>
    private float m_f32OffHeight = 50.0f;
    private float m_f32Height = 41.0f;

    #endregion

    #region Unity回调

    void Awake()
    {
        // Assigns the race caption's string key once, before any card is set.
        m_Stxt1.stringID = "种族:";
    }
    #endregion

    #region API

    /// <summary>
    /// 设置对应的卡片信息
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    public void setCardID(string id, int level, int energy)
    {
        // Shows an unevolved card with wash time 0 and no evolution skill.
        setCardID(id, level, energy, false, 0, null);
    }

    /// <summary>
    /// 设置对应的卡片信息
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    public void setCardID(string id, int level, int energy,bool evolution, int washTime, string skillID)
    {
        // A null or empty id returns at once and leaves whatever the panel showed before.
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(id);
        if (info != null)
        {
            //卡片背景(稀有度框)
            m_uisprCardBackground.spriteName = CardDataBase.GetCardFrameMiddle(info.Race, evolution);

            //卡片名字
            m_labelName.text = info.CardName;
            //卡片等级
            m_labelLevel.text = level.ToString();


            // The level indexes the stat arrays directly, so it must be a valid index; level 3
            // reads the fourth entry.
            m_labelAttack.text = info.AttackArray[level].ToString();
            m_labelHP.text = info.HpArray[level].ToString();

            m_StarNumManager.setStarNum(info.Star);

            // Evolved cards show the evolution cost instead of the base cost.
            if (evolution)
            {
                m_labelCost.text = info.EvoCost.ToString();
            }
            else
            {
                m_labelCost.text = info.Cost.ToString();
            }
            

            m_labelTimeWait.text = info.Wait.ToString();
            

            // The icon column is built first, then the right panel, from the same arguments.
            setCardSkill(id, level, evolution, skillID);

            setOutside(id, level, energy, evolution, washTime, skillID);

            //卡片图片
            ResourceSystem.Load(
                Common.GetCardImgPath(info.CardId), ref m_pobjLoader, true
                , delegate(Object asset)
                {
                    // Runs with the loaded asset; if the asset is not a Texture, the as cast
                    // leaves the image empty.
                    m_uitexCardTex.mainTexture = asset as Texture;
                });
        }
        else
        {

            // Reset branch for an unknown id: fields go to zero or empty, and the old skill icons
            // and skill text rows are removed.
            m_uisprCardBackground.spriteName = null;

            m_labelName.text = string.Empty;
            m_labelLevel.text = "0";

            m_labelAttack.text = "0";
            m_labelHP.text = "0";

            m_StarNumManager.setStarNum(0);

            m_labelCost.text = "0";
            m_labelTimeWait.text = "0";

            m_uitexCardTex.mainTexture = null;


            m_labeOutName.text = string.Empty;
            m_labeOutLevel.text = "0";


            m_labeExpNum.text = "0/0";
            m_uisprExpRed.fillAmount = 0;

            // Destroy only takes effect at frame end, so childCount stays fixed while this loop
            // runs; DetachChildren then unparents the old objects at once.
            for (int i = 0; i < m_Skills.transform.childCount; i++)
            {
                Destroy(m_Skills.transform.GetChild(i).gameObject);
            }
            m_Skills.transform.DetachChildren();
            for (int i = 0; i < m_SkillTxts.transform.childCount; i++)
            {
                Destroy(m_SkillTxts.transform.GetChild(i).gameObject);
            }
            m_SkillTxts.transform.DetachChildren();
        }
    }

    void OnApplicationPause(bool pause)
    {
        // 针对卡牌图片资源做特别处理
        DebugLog.Log("OnApplicationPause = " + pause);
        // Pausing does nothing; only resuming reloads the card image.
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
    /// Shows or hides the frame, label and fill sprite of the experience bar as one group.
    /// </summary>
    public void showExp(bool bShow)
    {
        m_ExpFrame.SetActive(bShow);
        m_labeExpNum.gameObject.SetActive(bShow);
        m_uisprExpRed.gameObject.SetActive(bShow);
    }

    #endregion


    #region 私有方法

    /// <summary>
    /// 设置卡片技能
    /// </summary>
    private void setCardSkill(string id, int level, bool evolution, string skillID)
    {
        CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(id);

        //删除原有的技能
        for (int i = 0; i < m_Skills.transform.childCount; i++)
        {
            Destroy(m_Skills.transform.GetChild(i).gameObject);
        }
        // Unparenting right away keeps the old icons, which are still alive until frame end, out
        // of the new list.
        m_Skills.transform.DetachChildren();


        //增加技能icon
        m_n32SkillNum = 0;

        string[] idarr = null;
        // The evolution skill is added first, so it takes the lowest slot; it needs evolution, a
        // skill id and level at least m_cn32SkillLevel3.
        if (evolution && !string.IsNullOrEmpty(skillID) && level >= CardInfo.m_cn32SkillLevel3)
        {
            //添加进制的进化技能
            addSkillIcon(skillID);
        }

        //锁定技能2
        if (!string.IsNullOrEmpty(info.LockSkill2))
        {
            // Ids are joined with '_', so "11_12" yields two icons, but only once the level
            // reaches m_cn32SkillLevel2. Icons stack in the order evolution skill, LockSkill2,
            // LockSkill1, Skill.
            idarr = info.LockSkill2.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                //这里是要判定下解锁等级的
                if (level >= CardInfo.m_cn32SkillLevel2)
                {
                    addSkillIcon(idarr[n32Index]);
                }
            }
        }

        //锁定技能1
        if (!string.IsNullOrEmpty(info.LockSkill1))
        {
            idarr = info.LockSkill1.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                //这里是要判定下解锁等级的
                if (level >= CardInfo.m_cn32SkillLevel1)
                {
                    addSkillIcon(idarr[n32Index]);
                }
            }
        }

        //初始技能
        if (!string.IsNullOrEmpty(info.Skill))
        {
            idarr = info.Skill.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addSkillIcon(idarr[n32Index]);
            }
        }
    }

    void addSkillIcon(string id)
    {
        SkillData skillInfo = Singleton<SkillDataBase>.Instance.GetSkillData(id);
        if (skillInfo != null)
        {
            GameObject skillobj = Instantiate(m_SkillElement) as GameObject;
            skillobj.transform.parent = m_Skills.transform;
            // The icon goes at y = 41 × its index, so the third icon sits at 82. Ids with no skill
            // data are skipped without taking a slot, which leaves no gap.
            skillobj.transform.localPosition = new Vector3(0,
                                                          m_f32Height * m_n32SkillNum,
                                                          0.0f);
            skillobj.transform.localScale = Vector3.one;

            CardSkillElement skillscript = skillobj.GetComponent<CardSkillElement>();
            skillscript.setSkill(skillInfo.Name, skillInfo.SkillCategory);
            m_n32SkillNum++;
        }
    }

    /// <summary>
    /// 显示右侧面板信息
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    private void setOutside(string id, int level, int energy, bool evolution,int washTime,string skillID)
    {
        CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(id);


        m_labeOutName.text = info.CardName;
        m_labeOutLevel.text = level.ToString();

        #region 种族
        // Any race value not listed below keeps the "boss_Race" key.
        string raceString = "boss_Race";
        switch (info.Race)
        {
            case "1":
                raceString = "kindom"; //王国
                break;
            case "2":
                raceString = "senlin"; //森林
                break;
            case "3":
                raceString = "manghuan"; //莽荒
                break;
            case "4":
                raceString = "hell"; //核心炼狱
                break;
            case "99":
                raceString = "items"; //道具
                break;
        }

        m_OutCardRace.stringID = raceString;

        // The wash-time label is shown only for evolved cards, and hidden again for a later
        // non-evolved card.
        if (evolution)
        {
            string[] args = new string[1];
            args[0] = washTime.ToString();
            m_OutWashTime.gameObject.SetActive(true);
            m_OutWashTime.Format(args);
        }
        else
        {
            m_OutWashTime.gameObject.SetActive(false);
        }

        #endregion

        #region  进度条

        // Evolved cards use the second level cap. Below the cap the bar shows progress inside the
        // current level. With ExpArray[level]=100, ExpArray[level+1]=250 and energy 160, the label
        // reads "60/150" and the fill is 0.4.
        int maxLevel = evolution ? CardInfo.m_cn32MaxLevel2 : CardInfo.m_cn32MaxLevel;
        if (level < maxLevel)
        {
            m_labeExpNum.text = (energy - info.ExpArray[level]).ToString() + "/" + (info.ExpArray[level + 1] - info.ExpArray[level]).ToString();
            m_uisprExpRed.fillAmount = (float)(energy - info.ExpArray[level]) / (float)(info.ExpArray[level + 1] - info.ExpArray[level]);
        }
        else
        {
            // At or above the cap no next threshold is read; the bar is full and the label reads
            // "max".
            m_labeExpNum.text = "max";
            m_uisprExpRed.fillAmount = 1.0f;
        }
     

        #endregion

        #region 技能列表
        //删除技能
        for (int i = 0; i < m_SkillTxts.transform.childCount; i++)
        {
            Destroy(m_SkillTxts.transform.GetChild(i).gameObject);
        }
        m_SkillTxts.transform.DetachChildren();

        // Passed by ref to every addOutsideSkill call. Rows start at y 0 and each one moves this
        // value further down.
        float f32StartHeight = 0; 

        //增加技能
        string[] idarr = null;
        if (!string.IsNullOrEmpty(info.Skill))
        {
            idarr = info.Skill.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addOutsideSkill(idarr[n32Index], 0, ref f32StartHeight);
            }
        }
        

        //锁定技能
        if (!string.IsNullOrEmpty(info.LockSkill1))
        {
            idarr = info.LockSkill1.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                // A lock level of 0 marks the row as unlocked; otherwise the level needed is
                // passed for display. The text rows run Skill, LockSkill1, LockSkill2, then the
                // evolution skill, which is the reverse of the icon order.
                addOutsideSkill(idarr[n32Index], level >= CardInfo.m_cn32SkillLevel1 ?
                                                 0 : CardInfo.m_cn32SkillLevel1, ref f32StartHeight);
            }
        }


        if (!string.IsNullOrEmpty(info.LockSkill2))
        {
            idarr = info.LockSkill2.Split('_');
            for (int n32Index = 0; n32Index < idarr.Length; n32Index++)
            {
                addOutsideSkill(idarr[n32Index], level >= CardInfo.m_cn32SkillLevel2 ?
                                                 0 : CardInfo.m_cn32SkillLevel2, ref f32StartHeight);
            }
        }

        if (evolution)
        {
            // The evolution row unlocks at m_cn32SkillLevel3, as the icon list above does.
            addOutsideSkill(skillID, level >= CardInfo.m_cn32SkillLevel3 ?
                                                 0 : CardInfo.m_cn32SkillLevel3, ref f32StartHeight);
        }
        #endregion
    }

    /// <summary>
    /// 默认技能
    /// </summary>
    /// <param name="id"></param>
    void addOutsideSkill(string id, int nLockLevel,ref float height)
    {
        // Ids without skill data add no row and leave the height unchanged.
        SkillData skillInfo = Singleton<SkillDataBase>.Instance.GetSkillData(id);
        if (skillInfo != null)
        {
            GameObject skillobj = Instantiate(m_skillTxtElement) as GameObject;
            skillobj.transform.parent = m_SkillTxts.transform;
            skillobj.transform.localPosition = new Vector3(0,height , 0.0f);
            skillobj.transform.localScale = Vector3.one;

            CardSkillTxtElement skillscript = skillobj.GetComponent<CardSkillTxtElement>();
            skillscript.SetSkill(skillInfo.Name, skillInfo.Desc);
            skillscript.SetLockLevel(nLockLevel);
            // The next row starts below this row's measured height plus the 50-unit gap, so a row
            // 30 tall moves the next start from 0 to -80.
            height = height - (skillscript.GetHeight() + m_f32OffHeight);
        }
    }

    #endregion

}
