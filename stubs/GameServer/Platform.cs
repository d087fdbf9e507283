// Stand-in for the publisher's platform server (httpService.do and pay.do: {"serviceName",
// "callPara"} in, {returnCode, returnMsg, returnObj, returnObjs} out), for the social networks'
// sign-in pages and APIs (Facebook, VK, Weibo), and for the signed customer-service ticket and
// coupon APIs; the outside hosts reach it through the hosts setting and are told apart by the
// Host header. State lives in Data "platform", "social", "tickets" and "coupons". Billing
// answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		readonly Dictionary<string, Func<Request, Reply>> m_sites = new Dictionary<string, Func<Request, Reply>>(StringComparer.OrdinalIgnoreCase);

		void RegisterPlatform()
		{
			Route("pp/httpService.do", null, PlatformService);
			Route("pp/pay.do", null, PlatformService);
			Site("www.facebook.com", "dialog/oauth", req => SignIn("facebook", req));
			Site("oauth.vk.com", "authorize", req => SignIn("vk", req));
			Site("api.weibo.com", "oauth2/authorize", req => SignIn("weibo", req));
			Site("api.weibo.com", "oauth2/access_token", WeiboToken);
			// The stored user is returned whole, whatever the fields parameter asks; the Graph
			// API's me gives only id and name unless fields names more.
			Site("graph.facebook.com", "me", req => SocialApi("facebook", req, u => u.DeepClone()));
			Site("graph.facebook.com", "me/feed", req => SocialApi("facebook", req, u => new JsonObject { ["id"] = u["id"] + "_" + Post("facebook", u, req.Get("message")) }));
			Site("api.vk.com", "method/users.get", req => SocialApi("vk", req, u => new JsonObject { ["response"] = new JsonArray(u.DeepClone()) }));
			Site("api.vk.com", "method/wall.post", req => SocialApi("vk", req, u => new JsonObject { ["response"] = new JsonObject { ["post_id"] = Post("vk", u, req.Get("message")) } }));
			Site("api.weibo.com", "2/users/show.json", req => SocialApi("weibo", req, u => u.DeepClone()));
			Site("api.weibo.com", "2/statuses/update.json", req => SocialApi("weibo", req, u => new JsonObject { ["id"] = Post("weibo", u, req.Get("status")), ["text"] = req.Get("status"), ["user"] = u.DeepClone() }));
			Site("ticketproxy.dev.example", "api/", Tickets);
			Site("coupon.example", "api", Coupon);
		}

		/// <summary>An answer for a path on an outside host.</summary>
		void Site(string host, string path, Func<Request, Reply> handler)
		{
			m_sites[host + "/" + path] = handler;
			Route(path, null, req => {
				Func<Request, Reply> h;
				return m_sites.TryGetValue(req.Host + "/" + req.Path, out h) ? h(req) : Reply.NotFound();
			});
		}

		JsonObject Part(string name) { return (JsonObject)Data[name]; }

		static string Str(JsonNode n) { return n == null ? null : n.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)n : n.ToJsonString(); }

		// --- platform server ---

		static Reply Result(int code, string msg, JsonNode objs)
		{
			return Reply.Json(new JsonObject { ["returnCode"] = code, ["returnMsg"] = msg, ["returnObj"] = null, ["returnObjs"] = objs });
		}

		Reply PlatformService(Request req)
		{
			JsonObject call = req.Body.TrimStart().StartsWith("{") ? JsonNode.Parse(req.Body) as JsonObject : null;
			JsonObject p = call == null ? new JsonObject() : call["callPara"] as JsonObject ?? new JsonObject();
			Func<string, string> arg = key => Str(p[key]);
			JsonObject platform = Part("platform");
			string game = arg("gameName");
			switch (call == null ? null : Str(call["serviceName"]))
			{
				case "getLoginGameServers":
					JsonObject g = platform["games"][game ?? ""] as JsonObject;
					if (g == null) return Result(0, "", null);
					return Result(0, "", new JsonObject { ["NEED_CAPTCHA"] = Str(g["NEED_CAPTCHA"]), ["SERVER_DISTRIBUTE"] = Str(g["SERVER_DISTRIBUTE"]), ["GAME_SERVER"] = g["servers"].ToJsonString() });
				case "getPayChannel":
					JsonArray channels = new JsonArray();
					foreach (JsonNode c in Channels(game).Where(c => Str(c["locale"]) == arg("locale")))
					{
						JsonObject info = (JsonObject)c.DeepClone();
						info.Remove("products");
						info.Remove("locale");
						info.Remove("gameName");
						channels.Add(info);
					}
					return Result(0, "", new JsonObject { ["PAY_CHANNEL"] = channels.ToJsonString() });
				case "getPayChannelProduct":
					JsonNode channel = Channels(game).FirstOrDefault(c => Str(c["pcId"]) == arg("pcId"));
					if (channel == null) return Result(90201, "no such pay channel", null);
					return Result(0, "", new JsonObject { ["PRODUCTS"] = channel["products"].ToJsonString() });
				case "pay":
					return arg("payStep") == "COMMIT" ? CommitOrder(arg("pay_id")) : NewOrder(p, "NEW_ORDER");
				case "yeepayJson":
					return NewOrder(p, "unpaid");
				case "loginGame":
					return LoginGame(p);
				case "thirdPartyBind":
					return ThirdPartyBind(p);
			}
			return Result(90001, "unknown service", null);
		}

		IEnumerable<JsonNode> Channels(string game)
		{
			return Part("platform")["payChannels"].AsArray().Where(c => Str(c["gameName"]) == game);
		}

		/// <summary>An order for a product of the channel, at the product's price; nothing is paid.</summary>
		Reply NewOrder(JsonObject p, string state)
		{
			string channel = Str(p["payChannel"]), productId = Str(p["productId"]);
			JsonNode product = Channels(Str(p["gameName"])).Where(c => Str(c["payChannel"]) == channel)
				.SelectMany(c => c["products"].AsArray()).FirstOrDefault(x => Str(x["productId"]) == productId);
			// The Xsolla button's order names no product: the amount is chosen on Xsolla's page.
			if (product == null && (channel != "XSOLLA" || productId != null)) return Result(90202, "no such product", null);
			JsonArray orders = Part("platform")["orders"].AsArray();
			JsonObject order = (JsonObject)p.DeepClone();
			order.Remove("pa9CardPwd");
			order["pay_id"] = "P" + (100001 + orders.Count);
			order["price"] = product == null ? null : Str(product["productDefaultPrice"]);
			order["state"] = state;
			orders.Add(order);
			if (state == "unpaid") return Result(90301, "not paid", new JsonObject { ["pay_id"] = Str(order["pay_id"]), ["state"] = state });
			return Result(0, "", new JsonObject { ["pay_id"] = Str(order["pay_id"]), ["payStep"] = "COMMIT" });
		}

		/// <summary>Sends the order to the pay page, where it stays unpaid.</summary>
		Reply CommitOrder(string payId)
		{
			JsonNode order = Part("platform")["orders"].AsArray().FirstOrDefault(o => Str(o["pay_id"]) == payId);
			if (order == null) return Result(90203, "no such order", null);
			order["state"] = "unpaid";
			return Result(0, "", new JsonObject { ["redirectUrl"] = Str(Part("platform")["payPage"]) + "?pay_id=" + payId });
		}

		/// <summary>The social user the token was given to, if it is one of the network's tokens.</summary>
		JsonObject TokenUser(string network, string token)
		{
			JsonNode t = token == null ? null : Part("social")["tokens"][token];
			return t != null && Str(t) == network ? (JsonObject)Part("social")[network]["user"] : null;
		}

		/// <summary>Signs in with a social account: the passport user bound to it, or a new one.</summary>
		Reply LoginGame(JsonObject p)
		{
			string sns = Str(p["snsName"]);
			JsonObject snsUser = TokenUser(sns, Str(p["accessToken"]));
			if (snsUser == null || (p["snsUserId"] != null && Str(p["snsUserId"]) != Str(snsUser["id"]))) return Result(90102, "social sign-in refused", null);
			JsonObject user = Account(u => u["sns"] != null && Str(u["sns"][sns]) == Str(snsUser["id"]));
			if (user == null)
			{
				user = NewAccount(sns, Str(p["udid"]), sns + "_" + Str(snsUser["id"]), null, null);
				user["sns"][sns] = Str(snsUser["id"]);
			}
			return Result(0, "", PassportUser(user, Str(p["gameName"])));
		}

		/// <summary>Binds a social account to a passport user (its name and password), or unbinds it.</summary>
		Reply ThirdPartyBind(JsonObject p)
		{
			JsonArray users = Accounts;
			JsonNode user = users.FirstOrDefault(u => Str(u["userName"]) == Str(p["userName"]));
			if (user == null) return Result(90101, "no such user", null);
			if (user["password"] == null || Str(user["password"]) != Str(p["password"])) return Result(90103, "wrong password", null);
			string sns = Str(p["snsName"]);
			JsonObject snsUser = TokenUser(sns, Str(p["accessToken"]));
			if (snsUser == null || (p["snsUserId"] != null && Str(p["snsUserId"]) != Str(snsUser["id"]))) return Result(90102, "social sign-in refused", null);
			string id = Str(snsUser["id"]);
			JsonObject bound = (JsonObject)user["sns"];
			if (string.Equals(Str(p["bindFlag"]), "unbind", StringComparison.OrdinalIgnoreCase))
			{
				if (Str(bound[sns]) != id) return Result(90106, "not bound", null);
				bound.Remove(sns);
			}
			else
			{
				if (users.Any(u => u != user && Str(u["sns"][sns]) == id)) return Result(90105, "bound to another user", null);
				bound[sns] = id;
			}
			return Result(0, "", null);
		}

		// --- social networks ---

		/// <summary>The sign-in page: signs in the network's user and sends the browser back to redirect_uri.</summary>
		Reply SignIn(string network, Request req)
		{
			string redirect = req.Get("redirect_uri"), id = Str(Part("social")[network]["user"]["id"]);
			if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(req.Get("client_id"))) return new Reply { Status = 400, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("redirect_uri and client_id are required") };
			string to;
			// The user of the social part is signed in at once, with no login or consent page as
			// on the real networks. Any response_type but code, a missing one included, gets a
			// token in the fragment, whereas Facebook's dialog answers with a code when none is
			// asked for.
			if (req.Get("response_type") == "code")
			{
				string code = Guid.NewGuid().ToString("N");
				Part("social")["codes"][code] = network;
				to = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code;
			}
			else
			{
				string token = network + "." + Guid.NewGuid().ToString("N");
				Part("social")["tokens"][token] = network;
				// expires_in says a day, but TokenUser never checks a token's age, so a token
				// given here lasts as long as the state does, unlike the networks' own tokens,
				// which expire.
				to = redirect + "#access_token=" + token + "&expires_in=86400" + (network == "vk" ? "&user_id=" + id : network == "weibo" ? "&uid=" + id : "");
			}
			Reply r = new Reply { Status = 302, ContentType = "text/plain" };
			r.Headers["Location"] = to;
			return r;
		}

		/// <summary>Weibo's code exchange: a code given once for a token.</summary>
		Reply WeiboToken(Request req)
		{
			JsonObject codes = (JsonObject)Part("social")["codes"];
			string code = req.Get("code") ?? "";
			// Only the code is checked. The client_id, client_secret and redirect_uri that Weibo's
			// token endpoint requires are never read, and a code from any client is accepted.
			if (Str(codes[code]) != "weibo") return WeiboError(21325, "invalid_grant");
			codes.Remove(code);
			string token = "weibo." + Guid.NewGuid().ToString("N");
			Part("social")["tokens"][token] = "weibo";
			return Reply.Json(new JsonObject { ["access_token"] = token, ["remind_in"] = "86400", ["expires_in"] = 86400, ["uid"] = Str(Part("social")["weibo"]["user"]["id"]) });
		}

		static Reply WeiboError(int code, string error)
		{
			Reply r = Reply.Json(new JsonObject { ["error"] = error, ["error_code"] = code });
			r.Status = 400;
			return r;
		}

		/// <summary>A call with the user's access token; each network refuses a bad token in its own form.</summary>
		Reply SocialApi(string network, Request req, Func<JsonObject, JsonNode> answer)
		{
			JsonObject user = TokenUser(network, req.Get("access_token"));
			if (user != null) return Reply.Json(answer(user));
			if (network == "weibo") return WeiboError(21332, "invalid_access_token");
			if (network == "vk") return Reply.Json(new JsonObject { ["error"] = new JsonObject { ["error_code"] = 5, ["error_msg"] = "User authorization failed: invalid access_token" } });
			return Reply.Json(new JsonObject { ["error"] = new JsonObject { ["message"] = "Invalid OAuth access token.", ["type"] = "OAuthException", ["code"] = 190 } });
		}

		int Post(string network, JsonObject user, string text)
		{
			JsonArray posts = Part("social")[network]["posts"].AsArray();
			posts.Add(new JsonObject { ["from"] = Str(user["id"]), ["text"] = text });
			return posts.Count;
		}

		// --- signed ticket and coupon APIs ---

		/// <summary>True when the request carries the signature its key's secret gives (CMSPSignature's scheme).</summary>
		bool Signed(Request req, string part)
		{
			string secret = Str(Part(part)["keys"][req.Get("_key") ?? ""]);
			if (secret == null || req.Get("_signature") == null) return false;
			List<KeyValuePair<string, string>> fields = req.Form.Where(f => f.Key != "_signature").ToList();
			fields.Sort((a, b) => a.Key.CompareTo(b.Key));
			string query = string.Join("&", fields.Select(f => Rfc3986(f.Key) + "=" + Rfc3986(f.Value)));
			string text = "GET&" + Rfc3986(req.Scheme + "://" + req.Host + "/" + req.Path) + "&" + Rfc3986(query);
			using (HMACSHA1 h = new HMACSHA1(Encoding.UTF8.GetBytes(secret + "&")))
				return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(text))) == req.Get("_signature");
		}

		static string Rfc3986(string s) { return WebUtility.UrlEncode(s).Replace("%7E", "~").Replace("+", "%20"); }

		static Reply Cmsp(int status, JsonNode data, string message)
		{
			JsonObject answer = new JsonObject { ["status"] = status, ["message"] = message };
			if (data != null) answer["data"] = data;
			return Reply.Json(answer);
		}

		Reply Tickets(Request req)
		{
			if (!Signed(req, "tickets")) return Cmsp(0, null, "bad signature");
			JsonArray list = Part("tickets")["list"].AsArray();
			Func<JsonNode, bool> mine = t => Str(t["project_name"]) == req.Get("project_name") && Str(t["project_server"]) == req.Get("project_server") && Str(t["userid"]) == req.Get("userid");
			switch (req.Get("func"))
			{
				case "getticketlist":
					int offset, limit;
					int.TryParse(req.Get("offset"), out offset);
					if (!int.TryParse(req.Get("limit"), out limit)) limit = 20;
					// unread=0 asks for the tickets with an unread answer only.
					JsonArray page = new JsonArray(list.Where(mine).Where(t => req.Get("unread") != "0" || (bool)t["unread"]).Skip(offset).Take(limit).Select(t => t.DeepClone()).ToArray());
					return Cmsp(1, page.ToJsonString(), "");
				case "postticket":
					string code = "T" + (1001 + list.Count);
					list.Add(new JsonObject { ["ticketCode"] = code, ["project_name"] = req.Get("project_name"), ["project_server"] = req.Get("project_server"), ["userid"] = req.Get("userid"), ["subject"] = req.Get("subject"), ["body"] = req.Get("body"), ["parent_id"] = req.Get("parent_id"), ["type"] = req.Get("type"), ["callback_uri"] = req.Get("callback_uri"), ["callback_key"] = req.Get("callback_key"), ["callback_method"] = req.Get("callback_method"), ["status"] = "open", ["unread"] = false });
					return Cmsp(1, code, "");
				case "getunreadnum":
					return Cmsp(1, list.Where(mine).Count(t => (bool)t["unread"]), "");
				case "getticket":
					JsonNode ticket = list.Where(mine).FirstOrDefault(t => Str(t["ticketCode"]) == req.Get("ticketCode"));
					if (ticket == null) return Cmsp(0, null, "no such ticket");
					ticket["unread"] = false;
					return Cmsp(1, ticket.ToJsonString(), "");
			}
			return Cmsp(0, null, "unknown func");
		}

		Reply Coupon(Request req)
		{
			if (!Signed(req, "coupons")) return Cmsp(0, null, "bad signature");
			if (req.Get("func") != "exchange") return Cmsp(0, null, "unknown func");
			JsonNode code = Part("coupons")["codes"][req.Get("code") ?? ""];
			if (code == null || Str(code["project"]) != req.Get("project_name")) return Cmsp(0, null, "invalid code");
			if (code["used_by"] != null) return Cmsp(0, null, "code already used");
			code["used_by"] = JsonNode.Parse(req.Get("userinfo") ?? "null");
			code["used_on"] = req.Get("project_server");
			return Cmsp(1, Str(code["gift"]), "");
		}
	}
}
