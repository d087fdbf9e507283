namespace Renbemex.Enum
{
	/// <summary>The kind of client, sent to the platform server as clientType.</summary>
	public enum ClientType
	{
		wp8,
		UnityAndroid
	}
}
