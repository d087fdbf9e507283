/*
 * Drives the world-boss screens end to end. Most facts enter the lobby, wait for the chat to
 * connect, have the server push a boss start over chat, optionally seed the boss State, and open
 * the boss screen; they then click through fights, cool-downs, rankings and award tables while
 * checking labels and the server's boss and user JSON. Chat pushes arrive asynchronously, so Until
 * steps the engine with short sleeps until a condition holds, and Watch steps frames until the
 * battle's result box appears. Ask sends raw requests to check the server's refusals directly.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class BossWarTests
	{
		/// <summary>
		/// Path prefixes; Result has its slash trimmed when the result layer itself is looked up.
		/// </summary>
		const string B = "UIRoot/BossWar/", R = "UIRoot/BossWarRanks/", A = "UIRoot/BossHonorAwards/", Result = "UIRoot/Battle_Result_MsgBox/";

		/// <summary>Runs frames, paced so that the chat server's messages come in, until the condition holds.</summary>
		static void Until(Func<bool> done)
		{
			// At most 3000 steps, each followed by a sleep of at least 1 ms; done is checked once
			// more after the loop, so a condition met on the last step still passes.
			for (int i = 0; i < 3000 && !done(); i++)
			{
				Engine.Step();
				Thread.Sleep(1);
			}
			Assert.True(done());
		}

		static void Click(Host host, string path)
		{
			// The path doubles as the assert message, naming the element that could not be
			// clicked.
			Assert.True(host.Click(path), path);
			host.Settle(3);
		}

		static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		static JsonObject Boss(Host host) { return (JsonObject)host.Server.Data["boss"]; }

		static JsonObject State(Host host) { return (JsonObject)Boss(host)["State"]; }

		/// <summary>The lobby with its chat connected, a boss brought up by the chat's start, and the boss screen opened from the lobby's button.</summary>
		static JsonObject Open(Game game, System.Action<JsonObject, string> seed = null)
		{
			// The order matters: the chat must be connected before "bossstart" is sent, and the
			// seed runs only once Info.Boss is true, so it edits the State the start produced
			// before the screen reads it.
			JsonObject user = game.EnterLobby();
			Until(() => ChatCenter.Instance.Chats.Count > 0);
			game.Host.Server.ChatSystem("bossstart");
			Until(() => UserData.Instance.Info.Boss);
			if (seed != null) seed(State(game.Host), (string)user["Uid"]);
			Click(game.Host, "UIRoot/MainInterface/OnClickBossWar");
			return user;
		}

		/// <summary>A fighter of the boss with that honor and the cool-down ending then.</summary>
		static JsonObject Fighter(int honor, long nextFight = 0) { return new JsonObject { ["Honor"] = honor, ["NextFight"] = nextFight }; }

		/// <summary>Plays the battle to its result box.</summary>
		static void Watch(Host host)
		{
			// Up to 300 rounds of ten frames; on failure the message dumps host.Show() and the
			// engine errors.
			for (int n = 0; n < 300 && host.Find(Result.TrimEnd('/')) == null; n++) host.Frames(10);
			Assert.True(host.Find(Result.TrimEnd('/')) != null, host.Show() + string.Join("\n", Engine.Errors));
		}

		[Fact]
		public void BossScreenOpensFromTheLobbyAndFromItsBadge()
		{
			using (Game game = new Game())
			{
				Open(game);
				Host host = game.Host;
				Assert.Equal("5000/5000", host.Text(B + "m_labelHP"));
				// Either of two strings is accepted because a second may pass between the boss
				// start and the read.
				Assert.Contains(host.Text(B + "m_BossOverTime/m_labelTimeTxt"), new[] { "01:00:00", "00:59:59" });
				Assert.Equal("Paladin Unicorn Vampire", string.Join(" ", Enumerable.Range(0, 3).Select(i => host.Text(B + "m_FeebleCards[" + i + "]/m_labelName"))));
				// The boss's own card shows its details at the boss's level.
				Click(host, B + "m_BossFeebleCard");
				Assert.Equal("Ogre Chief", host.Text("UIRoot/TiptopCardDetails/Card/m_labelName"));
				Assert.Equal("850", host.Text("UIRoot/TiptopCardDetails/Card/m_labelAttack"));
				UISystem.Instance.Backward(host.Find("UIRoot/TiptopCardDetails"));
				Click(host, B + "OnReturn");
				Assert.Null(host.Find("UIRoot/BossWar"));
				// The lobby's badge shows once the user's info tells of the boss.
				UserData.Instance.RequestUserInfo();
				host.Settle(3);
				Click(host, "UIRoot/MainInterface/UserInfoNotice/m_Gride/m_BossNoticeButton(Clone)");
				Assert.Equal("5000/5000", host.Text(B + "m_labelHP"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void FightWaitsInTheQueueByPollingThenShowsTheBattleAndItsAwards()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game);
				Host host = game.Host;
				// FightWait 3600 keeps the fight waiting until the test sets ReadyAt below.
				Boss(host)["FightWait"] = 3600;
				int coins = (int)user["Coins"];
				Click(host, B + "OnFight");
				// The queue countdown starts at one minute.
				Assert.Contains(host.Text(B + "m_TimeCount/m_labelTimeTxt"), new[] { "00:01:00", "00:00:59" });
				// The first look, ten seconds on, finds the fight still waiting.
				host.Frames(305);
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/BattleGround"));
				// Setting ReadyAt to now in the server state lets the next poll find the fight
				// ready.
				State(host)["Fighters"][(string)user["Uid"]]["ReadyAt"] = Now();
				host.Frames(300);
				host.Settle(3);
				Watch(host);
				int honor = int.Parse(host.Text(Result + "m_pobjHonor"));
				Assert.True(honor > 0);
				Assert.Equal("100", host.Text(Result + "m_pobjCoins"));
				Assert.Equal("10", host.Text(Result + "m_pobjExp"));
				Click(host, Result + "OnClickOK");
				Assert.Equal(honor.ToString(), host.Text(B + "m_labelMyHonor"));
				// The boss loses exactly the honor earned: with honor 120 the label would read
				// 4880/5000.
				Assert.Equal(5000 - honor + "/5000", host.Text(B + "m_labelHP"));
				Assert.Equal(coins + 100, (int)user["Coins"]);
				Assert.Equal(coins + 100, UserData.Instance.Info.Coins);
				// Another fight waits for the cool-down.
				Click(host, B + "OnFight");
				// A second fight during the cool-down leaves ReadyAt unset, so it is not queued.
				Assert.Null(State(host)["Fighters"][(string)user["Uid"]]["ReadyAt"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ChatsFightEndOpensTheBattleBeforeTheFirstPoll()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game);
				Host host = game.Host;
				Boss(host)["FightWait"] = 3600;
				Click(host, B + "OnFight");
				float asked = Time.time;
				// The chat's "boss" message for this user must open the battle in under ten
				// seconds of game time, before the first poll.
				host.Server.ChatSystem("boss", (string)user["Uid"]);
				Until(() => host.Find("UIRoot/BattleGround") != null);
				Assert.True(Time.time - asked < 10);
				Watch(host);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ChatTellsTheBossesHpAsItChanges()
		{
			using (Game game = new Game())
			{
				Open(game);
				Host host = game.Host;
				// A "bosshp" chat push of 4200 updates both the label and the server's State Hp.
				host.Server.ChatSystem("bosshp", null, "4200");
				Until(() => host.Text(B + "m_labelHP") == "4200/5000");
				Assert.Equal(4200, (int)State(host)["Hp"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void BuyingTimeEndsTheCoolDownForDiamonds()
		{
			using (Game game = new Game())
			{
				// The seed sets a cool-down ending 90 seconds from now; a NowTime above 80 shows
				// the countdown picked it up.
				JsonObject user = Open(game, (state, uid) => state["Fighters"][uid] = Fighter(0, Now() + 90));
				Host host = game.Host;
				Assert.True(host.Find(B + "m_TimeCount").GetComponent<TimeCountdown>().NowTime > 80);
				Click(host, B + "OnBuyTime");
				Assert.Equal("00:00:00", host.Text(B + "m_TimeCount/m_labelTimeTxt"));
				// Buying off the cool-down leaves 48 cash.
				Assert.Equal(48, (int)user["Cash"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ShopAndDeckButtonsOpenTheirScreens()
		{
			using (Game game = new Game())
			{
				Open(game);
				Host host = game.Host;
				Click(host, B + "OnStore");
				// The grid's first child is found by index, so the check does not depend on the
				// child's name.
				Assert.Equal("Bronze Pack", host.Text("UIRoot/UIStore/m_UIGrid/" + host.Find("UIRoot/UIStore/m_UIGrid").transform.GetChild(0).name + "/m_labelName"));
				UISystem.Instance.Backward(host.Find("UIRoot/UIStore"));
				Click(host, B + "OnCardGroup");
				Assert.Equal("Footman", host.Text("UIRoot/CardGroup/Main/UICardMain/Card1/Card/Name"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RankingsShowTheTopAndTheMinePage()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, (state, uid) =>
				{
					// Honor of 300, 500 and 900 sorts as Bob 900, Alice (the user) 500, Carol 300,
					// so the second row, Rank_1, shows 500.
					state["Fighters"]["9002"] = Fighter(300);
					state["Fighters"][uid] = Fighter(500);
					state["Fighters"]["9001"] = Fighter(900);
				});
				Host host = game.Host;
				Click(host, B + "OnRanking");
				Func<string> names = () => string.Join(" ", host.Find(R + "List/Grid").transform.Cast<Transform>().Select(t => host.Text(R + "List/Grid/" + t.name + "/m_labelRankNum") + host.Text(R + "List/Grid/" + t.name + "/m_labelName")));
				Assert.Equal("1Bob 2Alice 3Carol", names());
				Assert.Equal("500", host.Text(R + "List/Grid/Rank_1/m_labelHonor"));
				Click(host, R + "OnMyRanks");
				// The user's own page starts at the user's rank, leaving out first place.
				Assert.Equal("2Alice 3Carol", names());
				Click(host, R + "OnTopRanks");
				Assert.Equal("1Bob 2Alice 3Carol", names());
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RewardTableShowsTheRankLastBlowAndHonorAwards()
		{
			using (Game game = new Game())
			{
				// The award table shows the first rank's Unicorn at row 000, the last-blow award
				// of 5 at row 003, and the 2000-honor tier's 1500 at row 005.
				JsonObject user = Open(game, (state, uid) => state["Fighters"][uid] = Fighter(700));
				Host host = game.Host;
				Click(host, B + "OnRanking");
				Click(host, R + "OnAwards");
				Assert.Equal("700", host.Text(A + "m_labelMyHonor"));
				Func<string, string, string> row = (name, part) => host.Text(A + "List/Grid/" + name + "/" + part);
				Assert.Equal("1 Unicorn", row("000", "m_labelRankNum") + " " + row("000", "m_labelAwardNum"));
				Assert.Equal("img_photoCard_2002", host.Find(A + "List/Grid/000/m_texHeaderPic").GetComponent<UITexture>().mainTexture.name);
				Assert.Equal("jibaimoshenjiangli", host.Find(A + "List/Grid/003/m_spriteRankType").GetComponent<UISprite>().spriteName);
				Assert.Equal("mohuanquan_2 5", host.Find(A + "List/Grid/003/m_spriteAwardType").GetComponent<UISprite>().spriteName + " " + row("003", "m_labelAwardNum"));
				Assert.Equal("2000 1500", row("005", "m_labelRankNum") + " " + row("005", "m_labelAwardNum"));
				// Returning from the awards leaves the rankings screen open.
				Click(host, A + "OnReturn");
				Assert.NotNull(host.Find(R.TrimEnd('/')));
				Assert.Empty(Engine.Errors);
			}
		}

		// --- the rules the jobs rest on ---

		/// <summary>A request as the screens send it: the server's message and type, or null when it agreed.</summary>
		static string Ask(Host host, string op, params string[] fields)
		{
			// Fields alternate name and value, so ("a", "1", "b", "2") adds two fields.
			WWWForm form = new WWWForm();
			for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
			// The "no answer" default makes a callback that never ran within the settle show up in
			// the assert.
			string answer = "no answer";
			HttpClient.Instance.Request(op, form, delegate(Response ret) { answer = ret.Success ? null : ret.ErrorType + " " + ret.ErrorMessage; });
			host.Settle(2);
			return answer;
		}

		[Fact]
		public void FallenBossIsNotFoughtAndItsAwardsGoByRankHonorAndLastBlow()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, (state, uid) =>
				{
					state["Fighters"]["9001"] = Fighter(900);
					state["Fighters"]["9002"] = Fighter(50);
				});
				Host host = game.Host;
				string uid = (string)user["Uid"];
				int tickets = (int)user["Ticket"], coins = (int)user["Coins"];
				// With the boss at 200 life, the user's fight fells it, and the honor earned
				// equals that remaining 200.
				host.Server.ChatSystem("bosshp", null, "200");
				Until(() => host.Text(B + "m_labelHP") == "200/5000");
				Click(host, B + "OnFight");
				host.Server.ChatSystem("boss", uid);
				Watch(host);
				Assert.Equal("Victory", host.Text(Result + "m_pobjTitle"));
				Assert.Equal("200", host.Text(Result + "m_pobjHonor"));
				Click(host, Result + "OnClickOK");
				Assert.Equal("0/5000", host.Text(B + "m_labelHP"));
				// The fallen boss shows its over sprite, and the client's Info.Boss turns false.
				Assert.NotNull(host.Find(B + "m_spriteOver1"));
				Assert.False(UserData.Instance.Info.Boss);
				// Bob first, Alice second (3 tickets), Carol third; Alice's 200 honor reach no tier; her last blow brings 5 tickets.
				Assert.Equal(tickets + 3 + 5, (int)user["Ticket"]);
				Assert.Equal(coins + 100, (int)user["Coins"]);
				// The user's Boss field is 0 after the fall.
				Assert.Equal(0, (int)user["Boss"]);
				Until(() => ChatCenter.Instance.Chats.Any(c => c.content.StartsWith("The world boss has fallen.")));
				Assert.Equal("The world boss has fallen. Its awards:\n<a href=\"event:user_9001\"><u>Bob</u></a> takes <a href=\"event:card_2002\"><u>[Unicorn]</u></a> (honor 900)"
					+ "\n<a href=\"event:user_" + uid + "\"><u>Alice</u></a> takes 3 tickets (honor 200)"
					+ "\n<a href=\"event:user_9002\"><u>Carol</u></a> takes 2000 coins (honor 50)"
					+ "\n<a href=\"event:user_" + uid + "\"><u>Alice</u></a> struck the last blow and takes tickets x5",
					ChatCenter.Instance.Chats.Last(c => c.content.StartsWith("The world boss has fallen.")).content);
				// After the fall both fighting and buying time are refused with error type 7.
				Assert.Equal("7 the world boss is not up", Ask(host, "boss.php?do=Fight"));
				Assert.Equal("7 the world boss is not up", Ask(host, "boss.php?do=BuyTime"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void BossFleesWhenItsTimeIsUpWithTheRankAndHonorAwardsOnly()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, (state, uid) => state["Fighters"][uid] = Fighter(2500));
				Host host = game.Host;
				int coins = (int)user["Coins"];
				// EndAt one second in the past puts the boss past its time.
				State(host)["EndAt"] = Now() - 1;
				// The refused fight is the only request between the expiry and the coin check, so
				// the awards are settled by the time it is answered.
				Assert.Equal("7 the world boss is not up", Ask(host, "boss.php?do=Fight"));
				// First place's Unicorn and the 2000-honor tier's 1500 coins; no last blow.
				Assert.Equal(coins + 1500, (int)user["Coins"]);
				Assert.Contains(user["Cards"].AsArray(), c => (string)c["CardId"] == "2002");
				Until(() => ChatCenter.Instance.Chats.Any(c => c.content.StartsWith("The world boss has fallen.")));
				Assert.DoesNotContain("last blow", ChatCenter.Instance.Chats.Last().content);
			}
		}

		[Fact]
		public void BossScreenClosesWhenNoBossHasComeYet()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				// With no boss started, the button must leave no boss screen open.
				Click(game.Host, "UIRoot/MainInterface/OnClickBossWar");
				Assert.Null(game.Host.Find("UIRoot/BossWar"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RankingsLostToTheNetworkThrowNothing()
		{
			using (Game game = new Game())
			{
				Open(game, (state, uid) => state["Fighters"][uid] = Fighter(10));
				Host host = game.Host;
				Click(host, B + "OnRanking");
				// Pointing the client at an unreachable port makes the ranking request fail; the
				// grid still starts with Rank_0 and no engine error is logged.
				GameClient.Instance.m_strHost = "http://127.0.0.1:1/";
				Click(host, R + "OnTopRanks");
				Assert.Equal("Rank_0", host.Find(R + "List/Grid").transform.GetChild(0).name);
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
