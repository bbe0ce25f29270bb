/*
 * Builds the title menu. It prepares the default save slot, loads the language-specific animated
 * background under the shared view, shows a license sprite and lays out a row of menu buttons 240
 * units apart at y 495. Those buttons are registered for keyboard order with New Game focused
 * first, and BGM 17 starts both on start and on each reactivation. The Extra button appears only
 * when global flag 71 is set; otherwise a gray sprite that cannot be selected takes its place.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;

public class TitleScene : SceneBase {

	private SpriteBase license;

		#region btn_debug

		static System.Action Ad;
		static System.Action Advocacy;
		static System.Action Hatena;
		static System.Action twitter;
		static System.Action Line;
		static System.Action Mail;

		#endregion


		public override void SceneStart()
    {
		
		UnityEngine.Debug.Log ("タイトル画面");

		SaveData.DefSlot ();

        var buttons = new List<Button>();

        //背景作成
        var backPrefab = new Object();

        if (GameInitialize.Lang==GameInitialize.Language.en)
        {
            backPrefab = Resources.Load("ss/n_back02_en/titleback_Control");
        }
        else
        {
            backPrefab = Resources.Load("ss/n_back02/titleback_Control");
        }

        GameObject back = (GameObject)Object.Instantiate(backPrefab);
        back.transform.parent = SSView.transform;

        if (GameInitialize.Lang == GameInitialize.Language.en)
        {
            // タイトル画面にライセンスを表示
                license = Game.NewSprite(25, 640, "t_license");
        }
        else
        {
            license = Game.NewSprite(365, 640, "t_lisence");
        }

        var menubar = Game.NewSprite(0, 495, "menu_bar", 2);

        //ニューゲーム
        var new_game = Game.NewButton(40, 495, "tb01_off");
        new_game.OnClicked = () => {
            SoundController.StopBGM();
            SoundController.PlaySE(17);
			// チャート選択画面へ
            int label = SaveData.GetLabel( StrList.getChartTitle(0));
            if (label != 0)
			{
                ChartSelectScene.SaveLoadMode = SaveLoadScene.Mode.Title;
                Game.ChangeScene("ChartSelectScene", Game.SceneMode.Additive);
            }
			else
			{
                MainScene.StartMain("scenario01_start", StrList.getChartTitle (0));
			}
        };
        new_game.SetPressedImage("tb01_on");
        buttons.Add(new_game);

        // オプション
        var option = Game.NewButton(280, 495, "tb02_off");
        option.OnClicked = () =>
        {
			Game.ChangeScene ("OptionScene", Game.SceneMode.Additive);
        };
        option.SetPressedImage("tb02_on");
        buttons.Add(option);

        // Without global flag 71 the Extra slot is a plain gray sprite and is left out of the
        // keyboard order.
        if (SaveData.GetFlag( FlagType.Global,71))
        {
            var extra = Game.NewButton(520, 495, "tb03_off");
            extra.OnClicked = () =>
            {
                Game.ChangeScene("ExtraScene", Game.SceneMode.Additive);
            };
            extra.SetPressedImage("tb03_on");
            buttons.Add(extra);
        }
        else
        {
            Game.NewSprite(520, 495, "tb03_gray");
        }

        var endList = Game.NewButton(760, 495, "tb04_off");
        endList.OnClicked = () =>
        {
            Game.ChangeScene("EndlistScene", Game.SceneMode.Single);
        };
        endList.SetPressedImage("tb04_on");
        buttons.Add(endList);

        // ゲームを終了
        var quit = Game.NewButton(1000, 495, "tb05_off");
        quit.OnClicked = () =>
        {
            // Keys are turned off while the dialog is open, and OnRemove turns them back on
            // whichever way it closes.
            key.Enabled = false;
            Dialog dialog = Dialog.NewDialog(StrList.getStr(34), "b02h_on", "b02h_off", "b03_on", "b03_off");
            dialog.OnYes = () =>
            {
                Application.Quit();
            };
            dialog.OnRemove = () =>
            {
                key.Enabled = true;
            };

        };
        quit.SetPressedImage("tb05_on");
        buttons.Add(quit);

        // An invisible 100 by 100 button at the origin on layer 1000 toggles the FPS display on
        // StaticViewController and does nothing if that object is missing.
        var debug = Game.NewEmptyButton(0, 0, 100, 100, 1000);
        debug.OnClicked = () =>
        {
            var staticView = GameObject.Find("StaticViewController");
            if (staticView == null)
            {
                return;
            }
            var fps = staticView.GetComponent<FPSDisplay>();
            if (fps != null)
            {
                Destroy(fps);
            }
            else
            {
                staticView.AddComponent<FPSDisplay>();
            }
        };

		// Keyboard order follows the list: New Game, Option, Extra when unlocked, the ending list
		// and Quit.
		KeyInput.SetAutoOrder (buttons.ToArray (), 1, 1, float.MaxValue, float.MaxValue);
		key.FirstTarget = new_game.gameObject;

		SoundController.PlayBGM (17);
	}

	/// <summary>
	/// Runs the queued scene-change tasks and then restarts the title music when this scene becomes
	/// active again after an additive scene.
	/// </summary>
	public override void SceneActivate()
	{
		base.SceneActivate ();

		SoundController.PlayBGM (17);
	}
}
