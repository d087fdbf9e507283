using System;
using System.Collections.Generic;
using MiniJSON;

namespace Renbemex.Model
{
    /// <summary>
    /// Every field is kept as a string, whatever its JSON type.
    /// </summary>
    public class gameServer
    {
        public String gsChatIp;
        public String gsChatPort;
        public String gsCreateDate;
        public String gsDesc;
        public String gsId;
        public String gsIp;
        public String gsName;
        public String gsPlatform;
        public String gsPort;
        public String gsServiceType;
        public String gsServiceUrl;
        public String gsState;
        public String userCount;

        /// <summary>
        /// Returns null for null input; a missing key becomes an empty string.
        /// </summary>
        public static gameServer DeserializeFromJsonStr(Dictionary<string, object> pd)
        {
            gameServer pcInfo = null;
            if (pd != null)
            {
                pcInfo = new gameServer();
                // A key that is present with a JSON null value throws a NullReferenceException on
                // ToString.
                pcInfo.gsChatIp = (pd.ContainsKey("gsChatIp")) ? pd["gsChatIp"].ToString() : "";
                pcInfo.gsChatPort = (pd.ContainsKey("gsChatPort")) ? pd["gsChatPort"].ToString() : "";
                pcInfo.gsCreateDate = (pd.ContainsKey("gsCreateDate")) ? pd["gsCreateDate"].ToString() : "";
                pcInfo.gsDesc = (pd.ContainsKey("gsDesc")) ? pd["gsDesc"].ToString() : "";
                pcInfo.gsId = (pd.ContainsKey("gsId")) ? pd["gsId"].ToString() : "";
                pcInfo.gsIp = (pd.ContainsKey("gsIp")) ? pd["gsIp"].ToString() : "";
                pcInfo.gsName = (pd.ContainsKey("gsName")) ? pd["gsName"].ToString() : "";
                pcInfo.gsPlatform = (pd.ContainsKey("gsPlatform")) ? pd["gsPlatform"].ToString() : "";
                pcInfo.gsPort = (pd.ContainsKey("gsPort")) ? pd["gsPort"].ToString() : "";
                pcInfo.gsServiceType = (pd.ContainsKey("gsServiceType")) ? pd["gsServiceType"].ToString() : "";
                pcInfo.gsServiceUrl = (pd.ContainsKey("gsServiceUrl")) ? pd["gsServiceUrl"].ToString() : "";
                pcInfo.gsState = (pd.ContainsKey("gsState")) ? pd["gsState"].ToString() : "";
                // userCount is kept as text; callers parse it if they need a number.
                pcInfo.userCount = (pd.ContainsKey("userCount")) ? pd["userCount"].ToString() : "";
            }
            return pcInfo;
        }
    }
}
