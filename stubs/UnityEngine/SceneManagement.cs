// Stand-in for the Unity engine: scenes. There are no scene files: scene N is a root object N carrying the MonoBehaviour class N.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {

public enum LoadSceneMode { Single, Additive }

internal sealed class SceneData {
	internal string name;
	internal List<GameObject> roots = new List<GameObject>();
	internal bool loaded = true;
}

public struct Scene {
	internal SceneData d;
	internal Scene(SceneData d) { this.d = d; }
	public string name => d?.name;
	public GameObject[] GetRootGameObjects() => d == null ? new GameObject[0] : d.roots.ToArray();
	public static bool operator ==(Scene a, Scene b) => a.d == b.d;
	public static bool operator !=(Scene a, Scene b) => a.d != b.d;
	public override bool Equals(object o) => o is Scene s && s.d == d;
	public override int GetHashCode() => d == null ? 0 : d.GetHashCode();
}

public static class SceneManager {
	internal static List<SceneData> loaded = new List<SceneData>();
	static SceneData active, ddol;
	static readonly List<(string n, SceneData u, LoadSceneMode m, AsyncOperation op)> ops = new List<(string, SceneData, LoadSceneMode, AsyncOperation)>();
	public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

	// Before any scene is loaded, new objects go to an untitled scene.
	internal static SceneData Active { get { if (active == null) loaded.Add(active = new SceneData { name = "" }); return active; } }
	internal static SceneData Ddol => ddol ??= new SceneData { name = "DontDestroyOnLoad" };
	internal static IEnumerable<SceneData> All() {
		foreach (var s in loaded.ToArray()) yield return s;
		if (ddol != null) yield return ddol;
	}

	public static int sceneCount => loaded.Count;
	public static Scene GetActiveScene() => new Scene(Active);
	public static bool SetActiveScene(Scene scene) {
		if (scene.d == null || !scene.d.loaded || scene.d == ddol) return false;
		active = scene.d;
		return true;
	}
	public static Scene GetSceneByName(string name) => new Scene(loaded.Find(s => s.name == name));
	public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
	/// <summary>
	/// There is no check that the object is a root or that the scene is valid and loaded, which
	/// Unity requires.
	/// </summary>
	public static void MoveGameObjectToScene(GameObject go, Scene scene) {
		go.sc.roots.Remove(go);
		(go.sc = scene.d).roots.Add(go);
	}

	// Loads and unloads are done at the start of the next frame.
	public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
	public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
		if (TypeOf(sceneName) == null) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no MonoBehaviour class of that name."); return null; }
		var op = new AsyncOperation();
		ops.Add((sceneName, null, mode, op));
		return op;
	}
	/// <summary>
	/// Even the last loaded scene may be unloaded here, whereas Unity refuses that.
	/// </summary>
	public static AsyncOperation UnloadSceneAsync(Scene scene) {
		if (scene.d == null || !scene.d.loaded) return null;
		var op = new AsyncOperation();
		ops.Add((null, scene.d, default, op));
		return op;
	}

	static Type TypeOf(string n) {
		foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) {
			var t = a.GetType(n);
			if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t)) return t;
		}
		var g = Type.GetType(n + ", Assembly-CSharp");
		return g != null && typeof(MonoBehaviour).IsAssignableFrom(g) ? g : null;
	}

	internal static void Process() {
		int k = 0;
		foreach (var o in ops.ToArray()) {
			if (!o.op.allowSceneActivation) break;
			k++;
			if (o.u != null) Unload(o.u); else Load(o.n, o.m);
			o.op.isDone = true;
		}
		ops.RemoveRange(0, k);
	}
	static void Load(string n, LoadSceneMode m) {
		var old = loaded.ToArray();
		var d = new SceneData { name = n };
		loaded.Add(d);
		if (m == LoadSceneMode.Single || active == null) active = d;
		if (m == LoadSceneMode.Single) foreach (var s in old) Unload(s);
		new GameObject(n, d, false).AddComponent(TypeOf(n));
		try { sceneLoaded?.Invoke(new Scene(d), m); } catch (Exception e) { Debug.LogError(e); }
	}
	static void Unload(SceneData d) {
		foreach (var g in d.roots.ToArray()) Object.Kill(g);
		d.loaded = false;
		loaded.Remove(d);
		if (active == d) active = loaded.Count > 0 ? loaded[0] : null;
	}
	internal static void Reset() {
		loaded.Clear();
		active = ddol = null;
		ops.Clear();
		sceneLoaded = null;
	}
}
}
