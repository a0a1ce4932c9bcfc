// Stand-in for the Unity engine: cameras, renderers, sprites, textures, materials and text meshes (no renderer).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	/// <summary>A camera's view: screen, viewport and world conversions as Unity does them, for an orthographic
	/// or a perspective lens, or for an orthographic projection matrix that a script set (as tk2d's camera does).</summary>
	public sealed class Camera : Behaviour
	{
		Matrix4x4? customProjection;

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType(typeof(Camera))) if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		const float fieldOfView = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		/// <summary>The normalized viewport rectangle on the screen.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		Rect pixelRect { get { return new Rect(rect.x * ScreenW, rect.y * ScreenH, rect.width * ScreenW, rect.height * ScreenH); } }
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		float ScreenW { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float ScreenH { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return pixelHeight == 0 ? 1f : pixelRect.width / pixelRect.height; } }

		/// <summary>A matrix set here is taken as orthographic: x' = m00 x + m03, y' = m11 y + m13 map camera space to -1..1.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (customProjection.HasValue) return customProjection.Value;
				var m = new Matrix4x4();
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect); m.m11 = 1f / orthographicSize;
					m.m22 = -2f / (farClipPlane - nearClipPlane); m.m23 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane); m.m33 = 1f;
				}
				else
				{
					float f = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
					m.m00 = f / aspect; m.m11 = f;
					m.m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane); m.m23 = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane); m.m32 = -1f;
				}
				return m;
			}
			set { customProjection = value; }
		}
		bool IsOrtho { get { return customProjection.HasValue || orthographic; } }

		/// <summary>Camera-space x, y (Unity's view: x right, y up, distance z forward) for a viewport point.</summary>
		Vector2 ViewportToCamera(float vx, float vy, float dist)
		{
			var p = projectionMatrix;
			float nx = vx * 2f - 1f, ny = vy * 2f - 1f;
			if (IsOrtho) return new Vector2((nx - p.m03) / p.m00, (ny - p.m13) / p.m11);
			return new Vector2(nx * dist / p.m00, ny * dist / p.m11);
		}
		Vector3 CameraToWorld(float x, float y, float dist) { return transform.position + transform.rotation * new Vector3(x, y, dist); }

		Vector3 ViewportToWorldPoint(Vector3 v) { var c = ViewportToCamera(v.x, v.y, v.z); return CameraToWorld(c.x, c.y, v.z); }
		Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		Vector3 WorldToViewportPoint(Vector3 w)
		{
			var c = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			var p = projectionMatrix;
			float nx, ny;
			if (IsOrtho) { nx = p.m00 * c.x + p.m03; ny = p.m11 * c.y + p.m13; }
			else { nx = c.z == 0f ? 0f : p.m00 * c.x / c.z; ny = c.z == 0f ? 0f : p.m11 * c.y / c.z; }
			return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, c.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }

		/// <summary>From the near plane through the screen point: along the camera's forward when orthographic.</summary>
		public Ray ScreenPointToRay(Vector3 s)
		{
			var v = ScreenToViewportPoint(s);
			var origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(origin, IsOrtho ? transform.forward : origin - transform.position);
		}

		/// <summary>Nothing is drawn: a target texture stays as it was.</summary>
		public void Render() { }
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { mats = new[] { value }; } }
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value ?? new Material[0]; } }
		/// <summary>Like Unity: the first read gives this renderer its own copy of a shared material.</summary>
		public Material material
		{
			get
			{
				if (mats.Length == 0 || mats[0] == null) return null;
				if (!mats[0].isInstance) { mats[0] = new Material(mats[0]) { isInstance = true }; mats[0].name += " (Instance)"; }
				return mats[0];
			}
			set { sharedMaterial = value; }
		}
		/// <summary>A unit box at the transform, scaled by it; renderers that know their own size say so.</summary>
		public Bounds bounds { get { return Local(LocalBounds()); } }
		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.one); }
		internal Bounds Local(Bounds b) { return Physics2D.WorldBox(transform, b.center, b.size); }
	}

	public sealed class MeshRenderer : Renderer
	{
		/// <summary>A text mesh's box: no font metrics here, so each character is half as wide as a line is high.</summary>
		internal override Bounds LocalBounds()
		{
			var tm = GetComponent<TextMesh>();
			if (tm == null) return base.LocalBounds();
			var lines = (tm.text ?? "").Split('\n');
			float h = tm.LineHeight, w = lines.Max(l => l.Length) * h * 0.5f;
			return new Bounds(Vector3.zero, new Vector3(w, h * lines.Length, 0f));
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		internal override Bounds LocalBounds() { return sprite == null ? new Bounds(Vector3.zero, Vector3.zero) : sprite.bounds; }
	}

	public class Material : Object
	{
		readonly System.Collections.Generic.Dictionary<string, object> props = new System.Collections.Generic.Dictionary<string, object>();
		internal bool isInstance;
		public Material(Shader shader) { name = shader == null ? "" : shader.name; }
		public Material(Material source) { name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }
		public Color color { get { return props.TryGetValue("_Color", out var v) && v is Color c ? c : Color.white; } set { props["_Color"] = value; } }
		public Texture mainTexture { get { return props.TryGetValue("_MainTex", out var v) ? v as Texture : null; } set { props["_MainTex"] = value; } }
		public void SetFloat(string n, float f) { props[n] = f; }
		public void SetVector(string n, Vector4 v) { props[n] = v; }
	}

	public sealed class Shader : Object { }

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
		public int anisoLevel { get; set; } = 1;
	}

	/// <summary>A size and RGBA pixels. A loaded image gives its size (from its PNG or JPEG header); its pixels are not decoded.</summary>
	public sealed class Texture2D : Texture
	{
		internal byte[] rgba;
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Resize(width, height); }
		void Resize(int w, int h) { width = w; height = h; rgba = new byte[Math.Max(0, w * h) * 4]; }

		public bool LoadImage(byte[] data)
		{
			if (!ImageSize(data, out int w, out int h)) { Resize(8, 8); return false; }
			Resize(w, h);
			return true;
		}
		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d[0] != 0xFF || d[1] != 0xD8) return false;
			for (int i = 2; i + 9 < d.Length;)
			{
				if (d[i] != 0xFF) { i++; continue; }
				int marker = d[i + 1], len = (d[i + 2] << 8) | d[i + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
					return true;
				}
				i += 2 + len;
			}
			return false;
		}

		/// <summary>Nothing is drawn, so what is read from the screen is black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int px = destX + x, py = destY + y;
					if (px < width && py < height) { int i = (py * width + px) * 4; rgba[i] = rgba[i + 1] = rgba[i + 2] = 0; rgba[i + 3] = 255; }
				}
		}
		public void Apply() { }

		/// <summary>A real PNG (8-bit RGBA) of the texture's pixels.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				raw.Write(rgba, y * width * 4, width * 4);
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var ihdr = new byte[13];
			BE(ihdr, 0, (uint)width); BE(ihdr, 4, (uint)height); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void BE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			BE(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8); s.Write(data, 0, data.Length);
			uint crc = Crc32.Update(Crc32.Update(0xFFFFFFFF, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFF;
			var tail = new byte[4]; BE(tail, 0, crc); s.Write(tail, 0, 4);
		}
	}

	public sealed class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object
	{
		Texture2D texture;
		Vector2 pivot;
		float pixelsPerUnit;
		public Rect rect { get; private set; }
		/// <summary>In the sprite's local units: its rectangle over pixelsPerUnit, placed by its pivot.</summary>
		internal Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				return new Bounds(new Vector3(size.x * 0.5f - pivot.x / pixelsPerUnit, size.y * 0.5f - pivot.y / pixelsPerUnit, 0f), size);
			}
		}
		/// <summary>The rectangle's corners in texture coordinates (0..1): top-left, top-right, bottom-left, bottom-right.</summary>
		public Vector2[] uv
		{
			get
			{
				float w = texture != null && texture.width > 0 ? texture.width : rect.width, h = texture != null && texture.height > 0 ? texture.height : rect.height;
				float x0 = rect.x / w, x1 = (rect.x + rect.width) / w, y0 = rect.y / h, y1 = (rect.y + rect.height) / h;
				return new[] { new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x0, y0), new Vector2(x1, y0) };
			}
		}
		/// <summary>pivot is given as a fraction of the rectangle, as in Unity; it is kept in pixels.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture == null ? "" : texture.name };
		}
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }
		public int fontSize { get; set; }
	}

	public enum TextAnchor { UpperLeft, UpperRight = 2, MiddleCenter = 4 }
	public enum FontStyle { Bold = 1 }

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		/// <summary>Line height in local units: Unity's TextMesh draws size-10 text one unit high per characterSize.</summary>
		internal float LineHeight { get { int s = fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : 13; return characterSize * s * 0.1f; } }
	}

	/// <summary>A legacy screen-space text; nothing is drawn.</summary>
	public sealed class GUIText : Behaviour
	{
		public string text { get; set; } = "";
		public Material material { get; set; } = new Material((Shader)null);
	}
}
