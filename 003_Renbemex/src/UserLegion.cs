using LitJson;

/// <summary>
/// The player's legion (legion.php?do=GetUserLegion); LegionID 0 when the player is in none.
/// </summary>
public class UserLegion
{
	public int LegionID;
	public string LegionName;
	/// <summary>The percent the legion adds to a strengthening's experience.</summary>
	public int StrengExpAdd;

	/// <summary>No legion: what the player has until the game server says otherwise.</summary>
	public UserLegion()
	{
		LegionName = string.Empty;
	}

	public UserLegion(JsonData data)
	{
		LegionID = int.Parse(data["LegionId"].ToString());
		LegionName = data["LegionName"].ToString();
		StrengExpAdd = int.Parse(data["StrengExpAdd"].ToString());
	}
}
