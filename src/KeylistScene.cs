/*
 * Builds a scrollable list of twenty entries from the keylist script. Each row shows a two-digit
 * number sprite, and shows its title only when the matching global save flag is set. Button makes
 * each row, parents the row's objects under one GameObject added to the Scroll component, and
 * advances the shared py so rows stack 100 units apart. Clicking an unlocked row replaces the
 * single shared TextSprite with that row's body text and highlights only that row. Arrow-key moves
 * search KeylistButtons for the focused row and recenter the scroll on it.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeylistScene : SceneBase
{
    /// <summary>
    /// Holds the body text currently shown; Button's click handler destroys it before creating the
    /// next one, so at most one body text exists at a time.
    /// </summary>
    GameObject TextSprite;

    /// <summary>
    /// Rows in creation order, so index 0 is entry 1. This list gives the arrow-key order, the set
    /// of textures reset on each click and the index found on each arrow key.
    /// </summary>
    List<Button> KeylistButtons = new List<Button>();

    private Scroll scroll;

    private float scrollY;

    private float yMax;

    private float yMin;

    /// <summary>
    /// Y position for the next row; Button adds 100 after each row, so entries 1 to 20 sit at 120,
    /// 220 and so on up to 2020.
    /// </summary>
    private int py = 120;

    public override void SceneStart()
    {
        base.SceneStart();

        // The Scroll component must exist before the rows are built, because Button adds each
        // finished row to it.
        scroll = gameObject.AddComponent<Scroll>();

        TextAsset scriptFile = Resources.Load<TextAsset>(StrList.getScriptFolder()+"/keylist");
        string scriptText = scriptFile.text;
        List<string> messageContent = new List<string>();
        List<string> contentList = new List<string>();

        // Lines are split on CRLF only, so a file saved with bare LF newlines comes through as a
        // single line.
        IEnumerable<string> textLines = scriptText.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
        foreach (var text in textLines)
        {

            var fields = new string[] { };
            // Either branch splits on a plain comma with no quote handling, so a comma inside a
            // title or body shifts the following fields.
            if (GameInitialize.Lang == GameInitialize.Language.ja)
            {
                fields = text.Split(new string[] { "," }, System.StringSplitOptions.None);
            }
            else
            {
                fields = text.Split(new[] { ',' });
            }
            // Field 0 is skipped; field 1 becomes the title and field 2 the body. Each line needs
            // at least three comma-separated fields or the indexing throws.
            messageContent.Add(fields[1]);
            contentList.Add(fields[2]);
        }
        {
            //背景
            Game.NewSprite(0, 0, "menu_back", 1, false);
            Game.NewButton(0, 0, "opt_back_shade01", 49).Scale(new Vector3(1f, 0.5f, 1f));
            {
                //画像
                Sprite pic = Resources.Load<Sprite>("l10");
                Game.NewSprite(440, 0, "l10", 50);
                {
                    //「終わる」ボタン
                    Button btn = Game.NewButton(10, 10, "b01_off", 50);
                    // Leaves the scene through Game.ReturnScene; the same button is registered as
                    // the cancel shortcut below.
                    btn.OnClicked = () =>
                    {
                        Game.ReturnScene();
                    };
                    btn.SetPressedImage("b01_on");

                    SpriteBase shade = Game.NewSprite(670, 130, "black", 49);
                    shade.Scale(new Vector3(28.125f, 33.75f, 1));
                    shade.gameObject.SetAlpha(0.5f);

                    // Builds entries 1 to 20 in order, so the script needs at least twenty lines;
                    // entry i uses line i-1 and global flag i.
                    for (int i = 1; i <= 20; i++)
                    {
                        this.Button(i, messageContent[i - 1], contentList[i - 1]);
                    }

                    //入力イベント
                    key.OnScroll = (pos, dif) =>
                    {
                        // Any scroll clears the key cursor; the position and delta arguments are
                        // not used.
                        key.ClearCursor();
                    };

                    key.ShortcutCancel = btn;

                    key.OnArrowKey = (d) =>
                    {
                        Button enteredButton = key.target.GetComponent<Button>();
                        // If the target is not found in KeylistButtons, the loop ends with i equal
                        // to Count.
                        int i = 0;

                        for (i = 0; i < KeylistButtons.Count; i++)
                        {
                            if (enteredButton == KeylistButtons[i])
                            {
                                break;
                            }
                        }

                        // For example, the sixth row (index 5) gives 5 * 100 - 240 = 260.
                        scrollY = i * 100 - 240;

                        scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
                        key.SetCursor(key.target);
                    };
                    {
                        // Navigation order is set only after all twenty rows exist, and the first
                        // row takes the initial focus.
                        KeyInput.SetAutoOrder(KeylistButtons.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
                        key.FirstTarget = KeylistButtons[0].gameObject;
                        key.SetLayer("Default", Game.Layer + 1);
                       
                        yMax = 1460;
                        yMin = 0;

                        scroll.SetAutoBounds(new Rect(670 , 130, 450, 540), new Rect());

                    }

                }

            }

        }

    }

    /// <summary>
    /// Builds one row at the current py and returns its objects. A row whose global flag id is not
    /// set gets an extra overlay sprite and no title, and its click returns at once.
    /// </summary>
    List<GameObject> Button(int id, string title, string body)
    {
        List<GameObject> list = new List<GameObject>();

        GameObject obj = new GameObject();
        obj.name = "Button" + id;

        Button btn = Game.NewButton(160, py, "c04_off", 19);
        btn.OnClicked = () =>
        {
            if (!SaveData.GetFlag(FlagType.Global, id))
            {
                return;
            }

            if (TextSprite != null)
            {
                // Immediate destruction removes the old text before the new text is created in the
                // same frame.
                GameObject.DestroyImmediate(TextSprite);

            }
            TextSprite = Game.NewText(680, 130, 55, body, StrList.getKeylistFontSize(), new Rect(670, 10, 430, 540), Color.white,Game.TextAlign.Left);

            // Resets every row's texture so that only the clicked row shows the on texture.
            foreach(var a in KeylistButtons)
            {
                a.SetTexture("c04_off");
            }

            btn.SetTexture("c04_on");

            key.ClearCursor();

            // Focus stays on the clicked row when the cursor is next shown.
            key.FirstTarget = btn.gameObject;
        };
        list.Add(btn.gameObject);
        KeylistButtons.Add(btn);
        if (!SaveData.GetFlag(FlagType.Global, id))
        {
            var select = Game.NewSprite(378, py + 18, "select_e01", 25, false);
            list.Add(select.gameObject);
        }
        list.AddRange(keySprite(185, py + 25, id));
        {
            if(SaveData.GetFlag(FlagType.Global,id))
            {
                var TitleText = Game.NewText(260, py, 30, title, 30, new Rect(260, py, 320, 100));
                list.Add(TitleText);
            }

        }
        py += 100;

        // Reparenting everything under obj lets the scroll move the whole row as one object.
        foreach(var l in list)
        {
            l.transform.parent = obj.transform;
        }

        scroll.Add(obj);
        return list;
    }

    /// <summary>
    /// Draws the number as two digit sprites, tens first and then ones. For example, 7 gives
    /// chrt_el0 and chrt_el7, and 20 gives chrt_el2 and chrt_el0. Only 0 to 99 map to single
    /// digits.
    /// </summary>
    List<GameObject> keySprite(int x, int y, int number)
    {
        List<GameObject> imgList = new List<GameObject>();

        var img = Game.NewSprite(x , y, "chrt_element06a",20);
        imgList.Add(img.gameObject);
        img = Game.NewSprite(x + 11, y + 6, "chrt_el" + number / 10, 21);
        imgList.Add(img.gameObject);
        img = Game.NewSprite(x + 25, y + 6, "chrt_el" + number % 10, 21);
        imgList.Add(img.gameObject);

        return imgList;
    }
}
