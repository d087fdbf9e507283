/*
 * Runs the game's HTTP exchanges from one Unity component that survives scene loads. The public
 * Request methods build a URL and start a coroutine that waits on a WWW, parses the reply into
 * JSON with Process, and passes the result to the caller. Replies are written into two shared
 * objects, Response and Response2. Each one is filled, passed to the registered handlers and the
 * caller's callback, and then reset, so callbacks must copy what they need while they run. A
 * session cookie taken from game-server replies is stored and sent back through a shared header
 * table, which GenCookie refreshes before each game-server request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

public class HttpClient : MonoBehaviour
{
	//--- cache object here ---
	private int m_n32Opid = 0;
	/// <summary>
	/// Cookie from the SET-COOKIE header of the last filtered reply. It stays empty until the first
	/// one arrives.
	/// </summary>
	private string m_strCookie = string.Empty;
	/// <summary>
	/// Headers sent with each POST. RequestUrl and RequestUrlJson do not refresh them, so they
	/// carry whatever GenCookie last wrote, or nothing if it never ran.
	/// </summary>
	private Hashtable m_hashHeaders = new Hashtable();

	/// <summary>
	/// One instance is reused for every Post reply and for PostUrlJson errors. Its contents hold
	/// only during the callbacks, because Post resets it afterwards.
	/// </summary>
	private Response m_pobjResponse = new Response();
    private Response2 m_pobjResponse2 = new Response2();

    //--- callback function ---
	public delegate void OnResponse(Response ret);
    public delegate void OnResponse2(Response2 ret);
    public delegate void OnAck(JsonData ret);
	public delegate void OnGet(WWW www);

	private OnResponse m_pfunErrorHandler = null;
	private OnResponse m_pfunFilter = null;

    private OnResponse2 m_pfunErrorHandler2 = null;

	//--- common operations ---
	private static HttpClient _instance = null;
	public static HttpClient Instance
	{
		get
		{
			// Finds an existing component in the scene, or creates a new GameObject to host one.
			// In both cases the object is renamed and kept across scene loads.
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(HttpClient)) as HttpClient;
				if (_instance == null)
				{
					GameObject go = new GameObject();
					_instance = go.AddComponent<HttpClient>();
				}
				_instance.gameObject.name = "HttpClient";
				DontDestroyOnLoad(_instance.gameObject);
			}

			return _instance;
		}
	}

	void Awake()
	{
		// Any other HttpClient placed in a scene destroys its own GameObject, so only the one
		// returned by Instance survives.
		if (Instance != this)
		{
			DestroyImmediate(gameObject);
			return;
		}
	}

	public void SetErrorHandler(OnResponse handler)
	{
		// Handlers are added with +=, so registering the same handler twice calls it twice.
		m_pfunErrorHandler += handler;
	}

    public void SetErrorHandler2(OnResponse2 handler)
    {
        m_pfunErrorHandler2 += handler;
    }

    public void SetFilter(OnResponse filter)
    {
        m_pfunFilter += filter;
    }

	private void GenCookie()
	{
		// The cookie header is only set, never removed, so an empty cookie leaves the previous
		// header in place.
		if (!string.IsNullOrEmpty(m_strCookie))
			m_hashHeaders["Cookie"] = m_strCookie;

        m_hashHeaders["Content-Type"] = "application/x-www-form-urlencoded";
	}
	
	//--- http operations --
	public bool Request(string operation, WWWForm data, OnResponse callback)
	{
		GenCookie();
		// The operation must already contain a query string, because the counter is added with
		// '&'. For example, "login.php?do=MpLogin" becomes host + "login.php?do=MpLogin&v=4321"
		// followed by Param.
		string url = GameClient.Instance.m_strHost + operation + GenOpID() + GameClient.Instance.Param;

		StartCoroutine(Post(url, data, callback, true));
		return true;
	}

    public bool Request2(string operation, WWWForm data, OnResponse2 callback)
    {
        GenCookie();
        // Works like Request, but uses the m_strPleasureGroundURL host, adds no Param suffix, and
        // returns Response2 replies.
        string url = GameClient.Instance.m_strPleasureGroundURL + operation + GenOpID() ;
        StartCoroutine(Post2(url, data, callback));
        return true;
    }


    /// <summary>
    /// Plain GET with no headers and no counter; the raw WWW goes to the callback.
    /// </summary>
    public bool Request(string filename, OnGet callback)
	{
		string url = GameClient.Instance.m_strHost + filename;
		StartCoroutine(Get(url, callback));
		return true;
	}

	public bool RequestUrl(string url, WWWForm data, OnResponse callback)
	{
		// Passes bFilter as false, so absolute URLs capture no cookie and call no filter.
		StartCoroutine(Post(url, data, callback, false));
		return true;
	}

	public bool RequestUrlJson(string url, JsonData data, OnAck callback)
	{
		StartCoroutine(PostUrlJson(url, data, callback));
		return true;
	}

	public bool RequestUrl(string url, OnGet callback)
	{
		StartCoroutine(Get(url, callback));
		return true;
	}	

	private IEnumerator Post(string url, WWWForm data, OnResponse callback, bool bFilter)
	{
		// A missing or empty form is sent with no body at all.
		WWW www = new WWW(url, (data == null || data.data.Length == 0) ? null : data.data, m_hashHeaders);
		yield return www;
	    
	    // With no callback the reply is dropped completely, and the error handlers do not run
	    // either.
	    if (callback == null)
	        yield break;

        m_pobjResponse.m_strRequestURL = url;

		if (!string.IsNullOrEmpty(www.error))
		{
			DebugLog.Log("Operation \"" + url + "\" failed because " + www.error);
			m_pobjResponse.Init(www.error);

			// Error handlers run before the caller's callback and receive the same shared
			// Response.
			if (m_pfunErrorHandler != null)
				m_pfunErrorHandler(m_pobjResponse);
            if (callback != null)
                callback(m_pobjResponse);

			yield break;
		}
		
        // Cookies are captured only for game-server requests, where bFilter is true.
        if (bFilter && www.responseHeaders.ContainsKey("SET-COOKIE"))
            m_strCookie = www.responseHeaders["SET-COOKIE"];
	    
		JsonData obj = Process(www);

        if (bFilter && www.responseHeaders.ContainsKey("SET-COOKIE"))
            m_strCookie = www.responseHeaders["SET-COOKIE"];

		if (obj != null)
		{
			m_pobjResponse.Init(obj);
			// A reply without "status" is a refusal too.
			if (m_pobjResponse.Status == 0)
			{
				DebugLog.Log("Operation \"" + url + "\" failed because " + obj.ToJson());
			}
            // The filter sees only parsed replies from Request. It runs after the status check and
            // before the callback.
            if (m_pfunFilter != null && bFilter)
                m_pfunFilter(m_pobjResponse);            
			if (callback != null)
				callback(m_pobjResponse);
		}
		else
		{
			DebugLog.LogError("Error: HTTP Server return nothing");
			// A null or empty body is treated as a network error with null data, so NetError
			// becomes true.
			m_pobjResponse.Init((string)null);
			if (m_pfunErrorHandler != null)
				m_pfunErrorHandler(m_pobjResponse);
			if (callback != null)
				callback(m_pobjResponse);
		}
		
		// Clears the shared Response after all callbacks, so later reads see an error state rather
		// than this reply's data.
		m_pobjResponse.Init((string)null);
    }

    private IEnumerator Post2(string url, WWWForm data, OnResponse2 callback)
    {
        WWW www = new WWW(url, (data == null || data.data.Length == 0) ? null : data.data, m_hashHeaders);
        yield return www;

        if (callback == null)
            yield break;

        m_pobjResponse2.m_strRequestURL = url;

        if (!string.IsNullOrEmpty(www.error))
        {
            DebugLog.Log("Operation \"" + url + "\" failed because " + www.error);
            m_pobjResponse2.Init(www.error);

            if (m_pfunErrorHandler2 != null)
                m_pfunErrorHandler2(m_pobjResponse2);
            if (callback != null)
                callback(m_pobjResponse2);

            yield break;
        }
        
        JsonData obj = Process(www);

        if (obj != null)
        {
            m_pobjResponse2.Init(obj);
            // A nonzero "ret" is logged, but the reply is still delivered to the handlers and the
            // callback as normal.
            if (!obj["ret"].Equals(0))
            {
                DebugLog.Log("Operation \"" + url + "\" failed because " + obj["ret"].ToString());
            }
           
            // m_pfunErrorHandler2 also receives every parsed reply, whatever its ret value.
            if (m_pfunErrorHandler2 != null)
                m_pfunErrorHandler2(m_pobjResponse2);
            if (callback != null)
                callback(m_pobjResponse2);
        }
        else
        {
            DebugLog.LogError("Error: HTTP Server return nothing");
            m_pobjResponse2.Init((string)null);
            if (m_pfunErrorHandler2 != null)
                m_pfunErrorHandler2(m_pobjResponse2);
            if (callback != null)
                callback(m_pobjResponse2);
        }

        m_pobjResponse2.Init((string)null);
    }

	private IEnumerator PostUrlJson(string url, JsonData data, OnAck callback)
	{
		byte[] buff = null;
		// A null payload sends no body.
		if (data != null)
			buff = System.Text.Encoding.UTF8.GetBytes(data.ToJson());

		WWW www = new WWW(url, buff, m_hashHeaders);		
		yield return www;

		if (callback == null)
			yield break;

		if (!string.IsNullOrEmpty(www.error))
		{
			DebugLog.Log(www.error);
			m_pobjResponse.Init(www.error);
			if (m_pfunErrorHandler != null)
				m_pfunErrorHandler(m_pobjResponse);
			// On a transport error the caller gets null, while the error handlers get the shared
			// Response holding the error text.
			if (callback != null)
				callback(null);
			yield break;
		}

		JsonData obj = Process(www);
		if (callback != null)
			callback(obj);
	}

	private IEnumerator Get(string url, OnGet callback)
	{
		WWW www = new WWW(url);
		yield return www;
		callback(www);
	}

	/// <summary>
	/// Static scratch buffer shared by all Process calls and reused for each 1024-byte chunk of
	/// gzip output.
	/// </summary>
	static byte[] m_szUnzipBuffer = new byte[1024];

	public JsonData Process(WWW www)
	{
		return Process(www, true);
	}

	public JsonData Process(WWW www, bool bUTF8)
	{
		// An unfinished download yields null rather than partial data.
		if (!www.isDone)
			return null;
	
		string contentEncoding = string.Empty;

		if (www.responseHeaders.TryGetValue("CONTENT-ENCODING", out contentEncoding))
		{
			// Only an exact "gzip" value is decompressed. Any other encoding falls through and is
			// parsed as raw bytes.
			switch (contentEncoding)
			{
				case "gzip":
				{
					GZipInputStream z = new GZipInputStream(new MemoryStream(www.bytes));
					MemoryStream ms = new MemoryStream();
					int nSize = 0;
					// Read returns 0 at the end of the stream, which ends the copy loop.
					while ((nSize = z.Read(m_szUnzipBuffer, 0, m_szUnzipBuffer.Length)) != 0)
					{
						ms.Write(m_szUnzipBuffer, 0, nSize);
					}

					byte[] uzData = ms.ToArray();

					z.Close();
					ms.Dispose();

					// Decompressed bytes are always decoded as UTF-8, whatever bUTF8 says.
					return JsonMapper.ToObject(new string(System.Text.Encoding.UTF8.GetChars(uzData)));
				}
			}
		}
		
		// An empty body gives null, which Post and Post2 report as a server that returned nothing.
		if (www.bytes.Length == 0)
			return null;


		if (bUTF8)
			return JsonMapper.ToObject(System.Text.Encoding.UTF8.GetString(www.bytes, 0, www.bytes.Length));

		// When bUTF8 is false, WWW chooses the text decoding.
		return JsonMapper.ToObject(www.text);
	}

	private string GenOpID()
	{
		// Seeded once from Random.Range(1000, 9999), whose int upper bound is exclusive, so the
		// first value falls in 1000..9998. Each call then returns the value and increments it:
		// 4321 gives "&v=4321", and the next call gives "&v=4322".
		if (m_n32Opid == 0)
			m_n32Opid = UnityEngine.Random.Range(1000, 9999);
		return "&v=" + m_n32Opid++;
	}
}
