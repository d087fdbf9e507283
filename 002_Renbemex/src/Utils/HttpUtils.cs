using System;
using System.Collections;
using System.Text;
using UnityEngine;

namespace Renbemex.Utils
{
	/// <summary>
	/// HTTP for the SDK: the request goes out at once, and the callback gets the answer's body on a
	/// later frame, or null when no answer came. The coroutine runs on PPServiceManagerController.
	/// </summary>
	public class HttpUtils
	{
		public void HttpPostAsync(string url, string body, Action<string> callBack)
		{
			PPServiceManagerController.Current.StartCoroutine(Wait(new WWW(url, Encoding.UTF8.GetBytes(body ?? string.Empty)), callBack));
		}

		public void HttpGetAsync(string url, Action<string> callBack)
		{
			PPServiceManagerController.Current.StartCoroutine(Wait(new WWW(url), callBack));
		}

		IEnumerator Wait(WWW www, Action<string> callBack)
		{
			yield return www;
			// An error status still carries the service's answer; only a request that got none fails.
			callBack(www.responseHeaders.ContainsKey("STATUS") ? www.text : null);
		}
	}
}
