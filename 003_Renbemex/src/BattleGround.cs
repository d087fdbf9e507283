/*
 * Runs one battle screen. Each Start method records the battle type, resets shared state through
 * InitBattle and posts a request whose reply goes to OnBattleResult. That handler takes the battle
 * ID and both fighters from the first reply, checks the ID on later replies, stores the win
 * status, record and extra data, and hands the record to BattleRecordPlayer. When the record has
 * played out, the player calls OnPlayerFinish, which either waits for the next manual step or
 * opens the result box. Steps go out through OnManualBattle or OnAutoBattle to a type-specific
 * continue request, and closing the result box, or a failed first request, runs OnClose, which
 * reports the outcome to the stored callback.
 */
using UnityEngine;
using System;
using LitJson;

public class BattleGround : MonoBehaviour {
    /// <summary>
    /// Selects the request that starts a battle, which continue request OnManualBattle sends, and
    /// how ShowResult fills in rewards; only Stage turns off skipping.
    /// </summary>
    public enum Type {
		Stage,				
		StageCounter,		
		Maze,				
		StageRecord,				
		Thief,				
		Boss,
		PVP,
        FreeBattle,
        RankBattle,
	}
	/// <summary>
	/// Called from OnClose with IsAttackerWin and the stored extra data.
	/// </summary>
	public delegate void BattleCallback( bool bWin, JsonData result );

	private Type m_eType;

	protected string m_strBattleID;
	protected string m_strCurrentStageID;
	/// <summary>
	/// -1 until the first reply, then the parsed "Win" value; IsBattleFinished treats any value
	/// above 0 as over, 1 as an attacker win and 2 as a defender win.
	/// </summary>
	protected int m_n32BattleStatus = -1;
	/// <summary>
	/// Set when a record has played out and the next manual step may be sent; cleared as soon as a
	/// step is sent.
	/// </summary>
	protected bool m_bWaitingManual = false;
    /// <summary>
    /// Starts from UserSettings.AutoBattle in OnLoad, is turned off by OnAutoBattle and at the end
    /// of a battle, and is forced back on when a step request fails.
    /// </summary>
    private bool m_bManual = true;
    /// <summary>
    /// The last reply's "Battle" round list and "ExtData" object; ShowResult reads rewards from the
    /// latter and OnClose passes it to the callback.
    /// </summary>
    protected JsonData m_pobjRecord;
    protected JsonData m_pobjResult;

	protected BattleRecordPlayer m_pobjRecordPlayer;

	private BattleCallback m_pfuncCallback;

	// Sub object
	public Fighter m_pobjAttacker;
	public Fighter m_pobjDefender;
	public UIButton m_pobjManualButton;
	public UIButton m_pobjAutoButton;
	public Transform m_pobjFSEffectLocator;
	public UIPanel m_pobjBattleArea;

    private int m_n32Step;
    private int m_n32ReceiveResult;

    #region Property
    public Type BattleType
    {
        get { return m_eType; }
    }

    public bool IsBattleStart
    {
        get { return m_n32BattleStatus != -1; }
    }

    public bool IsBattleInProgress
    {
        get { return m_n32BattleStatus == 0; }
    }

    public bool IsBattleFinished
    {
        get { return m_n32BattleStatus > 0; }
    }

    public bool IsAttackerWin
    {
        get { return m_n32BattleStatus == 1; }
    }

    public bool IsDefenderWin
    {
        get { return m_n32BattleStatus == 2; }
    }

    public bool CanSkip
    {
        get { return m_eType != Type.Stage; }
    }

	public IUIWrapper Wrapper
	{
		get { return m_pobjRecordPlayer.Wrapper; }
	}

	public bool IsWaitingManualControl
    {
		get { return IsManual && m_bWaitingManual; }
    }

	public bool IsManual {
		get { return m_bManual; }
	}
	#endregion

	#region UI
	void OnLoad( UISystem.LoadOperation op )
	{
		// Marks the load as still running; OnBattleResult and OnGetUserStage call
		// UISystem.OnLoadOK to end it.
		op.bInLoading = true;

		m_pobjRecordPlayer = GetComponent<BattleRecordPlayer>();
		m_pobjManualButton.isEnabled = false;

		m_bManual = !UserSettings.AutoBattle;
	}

