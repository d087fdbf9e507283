/*
 * Sign-in screen for the passport account. OnLoad fills the account and password fields from a
 * PlayerPrefs record that EncryptPassword wrote and DecryptPassword reverses. OnClickLogin checks
 * the fields, logs in through the passport service and then hands on to the game-server login.
 * OnLogin saves the record and picks the next screen. A loading overlay is shown in OnClickLogin
 * and stays up until a failure path, OnLogin or OnCheckVersion calls OnLoadOK.
 */
using UnityEngine;
using ProtoBuf;
using LitJson;

public class AccountLogin_Login : MonoBehaviour {

    /// <summary>
    /// PlayerPrefs key of the saved record: a JSON object holding the two fields named below,
    /// encoded by EncryptPassword.
    /// </summary>
    const string m_strAccountPlayerPrefs = "AccountLoginName";
    const string m_strName = "LoginName";
    const string m_strPassword = "LoginPassword";
    public UIInput m_objAccount;
    public UIInput m_objPassword;
    public UICheckbox m_objSavePassword;
    /// <summary>
    /// Table cycled over the data by both EncryptPassword and DecryptPassword; both must use the
    /// same table, or saved records no longer decode.
    /// </summary>
    private byte[] m_keys = { 0x00, 0x00, 0x00, 0x00 };
    private string m_strInputPassword;

    void Start() {
	    // Only sprites from the "ui_text" atlas are snapped to their pixel size; every other
	    // sprite keeps its layout size.
	    UISprite[] uisprite = gameObject.transform.GetComponentsInChildren<UISprite>();
	    foreach (UISprite temp in uisprite) {
		    if (temp.atlas.name != "ui_text")
			    continue;
		    temp.MakePixelPerfect();
	    }
    }

    void OnLoad(UISystem.LoadOperation op) {
        if (PlayerPrefs.HasKey(m_strAccountPlayerPrefs)) {
            string str = DecryptPassword(PlayerPrefs.GetString(m_strAccountPlayerPrefs));
            JsonData jd = JsonMapper.ToObject(str);
            // A record missing either field is deleted, so the next OnLoad starts blank, and the
            // save box is unticked.
            if (!jd.Contains(m_strName) || !jd.Contains(m_strPassword)) {
                DebugLog.Log("accountPlayerPrefs err ");
                PlayerPrefs.DeleteKey(m_strAccountPlayerPrefs);
                PlayerPrefs.Save();
                m_objSavePassword.isChecked = false;
                return;
            }
            string account = jd[m_strName].ToString();
            m_objAccount.text = account;
            string password = jd[m_strPassword].ToString();
            // An empty stored password means saving was unticked when the record was written, so
            // the box is shown unticked again.
            if (string.IsNullOrEmpty(password)) {
                m_objSavePassword.isChecked = false;
            } else {
                m_objSavePassword.isChecked = true;
                m_objPassword.text = password;
            }
        } else {
            m_objSavePassword.isChecked = false;
        }
    }

