/*
 * Builds the achievement list screen in two server round trips. OnLoad asks for every achievement,
 * and OnAckGetAchievement creates one AchieveRecord row per entry under the grid. It then requests
 * the player's progress, and OnAckGetUserAchievement applies that progress to the rows and fills
 * the completed/total counter. If either request fails, the screen closes.
 */
using UnityEngine;
 
public class AchieveIterface : MonoBehaviour 
{
	/// <summary>
	/// OnAckGetUserAchievement indexes this array with AchievementId minus 1, so row i must hold
	/// the achievement whose id is i+1.
	/// </summary>
	private GameObject[]		m_objAchievement;
	
	public 	GameObject			m_objAchievementPrefab;
	
	public	UIGrid 				m_objListGrids;
	
	public UILabel 				m_labelCnt;
	
	void OnLoad(UISystem.LoadOperation op)
	{
		op.bInLoading = true;
		HttpClient.Instance.Request("achievement.php?do=GetAchievement",  null, OnAckGetAchievement);
		UISystem.Instance.ShowLoading(gameObject);
	}
	
	void OnAckGetAchievement(Response res)
	{
		if(res.NetError || !res.Success)
		{
			UISystem.Instance.OnLoadOK(gameObject);
			UISystem.Instance.Backward(gameObject);
			return ;
		}
		
		HttpClient.Instance.Request("achievement.php?do=GetUserAchievement", null, OnAckGetUserAchievement);
		m_objAchievement = new GameObject[res.Data["Achievement"].Count];
		for(int i = 0; i < m_objAchievement.Length; i++)
		{
			m_objAchievement[i] = Instantiate(m_objAchievementPrefab) as GameObject;
			m_objAchievement[i].transform.parent = m_objListGrids.gameObject.transform;
			m_objAchievement[i].transform.localScale = Vector3.one;
			m_objAchievement[i].transform.localPosition = new Vector3(0f, 0f, 0f);
			// Zero-padded names follow the server order, e.g. the third row is "00000003".
			m_objAchievement[i].name = (i + 1).ToString("00000000");
			m_objAchievement[i].GetComponent<AchieveRecord>().Init(res.Data["Achievement"][i]);
		}
		
		m_objListGrids.Reposition();
	}
	
	void OnAckGetUserAchievement(Response res)
	{
        UISystem.Instance.OnLoadOK(gameObject);
		if(res.NetError || !res.Success)
		{
			UISystem.Instance.Backward(gameObject);
			return ;
		}
		
		int selectCnt = 0;
		
		for(int i = 0; i < res.Data["Achievement"].Count; i++)
		{
			// The server's ids are 1-based and become 0-based indexes into the rows built from the
			// first reply.
			int achId = int.Parse(res.Data["Achievement"][i]["AchievementId"].ToString()) - 1;
			if(m_objAchievement[achId].GetComponent<AchieveRecord>().Select(res.Data["Achievement"][i]["Num"].ToString()))
			{
				selectCnt++;
				// The "0000" prefix makes a completed row's name compare lower as a string than
				// any unprefixed one, e.g. "000000000005" sorts before "00000001".
				m_objAchievement[achId].name = "0000" + m_objAchievement[achId].name;
			}
		}
		
		m_objListGrids.Reposition();
		
		// The counter is completed rows over all rows, e.g. 4 of 12 gives "4/12".
		m_labelCnt.text = selectCnt.ToString() + "/" + m_objAchievement.Length.ToString();
	}
	
	void OnClickBack()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
