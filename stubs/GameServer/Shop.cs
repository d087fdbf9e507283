// Stand-in for the game's servers, the shop part: the goods (data.json's "shop"), the packs bought
// with coins, diamonds or tickets at base + Add × the number bought today, their cards dealt from
// the card catalogue into the player's cards; and the passport's prepaid-card pay, which makes an
// order that stays unpaid, as all billing here does.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		static readonly string[] s_currencies = { "Coins", "Cash", "Ticket" };

		/// <summary>How many of the goods the user has bought today (the count starts again each day).</summary>
		static JsonObject Bought(JsonObject user)
		{
			string today = DateTime.Now.ToString("yyyy-MM-dd");
			JsonObject bought = user["ShopBought"] as JsonObject;
			if (bought == null || Str(bought["day"]) != today) user["ShopBought"] = bought = new JsonObject { ["day"] = today };
			return bought;
		}

		static int Count(JsonObject user, string goodsId)
		{
			JsonNode n = Bought(user)[goodsId];
			return n == null ? 0 : (int)n;
		}

		/// <summary>The currency of the goods: the first of coins, diamonds and tickets with a price, as the shop's tile shows it.</summary>
		static string Currency(JsonNode goods)
		{
			return s_currencies.FirstOrDefault(c => (int)goods[c] > 0);
		}

		/// <summary>Cards of the pack's stars, drawn from the catalogue.</summary>
		string[] Deal(JsonNode pack)
		{
			int min = (int)pack["MinStar"], max = (int)pack["MaxStar"];
			JsonNode[] pool = Data["cards"].AsArray().Where(c => (int)c["Star"] >= min && (int)c["Star"] <= max).ToArray();
			return Enumerable.Range(0, (int)pack["Cards"]).Select(i => Str(pool[Random.Shared.Next(pool.Length)]["CardId"])).ToArray();
		}

		void RegisterShop()
		{
			Route("shop.php", "GetGoods", req => WithUser(req, user => Reply.Ok(new JsonArray(Part("shop")["goods"].AsArray().Select(g =>
			{
				JsonObject goods = new JsonObject();
				foreach (string key in new[] { "GoodsId", "Name", "Content", "ExtraContent", "Coins", "Cash", "Ticket", "Add" })
					if (g[key] != null) goods[key] = g[key].DeepClone();
				goods["Count"] = Count(user, Str(g["GoodsId"]));
				return (JsonNode)goods;
			}).ToArray()))));

			Route("shop.php", "Buy", req => WithUser(req, user =>
			{
				string id = req.Get("GoodsId");
				JsonNode goods = Part("shop")["goods"].AsArray().FirstOrDefault(g => Str(g["GoodsId"]) == id);
				if (goods == null) return Reply.Fail("no such goods");
				string currency = Currency(goods);
				int price = currency == null ? 0 : (int)goods[currency] + (int)goods["Add"] * Count(user, id);
				if (currency != null && (int)user[currency] < price) return Reply.Fail("not enough " + currency);
				if (currency != null) user[currency] = (int)user[currency] - price;
				Bought(user)[id] = Count(user, id) + 1;
				string[] cards = Deal(goods["Pack"]);
				JsonArray owned = List(user, "Cards");
				int next = owned.Select(c => int.Parse(Str(c["UserCardId"]))).DefaultIfEmpty(0).Max();
				foreach (string cardId in cards)
					owned.Add(new JsonObject { ["UserCardId"] = (++next).ToString(), ["CardId"] = cardId, ["Level"] = 0, ["Exp"] = 0, ["Evolution"] = 0, ["SkillNew"] = "", ["WashTime"] = 0 });
				return Reply.Ok(string.Join("_", cards));
			}));

			// A prepaid card for a product of the game's card channel: the order is made and stays unpaid.
			Route("pp/httpService.do", "yiBaoPay", req =>
			{
				string productId = Para(req, "productId");
				JsonNode product = Channels(Para(req, "gameName")).Where(c => Str(c["payType"]) == "card")
					.SelectMany(c => c["products"].AsArray()).FirstOrDefault(p => Str(p["productId"]) == productId);
				if (product == null) return PassportReply("90202");
				JsonArray orders = Part("platform")["orders"].AsArray();
				string payId = "P" + (100001 + orders.Count);
				orders.Add(new JsonObject
				{
					["pay_id"] = payId, ["payChannel"] = "YEEPAY", ["udid"] = Para(req, "udid"), ["productId"] = productId, ["cardNo"] = Para(req, "cardNo"),
					["amount"] = Para(req, "amount"), ["price"] = Str(product["productDefaultPrice"]), ["state"] = "unpaid",
				});
				return PassportReply("90301", new JsonObject { ["pay_id"] = payId, ["state"] = "unpaid" });
			});
		}
	}
}
