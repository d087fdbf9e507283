using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolling row of the player's card or rune tiles (UICardElement, UIRuneElement), which are
/// its children. The owner's OnMsgType (0 cards, else runes) says which tile addCardElement makes;
/// Init hands the tiles the owner's pick and details callbacks. The tile a player taps comes to
/// the centre (SelectCardObj), and onFinished tells the owner.
/// </summary>
public class CardLoop : MonoBehaviour
{
	/// <summary>The loop's handle for the guide, as the other screens' wrappers are.</summary>
	public class CardLoopIWrapper : IUIWrapper
	{
		private bool m_bPaused = false;

		public void Pause()
		{
			m_bPaused = true;
		}

		public void Resume()
		{
			m_bPaused = false;
		}

		public bool IsPaused()
		{
			return m_bPaused;
		}

		public void Control(string param)
		{
		}
	}

	/// <summary>What a tile sends up when its pick changes.</summary>
	public class EquipStruct
	{
		public string id;
		public bool equip;
	}

	public delegate void OnFinished();

	/// <summary>The tile templates; the tiles made from them are switched on.</summary>
	public GameObject m_objCardElement;
	public GameObject m_objRuneElement;

	/// <summary>The distance between two tiles of each kind.</summary>
	public float m_fCardWidth = 170f;
	public float m_fRuneWidth = 130f;

	public CardLoopIWrapper m_CardLoopIWrapper = new CardLoopIWrapper();

	public OnFinished onFinished;

	private bool m_bRunes = false;
	private UICardElement.OnGUIClickCardEquip m_pfunEquip;
	private UICardElement.OnGUISeeDetails m_pfunSeeDetails;
	private List<GameObject> m_listElements = new List<GameObject>();
	private GameObject m_objSelect;

	/// <summary>The tile at the centre, null when the loop is empty.</summary>
	public GameObject SelectCardObj
	{
		get { return m_objSelect; }
	}

	public void Init(UICardElement.OnGUIClickCardEquip equip, UICardElement.OnGUISeeDetails seeDetails)
	{
		m_pfunEquip = equip;
		m_pfunSeeDetails = seeDetails;
	}

	/// <summary>Adds a tile of the owner's card or rune at the end of the row.</summary>
	public void addCardElement(string id, int level, bool isSelect)
	{
		GameObject element = Instantiate(m_bRunes ? m_objRuneElement : m_objCardElement) as GameObject;
		element.name = id;
		element.transform.parent = transform;
		element.transform.localScale = Vector3.one;
		element.SetActive(true);
		if (m_bRunes)
		{
			UIRuneElement rune = element.GetComponent<UIRuneElement>();
			rune.m_OnGUIClickRuneEquip = m_pfunEquip == null ? null : new UIRuneElement.OnGUIClickRuneEquip(m_pfunEquip);
			rune.m_OnGUISeeDetails = m_pfunSeeDetails == null ? null : new UIRuneElement.OnGUISeeDetails(m_pfunSeeDetails);
			rune.setRune(id, level, isSelect);
		}
		else
		{
			UICardElement card = element.GetComponent<UICardElement>();
			card.m_OnGUIClickCardEquip = m_pfunEquip;
			card.m_OnGUISeeDetails = m_pfunSeeDetails;
			card.setCard(id, level, isSelect);
		}
		m_listElements.Add(element);
	}

	/// <summary>Lays the tiles out a card's or a rune's width apart and centres the first.</summary>
	public void Recenter(bool bCards)
	{
		float width = bCards ? m_fCardWidth : m_fRuneWidth;
		for (int i = 0; i < m_listElements.Count; i++)
		{
			m_listElements[i].transform.localPosition = new Vector3(width * i, 0f, 0f);
		}
		Center(m_listElements.Count > 0 ? m_listElements[0] : null);
	}

	public void Clear()
	{
		foreach (GameObject element in m_listElements)
		{
			Destroy(element);
		}
		m_listElements.Clear();
		m_objSelect = null;
	}

	private void Center(GameObject element)
	{
		m_objSelect = element;
		transform.localPosition = element == null ? Vector3.zero : -element.transform.localPosition;
		if (onFinished != null)
		{
			onFinished();
		}
	}

	private void OnMsgType(int type)
	{
		m_bRunes = type != 0;
	}

	private void OnClickCard(Transform element)
	{
		if (m_listElements.Contains(element.gameObject))
		{
			Center(element.gameObject);
		}
	}

	/// <summary>The owner already heard the pick through the callback Init gave the tile.</summary>
	private void OnEquipElement(EquipStruct equip)
	{
	}
}
