/*
 * Lets the player buy a new nickname. Init asks the server for the price and shows it in the hint,
 * or goes back if that request fails. OnClickSure trims and checks the typed name, stores it and
 * opens a confirmation whose answer reaches Sure, which sends the change. OnAckChangeName then
 * updates local cash and nickname and closes the window. Init must run after instantiation so the
 * price is known before the player confirms.
 */
using UnityEngine;

public class ChangeNickNameInterface : MonoBehaviour {

    public UIInput m_input = null;
    public int m_n32H = 0;
    /// <summary>
    /// Resting position captured in Start; Update switches between it and a raised y while the
    /// input has focus.
    /// </summary>
    private Vector3 m_V3Old = new Vector3();
    public UILabel m_labelNickName = null;
    public StringIDLabel m_strLabelHint = null;
    private string m_strGem = "";
    private string m_strNewName = "";

    void Start()
    {
        m_labelNickName.text = UserData.Instance.Info.NickName;
        m_V3Old = gameObject.transform.localPosition;
    }

	public void Init()
    {
        UISystem.Instance.ShowLoading(gameObject);
		HttpClient.Instance.Request("user.php?do=GetChangeNickCash", null, OnAckChangeCash);
    }
	private void OnAckChangeCash(Response res)
    {
        UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)
        {
            UISystem.Instance.Backward(gameObject);
			return;
        }
		// The price is kept as text: shown in the hint and the confirmation, taken from cash on success.
		m_strGem = res.Data["Cash"].ToString();
		m_strLabelHint.Format(new string[] { m_strGem });
        m_strLabelHint.gameObject.SetActive(true);
    }

    /// <summary>
    /// Every frame the window sits at height m_n32H while the field is selected and returns to the
    /// Start position otherwise; x and z never change.
    /// </summary>
    void Update()
    {
        if(m_input.selected)
            gameObject.transform.localPosition = new Vector3(m_V3Old.x, m_n32H, m_V3Old.z);
        else
            gameObject.transform.localPosition = m_V3Old;
    }

    void OnClickCancel()
    {
        Destroy(gameObject);
    }

    void OnClickSure()
    {
        // Input of only spaces trims to empty and is ignored without a message.
        if (string.IsNullOrEmpty(m_input.text.Trim()))
            return;
        string newName = m_input.text.Trim();
        // 检查是否含有敏感词
        string badword = Singleton<LanguageSystem>.Instance.Sensitive.GetSensitiveString(newName);
        if (string.IsNullOrEmpty(badword) == false)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
            {
                Alpha_MsgBox alphaMsgBox = layer.GetComponent<Alpha_MsgBox>();
                alphaMsgBox.Init("sensitive_filter", "dialog_sclose");
            });
            return;
        }

        // Checked only after the sensitive-word test passes, using the input label's font, so each
        // attempt shows at most one error box.
        if (!Common.CheckStringIllegal(newName, m_input.label.font))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
            {
                Alpha_MsgBox alphaMsgBox = layer.GetComponent<Alpha_MsgBox>();
                alphaMsgBox.Init("login_gameNameErr", "dialog_sclose");
            });
            return;
        }
        // Kept in a field because the confirmation callback receives only the button result.
        m_strNewName = newName;
        UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", delegate(GameObject layer)
        {
            Agree_Cancel_MsgBox agree_Cancel_MsgBox = layer.GetComponent<Agree_Cancel_MsgBox>();
            agree_Cancel_MsgBox.Init("sureChangeNickName");
            agree_Cancel_MsgBox.Format(new string[] { newName, m_strGem });
            agree_Cancel_MsgBox.SetCallback(Sure);
        });
    }

    void Sure(int ret)
    {
        // 1 is the agree result; any other answer closes the whole window, not only the dialog.
        if (ret == 1)
        {
            WWWForm form = new WWWForm();
            // The name sent is the one checked and confirmed, which becomes the local nickname.
            form.AddField("NickName", m_strNewName);
            HttpClient.Instance.Request("user.php?do=ChangeNick", form, OnAckChangeName);
            UISystem.Instance.ShowLoading();
        }
        else
            Destroy(gameObject);
    }

    void OnAckChangeName(Response res)
    {
        UISystem.Instance.OnLoadOK();
        // On failure the window stays open so the player can try again.
        if (res.NetError || !res.Success)
            return;
        // The price the server named (m_strGem) is taken from local cash.
        UserData.Instance.Info.Cash -= int.Parse(m_strGem);
        UserData.Instance.Info.NickName = m_strNewName;
        Destroy(gameObject);
    }
}
