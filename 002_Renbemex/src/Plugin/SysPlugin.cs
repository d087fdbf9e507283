/*
 * Implements the system plugin interface with fixed or empty results. The device info JSON carries
 * constant address and country values plus the Unity device id, and most other members do nothing.
 * The JSON keys match the ones DeviceInfo.DeserializeFromJsonStr reads.
 */
using System;
using System.Collections.Generic;
using Renbemex.Enum;

namespace Renbemex.Plugin
{
    public class SysPlugin :Renbemex.Plugin.InterFace.ISysPlugin
    {
        public static Action<string> OnClickMenu;

        public string GetDeviceInfoJsonString()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("IPAddress", "127.0.0.1");
            dict.Add("CarrierCountryCode", "86");
            dict.Add("MacAddress", "null");
            dict.Add("UDID", getDeviceUniqueId());
            dict.Add("PackageInfo", getPackageInfo());
            return MiniJSON.Json.Serialize(dict);
        }
        private string getPackageInfo() 
        {
            return "";
        }
        /// <summary>
        /// Falls back to NOTFOUNDUDID when Unity reports no identifier, so a returned UDID is never
        /// null.
        /// </summary>
        private string getDeviceUniqueId()
        {
            string deviceUniqueId = null;
            try { deviceUniqueId = UnityEngine.SystemInfo.deviceUniqueIdentifier; }
            finally
            {
                if (deviceUniqueId == null)
                {
                    deviceUniqueId = "NOTFOUNDUDID";    
                }
            }
            return deviceUniqueId;
        }

        public void UploadImageFromLib(string toUrl, string fieldName, string fileType, Action<string> callback)
        {
            // Performs no upload and calls callback at once with an empty string, so callers still
            // get exactly one reply.
            callback("");
        }

        public bool IsPlayingMusic()
        {
            // Always reports that no music is playing.
            return false;  
        }

        public void StopPlayMusic()
        {
        }

        public void InputText(string msg, int width, int height, int left, int top)
        {
        }

        public void InputText(OrientationType o, string msg, int width, int height, int left, int top, Action<string> callBack)
        {
        }

        public void InputText(Renbemex.Enum.OrientationType o, string msg, int width, int height, int left, int top, Action<string> callBack, Action<bool> keyboardStatusChange)
        {
        }

        public void hideInputPanel()
        {
        }

        public void InputText(Renbemex.Enum.OrientationType o, string msg, int width, int height, int left, int top, string OKBtn, string cancelBtn, Action<string> callBack, Action<bool> keyboardStatusChange)
        {
        }

        public void LaunchURL(string url)
        {
        }

        public void InputText(Renbemex.Enum.OrientationType o, string msg, int width, int height, int left, int top, string OKBtn, string cancelBtn, Action<string> callBack, Action<int> cancel, Action<bool> keyboardStatusChange)
        {
        }
       

        public void setShareData(string title, string url, string content)
        {
        }

        public void SetMenu(string Name)
        {
        }
    }
}
