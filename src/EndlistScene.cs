/*
 * Lists the endings that have been reached and lets the player replay them. Global flags decide
 * what appears: four main endings, two special endings and 27 numbered endings, and each button
 * for a reached ending calls MainScene.StartMain with "gameover" and that ending's label. The
 * scene also decides whether to show the gallery button and may set the completion flag 57. Only
 * the buttons for reached endings join keyboard navigation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EndlistScene : SceneBase
{
	private List<Button> buttonList = new List<Button>();

	private Button back;

	private Button gallery;

	public override void SceneStart()
	{
		base.SceneStart();
		SaveData.DefSlot();
		SoundController.PlayBGM(17);
		back = Game.NewButton(10f, 10f, "b01_off", 50f, null, true);
		back.OnClicked = delegate
		{
			Game.ChangeScene("TitleScene", Game.SceneMode.Single);
		};
		back.SetPressedImage("b01_on");
		int count = 0;
		// Checks flags 160 to 232 inclusive; the gallery button appears if any of them is set.
		for (int i = 160; i <= 232; i++)
		{
			if (SaveData.GetFlag(FlagType.Global, i))
			{
				count++;
			}
		}
		if (count > 0)
		{
			gallery = Game.NewButton(1050f, 10f, "b20_off", 50f, null, true);
			gallery.OnClicked = delegate
			{
				Game.ChangeScene("GalleryScene", Game.SceneMode.Single);
			};
			gallery.SetPressedImage("b20_on");
		}
		count = 0;
		// Flags 27 to 56 are 30 flags; when all are set, flag 57 is set. It is only ever set,
		// never cleared here.
		for (int j = 27; j < 57; j++)
		{
			if (SaveData.GetFlag(FlagType.Global, j))
			{
				count++;
			}
		}
		// Flag 57 is also numbered ending 27, since the loop below checks flags 31 to 57, so that
		// entry appears after this step.
		if (count >= 30)
		{
			SaveData.SetFlag(FlagType.Global, 57, true);
		}
		SpriteBase spriteBase = Game.NewSprite(440f, 10f, "l05", 50f);
		// Placeholder sprites at x = 114, 354, 594 and 834 at depth 48 lie under the thumbnails at
		// depth 50 that replace them once unlocked.
		for (int k = 0; k < 4; k++)
		{
			spriteBase = Game.NewSprite(114 + 240 * k, 148f, "end_yet", 48f);
		}
		if (SaveData.GetFlag(FlagType.Global, 27))
		{
			Button end1 = Game.NewButton(114f, 148f, "thumb/endTmb_01", 50f, null, true);
			end1.OnClicked = delegate
			{
				Jump(StrList.getStr(16));
			};
			buttonList.Add(end1);
		}
		if (SaveData.GetFlag(FlagType.Global, 28))
		{
			Button end2 = Game.NewButton(354f, 148f, "thumb/endTmb_02", 50f, null, true);
			end2.OnClicked = delegate
			{
				Jump(StrList.getStr(17));
			};
			buttonList.Add(end2);
		}
		if (SaveData.GetFlag(FlagType.Global, 29))
		{
			Button end3 = Game.NewButton(594f, 148f, "thumb/endTmb_03", 50f, null, true);
			end3.OnClicked = delegate
			{
				Jump(StrList.getStr(18));
			};
			buttonList.Add(end3);
		}
		if (SaveData.GetFlag(FlagType.Global, 30))
		{
			// Flag 75 chooses between two thumbnail variants.
			Button end4 = Game.NewButton(834f, 148f, (!SaveData.GetFlag(FlagType.Global, 75)) ? "thumb/endTmb_04a" : "thumb/endTmb_04b", 50f, null, true);
			end4.OnClicked = delegate
			{
				Jump(StrList.getStr(19));
			};
			buttonList.Add(end4);
		}
		// The special buttons are always drawn, with a locked image while their flag is clear; a
		// locked click does nothing, and only unlocked buttons join keyboard navigation.
		Button special1 = Game.NewButton(1076f, 148f, (!SaveData.GetFlag(FlagType.Global, 150)) ? "thumb/end_yet_mini" : "thumb/end_sp_1", 50f, null, true);
		special1.OnClicked = delegate
		{
			if (SaveData.GetFlag(FlagType.Global, 150))
			{
				Jump(StrList.getStr(20));
			}
		};
		if (SaveData.GetFlag(FlagType.Global, 150))
		{
			buttonList.Add(special1);
		}
		Button special2 = Game.NewButton(1155f, 148f, (!SaveData.GetFlag(FlagType.Global, 151)) ? "thumb/end_yet_mini" : "thumb/end_sp_2", 50f, null, true);
		special2.OnClicked = delegate
		{
			if (SaveData.GetFlag(FlagType.Global, 151))
			{
				Jump(StrList.getStr(21));
			}
		};
		if (SaveData.GetFlag(FlagType.Global, 151))
		{
			buttonList.Add(special2);
		}
		for (int l = 1; l <= 27; l++)
		{
			if (SaveData.GetFlag(FlagType.Global, 30 + l))
			{
				buttonList.Add(noButton(StrList.getEndlistLabel(l - 1), l));
			}
		}
		spriteBase = Game.NewSprite(0f, 0f, "menu_back", 0f);
		KeyInput.SetAutoOrder(buttonList.ToArray(), 1f, 10f, float.MaxValue, float.MaxValue);
		// When nothing is unlocked, no first target is set.
		if (buttonList.Count > 0)
		{
			key.FirstTarget = buttonList[0].gameObject;
		}
		key.ShortcutCancel = back;
		// gallery stays null when no gallery flag is set, which leaves the menu shortcut empty.
		key.ShortcutMenu = gallery;
	}

	private void Update()
	{
	}

	private void Jump(string label)
	{
		MainScene.StartMain("gameover", label, false, true);
	}

	private Button noButton(string label, int count)
	{
		// Nine icons per row, 100 apart, with rows 120 apart: count=12 gives x=390 and y=410, and
		// digit sprites "end_list_no_01" and "end_list_no_02". Two digits cover counts up to 99.
		int x = 190 + (count - 1) % 9 * 100;
		int y = 290 + 120 * ((count - 1) / 9);
		Button button = Game.NewButton(x, y, "end_list_icon_off", 40f, null, true);
		button.OnClicked = delegate
		{
			Jump(label);
		};
		button.SetPressedImage("end_list_icon_on");
		SpriteBase spriteBase = Game.NewSprite(x + 22, y + 71, "end_list_no_0" + count / 10, 41f);
		spriteBase = Game.NewSprite(x + 50, y + 71, "end_list_no_0" + count % 10, 41f);
		return button;
	}
}
