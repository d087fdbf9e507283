/*
 * Drives the lobby's activity pages end to end. Each test starts a Game, enters the lobby with a
 * user record edited in a lambda, opens pages through Host by object paths under UIRoot, and
 * settles so that requests and loads finish. The checks read three things that must agree: the
 * labels on screen, the user JSON that EnterLobby returns and that the server's answers follow,
 * and UserData.Instance.Info. Server data is edited before a page opens to pin down listed or
 * random content, and Send repeats a request outside the UI to show that the server refuses it.
 * Most tests end by requiring Engine.Errors to be empty.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	/// <summary>
	/// The activity pages, the salary box, achievements, meditation with its rune exchange, the
	/// point-exchange event and the guide's click mask, opened here as the lobby's handlers open them.
	/// </summary>
	public class ActivityTests
	{
		/// <summary>
		/// Prefixes of the object paths passed to Host. Chop ends in ChopShop(Clone) because the
		/// shop is a prefab clone placed under MainInterface, as OpenChopShop does.
		/// </summary>
		const string Signin = "UIRoot/SignAwardInterface/";
		const string Welfare = "UIRoot/WelfareInterface/";
		const string Muse = "UIRoot/muse_main/";
		const string Chop = "UIRoot/MainInterface/ChopShop(Clone)/";

		static void Open(Host host, string path)
		{
			// Creates the page straight from its resource path through UISystem, without a click
			// on a lobby button, and settles before the test reads it.
			UISystem.Instance.CreateLayer(path);
			host.Settle(3);
		}

		/// <summary>MainInterface.OnClickActivity.</summary>
		static void OpenActivity(Host host)
		{
			// The tests treat Click's result as whether the button took the tap, so this fails if
			// the lobby's activity button cannot be clicked.
			Assert.True(host.Click("UIRoot/MainInterface/OnClickActivity"));
			host.Settle(3);
		}

		/// <summary>MainInterface.OnClickChopShopBtn.</summary>
		static void OpenChopShop(Host host)
		{
			GameObject main = host.Find("UIRoot/MainInterface");
			// The prefab arrives in a callback, so the shop exists only after it runs, which the
			// Settle below allows for. Setting transform.parent goes through SetParent with
			// worldPositionStays true, so the clone keeps its world placement, and Init gets
			// MainInterface.
			ResourceSystem.Load("GUI/ChopShop/ChopShop", prefab =>
			{
				GameObject shop = (GameObject)Object.Instantiate(prefab);
				shop.transform.parent = main.transform;
				shop.GetComponent<ChopShopInterface>().Init(main);
			});
			host.Settle(3);
		}

		/// <summary>A request straight to the game server, as a second tap would send it: true when it is taken.</summary>
		static bool Send(Host host, string op, params string[] fields)
		{
			WWWForm form = new WWWForm();
			// Fields come as name and value pairs. An odd count reads past the end of the array
			// and throws.
			for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
			bool ok = false;
			// ok stays false unless the callback runs within Settle(2) and reports success, so
			// false means either a refusal or no answer in time.
			HttpClient.Instance.Request(op, form, res => ok = res.Success);
			host.Settle(2);
			return ok;
		}

		/// <summary>
		/// Parses the node's text. A fractional or non-numeric value throws instead of giving a
		/// number.
		/// </summary>
		static int Int(JsonNode n) { return int.Parse(n.ToString()); }

		[Fact]
		public void EventsListTheirPicturesAndOpenTheirPage()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				OpenActivity(host);
				const string list = "UIRoot/ActivityInterface/m_objUIGrid/";
				Assert.Equal("event_newcomer.png", host.Find(list + "0000/m_objUITexture").GetComponent<UITexture>().mainTexture.name);
				Assert.Equal("event_maze.png", host.Find(list + "0001/m_objUITexture").GetComponent<UITexture>().mainTexture.name);
				Assert.True(UserData.Instance.m_objTextureData.ContainsKey("event_maze.png"));
				Assert.True(host.Click(list + "0000/OnClickDetail"));
				Assert.Equal("http://127.0.0.1:8080/news/newcomer.html", NativePlatform.WebPages.Last());
				// The second event's detail button opens no page: the count of opened pages taken
				// after the first click stays the same.
				int pages = NativePlatform.WebPages.Count;
				host.Click(list + "0001/OnClickDetail");
				Assert.Equal(pages, NativePlatform.WebPages.Count);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ActivityTabsReplaceEachOther()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				OpenActivity(host);
				// The activity page has no welfare tab; the welfare page is reached here only
				// through Open.
				Assert.Null(host.Find("UIRoot/ActivityInterface/OnClickWelfare"));
				host.Click("UIRoot/ActivityInterface/OnClickSignAward");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/ActivityInterface"));
				// A tab replaces the page instead of stacking on it. ActivityInterface is gone,
				// and the sign-in page's own tab shows the blue sprite.
				Assert.Equal("button_rect_blue", host.Find(Signin + "OnClickSignAward").GetComponent<UISprite>().spriteName);
				host.Click(Signin + "OnClickSoftBlog");
				host.Settle(3);
				host.Click("UIRoot/SoftBlogInterface/OnClickActivity");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/SoftBlogInterface"));
				// Coming back from the social page rebuilds the activity list, down to its second
				// entry.
				Assert.NotNull(host.Find("UIRoot/ActivityInterface/m_objUIGrid/0001"));
				host.Click("UIRoot/ActivityInterface/OnClickClose");
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/ActivityInterface"));
				// After closing, MainInterface is UISystem's root layer again.
				Assert.Same(host.Find("UIRoot/MainInterface"), UISystem.Instance.Root);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AGuestSharesHisInviteCodeOnTheSocialNetwork()
		{
			using (Game game = new Game())
			{
				game.EnterLobby(u => u["InviteCode"] = "AL42");
				Host host = game.Host;
				OpenActivity(host);
				host.Click("UIRoot/ActivityInterface/OnClickSoftBlog");
				host.Settle(3);
				host.Click("UIRoot/SoftBlogInterface/OnClickPopSoftBlog");
				host.Settle(3);
				// The share text carries the invite code set on the user record before entering
				// the lobby.
				const string text = "Come and play with me! Join me with my invite code AL42.";
				Assert.Equal(text, host.Text("UIRoot/SoftBlogMsgBox/m_pobjText"));
				host.Click("UIRoot/SoftBlogMsgBox/OnClickShare");
				host.Settle(5);
				Assert.Null(host.Find("UIRoot/SoftBlogMsgBox"));
				// The share reaches the server: the first Facebook post stored in its data holds
				// the same text.
				Assert.Equal(text, (string)host.Server.Data["social"]["facebook"]["posts"][0]["text"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SignInShowsTheRewardsTheSignedDaysAndTheFeaturedCard()
		{
			using (Game game = new Game())
			{
				// LoginTimes 3 gives the three signed days that the calendar checks below rely on.
				game.EnterLobby(user => user["LoginTimes"] = 3);
				Host host = game.Host;
				Open(host, "Activity/SignAwardInterface");
				Assert.Equal("Day 1", host.Text(Signin + "m_objGrid/001/m_strDate"));
				Assert.Equal("500 coins", host.Text(Signin + "m_objGrid/001/m_strAward"));
				Assert.Equal("Card: Paladin", host.Text(Signin + "m_objGrid/007/m_strAward"));
				// The featured card is the same Paladin that the day-7 reward names, shown with
				// its attack and HP.
				const string card = Signin + "m_objCard/m_objCardAwardPrefab(Clone)/";
				Assert.Equal("Paladin", host.Text(card + "m_labName"));
				Assert.Equal("350", host.Text(card + "m_labelAttack"));
				Assert.Equal("1000", host.Text(card + "m_labelHP"));
				const string calendar = Signin + "m_objUserSignAwardInterfacePrefab(Clone)";
				// The calendar's days are read through Transform's enumerator in child order.
				// There are twenty, and the first three carry the signed flag.
				GameObject[] days = host.Find(calendar + "/m_objGrid").transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
				Assert.Equal(20, days.Length);
				Assert.Equal(new[] { true, true, true, false }, days.Take(4).Select(d => d.GetComponent<CommonAward>().m_objFlag.activeSelf));
				// Only the last signed day, the third, has its flag's TweenScale enabled.
				Assert.Equal(new[] { false, false, true }, days.Take(3).Select(d => d.GetComponent<CommonAward>().m_objFlag.GetComponent<TweenScale>().enabled));
				Assert.Equal("icon_coin_2", days[0].GetComponent<CommonAward>().m_objGoods.spriteName);
				// Clicking the calendar itself closes it, one frame later.
				Assert.True(host.Click(calendar));
				host.Frames(1);
				Assert.Null(host.Find(calendar));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void WelfareTiersAreClaimedAndTheirRewardsGiven()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => { u["Level"] = 5; u["PayTotal"] = 10; });
				Host host = game.Host;
				Open(host, "Activity/WelfareInterface");
				// At level 5 with PayTotal 10, the first tier shows the claimable sprite and the
				// second does not take a click.
				Assert.Equal("rect_lingqu2", host.Find(Welfare + "m_Grid/000/OnClickReceive/m_uiSpriteButton").GetComponent<UISprite>().spriteName);
				Assert.False(host.Click(Welfare + "m_Grid/001/OnClickReceive"));
				Assert.True(host.Click(Welfare + "m_Grid/000/OnClickReceive"));
				host.Settle(2);
				Assert.Equal("rect_yilingqu", host.Find(Welfare + "m_Grid/000/OnClickReceive/m_uiSpriteButton").GetComponent<UISprite>().spriteName);
				// The first tier's reward is card 1002, now in the server's card list.
				Assert.Contains(user["Cards"].AsArray(), c => (string)c["CardId"] == "1002");

				// Level rewards come one tier at a time. Claiming Level 1 gives coins and moves
				// the title to Level 5, whose preview shows rune_2, and claiming that moves it to
				// Level 10.
				Assert.Equal("Level 1", host.Text(Welfare + "m_scriptLevelWelfare/m_LabelTitle"));
				host.Click(Welfare + "m_scriptLevelWelfare/OnClickReceive");
				host.Settle(2);
				Assert.Equal(3000, Int(user["Coins"]));
				Assert.Equal("Level 5", host.Text(Welfare + "m_scriptLevelWelfare/m_LabelTitle"));
				Assert.Equal("rune_2", host.Find(Welfare + "m_scriptLevelWelfare/m_uitexCardTex").GetComponent<UITexture>().mainTexture.name);
				host.Click(Welfare + "m_scriptLevelWelfare/OnClickReceive");
				host.Settle(2);
				Assert.Contains(user["Runes"].AsArray(), r => (string)r["RuneId"] == "2");
				Assert.Equal("Level 10", host.Text(Welfare + "m_scriptLevelWelfare/m_LabelTitle"));
				// Level 10 is above the user's level 5, so its button shows another sprite and
				// takes no click, and coins stay 3000 on both server and client.
				Assert.Equal("rect_weidacheng", host.Find(Welfare + "m_scriptLevelWelfare/OnClickReceive/m_uiSpriteButton").GetComponent<UISprite>().spriteName);
				Assert.False(host.Click(Welfare + "m_scriptLevelWelfare/OnClickReceive"));
				Assert.Equal(3000, UserData.Instance.Info.Coins);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AClaimedTierIsNotClaimableAgain()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => u["Level"] = 10);
				Host host = game.Host;
				Open(host, "Activity/WelfareInterface");
				// At level 10 the three claims take Level 1, 5 and 10 in turn, leaving Level 10
				// marked claimed with 150 cash.
				for (int i = 0; i < 3; i++)
				{
					host.Click(Welfare + "m_scriptLevelWelfare/OnClickReceive");
					host.Settle(2);
				}
				Assert.Equal(150, Int(user["Cash"]));
				Assert.Equal("Level 10", host.Text(Welfare + "m_scriptLevelWelfare/m_LabelTitle"));
				Assert.Equal("rect_yilingqu", host.Find(Welfare + "m_scriptLevelWelfare/OnClickReceive/m_uiSpriteButton").GetComponent<UISprite>().spriteName);
				// Neither the button nor direct requests give more. The claimed level tier (type
				// 2, id 3) is refused, the welfare tier (type 1, id 1) is refused too, the cash
				// stays 150 and card 1002 is never added.
				Assert.False(host.Click(Welfare + "m_scriptLevelWelfare/OnClickReceive"));
				Assert.False(Send(host, "shop.php?do=RecieveAward", "type", "2", "id", "3"));
				Assert.False(Send(host, "shop.php?do=RecieveAward", "type", "1", "id", "1"));
				Assert.Equal(150, Int(user["Cash"]));
				Assert.DoesNotContain(user["Cards"].AsArray(), c => (string)c["CardId"] == "1002");
			}
		}

		[Fact]
		public void SalaryIsCollectedFromTheLobbyBadge()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				// The salary badge is the award prefab cloned under the lobby's user info, and
				// clicking it opens AwardInterface.
				Assert.True(host.Click("UIRoot/MainInterface/UserInfoNotice/m_objAwardParent/m_objAwardPrefab(Clone)"));
				host.Settle(3);
				Assert.Equal("2/50", host.Text("UIRoot/AwardInterface/m_labelCount"));
				Assert.Equal("500 coins", host.Text("UIRoot/AwardInterface/m_objGrids/00000/m_strlabelAward"));
				host.Click("UIRoot/AwardInterface/OnClickReceive");
				host.Settle(2);
				Assert.Equal("Salary collected!", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				// Collecting gives 1500 coins and 3 tickets on the server and empties the salary
				// list with SalaryCount 0, and the client's Info shows the same values.
				Assert.Equal(1500, Int(user["Coins"]));
				Assert.Equal(3, Int(user["Ticket"]));
				Assert.Equal(0, Int(user["SalaryCount"]));
				Assert.Empty(user["SalaryInfos"].AsArray());
				Assert.Equal(1500, UserData.Instance.Info.Coins);
				Assert.Equal(0, UserData.Instance.Info.SalaryCount);
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/AwardInterface"));
				// With nothing left to collect, a second request is refused.
				Assert.False(Send(host, "user.php?do=AwardSalary"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AchievementsShowProgressWithTheDoneOnesFirst()
		{
			using (Game game = new Game())
			{
				game.EnterLobby(user => user["Level"] = 12);
				Host host = game.Host;
				Open(host, "GameMenu/GameMenu");
				host.Click("UIRoot/GameMenu/OnClickAchievement");
				host.Settle(3);
				const string menu = "UIRoot/Menu_Achievement/";
				// At level 12, two of the four achievements are done and listed first. A done one
				// shows its amount over its target, 12/10, while the open 3/5 one has the black
				// background.
				Assert.Equal("2/4", host.Text(menu + "m_labelCnt"));
				string[] order = host.Find(menu + "m_objListGrids").transform.Cast<Transform>().Select(t => t.GetComponent<AchieveRecord>().m_objRecordName.text).ToArray();
				Assert.Equal(new[] { "First steps", "Veteran", "Collector", "Rune keeper" }, order);
				Assert.Equal("12/10", host.Text(menu + "m_objListGrids/000000000004/m_objAmount"));
				Assert.Equal("3/5", host.Text(menu + "m_objListGrids/00000002/m_objAmount"));
				Assert.Equal("background_black", host.Find(menu + "m_objListGrids/00000002/m_objBackground").GetComponent<UISprite>().spriteName);
				host.Click(menu + "OnClickBack");
				host.Frames(1);
				Assert.Null(host.Find(menu));
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>Every character gives its first piece and always brings the next one.</summary>
		static void CertainMeditation(Host host)
		{
			foreach (JsonNode npc in host.Server.Data["meditation"]["npcs"].AsArray())
			{
				// Next 1.0 always moves to the next character. RemoveAt(1) repeats until one piece
				// is left, and a list with one or no piece is left as it is.
				npc["Next"] = 1.0;
				while (npc["Pieces"].AsArray().Count > 1) npc["Pieces"].AsArray().RemoveAt(1);
			}
		}

		[Fact]
		public void MeditationGivesPiecesThatSettleIntoCoinsAndFragments()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => u["SalaryInfos"] = new JsonArray());
				Host host = game.Host;
				CertainMeditation(host);
				Open(host, "Muse/muse_main");
				MuseMainInterface muse = host.Find("UIRoot/muse_main").GetComponent<MuseMainInterface>();
				// The second character starts with the white shader and loses it once the first
				// meditation brings it forward, with its button showing the active effect.
				Assert.NotSame(muse.m_objShaderWhite, muse.m_objNpc[0].shader);
				Assert.Same(muse.m_objShaderWhite, muse.m_objNpc[1].shader);
				// A locked character is not chosen: the meditation stays with the first.
				host.Click(Muse + "OnClickNpc3");
				host.Click(Muse + "OnClickMuse");
				host.Settle(2);
				Assert.Equal("Copper relic", host.Text(Muse + "m_objPiecesGrid/00/m_strlabelName"));
				// The first character costs 100 coins a meditation, as the next test's ten pieces
				// taking 1150 to 150 show, so 900 after one means the user starts with 1000.
				Assert.Equal("900", host.Text(Muse + "m_labelCoins"));
				Assert.NotSame(muse.m_objShaderWhite, muse.m_objNpc[1].shader);
				Assert.NotNull(host.Find(Muse + "OnClickNpc2/fx_card_active"));
				host.Click(Muse + "OnClickMuse");
				host.Settle(2);
				Assert.Equal("Silver relic", host.Text(Muse + "m_objPiecesGrid/01/m_strlabelName"));
				host.Click(Muse + "OnClickNpc1");
				host.Click(Muse + "OnClickMuse");
				host.Settle(2);
				// Going from 900 to 600 takes 300 over two meditations. With the first character
				// at 100, the second character's meditation costs 200.
				Assert.Equal(600, Int(user["Coins"]));

				// A purple fragment entry is added straight to the server's piece list, so
				// settling has a reward to give besides the sold relics.
				user["Muse"]["AwardList"].AsArray().Add(new JsonObject { ["Type"] = "2", ["Value"] = "4" });
				host.Click(Muse + "OnClickHandle");
				host.Settle(3);
				const string result = Muse + "m_objShowHandleRusultPrefab(Clone)/";
				// Settling sells two copper relics and one silver relic for 540, taking coins from
				// 600 to 1140. It turns the entry into Fragments 4 and clears both the list and
				// the pieces grid.
				Assert.Equal("1140", host.Text(result + "m_labelCoins"));
				Assert.Equal("Copper relic x2\nSilver relic x1", host.Text(result + "m_labelSells"));
				Assert.Equal("Purple fragment x1", host.Text(result + "m_labelRewards"));
				Assert.Equal(1, Int(user["Fragments"]["4"]));
				Assert.Empty(user["Muse"]["AwardList"].AsArray());
				Assert.Null(host.Find(Muse + "m_objPiecesGrid/00/m_strlabelName"));
				Assert.Equal(1140, UserData.Instance.Info.Coins);
				// The result panel closes when clicked, one frame later.
				host.Click(result.TrimEnd('/'));
				host.Frames(1);
				Assert.Null(host.Find(result.TrimEnd('/')));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void AnEleventhPieceIsRefusedAsArePiecesWithoutCoins()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => { u["Coins"] = 1150; u["SalaryInfos"] = new JsonArray(); });
				Host host = game.Host;
				// Next 0 keeps every meditation on the first character, so each piece costs the
				// same 100 coins.
				host.Server.Data["meditation"]["npcs"][0]["Next"] = 0;
				Open(host, "Muse/muse_main");
				for (int i = 0; i < 11; i++)
				{
					host.Click(Muse + "OnClickMuse");
					host.Settle(2);
				}
				// Eleven clicks spend 1150 − 150 = 1000, ten meditations at 100. The 150 left
				// would pay for another, so the eleventh is refused by the ten-piece limit, not by
				// coins.
				Assert.Equal(10, user["Muse"]["AwardList"].AsArray().Count);
				Assert.Equal(150, Int(user["Coins"]));
				Assert.NotNull(host.Find(Muse + "m_objPiecesGrid/09/m_strlabelName"));
				// With the list emptied and only 50 coins, requests to both characters are refused
				// and nothing is added.
				user["Muse"]["AwardList"].AsArray().Clear();
				user["Coins"] = 50;
				Assert.False(Send(host, "meditation.php?do=Npc", "NpcId", "1"));
				Assert.False(Send(host, "meditation.php?do=Npc", "NpcId", "2"));
				Assert.Empty(user["Muse"]["AwardList"].AsArray());
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void FragmentsAreExchangedForARune()
		{
			using (Game game = new Game())
			{
				// A rune of a fifth property, which the list leaves out.
				JsonObject other = (JsonObject)game.Host.Server.Data["runes"][1].DeepClone();
				other["RuneId"] = "5";
				other["Property"] = "5";
				game.Host.Server.Data["runes"].AsArray().Add(other);
				JsonObject user = game.EnterLobby(u => u["Fragments"]["3"] = 4);
				Host host = game.Host;
				Open(host, "Muse/muse_main");
				host.Click(Muse + "OnClickExchange");
				host.Settle(3);
				const string exchange = "UIRoot/ExChange/";
				// 4 blue fragments become 1 after exchanging Storm, so that rune costs 3.
				Assert.Equal("Blue fragments: 4", host.Text(exchange + "m_strLabel1"));
				Assert.Equal(new[] { "Storm", "Tide", "Blaze" }, new[] { "000", "001", "002" }.Select(r => host.Text(exchange + "Panel/m_objGrids/" + r + "/m_labelName")));
				Assert.Null(host.Find(exchange + "Panel/m_objGrids/003"));
				host.Click(exchange + "Panel/m_objGrids/000");
				// Clicking a grid entry selects it, which shows its m_objSelect child.
				Assert.NotNull(host.Find(exchange + "Panel/m_objGrids/000/m_objSelect"));
				host.Click(exchange + "OnClickExchange");
				host.Settle(3);
				Assert.Equal("Rune exchanged!", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Assert.Equal("Blue fragments: 1", host.Text(exchange + "m_strLabel1"));
				Assert.Single(user["Runes"].AsArray(), r => (string)r["RuneId"] == "2");
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				host.Click(exchange + "OnClickBack");
				host.Frames(1);
				// Back returns to the meditation page, which stayed open under the exchange.
				Assert.NotNull(host.Find("UIRoot/muse_main"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ARuneTakesFragmentsOfItsOwnStarAndTooFewAreRefused()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => { u["Fragments"]["3"] = 10; u["Fragments"]["4"] = 3; });
				Host host = game.Host;
				Open(host, "Muse/ExChange");
				// The second entry is rune 3, paid in purple fragments (key 4), not blue. With 3
				// purple it is refused, no message shows and the 10 blue stay.
				host.Click("UIRoot/ExChange/Panel/m_objGrids/001");
				host.Click("UIRoot/ExChange/OnClickExchange");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/Alpha_MsgBox"));
				Assert.DoesNotContain(user["Runes"].AsArray(), r => (string)r["RuneId"] == "3");
				Assert.Equal(10, Int(user["Fragments"]["3"]));
				// The server's purple count is raised to 5 while the page stays open. The exchange
				// then takes 4, leaving 10, 1 and 0 for keys 3, 4 and 5.
				user["Fragments"]["4"] = 5;
				host.Click("UIRoot/ExChange/OnClickExchange");
				host.Settle(3);
				Assert.Contains(user["Runes"].AsArray(), r => (string)r["RuneId"] == "3");
				Assert.Equal(new[] { 10, 1, 0 }, new[] { "3", "4", "5" }.Select(s => Int(user["Fragments"][s])));
				Assert.Equal("Purple fragments: 1", host.Text("UIRoot/ExChange/m_strLabel2"));
			}
		}

		[Fact]
		public void PointExchangeTurnsGoodsIntoPointsAndGivesTheReachedTiers()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby(u => { u["SalaryInfos"] = new JsonArray(); u["Devote"]["goods"]["2001"] = 8; });
				Host host = game.Host;
				// The added tier at 500 points is above the 220 points the goods are worth, so it
				// stays unreached throughout.
				host.Server.Data["devoteMaze"]["tiers"].AsArray().Add(new JsonObject { ["actPoint"] = 500, ["reward"] = new JsonObject { ["coins"] = 1 } });
				OpenChopShop(host);
				string[] tiers = { "000", "001", "002", "003", "004" };
				// Eight goods are Elf Archers at 25 points each, 200 points, so the dialog's 220
				// for ten cards leaves 20 for the other two.
				Assert.Equal("1Elf Archer=25Point", host.Text(Chop + "m_GoodGrid/001/m_strlabelHint"));
				Assert.Equal("8", host.Text(Chop + "m_GoodGrid/001/m_labelCount"));
				Assert.Equal(new[] { "Reached", "Reached", "Reached", "Reached", "Not reached" }, tiers.Select(t => host.Text(Chop + "m_ItemGrid/" + t + "/m_strlabelStatus")));
				Assert.Equal("3Cards Paladin", host.Text(Chop + "m_ItemGrid/002/m_strlabelCardInfo"));
				Assert.Equal("Starts: 2026-01-01", host.Text(Chop + "m_strlabelStartT"));
				Assert.Equal("dwarf.png", host.Find(Chop + "m_objUITexture").GetComponent<UITexture>().mainTexture.name);
				NGUIHTML dialog = host.Find(Chop + "OnClickDialog/m_htmlDialog").GetComponent<NGUIHTML>();
				Assert.StartsWith("The dwarves dig deeper", dialog.html);
				// Each dialog click moves to the next text, and the third text counts the carried
				// cards. After four clicks the fifth is no longer taken.
				host.Click(Chop + "OnClickDialog");
				host.Click(Chop + "OnClickDialog");
				Assert.Equal("You carry 10 cards worth 220 points.", dialog.html);
				host.Click(Chop + "OnClickDialog");
				host.Click(Chop + "OnClickDialog");
				Assert.False(host.Click(Chop + "OnClickDialog"));

				// The exchange spends every good for 220 points and receives all four reached
				// tiers at once. Server and client then agree on 1800 coins, 4 tickets and 80
				// cash.
				Assert.True(host.Click(Chop + "OnClickExchange"));
				host.Settle(3);
				Assert.Equal("220 Point", host.Text(Chop + "m_strlabelPointCnt"));
				Assert.Equal(new[] { "Received", "Received", "Received", "Received", "Not reached" }, tiers.Select(t => host.Text(Chop + "m_ItemGrid/" + t + "/m_strlabelStatus")));
				Assert.Equal("0", host.Text(Chop + "m_GoodGrid/001/m_labelCount"));
				Assert.Equal("Well done! 220 points devoted, here is your share.", dialog.html);
				Assert.Equal(new[] { 1800, 4, 80 }, new[] { "Coins", "Ticket", "Cash" }.Select(k => Int(user[k])));
				Assert.Contains(user["Cards"].AsArray(), c => (string)c["CardId"] == "1002");
				Assert.Equal(new[] { 1800, 4, 80 }, new[] { UserData.Instance.Info.Coins, UserData.Instance.Info.Ticket, UserData.Instance.Info.Cash });
				// Each received tier opens its own Slider_MsgBox directly under UIRoot, four in
				// all, read here through Transform's enumerator.
				Assert.Equal(new[] { "Paladin", "tickets x2", "diamonds x30", "800" }, Engine.Roots().First(r => r.name == "UIRoot").transform.Cast<Transform>()
					.Where(t => t.name == "Slider_MsgBox").Select(t => t.GetComponent<Slider_MsgBox>().m_pobjDiscp.text));
				// After the exchange neither the button nor a direct GetReward request gives more,
				// and coins stay 1800.
				Assert.False(host.Click(Chop + "OnClickExchange"));
				Assert.False(Send(host, "devoteMazeActivity.php?do=GetReward"));
				Assert.Equal(1800, Int(user["Coins"]));
				// OnClose removes the shop one frame later.
				host.Click(Chop + "OnClose");
				host.Frames(1);
				Assert.Null(host.Find(Chop));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ChineseLobbyShowsThePointExchangeInEnglish()
		{
			using (Game game = new Game())
			{
				// Set as the login's config.cfg would; no Chinese table is shipped: the English one stands in.
				game.EnterLobby(u => GameClient.Instance.m_strLanguage = "chs");
				// An event that tells only its end.
				game.Host.Server.Data["devoteMaze"]["actInfo"].AsObject().Remove("doing");
				// This lobby opens the shop through its real button instead of OpenChopShop.
				// Without the doing entry the dialog shows the end text, while the start label and
				// tier status stay in English.
				Assert.True(game.Host.Click("UIRoot/MainInterface/OnClickChopShopBtn"));
				game.Host.Settle(3);
				Assert.Equal("Starts: 2026-01-01", game.Host.Text(Chop + "m_strlabelStartT"));
				Assert.Equal("The dig ends on the last day of the year.", game.Host.Find(Chop + "OnClickDialog/m_htmlDialog").GetComponent<NGUIHTML>().html);
				Assert.Equal("Reached", game.Host.Text(Chop + "m_ItemGrid/000/m_strlabelStatus"));
			}
		}

		[Fact]
		public void TheGuidesMaskLeavesOnlyItsTargetOpen()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				// The guide box is built with an empty Dialogue, and its Box sizes four side boxes
				// around m_objTarget.
				UISystem.Instance.CreateDialogGuideBox("Guide/Blank_Dialog", layer => layer.GetComponent<StepDialog>().Init(new Dialogue()));
				Box box = host.Find("UIRoot/Blank_Dialog/Box").GetComponent<Box>();
				// Each side box is centred at half its width: 540 gives 270 on the left, and 340
				// gives −170 on the right. The top box spans 960.
				Assert.Equal(540f, box.m_BoxLeft.size.x);
				Assert.Equal(270f, box.m_BoxLeft.center.x);
				Assert.Equal(340f, box.m_BoxRight.size.x);
				Assert.Equal(-170f, box.m_BoxRight.center.x);
				Assert.Equal(240f, box.m_BoxUp.size.y);
				Assert.Equal(340f, box.m_BoxBottom.size.y);
				Assert.Equal(960f, box.m_BoxUp.size.x);
				// The new target place is picked up on the next frame. The left box shrinks by 200
				// to 340 and the right grows by 200 to 540, so their widths still add up to 880.
				box.m_objTarget.transform.localPosition = new Vector3(-200, 50, 0);
				host.Frames(1);
				Assert.Equal(340f, box.m_BoxLeft.size.x);
				Assert.Equal(540f, box.m_BoxRight.size.x);
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
