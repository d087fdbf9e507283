using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renbemex.Tests
{
	/// <summary>The game as the Player starts it: the server stand-in on a free port, scene logo loaded, saved data in a fresh folder.</summary>
	public sealed class Game : IDisposable
	{
		public Host Host;
		readonly string m_dir;

		public Game()
		{
			m_dir = Path.Combine(Path.GetTempPath(), "renbemex-test-" + Guid.NewGuid().ToString("N"));
			FreshStatics();
			Host = Host.Boot(m_dir, 0);
		}

		/// <summary>A new start of the app on the same phone: its saved data kept, the servers running on.</summary>
		public void Restart()
		{
			FreshStatics();
			Host.Restart();
		}

		/// <summary>The Player ended and started again on the same phone: the server reads back the state it saved.</summary>
		public void Reboot()
		{
			Host.Dispose();
			FreshStatics();
			Host = Host.Boot(m_dir, 0);
		}

		/// <summary>The singletons a new process would make anew: the game's Singleton&lt;T&gt; and the SDK's own.</summary>
		static void FreshStatics()
		{
			string[] singletons = { "current", "_current", "initialized", "pPServiceManager", "instance_", "m_pobjInstance", "m_SNSPlugin", "m_fbPlugin", "m_vkPlugin" };
			foreach (Type t in typeof(GameClient).Assembly.GetTypes())
			{
				Type target = t.IsGenericTypeDefinition ? null : t;
				if (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>)) target = t.BaseType;
				if (target == null) continue;
				foreach (Type type in new[] { t, target }.Distinct())
					foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
						if (singletons.Contains(f.Name) && !f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
		}

		/// <summary>
		/// From the logo through a guest login and the new player's name "Alice"; the server's user is
		/// then changed as the test says, while the update runs; then scene main, whose lobby asks for
		/// the player's data as it opens. Returns the server's user.
		/// </summary>
		public JsonObject EnterLobby(System.Action<JsonObject> seed = null)
		{
			Host host = Host;
			host.Frames(40);
			host.Click("LogoScene");
			host.Settle(30);
			host.Click("UIRoot/LoginRegister/OnClickUDIDLogin");
			host.Settle(30);
			host.Click("UIRoot/SetNickUI/OnClickWoman");
			host.Type("UIRoot/SetNickUI/m_objName", "Alice");
			host.Click("UIRoot/SetNickUI/OnClickStart");
			JsonObject user = null;
			for (int i = 0; i < 30 && user == null; i++)
			{
				host.Frames(1);
				user = (JsonObject)host.Server.Users.Select(u => u.Value).FirstOrDefault(u => (string)u["NickName"] == "Alice");
			}
			Assert.NotEqual("main", Application.loadedLevelName);
			if (seed != null) seed(user);
			for (int i = 0; i < 30 && Application.loadedLevelName != "main"; i++) host.Settle(30);
			Assert.Equal("main", Application.loadedLevelName);
			host.Settle(3);
			// The lobby shows the events once it has the player's data; the player closes them.
			Assert.True(host.Click("UIRoot/ActivityInterface/OnClickClose"));
			host.Settle(3);
			return user;
		}

		public void Dispose()
		{
			Host.Dispose();
			try { Directory.Delete(m_dir, true); } catch (IOException) { }
		}
	}
}
