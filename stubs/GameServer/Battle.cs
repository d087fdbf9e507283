// Stand-in for the game's servers, the battle part: a battle between two card groups, fought round
// by round from the cards' attack, life and wait, in the reply form the battle screen reads
// ({BattleId, AttackPlayer, DefendPlayer, Win, Battle: rounds, ExtData}); a manual battle stops
// when the attacker's cards are ready and goes on with those the player chose. A finished battle
// is kept as a video at the URL VideoUrl names. Each part that starts a battle calls StartBattle
// with its two sides (Group) and its ExtData (what the end brings), and answers its manual steps
// with StepBattle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		/// <summary>A battle ends with the defender's win after this many rounds.</summary>
		const int MaxRounds = 50;

		// The actions of a round, as the battle screen's Action plays them.
		const int OpWaiting = 1010, OpCountdown = 1020, OpFight = 1030, OpAttack = 1040, OpDie = 1050;

		public sealed class BattleCard
		{
			public string UUID;
			public int Attack, HP, Wait;
		}

		/// <summary>One side: its player's life, and its cards in the deck, the hand and the battlefield.</summary>
		public sealed class BattleSide
		{
			public int HP;
			public List<BattleCard> Deck = new List<BattleCard>(), Hand = new List<BattleCard>(), Field = new List<BattleCard>();
			public int Alive { get { return Deck.Count + Hand.Count + Field.Count; } }
		}

		public sealed class Battle
		{
			public string Id;
			/// <summary>The user who fights it and may step it, null for one fought without a player.</summary>
			public JsonObject User;
			public JsonObject AttackPlayer, DefendPlayer;
			public BattleSide[] Sides;
			public int Round = 1, Turn;
			public bool Manual, Waiting;
			/// <summary>0 under way, 1 the attacker won, 2 the defender won.</summary>
			public int Win;
			public JsonArray Rounds = new JsonArray();
			public int Sent;
			/// <summary>The ExtData of each reply; the outcome is applied when Win is no longer 0.</summary>
			public Func<Battle, JsonObject> End;
		}

		readonly Dictionary<string, Battle> m_battles = new Dictionary<string, Battle>();
		/// <summary>The finished battles' videos by id, kept with the state.</summary>
		JsonObject Videos { get { return (JsonObject)(Data["videos"] ?? (Data["videos"] = new JsonObject())); } }

		void RegisterBattle()
		{
			Route("battle.php", "Video", req =>
			{
				JsonNode video = Videos[req.Get("BattleId") ?? string.Empty];
				return video != null ? Reply.Ok(video.DeepClone()) : Reply.Fail("no such battle");
			});
		}

		/// <summary>The address of a finished battle's video, as the client asks for it.</summary>
		public string VideoUrl(string battleId)
		{
			return "http://127.0.0.1:" + (int)Settings()["port"] + "/battle.php?do=Video&BattleId=" + battleId;
		}

		/// <summary>The user's default deck as a card group, led by the user.</summary>
		public JsonObject Group(JsonObject user)
		{
			JsonNode deck = List(user, "Groups").FirstOrDefault(g => Str(g["GroupId"]) == Str(user["DefaultGroup"]));
			JsonArray cards = deck == null ? new JsonArray() : Pick(user, "Cards", "UserCardId", deck["UserCardIds"]);
			return new JsonObject
			{
				["Uid"] = Str(user["Uid"]), ["NickName"] = Str(user["NickName"]), ["Level"] = (int)user["Level"], ["Avatar"] = Str(user["Avatar"]),
				["Sex"] = Str(user["Sex"]), ["HP"] = (int)user["HP"],
				["Cards"] = new JsonArray(cards.Select(c => (JsonNode)new JsonArray(Str(c["CardId"]), (int)c["Level"])).ToArray()),
			};
		}

		/// <summary>A card group of the data: its leader's name, level, head card and life, and its cards as [card id, level].</summary>
		public static JsonObject Group(string nickName, int level, string avatar, int hp, JsonNode cards)
		{
			return new JsonObject
			{
				["Uid"] = string.Empty, ["NickName"] = nickName, ["Level"] = level, ["Avatar"] = avatar, ["Sex"] = "0", ["HP"] = hp, ["Cards"] = cards.DeepClone(),
			};
		}

		/// <summary>Fights the attacker's group against the defender's up to the first manual step or the end; end gives each reply's ExtData, and what the battle brings once it is over.</summary>
		public Reply StartBattle(JsonObject user, JsonObject attacker, JsonObject defender, bool manual, Func<Battle, JsonObject> end)
		{
			Battle b = new Battle { Id = "b" + NewId(), User = user, Manual = manual, End = end };
			b.AttackPlayer = Player(attacker, "atk");
			b.DefendPlayer = Player(defender, "def");
			b.Sides = new[] { Side(b.AttackPlayer), Side(b.DefendPlayer) };
			m_battles[b.Id] = b;
			Run(b, null);
			return Reply.Ok(Answer(b));
		}

		/// <summary>Goes on with a battle waiting for the user's step: the chosen cards (UUIDs, comma separated) enter, or every ready one when not manual.</summary>
		public Reply StepBattle(JsonObject user, string battleId, string cards, bool manual)
		{
			Battle b;
			if (!m_battles.TryGetValue(battleId ?? string.Empty, out b) || b.User != user || !b.Waiting) return Reply.Fail("no battle waits for a step");
			b.Manual = manual;
			Run(b, (cards ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries));
			return Reply.Ok(Answer(b));
		}

		JsonObject Player(JsonObject group, string side)
		{
			JsonObject player = (JsonObject)group.DeepClone();
			int n = 0;
			player["Cards"] = new JsonArray(group["Cards"].AsArray().Select(c =>
			{
				JsonNode info = Data["cards"].AsArray().First(i => Str(i["CardId"]) == Str(c[0]));
				int level = Math.Min((int)c[1], info["AttackArray"].AsArray().Count - 1);
				return (JsonNode)new JsonObject
				{
					["UUID"] = side + "_" + ++n, ["CardId"] = Str(c[0]), ["Level"] = level,
					["Attack"] = (int)info["AttackArray"][level], ["HP"] = (int)info["HpArray"][level], ["Wait"] = int.Parse(Str(info["Wait"])),
				};
			}).ToArray());
			return player;
		}

		static BattleSide Side(JsonObject player)
		{
			BattleSide side = new BattleSide { HP = (int)player["HP"] };
			foreach (JsonNode c in player["Cards"].AsArray())
				side.Deck.Add(new BattleCard { UUID = Str(c["UUID"]), Attack = (int)c["Attack"], HP = (int)c["HP"], Wait = (int)c["Wait"] });
			return side;
		}

		static JsonObject Op(int opp, string uuid) { return new JsonObject { ["Opp"] = opp, ["UUID"] = uuid }; }

		/// <summary>
		/// Plays turns, the attacker's then the defender's in each round: the hand counts down, a card
		/// is drawn to wait, the ready cards enter the battlefield and each card there strikes the card
		/// across from it, or the other player when there is none. Chosen names the cards of a turn
		/// that stopped for a manual step.
		/// </summary>
		void Run(Battle b, string[] chosen)
		{
			while (b.Win == 0)
			{
				BattleSide me = b.Sides[b.Turn], foe = b.Sides[1 - b.Turn];
				JsonArray opps = new JsonArray();
				b.Rounds.Add(new JsonObject { ["Round"] = b.Round, ["isAttack"] = b.Turn == 0, ["Opps"] = opps });
				if (chosen == null)
				{
					foreach (BattleCard c in me.Hand)
					{
						c.Wait = Math.Max(0, c.Wait - 1);
						opps.Add(new JsonObject { ["Opp"] = OpCountdown, ["UUID"] = c.UUID, ["Wait"] = c.Wait });
					}
					if (me.Deck.Count > 0)
					{
						BattleCard c = me.Deck[0];
						me.Deck.RemoveAt(0);
						me.Hand.Add(c);
						opps.Add(new JsonObject { ["Opp"] = OpWaiting, ["UUID"] = c.UUID, ["Wait"] = c.Wait });
					}
					b.Waiting = b.Manual && b.Turn == 0 && me.Hand.Any(c => c.Wait == 0);
					if (b.Waiting) return;
				}
				foreach (BattleCard c in me.Hand.Where(c => c.Wait == 0 && (chosen == null || !b.Manual || chosen.Contains(c.UUID))).ToList())
				{
					me.Hand.Remove(c);
					me.Field.Add(c);
					opps.Add(Op(OpFight, c.UUID));
				}
				chosen = null;
				b.Waiting = false;
				for (int slot = 0; slot < me.Field.Count && b.Win == 0; slot++)
				{
					BattleCard c = me.Field[slot];
					BattleCard target = slot < foe.Field.Count ? foe.Field[slot] : null;
					opps.Add(new JsonObject { ["Opp"] = OpAttack, ["UUID"] = c.UUID, ["Target"] = target == null ? (b.Turn == 0 ? "def" : "atk") : target.UUID, ["Value"] = c.Attack });
					if (target == null)
					{
						foe.HP -= c.Attack;
						if (foe.HP <= 0) b.Win = b.Turn + 1;
					}
					else if ((target.HP -= c.Attack) <= 0)
					{
						foe.Field.Remove(target);
						opps.Add(Op(OpDie, target.UUID));
					}
				}
				if (b.Win != 0) break;
				b.Turn = 1 - b.Turn;
				if (b.Turn == 0 && ++b.Round > MaxRounds) b.Win = 2;
			}
			Videos[b.Id] = new JsonObject
			{
				["BattleId"] = b.Id, ["AttackPlayer"] = b.AttackPlayer.DeepClone(), ["DefendPlayer"] = b.DefendPlayer.DeepClone(),
				["Win"] = b.Win, ["Battle"] = b.Rounds.DeepClone(), ["ExtData"] = new JsonObject(),
			};
		}

		/// <summary>The reply: the rounds not sent yet.</summary>
		static JsonObject Answer(Battle b)
		{
			JsonObject ext = b.End == null ? new JsonObject() : b.End(b);
			JsonObject reply = new JsonObject
			{
				["BattleId"] = b.Id, ["AttackPlayer"] = b.AttackPlayer.DeepClone(), ["DefendPlayer"] = b.DefendPlayer.DeepClone(), ["Win"] = b.Win,
				["Battle"] = new JsonArray(b.Rounds.Skip(b.Sent).Select(r => r.DeepClone()).ToArray()), ["ExtData"] = ext,
			};
			b.Sent = b.Rounds.Count;
			return reply;
		}
	}
}
