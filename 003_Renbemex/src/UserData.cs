using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's data from the game server. Each request's reply is kept here and handed to the
/// open screens as a message (RequestUserInfo: OnGetUserInfo, RequestThieves: OnGetThieves, ...).
/// </summary>
public class UserData : Singleton<UserData>
{
	public enum ECoolTimeType
	{
		FreeBattle,
		ThievesTime,
		BossTime,
	}

	/// <summary>Seconds between two refreshes of the user's info while the lobby is up.</summary>
	private const float m_cfRefreshInterval = 60f;

	private UserInfo m_pobjInfo = null;

	private ThievesInfo m_pobjThieves = null;

	private UserCards m_pobjCards = null;

	private UserCardGroups m_pobjCardGroup = null;

	private UserRunes m_pobjRunes = null;

	private UserStages m_pobjStages = null;

	private bool m_bRefreshing = false;

	/// <summary>The level at which the deck screen last showed the card slots (it marks a slot a level-up opened once).</summary>
	public int m_n32TagLevel_Card = 0;

	/// <summary>Runs each time the user's info arrives.</summary>
	public Callback m_envGetUserInfo = null;

	/// <summary>Pictures downloaded once (activity banners), by file name.</summary>
	public Dictionary<string, Texture2D> m_objTextureData = new Dictionary<string, Texture2D>();

	/// <summary>Null until the user's info has arrived.</summary>
	public UserInfo Info
	{
		get { return m_pobjInfo; }
	}

	public ThievesInfo Thieves
	{
		get { return m_pobjThieves; }
	}

	/// <summary>The chat reads it as soon as it logs in, so it holds "no legion" until the reply comes.</summary>
	public UserLegion Legion { get; set; } = new UserLegion();

	public UserCards Cards
	{
		get { return m_pobjCards; }
	}

	public UserCardGroups CardGroup
	{
		get { return m_pobjCardGroup; }
	}

	public UserRunes Runes
	{
		get { return m_pobjRunes; }
	}

	/// <summary>Null until the player's stage records have arrived.</summary>
	public UserStages Stages
	{
		get { return m_pobjStages; }
	}

	/// <summary>While a battle is fought the user's info is not refreshed.</summary>
	public bool InBattle { get; set; }

	public void RequestUserInfo()
	{
		HttpClient.Instance.Request("user.php?do=GetUserinfo", null, OnGetUserInfo);
	}

	private void OnGetUserInfo(Response ret)
	{
		if (ret.Success)
		{
			m_pobjInfo = new UserInfo(ret.Data);
			if (m_envGetUserInfo != null)
			{
				m_envGetUserInfo();
			}
		}
		Broadcast("OnGetUserInfo", ret);
	}

	/// <summary>Refreshes the user's info now and then while the lobby is up; a second call changes nothing.</summary>
	public void StartRequestUserInfo()
	{
		if (m_bRefreshing)
		{
			return;
		}
		m_bRefreshing = true;
		GameClient.Instance.NextTick(RefreshUserInfo, m_cfRefreshInterval);
	}

	private void RefreshUserInfo()
	{
		if (Application.loadedLevelName != "main")
		{
			m_bRefreshing = false;
			return;
		}
		if (!InBattle)
		{
			RequestUserInfo();
		}
		GameClient.Instance.NextTick(RefreshUserInfo, m_cfRefreshInterval);
	}

	public void RequestUserStage()
	{
		HttpClient.Instance.Request("mapstage.php?do=GetUserMapStages", null, delegate(Response ret)
		{
			if (ret.Success)
			{
				m_pobjStages = new UserStages(ret.Data["UserMapStages"]);
			}
			Broadcast("OnGetUserStage", ret);
		});
	}

	public void RequestThieves()
	{
		HttpClient.Instance.Request("arena.php?do=GetThieves", null, delegate(Response ret)
		{
			if (ret.Success)
			{
				m_pobjThieves = new ThievesInfo(ret.Data["Thieves"]);
			}
			Broadcast("OnGetThieves", ret);
		});
	}

	public void RequestLegion()
	{
		HttpClient.Instance.Request("legion.php?do=GetUserLegion", null, delegate(Response ret)
		{
			if (ret.Success)
			{
				Legion = new UserLegion(ret.Data);
			}
			Broadcast("OnGetUserLegion", ret);
		});
	}

