/*
 * Static helpers for a Unity game. It wraps coroutine timing, loads images from streaming assets,
 * asset bundles or Resources into two size-tiered LRU caches, builds sprites, buttons and text
 * meshes from top-left pixel coordinates on a 1280x720 screen, shows queued toasts, and keeps a
 * stack of scenes that are loaded additively and later restored. The toast and scene methods start
 * their coroutines on Mono, so Mono must be assigned before they are called. Layer goes up by 10
 * for each pushed scene and becomes the sortingOrder of new sprites and text. SceneChangeLock
 * makes ChangeScene and ReturnScene run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class Game : MonoBehaviour
{
	
	/// <summary>
	/// Decides how ChangeScene treats the current scene: Single clears the history and resets
	/// Layer, Additive pushes the current root and deactivates it, Overlay pushes it but only
	/// disables its key input and skips the fade, and Replace unloads it without pushing.
	/// </summary>
	public enum SceneMode
	{
		Single,
		Additive,
		Overlay,
		Replace
	}

	/// <summary>
	/// Placement of text inside the rect given to NewText; None anchors the text's upper-left
	/// corner at (x, y) and ignores the rect.
	/// </summary>
	public enum TextAlign
	{
		Center,
		Left,
		Right,
		None
	}

	/// <summary>
	/// The base implementation reports finished with zero progress; subclasses override both
	/// members.
	/// </summary>
	public abstract class AsyncWait
	{
		public virtual bool isDone
		{
			get
			{
				return true;
			}
		}

		public virtual int Progress
		{
			get
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// Sorting order given to the toast's background and label, so they draw above scene objects
	/// whose order comes from Layer.
	/// </summary>
	public const int LayerUI = 100;

	public const int LayerBG = -1;

	/// <summary>
	/// Used both as the pixels-per-unit of created sprites and as their localScale, so one texture
	/// pixel covers one world unit and positions can be written in screen pixels.
	/// </summary>
	public const float UNITY_SCALE = 100f;

	public static MonoBehaviour Mono;

	/// <summary>
	/// Root objects of scenes that were covered by Additive or Overlay loads; ReturnScene pops and
	/// reactivates them, and a Single load clears the stack.
	/// </summary>
	private static Stack<GameObject> sceneHistory = new Stack<GameObject>();

	/// <summary>
	/// Messages that arrive while a toast is on screen; each one is shown half a second after the
	/// previous toast is destroyed.
	/// </summary>
	private static Queue<string> ToastQueue = new Queue<string>();

	/// <summary>
	/// Base sorting order for newly created sprites and text: +10 on each Additive or Overlay load,
	/// -10 on each return, 0 after a Single load.
	/// </summary>
	public static int Layer = 0;

	public static ViewController ActiveViewController;

	/// <summary>
	/// Entries are added with a size of width*height*4 (ARGB32 bytes); textures taller than 256
	/// pixels go here and shorter ones go into longCache.
	/// </summary>
	public static LRUCache<string, Texture2D> cache = new LRUCache<string, Texture2D>(939524096);

	public static LRUCache<string, Texture2D> longCache = new LRUCache<string, Texture2D>(134217728);

	public static UnityEngine.Object TextPrefab;

	public static UnityEngine.Object SmallTextPrefab;

	public static UnityEngine.Object SpritePrefab;

	public static UnityEngine.Object ButtonPrefab;

	/// <summary>
	/// Set while a scene change or return is in progress; ChangeSceneNext and the final delay in
	/// ReturnScene clear it.
	/// </summary>
	public static bool SceneChangeLock = false;

	/// <summary>
	/// Each bundle is opened from streaming assets on first use and kept here under its folder
	/// name, so later requests reuse it.
	/// </summary>
	public static Dictionary<string, AssetBundle> bundleList = new Dictionary<string, AssetBundle>();

	private static string lastChar = string.Empty;

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Runs next at once, on the coroutine's first step, without waiting a frame; unlike
	/// CloseWaitDialog it does not check next for null.
	/// </summary>
	public static IEnumerator ShowWaitDialog(Action next)
	{
		next();
		yield break;
	}

	public static IEnumerator CloseWaitDialog(Action next)
	{
		if (next != null)
		{
			next();
		}
		yield break;
	}

	public static IEnumerator Delay(float wait, Action action)
	{
		yield return new WaitForSeconds(wait);
		action();
	}

	/// <summary>
	/// Runs action immediately and then every wait seconds for as long as the coroutine keeps
	/// running.
	/// </summary>
	public static IEnumerator Interval(float wait, Action action)
	{
		action();
		while (true)
		{
			yield return new WaitForSeconds(wait);
			action();
		}
	}

	/// <summary>
	/// Runs action time+1 times in all: with time=3 it fires at 0, interval, 2*interval and
	/// 3*interval seconds; with zero or a negative count it runs once.
	/// </summary>
	public static IEnumerator Repeat(float interval, int time, Action action)
	{
		action();
		for (int i = 0; i < time; i++)
		{
			yield return new WaitForSeconds(interval);
			action();
		}
	}

	public static IEnumerator NextFrame(Action action)
	{
		yield return null;
		action();
	}

	public static IEnumerator WaitWhile(Func<bool> predicate, Action action)
	{
		yield return new WaitWhile(predicate);
		action();
	}

	/// <summary>
	/// Runs action after all cameras have rendered the current frame.
	/// </summary>
	public static IEnumerator EndFrame(Action action)
	{
		yield return new WaitForEndOfFrame();
		action();
	}

	/// <summary>
	/// Moves target to z=-10000 and turns on the screenshot camera for one frame, copies the render
	/// texture from Resources into a JPEG at quality 90, optionally saves it as name.jpg in the
	/// data directory and passes it to callback as base64, then restores the target's position and
	/// turns the camera off.
	/// </summary>
	public static IEnumerator TakeScreenshot(GameObject target, string name = null, Action<string> callback = null)
	{
		Vector3 pos = target.transform.position;
		target.transform.position = new Vector3(pos.x, pos.y, -10000f);
		StaticViewController svc = GameObject.Find("StaticViewController").GetComponent<StaticViewController>();
		GameObject cam = svc.ScreenShotCamera;
		cam.gameObject.SetActive(true);
		yield return new WaitForEndOfFrame();
		RenderTexture render = Resources.Load("Prefab/ScreenShotTexture") as RenderTexture;
		Texture2D texture = new Texture2D(render.width, render.height);
		// ReadPixels copies from RenderTexture.active, so this assignment is what makes the copy
		// come from the screenshot texture rather than the screen.
		RenderTexture.active = render;
		texture.ReadPixels(new Rect(0f, 0f, render.width, render.height), 0, 0);
		texture.Apply();
		byte[] bytes = texture.EncodeToJPG(90);
		if (name != null)
		{
			File.WriteAllBytes(GameInitialize.getDataDirectory() + "/" + name + ".jpg", bytes);
		}
		if (callback != null)
		{
			callback(Convert.ToBase64String(bytes));
		}
		UnityEngine.Object.Destroy(texture);
		render = null;
		target.transform.position = pos;
		cam.gameObject.SetActive(false);
	}

	public static byte[] ReadAllBytes(string path)
	{
		return File.ReadAllBytes(path);
	}

	/// <summary>
	/// A name without a slash gets the "ui/" prefix, and that prefixed name is the cache key. For
	/// "title" in ZH the order is StreamingAssets/ZH/ui/title.png, ZH/ui/title.jpg, ui/title.png,
	/// ui/title.jpg, and other languages start at the shared pair. If no file exists, a 1x1
	/// transparent texture is returned and cached under that name.
	/// </summary>
	public static Texture2D LoadStreamImage(string image, bool addCache = true)
	{
		if (!image.Contains("/"))
		{
			image = "ui/" + image;
		}
		Texture2D texture2D;
		string path = string.Empty;
		if (GameInitialize.Lang == GameInitialize.Language.ZH)
		{
			string pngPath = Application.streamingAssetsPath + "/ZH/" + image + ".png";
			string jpgPath = Application.streamingAssetsPath + "/ZH/" + image + ".jpg";
			if (File.Exists(pngPath))
			{
				path = pngPath;
			}
			else if (File.Exists(jpgPath))
			{
				path = jpgPath;
			}
			else
			{
				pngPath = Application.streamingAssetsPath + "/" + image + ".png";
				jpgPath = Application.streamingAssetsPath + "/" + image + ".jpg";
				if (File.Exists(pngPath))
				{
					path = pngPath;
				}
				else if (File.Exists(jpgPath))
				{
					path = jpgPath;
				}
			}
		}
		else
		{
			string pngPath = Application.streamingAssetsPath + "/" + image + ".png";
			string jpgPath = Application.streamingAssetsPath + "/" + image + ".jpg";
			if (File.Exists(pngPath))
			{
				path = pngPath;
			}
			else if (File.Exists(jpgPath))
			{
				path = jpgPath;
			}
		}
		// The large-texture cache is checked first and longCache second; a hit skips the file
		// read.
		if (image != null && cache.get(image) != null)
		{
			texture2D = cache.get(image);
		}
		else if (image != null && longCache.get(image) != null)
		{
			texture2D = longCache.get(image);
		}
		else if (File.Exists(path))
		{
			// The 2x2 size is a placeholder: LoadImage resizes the texture to the decoded image,
			// and its true argument drops the CPU-side copy after upload.
			texture2D = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			byte[] data = ReadAllBytes(path);
			texture2D.filterMode = FilterMode.Bilinear;
			texture2D.wrapMode = TextureWrapMode.Clamp;
			texture2D.LoadImage(data, true);
		}
		else
		{
			texture2D = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			texture2D.SetPixel(0, 0, Color.clear);
			texture2D.Apply();
		}
		// The add is skipped when either cache already holds the key. For example, 512x128 goes to
		// longCache at cost 262144, and 300x300 goes to cache at cost 360000.
		if (texture2D != null && image != null && addCache && longCache.get(image) == null && cache.get(image) == null)
		{
			if (texture2D.height <= 256)
			{
				longCache.add(image, texture2D, texture2D.width * texture2D.height * 4);
			}
			else
			{
				cache.add(image, texture2D, texture2D.width * texture2D.height * 4);
			}
		}
		return texture2D;
	}

	/// <summary>
	/// "folder/name" loads asset name from bundle folder; a name with no slash loads from bundle
	/// "ui", and with more than one slash only the second segment becomes the asset name. A leading
	/// slash gives an empty bundle name, which is logged and returns null. A missing asset gives a
	/// 1x1 transparent texture.
	/// </summary>
	public static Texture2D LoadBundleImage(string image, bool addCache = true)
	{
		string bundleName = "ui";
		string[] parts = image.Split('/');
		if (parts.Length > 1)
		{
			bundleName = parts[0];
		}
		if (bundleName == null || bundleName == string.Empty)
		{
			Debug.Log("不明なbundle");
			return null;
		}
		AssetBundle assetBundle = null;
		if (bundleList.ContainsKey(bundleName))
		{
			assetBundle = bundleList[bundleName];
		}
		else
		{
			assetBundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + bundleName);
			bundleList.Add(bundleName, assetBundle);
		}
		Texture2D texture2D = assetBundle.LoadAsset<Texture2D>((parts.Length <= 1) ? parts[0] : parts[1]);
		if (texture2D == null)
		{
			texture2D = new Texture2D(1, 1);
			texture2D.SetPixel(0, 0, Color.clear);
			texture2D.Apply();
		}
		return texture2D;
	}

	/// <summary>
	/// Looks the name up in cache, then in longCache, then loads it with Resources.Load. A missing
	/// asset becomes a 1x1 transparent texture, and the same height rule as in LoadStreamImage
	/// picks the cache tier.
	/// </summary>
	public static Texture2D LoadResourceImage(string image, bool addCache = true)
	{
		Texture2D texture2D;
		if (image != null && cache.get(image) != null)
		{
			texture2D = cache.get(image);
		}
		else if (image != null && longCache.get(image) != null)
		{
			texture2D = longCache.get(image);
		}
		else
		{
			texture2D = Resources.Load<Texture2D>(image);
		}
		if (texture2D == null)
		{
			texture2D = new Texture2D(1, 1);
			texture2D.SetPixel(0, 0, Color.clear);
			texture2D.Apply();
		}
		if (texture2D != null && image != null && addCache)
		{
			if (texture2D.height <= 256)
			{
				longCache.add(image, texture2D, texture2D.width * texture2D.height * 4);
			}
			else
			{
				cache.add(image, texture2D, texture2D.width * texture2D.height * 4);
			}
		}
		return texture2D;
	}

	/// <summary>
	/// Both prefabs are loaded on first use. The texture comes from streaming assets or from
	/// Resources, depending on LoadResource. The object is parented under the active scene's root
	/// so it goes with that scene, and its z is -priority.
	/// </summary>
	public static SpriteBase NewSprite(float x, float y, string image, float priority = 0f, bool centerPos = false, bool isButtonPrefab = false, bool addCache = true, bool LoadResource = false)
	{
		if (SpritePrefab == null)
		{
			SpritePrefab = Resources.Load("Prefab/Sprite");
		}
		if (ButtonPrefab == null)
		{
			ButtonPrefab = Resources.Load("Prefab/Button");
		}
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate((!isButtonPrefab) ? SpritePrefab : ButtonPrefab, new Vector3(0f, 0f), Quaternion.identity);
		Texture2D texture = (!LoadResource) ? LoadStreamImage(image, addCache) : LoadResourceImage(image, addCache);
		Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), UNITY_SCALE);
		gameObject.GetComponent<SpriteRenderer>().sprite = sprite;
		gameObject.GetComponent<SpriteRenderer>().sortingOrder = Layer;
		gameObject.transform.localScale = new Vector3(UNITY_SCALE, UNITY_SCALE, 1f);
		// Without centerPos, (x, y) is a top-left pixel position with y pointing down: x=100, y=50
		// with a 200x100 texture gives (100-640+100, -50+360-50) = (-440, 260). The halving is
		// integer division, so an odd width of 201 adds 100.
		gameObject.transform.position = ((!centerPos) ? new Vector3(x - 640f + texture.width / 2, -y + 360f - texture.height / 2, -priority) : new Vector3(x, y, -priority));
		gameObject.transform.parent = FindRootObject(SceneManager.GetActiveScene()).transform;
		gameObject.name = image;
		SpriteBase component = gameObject.GetComponent<SpriteBase>();
		component.InitialPos = new Vector2(x, y);
		component.Size = new Vector2(texture.width, texture.height);
		component.ImageName = image;
		texture = null;
		return component;
	}

	/// <summary>
	/// The collider is set to the renderer's world size divided by the scale, which is the sprite's
	/// size in local units. A label, when given, is centred over the button's world bounds at font
	/// 32 and priority+1, truncated to int, and is parented to the button so it moves with it.
	/// </summary>
	public static Button NewButton(float x, float y, string image, float priority = 0f, string text = null, bool addCache = true)
	{
		GameObject gameObject = NewSprite(x, y, image, priority, false, true, addCache).gameObject;
		Button component = gameObject.GetComponent<Button>();
		component.InitialPos = new Vector2(x, y);
		component.NormalImage = gameObject.GetComponent<SpriteRenderer>().sprite;
		gameObject.name = image;
		component.GetComponent<BoxCollider2D>().size = component.gameObject.GetComponent<Renderer>().bounds.size / component.gameObject.transform.localScale.x;
		if (text != null)
		{
			Bounds bounds = gameObject.GetComponent<Renderer>().bounds;
			GameObject label = NewText(x, y, (int)priority + 1, text, 32, new Rect(x, y, bounds.size.x, bounds.size.y));
			label.transform.parent = component.transform;
			component.Text = label;
		}
		return component;
	}

	/// <summary>
	/// After shifting by half the size, the collider is sized from the bounds measured at scale
	/// w*UNITY_SCALE by h*UNITY_SCALE. The scale is then reset to 1, so the collider keeps that
	/// measured size as its local size.
	/// </summary>
	public static Button NewEmptyButton(float x, float y, float w, float h, float priority = 0f)
	{
		Button button = NewButton(x, y, "empty", priority);
		button.gameObject.transform.Translate(w / 2f, -h / 2f, 0f);
		button.transform.localScale = new Vector3(w * UNITY_SCALE, h * UNITY_SCALE, 1f);
		button.GetComponent<BoxCollider2D>().size = button.gameObject.GetComponent<Renderer>().bounds.size;
		button.transform.localScale = new Vector3(1f, 1f, 1f);
		button.name = "Button" + priority;
		return button;
	}

	/// <summary>
	/// Uses the same threshold that NewText uses to choose between the large and the small text
	/// prefab.
	/// </summary>
	public static int GetMeshSize(int fontsize)
	{
		return (fontsize >= 20 || Screen.width > 1024) ? 64 : 16;
	}

	public static GameObject NewText(float x, float y, int priority, string str, int fontsize)
	{
		return NewText(x, y, priority, str, fontsize, default(Rect), default(Color), TextAlign.None);
	}

	public static GameObject NewText(float x, float y, int priority, string str, int fontsize, Rect inRect, Color color = default(Color), TextAlign align = TextAlign.Center)
	{
		lastChar = str;
		str = str.Replace("@n", "\n");
		if (color == default(Color))
		{
			color = new Color(1f, 1f, 1f, 1f);
		}
		if (TextPrefab == null)
		{
			TextPrefab = Resources.Load(StrList.getTextPrefabName(false));
		}
		if (SmallTextPrefab == null)
		{
			SmallTextPrefab = Resources.Load(StrList.getTextPrefabName(true));
		}
		GameObject gameObject;
		// The small prefab is used only for fonts under 20 on screens no wider than 1024, and its
		// characterSize is multiplied by 4: font 32 gives 0.06, and font 16 on the small prefab
		// gives 0.12.
		if (fontsize >= 20 || Screen.width > 1024)
		{
			gameObject = (GameObject)UnityEngine.Object.Instantiate(TextPrefab, new Vector3(0f, 0f), Quaternion.identity);
		}
		else
		{
			gameObject = (GameObject)UnityEngine.Object.Instantiate(SmallTextPrefab, new Vector3(0f, 0f), Quaternion.identity);
		}
		TextMesh component = gameObject.GetComponent<TextMesh>();
		component.text = str;
		component.anchor = TextAnchor.UpperLeft;
		component.color = color;
		if (fontsize >= 20 || Screen.width > 1024)
		{
			component.characterSize = fontsize * 0.01f * 0.25f * 0.75f;
		}
		else
		{
			component.characterSize = fontsize * 0.01f * 0.25f * 0.75f * 4f;
		}
		component.GetComponent<Renderer>().sortingOrder = Layer;
		// The black copy is a child shifted 0.01 right, 0.01 down and 1 further in z, which makes
		// a drop shadow that follows the label.
		TextMesh textMesh = UnityEngine.Object.Instantiate(component);
		textMesh.transform.parent = component.transform;
		textMesh.color = Color.black;
		textMesh.transform.Translate(0.01f, -0.01f, 1f);
		// The bounds are read before localScale is set to UNITY_SCALE, so the offsets below
		// multiply them by UNITY_SCALE. For example, a text 2 units wide in a 400-wide rect is
		// centred with an x offset of (400-200)/2 = 100. Only the rect's width and height are
		// used, and the three aligned modes always centre vertically.
		Vector3 size = component.GetComponent<Renderer>().bounds.size;
		if (align == TextAlign.Left)
		{
			gameObject.transform.position = new Vector3(x - 640f, -y + 360f - (inRect.height - size.y * UNITY_SCALE) / 2f, -priority);
		}
		if (align == TextAlign.Center)
		{
			gameObject.transform.position = new Vector3(x - 640f + (inRect.width - size.x * UNITY_SCALE) / 2f, -y + 360f - (inRect.height - size.y * UNITY_SCALE) / 2f, -priority);
		}
		if (align == TextAlign.Right)
		{
			gameObject.transform.position = new Vector3(x - 640f + (inRect.width - size.x * UNITY_SCALE), -y + 360f - (inRect.height - size.y * UNITY_SCALE) / 2f, -priority);
		}
		if (align == TextAlign.None)
		{
			gameObject.transform.position = new Vector3(x - 640f, -y + 360f, -priority);
		}
		gameObject.transform.localScale = new Vector3(UNITY_SCALE, UNITY_SCALE, 1f);
		return gameObject;
	}

	/// <summary>
	/// The new object is parented under the active scene's root, like sprites made by NewSprite.
	/// </summary>
	public static GameObject NewGameObject()
	{
		GameObject gameObject = new GameObject();
		gameObject.transform.parent = FindRootObject(SceneManager.GetActiveScene()).transform;
		return gameObject;
	}

	/// <summary>
	/// If a "Toast" object exists, the message is only queued. Otherwise a black bar at 60% alpha
	/// and a white label are built under a DontDestroyOnLoad parent so they survive a Single load.
	/// The bar slides in for 0.3s, stays for 2s, slides out for 0.3s and is destroyed, and the next
	/// queued message follows 0.5s later. By then the destroyed toast is gone, so Find no longer
	/// sees it.
	/// </summary>
	public static void ShowToast(string str)
	{
		Debug.Log("Toast" + ToastQueue.Count);
		GameObject gameObject = GameObject.Find("Toast");
		if (gameObject != null)
		{
			ToastQueue.Enqueue(str);
			return;
		}
		GameObject toast = new GameObject();
		toast.name = "Toast";
		SpriteBase spriteBase = NewSprite(0f, -72f, "black", 0f);
		spriteBase.GetComponent<Renderer>().sortingOrder = LayerUI;
		spriteBase.Scale(new Vector3(80f, 4.5f, 1f));
		GameExtention.SetAlpha(spriteBase.gameObject, 0.6f);
		spriteBase.gameObject.transform.parent = toast.transform;
		UnityEngine.Object.DontDestroyOnLoad(toast);
		GameObject label = NewText(0f, -72f, 1, str, 32, new Rect(0f, 0f, 1280f, 72f), Color.white);
		label.gameObject.transform.parent = toast.transform;
		label.GetComponent<Renderer>().sortingOrder = LayerUI;
		iTween.MoveTo(toast, new Vector3(0f, -72f, 0f), 0.3f);
		Mono.StartCoroutine(Delay(0.3f, delegate
		{
			Mono.StartCoroutine(Delay(2f, delegate
			{
				iTween.MoveTo(toast, new Vector3(0f, 72f, 0f), 0.3f);
				Mono.StartCoroutine(Delay(0.3f, delegate
				{
					UnityEngine.Object.Destroy(toast);
					if (ToastQueue.Count > 0)
					{
						Mono.StartCoroutine(Delay(0.5f, delegate
						{
							ShowToast(ToastQueue.Dequeue());
						}));
					}
				}));
			}));
		}));
	}

	/// <summary>
	/// Each frame goes through LoadStreamImage with caching on and gets a centre pivot at
	/// UNITY_SCALE pixels per unit.
	/// </summary>
	public static Sprite[] NewFrameAnimation(string[] anim)
	{
		Sprite[] sprites = new Sprite[anim.Length];
		for (int i = 0; i < anim.Length; i++)
		{
			Texture2D texture = LoadStreamImage(anim[i]);
			Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), UNITY_SCALE);
			sprites[i] = sprite;
		}
		return sprites;
	}

	/// <summary>
	/// While the lock is held, the call is logged and dropped. Otherwise the lock is taken, the
	/// loading indicator is shown, and unless mode is Overlay the screen fades to black over 0.5s.
	/// The load starts after 0.5s, or 0.01s for Overlay, once unused assets have been unloaded.
	/// </summary>
	public static void ChangeScene(string name, SceneMode mode = SceneMode.Additive)
	{
		if (SceneChangeLock)
		{
			Debug.Log("SceneChangeLock");
		}
		else
		{
			SceneChangeLock = true;
			if (StaticViewController.Loading != null)
			{
				StaticViewController.Loading.gameObject.SetActive(true);
			}
			bool overlay = mode == SceneMode.Overlay;
			if (!overlay)
			{
				GameObject gameObject = GameObject.Find("FadeSprite");
				iTween.FadeTo(gameObject, iTween.Hash("alpha", 1f, "time", 0.5f));
			}
			Debug.Log("SceneHistoryCount=" + sceneHistory.Count);
			Mono.StartCoroutine(Delay((!overlay) ? 0.5f : 0.01f, delegate
			{
				Resources.UnloadUnusedAssets();
				AsyncOperation ope;
				if (mode == SceneMode.Additive)
				{
					GameObject root = FindRootObject(SceneManager.GetActiveScene());
					sceneHistory.Push(root);
					SceneBase scene = root.GetComponent<SceneBase>();
					scene.gameObject.SetActive(false);
					Layer += 10;
					ope = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
				}
				else if (mode == SceneMode.Replace)
				{
					GameObject root = FindRootObject(SceneManager.GetActiveScene());
					SceneBase scene = root.GetComponent<SceneBase>();
					scene.key.Enabled = false;
					SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
					ope = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
				}
				else if (mode == SceneMode.Overlay)
				{
					GameObject root = FindRootObject(SceneManager.GetActiveScene());
					sceneHistory.Push(root);
					SceneBase scene = root.GetComponent<SceneBase>();
					scene.key.Enabled = false;
					Layer += 10;
					ope = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
				}
				else
				{
					sceneHistory.Clear();
					Layer = 0;
					ope = SceneManager.LoadSceneAsync(name, LoadSceneMode.Single);
				}
				Mono.StartCoroutine(ChangeSceneNext(ope, overlay));
			}));
		}
	}

	/// <summary>
	/// Polls each frame until the load finishes, then releases the lock, hides the loading
	/// indicator, calls SceneActivate on the active scene's root, and fades back in unless the load
	/// was an overlay.
	/// </summary>
	private static IEnumerator ChangeSceneNext(AsyncOperation ope, bool overlay)
	{
		while (!ope.isDone)
		{
			yield return null;
		}
		SceneChangeLock = false;
		if (StaticViewController.Loading != null)
		{
			StaticViewController.Loading.gameObject.SetActive(false);
		}
		GameObject sceneObj = FindRootObject(SceneManager.GetActiveScene());
		SceneBase scene = sceneObj.GetComponent<SceneBase>();
		scene.SceneActivate();
		if (!overlay)
		{
			GameObject fadesprite = GameObject.Find("FadeSprite");
			iTween.FadeTo(fadesprite, iTween.Hash("alpha", 0f, "time", 0.5f));
		}
	}

	/// <summary>
	/// Calls made while the lock is held are ignored. When more than one scene is loaded, it lowers
	/// Layer, pops the covered root, re-enables it and its key input, unloads the active scene,
	/// then makes the popped root's scene active. With a single scene only the lock is taken and
	/// released, after 1.0s in total, or 0.02s when immediate.
	/// </summary>
	public static void ReturnScene(string name = null, bool immediate = false)
	{
		if (!SceneChangeLock)
		{
			SceneChangeLock = true;
			if (!immediate)
			{
				GameObject fade = GameObject.Find("FadeSprite");
				iTween.FadeTo(fade, iTween.Hash("alpha", 1f, "time", 0.5f));
				iTween.FadeTo(fade, iTween.Hash("alpha", 0f, "delay", 0.5f, "time", 0.5f));
			}
			Mono.StartCoroutine(Delay((!immediate) ? 0.5f : 0.01f, delegate
			{
				if (SceneManager.sceneCount > 1)
				{
					Layer -= 10;
					GameObject previous = sceneHistory.Pop();
					Debug.Log("Pop" + previous.name);
					previous.SetActive(true);
					SceneBase scene = previous.GetComponent<SceneBase>();
					scene.key.Enabled = true;
					Scene activeScene = SceneManager.GetActiveScene();
					AsyncOperation op = SceneManager.UnloadSceneAsync(activeScene);
					// Unity's WaitWhile resumes once the predicate turns false, so the callback
					// runs once the unload has finished.
					Mono.StartCoroutine(WaitWhile(() => !op.isDone, delegate
					{
						SceneManager.SetActiveScene(FindBelongScene(previous));
						scene.SceneActivate();
					}));
				}
				Mono.StartCoroutine(Delay((!immediate) ? 0.5f : 0.01f, delegate
				{
					SceneChangeLock = false;
				}));
			}));
		}
	}

	/// <summary>
	/// Climbs to the topmost ancestor and searches every loaded scene's root objects for it; if
	/// none matches, it returns the active scene.
	/// </summary>
	public static Scene FindBelongScene(GameObject obj)
	{
		GameObject gameObject = obj;
		while (gameObject.transform.parent != null)
		{
			gameObject = gameObject.transform.parent.gameObject;
		}
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			Scene sceneAt = SceneManager.GetSceneAt(i);
			GameObject[] rootGameObjects = sceneAt.GetRootGameObjects();
			foreach (GameObject candidate in rootGameObjects)
			{
				if (candidate == gameObject)
				{
					return sceneAt;
				}
			}
		}
		return SceneManager.GetActiveScene();
	}

	/// <summary>
	/// Returns the root object whose name equals the scene's name, or logs and returns null.
	/// NewSprite, NewGameObject and the scene methods use the result directly, so each scene is
	/// expected to contain such a root.
	/// </summary>
	public static GameObject FindRootObject(Scene scene)
	{
		string name = scene.name;
		GameObject[] rootGameObjects = scene.GetRootGameObjects();
		if (rootGameObjects != null)
		{
			foreach (GameObject gameObject in rootGameObjects)
			{
				if (gameObject.name == name)
				{
					return gameObject;
				}
			}
		}
		Debug.Log("FindRootObject失敗");
		return null;
	}

	public static GameObject FindRootObject(string sceneName)
	{
		return FindRootObject(SceneManager.GetSceneByName(sceneName));
	}

	/// <summary>
	/// Returns the most recently pushed root, which is the scene that is covered, not the active
	/// one; returns null when the history is empty.
	/// </summary>
	public static GameObject GetCurrentSceneObject()
	{
		if (sceneHistory.Count > 0)
		{
			return sceneHistory.Peek();
		}
		return null;
	}

	/// <summary>
	/// Finds the StaticViewController object by name and forwards the id to it.
	/// </summary>
	public static void UnlockTrophy(int id)
	{
		GameObject gameObject = GameObject.Find("StaticViewController");
		StaticViewController component = gameObject.GetComponent<StaticViewController>();
		component.UnlockTrophy(id);
	}

	public static void ClearCache()
	{
		cache.RemoveAll();
		longCache.RemoveAll();
	}

	public static void Vibrate()
	{
	}

	private static IEnumerator PS4Light()
	{
		yield return null;
	}

	/// <summary>
	/// Removes one leading character if it is 、, | or 。; the pattern is anchored to the start, so
	/// "。abc" becomes "abc" and "a。" is unchanged.
	/// </summary>
	public static string Kinsoku(string str)
	{
		string pat = "^[、|。]";
		string rep = string.Empty;
		string text = Regex.Replace(str, pat, rep);
		return text;
	}
}