    void OnClickLogin() {
	    string account = m_objAccount.text;
        if (string.IsNullOrEmpty(account)) {
            RenbemexSDK.ShowAlphaMsgBox("passport_accountEmpty");
            return;
        }

        string inputPassword = m_objPassword.text;
        if (string.IsNullOrEmpty(inputPassword)) {
            RenbemexSDK.ShowAlphaMsgBox("passport_passwordEmpty");
            return;
        }

	    // The overlay shown here must be hidden by OnLoadOK on every error path below; on success
	    // it stays up until OnLogin or OnCheckVersion ends it.
	    UISystem.Instance.ShowLoading(base.gameObject);

        Renbemex.PassPort.LoginByUserName(account, inputPassword, delegate(Renbemex.CallbackData callback) {
            if (callback.Success) {
                // A returnCode of "0" means success; any other code becomes a text key, so a code
                // of 60022 shows "passport_60022".
                if (!callback.data["returnCode"].Equals("0")) {
                    UISystem.Instance.OnLoadOK(base.gameObject);
                    RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
                } else if (callback.data.Contains("returnObjs") && callback.data["returnObjs"] != null) {
                    // The passport data is stored before the game-server login starts, and OnLogin
                    // receives that login's answer.
                    UserPassportData.writePassPort(callback.data["returnObjs"].ToJson());
                    GameServerLogin.Login(new HttpClient.OnResponse(OnLogin));
                } else {
                    UISystem.Instance.OnLoadOK(base.gameObject);
                    DebugLog.Log("Error: PassPort Account Error!");
                    UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                        Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                        msgBox.Init("http_io", "dialog_sclose");
                    });
                }
            } else {
                UISystem.Instance.OnLoadOK(base.gameObject);
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate (GameObject layer) {
                    Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                    msgBox.Init("http_io", "dialog_sclose");
                });
            }
        });
    }

    void OnLogin(Response ret) {
		if (!ret.Success) {
		    UISystem.Instance.OnLoadOK(base.gameObject);
			return;
		}
		
        //save account & password
        JsonData jd = new JsonData();
        jd[m_strName] = m_objAccount.text;
        if (m_objSavePassword.isChecked) {
            jd[m_strPassword] = m_objPassword.text;
        } else {
            // An empty string, rather than a missing key, keeps the record valid for OnLoad's
            // field check and leaves the box unticked next time.
            jd[m_strPassword] = string.Empty;
        }
        PlayerPrefs.SetString(m_strAccountPlayerPrefs, EncryptPassword(jd.ToJson()));
        PlayerPrefs.Save();

	    // A zero "isSetNick" fetches the user info and lets OnCheckVersion load the "update"
	    // scene; any other value hides the overlay and opens the nickname layer.
	    if (int.Parse(ret.Data["isSetNick"].ToString()) == 0) {
            DebugLog.Log("isSetNick 0, prepare to change scene");
            HttpClient.Instance.Request("user.php?do=GetUserinfo", null, OnCheckVersion);
	    } else {
		    UISystem.Instance.OnLoadOK(gameObject);
		    UISystem.Instance.CreateLayer("LoginRegister/SetNickUI");
	    }
    }

    void OnCheckVersion(Response ret) {
        if (ret.Success) {
            GameClient.Instance.LoadScene("update");
        } else {
            UISystem.Instance.OnLoadOK(base.gameObject);
        }
    }

    /// <summary>
    /// Each UTF-8 byte at index i is XORed with m_keys[i % 4] plus i cut to a byte, then written as
    /// two lowercase hex digits, high nibble first. So n bytes give 2n characters; a result byte
    /// 0x3A, for example, becomes "3a".
    /// </summary>
    string EncryptPassword(string str) {
        byte[] bytestr = System.Text.Encoding.UTF8.GetBytes(str);
        int key = 0;
        string result = string.Empty;
        for (int i = 0; i < bytestr.Length; i++) {
            bytestr[i] = (byte)(bytestr[i] ^ ((m_keys[key]) + (byte)i));
            char high = ((bytestr[i] & 0xf0) >> 4).ToString("x")[0];
            result = result + high;
            char low = (bytestr[i] & 0x0f).ToString("x")[0];//十六进制的字符串
            result = result + low;
            key++;
            if (key >= 4)
                key = 0;
        }
        return result;
    }

    /// <summary>
    /// Reverses EncryptPassword. Each pair of hex digits is read back into one byte and XORed with
    /// the same key and index term, so byte positions must match those used when encoding. The
    /// bytes are then read as UTF-8.
    /// </summary>
    string DecryptPassword(string str) {
        if (str.Length % 2 != 0) {
            DebugLog.LogWarning("DecryptPassword err...");
        }
        byte[] bytestr = new byte[str.Length / 2];
        int key = 0;
        //两个字符为一个字节
        for (int i = 0; i < str.Length; i += 2) {
            int bytesIndex = i / 2;

            // The high digit is shifted left by 4 and added to the low digit, so "3a" gives 3*16 +
            // 10 = 58.
            bytestr[bytesIndex] = (byte)((byte.Parse(System.Convert.ToInt32(str[i].ToString(), 16).ToString()) << 4) + byte.Parse(System.Convert.ToInt32(str[i + 1].ToString(), 16).ToString()));
            bytestr[bytesIndex] = (byte)(bytestr[bytesIndex] ^ ((m_keys[key]) + (byte)bytesIndex));
            key++;
            if (key >= 4)
                key = 0;
        }

        return System.Text.Encoding.UTF8.GetString(bytestr, 0, bytestr.Length);
    }

    string strToIntStr(string str) {
        if (str == "a" || str == "A")
            return "10";
        if (str == "b" || str == "B")
            return "11";
        if (str == "c" || str == "C")
            return "12";
        if (str == "d" || str == "D")
            return "13";
        if (str == "e" || str == "E")
            return "14";
        if (str == "f" || str == "F")
            return "15";
        return str;
    }

    void OnReturn() {
	    UISystem.Instance.Backward(base.gameObject);
    }
}
