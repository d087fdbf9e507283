// Stand-in for the game's servers, the legion territory war part (legionattack.php): the
// territories with their status, owner and sign-ups, the sign-up with its fee, and the battle
// room a member joins or anyone watches (a new name in it is told through the legion's chat
// channel). Its state is data.json's "legionWar": the legions (name, emblem, coins, the
// strengthening bonus of their members), the territories (Id = a map's ID; Status "1" sign-up,
// "2" battle set, "3" battle on, "4" taken, "5" sign-up soon, "6" not open), the lowest fee. The
// player's legion and rank ("Duty": "1" leader, "2" officer, else member) are the user's "Legion".
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		JsonObject War { get { return Part("legionWar"); } }

		JsonArray Territories { get { return (JsonArray)War["territories"]; } }

		JsonObject Territory(string id) { return (JsonObject)Territories.FirstOrDefault(t => Str(t["Id"]) == id); }

		static string LegionOf(JsonObject user) { return user["Legion"] == null ? "0" : Str(user["Legion"]["LegionId"]); }

		static JsonArray Names(JsonObject territory, string key) { return (JsonArray)(territory[key] ?? (territory[key] = new JsonArray())); }

		/// <summary>A legion as the map shows it; id "0" is no legion.</summary>
		JsonObject Legion(string id, JsonNode coins = null)
		{
			JsonNode legion = War["legions"][id ?? "0"];
			return new JsonObject
			{
				["LegionId"] = legion == null ? "0" : id,
				["Name"] = legion == null ? string.Empty : Str(legion["Name"]),
				["Emblem"] = legion == null ? "0" : Str(legion["Emblem"]),
				["EmblemLevel"] = legion == null ? "0" : Str(legion["EmblemLevel"]),
				["Coins"] = coins == null ? 0 : (int)coins,
			};
		}

		/// <summary>The territory the legion signed up for, or null.</summary>
		JsonObject SignedUp(string legionId)
		{
			return (JsonObject)Territories.FirstOrDefault(t => Names((JsonObject)t, "SignUps").Any(s => Str(s["LegionId"]) == legionId));
		}

		JsonObject Side(JsonObject territory, string side, string members)
		{
			JsonObject legion = Legion(Str(territory[side]?["LegionId"]), territory[side]?["Coins"]);
			legion["Members"] = Names(territory, members).DeepClone();
			return legion;
		}

		void RegisterLegionWar()
		{
			Route("legionattack.php", "info", req => WithUser(req, user =>
			{
				string mine = LegionOf(user);
				JsonObject signedUp = mine == "0" ? null : SignedUp(mine);
				return Reply.Ok(new JsonObject
				{
					["info"] = new JsonArray(Territories.Select(t =>
					{
						JsonObject owner = Legion(Str(t["LegionId"]));
						return (JsonNode)new JsonObject
						{
							["Id"] = Str(t["Id"]), ["Status"] = Str(t["Status"]), ["Time"] = Str(t["Time"]),
							["LegionId"] = owner["LegionId"].DeepClone(), ["LegionName"] = owner["Name"].DeepClone(),
							["Emblem"] = owner["Emblem"].DeepClone(), ["EmblemLevel"] = owner["EmblemLevel"].DeepClone(),
							["AttackLegion"] = Legion(Str(t["Attack"]?["LegionId"]), t["Attack"]?["Coins"]),
							["DefendLegion"] = Legion(Str(t["Defend"]?["LegionId"]), t["Defend"]?["Coins"]),
						};
					}).ToArray()),
					["uinfo"] = new JsonObject
					{
						["LegionId"] = mine,
						["IsBaoming"] = signedUp != null,
						["MapId"] = signedUp == null ? "0" : Str(signedUp["Id"]),
						["Duty"] = user["Legion"] == null ? "0" : Str(user["Legion"]["Duty"]) ?? "0",
					},
					// The battles to come: those signed up for and those set.
					["next"] = new JsonArray(Territories.Where(t => Str(t["Status"]) == "1" || Str(t["Status"]) == "2")
						.Select(t => (JsonNode)new JsonObject { ["Id"] = Str(t["Id"]), ["Time"] = Str(t["Time"]) }).ToArray()),
				});
			}));

			Route("legionattack.php", "bmlist", req => WithUser(req, user =>
			{
				JsonObject territory = Territory(req.Get("Id"));
				if (territory == null || Str(territory["Status"]) != "1") return Reply.Fail("This territory takes no sign-ups now.");
				return Reply.Ok(new JsonArray(Names(territory, "SignUps").Select(s => (JsonNode)new JsonObject
				{
					["LegionName"] = Legion(Str(s["LegionId"]))["Name"].DeepClone(),
				}).ToArray()));
			}));

			// A leader or officer signs the legion up; the fee comes from the legion's coins.
			Route("legionattack.php", "baoming", req => WithUser(req, user =>
			{
				JsonObject territory = Territory(req.Get("Id"));
				string mine = LegionOf(user);
				JsonNode legion = War["legions"][mine];
				int fee;
				if (mine == "0" || legion == null) return Reply.Fail("You are in no legion.");
				if (territory == null || Str(territory["Status"]) != "1") return Reply.Fail("This territory takes no sign-ups now.");
				string duty = Str(user["Legion"]["Duty"]);
				if (duty != "1" && duty != "2") return Reply.Fail("Only the legion's leader or officers can sign up.");
				if (Territories.Any(t => Str(t["LegionId"]) == mine)) return Reply.Fail("Your legion already holds a territory.");
				if (SignedUp(mine) != null) return Reply.Fail("Your legion has already signed up.");
				if (!int.TryParse(req.Get("Coins"), out fee) || fee < (int)War["minFee"]) return Reply.Fail("The fee must be at least " + War["minFee"] + " coins.");
				if (fee > (int)legion["Coins"]) return Reply.Fail("Your legion has not that many coins.");
				legion["Coins"] = (int)legion["Coins"] - fee;
				Names(territory, "SignUps").Add(new JsonObject { ["LegionId"] = mine, ["Coins"] = fee });
				return Reply.Ok(new JsonObject { ["Coins"] = fee });
			}));

			// Type "1" joins the side of the player's legion, "2" watches; the room is the answer.
			Route("legionattack.php", "enter", req => WithUser(req, user =>
			{
				JsonObject territory = Territory(req.Get("Id"));
				if (territory == null || Str(territory["Status"]) != "3") return Reply.Fail("No battle is fought here now.");
				string nick = Str(user["NickName"]), list = "Watchers";
				if (req.Get("Type") == "1")
				{
					string mine = LegionOf(user);
					list = mine == Str(territory["Attack"]?["LegionId"]) ? "Attackers" : mine == Str(territory["Defend"]?["LegionId"]) ? "Defenders" : null;
					if (mine == "0" || list == null) return Reply.Fail("Your legion does not fight this battle.");
				}
				// A new name in the room is told to the player's legion, whose members' rooms ask again.
				if (!Names(territory, list).Any(n => Str(n) == nick))
				{
					Names(territory, list).Add(nick);
					LegionBattleMessage(LegionOf(user), Str(territory["Id"]), Str(user["Uid"]));
				}
				return Reply.Ok(new JsonObject
				{
					["Id"] = Str(territory["Id"]), ["Time"] = Str(territory["Time"]),
					["AttackLegion"] = Side(territory, "Attack", "Attackers"),
					["DefendLegion"] = Side(territory, "Defend", "Defenders"),
					["Watchers"] = Names(territory, "Watchers").Count,
				});
			}));
		}
	}
}
