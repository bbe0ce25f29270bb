/*
 * Builds and runs a two-page options screen, System and Sound, whose rows are laid out top to
 * bottom inside a scrolling area. Each page switch tears down the scroll contents and rebuilds
 * every row through Button and Separator. Each row registers its interactive control in ButtonMap,
 * and voice rows also register a character id in CharaMap. Clicks and keys all route into the
 * DidSelectButton overloads, which update the save data or global flags. A refresh through
 * LoadOptionFlag is then scheduled for the next frame, which redraws toggle textures and slider
 * knob positions from the stored values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OptionScene : SceneBase
{
	private const string SoundTextureOn = "opt_w_03_on";

	private const string SoundTextureOff = "opt_w_03_off";

	private const string SystemTextureOn = "opt_w_02_on";

	private const string SystemTextureOff = "opt_w_02_off";

	/// <summary>
	/// Comma-separated numeric ids that the VOICE_ALL presets write to; each entry goes through
	/// int.Parse, so "00" becomes key 0.
	/// </summary>
	private static readonly string AllChara;

	/// <summary>
	/// Starts at the enum default, Sound, which is why the first ToSystem call in SceneStart passes
	/// its same-page guard and builds the page.
	/// </summary>
	private OptionScene.Page page;

	private Button SystemButton;

	private Button SoundButton;

	public float scrollY;

	private Scroll scroll;

	/// <summary>
	/// Layout cursor for the next row; reset to 170,210 on each page build and advanced by Button
	/// and Separator.
	/// </summary>
	private int cx;

	private int cy;

	/// <summary>
	/// Row backgrounds in build order, used as the keyboard navigation targets; index 0 becomes the
	/// first focused row.
	/// </summary>
	private List<Button> DummyButton = new List<Button>();

	private List<Button> SelectButtonList = new List<Button>();

	/// <summary>
	/// Maps a setting to the control whose texture or position LoadOptionFlag updates: the toggle
	/// button for toggle rows and the knob for slider rows.
	/// </summary>
	private Dictionary<OptionScene.ButtonName, Button> ButtonMap = new Dictionary<OptionScene.ButtonName, Button>();

	/// <summary>
	/// Setting to character id for voice sliders; LoadOptionFlag uses it to position knobs and to
	/// fill missing volumes.
	/// </summary>
	private Dictionary<OptionScene.ButtonName, int> CharaMap = new Dictionary<OptionScene.ButtonName, int>();

	/// <summary>
	/// Last fullscreen state drawn on the toggle, compared each frame by Update.
	/// </summary>
	private bool FullScreen;

	static OptionScene()
	{
		OptionScene.AllChara = "1,4,44,20,5,45,6,46,8,7,47,8,48,12,10,50,9,16,17,11,14,15,13,2,3,18,19,21,22,61,00";
	}

	public OptionScene()
	{
	}

	/// <summary>
	/// Adds one row at the current cursor and moves the cursor down 155. Type 1 and 2 add a toggle
	/// button at x+515. Type 3 and 4 add a five-step slider, and type 4 also records the first id
	/// of chara. Type 5 adds three preset buttons. ButtonMap.Add throws if a name is added twice
	/// between clears, while slider rows overwrite through the indexer.
	/// </summary>
	private void Button(string text, int type, string buttonName, OptionScene.ButtonName name, string chara = "", string voice = "")
	{
		Button button = Game.NewButton(this.cx, this.cy, "opt_w_00_off", 10f, null, true);
		this.scroll.Add(button);
		this.DummyButton.Add(button);
		// Type 4 labels sit at the row origin; every other type is offset by 50,45.
		SpriteBase spriteBase = Game.NewSprite(this.cx + (type == 4 ? 0 : 50), this.cy + (type == 4 ? 0 : 45), text, 11f, false, false, true, false);
		spriteBase.transform.parent = button.transform;
		if (type == 1)
		{
			Button toggle = Game.NewButton(this.cx + 515, this.cy + 30, buttonName, 12f, null, true);
			toggle.OnClicked = () => this.DidSelectButton(name);
			toggle.transform.parent = button.transform;
			this.ButtonMap.Add(name, toggle);
			// Lets the confirm key on the row act exactly like clicking its toggle.
			button.CenterkeyTask = () => toggle.OnClicked();
		}
		else if (type == 2)
		{
			Button toggle = Game.NewButton(this.cx + 515, this.cy + 30, buttonName, 12f, null, true);
			toggle.OnClicked = () => this.DidSelectButton(name);
			toggle.transform.parent = button.transform;
			this.ButtonMap.Add(name, toggle);
			button.CenterkeyTask = () => toggle.OnClicked();
		}
		else if (type == 3 || type == 4)
		{
			SpriteBase bar = Game.NewSprite(this.cx + 385, this.cy + 30, buttonName, 12f, false, false, true, false);
			bar.transform.parent = button.transform;
			Button knob = Game.NewButton(this.cx + 440, this.cy + 30, "q01", 13f, null, true);
			this.ButtonMap[name] = knob;
			knob.transform.parent = button.transform;
			for (int i = 0; i < 5; i++)
			{
				// Copied per iteration so each hit area's lambda keeps its own step; hit area i
				// spans from x+410+75i and selects level i.
				int step = i;
				Button hitArea = Game.NewEmptyButton(this.cx + 440 - 30 + 75 * i, this.cy + 30f, 75f, 80f, 12f);
				hitArea.OnClicked = () => this.DidSelectButton(name, step, chara, voice);
				hitArea.transform.parent = button.transform;
			}
			if (type == 4 && chara != null && string.Empty != chara)
			{
				// Only the first id is recorded; for a list such as "00,18,..." the key is 0, and
				// int.Parse throws on a non-numeric entry.
				int charaId = int.Parse(chara.Split(new char[] { ',' })[0]);
				this.CharaMap[name] = charaId;
			}
			// Arrow keys move by one level; the extra argument routes to the overload that reads
			// the current level and clamps the result.
			button.RightTask = () => this.DidSelectButton(name, 0, chara, voice, 1);
			button.LeftTask = () => this.DidSelectButton(name, 0, chara, voice, -1);
		}
		else if (type == 5)
		{
			// Shared by the confirm-key lambda, so each press advances through the presets: levels
			// 0, 2, 4, then back to 0.
			int cycle = 0;
			string[] onImages = new string[] { "b10_h_on", "b10_i_on", "b10_j_on" };
			string[] offImages = new string[] { "b10_h_off", "b10_i_off", "b10_j_off" };
			Button[] buttonArray = new Button[3];
			for (int j = 0; j < 3; j++)
			{
				// Preset j maps to level j*2, giving 0, 2 and 4 on the five-step scale.
				int volume = j * 2;
				Button preset = Game.NewButton(this.cx + 390 + j * 150, this.cy + 30, offImages[j], 15f, null, true);
				preset.transform.parent = button.transform;
				preset.OnClicked = () => this.DidSelectButton(name, volume, string.Empty, string.Empty);
				preset.SetPressedImage(onImages[j]);
				buttonArray[j] = preset;
			}
			button.CenterkeyTask = () => {
				this.DidSelectButton(name, cycle * 2, string.Empty, string.Empty);
				Button preset = buttonArray[cycle];
				// Shows the pressed image for 0.2 seconds, because keyboard activation does not go
				// through the button's own press handling.
				preset.GetComponent<SpriteRenderer>().sprite = preset.PressedImage;
				base.StartCoroutine(Game.Delay(0.2f, () => {
					preset.GetComponent<SpriteRenderer>().sprite = preset.NormalImage;
				}));
				cycle = (cycle + 1) % 3;
			};
		}
		this.cy += 155;
	}

	private void Clear()
	{
		// Confirmation dialog; row keyboard input is disabled while it is open and re-enabled when
		// it is removed.
		Dialog dialog = Dialog.NewDialog(StrList.getStr(23), "b02i_on", "b02i_off", "b03_on", "b03_off");
		this.key.Enabled = false;
		dialog.OnYes = () => {
			// Blocks all input until the deletion callback runs, then leaves for the title scene.
			KeyInput.AllLock = true;
			Game.ShowToast(StrList.getStr(24));
			SaveData.DeleteAllData(() => {
				KeyInput.AllLock = false;
				Game.ChangeScene("TitleScene", Game.SceneMode.Single);
			});
		};
		dialog.OnRemove = () => this.key.Enabled = true;
	}

	/// <summary>
	/// Entry point for toggle rows; the level argument is ignored by toggle branches, so 0 is
	/// passed.
	/// </summary>
	private void DidSelectButton(OptionScene.ButtonName button)
	{
		this.DidSelectButton(button, 0, string.Empty, string.Empty);
	}

	/// <summary>
	/// Resolves a relative step into an absolute level. It reads the stored value, adds indexChange
	/// and clamps to 0..4. For example, MessageSpeed 1 gives level 3, a right press gives 4, and
	/// the setter stores 4-4=0. Settings without a case here start from level 0.
	/// </summary>
	private void DidSelectButton(OptionScene.ButtonName button, int i, string chara, string voice, int indexChange)
	{
		int index = 0;
		if (button == OptionScene.ButtonName.TEXT_SPEED)
		{
			// Speeds are stored inverted relative to the knob, so level = 4 - stored value.
			index = 4 - this.save.MessageSpeed;
		}
		else if (button == OptionScene.ButtonName.AUTO_SPEED)
		{
			index = 4 - this.save.AutoSpeed;
		}
		else if (button == OptionScene.ButtonName.TEXTBOX)
		{
			index = this.save.Opacity;
		}
		else if (button == OptionScene.ButtonName.SOUND_BGM)
		{
			index = this.save.BgmVolume;
		}
		else if (button == OptionScene.ButtonName.SOUND_SE)
		{
			index = this.save.SeVolume;
		}
		// Relies on VOICE_CH1..VOICE_CH18 being contiguous in the enum; the current level comes
		// from the first id in chara.
		if (button >= OptionScene.ButtonName.VOICE_CH1 && button <= OptionScene.ButtonName.VOICE_CH18)
		{
			string[] ids = chara.Split(new char[] { ',' });
			index = this.save.VoiceVolume[int.Parse(ids[0])];
		}
		index = index + indexChange;
		if (index > 4)
		{
			index = 4;
		}
		if (index < 0)
		{
			index = 0;
		}
		this.DidSelectButton(button, index, chara, voice);
	}

	/// <summary>
	/// Applies one setting and then schedules a redraw. Each check is an independent if, so exactly
	/// the branch matching button runs. Toggles flip their stored value, and sliders store index
	/// directly, except the speed settings, which store 4 - index.
	/// </summary>
	private void DidSelectButton(OptionScene.ButtonName button, int index, string chara, string voice)
	{
		Debug.Log(string.Concat("DidSelectButton", button));
		if (button == OptionScene.ButtonName.SECRET)
		{
			// Each of these three settings lives in a global flag rather than a save field;
			// selecting flips it.
			SaveData.SetFlag(FlagType.Global, 1025, !SaveData.GetFlag(FlagType.Global, 1025));
		}
		if (button == OptionScene.ButtonName.HORROR)
		{
			SaveData.SetFlag(FlagType.Global, 70, !SaveData.GetFlag(FlagType.Global, 70));
		}
		if (button == OptionScene.ButtonName.EFFECT_CUT)
		{
			SaveData.SetFlag(FlagType.Global, 1027, !SaveData.GetFlag(FlagType.Global, 1027));
		}
		if (button == OptionScene.ButtonName.SKIP_ALL)
		{
			this.save.AllSkip = !this.save.AllSkip;
		}
		if (button == OptionScene.ButtonName.BUTTON_HIDE)
		{
			this.save.ButtonHide = !this.save.ButtonHide;
		}
		if (button == OptionScene.ButtonName.BUTTON_ARRANGE)
		{
			this.save.ButtonArrange = !this.save.ButtonArrange;
		}
		if (button == OptionScene.ButtonName.VIBRATE)
		{
			this.save.Vibration = !this.save.Vibration;
			if (this.save.Vibration)
			{
				// Vibrates once on enabling so the change is felt immediately.
				Game.Vibrate();
			}
		}
		if (button == OptionScene.ButtonName.QUALITY)
		{
			this.save.LowTexture = !this.save.LowTexture;
		}
		if (button == OptionScene.ButtonName.INITIALIZE)
		{
			this.Clear();
		}
		if (button == OptionScene.ButtonName.TEXT_SPEED)
		{
			this.save.MessageSpeed = 4 - index;
		}
		if (button == OptionScene.ButtonName.AUTO_SPEED)
		{
			this.save.AutoSpeed = 4 - index;
		}
		if (button == OptionScene.ButtonName.TEXTBOX)
		{
			this.save.Opacity = index;
		}
		if (button == OptionScene.ButtonName.SOUND_SYSTEM)
		{
			this.save.SystemSound = !this.save.SystemSound;
		}
		if (button == OptionScene.ButtonName.RUBY)
		{
			this.save.RubyMode = !this.save.RubyMode;
		}
		if (button == OptionScene.ButtonName.SWITCH_KEY_SWAP)
		{
			this.save.SwapSwitchKey = !this.save.SwapSwitchKey;
		}
		if (button == OptionScene.ButtonName.UNLOCK)
		{
			MainScene.StartMain("chart_unlock", StrList.getStr(22), false, false);
		}
		if (button == OptionScene.ButtonName.LICENSE)
		{
			// Loaded additively so this scene stays underneath.
			Game.ChangeScene("LicenseScene", Game.SceneMode.Additive);
		}
		if (button == OptionScene.ButtonName.FULL_SCREEN)
		{
			Screen.fullScreen = !Screen.fullScreen;
		}
		if (button == OptionScene.ButtonName.SOUND_BGM)
		{
			this.save.BgmVolume = index;
			SoundController.SetVolume(-1f);
		}
		if (button == OptionScene.ButtonName.SOUND_SE)
		{
			this.save.SeVolume = index;
			// Plays a sound effect right after storing the new level.
			SoundController.PlaySE(15);
		}
		if (button == OptionScene.ButtonName.VOICE_ALL)
		{
			// Sets every id in AllChara to the chosen preset level.
			string[] ids = OptionScene.AllChara.Split(new char[] { ',' });
			for (int i = 0; i < ids.Length; i++)
			{
				string id = ids[i];
				this.save.VoiceVolume[int.Parse(id)] = index;
			}
		}
		// Applies the level to every id in the row's list but previews the voice with only the
		// first id.
		if (button >= OptionScene.ButtonName.VOICE_CH1 && button <= OptionScene.ButtonName.VOICE_CH18 && string.Empty != chara)
		{
			string[] ids = chara.Split(new char[] { ',' });
			for (int j = 0; j < ids.Length; j++)
			{
				string id = ids[j];
				this.save.VoiceVolume[int.Parse(id)] = index;
			}
			SoundController.PlayVoice(voice, ids[0], null);
		}
		// Redraw is deferred one frame via a coroutine rather than done inline.
		base.StartCoroutine(Game.NextFrame(() => this.LoadOptionFlag()));
	}

	private void End()
	{
		// Writes common save data first; the scene returns only in the completion callback.
		SaveData.SaveCommon(() => Game.ReturnScene(null, false));
	}

	/// <summary>
	/// Polls each frame so a fullscreen change made outside the toggle, such as by the platform,
	/// also triggers a redraw.
	/// </summary>
	private void Update()
	{
		if (this.FullScreen != Screen.fullScreen)
		{
			this.LoadOptionFlag();
		}
	}

	/// <summary>
	/// Pushes stored values onto the current page's controls. Rows absent from ButtonMap, because
	/// they are on the other page or hidden, are skipped. Slider knobs sit at InitialPos.x + 75 ×
	/// level, so BGM level 3 is 225 to the right, with the scroll offset subtracted from y.
	/// </summary>
	private void LoadOptionFlag()
	{
		Button button = null;
		// Works as a TryGetValue with a side effect: it stores the found control in the shared
		// button variable, which each following if body then uses.
		Func<OptionScene.ButtonName, bool> tryGet = (OptionScene.ButtonName n) => {
			bool flag;
			if (!this.ButtonMap.ContainsKey(n))
			{
				flag = false;
			}
			else
			{
				button = this.ButtonMap[n];
				flag = true;
			}
			return flag;
		};
		if (tryGet(OptionScene.ButtonName.SECRET))
		{
			button.SetTexture((!SaveData.GetFlag(FlagType.Global, 1025) ? "b10_a_off" : "b10_a_on"));
		}
		if (tryGet(OptionScene.ButtonName.HORROR))
		{
			button.SetTexture((SaveData.GetFlag(FlagType.Global, 70) ? "b10_a_off" : "b10_a_on"));
		}
		if (tryGet(OptionScene.ButtonName.SKIP_ALL))
		{
			button.SetTexture((!this.save.AllSkip ? "b10_d_on" : "b10_d_off"));
		}
		if (tryGet(OptionScene.ButtonName.BUTTON_HIDE))
		{
			button.SetTexture((!this.save.ButtonHide ? "b10_a_off" : "b10_a_on"));
		}
		if (tryGet(OptionScene.ButtonName.BUTTON_ARRANGE))
		{
			button.SetTexture((!this.save.ButtonArrange ? "b10_b_off" : "b10_b_on"));
		}
		if (tryGet(OptionScene.ButtonName.VIBRATE))
		{
			button.SetTexture((!this.save.Vibration ? "b10_a_off" : "b10_a_on"));
		}
		if (tryGet(OptionScene.ButtonName.QUALITY))
		{
			button.SetTexture((this.save.LowTexture ? "b10_c_off" : "b10_c_on"));
		}
		if (tryGet(OptionScene.ButtonName.EFFECT_CUT))
		{
			button.SetTexture((!SaveData.GetFlag(FlagType.Global, 1027) ? "b10_k_off" : "b10_k_on"));
		}
		if (tryGet(OptionScene.ButtonName.TEXT_SPEED))
		{
			// Inverted like the selection code, so MessageSpeed 0 puts the knob at the rightmost
			// step, +300.
			button.setPos(button.InitialPos.x + 75 * (4 - this.save.MessageSpeed), button.InitialPos.y - this.scroll.scrollY);
		}
		if (tryGet(OptionScene.ButtonName.AUTO_SPEED))
		{
			button.setPos(button.InitialPos.x + 75 * (4 - this.save.AutoSpeed), button.InitialPos.y - this.scroll.scrollY);
		}
		if (tryGet(OptionScene.ButtonName.TEXTBOX))
		{
			button.setPos(button.InitialPos.x + 75 * this.save.Opacity, button.InitialPos.y - this.scroll.scrollY);
		}
		if (tryGet(OptionScene.ButtonName.FULL_SCREEN))
		{
			button.SetTexture((!Screen.fullScreen ? "b10_n_off" : "b10_n_on"));
			// Cached here so Update stops redrawing once the texture matches the real state.
			this.FullScreen = Screen.fullScreen;
		}
		if (tryGet(OptionScene.ButtonName.SOUND_BGM))
		{
			button.setPos(button.InitialPos.x + 75 * this.save.BgmVolume, button.InitialPos.y - this.scroll.scrollY);
		}
		if (tryGet(OptionScene.ButtonName.SOUND_SE))
		{
			button.setPos(button.InitialPos.x + 75 * this.save.SeVolume, button.InitialPos.y - this.scroll.scrollY);
		}
		if (tryGet(OptionScene.ButtonName.SOUND_SYSTEM))
		{
			button.SetTexture((!this.save.SystemSound ? "b10_a_off" : "b10_a_on"));
		}
		if (tryGet(OptionScene.ButtonName.RUBY))
		{
			button.SetTexture((this.save.RubyMode ? "b10_g_on" : "b10_g_off"));
		}
		if (tryGet(OptionScene.ButtonName.SWITCH_KEY_SWAP))
		{
			button.SetTexture((!this.save.SwapSwitchKey ? "b10_m_on" : "b10_m_off"));
		}
		// CharaMap keys from a previously built Sound page may remain; TryGetValue skips those
		// without a control on the current page.
		foreach (OptionScene.ButtonName key in this.CharaMap.Keys)
		{
			if (!this.save.VoiceVolume.ContainsKey(this.CharaMap[key]))
			{
				// Characters without a stored volume default to level 2, the middle of 0..4.
				this.save.VoiceVolume[this.CharaMap[key]] = 2;
			}
			if (this.ButtonMap.TryGetValue(key, out button))
			{
				button.setPos(button.InitialPos.x + 75 * this.save.VoiceVolume[this.CharaMap[key]], button.InitialPos.y - this.scroll.scrollY);
			}
		}
	}

	private void ToSound()
	{
		// Rebuilding the current page is skipped, so repeated L1/R1 presses are harmless.
		if (this.page == OptionScene.Page.Sound)
		{
			return;
		}
		this.page = OptionScene.Page.Sound;
		this.DummyButton.Clear();
		this.key.ClearCursor(null);
		// Frees textures from the torn-down rows before new ones load.
		Resources.UnloadUnusedAssets();
		this.SoundButton.SetTexture("opt_w_03_on");
		this.SystemButton.SetTexture("opt_w_02_off");
		this.cx = 170;
		this.cy = 210;
		this.scroll.Clear();
		// Cleared so the Add calls in Button don't throw on names from the previous build of this
		// page.
		this.ButtonMap.Clear();
		this.Button("opt_sou_l02", 3, "opt_bar_01", OptionScene.ButtonName.SOUND_BGM, string.Empty, string.Empty);
		this.Button("opt_sou_l03", 3, "opt_bar_01", OptionScene.ButtonName.SOUND_SE, string.Empty, string.Empty);
		this.Button("opt_sou_l15", 2, "b10_a_on", OptionScene.ButtonName.SOUND_SYSTEM, string.Empty, string.Empty);
		this.Separator("opt_tl04");
		this.Button("opt_sys_l17", 5, string.Empty, OptionScene.ButtonName.VOICE_ALL, string.Empty, string.Empty);
		this.Button("opt_cha_l01", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH1, "1", "00273_01");
		this.Button("opt_cha_l09", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH9, "4", "01724_04");
		this.Button("opt_cha_l14", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH14, "5", "00460_05");
		this.Button("opt_cha_l06", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH6, "6", "03684_06");
		this.Button("opt_cha_l07", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH7, "7", "00172_07");
		this.Button("opt_cha_l08", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH8, "8", "00173_08");
		this.Button("opt_cha_l15", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH15, "12", "00242_12");
		this.Button("opt_cha_l04", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH4, "10", "00200_10");
		this.Button("opt_cha_l05", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH5, "9", "00272_09");
		this.Button("opt_cha_l02", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH2, "16", "00335_16");
		this.Button("opt_cha_l03", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH3, "17", "00341_17");
		this.Button("opt_cha_l10", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH10, "11", "00299_11");
		this.Button("opt_cha_l16", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH16, "14", "00249_14");
		this.Button("opt_cha_l12", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH12, "15", "00353_15");
		this.Button("opt_cha_l11", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH11, "13", "00238_13");
		this.Button("opt_cha_l13", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH13, "2", "07468_02");
		this.Button("opt_cha_l17", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH17, "3", "00008_03");
		// One row controls several ids at once; the first id drives its knob, its preview voice
		// and its current level.
		this.Button("opt_cha_l18", 4, "opt_bar_01", OptionScene.ButtonName.VOICE_CH18, "00,18,19,20,21,22,23,24,25,26,32", "03729_19");
		this.LoadOptionFlag();
		this.key.ClearCursor(null);
		// Navigation order is built only from row backgrounds, after all rows exist.
		KeyInput.SetAutoOrder(this.DummyButton.ToArray(), 1f, 1f, 3.40282347E+38f, 3.40282347E+38f);
		// Assumes at least one row was built; both page builds always add rows.
		this.key.FirstTarget = this.DummyButton[0].gameObject;
		this.scroll.SetAutoBounds(new Rect(170f, 210f, 1110f, 510f), new Rect(0f, 0f, 0f, 20f));
	}

	private void ToSystem()
	{
		if (this.page == OptionScene.Page.System)
		{
			return;
		}
		this.page = OptionScene.Page.System;
		Resources.UnloadUnusedAssets();
		this.DummyButton.Clear();
		this.key.ClearCursor(null);
		this.SoundButton.SetTexture("opt_w_03_off");
		this.SystemButton.SetTexture("opt_w_02_on");
		this.cx = 170;
		this.cy = 210;
		this.scroll.Clear();
		this.ButtonMap.Clear();
		// The SECRET row appears only once global flag 71 is set.
		if (SaveData.GetFlag(FlagType.Global, 71))
		{
			this.Button("opt_sys_l02", 2, "b10_a_on", OptionScene.ButtonName.SECRET, string.Empty, string.Empty);
		}
		this.Separator("opt_tl01");
		this.Button("opt_sys_l03", 3, "opt_bar_02", OptionScene.ButtonName.TEXT_SPEED, string.Empty, string.Empty);
		this.Button("opt_sys_l04", 3, "opt_bar_02", OptionScene.ButtonName.AUTO_SPEED, string.Empty, string.Empty);
		this.Button("opt_sys_l05", 2, "b10_a_on", OptionScene.ButtonName.HORROR, string.Empty, string.Empty);
		this.Button("opt_sys_l06", 2, "b10_d_on", OptionScene.ButtonName.SKIP_ALL, string.Empty, string.Empty);
		// The RUBY row is built only for the Japanese language setting.
		if (GameInitialize.Lang == GameInitialize.Language.ja)
		{
			this.Button("opt_sou_l16", 2, "b10_g_on", OptionScene.ButtonName.RUBY, string.Empty, string.Empty);
		}
		this.Separator("opt_tl02");
		this.Button("opt_sys_l07", 3, "opt_bar_03", OptionScene.ButtonName.TEXTBOX, string.Empty, string.Empty);
		this.Button("opt_sys_l08", 2, "b10_a_on", OptionScene.ButtonName.BUTTON_HIDE, string.Empty, string.Empty);
		this.Button("opt_sys_l24", 2, "b10_n_off", OptionScene.ButtonName.FULL_SCREEN, string.Empty, string.Empty);
		this.Separator("opt_tl03");
		this.Button("opt_sys_l14", 1, "b10_e_on", OptionScene.ButtonName.INITIALIZE, string.Empty, string.Empty);
		this.Button("opt_sys_l22", 1, "b10_e_on", OptionScene.ButtonName.UNLOCK, string.Empty, string.Empty);
		this.Button("opt_sys_l23", 1, "b10_e_on", OptionScene.ButtonName.LICENSE, string.Empty, string.Empty);
		this.LoadOptionFlag();
		this.key.ClearCursor(null);
		KeyInput.SetAutoOrder(this.DummyButton.ToArray(), 1f, 1f, 3.40282347E+38f, 3.40282347E+38f);
		this.key.FirstTarget = this.DummyButton[0].gameObject;
		this.scroll.SetAutoBounds(new Rect(170f, 210f, 1110f, 510f), new Rect(0f, -20f, 0f, 20f));
	}

	/// <summary>
	/// Section heading: a background plus label at the cursor, advancing it by 65, less than the
	/// 155 of a row. It is not added to DummyButton, so keys skip it.
	/// </summary>
	private void Separator(string text)
	{
		SpriteBase spriteBase = Game.NewSprite(this.cx, this.cy, "opt_w_01", 10f, false, false, true, false);
		this.scroll.Add(spriteBase);
		SpriteBase label = Game.NewSprite(this.cx, this.cy, text, 11f, false, false, true, false);
		this.scroll.Add(label);
		this.cy += 65;
	}

	public override void SceneStart()
	{
		base.SceneStart();
		// The scroll component must exist before ToSystem, because Button and Separator add into
		// it.
		this.scroll = base.gameObject.AddComponent<Scroll>();
		SpriteBase spriteBase = Game.NewSprite(0f, 0f, "menu_back", 0f, false, false, true, false);
		SpriteBase spriteBase1 = Game.NewSprite(0f, 0f, "opt_back_shade01", 20f, false, false, true, false);
		SpriteBase spriteBase2 = Game.NewSprite(440f, 0f, "l03", 30f, false, false, true, false);
		this.SystemButton = Game.NewButton(170f, 100f, "opt_w_02_on", 30f, null, true);
		this.SystemButton.OnClicked = () => this.ToSystem();
		this.SystemButton.SetPressedImage(null);
		this.SoundButton = Game.NewButton(420f, 100f, "opt_w_03_off", 30f, null, true);
		this.SoundButton.OnClicked = () => this.ToSound();
		this.SoundButton.SetPressedImage(null);
		// Back button, also bound below as the cancel shortcut, so both paths save before leaving.
		Button button = Game.NewButton(0f, 10f, "b01_off", 60f, null, true);
		button.OnClicked = () => this.End();
		button.SetPressedImage("b01_on");
		this.ToSystem();
		this.key.OnScroll = (Vector2 current, Vector2 delta) => this.key.ClearCursor(null);
		this.key.ShortcutCancel = button;
		// Keeps the keyboard-selected row visible by scrolling to it before drawing the cursor.
		this.key.OnArrowKey = (KeyInput.Direction dir) => {
			this.scroll.CenterToObject(this.key.target.GetComponent<SpriteBase>());
			this.key.SetCursor(this.key.target);
		};
		this.key.OnL1Key = () => this.ToSystem();
		this.key.OnR1Key = () => this.ToSound();
	}

	/// <summary>
	/// The range checks in DidSelectButton need VOICE_CH1 through VOICE_CH18 to stay adjacent and
	/// in order; inserting a member between them changes which settings count as voice rows.
	/// </summary>
	private enum ButtonName
	{
		CONFIG,
		SECRET,
		TEXT_SPEED,
		AUTO_SPEED,
		HORROR,
		SKIP_ALL,
		TEXTBOX,
		BUTTON_HIDE,
		BUTTON_ARRANGE,
		BATTERY_WIDGET,
		OPERATION_GUIDE,
		VIBRATE,
		QUALITY,
		EFFECT_CUT,
		INITIALIZE,
		RUBY,
		ANALYTICS,
		PRIVACY,
		VOICE_CH1,
		VOICE_CH2,
		VOICE_CH3,
		VOICE_CH4,
		VOICE_CH5,
		VOICE_CH6,
		VOICE_CH7,
		VOICE_CH8,
		VOICE_CH9,
		VOICE_CH10,
		VOICE_CH11,
		VOICE_CH12,
		VOICE_CH13,
		VOICE_CH14,
		VOICE_CH15,
		VOICE_CH16,
		VOICE_CH17,
		VOICE_CH18,
		VOICE_CH,
		SOUND_SYSTEM,
		SOUND_SE,
		SOUND_BGM,
		VOICE_ALL,
		UNLOCK,
		LICENSE,
		SWITCH_KEY_SWAP,
		FULL_SCREEN
	}

	/// <summary>
	/// Sound must stay the zero value, because the page field starts at the default and the initial
	/// ToSystem relies on that to build the System page.
	/// </summary>
	private enum Page
	{
		Sound = 0,
		System = 1
	}
}
