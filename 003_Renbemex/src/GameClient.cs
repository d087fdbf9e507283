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
	}

	public void LoadScene(string strScene)
	{
		Application.LoadLevel(strScene);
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
