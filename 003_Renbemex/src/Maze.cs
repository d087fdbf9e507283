using LitJson;
using UnityEngine;

/// <summary>
/// The drawing of one maze floor inside MazeShow. It holds the floor MazeShow hands it; drawing
/// and walking the floor (stairs, treasures, monsters) are the maze screen's part.
/// </summary>
public class Maze : MonoBehaviour
{
	private MazeShow m_pobjOwner;
	private JsonData m_pobjFloor;
	private bool m_bUpStairs;

	public void Init(MazeShow owner, JsonData floor, bool upStairs)
	{
		m_pobjOwner = owner;
		m_pobjFloor = floor;
		m_bUpStairs = upStairs;
	}
}
