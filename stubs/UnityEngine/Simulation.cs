// Stand-in for the Unity engine: the frame loop.
// Not Unity API: Simulation is the stand-in's entry point for the player stand-in and the tests.
// Reset forgets everything; Start(scene) loads the first scene (made at the start of the next Step);
// Step runs one frame of 1/60 s; Run(seconds) steps until that much game time has passed (at least one frame);
// SetKey/SetMouse hold their state until changed, SetWheel/SetTouches last for the next frame only;
// Quit tells whether Application.Quit was called; GuiLabels holds the texts the last OnGUI pass showed.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {

public static class Simulation {
	static int fixedSteps;
	public static bool Quit { get; internal set; }
	public static List<string> GuiLabels { get; } = new List<string>();

	public static void Reset() {
		foreach (var s in SceneManager.All()) foreach (var r in s.roots) Forget(r);
		SceneManager.Reset();
		MonoBehaviour.live.Clear();
		Routine.all.Clear();
		Object.doomed.Clear();
		Input.Reset();
		Time.frames = fixedSteps = 0;
		Quit = false;
		GuiLabels.Clear();
	}
	static void Forget(GameObject g) {
		g.dead = true;
		foreach (var c in g.comps) c.dead = true;
		foreach (var t in g.tr.ch) Forget(t.go);
	}

	public static void Start(string firstScene) => SceneManager.LoadScene(firstScene);

	public static void Run(float seconds) {
		for (int i = Math.Max(1, (int)Math.Ceiling(seconds * 60 - 1e-3)); i > 0; i--) Step();
	}

	public static void Step() {
		Time.frames++;
		Input.Next();
		SceneManager.Process();
		for (bool again = true; again;) {
			again = false;
			foreach (var b in MonoBehaviour.live.ToArray())
				if (b.awoken && !b.started && Runs(b)) { b.started = again = true; Msg.Send(b, "Start"); }
		}
		while ((fixedSteps + 1) * 0.02 <= Time.T + 1e-9) {
			fixedSteps++;
			Time.inFixed = true;
			Each("FixedUpdate");
			Time.inFixed = false;
			Routine.Resume(2);
		}
		Each("Update");
		Routine.Resume(0);
		foreach (var cam in Object.FindObjectsOfType<Camera>()) if (cam.enabled) {
			foreach (var c in cam.go.comps.ToArray()) if (c is MonoBehaviour b && b.started && Runs(b)) Msg.Send(b, "OnPreRender");
			foreach (var c in cam.go.comps.ToArray()) if (c is MonoBehaviour b && b.started && Runs(b)) Msg.Send(b, "OnPostRender");
		}
		GuiLabels.Clear();
		Each("OnGUI");
		Routine.Resume(1);
		var due = Object.doomed.FindAll(d => d.t <= Time.T + 1e-6);
		Object.doomed.RemoveAll(d => d.t <= Time.T + 1e-6);
		foreach (var d in due) Object.Kill(d.o);
		MonoBehaviour.live.RemoveAll(b => b.dead);
		Routine.all.RemoveAll(r => r.done);
	}
	static bool Runs(MonoBehaviour b) => !b.dead && b.enabled && b.go.activeInHierarchy;
	static void Each(string n) {
		foreach (var b in MonoBehaviour.live.ToArray()) if (b.started && Runs(b)) Msg.Send(b, n);
	}

	public static void SetKey(KeyCode key, bool down) { if (down) Input.held.Add(key); else Input.held.Remove(key); }
	public static void SetMouse(Vector2 screenPixels, bool down) { Input.mouseAt = new Vector3(screenPixels.x, screenPixels.y, 0); Input.mouse = down; }
	public static void SetWheel(float delta) => Input.wheel = delta;
	public static void SetTouches(params Touch[] touches) => Input.touchesSet = touches ?? new Touch[0];
}
}
