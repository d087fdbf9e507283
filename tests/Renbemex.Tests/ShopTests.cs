/*
 * Plays the shop and recharge screens through their UI, clicking buttons by path, and checks both
 * the labels shown and the player record and orders held in game.Host.Server.Data. Tests enter the
 * lobby, often editing the player's JSON or a goods entry first so a price, star range or balance
 * is set up for the case at hand, then open a layer with Open and drive it with Click, both of
 * which settle frames so requests and layer changes finish. Prices rise with the count of the same
 * goods bought today, which the Today helper writes into the player's ShopBought record. Static
 * configuration changed for one case, such as the platform URL, is put back at once.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	/// <summary>
	/// The shop, the bought cards and the recharge screen as a player meets them. The lobby's shop
	/// button (MainInterface.OnShop, issue 7) opens the layer with CreateLayer; so does this.
	/// </summary>
	public class ShopTests
	{
		/// <summary>
		/// S, C and R end with a slash so child names can be appended; T has none because the card
		/// details layer itself is clicked to move on.
		/// </summary>
		const string S = "UIRoot/UIStore/", C = "UIRoot/UIStoreContinueBuy/", R = "UIRoot/Recharge/", T = "UIRoot/TiptopCardDetails";
		const string Tabs = R + "m_ExUIMenuGroups/m_GridMenuBtns/", Products = R + "m_ExUIMenuGroups/Goods/m_GridGoods/";

		/// <summary>
		/// Creates the layer as the lobby's button does, then settles long enough for it to load
		/// its data.
		/// </summary>
		static void Open(Host host, string path)
		{
			UISystem.Instance.CreateLayer(path);
			host.Settle(15);
		}

		static void Click(Host host, string path)
		{
			// Passing the path as the message names the button when a click finds nothing.
			Assert.True(host.Click(path), path);
			host.Settle(15);
		}

		/// <summary>
		/// The "#n" suffix picks among clones of one name; the tests use #1 for the first goods
		/// tile.
		/// </summary>
		static string Tile(int n, string part = null) { return S + "m_UIGrid/m_GoodsElement(Clone)#" + n + (part == null ? "" : "/" + part); }

		/// <summary>
		/// Returns the server's goods entry itself, so a test's edits change what the server sells;
		/// First throws if the id is absent.
		/// </summary>
		static JsonObject Goods(Host host, string id) { return (JsonObject)host.Server.Data["shop"]["goods"].AsArray().First(g => (string)g["GoodsId"] == id); }

		/// <summary>The goods bought so far today.</summary>
		static JsonObject Today(string goodsId, int count) { return new JsonObject { ["day"] = DateTime.Now.ToString("yyyy-MM-dd"), [goodsId] = count }; }

		static CardInfo Card(string id) { return Singleton<CardDataBase>.Instance.GetCardForID(id); }

		/// <summary>
		/// The first three cards are skipped, so only cards added after entering the lobby are
		/// returned; an empty array means nothing was dealt.
		/// </summary>
		static string[] Dealt(JsonObject user) { return user["Cards"].AsArray().Skip(3).Select(c => (string)c["CardId"]).ToArray(); }

		/// <summary>
		/// Reads coins, cash and ticket labels in that order from the given layer.
		/// </summary>
		static string[] Balances(Host host, string layer) { return new[] { host.Text(layer + "m_labelCoins"), host.Text(layer + "m_labelCash"), host.Text(layer + "m_labelTicket") }; }

		static JsonArray Orders(Host host) { return host.Server.Data["platform"]["orders"].AsArray(); }

		// --- the shop ---

		[Fact]
		public void ShopListsTheGoodsAtTodaysPrice()
		{
			using (Game game = new Game())
			{
				// Two of goods "2" bought today sets up the raised price checked below.
				game.EnterLobby(user => user["ShopBought"] = Today("2", 2));
				Host host = game.Host;
				Open(host, "Store/UIStore");
				Assert.Equal(new[] { "1000", "50", "2" }, Balances(host, S));
				Assert.Equal(new[] { "Bronze Pack", "200", "icon_coin_2" }, new[] { host.Text(Tile(1, "m_labelName")), host.Text(Tile(1, "m_lableNum")), host.Find(Tile(1, "m_spriteGold")).GetComponent<UISprite>().spriteName });
				// 20 diamonds + 10 for each of the two bought today.
				Assert.Equal("40", host.Text(Tile(2, "m_lableNum")));
				Assert.Equal("A card of three to five stars. Bought today: 2.", host.Text(Tile(2, "m_lableTxt")));
				Assert.Equal("Each pack bought today raises the price.", host.Text(Tile(2, "m_lableTime")));
				Assert.Equal("icon_piece_1", host.Find(Tile(3, "m_spriteGold")).GetComponent<UISprite>().spriteName);
				Assert.True(host.Click(S + "OnGUIFragment"));
				host.Settle(2);
				Assert.NotNull(host.Find("UIRoot/MagicCardFragment"));
				Assert.True(host.Click("UIRoot/MagicCardFragment/OnBackButton"));
				host.Settle(2);
				Assert.Null(host.Find("UIRoot/MagicCardFragment"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CoinPackIsBoughtAtOnceItsCardsShownOneByOneThenListed()
		{
			using (Game game = new Game())
			{
				// One coin pack bought earlier puts this one at 250: 1000 - 250 leaves 750, and
				// the next is 200 + 50 × 2 = 300.
				JsonObject user = game.EnterLobby(u => u["ShopBought"] = Today("1", 1));
				Host host = game.Host;
				Open(host, "Store/UIStore");
				Click(host, S + "OnGUIBuy");
				Assert.Equal("Please choose something first.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Click(host, "UIRoot/Alpha_MsgBox/OnClickOK");
				Click(host, Tile(1));
				Click(host, S + "OnGUIBuy");
				// Coin packs need no confirmation box.
				Assert.Null(host.Find("UIRoot/Agree_Cancel_MsgBox"));
				string[] dealt = Dealt(user);
				Assert.Equal(3, dealt.Length);
				Assert.All(dealt, id => Assert.InRange(Card(id).Star, 1, 3));
				foreach (string id in dealt)
				{
					Assert.Equal(Card(id).CardName, host.Text(T + "/Card/m_labelName"));
					Click(host, T);
				}
				Assert.Null(host.Find(T));
				// Names are sorted on both sides because only the set of cards shown is checked,
				// not their order.
				Assert.Equal(dealt.Select(id => Card(id).CardName).OrderBy(n => n), Enumerable.Range(1, 3).Select(i => host.Text(C + "m_UIGrid/m_StoreCard(Clone)#" + i + "/m_labelName")).OrderBy(n => n));
				// 200 coins + 50 for the one bought earlier today.
				Assert.Equal(750, (int)user["Coins"]);
				Assert.Equal(new[] { "750", "50", "2" }, Balances(host, C));
				Assert.Equal(new[] { "750", "50", "2" }, Balances(host, S));
				Assert.Equal("300", host.Text(Tile(1, "m_lableNum")));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void DiamondPackAsksFirstAndDontShowAgainSkipsTheCardsOnBuyingAgain()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				// Raising the pack's minimum star to 5 makes the deal certain, giving the Unicorn
				// card checked below.
				Goods(host, "2")["Pack"]["MinStar"] = 5;
				Open(host, "Store/UIStore");
				Click(host, Tile(2));
				Click(host, S + "OnGUIBuy");
				Assert.Equal("Buy the Gold Pack?", host.Text("UIRoot/Agree_Cancel_MsgBox/m_pobjText"));
				Assert.Equal(50, (int)user["Cash"]);
				Click(host, "UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				Assert.Equal("Unicorn", host.Text(T + "/Card/m_labelName"));
				// Skipping goes straight to the list of bought cards and, for a 5-star card, to
				// the share message box.
				Click(host, T + "/OnGUIClickSkip");
				Assert.Equal("Unicorn", host.Text(C + "m_UIGrid/m_StoreCard(Clone)/m_labelName"));
				Assert.Equal("I just got the 5-star card Unicorn! Join me with my invite code " + (string)user["InviteCode"] + ".", host.Text("UIRoot/SoftBlogMsgBox/m_pobjText"));
				Click(host, "UIRoot/SoftBlogMsgBox/OnClickClose");

				// After the skip, buying again deals without showing the card details layer.
				Click(host, C + "OnGUIContinueBuy");
				Assert.Null(host.Find(T));
				// The first pack costs 20 diamonds and the second 30, one having been bought
				// today, leaving none.
				Assert.Equal(50 - 20 - 30, (int)user["Cash"]);
				Assert.Equal(new[] { "1000", "0", "2" }, Balances(host, C));
				Assert.Equal(new[] { "2002", "2002" }, Dealt(user));
				// Two bought today: 20 + 10 × 2 = 40.
				Assert.Equal("40", host.Text(Tile(2, "m_lableNum")));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void TicketPackAsksFirstAndTakesOnlyATicket()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				Open(host, "Store/UIStore");
				Click(host, Tile(3));
				Click(host, S + "OnGUIBuy");
				Assert.Equal("Buy a magic card with a magic ticket?", host.Text("UIRoot/Agree_Cancel_MsgBox/m_pobjText"));
				Click(host, "UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				Assert.InRange(Card(Dealt(user).Single()).Star, 4, 5);
				Click(host, T);
				// Only the ticket is taken, 2 down to 1; coins and cash stay.
				Assert.Equal(new[] { 1000, 50, 1 }, new[] { (int)user["Coins"], (int)user["Cash"], (int)user["Ticket"] });
				Assert.Equal(new[] { "1000", "50", "1" }, Balances(host, C));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void TooFewDiamondsLeadToTheRechargeScreen()
		{
			using (Game game = new Game())
			{
				// Ten diamonds are below the pack's price of 20.
				game.EnterLobby(user => user["Cash"] = 10);
				Host host = game.Host;
				Open(host, "Store/UIStore");
				Click(host, Tile(2));
				Click(host, S + "OnGUIBuy");
				Assert.Equal("You do not have enough diamonds.", host.Text("UIRoot/Cancel_Buy_MsgBox/m_pobjText"));
				Click(host, "UIRoot/Cancel_Buy_MsgBox/Recharge");
				Assert.Null(host.Find("UIRoot/Cancel_Buy_MsgBox"));
				Assert.Equal("10", host.Text(R + "m_CashNum"));
				Assert.NotNull(host.Find(Tabs + "0PAYPAL_EC"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ServerRefusesAPackThePlayerCanNoLongerPay()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				// Spent since the lobby read the player's coins: the shop still shows 1000.
				user["Coins"] = 150;
				Open(host, "Store/UIStore");
				Click(host, Tile(1));
				Click(host, S + "OnGUIBuy");
				Assert.Null(host.Find(T));
				Assert.Equal(150, (int)user["Coins"]);
				Assert.Empty(Dealt(user));
				Assert.Equal(new[] { "1000", "200" }, new[] { host.Text(S + "m_labelCoins"), host.Text(Tile(1, "m_lableNum")) });
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void GoodsPricedInTwoCurrenciesTakeOnlyTheFirst()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				// Adding a ticket price to the diamond pack shows that only the first currency is
				// charged: cash 50 - 20 = 30, tickets stay 2.
				Goods(host, "2")["Ticket"] = 1;
				Open(host, "Store/UIStore");
				Click(host, Tile(2));
				Click(host, S + "OnGUIBuy");
				Click(host, "UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				Assert.Equal(new[] { 1000, 30, 2 }, new[] { (int)user["Coins"], (int)user["Cash"], (int)user["Ticket"] });
				Assert.Equal(new[] { "1000", "30", "2" }, Balances(host, S));
				Assert.Empty(Engine.Errors);
			}
		}

		// --- recharge ---

		[Fact]
		public void RechargeShowsTheLocalesChannelsAndEachChannelsProducts()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				Open(host, "Store/Recharge");
				Assert.Equal("50", host.Text(R + "m_CashNum"));
				// Tab names are the channel with its position in front, and only active tabs
				// count.
				Assert.Equal(new[] { "0PAYPAL_EC", "1GOOGLE_IAP", "2XSOLLA", "3YEEPAY_WEB" }, host.Find(Tabs.TrimEnd('/')).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
				Assert.Equal("60 diamonds for 0.99 US dollars", host.Text(Products + "0_Goods/m_labelDescribe"));
				Click(host, Tabs + "1GOOGLE_IAP");
				Assert.Equal(new[] { "300 gems", "USD4.99" }, new[] { host.Text(Products + "0_Goods/m_labelName"), host.Text(Products + "0_Goods/m_labelPrice") });
				Assert.Null(host.Find(Products + "1_Goods"));
				Click(host, Tabs + "3YEEPAY_WEB");
				// Card products are numbered from 12 under this channel.
				Assert.Equal("China Mobile card", host.Text(Products + "12_Goods/m_labelName"));
				Assert.Equal("100 diamonds for 10 yuan", host.Text(Products + "14_Goods/m_labelDescribe"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void WebPayOpensThePayPageForTheChosenProduct()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				Open(host, "Store/Recharge");
				Click(host, R + "OnBuy");
				Assert.Equal("Please choose something first.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Click(host, "UIRoot/Alpha_MsgBox/OnClickOK");
				Click(host, Products + "0_Goods");
				Click(host, R + "OnBuy");
				// The page address carries the device id, the player's Uid and the chosen
				// product's channel and build settings.
				Assert.Contains("pp/pay.do?udid=" + GameClient.Instance.UDID + "&gameRoleId=" + (string)user["Uid"] + "&userName=", NativePlatform.WebPages.Single());
				Assert.Contains("&gameName=renbemex&productId=gems_60&payment_channel=Paypal&clientType=UnityAndroid&releaseChannel=Apple", NativePlatform.WebPages.Single());
				Assert.Null(host.Find("UIRoot/Alpha_MsgBox"));
				Assert.Equal(50, (int)user["Cash"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CardPayTakesTheCardAndShowsItUnpaid()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				Open(host, "Store/Recharge");
				Click(host, Tabs + "3YEEPAY_WEB");
				Click(host, Products + "12_Goods");
				Click(host, R + "OnBuy");
				Click(host, R + "m_yiBaoUI/OnYiBaoPayOk");
				// The first confirm is pressed with the fields still empty; the value field's
				// placeholder is checked before typing.
				Assert.Equal("Enter the card's value", host.Find(R + "m_yiBaoUI/m_InputValue").GetComponent<UIInput>().defaultText);
				Assert.True(host.Type(R + "m_yiBaoUI/m_InputValue", "50"));
				Assert.True(host.Type(R + "m_yiBaoUI/m_InputAcc", "1234567890"));
				Assert.True(host.Type(R + "m_yiBaoUI/m_InputPwd", "secret"));
				Click(host, R + "m_yiBaoUI/OnYiBaoPayOk");
				Assert.Equal("The payment has not been made.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				JsonNode order = Orders(host).Single();
				Assert.Equal(new[] { "gems_100", "1234567890", "50", "unpaid" }, new[] { (string)order["productId"], (string)order["cardNo"], (string)order["amount"], (string)order["state"] });
				// The password typed must appear nowhere in the stored order.
				Assert.DoesNotContain("secret", order.ToJsonString());
				Assert.Equal(50, (int)user["Cash"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void UnpaidStorePurchaseLeavesTheDiamondsAsTheyWere()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				Open(host, "Store/Recharge");
				Click(host, Tabs + "1GOOGLE_IAP");
				Click(host, Products + "0_Goods");
				Click(host, R + "OnBuy");
				Assert.Equal("The payment was not made.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				// Asking for user info again shows the cash the server holds after the unpaid
				// purchase.
				UserData.Instance.RequestUserInfo();
				host.Settle(3);
				Assert.Equal("50", host.Text(R + "m_CashNum"));
				Assert.Equal(50, (int)user["Cash"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void MasterLoginHandsRechargeToTheChannelsOwnPay()
		{
			using (Game game = new Game())
			{
				Host host = game.Host;
				GameClient.Instance.m_LoginType = GameClient.LoginType.Login_Master;
				// Forty frames let the logo scene load before it is clicked.
				host.Frames(40);
				host.Click("LogoScene");
				host.Settle(5);
				host.Find("UIRoot/LoginRegister").SendMessage("PTMReadFileCallback", "{\"Platform\":\"Android\",\"Channel\":\"TXWY\",\"Master\":\"http://127.0.0.1:8080/\",\"Plat\":\"txwy\",\"Language\":\"en\"}");
				host.Settle(3);
				Click(host, "UIRoot/LoginRegister/OnClickAccountLogin");
				host.Type("UIRoot/SetNickUI/m_objName", "Eve");
				Click(host, "UIRoot/SetNickUI/OnClickStart");
				// Waits in steps of 30 frames, at most 30 times, until the main level has loaded.
				for (int i = 0; i < 30 && Application.loadedLevelName != "main"; i++) host.Settle(30);
				UserData.Instance.RequestUserInfo();
				host.Settle(3);

				Open(host, "Store/Recharge");
				Assert.Null(host.Find(R.TrimEnd('/')));
				Assert.Empty(Orders(host));
				// The new account is the one that is not "5001"; its cash is still 50.
				Assert.Equal(50, (int)host.Server.Users.Single(u => u.Key != "5001").Value["Cash"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void XsollaButtonOrdersAndOpensItsPayPageOnTheRussianBuild()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				Open(host, "Store/Recharge");
				Click(host, R + "xsollaPay");
				// Before the language is switched to Russian, the button makes no order.
				Assert.Empty(Orders(host));
				GameClient.Instance.m_strLanguage = "ru";
				Click(host, R + "xsollaPay");
				JsonNode order = Orders(host).Single();
				Assert.Equal(new[] { "XSOLLA", (string)user["Uid"], "unpaid" }, new[] { (string)order["payChannel"], (string)order["gameRoleId"], (string)order["state"] });
				Assert.Equal("http://127.0.0.1:8080/pp/pay.do?pay_id=" + (string)order["pay_id"], NativePlatform.WebPages.Single());
				Assert.Null(host.Find("UIRoot/Alpha_MsgBox"));
				Assert.Equal(50, (int)user["Cash"]);
				// With the platform server out of reach the order fails, and the player is told.
				string platform = Renbemex.PPConfigs.PP_SERVER_URL;
				// Port 1 is taken as unreachable; the static URL is put back right after the click
				// because every later request reads it.
				Renbemex.PPConfigs.PP_SERVER_URL = "http://127.0.0.1:1/pp/httpService.do";
				Click(host, R + "xsollaPay");
				Renbemex.PPConfigs.PP_SERVER_URL = platform;
				Assert.Equal("The payment was not made.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Assert.Single(NativePlatform.WebPages);
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
