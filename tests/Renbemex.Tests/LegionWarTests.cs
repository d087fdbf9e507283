/*
 * Plays the legion war's territory map in the running lobby: opening it, tapping territories,
 * signing up, and joining or watching a battle room. Between steps the tests rewrite the server's
 * legionWar data in place. OpenMap enters the lobby, optionally putting the player in a legion
 * first, then creates the map layer. Tap turns a territory number into a screen point from Places,
 * and Message reads and closes the shared message box. Reload makes the map fetch the changed data
 * again before the next tap. MemberJoins acts as a second player over HTTP against the same server
 * port, outside the game's own client.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class LegionWarTests
	{
		/// <summary>
		/// UI paths of the map layer, the one-button message box and the battle room.
		/// </summary>
		const string Map = "UIRoot/LegionsBattle";
		const string Box = "UIRoot/Alpha_MsgBox";
		const string Room = "UIRoot/BattleRoomInterface";

		/// <summary>Where each territory of the map's mask lies on the screen while the map fills it.</summary>
		static readonly Vector2[] Places = { new Vector2(240, 480), new Vector2(720, 480), new Vector2(240, 160), new Vector2(720, 160) };

		/// <summary>
		/// Replaces the user's whole Legion object. In these tests duty "1" and "2" pass the
		/// sign-up checks and duty "3" is refused them.
		/// </summary>
		static void InLegion(JsonObject user, string legionId, string duty)
		{
			user["Legion"] = new JsonObject { ["LegionId"] = legionId, ["LegionName"] = "", ["StrengExpAdd"] = 0, ["Duty"] = duty };
		}

		/// <summary>Enters the lobby and opens the territory map as the arena's button does.</summary>
		static JsonObject OpenMap(Game game, System.Action<JsonObject> seed = null)
		{
			// EnterLobby runs the seed before scene main, so a legion set here is in the data the
			// lobby loads.
			JsonObject user = game.EnterLobby(seed);
			// The layer is created directly rather than through the arena's button, then given
			// three settles to load its territories.
			UISystem.Instance.CreateLayer("Arena/LegionsBattle/LegionsBattle");
			game.Host.Settle(3);
			return user;
		}

		/// <summary>Another member of the Blue Foxes joins a territory's battle as their own game does: a guest login, then the room.</summary>
		static void MemberJoins(Host host, string nick, string territory)
		{
			using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
			{
				// post sends a body to a path on the server's loopback port and parses the reply
				// as JSON, blocking on each Result.
				Func<string, System.Net.Http.HttpContent, JsonNode> post = (path, body) =>
					JsonNode.Parse(http.PostAsync("http://127.0.0.1:" + host.Server.Port + "/" + path, body).Result.Content.ReadAsStringAsync().Result);
				// form pairs a flat name-value array into form fields: indexes 0, 2 and 4 hold
				// names, and the index after each holds its value. Take(f.Length / 2) keeps one
				// pair per two entries, so at most three. Example: the six-entry PassportLogin
				// array gives Password, time and key.
				Func<string[], System.Net.Http.HttpContent> form = f => new System.Net.Http.FormUrlEncodedContent(new[] { 0, 2, 4 }.Take(f.Length / 2).ToDictionary(i => f[i], i => f[i + 1]));
				// A guest passport login with the nick as its udid; its returnObjs supply the
				// U_ID, timestamp and key for the game login on the next line.
				JsonNode pp = post("pp/httpService.do", new System.Net.Http.StringContent("{\"serviceName\":\"loginByUdid\",\"callPara\":{\"udid\":\"" + nick + "\"}}"))["returnObjs"];
				post("login.php?do=PassportLogin", form(new[] { "Password", (string)pp["U_ID"], "time", (string)pp["timestamp"], "key", (string)pp["key"] }));
				// The server's user is written under the server's Lock, so the write does not
				// interleave with the server's own handling of that data.
				lock (host.Server.Lock)
				{
					JsonObject user = (JsonObject)host.Server.Users[(string)pp["U_ID"]];
					user["NickName"] = nick;
					// Puts the new player in legion 14 with duty "3", the same legion and duty
					// Alice has in the join test.
					InLegion(user, "14", "3");
				}
				// The enter request must answer status 1; the waiting room's attack grid then
				// grows by this player.
				Assert.Equal(1, (int)post("legionattack.php?do=enter", form(new[] { "Id", territory, "Type", "1" }))["status"]);
			}
		}

		static void Tap(Host host, int territory)
		{
			// Places is zero-based, so territory 1 uses Places[0], (240, 480); the assertion
			// requires the tap to land on the map.
			Assert.True(host.Tap(Map, Places[territory - 1].x, Places[territory - 1].y));
			host.Settle(3);
		}

		/// <summary>The message box's text, then the box closed.</summary>
		static string Message(Host host)
		{
			// The text is read before OK is clicked because the box is gone once closed; one frame
			// lets it close before the next step.
			string text = host.Text(Box + "/m_pobjText");
			host.Click(Box + "/OnClickOK");
			host.Frames(1);
			return text;
		}

		static JsonObject Territory(Host host, string id)
		{
			// Returns the live node in the server's data, so writes through it change the server's
			// next answers; First throws if the id is missing.
			return (JsonObject)host.Server.Data["legionWar"]["territories"].AsArray().First(t => (string)t["Id"] == id);
		}

		static void Reload(Host host)
		{
			// Calls the map's OnRefresh directly, so data the test just changed is fetched again
			// before the next tap.
			host.Find(Map).GetComponent<LegionsBattle>().OnRefresh();
			host.Settle(3);
		}

		[Fact]
		public void MapShowsTerritoriesZoomsAndDrags()
		{
			using (Game game = new Game())
			{
				OpenMap(game);
				Host host = game.Host;
				Assert.Equal("Green Fields", host.Text(Map + "/Map/Territory1/m_labelMapName"));
				Assert.Equal("Iron Wolves", host.Text(Map + "/Map/Territory1/m_labelLegionname"));
				Assert.Equal("badge3", host.Find(Map + "/Map/Territory1/Owner/m_spriteEmblem").GetComponent<UISprite>().spriteName);
				Assert.NotNull(host.Find(Map + "/Map/Territory2/m_uiSpriteBattle"));
				Assert.Null(host.Find(Map + "/Map/Territory3/m_labelMapName"));
				// The battle list's first entry joins the map name and the battle time with two
				// spaces.
				Assert.Equal("Green Fields  Sat 20:00", host.Text(Map + "/m_labelBattle[0]"));

				// The whole map fits the screen: it does not move until magnified.
				Transform map = host.Find(Map + "/Map").transform;
				// At scale 1 the drag is accepted, but the map stays at the origin.
				Assert.True(host.Drag(Map, 100, 0));
				Assert.Equal(Vector3.zero, map.localPosition);
				Assert.True(host.Click(Map + "/OnMagnifyButton"));
				// Magnifying doubles x and y, and the button's sprite switches to the shrink icon.
				Assert.Equal(new Vector3(2, 2, 1), map.localScale);
				Assert.Equal("round_suoxiao", host.Find(Map + "/OnMagnifyButton").GetComponent<UISprite>().spriteName);
				host.Drag(Map, 100, 50);
				// At scale 2 a drag moves the map by exactly the drag vector.
				Assert.Equal(new Vector3(100, 50, 0), map.localPosition);
				// Dragged no further than the map's left edge reaches the screen's.
				host.Drag(Map, 1000, 0);
				// A further drag of 1000 would reach x 1100 but is clamped at 480; y stays at 50.
				Assert.Equal(new Vector3(480, 50, 0), map.localPosition);

				// Territory 3's centre is now at the screen's bottom middle.
				Assert.True(host.Tap(Map, 480, 50));
				host.Settle(3);
				// Territory 3 is not open in the server's data, so tapping it gives the closed
				// message.
				Assert.Equal("This territory is not open.", Message(host));

				host.Click(Map + "/OnMagnifyButton");
				Assert.Equal(Vector3.one, map.localScale);
				// Shrinking resets both scale and position, so the drag offset does not carry
				// over.
				Assert.Equal(Vector3.zero, map.localPosition);
				Assert.Equal("round_fangda", host.Find(Map + "/OnMagnifyButton").GetComponent<UISprite>().spriteName);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void EachTerritoryStatusTellsItsMessage()
		{
			using (Game game = new Game())
			{
				OpenMap(game);
				Host host = game.Host;
				JsonObject territory = Territory(host, "1");
				// Legion 12 is Red Ravens and legion 11 Iron Wolves in the server's data, as the
				// status 2 message shows with these coins.
				territory["Attack"] = new JsonObject { ["LegionId"] = "12", ["Coins"] = 3000 };
				territory["Defend"] = new JsonObject { ["LegionId"] = "11", ["Coins"] = 1000 };
				string[][] cases =
				{
					new[] { "2", "Battle at Sat 20:00: Red Ravens (3000 coins) attacks Iron Wolves (1000 coins)." },
					new[] { "4", "This territory has been taken by a legion." },
					new[] { "5", "Sign-up for this territory has not opened yet." },
					new[] { "6", "Sign-up for this territory has not opened yet." },
				};
				// Each case writes a status into the server, reloads the map and taps territory 1;
				// statuses 5 and 6 give the same message.
				foreach (string[] c in cases)
				{
					territory["Status"] = c[0];
					Reload(host);
					Tap(host, 1);
					Assert.Equal(c[1], Message(host));
				}
				// Territory 4 is left as the server has it and shows the closed message.
				Tap(host, 4);
				Assert.Equal("This territory is not open.", Message(host));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void LeaderSignsTheLegionUpWithAFee()
		{
			using (Game game = new Game())
			{
				// Duty "1" in legion 14 lets the player through every client sign-up check.
				OpenMap(game, user => InLegion(user, "14", "1"));
				Host host = game.Host;
				Tap(host, 1);
				const string signUp = Map + "/SignUpBattleInterface(Clone)";
				Assert.Equal("Green Fields", host.Text(signUp + "/m_labelMapName"));
				Assert.Equal("Sat 20:00", host.Text(signUp + "/m_label_time"));
				// The sign-up screen lists the legions already signed up; here its grid holds only
				// Red Ravens.
				Assert.Equal("Red Ravens", host.Find(signUp + "/m_objGrid").GetComponentInChildren<UILabel>().text);

				host.Click(signUp + "/OnClickSure");
				// OnClickSure swaps the sign-up screen for the fee screen within one frame.
				host.Frames(1);
				const string money = Map + "/SignUp_MoneyInterface(Clone)";
				Assert.Null(host.Find(signUp));
				Assert.Equal("Sat 20:00", host.Text(money + "/m_labelTime"));
				host.Type(money + "/m_inputCoins", "2000");
				host.Click(money + "/OnClickSure");
				host.Settle(3);

				Assert.Null(host.Find(money));
				// The fee of 2000 comes off the legion's 3000 coins, leaving 1000.
				Assert.Equal(1000, (int)host.Server.Data["legionWar"]["legions"]["14"]["Coins"]);
				Assert.Contains(Territory(host, "1")["SignUps"].AsArray(), s => (string)s["LegionId"] == "14" && (int)s["Coins"] == 2000);
				// The map was loaded again: the legion is now signed up.
				Tap(host, 1);
				Assert.Equal("Your legion has already signed up for Green Fields.", Message(host));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void OnlyAFreeLegionsLeaderOrOfficerMaySignUp()
		{
			using (Game game = new Game())
			{
				JsonObject user = OpenMap(game);
				Host host = game.Host;
				Tap(host, 1);
				// With no Legion object the client refuses the first tap.
				Assert.Equal("Join a legion to sign up for a territory.", Message(host));
				string[][] cases =
				{
					new[] { "11", "1", "Your legion already holds a territory." },
					new[] { "12", "2", "Your legion has already signed up for Green Fields." },
					new[] { "14", "3", "Only the legion's leader or officers can sign up." },
				};
				// Each case rewrites the user's legion and reloads the map: legion 11 holds a
				// territory, legion 12 has signed up, and duty "3" lacks the right.
				foreach (string[] c in cases)
				{
					InLegion(user, c[0], c[1]);
					Reload(host);
					Tap(host, 1);
					Assert.Equal(c[2], Message(host));
				}
				// None of the cases opened the sign-up screen.
				Assert.Null(host.Find(Map + "/SignUpBattleInterface(Clone)"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ServerRefusesAFeeTooSmallOrARightLost()
		{
			using (Game game = new Game())
			{
				// Duty "2" passes the client checks, so each refusal below comes from the server.
				JsonObject user = OpenMap(game, u => InLegion(u, "14", "2"));
				Host host = game.Host;
				Tap(host, 1);
				host.Click(Map + "/SignUpBattleInterface(Clone)/OnClickSure");
				host.Frames(1);
				const string money = Map + "/SignUp_MoneyInterface(Clone)";
				// What changed on the server since the map was loaded is refused there.
				System.Action[] changes =
				{
					() => { },
					() => { },
					() => InLegion(user, "14", "3"),
					() => { InLegion(user, "14", "1"); Territory(host, "2")["LegionId"] = "14"; },
					() => { Territory(host, "2")["LegionId"] = "13"; Territory(host, "2")["SignUps"] = JsonNode.Parse("[{\"LegionId\":\"14\",\"Coins\":1000}]"); },
				};
				// changes[i] runs before cases[i]. The first two leave the data alone, so the fee
				// checks answer. Then the duty drops to "3". Then territory 2 goes to legion 14.
				// Last, territory 2 goes to legion 13 with legion 14 already in its sign-ups.
				string[][] cases =
				{
					new[] { "500", "The fee must be at least 1000 coins." },
					new[] { "5000", "Your legion has not that many coins." },
					new[] { "2000", "Only the legion's leader or officers can sign up." },
					new[] { "2000", "Your legion already holds a territory." },
					new[] { "2000", "Your legion has already signed up." },
				};
				// The fee screen stays open after each refusal, so every case types into the same
				// input.
				for (int i = 0; i < cases.Length; i++)
				{
					changes[i]();
					host.Type(money + "/m_inputCoins", cases[i][0]);
					host.Click(money + "/OnClickSure");
					host.Settle(3);
					Assert.Equal(cases[i][1], Message(host));
					Assert.NotNull(host.Find(money));
				}
				// No refused try took coins, and territory 1 keeps the single sign-up it had
				// before.
				Assert.Equal(3000, (int)host.Server.Data["legionWar"]["legions"]["14"]["Coins"]);
				Assert.Single(Territory(host, "1")["SignUps"].AsArray());
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void MemberJoinsTheBattleOfTheirLegion()
		{
			using (Game game = new Game())
			{
				// Duty "3" in legion 14 makes the player a member of the attacking legion: allowed
				// to join, not to sign up.
				OpenMap(game, user => InLegion(user, "14", "3"));
				Host host = game.Host;
				Tap(host, 2);
				const string popup = Map + "/JoinOrWatchInterface(Clone)";
				Assert.Equal("Dark Forest", host.Text(popup + "/m_labelMapName"));
				Assert.Equal("Blue Foxes", host.Text(popup + "/m_labelLeftLegionName"));
				Assert.Equal("Grey Owls", host.Text(popup + "/m_labelRightLegionName"));
				// A member gets no m_ButtonWatch0 but does get m_ButtonWatch1; the outsider test
				// sees m_ButtonWatch0 and no join button.
				Assert.Null(host.Find(popup + "/m_ButtonWatch0"));
				Assert.NotNull(host.Find(popup + "/m_ButtonWatch1"));

				Assert.True(host.Click(popup + "/m_ButtonJoin"));
				host.Settle(3);
				Assert.Null(host.Find(popup));
				Assert.Equal("Dark Forest", host.Text(Room + "/m_labelMapName"));
				Assert.Equal("Blue Foxes", host.Text(Room + "/m_labelAttackName"));
				// The attack grid lists the territory's earlier attacker first, then the player
				// the join added.
				Assert.Equal(new[] { "Bob", "Alice" }, host.Find(Room + "/m_gridAttack").GetComponentsInChildren<UILabel>().Select(l => l.text));
				Assert.Equal(new[] { "Carol", "Dave" }, host.Find(Room + "/m_gridDefend").GetComponentsInChildren<UILabel>().Select(l => l.text));
				Assert.Equal("Watching: 0", host.Text(Room + "/m_labelWatchers"));
				Assert.Contains(Territory(host, "2")["Attackers"].AsArray(), n => (string)n == "Alice");
				// Another member joins from their own game: the legion's chat tells Alice's room, which asks again.
				for (int i = 0; i < 300 && !ChatCenter.Instance.Chats.Any(); i++) host.Frames(1);
				System.Threading.Thread.Sleep(200);
				MemberJoins(host, "Erin", "2");
				// Settles up to 300 times for the third attacker to appear; the assert below fails
				// if it never does.
				for (int i = 0; i < 300 && host.Find(Room + "/m_gridAttack").transform.childCount < 3; i++) host.Settle(1);
				host.Frames(2);
				Assert.Equal(new[] { "Bob", "Alice", "Erin" }, host.Find(Room + "/m_gridAttack").GetComponentsInChildren<UILabel>().Select(l => l.text));

				host.Click(Room + "/OnClickBack");
				host.Settle(3);
				Assert.Null(host.Find(Room));
				Assert.NotNull(host.Find(Map));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void OutsiderWatchesAndTheRoomFollowsTheLegionChannel()
		{
			using (Game game = new Game())
			{
				OpenMap(game);
				Host host = game.Host;
				Tap(host, 2);
				const string popup = Map + "/JoinOrWatchInterface(Clone)";
				Assert.Null(host.Find(popup + "/m_ButtonJoin"));
				// The watch raises the watcher count to 1, and the attack grid shows only Bob,
				// since the player did not join.
				Assert.True(host.Click(popup + "/m_ButtonWatch0"));
				host.Settle(3);
				Assert.Equal("Watching: 1", host.Text(Room + "/m_labelWatchers"));
				Assert.Equal(new[] { "Bob" }, host.Find(Room + "/m_gridAttack").GetComponentsInChildren<UILabel>().Select(l => l.text));

				// Someone joins: the chat's legion battle message names the territory whose room changed.
				Territory(host, "2")["Defenders"].AsArray().Add("Erin");
				// A change for territory 1 leaves territory 2's room as it was, with two
				// defenders.
				UISystem.Instance.BroadcastMessage("OnLegionBattlePersonChange", "1", SendMessageOptions.DontRequireReceiver);
				host.Settle(3);
				Assert.Equal(2, host.Find(Room + "/m_gridDefend").GetComponentsInChildren<UILabel>().Length);
				// A change naming territory 2 makes the room ask again and list Erin.
				UISystem.Instance.BroadcastMessage("OnLegionBattlePersonChange", "2", SendMessageOptions.DontRequireReceiver);
				host.Settle(3);
				Assert.Equal(new[] { "Carol", "Dave", "Erin" }, host.Find(Room + "/m_gridDefend").GetComponentsInChildren<UILabel>().Select(l => l.text));
				Assert.Equal("Watching: 1", host.Text(Room + "/m_labelWatchers"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RoomOfABattleOverIsRefusedAndClosed()
		{
			using (Game game = new Game())
			{
				OpenMap(game);
				Host host = game.Host;
				Tap(host, 2);
				// The battle ends on the server after the popup opened, so the watch request is
				// refused.
				Territory(host, "2")["Status"] = "4";
				host.Click(Map + "/JoinOrWatchInterface(Clone)/m_ButtonWatch0");
				host.Settle(3);
				Assert.Equal("No battle is fought here now.", Message(host));
				Assert.Null(host.Find(Room));
				// The refused watch leaves no watcher recorded on the territory.
				Assert.Empty(Territory(host, "2")["Watchers"].AsArray());
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
