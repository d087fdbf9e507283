// Stand-in for the game's servers, the maze part: the maze of each map whose maze stage is open
// (data.json "maze" "mazes", by map id), walked floor by floor up to one above the highest reached;
// its boxes and monsters are fought for (a won battle takes them off the floor and gives their
// coins, experience and card), the top floor's last monster clears it, and a reset lays it out
// anew (free a number of times, then for diamonds). The mystic maze (map id "100") opens when the
// mazes "mystic" "Mazes" names are all cleared within one round (the user info's
// "openMysticalMaze" is "1" while it is open), for a time the player may lengthen
// with diamonds a number of times; when the time runs out a new round begins. Also the guides'
// steps (user.php?do=EditFresh).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		const string MysticMazeID = "100";
		const int MazePath = 0, MazeBox = 1, MazeMonster = 2;

		JsonObject MazePart { get { return Part("maze"); } }

		/// <summary>The map's maze stage in data "maps", else null.</summary>
		JsonObject MazeStage(string mapID)
		{
			JsonNode map = Data["maps"].AsArray().FirstOrDefault(m => Str(m["ID"]) == mapID);
			return map == null ? null : map["Stages"].AsArray().OfType<JsonObject>().FirstOrDefault(s => (bool)s["isMaze"]);
		}

		/// <summary>Lays the maze out as its data does: on the first floor, not cleared.</summary>
		void LayOut(JsonObject state, string mapID)
		{
			state["Layer"] = 1;
			state["Clear"] = 0;
			state["Floors"] = new JsonArray(MazePart["mazes"][mapID]["Floors"].AsArray().Select(f => f["Items"].DeepClone()).ToArray());
		}

		/// <summary>The mystic maze's state; when its time has run out, a new round begins.</summary>
		JsonObject Mystic(JsonObject user)
		{
			JsonObject mystic = (JsonObject)user["MysticMaze"];
			if (mystic == null) user["MysticMaze"] = mystic = new JsonObject { ["Round"] = 0, ["Until"] = 0L, ["Buys"] = 0 };
			if ((long)mystic["Until"] > 0 && (long)mystic["Until"] <= Now())
			{
				mystic["Round"] = (int)mystic["Round"] + 1;
				mystic["Until"] = 0L;
			}
			return mystic;
		}

		/// <summary>The user's state of the map's maze when it is open to the user (its stage open, or the mystic maze's time running), else null.</summary>
		JsonObject OpenMaze(JsonObject user, string mapID)
		{
			if (mapID == MysticMazeID)
			{
				JsonObject mystic = Mystic(user);
				return (long)mystic["Until"] > 0 ? mystic : null;
			}
			JsonObject stage = MazeStage(mapID ?? string.Empty);
			if (stage == null || MazePart["mazes"][mapID] == null || !StageActive(user, Str(stage["ID"]))) return null;
			JsonObject mazes = (JsonObject)(user["Mazes"] ?? (user["Mazes"] = new JsonObject()));
			JsonObject state = (JsonObject)mazes[mapID];
			if (state == null)
			{
				mazes[mapID] = state = new JsonObject { ["FreeReset"] = (int)MazePart["freeResets"] };
				LayOut(state, mapID);
			}
			return state;
		}

		/// <summary>A floor as the maze screen reads it: its boxes and monsters, all and those left, the floors, its places and walls.</summary>
		JsonObject MazeFloor(JsonObject state, string mapID, int layer)
		{
			JsonArray floors = MazePart["mazes"][mapID]["Floors"].AsArray();
			JsonNode items = state["Floors"][layer - 1];
			Func<JsonNode, int, int> count = (list, kind) => list.AsArray().Count(i => (int)i == kind);
			return new JsonObject
			{
				["BoxNum"] = count(floors[layer - 1]["Items"], MazeBox), ["RemainBoxNum"] = count(items, MazeBox),
				["MonsterNum"] = count(floors[layer - 1]["Items"], MazeMonster), ["RemainMonsterNum"] = count(items, MazeMonster),
				["TotalLayer"] = floors.Count, ["Layer"] = layer, ["Items"] = items.DeepClone(), ["Walls"] = floors[layer - 1]["Walls"].DeepClone(),
			};
		}

		/// <summary>Enters a floor no higher than one above the highest reached, which it then becomes.</summary>
		Reply EnterFloor(JsonObject user, string mapID, string layerText)
		{
			JsonObject state = OpenMaze(user, mapID);
			if (state == null) return Reply.Fail("this maze is not open");
			int layer;
			if (!int.TryParse(layerText, out layer) || layer < 1 || layer > (int)state["Layer"] + 1 || layer > state["Floors"].AsArray().Count) return Reply.Fail("floor not reached");
			state["Layer"] = Math.Max((int)state["Layer"], layer);
			return Reply.Ok(MazeFloor(state, mapID, layer));
		}

		/// <summary>
		/// A maze battle's ExtData: the award of a won box or monster, which leaves the floor; the
		/// top floor without monsters clears the maze in the mystic maze's round.
		/// </summary>
		JsonObject MazeEnd(Battle b, JsonObject user, JsonObject state, int layer, int index, JsonNode foe)
		{
			JsonObject award = new JsonObject { ["Coins"] = 0, ["Exp"] = 0 };
			JsonObject ext = new JsonObject { ["Award"] = award };
			JsonArray items = state["Floors"][layer - 1].AsArray();
			if (b.Win != 1 || ((int)items[index] != MazeBox && (int)items[index] != MazeMonster)) return ext;
			items[index] = MazePath;
			award["Coins"] = (int)foe["Coins"];
			award["Exp"] = (int)foe["Exp"];
			GiveBonus(user, "Coins_" + (int)foe["Coins"]);
			GiveBonus(user, "Exp_" + (int)foe["Exp"]);
			if (foe["Card"] != null)
			{
				GiveBonus(user, "Card_" + Str(foe["Card"]));
				ext["AwardCards"] = new JsonArray(Str(foe["Card"]));
			}
			JsonArray floors = state["Floors"].AsArray();
			if (!floors[floors.Count - 1].AsArray().Any(i => (int)i == MazeMonster))
			{
				state["Clear"] = 1;
				state["Round"] = (int)Mystic(user)["Round"];
				MysticSubs(user);
			}
			return ext;
		}

		/// <summary>The mazes lit in this round; all lit open the mystic maze for its time.</summary>
		JsonObject MysticSubs(JsonObject user)
		{
			JsonObject mystic = Mystic(user), rule = (JsonObject)MazePart["mystic"];
			JsonObject subs = new JsonObject();
			foreach (JsonNode key in rule["Mazes"].AsArray())
			{
				JsonNode maze = user["Mazes"]?[Str(key)];
				subs[Str(key)] = maze != null && (int)maze["Clear"] == 1 && maze["Round"] != null && (int)maze["Round"] == (int)mystic["Round"] ? 1 : 0;
			}
			if ((long)mystic["Until"] == 0 && subs.All(s => (int)s.Value == 1))
			{
				mystic["Until"] = Now() + (int)rule["Duration"];
				mystic["Buys"] = (int)rule["Buys"];
				LayOut(mystic, MysticMazeID);
			}
			return subs;
		}

		void RegisterMaze()
		{
			Route("maze.php", "Show", req => WithUser(req, user =>
			{
				string mapID = req.Get("MapStageId");
				JsonObject state = OpenMaze(user, mapID);
				if (state == null || mapID == MysticMazeID) return Reply.Fail("this maze is not open");
				return Reply.Ok(new JsonObject
				{
					["Layer"] = (int)state["Layer"], ["Clear"] = (int)state["Clear"], ["FreeReset"] = (int)state["FreeReset"],
					["ResetCash"] = (int)MazePart["resetCash"], ["Name"] = Str(MazeStage(mapID)["Name"]),
				});
			}));
			Route("maze.php", "Info", req => WithUser(req, user => EnterFloor(user, req.Get("MapStageId"), req.Get("Layer"))));
			Route("maze.php", "MysticMazeInfo", req => WithUser(req, user => EnterFloor(user, MysticMazeID, req.Get("Layer"))));

			// A reset is free while free resets are left, then it takes the diamonds ResetCash names.
			Route("maze.php", "Reset", req => WithUser(req, user =>
			{
				string mapID = req.Get("MapStageId");
				JsonObject state = OpenMaze(user, mapID);
				if (state == null || mapID == MysticMazeID) return Reply.Fail("this maze is not open");
				int price = (int)MazePart["resetCash"];
				if ((int)state["FreeReset"] > 0) state["FreeReset"] = (int)state["FreeReset"] - 1;
				else if ((int)user["Cash"] < price) return Reply.Fail("not enough diamonds");
				else user["Cash"] = (int)user["Cash"] - price;
				LayOut(state, mapID);
				return Reply.Ok(new JsonObject());
			}));

			// A battle for a box or monster on a floor reached.
			Route("maze.php", "Battle", req => WithUser(req, user =>
			{
				string mapID = req.Get("MapStageId");
				JsonObject state = OpenMaze(user, mapID);
				int layer, index;
				if (state == null || !int.TryParse(req.Get("Layer"), out layer) || layer < 1 || layer > (int)state["Layer"] || !int.TryParse(req.Get("ItemIndex"), out index))
					return Reply.Fail("floor not reached");
				JsonArray items = state["Floors"][layer - 1].AsArray();
				if (index < 0 || index >= items.Count || ((int)items[index] != MazeBox && (int)items[index] != MazeMonster)) return Reply.Fail("nothing to fight there");
				JsonNode foe = MazePart["mazes"][mapID]["Floors"][layer - 1][(int)items[index] == MazeBox ? "Box" : "Monster"];
				JsonObject group = Group(Str(foe["Name"]), layer, Str(foe["Cards"][0][0]), (int)foe["HP"], foe["Cards"]);
				return StartBattle(user, Group(user), group, req.Get("manual") == "1", b => MazeEnd(b, user, state, layer, index, foe));
			}));
			Route("maze.php", "ManualBattle", req => WithUser(req, user => StepBattle(user, req.Get("battleid"), req.Get("stage"), req.Get("manual") == "1")));

			Route("maze.php", "ShowMysticMaze", req => WithUser(req, user =>
			{
				JsonObject subs = MysticSubs(user);
				JsonObject mystic = Mystic(user), rule = (JsonObject)MazePart["mystic"];
				return Reply.Ok(new JsonObject
				{
					["subMazeInfo"] = subs, ["expire"] = Math.Max(0L, (long)mystic["Until"] - Now()), ["restTime"] = (int)mystic["Buys"],
					["cash"] = Str(rule["Cash"]), ["layer"] = mystic["Layer"] == null ? 1 : (int)mystic["Layer"], ["addTime"] = (int)rule["AddTime"],
				});
			}));

			// More time for the open mystic maze, for diamonds, as many times as the round allows.
			Route("maze.php", "BuyTime", req => WithUser(req, user =>
			{
				JsonObject mystic = Mystic(user), rule = (JsonObject)MazePart["mystic"];
				int price = (int)rule["Cash"];
				if ((long)mystic["Until"] == 0) return Reply.Fail("the mystic maze is closed");
				if ((int)mystic["Buys"] <= 0) return Reply.Fail("no more time to buy");
				if ((int)user["Cash"] < price) return Reply.Fail("not enough diamonds");
				user["Cash"] = (int)user["Cash"] - price;
				mystic["Until"] = (long)mystic["Until"] + (int)rule["AddTime"];
				mystic["Buys"] = (int)mystic["Buys"] - 1;
				return Reply.Ok(new JsonObject { ["restTime"] = (int)mystic["Buys"], ["cash"] = price.ToString() });
			}));

			// A guide's step ("guide_step").
			Route("user.php", "EditFresh", req => WithUser(req, user =>
			{
				string[] part = (req.Get("FreshStep") ?? string.Empty).Split('_');
				int step;
				if (part.Length != 2 || !int.TryParse(part[1], out step)) return Reply.Fail("no such step");
				JsonObject fresh = (JsonObject)(user["FreshStep"] ?? (user["FreshStep"] = new JsonObject()));
				fresh[part[0]] = step;
				return Reply.Ok(new JsonObject());
			}));
		}
	}
}
