// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with the engine's
// "destroyed equals null" rule, Instantiate as a deep copy, Destroy at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId = 1;
		internal bool m_destroyed;
		internal string m_name = string.Empty;
		readonly int m_id = s_nextId++;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object o)
		{
			if (o == null) return IsNull(this);
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode() { return m_id; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}

		/// <summary>Unity 4's other name of Destroy.</summary>
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null && obj is Component) go = ((Component)obj).gameObject;
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original);
		}

		/// <summary>
		/// Only components are searched here, so asking for typeof(GameObject) gives null, while
		/// Unity returns an active GameObject.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				Component c = go.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectOfType(typeof(T)) as T;
		}

		/// <summary>
		/// As in FindObjectOfType, only components are gathered here, while Unity also returns
		/// GameObjects when that type is asked for.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c) && !c.m_destroyed) list.Add(c);
			}
			return list.ToArray();
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
