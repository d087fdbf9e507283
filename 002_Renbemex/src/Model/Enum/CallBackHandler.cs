namespace Renbemex.Model.Enum
{
	/// <summary>The answer of an SNS call: its result and the raw text (or the token for OAuth).</summary>
	public delegate void CallBackHandler(ResultCode code, string message);
}
