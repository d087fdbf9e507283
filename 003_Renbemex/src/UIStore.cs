/*
 * Loads the shop's goods list from the server when the layer opens and builds one UIStoreElement
 * tile per goods in a grid. It also tracks the selected tile and runs purchases. A buy uses the
 * first currency with a positive base price (coins, then cash, then ticket) and checks the balance
 * against base + Add * Count. Cash and ticket buys are confirmed in a dialog before the goods ID
 * is posted. On success it subtracts the remembered amounts locally, raises the goods' Count so
 * prices step up, and shows the drawn cards. UIStoreContinueBuy shares Skip with this class and
 * calls back into AddBuyGoodsCount.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class UIStore : MonoBehaviour 
{
    /// <summary>
    /// Wraps one JSON object of the goods list, and every property reads the JSON again on each
    /// access, so a Count change is seen at once by later price reads. The int properties go
    /// through int.Parse, which throws on text that is not an integer. ExtraContent is the only
    /// property that checks for its key.
    /// </summary>
    public class       Goods
    {
        JsonData                m_jsonData;

        public Goods(JsonData data)
        {
            m_jsonData = data;
        }

        public string       GoodsId     { get { return m_jsonData["GoodsId"].ToString(); } }
        public string       Name        { get { return m_jsonData["Name"].ToString(); } }             // 名字
        public string       Content     { get { return m_jsonData["Content"].ToString(); } }          // 描述
        public string       ExtraContent 
        {
			get 
			{
				if(m_jsonData.Contains("ExtraContent"))
				{ 
					return m_jsonData["ExtraContent"].ToString(); 
				} 

				return string.Empty;
			}
		}      // 第二行，额外的描述
        public int          Coins       { get { return int.Parse(m_jsonData["Coins"].ToString()); } }          // 金币数量
        public int          Cash        { get { return int.Parse(m_jsonData["Cash"].ToString()); } }           // 钻石数量
        public int          Ticket      { get { return int.Parse(m_jsonData["Ticket"].ToString()); } }         // 魔幻卷数量
        /// <summary>
        /// The setter stores the number as a string and the getter parses it back, so Count++ on
        /// "3" reads 3 and writes "4".
        /// </summary>
        public int          Count       { get { return int.Parse(m_jsonData["Count"].ToString()); } set { m_jsonData["Count"] = value.ToString(); } }          // 已上架数量
        /// <summary>
        /// Per-purchase price step used everywhere as base + Add * Count, e.g. Coins 100, Add 20,
        /// Count 2 gives a price of 140.
        /// </summary>
        public int          Add         { get { return int.Parse(m_jsonData["Add"].ToString()); } }            // 增加比列

    }

	public UILabel      m_labelCoins;           // 金币数量
    public UILabel      m_labelCash;            // 钻石数量
    public UILabel      m_labelTicket;          // 魔幻卷
    public GameObject   m_GoodsElement;           


	/// <summary>
	/// Keyed by GoodsId, and Dictionary.Add throws if the server reply repeats an ID.
	/// </summary>
	Dictionary<string, Goods>               m_dictGoods = new Dictionary<string,Goods>();
	/// <summary>
	/// Same keys as m_dictGoods; used to deselect the previously selected tile.
	/// </summary>
	Dictionary<string, UIStoreElement>      m_dictGoodsElement = new Dictionary<string, UIStoreElement>();
    
    public UIGrid       m_UIGrid;

	//当前的选中商店UIStoreElement的ID	
	string 				m_strSelectID;

    /// <summary>
    /// Card string from the last buy reply, kept so the callbacks that show cards later can pass it
    /// on.
    /// </summary>
    string              m_strCardIDs;

    /// <summary>
    /// These three are set together in NetSBuy and read in NetRBuy, because the reply does not
    /// carry what was charged; a buy from this class sets at most one of them nonzero.
    /// </summary>
    int                 m_n32CutCoins;     // 当时购买减少的金币
    int                 m_n32CutCash;      // 当时购买减少的钻石
    int                 m_n32CutTicket;    // 当时购买减少的魔幻卷


    /// <summary>
    /// Also read and set by UIStoreContinueBuy, and nothing here sets it back to false once it is
    /// true.
    /// </summary>
    public bool         Skip
    {
        set
        {
            m_bSkip = value;
        }
        get
        {
            return m_bSkip;
        }
    }
    bool                m_bSkip = false;        // 用户是否选择“不在提示”


	void OnLoad(UISystem.LoadOperation op)
	{
		// Marks the layer as still loading until NetRGetGoods calls OnLoadOK on the server reply.
		op.bInLoading = true;

		m_labelCoins.text   = UserData.Instance.Info.Coins.ToString();
		m_labelCash.text    = UserData.Instance.Info.Cash.ToString();
		m_labelTicket.text  = UserData.Instance.Info.Ticket.ToString();

        NetSGetGoods();
	}

	void OnRefresh(UISystem.LoadOperation op) 
	{ 
		m_labelCoins.text   = UserData.Instance.Info.Coins.ToString();
		m_labelCash.text    = UserData.Instance.Info.Cash.ToString();
		m_labelTicket.text  = UserData.Instance.Info.Ticket.ToString();
	}


	/// <summary>
	/// 获取商品信息列表
	/// </summary>
    void NetSGetGoods()
    {
		HttpClient.Instance.Request("shop.php?do=GetGoods", null, NetRGetGoods);
    }

    void NetRGetGoods(Response ret)
    {
        // Called before the checks so the loading state ends on failure as well as success.
        UISystem.Instance.OnLoadOK(gameObject);

        // A network error or failed reply closes the shop instead of showing an empty grid.
        if (ret.NetError == true || ret.Success == false) 
        {
            UISystem.Instance.Backward(gameObject);
            return;
        } 

        if(ret.Success == true)
        {
            // Cleared before refilling so a repeated reply replaces rather than merges the list.
            m_dictGoods.Clear();
            for(int n32I = 0; n32I < ret.Data.Count;n32I++)
            {
                Goods              data = new Goods(ret.Data[n32I]);

                m_dictGoods.Add(data.GoodsId, data);
            }
            
            // 添加UI
            AddGoods();
        }
    }

    /// <summary>
    /// 添加商品UI
    /// </summary>
    void AddGoods()
    {
        // Only the lookup is cleared here; the tiles themselves stay under the grid.
        m_dictGoodsElement.Clear();

        foreach(var key in m_dictGoods.Keys)
        {
            // Each tile is parented to the grid with neutral local position and scale so the grid
            // alone decides where it sits.
            var go = Instantiate(m_GoodsElement) as GameObject;
            go.transform.parent = m_UIGrid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            Goods goodData = m_dictGoods[key];

            UIStoreElement                  storeElement = go.GetComponent<UIStoreElement>();
			storeElement.SetGoods(goodData);

            m_dictGoodsElement.Add(key, storeElement);
        }



        // Asks UIGrid to lay out the new children on its next update.
        m_UIGrid.repositionNow = true;
    }

	/// <summary>
	/// Reached from UIStoreElement.OnClick through SendMessageUpwards after that tile has already
	/// marked itself selected, so this only deselects the previous tile and records the new ID; a
	/// repeated ID returns early.
	/// </summary>
	void OnStoreElementClick(string id)
	{
		if(!string.IsNullOrEmpty(m_strSelectID) && m_strSelectID.Equals(id))
		{
			return;
		}
		
		if(!string.IsNullOrEmpty(m_strSelectID))
		{
			m_dictGoodsElement[m_strSelectID].SetSelect(false);
		}
		
		m_strSelectID = id;
	}

	void OnGUIBuy()
	{
        if (string.IsNullOrEmpty(m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (go) =>
                {
					Alpha_MsgBox       msgBox = go.GetComponent<Alpha_MsgBox>();
					msgBox.Init("请先选择商品", null);
                });

            return;
        }

        // The branches are tried in order coins, cash, ticket, and the first positive base price
        // decides the currency. A coin buy posts at once, while cash and ticket buys wait for a
        // confirmation whose callback recomputes the price.
        Goods           gData = m_dictGoods[m_strSelectID];
		
        if(gData.Coins > 0)
        {
            // The price checked and taken is the one the tile shows, base + Add * Count.
            if(UserData.Instance.Info.Coins < gData.Coins + gData.Add * gData.Count)
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (go) =>
                   {
					   Alpha_MsgBox       msgBox = go.GetComponent<Alpha_MsgBox>();
					   msgBox.Init("没有足够的金币", null);
                   });


                return;
            }

            // The computed price goes in the coins slot, e.g. Coins 100, Add 20, Count 2 records
            // 140 to subtract on success.
            NetSBuy(gData.GoodsId, gData.Coins + gData.Add * gData.Count, 0, 0);

            return;
        }

        if(gData.Cash > 0)
        {
            if (UserData.Instance.Info.Cash < gData.Cash + gData.Add * gData.Count)
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Cancel_Buy_MsgBox", (go) =>
                    {
						Cancel_Buy_MsgBox       msgBox = go.GetComponent<Cancel_Buy_MsgBox>();
						msgBox.Init("没有足够的游戏币");
						msgBox.SetCallback(RejectRecharge);
                    });

                return;
            }

            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", (go) =>
                           {
					               Agree_Cancel_MsgBox        msgBox = go.GetComponent<Agree_Cancel_MsgBox>();
						           // The "$0" placeholder is filled with the goods name by Format.
						           msgBox.Init("确认购买$0");
						msgBox.Format(new string[]{gData.Name});
						msgBox.SetCallback(RejectBuyCash);
                     });
			return;
        }

        if(gData.Ticket > 0)
        {
            if (UserData.Instance.Info.Ticket < gData.Ticket + gData.Add * gData.Count)
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (go) =>
                    {
						Alpha_MsgBox       msgBox = go.GetComponent<Alpha_MsgBox>();
						msgBox.Init("你还没有魔幻劵", "dialog_sclose");
						msgBox.SetCallback(RejectRecharge);
                    });

                return;
            }

            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", (go) =>
                    {
					Agree_Cancel_MsgBox       msgBox = go.GetComponent<Agree_Cancel_MsgBox>();
						msgBox.Init("确认购买魔幻卡");
						msgBox.SetCallback(RejectBuyTicket);
					});

			return;
        }
	}


	/// <summary>
	/// Handles the dialog result for a short balance; 1 does nothing and any other value only logs.
	/// </summary>
	void RejectRecharge(int ret)
	{
		if(ret == 1)
		{
		}
		else
		{
			DebugLog.Log("Recharge---------0");
		}
	}
	
	
	/// <summary>
	/// A result of 1 buys, reading the goods again for the current m_strSelectID so the price uses
	/// the Count at confirmation time.
	/// </summary>
	void RejectBuyCash(int ret)
    {
        if(ret == 1)
        {
			var gData = m_dictGoods[m_strSelectID];

			NetSBuy(gData.GoodsId, 0, gData.Cash + gData.Add * gData.Count, 0);
		}
        else
        {
			DebugLog.Log("buy---------0");
		}
		
	}
	
	void RejectBuyTicket(int ret)
	{
        if(ret == 1)
        { 
            var gData = m_dictGoods[m_strSelectID];

            NetSBuy(gData.GoodsId, 0, 0, gData.Ticket + gData.Add * gData.Count);
		}
        else
        {
            DebugLog.Log("Ticket---------0");
		}
	}

    /// <summary>
    /// The form carries only GoodsId; the amounts are kept locally so NetRBuy can adjust the cached
    /// balances.
    /// </summary>
    void NetSBuy(string id, int coins, int cash, int ticket)
    {
		m_n32CutCoins = coins;
		m_n32CutCash  = cash;
		m_n32CutTicket = ticket;

		WWWForm         form = new WWWForm();
        form.AddField("GoodsId", id);

        HttpClient.Instance.Request("shop.php?do=Buy", form, NetRBuy);
    }

    /// <summary>
    /// On a failed reply nothing changes here: no message, no balance update.
    /// </summary>
    void NetRBuy(Response ret)
    {
        if(ret.Success)
        {
			// The cached balances are lowered by the stored amounts rather than reloaded from the
			// server.
			UserData.Instance.Info.Coins -= m_n32CutCoins;
			UserData.Instance.Info.Cash -= m_n32CutCash;
			UserData.Instance.Info.Ticket -= m_n32CutTicket;

			m_labelCoins.text = UserData.Instance.Info.Coins.ToString();
			m_labelCash.text = UserData.Instance.Info.Cash.ToString();
			m_labelTicket.text = UserData.Instance.Info.Ticket.ToString();

			// Raised before the continue-buy layer opens, so its next price already counts this
			// purchase (Count 2 becomes 3).
			AddBuyGoodsCount(m_strSelectID);

			// Server data is a "_" separated string of card IDs.
			m_strCardIDs = ret.Data.ToString();
			// With Skip set the results layer opens directly; otherwise the card details popup is
			// shown and its close callback opens it.
			if(m_bSkip)
			{
				// 直接购买到直接弹出
				UISystem.Instance.CreateLayer("Store/UIStoreContinueBuy", (go) => 
				                              {
					UIStoreContinueBuy       script = go.GetComponent<UIStoreContinueBuy>();
					Goods                   gData = m_dictGoods[m_strSelectID];
					script.SetCards(this, m_strCardIDs, gData);
				});
			}
			else
			{
				TiptopCardDetails.CreateBaseCards(m_strCardIDs, true, OnGUIEndShowCards);
			}
		}
	}

	/// <summary>
	/// Public so UIStoreContinueBuy can count its own buys; an unknown ID is ignored. The broadcast
	/// goes to this object and its children, and each tile that gets it compares GoodsId before
	/// redrawing.
	/// </summary>
	public void AddBuyGoodsCount(string id)
	{
		if(m_dictGoods.ContainsKey(id))
		{
			Goods       goodData = m_dictGoods[id];
			goodData.Count++;
			m_dictGoods[id] = goodData;
            // 刷新商品数量
            gameObject.BroadcastMessage("OnUpdateGoods", goodData, SendMessageOptions.DontRequireReceiver);
		}
    }


    void OnGUIRecharge()
    {
        UISystem.Instance.CreateLayer("Store/Recharge");
    }

	void OnGUIFragment()
	{
        UISystem.Instance.CreateLayer("Store/MagicCardFragment");
	}

	void OnGUIRetrun()
	{
		UISystem.Instance.Backward(gameObject);
	}

	/// <summary>
	/// The "no more prompts" button turns on Skip, and the results layer opens for any button.
	/// </summary>
	void OnGUIEndShowCards(string id, int btnid)
	{
		// 不在提示
		if(btnid == (int)TiptopInfo.TiptopButtonType.NoTiptop)
		{
			m_bSkip = true;
		}

		UISystem.Instance.CreateLayer("Store/UIStoreContinueBuy", (go) => 
		                              {
                UIStoreContinueBuy       script = go.GetComponent<UIStoreContinueBuy>();
                Goods                   gData = m_dictGoods[m_strSelectID];
                script.SetCards(this, m_strCardIDs, gData);
		});
	}



}
