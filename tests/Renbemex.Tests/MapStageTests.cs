/*
 * Plays the map, stage and battle screens from the lobby and checks what the UI shows against what
 * the server stored on the user. Most tests seed UserMapStages records through EnterLobby's
 * callback, open the map with OpenMap, pick a stage with Stage(n) and run the battle to its result
 * box with Fight. Stars, energy, coins and cards are read both from UserData and from the user's
 * JSON, so a change on one side alone fails. A few tests skip the UI: Reply hand-builds battle
 * replies, Ask sends raw requests, and the last test checks UserStages' opening rules directly.
 */
using System.Linq;
using System.Text.Json.Nodes;
using LitJson;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class MapStageTests
	{
		const string Map = "UIRoot/MapUI/";
		const string Battle = "UIRoot/BattleGround/";

		/// <summary>Opens the map as the lobby's map button does (MainInterface.OnButtonMap).</summary>
		static void OpenMap(Host host)
		{
			// Creates the layer directly, so no click on the lobby is needed; three settles let
			// the map finish building.
			UISystem.Instance.CreateLayer("MapStage/MapUI");
			host.Settle(3);
		}

		/// <summary>
		/// Parses JSON into a node that can be set on the user, for example as UserMapStages.
		/// </summary>
		static JsonNode Records(string json) { return JsonNode.Parse(json); }

		/// <summary>Plays the battle to its result box; in a manual battle each step takes every ready card of the hand.</summary>
		internal static int Fight(Host host)
		{
			// Counts manual steps; an auto battle never waits for control, so it returns 0, which
			// the lost-battle test asserts.
			int steps = 0;
			// At most 600 rounds of 10 frames, ending once the result box appears, so a stuck
			// battle ends the loop instead of hanging.
			for (int n = 0; n < 600 && host.Find("UIRoot/Battle_Result_MsgBox") == null; n++)
			{
				host.Frames(10);
				BattleGround battle = host.Find("UIRoot/BattleGround").GetComponent<BattleGround>();
				// While the battle plays its rounds it is not waiting, so nothing is tapped.
				if (!battle.IsWaitingManualControl) continue;
				// A card whose Wait label reads 0 is ready; one tap selects it and a second would
				// let it go, so each card is tapped once per step.
				foreach (Transform card in host.Find(Battle + "Attacker/m_pobjHand").transform)
					if (card.Find("Wait").GetComponent<UILabel>().text == "0") host.Click(Battle + "Attacker/m_pobjHand/" + card.name);
				// The step is sent even with nothing selected, which keeps the battle moving.
				host.Click(Battle + "OnManualBattle");
				host.Settle(2);
				steps++;
			}
			return steps;
		}

		[Fact]
		public void MapShowsTheOpenMapsAndPicksOne()
		{
			using (Game game = new Game())
			{
				// Map 1's three records give 3 + 1 + 1 = 5 stars, and every one of its stages has
				// a record, which opens map 2.
				game.EnterLobby(user => user["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":3,\"Counter\":0},{\"MapStageDetailId\":\"2\",\"Star\":1,\"Counter\":0},{\"MapStageDetailId\":\"3\",\"Star\":1,\"Counter\":0}]"));
				Host host = game.Host;
				OpenMap(host);
				Assert.Equal("5 / 9", host.Text(Map + "m_pobjStarCount"));
				// 166 is 300 * 5 / 9 in integer division, the same sum the boss test expects as
				// the clear award.
				Assert.Equal("166", host.Text(Map + "m_pobjAward"));
				// Stage buttons are clones with the same name; #3 in the path picks the third.
				Assert.Equal("Goblin Camp\n1-3", host.Text(Map + "Map_1/m_pobjContent/ButtonStage(Clone)#3/m_pobjName"));
				Assert.Null(host.Find(Map + "Maps/ButtonMap002/m_pobjLock"));
				Assert.True(host.Click(Map + "Maps/ButtonMap002"));
				host.Frames(1);
				Assert.Equal("0 / 7", host.Text(Map + "m_pobjStarCount"));
				Assert.Equal("Crossing2", host.Find(Map + "m_pobjName").GetComponent<UISprite>().spriteName);
				// Forest Path and, won once, none of its branch: only the next stage opens.
				Assert.Equal("Forest Path\n2-1", host.Text(Map + "Map_2/m_pobjContent/ButtonStage(Clone)/m_pobjName"));
				Assert.Null(host.Find(Map + "Map_2/m_pobjContent/ButtonStage(Clone)#2"));
				// The chosen map is saved under SelectMapID.
				Assert.Equal("2", PlayerPrefs.GetString("SelectMapID"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void StageOpensAfterItsDialogueTheFirstTimeOnly()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				OpenMap(host);
				// A stage never fought opens with its dialogue, and each tap moves to the next
				// line.
				host.Click(Map + "Map_1/m_pobjContent/ButtonStage(Clone)");
				Assert.Equal("The goblins are at the gate!", host.Text("UIRoot/White_Dialog/m_objContent"));
				host.Click("UIRoot/White_Dialog");
				host.Frames(1);
				Assert.Equal("Alice", host.Text("UIRoot/White_Dialog/m_objRightName"));
				host.Click("UIRoot/White_Dialog");
				host.Frames(1);
				Assert.Equal("2", host.Text("UIRoot/StageUI/m_pobjPower"));
				// No explore button until the stage is won.
				Assert.Null(host.Find("UIRoot/StageUI/OnExplore"));
				host.Click("UIRoot/StageUI/Backward");
				host.Frames(1);
				host.Click(Map + "Map_1/m_pobjContent/ButtonStage(Clone)");
				// The second visit goes straight to the stage screen.
				Assert.Null(host.Find("UIRoot/White_Dialog"));
				Assert.NotNull(host.Find("UIRoot/StageUI"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ManualBattleWinsAStarACardAndTheNextStage()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				OpenMap(host);
				host.Click(Map + "Map_1/m_pobjContent/ButtonStage(Clone)");
				host.Click("UIRoot/White_Dialog");
				host.Frames(1);
				host.Click("UIRoot/White_Dialog");
				host.Frames(1);
				host.Click("UIRoot/StageUI/OnStartBattle");
				host.Settle(2);
				Assert.Equal("Village Gate", host.Text(Battle + "Defender/m_pobjName"));
				Assert.Equal("1000/1000", host.Text(Battle + "Attacker/m_pobjHP"));
				// Waits up to 100 frames for the battle to hand control to the player before a
				// card is tapped.
				for (int i = 0; i < 100 && !host.Find("UIRoot/BattleGround").GetComponent<BattleGround>().IsWaitingManualControl; i++) host.Frames(1);
				// A ready card of the hand is chosen by a tap and let go by another.
				UISprite button = host.Find(Battle + "OnManualBattle").GetComponent<UISprite>();
				host.Click(Battle + "Attacker/m_pobjHand/atk_1");
				// The button's sprite changes while a card is selected and changes back once it is
				// let go.
				Assert.Equal("round_kaishigongji", button.spriteName);
				Assert.NotNull(host.Find(Battle + "Attacker/m_pobjHand/atk_1/Selected"));
				host.Click(Battle + "Attacker/m_pobjHand/atk_1");
				Assert.Equal("round_huihejieshu", button.spriteName);
				// ManualCards is empty once the only chosen card is let go.
				Assert.Equal(string.Empty, host.Find(Battle + "Attacker").GetComponent<Fighter>().ManualCards);
				// A step with nothing chosen leaves the ready card in the hand.
				host.Click(Battle + "OnManualBattle");
				host.Settle(2);
				// Waits up to 300 frames for the battle to ask for control again.
				for (int i = 0; i < 300 && !host.Find("UIRoot/BattleGround").GetComponent<BattleGround>().IsWaitingManualControl; i++) host.Frames(1);
				Assert.NotNull(host.Find(Battle + "Attacker/m_pobjHand/atk_1"));
				// A switch to auto that does not reach the server leaves the battle in manual play.
				string server = GameClient.Instance.m_strHost;
				GameClient.Instance.m_strHost = "http://127.0.0.1:1/";
				host.Click(Battle + "OnAutoBattle");
				host.Settle(2);
				// The host is restored before Fight, so the manual steps that follow reach the
				// server.
				GameClient.Instance.m_strHost = server;
				// A positive step count shows the battle stayed manual.
				Assert.True(Fight(host) > 0);
				Assert.Equal("Victory", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle"));
				Assert.Equal("60", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjCoins"));
				Assert.Equal("star", host.Find("UIRoot/Battle_Result_MsgBox/m_pobjConditionMark").GetComponent<UISprite>().spriteName);
				Assert.Equal("0/300", host.Text(Battle + "Defender/m_pobjHP"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/BattleGround"));
				Assert.Equal("1 / 9", host.Text(Map + "m_pobjStarCount"));
				Assert.Equal("A new stage is open: Old Mill", host.Text("UIRoot/NoticeUI/m_pobjText"));
				Assert.Equal("Imp", host.Text("UIRoot/Slider_MsgBox/m_pobjDiscp"));
				Assert.Equal("Old Mill\n1-2", host.Text(Map + "Map_1/m_pobjContent/ButtonStage(Clone)#2/m_pobjName"));
				// Client and server must agree: the 60 coins from the box are added, and the
				// energy falls by the 2 the stage screen showed.
				Assert.Equal(48, UserData.Instance.Info.Energy);
				Assert.Equal(1060, UserData.Instance.Info.Coins);
				Assert.Equal(48, (int)user["Energy"]);
				// The first win records one star on the stage.
				Assert.Equal(1, (int)user["UserMapStages"][0]["Star"]);
				Assert.Equal(4, user["Cards"].AsArray().Count);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AWinPastLevelTenOpensTheArena()
		{
			using (Game game = new Game())
			{
				// Exp is 10 short of NextExp, so the win lifts the user to level 11, where the old
				// NextExp becomes PrevExp.
				JsonObject user = game.EnterLobby(u => { u["Level"] = 10; u["PrevExp"] = 3200; u["NextExp"] = 4000; u["Exp"] = 3990; });
				Host host = game.Host;
				// Auto battle makes Fight return without taking steps.
				UserSettings.AutoBattle = true;
				host.Click("UIRoot/MainInterface/OnButtonMap");
				host.Settle(3);
				// The loop after the stage tap taps through the dialogue until no dialogue takes a
				// tap.
				host.Click(Stage(1));
				while (host.Click("UIRoot/White_Dialog")) host.Frames(1);
				host.Click("UIRoot/StageUI/OnStartBattle");
				host.Settle(2);
				Fight(host);
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				// The slider box that follows the result is closed before the level checks.
				host.Click("UIRoot/Slider_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Equal(new[] { 11, 4000, 4900 }, new[] { (int)user["Level"], (int)user["PrevExp"], (int)user["NextExp"] });
				host.Click("UIRoot/StageUI/Backward");
				host.Click(Map + "Backward");
				host.Settle(3);
				Assert.Equal("11", host.Text("UIRoot/MainInterface/UserInfoNotice/m_pobjLvLabel"));
				// The arena opens once the level has passed ten.
				host.Click("UIRoot/MainInterface/OnClickArenan");
				host.Settle(3);
				Assert.NotNull(host.Find("UIRoot/Arena/OnClickFreeBattle"));
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>The stage button of the first map by its place, once the map shows.</summary>
		internal static string Stage(int n) { return Map + "Map_1/m_pobjContent/ButtonStage(Clone)" + (n > 1 ? "#" + n : string.Empty); }

		[Fact]
		public void AutoBattleLostKeepsTheStarsAndTakesTheFoughtLevelsEnergy()
		{
			using (Game game = new Game())
			{
				// Two stars give the stage a power of 4, and the 46 expected later is that power
				// below the energy before the fight, charged although the battle is lost.
				JsonObject user = game.EnterLobby(u => u["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":2,\"Counter\":0}]"));
				Host host = game.Host;
				UserSettings.AutoBattle = true;
				OpenMap(host);
				host.Click(Stage(1));
				Assert.Equal("4", host.Text("UIRoot/StageUI/m_pobjPower"));
				host.Click("UIRoot/StageUI/OnStartBattle");
				// Zero steps confirms that the auto battle needed no taps.
				Assert.Equal(0, Fight(host));
				Assert.Equal("Defeat", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle"));
				Assert.Equal("Keep your guards", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjHint"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				// A loss leaves the stars as they were.
				Assert.Equal("2 / 9", host.Text(Map + "m_pobjStarCount"));
				Assert.Equal(46, UserData.Instance.Info.Energy);
				Assert.Equal(46, (int)user["Energy"]);
				Assert.Equal(2, (int)user["UserMapStages"][0]["Star"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void BossWinClearsTheMapStrikesBackAndGivesTheClearAward()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u =>
				{
					// With stages 1 and 2 won, the boss at Stage(3) is open; every card is raised
					// to level 10 before that fight.
					u["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":3,\"Counter\":0},{\"MapStageDetailId\":\"2\",\"Star\":1,\"Counter\":0}]");
					foreach (JsonNode card in u["Cards"].AsArray()) card["Level"] = 10;
				});
				Host host = game.Host;
				UserSettings.AutoBattle = true;
				OpenMap(host);
				host.Click(Stage(3));
				host.Click("UIRoot/StageUI/OnStartBattle");
				Fight(host);
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				// The first win of the boss opens the next map and sets the enemy on the first stage.
				Assert.Equal(1, (int)user["UserMapStages"][0]["Counter"]);
				Assert.Null(host.Find(Map + "Maps/ButtonMap002/m_pobjLock"));
				host.Click("UIRoot/Slider_MsgBox/OnClickOK");
				host.Frames(1);
				// The share text carries the user's own invite code.
				Assert.Equal("I cleared Green Fields! Join me with invite code " + (string)user["InviteCode"] + ".", host.Text("UIRoot/SoftBlogMsgBox/m_pobjText"));
				int coins = (int)user["Coins"];
				// A done share reports 4 (the share itself is the SDK's, not initialised in a guest session).
				host.Find("UIRoot/SoftBlogMsgBox").SendMessage("Close", 4);
				host.Settle(3);
				// 300 * 5 / 9 is 166 in integer division, the sum the map showed as the award for
				// five stars.
				Assert.Equal(coins + 300 * 5 / 9, (int)user["Coins"]);
				// Exactly one clear award is recorded.
				Assert.Single(user["ClearAwards"].AsArray());
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CounterAttackIsFoughtAtOnceAndDrivenOff()
		{
			using (Game game = new Game())
			{
				// A Counter of 1 on stage 1 shows on the map and its button, and the award reads 0
				// while it stands.
				JsonObject user = game.EnterLobby(u => u["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":2,\"Counter\":1}]"));
				Host host = game.Host;
				UserSettings.AutoBattle = true;
				OpenMap(host);
				Assert.Equal("0", host.Text(Map + "m_pobjAward"));
				Assert.NotNull(host.Find(Map + "m_pobjCounter"));
				Assert.NotNull(host.Find(Map + "Maps/ButtonMap001/m_pobjCounterAttack"));
				Assert.Null(host.Find(Map + "Maps/ButtonMap002/m_pobjCounterAttack"));
				// A stage under counter-attack starts its battle at once, without the stage
				// screen.
				host.Click(Stage(1));
				host.Settle(2);
				Assert.Null(host.Find("UIRoot/StageUI"));
				Fight(host);
				Assert.Equal("Victory", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle"));
				// A counter-attack battle shows no star condition.
				Assert.Null(host.Find("UIRoot/Battle_Result_MsgBox/m_pobjCondition"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Null(host.Find(Map + "m_pobjCounter"));
				// Driving the counter-attack off restores the award to 300 * 2 / 9 = 66 for the
				// two stars and sets the Counter back to 0.
				Assert.Equal("66", host.Text(Map + "m_pobjAward"));
				Assert.Equal(0, (int)user["UserMapStages"][0]["Counter"]);
				Assert.Equal(2, (int)user["UserMapStages"][0]["Star"]);
				Assert.Equal(47, (int)user["Energy"]);
				Assert.Equal(47, UserData.Instance.Info.Energy);
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>
		/// Writes both chances under Server.Lock, so other holders of that lock never see one
		/// chance changed without the other.
		/// </summary>
		static void Chances(Host host, double thief, double card)
		{
			lock (host.Server.Lock)
			{
				host.Server.Data["mapstage"]["explore"]["ThiefChance"] = thief;
				host.Server.Data["mapstage"]["explore"]["CardChance"] = card;
			}
		}

		[Fact]
		public void ExploringAWonStageRewardsAndMeetsAThief()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => u["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":1,\"Counter\":0}]"));
				Host host = game.Host;
				// A thief chance of 1 makes the thief meeting certain on this exploration.
				Chances(host, 1, 1);
				OpenMap(host);
				host.Click(Stage(1));
				host.Click("UIRoot/StageUI/OnExplore");
				host.Settle(3);
				Assert.Equal("You got a reward!", host.Text("UIRoot/Slider_MsgBox/m_pobjTitle"));
				Assert.Equal("40", host.Text("UIRoot/Slider_MsgBox/m_pobjCoins"));
				Assert.Equal("10", host.Text("UIRoot/Slider_MsgBox/m_pobjExp"));
				// A second slider box follows the reward box.
				Assert.NotNull(host.Find("UIRoot/Slider_MsgBox#2"));
				JsonNode thief = user["Thieves"][0];
				// The thief panel is checked against the thief the server stored on the user.
				Assert.Equal("LEVEL." + (string)thief["TypeID"], host.Text("UIRoot/ThieveWar/m_labelLevel"));
				Assert.Equal(thief["HPMax"] + "/" + thief["HPMax"], host.Text("UIRoot/ThieveWar/m_labelAttack"));
				Assert.Equal(49, (int)user["Energy"]);
				Assert.Equal(49, UserData.Instance.Info.Energy);
				Assert.Equal(1040, (int)user["Coins"]);
				Assert.Equal(4, user["Cards"].AsArray().Count);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void StrategyListsOthersWinsOfTheNextLevelAndReplaysOne()
		{
			using (Game game = new Game())
			{
				game.EnterLobby(u => u["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":1,\"Counter\":0}]"));
				Host host = game.Host;
				OpenMap(host);
				host.Click(Stage(1));
				// The guide lists other players' wins of the next level; two rows are expected.
				host.Click("UIRoot/StageUI/OnShowGuide");
				host.Settle(3);
				const string rows = "UIRoot/StageRecord/Grid/ButtonStageRecord(Clone)";
				Assert.Equal("Carol", host.Text(rows + "/m_pobjName"));
				Assert.Equal("Bob", host.Text(rows + "#2/m_pobjName"));
				Assert.Null(host.Find(rows + "#3"));
				// m_pobjStars[n] children mark stars, and the first row has only one.
				Assert.NotNull(host.Find(rows + "/m_pobjStars[1]"));
				Assert.Null(host.Find(rows + "/m_pobjStars[2]"));
				// Tapping the second row replays that win with its player as attacker.
				host.Click(rows + "#2");
				host.Settle(3);
				Assert.Equal("Bob", host.Text(Battle + "Attacker/m_pobjName"));
				Assert.Equal("Village Gate", host.Text(Battle + "Defender/m_pobjName"));
				Fight(host);
				Assert.Equal("Victory", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle"));
				// The replayed defender has 600 HP, unlike the 300 of the player's own fight on
				// this stage.
				Assert.Equal("0/600", host.Text(Battle + "Defender/m_pobjHP"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(2);
				// Closing the replay's result returns to the record list, not the map.
				Assert.NotNull(host.Find("UIRoot/StageRecord"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void FightRecordsFilterReplayRematchAndAskAFriend()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				// The game menu is created directly, and its fight-records button opens the list.
				UISystem.Instance.CreateLayer("GameMenu/GameMenu");
				host.Settle(2);
				host.Click("UIRoot/GameMenu/OnClickFightRecords");
				host.Settle(3);
				const string list = "UIRoot/Menu_FightRecords/";
				const string rows = list + "List/Grid/";
				Assert.Equal("Alice", host.Text(list + "m_objName"));
				// The count shows the two seeded records, one challenge and one ranked.
				Assert.Equal("2", host.Text(list + "m_objCnt"));
				Assert.Equal("Challenge", host.Text(rows + "000000/m_objRecordType"));
				Assert.Equal("Ranked", host.Text(rows + "000001/m_objRecordType"));

				host.Click(list + "OnClickClass");
				// Drag must succeed on the third filter entry before the tap chooses it.
				Assert.True(host.Drag("UIRoot/SelectGroup/Panel/Grid/Element(Clone)#3/Txt"));
				host.Click("UIRoot/SelectGroup/Panel/Grid/Element(Clone)#3/Txt");
				host.Frames(2);
				// The third filter keeps only the second record, and the first entry brings all
				// records back.
				Assert.Null(host.Find(rows + "000000"));
				Assert.NotNull(host.Find(rows + "000001"));
				host.Click(list + "OnClickClass");
				host.Drag("UIRoot/SelectGroup/Panel/Grid/Element(Clone)/Txt");
				host.Click("UIRoot/SelectGroup/Panel/Grid/Element(Clone)/Txt");
				host.Frames(2);
				Assert.NotNull(host.Find(rows + "000000"));

				string bob = host.Text(rows + "000000/m_labelName");
				// One step and one frame already bring up the replay's result box, which is closed
				// here.
				host.Click(rows + "000000/OnClickPlay");
				host.Settle(3);
				Assert.Equal(bob, host.Text(Battle + "Defender/m_pobjName"));
				host.Click(Battle + "OnManualBattle");
				host.Frames(1);
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(2);

				// The rematch fights the same opponent again; the new win makes three records, and
				// the first row now counts two fights.
				host.Click(list + "OnClickBattle");
				host.Settle(3);
				Assert.Equal(bob, host.Text(Battle + "Defender/m_pobjName"));
				Fight(host);
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Equal("3", host.Text(list + "m_objCnt"));
				Assert.Equal(bob, host.Text(rows + "000000/m_labelName"));
				Assert.Equal("2", host.Text(rows + "000000/m_labelCnt"));
				Assert.Equal(3, user["FightRecords"].AsArray().Count);

				// Selecting the row chooses the opponent the friend request goes to.
				host.Click(rows + "000000/OnClickRecord");
				host.Click(list + "OnClickFriendApply");
				host.Settle(3);
				Assert.Equal("Friend request sent.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				// The request is stored on the opponent's player record on the server.
				Assert.Equal((string)user["Uid"], (string)game.Host.Server.PlayerOf("9001")["FriendApplies"][0]);
				host.Click(list + "OnClickFriendApply");
				host.Settle(3);
				// A second request to the same player shows no second box.
				Assert.Null(host.Find("UIRoot/Alpha_MsgBox#2"));
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>A game server's reply as the client reads it.</summary>
		static Response Reply(string data)
		{
			// Wraps data in status 1 and swaps single quotes for double ones, so the JSON here can
			// be written with single quotes; data must therefore hold no apostrophe in its
			// strings.
			Response ret = new Response();
			ret.Init(JsonMapper.ToObject("{\"status\":1,\"data\":" + data.Replace('\'', '"') + "}"));
			return ret;
		}

		/// <summary>
		/// The attacker has one card, atk_1, and 1000 HP; the defender has one card, def_1, and 300
		/// HP, which one hit of 300 brings to 0.
		/// </summary>
		const string Players = "'AttackPlayer':{'NickName':'Ann','Level':1,'Avatar':'0','Sex':'0','HP':1000,'Cards':[{'UUID':'atk_1','CardId':'1001','Level':0,'Attack':150,'HP':400,'Wait':1}]},"
			+ "'DefendPlayer':{'NickName':'Imps','Level':1,'Avatar':'4002','Sex':'0','HP':300,'Cards':[{'UUID':'def_1','CardId':'4002','Level':0,'Attack':150,'HP':400,'Wait':1}]}";

		[Fact]
		public void RoundsPlayInTheirOrderAndAStepsRoundsAfterThoseQueued()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				bool won = false;
				// The battle starts in the layer's creation callback, and its result callback
				// records whether it was won.
				UISystem.Instance.CreateLayer("Battle/BattleGround", layer => layer.GetComponent<BattleGround>().StartPVPBattle((win, result) => won = win));
				host.Frames(1);
				GameObject battle = host.Find("UIRoot/BattleGround");
				// The first reply carries the players and round 1; the second, sent before any
				// frame runs, brings round 2, which must play after round 1.
				battle.SendMessage("OnBattleResult", Reply("{'BattleId':'b1'," + Players + ",'Win':0,'ExtData':{},'Battle':["
					+ "{'Round':1,'isAttack':true,'Opps':[{'Opp':1010,'UUID':'atk_1','Wait':1}]},{'Round':1,'isAttack':false,'Opps':[{'Opp':1010,'UUID':'def_1','Wait':1}]}]}"));
				battle.SendMessage("OnBattleResult", Reply("{'BattleId':'b1','Win':1,'ExtData':{},'Battle':["
					+ "{'Round':2,'isAttack':true,'Opps':[{'Opp':1020,'UUID':'atk_1','Wait':0},{'Opp':1030,'UUID':'atk_1'},{'Opp':1040,'UUID':'atk_1','Target':'def','Value':300}]}]}"));
				// seen holds each new state made of the round label, atk_1's place, def_1's place
				// and the defender's HP, skipping repeats of the last state.
				System.Collections.Generic.List<string> seen = new System.Collections.Generic.List<string>();
				string damage = null;
				for (int i = 0; i < 200 && host.Find("UIRoot/Battle_Result_MsgBox") == null; i++)
				{
					host.Frames(1);
					string state = host.Text(Battle + "m_pobjLabelRound") + " " + (host.Find(Battle + "Attacker/m_pobjHand/atk_1") != null ? "hand" : host.Find(Battle + "Attacker/m_pobjField/atk_1") != null ? "field" : "deck")
						+ " " + (host.Find(Battle + "Defender/m_pobjHand/def_1") != null ? "hand" : "deck") + " " + host.Text(Battle + "Defender/m_pobjHP");
					if (seen.Count == 0 || seen[seen.Count - 1] != state) seen.Add(state);
					// The ?? keeps the first non-null text read from the floating damage number.
					damage = damage ?? host.Text(Battle + "Defender/m_pobjHP/fx_float_number/m_pobjLabel");
				}
				Assert.Equal("-300", damage);
				// States before the first draw start with "1 deck" and are skipped; then both
				// sides draw in round 1, atk_1 reaches the field in round 2, and the 300 damage
				// empties the defender's HP.
				Assert.Equal(new[] { "1 hand deck 300/300", "1 hand hand 300/300", "2 hand hand 300/300", "2 field hand 300/300", "2 field hand 0/300" }, seen.SkipWhile(x => x.StartsWith("1 deck")).ToArray());
				Assert.Equal("Victory", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle"));
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				// won can only be set through the result callback once OK closes the box.
				Assert.True(won);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AReplyOfAnotherBattleClosesTheBattle()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => u["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":1,\"Counter\":0}]"));
				Host host = game.Host;
				OpenMap(host);
				host.Click(Stage(1));
				host.Click("UIRoot/StageUI/OnStartBattle");
				host.Settle(2);
				// A reply with another BattleId closes the battle with no result box, while the
				// seeded star and the energy charged at the start remain.
				host.Find("UIRoot/BattleGround").SendMessage("OnBattleResult", Reply("{'BattleId':'other','Win':1,'ExtData':{},'Battle':[]}"));
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/BattleGround"));
				Assert.Null(host.Find("UIRoot/Battle_Result_MsgBox"));
				Assert.Equal("1 / 9", host.Text(Map + "m_pobjStarCount"));
				Assert.Equal(47, UserData.Instance.Info.Energy);
				Assert.Equal(47, (int)user["Energy"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AWinShortOfTheLevelsConditionGivesNoStar()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u =>
				{
					// At level 15 the cards win but miss the stage's star condition.
					u["UserMapStages"] = Records("[{\"MapStageDetailId\":\"1\",\"Star\":2,\"Counter\":0}]");
					foreach (JsonNode card in u["Cards"].AsArray()) card["Level"] = 15;
				});
				Host host = game.Host;
				UserSettings.AutoBattle = true;
				OpenMap(host);
				host.Click(Stage(1));
				host.Click("UIRoot/StageUI/OnStartBattle");
				Fight(host);
				Assert.Equal("Victory", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjTitle"));
				Assert.Equal("Win with 3 cards alive", host.Text("UIRoot/Battle_Result_MsgBox/m_pobjCondition"));
				Assert.Equal("star_gray", host.Find("UIRoot/Battle_Result_MsgBox/m_pobjConditionMark").GetComponent<UISprite>().spriteName);
				host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
				host.Settle(3);
				Assert.Equal("2 / 9", host.Text(Map + "m_pobjStarCount"));
				Assert.Equal(2, (int)user["UserMapStages"][0]["Star"]);
				// Coins and energy still change on a win that earns no star.
				Assert.Equal(1100, (int)user["Coins"]);
				Assert.Equal(46, (int)user["Energy"]);
				Assert.Equal(46, UserData.Instance.Info.Energy);
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>The server's refusal of a request, or the battle it started ("" for another answer).</summary>
		static string Ask(Host host, string operation, params string[] fields)
		{
			// fields holds name and value pairs in turn and is read two at a time, so its count
			// must be even.
			WWWForm form = new WWWForm();
			for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
			// If no reply arrives within two settles, the caller gets "no reply".
			string answer = "no reply";
			// A refusal gives its message, a reply with BattleId gives that id, and any other
			// reply gives an empty string.
			HttpClient.Instance.Request(operation, form, ret => answer = !ret.Success ? ret.ErrorMessage : ret.Data.Contains("BattleId") ? ret.Data["BattleId"].ToString() : "");
			host.Settle(2);
			return answer;
		}

		[Fact]
		public void TooLittleEnergyLockedStagesAndStrangeStepsAreRefused()
		{
			using (Game game = new Game())
			{
				// One energy is below the stage's cost, so the start is refused and nothing is
				// charged or recorded.
				JsonObject user = game.EnterLobby(u => u["Energy"] = 1);
				Host host = game.Host;
				OpenMap(host);
				host.Click(Stage(1));
				host.Click("UIRoot/White_Dialog");
				host.Frames(1);
				host.Click("UIRoot/White_Dialog");
				host.Frames(1);
				host.Click("UIRoot/StageUI/OnStartBattle");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/BattleGround"));
				Assert.NotNull(host.Find("UIRoot/MapUI"));
				Assert.Equal(1, UserData.Instance.Info.Energy);
				Assert.Equal(1, (int)user["Energy"]);
				Assert.Empty(user["UserMapStages"].AsArray());

				// Raising energy to 50 makes each refusal that follows come from the rule the
				// request breaks, not from a lack of energy.
				user["Energy"] = 50;
				// Stage 2 is locked while stage 1 has no win.
				Assert.Equal("stage locked", Ask(host, "mapstage.php?do=EditUserMapStages", "MapStageDetailId", "2", "isManual", "0"));
				Assert.Equal("stage not won yet", Ask(host, "mapstage.php?do=Explore", "MapStageDetailId", "1"));
				Assert.Equal("map not cleared", Ask(host, "mapstage.php?do=AwardClear", "MapStageId", "1"));
				// A step needs a battle of the user's that waits for one: an auto battle is over at once.
				string over = Ask(host, "mapstage.php?do=EditUserMapStages", "MapStageDetailId", "1", "isManual", "0");
				// Battle ids are expected to begin with b.
				Assert.StartsWith("b", over);
				Assert.Equal("no battle waits for a step", Ask(host, "mapstage.php?do=Battle", "MapStageDetailId", "1", "isManual", "1", "battleid", over, "stage", "atk_1"));
				// A made-up id is refused the same way.
				Assert.Equal("no battle waits for a step", Ask(host, "mapstage.php?do=Battle", "MapStageDetailId", "1", "isManual", "1", "battleid", "b1", "stage", "atk_1"));
				// Only the one auto battle charged energy: 50 - 2 = 48, and the refused requests
				// took none.
				Assert.Equal(48, (int)user["Energy"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void StagesOpenByTheirNextAndTheirBranchAtFullStars()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				// A single record, on stage 4 with two stars.
				UserStages stages = new UserStages(JsonMapper.ToObject("[{\"MapStageDetailId\":\"4\",\"Star\":2,\"Counter\":0}]"));
				// Stage 1 is open with no record and stage 5 as the next of 4, while stage 6, the
				// branch of 4, waits for full stars and stage 2 waits for a win on 1.
				Assert.True(stages.IsStageActive("1"));
				Assert.True(stages.IsStageActive("5"));
				Assert.False(stages.IsStageActive("6"));
				Assert.False(stages.IsStageActive("2"));
				// A third star on stage 4 opens its branch, stage 6.
				stages.GetStage("4").Star++;
				Assert.True(stages.IsStageActive("6"));
				// A record for stage 1 opens its next stage, 2, and map 2 shows as active.
				stages.CreateStage("1");
				Assert.True(stages.IsStageActive("2"));
				Assert.True(stages.GetMap("2").isActive);
				Assert.Equal(4, stages.GetMap("2").Star + stages.GetMap("1").Star);
				// An empty id finds no map.
				Assert.Null(stages.GetMap(""));
			}
		}
	}
}