	public void RequestUserCardGroup()
	{
		HttpClient.Instance.Request("card.php?do=GetCardGroup", null, delegate(Response ret)
		{
			if (ret.Success)
			{
				m_pobjCardGroup = new UserCardGroups(ret.Data["Groups"]);
			}
			Broadcast("OnGetUserCardGroup", ret);
		});
	}

	public void RequestUserCards()
	{
		HttpClient.Instance.Request("card.php?do=GetUserCards", null, delegate(Response ret)
		{
			if (ret.Success)
			{
				m_pobjCards = new UserCards(ret.Data["Cards"]);
			}
			Broadcast("OnGetUserCards", ret);
		});
	}

	public void RequestUserRunes()
	{
		HttpClient.Instance.Request("rune.php?do=GetUserRunes", null, delegate(Response ret)
		{
			if (ret.Success)
			{
				m_pobjRunes = new UserRunes(ret.Data["Runes"]);
			}
			Broadcast("OnGetUserRunes", ret);
		});
	}

	/// <summary>Asks the playground's server whether it is open; the reply comes as OnGetPlayGround.</summary>
	public void ResuestPlayGroundState()
	{
		HttpClient.Instance.Request2("?do=GetState", null, delegate(Response2 ret)
		{
			Broadcast("OnGetPlayGround", ret);
		});
	}

	/// <summary>
	/// Buys off the rest of a cool-down (the seconds still to wait); the reply comes as
	/// OnBuyFreeBattleTime, OnBuyThievesTime or OnBuyBossTime.
	/// </summary>
	public void RequestBuyTime(ECoolTimeType type, int n32Seconds)
	{
		string[] operations = { "arena.php?do=BuyFreeFightTime", "arena.php?do=BuyThievesTime", "boss.php?do=BuyTime" };
		string[] messages = { "OnBuyFreeBattleTime", "OnBuyThievesTime", "OnBuyBossTime" };
		WWWForm form = new WWWForm();
		form.AddField("Time", n32Seconds);
		HttpClient.Instance.Request(operations[(int)type], form, delegate(Response ret)
		{
			Broadcast(messages[(int)type], ret);
		});
	}

	/// <summary>A strengthening's result, in the card list and the decks.</summary>
	public void UpdateCard(string userCardId, int level, int exp)
	{
		foreach (UserCardInfo card in FindCards(userCardId))
		{
			card.Level = level;
			card.Exp = exp;
		}
	}

	/// <summary>An evolution's (or wash's) new skill, in the card list and the decks.</summary>
	public void UpdateCard(string userCardId, string skillNew)
	{
		foreach (UserCardInfo card in FindCards(userCardId))
		{
			// An evolved card's new skill comes from a wash.
			if (card.Evolution)
			{
				card.WashTime++;
			}
			card.Evolution = true;
			card.SkillNew = skillNew;
		}
	}

	public void UpdateRune(string userRuneId, int level, int exp)
	{
		UserRuneInfo[] runes = { m_pobjRunes == null ? null : m_pobjRunes.GetUserRuneInfo(userRuneId), m_pobjCardGroup == null ? null : m_pobjCardGroup.GetUserRuneInfo(userRuneId) };
		foreach (UserRuneInfo rune in runes)
		{
			if (rune != null)
			{
				rune.Level = level;
				rune.Exp = exp;
			}
		}
	}

	public void AddTexture(string name, Texture2D tex)
	{
		m_objTextureData[name] = tex;
	}

	private List<UserCardInfo> FindCards(string userCardId)
	{
		List<UserCardInfo> cards = new List<UserCardInfo>();
		if (m_pobjCards != null && m_pobjCards.GetUserCardInfo(userCardId) != null)
		{
			cards.Add(m_pobjCards.GetUserCardInfo(userCardId));
		}
		if (m_pobjCardGroup != null && m_pobjCardGroup.GetUserCardInfo(userCardId) != null)
		{
			cards.Add(m_pobjCardGroup.GetUserCardInfo(userCardId));
		}
		return cards;
	}

	/// <summary>Hands a reply to every layer of the scene's UI.</summary>
	private void Broadcast(string message, object ret)
	{
		UISystem.Instance.BroadcastMessage(message, ret, SendMessageOptions.DontRequireReceiver);
	}
}
