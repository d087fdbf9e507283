/*
 * Drives an exchange-activity panel through two server calls. Init puts the parent into its
 * loading state and requests the activity status. OnAckActStatus fills in the name, points, time
 * range, head picture, goods grid and exchange-item grid, then shows the first dialogue text. The
 * exchange click requests the reward, adds the summed goods points to the point label, rebuilds
 * the item grid, swaps the dialogue texts, zeroes the goods counts and queues each reward into
 * BonusShow. Head pictures are cached in UserData under their file name.
 */
using UnityEngine;
using LitJson;

public class ChopShopInterface : MonoBehaviour {

	public UIGrid m_ItemGrid;
	public UIGrid m_GoodGrid;

	public StringIDLabel m_strlabelName;
	public StringIDLabel m_strlabelPointCnt;
	public StringIDLabel m_strlabelStartT;
	public StringIDLabel m_strlabelEndT;
	//Dialog
	public NGUIHTML m_htmlDialog;
    public UITexture    m_objUITexture;
	public BoxCollider  m_DialogBoxCollider;
	public BoxCollider m_buttonExchange;
	
	/// <summary>
	/// This array is replaced as a whole each time a server reply is parsed, so a click never sees
	/// a mix of old and new texts.
	/// </summary>
	private string[] m_strDialog = new string[4];
	/// <summary>
	/// Set while the panel is closing, so a late picture download does not touch the texture.
	/// </summary>
	bool				m_bClose;
	GameObject m_objMainInterface;
	/// <summary>
	/// m_n32DialogCnt only decides whether the dialogue collider is clickable; m_n32ClickDialog is
	/// the next slot that OnClickDialog will show.
	/// </summary>
	int m_n32DialogCnt;
	int m_n32ClickDialog;
	/// <summary>
	/// Sum of the goods' totalPoint values. It gates the exchange button and is added to the shown
	/// point count after an exchange.
	/// </summary>
	int totalPoint;
	GameObject[] m_objItems;
	GameObject[] m_objGoods;
    
	/// <summary>
	/// Must run first. It disables the exchange button until the points are known, and it keeps the
	/// parent loading until the status reply arrives.
	/// </summary>
	public void Init( GameObject parent )
	{
		m_buttonExchange.enabled = false;
        m_bClose            = false;
		m_objMainInterface = parent;
		UISystem.Instance.ShowLoading(m_objMainInterface);
		HttpClient.Instance.Request("devoteMazeActivity.php?do=GetActStatus", null, OnAckActStatus);
	}
	
