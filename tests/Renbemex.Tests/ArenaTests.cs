/*
 * Drives the arena and thief screens end to end through xUnit facts. Each fact starts a Game and
 * enters the lobby, optionally reshaping the user JSON through a seeding delegate first. It then
 * opens a screen by creating its layer, clicks UI paths, lets frames settle, and checks both the
 * shown labels and the server-side user JSON. The static helpers build the seed data (a strong
 * deck, won stage progress, thief objects) and wrap steps that recur: opening a layer, reading a
 * countdown, playing a battle to its closed result box, and forcing a thief encounter while
 * exploring. Every fact ends by asserting that Engine.Errors is empty.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class ArenaTests
	{
		/// <summary>
		/// Root paths of the screens' layers under UIRoot; element names are appended to them, so
		/// each must keep its trailing slash.
		/// </summary>
		const string Free = "UIRoot/FreeBattle/";
		const string Rank = "UIRoot/RankBattle/";
		const string List = "UIRoot/ThieveList/";
		const string War = "UIRoot/ThieveWar/";

		/// <summary>Opens a screen as the lobby's arena and thief buttons do (MainInterface.OnClickArenan and OnClickThieveWar).</summary>
		static void Open(Host host, string path)
		{
			// Creating the layer directly skips the lobby; settling before returning lets callers
			// read the screen's labels at once.
			UISystem.Instance.CreateLayer(path);
			host.Settle(3);
		}

		/// <summary>
		/// Unix seconds, the same clock the FleeAt timestamps written by Thief are based on.
		/// </summary>
		static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		/// <summary>The seconds a countdown label shows (HH:mm:ss).</summary>
		static int Seconds(Host host, string path) { return (int)TimeSpan.Parse(host.Text(path)).TotalSeconds; }

		/// <summary>A deck of three level-10 unicorns and a long life: it beats every player of the data.</summary>
		static void StrongDeck(JsonObject user)
		{
			// The three cards are appended with user card ids 10, 11 and 12 after whatever cards
			// the user already owns.
			JsonArray cards = user["Cards"].AsArray();
			for (int i = 0; i < 3; i++) cards.Add(new JsonObject { ["UserCardId"] = (10 + i).ToString(), ["CardId"] = "2002", ["Level"] = 10, ["Exp"] = 0, ["Evolution"] = 0, ["SkillNew"] = "", ["WashTime"] = 0 });
			// The group's id array is replaced, not extended, so the first group holds exactly
			// these three cards afterwards while the older cards stay owned.
			user["Groups"][0]["UserCardIds"] = new JsonArray("10", "11", "12");
			user["HP"] = 50000;
		}

		/// <summary>A thief of the kind TypeID ("2" mystic, "4" elite), found by Alice, with that life left and fleeing in that many seconds (below 0: fled).</summary>
		static JsonObject Thief(string id, string typeId, int hp, long flee)
		{
			// Type is derived from TypeID: "2" gives 1 and anything else gives 2. FleeAt is now
			// plus flee, so Thief("71", "2", 1200, -10) fled ten seconds ago, while FleeTime keeps
			// the raw seconds cast to int. HPMax is fixed at 1200, which is why 100 life shows as
			// 100/1200.
			return new JsonObject
			{
				["ID"] = id, ["Type"] = typeId == "2" ? 1 : 2, ["TypeID"] = typeId, ["HP"] = hp, ["HPMax"] = 1200, ["Round"] = 0, ["FleeTime"] = (int)flee, ["FleeAt"] = Now() + flee,
				["Status"] = 1, ["NickName"] = "Alice", ["LastAttackerName"] = "", ["Avatar"] = "0", ["Sex"] = "1", ["Cards"] = new JsonArray(new JsonArray("4002", 0)),
			};
		}

		/// <summary>Plays the battle to its result box and closes it.</summary>
		static void Fight(Host host)
		{
			// The result box must be closed before the screen beneath it is checked; facts that
			// need the box's own labels call MapStageTests.Fight directly instead.
			MapStageTests.Fight(host);
			host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
			host.Settle(3);
		}

		/// <summary>Explores the won first stage and meets a thief of that kind with that life (an imp its card), its explore rewards closed.</summary>
		static void MeetThief(Host host, int type, string typeId, int hp = 100, string cards = "[[\"4002\",0]]")
		{
			// The shared server data is rewritten while holding host.Server.Lock.
			lock (host.Server.Lock)
			{
				// A chance of 1.0 for thieves and 0.0 for cards makes exploring meet a thief
				// rather than a card, as the callers expect.
				host.Server.Data["mapstage"]["explore"]["ThiefChance"] = 1.0;
				host.Server.Data["mapstage"]["explore"]["CardChance"] = 0.0;
				// The table is built by string splicing, so cards must be JSON array text;
				// MeetThief(host, 2, "4") gives
				// [{"Type":2,"TypeID":"4","HPMax":100,"FleeTime":3600,"Cards":[["4002",0]]}].
				host.Server.Data["mapstage"]["thieves"] = JsonNode.Parse("[{\"Type\":" + type + ",\"TypeID\":\"" + typeId + "\",\"HPMax\":" + hp + ",\"FleeTime\":3600,\"Cards\":" + cards + "}]");
			}
			// Exploring stage 1 needs it won, which the caller's seed supplies as a UserMapStages
			// entry with Star 1.
			UISystem.Instance.CreateLayer("MapStage/MapUI");
			host.Settle(3);
			host.Click(MapStageTests.Stage(1));
			host.Click("UIRoot/StageUI/OnExplore");
			// Once the explore result has settled, its reward boxes are closed one frame apart
			// until none is left, so the thief screen is on top.
			host.Settle(3);
			while (host.Click("UIRoot/Slider_MsgBox/OnClickOK")) host.Frames(1);
		}

		/// <summary>
		/// Seed for the facts that explore: the strong deck plus a single won first stage, the one
		/// MeetThief clicks into.
		/// </summary>
		static void Explorer(JsonObject user)
		{
			StrongDeck(user);
			user["UserMapStages"] = JsonNode.Parse("[{\"MapStageDetailId\":\"1\",\"Star\":1,\"Counter\":0}]");
		}

		[Fact]
		public void ArenaHubOpensEachMode()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				Open(host, "Arena/Arena");
				// Each row pairs a hub click handler with the layer it should open; the melee
				// button opens TournamentMainInterface.
				string[,] modes = { { "OnClickFreeBattle", "FreeBattle" }, { "OnClickRankBattle", "RankBattle" }, { "OnClickLegionsBattle", "LegionsBattle" }, { "OnClickMelleBattle", "TournamentMainInterface" } };
				for (int i = 0; i < modes.GetLength(0); i++)
				{
					Assert.True(host.Click("UIRoot/Arena/" + modes[i, 0]));
					host.Settle(3);
					GameObject layer = host.Find("UIRoot/" + modes[i, 1]);
					Assert.NotNull(layer);
					// Closing each opened mode returns to the hub before the next click, so each
					// Find sees only the layer just opened.
					UISystem.Instance.Backward(layer);
					host.Frames(1);
				}
				host.Click("UIRoot/Arena/OnBackButton");
				host.Frames(1);
				// The hub's back button must remove the hub layer itself.
				Assert.Null(host.Find("UIRoot/Arena"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void FreeBattleFightsForChipsThenCoolsDownAndBuysTime()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(StrongDeck);
				Host host = game.Host;
				Open(host, "Arena/FreeBattle/FreeBattle");
				// Row 000 starts with background3; clicking row 001's record switches row 000 to
				// background4, so the selection moves.
				Assert.Equal("Bob", host.Text(Free + "List/Grid/000/m_labelName"));
				Assert.Equal("Level.12", host.Text(Free + "List/Grid/001/m_labelLevel"));
				Assert.Equal("background3", host.Find(Free + "List/Grid/000/m_objBackground").GetComponent<UISprite>().spriteName);
				Assert.Equal("00:00:00", host.Text(Free + "m_labelCDTime/m_labelTimeTxt"));
				host.Click(Free + "List/Grid/001/OnClickRecord");
				Assert.Equal("background4", host.Find(Free + "List/Grid/000/m_objBackground").GetComponent<UISprite>().spriteName);
				// With row 001 selected, the fight is against Carol, so the selected row decides
				// the defender.
				host.Click(Free + "OnClickFight");
				host.Settle(3);
				Assert.Equal("Carol", host.Text("UIRoot/BattleGround/Defender/m_pobjName"));
				Fight(host);
				// A won free battle gives 2 chips, starts a cool-down of about 600 seconds (598 to
				// 600 allows for seconds passing) and records a fight of Type 1.
				Assert.Equal("Magic chips +2", host.Text("UIRoot/Slider_MsgBox/m_pobjDiscp"));
				Assert.Equal(2, (int)user["Chip"]);
				Assert.InRange(Seconds(host, Free + "m_labelCDTime/m_labelTimeTxt"), 598, 600);
				Assert.Equal(1, (int)user["FightRecords"].AsArray().Last()["Type"]);
				host.Click("UIRoot/Slider_MsgBox/OnClickOK");
				host.Frames(1);
				// A fight while the cool-down runs brings no chips; buying it off takes the diamonds it costs.
				host.Click(Free + "OnClickFight");
				host.Settle(3);
				Fight(host);
				Assert.Null(host.Find("UIRoot/Slider_MsgBox"));
				Assert.Equal(2, (int)user["Chip"]);
				// Cash of 9 is too little to buy off the cool-down, so the timer keeps running;
				// with 50 the purchase goes through and leaves 40, a cost of 10.
				user["Cash"] = 9;
				host.Click(Free + "OnBuyTime");
				host.Settle(2);
				Assert.NotEqual("00:00:00", host.Text(Free + "m_labelCDTime/m_labelTimeTxt"));
				user["Cash"] = 50;
				host.Click(Free + "OnBuyTime");
				host.Settle(2);
				Assert.Equal("00:00:00", host.Text(Free + "m_labelCDTime/m_labelTimeTxt"));
				Assert.Equal(40, (int)user["Cash"]);
				// The server's user JSON and the client's UserData must agree on the new cash.
				Assert.Equal(40, UserData.Instance.Info.Cash);
				host.Click(Free + "OnClickRefresh");
				host.Settle(2);
				Assert.Equal("Bob", host.Text(Free + "List/Grid/000/m_labelName"));
				// After a refresh the list again starts with Bob, and no row 003 exists.
				Assert.Null(host.Find(Free + "List/Grid/003"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RankBattleWinTakesTheCompetitorsPlace()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(StrongDeck);
				Host host = game.Host;
				Open(host, "Arena/RankBattle/RankBattle");
				// The user starts at rank 3; the list shows Carol at row 000 and rank 2 at row
				// 001.
				Assert.Equal("3", host.Text(Rank + "m_labelMyRank"));
				Assert.Equal("Carol", host.Text(Rank + "List/Grid/000/m_labelName"));
				Assert.Equal("2", host.Text(Rank + "List/Grid/001/m_labelRank"));
				// Beating rank 2 (Bob) gives 100 coins and 20 exp; the user then takes rank 2, row
				// 001 is gone and Carol is the only listed competitor.
				host.Click(Rank + "List/Grid/001/OnClickFight");
				host.Settle(3);
				Assert.Equal("Bob", host.Text("UIRoot/BattleGround/Defender/m_pobjName"));
				MapStageTests.Fight(host);
				Assert.Equal("Victory", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle"));
				Assert.Equal("100", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjCoins"));
				Assert.Equal("20", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjExp"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Equal("2", host.Text(Rank + "m_labelMyRank"));
				Assert.Equal("Carol", host.Text(Rank + "List/Grid/000/m_labelName"));
				Assert.Null(host.Find(Rank + "List/Grid/001"));
				Assert.Equal(1100, (int)user["Coins"]);
				// Rank fights are recorded with Type 2, free battles with Type 1.
				Assert.Equal(2, (int)user["FightRecords"].AsArray().Last()["Type"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ThiefListSelectsFightsRewardsCardsAndBuysTime()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u =>
				{
					StrongDeck(u);
					// Thief 71 has already fled; thief 72 is an elite with 100 of 1200 life and an
					// hour left. The screen shows 72 at Thieve_0 and 71 at Thieve_1.
					u["Thieves"] = new JsonArray(Thief("71", "2", 1200, -10), Thief("72", "4", 100, 3600));
				});
				Host host = game.Host;
				Open(host, "ThieveWar/ThieveList");
				const string elite = List + "List/Grid/Thieve_0/", fled = List + "List/Grid/Thieve_1/";
				Assert.Equal("[8D4BBB]Elite thief", host.Text(elite + "m_strIDThieveType"));
				Assert.Equal("[ff0000]100[-]/1200", host.Text(elite + "m_labelAttack"));
				Assert.Equal("Flees in", host.Text(elite + "m_strIDRunaway_1"));
				Assert.Equal("thieveListback1", host.Find(elite + "m_sprBackground").GetComponent<UISprite>().spriteName);
				Assert.Equal("Fled", host.Text(fled + "m_strIDRunaway_3"));
				Assert.Null(host.Find(fled + "m_strIDRunaway_1"));
				// Clicking the fled row changes Thieve_0's background from thieveListback1 to
				// thieveListback2; Thieve_0 is then reselected so OnFight targets the elite.
				host.Click(List + "List/Grid/Thieve_1");
				Assert.Equal("thieveListback2", host.Find(elite + "m_sprBackground").GetComponent<UISprite>().spriteName);
				host.Click(List + "List/Grid/Thieve_0");
				host.Click(List + "OnFight");
				host.Settle(3);
				MapStageTests.Fight(host);
				// Catching the elite gives 50 coins and 60 exp, and two card boxes follow: Ogre
				// Chief, then Imp.
				Assert.Equal("50", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjCoins"));
				Assert.Equal("60", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjExp"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Equal("Ogre Chief", host.Text("UIRoot/Slider_MsgBox/m_pobjDiscp"));
				Assert.Equal("Imp", host.Text("UIRoot/Slider_MsgBox#2/m_pobjDiscp"));
				// Skip(6) passes the cards the user already held, so only the two new cards are
				// compared, in order.
				Assert.Equal(new[] { "3002", "4002" }, user["Cards"].AsArray().Skip(6).Select(c => (string)c["CardId"]));
				Assert.Equal(1050, UserData.Instance.Info.Coins);
				Assert.Equal(1050, (int)user["Coins"]);
				Assert.Equal("Caught", host.Text(elite + "m_strIDRunaway_2"));
				// A fight starts a cool-down of about 300 seconds.
				Assert.InRange(Seconds(host, List + "m_labelCDTime/m_labelTimeTxt"), 298, 300);
				host.Click("UIRoot/Slider_MsgBox/OnClickOK");
				// The second slider box is addressed as Slider_MsgBox#2.
				host.Click("UIRoot/Slider_MsgBox#2/OnClickOK");
				host.Click(List + "OnBuyTime");
				host.Settle(2);
				Assert.Equal("00:00:00", host.Text(List + "m_labelCDTime/m_labelTimeTxt"));
				// Buying off the cool-down leaves 45 cash.
				Assert.Equal(45, (int)user["Cash"]);
				host.Click(List + "OnRefresh");
				host.Settle(2);
				// A refresh puts Thieve_0 back on thieveListback1.
				Assert.Equal("thieveListback1", host.Find(elite + "m_sprBackground").GetComponent<UISprite>().spriteName);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ThiefMetExploringIsCaughtForCardsAndASharePrompt()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(Explorer);
				Host host = game.Host;
				// An elite thief with 100 life is met, so the screen shows 100/100.
				MeetThief(host, 2, "4");
				Assert.Equal("100/100", host.Text(War + "m_labelAttack"));
				// The add-friend button opens the friend list, and its back button must close it
				// and leave the thief screen.
				Assert.True(host.Click(War + "OnAddFriend"));
				host.Settle(2);
				Assert.True(host.Click("UIRoot/FriendListInterface/OnBackButton"));
				host.Settle(2);
				Assert.Null(host.Find("UIRoot/FriendListInterface"));
				host.Click(War + "OnFight");
				host.Settle(3);
				Fight(host);
				// The strong deck catches the thief: life 0, Caught, and the same two card boxes
				// as in the list fact.
				Assert.Equal("Caught", host.Text(War + "m_strIDRunaway"));
				Assert.Equal("[ff0000]0[-]/100", host.Text(War + "m_labelAttack"));
				Assert.Equal("Ogre Chief", host.Text("UIRoot/Slider_MsgBox/m_pobjDiscp"));
				Assert.Equal("Imp", host.Text("UIRoot/Slider_MsgBox#2/m_pobjDiscp"));
				while (host.Click("UIRoot/Slider_MsgBox/OnClickOK")) host.Frames(1);
				// The share prompt carries the user's own invite code. The thief screen stays
				// until the prompt is closed, and closing the prompt also removes the thief
				// screen.
				Assert.Equal("I just got the 4-star card Ogre Chief! Join me with my invite code " + (string)user["InviteCode"] + ".", host.Text("UIRoot/SoftBlogMsgBox/m_pobjText"));
				Assert.NotNull(host.Find("UIRoot/ThieveWar"));
				host.Click("UIRoot/SoftBlogMsgBox/OnClickClose");
				host.Settle(2);
				Assert.Null(host.Find("UIRoot/ThieveWar"));
				// The client's first thief is marked with Status 2 once caught.
				Assert.Equal(2, UserData.Instance.Thieves.Get(0).Status);
				Assert.Equal(new[] { "3002", "4002" }, user["Cards"].AsArray().Skip(6).Select(c => (string)c["CardId"]));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ThiefNotCaughtIsRedrawnThenCaughtAfterBuyingTimeAndItsFinderRewardClaimedOnce()
		{
			using (Game game = new Game())
			{
				// The seed gives no strong deck, so against a 20000-life thief whose card is a
				// level-10 2002 the fight leaves it alive.
				JsonObject user = game.EnterLobby(u => u["UserMapStages"] = JsonNode.Parse("[{\"MapStageDetailId\":\"1\",\"Star\":1,\"Counter\":0}]"));
				Host host = game.Host;
				MeetThief(host, 1, "2", 20000, "[[\"2002\",10]]");
				host.Click(War + "OnFight");
				host.Settle(3);
				Fight(host);
				int hp = (int)user["Thieves"][0]["HP"];
				// The thief is hurt but not caught, and the label and the server data agree on the
				// remaining life.
				Assert.InRange(hp, 1, 19999);
				Assert.Equal(hp + "/20000", host.Text(War + "m_labelAttack"));
				Assert.InRange(Seconds(host, War + "m_labelCDTime/m_labelTimeTxt"), 298, 300);
				// A fight while the cool-down runs is refused.
				host.Click(War + "OnFight");
				host.Settle(3);
				Assert.Equal(hp, (int)user["Thieves"][0]["HP"]);
				// Dropping its life to 1 in the server data makes the next fight catch it.
				user["Thieves"][0]["HP"] = 1;
				host.Click(War + "OnBuyTime");
				host.Settle(2);
				Assert.Equal("00:00:00", host.Text(War + "m_labelCDTime/m_labelTimeTxt"));
				Assert.Equal(45, (int)user["Cash"]);
				host.Click(War + "OnFight");
				host.Settle(3);
				Fight(host);
				Assert.Equal("Caught", host.Text(War + "m_strIDRunaway"));
				// Catching does not start a new cool-down here; only the finder reward below does.
				Assert.Equal("00:00:00", host.Text(War + "m_labelCDTime/m_labelTimeTxt"));
				int coins = (int)user["Coins"];
				// The finder reward gives 200 coins once and starts a cool-down of about 300
				// seconds; the second click changes no coins.
				host.Click(War + "NetSAwardThieves");
				host.Settle(2);
				Assert.Equal(coins + 200, (int)user["Coins"]);
				Assert.InRange(Seconds(host, War + "m_labelCDTime/m_labelTimeTxt"), 298, 300);
				Assert.Equal("[ff0000]0[-]/20000", host.Text(War + "m_labelAttack"));
				host.Click(War + "NetSAwardThieves");
				host.Settle(2);
				Assert.Equal(coins + 200, (int)user["Coins"]);
				// Returning removes the thief screen.
				host.Click(War + "OnReturn");
				host.Settle(2);
				Assert.Null(host.Find("UIRoot/ThieveWar"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void LobbyBadgeOfALiveThiefLeadsToItsListAndGoesOnceCaught()
		{
			using (Game game = new Game())
			{
				game.EnterLobby(u =>
				{
					StrongDeck(u);
					u["Thieves"] = new JsonArray(Thief("72", "4", 100, 3600));
				});
				Host host = game.Host;
				// The lobby badge for a live thief opens the thief list; after the thief is caught
				// and the list is closed, the badge is gone.
				const string badge = "UIRoot/MainInterface/UserInfoNotice/m_PlayerHeader/m_ThieveNoticeButton(Clone)";
				Assert.True(host.Click(badge));
				host.Settle(3);
				Assert.NotNull(host.Find("UIRoot/ThieveList"));
				host.Click(List + "OnFight");
				host.Settle(3);
				Fight(host);
				while (host.Click("UIRoot/Slider_MsgBox/OnClickOK")) host.Frames(1);
				host.Click(List + "OnReturn");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/ThieveList"));
				Assert.Null(host.Find(badge));
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
