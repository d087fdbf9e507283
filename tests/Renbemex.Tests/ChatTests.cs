/*
 * Runs the lobby's chat against the test server's chat port and checks what reaches the client's
 * ChatCenter and what reaches other players. Peer opens a plain socket as another player, logs in,
 * and reads framed messages with the client's own Protocol. Until steps engine frames until
 * ChatCenter has taken in the expected lines. The server's ChatSystem pushes notices such as bans,
 * boss events, legion changes and payments, and each test checks where they land in the lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Player;
using UnityEngine;
using Xunit;

namespace Renbemex.Tests
{
	public class ChatTests
	{
		/// <summary>The game with its frames paced at ten times real time, so the chat's heartbeat keeps step with the chat server.</summary>
		static Game ChatGame()
		{
			Game game = new Game();
			Engine.MaxSpeed = 10f;
			return game;
		}

		/// <summary>Runs frames until the condition holds.</summary>
		static void Until(Func<bool> done)
		{
			// Gives up after 3000 frames. The assert then checks the condition once more, so a
			// condition that never holds fails the test instead of looping forever.
			for (int i = 0; i < 3000 && !done(); i++) Engine.Step();
			Assert.True(done());
		}

		/// <summary>The lobby with its chat connected (the lobby connects it once it has the user's info).</summary>
		static JsonObject EnterChat(Game game, Action<JsonObject> seed = null)
		{
			JsonObject user = game.EnterLobby(seed);
			// The welcome line arrives only after the server accepts the login, as
			// RefusedLoginIsTriedAgain shows, so its arrival marks the connection as logged in.
			Until(() => ChatCenter.Instance.Chats.Any(c => c.content == "Welcome to the chat. Be kind to each other."));
			return user;
		}

		/// <summary>
		/// Returns the newest line on a client channel name such as "world", "legion", "wisper" or
		/// "sys", or null if none has arrived.
		/// </summary>
		static ChatCenter.Chat Line(string channel) { return ChatCenter.Instance.Chats.LastOrDefault(c => c.channelName == channel); }

		/// <summary>Another player's chat connection, written and read with the client's Protocol.</summary>
		sealed class Peer : IDisposable
		{
			readonly System.Net.Sockets.TcpClient m_client;
			readonly NetworkStream m_stream;

			public Peer(Host host, string uid, string nick)
			{
				m_client = new System.Net.Sockets.TcpClient("127.0.0.1", host.Server.ChatPort);
				m_stream = m_client.GetStream();
				// A three-second read timeout makes Next throw instead of blocking forever when an
				// expected message never comes.
				m_stream.ReadTimeout = 3000;
				Send(new Protocol.Login(0), uid, nick, Common.m_ChatKey);
				// The login ack carries an int at byte offset 8, which must be 1 for the peer to
				// be usable.
				Assert.Equal(1, (int)Protocol.BytesToStruct(Next(Protocol.MsgID.RMI_LoginAck), 8, typeof(int)));
			}

			public void Send(object head, params string[] strings)
			{
				Protocol.Message message = new Protocol.Message();
				message.AddObject(head);
				foreach (string s in strings) message.AddString(s);
				m_stream.Write(message.Result(), 0, message.Length());
			}

			/// <summary>The next message of that type; others are passed over.</summary>
			public byte[] Next(Protocol.MsgID type)
			{
				while (true)
				{
					byte[] size = new byte[4];
					// Each message starts with a 4-byte length that does not count itself, so a
					// value of 20 means 24 bytes in all. The prefix is kept in the buffer so that
					// BytesToStruct reads the head from offset 0.
					m_stream.ReadExactly(size, 0, 4);
					byte[] message = new byte[BitConverter.ToInt32(size, 0) + 4];
					Array.Copy(size, message, 4);
					m_stream.ReadExactly(message, 4, message.Length - 4);
					// Messages of other types, such as lines from channels this peer is in, are
					// read and dropped.
					if (((Protocol.NullMsg)Protocol.BytesToStruct(message, typeof(Protocol.NullMsg))).head.type == (int)type) return message;
				}
			}

			public void Dispose() { m_client.Dispose(); }
		}

		/// <summary>
		/// Builds the head of a line sent to a named channel; the channel name and the text follow
		/// as its two strings.
		/// </summary>
		static Protocol.SendToChannel ChannelLine() { return new Protocol.SendToChannel(0) { m_n32MessageType = (int)Common.ChatMessageType.ChatMessageType_Channel }; }

		public class Probe : MonoBehaviour
		{
			public readonly List<string> Got = new List<string>();
			/// <summary>
			/// Records each boss hp value it is sent, as a string.
			/// </summary>
			void OnBossHPChange(string hp) { Got.Add(hp); }
		}

		[Fact]
		public void LobbyLogsIntoTheChatServerItsLoginNamesAndKeepsTheConnection()
		{
			using (Game game = ChatGame())
			{
				EnterChat(game);
				// The chat port the client uses comes from its passport data and must match the
				// test server's chat port.
				Assert.Equal(game.Host.Server.ChatPort.ToString(), UserPassportData.ChatPort);
				// The heartbeats are answered: twelve seconds on, the chat is still on its first connection.
				object tcp = typeof(ChatCenter).GetField("m_objTcpClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ChatCenter.Instance);
				Func<object> socket = () => typeof(TcpClient).GetField("m_pobjSocket", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tcp);
				object first = socket();
				float end = Time.time + 12;
				Until(() => Time.time > end);
				Assert.Same(first, socket());
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void WorldLineIsFilteredAndReachesEveryPlayer()
		{
			using (Game game = ChatGame())
			{
				JsonObject alice = EnterChat(game);
				using (Peer bob = new Peer(game.Host, "b1", "Bob"))
				{
					// The server filters the text before relaying it, so "badword" comes back as
					// seven asterisks. The channel is named chat_world on the wire but "world" on
					// the client.
					ChatCenter.Instance.SendToWorldChannel("hello badword");
					Protocol.ServerToChannel got = Protocol.ServerToChannel.Parse(bob.Next(Protocol.MsgID.RMI_ServerToChannel));
					Assert.Equal(new[] { "Alice", "chat_world", "hello *******" }, new[] { got.src_name, got.dst_name, got.content });
					Until(() => Line("world") != null);
					// Alice's own line appears in her world channel with her uid as its source.
					Assert.Equal((string)alice["Uid"], Line("world").srcUID);
					bob.Send(ChannelLine(), "chat_world", "hi Alice");
					Until(() => Line("world").content == "hi Alice");
					Assert.Equal("Bob", Line("world").srcName);
				}
			}
		}

		[Fact]
		public void LegionLineStaysInTheLegionChannel()
		{
			using (Game game = ChatGame())
			{
				JsonObject legion = new JsonObject { ["LegionId"] = 7, ["LegionName"] = "Dawn Guard", ["StrengExpAdd"] = 5 };
				// The server admits a peer to Legion_7 by the Legion in its user record. b1 has
				// legion 7 and is let in, while c1 has none and is refused.
				game.Host.Server.Users["b1"] = new JsonObject { ["Legion"] = legion.DeepClone() };
				game.Host.Server.Users["c1"] = new JsonObject();
				EnterChat(game, user => user["Legion"] = legion.DeepClone());
				using (Peer bob = new Peer(game.Host, "b1", "Bob"))
				using (Peer carl = new Peer(game.Host, "c1", "Carl"))
				{
					bob.Send(new Protocol.EnterChannel(0), "Legion_7");
					bob.Next(Protocol.MsgID.RMI_EnterChannelSucess);
					carl.Send(new Protocol.EnterChannel(0), "Legion_7");
					carl.Next(Protocol.MsgID.RMI_EnterChannelFailure);
					// Alice was seeded into legion 7, so her legion line reaches Bob in Legion_7,
					// and Bob's reply shows up in her "legion" channel.
					ChatCenter.Instance.SendToLegion("rally at noon");
					Protocol.ServerToChannel got = Protocol.ServerToChannel.Parse(bob.Next(Protocol.MsgID.RMI_ServerToChannel));
					Assert.Equal(new[] { "Legion_7", "rally at noon" }, new[] { got.dst_name, got.content });
					bob.Send(ChannelLine(), "Legion_7", "on my way");
					Until(() => Line("legion") != null && Line("legion").content == "on my way");
					// Carl is in the world channel only: Alice's next world line is the first line he gets.
					ChatCenter.Instance.SendToWorldChannel("all");
					Assert.Equal("all", Protocol.ServerToChannel.Parse(carl.Next(Protocol.MsgID.RMI_ServerToChannel)).content);
				}
			}
		}

		[Fact]
		public void PrivateLineReachesTheTargetOrSaysItIsOffline()
		{
			using (Game game = ChatGame())
			{
				JsonObject alice = EnterChat(game);
				using (Peer bob = new Peer(game.Host, "b1", "Bob"))
				{
					ChatCenter.Instance.SendToTarget("b1", "psst");
					Protocol.ServerToTarget got = Protocol.ServerToTarget.Parse(bob.Next(Protocol.MsgID.RMI_ServerToTarget));
					Assert.Equal(new[] { "Alice", "Bob", "psst" }, new[] { got.src_name, got.dst_name, got.content });
					// Bob answers by Alice's uid, sending 101 as the message type, and his reply
					// lands in her "wisper" channel under his name.
					bob.Send(new Protocol.SendToTarget(0) { m_n32MessageType = 101 }, (string)alice["Uid"], "hi there");
					Until(() => Line("wisper") != null && Line("wisper").content == "hi there");
					Assert.Equal("Bob", Line("wisper").srcName);
					// No peer is logged in as c1, so the server's answer to that line becomes the
					// newest private line, the offline notice.
					ChatCenter.Instance.SendToTarget("c1", "are you there?");
					Until(() => Line("wisper").content == "That player is not online.");
				}
			}
		}

		[Fact]
		public void BanTimeIsKeptAndTheBannedLinesGoNowhere()
		{
			using (Game game = ChatGame())
			{
				JsonObject alice = EnterChat(game);
				using (Peer bob = new Peer(game.Host, "b1", "Bob"))
				{
					FieldInfo banTime = typeof(ChatCenter).GetField("m_n32BanTime", BindingFlags.Instance | BindingFlags.NonPublic);
					// The ban reaches the client, which stores the 600 seconds in its private
					// m_n32BanTime.
					Assert.Equal(1, game.Host.Server.ChatSystem("ban", (string)alice["Uid"], "600"));
					Until(() => (int)banTime.GetValue(ChatCenter.Instance) == 600);
					// A second on, the server would answer a line it got with the 599 seconds left.
					Thread.Sleep(1000);
					ChatCenter.Instance.SendToWorldChannel("can anyone hear me");
					// The short sleep lets Alice's line reach the server before Bob's. Bob's next
					// channel message being his own "after" shows that her banned line was passed
					// to no one.
					Thread.Sleep(100);
					bob.Send(ChannelLine(), "chat_world", "after");
					Assert.Equal("after", Protocol.ServerToChannel.Parse(bob.Next(Protocol.MsgID.RMI_ServerToChannel)).content);
					for (int i = 0; i < 30; i++) Engine.Step();
					// Thirty frames later, the stored ban time still reads 600.
					Assert.Equal(600, (int)banTime.GetValue(ChatCenter.Instance));
				}
			}
		}

		[Fact]
		public void BossStartHpAndAwardReachTheLobby()
		{
			using (Game game = ChatGame())
			{
				EnterChat(game);
				Probe probe = new GameObject("Probe").AddComponent<Probe>();
				// Placed under the UI system's transform, where the boss hp change reaches it, as
				// the Until below asserts.
				probe.transform.parent = UISystem.Instance.transform;
				ServerStandIn.Server server = game.Host.Server;
				server.ChatSystem("bossstart");
				Until(() => UserData.Instance.Info.Boss);
				server.ChatSystem("bosshp", null, "4500");
				Until(() => probe.Got.Contains("4500"));
				// This message traces three award types. Type 1 with 500 becomes 500 coins, type 4
				// with a catalogue id becomes a card link named [Footman], and the last-blow award
				// of type 2 with 50 becomes diamonds x50. Each player name becomes a user_ link,
				// and each rank line shows its honor.
				server.ChatSystem("bossaward", null, "{\"RankAwards\":[{\"AwardType\":1,\"AwardValue\":500,\"NickName\":\"Alice\",\"Uid\":\"u1\",\"Honor\":30},"
					+ "{\"AwardType\":4,\"AwardValue\":\"1001\",\"NickName\":\"Bob\",\"Uid\":\"b1\",\"Honor\":20}],"
					+ "\"LastAwards\":{\"AwardType\":2,\"AwardValue\":50,\"NickName\":\"Bob\",\"Uid\":\"b1\"}}");
				Until(() => Line("sys").content.StartsWith("The world boss has fallen."));
				Assert.Equal("The world boss has fallen. Its awards:\n<a href=\"event:user_u1\"><u>Alice</u></a> takes 500 coins (honor 30)"
					+ "\n<a href=\"event:user_b1\"><u>Bob</u></a> takes <a href=\"event:card_1001\"><u>[Footman]</u></a> (honor 20)"
					+ "\n<a href=\"event:user_b1\"><u>Bob</u></a> struck the last blow and takes diamonds x50", Line("sys").content);
				// System lines carry an empty source name.
				Assert.Equal("", Line("sys").srcName);
				// The boss notice button appears in the header once the user info is requested
				// again.
				UserData.Instance.RequestUserInfo();
				Until(() => game.Host.Find("UIRoot/MainInterface/UserInfoNotice/m_Gride/m_BossNoticeButton(Clone)") != null);
			}
		}

		[Fact]
		public void LegionChangeIsReadAgainFromTheGameServer()
		{
			using (Game game = ChatGame())
			{
				JsonObject alice = EnterChat(game);
				Host host = game.Host;
				// The server reads Bob's legion from this record, here stored as the string "14",
				// so he can enter Legion_14 before Alice joins.
				host.Server.Users["b1"] = new JsonObject { ["Legion"] = new JsonObject { ["LegionId"] = "14" } };
				using (Peer bob = new Peer(host, "b1", "Bob"))
				{
					bob.Send(new Protocol.EnterChannel(0), "Legion_14");
					bob.Next(Protocol.MsgID.RMI_EnterChannelSucess);
					// The join notice names the legion, which the client reads again from the game
					// server, and LegionID becomes 14.
					host.Server.ChatSystem("joinlegion", (string)alice["Uid"], "14");
					Until(() => host.Text("UIRoot/Alpha_MsgBox/m_pobjText") == "You have joined the legion Blue Foxes.");
					Assert.Equal(14, UserData.Instance.Legion.LegionID);
					// The joined legion's channel is hers at once.
					ChatCenter.Instance.SendToLegion("hello foxes");
					Assert.Equal("hello foxes", Protocol.ServerToChannel.Parse(bob.Next(Protocol.MsgID.RMI_ServerToChannel)).content);
				}
				host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
				// Leaving sets LegionID to 0 and removes Legion from Alice's record on the server.
				host.Server.ChatSystem("outlegion");
				Until(() => host.Text("UIRoot/Alpha_MsgBox/m_pobjText") == "You are no longer in a legion.");
				Assert.Equal(0, UserData.Instance.Legion.LegionID);
				Assert.Null(alice["Legion"]);
			}
		}

		[Fact]
		public void SalaryFriendThiefAndPaymentNoticesReachTheHeader()
		{
			using (Game game = ChatGame())
			{
				JsonObject alice = EnterChat(game);
				Host host = game.Host;
				const string header = "UIRoot/MainInterface/UserInfoNotice/";
				// The counts are read before the notices so that each one can be checked as rising
				// by exactly one.
				int salaries = UserData.Instance.Info.SalaryCount, friends = UserData.Instance.Info.FriendApplyNum;
				host.Server.ChatSystem("box");
				host.Server.ChatSystem("friend");
				Until(() => UserData.Instance.Info.SalaryCount == salaries + 1 && UserData.Instance.Info.FriendApplyNum == friends + 1);
				host.Server.ChatSystem("thieve");
				Until(() => host.Find(header + "m_PlayerHeader/m_ThieveNoticeButton(Clone)") != null);
				// Cash is set on the server record before the pay notice. The gem label then shows
				// it, along with an award prefab and the society new mark.
				alice["Cash"] = 250;
				host.Server.ChatSystem("pay");
				Until(() => host.Text(header + "m_pobjGemLabel") == "250" && host.Find(header + "m_objAwardParent/m_objAwardPrefab(Clone)") != null
					&& host.Find("UIRoot/MainInterface/OnSociety/m_LabelNew(Clone)") != null);
			}
		}

		[Fact]
		public void LoginElsewhereLogsOut()
		{
			using (Game game = ChatGame())
			{
				JsonObject alice = EnterChat(game);
				Host host = game.Host;
				// A second login under Alice's uid is what makes the server tell her client that
				// it logged in elsewhere.
				using (new Peer(host, (string)alice["Uid"], "Alice"))
				{
					Until(() => host.Text("UIRoot/Alpha_MsgBox/m_pobjText") == "Your account has logged in on another device.");
					host.Click("UIRoot/Alpha_MsgBox/OnClickOK");
					Until(() => Application.loadedLevelName == "login");
					// Confirming the box returns to the login scene and clears the stored game
					// login key.
					Assert.False(UserPassportData.hasLoginGameKey());
				}
			}
		}

		[Fact]
		public void LogoutLeavesTheChat()
		{
			using (Game game = ChatGame())
			{
				EnterChat(game);
				Host host = game.Host;
				host.Click("UIRoot/MainInterface/OnMenu");
				host.Settle(5);
				host.Click("UIRoot/GameMenu/OnExitGame");
				host.Settle(5);
				host.Click("UIRoot/Agree_Cancel_MsgBox/OnClickAgree");
				// ChatSystem returning 0 for a pay notice is taken as the client having left the
				// chat after the exit was agreed.
				Until(() => Application.loadedLevelName == "login" && host.Server.ChatSystem("pay") == 0);
			}
		}

		[Fact]
		public void RefusedLoginIsTriedAgain()
		{
			using (Game game = ChatGame())
			{
				// The seed changes the server's chat key before the lobby logs in, so the client's
				// key is refused.
				game.EnterLobby(u => game.Host.Server.ChatKey = "another key");
				// The short sleeps give the refused login real time to come back; no chat, not
				// even the welcome, has arrived.
				for (int i = 0; i < 100; i++) { Engine.Step(); Thread.Sleep(1); }
				Assert.Empty(ChatCenter.Instance.Chats);
				game.Host.Server.ChatKey = Common.m_ChatKey;
				// With the key restored, a retry succeeds, and the single chat is the welcome
				// line.
				Until(() => ChatCenter.Instance.Chats.Count == 1);
			}
		}

		[Fact]
		public void MessagesSplitOrJoinedInReadsAreHandedOnWhole()
		{
			using (Game game = ChatGame())
			{
				game.EnterLobby();
				// The lobby's own connection is dropped and its lines cleared, so only this test's
				// lines reach ChatCenter.
				ChatCenter.Instance.Disconnect();
				ChatCenter.Instance.ClearChat();
				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				TcpClient client = new TcpClient();
				// The game's TcpClient connects to a local listener on a free port, so the test
				// can write raw bytes as the server.
				client.Init();
				client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
				using (System.Net.Sockets.TcpClient server = listener.AcceptTcpClient())
				{
					// Builds a ServerToChannel frame: the head, the value 101, then source uid,
					// source name, channel and text.
					Func<string, byte[]> line = text =>
					{
						Protocol.Message message = new Protocol.Message();
						message.AddObject(new Protocol.Head(0, Protocol.MsgID.RMI_ServerToChannel));
						message.AddObject(101);
						foreach (string s in new[] { "b1", "Bob", "chat_world", text }) message.AddString(s);
						return message.Result();
					};
					Assert.Empty(ChatCenter.Instance.Chats);
					byte[] first = line("one"), both = line("two").Concat(line("three")).ToArray();
					NetworkStream stream = server.GetStream();
					// Only the first 10 bytes go out, too few for a whole message, so Update hands
					// nothing on.
					stream.Write(first, 0, 10);
					// The sleep gives the written bytes time to reach the client before Update
					// reads.
					Thread.Sleep(50);
					client.Update();
					Assert.Empty(ChatCenter.Instance.Chats);
					stream.Write(first, 10, first.Length - 10);
					// The rest of "one" and then "two" and "three" back to back arrive together. A
					// single Update must split them and pass all three on in order.
					stream.Write(both, 0, both.Length);
					Thread.Sleep(50);
					client.Update();
					Assert.Equal(new[] { "one", "two", "three" }, ChatCenter.Instance.Chats.Select(c => c.content));
				}
				client.Disconnect();
				listener.Stop();
			}
		}
	}
}
