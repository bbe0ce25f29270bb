using System;
using System.Collections.Generic;
using UnityEngine;

public class ViewController : MonoBehaviour
{
	/// <summary>
	/// Character number to image list; a number with no entries gives null.
	/// </summary>
	public class PathList : Dictionary<int, List<string>>
	{
		public new List<string> this[int n]
		{
			get
			{
				List<string> list;
				TryGetValue(n, out list);
				return list;
			}
		}
	}

	public static readonly Dictionary<int, string> BG_PATH = new Dictionary<int, string>();
	public static readonly Dictionary<int, string> BUST_PATH = new Dictionary<int, string>();
	public static readonly Dictionary<int, string> SS_PATH = new Dictionary<int, string>();
	public static readonly PathList ITEM_PATH = new PathList();
	public static readonly PathList BROW_PATH = new PathList();
	public static readonly PathList EYE_PATH = new PathList();
	public static readonly PathList MOUTH_PATH = new PathList();
	public static readonly PathList COLOR_PATH = new PathList();

	public SoundController sound;

	private void Awake()
	{
		GameObject obj = GameObject.Find("SoundController");
		if (obj != null)
		{
			sound = obj.GetComponent<SoundController>();
		}
	}

	/// <summary>
	/// Fills the tables from the language's imagedef: "KIND,number,image" lines, CRLF. List kinds
	/// append one entry per line in file order; an empty image is an empty entry.
	/// </summary>
	public static void ImageLoad()
	{
		Dictionary<string, Dictionary<int, string>> single = new Dictionary<string, Dictionary<int, string>>
		{
			{ "BG", BG_PATH }, { "BUST", BUST_PATH }, { "SS", SS_PATH }
		};
		Dictionary<string, PathList> lists = new Dictionary<string, PathList>
		{
			{ "ITEM", ITEM_PATH }, { "BROW", BROW_PATH }, { "EYE", EYE_PATH }, { "MOUTH", MOUTH_PATH }, { "COLOR", COLOR_PATH }
		};
		foreach (Dictionary<int, string> table in single.Values)
		{
			table.Clear();
		}
		foreach (PathList table in lists.Values)
		{
			table.Clear();
		}
		TextAsset textAsset = (TextAsset)Resources.Load(StrList.getScriptFolder() + "/imagedef");
		foreach (string line in textAsset.text.Split(new string[] { "\r\n" }, StringSplitOptions.None))
		{
			string[] cols = line.Split(',');
			if (cols.Length < 3 || line.StartsWith("//"))
			{
				continue;
			}
			int n = int.Parse(cols[1]);
			if (single.ContainsKey(cols[0]))
			{
				single[cols[0]][n] = cols[2];
			}
			else if (lists.ContainsKey(cols[0]))
			{
				PathList table = lists[cols[0]];
				if (table[n] == null)
				{
					table.Add(n, new List<string>());
				}
				table[n].Add(cols[2]);
			}
		}
	}

	/// <summary>
	/// Render hooks forwarded by CameraScript; nothing is drawn outside the renderers here.
	/// </summary>
	public void OnPreRender()
	{
	}

	public void OnPostRender()
	{
	}
}