	void OnGetUserStage( Response ret )
	{
		// A failed stage fetch ends loading and closes the screen; a successful one starts a stage
		// battle with a fixed ID and no callback.
		if( !ret.Success )
		{
			UISystem.Instance.OnLoadOK( gameObject );
			OnClose();
			return;
		}
		StartStageBattle( "7", null );
	}
	#endregion

	#region Interface
	// Helper
	void InitBattle( BattleCallback callback )
	{
		// Emptying the battle ID makes OnBattleResult treat the next reply as the first of a new
		// battle, and status -1 makes a failure on that reply close the screen.
		m_pfuncCallback = callback;
		m_strBattleID = string.Empty;
		m_n32BattleStatus = -1;
		m_bWaitingManual = false;
		
		UISystem.Instance.ShowLoading( gameObject );
	}

	// Stage Battle
	public void StartStageBattle( string stageID, BattleCallback callback )
	{
		m_eType = Type.Stage;
		// The stage ID is kept because MapManualBattle sends it and ShowResult uses it for the
		// star and hint lookup.
		m_strCurrentStageID = stageID;
		InitBattle( callback );
        
        WWWForm form = new WWWForm();
        form.AddField("MapStageDetailId", stageID);
        form.AddField("isManual", m_bManual ? 1 : 0);
        HttpClient.Instance.Request("mapstage.php?do=EditUserMapStages", form, new HttpClient.OnResponse(OnBattleResult));
	}

    // Free Battle
    public void StartFreeBattle(BattleCallback callback, string uid, bool chip)
    {
        m_eType = Type.FreeBattle;
        InitBattle(callback);

        WWWForm form = new WWWForm();
        form.AddField("isManual", m_bManual ? 1 : 0);
        form.AddField("Competitor", uid);
        // A chip value of false adds NoChip=1; true leaves the field out.
        if (!chip)
        {
            form.AddField("NoChip", "1");
        }
        HttpClient.Instance.Request("arena.php?do=FreeFight", form, new HttpClient.OnResponse(OnBattleResult));

        UISystem.Instance.ShowLoading(gameObject);
    }

    public void StartRankBattle(BattleCallback callback, string rank)
    {
        m_eType = Type.RankBattle;
        InitBattle(callback);

        WWWForm form = new WWWForm();
        // No manual flag is sent, and OnManualBattle has no continue route for RankBattle.
        form.AddField("CompetitorRank", rank);
        HttpClient.Instance.Request("arena.php?do=RankFight", form, new HttpClient.OnResponse(OnBattleResult));

        UISystem.Instance.ShowLoading(gameObject);
    }

	// Counter Battle
	public void StartStageCounterBattle( string stageID, BattleCallback callback )
	{
		StartStageBattle( stageID, callback );
		// StartStageBattle sets the type to Stage, so it is overwritten here; StageCounter is
		// handled like Stage everywhere except CanSkip, which allows skipping it.
		m_eType = Type.StageCounter;
	}

	// Maze
	public void StartMazeBattle( MazeShow pMaze, int index, BattleCallback callback )
	{
		m_eType = Type.Maze;
		// Maze battles clear the stage ID, so MazeManualBattle sends an empty MapStageDetailId.
		m_strCurrentStageID = string.Empty;
		InitBattle( callback );

        WWWForm form = new WWWForm();
        form.AddField("MapStageId", pMaze.MapID);
        form.AddField("manual", m_bManual ? 1 : 0);
        form.AddField("Layer", pMaze.Floor);
        form.AddField("ItemIndex", index);
        HttpClient.Instance.Request("maze.php?do=Battle", form, new HttpClient.OnResponse(OnBattleResult));
	}

	// Boss
	public void StartBossBattle( BattleCallback callback )
	{
		m_eType = Type.Boss;
		InitBattle( callback );

        HttpClient.Instance.Request("boss.php?do=GetFightData", null, new HttpClient.OnResponse(OnBattleResult));
	}

