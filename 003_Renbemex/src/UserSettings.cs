using UnityEngine;

/// <summary>
/// The player's settings, kept on the phone across starts.
/// </summary>
public static class UserSettings
{
	public static bool AutoBattle
	{
		get { return PlayerPrefs.GetInt("AutoBattle", 0) == 1; }
		set
		{
			PlayerPrefs.SetInt("AutoBattle", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	/// <summary>The social network's token, so a share does not ask to sign in again.</summary>
	public static string SNSToken
	{
		get { return PlayerPrefs.GetString("SNSToken", string.Empty); }
		set
		{
			PlayerPrefs.SetString("SNSToken", value);
			PlayerPrefs.Save();
		}
	}
}
