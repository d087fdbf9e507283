/*
 * Checks the lobby scene and the game menu's screens against the server's data. It covers the
 * header, badges and level locks, the buttons that open layers, and the settings screen's sound,
 * avatar and nickname options. It also covers the update notes and how UserData hands replies to
 * the open layers. Each test starts a fresh Game, enters the lobby, may seed the server's user
 * before scene main, then clicks by UI path and settles before checking texts, sprites,
 * Engine.Errors and the server's user. Probe is attached to the main layer to record which replies
 * arrive and whether each succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class LobbyTests
	{
		/// <summary>
		/// Creates a layer from its resource path without any button, then lets it load.
		/// </summary>
		static void OpenLayer(Host host, string path)
		{
			UISystem.Instance.CreateLayer(path);
			host.Settle(3);
		}

		/// <summary>Records the messages the layers get, as the lobby's screens would receive them.</summary>
		public class Probe : MonoBehaviour
		{
			/// <summary>
			/// Each handler records the message name with its Success flag; the playground reply
			/// arrives as a Response2 and is recorded the same way.
			/// </summary>
			public readonly List<string> Got = new List<string>();
			void OnGetUserInfo(Response ret) { Got.Add("OnGetUserInfo " + ret.Success); }
			void OnGetThieves(Response ret) { Got.Add("OnGetThieves " + ret.Success); }
			void OnGetUserLegion(Response ret) { Got.Add("OnGetUserLegion " + ret.Success); }
			void OnGetUserCardGroup(Response ret) { Got.Add("OnGetUserCardGroup " + ret.Success); }
			void OnGetUserCards(Response ret) { Got.Add("OnGetUserCards " + ret.Success); }
			void OnGetUserRunes(Response ret) { Got.Add("OnGetUserRunes " + ret.Success); }
			void OnGetPlayGround(Response2 ret) { Got.Add("OnGetPlayGround " + ret.Success); }
		}

		[Fact]
		public void LobbyHeaderShowsThePlayerAndBadges()
		{
			using (Game game = new Game())
			{
				game.EnterLobby(user =>
				{
					// The seed runs before scene main, so the header reads these values: level 12,
					// unread mail, a friend request, a boss, a salary and one thief.
					user["Level"] = 12;
					user["NewEmail"] = 2;
					user["FriendApplyNum"] = 1;
					user["Boss"] = 1;
					user["SalaryCount"] = 1;
					user["Thieves"] = JsonNode.Parse("[{\"ID\":\"7\",\"Type\":1,\"TypeID\":\"3\",\"HP\":500,\"HPMax\":900,\"Round\":2,\"FleeTime\":600,\"Status\":1,\"NickName\":\"Alice\",\"LastAttackerName\":\"\",\"Avatar\":\"0\",\"Sex\":\"1\"}]");
				});
				Host host = game.Host;
				const string header = "UIRoot/MainInterface/UserInfoNotice/";
				Assert.Equal("12", host.Text(header + "m_pobjLvLabel"));
				// Coins 1000 and gems 50 are the new player's amounts in the server's data, which
				// the seed leaves alone.
				Assert.Equal("1000", host.Text(header + "m_pobjCoinLabel"));
				Assert.Equal("50", host.Text(header + "m_pobjGemLabel"));
				Assert.Equal("Alice", host.Text(header + "m_pobjNameLabel"));
				Assert.Equal("img_photoCard_0_1", host.Find(header + "m_objHeaderPic").GetComponent<UITexture>().mainTexture.name);
				// Each badge is an instantiated prefab, named with (Clone), under the button or
				// row it marks.
				Assert.NotNull(host.Find("UIRoot/MainInterface/OnMenu/m_LabelSigh(Clone)"));
				Assert.NotNull(host.Find("UIRoot/MainInterface/OnSociety/m_LabelNew(Clone)"));
				Assert.NotNull(host.Find(header + "m_Gride/m_BossNoticeButton(Clone)"));
				Assert.NotNull(host.Find(header + "m_objAwardParent/m_objAwardPrefab(Clone)"));
				Assert.NotNull(host.Find(header + "m_PlayerHeader/m_ThieveNoticeButton(Clone)"));
				Assert.NotNull(host.Find("UIRoot/MainInterface/OnClickGame"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void EveryLobbyButtonAndMenuEntryOpensItsScreen()
		{
			using (Game game = new Game())
			{
				// At level 60 each listed button opens its layer rather than a level message.
				game.EnterLobby(user => user["Level"] = 60);
				Host host = game.Host;
				// The server sends its boss start chat before the clicks; the boss war screen is
				// among the layers opened below.
				host.Server.ChatSystem("bossstart");
				string[][] lobby =
				{
					new[] { "OnSociety", "SocietyMainInterface" }, new[] { "OnShop", "UIStore" }, new[] { "OnClickActivity", "ActivityInterface" },
					new[] { "OnClickArenan", "Arena" }, new[] { "OnButtonMap", "MapUI" }, new[] { "OnClickStrength", "StrengthenMainInterface" },
					new[] { "OnClickTemple", "muse_main" }, new[] { "OnClickBossWar", "BossWar" }, new[] { "OnClickThieveWar", "ThieveList" },
					new[] { "OnRewardStore", "UIStore" }, new[] { "ButtonCardGroup", "CardGroup" }, new[] { "OnMenu", "GameMenu" },
				};
				// Each pair names a button and the layer it must open under UIRoot. Backward
				// closes each layer again, except GameMenu, which stays open for the menu entries
				// below.
				foreach (string[] b in lobby)
				{
					Assert.True(host.Click("UIRoot/MainInterface/" + b[0]), b[0]);
					host.Settle(3);
					GameObject layer = host.Find("UIRoot/" + b[1]);
					Assert.True(layer != null, b[1]);
					if (b[1] != "GameMenu") UISystem.Instance.Backward(layer);
					host.Settle(2);
				}
				string[][] menu =
				{
					new[] { "OnClickMenuCards", "Menu_Cards" }, new[] { "OnClickMenuRune", "Menu_Runes" }, new[] { "OnClickUpdateRecord", "Menu_UpdateRecord" },
					new[] { "OnClickHelp", "Menu_Help" }, new[] { "OnClickAchievement", "Menu_Achievement" }, new[] { "OnClickSetting", "Menu_Set" },
					new[] { "OnClickEmail", "Menu_Mail" }, new[] { "OnClickThieveList", "ThieveList" }, new[] { "OnClickFightRecords", "Menu_FightRecords" },
				};
				// The entries are clicked on the GameMenu left open above; Backward closes each
				// opened layer, so the menu is on top again.
				foreach (string[] m in menu)
				{
					Assert.True(host.Click("UIRoot/GameMenu/" + m[0]), m[0]);
					host.Settle(3);
					GameObject layer = host.Find("UIRoot/" + m[1]);
					Assert.True(layer != null, m[1]);
					UISystem.Instance.Backward(layer);
					host.Settle(2);
				}
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void LockedLobbyButtonNamesItsLevel()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				// Without seeding, no boss or thief notice button exists in the scene.
				Assert.Null(UnityEngine.Object.FindObjectOfType<bossNoticeBtnMsg>());
				Assert.Null(UnityEngine.Object.FindObjectOfType<ThieveNoticeBtnMsg>());
				Assert.True(game.Host.Click("UIRoot/MainInterface/OnClickStrength"));
				game.Host.Frames(1);
				// At the default level the strengthen button shows its unlock level instead of
				// opening.
				Assert.Equal("This opens at level 7.", game.Host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
			}
		}

		[Fact]
		public void GameMenuExitConfirmsThenLogsOut()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				OpenLayer(game.Host, "GameMenu/GameMenu");
				Assert.True(game.Host.Click("UIRoot/GameMenu/OnExitGame"));
				Assert.Equal("Log out and return to the login screen?", game.Host.Text("UIRoot/Agree_Cancel_MsgBox/m_pobjText"));
				game.Host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				// After agreeing and two frames, the login scene is loaded and no game key is
				// stored.
				game.Host.Frames(2);
				Assert.Equal("login", Application.loadedLevelName);
				Assert.False(UserPassportData.hasLoginGameKey());
			}
		}

		[Fact]
		public void GameMenuOpensItsEntriesAndGoesBack()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				OpenLayer(host, "GameMenu/GameMenu");
				host.Click("UIRoot/GameMenu/OnClickSetting");
				host.Settle(2);
				Assert.NotNull(host.Find("UIRoot/Menu_Set"));
				host.Click("UIRoot/Menu_Set/OnRetrun");
				host.Settle(2);
				host.Click("UIRoot/GameMenu/OnClickUpdateRecord");
				host.Settle(2);
				Assert.NotNull(host.Find("UIRoot/Menu_UpdateRecord"));
				host.Click("UIRoot/Menu_UpdateRecord/OnClickBack");
				host.Frames(1);
				host.Click("UIRoot/GameMenu/OnClickSoftBlog");
				// The fan page opens through the native platform's web page list, not as a layer;
				// the forum entry does not exist in this menu.
				Assert.Equal("https://fanpage.example/CardGameFansPage", NativePlatform.WebPages.Last());
				Assert.Null(host.Find("UIRoot/GameMenu/OnClickForum"));
				host.Click("UIRoot/GameMenu/OnRetrun");
				host.Frames(1);
				// Returning from the game menu closes it along with the settings screen opened
				// from it.
				Assert.Null(host.Find("UIRoot/GameMenu"));
				Assert.Null(host.Find("UIRoot/Menu_Set"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void SettingsAreKeptAcrossARestart()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				OpenLayer(game.Host, "Menu_Set/Menu_Set");
				// blue marks the option that is on: BGM starts on, and after OnBGMOff the off
				// button is blue.
				Assert.Equal("blue", game.Host.Find("UIRoot/Menu_Set/OnBGMOn").GetComponent<UISprite>().spriteName);
				game.Host.Click("UIRoot/Menu_Set/OnBGMOff");
				game.Host.Click("UIRoot/Menu_Set/OnSFXOff");
				game.Host.Click("UIRoot/Menu_Set/OnAutoBattleOn");
				Assert.Equal("blue", game.Host.Find("UIRoot/Menu_Set/OnBGMOff").GetComponent<UISprite>().spriteName);
				// Restart keeps saved data but resets singletons, so these values are read back
				// from storage: both volumes 0 and auto battle on.
				game.Restart();
				Assert.Equal(0f, AudioSystem.BGMVolume);
				Assert.Equal(0f, AudioSystem.SFXVolume);
				Assert.True(UserSettings.AutoBattle);
			}
		}

		[Fact]
		public void ChosenAvatarIsSavedOnTheServerOnLeaving()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				OpenLayer(host, "Menu_Set/Menu_Set");
				host.Click("UIRoot/Menu_Set/OnClickChangeHeader");
				host.Settle(2);
				const string grid = "UIRoot/Menu_Set/m_objHeadersSetPrefab(Clone)/m_objGrids/";
				// The chooser is instantiated, so only its (Clone) exists under Menu_Set.
				Assert.Null(host.Find("UIRoot/Menu_Set/m_objHeadersSetPrefab"));
				// Owned: Footman (1001), Elf Archer (2001), Imp (4002); the Paladin (1002) is locked.
				Assert.Equal("img_photoCard_2001", host.Find(grid + "2_2_0000002001/m_uitexCardTex").GetComponent<UITexture>().mainTexture.name);
				// The locked card has no texture, and clicking it leaves the avatar at "0".
				Assert.Null(host.Find(grid + "1_3_0000001002/m_uitexCardTex"));
				host.Click(grid + "1_3_0000001002");
				Assert.Equal("0", UserData.Instance.Info.Avatar);
				host.Click(grid + "2_2_0000002001");
				// The first OnRetrun closes the chooser and the second closes settings; the
				// server's Avatar reads 2001 only after leaving.
				host.Click("UIRoot/Menu_Set/OnRetrun");
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/Menu_Set/m_objHeadersSetPrefab(Clone)"));
				host.Click("UIRoot/Menu_Set/OnRetrun");
				host.Settle(2);
				Assert.Null(host.Find("UIRoot/Menu_Set"));
				Assert.Equal("2001", (string)user["Avatar"]);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void NicknameChangeCostsTheServersPrice()
		{
			using (Game game = new Game())
			{
				JsonObject user = game.EnterLobby();
				Host host = game.Host;
				OpenLayer(host, "Menu_Set/Menu_Set");
				host.Click("UIRoot/Menu_Set/OnClickChangeNickName");
				host.Settle(2);
				const string dialog = "UIRoot/Menu_Set/m_objChangeNamePrefab(Clone)/";
				// The price of 30 comes from the server and is quoted in both the hint and the
				// confirmation.
				Assert.Equal("A new name costs 30 diamonds.", host.Text(dialog + "m_strLabelHint"));
				host.Type(dialog + "m_input", "Bella");
				host.Click(dialog + "OnClickSure");
				Assert.Equal("Change your name to Bella for 30 diamonds?", host.Text("UIRoot/Agree_Cancel_MsgBox/m_pobjText"));
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				host.Settle(2);
				Assert.Null(host.Find(dialog.TrimEnd('/')));
				Assert.Equal("Bella", (string)user["NickName"]);
				// The new player's 50 diamonds minus 30 leave 20, both on the server and in
				// UserData.
				Assert.Equal(20, (int)user["Cash"]);
				Assert.Equal(20, UserData.Instance.Info.Cash);
				Assert.Equal("Bella", UserData.Instance.Info.NickName);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void UpdateNotesListTitlesAndShowOne()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				OpenLayer(host, "Menu_UpdateRecord/Menu_UpdateRecord");
				Assert.Equal("Version 1.0.1", host.Text("UIRoot/Menu_UpdateRecord/List/Grid/001/m_objRecordName"));
				host.Click("UIRoot/Menu_UpdateRecord/List/Grid/000");
				Assert.Null(host.Find("UIRoot/Menu_UpdateRecord/List"));
				Assert.Equal("Version 1.0.0", host.Text("UIRoot/Menu_UpdateRecord/Detail/Title"));
				// The note's body keeps its CRLF line breaks.
				Assert.Equal("The game opens.\r\n\r\nEvery player starts with three cards.", host.Text("UIRoot/Menu_UpdateRecord/Detail/Content"));
				host.Click("UIRoot/Menu_UpdateRecord/OnClickBack");
				// Back from a detail returns to the list; a second back closes the whole layer.
				Assert.NotNull(host.Find("UIRoot/Menu_UpdateRecord/List"));
				host.Click("UIRoot/Menu_UpdateRecord/OnClickBack");
				host.Frames(1);
				Assert.Null(host.Find("UIRoot/Menu_UpdateRecord"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void UserDataHandsEveryReplyToTheLayersAlsoWhenItFails()
		{
			using (Game game = new Game())
			{
				game.EnterLobby();
				Host host = game.Host;
				// The Probe sits on MainInterface, so messages sent to the layers reach it.
				Probe probe = host.Find("UIRoot/MainInterface").AddComponent<Probe>();
				System.Action request = () =>
				{
					UserData.Instance.RequestUserInfo();
					UserData.Instance.RequestThieves();
					UserData.Instance.RequestLegion();
					UserData.Instance.RequestUserCardGroup();
					UserData.Instance.RequestUserCards();
					UserData.Instance.RequestUserRunes();
					host.Settle(3);
				};
				request();
				string[] messages = { "OnGetUserInfo", "OnGetThieves", "OnGetUserLegion", "OnGetUserCardGroup", "OnGetUserCards", "OnGetUserRunes" };
				// Replies arrive in no fixed order, so both lists are sorted. OnGetPlayGround is
				// not requested here but arrives as well, with success.
				Assert.Equal(messages.Select(m => m + " True").Concat(new[] { "OnGetPlayGround True" }).OrderBy(m => m), probe.Got.OrderBy(m => m));
				Assert.Equal(new[] { "1", "2", "3" }, UserData.Instance.Cards.GetUserCardIDs());
				Assert.Equal(new[] { "1", "2" }, UserData.Instance.CardGroup.GetUserCardGroup("1").Cards.GetUserCardIDs());
				Assert.Equal("1", UserData.Instance.CardGroup.GetUserRuneInfo("1").RuneId);
				// The new player has no legion (LegionID 0) and no thieves.
				Assert.Equal(0, UserData.Instance.Legion.LegionID);
				Assert.Equal(0, UserData.Instance.Thieves.Count);

				// Binds a listener on a free loopback port, takes its port and stops it; with
				// nothing listening there, requests to the new host fail.
				TcpListener l = new TcpListener(IPAddress.Loopback, 0);
				l.Start();
				GameClient.Instance.m_strHost = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
				l.Stop();
				probe.Got.Clear();
				request();
				// All six handlers are still called, with Success false, and no playground reply
				// comes this time. The nickname is kept, so the failures did not clear the data.
				Assert.Equal(messages.Select(m => m + " False").OrderBy(m => m), probe.Got.OrderBy(m => m));
				Assert.Equal("Alice", UserData.Instance.Info.NickName);
			}
		}

		[Fact]
		public void LobbyButtonsUnlockAtTheirLevelsAndPlaygroundOnlyWhenOpen()
		{
			using (Game game = new Game())
			{
				// Playground "0" is set before the lobby loads, so OnClickGame is never created.
				game.Host.Server.Data["lobby"]["playground"] = "0";
				game.EnterLobby(user => user["Level"] = 11);
				Host host = game.Host;
				// At level 11 the strengthen and arena buttons send their own name to
				// MainInterface. The temple opens at level 21, so it shows its level instead.
				foreach (string button in new[] { "OnClickStrength", "OnClickArenan" })
				{
					UIButtonMessage message = host.Find("UIRoot/MainInterface/" + button).GetComponent<UIButtonMessage>();
					Assert.Equal(host.Find("UIRoot/MainInterface"), message.target);
					Assert.Equal(button, message.functionName);
				}
				host.Click("UIRoot/MainInterface/OnClickTemple");
				Assert.Equal("This opens at level 21.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				Assert.Null(host.Find("UIRoot/MainInterface/OnClickGame"));
			}
		}

		[Fact]
		public void NicknameWithABadWordOrBlankOrWithoutDiamondsIsRefused()
		{
			using (Game game = new Game())
			{
				// Cash 10 is below the price of 30, so the last try is refused after the player
				// agrees.
				JsonObject user = game.EnterLobby(u => u["Cash"] = 10);
				Host host = game.Host;
				OpenLayer(host, "Menu_Set/Menu_Set");
				host.Click("UIRoot/Menu_Set/OnClickChangeNickName");
				host.Settle(2);
				const string dialog = "UIRoot/Menu_Set/m_objChangeNamePrefab(Clone)/";
				// A name holding a word that is not allowed is refused in a message box, which is
				// closed before the next try.
				host.Type(dialog + "m_input", "MyBadWord");
				host.Click(dialog + "OnClickSure");
				Assert.Equal("The name holds a word that is not allowed.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				host.Frames(1);
				// A name with a space gets the cannot-be-used message.
				host.Type(dialog + "m_input", "Two Words");
				host.Click(dialog + "OnClickSure");
				Assert.Equal("The name holds characters that cannot be used.", host.Text("UIRoot/Alpha_MsgBox/m_pobjText"));
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				host.Frames(1);
				host.Type(dialog + "m_input", "Bella");
				host.Click(dialog + "OnClickSure");
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				host.Settle(2);
				// The dialog stays open, and neither the server nor UserData changes: the name
				// stays Alice and the cash stays 10.
				Assert.NotNull(host.Find(dialog.TrimEnd('/')));
				Assert.Equal("Alice", (string)user["NickName"]);
				Assert.Equal(10, UserData.Instance.Info.Cash);
				Assert.Equal("Alice", UserData.Instance.Info.NickName);
				Assert.Empty(Engine.Errors);
			}
		}
	}
}
