/*
 * Shows the maze entry panel for a stage. Init sets the name sprite and requests the maze state by
 * map ID. OnGetMazeData stores the JSON reply in m_pobjMazeInfo and sets the floor label, button
 * sprite and hint from it. The start and reset handlers read that stored reply, so they rely on a
 * successful fetch first. A reset is sent directly when free, or after a paid confirmation, and
 * each successful reset fetches the state again.
 */
using UnityEngine;
using LitJson;

public class MazeUI : MonoBehaviour {
	public UISprite 				m_pobjName;
	public UISprite					m_pobjHint;
	public UIButton					m_pobjMazeButton;
	
	public StringIDLabel			m_pobjLabelFloor;	
	public StringIDLabel			m_pobjLabelBrief;
	
	private string 					m_strStageID;
	private string 					m_strMazeMapID;
	private UISprite 				m_pobjButtonBackground;
	
	private JsonData				m_pobjMazeInfo;

	private void OnLoad(UISystem.LoadOperation op){
		
		UISprite[] sprites = gameObject.transform.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites){
			// Only sprites from the "ui_text" atlas are resized to pixel-perfect size.
			if(sprite.atlas.name != "ui_text") continue;
			sprite.MakePixelPerfect();
		}
	
		op.bInLoading = true;
	}
	
	/// <summary>
	/// Fetches the maze state again by the stage's map ID, the same request Init sends.
	/// </summary>
	public void OnRefresh(UISystem.LoadOperation op){
		op.bInLoading = true;
		
		WWWForm form = new WWWForm();
		
		MapDataBase.StageData stageData = Singleton<MapDataBase>.Instance.GetStageData(m_strStageID);
		
		form.AddField("MapStageId",stageData.MapID);
		HttpClient.Instance.Request("maze.php?do=Show",form,OnGetMazeData);
	}
	
	// Use this for initialization
	void Start () {
	}
	
	public void Init(string stageID){
		m_pobjLabelBrief.stringID = "mazeInfo";
		m_strStageID = stageID;
		MapDataBase.StageData stageData = Singleton<MapDataBase>.Instance.GetStageData(stageID);
		m_strMazeMapID = stageData.MapID;
		// MapID "2" with Rank 0 gives the sprite name "Crossing2_1".
		m_pobjName.spriteName = "Crossing" + stageData.MapID + "_" + (stageData.Rank + 1);
		m_pobjName.MakePixelPerfect();
		// The button's tween-target sprite is recoloured below according to whether the maze is
		// cleared.
		m_pobjButtonBackground = m_pobjMazeButton.tweenTarget.GetComponent<UISprite>();
		UISystem.Instance.ShowLoading(gameObject);
				
		WWWForm form = new WWWForm();
		
		form.AddField("MapStageId", m_strMazeMapID);
		HttpClient.Instance.Request("maze.php?do=Show",form,OnGetMazeData);
	}
	
	private void OnGetMazeData(Response ret){
	
		// The load is reported finished before checking success; a failed request backs out of the
		// panel.
		UISystem.Instance.OnLoadOK(gameObject);
		
		if(!ret.Success){
			UISystem.Instance.Backward(gameObject);;
			return;
		}
		m_pobjMazeInfo = ret.Data;

		MapDataBase.StageData stageData = Singleton<MapDataBase>.Instance.GetStageData(m_strStageID);
		MapDataBase.MapData mapData = Singleton<MapDataBase>.Instance.GetMapData(stageData.MapID);
		int layer = int.Parse(m_pobjMazeInfo["Layer"].ToString());
		
		// The maze counts as cleared only when the Clear field equals 1.
		bool isClear = m_pobjMazeInfo["Clear"].Equals(1);
		
		if(isClear){
			m_pobjLabelFloor.stringID = "passed";
			m_pobjButtonBackground.spriteName = "dialog_4";
			// The hint appears only on a cleared maze that still has free resets.
			if(int.Parse(m_pobjMazeInfo["FreeReset"].ToString()) > 0){
				m_pobjHint.gameObject.SetActive(true);
			}else{
				m_pobjHint.gameObject.SetActive(false);
			}
		
		}else{
			m_pobjHint.gameObject.SetActive(false);
			m_pobjLabelFloor.gameObject.SetActive(true);
			m_pobjLabelFloor.stringID = "curLayer";
			m_pobjLabelFloor.Format(layer.ToString());
			m_pobjButtonBackground.spriteName = "button_rect_blue";
		}
		
		Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterMaze);
	}
	
	private void OnStartMaze(){
	
		bool isClear = m_pobjMazeInfo["Clear"].Equals(1);
		// A cleared maze shows a message instead of entering; otherwise MazeShow opens at the
		// current layer.
		if(isClear){
			UISystem.Instance.CreateMessageBox("CommonWindows/OK_MsgBox",delegate(GameObject layer){
				layer.SendMessage("Init","mazePass");
			});
			return;
		}
		UISystem.Instance.CreateLayer("Maze/MazeShow",delegate(GameObject layer){
			MazeShow mazeShow = layer.GetComponent<MazeShow>();
			mazeShow.Init(m_strStageID,int.Parse(m_pobjMazeInfo["Layer"].ToString()));
		});
	}
	
	private void OnResetMaze(){	
		// With free resets left, the request goes out directly; otherwise a confirmation shows the
		// cash cost, and OnConfirmReset sends the request only for result 1.
		if(int.Parse(m_pobjMazeInfo["FreeReset"].ToString()) > 0){
			UISystem.Instance.ShowLoading(gameObject);
			WWWForm form = new WWWForm();
			form.AddField("MapStageId",m_strMazeMapID);
			HttpClient.Instance.Request("maze.php?do=Reset",form,OnResetResponse);
			return;
		}
		UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_Buy_MsgBox",delegate(GameObject layer){
			Agree_Cancel_Buy_MsgBox messageBox = layer.GetComponent<Agree_Cancel_Buy_MsgBox>();
			messageBox.SetCallback(OnConfirmReset);
			messageBox.Init("mazeResetCost",m_pobjMazeInfo["ResetCash"].ToString());
		});
	}
	
	private void OnConfirmReset(int ret){
		if(ret == 1){
			UISystem.Instance.ShowLoading(gameObject);
			WWWForm form = new WWWForm();
			form.AddField("MapStageId",m_strMazeMapID);
			HttpClient.Instance.Request("maze.php?do=Reset",form,OnResetResponse);
			return;
		}else{
			return;
		}
	}
	
	private void OnResetResponse(Response ret){
		UISystem.Instance.OnLoadOK(gameObject);
		if(ret.Success){			
			UISystem.Instance.CreateMessageBox("CommonWindows/OK_MsgBox",delegate(GameObject layer){
				layer.SendMessage("Init","mazeReset");
				layer.SendMessage("Format",new string[]{m_pobjMazeInfo["Name"].ToString()});
			});
			// Cash is deducted locally only for a paid reset. It uses the reply held from before
			// the reset, then the Show request replaces that reply.
			if(int.Parse(m_pobjMazeInfo["FreeReset"].ToString()) <= 0){
				int cash = int.Parse(m_pobjMazeInfo["ResetCash"].ToString());			
				UserData.Instance.Info.Cash -= cash;
			}
					
			UISystem.Instance.ShowLoading(gameObject);
			WWWForm form = new WWWForm();
			MapDataBase.StageData stageData = Singleton<MapDataBase>.Instance.GetStageData(m_strStageID);
			form.AddField("MapStageId",stageData.MapID);
			HttpClient.Instance.Request("maze.php?do=Show",form,OnGetMazeData);
		}
	}
	
	private void Backward(){
		UISystem.Instance.Backward(gameObject);
	}
}
