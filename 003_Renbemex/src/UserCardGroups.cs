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

	/// <summary>The deck's attack: its cards' attack at their levels, added up; 0 for an unknown deck.</summary>
	public int GetAttack(string groupId)
	{
		return Sum(groupId, (card, info) => info.AttackArray[card.Level]);
	}

	/// <summary>The deck's energy: the cost its cards take of the leadership (an evolved card's cost once evolved).</summary>
	public int GetEnergy(string groupId)
	{
		return Sum(groupId, (card, info) => card.Evolution ? info.EvoCost : info.Cost);
	}

	private int Sum(string groupId, System.Func<UserCardInfo, CardInfo, int> value)
	{
		UserCardGroup group = GetUserCardGroup(groupId);
		int sum = 0;
		if (group != null)
		{
			foreach (string id in group.Cards.GetUserCardIDs())
			{
				UserCardInfo card = group.Cards.GetUserCardInfo(id);
				CardInfo info = CardDataBase.Instance.GetCardForID(card.CardId);
				if (info != null)
				{
					sum += value(card, info);
				}
			}
		}
		return sum;
	}

	public void SetCardsSortType(CardSortType type)
	{
		m_listGroups.ForEach(group => group.Cards.SetCardsSortType(type));
	}

	public void SetRunesSortType(RuneSortType type)
	{
		m_listGroups.ForEach(group => group.Runes.SetRunesSortType(type));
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
