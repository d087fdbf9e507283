/*
 * Runs payment requests against the platform server. GetPayChannels fetches the game's channels
 * and caches them in PayChanelInfos. GetPayChannelProducts loads the products of one cached
 * channel and fetches the channel list first when none is cached. Pay builds a plugin for a
 * channel and starts the payment. Every result passes through handleCallBack, which calls the
 * caller's callback or, if none was given, the listener method matching the request, with the
 * caller's state. The server packs the channel and product lists as JSON strings inside the reply
 * object, so each is parsed twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Renbemex.Plugin.InterFace;
using Renbemex.Plugin;
using Renbemex.Utils;
using Renbemex.Service.InterFace;
using Renbemex.Service.ServerLayer;
using Renbemex.Service.Listener;
using Renbemex.Model;
using Renbemex.Enum;
using Renbemex.Plugin.Factory;
namespace Renbemex.Service
{
	public class PaymentService : IPaymentService
	{
		private PaymentServiceListener paymentServiceListener;
		private PPConfigs configs;

		/// <summary>
		/// Null until GetPayChannels first runs. That method resets it to an empty list before
		/// sending, so lookups find no channels until its reply has been parsed.
		/// </summary>
		public List<PayChanelInfo> PayChanelInfos = null;
		/// <summary>
		/// Records that GetPayChannelProducts has already fetched channels once, so a list that
		/// stays null leads to a -1 result instead of another fetch. It is cleared again once a
		/// list exists.
		/// </summary>
		private Boolean haveTried = false;
		
		private PaymentService ()
		{
		}

		/**
		 * configs 渠道支付配置 
		 * 
		 * */
		internal PaymentService (PPConfigs configs, PaymentServiceListener paymentServiceListener)
		{
			this.configs = configs;
			this.paymentServiceListener = paymentServiceListener;
		}

		
		/**
		 快速支付接口
			payChannel     支付通道 可以直接传入支付渠道名称，如（综合支付）YEEPAY（所属渠道：IOS）YEEPAY_WEB，YEEPAY_H5
   		 */
		public void Pay (Renbemex.Enum.PayChannel payChannel, string udid, string userName, string gameRoleId, string productId ,object state ,Action<ServerResultMsg> callBack=null)
		{
			PaymentPluginBase paymentPlugin = PaymentPluginFactory.CreateInstance(payChannel);
			
			
			if(paymentPlugin != null){
				Dictionary<string, object> payChannelPara = new  Dictionary<string,object>();
				
				
				payChannelPara.Add("udid",udid);
				payChannelPara.Add("userName",userName);
				payChannelPara.Add("productId",productId);
				payChannelPara.Add("gameRoleId",gameRoleId);
				payChannelPara.Add("clientType",PPServiceManager.GetInstance().GetPPConfigs().clientType.ToString()); 
				payChannelPara.Add("gameName",PPServiceManager.GetInstance ().GetPPConfigs ().gameName);
				payChannelPara.Add("releaseChannel",PPServiceManager.GetInstance ().GetPPConfigs ().releaseChannel.ToString());
				payChannelPara.Add("payment_channel",payChannel.ToString());
				payChannelPara.Add("payChannel",payChannel.ToString());
				
				//初始化支付插件
				paymentPlugin.init(payChannelPara);
				//发起支付请求
				paymentPlugin.pay((returnMsg) =>{
					switch (returnMsg.returnCode) {
					case -2:
						break;
					case -1:
						break;
					case 0:
						break;
						
						
					}
					
					handleCallBack("Pay", returnMsg, state, callBack);
				});
			}else {
				throw new Exception("no payChannel found. not sopport");
			}
		}
		
		public void Pay(PayChannelProductInfo PayChannelProductInfo, string udid, string userName, string gameRoleId, object state, Action<ServerResultMsg> callBack){
			// The channel is stored as text and parsed by name; for example "ALIPAY_WEB" becomes
			// PayChannel.ALIPAY_WEB. Enum.Parse throws for a name that is not a PayChannel member.
			PayChannel payChannel = (PayChannel) System.Enum.Parse(typeof(PayChannel), PayChannelProductInfo.payChanelInfo.payChannel);
			Pay(payChannel, udid, userName, gameRoleId,PayChannelProductInfo.productId,state, callBack);
		}


		/**
		获取游戏的支付通道,在此方法内会发起一次请求。
		 */
		
		public void GetPayChannels (object state, Action<ServerResultMsg> callBack = null)
		{
			PayChanelInfos = new List<PayChanelInfo> ();
			String actionName = "getPayChannel";
			Dictionary<string, object> paras = new Dictionary<string, object>();
			paras.Add("gameName",configs.gameName);
			paras.Add("locale",configs.locale.ToString());
			ServerAction serverAction = new ServerAction();

			serverAction.DoAction(PPConfigs.PP_SERVER_URL, actionName, paras,(s) =>{
				// Throws when returnObjs is null.
				object obj = MiniJSON.Json.Deserialize(s.returnObjs.ToString());
				// Channels are added only when the payload is an object whose PAY_CHANNEL is a
				// string. Otherwise the list stays empty, but the callback still receives the raw
				// message.
				if(obj is Dictionary<string,object>){
					Dictionary<string,object> payChannels = obj as Dictionary<string,object>;
					if(payChannels.ContainsKey("PAY_CHANNEL") && payChannels["PAY_CHANNEL"] is String){
						IList results = MiniJSON.Json.Deserialize(payChannels["PAY_CHANNEL"] as String) as IList;
						foreach(Object c in results){
							Dictionary<string,object> channel = c as Dictionary<string,object>;
							PayChanelInfo  channelInfo = PayChanelInfo.DeserializeFromJsonStr(channel);
							PayChanelInfos.Add(channelInfo);
						}
					}
				}
				handleCallBack("GetPayChannels", s, state,callBack);
			});

		}
		
		/**
		 *  开放获取商品信息的方法。
		 * */
		public  void GetPayChannelProducts(string pcId,object state,  Action<ServerResultMsg> callBack = null){
			// Marks that a server request was started, so the immediate reply at the end is not
			// sent as well.
			bool requestSent  = false;
			// With no cached list, the first attempt fetches channels with its own callback, which
			// keeps the listener's channel notification from firing. It then calls this method
			// again with the original arguments. A second attempt that still finds null reports
			// -1.
			if(PayChanelInfos == null){ 
				if(haveTried == false){
					GetPayChannels(this,s=>{
						haveTried = true;
						GetPayChannelProducts(pcId,state, callBack);
					}
					               );
				}else
				handleCallBack ("GetPayChannelProducts", new ServerResultMsg (-1, "PayChanelInfos is null", "null"),
				               state, callBack);
			}else {
				haveTried = false;
				List<PayChannelProductInfo> returnObj = null;
				foreach (PayChanelInfo pi in PayChanelInfos) {
					// Only the first channel whose pcId matches is used. Its product list is
					// replaced by a new empty list, which the reply then fills.
					if (pi.pcId == pcId) {
						
						pi.PayChannelProductInfo = new List<PayChannelProductInfo> ();
						String actionName = "getPayChannelProduct";
						Dictionary<string, object> paras = new Dictionary<string, object> ();
						paras.Add ("gameName", configs.gameName);
						paras.Add ("pcId", pcId);
						ServerAction serverAction = new ServerAction ();
						
						requestSent = true;
						serverAction.DoAction (PPConfigs.PP_SERVER_URL, actionName, paras, (s) => {
							object obj = MiniJSON.Json.Deserialize (s.returnObjs.ToString ());
							if (obj is Dictionary<string,object>) {
								Dictionary<string,object> products = obj as Dictionary<string,object>;
								if (products.ContainsKey ("PRODUCTS") && products ["PRODUCTS"] is String) {
									IList results = MiniJSON.Json.Deserialize (products ["PRODUCTS"] as String) as IList;
									foreach (Object c in results) {
										Dictionary<string,object> product = c as Dictionary<string,object>;
										PayChannelProductInfo  productInfo = PayChannelProductInfo.DeserializeFromJsonStr (product);
										// Links each product back to its channel; Pay with a
										// PayChannelProductInfo reads the channel name through
										// this link.
										productInfo.payChanelInfo = pi;
										pi.PayChannelProductInfo.Add (productInfo);
									}
									returnObj = pi.PayChannelProductInfo;
								}
							}
							handleCallBack ("GetPayChannelProducts", s, state, callBack);
						});
						returnObj = pi.PayChannelProductInfo;
						
						break;
					}
				}
				
				// Every match sends a request, so reaching here means no cached channel has this
				// pcId. The caller gets the -1 result below right away.
				if (!requestSent) {
					if (returnObj != null) {
						handleCallBack ("GetPayChannelProducts", new ServerResultMsg (0, "", PayChannelProductInfo.Serialize (returnObj)),
						               state, callBack);
					} else
						handleCallBack ("GetPayChannelProducts", new ServerResultMsg (-1, "当前payChanel不包含此商品ID", ""),
						               state, callBack);
				} 
			}		}
		
		
		/*
		 * 这里处理所有的服务器端返回结果。
		 *     eventName 为发起请求时的方法名
		 *     serverResultMsg 返回的结果。
		 *     state 时间侦取器，默认是当前的实例。
		 *     callBack回调方法
		 * */
		public void handleCallBack (string eventName, ServerResultMsg serverResultMsg, object state, Action<ServerResultMsg> callBack)
		{
			
			// A callback from the caller always takes priority. If it is null and a listener
			// exists, the listener method for the event is wrapped with the state. If both are
			// missing, nothing is called.
			switch (eventName) {
			case "Pay":
				if (callBack == null && paymentServiceListener != null) {
					callBack = (msg)=>{
						paymentServiceListener.OnPayComplete(msg, state);
					};
				}
				break;
			case "GetPayChannels":
				if (callBack == null && paymentServiceListener != null) {
					callBack = (msg)=>{
						paymentServiceListener.onGetPayChannelsComplete(msg, state);
					};
				}
				break;
			case "GetPayChannelProducts":
				if (callBack == null && paymentServiceListener != null) {
					callBack = (msg)=>{
						paymentServiceListener.onGetPayChannelProductInfoComplete(msg, state);
					};
				}
				break;
			}
			if (callBack != null) {
				callBack (serverResultMsg);
			}
		}
	}
}
