using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// One side of the battle screen, from the player data of the battle's first reply: the name,
/// level, head and life of the player, the cards left in the deck, those waiting in the hand and
/// those on the battlefield, as the record's actions move them. A card's object is named after its
/// UUID. While the battle waits for a manual step, the attacker's player taps the ready cards of
/// the hand (wait 0) to choose those that enter the battlefield; ManualCards names them.
/// </summary>
public class Fighter : MonoBehaviour
{
	public BattleGround m_pobjBattleGround;
	public UILabel m_pobjName;
	public UILabel m_pobjLevel;
	public UILabel m_pobjHP;
	public UILabel m_pobjDeck;
	public UITexture m_pobjHead;
	public UIGrid m_pobjHand;
	public UIGrid m_pobjField;
	/// <summary>A card: labels Name, Attack, HP and Wait, and the mark Selected.</summary>
	public GameObject m_pobjCardPrefab;

	private int m_n32HP;
	private int m_n32HPMax;
	private int m_n32Deck;
	private Dictionary<string, JsonData> m_dictCards = new Dictionary<string, JsonData>();
	private Dictionary<string, GameObject> m_dictViews = new Dictionary<string, GameObject>();
	private Dictionary<string, int> m_dictWait = new Dictionary<string, int>();
	private Dictionary<string, int> m_dictHP = new Dictionary<string, int>();
	private List<string> m_listSelected = new List<string>();
	private ResourceSystem.Loader m_pobjLoader;

	/// <summary>The UUIDs of the chosen cards, comma separated.</summary>
	public string ManualCards
	{
		get { return string.Join(",", m_listSelected.ToArray()); }
	}

	public void Init(JsonData player)
	{
		m_pobjName.text = player["NickName"].ToString();
		m_pobjLevel.text = "LV." + player["Level"].ToString();
		m_n32HP = m_n32HPMax = int.Parse(player["HP"].ToString());
		JsonData cards = player["Cards"];
		m_n32Deck = cards.Count;
		for (int i = 0; i < cards.Count; i++)
		{
			m_dictCards[cards[i]["UUID"].ToString()] = cards[i];
		}
		ShowLife();
		ResourceSystem.Load(Common.GetCardHeadPath(player["Avatar"].ToString(), player["Sex"].ToString()), ref m_pobjLoader, delegate(Object asset)
		{
			m_pobjHead.mainTexture = asset as Texture;
		});
	}

	/// <summary>A card drawn into the hand, or counting down there.</summary>
	public void Wait(string uuid, int wait)
	{
		if (!m_dictViews.ContainsKey(uuid))
		{
			JsonData card = m_dictCards[uuid];
			GameObject view = Instantiate(m_pobjCardPrefab) as GameObject;
			view.name = uuid;
			view.transform.parent = m_pobjHand.transform;
			view.transform.localScale = Vector3.one;
			CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(card["CardId"].ToString());
			Label(view, "Name").text = info == null ? card["CardId"].ToString() : info.CardName;
			Label(view, "Attack").text = card["Attack"].ToString();
			m_dictViews[uuid] = view;
			SetHP(uuid, int.Parse(card["HP"].ToString()));
			m_n32Deck--;
			ShowLife();
		}
		m_dictWait[uuid] = wait;
		Label(m_dictViews[uuid], "Wait").text = wait.ToString();
		m_pobjHand.Reposition();
	}

	/// <summary>The card leaves the hand for the battlefield.</summary>
	public void Fight(string uuid)
	{
		GameObject view = m_dictViews[uuid];
		m_dictWait.Remove(uuid);
		Select(uuid, false);
		Label(view, "Wait").gameObject.SetActive(false);
		view.transform.parent = m_pobjField.transform;
		m_pobjHand.Reposition();
		m_pobjField.Reposition();
	}

	/// <summary>A card (by UUID) or the player (by the side, "atk" or "def") loses life; what was hit is returned.</summary>
	public GameObject Hurt(string target, int value)
	{
		if (m_dictViews.ContainsKey(target))
		{
			SetHP(target, m_dictHP[target] - value);
			return m_dictViews[target];
		}
		m_n32HP = Mathf.Max(0, m_n32HP - value);
		ShowLife();
		return m_pobjHP.gameObject;
	}

	public void Die(string uuid)
	{
		GameObject view = m_dictViews[uuid];
		m_dictViews.Remove(uuid);
		view.transform.parent = null;
		Destroy(view);
		m_pobjField.Reposition();
	}

	private void OnClickCard(GameObject card)
	{
		int wait;
		if (this != m_pobjBattleGround.m_pobjAttacker || !m_pobjBattleGround.IsWaitingManualControl
			|| !m_dictWait.TryGetValue(card.name, out wait) || wait > 0)
		{
			return;
		}
		Select(card.name, !m_listSelected.Contains(card.name));
		m_pobjBattleGround.ActiveManual(m_listSelected.Count > 0);
	}

	private void Select(string uuid, bool bSelected)
	{
		m_listSelected.Remove(uuid);
		if (bSelected)
		{
			m_listSelected.Add(uuid);
		}
		m_dictViews[uuid].transform.Find("Selected").gameObject.SetActive(bSelected);
	}

	private void SetHP(string uuid, int hp)
	{
		m_dictHP[uuid] = Mathf.Max(0, hp);
		Label(m_dictViews[uuid], "HP").text = m_dictHP[uuid].ToString();
	}

	private void ShowLife()
	{
		m_pobjHP.text = m_n32HP + "/" + m_n32HPMax;
		m_pobjDeck.text = m_n32Deck.ToString();
	}

	private static UILabel Label(GameObject card, string name)
	{
		return card.transform.Find(name).GetComponent<UILabel>();
	}

	private void OnApplicationPause(bool pause)
	{
		if (!pause && m_pobjLoader != null)
		{
			m_pobjLoader.Reload();
		}
	}
}
