// Stand-in for the Unity engine (UnityEngine): Resources.Load reads the views the prefabs would
// hold (003_Renbemex/Resources/<path>.json) and text data (<path>.txt); art is a blank
// placeholder. Cloner makes Instantiate's deep copy and fills the reference fields a view leaves
// unset with a child named after the field, as the prefab's own widget would be.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		internal static void ClearCache() { s_cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type)
		{
			if (type == null || type == typeof(object)) type = typeof(Object);
			string key = path + "|" + type.FullName;
			Object found;
			if (s_cache.TryGetValue(key, out found) && found) return found;
			found = LoadUncached(path, type);
			if (found != null) s_cache[key] = found;
			return found;
		}

		static Object LoadUncached(string path, Type type)
		{
			string file = Path.Combine(Engine.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
			if (File.Exists(file + ".json") && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				GameObject go = Views.LoadAsset(file + ".json", Path.GetFileName(path));
				return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
			}
			foreach (string ext in new[] { ".txt", ".bytes" })
			{
				if (File.Exists(file + ext) && (type == typeof(Object) || type == typeof(TextAsset)))
				{
					TextAsset t = new TextAsset(File.ReadAllBytes(file + ext));
					t.name = Path.GetFileName(path);
					return t;
				}
			}
			return Placeholder(path, type);
		}

		/// <summary>
		/// Blank art: a texture (Imgs, Textures), a sound (Sound) or an empty object (Effects and the
		/// widget library's atlases and fonts) of the name asked for. Anything else that is missing
		/// is missing, as in the engine.
		/// </summary>
		internal static Object Placeholder(string path, Type type)
		{
			string p = path.ToLowerInvariant();
			if (p.StartsWith("assets/resources/")) p = p.Substring("assets/resources/".Length);
			Type art = p.StartsWith("sound") ? typeof(AudioClip)
				: p.StartsWith("imgs") || p.StartsWith("textures") ? typeof(Texture2D)
				: p.StartsWith("effects") || p.StartsWith("atlas") || p.StartsWith("fonts") ? typeof(GameObject)
				: null;
			if (art == null || !type.IsAssignableFrom(art) && !(art == typeof(Texture2D) && type == typeof(Texture))) return null;
			Object o;
			if (art == typeof(GameObject))
			{
				Engine.s_buildingAsset++;
				try { o = new GameObject(Path.GetFileName(path)); }
				finally { Engine.s_buildingAsset--; }
				return o;
			}
			o = art == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)new AudioClip();
			o.name = Path.GetFileName(path);
			return o;
		}

		/// <summary>
		/// Does nothing in this stub, so later Load calls still return the cached object, while
		/// Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object asset) { }

		/// <summary>
		/// Unloads nothing and reports done at once in this stub, while Unity works asynchronously
		/// and frees the assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	/// <summary>Builds the object trees of views and scene roots from their JSON.</summary>
	public static class Views
	{
		/// <summary>Loads a view file as an asset (a prefab): not in the scene, no messages.</summary>
		public static GameObject LoadAsset(string file, string defaultName)
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				Engine.s_buildingAsset++;
				try { return Build(doc.RootElement, defaultName); }
				finally { Engine.s_buildingAsset--; }
			}
		}

		/// <summary>Builds a live root object of a scene from a JSON object, then wakes it.</summary>
		public static GameObject Spawn(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
			{
				GameObject go = Build(doc.RootElement, "GameObject");
				Engine.WakeTree(go);
				return go;
			}
		}

		/// <summary>Instantiates the view at a Resources path as a live root object of the scene.</summary>
		public static GameObject Spawn(string resourcePath, string name)
		{
			GameObject prefab = Resources.Load(resourcePath, typeof(GameObject)) as GameObject;
			GameObject go = (GameObject)Object.Instantiate(prefab);
			go.name = name ?? prefab.name;
			return go;
		}

		class Pending
		{
			public Component component;
			public JsonElement spec;
		}

		static GameObject Build(JsonElement spec, string defaultName)
		{
			List<Pending> pending = new List<Pending>();
			GameObject root = BuildTree(spec, defaultName, null, pending);
			for (int i = 0; i < pending.Count; i++) Apply(pending[i], root, pending);
			foreach (Component c in root.GetComponentsInChildren<Component>(true)) AutoFill(c, new HashSet<Type>(), 0);
			return root;
		}

		static GameObject BuildTree(JsonElement spec, string defaultName, Transform parent, List<Pending> pending)
		{
			JsonElement v;
			string name = spec.TryGetProperty("name", out v) ? v.GetString() : defaultName;
			GameObject go = new GameObject(name);
			if (parent != null) Attach(go, parent);
			if (spec.TryGetProperty("active", out v)) go.m_activeSelf = v.GetBoolean();
			if (spec.TryGetProperty("components", out v))
			{
				foreach (JsonElement cs in v.EnumerateArray())
				{
					string typeName = cs.GetProperty("type").GetString();
					Type type = Engine.FindType(typeName);
					if (type == null) throw new InvalidOperationException("View " + name + ": no component type " + typeName);
					Component c = Engine.CreateComponent(type, go);
					pending.Add(new Pending { component = c, spec = cs });
				}
			}
			if (spec.TryGetProperty("children", out v))
				foreach (JsonElement child in v.EnumerateArray()) BuildTree(child, "GameObject", go.transform, pending);
			return go;
		}

		internal static void Attach(GameObject go, Transform parent)
		{
			go.transform.m_parent = parent;
			parent.m_children.Add(go.transform);
		}

		static void Apply(Pending p, GameObject root, List<Pending> pending)
		{
			Component c = p.component;
			foreach (JsonProperty prop in p.spec.EnumerateObject())
			{
				if (prop.Name == "type") continue;
				if (prop.Name == "enabled")
				{
					if (c is Behaviour) ((Behaviour)c).m_Enabled = prop.Value.GetBoolean();
					else if (c is Collider) ((Collider)c).enabled = prop.Value.GetBoolean();
					continue;
				}
				FieldInfo f = Cloner.SerializedFields(c.GetType()).FirstOrDefault(x => x.Name == prop.Name);
				if (f != null)
				{
					f.SetValue(c, Convert(prop.Value, f.FieldType, prop.Name, c.gameObject, root, pending));
					continue;
				}
				PropertyInfo pi = c.GetType().GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public);
				if (pi == null || !pi.CanWrite) throw new InvalidOperationException("View: " + c.GetType().Name + " has no field " + prop.Name);
				pi.SetValue(c, Convert(prop.Value, pi.PropertyType, prop.Name, c.gameObject, root, pending));
			}
		}

		static bool IsReference(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

		static object Convert(JsonElement v, Type t, string name, GameObject owner, GameObject root, List<Pending> pending)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (IsReference(t))
			{
				GameObject go;
				if (v.ValueKind == JsonValueKind.String)
				{
					string path = v.GetString();
					Transform tr = path == "." ? root.transform : root.transform.Find(path);
					if (tr == null) throw new InvalidOperationException("View " + root.name + ": no object at " + path);
					go = tr.gameObject;
				}
				else
				{
					int start = pending.Count;
					go = BuildTree(v, name, owner.transform, pending);
				}
				if (t == typeof(GameObject)) return go;
				Component comp = go.GetComponent(t);
				if (comp == null) comp = Engine.CreateComponent(t, go);
				return comp;
			}
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = new List<object>();
				if (v.ValueKind == JsonValueKind.Number && IsReference(et))
				{
					for (int i = 0; i < v.GetInt32(); i++)
						items.Add(Cloner.FillChild(owner, name + "[" + i + "]", et, new HashSet<Type>(), 0));
				}
				else
				{
					int i = 0;
					foreach (JsonElement e in v.EnumerateArray()) items.Add(Convert(e, et, name + "[" + i++ + "]", owner, root, pending));
				}
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(et, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object o in items) list.Add(o);
				return list;
			}
			if (t == typeof(Texture2D) && v.ValueKind == JsonValueKind.Object)
			{
				// A readable texture whose pixels the code reads (a mask): its size and pixels, rows from the bottom.
				Texture2D tex = new Texture2D(v.GetProperty("width").GetInt32(), v.GetProperty("height").GetInt32());
				int i = 0;
				foreach (JsonElement px in v.GetProperty("pixels").EnumerateArray()) { tex.SetPixel(i % tex.width, i / tex.width, (Color)Convert(px, typeof(Color), name, owner, root, pending)); i++; }
				return tex;
			}
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
			if (v.ValueKind == JsonValueKind.Object)
			{
				object o = Activator.CreateInstance(t);
				foreach (JsonProperty prop in v.EnumerateObject())
				{
					FieldInfo f = t.GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f == null) throw new InvalidOperationException("View: " + t.Name + " has no field " + prop.Name);
					f.SetValue(o, Convert(prop.Value, f.FieldType, prop.Name, owner, root, pending));
				}
				return o;
			}
			throw new InvalidOperationException("View: cannot set " + name + " of type " + t.Name + " from " + v.GetRawText());
		}

		/// <summary>Fills what the engine's serializer would: unset references with their widget, strings, arrays and lists never null.</summary>
		internal static void AutoFill(Component c, HashSet<Type> chain, int depth)
		{
			if (!Cloner.IsGameType(c.GetType())) return;
			chain = new HashSet<Type>(chain) { c.GetType() };
			foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
			{
				if (f.GetValue(c) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(c, string.Empty);
				else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
				else if (IsReference(t))
				{
					if (depth > 6 || chain.Contains(t)) continue;
					object child = Cloner.FillChild(c.gameObject, f.Name, t, chain, depth + 1);
					if (child != null) f.SetValue(c, child);
				}
				else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
					f.SetValue(c, Activator.CreateInstance(t));
			}
		}
	}

	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly s_engine = typeof(Object).Assembly;

		/// <summary>The game's own classes (not the engine's nor the widget stand-in's).</summary>
		internal static bool IsGameType(Type t)
		{
			return t.Assembly != s_engine && t.Assembly.GetName().Name != "NGUI";
		}

		internal static object FillChild(GameObject owner, string name, Type t, HashSet<Type> chain, int depth)
		{
			if (t == typeof(Collider)) t = typeof(BoxCollider);
			if (t != typeof(GameObject) && (t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))) return null;
			GameObject go = new GameObject(name);
			Views.Attach(go, owner.transform);
			if (t == typeof(GameObject) || t == typeof(Transform)) return t == typeof(GameObject) ? (object)go : go.transform;
			Component c = Engine.CreateComponent(t, go);
			Views.AutoFill(c, chain, depth);
			return c;
		}

		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] found;
			if (s_fields.TryGetValue(type, out found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType, true))
						list.Add(f);
			found = list.ToArray();
			s_fields[type] = found;
			return found;
		}

		static bool Serializable(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (allowCollection && t.IsArray && t.GetArrayRank() == 1) return Serializable(t.GetElementType(), false);
			if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], false);
			if (t.IsGenericType || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.Assembly == s_engine && t.IsValueType) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && (t.IsValueType || IsGameType(t));
		}

		internal static Object Instantiate(Object original)
		{
			// A null original fails here with a NullReferenceException when its type is read on
			// the next branch, while Unity's Instantiate throws an ArgumentException saying the
			// object to instantiate is null.
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				foreach (FieldInfo f in SerializedFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
				copy.name = original.name;
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcGo, null, map, pairs);
			root.name = srcGo.name + "(Clone)";
			foreach (var pair in pairs)
				foreach (FieldInfo f in SerializedFields(pair.Key.GetType()))
					f.SetValue(pair.Value, Copy(f.GetValue(pair.Key), f.FieldType, map));
			if (!root.m_isAsset) Engine.WakeTree(root);
			return original is GameObject ? root : map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name);
			dst.m_activeSelf = src.m_activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			if (parent != null) Views.Attach(dst, parent);
			map[src] = dst;
			foreach (Component c in src.m_components)
			{
				if (c.m_destroyed) continue;
				Component d = Engine.CreateComponent(c.GetType(), dst);
				map[c] = d;
				pairs.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform t in src.m_transform.m_children.ToArray()) CloneTree(t.gameObject, dst.transform, map, pairs);
			return dst;
		}

		static object Copy(object value, Type declared, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (value is Array)
			{
				Array src = (Array)value;
				Array dst = Array.CreateInstance(src.GetType().GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(Copy(src.GetValue(i), src.GetType().GetElementType(), map), i);
				return dst;
			}
			if (value is IList && value.GetType().IsGenericType)
			{
				IList dst = (IList)Activator.CreateInstance(value.GetType());
				foreach (object e in (IList)value) dst.Add(Copy(e, null, map));
				return dst;
			}
			Type t = value.GetType();
			if (t.IsClass && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && IsGameType(t) && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object dst = Activator.CreateInstance(t);
				// Only the public fields of a nested serializable class are copied in this stub,
				// while Unity's Instantiate also copies its private fields marked SerializeField.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
					if (!f.IsInitOnly) f.SetValue(dst, Copy(f.GetValue(value), f.FieldType, map));
				return dst;
			}
			return value;
		}

		sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}
	}
}
