/*
 * Facebook implementation of the SNS plugin: a lazily created shared instance that signs in
 * through the token-in-redirect OAuth flow and calls the Graph API. Its requestAPI overload wraps
 * the base HTTP call and turns each reply into a ResultCode plus the raw text. Share uses that
 * overload. GetUserInfo passes an Action<string>, so it binds to the base overload and gets the
 * reply unclassified.
 */
using Renbemex.Model;
using MiniJSON;
using System;
using System.Collections.Generic;
using Renbemex.Enum;
using Renbemex.Model.Enum;
using UnityEngine;
using Renbemex.Utils;
using Renbemex.Service;


using Renbemex.Service.ServerLayer;

namespace Renbemex.Plugin.SNS
{
    class Facebook : ISNSPlugin
    {
        /// <summary>
        /// Shared instance; Destroy clears it, so the next getCurrent builds a fresh one with no
        /// token.
        /// </summary>
        private static ISNSPlugin current;

        internal static ISNSPlugin getCurrent()
        {
            if (current == null)
            {
                current = new Facebook();
            }
            return current;
        }

        public override void Destroy()
        {
            current = null;
        }

        protected override void SetOauthUrl()
        {
            // response_type=token puts the token into the redirect, and the base onUrlChange picks
            // it out of the redirected URL.
            oauthUrl = "https://www.facebook.com/dialog/oauth?display=popup&scope=email,publish_actions,publish_stream,status_update&client_id=" + this.AppKey + "&response_type=token&redirect_uri=" + this.RedirectUri;

        }

        /// <summary>
        /// A null reply gives NetworkError, and text that is not a JSON object gives Other. An
        /// "error" object whose type starts with "100" gives SystemError, one whose type starts
        /// with "OAuthException" gives TokenError, and any other type gives Other. A reply without
        /// "error" gives NoError. For example, {"error":{"type":"OAuthException"}} reports
        /// TokenError with the raw text.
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
                                if (dc.ContainsKey("error"))
                                {
                                    dc = dc["error"] as Dictionary<string, object>;
                                    string error_code = dc["type"].ToString();

                                    if (error_code.StartsWith("100"))
                                    {
                                        handler(ResultCode.SystemError, s);
                                    }
                                    else if (error_code.StartsWith("OAuthException"))
                                    {
                                        handler(ResultCode.TokenError, s);
                                    }
                                    else
                                    {
                                        handler(ResultCode.Other, s);
                                    }
                                    return;
                                }
                                else
                                {
                                    handler(ResultCode.NoError, s);
                                }

                            }
                        }


                    }
                    catch (Exception e)
                    {
                        // Exceptions, such as an error object without a "type" key, report Other
                        // with the exception message instead of the reply.
                        handler(ResultCode.Other, e.Message);
                    }




                });

        }

        public override void Share(string message, CallBackHandler handler)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("message", message);
            // The token travels in the query string, while the message goes in the POST body as
            // message=...&.
            string url = "https://graph.facebook.com/me/feed?method=POST&format=json&suppress_http_code=1&access_token=" + this.access_token;
            this.requestAPI(url, "post", param, handler);
        }


        public override void GetUserInfo(Action<string> Callback)
        {
            string url = "https://graph.facebook.com/me?method=GET&format=json&suppress_http_code=1&access_token=" + access_token;
            // An Action<string> selects the base requestAPI overload, so Callback receives the raw
            // reply text without a ResultCode.
            this.requestAPI(url, "get", null, Callback);
        }

    }
}
