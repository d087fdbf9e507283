/*
 * Drives the card-deck screens with the Host's clicks and frame steps, then checks labels, tiles
 * and the saved user record. Each test builds a Game, and most seed the lobby's user through
 * Enter. Deck edits are read back through Deck on the same JSON object the lobby returned, after
 * the Settle that follows a save. Screens are reached in order: the lobby button opens the deck
 * screen, OnGUIShowGroupSet opens editing, and the back buttons return the same way. A test that
 * ends with Engine.Errors expects no engine error to have been logged over the whole run.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class CardGroupTests
	{
		/// <summary>
		/// Path prefixes for the deck screen and its editing screen; every lookup joins a child
		/// path onto one of them.
		/// </summary>
		const string Main = "UIRoot/CardGroup/Main/";
		const string Set = "UIRoot/CardGroup/GroupSet/";

		/// <summary>The lobby with the player's level, leadership, cards (id:catalogue id[:evolved]), runes (id:rune id) and default deck.</summary>
		static JsonObject Enter(Game game, int level, int leaderShip, string cards, string runes, string deckCards, string deckRunes)
		{
			// Entries are separated by spaces. "3:4002" makes user card 3 from catalogue 4002, and
			// any third part, as in "1:1001:evolved", sets Evolution to 1. Each card or rune entry
			// needs an id and a catalogue id, or c[1] throws. An empty list string is not an empty
			// list, because Split gives one empty entry. Only the first group's deck is replaced,
			// so the seeded user must already have that group.
			return game.EnterLobby(user =>
			{
				user["Level"] = level;
				user["LeaderShip"] = leaderShip;
				user["Cards"] = new JsonArray(cards.Split(' ').Select(c => c.Split(':')).Select(c => (JsonNode)new JsonObject
				{
					["UserCardId"] = c[0], ["CardId"] = c[1], ["Level"] = 0, ["Exp"] = 0, ["Evolution"] = c.Length > 2 ? 1 : 0, ["SkillNew"] = "", ["WashTime"] = 0,
				}).ToArray());
				user["Runes"] = new JsonArray(runes.Split(' ').Select(r => r.Split(':')).Select(r => (JsonNode)new JsonObject
				{
					["UserRuneId"] = r[0], ["RuneId"] = r[1], ["Level"] = 0, ["Exp"] = 0,
				}).ToArray());
				user["Groups"][0]["UserCardIds"] = new JsonArray(deckCards.Split(' ').Select(id => (JsonNode)id).ToArray());
				user["Groups"][0]["UserRuneIds"] = new JsonArray(deckRunes.Split(' ').Select(id => (JsonNode)id).ToArray());
			});
		}

		/// <summary>The lobby's deck button, then the deck's editing.</summary>
		static void OpenGroupSet(Host host)
		{
			host.Click("UIRoot/MainInterface/ButtonCardGroup");
			// Settle lets the deck screen load before its editing button is clicked; the single
			// frame afterwards lets the editing screen build its tiles.
			host.Settle(5);
			host.Click(Main + "OnGUIShowGroupSet");
			host.Frames(1);
		}

		static string Deck(JsonObject user, string list)
		{
			// Reads the first group's list from the user object that the save writes into, joined
			// by spaces as in "1 2".
			return string.Join(" ", user["Groups"][0][list].AsArray().Select(id => (string)id));
		}

		static bool Selected(Host host, string tile)
		{
			// A tile counts as in the deck when its m_uisprIsSelect child exists; Find returning
			// null means it is out.
			return host.Find(Set + "CardLoop/" + tile + "/m_uisprIsSelect") != null;
		}

		[Fact]
		public void DeckScreenShowsTheDeckTheOpenSlotsAndThePlayerAndASlotLeadsToEditing()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				Assert.True(host.Click("UIRoot/MainInterface/ButtonCardGroup"));
				host.Settle(5);
				// In the default lobby, Card1 and Card2 hold the deck and Card3 is open. Card4 is
				// the next locked slot and names the level that opens it, while Card5 is locked
				// and shows no level.
				Assert.Equal("Footman", host.Text(Main + "UICardMain/Card1/Card/Name"));
				Assert.Equal("AT:250", host.Text(Main + "UICardMain/Card2/Card/Attack"));
				Assert.Null(host.Find(Main + "UICardMain/Card3/Lock/Padlock"));
				Assert.Equal("Lv.5", host.Text(Main + "UICardMain/Card4/Lock/NextLevel"));
				Assert.NotNull(host.Find(Main + "UICardMain/Card5/Lock/Padlock"));
				Assert.Null(host.Find(Main + "UICardMain/Card5/Lock/NextLevel"));
				Assert.Equal("Alice", host.Text(Main + "UICardUserInfo/m_uilabHeroName"));
				Assert.Equal("20", host.Text(Main + "UICardUserInfo/m_uilabCost"));
				Assert.Equal("400", host.Text(Main + "UICardUserInfo/m_uilabAck"));
				Assert.Equal("12", host.Text(Main + "UICardUserInfo/m_uilabEnergy"));
				// Tapping a deck card opens its details. The up button there moves to editing with
				// that card's tile, CardLoop/2, in the loop.
				host.Click(Main + "UICardMain/Card2");
				Assert.Equal("Elf Archer", host.Text("UIRoot/TiptopCardDetails/Card/m_labelName"));
				host.Click("UIRoot/TiptopCardDetails/OnGUIClickBtnUp");
				host.Frames(1);
				Assert.Equal("Elf Archer", host.Find(Set + "CardLoop/2").GetComponent<UICardElement>().m_labName.text);
				// Backing out of editing and then out of the deck screen removes the whole
				// CardGroup layer.
				host.Click(Set + "OnGUIBack");
				host.Click(Main + "OnGUIBack");
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/CardGroup"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CardsPutInOverTheLeadershipShowRedAndAreRefusedThenTakenOutAndSaved()
		{
			using (Game game = new Game())
			{
				// Costs traced from the labels: the deck of cards 1 and 2 costs 12. Card 4 adds 9
				// to make 21, and taking card 1 out leaves 16, so card 1 costs 5. Since 21 is over
				// the leadership of 20, the label turns red, the save is refused with a box, and
				// the stored deck stays "1 2".
				JsonObject user = Enter(game, 5, 20, "1:1001 2:2001 3:4002 4:1002", "1:1", "1 2", "1");
				Host host = game.Host;
				OpenGroupSet(host);
				Assert.Equal("12", host.Text(Set + "UICardPlaceMain/m_uilabNowCost"));
				host.Click(Set + "CardLoop/4");
				Assert.True(Selected(host, "4"));
				Assert.Equal("21", host.Text(Set + "UICardPlaceMain/m_uilabNowCost"));
				Assert.Equal(Color.red, host.Find(Set + "UICardPlaceMain/m_uilabNowCost").GetComponent<UILabel>().color);
				host.Click(Set + "OnGUISave");
				host.Settle(2);
				Assert.Equal("The deck costs 21, more than your leadership of 20.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Assert.Equal("1 2", Deck(user, "UserCardIds"));
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				// A deck card is taken out from its place slot through the details' up button,
				// which also clears its selection mark in the loop.
				host.Click(Set + "UICardPlaceMain/Card1");
				host.Click("UIRoot/TiptopCardDetails/OnGUIClickBtnUp");
				host.Frames(1);
				Assert.False(Selected(host, "1"));
				Assert.Equal("16", host.Text(Set + "UICardPlaceMain/m_uilabNowCost"));
				Assert.Equal(Color.white, host.Find(Set + "UICardPlaceMain/m_uilabNowCost").GetComponent<UILabel>().color);
				host.Click(Set + "OnGUISave");
				host.Settle(3);
				// At 16 the save goes through as "2 4", so the lobby shows card 4 in the second
				// slot and the energy label shows the new cost.
				Assert.Equal("2 4", Deck(user, "UserCardIds"));
				Assert.Equal("Paladin", host.Text(Main + "UICardMain/Card2/Card/Name"));
				Assert.Equal("16", host.Text(Main + "UICardUserInfo/m_uilabEnergy"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ASecondRuneOfAKindIsRefusedWithItsBoxAndTheRunesAreSaved()
		{
			using (Game game = new Game())
			{
				// Runes 1 and 2 both have rune id 1, rune 3 has rune id 2, and the deck already
				// holds rune 1.
				JsonObject user = Enter(game, 1, 20, "1:1001", "1:1 2:1 3:2", "1", "1");
				Host host = game.Host;
				OpenGroupSet(host);
				host.Click(Set + "OnGUIShowRunes");
				host.Frames(1);
				Assert.True(Selected(host, "1"));
				// Rune 2 would be a second copy of rune id 1, so it is refused with a box and left
				// unselected.
				host.Click(Set + "CardLoop/2");
				Assert.Equal("A rune of this kind is already in the deck.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Assert.False(Selected(host, "2"));
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				host.Click(Set + "CardLoop/3");
				Assert.True(Selected(host, "3"));
				// Rune 3 fills the second rune slot, whose icon is rune_2, matching its rune id 2.
				Assert.Equal("rune_2", host.Find(Set + "UIRunePlaceMain/Rune2/Icon").GetComponent<UITexture>().mainTexture.name);
				host.Click(Set + "OnGUISave");
				host.Settle(3);
				Assert.Equal("1 3", Deck(user, "UserRuneIds"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ATappedTileComesToTheCentreAndShowsItsDetails()
		{
			using (Game game = new Game())
			{
				Enter(game, 1, 20, "1:1001 2:2001", "1:1 2:3", "1", "1");
				Host host = game.Host;
				OpenGroupSet(host);
				// The loop starts centred on the deck's first tile. Tapping tile 2 moves
				// SelectCardObj to it, and the details button then shows the centred tile's card.
				Assert.Equal("1", UnityEngine.Object.FindObjectOfType<CardLoop>().SelectCardObj.name);
				host.Click(Set + "CardLoop/2");
				Assert.Equal("2", UnityEngine.Object.FindObjectOfType<CardLoop>().SelectCardObj.name);
				host.Click(Set + "OnGUIClickDefDetails");
				Assert.Equal("Elf Archer", host.Text("UIRoot/TiptopCardDetails/Card/m_labelName"));
				// Tapping the details layer itself closes it. The loop then switches to runes,
				// where the same details button shows a rune panel instead.
				host.Click("UIRoot/TiptopCardDetails");
				host.Frames(1);
				host.Click(Set + "OnGUIShowRunes");
				host.Frames(1);
				host.Click(Set + "CardLoop/2");
				host.Click(Set + "OnGUIClickDefDetails");
				Assert.Equal("Tide", host.Text("UIRoot/TiptopCardDetails/Rune/m_labName"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CollectionRevealsOwnedCardsByRaceWithTheirDetails()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				// The game menu's layer is created directly so that its collection button can be
				// clicked.
				UISystem.Instance.CreateLayer("GameMenu/GameMenu");
				host.Click("UIRoot/GameMenu/OnClickMenuCards");
				host.Settle(3);
				const string grid = "UIRoot/Menu_Cards/Panel/Grid/";
				// The grid holds 8 tiles, the same count the Head mask returns in the race-mask
				// test.
				Assert.Equal(8, host.Find(grid.TrimEnd('/')).transform.childCount);
				Assert.Equal("img_photoCard_4002", host.Find(grid + "4_1_0000004002/Picture").GetComponent<UITexture>().mainTexture.name);
				// An owned card's tile has a Picture. An unowned one has none and shows only its
				// race icon, and tapping it opens no details.
				Assert.Null(host.Find(grid + "4_4_0000004001/Picture"));
				Assert.Equal("icon_diyu.jpg", host.Find(grid + "4_4_0000004001/Race").GetComponent<UISprite>().spriteName);
				host.Click(grid + "4_4_0000004001");
				Assert.Null(host.Find("UIRoot/TiptopCardDetails"));
				host.Click(grid + "1_1_0000001001");
				Assert.Equal("Footman", host.Text("UIRoot/TiptopCardDetails/Card/m_labelName"));
				host.Click("UIRoot/TiptopCardDetails");
				// OnClickHell takes the 4002 tile out of the grid while the 1001 tile remains.
				host.Click("UIRoot/Menu_Cards/OnClickHell");
				host.Frames(1);
				Assert.Null(host.Find(grid + "4_1_0000004002"));
				Assert.NotNull(host.Find(grid + "1_1_0000001001"));
				host.Click("UIRoot/Menu_Cards/OnBackButton");
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/Menu_Cards"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SlotsOpenByLevelAndALevelThatOpensOneMarksItOnce()
		{
			// CardSlotThatLevel maps a level to its open deck slots: 0 gives 0, 1 to 4 give 3, 5
			// gives 4, 49 gives 9, and 50 or more give 10. NextCardSlotLevel names the level that
			// opens the next slot: 5 from levels 1 and 4, 10 from level 5, and 0 at level 50,
			// where all slots are open.
			Assert.Equal(new[] { 0, 3, 3, 4, 9, 10, 10 }, new[] { 0, 1, 4, 5, 49, 50, 80 }.Select(UserInfo.CardSlotThatLevel));
			Assert.Equal(new[] { 5, 5, 10, 0 }, new[] { 1, 4, 5, 50 }.Select(UserInfo.NextCardSlotLevel));
			using (Game game = new Game())
			{
				Enter(game, 5, 20, "1:1001", "1:1", "1", "1");
				Host host = game.Host;
				host.Click("UIRoot/MainInterface/ButtonCardGroup");
				host.Settle(5);
				// At level 5 the fourth slot has just opened, so it carries the unlock effect and
				// no padlock. The fifth slot shows Lv.10 on both screens.
				Assert.NotNull(host.Find(Main + "UICardMain/Card4/fx_ui_unclock"));
				Assert.Null(host.Find(Main + "UICardMain/Card4/Lock/Padlock"));
				Assert.Equal("Lv.10", host.Text(Main + "UICardMain/Card5/Lock/NextLevel"));
				host.Click(Main + "OnGUIShowGroupSet");
				Assert.Equal("Lv.10", host.Text(Set + "UICardPlaceMain/Card5/Lock/NextLevel"));
				host.Click(Set + "OnGUIBack");
				host.Click(Main + "OnGUIBack");
				host.Frames(1);
				// Reopening the deck screen shows no unlock effect, so a newly opened slot is
				// marked just the first time it is shown.
				host.Click("UIRoot/MainInterface/ButtonCardGroup");
				host.Settle(5);
				Assert.Null(host.Find(Main + "UICardMain/Card4/fx_ui_unclock"));
			}
		}

		[Fact]
		public void AnEvolvedCardCostsItsEvolvedCostAndADeckAtTheLeadershipIsSaved()
		{
			using (Game game = new Game())
			{
				// Card 1 is evolved and the deck costs 6, one more than the 5 that catalogue 1001
				// costs unevolved in the leadership test. Card 2 adds 5 to reach 11, equal to the
				// leadership, so the label stays white and the deck saves with no box.
				JsonObject user = Enter(game, 1, 11, "1:1001:evolved 2:4002", "1:1", "1", "1");
				Host host = game.Host;
				OpenGroupSet(host);
				Assert.Equal("6", host.Text(Set + "UICardPlaceMain/m_uilabNowCost"));
				host.Click(Set + "CardLoop/2");
				Assert.Equal("11", host.Text(Set + "UICardPlaceMain/m_uilabNowCost"));
				Assert.Equal(Color.white, host.Find(Set + "UICardPlaceMain/m_uilabNowCost").GetComponent<UILabel>().color);
				host.Click(Set + "OnGUISave");
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/Alpha_MsgBox"));
				Assert.Equal("1 2", Deck(user, "UserCardIds"));
				Assert.Equal("11", host.Text(Main + "UICardUserInfo/m_uilabEnergy"));
			}
		}

		[Fact]
		public void AFreedRuneKindTakesItsOtherCopyAndATileGoesOutAndIn()
		{
			using (Game game = new Game())
			{
				// Runes 1 and 2 share rune id 1, and only rune 1 is in the deck.
				JsonObject user = Enter(game, 1, 20, "1:1001", "1:1 2:1", "1", "1");
				Host host = game.Host;
				OpenGroupSet(host);
				host.Click(Set + "OnGUIShowRunes");
				host.Frames(1);
				// Taking rune 1 out from its place slot frees its kind, so rune 2 then goes in
				// with no refusal box.
				host.Click(Set + "UIRunePlaceMain/Rune1");
				host.Click("UIRoot/TiptopCardDetails/OnGUIClickBtnUp");
				host.Frames(1);
				Assert.False(Selected(host, "1"));
				host.Click(Set + "CardLoop/2");
				Assert.True(Selected(host, "2"));
				Assert.Null(host.Find("UIRoot/Alpha_MsgBox"));
				// Two more taps take rune 2 out and put it back, so the saved runes are just "2".
				host.Click(Set + "CardLoop/2");
				host.Click(Set + "CardLoop/2");
				host.Click(Set + "OnGUISave");
				host.Settle(3);
				Assert.Equal("2", Deck(user, "UserRuneIds"));
			}
		}

		[Fact]
		public void RaceMasksPickTheirCardsAndARaceButtonShowsThemAgain()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				// Masks combine with |. Forest and Hell together return 2001, 2002, 4001 and 4002,
				// and Head alone returns 8 cards.
				Assert.Equal(new[] { "2001", "2002", "4001", "4002" }, CardDataBase.Instance.GetCards(CardMask.Forest | CardMask.Hell).Select(c => c.CardId));
				Assert.Equal(8, CardDataBase.Instance.GetCards(CardMask.Head).Length);
				Host host = game.Host;
				UISystem.Instance.CreateLayer("Menu_Cards/Menu_Cards");
				host.Settle(3);
				// Each race button toggles its race off. After Kingdom and Savage, four tiles stay
				// active and Kingdom's sprite is greyed to 0.5. A second tap on Kingdom brings the
				// 1002 tile back while the 3001 tile stays hidden.
				host.Click("UIRoot/Menu_Cards/OnClickKingdom");
				host.Click("UIRoot/Menu_Cards/OnClickSavage");
				host.Frames(1);
				Assert.Equal(4, host.Find("UIRoot/Menu_Cards/Panel/Grid").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
				Assert.Equal(new Color(0.5f, 0.5f, 0.5f), host.Find("UIRoot/Menu_Cards/OnClickKingdom").GetComponent<UISprite>().color);
				host.Click("UIRoot/Menu_Cards/OnClickKingdom");
				Assert.NotNull(host.Find("UIRoot/Menu_Cards/Panel/Grid/1_3_0000001002"));
				Assert.Null(host.Find("UIRoot/Menu_Cards/Panel/Grid/3_3_0000003001"));
			}
		}

		[Fact]
		public void CardsAndRunesSortHighestFirstAndGetTimeIsTheServersOrder()
		{
			using (Game game = new Game())
			{
				// OrderByCost puts card 2 first, then card 3 (catalogue 1002, which costs 9 in the
				// leadership test), ahead of cards 1 and 4, which cost 5 each. OrderByGetTime
				// returns the cards in the order the server listed them.
				Enter(game, 1, 20, "1:1001 2:2002 3:1002 4:4002", "1:1 2:4 3:2", "1 2 3", "1 3");
				UserCards cards = UserData.Instance.Cards;
				cards.SetCardsSortType(CardSortType.OrderByCost);
				Assert.Equal(new[] { "2", "3", "1", "4" }, cards.GetUserCardIDs());
				cards.SetCardsSortType(CardSortType.OrderByGetTime);
				Assert.Equal(new[] { "1", "2", "3", "4" }, cards.GetUserCardIDs());
				Assert.Equal(5, cards.MaxStar);
				// Sorting the deck by Hp puts card 2 first among deck cards 1, 2 and 3, and
				// sorting runes by star gives 2, 3, 1.
				UserData.Instance.CardGroup.SetCardsSortType(CardSortType.OrderByHp);
				Assert.Equal("2", UserData.Instance.CardGroup.GetUserCardIDs()[0]);
				UserData.Instance.Runes.SetRunesSortType(RuneSortType.OrderByStar);
				Assert.Equal(new[] { "2", "3", "1" }, UserData.Instance.Runes.GetUserRuneIDs());
			}
		}
	}
}
