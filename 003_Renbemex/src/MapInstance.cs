/*
 * Builds one stage button per active stage of the map the owning MapUI has selected. Init can run
 * many times, for example after each battle result. The button array is reused while the stage
 * count is unchanged, but every existing button is destroyed and recreated on each call.
 */
using UnityEngine;

public class MapInstance : MonoBehaviour {
	public GameObject				m_pobjButtonPrefab;
	public Transform				m_pobjContent;
	private MapUI					m_pobjMap;
	private ButtonStage[]			m_szButtons;

	void Start () {
	}
	
	public void Init(MapUI pMap){
		m_pobjMap = pMap;
		
		MapDataBase.MapData mapData = Singleton<MapDataBase>.Instance.GetMapData(pMap.SelectMapID);
		// A map with another stage count than the last pass gets a new array, the old buttons
		// destroyed first.
		if(m_szButtons == null || m_szButtons.Length != mapData.StageCount){
			if(m_szButtons != null){
				foreach(ButtonStage button in m_szButtons){
					if(button != null) Destroy(button.gameObject);
				}
			}
			m_szButtons = new ButtonStage[mapData.StageCount];
		}
		for(int i=0;i<mapData.StageCount;i++){
			if(m_szButtons[i] != null){
				Destroy(m_szButtons[i].gameObject);
				m_szButtons[i] = null;
			}
			MapDataBase.StageData stageData = mapData.Get(i);
			// Inactive stages leave a null slot, so the array can hold gaps that later Init calls
			// skip safely.
			if(!UserData.Instance.Stages.IsStageActive(stageData.ID)) continue;
			
			UserStage stage = UserData.Instance.Stages.GetStage(stageData.ID);
			// A stage without a user record counts as zero stars.
			int starCount = stage == null?0:stage.Star;
			
			GameObject _Instance = Instantiate(m_pobjButtonPrefab) as GameObject;
			_Instance.transform.parent = m_pobjContent;
			_Instance.transform.localScale = Vector3.one;
			_Instance.transform.localPosition = Vector3.zero;
			m_szButtons[i] = _Instance.GetComponent<ButtonStage>();
			
			m_szButtons[i].Init(m_pobjMap);
			m_szButtons[i].SetUnlock(stageData,starCount);
		}
	}
}
