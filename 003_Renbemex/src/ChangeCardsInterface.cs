/*
 * Shows the tournament card list and lets the player pay to redraw it. SetCards stores the payment
 * type ("1" checks and deducts coins, "2" cash), the remaining redraw count and the price, then
 * rebuilds the grid. A redraw goes from click to confirm box to balance check, then to the
 * ResetCardGroupAll request and OnAckChangeCards. That handler deducts the price locally, reads
 * the new count and price, and shows the new cards in a popup whose callback rebuilds the grid.
 * Returning reopens SetCardInterface with the latest card string.
 */
using UnityEngine;
using LitJson;

public class ChangeCardsInterface : MonoBehaviour
{
	/// <summary>
	/// "1" pays with coins and "2" with cash; any other value makes the change button do nothing
	/// past the count check.
	/// </summary>
	string m_strType;
	int m_n32ChangeCount;
	int m_n32Spend;
	string m_strCards;
	
	public GameObject m_StoreCard;
	public UIDraggablePanel m_UIDraggablePanel;
	public UIGrid m_UIGrid;
	public UILabel m_labelCoins;
	public UILabel m_labelCash;
	public UILabel m_labelTicket;

	/// <summary>
	/// Fills the three balance labels when the layer loads.
	/// </summary>
	void OnLoad(UISystem.LoadOperation op)
	{
		m_labelCoins.text = UserData.Instance.Info.Coins.ToString();
		m_labelCash.text = UserData.Instance.Info.Cash.ToString();
		m_labelTicket.text = UserData.Instance.Info.Ticket.ToString();
	}

	public void SetCards(string type, string strCards, int count, int spend)
	{
		m_strType = type;
		m_n32Spend = spend;
		m_n32ChangeCount = count;
		m_strCards = strCards;

		UpdateCardList(strCards);
	}

	void UpdateCardList(string strCards)
	{
		//清空
		for(int i=0; i<m_UIGrid.transform.childCount; ++i)
		{
			// Destroy only takes effect at the end of the frame, so DetachChildren is needed to
			// take the old items out of the grid before Reposition lays out the new ones.
			GameObject.Destroy(m_UIGrid.transform.GetChild(i).gameObject);
		}
		m_UIGrid.transform.DetachChildren();
		
		//添加
		string[] CardArray = strCards.Split('_');
		// For example, "12_7_30" makes three StoreCard items. An empty string still makes one item
		// with an empty id.
		for(int i=0; i<CardArray.Length; ++i)
		{
			GameObject Item = GameObject.Instantiate(m_StoreCard) as GameObject;
			Item.transform.parent = m_UIGrid.transform;
			Item.transform.localPosition = Vector3.zero;
			Item.transform.localScale = Vector3.one;
			StoreCard StoreData = Item.GetComponent<StoreCard>();
			StoreData.SetCardID(CardArray[i]);
		}
		
		//刷新显示列表
		m_UIDraggablePanel.ResetPosition();
		m_UIGrid.repositionNow = true;
        m_UIGrid.Reposition();
	}

	void OnClickChangeCards()
	{
		// With no redraws left, only an info box is shown and nothing is charged.
		if (m_n32ChangeCount <= 0)
		{
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox",
				(UnityEngine.GameObject layer)=>
				{
					Alpha_MsgBox MsgBox = layer.GetComponent<Alpha_MsgBox>();
					MsgBox.Init("cardFightNoResettimes", "dialog_sclose");
				});
			return;
		}

