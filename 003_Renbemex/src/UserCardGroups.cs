using System.Collections.Generic;
using LitJson;

/// <summary>
/// The player's decks (card.php?do=GetCardGroup), each with the cards and runes in it.
/// </summary>
public class UserCardGroups
{
	private List<UserCardGroup> m_listGroups = new List<UserCardGroup>();

	public UserCardGroups(JsonData groups)
	{
		for (int i = 0; i < groups.Count; i++)
		{
			m_listGroups.Add(new UserCardGroup(groups[i]));
		}
	}

	public string[] GetUserCardGroupIDs()
	{
		return m_listGroups.ConvertAll(group => group.GroupId).ToArray();
	}

	/// <summary>Null when the player has no deck of that id.</summary>
	public UserCardGroup GetUserCardGroup(string groupId)
	{
		return m_listGroups.Find(group => group.GroupId == groupId);
	}

	/// <summary>A card that is in one of the decks, else null.</summary>
	public UserCardInfo GetUserCardInfo(string userCardId)
	{
		foreach (UserCardGroup group in m_listGroups)
		{
			UserCardInfo card = group.Cards.GetUserCardInfo(userCardId);
			if (card != null)
			{
				return card;
			}
		}
		return null;
	}

	/// <summary>A rune that is in one of the decks, else null.</summary>
	public UserRuneInfo GetUserRuneInfo(string userRuneId)
	{
		foreach (UserCardGroup group in m_listGroups)
		{
			UserRuneInfo rune = group.Runes.GetUserRuneInfo(userRuneId);
			if (rune != null)
			{
				return rune;
			}
		}
		return null;
	}

	/// <summary>The cards in the decks, each once.</summary>
	public string[] GetUserCardIDs()
	{
		List<string> ids = new List<string>();
		foreach (UserCardGroup group in m_listGroups)
		{
			foreach (string id in group.Cards.GetUserCardIDs())
			{
				if (!ids.Contains(id))
				{
					ids.Add(id);
				}
			}
		}
		return ids.ToArray();
	}

	/// <summary>The runes in the decks, each once.</summary>
	public string[] GetUserRuneIDs()
	{
		List<string> ids = new List<string>();
		foreach (UserCardGroup group in m_listGroups)
		{
			foreach (string id in group.Runes.GetUserRuneIDs())
			{
				if (!ids.Contains(id))
				{
					ids.Add(id);
				}
			}
		}
		return ids.ToArray();
	}
}
