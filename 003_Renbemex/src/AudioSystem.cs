using UnityEngine;

/// <summary>
/// The game's music and sound settings. The music plays on one source that lives across scenes;
/// the sounds go through the widgets' sound volume. Both volumes are kept on the phone.
/// </summary>
public static class AudioSystem
{
	/// <summary>Set when another app's media is playing at start, so the game keeps its music off.</summary>
	public static bool DisableBGM = false;

	private static AudioSource m_pobjBGM = null;

	public static float BGMVolume
	{
		get { return PlayerPrefs.GetFloat("BGMVolume", 1f); }
		set
		{
			PlayerPrefs.SetFloat("BGMVolume", value);
			PlayerPrefs.Save();
			if (m_pobjBGM != null)
			{
				m_pobjBGM.volume = value;
			}
		}
	}

	public static float SFXVolume
	{
		get { return PlayerPrefs.GetFloat("SFXVolume", 1f); }
		set
		{
			PlayerPrefs.SetFloat("SFXVolume", value);
			PlayerPrefs.Save();
			NGUITools.soundVolume = value;
		}
	}

	/// <summary>Plays the clip as the music, looped, unless another app's media has it off.</summary>
	public static void PlayBGM(AudioClip clip)
	{
		if (DisableBGM)
		{
			return;
		}
		if (m_pobjBGM == null)
		{
			GameObject go = new GameObject("BGM");
			Object.DontDestroyOnLoad(go);
			m_pobjBGM = go.AddComponent<AudioSource>();
			m_pobjBGM.loop = true;
		}
		NGUITools.soundVolume = SFXVolume;
		m_pobjBGM.volume = BGMVolume;
		m_pobjBGM.clip = clip;
		m_pobjBGM.Play();
	}

	public static void Stop()
	{
		if (m_pobjBGM != null)
		{
			m_pobjBGM.Stop();
		}
	}
}
