using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game menu. MainScene slides it to y -510, so a y of 0 here shows at 510 on screen.
/// </summary>
public class MenuUI : MonoBehaviour
{
	private MainScene main;
	private KeyInput key;

	public void Create(MainScene main)
	{
		this.main = main;
		// A nearly clear screen-sized button under the menu, as Dialog has, keeps taps on the menu
		// from the story's buttons beneath it.
		Button black = Game.NewButton(0, 0, "black", 590);
		black.Scale(new Vector3(80, 45));
		black.gameObject.SetAlpha(0.01f);
		black.transform.parent = transform;
		Game.NewSprite(0, 0, "menu_window", 600).transform.parent = transform;
		Action[] actions =
		{
			() => Close(() => Game.ChangeScene("KeylistScene", Game.SceneMode.Additive)),
			() => Close(() => Game.ChangeScene("SummaryScene", Game.SceneMode.Additive)),
			() => Close(() => Game.ChangeScene("OptionScene", Game.SceneMode.Additive)),
			() => Ask(StrList.getStr(1), () => Close(main.ChapterSkip)),
			() => Ask(StrList.getStr(0), main.ToTitle),
			() => Close(null)
		};
		List<Button> buttons = new List<Button>();
		for (int i = 0; i < actions.Length; i++)
		{
			Button button = Game.NewButton(40 + 205 * i, 60, "menu_b0" + (i + 1) + "_off", 610);
			button.SetPressedImage("menu_b0" + (i + 1) + "_on");
			button.OnClicked = actions[i];
			button.transform.parent = transform;
			buttons.Add(button);
		}
		key = gameObject.AddComponent<KeyInput>();
		KeyInput.SetAutoOrder(buttons.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
		key.FirstTarget = buttons[0].gameObject;
		key.ShortcutCancel = buttons[actions.Length - 1];
	}

	/// <summary>
	/// Only No gives the menu its keys back, because Yes leaves it.
	/// </summary>
	private void Ask(string text, Action yes)
	{
		key.Enabled = false;
		Dialog dialog = Dialog.NewDialog(text);
		dialog.OnYes = yes;
		dialog.OnNo = () => key.Enabled = true;
	}

	/// <summary>
	/// Slides out, then destroys the menu and gives the story its keys back before next runs.
	/// </summary>
	private void Close(Action next)
	{
		key.Enabled = false;
		iTween.MoveTo(gameObject, new Vector3(0, -720, 0), 0.2f);
		StartCoroutine(Game.Delay(0.2f, () =>
		{
			Destroy(gameObject);
			main.MenuClosed();
			if (next != null)
			{
				next();
			}
		}));
	}
}
