/*
 * Plays a battle record: a list of rounds, each with an "Opps" list of actions, one action at a
 * time through an Action component. Update advances only when m_bActionFinish is set, moving to
 * the next action in the round or to the next round, and when no rounds remain it calls Finish,
 * which clears the queue and calls BattleGround.OnPlayerFinish. Play starts a new queue or appends
 * rounds to the one still playing, and OnActionFinish sets the flag again. When the acting side
 * changes between rounds, the sun and moon icons swing over m_fRoundSwitchTime seconds before that
 * round's first action starts.
 */
using UnityEngine;
using System;
using LitJson;

public class BattleRecordPlayer : MonoBehaviour
{
	public float m_fRoundSwitchTime = 0.3f;
	/// <summary>
	/// True when nothing is queued; Update does nothing then.
	/// </summary>
	protected bool m_bFinished = true;

	// Component
	public UILabel m_pobjLabelRound;
	public UISprite m_pobjSpriteSun;
	public UISprite m_pobjSpriteMoon;

	// Play
	protected JsonData m_pobjRounds;
	protected JsonData m_pobjActions;
	protected int m_n32PlayRound;
	protected int m_n32PlayAction;
	protected bool m_bPaused;
	protected BattleGround m_pobjBattleGround;
	protected Action m_pobjAction;
	/// <summary>
	/// Set when the next step may be taken; Update consumes it.
	/// </summary>
	private bool m_bActionFinish;
	/// <summary>
	/// True while the sun/moon swap animates; actions wait until it ends.
	/// </summary>
	private bool m_bRoundStepping;
    private bool m_bFirstCardWait;

	public bool IsPaused
	{
		get { return m_bPaused; }
	}

	public int currRound
	{
		get { return int.Parse( m_pobjRounds[ m_n32PlayRound ][ "Round" ].ToString() ); }
	}

	/// <summary>
	/// Side of the last round shown; it starts as the attacker, so a first round by the defender
	/// triggers the swap animation.
	/// </summary>
	private bool m_bAttackerRound = true;
	public bool IsAttackerRound
	{
		get { return ( bool )m_pobjRounds[ m_n32PlayRound ][ "isAttack" ]; }
	}

	#region Wrapper
	private float m_fRoundStartTime;
	private float m_fRadius;
	private Controller m_pobjController;
	public Controller Wrapper
	{
		get
		{
			if( m_pobjController == null )
			{
				m_pobjController = new Controller( this );
			}
			return m_pobjController;
		}
	}

    public class Controller : IUIWrapper
    {
        private BattleRecordPlayer m_pobjParent;
        /// <summary>
        /// Counts nested pauses: the player resumes only once every Pause has a matching Resume,
        /// and the count is never left below 0.
        /// </summary>
        private int m_n32PauseCount;

        public Controller(BattleRecordPlayer parent)
        {
            m_pobjParent = parent;
        }

        public void Pause()
        {
            m_n32PauseCount++;
            m_pobjParent.Pause();
        }

        public void Resume()
        {
            m_n32PauseCount--;
            if (m_n32PauseCount <= 0)
            {
                m_n32PauseCount = 0;
                m_pobjParent.Resume();
            }
        }

        public bool IsPaused()
        {
            return m_pobjParent.IsPaused;
        }

        public void Control(string param)
        {
        }
    }
	#endregion

	#region Life Cycle
	void Start()
	{
		m_pobjBattleGround = GetComponent<BattleGround>();
		m_pobjAction = gameObject.GetComponent<Action>();
		if( m_pobjAction == null )
		{
			m_pobjAction = gameObject.AddComponent<Action>();
		}
		m_bActionFinish = false;
		// The sun's starting distance from the origin is the radius both icons swing on.
		m_fRadius = Vector3.Distance( m_pobjSpriteSun.transform.localPosition, Vector3.zero );
	}
	
	void Update()
	{
		if( m_bPaused || m_bFinished )
		{
			return;
		}

		// StepRound returns true without playing anything, so a round's first action starts on a
		// later frame once the flag is set again.
		if( m_bActionFinish )
		{
			m_bActionFinish = false;
			if( StepAction() )
			{
				PlayAction();
			}
			else if( !StepRound() )
			{
				Finish();
				return;
			}
		}

		if( m_bRoundStepping )
		{
			m_fRoundStartTime += Time.deltaTime;
			float rate = 0f;
			if( m_fRoundStartTime >= m_fRoundSwitchTime )
			{
				m_bActionFinish = true;
				rate = 1f;
				m_bRoundStepping = false;
			}
			else
			{
				// rate runs from 0 to 1 over m_fRoundSwitchTime; with 0.3 s, 0.15 s in gives 0.5.
				rate = m_fRoundStartTime / m_fRoundSwitchTime;
			}
			SampleIconPosition( rate );
		}
	}

	void OnDestroy()
	{
		Pause();
	}
	#endregion

