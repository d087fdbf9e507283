/*
 * Maps a pay channel record between a parsed JSON dictionary and this class.
 * DeserializeFromJsonStr reads one dictionary into an instance, and Serialize writes a list of
 * instances as a JSON array of objects with the same nine keys. Each element of parsed Serialize
 * output is a dictionary that DeserializeFromJsonStr can read back. Neither method reads or writes
 * the PayChannelProductInfo list.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Renbemex.Model
{
    public class PayChanelInfo
    {
        public String appId;
        public String createTime;
        public String gId;
        public String payChannel;
        public String payType;
        public String pcId;
        public String pcState;
        public String publicKey;
        public String secretKey;
        public List<PayChannelProductInfo> PayChannelProductInfo;

        /// <summary>
        /// Returns null for a null dictionary. Every present value goes through ToString and every
        /// missing key becomes an empty string, so no field is left null.
        /// </summary>
        public static PayChanelInfo DeserializeFromJsonStr(Dictionary<string, object> pd)
        {
            PayChanelInfo pcInfo = null;
            if (pd != null)
            {
                pcInfo = new PayChanelInfo();
                pcInfo.appId = (pd.ContainsKey("appId")) ? pd["appId"].ToString() : "";
                pcInfo.createTime = (pd.ContainsKey("createTime")) ? pd["createTime"].ToString() : "";
                pcInfo.gId = (pd.ContainsKey("gId")) ? pd["gId"].ToString() : "";
                pcInfo.payChannel = (pd.ContainsKey("payChannel")) ? pd["payChannel"].ToString() : "";
                pcInfo.payType = (pd.ContainsKey("payType")) ? pd["payType"].ToString() : "";
                pcInfo.pcId = (pd.ContainsKey("pcId")) ? pd["pcId"].ToString() : "";
                pcInfo.pcState = (pd.ContainsKey("pcState")) ? pd["pcState"].ToString() : "";
                pcInfo.publicKey = (pd.ContainsKey("publicKey")) ? pd["publicKey"].ToString() : "";
                pcInfo.secretKey = (pd.ContainsKey("secretKey")) ? pd["secretKey"].ToString() : "";
            }
            return pcInfo;
        }

        /// <summary>
        /// Builds one dictionary per entry in list order and hands the list to MiniJSON; one entry
        /// with appId "a1" yields an array holding one object whose appId is "a1".
        /// </summary>
        public static String Serialize(List<PayChanelInfo> pinfos)
        {
            List<Dictionary<string,object>> pinfosDict=new List<Dictionary<string,object>>();
            foreach (var pinfo in pinfos)
            {
                Dictionary<string, object> pd = new Dictionary<string, object>();
                if (pinfos != null)
                {
                    pd.Add("appId", pinfo.appId);
                    pd.Add("createTime", pinfo.createTime);
                    pd.Add("gId", pinfo.gId);
                    pd.Add("payChannel", pinfo.payChannel);
                    pd.Add("payType", pinfo.payType);
                    pd.Add("pcId", pinfo.pcId);
                    pd.Add("pcState", pinfo.pcState);
                    pd.Add("publicKey", pinfo.publicKey);
                    pd.Add("secretKey", pinfo.secretKey);
                    pinfosDict.Add(pd);
                }
            }
            return MiniJSON.Json.Serialize(pinfosDict);           
        }
    }
}
