using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Singleton catalogue of the maps, their stages and each stage's levels (difficulties). Built
/// from the PlayerPrefs copy on construction and replaced by the server list on Refresh, as
/// RuneDataBase does.
/// </summary>
public class MapDataBase : Singleton<MapDataBase>
{
	const string m_cstrMapDatasKey = "AllMaps";

	public enum StageType
	{
		KingMonster = 1,
		Hard = 2,
		Thief = 3,
	}

	/// <summary>One difficulty of a stage: its energy costs and what winning it asks for.</summary>
	public class Level
	{
		public int Energy;
		public int EnergyExplore;
		public bool FirstBlood;
		public string AchievementText;
		public string Hint;

		public Level(JsonData data)
		{
			Energy = int.Parse(data["Energy"].ToString());
			EnergyExplore = int.Parse(data["EnergyExplore"].ToString());
			FirstBlood = (bool)data["FirstBlood"];
			AchievementText = data["AchievementText"].ToString();
			Hint = data["Hint"].ToString();
		}
	}

	public class StageData
	{
		public string ID;
		public string MapID;
		public string Name;
		/// <summary>The stage's place in its map, from 0.</summary>
		public int Rank;
		/// <summary>The place on the map in pixels, y down from the top left.</summary>
		public int X;
		public int Y;
		public StageType Type;
		public bool isMaze;
		public bool isBoss;
		public string Next;
		public string NextBranch;
		/// <summary>The dialogues before and after the first battle; null when there are none.</summary>
		public JsonData DialoguePrev;
		public JsonData DialoguePost;
		private Level[] m_szLevels;

		public StageData(JsonData data, string mapID, int rank)
		{
			ID = data["ID"].ToString();
			MapID = mapID;
			Rank = rank;
			Name = data["Name"].ToString();
			X = int.Parse(data["X"].ToString());
			Y = int.Parse(data["Y"].ToString());
			Type = (StageType)int.Parse(data["Type"].ToString());
			isMaze = (bool)data["isMaze"];
			isBoss = (bool)data["isBoss"];
			Next = data["Next"].ToString();
			NextBranch = data["NextBranch"].ToString();
			DialoguePrev = data.Contains("DialoguePrev") ? data["DialoguePrev"] : null;
			DialoguePost = data.Contains("DialoguePost") ? data["DialoguePost"] : null;
			JsonData levels = data["Levels"];
			m_szLevels = new Level[levels.Count];
			for (int i = 0; i < levels.Count; i++)
			{
				m_szLevels[i] = new Level(levels[i]);
			}
		}

		public int LevelCount
		{
			get { return m_szLevels.Length; }
		}

		/// <summary>The difficulty by index, from 0.</summary>
		public Level GetLevel(int index)
		{
			return m_szLevels[index];
		}
	}

	public class MapData
	{
		public string ID;
		public string Name;
		/// <summary>The map's place in MapArray.</summary>
		public int Rank;
		/// <summary>The stars of all its stages' levels.</summary>
		public int StarMax;
		public int Reward;
		/// <summary>The map that clearing this one's boss opens.</summary>
		public string Next;
		private StageData[] m_szStages;

		public MapData(JsonData data, int rank)
		{
			ID = data["ID"].ToString();
			Name = data["Name"].ToString();
			Rank = rank;
			Reward = int.Parse(data["Reward"].ToString());
			Next = data["Next"].ToString();
			JsonData stages = data["Stages"];
			m_szStages = new StageData[stages.Count];
			for (int i = 0; i < stages.Count; i++)
			{
				m_szStages[i] = new StageData(stages[i], ID, i);
				StarMax += m_szStages[i].LevelCount;
			}
		}

		public int StageCount
		{
			get { return m_szStages.Length; }
		}

		public StageData Get(int index)
		{
			return m_szStages[index];
		}
	}

	bool m_bLoaded = false;
	JsonData m_szMapDatas;
	MapData[] m_szMaps = new MapData[0];
	Dictionary<string, MapData> m_dictMaps = new Dictionary<string, MapData>();
	Dictionary<string, StageData> m_dictStages = new Dictionary<string, StageData>();

	private HttpClient.OnResponse m_pfunOnUpdated;

	public MapDataBase()
	{
		if (PlayerPrefs.HasKey(m_cstrMapDatasKey))
		{
			m_szMapDatas = JsonMapper.ToObject(PlayerPrefs.GetString(m_cstrMapDatasKey));
			if (m_szMapDatas.IsArray && m_szMapDatas.Count > 0)
			{
				m_bLoaded = true;
				InitMapDatas();
			}
		}
	}

	public bool IsLoaded { get { return m_bLoaded; } }

	/// <summary>The maps in their order; a map's Rank is its index here.</summary>
	public MapData[] MapArray
	{
		get { return m_szMaps; }
	}

	/// <summary>Null for an unknown id.</summary>
	public MapData GetMapData(string mapID)
	{
		MapData map;
		return m_dictMaps.TryGetValue(mapID, out map) ? map : null;
	}

	/// <summary>Null for an unknown id.</summary>
	public StageData GetStageData(string stageID)
	{
		StageData stage;
		return m_dictStages.TryGetValue(stageID, out stage) ? stage : null;
	}

	public void Refresh(HttpClient.OnResponse callback)
	{
		// Callbacks made before the reply share it.
		m_pfunOnUpdated += callback;
		NetSGetAllMap();
	}

	void NetSGetAllMap()
	{
		m_bLoaded = false;
		m_szMapDatas = null;
		HttpClient.Instance.Request("mapstage.php?do=GetAllMap", null, NetRGetAllMap);
	}

	void NetRGetAllMap(Response ret)
	{
		if (ret.Success)
		{
			m_bLoaded = true;
			m_szMapDatas = ret.Data["Maps"];
			InitMapDatas();
			DebugLog.Log("Maps: " + m_szMapDatas.Count);
			// An empty list never replaces a good cached one.
			if (m_szMapDatas.IsArray && m_szMapDatas.Count > 0)
			{
				PlayerPrefs.SetString(m_cstrMapDatasKey, m_szMapDatas.ToJson());
				PlayerPrefs.Save();
			}
		}

		if (m_pfunOnUpdated != null)
		{
			HttpClient.OnResponse pfunOnUpdated = m_pfunOnUpdated;
			m_pfunOnUpdated = null;
			pfunOnUpdated(ret);
		}
	}

	void InitMapDatas()
	{
		m_szMaps = new MapData[m_szMapDatas.Count];
		m_dictMaps.Clear();
		m_dictStages.Clear();
		for (int i = 0; i < m_szMaps.Length; i++)
		{
			m_szMaps[i] = new MapData(m_szMapDatas[i], i);
			m_dictMaps[m_szMaps[i].ID] = m_szMaps[i];
			for (int j = 0; j < m_szMaps[i].StageCount; j++)
			{
				m_dictStages[m_szMaps[i].Get(j).ID] = m_szMaps[i].Get(j);
			}
		}
	}
}
