using UnityEngine;

/// <summary>
/// The cards a player set for a tournament edition: the player's own (after signing up) or an
/// opponent's from the games. Another player's name is shown over the cards.
/// </summary>
public class TournamentCardGroupInterface : MonoBehaviour
{
	public CardGroupReadOnly m_CardGroup;
	public UILabel m_labelName;

	public void Init(string uid, string type, bool otherPlayer)
	{
		m_labelName.gameObject.SetActive(otherPlayer);
		WWWForm form = new WWWForm();
		form.AddField("type", type);
		form.AddField("Uid", uid);
		HttpClient.Instance.Request("melee.php?do=GetCardGroup", form, OnAckCardGroup);
		UISystem.Instance.ShowLoading(gameObject);
	}

	/// <summary>Every slot of the group is open; the cards (ids joined by '_') fill them in order, at the tournament's level 10.</summary>
	void OnAckCardGroup(Response res)
	{
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)
		{
			UISystem.Instance.Backward(gameObject);
			return;
		}
		m_labelName.text = res.Data["NickName"].ToString();
		m_CardGroup.setMaxEquipNum(m_CardGroup.m_objCards.Length);
		foreach (string id in res.Data["Cards"].ToString().Split(new char[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries))
		{
			m_CardGroup.EquipCard(id, "10");
		}
	}

	void OnBackButton()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
