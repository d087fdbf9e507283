using LitJson;

/// <summary>
/// A thief the player found on a stage: others may fight it until it is beaten (HP 0) or its
/// flee time runs out.
/// </summary>
public class Thief
{
	public string ID;
	/// <summary>1 for a mystic thief, else an elite one.</summary>
	public int Type;
	public string TypeID;
	public int HP;
	public int HPMax;
	public int Round;
	/// <summary>Seconds until it flees; 0 or less when it has.</summary>
	public int FleeTime;
	/// <summary>2 when it is gone.</summary>
	public int Status;
	public string NickName;
	public string LastAttackerName;
	public string Avatar;
	public string Sex;

	public Thief(JsonData data)
	{
		ID = data["ID"].ToString();
		Type = int.Parse(data["Type"].ToString());
		TypeID = data["TypeID"].ToString();
		HP = int.Parse(data["HP"].ToString());
		HPMax = int.Parse(data["HPMax"].ToString());
		Round = int.Parse(data["Round"].ToString());
		FleeTime = int.Parse(data["FleeTime"].ToString());
		Status = int.Parse(data["Status"].ToString());
		NickName = data["NickName"].ToString();
		LastAttackerName = data["LastAttackerName"].ToString();
		Avatar = data["Avatar"].ToString();
		Sex = data["Sex"].ToString();
	}

	public bool isDead
	{
		get { return HP <= 0; }
	}
}
