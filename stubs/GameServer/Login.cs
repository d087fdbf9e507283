// Stand-in for the game's servers: the publisher's passport (accounts, guest logins, the server
// list, e-mail and password), the captcha service, the partner channel's master login, and the
// game server's logins with their session cookie.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		readonly System.Collections.Generic.Dictionary<string, string> m_sessions = new System.Collections.Generic.Dictionary<string, string>();
		readonly System.Collections.Generic.Dictionary<string, string> m_captchas = new System.Collections.Generic.Dictionary<string, string>();
		string m_lastCaptcha;

		/// <summary>The answer of the last captcha picture handed out (what its picture shows), and how many were.</summary>
		public string CaptchaAnswer() { lock (Lock) return m_captchas[m_lastCaptcha]; }
		public int CaptchaCount { get; private set; }
		int m_next = 1000;

		/// <summary>The passport's accounts: guests, named accounts, social and master accounts.</summary>
		JsonArray Accounts { get { return Part("platform")["users"].AsArray(); } }

		/// <summary>The game's entry on the platform: its servers, the recommended one, whether a captcha is asked.</summary>
		JsonObject Game(string gameName)
		{
			JsonObject games = (JsonObject)Part("platform")["games"];
			return (JsonObject)(games[gameName ?? string.Empty] ?? games.First().Value);
		}
		public JsonObject Users { get { return (JsonObject)(Data["users"] ?? (Data["users"] = new JsonObject())); } }


		string NewId() { return (++m_next).ToString() + RandomNumberGenerator.GetInt32(100000, 999999); }

		/// <summary>A keyed hash of the values, so a signature can be checked without storing it.</summary>
		static string Sign(params string[] values)
		{
			using (HMACSHA1 h = new HMACSHA1(Encoding.UTF8.GetBytes("stand-in")))
				return Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", values)))).ToLowerInvariant();
		}

		/// <summary>The passport's answer: returnCode as text, "0" when done.</summary>
		static Reply PassportReply(string code, JsonNode objs = null)
		{
			JsonObject o = new JsonObject { ["returnCode"] = code };
			if (objs != null) o["returnObjs"] = objs;
			return Reply.Json(o);
		}

		string Para(Request req, string key)
		{
			JsonNode para = req.Json == null ? null : req.Json["callPara"];
			return para == null ? null : Str(para[key]);
		}

		JsonObject Account(Func<JsonObject, bool> match) { return Accounts.OfType<JsonObject>().FirstOrDefault(match); }

		/// <summary>The game server of that id, else the game's first.</summary>
		JsonObject ServerOf(string gameName, string id)
		{
			JsonArray servers = Game(gameName)["servers"].AsArray();
			return servers.OfType<JsonObject>().FirstOrDefault(s => Str(s["gsId"]) == id) ?? servers.OfType<JsonObject>().First();
		}

		/// <summary>The user and game server the passport hands the game (its returnObjs), with a new game key.</summary>
		JsonObject PassportUser(JsonObject account, string gameName)
		{
			Func<JsonNode, string> S = n => Str(n) ?? string.Empty;
			string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
			JsonObject gs = ServerOf(gameName, S(account["serverId"]));
			return new JsonObject
			{
				["userName"] = S(account["userName"]), ["timestamp"] = timestamp, ["key"] = Sign(S(account["U_ID"]), timestamp),
				// G_TYPE: the social network the account is bound to, else the kind of account.
				["U_ID"] = S(account["U_ID"]), ["G_TYPE"] = account["sns"] is JsonObject sns && sns.Count > 0 ? sns.First().Key : S(account["type"]),
				["GS_IP"] = S(gs["gsIp"]), ["GS_PORT"] = S(gs["gsPort"]), ["GS_NAME"] = S(gs["gsName"]), ["GS_ID"] = S(gs["gsId"]),
				["GS_CHAT_IP"] = S(gs["gsChatIp"]), ["GS_CHAT_PORT"] = S(gs["gsChatPort"]), ["GS_DESC"] = S(gs["gsDesc"]),
			};
		}

		JsonObject NewAccount(string type, string udid, string userName, string password, string serverId)
		{
			JsonObject account = new JsonObject
			{
				["U_ID"] = NewId(), ["type"] = type, ["udid"] = udid, ["userName"] = userName ?? "guest" + m_next,
				["password"] = password, ["email"] = string.Empty, ["serverId"] = serverId, ["sns"] = new JsonObject(),
			};
			Accounts.Add(account);
			return account;
		}

		// The passport's refusals.
		const string NoAccount = "90101", NameTaken = "90102", WrongPassword = "90103", NoEmail = "90104", BadCaptcha = "60023";

		void RegisterLogin()
		{
			Route("pp/httpService.do", "loginByUdid", req =>
			{
				string udid = Para(req, "udid");
				JsonObject account = Account(a => Str(a["type"]) == "udid" && Str(a["udid"]) == udid) ?? NewAccount("udid", udid, null, null, null);
				return PassportReply("0", PassportUser(account, Para(req, "gameName")));
			});
			Route("pp/httpService.do", "loginByUserName", req =>
			{
				JsonObject account = Account(a => Str(a["type"]) == "name" && Str(a["userName"]) == Para(req, "userName"));
				if (account == null) return PassportReply(NoAccount);
				if (Str(account["password"]) != Para(req, "password")) return PassportReply(WrongPassword);
				return PassportReply("0", PassportUser(account, Para(req, "gameName")));
			});
			Route("pp/httpService.do", "getServerList", req => PassportReply("0", new JsonObject
			{
				["NEED_CAPTCHA"] = Str(Game(Para(req, "gameName"))["NEED_CAPTCHA"]),
				["GAME_SERVER"] = Game(Para(req, "gameName"))["servers"].ToJsonString(),
				["RECOMMENT_SERVER_ID"] = Str(Game(Para(req, "gameName"))["RECOMMEND"]),
			}));
			Route("pp/httpService.do", "checkCaptcha", req =>
			{
				string answer;
				bool ok = m_captchas.TryGetValue(Para(req, "challenge") ?? string.Empty, out answer) && string.Equals(answer, Para(req, "response"), StringComparison.OrdinalIgnoreCase);
				return PassportReply(ok ? "0" : BadCaptcha);
			});
			Route("pp/httpService.do", "checkGameActivatedByUdid", req =>
			{
				string name = Para(req, "userName");
				if (Account(a => Str(a["userName"]) == name) != null) return PassportReply("0");
				bool phoneHasAccount = Account(a => Str(a["type"]) == "name" && Str(a["udid"]) == Para(req, "udid")) != null;
				return PassportReply(phoneHasAccount ? "90405" : "90204");
			});
			Route("pp/httpService.do", "registUserName", req =>
			{
				string name = Para(req, "userName");
				if (Account(a => Str(a["userName"]) == name) != null) return PassportReply(NameTaken);
				if (Str(Game(Para(req, "gameName"))["NEED_CAPTCHA"]) == "Y")
				{
					string answer;
					if (!m_captchas.TryGetValue(Para(req, "challenge") ?? string.Empty, out answer) || !string.Equals(answer, Para(req, "captcha"), StringComparison.OrdinalIgnoreCase))
						return PassportReply(BadCaptcha);
					m_captchas.Remove(Para(req, "challenge"));
				}
				string serverId = string.IsNullOrEmpty(Para(req, "serverId")) ? null : Para(req, "serverId");
				return PassportReply("0", PassportUser(NewAccount("name", Para(req, "udid"), name, Para(req, "password"), serverId), Para(req, "gameName")));
			});
			Route("pp/httpService.do", "forgetPwd", req =>
			{
				JsonObject account = Account(a => Str(a["userName"]) == Para(req, "userName"));
				if (account == null) return PassportReply(NoAccount);
				if (string.IsNullOrEmpty(Str(account["email"]))) return PassportReply(NoEmail);
				account["mailed"] = (account["mailed"] == null ? 0 : (int)account["mailed"]) + 1;
				return PassportReply("0");
			});
			Route("pp/httpService.do", "changePwd", req =>
			{
				JsonObject account = Account(a => Str(a["userName"]) == Para(req, "userName"));
				if (account == null) return PassportReply(NoAccount);
				if (Str(account["password"]) != Para(req, "oldPassword")) return PassportReply(WrongPassword);
				account["password"] = Para(req, "newPassword");
				return PassportReply("0");
			});
			Route("pp/httpService.do", "bindEmailOutGame", req =>
			{
				JsonObject account = Account(a => Str(a["userName"]) == Para(req, "userName"));
				if (account == null) return PassportReply(NoAccount);
				if (Str(account["password"]) != Para(req, "password")) return PassportReply(WrongPassword);
				account["email"] = Para(req, "email");
				return PassportReply("0");
			});

			// The captcha service: a challenge, then its picture (the answer; a blank image here, the
			// answer is in the server's log).
			Route("recaptcha/api/challenge", null, req =>
			{
				string challenge = NewId();
				string answer = "w" + RandomNumberGenerator.GetInt32(1000, 9999);
				m_captchas[challenge] = answer;
				m_lastCaptcha = challenge;
				CaptchaCount++;
				Console.Error.WriteLine("captcha " + challenge + ": " + answer);
				return Reply.Text("var RecaptchaState = {\n    challenge : '" + challenge + "',\n    timeout : 1800\n};");
			});
			Route("recaptcha/api/image", null, req => m_captchas.ContainsKey(req.Get("c") ?? string.Empty) ? Reply.Bytes(new byte[] { 0x89, 0x50, 0x4E, 0x47 }) : Reply.NotFound());

			// The partner channel's master account server.
			Route("mpassport.php", "Plogin", req =>
			{
				string uid = req.Get("uid");
				JsonObject account = Account(a => Str(a["type"]) == "master" && Str(a["udid"]) == uid);
				bool isNew = account == null;
				if (isNew) account = NewAccount("master", uid, req.Get("userName"), null, null);
				string time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
				string uin = Str(account["U_ID"]);
				JsonObject gs = ServerOf(Str(Data["masterGame"]), Str(account["serverId"]));
				return Reply.Ok(new JsonObject
				{
					["new"] = isNew,
					["current"] = new JsonObject
					{
						["GS_ID"] = Str(gs["gsId"]), ["GS_NAME"] = Str(gs["gsName"]), ["GS_IP"] = Str(gs["gsServiceUrl"]),
						["GS_STATUS"] = Str(gs["gsState"]), ["GS_CHAT_IP"] = Str(gs["gsChatIp"]), ["GS_CHAT_PORT"] = Str(gs["gsChatPort"]),
					},
					["uinfo"] = new JsonObject
					{
						["uin"] = uin, ["nick"] = Str(account["userName"]), ["time"] = time, ["MUid"] = uid,
						["sign"] = Sign("sign", uin, time), ["ppsign"] = Sign("pp", uin, time),
					},
				});
			});
			Func<Request, Reply> masterCheck = req =>
				req.Get("sign") == Sign("sign", req.Get("uin"), req.Get("time")) ? Reply.Ok(new JsonObject()) : Reply.Fail("bad sign");
			Route("mpassport.php", "Pselect", masterCheck);
			Route("mpassport.php", "Pcheck", masterCheck);

			// The game server's logins: each opens a session, kept in a cookie.
			Route("login.php", "PassportLogin", req =>
			{
				JsonObject account = Account(a => Str(a["U_ID"]) == req.Get("Password"));
				if (account == null || Sign(req.Get("Password"), req.Get("time")) != req.Get("key"))
					return Reply.Fail("login refused");
				return GameLogin(Str(account["U_ID"]), Str(account["userName"]));
			});
			Route("login.php", "MpLogin", req =>
			{
				if (req.Get("ppsign") != Sign("pp", req.Get("uin"), req.Get("time"))) return Reply.Fail("login refused");
				return GameLogin("m" + req.Get("uin"), req.Get("nick"));
			});
			Route("user.php", "GetUserinfo", req => WithUser(req, user =>
			{
				string open = (long)Mystic(user)["Until"] > 0 ? "1" : "0";
				JsonObject info = (JsonObject)user.DeepClone();
				info["openMysticalMaze"] = open;
				return Reply.Ok(info);
			}));
			Route("user.php", "EditLostPoint", req => WithUser(req, user => { user["LostPoint"] = req.Get("LostPoint"); return Reply.Ok(new JsonObject()); }));
			Route("user.php", "EditNickName", req => WithUser(req, user =>
			{
				string nick = (req.Get("NickName") ?? string.Empty).Trim();
				if (nick.Length == 0) return Reply.Fail("empty nickname");
				if (Users.Any(u => Str(u.Value["NickName"]) == nick && u.Value != user)) return Reply.Fail("nickname taken");
				user["NickName"] = nick;
				user["Sex"] = req.Get("Sex") == "1" ? 1 : 0;
				if (!string.IsNullOrEmpty(req.Get("InviteCode"))) user["InvitedBy"] = req.Get("InviteCode");
				return Reply.Ok(new JsonObject());
			}));
		}

		/// <summary>Opens a session for the user, made on the first login.</summary>
		Reply GameLogin(string uid, string userName)
		{
			JsonObject user = (JsonObject)Users[uid];
			if (user == null)
			{
				user = NewUser(uid, userName);
				Users[uid] = user;
			}
			string session = NewId();
			m_sessions[session] = uid;
			Reply reply = Reply.Ok(new JsonObject { ["isSetNick"] = string.IsNullOrEmpty(Str(user["NickName"])) ? 1 : 0, ["Uid"] = uid });
			reply.Headers["Set-Cookie"] = "PHPSESSID=" + session + "; path=/";
			return reply;
		}

		/// <summary>A new player: the "newUser" template of the data file, with its own ids and invite code.</summary>
		JsonObject NewUser(string uid, string userName)
		{
			JsonObject user = Data["newUser"] == null ? new JsonObject() : (JsonObject)Data["newUser"].DeepClone();
			user["Uid"] = uid;
			user["UserName"] = userName;
			user["NickName"] = string.Empty;
			user["InviteCode"] = NewId();
			return user;
		}

		/// <summary>The user of the request's session, or null.</summary>
		public JsonObject SessionUser(Request req)
		{
			foreach (string part in req.Cookie.Split(';'))
			{
				string p = part.Trim();
				string uid;
				if (p.StartsWith("PHPSESSID=") && m_sessions.TryGetValue(p.Substring(10), out uid)) return (JsonObject)Users[uid];
			}
			return null;
		}

		/// <summary>Runs the answer for the session's user; a request without a session is refused.</summary>
		public Reply WithUser(Request req, Func<JsonObject, Reply> answer)
		{
			JsonObject user = SessionUser(req);
			return user == null ? Reply.Fail("not logged in") : answer(user);
		}
	}
}
