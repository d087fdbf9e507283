/*
 * Shows the cards from a purchase in star order and offers share prompts for cards of four stars
 * or more. It lets the player repeat the purchase from the same layer. SetCards must run first,
 * because it supplies the store, the goods and the first card string. A repeat buy computes the
 * charge, checks the balance, shows loading and posts the goods ID. On success it updates the
 * cached balances, has UIStore raise Count and refreshes the cards directly or after the details
 * popup, depending on UIStore.Skip; on failure the layer closes.
 */
using UnityEngine;
using LitJson;

/// <summary>
/// Result layer for a purchase: lists the drawn cards sorted by star and lets the player buy the
/// same goods again at the price the shop shows for it.
/// </summary>
public class UIStoreContinueBuy : MonoBehaviour 
{

	string				        m_strGoodsID;
	UIStore.Goods		        m_Goods;
	string 				        m_strCards;

    public GameObject           m_StoreCard;
    public UIDraggablePanel     m_UIDraggablePanel;
    public UIGrid               m_UIGrid;

    string 						m_strSelectID;
    
    /// <summary>
    /// Latest card string, kept so OnGUIEndShowCards can rebuild the list after the popup closes.
    /// </summary>
    string                      m_strCardIDs;
    
    int                         m_n32CutCoins;     // 当时购买减少的金币
    int                         m_n32CutCash;      // 当时购买减少的钻石
    int                         m_n32CutTicket;    // 当时购买减少的魔幻卷

    public UILabel				m_labelCoins;
	public UILabel				m_labelCash;
	public UILabel				m_labelTicket;

	/// <summary>
	/// Needed for AddBuyGoodsCount and Skip, so a buy before SetCards has nothing to call.
	/// </summary>
	UIStore						m_UIStore;

	/// <summary>
	/// Only fills the balance labels; the card tiles come from SetCards.
	/// </summary>
	void OnLoad(UISystem.LoadOperation op)
	{
        m_labelCoins.text      = UserData.Instance.Info.Coins.ToString();
        m_labelCash.text       = UserData.Instance.Info.Cash.ToString();
        m_labelTicket.text     = UserData.Instance.Info.Ticket.ToString();
    }
    
    /// <summary>
    /// The goods are UIStore's own, whose Count each buy raises; a repeat buy checks and subtracts
    /// base + Add * Count, as UIStore and the server do.
    /// </summary>
    public void     SetCards(UIStore store, string strCards, UIStore.Goods goods)
    {
		m_UIStore = store;
		m_Goods = goods;
		m_strGoodsID = goods.GoodsId;

		UpdateCardList(strCards);
        
		ShowBlogMsg(strCards);
    }

    /// <summary>
    /// 更新卡牌信息列表
    /// </summary>
    /// <param name="strCards">传入的是从服务器那里获得的m_strCardIDs格式为#卡牌ID#_#卡牌编号</param>
    void      UpdateCardList(string strCards)
    {

        // 先清理已有UI
        for (int i = 0; i < m_UIGrid.transform.childCount; i++)
        {
            // Destroy runs at the end of the frame, so the old tiles are still children here;
            // DetachChildren below removes them from the grid now so the Reposition call lays out
            // only the new ones.
            Destroy(m_UIGrid.transform.GetChild(i).gameObject);
        }

        m_UIGrid.transform.DetachChildren();

		string[]        arrCard = SortCards(strCards);
        for (int i = 0; i < arrCard.Length; i++)
        {  
            var go = Instantiate(m_StoreCard) as GameObject;
            go.transform.parent = m_UIGrid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            StoreCard           storeCard = go.GetComponent<StoreCard>();

            storeCard.SetCardID(arrCard[i]);
        }

        // Scrolls the panel back to its start, then lays out the grid in the same frame.
        m_UIDraggablePanel.ResetPosition();

        m_UIGrid.repositionNow = true;
        m_UIGrid.Reposition();
    }


	/// <summary>
	/// 购买卡包
	/// </summary>
	void NetSBuy()
    { 
        // Each check only applies to the currency this goods costs, that is, the first one with a
        // positive amount, as in UIStore.
        m_n32CutCoins = m_Goods.Coins > 0 ? m_Goods.Coins + m_Goods.Add * m_Goods.Count : 0;
        // Example: Coins 0, Cash 50, Add 10, Count 1 gives coins 0, cash 60, ticket 0.
        m_n32CutCash = m_n32CutCoins == 0 && m_Goods.Cash > 0 ? m_Goods.Cash + m_Goods.Add * m_Goods.Count : 0;
        m_n32CutTicket = m_n32CutCoins + m_n32CutCash == 0 && m_Goods.Ticket > 0 ? m_Goods.Ticket + m_Goods.Add * m_Goods.Count : 0;
        // The "> 0" guard skips the check for currencies this goods does not cost.
        if(m_n32CutCoins > 0 && UserData.Instance.Info.Coins < m_n32CutCoins)
        {
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (go) =>
                    {
					Alpha_MsgBox       msgBox = go.GetComponent<Alpha_MsgBox>();
					msgBox.Init("没有足够的金币", null);
				});
            
            return;
        }


