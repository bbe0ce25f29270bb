/*
 * Builds a vertically scrolling list of 20 save slots, the auto-save slot plus slots 1 to 19,
 * under one parent object in front of a dimmed backdrop that closes the scene when clicked. The
 * static SaveLoadMode must be set before the scene starts; it picks the heading sprite and decides
 * whether clicking a slot opens a save or a load confirmation dialog. Mouse wheel and arrow keys
 * both change the shared scrollY, and Scroll clamps it and moves the parent. A confirmed save
 * writes the slot and then common data before returning to ChartSelectScene, while a confirmed
 * load starts MainScene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class SaveLoadScene : SceneBase
{

    public enum Mode
    {
        Default,
        Save,
        Load,
        Title
    }

    /// <summary>
    /// Read when the scene is built and again on every slot click, so changing it while the scene
    /// is open changes what a click does; Close resets it to Default.
    /// </summary>
    public static Mode SaveLoadMode;

    private GameObject Slot;
    private List<SpriteBase> SaveButtons = new List<SpriteBase>();
    /// <summary>
    /// Holds one button per slot in creation order, so index 0 is the auto-save slot and index n is
    /// slot n; the arrow-key handler turns that index into a scroll position.
    /// </summary>
    private List<Button> DummyButtons = new List<Button>();

    /// <summary>
    /// Y position of the slot parent, kept between yMin and yMax by Scroll.
    /// </summary>
    private float scrollY;
    private float yMin;
    private float yMax;
    private float waitLock = 0;

    public override void SceneStart()
    {
        base.SceneStart();
        // Objects created before the matching decrement below use the raised layer, and
        // key.SetLayer later targets Game.Layer + 1 to reach that same layer.
        Game.Layer++;

        Slot = new GameObject();
        Slot.name = "SLOT";
        // Slots sit 220 units apart: the auto-save slot at y 30, slot 1 at 250 and slot 19 at
        // 4210.
        SlotButton(SaveData.SLOT_AUTO_SAVE, 720, 30);
        for (int i = 1; i < 20; i++)
        {
            SlotButton(i, 720, 30 + i * 220);
        }

        // Scaled to cover the whole screen at 70% opacity, so a click anywhere outside a slot
        // button closes the scene.
        var black = Game.NewButton(0, 0, "black", 1);
        black.transform.localScale = new Vector3(8000, 4500, 1);
        black.transform.position = new Vector3(0, 0, 0);
        black.gameObject.SetAlpha(0.7f);
        black.OnClicked = () =>
        {
            Close();
        };

        if (SaveLoadMode == Mode.Save)
        {
            Game.NewSprite(190, 315, "l01");
        }
        else if (SaveLoadMode == Mode.Load || SaveLoadMode == Mode.Title)
        {
            Game.NewSprite(190, 315, "l02");
        }

        Game.Layer--;

        // Scroll subtracts v.y, so with SCROLL_FACTOR 3 a wheel delta.y of 1 raises scrollY by 3.
        key.OnScroll = (cur, delta) =>
        {
            key.ClearCursor();
            Scroll(new Vector3(0, -delta.y * SCROLL_FACTOR));
        };
        key.OnCancelKey = () =>
        {
            // Cancel reuses the backdrop handler, so it closes the scene exactly as a click
            // outside would.
            black.OnClicked();
        };
        key.OnArrowKey = (dir) =>
        {
            var target = key.target.GetComponent<Button>();
            var index = 0;
            // If the focused object is not a slot button, the loop ends with index equal to
            // DummyButtons.Count and scrolls toward the end of the list.
            for (index = 0; index < DummyButtons.Count; index++)
            {
                if (target == DummyButtons[index])
                {
                    break;
                }
            }
            // Puts the focused slot about 250 units from the top: index 3 gives 410, and index 0
            // gives -250, which Scroll clamps to 0; the zero vector only applies that clamp.
            scrollY = 220 * index - 250;
            Scroll(new Vector3());
            key.SetCursor(key.target);
        };

        KeyInput.SetAutoOrder(DummyButtons.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
        key.SetLayer("Default", Game.Layer + 1);
        // Keyboard focus starts on the auto-save slot.
        key.FirstTarget = DummyButtons[0].gameObject;

        yMin = 0;
        yMax = 3740;
    }

    /// <summary>
    /// Subtracts v.y from scrollY, clamps it to yMin..yMax and moves the slot parent; with scrollY
    /// 3738 and v.y -5 the result is 3743, clamped to 3740.
    /// </summary>
    private void Scroll(Vector3 v)
    {
        scrollY -= v.y;
        if (scrollY < yMin)
        {
            scrollY = yMin;
        }
        if (scrollY > yMax)
        {
            scrollY = yMax;
        }
        Slot.transform.position = new Vector3(0, scrollY, 0);
    }

    void Update()
    {
        waitLock -= Time.deltaTime;
    }

    /// <summary>
    /// An occupied slot gets the overwrite text and button images, and an empty one gets the
    /// new-save variants. Key input stays off until the dialog is removed.
    /// </summary>
    private void SaveDialog(int slot)
    {
        var text = SaveData.IsActive(slot) ? StrList.getStr(26) : StrList.getStr(25);
        var yesTex = SaveData.IsActive(slot) ? "b02c_on" : "b02b_on";
        var noTex = SaveData.IsActive(slot) ? "b02c_off" : "b02b_off";
        var dialog = Dialog.NewDialog(text, yesTex, noTex, "b03_on", "b03_off");
        key.enabled = false;

        dialog.OnYes = () =>
        {
            // Locks all input and shows the loading indicator before the asynchronous save starts.
            KeyInput.AllLock = true;
            if (StaticViewController.Loading != null)
            {
                StaticViewController.Loading.gameObject.SetActive(true);
            }
            var obj = Game.FindRootObject("MainScene");
            // Saving runs only when the MainScene root object exists; if it does not, the dialog
            // closes with input still locked and the loading indicator showing.
            if (obj != null)
            {
                var wasActive = obj.activeSelf;
                if (!obj.activeSelf)
                {
                    obj.SetActive(true);
                }
                // An inactive root is switched on and straight back off, leaving its active state
                // as it was found.
                obj.SetActive(wasActive);
                // The common save starts only after the slot save completes, and the scene closes
                // only after both have finished.
                SaveData.SaveSlot(slot, () =>
                {
                    SaveData.SaveCommon(() =>
                    {
                        Close();
                        if (StaticViewController.Loading != null)
                        {
                            StaticViewController.Loading.gameObject.SetActive(false);
                        }
                        Game.ShowToast(StrList.getStr(27));
                    });
                });
            }
        };
        dialog.OnRemove = () =>
        {
            key.enabled = true;
        };
    }

    /// <summary>
    /// Key input is restored only in OnNo; after OnYes the scene is replaced by MainScene.
    /// </summary>
    private void LoadDialog(int slot)
    {
        key.enabled = false;

        var dialog = Dialog.NewDialog(StrList.getStr(28), "b02a_on", "b02a_off", "b03_on", "b03_off");
        dialog.OnYes = () =>
        {
            // Music stops before loading, and MainScene starts with empty scenario arguments and
            // the loaded slot's FromBadEnd value.
            SoundController.StopBGM();
            SaveData.LoadSlot(slot, () =>
            {
                Game.ShowToast(StrList.getStr(29));
                MainScene.StartMain(string.Empty, string.Empty, true, SaveData.Slot.FromBadEnd);
            }, false);
        };
        dialog.OnNo = () =>
        {
            key.enabled = true;
        };
    }

    /// <summary>
    /// Builds one slot under its own root: the clickable frame, a badge, two digit sprites for
    /// numbered slots, and either the saved metadata texts or a placeholder label.
    /// </summary>
    private void SlotButton(int slot, int x, int y)
    {
        var root = new GameObject();
        root.name = "SLOT" + slot;
        root.transform.parent = Slot.transform;

        var button = Game.NewButton(x, y, "c02_off", 30);
        DummyButtons.Add(button);
        button.OnClicked = () =>
        {
            key.ClearCursor();
            // In save mode the auto-save slot ignores clicks; in load and title modes only slots
            // that hold data open a dialog.
            if (SaveLoadMode == Mode.Save && slot != SaveData.SLOT_AUTO_SAVE)
            {
                SaveDialog(slot);
            }
            if (SaveLoadMode == Mode.Load || SaveLoadMode == Mode.Title)
            {
                if (SaveData.IsActive(slot))
                {
                    LoadDialog(slot);
                }
            }
        };
        button.gameObject.transform.parent = root.transform;
        SaveButtons.Add(button);

        if (slot == SaveData.SLOT_AUTO_SAVE)
        {
            var sprite = Game.NewSprite(x + 50, y + 50, "chrt_savepoint_auto", 31);
            sprite.gameObject.transform.parent = root.transform;
            SaveButtons.Add(sprite);
        }
        else
        {
            var sprite = Game.NewSprite(x + 50, y + 50, "chrt_savepoint", 31);
            SaveButtons.Add(sprite);
            sprite.gameObject.transform.parent = root.transform;
            // Tens and units digits become separate sprites: slot 7 uses chrt_sp_no0 and
            // chrt_sp_no7, and slot 12 uses chrt_sp_no1 and chrt_sp_no2.
            sprite = Game.NewSprite(x + 50 + 10, y + 50 + 50, "chrt_sp_no" + (slot / 10), 32);
            SaveButtons.Add(sprite);
            sprite.gameObject.transform.parent = root.transform;
            sprite = Game.NewSprite(x + 50 + 25, y + 50 + 50, "chrt_sp_no" + (slot % 10), 32);
            SaveButtons.Add(sprite);
            sprite.gameObject.transform.parent = root.transform;
        }

        if (SaveData.IsActive(slot))
        {
            var meta = SaveData.Common.SlotMeta[slot];

            var date = meta.DateStringMeta;
            var color = Color.white;

            // For English, a stored stamp in yyyy/MM/dd HH:mm form is rewritten to MM/dd/yyyy
            // HH:mm; any other format is shown as stored.
            if (GameInitialize.Lang == GameInitialize.Language.en)
			{
                var regex = "[0-9]{4}/[0-9]{2}/[0-9]{2} [0-9]{2}:[0-9]{2}";
                if (Regex.IsMatch(date, regex))
				{
                    var dt = DateTime.ParseExact(date, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
                    date = dt.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
                }
            }

            var text = Game.NewText(x + 130 - 20, y + 22, 40, date, 30, new Rect(x + 130 - 20, y + 22, 440, 40), color, Game.TextAlign.Right);
            text.transform.parent = root.transform;

            //未プレイだったチャプター名
            string next = "";
            string nextLabel;

            // A label shows as it is only if the chapter whitelist contains it; otherwise string 3
            // of the string list is shown.
            if (meta.LastSaveLabelMeta != null && ChartSelectScene.SaveWhiteList.ContainsKey(meta.LastSaveLabelMeta))
            {
                nextLabel = meta.LastSaveLabelMeta;
            }
            else
            {
                nextLabel = StrList.getStr(3);
            }

            // TryGetValue leaves next null when the label is missing or null, which triggers the
            // fallback below.
            ChartSelectScene.SaveWhiteList.TryGetValue(meta.LastSaveLabelMeta ?? string.Empty, out next);
            if (next == null)
            {
                next = StrList.getStr(2);
            }

            text = Game.NewText(x + 130 + 20, y + 80, 32, next, 22, new Rect(x + 130 + 20, y + 80, 300, 32), Color.cyan, Game.TextAlign.Left);
            text.transform.parent = root.transform;
            text = Game.NewText(x + 130 + 50, y + 80 + 32, 32, nextLabel, 20, new Rect(x + 130 + 50, y + 80 + 32, 300, 32), Color.cyan, Game.TextAlign.Left);
            text.transform.parent = root.transform;
            // The third line shows the last saved message followed by an ellipsis.
            text = Game.NewText(x + 130 + 50, y + 80 + 64, 32, meta.LastMesMeta + "……", 20, new Rect(x + 130 + 50, y + 80 + 64, 300, 32), Color.yellow, Game.TextAlign.Left);
            text.transform.parent = root.transform;
        }
        else
        {
            var color = Color.white;
            // An empty slot shows only a placeholder, which is AUTO SAVE for the auto-save slot.
            string name = "NO DATA";
            if (slot == SaveData.SLOT_AUTO_SAVE)
            {
                name = "AUTO SAVE";
            }
            var text = Game.NewText(x + 130 - 20, y + 22, 40, name, 30, new Rect(x + 130 - 20, y + 22, 440, 48), color, Game.TextAlign.Right);
            text.transform.parent = root.transform;
            SaveButtons.Add(text.GetComponent<SpriteBase>());
        }
    }

    /// <summary>
    /// Resets the mode first so a later open of this scene does not keep the old mode.
    /// </summary>
    private void Close()
    {
        SaveLoadMode = Mode.Default;
        Game.ReturnScene("ChartSelectScene", true);
    }

}
