using System.Collections.Generic;
using LitJson;

/// <summary>
/// The runes the player owns, in the order the game server lists them (rune.php?do=GetUserRunes).
/// </summary>
public class UserRunes
{
	private List<UserRuneInfo> m_listRunes = new List<UserRuneInfo>();

	public UserRunes(JsonData runes)
	{
		for (int i = 0; i < runes.Count; i++)
		{
			m_listRunes.Add(new UserRuneInfo(runes[i]));
		}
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
