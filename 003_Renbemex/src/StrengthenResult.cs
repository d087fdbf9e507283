/*
 * Shows the result of a card strengthening, card evolution wash or rune strengthening. It creates
 * the card or rune element under m_Cardparent and the matching detail panel under m_ParentObj. It
 * then sets an exp bar for progress into the next level. InitCard and InitRune store the ID, level
 * and exp for the details button.
 */
using UnityEngine;

public class StrengthenResult : MonoBehaviour 
{
    public Transform m_Cardparent;

    public GameObject m_objCardElement;
    public GameObject m_objRuneElement;

    public GameObject m_StrengthenCardObj;
    public GameObject m_StrengthenRuneObj;
    public GameObject m_EvolutionWashObj;
   

    public UISprite m_uisprExpRed;
    public UILabel m_labeExpNum;

    public UILabel m_uilabLevel;

    public Transform m_ParentObj;

    public StringIDLabel m_stringID1;

    private string m_strID;
    private int m_n32level;
    private int m_n32exp;

    /// <summary>
    /// Picks which lookup and detail window OnGUIClickDefDetails uses; set by InitCard and
    /// InitRune.
    /// </summary>
    private bool m_bIsCard = true;

    void Awake()
    {
        m_stringID1.stringID = "查看详情";
    }


