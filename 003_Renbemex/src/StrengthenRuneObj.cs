/*
 * Fills the before/after panel of a rune strengthening result with the gained exp, both levels and
 * a skill name for each level. Each level picks one of the rune's LockSkill entries, with level n
 * mapping to LockSkill n+1.
 */
using UnityEngine;

public class StrengthenRuneObj : MonoBehaviour 
{
    public UILabel m_labelExp;
    public UILabel m_labelLevel1;
    public UILabel m_labelLevel2;
    public StringIDLabel m_labelSkill1;
    public StringIDLabel m_labelSkill2;
   

    // Use this for initialization

    public void Init(string id, int exp, int level1, int level2)
    {
        UserRuneInfo userInfo = null;

        if (UserData.Instance.Runes != null)
        {
            userInfo = UserData.Instance.Runes.GetUserRuneInfo(id);
        }
        else if (UserData.Instance.CardGroup != null)
        {
            userInfo = UserData.Instance.CardGroup.GetUserRuneInfo( id);
        }

        if (userInfo == null)
        {
            DebugLog.LogError("userruneInfo == null");
            return;
        }

        RuneInfo runeInfo = Singleton<RuneDataBase>.Instance.GetRuneForID(userInfo.RuneId);

        m_labelExp.text = exp.ToString() + "EXP";
        m_labelLevel1.text = "LV" + level1.ToString();
        m_labelLevel2.text = "LV" + level2.ToString();

        string skillid1 = string.Empty;
        string skillid2 = string.Empty;

        // Before-level maps 0..3 to LockSkill1..4; any other level, or an empty entry, leaves
        // skillid1 empty.
        if (level1 == 0 && !string.IsNullOrEmpty(runeInfo.LockSkill1))
        {
            skillid1 = runeInfo.LockSkill1;
        }
        else if (level1 == 1 && !string.IsNullOrEmpty(runeInfo.LockSkill2))
        {
            skillid1 = runeInfo.LockSkill2;
        }
        else if (level1 == 2 && !string.IsNullOrEmpty(runeInfo.LockSkill3))
        {
            skillid1 = runeInfo.LockSkill3;
        }
        else if (level1 == 3 && !string.IsNullOrEmpty(runeInfo.LockSkill4))
        {
            skillid1 = runeInfo.LockSkill4;
        }

        // After-level maps 0..4 to LockSkill1..5. Example: level1 = 1 and level2 = 3 give
        // LockSkill2 and LockSkill4.
        if (level2 == 0 && !string.IsNullOrEmpty(runeInfo.LockSkill1))
        {
            skillid2 = runeInfo.LockSkill1;
        }
        else if (level2 == 1 && !string.IsNullOrEmpty(runeInfo.LockSkill2))
        {
            skillid2 = runeInfo.LockSkill2;
        }
        else if (level2 == 2 && !string.IsNullOrEmpty(runeInfo.LockSkill3))
        {
            skillid2 = runeInfo.LockSkill3;
        }
        else if (level2 == 3 && !string.IsNullOrEmpty(runeInfo.LockSkill4))
        {
            skillid2 = runeInfo.LockSkill4;
        }
        else if (level2 == 4 && !string.IsNullOrEmpty(runeInfo.LockSkill5))
        {
            skillid2 = runeInfo.LockSkill5;
        }

        // Both names are shown only when the level changed and both levels found a skill.
        // Otherwise the before-skill fills both labels; with no before-skill the labels keep their
        // current text.
        if (level1 != level2 && !string.IsNullOrEmpty(skillid1) && !string.IsNullOrEmpty(skillid2))
        {
            SkillData skill1 = Singleton<SkillDataBase>.Instance.GetSkillData(skillid1);
            SkillData skill2 = Singleton<SkillDataBase>.Instance.GetSkillData(skillid2);
            setRuneSkill(skill1.Name, skill2.Name);
        }
        else if (!string.IsNullOrEmpty(skillid1))
        {
            SkillData skill1 = Singleton<SkillDataBase>.Instance.GetSkillData(skillid1);
            setRuneSkill(skill1.Name, skill1.Name);
        }
    }


    void setRuneSkill(string skill1, string skill2)
    {
        m_labelSkill1.text = skill1;
        m_labelSkill2.text = skill2;
    }
}
