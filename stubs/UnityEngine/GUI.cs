// Stand-in for the Unity engine: immediate-mode GUI. Nothing is drawn; the text shown is kept in Simulation.GuiLabels.
namespace UnityEngine {

public class GUIStyleState {
	public Color textColor;
}

public class GUIStyle {
	public TextAnchor alignment;
	public int fontSize;
	public GUIStyleState normal = new GUIStyleState();
}

public static class GUI {
	public static void Label(Rect position, string text, GUIStyle style) => Simulation.GuiLabels.Add(text);
}

public static class GUILayout {
	public static void Label(string text) => Simulation.GuiLabels.Add(text);
	// No pointer reaches the GUI here, so a button is shown but never clicked.
	public static bool Button(string text) { Simulation.GuiLabels.Add(text); return false; }
	public static void BeginHorizontal() { }
	public static void EndHorizontal() { }
}
}
