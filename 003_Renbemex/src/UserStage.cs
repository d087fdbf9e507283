using LitJson;

/// <summary>
/// The player's record of one stage (mapstage.php?do=GetUserMapStages): the levels won, which are
/// its stars, and whether the enemy has struck back at it (a counter-attack to fight off).
/// </summary>
public class UserStage
{
	public string ID;
	public int Star;
	public bool hasCounter;

	public UserStage(string id, int star, bool counter)
	{
		ID = id;
		Star = star;
		hasCounter = counter;
	}

	public UserStage(JsonData data) : this(data["MapStageDetailId"].ToString(), int.Parse(data["Star"].ToString()), data["Counter"].ToString() == "1")
	{
	}
}
