// Stand-in for the game's servers, the world boss part (boss.php): a boss that comes up with the
// chat's "bossstart", loses the damage of each fight, and ends when it falls or flees. A fight waits
// in the queue data "FightWait" seconds (GetStatus 1), is then fought by the user's deck against the
// boss's card and HP, and the user is told through the chat ("boss"); its damage is the user's honor,
// the ranks go by honor, the HP goes to every player ("bosshp"), and a cool-down of data "CoolDown"
// seconds follows each fight, bought off with diamonds. At the end the rank, honor and last-blow
// awards are given and announced ("bossaward"). Data is data.json's "boss"; the boss's state is its
// "State" (Hp, EndAt, Over, Fighters by uid: Honor, NextFight, ReadyAt while a fight waits).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		/// <summary>The fought battles waiting for their user's GetFightData, by uid.</summary>
		readonly Dictionary<string, Reply> m_bossBattles = new Dictionary<string, Reply>();
		readonly List<Timer> m_bossTimers = new List<Timer>();

		JsonObject BossPart { get { return Part("boss"); } }

		/// <summary>The state of the last boss, null before the first; a boss whose time is up flees here.</summary>
		JsonObject BossState()
		{
			JsonObject state = (JsonObject)BossPart["State"];
			if (state != null && !(bool)state["Over"] && Now() >= (long)state["EndAt"]) BossEnd(null);
			return state;
		}

		/// <summary>A new boss, at full HP, with no fighters; every player is told it is up.</summary>
		void BossStart()
		{
			BossPart["State"] = new JsonObject { ["Hp"] = (int)BossPart["BossHp"], ["EndAt"] = Now() + (int)BossPart["Duration"], ["Over"] = false, ["Fighters"] = new JsonObject() };
			m_bossBattles.Clear();
			foreach (var user in Users) user.Value["Boss"] = 1;
		}

		/// <summary>The boss's HP the chat tells of: a given HP becomes the boss's while it is up (none left ends it).</summary>
		string BossHp(string hp)
		{
			JsonObject state = BossState();
			if (state == null) return hp;
			if (hp != null && !(bool)state["Over"])
			{
				state["Hp"] = Math.Clamp(int.Parse(hp), 0, (int)BossPart["BossHp"]);
				if ((int)state["Hp"] == 0) BossEnd(null);
			}
			return Str(state["Hp"]);
		}

		/// <summary>The fighters, the most honor first.</summary>
		List<KeyValuePair<string, JsonNode>> BossRanking(JsonObject state)
		{
			return ((JsonObject)state["Fighters"]).OrderByDescending(f => (int)f.Value["Honor"]).ToList();
		}

		int BossCoolDown(JsonObject state, string uid)
		{
			JsonNode fighter = state["Fighters"][uid];
			return fighter == null ? 0 : (int)Math.Max(0, (long)fighter["NextFight"] - Now());
		}

		/// <summary>Fights the waiting fights of the user (of every user for null), as the queue gets to them.</summary>
		void BossFightsDone(string uid)
		{
			JsonObject state = BossState();
			if (state == null) return;
			foreach (var f in ((JsonObject)state["Fighters"]).Where(f => f.Value["ReadyAt"] != null && (uid == null || f.Key == uid)).ToList())
			{
				// A fall in the queue drops the fights behind it.
				if ((bool)state["Over"]) return;
				((JsonObject)f.Value).Remove("ReadyAt");
				JsonObject user = PlayerOf(f.Key);
				string card = Str(BossPart["BossCardId"]);
				string name = Str(Data["cards"].AsArray().First(c => Str(c["CardId"]) == card)["CardName"]);
				int hp = (int)state["Hp"];
				JsonObject boss = Group(name, (int)BossPart["Level"], card, hp, new JsonArray(new JsonArray(card, (int)BossPart["Level"])));
				m_bossBattles[f.Key] = StartBattle(user, Group(user), boss, false, b =>
				{
					int damage = hp - Math.Max(0, b.Sides[1].HP);
					JsonNode award = BossPart["FightAward"];
					f.Value["Honor"] = (int)f.Value["Honor"] + damage;
					user["Coins"] = (int)user["Coins"] + (int)award["Coins"];
					GiveExp(user, (int)award["Exp"]);
					state["Hp"] = hp - damage;
					if (b.Win == 1) BossEnd(f.Key);
					ChatSystem("bosshp", null, Str(state["Hp"]));
					return new JsonObject
					{
						["Award"] = new JsonObject { ["Coins"] = (int)award["Coins"], ["Exp"] = (int)award["Exp"], ["Honor"] = damage },
						["User"] = new JsonObject { ["Exp"] = (int)user["Exp"], ["PrevExp"] = (int)user["PrevExp"], ["NextExp"] = (int)user["NextExp"], ["Level"] = (int)user["Level"] },
					};
				});
			}
		}

		/// <summary>An award of the boss's data ({AwardType, AwardValue}: coins, diamonds, tickets, a card, a rune) to the player.</summary>
		void BossGive(JsonObject user, JsonNode award)
		{
			string value = Str(award["AwardValue"]);
			string[] keys = { "Coins", "Cash", "Ticket" };
			int type = (int)award["AwardType"];
			if (type <= 3) user[keys[type - 1]] = (int)(user[keys[type - 1]] ?? 0) + int.Parse(value);
			else if (type == 4) GiveBonus(user, "Card_" + value);
			else List(user, "Runes").Add(new JsonObject { ["UserRuneId"] = (List(user, "Runes").Select(r => int.Parse(Str(r["UserRuneId"]))).DefaultIfEmpty(0).Max() + 1).ToString(), ["RuneId"] = value, ["Level"] = 0, ["Exp"] = 0 });
		}

		/// <summary>
		/// The boss falls (to the killer's blow) or flees (null): waiting fights are dropped, the ranks'
		/// and honor's awards and the last blow's are given, and announced to every player.
		/// </summary>
		void BossEnd(string killer)
		{
			JsonObject state = (JsonObject)BossPart["State"];
			state["Over"] = true;
			foreach (var f in (JsonObject)state["Fighters"]) ((JsonObject)f.Value).Remove("ReadyAt");
			foreach (var user in Users) user.Value["Boss"] = 0;
			JsonArray ranks = new JsonArray();
			List<KeyValuePair<string, JsonNode>> ranking = BossRanking(state);
			for (int i = 0; i < ranking.Count; i++)
			{
				JsonObject user = PlayerOf(ranking[i].Key);
				int honor = (int)ranking[i].Value["Honor"];
				JsonNode rank = BossPart["RankAwards"].AsArray().FirstOrDefault(a => (int)a["Rank"] == i + 1);
				JsonNode tier = BossPart["HonorAwards"].AsArray().LastOrDefault(a => (int)a["Honor"] <= honor);
				if (tier != null) BossGive(user, tier);
				if (rank == null) continue;
				BossGive(user, rank);
				ranks.Add(new JsonObject { ["AwardType"] = (int)rank["AwardType"], ["AwardValue"] = rank["AwardValue"].DeepClone(), ["NickName"] = Str(user["NickName"]), ["Uid"] = ranking[i].Key, ["Honor"] = honor });
			}
			JsonObject list = new JsonObject { ["RankAwards"] = ranks };
			if (killer != null)
			{
				JsonNode win = BossPart["WinAward"];
				BossGive(PlayerOf(killer), win);
				list["LastAwards"] = new JsonObject { ["AwardType"] = (int)win["AwardType"], ["AwardValue"] = win["AwardValue"].DeepClone(), ["NickName"] = Str(PlayerOf(killer)["NickName"]), ["Uid"] = killer };
			}
			ChatSystem("bossaward", null, list.ToJsonString());
		}

		void RegisterBoss()
		{
			Route("boss.php", "GetBoss", req => WithUser(req, user =>
			{
				JsonObject state = BossState();
				if (state == null) return Reply.Fail("no world boss yet", "7");
				string uid = Str(user["Uid"]);
				JsonObject boss = new JsonObject { ["BossCardId"] = BossPart["BossCardId"].DeepClone(), ["FeebleCardId"] = BossPart["FeebleCardId"].DeepClone(), ["BossHp"] = (int)BossPart["BossHp"], ["BossCurrentHp"] = (int)state["Hp"] };
				foreach (string key in new[] { "RankAwards", "WinAward", "HonorAwards" }) boss[key] = BossPart[key].DeepClone();
				return Reply.Ok(new JsonObject
				{
					["Boss"] = boss, ["MyHonor"] = (int)(state["Fighters"][uid]?["Honor"] ?? 0), ["CanFightTime"] = BossCoolDown(state, uid),
					["BossFleeTime"] = (bool)state["Over"] ? 0 : (long)state["EndAt"] - Now(),
				});
			}));

			// Into the queue; the chat tells the user when the fight is fought.
			Route("boss.php", "Fight", req => WithUser(req, user =>
			{
				JsonObject state = BossState();
				string uid = Str(user["Uid"]);
				if (state == null || (bool)state["Over"]) return Reply.Fail("the world boss is not up", "7");
				JsonObject fighter = (JsonObject)state["Fighters"][uid];
				if (BossCoolDown(state, uid) > 0 || fighter?["ReadyAt"] != null || m_bossBattles.ContainsKey(uid)) return Reply.Fail("wait for the cool-down");
				if (fighter == null) state["Fighters"][uid] = fighter = new JsonObject { ["Honor"] = 0 };
				int wait = (int)BossPart["FightWait"], coolDown = (int)BossPart["CoolDown"];
				fighter["ReadyAt"] = Now() + wait;
				fighter["NextFight"] = Now() + coolDown;
				Timer timer = null;
				timer = new Timer(_ => { lock (Lock) { m_bossTimers.Remove(timer); ChatSystem("boss", uid); } }, null, wait * 1000, Timeout.Infinite);
				m_bossTimers.Add(timer);
				return Reply.Ok(new JsonObject { ["CanFightTime"] = coolDown });
			}));

			// 1: the fight waits in the queue, 2: it is fought, 0: no fight.
			Route("boss.php", "GetStatus", req => WithUser(req, user =>
			{
				JsonObject state = BossState();
				string uid = Str(user["Uid"]);
				JsonNode readyAt = state?["Fighters"][uid]?["ReadyAt"];
				if (readyAt != null && Now() >= (long)readyAt) BossFightsDone(uid);
				int status = m_bossBattles.ContainsKey(uid) ? 2 : state?["Fighters"][uid]?["ReadyAt"] != null ? 1 : 0;
				return Reply.Ok(new JsonObject { ["Status"] = status });
			}));

			Route("boss.php", "GetFightData", req => WithUser(req, user =>
			{
				Reply battle;
				return m_bossBattles.Remove(Str(user["Uid"]), out battle) ? battle : Reply.Fail("no fight fought");
			}));

			Route("boss.php", "GetRanks", req => WithUser(req, user =>
			{
				JsonObject state = BossState();
				if (state == null) return Reply.Fail("no world boss yet", "7");
				List<KeyValuePair<string, JsonNode>> ranking = BossRanking(state);
				int start = Math.Max(1, int.Parse(req.Get("StartRank") ?? "1")), amount = int.Parse(req.Get("Amount") ?? "10");
				JsonArray rows = new JsonArray();
				for (int r = start; r < start + amount && r <= ranking.Count; r++)
				{
					JsonObject p = PlayerOf(ranking[r - 1].Key);
					rows.Add(new JsonObject
					{
						["Uid"] = ranking[r - 1].Key, ["NickName"] = Str(p["NickName"]), ["Level"] = (int)p["Level"], ["Rank"] = r,
						["Sex"] = Str(p["Sex"]), ["Avatar"] = Str(p["Avatar"]), ["Honor"] = (int)ranking[r - 1].Value["Honor"],
					});
				}
				return Reply.Ok(new JsonObject { ["RankUsers"] = rows, ["Rank"] = ranking.FindIndex(f => f.Key == Str(user["Uid"])) + 1 });
			}));

			// A diamond for each started stretch of data "BuyTimeSeconds" of the cool-down left.
			Route("boss.php", "BuyTime", req => WithUser(req, user =>
			{
				JsonObject state = BossState();
				string uid = Str(user["Uid"]);
				if (state == null || (bool)state["Over"]) return Reply.Fail("the world boss is not up", "7");
				return BuyOff(user, BossCoolDown(state, uid), (int)BossPart["BuyTimeSeconds"], () => state["Fighters"][uid]["NextFight"] = Now());
			}));
		}
	}
}
