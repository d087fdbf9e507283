/*
 * Shows the player's rank and a row for each competitor from arena.php's GetRankCompetitors.
 * OnLoad asks for the list, and so does each battle that comes back with a result.
 * OnAckGetCompetitors ends the loading state, rebuilds the rows and leaves the screen on any
 * failure. A row calls Fight with its rank, which opens the battle layer.
 */
using UnityEngine;
using LitJson;

/// <summary>
/// Rank battle screen: the player's rank and the competitors ranked just above; a row's fight
/// button fights that rank, and the list is asked again after the battle.
/// </summary>
public class RankBattle : MonoBehaviour
{
	public UIGrid m_objGrids;
	public GameObject m_objRankBattleTarget;
	public UILabel m_labelMyRank;

	private void OnLoad(UISystem.LoadOperation op)
	{
		// Keeps the screen loading until OnAckGetCompetitors calls OnLoadOK.
		op.bInLoading = true;
		NetSGetCompetitors();
	}

	private void NetSGetCompetitors()
	{
		HttpClient.Instance.Request("arena.php?do=GetRankCompetitors", null, OnAckGetCompetitors);
	}

	private void OnAckGetCompetitors(Response res)
	{
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success) { UISystem.Instance.Backward(gameObject); return; }

		for (int i = 0; i < m_objGrids.transform.childCount; i++)
		{
			Destroy(m_objGrids.transform.GetChild(i).gameObject);
		}
		// Destroy waits until the end of the frame, so detaching takes the old rows off the grid
		// before Reposition lays it out.
		m_objGrids.transform.DetachChildren();

		m_labelMyRank.text = res.Data["Rank"].ToString();
		for (int i = 0; i < res.Data["Competitors"].Count; i++)
		{
			GameObject row = Instantiate(m_objRankBattleTarget) as GameObject;
			row.transform.parent = m_objGrids.transform;
			row.transform.localPosition = Vector3.zero;
			row.transform.localScale = Vector3.one;
			// Zero-padded, e.g. "007", so the names sort in the list's order.
			row.name = i.ToString("000");
			row.GetComponent<RankBattleTarget>().Init(res.Data["Competitors"][i], this);
		}
		m_objGrids.Reposition();
	}

	public void Fight(string rank)
	{
		UISystem.Instance.CreateLayer("Battle/BattleGround", delegate(GameObject layer)
		{
			layer.GetComponent<BattleGround>().StartRankBattle(OnBattleResult, rank);
		});
	}

	private void OnBattleResult(bool bWin, JsonData result)
	{
		// A null result leaves the list as it is, with no new request.
		if (result == null) return;
		UISystem.Instance.ShowLoading(gameObject);
		NetSGetCompetitors();
	}

	private void OnClickBack()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
