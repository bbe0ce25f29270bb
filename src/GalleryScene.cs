using System;
using System.Collections.Generic;
using UnityEngine;

public class GalleryScene : SceneBase
{
	private int page;

	private string[] list;

	private Button bg;

	private List<GameObject> imageSprite = new List<GameObject>();

	/// <summary>
	/// One button per page; the page bounds used in OnFlick must match PAGE_MAX.
	/// </summary>
	private Button[] pageButton = new Button[PAGE_MAX];

	private GameObject tama;

	private const int PAGE_MAX = 7;

	public override void SceneStart()
	{
		base.SceneStart();
		SpriteBase spriteBase = Game.NewSprite(0f, 0f, "menu_back", 0f);
		Button button = Game.NewButton(10f, 10f, "b01_off", 50f, null, true);
		button.OnClicked = delegate
		{
			// While a full image is open (bg set), all navigation is blocked.
			if (!(bg != null))
			{
				Game.ChangeScene("TitleScene", Game.SceneMode.Single);
			}
		};
		button.SetPressedImage("b01_on");
		Button button2 = Game.NewButton(1050f, 10f, "b21_off", 50f, null, true);
		button2.OnClicked = delegate
		{
			if (!(bg != null))
			{
				Game.ChangeScene("EndlistScene", Game.SceneMode.Single);
			}
		};
		button2.SetPressedImage("b21_on");
		TextAsset textAsset = Resources.Load<TextAsset>(StrList.getScriptFolder() + "/gallery");
		list = textAsset.text.Split(new string[1]
		{
			"\r\n"
		}, StringSplitOptions.None);
		for (int i = 0; i < PAGE_MAX; i++)
		{
			int p = i;
			Button button3 = Game.NewButton(370 + 80 * i, 650f, "p02", 30f, null, true);
			button3.OnClicked = delegate
			{
				if (!(bg != null))
				{
					page = p;
					ChangePage();
				}
			};
			pageButton[i] = button3;
		}
		tama = Game.NewSprite(370f, 650f, "p01", 31f).gameObject;
		Button button4 = null;
		Button button5 = null;
		// Right flick means the previous page and left flick the next, matching a swipe.
		button4 = Game.NewButton(260f, 650f, "ps_p03_off", 30f, null, true);
		button4.SetPressedImage("ps_p03_on");
		button5 = Game.NewButton(930f, 650f, "ps_p04_off", 30f, null, true);
		button5.SetPressedImage("ps_p04_on");
		if (button4 != null)
		{
			button4.OnClicked = delegate
			{
				key.OnFlick(KeyInput.Direction.Right, 1);
			};
			button5.OnClicked = delegate
			{
				key.OnFlick(KeyInput.Direction.Left, 1);
			};
		}
		spriteBase = Game.NewSprite(440f, 10f, "l11", 50f);
		key.ShortcutL1 = button4;
		key.ShortcutR1 = button5;
		key.ShortcutCancel = button;
		key.ShortcutMenu = button2;
		key.OnFlick = delegate(KeyInput.Direction dir, int num)
		{
			if (!(bg != null))
			{
				if (dir == KeyInput.Direction.Right && page > 0)
				{
					page--;
					ChangePage();
				}
				if (dir == KeyInput.Direction.Left && page < 6)
				{
					page++;
					ChangePage();
				}
			}
		};
		ChangePage();
	}

	private void Update()
	{
	}

	/// <summary>
	/// Each page shows up to 12 cells, 3 rows of 4, reading gallery lines from page*12. Page 1
	/// starts at line 13.
	/// </summary>
	private void ChangePage()
	{
		if (bg != null)
		{
			return;
		}
		List<Button> buttons = new List<Button>();
		key.ClearCursor();
		foreach (GameObject item in imageSprite)
		{
			UnityEngine.Object.Destroy(item);
		}
		int num = 1 + page * 12;
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				// Each line holds "flag,background index". A line that is too short or not a
				// number makes this throw.
				string[] array = this.list[num - 1].Split(',');
				string tex = ViewController.BG_PATH[int.Parse(array[1])];
				GameObject gameObject = Game.NewSprite(170 + 240 * j, 148 + 150 * i, "gal_lock", 30f).gameObject;
				imageSprite.Add(gameObject);
				int flag = int.Parse(array[0]);
				if (SaveData.GetFlag(FlagType.Global, flag))
				{
					// Thumbnail names use two digits: num=7 gives "albumTmb_07". Numbers of 100 or
					// more would not fit this pattern.
					Button btn = Game.NewButton(170 + 240 * j, 148 + 150 * i, "thumb/albumTmb_" + num / 10 + string.Empty + num % 10, 35f, null, true);
					btn.OnClicked = delegate
					{
						if (!(bg != null))
						{
							bg = Game.NewButton(0f, 0f, tex, 80f, null, false);
							key.target = bg.gameObject;
							key.SetCursor(bg.gameObject);
							// Closing the image returns the cursor to the thumbnail it was opened
							// from.
							bg.OnClicked = delegate
							{
								key.target = btn.gameObject;
								key.SetCursor(btn.gameObject);
								if (bg != null)
								{
									UnityEngine.Object.Destroy(bg.gameObject);
								}
								bg = null;
							};
						}
					};
					buttons.Add(btn);
					if (key.target == null)
					{
						key.FirstTarget = btn.gameObject;
					}
					imageSprite.Add(btn.gameObject);
				}
				num++;
				// Stops when the gallery lines run out, so the last page can be partly filled.
				if (num > this.list.Length)
				{
					break;
				}
			}
			if (num > this.list.Length)
			{
				break;
			}
		}
		if (tama != null)
		{
			iTween.MoveTo(tama, tama.Pos3(370 + 80 * page, 650f), 1f / 3f);
		}
		buttons.AddRange(pageButton);
		KeyInput.SetAutoOrder(buttons.ToArray(), 1f, 10f, 200f, 200f);
		// Locked pages have no thumbnails, so the first page button is picked then.
		key.FirstTarget = buttons[0].gameObject;
		// Frees textures of the thumbnails destroyed above.
		Resources.UnloadUnusedAssets();
	}
}