    // 初始化强化卡牌结果
    public void InitCard(string id, int exp, int level1, int level2)
    {
        UserCardInfo userInfo = null;

        // Uses Cards when it exists and CardGroup only when Cards is null.
        if (UserData.Instance.Cards != null)
        {
            userInfo = UserData.Instance.Cards.GetUserCardInfo(id);
        }
        else if ( UserData.Instance.CardGroup != null)
        {
            userInfo = UserData.Instance.CardGroup.GetUserCardInfo(id);
        }

        if (userInfo == null)
        {
            DebugLog.LogError("userCard == null");
            return;
        }
        // 卡牌·符文
        m_bIsCard = true;

        m_strID = id;
        // The detail window later opens at the post-strengthening level and exp given here, not at
        // what UserData holds.
        m_n32level = level2;
        m_n32exp = exp;

        GameObject objCard = Instantiate(m_objCardElement) as GameObject;

        objCard.transform.parent = m_Cardparent;
        objCard.transform.localPosition = new Vector3(0, 0, -1);
        objCard.transform.localScale = new Vector3(1, 1, 1);

        objCard.name = "CardElement_" + m_strID;

        m_uilabLevel.text = "Lv." + level2.ToString();
        UICardElement card = objCard.GetComponent<UICardElement>();
        // The element is drawn at level2, the new level, not at the card's stored level.
        card.setCard(userInfo.UserCardId, level2, false);


        // 强化结果信息
        GameObject objResult = Instantiate(m_StrengthenCardObj) as GameObject;

        objResult.transform.parent = m_ParentObj;
        objResult.transform.localPosition = Vector3.zero;
        objResult.transform.localScale = Vector3.one;
        StrengthenCardObj cardobj = objResult.GetComponent<StrengthenCardObj>();
        cardobj.Init(id, exp, level1, level2);


        CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(userInfo.CardId);
        // An evolved card caps at m_cn32MaxLevel2 instead of m_cn32MaxLevel; once the next level
        // passes the cap, the bar is full and reads "max".
        int n32nextlevel = level2 + 1;
        int n32Maxlevel = userInfo.Evolution ? CardInfo.m_cn32MaxLevel2 : CardInfo.m_cn32MaxLevel;
        if (n32nextlevel > n32Maxlevel)
        {
            m_uisprExpRed.fillAmount = 1f;
            m_labeExpNum.text = "max";
        }
        else
        {
            // Progress within the current level: (exp - ExpArray[level2]) / (ExpArray[level2 + 1]
            // - ExpArray[level2]). Example: ExpArray[3] = 300, ExpArray[4] = 500, exp = 380 and
            // level2 = 3 give 80 / 200 = 0.4, and the label reads "80/200".
            m_uisprExpRed.fillAmount = (exp - cardInfo.ExpArray[level2]) * 1.0f
                    / (cardInfo.ExpArray[n32nextlevel] - cardInfo.ExpArray[n32nextlevel - 1]) * 1.0f;

            m_labeExpNum.text = (exp - cardInfo.ExpArray[level2]).ToString() + "/" +
                (cardInfo.ExpArray[n32nextlevel] - cardInfo.ExpArray[n32nextlevel - 1]).ToString();
        }

        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthResult);
    }

    /// <summary>
    /// 进化洗练结果
    /// </summary>
    /// <param name="id"></param>
    /// <param name="strSkillNew"></param>
    /// <param name="strSkillLevel"></param>
    /// <param name="strSkillOld"></param>
    /// <param name="washTime"></param>
    /// <param name="isPreview"></param>
    public void InitEvolutionCard(string id, string strSkillNew, string strSkillLevel, string strSkillOld, int washTime, bool isPreview)
    {
        // Hides the details button for this result.
        m_stringID1.transform.parent.gameObject.SetActive(false);
        // The ID, level and exp fields are not set here, so on a fresh object the details handler
        // returns early; its button is hidden above anyway.
        UserCardInfo userInfo = null;

        if (UserData.Instance.Cards != null)
        {
            userInfo = UserData.Instance.Cards.GetUserCardInfo(id);
        }
        else if (UserData.Instance.CardGroup != null)
        {
            userInfo = UserData.Instance.CardGroup.GetUserCardInfo(id);
        }

        if (userInfo == null)
        {
            DebugLog.LogError("userCard == null");
            return;
        }

        GameObject objCard = Instantiate(m_objCardElement) as GameObject;

        objCard.transform.parent = m_Cardparent;
        objCard.transform.localPosition = new Vector3(0, 0, -1);
        objCard.transform.localScale = new Vector3(1, 1, 1);

        objCard.name = "CardElement_" + id;

        UICardElement card = objCard.GetComponent<UICardElement>();
        // Level and exp come from the stored user record, since this path receives no level
        // numbers.
        card.setCard(userInfo.UserCardId, userInfo.Level, false, true);


        CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(userInfo.CardId);

        m_uilabLevel.text = "Lv." + userInfo.Level.ToString();

        // 洗练结果信息
        GameObject objResult = Instantiate(m_EvolutionWashObj) as GameObject;

        objResult.transform.parent = m_ParentObj;
        objResult.transform.localPosition = Vector3.zero;
        objResult.transform.localScale = Vector3.one;
        EvolutionWashObj washobj = objResult.GetComponent<EvolutionWashObj>();
        // 后赋于这个之前的那个技能
        washobj.Init(id, strSkillNew, strSkillLevel, strSkillOld, washTime, isPreview);


        int n32nextlevel = userInfo.Level + 1;
        // Always uses the evolved level cap, regardless of userInfo.Evolution.
        int n32Maxlevel = CardInfo.m_cn32MaxLevel2;
        if (n32nextlevel > n32Maxlevel)
        {
            m_uisprExpRed.fillAmount = 1f;
            m_labeExpNum.text = "max";
        }
        else
        {
            m_uisprExpRed.fillAmount = (userInfo.Exp - cardInfo.ExpArray[userInfo.Level]) * 1.0f
                    / (cardInfo.ExpArray[n32nextlevel] - cardInfo.ExpArray[n32nextlevel - 1]) * 1.0f;

            m_labeExpNum.text = (userInfo.Exp - cardInfo.ExpArray[userInfo.Level]).ToString() + "/" +
                (cardInfo.ExpArray[n32nextlevel] - cardInfo.ExpArray[n32nextlevel - 1]).ToString();
        }

        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthResult);
    }

    // 初始化符文
    public void InitRune(string id, int exp, int level1, int level2)
    {
        // Runes fall back to CardGroup only when Runes is null.
        UserRuneInfo userInfo = null;
        if (UserData.Instance.Runes != null)
        {
            userInfo = UserData.Instance.Runes.GetUserRuneInfo(id);
        }
        else if (UserData.Instance.CardGroup != null)
        {
            userInfo = UserData.Instance.CardGroup.GetUserRuneInfo(id);
        }

        if ( userInfo == null )
        {
            DebugLog.LogError("userruneInfo == null");
            return ;
        }
        // 卡牌·符文
        m_bIsCard = false;

        m_strID = id;
        m_n32level = level2;
        m_n32exp = exp;

        GameObject objRune = Instantiate(m_objRuneElement) as GameObject;

        objRune.transform.parent = m_Cardparent;
        objRune.transform.localPosition = new Vector3(0, 0, -1);
        objRune.transform.localScale = new Vector3(1, 1, 1);

        objRune.name = "RuneElement_" + m_strID;

        m_uilabLevel.text = "Lv." + level2.ToString();
        UIRuneElement rune = objRune.GetComponent<UIRuneElement>();
        rune.setRune(userInfo.UserRuneId, level2, false);


        GameObject objResult = Instantiate(m_StrengthenRuneObj) as GameObject;

        objResult.transform.parent = m_ParentObj;
        objResult.transform.localPosition = Vector3.zero;
        objResult.transform.localScale = Vector3.one;
        StrengthenRuneObj runeobj = objResult.GetComponent<StrengthenRuneObj>();
        runeobj.Init(id, exp, level1, level2);


        RuneInfo runeInfo = Singleton<RuneDataBase>.Instance.GetRuneForID(userInfo.RuneId);
        int n32nextlevel = level2 + 1;
        // Runes count as maxed once level2 + 1 reaches RuneInfo.m_cn32MaxLevel; cards use a strict
        // greater-than.
        if (n32nextlevel >= RuneInfo.m_cn32MaxLevel)
        {
            m_uisprExpRed.fillAmount = 1f;
            m_labeExpNum.text = "max";
        }
        else
        {
            m_uisprExpRed.fillAmount = (exp - runeInfo.ExpArray[level2]) * 1.0f 
                    / (runeInfo.ExpArray[n32nextlevel] - runeInfo.ExpArray[n32nextlevel - 1]) * 1.0f;

            m_labeExpNum.text = (exp - runeInfo.ExpArray[level2]).ToString() + "/" + 
                (runeInfo.ExpArray[n32nextlevel]-runeInfo.ExpArray[n32nextlevel -1]).ToString();
        }

        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthResult);
    }

    /// <summary>
    /// Does nothing until InitCard or InitRune has stored an ID. If the chosen collection has no
    /// such ID, user is null and the following call fails.
    /// </summary>
    void OnGUIClickDefDetails()
    {
        if (string.IsNullOrEmpty(m_strID))
        {
            return;
        }


        if (m_bIsCard)
        {
            UserCardInfo user = UserData.Instance.Cards != null ? UserData.Instance.Cards.GetUserCardInfo(m_strID) : UserData.Instance.CardGroup.GetUserCardInfo(m_strID);
            TiptopCardDetails.CreateBaseCardID(user.CardId, m_n32level, m_n32exp, null, null, true, user.Evolution, user.WashTime, user.SkillNew, null);
        }
        else
        {
            UserRuneInfo user = UserData.Instance.Runes != null ? UserData.Instance.Runes.GetUserRuneInfo(m_strID) : UserData.Instance.CardGroup.GetUserRuneInfo(m_strID);
            TiptopCardDetails.CreateBaseRuneID(user.RuneId, m_n32level, m_n32exp, null, null, null, true);
        }
    }

    void OnClickBackButton()
    {
        UISystem.Instance.Backward(gameObject);
    }
}
