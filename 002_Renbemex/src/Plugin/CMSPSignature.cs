/*
 * Produces request signatures and URL encoding for the ticket and gift-code clients. makeSign
 * sorts the parameters by key and joins them as key=value pairs. It builds the base string
 * GET&<encoded url>&<encoded pairs>, signs it with HMAC-SHA1 under the secret plus "&", and
 * returns the Base64 digest URL-encoded. Every piece is encoded with urlEncodeRfc3986, which wraps
 * Utils.Escape.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Renbemex.Plugin
{
    public class CMSPSignature
    {
        public static string makeSign(string api_url,string secret,Dictionary<string,string> dc)
        {
            try
            {
                // The method sorts a copy, so the caller's dictionary order is untouched. Keys are
                // ordered with string.CompareTo.
                List<KeyValuePair<string, string>> sortedParams = new List<KeyValuePair<string, string>>(dc);
                sortedParams.Sort((ss1, ss2) =>
                {
                    return ss1.Key.CompareTo(ss2.Key);
                });
                StringBuilder sb = new StringBuilder();

                foreach (KeyValuePair<string, string> kv in sortedParams)
                {
                    sb.Append(urlEncodeRfc3986(kv.Key));
                    sb.Append("=");
                    sb.Append(urlEncodeRfc3986(kv.Value));
                    sb.Append("&");
                }

                // Drops the trailing "&" and encodes the whole joined string once more. With an
                // empty dc, Remove(-1) throws, and the catch makes the method return null.
                string Para_str = urlEncodeRfc3986(sb.ToString().Remove(sb.Length-1));
                
                string Path_url = urlEncodeRfc3986(api_url);
                string sig_str = "GET" + "&" + Path_url + "&" + Para_str;


                // The HMAC key is the secret followed by a single "&".
                byte[] key = Encoding.UTF8.GetBytes(secret + "&");
                HMACSHA1 hCode = new HMACSHA1(key);
                hCode.Key = key;
                byte[] hash_byte= hCode.ComputeHash(Encoding.UTF8.GetBytes(sig_str));
                string base64Str= Convert.ToBase64String(hash_byte);
                return urlEncodeRfc3986(base64Str);

            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
            return null;
            
        }

        public static string urlEncodeRfc3986(string input)
        {
            try {
                Renbemex.Utils.Escape es = new Utils.Escape();
                input = es.escape(input);
                // After escape, "%7E" is turned back into "~", and both "+" and spaces end up as
                // "%20". For example, an escaped result "a+b%7E" becomes "a%20b~".
                return input.Replace("%7E", "~").Replace("+", " ").Replace(" ","%20");


            } catch (Exception e)
            {
                Log.LogMessage(e.Message);
            }
            // Any exception is logged through Log.LogMessage and the method returns an empty
            // string.
            return "";
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF"; null input gives
        /// an empty string.
        /// </summary>
        public static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }

    }
}
