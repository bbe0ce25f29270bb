/*
 * Loads a script text asset into a list of lines and indexes its '#L(title)' label lines by
 * position, so callers can find a label's line or walk labels in file order. Parse does this work
 * for LoadFile and can also take lines from elsewhere. KanjiScript stands apart: it gathers the
 * distinct non-ASCII characters of the listed scripts into a text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
public class Script {
	public List<string> Data = new List<string>();
	/// <summary>
	/// Label title to line index; when a title repeats, the later index wins here, while LabelIndex
	/// and LabelTitle keep both in file order.
	/// </summary>
	public SortedDictionary<string,int> LabelList = new SortedDictionary<string,int>();
	public List<int> LabelIndex = new List<int>();
	public List<string> LabelTitle = new List<string>();
	public string FileName = string.Empty;
	/// <summary>
	/// Static, so characters accumulate across KanjiScript calls.
	/// </summary>
	static HashSet<char> AllKanji = new HashSet<char>();
	static string[] scriptNames = new string[] {//すべてのファイル名はこの中にはいる.
		"extra01_haruchie",
		"extra02_kiyorika",
		"extra03_hisayasu",
		"extra04_chikaharu",
		"extra05_mitsuji",
		"gameover",
		"gameover_sp",
		"scenario01_start",
		"scenario02_victim",
		"scenario03_chiemi",
		"scenario04_immigrate",
		"scenario05_rikako",
		"scenario06_haru",
		"scenario07_last",
		"scenario08_bad"
	};
	public Script() {
	}
	public void Parse(List<string> lines) {
		Data.Clear();
		LabelList.Clear();
		LabelIndex.Clear();
		LabelTitle.Clear();
		for (int i = 0; i < lines.Count; i++) {
			string str = lines [i];
//#L()を検出してラベルリストに0行目から入れていく
			if (str.StartsWith ("#L(")) {
				Data.Add (str);
				// The title is the text between the first '(' and the last ')', e.g. '#L(start)'
				// at index 5 gives LabelList['start'] = 5.
				string s = str.Substring (1);
				int begin = s.IndexOf ("(");
				int end = s.LastIndexOf (")");
				string title = s.Substring (begin + 1, end - begin - 1);
				LabelList [title] = i;
				LabelIndex.Add (i);
				LabelTitle.Add (title);
			} else {
				Data.Add (str);
			}
		}

	}

	public void LoadFile(string script) {
		Debug.Log(script + "をロードします");
		TextAsset scriptText = Resources.Load(script,typeof(TextAsset)) as TextAsset;
		if (scriptText == null || scriptText.text.Length <= 0) {
			return;
		}
		// Splits on CRLF only, so a file with bare LF endings becomes one line; a missing or empty
		// asset returns early, keeping the previous Data and FileName.
		List<string> lines = new List<string>(scriptText.text.Split(new string[]{ "\r\n" },StringSplitOptions.None));
		Parse(lines);
		FileName = script;
	}

	//スクリプトから漢字だけ引っ張ってくる
	public static void KanjiScript() {
		StringBuilder sb = new StringBuilder();
		foreach (string scriptname in scriptNames) {
			Debug.Log("ファイル解析中" + scriptname);
			TextAsset asset = Resources.Load (StrList.getScriptFolder() + "/" + scriptname, typeof(TextAsset)) as TextAsset;
			string text = asset.text;
			// Removes every character from newline through '~', which covers carriage return,
			// space, ASCII letters, digits and punctuation, leaving mostly non-ASCII text.
			text = Regex.Replace(text,"[\\n-~]",string.Empty);
			//ユニコードのかたまり全部消したあとのやつから1文字ずつ抜き出してハッシュにいれる
			//おなじやつは上書きするので一個になるはずだ
			foreach (char c in text) {
				AllKanji.Add (c);
			}
			//改行はしたにしたくないけどうまくいかなかったから後で消すことにした
			AllKanji.Remove ('\n');
		}
		int count = 0;
		foreach (char c in AllKanji) {
			//toarrayのくだり使えないからstringbuilderに入れてるこの完了後はstringbuilder文すて
			sb.Append (c);
			count++;
			//20字ごとに改行
			if (count % 20 == 0 && count > 0) {
				sb.Append("\n");
			}
			//おまけでラベルを開いたりできるんだけどここにあるのはメッセージエリアを表示
			if (count % 60 == 0 && count > 0) {
				sb.Append ("#MesEnd()\n#MesSta()\n");
			}
		}
		StreamWriter sw = new StreamWriter (Application.persistentDataPath + "/kanji.txt",false,Encoding.UTF8);
		sw.Write (sb.ToString ());
		sw.Close ();
		Debug.Log ("ファイル解析終了");
	}
}
