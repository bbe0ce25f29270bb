// Stand-in for the Unity engine: Input, set frame by frame through Simulation.
using System.Collections.Generic;

namespace UnityEngine {

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public struct Touch {
	public int fingerId { get; set; }
	public Vector2 position { get; set; }
	public Vector2 deltaPosition { get; set; }
	public TouchPhase phase { get; set; }
}

/// <summary>
/// Only some of Unity's key codes are defined, and the ones listed keep Unity's numbers.
/// </summary>
public enum KeyCode {
	None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
	Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
	A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
	UpArrow = 273, DownArrow, RightArrow, LeftArrow,
	F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
	RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	Mouse0 = 323, Mouse1, Mouse2,
	JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
	JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
	JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
	Joystick1Button0, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5, Joystick1Button6,
	Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13,
	Joystick1Button14, Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19
}

public static class Input {
	// held/mouse/mouseAt/wheel/touchesSet: what Simulation set; read at the start of each frame.
	internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), now = new HashSet<KeyCode>(), was = new HashSet<KeyCode>();
	internal static bool mouse, mNow, mWas;
	internal static Vector3 mouseAt, mAt;
	internal static float wheel, wNow;
	internal static Touch[] touchesSet = new Touch[0], tNow = touchesSet;

	public static bool GetKey(KeyCode key) => now.Contains(key);
	public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !was.Contains(key);
	public static bool GetKeyUp(KeyCode key) => !now.Contains(key) && was.Contains(key);
	/// <summary>
	/// Only button 0 is ever down here; Unity also reports buttons 1 and 2.
	/// </summary>
	public static bool GetMouseButton(int button) => button == 0 && mNow;
	public static bool GetMouseButtonDown(int button) => button == 0 && mNow && !mWas;
	public static bool GetMouseButtonUp(int button) => button == 0 && !mNow && mWas;
	public static Vector3 mousePosition => mAt;
	/// <summary>
	/// Every other axis name reads 0 here, whereas Unity reads its configured axes and throws for a
	/// name that is not set up.
	/// </summary>
	public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? wNow : 0f;
	// No virtual buttons are set up.
	public static bool GetButton(string buttonName) => false;
	public static bool GetButtonDown(string buttonName) => false;
	public static bool GetButtonUp(string buttonName) => false;
	public static int touchCount => tNow.Length;
	public static Touch[] touches => (Touch[])tNow.Clone();

	internal static void Next() {
		(was, now) = (now, was);
		now.Clear();
		now.UnionWith(held);
		mWas = mNow; mNow = mouse; mAt = mouseAt;
		wNow = wheel; wheel = 0;
		tNow = touchesSet; touchesSet = new Touch[0];
	}
	internal static void Reset() {
		held.Clear(); now.Clear(); was.Clear();
		mouse = mNow = mWas = false;
		mouseAt = mAt = default;
		wheel = wNow = 0;
		touchesSet = tNow = new Touch[0];
	}
}
}