        if(m_n32CutCash > 0 && UserData.Instance.Info.Cash < m_n32CutCash)
        {
			UISystem.Instance.CreateMessageBox("CommonWindows/Cancel_Buy_MsgBox", (go) =>
					{
					Cancel_Buy_MsgBox       msgBox = go.GetComponent<Cancel_Buy_MsgBox>();
					msgBox.Init("没有足够的游戏币");
				});
            
            return;
        }

        if(m_n32CutTicket > 0 && UserData.Instance.Info.Ticket < m_n32CutTicket)
        { 
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (go) =>
					{
					Alpha_MsgBox       msgBox = go.GetComponent<Alpha_MsgBox>();
					msgBox.Init("你还没有魔幻劵", "dialog_sclose");
				});
            
            return;
		}

        // Paired with OnLoadOK at the top of NetRBuy.
        UISystem.Instance.ShowLoading(gameObject);

		WWWForm         form = new WWWForm();
        form.AddField("GoodsId", m_strGoodsID);

        HttpClient.Instance.Request("shop.php?do=Buy", form, NetRBuy);

	}
    
	void NetRBuy(Response ret)
	{
        UISystem.Instance.OnLoadOK(gameObject);

        if(ret.Success)
        {
			UserData.Instance.Info.Coins -= m_n32CutCoins;
			UserData.Instance.Info.Cash -= m_n32CutCash;
			UserData.Instance.Info.Ticket -= m_n32CutTicket;

			m_labelCoins.text = UserData.Instance.Info.Coins.ToString();
			m_labelCash.text = UserData.Instance.Info.Cash.ToString();
			m_labelTicket.text = UserData.Instance.Info.Ticket.ToString();

            // 为了刷新商品的购买数量
			m_UIStore.AddBuyGoodsCount(m_strGoodsID);

			m_strCardIDs = ret.Data.ToString();
			// Skip is read from the store each time, so a choice made on either layer applies
			// here.
			if(m_UIStore.Skip)
			{
				// 界面刷新
				UpdateCardList(m_strCardIDs);
				ShowBlogMsg(m_strCardIDs);
			}
			else
			{
				TiptopCardDetails.CreateBaseCards(m_strCardIDs, true, OnGUIEndShowCards);
			}
		}
        else
        {
            // 返回
            OnGUIRetrun();
        }
      
	}


	/// <summary>
	/// The list refreshes whichever button closed the popup.
	/// </summary>
	void OnGUIEndShowCards(string id, int btnid)
	{
		// 不在提示
		if(btnid == (int)TiptopInfo.TiptopButtonType.NoTiptop)
		{
			m_UIStore.Skip = true;
		}
		
		// 界面刷新
		UpdateCardList(m_strCardIDs);
		ShowBlogMsg(m_strCardIDs);
	}

    void OnGUIContinueBuy()
    {
		NetSBuy();
	}

	void OnGUIRetrun()
	{
		UISystem.Instance.Backward(gameObject);
	}
	
	/// <summary>
	/// The button result is ignored; the layer closes for any value.
	/// </summary>
	void OnGUIBtnRetrun(int ret)
	{
		UISystem.Instance.Backward(gameObject);
	}

	/// <summary>
	/// 分享微博
	/// </summary>
	void ShowBlogMsg(string strCards)
	{
		// One prompt per qualifying card, so two four-star cards open two boxes; cardInfo is
		// declared inside the loop, so each callback keeps its own card.
		string[] arrCards = strCards.Split(new char[] { '_' });
		for (int i = 0; i < arrCards.Length; i++)
		{
			CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(arrCards[i]);
			if(cardInfo.Star >= 4)
			{
				UISystem.Instance.CreateMessageBox("CommonWindows/SoftBlogMsgBox", UISystem.Layer.Layer_MessageBox_High, (go) =>
				                                   {
					SoftBlogMsgBox       msgBox = go.GetComponent<SoftBlogMsgBox>();
					// The star count, card name and invite code fill the "Push_weibo2" text.
					msgBox.Init("Push_weibo2", new string[]{
						cardInfo.Star.ToString(), cardInfo.CardName, UserData.Instance.Info.InviteCode
					});
				});
			}
		}
	}

    /// <summary>
    /// 将卡牌进行排序
    /// </summary>
    /// <param name="strCard"></param>
    /// <returns></returns>
    string[] SortCards(string strCard)
    {
        // Each ID is looked up and added to a SortList ordered by ComparerByStar, and the sorted
        // IDs are written back into the same array, so the count matches the input.
        string[] arrCards = strCard.Split(new char[] { '_' });

		SortList<CardInfo> sortList = new SortList<CardInfo>(new CardInfo.ComparerByStar());
		for (int i = 0; i < arrCards.Length; i++)
		{
			CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(arrCards[i]);
			sortList.Add(cardInfo);
		}
		CardInfo[] arrSortCards = sortList.ToArray();
		for(int i = 0; i < arrCards.Length;i++)
		{
			arrCards[i] = arrSortCards[i].CardId;
		}

		return arrCards;
    }
}
