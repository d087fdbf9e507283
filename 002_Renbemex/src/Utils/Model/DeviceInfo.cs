/*
 * Parses a device info JSON string, using the keys SysPlugin writes, into five string fields.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Renbemex.Utils.Model
{
    public class DeviceInfo
    {
        public String IPAddress;
        public String MacAddress;
        public String CarrierCountryCode;
        public String UDID;
        public String PackageInfo;

        public static DeviceInfo DeserializeFromJsonStr(String DeviceInfoStr) {
            DeviceInfo di = new DeviceInfo();
            Dictionary<string, object> pd = MiniJSON.Json.Deserialize(DeviceInfoStr)as Dictionary<string, object>;
            if (pd!=null)
            {
                di.IPAddress = (pd.ContainsKey("IPAddress")) ? pd["IPAddress"].ToString() : "127.0.0.1";
                di.MacAddress = (pd.ContainsKey("MacAddress")) ? pd["MacAddress"].ToString() : "";
                di.CarrierCountryCode = (pd.ContainsKey("CarrierCountryCode")) ? pd["CarrierCountryCode"].ToString() : "";
                di.UDID = (pd.ContainsKey("UDID")) ? pd["UDID"].ToString() : "";
                di.PackageInfo = (pd.ContainsKey("PackageInfo")) ? pd["PackageInfo"].ToString() : "";
            }
            return di;
        }
    }
}
