/*
 * Builds a modal dialog from a dimming black backdrop and a scaled box that holds the buttons and
 * the centred message text, all parented under one Dialog object. Clicking either button removes
 * the dialog first and then runs OnYes or OnNo, and Remove also fires OnRemove. Keyboard
 * navigation comes from a KeyInput added to the box. Its first target and its cancel handler are
 * set only after a 0.2 second delay, which is when the entrance tweens finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Dialog : SpriteBase
{
	public static Dialog NewDialog (string message, string yesTextureOn = "b02e_on", string yesTextureOff = "b02e_off", string noTextureOn = "b03_on", string noTextureOff = "b03_off"){
		SoundController.PlaySystemSE (14);
		Dialog dia = Game.NewGameObject ().AddComponent<Dialog> ();
		dia.name = "Dialog";
		// The black button is scaled 80 by 45 and set to 0.2 alpha so it dims the scene behind the
		// box.
		dia.Black = Game.NewButton (0, 0, "black", 90).gameObject;
		dia.Black.GetComponent<Button> ().Scale (new Vector3 (80, 45));
		dia.Black.SetAlpha (0.2f);
		dia.Black.transform.parent = dia.transform;
		SpriteBase box = Game.NewSprite (280, 180, "dialog", 95);
		box.Scale (new Vector3 (1.5f, 1.5f));
		box.transform.parent = dia.transform;
		box.name = "box";
		//"OK"だけなら中央かつyesボタンを消す
		bool centerize = false;
		// Only a null yesTextureOff selects the single, centred button layout.
		if (yesTextureOff == null && yesTextureOff == null)
			centerize = true;
		// The centred layout puts the remaining no button at x 532; otherwise it sits at 372, with
		// yes at 692.
		float noButtonPX = (centerize ? 532f : 372f);
		Button yesButton = null, noButton = null;
		if (!centerize) {
			yesButton = Game.NewButton (692f, 420f, yesTextureOff, 100);
			yesButton.Scale (new Vector3 (1.2f, 1.2f));
			yesButton.SetPressedImage (yesTextureOn);
			dia.YesButton = yesButton;
			yesButton.transform.parent = box.transform;
			yesButton.OnClicked = () => {
				dia.Remove ();
				if (dia.OnYes != null)
					dia.OnYes ();
			};
		}
		noButton = Game.NewButton (noButtonPX, 420, noTextureOff, 100);
		noButton.Scale (new Vector3 (1.2f, 1.2f));
		noButton.SetPressedImage (noTextureOn);
		dia.NoButton = noButton;
		noButton.transform.parent = box.transform;
		noButton.OnClicked = () => {
			dia.Remove ();
			if (dia.OnNo != null)
				dia.OnNo ();
		};

		GameObject text = Game.NewText (280, 180, 120, message, 36, new Rect (280, 180, 720, 300), Color.white, Game.TextAlign.Center);
		text.transform.parent = box.transform;
		dia.Key = box.gameObject.AddComponent<KeyInput> ();
		if (centerize)
			KeyInput.SetAutoOrder (new Button[]{ dia.NoButton });
		else
			KeyInput.SetAutoOrder (new Button[]{dia.YesButton, dia.NoButton});

		//移動演出
		box.transform.Translate (new Vector3 (0, -60, 0));

		// Each tween waits 0.1 s and then runs for 0.1 s: the backdrop fades in from zero, and the
		// box, shifted down 60 just above, rises to y 60 while fading in.
		iTween.FadeFrom (dia.Black.gameObject, iTween.Hash ("alpha", 0.4f, "amount", 0f, "time", 0.1f, "delay", 0.1f));
		iTween.MoveTo (box.gameObject, iTween.Hash ("y", 60f, "time", 0.1f, "delay", 0.1f));
		iTween.FadeFrom (box.gameObject, iTween.Hash ("alpha", 1f, "amount", 0f, "time", 0.1f, "delay", 0.1f));

		dia.StartCoroutine (Game.Delay (0.2f, () => {
			dia.Key.FirstTarget = dia.NoButton.gameObject;
			// Cancel behaves like clicking no, so it also removes the dialog and calls OnNo.
			dia.Key.OnCancelKey = () => dia.NoButton.OnClicked ();
		}));
		//レイヤー設定　SortingLayer
		dia.Black.GetComponent<Renderer> ().sortingOrder = 101;
		box.GetComponent<Renderer> ().sortingOrder = 102;
		if (!centerize)
			yesButton.GetComponent<Renderer> ().sortingOrder = 103;
		noButton.GetComponent<Renderer> ().sortingOrder = 103;
		text.GetComponent<Renderer> ().sortingOrder = 103;
		dia.Key.SetLayer ("UI", 103);
		return dia;
	}

	private string message { get; set; }
	public GameObject Black;
	public Button YesButton;
	public Button NoButton;
	public KeyInput Key;

	SpriteBase bg;
	Sprite toast;
	string yesTextureOn;
	string yesTextureOff;
	string noTextureOn;
	string noTextureOff;

	public Action OnYes;
	public Action OnNo;
	public Action OnRemove; //画面から消えたときに呼ばれる
	Action OnSceneRemove;

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the callbacks below still run while this
	/// object exists.
	/// </summary>
	void Remove (){
		if (Key != null)
			Destroy (Key);
		Destroy (this.gameObject);
		if (OnRemove != null)
			OnRemove ();
		if (OnSceneRemove != null)
			OnSceneRemove ();
	}

	void Start (){
	}

	void Update (){
	}
}
