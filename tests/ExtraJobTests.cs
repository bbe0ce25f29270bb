using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ExtraJobTests
{
	/// <summary>
	/// Returns every button whose ImageName matches, in the order FindObjectsOfType gives them.
	/// Tests index into this array, as in rows[1], so they depend on that order.
	/// </summary>
	static Button[] Buttons(string image) => UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.ImageName == image).ToArray();

	// Reads on as the player does: Enter, or a click on the first open choice, until the scene is reached.
	static void ReadTo(GameDriver game, string scene)
	{
		// The loop is capped at 200 rounds of 0.4 s, about 80 s of game time. WaitScene runs after
		// it either way.
		for (int i = 0; i < 200 && game.Scene != scene; i++)
		{
			// Only an enabled choice bar is clicked; while there is none, Enter moves the text on.
			Button choice = Buttons("select_bar_off").FirstOrDefault(b => b.Enabled);
			if (choice != null)
			{
				game.Click(choice);
			}
			else
			{
				game.Key(KeyCode.Return);
			}
			game.Wait(0.4f);
		}
		game.WaitScene(scene);
	}

	[Fact]
	public void GalleryShowsUnlockedThumbnailsAndPictures()
	{
		using (var game = new GameDriver(GameDriver.Saved(new[] { 160, 172 })))
		{
			game.ToTitle();
			game.Click("tb04_off");
			game.WaitScene("EndlistScene");
			game.Click("b20_off");
			game.WaitScene("GalleryScene");
			Assert.True(game.Has("thumb/albumTmb_01"));
			Assert.False(game.Has("thumb/albumTmb_02"));
			Assert.Single(game.Sprites, s => s.StartsWith("thumb/"));
			game.Click("thumb/albumTmb_01");
			game.Wait(0.5f);
			// Finds the picture the way the game does: the second comma field of the first gallery
			// script line indexes BG_PATH, so a line "x,5" picks BG_PATH[5].
			string picture = ViewController.BG_PATH[int.Parse(GameDriver.Script("gallery")[0].Split(',')[1])];
			Assert.True(game.Has(picture));
			game.Click(game.Button(picture));
			game.Wait(0.5f);
			Assert.False(game.Has(picture));
			// The next page starts at thumbnail 13 while page one started at 01, so a page holds
			// twelve.
			game.Key(KeyCode.LeftControl);
			game.Wait(0.5f);
			Assert.True(game.Has("thumb/albumTmb_13"));
			Assert.False(game.Has("thumb/albumTmb_01"));
			game.Click(Buttons("p02")[0]);
			game.Wait(0.5f);
			Assert.True(game.Has("thumb/albumTmb_01"));
			// A flick to the left and a little down turns to the next page.
			game.Swipe(900, 300, 600, 400);
			game.Wait(0.5f);
			Assert.True(game.Has("thumb/albumTmb_13"));
		}
	}

	[Fact]
	public void KeyListShowsOwnedKeysOnly()
	{
		using (var game = new GameDriver(GameDriver.Saved(new[] { 1 })))
		{
			game.NewGame();
			game.Wait(1);
			game.Click("xb12_off");
			game.Wait(0.5f);
			game.Click("menu_b01_off");
			game.WaitScene("KeylistScene");
			// Field 1 of an owned key's line is on screen from the start. Field 2 shows only after
			// that key's row is clicked, and never for the row of a key that is not owned.
			string[][] keys = GameDriver.Script("keylist").Select(l => l.Split(',')).ToArray();
			Assert.Contains(keys[0][1], game.Texts);
			Assert.DoesNotContain(keys[1][1], game.Texts);
			Assert.Equal(19, game.Sprites.Count(s => s == "select_e01"));
			Button[] rows = Buttons("c04_off");
			game.Click(rows[1]);
			Assert.DoesNotContain(keys[1][2], game.Texts);
			game.Click(rows[0]);
			Assert.Contains(keys[0][2], game.Texts);
			game.Key(KeyCode.Escape);
			game.WaitScene("MainScene");
		}
	}

	[Fact]
	public void SummaryDrawsEachChapterFromArasuji()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			game.Wait(1);
			game.Click("xb12_off");
			game.Wait(0.5f);
			game.Click("menu_b02_off");
			game.WaitScene("SummaryScene");
			Assert.Equal(12, Buttons("ctb_n_off").Length);
			// Only lines with more than 9 fields count. Field 1 picks the chapter, and field 3 and
			// the part of field 9 before a colon complete the ch_ic_ and ch_lg_ names, so a field
			// 9 of "4:x" gives ch_lg_4.
			string[][] rows = GameDriver.Script("arasuji").Select(l => l.Split(',')).Where(r => r.Length > 9).ToArray();
			Assert.Equal(rows.Count(r => r[1] == "1"), game.Sprites.Count(s => s == "chart_box_off"));
			Assert.True(game.Has("ch_ic_" + rows[0][3]) && game.Has("ch_lg_" + rows[0][9].Split(':')[0]));
			// Tab index 2 is the third chapter, so the box count must now match the lines whose
			// field 1 is "3".
			game.Click(Buttons("ctb_n_off")[2]);
			game.Wait(0.5f);
			Assert.Equal(rows.Count(r => r[1] == "3"), game.Sprites.Count(s => s == "chart_box_off"));
			Assert.True(game.Has("ctb_n_on"));
			game.Click("b01_off");
			game.WaitScene("MainScene");
		}
	}

	[Fact]
	public void CreditsRollFasterOnEnterThenTheStoryGoesOn()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			ReadTo(game, "EndingScene");
			// The credit line at index 1, without its first two characters, is the text on screen,
			// and it is drawn red.
			string first = GameDriver.Script("credit")[1].Substring(2);
			TextMesh line = UnityEngine.Object.FindObjectsOfType<TextMesh>().First(t => t.text == first);
			Assert.Equal(Color.red, line.color);
			float y = line.transform.position.y;
			game.Wait(1);
			float slow = line.transform.position.y - y;
			// Before Enter the line rises more than 100 units in a second; after Enter it must
			// rise more than three times as far.
			Assert.True(slow > 100);
			game.Key(KeyCode.Return);
			y = line.transform.position.y;
			game.Wait(1);
			Assert.True(line.transform.position.y - y > 3 * slow);
			Assert.True(game.WaitFor(() => game.Texts.Any(t => t.StartsWith("(C)")), 3));
			Assert.Equal("EndingScene", game.Scene);
			game.WaitScene("MainScene", 6);
			ReadTo(game, "BonusScene");
		}
	}

	[Fact]
	public void BonusScrollsWhileTheVoicePlaysThenTheStoryGoesOn()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			ReadTo(game, "BonusScene");
			string[] lines = GameDriver.Script("bonus29");
			TextMesh line = UnityEngine.Object.FindObjectsOfType<TextMesh>().First(t => t.text == lines[2]);
			float y = line.transform.position.y;
			game.Key(KeyCode.Return);
			game.Wait(2);
			Assert.Equal("BonusScene", game.Scene);
			// In 2 s the line rises 90 to 110 units, about 50 a second, and the scene is still on.
			Assert.InRange(line.transform.position.y - y, 90, 110);
			game.WaitScene("MainScene", 5);
			// This is the last line of scenario01_start that is not empty and does not start with
			// #; it must appear once the story resumes.
			string last = GameDriver.Script("scenario01_start").Last(l => l.Length > 0 && l[0] != '#');
			Assert.True(game.WaitFor(() => game.Texts.Any(t => t.Contains(last)), 3));
		}
	}

	[Fact]
	public void ToastsShowOneAtATime()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			game.Wait(1);
			game.Click("xb05_off");
			game.WaitScene("ChartSelectScene");
			string saved = StrList.getStr(27);
			// shown needs exactly one Toast object with the saved text on screen; none needs no
			// Toast and no such text.
			Func<bool> shown = () => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "Toast") == 1 && game.Texts.Contains(saved);
			Func<bool> none = () => UnityEngine.Object.FindObjectsOfType<Transform>().All(t => t.name != "Toast") && !game.Texts.Contains(saved);
			for (int slot = 1; slot <= 2; slot++)
			{
				game.Click("b_save_off");
				// The click waits for SceneChangeLock to clear, so it is not made while the scene
				// is still changing.
				Assert.True(game.WaitFor(() => game.Scene == "SaveLoadScene" && !Game.SceneChangeLock, 2));
				game.Click(Buttons("c02_off")[slot]);
				game.Click("b02b_off");
				Assert.True(game.WaitFor(() => game.Scene == "ChartSelectScene" && !Game.SceneChangeLock, 2));
				Assert.True(shown());
			}
			// Two saves give two toasts in turn: the first goes within 3 s, the second shows
			// within 1 s and goes within 3 s, and no third follows.
			Assert.True(game.WaitFor(none, 3) && game.WaitFor(shown, 1) && game.WaitFor(none, 3));
			Assert.False(game.WaitFor(shown, 1));
		}
	}

	[Fact]
	public void UtilitiesWorkInTheGame()
	{
		// Anything written to standard error is captured and restored in finally; after the driver
		// is disposed it must hold no "Error:".
		var log = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(log);
		try
		{
			using (var game = new GameDriver())
			{
				game.ToTitle();

				Script.KanjiScript();
				string[] kanji = File.ReadAllText(Path.Combine(game.Data, "kanji.txt")).Split('\n').Where(l => !l.StartsWith("#Mes")).ToArray();
				string all = string.Concat(kanji);
				Assert.All(kanji, l => Assert.True(l.Length <= 20));
				Assert.Equal(all.Length, all.Distinct().Count());
				Assert.All(GameDriver.Script("scenario01_start")[8].Where(c => c > '~'), c => Assert.Contains(c, all));
				Assert.DoesNotContain('#', all);

				string b64 = null;
				GameObject target = game.Button("tb01_off").gameObject;
				Vector3 at = target.transform.position;
				Game.Mono.StartCoroutine(Game.TakeScreenshot(target, "shot", s => b64 = s));
				game.Wait(0.1f);
				byte[] jpg = File.ReadAllBytes(Path.Combine(game.Data, "savedata", "shot.jpg"));
				// FF D8 is the start-of-image marker of every JPEG. The callback gets the Base64
				// of the same file, and the target must be back where it was.
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2));
				Assert.Equal(Convert.ToBase64String(jpg), b64);
				Assert.Equal(at, target.transform.position);

				game.Click("tb01_off");
				game.WaitScene("MainScene");
				for (int i = 0; i < 6; i++)
				{
					game.Key(KeyCode.Return);
					game.Wait(0.5f);
				}
				FollowFade[] parts = UnityEngine.Object.FindObjectsOfType<FollowFade>();
				Assert.True(parts.Length >= 3);
				// Each FollowFade part matches its parent's colour; the first one's alpha is about
				// 0.8.
				Assert.All(parts, f => Assert.Equal(f.transform.parent.gameObject.GetColor(), f.gameObject.GetColor()));
				Assert.InRange(parts[0].gameObject.GetAlpha(), 0.79f, 0.81f);
				Assert.All(UnityEngine.Object.FindObjectsOfType<FontManagement>(), f => Assert.Same(f.GetComponent<TextMesh>().font, f.font));
				Assert.NotNull(Camera.main.GetComponent<CameraScript>());

				Transform move = new GameObject().AddComponent<MoveSample>().transform;
				Transform rotate = new GameObject().AddComponent<RotateSample>().transform;
				new GameObject().AddComponent<SampleInfo>();
				float far = 0, turn = 0;
				// 240 waits of 1/60 s give 4 s of game time.
				for (int i = 0; i < 240; i++)
				{
					game.Wait(1 / 60f);
					far = Math.Max(far, move.position.x);
					// A rotation of angle θ has |w| = cos(θ/2), so acos(|w|)·360/π is θ in
					// degrees; w ≈ 0.707 gives 90.
					turn = Math.Max(turn, (float)(Math.Acos(Math.Abs(rotate.rotation.w)) * 360 / Math.PI));
				}
				Assert.InRange(far, 1.99f, 2.01f);
				Assert.InRange(turn, 90f, 110f);
				// The mover must have turned back from its peak near x = 2.
				Assert.True(move.position.x < 1.9f);
				// GuiLabels holds the labels of the last OnGUI pass only.
				Assert.Equal(3, Simulation.GuiLabels.Count);
			}
		}
		finally
		{
			Console.SetError(stderr);
		}
		Assert.DoesNotContain("Error:", log.ToString());
	}
}