	// Thief
	public void StartThiefBattle( string thiefID, BattleCallback callback )
	{
		m_eType = Type.Thief;
		InitBattle( callback );

        WWWForm form = new WWWForm();
        form.AddField("UserThievesId", thiefID);
        HttpClient.Instance.Request("arena.php?do=ThievesFight", form, new HttpClient.OnResponse(OnBattleResult));
	}

    // PVP
	public void StartPVPBattle( BattleCallback callback )
	{
		// Only resets state; this method posts no request.
		m_eType = Type.PVP;
		InitBattle( callback );
	}

    // Record
    public void StartStageRecord(string url, BattleCallback callback)
    {
        m_eType = Type.StageRecord;
        InitBattle(callback);

        // Fetches a recorded battle from the given URL and feeds it through the same result
        // handler.
        HttpClient.Instance.RequestUrl(url, null, new HttpClient.OnResponse(OnBattleResult));
    }

	// Continue Battle
	void MapManualBattle( string cardIDs )
	{
		// Steps are refused before the first reply and after the battle has ended.
		if( !IsBattleStart || IsBattleFinished )
		{
			DebugLog.LogWarning( "Manual Battle when battle is finished!" );
			return;
		}
		// Clearing the wait flag before sending means a second click is ignored by OnManualBattle
		// while this request is pending.
		m_bWaitingManual = false;
		UISystem.Instance.ShowLoading( gameObject );

        WWWForm form = new WWWForm();
        form.AddField("MapStageDetailId", m_strCurrentStageID);
        form.AddField("isManual", m_bManual ? 1 : 0);
        form.AddField("battleid", m_strBattleID);
        // cardIDs is the attacker's ManualCards; the reply's rounds are appended to the record
        // player.
        form.AddField("stage", cardIDs);
        HttpClient.Instance.Request("mapstage.php?do=Battle", form, new HttpClient.OnResponse(OnBattleResult));
	}

	// Maze Continue
	void MazeManualBattle( string cardIDs )
	{
		if( !IsBattleStart || IsBattleFinished )
		{
			DebugLog.LogWarning( "Manual Battle when battle is finished!" );
			return;
		}
		m_bWaitingManual = false;
		UISystem.Instance.ShowLoading( gameObject );

        WWWForm form = new WWWForm();
        form.AddField("manual", m_bManual ? 1 : 0);
        form.AddField("battleid", m_strBattleID);
        form.AddField("MapStageDetailId", m_strCurrentStageID);
        form.AddField("stage", cardIDs);
        HttpClient.Instance.Request("maze.php?do=ManualBattle", form, new HttpClient.OnResponse(OnBattleResult));
	}

	void FreeBattleManualBattle(string cardIDs)
	{
		if(!IsBattleStart || IsBattleFinished)
		{
			DebugLog.LogWarning("Manual Battle when battle is finished!");
			return;
		}
		m_bWaitingManual = false;
		UISystem.Instance.ShowLoading(gameObject);

		WWWForm form = new WWWForm();
		form.AddField("manual", m_bManual ? 1 : 0);
		form.AddField("battleid", m_strBattleID);
		form.AddField("stage", cardIDs);
        // Free battle steps carry no stage ID.
        HttpClient.Instance.Request("arena.php?do=FreeFightManual", form, new HttpClient.OnResponse(OnBattleResult));
	}

    // PVP Continue
    void PVPManualBattle( string cardIDs )
    {
        if( !IsBattleStart || IsBattleFinished )
        {
            DebugLog.LogWarning( "Manual Battle when battle is finished!" );
            return;
        }
		m_bWaitingManual = false;
		UISystem.Instance.ShowLoading( gameObject );
    }

