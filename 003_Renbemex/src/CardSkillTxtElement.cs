using UnityEngine;

/// <summary>
/// One skill of a card in its details, as text: name, description and the level that unlocks it.
/// </summary>
public class CardSkillTxtElement : MonoBehaviour
{
	public UILabel m_labelName;

	public UILabel m_labelDesc;

	public UILabel m_labelLock;

	public void SetSkill(string strName, string strDesc)
	{
		m_labelName.text = strName;
		m_labelDesc.text = strDesc;
	}

	/// <summary>0: the skill is unlocked; else the level it unlocks at.</summary>
	public void SetLockLevel(int n32Level)
	{
		m_labelLock.gameObject.SetActive(n32Level > 0);
		m_labelLock.text = "Lv." + n32Level;
	}

	/// <summary>The height the row takes: its name's line and its description's lines.</summary>
	public float GetHeight()
	{
		return (m_labelName.relativeSize.y * m_labelName.transform.localScale.y) + (m_labelDesc.relativeSize.y * m_labelDesc.transform.localScale.y);
	}
}
