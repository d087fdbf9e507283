/// <summary>
/// What a third-party bind call asks of the passport: to bind or to unbind the account.
/// </summary>
public static class User_ThirdPartyBind
{
	public const string BIND = "bind";

	public const string UNBIND = "unbind";
}
