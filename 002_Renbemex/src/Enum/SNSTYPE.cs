namespace Renbemex.Enum
{
	/// <summary>The social networks of the SNS plugins; the game writes FACEBOOK for FASCAEBOOK.</summary>
	public enum SNSTYPE
	{
		WEIBO,
		VK,
		FASCAEBOOK,
		FACEBOOK = FASCAEBOOK
	}
}
