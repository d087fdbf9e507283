// Stand-in for the game's servers, the tournament part (melee.php): two editions, one paid in
// coins (type "1") and one in diamonds (type "2"). Each takes sign-ups until its Start; a player
// of the level "minLevel" pays the fee and is dealt a hand of cards from the catalogue, may redraw
// it at the prices "ResetPrices" name, and sets the group the games are fought with. At Start an
// edition with fewer than "minPlayers" entrants does not take place; else it is played in three
// days, "dayLength" seconds apart, each played when first asked after it begins: days 1 and 2 two
// rounds each, day 3 the rest. A round pairs the entrants of the winners' group (the loser goes
// to the losers' group) and those of the losers' group (the loser is out); an odd one out waits;
// the last of each group meet in the final. Each won game brings "WinBonus", the title
// "ChampionBonus". Data: data.json's "melee" (the editions, their entrants and the other players);
// a user's friends are the user's "Friends".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		JsonObject Melee { get { return Part("melee"); } }

		IEnumerable<KeyValuePair<string, JsonNode>> Editions { get { return Melee["editions"].AsObject(); } }

		JsonObject Edition(string type) { return (JsonObject)Editions.Select(e => e.Value).FirstOrDefault(e => Str(e["type"]) == type); }

		static JsonArray Entries(JsonObject edition) { return List(edition, "Entries"); }

		static JsonObject EntryOf(JsonObject edition, string uid) { return (JsonObject)Entries(edition).FirstOrDefault(e => Str(e["Uid"]) == uid); }

		/// <summary>A user, or another player of the data.</summary>
		JsonObject Who(string uid)
		{
			return PlayerOf(uid) ?? (JsonObject)Melee["players"].AsArray().First(p => Str(p["Uid"]) == uid);
		}

		/// <summary>"0" under way, "1" sign-up, "2" signed up, "3" over, "4" too few entrants, "5" not open.</summary>
		string MeleeState(JsonObject edition, JsonObject user)
		{
			if (edition["Start"] == null) return "5";
			if (Now() < (long)edition["Start"]) return EntryOf(edition, Str(user["Uid"])) == null ? "1" : "2";
			if (Entries(edition).Count < (int)Melee["minPlayers"]) return "4";
			PlayDays(edition);
			return List(edition, "Days").Count == 3 ? "3" : "0";
		}

		string[] Deal()
		{
			JsonArray cards = Data["cards"].AsArray();
			return Enumerable.Range(0, (int)Melee["hand"]).Select(i => Str(cards[m_random.Next(cards.Count)]["CardId"])).ToArray();
		}

		/// <summary>The reply to a deal: the hand, the redraws left and the next one's price (none when no redraw is left).</summary>
		static JsonObject Hand(JsonObject edition, JsonObject entry)
		{
			JsonArray prices = edition["ResetPrices"].AsArray();
			int used = (int)entry["Resets"];
			JsonObject hand = new JsonObject { ["CardAll"] = Str(entry["Hand"]), ["ResetTime"] = prices.Count - used };
			if (used < prices.Count) hand["ResetPrice"] = (int)prices[used];
			return hand;
		}

		static void Pay(JsonObject user, JsonObject edition, int amount)
		{
			string currency = Str(edition["Currency"]);
			user[currency] = (int)user[currency] + amount;
		}

		void PlayDays(JsonObject edition)
		{
			JsonArray days = List(edition, "Days");
			long due = Math.Min(3, 1 + (Now() - (long)edition["Start"]) / (int)Melee["dayLength"]);
			while (days.Count < due)
			{
				JsonArray games = new JsonArray();
				days.Add(games);
				for (int round = 1; days.Count == 3 || round <= 2; round++)
				{
					List<JsonObject> winners = Entries(edition).OfType<JsonObject>().Where(e => Str(e["Bracket"]) == "1").ToList();
					List<JsonObject> losers = Entries(edition).OfType<JsonObject>().Where(e => Str(e["Bracket"]) == "2").ToList();
					if (winners.Count + losers.Count < 2) break;
					if (winners.Count == 1 && losers.Count == 1)
					{
						if (days.Count < 3) break;
						Game(edition, games, round, winners[0], losers[0], "3");
						JsonObject champion = Entries(edition).OfType<JsonObject>().First(e => Str(e["Bracket"]) != "3");
						champion["Bonus"] = (int)champion["Bonus"] + (int)edition["ChampionBonus"];
						games[games.Count - 1]["WinBonus"] = (int)champion["Bonus"];
						if (Users[Str(champion["Uid"])] != null) Pay((JsonObject)Users[Str(champion["Uid"])], edition, (int)edition["ChampionBonus"]);
						break;
					}
					for (int i = 0; i < winners.Count; i += 2) Game(edition, games, round, winners[i], i + 1 < winners.Count ? winners[i + 1] : null, "2");
					for (int i = 0; i < losers.Count; i += 2) Game(edition, games, round, losers[i], i + 1 < losers.Count ? losers[i + 1] : null, "3");
				}
			}
		}

		/// <summary>The entry's group for a game: its set cards at the tournament's level, its player's head.</summary>
		JsonObject MeleeGroup(JsonObject entry)
		{
			JsonObject who = Who(Str(entry["Uid"]));
			JsonArray cards = new JsonArray(Str(entry["Deck"]).Split('_', StringSplitOptions.RemoveEmptyEntries)
				.Select(id => (JsonNode)new JsonArray(id, (int)Melee["cardLevel"])).ToArray());
			JsonObject group = Group(Str(who["NickName"]), (int)who["Level"], Str(who["Avatar"]), (int)Melee["hp"], cards);
			group["Uid"] = Str(entry["Uid"]);
			return group;
		}

		/// <summary>One game of a round (b null: a waits): the loser goes to the bracket named, the winner earns the bonus; each side's bracket and winnings after it are kept.</summary>
		void Game(JsonObject edition, JsonArray games, int round, JsonObject a, JsonObject b, string loserGoes)
		{
			JsonObject game = new JsonObject { ["Round"] = round };
			JsonObject winner = a, loser = null;
			game["WinGroup"] = Str(a["Bracket"]);
			if (b != null)
			{
				game["LoseGroup"] = Str(b["Bracket"]);
				Battle fought = null;
				StartBattle(null, MeleeGroup(a), MeleeGroup(b), false, x => { fought = x; return new JsonObject(); });
				game["BattleId"] = fought.Id;
				if (fought.Win != 1)
				{
					winner = b;
					loser = a;
					game["LoseGroup"] = game["WinGroup"].DeepClone();
					game["WinGroup"] = Str(b["Bracket"]);
				}
				else loser = b;
				loser["Bracket"] = loserGoes;
				winner["Bonus"] = (int)winner["Bonus"] + (int)edition["WinBonus"];
				if (Users[Str(winner["Uid"])] != null) Pay((JsonObject)Users[Str(winner["Uid"])], edition, (int)edition["WinBonus"]);
				game["Lose"] = Str(loser["Uid"]);
				game["LoseBracket"] = loserGoes;
				game["LoseBonus"] = (int)loser["Bonus"];
			}
			game["Win"] = Str(winner["Uid"]);
			game["WinBracket"] = Str(winner["Bracket"]);
			game["WinBonus"] = (int)winner["Bonus"];
			games.Add(game);
		}

		JsonObject Face(string uid)
		{
			JsonObject who = Who(uid);
			return new JsonObject { ["NickName"] = Str(who["NickName"]), ["Avatar"] = Str(who["Avatar"]), ["Sex"] = Str(who["Sex"]), ["Uid"] = uid };
		}

		/// <summary>A game as one of its players sees it: the player, the player's group and winnings after it, both sides, the video.</summary>
		JsonObject GameOf(JsonNode game, string uid)
		{
			string side = Str(game["Win"]) == uid ? "Win" : "Lose";
			JsonObject entry = Face(uid);
			entry["Group"] = Str(game[side + "Bracket"]);
			entry["Bonus"] = Str(game[side + "Bonus"]);
			JsonObject win = Face(Str(game["Win"]));
			win["Group"] = Str(game["WinGroup"]);
			JsonObject lose = new JsonObject();
			if (game["Lose"] != null)
			{
				lose = Face(Str(game["Lose"]));
				lose["Group"] = Str(game["LoseGroup"]);
			}
			entry["Record"] = new JsonObject { ["win"] = win, ["lose"] = lose };
			entry["Video"] = game["BattleId"] == null ? string.Empty : VideoUrl(Str(game["BattleId"]));
			return entry;
		}

		void RegisterTournament()
		{
			foreach (JsonObject edition in Editions.Select(e => e.Value))
				if (edition["StartIn"] != null && edition["Start"] == null) edition["Start"] = Now() + (int)edition["StartIn"];

			Route("melee.php", "GetInfo", req => WithUser(req, user =>
			{
				JsonObject info = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> e in Editions)
				{
					JsonObject edition = (JsonObject)e.Value;
					string winner = Str(edition["Winner"]?["Uid"]);
					JsonObject face = winner == null ? new JsonObject { ["NickName"] = string.Empty, ["Avatar"] = "0", ["Sex"] = "0" } : Face(winner);
					info[e.Key] = new JsonObject
					{
						["Details"] = Str(edition["Details"]), ["isApply"] = MeleeState(edition, user), ["EntryFee"] = Str(edition["EntryFee"]),
						["CountDown"] = edition["Start"] == null ? 0 : Math.Max(0, (long)edition["Start"] - Now()),
						["Winner"] = face["NickName"].DeepClone(), ["Avatar"] = face["Avatar"].DeepClone(), ["Sex"] = face["Sex"].DeepClone(),
						["Bonus"] = Str(edition["Winner"]?["Bonus"]) ?? string.Empty,
					};
				}
				return Reply.Ok(info);
			}));

			Route("melee.php", "Apply", req => WithUser(req, user =>
			{
				JsonObject edition = Edition(req.Get("type"));
				if (edition == null || MeleeState(edition, user) != "1") return Reply.Fail("sign-up is not open");
				if ((int)user["Level"] < (int)Melee["minLevel"]) return Reply.Fail("level too low");
				if ((int)user[Str(edition["Currency"])] < (int)edition["EntryFee"]) return Reply.Fail("not enough to pay the fee");
				Pay(user, edition, -(int)edition["EntryFee"]);
				JsonObject entry = new JsonObject { ["Uid"] = Str(user["Uid"]), ["Hand"] = string.Join("_", Deal()), ["Deck"] = string.Empty, ["Resets"] = 0, ["Bracket"] = "1", ["Bonus"] = 0 };
				Entries(edition).Add(entry);
				return Reply.Ok(Hand(edition, entry));
			}));

			// A new hand: the group set from the old one is emptied.
			Route("melee.php", "ResetCardGroupAll", req => WithUser(req, user =>
			{
				JsonObject edition = Edition(req.Get("type"));
				if (edition == null || MeleeState(edition, user) != "2") return Reply.Fail("not signed up, or sign-up is over");
				JsonObject entry = EntryOf(edition, Str(user["Uid"]));
				JsonNode price = Hand(edition, entry)["ResetPrice"];
				if (price == null) return Reply.Fail("no redraw left");
				if ((int)user[Str(edition["Currency"])] < (int)price) return Reply.Fail("not enough to pay the redraw");
				Pay(user, edition, -(int)price);
				entry["Hand"] = string.Join("_", Deal());
				entry["Deck"] = string.Empty;
				entry["Resets"] = (int)entry["Resets"] + 1;
				return Reply.Ok(Hand(edition, entry));
			}));

			// The group: cards of the hand (each as often as it was dealt), no more than "group".
			Route("melee.php", "SetCardGroup", req => WithUser(req, user =>
			{
				JsonObject edition = Edition(req.Get("type"));
				if (edition == null || MeleeState(edition, user) != "2") return Reply.Fail("not signed up, or sign-up is over");
				JsonObject entry = EntryOf(edition, Str(user["Uid"]));
				string[] cards = (req.Get("Cards") ?? string.Empty).Split('_', StringSplitOptions.RemoveEmptyEntries);
				List<string> hand = Str(entry["Hand"]).Split('_').ToList();
				if (cards.Length > (int)Melee["group"] || !cards.All(c => hand.Remove(c))) return Reply.Fail("not cards of the hand");
				entry["Deck"] = string.Join("_", cards);
				return Reply.Ok(new JsonObject());
			}));

			Route("melee.php", "GetCardGroup", req => WithUser(req, user =>
			{
				JsonObject edition = Edition(req.Get("type"));
				JsonObject entry = edition == null ? null : EntryOf(edition, req.Get("Uid"));
				if (entry == null) return Reply.Fail("not in this tournament");
				return Reply.Ok(new JsonObject { ["NickName"] = Str(Who(Str(entry["Uid"]))["NickName"]), ["Cards"] = Str(entry["Deck"]) });
			}));

			// The days played: the user's games ("me") and each friend's ("friend"); nothing when neither played.
			Route("melee.php", "GetRecord", req => WithUser(req, user =>
			{
				JsonObject edition = Edition(req.Get("type"));
				JsonObject record = new JsonObject();
				if (edition == null || MeleeState(edition, user) != "0" && MeleeState(edition, user) != "3") return Reply.Ok(record);
				string me = Str(user["Uid"]);
				List<string> friends = List(user, "Friends").Select(f => Str(f)).ToList();
				bool any = false;
				int n = 0;
				foreach (JsonNode games in List(edition, "Days"))
				{
					JsonObject day = new JsonObject();
					Func<string, JsonArray> of = uid => new JsonArray(games.AsArray().Where(g => Str(g["Win"]) == uid || Str(g["Lose"]) == uid).Select(g => (JsonNode)GameOf(g, uid)).ToArray());
					if (of(me).Count > 0) day["me"] = of(me);
					JsonArray friend = new JsonArray(friends.Select(of).Where(g => g.Count > 0).ToArray());
					if (friend.Count > 0) day["friend"] = friend;
					any |= day.Count > 0;
					record[(++n).ToString()] = day;
				}
				return Reply.Ok(any ? record : new JsonObject());
			}));
		}
	}
}
