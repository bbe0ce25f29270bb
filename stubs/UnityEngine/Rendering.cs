// Stand-in for the Unity engine: renderers, sorting layers, text meshes, sprites, textures, cameras and the screen, kept as data (nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {

public class Material : Object {
	internal Renderer owner;
	public Color color = Color.white;
	internal Material() { }
	public Material(Material source) { if (source != null) color = source.color; }
}

public class Renderer : Component {
	static readonly List<string> layers = new List<string> { "Default" };
	Material mat;
	public bool enabled { get; set; } = true;
	public int sortingOrder { get; set; }
	public string sortingLayerName { get; set; } = "Default";
	// Sorting layers are numbered in the order their names are first used, "Default" being 0.
	public int sortingLayerID { get {
		int i = layers.IndexOf(sortingLayerName);
		if (i < 0) { i = layers.Count; layers.Add(sortingLayerName); }
		return i;
	} }
	// Each renderer gets its own material on first use, as Unity instantiates one for .material.
	public Material material {
		get { if (mat == null || mat.owner != this) mat = new Material(mat) { owner = this }; return mat; }
		set { mat = value; }
	}
	public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

	// The world box of a local rectangle (x0,y0)-(x1,y1) on the transform: rotated, scaled by the lossy scale.
	internal static Bounds Box(Transform t, float x0, float y0, float x1, float y1) {
		Vector3 p = t.position, s = t.lossyScale, lo = p, hi = p;
		Quaternion q = t.rotation;
		bool first = true;
		foreach (Vector3 c in new[] { new Vector3(x0, y0), new Vector3(x1, y0), new Vector3(x0, y1), new Vector3(x1, y1) }) {
			Vector3 w = p + q * Vector3.Scale(c, s);
			if (first) { lo = hi = w; first = false; }
			lo = new Vector3(Math.Min(lo.x, w.x), Math.Min(lo.y, w.y), Math.Min(lo.z, w.z));
			hi = new Vector3(Math.Max(hi.x, w.x), Math.Max(hi.y, w.y), Math.Max(hi.z, w.z));
		}
		return new Bounds((lo + hi) * 0.5f, hi - lo);
	}
}

// The layers are drawn in the order of their IDs here, so a layer's value is its ID.
public struct SortingLayer {
	public static int GetLayerValueFromID(int id) => id;
}

public class SpriteRenderer : Renderer {
	public Sprite sprite { get; set; }
	public Color color { get; set; } = Color.white;
	public override Bounds bounds { get {
		if (sprite == null) return base.bounds;
		float w = sprite.rect.width / sprite.pixelsPerUnit, h = sprite.rect.height / sprite.pixelsPerUnit;
		float x0 = -sprite.pivotN.x * w, y0 = -sprite.pivotN.y * h;
		return Box(transform, x0, y0, x0 + w, y0 + h);
	} }
}

// A TextMesh's renderer: its bounds come from the TextMesh beside it.
public class MeshRenderer : Renderer {
	public override Bounds bounds { get {
		TextMesh tm = GetComponent<TextMesh>();
		return tm != null ? tm.Bounds() : base.bounds;
	} }
}

public class TextMesh : Component {
	public string text { get; set; } = "";
	public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
	public Color color { get; set; } = Color.white;
	public float characterSize { get; set; } = 1;
	public int fontSize { get; set; }
	public Font font { get; set; } = new Font("Arial");

	// Lines are one line height tall; a character below U+1100 (Latin and the like) is half a line height wide, a wide (CJK) one a full line height.
	internal Bounds Bounds() {
		float lh = (fontSize == 0 ? 13 : fontSize) * characterSize * 0.1f, w = 0;
		string[] lines = (text ?? "").Split('\n');
		foreach (string l in lines) {
			float lw = 0;
			foreach (char c in l) if (c != '\r') lw += c < 0x1100 ? lh / 2 : lh;
			w = Math.Max(w, lw);
		}
		float h = lines.Length * lh;
		int col = (int)anchor % 3, row = (int)anchor / 3;
		float x0 = -w * col / 2, y1 = h * row / 2;
		return Renderer.Box(transform, x0, y1 - h, x0 + w, y1);
	}
}

