// A stand-in for the iTween tweening plug-in, written from the game's calls. Each call puts a
// tween on the object's iTween component, which runs it in game time after its delay.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutCubic, easeOutExpo, easeInOutExpo, easeInOutBack }

	class Tween
	{
		public float delay, time, clock;
		public EaseType ease;
		public int loop; // 0 once, 1 loop, 2 ping-pong
		public bool started, back;
		public Action begin;
		public Action<float> apply;
	}

	List<Tween> tweens = new List<Tween>();
	static System.Random random = new System.Random();

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			h[args[i]] = args[i + 1];
		return h;
	}

	static float Get(Hashtable h, string key, float def) => h.Contains(key) ? Convert.ToSingle(h[key]) : def;

	// The vector v with the axes named in h replaced by their values.
	static Vector3 Axes(Hashtable h, Vector3 v) => new Vector3(Get(h, "x", v.x), Get(h, "y", v.y), Get(h, "z", v.z));

	static Tween Add(GameObject go, Hashtable h, Action begin, Action<float> apply)
	{
		iTween it = go.GetComponent<iTween>();
		if (it == null)
			it = go.AddComponent<iTween>();
		object e = h["easeType"];
		string l = ("" + h["loopType"]).ToLowerInvariant();
		Tween w = new Tween {
			delay = Get(h, "delay", 0), time = Get(h, "time", 1), begin = begin, apply = apply,
			ease = e is EaseType t ? t : e != null ? (EaseType)Enum.Parse(typeof(EaseType), (string)e) : EaseType.easeOutExpo,
			loop = l == "loop" ? 1 : l == "pingpong" ? 2 : 0
		};
		it.tweens.Add(w);
		return w;
	}

	void Update()
	{
		foreach (Tween w in tweens.ToArray())
		{
			if ((w.clock += Time.deltaTime) < w.delay)
				continue;
			if (!w.started)
			{
				w.started = true;
				w.begin?.Invoke();
			}
			float t = w.time > 0 ? (w.clock - w.delay) / w.time : 1;
			if (t >= 1 && w.loop > 0 && w.time > 0)
			{
				t %= 1;
				w.clock = w.delay + t * w.time;
				if (w.loop == 2)
					w.back = !w.back;
			}
			w.apply(Ease(w.ease, w.back ? 1 - t : t));
			if (t >= 1)
				tweens.Remove(w);
		}
	}

	static float Ease(EaseType e, float t)
	{
		t = Mathf.Clamp01(t);
		const float s = 1.70158f * 1.525f;
		float u = 2 * t;
		switch (e)
		{
			case EaseType.easeOutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
			case EaseType.easeOutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
			case EaseType.easeInOutExpo: return t <= 0 || t >= 1 ? t : t < 0.5f ? (float)Math.Pow(2, 10 * u - 10) / 2 : 1 - (float)Math.Pow(2, 10 - 10 * u) / 2;
			case EaseType.easeInOutBack: return t < 0.5f ? u * u * ((s + 1) * u - s) / 2 : ((u - 2) * (u - 2) * ((s + 1) * (u - 2) + s) + 2) / 2;
			default: return t;
		}
	}

	public static void Stop(GameObject go)
	{
		iTween it = go.GetComponent<iTween>();
		if (it != null)
			it.tweens.Clear();
	}

	// Fades: the alpha of the SpriteRenderers and TextMeshes on the object and its children.
	public static void FadeTo(GameObject go, float alpha, float time) => FadeTo(go, Hash("alpha", alpha, "time", time));

	public static void FadeTo(GameObject go, Hashtable h)
	{
		float to = Get(h, "alpha", Get(h, "a", 0));
		List<Component> cs = null;
		float[] a0 = null, a1 = null;
		Add(go, h, () => {
			cs = Colored(go);
			a0 = cs.ConvertAll(Alpha).ToArray();
			a1 = cs.ConvertAll(c => to).ToArray();
		}, p => Fade(cs, a0, a1, p));
	}

	// Sets the start alpha ("amount") at once, then fades back to the alphas the object had.
	public static void FadeFrom(GameObject go, Hashtable h)
	{
		List<Component> cs = Colored(go);
		float from = Get(h, "amount", Get(h, "alpha", 0));
		float[] a0 = cs.ConvertAll(c => from).ToArray(), a1 = cs.ConvertAll(Alpha).ToArray();
		Fade(cs, a0, a1, 0);
		Add(go, h, null, p => Fade(cs, a0, a1, p));
	}

	static List<Component> Colored(GameObject go)
	{
		List<Component> cs = new List<Component>(go.GetComponentsInChildren<SpriteRenderer>(true));
		cs.AddRange(go.GetComponentsInChildren<TextMesh>(true));
		return cs;
	}

	static float Alpha(Component c) => c is SpriteRenderer s ? s.color.a : ((TextMesh)c).color.a;

	static void Fade(List<Component> cs, float[] a0, float[] a1, float p)
	{
		for (int i = 0; i < cs.Count; i++)
		{
			float a = a0[i] + (a1[i] - a0[i]) * p;
			if (cs[i] == null)
				continue;
			if (cs[i] is SpriteRenderer s)
			{
				Color k = s.color; k.a = a; s.color = k;
			}
			else if (cs[i] is TextMesh m)
			{
				Color k = m.color; k.a = a; m.color = k;
			}
		}
	}

	// Moves: world position from where the tween starts to target(start).
	static void Move(GameObject go, Hashtable h, Func<Vector3, Vector3> target)
	{
		Transform tr = go.transform;
		Vector3 a = Vector3.zero, b = Vector3.zero;
		Add(go, h, () => { a = tr.position; b = target(a); }, p => tr.position = a + (b - a) * p);
	}

	public static void MoveTo(GameObject go, Vector3 to, float time) => Move(go, Hash("time", time), a => to);

	public static void MoveTo(GameObject go, Hashtable h) => Move(go, h, a => Axes(h, a));

	public static void MoveBy(GameObject go, Vector3 by, float time) => Move(go, Hash("time", time), a => a + by);

	public static void MoveBy(GameObject go, Hashtable h) => Move(go, h, a => a + Axes(h, Vector3.zero));

	// Rotations: Euler angles from where the tween starts, turned by turn(start) degrees.
	static void Rotate(GameObject go, Hashtable h, Func<Vector3, Vector3> turn)
	{
		Transform tr = go.transform;
		Vector3 a = Vector3.zero, d = Vector3.zero;
		Add(go, h, () => { a = tr.rotation.eulerAngles; d = turn(a); }, p => tr.rotation = Quaternion.Euler(a + d * p));
	}

	static float Short(float d)
	{
		d %= 360;
		return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
	}

	// Turns the named axes to their angles the short way round.
	public static void RotateTo(GameObject go, Hashtable h) => Rotate(go, h, a => {
		Vector3 b = Axes(h, a);
		return new Vector3(Short(b.x - a.x), Short(b.y - a.y), Short(b.z - a.z));
	});

	// Amounts are fractions of a full turn.
	public static void RotateBy(GameObject go, Hashtable h) => Rotate(go, h, a => Axes(h, Vector3.zero) * 360);

	// Jitters the position by up to the amounts on the named axes, diminishing to the start position.
	public static void ShakePosition(GameObject go, Hashtable h)
	{
		Transform tr = go.transform;
		Vector3 a = Vector3.zero, r = Axes(h, Vector3.zero);
		Add(go, h, () => a = tr.position, p => tr.position = a + Vector3.Scale(r, new Vector3(Rnd(), Rnd(), Rnd())) * (1 - p)).ease = EaseType.linear;
	}

	static float Rnd() => (float)(random.NextDouble() * 2 - 1);
}
