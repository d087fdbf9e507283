// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm doing real HTTP through
// System.Net.Http, with a hosts setting that sends listed hosts to the local stand-in server,
// and the download cache (LoadFromCacheOrDownload, Caching) keyed by the file name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Each request starts in the constructor as a task and is queued in s_pending, which
	/// WaitPending drains after waiting. Hosts listed in Hosts are reached over plain HTTP, with
	/// the original host and scheme sent as headers. A download begun by LoadFromCacheOrDownload is
	/// written to the cache only when WaitPending finds it without error.
	/// </summary>
	public class WWW : IDisposable
	{
		static readonly System.Net.Http.HttpClient s_http = new System.Net.Http.HttpClient(
			new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(30) };

		internal static readonly List<WWW> s_pending = new List<WWW>();

		/// <summary>The hosts setting: a host, or host:port, and the address that answers for it.</summary>
		public static readonly Dictionary<string, string> Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;
		Dictionary<string, string> m_headers = new Dictionary<string, string>();
		AssetBundle m_bundle;
		string m_cacheName;
		int m_cacheVersion;

		public string url { get; private set; }

		public WWW(string url) : this(url, (byte[])null, (Dictionary<string, string>)null) { }

		public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
			: this(url, postData, headers == null ? null : headers.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => headers[k].ToString())) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_task = Fetch(url, postData, headers);
			s_pending.Add(this);
		}

		WWW() { }

		async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri = new Uri(address);
				string target;
				string host = uri.Host, scheme = uri.Scheme;
				if (Hosts.TryGetValue(uri.Authority, out target) || Hosts.TryGetValue(uri.Host, out target))
					uri = new Uri("http://" + target + uri.PathAndQuery);
				else host = null;
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				// A listed host is reached over plain HTTP; the address's own scheme goes along, as a TLS proxy sends it.
				if (host != null) { req.Headers.Host = host; req.Headers.Add("X-Forwarded-Proto", scheme); }
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
				{
					foreach (var h in headers)
					{
						if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							if (req.Content != null) { req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
						}
						else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				using (HttpResponseMessage resp = await s_http.SendAsync(req).ConfigureAwait(false))
				{
					m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					Dictionary<string, string> hs = new Dictionary<string, string>();
					hs["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers.Concat(resp.Content.Headers))
						hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					m_headers = hs;
					if ((int)resp.StatusCode >= 400) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e is TaskCanceledException ? "Request timeout" : e.Message;
				m_bytes = new byte[0];
			}
		}

		/// <summary>True while a request is on its way.</summary>
		public static bool Busy { get { return s_pending.Count > 0; } }

		/// <summary>The frame loop waits here for the requests that are on their way.</summary>
		internal static void WaitPending()
		{
			foreach (WWW w in s_pending.ToArray())
			{
				if (w.m_task != null) w.m_task.Wait(TimeSpan.FromSeconds(35));
				s_pending.Remove(w);
				if (w.m_cacheName != null && w.m_error == null) Caching.Store(w.m_cacheName, w.m_cacheVersion, w.m_bytes);
			}
		}

		public bool isDone { get { return m_task == null || m_task.IsCompleted; } }
		/// <summary>
		/// In this stub progress only goes from 0.5 to 1, unlike Unity, which reports the share
		/// downloaded so far.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0.5f; } }
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return isDone ? m_headers : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.name = Path.GetFileName(new Uri(url).AbsolutePath);
				t.LoadImage(bytes);
				return t;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (m_bundle == null && isDone && m_error == null) m_bundle = AssetBundle.FromBytes(m_bytes);
				return m_bundle;
			}
		}

		/// <summary>
		/// Dispose does nothing in this stub; Unity's Dispose aborts a download still in progress.
		/// </summary>
		public void Dispose() { }

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string name = Caching.KeyOf(url);
			byte[] cached = Caching.Read(name, version);
			if (cached != null) return new WWW { url = url, m_bytes = cached };
			if (!url.Contains("://"))
				return new WWW { url = url, m_error = "Cannot load cached AssetBundle. A file of the same name is not in the cache: " + name };
			WWW w = new WWW(url);
			w.m_cacheName = name;
			w.m_cacheVersion = version;
			return w;
		}

		/// <summary>
		/// Spaces come out as %20 here, unlike Unity's EscapeURL, which writes them as +.
		/// </summary>
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data
		{
			get
			{
				return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
			}
		}
	}

	/// <summary>The engine's download cache, as files under persistentDataPath/Caching, one a file name and version.</summary>
	public static class Caching
	{
		static string Dir { get { return Path.Combine(Application.persistentDataPath, "Caching"); } }

		internal static string KeyOf(string url)
		{
			int q = url.IndexOf('?');
			if (q >= 0) url = url.Substring(0, q);
			return url.Substring(url.LastIndexOf('/') + 1);
		}

		static string FileOf(string name, int version) { return Path.Combine(Dir, name + "." + version); }

		internal static byte[] Read(string name, int version)
		{
			string f = FileOf(name, version);
			return File.Exists(f) ? File.ReadAllBytes(f) : null;
		}

		internal static void Store(string name, int version, byte[] bytes)
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllBytes(FileOf(name, version), bytes);
		}

		public static bool IsVersionCached(string url, int version) { return File.Exists(FileOf(KeyOf(url), version)); }
	}
}
