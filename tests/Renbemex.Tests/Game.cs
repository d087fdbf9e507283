using System;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renbemex.Tests
{
	/// <summary>The game as the Player starts it: the server stand-in on a free port, scene logo loaded, saved data in a fresh folder.</summary>
	public sealed class Game : IDisposable
	{
		public readonly Host Host;
		readonly string m_dir;

		public Game()
		{
			m_dir = Path.Combine(Path.GetTempPath(), "renbemex-test-" + Guid.NewGuid().ToString("N"));
			Host = Host.Boot(m_dir, 0);
		}

		public void Dispose()
		{
			Host.Dispose();
			try { Directory.Delete(m_dir, true); } catch (IOException) { }
		}
	}
}
