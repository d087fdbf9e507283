using System.Collections.Generic;
using LitJson;

/// <summary>
/// The stages the player has won (mapstage.php?do=GetUserMapStages) and the maps and stages they
/// open. A stage is open when it has a record, when it is the first map's first stage, when a won
/// stage names it as its next, or when a stage won at every level names it as its branch.
/// </summary>
public class UserStages
{
	private Dictionary<string, UserStage> m_dictStages = new Dictionary<string, UserStage>();

	public UserStages(JsonData stages)
	{
		for (int i = 0; i < stages.Count; i++)
		{
			UserStage stage = new UserStage(stages[i]);
			m_dictStages[stage.ID] = stage;
		}
	}

	/// <summary>Null for a stage not won yet.</summary>
	public UserStage GetStage(string stageID)
	{
		UserStage stage;
		return m_dictStages.TryGetValue(stageID, out stage) ? stage : null;
	}

	/// <summary>Null for an unknown map.</summary>
	public UserMap GetMap(string mapID)
	{
		MapDataBase.MapData map = Singleton<MapDataBase>.Instance.GetMapData(mapID);
		return map == null ? null : new UserMap(this, map);
	}

	/// <summary>The record of a first win: one star.</summary>
	public UserStage CreateStage(string stageID)
	{
		UserStage stage = new UserStage(stageID, 1, false);
		m_dictStages[stageID] = stage;
		return stage;
	}

	public bool IsStageActive(string stageID)
	{
		if (m_dictStages.ContainsKey(stageID))
		{
			return true;
		}
		MapDataBase db = Singleton<MapDataBase>.Instance;
		MapDataBase.StageData stage = db.GetStageData(stageID);
		if (stage == null)
		{
			return false;
		}
		if (stage.Rank == 0 && db.MapArray[0].ID == stage.MapID)
		{
			return true;
		}
		foreach (UserStage won in m_dictStages.Values)
		{
			MapDataBase.StageData data = db.GetStageData(won.ID);
			if (data != null && (data.Next == stageID || (data.NextBranch == stageID && won.Star >= data.LevelCount)))
			{
				return true;
			}
		}
		return false;
	}
}
