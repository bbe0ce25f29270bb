/*
 * Shows the story chart as a flowchart of node buttons, where each button opens ChartDetailScene
 * for its script. SceneStart first calls LoadCurrentPoint, which fills the static CurrentPoint and
 * SaveWhiteList tables from text resources once per process. It then adds the back, save and load
 * buttons, and createChart places every unlocked node with its connector sprite while tracking a
 * bounding box. That box is used to shift all chart elements toward the screen centre. The static
 * SaveLoadMode decides whether a save button exists and, unless it is Default, opens SaveLoadScene
 * over the chart on the next frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ChartSelectScene : SceneBase {
	/// <summary>
	/// One label file per chart node, in the same order as SCRIPT_NAME; the index of a file becomes
	/// the chart title index in LoadCurrentPoint.
	/// </summary>
	public static readonly string[] LABEL_FILE = {
		"Clist00",
		"Clist01",
		"Clist02",
		"Clist03",
		"Clist04",
		"Clist05",
		"Clist06",
		"Clist07"
	};

	/// <summary>
	/// The script passed to ChartDetailScene.Create for node i; index i must line up with
	/// LABEL_FILE and with the StrList chart title index i.
	/// </summary>
	public static readonly string[] SCRIPT_NAME = {
		"C00_01",
		"C01_01",
		"C02_01",
		"C03_01",
		"C04_01",
		"C05_01",
		"C06_01",
		"C07_01"
	};

	/// <summary>
	/// Maps a label, taken from the second tab-separated field of a label-file line, to the chart
	/// title of the file it came from; it is static, so every scene instance shares it.
	/// </summary>
	public static Dictionary<string, string> CurrentPoint = new Dictionary<string, string>();

	/// <summary>
	/// Maps the second comma-separated field of each save_whitelist line to its first field; a
	/// repeated key keeps the last line's value.
	/// </summary>
	public static Dictionary<string, string> SaveWhiteList = new Dictionary<string, string>();

	/// <summary>
	/// ex and ey hold the largest right and bottom edges of the placed node buttons, and sx and sy
	/// hold the smallest x and y; createChart resets them and btn widens them.
	/// </summary>
	private float ex;

	private float ey;

	private float sx;

	private float sy;

	private float lx;

	private float ly;

	/// <summary>
	/// Every button and sprite of the chart, so that the centring step in createChart can move them
	/// all together.
	/// </summary>
	private List<SpriteBase> chartElements = new List<SpriteBase>();

	private Button SaveButton;

	private Button LoadButton;

	/// <summary>
	/// Node buttons in placement order; this order feeds keyboard navigation and gives the fallback
	/// first target.
	/// </summary>
	private List<Button> buttonList = new List<Button>();

	private SpriteBase DummyBlack;

	/// <summary>
	/// Title removes the save button and opens the load screen in Title mode; any value other than
	/// Default makes the scene open SaveLoadScene by itself.
	/// </summary>
	public static SaveLoadScene.Mode SaveLoadMode = SaveLoadScene.Mode.Save;

	public override void SceneStart()
	{
		base.SceneStart();
		// Must run before createChart, because btn reads CurrentPoint to find the node that gets
		// the current-position marker.
		LoadCurrentPoint();
		Game.NewSprite(0f, 0f, "menu_back", 0f);
		Button back = Game.NewButton(10f, 10f, "b01_off", 50f, null, true);
		back.OnClicked = delegate
		{
			Game.ReturnScene();
		};
		back.SetPressedImage("b01_on");
		if (SaveLoadMode != SaveLoadScene.Mode.Title)
		{
			SaveButton = Game.NewButton(10f, 500f, "b_save_off", 10f, null, true);
			SaveButton.OnClicked = delegate
			{
				SaveLoadScene.SaveLoadMode = SaveLoadScene.Mode.Save;
				Game.ChangeScene("SaveLoadScene", Game.SceneMode.Overlay);
			};
			SaveButton.SetPressedImage("b_save_on");
			key.ShortcutMenu = SaveButton;
		}
		LoadButton = Game.NewButton(10f, 600f, "b_load_off", 10f, null, true);
		LoadButton.SetPressedImage("b_load_on");
		LoadButton.OnClicked = delegate
		{
			SaveLoadScene.SaveLoadMode = SaveLoadScene.Mode.Load;
			// In Title mode the load screen opens as Title instead of Load.
			if (SaveLoadMode == SaveLoadScene.Mode.Title)
			{
				SaveLoadScene.SaveLoadMode = SaveLoadScene.Mode.Title;
			}
			Game.ChangeScene("SaveLoadScene", Game.SceneMode.Overlay);
		};
		key.ShortcutOption = LoadButton;
		Game.NewSprite(440f, 0f, "l14", 20f);
		createChart();
		KeyInput.SetAutoOrder(buttonList.ToArray(), 1f, 1f, float.MaxValue, float.MaxValue);
		// btn has already pointed FirstTarget at the marked node if there is one; otherwise the
		// first node is used. Node 0 is always created, so buttonList[0] exists.
		if (key.FirstTarget == null)
		{
			key.FirstTarget = buttonList[0].gameObject;
		}
		// Deferred one frame; a scaled black sprite at depth 100 is placed in front while
		// SaveLoadScene opens as an overlay, and a scene change task destroys it.
		StartCoroutine(Game.NextFrame(delegate
		{
			if (SaveLoadMode != SaveLoadScene.Mode.Default)
			{
				DummyBlack = Game.NewSprite(0f, 0f, "black", 100f);
				DummyBlack.Scale(new Vector3(80f, 45f));
				SaveLoadScene.SaveLoadMode = SaveLoadMode;
				Game.ChangeScene("SaveLoadScene", Game.SceneMode.Overlay);
				AddSceneChangeTask(delegate
				{
					if (DummyBlack != null)
					{
						UnityEngine.Object.Destroy(DummyBlack.gameObject);
						DummyBlack = null;
					}
				});
			}
		}));
		// In Title mode SaveButton was never created, so the menu shortcut ends up null.
		key.ShortcutMenu = SaveButton;
		key.ShortcutOption = LoadButton;
		key.ShortcutCancel = back;
	}

	private void Update()
	{
	}

	public static void LoadCurrentPoint()
	{
		// Loads only once; SaveWhiteList is filled in the same pass, so it is skipped as well
		// whenever CurrentPoint already has entries.
		if (CurrentPoint.Count != 0)
		{
			return;
		}
		int chartIndex = 0;
		string[] labelFiles = LABEL_FILE;
		foreach (string path in labelFiles)
		{
			TextAsset textAsset = Resources.Load<TextAsset>(StrList.getScriptFolder() + "/" + path);
			// Lines are split on CRLF only, and empty lines are skipped; each kept line needs at
			// least two tab-separated fields.
			string[] lines = textAsset.text.Split(new string[1]
			{
				"\r\n"
			}, StringSplitOptions.None);
			foreach (string text in lines)
			{
				if (text.Length != 0)
				{
					string[] fields = text.Split('\t');
					// For example, a line "a\tX" in Clist01 maps "X" to getChartTitle(1); a label
					// found in a later file overwrites the earlier mapping.
					CurrentPoint[fields[1]] = StrList.getChartTitle(chartIndex);
				}
			}
			chartIndex++;
		}
		TextAsset textAsset2 = Resources.Load<TextAsset>(StrList.getScriptFolder() + "/save_whitelist");
		string[] whitelistLines = textAsset2.text.Split(new string[1]
		{
			"\r\n"
		}, StringSplitOptions.None);
		foreach (string line in whitelistLines)
		{
			if (line.Length != 0)
			{
				string[] fields = line.Split(',');
				// For example, the line "a,b" stores SaveWhiteList["b"] = "a".
				SaveWhiteList[fields[1]] = fields[0];
			}
		}
	}

	private void createChart()
	{
		// The minimums start at 9999 and the maximums at 0, so the first btn call sets all four.
		sx = 9999f;
		sy = 9999f;
		ex = 0f;
		ey = 0f;
		// Node 0 is always drawn; each other node, with its connector sprite, appears only when
		// SaveData.GetLabel for its chart title is above zero.
		btn(100, 105, StrList.getTitleName(0), SCRIPT_NAME[0], StrList.getChartTitle(0));
		if (SaveData.GetLabel(StrList.getChartTitle(1)) > 0)
		{
			line("cl_00", 260, 185);
			btn(100, 230, StrList.getTitleName(1), SCRIPT_NAME[1], StrList.getChartTitle(1));
		}
		if (SaveData.GetLabel(StrList.getChartTitle(2)) > 0)
		{
			line("cl_01_off", 260, 310);
			btn(100, 355, StrList.getTitleName(2), SCRIPT_NAME[2], StrList.getChartTitle(2));
		}
		if (SaveData.GetLabel(StrList.getChartTitle(3)) > 0)
		{
			line("cl_00", 260, 435);
			btn(100, 480, StrList.getTitleName(3), SCRIPT_NAME[3], StrList.getChartTitle(3));
		}
		if (SaveData.GetLabel(StrList.getChartTitle(4)) > 0)
		{
			line("cl_01", 260, 310);
			btn(480, 355, StrList.getTitleName(4), SCRIPT_NAME[4], StrList.getChartTitle(4));
		}
		if (SaveData.GetLabel(StrList.getChartTitle(5)) > 0)
		{
			line("cl_01_off", 640, 435);
			btn(480, 480, StrList.getTitleName(5), SCRIPT_NAME[5], StrList.getChartTitle(5));
		}
		if (SaveData.GetLabel(StrList.getChartTitle(6)) > 0)
		{
			line("cl_01", 640, 435);
			btn(860, 480, StrList.getTitleName(6), SCRIPT_NAME[6], StrList.getChartTitle(6));
		}
		if (SaveData.GetLabel(StrList.getChartTitle(7)) > 0)
		{
			line("cl_00", 1020, 560);
			btn(860, 605, StrList.getTitleName(7), SCRIPT_NAME[7], StrList.getChartTitle(7));
		}
		// Centres the bounding box: for node 0 alone at x=100 with a width of 320, ex=420, and
		// offsetX=(1280-320)/2-100=380. Only positive offsets are applied, so elements never move
		// left or up, and offsetY is applied as a negative transform y.
		int offsetX = (int)((1280f - (ex - sx)) / 2f - sx);
		int offsetY = (int)((720f - (ey - sy)) / 2f - sy);
		foreach (SpriteBase chartElement in chartElements)
		{
			if (offsetX > 0)
			{
				chartElement.transform.Translate(new Vector3(offsetX, 0f, 0f));
			}
			if (offsetY > 0)
			{
				chartElement.transform.Translate(new Vector3(0f, -offsetY, 0f));
			}
		}
	}

	/// <summary>
	/// Creates a node button at depth 15; clicking it passes SaveLoadMode and the script to
	/// ChartDetailScene and loads that scene additively.
	/// </summary>
	private Button btn(int x, int y, string title, string script, string labelTitle)
	{
		Button button = Game.NewButton(x, y, "chrt_l00_off", 15f, title, true);
		button.OnClicked = delegate
		{
			ChartDetailScene.SaveLoadMode = SaveLoadMode;
			ChartDetailScene.Create(script);
			Game.ChangeScene("ChartDetailScene", Game.SceneMode.Additive);
		};
		buttonList.Add(button);
		chartElements.Add(button);
		string value;
		// The animated marker goes on the node whose chart title matches the slot's last chart
		// label, looked up through CurrentPoint, and that node becomes the first keyboard target.
		if (CurrentPoint.TryGetValue(SaveData.Slot.LastChartLabel, out value) && labelTitle == value)
		{
			SpriteBase spriteBase = Game.NewSprite(x + 165, y - 13, "chrt_nowpoint01", 16f);
			spriteBase.SetAnimation(12, new string[6]
			{
				"chrt_nowpoint01",
				"chrt_nowpoint02",
				"chrt_nowpoint03",
				"chrt_nowpoint04",
				"chrt_nowpoint05",
				"chrt_nowpoint06"
			});
			chartElements.Add(spriteBase);
			key.FirstTarget = button.gameObject;
		}
		// Grows the bounding box to include this button's extent.
		ex = ((x + button.Width() <= ex) ? ex : (x + button.Width()));
		ey = ((y + button.Height() <= ey) ? ey : (y + button.Height()));
		sx = ((x >= sx) ? sx : x);
		sy = ((y >= sy) ? sy : y);
		return button;
	}

	/// <summary>
	/// Places a connector sprite at depth 10 with its top-left corner at (dx, dy), and records it
	/// so that the centring step moves it too.
	/// </summary>
	private void line(string tex, int dx, int dy)
	{
		lx = dx;
		ly = dy;
		SpriteBase spriteBase = Game.NewSprite(lx, ly, tex, 10f);
		chartElements.Add(spriteBase);
		lx += spriteBase.GetComponent<Renderer>().bounds.size.x;
	}
}
