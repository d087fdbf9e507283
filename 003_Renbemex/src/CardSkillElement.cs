using UnityEngine;

/// <summary>
/// One skill of a card or rune in a details pop-up: its name and its category's icon.
/// </summary>
public class CardSkillElement : MonoBehaviour
{
	public UILabel m_labelName;

	public UISprite m_spriteCategory;

	public void setSkill(string strName, int n32Category)
	{
		m_labelName.text = strName;
		m_spriteCategory.spriteName = "skill_category_" + n32Category;
	}
}
