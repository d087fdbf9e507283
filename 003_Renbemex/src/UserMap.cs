/// <summary>
/// A map as the player's stage records make it: open when its first stage is, its stars the sum of
/// its stages', under attack while one of them is. Read anew each time, so it follows the records.
/// </summary>
public class UserMap
{
	private UserStages m_pobjStages;
	private MapDataBase.MapData m_pobjMap;

	public UserMap(UserStages stages, MapDataBase.MapData map)
	{
		m_pobjStages = stages;
		m_pobjMap = map;
	}

	public bool isActive
	{
		get { return m_pobjMap.StageCount > 0 && m_pobjStages.IsStageActive(m_pobjMap.Get(0).ID); }
	}

	public int Star
	{
		get
		{
			int star = 0;
			for (int i = 0; i < m_pobjMap.StageCount; i++)
			{
				UserStage stage = m_pobjStages.GetStage(m_pobjMap.Get(i).ID);
				star += stage == null ? 0 : stage.Star;
			}
			return star;
		}
	}

	public bool hasCounter
	{
		get
		{
			for (int i = 0; i < m_pobjMap.StageCount; i++)
			{
				UserStage stage = m_pobjStages.GetStage(m_pobjMap.Get(i).ID);
				if (stage != null && stage.hasCounter)
				{
					return true;
				}
			}
			return false;
		}
	}
}
