/*
 * Shows a two-button language picker on a black screen. Once a language is confirmed, it saves the
 * choice to a JSON file, sets GameInitialize.Lang, loads images and moves to SplashScene. The
 * LanguageSelect coroutine builds the buttons, and keeps the submit button and the second text
 * hidden until a language is picked, either by a click or by the value read back from the saved
 * file. The shared langdata holds the current pick for both the submit handler and SaveLanguage.
 * button_enable blocks every click until the end of the first frame and is cleared again on
 * leaving, so presses during setup and repeat presses are ignored.
 */
using System.IO;
using System.Collections;
using System;
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class LanguageSelectScene : SceneBase
{
    /// <summary>
    /// Serialized with JsonUtility, so the file holds this one language field; the value matched is
    /// either of the two constants below, or empty.
    /// </summary>
    [Serializable]
    public class LanguageData
    {
        public string language = string.Empty;
    };

    private bool button_enable = false;

    private const string LanguageFolderName = "LANGUAGE";
    private const string LANGUAGE_JP = "japanese";
    private const string LANGUAGE_EN = "english";

    LanguageData langdata = new LanguageData();

    public override void SceneStart()
    {
        base.SceneStart();

        var black = Game.NewSprite(0, 0, "black", 10, false);
        black.Scale(new Vector3(80f, 45f));

        // The scene change is passed in as next and runs only after a language is confirmed.
        StartCoroutine(LanguageSelect(() => { Game.ChangeScene("SplashScene", Game.SceneMode.Single); }));
    }


    /// <summary>
    /// Coroutine that builds the picker, wires up the handlers, and enables input at the end of the
    /// frame.
    /// </summary>
    private IEnumerator LanguageSelect(System.Action next)
    {
        button_enable = false;
        string BtnNormal_JP = "ls_jp_off";
        string BtnSelected_JP = "ls_jp_on";
        string BtnNormal_EN = "ZH/ui/ls_zh_off";
        string BtnSelected_EN = "ZH/ui/ls_zh_on";

        string BtnSubmitNormal_JP = "ls_stj_off";
        string BtnSubmitPressed_JP = "ls_stj_on";
        string BtnSubmitNormal_EN = "ZH/ui/ls_stz_off";
        string BtnSubmitPressed_EN = "ZH/ui/ls_stz_on";
        
        string Txt1Sprite = "ZH/ui/ls_txt01z";
        string Txt2Sprite_JP = "ls_txt02j";
        string Txt2Sprite_EN = "ZH/ui/ls_txt02z";
        SpriteBase txt1 = Game.NewSprite(455 , 115, Txt1Sprite, 100);
        Button btn_ja = Game.NewButton(725 , 310, BtnNormal_JP, 100);
        btn_ja.SetPressedImage(BtnSelected_JP);
        Button btn_en = Game.NewButton(325 , 310, BtnNormal_EN, 100);
        btn_en.SetPressedImage(BtnSelected_EN);
        Button btn_submit = Game.NewButton(455 , 465, BtnSubmitNormal_EN, 100);
        btn_submit.SetPressedImage(BtnSubmitPressed_EN);
        SpriteBase txt2 = Game.NewSprite(405 , 565, Txt2Sprite_EN, 100);

        // Navigation order before a pick: the two language buttons only.
        List<Button> list = new List<Button>();
        list.Add(btn_en);
        list.Add(btn_ja);

        // Submit stays hidden until a language is picked, so an empty choice cannot be confirmed.
        btn_submit.gameObject.SetActive(false);

        txt2.gameObject.SetActive(false);

        // Clicks are disabled first so that a second press cannot start the transition twice. Lang
        // is assigned before ViewController.ImageLoad runs.
        Action<GameInitialize.Language> GoToNextScene = (GameInitialize.Language lang) =>
        {
            button_enable = false;
            GameInitialize.Lang = lang;

            ViewController.ImageLoad();
            StaticViewController.SetLoading();

            if (next != null)
            {
                next();
            }
        };
        //boutonが押された時のなので，System.Actionにして関数で呼べるようにしておく
        Action<string> ButtonAction = (language) =>
        {
            // Marks the given language as chosen: its button gets the selected image, the other
            // button gets its normal image, and the matching second text and submit images are
            // shown. The first pick also reveals submit and rebuilds navigation to include it;
            // later picks skip that step. Any other string changes nothing.
            switch (language)
            {
                case LANGUAGE_JP:
                    langdata.language = language;

                    btn_ja.SetNormalImage(BtnSelected_JP);
                    btn_en.SetNormalImage(BtnNormal_EN);

                    txt2.gameObject.SetActive(true);
                    txt2.SetTexture(Txt2Sprite_JP);

                    if (!btn_submit.gameObject.activeSelf)
                    {
                        btn_submit.gameObject.SetActive(true);
                        list = new List<Button>();
                        list.Add(btn_en);
                        list.Add(btn_ja);
                        list.Add(btn_submit);

                        // The explicit links set after SetAutoOrder pair the two language buttons
                        // left and right, and leave submit with no left or right neighbour,
                        // whatever the automatic order assigned.
                        KeyInput.SetAutoOrder(list.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
                        btn_ja.Left = btn_en.gameObject;
                        btn_en.Right = btn_ja.gameObject;
                        btn_submit.Right = null;
                        btn_submit.Left = null;
                    }
                    btn_submit.SetNormalImage(BtnSubmitNormal_JP);
                    btn_submit.SetPressedImage(BtnSubmitPressed_JP);
                    break;

                case LANGUAGE_EN:
                    langdata.language = language;

                    btn_ja.SetNormalImage(BtnNormal_JP);
                    btn_en.SetNormalImage(BtnSelected_EN);

                    txt2.gameObject.SetActive(true);
                    txt2.SetTexture(Txt2Sprite_EN);

                    if (!btn_submit.gameObject.activeSelf)
                    {
                        btn_submit.gameObject.SetActive(true);
                        list = new List<Button>();
                        list.Add(btn_en);
                        list.Add(btn_ja);
                        list.Add(btn_submit);

                        KeyInput.SetAutoOrder(list.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
                        btn_ja.Left = btn_en.gameObject;
                        btn_en.Right = btn_ja.gameObject;
                        btn_submit.Right = null;
                        btn_submit.Left = null;
                    }
                    btn_submit.SetNormalImage(BtnSubmitNormal_EN);
                    btn_submit.SetPressedImage(BtnSubmitPressed_EN);
                    break;
            }
        };

        //「セーブデータに「english」または「japanese」が記載されていたら」
        if (LoadLanguage() && langdata.language.Length > 0)
        {
            // A saved value preselects that language before the handlers are set, which also
            // reveals submit. An unknown saved value selects nothing and keeps submit hidden.
            switch (langdata.language)
            {
                case LANGUAGE_JP:
                    ButtonAction(LANGUAGE_JP);
                    break;
                case LANGUAGE_EN:
                    ButtonAction(LANGUAGE_EN);
                    break;
            }
        }


        //日本語への以降のbutton押した時
        btn_ja.OnClicked = () => {
            // Clicks made before the end of the first frame, or after leaving, are ignored.
            if (button_enable)
            {
                ButtonAction(LANGUAGE_JP);
            }
        };
        //英語への以降のbutton押した時
        btn_en.OnClicked = () => {
            if (button_enable)
            {
                ButtonAction(LANGUAGE_EN);
            }
        };
        //ゲームへ進むbutton
        btn_submit.OnClicked = () => {
            // Saving comes before the scene change, so the choice is on disk before next runs; an
            // unknown language saves nothing and does not leave.
            if (button_enable && langdata.language.Length > 0)
            {
                switch (langdata.language)
                {
                    case LANGUAGE_JP:
                        {
                            SaveLanguage();
                            GoToNextScene(GameInitialize.Language.ja);
                        }
                        break;
                    case LANGUAGE_EN:
                        {
                            SaveLanguage();
                            GoToNextScene(GameInitialize.Language.en);
                        }
                        break;
                }
            }

        };

        // Focus starts on submit when a saved language was preselected, and on btn_en otherwise.
        if (btn_submit.gameObject.activeSelf)
        {
            list.Add(btn_submit);
            KeyInput.SetAutoOrder(list.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
            key.FirstTarget = btn_submit.gameObject;
        }
        else
        {
            KeyInput.SetAutoOrder(list.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
            key.FirstTarget = btn_en.gameObject;
        }
        // Re-applies the horizontal links after the final SetAutoOrder.
        btn_ja.Left = btn_en.gameObject;
        btn_en.Right = btn_ja.gameObject;
        btn_submit.Right = null;
        btn_submit.Left = null;

        // Clicks stay ignored until the end of the frame in which the picker was built.
        yield return new WaitForEndOfFrame();
        button_enable = true;
    }

    /// <summary>
    /// Writes langdata as UTF-8 JSON to LANGUAGE/LangDataName under persistentDataPath, creating
    /// the folder if needed; with an empty language nothing is written. For example, choosing
    /// japanese writes {"language":"japanese"}.
    /// </summary>
    private void SaveLanguage()
    {
        string dirpath = Application.persistentDataPath + "/" + LanguageFolderName;
        string filepath = dirpath + "/" + GameInitialize.LangDataName;

        if (langdata.language.Length > 0)
        {
            if (!Directory.Exists(dirpath))
            {
                Directory.CreateDirectory(dirpath);
            }

            string jsonstr = JsonUtility.ToJson(langdata);
            byte[] bytes = Encoding.UTF8.GetBytes(jsonstr);
            File.WriteAllBytes(filepath, bytes);
        }
    }

    /// <summary>
    /// Returns true only when the file exists, can be read and is not empty; any exception from
    /// reading or parsing is caught and gives false. On true, langdata holds the parsed values, and
    /// FromJsonOverwrite leaves any field the JSON lacks unchanged.
    /// </summary>
    private bool LoadLanguage()
    {
        string dirpath = Application.persistentDataPath + "/" + LanguageFolderName;
        string filepath = dirpath + "/" + GameInitialize.LangDataName;
        if (File.Exists(filepath))
        {
            try
            {
                string loadJsonStr = File.ReadAllText(filepath, Encoding.UTF8);

                if (loadJsonStr.Length > 0)
                {
                    JsonUtility.FromJsonOverwrite(loadJsonStr, langdata);
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }
        return false;
    }

}
