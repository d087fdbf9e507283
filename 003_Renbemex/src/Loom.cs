/// <summary>
/// Hands work from other threads (the SDK's replies) to the main thread.
/// </summary>
public static class Loom
{
	public static void QueueOnMainThread(System.Action action)
	{
		GameClient.Instance.NextTick(() => action());
	}
}
