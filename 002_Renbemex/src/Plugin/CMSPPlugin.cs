/*
 * Client for a ticket service. A static init fills one shared instance with project and user
 * settings. Each request method builds a parameter dictionary with its own func name and hands it
 * to BaseCall. BaseCall adds the shared identity, key and timestamp fields, signs the whole set
 * with CMSPSignature.makeSign, sends it as a form-encoded POST to API_URI and passes the parsed
 * CMSPResult to the caller's callback. getCurrent throws until init has run once.
 */
using Renbemex.Enum;
using Renbemex.Model;
using Renbemex.Model.Enum;
using Renbemex.Service;
using Renbemex.Service.ServerLayer;
using Renbemex.Utils;
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Renbemex.Plugin
{
    public class CMSPPlugin
    {
        #region attr

        /// <summary>
        /// Single shared instance: created by the first init and reused by later inits, which
        /// overwrite its settings.
        /// </summary>
        private static CMSPPlugin current;

        public Action<ServerResultMsg> onSucceed;
        public Action<ServerResultMsg> onError;


        public string secretKey, api_key;
        private string project_name, project_server, userid, user_findby, lang;
        public static string API_URI = "https://ticketproxy.dev.example/api/";


        public static CMSPPlugin getCurrent()
        {
            if (current == null)
            {
                throw new Exception("CMSPPlugin is not initialized");
            }
            return current;
        }
        #endregion

        /// <summary>
        /// Calling init again keeps the same instance and replaces every stored value, so requests
        /// sent afterwards use the new settings.
        /// </summary>
        public static void init(string project_name, string project_server, string userid, string user_findby, string lang, string api_key, string secretKey)
        {
            if (current == null)
            {
                current = new CMSPPlugin();
            }
            current.project_name = project_name;
            current.project_server = project_server;
            current.userid = userid;
            current.user_findby = user_findby;
            current.lang = lang;
            current.api_key = api_key;
            current.secretKey = secretKey;
        }

        /// <summary>
        /// offset and limit are sent exactly as given, and the unread flag becomes one of the
        /// strings "0" and "1".
        /// </summary>
        public void getList(string offset, string limit, bool unread, Action<CMSPResult> callBack)
        {

            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("func", "getticketlist");
            p.Add("offset", offset);
            p.Add("limit", limit);
            p.Add("unread", unread ? "0" : "1");
            BaseCall(p, callBack);

        }
        /// <summary>
        /// All arguments go out unchanged as form fields; this client neither checks nor uses any
        /// of them itself.
        /// </summary>
        public void submit(string type, string subject, string body, string parent_id, string callback_uri, string callback_key, string callback_method, Action<CMSPResult> callBack)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("func", "postticket");
            p.Add("subject", subject);
            p.Add("body", body);
            p.Add("parent_id", parent_id);
            p.Add("type", type);
            p.Add("callback_uri", callback_uri);
            p.Add("callback_key", callback_key);
            p.Add("callback_method", callback_method);
            BaseCall(p, callBack);
        }

        public void getUnreadNum(Action<CMSPResult> callBack)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("func", "getunreadnum");
            BaseCall(p, callBack);
        }

        public void getticket(string ticketCode, Action<CMSPResult> callBack)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("func", "getticket");
            p.Add("ticketCode", ticketCode);
            BaseCall(p, callBack);

        }
        /// <summary>
        /// Adds the common fields to dc with Add, so the caller's dictionary must not already hold
        /// any of these keys or Add throws ArgumentException. The signature covers every field in
        /// dc, so all fields must be in place before makeSign runs.
        /// </summary>
        private void BaseCall(Dictionary<string, string> dc, Action<CMSPResult> callBack)
        {
            HttpUtils ht = new HttpUtils();
            dc.Add("project_server", project_server);
            dc.Add("userid", userid);
            dc.Add("user_findby", user_findby);
            dc.Add("problem_lang", lang);
            dc.Add("_key", api_key);
            dc.Add("_signature_method", "HMAC-SHA1");
            DateTime dt1970 = new DateTime(1970, 1, 1);
            // Ticks are 100-nanosecond units, 10,000,000 per second, counted here from 1970. For
            // example, a difference of 123456789012345678 ticks becomes the string "12345678901"
            // once the next line cuts the last seven digits, which leaves whole seconds.
            string _nonce = (DateTime.UtcNow.Ticks - dt1970.Ticks).ToString();
            _nonce = _nonce.Substring(0, _nonce.Length - 7);
            dc.Add("_nonce", _nonce);
            // The same seconds value is sent as both nonce and timestamp.
            dc.Add("_timestamp", _nonce);
            dc.Add("user_devicecode", "");
            dc.Add("user_email", "");
            dc.Add("user_ip", "");
            dc.Add("user_phone", "");
            dc.Add("project_name", project_name);

            // Signing happens before _signature itself is added. makeSign sorts its own copy of
            // the pairs, so the order of dc does not affect the hash.
            string _signature = CMSPSignature.makeSign(API_URI, secretKey, dc);

            StringBuilder sb = new StringBuilder();

            // The body lists the fields in the dictionary's enumeration order. Each key and value
            // is encoded the same way as in the signature, and every pair is followed by "&", so
            // the last pair is already separated from _signature.
            foreach (var kv in dc)
            {

                sb.Append(CMSPSignature.urlEncodeRfc3986(kv.Key));
                sb.Append("=");
                sb.Append(CMSPSignature.urlEncodeRfc3986(kv.Value));
                sb.Append("&");
            }

            // The signature is appended without further encoding because makeSign already returns
            // it URL-encoded.
            sb.Append("_signature=").Append(_signature);




            // The callback runs when HttpUtils delivers the response. parse also accepts an empty
            // or null reply and leaves status at -1 in that case.
            ht.HttpPostAsync(API_URI, sb.ToString(), (s) =>
            {

                CMSPResult r = CMSPResult.parse(s);
                callBack(r);

            });
        }
    }
}
