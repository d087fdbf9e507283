/*
 * Fills a wash-result panel for one card. It looks up the user's card by ID, then writes the wash
 * count, skill level cap, old skill name and new skill name into labels. It hides the preview
 * marker unless previewing, and stops early with an error log if no card is found.
 */
using UnityEngine;

// 进化：洗练上下武器技能信息界面
public class EvolutionWashObj : MonoBehaviour{

    public UILabel m_labelWashTime;   // 洗练第几次
    public UILabel m_labelMaxLevel;   // 技能等级上限
    public UILabel m_labelSkilEl;     // 技能名:E1
    public UILabel m_labelSkilE2;     // 技能名:E2
    public GameObject m_LabelPreview; // 预览显示
 
    public void Init(string id, string strSkillNew, string strSkillLevel,string strSkillOld,int washTime,bool isPreview)
    {
        
        UserCardInfo userCard = null;
        // Cards takes priority, and CardGroup is consulted only when Cards is null, not when the
        // lookup in Cards fails.
        if (UserData.Instance.Cards != null)
        {
            userCard = UserData.Instance.Cards.GetUserCardInfo(id);
        }
        else if (UserData.Instance.CardGroup != null)
        {
            userCard = UserData.Instance.CardGroup.GetUserCardInfo(id);
        }

        if (userCard == null)
        {
            DebugLog.LogError("userCard == null");
            return;
        }
        CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(userCard.CardId);
        // 洗练第几次
        if (string.IsNullOrEmpty(strSkillOld)) {
            m_labelWashTime.text = washTime.ToString();
        } else {
            m_labelWashTime.text = (washTime + 1).ToString();
        }

        m_labelMaxLevel.text = strSkillLevel;    // 技能等级上限
        // 洗练之前技能名
        if (string.IsNullOrEmpty(strSkillOld)) {
            m_labelSkilEl.text = null;
        } else if (Singleton<SkillDataBase>.Instance.GetSkillData(strSkillOld) == null) {
            m_labelSkilEl.text = null;
        } else {
            m_labelSkilEl.text = Singleton<SkillDataBase>.Instance.GetSkillData(strSkillOld).Name;
        }

        // An empty new skill ID leaves the E2 label with whatever text it already had.
        if (!string.IsNullOrEmpty(strSkillNew))
        {
            SkillData skillNew = Singleton<SkillDataBase>.Instance.GetSkillData(strSkillNew);
            m_labelSkilE2.text = skillNew == null ? null : skillNew.Name;   //洗练之后技能名
        }
        // The preview object is only ever hidden here, never re-shown, so a reused panel stays
        // hidden after one non-preview call.
        if (!isPreview) {
            m_LabelPreview.SetActive(false);
        }
    }


}
