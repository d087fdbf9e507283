using UnityEngine;

/// <summary>
/// A row of star sprites showing a card's or rune's star count.
/// </summary>
public class StarNumManager : MonoBehaviour
{
	public UISprite[] m_pobjStars;

	private int m_n32StarNum = 0;

	public int StarNum
	{
		get { return m_n32StarNum; }
	}

	/// <summary>Shows the first stars, hides the rest.</summary>
	public void setStarNum(int n32Stars)
	{
		m_n32StarNum = n32Stars;
		for (int i = 0; i < m_pobjStars.Length; i++)
		{
			m_pobjStars[i].gameObject.SetActive(i < n32Stars);
		}
	}
}
