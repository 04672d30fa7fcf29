// Stand-in for the Unity 4 engine (namespace UnityEngine): colours, meshes, renderers, materials, text, audio, textures, WWW. Nothing is drawn or heard; sounds are printed.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		static byte B(float f) => (byte)(Mathf.Clamp(f, 0, 1) * 255);
		public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	// The array getters return copies, as Unity's do.
	public class Mesh : Object
	{
		Vector3[] v = new Vector3[0];
		Vector2[] u = new Vector2[0];
		Color32[] c = new Color32[0];
		int[] t = new int[0];
		public Bounds bounds;
		public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])u.Clone(); set => u = (Vector2[])value.Clone(); }
		public Color32[] colors32 { get => (Color32[])c.Clone(); set => c = (Color32[])value.Clone(); }
		// Setting the triangles recalculates the bounds, as in Unity.
		public int[] triangles { get => (int[])t.Clone(); set { t = (int[])value.Clone(); RecalculateBounds(); } }
		public void Clear() { v = new Vector3[0]; u = new Vector2[0]; c = new Color32[0]; t = new int[0]; bounds = new Bounds(); }
		public void RecalculateBounds()
		{
			bounds = new Bounds();
			if (v.Length == 0) return;
			Vector3 mn = v[0], mx = v[0];
			foreach (Vector3 p in v)
			{
				mn = Vector3.Min(mn, p);
				mx = Vector3.Max(mx, p);
			}
			bounds.SetMinMax(mn, mx);
		}
	}

	// mesh and sharedMesh are one object here; getting mesh when there is none makes an empty one.
	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set => sharedMesh = value; }
	}

	// material and sharedMaterial are one instance here; getting material when there is none makes one.
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		Material own;
		// As in Unity, the first use of material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (own == null || own != sharedMaterial)
				{
					own = new Material();
					if (sharedMaterial != null) { own.color = sharedMaterial.color; own.mainTexture = sharedMaterial.mainTexture; }
					sharedMaterial = own;
				}
				return own;
			}
			set { own = sharedMaterial = value; }
		}
		// World box: the TextMesh's text box, else the MeshFilter's mesh bounds through the transform.
		public Bounds bounds
		{
			get
			{
				TextMesh tm = GetComponent<TextMesh>();
				if (tm) return tm.Box();
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf && mf.sharedMesh) return Physics.Box(transform, mf.sharedMesh.bounds.center, mf.sharedMesh.bounds.size);
				return new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public enum TextureFormat { DXT1, PVRTC_RGBA4 }

	// Keeps the image bytes; no pixels are decoded, only the size read from a PNG or JPEG header.
	public class Texture2D : Texture
	{
		byte[] data;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		public bool LoadImage(byte[] b)
		{
			if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
				height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
			}
			else if (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8)
			{
				for (int i = 2; i + 8 < b.Length;)
				{
					int m = b[i + 1];
					if (b[i] != 0xFF || m == 0xFF) { i++; continue; }
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						height = b[i + 5] << 8 | b[i + 6];
						width = b[i + 7] << 8 | b[i + 8];
						break;
					}
					i += 2 + (b[i + 2] << 8 | b[i + 3]);
				}
			}
			else return false;
			data = b;
			return true;
		}

		// The bytes loaded (no encoder here: a texture never loaded gives an empty array).
		public byte[] EncodeToPNG() => data ?? new byte[0];
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
		public byte[] bytes => Encoding.UTF8.GetBytes(text);
	}

	// No font: a character is 0.5 * characterSize wide, a line characterSize * lineSpacing high (times the object's scale),
	// the box hanging down-right from the object's position (Unity's default anchor, upper left).
	public class TextMesh : Component
	{
		public string text = "";
		public float characterSize = 1, lineSpacing = 1;
		internal Bounds Box()
		{
			string[] lines = (text ?? "").Split('\n');
			int w = 0;
			foreach (string l in lines) w = Math.Max(w, l.Length);
			Vector3 s = string.IsNullOrEmpty(text) ? Vector3.zero : new Vector3(w * 0.5f * characterSize, lines.Length * characterSize * lineSpacing, 0);
			return Physics.Box(transform, new Vector3(s.x / 2, -s.y / 2, 0), s);
		}
	}

	// No audio: play and stop are printed; a source plays (looping or not) until stopped.
	public class AudioSource : Behaviour
	{
		public bool loop;
		public float volume = 1;
		bool playing;
		public bool isPlaying => playing;
		public void Play() { playing = true; Console.WriteLine("Sound: play " + gameObject.name); }
		public void PlayDelayed(float delay) => Play();
		public void Stop() { if (playing) Console.WriteLine("Sound: stop " + gameObject.name); playing = false; }
	}

	// A real HTTP GET on a Task; isDone turns true on its own, so a coroutine yielding it resumes.
	public class WWW
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		volatile bool done;
		public string url { get; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public bool isDone => done;
		public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
		public void LoadImageIntoTexture(Texture2D t) { if (bytes != null) t.LoadImage(bytes); }

		public WWW(string url)
		{
			this.url = url;
			Task.Run(async () =>
			{
				try
				{
					using HttpResponseMessage r = await http.GetAsync(url);
					var h = new Dictionary<string, string> { ["STATUS"] = "HTTP/" + r.Version + " " + (int)r.StatusCode + " " + r.ReasonPhrase };
					foreach (var kv in r.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					foreach (var kv in r.Content.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					byte[] b = await r.Content.ReadAsByteArrayAsync();
					responseHeaders = h;
					bytes = b;
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { error = e.Message; }
				done = true;
			});
		}
	}
}
