/*
 * Checks that the logo scene shows the version line, leaves out the contact line for Russian, and
 * loads the login scene on a tap only once the fade-in has run.
 */
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class LogoTests
	{
		[Fact]
		public void LogoShowsVersionAndTapAfterFadeInLoadsLogin()
		{
			using (Game game = new Game())
			{
				game.Host.Frames(1);
				Assert.Equal("ver: 1.0.0 Build: 20261214\nContact: support@localhost", game.Host.Text("LogoScene/m_pobjVersion"));
				// After one frame the fade-in has not ended, so the tap is refused.
				Assert.False(game.Host.Click("LogoScene"));
				game.Host.Frames(40);
				Assert.True(game.Host.Click("LogoScene"));
				game.Host.Frames(1);
				Assert.Equal("login", Application.loadedLevelName);
				Assert.Null(game.Host.Find("LogoScene"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void RussianLogoLeavesOutContact()
		{
			using (Game game = new Game())
			{
				GameClient.Instance.m_strLanguage = "ru";
				game.Host.Frames(1);
				Assert.Equal("ver: 1.0.0 Build: 20261214", game.Host.Text("LogoScene/m_pobjVersion"));
			}
		}
	}
}
