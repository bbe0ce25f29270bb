// Stand-in for the Unity engine: Resources and AssetBundle over plain files (a bundle is a folder of asset files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine {

public class TextAsset : Object {
	public byte[] bytes { get; internal set; }
	public string text => new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd();
}

public static class Resources {
	internal static readonly string[] Exts = { ".txt", ".csv", ".json", ".bytes", ".png", ".jpg", ".wav", ".prefab", ".renderTexture" };

	public static Object Load(string path) => Load(path, typeof(Object));
	public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
	public static Object Load(string path, Type type) {
		string f = Application.dataPath + "/Resources/" + path;
		foreach (string e in Exts)
			if (File.Exists(f + e) && Asset(f + e, type) is Object o) return o;
		return null;
	}

	/// <summary>
	/// Finishes at once and frees nothing, unlike Unity, which unloads unreferenced assets in the
	/// background.
	/// </summary>
	public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };

	// The asset a file holds, or null when it is not of the type asked for.
	internal static Object Asset(string file, Type type) {
		string ext = Path.GetExtension(file);
		Object o;
		if (ext == ".png" || ext == ".jpg") {
			Texture2D t = new Texture2D(2, 2);
			t.LoadImage(File.ReadAllBytes(file), true);
			o = type == typeof(Sprite) ? Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100) : t;
		}
		else if (ext == ".wav") o = new AudioClip { length = WavLength(file) };
		else if (ext == ".prefab") o = Prefab(file);
		else if (ext == ".renderTexture") o = new RenderTexture(Screen.width, Screen.height, 24);
		else o = new TextAsset { bytes = File.ReadAllBytes(file) };
		if (!type.IsInstanceOfType(o)) return null;
		o.name = Path.GetFileNameWithoutExtension(file);
		return o;
	}

	// Seconds of sound: the data chunk's size over the format chunk's byte rate.
	static float WavLength(string file) {
		byte[] b = File.ReadAllBytes(file);
		int rate = 0;
		for (int i = 12; i + 8 <= b.Length; i += 8 + ((BitConverter.ToInt32(b, i + 4) + 1) & ~1)) {
			string id = Encoding.ASCII.GetString(b, i, 4);
			if (id == "fmt " && i + 20 <= b.Length) rate = BitConverter.ToInt32(b, i + 16);
			if (id == "data") return rate > 0 ? (float)BitConverter.ToUInt32(b, i + 4) / rate : 0;
		}
		return 0;
	}

	// One component type a line, with optional field=value pairs for its fields or properties.
	static GameObject Prefab(string file) {
		GameObject go = GameObject.NewAsset(Path.GetFileNameWithoutExtension(file));
		foreach (string line in File.ReadAllLines(file)) {
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			Type t = ComponentType(w[0]) ?? throw new Exception("Unknown component " + w[0] + " in " + file);
			Component c = go.GetComponent(t) ?? go.AddComponent(t);
			for (int i = 1; i < w.Length; i++) {
				int eq = w[i].IndexOf('=');
				Set(c, w[i].Substring(0, eq), w[i].Substring(eq + 1));
			}
		}
		return go;
	}

	static Type ComponentType(string name) {
		foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			if (a.GetName().Name == "UnityEngine" || a.GetName().Name == "Assembly-CSharp")
				foreach (Type t in a.GetTypes())
					if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) return t;
		return null;
	}

	static void Set(object target, string member, string value) {
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = target.GetType(); t != null; t = t.BaseType) {
			if (t.GetField(member, all) is FieldInfo f) { f.SetValue(target, Parse(f.FieldType, value)); return; }
			if (t.GetProperty(member, all) is PropertyInfo p && p.CanWrite) { p.SetValue(target, Parse(p.PropertyType, value)); return; }
		}
		throw new Exception("No member " + member + " on " + target.GetType().Name);
	}

	static object Parse(Type t, string v) => t.IsEnum ? Enum.Parse(t, v, true) : Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
}

public class AssetBundle : Object {
	static readonly HashSet<string> open = new HashSet<string>();
	string dir;

	// Null when the folder is missing or the bundle is already open.
	public static AssetBundle LoadFromFile(string path) {
		string full = Path.GetFullPath(path);
		if (!Directory.Exists(full) || !open.Add(full)) return null;
		return new AssetBundle { dir = full, name = Path.GetFileName(full) };
	}
	/// <summary>
	/// The bundle is loaded at once and the operation is already done, where Unity loads it in the
	/// background.
	/// </summary>
	public static AssetBundleCreateRequest LoadFromFileAsync(string path) =>
		new AssetBundleCreateRequest { assetBundle = LoadFromFile(path), isDone = true };

	// An asset is named by its file name, with or without the extension, in any case.
	public Object LoadAsset(string name, Type type) {
		if (dir == null) return null;
		string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
		foreach (string e in Resources.Exts)
			foreach (string f in files)
				if (string.Equals(Path.GetExtension(f), e, StringComparison.OrdinalIgnoreCase)
					&& (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
					&& Resources.Asset(f, type) is Object o) return o;
		return null;
	}
	public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
	public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
	public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
	/// <summary>
	/// Also done at once, where Unity loads the asset asynchronously.
	/// </summary>
	public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest { asset = LoadAsset(name, type), isDone = true };

	/// <summary>
	/// The flag is ignored: assets loaded from the bundle stay alive, whereas Unity destroys them
	/// when it is true.
	/// </summary>
	public void Unload(bool unloadAllLoadedObjects) {
		if (dir != null) open.Remove(dir);
		dir = null;
	}
}

public class AssetBundleCreateRequest : AsyncOperation {
	public AssetBundle assetBundle { get; internal set; }
}

public class AssetBundleRequest : AsyncOperation {
	public Object asset { get; internal set; }
}
}
