/*
 * Drives the card and rune strengthening, evolution, wash and sale screens the way a player would,
 * then checks the labels shown, the coins and the server's stored user data. Enter seeds the lobby
 * user from compact id strings and opens the strengthening room. Click, Pick and Choose tap
 * through the screens and give the host settling passes between taps, and Tiles and Item read back
 * what the pick list shows and what the server holds. Every test runs in its own Game. Each one
 * ends by asserting that Engine.Errors stayed empty, so a logged error fails the test even when
 * every label is right.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class StrengthenTests
	{
		/// <summary>
		/// Path prefixes of the screens the tests reach under UIRoot. S is the pick list that every
		/// job opens for targets and materials, Res is the result layer shown after a preview or a
		/// real job, and Box is the agree/cancel message box.
		/// </summary>
		const string R = "UIRoot/StrengthenMainInterface/", M = "UIRoot/CardRuneMsg/", S = "UIRoot/SelectInterface/", E = "UIRoot/CardEvolutionWash/";
		const string Res = "UIRoot/StrengthenResult/", Sell = "UIRoot/SellInterface/", T = "UIRoot/TiptopCardDetails/", Box = "UIRoot/Agree_Cancel_MsgBox/";

		/// <summary>
		/// The lobby with the player's coins, cards ("id:catalogue id:level:exp[:evolved skill:washes]"),
		/// runes ("id:rune id:level:exp") and the deck's card 1 and rune 1; then the strengthening room,
		/// opened as the lobby's button does (MainInterface, waiting for the chat, does not compile yet).
		/// </summary>
		static JsonObject Enter(Game game, int coins, string cards, string runes, int legionBonus = 0)
		{
			// The seed callback rewrites the lobby user before the lobby loads it, so the screens
			// and the server both start from the coins, cards and runes given here.
			JsonObject user = game.EnterLobby(u =>
			{
				u["Level"] = 10;
				u["Coins"] = coins;
				// Cards are split on spaces, then on colons. A fifth field marks the card evolved
				// with that skill and a sixth gives its wash count. For example
				// "7:3001:12:5760:101:2" becomes UserCardId "7", CardId "3001", level 12, exp
				// 5760, Evolution 1, SkillNew "101" and WashTime 2. "1:1001:0:0" becomes an
				// unevolved card with an empty skill and 0 washes.
				u["Cards"] = new JsonArray(cards.Split(' ').Select(c => c.Split(':')).Select(c => (JsonNode)new JsonObject
				{
					["UserCardId"] = c[0], ["CardId"] = c[1], ["Level"] = int.Parse(c[2]), ["Exp"] = int.Parse(c[3]),
					["Evolution"] = c.Length > 4 ? 1 : 0, ["SkillNew"] = c.Length > 4 ? c[4] : "", ["WashTime"] = c.Length > 5 ? int.Parse(c[5]) : 0,
				}).ToArray());
				u["Runes"] = new JsonArray(runes.Split(' ').Select(r => r.Split(':')).Select(r => (JsonNode)new JsonObject
				{
					["UserRuneId"] = r[0], ["RuneId"] = r[1], ["Level"] = int.Parse(r[2]), ["Exp"] = int.Parse(r[3]),
				}).ToArray());
				// Card 1 and rune 1 go into the first group. The material lists leave them out,
				// and the server refuses to feed or sell them.
				u["Groups"][0]["UserCardIds"] = new JsonArray("1");
				u["Groups"][0]["UserRuneIds"] = new JsonArray("1");
				// The legion is only set for a positive bonus. The rune test passes 50 and expects
				// one and a half times the material experience.
				if (legionBonus > 0) u["Legion"] = new JsonObject { ["LegionId"] = 1, ["LegionName"] = "Oaks", ["StrengExpAdd"] = legionBonus };
			});
			// The room is opened as a layer directly, not through the lobby button, and two
			// settling passes let it load before the first tap.
			UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenMainInterface");
			game.Host.Settle(2);
			return user;
		}

		static void Click(Host host, string path)
		{
			// The path is the assertion message, so a tap on a missing object names that path.
			// Three settling passes follow so server replies and screen changes land before the
			// next step.
			Assert.True(host.Click(path), path);
			host.Settle(3);
		}

		/// <summary>Opens the pick list with the button, taps the tiles and goes back.</summary>
		static void Pick(Host host, string button, params string[] tiles)
		{
			// Tapping a tile that is already picked takes it off again. The elite-box test relies
			// on this when it picks tile 4 a second time.
			Click(host, button);
			foreach (string tile in tiles) Click(host, S + "CardLoop/" + tile);
			Click(host, S + "OnGUIClickOk");
		}

		/// <summary>The tiles the pick list shows, in their order.</summary>
		static string Tiles(Host host)
		{
			// Only active children count, so tiles hidden by a filter drop out. Names come back in
			// transform order, which is the order the list shows them.
			return string.Join(" ", host.Find(S + "CardLoop").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
		}

		/// <summary>A row of the pop-up list: the finger drags it to the centre, then taps it.</summary>
		static void Choose(Host host, string button, string text)
		{
			Click(host, button);
			Transform grid = host.Find("UIRoot/SelectGroup/Panel/Grid").transform;
			// First throws when no row carries the label, so a misspelt option fails here. The row
			// index counts from 0.
			int row = Enumerable.Range(0, grid.childCount).First(i => grid.GetChild(i).GetComponentInChildren<UILabel>().text == text);
			// The path's index counts from 1, so row 0 is Element(Clone)#1.
			string path = "UIRoot/SelectGroup/Panel/Grid/Element(Clone)#" + (row + 1) + "/Txt";
			// The drag moves the list by minus the row's own y and minus the panel's y, which
			// brings that row to the centre before the tap.
			Assert.True(host.Drag(path, 0, -grid.GetChild(row).localPosition.y - grid.parent.localPosition.y));
			Click(host, path);
			// Choosing a row closes the pop-up, so the next Choose always reopens it from its
			// button.
			Assert.Null(host.Find("UIRoot/SelectGroup"));
		}

		static JsonObject Item(JsonObject user, string list, string id)
		{
			// Looks up UserCardId in "Cards" and UserRuneId in any other list. FirstOrDefault
			// gives null for a missing id, which is how the tests check that a material was
			// consumed or a card was sold.
			return (JsonObject)user[list].AsArray().FirstOrDefault(e => (string)e[list == "Cards" ? "UserCardId" : "UserRuneId"] == id);
		}

		// --- one test a job ---

		[Fact]
		public void CardIsStrengthenedFromItsMaterialsAfterPreviewAndTheEliteBox()
		{
			using (Game game = new Game())
			{
				// Card 4 is the target. Cards 3, 5 and 6 are the materials, and card 1 stays in
				// the deck.
				JsonObject user = Enter(game, 5000, "1:1001:0:0 3:4002:0:0 4:1002:3:700 5:1001:2:120 6:3002:0:0", "1:1:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickCardStrengthen");
				Pick(host, M + "OnClickSelectCard", "4");
				Assert.Equal("Paladin", host.Text(M + "m_Cardparent/CardElement_4/m_labName"));
				Assert.Equal("70/330", host.Text(M + "m_objExpLine/m_labeExpNum"));
				Pick(host, M + "OnClickSelectMaterial", "3", "5", "6");
				Assert.Equal(new[] { "Imp", "Footman", "Ogre Chief" }, Enumerable.Range(0, 3).Select(i => host.Text(M + "Materials/Grid/00" + i + "/m_labelName")));
				// (25 + 145 + 100 x 4) x 3 for the Paladin's three stars.
				Assert.Equal("1710", host.Text(M + "m_uilabPrice"));
				// A preview shows the outcome without charging anything; the coins below are still
				// 5000.
				Click(host, M + "OnButtonPreview");
				Assert.Equal("Lv.4", host.Text(Res + "m_uilabLevel"));
				Assert.Equal("LV4", host.Text(Res + "m_ParentObj/StrengthenCardObj(Clone)/m_labelLevel2"));
				Assert.Equal(5000, (int)user["Coins"]);
				Click(host, Res + "OnClickBackButton");
				Click(host, M + "OnButtonStrengthen");
				// One of the materials triggers the elite confirmation, so the real request is
				// only sent after Agree.
				Assert.StartsWith("The materials hold a card of 4 stars", host.Text(Box + "m_pobjText"));
				Click(host, Box + "OnClickAgree");
				Assert.Equal("970EXP", host.Text(Res + "m_ParentObj/StrengthenCardObj(Clone)/m_labelExp"));
				Assert.Equal("470", host.Text(Res + "m_ParentObj/StrengthenCardObj(Clone)/m_labelAttack2"));
				// 5000 minus the 1710 price shown earlier gives 3290.
				Assert.Equal(3290, (int)user["Coins"]);
				// Only the deck card and the strengthened target remain; the three materials are
				// gone from the server.
				Assert.Equal(new[] { "1", "4" }, user["Cards"].AsArray().Select(c => (string)c["UserCardId"]));
				Assert.Equal(4, (int)Item(user, "Cards", "4")["Level"]);
				// The client's own card cache also holds the new experience, not just the server
				// data.
				Assert.Equal(970, UserData.Instance.Cards.GetUserCardInfo("4").Exp);
				Click(host, Res + "OnClickBackButton");
				Assert.Equal("3290", host.Text(M + "m_uilabCoin"));
				// Going back to the strengthening screen clears the spent materials from the grid.
				Assert.Equal(0, host.Find(M + "Materials/Grid").transform.childCount);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RuneIsStrengthenedWithTheLegionBonus()
		{
			using (Game game = new Game())
			{
				// Rune 3 is the target, runes 2 and 4 are the materials, and the legion adds 50 to
				// the strengthening experience.
				JsonObject user = Enter(game, 5000, "1:1001:0:0", "1:1:0:0 2:1:0:0 3:2:1:600 4:3:0:0", 50);
				Host host = game.Host;
				Click(host, R + "OnClickRuneStrengthen");
				Assert.Equal("Rune to strengthen", host.Text(M + "OnClickSelectCard/Label"));
				Pick(host, M + "OnClickSelectCard", "3");
				Pick(host, M + "OnClickSelectMaterial", "2", "4");
				// (30 + 120) x 1.5 experience, x 3 for the Storm's stars, down to tens.
				Assert.Equal("670", host.Text(M + "m_uilabPrice"));
				Click(host, M + "OnButtonStrengthen");
				// Rune 4 triggers the elite box, so the strengthen waits for Agree.
				Assert.Equal("The materials hold a rune of 4 stars or more. Feed them anyway?", host.Text(Box + "m_pobjText"));
				Click(host, Box + "OnClickAgree");
				Assert.Equal("Lv.2", host.Text(Res + "m_uilabLevel"));
				Assert.Equal("105/900", host.Text(Res + "m_labeExpNum"));
				// 5000 minus the 670 price gives 4330.
				Assert.Equal(4330, (int)user["Coins"]);
				// 600 plus 225, which is (30 + 120) x 1.5, gives 825. At level 2 the screen shows
				// 105/900.
				Assert.Equal(825, (int)Item(user, "Runes", "3")["Exp"]);
				Assert.Null(Item(user, "Runes", "4"));
				Assert.Equal(2, UserData.Instance.Runes.GetUserRuneInfo("3").Level);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CardIsEvolvedWithACopyAtTheTopLevel()
		{
			using (Game game = new Game())
			{
				// Cards 7 and 8 are copies of the same catalogue card at level 10. Card 7 is
				// evolved and card 8 is consumed.
				JsonObject user = Enter(game, 5000, "1:1001:0:0 7:3001:10:4200 8:3001:10:4200 9:3002:10:5600 10:2002:10:7000", "1:1:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickCardEvolution");
				Click(host, E + "OnClickSelectCard");
				// Only unevolved cards at level 10 of at most the server's 4 stars.
				Assert.Equal("9 8 7", Tiles(host));
				Click(host, S + "CardLoop/7");
				Click(host, S + "OnGUIClickOk");
				// The material must be another copy of the target, so tile 8 is picked.
				Pick(host, E + "OnClickSelectMaterial", "8");
				Assert.Equal("2000", host.Text(E + "m_coins"));
				Assert.Equal("3", host.Text(E + "m_washLevel"));
				Click(host, E + "OnButtonEvolution");
				Assert.Equal("Backstab", host.Text(Res + "m_ParentObj/EvolutionWashObj(Clone)/m_labelSkilE2"));
				// A real evolution carries no Preview marker; the wash preview test checks that it
				// appears there.
				Assert.Null(host.Find(Res + "m_ParentObj/EvolutionWashObj(Clone)/Preview"));
				// 5000 minus the 2000 shown on the screen gives 3000.
				Assert.Equal(3000, (int)user["Coins"]);
				Assert.Equal("101", (string)Item(user, "Cards", "7")["SkillNew"]);
				Assert.Null(Item(user, "Cards", "8"));
				Assert.True(UserData.Instance.Cards.GetUserCardInfo("7").Evolution);
				Click(host, Res + "OnClickBackButton");
				// Once evolved, card 7 is no longer offered as a target on the left.
				Assert.Null(host.Find(E + "m_CardparentLeft/CardElement_7"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void EvolvedCardsSkillIsWashedAfterItsPreview()
		{
			using (Game game = new Game())
			{
				// Card 7 is already evolved with skill 101 and no washes, and card 9 is the
				// material spent on a wash.
				JsonObject user = Enter(game, 5000, "1:1001:0:0 7:3001:12:5760:101:0 9:3001:0:0", "1:1:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickCardEvolution");
				// The wash mode changes the target button's label and uses the same pick list.
				Click(host, E + "Mode/OnWash");
				Assert.Equal("Card to wash", host.Text(E + "OnClickSelectCard/Label"));
				Pick(host, E + "OnClickSelectCard", "7");
				Assert.Equal("Backstab", host.Text(E + "m_skillName"));
				Pick(host, E + "OnClickSelectMaterial", "9");
				Assert.Equal("800", host.Text(E + "m_coins"));
				Click(host, E + "OnButtonPreview");
				Assert.Equal("Thunder", host.Text(Res + "m_ParentObj/EvolutionWashObj(Clone)/m_labelSkilE2"));
				Assert.NotNull(host.Find(Res + "m_ParentObj/EvolutionWashObj(Clone)/Preview"));
				Click(host, Res + "OnClickBackButton");
				Click(host, E + "OnButtonEvolution");
				string washed = Res + "m_ParentObj/EvolutionWashObj(Clone)/";
				// The result shows the skill before, the skill after and the new wash count.
				Assert.Equal(new[] { "Backstab", "Thunder", "1" }, new[] { host.Text(washed + "m_labelSkilEl"), host.Text(washed + "m_labelSkilE2"), host.Text(washed + "m_labelWashTime") });
				Assert.Equal("12", host.Text(Res + "m_Cardparent/CardElement_7/m_labelLevel"));
				// 5000 minus the 800 wash price gives 4200; the preview before it charged nothing.
				Assert.Equal(4200, (int)user["Coins"]);
				Assert.Equal("104", (string)Item(user, "Cards", "7")["SkillNew"]);
				Assert.Equal(1, (int)Item(user, "Cards", "7")["WashTime"]);
				Assert.Equal(1, UserData.Instance.Cards.GetUserCardInfo("7").WashTime);
				// The material is spent: a preview now asks for one, and shows no wash result as its own.
				Click(host, Res + "OnClickBackButton");
				Click(host, E + "OnButtonPreview");
				Assert.Null(host.Find(Res.TrimEnd('/')));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CardsAndRunesAreSoldForTheirPriceAfterTheBox()
		{
			using (Game game = new Game())
			{
				// Cards 3 and 6 and rune 2 are sold; card 1 and rune 1 make up the deck and
				// remain.
				JsonObject user = Enter(game, 1000, "1:1001:0:0 3:4002:0:0 6:3002:0:0", "1:1:0:0 2:1:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickSell");
				Pick(host, Sell + "OnSelectCard", "3", "6");
				Pick(host, Sell + "OnSelectRune", "2");
				// The screen sums the sale price of the two cards and the rune before anything is
				// sent.
				Assert.Equal("650", host.Text(Sell + "m_uilabPrice"));
				Click(host, Sell + "OnSell");
				Click(host, Box + "OnClickAgree");
				// 1000 plus 650 gives 1650, and the price label resets to 0 because the selection
				// is emptied.
				Assert.Equal("1650", host.Text(Sell + "m_uilabCoin"));
				Assert.Equal("0", host.Text(Sell + "m_uilabPrice"));
				Assert.Equal(1650, (int)user["Coins"]);
				Assert.Equal("1", string.Join(" ", user["Cards"].AsArray().Select(c => (string)c["UserCardId"])));
				Assert.Equal("1", string.Join(" ", user["Runes"].AsArray().Select(r => (string)r["UserRuneId"])));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SaleLostToTheNetworkOrOfACardGoneSinceThrowsNothing()
		{
			using (Game game = new Game())
			{
				JsonObject user = Enter(game, 1000, "1:1001:0:0 3:4002:0:0 6:1001:0:0", "1:1:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickSell");
				Pick(host, Sell + "OnSelectCard", "3", "6");
				// The server address is kept so it can be restored after the failed request.
				string server = GameClient.Instance.m_strHost;
				// Port 1 on the loopback address refuses connections, so the sale request fails at
				// the network.
				GameClient.Instance.m_strHost = "http://127.0.0.1:1/";
				Click(host, Sell + "OnSell");
				Assert.Empty(Engine.Errors);
				// The failed sale leaves the selection and its price of 200 in place, and nothing
				// is thrown.
				Assert.Equal("200", host.Text(Sell + "m_uilabPrice"));
				GameClient.Instance.m_strHost = server;
				// The Imp went meanwhile; the pick list reads the collection anew.
				user["Cards"].AsArray().Remove(Item(user, "Cards", "3"));
				// Pick with no tiles only reopens the list and confirms it, so the list drops card
				// 3, which the server no longer has.
				Pick(host, Sell + "OnSelectCard");
				Click(host, Sell + "OnSell");
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void PickListSortsAndFiltersByStarRaceElementDeckAndPicksAll()
		{
			using (Game game = new Game())
			{
				Enter(game, 1000, "1:1001:0:0 2:3001:3:400 3:4002:0:0 4:1002:1:200 5:3002:0:0", "1:1:0:0 2:2:0:0 3:3:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickCardStrengthen");
				Click(host, M + "OnClickSelectCard");
				// The default order lists the five cards by id from highest to lowest.
				Assert.Equal("5 4 3 2 1", Tiles(host));
				Choose(host, S + "OnGUIClickSoft", "Attack, high first");
				Assert.Equal("5 2 4 1 3", Tiles(host));
				Choose(host, S + "OnGUIClickStar", "3 stars");
				// The star filter keeps cards 2 and 4, and the button label takes the chosen
				// option.
				Assert.Equal("2 4", Tiles(host));
				Assert.Equal("3 stars", host.Text(S + "OnGUIClickStar/Label"));
				Choose(host, S + "OnGUIClickRaceProperty", "Savage");
				// The race filter combines with the star filter and leaves only card 2.
				Assert.Equal("2", Tiles(host));
				Choose(host, S + "OnGUIClickStar", "All stars");
				Choose(host, S + "OnGUIClickRaceProperty", "All races");
				// With star and race back at All, OnlyEquip in the target list leaves only card 1,
				// the deck's card.
				Click(host, S + "OnlyEquip");
				Assert.Equal("1", Tiles(host));
				Click(host, S + "OnGUIClickOk");
				Click(host, M + "OnClickSelectMaterial");
				// Pick-all on the material list takes three cards. These then appear in the grid
				// as Goblin, Paladin and Imp.
				Click(host, S + "AllSelect");
				Assert.Equal("3 picked", host.Text(S + "SelectNum"));
				Click(host, S + "OnGUIClickOk");
				Assert.Equal(new[] { "Goblin", "Paladin", "Imp" }, Enumerable.Range(0, 3).Select(i => host.Text(M + "Materials/Grid/00" + i + "/m_labelName")));
				Click(host, M + "OnClickBackButton");
				Click(host, R + "OnClickRuneStrengthen");
				Click(host, M + "OnClickSelectCard");
				// Rune lists offer their own property options; Wind keeps rune 2 and becomes the
				// button label.
				Choose(host, S + "OnGUIClickRaceProperty", "Wind");
				Assert.Equal("2", Tiles(host));
				Assert.Equal("Wind", host.Text(S + "OnGUIClickRaceProperty/Label"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void DetailsShowTheCentredTileAndTheNextAndTheResultsCardAndRune()
		{
			using (Game game = new Game())
			{
				Enter(game, 5000, "1:1001:0:0 3:4002:0:0 4:1002:3:700 7:3001:12:5760:101:2", "1:1:0:0 2:2:1:200 3:1:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickCardStrengthen");
				Click(host, M + "OnClickSelectCard");
				// With no tile tapped, the details show the card at the centre of the list, here
				// card 7, which has 2 washes.
				Click(host, S + "OnGUIClickDefDetails");
				Assert.Equal("Goblin", host.Text(T + "Card/m_labelName"));
				Assert.Equal("Washed 2 times", host.Text(T + "Card/WashTime"));
				Assert.Equal("Lv.15", host.Text(T + "Card/m_SkillTxts/SkillText(Clone)#4/m_labelLock"));
				// Only 3 skill icons appear, while the skill texts include an entry locked until
				// level 15.
				Assert.Equal(3, host.Find(T + "Card/m_Skills").transform.childCount);
				Click(host, "UIRoot/TiptopCardDetails");
				Assert.Null(host.Find("UIRoot/TiptopCardDetails"));
				// Tapping a tile selects it and centres it, so the details that follow show that
				// card.
				Click(host, S + "CardLoop/4");
				Assert.Equal("70/330", host.Text(S + "m_labeExpNum"));
				Click(host, S + "OnGUIClickDefDetails");
				Assert.Equal("Paladin", host.Text(T + "Card/m_labelName"));
				Click(host, "UIRoot/TiptopCardDetails");
				// The details follow each newly tapped tile, here card 3.
				Click(host, S + "CardLoop/3");
				Click(host, S + "OnGUIClickDefDetails");
				Assert.Equal("Imp", host.Text(T + "Card/m_labelName"));
				Click(host, "UIRoot/TiptopCardDetails");
				Click(host, S + "OnGUIClickOk");
				Click(host, M + "OnClickBackButton");
				Click(host, R + "OnClickRuneStrengthen");
				Pick(host, M + "OnClickSelectCard", "2");
				Click(host, M + "OnGUIClickDefDetails");
				Assert.Equal("Storm", host.Text(T + "Rune/m_labName"));
				Click(host, "UIRoot/TiptopCardDetails");
				Pick(host, M + "OnClickSelectMaterial", "3");
				Click(host, M + "OnButtonStrengthen");
				// The details on the result layer show the strengthened rune; rune 2 was level 1.
				Click(host, Res + "OnGUIClickDefDetails");
				Assert.Equal("Storm", host.Text(T + "Rune/m_labName"));
				Assert.Equal("1", host.Text(T + "Rune/m_labelLevel"));
				Assert.Empty(Engine.Errors);
			}
		}

		// --- the rules the jobs rest on ---

		/// <summary>A request as the screens send it; the server's message, or null when it agreed.</summary>
		static string Ask(Host host, string op, params string[] fields)
		{
			// Fields come in name/value pairs, so an odd count would throw on fields[i + 1].
			WWWForm form = new WWWForm();
			for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
			// The placeholder stays when the callback never runs, so a missing reply is not
			// mistaken for the null of an agreed request.
			string answer = "no answer";
			HttpClient.Instance.Request(op, form, delegate(Response ret) { answer = ret.ErrorMessage; });
			host.Settle(2);
			return answer;
		}

		[Fact]
		public void EliteBoxesAskFromFourStarsOrLevelFiveAndItsCancelSendsNothing()
		{
			using (Game game = new Game())
			{
				// Card 4 is a level-5 material. Card 3 is level 4 and feeds without a box. Runes 4
				// and 5 are used for the sale-box checks.
				JsonObject user = Enter(game, 50000, "1:1001:0:0 2:1002:0:0 3:3001:4:960 4:1001:5:450 5:1002:0:0", "1:1:0:0 2:1:0:0 3:2:0:0 4:2:0:0 5:3:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickCardStrengthen");
				Pick(host, M + "OnClickSelectCard", "2");
				Pick(host, M + "OnClickSelectMaterial", "4");
				Click(host, M + "OnButtonStrengthen");
				// Cancel sends no request: no result opens and card 4 is kept.
				Click(host, Box + "OnClickCancel");
				Assert.Null(host.Find(Res.TrimEnd('/')));
				Assert.NotNull(Item(user, "Cards", "4"));
				// Tapping tile 4 again takes it off, so only card 3 is fed, without a box.
				Pick(host, M + "OnClickSelectMaterial", "4", "3");
				Click(host, M + "OnButtonStrengthen");
				Assert.Null(host.Find(Box.TrimEnd('/')));
				Assert.Null(Item(user, "Cards", "3"));
				Click(host, Res + "OnClickBackButton");
				Click(host, M + "OnClickBackButton");
				Click(host, R + "OnClickRuneStrengthen");
				Pick(host, M + "OnClickSelectCard", "2");
				Pick(host, M + "OnClickSelectMaterial", "3");
				Click(host, M + "OnButtonStrengthen");
				Assert.Null(host.Find(Box.TrimEnd('/')));
				Assert.Null(Item(user, "Runes", "3"));
				Click(host, Res + "OnClickBackButton");
				Click(host, M + "OnClickBackButton");
				Click(host, R + "OnClickSell");
				// A card and a rune below the elite rules are sold without a box.
				Pick(host, Sell + "OnSelectCard", "5");
				Pick(host, Sell + "OnSelectRune", "4");
				Click(host, Sell + "OnSell");
				Assert.Null(host.Find(Box.TrimEnd('/')));
				// Adding card 4, at level 5, brings the sale box.
				Pick(host, Sell + "OnSelectCard", "4");
				Click(host, Sell + "OnSell");
				Assert.StartsWith("You are selling a card or rune of 4 stars", host.Text(Box + "m_pobjText"));
				Click(host, Box + "OnClickCancel");
				// Card 4 is taken off again, and rune 5 on its own is enough to bring the box
				// back.
				Pick(host, Sell + "OnSelectCard", "4");
				Pick(host, Sell + "OnSelectRune", "5");
				Click(host, Sell + "OnSell");
				Assert.NotNull(host.Find(Box.TrimEnd('/')));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void MaterialListsLeaveOutTheTargetTheDeckAndEliteOnPickingAllAndEvolutionTakesOneCopy()
		{
			using (Game game = new Game())
			{
				// Card 2 is the target. Cards 7 to 9 are copies at level 10 for the evolution
				// check, and rune 5 is the rune target.
				Enter(game, 5000, "1:1001:0:0 2:1002:0:0 3:1001:2:120 4:1001:5:450 5:3002:0:0 6:4002:0:0 7:3001:10:4200 8:3001:10:4200 9:3001:10:4200",
					"1:1:0:0 2:1:0:0 3:1:4:960 4:3:0:0 5:2:1:200");
				Host host = game.Host;
				Click(host, R + "OnClickCardStrengthen");
				Pick(host, M + "OnClickSelectCard", "2");
				Click(host, M + "OnClickSelectMaterial");
				// The list leaves out target 2 and deck card 1.
				Assert.Equal("9 8 7 6 5 4 3", Tiles(host));
				Click(host, S + "OnlyEquip");
				Assert.Equal("Unstrengthened cards only", host.Text(S + "OnlyEquip/Label"));
				// The toggled filter keeps only the cards at level 0 without experience.
				Assert.Equal("6 5", Tiles(host));
				Click(host, S + "OnlyEquip");
				Click(host, S + "AllSelect");
				Assert.Equal("2 picked", host.Text(S + "SelectNum"));
				// Pick-all takes only cards 6 and 3. It skips the level-10 copies, card 4 at level
				// 5 and card 5, which is level 0 but still left out as elite.
				Assert.Equal("6 3", string.Join(" ", new[] { "9", "8", "7", "6", "5", "4", "3" }.Where(t => host.Find(S + "CardLoop/" + t + "/Selected") != null)));
				Click(host, S + "OnGUIClickOk");
				Click(host, M + "OnClickBackButton");
				Click(host, R + "OnClickRuneStrengthen");
				Click(host, M + "OnClickSelectCard");
				Assert.Equal("5 4 2 1", Tiles(host));
				Click(host, S + "CardLoop/5");
				Click(host, S + "OnGUIClickOk");
				Click(host, M + "OnClickSelectMaterial");
				Click(host, S + "AllSelect");
				// For rune 5 as target, pick-all takes only rune 2.
				Assert.Equal("1 picked", host.Text(S + "SelectNum"));
				Assert.NotNull(host.Find(S + "CardLoop/2/Selected"));
				Click(host, S + "OnGUIClickOk");
				Click(host, M + "OnClickBackButton");
				Click(host, R + "OnClickCardEvolution");
				Pick(host, E + "OnClickSelectCard", "7");
				Click(host, E + "OnClickSelectMaterial");
				// The evolution material list shows only other copies of target 7.
				Assert.Equal("9 8", Tiles(host));
				Click(host, S + "CardLoop/9");
				Click(host, S + "CardLoop/8");
				// A second tap replaces the first, since evolution takes a single copy, so tile 9
				// ends up unselected.
				Assert.Equal("1 picked", host.Text(S + "SelectNum"));
				Assert.Null(host.Find(S + "CardLoop/9/Selected"));
				Click(host, S + "OnGUIClickOk");
				Assert.Equal("Goblin", host.Text(E + "m_CardparentRight/CardElement_8/m_labName"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SortOrdersRunBothWaysForCardsAndRunes()
		{
			using (Game game = new Game())
			{
				Enter(game, 1000, "1:1001:0:0 2:1002:3:630 3:4002:5:450 4:2001:1:100", "1:1:2:240 2:3:0:0 3:2:1:200");
				Host host = game.Host;
				Click(host, R + "OnClickCardStrengthen");
				Click(host, M + "OnClickSelectCard");
				// Ascending level puts card 1 first and card 3, at level 5, last; the descending
				// order below is its exact reverse.
				Choose(host, S + "OnGUIClickSoft", "Level, low first");
				Assert.Equal("1 4 2 3", Tiles(host));
				Choose(host, S + "OnGUIClickSoft", "Level, high first");
				Assert.Equal("3 2 4 1", Tiles(host));
				Choose(host, S + "OnGUIClickSoft", "Cost, low first");
				Assert.Equal("3 1 4 2", Tiles(host));
				Click(host, S + "OnGUIClickOk");
				Click(host, M + "OnClickBackButton");
				Click(host, R + "OnClickRuneStrengthen");
				Click(host, M + "OnClickSelectCard");
				// The rune list starts as 3 2 1, and sorting by level, low first, keeps the same
				// order the star sort gives.
				Assert.Equal("3 2 1", Tiles(host));
				Choose(host, S + "OnGUIClickSoft", "Stars, high first");
				Assert.Equal("2 3 1", Tiles(host));
				Choose(host, S + "OnGUIClickSoft", "Level, low first");
				Assert.Equal("2 3 1", Tiles(host));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ServerRefusesTooFewCoinsADeckMaterialAnUnknownIdAndAWrongCopyAndStopsAtTheTopLevel()
		{
			using (Game game = new Game())
			{
				// The user has 100 coins. Card 2 is level 9 and card 3 is level 5, and card 1 is
				// in the deck.
				JsonObject user = Enter(game, 100, "1:1001:0:0 2:1002:9:3400 3:3002:5:1800 4:3001:10:4200 5:1002:0:0", "1:1:0:0 2:1:0:0");
				Host host = game.Host;
				Click(host, R + "OnClickCardStrengthen");
				Pick(host, M + "OnClickSelectCard", "2");
				Pick(host, M + "OnClickSelectMaterial", "5");
				Assert.Equal("670", host.Text(M + "m_uilabPrice"));
				Click(host, M + "OnButtonStrengthen");
				// With 100 coins against a price of 670, no result opens and neither the coins,
				// the level nor the material change.
				Assert.Null(host.Find(Res.TrimEnd('/')));
				Assert.Equal("100", host.Text(M + "m_uilabCoin"));
				Assert.Equal(9, (int)Item(user, "Cards", "2")["Level"]);
				Assert.NotNull(Item(user, "Cards", "5"));
				// Each Ask goes to the server directly and returns its refusal text, bypassing the
				// screens' own checks.
				Assert.Equal("You need 670 coins.", Ask(host, "streng.php?do=Card", "UserCardId2", "5", "UserCardId1", "2"));
				Assert.Equal("A card in a deck cannot be fed.", Ask(host, "streng.php?do=Card", "UserCardId2", "1", "UserCardId1", "2"));
				Assert.Equal("You have no such card.", Ask(host, "streng.php?do=CardPreview", "UserCardId2", "9", "UserCardId1", "2"));
				Assert.Equal("You have no such rune.", Ask(host, "streng.php?do=RunePreview", "UserRuneId2", "2", "UserRuneId1", "7"));
				Assert.Equal("The material must be another copy of the card.", Ask(host, "evolution.php?do=Preview", "UserCardId2", "3", "UserCardId1", "4", "Type", "1"));
				Assert.Equal("Only an evolved card is washed.", Ask(host, "evolution.php?do=Wash", "UserCardId2", "5", "UserCardId1", "2"));
				// A sale naming a deck card is refused as a whole, so card 5 in the same request
				// is kept.
				Assert.Equal("A card or rune in a deck cannot be sold.", Ask(host, "card.php?do=SaleCardRunes", "Cards", "5_1", "Runes", ""));
				Assert.NotNull(Item(user, "Cards", "5"));
				int level = -1, exp = -1;
				WWWForm form = new WWWForm();
				form.AddField("UserCardId2", "3");
				form.AddField("UserCardId1", "2");
				// The preview feeds card 3 to card 2 and reads level and experience from the
				// reply.
				HttpClient.Instance.Request("streng.php?do=CardPreview", form, delegate(Response ret) { level = int.Parse(ret.Data["CardLevel"].ToString()); exp = int.Parse(ret.Data["Exp"].ToString()); });
				host.Settle(2);
				// The level stops at 10, with experience 4200, however much the material gives.
				Assert.Equal(new[] { 10, 4200 }, new[] { level, exp });
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
