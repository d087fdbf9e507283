using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's persistent root object: its settings are the serialized values of its view, it
/// loads the scenes and runs callbacks on a later frame of the main thread.
/// </summary>
public class GameClient : MonoBehaviour
{
	public string m_strGameVersion = string.Empty;

	public string m_strBuildTime = string.Empty;

	/// <summary>"en", "ru" or "chs".</summary>
	public string m_strLanguage = "en";

	public string m_strSupportEmail = string.Empty;

	public enum LoginType
	{
		Login_Passport,
		Login_Master,
		Login_UIID,
	}

	public enum PlatType
	{
		Plat_TXWY,
		Plat_Kingsoft,
	}

	/// <summary>Guest and account logins run under Login_UIID, the partner channel under Login_Master.</summary>
	public LoginType m_LoginType = LoginType.Login_UIID;

	public PlatType m_PlatType = PlatType.Plat_TXWY;

	/// <summary>The game server's base address; the login sets it to the server the passport names.</summary>
	public string m_strHost = string.Empty;

	public string m_strMasterLoginURL = string.Empty;

	public string m_strPassPortLoginURL = string.Empty;

	public string m_strPassPortPayURL = string.Empty;

	public string m_strGameName = string.Empty;

	public string m_strLocale = string.Empty;

	public string m_strOrigin = string.Empty;

	public string m_strChannel = string.Empty;

	public string m_strAppKey = string.Empty;

	public string m_strAppSectret = string.Empty;

	public string m_strRedirectUrl = string.Empty;

	/// <summary>Local test: the master login uses m_strTestUDID and the lobby waits for OnTestLogin.</summary>
	public bool m_bLocalTest = false;

	public string m_strTestUDID = string.Empty;

	/// <summary>The version of the data and resources built into this client; newer patches are downloaded.</summary>
	public int m_n32ClientVersion = 1;

	/// <summary>When an update fails the game does not start with the data it has.</summary>
	public bool m_bQuitIfUpdateFailed = true;

	/// <summary>The playground's server, which answers with "ret" instead of "status".</summary>
	public string m_strPleasureGroundURL = string.Empty;

	/// <summary>In the editor the chat connects only when this is set; on a phone it always does.</summary>
	public bool m_bConnectTcp = false;

	private int m_n32HttpVersion = 0;

	private static GameClient _instance = null;

	private global::Connector.DeviceConnector m_pobjConnector = new global::Connector.DeviceConnector();

	private class Tick
	{
		public Callback callback;
		public float delay;
		public float time;
		public int frame;
	}

	/// <summary>Ticks may be queued from other threads, so new ones wait here until Update takes them.</summary>
	private List<Tick> m_listNewTicks = new List<Tick>();

	private List<Tick> m_listTicks = new List<Tick>();

	public string UDID
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	/// <summary>The suffix of every game and master address: platform, language and version.</summary>
	public string Param
	{
		get { return "&platform=android&lang=" + m_strLanguage + "&ver=" + m_strGameVersion; }
	}

	public int ClientVersion
	{
		get { return m_n32ClientVersion; }
	}

	/// <summary>The data version the game server names in its replies.</summary>
	public int HttpVersion
	{
		get { return m_n32HttpVersion; }
	}

	/// <summary>The data version this phone last updated to.</summary>
	public int LocalHttpVersion
	{
		get { return PlayerPrefs.GetInt("HttpVersion", 0); }
	}

	public bool HasNewVersion
	{
		get { return HttpVersion != LocalHttpVersion; }
	}

	public bool QuitIfUpdateFailed
	{
		get { return m_bQuitIfUpdateFailed; }
	}

	/// <summary>The update is done: this phone now holds the server's data version.</summary>
	public void UppdatePatchVersion()
	{
		PlayerPrefs.SetInt("HttpVersion", HttpVersion);
		PlayerPrefs.Save();
	}

	public bool IsLocalTest
	{
		get { return m_bLocalTest; }
	}

	public static GameClient Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(GameClient)) as GameClient;
			}
			return _instance;
		}
	}

	public global::Connector.DeviceConnector Connector
	{
		get { return m_pobjConnector; }
	}

	private void Awake()
	{
		if (Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		HttpClient.Instance.SetFilter(OnResponse);
	}

	/// <summary>Every game server reply names the server's data version.</summary>
	private void OnResponse(Response ret)
	{
		if (ret.Version != null)
		{
			m_n32HttpVersion = int.Parse(ret.Version.ToString());
		}
	}

	public void LoadScene(string strScene)
	{
		Application.LoadLevel(strScene);
	}

	/// <summary>Forgets the stored login, leaves the chat and goes back to the login screen.</summary>
	public void Logout()
	{
		UserPassportData.Clear();
		ChatCenter.Instance.Disconnect();
		LoadScene("login");
	}

	/// <summary>Frees what the closed screens left: unused assets, then the managed heap.</summary>
	public void GC()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	public void NextTick(Callback callback)
	{
		NextTick(callback, 0f);
	}

	/// <summary>Runs the callback on the main thread after the delay in seconds, at the earliest on the next frame.</summary>
	public void NextTick(Callback callback, float delay)
	{
		lock (m_listNewTicks)
		{
			m_listNewTicks.Add(new Tick { callback = callback, delay = delay });
		}
	}

	public void NextTick(CallbackInt callback, int n32Result = 0)
	{
		NextTick(() => callback(n32Result), 0f);
	}

	private void Update()
	{
		lock (m_listNewTicks)
		{
			foreach (Tick tick in m_listNewTicks)
			{
				tick.time = Time.time + tick.delay;
				tick.frame = Time.frameCount;
				m_listTicks.Add(tick);
			}
			m_listNewTicks.Clear();
		}
		foreach (Tick tick in m_listTicks.ToArray())
		{
			if (tick.frame == Time.frameCount || tick.time > Time.time)
			{
				continue;
			}
			m_listTicks.Remove(tick);
			if (tick.callback != null)
			{
				tick.callback();
			}
		}
	}
}
