/*
 * Fills one exchange-item row from a JSON entry. The status picks the label colour and status
 * text, actPoint sets the point label, and the first reward key found picks the name or card text.
 */
using UnityEngine;
using LitJson;

public class ItemPrefab : MonoBehaviour {
	
	public StringIDLabel	m_strlabelName;
	public StringIDLabel	m_strlabelPoint;
	public StringIDLabel	m_strlabelStatus;
	public StringIDLabel  	m_strlabelCardInfo;
	public UISprite		  	m_uiSprite;
	
	public void Init(JsonData data)
	{
		m_uiSprite.gameObject.SetActive(false);
		// Statuses "3" and "2" both colour every label yellow and differ only in their status
		// text, while "1" colours them green. Any other status leaves the colours and the status
		// text unchanged.
		if(data["status"].ToString() == "3")
		{
			m_strlabelName.color =new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelPoint.color = new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelStatus.color = new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelCardInfo.color = new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelStatus.stringID = "dwarfNotFin";
		}
		else if(data["status"].ToString() == "2")
		{
			m_strlabelName.color =new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelPoint.color = new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelStatus.color = new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelCardInfo.color = new Color(255.0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelStatus.stringID = "dwarfFin";
		}
		else if(data["status"].ToString() == "1")
		{
			m_strlabelName.color =new Color(0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelPoint.color = new Color(0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelStatus.color = new Color(0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelCardInfo.color = new Color(0f/255.0f,255.0f/255.0f,0f/255.0f,255.0f/255.0f);
			m_strlabelStatus.stringID = "dwarfGot";
		}
		
		m_strlabelPoint.text = data["actPoint"].ToString()+" Point";
		
		// Reward keys are checked in the order coins, ticket, card, cash, and only the first one
		// present is used. Coins, ticket and cash format their amount into a localized name.
		if(data["reward"].Contains("coins"))
		{
			m_strlabelName.stringID = "activity1";
			string[] param = { data["reward"]["coins"].ToString() };
			m_strlabelName.Format(param);
		}
		else if(data["reward"].Contains("ticket"))
		{
			m_strlabelName.stringID = "activity3";
			string[] param = { data["reward"]["ticket"].ToString() };
			m_strlabelName.Format(param);
		}
		else if(data["reward"].Contains("card"))
		{
			m_uiSprite.gameObject.SetActive(true);
			CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(data["reward"]["card"][0].ToString());
			if(card != null)
			{
				m_strlabelCardInfo.text = card.Star.ToString()+Singleton<LanguageSystem>.Instance.IDTable.GetUIString("卡牌") +" "+card.CardName;
			}
			else
			{
				DebugLog.LogError("don't find Card "+data["reward"]["card"][0].ToString());
			}
		}
		else if(data["reward"].Contains("cash"))
		{
			m_strlabelName.stringID = "activity2";
			string[] param = { data["reward"]["cash"].ToString() };
			m_strlabelName.Format(param);
		}
	}
}
