// Stand-in for the game's servers, the activity part: the event pictures, the sign-in rewards, the
// welfare tiers, the salary, the achievements and the point-exchange event of the devote maze.
// What the game offers is data.json's "signinAwards", "welfare", "achievements" and "devoteMaze";
// what a player holds of them are fields of the user ("SalaryInfos", "PayTotal", "Welfare",
// "Devote"), seeded from "newUser".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	/// <summary>What the activities hand out: currency, cards and runes added to the user.</summary>
	static class EventRewards
	{
		static int Int(JsonNode n) { return n == null ? 0 : int.Parse(n.ToString()); }

		public static void Add(JsonObject user, string key, int amount) { user[key] = Int(user[key]) + amount; }

		static JsonArray List(JsonObject user, string key) { return (JsonArray)(user[key] ?? (user[key] = new JsonArray())); }

		static string NextId(JsonArray list, string key) { return (list.Select(e => Int(e[key])).DefaultIfEmpty(0).Max() + 1).ToString(); }

		public static void Card(JsonObject user, string cardId)
		{
			JsonArray cards = List(user, "Cards");
			cards.Add(new JsonObject { ["UserCardId"] = NextId(cards, "UserCardId"), ["CardId"] = cardId, ["Level"] = 0, ["Exp"] = 0, ["Evolution"] = 0, ["SkillNew"] = "", ["WashTime"] = 0 });
		}

		public static void Rune(JsonObject user, string runeId)
		{
			JsonArray runes = List(user, "Runes");
			runes.Add(new JsonObject { ["UserRuneId"] = NextId(runes, "UserRuneId"), ["RuneId"] = runeId, ["Level"] = 0, ["Exp"] = 0 });
		}

		public static int Value(JsonNode n) { return Int(n); }
	}

	public sealed partial class Server
	{
		/// <summary>A picture the server hands out as the engine's blank art: its bytes only begin a PNG.</summary>
		static Reply Picture() { return Reply.Bytes(new byte[] { 0x89, 0x50, 0x4E, 0x47 }); }

		void RegisterActivity()
		{
			// The event pictures the activity list names, and the event's head icon.
			foreach (JsonNode a in (JsonArray)Part("lobby")["activities"])
				if (a["Pic"] != null) Route("public/images/activity/" + Str(a["Pic"]), null, req => Picture());
			Route(new Uri(Str(Part("devoteMaze")["headIcon"])).AbsolutePath.TrimStart('/'), null, req => Picture());

			Route("activity.php", "SigninAwardinfo", req => WithUser(req, user => Reply.Ok(Data["signinAwards"].DeepClone())));

			Route("shop.php", "GetWelfare", req => WithUser(req, user => Reply.Ok(new JsonObject
			{
				["PayWelfare"] = new JsonArray(Tiers("pay").Select(t => (JsonNode)WelfareTier(user, "1", t)).ToArray()),
				["LevelWelfare"] = new JsonArray(Tiers("level").Select(t => (JsonNode)WelfareTier(user, "2", t)).ToArray()),
			})));
			// A tier is claimed once, when the player has paid (type 1) or reached the level (type 2) it names.
			Route("shop.php", "RecieveAward", req => WithUser(req, user =>
			{
				string type = req.Get("type"), id = req.Get("id");
				JsonNode tier = Tiers(type == "1" ? "pay" : type == "2" ? "level" : null).FirstOrDefault(t => Str(t["Id"]) == id);
				if (tier == null) return Reply.Fail("no such reward");
				if (Claimed(user, type, id)) return Reply.Fail("reward already claimed");
				if (!Reached(user, type, tier)) return Reply.Fail("reward not reached yet");
				((JsonArray)(user["Welfare"] ?? (user["Welfare"] = new JsonArray()))).Add(type + "_" + id);
				string what = Str(tier["WelfareId"]);
				switch (Str(tier["WelfareType"]))
				{
					case "1": EventRewards.Card(user, what); break;
					case "2": EventRewards.Rune(user, what); break;
					case "4": EventRewards.Add(user, "Coins", EventRewards.Value(tier["Amount"])); break;
					case "5": EventRewards.Add(user, "Cash", EventRewards.Value(tier["Amount"])); break;
				}
				return Reply.Ok(new JsonObject());
			}));

			Route("user.php", "GetUserSalary", req => WithUser(req, user => Reply.Ok(new JsonObject { ["SalaryInfos"] = List(user, "SalaryInfos").DeepClone() })));
			// All pending salary at once: coins (1), diamonds (2) and tickets (3).
			Route("user.php", "AwardSalary", req => WithUser(req, user =>
			{
				JsonArray salary = List(user, "SalaryInfos");
				if (salary.Count == 0) return Reply.Fail("no salary to collect");
				string[] keys = { "Coins", "Cash", "Ticket" };
				foreach (JsonNode r in salary)
				{
					int type = EventRewards.Value(r["AwardType"]);
					if (type >= 1 && type <= 3) EventRewards.Add(user, keys[type - 1], EventRewards.Value(r["AwardValue"]));
				}
				salary.Clear();
				user["SalaryCount"] = 0;
				return Reply.Ok(new JsonObject());
			}));

			Route("achievement.php", "GetAchievement", req => WithUser(req, user => Reply.Ok(new JsonObject { ["Achievement"] = Data["achievements"].DeepClone() })));
			// The player's progress in each achievement is counted from their state; none begun are left out.
			Route("achievement.php", "GetUserAchievement", req => WithUser(req, user => Reply.Ok(new JsonObject
			{
				["Achievement"] = new JsonArray(((JsonArray)Data["achievements"])
					.Select(a => new { Id = Str(a["AchievementId"]), Num = Progress(user, Str(a["Count"])) })
					.Where(a => a.Num > 0)
					.Select(a => (JsonNode)new JsonObject { ["AchievementId"] = a.Id, ["Num"] = a.Num.ToString() }).ToArray()),
			})));

			Route("devoteMazeActivity.php", "GetActStatus", req => WithUser(req, user => Reply.Ok(new JsonObject { ["actStatus"] = DevoteStatus(user, false) })));
			// The goods' points are recorded and the goods taken; every tier the points now reach is given.
			Route("devoteMazeActivity.php", "GetReward", req => WithUser(req, user =>
			{
				JsonObject devote = Devote(user);
				JsonObject goods = (JsonObject)devote["goods"];
				int points = DevoteGoods(user).Sum(g => g.Point * g.Num);
				if (points == 0) return Reply.Fail("no goods to exchange");
				EventRewards.Add(devote, "recordPoint", points);
				foreach (string card in goods.Select(g => g.Key).ToList()) goods[card] = 0;
				JsonArray got = (JsonArray)(devote["got"] ?? (devote["got"] = new JsonArray()));
				JsonObject reward = new JsonObject { ["Ticket"] = "0", ["Cash"] = "0", ["Coins"] = "0" };
				JsonArray tiers = (JsonArray)Part("devoteMaze")["tiers"];
				for (int i = 0; i < tiers.Count; i++)
				{
					if (got.Any(g => EventRewards.Value(g) == i) || EventRewards.Value(tiers[i]["actPoint"]) > EventRewards.Value(devote["recordPoint"])) continue;
					got.Add(i);
					JsonObject r = (JsonObject)tiers[i]["reward"];
					foreach (var kind in new[] { new[] { "coins", "Coins" }, new[] { "ticket", "Ticket" }, new[] { "cash", "Cash" } })
						if (r[kind[0]] != null)
						{
							EventRewards.Add(user, kind[1], EventRewards.Value(r[kind[0]]));
							reward[kind[1]] = (EventRewards.Value(reward[kind[1]]) + EventRewards.Value(r[kind[0]])).ToString();
						}
					if (r["card"] != null)
						foreach (JsonNode card in (JsonArray)r["card"])
						{
							EventRewards.Card(user, Str(card));
							((JsonArray)(reward["card"] ?? (reward["card"] = new JsonArray()))).Add(new JsonObject { ["CardId"] = Str(card) });
						}
				}
				JsonObject status = DevoteStatus(user, true);
				status["reward"] = reward;
				return Reply.Ok(new JsonObject { ["actStatus"] = status });
			}));
		}

		IEnumerable<JsonNode> Tiers(string kind)
		{
			return kind == null ? Enumerable.Empty<JsonNode>() : (JsonArray)Part("welfare")[kind];
		}

		static bool Claimed(JsonObject user, string type, string id)
		{
			return user["Welfare"] != null && ((JsonArray)user["Welfare"]).Any(w => Str(w) == type + "_" + id);
		}

		static bool Reached(JsonObject user, string type, JsonNode tier)
		{
			return type == "1" ? EventRewards.Value(user["PayTotal"]) >= EventRewards.Value(tier["Pay"]) : EventRewards.Value(user["Level"]) >= EventRewards.Value(tier["Level"]);
		}

		/// <summary>A tier as GetWelfare shows it: a top-up tier's "Get" is "2" claimed, "1" claimable, "0" not reached; a level tier has "Get" once claimed.</summary>
		static JsonObject WelfareTier(JsonObject user, string type, JsonNode tier)
		{
			JsonObject t = (JsonObject)tier.DeepClone();
			string id = Str(tier["Id"]);
			if (type == "1") t["Get"] = Claimed(user, type, id) ? "2" : Reached(user, type, tier) ? "1" : "0";
			else if (Claimed(user, type, id)) t["Get"] = "1";
			return t;
		}

		static int Progress(JsonObject user, string count)
		{
			switch (count)
			{
				case "Cards": return List(user, "Cards").Count;
				case "Runes": return List(user, "Runes").Count;
				default: return EventRewards.Value(user[count]);
			}
		}

		static JsonObject Devote(JsonObject user)
		{
			JsonObject devote = (JsonObject)(user["Devote"] ?? (user["Devote"] = new JsonObject()));
			if (devote["goods"] == null) devote["goods"] = new JsonObject();
			return devote;
		}

		sealed class DevoteGood { public string Card; public int Point; public int Num; }

		/// <summary>The event's goods with the points each brings and how many the player carries.</summary>
		List<DevoteGood> DevoteGoods(JsonObject user)
		{
			JsonObject goods = (JsonObject)Devote(user)["goods"];
			return ((JsonArray)Part("devoteMaze")["goods"]).Select(g => new DevoteGood
			{
				Card = Str(g["cardId"]),
				Point = EventRewards.Value(g["point"]),
				Num = EventRewards.Value(goods[Str(g["cardId"])]),
			}).ToList();
		}

		/// <summary>The event as the point-exchange screen reads it; after an exchange its dialogue tells of the reward.</summary>
		JsonObject DevoteStatus(JsonObject user, bool exchanged)
		{
			JsonObject maze = Part("devoteMaze");
			JsonObject devote = Devote(user);
			JsonObject texts = (JsonObject)maze["dialog"];
			List<DevoteGood> goods = DevoteGoods(user);
			int record = EventRewards.Value(devote["recordPoint"]), carried = goods.Sum(g => g.Point * g.Num);
			JsonArray got = (JsonArray)devote["got"] ?? new JsonArray();
			JsonArray tiers = (JsonArray)maze["tiers"];
			Func<string, object[], string> fill = (key, args) =>
			{
				string s = Str(texts[key]);
				for (int i = 0; i < args.Length; i++) s = s.Replace("$" + i, args[i].ToString());
				return s;
			};
			JsonObject dialog = new JsonObject
			{
				["goods"] = fill(carried > 0 ? "goods" : "noGoods", new object[] { goods.Sum(g => g.Num), carried }),
				["point"] = fill("point", new object[] { record }),
			};
			if (exchanged)
			{
				dialog["reward"] = fill("reward", new object[] { record });
				dialog["finsh"] = Str(texts["finsh"]);
			}
			return new JsonObject
			{
				["headIcon"] = Str(maze["headIcon"]),
				["recordPoint"] = record.ToString(),
				["time"] = maze["time"].DeepClone(),
				["goods"] = new JsonArray(goods.Select(g => (JsonNode)new JsonObject { ["cardId"] = g.Card, ["point"] = g.Point.ToString(), ["num"] = g.Num.ToString(), ["totalPoint"] = (g.Point * g.Num).ToString() }).ToArray()),
				// Status "1" received, "2" reached, "3" not reached.
				["exchangeStatus"] = new JsonArray(tiers.Select((t, i) => (JsonNode)new JsonObject
				{
					["status"] = got.Any(g => EventRewards.Value(g) == i) ? "1" : EventRewards.Value(t["actPoint"]) <= record + carried ? "2" : "3",
					["actPoint"] = Str(t["actPoint"]),
					["reward"] = t["reward"].DeepClone(),
				}).ToArray()),
				["actInfo"] = maze["actInfo"].DeepClone(),
				["dialog"] = dialog,
			};
		}
	}
}
