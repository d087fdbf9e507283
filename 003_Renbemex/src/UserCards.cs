using System.Collections.Generic;
using LitJson;

/// <summary>
/// The cards the player owns, in the order the game server lists them (card.php?do=GetUserCards).
/// </summary>
public class UserCards
{
	private List<UserCardInfo> m_listCards = new List<UserCardInfo>();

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
