using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	/// <summary>The layers the game opens whose screens this program does not hold (PlainLayer views).</summary>
	public class PlainLayerTests
	{
		[Fact]
		public void GameMenuOpensRunesHelpAndMailAndIsRefreshedWhenTheyClose()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				UISystem.Instance.CreateLayer("GameMenu/GameMenu");
				host.Settle(3);
				foreach (string[] entry in new[] { new[] { "OnClickMenuRune", "Menu_Runes" }, new[] { "OnClickHelp", "Menu_Help" }, new[] { "OnClickEmail", "Menu_Mail" } })
				{
					Assert.True(host.Click("UIRoot/GameMenu/" + entry[0]));
					host.Settle(2);
					Assert.True(host.Click("UIRoot/" + entry[1] + "/OnBackButton"));
					host.Settle(2);
					Assert.Null(host.Find("UIRoot/" + entry[1]));
				}
				// A mail that came while the mail layer was open shows on the menu below once it closes.
				host.Click("UIRoot/GameMenu/OnClickEmail");
				user["NewEmail"] = 1;
				UserData.Instance.RequestUserInfo();
				host.Settle(3);
				Assert.Null(host.Find("UIRoot/GameMenu/m_labelNewEmailParent/m_labelNewEmailPrefab(Clone)"));
				host.Click("UIRoot/Menu_Mail/OnBackButton");
				host.Settle(2);
				Assert.NotNull(host.Find("UIRoot/GameMenu/m_labelNewEmailParent/m_labelNewEmailPrefab(Clone)"));
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
