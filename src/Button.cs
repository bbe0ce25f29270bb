/*
 * Holds a button's normal and pressed sprites, loaded from streamed images, and puts the normal
 * sprite back on the SpriteRenderer when the mouse button or cancel key is released or the pointer
 * leaves. SetPressedImage records whatever sprite the renderer currently shows as the normal one,
 * so it should run while the normal look is on screen, as Dialog does right after creating a
 * button.
 */
using System;
using UnityEngine;

public class Button : SpriteBase
{
	public Sprite PressedImage;
	public Sprite NormalImage;
	public string PressedImageName;
	public string NormalImageName;
	public AudioSource ButtonSound;

	public GameObject ActionTarget;
	public string ActionMethod;

	public Action OnPressed;
	public Action OnReleased;
	public Action OnClicked;

    //ボタンの切り替え
    public GameObject Right;
	public GameObject Left;
	public GameObject Up;
	public GameObject Down;
    //％ボタンの切り替え先を呼び出す
    public Action RightTask;
	public Action LeftTask;
	public Action UpTask;
	public Action DownTask;
	public Action CenterkeyTask;

	public GameObject Text;

	public bool Enabled = true;
	public bool Breakable = true;

	void Start (){
	}

	void Update (){
		// Both checks are global, so a release anywhere reverts this button, not only a release
		// over it.
		if (Input.GetMouseButtonUp (0) || KeyInput.Cancel (KeyInput.KeyPhase.Release)) {
			if (PressedImage != null)
				GetComponent<SpriteRenderer> ().sprite = NormalImage;
		}
	}

	public void SetPressedImage (string str){
		// The name check skips reloading the same image; an empty string keeps the current pressed
		// sprite, while null clears it below.
		if (str != string.Empty && str != null && str != PressedImageName) {
			Texture2D img = Game.LoadStreamImage (str, true);
			// Pivot (0.5, 0.5) centres the sprite, and Game.UNITY_SCALE gives its pixels per unit.
			Sprite sprite = Sprite.Create(img, new Rect (0, 0, img.width, img.height), new Vector2 (0.5f, 0.5f), Game.UNITY_SCALE);
			PressedImage = sprite;
			PressedImageName = str;
		} 
		if (str == null)
			PressedImage = null;
		NormalImage = GetComponent<SpriteRenderer> ().sprite;
	}

	public void SetNormalImage (string str){
		if (str != string.Empty && str != null && str != NormalImageName) {
			Texture2D img = Game.LoadStreamImage (str, true);
			Sprite sprite = Sprite.Create(img, new Rect (0, 0, img.width, img.height), new Vector2 (0.5f, 0.5f), Game.UNITY_SCALE);
			NormalImage = sprite;
			NormalImageName = str;
		} 
		// Applied even when nothing loaded, so an empty or repeated name just reapplies the stored
		// normal sprite.
		GetComponent<SpriteRenderer> ().sprite = NormalImage;
	}

	void OnMouseExit () {
		if (PressedImage != null) {
			GetComponent<SpriteRenderer> ().sprite = NormalImage;
		}
	}
}
