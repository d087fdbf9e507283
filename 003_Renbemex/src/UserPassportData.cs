using LitJson;
using UnityEngine;

/// <summary>
/// The stored login: the passport's user and game server (writePassPort) or the master account's
/// (writeMaster), kept on the phone so the next start can log in with the game key.
/// </summary>
public static class UserPassportData
{
	private const string m_cstrKey = "UserPassport";

	/// <summary>The partner platform from config.cfg ("Plat").</summary>
	public static string m_plat = string.Empty;

	private static JsonData Stored
	{
		get
		{
			if (!PlayerPrefs.HasKey(m_cstrKey))
			{
				return null;
			}
			return JsonMapper.ToObject(PlayerPrefs.GetString(m_cstrKey));
		}
	}

	private static string Get(string key)
	{
		JsonData stored = Stored;
		if (stored == null || !stored.Contains(key) || stored[key] == null)
		{
			return string.Empty;
		}
		return stored[key].ToString();
	}

	public static string UserName { get { return Get("UserName"); } }
	public static string Timestamp { get { return Get("Timestamp"); } }
	public static string Key { get { return Get("Key"); } }
	public static string Uid { get { return Get("Uid"); } }
	public static string Uin { get { return Get("Uin"); } }
	public static string Ppsign { get { return Get("Ppsign"); } }
	public static string Sign { get { return Get("Sign"); } }
	public static string GameServerIP { get { return Get("GameServerIP"); } }
	public static string GameServerID { get { return Get("GameServerID"); } }
	public static string ServerName { get { return Get("ServerName"); } }
	public static string ChatIP { get { return Get("ChatIP"); } }
	public static string ChatPort { get { return Get("ChatPort"); } }
	public static string Invitation { get { return Get("Invitation"); } }

	/// <summary>A login to the game server can be made without asking the player.</summary>
	public static bool hasLoginGameKey()
	{
		return !string.IsNullOrEmpty(Key) || !string.IsNullOrEmpty(Ppsign);
	}

	/// <summary>The account came from, or is bound to, the social network ("facebook", "vk").</summary>
	public static bool isBindType(string type)
	{
		return Get("Type") == type;
	}

	private static string Field(JsonData data, string key)
	{
		return data.Contains(key) && data[key] != null ? data[key].ToString() : string.Empty;
	}

	/// <summary>Stores the passport's user (its returnObjs): the user, the game key and the game server.</summary>
	public static void writePassPort(string json)
	{
		JsonData pp = JsonMapper.ToObject(json);
		JsonData stored = new JsonData();
		stored["UserName"] = Field(pp, "userName");
		stored["Timestamp"] = Field(pp, "timestamp");
		stored["Key"] = Field(pp, "key");
		stored["Uid"] = Field(pp, "U_ID");
		stored["Type"] = Field(pp, "G_TYPE");
		stored["GameServerIP"] = "http://" + Field(pp, "GS_IP") + ":" + Field(pp, "GS_PORT") + "/";
		stored["GameServerID"] = Field(pp, "GS_ID");
		stored["ServerName"] = Field(pp, "GS_NAME");
		stored["ChatIP"] = Field(pp, "GS_CHAT_IP");
		stored["ChatPort"] = Field(pp, "GS_CHAT_PORT");
		stored["Invitation"] = Field(pp, "invite_code");
		Save(stored);
	}

	/// <summary>Stores the master account (uinfo) and the game server it picked.</summary>
	public static void writeMaster(JsonData uinfo, JsonData gameServer)
	{
		MasterGameServer server = new MasterGameServer(gameServer);
		JsonData stored = new JsonData();
		stored["Uin"] = Field(uinfo, "uin");
		stored["UserName"] = Field(uinfo, "nick");
		stored["Timestamp"] = Field(uinfo, "time");
		stored["Sign"] = Field(uinfo, "sign");
		stored["Ppsign"] = Field(uinfo, "ppsign");
		stored["Uid"] = Field(uinfo, "MUid");
		stored["GameServerIP"] = server.GS_IP;
		stored["GameServerID"] = server.GS_ID;
		stored["ServerName"] = server.GS_NAME;
		stored["ChatIP"] = server.GS_CHAT_IP;
		stored["ChatPort"] = server.GS_CHAT_PORT;
		Save(stored);
	}

	/// <summary>Keeps a bind made in the game: the account is now bound to that network, or to none (empty).</summary>
	public static void writeBindType(string type)
	{
		JsonData stored = Stored;
		stored["Type"] = type;
		Save(stored);
	}

	private static void Save(JsonData stored)
	{
		PlayerPrefs.SetString(m_cstrKey, stored.ToJson());
		PlayerPrefs.Save();
	}

	public static void Clear()
	{
		PlayerPrefs.DeleteKey(m_cstrKey);
		PlayerPrefs.Save();
	}
}
