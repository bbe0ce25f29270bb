// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

public class Component : Object {
	internal GameObject go;
	public GameObject gameObject => go;
	public Transform transform => go.tr;
	public override string name { get => go.name; set => go.name = value; }
	public T GetComponent<T>() => go.GetComponent<T>();
}

public class Behaviour : Component {
	/// <summary>
	/// Setting enabled here only stores the flag, while Unity also sends OnEnable or OnDisable when
	/// it changes on an active object.
	/// </summary>
	public bool enabled { get; set; } = true;
	public bool isActiveAndEnabled => enabled && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour {
	internal static List<MonoBehaviour> live = new List<MonoBehaviour>();
	internal bool awoken, started;
	internal static void Wake(MonoBehaviour b) { b.awoken = true; Msg.Send(b, "Awake"); }
	public Coroutine StartCoroutine(IEnumerator routine) => Routine.Start(this, routine);
	public void StopCoroutine(IEnumerator routine) {
		foreach (var r in Routine.all) if (r.mb == this && r.root == routine) r.done = true;
	}
}

// Finds a message (Awake, Update, ...) on the most derived class declaring it, whatever its access.
internal static class Msg {
	static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
	internal static MethodInfo Find(Type t, string n) {
		if (cache.TryGetValue((t, n), out var m)) return m;
		for (var k = t; m == null && k != typeof(MonoBehaviour); k = k.BaseType)
			m = k.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
		return cache[(t, n)] = m;
	}
	// An exception is logged and the frame goes on, as in Unity.
	internal static void Send(MonoBehaviour b, string n) {
		var m = Find(b.GetType(), n);
		if (m == null) return;
		try { m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null); } catch (Exception e) { Debug.LogError(e); }
	}
}

public class Transform : Component {
	internal Vector3 lp, ls = Vector3.one;
	internal Quaternion lr = Quaternion.identity;
	internal Transform p;
	internal List<Transform> ch = new List<Transform>();

	public Vector3 localPosition { get => lp; set => lp = value; }
	public Quaternion localRotation { get => lr; set => lr = value; }
	public Vector3 localScale { get => ls; set => ls = value; }
	public Vector3 position { get => p == null ? lp : p.TP(lp); set => lp = p == null ? value : p.ITP(value); }
	public Quaternion rotation { get => p == null ? lr : p.rotation * lr; set => lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
	public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
	public Vector3 lossyScale => p == null ? ls : Vector3.Scale(p.lossyScale, ls);
	public Transform root => p == null ? this : p.root;
	public int childCount => ch.Count;
	public Transform GetChild(int index) => ch[index];

	// A point of this transform's local space in world space, and back.
	Vector3 TP(Vector3 v) { var w = lp + lr * Vector3.Scale(ls, v); return p == null ? w : p.TP(w); }
	Vector3 ITP(Vector3 w) {
		if (p != null) w = p.ITP(w);
		var d = Quaternion.Inverse(lr) * (w - lp);
		return new Vector3(D(d.x, ls.x), D(d.y, ls.y), D(d.z, ls.z));
	}
	static float D(float a, float b) => b == 0 ? a : a / b;

	// The world position, rotation and scale stay; a root joins the scene of its former parent.
	public Transform parent {
		get => p;
		set {
			if (ReferenceEquals(value, p)) return;
			Vector3 pos = position, s = lossyScale;
			Quaternion rot = rotation;
			bool was = go.activeInHierarchy;
			var old = root.go.sc;
			if (p != null) p.ch.Remove(this); else go.sc?.roots.Remove(go);
			p = value;
			if (p != null) p.ch.Add(this); else { go.sc = old; old?.roots.Add(go); }
			position = pos;
			rotation = rot;
			var q = p == null ? Vector3.one : p.lossyScale;
			ls = new Vector3(D(s.x, q.x), D(s.y, q.y), D(s.z, q.z));
			go.Changed(was);
		}
	}

	public Transform Find(string n) {
		Transform t = this;
		foreach (var s in n.Split('/')) if ((t = t.ch.Find(c => c.go.name == s)) == null) return null;
		return t;
	}
	// Self space: the rotation applies, the scale does not.
	public void Translate(Vector3 translation) => position += rotation * translation;
	public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
	public void Rotate(float xAngle, float yAngle, float zAngle) => lr = lr * Quaternion.Euler(xAngle, yAngle, zAngle);
}
}
