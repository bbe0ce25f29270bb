/*
 * A paged image gallery. Each CRLF line of the gallery resource is "flag,bgIndex", and each page
 * shows up to 12 slots in a 3×4 grid starting at entry page*12+1. A locked slot shows gal_lock,
 * while an unlocked slot gets a thumbnail button that opens the full image as the bg button. While
 * bg is not null, every other input is ignored, and clicking bg closes it and puts the cursor back
 * on the thumbnail. Page buttons, the previous and next buttons and flicks change the page, and
 * the tama marker slides to the current page button.
 */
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
		Button back = Game.NewButton(10f, 10f, "b01_off", 50f, null, true);
		back.OnClicked = delegate
		{
			// Ignored while a full image is open.
			if (!(bg != null))
			{
				Game.ChangeScene("TitleScene", Game.SceneMode.Single);
			}
		};
		back.SetPressedImage("b01_on");
		Button endlist = Game.NewButton(1050f, 10f, "b21_off", 50f, null, true);
		endlist.OnClicked = delegate
		{
			if (!(bg != null))
			{
				Game.ChangeScene("EndlistScene", Game.SceneMode.Single);
			}
		};
		endlist.SetPressedImage("b21_on");
		TextAsset textAsset = Resources.Load<TextAsset>(StrList.getScriptFolder() + "/gallery");
		list = textAsset.text.Split(new string[1]
		{
			"\r\n"
		}, StringSplitOptions.None);
		for (int i = 0; i < PAGE_MAX; i++)
		{
			// Copies i so that each closure keeps its own page number.
			int p = i;
			// Page buttons sit at x=370+80*i, the same spot ChangePage moves tama to.
			Button pageBtn = Game.NewButton(370 + 80 * i, 650f, "p02", 30f, null, true);
			pageBtn.OnClicked = delegate
			{
				if (!(bg != null))
				{
					page = p;
					ChangePage();
				}
			};
			pageButton[i] = pageBtn;
		}
		tama = Game.NewSprite(370f, 650f, "p01", 31f).gameObject;
		Button prevPage = null;
		Button nextPage = null;
		prevPage = Game.NewButton(260f, 650f, "ps_p03_off", 30f, null, true);
		prevPage.SetPressedImage("ps_p03_on");
		nextPage = Game.NewButton(930f, 650f, "ps_p04_off", 30f, null, true);
		nextPage.SetPressedImage("ps_p04_on");
		if (prevPage != null)
		{
			// The previous and next buttons call key.OnFlick when clicked, so they use the handler
			// assigned below.
			prevPage.OnClicked = delegate
			{
				key.OnFlick(KeyInput.Direction.Right, 1);
			};
			nextPage.OnClicked = delegate
			{
				key.OnFlick(KeyInput.Direction.Left, 1);
			};
		}
		spriteBase = Game.NewSprite(440f, 10f, "l11", 50f);
		key.ShortcutL1 = prevPage;
		key.ShortcutR1 = nextPage;
		key.ShortcutCancel = back;
		key.ShortcutMenu = endlist;
		key.OnFlick = delegate(KeyInput.Direction dir, int count)
		{
			if (!(bg != null))
			{
				// A right flick goes back and a left flick goes forward, limited to pages 0
				// through 6, the bounds that match PAGE_MAX.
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

	private void ChangePage()
	{
		// The page cannot change while a full image is open.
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
		// For example, page 1 covers entries 13 to 24, which are list indices 12 to 23.
		int entry = 1 + page * 12;
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				// fields[0] is a global flag number and fields[1] is an index into
				// ViewController.BG_PATH; a lock sprite is drawn for every slot, with any
				// thumbnail on top at depth 35.
				string[] fields = this.list[entry - 1].Split(',');
				string tex = ViewController.BG_PATH[int.Parse(fields[1])];
				GameObject gameObject = Game.NewSprite(170 + 240 * j, 148 + 150 * i, "gal_lock", 30f).gameObject;
				imageSprite.Add(gameObject);
				int flag = int.Parse(fields[0]);
				if (SaveData.GetFlag(FlagType.Global, flag))
				{
					// Thumbnail names use two digits: entry=7 gives "albumTmb_07". Numbers of 100 or
					// more would not fit this pattern.
					Button btn = Game.NewButton(170 + 240 * j, 148 + 150 * i, "thumb/albumTmb_" + entry / 10 + string.Empty + entry % 10, 35f, null, true);
					btn.OnClicked = delegate
					{
						if (!(bg != null))
						{
							bg = Game.NewButton(0f, 0f, tex, 80f, null, false);
							key.target = bg.gameObject;
							key.SetCursor(bg.gameObject);
							bg.OnClicked = delegate
							{
								// Closing the image puts the cursor back on the thumbnail that
								// opened it.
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
				entry++;
				// Stops when the list runs out, so the last page may be only partly filled.
				if (entry > this.list.Length)
				{
					break;
				}
			}
			if (entry > this.list.Length)
			{
				break;
			}
		}
		if (tama != null)
		{
			// tama slides to the current page button in a third of a second.
			iTween.MoveTo(tama, tama.Pos3(370 + 80 * page, 650f), 1f / 3f);
		}
		// Page buttons go after the thumbnails, so buttons[0] is the first unlocked thumbnail, or
		// page button 0 when none is unlocked.
		buttons.AddRange(pageButton);
		KeyInput.SetAutoOrder(buttons.ToArray(), 1f, 10f, 200f, 200f);
		key.FirstTarget = buttons[0].gameObject;
		// Frees assets no longer referenced after the old sprites are destroyed.
		Resources.UnloadUnusedAssets();
	}
}
