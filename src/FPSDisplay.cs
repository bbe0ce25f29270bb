/*
 * Shows frame time and frames per second in the top-left corner, based on a smoothed frame time so
 * the readout does not jump every frame.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{

	float deltaTime = 0.0f;

	void Update()
	{
		// Moves 10% of the way toward each new delta: from 0.02, a 0.03 frame gives 0.021.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		Rect rect = new Rect(0, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		// Integer maths sets the font size to 2% of screen height, so 1080 gives 21.
		style.fontSize = h * 2 / 100;
		style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
