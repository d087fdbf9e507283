using System;
using System.Collections.Generic;
using Renbemex.Model;
using Renbemex.Service.Listener;
using Renbemex.Service.ServerLayer;

namespace Renbemex.Service
{
	/// <summary>
	/// The passport user: signs in to the game with a social network's account, and binds or unbinds
	/// such an account to a passport user, through the platform server.
	/// </summary>
	public class UserService
	{
		private PPConfigs configs;
		private UserServiceListener userServiceListener;

		/// <summary>The user that the last successful LoginGame signed in; null before.</summary>
		public Renbemex.Model.UserInfo UserInfo { get; private set; }

		internal UserService(PPConfigs configs, UserServiceListener userServiceListener)
		{
			this.configs = configs;
			this.userServiceListener = userServiceListener;
		}

		/// <summary>snsName is "facebook", "vk" or "weibo"; the answer's returnObjs is the passport.</summary>
		public void LoginGame(string snsUserId, string snsName, string accessToken, object state, Action<ServerResultMsg> callBack)
		{
			Dictionary<string, object> paras = new Dictionary<string, object>();
			paras.Add("gameName", configs.gameName);
			paras.Add("snsName", snsName);
			paras.Add("snsUserId", snsUserId);
			paras.Add("accessToken", accessToken);
			new ServerAction().DoAction(PPConfigs.PP_SERVER_URL, "loginGame", paras, (msg) => {
				if (msg.returnCode == 0)
					UserInfo = Renbemex.Model.UserInfo.DeserializeFromJsonStr(msg.returnObjs);
				callBack(msg);
			});
		}

		/// <summary>bindFlag binds the social account to the passport user, or unbinds it.</summary>
		public void ThirdPartyBind(string gameName, string udid, string userName, string password, string snsName, string snsUserId, string accessToken, string bindFlag, object state, Action<ServerResultMsg> callBack)
		{
			Dictionary<string, object> paras = new Dictionary<string, object>();
			paras.Add("gameName", gameName);
			paras.Add("udid", udid);
			paras.Add("userName", userName);
			paras.Add("password", password);
			paras.Add("snsName", snsName);
			paras.Add("snsUserId", snsUserId);
			paras.Add("accessToken", accessToken);
			paras.Add("bindFlag", bindFlag);
			new ServerAction().DoAction(PPConfigs.PP_SERVER_URL, "thirdPartyBind", paras, callBack);
		}
	}
}
