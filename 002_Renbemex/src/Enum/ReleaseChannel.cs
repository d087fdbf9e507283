namespace Renbemex.Enum
{
	/// <summary>The release channel, sent to the platform server as releaseChannel.</summary>
	public enum ReleaseChannel
	{
		winPhone,
		Apple
	}
}
