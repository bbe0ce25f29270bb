using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Start, language, splash, title, reading, reading modes, backlog.
public class ReadingJobTests
{
	static readonly string[] S = GameDriver.Script("scenario01_start");

	// The arguments of the script command on line i.
	static string[] Args(int i) => S[i].Substring(S[i].IndexOf('(') + 1).TrimEnd(')').Split(',');

	static string Shown() => GameObject.Find("MainScene/Message").GetComponentsInChildren<TextMesh>(true)[0].text;

	static void Enter(GameDriver game)
	{
		game.Key(KeyCode.Return);
		game.Wait(0.35f);
	}

	[Fact]
	public void Start()
	{
		TextWriter err = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			using (var game = new GameDriver())
			{
				game.WaitScene("LanguageSelectScene");
				Assert.Contains("drm error", log.ToString());
				foreach (string name in new[] { "Main Camera", "StaticViewController", "SoundController", "FadeSprite" })
				{
					Assert.NotNull(GameObject.Find(name));
				}
				Assert.True(game.Has("ls_jp_off") && game.Has("ZH/ui/ls_zh_off"));
			}
		}
		finally
		{
			Console.SetError(err);
		}
	}

	[Fact]
	public void LanguageChoice()
	{
		string file = Path.Combine("LANGUAGE", GameInitialize.LangDataName), saved;
		using (var game = new GameDriver())
		{
			game.WaitScene("LanguageSelectScene");
			game.Click(455, 465);
			game.Wait(1);
			Assert.Equal("LanguageSelectScene", game.Scene);
			Assert.False(game.Has("ZH/ui/ls_stz_off"));
			game.Click("ZH/ui/ls_zh_off");
			Assert.Equal("ZH/ui/ls_zh_on", game.Button("ZH/ui/ls_zh_off").NormalImageName);
			game.Click("ZH/ui/ls_stz_off");
			Assert.True(game.Has("loading"));
			game.WaitScene("SplashScene");
			Assert.Equal(GameInitialize.Language.en, GameInitialize.Lang);
			saved = File.ReadAllText(Path.Combine(game.Data, file));
			Assert.Contains("english", saved);
		}
		// The next start preselects the saved choice; the player switches to Japanese.
		using (var game = new GameDriver(dir => { Directory.CreateDirectory(Path.Combine(dir, "LANGUAGE")); File.WriteAllText(Path.Combine(dir, file), saved); }))
		{
			game.WaitScene("LanguageSelectScene");
			Assert.Equal("ZH/ui/ls_zh_on", game.Button("ZH/ui/ls_zh_off").NormalImageName);
			game.Click("ls_jp_off");
			Assert.Equal("ls_jp_on", game.Button("ls_jp_off").NormalImageName);
			game.Click("ls_stj_off");
			game.WaitScene("SplashScene");
			Assert.Equal(GameInitialize.Language.ja, GameInitialize.Lang);
			Assert.Contains("japanese", File.ReadAllText(Path.Combine(game.Data, file)));
		}
	}

	[Fact]
	public void BootSplash()
	{
		using (var game = new GameDriver())
		{
			game.WaitScene("LanguageSelectScene");
			game.Click("ZH/ui/ls_zh_off");
			game.Click("ZH/ui/ls_stz_off");
			game.WaitScene("SplashScene");
			foreach (string logo in new[] { "logo_large", "norrelor_logo_thicker_outline", "madewithunity-logo-rgb" })
			{
				Assert.True(game.WaitFor(() => game.Has(logo), 4f), logo + " in");
				Assert.True(game.WaitFor(() => !game.Has(logo), 4f), logo + " out");
			}
			Assert.True(game.WaitFor(() => GameObject.Find("VideoPlayer") != null, 2f));
			Assert.True(File.Exists(Path.Combine(game.Data, "savedata", "common.json")));
			// Keys are taken only after the movie's first second.
			game.Key(KeyCode.Return);
			game.Wait(0.5f);
			Assert.NotNull(GameObject.Find("VideoPlayer"));
			game.Wait(1f);
			game.Key(KeyCode.Return);
			game.WaitScene("TitleScene");
		}
	}

	[Fact]
	public void TitleMenu()
	{
		using (var game = new GameDriver())
		{
			game.ToTitle();
			AudioSource music = GameObject.Find("SoundController/BGMSource").GetComponent<AudioSource>();
			Assert.True(music.isPlaying && music.clip.name == "bgm17");
			Assert.True(game.Has("tb03_gray"));
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.ImageName == "tb03_off");
			// The hidden corner button shows the FPS display, then hides it.
			game.Click(50, 50);
			game.Wait(0.1f);
			Assert.Matches(@"^[0-9.]+ ms \([0-9]+ fps\)$", Assert.Single(Simulation.GuiLabels));
			game.Click(50, 50);
			game.Wait(0.1f);
			Assert.Empty(Simulation.GuiLabels);
			foreach (var (button, scene) in new[] { ("tb02_off", "OptionScene"), ("tb04_off", "EndlistScene") })
			{
				game.Click(button);
				game.WaitScene(scene);
				game.Key(KeyCode.Escape);
				game.WaitScene("TitleScene");
			}
			game.Click("tb05_off");
			game.Wait(0.5f);
			Assert.Contains(StrList.getStr(34), game.Texts);
			game.Click("b03_off");
			game.Wait(0.5f);
			Assert.DoesNotContain(StrList.getStr(34), game.Texts);
			game.Click("tb01_off");
			game.WaitScene("MainScene");
			Assert.NotEqual(0, SaveData.GetLabel(StrList.getChartTitle(0)));
		}
		// Saved data with Extras open (flag 71) and the first chart title read.
		Action<string> saved = dir =>
		{
			SaveData.convertSaveData();
			SaveData.SetFlag(FlagType.Global, 71, true);
			SaveData.PutLabel(StrList.getChartTitle(0), 1);
			SaveData.SaveCommon();
		};
		using (var game = new GameDriver(saved))
		{
			game.ToTitle();
			game.Click("tb03_off");
			game.WaitScene("ExtraScene");
			game.Key(KeyCode.Escape);
			game.WaitScene("TitleScene");
			game.Click("tb01_off");
			game.WaitScene("SaveLoadScene");
			Assert.Equal(SaveLoadScene.Mode.Title, ChartSelectScene.SaveLoadMode);
			Assert.NotNull(GameObject.Find("ChartSelectScene"));
			Assert.False(game.Has("b_save_off"));
			game.Key(KeyCode.Escape);
			game.WaitScene("ChartSelectScene");
			game.Key(KeyCode.Escape);
			game.WaitScene("TitleScene");
			game.Click("tb05_off");
			game.Wait(0.5f);
			game.Click("b02h_off");
			Assert.True(Simulation.Quit);
		}
	}

	[Fact]
	public void ReadingAScenario()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			Assert.True(game.Has("bg/bg001") && game.Has("x00"));
			// Typed at MessageSpeed 2: one character each 0.045 s.
			string first = S[8] + "\n" + S[9] + "\n", part = Shown();
			Assert.True(part.Length > 0 && part.Length < first.Length && first.StartsWith(part), part);
			game.Wait(0.45f);
			Assert.InRange(Shown().Length - part.Length, 9, 11);
			Enter(game);
			Assert.Equal(first, Shown());
			// MesColor(0): the table's white, in channels of 0 to 1.
			Assert.Equal(Color.white, GameObject.Find("MainScene/Message").GetComponentsInChildren<TextMesh>(true)[0].color);
			Enter(game);
			Assert.Contains(Args(13)[0], game.Texts);
			foreach (string image in new[] { "chara/c01", "chara/c01_brow_0", "chara/c01_eye_0", "chara/c01_mouth_0" })
			{
				Assert.True(game.Has(image), image);
			}
			Enter(game);
			Enter(game);
			Assert.Contains(Args(18)[0], game.Texts);
			Assert.True(game.Has("chara/c02"));
			Enter(game);
			Enter(game);
			foreach (string image in new[] { "chara/c01_item_0", "chara/c01_brow_1", "chara/c01_mouth_1", "chara/c01_color_1" })
			{
				Assert.True(game.Has(image), image);
			}
			Enter(game);
			Enter(game);
			game.Wait(1f);
			Assert.Contains(Args(37)[2], game.Texts);
			Button stairs = UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.Text != null && b.Text.GetComponent<TextMesh>().text == Args(37)[1]);
			game.Click(stairs);
			game.Wait(1.5f);
			Enter(game);
			Assert.Equal(S[40] + "\n", Shown());
			Assert.True(SaveData.GetFlag(FlagType.Global, 1) && SaveData.GetFlag(FlagType.Global, 71) && SaveData.GetFlag(FlagType.Local, 10));
			// The label passed on the way makes the next message autosave to slot 20.
			Enter(game);
			game.Wait(1f);
			Assert.Equal(S[50] + "\n", Shown());
			Assert.True(File.Exists(Path.Combine(game.Data, "savedata", "save20.json")));
		}
	}

	[Fact]
	public void ReadingModes()
	{
		// Saved data: the first two messages (MesSta on lines 7 and 14) read, the button-hide option on.
		Action<string> read = dir =>
		{
			SaveData.Common.ButtonHide = true;
			SaveData.convertSaveData();
			SaveData.Read(StrList.getScriptFolder() + "/scenario01_start", 7);
			SaveData.Read(StrList.getScriptFolder() + "/scenario01_start", 14);
			SaveData.SaveCommon();
		};
		using (var game = new GameDriver(read))
		{
			game.NewGame();
			// Skip runs over what was read and stops at the first unread message.
			Assert.Equal("xb02_off", game.Button("xb02_off").NormalImageName);
			game.Click("xb02_off");
			game.Wait(2f);
			Assert.Equal(S[20] + "\n", Shown());
			Assert.Equal("xb02_gray", game.Button("xb02_off").NormalImageName);
			// Hide: a swipe down takes the window and buttons away; a tap brings them back.
			game.Swipe(640, 200, 640, 500);
			Assert.True(game.Has("t03"));
			Assert.False(game.Has("xb12_off") || game.Texts.Contains(S[20] + "\n"));
			game.Click(640, 360);
			Assert.False(game.Has("t03"));
			Assert.True(game.Has("xb12_off") && game.Texts.Contains(S[20] + "\n"));
			// Auto (R1) moves on by itself once the text and the voice have ended, up to the choice.
			game.Key(KeyCode.LeftControl);
			Assert.True(game.WaitFor(() => Shown() == S[30] + "\n", 10f));
			Assert.True(game.WaitFor(() => game.Texts.Contains(Args(37)[1]), 10f));
			// Button hide: the buttons slide down by themselves; the bottom strip brings them back.
			Button menu = game.Button("xb12_off");
			float y = menu.gameObject.Pos3(menu.InitialPos.x, menu.InitialPos.y).y;
			Assert.True(game.WaitFor(() => menu.transform.position.y < y - 90f, 5f));
			game.Click(640, 710);
			Assert.Equal(y, menu.transform.position.y, 1);
		}
	}

	[Fact]
	public void Backlog()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			for (int i = 0; i < 7; i++)
			{
				Enter(game);
			}
			Assert.Equal(S[30] + "\n", Shown());
			game.Key(KeyCode.LeftAlt);
			game.WaitScene("BacklogScene");
			// The messages read so far, with the speaker's name, and a replay button for the voiced one.
			TextMesh first = UnityEngine.Object.FindObjectsOfType<TextMesh>().First(t => t.text == S[8] + "\n" + S[9]);
			Assert.Contains(Args(28)[0] + "\n" + S[30], game.Texts);
			// Each line starts at x 400 of the layout.
			Assert.Equal(400f, first.GetComponent<Renderer>().bounds.min.x + 640f, 1);
			SoundController sound = GameObject.Find("SoundController").GetComponent<SoundController>();
			Assert.False(sound.VoicePlayer.isPlaying);
			game.Click("log_vo_off");
			Assert.True(sound.VoicePlayer.isPlaying);
			float y = first.transform.position.y;
			game.Wheel(-1);
			Assert.NotEqual(y, first.transform.position.y);
			y = first.transform.position.y;
			game.Key(KeyCode.DownArrow);
			Assert.NotEqual(y, first.transform.position.y);
			game.Key(KeyCode.Escape);
			game.WaitScene("MainScene");
			Assert.True(game.Has("xb12_off") && game.Texts.Contains(S[30] + "\n"));
			// A swipe up opens it too; the close button returns to the story.
			game.Swipe(640, 500, 640, 200);
			game.WaitScene("BacklogScene");
			game.Click("b01_off");
			game.WaitScene("MainScene");
			Assert.Equal(S[30] + "\n", Shown());
		}
	}
}
