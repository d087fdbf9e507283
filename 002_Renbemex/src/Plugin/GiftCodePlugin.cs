/*
 * Redeems a gift code. init creates or updates the single instance with the secret and callbacks.
 * The caller then sets GiftCode, project_name, project_server, U_ID, api_key and gameRoleId
 * directly on it. RequestGift sends these as a signed form POST to API_URI, parses the reply into
 * a CMSPResult and hands it to onRequestGiftcomplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renbemex.Model;
using System.Security.Cryptography;
using Renbemex.Utils;

namespace Renbemex.Plugin
{
    public class GiftCodePlugin
    {
        #region attr
        public static string API_URI = "http://coupon.example/api";
        /// <summary>
        /// Set by init; destroy leaves it as it is.
        /// </summary>
        public static bool initialized = false;
        private static GiftCodePlugin current;

        /// <summary>
        /// Private, so only init creates the instance.
        /// </summary>
        private GiftCodePlugin() { }
        public string GiftCode;


        public Action<int> RequestUserInfo;
        public Action<CMSPResult> onRequestGiftcomplete;
        public Action<CMSPResult> onError;

        public string secretKey, project_name, project_server, U_ID, api_key, gameRoleId;


        public static GiftCodePlugin getCurrent()
        {
            if (current == null)
            {
                throw new Exception("GiftCodePlugin is not initialized");
            }
            return current;
        }
        #endregion

        /// <summary>
        /// onSucceed is stored as onRequestGiftcomplete, the callback that RequestGift reports to.
        /// </summary>
        public static void init(string secretKey, Action<int> RequestUserInfo, Action<CMSPResult> onSucceed, Action<CMSPResult> onError)
        {
            if (current == null)
            {
                current = new GiftCodePlugin();
            }
            current.RequestUserInfo = RequestUserInfo;
            current.onRequestGiftcomplete = onSucceed;
            current.onError = onError;

            current.secretKey = secretKey;

            initialized = true;
        }


        /// <summary>
        /// Reads the instance's public fields at call time, so they must be filled before this
        /// call.
        /// </summary>
        public void RequestGift()
        {

            HttpUtils httputil = new HttpUtils();

            Dictionary<string, string> dc = new Dictionary<string, string>();

            dc.Add("code", GiftCode);
            dc.Add("project_name", project_name);
            dc.Add("project_server", project_server);
            dc.Add("func", "exchange");
            // userinfo is a JSON object built by string concatenation; for example, gameRoleId "7"
            // and U_ID "u1" give {"roleid":"7","userid":"u1"}.
            dc.Add("userinfo", "{\"roleid\":\"" + gameRoleId + "\",\"userid\":\"" + U_ID + "\"}");


            DateTime dt1970 = new DateTime(1970, 1, 1);
            string _nonce = (DateTime.UtcNow.Ticks - dt1970.Ticks).ToString();
            // This is the same seconds-since-1970 value as in CMSPPlugin.BaseCall: 100-nanosecond
            // ticks with the last seven digits cut off.
            _nonce = _nonce.Substring(0, _nonce.Length - 7);
            dc.Add("_nonce", _nonce);
            dc.Add("_timestamp", _nonce);
            dc.Add("_key", api_key);
            dc.Add("_signature_method", "HMAC-SHA1");


            // Signs over all fields before _signature is appended; makeSign sorts its own copy, so
            // the body order does not matter for the hash.
            string _signature = CMSPSignature.makeSign(API_URI, secretKey, dc);


            StringBuilder sb = new StringBuilder();

            foreach (var kv in dc)
            {

                sb.Append(CMSPSignature.urlEncodeRfc3986(kv.Key));
                sb.Append("=");
                sb.Append(CMSPSignature.urlEncodeRfc3986(kv.Value));
                sb.Append("&");
            }

            sb.Append("_signature=").Append(_signature);




            httputil.HttpPostAsync(API_URI, sb.ToString(), (s) =>
            {
                // Any exception from parsing or from the callback is swallowed, including the one
                // a null onRequestGiftcomplete would raise. cleanGiftCode still runs afterwards.
                try
                {
                    CMSPResult r = CMSPResult.parse(s);

                    onRequestGiftcomplete(r);
                }
                catch
                {

                }
                cleanGiftCode(); 

            });
        }




        internal void saveGiftCode()
        {

        }

        private void cleanGiftCode()
        {
        }




        public void destroy()
        {

            // Clears the shared instance, so getCurrent throws again until the next init.
            current = null;
        }

    }
}