	// Result
    void OnBattleResult( Response ret )
    {
		// Loading ends on every reply, successful or not.
		UISystem.Instance.OnLoadOK( gameObject );
		if( !ret.Success )
		{
			// A failure before any successful reply closes the screen.
			if( !IsBattleStart )
			{
				OnClose();
			}
            else
            {
                // A step that failed leaves manual play on (a switch to auto goes back), so the
                // step can be sent again.
                m_bManual = true;
                m_bWaitingManual = true;
                m_pobjManualButton.isEnabled = true;
            }
			return;
		}
        UserData.Instance.InBattle = true;
        m_n32ReceiveResult++;

        // First
		if( string.IsNullOrEmpty( m_strBattleID ) )
		{
            // An empty battle ID marks the first reply, which also sets up both fighters and
            // starts the combat music.
            m_strBattleID = ret.Data["BattleId"].ToString();
            m_pobjAttacker.Init(ret.Data["AttackPlayer"]);
            m_pobjDefender.Init(ret.Data["DefendPlayer"]);

			ResourceSystem.Load( "Sound/bgm_combat", ( UnityEngine.Object asset ) => {
				AudioSystem.PlayBGM( asset as AudioClip );
			} );
		}
        else if (m_strBattleID != ret.Data["BattleId"].ToString())
        {
            // A later reply with a different ID closes the screen.
            DebugLog.LogError("BattleId mismatched!");
            OnClose();
            return;
        }
        // Status is taken from every reply, so the button logic below follows the latest state.
        m_n32BattleStatus = int.Parse(ret.Data["Win"].ToString());
        m_pobjRecord = ret.Data["Battle"];
        m_pobjResult = ret.Data["ExtData"];
        // AwardCards is copied into the extra data so ShowResult and the callback find it in one
        // object.
        if( ret.Data.Contains( "AwardCards" ) )
        {
            m_pobjResult[ "AwardCards" ] = ret.Data[ "AwardCards" ];
        }

		UISprite pSprite = m_pobjManualButton.tweenTarget.GetComponent<UISprite>();
        // Once the battle is over, auto mode is forced and the manual button becomes a skip
        // button; for Stage battles both buttons are disabled instead.
        if( IsBattleFinished )
        {
			m_bManual = false;
            m_bWaitingManual = false;
			m_pobjAutoButton.isEnabled = false;
            if( CanSkip )
			{
				m_pobjManualButton.isEnabled = true;
				pSprite.spriteName = "round_tiaoguo_btn";
			}
			else
			{
				m_pobjManualButton.isEnabled = false;
			}
        }
        else
        {
            // Mid-battle the manual button stays off until OnPlayerFinish enables it after the
            // record has played.
            m_pobjAutoButton.isEnabled = true;
            m_pobjManualButton.isEnabled = false;
			pSprite.spriteName = "round_huihejieshu";
        }
        // Play appends to rounds still queued, or starts a new run if the player has finished.
        m_pobjRecordPlayer.Play( m_pobjRecord );

		// Guide
		Singleton< GuideSystem >.Instance.OnEvent( GuideCondition.EnterBattleUI, Wrapper );
    }

	public void OnManualBattle()
	{
		// After the end the same button skips the replay: playback pauses and the result box opens
		// at once.
		if( IsBattleFinished && CanSkip )
		{
			m_pobjRecordPlayer.Pause();
			ShowResult();
			return;
		}
		if( !m_bManual || !m_bWaitingManual )
		{
			return;
		}
		// Boss, Thief, PVP, RankBattle and StageRecord have no continue request here, so for them
		// the click only raises the guide event.
		if( m_eType == Type.Stage || m_eType == Type.StageCounter )
		{
			MapManualBattle( m_pobjAttacker.ManualCards );
		}
		else if( m_eType == Type.Maze )
		{
			MazeManualBattle( m_pobjAttacker.ManualCards );
		}
		else if( m_eType == Type.FreeBattle )
		{
			FreeBattleManualBattle( m_pobjAttacker.ManualCards );
		}
		Singleton< GuideSystem >.Instance.OnEvent( GuideCondition.ClickButtonManualBattle, Wrapper );
	}

	public void OnAutoBattle()
	{
		if( !m_bManual )
		{
			return;
		}

		// Auto is set before sending, so the step's form carries manual=0; later calls return
		// early until a failed step turns manual back on.
		m_bManual = false;
		if( m_eType == Type.Stage || m_eType == Type.StageCounter )
		{
			MapManualBattle( m_pobjAttacker.ManualCards );
		}
		else if( m_eType == Type.Maze )
		{
			MazeManualBattle( m_pobjAttacker.ManualCards );
		}
		else if( m_eType == Type.FreeBattle )
		{
			FreeBattleManualBattle( m_pobjAttacker.ManualCards );
		}
		Singleton< GuideSystem >.Instance.OnEvent( GuideCondition.ClickButtonAutoBattle );
	}

