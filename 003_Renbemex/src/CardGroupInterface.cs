using System.Linq;
using UnityEngine;

/// <summary>
/// The deck screen (layer CardGroup/CardGroup). m_objMain shows the player's deck (the default
/// one) in its slots, those the player's level opens, with the player's stats; m_objGroupSet edits
/// it: its card and rune slots against a loop of the player's cards or runes, a tile's tap putting
/// it in or taking it out. The edited deck is saved with card.php?do=SetCardGroup.
/// </summary>
public class CardGroupInterface : MonoBehaviour
{
	public GameObject m_objMain;
	public UICardMain m_UICardMain;
	public UICardUserInfo m_UICardUserInfo;

	public GameObject m_objGroupSet;
	public UICardPlaceMain m_UICardPlaceMain;
	public UIRunePlaceMain m_UIRunePlaceMain;
	public CardLoop m_CardLoop;
	/// <summary>The button that shows the details of the tile at the loop's centre.</summary>
	public GameObject m_objCardSeeDetails;

	private bool m_bShowRunes = false;

	/// <summary>The deck the screen shows, null while the player has none.</summary>
	private UserCardGroup Group
	{
		get { return UserData.Instance.CardGroup.GetUserCardGroup(UserData.Instance.Info.DefaultGroup); }
	}

	/// <summary>The player's info, cards, runes and decks are asked for anew, one after the other.</summary>
	void OnLoad(UISystem.LoadOperation op)
	{
		op.bInLoading = true;
		m_CardLoop.onFinished = OnLoopFinished;
		UserData.Instance.RequestUserInfo();
	}

	void OnGetUserInfo(Response ret)
	{
		if (!Failed(ret))
		{
			UserData.Instance.RequestUserCards();
		}
	}

	void OnGetUserCards(Response ret)
	{
		if (!Failed(ret))
		{
			UserData.Instance.RequestUserRunes();
		}
	}

	void OnGetUserRunes(Response ret)
	{
		if (!Failed(ret))
		{
			UserData.Instance.RequestUserCardGroup();
		}
	}

	void OnGetUserCardGroup(Response ret)
	{
		if (!Failed(ret))
		{
			UISystem.Instance.OnLoadOK(gameObject);
			ShowMain();
		}
	}

	/// <summary>Without the player's data the screen closes.</summary>
	private bool Failed(Response ret)
	{
		if (ret.Success)
		{
			return false;
		}
		UISystem.Instance.OnLoadOK(gameObject);
		UISystem.Instance.Backward(gameObject);
		return true;
	}

	private void ShowMain()
	{
		m_objGroupSet.SetActive(false);
		m_objMain.SetActive(true);
		int level = UserData.Instance.Info.Level;
		m_UICardMain.cleanEquipCards();
		m_UICardMain.setMaxEquipNum(UserInfo.CardSlotThatLevel(level), UserInfo.NextCardSlotLevel(level));
		if (Group != null)
		{
			foreach (string id in Group.Cards.GetUserCardIDs())
			{
				m_UICardMain.EquipCard(id);
			}
		}
		m_UICardUserInfo.updateUserInfo();
		m_UICardUserInfo.updateAck();
	}

	void OnGUIShowGroupSet()
	{
		m_objMain.SetActive(false);
		m_objGroupSet.SetActive(true);
		int level = UserData.Instance.Info.Level;
		m_UICardPlaceMain.Init();
		m_UICardPlaceMain.setMaxEquipNum(UserInfo.CardSlotThatLevel(level), UserInfo.NextCardSlotLevel(level));
		m_UIRunePlaceMain.Init();
		m_UIRunePlaceMain.clean();
		m_UIRunePlaceMain.setMaxEquipNum(m_UIRunePlaceMain.m_UIRunePlaceElements.Length);
		if (Group != null)
		{
			foreach (string id in Group.Cards.GetUserCardIDs())
			{
				m_UICardPlaceMain.EquipCard(id);
			}
			foreach (string id in Group.Runes.GetUserRuneIDs())
			{
				m_UIRunePlaceMain.EquipRune(id);
			}
		}
		ShowList(false);
	}

	void OnGUIShowCards()
	{
		ShowList(false);
	}

	void OnGUIShowRunes()
	{
		ShowList(true);
	}

