/*
 * Signs in to Weibo through an Android bridge and posts through the Weibo web API. GetGetOAuth
 * stores the caller's callback and asks the Java side for OAuth. The reply arrives through the
 * controller's shared message delegate and is stored whole as the token. Share then sends that
 * token with the status text in a POST through requestAPI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renbemex.Plugin.InterFace;
using UnityEngine;
using MiniJSON;
using Renbemex.Model;
using System.Net.Security;
using Renbemex.Utils;

namespace Renbemex.Plugin
{
    public class WeiboPlugin : ISNSPlugin
    {
        /// <summary>
        /// Public cached instance. The private constructor leaves GetInstance as the only way to
        /// create it, so the handler is subscribed at creation.
        /// </summary>
        public static WeiboPlugin current;

        /// <summary>
        /// Null until GetGetOAuth sets it; the other two start as no-op lambdas so they can be
        /// invoked without a check.
        /// </summary>
        Action<string> GetGetOAuthCallBack;
        Action<string> ShareCallBack = (s) => { };
        Action<string> RequestAPIBack = (s) => { };

        private WeiboPlugin() { }
        
        public static WeiboPlugin GetInstance() 
        {
            if (current == null)
            {
                current = new WeiboPlugin();
                // Subscribes when the instance is created. callBack removes this subscription after
                // a matching message, and GetGetOAuth adds it again.
                PPServiceManagerController.Current.HanddelCallBackMessageDelegate += current.callBack;
            }
           return current;
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription whether or not one existed;
        /// removing an absent handler does nothing.
        /// </summary>
        public void GetGetOAuth(Action<string> action)
        {
            GetGetOAuthCallBack=action;
            PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= callBack;
            PPServiceManagerController.Current.HanddelCallBackMessageDelegate += callBack;
            AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityInterFace");
            AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
            string CALLBACK_METHOD = "WeiboPluginRequestOauth";
            // The last argument is the prefix the reply must start with for callBack to pick it
            // up.
            myObj.Call("WeiboPluginRequestOauth",AppKey,AppSecret,RedirectUri,CALLBACK_METHOD);
        }

        public void requestAPI(String APIurl, String method,Dictionary<String,String> param, Action<String> callBack)
        {
            StringBuilder paramBuilder=new StringBuilder();
            if (param!=null)
            {
                foreach (var p in param)
                {
                    // Keys and values are encoded, and every pair ends in '&', so the result ends
                    // with a trailing '&'.
                    paramBuilder.Append(System.Net.WebUtility.UrlEncode(p.Key)).Append("=").Append(System.Net.WebUtility.UrlEncode(p.Value)).Append("&");
                }
            }
            HttpUtils hu = new HttpUtils();
            // Case is ignored, so only some form of "post" sends a body and every other method is
            // sent as GET.
            if (method.ToLower()=="post")
            {
                hu.HttpPostAsync(APIurl,paramBuilder.ToString(),callBack);
            }
            else
            {
                if (APIurl.Contains("?"))
                {
                    APIurl = APIurl + "&";
                }
                else 
                {
                    APIurl = APIurl + "?"; 
                }
                // Only the base URL is escaped here; the parameters appended after it are
                // already encoded.
                APIurl = Uri.EscapeUriString(APIurl);
                hu.HttpGetAsync(APIurl + paramBuilder.ToString(), callBack);   
            }
        }

        /// <summary>
        /// Sent as a form body like access_token=...&amp;status=hello+world&amp;, with the message
        /// encoded by requestAPI.
        /// </summary>
        public override void Share(string message, Action<string> Callback)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("access_token", token);
            dict.Add("status", message);
            string url = "https://api.weibo.com/2/statuses/update.json";
            requestAPI(url, "post", dict, Callback);
        }

        private void callBack(string s)
        {
            try
            {
                if (s.StartsWith("WeiboPluginRequestOauth"))
                {
                    // Unlike the VK reply, nothing is split: for WeiboPluginRequestOauthabc the
                    // whole remainder abc becomes the token.
                    string jsonString = s.Remove(0, "WeiboPluginRequestOauth".Length);
                    token = (jsonString);
                    if (GetGetOAuthCallBack!=null)
                    {
                        GetGetOAuthCallBack(jsonString);
                    }
                    // Unsubscribes after the OAuth reply; a second GetGetOAuth subscribes again.
                    PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= this.callBack;
                }
                else if (s.StartsWith("WeiboShare")) 
                {
                    // Unsubscribes before invoking, so the handler stays removed even if the
                    // callback throws.
                    PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= this.callBack;
                    string jsonString = s.Remove(0, "WeiboShare".Length);
                    ShareCallBack(jsonString);
                }
                else if (s.StartsWith("WeiboRequestAPI")) 
                {
                    PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= this.callBack;
                    string jsonString = s.Remove(0, "WeiboRequestAPI".Length);
                    RequestAPIBack(jsonString);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so later subscribers still receive the
                // message.
                UnityEngine.Debug.Log(e.Message);
            }
            
        }
    }
}
