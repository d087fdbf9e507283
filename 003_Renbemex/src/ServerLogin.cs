/*
 * Logs the player into the game server and wraps that server's replies. GameServerLogin chooses a
 * login request by GameClient.m_LoginType, points m_strHost at the game server IP from
 * UserPassportData, and posts the credentials through HttpClient.Request, so the reply's cookie is
 * kept for later calls. Response reads a JSON envelope of status, data, message and type, where
 * success means status 1 with no pending new version. Response2 reads an envelope keyed by ret,
 * where 0 means success.
 */
using UnityEngine;
using LitJson;
using System;
using Utility;

public static class GameServerLogin
{
    /// <summary>
    /// Guest and account logins (Login_UIID) log in with the passport, as Login_Passport does.
    /// </summary>
    public static void Login(HttpClient.OnResponse callback)
    {
        // Only these three types start a request; any other value returns without ever calling the
        // callback.
        switch (GameClient.Instance.m_LoginType)
        {
            case GameClient.LoginType.Login_Passport: LoginForPassport(callback);   break;

            case GameClient.LoginType.Login_UIID: LoginForPassport(callback); break;

            case GameClient.LoginType.Login_Master: LoginForMaster(callback); break;
        }
    }

    public static void LoginForPassport(HttpClient.OnResponse callback)
    {
        string udid, timestamp;
        string origin = GameClient.Instance.m_strOrigin;
        
        string szKey, szPassword;

        string strDeviceToken = String.Empty;

        udid = GameClient.Instance.UDID;
        string szUserName = UserPassportData.UserName;
        timestamp = UserPassportData.Timestamp;
        szKey = UserPassportData.Key;
        szPassword = UserPassportData.Uid;

        // Must run before Request, which builds its URL from m_strHost.
        GameClient.Instance.m_strHost = UserPassportData.GameServerIP;

        var form = new WWWForm();
        form.AddField("Udid", udid);
        form.AddField("time", timestamp);
        form.AddField("UserName", szUserName);
        form.AddField("Origin", origin);
        form.AddField("key", szKey);
        form.AddField("Password", szPassword);
        // The device token is sent empty.
        form.AddField("Devicetoken", strDeviceToken);
        
        // Going through Request adds the counter and Param, and lets the reply set the cookie and
        // pass through the filter.
        HttpClient.Instance.Request("login.php?do=PassportLogin", form, delegate(Response ret)
        {
            DebugLog.Log("login.php?do=PassportLogin" + (ret.Success ? "Success" : "Failed"));
            if (callback != null)
                callback(ret);
        });
        DebugLog.Log("Start login to " + GameClient.Instance.m_strHost);
    }

    public static void LoginForMaster(HttpClient.OnResponse callback)
    {
        DebugLog.Log("---  01 ");

        string udid;
        // Local tests use a fixed test device id in place of the real one.
        if (GameClient.Instance.m_bLocalTest)
        {
            udid = GameClient.Instance.m_strTestUDID;
        }
        else
        {
            udid = GameClient.Instance.UDID;
        }

        GameClient.Instance.m_strHost = UserPassportData.GameServerIP;
        
        DebugLog.Log("---  02 " );
        var form = new WWWForm();

        form.AddField("plat", UserPassportData.m_plat);
        form.AddField("Udid", udid);
        form.AddField("uin", UserPassportData.Uin);
        form.AddField("nick", UserPassportData.UserName);
        form.AddField("time", UserPassportData.Timestamp);
        form.AddField("ppsign", UserPassportData.Ppsign);
        form.AddField("Origin", GameClient.Instance.m_strOrigin);
        // Device token, GCM id and IDFA are all sent as empty fields.
        form.AddField("Devicetoken", string.Empty);
        form.AddField("GCM_DEVICE_ID", string.Empty);
        form.AddField("IDFA", string.Empty);

        DebugLog.Log("---  03 " );

        HttpClient.Instance.Request("login.php?do=MpLogin", form, delegate(Response ret)
        {
            DebugLog.Log("login.php?do=MpLogin" + (ret.Success ? "Success" : "Failed"));
            if (callback != null)
            {
                callback(ret);
            }
        });
        DebugLog.Log("Start Master MpLogin to " + GameClient.Instance.m_strHost);
    }
}

// Http response
public class Response
{
	public string m_strRequestURL;
	private JsonData m_pobjData;
	private string m_strwwwError;

