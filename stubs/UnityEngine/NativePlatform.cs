// Stand-in for the phone (a device): the Java side of the platform SDK's native plugins, the channel
// SDK wrapper (com.raldarex.unityplugin.Platform) and the publisher's bridges
// (com.Renbemex.Unity.UnityInterFace, com.Renbemex.Unity.UnityMhPlatform). Each call is answered
// as the Java side does, by UnitySendMessage to the object and method the call names, delivered at
// the start of the next frame: files from StreamingAssets; channel sign-in with the user of these
// settings; every payment unpaid; web views that show (print) and record the page they open. The
// social networks' sign-in pages are loaded through the hosts setting (the server stand-in),
// never the outside.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class NativePlatform
	{
		/// <summary>The user that the channel SDKs sign in.</summary>
		public static string UserId = "910001", UserName = "channel_player";

		/// <summary>The pages the web views and the browser were asked to open, in order.</summary>
		public static readonly List<string> WebPages = new List<string>();

		const string Controller = "PPServiceManagerController", Handler = "HanddelCallBackMessage";

		static readonly Queue<string[]> s_messages = new Queue<string[]>();
		static readonly System.Net.Http.HttpClient s_http = new System.Net.Http.HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

		/// <summary>The object the channel SDK answers, kept from Init.</summary>
		static string s_gameObj;

		internal static void Register()
		{
			NativePlugins.Classes["com.raldarex.unityplugin.Platform"] = Platform;
			NativePlugins.Classes["com.Renbemex.Unity.UnityInterFace"] = InterFace;
			NativePlugins.Classes["com.Renbemex.Unity.UnityMhPlatform"] = MhPlatform;
		}

		/// <summary>The Java side's UnitySendMessage: the engine delivers it at the start of the next frame.</summary>
		public static void UnitySendMessage(string obj, string method, string message)
		{
			s_messages.Enqueue(new[] { obj, method, message });
		}

		internal static void Deliver()
		{
			for (int n = s_messages.Count; n > 0; n--)
			{
				string[] m = s_messages.Dequeue();
				GameObject go = m[0] == null ? null : GameObject.Find(m[0]);
				if (go == null) Debug.LogError("UnitySendMessage: object " + m[0] + " not found");
				else go.SendMessage(m[1], m[2]);
			}
		}

		internal static void Reset()
		{
			s_messages.Clear();
			WebPages.Clear();
			s_gameObj = null;
		}

		/// <summary>A web view opens the page: the device shows it.</summary>
		static void Open(string url)
		{
			WebPages.Add(url);
			Console.WriteLine("web page: " + url);
		}

		static string A(object[] args, int i) { return i < args.Length && args[i] != null ? args[i].ToString() : null; }

		static object Platform(string method, object[] a)
		{
			switch (method)
			{
				case "ReadFile":
					UnitySendMessage(A(a, 1), A(a, 2), File.ReadAllText(Path.Combine(Engine.StreamingAssetsPath, A(a, 0))));
					break;
				case "Init":
					s_gameObj = A(a, 4);
					UnitySendMessage(s_gameObj, A(a, 5), "{\"status\":0}");
					break;
				case "Login":
					string user = JsonSerializer.Serialize(new Dictionary<string, string> { { "uid", UserId }, { "uname", UserName } });
					UnitySendMessage(s_gameObj, A(a, 0), JsonSerializer.Serialize(new Dictionary<string, object> { { "status", 0 }, { "errorMsg", "" }, { "data", user } }));
					break;
				case "Logout":
				case "Quit":
					UnitySendMessage(s_gameObj, A(a, 0), "{\"status\":0}");
					break;
				case "Pay":
					UnitySendMessage(s_gameObj, A(a, 1), "{\"status\":-1,\"errorMsg\":\"not paid\"}");
					break;
				case "openWebview":
					Open(A(a, 0));
					break;
				case "shareToWeibo":
					// The phone's Weibo app signs in and posts the status.
					string token = Param(SignIn("https://api.weibo.com/oauth2/authorize?client_id=weibo_app&response_type=token&redirect_uri=https://api.weibo.com/oauth2/default.html"), "access_token");
					UnitySendMessage(A(a, 1), A(a, 2), Load("https://api.weibo.com/2/statuses/update.json", "access_token=" + token + "&status=" + Uri.EscapeDataString(A(a, 0))));
					break;
			}
			return null;
		}

		static object InterFace(string method, object[] a)
		{
			switch (method)
			{
				case "OpenWebView":
				case "OpenWebBrowser":
					Open(A(a, 0));
					break;
				case "SNSRequestOauth":
					// The web view opens the sign-in page and reports each address it shows.
					Open(A(a, 0));
					UnitySendMessage(Controller, Handler, A(a, 1) + A(a, 0));
					string next = SignIn(A(a, 0));
					if (next != null) UnitySendMessage(Controller, Handler, A(a, 1) + next);
					break;
				case "VkPluginRequestOauth":
					string vk = SignIn("https://oauth.vk.com/authorize?client_id=" + A(a, 0) + "&redirect_uri=" + A(a, 2) + "&response_type=token");
					UnitySendMessage(Controller, Handler, A(a, 3) + (vk == null ? "" : Param(vk, "access_token") + "#" + Param(vk, "user_id") + "#" + Param(vk, "expires_in")));
					break;
				case "WeiboPluginRequestOauth":
					UnitySendMessage(Controller, Handler, A(a, 3) + Param(SignIn("https://api.weibo.com/oauth2/authorize?client_id=" + A(a, 0) + "&redirect_uri=" + A(a, 2) + "&response_type=token"), "access_token"));
					break;
				case "GooglePayV3Pay":
					UnitySendMessage(Controller, Handler, A(a, 9) + "-1");
					break;
			}
			return null;
		}

		static object MhPlatform(string method, object[] a)
		{
			string user = "handleLoginResult" + JsonSerializer.Serialize(new Dictionary<string, string> { { "uid", UserId }, { "username", UserName } });
			switch (method)
			{
				case "mhPlatformLogin":
					UnitySendMessage(Controller, Handler, user);
					break;
				case "mhPlatformPayment":
					UnitySendMessage(Controller, Handler, "handlePaymentResult{\"status\":-1,\"msg\":\"not paid\"}");
					break;
				case "mhPlatformChangeUser":
					UnitySendMessage(Controller, Handler, "handleUserLogout");
					UnitySendMessage(Controller, Handler, user);
					break;
				case "mhPlatformLogout":
					UnitySendMessage(Controller, Handler, "quitMHPlatform");
					break;
			}
			return null;
		}

		/// <summary>Opens a sign-in page; the address it sends the browser on to, or null.</summary>
		static string SignIn(string url)
		{
			using (HttpResponseMessage resp = Send(url, null))
				return resp == null || resp.Headers.Location == null ? null : resp.Headers.Location.OriginalString;
		}

		/// <summary>A GET, or a form POST; the answer's text, or null when no answer came.</summary>
		static string Load(string url, string form)
		{
			using (HttpResponseMessage resp = Send(url, form))
				return resp == null ? null : resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
		}

		/// <summary>Only the hosts of the hosts setting are reached; any other is offline.</summary>
		static HttpResponseMessage Send(string url, string form)
		{
			Uri uri = new Uri(url.Trim());
			string target;
			if (!WWW.Hosts.TryGetValue(uri.Authority, out target) && !WWW.Hosts.TryGetValue(uri.Host, out target)) return null;
			HttpRequestMessage req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, "http://" + target + uri.PathAndQuery);
			req.Headers.Host = uri.Host;
			if (form != null) req.Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
			try { return s_http.Send(req); }
			catch (HttpRequestException) { return null; }
		}

		/// <summary>A parameter of an address's query or fragment.</summary>
		static string Param(string url, string key)
		{
			if (url == null) return null;
			foreach (string pair in url.Substring(url.IndexOfAny(new[] { '?', '#' }) + 1).Split('&', '#', '?'))
				if (pair.StartsWith(key + "=")) return Uri.UnescapeDataString(pair.Substring(key.Length + 1));
			return null;
		}
	}
}
