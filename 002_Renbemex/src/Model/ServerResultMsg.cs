/*
 * Parses a server reply string into a return code, a message and two payload fields. The payloads
 * are kept as JSON text, so callers parse them again into their own model types.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Renbemex.Model
{
    /// <summary>
    /// 服务器返回对象
    /// </summary>
    public class ServerResultMsg
    {
        public int returnCode;
        public String returnMsg;
        public String returnObjs;
        public String returnObj;

        public ServerResultMsg() { }

        public ServerResultMsg(int returnCode, String returnMessage, String returnObjs)
        {
            this.returnCode = returnCode;
            this.returnMsg = returnMessage;
            this.returnObjs = returnObjs;
        }

        /// <summary>
        /// 从字符串解析对象
        /// </summary>
        /// <param name="resultMessageString"></param>
        /// <returns></returns>
        public static ServerResultMsg DeserializeFromJsonStr(String resultMessageString)
        {
            // These defaults come back unchanged when the text is not a JSON object, such as an
            // array or text that fails to parse.
            ServerResultMsg srm = new ServerResultMsg(-1, "unexpect exception", "");
            Dictionary<string, object> pd = MiniJSON.Json.Deserialize(resultMessageString) as Dictionary<string, object>;
            if (pd != null)
            {
                // A missing returnCode becomes -1; a JSON number 0 is read as "0" and parsed to 0.
                srm.returnCode = int.Parse((pd.ContainsKey("returnCode")) ? pd["returnCode"].ToString() : "-1");
                srm.returnMsg = (pd.ContainsKey("returnMsg")) ? pd["returnMsg"].ToString() : "";
                // Re-serializes the nested value, so {"returnObj":{"a":1}} stores the text
                // {"a":1}.
                srm.returnObj = (pd.ContainsKey("returnObj")) ? Json.Serialize(pd["returnObj"]) : "";
                srm.returnObjs = (pd.ContainsKey("returnObjs")) ? Json.Serialize(pd["returnObjs"]) : "";
            }
            return srm;
        }
    }
}
