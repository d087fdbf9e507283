/*
 * Drives the settings screen's Facebook dialog through the running game, then checks the dialog's
 * text, the settings button's sprite and the server's platform account.
 * SettingsOfAccountWithPassword enters the lobby and gives the server account a password during
 * the login. It then opens the settings through the game menu. BindFromSettings opens the dialog,
 * types a password and presses bind or unbind. The returned account node is read again after each
 * step, so the tests see what the server wrote into it.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	/// <summary>The settings screen's Facebook binding (Menu_Set/BindFacebook) against the platform and social stand-ins.</summary>
	public class FacebookBindTests
	{
		/// <summary>
		/// Path prefixes for the settings layer and the bind dialog; both end in a slash, so the
		/// dialog object itself is found with B.TrimEnd('/').
		/// </summary>
		const string S = "UIRoot/Menu_Set/", B = "UIRoot/BindFacebook/";

		/// <summary>The lobby of a player whose passport account has a password, with the game menu's settings open.</summary>
		static JsonObject SettingsOfAccountWithPassword(Game game)
		{
			JsonObject account = null;
			game.EnterLobby(user =>
			{
				// Picks the platform account whose U_ID matches the lobby user's Uid; Single
				// throws if none or several match. The password is set inside the seed, so it is
				// in place before scene main loads.
				account = (JsonObject)game.Host.Server.Data["platform"]["users"].AsArray().Single(a => (string)a["U_ID"] == (string)user["Uid"]);
				account["password"] = "pass1";
			});
			OpenSettings(game.Host);
			return account;
		}

		static void OpenSettings(Host host)
		{
			UISystem.Instance.CreateLayer("GameMenu/GameMenu");
			host.Settle(3);
			host.Click("UIRoot/GameMenu/OnClickSetting");
			host.Settle(3);
		}

		/// <summary>
		/// The sprite name is how the tests tell the two states apart: rect_FacebookConnect while
		/// unbound, rect_FacebookDisconnect once bound.
		/// </summary>
		static string FacebookButton(Host host) { return host.Find(S + "Facebook/OnAckBindFacebook").GetComponent<UISprite>().spriteName; }

		static void BindFromSettings(Host host, string password, string button)
		{
			host.Click(S + "Facebook/OnAckBindFacebook");
			host.Settle(2);
			host.Type(B + "m_objPassword", password);
			host.Click(B + button);
			// The caller asserts on the dialog and the account right after this, so the longer
			// settle gives the bind request time to be answered.
			host.Settle(10);
		}

		[Fact]
		public void SettingsBindsAndUnbindsFacebook()
		{
			using (Game game = new Game())
			{
				JsonObject account = SettingsOfAccountWithPassword(game);
				Host host = game.Host;
				Assert.Equal("rect_FacebookConnect", FacebookButton(host));
				BindFromSettings(host, "pass1", "OnClickBind");
				Assert.Equal("Your account is connected to Facebook.", host.Text(B + "m_strLabelState"));
				Assert.Equal("100001", (string)account["sns"]["facebook"]);
				host.Click(B + "OnReturn");
				host.Settle(2);
				Assert.Null(host.Find(B.TrimEnd('/')));
				Assert.Equal("rect_FacebookDisconnect", FacebookButton(host));

				// Unbinding uses the same dialog and password; afterwards the account's
				// sns.facebook entry is null again.
				BindFromSettings(host, "pass1", "OnClickUnbind");
				Assert.Equal("Your account is not connected to Facebook.", host.Text(B + "m_strLabelState"));
				Assert.Null(account["sns"]["facebook"]);
				host.Click(B + "OnReturn");
				host.Settle(2);
				Assert.Equal("rect_FacebookConnect", FacebookButton(host));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AWrongPasswordIsRefusedAndLeavesTheAccountUnbound()
		{
			using (Game game = new Game())
			{
				JsonObject account = SettingsOfAccountWithPassword(game);
				BindFromSettings(game.Host, "nope", "OnClickBind");
				// The refusal comes in the shared message box, and the account's sns.facebook
				// stays null.
				Assert.Equal("The password is wrong.", game.Host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Assert.Equal("Your account is not connected to Facebook.", game.Host.Text(B + "m_strLabelState"));
				Assert.Null(account["sns"]["facebook"]);
			}
		}

		[Fact]
		public void TheBindIsShownAfterLoggingInAgain()
		{
			using (Game game = new Game())
			{
				JsonObject account = SettingsOfAccountWithPassword(game);
				// The account gets type "name" before the user-name-and-password login that
				// follows the logout.
				account["type"] = "name";
				Host host = game.Host;
				BindFromSettings(host, "pass1", "OnClickBind");
				host.Click("UIRoot/GameMenu/OnExitGame");
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				host.Settle(5);
				host.Click("UIRoot/LoginRegister/OnClickAccountLogin");
				host.Settle(5);
				host.Click("UIRoot/AccountLogin/OnLogin");
				host.Settle(5);
				host.Type("UIRoot/AccountLogin_Login/m_objAccount", (string)account["userName"]);
				host.Type("UIRoot/AccountLogin_Login/m_objPassword", "pass1");
				host.Click("UIRoot/AccountLogin_Login/OnClickLogin");
				// Waits up to 30 rounds of 30 settles for scene main; nothing asserts the scene,
				// so a missing load fails at the final button check.
				for (int i = 0; i < 30 && Application.loadedLevelName != "main"; i++) host.Settle(30);
				// Requests the user info again and settles, so the settings button reflects the
				// data of this new login.
				UserData.Instance.RequestUserInfo();
				host.Settle(3);
				OpenSettings(host);
				Assert.Equal("rect_FacebookDisconnect", FacebookButton(host));
			}
		}
	}
}
