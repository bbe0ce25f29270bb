/*
 * Sets up view objects that persist across scenes: an inactive screenshot camera when none is
 * assigned, a HideBox of four black buttons one screen width or height beyond each edge of the
 * 1280×720 view, and on request a hidden loading sprite. FixedUpdate keeps the camera sized so the
 * whole 16:9 area fits.
 */
using System;
using UnityEngine;

public class StaticViewController : MonoBehaviour
{
	public const string kEmptySlotIconFileName = "SaveIconEmpty.png";

	public const string kSlotIconFileName = "SaveIcon.png";

	public GameObject ScreenShotCamera;

	public GameObject MainCamera;

	public static SpriteBase Loading;

	private void Awake()
	{
		if (ScreenShotCamera == null)
		{
			UnityEngine.Object original = Resources.Load("Prefab/ScreenShotCamera");
			ScreenShotCamera = (GameObject)UnityEngine.Object.Instantiate(original);
			ScreenShotCamera.name = "ScreenShotCamera";
			UnityEngine.Object.DontDestroyOnLoad(ScreenShotCamera);
			ScreenShotCamera.gameObject.SetActive(value: false);
		}
		GameObject hideBox = new GameObject();
		hideBox.transform.parent = null;
		hideBox.name = "HideBox";
		UnityEngine.Object.DontDestroyOnLoad(hideBox);
		Vector2[] offsets = new Vector2[4]
		{
			new Vector2(-1280f, 0f),
			new Vector2(1280f, 0f),
			new Vector2(0f, -720f),
			new Vector2(0f, 720f)
		};
		for (int i = 0; i < 4; i++)
		{
			Button button = Game.NewButton(offsets[i].x, offsets[i].y, "black", 0f, null, true);
			button.Scale(new Vector3(80f, 45f));
			button.GetComponent<SpriteRenderer>().sortingOrder = Game.LayerUI;
			button.transform.parent = hideBox.transform;
		}
	}

	public static void SetLoading()
	{
		if (Loading == null)
		{
			// Created on the first call only; later calls change nothing.
			Loading = Game.NewSprite(1140f, 592f, "loading", 0f, false, false, true, false);
			Loading.GetComponent<SpriteRenderer>().sortingOrder = Game.LayerUI;
			GameExtention.SetZ(Loading.gameObject, -1001f);
			Loading.transform.parent = null;
			Loading.gameObject.SetActive(value: false);
			UnityEngine.Object.DontDestroyOnLoad(Loading.gameObject);
		}
	}

	private void FixedUpdate()
	{
		float targetAspect = 16f / 9f;
		float screenAspect = 1f * Screen.width / Screen.height;
		float size = 360f;
		// Wider screens keep size 360, a height of 720; narrower ones grow it, so a 4:3 screen
		// gets 480 and shows the full 1280 width.
		if (screenAspect < targetAspect)
		{
			size = 360f * (targetAspect / screenAspect);
		}
		Camera.main.orthographicSize = size;
	}

	public void UnlockTrophy(int id)
	{
	}
}