	/// <summary>Fills the loop with the player's cards or runes, those in the deck marked.</summary>
	private void ShowList(bool bRunes)
	{
		m_bShowRunes = bRunes;
		BroadcastMessage("OnMsgType", bRunes ? 1 : 0, SendMessageOptions.DontRequireReceiver);
		m_CardLoop.Clear();
		m_CardLoop.Init(OnSelectElement, OnGUISeeDetails);
		if (bRunes)
		{
			foreach (string id in UserData.Instance.Runes.GetUserRuneIDs())
			{
				m_CardLoop.addCardElement(id, UserData.Instance.Runes.GetUserRuneInfo(id).Level, m_UIRunePlaceMain.FindRune(id));
			}
		}
		else
		{
			foreach (string id in UserData.Instance.Cards.GetUserCardIDs())
			{
				m_CardLoop.addCardElement(id, UserData.Instance.Cards.GetUserCardInfo(id).Level, m_UICardPlaceMain.FindCard(id));
			}
		}
		m_CardLoop.Recenter(!bRunes);
	}

	/// <summary>A tile's tap: it goes into the deck's first free slot, or out of the deck; false leaves the tile as it was.</summary>
	private bool OnSelectElement(string id, bool isEquip)
	{
		if (m_bShowRunes)
		{
			return isEquip ? !m_UIRunePlaceMain.FindRune(id) && m_UIRunePlaceMain.EquipRune(id)
				: m_UIRunePlaceMain.FindRune(id) && m_UIRunePlaceMain.UnEquipRune(id);
		}
		return isEquip ? !m_UICardPlaceMain.FindCard(id) && m_UICardPlaceMain.EquipCard(id)
			: m_UICardPlaceMain.FindCard(id) && m_UICardPlaceMain.UnEquipCard(id);
	}

	/// <summary>A slot's details asked to take the card out.</summary>
	void OnGUIUnEquipCard(string id)
	{
		if (m_UICardPlaceMain.FindCard(id) && m_UICardPlaceMain.UnEquipCard(id))
		{
			BroadcastMessage("OnGUIDownCardEquip", id, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnGUIUnEquipRune(string id)
	{
		if (m_UIRunePlaceMain.FindRune(id) && m_UIRunePlaceMain.UnEquipRune(id))
		{
			BroadcastMessage("OnGUIDownRuneEquip", id, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnGUISeeDetails(bool bShow)
	{
		m_objCardSeeDetails.SetActive(bShow);
	}

	private void OnLoopFinished()
	{
		OnGUISeeDetails(m_CardLoop.SelectCardObj != null);
	}

	void OnGUIClickDefDetails()
	{
		if (m_CardLoop.SelectCardObj == null)
		{
			return;
		}
		if (m_bShowRunes)
		{
			TiptopCardDetails.CreateRuneID(m_CardLoop.SelectCardObj.GetComponent<UIRuneElement>().ID);
		}
		else
		{
			TiptopCardDetails.CreateCardID(m_CardLoop.SelectCardObj.GetComponent<UICardElement>().ID);
		}
	}

	/// <summary>Sends the deck's cards and runes, in slot order and '_' joined; the server may refuse it.</summary>
	void OnGUISave()
	{
		WWWForm form = new WWWForm();
		form.AddField("GroupId", UserData.Instance.Info.DefaultGroup);
		form.AddField("Cards", Join(m_UICardPlaceMain.GetEquipCards()));
		form.AddField("Runes", Join(m_UIRunePlaceMain.GetEquipRunes()));
		UISystem.Instance.ShowLoading(gameObject);
		HttpClient.Instance.Request("card.php?do=SetCardGroup", form, OnSetCardGroup);
	}

	private static string Join(string[] ids)
	{
		return ids == null ? string.Empty : string.Join("_", ids.Where(id => !string.IsNullOrEmpty(id)).ToArray());
	}

	/// <summary>A saved deck is asked for anew and shown; a refusal is told and the editing stays.</summary>
	private void OnSetCardGroup(Response ret)
	{
		if (ret.Success)
		{
			UserData.Instance.RequestUserCardGroup();
			return;
		}
		UISystem.Instance.OnLoadOK(gameObject);
		string message = ret.ErrorMessage;
		UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
		{
			layer.GetComponent<Alpha_MsgBox>().Init(message, "dialog_sclose");
		});
	}

	/// <summary>Back from editing (unsaved changes are dropped) to the deck; back from the deck to the screen below.</summary>
	void OnGUIBack()
	{
		if (m_objGroupSet.activeSelf)
		{
			ShowMain();
		}
		else
		{
			UISystem.Instance.Backward(gameObject);
		}
	}
}
