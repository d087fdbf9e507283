/// <summary>
/// Passes back one integer result; BindFacebook takes zero as success.
/// </summary>
public delegate void CallbackInt(int n32Result);
