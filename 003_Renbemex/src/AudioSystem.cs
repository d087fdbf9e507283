/// <summary>
/// The game's music and sound settings.
/// </summary>
public static class AudioSystem
{
	/// <summary>Set when another app's media is playing at start, so the game keeps its music off.</summary>
	public static bool DisableBGM = false;
}
