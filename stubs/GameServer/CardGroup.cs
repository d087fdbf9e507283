// Stand-in for the game's servers, the deck part: the card ids of the card collection and the
// saving of an edited deck. A deck is refused when it holds a card or rune the player lacks, or
// when its cards cost more than the player's leadership (an evolved card costs its EvoCost).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		void RegisterCardGroup()
		{
			// The collection reveals the catalogue cards the player holds a copy of.
			Route("card.php", "GetUserCardIds", req => WithUser(req, user =>
				Reply.Ok(new JsonObject { ["CardIds"] = new JsonArray(List(user, "Cards").Select(c => Str(c["CardId"])).Distinct().Select(id => (JsonNode)id).ToArray()) })));

			// GroupId, and the user card and rune ids joined by '_'.
			Route("card.php", "SetCardGroup", req => WithUser(req, user =>
			{
				JsonNode group = List(user, "Groups").FirstOrDefault(g => Str(g["GroupId"]) == req.Get("GroupId"));
				if (group == null) return Reply.Fail("no such deck");
				string[] cards = Ids(req.Get("Cards"));
				string[] runes = Ids(req.Get("Runes"));
				JsonNode[] owned = cards.Select(id => List(user, "Cards").FirstOrDefault(c => Str(c["UserCardId"]) == id)).ToArray();
				if (owned.Contains(null) || runes.Any(id => !List(user, "Runes").Any(r => Str(r["UserRuneId"]) == id)))
					return Reply.Fail("You do not own a card or rune of this deck.");
				int cost = owned.Sum(card =>
				{
					JsonNode info = ((JsonArray)Data["cards"]).First(c => Str(c["CardId"]) == Str(card["CardId"]));
					return (int)(Str(card["Evolution"]) == "1" ? info["EvoCost"] : info["Cost"]);
				});
				if (cost > (int)user["LeaderShip"]) return Reply.Fail("The deck costs " + cost + ", more than your leadership of " + (int)user["LeaderShip"] + ".");
				group["UserCardIds"] = new JsonArray(cards.Select(id => (JsonNode)id).ToArray());
				group["UserRuneIds"] = new JsonArray(runes.Select(id => (JsonNode)id).ToArray());
				return Reply.Ok(new JsonObject());
			}));
		}

		static string[] Ids(string joined)
		{
			return (joined ?? string.Empty).Split('_', StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
