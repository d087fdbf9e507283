/*
 * Drives the tournament screens through the arena button's layer and checks what they show against
 * the server's "melee" data. Edition reads and edits that data in place, and PlayedWithWeakRivals
 * seeds a coin edition whose games the user wins. Sign-up, redraws and the card group go through
 * message boxes and a box of dealt cards, which TapThroughCards closes. The two Ask helpers check
 * server refusals directly. Each test runs in its own Game and ends by asserting Engine.Errors is
 * empty.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class TournamentTests
	{
		const string Main = "UIRoot/TournamentMainInterface/";
		/// <summary>
		/// Coin and Cash are the sign-up buttons of the two editions; their sprite changes with the
		/// user's state.
		/// </summary>
		const string Coin = Main + "Coin/OnClickCheckInCoin";
		const string Cash = Main + "Cash/OnClickCheckInCash";
		const string Info = "UIRoot/TournamentInfoInterface/";
		const string Box = "UIRoot/Alpha_MsgBox/m_pobjText";

		/// <summary>
		/// Unix seconds, matching the numeric Start values the editions carry.
		/// </summary>
		static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		/// <summary>
		/// Returns the server's live edition object, so changes made through it change the server's
		/// next answers.
		/// </summary>
		static JsonObject Edition(Host host, string key) { return (JsonObject)host.Server.Data["melee"]["editions"][key]; }

		/// <summary>Enters the lobby and opens the tournament as the arena's button does (the lobby and the arena hub are other issues').</summary>
		static JsonObject Open(Game game, System.Action<JsonObject> seed = null)
		{
			// The seed may be null; a test that does not seed leaves the lobby user as Game
			// provides it.
			JsonObject user = game.EnterLobby(seed);
			UISystem.Instance.CreateLayer("Arena/Tournament/TournamentMainInterface");
			game.Host.Settle(3);
			return user;
		}

		static string Sprite(Host host, string path) { return host.Find(path).GetComponent<UISprite>().spriteName; }

		/// <summary>Taps through the dealt cards, one a tap, until the box closes.</summary>
		static void TapThroughCards(Host host)
		{
			// At most 20 taps, each followed by 15 frames, so the loop ends even if the box stays
			// open.
			for (int i = 0; i < 20 && host.Find("UIRoot/TiptopCardDetails") != null; i++)
			{
				host.Click("UIRoot/TiptopCardDetails");
				host.Frames(15);
			}
			host.Settle(2);
		}

		static void SignUpCoin(Host host)
		{
			// Sign-up first asks for agreement, and the dealt cards then appear one at a time in
			// the details box.
			host.Click(Coin);
			host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
			host.Settle(3);
			TapThroughCards(host);
		}

		static string[] Names(Host host, string grid)
		{
			// Only active rows are read, taking each row's m_labelName text in list order.
			return host.Find(grid).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.Find("m_labelName").GetComponent<UILabel>().text).ToArray();
		}

		static string CardName(Host host, string id)
		{
			// Resolves a catalogue id through the server's card list; First throws for an id it
			// lacks.
			return (string)host.Server.Data["cards"].AsArray().First(c => (string)c["CardId"] == id)["CardName"];
		}

		/// <summary>The coin edition with the user, Dave with one Imp and two players who set no cards, started days ago (the user wins each game).</summary>
		static void PlayedWithWeakRivals(JsonObject user, Host host, int days)
		{
			JsonObject coins = Edition(host, "coins");
			// Only the user has a hand. Dave (9101) has one card, and 9102 and 9103 set no cards.
			coins["Entries"] = new JsonArray(
				new JsonObject { ["Uid"] = (string)user["Uid"], ["Hand"] = "2002_2002_3002", ["Deck"] = "2002_2002_3002", ["Resets"] = 0, ["Bracket"] = "1", ["Bonus"] = 0 },
				new JsonObject { ["Uid"] = "9101", ["Deck"] = "4002", ["Bracket"] = "1", ["Bonus"] = 0 },
				new JsonObject { ["Uid"] = "9102", ["Deck"] = "", ["Bracket"] = "1", ["Bonus"] = 0 },
				new JsonObject { ["Uid"] = "9103", ["Deck"] = "", ["Bracket"] = "1", ["Bonus"] = 0 });
			// With days 3 the start lies two days and a minute back, so it is day 3. With days 1
			// it lies only a minute back.
			coins["Start"] = Now() - (days - 1) * 86400L - 60;
		}

		[Fact]
		public void OverviewShowsBothEditions()
		{
			using (Game game = new Game())
			{
				Open(game);
				Host host = game.Host;
				Assert.Equal("500", host.Text(Main + "Coin/Fee"));
				Assert.Equal("Erin", host.Text(Main + "Coin/Winner/Name"));
				Assert.Equal("5000", host.Text(Main + "Coin/Winner/Bonus"));
				// The pattern allows exactly one hour or one second less, in case the countdown
				// has already ticked.
				Assert.Matches("^(01:00:00|59:[0-9]{2})$", host.Text(Main + "Coin/Winner/CountDown"));
				Assert.Equal("rect_mashangbaoming", Sprite(host, Coin));
				Assert.Equal("100", host.Text(Main + "Cash/Fee"));
				// The diamond edition has no winner, so its name is empty and no head is shown.
				Assert.Equal("", host.Text(Main + "Cash/Winner/Name"));
				Assert.Null(host.Find(Main + "Cash/Winner/Head"));
				Assert.Matches("^(02:00:00|01:59:[0-9]{2})$", host.Text(Main + "Cash/Winner/CountDown"));
				// The countdown goes down a second at a time.
				string before = host.Text(Main + "Coin/Winner/CountDown");
				// Thirty-one frames are enough for the displayed countdown to change.
				host.Frames(31);
				Assert.NotEqual(before, host.Text(Main + "Coin/Winner/CountDown"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SignUpTakesTheFeeAndDealsAHand()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, u => u["Level"] = 15);
				Host host = game.Host;
				host.Click(Coin);
				Assert.Equal("Pay the fee in coins and sign up for the coin tournament?", host.Text("UIRoot/Agree_Cancel_MsgBox/m_pobjText"));
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				host.Settle(3);
				JsonObject entry = (JsonObject)Edition(host, "coins")["Entries"].AsArray().Last();
				string[] hand = ((string)entry["Hand"]).Split('_');
				Assert.Equal((string)user["Uid"], (string)entry["Uid"]);
				// The hand has eight cards, joined by underscores in the entry.
				Assert.Equal(8, hand.Length);
				// The coin fee of 500 is taken from the user.
				Assert.Equal(500, (int)user["Coins"]);
				// The details box opens on the first card of the hand.
				Assert.Equal(CardName(host, hand[0]), host.Text("UIRoot/TiptopCardDetails/Card/m_labelName"));
				TapThroughCards(host);
				Assert.Equal(hand.Select(id => CardName(host, id)), Names(host, "UIRoot/ChangeCardsInterface/List/Grid"));
				Assert.Equal("500", host.Text("UIRoot/ChangeCardsInterface/m_labelCoins"));
				// After signing up, the button's sprite changes.
				Assert.Equal("rect_chakancansaikazu", Sprite(host, Coin));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RedrawTheHandThenSetTheCards()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, u => u["Level"] = 15);
				Host host = game.Host;
				SignUpCoin(host);
				JsonObject entry = (JsonObject)Edition(host, "coins")["Entries"].AsArray().Last();
				// Each redraw deals a new hand through the details box again.
				for (int i = 0; i < 2; i++)
				{
					host.Click("UIRoot/ChangeCardsInterface/OnClickChangeCards");
					host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
					host.Settle(3);
					TapThroughCards(host);
				}
				string[] hand = ((string)entry["Hand"]).Split('_');
				Assert.Equal(hand.Select(id => CardName(host, id)), Names(host, "UIRoot/ChangeCardsInterface/List/Grid"));
				// The first redraw is free, the second costs 100 coins.
				Assert.Equal(400, (int)user["Coins"]);
				Assert.Equal("400", host.Text("UIRoot/ChangeCardsInterface/m_labelCoins"));

				host.Click("UIRoot/ChangeCardsInterface/OnGUIRetrun");
				host.Frames(2);
				Assert.Null(host.Find("UIRoot/ChangeCardsInterface"));
				const string set = "UIRoot/SetCardInterface/";
				// Rows 0, 3 and 5 are chosen, and tapping row 3 again takes it out.
				foreach (string row in new[] { "000", "003", "005" }) host.Click(set + "List/Grid/" + row + "/OnClickCard");
				host.Click(set + "List/Grid/003/OnClickCard");
				Assert.NotNull(host.Find(set + "List/Grid/005/Chosen"));
				Assert.Null(host.Find(set + "List/Grid/003/Chosen"));
				// The remaining choice moves up, so slot 2 shows the sixth card of the hand.
				Assert.Equal(CardName(host, hand[5]), host.Text(set + "Group/Card2/Card/Name"));
				// The card taken out leaves its slot: the face is hidden, the empty frame shows.
				Assert.Null(host.Find(set + "Group/Card3/Card"));
				Assert.NotNull(host.Find(set + "Group/Card3/Lock"));
				host.Click(set + "OnClickSave");
				host.Settle(3);
				// The saved deck keeps hand order: hand[0], then hand[5].
				Assert.Equal(hand[0] + "_" + hand[5], (string)entry["Deck"]);
				Assert.Null(host.Find("UIRoot/SetCardInterface"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ViewMyEntryCards()
		{
			using (Game game = new Game())
			{
				Open(game, u =>
				{
					u["Level"] = 15;
					JsonObject coins = (JsonObject)game.Host.Server.Data["melee"]["editions"]["coins"];
					// The seed adds an entry for the user with a set deck of two cards.
					coins["Entries"].AsArray().Add(new JsonObject { ["Uid"] = (string)u["Uid"], ["Hand"] = "4001_1001_2002", ["Deck"] = "4001_2002", ["Resets"] = 0, ["Bracket"] = "1", ["Bonus"] = 0 });
				});
				Host host = game.Host;
				Assert.Equal("rect_chakancansaikazu", Sprite(host, Coin));
				host.Click(Coin);
				host.Settle(3);
				const string cards = "UIRoot/TournamentCardGroupInterface/Group/";
				Assert.Equal("Vampire", host.Text(cards + "Card1/Card/Name"));
				Assert.Equal("Lv.10", host.Text(cards + "Card1/Card/Level"));
				Assert.Equal("Unicorn", host.Text(cards + "Card2/Card/Name"));
				Assert.NotNull(host.Find(cards + "Card3/Lock"));
				// The user's own group shows no player name, unlike an opponent's group.
				Assert.Null(host.Find("UIRoot/TournamentCardGroupInterface/m_labelName"));
				// The shared logic state records that cards are being viewed.
				Assert.Equal(Definition.CardFightStatus.ViewCards, Singleton<TournamentLogicData>.Instance.status);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ProgressRecordsAnOpponentsDeckAndAReplay()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, u => PlayedWithWeakRivals(u, game.Host, 3));
				Host host = game.Host;
				Assert.Equal("bisaiyijieshu", Sprite(host, Main + "Coin/Status"));
				host.Click(Coin);
				host.Settle(3);
				// Day 3, the final: the user beat the last of the losers' group.
				const string row = Info + "List/Grid/000/";
				// The user is Alice and sits on the winners' side of the final.
				Assert.Equal("Alice", host.Text(row + "Left/Name"));
				Assert.Equal("shengzhezu_2", Sprite(host, row + "Left/Group"));
				Assert.Equal("baizhezu_2", Sprite(host, row + "Right/Group"));
				Assert.Null(host.Find(Info + "List/Grid/001"));
				// Three wins and the title.
				Assert.Equal(1000 + 3 * 300 + 5000, (int)user["Coins"]);

				string opponent = host.Text(row + "Right/Name");
				host.Click(row + "Right/OnClickDetail_Right");
				host.Settle(3);
				// The group screen shows the opponent's name.
				Assert.Equal(opponent, host.Text("UIRoot/TournamentCardGroupInterface/m_labelName"));
				host.Click("UIRoot/TournamentCardGroupInterface/OnBackButton");
				host.Frames(2);

				host.Click(row + "OnClickPlay");
				host.Settle(3);
				Assert.Equal("Alice", host.Text("UIRoot/BattleGround/Attacker/m_pobjName"));
				Assert.Equal(opponent, host.Text("UIRoot/BattleGround/Defender/m_pobjName"));
				// Closes the battle layer so the day buttons can be tapped again.
				UISystem.Instance.Backward(host.Find("UIRoot/BattleGround"));
				host.Frames(2);

				// Day 2: the user waited while the losers' group played; day 1: two games, no replay.
				host.Click(Info + "OnClickDay2");
				host.Frames(2);
				// Day 2 has an empty right side and nothing to replay.
				Assert.NotNull(host.Find(row + "RightNone"));
				Assert.Null(host.Find(row + "OnClickPlay"));
				host.Click(Info + "OnClickDay1");
				host.Frames(2);
				// Day 1 has a second row, for the user's two games.
				Assert.NotNull(host.Find(Info + "List/Grid/001/Right/Name"));
				Assert.Null(host.Find(Info + "Status"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void FriendsGamesAndTheirRounds()
		{
			using (Game game = new Game())
			{
				Open(game, u => PlayedWithWeakRivals(u, game.Host, 1));
				Host host = game.Host;
				Assert.Equal("bisaireliejinxingzhong", Sprite(host, Main + "Coin/Status"));
				host.Click(Coin);
				host.Settle(3);
				// On day 1 only the first day's button exists.
				Assert.NotNull(host.Find(Info + "OnClickDay1"));
				Assert.Null(host.Find(Info + "OnClickDay2"));
				host.Click(Info + "OnClickGames");
				host.Frames(2);
				// Of the friends (Dave and Grace) only Dave played: he lost to the user, then won in the losers' group.
				const string friends = "UIRoot/FriendGamesInterface/List/Grid/";
				Assert.Equal("Dave", host.Text(friends + "000/m_labelName"));
				Assert.Equal("Losers' group", host.Text(friends + "000/m_strLabelStatus"));
				Assert.Equal("300", host.Text(friends + "000/m_labelBonus"));
				Assert.Null(host.Find(friends + "001"));
				host.Click(friends + "000/OnClickDetail");
				host.Frames(2);
				const string rounds = "UIRoot/FriendDetailGamesInterface/List/Grid/";
				Assert.Equal("Alice", host.Text(rounds + "000/Left/Name"));
				Assert.Equal("Dave", host.Text(rounds + "000/Right/Name"));
				// The two rounds get different background sprites.
				Assert.Equal("background3", Sprite(host, rounds + "000/m_uiSpriteBackground"));
				Assert.Equal("Dave", host.Text(rounds + "001/Left/Name"));
				Assert.Equal("background2", Sprite(host, rounds + "001/m_uiSpriteBackground"));
				host.Click("UIRoot/FriendDetailGamesInterface/OnBackButton");
				host.Frames(2);
				Assert.Null(host.Find("UIRoot/FriendDetailGamesInterface"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ReadTheRules()
		{
			using (Game game = new Game())
			{
				Open(game);
				Host host = game.Host;
				host.Click(Main + "Cash/OnClickDetailCash");
				host.Settle(2);
				const string rules = Main + "EventDetailInterface(Clone)/";
				Assert.StartsWith("  Sign up before the countdown ends: the fee is 100 diamonds", host.Text(rules + "m_labelContent"));
				// The rules text is made of lines starting with two spaces and joined by CRLF.
				Assert.Contains("\r\n  Each redraw", host.Text(rules + "m_labelContent"));
				host.Click(rules + "OnClickSure");
				host.Frames(2);
				Assert.Null(host.Find(Main + "EventDetailInterface(Clone)"));
				Assert.Empty(Engine.Errors);
			}
		}

		/// <summary>The server's answer to a request the client makes, as its screens would get it.</summary>
		static bool Ask(Host host, string op, params string[] fields)
		{
			WWWForm form = new WWWForm();
			for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
			// Stays false when no reply arrives, so a request that is lost counts as refused.
			bool ok = false;
			HttpClient.Instance.Request(op, form, r => ok = r.Success);
			host.Settle(2);
			return ok;
		}

		[Fact]
		public void EachEditionsStateDecidesWhatItsButtonDoes()
		{
			using (Game game = new Game())
			{
				Open(game);
				Host host = game.Host;
				JsonObject coins = Edition(host, "coins");
				// The edition's start (null: none set) and entrants (none of them the user's friends); the status sprite, and the message the button brings.
				var cases = new[]
				{
					new { Start = (long?)null, Entrants = "9102 9103 9105", Status = "bisaiweikaiqi", Text = "You have no games in this tournament." },
					new { Start = (long?)(Now() - 60), Entrants = "9102 9103", Status = "bisaiweikaiqi", Text = "Too few players signed up: this tournament did not take place." },
					new { Start = (long?)(Now() - 60), Entrants = "9001 9102 9103 9105", Status = "bisaireliejinxingzhong", Text = "You have no games in this tournament." },
				};
				foreach (var c in cases)
				{
					// Start is removed before each case, so the first case runs with no start set.
					coins.Remove("Start");
					if (c.Start != null) coins["Start"] = c.Start.Value;
					coins["Entries"] = new JsonArray(c.Entrants.Split(' ').Select(uid => (JsonNode)new JsonObject { ["Uid"] = uid, ["Deck"] = "1001", ["Bracket"] = "1", ["Bonus"] = 0 }).ToArray());
					// The main screen is closed and reopened so it reads the edited edition.
					UISystem.Instance.Backward(host.Find("UIRoot/TournamentMainInterface"));
					UISystem.Instance.CreateLayer("Arena/Tournament/TournamentMainInterface");
					host.Settle(3);
					Assert.Equal(c.Status, Sprite(host, Main + "Coin/Status"));
					// In all three cases the button looks the same and only brings a message.
					Assert.Equal("rect_liaojiesaikuang", Sprite(host, Coin));
					host.Click(Coin);
					host.Settle(3);
					Assert.Equal(c.Text, host.Text(Box));
					// None of the three cases opens the info screen.
					Assert.Null(host.Find("UIRoot/TournamentInfoInterface"));
					host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
					host.Frames(1);
				}
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SignUpNeedsLevel15AndTheFee()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, u => u["Level"] = 14);
				Host host = game.Host;
				host.Click(Coin);
				// Below level 15 a plain message shows and no agree box opens.
				Assert.Equal("The tournament is open from level 15.", host.Text(Box));
				Assert.Null(host.Find("UIRoot/Agree_Cancel_MsgBox"));
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				// The server refuses the application on its own, and the five seeded entries stay
				// as they were.
				Assert.False(Ask(host, "melee.php?do=Apply", "type", "1"));
				Assert.Equal(5, Edition(host, "coins")["Entries"].AsArray().Count);

				// At level 15 the 50 diamonds do not pay the 100 of the diamond edition.
				user["Level"] = 15;
				// The client's user info is refreshed so the screens see the new level.
				UserData.Instance.RequestUserInfo();
				host.Settle(2);
				host.Click(Cash);
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				host.Settle(3);
				// Fifty diamonds do not cover the fee of 100, so no cards are dealt, the entries
				// stay at 2 and the diamonds are kept.
				Assert.Null(host.Find("UIRoot/TiptopCardDetails"));
				Assert.Equal(2, Edition(host, "cash")["Entries"].AsArray().Count);
				Assert.Equal(50, (int)user["Cash"]);
				Assert.Equal("rect_mashangbaoming", Sprite(host, Cash));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RedrawsRunOutAndTheGroupComesFromTheHand()
		{
			using (Game game = new Game())
			{
				JsonObject user = Open(game, u => { u["Level"] = 15; u["Cash"] = 105; });
				Host host = game.Host;
				SignUpCoin(host);
				// The coin edition's three redraws cost 0, 100 and 200 coins.
				for (int i = 0; i < 3; i++)
				{
					host.Click("UIRoot/ChangeCardsInterface/OnClickChangeCards");
					host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
					host.Settle(3);
					TapThroughCards(host);
				}
				// 1000 minus the 500 fee and the redraws 0, 100 and 200 gives 200.
				Assert.Equal(1000 - 500 - 0 - 100 - 200, (int)user["Coins"]);
				host.Click("UIRoot/ChangeCardsInterface/OnClickChangeCards");
				Assert.Equal("No redraws left.", host.Text(Box));
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");

				// Five cards at most; none that was not dealt.
				host.Click("UIRoot/ChangeCardsInterface/OnGUIRetrun");
				host.Frames(2);
				// Six taps choose at most five cards, so row 5 stays unchosen.
				for (int i = 0; i < 6; i++) host.Click("UIRoot/SetCardInterface/List/Grid/00" + i + "/OnClickCard");
				Assert.Null(host.Find("UIRoot/SetCardInterface/List/Grid/005/Chosen"));
				host.Click("UIRoot/SetCardInterface/OnClickSave");
				host.Settle(3);
				JsonObject entry = (JsonObject)Edition(host, "coins")["Entries"].AsArray().Last();
				// The saved deck is the first five cards of the hand, in order.
				Assert.Equal(string.Join("_", ((string)entry["Hand"]).Split('_').Take(5)), (string)entry["Deck"]);
				// Picks a catalogue id that does not occur in the hand string, which the server
				// then refuses as a deck card.
				string missing = new[] { "1001", "1002", "2001", "2002", "3001", "3002", "4001", "4002" }.First(id => !((string)entry["Hand"]).Contains(id));
				Assert.False(Ask(host, "melee.php?do=SetCardGroup", "type", "1", "Cards", missing));

				// The diamond edition's redraw costs 10, and 5 diamonds are left after its fee.
				host.Click(Cash);
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				host.Settle(3);
				TapThroughCards(host);
				host.Click("UIRoot/ChangeCardsInterface/OnClickChangeCards");
				// The diamond edition's first redraw is not free and asks for 10 diamonds.
				Assert.Equal("Redraw the whole hand for 10 diamonds? Redraws left: 2", host.Text("UIRoot/Agree_Cancel_MsgBox/m_pobjText"));
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				// 105 minus the fee of 100 leaves 5, which is not enough for the redraw, so the
				// diamonds stay at 5.
				Assert.Equal("You do not have enough diamonds.", host.Text("UIRoot/Cancel_Buy_MsgBox/m_pobjText"));
				Assert.Equal(5, (int)user["Cash"]);
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
