// Stand-in for the game's servers, the lobby part: the player's cards, decks, runes, thieves and
// legion, the activity list, the avatar and nickname changes, the update notes, and the
// playground server's state. The seed of a new player is data.json's "newUser"; the rest is
// data.json's "lobby".
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		JsonObject Lobby { get { return Part("lobby"); } }

		static JsonArray List(JsonObject user, string key) { return (JsonArray)(user[key] ?? (user[key] = new JsonArray())); }

		/// <summary>The entries of the user's list whose id (key) the ids name, in the list's order.</summary>
		static JsonArray Pick(JsonObject user, string list, string key, JsonNode ids)
		{
			string[] wanted = ids.AsArray().Select(id => Str(id)).ToArray();
			return new JsonArray(List(user, list).Where(e => wanted.Contains(Str(e[key]))).Select(e => e.DeepClone()).ToArray());
		}

		void RegisterLobby()
		{
			Route("card.php", "GetUserCards", req => WithUser(req, user => Reply.Ok(new JsonObject { ["Cards"] = List(user, "Cards").DeepClone() })));
			Route("rune.php", "GetUserRunes", req => WithUser(req, user => Reply.Ok(new JsonObject { ["Runes"] = List(user, "Runes").DeepClone() })));
			Route("card.php", "GetCardGroup", req => WithUser(req, user => Reply.Ok(new JsonObject
			{
				["Groups"] = new JsonArray(List(user, "Groups").Select(g => (JsonNode)new JsonObject
				{
					["GroupId"] = Str(g["GroupId"]),
					["UserCardInfo"] = Pick(user, "Cards", "UserCardId", g["UserCardIds"]),
					["UserRuneInfo"] = Pick(user, "Runes", "UserRuneId", g["UserRuneIds"]),
				}).ToArray()),
			})));
			Route("arena.php", "GetThieves", req => WithUser(req, user => Reply.Ok(new JsonObject { ["Thieves"] = Thieves(user), ["Countdown"] = ThievesCountdown(user) })));
			Route("legion.php", "GetUserLegion", req => WithUser(req, user =>
				Reply.Ok(user["Legion"] == null ? new JsonObject { ["LegionId"] = 0, ["LegionName"] = string.Empty, ["StrengExpAdd"] = 0 } : user["Legion"].DeepClone())));
			Route("activity.php", "ActivityInfo", req => WithUser(req, user =>
				Reply.Json(new JsonObject { ["status"] = 1, ["data"] = Lobby["activities"].DeepClone(), ["servertime"] = DateTime.Now.ToString("yyyy-M-d-H-m-s") })));
			Route("user.php", "GetBackGround", req => WithUser(req, user => Reply.Ok(new JsonObject())));

			// A head picture is the default one ("0") or a card the player owns.
			Route("card.php", "GetAvatarCardids", req => WithUser(req, user =>
				Reply.Ok(new JsonObject { ["CardIds"] = new JsonArray(List(user, "Cards").Select(c => Str(c["CardId"])).Distinct().Select(id => (JsonNode)id).ToArray()) })));
			Route("user.php", "EditAvatar", req => WithUser(req, user =>
			{
				string avatar = req.Get("Avatar") ?? string.Empty;
				if (avatar != "0" && !List(user, "Cards").Any(c => Str(c["CardId"]) == avatar)) return Reply.Fail("no such card");
				user["Avatar"] = avatar;
				return Reply.Ok(new JsonObject());
			}));

			// A new name costs the diamonds GetChangeNickCash names.
			Route("user.php", "GetChangeNickCash", req => WithUser(req, user => Reply.Ok(new JsonObject { ["Cash"] = (int)Lobby["changeNickCash"] })));
			Route("user.php", "ChangeNick", req => WithUser(req, user =>
			{
				string nick = (req.Get("NickName") ?? string.Empty).Trim();
				int price = (int)Lobby["changeNickCash"];
				if (nick.Length == 0) return Reply.Fail("empty nickname");
				if (Users.Any(u => Str(u.Value["NickName"]) == nick && u.Value != user)) return Reply.Fail("nickname taken");
				if ((int)user["Cash"] < price) return Reply.Fail("not enough diamonds");
				user["Cash"] = (int)user["Cash"] - price;
				user["NickName"] = nick;
				return Reply.Ok(new JsonObject());
			}));

			Route("record.php", "GetUpdateRecords", req => WithUser(req, user => Reply.Ok(new JsonObject { ["UpdateRecords"] = Lobby["updateRecords"].DeepClone() })));

			// The playground's own server answers {"ret":0,...}; "stat" "0" while it is closed.
			Route("playground.php", "GetState", req => Reply.Json(new JsonObject { ["ret"] = 0, ["stat"] = Str(Lobby["playground"]) }));
		}
	}
}
