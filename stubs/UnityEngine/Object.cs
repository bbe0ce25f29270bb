// Stand-in for the Unity engine: UnityEngine.Object (destroyed objects compare equal to null), Instantiate, Destroy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

public class Object {
	internal bool dead;
	string n;
	public virtual string name { get => n; set => n = value; }

	public static bool operator ==(Object a, Object b) {
		bool an = (object)a == null || a.dead, bn = (object)b == null || b.dead;
		return an || bn ? an && bn : ReferenceEquals(a, b);
	}
	public static bool operator !=(Object a, Object b) => !(a == b);
	public static implicit operator bool(Object o) => (object)o != null && !o.dead;
	public override bool Equals(object o) => o is Object x ? this == x : o == null && dead;
	public override int GetHashCode() => base.GetHashCode();
	public override string ToString() => name + " (" + GetType().FullName + ")";

	internal static List<(Object o, double t)> doomed = new List<(Object, double)>();
	public static void Destroy(Object obj, float t = 0f) { if (obj) doomed.Add((obj, Time.T + t)); }
	public static void DestroyImmediate(Object obj) => Kill(obj);

	public static void DontDestroyOnLoad(Object target) {
		GameObject g = target as GameObject ?? (target as Component)?.go;
		if (!g || g.IsAsset) return;
		if (g.tr.p != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
		g.sc.roots.Remove(g);
		g.sc = SceneManagement.SceneManager.Ddol;
		g.sc.roots.Add(g);
	}

	/// <summary>
	/// Only components are searched, so asking for GameObject gives an empty array here, whereas
	/// Unity returns the active GameObjects.
	/// </summary>
	public static T[] FindObjectsOfType<T>() where T : Object {
		var l = new List<T>();
		foreach (var g in GameObject.Active()) foreach (var c in g.comps) if (c is T t) l.Add(t);
		return l.ToArray();
	}

	// Destroys now: OnDestroy on behaviours that were awoken, then the children; the object leaves its parent or scene.
	internal static void Kill(Object o) {
		if (!o) return;
		if (o is GameObject g) {
			foreach (var c in g.comps.ToArray()) if (!(c is Transform)) KillComp(c);
			foreach (var t in g.tr.ch.ToArray()) Kill(t.go);
			if (g.tr.p != null) g.tr.p.ch.Remove(g.tr); else g.sc?.roots.Remove(g);
			g.tr.p = null;
			g.tr.dead = g.dead = true;
		} else if (o is Component c) {
			// Destroying a Transform is silently ignored here; Unity also refuses, but logs an
			// error saying to destroy the GameObject instead.
			if (c is Transform) return;
			c.go.comps.Remove(c);
			KillComp(c);
		} else o.dead = true;
	}
	static void KillComp(Component c) {
		if (c is MonoBehaviour b && b.awoken) Msg.Send(b, "OnDestroy");
		c.dead = true;
	}

	public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, false, default, default);
	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, true, position, rotation);

	static Object Copy(Object o, bool at, Vector3 pos, Quaternion rot) {
		if (!o) throw new ArgumentException("The Object you want to instantiate is null.");
		GameObject s = o as GameObject ?? (o as Component)?.go;
		if (s == null) { var x = (Object)o.MemberwiseClone(); x.name = o.name + "(Clone)"; return x; }
		var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
		GameObject g = CopyTree(s, map);
		g.name = s.name + "(Clone)";
		if (at) { g.tr.lp = pos; g.tr.lr = rot; }
		foreach (var k in map.Values) if (k is Component c && !(c is Transform)) Remap(c, map);
		g.sc = SceneManagement.SceneManager.Active;
		g.sc.roots.Add(g);
		foreach (var k in map.Values) if (k is MonoBehaviour b) MonoBehaviour.live.Add(b);
		GameObject.Activate(g);
		return map[o];
	}
	static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map) {
		var g = new GameObject(s.name, null, false) { tag = s.tag, act = s.act };
		map[s] = g;
		map[s.tr] = g.tr;
		g.tr.lp = s.tr.lp; g.tr.lr = s.tr.lr; g.tr.ls = s.tr.ls;
		foreach (var c in s.comps) if (!(c is Transform)) {
			var k = (Component)c.MemberwiseClone();
			k.go = g;
			if (k is MonoBehaviour b) b.awoken = b.started = false;
			g.comps.Add(k);
			map[c] = k;
		}
		foreach (var t in s.tr.ch) { var cg = CopyTree(t.go, map); cg.tr.p = g.tr; g.tr.ch.Add(cg.tr); }
		return g;
	}
	static readonly Dictionary<Type, FieldInfo[]> refs = new Dictionary<Type, FieldInfo[]>();
	// References to objects of the copied hierarchy are pointed at their copies.
	static void Remap(Component k, Dictionary<Object, Object> map) {
		if (!refs.TryGetValue(k.GetType(), out var fs)) {
			var l = new List<FieldInfo>();
			for (var t = k.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(Object).IsAssignableFrom(f.FieldType)) l.Add(f);
			refs[k.GetType()] = fs = l.ToArray();
		}
		foreach (var f in fs) if (f.GetValue(k) is Object v && map.TryGetValue(v, out var c)) f.SetValue(k, c);
	}
}
}
