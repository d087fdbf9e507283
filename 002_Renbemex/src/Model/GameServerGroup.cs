/*
 * Builds a GameServerGroup from an already parsed JSON dictionary, copying the NEED_CAPTCHA,
 * SERVER_DISTRIBUTE and GAME_SERVER values as strings; the gameServers list is not filled here.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Renbemex.Model
{
    public class GameServerGroup
    {
        public String NEED_CAPTCHA;
        public String SERVER_DISTRIBUTE;
        public String GAME_SERVER;
        public List<gameServer> gameServers; 

        public static GameServerGroup DeserializeFromJsonStr(Dictionary<string, object> pd)
        {
            // A null dictionary gives null, a JSON number 1 is stored as "1", and a missing key
            // becomes an empty string.
            GameServerGroup gsg = null;
            if (pd != null)
            {
                gsg = new GameServerGroup();
                gsg.NEED_CAPTCHA = (pd.ContainsKey("NEED_CAPTCHA")) ? pd["NEED_CAPTCHA"].ToString() : "";
                gsg.SERVER_DISTRIBUTE = (pd.ContainsKey("SERVER_DISTRIBUTE")) ? pd["SERVER_DISTRIBUTE"].ToString() : "";
                gsg.GAME_SERVER = (pd.ContainsKey("GAME_SERVER")) ? pd["GAME_SERVER"].ToString() : "";
            }
            return gsg;
        }
    }
}
