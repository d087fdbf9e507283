// Stand-in for the host's part: the Unity player. It starts the server stand-in on loopback,
// points the engine's hosts setting at it, holds the scene table and runs the frames; the typed
// commands (Program) and the tests go through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Player
{
	public sealed class Host : IDisposable
	{
		public readonly ServerStandIn.Server Server;
		readonly string m_strState;

		Host(ServerStandIn.Server server, string state) { Server = server; m_strState = state; }

		/// <summary>
		/// Starts the server stand-in (on its settings' port, or on a free one with port 0) with the
		/// state it saved under persistentDataPath when the host last ended, resets the engine with its
		/// saved data there, and loads scene logo.
		/// </summary>
		public static Host Boot(string persistentDataPath, int port)
		{
			JsonObject settings = ServerStandIn.Server.Settings();
			Engine.Assemblies.Add(typeof(GameClient).Assembly);
			Engine.Assemblies.Add(typeof(UIWidget).Assembly);
			string state = Path.Combine(persistentDataPath, "server-state.json");
			ServerStandIn.Server server = ServerStandIn.Server.Start(port, File.Exists(state) ? state : null);
			string local = "127.0.0.1:" + server.Port;
			WWW.Hosts.Clear();
			WWW.Hosts["127.0.0.1:" + (int)settings["port"]] = local;
			foreach (JsonNode host in settings["hosts"].AsArray()) WWW.Hosts[host.ToString()] = local;
			Engine.Reset(persistentDataPath);
			Engine.SceneLoader = LoadScene;
			Application.LoadLevel("logo");
			Engine.Step();
			return new Host(server, state);
		}

		/// <summary>A new start of the game on the same phone (its saved data kept), the servers running on.</summary>
		public void Restart()
		{
			Engine.Reset(Application.persistentDataPath);
			Application.LoadLevel("logo");
			Engine.Step();
		}

		/// <summary>The scene table: the root objects each scene holds.</summary>
		static void LoadScene(string name)
		{
			JsonObject scenes = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "scenes.json")));
			JsonNode roots = scenes[name];
			if (roots == null) throw new InvalidOperationException("no scene " + name);
			foreach (JsonNode root in roots.AsArray())
			{
				JsonNode view = root["view"];
				if (view != null) Views.Spawn(view.ToString(), null);
				else Views.Spawn(root.ToJsonString());
			}
		}

		public void Frames(int n) { Engine.Run(n); }

		/// <summary>Runs frames until no request is on its way, at least the given number.</summary>
		public void Settle(int atLeast)
		{
			for (int i = 0; i < 900 && (i < atLeast || WWW.Busy); i++) Engine.Step();
		}

		/// <summary>An active object by its path from a root, e.g. "LogoScene/m_pobjVersion" (see Child).</summary>
		public GameObject Find(string path)
		{
			string[] parts = path.Split(new[] { '/' }, 2);
			foreach (GameObject root in Engine.Roots())
			{
				if (root.name != parts[0] || !root.activeInHierarchy) continue;
				if (parts.Length == 1) return root;
				Transform t = Child(root.transform, parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		/// <summary>Transform.Find, where a part "name#2" is the second child of that name (the clones of one template share it).</summary>
		static Transform Child(Transform t, string path)
		{
			foreach (string part in path.Split('/'))
			{
				int hash = part.LastIndexOf('#'), n;
				if (hash < 0 || !int.TryParse(part.Substring(hash + 1), out n)) t = t.Find(part);
				else t = t.Cast<Transform>().Where(c => c.name == part.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
				if (t == null) return null;
			}
			return t;
		}

		/// <summary>A finger's drag that brings the object to the middle of its list and lets go, where the list centres on its middle child.</summary>
		public bool Drag(string path)
		{
			GameObject go = Find(path);
			for (Transform t = go == null ? null : go.transform; t != null && t.parent != null; t = t.parent)
			{
				UICenterOnChild center = t.parent.GetComponent<UICenterOnChild>();
				if (center == null) continue;
				// The finger moves the draggable panel above the list (or the list), by the list's offset in it too.
				UIDraggablePanel panel = NGUITools.FindInParents<UIDraggablePanel>(center.gameObject);
				Transform moved = panel != null ? panel.transform : center.transform;
				Vector3 at = t.localPosition;
				for (Transform up = center.transform; up != moved.parent; up = up.parent) at += up.localPosition;
				moved.localPosition -= at;
				center.Recenter();
				return true;
			}
			return false;
		}

		/// <summary>A finger's tap; false when there is no such active object or it takes no taps.</summary>
		public bool Click(string path) { return UICamera.Click(Find(path)); }

		/// <summary>A finger's tap at a screen point (pixels from the bottom left of the 960x640 screen).</summary>
		public bool Tap(string path, float x, float y) { return UICamera.Touch(Find(path), new Vector2(x, y), Vector2.zero); }

		/// <summary>A finger put down at the screen's centre and moved by the distance before it is lifted.</summary>
		public bool Drag(string path, float dx, float dy) { return UICamera.Touch(Find(path), new Vector2(Screen.width / 2f, Screen.height / 2f), new Vector2(dx, dy)); }

		/// <summary>Types into an input field; false when the path holds no input.</summary>
		public bool Type(string path, string text)
		{
			GameObject go = Find(path);
			UIInput input = go == null ? null : go.GetComponent<UIInput>();
			if (input == null) return false;
			input.selected = true;
			input.text = text;
			return true;
		}

		/// <summary>The text a label at the path shows.</summary>
		public string Text(string path)
		{
			GameObject go = Find(path);
			UILabel label = go == null ? null : go.GetComponent<UILabel>();
			return label == null ? null : label.text;
		}

		/// <summary>The active object tree with each widget's text, sprite or texture.</summary>
		public string Show()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("scene " + Application.loadedLevelName);
			foreach (GameObject root in Engine.Roots())
				if (root.activeInHierarchy) Print(sb, root, 0);
			return sb.ToString();
		}

		static void Print(StringBuilder sb, GameObject go, int depth)
		{
			sb.Append(new string(' ', depth * 2)).Append(go.name);
			foreach (Component c in go.GetComponents<Component>())
			{
				if (c is UILabel) sb.Append("  \"").Append(((UILabel)c).text.Replace("\n", "\\n")).Append('"');
				if (c is UILabel && ((UILabel)c).color != Color.white) sb.Append("  color:").Append(((UILabel)c).color);
				else if (c is UISprite && ((UISprite)c).spriteName != string.Empty) sb.Append("  sprite:").Append(((UISprite)c).spriteName);
				else if (c is UITexture && ((UITexture)c).mainTexture != null) sb.Append("  texture:").Append(((UITexture)c).mainTexture.name);
				else if (c is UIInput) sb.Append("  input:\"").Append(((UIInput)c).text).Append('"');
				else if (c is UICheckbox) sb.Append(((UICheckbox)c).isChecked ? "  [x]" : "  [ ]");
				else if (c is NGUIHTML) sb.Append("  html:\"").Append(((NGUIHTML)c).html).Append('"');
			}
			Collider col = go.GetComponent<Collider>();
			if (col != null && !col.enabled) sb.Append("  (no taps)");
			sb.AppendLine();
			foreach (Transform t in go.transform)
				if (t.gameObject.activeSelf) Print(sb, t.gameObject, depth + 1);
		}

		/// <summary>Ends the host: the server's state is saved for its next start.</summary>
		public void Dispose()
		{
			Server.Save(m_strState);
			Server.Dispose();
		}
	}
}
