/*
 * Abstract base for the social plugins in the InterFace namespace. It stores the app key, secret,
 * redirect URI and an optional access token, and leaves Share to subclasses.
 */
using Renbemex.Model;
using System;
using MiniJSON;

namespace Renbemex.Plugin.InterFace
{
    public abstract class ISNSPlugin
    {
        protected string AppKey, AppSecret,RedirectUri;
        public string token;

        public abstract void Share(string message, Action<string> Callback);
        public virtual void init(string AppKey, string AppSecret, string redirectUri)
        {
            init(AppKey, AppSecret, redirectUri, null);
           
        }
        public virtual void init(string AppKey, string AppSecret, string redirectUri, string accessToken)
        {
            this.AppKey = AppKey;
            this.AppSecret = AppSecret;
            this.RedirectUri = redirectUri;
            // A null accessToken, which the three-argument init passes, keeps whatever token was
            // set before.
            if (accessToken != null)
            {
                this.token = accessToken;
            }


        }

        private delegate void OnError(int code, String message, string exception);








    }
}
