/*
 * Shows the card collection grouped by race, with four toggle buttons that hide or show each race.
 * OnAckGetUserCardIds first creates a locked CardElement for every card of races 1 to 4 from the
 * local card database. It then finds the owned ids from the server among them by child name and
 * activates those. Each race list keeps its elements for the toggles, and OnBackButton destroys
 * all of them before leaving.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class Menu_Cards : MonoBehaviour 
{
	public 		GameObject 					m_objElementPrefab;
	
	public 		UIGrid 						m_objGrids;
	
	/// <summary>
	/// Each flag flips on every click of its race button. Update greys the matching background to
	/// half brightness while the flag is set.
	/// </summary>
	bool m_bChangeColor1 = false;
	public		UISprite					m_uiSpriteBackground1;
	bool m_bChangeColor2 = false;
	public		UISprite					m_uiSpriteBackground2;
	bool m_bChangeColor3 = false;
	public		UISprite					m_uiSpriteBackground3;
	bool m_bChangeColor4 = false;
	public		UISprite					m_uiSpriteBackground4;
	
	/// <summary>
	/// Indexed by race minus 1: 0 Kingdom, 1 Forest, 2 Savage, 3 Hell. It is filled in OnLoad,
	/// which must run before the card reply is handled.
	/// </summary>
	List<GameObject>[] 			m_objCards = new List<GameObject>[4];
	
	List<GameObject> m_objForest = new List<GameObject>();
	List<GameObject> m_objHell = new List<GameObject>();
	List<GameObject> m_objSavage = new List<GameObject>();
	List<GameObject> m_objKingdom = new List<GameObject>();
	

	void OnLoad(UISystem.LoadOperation op)
	{
		m_objCards[0] = m_objKingdom;
		m_objCards[1] = m_objForest;
		m_objCards[2] = m_objSavage;
		m_objCards[3] = m_objHell;
		
		op.bInLoading = true;
		HttpClient.Instance.Request("card.php?do=GetUserCardIds",null, OnAckGetUserCardIds);
	}
	
	void OnAckGetUserCardIds(Response res)
	{
        UISystem.Instance.OnLoadOK(gameObject);
		if(res.NetError || !res.Success)
		{
			UISystem.Instance.Backward(gameObject);
			return;
		}
		
		CardInfo[] cards = Singleton<CardDataBase>.Instance.GetCards(CardMask.Kingdom 
        	| CardMask.Forest 
        	| CardMask.Hell 
        	| CardMask.Savage);
        
        for (int i = 0; i < cards.Length; ++i)
        {
        	// Races outside 1 to 4 have no list slot, so they are skipped before an element is
        	// created.
        	if(int.Parse(cards[i].Race) > 4 ||
        	   int.Parse(cards[i].Race) < 1)
        		continue;
        
			GameObject element = Instantiate(m_objElementPrefab) as GameObject;
			element.transform.parent = m_objGrids.gameObject.transform;
			element.transform.localPosition = new Vector3(0f, 0f, 0f);
			element.transform.localScale = Vector3.one;

			// The name is race, star and a ten-digit id, e.g. race "2", star "5" and id "37" give
			// "2_5_0000000037". The owned-card loop rebuilds the same string to find it.
			string cardID = int.Parse(cards[i].CardId).ToString("0000000000");
			element.name = cards[i].Race + "_" + cards[i].Star + "_" + cardID;
			
			element.GetComponent<CardElement>().Init(cards[i]);
			
			 m_objCards[int.Parse(cards[i].Race) -1].Add(element);
		}
		
		for(int i = 0; i < res.Data["CardIds"].Count; i++)
		{
			// Owned ids missing from the local database are logged and skipped, and ids with no
			// matching child are passed over by the obj check.
			CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(res.Data["CardIds"][i].ToString());
            if (null == card)
            {
                DebugLog.Log("don't find cardid " + res.Data["CardIds"][i].ToString());
                continue;
            }
			string cardID = int.Parse(card.CardId).ToString("0000000000");
			string name = card.Race + "_" + card.Star + "_" + cardID;
			
			Transform obj = m_objGrids.gameObject.transform.FindChild(name);
			
			if(obj)
			{
				obj.gameObject.GetComponent<CardElement>().Active(card);
			}
		}
		
		m_objGrids.Reposition();
	}
	
	void Back()
	{
		// The grid's parent holds the UIDraggablePanel; resetting it returns the list to its start
		// position.
		m_objGrids.transform.parent.GetComponent<UIDraggablePanel>().ResetPosition();
	}
	
	void Update()
	{
		// Colours are reassigned every frame from the flags rather than only when a button is
		// clicked.
		if(m_bChangeColor1)
		{
			m_uiSpriteBackground1.color = new Color(0.5f, 0.5f, 0.5f);
		}
		else
		{
			m_uiSpriteBackground1.color = new Color(1f, 1f, 1f);
		}
		
		if(m_bChangeColor2)
		{
			m_uiSpriteBackground2.color = new Color(0.5f, 0.5f, 0.5f);
		}
		else
		{
			m_uiSpriteBackground2.color = new Color(1f, 1f, 1f);
		}
		
		if(m_bChangeColor3)
		{
			m_uiSpriteBackground3.color = new Color(0.5f, 0.5f, 0.5f);
		}
		else
		{
			m_uiSpriteBackground3.color = new Color(1f, 1f, 1f);
		}
		
		
		if(m_bChangeColor4)
		{
			m_uiSpriteBackground4.color = new Color(0.5f, 0.5f, 0.5f);
		}
		else
		{
			m_uiSpriteBackground4.color = new Color(1f, 1f, 1f);
		}
	}
	
	void OnBackButton()
	{
		for(int i = 0; i < m_objCards.Length; i++)
		{
			for(int j = 0; j < m_objCards[i].Count; j ++)
			{
				Destroy(m_objCards[i][j]);
			}
		}
		UISystem.Instance.Backward(gameObject);
	}
	
	void OnClickHell()
	{
		// Each element flips its own active state rather than being set from the flag.
		if(m_bChangeColor4)
			m_bChangeColor4 = false;
		else
			m_bChangeColor4 = true;
		
		for(int i = 0; i < m_objHell.Count; i ++)
		{
			if(m_objHell[i].activeSelf)
				m_objHell[i].SetActive(false);
			else
				m_objHell[i].SetActive(true);
		}
		// The grid is laid out again for the visible cards, and Back resets the scroll panel on
		// the next tick through NextTick.
		m_objGrids.Reposition();
		GameClient.Instance.NextTick(Back);
	}
	
	void OnClickKingdom()
	{
		if(m_bChangeColor1)
			m_bChangeColor1 = false;
		else
			m_bChangeColor1 = true;
		
		for(int i = 0; i < m_objKingdom.Count; i ++)
		{
			if(m_objKingdom[i].activeSelf)
				m_objKingdom[i].SetActive(false);
			else
				m_objKingdom[i].SetActive(true);
		}
		m_objGrids.Reposition();
		GameClient.Instance.NextTick(Back);
	}
	
	void OnClickSavage()
	{
		if(m_bChangeColor3)
			m_bChangeColor3 = false;
		else
			m_bChangeColor3 = true;
		
		for(int i = 0; i < m_objSavage.Count; i ++)
		{
			if(m_objSavage[i].activeSelf)
				m_objSavage[i].SetActive(false);
			else
				m_objSavage[i].SetActive(true);
		}
		m_objGrids.Reposition();
		GameClient.Instance.NextTick(Back);
	}
	
	void OnClickForest()
	{
		if(m_bChangeColor2)
			m_bChangeColor2 = false;
		else
			m_bChangeColor2 = true;
		
		for(int i = 0; i < m_objForest.Count; i ++)
		{
			if(m_objForest[i].activeSelf)
				m_objForest[i].SetActive(false);
			else
				m_objForest[i].SetActive(true);
		}
		m_objGrids.Reposition();
		GameClient.Instance.NextTick(Back);
	}
}
