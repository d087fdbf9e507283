using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Singleton catalogue of cards. Built from the PlayerPrefs copy on construction and replaced by
/// the server list on Refresh, as RuneDataBase does.
/// </summary>
public class CardDataBase : Singleton<CardDataBase>
{
	const string m_cstrCardDatasKey = "AllCards";

	bool m_bLoaded = false;
	JsonData m_szCardDatas;
	List<CardInfo> m_listCardInfos = new List<CardInfo>();
	Dictionary<string, CardInfo> m_dictCardInfos = new Dictionary<string, CardInfo>();

	private HttpClient.OnResponse m_pfunOnUpdated;

	public CardDataBase()
	{
		if (PlayerPrefs.HasKey(m_cstrCardDatasKey))
		{
			m_szCardDatas = JsonMapper.ToObject(PlayerPrefs.GetString(m_cstrCardDatasKey));
			if (m_szCardDatas.IsArray && m_szCardDatas.Count > 0)
			{
				m_bLoaded = true;
				InitCardDatas();
			}
		}
	}

	public bool IsLoaded { get { return m_bLoaded; } }

	/// <summary>Null for an unknown id.</summary>
	public CardInfo GetCardForID(string cardID)
	{
		CardInfo info;
		return m_dictCardInfos.TryGetValue(cardID, out info) ? info : null;
	}

	/// <summary>The cards of the races the mask names (all cards when it names none), in catalogue order.</summary>
	public CardInfo[] GetCards(CardMask mask)
	{
		CardMask races = mask & (CardMask.Kingdom | CardMask.Forest | CardMask.Savage | CardMask.Hell);
		List<CardInfo> list = new List<CardInfo>();
		foreach (CardInfo info in m_listCardInfos)
		{
			CardMask race = 0;
			switch (info.Race)
			{
				case "1": race = CardMask.Kingdom; break;
				case "2": race = CardMask.Forest; break;
				case "3": race = CardMask.Savage; break;
				case "4": race = CardMask.Hell; break;
			}
			if (races == 0 || (races & race) != 0)
			{
				list.Add(info);
			}
		}
		return list.ToArray();
	}

	/// <summary>The sprite of a card's middle frame: by race, evolved or not.</summary>
	public static string GetCardFrameMiddle(string race, bool evolution)
	{
		return "frame_middle_" + race + (evolution ? "_evolution" : string.Empty);
	}

	/// <summary>The sprite of a card's small frame: by race, evolved or not.</summary>
	public static string GetCardFrameSmall(string race, bool evolution)
	{
		return "frame_small_" + race + (evolution ? "_evolution" : string.Empty);
	}

	public void Refresh(HttpClient.OnResponse callback)
	{
		// Callbacks made before the reply share it.
		m_pfunOnUpdated += callback;
		NetSGetAllCard();
	}

	void NetSGetAllCard()
	{
		m_bLoaded = false;
		m_szCardDatas = null;
		HttpClient.Instance.Request("card.php?do=GetAllCard", null, NetRGetAllCard);
	}

	void NetRGetAllCard(Response ret)
	{
		if (ret.Success)
		{
			m_bLoaded = true;
			m_szCardDatas = ret.Data["Cards"];
			InitCardDatas();
			DebugLog.Log("Cards: " + m_szCardDatas.Count);
			// An empty list never replaces a good cached one.
			if (m_szCardDatas.IsArray && m_szCardDatas.Count > 0)
			{
				PlayerPrefs.SetString(m_cstrCardDatasKey, m_szCardDatas.ToJson());
				PlayerPrefs.Save();
			}
		}

		if (m_pfunOnUpdated != null)
		{
			HttpClient.OnResponse pfunOnUpdated = m_pfunOnUpdated;
			m_pfunOnUpdated = null;
			pfunOnUpdated(ret);
		}
	}

	void InitCardDatas()
	{
		m_listCardInfos.Clear();
		m_dictCardInfos.Clear();
		for (int i = 0; i < m_szCardDatas.Count; i++)
		{
			CardInfo info = new CardInfo(m_szCardDatas[i]);
			m_listCardInfos.Add(info);
			m_dictCardInfos[info.CardId] = info;
		}
	}
}
