// Stand-in for the Unity engine (UnityEngine): Application, Time on the frame clock, Debug,
// PlayerPrefs kept in a file under persistentDataPath, Input, Screen and SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WiiPlayer,
		WindowsEditor, IPhonePlayer, XBOX360, PS3, Android, NaCl, LinuxPlayer, FlashPlayer, MetroPlayerX86,
		MetroPlayerX64, MetroPlayerARM, WP8Player, BB10Player, TizenPlayer
	}

	public static class Application
	{
		/// <summary>The phone is an Android phone; a test may set another platform.</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "renbemex-player");
		public static string loadedLevelName { get; internal set; } = string.Empty;
		public static bool HasQuit { get; private set; }

		public static void LoadLevel(string name) { Engine.RequestScene(name); }

		/// <summary>
		/// Only records that quitting was asked for and nothing exits, unlike Unity, where a built
		/// player closes.
		/// </summary>
		public static void Quit() { HasQuit = true; }
	}

	public static class Time
	{
		static int s_frame;
		public static int frameCount { get { return s_frame; } }
		/// <summary>
		/// Time here is the frame count times a fixed 1/30 s and ignores timeScale, so after 90
		/// frames it reads 3 whatever the scale or the wall clock. In Unity, it follows the real
		/// frame durations scaled by timeScale.
		/// </summary>
		public static float time { get { return s_frame * Engine.FrameTime; } }
		public static float deltaTime { get { return s_frame == 0 ? 0f : Engine.FrameTime * timeScale; } }
		/// <summary>
		/// Counts frames, not wall-clock time, unlike Unity, where this is the real time since
		/// startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static float timeScale { get; set; } = 1f;
		internal static void NextFrame() { s_frame++; }
		internal static void Reset() { s_frame = 0; timeScale = 1f; }
	}

	public static class Debug
	{
		/// <summary>Where the game's log goes; standard error unless the host sets it.</summary>
		public static TextWriter Output = Console.Error;
		static void Write(string level, object message) { if (Output != null) Output.WriteLine(level + message); }
		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("warning: ", message); }
		public static void LogError(object message) { Write("error: ", message); }
		public static void LogException(Exception e) { Write("exception: ", e); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_values = new Dictionary<string, JsonElement>();
		static string s_loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Reload()
		{
			s_loadedFrom = FilePath;
			s_values = File.Exists(FilePath)
				? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
				: new Dictionary<string, JsonElement>();
		}

		static void Ensure() { if (s_loadedFrom != FilePath) Reload(); }

		static void Put(string key, object value)
		{
			Ensure();
			s_values[key] = JsonSerializer.SerializeToElement(value);
			// Every change rewrites the whole file at once, unlike Unity, which keeps changes in
			// memory until Save or a normal quit.
			Save();
		}

		public static void SetString(string key, string value) { Put(key, value); }
		public static void SetInt(string key, int value) { Put(key, value); }
		public static void SetFloat(string key, float value) { Put(key, value); }

		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue)
		{
			Ensure();
			JsonElement e;
			return s_values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			Ensure();
			JsonElement e;
			return s_values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			Ensure();
			JsonElement e;
			return s_values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
		}

		public static bool HasKey(string key) { Ensure(); return s_values.ContainsKey(key); }
		public static void DeleteKey(string key) { Ensure(); s_values.Remove(key); Save(); }

		public static void Save()
		{
			Ensure();
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values));
		}
	}

	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		/// <summary>Stand-in hook: set by the host's finger (UICamera.Touch) while it goes down.</summary>
		public static bool buttonDown { get; set; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && buttonDown; }
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed size, unlike Unity, which reports the actual screen or window.
		/// </summary>
		public static int width { get { return 960; } }
		public static int height { get { return 640; } }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return Environment.GetEnvironmentVariable("RENBEMEX_UDID") ?? "stand-in-device-0001"; }
		}
	}
}
