/*
 * Free-battle opponent list. OnLoad requests the competitors, and OnAckGetCompetitor, which also
 * serves every refresh, rebuilds one row per competitor and auto-selects the first. Rows report
 * clicks back through SelectRecord. Fight opens the battle layer for the selected uid, and
 * OnBattleResult refetches the list and shows any chip award.
 */
using UnityEngine;
using LitJson;

public class FreeBattle : MonoBehaviour {

	public UIGrid m_objGrids;
	public GameObject m_objFreeBattleTargetRecord;
	FreeBattleTarget m_objSelectRecord; 
	public TimeCountdown m_labelCDTime;
	GameObject[] m_objFreeRecords;
	private UIDraggablePanel m_objDraggablePanel;

	private void OnLoad(UISystem.LoadOperation op)
	{
		m_objDraggablePanel = m_objGrids.gameObject.transform.parent.GetComponent<UIDraggablePanel>();
		// Marks the layer as still loading, so the UI system waits until OnAckGetCompetitor calls
		// OnLoadOK.
		op.bInLoading = true;
		// 请求挑战者
		HttpClient.Instance.Request("arena.php?do=GetCompetitors",null, OnAckGetCompetitor);
	}

	private void OnAckGetCompetitor(Response res)
	{
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)	{	UISystem.Instance.Backward(gameObject);	return; }

		// Destroy only takes effect at the end of the frame, so the old rows are also detached
		// now; otherwise Reposition would lay them out beside the new ones.
		if (m_objFreeRecords != null)
		{
			for (int i=0; i<m_objFreeRecords.Length; i++)
			{
				Destroy(m_objFreeRecords[i]);
			}
			m_objGrids.gameObject.transform.DetachChildren();
			m_objFreeRecords = null;
		}

		m_objFreeRecords = new GameObject[res.Data["Competitors"].Count];
		for (int i=0; i<res.Data["Competitors"].Count; i++)
		{
			m_objFreeRecords[i] = Instantiate(m_objFreeBattleTargetRecord) as GameObject;
			
			m_objFreeRecords[i].transform.parent = m_objGrids.transform;
			m_objFreeRecords[i].transform.localPosition = new Vector3(0, 0, 0);
			m_objFreeRecords[i].transform.localScale = Vector3.one;
			// Zero-padded names make the rows sort in server order; index 7 becomes "007".
			m_objFreeRecords[i].name = (i).ToString("000"); 
			
			m_objFreeRecords[i].GetComponent<FreeBattleTarget>().Init(res.Data["Competitors"][i], this);
			if (i == 0)
			{
				m_objFreeRecords[i].GetComponent<FreeBattleTarget>().OnClickRecord();
			}	
		}
		m_objGrids.Reposition();
		int countdown = int.Parse(res.Data["Countdown"].ToString());
		m_labelCDTime.setTime(countdown);

		// ListRefresh is queued through GameClient.NextTick rather than called directly, so the
		// scroll reset and layout run once the new rows exist.
		GameClient.Instance.NextTick(ListRefresh);
	}
	
	public void SelectRecord(FreeBattleTarget obj)
	{
		// Reselecting the current row is ignored. Otherwise the previous row is told to Cancel
		// before the new one is stored.
		if (obj == m_objSelectRecord) return;
		if (m_objSelectRecord != null) m_objSelectRecord.Cancel();
		m_objSelectRecord = obj;
	}

	private void ListRefresh()
	{
		m_objDraggablePanel.ResetPosition();
		m_objGrids.Reposition();
	}

	private void OnClickFight()
	{
		if(m_objSelectRecord == null) return;

        UISystem.Instance.CreateLayer("Battle/BattleGround",
        delegate(GameObject layer)
        {
            BattleGround battleGround = layer.GetComponent<BattleGround>();

            battleGround.StartFreeBattle(OnBattleResult, m_objSelectRecord.GetUid(), true);
        });
	}

	private void OnBattleResult(bool bWin, JsonData result)
	{
		if (result == null) return;
		// A finished battle restarts an expired cooldown at 600, and leaves a running one as it
		// is.
		if (m_labelCDTime.NowTime <= 0)
		{
			m_labelCDTime.setTime(600);
		}
		OnClickRefresh();
		if (result.Count == 0)
		{
			return;
		}
		if (result.Contains("Award"))
		{
			DebugLog.Log(result.ToJson());
			if (result["Award"].Contains("Chip"))
			{
				BonusShow.AddBonus("Chip_" + result["Award"]["Chip"].ToString());
				BonusShow.Show();
			}
		}
	}

	private void OnClickRefresh()
	{
		HttpClient.Instance.Request("arena.php?do=GetCompetitors",null, OnAckGetCompetitor);
		UISystem.Instance.ShowLoading(gameObject);
	}

	private void OnClickBack()
	{
		UISystem.Instance.Backward(gameObject);
	}

	private void OnBuyTime()
	{
		UserData.Instance.RequestBuyTime(UserData.ECoolTimeType.FreeBattle, m_labelCDTime.NowTime);
	}

	private void OnBuyFreeBattleTime(Response res)
	{
		// {"Success":1,"Cash":100}
		if (res.Success)
		{
			m_labelCDTime.setTime(0);
			UserData.Instance.Info.Cash -= int.Parse(res.Data["Cash"].ToString());
		}
	}
}
