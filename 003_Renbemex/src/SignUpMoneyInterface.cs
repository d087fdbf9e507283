using UnityEngine;

/// <summary>
/// The fee popup of a territory sign-up: the legion offers the coins typed
/// (legionattack.php?do=baoming). On success the map is loaded again; a refusal shows the
/// server's reason.
/// </summary>
public class SignUpMoneyInterface : MonoBehaviour
{
	public UILabel m_labelTime;
	public UIInput m_inputCoins;

	private string m_strMapId;

	public void Init(string mapId, string time)
	{
		m_strMapId = mapId;
		m_labelTime.text = time;
	}

	void OnClickCancel()
	{
		Destroy(gameObject);
	}

	void OnClickSure()
	{
		WWWForm form = new WWWForm();
		form.AddField("Id", m_strMapId);
		form.AddField("Coins", m_inputCoins.text);
		HttpClient.Instance.Request("legionattack.php?do=baoming", form, OnAckSignUp);
		UISystem.Instance.ShowLoading(null);
	}

	void OnAckSignUp(Response res)
	{
		UISystem.Instance.OnLoadOK(null);
		if (res.NetError || !res.Success)
		{
			string message = res.ErrorMessage;
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
				layer.GetComponent<Alpha_MsgBox>().Init(message, "dialog_sclose");
			});
			return;
		}
		NGUITools.FindInParents<LegionsBattle>(gameObject).OnRefresh();
		Destroy(gameObject);
	}
}
