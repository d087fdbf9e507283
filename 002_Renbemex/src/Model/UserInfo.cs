/*
 * Builds a UserInfo from parsed JSON. The string overload parses the text with MiniJSON and passes
 * the resulting dictionary to the dictionary overload. That overload copies each of the twelve
 * known keys into the field of the same name as a string. A missing key becomes an empty string,
 * and a null dictionary gives a null result.
 */
using System.Collections.Generic;

namespace Renbemex.Model
{
	public class UserInfo
	{
		public string userName;
		public string timestamp;
		public string GS_IP;
		public string GS_PORT;
		public string U_ID;
		public string key ;
		public string G_TYPE ;
		public string GS_NAME ;
		public string GS_CHAT_IP ;
		public string GS_CHAT_PORT;
		public string GS_DESC;
		public string GS_ID;
		
		

		/// <summary>
		/// Each value that is present is turned into text with ToString, so a numeric value arrives
		/// as its string form. Keys the class does not list are ignored.
		/// </summary>
		public static UserInfo DeserializeFromJsonStr (Dictionary<string, object> userInfoDic)
		{
			UserInfo returnObj = null;
			if (userInfoDic != null) {
				returnObj = new UserInfo () {
					userName = userInfoDic.ContainsKey ("userName") ? userInfoDic ["userName"].ToString () : "",
					timestamp = userInfoDic.ContainsKey ("timestamp") ? userInfoDic ["timestamp"].ToString () : "",
					GS_IP = userInfoDic.ContainsKey ("GS_IP") ? userInfoDic ["GS_IP"].ToString () : "",
					GS_PORT = userInfoDic.ContainsKey ("GS_PORT") ? userInfoDic ["GS_PORT"].ToString () : "",
					U_ID = userInfoDic.ContainsKey ("U_ID") ? userInfoDic ["U_ID"].ToString () : "",
					key = userInfoDic.ContainsKey ("key") ? userInfoDic ["key"].ToString () : "",
					G_TYPE = userInfoDic.ContainsKey ("G_TYPE") ? userInfoDic ["G_TYPE"].ToString () : "",
					GS_NAME = userInfoDic.ContainsKey ("GS_NAME") ? userInfoDic ["GS_NAME"].ToString () : "",
					GS_CHAT_IP = userInfoDic.ContainsKey ("GS_CHAT_IP") ? userInfoDic ["GS_CHAT_IP"].ToString () : "",
					GS_CHAT_PORT = userInfoDic.ContainsKey ("GS_CHAT_PORT") ? userInfoDic ["GS_CHAT_PORT"].ToString () : "",
					GS_DESC = userInfoDic.ContainsKey ("GS_DESC") ? userInfoDic ["GS_DESC"].ToString () : "",
					GS_ID = userInfoDic.ContainsKey("GS_ID") ? userInfoDic ["GS_ID"].ToString () : ""
				};
			}
			return returnObj;
		}

		public static UserInfo DeserializeFromJsonStr (string userInfoJsonStr)
		{
			// If the text does not parse to a JSON object, the as cast yields null and the call
			// below returns null instead of throwing.
			Dictionary<string,object> userInfoDic = MiniJSON.Json.Deserialize (userInfoJsonStr) as Dictionary<string,object>;
			return DeserializeFromJsonStr (userInfoDic);
		}
	
	}
}
