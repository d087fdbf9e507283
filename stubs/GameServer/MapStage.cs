// Stand-in for the game's servers, the campaign part: the player's stage records, stage battles
// (energy taken, a star for a won level whose condition is met, rewards, counter-attacks), the
// exploring of won stages (rewards, sometimes a thief), the map clear award, other players'
// strategy videos, the fight records (their rematch is the arena part's free fight) and friend
// requests. Its data is data.json's "mapstage": each stage's levels (the enemy group, the star's condition,
// rewards) and exploring, the level table, thieves, counter-attacks, other players and their
// strategies; the maps themselves are data.json's "maps".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		readonly Random m_random = new Random();
		/// <summary>The strategy videos of a stage's level ("stage:level"), newest first.</summary>
		readonly Dictionary<string, List<JsonObject>> m_strategies = new Dictionary<string, List<JsonObject>>();
		/// <summary>The other players of the data, apart from the users who log in.</summary>
		readonly Dictionary<string, JsonObject> m_rivals = new Dictionary<string, JsonObject>();

		/// <summary>A user or another player of the data by uid, else null.</summary>
		public JsonObject PlayerOf(string uid)
		{
			JsonObject rival;
			return (JsonObject)Users[uid ?? string.Empty] ?? (m_rivals.TryGetValue(uid ?? string.Empty, out rival) ? rival : null);
		}

		JsonObject MapStagePart { get { return Part("mapstage"); } }

		static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		JsonObject StageOf(string stageID)
		{
			return Data["maps"].AsArray().SelectMany(m => m["Stages"].AsArray()).OfType<JsonObject>().FirstOrDefault(s => Str(s["ID"]) == stageID);
		}

		static JsonObject Record(JsonObject user, string stageID)
		{
			return List(user, "UserMapStages").OfType<JsonObject>().FirstOrDefault(r => Str(r["MapStageDetailId"]) == stageID);
		}

		/// <summary>As the client's UserStages: a record, the first map's first stage, the next of a won stage, the branch of one won at every level.</summary>
		bool StageActive(JsonObject user, string stageID)
		{
			if (Record(user, stageID) != null || Str(Data["maps"][0]["Stages"][0]["ID"]) == stageID) return true;
			return List(user, "UserMapStages").Any(r =>
			{
				JsonObject s = StageOf(Str(r["MapStageDetailId"]));
				return s != null && (Str(s["Next"]) == stageID || (Str(s["NextBranch"]) == stageID && (int)r["Star"] >= s["Levels"].AsArray().Count));
			});
		}

		/// <summary>Experience raises the level along data "levelExp" (the experience each level ends at).</summary>
		public void GiveExp(JsonObject user, int exp)
		{
			JsonArray table = MapStagePart["levelExp"].AsArray();
			user["Exp"] = (int)user["Exp"] + exp;
			while ((int)user["Level"] < table.Count && (int)user["Exp"] >= (int)user["NextExp"])
			{
				user["Level"] = (int)user["Level"] + 1;
				user["PrevExp"] = (int)user["NextExp"];
				user["NextExp"] = (int)table[(int)user["Level"] - 1];
			}
		}

		/// <summary>A reward as the client names it: "Coins_n", "Exp_n" or "Card_id".</summary>
		public void GiveBonus(JsonObject user, string bonus)
		{
			string[] part = bonus.Split('_');
			if (part[0] == "Coins") user["Coins"] = (int)user["Coins"] + int.Parse(part[1]);
			else if (part[0] == "Exp") GiveExp(user, int.Parse(part[1]));
			else if (part[0] == "Card")
			{
				JsonArray cards = List(user, "Cards");
				int id = cards.Select(c => int.Parse(Str(c["UserCardId"]))).DefaultIfEmpty(0).Max() + 1;
				cards.Add(new JsonObject { ["UserCardId"] = id.ToString(), ["CardId"] = part[1], ["Level"] = 0, ["Exp"] = 0, ["Evolution"] = 0, ["SkillNew"] = string.Empty, ["WashTime"] = 0 });
			}
		}

		static JsonObject UserExp(JsonObject user, JsonObject data)
		{
			data["Exp"] = (int)user["Exp"];
			data["PrevExp"] = (int)user["PrevExp"];
			data["NextExp"] = (int)user["NextExp"];
			data["UserLevel"] = (int)user["Level"];
			return data;
		}

		void RegisterMapStage()
		{
			// Other players, as users with a deck of their cards ([card id, level]).
			foreach (JsonNode rival in MapStagePart["rivals"].AsArray())
			{
				JsonArray cards = new JsonArray(rival["Cards"].AsArray().Select((c, i) => (JsonNode)new JsonObject
				{
					["UserCardId"] = (i + 1).ToString(), ["CardId"] = Str(c[0]), ["Level"] = (int)c[1], ["Exp"] = 0, ["Evolution"] = 0, ["SkillNew"] = string.Empty, ["WashTime"] = 0,
				}).ToArray());
				JsonObject user = (JsonObject)rival.DeepClone();
				user["Cards"] = cards;
				user["DefaultGroup"] = "1";
				user["Groups"] = new JsonArray(new JsonObject { ["GroupId"] = "1", ["UserCardIds"] = new JsonArray(cards.Select(c => (JsonNode)Str(c["UserCardId"])).ToArray()), ["UserRuneIds"] = new JsonArray() });
				m_rivals[Str(rival["Uid"])] = user;
			}
			// Their strategies: the stage level fought with their deck, kept when won.
			foreach (JsonNode s in MapStagePart["strategies"].AsArray())
			{
				JsonObject rival = m_rivals[Str(s["Uid"])];
				string stageID = Str(s["Stage"]);
				int level = (int)s["Level"];
				StartBattle(null, Group(rival), StageGroup(stageID, level), false, b =>
				{
					if (b.Win == 1) AddStrategy(stageID, level, rival, b.Id);
					return new JsonObject();
				});
			}

			Route("mapstage.php", "GetUserMapStages", req => WithUser(req, user => Reply.Ok(new JsonObject { ["UserMapStages"] = List(user, "UserMapStages").DeepClone() })));

			// A battle on the level after the stars won, or on the last level won for a counter-attack.
			Route("mapstage.php", "EditUserMapStages", req => WithUser(req, user =>
			{
				string stageID = req.Get("MapStageDetailId") ?? string.Empty;
				JsonObject stage = StageOf(stageID);
				if (stage == null || MapStagePart["stages"][stageID] == null) return Reply.Fail("no battle on this stage");
				if (!StageActive(user, stageID)) return Reply.Fail("stage locked");
				JsonObject record = Record(user, stageID);
				bool counter = record != null && (int)record["Counter"] == 1;
				int level = record == null ? 0 : counter ? (int)record["Star"] - 1 : (int)record["Star"];
				if (level >= stage["Levels"].AsArray().Count) return Reply.Fail("stage won at every level");
				int energy = (int)stage["Levels"][level]["Energy"];
				if ((int)user["Energy"] < energy) return Reply.Fail("not enough energy");
				user["Energy"] = (int)user["Energy"] - energy;
				return StartBattle(user, Group(user), StageGroup(stageID, level), req.Get("isManual") == "1", b => StageEnd(b, user, stage, level, counter));
			}));
			Route("mapstage.php", "Battle", req => WithUser(req, user => StepBattle(user, req.Get("battleid"), req.Get("stage"), req.Get("isManual") == "1")));

			Route("mapstage.php", "Explore", req => WithUser(req, user =>
			{
				string stageID = req.Get("MapStageDetailId") ?? string.Empty;
				JsonObject record = Record(user, stageID);
				JsonNode explore = MapStagePart["stages"][stageID]?["Explore"];
				if (record == null || explore == null) return Reply.Fail("stage not won yet");
				int energy = (int)StageOf(stageID)["Levels"][(int)record["Star"] - 1]["EnergyExplore"];
				if ((int)user["Energy"] < energy) return Reply.Fail("not enough energy");
				user["Energy"] = (int)user["Energy"] - energy;
				JsonArray bonus = new JsonArray("Coins_" + (int)explore["Coins"], "Exp_" + (int)explore["Exp"]);
				JsonArray cards = explore["Cards"].AsArray();
				if (cards.Count > 0 && m_random.NextDouble() < (double)MapStagePart["explore"]["CardChance"]) bonus.Add("Card_" + Str(cards[m_random.Next(cards.Count)]));
				foreach (JsonNode b in bonus) GiveBonus(user, Str(b));
				JsonObject data = UserExp(user, new JsonObject { ["Bonus"] = bonus });
				if (m_random.NextDouble() < (double)MapStagePart["explore"]["ThiefChance"])
				{
					JsonArray kinds = MapStagePart["thieves"].AsArray();
					JsonNode kind = kinds[m_random.Next(kinds.Count)];
					JsonObject thief = new JsonObject
					{
						["ID"] = NewId(), ["Type"] = (int)kind["Type"], ["TypeID"] = Str(kind["TypeID"]), ["HP"] = (int)kind["HPMax"], ["HPMax"] = (int)kind["HPMax"],
						["Round"] = 0, ["FleeTime"] = (int)kind["FleeTime"], ["FleeAt"] = Now() + (int)kind["FleeTime"], ["Status"] = 1, ["NickName"] = Str(user["NickName"]), ["LastAttackerName"] = string.Empty,
						["Avatar"] = Str(user["Avatar"]), ["Sex"] = Str(user["Sex"]), ["Cards"] = kind["Cards"].DeepClone(),
					};
					List(user, "Thieves").Add(thief);
					data["ThievesInfo"] = thief.DeepClone();
					data["Countdown"] = ThievesCountdown(user);
				}
				return Reply.Ok(data);
			}));

			// A map whose boss is won gives its reward for its stars once.
			Route("mapstage.php", "AwardClear", req => WithUser(req, user =>
			{
				JsonNode map = Data["maps"].AsArray().FirstOrDefault(m => Str(m["ID"]) == req.Get("MapStageId"));
				if (map == null || !map["Stages"].AsArray().Any(s => (bool)s["isBoss"] && Record(user, Str(s["ID"])) != null)) return Reply.Fail("map not cleared");
				JsonArray claimed = List(user, "ClearAwards");
				if (claimed.Any(id => Str(id) == Str(map["ID"]))) return Reply.Fail("award already taken");
				int stars = map["Stages"].AsArray().Sum(s => Record(user, Str(s["ID"])) == null ? 0 : (int)Record(user, Str(s["ID"]))["Star"]);
				int starMax = map["Stages"].AsArray().Sum(s => s["Levels"].AsArray().Count);
				user["Coins"] = (int)user["Coins"] + (int)map["Reward"] * stars / starMax;
				claimed.Add(Str(map["ID"]));
				return Reply.Ok(new JsonObject());
			}));

			// The videos of those who won the level after the player's stars.
			Route("mapstage.php", "GetStrategy", req => WithUser(req, user =>
			{
				List<JsonObject> list;
				m_strategies.TryGetValue(req.Get("MapStageDetailId") + ":" + req.Get("Star"), out list);
				return Reply.Ok(new JsonArray((list ?? new List<JsonObject>()).Select(s => s.DeepClone()).ToArray()));
			}));

			Route("record.php", "GetFightRecord", req => WithUser(req, FightRecords));
			Route("friend.php", "Apply", req => WithUser(req, user =>
			{
				JsonObject other = PlayerOf(req.Get("FUid"));
				if (other == null || other == user) return Reply.Fail("no such player");
				JsonArray applies = List(other, "FriendApplies");
				if (applies.Any(a => Str(a) == Str(user["Uid"]))) return Reply.Fail("already asked");
				applies.Add(Str(user["Uid"]));
				other["FriendApplyNum"] = (other["FriendApplyNum"] == null ? 0 : (int)other["FriendApplyNum"]) + 1;
				return Reply.Ok(new JsonObject());
			}));
		}

		/// <summary>The enemy of a stage's level (0 the first): the stage's name and head card, the level's life and cards.</summary>
		JsonObject StageGroup(string stageID, int level)
		{
			JsonNode data = MapStagePart["stages"][stageID]["Levels"][level];
			return Group(Str(StageOf(stageID)["Name"]), level + 1, Str(data["Cards"][0][0]), (int)data["HP"], data["Cards"]);
		}

		void AddStrategy(string stageID, int level, JsonObject who, string battleId)
		{
			List<JsonObject> list;
			if (!m_strategies.TryGetValue(stageID + ":" + level, out list)) m_strategies[stageID + ":" + level] = list = new List<JsonObject>();
			list.Insert(0, new JsonObject { ["NickName"] = Str(who["NickName"]), ["Level"] = (int)who["Level"], ["Url"] = VideoUrl(battleId) });
			if (list.Count > 10) list.RemoveAt(10);
		}

		/// <summary>
		/// A stage battle's ExtData: the player's experience and level, and what a win brought: the
		/// level's coins and experience; a counter-attack driven off, or a star when the level's
		/// condition is met ("Rounds": won within them, "Alive": that many cards left) with the level's
		/// first-win bonus and a strategy video. A stage's first win sets off the counter-attack
		/// "counters" names.
		/// </summary>
		JsonObject StageEnd(Battle b, JsonObject user, JsonObject stage, int level, bool counter)
		{
			string stageID = Str(stage["ID"]);
			JsonNode data = MapStagePart["stages"][stageID]["Levels"][level];
			JsonObject ext = new JsonObject { ["Bonus"] = new JsonArray(), ["StarUp"] = 0 };
			if (b.Win == 1)
			{
				ext["Bonus"] = new JsonArray("Coins_" + (int)data["Coins"], "Exp_" + (int)data["Exp"]);
				JsonObject record = Record(user, stageID);
				bool met = (data["Rounds"] == null || b.Round <= (int)data["Rounds"]) && (data["Alive"] == null || b.Sides[0].Alive >= (int)data["Alive"]);
				if (counter) record["Counter"] = 0;
				else if (met)
				{
					ext["StarUp"] = 1;
					if (record != null) record["Star"] = (int)record["Star"] + 1;
					else
					{
						List(user, "UserMapStages").Add(new JsonObject { ["MapStageDetailId"] = stageID, ["Star"] = 1, ["Counter"] = 0 });
						JsonObject struck = Record(user, Str(MapStagePart["counters"][stageID]) ?? string.Empty);
						if (struck != null) struck["Counter"] = 1;
					}
					if ((bool)stage["Levels"][level]["FirstBlood"] && data["FirstBonusWin"] != null) ext["FirstBonusWin"] = data["FirstBonusWin"].DeepClone();
					AddStrategy(stageID, level, user, b.Id);
				}
				foreach (string bonus in ext["Bonus"].AsArray().Concat(ext["FirstBonusWin"]?.AsArray() ?? new JsonArray()).Select(x => Str(x)).ToList()) GiveBonus(user, bonus);
			}
			return UserExp(user, ext);
		}

		public void AddFightRecord(JsonObject user, string uid, int type, Battle b)
		{
			List(user, "FightRecords").Add(new JsonObject { ["Uid"] = uid, ["Type"] = type, ["Time"] = Now(), ["IsWin"] = b.Win == 1, ["BattleId"] = b.Id });
		}

		/// <summary>
		/// The player's record, then one row a competitor, the newest first: the last fight's time,
		/// kind, result and video, and the fights and wins against them. A record of the seed
		/// (a competitor and a kind only) is fought when first listed.
		/// </summary>
		Reply FightRecords(JsonObject user)
		{
			JsonArray records = List(user, "FightRecords");
			foreach (JsonObject r in records.OfType<JsonObject>().Where(r => r["BattleId"] == null).ToList())
			{
				JsonObject rival = PlayerOf(Str(r["Uid"]));
				StartBattle(user, Group(user), Group(rival), false, b =>
				{
					if (b.Win == 0) return new JsonObject();
					r["Time"] = Now();
					r["IsWin"] = b.Win == 1;
					r["BattleId"] = b.Id;
					return new JsonObject();
				});
			}
			Func<JsonObject, JsonObject, JsonObject> row = (who, fights) => new JsonObject
			{
				["NickName"] = Str(who["NickName"]), ["Level"] = (int)who["Level"], ["Avatar"] = Str(who["Avatar"]), ["Sex"] = Str(who["Sex"]),
				["Total"] = (int)fights["Total"], ["Win"] = (int)fights["Win"],
			};
			Func<IEnumerable<JsonNode>, JsonObject> count = list => new JsonObject { ["Total"] = list.Count(), ["Win"] = list.Count(r => (bool)r["IsWin"]) };
			JsonArray rows = new JsonArray(row(user, count(records)));
			foreach (IGrouping<string, JsonNode> g in records.GroupBy(r => Str(r["Uid"])).OrderByDescending(g => g.Max(r => (long)r["Time"])))
			{
				JsonNode last = g.OrderBy(r => (long)r["Time"]).Last();
				JsonObject r = row(PlayerOf(g.Key), count(g));
				r["Time"] = Str(last["Time"]);
				r["IsWin"] = (bool)last["IsWin"];
				r["Type"] = Str(last["Type"]);
				r["Uid"] = g.Key;
				r["Url"] = VideoUrl(Str(last["BattleId"]));
				rows.Add(r);
			}
			return Reply.Ok(new JsonObject { ["FightRecords"] = rows });
		}
	}
}
