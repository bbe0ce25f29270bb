/*
 * Turns keyboard, gamepad, touch and mouse input into UI actions, polling all of it in Update each
 * frame. Per-key helpers merge arrow keys, joystick buttons, named input buttons and analog axes
 * into one pressed, held or released query, and Axis keeps state for each axis so that a stick
 * behaves like a key. Arrow input either moves a focus target along the Up/Down/Left/Right links
 * of Button components, shown by four corner sprites placed by SetCursor, or goes to callbacks,
 * and a Submit release fires the focused button. Touch drags become flicks and scrolls, mouse
 * clicks are raycast to the frontmost Button, and SetAutoOrder builds the neighbor links from
 * button positions.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class KeyInput : MonoBehaviour {


	/// <summary>
	/// Per-instance switch; when false, Update only advances its timers and returns before reading
	/// input.
	/// </summary>
	public bool Enabled = true;

	/// <summary>
	/// Static, so setting it blocks input handling on every KeyInput instance at once.
	/// </summary>
	public static bool AllLock = false;


	/// <summary>
	/// Parent of the four corner sprites; Remove destroys it, which takes the corners with it.
	/// </summary>
	private GameObject Cursor;


	/// <summary>
	/// Corner sprite created in Awake; SetCursor, SetLayer and ClearCursor all assume Awake has
	/// run.
	/// </summary>
	private SpriteBase TL;

	private SpriteBase BL;

	private SpriteBase TR;

	private SpriteBase BR;


	/// <summary>
	/// Object that arrow keys move from and Submit fires; null means no cursor focus.
	/// </summary>
	public GameObject target;

	/// <summary>
	/// Focus restored on the next arrow press when target is null; ClearCursor stores the last
	/// target here.
	/// </summary>
	public GameObject FirstTarget;

	private bool repeatFlag = false;

	/// <summary>
	/// Seconds an arrow has been held without a break; Repeat allows auto-repeat only after 0.8.
	/// </summary>
	private float repeatCount = 0;

	/// <summary>
	/// Seconds since the last auto-repeat; Repeat clears it each time it returns true.
	/// </summary>
	private float repeatInterval = 0;

	/// <summary>
	/// Set after one flick so that a single touch yields at most one flick; cleared only when no
	/// finger is down.
	/// </summary>
	private bool flickInterval = false;

	private bool isClick;


	/// <summary>
	/// キー入力の共通ウェイト
	/// </summary>
	private float inputWait = 0;

	/// <summary>
	/// キー入力の共通ウェイト
	/// </summary>
	private const float INPUT_WAIT = 0;


	/// <summary>
	/// Screen position at mouse-down; a release within 25 pixels of it counts as a click.
	/// </summary>
	private Vector2 lastClick;

	private Vector2 lastMousePosition;

	/// <summary>
	/// Anchor for flick distance; reset on touch start and again after each flick.
	/// </summary>
	Touch firstTouch;

	private bool lastVerticalFlag;

	private bool lastHorizontalFlag;


	public Action<Direction> OnArrowKey;

	/// <summary>
	/// The int is always 1 when invoked from this class.
	/// </summary>
	public Action<Direction,int> OnFlick;

	public Action OnSubmitKey;

	public Action OnCancelKey;

	public Action OnMenuKey;

	public Action OnOptionKey;

	public Action OnL1Key;

	public Action OnR1Key;


	/// <summary>
	/// Shortcut buttons are driven by Cancel, Menu, Option, L1 and R1 in this order, swapping their
	/// sprites and firing their callbacks as if tapped.
	/// </summary>
	public Button ShortcutCancel;

	public Button ShortcutMenu;

	public Button ShortcutOption;

	public Button ShortcutL1;

	public Button ShortcutR1;


	public bool CursorInput = true;

	public bool ButtonInput = true;

	public bool FlickInput = true;

	public bool ClickInput = true;

	public bool ScrollInput = true;


	public Action<Vector2,Vector2> OnScroll;


	public enum Direction
	{
		Neutral,
		Up,
		Down,
		Left,
		Right
	};

	/// <summary>
	/// The key helpers treat Empty like Default, answering whether the key is held.
	/// </summary>
	public enum KeyPhase
	{
		Default,
		Press,
		Release,
		Empty
	};


	/// <summary>
	/// Delay before drags turn into OnScroll; set to 0.05 seconds at touch start or mouse-down.
	/// </summary>
	float scrollWait = 0;


	/// <summary>
	/// Per axis name, whether the stick is currently counted as pushed; shared by both directions
	/// of that axis.
	/// </summary>
	private Dictionary<string,bool> AxisFlag = new Dictionary<string, bool>();


	/// <summary>
	/// Builds the cursor from one sprite four times, rotated by 0, 90, 270 and 180 degrees so each
	/// copy faces a different corner.
	/// </summary>
	private void Awake()
	{
		Cursor = new GameObject();
		Cursor.name = "KeyCursor";
		Cursor.transform.parent = this.gameObject.transform;
		Cursor.SetZ(-1000);
		TL = Game.NewSprite(1000,1000,"keycursor_1",1000,false,false,true,false);
		TL.transform.parent = Cursor.transform;
		BL = Game.NewSprite(1000,1200,"keycursor_1",1000,false,false,true,false);
		BL.transform.Rotate(0,0,90);
		BL.transform.parent = Cursor.transform;
		TR = Game.NewSprite(1200,1000,"keycursor_1",1000,false,false,true,false);
		TR.transform.Rotate(0,0,270);
		TR.transform.parent = Cursor.transform;
		BR = Game.NewSprite(1200,1200,"keycursor_1",1000,false,false,true,false);
		BR.transform.Rotate(0,0,180);
		BR.transform.parent = Cursor.transform;
	}


	/// <summary>
	/// Press maps to GetKeyDown, Release to GetKeyUp and any other phase to GetKey; Right, Down, Up
	/// and the button helpers below follow the same pattern.
	/// </summary>
	bool Left(KeyPhase phase = KeyPhase.Default)
	{
		switch(phase){
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.LeftArrow)||Axis("Horizontal",-0.5,phase)||Input.GetKeyDown(KeyCode.Joystick1Button11);
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.LeftArrow)||Axis("Horizontal",-0.5,phase)||Input.GetKeyUp(KeyCode.Joystick1Button11);
		}
		return Input.GetKey(KeyCode.LeftArrow)||Axis("Horizontal",-0.5,phase)||Input.GetKey(KeyCode.Joystick1Button11);
	}
	bool Right(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.RightArrow)||Axis("Horizontal",0.5,phase)||Input.GetKeyDown(KeyCode.Joystick1Button9);
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.RightArrow)||Axis("Horizontal",0.5,phase)||Input.GetKeyUp(KeyCode.Joystick1Button9);
		}
		return Input.GetKey(KeyCode.RightArrow)||Axis("Horizontal",0.5,phase)||Input.GetKey(KeyCode.Joystick1Button9);
	}
	bool Down(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.DownArrow)||Axis("Vertical",-0.5,phase)||Input.GetKeyDown(KeyCode.Joystick1Button10);
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.DownArrow)||Axis("Vertical",-0.5,phase)||Input.GetKeyUp(KeyCode.Joystick1Button10);
		}
		return Input.GetKey(KeyCode.DownArrow)||Axis("Vertical",-0.5,phase)||Input.GetKey(KeyCode.Joystick1Button10);
	}
	bool Up(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.UpArrow)||Axis("Vertical",0.5,phase)||Input.GetKeyDown(KeyCode.Joystick1Button8);
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.UpArrow)||Axis("Vertical",0.5,phase)||Input.GetKeyUp(KeyCode.Joystick1Button8);
		}
		return Input.GetKey(KeyCode.UpArrow)||Axis("Vertical",0.5,phase)||Input.GetKey(KeyCode.Joystick1Button8);
	}
	/// <summary>
	/// Makes an analog axis act like a key with hysteresis: pushing past the threshold presses it,
	/// and going back within 0.2 of center releases it. For example, with Horizontal at -0.7 and
	/// threshold -0.5, a Press query returns true while the flag is false, and the flag is then set
	/// through Game.EndFrame, so later Default queries report it as held. Default only returns true
	/// once a Press query has set the flag, and Release does not check direction, so Left and Right
	/// both report the same release.
	/// </summary>
	bool Axis(string axis, double threshold, KeyPhase phase = KeyPhase.Default)
	{
		int sign = Math.Sign(threshold);
		float val = Input.GetAxis(axis);
		if (!AxisFlag.ContainsKey(axis)) {
			AxisFlag[axis] = false;
		}
		bool result = false;

		if (Math.Abs(val) > Math.Abs(threshold) && Math.Sign(val) == sign && phase == KeyPhase.Default && AxisFlag[axis]) {
			result = true;
		} else if (Math.Abs(val) > Math.Abs(threshold) && Math.Sign(val) == sign && phase == KeyPhase.Press && !AxisFlag[axis]) {
			result = true;
			// Setting the flag through Game.EndFrame rather than at once lets several Press
			// queries in one frame all see the press.
			StartCoroutine(Game.EndFrame(()=>{AxisFlag[axis] = true;}));
		} else if (Math.Abs(val) <= 0.2 && phase == KeyPhase.Release && AxisFlag[axis]) {
			result = true;
		}
		// Runs for every phase, so any query of a centered axis clears the flag.
		if (Math.Abs(val) <= 0.2 && AxisFlag[axis]) {
			StartCoroutine(Game.EndFrame(()=>{AxisFlag[axis] = false;}));
		}
		return result;
	}
	bool L1(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.Joystick1Button4)||Input.GetKeyDown(KeyCode.RightAlt)||Input.GetKeyDown(KeyCode.LeftAlt)||Input.GetButtonDown("L1");
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.Joystick1Button4)||Input.GetKeyUp(KeyCode.RightAlt)||Input.GetKeyUp(KeyCode.LeftAlt)||Input.GetButtonUp("L1");
		}
		return Input.GetKey(KeyCode.Joystick1Button4)||Input.GetKey(KeyCode.RightAlt)||Input.GetKey(KeyCode.LeftAlt)||Input.GetButton("L1");
	}
	bool R1(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.Joystick1Button5)||Input.GetKeyDown(KeyCode.RightControl)||Input.GetKeyDown(KeyCode.LeftControl)||Input.GetButtonDown("R1");
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.Joystick1Button5)||Input.GetKeyUp(KeyCode.RightControl)||Input.GetKeyUp(KeyCode.LeftControl)||Input.GetButtonUp("R1");
		}
		return Input.GetKey(KeyCode.Joystick1Button5)||Input.GetKey(KeyCode.RightControl)||Input.GetKey(KeyCode.LeftControl)||Input.GetButton("R1");
	}
	/// <summary>
	/// Static so that other code can poll Submit and Cancel without an instance.
	/// </summary>
	public static bool Submit(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.Joystick1Button0)||Input.GetKeyDown(KeyCode.Return)||Input.GetButtonDown("Submit");
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.Joystick1Button0)||Input.GetKeyUp(KeyCode.Return)||Input.GetButtonUp("Submit");
		}
		return Input.GetKey(KeyCode.Joystick1Button0)||Input.GetKey(KeyCode.Return)||Input.GetButton("Submit");
	}
	public static bool Cancel(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.Joystick1Button1)||Input.GetKeyDown(KeyCode.Escape)||Input.GetButtonDown("Cancel");
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.Joystick1Button1)||Input.GetKeyUp(KeyCode.Escape)||Input.GetButtonUp("Cancel");
		}
		return Input.GetKey(KeyCode.Joystick1Button1)||Input.GetKey(KeyCode.Escape)||Input.GetButton("Cancel");
	}
	bool Menu(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.Joystick1Button3)||Input.GetKeyDown(KeyCode.Space)||Input.GetButtonDown("Menu");
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.Joystick1Button3)||Input.GetKeyUp(KeyCode.Space)||Input.GetButtonUp("Menu");
		}
		return Input.GetKey(KeyCode.Joystick1Button3)||Input.GetKey(KeyCode.Space)||Input.GetButton("Menu");
	}
	bool Option(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase) {
		case KeyPhase.Press:return Input.GetKeyDown(KeyCode.Joystick1Button2)||Input.GetKeyDown(KeyCode.LeftShift)||Input.GetKeyDown(KeyCode.RightShift)||Input.GetButtonDown("Option");
		case KeyPhase.Release:return Input.GetKeyUp(KeyCode.Joystick1Button2)||Input.GetKeyUp(KeyCode.LeftShift)||Input.GetKeyUp(KeyCode.RightShift)||Input.GetButtonUp("Option");
		}
		return Input.GetKey(KeyCode.Joystick1Button2)||Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift)||Input.GetButton("Option");
	}


	/// <summary>
	/// カーソルキー入力を制限
	/// </summary>
	bool Repeat()
	{
		// Holding an arrow gives its first repeat after 0.8 seconds and then one about every 0.06
		// seconds, limited by the frame rate.
		if (repeatInterval > 0.06f && repeatCount > 0.8f) {
			repeatInterval = 0;
			return true;
		} else {
			return false;
		}
	}


	private void Update()
	{

		// Timers advance before the lock checks, so they keep running while input is blocked.
		repeatInterval += Time.deltaTime;
		inputWait -= Time.deltaTime;

		if (Game.SceneChangeLock) {
			return;
		}
		if (!Enabled) {
			return;
		}
		if (AllLock) {
			return;
		}
		// Because INPUT_WAIT is 0 and inputWait is set only from it, this check passes on every
		// frame as written; a positive INPUT_WAIT would block input for that many seconds after
		// each handled action.
		if (inputWait > 0) {
			return;
		}


		// Any held arrow grows the hold time; releasing all arrows resets both repeat timers, so
		// the next hold waits 0.8 seconds again.
		if (Up(KeyPhase.Default) || Down(KeyPhase.Default) || Left(KeyPhase.Default) || Right(KeyPhase.Default)) {
			repeatCount += Time.deltaTime;
		} else {
			repeatInterval = 0;
			repeatCount = 0;
		}


		// Directions are checked in the order Up, Right, Down, Left. Because && short-circuits,
		// Repeat is called only for a held direction, and the first held one uses up the repeat.
		if (target != null && CursorInput) {
			if ((Up(KeyPhase.Default)&&Repeat())||Up(KeyPhase.Press)) {
				if (target.GetComponent<Button>() != null) {
					var button = target.GetComponent<Button>();
					// Moves only when the neighbor also has a Button; otherwise the edge task runs
					// and focus stays where it is.
					if (button.Up != null && button.Up.GetComponent<Button>() != null) {
						target = button.Up;
					} else if(button.UpTask != null) {
						button.UpTask.Invoke();
					}
				}
				SetCursor(target);
				if (OnArrowKey != null) {
					OnArrowKey(Direction.Up);
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				// Returning ends the frame's handling, so buttons, touch, mouse and wheel are not
				// processed on a frame that moved the cursor.
				return;
			} else if ((Right(KeyPhase.Default)&&Repeat())||Right(KeyPhase.Press)) {
				if (target.GetComponent<Button>() != null) {
					var button = target.GetComponent<Button>();
					if (button.Right != null && button.Right.GetComponent<Button>() != null) {
						target = button.Right;
					} else if(button.RightTask != null) {
						button.RightTask.Invoke();
					}
				}
				SetCursor(target);
				if (OnArrowKey != null) {
					OnArrowKey(Direction.Right);
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			} else if ((Down(KeyPhase.Default)&&Repeat())||Down(KeyPhase.Press)) {
				if (target.GetComponent<Button>() != null) {
					var button = target.GetComponent<Button>();
					if (button.Down != null && button.Down.GetComponent<Button>() != null) {
						target = button.Down;
					} else if(button.DownTask != null) {
						button.DownTask.Invoke();
					}
				}
				if (OnArrowKey != null) {
					OnArrowKey(Direction.Down);
				}
				SetCursor(target);
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			} else if ((Left(KeyPhase.Default)&&Repeat())||Left(KeyPhase.Press)) {
				if (target.GetComponent<Button>() != null) {
					var button = target.GetComponent<Button>();
					if (button.Left != null && button.Left.GetComponent<Button>() != null) {
						target = button.Left;
					} else if(button.LeftTask != null) {
						button.LeftTask.Invoke();
					}
				}
				SetCursor(target);
				if (OnArrowKey != null) {
					OnArrowKey(Direction.Left);
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			} else if (Submit(KeyPhase.Release) && target.GetComponent<Button>() != null) {
				var button = target.GetComponent<Button>();
				if (button.OnClicked != null) {
					button.OnClicked();
				}
				if (button.OnPressed != null) {
					button.OnPressed();
				}
				if (button.OnReleased != null) {
					button.OnReleased();
				}
				if (button.ActionTarget != null) {
					button.ActionTarget.SendMessage(button.ActionMethod);
				}
				if (target != null && button.CenterkeyTask != null) {
					button.CenterkeyTask();
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			}
		}
		// With a target, any matching arrow has already returned above, so in practice this runs
		// when target is null. The first arrow then restores FirstTarget and draws the cursor
		// without moving it. There is no break, so several directions can fire in one frame.
		if (CursorInput){
			Func<KeyPhase,bool>[] arrows = new Func<KeyPhase, bool>[]{Up,Down,Left,Right};
			var directions = new Direction[]{Direction.Up,Direction.Down,Direction.Left,Direction.Right};
			for (int i = 0; i < 4; i++) {
				if (arrows[i](KeyPhase.Press)||(arrows[i](KeyPhase.Default)&&Repeat())) {
					if (FirstTarget != null) {
						target = FirstTarget;
					}
					if (target != null) {
						SetCursor(target);
					}
					if (OnArrowKey != null) {
						OnArrowKey(directions[i]);
					}
					repeatFlag = true;
					inputWait = INPUT_WAIT;
				}
			}
		}
		if (ButtonInput) {
			// Only the first released key with a callback fires, because of the break.
			var buttons = new Func<KeyPhase,bool>[]{Submit,Cancel,Menu,Option,L1,R1};
			var tasks = new Action[]{OnSubmitKey,OnCancelKey,OnMenuKey,OnOptionKey,OnL1Key,OnR1Key};
			for (int i = 0; i < buttons.Length; i++) {
				if (buttons[i] != null && tasks[i] != null && buttons[i](KeyPhase.Release)) {
					tasks[i]();
					inputWait = INPUT_WAIT;
					break;
				}
			}


			// Runs separately from the loop above, so one Cancel release can fire both OnCancelKey
			// and ShortcutCancel.
			var shortcuts = new Button[]{ShortcutCancel,ShortcutMenu,ShortcutOption,ShortcutL1,ShortcutR1};
			var shortcutKeys = new Func<KeyPhase,bool>[]{Cancel,Menu,Option,L1,R1};
			for (int i = 0; i < shortcuts.Length; i++) {
				var shortcut = shortcuts[i];
				// A shortcut must have a SpriteRenderer, because its image is swapped below.
				if (shortcut == null || shortcut.GetComponent<SpriteRenderer> () == null) {
					continue;
				}

				if (shortcutKeys[i](KeyPhase.Release)) {
					if (shortcut != null) {
						if (shortcut.NormalImage != null) {
							shortcut.GetComponent<SpriteRenderer> ().sprite = shortcut.NormalImage;
						}
						if (shortcut.OnReleased != null) {
							shortcut.OnReleased ();
						}
						// The loop stops only after a shortcut that has OnClicked set has fired.
						if (shortcut.OnClicked != null) {
							shortcut.OnClicked ();
							inputWait = INPUT_WAIT;
							break;
						}
					}
				} else if(shortcutKeys[i](KeyPhase.Press)) {
					if (shortcut.PressedImage != null) {
						shortcut.GetComponent<SpriteRenderer> ().sprite = shortcut.PressedImage;
					}
					if (shortcut.OnPressed != null) {
						shortcut.OnPressed ();
					}
				}
			}
		}

		if (Mathf.Abs (Input.GetAxis ("Horizontal")) < 0.1
			&& Mathf.Abs (Input.GetAxis ("Vertical")) < 0.1
			&& Mathf.Abs (Input.GetAxis ("Submit")) < 0.1) {
			repeatFlag = false;
		}

		scrollWait -= Time.deltaTime;
		// タッチ入力
		if (Input.touchCount > 0) {
			if (Input.touches [0].phase == TouchPhase.Began) {
				// 16 is passed unchanged to SoundController.
				SoundController.PlaySystemSE (16);
				firstTouch = Input.touches [0];
				scrollWait = 0.05f;
			}

		
			// A drag counts as a flick after 45 pixels from the anchor. For example, v = (10, 50)
			// gives about 78.7 degrees, which is Up. An angle of exactly -135 matches no range and
			// stays Neutral, so no flick fires.
			if (Vector2.Distance (Input.touches [0].position, firstTouch.position) > 45) {
				Vector2 v = Input.touches [0].position - firstTouch.position;
				var angle = Mathf.Atan2 (v.y, v.x) * Mathf.Rad2Deg;
				Direction dir = Direction.Neutral;
				if (angle > -45 && angle <= 45) {
					dir = Direction.Right;
				}
				if (angle > 45 && angle <= 135) {
					dir = Direction.Up;
				}
				if ((angle > 135 && angle <= 180) || (angle >= -180 && angle < -135)) {
					dir = Direction.Left;
				}
				if (angle > -135 && angle <= -45) {
					dir = Direction.Down;
				}



				if (dir != Direction.Neutral && !flickInterval) {
					flickInterval = true;
					firstTouch = Input.touches [0];

					// Flicks are sent to every IKeyListener on this object and its parents, even
					// when FlickInput is false; only the OnFlick callback checks the flag.
					ExecuteEvents.ExecuteHierarchy<IKeyListener>(gameObject, null, (listener, ev) => listener.OnFlick(dir, 1));

					if (OnFlick != null && FlickInput) {
						OnFlick (dir, 1);
					}
				}
			}

			if (OnScroll != null && scrollWait <= 0 && ScrollInput) {
				// Touch scrolling passes screen position and per-frame delta, unlike the mouse
				// path below, which uses world space.
				OnScroll (Input.touches [0].position, 	Input.touches [0].deltaPosition);
			}

			if (Input.touches [0].phase == TouchPhase.Canceled || Input.touches [0].phase == TouchPhase.Ended) {
				scrollWait = 0;

			}
		} else {
			flickInterval = false;
		}


		// クリック入力
		if (Input.GetMouseButtonDown (0)) {
			lastClick = Input.mousePosition;
			var raycastHits = RaycastHitAll ();
			if (raycastHits != null && raycastHits.Length > 0) {
				foreach (var raycastHit in raycastHits) {
					Button button;
					// Hits are handled from front to back. A Breakable button stops later hits,
					// and hits without a Button never stop the loop.
					if ((button = raycastHit.collider.gameObject.GetComponent<Button> ()) != null) {
						if (button.OnPressed != null && ClickInput) {
							button.OnPressed ();
						}
						if (button.PressedImage != null && ClickInput) {
							button.GetComponent<SpriteRenderer> ().sprite = button.PressedImage;
						}
					}
					if (button != null && button.Breakable) {
						break;
					}
				}
			}
			scrollWait = 0.05f;
		} else if (Input.GetMouseButtonUp (0)) {
			var raycastHits = RaycastHitAll ();
			if (raycastHits != null && raycastHits.Length > 0) {
				foreach (var raycastHit in raycastHits) {
					var button = raycastHit.collider.gameObject.GetComponent<Button> ();
					if (button == null) {
						continue;
					}
					// The normal image is restored only when a pressed image exists, so the sprite
					// of a button without one is left alone.
					if (button.NormalImage != null && button.PressedImage != null) {
						button.GetComponent<SpriteRenderer> ().sprite = button.NormalImage;
					}
					if (button != null && button.OnReleased != null && ClickInput) {
						button.OnReleased ();
					}
					// Release fires OnReleased wherever the pointer went, but OnClicked fires only
					// if the pointer moved less than 25 pixels, so drags do not click.
					if (Vector2.Distance (lastClick, Input.mousePosition) < 25) {
						if (button != null && button.OnClicked != null && ClickInput) {
							button.OnClicked ();
						}
					}
					if (button.Breakable) {
						break;
					}
				}
			}
			scrollWait = 0;
		} else if (Input.GetMouseButton (0) && OnScroll != null) {
			// The drag delta uses the previous frame's mouse position, converted to world space
			// along with the current one.
			Vector3 v = Camera.main.ScreenToWorldPoint (Input.mousePosition) - Camera.main.ScreenToWorldPoint (lastMousePosition);
			if (scrollWait <= 0 && ScrollInput) {
				OnScroll (Camera.main.ScreenToWorldPoint (Input.mousePosition), 	v);
			}
		}
		// Not reached on frames that returned early, so the next delta covers the skipped frame.
		lastMousePosition = Input.mousePosition;



		// マウスホイール・Xbox360コントローラ
		if (Mathf.Abs (Input.GetAxis ("Mouse ScrollWheel")) > 0.1 && OnScroll != null && ScrollInput) {
			// For example, a wheel value of 0.2 sends a delta of (0, 2) with a zero position.
			OnScroll (new Vector2(), 	new Vector2(0, Input.GetAxis ("Mouse ScrollWheel") * 10f));
		}
	}


	/// <summary>
	/// クリックしたポジションにあるオブジェクトを優先的に判定するレイキャスト
	/// </summary>
	private RaycastHit2D[] RaycastHitAll(){
		// A zero direction makes this a point test, giving every 2D collider under the mouse. The
		// sort puts the frontmost sprite first, so Breakable stops at what is drawn on top.
		var result = Physics2D.RaycastAll (Camera.main.ScreenToWorldPoint (Input.mousePosition), Vector2.zero);

		// This sort orders by sorting layer value descending, then sortingOrder descending, then
		// lower Z first. Pairs without a Renderer, or on the same object, compare as equal.
		Array.Sort (result,(RaycastHit2D x,RaycastHit2D y)=>
			{
				var xR=x.collider.GetComponent<Renderer>();
				var yR=y.collider.GetComponent<Renderer>();
				if(xR==null||yR==null||x.collider.gameObject==y.collider.gameObject)return 0;

				// スプライトのレイヤーを比較
				if(xR.sortingLayerID!=yR.sortingLayerID)return SortingLayer.GetLayerValueFromID(yR.sortingLayerID) - SortingLayer.GetLayerValueFromID(xR.sortingLayerID);

				// ソーティングレイヤーの数値を比較
				if(xR.sortingOrder!=yR.sortingOrder)return yR.sortingOrder - xR.sortingOrder;

				// Z値を比較（視点に近い方に表示されている扱いにする）
				if(y.transform.position.z<x.transform.position.z)return  1;
				if(y.transform.position.z>x.transform.position.z)return -1;

				return 0;
			});
		return result;
	}


	/// <summary>
	/// カーソルを削除
	/// </summary>
	public void ClearCursor(GameObject nextTarget = null)
	{
		// Each corner's RestoreInitialPos is called, as set up in Awake.
		if(TL!=null){
			TL.RestoreInitialPos();
		}

		if(BL!=null){
			BL.RestoreInitialPos();
		}

		if(TR!=null){
			TR.RestoreInitialPos();
		}

		if(BR!=null){
			BR.RestoreInitialPos();
		}
		// Saves the focus so that the next arrow press can restore it through FirstTarget.
		if(target!=null){
			FirstTarget = target;
		}
		target = null;
	}


	/// <summary>
	/// カーソルをセットする
	/// </summary>
	public void SetCursor(GameObject obj)
	{
		// The object must have a Renderer. The corners go around its transform position, not the
		// bounds center: a 2 by 1 object at (0, 0) puts TL at (-1, 0.5) and BR at (1, -0.5).
		if(obj == null)return;
		var lx = obj.GetComponent<Renderer> ().bounds.size.x;
		var ly = obj.GetComponent<Renderer> ().bounds.size.y;
		TL.transform.position = obj.transform.position + new Vector3 (-lx/2, ly/2, 0);
		BL.transform.position = obj.transform.position + new Vector3 (-lx/2, -ly/2, 0);
		TR.transform.position = obj.transform.position + new Vector3 ( lx/2,  ly/2, 0);
		BR.transform.position = obj.transform.position + new Vector3 ( lx/2, -ly/2, 0);
	}



	/// <summary>
	/// 入力先を自動設定
	/// </summary>
	public static void SetAutoOrder(Button[] list = null, float xWeight = 1, float yWeight = 1, float xMax = float.MaxValue, float yMax = float.MaxValue)
	{
		// With no list given, every Button found in the scene is linked.
		if(list==null){
			list = UnityEngine.Object.FindObjectsOfType<Button>();
		}


		// 右下左上の対象ボタンの初期化
		foreach(var obj in list) {
			// Links are cleared first so that a button with no candidate in a direction ends up
			// with none.
			obj.Right = null;
			obj.Left = null;
			obj.Up = null;
			obj.Down = null;
		}



		foreach(var obj in list){
			Button right = null;
			Button left = null;
			Button up = null;
			Button down = null;


			// A button can be its own neighbor only if it is strictly left, right, above or below
			// itself, which never happens. The other axis offset must stay under yMax or xMax.
			// Ties keep the button found first.
			foreach(var other in list){
				// 左方向について
				if(obj.X > other.X && Math.Abs(obj.Y-other.Y) < yMax){
					// For example, with obj at (0, 0), A at (-2, 0.5), B at (-1, 3) and weights of
					// 1, A scores 2.5 and B scores 4, so A becomes left. With yWeight 0.1, A
					// scores 2.05 and B scores 1.3, so B wins.
					if(left==null){left = other;}
					else if(getMLength(obj.gameObject, other.gameObject, xWeight, yWeight)<getMLength(obj.gameObject, left.gameObject, xWeight, yWeight)){left = other;}
				}


				// 右方向について
				if(obj.X < other.X && Math.Abs(obj.Y-other.Y) < yMax){
					if(right==null){right = other;}
					else if(getMLength(obj.gameObject, other.gameObject, xWeight, yWeight)<getMLength(obj.gameObject, right.gameObject, xWeight, yWeight)){right = other;}
				}


				// 下方向について
				if(obj.Y > other.Y && Math.Abs(obj.X-other.X) < xMax){
					if(down==null){down = other;}
					else if(getMLength(obj.gameObject, other.gameObject, xWeight, yWeight)<getMLength(obj.gameObject, down.gameObject, xWeight, yWeight)){down = other;}
				}


				// 上方向について
				if(obj.Y < other.Y && Math.Abs(obj.X-other.X) < xMax){
					if(up==null){up = other;}
					else if(getMLength(obj.gameObject, other.gameObject, xWeight, yWeight)<getMLength(obj.gameObject, up.gameObject, xWeight, yWeight)){up = other;}
				}
			}

			if(up!=null)obj.Up = up.gameObject;
			if(down!=null)obj.Down = down.gameObject;
			if(left!=null)obj.Left = left.gameObject;
			if(right!=null)obj.Right = right.gameObject;
		}
	}


	/// <summary>
	/// オブジェクト同士の距離測定
	/// </summary>
	private static double getMLength(GameObject origin, GameObject other, float xWeight, float yWeight)
	{
		// Filtering uses the Button X and Y values, but the distance uses transform positions. A
		// null object scores float.MaxValue, so it is never chosen.
		if (origin == null || other == null) return float.MaxValue;
		return (Mathf.Abs (origin.transform.position.x - other.transform.position.x) * xWeight) + (Mathf.Abs(origin.transform.position.y - other.transform.position.y) * yWeight);
	}


	public void Remove()
	{
		// Destroying Cursor also destroys the corner sprites parented to it.
		if(Cursor!=null)Destroy(Cursor);
	}


	private void OnDestroy()
	{
		Remove();
	}

	/// <summary>
	/// Needs the corners created in Awake, since each must have a Renderer.
	/// </summary>
	public void SetLayer(string layerName, int sortingOrder){
		TL.GetComponent<Renderer> ().sortingOrder = sortingOrder;
		TL.GetComponent<Renderer> ().sortingLayerName = layerName;
		BL.GetComponent<Renderer> ().sortingOrder = sortingOrder;
		BL.GetComponent<Renderer> ().sortingLayerName = layerName;
		TR.GetComponent<Renderer> ().sortingOrder = sortingOrder;
		TR.GetComponent<Renderer> ().sortingLayerName = layerName;
		BR.GetComponent<Renderer> ().sortingOrder = sortingOrder;
		BR.GetComponent<Renderer> ().sortingLayerName = layerName;
	}

	/// <summary>
	/// Enabled is not touched, so the touch sound, IKeyListener flicks and scroll-wheel checks
	/// against ScrollInput still run.
	/// </summary>
	public void DisableInputFunction(){
		CursorInput = false;
		ButtonInput = false;
		FlickInput = false;
		ClickInput = false;
		ScrollInput = false;
	}

}
