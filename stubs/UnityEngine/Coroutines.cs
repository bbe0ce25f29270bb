// Stand-in for the Unity engine: coroutines and what they can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

public class YieldInstruction { }
public sealed class Coroutine : YieldInstruction { internal Routine r; }
public sealed class WaitForSeconds : YieldInstruction {
	internal float t;
	public WaitForSeconds(float seconds) { t = seconds; }
}
public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForFixedUpdate : YieldInstruction { }
public class AsyncOperation : YieldInstruction {
	public bool isDone { get; internal set; }
	/// <summary>
	/// Progress here is 0 until isDone and then 1, while Unity reports values in between and holds
	/// a scene load at 0.9 while allowSceneActivation is false.
	/// </summary>
	public float progress => isDone ? 1f : 0f;
	public bool allowSceneActivation { get; set; } = true;
}
// Like Unity's, an enumerator that keeps the coroutine waiting while the predicate holds.
public sealed class WaitWhile : IEnumerator {
	readonly Func<bool> p;
	public WaitWhile(Func<bool> predicate) { p = predicate; }
	public object Current => null;
	public bool MoveNext() => p();
	public void Reset() { }
}

internal sealed class Routine {
	internal static List<Routine> all = new List<Routine>();
	internal MonoBehaviour mb;
	internal IEnumerator root;
	internal bool done;
	readonly Stack<IEnumerator> st = new Stack<IEnumerator>();
	object w;
	int f;
	double due;

	internal static Coroutine Start(MonoBehaviour mb, IEnumerator e) {
		if (mb.dead || !mb.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!"); return null; }
		var r = new Routine { mb = mb, root = e };
		r.st.Push(e);
		all.Add(r);
		r.Run();
		return new Coroutine { r = r };
	}
	// Runs up to the next yield; a nested enumerator runs at once in place.
	void Run() {
		while (!done) {
			var e = st.Peek();
			bool more;
			try { more = e.MoveNext(); } catch (Exception x) { Debug.LogError(x); done = true; return; }
			if (!more) { st.Pop(); done = st.Count == 0; continue; }
			w = e.Current;
			f = Time.frames;
			if (w is IEnumerator n) { st.Push(n); continue; }
			if (w is Coroutine c && c.r.done) continue;
			if (w is WaitForSeconds s) due = Time.T + s.t;
			return;
		}
	}
	bool Ready() {
		switch (w) {
			case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
			case WaitForSeconds _: return Time.frames > f && Time.T >= due - 1e-6;
			case AsyncOperation a: return a.isDone;
			case Coroutine c: return c.r.done;
			default: return Time.frames > f;
		}
	}
	// phase 0: after Update; 1: end of frame; 2: after a FixedUpdate step.
	internal static void Resume(int phase) {
		foreach (var r in all.ToArray()) {
			if (r.done) continue;
			if (r.mb.dead || !r.mb.go.activeInHierarchy) r.done = true;
			else if (phase == 0 ? r.Ready() : phase == 1 ? r.w is WaitForEndOfFrame : r.w is WaitForFixedUpdate) r.Run();
		}
	}
	internal static void StopInactive() {
		foreach (var r in all) if (r.mb.dead || !r.mb.go.activeInHierarchy) r.done = true;
	}
}
}
