using System.Collections.Generic;
using LitJson;

/// <summary>
/// The thieves the player found, as arena.php?do=GetThieves lists them.
/// </summary>
public class ThievesInfo
{
	private List<Thief> m_listThieves = new List<Thief>();

	public ThievesInfo(JsonData thieves)
	{
		for (int i = 0; i < thieves.Count; i++)
		{
			m_listThieves.Add(new Thief(thieves[i]));
		}
	}

	public int Count
	{
		get { return m_listThieves.Count; }
	}

	/// <summary>Null past the end of the list.</summary>
	public Thief Get(int index)
	{
		return index >= 0 && index < m_listThieves.Count ? m_listThieves[index] : null;
	}
}
