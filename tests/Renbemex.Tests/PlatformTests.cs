/*
 * Drives the platform SDK's parts directly, without the game's screens, and checks each against
 * the answers delivered back to the test and the records the local server keeps in
 * game.Host.Server.Data. Each test builds a Game in a using block, sets up only the pieces it
 * touches (a Receiver object named "LoginRegister", the PPServiceManager through Sdk, a plugin
 * instance), then advances frames with Frames or Settle so queued callbacks and web requests
 * complete before asserting. Helpers share no state between tests apart from static configuration
 * such as PPConfigs URLs, which Sdk rewrites each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Renbemex.Enum;
using Renbemex.Model;
using Renbemex.Model.Enum;
using Renbemex.Plugin;
using Renbemex.Plugin.Factory;
using Renbemex.Service;
using Renbemex.Service.ServerLayer;
using Renbemex.Utils;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	/// <summary>The platform SDK (001_Platform, 002_Renbemex) against the native plugin and server stand-ins.</summary>
	public class PlatformTests
	{
		/// <summary>Takes the channel SDK's answers, as LoginRegisterUI does on object "LoginRegister".</summary>
		public class Receiver : MonoBehaviour
		{
			/// <summary>
			/// Each callback appends a word naming the call and then the raw payload, so tests can
			/// check both the order of answers and their content.
			/// </summary>
			public readonly List<string> Got = new List<string>();
			/// <summary>
			/// The handlers are private and reached only by name, because the channel SDK is given
			/// the object name "LoginRegister" plus a method name as strings.
			/// </summary>
			void PTMReadFileCallback(string s) { Got.Add("read " + s); }
			void PTMInitCallback(string s) { Got.Add("init " + s); }
			void PTMLoginCallback(string s) { Got.Add("login " + s); }
			void PTMLoginOutCallback(string s) { Got.Add("out " + s); }
			void PTMPayCallback(string s) { Got.Add("pay " + s); }
			void OnShare(string s) { Got.Add("share " + s); }
		}

		/// <summary>
		/// Records every MHPlatformCallBack call as a short string, keeping arrival order, so one
		/// assertion can check a whole sequence of calls.
		/// </summary>
		class MhRecorder : MHPlatformCallBack
		{
			public readonly List<string> Got = new List<string>();
			public void handleLoginResult(string uid, string username) { Got.Add("login " + uid + " " + username); }
			public void quitMHPlatform() { Got.Add("quit"); }
			public void handlePaymentResult() { Got.Add("pay"); }
			public void handleUserLogout() { Got.Add("logout"); }
		}

		/// <summary>
		/// Parses config.cfg from the streaming assets folder; the cast throws if the file's root
		/// is not a JSON object.
		/// </summary>
		static JsonObject Config()
		{
			return (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(Engine.StreamingAssetsPath, "config.cfg")));
		}

		/// <summary>
		/// The SDK as a fresh start of the app finds it (the Game made its singletons anew), configured
		/// as the game does, with the platform server of config.cfg.
		/// </summary>
		static PPServiceManager Sdk(string gameName = null)
		{
			// The two static URLs are set before init, because they are plain concatenations onto
			// the Passport value and the services read them when they send requests.
			JsonObject cfg = Config();
			PPConfigs.PP_SERVER_URL = (string)cfg["Passport"] + "httpService.do";
			PPConfigs.PP_PaymentUrl = (string)cfg["Passport"] + "pay.do";
			PPConfigs configs = new PPConfigs();
			// A null gameName falls back to the config's GameName; passing another name lets a
			// test ask for a game the server holds no servers for.
			configs.init(gameName ?? (string)cfg["GameName"], ClientType.UnityAndroid, ReleaseChannel.Apple, Language.English);
			PPServiceManager manager = PPServiceManager.GetInstance();
			manager.Init(configs);
			// The user, payment and game-server services are all set up with null, so each test
			// can take whichever it needs from the returned manager.
			manager.InitUserService(null);
			manager.InitPaymentService(null);
			manager.InitGSService(null);
			return manager;
		}

		/// <summary>
		/// The receiver must sit on an object called exactly "LoginRegister", since that is the
		/// target name the tests pass to the channel SDK.
		/// </summary>
		static Receiver LoginRegister() { return new GameObject("LoginRegister").AddComponent<Receiver>(); }

		/// <summary>
		/// Walks a dotted path through the server's JSON, using numeric segments as array indexes
		/// and the rest as keys: "social.weibo.posts.0.text" reads
		/// Data["social"]["weibo"]["posts"][0]["text"]. A missing last key gives null, which tests
		/// use to check removal.
		/// </summary>
		static JsonNode Data(Game game, string path)
		{
			JsonNode n = game.Host.Server.Data;
			// A missing key in the middle of the path leaves n null, so the next step throws
			// instead of returning null.
			foreach (string key in path.Split('.')) n = n is JsonArray ? n[int.Parse(key)] : n[key];
			return n;
		}

		// --- 001: the channel SDK wrapper ---

		[Fact]
		public void ConfigIsReadThroughTheNativePluginAndPointsAtThisMachine()
		{
			using (Game game = new Game())
			{
				Receiver r = LoginRegister();
				global::Platform.Platform.GetInstance().ReadFile("config.cfg", "LoginRegister", "PTMReadFileCallback");
				// One frame is enough for the read answer to reach the receiver; Single also
				// proves that exactly one answer came.
				game.Host.Frames(1);
				Assert.Equal("read " + File.ReadAllText(Path.Combine(Engine.StreamingAssetsPath, "config.cfg")), r.Got.Single());
				Assert.StartsWith("http://127.0.0.1:8080/", (string)Config()["Passport"]);
			}
		}

		[Fact]
		public void ChannelInitThenLoginSignsInTheSettingsUser()
		{
			using (Game game = new Game())
			{
				Receiver r = LoginRegister();
				global::Platform.Platform.GetInstance().Init("txwy", "TXWY_APP_ID", "TXWY_APP_KEY", "", "LoginRegister", "PTMInitCallback");
				global::Platform.Platform.GetInstance().Login("PTMLoginCallback");
				game.Host.Frames(1);
				Assert.StartsWith("init ", r.Got[0]);
				// The login payload is JSON whose "data" field is itself a JSON string, so the uid
				// needs a second parse.
				JsonNode login = JsonNode.Parse(r.Got[1].Substring("login ".Length));
				Assert.Equal(0, (int)login["status"]);
				Assert.Equal(NativePlatform.UserId, (string)JsonNode.Parse((string)login["data"])["uid"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ChannelPayIsUnpaidAndLogoutAndQuitAnswer()
		{
			using (Game game = new Game())
			{
				Receiver r = LoginRegister();
				global::Platform.Platform p = global::Platform.Platform.GetInstance();
				p.Init("kingsoft", "KINGSOFT_APP_ID", "KINGSOFT_APP_KEY", "", "LoginRegister", "PTMInitCallback");
				// Logout and Quit are both routed to PTMLoginOutCallback, so after the init answer
				// at index 0 and the pay answer at index 1 the test expects two "out" entries.
				p.Pay("{'mark':'11'}", "PTMPayCallback");
				p.Logout("PTMLoginOutCallback");
				p.Quit("PTMLoginOutCallback");
				game.Host.Frames(1);
				Assert.Equal(-1, (int)JsonNode.Parse(r.Got[1].Substring("pay ".Length))["status"]);
				Assert.Equal(new[] { "out", "out" }, r.Got.Skip(2).Select(s => s.Split(' ')[0]));
			}
		}

		[Fact]
		public void WebPagesOpenThroughBothNativeBridges()
		{
			using (Game game = new Game())
			{
				Sdk();
				global::Platform.Platform.GetInstance().OpenWebview("http://127.0.0.1:8080/forum");
				WebViewPluginFactory.GetInstance().OpenWebView("http://127.0.0.1:8080/notice");
				game.Host.Frames(1);
				// Both bridges record into the same NativePlatform.WebPages list, in the order the
				// pages were opened.
				Assert.Equal(new[] { "http://127.0.0.1:8080/forum", "http://127.0.0.1:8080/notice" }, NativePlatform.WebPages);
			}
		}

		[Fact]
		public void NativeWeiboSharePostsTheStatus()
		{
			using (Game game = new Game())
			{
				Receiver r = LoginRegister();
				global::Platform.Platform.GetInstance().ShareWeibo("I won a card!", "LoginRegister", "OnShare");
				game.Host.Frames(1);
				Assert.Equal("I won a card!", (string)JsonNode.Parse(r.Got.Single().Substring("share ".Length))["text"]);
				// The share answer echoes the text, and the server stores it as the first Weibo
				// post.
				Assert.Equal("I won a card!", (string)Data(game, "social.weibo.posts.0.text"));
			}
		}

		// --- 002: services ---

		[Fact]
		public void DeviceInfoCarriesTheDeviceId()
		{
			using (Game game = new Game())
			{
				Sdk();
				Assert.Equal(SystemInfo.deviceUniqueIdentifier, new SysUtils().getDeviceInfo().UDID);
			}
		}

		[Fact]
		public void GameServerListComesFromThePlatformServer()
		{
			using (Game game = new Game())
			{
				GSService gs = Sdk().GetGSService();
				ServerResultMsg got = null;
				gs.GetLoginGameServers(null, m => got = m);
				// Settle lets the request reach the server and its answer return before the
				// callback's result is read.
				game.Host.Settle(2);
				Assert.Equal(0, got.returnCode);
				Assert.Equal("S1 Dawn", gs.gameServerGroup.gameServers[0].gsName);
				// SERVER_DISTRIBUTE is read back as the string "1", not a number.
				Assert.Equal("1", gs.gameServerGroup.SERVER_DISTRIBUTE);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void PayChannelsAndAChannelsProductsForTheLocale()
		{
			using (Game game = new Game())
			{
				PaymentService pay = Sdk().GetPaymentService();
				int answers = 0;
				// Asks for channel "13"'s products and counts callbacks, so a second or missing
				// answer would fail the check below.
				pay.GetPayChannelProducts("13", null, m => answers++);
				game.Host.Settle(3);
				Assert.Equal(1, answers);
				// The channel list keeps the server's order; index 2 is XSOLLA, whose single
				// product is checked next.
				Assert.Equal(new[] { "PAYPAL_EC", "GOOGLE_IAP", "XSOLLA", "YEEPAY_WEB" }, pay.PayChanelInfos.Select(c => c.payChannel));
				PayChannelProductInfo product = pay.PayChanelInfos[2].PayChannelProductInfo.Single();
				Assert.Equal("gems_60", product.productId);
				// Each product links back to the channel it was listed under.
				Assert.Equal("XSOLLA", product.payChanelInfo.payChannel);
			}
		}

		/// <summary>
		/// Fetches channel pcId's products without a callback and returns its only product; Single
		/// throws unless exactly one channel has that id and it holds exactly one product.
		/// </summary>
		static PayChannelProductInfo Product(Game game, PaymentService pay, string pcId)
		{
			pay.GetPayChannelProducts(pcId, null, null);
			game.Host.Settle(3);
			return pay.PayChanelInfos.Single(c => c.pcId == pcId).PayChannelProductInfo.Single();
		}

		// --- 002: payment plugins ---

		[Fact]
		public void GoogleIapAnswersUnpaid()
		{
			using (Game game = new Game())
			{
				ServerResultMsg got = null;
				Sdk().GetPaymentService().Pay(PayChannel.GOOGLE_IAP, "udid1", "ann", "role7", "gems_300", null, m => got = m);
				game.Host.Frames(1);
				// Google IAP answers within one frame with -1, no server round trip being waited
				// for.
				Assert.Equal(-1, got.returnCode);
			}
		}

		[Fact]
		public void YeePayCardIsSentAndAnsweredUnpaid()
		{
			using (Game game = new Game())
			{
				List<int> codes = new List<int>();
				// GetSpecParam is a static hook the plugin calls to collect the card details; the
				// test fills them in and commits straight away.
				YeePayPlugin.GetSpecParam = plugin => {
					plugin.Param_spec = new YeePayPlugin_Param_spec { quantity = 1, pa7CardAmt = "10", pa8CardNo = "1234567890", pa9CardPwd = "pw" };
					plugin.PayCommit();
				};
				Sdk().GetPaymentService().Pay(PayChannel.YEEPAY_WEB, "udid1", "ann", "role7", "gems_100", null, m => codes.Add(m.returnCode));
				game.Host.Settle(2);
				// Exactly one callback, with code 90301, is expected for the card payment.
				Assert.Equal(new[] { 90301 }, codes);
				JsonNode order = Data(game, "platform.orders.0");
				Assert.Equal("1234567890", (string)order["pa8CardNo"]);
				// The stored order keeps the card number but has no password field.
				Assert.Null(order["pa9CardPwd"]);
			}
		}

		// --- 002: social networks ---

		static Renbemex.Plugin.SNS.ISNSPlugin SignedIn(Game game, SNSTYPE type, string redirect)
		{
			Renbemex.Plugin.SNS.ISNSPlugin sns = SNSPluginFactory2.getInstance(type);
			sns.init("app1", "secret1", redirect);
			// Starting from ResultCode.Other means a sign-in that never answers fails the SUCCESS
			// assertion.
			ResultCode code = ResultCode.Other;
			sns.GetOAuth((c, m) => code = c);
			game.Host.Settle(3);
			Assert.Equal(ResultCode.SUCCESS, code);
			return sns;
		}

		/// <summary>
		/// Sends a share and a user-info request together, waits once for both, checks the share's
		/// code and returns the raw user-info text for the caller to parse.
		/// </summary>
		static string Share(Game game, Renbemex.Plugin.SNS.ISNSPlugin sns, string text, ResultCode expected)
		{
			ResultCode code = ResultCode.Other;
			string info = null;
			sns.Share(text, (c, m) => code = c);
			sns.GetUserInfo(s => info = s);
			game.Host.Settle(2);
			Assert.Equal(expected, code);
			return info;
		}

		[Fact]
		public void FacebookSignsInSharesAndReadsTheUser()
		{
			using (Game game = new Game())
			{
				Sdk();
				Renbemex.Plugin.SNS.ISNSPlugin fb = SignedIn(game, SNSTYPE.FACEBOOK, "https://www.facebook.com/connect/login_success.html");
				// The text holds "&" and "=", so the post the server stores shows whether the
				// share encodes it intact.
				Assert.Equal("Ann Lee", (string)JsonNode.Parse(Share(game, fb, "fish & chips = lunch", ResultCode.NoError))["name"]);
				Assert.Equal("fish & chips = lunch", (string)Data(game, "social.facebook.posts.0.text"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void VkSignsInSharesAndReadsTheUser()
		{
			using (Game game = new Game())
			{
				Sdk();
				Renbemex.Plugin.SNS.ISNSPlugin vk = SignedIn(game, SNSTYPE.VK, "https://oauth.vk.com/blank.html");
				Assert.Equal("200001", vk.user_id);
				Assert.Equal("Ivan", (string)JsonNode.Parse(Share(game, vk, "privet & #poka", ResultCode.NoError))["response"][0]["first_name"]);
				Assert.Equal("privet & #poka", (string)Data(game, "social.vk.posts.0.text"));
			}
		}

		[Fact]
		public void WeiboSignsInByCodeSharesAndReadsTheUser()
		{
			using (Game game = new Game())
			{
				Sdk();
				Renbemex.Plugin.SNS.ISNSPlugin weibo = SignedIn(game, SNSTYPE.WEIBO, "https://api.weibo.com/oauth2/default.html");
				Assert.Equal("300001", weibo.user_id);
				// After signing in by code, the server's store of issued codes is expected to be
				// empty.
				Assert.Empty(Data(game, "social.codes").AsObject());
				Assert.Equal("xiaoming", (string)JsonNode.Parse(Share(game, weibo, "1+1=2", ResultCode.NoError))["screen_name"]);
				Assert.Equal("1+1=2", (string)Data(game, "social.weibo.posts.0.text"));
			}
		}

		[Fact]
		public void RefusedTokenIsATokenErrorOnEachNetwork()
		{
			using (Game game = new Game())
			{
				Sdk();
				foreach (SNSTYPE type in new[] { SNSTYPE.FACEBOOK, SNSTYPE.VK, SNSTYPE.WEIBO })
				{
					Renbemex.Plugin.SNS.ISNSPlugin sns = SNSPluginFactory2.getInstance(type);
					// The token is set directly with no sign-in, so every network must answer the
					// share with TokenError.
					sns.access_token = "stolen";
					Share(game, sns, "x", ResultCode.TokenError);
				}
				// The refused Weibo share must leave no post behind.
				Assert.Empty(Data(game, "social.weibo.posts").AsArray());
			}
		}

		[Fact]
		public void OldNativeOAuthPluginsGetATokenThatShares()
		{
			using (Game game = new Game())
			{
				Sdk();
				string vkAnswer = null, weiboAnswer = null;
				VKPlugin vk = VKPlugin.GetInstance();
				vk.init("app1", "secret1", "https://oauth.vk.com/blank.html");
				// The share is chained inside the OAuth callback, so it runs only once the plugin
				// holds a token.
				vk.GetGetOAuth(s => vk.Share("from vk & co", r => vkAnswer = r));
				WeiboPlugin weibo = WeiboPlugin.GetInstance();
				weibo.init("app1", "secret1", "https://api.weibo.com/oauth2/default.html");
				weibo.GetGetOAuth(s => weibo.Share("from weibo & co", r => weiboAnswer = r));
				game.Host.Settle(3);
				Assert.Equal("200001", vk.user_id);
				Assert.Equal(1, (int)JsonNode.Parse(vkAnswer)["response"]["post_id"]);
				Assert.Equal("from vk & co", (string)Data(game, "social.vk.posts.0.text"));
				Assert.Equal("from weibo & co", (string)JsonNode.Parse(weiboAnswer)["text"]);
				// A second sign-in is answered too.
				vk.GetGetOAuth(s => vkAnswer = "again");
				weibo.GetGetOAuth(s => weiboAnswer = "again");
				game.Host.Settle(2);
				Assert.Equal(new[] { "again", "again" }, new[] { vkAnswer, weiboAnswer });
			}
		}

		[Fact]
		public void SocialAccountBindsLogsInAndUnbinds()
		{
			using (Game game = new Game())
			{
				UserService users = Sdk().GetUserService();
				Renbemex.Plugin.SNS.ISNSPlugin fb = SignedIn(game, SNSTYPE.FACEBOOK, "https://www.facebook.com/connect/login_success.html");
				List<int> codes = new List<int>();
				// The first bind uses a wrong password and is answered 90103; the second succeeds.
				// Codes arrive as the two binds, the login, then the unbind: 90103, 0, 0, 0.
				users.ThirdPartyBind("renbemex", "udid1", "ann", "wrong", "facebook", null, fb.access_token, "bind", null, m => codes.Add(m.returnCode));
				users.ThirdPartyBind("renbemex", "udid1", "ann", "secret1", "facebook", null, fb.access_token, "bind", null, m => codes.Add(m.returnCode));
				game.Host.Settle(2);
				// The bind stores the Facebook user id under the platform user's sns.facebook key.
				Assert.Equal("100001", (string)Data(game, "platform.users.0.sns.facebook"));
				users.LoginGame(fb.user_id, "facebook", fb.access_token, null, m => codes.Add(m.returnCode));
				game.Host.Settle(2);
				Assert.Equal("5001", users.UserInfo.U_ID);
				Assert.Equal("S1 Dawn", users.UserInfo.GS_NAME);
				users.ThirdPartyBind("renbemex", "udid1", "ann", "secret1", "facebook", null, fb.access_token, "unbind", null, m => codes.Add(m.returnCode));
				game.Host.Settle(2);
				Assert.Equal(new[] { 90103, 0, 0, 0 }, codes);
				// Unbinding removes the key, so the path lookup ends on null.
				Assert.Null(Data(game, "platform.users.0.sns.facebook"));
			}
		}

		// --- 002: tickets, gift codes, the MH channel SDK ---

		[Fact]
		public void TicketsListSubmitUnreadCountAndGet()
		{
			using (Game game = new Game())
			{
				Sdk();
				CMSPPlugin.init("renbemex", "127.0.0.1", "5001", "uid", "en", "cmsp_key", "cmsp_secret");
				CMSPPlugin cmsp = CMSPPlugin.getCurrent();
				List<CMSPResult> got = new List<CMSPResult>();
				// List and unread count are sent together; their answers are expected at indexes 0
				// and 1 of got.
				cmsp.getList("0", "10", true, got.Add);
				cmsp.getUnreadNum(got.Add);
				game.Host.Settle(2);
				cmsp.getticket("T1001", got.Add);
				game.Host.Settle(2);
				// Reading ticket T1001 (index 2) comes before this second count (index 3), which
				// is expected to drop from "1" to "0".
				cmsp.getUnreadNum(got.Add);
				cmsp.submit("1", "Cards & runes missing", "My card is gone", "0", "tickets/answered", "cb_key", "post", got.Add);
				game.Host.Settle(2);
				Assert.All(got, r => Assert.Equal(1, r.status));
				Assert.Equal("T1001", (string)JsonNode.Parse(got[0].data)[0]["ticketCode"]);
				Assert.Equal(new[] { "1", "0" }, new[] { got[1].data, got[3].data });
				Assert.Equal("We have returned them.", (string)JsonNode.Parse(got[2].data)["reply"]);
				Assert.Equal("My card is gone", (string)Data(game, "tickets.list.1.body"));
				// The submitted fields are read back from the new ticket, the second in the server
				// list.
				Assert.Equal(new[] { "Cards & runes missing", "1", "tickets/answered", "post" }, new[] { "subject", "type", "callback_uri", "callback_method" }.Select(k => (string)Data(game, "tickets.list.1." + k)));
				// The submit answer (index 4) carries the code the server gave the new ticket.
				Assert.Equal(got[4].data, (string)Data(game, "tickets.list.1.ticketCode"));
			}
		}

		[Fact]
		public void GiftCodeIsRedeemedOnceAndABadCodeIsRefused()
		{
			using (Game game = new Game())
			{
				Sdk();
				List<CMSPResult> got = new List<CMSPResult>();
				GiftCodePlugin.init("gift_secret", null, got.Add, null);
				GiftCodePlugin gift = GiftCodePlugin.getCurrent();
				gift.api_key = "gift_key";
				gift.project_name = "renbemex";
				gift.project_server = "127.0.0.1";
				gift.U_ID = "5001";
				gift.gameRoleId = "role7";
				// One code twice and then an unknown code; each request is settled before the next
				// so answers stay in order.
				foreach (string code in new[] { "WELCOME2026", "WELCOME2026", "NOPE" })
				{
					gift.GiftCode = code;
					gift.RequestGift();
					game.Host.Settle(2);
				}
				// Only the first redemption succeeds: status 1, then 0 for the repeat and 0 for
				// the bad code.
				Assert.Equal(new[] { 1, 0, 0 }, got.Select(r => r.status));
				Assert.Equal("100 gold", got[0].data);
				Assert.Equal("role7", (string)Data(game, "coupons.codes.WELCOME2026.used_by.roleid"));
			}
		}

		[Fact]
		public void MhChannelSdkAnswersThroughItsCallback()
		{
			using (Game game = new Game())
			{
				Sdk();
				MhRecorder cb = new MhRecorder();
				UnityMhPlatform mh = UnityMhPlatform.GetInstance();
				mh.init("MH_APP_ID", "MH_APP_KEY", cb);
				mh.mhPlatformLogin();
				mh.mhPlatformPayment("60 gems", "1", "1", "m1");
				mh.mhPlatformChangeUser();
				mh.mhPlatformLogout();
				game.Host.Frames(1);
				string user = "login " + NativePlatform.UserId + " " + NativePlatform.UserName;
				// Changing user yields a logout followed by a fresh login, and the final logout is
				// answered with quit.
				Assert.Equal(new[] { user, "pay", "logout", user, "quit" }, cb.Got);
			}
		}

		// --- the rules the jobs rest on ---

		[Fact]
		public void ServerActionPostsTheEnvelopeAndReadsTheAnswer()
		{
			using (Game game = new Game())
			{
				Sdk();
				ServerResultMsg known = null, unknown = null, none = null;
				// A known service, an unknown service and a closed port, each through its own
				// ServerAction.
				new ServerAction().DoAction(PPConfigs.PP_SERVER_URL, "getPayChannelProduct", new Dictionary<string, object> { { "gameName", "renbemex" }, { "pcId", "11" } }, m => known = m);
				new ServerAction().DoAction(PPConfigs.PP_SERVER_URL, "noSuchService", new Dictionary<string, object>(), m => unknown = m);
				// Binding port 0 lets the system choose a free port; stopping the listener at once
				// leaves a port where connections are refused.
				TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
				closed.Start();
				int port = ((IPEndPoint)closed.LocalEndpoint).Port;
				closed.Stop();
				new ServerAction().DoAction("http://127.0.0.1:" + port + "/pp/httpService.do", "getPayChannel", new Dictionary<string, object>(), m => none = m);
				game.Host.Settle(2);
				// returnObjs holds JSON whose PRODUCTS field is again a JSON string, hence the two
				// parses.
				Assert.Equal("gems_60", (string)JsonNode.Parse((string)JsonNode.Parse(known.returnObjs)["PRODUCTS"])[0]["productId"]);
				// When no single object is returned, returnObj holds the text "null" rather than a
				// null reference.
				Assert.Equal("null", known.returnObj);
				Assert.Equal(90001, unknown.returnCode);
				// A refused connection is reported through the callback with -1 and this message
				// rather than thrown.
				Assert.Equal(new object[] { -1, "unexpect exception" }, new object[] { none.returnCode, none.returnMsg });
			}
		}

		[Fact]
		public void GameWithoutServersAnswersNullAndKeepsNoGroup()
		{
			using (Game game = new Game())
			{
				GSService gs = Sdk("another-game").GetGSService();
				ServerResultMsg got = null;
				gs.GetLoginGameServers(null, m => got = m);
				game.Host.Settle(2);
				// With no servers for the game, returnObjs is the text "null" and no group is
				// kept.
				Assert.Equal("null", got.returnObjs);
				Assert.Null(gs.gameServerGroup);
			}
		}

		[Fact]
		public void MissingPayChannelIsRefused()
		{
			using (Game game = new Game())
			{
				PaymentService pay = Sdk().GetPaymentService();
				ServerResultMsg got = null;
				pay.GetPayChannelProducts("99", null, m => got = m);
				game.Host.Settle(3);
				// A channel id the server does not list is answered with -1.
				Assert.Equal(-1, got.returnCode);
				PayChannelProductInfo product = Product(game, pay, "11");
				// Renaming the fetched product's channel to one Pay has no plugin for makes it
				// throw ArgumentException.
				product.payChanelInfo.payChannel = "MOL_WEB";
				Assert.Throws<ArgumentException>(() => pay.Pay(product, "udid1", "ann", "role7", null, m => { }));
			}
		}
	}
}