	#region Play Control
	public void Play( JsonData record )
	{
		// A non-null queue means playback is still running, so the new rounds play after the
		// current ones.
		if( m_pobjRounds != null )
		{
			for(int i = 0;i < record.Count;i ++) {
				m_pobjRounds.Add(record[i]);
			}
		}
		else
		{
			m_pobjRounds = record;
			// Round -1 with the flag set makes the next Update's StepAction fail and StepRound
			// move to round 0.
			m_n32PlayRound = -1;
			m_n32PlayAction = 0;
			m_bActionFinish = true;
			m_bFinished = false;
		}
	}

	public void Pause()
	{
		m_bPaused = true;
	}

	public void Resume()
	{
		m_bPaused = false;
	}

	private void Finish()
	{
		// Clearing the rounds makes the next Play start a fresh queue.
		m_pobjRounds = null;
		m_pobjActions = null;
		m_bFinished = true;
		m_pobjBattleGround.OnPlayerFinish();
	}
	#endregion

	#region Step Control
	private bool StepRound()
	{
		if( m_n32PlayRound < 0 )
		{
			m_n32PlayRound = 0;
		}
		else
		{
			m_n32PlayRound ++;
		}
		if( m_n32PlayRound >= m_pobjRounds.Count )
		{
			return false;
		}
		// Change Round
		m_pobjLabelRound.text = m_pobjRounds[ m_n32PlayRound ][ "Round" ].ToString();
		// Change Action
		m_n32PlayAction = -1;
		// The action index of -1 set above makes StepAction's first increment land on action 0 of
		// these Opps; an empty Opps list moves straight on to the next round.
		m_pobjActions = m_pobjRounds[ m_n32PlayRound ][ "Opps" ];
		// Check Sun/Moon Switch
		if( IsAttackerRound != m_bAttackerRound )
		{
			// A side change starts the icon swing, which sets the flag when it ends; otherwise the
			// flag is set now.
			m_bAttackerRound = IsAttackerRound;
			m_bRoundStepping = true;
		}
		else
		{
			m_bActionFinish = true;
		}
		m_fRoundStartTime = 0f;
		
		return true;
	}

	private void OnStepRound()
	{
		m_bActionFinish = true;
	}

	private bool StepAction()
	{
		if( m_n32PlayRound < 0 || m_n32PlayRound >= m_pobjRounds.Count )
		{
			return false;
		}
		m_n32PlayAction ++;
		if( m_n32PlayAction >= m_pobjActions.Count )
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Looks ahead without changing state, crossing into later rounds and skipping empty ones: at
	/// action 2 of a 3-action round it returns action 0 of the next round, or null after the last
	/// round.
	/// </summary>
	private JsonData NextAction()
	{
		int r = m_n32PlayRound;
		if( r < 0 )
		{
			r = 0;
		}
		if( r >= m_pobjRounds.Count )
		{
			return null;
		}
		JsonData actions = m_pobjRounds[ r ][ "Opps" ];
		int i = m_n32PlayAction + 1;
		while( i >= actions.Count )
		{
			r ++;
			if( r >= m_pobjRounds.Count )
			{
				return null;
			}
			i = 0;
			actions = m_pobjRounds[ r ][ "Opps" ];
		}
		return actions[ i ];
	}

	private void PlayAction()
	{
		m_pobjAction.Begin( m_pobjActions[ m_n32PlayAction ] );
	}

	public void OnActionFinish()
	{
		if( m_pobjAction.OP == Action.OpCode.Op_CardWaiting && IsAttackerRound )
		{
			Singleton< GuideSystem >.Instance.OnEvent( GuideCondition.AttackerCardEnterWait, Wrapper );
		}
		JsonData next = NextAction();
		// Raises a guide event when the coming action is a card fight whose UUID starts with
		// "atk_".
		if( next != null && int.Parse( next[ "Opp" ].ToString() ) == ( int )Action.OpCode.Op_CardFight && next[ "UUID" ].ToString().StartsWith( "atk_" ) )
		{
			Singleton< GuideSystem >.Instance.OnEvent( GuideCondition.AttackerCardPrepareFight, Wrapper );
		}
		m_bActionFinish = true;
	}
	#endregion

	#region Action
	#endregion

	#region 动画/转场 
	private void SampleIconPosition( float rate )
	{
		// Both icons turn about the origin from straight down: at rate 0 the rising icon is at
		// (0,-r) and the setting one at (0,r), at 0.5 both are at (r,0), and at 1 they have
		// swapped; in an attacker round the sun sets and the moon rises.
		Vector3 dir = new Vector3( 0f, -1f, 0f );
		Quaternion risingRotation = Quaternion.Euler( 0f, 0f, rate * 180f );
		Quaternion settingRotation = Quaternion.Euler( 0f, 0f, ( 1f - rate ) * 180f );
		Vector3 risingPos = risingRotation * dir * m_fRadius;
		Vector3 settingPos = settingRotation * dir * m_fRadius;
		if( IsAttackerRound )
		{
			m_pobjSpriteSun.transform.localPosition = settingPos;
			m_pobjSpriteMoon.transform.localPosition = risingPos;
		}
		else
		{
			m_pobjSpriteSun.transform.localPosition = risingPos;
			m_pobjSpriteMoon.transform.localPosition = settingPos;
		}
	}
	#endregion
}
