/*
 * Bridges a platform SDK on Android. Each public method looks up the static current object of a
 * Java class and calls a method on it by name, and results come back as prefixed strings through
 * PPServiceManagerController. GetInstance creates the single instance and subscribes its handler
 * once, and init stores the callback object that the handler reports to. init has to run before
 * any result arrives, since the handler calls that object.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Renbemex.Plugin
{
    public class UnityMhPlatform
    {
        /// <summary>
        /// Cached instance. Only creation through GetInstance subscribes the handler, so an
        /// instance made with new directly receives no messages.
        /// </summary>
        public static UnityMhPlatform current=null;

        public static UnityMhPlatform GetInstance() 
        {
            if (current==null)
            {
                current = new UnityMhPlatform();
                PPServiceManagerController.Current.HanddelCallBackMessageDelegate += current.callBack;
            }
            return current;
        }

        /// <summary>
        /// Stores the callback object first so it is in place for any reply, then passes appid and
        /// appkey to the Java mhPlatformInit.
        /// </summary>
        public void init(string appid,string appkey, MHPlatformCallBack mhPlatformCallBack)
        {
            this.mhPlatformCallBack = mhPlatformCallBack;
            AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityMhPlatform");
            AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
            myObj.Call("mhPlatformInit", appid, appkey);

        }

        private MHPlatformCallBack mhPlatformCallBack;

        /// <summary>
        /// The shared delegate delivers every message, including those meant for other plugins.
        /// This handler acts only on its four prefixes and ignores the rest. Exceptions, such as a
        /// message arriving before init set the callback object, are logged.
        /// </summary>
        private void callBack(string s) {
            try
            {
                if (s.StartsWith("handleLoginResult"))
                {
                    // For handleLoginResult{"uid":"42","username":"u1"} the text after the prefix
                    // parses to uid "42" and username "u1"; a payload that is not a JSON object
                    // skips the login callback.
                    string jsonString = s.Remove(0, "handleLoginResult".Length);
                    Dictionary<string, object> pd = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;
                    if (pd != null)
                    {
                        string uid = (pd.ContainsKey("uid")) ? pd["uid"].ToString() : "";
                        string username = (pd.ContainsKey("username")) ? pd["username"].ToString() : "";
                        this.mhPlatformCallBack.handleLoginResult(uid,username);
                    }
                }
                else if (s.StartsWith("quitMHPlatform"))
                {
                    this.mhPlatformCallBack.quitMHPlatform();
                }
                else if (s.StartsWith("handlePaymentResult"))
                {
                    string jsonString = s.Remove(0, "handlePaymentResult".Length);
                    // Only the prefix decides this call; the payment callback takes no arguments.
                    this.mhPlatformCallBack.handlePaymentResult();
                }
                else if (s.StartsWith("handleUserLogout"))
                {
                    string jsonString = s.Remove(0, "handleUserLogout".Length);
                    this.mhPlatformCallBack.handleUserLogout();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
            }
        }

        public void mhPlatformLogin()
        {
            AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityMhPlatform");
            AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
            myObj.Call("mhPlatformLogin");
        }

        /// <summary>
        /// 用户支付
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="gameid"></param>
        /// <param name="serverid"></param>
        /// <param name="mark"></param>
        public void mhPlatformPayment(string subject, string gameid, string serverid, string mark)
        {
            AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityMhPlatform");
            AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
            myObj.Call("mhPlatformPayment", subject, gameid, serverid, mark);
        }

        /// <summary>
        /// 用户切换账号
        /// </summary>
        public void mhPlatformChangeUser()
        {
            AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityMhPlatform");
            AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
            myObj.Call("mhPlatformChangeUser");
        }

        /// <summary>
        /// 用户退出登录 
        /// </summary>
        public void mhPlatformLogout()
        {
            AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityMhPlatform");
            AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
            myObj.Call("mhPlatformLogout");
        }
    }
}
