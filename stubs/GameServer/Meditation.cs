// Stand-in for the game's servers, the meditation part: meditating with a character for one piece,
// settling the pieces (relics sold for coins, rune fragments kept) and exchanging fragments for a
// rune. The characters, prices and exchange costs are data.json's "meditation"; what a player holds
// is the user's "Muse" (NpcList, AwardList) and "Fragments" (by rune star), seeded from "newUser".
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		/// <summary>The screen holds ten piece slots.</summary>
		const int MusePieceSlots = 10;

		void RegisterMeditation()
		{
			Route("meditation.php", "Info", req => WithUser(req, user => Reply.Ok(MuseState(user))));
			// The character must be met already, a slot free and its price at hand; the piece is drawn by
			// weight, and the next character may come.
			Route("meditation.php", "Npc", req => WithUser(req, user =>
			{
				JsonObject muse = Muse(user);
				JsonArray npcs = (JsonArray)Part("meditation")["npcs"];
				int id;
				if (!int.TryParse(req.Get("NpcId"), out id) || id < 1 || id > npcs.Count || !((JsonArray)muse["NpcList"]).Any(n => EventRewards.Value(n) == id))
					return Reply.Fail("this character is not met yet");
				if (((JsonArray)muse["AwardList"]).Count >= MusePieceSlots) return Reply.Fail("settle the pieces first");
				JsonNode npc = npcs[id - 1];
				int price = EventRewards.Value(npc["Coins"]);
				if (EventRewards.Value(user["Coins"]) < price) return Reply.Fail("not enough coins");
				EventRewards.Add(user, "Coins", -price);
				JsonArray pieces = (JsonArray)npc["Pieces"];
				int roll = Random.Shared.Next(pieces.Sum(p => EventRewards.Value(p["Weight"])));
				JsonNode drawn = pieces.First(p => (roll -= EventRewards.Value(p["Weight"])) < 0);
				JsonObject piece = new JsonObject { ["Type"] = Str(drawn["Type"]), ["Value"] = Str(drawn["Value"]) };
				((JsonArray)muse["AwardList"]).Add(piece);
				if (id < npcs.Count && Random.Shared.NextDouble() < double.Parse(npc["Next"].ToString(), CultureInfo.InvariantCulture) && !((JsonArray)muse["NpcList"]).Any(n => EventRewards.Value(n) == id + 1))
					((JsonArray)muse["NpcList"]).Add(id + 1);
				JsonObject state = MuseState(user);
				state["AwardItem"] = piece.DeepClone();
				return Reply.Ok(state);
			}));
			// Relics (Type 3) are sold at the price of their grade; fragments (Type 2) go to the pile of their star.
			Route("meditation.php", "Deal", req => WithUser(req, user =>
			{
				JsonArray pieces = (JsonArray)Muse(user)["AwardList"];
				if (pieces.Count == 0) return Reply.Fail("no pieces to settle");
				JsonObject prices = (JsonObject)Part("meditation")["sellCoins"];
				JsonObject fragments = Fragments(user);
				JsonArray sells = new JsonArray(), rewards = new JsonArray();
				foreach (var g in pieces.GroupBy(p => Str(p["Type"]) + "_" + Str(p["Value"])))
				{
					JsonNode p = g.First();
					string type = Str(p["Type"]), value = Str(p["Value"]);
					JsonObject entry = new JsonObject { ["Type"] = int.Parse(type), ["Value"] = int.Parse(value), ["Num"] = g.Count() };
					if (type == "3")
					{
						EventRewards.Add(user, "Coins", EventRewards.Value(prices[value]) * g.Count());
						sells.Add(entry);
					}
					else
					{
						EventRewards.Add(fragments, value, g.Count());
						rewards.Add(entry);
					}
				}
				pieces.Clear();
				return Reply.Ok(new JsonObject { ["Coins"] = EventRewards.Value(user["Coins"]), ["Sells"] = sells, ["Rewards"] = rewards });
			}));

			Route("meditation.php", "ExchangeList", req => WithUser(req, user =>
			{
				JsonObject fragments = Fragments(user);
				return Reply.Ok(new JsonObject { ["Fragment_3"] = EventRewards.Value(fragments["3"]), ["Fragment_4"] = EventRewards.Value(fragments["4"]), ["Fragment_5"] = EventRewards.Value(fragments["5"]) });
			}));
			// A rune costs fragments of its own star, as many as "exchange" names for that star.
			Route("meditation.php", "Exchange", req => WithUser(req, user =>
			{
				JsonNode rune = ((JsonArray)Data["runes"]).FirstOrDefault(r => Str(r["RuneId"]) == req.Get("RuneId"));
				if (rune == null) return Reply.Fail("no such rune");
				string star = Str(rune["Star"]);
				JsonNode cost = Part("meditation")["exchange"][star];
				if (cost == null) return Reply.Fail("this rune is not exchanged");
				JsonObject fragments = Fragments(user);
				if (EventRewards.Value(fragments[star]) < EventRewards.Value(cost)) return Reply.Fail("not enough fragments");
				EventRewards.Add(fragments, star, -EventRewards.Value(cost));
				EventRewards.Rune(user, Str(rune["RuneId"]));
				return Reply.Ok(new JsonObject());
			}));
		}

		static JsonObject Muse(JsonObject user)
		{
			JsonObject muse = (JsonObject)(user["Muse"] ?? (user["Muse"] = new JsonObject()));
			if (muse["NpcList"] == null) muse["NpcList"] = new JsonArray(1);
			if (muse["AwardList"] == null) muse["AwardList"] = new JsonArray();
			return muse;
		}

		static JsonObject Fragments(JsonObject user)
		{
			return (JsonObject)(user["Fragments"] ?? (user["Fragments"] = new JsonObject()));
		}

		static JsonObject MuseState(JsonObject user)
		{
			JsonObject muse = Muse(user);
			return new JsonObject { ["Coins"] = EventRewards.Value(user["Coins"]), ["NpcList"] = muse["NpcList"].DeepClone(), ["AwardList"] = muse["AwardList"].DeepClone() };
		}
	}
}
