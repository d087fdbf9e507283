// Stand-in for the Unity engine (UnityEngine): the player loop. One Step() runs one frame:
// Start, Update, Invoke, coroutines, LateUpdate, then the destroys and the scene load of the
// frame. The host (stubs/Player, the tests) sets the scene table through SceneLoader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Each Step moves Time by exactly this amount, so 30 steps make one second, unlike Unity,
		/// where a frame lasts as long as it really took.
		/// </summary>
		public const float FrameTime = 1f / 30f;

		internal static int s_buildingAsset;
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
		static readonly HashSet<Behaviour> s_started = new HashSet<Behaviour>();
		static string s_pendingScene;

		/// <summary>Builds the root objects of a scene: the host's scene table.</summary>
		public static Action<string> SceneLoader;

		/// <summary>Every exception the game's code threw inside a message, a coroutine or an invoke.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>The folder that holds 001_Platform, 002_Renbemex and 003_Renbemex.</summary>
		public static string ProjectRoot = FindProjectRoot();

		public static string ResourcesPath { get { return Path.Combine(ProjectRoot, "003_Renbemex", "Resources"); } }
		public static string StreamingAssetsPath { get { return Path.Combine(ProjectRoot, "003_Renbemex", "StreamingAssets"); } }

		static string FindProjectRoot()
		{
			string env = Environment.GetEnvironmentVariable("RENBEMEX_ROOT");
			if (!string.IsNullOrEmpty(env)) return env;
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "003_Renbemex"))) return d.FullName;
			}
			return Directory.GetCurrentDirectory();
		}

		/// <summary>Drops every object, coroutine and pending call, as a fresh start of the player.</summary>
		public static void Reset(string persistentDataPath)
		{
			foreach (GameObject go in s_objects.ToArray())
				if (go.transform.parent == null) DestroyTree(go, false);
			s_objects.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroys.Clear();
			s_started.Clear();
			s_pendingScene = null;
			Errors.Clear();
			Time.Reset();
			MaxSpeed = 0f;
			s_clock.Restart();
			Application.persistentDataPath = persistentDataPath;
			Directory.CreateDirectory(persistentDataPath);
			Application.loadedLevelName = string.Empty;
			Application.platform = RuntimePlatform.Android;
			PlayerPrefs.Reload();
			Resources.ClearCache();
			WWW.s_pending.Clear();
			NativePlatform.Reset();
		}

		/// <summary>
		/// How many times faster than real time the frames may run; 0 runs them as fast as they go.
		/// A host that talks to live sockets (the Player, the chat's tests) paces them, so that the
		/// game's own timers (the chat's heartbeat) keep step with the network.
		/// </summary>
		public static float MaxSpeed;

		static readonly System.Diagnostics.Stopwatch s_clock = new System.Diagnostics.Stopwatch();

		public static void Step()
		{
			// Before frame 61, Time.time is 2 s, so with MaxSpeed 2 the step sleeps until 1000 ms
			// of wall time have passed since Reset. The loop only sleeps and never drops frames,
			// and with MaxSpeed 0 frames never wait, unlike Unity, where frames always follow real
			// time.
			if (MaxSpeed > 0f)
			{
				double due = Time.time / MaxSpeed * 1000.0;
				double wait = due - s_clock.Elapsed.TotalMilliseconds;
				if (wait > 0) System.Threading.Thread.Sleep((int)Math.Ceiling(wait));
			}
			Time.NextFrame();
			WWW.WaitPending();
			NativePlatform.Deliver();
			// One list for the frame: a script made during the frame starts on the next one anyway.
			List<Behaviour> live = Live();
			foreach (Behaviour b in live)
			{
				if (s_started.Contains(b) || !b.m_awoken || !b.enabled || !b.gameObject.activeInHierarchy || b.m_destroyed) continue;
				s_started.Add(b);
				object r = Messages.Call(b, "Start", null);
				if (r is IEnumerator && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, (IEnumerator)r);
			}
			foreach (Behaviour b in live)
				if (s_started.Contains(b) && b.enabled && b.gameObject.activeInHierarchy && !b.m_destroyed)
					Messages.Call(b, "Update", null);
			RunInvokes();
			RunCoroutines();
			foreach (Behaviour b in live)
				if (s_started.Contains(b) && b.enabled && b.gameObject.activeInHierarchy && !b.m_destroyed)
					Messages.Call(b, "LateUpdate", null);
			RunDestroys();
			if (s_pendingScene != null)
			{
				string scene = s_pendingScene;
				s_pendingScene = null;
				LoadSceneNow(scene);
			}
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		static List<Behaviour> Live()
		{
			List<Behaviour> list = new List<Behaviour>();
			foreach (GameObject go in s_objects.ToArray())
				foreach (Component c in go.m_components.ToArray())
					if (c is Behaviour && !c.m_destroyed) list.Add((Behaviour)c);
			return list;
		}

		internal static void Register(GameObject go) { s_objects.Add(go); }

		internal static IEnumerable<GameObject> SceneObjects() { return s_objects.ToArray(); }

		public static GameObject[] Roots()
		{
			return s_objects.Where(go => go.transform.parent == null && !go.m_destroyed).ToArray();
		}

		// --- scenes ---

		internal static void RequestScene(string name) { s_pendingScene = name; }

		static void LoadSceneNow(string name)
		{
			foreach (GameObject go in Roots())
				if (!go.m_dontDestroy) DestroyTree(go, true);
			Application.loadedLevelName = name;
			if (SceneLoader != null) SceneLoader(name);
		}

		// --- components and activity ---

		/// <summary>The assemblies whose classes views and scenes name; the host adds the game's.</summary>
		public static readonly HashSet<Assembly> Assemblies = new HashSet<Assembly> { typeof(Engine).Assembly };

		internal static Type FindType(string name)
		{
			foreach (Assembly a in Assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies()))
			{
				Type t = a.GetType(name, false);
				if (t != null) return t;
			}
			foreach (Assembly a in Assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies()))
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				foreach (Type t in types)
					if (t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
			}
			return null;
		}

		internal static Component CreateComponent(Type type, GameObject go)
		{
			if (type == typeof(Transform)) return go.transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = go;
			go.m_components.Add(c);
			return c;
		}

		/// <summary>Awake, then OnEnable, for a component added to a live active object.</summary>
		internal static void OnComponentAdded(Component c)
		{
			if (c.gameObject.m_isAsset || !c.gameObject.activeInHierarchy) return;
			Wake(c);
		}

		static void Wake(Component c)
		{
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				Messages.Call(c, "Awake", null);
			}
			if (c is Behaviour && ((Behaviour)c).enabled && !c.m_destroyed && c.gameObject.activeInHierarchy)
				Messages.Call(c, "OnEnable", null);
		}

		/// <summary>Awake and OnEnable for every component of a tree that has just come alive.</summary>
		internal static void WakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_components.ToArray()) if (!c.m_destroyed) Wake(c);
			foreach (Transform t in go.transform) WakeTree(t.gameObject);
		}

		internal static void OnActiveChanged(GameObject go, bool before)
		{
			if (go.m_isAsset) return;
			bool now = go.activeInHierarchy;
			if (before == now) return;
			if (now) WakeTree(go);
			else Disable(go);
		}

		static void Disable(GameObject go)
		{
			foreach (Transform t in go.transform)
				if (t.gameObject.m_activeSelf) Disable(t.gameObject);
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is Behaviour && ((Behaviour)c).enabled && c.m_awoken) Messages.Call(c, "OnDisable", null);
				if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
			}
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (b.gameObject == null || b.gameObject.m_isAsset || !b.gameObject.activeInHierarchy) return;
			if (b.enabled) Wake(b);
			else if (b.m_awoken) Messages.Call(b, "OnDisable", null);
		}

		// --- destroy ---

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			foreach (var pair in s_destroys.ToArray())
			{
				if (pair.Value > Time.time + 1e-4f) continue;
				s_destroys.Remove(pair);
				DestroyNow(pair.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			if (obj is GameObject) DestroyTree((GameObject)obj, true);
			else if (obj is Component)
			{
				Component c = (Component)obj;
				if (c is Transform) { DestroyTree(c.gameObject, true); return; }
				if (c is Behaviour && ((Behaviour)c).enabled && c.m_awoken && c.gameObject.activeInHierarchy) Messages.Call(c, "OnDisable", null);
				if (c.m_awoken) Messages.Call(c, "OnDestroy", null);
				c.m_destroyed = true;
				c.gameObject.m_components.Remove(c);
				if (c is MonoBehaviour) { StopCoroutines((MonoBehaviour)c); CancelInvoke((MonoBehaviour)c, null); }
			}
			else obj.m_destroyed = true;
		}

		static void DestroyTree(GameObject go, bool messages)
		{
			if (go.m_destroyed) return;
			if (messages && go.activeInHierarchy) Disable(go);
			DestroyChildren(go, messages);
			if (go.transform.m_parent != null)
			{
				go.transform.m_parent.m_children.Remove(go.transform);
				go.transform.m_parent = null;
			}
		}

		static void DestroyChildren(GameObject go, bool messages)
		{
			foreach (Transform t in go.transform) DestroyChildren(t.gameObject, messages);
			foreach (Component c in go.m_components.ToArray())
			{
				if (messages && c.m_awoken && !(c is Transform)) Messages.Call(c, "OnDestroy", null);
				c.m_destroyed = true;
				if (c is MonoBehaviour) { StopCoroutines((MonoBehaviour)c); CancelInvoke((MonoBehaviour)c, null); }
				if (c is Behaviour) s_started.Remove((Behaviour)c);
			}
			go.m_destroyed = true;
			s_objects.Remove(go);
		}

		// --- coroutines ---

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.m_owner = owner;
			c.m_stack.Push(routine);
			if (owner.m_destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c.m_done = true;
				return c;
			}
			s_coroutines.Add(c);
			c.m_startFrame = Time.frameCount;
			Advance(c);
			return c;
		}

		static bool Ready(Coroutine c)
		{
			object w = c.m_wait;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time + 1e-4f >= c.m_resumeAt;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void Advance(Coroutine c)
		{
			while (!c.m_done)
			{
				IEnumerator top = c.m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Report(e); c.m_done = true; break; }
				if (!more)
				{
					c.m_stack.Pop();
					if (c.m_stack.Count == 0) c.m_done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.m_stack.Push((IEnumerator)y); continue; }
				c.m_wait = y;
				if (y is WaitForSeconds) c.m_resumeAt = Time.time + ((WaitForSeconds)y).m_seconds;
				return;
			}
			s_coroutines.Remove(c);
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done) { s_coroutines.Remove(c); continue; }
				if (c.m_owner.m_destroyed) { c.m_done = true; s_coroutines.Remove(c); continue; }
				if (c.m_startFrame != Time.frameCount && Ready(c)) Advance(c);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_owner != owner && !ReferenceEquals(c.m_owner, owner)) continue;
				c.m_done = true;
				s_coroutines.Remove(c);
			}
		}

		// --- invoke ---

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			s_invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_invokes.Any(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (Invocation i in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(i)) continue;
				if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
				if (Time.time + 1e-4f < i.time) continue;
				if (i.repeat > 0f) i.time += i.repeat;
				else s_invokes.Remove(i);
				if (i.owner.gameObject.activeInHierarchy) Messages.Call(i.owner, i.method, null);
			}
		}

		internal static void Report(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Errors.Add(e);
			Debug.LogException(e);
		}
	}

	/// <summary>Calls methods by name, as the engine does for its messages.</summary>
	internal static class Messages
	{
		static readonly Dictionary<string, MethodInfo[]> s_cache = new Dictionary<string, MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] found;
			if (s_cache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition() && SameParams(x, m)))
						list.Add(m);
			found = list.ToArray();
			s_cache[key] = found;
			return found;
		}

		static bool SameParams(MethodInfo a, MethodInfo b)
		{
			return a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));
		}

		static MethodInfo Pick(MethodInfo[] methods, object value, out bool withArg)
		{
			withArg = false;
			if (value != null)
			{
				foreach (MethodInfo m in methods)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) { withArg = true; return m; }
				}
			}
			foreach (MethodInfo m in methods)
				if (m.GetParameters().Length == 0) return m;
			if (value == null)
			{
				foreach (MethodInfo m in methods)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && !ps[0].ParameterType.IsValueType) { withArg = true; return m; }
				}
			}
			return null;
		}

		/// <summary>Calls the method on one component; returns what it returned, or null.</summary>
		internal static object Call(Component c, string name, object value)
		{
			bool ignored;
			return Call(c, name, value, out ignored);
		}

		static object Call(Component c, string name, object value, out bool called)
		{
			called = false;
			bool withArg;
			MethodInfo m = Pick(Find(c.GetType(), name), value, out withArg);
			if (m == null) return null;
			called = true;
			// An exception thrown by the message is logged and also collected in Errors, and the
			// caller gets null and goes on, where Unity only logs it.
			try { return m.Invoke(c, withArg ? new[] { value } : null); }
			catch (Exception e) { Engine.Report(e); return null; }
		}

		/// <summary>Sends the message to every script of the object; true if one received it.</summary>
		internal static bool Send(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (c.m_destroyed || !(c is MonoBehaviour)) continue;
				bool called;
				Call(c, name, value, out called);
				received |= called;
			}
			return received;
		}
	}
}
