// Stand-in for the game's servers, the strengthening room: card and rune strengthening and their
// previews (streng.php), a card's evolution and the wash of its evolution skill (evolution.php),
// and the sale of cards and runes (card.php?do=SaleCardRunes). A material gives its base and
// gathered experience, raised by the legion's bonus; the coins follow the price the client shows,
// with data.json's "strengthen" factors. An unknown id, a material or sold card or rune in a deck,
// and too few coins are refused.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		JsonObject Strengthen { get { return Part("strengthen"); } }

		static int Int(JsonNode n) { return n == null ? 0 : int.Parse(Str(n)); }

		static int[] Ints(JsonNode n) { return n.AsArray().Select(Int).ToArray(); }

		static JsonObject Own(JsonObject user, string list, string key, string id)
		{
			return List(user, list).OfType<JsonObject>().FirstOrDefault(e => Str(e[key]) == id);
		}

		/// <summary>Whether one of the player's decks holds the card (UserCardIds) or rune (UserRuneIds).</summary>
		static bool InDeck(JsonObject user, string key, string id)
		{
			return List(user, "Groups").Any(g => g[key] != null && g[key].AsArray().Any(x => Str(x) == id));
		}

		JsonObject Catalogue(string list, string key, string id)
		{
			return Data[list].AsArray().OfType<JsonObject>().First(e => Str(e[key]) == id);
		}

		/// <summary>The highest level up to the cap whose experience the total reaches.</summary>
		static int LevelOf(int[] expArray, int exp, int cap)
		{
			int level = 0;
			while (level < cap && exp >= expArray[level + 1]) level++;
			return level;
		}

		static int Bonus(JsonObject user) { return user["Legion"] == null ? 0 : Int(user["Legion"]["StrengExpAdd"]); }

		void RegisterStrengthen()
		{
			Route("streng.php", "CardPreview", req => WithUser(req, user => StrengthenCard(req, user, false)));
			Route("streng.php", "Card", req => WithUser(req, user => StrengthenCard(req, user, true)));
			Route("streng.php", "RunePreview", req => WithUser(req, user => StrengthenRune(req, user, false)));
			Route("streng.php", "Rune", req => WithUser(req, user => StrengthenRune(req, user, true)));
			Route("evolution.php", "getcolor", req => WithUser(req, user => Reply.Ok(new JsonObject { ["Color"] = Int(Strengthen["evolutionStar"]) })));
			Route("evolution.php", "Preview", req => WithUser(req, user => Evolve(req, user, req.Get("Type") == "2", false)));
			Route("evolution.php", null, req => WithUser(req, user => Evolve(req, user, false, true)));
			Route("evolution.php", "Wash", req => WithUser(req, user => Evolve(req, user, true, true)));
			Route("card.php", "SaleCardRunes", req => WithUser(req, user => Sell(req, user)));
		}

		/// <summary>UserCardId1 the target, UserCardId2 the materials joined by '_'.</summary>
		Reply StrengthenCard(Request req, JsonObject user, bool apply)
		{
			string targetId = req.Get("UserCardId1");
			string[] ids = Ids(req.Get("UserCardId2"));
			JsonObject target = Own(user, "Cards", "UserCardId", targetId);
			JsonObject[] materials = ids.Select(id => Own(user, "Cards", "UserCardId", id)).ToArray();
			if (target == null || materials.Contains(null)) return Reply.Fail("You have no such card.");
			if (ids.Length == 0 || ids.Contains(targetId) || ids.Distinct().Count() != ids.Length) return Reply.Fail("Pick other cards to feed it.");
			if (ids.Any(id => InDeck(user, "UserCardIds", id))) return Reply.Fail("A card in a deck cannot be fed.");
			JsonObject info = Catalogue("cards", "CardId", Str(target["CardId"]));
			int cap = Int(Strengthen[Str(target["Evolution"]) == "1" ? "cardMaxLevel2" : "cardMaxLevel"]);
			if (Int(target["Level"]) >= cap) return Reply.Fail("The card is at its top level.");
			int[] baseChg = Ints(Strengthen["cardBaseChg"]), baseExp = Ints(Strengthen["cardBaseExp"]);
			int gained = 0, price = 0;
			foreach (JsonObject material in materials)
			{
				JsonObject m = Catalogue("cards", "CardId", Str(material["CardId"]));
				int exp = (int)((Int(m["BaseExp"]) + Int(material["Exp"])) * (1f + ((float)Bonus(user) / 100f)));
				gained += exp;
				price += exp * baseExp[Int(m["Star"]) - 1];
			}
			int coins = price * baseChg[Int(info["Star"]) - 1] / 10 * 10;
			int[] expArray = Ints(info["ExpArray"]);
			int total = Math.Min(Int(target["Exp"]) + gained, expArray[cap]);
			int level = LevelOf(expArray, total, cap);
			return Apply(user, apply, coins, "Cards", "UserCardId", ids, target, level, total, "CardLevel");
		}

		/// <summary>UserRuneId1 the target, UserRuneId2 the materials joined by '_'.</summary>
		Reply StrengthenRune(Request req, JsonObject user, bool apply)
		{
			string targetId = req.Get("UserRuneId1");
			string[] ids = Ids(req.Get("UserRuneId2"));
			JsonObject target = Own(user, "Runes", "UserRuneId", targetId);
			JsonObject[] materials = ids.Select(id => Own(user, "Runes", "UserRuneId", id)).ToArray();
			if (target == null || materials.Contains(null)) return Reply.Fail("You have no such rune.");
			if (ids.Length == 0 || ids.Contains(targetId) || ids.Distinct().Count() != ids.Length) return Reply.Fail("Pick other runes to feed it.");
			if (ids.Any(id => InDeck(user, "UserRuneIds", id))) return Reply.Fail("A rune in a deck cannot be fed.");
			JsonObject info = Catalogue("runes", "RuneId", Str(target["RuneId"]));
			int cap = Int(Strengthen["runeMaxLevel"]) - 1;
			if (Int(target["Level"]) >= cap) return Reply.Fail("The rune is at its top level.");
			int gained = 0;
			foreach (JsonObject material in materials)
			{
				JsonObject m = Catalogue("runes", "RuneId", Str(material["RuneId"]));
				gained += (int)((Int(material["Exp"]) + Int(m["BaseExp"])) * (1 + Bonus(user) * 0.01f));
			}
			int coins = gained * Ints(Strengthen["runeBaseChg"])[Int(info["Star"]) - 1] / 10 * 10;
			int[] expArray = Ints(info["ExpArray"]);
			int total = Math.Min(Int(target["Exp"]) + gained, expArray[cap]);
			int level = LevelOf(expArray, total, cap);
			return Apply(user, apply, coins, "Runes", "UserRuneId", ids, target, level, total, "RuneLevel");
		}

		/// <summary>A preview names the level and experience; a strengthening also takes the coins and the materials.</summary>
		static Reply Apply(JsonObject user, bool apply, int coins, string list, string key, string[] ids, JsonObject target, int level, int exp, string levelName)
		{
			JsonObject result = new JsonObject { ["Exp"] = exp, [levelName] = level };
			if (!apply) return Reply.Ok(result);
			if (Int(user["Coins"]) < coins) return Reply.Fail("You need " + coins + " coins.");
			user["Coins"] = Int(user["Coins"]) - coins;
			target["Level"] = level;
			target["Exp"] = exp;
			List(user, list).OfType<JsonObject>().Where(e => ids.Contains(Str(e[key]))).ToList().ForEach(e => List(user, list).Remove(e));
			result["Coins"] = coins;
			return Reply.Ok(result);
		}

		/// <summary>
		/// UserCardId1 the target, UserCardId2 a copy of it. An evolution takes an unevolved card at its
		/// top level and a copy at that level; a wash takes an evolved card. The new skill is the
		/// catalogue's next one (by the wash count) that the card has not: a preview names the skill
		/// the evolution or wash would give.
		/// </summary>
		Reply Evolve(Request req, JsonObject user, bool wash, bool apply)
		{
			JsonObject target = Own(user, "Cards", "UserCardId", req.Get("UserCardId1"));
			JsonObject material = Own(user, "Cards", "UserCardId", req.Get("UserCardId2"));
			if (target == null || material == null) return Reply.Fail("You have no such card.");
			if (target == material || Str(target["CardId"]) != Str(material["CardId"])) return Reply.Fail("The material must be another copy of the card.");
			if (InDeck(user, "UserCardIds", Str(material["UserCardId"]))) return Reply.Fail("A card in a deck cannot be fed.");
			JsonObject info = Catalogue("cards", "CardId", Str(target["CardId"]));
			int star = Int(info["Star"]);
			if (star > Int(Strengthen["evolutionStar"])) return Reply.Fail("Cards of " + star + " stars do not evolve.");
			bool evolved = Str(target["Evolution"]) == "1";
			int top = Int(Strengthen["cardMaxLevel"]);
			if (wash ? !evolved : evolved || Int(target["Level"]) < top || Int(material["Level"]) < top || Str(material["Evolution"]) == "1")
				return Reply.Fail(wash ? "Only an evolved card is washed." : "Two unevolved copies at level " + top + " evolve.");
			int coins = Ints(Strengthen[wash ? "washCoins" : "evolutionCoins"])[star - 1];
			string[] own = new[] { info["Skill"], info["LockSkill1"], info["LockSkill2"], target["SkillNew"] }.SelectMany(s => (Str(s) ?? string.Empty).Split('_')).ToArray();
			string[] skills = Data["skills"].AsArray().Select(s => Str(s["SkillId"])).Where(id => !own.Contains(id)).ToArray();
			string skill = skills[Int(target["WashTime"]) % skills.Length];
			JsonObject result = new JsonObject { ["SkillNew"] = skill, ["Coins"] = coins.ToString(), ["SkillLevel"] = star.ToString() };
			if (!apply) return Reply.Ok(result);
			if (Int(user["Coins"]) < coins) return Reply.Fail("You need " + coins + " coins.");
			user["Coins"] = Int(user["Coins"]) - coins;
			if (evolved) target["WashTime"] = Int(target["WashTime"]) + 1;
			target["Evolution"] = 1;
			target["SkillNew"] = skill;
			List(user, "Cards").Remove(material);
			result["Coins"] = coins;
			return Reply.Ok(result);
		}

		/// <summary>Cards and Runes: the user card and rune ids joined by '_'; each gives its catalogue price.</summary>
		Reply Sell(Request req, JsonObject user)
		{
			string[] cards = Ids(req.Get("Cards")), runes = Ids(req.Get("Runes"));
			JsonObject[] soldCards = cards.Distinct().Select(id => Own(user, "Cards", "UserCardId", id)).ToArray();
			JsonObject[] soldRunes = runes.Distinct().Select(id => Own(user, "Runes", "UserRuneId", id)).ToArray();
			if (soldCards.Length + soldRunes.Length == 0) return Reply.Fail("Nothing to sell.");
			if (soldCards.Contains(null) || soldRunes.Contains(null)) return Reply.Fail("You have no such card or rune.");
			if (cards.Any(id => InDeck(user, "UserCardIds", id)) || runes.Any(id => InDeck(user, "UserRuneIds", id))) return Reply.Fail("A card or rune in a deck cannot be sold.");
			int coins = soldCards.Sum(c => Int(Catalogue("cards", "CardId", Str(c["CardId"]))["Price"])) + soldRunes.Sum(r => Int(Catalogue("runes", "RuneId", Str(r["RuneId"]))["Price"]));
			foreach (JsonObject c in soldCards) List(user, "Cards").Remove(c);
			foreach (JsonObject r in soldRunes) List(user, "Runes").Remove(r);
			user["Coins"] = Int(user["Coins"]) + coins;
			return Reply.Ok(new JsonObject { ["Coins"] = coins });
		}
	}
}
