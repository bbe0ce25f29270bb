/*
 * Runs the main story scene. It reads lines from a Script, draws narration, name plates, the
 * background and character busts, plays sound, and records enough state for a save slot to rebuild
 * the screen. Operate is the core loop. It advances Index through script.Data, adds plain lines to
 * a StringBuilder and runs "#Name(args)" commands until one that needs the player (message end,
 * choice, wait, movie, end) breaks out. Update, the tap handler, key shortcuts and timers all call
 * Operate again. Most visual and sound commands store a line in SaveData.Slot before acting, and
 * Load replays those lines through Operate to restore the scene, while operating, savable, waiting
 * and status decide when any of this may run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class MainScene : SceneBase
{
    /// <summary>
    /// Number of bust slots. It sizes bustSprite and charaNum and bounds the restore loops in Load;
    /// slot 9 gets a special depth in ImgBust and SpriteStudioOn and is hidden with the UI.
    /// </summary>
    public const int SLOT_SIZE = 10;
    /// <summary>
    /// Number of item entries per slot that Load replays.
    /// </summary>
    public const int ITEM_SIZE = 10;
    /// <summary>
    /// Value the CmpP command writes into Cmp.
    /// </summary>
    const int CMP_P = 100;

    /// <summary>
    /// One backlog entry: the rendered message, with the rendered name in front when there is one;
    /// the voice key as "a|b" or empty; the name color; and the sound effect number in force when
    /// the message ended.
    /// </summary>
    public struct BackLog
    {
        public string message;
        public string voice;
        public Color color;
        public int voiceEffect;

        public BackLog(string message, string voice, Color color, int voiceEffect)
        {
            this.message = message;
            this.voice = voice;
            this.color = color;
            this.voiceEffect = voiceEffect;
        }
    }

    /// <summary>
    /// Indexes into ButtonTextureOn and ButtonTextureOff, so its order must match both arrays.
    /// </summary>
    enum ButtonTexture
    {
        MENU,
        CHART,
        LOG,
        AUTO,
        SKIP,
        SKIP_NO
    }

    /// <summary>
    /// SKIP_NO uses the same gray image in both arrays, so the skip button looks the same pressed
    /// or released while skipping is unavailable.
    /// </summary>
    readonly static string[] ButtonTextureOn =
    {
        "xb12_on",
        "xb05_on",
        "xb04_on",
        "xb01_on",
        "xb02_on",
        "xb02_gray"
    };

    readonly static string[] ButtonTextureOff =
    {
        "xb12_off",
        "xb05_off",
        "xb04_off",
        "xb01_off",
        "xb02_off",
        "xb02_gray"
    };

    /// <summary>
    /// Normal waits for a tap. Auto lets Update call Operate once typing and voice are done. Skip
    /// lets Update advance through DoOperate, but only on text already read.
    /// </summary>
    public enum Speed
    {
        Normal,
        Skip,
        Auto
    }

    /// <summary>
    /// Any value other than Normal makes a plain Operate() return at once, so the story pauses
    /// while the menu, backlog, chart or hidden UI is up.
    /// </summary>
    public enum Status
    {
        Normal,
        Menu,
        Backlog,
        Hide,
        Chart,
    }

    /// <summary>
    /// Holds at most 50 entries; the MesEnd branch drops the oldest when a new one pushes the count
    /// past that.
    /// </summary>
    Queue<BackLog> backLogList = new Queue<BackLog>();
    Script script = new Script();
    StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Per-slot holder objects under MainScene/SLOT, where a null entry means the slot is empty.
    /// Each holder has one child named BODY that the face, item, alpha, scale and move commands
    /// look up.
    /// </summary>
    GameObject[] bustSprite = new GameObject[SLOT_SIZE];
    /// <summary>
    /// Bust number shown in each slot; ImgItem and ImgFace use it to pick the part lists for that
    /// bust.
    /// </summary>
    int[] charaNum = new int[SLOT_SIZE];
    string charaName = String.Empty;
    /// <summary>
    /// Position in script.Data of the line being handled. Operate increments it before reading, so
    /// between calls it points at the last line handled.
    /// </summary>
    int Index;
    /// <summary>
    /// Comparison register. CmpS, CmpC, CmpP and a clicked choice set it; JumpC and If read it.
    /// </summary>
    int Cmp;
    Button buttonMenu;
    Button buttonChart;
    Button buttonAuto;
    Button buttonSkip;
    Button buttonLog;
    List<SpriteBase> buttonUI = new List<SpriteBase>();
    Message message;
    Message nameMessage;
    Button white;
    SpriteBase bgWhite;
    SpriteBase messageBox;
    SpriteBase nameBack;
    SpriteBase bgBack;
    /// <summary>
    /// skipToast and autoToast follow the speed in Update, and hideToast shows while the UI is
    /// hidden.
    /// </summary>
    SpriteBase skipToast;
    SpriteBase autoToast;
    SpriteBase messageToast;
    SpriteBase hideToast;
    /// <summary>
    /// Empty marker objects whose positions MesType copies to the message for the window and
    /// full-screen layouts.
    /// </summary>
    GameObject MESBOX_WINDOW;
    GameObject MESBOX_FULL;
    /// <summary>
    /// Last value set by the SoundEffect command, starting at -1; it is copied into every backlog
    /// entry.
    /// </summary>
    int soundEffect = -1;
    public Speed speed;
    public Status status;
    bool voiceWait;
    /// <summary>
    /// While true, state commands record their line into SaveData.Slot and then return before
    /// drawing or playing, and MesSta and MesEnd break without showing text. ChapterSkip sets it
    /// and DoChapterSkip clears it.
    /// </summary>
    bool chapterSkip;
    /// <summary>
    /// Master gate for advancing. It is false while a choice is open, a movie plays, the story has
    /// ended, or Load and DoChapterSkip feed single lines into Operate.
    /// </summary>
    bool operating;
    /// <summary>
    /// True only where the player is stopped: a shown message, an open choice or FlagMesAuto. The
    /// menu, chart, log and flick actions check it through CheckSavable.
    /// </summary>
    bool savable;
    /// <summary>
    /// Seconds left on a Wait. Update counts it down and calls Operate once as it crosses zero,
    /// then keeps subtracting, so it stays negative until the next Wait; Update's skip test
    /// requires it to be below zero.
    /// </summary>
    float waiting;
    /// <summary>
    /// Cooldown during which taps are ignored; a tap or the end of a wait sets it to 0.3 seconds.
    /// </summary>
    float tapWait;
    public String date;
    /// <summary>
    /// Set by MesWin options 1 and 3, cleared by 0 and 2; it makes MesName use the x07_back plate.
    /// </summary>
    bool secret;
    /// <summary>
    /// Set by FlagMesAuto 1; while it is true, the tap handler ignores taps.
    /// </summary>
    bool flagMesAuto;
    /// <summary>
    /// Whether a name is on screen, so MesWin and Unhide know whether to show the name parts again.
    /// </summary>
    bool showName;
    string lastVoice;
    /// <summary>
    /// Index of the most recent MesSta. Save writes it to the slot, so a load resumes at the start
    /// of the current message.
    /// </summary>
    int lastIndex;
    public string StartChapter = "scenario01_start";
    /// <summary>
    /// Whether the current message has been read before, or AllSkip is on. Turning skip on and the
    /// skip button's image depend on it.
    /// </summary>
    public bool already = false;
    /// <summary>
    /// Set by the L and Save commands; the next MesEnd runs AutoSave, which clears it.
    /// </summary>
    bool autoSave;
    /// <summary>
    /// Objects created for an open choice (bars, buttons, badges). A click or Load destroys them.
    /// </summary>
    List<GameObject> dialogList = new List<GameObject>();
    /// <summary>
    /// Static guard so Update keeps only one DoOperate running at a time in skip mode.
    /// </summary>
    private static bool skipWaitFlag = false;
    int CurrentFrame;

    /// <summary>
    /// Frames since the buttons were last shown or the UI unhidden. With save.ButtonHide on, Update
    /// slides the buttons away after 150 frames.
    /// </summary>
    int ButtonHideCount;
    /// <summary>
    /// Invisible strip along the bottom that exists only while the buttons are slid away; releasing
    /// it brings them back and destroys itself.
    /// </summary>
    Button buttonRestore;

    int quakeFlag;

    public bool LoadFlag = false;

    /// <summary>
    /// Shared generator for the blink timings in ImgFace.
    /// </summary>
    static System.Random random = new System.Random();

    /// <summary>
    /// Switches to the main scene and queues a task that finds its MainScene component. A new game
    /// resets the slot with DefSlot, jumps to the label and starts Operate. A load starts the Load
    /// coroutine instead. In both cases FromBadEnd is stored, and it decides where the End command
    /// goes.
    /// </summary>
    public static void StartMain(string script, string label, bool isLoad = false, bool isBad = false)
    {
        Debug.Log("メインシーンスタート");
        AddSceneChangeTask(() =>
        {
            GameObject objMain = GameObject.Find("MainScene");
            if (objMain != null)
            {
                MainScene m = objMain.GetComponent<MainScene>();
                m.savable = false;

                if (!isLoad)
                {
                    SaveData.DefSlot();
                    m.Jump(script, label);
                    // Operate returns at once unless operating is true, so the flag is set first.
                    m.operating = true;
                    m.Operate();
                }
                else
                {
                    m.StartCoroutine(m.Load());
                    // Load turns operating back on itself after the saved lines have been
                    // replayed.
                    m.operating = false;
                }

                SaveData.Slot.FromBadEnd = isBad;
            }
        });
        Game.ChangeScene("MainScene", Game.SceneMode.Single);
    }

    /// <summary>
    /// A pending Wait makes the scene unsavable even when savable is set, so the menu, chart, log
    /// and flick actions stay off until the wait runs out.
    /// </summary>
    bool CheckSavable()
    {
        if (waiting > 0)
        {
            return false;
        }

        return savable;
    }

    /// <summary>
    /// Builds the message box, name plate, five buttons, the full-screen tap catcher and the
    /// toasts, and wires every key callback to the same handlers the buttons use. The scene starts
    /// with operating false until StartMain or Load turns it on.
    /// </summary>
    public override void SceneStart()
    {
        base.SceneStart();
        message = GameObject.Find("MainScene/Message").GetComponent<Message>();
        nameMessage = GameObject.Find("MainScene/Name").GetComponent<Message>();
        messageBox = Game.NewSprite(0f, 466, "x00", 490, false, false, true);
        // Box alpha is a quarter of save.Opacity, so an Opacity of 4 makes it fully opaque.
        // SceneActivate and MesName apply the same factor again.
        messageBox.gameObject.SetAlpha(0.25f * save.Opacity);
        nameBack = Game.NewSprite(10f, 396, "x07", 490, false, false, true);
        nameBack.gameObject.SetAlpha(0.25f * save.Opacity);
        nameMessage.transform.parent = nameBack.transform;
        nameMessage.Centering = true;


        buttonMenu = Game.NewButton(20f, 660, ButtonTextureOff[(int)ButtonTexture.MENU], 520, null, true);
        buttonMenu.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.MENU]);
        // Opening the menu resets speed and saves the slot first, so the menu sees the current
        // position. It slides the menu from y -720 to -510 over 0.2 s and disables keys until
        // MenuClosed turns them back on.
        buttonMenu.OnClicked = () =>
        {
            if (status != Status.Normal) { return; }
            if (!CheckSavable()) { return; }
            SpeedNormal();

            GameObject menu = new GameObject();
            menu.name = "MenuUI";
            MenuUI ui = menu.AddComponent<MenuUI>();
            ui.Create(this);
            ui.transform.position = new Vector3(0, -720);
            iTween.MoveTo(menu, new Vector3(0, -360 - 150, 0), 0.2f);

            Save();
            status = Status.Menu;
            key.Enabled = false;
        };
        buttonUI.Add(buttonMenu);

        buttonChart = Game.NewButton(456, 660, ButtonTextureOff[(int)ButtonTexture.CHART], 520, null, true);
        // Chart may also open from the menu. The Chart status it sets is changed back to Normal by
        // SceneActivate when this scene becomes active again.
        buttonChart.OnClicked = () =>
        {
            if (!CheckSavable()) { return; }
            if (status != Status.Normal && status != Status.Menu) { return; }
            SpeedNormal();
            Save();
            status = Status.Chart;
            ChartSelectScene.SaveLoadMode = SaveLoadScene.Mode.Default;
            Game.ChangeScene("ChartSelectScene", Game.SceneMode.Additive);
        };
        buttonUI.Add(buttonChart);
        buttonChart.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.CHART]);

        buttonLog = Game.NewButton(674, 660, ButtonTextureOff[(int)ButtonTexture.LOG], 520, null, true);
        buttonLog.OnClicked = () =>
        {
            if (!CheckSavable()) { return; }
            if (status != Status.Normal && status != Status.Menu) { return; }
            ShowBacklog();
        };
        buttonUI.Add(buttonLog);
        buttonLog.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.LOG]);

        buttonAuto = Game.NewButton(892, 660, ButtonTextureOff[(int)ButtonTexture.AUTO], 520, null, true);
        // Toggles between Auto and Normal; pressing it during Skip switches straight to Auto.
        buttonAuto.OnClicked = () =>
        {
            if (status != Status.Normal && status != Status.Menu) { return; }
            if (speed == Speed.Normal || speed == Speed.Skip)
            {
                speed = Speed.Auto;
            }
            else
            {
                SpeedNormal();
            }
        };
        buttonUI.Add(buttonAuto);
        buttonAuto.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.AUTO]);

        buttonSkip = Game.NewButton(1110, 660, ButtonTextureOff[(int)ButtonTexture.SKIP], 520, null, true);
        buttonSkip.OnClicked = () =>
        {
            // Skip can always be turned off, but turned on only when the current message has been
            // read.
            if (!already && speed != Speed.Skip) { return; }
            if (status != Status.Normal && status != Status.Menu) { return; }
            if (speed == Speed.Normal || speed == Speed.Auto)
            {
                SpeedSkip();
            }
            else
            {
                SpeedNormal();
            }
        };
        buttonUI.Add(buttonSkip);
        buttonSkip.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.SKIP]);

        // Full-screen button scaled 80 by 45 that takes taps. WipeOut and WipeIn also tint and
        // fade it as the screen-covering overlay.
        white = Game.NewButton(0, 0, "white", 0, null, true);
        white.Scale(new Vector2(80f, 45f));
        // The tap is dropped while the menu is open, during forced auto, or inside the cooldown.
        // Otherwise message.Skip is tried first and Operate runs only when that returns false.
        // Hidden UI is restored unless a Wait is counting down, auto and skip fall back to Normal,
        // and a 0.3 s cooldown starts.
        white.OnClicked = () =>
        {
            if (status == Status.Menu)
            {
                return;
            }

            if (flagMesAuto)
            {
                return;
            }

            if (tapWait > 0)
            {
                return;
            }

            if (!message.Skip())
            {
                Operate();
            }

            if (status != Status.Normal && waiting <= 0)
            {
                Unhide();
            }

            if (speed == Speed.Skip || speed == Speed.Auto)
            {
                SpeedNormal();
            }

            tapWait = 0.3f;
        };
        // The submit key reuses the tap handler, so pad and keyboard follow the same rules as a
        // tap.
        key.OnSubmitKey = () =>
        {
            white.OnClicked();
        };
        if (buttonMenu != null)
        {
            key.ShortcutMenu = buttonMenu;
        }

        // Cycles Normal, Auto, Skip and back to Normal. On unread text SpeedSkip refuses, so
        // pressing it in Auto leaves speed at Auto.
        key.OnR1Key = () =>
        {
            if (status != Status.Normal && status != Status.Menu) { return; }
            if (speed == Speed.Normal)
            {
                SpeedAuto();
            }
            else if (speed == Speed.Auto)
            {
                SpeedSkip();
            }
            else
            {
                SpeedNormal();
            }
        };
        if (buttonLog != null)
        {
            key.ShortcutL1 = buttonLog;
        }
        if (buttonChart != null)
        {
            key.ShortcutOption = buttonChart;
        }
        // Flick down hides the UI. Flick up goes through the log button's handler, so the log's
        // own checks apply too.
        key.OnFlick = (KeyInput.Direction d, int i) =>
        {
            if (!CheckSavable()) { return; }
            if (d == KeyInput.Direction.Down)
            {
                Hide();
            }
            else if (d == KeyInput.Direction.Up)
            {
                buttonLog.OnClicked();
            }
        };
        // Cancel always drops to Normal speed and brings hidden UI back.
        key.OnCancelKey = () =>
        {
            SpeedNormal();
            if (status == Status.Hide)
            {
                Unhide();
            }
        };


        // Puts the tap catcher at the menu button's depth plus one and makes it invisible; it
        // still takes clicks.
        white.gameObject.SetZ(buttonMenu.gameObject.Z() + 1f);
        white.gameObject.SetAlpha(0f);

        // Full-screen backdrop, black at start; BgColor recolors it.
        bgWhite = Game.NewSprite(0f, 0f, "white", 0, false, false, true);
        bgWhite.gameObject.name = "bgWhite";
        bgWhite.Scale(new Vector2(80f, 45f));
        bgWhite.gameObject.SetColor(Color.black);

        MESBOX_WINDOW = GameObject.Find("MainScene/MESBOX_WINDOW");
        // The window marker takes the message's starting position, so MesType 0 returns the text
        // to where the scene first placed it.
        MESBOX_WINDOW.transform.position = message.transform.position;
        MESBOX_FULL = GameObject.Find("MainScene/MESBOX_FULL");

        skipToast = Game.NewSprite(1149f, 471, "auto_01", 521, false, false, true);
        skipToast.gameObject.SetActive(false);
        skipToast.SetAnimation(20, "skip_01", "skip_02");

        autoToast = Game.NewSprite(1149f, 471, "auto_01", 521, false, false, true);
        autoToast.gameObject.SetActive(false);
        autoToast.SetAnimation(20, "auto_01", "auto_02");

        messageToast = Game.NewSprite(1173f, 611f, "a01_1", 550, false, false, true);
        messageToast.SetAnimation(3, "a01_1", "a01_2", "a01_3", "a01_4");
        messageToast.gameObject.SetActive(false);
        // Alpha follows sin(0.08 × frame) / 2 + 0.5, a pulse between 0 and 1 that repeats about
        // every 79 frames (2π / 0.08).
        messageToast.OnUpdate = () =>
        {
            if (messageToast != null)
            {
                messageToast.gameObject.SetAlpha(Mathf.Sin(0.08f * messageToast.CurrentFrame) / 2 + 0.5f);
            }
        };

        hideToast = Game.NewSprite(1173f, 611f, "t03", 550, false, false, true);
        hideToast.OnUpdate = () =>
        {
            if (hideToast != null)
            {
                // Uses plain sin without the shift and half scale, so the value runs from -1 to 1
                // over the same period of about 79 frames.
                hideToast.gameObject.SetAlpha(Mathf.Sin(0.08f * hideToast.CurrentFrame));
            }
        };
        hideToast.gameObject.SetActive(false);

        operating = false;
    }

    /// <summary>
    /// Runs when the scene becomes active again after an overlay or additive scene. It applies the
    /// window opacity again in case settings changed it, brings slid-away buttons back, and returns
    /// from Chart status to Normal.
    /// </summary>
    public override void SceneActivate()
    {
        base.SceneActivate();
        if (messageBox != null)
        {
            messageBox.gameObject.SetAlpha(0.25f * save.Opacity);
        }
        if (nameBack != null)
        {
            nameBack.gameObject.SetAlpha(0.25f * save.Opacity);
        }
        if (buttonRestore != null)
        {
            // OnReleased restores the buttons' positions and destroys buttonRestore itself.
            buttonRestore.OnReleased();
        }
        // With AllSkip on, every message counts as read, so skip stays available after returning.
        if (SaveData.Common.AllSkip)
        {
            SetAlready(true);
        }
        if (status == Status.Chart)
        {
            status = Status.Normal;
        }
    }


    void FixedUpdate()
    {
    }

    /// <summary>
    /// Each frame this advances the story in skip or auto mode, keeps the toasts in step with the
    /// speed, counts down waits and the tap cooldown, and counts frames toward hiding the buttons.
    /// </summary>
    void Update()
    {
        // Skip advances only when neither text object has typing left to skip, no wait is pending,
        // the story is running and no DoOperate is already queued.
        if (speed == Speed.Skip && already && !message.Skip() &&
            !nameMessage.Skip() && waiting < 0 && operating && !skipWaitFlag)
        {
            skipWaitFlag = true;
            StartCoroutine(DoOperate());
        }
        if (speed == Speed.Skip && already)
        {
            if (!skipToast.isActiveAndEnabled)
            {
                skipToast.gameObject.SetActive(true);
            }
            if (autoToast.isActiveAndEnabled)
            {
                autoToast.gameObject.SetActive(false);
            }
        }
        else
        {
            if (speed == Speed.Auto)
            {
                if (skipToast.isActiveAndEnabled)
                {
                    skipToast.gameObject.SetActive(false);
                }
                if (!autoToast.isActiveAndEnabled)
                {
                    autoToast.gameObject.SetActive(true);
                }
                // Operate returns at once while a wait is pending or status is not Normal, so this
                // per-frame call only moves the story on when it is ready.
                if (!message.IsSkipping() && !voiceWait)
                {
                    Operate();
                }
            }
            else
            {
                if (skipToast.isActiveAndEnabled)
                {
                    skipToast.gameObject.SetActive(false);
                }
                if (autoToast.isActiveAndEnabled)
                {
                    autoToast.gameObject.SetActive(false);
                }
            }
        }

        // The message indicator shows only at Normal speed and status, while the message object is
        // active and message.Check returns false.
        if (!message.Check() && status == Status.Normal && message.isActiveAndEnabled && operating && speed == Speed.Normal)
        {
            if (!messageToast.isActiveAndEnabled)
            {
                messageToast.gameObject.SetActive(true);
            }
        }
        else
        {
            if (messageToast.isActiveAndEnabled)
            {
                messageToast.gameObject.SetActive(false);
            }
        }

        // Fires once as the wait crosses zero. For example, waiting 0.02 with a deltaTime of 0.033
        // triggers here, is set to 0, and becomes -0.033 after the subtraction below.
        if (waiting > 0 && waiting - Time.deltaTime <= 0)
        {
            waiting = 0;
            tapWait = 0.3f;
            Operate();
        }
        waiting -= Time.deltaTime;
        tapWait -= Time.deltaTime;
        // Counts frames, not seconds: 150 frames is 2.5 s at 60 frames per second.
        ButtonHideCount++;
        if (save.ButtonHide)
        {
            if (ButtonHideCount >= 150)
            {
                if (buttonRestore == null)
                {
                    ButtonHide();
                }
            }
        }
        CurrentFrame++;
    }

    /// <summary>
    /// Runs Operate at the end of the frame and clears skipWaitFlag at the end of the next one, so
    /// skip mode moves on at most about once every two frames.
    /// </summary>
    IEnumerator DoOperate()
    {
        yield return new WaitForEndOfFrame();
        Operate();
        yield return new WaitForEndOfFrame();
        skipWaitFlag = false;
    }

    /// <summary>
    /// With no argument it continues from Index + 1 if operating, no wait is pending and status is
    /// Normal. With a line it handles that line first, as Load and DoChapterSkip do. Each pass adds
    /// text to sb or runs one command, then increments Index and reads the next line. The loop
    /// stops on a breaking command, at the end of the data, or when operating is false, so callers
    /// that keep operating false get exactly one line run.
    /// </summary>
    public void Operate(string str = null)
    {
        // Local flag 1026 is set to the opposite of save.Activate on every call; Load does the
        // same.
        if (save.Activate)
        {
            SaveData.SetFlag(FlagType.Local, 1026, false);
        }
        else
        {
            SaveData.SetFlag(FlagType.Local, 1026, true);
        }

        try
        {

            if (str == null)
            {
                if (!operating || waiting > 0)
                {
                    return;
                }

                if (status != Status.Normal)
                {
                    return;
                }

                // When no line follows Index, str stays null and the call returns with Index
                // unchanged.
                if (script.Data.Count > Index + 1)
                {
                    Index++;
                    savable = false;
                    str = script.Data[Index];
                }
            }

            if (str == null || str == String.Empty)
            {
                return;
            }

            // This name color is local, so MesEnd logs a name color only when MesName ran earlier
            // in the same call. When there is no name, MesEnd sets white.
            Color charaNameColor = Color.clear;
            int charaColor = 0;
            // Name colors picked by MesName's second argument; index 0 is white.
            Color[] charaColors = new Color[]
            {
                new Color32(255, 255, 255, 255),
                new Color32(223, 162,   3, 255),
                new Color32(188, 255,  71, 255),
                new Color32(249, 225,  62, 255),
                new Color32(169, 246, 238, 255),
                new Color32(235, 198, 209, 255),
                new Color32(103, 160, 177, 255),
                new Color32(198, 178, 177, 255),
                new Color32(191, 162, 225, 255),
                new Color32(254, 105, 180, 255),
                new Color32(251, 111,  92, 255),
                new Color32(255,   0,   0, 255)
            };
            // Message text colors picked by MesColor's argument, indexes 0 to 3.
            Color[] faceColors = new Color[]
            {
                new Color32(255, 255, 255, 255),
                new Color32(255,   0,   0, 255),
                new Color32(  0, 255, 255, 255),
                new Color32(128, 128, 128, 255)
            };

            while (true)
            {
                if (str.StartsWith("#"))
                {
                    string body;
                    string[] param;

                    Program(str, out body, out param);

                    // Ends a message. The gathered text is typed out, instantly in skip mode, the
                    // rendered name is put in front, and the result is logged. It then may
                    // auto-save, leaves skip on unread text, marks the point savable and breaks to
                    // wait for the player.
                    if (body == "MesEnd")
                    {
                        if (chapterSkip)
                        {
                            break;
                        }
                        String mes = sb.ToString();
                        sb = new StringBuilder();
                        string messageStr = string.Empty;
                        if (speed == Speed.Skip)
                        {
                            messageStr = message.Mes(mes, skip: true);
                        }
                        else
                        {
                            messageStr = message.Mes(mes);
                        }

                        if (charaName != String.Empty)
                        {
                            // Backlog text is the rendered name followed by the rendered message.
                            messageStr = nameMessage.Mes(charaName, true) + messageStr;
                        }
                        else
                        {
                            charaNameColor = Color.white;
                        }

                        backLogList.Enqueue(new BackLog(messageStr, lastVoice, charaNameColor, soundEffect));
                        // Keeps the log at 50 entries: the 51st enqueue drops the first.
                        if (backLogList.Count > 50)
                        {
                            backLogList.Dequeue();
                        }

                        charaName = String.Empty;

                        if (status != Status.Hide)
                        {
                            message.gameObject.SetActive(true);
                        }
                        if (autoSave)
                        {
                            AutoSave();
                        }
                        if (!already && speed == Speed.Skip)
                        {
                            SpeedNormal();
                        }
                        savable = true;
                        break;
                    }
                    else if (body == "MesSta")
                    {
                        // Start of a message. Its Index becomes the resume point for saves, the
                        // read record decides whether skip may go on, and the line is then marked
                        // read. With two or more arguments, param[0] and param[1] name a voice.
                        lastIndex = Index;
                        if (SaveData.HasRead(script.FileName, Index))
                        {
                            SetAlready(true);
                        }
                        else
                        {
                            SetAlready(false);
                        }
                        if (SaveData.Common.AllSkip)
                        {
                            SetAlready(true);
                        }
                        SaveData.Read(script.FileName, Index);
                        if (chapterSkip)
                        {
                            break;
                        }
                        if (param.Length >= 2)
                        {
                            // In skip mode over read text the voice is not played, but lastVoice
                            // is still recorded for the backlog.
                            if (speed != Speed.Skip || !already)
                            {
                                // voiceWait holds auto mode back until the voice-finished callback
                                // clears it (at once when there is no clip). See the auto branch in Update.
                                voiceWait = true;
                                SoundController.PlayVoice(param[0], param[1], () => { voiceWait = false; });
                            }

                            lastVoice = param[0] + "|" + param[1];
                        }
                        else
                        {
                            lastVoice = String.Empty;
                        }
                    }
                    else if (body == "Select" || body == "SelectLimited")
                    {
                        // The first argument is the number of choices. Select then gives one text
                        // per choice. SelectLimited gives pairs of text and a visibility rule, so
                        // it has 2*count arguments after the count.
                        int count = int.Parse(param[0]);
                        String[] args = new String[param.Length - 1];
                        Array.Copy(param, 1, args, 0, param.Length - 1);
                        SelectButton(count, args, body == "SelectLimited");
                        // A choice is a save point. The loop stops here and resumes when a choice
                        // button's handler calls Operate.
                        savable = true;
                        break;
                    }
                    else if (body == "Jump")
                    {
                        // Index becomes the label's line, and the loop's Index++ below continues
                        // from the line after it.
                        Jump(script.FileName, param[0]);
                    }
                    else if (body == "JumpC")
                    {
                        // Jumps only when Cmp equals param[0]. For example, after picking the
                        // second choice Cmp is 1, so #JumpC(1,label) jumps.
                        if (Cmp == int.Parse(param[0]))
                        {
                            Jump(script.FileName, param[1]);
                        }
                    }
                    else if (body == "JumpF")
                    {
                        Jump(param[0], param[1]);
                    }
                    else if (body == "If")
                    {
                        bool cmp = false;

                        // The operator can be written as a number or a symbol: 0 or "==", 1 or
                        // ">=", 2 or "<=". Any other operator leaves cmp false, so the branch is
                        // skipped.
                        if (param[0] == "0" || param[0] == "==")
                        {
                            if (Cmp == int.Parse(param[1]))
                            {
                                cmp = true;
                            }
                        }
                        else if (param[0] == "1" || param[0] == ">=")
                        {
                            if (Cmp >= int.Parse(param[1]))
                            {
                                cmp = true;
                            }
                        }
                        else if (param[0] == "2" || param[0] == "<=")
                        {
                            if (Cmp <= int.Parse(param[1]))
                            {
                                cmp = true;
                            }
                        }
                        if (!cmp)
                        {
                            // A failed test moves Index to the matching Else or EndIf. The loop's
                            // Index++ then continues after it, skipping the true branch.
                            Index = FindLine(true);
                        }
                    }
                    else if (body == "Else")
                    {
                        // Reaching Else means the true branch has just run, so Index moves to the
                        // matching EndIf to skip the else branch.
                        Index = FindLine(false);
                    }
                    else if (body == "EndIf")
                    {
                    }
                    else if (body == "Quake")
                    {
                        // In skip mode this returns from Operate, ending the call. The next
                        // Operate starts with the line after the Quake.
                        if (speed == Speed.Skip) { return; }

                        GameObject spr = GameObject.Find("MainScene/BG");
                        // Shakes the BG and SLOT objects by 30 units on each axis for 0.5 s.
                        iTween.ShakePosition(spr, iTween.Hash("x", 30, "y", 30, "time", 0.5f));
                        GameObject slot = GameObject.Find("MainScene/SLOT");
                        iTween.ShakePosition(slot, iTween.Hash("x", 30, "y", 30, "time", 0.5f));
                    }
                    else if (body == "QuakeStart")
                    {
                        // The line is stored before the skip check so a load starts the shake
                        // again. During skip or chapter skip it returns from Operate as Quake
                        // does.
                        SaveData.Slot.QuakeFlag = str;
                        if (chapterSkip || speed == Speed.Skip) { return; }

                        int type = int.Parse(param[0]);
                        GameObject spr = GameObject.Find("MainScene/BG");
                        // Strength is 10 × type, so type 2 shakes 20 units. The very long time
                        // keeps it going until QuakeStop.
                        iTween.ShakePosition(spr, iTween.Hash("x", 10 * type, "y", 10 * type, "time", 99999999));
                        GameObject slot = GameObject.Find("MainScene/SLOT");
                        iTween.ShakePosition(slot, iTween.Hash("x", 10 * type, "y", 10 * type, "time", 99999999));
                    }
                    else if (body == "QuakeStop")
                    {
                        // Storing QuakeStop's line makes a later load replay the stop and leave
                        // the scene still.
                        SaveData.Slot.QuakeFlag = str;
                        if (chapterSkip) { return; }

                        GameObject spr = GameObject.Find("MainScene/BG");
                        iTween.Stop(spr);
                        // Both objects are put back at the origin after their shake is stopped.
                        spr.transform.position = new Vector3(0, 0);
                        GameObject slot = GameObject.Find("MainScene/SLOT");
                        iTween.Stop(slot);
                        slot.transform.position = new Vector3(0, 0);
                    }
                    else if (body == "Vib")
                    {
                        if (SaveData.Common.Vibration)
                        {
                            Game.Vibrate();
                        }
                    }
                    else if (body == "Se")
                    {
                        if (speed != Speed.Skip)
                        {
                            SoundController.PlaySE(int.Parse(param[0]));
                        }
                    }
                    else if (body == "Bgm")
                    {
                        // An empty argument replays the number stored by the last Bgm that had
                        // one. BgmIn stores "#Bgm()" to use that path on load, and volume is set
                        // to full either way.
                        SaveData.Slot.Bgm = str;
                        if (chapterSkip) { return; }
                        if (param[0] != String.Empty)
                        {
                            SoundController.PlayBGM(int.Parse(param[0]));
                            SaveData.Slot.BgmNumber = param[0];
                        }
                        else
                        {
                            SoundController.PlayBGM(int.Parse(SaveData.Slot.BgmNumber));
                        }
                        SoundController.SetVolume(1.0f);
                    }
                    else if (body == "BgmStop")
                    {
                        SaveData.Slot.Bgm = str;
                        if (chapterSkip) { return; }
                        SoundController.StopBGM();
                    }
                    else if (body == "BgmOut")
                    {
                        // Records a plain stop rather than its own line, so a load after a
                        // fade-out starts with no music. The fade time defaults to 20 when the
                        // argument is missing or empty.
                        SaveData.Slot.Bgm = "#BgmStop()";
                        if (chapterSkip) { return; }
                        int time = 20;
                        if (param.Length > 0 && param[0] != string.Empty)
                        {
                            time = int.Parse(param[0]);
                        }
                        if (SoundController.IsPlaying())
                        {
                            SoundController.FadeOut(time);
                        }
                        else
                        {
                            SoundController.SetVolume(0f);
                        }
                    }
                    else if (body == "BgmIn")
                    {
                        // Records "#Bgm()", so a load replays the last BGM number at full volume.
                        // The fade-in runs only when something is playing; otherwise volume jumps
                        // to 1.
                        SaveData.Slot.Bgm = "#Bgm()";
                        if (chapterSkip) { return; }
                        Resources.UnloadUnusedAssets();
                        int time = 20;
                        if (param.Length > 0 && param[0] != string.Empty)
                        {
                            time = int.Parse(param[0]);
                        }
                        if (SoundController.IsPlaying())
                        {
                            SoundController.SetVolume(0f);
                            SoundController.FadeIn(time);
                        }
                        else
                        {
                            SoundController.SetVolume(1f);
                        }
                    }
                    else if (body == "SoundEffect")
                    {
                        // param[1] is kept in soundEffect and copied into each backlog entry
                        // logged after it.
                        soundEffect = int.Parse(param[1]);
                        controller.sound.SoundEffect(param[0], soundEffect);
                    }
                    else if (body == "SpriteStudioOn")
                    {
                        // Replaces the SSView child named SLOT plus the slot number with an
                        // instance of the prefab chosen by param[1]. Depth uses the ImgBust rule:
                        // slot n gets 20 + 20n, so slot 3 gives 80, applied as -80; slot 9 is
                        // placed from the menu button's depth.
                        int slot = int.Parse(param[0]);
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) { return; }
                        Transform previous = SSView.transform.Find("SLOT" + slot);
                        if (previous != null)
                        {
                            UnityEngine.Object.Destroy(previous.gameObject);
                        }
                        int z = 20 + slot * 20;
                        if (slot == 9)
                        {
                            z = -(int)buttonMenu.gameObject.Z() - 21;
                        }
                        UnityEngine.Object prefab = Resources.Load(ViewController.SS_PATH[int.Parse(param[1])]);
                        // When the prefab does not load, the call ends here and the slot's earlier
                        // object has already been destroyed.
                        if (prefab == null)
                        {
                            return;
                        }

                        GameObject instance = (GameObject)UnityEngine.Object.Instantiate(prefab);
                        instance.transform.parent = SSView.transform;
                        instance.SetZ(-z);
                        instance.name = "SLOT" + slot;
                    }
                    else if (body == "SpriteStudioOff")
                    {
                        int slot = int.Parse(param[0]);
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) { return; }
                        Transform previous = SSView.transform.Find("SLOT" + slot);
                        if (previous != null)
                        {
                            UnityEngine.Object.Destroy(previous.gameObject);
                        }
                    }
                    else if (body == "ImgBust")
                    {
                        // ClearBustSlot runs only when the slot holds a bust. The bust is then
                        // drawn with x from param[2], y 0 and param[3] passed as r, with no slide
                        // or fade.
                        int slot = int.Parse(param[0]);
                        if (bustSprite[slot] != null)
                        {
                            SaveData.ClearBustSlot(slot);
                        }
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) { return; }
                        ImgBust(int.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]), 0, int.Parse(param[3]), true);
                    }
                    else if (body == "ImgBustAdv")
                    {
                        int slot = int.Parse(param[0]);
                        if (bustSprite[slot] != null)
                        {
                            SaveData.ClearBustSlot(slot);
                        }
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) { return; }
                        // Arguments in the line are slot, number, x, y, fade, direction and time.
                        // Direction 1 to 4 picks where the slide starts (see ImgBust), and fade
                        // and time are tenths of a second.
                        int direction = int.Parse(param[5]);
                        int fade = int.Parse(param[4]);
                        int time = int.Parse(param[6]);
                        ImgBust(int.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]), int.Parse(param[3]), 0, false, direction, fade, time);
                    }
                    else if (body == "ImgBustXY")
                    {
                        int slot = int.Parse(param[0]);
                        if (bustSprite[slot] != null)
                        {
                            SaveData.ClearBustSlot(slot);
                        }
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) { return; }
                        // Like ImgBust, but with y from param[3] and r from param[4].
                        ImgBust(int.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]), int.Parse(param[3]), int.Parse(param[4]), false);
                    }
                    else if (body == "ImgBustOff")
                    {
                        // Removes the bust immediately, with no animation, even outside skip mode.
                        int slot = int.Parse(param[0]);
                        SaveData.ClearBustSlot(slot);
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) { return; }
                        ClearSlotSprite(slot);
                    }
                    else if (body == "ImgBustOffAdv")
                    {
                        int time = int.Parse(param[3]);
                        int slot = int.Parse(param[0]);
                        SaveData.ClearBustSlot(slot);
                        // Stores a plain ImgBustOff line, so a load leaves the slot empty without
                        // replaying the slide or fade.
                        SaveData.Slot.ImgBust[slot] = "#ImgBustOff(" + slot + ")";
                        if (chapterSkip) { return; }
                        int fade = int.Parse(param[1]);
                        int direction = int.Parse(param[2]);
                        ImgBustOff(slot, fade, direction, time);
                    }
                    else if (body == "ImgFace")
                    {

                    }
                    else if (body == "ImgFaceAdv")
                    {
                        // Parts in argument order are slot, eyebrow, eye, mouth, color and
                        // shut-eye. A negative shut-eye index means the eyes do not blink.
                        SaveData.Slot.ImgFace[int.Parse(param[0])] = str;
                        if (chapterSkip) { return; }
                        int slot = int.Parse(param[0]);
                        int eyebrow = int.Parse(param[1]);
                        int eye = int.Parse(param[2]);
                        int mouth = int.Parse(param[3]);
                        int color = int.Parse(param[4]);
                        int shutEye = int.Parse(param[5]);
                        ImgFace(slot, eyebrow, eye, mouth, color, shutEye);
                    }
                    else if (body == "ImgItem")
                    {
                        int slot = int.Parse(param[0]);
                        int number = int.Parse(param[1]);
                        int visible = int.Parse(param[2]);
                        // Stored per slot and item number; Load replays items 0 to ITEM_SIZE - 1
                        // for every slot.
                        SaveData.Slot.ImgItem[slot][number] = str;
                        if (chapterSkip) { return; }
                        ImgItem(slot, number, visible);
                    }
                    else if (body == "ImgBack")
                    {
                        SaveData.Slot.ImgBack = str;
                        if (chapterSkip) { return; }
                        ImgBack(int.Parse(param[0]));
                    }
                    else if (body == "ImgBackOff")
                    {
                        SaveData.Slot.ImgBack = str;
                        if (chapterSkip) { return; }
                        if (bgBack != null)
                        {
                            Destroy(bgBack.gameObject);
                            bgBack = null;
                        }
                    }
                    else if (body == "ImgAlpha")
                    {
                        int slot = int.Parse(param[0]);
                        int alpha = int.Parse(param[1]);
                        // Alpha is a percentage: 50 gives 0.5 on the slot's BODY.
                        SaveData.Slot.ImgAlpha[slot] = str;
                        if (chapterSkip) { return; }
                        if (bustSprite[slot] != null)
                        {
                            bustSprite[slot].transform.Find("BODY").gameObject.SetAlpha(0.01f * alpha);
                        }
                    }
                    else if (body == "ImgScale")
                    {
                        int slot = int.Parse(param[0]);
                        int scale = int.Parse(param[1]);
                        // Whole-number scale applied to BODY on x and y.
                        SaveData.Slot.ImgScale[slot] = str;
                        if (chapterSkip) { return; }
                        if (bustSprite[slot] != null)
                        {
                            bustSprite[slot].transform.Find("BODY").gameObject.ScaleTo(new Vector3(scale, scale, 1));
                        }
                    }
                    else if (body == "ImgAnim")
                    {
                        int slot = int.Parse(param[0]);
                        int type = int.Parse(param[1]);
                        int vector = int.Parse(param[2]);
                        // Inside this branch, speed is this local argument, not the Speed field.
                        int speed = int.Parse(param[3]);
                        int velocity = int.Parse(param[4]);
                        SaveData.Slot.ImgAnim[slot] = str;
                        if (chapterSkip) { return; }
                        Quake(bustSprite[slot], type, vector, speed, velocity);
                    }
                    else if (body == "BgColor")
                    {
                        SaveData.Slot.BgColor = str;
                        if (chapterSkip) { return; }
                        // Components are given 0 to 255. For example, 255,128,0 becomes (1, 0.502,
                        // 0).
                        bgWhite.gameObject.SetColor(new Color(float.Parse(param[0]) / 255f, float.Parse(param[1]) / 255f, float.Parse(param[2]) / 255f));
                    }
                    else if (body == "MesColor")
                    {
                        SaveData.Slot.MesColor = str;
                        if (chapterSkip) { return; }
                        message.baseColor = faceColors[int.Parse(param[0])];
                    }
                    else if (body == "MesType")
                    {
                        SaveData.Slot.MesType = str;
                        if (chapterSkip) { return; }
                        // Clears the shown text before moving it. 0 uses the window layout without
                        // the box; 1 uses the full layout with the box.
                        message.Mes(String.Empty, true);
                        if (param[0] == "0")
                        {
                            message.transform.position = MESBOX_WINDOW.transform.position;
                            messageBox.gameObject.SetActive(false);
                        }
                        else if (param[0] == "1")
                        {
                            message.transform.position = MESBOX_FULL.transform.position;
                            messageBox.gameObject.SetActive(true);
                        }
                    }
                    else if (body == "MesWin")
                    {
                        SaveData.Slot.MesWin = str;
                        if (chapterSkip) { return; }
                        if (messageBox != null)
                        {
                            // -1 hides the box, and the name parts when a name is shown. Other
                            // values show them again, and 1 and 3 switch to the x00_back texture
                            // and set secret, while 0 and 2 use x00.
                            if (param[0] == "-1")//0レイヤー透過
                            {
                                messageBox.gameObject.SetActive(false);
                                if (showName)
                                {
                                    nameBack.gameObject.SetActive(false);
                                    nameMessage.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                messageBox.gameObject.SetActive(true);
                                if (showName)
                                {
                                    nameBack.gameObject.SetActive(true);
                                    nameMessage.gameObject.SetActive(true);
                                }
                                if (param[0] == "0")//◇使う
                                {
                                    messageBox.SetTexture("x00");
                                    secret = false;
                                }
                                else if (param[0] == "1")//◆使う
                                {
                                    messageBox.SetTexture("x00_back");
                                    secret = true;
                                }
                                else if (param[0] == "2")//◇
                                {
                                    messageBox.SetTexture("x00");
                                    secret = false;
                                }
                                else if (param[0] == "3")//◆
                                {
                                    messageBox.SetTexture("x00_back");
                                    secret = true;
                                }
                            }
                        }
                    }
                    else if (body == "MesName")
                    {
                        SaveData.Slot.MesName = str;
                        if (chapterSkip) { return; }
                        // The color index defaults to 0 (white) when only a name is given.
                        int idx = 0;
                        if (param.Length >= 2)
                        {
                            idx = int.Parse(param[1]);
                        }
                        charaName = param[0];
                        charaNameColor = charaColors[idx];
                        if (charaNameColor == default(Color))
                        {
                            charaNameColor = new Color32(88, 255, 88, 255);
                        }
                        // An empty name hides the plate and text, and showName records which state
                        // holds for MesWin and Unhide.
                        if (charaName != String.Empty)
                        {
                            nameBack.gameObject.SetActive(true);
                            nameMessage.gameObject.SetActive(true);
                            if (secret)
                            {
                                nameBack.SetTexture("x07_back");
                            }
                            else
                            {
                                nameBack.SetTexture("x07");
                            }
                            nameBack.gameObject.SetAlpha(save.Opacity * 0.25f);
                            showName = true;
                        }
                        else
                        {
                            nameBack.gameObject.SetActive(false);
                            nameMessage.gameObject.SetActive(false);
                            showName = false;
                        }
                    }
                    else if (body == "WipeOut")
                    {
                        // param[0] picks black, white, red, green or blue, and param[1] the time
                        // in tenths of a second, default 10. Normally the overlay fades to opaque
                        // and a Wait of the same length ends the call. In skip mode it turns black
                        // at once and the loop goes on.
                        int time = 10;
                        if (param.Length > 1)
                        {
                            int.TryParse(param[1], out time);
                        }
                        Color[] colors = { Color.black, Color.white, Color.red, Color.green, Color.blue };
                        Color color = colors[int.Parse(param[0])];
                        if (speed == Speed.Skip)
                        {
                            color = Color.black;
                            white.gameObject.SetColor(color);
                            white.gameObject.SetAlpha(1);
                            iTween.Stop(white.gameObject);
                        }
                        else
                        {
                            white.gameObject.SetAlpha(0);
                            white.gameObject.SetColor(color);
                            iTween.FadeTo(white.gameObject, 1.0f, 0.1f * time);
                            // Fade and wait agree: a time of 10 fades over 0.1 × 10 = 1 s and
                            // Wait(10) sets waiting to 1 s.
                            Operate("#Wait(" + time + ")");
                            return;
                        }
                    }
                    else if (body == "WipeIn")
                    {
                        // Mirror of WipeOut: the overlay starts opaque in the chosen color and
                        // fades to clear, or clears at once in skip mode.
                        int time = 10;
                        if (param.Length > 1)
                        {
                            int.TryParse(param[1], out time);
                        }
                        Color[] colors = { Color.black, Color.white, Color.red, Color.green, Color.blue };
                        Color color = colors[int.Parse(param[0])];
                        if (speed == Speed.Skip)
                        {
                            color = Color.black;
                            white.gameObject.SetColor(color);
                            white.gameObject.SetAlpha(0);
                            iTween.Stop(white.gameObject);
                        }
                        else
                        {
                            white.gameObject.SetAlpha(1);
                            white.gameObject.SetColor(color);
                            Resources.UnloadUnusedAssets();
                            iTween.FadeTo(white.gameObject, 0.0f, 0.1f * time);
                            Operate("#Wait(" + time + ")");
                            return;
                        }
                    }
                    else if (body == "Flash")
                    {
                    }
                    else if (body == "FlagSON")
                    {
                        // S commands set Local flags and C commands set Global flags; CmpS and
                        // CmpC copy a flag into Cmp as 1 or 0.
                        SaveData.SetFlag(FlagType.Local, int.Parse(param[0]), true);
                    }
                    else if (body == "FlagSOFF")
                    {
                        SaveData.SetFlag(FlagType.Local, int.Parse(param[0]), false);
                    }
                    else if (body == "CmpS")
                    {
                        int flag = int.Parse(param[0]);
                        bool onoff = SaveData.GetFlag(FlagType.Local, flag);
                        if (onoff)
                        {
                            Cmp = 1;
                        }
                        else
                        {
                            Cmp = 0;
                        }
                    }
                    else if (body == "FlagCON")
                    {
                        SaveData.SetFlag(FlagType.Global, int.Parse(param[0]), true);
                    }
                    else if (body == "FlagCOFF")
                    {
                        SaveData.SetFlag(FlagType.Global, int.Parse(param[0]), false);
                    }
                    else if (body == "CmpC")
                    {
                        int flag = int.Parse(param[0]);
                        bool onoff = SaveData.GetFlag(FlagType.Global, flag);
                        if (onoff)
                        {
                            Cmp = 1;
                        }
                        else
                        {
                            Cmp = 0;
                        }
                    }
                    else if (body == "data")
                    {
                        // The line is stored for loads, and the public date field takes param[0].
                        SaveData.Slot.Date = str;
                        date = param[0];
                    }
                    else if (body == "CmpP")
                    {
                        Cmp = CMP_P;
                    }
                    else if (body == "End")
                    {
                        // Stops the story, then opens the ending list when this run came from a
                        // bad end, or otherwise saves common data and returns to the title.
                        operating = false;
                        savable = false;
                        if (SaveData.Slot.FromBadEnd)
                        {
                            Game.ChangeScene("EndlistScene", Game.SceneMode.Single);
                        }
                        else
                        {
                            ToTitle();
                        }
                        SaveData.ClearBustSlot(0);
                        break;
                    }
                    else if (body == "FlagMesAuto")
                    {
                        // 1 forces auto mode and makes taps ignored; 0 returns to Normal. Either
                        // value makes this a save point and ends the call.
                        if (param[0] == "0")
                        {
                            SpeedNormal();
                            flagMesAuto = false;
                        }
                        else if (param[0] == "1")
                        {
                            speed = Speed.Auto;
                            flagMesAuto = true;
                        }
                        savable = true;
                        break;
                    }
                    else if (body == "L")
                    {
                        // Records the label, with 2 in secret mode and 1 otherwise, and schedules
                        // an autosave for the next MesEnd.
                        SaveData.PutLabel(param[0], SaveData.IsSecretMode() ? 2 : 1);
                        autoSave = true;
                        Resources.UnloadUnusedAssets();
                    }
                    else if (body == "Wait")
                    {
                        // The argument is in tenths of a second, so #Wait(15) gives 1.5 s, and
                        // skip shortens any wait to 0.0001 s. At Normal speed the Operate call
                        // below returns at once because waiting is above zero, and the Update
                        // countdown resumes the story.
                        if (!operating)
                        {
                            break;
                        }
                        nameBack.gameObject.SetActive(false);
                        showName = false;
                        float sec = int.Parse(param[0]);
                        if (speed == Speed.Skip)
                        {
                            sec = 0.001f;
                        }
                        waiting = sec * 0.1f;
                        message.gameObject.SetActive(false);
                        if (speed == Speed.Normal)
                        {
                            Operate();
                        }

                        break;
                    }
                    else if (body == "Staff")
                    {
                        // Opens the ending scene on top and ends the call without changing
                        // operating.
                        SpeedNormal();
                        Game.ChangeScene("EndingScene", Game.SceneMode.Additive);
                        break;
                    }
                    else if (body == "Bonus")
                    {
                        // Needs four arguments: file name, message speed, voice name and voice
                        // character. With fewer, nothing opens but the call still ends.
                        if (param.Length > 3)
                        {
                            BonusScene.filename = param[0];
                            BonusScene.messageSpeed = int.Parse(param[1]);
                            BonusScene.VoiceName = param[2];
                            BonusScene.VoiceChara = param[3];
                            SpeedNormal();
                            Game.ChangeScene("BonusScene", Game.SceneMode.Additive);
                        }
                        break;
                    }
                    else if (body == "Save")
                    {
                        autoSave = true;
                    }
                    else if (body == "Movie")
                    {
                        // Stops music and voice, pauses the story and keys, and plays the video.
                        // Its completion callback restores operating, the message, the earlier key
                        // state, and continues with Operate.
                        SpeedNormal();
                        SoundController.StopBGM();
                        SoundController.StopVoice();
                        operating = false;
                        bool enabled = key.Enabled;
                        key.Enabled = false;
                        message.gameObject.SetActive(false);
                        VideoPlayer.PlayVideo(param[0], () =>
                        {
                            operating = true;
                            message.gameObject.SetActive(true);
                            key.Enabled = enabled;
                            Operate();
                        });
                        break;
                    }
                    else if (body == "Analytics")
                    {
                    }
                    else if (body == "Trophy")
                    {
                        Game.UnlockTrophy(int.Parse(param[0]));
                    }
                    else if (body == "Ret")
                    {
                    }
                    else if (body == "FadeTo" || body == "MoveTo" || body == "RotateTo")
                    {
                        // param[0] picks the target: 10 is the background and any other value a
                        // bust slot. param[1] is the time in tenths. FadeTo uses param[3] as alpha
                        // and RotateTo as the y angle. MoveTo treats param[2] and param[3] as a
                        // top-left corner: centre x = -640 + width / 2 + x, so a 200-wide image at
                        // x 100 moves to -440.
                        int x = 0;
                        int y = 0;
                        int index = int.Parse(param[0]);
                        float time = int.Parse(param[1]) * 0.1f;

                        if (index == 10)
                        {
                            x = int.Parse(param[2]);
                            y = int.Parse(param[3]);

                            GameObject bg = bgBack.gameObject;
                            if (bg != null)
                            {
                                Vector3 pos = bg.Pos3(x, y);

                                if (body == "FadeTo")
                                {
                                    float a = y;
                                    iTween.FadeTo(bg, iTween.Hash("a", a, "time", time));
                                }
                                else if (body == "MoveTo")
                                {
                                    pos.x = -640f + (bg.Width() / 2f) + x;
                                    pos.y = 360f - (bg.Height() / 2f) - y;
                                    pos.z = bg.Z();
                                    iTween.MoveTo(bg, iTween.Hash("x", pos.x, "y", pos.y, "time", time, "easeType", iTween.EaseType.easeOutCubic));
                                }
                                else if (body == "RotateTo")
                                {
                                    float r = y;
                                    iTween.RotateTo(bg, iTween.Hash("y", r, "time", time));
                                }
                            }
                        }
                        else
                        {

                            x = int.Parse(param[2]);
                            y = int.Parse(param[3]);

                            GameObject holder = bustSprite[index];
                            GameObject image = bustSprite[index].transform.Find("BODY").gameObject;
                            if (image != null)
                            {
                                Vector3 pos = image.Pos3(x, y);

                                if (body == "FadeTo")
                                {
                                    float a = y;
                                    iTween.FadeTo(holder, iTween.Hash("a", a, "time", time));
                                }
                                else if (body == "MoveTo")
                                {
                                    pos.x = -640f + (image.Width() / 2f) + x;
                                    pos.y = 360f - (image.Height() / 2f) - y;
                                    pos.z = image.Z();
                                    iTween.MoveTo(image, iTween.Hash("x", pos.x, "y", pos.y, "time", time, "easeType", iTween.EaseType.easeOutCubic));
                                }
                                else if (body == "RotateTo")
                                {
                                    float r = y;
                                    iTween.RotateTo(holder, iTween.Hash("y", r, "time", time));
                                }
                            }
                        }
                    }
                    else if (body == "LayerTo")
                    {
                        // Sets the slot holder's depth to minus param[1].
                        int index = int.Parse(param[0]);
                        int layer = int.Parse(param[1]);
                        bustSprite[index].SetZ(-layer);
                    }
                    else
                    {
                        // Unknown commands are logged and the loop goes on to the next line.
                        Debug.Log("未知のコマンドが入力されました:" + body);
                    }
                }
                else
                {
                    // Plain text lines join the buffer with "@n" after each one, and MesEnd passes
                    // the result to the message object.
                    sb.Append(str);
                    sb.Append("@n");
                }

                // Stops when a command cleared operating, and after the single passed-in line when
                // the caller kept operating false.
                if (!operating)
                {
                    break;
                }
                Index++;
                if (Index >= script.Data.Count)
                {
                    break;
                }
                str = script.Data[Index];
            }
        }
        catch (Exception e)
        {
            // Any exception, such as int.Parse on a bad or missing argument, is logged and ends
            // the call. Index stays at that line, so the next Operate starts after it.
            Debug.LogError("Error:" + e.Message + "\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Clears the flag and does nothing while the story is stopped. Otherwise it shows an animated
    /// icon, and after 0.5 s saves the position to the auto-save slot and common data, then fades
    /// the icon over 3 s and destroys it.
    /// </summary>
    void AutoSave()
    {
        if (!operating)
        {
            autoSave = false;
            return;
        }
        SpriteBase spr = Game.NewSprite(1218, 591f, "autosave01", 550, false, false, true);
        spr.SetAnimation(10, "autosave01", "autosave02", "autosave03", "autosave04");
        autoSave = false;
        StartCoroutine(Game.Delay(0.5f, delegate ()
        {
            Save();
            SaveData.SaveSlot(SaveData.SLOT_AUTO_SAVE, delegate ()
            {
                SaveData.SaveCommon(() =>
                {
                    iTween.FadeTo(spr.gameObject, 0, 3);
                    Destroy(spr.gameObject, 3);
                });
            });
        }));
    }

    /// <summary>
    /// Stacks the choice bars 128 units apart, with the top at 360 - 64 × count: three choices sit
    /// at 168, 296 and 424. A click sets Cmp to the choice index, removes the other objects, waits
    /// 1 s and resumes the story.
    /// </summary>
    void SelectButton(int count, String[] args, bool limited)
    {
        operating = false;
        SpeedNormal();

        List<Button> buttons = new List<Button>();

        for (int i = 0; i < count; i++)
        {
            string text;
            string visible;
            if (!limited)
            {
                text = args[i];
                visible = string.Empty;
            }
            else
            {
                text = args[i * 2];
                visible = args[i * 2 + 1];
            }
            int h = 360 - 64 * count;
            SpriteBase buttonBack = Game.NewSprite(189f, h + 128 * i, "select_bar_u01_1", 562, false, false, true);
            buttonBack.SetAnimation(20, "select_bar_u01_1", "select_bar_u01_2", "select_bar_u01_3", "select_bar_u01_4", "select_bar_u01_3", "select_bar_u01_2");
            dialogList.Add(buttonBack.gameObject);

            // "@s" becomes a full-width space in every language; "@c" becomes a comma only in
            // Japanese.
            if (GameInitialize.Lang == GameInitialize.Language.ja)
            {
                text = text.Replace("@s", "　");
                text = text.Replace("@c", ",");
            }
            else
            {
                text = text.Replace("@s", "　");
            }
            Button but = Game.NewButton(189f, h + 128 * i, "select_bar_off", 563, text, true);
            dialogList.Add(but.gameObject);
            int choice = i;
            but.OnClicked = () =>
            {
                // Clicks are ignored on a locked button, before its fade-in passes 0.8 alpha, or
                // when status is not Normal.
                if (!but.Enabled)
                {
                    return;
                }
                if (but.gameObject.GetAlpha() < 0.8f)
                {
                    return;
                }
                if (status != Status.Normal) { return; }
                foreach (GameObject o in dialogList)
                {
                    if (o != but.gameObject)
                    {
                        UnityEngine.Object.Destroy(o);
                    }
                    else
                    {
                        iTween.FadeTo(but.gameObject, 0, 1);
                        UnityEngine.Object.Destroy(but.gameObject, 1f);
                    }
                }
                dialogList.Clear();
                Cmp = choice;
                key.ClearCursor();
                key.FirstTarget = null;
                // The one-second wait blocks saving and plain Operate calls while the picked bar
                // fades out. The delayed call then sets operating and continues.
                waiting = 1.0f;
                StartCoroutine(Game.Delay(1.0f, ()=> { operating = true; Operate(); }));
            };
            buttons.Add(but);
            // A locked button keeps its bar but loses its text and is disabled.
            bool locked = KeySelectButton(but, visible);
            if (locked && but.Text != null)
            {
                UnityEngine.Object.Destroy(but.Text);
                but.Enabled = false;
            }

            but.gameObject.SetAlpha(0);
            iTween.FadeTo(but.gameObject, iTween.Hash("alpha", 1, "time", 1f));
        }
        // Sets key navigation order over the buttons.
        KeyInput.SetAutoOrder(buttons.ToArray());
        // buttons[0] throws when count is 0, so Select must name at least one choice.
        key.FirstTarget = buttons[0].gameObject;
        // The story stays stopped until a choice is clicked.
        operating = false;
    }

    /// <summary>
    /// Reads '&amp;'-joined rules such as "f12&amp;d5". A d rule whose Global flag is on adds a
    /// marker and returns false at once. The first f rule whose Global flag is off locks the
    /// button. Then a lock icon is added when locked, and each f rule below 100 gets an on/off
    /// badge with the flag's two digits: f23 draws chrt_el2 and chrt_el3. Unlimited choices pass an
    /// empty string, which gives no rules.
    /// </summary>
    bool KeySelectButton(SpriteBase btn, string str)
    {
        bool locked = false;

        String[] rules = str.Split('&');
        foreach (string rule in rules)
        {
            if (rule.StartsWith("d"))
            {
                int flag = int.Parse(rule.Substring(1));

                if (SaveData.GetFlag(FlagType.Global, flag))
                {

                    Vector2 pos = btn.gameObject.Pos2(btn.gameObject.transform.position);
                    pos.x += btn.Width() - 96;
                    pos.y += (btn.Height() - 64) / 2;
                    var b = Game.NewSprite(pos.x, pos.y, "select_e03", -btn.gameObject.Z() + 1f, false, false, true);
                    dialogList.Add(b.gameObject);
                    return false;
                }
            }
            else if (rule.StartsWith("f"))
            {
                int flag = int.Parse(rule.Substring(1));

                if (!SaveData.GetFlag(FlagType.Global, flag))
                {
                    locked = true;
                    break;
                }
            }
        }
        // Badges step 48 units left per rule, starting 96 from the right edge. For "f5&f23", f5
        // sits at width - 96 and f23 at width - 144.
        int i = 0;
        {
            float z = -btn.gameObject.Z() + 1f;
            if (locked)
            {
                Vector2 pos = btn.gameObject.Pos2(btn.gameObject.transform.position);
                pos.x += (btn.Width() - 64) / 2;
                pos.y += (btn.Height() - 64) / 2;
                var b = Game.NewSprite(pos.x, pos.y, "select_e01", z, false, false, true);
                dialogList.Add(b.gameObject);
            }
            foreach (string rule in rules)
            {
                if (rule.StartsWith("f"))
                {
                    int flag = int.Parse(rule.Substring(1));


                    // Flags of 100 or more get no badge, and because continue skips i++ they do
                    // not move later badges.
                    if (flag >= 100)
                    {
                        continue;
                    }
                    string filename = SaveData.GetFlag(FlagType.Global, flag) ? "select_e02_on" : "select_e02_off";
                    Vector2 pos = btn.gameObject.Pos2(btn.gameObject.transform.position);
                    pos.x += btn.Width() - (96 + 48 * i);
                    pos.y += (btn.Height() - 64) / 2;
                    var b = Game.NewSprite(pos.x, pos.y, filename, z + i, false, false, true);
                    dialogList.Add(b.gameObject);

                    b = Game.NewSprite(pos.x + 18, pos.y + 11, "chrt_el" + flag / 10, z + 1f + i, false, false, true);
                    dialogList.Add(b.gameObject);
                    b = Game.NewSprite(pos.x + 31, pos.y + 11, "chrt_el" + flag % 10, z + 1f + i, false, false, true);
                    dialogList.Add(b.gameObject);
                }
                i++;
            }

            return locked;
        }
    }

    /// <summary>
    /// Records the label, loads another script file only when the name differs, and sets Index to
    /// the label's line, or 0 when the label is unknown. operating is put back afterwards, so a
    /// Jump inside Operate keeps the loop running.
    /// </summary>
    void Jump(string scriptName, string label)
    {
        SaveData.PutLabel(label, SaveData.IsSecretMode() ? 2 : 1);
        bool wasOperating = operating;
        operating = false;
        savable = false;
        if (script.FileName != scriptName)
        {
            script.LoadFile(StrList.getScriptFolder() + "/" + scriptName);
        }

        if (script.LabelList.ContainsKey(label))
        {
            Index = script.LabelList[label];
        }
        else
        {
            Index = 0;
        }
        operating = wasOperating;
    }

    /// <summary>
    /// Moves every UI button by -100 on y over 1 s and lays a 1280 × 40 empty button at y 680 along
    /// the bottom. Releasing that strip stops the moves, restores the first positions, resets the
    /// count and removes the strip.
    /// </summary>
    void ButtonHide()
    {
        ButtonHideCount = 0;
        if (buttonRestore != null)
        {
            Destroy(buttonRestore.gameObject);
        }
        foreach (SpriteBase spr in buttonUI)
        {
            iTween.MoveBy(spr.gameObject, new Vector3(0, -100, 0), 1);
        }
        int y = 720 - 40;
        buttonRestore = Game.NewEmptyButton(0, y, 1280, 40, 1001);
        buttonRestore.OnReleased = () =>
        {
            foreach (SpriteBase spr in buttonUI)
            {
                iTween.Stop(spr.gameObject);
                spr.RestoreInitialPos();
            }
            ButtonHideCount = 0;
            Destroy(buttonRestore.gameObject);
            buttonRestore = null;
        };


    }

    /// <summary>
    /// Splits "#Body(a,b)" into "Body" and ["a","b"]. The last ')' closes the arguments; for
    /// example, "#If(&gt;=,3)" gives body "If" and ["&gt;=","3"]. "#Bgm()" gives one empty
    /// argument, and a line with no '(' makes Substring throw.
    /// </summary>
    void Program(string str, out string body, out string[] param)
    {
        string sub = str.Substring(1);
        int ofs1 = sub.IndexOf("(");
        int ofs2 = sub.LastIndexOf(")");
        body = sub.Substring(0, ofs1);
        string pStr = sub.Substring(ofs1 + 1, ofs2 - ofs1 - 1);
        param = pStr.Split(',');
    }

    /// <summary>
    /// Returns the script index of the line that ends a branch. The search starts at the line after
    /// Index and counts nested If/EndIf pairs, so an inner EndIf does not end the outer branch.
    /// With stopAtElse true (the If condition failed), it stops at the first Else or EndIf at depth zero.
    /// With stopAtElse false (an Else reached after the true branch ran), it stops only at EndIf.
    /// </summary>
    int FindLine(bool stopAtElse)
    {
        int index = 0;
        int nest = 0;

        // Every If needs a matching EndIf, since the search ends only when it finds one, or an
        // Else when stopAtElse is set.
        for (int i = Index + 1; ; i++)
        {
            string str = script.Data[i];

            if (str.StartsWith("#"))
            {
                string body;
                string[] param;

                Program(str, out body, out param);

                if (nest == 0 && (body == "EndIf" || (body == "Else" && stopAtElse != false)))
                {
                    index = i;
                    break;
                }

                // The depth test comes first, so an inner If raises the depth before its own EndIf
                // lowers it again.
                if (body == "If")
                {
                    nest++;
                }
                else if (body == "EndIf")
                {
                    nest--;
                }
            }
        }
        return index;
    }

    /// <summary>
    /// Replaces the background sprite and parents it under MainScene/BG, which Quake, QuakeStart
    /// and QuakeStop shake and reset.
    /// </summary>
    void ImgBack(int n)
    {
        if (bgBack != null)
        {
            Destroy(bgBack.gameObject);
        }
        bgBack = Game.NewSprite(0, 0, ViewController.BG_PATH[n], 10, false, false, true);
        bgBack.transform.parent = GameObject.Find("MainScene/BG").transform;
    }

    /// <summary>
    /// Clears any bust already in the slot, then builds an empty SpriteBase holder named after the
    /// slot under MainScene/SLOT with the image as its BODY child. An unknown bust number leaves
    /// path null. A slide starts the holder at an edge and tweens it back to where it was built
    /// over time / 10 s; fade brings the image from 0 to full over fade / 10 s. Neither animation
    /// runs in skip mode.
    /// </summary>
    void ImgBust(int slot, int number, float x, float y, int r, bool yAuto, int direction = 0, int fade = 0, int time = 0, float scaleX = 1f, float scaleY = 1f)
    {
        string path = null;

        if (ViewController.BUST_PATH.ContainsKey(number))
        {
            path = ViewController.BUST_PATH[number];
        }
        else
        {
            Debug.Log("立ち絵未実装");
        }

        if (bustSprite[slot] != null)
        {
            ClearSlotSprite(slot);
        }

        // Depth is 20 + 20 × slot, so slot 4 gets 100. Slot 9 takes minus the menu button's depth
        // minus 21 instead.
        int z = 20 + slot * 20;
        if (slot == 9)
        {
            z = -(int)buttonMenu.gameObject.Z() - 21;
        }

        var holder = new GameObject();
        holder.name = "" + slot;
        holder.transform.parent = GameObject.Find("MainScene/SLOT").transform;
        holder.AddComponent<SpriteBase>();
        var image = Game.NewSprite(x, y, path, z, false, false, true);
        image.transform.parent = holder.transform;
        image.name = "BODY";
        bustSprite[slot] = holder;
        charaNum[slot] = number;
        Vector3 roll = holder.transform.position;
        if (direction != 0 && speed != Speed.Skip)
        {
            // Start points: 1 at x 640, 2 at y -360, 3 at x -640, 4 at y 360; the other axis keeps
            // the built position.
            if (direction == 1)
            {
                holder.transform.position = new Vector3(640, roll.y, roll.z);
            }
            if (direction == 2)
            {
                holder.transform.position = new Vector3(roll.x, -360, roll.z);
            }
            if (direction == 3)
            {
                holder.transform.position = new Vector3(-640, roll.y, roll.z);
            }
            if (direction == 4)
            {
                holder.transform.position = new Vector3(roll.x, 360, roll.z);
            }
            iTween.MoveTo(holder, roll, 0.1f * time);
        }
        if (fade != 0 && speed != Speed.Skip)
        {
            image.gameObject.SetAlpha(0);
            iTween.FadeTo(image.gameObject, iTween.Hash("alpha", 1, "time", 0.1f * fade));
        }
    }

    /// <summary>
    /// Without skip and with a fade or a direction, it animates. A fade tweens the holder to alpha
    /// 0 over fade / 10 s and clears the slot afterwards. A direction moves the holder past the
    /// matching edge by the image's size over time / 10 s. In skip mode, or with neither, the slot
    /// is cleared at once.
    /// </summary>
    void ImgBustOff(int slot, int fade, int direction, int time)
    {
        GameObject holder = bustSprite[slot];
        if (bustSprite[slot] != null)
        {
            if (speed == Speed.Skip || (fade == 0 && direction == 0))
            {
                ClearSlotSprite(slot);
            }
            else
            {

                if (fade > 0)
                {
                    iTween.FadeTo(bustSprite[slot], iTween.Hash("a", 0, "time", 0.1f * fade));
                    GameObject deleteBust = bustSprite[slot];
                    int bustSlot = slot;
                    StartCoroutine(Game.Delay(fade * 0.1f, () =>
                    {
                        // Checking against the captured holder keeps a bust drawn into the slot
                        // during the fade from being removed.
                        if (deleteBust == bustSprite[bustSlot])
                        {
                            ClearSlotSprite(slot);
                            deleteBust = null;
                        }
                    }));
                    if (bustSprite[slot] != null)
                    {
                        Destroy(bustSprite[slot].transform.Find("Color"));
                    }
                }
                if (direction != 0)
                {
                    float mx = 0f;
                    float my = 0f;
                    GameObject image = bustSprite[slot].transform.Find("BODY").gameObject;
                    if (direction == 1)
                    {
                        mx = -640f - image.Width();
                        my = holder.Y();
                    }
                    if (direction == 2)
                    {
                        mx = holder.X();
                        my = -360f - image.Height();
                    }
                    if (direction == 3)
                    {
                        mx = 640f + image.Width();
                        my = holder.Y();
                    }
                    if (direction == 4)
                    {
                        mx = holder.X();
                        my = 360f + image.Height();
                    }
                    iTween.MoveTo(holder, new Vector3(mx, my, holder.Z()), 0.1f * time);
                }
            }
        }
    }

    /// <summary>
    /// Item numbers start at 1 in ITEM_PATH, so item 1 reads index 0, and visible 0 just removes
    /// ITEM plus the number. A new item shares BODY's left and top edges: BODY 400 wide with an
    /// item 100 wide shifts x by -150.
    /// </summary>
    void ImgItem(int slot, int item, int visible)
    {
        GameObject upper = GameObject.Find("MainScene/SLOT/" + slot + "/BODY");
        if (upper == null)
        {
            return;
        }
        int number = charaNum[slot];

        if (visible == 0)
        {
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/ITEM" + item));
        }
        else if (ViewController.ITEM_PATH[number] != null && ViewController.ITEM_PATH[number].Count > item - 1)
        {
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/ITEM" + item));
            SpriteBase spr = Game.NewSprite(0, 0, ViewController.ITEM_PATH[number][item - 1], -upper.Z() + 5 + item, false, false, true);
            spr.transform.parent = upper.transform;
            spr.transform.localScale = new Vector3(1, 1, 1);
            spr.gameObject.AddComponent<FollowFade>();
            Vector3 pos = upper.transform.position;
            pos.x = pos.x - (GameExtention.Width(upper) - spr.Width()) / 2;
            pos.y = pos.y + (GameExtention.Height(upper) - spr.Height()) / 2;
            spr.gameObject.transform.position = pos;
            spr.gameObject.transform.Translate(new Vector3(0, 0, -10 - item));
            spr.name = "ITEM" + item;
        }
    }

    /// <summary>
    /// Replaces the BROW, EYE, MOUTH and COLOR children of the slot's BODY. A part whose index is
    /// past its list keeps the old sprite. setPos stacks each created part one z unit further from
    /// BODY than the last, counting only parts actually created.
    /// </summary>
    void ImgFace(int slot, int brow, int eye, int mouth, int faceColor, int shutEye)
    {
        GameObject upper = GameObject.Find("MainScene/SLOT/" + slot + "/BODY");
        if (upper == null)
        {
            return;
        }
        SpriteBase upperSpr = upper.GetComponent<SpriteBase>();
        int number = charaNum[slot];
        int count = 1;
        Action<SpriteBase, string> setPos = (s, name) =>
        {
            s.transform.parent = upper.transform;
            s.transform.localScale = new Vector3(1, 1, 1);

            if (s.gameObject.GetComponent<FollowFade>() == null)
            {
                s.gameObject.AddComponent<FollowFade>();
            }

            Vector3 pos = upper.transform.position;
            pos.x = pos.x - (upper.Width() - s.Width()) / 2;
            pos.y = pos.y + (upper.Height() - s.Height()) / 2;
            pos.z = upper.transform.position.z - count;
            s.transform.position = pos;
            s.name = name;
            count++;
        };
        if (ViewController.BROW_PATH.ContainsKey(number) && ViewController.BROW_PATH[number].Count > brow)
        {
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/BROW"));
            SpriteBase spr = Game.NewSprite(0, 0, ViewController.BROW_PATH[number][brow], 0, upper, false, true);
            setPos(spr, "BROW");
        }
        if (ViewController.EYE_PATH.ContainsKey(number) && ViewController.EYE_PATH[number].Count > eye)
        {
            SpriteBase spr = null;
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/EYE"));
            if (shutEye >= 0)
            {
                spr = Game.NewSprite(0, 0, ViewController.EYE_PATH[number][eye], 0, upper, false, true);
                string path = ViewController.EYE_PATH[number][eye];
                string path2 = ViewController.EYE_PATH[number][shutEye];
                spr.SetAnimation(0, path, path2);
                // Timing alternates open and shut images: open 50 to 109, shut 4, again 50 to 109
                // and 4, then 10 to 12 and 4, since Next(60) gives 0 to 59 and Next(3) gives 0 to
                // 2.
                spr.TimingArray = new int[]{ 50 + random.Next(60), 4, 50 + random.Next(60), 4, 10 + random.Next(3), 4 } ;
            }
            else
            {
                spr = Game.NewSprite(0, 0, ViewController.EYE_PATH[number][eye], 0, upper, false, true);
            }
            setPos(spr, "EYE");
        }
        if (ViewController.MOUTH_PATH.ContainsKey(number) && ViewController.MOUTH_PATH[number].Count > mouth)
        {
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/MOUTH"));
            SpriteBase spr = Game.NewSprite(0, 0, ViewController.MOUTH_PATH[number][mouth], 0, upper, false, true);
            setPos(spr, "MOUTH");
        }
        if (ViewController.COLOR_PATH.ContainsKey(number) && ViewController.COLOR_PATH[number].Count > faceColor)
        {
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/COLOR"));
            // An empty path means no color overlay for that index, so the old COLOR child is only
            // removed.
            if (String.Empty != ViewController.COLOR_PATH[number][faceColor])
            {
                SpriteBase spr = Game.NewSprite(0, 0, ViewController.COLOR_PATH[number][faceColor], 0, upper, false, true);
                setPos(spr, "COLOR");
            }
            else
            {
                Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/COLOR"));
            }
        }
    }
    /// <summary>
    /// vector 1 moves on x, 2 on y, 3 on both. Types 1 and 2 replace the holder's
    /// SpriteBase.OnUpdate to set its local position each frame. Type 2 circles with radius
    /// velocity and period speed / 10 s, so speed 20 makes one turn in 2 s. Type 3 starts a looping
    /// 5-unit iTween shake.
    /// </summary>
    void Quake(GameObject spr, int type, int vector, int speed, int velocity)
    {
        Debug.Log("type=" + type + "," + vector + "," + speed + "," + velocity);
        bool x = false;
        bool y = false;
        if (vector == 1)
        {
            x = true;
        }
        if (vector == 2)
        {
            y = true;
        }
        if (vector == 3)
        {
            x = true;
            y = true;
        }
        if (type == 1)
        {
            SpriteBase spriteBase = spr.GetComponent<SpriteBase>();
            spriteBase.OnUpdate = () =>
            {
                if (spr == null)
                {
                    spriteBase.OnUpdate = null;
                    return;
                }

                float offset = velocity * 0.01f * Math.Abs(Time.time / 2f * speed * 0.01f % 100 + (Time.frameCount / 2f * speed * 0.01f % 100f - 100f));
                spr.transform.localPosition = new Vector3(x ? offset : 0, y ? offset : 0, 0);
            };
        }
        else if (type == 2)
        {
            SpriteBase spriteBase = spr.GetComponent<SpriteBase>();
            float deltaTime = 0f;
            spriteBase.OnUpdate = () =>
                {
                    deltaTime += Time.deltaTime;
                    float offsetX = (float)(Math.Cos(10f * deltaTime * Math.PI * 2f / speed) * (float)velocity);
                    float offsetY = (float)(Math.Sin(10f * deltaTime * Math.PI * 2f / speed) * (float)velocity);
                    spr.transform.localPosition = new Vector3(x ? offsetX : 0, y ? offsetY : 0, 0);
                };
        }
        else if (type == 3)
        {
            iTween.ShakePosition(spr, iTween.Hash("x", x ? 5 : 0, "y", y ? 5 : 0, "time", 999999, "loopType", "loop"));
        }
    }

    /// <summary>
    /// Clears the array entry and destroys the holder at once rather than at frame end, so a new
    /// holder with the same path built right after is the one GameObject.Find returns.
    /// </summary>
    void ClearSlotSprite(int slot)
    {
        bustSprite[slot] = null;
        GameObject target = GameObject.Find("MainScene/SLOT/" + slot);
        if (target != null)
        {
            DestroyImmediate(target);
        }
    }

    /// <summary>
    /// Unread text shows the gray skip image both pressed and released. During chapter skip the
    /// images are left alone.
    /// </summary>
    public void SetAlready(bool flag)
    {
        already = flag;
        if (buttonSkip != null && !chapterSkip)
        {
            buttonSkip.SetNormalImage(flag ? ButtonTextureOff[(int)ButtonTexture.SKIP] : ButtonTextureOff[(int)ButtonTexture.SKIP_NO]);
            buttonSkip.SetPressedImage(flag ? ButtonTextureOn[(int)ButtonTexture.SKIP] : ButtonTextureOff[(int)ButtonTexture.SKIP_NO]);
        }
    }

    public void SpeedNormal()
    {
        speed = Speed.Normal;
    }
    /// <summary>
    /// Refuses on unread text. Starting skip stops any playing voice and sound effect.
    /// </summary>
    public void SpeedSkip()
    {
        if (!already)
        {
            return;
        }
        speed = Speed.Skip;
        SoundController.StopVoice();
        SoundController.StopSE();
    }
    public void SpeedAuto()
    {
        speed = Speed.Auto;
    }

    /// <summary>
    /// Opens the backlog overlay only once and only from Normal or Menu. When it exists, it gets a
    /// copy of the log and this scene, and the UI is hidden.
    /// </summary>
    public void ShowBacklog()
    {
        if (GameObject.Find("BacklogScene") != null)
        {
            return;
        }
        if (status != Status.Normal && status != Status.Menu)
        {
            return;
        }
        status = Status.Backlog;
        Game.ChangeScene("BacklogScene", Game.SceneMode.Overlay);
        AddSceneChangeTask(() =>
        {
            GameObject backlog = GameObject.Find("BacklogScene");
            if (backlog != null)
            {
                backlog.GetComponent<BacklogScene>().ShowLog(backLogList.ToArray(), this);
                // Hide changes status only from Normal or Menu, so the status stays Backlog here
                // until BacklogClosed.
                Hide();
            }
        });
    }

    public void BacklogClosed()
    {
        if (status == Status.Backlog)
        {
            status = Status.Normal;
        }
        Unhide();
    }

    public void MenuClosed()
    {
        if (status == Status.Menu)
        {
            status = Status.Normal;
        }
        key.Enabled = true;
    }

    /// <summary>
    /// Hides the buttons, texts and slot 9 bust, slides the box and name plate down 500 units over
    /// 0.3 s, resets speed and shows the hide toast.
    /// </summary>
    public void Hide()
    {
        foreach (SpriteBase spr in buttonUI)
        {
            spr.gameObject.SetActive(false);
        }
        message.gameObject.SetActive(false);
        iTween.MoveBy(messageBox.gameObject, new Vector3(0, -500), 0.3f);
        nameMessage.gameObject.SetActive(false);
        iTween.MoveBy(nameBack.gameObject, new Vector3(0, -500), 0.3f);

        if (bustSprite[9] != null)
        {
            bustSprite[9].gameObject.SetActive(false);
        }

        if (status == Status.Normal || status == Status.Menu)
        {
            status = Status.Hide;
        }

        SpeedNormal();
        if (hideToast != null)
        {
            hideToast.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Reverses Hide: stops the slides, restores the starting positions, shows the name only if
    /// showName is set, and restarts the button-hide count.
    /// </summary>
    public void Unhide()
    {
        foreach (SpriteBase spr in buttonUI)
        {
            spr.gameObject.SetActive(true);
        }
        message.gameObject.SetActive(true);
        iTween.Stop(messageBox.gameObject);
        messageBox.RestoreInitialPos();
        if (showName)
        {
            nameMessage.gameObject.SetActive(true);
        }
        iTween.Stop(nameBack.gameObject);
        nameBack.RestoreInitialPos();
        if (bustSprite[9] != null)
        {
            bustSprite[9].gameObject.SetActive(true);
        }

        if (status == Status.Hide)
        {
            status = Status.Normal;
        }

        ButtonHideCount = 0;
        if (hideToast != null)
        {
            hideToast.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stops the story and sets chapterSkip, then shows a wait dialog and runs DoChapterSkip with
    /// keys disabled.
    /// </summary>
    public void ChapterSkip()
    {
        if (!operating)
        {
            return;
        }
        operating = false;
        chapterSkip = true;
        StartCoroutine(Game.ShowWaitDialog(() =>
        {
            key.Enabled = false;
            StartCoroutine(DoChapterSkip());
        }));
    }

    /// <summary>
    /// Walks forward one line at a time and runs only lines starting with a listed prefix through
    /// Operate, which records state without drawing during chapter skip. Matching is by prefix, so
    /// "#L" also admits commands such as LayerTo, and "#Cmp" covers CmpS, CmpC and CmpP. It yields
    /// every 100 lines and stops at a Select or End line.
    /// </summary>
    public IEnumerator DoChapterSkip()
    {
        int count = 0;
        while (true)
        {
            Index++;
            var str = script.Data[Index];

            String[] prefix =
            {
                //スキップする処理
                "#L",

                //メッセージ・変更系
                "#MesColor","#MesType","#MesWin","#MesName","#MesSta","#MesEnd",

                //背景
                "#ImgBack","#BgColor",

                //BGM処理
                "#Bgm",

                //立ち絵
                "#ImgBust","#ImgBustAdv","#ImgBustXY","#ImgBustXYScaled","#ImgBustOff","#ImgBustOffAdv",

                //フェイス
                "#ImgFaceAdv","#ImgEmo",

                //アイテム
                "#ImgItem",

                "#ImgAlpha","#ImgScale", "#ImgAnim",

                //演出
                "#QuakeStart","#QuakeStop",
                "#ImgBackOff",

                //フラグ
                "#FlagC","#FlagS","#FlagI",

                //条件分岐
                "#If","#EndIf","#Jump","#Else",

                "#Cmp","#CmpC",

                "#data","#Trophy","#SpriteStudio"
            };

            foreach (var v in prefix)
            {
                if (str.StartsWith(v))
                {
                    Operate(str);
                    break;
                }
            }

            if (str.StartsWith("#Select") || (str.StartsWith("#End") && !str.StartsWith("#EndIf")))
            {
                // Steps back one line so the resumed story reads the Select or End again.
                Index--;
                break;
            }

            count++;
            if (count % 100 == 0)
            {
                yield return null;
            }
        }
        chapterSkip = false;
        message.LastMes = StrList.getStr(15);
        // Saves, writes the auto-save slot and common data, loads that slot back, and restarts the
        // scene through StartMain as a load.
        Save();
        StartCoroutine(Game.CloseWaitDialog(() =>
        {
            SaveData.SaveSlot(SaveData.SLOT_AUTO_SAVE, delegate ()
            {
                SaveData.SaveCommon(() =>
                {
                    SaveData.LoadSlot(SaveData.SLOT_AUTO_SAVE, delegate ()
                    {
                        MainScene.StartMain(string.Empty, string.Empty, true, SaveData.Slot.FromBadEnd);
                    }, false);
                });
            });

        }));
    }

    /// <summary>
    /// Clears busts and choice objects, reloads the script, and replays the saved lines through
    /// Operate with operating false, so each runs alone. Order: background, BGM, colors, layout,
    /// name, quake and date, then each slot's bust, face, scale, alpha, animation and items. Empty
    /// saved entries hit Operate's empty check and do nothing.
    /// </summary>
    public IEnumerator Load()
    {
        if (StaticViewController.Loading != null)
        {
            StaticViewController.Loading.gameObject.SetActive(true);
        }
        yield return new WaitForFixedUpdate();
        Resources.UnloadUnusedAssets();
        if (save.Activate)
        {
            SaveData.SetFlag(FlagType.Local, 1026, false);
        }
        else
        {
            SaveData.SetFlag(FlagType.Local, 1026, true);
        }
        for (int i = 0; i < SLOT_SIZE; i++)
        {
            ClearSlotSprite(i);
        }
        foreach (GameObject obj in dialogList)
        {
            UnityEngine.Object.Destroy(obj);
        }

        SoundController.StopBGM();
        operating = false;
        script = new Script();
        script.LoadFile(SaveData.Slot.ScriptName);
        Operate(SaveData.Slot.ImgBack);
        Operate(SaveData.Slot.Bgm);
        Operate(SaveData.Slot.BgColor);
        Operate(SaveData.Slot.MesColor);
        Operate(SaveData.Slot.MesType);
        Operate(SaveData.Slot.MesWin);
        Operate(SaveData.Slot.MesName);
        Operate(SaveData.Slot.QuakeFlag);
        Operate(SaveData.Slot.Date);
        for (int slot = 0; slot < SLOT_SIZE; slot++)
        {
            Operate(SaveData.Slot.ImgBust[slot]);
            Operate(SaveData.Slot.ImgFace[slot]);
            Operate(SaveData.Slot.ImgScale[slot]);
            Operate(SaveData.Slot.ImgAlpha[slot]);
            Operate(SaveData.Slot.ImgAnim[slot]);
            for (int item = 0; item < ITEM_SIZE; item++)
            {
                Operate(SaveData.Slot.ImgItem[slot][item]);
            }
        }
        waiting = 0;
        Index = SaveData.Slot.Index;
        lastIndex = Index;
        lastVoice = String.Empty;
        backLogList.Clear();
        white.gameObject.SetColor(Color.clear);
        if (StaticViewController.Loading != null)
        {
            StaticViewController.Loading.gameObject.SetActive(false);
        }
        operating = true;
        if (status == Status.Menu)
        {
            buttonMenu.OnClicked();
        }
        message.LastMes = SaveData.Slot.LastMes;
        // Operate increments Index before reading: a saved Index of 120, the MesSta line, becomes
        // 119, so Operate reads 120 and shows that message again.
        if (Index > 0) { Index--; }
        Operate();
    }

    /// <summary>
    /// Stores lastIndex and the script name, and a summary of the last message. The pattern is a
    /// character class that removes whitespace and every '*' or '|', then the text is cut to 15
    /// characters: "Hello there" becomes "Hellothere".
    /// </summary>
    public void Save()
    {
        SaveData.Slot.Index = lastIndex;
        SaveData.Slot.ScriptName = script.FileName;
        string lastMes = message.LastMes;
        if (GameInitialize.Lang == GameInitialize.Language.ja)
        {
            lastMes = Regex.Replace(lastMes, @"[\s*|\n*|\r*]", "");
            lastMes = Regex.Replace(lastMes, @"[\s*|\n*|\r*]", "");
        }
        else
        {
            lastMes = Regex.Replace(lastMes, @"[\s*|\n*|\r*]", String.Empty);
        }
        int cutLen = lastMes.Length >= 15 ? 15 : lastMes.Length;
        SaveData.Slot.LastMes = lastMes.Substring(0, (cutLen));
    }

    /// <summary>
    /// Cached static so every ToTitle passes the same delegate.
    /// </summary>
    static Action changeToTitle = null;
    /// <summary>
    /// Stops music and voice, saves common data, and switches to the title scene once that save
    /// calls back.
    /// </summary>
    public void ToTitle()
    {
        SoundController.StopBGM();
        SoundController.StopVoice();
        if (changeToTitle == null)
        {
            changeToTitle = () =>
            {
                Game.ChangeScene("TitleScene", Game.SceneMode.Single);
            };
        }
        SaveData.SaveCommon(changeToTitle);
    }
}
