/*
 * Fetches the game-server list for the configured game and locale and keeps the parsed result in
 * gameServerGroup. GetLoginGameServers posts a getLoginGameServers action with the game name,
 * locale and device UDID. The reply goes to handleCallBack, which first parses the payload into
 * gameServerGroup. It then notifies the caller's callback or, when none was given, the listener's
 * OnGetLoginGameServersComplete, passing the caller's state.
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
	/// <summary>
	/// Gs service. 游戏服务器服务
	/// </summary>
	public class GSService:IGSService
	{
		private GSServiceListener gsServiceListener;
		private PPConfigs configs;
		/// <summary>
		/// Set from each reply whose payload is not the text "null". Because parse errors are
		/// caught and ignored, a failure partway can leave it holding a new group whose gameServers
		/// list is missing or incomplete.
		/// </summary>
		public GameServerGroup gameServerGroup;
		private GSService ()
		{
		}
		
		/// <summary>
		/// The constructor PPServiceManager.InitGSService calls, sharing the manager's
		/// configuration.
		/// </summary>
		internal GSService (PPConfigs configs, GSServiceListener gsServiceListener)
		{
			this.configs = configs;
			this.gsServiceListener = gsServiceListener;
		}

		public void GetLoginGameServers(object state, Action<ServerResultMsg> callBack){
			
			Dictionary<string, object> paras = new Dictionary<string, object>();
			paras.Add("gameName", configs.gameName);
			paras.Add("locale", configs.locale.ToString());
			paras.Add("udid", new SysUtils().getDeviceInfo().UDID);
			
			ServerAction action = new ServerAction();
			action.DoAction(PPConfigs.PP_SERVER_URL,"getLoginGameServers", paras, (smg)=>{
				handleCallBack("getLoginGameServers", smg,state,callBack);
			});
		}
		
		/**
		 * 这里处理所有的服务器端返回结果。
		 *     eventName 为发起请求时的方法名
		 *     serverResultMsg 返回的结果。
		 *     state 时间侦取器，默认是当前的实例。
		 *     callBack回调方法
		 * */
		public void handleCallBack (string eventName, ServerResultMsg serverResultMsg, object state, Action<ServerResultMsg> callBack )
		{
			// Only getLoginGameServers gets special handling; for any other name the callBack
			// passed in is called unchanged.
			switch (eventName) {
			case "getLoginGameServers":
				Action<ServerResultMsg> notify = callBack;
				if(notify == null ){
					notify = (msg)=>{
						if (gsServiceListener != null) {
							gsServiceListener.OnGetLoginGameServersComplete(msg,state);
						} 
					};
				}
				
				// callBack is replaced by the parser and notify is appended with +=. The multicast
				// delegate therefore fills gameServerGroup before the caller or listener sees the
				// message.
				callBack = (smg)=>{
					// The server sends the literal text "null" when there is no payload; this
					// compares against that text, not a null reference.
					if(smg.returnObjs != "null"){
						//处理下游戏服务器。
						try{
							object deserializedObj = MiniJSON.Json.Deserialize(smg.returnObjs);
							gameServerGroup = GameServerGroup.DeserializeFromJsonStr (deserializedObj as Dictionary<string,object>);
							// GAME_SERVER holds a JSON array encoded as a string, so it is parsed
							// a second time here into one gameServer per element.
							IList resultArray =  MiniJSON.Json.Deserialize(gameServerGroup.GAME_SERVER) as IList;
							
							gameServerGroup.gameServers = new List<gameServer>();
							foreach(object gameServerObj in resultArray){
								Dictionary<string,object> gameServerDic = gameServerObj as Dictionary<string,object>;
								gameServerGroup.gameServers.Add(gameServer.DeserializeFromJsonStr(gameServerDic));
							}
						}catch(Exception){
							
						}
					}
				};
				callBack += notify;
				break;
			}
			
			if(callBack != null ){
				callBack(serverResultMsg);
			}
		}
	}
}
