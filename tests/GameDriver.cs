using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player does (first scene GameInitialize, a fresh persistentDataPath)
/// and types its input through the player stand-in's own commands: keys, clicks at layout
/// positions, swipes, the wheel, waits.
/// </summary>
public sealed class GameDriver : IDisposable
{
	public readonly string Data;

	/// <param name="prepare">writes saved data into the fresh data folder before the start</param>
	public GameDriver(Action<string> prepare = null)
	{
		Data = Path.Combine(Path.GetTempPath(), "vn-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Data);
		Simulation.Reset();
		ResetGameStatics();
		Application.dataPath = Src;
		Application.persistentDataPath = Data;
		if (prepare != null)
		{
			// What the game keeps comes back from the files alone.
			prepare(Data);
			Simulation.Reset();
			ResetGameStatics();
		}
		Simulation.Start("GameInitialize");
		Simulation.Step();
	}

	/// <summary>
	/// A new start of the player is a new process: the game's static fields go back to the values
	/// they had when the tests' assembly was loaded, collections with their first contents, the
	/// game's own objects made anew, so no
	/// state is carried over from an earlier test.
	/// </summary>
	public static void ResetGameStatics()
	{
		foreach (var (field, value, items) in firstStatics)
		{
			if (!field.IsInitOnly)
			{
				// An object of the game's own (saved data) is made anew, as its initialiser did.
				bool own = value != null && items == null && value.GetType().Assembly == typeof(Game).Assembly && value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
				field.SetValue(null, own ? Activator.CreateInstance(value.GetType(), true) : value);
			}
			if (items != null)
			{
				Type type = value.GetType();
				type.GetMethod("Clear", Type.EmptyTypes).Invoke(value, null);
				MethodInfo add = type.GetMethod("Push") ?? type.GetMethod("Enqueue") ?? type.GetMethods().First(m => m.Name == "Add" && m.GetParameters().Length == (value is IDictionary ? 2 : 1));
				foreach (object item in type.GetMethod("Push") != null ? items.Reverse() : items)
				{
					add.Invoke(value, item is DictionaryEntry e ? new[] { e.Key, e.Value } : new[] { item });
				}
			}
		}
	}

	static List<(FieldInfo, object, object[])> firstStatics;

	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void KeepFirstStatics()
	{
		firstStatics = new List<(FieldInfo, object, object[])>();
		foreach (Type type in typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
			{
				object value = field.GetValue(null);
				object[] items = null;
				if (value is IDictionary dictionary)
				{
					items = dictionary.Cast<DictionaryEntry>().Select(e => (object)e).ToArray();
				}
				else if (value is IEnumerable list && !(value is Array) && !(value is string) && value.GetType().GetMethod("Clear", Type.EmptyTypes) != null)
				{
					items = list.Cast<object>().ToArray();
				}
				firstStatics.Add((field, value, items));
			}
		}
	}

	public static string Src => Player.FindSrc();

	/// <summary>The lines of a Japanese data or scenario file under src/Resources/script.</summary>
	public static string[] Script(string name) => File.ReadAllLines(Path.Combine(Src, "Resources", "script", name + ".txt"));

	/// <summary>Saved data as SaveData itself writes it: these global flags set, these labels read.</summary>
	public static Action<string> Saved(int[] flags, params string[] labels) => dir =>
	{
		SaveData.convertSaveData();
		foreach (int f in flags)
		{
			SaveData.SetFlag(FlagType.Global, f, true);
		}
		foreach (string l in labels)
		{
			SaveData.PutLabel(l, 1);
		}
		SaveData.SaveCommon();
	};

	public string Scene => SceneManager.GetActiveScene().name;

	public void Wait(float seconds) => Simulation.Run(seconds);

	/// <summary>Runs frames until the condition holds; false when it never did within the time.</summary>
	public bool WaitFor(Func<bool> condition, float seconds = 20f)
	{
		for (int i = 0; i < seconds * 60; i++)
		{
			if (condition())
			{
				return true;
			}
			Simulation.Step();
		}
		return condition();
	}

	public void WaitScene(string name, float seconds = 20f)
	{
		if (!WaitFor(() => Scene == name && !Game.SceneChangeLock, seconds))
		{
			throw new Exception("scene " + name + " not reached; at " + Scene);
		}
		Wait(0.5f);
	}

	public void Key(KeyCode key) => Player.Command("key " + key);

	/// <summary>Mouse down and up at x,y of the 1280×720 layout, origin top-left.</summary>
	public void Click(float x, float y) => Player.Command(FormattableString.Invariant($"click {x} {y}"));

	/// <summary>
	/// Clicks where the object stands, a quarter pixel inside the screen: a 1×1 placeholder button
	/// on the screen's edge is half under the border panels around it.
	/// </summary>
	public void Click(Component target)
	{
		Vector3 p = target.transform.position;
		Click(Math.Clamp(p.x + 640f, 0.25f, 1279.75f), Math.Clamp(360f - p.y, 0.25f, 719.75f));
	}

	public void Click(string image) => Click(Button(image));

	public void Swipe(float x1, float y1, float x2, float y2) => Player.Command(FormattableString.Invariant($"swipe {x1} {y1} {x2} {y2}"));

	public void Wheel(float n) => Player.Command(FormattableString.Invariant($"wheel {n}"));

	/// <summary>The active button showing the image, the one drawn on top first.</summary>
	public Button Button(string image)
	{
		Button b = UnityEngine.Object.FindObjectsOfType<Button>().Where(x => x.ImageName == image || x.NormalImageName == image || x.name == image)
			.OrderByDescending(x => x.GetComponent<Renderer>().sortingOrder).FirstOrDefault();
		if (b == null)
		{
			throw new Exception("no button " + image + " in " + Scene);
		}
		return b;
	}

	public bool Has(string image) => Sprites.Contains(image);

	/// <summary>The texts on screen (active, not transparent).</summary>
	public List<string> Texts => UnityEngine.Object.FindObjectsOfType<TextMesh>()
		.Where(t => t.color.a > 0f && t.GetComponent<Renderer>().enabled).Select(t => t.text).ToList();

	/// <summary>The image names of the sprites on screen.</summary>
	public List<string> Sprites => UnityEngine.Object.FindObjectsOfType<SpriteBase>()
		.Where(s => s.GetComponent<SpriteRenderer>() != null && s.GetComponent<SpriteRenderer>().color.a > 0f).Select(s => s.ImageName).ToList();

	/// <summary>Language choice (Japanese or English), the splash and the movie, up to the title.</summary>
	public void ToTitle(bool english = false)
	{
		WaitScene("LanguageSelectScene");
		Click(english ? 325 : 725, 310);
		Click(455, 465);
		WaitScene("SplashScene");
		WaitFor(() => Scene == "TitleScene", 30f);
		if (Scene != "TitleScene")
		{
			Wait(1.5f);
			Key(KeyCode.Return);
		}
		WaitScene("TitleScene", 30f);
	}

	/// <summary>Title → New game → the story's first message.</summary>
	public MainScene NewGame(bool english = false)
	{
		ToTitle(english);
		Click("tb01_off");
		WaitScene("MainScene");
		return UnityEngine.Object.FindObjectsOfType<MainScene>().First();
	}

	public void Dispose()
	{
		Simulation.Reset();
		try
		{
			Directory.Delete(Data, true);
		}
		catch (IOException)
		{
		}
	}
}
