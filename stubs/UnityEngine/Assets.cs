// Stand-in for the Unity engine (UnityEngine): blank holders for art (textures, materials,
// shaders, sounds), text assets, the stand-in's asset bundle file (JSON: named assets),
// and the plain components the code reaches (camera, colliders, audio, particles).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; } = 2;
		public int height { get; set; } = 2;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>A blank holder has no pixels to decode.</summary>
		public bool LoadImage(byte[] bytes) { return bytes != null && bytes.Length > 0; }
		Color[] m_pixels;

		/// <summary>A readable texture keeps its pixels; coordinates repeat, as the default wrap mode does.</summary>
		public void SetPixel(int x, int y, Color c)
		{
			if (m_pixels == null) m_pixels = new Color[width * height];
			m_pixels[Wrap(y, height) * width + Wrap(x, width)] = c;
		}
		public Color GetPixel(int x, int y) { return m_pixels == null ? Color.clear : m_pixels[Wrap(y, height) * width + Wrap(x, width)]; }
		static int Wrap(int v, int n) { return (v % n + n) % n; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Never gives null, unlike Unity, which returns null for a shader name it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		/// <summary>
		/// The value is dropped and cannot be read back, unlike Unity's Material, which keeps it.
		/// </summary>
		public void SetFloat(string propertyName, float value) { }
		public void SetVector(string propertyName, Vector4 value) { }
	}

	public class AudioClip : Object { }

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
	}

	/// <summary>A bundle is a JSON file: {"assets":[{"name":..,"type":"UnityEngine.TextAsset","text":..}, ...]}.</summary>
	public class AssetBundle : Object
	{
		readonly List<KeyValuePair<string, JsonElement>> m_assets = new List<KeyValuePair<string, JsonElement>>();

		internal static AssetBundle FromBytes(byte[] bytes)
		{
			try
			{
				AssetBundle b = new AssetBundle();
				using (JsonDocument doc = JsonDocument.Parse(bytes))
					foreach (JsonElement a in doc.RootElement.GetProperty("assets").EnumerateArray())
						b.m_assets.Add(new KeyValuePair<string, JsonElement>(a.GetProperty("name").GetString(), a.Clone()));
				return b;
			}
			catch (Exception) { return null; }
		}

		public Object Load(string name, Type type)
		{
			foreach (var pair in m_assets)
			{
				if (pair.Key != name) continue;
				JsonElement a = pair.Value;
				JsonElement v;
				string typeName = a.TryGetProperty("type", out v) ? v.GetString() : "UnityEngine.Object";
				if (type != typeof(Object) && type != null && type.FullName != typeName) continue;
				if (a.TryGetProperty("text", out v))
				{
					TextAsset t = new TextAsset(Encoding.UTF8.GetBytes(v.GetString()));
					t.name = name;
					return t;
				}
				Type t2 = Engine.FindType(typeName) ?? Type.GetType(typeName + ", UnityEngine") ?? typeof(Object);
				return Resources.Placeholder(name, t2);
			}
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		// The UI camera over a UIRoot that keeps a pixel a unit: the screen's centre is the camera's place.
		public Vector3 ScreenToWorldPoint(Vector3 p) { Vector3 c = transform.position; return new Vector3(c.x + p.x - pixelWidth / 2f, c.y + p.y - pixelHeight / 2f, c.z + p.z); }
	}

	public class Collider : Component
	{
		[SerializeField] internal bool m_colliderEnabled = true;
		public bool enabled { get { return m_colliderEnabled; } set { m_colliderEnabled = value; } }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_size = Vector3.one;
		[SerializeField] Vector3 m_center = Vector3.zero;
		public Vector3 size { get { return m_size; } set { m_size = value; } }
		public Vector3 center { get { return m_center; } set { m_center = value; } }
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_clip;
		public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// No sound plays, so isPlaying stays true until Stop, whereas in Unity it turns false when
		/// a clip that does not loop ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool loop { get; set; }
		public void Play(bool withChildren) { isPlaying = true; }
	}
}
