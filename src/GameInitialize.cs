using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// The first scene: makes what lives for the whole run, gives every loaded scene the objects the
/// scripts find by name, then opens the language choice.
/// </summary>
public class GameInitialize : MonoBehaviour
{
	public enum Language
	{
		ja,
		en,
		ZH
	}

	public static Language Lang;

	// The language file under persistentDataPath/LANGUAGE; DeleteAllData spares it by this name.
	public const string LangDataName = "language.json";

	public static string getDataDirectory()
	{
		return Application.persistentDataPath + "/savedata";
	}

	private static GameObject NewObject(string name, Transform parent)
	{
		GameObject gameObject = new GameObject();
		gameObject.name = name;
		gameObject.transform.parent = parent;
		return gameObject;
	}

	// A child of parent whose top-left stands at x,y of the 1280x720 layout, at depth z.
	private static GameObject NewMark(string name, Transform parent, float x, float y, float z)
	{
		GameObject gameObject = NewObject(name, parent);
		gameObject.transform.position = new Vector3(x - 640f, 360f - y, z);
		return gameObject;
	}

	private void Awake()
	{
		Game.Mono = this;
		gameObject.AddComponent<DmmDrm>();

		GameObject cam = NewObject("Main Camera", null);
		cam.tag = "MainCamera";
		Camera camera = cam.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 360f;
		// Farther back than the nearest sprites (z -1001), so every sprite stands in front of it.
		cam.transform.position = new Vector3(0f, 0f, -2000f);
		cam.AddComponent<CameraScript>();
		DontDestroyOnLoad(cam);

		GameObject staticView = NewObject("StaticViewController", null);
		staticView.AddComponent<StaticViewController>();
		DontDestroyOnLoad(staticView);

		// SoundController's Awake routes its sources to MixerGroup 0 to 4, so the list is filled
		// while the object is inactive and Awake runs on activation.
		GameObject sound = NewObject("SoundController", null);
		sound.SetActive(false);
		SoundController controller = sound.AddComponent<SoundController>();
		controller.MixerGroup = new List<AudioMixerGroup>();
		foreach (string group in new string[] { "BGM", "SE", "Voice", "Effect", "Video" })
		{
			AudioMixerGroup mixerGroup = new AudioMixerGroup();
			mixerGroup.name = group;
			controller.MixerGroup.Add(mixerGroup);
		}
		sound.SetActive(true);

		// A missing image is a clear 1x1 texture, so the scale is worked out from the size found.
		SpriteBase fade = Game.NewSprite(0f, 0f, "black", 1000f, true);
		fade.gameObject.name = "FadeSprite";
		fade.transform.parent = null;
		fade.transform.localScale = new Vector3(128000f / fade.Size.x, 72000f / fade.Size.y, 1f);
		fade.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0f);
		fade.GetComponent<SpriteRenderer>().sortingOrder = 1000;
		DontDestroyOnLoad(fade.gameObject);

		SceneManager.sceneLoaded += OnSceneLoaded;
		// Last, since Game.NewSprite above puts sprites under the active scene's root, this object.
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		SceneManager.LoadScene("LanguageSelectScene");
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// New objects join the active scene, so the loaded scene is active while they are made.
		Scene active = SceneManager.GetActiveScene();
		SceneManager.SetActiveScene(scene);
		GameObject view = NewObject("ViewController", null);
		view.tag = "ViewController";
		view.AddComponent<ViewController>();
		NewObject("View", view.transform).AddComponent<SpriteRenderer>();
		if (scene.name == "MainScene")
		{
			Transform root = Game.FindRootObject(scene).transform;
			// MainScene shows the message box (top at 466) both at the start, with the text where
			// Message stands, and in MesType 1, with the text at MESBOX_FULL, so both stand inside
			// the box; MesType 0 hides the box and the text stays there. The name is centred on its
			// plate at (10, 396).
			NewMark("Message", root, 140f, 500f, -500f).AddComponent<Message>();
			NewMark("Name", root, 160f, 431f, -500f).AddComponent<Message>();
			NewMark("MESBOX_WINDOW", root, 140f, 500f, -500f);
			NewMark("MESBOX_FULL", root, 140f, 500f, -500f);
			NewObject("BG", root);
			NewObject("SLOT", root);
		}
		SceneManager.SetActiveScene(active);
	}
}
