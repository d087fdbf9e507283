/*
 * Runs the map-selection screen. OnLoad creates one ButtonMap per map entry and requests the
 * user's stage data. OnGetUserStage unlocks the active maps, then picks the remembered or first
 * map, and LoadMap shows it through a new MapInstance. Stage clicks go through LoadStage to
 * dialogue and then to the maze or stage layers. Battles started here report to OnBattleResult,
 * which updates stars, energy, coins and the bonus display. SelectMapID and m_strBattleStageID
 * carry state between these callbacks, and LoadMap needs UserData.Instance.Stages to be loaded
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class MapUI : MonoBehaviour {
	public UIGrid						m_pobjGrid;
	public GameObject					m_pobjButtonMapPrefab;
	public GameObject					m_pobjMapInstancePrefab;
	public UITexture					m_pobjBackground;
	public UISprite						m_pobjName;
	public UILabel						m_pobjStarCount;
	public UILabel						m_pobjAward;
	public UISprite						m_pobjCounter;
	private string						m_strSelectMapID;
	private string						m_strBattleStageID;
	private ButtonMap[]					m_szobjButtons;
	private MapInstance  				m_pobjMapInstance;
	/// <summary>
	/// Index into m_szobjButtons of the highlighted map button, taken from the map's Rank; -1 means
	/// none is highlighted yet.
	/// </summary>
	private int							m_n32LastSelected = -1;
	/// <summary>
	/// Handed to the guide system; while the guide holds it paused, LoadStage does not open the
	/// stage or maze layer.
	/// </summary>
	private MapUIWrapper				m_pobjWrapper = new MapUIWrapper();
	private bool						m_bInited;
	/// <summary>
	/// Loader for the background texture, kept so OnApplicationPause can reload it when the app
	/// resumes.
	/// </summary>
	private ResourceSystem.Loader		m_pobjLoader;
	
	public string SelectMapID{ get{ return m_strSelectMapID; } }

	private void OnLoad(UISystem.LoadOperation op){
		// Button IDs start as 1-based placeholders; OnGetUserStage overwrites them with the real
		// map IDs.
		m_szobjButtons = new ButtonMap[Singleton<MapDataBase>.Instance.MapArray.Length];
		for(int i=0;i<m_szobjButtons.Length;i++){
			GameObject _Instance = Instantiate(m_pobjButtonMapPrefab) as GameObject;
			_Instance.transform.parent = m_pobjGrid.transform;
			_Instance.transform.localPosition = Vector3.zero;
			_Instance.transform.localScale = Vector3.one;
			// The suffix is zero-padded, so i = 0 names the button with the prefab name plus
			// "001".
			_Instance.name = m_pobjButtonMapPrefab.name + (i+1).ToString("000");
			m_szobjButtons[i] = _Instance.GetComponent<ButtonMap>();
			m_szobjButtons[i].ID = (i + 1).ToString();
		}
		m_pobjGrid.Reposition();
		// In local test mode no request is sent here; OnTestLogin requests both stage and user
		// info instead.
		if(!GameClient.Instance.IsLocalTest)
			UserData.Instance.RequestUserStage();

		// Marks the operation as still loading; OnGetUserStage later reports OnLoadOK.
		op.bInLoading = true;
	}

	private void OnTestLogin(){
		UserData.Instance.RequestUserStage();
		UserData.Instance.RequestUserInfo();
	}
	
	private void OnGetUserInfo(Response ret){
	}
	
	private void OnGetUserStage(Response ret){
		// The load is reported finished before the data is checked, so the screen can back out
		// when no stage data arrived.
		m_bInited = true;
		UISystem.Instance.OnLoadOK(gameObject);
		if(UserData.Instance.Stages == null){
			UISystem.Instance.Backward(gameObject);
			return;
		}
		for(int i=0;i<m_szobjButtons.Length;i++){
			// Stops early if the map array is shorter than the button array built in OnLoad.
			if(i >= Singleton<MapDataBase>.Instance.MapArray.Length) break;
			MapDataBase.MapData mapData = Singleton<MapDataBase>.Instance.MapArray[i];
			UserMap mapInfo = UserData.Instance.Stages.GetMap(mapData.ID);
			m_szobjButtons[i].ID = mapData.ID;
			if(mapInfo.isActive){
				m_szobjButtons[i].SetUnLock(this);
			}
		}
		// Picks the current selection, else the saved PlayerPrefs value. If that map is unknown or
		// not active, the first map is used, so a saved "5" that is locked falls back to
		// MapArray[0].
		string lastMapID = m_strSelectMapID;
		if(string.IsNullOrEmpty(lastMapID) && PlayerPrefs.HasKey("SelectMapID"))
			lastMapID = PlayerPrefs.GetString("SelectMapID");
			
		MapDataBase.MapData selectMap = null;
		if(!string.IsNullOrEmpty(lastMapID)){
			selectMap = Singleton<MapDataBase>.Instance.GetMapData(lastMapID);
		}
		
		if(selectMap == null || !UserData.Instance.Stages.GetMap(selectMap.ID).isActive){
			selectMap = Singleton<MapDataBase>.Instance.MapArray[0];
		}
		// Cleared so that LoadMap's same-ID early return cannot skip rebuilding when the chosen
		// map equals the old selection.
		m_strSelectMapID = null;
		LoadMap(selectMap.ID);
		Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterMapUI);
	}
	
	/// <summary>
	/// Returns at once for the already-selected ID. Otherwise it replaces the MapInstance, persists
	/// the choice, refreshes header, stars and award, and moves the button highlight.
	/// </summary>
	public void LoadMap(string mapID){
		if(mapID == m_strSelectMapID){
			return;
		}
		if(m_pobjMapInstance != null){
			Destroy(m_pobjMapInstance.gameObject);
			m_pobjMapInstance = null;
		}
		m_strSelectMapID = mapID;
		PlayerPrefs.SetString("SelectMapID",m_strSelectMapID);
		PlayerPrefs.Save();
		
		MapDataBase.MapData mapData = Singleton<MapDataBase>.Instance.GetMapData(SelectMapID);
		UserMap mapInfo = UserData.Instance.Stages.GetMap(mapData.ID);
		m_pobjName.spriteName = "Crossing" + mapData.ID;
		m_pobjName.MakePixelPerfect();
		m_pobjStarCount.text = mapInfo.Star.ToString() + " / " + mapData.StarMax;
		// While the map has a pending counter-attack, the award reads "0" and the counter icon is
		// shown instead.
		if(mapInfo.hasCounter){
			m_pobjAward.text = "0";
			m_pobjCounter.gameObject.SetActive(true);
		}else{
			// Multiplication runs before the integer division: Reward 300, Star 5 and StarMax 15
			// give 1500 / 15 = 100, whereas 5/15 first would truncate to 0.
			m_pobjAward.text = (mapData.Reward * mapInfo.Star/mapData.StarMax).ToString();
			m_pobjCounter.gameObject.SetActive(false);
		}
		
		// The texture is assigned in the callback once the asset is loaded; the loader is kept in
		// m_pobjLoader.
		ResourceSystem.Load("Imgs/Maps/" + SelectMapID,ref m_pobjLoader,delegate(Object asset){ 
			m_pobjBackground.mainTexture = asset as Texture;
		});
		GameObject _Instance = Instantiate(m_pobjMapInstancePrefab) as GameObject;
		_Instance.transform.parent = transform;
		_Instance.transform.localPosition = Vector3.zero;
		_Instance.transform.localScale = Vector3.one;
		_Instance.name = "Map_" + mapID;
		m_pobjMapInstance = _Instance.GetComponent<MapInstance>();
		m_pobjMapInstance.Init(this);
		
		// Unhighlights the previous button only if its index is in range; the new index is the
		// map's Rank, used directly.
		if(m_n32LastSelected >= 0 && m_n32LastSelected < m_szobjButtons.Length)
			m_szobjButtons[m_n32LastSelected].OnSelected(false);
		m_n32LastSelected = Singleton<MapDataBase>.Instance.GetMapData(m_strSelectMapID).Rank;
		m_szobjButtons[m_n32LastSelected].OnSelected(true);
	}
	
	private void OnApplicationPause(bool pause){
		DebugLog.Log("OnApplicationPause = " + pause);
		// Nothing happens on pause; on resume the background loader reloads.
		if(pause){
			return;
		}
		if(m_pobjLoader != null)
			m_pobjLoader.Reload();
	}
	
	public void LoadStage(string stageID){
		MapDataBase.StageData stageData = Singleton<MapDataBase>.Instance.GetStageData(stageID);
		UserStage stageInfo = UserData.Instance.Stages.GetStage(stageID);		
		int lastDialogue = PlayerPrefs.GetInt(UserData.Instance.Info.UID.ToString() + "_LastDialogue",0);
		
		// The opening dialogue is queued only for a stage with no record whose numeric ID exceeds
		// the last dialogue seen, stored per user ID. With a stored value of 12, a first entry
		// into stage "13" queues it, and the callback below stores 13.
		if(stageInfo == null && stageData.DialoguePrev != null 
			&& stageData.DialoguePrev.Count > 0 && int.Parse(stageID) > lastDialogue){
			DialogueShow.Add(stageData.DialoguePrev);
		}
		
						
		// Show is called whether or not a dialogue was queued; its callback carries the rest of
		// the flow.
		DialogueShow.Show(delegate(int ret){
			if(int.Parse(stageID) > lastDialogue){
				PlayerPrefs.SetInt(UserData.Instance.Info.UID.ToString() + "_LastDialogue",int.Parse(stageID));
				PlayerPrefs.Save();
			}		
							
			// A stage with a pending counter-attack goes straight into the counter battle.
			if(stageInfo != null && stageInfo.hasCounter){
				StartCounterBattle(stageID);
				return;
			}
						
			// For a maze stage on map "2", the guide event receives the wrapper and may pause it,
			// which blocks the layer below.
			if(stageData.isMaze && stageData.MapID == "2"){
				Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.MazeStageUnlock,m_pobjWrapper);
			}
			if(!m_pobjWrapper.IsPaused()){						
				if(stageData.isMaze){
					UISystem.Instance.CreateLayer("Maze/MazeUI",delegate(GameObject layer){
						MazeUI mazeUI = layer.GetComponent<MazeUI>();
						mazeUI.Init(stageID);
					});
				}else{
					UISystem.Instance.CreateLayer("MapStage/StageUI",delegate(GameObject layer){
						StageUI stageUI = layer.GetComponent<StageUI>();
						stageUI.Init(stageID);
					});
				}
			}
		});
		
	}
	
	public void StartCounterBattle(string stageID){
		// The stage ID is stored because OnBattleResult receives only the win flag and the JSON
		// result.
		m_strBattleStageID = stageID;
		UISystem.Instance.CreateLayer("Battle/BattleGround",delegate(GameObject layer){
			BattleGround battle = layer.GetComponent<BattleGround>();
			battle.StartStageCounterBattle(stageID,new BattleGround.BattleCallback(OnBattleResult));
		});
	}
	
	public void StartBattle(string stageID){
		// The stage ID is stored for the same reason as in StartCounterBattle.
		m_strBattleStageID = stageID;
		UISystem.Instance.CreateLayer("Battle/BattleGround",delegate(GameObject layer){
			BattleGround battle = layer.GetComponent<BattleGround>();
			battle.StartStageBattle(stageID,new BattleGround.BattleCallback(OnBattleResult));
		});
	}

	/// <summary>
	/// A null result changes nothing: no stars, energy or bonuses are applied.
	/// </summary>
	private void OnBattleResult(bool bWin,JsonData result){
		if(result == null){
			DebugLog.LogWarning("Battle result is null when back to MapUI");
			return;
		}
		
		MapDataBase.StageData stageData = Singleton<MapDataBase>.Instance.GetStageData(m_strBattleStageID);
		UserStage stageInfo = UserData.Instance.Stages.GetStage(m_strBattleStageID);		
		MapDataBase.MapData mapData = Singleton<MapDataBase>.Instance.GetMapData(SelectMapID);
		UserMap mapInfo = UserData.Instance.Stages.GetMap(SelectMapID);		
		bool bDialogue = false;
		bool bMapClear = false;
		// These values are captured before the win handling creates the record or raises Star, so
		// the cost below reflects the fought level.
		bool bCounter = stageInfo != null && stageInfo.hasCounter;
		int n32FoughtLevel = stageInfo == null ? 0 : stageInfo.Star;
		
		if(bWin){
			
			// A counter-attack win clears the flag, refreshes the award display and rebuilds the
			// stage buttons and the selected map button.
			if(stageInfo != null && stageInfo.hasCounter){
				//battle counter
				stageInfo.hasCounter = false;
				
				if(mapInfo.hasCounter){
					m_pobjAward.text = "0";
					m_pobjCounter.gameObject.SetActive(true);
				}else{
					m_pobjAward.text = (mapData.Reward * mapInfo.Star/mapData.StarMax).ToString();
					m_pobjCounter.gameObject.SetActive(false);
				}
				m_pobjMapInstance.Init(this);
				m_szobjButtons[m_n32LastSelected].SetUnLock(this);
				
			}else{
			

				// StarUp 1 means the win raised progress. A first win creates the record, flags
				// the post-battle dialogue and announces the next stage. On a boss stage it also
				// marks the map cleared and unlocks the next map's button if that map is active. A
				// repeat win adds one star.
				if(int.Parse(result["StarUp"].ToString()) == 1){
				
					if(stageInfo == null){				
						//first win
						bDialogue = true;
						stageInfo = UserData.Instance.Stages.CreateStage(m_strBattleStageID);
						MapDataBase.StageData nextStage = Singleton<MapDataBase>.Instance.GetStageData(stageData.Next); 				
						if(stageData.isBoss){
							bMapClear = true;
							UserMap nextMap = UserData.Instance.Stages.GetMap(mapData.Next);
							MapDataBase.MapData nextMapData = Singleton<MapDataBase>.Instance.GetMapData(mapData.Next);
							if(nextMap != null && nextMap.isActive){
								m_szobjButtons[nextMapData.Rank].UnLock(this);
							}
						}
						if(nextStage != null){
							NoticeUI.Create("stageUnlocked",nextStage.Name);
						}
					}else{
						stageInfo.Star ++;
					}
					
					// Once every level of the stage is won, the branch stage is announced if one
					// exists.
					if(stageInfo.Star >= stageData.LevelCount){
						MapDataBase.StageData nextBranch = Singleton<MapDataBase>.Instance.GetStageData(stageData.NextBranch);
						
						if(nextBranch != null){
							NoticeUI.Create("stageUnlocked",nextBranch.Name);
						}
					}

					m_pobjMapInstance.Init(this);
					m_pobjStarCount.text = mapInfo.Star + " / " + mapData.StarMax;
					m_pobjAward.text = (mapData.Reward * mapInfo.Star/mapData.StarMax).ToString();
					// Other screens receive OnUserStageUpdate after the stars change.
					UISystem.Instance.BroadcastMessage("OnUserStageUpdate");
				}
				
			}
		}
		
		int cost = 0;
		// Energy cost is the fought level's: the one after the stars held before the battle (level 0
		// without a record), or for a counter-attack the last level won; with Star 2 a battle reads
		// level index 2, a counter-attack level index 1.
		if(stageInfo == null){
			cost = stageData.GetLevel(0).Energy;
		}else{
			cost = stageData.GetLevel(bCounter ? stageInfo.Star - 1 : n32FoughtLevel).Energy;
		}
		
		// Experience values come from the server, while energy is reduced locally by the cost
		// computed above.
		UserData.Instance.Info.Exp = int.Parse(result["Exp"].ToString());
		UserData.Instance.Info.PrevExp = int.Parse(result["PrevExp"].ToString());
		UserData.Instance.Info.NextExp = int.Parse(result["NextExp"].ToString());
		UserData.Instance.Info.Energy -= cost;
		
		int coins = 0;
		CardInfo eliteCard = null;
		// Up to three bonus groups are processed in order. Each entry is a prefixed string split
		// at "_". "Coins_50" adds 50 coins and is not shown. Exp entries are skipped. Card entries
		// update MaxStar and the elite card (Star 4 or more, the last one wins) before being
		// shown.
		Queue<JsonData> bonusGroups = new Queue<JsonData>();
		if(result.Contains("Bonus")){
			bonusGroups.Enqueue(result["Bonus"]);
		}
		if(result.Contains("FirstBonusWin")){
			bonusGroups.Enqueue(result["FirstBonusWin"]);
		}
		if(result.Contains("addBonus")){
			bonusGroups.Enqueue(result["addBonus"]);
		}
		
		while(bonusGroups.Count > 0){
			JsonData bonus = bonusGroups.Dequeue();
			if(bonus == null || bonus.Count == 0) continue;
			
			for(int i=0;i< bonus.Count;i++){
				string bonusStr = bonus[i].ToString();
				if(bonusStr.StartsWith("Coins") || bonusStr.StartsWith("Exp")){
					if(bonusStr.StartsWith("Coins")){
						coins += int.Parse(bonusStr.Split('_')[1]);
					}
					continue;
				}
				if(bonusStr.StartsWith("Card")){			
					string cardID = bonusStr.Split('_')[1];
					CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(cardID);
					if(card != null){
						if(card.Star >= 4) eliteCard = card;
						if(card.Star > UserData.Instance.Cards.MaxStar)
							UserData.Instance.Cards.MaxStar = card.Star;
					}
				}
				
				BonusShow.AddBonus(bonusStr);			
			}
		}
		UserData.Instance.Info.Coins += coins;		
		
		// After the bonuses are shown, the post-battle dialogue is queued for first wins. A
		// cleared map then opens a message box whose result 4 requests the clear award and
		// refreshes user info, with the callback removed after its first use. Otherwise an elite
		// card gets its own box.
		BonusShow.Show(delegate(int ret1){	
			if(bDialogue && stageData.DialoguePost != null 
				&& stageData.DialoguePost.Count > 0){
				DialogueShow.Add(stageData.DialoguePost);
			}
			if(bMapClear){
				UISystem.Instance.CreateMessageBox("CommonWindows/SoftBlogMsgBox",UISystem.Layer.Layer_MessageBox_High,
				delegate(GameObject layer){
					SoftBlogMsgBox messageBox = layer.GetComponent<SoftBlogMsgBox>();
					messageBox.Init("Push_weibo3",new string[]{mapData.Name,UserData.Instance.Info.InviteCode},true);
					messageBox.SetCallback(delegate(int ret){
						if(ret != 4) return;
						
						WWWForm form = new WWWForm();				
						form.AddField("MapStageId", mapData.ID);
						HttpClient.Instance.Request("mapstage.php?do=AwardClear",form,delegate(Response ret2){
							if(!ret2.Success){
								return;
							}						
							UserData.Instance.RequestUserInfo();
						});
						messageBox.SetCallback(null);
					});
				});
			}else if(eliteCard != null){
				UISystem.Instance.CreateMessageBox("CommonWindows/SoftBlogMsgBox",UISystem.Layer.Layer_MessageBox_High,
					delegate(GameObject layer) {
						SoftBlogMsgBox messageBox = layer.GetComponent<SoftBlogMsgBox>();
						messageBox.Init("Push_weibo2", eliteCard.Star.ToString(), eliteCard.CardName, UserData.Instance.Info.InviteCode);
				});
			}
			
			DialogueShow.Show(delegate(int ret2){
				Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterMapUI);
				// User info is refreshed only when the server reports a higher user level than the
				// local one.
				if(int.Parse(result["UserLevel"].ToString()) > UserData.Instance.Info.Level){
					UserData.Instance.RequestUserInfo();
				}
			});
		});
	}
	
	public void Backward(){
		UISystem.Instance.Backward(gameObject);
	}
	
	/// <summary>
	/// A pause flag that the guide system toggles through IUIWrapper; Control ignores its message.
	/// </summary>
	private class MapUIWrapper : IUIWrapper{
		public bool m_bPaused = false;
		
		public void Pause(){
			m_bPaused = true;
		}
		
		public void Resume(){
			m_bPaused = false;
		}
		
		public bool IsPaused(){
			return m_bPaused;
		}
		
		public void Control(string msg){}
	}
}
