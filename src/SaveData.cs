/*
 * Persists progress in two kinds of file under the data directory: common.json holds settings,
 * read-tracking, global flags and per-slot summaries, and save{slot}.json holds one slot's scene
 * state. Each write turns an in-memory object into JsonUtility JSON and stores that string with
 * BinaryFormatter. Each load reverses this and overwrites the static Common or Slot object in
 * place. Dictionaries and the jagged image array are flattened into line-based strings before
 * encoding and rebuilt after loading, since JsonUtility cannot serialize them. All state is
 * static, so every save or load acts on one shared set of objects and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Debug = UnityEngine.Debug;

using BF = System.Runtime.Serialization.Formatters.Binary.BinaryFormatter;

public class SaveData {

	// Save使用不使用関わらず設定したSLOTの数が生成される
	public const int SAVE_SIZE = 20 + 2;
	public const int SLOT_AUTO_SAVE = 20;
	public const int SLOT_SYSTEM_SAVE = 21;

	/// <summary>
	/// Per chapter, the line numbers marked read; flattened into Common.ReadChapterString on save
	/// and rebuilt from it on load.
	/// </summary>
	internal static Dictionary<string, Dictionary<int, bool>> ReadChapter = new Dictionary<string, Dictionary<int, bool>>();
	/// <summary>
	/// Read level per label, persisted through Common.ReadLabelString; PutLabel keeps a stored 2
	/// from being lowered to 1.
	/// </summary>
	internal static Dictionary<string, int> ReadLabel = new Dictionary<string, int>();
	/// <summary>
	/// Global flags, persisted through Common.FlagString; slot-local flags live in Slot.LocalFlag
	/// instead.
	/// </summary>
	internal static Dictionary<int, bool> Flag = new Dictionary<int, bool>();
	public static CommonData Common = new CommonData();
	public static SlotData Slot = new SlotData();

	static SaveData shared = new SaveData();

	[Serializable]
	public class CommonData {
		public volatile int SaveVersion = 1;

		public volatile bool ButtonHide = false;
		public volatile bool ButtonArrange = false;
		public volatile bool LowTexture = false;
		public volatile bool AllSkip = false;
		public volatile bool SystemSound = false;
		public volatile bool SwapSwitchKey = false;

		public volatile int MessageSpeed = 2;
		public volatile int AutoSpeed = 2;
		public volatile int BgmVolume = 2;
		public volatile int SeVolume = 2;
		public volatile Dictionary<int,int> VoiceVolume = new Dictionary<int, int>();
		public volatile int Opacity = 2;
		public volatile bool Vibration = true;
		public volatile bool RubyMode = true;

		/// <summary>
		/// Text forms of the static dictionaries and of VoiceVolume, filled by SaveCommon just
		/// before JSON encoding and decoded by OverwriteCommon; JsonUtility does not serialize
		/// dictionaries, so these strings carry that data.
		/// </summary>
		public string ReadChapterString = string.Empty;
		public string ReadLabelString = string.Empty;
		public string FlagString = string.Empty;
		public string VoiceVolumeString = string.Empty;

		// セーブスロット情報
		public SlotMeta[] SlotMeta = new SlotMeta[SaveData.SAVE_SIZE];

		public volatile bool Activate = true;

		/// <summary>
		/// Fills every slot entry, so SlotMeta[i] is not null before SaveSlotMeta replaces it.
		/// </summary>
		internal CommonData() {
			for (int i = 0; i < SaveData.SAVE_SIZE; ++i) {
				SlotMeta[i] = new SlotMeta();
			}
		}
	}

	[Serializable]
	public class SlotData {
		public int Slot;
		public int Index;
		public string Bgm;
		public string BgmNumber;
		public string BgColor;
		public string MesColor;
		public string MesType;
		public string MesWin;
		public string MesName;
		public string ImgBack;
		public string FlagMesAuto;
		public string QuakeFlag;
		public string Date;
		public string LocalFlagString;
		/// <summary>
		/// Flattened forms of ImgItem and LocalFlag, set by SlotJSON before encoding and emptied
		/// again by OverwriteSlot after decoding.
		/// </summary>
		public string ImgItemString;
		public bool FromBadEnd;
		/// <summary>
		/// Ten positions, indexed the same way across these arrays and ImgItem; ClearBustSlot
		/// empties one position in all of them.
		/// </summary>
		public string[] ImgBust = new string[10];
		public string[] ImgFace = new string[10];
		public string[] ImgAlpha = new string[10];
		public string[] ImgScale = new string[10];
		public string[] ImgAnim = new string[10];
		public string[][] ImgItem = new string[10][];
		internal Dictionary<int, bool> LocalFlag = new Dictionary<int, bool>();
		public string ScriptName = string.Empty;
		public string LastChartLabel = string.Empty;
		public string LastMes = string.Empty;
		public string LastSaveLabel = string.Empty;
		public string DateString = string.Empty;
		/// <summary>
		/// Gives each of the ten ImgItem rows ten empty strings, the 10x10 shape EncodeArray reads.
		/// </summary>
		public SlotData() {
			for (int i = 0; i < 10; ++i)  {
				ImgItem[i] = new string[]{string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty };
			}
		}
	}

	[Serializable]
	public class SlotMeta {
		public string LastChartLabelMeta = string.Empty;
		public string LastSaveLabelMeta = string.Empty;
		public string LastMesMeta = string.Empty;
		public string DateStringMeta = string.Empty;
	}

	// セーブデータは文字列だけを含むので、それ以外の型は読み込まない
	sealed class StringOnlyBinder : System.Runtime.Serialization.SerializationBinder {
		/// <summary>
		/// Rejects every type the formatter asks it to resolve by throwing SerializationException,
		/// which nothing here catches, so LoadCommon or LoadSlot exits by that exception.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName) {
			throw new System.Runtime.Serialization.SerializationException("Unexpected type in save data: " + typeName);
		}
	}

	private SaveData() {
	}

	public static SaveData Instance() {
		return shared;
	}

	// 初期化関数
	public static void Initialize() {
		// Replaces settings and slot with defaults and empties all read-tracking and flag tables;
		// files on disk are untouched.
		Common = new CommonData();
		Slot = new SlotData();
		Flag = new Dictionary<int, bool>();
		shared = new SaveData();
		ReadChapter.Clear();
		ReadLabel.Clear();
		Flag.Clear();
	}

	public static void DefSlot () {
		Slot = new SlotData();
	}

	// キーデータ記録
	public static void SaveCommon(Action callback = null) {
		// Blocks input while the file is written; the finally below releases it even when creating
		// or writing the file throws, in which case the callback is not reached.
		KeyInput.AllLock = true;
		Debug.Log("SaveCommon");
		// The dictionaries must be flattened into Common's string fields first, since ToJson only
		// sees those strings.
		Common.ReadChapterString = EncodeChapter();
		Common.ReadLabelString = EncodeLabel();
		Common.FlagString = EncodeFlag(Flag);
		Common.VoiceVolumeString = EncodeFlag(Common.VoiceVolume);
		string json = UnityEngine.JsonUtility.ToJson(Common);
		byte[] bs = Encoding.UTF8.GetBytes(json);

		BF bf = new BF();
		try {
			using FileStream file = File.Create(
				GameInitialize.getDataDirectory() + "/" + "common.json");
			// Stores the JSON text as a single serialized string object, which LoadCommon casts
			// back to string.
			bf.Serialize(file, json);
			file.Close();
		} finally {
			KeyInput.AllLock = false;
		}
		if (callback != null) {
			callback();
		}

	}

	public static void LoadCommon(Action callback = null) {
		// Without common.json, read-tracking starts empty and the callback still runs, while
		// settings and flags keep their current values.
		if (!IsActive(SLOT_SYSTEM_SAVE)) {
			ReadChapter.Clear();
			ReadLabel.Clear();
			if (callback != null) {
				callback();
			}
			return;
		}
		Debug.Log("LoadCommon");
		BF bf = new BF();
		bf.Binder = new StringOnlyBinder();
		using FileStream file = File.Open(
			GameInitialize.getDataDirectory() + "/" + "common.json", FileMode.Open);
		if (file.Length == 0) {
			file.Close();
			return;
		}
		string json = (string)bf.Deserialize(file);
		file.Close();

		OverwriteCommon(json);
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// FromJsonOverwrite assigns only fields present in the JSON, so missing ones keep their
	/// current values; the dictionaries are then rebuilt from the loaded strings, and the flag and
	/// read-tracking strings are emptied because SaveCommon regenerates them before each write.
	/// </summary>
	static void OverwriteCommon(string json) {
		if (json.Length > 0) {
			UnityEngine.JsonUtility.FromJsonOverwrite(json, Common);
		}
		DecodeFlag(Common.FlagString, Flag);
		DecodeChapter(Common.ReadChapterString);
		DecodeLabel(Common.ReadLabelString);
		DecodeFlag(Common.VoiceVolumeString,Common.VoiceVolume);
		Common.FlagString = string.Empty;
		Common.ReadChapterString = string.Empty;
		Common.ReadLabelString = string.Empty;
	}

	// スロットデータの記録
	static void SaveSlotMeta(int slot) {
		Debug.Log("SaveSlotMeta" +slot);
		// Builds the slot summary from the current Slot, using StrList texts when no save or chart
		// label was recorded; it only updates Common in memory, so it reaches disk with the next
		// SaveCommon.
		SlotMeta meta = new SlotMeta();
		meta.LastSaveLabelMeta = Slot.LastSaveLabel;
		if (meta.LastSaveLabelMeta == string.Empty) {
			meta.LastSaveLabelMeta = StrList.getStr(2);
		}
		meta.LastChartLabelMeta = Slot.LastChartLabel;
		if (meta.LastChartLabelMeta == string.Empty) {
			meta.LastChartLabelMeta = StrList.getStr(3);
		}	
		meta.LastMesMeta = Slot.LastMes;
		meta.DateStringMeta = Slot.DateString;
		Common.SlotMeta[slot] = meta;
	}

	// スロットデータの記録
	public static void SaveSlot(int slot, Action callback = null) {
		Debug.Log("SaveSlot");
		// SlotJSON stamps the current time and flattens images and local flags into Slot, so it
		// has to run before the file is written.
		string json = SlotJSON(slot);
		Debug.Log("JSON Save = " + json);
		byte[] bs = Encoding.UTF8.GetBytes(json);

		string fname = GameInitialize.getDataDirectory()+ 
			"/save" + slot + ".json";
		BF bf = new BF();
		using FileStream file = File.Create(fname);
		bf.Serialize(file, json);
		file.Close();

		// The summary is updated only after the file write returns, and stays in memory until
		// SaveCommon writes common.json.
		SaveSlotMeta(slot);
		if (callback != null) {
			callback();
		}

	}

	/// <summary>
	/// Changes Slot as a side effect: DateString becomes local time in year/month/day hour:minute
	/// form and Slot.Slot records the target slot.
	/// </summary>
	public static string SlotJSON(int slot = SLOT_AUTO_SAVE) {
		DateTime nowDate = DateTime.UtcNow;
		DateTime localDate = nowDate.ToLocalTime();
		Slot.DateString = localDate.ToString("yyyy/MM/dd HH:mm"); // 日付
		// JsonUtility cannot encode the jagged ImgItem array or the LocalFlag dictionary, so both
		// are written as text.
		Slot.ImgItemString = EncodeArray(Slot.ImgItem);
		Slot.LocalFlagString = EncodeFlag(Slot.LocalFlag);
		Slot.Slot = slot;
		string json = UnityEngine.JsonUtility.ToJson(Slot);
		return json;
	}

	public static void LoadSlot(int slot, Action callback = null, bool forceDialog = false) {
		Debug.Log("LoadSlot");
		string fname = GameInitialize.getDataDirectory()+ 
			"/save" + slot + ".json";

		// 初期化
		DefSlot();
		BF bf = new BF();
		bf.Binder = new StringOnlyBinder();

		// A missing or empty file leaves the default slot from DefSlot in place and returns
		// without running the callback.
		if (!File.Exists(fname)) {
			return;
		}

		using FileStream file = File.Open(fname, FileMode.Open);
		if (file.Length == 0) {
			file.Close();
			return;
		}
		string json = (string)bf.Deserialize(file);
		file.Close();

		OverwriteSlot(slot, json);
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Empty JSON only logs; the decoding below still runs on whatever ImgItemString and
	/// LocalFlagString Slot holds.
	/// </summary>
	static void OverwriteSlot(int slot, string json) {
		if (json.Length > 0) {
			UnityEngine.JsonUtility.FromJsonOverwrite(json, Slot);
		} else {
			Debug.Log(slot + "のファイルが空か壊れているようです");
		}
		// Rebuilds ImgItem from its text; an empty string gives an array with no rows.
		Slot.ImgItem = DecodeArray(Slot.ImgItemString);
		Slot.ImgItemString = string.Empty;
		DecodeFlag(Slot.LocalFlagString, Slot.LocalFlag);
		Slot.LocalFlagString = string.Empty;
	}

	/// <summary>
	/// i must be 0 to 9; clears position i in every image array, including all ten entries of its
	/// ImgItem row.
	/// </summary>
	public static void ClearBustSlot(int i) {
		Slot.ImgBust[i] = string.Empty;
		Slot.ImgFace[i] = string.Empty;
		Slot.ImgAlpha[i] = string.Empty;
		Slot.ImgScale[i] = string.Empty;
		Slot.ImgAnim[i] = string.Empty;
		for (int j = 0; j < 10; ++j) {
			Slot.ImgItem[i][j] = string.Empty;
		}
	}

	/// <summary>
	/// Checks only that the file exists: slot 21 maps to common.json, any other number to
	/// save{slot}.json, e.g. 3 to save3.json.
	/// </summary>
	public static bool IsActive(int slot) {
		string fname = GameInitialize.getDataDirectory() + 
			"/" + "save"+slot+".json";
		if (slot == SLOT_SYSTEM_SAVE) {
			fname = GameInitialize.getDataDirectory() + 
				"/" + "common.json";
		}
		return File.Exists(fname);
	}

	// 既読ラベルデータを作る
	static string EncodeLabel() {
		// One 'label:value' line per entry, e.g. label op at level 2 gives 'op:2'.
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string,int> pair in ReadLabel) {
			sb.AppendLine(pair.Key + ":" + pair.Value);
		}
		return sb.ToString();
	}

	// 既読ラベルデータを読む
	static void DecodeLabel(string sb) {
		// Splits on Environment.NewLine, which is what AppendLine writes; blank lines, including
		// the one after the final newline, are skipped, and the text after the first colon is
		// parsed as the int level.
		ReadLabel.Clear();
		string [] line = sb.Split(new string[]{ Environment.NewLine },StringSplitOptions.None);
		foreach (string l in line) {
			if (l.Length <= 0) {
				continue;
			}
			string [] s = l.Split(new Char[]{':'});
			ReadLabel[s[0]] = int.Parse(s[1]);
		}
	}

	// 既読箇所データを作る
	static string EncodeChapter() {
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string,Dictionary<int,bool>> pair in ReadChapter) {
			string chapter = pair.Key;
			sb.AppendLine(chapter);
			foreach (KeyValuePair<int,bool> p in pair.Value) {
				sb.AppendLine(p.Key + ":"+ p.Value);
			}
		}
		return sb.ToString();
	}

	// 既読箇所データを読む
	static void DecodeChapter(string sb) {
		ReadChapter.Clear();
		string [] line = sb.Split(new string[]{ Environment.NewLine },StringSplitOptions.None);
		Dictionary<int,bool> Dic = null;
		for (int i = 0; i < line.Length; ++i) {
			string l = line[i];
			if (l.Length == 0) {
				continue;
			}
			string [] s = l.Split(new Char[]{':'});
			if (s.Length == 1) {
				Dic = new Dictionary<int,bool>();
				ReadChapter[s[0]] = Dic;
			} else if (s.Length == 2) {
				Dic[int.Parse(s[0])] = bool.Parse(s[1]);
			}
		}
	}

	/// <summary>
	/// Each line becomes one row split on colons, reversing EncodeArray.
	/// </summary>
	static string[][] DecodeArray(string sb)  {
		List<string[]> result = new List<string[]>();
		if (sb.Length > 0) {
			string [] lines = sb.Split(new string[]{ Environment.NewLine },StringSplitOptions.None);
			foreach (string l in lines) {
				result.Add(l.Split(new Char[]{':'}));
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// Reads a 10x10 array and writes each row as ten colon-joined values, e.g. a row of 'a'
	/// followed by nine empty strings becomes 'a:::::::::'.
	/// </summary>
	static string EncodeArray(string[][] arr) {
		int x = 10;
		int y = 10;
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < x; ++i) {
			string s = string.Empty;
			for (int j = 0; j < y; ++j) {
				if (j < y -1) {
					s += arr[i][j] + ":";	
				} else if (j == y -1) {
					s += arr[i][j];
				}
			}
			sb.AppendLine(s);
		}

		return sb.ToString();
	}

	// CSV->Dictionary
	static void DecodeFlag(string sb, Dictionary<int,int> flagList) {
		// 改行(\n)で分割
		string[] l = sb.Split(new string[]{ Environment.NewLine },StringSplitOptions.None); 
		// Clearing first means entries absent from the text do not survive a load; each line is
		// 'key,value', e.g. '3,5' sets key 3 to 5.
		flagList.Clear();
		// ","で分割して各フラグリストに入れる 
		for (int i = 0; i < l.Length; i++) {
			if (l[i].Length == 0) {
				continue;
			}
			string[] s = l[i].Split(new Char[]{','}); 
			flagList[int.Parse(s[0])] = int.Parse(s[1]);
		}

	}

	// Dictionary->CSV
	static string EncodeFlag (Dictionary<int,int> flagList) {
		// Writes 'key,value' lines in the format DecodeFlag reads back.
		StringBuilder sb = new StringBuilder();

		foreach (KeyValuePair<int,int> pair in flagList) {
			sb.AppendLine(pair.Key + "," + pair.Value);
		}
		return sb.ToString();
	}

	// CSV->Dictionary
	static void DecodeFlag(string sb, Dictionary<int,bool> flagList) {
		string[] l = sb.Split(new string[]{ Environment.NewLine },StringSplitOptions.None);
		// Same format with bool values; bool prints as True or False, which bool.Parse accepts.
		flagList.Clear();
		for (int i = 0; i < l.Length; i++) {
			if (l[i].Length == 0) {
				continue;
			}
			string[] s = l[i].Split(new Char[]{','});
			flagList[int.Parse(s[0])] = bool.Parse(s[1]);
		}

	}

	// Dictionary->CSV
	static string EncodeFlag (Dictionary<int,bool> flagList) {
		StringBuilder sb = new StringBuilder();

		foreach (KeyValuePair<int,bool> pair in flagList) {
			sb.AppendLine(pair.Key + "," + pair.Value);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Unset flags and any FlagType other than Global or Local read as false.
	/// </summary>
	public static bool GetFlag(FlagType type, int number) {
		if (type == FlagType.Global) {
			if (!Flag.ContainsKey(number)) {
				return false;
			}
			return Flag[number];
		}
		if (type == FlagType.Local) {
			if (!Slot.LocalFlag.ContainsKey(number)) {
				return false;
			}
			return Slot.LocalFlag[number];
		}
		return false;
	}

	/// <summary>
	/// Other FlagType values are ignored; local flags go into the current Slot, so DefSlot or
	/// LoadSlot replacing it before SaveSlot discards them.
	/// </summary>
	public static void SetFlag(FlagType type, int number, bool value) {
		if (type == FlagType.Global) {
			Flag[number] = value;
		}
		if (type == FlagType.Local) {
			Slot.LocalFlag[number] = value;
		}
	}

	// ラベルを読む
	public static int GetLabel(string label) { 
		// Null, empty and unknown labels all report level 0.
		if (label == null || string.Empty == label) {
			return 0;
		}
		if (!ReadLabel.ContainsKey(label)) {
			return 0;
		}
		return  ReadLabel[label];
	}

	// 既読を書く
	public static void PutLabel(string label, int value) {
		if (label == null) {
			return;
		}


		// The slot's last chart and save labels are set before the level check, so they change
		// even when the level write below is skipped.
		if (ChartSelectScene.CurrentPoint.ContainsKey(label)) {
			Slot.LastChartLabel = label;
		}
		if (ChartSelectScene.SaveWhiteList.ContainsKey(label)) {
			Slot.LastSaveLabel = label;
		}
		// A label at 2 is not lowered to 1: stored 2 then PutLabel(label, 1) keeps 2, while any
		// other value overwrites, so PutLabel(label, 0) gives 0.
		if (GetLabel(label) == 2 && value == 1) {
			return;
		}
		ReadLabel[label] = value;


		Debug.Log("PutLabel/chartlabel " + Slot.LastChartLabel +
			"/savelabel " + Slot.LastSaveLabel);

	}

	// 既読箇所を読む
	public static bool HasRead(string chapter, int line) { 
		// Asking about an unknown chapter adds an empty entry for it, which EncodeChapter then
		// writes as a name line with no read lines.
		if (!ReadChapter.ContainsKey(chapter)) {
			ReadChapter[chapter] = new Dictionary<int,bool>();
		}
		Dictionary<int,bool> dic = ReadChapter[chapter];
		if (!dic.ContainsKey(line)) {
			return false;
		}
		return  dic[line];
	}

	// 既読箇所を書く
	public static void Read(string chapter, int line) {
		Debug.Log("Read(" + chapter + ","+line+")");
		if (!ReadChapter.ContainsKey(chapter)) { 
			ReadChapter[chapter] = new Dictionary<int,bool>();
		}
		Dictionary<int,bool> dic = ReadChapter[chapter];
		dic[line] = true;
	}

	// セクレタリーが読んでいるかどうか
	public static bool IsSecretMode() {  
		return GetFlag(FlagType.Global, 1025);
	}

	/// すべてのデータの削除
	public static void DeleteAllData(Action callback) {
		// Deletes each file directly in the data directory, common.json and save files included,
		// except names containing LangDataName, then resets in-memory state through Initialize.
		string[] allFileName = Directory.GetFiles(GameInitialize.getDataDirectory());
		foreach (string filename in allFileName) {
			// 言語ファイルは消さん
			if (filename.IndexOf(GameInitialize.LangDataName) >= 0) {
				continue;
			}
			// フォルダは消さん
			if (Directory.Exists (filename)) {
				continue;
			}
			Debug.Log("Delete:"+filename);
			File.Delete (filename);
		}
		Initialize();
		if (callback != null) {
			callback();
		}
	}
	//getdatadirectoryでセーブファイルがあるかどうかをしらべて作成
	public static void convertSaveData() {
		// Creates the data directory when absent; File.Create in the save methods needs it to
		// exist.
		if( Directory.Exists( GameInitialize.getDataDirectory()) == false ) {
			Directory.CreateDirectory(GameInitialize.getDataDirectory());	
		}
	}

}
