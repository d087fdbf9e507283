/*
 * Drives the maze screens end to end through a test host, clicking UI paths and reading labels,
 * sprites and the stored user JSON. EnterMaze seeds a user whose records open the maze stage, then
 * walks from the map to the stage's entrance. FightFor, Player, Seconds and Ask are the probes the
 * tests use after that. SevenMazes and OpenMystic prepare the mystic maze, which only opens once
 * mazes 2 to 8 are cleared in the current round. Each test ends by asserting the engine logged no
 * errors.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class MazeTests
	{
		/// <summary>
		/// Path prefixes for the maze screen, its grid of nine cells (Item0 to Item8), the stage
		/// entrance and the mystic maze screen.
		/// </summary>
		const string Show = "UIRoot/MazeShow/";
		const string Cells = "UIRoot/MazeShow/m_pobjMaze/Grid/";
		const string Entrance = "UIRoot/MazeUI/";
		const string Mystic = "UIRoot/MysticMazeUI/";

		/// <summary>The first map cleared and the second's first stage won: the maze stage is open.</summary>
		const string Records = "[{\"MapStageDetailId\":\"1\",\"Star\":3,\"Counter\":0},{\"MapStageDetailId\":\"2\",\"Star\":1,\"Counter\":0},"
			+ "{\"MapStageDetailId\":\"3\",\"Star\":1,\"Counter\":0},{\"MapStageDetailId\":\"4\",\"Star\":1,\"Counter\":0}]";

		/// <summary>From the lobby to the maze stage's entrance as the map's buttons lead.</summary>
		static JsonObject EnterMaze(Game game, string maze = null, int cash = 50)
		{
			// The callback edits the seeded user before entering the lobby, so these values are in
			// place before any screen loads. With no maze argument no "Mazes" entry is written,
			// and the tests then see the default three-floor layout.
			JsonObject user = game.EnterLobby(u =>
			{
				u["UserMapStages"] = JsonNode.Parse(Records);
				u["Cash"] = cash;
				if (maze != null) u["Mazes"] = new JsonObject { ["2"] = JsonNode.Parse(maze) };
			});
			Host host = game.Host;
			// Every fight resolves without input unless a test turns this off afterwards, as the
			// manual-battle test does.
			UserSettings.AutoBattle = true;
			UISystem.Instance.CreateLayer("MapStage/MapUI");
			host.Settle(3);
			host.Click("UIRoot/MapUI/Maps/ButtonMap002");
			host.Settle(2);
			// Button #2 of the second map is the maze stage. The Assert stops the test here if the
			// records did not unlock it.
			Assert.True(host.Click("UIRoot/MapUI/Map_2/m_pobjContent/ButtonStage(Clone)#2"));
			host.Settle(3);
			// The tests read this object after later actions to see what the server stored, such
			// as cash, layer and clear flags.
			return user;
		}

		/// <summary>Fights for a cell and closes the result box; the title of the box.</summary>
		static string FightFor(Host host, string cell)
		{
			// A cell click fails the test if the cell is missing. For a box or monster cell it
			// starts the battle that Fight then plays.
			Assert.True(host.Click(Cells + cell));
			host.Settle(2);
			MapStageTests.Fight(host);
			// The title is read before OK closes the box, because the box is gone after the click.
			string title = host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle");
			host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
			host.Settle(3);
			return title;
		}

		/// <summary>The cell the player stands on.</summary>
		static string Player(Host host)
		{
			// Scans Item0 to Item8 in order and returns the first cell that holds the player
			// marker. First throws if no cell holds it.
			return Enumerable.Range(0, 9).Select(i => "Item" + i).First(cell => host.Find(Cells + cell + "/m_pobjPlayer") != null);
		}

		/// <summary>The countdown's seconds.</summary>
		static int Seconds(string time)
		{
			// Folds the colon-separated fields left to right. "59:58" gives 59*60+58 = 3598, and
			// "1:00:00" gives (1*60+0)*60+0 = 3600.
			return time.Split(':').Aggregate(0, (s, part) => s * 60 + int.Parse(part));
		}

		[Fact]
		public void MazeStageShowsItsFloorWithItsBoxesMonstersAndStairs()
		{
			using (Game game = new Game())
			{
				EnterMaze(game);
				Host host = game.Host;
				Assert.Equal("Floor 1", host.Text(Entrance + "m_pobjLabelFloor"));
				Assert.Equal("Crossing2_2", host.Find(Entrance + "m_pobjName").GetComponent<UISprite>().spriteName);
				host.Click(Entrance + "OnStartMaze");
				host.Settle(3);
				// The default maze has three floors, two boxes and one monster on floor 1, as the
				// sprite row below shows.
				Assert.Equal("1/3", host.Text(Show + "m_pobjLabelFloor"));
				Assert.Equal("0/2", host.Text(Show + "m_pobjLabelTreasure"));
				Assert.Equal("0/1", host.Text(Show + "m_pobjLabelMob"));
				Assert.Equal(new[] { "maze_down", "maze_path", "maze_box", "maze_path", "maze_monster", "maze_path", "maze_box", "maze_path", "maze_up" },
					Enumerable.Range(0, 9).Select(i => host.Find(Cells + "Item" + i).GetComponent<UISprite>().spriteName));
				Assert.Equal("Item0", Player(host));
				// Only the first wall slot draws a sprite on this floor.
				Assert.NotNull(host.Find(Show + "m_pobjMaze/m_szWalls[0]/m_pobjSprite"));
				Assert.Null(host.Find(Show + "m_pobjMaze/m_szWalls[1]/m_pobjSprite"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void OpeningABoxWinsItsGuardsAwardAndCard()
		{
			using (Game game = new Game())
			{
				// A stored Layer of 2 makes both the entrance and the maze open on floor 2.
				JsonObject user = EnterMaze(game, "{\"FreeReset\":1,\"Layer\":2,\"Clear\":0,\"Floors\":[[4,0,1,0,2,0,1,0,3],[0,1,3,2,0,0,4,0,2],[1,0,0,0,2,0,4,0,0]]}");
				Host host = game.Host;
				Assert.Equal("Floor 2", host.Text(Entrance + "m_pobjLabelFloor"));
				host.Click(Entrance + "OnStartMaze");
				host.Settle(3);
				Assert.Equal("2/3", host.Text(Show + "m_pobjLabelFloor"));
				Assert.Equal("Victory", FightFor(host, "Item1"));
				Assert.Equal("maze_path", host.Find(Cells + "Item1").GetComponent<UISprite>().spriteName);
				Assert.Equal("1/1", host.Text(Show + "m_pobjLabelTreasure"));
				Assert.Equal("You found a card in the maze!", host.Text("UIRoot/Slider_MsgBox/m_pobjTitle"));
				Assert.Equal("Elf Archer", host.Text("UIRoot/Slider_MsgBox/m_pobjDiscp"));
				// The server's record and the client's copy must agree on the coins the guard
				// paid.
				Assert.Equal(1100, (int)user["Coins"]);
				Assert.Equal(1100, UserData.Instance.Info.Coins);
				Assert.Equal(4, user["Cards"].AsArray().Count);
				// The won box's entry in the stored floor 2 drops to 0, so it is not offered
				// again.
				Assert.Equal(0, (int)user["Mazes"]["2"]["Floors"][1][1]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AMonsterIsFoughtStepByStepInAManualBattle()
		{
			using (Game game = new Game())
			{
				JsonObject user = EnterMaze(game);
				Host host = game.Host;
				// Set after EnterMaze, which had switched auto battle on.
				UserSettings.AutoBattle = false;
				host.Click(Entrance + "OnStartMaze");
				host.Settle(3);
				host.Click(Cells + "Item4");
				host.Settle(2);
				Assert.Equal("Forest Wolf", host.Text("UIRoot/BattleGround/Defender/m_pobjName"));
				// Fight returning a positive count shows the battle went through manual steps.
				Assert.True(MapStageTests.Fight(host) > 0);
				Assert.Equal("40", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjCoins"));
				Assert.Equal("25", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjExp"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Equal("1/1", host.Text(Show + "m_pobjLabelMob"));
				Assert.Equal(25, (int)user["Exp"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void StairsLeadUpAndDownAndTheFirstFloorsOut()
		{
			using (Game game = new Game())
			{
				JsonObject user = EnterMaze(game);
				Host host = game.Host;
				host.Click(Entrance + "OnStartMaze");
				host.Settle(3);
				// Taking the box on Item2 first lets the descent later show that a won box stays
				// won.
				FightFor(host, "Item2");
				host.Click(Cells + "Item8");
				host.Settle(3);
				Assert.Equal("2/3", host.Text(Show + "m_pobjLabelFloor"));
				Assert.Equal("0/1", host.Text(Show + "m_pobjLabelTreasure"));
				// Going up lands the player on floor 2's down stairs at Item6, and the server
				// stores the reached layer as 2.
				Assert.Equal("Item6", Player(host));
				Assert.Equal(2, (int)user["Mazes"]["2"]["Layer"]);
				host.Click(Cells + "Item6");
				host.Settle(3);
				// The box won stays won on the way back.
				Assert.Equal("1/3", host.Text(Show + "m_pobjLabelFloor"));
				Assert.Equal("1/2", host.Text(Show + "m_pobjLabelTreasure"));
				Assert.Equal("maze_path", host.Find(Cells + "Item2").GetComponent<UISprite>().spriteName);
				// Coming down lands the player on floor 1's up stairs at Item8.
				Assert.Equal("Item8", Player(host));
				// The down stairs of floor 1 lead out of the maze. The entrance still reports the
				// highest floor reached, here Floor 2.
				host.Click(Cells + "Item0");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/MazeShow"));
				Assert.Equal("Floor 2", host.Text(Entrance + "m_pobjLabelFloor"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void TheTopFloorsLastMonsterClearsTheMaze()
		{
			using (Game game = new Game())
			{
				JsonObject user = EnterMaze(game, "{\"FreeReset\":1,\"Layer\":3,\"Clear\":0,\"Floors\":[[4,0,1,0,2,0,1,0,3],[0,1,3,2,0,0,4,0,2],[1,0,0,0,2,0,4,0,0]]}");
				Host host = game.Host;
				host.Click(Entrance + "OnStartMaze");
				host.Settle(3);
				Assert.Equal("3/3", host.Text(Show + "m_pobjLabelFloor"));
				Assert.Equal("Victory", FightFor(host, "Item4"));
				// Beating the top floor's only monster sets the stored Clear flag before the
				// player leaves the maze.
				Assert.Equal(1, (int)user["Mazes"]["2"]["Clear"]);
				host.Click(Show + "BackWard");
				host.Settle(3);
				Assert.Equal("Cleared", host.Text(Entrance + "m_pobjLabelFloor"));
				// A cleared maze swaps the start button's sprite and shows a hint. Starting it
				// only opens a message box and never opens the maze.
				Assert.Equal("dialog_4", host.Find(Entrance + "OnStartMaze").GetComponent<UISprite>().spriteName);
				Assert.NotNull(host.Find(Entrance + "m_pobjHint"));
				host.Click(Entrance + "OnStartMaze");
				host.Settle(1);
				Assert.Equal("You have cleared this maze. Reset it to walk it again.", host.Text("UIRoot/OK_MsgBox/m_pobjText"));
				Assert.Null(host.Find("UIRoot/MazeShow"));
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>
		/// A cleared maze state whose box and monster cells are all emptied. A reset should refill
		/// them.
		/// </summary>
		const string Cleared = "{\"FreeReset\":1,\"Layer\":3,\"Clear\":1,\"Round\":0,\"Floors\":[[4,0,0,0,0,0,0,0,3],[0,0,3,0,0,0,4,0,0],[0,0,0,0,0,0,4,0,0]]}";

		[Fact]
		public void ResetIsFreeFirstThenCostsDiamondsAfterTheConfirmBox()
		{
			using (Game game = new Game())
			{
				JsonObject user = EnterMaze(game, Cleared);
				Host host = game.Host;
				host.Click(Entrance + "OnResetMaze");
				host.Settle(3);
				// The first reset uses the free chance: cash stays at 50, FreeReset drops to 0,
				// and Item2 of floor 1 is stored as 1 again.
				Assert.Equal("Lost Maze is laid out anew.", host.Text("UIRoot/OK_MsgBox/m_pobjText"));
				host.Click("UIRoot/OK_MsgBox/OnClickOK");
				Assert.Equal("Floor 1", host.Text(Entrance + "m_pobjLabelFloor"));
				Assert.Equal(50, (int)user["Cash"]);
				Assert.Equal(0, (int)user["Mazes"]["2"]["FreeReset"]);
				Assert.Equal(1, (int)user["Mazes"]["2"]["Floors"][0][2]);

				// With no free reset left, a confirm box quotes 20 diamonds. Cancel must leave
				// cash untouched.
				host.Click(Entrance + "OnResetMaze");
				host.Settle(1);
				Assert.Equal("Reset the maze for 20 diamonds?", host.Text("UIRoot/Agree_Cancel_Buy_MsgBox/m_pobjLabel"));
				host.Click("UIRoot/Agree_Cancel_Buy_MsgBox/OnCancelButton");
				host.Settle(2);
				Assert.Equal(50, (int)user["Cash"]);
				host.Click(Entrance + "OnResetMaze");
				// The confirm box is clicked with no settle after the reset click, so the test
				// relies on the box appearing at once.
				host.Click("UIRoot/Agree_Cancel_Buy_MsgBox/OnSureButton");
				host.Settle(3);
				// 50 - 20 = 30, on both the server record and the client's copy.
				Assert.Equal(30, (int)user["Cash"]);
				Assert.Equal(30, UserData.Instance.Info.Cash);
				Assert.Equal("Lost Maze is laid out anew.", host.Text("UIRoot/OK_MsgBox/m_pobjText"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void APaidResetShortOfDiamondsIsRefusedAndTheScreenStaysUsable()
		{
			using (Game game = new Game())
			{
				// No free reset and 10 diamonds, under the 20 a paid reset costs.
				JsonObject user = EnterMaze(game, Cleared.Replace("\"FreeReset\":1", "\"FreeReset\":0"), 10);
				Host host = game.Host;
				host.Click(Entrance + "OnResetMaze");
				host.Click("UIRoot/Agree_Cancel_Buy_MsgBox/OnSureButton");
				host.Settle(3);
				Assert.Equal(10, (int)user["Cash"]);
				Assert.Equal(1, (int)user["Mazes"]["2"]["Clear"]);
				// After the refusal no loading overlay may be left covering the entrance, and the
				// maze stays cleared.
				Assert.Null(host.Find("UIRoot/m_pobjLoading"));
				Assert.Equal("Cleared", host.Text(Entrance + "m_pobjLabelFloor"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RemainingBoxesAndMonstersAreCountedAndOnlyThoseLeftAreFought()
		{
			using (Game game = new Game())
			{
				JsonObject user = EnterMaze(game, "{\"FreeReset\":1,\"Layer\":1,\"Clear\":0,\"Floors\":[[4,0,0,0,2,0,1,0,3],[0,1,3,2,0,0,4,0,2],[1,0,0,0,2,0,4,0,0]]}");
				Host host = game.Host;
				host.Click(Entrance + "OnStartMaze");
				host.Settle(3);
				// Item2 of floor 1 is already taken in this state, so one of the two boxes counts
				// as found.
				Assert.Equal("1/2", host.Text(Show + "m_pobjLabelTreasure"));
				Assert.Equal("0/1", host.Text(Show + "m_pobjLabelMob"));
				// A taken box, a floor not reached and another maze are refused by the server.
				MazeShow show = host.Find("UIRoot/MazeShow").GetComponent<MazeShow>();
				// Every request below goes straight to the server and bypasses the UI: a taken
				// box, floor 2 not yet reached, floor 3, the maze of map stage 1, and mystic maze
				// info while it is shut.
				Assert.False(Ask(host, "maze.php?do=Battle", "MapStageId=2&manual=0&Layer=1&ItemIndex=2"));
				Assert.False(Ask(host, "maze.php?do=Battle", "MapStageId=2&manual=0&Layer=2&ItemIndex=1"));
				Assert.False(Ask(host, "maze.php?do=Info", "MapStageId=2&Layer=3"));
				Assert.False(Ask(host, "maze.php?do=Show", "MapStageId=1"));
				Assert.False(Ask(host, "maze.php?do=MysticMazeInfo", "Layer=1"));
				// Taking the last box sets AllTreasureGot. The monster left keeps AllMobSlain
				// false and the stored Clear flag at 0.
				FightFor(host, "Item6");
				Assert.Equal("2/2", host.Text(Show + "m_pobjLabelTreasure"));
				Assert.True(show.AllTreasureGot);
				Assert.False(show.AllMobSlain);
				Assert.Equal(0, (int)user["Mazes"]["2"]["Clear"]);
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>Sends a request as the client does and tells whether the server took it.</summary>
		static bool Ask(Host host, string op, string form)
		{
			WWWForm f = new WWWForm();
			// Each pair is split at '='. A pair without '=' throws, and only the text before a
			// second '=' is kept.
			foreach (string pair in form.Split('&')) f.AddField(pair.Split('=')[0], pair.Split('=')[1]);
			bool? ok = null;
			// The callback records whether the server accepted the request. ok stays null until
			// the reply arrives.
			HttpClient.Instance.Request(op, f, ret => ok = ret.Success);
			// The host is polled at most 50 times. If no reply arrives, the method returns false,
			// the same as a refusal.
			for (int i = 0; i < 50 && ok == null; i++) host.Settle(1);
			return ok == true;
		}

		/// <summary>The seven mazes the mystic maze asks for, cleared in this round but for those named.</summary>
		static void SevenMazes(JsonObject user, params string[] dark)
		{
			JsonObject mazes = new JsonObject();
			// Replaces the whole "Mazes" entry with mazes 2 to 8, each in round 0. Keys passed in
			// dark are stored as not cleared.
			foreach (string key in new[] { "2", "3", "4", "5", "6", "7", "8" })
				mazes[key] = JsonNode.Parse("{\"Clear\":" + (dark.Contains(key) ? 0 : 1) + ",\"Round\":0}");
			user["Mazes"] = mazes;
		}

		static void OpenMystic(Host host)
		{
			UISystem.Instance.CreateLayer("MysticMaze/MysticMazeUI");
			host.Settle(3);
		}

		[Fact]
		public void MysticMazeOpensWhenTheSevenMazesAreClearedAndIsWalked()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => SevenMazes(u));
				Host host = game.Host;
				UserSettings.AutoBattle = true;
				OpenMystic(host);
				// A freshly opened mystic maze starts a one-hour countdown. The range allows for
				// seconds passing during the test.
				Assert.InRange(Seconds(host.Text(Mystic + "m_objT/m_labelT")), 3598, 3600);
				Assert.Equal("Crossing5", host.Find(Mystic + "Maze5/mazeItem(Clone)/m_pobjSprite").GetComponent<UISprite>().spriteName);
				Assert.Null(host.Find(Mystic + "Maze5/mazeItem(Clone)/m_pobjLock"));
				Assert.Equal(7, (int)user["FreshStep"]["7"]);
				Assert.Equal(3, (int)user["FreshStep"]["8"]);
				// The player's own mystic maze opens with two floors.
				Assert.True(host.Click(Mystic + "m_MyMaze/myMazeItem(Clone)"));
				host.Settle(3);
				Assert.Equal("1/2", host.Text(Show + "m_pobjLabelFloor"));
				Assert.Equal("Crossing_mysticmaze_1", host.Find(Show + "m_pobjName").GetComponent<UISprite>().spriteName);
				Assert.Equal("Victory", FightFor(host, "Item2"));
				Assert.Equal("Paladin", host.Text("UIRoot/Slider_MsgBox/m_pobjDiscp"));
				host.Click("UIRoot/Slider_MsgBox/OnClickOK");
				host.Click(Cells + "Item5");
				host.Settle(3);
				Assert.Equal("2/2", host.Text(Show + "m_pobjLabelFloor"));
				// BackWard returns to the mystic maze screen with its countdown still running, and
				// the server keeps layer 2 as reached.
				host.Click(Show + "BackWard");
				host.Settle(3);
				Assert.NotNull(host.Find(Mystic + "m_objT"));
				Assert.Equal(2, (int)user["MysticMaze"]["Layer"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ClearingTheRoundsLastMazeShowsTheLobbysMysticMazeButton()
		{
			using (Game game = new Game())
			{
				JsonObject user = EnterMaze(game, "{\"FreeReset\":1,\"Layer\":3,\"Clear\":0,\"Floors\":[[4,0,0,0,0,0,0,0,3],[0,0,3,0,0,0,4,0,0],[0,0,0,0,2,0,4,0,0]]}");
				Host host = game.Host;
				// The user JSON is edited under the server's lock, so this write does not run
				// alongside the server's own access. Setting mazes 3 to 8 cleared makes beating
				// maze 2 finish the round.
				lock (host.Server.Lock)
					foreach (string key in new[] { "3", "4", "5", "6", "7", "8" }) user["Mazes"][key] = JsonNode.Parse("{\"Clear\":1,\"Round\":0}");
				// The code shows the button only in Chinese.
				GameClient.Instance.m_strLanguage = "chs";
				host.Click(Entrance + "OnStartMaze");
				host.Settle(3);
				FightFor(host, "Item4");
				// Three back clicks lead from the maze through the entrance and the map to the
				// lobby, with one settle at the end.
				host.Click(Show + "BackWard");
				host.Click(Entrance + "Backward");
				host.Click("UIRoot/MapUI/Backward");
				host.Settle(3);
				Assert.True(host.Click("UIRoot/MainInterface/OnClickMysticMaze"));
				host.Settle(3);
				// The range is wider than when opened directly, because more steps run before the
				// countdown is read.
				Assert.InRange(Seconds(host.Text(Mystic + "m_objT/m_labelT")), 3590, 3600);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void MysticMazeStaysShutWhileAMazeIsNotCleared()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => SevenMazes(u, "6"));
				Host host = game.Host;
				OpenMystic(host);
				// Only the uncleared maze 6 shows a lock. The player's own maze stays locked and
				// has no countdown.
				Assert.NotNull(host.Find(Mystic + "Maze6/mazeItem(Clone)/m_pobjLock"));
				Assert.Null(host.Find(Mystic + "Maze5/mazeItem(Clone)/m_pobjLock"));
				Assert.Null(host.Find(Mystic + "m_objT"));
				Assert.NotNull(host.Find(Mystic + "m_MyMaze/myMazeItem(Clone)/m_pobjLock"));
				host.Click(Mystic + "m_MyMaze/myMazeItem(Clone)");
				host.Settle(2);
				Assert.Null(host.Find("UIRoot/MazeShow"));
				// The server never starts the countdown, so Until stays at 0.
				Assert.Equal(0L, (long)user["MysticMaze"]["Until"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void BoughtTimeIsAddedToWhatIsLeftOfTheCountdown()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => SevenMazes(u));
				Host host = game.Host;
				OpenMystic(host);
				long until = (long)user["MysticMaze"]["Until"];
				// After 600 frames the countdown is read as the base for the purchase, about 20
				// seconds below an hour.
				host.Frames(600);
				int left = Seconds(host.Text(Mystic + "m_objT/m_labelT"));
				Assert.InRange(left, 3578, 3580);
				host.Click(Mystic + "m_objT/OnClickAdd");
				host.Settle(1);
				Assert.Equal("Add 30 minutes to the mystic maze for 30 diamonds?", host.Text("UIRoot/Agree_Cancel_Buy_MsgBox/m_pobjLabel"));
				host.Click("UIRoot/Agree_Cancel_Buy_MsgBox/OnSureButton");
				host.Settle(3);
				// The 1800 bought seconds add to what was left rather than restarting the clock.
				// The stored Until grows by exactly 1800, and cash drops from 50 to 30 diamonds
				// less, leaving 20.
				Assert.InRange(Seconds(host.Text(Mystic + "m_objT/m_labelT")) - left, 1795, 1800);
				Assert.Equal(until + 1800, (long)user["MysticMaze"]["Until"]);
				Assert.Equal(20, (int)user["Cash"]);
				Assert.Equal(1, (int)user["MysticMaze"]["Buys"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void NoTimeIsSoldOnceTheChancesAreSpentAndTheEndShutsTheMaze()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u =>
				{
					SevenMazes(u);
					// Only five seconds remain and no time has been bought, yet the server refuses
					// to sell more.
					u["MysticMaze"] = JsonNode.Parse("{\"Round\":0,\"Until\":" + (System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5) + ",\"Buys\":0,\"Layer\":1}");
				});
				Host host = game.Host;
				OpenMystic(host);
				host.Click(Mystic + "m_objT/OnClickAdd");
				host.Settle(1);
				Assert.Equal("No more time can be bought for the mystic maze.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				// The refusal shows an alert and never reaches the paid confirm box.
				Assert.Null(host.Find("UIRoot/Agree_Cancel_Buy_MsgBox"));
				// The test relies on 200 frames outlasting the five seconds left. When the time
				// runs out, the countdown goes and every lock returns, while cash stays at 50.
				host.Frames(200);
				Assert.Null(host.Find(Mystic + "m_objT"));
				Assert.NotNull(host.Find(Mystic + "Maze2/mazeItem(Clone)/m_pobjLock"));
				Assert.NotNull(host.Find(Mystic + "m_MyMaze/myMazeItem(Clone)/m_pobjLock"));
				Assert.Equal(50, (int)user["Cash"]);
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
