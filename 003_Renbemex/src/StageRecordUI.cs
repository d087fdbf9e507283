/*
 * Asks the server for stage records matching a stage ID and star count. When the reply succeeds,
 * it loads the record-button prefab and adds one ButtonStageRecord per entry to the grid before
 * repositioning it.
 */
using UnityEngine;

public class StageRecordUI : MonoBehaviour {
	
	public UIGrid					m_pobjGrid;
	private GameObject				m_pobjButtonPrefab;
	private int						m_n32StarCount;

	private void OnLoad(UISystem.LoadOperation op){
		op.bInLoading = true;
	}
	
	public void Init(string stageID,int starCount){
		m_n32StarCount = starCount;
		WWWForm form = new WWWForm();
		form.AddField("MapStageDetailId",stageID);
		form.AddField("Star",starCount);
		HttpClient.Instance.Request("mapstage.php?do=GetStrategy",form,OnGetStageRecord);
	}
	
	private void OnTestLogin(){
		// The test path requests stage 1 with 3 stars.
		m_n32StarCount = 3;
		WWWForm form = new WWWForm();		
		form.AddField("MapStageDetailId",1);
		form.AddField("Star",3);
		HttpClient.Instance.Request("mapstage.php?do=GetStrategy",form,OnGetStageRecord);
	}
	
	private void OnGetStageRecord(Response ret){
		UISystem.Instance.OnLoadOK(gameObject);
		// A failed request backs out of the panel without loading the prefab.
		if(!ret.Success){
			UISystem.Instance.Backward(gameObject);
			return;
		}
		ResourceSystem.Load("GUI/MapStage/Prefabs/ButtonStageRecord",delegate(Object prefab){
			for(int i=0;i<ret.Data.Count;i++){
				GameObject _Instance = Instantiate(prefab) as GameObject;
				_Instance.transform.parent = m_pobjGrid.transform;
				_Instance.transform.localPosition = Vector3.zero;
				_Instance.transform.localScale = Vector3.one;

				ButtonStageRecord button = _Instance.GetComponent<ButtonStageRecord>();
				// Each entry shows one star more than the requested count, so starCount 2 shows
				// three stars, clamped by the button.
				button.Init(ret.Data[i],m_n32StarCount + 1);
			}
			m_pobjGrid.Reposition();
		});
	}
	
	private void OnReturn(){
		UISystem.Instance.Backward(gameObject);
	}
}
