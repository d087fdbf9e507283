/*
 * Drives the maze screen header and floor changes. Init requests one floor from the server: by
 * stage for normal mazes, or by floor alone for the mystic maze. OnGetMaze stores the reply,
 * derives the treasure and monster counters, refreshes the labels and hands the data to Maze.
 * Progress is reported through RaiseTreasure and RaiseMob. UpStairs and DownStairs call Init again
 * for the neighbouring floor.
 */
using UnityEngine;
using LitJson;
 
public class MazeShow : MonoBehaviour 
{
	public Maze 	m_pobjMaze;
	
	public UISprite	m_pobjName;
	public UILabel	m_pobjLabelFloor;
	public UILabel	m_pobjLabelTreasure;
	public UILabel	m_pobjLabelMob;
	
	string			m_strStageID;
	string			m_strMapID;
	
	int				m_n32Floor;
	int				m_n32TreasureCount;
	int 			m_n32TreasureMax;
	
	int 			m_n32MobCount;
	int 			m_n32MobMax;
	
	/// <summary>
	/// Holds the latest server reply. FloorMax reads TotalLayer from it, so FloorMax and UpStairs
	/// need OnGetMaze to have run.
	/// </summary>
	JsonData		m_pobjMazeData;
	
	/// <summary>
	/// Direction of the last floor change, passed to Maze.Init; it starts true for the first entry.
	/// </summary>
	bool			m_bUpStairs = true;
	
	#region Prop
	public string StageID
	{
		get {return m_strStageID;}
	}
	
	public string MapID
	{
		get {return m_strMapID;}
	}
	
	public int Floor
	{
		get{return m_n32Floor;}
	}
	
	public int FloorMax
	{
		get {return int.Parse(m_pobjMazeData["TotalLayer"].ToString());}
	}
	
	public int TreasureCount
	{
		get{return m_n32TreasureCount;}
		set{m_n32TreasureCount = value;}
	}
	
	public int TreasureMax
	{
		get{return m_n32TreasureMax;}
	}
	
	public int MobCount
	{
		get{return m_n32MobCount;}
		set{m_n32MobCount = value;}
	}
	
	public int MobMax
	{
		get{return m_n32MobMax;}
	}
	
	public bool AllTreasureGot
	{
		get{return TreasureCount == TreasureMax;}
	}
	
	public bool AllMobSlain
	{
		get{return MobCount == MobMax;}
	}
	#endregion
	
	public void Init(string stageID, int layer)
	{
        // A null or empty stage id selects the mystic maze with map id "100". That empty id is
        // stored, so later floor changes return to this branch.
        if (string.IsNullOrEmpty(stageID))
        {
            //无敌神迷宫，ID,100，楼层请求服务器
            WWWForm form = new WWWForm();
            form.AddField("Layer", layer.ToString());
            HttpClient.Instance.Request("maze.php?do=MysticMazeInfo", form, OnGetMaze);

            m_n32Floor = layer;
            m_strMapID = "100";
            m_strStageID = stageID;
            m_pobjName.spriteName = "Crossing_mysticmaze_1";
            m_pobjName.MakePixelPerfect();
        }
        else
        {
            m_strStageID = stageID;
            MapDataBase.StageData data = Singleton<MapDataBase>.Instance.GetStageData(stageID);
            m_strMapID = data.MapID;
            m_n32Floor = layer;
            // The sprite name joins the map id and the rank plus one, e.g. map "3" at rank 0 gives
            // "Crossing3_1".
            m_pobjName.spriteName = "Crossing" + MapID + "_" + (data.Rank + 1);
            UISystem.Instance.ShowLoading(gameObject);
            //Request 进入迷宫
            WWWForm form = new WWWForm();
            form.AddField("MapStageId", MapID);
            form.AddField("Layer", layer);
            HttpClient.Instance.Request("maze.php?do=Info", form, OnGetMaze); 
        }
	}

    void OnLoad(UISystem.LoadOperation op)
    {
        op.bInLoading = true;
    }

    void OnTestLogin()
    {
        Init("13", 1);
    }

	void OnGetMaze(Response ret)
	{
        UISystem.Instance.OnLoadOK(gameObject);

        if (!ret.Success)
		{
			UISystem.Instance.Backward(gameObject);
			return;
		}
		
		m_pobjMazeData = ret.Data;
		
		m_n32TreasureMax	= int.Parse(m_pobjMazeData["BoxNum"].ToString());
		// Counters are derived from the remaining numbers, e.g. BoxNum 5 and RemainBoxNum 2 give 3
		// collected, shown as "3/5".
		m_n32TreasureCount	= m_n32TreasureMax - int.Parse(m_pobjMazeData["RemainBoxNum"].ToString());
		
		m_n32MobMax			= int.Parse(m_pobjMazeData["MonsterNum"].ToString());
		m_n32MobCount		= m_n32MobMax - int.Parse(m_pobjMazeData["RemainMonsterNum"].ToString());
		
		m_pobjLabelFloor.text 		= Floor + "/" + FloorMax;
		m_pobjLabelTreasure.text 	= TreasureCount + "/" + TreasureMax;
		m_pobjLabelMob.text 		= MobCount + "/" + MobMax;
		
		// Maze receives this component so it can report pickups, kills and floor moves back.
		m_pobjMaze.Init(this, ret.Data, m_bUpStairs);
		
		DebugLog.Log(ret.Data.ToJson());

        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterMazeEntrance);
	}
	
	/// <summary>
	/// 下楼
	/// </summary>
	public void DownStairs()
	{
		// Floors run from 1 to FloorMax, and moves past either end are ignored.
		if (Floor <= 1) return;

		m_bUpStairs = false;
		
		Init(StageID, Floor - 1);
	}
	
	/// <summary>
	/// 上楼
	/// </summary>
	public void UpStairs()
	{
		if (Floor >= FloorMax) return;

		m_bUpStairs = true;
		
		Init(StageID, Floor + 1);
	}
	
	/// <summary>
	/// 拿到宝箱
	/// </summary>
	public void RaiseTreasure()
	{
		// Counts only go up here; nothing caps them at TreasureMax or MobMax.
		TreasureCount ++;
		m_pobjLabelTreasure.text = TreasureCount + "/" + TreasureMax;
	}
	
	/// <summary>
	/// 干掉怪物
	/// </summary>
	public void RaiseMob()
	{
		MobCount ++;
		m_pobjLabelMob.text = MobCount + "/" + MobMax;
	}
	
	public void FinishMaze()
	{
		
	}
	
	/// <summary>
	/// 退出迷宫
	/// </summary>
	public void BackWard()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