    /// <summary>
    /// While this public flag is true, Success is false even when status is 1. Init(string) clears
    /// it, but Init(JsonData) leaves it unchanged.
    /// </summary>
    public bool HasNewVersion = false;

	public Response()
	{

	}	
	
	public void Init(JsonData ret)
	{
		// A null reply stores the message but leaves the data null, so NetError is true and
		// ErrorMessage returns that text.
		if (ret == null)
		{
			DebugLog.LogError("HTTP 200 OK but no data");
			m_strwwwError = "HTTP 200 OK but no data";
		}

		m_pobjData = ret;
	}

	public void Init(string wwwError)
	{
		m_pobjData = null;
		m_strwwwError = wwwError;
        HasNewVersion = false;
	}
	
	public int Status
	{
		get
		{ 
			// A network error reads as status 0, the same as a refusal.
			if (NetError)
				return 0;
			// A reply without "status" reads as 0; this throws when its text is not an integer.
			return m_pobjData.Contains("status") ? int.Parse(m_pobjData["status"].ToString()) : 0;
		}
	}
	
	public bool NetError
	{
		get { return (m_pobjData == null); }
	}
	
	public bool Success
	{
		get {return (Status == 1 && !HasNewVersion);}
	}
	
	public JsonData Data
	{
		get
		{
			// Returns only the "data" member, and only on success; otherwise it returns null.
			if (!Success)
				return null;
			return m_pobjData["data"];
		}
	}
	
	public string ErrorMessage
	{
		get 
		{
			// The order matters: success returns null, a network error returns the transport text,
			// and otherwise the server's "message" is returned.
			if (Success)
				return null;
			if (NetError)
				return m_strwwwError;
			return m_pobjData["message"].ToString();
		}
	}
	
	public string ErrorType
	{
		get 
		{
			if (Success)
				return null;
			if (NetError)
				return null;
			return m_pobjData["type"].ToString();
		}
	}
	
	/// <summary>
	/// Version, Achievements, ServerTime and IsServerTime read the data with no null check, so they
	/// throw after a network error; ToJson then gives the error text.
	/// </summary>
	public JsonData Version
	{
		get
		{
			return (m_pobjData.Contains("version") ? 	m_pobjData["version"] : null);
		}
	}
	
	public JsonData Achievements
	{
		get
		{
			return m_pobjData.Contains("AchievementInfos") ? m_pobjData["AchievementInfos"] : null;
		}
	}
	
	public DateTime ServerTime
	{
		get
		{
			if (m_pobjData.Contains("servertime"))
			{
				// Expects six '-'-separated integers: year, month, day, hour, minute and second.
				// Fewer parts or non-numeric parts throw.
				string[] vec = m_pobjData["servertime"].ToString().Split('-');
				return new DateTime(int.Parse(vec[0]), int.Parse(vec[1]), int.Parse(vec[2]), int.Parse(vec[3]), int.Parse(vec[4]), int.Parse(vec[5]));
			}
			else
			{
				// When servertime is missing, the device's local clock is used instead.
				return DateTime.Now;
			}
		}
	}
	
	public bool IsServerTime
	{
		get
		{
			return m_pobjData.Contains("servertime");
		}
	}

    public string ToJson()
    {
        // On a network error this returns the stored error text rather than JSON.
        return NetError ? m_strwwwError : m_pobjData.ToJson();
    }
}

// Http2 response
public class Response2
{
	public string m_strRequestURL;
	private JsonData m_pobjData;
	private string m_strwwwError;

	public Response2()
	{

	}	
	
	public void Init(JsonData ret)
	{
		if (ret == null)
		{
			DebugLog.LogError("HTTP 200 OK but no data");
			m_strwwwError = "HTTP 200 OK but no data";
		}

		m_pobjData = ret;
	}

	public void Init(string wwwError)
	{
		m_pobjData = null;
		m_strwwwError = wwwError;
	}
	
	public int Ret
	{
		get
		{ 
			// Casts the "ret" member. This throws when the data is null, so check NetError or use
			// Success first.
			return (int)m_pobjData["ret"];
		}
	}
	
	public bool Success
	{
		// The null check comes first, so a network error gives false instead of throwing.
		get {return (m_pobjData != null && Ret == 0);}
	}

	public bool NetError
	{
		get { return (m_pobjData == null); }
	}
	
	public JsonData Data
	{
		get
		{
			// Unlike Response.Data, this is the whole reply object, whatever ret holds.
			return m_pobjData;
		}
	}

    public string ToJson()
    {
        return m_pobjData.ToJson();
    }
}
