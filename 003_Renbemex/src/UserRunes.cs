using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// The runes the player owns, in the order the game server lists them (rune.php?do=GetUserRunes).
/// </summary>
public class UserRunes
{
	private List<UserRuneInfo> m_listRunes = new List<UserRuneInfo>();

	/// <summary>The server's order, in which the runes were got.</summary>
	private List<UserRuneInfo> m_listByTime;

	public UserRunes(JsonData runes)
	{
		for (int i = 0; i < runes.Count; i++)
		{
			m_listRunes.Add(new UserRuneInfo(runes[i]));
		}
		m_listByTime = new List<UserRuneInfo>(m_listRunes);
	}

	/// <summary>Orders the list by the key, highest first; get time (and equal keys) in the server's order.</summary>
	public void SetRunesSortType(RuneSortType type)
	{
		m_listRunes = type == RuneSortType.OrderByGetTime ? new List<UserRuneInfo>(m_listByTime) : m_listByTime.OrderByDescending(rune =>
		{
			if (type == RuneSortType.OrderByLevel)
			{
				return rune.Level;
			}
			RuneInfo info = RuneDataBase.Instance.GetRuneForID(rune.RuneId);
			return info == null ? 0 : info.Star;
		}).ToList();
	}

	/// <summary>Null when the player has no rune of that id.</summary>
	public UserRuneInfo GetUserRuneInfo(string userRuneId)
	{
		return m_listRunes.Find(rune => rune.UserRuneId == userRuneId);
	}

	public string[] GetUserRuneIDs()
	{
		return m_listRunes.ConvertAll(rune => rune.UserRuneId).ToArray();
	}
}