	void OnAckActStatus( Response res )
	{
		// On a network or server failure, the panel marks itself closed, releases the loading
		// state and destroys itself.
		if (res.NetError || !res.Success)
		{
			m_bClose = true;
			UISystem.Instance.OnLoadOK(m_objMainInterface);
			Destroy(gameObject);
			return;
		}
		
		CreateDialog(res.Data);
		
		m_objUITexture.gameObject.SetActive(false);
        // The cache key is the last path segment of the head-icon URL, split on either slash; for
        // example "a/b/c.png" gives "c.png".
        string[] strURL = res.Data["actStatus"]["headIcon"].ToString().Split('/', '\\');
        string filename = strURL[strURL.Length - 1];
        if (UserData.Instance.m_objTextureData.ContainsKey(filename))
        {
            m_objUITexture.mainTexture = UserData.Instance.m_objTextureData[filename];
            m_objUITexture.MakePixelPerfect();
			m_objUITexture.pivot = UIWidget.Pivot.BottomRight;
			m_objUITexture.gameObject.transform.localPosition = new Vector3(0,65,-1);

            m_objUITexture.gameObject.SetActive(true);
        }
        else
        {
            // On a cache miss the picture is downloaded; OnAckGetPic stores it under the same
            // file-name key and shows it.
            HttpClient.Instance.RequestUrl(res.Data["actStatus"]["headIcon"].ToString(), OnAckGetPic);
        }
		
		m_strlabelName.text = UserData.Instance.Info.NickName;
		// The label text is kept in the form "<number> Point", because OnClickExchange parses the
		// number before the first space back out.
		m_strlabelPointCnt.text = res.Data["actStatus"]["recordPoint"].ToString()+" Point";
		// Appends to the label's existing text, so the times follow whatever prefix the label
		// already shows.
		m_strlabelStartT.text += " "+res.Data["actStatus"]["time"]["start_time"].ToString();
		m_strlabelEndT.text += " "+res.Data["actStatus"]["time"]["end_time"].ToString();
		
		// Old goods are detached from the grid before they are destroyed, so the grid no longer
		// counts them as children.
		if (m_objGoods != null)
		{
			m_GoodGrid.gameObject.transform.DetachChildren();
			for (int j=0 ; j< m_objGoods.Length ; ++j)
			{
				Destroy(m_objGoods[j]);
			}
			m_objGoods = null;
		}
		if (res.Data["actStatus"].Contains("goods"))
		{
			// The array is sized to the reply's goods list, and each slot is filled when its
			// prefab load callback runs.
			m_objGoods = new GameObject[res.Data["actStatus"]["goods"].Count];
			for (int i=0 ; i<res.Data["actStatus"]["goods"].Count ; ++i)
			{
				ResourceSystem.Load("GUI/ChopShop/GoodPrefab", (Object prefab) =>
				{
					m_objGoods[i] = Instantiate(prefab)as GameObject;
					m_objGoods[i].transform.parent = m_GoodGrid.gameObject.transform;
					// Zero-padded names ("000", "001", ...) sort in reply order.
					m_objGoods[i].name = i.ToString("000");
					m_objGoods[i].transform.localScale = Vector3.one;
					m_objGoods[i].transform.localPosition = new Vector3(0,0,-2);
					
					m_objGoods[i].GetComponent<GoodPrefab>().Init(res.Data["actStatus"]["goods"][i]);
					// Each good's totalPoint is added to the running sum that decides whether
					// exchanging is allowed.
					totalPoint += int.Parse(res.Data["actStatus"]["goods"][i]["totalPoint"].ToString());
				});
			}
			m_GoodGrid.Reposition();
		}
		CreateItem(res.Data);
		
		// Only a positive total enables the exchange button's collider and calls its hover
		// highlight.
		if ( totalPoint >0 )
		{
			m_buttonExchange.enabled = true;
			m_buttonExchange.gameObject.GetComponent<UIButton>().OnHover(true);
		}
		
		UISystem.Instance.OnLoadOK(m_objMainInterface);
		
		// Shows the first non-empty dialogue slot right away.
		OnClickDialog();
	}
	
	/// <summary>
	/// Rebuilds the exchange-item grid from actStatus.exchangeStatus, destroying any earlier items
	/// first. It runs after both the status reply and the exchange reply.
	/// </summary>
	void CreateItem( JsonData data )
	{
		if (m_objItems != null)
		{
			m_ItemGrid.gameObject.transform.DetachChildren();
			for (int j=0 ; j< m_objItems.Length ; ++j)
			{
				Destroy(m_objItems[j]);
			}
			m_objItems = null;
		}
		
		if (data["actStatus"].Contains("exchangeStatus") )
		{
			m_objItems = new GameObject [data["actStatus"]["exchangeStatus"].Count];
			for(int i=0 ; i< data["actStatus"]["exchangeStatus"].Count ; ++i)
			{
				ResourceSystem.Load("GUI/ChopShop/ItemInfoPrefab", (Object prefab) =>
				{
					m_objItems[i] = Instantiate(prefab)as GameObject;
					m_objItems[i].transform.parent = m_ItemGrid.gameObject.transform;
					m_objItems[i].transform.localScale = Vector3.one;
					m_objItems[i].transform.localPosition = new Vector3(0,0,-2);
					m_objItems[i].name = i.ToString("000");
					m_objItems[i].GetComponent<ItemPrefab>().Init(data["actStatus"]["exchangeStatus"][i]);
				});
	    	}
			m_ItemGrid.Reposition();
    	}

	}
	
