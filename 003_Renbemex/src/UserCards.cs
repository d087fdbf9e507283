using System.Collections.Generic;
using LitJson;

/// <summary>
/// The cards the player owns, in the order the game server lists them (card.php?do=GetUserCards).
/// </summary>
public class UserCards
{
	private List<UserCardInfo> m_listCards = new List<UserCardInfo>();

	public UserCards(JsonData cards)
	{
		for (int i = 0; i < cards.Count; i++)
		{
			m_listCards.Add(new UserCardInfo(cards[i]));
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
