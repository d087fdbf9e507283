// Stand-in for the game's servers: one program on 127.0.0.1 that answers every HTTP call the
// client makes (the game server's <name>.php?do=<Op>, and the others that later files add), its
// state in memory seeded from data.json (or from a state file it saved). Answers are computed from
// the request and the state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ServerStandIn
{
	/// <summary>One request as the handlers read it: the path, the query, the form and the session.</summary>
	public sealed class Request
	{
		public string Host;
		/// <summary>The scheme the client addressed (http, or https through the hosts setting).</summary>
		public string Scheme;
		public string Path;
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public Dictionary<string, string> Form = new Dictionary<string, string>();
		public string Body = string.Empty;
		public string Cookie = string.Empty;
		/// <summary>A JSON body ({"serviceName","callPara"} for the platform's services), else null.</summary>
		public JsonObject Json;
		public string Service;

		public string Get(string key) { string v; return Form.TryGetValue(key, out v) || Query.TryGetValue(key, out v) ? v : null; }
	}

	/// <summary>What a handler answers: a status and a body, with headers to set.</summary>
	public sealed class Reply
	{
		public int Status = 200;
		public string ContentType = "application/json; charset=utf-8";
		public byte[] Body = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static Reply Json(JsonNode node) { return new Reply { Body = Encoding.UTF8.GetBytes(node == null ? "null" : node.ToJsonString()) }; }
		public static Reply Text(string text) { return new Reply { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) }; }
		public static Reply Bytes(byte[] bytes) { return new Reply { ContentType = "application/octet-stream", Body = bytes }; }
		public static Reply NotFound() { return new Reply { Status = 404, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("not found") }; }

		/// <summary>The game server's answer as the client reads it: {"status":1,"data":...}.</summary>
		public static Reply Ok(JsonNode data) { return Json(new JsonObject { ["status"] = 1, ["data"] = data }); }

		/// <summary>The game server's refusal: {"status":0,"message":...,"type":...}.</summary>
		public static Reply Fail(string message, string type = "0") { return Json(new JsonObject { ["status"] = 0, ["message"] = message, ["type"] = type }); }
	}

	public sealed partial class Server : IDisposable
	{
		readonly WebApplication m_app;
		readonly Dictionary<string, Func<Request, Reply>> m_routes = new Dictionary<string, Func<Request, Reply>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The data file's content, the seed of the state.</summary>
		public readonly JsonObject Data;

		/// <summary>Guards the state: requests come on several threads.</summary>
		public readonly object Lock = new object();

		public int Port { get; private set; }

		public static string Folder { get { return AppContext.BaseDirectory; } }

		public static JsonObject Settings()
		{
			return (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, "settings.json")));
		}

		Server(int port, string dataFile)
		{
			Data = (JsonObject)JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(Folder, "data.json")), null, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			// Each file of the server adds its answers in a method named Register<Part>.
			foreach (System.Reflection.MethodInfo m in typeof(Server).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
				if (m.Name.StartsWith("Register") && m.GetParameters().Length == 0) m.Invoke(this, null);
			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
			m_app = builder.Build();
			m_app.Run(Handle);
		}

		/// <summary>Starts the server on 127.0.0.1, its chat on the settings' "chatPort"; port 0 takes free ones.</summary>
		public static Server Start(int port, string dataFile = null)
		{
			Server s = new Server(port, dataFile);
			s.m_app.StartAsync().GetAwaiter().GetResult();
			s.Port = new Uri(s.m_app.Urls.First()).Port;
			s.StartChat(port == 0 ? 0 : (int)Settings()["chatPort"]);
			return s;
		}

		/// <summary>
		/// Adds an answer for a path ("user.php") and operation ("GetUserinfo", or the serviceName of a
		/// JSON call), or for a path alone.
		/// </summary>
		public void Route(string path, string op, Func<Request, Reply> handler)
		{
			m_routes[op == null ? path : path + "?do=" + op] = handler;
		}

		async Task Handle(HttpContext ctx)
		{
			Request req = new Request();
			req.Host = ctx.Request.Host.Host;
			string proto = ctx.Request.Headers["X-Forwarded-Proto"].ToString();
			req.Scheme = proto == "" ? "http" : proto;
			req.Path = ctx.Request.Path.Value.TrimStart('/');
			foreach (var q in ctx.Request.Query) req.Query[q.Key] = q.Value.ToString();
			using (StreamReader r = new StreamReader(ctx.Request.Body, Encoding.UTF8)) req.Body = await r.ReadToEndAsync();
			if (!req.Body.TrimStart().StartsWith("{"))
				foreach (string pair in req.Body.Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
					req.Form[k] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			req.Cookie = ctx.Request.Headers["Cookie"].ToString();
			if (req.Body.TrimStart().StartsWith("{"))
			{
				try { req.Json = JsonNode.Parse(req.Body) as JsonObject; } catch (JsonException) { }
				if (req.Json != null && req.Json["serviceName"] != null) req.Service = req.Json["serviceName"].ToString();
			}
			Reply reply;
			try { reply = Dispatch(req); }
			catch (Exception e) { Console.Error.WriteLine(e); reply = new Reply { Status = 500, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(e.ToString()) }; }
			ctx.Response.StatusCode = reply.Status;
			ctx.Response.ContentType = reply.ContentType;
			foreach (var h in reply.Headers) ctx.Response.Headers[h.Key] = h.Value;
			await ctx.Response.Body.WriteAsync(reply.Body, 0, reply.Body.Length);
		}

		Reply Dispatch(Request req)
		{
			Func<Request, Reply> handler;
			string op = req.Get("do") ?? req.Service;
			if (op != null && m_routes.TryGetValue(req.Path + "?do=" + op, out handler)) { lock (Lock) return req.Service == null ? Versioned(handler(req)) : handler(req); }
			if (m_routes.TryGetValue(req.Path, out handler)) { lock (Lock) return handler(req); }
			return req.Path.EndsWith(".php") ? Reply.Fail("unknown operation " + req.Path + "?do=" + op) : Reply.NotFound();
		}

		/// <summary>Writes the state to a file, which Start then reads in place of data.json.</summary>
		public void Save(string file)
		{
			lock (Lock) File.WriteAllText(file, Data.ToJsonString());
		}

		public void Dispose()
		{
			StopChat();
			m_app.StopAsync().GetAwaiter().GetResult();
			((IDisposable)m_app).Dispose();
		}
	}
}
