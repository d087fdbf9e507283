/*
 * Maps a pay channel product record between a parsed JSON dictionary and this class, in the same
 * way as PayChanelInfo. DeserializeFromJsonStr reads one dictionary into an instance. Serialize
 * writes a list as a JSON array of objects with the same nine keys, which DeserializeFromJsonStr
 * can read back element by element. Neither method reads or writes the payChanelInfo link.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Renbemex.Model
{
    public class PayChannelProductInfo
    {
        /// <summary>
        /// Link to the owning channel; callers set it, since neither method here does.
        /// </summary>
        public PayChanelInfo payChanelInfo;
        public String gpId;
        public String productCreateDate;
        public String productDefaultCurrency;
        public String productDefaultPrice;
        public String productId;
        public String productName;
        public String productPoint;
        public String productState;
        public String productType;

        /// <summary>
        /// Null input gives null. Each present key is copied with ToString, so a price given as the
        /// JSON number 6 is stored as "6", and each missing key becomes an empty string.
        /// </summary>
        public static PayChannelProductInfo DeserializeFromJsonStr(Dictionary<string, object> pd)
        {
            PayChannelProductInfo pcpInfo = null;
            if (pd != null)
            {
                pcpInfo = new PayChannelProductInfo();
                pcpInfo.gpId = (pd.ContainsKey("gpId")) ? pd["gpId"].ToString() : "";
                pcpInfo.productCreateDate = (pd.ContainsKey("productCreateDate")) ? pd["productCreateDate"].ToString() : "";
                pcpInfo.productDefaultCurrency = (pd.ContainsKey("productDefaultCurrency")) ? pd["productDefaultCurrency"].ToString() : "";
                pcpInfo.productDefaultPrice = (pd.ContainsKey("productDefaultPrice")) ? pd["productDefaultPrice"].ToString() : "";
                pcpInfo.productId = (pd.ContainsKey("productId")) ? pd["productId"].ToString() : "";
                pcpInfo.productName = (pd.ContainsKey("productName")) ? pd["productName"].ToString() : "";
                pcpInfo.productPoint = (pd.ContainsKey("productPoint")) ? pd["productPoint"].ToString() : "";
                pcpInfo.productState = (pd.ContainsKey("productState")) ? pd["productState"].ToString() : "";
                pcpInfo.productType = (pd.ContainsKey("productType")) ? pd["productType"].ToString() : "";
            }
            return pcpInfo;
        }


        /// <summary>
        /// Keeps list order: entries A then B become a two-object array with A first.
        /// </summary>
        public static String Serialize(List<PayChannelProductInfo> pinfos)
        {
            List<Dictionary<string, object>> pinfosDict = new List<Dictionary<string, object>>();
            foreach (var pinfo in pinfos)
            {
                Dictionary<string, object> pd = new Dictionary<string, object>();
                if (pinfos != null)
                {
                    pd.Add("gpId", pinfo.gpId);
                    pd.Add("productCreateDate", pinfo.productCreateDate);
                    pd.Add("productDefaultCurrency", pinfo.productDefaultCurrency);
                    pd.Add("productDefaultPrice", pinfo.productDefaultPrice);
                    pd.Add("productId", pinfo.productId);
                    pd.Add("productName", pinfo.productName);
                    pd.Add("productPoint", pinfo.productPoint);
                    pd.Add("productState", pinfo.productState);
                    pd.Add("productType", pinfo.productType);
                    pinfosDict.Add(pd);
                }
            }
            return MiniJSON.Json.Serialize(pinfosDict);
        }
    }
}
