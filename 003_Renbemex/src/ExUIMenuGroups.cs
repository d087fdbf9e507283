/*
 * Keeps the recharge screen's pay-channel menu buttons and the goods tiles of the selected
 * channel. ActivateMenu shows and numbers each button whose PayChannel appears in a channel
 * string, and the first match becomes the selection. AddGoods stores goods per payID, and
 * ShowPageGoods rebuilds the goods grid from that store for the selected button. Goods tiles
 * report clicks back through OnClickRechargeGoods, which stores the selected goods index.
 * GetSelectGoods then maps the selected menu and goods index back to a GoodsData. Goods of the
 * payID held in the static m_YiBaoPayID expand into one tile per card name in m_yiBaoPayName.
 */
using UnityEngine;
using System.Collections.Generic;
using Proto;
using System;
using Renbemex;

public class ExUIMenuGroups : MonoBehaviour 
{
	/// <summary>
	/// Next number handed to a matched button in ActivateMenu; nothing here resets it, so numbers
	/// keep growing across calls.
	/// </summary>
	private int m_n32MenuNum;
	/// <summary>
	/// Selected menu, compared against each button's Index rather than its array position; -1 means
	/// none.
	/// </summary>
	private int m_n32SelectMenu = -1;


	public ExUIMenuBtn[] m_ExUIMenuBtn;
	public UIGrid m_GridMenuBtns;

	/// <summary>
	/// Goods index reported by the last tile click; for the card payID it is the combined index
	/// built in yiBaoAddGoods.
	/// </summary>
	private int m_n32SelectGoods = -1;

	public UIGrid m_GridGoods;


	/// <summary>
	/// Goods keyed by payID in the order AddGoods received them; list position becomes the goods
	/// index in ShowPageGoods.
	/// </summary>
	private Dictionary<string,List<GoodsData> > m_DicGoods = new Dictionary<string, List<GoodsData>>();

	/// <summary>
	/// Substring searched for in a channel string to find the card-pay channel.
	/// </summary>
	public const string m_YiBaoPayChannel = "YEEPAY";

	//易宝点卡数值
	public static string[] m_yiBaoPayName = new string[] {"QQCARD", "TELECOM","JIUYOU",
		"ZHENGTU",  "JUNNET",   "UNICOM",
		"SNDACARD",  "SOHU",     "TIANHONG",
		"TIANXIA",   "WANMEI",   "NETEASE",
		"SZX",  "YPCARD",  "ZONGYOU"};

	//易宝点卡的ID
	public static string m_YiBaoPayID = null;


	
	/// <summary>
	/// Removes leftover goods tiles and hides every button, so that afterwards only the buttons
	/// ActivateMenu matches are visible.
	/// </summary>
	void Awake () 
	{
		ClearUI();
		for(int i=0;i < m_ExUIMenuBtn.Length;i++)
			m_ExUIMenuBtn[i].gameObject.SetActive(false);
		if (m_ExUIMenuBtn.Length > 0) 
		{
			m_n32SelectMenu = -1;
			m_n32SelectGoods = -1;
		}
	}
	
	public void ActivateMenu(string channel, string payID)
	{
		for (int i = 0; i < m_ExUIMenuBtn.Length; i++) 
		{
			// A button matches when its PayChannel occurs anywhere in the channel string, so one
			// channel string can activate several buttons.
			int index = channel.IndexOf(m_ExUIMenuBtn[i].PayChannel);
			if ( index != -1 ) 
			{
				// The object name is the running number followed by the channel, e.g. the third
				// match for channel "X" is named "2X".
				m_ExUIMenuBtn[i].gameObject.name = m_n32MenuNum.ToString() + channel;
				m_ExUIMenuBtn[i].gameObject.SetActive(true);


				m_ExUIMenuBtn[i].Init(m_n32MenuNum, payID);
				// The first button matched since SelectMenu was last set to -1 becomes the default
				// selection.
				if(m_n32SelectMenu == -1)
				{
					m_n32SelectMenu = m_n32MenuNum ;
				}
				m_n32MenuNum ++;
			}
			// The card-pay ID is static and set only once, by the first channel containing
			// m_YiBaoPayChannel; later channels cannot replace it while it is non-empty.
			if(string.IsNullOrEmpty(m_YiBaoPayID))
			{
				index = channel.IndexOf(m_YiBaoPayChannel);
				if(index != -1)
					m_YiBaoPayID = payID;
			}
		}
	}
	
