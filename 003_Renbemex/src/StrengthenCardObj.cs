/*
 * Fills the before/after panel of a card strengthening result. It shows the gained exp and both
 * levels, and reads attack and HP from the card's per-level arrays. It also lists the names of
 * skills unlocked by the level jump, and hides the skill label when there are none.
 */
using UnityEngine;

public class StrengthenCardObj : MonoBehaviour 
{
    public UILabel m_labelExp;
    public UILabel m_labelLevel1;
    public UILabel m_labelLevel2;
    public UILabel m_labelAttack1;
    public UILabel m_labelAttack2;
    public UILabel m_labelHp1;
    public UILabel m_labelHp2;
    public UILabel m_labelSkill;//（技能名字--半分显示  有进化才显示剩余进化技能）文字定点 不要动物体位置

    // Use this for initialization

    public void Init(string id, int exp, int level1, int level2)
    {
        // The card is looked up in UserData.Cards first; CardGroup is used only when Cards is
        // null, not when the ID is missing from Cards.
        UserCardInfo userInfo = null;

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

        CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(userInfo.CardId);

        m_labelExp.text = exp.ToString() + "EXP";
        m_labelLevel1.text = "LV" + level1.ToString();
        m_labelLevel2.text = "LV" + level2.ToString();

        string str = string.Empty;

        // A skill counts only if the jump crosses its threshold, that is level1 < threshold <=
        // level2; a card already past it shows nothing.
        if (level1 < CardInfo.m_cn32SkillLevel1 && level2 >= CardInfo.m_cn32SkillLevel1 && !string.IsNullOrEmpty(cardInfo.LockSkill1))
        {
            SkillData skill = Singleton<SkillDataBase>.Instance.GetSkillData(cardInfo.LockSkill1);
            str += skill.Name;
        }

        if (level1 < CardInfo.m_cn32SkillLevel2 && level2 >= CardInfo.m_cn32SkillLevel2 && !string.IsNullOrEmpty(cardInfo.LockSkill2))
        {
            SkillData skill = Singleton<SkillDataBase>.Instance.GetSkillData(cardInfo.LockSkill2);
            str += "    ";
            str += skill.Name;
        }

        // The third skill comes from the card's own SkillNew and is only considered for evolved
        // cards.
        if (userInfo.Evolution)
        {
            // The evolved skill name is appended after a spacer, like the level 10 one.
            if (level1 < CardInfo.m_cn32SkillLevel3 && level2 >= CardInfo.m_cn32SkillLevel3)
            {
                SkillData skill = Singleton<SkillDataBase>.Instance.GetSkillData(userInfo.SkillNew);
                str += "    ";
                str += skill.Name;
            }
        }

        // An empty string means no threshold was crossed, so the whole label object is hidden
        // instead of showing blank text.
        if (string.IsNullOrEmpty(str))
        {
            m_labelSkill.gameObject.SetActive(false);
        }
        else
        {
            m_labelSkill.text = str;
        }

        // The arrays are indexed directly by level, so both levels must lie within AttackArray and
        // HpArray.
        m_labelAttack1.text = cardInfo.AttackArray[level1].ToString();
        m_labelAttack2.text = cardInfo.AttackArray[level2].ToString();
        m_labelHp1.text = cardInfo.HpArray[level1].ToString();
        m_labelHp2.text = cardInfo.HpArray[level2].ToString();
    }
}
