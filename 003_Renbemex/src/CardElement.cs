/*
 * Represents one card slot in the collection grid. Init shows it as a locked slot with its race
 * icon, with the star count set but hidden. Active switches it to the owned state: it loads the
 * card's head texture, hides the icon and shows the stars. Only an activated slot stores a card
 * id, so clicks on locked slots do nothing.
 */
using UnityEngine;
 
public class CardElement : MonoBehaviour
{
	public UITexture 		m_uitexCardTex;
	public UISprite 		m_uiHeaderSprite;
	public StarNumManager 	m_StarNumManager;
	
	
	private string 					m_strID = string.Empty;
	private ResourceSystem.Loader	m_pobjLoader;
	
	public void Init(CardInfo cardInfo)
	{
		// Clearing the id keeps a re-initialised slot from opening the details of an earlier card.
		m_strID = string.Empty;
		m_StarNumManager.setStarNum(cardInfo.Star);
		
		m_StarNumManager.gameObject.SetActive(false);
		
		// A Race outside "1" to "4" leaves the header sprite name unchanged.
		if (cardInfo.Race == "1")
		{
			m_uiHeaderSprite.spriteName = "icon_wangguo.jpg";
		}
		else if(cardInfo.Race == "2")
		{
			m_uiHeaderSprite.spriteName = "icon_senlin.jpg";
		}
		else if(cardInfo.Race == "3")
		{
			m_uiHeaderSprite.spriteName = "icon_manhuan.jpg";
		}
		else if(cardInfo.Race == "4")
		{
			m_uiHeaderSprite.spriteName = "icon_diyu.jpg";
		}
		
		m_uiHeaderSprite.gameObject.SetActive(true);
	}
	
	public void Active(CardInfo info)
	{
		m_strID = info.CardId;
		ResourceSystem.Load(Common.GetCardHeadPath(info.CardId), ref m_pobjLoader, delegate(UnityEngine.Object asset) { m_uitexCardTex.mainTexture = asset as Texture; });
		m_uitexCardTex.gameObject.SetActive(true);
		
		m_uiHeaderSprite.gameObject.SetActive(false);
		m_StarNumManager.gameObject.SetActive(true);
	}

    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        // The head texture is reloaded only when the app resumes, not when it pauses.
        if (pause) return;

        if (m_pobjLoader != null) m_pobjLoader.Reload();
    }

    void OnCallback(string id,int btnid)
    {
    
    }
	
	void OnClickCard()
	{
		if(m_strID != string.Empty)
			TiptopCardDetails.CreateBaseCardID(m_strID, null, null, OnCallback, false);
	}
}
