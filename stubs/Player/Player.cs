// Stand-in for the Unity player: it loads the first scene, runs frames in game time, takes typed
// commands for the keyboard, mouse and touch screen, and prints what the screen shows as text.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Player
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vnplayer");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--data")
			{
				data = Path.GetFullPath(args[i + 1]);
			}
		}
		Directory.CreateDirectory(data);
		Application.dataPath = FindSrc();
		Application.persistentDataPath = data;
		Simulation.Reset();
		Simulation.Start("GameInitialize");
		Simulation.Step();
		string line;
		while (!Simulation.Quit && (line = Console.ReadLine()) != null)
		{
			try
			{
				Command(line.Trim());
			}
			catch (FormatException)
			{
				Console.Error.WriteLine("bad number: " + line);
				Simulation.Step();
			}
		}
		return 0;
	}

	public static string FindSrc()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string src = Path.Combine(dir.FullName, "src");
				if (File.Exists(Path.Combine(src, "Assembly-CSharp.csproj")))
				{
					return src;
				}
			}
		}
		throw new DirectoryNotFoundException("src folder not found");
	}

	static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// The layout's origin is top-left; Unity's screen pixels start bottom-left.
	static Vector2 ScreenPoint(string x, string y)
	{
		return new Vector2(Num(x), Screen.height - Num(y));
	}

	// One typed command; the tests type theirs through here too.
	public static void Command(string line)
	{
		string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string cmd = a.Length > 0 ? a[0] : string.Empty;
		if (cmd == "key" && a.Length == 2 && Enum.TryParse(a[1], out KeyCode key))
		{
			Simulation.SetKey(key, true);
			Simulation.Step();
			Simulation.SetKey(key, false);
			Simulation.Step();
		}
		else if (cmd == "click" && a.Length == 3)
		{
			Vector2 p = ScreenPoint(a[1], a[2]);
			Simulation.SetMouse(p, true);
			Simulation.Step();
			Simulation.SetMouse(p, false);
			Simulation.Step();
		}
		else if (cmd == "swipe" && a.Length == 5)
		{
			Vector2 from = ScreenPoint(a[1], a[2]);
			Vector2 to = ScreenPoint(a[3], a[4]);
			const int steps = 6;
			Vector2 last = from;
			for (int i = 0; i <= steps; i++)
			{
				Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
				TouchPhase phase = i == 0 ? TouchPhase.Began : (i == steps ? TouchPhase.Ended : TouchPhase.Moved);
				Simulation.SetTouches(new Touch { position = p, deltaPosition = p - last, phase = phase });
				Simulation.Step();
				last = p;
			}
			Simulation.Step();
		}
		else if (cmd == "wheel" && a.Length == 2)
		{
			Simulation.SetWheel(Num(a[1]));
			Simulation.Step();
		}
		else if (cmd == "wait" && a.Length == 2)
		{
			Simulation.Run(Num(a[1]));
		}
		else if (cmd == "screen" && a.Length == 1)
		{
			Simulation.Step();
			PrintScreen();
		}
		else if (cmd != string.Empty)
		{
			Console.Error.WriteLine("unknown command: " + line);
			Simulation.Step();
		}
	}

	static void PrintScreen()
	{
		Console.WriteLine("== screen (" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ")");
		var shown = UnityEngine.Object.FindObjectsOfType<Renderer>()
			.Where(r => r.enabled && Alpha(r) > 0f && !IsShadow(r))
			.OrderBy(r => r.sortingLayerID).ThenBy(r => r.sortingOrder).ThenByDescending(r => r.transform.position.z);
		foreach (Renderer r in shown)
		{
			Bounds b = r.bounds;
			string rect = string.Format(CultureInfo.InvariantCulture, "[{0:0.#},{1:0.#} {2:0.#}x{3:0.#}]", Place(b.min.x + 640f, b.size.x), Place(360f - b.max.y, b.size.y), b.size.x, b.size.y);
			TextMesh text = r.GetComponent<TextMesh>();
			if (text != null)
			{
				Console.WriteLine("text \"" + text.text.Replace("\n", "\\n") + "\" " + rect);
			}
			else
			{
				SpriteBase sprite = r.GetComponent<SpriteBase>();
				string image = sprite != null && sprite.ImageName != null ? sprite.ImageName : r.gameObject.name;
				// A button that shows its pressed or another normal picture names that one.
				Button button = sprite as Button;
				Sprite picture = ((SpriteRenderer)r).sprite;
				if (button != null && picture == button.PressedImage && button.PressedImageName != null)
				{
					image = button.PressedImageName;
				}
				else if (button != null && picture == button.NormalImage && button.NormalImageName != null)
				{
					image = button.NormalImageName;
				}
				Console.WriteLine("sprite " + image + (image != r.gameObject.name ? " (" + r.gameObject.name + ")" : string.Empty) + " " + rect);
			}
		}
		foreach (string label in Simulation.GuiLabels)
		{
			Console.WriteLine("gui label \"" + label + "\"");
		}
	}

	// A corner that a click at the printed numbers hits: the nearest whole number where it lies in
	// the rectangle, else the corner rounded up to a tenth.
	static double Place(float min, float size)
	{
		double whole = Math.Floor(min + 0.5);
		return whole >= min - 0.001 && whole <= min + size ? whole : Math.Ceiling(Math.Round(min * 10.0, 2)) / 10;
	}

	static float Alpha(Renderer r)
	{
		TextMesh text = r.GetComponent<TextMesh>();
		if (text != null)
		{
			return text.color.a;
		}
		SpriteRenderer sprite = r as SpriteRenderer;
		if (sprite != null)
		{
			return sprite.sprite != null ? sprite.color.a : 0f;
		}
		return 1f;
	}

	// Game.NewText gives each text a black copy as its drop shadow; it is not printed twice.
	static bool IsShadow(Renderer r)
	{
		TextMesh text = r.GetComponent<TextMesh>();
		Transform parent = r.transform.parent;
		TextMesh owner = parent != null ? parent.GetComponent<TextMesh>() : null;
		return text != null && owner != null && owner.text == text.text;
	}
}
