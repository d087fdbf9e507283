using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The drawing of one maze floor inside MazeShow: a cell for each place of the floor's "Items"
/// (0 a path, 1 a box, 2 a monster, 3 the stairs up, 4 the stairs down), the walls that "Walls"
/// raises (1) or lowers (0), and the player at the stairs he came by. A box or a monster is fought
/// for on the battle screen: a win takes it off the floor and raises MazeShow's count, and the last
/// monster of the top floor finishes the maze. The stairs lead up or down; those down on the first
/// floor lead out.
/// </summary>
public class Maze : MonoBehaviour
{
	const int m_cn32Path = 0;
	const int m_cn32Box = 1;
	const int m_cn32Monster = 2;
	const int m_cn32UpStairs = 3;
	const int m_cn32DownStairs = 4;

	static readonly string[] m_szstrSprites = { "maze_path", "maze_box", "maze_monster", "maze_up", "maze_down" };

	public UIGrid m_pobjGrid;
	/// <summary>A cell: a sprite whose button sends OnClickItem here.</summary>
	public GameObject m_pobjItemPrefab;
	public GameObject m_pobjPlayer;
	public MazeWall[] m_szWalls;

	private MazeShow m_pobjOwner;
	private JsonData m_pobjFloor;
	private bool m_bUpStairs;
	private List<GameObject> m_listItems = new List<GameObject>();

	public void Init(MazeShow owner, JsonData floor, bool upStairs)
	{
		m_pobjOwner = owner;
		m_pobjFloor = floor;
		m_bUpStairs = upStairs;

		// The player leaves the old floor's cells before they go.
		m_pobjPlayer.transform.parent = transform;
		foreach (GameObject item in m_listItems)
		{
			Destroy(item);
		}
		m_listItems.Clear();

		JsonData items = floor["Items"];
		for (int i = 0; i < items.Count; i++)
		{
			GameObject item = NGUITools.AddChild(m_pobjGrid.gameObject, m_pobjItemPrefab);
			item.name = "Item" + i;
			m_listItems.Add(item);
			Draw(i);
		}
		m_pobjGrid.Reposition();

		JsonData walls = floor["Walls"];
		for (int i = 0; i < m_szWalls.Length; i++)
		{
			m_szWalls[i].SendMessage("Show", i < walls.Count && int.Parse(walls[i].ToString()) == 1);
		}

		// Going up he comes out of the new floor's stairs down, going down out of its stairs up.
		int stairs = IndexOf(m_bUpStairs ? m_cn32DownStairs : m_cn32UpStairs);
		if (stairs >= 0)
		{
			m_pobjPlayer.transform.parent = m_listItems[stairs].transform;
		}
	}

	int Kind(int index)
	{
		return int.Parse(m_pobjFloor["Items"][index].ToString());
	}

	int IndexOf(int kind)
	{
		for (int i = 0; i < m_listItems.Count; i++)
		{
			if (Kind(i) == kind) return i;
		}
		return -1;
	}

	void Draw(int index)
	{
		m_listItems[index].GetComponent<UISprite>().spriteName = m_szstrSprites[Kind(index)];
	}

	void OnClickItem(GameObject item)
	{
		int index = m_listItems.IndexOf(item);
		if (index < 0) return;

		switch (Kind(index))
		{
		case m_cn32Box:
		case m_cn32Monster:
			UISystem.Instance.CreateLayer("Battle/BattleGround", delegate(GameObject layer) {
				layer.GetComponent<BattleGround>().StartMazeBattle(m_pobjOwner, index, delegate(bool bWin, JsonData result) {
					OnBattleResult(index, bWin, result);
				});
			});
			break;
		case m_cn32UpStairs:
			m_pobjOwner.UpStairs();
			break;
		case m_cn32DownStairs:
			if (m_pobjOwner.Floor <= 1)
			{
				m_pobjOwner.BackWard();
			}
			else
			{
				m_pobjOwner.DownStairs();
			}
			break;
		}
	}

	void OnBattleResult(int index, bool bWin, JsonData result)
	{
		if (!bWin) return;

		int kind = Kind(index);
		m_pobjFloor["Items"][index] = m_cn32Path;
		Draw(index);
		if (kind == m_cn32Box)
		{
			m_pobjOwner.RaiseTreasure();
		}
		else
		{
			m_pobjOwner.RaiseMob();
		}

		if (result.Contains("AwardCards"))
		{
			for (int i = 0; i < result["AwardCards"].Count; i++)
			{
				BonusShow.AddBonus("MazeCard_" + result["AwardCards"][i].ToString());
			}
		}
		BonusShow.Show();
		UserData.Instance.RequestUserInfo();

		if (m_pobjOwner.Floor == m_pobjOwner.FloorMax && m_pobjOwner.AllMobSlain)
		{
			m_pobjOwner.FinishMaze();
		}
	}
}
