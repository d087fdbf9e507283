using UnityEngine;

/// <summary>
/// The end of a battle: won or lost, the coins and experience it brought, the honour of a boss
/// battle, and the star's condition (met or not) or a hint for the next try; a hint "0" is none.
/// Its button closes it with 1.
/// </summary>
public class Battle_Result_MsgBox : MessageBox
{
	public StringIDLabel m_pobjTitle;
	public UILabel m_pobjCoins;
	public UILabel m_pobjExp;
	public UILabel m_pobjHonor;
	public StringIDLabel m_pobjHint;
	public UILabel m_pobjCondition;
	public UISprite m_pobjConditionMark;

	public void Init(bool bWin)
	{
		m_pobjTitle.stringID = bWin ? "battleWin" : "battleLose";
		m_pobjHonor.gameObject.SetActive(false);
		m_pobjHint.gameObject.SetActive(false);
		m_pobjCondition.gameObject.SetActive(false);
	}

	public void SetCoins(int coins)
	{
		m_pobjCoins.text = coins.ToString();
	}

	public void SetExp(int exp)
	{
		m_pobjExp.text = exp.ToString();
	}

	public void SetHornor(int honor)
	{
		m_pobjHonor.gameObject.SetActive(true);
		m_pobjHonor.text = honor.ToString();
	}

	public void SetHint(string hint)
	{
		m_pobjHint.gameObject.SetActive(hint != "0");
		m_pobjHint.stringID = hint;
	}

	public void SetCondition(string text, bool bAchieved)
	{
		m_pobjCondition.gameObject.SetActive(true);
		m_pobjCondition.text = text;
		m_pobjConditionMark.spriteName = bAchieved ? "star" : "star_gray";
	}

	private void OnClickOK()
	{
		Close(1);
	}
}
