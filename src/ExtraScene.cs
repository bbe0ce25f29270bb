/*
 * Lists five extra stories as buttons. Clicking an entry shows its body text in the right-hand
 * panel along with a read button, and the read button starts MainScene with that entry's script.
 * The previous body text and read button are destroyed first, so only one set exists at a time.
 * The selected entry is marked by swapping its texture, and navigation is rebuilt so that it
 * includes the read button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class ExtraScene : SceneBase
{
	private List<Button> ExtraButtons = new List<Button>();

	private GameObject bodyText;

	private Button ReadButton;

	private readonly string[] extraScript = new string[5]
	{
		"extra01_haruchie",
		"extra02_kiyorika",
		"extra03_hisayasu",
		"extra04_chikaharu",
		"extra05_mitsuji"
	};

	public override void SceneStart()
	{
		SpriteBase spriteBase = Game.NewSprite(0f, 0f, "menu_back", 0f);
		Button backButton = Game.NewButton(10f, 0f, "b01_off", 10f, null, true);
		backButton.OnClicked = delegate
		{
			Game.ReturnScene("TitleScene", false);
		};
		backButton.SetPressedImage("b01_on");
		spriteBase = Game.NewSprite(440f, 0f, "l12", 20f);
		for (int i = 0; i < 5; i++)
		{
			// The entries are stacked 100 apart, from y=120 to y=520, and all are enabled.
			AddEntry(160, 120 + i * 100, StrList.getExtraTitle(i), StrList.getExtraBody(i), extraScript[i], string.Empty, true);
		}
		// A half-transparent black panel behind the body-text area.
		spriteBase = Game.NewSprite(670f, 130f, "black", 30f);
		spriteBase.Scale(new Vector3(27.5f, 25.625f, 1f));
		spriteBase.gameObject.SetAlpha(0.5f);
		KeyInput.SetAutoOrder(ExtraButtons.ToArray(), 1f, 1f, float.MaxValue, float.MaxValue);
		// Five entries were just added, so index 0 exists.
		key.FirstTarget = ExtraButtons[0].gameObject;
		key.ShortcutCancel = backButton;
	}

	private void Update()
	{
	}

	private void AddEntry(int x, int y, string title, string body, string script, string itemId, bool enabled)
	{
		Button extraButton = Game.NewButton(x, y, "c04_off", 20f, title, true);
		ExtraButtons.Add(extraButton);
		Vector3 size = extraButton.GetComponent<Renderer>().bounds.size;
		extraButton.OnClicked = delegate
		{
			// Removes the previous entry's text and read button before new ones are made, so
			// repeated clicks do not stack them.
			if (bodyText != null)
			{
				UnityEngine.Object.Destroy(bodyText);
			}
			if (ReadButton != null)
			{
				UnityEngine.Object.Destroy(ReadButton.gameObject);
			}
			bodyText = Game.NewText(670f, 130f, 31, body, 24, new Rect(680f, 130f, 440f, 410f), Color.white, Game.TextAlign.Center);
			// A disabled entry gets the c03a textures and its read button does nothing.
			ReadButton = Game.NewButton(780f, 550f, (!enabled) ? "c03a_off" : "c03b_off", 30f, null, true);
			ReadButton.OnClicked = delegate
			{
				if (enabled)
				{
					MainScene.StartMain(script, string.Empty, false, false);
				}
			};
			ReadButton.SetPressedImage((!enabled) ? "c03a_on" : "c03b_on");
			// Resets every entry's texture, then marks the clicked one.
			foreach (Button other in ExtraButtons)
			{
				other.SetTexture("c04_off");
			}
			extraButton.SetTexture("c04_on");
			// Navigation is rebuilt to include the new read button, and the cursor stays on the
			// clicked entry.
			List<Button> list = new List<Button>();
			list.AddRange(ExtraButtons);
			list.Add(ReadButton);
			KeyInput.SetAutoOrder(list.ToArray(), 1f, 1f, float.MaxValue, float.MaxValue);
			key.SetCursor(extraButton.gameObject);
			key.target = extraButton.gameObject;
		};
	}
}
