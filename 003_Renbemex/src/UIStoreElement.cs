/*
 * Draws one shop tile: the price currency icon, the bought-today text, the current price base +
 * Add * Count and a picture chosen by goods ID. UIStore broadcasts OnUpdateGoods after each buy,
 * and the matching tile redraws with the new Count. A click selects the tile and reports its ID up
 * to UIStore, which deselects the previous one.
 */
using UnityEngine;

public class UIStoreElement : MonoBehaviour 
{
    public enum GoodsType
    {
        eGold,
        eCash,
        eTicket
    }

	const     string        m_cstrIconTexPath = "Imgs/Store/store_";

	public StringIDLabel		m_labelName;
	public UILabel              m_lableNum;
    public UISprite             m_spriteGold;
    public StringIDLabel m_lableTxt;
    public StringIDLabel m_lableTime;
	public UITexture            m_texIcon;
	public UISprite				m_sprBackGround;
	bool						m_bIsSelect;
    UIStore.Goods               m_Goods;
 

    ResourceSystem.Loader       m_pobjLoader;

    public void SetGoods(UIStore.Goods gData)
    {
        m_Goods = gData;

        // If no base price is positive the tile keeps the coin icon and shows only Add * Count.
        GoodsType           type     = GoodsType.eGold;   
        int                 n32Count = 0;
        if (m_Goods.Coins > 0)
        {
            type = GoodsType.eGold;
            n32Count = m_Goods.Coins;
        }
        else if (gData.Cash > 0)
        {
            type = GoodsType.eCash;
            n32Count = m_Goods.Cash;
        }
        else if(gData.Ticket > 0)
        {
            type = GoodsType.eTicket;
            n32Count = m_Goods.Ticket;
        }

        // Ticket goods use the "exchanged" wording in place of "bought".
        string              strFormat = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("今天已经购买了$0个");
        string              strSpriteName = "icon_coin_2";
        switch(type)
        {
            case GoodsType.eCash :
                strSpriteName = "icon_dimond_2";
                break;

            case GoodsType.eTicket:
                strSpriteName = "icon_piece_1";
                strFormat = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("今天已经兑换了$0个");
                break;
        }

        m_lableTxt.text = m_Goods.Content + Common.FillString(strFormat, new string[] { m_Goods.Count.ToString() });
        m_lableTime.text = m_Goods.ExtraContent;
        m_spriteGold.spriteName = strSpriteName;
        m_labelName.text = m_Goods.Name;
        // Example: Cash 50, Add 10, Count 2 shows 70.
        m_lableNum.text = (n32Count + m_Goods.Add * m_Goods.Count).ToString();

        setIcon(m_Goods.GoodsId);
    }

	void OnUpdateGoods(UIStore.Goods gData)
	{
        if(gData.GoodsId.Equals(m_Goods.GoodsId))
        {
            SetGoods(gData);
        }
    }

    /// <summary>
    /// IDs 101 to 104 map to letters and any other ID is used as is; e.g. 102 loads
    /// "Imgs/Store/store_s". The loader is kept for a reload on resume.
    /// </summary>
    void setIcon(string id)
    {
        string icon;
        switch (id)
        {
            case "1":
                icon = "1";
                break;

            case "2":
                icon = "2";
                break;

            case "3":
                icon = "3";
                break;

            case "101":
                icon = "g";
                break;

            case "102":
                icon = "s";
                break;

            case "103":
                icon = "m";
                break;

            case "104":
                icon = "d";
                break;

            default:
                icon = id.ToString();
                break;
        }

        ResourceSystem.Load(m_cstrIconTexPath + icon,
                                        ref m_pobjLoader,
                                        (asset) =>
                                            {
                                                m_texIcon.mainTexture = asset as Texture;
                                            });
    }


    /// <summary>
    /// On resume (pause false) the icon is loaded again through the stored loader; pausing does
    /// nothing.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
   
        if(pause)
            return;

        if(m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }

    /// <summary>
    /// Clicks on an already selected tile are ignored; RequireReceiver logs an error if no parent
    /// handles the message.
    /// </summary>
    void OnClick()
    {
		if(m_bIsSelect)
		{
			return;
		}
		
		SetSelect(true);
		
		SendMessageUpwards("OnStoreElementClick", m_Goods.GoodsId, SendMessageOptions.RequireReceiver);
    }

	public void SetSelect(bool bSelect)
	{
		m_bIsSelect = bSelect;
		
		if(bSelect)
		{
			m_sprBackGround.spriteName = "button_rect_blue";
		}
		else
		{
			m_sprBackGround.spriteName = "dialog_4";
		}
	}
}
