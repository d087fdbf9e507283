/*
 * Weibo implementation of the SNS plugin, using the authorization-code flow. The sign-in page
 * redirects with a code, and onUrlChange trades that code for a token with a POST to the
 * access_token endpoint before calling closeOAuthPage. Its requestAPI overload classifies each
 * reply by a top-level error_code. Share posts a status through it, while GetUserInfo and the
 * token exchange use the base overload and read raw replies.
 */
using Renbemex.Model;
using MiniJSON;
using System;
using System.Collections.Generic;
using Renbemex.Model.Enum;
using Renbemex.Utils;
using Renbemex.Enum;
using Renbemex.Service.ServerLayer;
using Renbemex.Service;
using UnityEngine;
using Renbemex.Service.ErrorLayer;


namespace Renbemex.Plugin.SNS
{
    class Weibo : ISNSPlugin
    {
        private static ISNSPlugin current;

        internal static ISNSPlugin getCurrent()
        {
            if (current == null)
            {
                current = new Weibo();
            }
            return current;
        }

        public override void Destroy()
        {
            current = null;
        }

        protected override void SetOauthUrl()
        {
            // response_type=code means the redirect carries a one-time code rather than a token,
            // which is why onUrlChange is overridden below.
            oauthUrl = "https://api.weibo.com/oauth2/authorize?client_id=" + this.AppKey + "&response_type=code&redirect_uri="+this.RedirectUri+"&display=mobile";
        }

        /// <summary>
        /// A null reply gives NetworkError and a reply that is not a JSON object gives Other. A
        /// top-level error_code is turned into text and matched by prefix: "100" gives SystemError,
        /// "213" gives TokenError and anything else gives Other; without error_code the result is
        /// NoError. For example, {"error_code":21327} becomes "21327" and so gives TokenError.
        /// </summary>
        public virtual void requestAPI(string APIurl, string method, Dictionary<string, string> param, CallBackHandler handler)
        {
            base.requestAPI(APIurl, method, param, (s) =>
            {
                try
                {
                    if (s == null)
                    {
                        handler(ResultCode.NetworkError, s);
                    }
                    else
                    {
                        Dictionary<string, object> dc = Json.Deserialize(s) as Dictionary<string, object>;
                        if (dc == null)
                        {
                            handler(ResultCode.Other, s);
                        }
                        else
                        {
                            if (dc.ContainsKey("error_code"))
                            {
                                string error_code = dc["error_code"].ToString();

                                if (error_code.StartsWith("100"))
                                {
                                    handler(ResultCode.SystemError, s);
                                    return;
                                }
                                else if (error_code.StartsWith("213"))
                                {
                                    handler(ResultCode.TokenError, s);
                                    return;
                                }
                                else
                                {
                                    handler(ResultCode.Other, s);
                                    return;
                                }

                            }
                            else
                            {
                                handler(ResultCode.NoError, s);
                                return;
                            }
                        }
                    }


                }
                catch (Exception e)
                {
                    // Exceptions inside the lambda report Other with the exception message, and
                    // that includes one thrown by the handler itself.
                    handler(ResultCode.Other, e.Message);
                }




            });
        }

        public override void Share(string message, CallBackHandler handler)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("access_token", this.access_token);
            // The token goes in the POST body along with the status text, not in the URL.
            param.Add("status", message);

            this.requestAPI("https://api.weibo.com/2/statuses/update.json", "post", param, handler);
        }

        /// <summary>
        /// Filters and closes like the base method, but a URL carrying "code=" starts a token
        /// exchange instead of reading a token directly. The message subscription stays in place
        /// until that exchange answers.
        /// </summary>
        protected override void onUrlChange(string url)
        {
            

            if (url.StartsWith(callToken))
            {
                Log.LogMessage("onUrlChange");
                url = url.Remove(0, callToken.Length);
            }
            else
            {
                return;
            }

            if (url.Contains("closeWindow()") || url.Contains("error=access_denied"))
            {
                closeOAuthPage();

            }
            else if (url.Contains("code="))
            { 
                int index = url.IndexOf("code=");
                // Takes everything after the first "code=" up to the end of the URL; for example,
                // "cb?code=ab12" gives "ab12".
                string code = url.Substring(index + 5, url.Length - index - 5);

                Dictionary<string, string> param = new Dictionary<string, string>();
                //client_id  string true 申请应用时分配的AppKey。
                //client_secret string false 申请应用时分配的AppSecret。
                //grant_type string true 请求的类型，填写authorization_code
                //code string true 调用authorize获得的code值。
                //redirect_uri  string true 回调地址，需需与注册应用里的回调地址一致。

                param.Add("client_id", AppKey);
                param.Add("client_secret", AppSecret);
                param.Add("grant_type", "authorization_code");
                param.Add("code", code);
                param.Add("redirect_uri", RedirectUri);
                Log.LogMessage("requestToken");
                // A one-parameter lambda can only bind to the base Action<string> overload, so it
                // receives the raw reply text.
                requestAPI("https://api.weibo.com/oauth2/access_token", "post", param, (s) =>
                {
                    Log.LogMessage("requestToken end");
                    Dictionary<string, object> dc = Json.Deserialize(s) as Dictionary<string, object>;
                    // Only a reply that holds access_token fills the fields. expires_in and uid
                    // must then be present as well, or the indexer throws KeyNotFoundException.
                    if (dc != null && dc.ContainsKey("access_token"))
                    {
                        access_token = dc["access_token"].ToString();
                        expires_in = dc["expires_in"].ToString();
                        user_id = dc["uid"].ToString();
                        
                    }
                    // Runs in both cases, so the handler gets NoError with the new token or Other
                    // with an empty string, since GetOAuth cleared the old token.
                    closeOAuthPage();
                });

            }
        }


        public override void GetUserInfo(Action<string> Callback)
        {
            // Uses the base overload again for the raw reply; user_id comes from the token
            // exchange above.
            string url = "https://api.weibo.com/2/users/show.json?&uid=" + user_id + "&access_token="+access_token;
            this.requestAPI(url, "get", null, Callback);
        }

    }
}
