using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets the tournament's card group from the dealt hand: a tap on a card's choose button puts it
/// in the group or takes it out (as many as the group has slots), the save keeps the group on the
/// server and closes the screen.
/// </summary>
public class SetCardInterface : MonoBehaviour
{
	public GameObject m_objCard;
	public UIGrid m_UIGrid;
	public CardGroupReadOnly m_CardGroup;

	string[] m_strCards;
	string m_strType;
	Callback m_pfunSaved;
	List<int> m_listChosen = new List<int>();

	/// <summary>
	/// cards: the hand, ids joined by '_'. type: the edition, null for the one the screens show.
	/// saved: called once the server kept the group, or null.
	/// </summary>
	public void Init(string cards, string type, Callback saved)
	{
		m_strCards = cards.Split('_');
		m_strType = type ?? Singleton<TournamentLogicData>.Instance.type;
		m_pfunSaved = saved;
		for (int i = 0; i < m_strCards.Length; ++i)
		{
			GameObject item = (GameObject)Instantiate(m_objCard);
			item.name = i.ToString("000");
			item.transform.parent = m_UIGrid.transform;
			item.transform.localScale = Vector3.one;
			item.GetComponent<StoreCard>().SetCardID(m_strCards[i]);
		}
		m_UIGrid.Reposition();
	}

	void OnClickCard(GameObject button)
	{
		Transform item = button.transform.parent;
		int index = int.Parse(item.name);
		if (m_listChosen.Contains(index))
		{
			m_listChosen.Remove(index);
		}
		else if (m_listChosen.Count < m_CardGroup.m_objCards.Length)
		{
			m_listChosen.Add(index);
		}
		item.Find("Chosen").gameObject.SetActive(m_listChosen.Contains(index));
		m_CardGroup.cleanEquipCards();
		m_CardGroup.setMaxEquipNum(m_CardGroup.m_objCards.Length);
		foreach (int i in m_listChosen)
		{
			m_CardGroup.EquipCard(m_strCards[i], "10");
		}
	}

	void OnClickSave()
	{
		List<string> cards = new List<string>();
		foreach (int i in m_listChosen)
		{
			cards.Add(m_strCards[i]);
		}
		WWWForm form = new WWWForm();
		form.AddField("type", m_strType);
		form.AddField("Cards", string.Join("_", cards.ToArray()));
		HttpClient.Instance.Request("melee.php?do=SetCardGroup", form, OnAckSave);
		UISystem.Instance.ShowLoading(gameObject);
	}

	void OnAckSave(Response res)
	{
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)
		{
			return;
		}
		UISystem.Instance.Backward(gameObject);
		if (m_pfunSaved != null)
		{
			m_pfunSaved();
		}
	}
}
