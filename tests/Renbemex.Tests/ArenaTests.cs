using System;
using System.Linq;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class ArenaTests
	{
		const string Free = "UIRoot/FreeBattle/";
		const string Rank = "UIRoot/RankBattle/";
		const string List = "UIRoot/ThieveList/";
		const string War = "UIRoot/ThieveWar/";

		/// <summary>The lobby's arena and thief buttons open these (MainInterface.OnClickArenan and OnClickThieveWar, still to land with the chat).</summary>
		static void Open(Host host, string path)
		{
			UISystem.Instance.CreateLayer(path);
			host.Settle(3);
		}

		static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		/// <summary>A deck of three level-10 unicorns and a long life: it beats every player of the data.</summary>
		static void StrongDeck(JsonObject user)
		{
			JsonArray cards = user["Cards"].AsArray();
			for (int i = 0; i < 3; i++) cards.Add(new JsonObject { ["UserCardId"] = (10 + i).ToString(), ["CardId"] = "2002", ["Level"] = 10, ["Exp"] = 0, ["Evolution"] = 0, ["SkillNew"] = "", ["WashTime"] = 0 });
			user["Groups"][0]["UserCardIds"] = new JsonArray("10", "11", "12");
			user["HP"] = 50000;
		}

		/// <summary>A thief of the kind TypeID ("2" mystic, "4" elite), found by Alice, with that life left and fleeing in that many seconds (below 0: fled).</summary>
		static JsonObject Thief(string id, string typeId, int hp, long flee)
		{
			return new JsonObject
			{
				["ID"] = id, ["Type"] = typeId == "2" ? 1 : 2, ["TypeID"] = typeId, ["HP"] = hp, ["HPMax"] = 1200, ["Round"] = 0, ["FleeTime"] = (int)flee, ["FleeAt"] = Now() + flee,
				["Status"] = 1, ["NickName"] = "Alice", ["LastAttackerName"] = "", ["Avatar"] = "0", ["Sex"] = "1", ["Cards"] = new JsonArray(new JsonArray("4002", 0)),
			};
		}

		/// <summary>Plays the battle to its result box and closes it.</summary>
		static void Fight(Host host)
		{
			MapStageTests.Fight(host);
			host.Click("UIRoot/Battle_Result_MsgBox/OnClickOK");
			host.Settle(3);
		}

		[Fact]
		public void ArenaHubOpensEachMode()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				Open(host, "Arena/Arena");
				// The tournament's button (OnClickMelleBattle) opens the view of issue 17.
				string[,] modes = { { "OnClickFreeBattle", "FreeBattle" }, { "OnClickRankBattle", "RankBattle" }, { "OnClickLegionsBattle", "LegionsBattle" } };
				for (int i = 0; i < modes.GetLength(0); i++)
				{
					Assert.True(host.Click("UIRoot/Arena/" + modes[i, 0]));
					host.Settle(3);
					GameObject layer = host.Find("UIRoot/" + modes[i, 1]);
					Assert.NotNull(layer);
					UISystem.Instance.Backward(layer);
					host.Frames(1);
				}
				host.Click("UIRoot/Arena/OnBackButton");
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/Arena"));
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
