/*
 * Signs in to VK through an Android bridge and calls VK web API methods over HTTP. GetGetOAuth
 * subscribes to the controller's message delegate and asks the Java side for OAuth. The reply
 * handler stores the token, user id and expiry, then passes the raw reply on. Share and requestAPI
 * use the stored token to send requests through HttpUtils, whose callbacks receive the responses.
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
    public class VKPlugin: ISNSPlugin
    {
        private static VKPlugin current;
        
        /// <summary>
        /// Set from the OAuth reply; Share puts user_id in the owner_id parameter.
        /// </summary>
        public String  user_id;
        public String  expires_in;

        /// <summary>
        /// Set by GetGetOAuth and null until then, hence the null check before use. The other two
        /// callbacks start as no-op lambdas and can be invoked directly.
        /// </summary>
        Action<string> GetGetOAuthCallBack;
        Action<string> ShareCallBack = (s) => { };
        Action<string> RequestAPIBack = (s) => { };

        
        public static VKPlugin GetInstance()
        {
            if (current == null)
            {
                current = new VKPlugin();
                try
                {
                    // A failure to subscribe is only logged, and the instance is still returned
                    // and cached; GetGetOAuth subscribes again.
                    PPServiceManagerController.Current.HanddelCallBackMessageDelegate += current.AndroidcallBack;
                    UnityEngine.Debug.Log("vk GetInstance");
                }
                catch
                {
                    UnityEngine.Debug.Log("vk GetInstance error");
                }
            }
            return current;
        }

    
        public void GetGetOAuth(Action<string> action)
        {
            UnityEngine.Debug.Log("vk GetGetOAuth");
            GetGetOAuthCallBack = action;
            // The reply removes the subscription, so each sign-in subscribes again, once.
            PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= AndroidcallBack;
            PPServiceManagerController.Current.HanddelCallBackMessageDelegate += AndroidcallBack;
            AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityInterFace");
            AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
            string CALLBACK_METHOD = "VkPluginRequestOauth";
            // The last argument names the reply prefix, the same text AndroidcallBack checks for.
            myObj.Call("VkPluginRequestOauth", AppKey, AppSecret, RedirectUri, CALLBACK_METHOD);
        }

        public override void Share(string message, Action<string> Callback)
        {
            // The message goes in as a parameter, so requestAPI encodes it; requestAPI adds '&'
            // because the URL already has '?', and escapes the URL before the parameters.
            requestAPI("https://api.vk.com/method/wall.post?access_token="+token+"&owner_id=" + user_id, "get", new Dictionary<string, string> { { "message", message } }, Callback);
        }

        /// <summary>
        /// Encodes each pair as key=value&amp; with WebUtility.UrlEncode, so {"message":"hi there"}
        /// becomes message=hi+there&amp;. POST sends that text as the body; any other method
        /// appends it to the URL.
        /// </summary>
        public void requestAPI(String APIurl, String method, Dictionary<String, String> param, Action<String> callBack)
        {
            StringBuilder paramBuilder = new StringBuilder();
            if (param != null)
            {
                foreach (var p in param)
                {
                    paramBuilder.Append(System.Net.WebUtility.UrlEncode(p.Key)).Append("=").Append(System.Net.WebUtility.UrlEncode(p.Value)).Append("&");
                    

                }
            }
            HttpUtils hu = new HttpUtils();
            // The comparison ignores case, so "POST" and "post" both send a body; anything else,
            // including "get", is sent as GET.
            if (method.ToLower() == "post")
            {
                hu.HttpPostAsync(APIurl, paramBuilder.ToString(), callBack);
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
                // EscapeUriString leaves '&', '=' and '#' as they are, so values go in as the
                // encoded parameters after it, not in the URL.
                APIurl = Uri.EscapeUriString(APIurl);
                hu.HttpGetAsync(APIurl + paramBuilder.ToString(), callBack);
            }
        }

        private void AndroidcallBack(string s) {
            try
            {
                if (s.StartsWith("VkPluginRequestOauth"))
                {
                    string jsonString = s.Remove(0, "VkPluginRequestOauth".Length);

                    // A reply of tok#123#86400 sets token tok, user_id 123 and expires_in 86400.
                    // Any other number of parts keeps the old values, yet the callback still
                    // receives the raw text.
                    String[] parts = jsonString.Split('#');

                    if (parts.Length == 3)
                    {
                        token = parts[0];
                        user_id = parts[1];
                        expires_in = parts[2];
                    }

                    if (GetGetOAuthCallBack != null)
                    {
                        GetGetOAuthCallBack(jsonString);
                    }
                    // Removes the subscription after the OAuth reply; the next GetGetOAuth adds it
                    // again.
                    PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= this.AndroidcallBack;
                }
                else if (s.StartsWith("VkShare"))
                {
                    // Removing a handler during invocation does not stop the current call, because
                    // the delegate list being run was taken before; only later messages are
                    // affected.
                    PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= this.AndroidcallBack;
                    string jsonString = s.Remove(0, "VkShare".Length);
                    ShareCallBack(jsonString);
                }
                else if (s.StartsWith("VkRequestAPI"))
                {
                    PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= this.AndroidcallBack;
                    string jsonString = s.Remove(0, "VkRequestAPI".Length);
                    RequestAPIBack(jsonString);
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged here and not rethrown, so later subscribers still get the
                // message.
                UnityEngine.Debug.Log("vk AndroidcallBack 17");
                UnityEngine.Debug.Log(e.Message);
                UnityEngine.Debug.Log("vk AndroidcallBack 18");
            }
            
        }
    }
}