public class Font : Object {
	public Font(string name) { this.name = name; }
	// Glyphs live in the engine's font texture, which is not kept here.
	public void RequestCharactersInTexture(string characters, int size = 0) { }
}

public class Sprite : Object {
	internal Vector2 pivotN;
	public Texture2D texture { get; private set; }
	public Rect rect { get; private set; }
	public float pixelsPerUnit { get; private set; }
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
		new Sprite { texture = texture, rect = rect, pivotN = pivot, pixelsPerUnit = pixelsPerUnit };
}

public class Texture : Object {
	internal int w, h;
	// RGBA bytes, bottom row first as Unity numbers rows; null once the texture is not readable.
	internal byte[] px;
	public virtual int width => w;
	public virtual int height => h;
	public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	public TextureWrapMode wrapMode { get; set; }
}

public class Texture2D : Texture {
	public Texture2D(int width, int height) { w = width; h = height; px = new byte[w * h * 4]; }
	public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

	public bool LoadImage(byte[] data, bool markNonReadable = false) {
		try {
			if (markNonReadable) {
				ImageInfo? info = ImageInfo.FromStream(new MemoryStream(data));
				if (info == null) return false;
				w = info.Value.Width; h = info.Value.Height; px = null;
				return true;
			}
			ImageResult r = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			w = r.Width; h = r.Height; px = Flip(r.Data, w, h);
			return true;
		} catch (Exception) { return false; }
	}

	static byte[] Flip(byte[] src, int w, int h) {
		byte[] d = new byte[src.Length];
		for (int y = 0; y < h; y++) Array.Copy(src, y * w * 4, d, (h - 1 - y) * w * 4, w * 4);
		return d;
	}

	public void SetPixel(int x, int y, Color c) {
		if (px == null || x < 0 || y < 0 || x >= w || y >= h) return;
		int i = (y * w + x) * 4;
		px[i] = B(c.r); px[i + 1] = B(c.g); px[i + 2] = B(c.b); px[i + 3] = B(c.a);
	}
	static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);

	public void Apply() { }

	// Copies the active render texture's pixels (origin bottom-left) to (destX, destY).
	public void ReadPixels(Rect source, int destX, int destY) {
		RenderTexture rt = RenderTexture.active;
		if (rt == null || px == null) return;
		byte[] s = rt.Pixels();
		for (int y = 0; y < (int)source.height; y++)
			for (int x = 0; x < (int)source.width; x++) {
				int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
				if (sx < 0 || sy < 0 || sx >= rt.w || sy >= rt.h || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
				Array.Copy(s, (sy * rt.w + sx) * 4, px, (dy * w + dx) * 4, 4);
			}
	}

	public byte[] EncodeToJPG(int quality = 75) {
		MemoryStream ms = new MemoryStream();
		new ImageWriter().WriteJpg(Flip(px ?? new byte[w * h * 4], w, h), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
		return ms.ToArray();
	}
}

// A plain colour buffer: nothing is rendered into it.
public class RenderTexture : Texture {
	public static RenderTexture active { get; set; }
	public RenderTexture(int width, int height, int depth) { w = width; h = height; }
	internal byte[] Pixels() => px ??= new byte[w * h * 4];
}

public class MovieTexture : Texture { }

public class Camera : Behaviour {
	public bool orthographic { get; set; }
	public float orthographicSize { get; set; } = 5;
	public static Camera main { get {
		foreach (Camera c in FindObjectsOfType<Camera>())
			if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
		return null;
	} }
	// Screen pixels (origin bottom-left) to world; z is the distance in front of the camera.
	public Vector3 ScreenToWorldPoint(Vector3 p) {
		float hh = orthographic ? orthographicSize : p.z * (float)Math.Tan(Math.PI / 6);
		float aspect = (float)Screen.width / Screen.height;
		Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * hh * aspect, (p.y / Screen.height * 2 - 1) * hh, p.z);
		return transform.position + transform.rotation * local;
	}
}

public static class Screen {
	public static int width => 1280;
	public static int height => 720;
	public static bool fullScreen { get; set; }
}
}