	/// <summary>
	/// Fixed dialogue slots: 0 "doing", 1 "end", 2 "goods", 3 "point". The array holds the four
	/// slots, however many entries the server sent.
	/// </summary>
	void CreateDialog(JsonData data)
	{
		m_n32DialogCnt		= 0;
		m_n32ClickDialog	= 0;
		if (data["actStatus"].Contains("actInfo") )
		{
			// The count is the number of actInfo entries plus the number of dialog entries, and it
			// is used only to toggle the dialogue collider.
			m_n32DialogCnt += data["actStatus"]["actInfo"].Count;
		}
		if (data["actStatus"].Contains("dialog") )
		{
			m_n32DialogCnt += data["actStatus"]["dialog"].Count;
		}
		if (m_n32DialogCnt>0)
		{
			m_DialogBoxCollider.enabled = true;
		}
		else
		{
			m_DialogBoxCollider.enabled = false;
		}
		// Slots whose keys are absent stay null, and OnClickDialog skips them.
		m_strDialog = new string[4];
		if (data["actStatus"].Contains("actInfo") )
		{
			if(data["actStatus"]["actInfo"].Contains("doing"))
			{
				m_strDialog[0] = data["actStatus"]["actInfo"]["doing"].ToString();
			}
			if(data["actStatus"]["actInfo"].Contains("end"))
			{
				m_strDialog[1] = data["actStatus"]["actInfo"]["end"].ToString();
			}
		}
		if (data["actStatus"].Contains("dialog") )
		{
			if(data["actStatus"]["dialog"].Contains("goods"))
			{
				m_strDialog[2] = data["actStatus"]["dialog"]["goods"].ToString();
			}
			if(data["actStatus"]["dialog"].Contains("point"))
			{
				m_strDialog[3] = data["actStatus"]["dialog"]["point"].ToString();
			}
		}
	}
	
