/*
 * Drives the login scene through clicks and typing on named UI paths, then checks both what the
 * screens show and what the passport and game test servers stored. Each test builds its own Game,
 * reaches the login screen with ToLogin, and works through its flow with Click and Type, which
 * fail the test at once when a path is missing. Accounts returns the passport's account array
 * itself, so AddAccount before ToLogin seeds an account the server will answer for. The asserts
 * read the same array to see what registration or binding wrote. Restart followed by ToLogin plays
 * the player's next start, which is how the tests check what is remembered between sessions.
 */
using System.Linq;
using System.Text.Json.Nodes;
using ServerStandIn;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	/// <summary>Scene login as a player meets it, against the passport, captcha, master and game server stand-ins.</summary>
	public class LoginTests
	{
		/// <summary>
		/// Path prefixes of the login-register, account-login and nickname screens; N keeps its
		/// trailing slash, so tests that need the screen object itself trim it.
		/// </summary>
		const string L = "UIRoot/LoginRegister/", A = "UIRoot/AccountLogin/", N = "UIRoot/SetNickUI/";

		static void ToLogin(Game game)
		{
			// Forty frames let the logo finish fading in; LogoTests shows that a tap after one
			// frame is ignored, so clicking sooner would fail the assert.
			game.Host.Frames(40);
			Assert.True(game.Host.Click("LogoScene"));
			// Settling after the tap lets the login scene load before the caller looks for its
			// controls.
			game.Host.Settle(5);
		}

		static void Click(Game game, string path)
		{
			// The path is the assert's message, so a failed click names the control; settling
			// afterwards lets what the click started play out before the next step.
			Assert.True(game.Host.Click(path), path);
			game.Host.Settle(5);
		}

		static void Type(Game game, string path, string text) { Assert.True(game.Host.Type(path, text), path); }

		/// <summary>The message the top box shows.</summary>
		static string Box(Game game) { return game.Host.Text("UIRoot/Alpha_MsgBox/m_pobjText"); }

		/// <summary>
		/// Looks up the text for an id in the game's own language table, so expected messages
		/// follow the run's language instead of being written out.
		/// </summary>
		static string Ui(string id) { return Singleton<LanguageSystem>.Instance.IDTable.GetUIString(id); }

		/// <summary>
		/// AsArray casts the node held in the server's data, so adding to the result changes what
		/// the passport serves.
		/// </summary>
		static JsonArray Accounts(Game game) { return game.Host.Server.Data["platform"]["users"].AsArray(); }

		static void AddAccount(Game game, string name, string password, string email = "")
		{
			// Every account added here has the same U_ID and an empty sns object; email defaults
			// to empty, and the account-management test relies on that before it binds one.
			Accounts(game).Add(new JsonObject { ["U_ID"] = "7001", ["type"] = "name", ["userName"] = name, ["password"] = password, ["email"] = email, ["sns"] = new JsonObject() });
		}

		static void SetNick(Game game, string nick)
		{
			// The caller must already be on the nickname screen, or Type's assert fails.
			Type(game, N + "m_objName", nick);
			Click(game, N + "OnClickStart");
		}

		[Fact]
		public void GuestLoginSetsNicknameThenTheNextStartLogsInAlone()
		{
			using (Game game = new Game())
			{
				ToLogin(game);
				// A device login with no account yet leads to the nickname screen instead of the
				// game.
				Click(game, L + "OnClickUDIDLogin");
				Assert.NotNull(game.Host.Find("UIRoot/SetNickUI"));
				Click(game, N + "OnClickWoman");
				SetNick(game, "Alice");
				// Either the update or the main scene counts as past login.
				Assert.Contains(Application.loadedLevelName, new[] { "update", "main" });
				// Single fails unless exactly one game-server user has a key other than 5001, so
				// this also checks that exactly one user was made.
				JsonObject user = (JsonObject)game.Host.Server.Users.Single(u => u.Key != "5001").Value;
				Assert.Equal(new[] { "Alice", "1", "2" }, new[] { (string)user["NickName"], user["Sex"].ToString(), (string)user["LostPoint"] });

				// With no login button pressed after the restart, reaching update or main shows
				// that the device login ran alone.
				game.Restart();
				ToLogin(game);
				Assert.Contains(Application.loadedLevelName, new[] { "update", "main" });
				// A single udid account means the second start reused the first account instead of
				// registering another.
				Assert.Single(Accounts(game).Where(a => (string)a["type"] == "udid"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void TheNextStartOfThePlayerKeepsTheServersStateAndLogsInAlone()
		{
			using (Game game = new Game())
			{
				// The callback edits the server's user before the lobby, so the coin value shown
				// after the reboot can only come from the server.
				game.EnterLobby(user => user["Coins"] = 1234);
				game.Reboot();
				ToLogin(game);
				// Polls up to 30 settles of 30 frames until the main scene loads, since the
				// automatic login can pass through other scenes first.
				for (int i = 0; i < 30 && Application.loadedLevelName != "main"; i++) game.Host.Settle(30);
				Assert.Equal("main", Application.loadedLevelName);
				Assert.Equal(new[] { "Alice", "1234" }, new[] { "m_pobjNameLabel", "m_pobjCoinLabel" }.Select(l => game.Host.Text("UIRoot/MainInterface/UserInfoNotice/" + l)));
			}
		}

		[Fact]
		public void AccountLoginKeepsThePasswordOnlyWhenAsked()
		{
			using (Game game = new Game())
			{
				// Seeded before ToLogin so the passport knows the account when the login is sent.
				AddAccount(game, "alice", "secret");
				ToLogin(game);
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnLogin");
				Type(game, "UIRoot/AccountLogin_Login/m_objAccount", "alice");
				Type(game, "UIRoot/AccountLogin_Login/m_objPassword", "secret");
				// Ticking save password on this first login is what lets the next start fill the
				// field.
				Click(game, "UIRoot/AccountLogin_Login/m_objSavePassword");
				Click(game, "UIRoot/AccountLogin_Login/OnClickLogin");
				// A new account has no game-server user yet, so the nickname screen comes first.
				Assert.NotNull(game.Host.Find(N.TrimEnd('/')));
				SetNick(game, "Bob");
				Assert.Contains(Application.loadedLevelName, new[] { "update", "main" });

				game.Restart();
				ToLogin(game);
				Assert.Contains(Application.loadedLevelName, new[] { "update", "main" });
				// The restart logged in alone, so Logout returns to the login screen to reach the
				// form again.
				GameClient.Instance.Logout();
				game.Host.Settle(2);
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnLogin");
				Assert.Equal("secret", game.Host.Find("UIRoot/AccountLogin_Login/m_objPassword").GetComponent<UIInput>().text);
				// This click unticks save password; the third start must then keep the account
				// name but not the password.
				Click(game, "UIRoot/AccountLogin_Login/m_objSavePassword");
				Click(game, "UIRoot/AccountLogin_Login/OnClickLogin");
				Assert.Contains(Application.loadedLevelName, new[] { "update", "main" });

				game.Restart();
				ToLogin(game);
				GameClient.Instance.Logout();
				game.Host.Settle(2);
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnLogin");
				Assert.Equal("alice", game.Host.Find("UIRoot/AccountLogin_Login/m_objAccount").GetComponent<UIInput>().text);
				Assert.Equal(string.Empty, game.Host.Find("UIRoot/AccountLogin_Login/m_objPassword").GetComponent<UIInput>().text);
				// The unchecked box shows that the untick was stored along with the cleared
				// password.
				Assert.False(game.Host.Find("UIRoot/AccountLogin_Login/m_objSavePassword").GetComponent<UICheckbox>().isChecked);
			}
		}

		[Fact]
		public void RefusedLoginsShowTheirMessages()
		{
			using (Game game = new Game())
			{
				AddAccount(game, "alice", "secret");
				ToLogin(game);
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnLogin");
				// An empty form is refused first; each refusal's box is dismissed with OK before
				// the next try, so Box reads the new message.
				Click(game, "UIRoot/AccountLogin_Login/OnClickLogin");
				Assert.Equal(Ui("passport_accountEmpty"), Box(game));
				Click(game, "UIRoot/Alpha_MsgBox/OnClickOK");
				Type(game, "UIRoot/AccountLogin_Login/m_objAccount", "alice");
				Type(game, "UIRoot/AccountLogin_Login/m_objPassword", "wrong");
				Click(game, "UIRoot/AccountLogin_Login/OnClickLogin");
				Assert.Equal(Ui("passport_90103"), Box(game));
				Click(game, "UIRoot/Alpha_MsgBox/OnClickOK");
				// Only the account changes here; the password field still holds the earlier wrong
				// value.
				Type(game, "UIRoot/AccountLogin_Login/m_objAccount", "nobody");
				Click(game, "UIRoot/AccountLogin_Login/OnClickLogin");
				Assert.Equal(Ui("passport_90101"), Box(game));
				Assert.Equal("login", Application.loadedLevelName);
				// After three refusals the loading overlay must be gone.
				Assert.False(game.Host.Find("UIRoot/m_pobjLoading") != null);
			}
		}

		[Fact]
		public void RegisterWithCaptchaOnTheChosenServer()
		{
			using (Game game = new Game())
			{
				ToLogin(game);
				// The platform is switched after reaching login and before the register form
				// opens; the server-choice checks below expect it.
				Application.platform = RuntimePlatform.WindowsPlayer;
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnRegister");
				const string R = "UIRoot/AccountLogin_Register/";
				// The first list entry is shown by default; choosing ServerElement_1 changes the
				// label, and the new account's serverId records that choice.
				Assert.Equal("S1 Dawn", game.Host.Text(R + "OnSelectServer/m_labelNowServer"));
				Click(game, R + "OnSelectServer");
				Click(game, "UIRoot/AccountLogin_ServerList/m_objGrids/ServerElement_1");
				Click(game, "UIRoot/AccountLogin_ServerList/OnClickOk");
				Assert.Equal("S2 Dusk", game.Host.Text(R + "OnSelectServer/m_labelNowServer"));
				Type(game, R + "m_objAccount", "carol");
				Type(game, R + "m_objPassword1", "pass1");
				Type(game, R + "m_objPassword2", "pass1");
				// A wrong captcha response is refused before any account is made.
				Type(game, R + "Captcha/m_objResponse", "wrong");
				Click(game, R + "OnRegister");
				Assert.Equal(Ui("passport_60023"), Box(game));
				Click(game, "UIRoot/Alpha_MsgBox/OnClickOK");
				// CaptchaAnswer gives the answer to the challenge the server issued last, so the
				// retry passes.
				Type(game, R + "Captcha/m_objResponse", game.Host.Server.CaptchaAnswer());
				Click(game, R + "OnRegister");
				Assert.NotNull(game.Host.Find(N.TrimEnd('/')));
				JsonNode carol = Accounts(game).Single(a => (string)a["userName"] == "carol");
				Assert.Equal(new[] { "pass1", "1004712904" }, new[] { (string)carol["password"], (string)carol["serverId"] });
			}
		}

		[Fact]
		public void AShortInviteCodeRegistersOnTheFirstServerAndReachesTheGameServer()
		{
			using (Game game = new Game())
			{
				// Turning NEED_CAPTCHA off in the server's game entry lets this registration go
				// through with no captcha response, which is never typed here.
				game.Host.Server.Data["platform"]["games"]["renbemex"]["NEED_CAPTCHA"] = "N";
				ToLogin(game);
				Application.platform = RuntimePlatform.WindowsPlayer;
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnRegister");
				const string R = "UIRoot/AccountLogin_Register/";
				Click(game, R + "OnSelectServer");
				Click(game, "UIRoot/AccountLogin_ServerList/m_objGrids/ServerElement_1");
				Click(game, "UIRoot/AccountLogin_ServerList/OnClickOk");
				Type(game, R + "m_objAccount", "carol");
				Type(game, R + "m_objPassword1", "pass1");
				Type(game, R + "m_objPassword2", "pass1");
				// The invite code entered at registration travels on to the game server, where it
				// appears as InvitedBy.
				Type(game, R + "m_objCode", "ABC123");
				Click(game, R + "OnRegister");
				Assert.Equal("1004712903", (string)Accounts(game).Single(a => (string)a["userName"] == "carol")["serverId"]);
				// The game-server user exists only after the nickname step, so the InvitedBy check
				// must follow it.
				SetNick(game, "Carol");
				Assert.Equal("ABC123", (string)game.Host.Server.Users.Single(u => u.Key != "5001").Value["InvitedBy"]);
			}
		}

		[Fact]
		public void ANewCaptchaIsAnotherChallenge()
		{
			using (Game game = new Game())
			{
				ToLogin(game);
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnRegister");
				string first = game.Host.Server.CaptchaAnswer();
				// Tapping the captcha image asks for a new challenge; opening the form made the
				// first, so the server counts two.
				Click(game, "UIRoot/AccountLogin_Register/Captcha/m_pobjCaptchaTex");
				Assert.Equal(2, game.Host.Server.CaptchaCount);
				// The image must still hold a texture after the new challenge arrives.
				Assert.NotNull(game.Host.Find("UIRoot/AccountLogin_Register/Captcha/m_pobjCaptchaTex").GetComponent<UITexture>().mainTexture);
			}
		}

		[Fact]
		public void AccountManagementBindsEmailChangesAndFindsThePassword()
		{
			using (Game game = new Game())
			{
				AddAccount(game, "dave", "old1");
				ToLogin(game);
				Click(game, L + "OnClickAccountLogin");
				Click(game, A + "OnAccountManager");
				// This first request comes before any email is bound and is refused; the same
				// request succeeds later, after the binding below.
				Click(game, "UIRoot/AccountManager/OnFindPassword");
				Type(game, "UIRoot/AccountLogin_findPassword/m_objAccount", "dave");
				Click(game, "UIRoot/AccountLogin_findPassword/OnClickOk");
				Assert.Equal(Ui("passport_90104"), Box(game));
				Click(game, "UIRoot/Alpha_MsgBox/OnClickOK");
				Click(game, "UIRoot/AccountLogin_findPassword/OnReturn");

				Click(game, "UIRoot/AccountManager/OnBindingEmail");
				Type(game, "UIRoot/AccountLogin_BindingEmail/m_objAccount", "dave");
				Type(game, "UIRoot/AccountLogin_BindingEmail/m_objPassword", "old1");
				Type(game, "UIRoot/AccountLogin_BindingEmail/m_objEmail", "dave@example.org");
				// Binding needs the account's current password and stores the email on the
				// passport account.
				Click(game, "UIRoot/AccountLogin_BindingEmail/OnClickOk");
				Assert.Equal(Ui("passport_BindEmailOK"), Box(game));
				Click(game, "UIRoot/Alpha_MsgBox/OnClickOK");
				Click(game, "UIRoot/AccountLogin_BindingEmail/OnReturn");

				Click(game, "UIRoot/AccountManager/OnChangePassword");
				const string C = "UIRoot/AccountLogin_ChangePassword/";
				Type(game, C + "m_objAccount", "dave");
				Type(game, C + "m_objPasswordOld", "old1");
				Type(game, C + "m_objPassword1", "new2");
				Type(game, C + "m_objPassword2", "new2");
				// Both new-password fields match, and the change replaces old1 on the server.
				Click(game, C + "OnClickOk");
				Assert.Equal(Ui("passport_ChgPasswordOK"), Box(game));
				Click(game, "UIRoot/Alpha_MsgBox/OnClickOK");
				Click(game, C + "OnReturn");

				Click(game, "UIRoot/AccountManager/OnFindPassword");
				Type(game, "UIRoot/AccountLogin_findPassword/m_objAccount", "dave");
				Click(game, "UIRoot/AccountLogin_findPassword/OnClickOk");
				Assert.Equal(Ui("passport_FindPasswordOK"), Box(game));
				JsonNode dave = Accounts(game).Single(a => (string)a["userName"] == "dave");
				// The final find that succeeded left mailed at 1, beside the new password and the
				// bound email.
				Assert.Equal(new[] { "new2", "dave@example.org", "1" }, new[] { (string)dave["password"], (string)dave["email"], dave["mailed"].ToString() });
			}
		}

		[Fact]
		public void FacebookAndVkLoginThroughTheSdk()
		{
			using (Game game = new Game())
			{
				ToLogin(game);
				// The SDK answers the Facebook sign-in; the extra settle lets both its reply and
				// the passport login return.
				Click(game, L + "OnClickFacebookLogin");
				game.Host.Settle(5);
				Assert.NotNull(game.Host.Find(N.TrimEnd('/')));
				// Last is the account this login made, as none was seeded.
				Assert.Equal("facebook", (string)Accounts(game).Last()["type"]);
				Assert.Equal("100001", (string)Accounts(game).Last()["sns"]["facebook"]);
			}
			// A second Game gives the VK login a clean state.
			using (Game game = new Game())
			{
				ToLogin(game);
				// VK is tried with the Russian language set after the login screen is reached.
				GameClient.Instance.m_strLanguage = "ru";
				Click(game, L + "OnClickVKLogin");
				game.Host.Settle(5);
				Assert.NotNull(game.Host.Find(N.TrimEnd('/')));
				Assert.Equal("200001", (string)Accounts(game).Last()["sns"]["vk"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ChannelLoginThroughTheNativePluginMakesAMasterAccount()
		{
			using (Game game = new Game())
			{
				// Master login type is set before the scene loads, so the login screen takes the
				// channel path.
				GameClient.Instance.m_LoginType = GameClient.LoginType.Login_Master;
				ToLogin(game);
				// The channel build's config.cfg names the partner channel.
				const string config = "{\"Platform\":\"Android\",\"Channel\":\"TXWY\",\"Master\":\"http://127.0.0.1:8080/\",\"Plat\":\"txwy\",\"Language\":\"en\"}";
				// Delivers the config the way the native plugin's file read would, through
				// SendMessage on the login object.
				game.Host.Find("UIRoot/LoginRegister").SendMessage("PTMReadFileCallback", config);
				game.Host.Settle(3);
				// The channel SDK's sign-in fails: the loading screen goes.
				UISystem.Instance.ShowLoading(game.Host.Find("UIRoot/LoginRegister"));
				game.Host.Find("UIRoot/LoginRegister").SendMessage("PTMLoginCallback", "{\"status\":1,\"errorMsg\":\"cancelled\"}");
				// Checked right after SendMessage without settling, so the overlay must be hidden
				// within the callback itself.
				Assert.Null(game.Host.Find("UIRoot/m_pobjLoading"));
				Click(game, L + "OnClickAccountLogin");
				game.Host.Settle(5);
				Assert.NotNull(game.Host.Find(N.TrimEnd('/')));
				// The master account is keyed by the native platform's user id.
				Assert.Equal(NativePlatform.UserId, (string)Accounts(game).Single(a => (string)a["type"] == "master")["udid"]);
				SetNick(game, "Eve");
				Assert.Contains(Application.loadedLevelName, new[] { "update", "main" });
				Assert.Equal("Eve", (string)game.Host.Server.Users.Single(u => u.Key != "5001").Value["NickName"]);
				// Back on the login screen, the returning account's user info is refused: the loading screen goes.
				game.Host.Settle(30);
				// Logout brings back the login screen, and the config is delivered to it again.
				GameClient.Instance.Logout();
				game.Host.Settle(5);
				game.Host.Find("UIRoot/LoginRegister").SendMessage("PTMReadFileCallback", config);
				game.Host.Settle(3);
				// Route replaces the server's answer to GetUserinfo with a failure for the rest of
				// the test.
				game.Host.Server.Route("user.php", "GetUserinfo", req => Reply.Fail("busy"));
				Click(game, L + "OnClickAccountLogin");
				game.Host.Settle(5);
				Assert.Equal("login", Application.loadedLevelName);
				Assert.Null(game.Host.Find("UIRoot/m_pobjLoading"));
			}
		}

		[Fact]
		public void TakenNicknameIsRefusedAndClearsTheField()
		{
			using (Game game = new Game())
			{
				// A user already holding the nickname makes the game server refuse it.
				game.Host.Server.Users["9"] = new JsonObject { ["Uid"] = "9", ["NickName"] = "Alice" };
				ToLogin(game);
				Click(game, L + "OnClickUDIDLogin");
				SetNick(game, "Alice");
				Assert.Equal("login", Application.loadedLevelName);
				// The refused name is cleared so the player can type another.
				Assert.Equal(string.Empty, game.Host.Find(N + "m_objName").GetComponent<UIInput>().text);
			}
		}

		[Fact]
		public void NoAnswerFromThePassportShowsTheNetworkBox()
		{
			using (Game game = new Game())
			{
				ToLogin(game);
				// Pointed at a port nothing answers on, so the passport request fails at the
				// network level.
				GameClient.Instance.m_strPassPortLoginURL = "http://127.0.0.1:1/";
				Click(game, L + "OnClickUDIDLogin");
				// The failed request shows the http_io message, and the loading overlay goes with
				// it.
				Assert.Equal(Ui("http_io"), Box(game));
				Assert.Null(game.Host.Find("UIRoot/m_pobjLoading"));
			}
		}
	}
}
