/*
 * Maps a PayChannel to a payment plugin. Most web channels share WebPayPlugin, which receives a
 * type name from GetWebPayType. GOOGLE_IAP takes the object returned by
 * GooglePayV3Pay.GetInstance, and the other listed channels get a new object. Any channel not
 * listed returns null.
 */
using Renbemex.Plugin.InterFace;
using Renbemex.Enum;
namespace Renbemex.Plugin.Factory
{
		/*
		 平台数据支付插件
		*/
		public class PaymentPluginFactory
		{

				/// <summary>
				/// Only ALIPAY_WEB and PAYPAL_EC have a name here. MYCARD_WEB and TENPAY_WEB
				/// therefore reach WebPayPlugin with null.
				/// </summary>
				public static string GetWebPayType (PayChannel PayChannel)
				{
						switch (PayChannel) {
						case PayChannel.ALIPAY_WEB:
								return "Alipay";
						case PayChannel.PAYPAL_EC:
								return "Paypal";
						default:
								return null;
						}
				}

				private PaymentPluginFactory ()
				{
				}

				public static PaymentPluginBase CreateInstance (PayChannel payChannel)
				{
					PaymentPluginBase paymentPlugin = null;

						switch (payChannel) {
						case PayChannel.WINPHONE:
								paymentPlugin = new MsPayPlugin();
								break;
						case PayChannel.ALIPAY_WEB:
						case PayChannel.MYCARD_WEB:
						case PayChannel.TENPAY_WEB:
						case PayChannel.PAYPAL_EC:
							paymentPlugin = new WebPayPlugin(GetWebPayType(payChannel));
								break;
						case PayChannel.YEEPAY_WEB:
							paymentPlugin = new YeePayPlugin();
								break;
						case PayChannel.GOOGLE_IAP:
							paymentPlugin = GooglePayV3Pay.GetInstance();
								break;
						case PayChannel.XSOLLA:
							paymentPlugin = new XsollaPay();
								break;
						}
						return paymentPlugin;
				}
		}
}
