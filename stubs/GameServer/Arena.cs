// Stand-in for the game's servers, the arena part: the free battle (competitors near the player's
// level; a fight while no cool-down runs starts one, and a win then brings magic chips), the rank
// battle (a ladder of players: a win over one ranked above takes their place), the thieves the
// player found while exploring (fought until caught or fled, each fight followed by a cool-down,
// a caught one's finder reward claimed once) and the buying off of the two cool-downs with
// diamonds. Its data is data.json's "arena"; the other players are the users and the campaign
// part's rivals.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		JsonObject ArenaPart { get { return Part("arena"); } }

		/// <summary>Seconds until the time the user's field names, 0 when it has passed or is unset.</summary>
		static int Countdown(JsonObject user, string key)
		{
			return user[key] == null ? 0 : (int)Math.Max(0, (long)user[key] - Now());
		}

		int FreeCountdown(JsonObject user) { return Countdown(user, "FreeFightAt"); }

		int ThievesCountdown(JsonObject user) { return Countdown(user, "ThievesFightAt"); }

		/// <summary>A player as a row of the competitor lists.</summary>
		static JsonObject Competitor(JsonObject who)
		{
			return new JsonObject { ["Uid"] = Str(who["Uid"]), ["NickName"] = Str(who["NickName"]), ["Level"] = (int)who["Level"], ["Avatar"] = Str(who["Avatar"]), ["Sex"] = Str(who["Sex"]) };
		}

		/// <summary>The ladder of uids, the first ranked first; a user not on it yet joins at the bottom.</summary>
		JsonArray Ranking(JsonObject user)
		{
			JsonArray ranking = ArenaPart["Ranking"].AsArray();
			if (!ranking.Any(u => Str(u) == Str(user["Uid"]))) ranking.Add(Str(user["Uid"]));
			return ranking;
		}

		static int RankOf(JsonArray ranking, string uid)
		{
			return ranking.Select(u => Str(u)).ToList().IndexOf(uid) + 1;
		}

		/// <summary>The thieves the user found, the newest first, with the seconds left before each flees (below 0 once fled).</summary>
		JsonArray Thieves(JsonObject user)
		{
			return new JsonArray(List(user, "Thieves").OfType<JsonObject>().Reverse().Select(t => (JsonNode)Thief(t)).ToArray());
		}

		/// <summary>A thief as the client reads it; one of the seed without its flight time starts counting now.</summary>
		static JsonObject Thief(JsonObject thief)
		{
			if (thief["FleeAt"] == null) thief["FleeAt"] = Now() + (int)thief["FleeTime"];
			JsonObject info = (JsonObject)thief.DeepClone();
			info["FleeTime"] = (long)thief["FleeAt"] - Now();
			return info;
		}

		static bool Fled(JsonObject thief) { return (long)thief["FleeAt"] <= Now(); }

		/// <summary>Buys off the rest of an arena cool-down at data "arena" "BuyTimeSeconds".</summary>
		Reply BuyTime(JsonObject user, string key)
		{
			return BuyOff(user, Countdown(user, key), (int)ArenaPart["BuyTimeSeconds"], () => user.Remove(key));
		}

		/// <summary>Buys off the seconds left of a cool-down: a diamond for each started stretch of `per` seconds; `end` ends it.</summary>
		Reply BuyOff(JsonObject user, int left, int per, Action end)
		{
			if (left <= 0) return Reply.Fail("no cool-down to buy off");
			int price = (left + per - 1) / per;
			if ((int)user["Cash"] < price) return Reply.Fail("not enough diamonds");
			user["Cash"] = (int)user["Cash"] - price;
			end();
			return Reply.Ok(new JsonObject { ["Cash"] = price });
		}

		void RegisterArena()
		{
			// The other players closest in level.
			Route("arena.php", "GetCompetitors", req => WithUser(req, user =>
			{
				IEnumerable<JsonObject> others = Users.Select(u => (JsonObject)u.Value).Concat(m_rivals.Values).Where(o => o != user && !string.IsNullOrEmpty(Str(o["NickName"])));
				JsonArray list = new JsonArray(others.OrderBy(o => Math.Abs((int)o["Level"] - (int)user["Level"])).Take((int)ArenaPart["Competitors"]).Select(o => (JsonNode)Competitor(o)).ToArray());
				return Reply.Ok(new JsonObject { ["Competitors"] = list, ["Countdown"] = FreeCountdown(user) });
			}));

			// A free fight; without NoChip and while no cool-down runs its end starts one, and a win brings the chips.
			// A rematch from the fight records sends NoChip.
			Route("arena.php", "FreeFight", req => WithUser(req, user =>
			{
				JsonObject rival = PlayerOf(req.Get("Competitor"));
				if (rival == null || rival == user) return Reply.Fail("no such competitor");
				bool chip = req.Get("NoChip") != "1" && FreeCountdown(user) == 0;
				return StartBattle(user, Group(user), Group(rival), req.Get("isManual") == "1", b =>
				{
					JsonObject award = new JsonObject();
					if (b.Win == 0) return new JsonObject { ["Award"] = award };
					AddFightRecord(user, Str(rival["Uid"]), 1, b);
					if (chip)
					{
						user["FreeFightAt"] = Now() + (int)ArenaPart["FreeFightCoolDown"];
						if (b.Win == 1)
						{
							award["Chip"] = (int)ArenaPart["FreeFightChip"];
							user["Chip"] = (user["Chip"] == null ? 0 : (int)user["Chip"]) + (int)ArenaPart["FreeFightChip"];
						}
					}
					return new JsonObject { ["Award"] = award };
				});
			}));
			Route("arena.php", "FreeFightManual", req => WithUser(req, user => StepBattle(user, req.Get("battleid"), req.Get("stage"), req.Get("manual") == "1")));
			Route("arena.php", "BuyFreeFightTime", req => WithUser(req, user => BuyTime(user, "FreeFightAt")));

			// The players ranked within data "arena" "RankAbove" places above the user.
			Route("arena.php", "GetRankCompetitors", req => WithUser(req, user =>
			{
				JsonArray ranking = Ranking(user);
				int rank = RankOf(ranking, Str(user["Uid"]));
				int first = Math.Max(1, rank - (int)ArenaPart["RankAbove"]);
				JsonArray list = new JsonArray();
				for (int r = first; r < rank; r++)
				{
					JsonObject row = Competitor(PlayerOf(Str(ranking[r - 1])));
					row["Rank"] = r;
					list.Add(row);
				}
				return Reply.Ok(new JsonObject { ["Rank"] = rank, ["Competitors"] = list });
			}));

			// A fight with one of them; a win takes their place, and they take the user's.
			Route("arena.php", "RankFight", req => WithUser(req, user =>
			{
				JsonArray ranking = Ranking(user);
				int rank = RankOf(ranking, Str(user["Uid"]));
				int target;
				if (!int.TryParse(req.Get("CompetitorRank"), out target) || target >= rank || target < rank - (int)ArenaPart["RankAbove"] || target < 1) return Reply.Fail("no such competitor");
				JsonObject rival = PlayerOf(Str(ranking[target - 1]));
				return StartBattle(user, Group(user), Group(rival), false, b =>
				{
					JsonNode award = ArenaPart["RankAward"][b.Win == 1 ? "Win" : "Lose"];
					JsonObject ext = new JsonObject { ["Award"] = award.DeepClone() };
					if (b.Win == 0) return ext;
					GiveBonus(user, "Coins_" + (int)award["Coins"]);
					GiveExp(user, (int)award["Exp"]);
					AddFightRecord(user, Str(rival["Uid"]), 2, b);
					if (b.Win == 1)
					{
						ranking[target - 1] = Str(user["Uid"]);
						ranking[rank - 1] = Str(rival["Uid"]);
					}
					ext["Rank"] = RankOf(ranking, Str(user["Uid"]));
					return ext;
				});
			}));

			Route("arena.php", "GetThievesInfo", req => WithUser(req, user =>
			{
				JsonObject thief = List(user, "Thieves").OfType<JsonObject>().FirstOrDefault(t => Str(t["ID"]) == req.Get("UserThievesId"));
				if (thief == null) return Reply.Fail("no such thief");
				return Reply.Ok(new JsonObject { ["ThievesInfo"] = Thief(thief), ["Countdown"] = ThievesCountdown(user) });
			}));

			// A fight with a thief still there, once the cool-down is over: the life it loses stays lost,
			// the coins follow the share of it taken, and the one who brings it to 0 catches it and
			// gets the cards of its kind (data "arena" "thieves" by TypeID).
			Route("arena.php", "ThievesFight", req => WithUser(req, user =>
			{
				JsonObject thief = List(user, "Thieves").OfType<JsonObject>().FirstOrDefault(t => Str(t["ID"]) == req.Get("UserThievesId"));
				if (thief == null) return Reply.Fail("no such thief");
				Thief(thief); // stamps the flight time of a thief not seen yet
				if ((int)thief["HP"] <= 0 || (int)thief["Status"] == 2) return Reply.Fail("thief already caught");
				if (Fled(thief)) return Reply.Fail("thief fled");
				if (ThievesCountdown(user) > 0) return Reply.Fail("cool-down", "7");
				JsonNode kind = ArenaPart["thieves"][Str(thief["TypeID"])];
				int hp = (int)thief["HP"];
				JsonObject group = Group("Thief", int.Parse(Str(thief["TypeID"])), Str(thief["Cards"][0][0]), hp, thief["Cards"]);
				return StartBattle(user, Group(user), group, false, b =>
				{
					int damage = hp - Math.Max(0, b.Sides[1].HP);
					int coins = (int)kind["Coins"] * damage / (int)thief["HPMax"];
					JsonObject ext = new JsonObject { ["Award"] = new JsonObject { ["Coins"] = coins, ["Exp"] = (int)kind["Exp"] } };
					thief["HP"] = hp - damage;
					thief["Round"] = (int)thief["Round"] + 1;
					thief["LastAttackerName"] = Str(user["NickName"]);
					user["ThievesFightAt"] = Now() + (int)ArenaPart["ThievesCoolDown"];
					GiveBonus(user, "Coins_" + coins);
					GiveExp(user, (int)kind["Exp"]);
					if (b.Win == 1)
					{
						thief["Status"] = 2;
						ext["AwardCards"] = kind["AwardCards"].DeepClone();
						foreach (JsonNode card in kind["AwardCards"].AsArray()) GiveBonus(user, "Card_" + Str(card));
					}
					ext["User"] = new JsonObject { ["Exp"] = (int)user["Exp"], ["PrevExp"] = (int)user["PrevExp"], ["NextExp"] = (int)user["NextExp"], ["Level"] = (int)user["Level"] };
					return ext;
				});
			}));

			// The finder's reward of a caught thief, once.
			Route("arena.php", "AwardThieves", req => WithUser(req, user =>
			{
				JsonObject thief = List(user, "Thieves").OfType<JsonObject>().FirstOrDefault(t => Str(t["ID"]) == req.Get("UserThievesId"));
				if (thief == null || (int)thief["Status"] != 2) return Reply.Fail("thief not caught");
				if (thief["Awarded"] != null) return Reply.Fail("reward already taken");
				thief["Awarded"] = true;
				GiveBonus(user, "Coins_" + (int)ArenaPart["thieves"][Str(thief["TypeID"])]["FinderCoins"]);
				return Reply.Ok(new JsonObject { ["ThievesInfo"] = Thief(thief), ["Countdown"] = ThievesCountdown(user) });
			}));
			Route("arena.php", "BuyThievesTime", req => WithUser(req, user => BuyTime(user, "ThievesFightAt")));
		}
	}
}
