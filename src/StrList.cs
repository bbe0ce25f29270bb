/*
 * Serves localized UI strings through static lookups keyed by GameInitialize.Lang. Each getter
 * switches on the language, picks the ja or en array for one category and returns the entry at the
 * given index, or an empty string when the index is past the end. It also returns
 * language-dependent resource names (text prefab path, script folder) and layout numbers (font
 * sizes, line spacing), which are identical for both languages. changeENText is a separate pass
 * that turns ASCII single and double quotes into typographic ones. Every field is static readonly,
 * so no instance or call order is needed.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text.RegularExpressions;


public class StrList : MonoBehaviour {
	/// <summary>
	/// str_ja and str_en are parallel: getStr reads the same index from whichever array matches the
	/// language, so any entry added, removed or moved in one must be mirrored at the same index in
	/// the other. Both hold 35 entries (0 to 34), and index 33 is empty in each.
	/// </summary>
	public static readonly string[] str_ja = {
		"タイトルに戻りますか？",
		"次の選択肢へ\nジャンプしますか？",

		"その他のルート",
		"その他のチャプター",
		"破損したデータ",
		"システムセーブエラーにより、シナリオチャート進行状況・既読情報などが保存されませんでした。このままゲームを継続すると、データが異常化するなど、予期しない結果をまねく恐れがあります。ただちにエラー要因を取り除き、一度タイトルに戻ってから再開することを強くおすすめします。（保存されなかったデータは、次回セーブ時に作成・上書きされます）","レイジングループ","システムセーブ","レイジングループのシステムセーブデータです","オートセーブ","新しいセーブデータ","セーブエラーにより、進行状況が保存されませんでした。「次の選択肢までスキップ」使用中の場合、予期せぬ異常が起きることがあります。エラー要因を取り除いたのち、一度タイトルに戻ってから再開することをおすすめします。（保存されなかったデータは、次回セーブ時に作成・上書きされます）","セーブデータを読み込めませんでした。セーブデータが壊れているか互換性のないデータです。セーブデータを削除しタイトル画面に戻ります。「読む」からゲームを再開してください。","セーブデータが読み込めませんでした。問題を防ぐためセーブデータを削除し、タイトル画面に戻ります。「読む」からゲームを再開してください。","セーブデータの確認をしています","（選択肢スキップ後のデータ）",
		"エンドヒント１",
		"エンドヒント２",
		"エンドヒント３",
		"エンドヒント４",
		"エンドメッセージ４",
		"エンドメッセージ５",

		"チャート解放開始",

		"セーブデータと設定を\n初期化しますが\nよろしいですか？","初期化しました",

		"書き込みますか？",
		"上書きしますか？",
		"セーブしました",
		"読み込みますか？",
		"ロードしました",

		"壊れたセーブデータ",
		"破損データ（ロード不可）",
		"システムデータが壊れているため、ゲームを初期化します。進行状態の復旧には、お手数ですが、「次の選択肢までジャンプ」機能などをご利用下さい。",
		"",
		"終了しますか？",
	};

	/// <summary>
	/// Parallel to CHART_TITLE_en; both have 8 entries, so getChartTitle accepts 0 to 7.
	/// </summary>
	public static readonly string[] CHART_TITLE_ja = {
		"チュートリアル",
		"ふりだし",
		"思い出すのをやめた",
		"明暗",
		"惨劇前夜に戻った",
		"黄昏の……",
		"欠けるな",
		"魔窟脱出",
	};

	/// <summary>
	/// Parallel to TITLE_NAME_en, also 8 entries, read by getTitleName.
	/// </summary>
	public static readonly string[] TITLE_NAME_ja = {
		"０．導入",
		"１．起点",
		"２．濃霧",
		"３．黄泉",
		"４．潜入",
		"５．機知",
		"６．暗黒",
		"７．神話",
	};
	
	/// <summary>
	/// 27 entries (indices 0 to 26), parallel to EndlistLabel_en and reachable only through
	/// getEndlistLabel.
	/// </summary>
	private static readonly string[] EndlistLabel_ja = {
		"バッドヒント１",
		"バッドヒント２",
		"バッドヒント３",
		"バッドヒント４",
		"バッドヒント５",
		"バッドヒント６",
		"バッドヒント７",
		"バッドヒント８",
		"バッドヒント９",
		"バッドヒント１０",
		"バッドヒント１１",
		"バッドヒント１２",
		"バッドヒント１３",
		"バッドヒント１４",
		"バッドヒント１５",
		"バッドヒント１６",
		"バッドヒント１７",
		"バッドヒント１８",
		"バッドヒント１９",
		"バッドヒント２０",
		"バッドヒント２１",
		"バッドヒント２２",
		"バッドヒント２３",
		"バッドヒント２４",
		"バッドヒント２５",
		"バッドヒント２６",
		"バッドヒント２７",
	};

	/// <summary>
	/// Paired with extraBody_ja by index: extraTitle_ja[i] heads the text in extraBody_ja[i], so
	/// both lists must keep the same order and their count of five.
	/// </summary>
	private static readonly string[] extraTitle_ja = {
		"女ハンターＶＳヒグマ",
		"ボンクラＶＳラスボス",
		"ライターＶＳ謎の駅",
		"少年少女ＶＳ地獄の宿",
		"羊ＶＳ報告書の山",
	};

	private static readonly string[] extraBody_ja = {
		"\u3000 女ハンターＶＳヒグマ \u3000@n\u3000\u3000\u3000（幻想／コメディ風）@n@n大いなる北の大地が示した@n試練は、新たなる「神」との@n戦いだった！\u3000猛獣相手に@nボケとツッコミが冴えわたる@n勇者と詐欺師の奇妙な旅！",
		"\u3000 ボンクラＶＳラスボス \u3000@n\u3000\u3000（コメディ／ホラー風）@n@n神経質な医者は悩んでいた。@n終わりはむしろ彼にとっては@n全ての始まりだった。全ての@nイメージをぶち壊しつつ暴走@nする彼女をどうするのか。",
		"\u3000\u3000ライターＶＳ謎の駅\u3000\u3000@n\u3000\u3000\u3000\u3000\u3000\u3000\u3000（ホラー風）@n@n不可思議に憧れ続ける者は、@nやがて望まぬ不可思議の訪問@nを受ける──狂気の月光差す@n冒涜の領域に迷いし彼女を、@n聡明な少年は救えるか。",
		"\u3000 少年少女ＶＳ地獄の宿 \u3000@n\u3000\u3000\u3000\u3000\u3000\u3000（コメディ風）@n@nやむを得ず一夜の宿を求めた@n「神様」と「祭司」。しかし@nそこはあの詐欺師でさえ音を@n上げた、理不尽極まる地獄の@nイヤガラセ旅館だった！！",
		"\u3000\u3000 羊ＶＳ報告書の山 \u3000\u3000@n\u3000\u3000（ドキュメンタリー風）@n@n誰かの夢は、誰かの現実。@n物語の外から全てを見つめて@nいた存在が、全くの別視点で@n事件の総括と、残された謎の@n解明に挑む。",
	};
	
	/// <summary>
	/// Two entries, indices 0 and 1, read by getStrSwitchTrial.
	/// </summary>
	public static readonly string[] strSwitchTrial_ja = {
		"タイトル画面の購入ボタンから\n本編の続きを購入することができます",
		"\u3000お疲れ様でした！ 続けるには@n\u3000「ニンテンドーeショップ」で@n\u3000「レイジングループ」を検索！",
	};

	// -----------------------------------------------------------------
	// English. ここからEnglish -------------------------------------------------------
	// -----------------------------------------------------------------

	public static readonly string[] str_en = {
		"倢蟖曠遣涶蒔寅网？",
		"倢覌堗瞓瓞與蟿网？",

		"談阁貕奦",
		"談阁狗儼",
		"毪氺忶呔鲗",
		"硖鋜鉾养諞饗楻摷蠊勾祒慚，抔龏寕饗凫闑诊冂迷翵烗慐麡忟忶膞鎗詍。嗪笫瞷紖匎枕，覘亞皿蠊勾潟櫮毪氺膱撃筑孆塠笥堾诊捐錜。兙矟仛嵭埗弿笫蟺緶嗖欰蠊勾祒慚诊誎倢杆灒，蟖曠遣涶蒔寅麙賮魿楘绨匎枕。（議亞寕饗诊饗楻毪氺掀皿諞瞓绿饗楻摷賮魿勾所瞵齤罓）","Rei-Jin-G-Lu-P","鉾养饗楻","玱汹\u2009Rei-Jin-G-Lu-P\u2009诊鉾养饗楻","厤悆饗楻","魿饗楻","硖鋜饗楻摷蠊勾祒慚，抔龏寕饗笫诊慐麡鎗詍。櫮蜻笫硓諞盲弧“覌堗瞓瓞與蟿”褔亞，忯轨皿垇勾孆塠笥堾诊祒慚。仛嵭埗弿笫蟺緶嗖欰蠊勾祒慚诊誎倢杆灒，蟖曠遣涶蒔寅麙賮魿楘绨匎枕。（議亞寕饗诊饗楻毪氺掀皿諞瞓绿饗楻摷賮魿勾所瞵齤罓）","覘亞硖鋜毪氺呔鲗鹏銲蛏鲸嗂厸筑防涶，膞耊饗楻媑甏。掀鞿欰凫闑诊饗楻瞵蟖曠遣涶蒔寅。槳爐奮“澌膞”賮魿楘绨匎枕。","抔龏膞耊饗楻。儨醒贴慐瓞湦蠊勾防涶，鉾养緶掀鞿欰饗楻，瞵蟖曠遣涶蒔寅。槳爐奮“澌膞”賮魿楘绨匎枕。","硓諞旼怕饗楻","（覌堗瞓瓞與蟿麙诊毪氺）",
		"呲欍栧掔1",
		"呲欍栧掔2",
		"呲欍栧掔3",
		"呲欍栧掔4",
		"呲欍眬鼘4",
		"呲欍眬鼘5",

		"翵烗檃揤楘绨",

		"旼酾倢靶绨怱饗楻\n瞵竍莧抱闑秐敽网？","毪氺靶绨怱所褔",

		"倢肎圢毪氺网？",
		"倢齤罓坒闑毪氺网？",
		"饗楻所褔",
		"倢膞耊毪氺网？",
		"膞耊所褔",

		"饗楻忶呔鲗",
		"艷呔饗楻（抔龏膞耊）",
		"硖鋜鉾养饗楻忶棷呔鲗，緶掀靶绨怱匎枕毪氺。鷣撃腀垦，槳盲弧“覌堗瞓瓞與蟿”筑褔亞殺曠笫凫闑诊慐麡。",
		"",
		"倢纎玧匎枕网？",
	};

	public static readonly string[] CHART_TITLE_en = {
		"魿鶦鸽翵",
		"诏爐",
		"齲国曠鐨",
		"篅髝",
		"曠堗凘冂焂塎",
		"鍓唦诊……",
		"鲸轨紷庣",
		"瓘玧臓岆",
	};
	
	public static readonly string[] TITLE_NAME_en = {
		"0. 翵圢",
		"1. 诏爐",
		"2. 岁牕",
		"3. 鍓釠",
		"4. 鹾圢",
		"5. 牿註",
		"6. 贉髝",
		"7. 狥辬",
	};
	
	private static readonly string[] EndlistLabel_en = {
		"笷槕栧掔1",
		"笷槕栧掔2",
		"笷槕栧掔3",
		"笷槕栧掔4",
		"笷槕栧掔5",
		"笷槕栧掔6",
		"笷槕栧掔7",
		"笷槕栧掔8",
		"笷槕栧掔9",
		"笷槕栧掔10",
		"笷槕栧掔11",
		"笷槕栧掔12",
		"笷槕栧掔13",
		"笷槕栧掔14",
		"笷槕栧掔15",
		"笷槕栧掔16",
		"笷槕栧掔17",
		"笷槕栧掔18",
		"笷槕栧掔19",
		"笷槕栧掔20",
		"笷槕栧掔21",
		"笷槕栧掔22",
		"笷槕栧掔23",
		"笷槕栧掔24",
		"笷槕栧掔25",
		"笷槕栧掔26",
		"笷槕栧掔27",
	};

	private static readonly string[] extraTitle_en = {
		"蓷军鵰\u2009vs\u2009櫭浹",
		"栏铦 vs 輶棣BOSS",
		"肎鶦 vs 狥茱敻柧",
		"砀犻砀蓷 vs 沼啟埍緐",
		"扪 vs 鸷鋢虜笥鯘",
	};

	private static readonly string[] extraBody_en = {
		"\u3000\u3000 蓷军鵰\u2009vs\u2009櫭浹@n\u3000\u3000\u3000\u3000（躥豊\u2009/\u2009宜冂伔）@n@n硖葞魉诊豄蒸裈沼栃浼诊，@n汹瓞禡鬰舩魿“狥篅”武笷@n稚售诊衉舝！銕寅獉注，@n諞鐎邿绨棣诊次栏鬰顿珘@n笥桥，瘑楘瓞禡峢鋜抪耡@n鬰赓檝鴋宴诊昡璿埍哄！",
		"\u3000 \u3000栏铦 vs 輶棣BOSS \u3000@n\u3000\u3000\u3000\u3000\u3000\u3000（宜冂／娅绉伔）@n@n狥棷燫覧勾檰堗驒辉逳妭。@n呲欍姣阁贼鼘嬭筎汹瓞螙诊楘@n闭。阁秠嵣蓯凩鋗説敽玱鎵@n瓞磐厤迺煗騭抱闑凨矅蝨拓，@n瓞磐訽拷媑垣诊蓷鵰憎？",
		"\u3000\u3000\u3000肎鶦 vs 狥茱敻柧\u3000\u3000@n\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000（娅绉伔）@n@n姣鲸覘椥巻凫拓窵鿝膡峞笥鵰，@n棣掀彀蟮鲸槳厤浼诊狥茱——@n轟鷑诊栓霭侶鸽鵰蠊欧诊阨咔@n臶宛魏，贼莮篅佒渏诊砀犻，@n秠嵣亞炌慝储慚圢羴哄诊鞙？",
		"\u3000 砀犻砀蓷 vs 沼啟埍緐 \u3000@n\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000（宜冂伔）@n@n輦玧闑杆，“狥篅”鬰“户鸳”@n鲸豘鲸諞堾麉译瓞塎。暒贼阁@n矟慐圢诊蹙汹幑篬鎵赓檝鴋宴@n薃鎍六鲸樾，鲸帷鵮堗龜廓诊@n沼啟痝錭薒埍緐！！",
		"\u3000\u3000扪 vs 鸷鋢虜笥鯘\u3000\u3000@n\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000（緻泭伔）@n@n鎋鵰诊詾歗，庄汹阁鵰诊凫摍。@n瓞鎵諞鬝輦笥堾笧飲舩欍诊饗@n諞，掀旺鋜健舩抌蟺诊飲儏浼@n蔏呲穔绿輦藔，瞵癖衉躷檃楘@n圞樣瞓浼诊醙醙簄照。",
	};
	
	public static readonly string[] strSwitchTrial_en = {
		"タイトル画面の購入ボタンから\n本編の続きを購入することができます",
		"\u3000お疲れ様でした！ 続けるには@n\u3000「ニンテンドーeショップ」で@n\u3000「レイジングループ」を検索！",
	};
	
	// -----------------------------------------------------------------
	// 言語判別実行部分
	// -----------------------------------------------------------------


	// 一般文章取得
	public static string getStr(int i) {
		// The result starts empty and stays so when i is past the end or Lang matches neither
		// case. Only the upper bound is checked, so i must not be negative or the array access
		// throws. Example: getStr(34) returns the last entry, and getStr(35) returns an empty
		// string.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
			case GameInitialize.Language.ja:
				if(i<str_ja.Length){
					ret=str_ja[i];
				}
				break;
			case GameInitialize.Language.en:
				if(i<str_en.Length){
					ret=str_en[i];
				}
				break;
		}
		return ret;
	}

	// チャート表示
	public static string getChartTitle(int i) {
		// Same lookup pattern as getStr; with 8 titles per language, getChartTitle(8) returns an
		// empty string.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			if(i<CHART_TITLE_ja.Length){
				ret=CHART_TITLE_ja[i];
			}
			break;
		case GameInitialize.Language.en:
			if(i<CHART_TITLE_en.Length){
				ret=CHART_TITLE_en[i];
			}
			break;
		}
		return ret;
	}

	// タイトル名見出し
	public static string getTitleName(int i) {
		// Indices 0 to 7 are valid for both languages.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			if(i<TITLE_NAME_ja.Length){
				ret=TITLE_NAME_ja[i];
			}
			break;
		case GameInitialize.Language.en:
			if(i<TITLE_NAME_en.Length){
				ret=TITLE_NAME_en[i];
			}
			break;
		}
		return ret;
	}


	// エンドリスト表示
	public static string getEndlistLabel(int i) {
		// With 27 labels, getEndlistLabel(26) is the last one and getEndlistLabel(27) gives an
		// empty string.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			if(i<EndlistLabel_ja.Length){
				ret=EndlistLabel_ja[i];
			}
			break;
		case GameInitialize.Language.en:
			if(i<EndlistLabel_en.Length){
				ret=EndlistLabel_en[i];
			}
			break;
		}
		return ret;
	}

	// エキストラメニューのタイトル文字
	public static string getExtraTitle(int i) {
		// Valid indices are 0 to 4; use the same index with getExtraBody to get the matching text.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			if(i<extraTitle_ja.Length){
				ret=extraTitle_ja[i];
			}
			break;
		case GameInitialize.Language.en:
			if(i<extraTitle_en.Length){
				ret=extraTitle_en[i];
			}
			break;
		}
		return ret;
	}

	// エキストラメニューの内容テキスト
	public static string getExtraBody(int i) {
		// Returns the body paired with getExtraTitle(i), with its padding and @n sequences
		// untouched.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			if(i<extraBody_ja.Length){
				ret=extraBody_ja[i];
			}
			break;
		case GameInitialize.Language.en:
			if(i<extraBody_en.Length){
				ret=extraBody_en[i];
			}
			break;
		}
		return ret;
	}

	// テキストのPrefabをプレイ中の言語ごとに選択して返すための関数
	public static string getTextPrefabName(bool isSmall=false) {
		
		// English selects the prefab names with an _en suffix; a Lang matching neither case
		// returns an empty string.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			if (isSmall) {
				ret = "Prefab/SmallText";
			} else {
				ret = "Prefab/Text";
			}
			break;
		case GameInitialize.Language.en:
			if (isSmall) {
				ret = "Prefab/SmallText_en";
			} else {
				ret = "Prefab/Text_en";
			}
			break;
		}
		return ret;
	}
	
	//	プレイ中の言語ごとのテキストサイズを返す
	public static int getFontSize(){
		// Both cases assign the starting value, so the result is always 36 whatever the language.
		int ret_size = 36;
		
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			ret_size = 36;
			break;
		case GameInitialize.Language.en:
			ret_size = 36;
			break;
		}
		return ret_size;
	}

	// プレイ中の言語ごとのテキストサイズを返す キーリスト用
	public static int getKeylistFontSize(){
		// Both cases assign the starting value, so the result is always 24.
		int ret_size = 24;
		
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			ret_size = 24;
			break;
		case GameInitialize.Language.en:
			ret_size = 24;
			break;
		}
		return ret_size;
	}

	// プレイ中の言語ごとの行間を返すための関数
	public static float getLineSpace() {
		
		// No case changes ret_size, so every language gets 0.99f.
		float ret_size = 0.99f;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			break;
		case GameInitialize.Language.en:
			break;
		}
		return ret_size;
	}
	
	
	
	
	// ゲーム言語に応じた、体験版購入誘導文言文字列取得
	public static string getStrSwitchTrial(int i) {
		// Indices 0 and 1 are valid in both languages.
		string ret = string.Empty;
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			if(i<strSwitchTrial_ja.Length){
				ret=strSwitchTrial_ja[i];
			}
			break;
		case GameInitialize.Language.en:
			if(i<strSwitchTrial_en.Length){
				ret=strSwitchTrial_en[i];
			}
			break;
		}
		return ret;
	}
	
	
	
	private static readonly string ScriptFolder_ja="script";
	private static readonly string ScriptFolder_en="script_en";
	
	public static string getScriptFolder() {
		
		// The starting value equals ScriptFolder_ja, so a Lang matching neither case falls back to
		// the Japanese script folder.
		string ret = "script";
		switch (GameInitialize.Lang){
		case GameInitialize.Language.ja:
			ret = ScriptFolder_ja;
			break;
		case GameInitialize.Language.en:
			ret = ScriptFolder_en;
			break;
		}
		return ret;
	}
	
	
	
	
	// 引用符を全角の引用符に変換する
	public static string changeENText(string text) {

		// シングルクォートで囲われた単語を変換
		int single_quote_index=text.IndexOf("'");
		
		// text must not be null, since IndexOf is called on it. Each pass either converts one
		// quoted pair per line or, when none matches, replaces every remaining ' at once, so the
		// loop ends once no ASCII single quote is left.
		while(single_quote_index>=0){
			// A pair counts only when the opening ' follows @n, a space, a double quote, or a %
			// plus any three characters, and the closing ' is followed by @n, a double quote,
			// comma, period, space or a %-plus-three form. Because group a is greedy and . does
			// not cross newlines, the rightmost matching pair on each line is converted per pass.
			string pattern = @"(?<a>.*)(?<d>@n|" + "\"| |"+"\"%.{3}| %.{3})'(?<b>.*)'(?<e>@n|"+"\"|,|\\.| |%.{3}@n|%.{3}"+"\"|%.{3} |%.{3}\\.)(?<c>.*)";
			if(Regex.IsMatch(text,pattern)){
				// Example: "It's 'ok'." matches the space before 'ok' and the period after it,
				// giving "It's ‘ok’."; on the next pass nothing matches, so the fallback makes it
				// "It’s ‘ok’.".
				text = Regex.Replace(text,pattern,"${a}${d}‘${b}’${e}${c}");
			}else{
				//その他は全てそのまま置き換え
				text = text.Replace("'","’");
			}
			single_quote_index=text.IndexOf("'");
		}
		
		// ダブルクォートで囲われた単語を変換
		int double_quote_index=text.IndexOf(@"""");
		
		// Single quotes are converted first because their delimiters include the ASCII double
		// quote, which would already be gone if this loop ran earlier.
		while(double_quote_index>=0){
			// The greedy a picks the last two double quotes on each line, so pairs are converted
			// from the right. An unpaired leftover quote reaches the else branch and becomes ”.
			if(Regex.IsMatch(text,@"(?<a>.*)""(?<b>.*)""(?<c>.*)")){
				text = Regex.Replace(text,@"(?<a>.*)""(?<b>.*)""(?<c>.*)","${a}“${b}”${c}");
			}else{
				//その他は全てそのまま置き換え
				text = text.Replace(@"""","”");
			}
			double_quote_index=text.IndexOf(@"""");
		}
		
		
		
		
		return text;
	}
	
	
}
