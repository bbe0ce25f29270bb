using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EndingScene : SceneBase
{
	private Script script = new Script();

	private List<GameObject> MessageBuffer = new List<GameObject>();

	public int messageSpeed = 4;

	public int lineLength;

	public float scroll;

	public override void SceneStart()
	{
		// A black button scaled 80×45 at depth 0 serves as a click target behind the text.
		Button button = Game.NewButton(0f, 0f, "black", 0f, null, true);
		button.Scale(new Vector3(80f, 45f, 1f));
		button.OnClicked = delegate
		{
			// Only the values 4 and 16 switch; any other speed is left as it is.
			if (messageSpeed == 4)
			{
				messageSpeed = 16;
			}
			else if (messageSpeed == 16)
			{
				messageSpeed = 4;
			}
		};
		key.OnSubmitKey = delegate
		{
			button.OnClicked();
		};
		script.LoadFile(StrList.getScriptFolder() + "/credit");
		int row = 0;
		// row counts every script line, comment lines included, so a comment leaves a 64-pixel
		// gap. For example, "A", "//x", "%rB" puts A at 960 and a red B at 1088, with lineLength
		// 192.
		foreach (string data in script.Data)
		{
			GameObject line = null;
			if (!data.StartsWith("//"))
			{
				if (data.StartsWith("%r"))
				{
					string text = data.Substring(2);
					line = Game.NewText(0f, 960 + row * 64, 22, text, 32, new Rect(0f, 960 + row * 64, 1280f, 128f), Color.red, Game.TextAlign.Center);
				}
				else
				{
					line = Game.NewText(0f, 960 + row * 64, 22, data, 32, new Rect(0f, 960 + row * 64, 1280f, 128f), Color.white, Game.TextAlign.Center);
				}
			}
			if (line != null)
			{
				MessageBuffer.Add(line);
			}
			row++;
		}
		lineLength = row * 64;
		base.SceneStart();
	}

	private void Update()
	{
		// Speed 4 moves 200 units per second; speed 16 moves 800.
		float step = Time.deltaTime * 50f * messageSpeed;
		foreach (GameObject item in MessageBuffer)
		{
			item.transform.Translate(new Vector3(0f, step, 0f));
		}
		scroll += step;
		// With lineLength 192, this fires once scroll exceeds 1152.
		if (scroll > lineLength + 960f)
		{
			lineLength = int.MaxValue;
			if (GameInitialize.Lang == GameInitialize.Language.ja)
			{
				Game.NewText(0f, 0f, 22, "(C) 2015-2019 PRIRITEC @n(C) 2015-2019 garbevo", 34, new Rect(0f, 720f, 1280f, 720f), Color.white, Game.TextAlign.Center);
			}
			else
			{
				Game.NewText(0f, 0f, 22, "(C) 2015-2017 PRIRITEC @n(C) 2015-2017 garbevo", 40, new Rect(0f, 720f, 1280f, 720f), Color.white, Game.TextAlign.Center);
			}
			StartCoroutine(Game.Delay(4f, delegate
			{
				// Queued before ReturnScene, so Operate runs at the scene change; it is skipped if
				// no object named "MainScene" or no MainScene component is found.
				AddSceneChangeTask(delegate
				{
					GameObject mainObject = GameObject.Find("MainScene");
					if (mainObject != null)
					{
						MainScene mainScene = mainObject.GetComponent<MainScene>();
						if (mainScene != null)
						{
							mainScene.Operate();
						}
					}
				});
				Game.ReturnScene();
			}));
		}
	}
}
