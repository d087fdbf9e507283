using LitJson;
using UnityEngine;

/// <summary>
/// Singleton catalogue of the legion settings, one row a legion level. Built from the
/// PlayerPrefs copy on construction and replaced by the server list on Refresh, as RuneDataBase
/// does.
/// </summary>
public class LegionSetting : Singleton<LegionSetting>
{
	const string m_cstrSettingsKey = "AllLegionSettings";

	bool m_bLoaded = false;
	JsonData m_szSettings;

	private HttpClient.OnResponse m_pfunOnUpdated;

	public LegionSetting()
	{
		if (PlayerPrefs.HasKey(m_cstrSettingsKey))
		{
			m_szSettings = JsonMapper.ToObject(PlayerPrefs.GetString(m_cstrSettingsKey));
			m_bLoaded = m_szSettings.IsArray && m_szSettings.Count > 0;
		}
	}

	public bool IsLoaded { get { return m_bLoaded; } }

	public void Refresh(HttpClient.OnResponse callback)
	{
		// Callbacks made before the reply share it.
		m_pfunOnUpdated += callback;
		m_bLoaded = false;
		m_szSettings = null;
		HttpClient.Instance.Request("legion.php?do=GetAllSetting", null, NetRGetAllSetting);
	}

	void NetRGetAllSetting(Response ret)
	{
		if (ret.Success)
		{
			m_bLoaded = true;
			m_szSettings = ret.Data["Settings"];
			// An empty list never replaces a good cached one.
			if (m_szSettings.IsArray && m_szSettings.Count > 0)
			{
				PlayerPrefs.SetString(m_cstrSettingsKey, m_szSettings.ToJson());
				PlayerPrefs.Save();
			}
		}

		if (m_pfunOnUpdated != null)
		{
			HttpClient.OnResponse pfunOnUpdated = m_pfunOnUpdated;
			m_pfunOnUpdated = null;
			pfunOnUpdated(ret);
		}
	}
}
