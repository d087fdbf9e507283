using LitJson;

/// <summary>
/// One rune the player owns, as the game server lists it: the catalogue rune (RuneId) at its
/// level and experience.
/// </summary>
public class UserRuneInfo
{
	public string UserRuneId;
	public string RuneId;
	public int Level;
	public int Exp;

	public UserRuneInfo(JsonData data)
	{
		UserRuneId = data["UserRuneId"].ToString();
		RuneId = data["RuneId"].ToString();
		Level = int.Parse(data["Level"].ToString());
		Exp = int.Parse(data["Exp"].ToString());
	}
}