	// ActiveManual
	public void ActiveManual( bool active )
	{
		// Only valid in manual mode; it swaps the manual button's sprite between its two states.
		if( !m_bManual )
		{
			DebugLog.LogError( "Active manual in auto mode" );
			return;
		}

		UISprite pSprite = m_pobjManualButton.tweenTarget.GetComponent<UISprite>();
		if( active )
		{
			pSprite.spriteName = "round_kaishigongji";
		}
		else
		{
			pSprite.spriteName = "round_huihejieshu";
		}
	}

	#region Effect
	#endregion

	#region Player Control
    public void OnPlayerFinish()
    {
        m_n32Step++;
        // A finished battle opens the result box; otherwise the screen waits for the next step and
        // re-enables the manual button.
        if (IsBattleFinished)
        {
            ShowResult();
        }
        else
        {
            m_bWaitingManual = true;
            UISprite pSprite = m_pobjManualButton.tweenTarget.GetComponent<UISprite>();
            pSprite.spriteName = "round_huihejieshu";
            m_pobjManualButton.isEnabled = true;
        }
    }
	#endregion
	#endregion

	#region Flow
	public void ShowResult()
	{
		UISystem.Instance.CreateMessageBox( "CommonWindows/Battle_Result_MsgBox", ( GameObject layer ) => {
			Battle_Result_MsgBox resultBox = layer.GetComponent<Battle_Result_MsgBox>();
			resultBox.Init( IsAttackerWin );

			// Stage rewards are summed from three optional lists of strings: for entries such as
			// "Coins_120" and "Exp_30" the prefix is removed and the rest parsed, adding 120 coins
			// and 30 exp; other entries are ignored.
			if( m_eType == Type.Stage || m_eType == Type.StageCounter )
			{
				int coins = 0;
				int exps = 0;
				if( m_pobjResult.Contains( "Bonus" ) && null != m_pobjResult[ "Bonus" ] && m_pobjResult[ "Bonus" ].Count > 0 )	// 有可能没这个
				{
					for( int i = 0;i < m_pobjResult[ "Bonus" ].Count;++i )
					{
						string award = m_pobjResult[ "Bonus" ][ i ].ToString();
						if( award.StartsWith( "Coins" ) )
						{
							coins += int.Parse( award.Replace( "Coins_", string.Empty ) );
						}
						else if( award.StartsWith( "Exp" ) )
						{
							exps += int.Parse( award.Replace( "Exp_", string.Empty ) );
						}
					}
				}
				if( m_pobjResult.Contains( "FirstBonusWin" ) && m_pobjResult[ "FirstBonusWin" ].Count > 0 )	// 有可能没这个
				{
					for( int i = 0;i < m_pobjResult[ "FirstBonusWin" ].Count;++i )
					{
						string award = m_pobjResult[ "FirstBonusWin" ][ i ].ToString();
						if( award.StartsWith( "Coins" ) )
						{
							coins += int.Parse( award.Replace( "Coins_", string.Empty ) );
						}
						else if( award.StartsWith( "Exp" ) )
						{
							exps += int.Parse( award.Replace( "Exp_", string.Empty ) );
						}
					}
				}
				if( m_pobjResult.Contains( "addBonus" ) && m_pobjResult[ "addBonus" ].Count > 0 )	// 有可能没这个
				{
					for( int i = 0;i < m_pobjResult[ "addBonus" ].Count;++i )
					{
						string award = m_pobjResult[ "addBonus" ][ i ].ToString();
						if( award.StartsWith( "Coins" ) )
						{
							coins += int.Parse( award.Replace( "Coins_", string.Empty ) );
						}
						else if( award.StartsWith( "Exp" ) )
						{
							exps += int.Parse( award.Replace( "Exp_", string.Empty ) );
						}
					}
				}
				resultBox.SetCoins( coins );
				resultBox.SetExp( exps );

				// Hint
				MapDataBase.StageData stage = Singleton< MapDataBase >.Instance.GetStageData( m_strCurrentStageID );
				// The hint targets the next star: star 1 with no saved stage, otherwise the saved
				// Star + 1, read from level index updateStar - 1; Star 2 on a stage with
				// LevelCount 3 gives updateStar 3 and level 2.
				UserStage userStage = UserData.Instance.Stages.GetStage( m_strCurrentStageID );
                int updateStar = 0;
                if (userStage == null)
                {
                    updateStar = 1;
                }
                else
                {
                    updateStar = userStage.Star + 1;
                }
				// && binds tighter than ||, so a saved stage with a counter, or a next star beyond
				// LevelCount, shows hint "0" instead of a level text.
				if( userStage != null && userStage.hasCounter || updateStar > stage.LevelCount )
				{
					resultBox.SetHint( "0" );
				}
				else if( IsAttackerWin )
				{
					// A win shows the level's achievement text, marked as met when ExtData's
					// StarUp equals 1.
					resultBox.SetCondition( stage.GetLevel( updateStar - 1 ).AchievementText,
	                         int.Parse( m_pobjResult[ "StarUp" ].ToString() ) == 1 );
				}
				else
				{
					resultBox.SetHint( stage.GetLevel( updateStar - 1 ).Hint );
				}
			}
			else if( m_eType == Type.Maze )
			{
				// Maze, RankBattle, Boss and Thief read coins and exp from ExtData.Award.
				resultBox.SetCoins( int.Parse( m_pobjResult[ "Award" ][ "Coins" ].ToString() ) );
				resultBox.SetExp( int.Parse( m_pobjResult[ "Award" ][ "Exp" ].ToString() ) );
				resultBox.SetHint( "0" );
			}
			else if( m_eType == Type.FreeBattle || m_eType == Type.StageRecord )
			{
				// Free battles and recorded replays show zero rewards.
				resultBox.SetCoins( 0 );
				resultBox.SetExp( 0 );
				resultBox.SetHint( "0" );
			}
            else if (m_eType == Type.RankBattle)
            {
                resultBox.SetCoins(int.Parse(m_pobjResult["Award"]["Coins"].ToString()));
                resultBox.SetExp(int.Parse(m_pobjResult["Award"]["Exp"].ToString()));
                resultBox.SetHint("0");
            }
            else if (m_eType == Type.Boss || m_eType == Type.Thief )
			{
				// Boss shows Honor from the same Award object instead of a hint.
				resultBox.SetCoins( int.Parse( m_pobjResult[ "Award" ][ "Coins" ].ToString() ) );
				resultBox.SetExp( int.Parse( m_pobjResult[ "Award" ][ "Exp" ].ToString() ) );
				if( m_eType == Type.Boss )
                {
									resultBox.SetHornor( int.Parse( m_pobjResult[ "Award" ][ "Honor" ].ToString() ) );
				}
				else
					resultBox.SetHint( "0" );
			}
			else
			{
				resultBox.SetHint( "0" );
			}

			// Callback
			resultBox.SetCallback( OnMessageBoxCallback );
		} );
	}

	public void OnClose()
	{
		// Restores the main music, leaves the screen and clears InBattle before reporting; since
		// IsAttackerWin reads the last status, a close before any reply reports a loss.
		ResourceSystem.Load( "Sound/bgm_main", ( UnityEngine.Object asset ) => {
			AudioSystem.PlayBGM( asset as AudioClip );
		} );
		UISystem.Instance.Backward( gameObject );
        UserData.Instance.InBattle = false;
		GameClient.Instance.GC();
		if( null != m_pfuncCallback )
		{
			m_pfuncCallback( IsAttackerWin, m_pobjResult );
		}
	}
	
	/// <summary>
	/// Only results 0 and 1 close the screen; other values leave it open.
	/// </summary>
	void OnMessageBoxCallback( int ret )
	{
		if( ret == 0 || ret == 1 )
		{
			OnClose();
		}
	}
	#endregion
}
