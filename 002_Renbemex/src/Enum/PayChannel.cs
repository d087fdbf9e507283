namespace Renbemex.Enum
{
	/// <summary>The pay channels, named as the platform server names them (PayChanelInfo.payChannel).</summary>
	public enum PayChannel
	{
		WINPHONE,
		ALIPAY_WEB,
		MYCARD_WEB,
		TENPAY_WEB,
		PAYPAL_EC,
		YEEPAY_WEB,
		GOOGLE_IAP,
		XSOLLA
	}
}
