using UnityEngine;
using LitJson;

/// <summary>
/// One pending salary record of the salary box: its icon and amount by "AwardType" ("1" coins,
/// "2" diamonds, "3" tickets) and "AwardValue", and what it was paid for ("Content").
/// </summary>
public class AwardPrefab : MonoBehaviour
{
	public UISprite m_uiSprite;
	public StringIDLabel m_strlabelAward;
	public UILabel m_labelContent;

	private static readonly string[] m_strSprites = { "coin.jpg", "gem.jpg", "cash.jpg" };

	public void Init(JsonData record)
	{
		int type = int.Parse(record["AwardType"].ToString());
		if (type >= 1 && type <= m_strSprites.Length)
		{
			m_uiSprite.spriteName = m_strSprites[type - 1];
		}
		m_strlabelAward.stringID = "activity" + type;
		m_strlabelAward.Format(record["AwardValue"].ToString());
		m_labelContent.text = record.Contains("Content") ? record["Content"].ToString() : string.Empty;
	}
}
