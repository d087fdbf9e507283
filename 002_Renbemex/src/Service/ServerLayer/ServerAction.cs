/*
 * Sends one named service call to a URL and passes the parsed reply to a callback. DoAction wraps
 * the parameters in a JSON envelope with the service name, posts it asynchronously through
 * HttpUtils, parses the response into a ServerResultMsg and stores it in serverResultMsg before
 * calling the callback. The services shown create a new ServerAction for each request.
 */
using System;
using System.Collections.Generic;
using Renbemex.Model;
using Renbemex.Utils;
namespace Renbemex.Service.ServerLayer
{
	public class ServerAction
	{
		protected ServerResultMsg serverResultMsg;

		/// <summary>
		/// Doubled braces are literal braces for string.Format. For example, getPayChannel with
		/// {"gameName":"g"} gives {"serviceName":"getPayChannel","callPara": {"gameName":"g"} }.
		/// </summary>
		public string callMessageTemplate = "{{\"serviceName\":\"{0}\",\"callPara\": {1} }}";

		protected delegate void ActionCallBack (ServerResultMsg msg);

		protected virtual string SerializeCallMesage (Dictionary<string, object> paras, string ActionName)
		{
			// Null parameters throw. A serialization error returns an empty string, and DoAction
			// still posts that.
			if (paras == null)
				throw new Exception ("please init the Action first");
			try {
				return string.Format (callMessageTemplate, ActionName, MiniJSON.Json.Serialize (paras));
			} catch {
				return "";
			}
		}

		protected virtual ServerResultMsg DeserializeResultMsg (string resultMessageString)
		{
			serverResultMsg = ServerResultMsg.DeserializeFromJsonStr (resultMessageString);
			return serverResultMsg;
		}

		public void DoAction (string url, string serviceName, Dictionary<string, object> paras, Action<ServerResultMsg> actionCallBack)
		{
			HttpUtils httpUtils = new HttpUtils ();
			string callMessage = SerializeCallMesage (paras, serviceName);
			httpUtils.HttpPostAsync (url, callMessage, (response) => {
				// The parsed reply is kept on the instance and then handed to the caller's
				// callback.
				DeserializeResultMsg (response);
				actionCallBack (serverResultMsg);
			});
		}
	}
}
