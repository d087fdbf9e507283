using LitJson;

/// <summary>
/// One card the player owns, as the game server lists it: the catalogue card (CardId) at its
/// level and experience, evolved or not, with the skill its evolution gave.
/// </summary>
public class UserCardInfo
{
	public string UserCardId;
	public string CardId;
	public int Level;
	public int Exp;
	public bool Evolution;
	/// <summary>The skill id the evolution gave, empty before.</summary>
	public string SkillNew;
	/// <summary>How often the evolution skill has been washed.</summary>
	public int WashTime;

	public UserCardInfo(JsonData data)
	{
		UserCardId = data["UserCardId"].ToString();
		CardId = data["CardId"].ToString();
		Level = int.Parse(data["Level"].ToString());
		Exp = int.Parse(data["Exp"].ToString());
		Evolution = data.Contains("Evolution") && data["Evolution"].ToString() == "1";
		SkillNew = data.Contains("SkillNew") && data["SkillNew"] != null ? data["SkillNew"].ToString() : string.Empty;
		WashTime = data.Contains("WashTime") ? int.Parse(data["WashTime"].ToString()) : 0;
	}
}
