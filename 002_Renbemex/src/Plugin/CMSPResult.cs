/*
 * Turns a raw JSON reply into a CMSPResult. result always keeps the raw text, while status, data
 * and message are read from the top-level object when they are present. A parse failure is written
 * to the console and leaves the defaults in place.
 */
using Renbemex.Model;
using MiniJSON;
using System.Collections.Generic;

namespace Renbemex.Plugin
{
    public class CMSPResult
    {
        public int status = -1;
        public string data, message, result;

        public static CMSPResult parse(string s)
        {
            CMSPResult r = new CMSPResult();
            r.result = s;
            if (!string.IsNullOrEmpty(s))
            {
                try
                {

                    Dictionary<string, object> dc = Json.Deserialize(s) as Dictionary<string, object>;
                    if (dc != null)
                    {

                        // A status that is not an integer makes int.Parse throw. The catch then
                        // leaves status at -1 and data and message null.
                        r.status = int.Parse(dc.ContainsKey("status") ? dc["status"].ToString() : "-1");
                        r.data = dc.ContainsKey("data") ? dc["data"].ToString() : "";


                        // message is serialized back to JSON, so a string message ok arrives
                        // wrapped in quotes as "ok".
                        r.message = dc.ContainsKey("message") ? Json.Serialize(dc["message"]) : "";

                    }
                }
                catch (System.Exception e)
                {
                    System.Console.Write(e.Message);
                }
            }
            return r;
        }


    }
}
