/*
 * Read-only view over one ranking entry's JSON, returning fields as text and parsing the numeric
 * ones on each access.
 */
using LitJson;

public class RankUser
{
	JsonData m_pobjData;

	/// <summary>
	/// The JSON is stored as given, and nothing is read from it until a property is used.
	/// </summary>
	public RankUser ( JsonData data )
	{
		m_pobjData = data;
	}

	public string UID
	{
		get{ return m_pobjData["Uid"].ToString();}
	}

	public string Name
	{
		get{ return m_pobjData["NickName"].ToString();}
	}

	public int Level{
		get{ return int.Parse (m_pobjData["Level"].ToString());}
	}

	public int Rank
	{
		get{ return int.Parse (m_pobjData["Rank"].ToString());}
	}

	public string Sex
	{
		get{ return m_pobjData["Sex"].ToString();}
	}

	public string Avatar
    {
		get{ return m_pobjData["Avatar"].ToString();}
    }
    public int Honor
    { 
        get{ return int.Parse (m_pobjData["Honor"].ToString());}
    }
}
