// Stand-in for the host's part: the Unity player on a terminal. The typed lines are the
// player's finger and eyes: show, click <path>, tap <path> <x> <y>, drag <path> [<dx> <dy>],
// type <path> <text>, wait <frames>, quit; and chat <what> [arg], a system message of the game
// server through the chat server.
using System;
using System.IO;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string data = Environment.GetEnvironmentVariable("RENBEMEX_DATA") ?? Path.Combine(Path.GetTempPath(), "renbemex-player");
			int port = (int)ServerStandIn.Server.Settings()["port"];
			using (Host host = Host.Boot(data, port))
			{
				// A player's frames come in real time, as the chat server expects.
				Engine.MaxSpeed = 1f;
				host.Settle(60);
				Console.WriteLine("scene " + Application.loadedLevelName + ": type show, click <path>, tap <path> <x> <y>, drag <path> [<dx> <dy>], type <path> <text>, wait <frames>, quit");
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					string[] parts = line.Trim().Split(new[] { ' ' }, 3);
					switch (parts[0])
					{
						case "": break;
						case "show": Console.Write(host.Show()); break;
						case "click":
							Console.WriteLine(parts.Length > 1 && host.Click(line.Trim().Substring(5).Trim()) ? "clicked" : "nothing to click there");
							host.Settle(30);
							break;
						case "tap":
						case "drag":
							// The path may hold spaces: the two numbers are the line's last words.
							string[] words = line.Trim().Split(' ');
							float a, b;
							bool done = words.Length > 3 && float.TryParse(words[words.Length - 2], out a) && float.TryParse(words[words.Length - 1], out b)
								&& (parts[0] == "tap" ? host.Tap(string.Join(" ", words, 1, words.Length - 3), a, b) : host.Drag(string.Join(" ", words, 1, words.Length - 3), a, b));
							// A drag without distances brings a list's item to the list's middle.
							if (!done && parts[0] == "drag" && parts.Length > 1) done = host.Drag(line.Trim().Substring(4).Trim());
							Console.WriteLine(done ? (parts[0] == "tap" ? "tapped" : "dragged") : "nothing to " + parts[0] + " there");
							host.Settle(30);
							break;
						case "type":
							Console.WriteLine(parts.Length > 2 && host.Type(parts[1], parts[2]) ? "typed" : "no input there");
							host.Settle(1);
							break;
						case "wait":
							int n;
							host.Frames(parts.Length > 1 && int.TryParse(parts[1], out n) ? n : 30);
							host.Settle(0);
							break;
						case "chat":
							// A system message of the game server through the chat server (ServerStandIn.Server.ChatSystem).
							Console.WriteLine(parts.Length > 1 ? "sent to " + host.Server.ChatSystem(parts[1], null, parts.Length > 2 ? parts[2] : null) + " online" : "chat <what> [arg]");
							System.Threading.Thread.Sleep(100);
							host.Settle(30);
							break;
						case "quit": return;
						default: Console.WriteLine("commands: show, click <path>, tap <path> <x> <y>, drag <path> [<dx> <dy>], type <path> <text>, wait <frames>, chat <what> [arg], quit"); break;
					}
					if (Application.HasQuit) return;
				}
			}
		}
	}
}
