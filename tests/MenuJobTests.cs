/*
 * Each test starts a fresh GameDriver, sometimes with flags and labels written first through
 * GameDriver.Saved, then moves between scenes by key presses and by clicks on buttons found by
 * image name, waiting for each scene change before acting. Expected texts come from the game's own
 * script files and from StrList, so the checks compare against the same data the game displays
 * rather than copied strings. Screen content is read back through the driver's Texts and Sprites
 * lists, and saved state through the files under the test's data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// In-game menu, scenario chart, save and load, options, licence pages, extras, end list.
public class MenuJobTests
{
	// Line breaks (written @n in the data) are left out of the comparison.
	static string Flat(string s) => s.Replace("@n", "").Replace("\n", "");

	/// <summary>
	/// True when any visible text contains s once both have their line breaks removed, so a message
	/// wrapped over several lines still matches its source line.
	/// </summary>
	static bool Shows(GameDriver game, string s) => game.Texts.Any(t => Flat(t).Contains(Flat(s)));

	/// <summary>
	/// Polls frames for up to 10 seconds; on failure the message lists the scene and every visible
	/// text, showing what was on screen instead.
	/// </summary>
	static void See(GameDriver game, string s) => Assert.True(game.WaitFor(() => Shows(game, s), 10f), "not shown: " + s + " in " + game.Scene + ": " + string.Join(" | ", game.Texts));

	// The button showing the image that comes first in the given order.
	static Button Pick(string image, Func<Button, float> order) => UnityEngine.Object.FindObjectsOfType<Button>()
		.Where(b => b.ImageName == image).OrderBy(order).First();

	/// <summary>
	/// Reads the common save straight from disk, so a test checks what was written rather than the
	/// in-memory SaveData.
	/// </summary>
	static string Common(GameDriver game) => File.ReadAllText(Path.Combine(game.Data, "savedata", "common.json"));

	[Fact]
	public void MenuClosesJumpsToTheChoiceAndGoesToTheTitle()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			// Indices into s are line numbers of the scenario file, zero-based, as the script
			// runner reads them.
			string[] s = GameDriver.Script("scenario01_start");
			See(game, s[8]);
			// Space opens the menu window over the first message.
			game.Key(KeyCode.Space);
			game.Wait(0.5f);
			Assert.True(game.Has("menu_window"));
			// A tap on the open menu over the chart, log, auto and skip buttons reaches none of them.
			foreach (float x in new[] { 456, 674, 892, 1110 })
			{
				// Each click lands at y 660, one per button position; the asserts below require
				// the menu to stay open and the scene unchanged.
				game.Click(x, 660);
			}
			game.Wait(0.5f);
			Assert.True(game.Scene == "MainScene" && game.Has("menu_window"));
			game.Key(KeyCode.Escape);
			game.Wait(0.5f);
			Assert.False(game.Has("menu_window"));
			// With the menu closed, Return advances the story again, proving the key was not
			// swallowed.
			game.Key(KeyCode.Return);
			See(game, s[15]);

			game.Click("xb12_off");
			game.Wait(0.5f);
			game.Click("menu_b04_off");
			game.Wait(0.5f);
			See(game, StrList.getStr(1));
			game.Click("b02e_off");
			See(game, s[30]);
			game.Wait(2);
			game.Key(KeyCode.Return);
			See(game, s[37].Split('(', ',')[2]);

			game.Click("xb12_off");
			game.Wait(0.5f);
			game.Click("menu_b05_off");
			game.Wait(0.5f);
			game.Click("b02e_off");
			// menu_b05_off with the same confirmation button leaves the story for the title.
			game.WaitScene("TitleScene");
		}
	}

	[Fact]
	public void ChartShowsReadChaptersNodesAndStartsAtANode()
	{
		// The second tab-separated column of each Clist00 line is the label text that Saved marks
		// as read.
		string[] c0 = GameDriver.Script("Clist00").Select(l => l.Split('\t')[1]).ToArray();
		string c1 = GameDriver.Script("Clist01")[0].Split('\t')[1];
		// Global flags 1 and 71 plus three read labels; the third chapter label of Clist00 is left
		// unread.
		using (var game = new GameDriver(GameDriver.Saved(new[] { 1, 71 }, c0[1], c0[2], c1)))
		{
			game.NewGame();
			game.Click("xb05_off");
			game.WaitScene("ChartSelectScene");
			Assert.Equal(2, game.Sprites.Count(i => i == "chrt_l00_off"));
			Assert.True(game.Has("chrt_nowpoint01"));
			Assert.True(Shows(game, StrList.getTitleName(1)));

			// Ordering by the negated y takes the highest of the two chapter buttons.
			game.Click(Pick("chrt_l00_off", b => -b.transform.position.y));
			game.WaitScene("ChartDetailScene");
			foreach (string i in new[] { "chrt_element02", "chrt_element01", "chrt_element05", "chrt_element07", "chrt_element06a", "chrt_element06c", "chrt_element08", "chrt_nowpoint01", "chrt_line02" })
			{
				Assert.True(game.Has(i), i);
			}
			// the unread end node stays hidden, a lock marks the link to it
			Assert.True(Shows(game, c0[1]) && Shows(game, c0[2]) && !Shows(game, c0[3]) && !game.Has("chrt_element03"));

			// Selecting element07 replaces the view with one showing element04 and the Clist01
			// label; element04 switches back.
			game.Click("chrt_element07");
			game.Wait(0.5f);
			Assert.True(game.Has("chrt_element04") && Shows(game, c1) && !game.Has("chrt_element02"));
			game.Click("chrt_element04");
			game.Wait(0.5f);
			Assert.True(game.Has("chrt_element02"));

			game.Click(Pick("chrt_element01", b => b.transform.position.x));
			game.WaitScene("MainScene");
			See(game, GameDriver.Script("scenario01_start")[50]);
		}
	}

	[Fact]
	public void SaveWritesASlotThatLoadBringsBack()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			string[] s = GameDriver.Script("scenario01_start");
			// Each message gets 2 seconds to finish typing before Return, so one press moves to
			// the next message rather than completing the current one.
			foreach (int i in new[] { 8, 15, 20, 30 })
			{
				See(game, s[i]);
				game.Wait(2);
				game.Key(KeyCode.Return);
			}
			game.Wait(1);
			// The second choice, whose bar stands lower: the save is made inside its branch.
			game.Click(Pick("select_bar_off", b => b.transform.position.y));
			See(game, s[44]);
			game.Wait(2);
			game.Click("xb05_off");
			game.WaitScene("ChartSelectScene");
			game.Click("b_save_off");
			game.WaitScene("SaveLoadScene");
			// every text has its shadow copy
			Assert.Equal(19 * 2, game.Texts.Count(t => t == "NO DATA"));
			// The slot whose start position lies nearest y 250; the same expression is used when
			// loading, so both pick the same slot, which the file check shows is slot 1.
			game.Click(Pick("c02_off", b => Math.Abs(b.InitialPos.y - 250)));
			game.Wait(0.5f);
			See(game, StrList.getStr(25));
			game.Click("b02b_off");
			See(game, StrList.getStr(27));
			game.WaitScene("ChartSelectScene");
			Assert.True(File.Exists(Path.Combine(game.Data, "savedata", "save1.json")));

			game.Click("b01_off");
			game.WaitScene("MainScene");
			game.Key(KeyCode.Return);
			See(game, s[55]);
			game.Click("xb05_off");
			game.WaitScene("ChartSelectScene");
			game.Click("b_load_off");
			game.WaitScene("SaveLoadScene");
			// One slot fewer shows NO DATA now that slot 1 holds the save.
			Assert.Equal(18 * 2, game.Texts.Count(t => t == "NO DATA"));
			Assert.Contains(game.Texts, t => Regex.IsMatch(t, @"^\d{4}/\d{2}/\d{2} \d{2}:\d{2}$"));
			string[] white = GameDriver.Script("save_whitelist")[0].Split(',');
			Assert.True(Shows(game, white[0]) && Shows(game, white[1]));
			// The slot preview is compared on its first ten characters with all whitespace removed
			// from the message.
			Assert.True(Shows(game, Regex.Replace(s[44], @"\s", "").Substring(0, 10)));
			game.Click(Pick("c02_off", b => Math.Abs(b.InitialPos.y - 250)));
			game.Wait(0.5f);
			See(game, StrList.getStr(28));
			game.Click("b02a_off");
			game.WaitScene("MainScene");
			See(game, s[44]);
			Assert.False(Shows(game, s[55]));
			// The story goes on down the same branch.
			game.Wait(2);
			game.Key(KeyCode.Return);
			See(game, s[55]);
		}
	}

	[Fact]
	public void OptionsSwitchPagesAndSaveOnLeaving()
	{
		using (var game = new GameDriver())
		{
			game.ToTitle();
			game.Click("tb02_off");
			game.WaitScene("OptionScene");
			// The button is fetched before scrolling because its position is what the loop tests.
			Button skipAll = game.Button("b10_d_on");
			// The row stands below the screen until the cursor brings it up.
			for (int i = 0; i < 10 && skipAll.transform.position.y < -340f; i++)
			{
				game.Key(KeyCode.DownArrow);
				game.Wait(0.3f);
			}
			game.Click(skipAll);
			game.Wait(0.5f);
			Assert.True(game.Has("b10_d_off"));
			// LeftControl and LeftAlt switch option pages; the sprites show which page is up.
			game.Key(KeyCode.LeftControl);
			game.Wait(0.5f);
			Assert.True(game.Has("opt_sou_l02") && !game.Has("opt_sys_l03"));
			game.Key(KeyCode.LeftAlt);
			game.Wait(0.5f);
			Assert.True(game.Has("opt_sys_l03"));
			// The changed option is not yet in common.json while the options stay open; leaving to
			// the title writes it.
			Assert.Contains("\"AllSkip\":false", Common(game));
			game.Key(KeyCode.Escape);
			game.WaitScene("TitleScene");
			Assert.Contains("\"AllSkip\":true", Common(game));
		}
	}

	[Fact]
	public void LicencePagesClampAtBothEnds()
	{
		using (var game = new GameDriver())
		{
			game.ToTitle();
			game.Click("tb02_off");
			game.WaitScene("OptionScene");
			// To the Sound page and back: the System page's rows are made anew.
			game.Key(KeyCode.LeftControl);
			game.Key(KeyCode.LeftAlt);
			for (int i = 0; i < 15; i++)
			{
				game.Key(KeyCode.DownArrow);
			}
			game.Key(KeyCode.Return);
			game.WaitScene("LicenseScene");
			// The options stay hidden under the licence pages, Japanese ones unprefixed.
			Assert.False(game.Has("opt_sys_l03"));
			string p = "license/steam/p";
			// LeftArrow on the first page keeps page 01.
			game.Key(KeyCode.LeftArrow);
			Assert.True(game.Has(p + "01"));
			// Seventeen presses from page 01 stop at the last page, 16.
			for (int i = 0; i < 17; i++)
			{
				game.Key(KeyCode.RightArrow);
			}
			Assert.True(game.Has(p + "16") && !game.Has(p + "01"));
			// ps_p03_off turns back one page.
			game.Click("ps_p03_off");
			Assert.True(game.Has(p + "15"));
			game.Key(KeyCode.Escape);
			game.WaitScene("OptionScene");
		}
	}

	[Fact]
	public void ExtrasShowABodyAndReadItsStory()
	{
		using (var game = new GameDriver(GameDriver.Saved(new[] { 71 })))
		{
			game.ToTitle();
			// With flag 71 saved the extras button is not shown grayed.
			Assert.False(game.Has("tb03_gray"));
			game.Click("tb03_off");
			game.WaitScene("ExtraScene");
			for (int i = 0; i < 5; i++)
			{
				Assert.True(Shows(game, StrList.getExtraTitle(i)));
			}
			// The c04_off button with the lowest start y opens body 0.
			game.Click(Pick("c04_off", b => b.InitialPos.y));
			See(game, StrList.getExtraBody(0));
			game.Click("c03b_off");
			game.WaitScene("MainScene");
			See(game, GameDriver.Script("extra01_haruchie")[3]);
		}
	}

	[Fact]
	public void EndListShowsFlaggedEndsAndJumpsIntoGameover()
	{
		// Range(27, 30) yields the thirty flags 27 to 56, followed by 150 and 160.
		int[] flags = Enumerable.Range(27, 30).Concat(new[] { 150, 160 }).ToArray();
		using (var game = new GameDriver(GameDriver.Saved(flags)))
		{
			game.ToTitle();
			game.Click("tb04_off");
			game.WaitScene("EndlistScene");
			foreach (string i in new[] { "thumb/endTmb_01", "thumb/endTmb_04a", "thumb/end_sp_1", "thumb/end_yet_mini", "b20_off" })
			{
				Assert.True(game.Has(i), i);
			}
			Assert.Equal(27, game.Sprites.Count(i => i == "end_list_icon_off"));

			// The smallest x plus y picks the icon in the layout's top-left corner, whose jump
			// lands on end label 0.
			game.Click(Pick("end_list_icon_off", b => b.InitialPos.x + b.InitialPos.y));
			game.WaitScene("MainScene");
			string[] g = GameDriver.Script("gameover");
			// The message checked is the line two after that end's label in the gameover script.
			See(game, g[Array.IndexOf(g, "#L(" + StrList.getEndlistLabel(0) + ")") + 2]);
			// Up to four Returns, stopping as soon as the scene leaves MainScene, then the end
			// list must come back.
			for (int i = 0; i < 4 && game.Scene == "MainScene"; i++)
			{
				game.Key(KeyCode.Return);
				game.Wait(1);
			}
			game.WaitScene("EndlistScene");
		}
	}
}
