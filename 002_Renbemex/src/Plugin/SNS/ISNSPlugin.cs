/*
 * Abstract base for the SNS plugins. It holds the app credentials, the obtained token and the user
 * id, and runs the OAuth round trip through a native Android web view. GetOAuth asks the subclass
 * for its authorization URL, opens it natively tagged with a callToken and subscribes onUrlChange
 * to PPServiceManagerController's message delegate. onUrlChange filters messages by that token and
 * reads the token from the redirect. closeOAuthPage unsubscribes and reports to the stored
 * handler. requestAPI is the shared HTTP helper used by every subclass.
 */
using Renbemex.Model;
using MiniJSON;

using System;

using System.Collections.Generic;
using System.Text;
using Renbemex.Enum;
using Renbemex.Model.Enum;
using Renbemex.Utils;
using Renbemex.Service.ServerLayer;
using Renbemex.Service;
using System.Linq;
using UnityEngine;

namespace Renbemex.Plugin.SNS
{
    public abstract class ISNSPlugin
    {
        /// <summary>
        /// Filled during sign-in by onUrlChange or a subclass override; the subclasses put
        /// access_token and user_id into their API requests.
        /// </summary>
        public string access_token, expires_in, user_id;

        /// <summary>
        /// Set by the factory and appended to callToken, so each platform's messages carry their
        /// own prefix.
        /// </summary>
        internal string snsType;

        protected string AppKey, AppSecret, RedirectUri, oauthUrl;

        private CallBackHandler OAuthReturnHandler;

        protected string callToken;

        /// <summary>
        /// Internal, so only types in this assembly can derive from it.
        /// </summary>
        internal ISNSPlugin() { }
        public virtual void init(string AppKey, string AppSecret, string redirectUri)
        {
            this.AppKey = AppKey;
            this.AppSecret = AppSecret;
            this.RedirectUri = redirectUri;

        }



        public virtual void GetOAuth(CallBackHandler handler)
        {

            SetOauthUrl();
            this.OAuthReturnHandler = handler;
            // Cleared first so that closeOAuthPage can tell whether this round produced a token.
            access_token = null;
            AndroidJavaClass unityclass = new AndroidJavaClass("com.Renbemex.Unity.UnityInterFace");
            AndroidJavaObject unityActivity = unityclass.GetStatic<AndroidJavaObject>("current");
            callToken = "SNSRequestOauth2" + snsType;
            unityActivity.Call("SNSRequestOauth", new object[] { oauthUrl, callToken });
            // Subscribed after the native call and removed again by closeOAuthPage, so each
            // GetOAuth is paired with one closeOAuthPage.
            PPServiceManagerController.Current.HanddelCallBackMessageDelegate += onUrlChange;
        }

        protected abstract void SetOauthUrl();



        protected virtual void onUrlChange(string url)
        {
            // Messages meant for other listeners or other platforms do not start with this
            // callToken and are ignored.
            if (url.StartsWith(callToken))
            {
                Log.LogMessage("onUrlChange");
                url = url.Remove(0, callToken.Length);
            }
            else
            {
                return;
            }


            // A URL that is neither a close, a denial nor one carrying a token is ignored, and the
            // subscription stays in place for the next message.
            if (url.Contains("closeWindow()") || url.Contains("error=access_denied"))
            {
                closeOAuthPage();

            }
            else if (url.Contains("access_token="))
            {
                // Splitting on '&', '#' and '=' leaves each key followed by its value. For
                // example, "r#access_token=abc&expires_in=60&user_id=42" gives r, access_token,
                // abc, expires_in, 60, user_id, 42.
                string[] parts = url.Split('&', '#', '=');

                for (int i = 0; i < parts.Length; i++)
                {
                    // EndsWith also matches a key joined to text before it, such as
                    // "cb?access_token", because '?' is not a split character.
                    if (parts[i].EndsWith("access_token"))
                    {
                        i++;
                        this.access_token = parts[i];
                    }
                    else if (parts[i].Equals("expires_in"))
                    {
                        i++;
                        this.expires_in = parts[i];
                    }
                    else if (parts[i].Equals("user_id"))
                    {
                        i++;
                        this.user_id = parts[i];
                    }
                }
                closeOAuthPage();
            }
        }

        public virtual void closeOAuthPage()
        {
            PPServiceManagerController.Current.HanddelCallBackMessageDelegate -= onUrlChange;
            // Reports NoError with the token when this round found one, and otherwise Other with
            // an empty string.
            if (access_token != null)
            {

                Log.LogMessage("closeOAuthPage:token received");
                this.OAuthReturnHandler(Model.Enum.ResultCode.NoError, access_token);
            }
            else
            {
                Log.LogMessage("closeOAuthPage:no Token");
                this.OAuthReturnHandler(Model.Enum.ResultCode.Other, "");
            }

        }



        public abstract void GetUserInfo(Action<string> Callback);
        public abstract void Share(string message, CallBackHandler handler);

        /// <summary>
        /// Encodes each pair with WebUtility.UrlEncode and keeps a trailing "&amp;". POST sends the
        /// pairs as the body, while any other method appends them to the URL after "?" or "&amp;".
        /// For example, GET "api?a=1" with {m: "hi there"} requests "api?a=1&amp;m=hi+there&amp;".
        /// </summary>
        public virtual void requestAPI(string APIurl, string method, Dictionary<string, string> param, Action<string> callBack)
        {
            StringBuilder sb = new StringBuilder();
            if (param != null)
            {
                foreach (KeyValuePair<string, string> kv in param)
                {
                    sb.Append(System.Net.WebUtility.UrlEncode(kv.Key)).Append("=").Append(System.Net.WebUtility.UrlEncode(kv.Value)).Append("&");
                }
            }

            HttpUtils httputil = new HttpUtils();
            if (method.ToLower() == "post")
            {
                httputil.HttpPostAsync(APIurl, sb.ToString(), callBack);
            }
            else
            {
                if (APIurl.Contains("?"))
                {
                    APIurl += "&";
                }
                else
                {
                    APIurl += "?";
                }
                // Only the base URL goes through EscapeUriString, before the already-encoded pairs
                // are added, so the pairs are not escaped twice.
                APIurl = System.Uri.EscapeUriString(APIurl);
                httputil.HttpGetAsync(APIurl + sb.ToString(), callBack);
            }
        }

        public abstract void Destroy();
    }


}
