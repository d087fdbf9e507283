using UnityEngine;

namespace Connector
{
	/// <summary>
	/// Questions the game asks the phone itself, through the Android activity.
	/// </summary>
	public class DeviceConnector
	{
		/// <summary>True when music from another app is playing.</summary>
		public bool MediaIsOutsidePlaying()
		{
			AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject audioManager = activity.Call<AndroidJavaObject>("getSystemService", new object[] { "audio" });
			return audioManager.Call<bool>("isMusicActive", new object[0]);
		}
	}
}
