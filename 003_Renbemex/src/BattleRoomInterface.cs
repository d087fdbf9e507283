using UnityEngine;
using LitJson;

/// <summary>
/// The room of a territory battle: the two legions, the members who joined each side and how many
/// watch. Mode "1" joins the side of the player's legion, "2" watches
/// (legionattack.php?do=enter); a refusal shows the server's reason and closes the room. The
/// legion channel's battle message (OnLegionBattlePersonChange, with the territory's id) asks again.
/// </summary>
public class BattleRoomInterface : MonoBehaviour
{
	public UILabel m_labelMapName;
	public UILabel m_labelTime;
	public UILabel m_labelAttackName;
	public UILabel m_labelDefendName;
	public UIGrid m_gridAttack;
	public UIGrid m_gridDefend;
	public GameObject m_objMemberPrefab;
	public StringIDLabel m_labelWatchers;

	private string m_strMapId;
	private string m_strMode;

	void OnLoad(UISystem.LoadOperation op)
	{
		op.bInLoading = true;
	}

	public void Init(string mapId, string mode)
	{
		m_strMapId = mapId;
		m_strMode = mode;
		m_labelMapName.text = Singleton<MapDataBase>.Instance.GetMapData(mapId).Name;
		Enter();
	}

	void Enter()
	{
		WWWForm form = new WWWForm();
		form.AddField("Id", m_strMapId);
		form.AddField("Type", m_strMode);
		HttpClient.Instance.Request("legionattack.php?do=enter", form, OnAckEnter);
	}

	void OnAckEnter(Response res)
	{
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)
		{
			string message = res.ErrorMessage;
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
				layer.GetComponent<Alpha_MsgBox>().Init(message, "dialog_sclose");
			});
			UISystem.Instance.Backward(gameObject);
			return;
		}
		JsonData room = res.Data;
		m_labelTime.text = room["Time"].ToString();
		m_labelAttackName.text = room["AttackLegion"]["Name"].ToString();
		m_labelDefendName.text = room["DefendLegion"]["Name"].ToString();
		m_labelWatchers.Format(new string[] { room["Watchers"].ToString() });
		ShowMembers(m_gridAttack, room["AttackLegion"]["Members"]);
		ShowMembers(m_gridDefend, room["DefendLegion"]["Members"]);
	}

	void ShowMembers(UIGrid grid, JsonData members)
	{
		foreach (Transform child in grid.transform)
		{
			Destroy(child.gameObject);
		}
		for (int i = 0; i < members.Count; i++)
		{
			GameObject obj = Instantiate(m_objMemberPrefab) as GameObject;
			obj.name = i.ToString("000");
			obj.transform.parent = grid.transform;
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<UILabel>().text = members[i].ToString();
		}
		// The old rows go at the end of the frame; the grid lays out the new ones on its next update.
		grid.repositionNow = true;
	}

	void OnLegionBattlePersonChange(string content)
	{
		if (content == m_strMapId)
		{
			Enter();
		}
	}

	void OnClickBack()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
