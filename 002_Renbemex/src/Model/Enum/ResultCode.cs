namespace Renbemex.Model.Enum
{
	/// <summary>The result of an SNS call; the game writes SUCCESS for NoError.</summary>
	public enum ResultCode
	{
		NoError,
		Other,
		NetworkError,
		SystemError,
		TokenError,
		SUCCESS = NoError
	}
}
