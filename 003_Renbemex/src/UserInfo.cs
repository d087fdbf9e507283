using LitJson;

/// <summary>
/// The player as the game server's user.php?do=GetUserinfo describes them; what the game changes
/// locally (coins spent, rewards taken) is written back into the same data.
/// </summary>
public class UserInfo
{
	public JsonData m_pobjData;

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
}
