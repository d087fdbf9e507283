// Stand-in for the game's servers, the chat part: the chat server over TCP on 127.0.0.1 in the
// client's own framing (a 4-byte size of what follows, a 4-byte message id, the message's numbers,
// then its strings as a 4-byte length and UTF-8; little-endian). It logs users in with the chat key
// of settings.json, answers heartbeats, keeps the world channel and the legion channels, relays
// channel and private lines, and sends the system messages the game server sends through it
// (ChatSystem: boss, legion, salary, thief, friend, payment, bans, a login elsewhere; the legion
// channel's battle message when a territory's battle room changes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		// The message ids of the client's Protocol.MsgID.
		const int RmiReturn = 1, RmiLogin = 2, RmiLoginAck = 3, RmiHeart = 4, RmiHeartAck = 5, RmiEnterChannel = 6, RmiEnterChannelSucess = 7,
			RmiEnterChannelFailure = 8, RmiSendToChannel = 9, RmiServerToChannel = 10, RmiSendToTarget = 11, RmiServerToTarget = 12, RmiBan = 13;
		// RMI_Return's codes: logged in elsewhere, not logged in, the target is offline.
		const int LoginAgain = 1, NotLoggedIn = 2, TargetOffline = 3;
		const string World = "chat_world";
		// The message type of the legion channel's battle message (Common.ChatMessageType_LegionBattleMsg).
		const int LegionBattleMsg = 202;

		sealed class ChatUser
		{
			public System.Net.Sockets.TcpClient Client;
			public NetworkStream Stream;
			public string Uid, Nick;
			public readonly HashSet<string> Channels = new HashSet<string>();
		}

		TcpListener m_chat;
		readonly List<ChatUser> m_chatUsers = new List<ChatUser>();
		readonly Dictionary<string, DateTime> m_chatBans = new Dictionary<string, DateTime>();

		/// <summary>The key a chat login must carry (settings.json "chatKey").</summary>
		public string ChatKey;
		public int ChatPort { get; private set; }

		/// <summary>Listens on the port (0: a free one); the game servers' chat address names it.</summary>
		void StartChat(int port)
		{
			ChatKey = Str(Settings()["chatKey"]);
			m_chat = new TcpListener(IPAddress.Loopback, port);
			m_chat.Start();
			ChatPort = ((IPEndPoint)m_chat.LocalEndpoint).Port;
			foreach (var game in (JsonObject)Part("platform")["games"])
				foreach (JsonNode gs in game.Value["servers"].AsArray()) gs["gsChatPort"] = ChatPort.ToString();
			new Thread(AcceptChat) { IsBackground = true }.Start();
		}

		void StopChat()
		{
			m_chat.Stop();
			lock (Lock) foreach (ChatUser u in m_chatUsers.ToList()) u.Client.Close();
		}

		// Each connection is read on a thread of its own, so that the answers come as soon as the lines do.
		void AcceptChat()
		{
			while (true)
			{
				ChatUser user = new ChatUser();
				// Accepting ends when the server stops.
				try { user.Client = m_chat.AcceptTcpClient(); user.Stream = user.Client.GetStream(); }
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
				lock (Lock) m_chatUsers.Add(user);
				new Thread(() => ReadChat(user)) { IsBackground = true }.Start();
			}
		}

		void ReadChat(ChatUser user)
		{
			try
			{
				byte[] size = new byte[4];
				while (true)
				{
					user.Stream.ReadExactly(size, 0, 4);
					byte[] body = new byte[BitConverter.ToInt32(size, 0)];
					user.Stream.ReadExactly(body, 0, body.Length);
					lock (Lock) OnChat(user, new BinaryReader(new MemoryStream(body)));
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
			catch (Exception e) { Console.Error.WriteLine(e); }
			lock (Lock) m_chatUsers.Remove(user);
			user.Client.Close();
		}

		static string Text(BinaryReader r) { return Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32())); }

		ChatUser Online(string uid) { return m_chatUsers.FirstOrDefault(u => u.Uid != null && u.Uid == uid); }

		void OnChat(ChatUser user, BinaryReader r)
		{
			int type = r.ReadInt32();
			if (type == RmiLogin)
			{
				string uid = Text(r), nick = Text(r), key = Text(r);
				int code = key != ChatKey ? 2 : uid.Length == 0 ? 3 : nick.Length == 0 ? 4 : 1;
				if (code == 1)
				{
					ChatUser old = Online(uid);
					if (old != null) LogOut(old, LoginAgain);
					user.Uid = uid;
					user.Nick = nick;
					user.Channels.Add(World);
				}
				Send(user, RmiLoginAck, code);
				return;
			}
			if (user.Uid == null)
			{
				Send(user, RmiReturn, NotLoggedIn);
				return;
			}
			switch (type)
			{
				case RmiHeart:
					Send(user, RmiHeartAck);
					break;
				case RmiEnterChannel:
				{
					// A legion's channel is open to its members.
					string channel = Text(r);
					JsonNode legion = Users[user.Uid] == null ? null : Users[user.Uid]["Legion"];
					bool member = legion != null && channel == "Legion_" + Str(legion["LegionId"]);
					if (member) user.Channels.Add(channel);
					Send(user, member ? RmiEnterChannelSucess : RmiEnterChannelFailure, channel);
					break;
				}
				case RmiSendToChannel:
				{
					int kind = r.ReadInt32();
					string channel = Text(r), content = Text(r);
					if (Banned(user) || !user.Channels.Contains(channel)) break;
					foreach (ChatUser u in m_chatUsers.Where(u => u.Channels.Contains(channel)).ToList())
						Send(u, RmiServerToChannel, kind, user.Uid, user.Nick, channel, content);
					break;
				}
				case RmiSendToTarget:
				{
					int kind = r.ReadInt32();
					string target = Text(r), content = Text(r);
					if (Banned(user)) break;
					ChatUser to = Online(target);
					if (to == null)
					{
						Send(user, RmiReturn, TargetOffline);
						break;
					}
					// The sender gets the line too, as the chat shows both sides.
					foreach (ChatUser u in new[] { to, user }.Distinct())
						Send(u, RmiServerToTarget, kind, user.Uid, user.Nick, to.Nick, content);
					break;
				}
			}
		}

		/// <summary>The legion channel's battle message: the territory whose battle room changed, to the legion's members online but one.</summary>
		void LegionBattleMessage(string legionId, string territoryId, string uid)
		{
			foreach (ChatUser u in m_chatUsers.Where(u => u.Uid != null && u.Uid != uid && u.Channels.Contains("Legion_" + legionId)).ToList())
				Send(u, RmiServerToTarget, LegionBattleMsg, "php", "php", u.Nick, territoryId);
		}

		/// <summary>A banned user's lines are dropped; they are told the seconds left.</summary>
		bool Banned(ChatUser user)
		{
			DateTime until;
			int left = m_chatBans.TryGetValue(user.Uid, out until) ? (int)Math.Ceiling((until - DateTime.UtcNow).TotalSeconds) : 0;
			if (left > 0) Send(user, RmiBan, left.ToString());
			return left > 0;
		}

		void LogOut(ChatUser user, int code)
		{
			Send(user, RmiReturn, code);
			user.Uid = null;
			user.Channels.Clear();
		}

		/// <summary>Sends a message: its id, then each part, a number as 4 bytes, a string as its length and UTF-8.</summary>
		static void Send(ChatUser to, int type, params object[] parts)
		{
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write(0);
			w.Write(type);
			foreach (object part in parts)
			{
				if (part is int) { w.Write((int)part); continue; }
				byte[] text = Encoding.UTF8.GetBytes((string)part);
				w.Write(text.Length);
				w.Write(text);
			}
			byte[] bytes = m.ToArray();
			BitConverter.TryWriteBytes(bytes.AsSpan(0, 4), bytes.Length - 4);
			try { to.Stream.Write(bytes, 0, bytes.Length); }
			catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
		}

		/// <summary>
		/// A system message of the game server, to the user of that uid (null: every user online), with
		/// the change of state it tells of: "bossstart" (a new world boss is up; world channel), "bosshp" (arg:
		/// its HP, which the boss then has; none: the boss's HP), "bossaward" (arg: the award list), "joinlegion" (arg: the id of a legion of data.json
		/// "legionWar" "legions"), "outlegion", "box" (a salary box), "friend" (a friend request), "thieve", "pay",
		/// "boss" (the user's boss fight is fought), "ban" (arg: seconds), "dup" (logged in elsewhere).
		/// Returns how many users got it.
		/// </summary>
		public int ChatSystem(string what, string uid = null, string arg = null)
		{
			lock (Lock)
			{
				// The boss's messages tell of its state (Boss.cs): a start starts a boss, the HP is the boss's, a fight's end is its fight fought.
				if (what == "bossstart") BossStart();
				if (what == "bosshp") arg = BossHp(arg);
				if (what == "boss") BossFightsDone(uid);
				List<ChatUser> to = m_chatUsers.Where(u => u.Uid != null && (uid == null || u.Uid == uid)).ToList();
				foreach (ChatUser u in to)
				{
					JsonObject user = (JsonObject)Users[u.Uid] ?? new JsonObject();
					switch (what)
					{
						case "bossstart": user["Boss"] = 1; Send(u, RmiServerToChannel, 102, "php", "php", World, string.Empty); continue;
						case "bosshp": Send(u, RmiServerToChannel, 104, "php", "php", World, arg); continue;
						case "bossaward": Send(u, RmiServerToChannel, 105, "php", "php", World, arg); continue;
						case "ban": m_chatBans[u.Uid] = DateTime.UtcNow.AddSeconds(int.Parse(arg)); Send(u, RmiBan, arg); continue;
						case "dup": LogOut(u, LoginAgain); continue;
						case "joinlegion":
						{
							// A member of the legion of data.json "legionWar" "legions", in its channel.
							JsonNode legion = War["legions"][arg ?? string.Empty];
							user["Legion"] = legion == null ? null : new JsonObject { ["LegionId"] = arg, ["LegionName"] = Str(legion["Name"]), ["StrengExpAdd"] = Int(legion["StrengExpAdd"]), ["Duty"] = "3" };
							u.Channels.RemoveWhere(c => c.StartsWith("Legion_"));
							if (legion != null) u.Channels.Add("Legion_" + arg);
							break;
						}
						case "outlegion": user.Remove("Legion"); u.Channels.RemoveWhere(c => c.StartsWith("Legion_")); break;
						case "box": user["SalaryCount"] = (int)(user["SalaryCount"] ?? 0) + 1; break;
						case "friend": user["FriendApplyNum"] = (int)(user["FriendApplyNum"] ?? 0) + 1; break;
					}
					Send(u, RmiServerToTarget, 100, "php", "php", u.Nick, what);
				}
				return to.Count;
			}
		}
	}
}