	 /// <summary>
	 /// On error the download is only logged. On success the texture is cached by its URL file name
	 /// even after the panel has closed, but it is shown only while m_bClose is false.
	 /// </summary>
	 void OnAckGetPic(WWW www)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            DebugLog.Log(www.error);
            return;
        }
        if (www.texture != null)
		{
			string[] strURL = www.url.Split('/', '\\');
			string filename = strURL[strURL.Length - 1];
			UserData.Instance.AddTexture(filename, www.texture);

            if (!m_bClose)
            {
                m_objUITexture.mainTexture = www.texture;
                m_objUITexture.MakePixelPerfect();
				m_objUITexture.pivot = UIWidget.Pivot.BottomRight;
				m_objUITexture.gameObject.transform.localPosition = new Vector3(0,65,-1);
                m_objUITexture.gameObject.SetActive(true);
            }
		}
    }
	
	/// <summary>
	/// Marks the panel closed before destroying it, so pending picture downloads do not apply their
	/// texture.
	/// </summary>
	void OnClose()
	{
		 m_bClose = true;
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Shows the slot at m_n32ClickDialog and advances the index, recursing past empty slots; past
	/// slot 3 it disables the collider. For example, with slots [null, "a", null, "b"], the first
	/// call shows "a" and leaves the index at 2, the second shows "b" and leaves it at 4, and the
	/// third disables the collider.
	/// </summary>
	void OnClickDialog()
	{
		if (m_n32ClickDialog >= m_strDialog.Length)
		{
			m_DialogBoxCollider.enabled = false;
			return;
		}
		
		if (string.IsNullOrEmpty(m_strDialog[m_n32ClickDialog]))
		{
			++m_n32ClickDialog;
			OnClickDialog();
			return;
		}
		m_htmlDialog.html = m_strDialog[m_n32ClickDialog];
		++m_n32ClickDialog;
	}
	
	/// <summary>
	/// Shows the loading state and requests the reward; the reply goes to the overload below.
	/// </summary>
	void OnClickExchange()
	{
		UISystem.Instance.ShowLoading(m_objMainInterface);
		HttpClient.Instance.Request("devoteMazeActivity.php?do=GetReward", null, OnClickExchange);
	}
	void OnClickExchange(Response res)
	{
		// On failure only the loading state is released, and the panel and button stay as they
		// were.
		if (res.NetError || !res.Success)
		{
			UISystem.Instance.OnLoadOK(m_objMainInterface);
			return;
		}
		
		string[] strURL = res.Data["actStatus"]["headIcon"].ToString().Split('/', '\\');
        string filename = strURL[strURL.Length - 1];
		
		// The head picture is swapped only when one is already shown and its name differs from the
		// reply's file name.
		if(m_objUITexture.mainTexture != null && filename != m_objUITexture.mainTexture.name)
		{
	        if (UserData.Instance.m_objTextureData.ContainsKey(filename))
	        {
	            m_objUITexture.mainTexture = UserData.Instance.m_objTextureData[filename];
	            m_objUITexture.MakePixelPerfect();
				m_objUITexture.pivot = UIWidget.Pivot.BottomRight;
				m_objUITexture.gameObject.transform.localPosition = new Vector3(0,65,-1);
	            m_objUITexture.gameObject.SetActive(true);
	        }
	        else
	        {
	            HttpClient.Instance.RequestUrl(res.Data["actStatus"]["headIcon"].ToString(), OnAckGetPic);
	        }
		}
		
		// Adds the summed goods points to the number parsed from the label; for example "120
		// Point" with totalPoint 30 becomes "150 Point".
		m_strlabelPointCnt.text = (int.Parse(m_strlabelPointCnt.text.Split(' ')[0]) + totalPoint).ToString()+" Point";
		
		CreateItem(res.Data);
		
		// Here the count covers only the dialog entries.
		m_n32DialogCnt		= 0;
		m_n32ClickDialog	= 0;
		if (res.Data["actStatus"].Contains("dialog") )
		{
			m_n32DialogCnt += res.Data["actStatus"]["dialog"].Count;
		}
		if (m_n32DialogCnt>0)
		{
			m_DialogBoxCollider.enabled = true;
		}
		else
		{
			m_DialogBoxCollider.enabled = false;
		}
		// Only slots 2 and 3 are filled from this reply. "reward" overwrites "goods" and "finsh"
		// overwrites "point" when both are present, while slots 0 and 1 stay empty.
		m_strDialog = new string[4];
		if (res.Data["actStatus"].Contains("dialog") )
		{
			if(res.Data["actStatus"]["dialog"].Contains("goods"))
			{
				m_strDialog[2] = res.Data["actStatus"]["dialog"]["goods"].ToString();
			}
			if(res.Data["actStatus"]["dialog"].Contains("point"))
			{
				m_strDialog[3] = res.Data["actStatus"]["dialog"]["point"].ToString();
			}
			if(res.Data["actStatus"]["dialog"].Contains("reward"))
			{
				m_strDialog[2] = res.Data["actStatus"]["dialog"]["reward"].ToString();
			}
			if(res.Data["actStatus"]["dialog"].Contains("finsh"))
			{
				m_strDialog[3] = res.Data["actStatus"]["dialog"]["finsh"].ToString();
			}
		}
		
		DebugLog.Log(res.Data.ToJson());
		
		// After an exchange, every good shows a count of 0. The exchange button's UIButton and
		// collider are both disabled and its colour is redrawn.
		if (m_objGoods != null)
		{
			for (int j=0 ; j< m_objGoods.Length ; ++j)
			{
				m_objGoods[j].GetComponent<GoodPrefab>().Clear();
			}
			m_buttonExchange.gameObject.GetComponent<UIButton>().enabled = false;
			m_buttonExchange.enabled = false;
			m_buttonExchange.gameObject.GetComponent<UIButton>().UpdateColor(false,true);
		}
		// Each reward card is queued as "Card_<id>". Ticket, Cash and Coins are queued, and added
		// to the user's totals, only when present and not the string "0".
		if(res.Data["actStatus"]["reward"].Contains("card"))
		{
			for (int i=0 ; i<res.Data["actStatus"]["reward"]["card"].Count ; ++i)
			{
                BonusShow.AddBonus("Card_" + res.Data["actStatus"]["reward"]["card"][i]["CardId"].ToString());
			}
		}
		
		if(res.Data["actStatus"]["reward"].Contains("Ticket")&& res.Data["actStatus"]["reward"]["Ticket"].ToString() != "0")
		{
			BonusShow.AddBonus("Ticket_" + res.Data["actStatus"]["reward"]["Ticket"].ToString());
			UserData.Instance.Info.Ticket += int.Parse(res.Data["actStatus"]["reward"]["Ticket"].ToString());
		}
		
		if(res.Data["actStatus"]["reward"].Contains("Cash")&& res.Data["actStatus"]["reward"]["Cash"].ToString() != "0")
		{
			BonusShow.AddBonus("Cash_" + res.Data["actStatus"]["reward"]["Cash"].ToString());
			UserData.Instance.Info.Cash += int.Parse(res.Data["actStatus"]["reward"]["Cash"].ToString());
		}
		
		if(res.Data["actStatus"]["reward"].Contains("Coins")&& res.Data["actStatus"]["reward"]["Coins"].ToString() != "0")
		{
			BonusShow.AddBonus("Coins_" + res.Data["actStatus"]["reward"]["Coins"].ToString());
			UserData.Instance.Info.Coins += int.Parse(res.Data["actStatus"]["reward"]["Coins"].ToString());
		}

		// Loading is released before BonusShow displays the queued rewards, then the first text of
		// the new dialogue set is shown.
		UISystem.Instance.OnLoadOK(m_objMainInterface);
		BonusShow.Show(null);
		
		OnClickDialog();
	}
}