	public void Reposition()
	{
		m_GridMenuBtns.repositionNow = true;
	}
	
	public void AddGoods(GoodsData goods)
	{
		// Duplicates are kept, so adding the same goods twice gives two tiles.
		if (m_DicGoods.ContainsKey (goods.payID)) 
		{
			m_DicGoods[goods.payID].Add(goods);
		}
		else
		{
			List<GoodsData> list = new List<GoodsData>();
			list.Add(goods);
			m_DicGoods.Add(goods.payID, list);
		}

	}
	
	private void ClearUI()
	{
		// Resets the scroll before the tiles go, so the emptied grid does not stay scrolled; the
		// grid's parent must carry a UIDraggablePanel.
		if (m_GridGoods.transform.GetChildCount () > 0) 
		{
			UIDraggablePanel dragPanel = m_GridGoods.transform.parent.GetComponent<UIDraggablePanel>();
			dragPanel.ResetPosition();
		}
		for (int i = 0; i < m_GridGoods.transform.GetChildCount (); i++) 
		{
			GameObject.Destroy(m_GridGoods.transform.GetChild(i).gameObject); 
		}
		// Destroy only takes effect at the end of the frame, so children are detached now to leave
		// the grid empty before new tiles are parented to it.
		m_GridGoods.transform.DetachChildren();
	}
	
	private void ClearGoodsData()
	{
		m_DicGoods.Clear();
	}
	
	public void ClearMenu(string payID)
	{
		// Drops the cached goods of one payID, so the next fetch does not append a second copy to
		// them.
		if (m_DicGoods.ContainsKey(payID)) 
		{
			m_DicGoods.Remove(payID);
		}
	}
	
	public void ShowNowPageGoods()
	{
		ShowPageGoods ( SelectMenu );
	}
	
	private void ShowPageGoods(int index)
	{
		// Only numbers from 0 to the array length minus one are accepted; anything else leaves the
		// page unchanged.
		if (index < 0 || index >= m_ExUIMenuBtn.Length)
			return;
		ClearUI ();
		m_n32SelectMenu = index;
		m_n32SelectGoods = -1;
		
		// Finds the array position of the button carrying this number.
		int nIndex = -1;
		for (int i = 0; i < m_ExUIMenuBtn.Length; i++) 
		{
			if (m_ExUIMenuBtn[i].Index == index)
			{
				nIndex = i;
				break;
			}
		}

		if (nIndex == -1)
			return;
		
		string payID = m_ExUIMenuBtn [nIndex].PayID;
		
		if (m_DicGoods.ContainsKey (payID)) 
		{
			List<GoodsData> list;
			list = m_DicGoods[payID];
			for(int i = 0;i < list.Count;i++)
			{
				GoodsData data = list[i];
				// Each goods entry of the card payID expands into several tiles; any other entry
				// gets one tile, named by its list position, e.g. "3_Goods".
				if(!string.IsNullOrEmpty(m_YiBaoPayID) && data.payID == m_YiBaoPayID)
				{
					yiBaoAddGoods(i, nIndex, data);
				}
				else
				{
					// data.index is the value a tile click reports back; it is set to the list
					// position so that GetSelectGoods can index the list with it.
					data.index = i;
					GameObject goodsTile;
					goodsTile = m_ExUIMenuBtn [nIndex].CreateElement (data);
					// The tile is parented, then given zero position and unit scale, so the grid
					// reposition lays it out at the grid's own scale.
					goodsTile.transform.parent = m_GridGoods.transform;
					goodsTile.transform.localPosition = Vector3.zero;
					goodsTile.transform.localScale = Vector3.one;
					goodsTile.name = data.index.ToString () + "_Goods";
				}
			}
			
			m_GridGoods.repositionNow = true;
		}

		// Every button receives the selected number, not only the one that changed.
		for (int i = 0; i < m_ExUIMenuBtn.Length; i++) 
		{
			m_ExUIMenuBtn[i].SetMenuSelect ( index );
		}
		
	}

