/*
 * Draws a scrollable flowchart of story branches for one script. Create stores that script name
 * statically before the scene starts. SceneStart resets state, builds the chart through
 * createChart, adds back, save and load buttons and centres on the first target. createChart
 * parses a CSV resource into rows of ChartNode and places a button, connector lines and key or
 * lock marks per cell on a 370 by 180 grid, skipping cells whose label is unreached in save data.
 * Clicking a node either rebuilds the chart for a linked script or starts the main scene at that
 * node's label.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChartDetailScene : SceneBase {

	/// <summary>
	/// A negative CenterX means no node has been placed yet; elementNode uses this to choose the
	/// first focus target.
	/// </summary>
	private int CenterX = -1;
	private int CenterY = -1;
	
	private int yMax=int.MaxValue;
	private int yMin=-720/2;	
	private int xMax=int.MaxValue;
	private int xMin=0;

	public float ScrollX = 0;
	public float ScrollY = 0;
	
	private static string script;
	
	private GameObject ChartTitle;

	/// <summary>
	/// In Title mode the save button is omitted and load opens in Title mode.
	/// </summary>
	public static SaveLoadScene.Mode SaveLoadMode = SaveLoadScene.Mode.Save;
	
	private Button SaveButton;
	private Button LoadButton;

	private Scroll scroll;

	private List<Button> ButtonList = new List<Button>();

	/// <summary>
	/// Restores centre and bounds so a chart rebuilt through a next or prev node starts fresh.
	/// </summary>
	private void Reset()
	{
		CenterX = -1;
		CenterY = -1;
		yMin=-720/2;	
		yMax=int.MaxValue;
		xMin=0;
		xMax=int.MaxValue;
		ScrollX = 0;
		ScrollY = 0;
	}

	public override void SceneStart() {
		base.SceneStart();
		scroll = (this.gameObject).AddComponent<Scroll>();
		scroll.scrollSpeed = 1.5f;

		Reset();
		
		// 背景
		Game.NewSprite(0, 0, "menu_back", 0);
		
		createChart();
		
		Button back = Game.NewButton( 10, 10, "b01_off",50);
		back.OnClicked =delegate () {
			Game.ReturnScene("ChartSelectScene",false);
		};
		back.SetPressedImage("b01_on");
		
		if(SaveLoadMode != SaveLoadScene.Mode.Title)
		{
			SaveButton = Game.NewButton(10, 500, "b_save_off",500);
			SaveButton.OnClicked =delegate() {
				SaveLoadScene.SaveLoadMode = SaveLoadScene.Mode.Save;
				Game.ChangeScene("SaveLoadScene", Game.SceneMode.Overlay);
			};
			SaveButton.SetPressedImage("b_save_on");
			key.ShortcutMenu = SaveButton;
		}
		
		
		LoadButton = Game.NewButton(10, 600, "b_load_off", 500);
		LoadButton.SetPressedImage("b_load_on");
		LoadButton.OnClicked = delegate() {
			SaveLoadScene.SaveLoadMode = SaveLoadScene.Mode.Load;
			if(SaveLoadMode == SaveLoadScene.Mode.Title)
			{
				SaveLoadScene.SaveLoadMode = SaveLoadScene.Mode.Title;
			}
			Game.ChangeScene("SaveLoadScene", Game.SceneMode.Overlay);
		};
		key.ShortcutOption = LoadButton;
		
		key.OnScroll = delegate(Vector2 point, Vector2 dif) {
			key.ClearCursor(null);
		};
		key.OnArrowKey = delegate(KeyInput.Direction dir) {
			if (key.target == null)
			{
				return;
			}
			Vector3 keyPos = -key.target.transform.position;
			key.SetCursor(key.target);
			// Each arrow move recentres the scroll on the newly selected target.
			scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
			key.SetCursor(key.target);
		};

		key.ShortcutCancel = back;
		
		scroll.SetAutoBounds(new Rect(0f, 0f, 1280f, 720f), new Rect(1280f / 2f, 720f / 2f, 1280f / 2f, 720f / 2f));
		if(key.FirstTarget != null)
		{
			scroll.CenterToObject(key.FirstTarget.GetComponent<SpriteBase>());
		}
	}
	
	/// <summary>
	/// Maps a script name to a title by its position in ChartSelectScene.SCRIPT_NAME; an unknown
	/// name gives an empty string.
	/// </summary>
	private static string scriptToTitle(string scriptName)
	{
		int n = 0;
		foreach(string s in ChartSelectScene.SCRIPT_NAME){
			if(s == scriptName){
				return StrList.getTitleName(n);
			}
			n++;
		}
		return string.Empty;
	}
	
	public static void Create(string script)
	{
		ChartDetailScene.script = script;
	}

	private void createChart()
	{
		// Destroying the previous title keeps a single title when the chart is rebuilt.
		if(ChartTitle != null)
		{
			Destroy(ChartTitle);
		}
		ChartTitle = new GameObject();
		SpriteBase buf = Game.NewSprite(430, 0, "key_w_00_off", 500);
		buf.transform.parent = ChartTitle.transform;
		GameObject textBuf = Game.NewText(430, 0, 501,
		                                  scriptToTitle(script),
		                                  32,
		                                  new Rect(0, 0, 420, 100),
		                                  Color.white,
		                                  Game.TextAlign.Center);
		textBuf.transform.parent = ChartTitle.transform;
		
		ButtonList.Clear();
		List<List<ChartNode>> rows = loadCSVScript(script);
		int py = 0;
		int px = 0;
		int width = 0;
		foreach (List<ChartNode> row in rows)
		{
			foreach (ChartNode node in row)
			{
				// A cell is hidden only when it has a label whose SaveData value is 0; a cell
				// without a label always counts as visible.
				bool isEmpty=true;
				if(node.label != null)
				{
					if (SaveData.GetLabel(node.label) != 0)
					{
						isEmpty=false;
					}
				}else{
					isEmpty=false;
				}
				if(!isEmpty){
					elementNode(px, py, node.option, node.date, node.script, node.label, node.secret);
				}
				// Because && binds tighter than ||, this passes for visible cells with nonzero
				// next, or for any cell with next 2 to 4. The inner check then still requires a
				// visible cell, and elementLine draws only types 1 to 5.
				if( !isEmpty && node.next != 0 || node.next == 2 || node.next == 3 || node.next == 4)
				{
					if (!isEmpty || (SaveData.GetLabel(node.label) != 0))
					{
						elementLine(px, py, node.next, node.down);
					}
				}
				if(!isEmpty){
					elementKey(px, py, node.key);
				}
				// Cells are 370 wide and rows 180 tall, so the third cell of the second row sits
				// at (740, 180).
				px += 370;
			}
			if(px > width){
				width = px;
			}
			px = 0;
			py += 180;
		}
		yMax=py - 720/2;
		if(width>500){
			xMin = -(width - 500);
		}
		xMax = 640;
		scroll.SetAutoBounds(new Rect(0f, 0f, 1280f, 720f), new Rect(1280f / 2f, 720f / 2f, 1280f / 2f, 720f / 2f));
		// Orders the node buttons for keyboard navigation.
		KeyInput.SetAutoOrder(ButtonList.ToArray(), 1f, 1f, float.MaxValue, float.MaxValue);
	}
	
	private List<List<ChartNode>> loadCSVScript(string path)
	{
		TextAsset scrFile = Resources.Load(StrList.getScriptFolder() + "/" + path) as TextAsset;
		// Rows are split only on CRLF.
		string[] tmp = scrFile.text.Split(new string[]{"\r\n"}, System.StringSplitOptions.None);
		int numLine = 0;
		List<List<ChartNode>> ret = new List<List<ChartNode>>();
		foreach(string str in tmp)
		{
			string[] comma=str.Split(',');
			List<ChartNode> list = new List<ChartNode>();
			int pos = 0;
			bool found = false;
			foreach(string str2 in comma)
			{
				string[] s=str2.Split('|');
				ChartNode data = new ChartNode();
				// Seven fields are date|script|label|key|option|next|secret. The node is also
				// linked as the down neighbour of the cell in the same column of the previous
				// stored row.
				if(s.Length == 7)
				{
					data.date = s[0];
					data.script = s[1];
					data.label = s[2];
					data.key = s[3];
					data.option = s[4];
					data.next = int.Parse(s[5]);
					data.secret = int.Parse(s[6]);
					if(numLine >= 1)
					{
						ChartNode temp = ret[numLine - 1][pos];
						temp.down = data;
					}
					found = true;
				}else if(s.Length == 1 && !found && numLine > 0)
				{
					if (s[0] != string.Empty)
					{
						ChartNode temp = ret[numLine - 1][pos];
						temp.next = int.Parse(s[0]);
						if(numLine >= 1 && pos >= 1 && "blank" == temp.option)
						{
							ChartNode temp2 = ret[numLine - 1][pos - 1];
							temp.label = temp2.label;
						}
					}
				}else if(s.Length == 4)
				{
					data.option = s[0];
					data.script = s[1];
					data.label = s[3];
					found = true;
					if(numLine >= 1)
					{
						ChartNode temp = ret[numLine - 1][pos];
						temp.down = data;
					}
				}else if(s.Length == 1)
				{
					if(found)
					{
						data.option = "blank";
					}
				}
				list.Add(data);
				pos++;
			}
			// Rows without a node are not stored, so rows that only carry next values do not shift
			// the grid, and numLine counts stored rows only.
			if(found)
			{
				ret.Add(list);
				numLine++;
			}
		}
		return ret;
	}
	
	private class ChartNode
	{
		internal string date;
		internal string script;
		internal string label;
		internal string key;
		internal string option;
		internal int next;
		internal int secret;
		internal ChartNode down;
	}
	
	private void elementNode(int px, int py, string option, string date, string script, string label, int secret)
	{
		if(null == script || string.Empty == script){
			return ;
		}
		if(null == date){
			date = string.Empty;
		}
		string o;
		// The button sprite depends on option, and any unlisted option uses element01.
		o = "chrt_element01";

		if(option == "select") {
			o = "chrt_element02";
		} else if(option == "end") {
			o = "chrt_element03";
		} else if(option == "next") {
			o = "chrt_element07";
		} else if(option == "prev") {
			o = "chrt_element04";
		}
		
		
		Button button = Game.NewButton(px, py, o, 15);
		scroll.Add(button);
		button.OnClicked = delegate () {
			// Next and prev rebuild the chart in place for the linked script. Any other option
			// stops BGM, saves common data and then starts the main scene at this label.
			if(option == "next" || option == "prev")
			{
				scroll.Clear();
				Reset();
				ChartDetailScene.script = script;
				key.ClearCursor(null);
				createChart();
				if(key.FirstTarget != null)
				{
					scroll.CenterToObject(key.FirstTarget.GetComponent<SpriteBase>());
				}
			}else{
				SoundController.StopBGM();
				SaveData.SaveCommon(delegate() {
					MainScene.StartMain(script,label);
				});
			}
		};
		// The first node placed becomes the focus target, unless a later node matches
		// LastChartLabel and overrides it.
		if(CenterX < 0)
		{
			CenterX = px + 70;
			CenterY = py + 70;
			key.FirstTarget = button.gameObject;
		}
		
		if(option != "next" && option != "prev")
		{
			SpriteBase ch = Game.NewSprite(px + 130, py + 60, "chrt_greenline", 10);
			scroll.Add(ch);
			GameObject text;
			text = Game.NewText(px + 140, py + 10, 20, date, 22, new Rect(px + 140, py + 10, 300, 25), Color.white, Game.TextAlign.Left);
			scroll.Add(text);
			text = Game.NewText(px + 140, py + 38, 20, label, 25, new Rect(px + 140, py + 10, 300, 25), Color.white, Game.TextAlign.Left);
			scroll.Add(text);
		}
		
		if(null != label && label == SaveData.Slot.LastChartLabel)
		{
			SpriteBase ch = Game.NewSprite(px + 50, py - 13, "chrt_nowpoint01", 16);
			ch.SetAnimation(12, new string[] {
				"chrt_nowpoint01",
				"chrt_nowpoint02",
				"chrt_nowpoint03",
				"chrt_nowpoint04",
				"chrt_nowpoint05",
				"chrt_nowpoint06"
			});
			CenterX = px + 70;
			CenterY = py + 70;
			key.FirstTarget = button.gameObject;
			scroll.Add(ch);
		}
		
		// A secret mark needs secret 1 and global flag 71; its sprite depends on whether the
		// label's value equals StubbornInsistence.
		if(secret == 1 && SaveData.GetFlag(FlagType.Global, 71))
		{
			string mark;
			if(SaveData.GetLabel(label) == (int)ChartDB.Data.SecretTypeEnum.StubbornInsistence)
			{
				mark = "chrt_element09";
			}else
			{
				mark = "chrt_element08";
			}
			SpriteBase ch = Game.NewSprite(px - 10, py - 10, mark, 17);
			scroll.Add(ch);
		}
		ButtonList.Add(button);
	}
	
	private void elementLine(int px, int py, int linkType, ChartNode below)
	{
		// Only link types 1 to 5 are drawn, as sprite "chrt_line0" plus the type.
		if(linkType <= 0 || linkType > 5)
		{
			return ;
		}
		SpriteBase ch = Game.NewSprite(px + 40, py + 140 - 10, "chrt_line0" + linkType, 10);
		scroll.Add(ch);
		
		// An extra marker goes under the line when the cell below has a label that has not been
		// reached.
		if(below != null && below.label != null && SaveData.GetLabel(below.label) == 0){
			ch = Game.NewSprite(px + 40, py + 140 - 10 + 60, "chrt_element05", 9);
			scroll.Add(ch);
		}
		
		switch(linkType)
		{
		case 1:
		case 3:
			break;
		case 2:
		case 4:
		case 5:
			ch = Game.NewSprite(px + 40 + 60, py + 140 - 10, "chrt_line_ex03", 10);
			scroll.Add(ch);
			break;
		}
	}
	
	private void elementKey(int x, int y, string str)
	{
		if(null == str || string.Empty == str){
			return ;
		}
		// The string is a run of 3-character codes, each a letter K or L and two digits; "K03L12"
		// gives key 03 at x+140 and lock 12 at x+190. A length that is not a multiple of 3 draws
		// nothing.
		if(str.Length % 3 != 0)
		{
			return ;
		}
		
		for(int n = 0; n < str.Length / 3; n++)
		{
			string h = str.Substring(n * 3, 3);
			if(h[0] == 'K')
			{
				elementKey(x + 140 + 50 * n, y + 90, "key", int.Parse(h.Substring(1, 2)));
			}
			if(h[0] == 'L')
			{
				elementKey(x + 140 + 50 * n, y + 90, "lock", int.Parse(h.Substring(1, 2)));
			}
		}
	}
	
	private void elementKey(int x, int y, string key, int number)
	{
		if(key == "key")
		{
			SpriteBase ch = Game.NewSprite(x, y, "chrt_element06a", 20);
			scroll.Add(ch);
			// Two digit sprites, tens then units; 12 gives chrt_el1 and chrt_el2.
			ch = Game.NewSprite(x + 11, y + 6, "chrt_el" + number / 10, 21);
			scroll.Add(ch);
			ch = Game.NewSprite(x + 25, y + 6, "chrt_el" + number % 10, 21);
			scroll.Add(ch);
		} else if(key == "lock")
		{
			SpriteBase ch = null;
			// The lock sprite shows whether the global flag with the same number is set.
			if (!SaveData.GetFlag(FlagType.Global, number))
			{
				ch = Game.NewSprite(x, y, "chrt_element06b", 20);
			} else
			{
				ch = Game.NewSprite(x, y, "chrt_element06c", 20);
			}
			scroll.Add(ch);
			ch = Game.NewSprite(x + 11, y + 26, "chrt_el" + number / 10, 21);
			scroll.Add(ch);
			ch = Game.NewSprite(x + 25, y + 26, "chrt_el" + number % 10, 21);
			scroll.Add(ch);
		}
	}
}
