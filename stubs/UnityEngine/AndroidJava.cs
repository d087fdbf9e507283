// Stand-in for the Unity engine (UnityEngine): AndroidJavaClass and AndroidJavaObject, the bridge
// to the phone's Java side. There is no phone: a call reaches the native plugin stand-in
// registered for the Java class (NativePlugins), which answers as the Java side would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>The Java side's part of each native class the game calls, by class name.</summary>
	public static class NativePlugins
	{
		public delegate object Handler(string method, object[] args);

		public static readonly Dictionary<string, Handler> Classes = new Dictionary<string, Handler>();

		static NativePlugins() { NativeDevice.Register(); }
	}

	public class AndroidJavaObject : IDisposable
	{
		protected readonly string m_className;

		public AndroidJavaObject(string className, params object[] args) { m_className = className; }

		object Dispatch(string method, object[] args)
		{
			NativePlugins.Handler h;
			if (NativePlugins.Classes.TryGetValue(m_className, out h)) return h(method, args ?? new object[0]);
			throw new Exception("java.lang.ClassNotFoundException: " + m_className);
		}

		public void Call(string methodName, params object[] args) { Dispatch(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return (T)Dispatch(methodName, args); }

		/// <summary>A static field of the class: the plugin's singleton object, which answers for the same class.</summary>
		public T GetStatic<T>(string fieldName)
		{
			object value = Dispatch("get:" + fieldName, new object[0]);
			if (value == null && typeof(T) == typeof(AndroidJavaObject)) value = new AndroidJavaObject(m_className);
			return (T)value;
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