	/// <summary>
	/// Tile index is i + n * name count; with the 15 names, entry n = 2 and name i = 4 give 34,
	/// which GetSelectGoods splits back as 34 / 15 = 2 and 34 % 15 = 4.
	/// </summary>
	private void yiBaoAddGoods(int n, int btnIndex, GoodsData data)
	{
		for(int i = 0; i < m_yiBaoPayName.Length; i++)
		{
			GoodsData yibao = new GoodsData();
			yibao.index = i + n * m_yiBaoPayName.Length;
			// Only productName changes to the card name; price, currency, id and points are copied
			// from the source entry.
			yibao.productName = m_yiBaoPayName[i];
			yibao.payID = data.payID;
			yibao.productDefaultCurrency = data.productDefaultCurrency;
			yibao.productDefaultPrice = data.productDefaultPrice;
			yibao.productId = data.productId;
			yibao.productPoint = data.productPoint;

			GameObject goodsTile;
			goodsTile = m_ExUIMenuBtn [btnIndex].CreateElement (yibao);			
			goodsTile.transform.parent = m_GridGoods.transform;
			goodsTile.transform.localPosition = Vector3.zero;
			goodsTile.transform.localScale = Vector3.one;
			goodsTile.name = yibao.index.ToString () + "_Goods";
		}
	}
	
	//选择充值商品
	void OnClickRechargeGoods (int index)
	{
		// Every tile under the grid receives the index and sets its own highlight; a child without
		// a handler is not an error.
		m_GridGoods.gameObject.BroadcastMessage("OnSelectRechargeGoods", index, SendMessageOptions.DontRequireReceiver);
		m_n32SelectGoods = index;
	}

	#region public function
	public int SelectMenu
	{
		set{m_n32SelectMenu = value;}
		get{return m_n32SelectMenu;}
	}

	/// <summary>
	/// Maps a button number to that button's payID, or null when no button carries that number.
	/// </summary>
	public string GetMenuPayID(int index)
	{
		int nIndex = -1;
		for (int i = 0; i < m_ExUIMenuBtn.Length; i++) 
		{
			if (m_ExUIMenuBtn[i].Index == index)
			{
				nIndex = i;
				break;
			}
		}
		if (nIndex == -1)
			return null;
		if (nIndex >= 0 && nIndex < m_ExUIMenuBtn.Length)
			return m_ExUIMenuBtn[nIndex].PayID;
		return null;
	}

	//得到选择购买的商品
	public GoodsData GetSelectGoods()
	{
		string id = GetMenuPayID(m_n32SelectMenu);
		if(!string.IsNullOrEmpty(id))
		{
			if(!string.IsNullOrEmpty(m_YiBaoPayID) && id == m_YiBaoPayID)
			{
				//点卡商品特列取值
				int data = m_n32SelectGoods / m_yiBaoPayName.Length;
				// For the card payID the stored index is split into a list entry (quotient) and a
				// card name (remainder), and a new GoodsData carrying that name is returned.
				int n = m_n32SelectGoods % m_yiBaoPayName.Length;
				if(m_n32SelectGoods >= 0 && data >= 0 && data < m_DicGoods[id].Count)
				{
					GoodsData yibao = m_DicGoods[id][data];

					return new GoodsData(){index = yibao.index, productName = m_yiBaoPayName[n], payID = yibao.payID,
											productDefaultCurrency = yibao.productDefaultCurrency, productDefaultPrice = yibao.productDefaultPrice, 
											productId = yibao.productId, productPoint = yibao.productPoint};
				}
			}
			else
			{
				// For other channels the stored object itself is returned, so changes to it also
				// change the cached goods.
				if(m_n32SelectGoods >= 0 && m_n32SelectGoods < m_DicGoods[id].Count)
				{
					GoodsData result;
					result = m_DicGoods[id][m_n32SelectGoods];
					return result;
				}
			}
		}
		return null;
	}

	//判断当前点击的支付方式是易宝的点卡支付
	public bool IsYiBaoPay()
	{
		// True only when the selected button's payID equals the recorded card-pay ID.
		string id = GetMenuPayID(m_n32SelectMenu);
		if(!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(m_YiBaoPayID) && id == m_YiBaoPayID)
		{
			return true;
		}
		return false;
	}
	#endregion
}
