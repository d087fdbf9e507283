/*
 * Runs the update scene end to end against a local server. StartUpdate clears the catalogue
 * singletons and points the client at the server. It then requests the cdnurl reply, lets the test
 * change the server, and loads "update". RunUpdate steps frames until that scene ends or shows a
 * message box. The other tests call the catalogues' Refresh directly, then clear the singletons
 * again to act as a restart that must read what was saved.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using ServerStandIn;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class UpdateTests
	{
		/// <summary>
		/// What the login leaves, then scene update: the game server's address, one reply naming the
		/// data version, and the catalogues as a fresh start reads them. Then the server changes as
		/// the test says, before scene update loads.
		/// </summary>
		static void StartUpdate(Host host, System.Action then = null)
		{
			// Cleared first so the update scene finds the catalogues unloaded, as on a new start.
			FreshCatalogues();
			// Requests are relative paths such as "login.php?...", so the host needs the trailing
			// slash.
			GameClient.Instance.m_strHost = "http://127.0.0.1:" + (int)Server.Settings()["port"] + "/";
			HttpClient.Instance.Request("login.php?do=cdnurl", null, delegate(Response ret)
			{
				// Runs after the cdnurl reply and before the scene loads, so a change made here,
				// such as Unreachable, only affects requests the update scene makes.
				if (then != null) then();
				GameClient.Instance.LoadScene("update");
			});
			// Tests assert loadedLevelName is "update" right after this, so three steps are enough
			// for the reply and the scene load.
			host.Settle(3);
		}

		/// <summary>The catalogues as the next start of the game makes them, from what it saved.</summary>
		static void FreshCatalogues()
		{
			// Sets the private static m_pobjInstance of Singleton<T> to null for each of the five
			// types, so the next Instance access builds a new object from saved data.
			foreach (Type t in new[] { typeof(CardDataBase), typeof(MapDataBase), typeof(RuneDataBase), typeof(SkillDataBase), typeof(LegionSetting) })
				typeof(Singleton<>).MakeGenericType(t).GetField("m_pobjInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>The server can no longer be reached.</summary>
		static void Unreachable()
		{
			// Port 0 makes the system pick a free port; stopping the listener leaves that port
			// with nothing listening, so requests to it fail.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			GameClient.Instance.m_strHost = "http://127.0.0.1:" + port + "/";
		}

		/// <summary>Runs frames while scene update is up; the rate label it showed last.</summary>
		static string RunUpdate(Host host)
		{
			// Looked up while update is still loaded, because the loop may end with another scene
			// up.
			UILabel rate = host.Find("UIRoot/UpdateUI/m_pobjRate").GetComponent<UILabel>();
			// Stops after 300 frames, when the scene leaves "update", or when a message box
			// appears on failure.
			for (int i = 0; i < 300 && Application.loadedLevelName == "update" && host.Find("UIRoot/Alpha_MsgBox") == null; i++) host.Settle(1);
			return rate.text;
		}

		[Fact]
		public void FirstStartDownloadsDataAndPatchesThenLoadsMain()
		{
			using (Game game = new Game())
			{
				StartUpdate(game.Host);
				Assert.Equal("update", Application.loadedLevelName);
				Assert.Equal("100%", RunUpdate(game.Host));
				Assert.Equal("main", Application.loadedLevelName);
				Assert.Equal("Unicorn", Singleton<CardDataBase>.Instance.GetCardForID("2002").CardName);
				Assert.Equal("Lost Maze", Singleton<MapDataBase>.Instance.GetStageData("5").Name);
				Assert.Equal("Tide", Singleton<RuneDataBase>.Instance.GetRuneForID("3").RuneName);
				Assert.Equal("Fireball", Singleton<SkillDataBase>.Instance.GetSkillData("103").Name);
				Assert.True(Singleton<LegionSetting>.Instance.IsLoaded);
				Assert.True(Caching.IsVersionCached("patch_android_2.patch", 1));
				// After the update the client's local data version reads 2.
				Assert.Equal(2, GameClient.Instance.LocalHttpVersion);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SecondStartWithCurrentCacheSkipsDownloadsAndLoadsPatchedAssets()
		{
			// A fresh directory per run, shared by both boots, so the second start sees what the
			// first saved.
			string dir = Path.Combine(Path.GetTempPath(), "renbemex-test-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (Host host = Host.Boot(dir, 0))
				{
					StartUpdate(host);
					RunUpdate(host);
					Assert.Equal("main", Application.loadedLevelName);
				}
				using (Host host = Host.Boot(dir, 0))
				{
					// With the server unreachable after the cdnurl reply, reaching main shows the
					// update ran on the first run's cache alone.
					StartUpdate(host, Unreachable);
					RunUpdate(host);
					Assert.Equal("main", Application.loadedLevelName);
					Assert.Equal("Imp", Singleton<CardDataBase>.Instance.GetCardForID("4002").CardName);
					UnityEngine.Object patched = null, local = null;
					// Load answers through callbacks, so host.Frames(3) lets them run before the
					// asserts.
					ResourceSystem.Load("Language/last_name_en", typeof(TextAsset), asset => patched = asset);
					ResourceSystem.Load("Imgs/Cards/Img/img_maxCard_1001", typeof(Texture2D), asset => local = asset);
					host.Frames(3);
					Assert.Equal("[\"Smith\",\"Brown\",\"Wilson\"]", ((TextAsset)patched).text);
					Assert.IsType<Texture2D>(local);
					Assert.Empty(Engine.Errors);
				}
			}
			finally
			{
				// Only IOException is ignored, so a locked file does not fail the test.
				try { Directory.Delete(dir, true); } catch (IOException) { }
			}
		}

		[Fact]
		public void TheWindowsEditorUpdatesAndStartsAgainOnItsCache()
		{
			using (Game game = new Game())
			{
				Application.platform = RuntimePlatform.WindowsEditor;
				StartUpdate(game.Host);
				RunUpdate(game.Host);
				Assert.Equal("main", Application.loadedLevelName);
				game.Restart();
				// Set again after Restart so the second run also takes the editor path.
				Application.platform = RuntimePlatform.WindowsEditor;
				StartUpdate(game.Host);
				RunUpdate(game.Host);
				Assert.Equal("main", Application.loadedLevelName);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void FailingServerShowsHttpIoAndOkLogsOut()
		{
			using (Game game = new Game())
			{
				StartUpdate(game.Host, Unreachable);
				RunUpdate(game.Host);
				Assert.Equal(Singleton<LanguageSystem>.Instance.IDTable.GetUIString("http_io"), game.Host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Assert.True(game.Host.Click("UIRoot/Alpha_MsgBox/OnClickOK"));
				game.Host.Frames(2);
				Assert.Equal("login", Application.loadedLevelName);
				// After the failure and logout the local data version reads 0.
				Assert.Equal(0, GameClient.Instance.LocalHttpVersion);
			}
		}

		[Fact]
		public void ReplyWithoutStatusFailsTheUpdate()
		{
			using (Game game = new Game())
			{
				// The reply carries cdnurl but no status field, which must fail the update with a
				// message box.
				StartUpdate(game.Host, () => game.Host.Server.Route("login.php", "cdnurl", req => Reply.Json(new JsonObject { ["cdnurl"] = "http://127.0.0.1/" })));
				RunUpdate(game.Host);
				Assert.NotNull(game.Host.Find("UIRoot/Alpha_MsgBox"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void CachedCatalogueOutlivesAnEmptyListAndServesTheNextStart()
		{
			using (Game game = new Game())
			{
				GameClient.Instance.m_strHost = "http://127.0.0.1:" + (int)Server.Settings()["port"] + "/";
				FreshCatalogues();
				// The first refresh fills and saves the card catalogue before the server's card
				// list is emptied.
				Singleton<CardDataBase>.Instance.Refresh(null);
				game.Host.Settle(2);
				game.Host.Server.Data["cards"] = new JsonArray();
				bool success = false;
				Singleton<CardDataBase>.Instance.Refresh(ret => success = ret.Success);
				game.Host.Settle(2);
				Assert.True(success);
				// The empty list empties the in-memory catalogue, yet after the next reset the
				// saved copy still names 1001 "Footman".
				Assert.Null(Singleton<CardDataBase>.Instance.GetCardForID("1001"));
				FreshCatalogues();
				Assert.True(Singleton<CardDataBase>.Instance.IsLoaded);
				Assert.Equal("Footman", Singleton<CardDataBase>.Instance.GetCardForID("1001").CardName);
			}
		}

		[Fact]
		public void RussianSkillsAreCachedInTheirOwnFile()
		{
			using (Game game = new Game())
			{
				GameClient.Instance.m_strHost = "http://127.0.0.1:" + (int)Server.Settings()["port"] + "/";
				GameClient.Instance.m_strLanguage = "ru";
				FreshCatalogues();
				Assert.False(Singleton<SkillDataBase>.Instance.IsLoaded);
				Singleton<SkillDataBase>.Instance.Refresh(null);
				game.Host.Settle(2);
				// Russian skills are not kept under the "AllSkills" key but in a file named after
				// the game in persistentDataPath, and a fresh instance reads them back from it.
				Assert.False(PlayerPrefs.HasKey("AllSkills"));
				Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Skill_" + GameClient.Instance.m_strGameName + ".txt")));
				FreshCatalogues();
				Assert.Equal("Fireball", Singleton<SkillDataBase>.Instance.GetSkillData("103").Name);
			}
		}
	}
}
