using LitJson;

namespace Renbemex
{
	/// <summary>
	/// The publisher's passport (account) server. Each call posts {"serviceName", "callPara"} to
	/// the passport address from config.cfg, as the SDK's services do; the reply holds returnCode
	/// ("0" when done, else the code of the refusal) and returnObjs.
	/// </summary>
	public static class PassPort
	{
		public delegate void OnCallback(CallbackData callback);

		private static void Call(string serviceName, JsonData callPara, OnCallback callback)
		{
			JsonData message = new JsonData();
			message["serviceName"] = serviceName;
			callPara["gameName"] = GameClient.Instance.m_strGameName;
			callPara["udid"] = GameClient.Instance.UDID;
			callPara["locale"] = GameClient.Instance.m_strLocale;
			message["callPara"] = callPara;
			HttpClient.Instance.RequestUrlJson(GameClient.Instance.m_strPassPortLoginURL + RenbemexSDK.sm_pp_server, message, delegate(JsonData ret)
			{
				CallbackData data = new CallbackData();
				// No reply leaves res at -1, the network error.
				if (ret != null)
				{
					data.res = 0;
					data.data = ret;
				}
				callback(data);
			});
		}

		private static JsonData Para(params string[] pairs)
		{
			JsonData para = new JsonData();
			para.SetJsonType(JsonType.Object);
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				para[pairs[i]] = pairs[i + 1];
			}
			return para;
		}

		/// <summary>
		/// The guest account of this phone; a new phone gets one made on the first call. Its user
		/// is stored here, since the guest login goes on to the game server straight away.
		/// </summary>
		public static void LoginByUdid(OnCallback callback)
		{
			Call("loginByUdid", Para(), delegate(CallbackData data)
			{
				if (data.Success && data.data["returnCode"].Equals("0") && data.data.Contains("returnObjs") && data.data["returnObjs"] != null)
				{
					UserPassportData.writePassPort(data.data["returnObjs"].ToJson());
				}
				callback(data);
			});
		}

		public static void LoginByUserName(string userName, string password, OnCallback callback)
		{
			Call("loginByUserName", Para("userName", userName, "password", password), callback);
		}

		/// <summary>returnObjs: NEED_CAPTCHA ("Y" or "N"), GAME_SERVER (the servers as JSON text) and RECOMMENT_SERVER_ID.</summary>
		public static void GetServerList(OnCallback callback)
		{
			Call("getServerList", Para(), callback);
		}

		public static void CheckCaptcha(string challenge, string response, OnCallback callback)
		{
			Call("checkCaptcha", Para("challenge", challenge, "response", response), callback);
		}

		/// <summary>returnCode "0": the name is taken; "90204": free; "90405": free, but this phone already has an account.</summary>
		public static void CheckGameActivatedByUdid(string userName, OnCallback callback)
		{
			Call("checkGameActivatedByUdid", Para("userName", userName), callback);
		}

		public static void RegistUserName(string userName, string password, string serverID, string challenge, string captcha, OnCallback callback)
		{
			Call("registUserName", Para("userName", userName, "password", password, "serverId", serverID, "challenge", challenge, "captcha", captcha), callback);
		}

		public static void ForgetPwd(string userName, OnCallback callback)
		{
			Call("forgetPwd", Para("userName", userName), callback);
		}

		public static void ChangePwd(string userName, string oldPassword, string newPassword, OnCallback callback)
		{
			Call("changePwd", Para("userName", userName, "oldPassword", oldPassword, "newPassword", newPassword), callback);
		}

		public static void BindEmailOutGame(string userName, string password, string email, OnCallback callback)
		{
			Call("bindEmailOutGame", Para("userName", userName, "password", password, "email", email), callback);
		}

		/// <summary>Pays with a prepaid card through YeePay: card number, password and amount.</summary>
		public static void YiBaoPay(string cardNo, string cardPassword, string amount, string productId, string productName, OnCallback callback)
		{
			Call("yiBaoPay", Para("cardNo", cardNo, "cardPwd", cardPassword, "amount", amount, "productId", productId, "productName", productName), callback);
		}
	}
}
