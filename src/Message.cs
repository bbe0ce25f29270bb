using UnityEngine;

/// <summary>
/// Typing text of the message window and the name plate, drawn by a Game.NewText child so that it
/// moves with this object.
/// </summary>
public class Message : MonoBehaviour
{
	public string LastMes = string.Empty;
	public Color baseColor = Color.white;
	public bool Centering;

	private GameObject text;
	private string full = string.Empty;
	private int shown;
	private float time;

	/// <summary>
	/// "@n" is a line break. Returns the text with a line break after it, as the backlog keeps it.
	/// </summary>
	public string Mes(string str, bool skip = false)
	{
		full = str.Replace("@n", "\n");
		shown = skip ? full.Length : 0;
		time = 0;
		if (full != string.Empty)
		{
			LastMes = full;
		}
		Draw();
		return full + "\n";
	}

	public bool Skip()
	{
		if (!IsSkipping())
		{
			return false;
		}
		shown = full.Length;
		Draw();
		return true;
	}

	public bool IsSkipping()
	{
		return shown < full.Length;
	}

	public bool Check()
	{
		return IsSkipping();
	}

	private void Update()
	{
		if (!IsSkipping())
		{
			return;
		}
		// One character per 0.015 s at MessageSpeed 0, up to one per 0.075 s at 4.
		time += Time.deltaTime;
		int count = Mathf.Min(full.Length, (int)(time / (0.015f * (SaveData.Common.MessageSpeed + 1))));
		if (count != shown)
		{
			shown = count;
			Draw();
		}
	}

	private void Draw()
	{
		if (text == null)
		{
			text = Game.NewText(0, 0, 0, string.Empty, 32, new Rect(), default(Color), Game.TextAlign.None);
			text.transform.parent = transform;
			text.transform.position = transform.position;
		}
		// The first mesh is the text, the second its drop shadow.
		foreach (TextMesh mesh in text.GetComponentsInChildren<TextMesh>(true))
		{
			mesh.text = full.Substring(0, shown);
			mesh.anchor = Centering ? TextAnchor.MiddleCenter : TextAnchor.UpperLeft;
		}
		text.GetComponent<TextMesh>().color = baseColor;
	}
}
