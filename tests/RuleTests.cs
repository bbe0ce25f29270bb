/*
 * SaveData file round trips, script runner branching and choices, key and mouse input rules, data
 * parsing, scrolling, BGM fades and the option slider are checked one rule at a time rather than
 * through a full play-through. Nested classes group the facts; some build a GameDriver for a live
 * scene, others set Application.dataPath and call static code with no scene at all. Get and Call
 * reach private instance fields and methods by reflection, and Press changes one key and runs a
 * single frame so the game sees the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, grouped by part, called on the game's own classes.
public class RuleTests
{
	/// <summary>
	/// Static is left out, so Get and Call find only instance members; NonPublic lets them reach
	/// private ones.
	/// </summary>
	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	/// <summary>
	/// GetField returns null for an unknown name, so a misspelt field ends in a
	/// NullReferenceException.
	/// </summary>
	static object Get(object o, string f) => o.GetType().GetField(f, All).GetValue(o);

	static object Call(object o, string m, params object[] a) => o.GetType().GetMethod(m, All).Invoke(o, a);

	/// <summary>
	/// A key change only takes effect on the next frame, so each call is exactly one frame with the
	/// key held or released.
	/// </summary>
	static void Press(KeyCode k, bool down)
	{
		Simulation.SetKey(k, down);
		Simulation.Step();
	}

	public class SaveDataRules
	{
		[Fact]
		public void SlotAndCommonRoundTripThroughTheFiles()
		{
			// A unique folder per run so no other test shares these files.
			string dir = Path.Combine(Path.GetTempPath(), "vn-rule-" + Guid.NewGuid().ToString("N"));
			Simulation.Reset();
			Application.dataPath = GameDriver.Src;
			Application.persistentDataPath = dir;
			try
			{
				// Initialize followed by convertSaveData starts from empty in-memory data before
				// anything is set.
				SaveData.Initialize();
				SaveData.convertSaveData();
				SaveData.SetFlag(FlagType.Global, 5, true);
				SaveData.SetFlag(FlagType.Global, 6, false);
				SaveData.SetFlag(FlagType.Local, 7, true);
				// A label put twice keeps the larger value whatever the order: both A and B load
				// back as 2.
				SaveData.PutLabel("A", 1);
				SaveData.PutLabel("A", 2);
				SaveData.PutLabel("B", 2);
				SaveData.PutLabel("B", 1);
				SaveData.Read("c1", 3);
				SaveData.Read("c2", 4);
				SaveData.Common.VoiceVolume[9] = 3;
				SaveData.Common.MessageSpeed = 0;
				SaveData.Slot.ImgItem[2][3] = "#ImgItem(2,3,1)";
				// Two cells of the 10 by 10 grid are set; the loop below checks that every other
				// cell loads as an empty string.
				SaveData.Slot.ImgItem[9][9] = "z";
				SaveData.Slot.ImgBust[1] = "#ImgBust(1,1)";
				SaveData.Slot.LastMes = "preview";
				SaveData.SaveSlot(4);
				SaveData.SaveCommon();

				// Initialize clears memory, so everything asserted below comes back from the files
				// alone.
				SaveData.Initialize();
				SaveData.LoadCommon();
				SaveData.LoadSlot(4);
				Assert.True(SaveData.GetFlag(FlagType.Global, 5));
				Assert.False(SaveData.GetFlag(FlagType.Global, 6));
				Assert.True(SaveData.GetFlag(FlagType.Local, 7));
				Assert.Equal(2, SaveData.GetLabel("A"));
				Assert.Equal(2, SaveData.GetLabel("B"));
				// An unknown label reads as 0.
				Assert.Equal(0, SaveData.GetLabel("C"));
				Assert.True(SaveData.HasRead("c1", 3) && SaveData.HasRead("c2", 4));
				Assert.False(SaveData.HasRead("c1", 4) || SaveData.HasRead("c2", 3));
				Assert.Equal(3, SaveData.Common.VoiceVolume[9]);
				Assert.Equal(0, SaveData.Common.MessageSpeed);
				Assert.Equal("#ImgBust(1,1)", SaveData.Slot.ImgBust[1]);
				for (int i = 0; i < 10; i++)
				{
					for (int j = 0; j < 10; j++)
					{
						string want = i == 2 && j == 3 ? "#ImgItem(2,3,1)" : (i == 9 && j == 9 ? "z" : string.Empty);
						Assert.Equal(want, SaveData.Slot.ImgItem[i][j]);
					}
				}
				Assert.Equal(4, SaveData.Slot.Slot);
				Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d$", SaveData.Slot.DateString);
				Assert.Equal("preview", SaveData.Common.SlotMeta[4].LastMesMeta);
				Assert.Equal(StrList.getStr(2), SaveData.Common.SlotMeta[4].LastSaveLabelMeta);
				Assert.True(SaveData.IsActive(4) && SaveData.IsActive(SaveData.SLOT_SYSTEM_SAVE));
				// Slot 5 was never saved, so it is not active.
				Assert.False(SaveData.IsActive(5));
				// A common file that cannot be written leaves no input locked.
				string common = Path.Combine(GameInitialize.getDataDirectory(), "common.json");
				File.Delete(common);
				// A directory standing at the file's path makes the write throw.
				Directory.CreateDirectory(common);
				Assert.ThrowsAny<Exception>(() => SaveData.SaveCommon());
				Assert.False(KeyInput.AllLock);
			}
			finally
			{
				// Clears the in-memory data again so later tests do not start from this test's
				// flags.
				SaveData.Initialize();
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DeleteAllDataSparesTheLanguageFile()
		{
			using (var game = new GameDriver())
			{
				game.ToTitle();
				// The language file lives under LANGUAGE, outside the data directory that
				// DeleteAllData empties.
				string lang = Path.Combine(game.Data, "LANGUAGE", GameInitialize.LangDataName);
				Assert.True(File.Exists(lang));
				SaveData.SetFlag(FlagType.Global, 71, true);
				SaveData.SaveSlot(3);
				SaveData.SaveCommon();
				Assert.True(SaveData.IsActive(3) && SaveData.IsActive(SaveData.SLOT_SYSTEM_SAVE));
				bool done = false;
				SaveData.DeleteAllData(() => done = true);
				// The callback has already run when DeleteAllData returns.
				Assert.True(done);
				Assert.Empty(Directory.GetFiles(GameInitialize.getDataDirectory()));
				Assert.True(File.Exists(lang));
				// The flag is cleared in memory too, not only on disk.
				Assert.False(SaveData.GetFlag(FlagType.Global, 71));
			}
		}
	}

	public class ScriptRunnerRules
	{
		// Puts the lines in place of the running script and advances the runner from its first line.
		static void Run(MainScene m, params string[] lines)
		{
			((Script)Get(m, "script")).Parse(lines.ToList());
			m.GetType().GetField("Index", All).SetValue(m, -1);
			m.Operate();
		}

		static bool Local(int n) => SaveData.GetFlag(FlagType.Local, n);

		[Fact]
		public void BranchesJumpsComparesAndSavePreview()
		{
			using (var game = new GameDriver())
			{
				MainScene m = game.NewGame();
				game.Wait(1);
				// The reflection array carries the out arguments back: a[1] gets the command name,
				// a[2] its arguments, and a nested pair of parentheses stays inside one argument.
				object[] a = { "#X(a(b),c)", null, null };
				Call(m, "Program", a);
				Assert.Equal("X", a[1]);
				Assert.Equal(new[] { "a(b)", "c" }, (string[])a[2]);
				a = new object[] { "#MesEnd()", null, null };
				Call(m, "Program", a);
				// Empty parentheses give one empty argument, not an empty array.
				Assert.Equal(new[] { "" }, (string[])a[2]);

				string[] lines = {
					"#FlagSON(1)", "#CmpS(1)",
					"#If(==,0)", "#If(==,1)", "#FlagSON(10)", "#Else()", "#FlagSON(11)", "#EndIf()", "#FlagSON(12)",
					"#Else()", "#FlagSON(13)",
					"#If(>=,1)", "#FlagSON(14)", "#Else()", "#If(<=,5)", "#FlagSON(15)", "#EndIf()", "#FlagSON(16)", "#EndIf()",
					"#EndIf()",
					"#CmpC(1)", "#If(2,0)", "#FlagSON(17)", "#EndIf()",
					"#JumpC(1,Far)", "#FlagSON(18)", "#JumpC(0,Far)", "#FlagSON(19)",
					"#L(Far)", "#FlagSON(20)",
					"#MesSta()", "Twelve chars", "and then  more words", "#MesEnd()" };
				// Traced from the expected flags: If(==,0) fails, so its Else sets 13 and the
				// nested block with 10 to 12 is skipped; If(>=,1) holds, setting 14 and skipping
				// its Else with 15 and 16; If(2,0) holds after CmpC(1), setting 17; JumpC(1,Far)
				// falls through to 18, while JumpC(0,Far) jumps over 19 to the label.
				Run(m, lines);
				foreach (int n in new[] { 1, 13, 14, 17, 18, 20 })
				{
					Assert.True(Local(n), "flag " + n + " should be set");
				}
				foreach (int n in new[] { 10, 11, 12, 15, 16, 19 })
				{
					Assert.False(Local(n), "flag " + n + " should not be set");
				}
				Assert.Equal(0, (int)Get(m, "Cmp"));
				m.Save();
				// The preview is the message with whitespace removed, cut to 15 characters:
				// Twelvechars is 11 and andt adds 4.
				Assert.Equal("Twelvecharsandt", SaveData.Slot.LastMes);
				// The saved index points at the MesSta line that opens the current message.
				Assert.Equal(Array.IndexOf(lines, "#MesSta()"), SaveData.Slot.Index);
			}
		}

		[Fact]
		public void AMovieRightAfterAnotherPlaysToo()
		{
			using (var game = new GameDriver())
			{
				MainScene m = game.NewGame();
				game.Wait(1);
				// Two movies back to back: the first click skips the first, the player must still
				// exist for the second, and a second click leads on to the message.
				Run(m, "#Movie(LOOP)", "#Movie(LOOP)", "#MesSta()", "After", "#MesEnd()");
				game.Wait(1.5f);
				game.Click(640, 360);
				game.Wait(1.5f);
				Assert.NotNull(GameObject.Find("VideoPlayer"));
				game.Click(640, 360);
				Assert.True(game.WaitFor(() => game.Texts.Contains("After\n"), 5f), string.Join(" | ", game.Texts));
			}
		}

		[Fact]
		public void SelectLimitedBadgesLocksAndPick()
		{
			using (var game = new GameDriver())
			{
				MainScene m = game.NewGame();
				game.Wait(1);
				SaveData.SetFlag(FlagType.Global, 2, true);
				SaveData.SetFlag(FlagType.Global, 1, true);
				SaveData.SetFlag(FlagType.Global, 150, true);
				// Three options, each with a text, a condition and a badge part; the flags set
				// above decide which are shown, badged or locked.
				Run(m, "#SelectLimited(3,Open@cnow,d2&f5,Badge,f1&f150,Locked,f5)",
					"#If(==,1)", "#FlagSON(30)", "#EndIf()", "#MesSta()", "Go on", "#MesEnd()");
				game.Wait(1.5f);
				List<string> s = game.Sprites;
				Assert.Single(s, "select_e03");
				Assert.Single(s, "select_e01");
				Assert.Single(s, "select_e02_on");
				Assert.Single(s, "select_e02_off");
				Assert.Contains("chrt_el0", s);
				Assert.Contains("chrt_el1", s);
				Assert.Contains("chrt_el5", s);
				Assert.Contains("Open,now", game.Texts);
				Assert.Contains("Badge", game.Texts);
				Assert.DoesNotContain("Locked", game.Texts);
				// Ordered by Y descending, so bars[0] is the top bar and bars[2] the bottom one.
				List<Button> bars = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name == "select_bar_off").OrderByDescending(b => b.Y).ToList();
				Assert.Equal(3, bars.Count);
				// The bottom bar does not take the choice: flag 30 stays clear and all three bars
				// remain.
				game.Click(bars[2]);
				game.Wait(1.5f);
				Assert.False(Local(30));
				Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Button>().Count(b => b.name == "select_bar_off"));
				game.Click(bars[1]);
				game.Wait(1.5f);
				// Choosing the middle bar leaves its index, 1, in Cmp, so If(==,1) sets flag 30
				// and the bars are removed.
				Assert.Equal(1, (int)Get(m, "Cmp"));
				Assert.True(Local(30));
				Assert.Equal(0, UnityEngine.Object.FindObjectsOfType<Button>().Count(b => b.name == "select_bar_off"));
				m.Save();
				// Spaces are removed from the preview, so Go on is stored as Goon.
				Assert.Equal("Goon", SaveData.Slot.LastMes);
			}
		}
	}

	public class KeyInputRules
	{
		[Fact]
		public void AutoOrderPicksTheNearestOnEachSide()
		{
			using (var game = new GameDriver())
			{
				game.WaitScene("LanguageSelectScene");
				// c is in the middle, l and r 300 px to each side, u and d 200 px above and below,
				// rd 150 px right and 100 px down.
				Button c = Game.NewButton(640, 360, "c"), l = Game.NewButton(340, 360, "l"), r = Game.NewButton(940, 360, "r");
				Button u = Game.NewButton(640, 160, "u"), d = Game.NewButton(640, 560, "d"), rd = Game.NewButton(790, 460, "rd");
				Button[] all = { c, l, r, u, d, rd };
				// A preset link is overwritten: SetAutoOrder clears l.Left since nothing lies to
				// its left.
				l.Left = u.gameObject;
				KeyInput.SetAutoOrder(all);
				// Right goes to rd, about 180 px away, not to r straight across at 300 px; smaller
				// layout y counts as up.
				Assert.Equal(new[] { u.gameObject, d.gameObject, l.gameObject, rd.gameObject }, new[] { c.Up, c.Down, c.Left, c.Right });
				Assert.Null(l.Left);
				Assert.Null(u.Up);
				Assert.Equal(c.gameObject, u.Down);
				// With these extra arguments r straight across wins over the diagonal rd.
				KeyInput.SetAutoOrder(all, 1, 1, float.MaxValue, 50);
				Assert.Equal(r.gameObject, c.Right);
				Assert.Equal(d.gameObject, c.Down);
			}
		}

		[Fact]
		public void SubmitAndCancelActOnRelease()
		{
			using (var game = new GameDriver())
			{
				game.WaitScene("LanguageSelectScene");
				KeyInput key = UnityEngine.Object.FindObjectsOfType<LanguageSelectScene>().First().key;
				int submit = 0, cancel = 0, clicked = 0;
				key.OnSubmitKey = () => submit++;
				key.OnCancelKey = () => cancel++;
				Press(KeyCode.Return, true);
				// Nothing fires on the press; the handler runs on release.
				Assert.Equal(0, submit);
				Press(KeyCode.Return, false);
				Assert.Equal(1, submit);
				Press(KeyCode.Escape, true);
				Assert.Equal(0, cancel);
				Press(KeyCode.Escape, false);
				Assert.Equal(1, cancel);
				Button b = Game.NewButton(900, 600, "target", 500);
				b.OnClicked = () => clicked++;
				// With a target set, Return on release clicks the target; submit stays at 1, so
				// the submit handler is not called as well.
				key.target = b.gameObject;
				Press(KeyCode.Return, true);
				Assert.Equal(0, clicked);
				Press(KeyCode.Return, false);
				Assert.Equal(1, clicked);
				game.Wait(0.1f);
				// A further 0.1 s changes no count, so each release fired exactly once.
				Assert.Equal(new[] { 1, 1, 1 }, new[] { submit, cancel, clicked });
			}
		}

		[Fact]
		public void ClickNeedsTheReleaseWithin25Px()
		{
			using (var game = new GameDriver())
			{
				game.WaitScene("LanguageSelectScene");
				Button b = Game.NewEmptyButton(900, 550, 200, 100, 500);
				int clicked = 0, released = 0;
				b.OnClicked = () => clicked++;
				b.OnReleased = () => released++;
				// Press at x 950 and release 20 px away, then 30 px away: both count as releases,
				// only the first as a click.
				foreach (float to in new[] { 970f, 980f })
				{
					// Mouse positions are in screen pixels measured from the bottom, hence the
					// flipped y.
					Simulation.SetMouse(new Vector2(950, Screen.height - 600), true);
					Simulation.Step();
					Simulation.SetMouse(new Vector2(to, Screen.height - 600), false);
					Simulation.Step();
				}
				Assert.Equal(2, released);
				Assert.Equal(1, clicked);
			}
		}
	}

	public class DataRules
	{
		[Fact]
		public void ScriptParseIndexesLabels()
		{
			Application.dataPath = GameDriver.Src;
			Script s = new Script();
			s.Parse(new List<string> { "#L(A)", "text", "#L(B(x))", " #L(C)", "#L(A)" });
			// Every line is kept in Data, label lines included.
			Assert.Equal(5, s.Data.Count);
			// A repeated label maps to its last line, 4, while LabelIndex and LabelTitle keep both
			// occurrences in order.
			Assert.Equal(4, s.LabelList["A"]);
			Assert.Equal(2, s.LabelList["B(x)"]);
			// A line with a leading space is not taken as a label.
			Assert.False(s.LabelList.ContainsKey("C"));
			Assert.Equal(new[] { 0, 2, 4 }, s.LabelIndex);
			Assert.Equal(new[] { "A", "B(x)", "A" }, s.LabelTitle);
			s.LoadFile("script/scenario01_start");
			Assert.Equal("script/scenario01_start", s.FileName);
			Assert.Equal(0, s.LabelIndex[0]);
			// Every line of the real file that starts with #L( is indexed.
			Assert.Equal(s.LabelIndex.Count, s.Data.Count(l => l.StartsWith("#L(")));
		}

		[Fact]
		public void ChartCsvRowsLinksAndBlanks()
		{
			Simulation.Reset();
			Application.dataPath = GameDriver.Src;
			// Language fixed to ja so the result does not depend on what an earlier test left in
			// the static field.
			GameInitialize.Lang = GameInitialize.Language.ja;
			ChartDetailScene scene = new GameObject("ChartDetailScene").AddComponent<ChartDetailScene>();
			// Rows of nodes; each node's down field points at the node in the same column of the
			// next row.
			IList rows = (IList)Call(scene, "loadCSVScript", "C00_01");
			Func<int, int, string, object> node = (i, j, f) => Get(((IList)rows[i])[j], f);
			Assert.Equal(3, rows.Count);
			Assert.Equal("select", node(0, 0, "option"));
			Assert.Equal("blank", node(0, 1, "option"));
			Assert.Equal(2, node(0, 0, "next"));
			Assert.Equal("K01", node(1, 0, "key"));
			Assert.Equal("L01", node(1, 1, "key"));
			Assert.Equal(1, node(1, 1, "secret"));
			Assert.Equal(1, node(1, 0, "next"));
			Assert.Equal(1, node(1, 1, "next"));
			Assert.Equal("end", node(2, 0, "option"));
			Assert.Equal("next", node(2, 1, "option"));
			Assert.Equal("C01_01", node(2, 1, "script"));
			Assert.Same(((IList)rows[2])[0], node(1, 0, "down"));
			Assert.Same(((IList)rows[2])[1], node(1, 1, "down"));
			Assert.Same(((IList)rows[1])[0], node(0, 0, "down"));
		}

		[Fact]
		public void StrListFallbacksAndEnglishQuotes()
		{
			GameInitialize.Language was = GameInitialize.Lang;
			try
			{
				GameInitialize.Lang = GameInitialize.Language.ja;
				Assert.Equal(StrList.str_ja[3], StrList.getStr(3));
				// An index past the table gives an empty string instead of throwing.
				Assert.Equal(string.Empty, StrList.getStr(StrList.str_ja.Length));
				Assert.Equal("script", StrList.getScriptFolder());
				GameInitialize.Lang = GameInitialize.Language.en;
				Assert.Equal(StrList.str_en[3], StrList.getStr(3));
				Assert.Equal(string.Empty, StrList.getTitleName(StrList.TITLE_NAME_en.Length));
				Assert.Equal("script_en", StrList.getScriptFolder());
				GameInitialize.Lang = GameInitialize.Language.ZH;
				// ZH has no string table here, so getStr returns empty, while the script folder
				// falls back to script.
				Assert.Equal(string.Empty, StrList.getStr(3));
				Assert.Equal("script", StrList.getScriptFolder());
			}
			finally
			{
				GameInitialize.Lang = was;
			}
			// Paired single quotes become ‘ and ’, and an apostrophe inside a word becomes ’.
			Assert.Equal("say ‘a’ and ‘b’ ok", StrList.changeENText("say 'a' and 'b' ok"));
			Assert.Equal("don’t", StrList.changeENText("don't"));
			Assert.Equal("“a” “b”", StrList.changeENText("\"a\" \"b\""));
			// Double quotes alternate “ and ”; a lone quote after a space still becomes ”.
			Assert.Equal("say ”hi", StrList.changeENText("say \"hi"));
		}

		[Fact]
		public void LRUCacheEvictsTheLeastRecentlyUsed()
		{
			// The capacity counts the sizes passed to add, not the number of entries.
			var cache = new LRUCache<string, string>(10);
			cache.add("a", "A", 4);
			cache.add("b", "B", 4);
			Assert.Equal("A", cache.get("a"));
			// a and b fill 8 of 10; c brings 12, so b, used least recently since a was read, is
			// dropped.
			cache.add("c", "C", 4);
			Assert.Null(cache.get("b"));
			cache.add("a", "A2", 4);
			// Re-adding a replaces it, leaving 8 with c; d's 2 reaches exactly 10 and nothing is
			// dropped.
			cache.add("d", "D", 2);
			Assert.Equal(new[] { "A2", "C", "D" }, new[] { cache.get("a"), cache.get("c"), cache.get("d") });
			// The reads above left a as least recent, so e's 5 (15 in all) drops a, then c, ending
			// at 7.
			cache.add("e", "E", 5);
			Assert.Null(cache.get("a"));
			Assert.Null(cache.get("c"));
			Assert.Equal(new[] { "D", "E" }, new[] { cache.get("d"), cache.get("e") });
		}

		[Fact]
		public void KinsokuDropsOneLeadingStop()
		{
			Assert.Equal("abc", Game.Kinsoku("、abc"));
			// Only the first stop is removed; a second one stays.
			Assert.Equal("。abc", Game.Kinsoku("。。abc"));
			Assert.Equal("a、b。", Game.Kinsoku("a、b。"));
		}
	}

	public class SceneRules
	{
		[Fact]
		public void ScrollClampsToItsBounds()
		{
			using (var game = new GameDriver())
			{
				game.WaitScene("LanguageSelectScene");
				Scroll s = new GameObject("Scroller").AddComponent<Scroll>();
				game.Wait(0.1f);
				GameObject content = new GameObject("content");
				s.Add(content);
				// y is kept within 0 to 100 and x within -50 to 0.
				s.SetScrollBounds(0, 100, -50, 0);
				game.Wheel(3);
				Assert.Equal(10f, s.scrollY, 3);
				Assert.Equal(10f, content.transform.position.y, 3);
				// Deltas are inverted: +80 in x pushes x toward -50 and -500 in y toward 100, both
				// clamped.
				s.DoScroll(new Vector3(80, -500));
				Assert.Equal(new Vector2(-50, 100), new Vector2(s.scrollX, s.scrollY));
				s.DoScroll(new Vector3(-80, 500));
				Assert.Equal(new Vector2(0, 0), new Vector2(s.scrollX, s.scrollY));
				s.scrollSpeed = 2;
				// scrollSpeed multiplies the delta: 20 times 2 moves y from 0 to 40.
				s.DoScroll(new Vector3(0, -20));
				Assert.Equal(40f, s.scrollY, 3);
				// With a minimum above the maximum the result is 30, the maximum.
				s.SetScrollBounds(60, 30, 0, 0);
				s.DoScroll(new Vector3());
				Assert.Equal(30f, s.scrollY, 3);
				Assert.Equal(30f, content.transform.position.y, 3);
				s.Enabled = false;
				s.DoScroll(new Vector3(0, 100));
				Assert.Equal(30f, s.scrollY, 3);
				s.Enabled = true;
				s.scrollSpeed = 1;
				// No x bounds given: x is left free.
				s.SetScrollBounds(0, 100);
				s.DoScroll(new Vector3(30, 0));
				Assert.Equal(-30f, s.scrollX, 3);
				// Content twice as wide as the view scrolls left by the difference.
				SpriteBase wide = Game.NewSprite(0, 0, "white", 0);
				wide.Scale(new Vector3(80, 1, 1));
				s.Add(wide);
				s.SetAutoBounds(new Rect(0, 0, 640, 720));
				s.DoScroll(new Vector3(1000, 0));
				// The wide sprite is twice the 640 view, so the leftmost scroll is -640.
				Assert.Equal(-640f, s.scrollX, 1);
				// A fast swipe keeps the content moving after the finger lifts.
				s.SetScrollBounds(-10000, 10000);
				game.Swipe(640, 600, 640, 300);
				float y = s.scrollY;
				game.Wait(1);
				Assert.True(s.scrollY > y + 50, y + " -> " + s.scrollY);
			}
		}

		[Fact]
		public void BgmFadesInFiveStepsPerUnit()
		{
			using (var game = new GameDriver())
			{
				game.WaitScene("LanguageSelectScene");
				SoundController sound = GameObject.Find("SoundController").GetComponent<SoundController>();
				SoundController.PlayBGM(17);
				SoundController.GetBGMSource().clip = new AudioClip();
				// Records each distinct value of the fade volume, rounded to two places, over 40
				// frames, then checks the source volume is the last value times 0.25 times the
				// saved BGM volume.
				Func<double, List<double>> steps = last =>
				{
					var seen = new List<double>();
					double was = Math.Round(sound.bgmVolume, 2);
					for (int i = 0; i < 40; i++)
					{
						Simulation.Step();
						double v = Math.Round(sound.bgmVolume, 2);
						if (v != was)
						{
							seen.Add(was = v);
						}
					}
					Assert.Equal(last * 0.25 * SaveData.Common.BgmVolume, SoundController.GetBGMSource().volume, 3);
					return seen;
				};
				SoundController.FadeOut(2);
				// A fade over 2 units takes ten 0.1 steps, five steps per unit.
				Assert.Equal(new[] { 0.9, 0.8, 0.7, 0.6, 0.5, 0.4, 0.3, 0.2, 0.1, 0.0 }, steps(0));
				SoundController.FadeIn(1);
				Assert.Equal(0f, sound.bgmVolume);
				// A fade-in starts at 0 and takes five 0.2 steps for one unit.
				Assert.Equal(new[] { 0.2, 0.4, 0.6, 0.8, 1.0 }, steps(1));
			}
		}

		[Fact]
		public void OptionSliderIndexMapping()
		{
			using (var game = new GameDriver())
			{
				game.ToTitle();
				game.Click("tb02_off");
				Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsOfType<OptionScene>().Any() && !Game.SceneChangeLock));
				game.Wait(0.5f);
				// The topmost q01 knob is the one whose row DownArrow selects, which holds
				// MessageSpeed.
				Button knob = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name == "q01").OrderByDescending(b => b.Y).First();
				float x2 = knob.X;
				Assert.Equal(2, SaveData.Common.MessageSpeed);
				// DownArrow puts the cursor on the row; RightArrow lowers the value.
				game.Key(KeyCode.DownArrow);
				game.Key(KeyCode.RightArrow);
				Assert.Equal(1, SaveData.Common.MessageSpeed);
				game.Key(KeyCode.RightArrow);
				game.Key(KeyCode.RightArrow);
				// Two presses from 1 stop at 0; the knob has moved 150, which is 75 per step.
				Assert.Equal(0, SaveData.Common.MessageSpeed);
				Assert.Equal(x2 + 150, knob.X, 2);
				for (int i = 0; i < 5; i++)
				{
					game.Key(KeyCode.LeftArrow);
				}
				// Five LeftArrows stop at 4, the knob 150 left of the start.
				Assert.Equal(4, SaveData.Common.MessageSpeed);
				Assert.Equal(x2 - 150, knob.X, 2);
				Button[] steps = knob.transform.parent.gameObject.GetComponentsInChildren<Button>().Where(b => b.name == "Button12").OrderBy(b => b.X).ToArray();
				Assert.Equal(5, steps.Length);
				game.Click(steps[1]);
				game.Wait(0.1f);
				Assert.Equal(3, SaveData.Common.MessageSpeed);
				// Speed is 4 minus the marker's index from the left: steps[1] gives 3 and places
				// the knob 75 left of where speed 2 was.
				Assert.Equal(x2 - 75, knob.X, 2);
			}
		}
	}
}
