/*
 * Shows a scrollable history of past messages on top of the main scene. SceneStart builds a
 * dimming backdrop and a close button and attaches the Scroll component. ShowLog needs that
 * Scroll, so it must be called after SceneStart. It lays the entries out from top to bottom, adds
 * voice replay buttons and wires wheel and arrow-key navigation. Remove lowers Game.Layer again,
 * tells the main scene the log closed and returns to it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class BacklogScene : SceneBase {

	private class Log
	{
		public GameObject TextSprite;
		public Button VoiceButton;
		public int PosY;
	}

	private List<Log> LogList = new List<Log>();

	private Button close;
	private Button black;

	private MainScene main;

	private int yMin = 0;
	private int yMax;
	private float scrollY;
	private SpriteBase data;

	private int IndexCount;
	
	public override void SceneStart()
	{
		base.SceneStart();
		// Raised here and lowered in Remove, so each opening must be matched by exactly one close.
		++Game.Layer;
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("BacklogScene"));
		black = Game.NewButton (0, 0, "black", 20);
		black.Scale(new Vector3(80,45,1));
		black.gameObject.SetAlpha(0.75F);
		
		close = Game.NewButton (0, 0, "b01_off", 100);
		close.OnClicked = delegate () {
			this.Remove();
		};
		close.SetPressedImage("b01_on");
		
		key.ShortcutCancel = close;

		scroll = gameObject.AddComponent<Scroll>();
	}

	void Update()
	{
	}

	private Scroll scroll;
	
	public void ShowLog(MainScene.BackLog[] list, MainScene main)
	{
		this.main = main;
		// An empty list returns before any input handler is wired, because the code below reads
		// LogList[Count-1] and needs at least one entry.
		if(list.Length <= 0){
			return ;
		}
		int n = 0;
		int index = 0;
		// The layout runs downward from y 80, and each entry takes its text height plus a 120 gap.
		int py = 80;
		foreach(MainScene.BackLog log in list)
		{
			Log entry = new Log();
			LogList.Add(entry);

			int currentPyOld = py;
			string message = log.message.TrimEnd();
			GameObject text = Game.NewText(400, py, 30, message, 28);
			scroll.Add (text);
			int height = (int)text.Height ();
			n++;
			yMax += height;
			py += height;
			entry.TextSprite = text;
			if(string.Empty != log.voice && null != log.voice){
				// Copies the loop index so each click handler reads its own entry instead of the
				// final value of index.
				int count = index;
				// (py + currentPyOld) / 2 is the midpoint of the text just placed; a text at 80
				// with height 56 has midpoint 108, which puts the button at 78.
				Button voiceButton = Game.NewButton(330, (py + currentPyOld) / 2 - 30, "log_vo_off", 30);
				voiceButton.OnClicked = delegate () {
					// The voice value holds two parts separated by '|', which are passed to
					// PlayVoice as its first and second arguments.
					string[] voice = list[count].voice.Split('|');
					int eff = list[count].voiceEffect;
					controller.sound.SoundEffect("Voice", eff);
					SoundController.PlayVoice(voice[0], voice[1],null);
				} ;
				voiceButton.SetPressedImage("log_vo_on");
				scroll.Add(voiceButton);
				entry.VoiceButton = voiceButton;
			}
			
			// Stores the text midpoint, which the arrow-key handler centres on screen.
			entry.PosY = ((py+currentPyOld)/2);
			n++;
			index++;
			py += 120;
			yMax += 120;
		}
		yMax -= 720/2;
		yMin -= 720/2;

		key.OnScroll = delegate (Vector2 cur, Vector2 delta) {
			key.ClearCursor(null);
			scroll.DoScroll(new Vector3(0.0f, -delta.y * SCROLL_FACTOR));
		};
		// Up and Down move IndexCount by one entry, clamped to 0..Count-1. The view then scrolls
		// so that entry's midpoint sits at screen centre (PosY minus 360). The cursor goes to the
		// entry's voice button, or is cleared when it has none.
		key.OnArrowKey = delegate(KeyInput.Direction d) {
			if (d == KeyInput.Direction.Down)
			{
				IndexCount++;
			}
			else if (d == KeyInput.Direction.Up)
			{
				IndexCount--;
			}
			
			if(IndexCount < 0)
			{
				IndexCount = 0;
			}
			else if(IndexCount >= LogList.Count)
			{
				IndexCount = LogList.Count-1;
			}
			
			scrollY = LogList[IndexCount].PosY;
			scrollY -= 720/2;
			scroll.ScrollToPosition(new Vector2(0, scrollY));
			
			if(LogList[IndexCount].VoiceButton != null)
			{
				key.target = LogList[IndexCount].VoiceButton.gameObject;
				key.SetCursor(key.target);
			}
			else
			{
				key.ClearCursor(null);
			}
		};

		
		string date = main.date;
		if(null != main && null != date){
			// Any date other than "other" has its 'd' characters removed, and unless the result is
			// "none" the sprite "data_" plus the result is shown; for example "d12" gives
			// "data_12".
			if("other" != date){
				date = date.Replace("d", string.Empty);
			}
			if("none" != date){
				data = Game.NewSprite(30, 210, "data_" + date, 30);
			}
		}

		// Opens at the newest entry: the view scrolls by -(PosY - 360) so the last midpoint is
		// centred.
		IndexCount = LogList.Count-1;
		scrollY = LogList[IndexCount].PosY;
		scrollY -= 720/2;
		scroll.DoScroll(new Vector3());
		key.SetLayer("UI", 0);
		scroll.SetAutoBounds(new Rect(400, 0, 880, 720), new Rect(0, 500, 0, 500));
		scroll.DoScroll(new Vector3(0, -scrollY, 0));
	}
	
	public void Remove()
	{
		--Game.Layer;
		main.BacklogClosed();
		Game.ReturnScene("MainScene",true);
	}
}
