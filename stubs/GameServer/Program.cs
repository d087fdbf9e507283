// Stand-in for the game's servers: run alone, it listens on the port of settings.json until
// Enter is pressed.
using System;

namespace ServerStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : (int)Server.Settings()["port"];
			using (Server server = Server.Start(port))
			{
				Console.WriteLine("GameServer on 127.0.0.1:" + server.Port + ", chat on " + server.ChatPort + ", Enter stops it");
				Console.ReadLine();
			}
		}
	}
}
