// Stand-in for the Unity engine (UnityEngine): blank holders for art (textures, materials,
// shaders, sounds, fonts), text assets, the stand-in's asset bundle file (JSON: named assets),
// and the plain components the code reaches (camera, colliders, renderers, audio, particles).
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
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		/// <summary>Keeps the bytes; a blank holder has no pixels to decode.</summary>
		public byte[] data { get; private set; }
		public bool LoadImage(byte[] bytes) { data = bytes; return bytes != null && bytes.Length > 0; }
		public void Apply() { }
		Color[] m_pixels;

		/// <summary>A readable texture keeps its pixels; coordinates repeat, as the default wrap mode does.</summary>
		public void SetPixel(int x, int y, Color c)
		{
			if (m_pixels == null) m_pixels = new Color[width * height];
			m_pixels[Wrap(y, height) * width + Wrap(x, width)] = c;
		}
		public Color GetPixel(int x, int y) { return m_pixels == null ? Color.clear : m_pixels[Wrap(y, height) * width + Wrap(x, width)]; }
		static int Wrap(int v, int n) { return (v % n + n) % n; }
		public byte[] EncodeToPNG() { return data ?? new byte[0]; }
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public int renderQueue { get; set; }
		public void SetTexture(string propertyName, Texture t) { mainTexture = t; }
		public void SetColor(string propertyName, Color c) { color = c; }
		public void SetFloat(string propertyName, float value) { }
		public void SetVector(string propertyName, Vector4 value) { }
	}

	public class AudioClip : Object
	{
		public float length { get { return 1f; } }
	}

	public class Font : Object { }

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() { m_bytes = new byte[0]; }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public byte[] bytes { get { return m_bytes; } }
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

		public Object mainAsset { get { return m_assets.Count == 0 ? null : Load(m_assets[0].Key); } }

		public Object Load(string name) { return Load(name, typeof(Object)); }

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

	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public static Camera main { get { return Object.FindObjectOfType(typeof(Camera)) as Camera; } }
		public float orthographicSize { get; set; } = 1f;
		public bool orthographic { get; set; } = true;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; }
		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public float nearClipPlane { get; set; } = -10f;
		public float farClipPlane { get; set; } = 10f;
		// The UI camera over a UIRoot that keeps a pixel a unit: the screen's centre is the camera's place.
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 c = transform.position; return new Vector3(p.x - c.x + pixelWidth / 2f, p.y - c.y + pixelHeight / 2f, p.z - c.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { Vector3 c = transform.position; return new Vector3(c.x + p.x - pixelWidth / 2f, c.y + p.y - pixelHeight / 2f, c.z + p.z); }
		public Vector3 WorldToViewportPoint(Vector3 p) { return p; }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return p; }
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(p, Vector3.forward); }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public class Collider : Component
	{
		[SerializeField] internal bool m_colliderEnabled = true;
		public bool enabled { get { return m_colliderEnabled; } set { m_colliderEnabled = value; } }
		public bool isTrigger { get; set; }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_size = Vector3.one;
		[SerializeField] Vector3 m_center = Vector3.zero;
		public Vector3 size { get { return m_size; } set { m_size = value; } }
		public Vector3 center { get { return m_center; } set { m_center = value; } }
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_rendererEnabled = true;
		[SerializeField] Material m_material;
		public bool enabled { get { return m_rendererEnabled; } set { m_rendererEnabled = value; } }
		public Material material { get { return m_material ?? (m_material = new Material()); } set { m_material = value; } }
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { return new[] { material }; } set { if (value.Length > 0) material = value[0]; } }
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
		public int sortingOrder { get; set; }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class MeshRenderer : Renderer { }

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_clip;
		public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool loop { get; set; }
		public float duration { get { return 1f; } }
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string name) { isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; }
	}
}
