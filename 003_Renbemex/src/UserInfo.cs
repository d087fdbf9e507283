using LitJson;

/// <summary>
/// The player as the game server's user.php?do=GetUserinfo describes them; what the game changes
/// locally (coins spent, rewards taken) is written back into the same data.
/// </summary>
public class UserInfo
{
	public JsonData m_pobjData;

	/// <summary>The level at which each deck slot opens, in slot order.</summary>
	public static int[] m_zn32CardSlotLevels = new int[] { 1, 1, 1, 5, 10, 15, 20, 30, 40, 50 };

	public UserInfo(JsonData data)
	{
		m_pobjData = data;
	}

	private int Int(string key)
	{
		return m_pobjData.Contains(key) ? int.Parse(m_pobjData[key].ToString()) : 0;
	}

	private string Text(string key)
	{
		return m_pobjData.Contains(key) && m_pobjData[key] != null ? m_pobjData[key].ToString() : string.Empty;
	}

	public string UID { get { return Text("Uid"); } }
	public string UserName { get { return Text("UserName"); } }
	public string NickName { get { return Text("NickName"); } set { m_pobjData["NickName"] = value; } }
	public int Sex { get { return Int("Sex"); } }
	public bool isMale { get { return Sex == 0; } }
	public int Level { get { return Int("Level"); } }
	public int Exp { get { return Int("Exp"); } set { m_pobjData["Exp"] = value; } }
	public int PrevExp { get { return Int("PrevExp"); } set { m_pobjData["PrevExp"] = value; } }
	public int NextExp { get { return Int("NextExp"); } set { m_pobjData["NextExp"] = value; } }
	public int Coins { get { return Int("Coins"); } set { m_pobjData["Coins"] = value; } }
	public int Cash { get { return Int("Cash"); } set { m_pobjData["Cash"] = value; } }
	public int Ticket { get { return Int("Ticket"); } set { m_pobjData["Ticket"] = value; } }
	public int Energy { get { return Int("Energy"); } set { m_pobjData["Energy"] = value; } }
	public int HP { get { return Int("HP"); } }
	public int LeaderShip { get { return Int("LeaderShip"); } }
	/// <summary>The card id of the head picture, "0" for the default head of the player's sex.</summary>
	public string Avatar { get { return Text("Avatar"); } set { m_pobjData["Avatar"] = value; } }
	public string InviteCode { get { return Text("InviteCode"); } }
	public string DefaultGroup { get { return Text("DefaultGroup"); } }
	/// <summary>The days the player has signed in.</summary>
	public int LoginTimes { get { return Int("LoginTimes"); } }
	public int NewEmail { get { return Int("NewEmail"); } }
	public int FriendApplyNum { get { return Int("FriendApplyNum"); } set { m_pobjData["FriendApplyNum"] = value; } }
	/// <summary>The salary boxes waiting to be opened.</summary>
	public int SalaryCount { get { return Int("SalaryCount"); } set { m_pobjData["SalaryCount"] = value; } }
	/// <summary>A world boss is up.</summary>
	public bool Boss { get { return Int("Boss") != 0; } set { m_pobjData["Boss"] = value ? 1 : 0; } }
	public JsonData DevoteActStatus { get { return m_pobjData["DevoteActStatus"]; } }

	/// <summary>The deck slots open at a level.</summary>
	public static int CardSlotThatLevel(int level)
	{
		return System.Array.FindAll(m_zn32CardSlotLevels, slotLevel => slotLevel <= level).Length;
	}

	/// <summary>The level that opens the next deck slot after a level, 0 when all are open.</summary>
	public static int NextCardSlotLevel(int level)
	{
		return System.Array.Find(m_zn32CardSlotLevels, slotLevel => slotLevel > level);
	}

	/// <summary>How far the player has come in a guide: its id's step in "FreshStep", 0 when not begun.</summary>
	public int GetFreshStep(string key)
	{
		return m_pobjData.Contains("FreshStep") && m_pobjData["FreshStep"].Contains(key) ? int.Parse(m_pobjData["FreshStep"][key].ToString()) : 0;
	}

	public void SetFreshStep(string key, int step)
	{
		if (!m_pobjData.Contains("FreshStep"))
		{
			m_pobjData["FreshStep"] = new JsonData();
			m_pobjData["FreshStep"].SetJsonType(JsonType.Object);
		}
		m_pobjData["FreshStep"][key] = step;
	}
}
