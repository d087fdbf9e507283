/*
 * Result holder in which res starts at -1, meaning a WWW error, and 0 means success; any other
 * value counts as neither.
 */
using UnityEngine;
using LitJson;

namespace Renbemex
{
	public class CallbackData
    {
        public JsonData data;
        public int res = -1;
        public string errMsg = string.Empty;

        public bool Success
        {
            get { return res == 0; }
        }

        public bool WWWError
        {
            get { return res == -1; }
        }
    }

}
