using LitJson;
using UnityEngine;

/// <summary>
/// Plays one action of the battle record on the fighters: a card drawn to wait in the hand, its
/// countdown, its entry on the battlefield, a strike on a card or on the other player (the damage
/// floats over what it hit), a card's death. Then it tells the record player it is done. A card's
/// UUID starts with "atk_" on the attacker's side and "def_" on the defender's; a strike's Target
/// is a card's UUID, or "atk" or "def" for the player.
/// </summary>
public class Action : MonoBehaviour
{
	public enum OpCode
	{
		Op_CardWaiting = 1010,
		Op_CardCountdown = 1020,
		Op_CardFight = 1030,
		Op_CardAttack = 1040,
		Op_CardDie = 1050,
	}

	/// <summary>Seconds an action without an effect takes.</summary>
	public float m_fActionTime = 0.2f;

	private OpCode m_eOP;

	public OpCode OP
	{
		get { return m_eOP; }
	}

	public void Begin(JsonData action)
	{
		m_eOP = (OpCode)int.Parse(action["Opp"].ToString());
		string uuid = action["UUID"].ToString();
		switch (m_eOP)
		{
			case OpCode.Op_CardWaiting:
			case OpCode.Op_CardCountdown:
				FighterOf(uuid).Wait(uuid, int.Parse(action["Wait"].ToString()));
				break;
			case OpCode.Op_CardFight:
				FighterOf(uuid).Fight(uuid);
				break;
			case OpCode.Op_CardDie:
				FighterOf(uuid).Die(uuid);
				break;
			case OpCode.Op_CardAttack:
				string target = action["Target"].ToString();
				int value = int.Parse(action["Value"].ToString());
				GameObject hit = FighterOf(target).Hurt(target, value);
				Effect.Create("fx_float_number", delegate(Effect effect)
				{
					if (effect == null)
					{
						Finish();
						return;
					}
					effect.transform.parent = hit.transform;
					effect.transform.localPosition = Vector3.zero;
					effect.SendMessage("SetNumber", -value);
					effect.SetCallback(Finish);
				});
				return;
		}
		Invoke("Finish", m_fActionTime);
	}

	private Fighter FighterOf(string uuid)
	{
		BattleGround battle = GetComponent<BattleGround>();
		return uuid.StartsWith("atk") ? battle.m_pobjAttacker : battle.m_pobjDefender;
	}

	private void Finish()
	{
		GetComponent<BattleRecordPlayer>().OnActionFinish();
	}
}
