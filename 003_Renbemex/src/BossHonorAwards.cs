using UnityEngine;
using LitJson;

/// <summary>
/// The world boss's reward table, opened from the rankings: a row for each rank's award
/// (RankAwards, each {Rank, AwardType, AwardValue}), one for the last blow (WinAward) and one for
/// each honor reached (HonorAwards, each {Honor, AwardType, AwardValue}); AwardType as the chat's
/// award list names it (RankAwardType). The player's honor is shown above them.
/// </summary>
public class BossHonorAwards : MonoBehaviour
{
	public UILabel m_labelMyHonor;
	public UIGrid m_gridAwards;
	public GameObject m_objHonorAwardElement;

	public void Init(int honor, JsonData rankAwards, JsonData winAward, JsonData honorAwards)
	{
		m_labelMyHonor.text = honor.ToString();
		for (int i = 0; i < rankAwards.Count; i++)
		{
			AddRow(HonorAwardElement.RankType.RankAwards, rankAwards[i]["Rank"].ToString(), rankAwards[i]);
		}
		AddRow(HonorAwardElement.RankType.WinAward, string.Empty, winAward);
		for (int i = 0; i < honorAwards.Count; i++)
		{
			AddRow(HonorAwardElement.RankType.HonorAwards, honorAwards[i]["Honor"].ToString(), honorAwards[i]);
		}
		m_gridAwards.repositionNow = true;
	}

	void AddRow(HonorAwardElement.RankType type, string rank, JsonData award)
	{
		GameObject go = Instantiate(m_objHonorAwardElement) as GameObject;
		go.name = m_gridAwards.transform.childCount.ToString("000");
		go.transform.parent = m_gridAwards.transform;
		go.transform.localScale = Vector3.one;
		HonorAwardElement row = go.GetComponent<HonorAwardElement>();
		row.SetRankType(type);
		row.SetRankNum(rank);
		string value = award["AwardValue"].ToString();
		switch ((RankAwardType)int.Parse(award["AwardType"].ToString()))
		{
			case RankAwardType.CUSTOM_CARD:
				row.SetAwardType(HonorAwardElement.AwardType.Card);
				row.SetTexHead(value, "0");
				value = Singleton<CardDataBase>.Instance.GetCardForID(value).CardName;
				break;
			case RankAwardType.CUSTOM_RUNE:
				row.SetAwardType(HonorAwardElement.AwardType.Rune);
				value = Singleton<RuneDataBase>.Instance.GetRuneForID(value).RuneName;
				break;
			case RankAwardType.NOTE:
				row.SetAwardType(HonorAwardElement.AwardType.Magic);
				break;
			case RankAwardType.COINS:
				row.SetAwardType(HonorAwardElement.AwardType.Coins);
				break;
		}
		row.SetAwardNum(value);
	}

	void OnReturn()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
