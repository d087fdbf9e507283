// Stand-in for the phone (a device): the Java side of the classes the game calls through
// AndroidJavaClass, each answering as the phone would.
using System;

namespace UnityEngine
{
	public static class NativeDevice
	{
		/// <summary>Music from another app is playing on the phone.</summary>
		public static bool MusicActive;

		internal static void Register()
		{
			NativePlatform.Register();
			NativePlugins.Classes["com.unity3d.player.UnityPlayer"] = (method, args) =>
				method == "get:currentActivity" ? new AndroidJavaObject("android.app.Activity") : null;
			NativePlugins.Classes["android.app.Activity"] = (method, args) =>
				method == "getSystemService" && (string)args[0] == "audio" ? new AndroidJavaObject("android.media.AudioManager") : null;
			NativePlugins.Classes["android.media.AudioManager"] = (method, args) =>
				method == "isMusicActive" ? (object)MusicActive : null;
		}
	}
}
