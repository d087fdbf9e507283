/*
 * VK implementation of the SNS plugin: a lazily created shared instance that signs in through VK's
 * token-in-redirect OAuth flow and calls the VK method API. Its requestAPI overload classifies
 * each reply by the error_code inside an "error" object. Share posts to the user's wall through
 * that overload, while GetUserInfo uses the base overload and gets the raw reply.
 */
using Renbemex.Model;
using MiniJSON;
using System;
using System.Collections.Generic;
using Renbemex.Model.Enum;
using Renbemex.Enum;
using Renbemex.Utils;
using Renbemex.Service.ServerLayer;
using Renbemex.Service;
using Renbemex.Service.ErrorLayer;



namespace Renbemex.Plugin.SNS
{
    class VK : ISNSPlugin
    {
        private static ISNSPlugin current;

        internal static ISNSPlugin getCurrent()
        {
            if (current == null)
            {
                current = new VK();
            }
            return current;
        }

        public override void Destroy()
        {
            current = null;
        }
        protected override void SetOauthUrl()
        {
            // response_type=token puts the token, expires_in and user_id into the redirect, where
            // the base onUrlChange reads them; Share and GetUserInfo both need that user_id.
            oauthUrl ="https://oauth.vk.com/authorize?client_id="+this.AppKey+"&redirect_uri="+this.RedirectUri+"&response_type=token&display=touch&v=5.2&scope=status,offline,wall ";

        }



        /// <summary>
        /// A null reply gives NetworkError and a reply that is not a JSON object gives Other. With
        /// an "error" object, error_code "10" gives SystemError, "5" gives TokenError and any other
        /// code gives Other; without one, the result is NoError. Codes are compared as whole
        /// strings, so "50" gives Other.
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
                                string error_code = dc["error_code"].ToString();

                                if (error_code == "10")
                                {
                                    handler(ResultCode.SystemError, s);
                                }
                                else if (error_code == "5")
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
                    // A missing error_code key, or an error value that is not an object, lands
                    // here and reports Other with the exception message.
                    handler(ResultCode.Other, e.Message);
                }




            });
        }

        public override void Share(string message, CallBackHandler handler)
        {
            // Sent as GET with the token and owner_id already in the URL, so the base requestAPI
            // adds "&" and then message=...&. For example, message "hi" ends the URL with
            // "&message=hi&".
            this.requestAPI("https://api.vk.com/method/wall.post?access_token=" + access_token + "&owner_id=" + user_id, "get", new Dictionary<string, string> { { "message", message } }, handler);
        }

        public override void GetUserInfo(Action<string> Callback)
        {
            string url = "https://api.vk.com/method/users.get?fields=photo_50,city,verified&name_caseCase=nom&user_ids=" + user_id + "&access_token=" + access_token;
            // An Action<string> binds to the base requestAPI overload, so Callback gets the raw
            // reply without a ResultCode.
            this.requestAPI(url, "get", null, Callback);
        }
    }
}
