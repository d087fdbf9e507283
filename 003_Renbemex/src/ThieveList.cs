/*
 * Lists thieves from UserData in a grid, tracks one selected thief by ID and starts a battle
 * against it. The loading overlay stays open from OnLoad until OnGetThieves rebuilds the grid and
 * starts the cooldown countdown. Battle results update the cached coins and experience, and after
 * a win known award cards are shown.
 */
using UnityEngine;

public class ThieveList : MonoBehaviour
{
	public GameObject m_objThieveElement;
	public UIGrid m_Thieveparent;
	public TimeCountdown m_labelCDTime;
	
	/// <summary>
	/// ID of the selected thief. It is null until the first list fills it or a thief is clicked,
	/// and it is kept across refreshes.
	/// </summary>
	private string m_strSelectThief = null;
	
	private void OnLoad(UISystem.LoadOperation op)
	{
		// Keeps the loading overlay up until OnGetThieves calls OnLoadOK.
		op.bInLoading = true;
		NetSGetThieves();
	}
	
	private void NetSGetThieves()
	{
		UserData.Instance.RequestThieves();
	}
	
	private void OnGetThieves(Response ret)
	{
		if(ret.NetError || !ret.Success)
		{
			UISystem.Instance.OnLoadOK(this.gameObject);
			UISystem.Instance.Backward(this.gameObject);
			return;
		}
		
		for(int i = 0; i < m_Thieveparent.transform.childCount; i++)
		{
			Destroy(m_Thieveparent.transform.GetChild(i).gameObject);
		}
		
		// Destroy only takes effect at the end of the frame, so the old elements are detached now
		// and the grid does not lay them out with the new ones.
		m_Thieveparent.transform.DetachChildren();
		
		for(int i = 0; i < UserData.Instance.Thieves.Count; i++)
		{
			Thief data = UserData.Instance.Thieves.Get(i);
			
			GameObject newElement = Instantiate(m_objThieveElement) as GameObject;
			newElement.transform.parent = m_Thieveparent.transform;
			newElement.transform.localPosition = new Vector3(0, 0, - 1f);
			newElement.transform.localScale = new Vector3(1, 1, 1);
			newElement.name = "Thieve_" + i.ToString();
			
			ThieveElement element = newElement.GetComponent<ThieveElement>();
			
			// The first thief is preselected only when nothing is selected; if the kept ID is
			// missing from the new list, no element is marked.
			if(i == 0 && string.IsNullOrEmpty(m_strSelectThief))
			{
				m_strSelectThief = data.ID;
			}
			
			element.setThief(data, data.ID.Equals(m_strSelectThief));
		}
		
		m_Thieveparent.repositionNow = true;
		
		int countdown = int.Parse(ret.Data["Countdown"].ToString());
		m_labelCDTime.setTime(countdown);
		
		UISystem.Instance.OnLoadOK(this.gameObject);
	}
	
	private void OnBuyTime()
	{
		UserData.Instance.RequestBuyTime(UserData.ECoolTimeType.ThievesTime, m_labelCDTime.NowTime);
	}
	
	private void OnBuyThievesTime(Response ret)
	{
		if(ret.Success)
		{
			m_labelCDTime.setTime(0);
		}
	}
	
	private void OnFight()
	{
		if(!string.IsNullOrEmpty(m_strSelectThief))
		{
			NetSThievesFight();
		}
	}
	
	private void NetSThievesFight()
	{
		UISystem.Instance.CreateLayer("Battle/BattleGround", 
			delegate(GameObject layer)
		{
			BattleGround battleLayer = layer.GetComponent<BattleGround>();
			
			battleLayer.StartThiefBattle(m_strSelectThief, OnBattleResult);
		});
	}
	
	private void OnBattleResult(bool bWin, LitJson.JsonData result)
	{
		if(result == null)
		{
			return;
		}
		
		if(result.Contains("Award") && result["Award"].Contains("Coins"))
		{
			// Coins are added to the cached total, while the experience fields below are
			// overwritten with the server's values.
			UserData.Instance.Info.Coins += int.Parse(result["Award"]["Coins"].ToString());
		}
		
		if(result.Contains("User"))
		{
			UserData.Instance.Info.Exp = int.Parse(result["User"]["Exp"].ToString());
			UserData.Instance.Info.PrevExp = int.Parse(result["User"]["PrevExp"].ToString());
			UserData.Instance.Info.NextExp = int.Parse(result["User"]["NextExp"].ToString());
			
			// 升级刷新
			if(UserData.Instance.Info.Level != int.Parse(result["User"]["Level"].ToString()))
			{
				// A level that differs from the cached one triggers a full user info request.
				UserData.Instance.RequestUserInfo();
			}
		}
		
		// 显示 血海宝石类卡牌
		if(bWin && result.Contains("AwardCards"))
		{
			// Only card IDs known to CardDataBase are queued, and the bonus view opens once after
			// the loop if any were queued.
			bool bshow = false;
			
			for(int i = 0; i < result["AwardCards"].Count; i++)
			{
				CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(result["AwardCards"][i].ToString());
				
				if(info != null)
				{
					bshow = true;

					string index = "Card_" + result["AwardCards"][i].ToString();
					BonusShow.AddBonus(index);
				}
			}
			
			if(bshow)
			{
				BonusShow.Show(null);
			}
		}
	}
	
	private void OnRefresh()
	{
		UISystem.Instance.ShowLoading(this.gameObject);
		NetSGetThieves();
	}
	
	private void OnReturn()
	{
		UISystem.Instance.Backward(this.gameObject);
	}
	
	private void OnClickThieve(string id)
	{
		// 若点击的就是选中卡牌 则不做处理
		if(id.Equals(m_strSelectThief))
		{
			return;
		}
		
		// OnCancelSelect with the previous ID goes to this object and every child; clicking the
		// already selected thief changes nothing.
		if(!string.IsNullOrEmpty(m_strSelectThief))
		{
				// 取消选择卡牌
				this.transform.BroadcastMessage("OnCancelSelect", m_strSelectThief, SendMessageOptions.DontRequireReceiver);
		}
		
		m_strSelectThief = id;
	}
}
