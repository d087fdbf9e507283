using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// The cards the player owns, in the order the game server lists them (card.php?do=GetUserCards).
/// </summary>
public class UserCards
{
	private List<UserCardInfo> m_listCards = new List<UserCardInfo>();

	/// <summary>The server's order, in which the cards were got.</summary>
	private List<UserCardInfo> m_listByTime;

	/// <summary>The most stars of a card the player holds; raised as better cards come.</summary>
	public int MaxStar;

	public UserCards(JsonData cards)
	{
		for (int i = 0; i < cards.Count; i++)
		{
			m_listCards.Add(new UserCardInfo(cards[i]));
			CardInfo info = CardDataBase.Instance.GetCardForID(m_listCards[i].CardId);
			if (info != null && info.Star > MaxStar)
			{
				MaxStar = info.Star;
			}
		}
		m_listByTime = new List<UserCardInfo>(m_listCards);
	}

	/// <summary>Orders the list by the key, highest first; get time (and equal keys) in the server's order.</summary>
	public void SetCardsSortType(CardSortType type)
	{
		m_listCards = type == CardSortType.OrderByGetTime ? new List<UserCardInfo>(m_listByTime) : m_listByTime.OrderByDescending(card => SortKey(card, type)).ToList();
	}

	private static int SortKey(UserCardInfo card, CardSortType type)
	{
		if (type == CardSortType.OrderByLevel)
		{
			return card.Level;
		}
		CardInfo info = CardDataBase.Instance.GetCardForID(card.CardId);
		if (info == null)
		{
			return 0;
		}
		switch (type)
		{
			case CardSortType.OrderByAttack: return info.AttackArray[card.Level];
			case CardSortType.OrderByHp: return info.HpArray[card.Level];
			default: return card.Evolution ? info.EvoCost : info.Cost;
		}
	}

	/// <summary>Null when the player has no card of that id.</summary>
	public UserCardInfo GetUserCardInfo(string userCardId)
	{
		return m_listCards.Find(card => card.UserCardId == userCardId);
	}

	public string[] GetUserCardIDs()
	{
		return m_listCards.ConvertAll(card => card.UserCardId).ToArray();
	}
}