		//支付金币
		if(m_strType == "1")
		{
			// The remaining count and the price are passed to the box's Format together with the
			// tip key.
			string[] values = new string[] {m_n32ChangeCount.ToString(), m_n32Spend.ToString()};
			UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox",
				(UnityEngine.GameObject layer)=>
				{
					Agree_Cancel_MsgBox MsgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
					MsgBox.Init("$0cardFightResetCardGoldTips$1");
					MsgBox.Format(values);
					MsgBox.SetCallback(OnClickSureCoin);
				});
		}
		//支付钻石
		else if(m_strType == "2")
		{
			string[] values = new string[] {m_n32ChangeCount.ToString(), m_n32Spend.ToString()};
			UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox",
				(UnityEngine.GameObject layer)=>
				{
					Agree_Cancel_MsgBox MsgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
					MsgBox.Init("$0cardFightResetCardCashTips$1");
					MsgBox.Format(values);
					MsgBox.SetCallback(OnClickSureCash);
				});
		}
	}

	void OnClickSureCoin(int ret)
	{
		// Acts only when the box reports 1; any other result does nothing.
		if (ret == 1)
		{
			// A price of 0 or less skips the balance check, so the request is sent whatever the
			// balance.
			if (m_n32Spend > 0 && UserData.Instance.Info.Coins < m_n32Spend)
			{
				UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox",
					(UnityEngine.GameObject layer)=>
					{
					    Alpha_MsgBox MsgBox = layer.GetComponent<Alpha_MsgBox>();
						MsgBox.Init("没有足够的金币", null);
					});
				return;
			}
			
			// The loading overlay is cleared in OnAckChangeCards by OnLoadOK.
			UISystem.Instance.ShowLoading(this.gameObject);
			WWWForm form = new WWWForm();
			form.AddField("type", "1");
			HttpClient.Instance.Request("melee.php?do=ResetCardGroupAll", form, OnAckChangeCards);
		}
	}

	void OnClickSureCash(int ret)
	{
		if (ret == 1)
		{
			if (m_n32Spend > 0 && UserData.Instance.Info.Cash < m_n32Spend)
			{
				UISystem.Instance.CreateMessageBox("CommonWindows/Cancel_Buy_MsgBox",
					(UnityEngine.GameObject layer)=>
					{
						Cancel_Buy_MsgBox MsgBox = layer.GetComponent<Cancel_Buy_MsgBox>();
						MsgBox.Init("没有足够的游戏币");
					});
				return;
			}
			
			UISystem.Instance.ShowLoading(this.gameObject);
			WWWForm form = new WWWForm();
			form.AddField("type", "2");
			HttpClient.Instance.Request("melee.php?do=ResetCardGroupAll", form, OnAckChangeCards);
		}
	}

	void OnAckChangeCards(Response ret)
	{
		// Clears the loading overlay on both success and failure.
		UISystem.Instance.OnLoadOK(this.gameObject);
		
		if (ret.Success)
		{
			if (m_strType == "1")
			{
				// The balance drops by the locally stored price, not by a value from the response.
				UserData.Instance.Info.Coins -= m_n32Spend;
			}
			else if (m_strType == "2")
			{
				UserData.Instance.Info.Cash -= m_n32Spend;
			}
			
			m_labelCoins.text = UserData.Instance.Info.Coins.ToString();
			m_labelCash.text = UserData.Instance.Info.Cash.ToString();
			m_labelTicket.text = UserData.Instance.Info.Ticket.ToString();
			
			// ResetTime must be in the response. ResetPrice is optional, and the old price is kept
			// when it is absent, null or empty.
			m_n32ChangeCount = System.Int32.Parse(ret.Data["ResetTime"].ToString());
			if (ret.Data.Contains("ResetPrice") && ret.Data["ResetPrice"] != null && ret.Data["ResetPrice"].ToString() != string.Empty)
			{
				m_n32Spend = int.Parse(ret.Data["ResetPrice"].ToString());
			}
			
			// The grid and m_strCards change only when the popup calls back, not when the response
			// arrives.
			JsonData result = ret.Data;
			TiptopCardDetails.CreateTournamentCards(ret.Data["CardAll"].ToString(), "10", null, 
			(string id, int btnid)=>
			{
				m_strCards = result["CardAll"].ToString();
				UpdateCardList(result["CardAll"].ToString());
			});
		}
		else
		{
			// A failed request closes this layer.
			UISystem.Instance.Backward(this.gameObject);
		}
	}

	void OnGUIRetrun()
	{
		// m_strCards holds the latest list after any redraw, so the setup layer reopens with the
		// current cards.
		UISystem.Instance.Backward(this.gameObject);
		
		UISystem.Instance.CreateLayer("Arena/Tournament/SetCardInterface",
			(GameObject obj)=>
			{
				obj.GetComponent<SetCardInterface>().Init(m_strCards, null, null);
			});
	}
}
