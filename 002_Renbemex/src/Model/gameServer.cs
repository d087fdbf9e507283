/*
 * Reads one game server entry from a parsed JSON dictionary into thirteen string fields, one for
 * each JSON key of the same name.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Renbemex.Model
{
    /// <summary>
    /// Every field is a string, even the ports and userCount. Numeric JSON values arrive in their
    /// ToString form, so a port of 8080 is stored as "8080", and callers parse it when they need a
    /// number.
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
        /// Returns null for null input. A missing key gives an empty string rather than null, so
        /// callers can compare fields without null checks.
        /// </summary>
        public static gameServer DeserializeFromJsonStr(Dictionary<string, object> pd)
        {
            gameServer server = null;
            if (pd != null)
            {
                server = new gameServer();
                server.gsChatIp = (pd.ContainsKey("gsChatIp")) ? pd["gsChatIp"].ToString() : "";
                server.gsChatPort = (pd.ContainsKey("gsChatPort")) ? pd["gsChatPort"].ToString() : "";
                server.gsCreateDate = (pd.ContainsKey("gsCreateDate")) ? pd["gsCreateDate"].ToString() : "";
                server.gsDesc = (pd.ContainsKey("gsDesc")) ? pd["gsDesc"].ToString() : "";
                server.gsId = (pd.ContainsKey("gsId")) ? pd["gsId"].ToString() : "";
                server.gsIp = (pd.ContainsKey("gsIp")) ? pd["gsIp"].ToString() : "";
                server.gsName = (pd.ContainsKey("gsName")) ? pd["gsName"].ToString() : "";
                server.gsPlatform = (pd.ContainsKey("gsPlatform")) ? pd["gsPlatform"].ToString() : "";
                server.gsPort = (pd.ContainsKey("gsPort")) ? pd["gsPort"].ToString() : "";
                server.gsServiceType = (pd.ContainsKey("gsServiceType")) ? pd["gsServiceType"].ToString() : "";
                server.gsServiceUrl = (pd.ContainsKey("gsServiceUrl")) ? pd["gsServiceUrl"].ToString() : "";
                server.gsState = (pd.ContainsKey("gsState")) ? pd["gsState"].ToString() : "";
                server.userCount = (pd.ContainsKey("userCount")) ? pd["userCount"].ToString() : "";
            }
            return server;
        }
    }
}
