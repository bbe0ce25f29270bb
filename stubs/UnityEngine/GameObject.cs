// Stand-in for the Unity engine: GameObject (components, activity, scenes, Find).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {

public sealed class GameObject : Object {
	internal List<Component> comps = new List<Component>();
	internal Transform tr;
	internal SceneData sc; // the scene of a root object
	internal bool asset, act = true;
	public string tag { get; set; } = "Untagged";

	public GameObject() : this("New Game Object") { }
	public GameObject(string name) : this(name, SceneManager.Active, false) { }
	internal GameObject(string name, SceneData s, bool asset) {
		this.name = name;
		this.asset = asset;
		tr = new Transform { go = this };
		comps.Add(tr);
		if (s != null) { sc = s; s.roots.Add(this); }
	}
	// A prefab asset: in no scene, never found, its behaviours never run.
	internal static GameObject NewAsset(string name) => new GameObject(name, null, true);

	internal bool IsAsset => tr.root.go.asset;
	public Transform transform => tr;
	public GameObject gameObject => this;
	public bool activeSelf => act;
	public bool activeInHierarchy => act && (tr.p == null ? !asset : tr.p.go.activeInHierarchy);
	public Scene scene => new Scene(tr.root.go.sc);

	public void SetActive(bool value) {
		if (act == value) return;
		bool was = activeInHierarchy;
		act = value;
		Changed(was);
	}
	// Awake for behaviours that became active; coroutines stop on objects that became inactive.
	internal void Changed(bool was) {
		bool now = activeInHierarchy;
		if (now && !was) Activate(this);
		else if (was && !now) Routine.StopInactive();
	}
	internal static void Activate(GameObject g) {
		if (!g.activeInHierarchy) return;
		foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour b && !b.awoken && !b.dead) MonoBehaviour.Wake(b);
		foreach (var t in g.tr.ch.ToArray()) Activate(t.go);
	}

	public Component AddComponent(Type componentType) {
		var c = (Component)Activator.CreateInstance(componentType, true);
		c.go = this;
		comps.Add(c);
		if (c is MonoBehaviour b && !IsAsset) {
			MonoBehaviour.live.Add(b);
			if (activeInHierarchy) MonoBehaviour.Wake(b);
		}
		return c;
	}
	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	public T GetComponent<T>() {
		foreach (var c in comps) if (c is T t) return t;
		return default;
	}
	public Component GetComponent(Type type) => comps.Find(type.IsInstanceOfType);
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
		var l = new List<T>();
		Collect(this, includeInactive, l);
		return l.ToArray();
	}
	static void Collect<T>(GameObject g, bool all, List<T> l) {
		if (!all && !g.activeInHierarchy) return;
		foreach (var c in g.comps) if (c is T t) l.Add(t);
		foreach (var t in g.tr.ch) Collect(t.go, all, l);
	}

	public void SendMessage(string methodName) {
		bool any = false;
		foreach (var c in comps.ToArray())
			if (c is MonoBehaviour b && Msg.Find(b.GetType(), methodName) != null) { any = true; Msg.Send(b, methodName); }
		if (!any) Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}

	// Every active object of every loaded scene, the DontDestroyOnLoad one included.
	internal static List<GameObject> Active() {
		var l = new List<GameObject>();
		foreach (var s in SceneManager.All()) foreach (var r in s.roots) Walk(r, l);
		return l;
	}
	static void Walk(GameObject g, List<GameObject> l) {
		if (!g.act) return;
		l.Add(g);
		foreach (var t in g.tr.ch) Walk(t.go, l);
	}

	// A name with '/' is a path from a root object.
	public static GameObject Find(string name) {
		if (!name.Contains('/')) return Active().Find(g => g.name == name);
		var p = name.TrimStart('/').Split('/');
		foreach (var s in SceneManager.All()) foreach (var r in s.roots) { var g = Path(r.tr, p, 0); if (g != null) return g; }
		return null;
	}
	static GameObject Path(Transform t, string[] p, int i) {
		if (!t.go.act || t.go.name != p[i]) return null;
		if (i == p.Length - 1) return t.go;
		foreach (var c in t.ch) { var g = Path(c, p, i + 1); if (g != null) return g; }
		return null;
	}
	/// <summary>
	/// Any tag string is accepted, and a tag that no object has gives an empty array here, unlike
	/// Unity, which throws for a tag not defined in the tag manager.
	/// </summary>
	public static GameObject[] FindGameObjectsWithTag(string tag) => Active().FindAll(g => g.tag == tag).ToArray();
}
}
