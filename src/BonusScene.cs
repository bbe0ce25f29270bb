/*
 * Plays a rolling text sequence with a voice track. Callers set the static filename, voice name
 * and speed before the scene starts. SceneStart creates one text object per script line, spaced 64
 * apart from y 720, and Update moves them all together at messageSpeed units per second. When the
 * voice ends, a queued task makes MainScene continue and the scene returns.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonusScene : SceneBase {

	public static int messageSpeed=50;
	public static string filename="bonus29";
	public static string VoiceName="bonus29";
	public static string VoiceChara="0";


	public int lineLength=0;

	private List<GameObject> MessageBuffer = new List<GameObject>();

	public override void SceneStart() {
		Button black=Game.NewButton(0,0,"black",0);
		black.Scale(new Vector3(80,45,1));
		// An empty handler on the full-screen backdrop; with the empty submit and cancel handlers,
		// input does nothing while the text rolls.
		black.OnClicked=delegate(){};
		
		key.OnSubmitKey = delegate() {
		};
		
		key.OnCancelKey = delegate() {
		};
		
		
		if(null != filename && !filename.Equals(string.Empty)){

			script.LoadFile(StrList.getScriptFolder() + "/" + filename);

			int n =0;
			foreach(string s in script.Data)
			{
				GameObject buf = null;
				// Lines starting with // make no text but still advance n, which leaves a 64-unit
				// gap.
				if(s.StartsWith("//"))
				{
				}
				else if(s.StartsWith("%r"))
				{
					string text = s.Substring(2);
					
					buf = Game.NewText(200, 720 + n * 64, 22,
					                   text,32,
					                   new Rect(
						0, 960 + n * 64, 1280, 128),
					                   Color.red,
					                   Game.TextAlign.Left) ;
				}
				else
				{
					buf = Game.NewText(200, 720 + n * 64, 22,
					                   s,32,
					                   new Rect(
						0, 960 + n * 64, 1280, 128),
					                   Color.white,
					                   Game.TextAlign.Left) ;
				}
				if(null != buf)
				{
					MessageBuffer.Add(buf);
				}
				n++;
			}
			// Total height of the roll; for example, 30 lines give 1920.
			lineLength = n * 64;
			// Cleared so a later start loads nothing unless a caller sets a new name.
			filename = string.Empty;
		}
		
		
		if(null != VoiceName && !VoiceName.Equals(string.Empty)){
			// When the voice finishes, a task is queued that finds MainScene and calls
			// Operate(null), and then the scene returns. With an empty VoiceName, nothing here
			// ends the scene.
			SoundController.PlayVoice(VoiceName, VoiceChara, delegate () {
				SceneBase.AddSceneChangeTask(delegate() {
					GameObject go = GameObject.Find("MainScene");
					if (go != null) {
						MainScene mainScene = go.GetComponent<MainScene>();
						if (mainScene != null) {
							mainScene.Operate(null);
						}
					}
				});
				Game.ReturnScene(null,false);
			});
		}
		base.SceneStart();
	}

	private Script script = new Script();

	public float scroll = 0;
		
	private void Update(){
		float step = Time.deltaTime * messageSpeed;
		foreach(GameObject go in MessageBuffer)
		{
			go.transform.Translate( new Vector3(0,step,0));
		}
		scroll = scroll + step;
	}
	
}
