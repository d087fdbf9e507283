using UnityEngine;

/// <summary>
/// The game's log: every line goes to the engine's log.
/// </summary>
public class DebugLog : Singleton<DebugLog>
{
	public static void Log(object message)
	{
		Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}
}
