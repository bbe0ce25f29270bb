/*
 * Shows a chapter summary chart. SceneStart reads the arasuji CSV text from the current script
 * folder, groups its rows by chapter and creates 12 chapter tabs. Clicking a tab highlights it and
 * has CreateChart rebuild that chapter's boxes inside the Scroll component, and chapter 1 is shown
 * at start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SummaryScene : SceneBase
{

    Scroll scroll;
    Dictionary<int, List<ArasujiObject>> ScriptLines = new Dictionary<int, List<ArasujiObject>>();
    /// <summary>
    /// One CSV row: column 1 is the chapter, column 2 the section, columns 3 to 8 six icon names
    /// and column 9 the loop value.
    /// </summary>
    private class ArasujiObject
    {
        internal string ch1;
        internal string ch2;
        internal string ch3;
        internal string ch4;
        internal string ch5;
        internal string ch6;
        internal string loop;
        internal int chapter;
        internal int section;
    }

    List<Button> ChapterButton = new List<Button>();
    /// <summary>
    /// Boxes for the chapter now shown, destroyed and rebuilt on each tab click.
    /// </summary>
    List<GameObject> ChartObjectList = new List<GameObject>();


    public override void SceneStart()
    {
        base.SceneStart();

        scroll = gameObject.AddComponent<Scroll>();

        Game.NewSprite(440, 0, "l18", 60);
        var back = Game.NewSprite(0, 0, "menu_back", 0);
        var backButton = Game.NewButton(0, 10, "b01_off", 60);
        backButton.OnClicked = () =>
        {
            End();
        };
        backButton.SetPressedImage("b01_on");

        // These two arrow buttons have no click handlers.
        Game.NewButton(85, 110, "ctb_nl_off", 61);
        Game.NewButton(1105, 110, "ctb_nr_off", 61);

        for (var i = 0; i < 12; i++)
        {
            var tab = Game.NewButton(145 + 80 * i, 110, "ctb_n_off", 62);
            ChapterButton.Add(tab);
            // Copies the loop variable so each tab's closure keeps its own index.
            var index = i;
            tab.OnClicked = () =>
            {
                Debug.Log("ボタン押され" + index);
                var count = 0;
                foreach (var bt in ChapterButton)
                {
                    if (index == count)
                    {
                        // Only the clicked tab gets the on texture; every other tab is set back to
                        // off.
                        ChapterButton[count].SetTexture("ctb_n_on");
                    }
                    else
                    {
                        ChapterButton[count].SetTexture("ctb_n_off");
                    }
                    count++;
                }
                CreateChart(index + 1);
            };
            // Tabs 1 to 9 use ctb_n0 plus the number, and tabs 10 to 12 use ctb_n1 plus the units
            // digit, for example ctb_n11 for tab 11.
            Game.NewSprite(170 + 80 * i, 120, (i < 9 ? "ctb_n0" : "ctb_n1") + ((i + 1) % 10), 63);
        }

        Game.NewButton(80, 190, "ch_back", 39);
        Game.NewSprite(0, 0, "ch_mask", 50);

        var text = Resources.Load<TextAsset>(StrList.getScriptFolder() + "/arasuji").text;
        // Lines are split on CRLF only, and a row is used only if it has at least 10
        // comma-separated fields; int.Parse throws if the chapter or section field is not a
        // number.
        var lines = text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
        foreach (var line in lines)
        {
            Debug.Log("Arasuji" + line);

            var buf = line.Split(',');
            if (buf.Length > 9)
            {
                var index = int.Parse(buf[1]);
                Debug.Log("Chapter" + index);
                // The list for a chapter is created the first time that chapter appears, and its
                // rows keep file order.
                if (!ScriptLines.ContainsKey(index))
                {
                    ScriptLines.Add(index, new List<ArasujiObject>());
                }
                var aru = new ArasujiObject();
                aru.chapter = index;
                aru.section = int.Parse(buf[2]);
                aru.ch1 = buf[3];
                aru.ch2 = buf[4];
                aru.ch3 = buf[5];
                aru.ch4 = buf[6];
                aru.ch5 = buf[7];
                aru.ch6 = buf[8];
                aru.loop = buf[9];
                ScriptLines[index].Add(aru);
            }
        }
        CreateChart(1);
    }

    void CreateChart(int chapter)
    {
        scroll.Clear();
        // Clear destroys the old container and the boxes in it, so a chapter with no rows shows none.
        if (!ScriptLines.ContainsKey(chapter))
        {
            return;
        }
        // The boxes are rebuilt in file order, each placed by its own section number.
        foreach (var obj in ChartObjectList)
        {
            Destroy(obj);
        }
        ChartObjectList.Clear();
        for (var i = 0; i < ScriptLines[chapter].Count; i++)
        {
            var ch = ScriptLines[chapter][i];
            var chartbox = chartBox(ch.section, ch);
            ChartObjectList.Add(chartbox);
        }
        scroll.SetAutoBounds(new Rect(86, 200, 584, 520), new Rect());
    }

    /// <summary>
    /// Each box is placed 80 units lower per section: section 1 at y 200 and section 3 at y 360.
    /// </summary>
    GameObject chartBox(int id, ArasujiObject ara)
    {
        GameObject root = new GameObject();
        root.name = "ChartBox";
        var diff = (id - 1) * 80;
        SpriteBase dummy = Game.NewButton(86, 200 + diff, "chart_box_off", 40);
        dummy.transform.parent = root.transform;
        // Sections from 10 up get a tens digit at x 112 and the units digit moves to x 142, so 12
        // shows ch_n01 then ch_n02.
        if (id >= 10)
        {
            dummy = Game.NewSprite(112, 220 + diff, "ch_n0" + (id / 10), 41);
            dummy.transform.parent = root.transform;
        }
        dummy = Game.NewSprite(112 + (id < 10 ? 0 : 30), 220 + diff, "ch_n0" + (id % 10), 41);
        dummy.transform.parent = root.transform;

        // The six icons sit 80 units apart from x 170 to x 570.
        dummy = Game.NewSprite(170, 200 + diff, "ch_ic_" + ara.ch1, 42);
        dummy.transform.parent = root.transform;
        dummy = Game.NewSprite(250, 200 + diff, "ch_ic_" + ara.ch2, 42);
        dummy.transform.parent = root.transform;
        dummy = Game.NewSprite(330, 200 + diff, "ch_ic_" + ara.ch3, 42);
        dummy.transform.parent = root.transform;
        dummy = Game.NewSprite(410, 200 + diff, "ch_ic_" + ara.ch4, 42);
        dummy.transform.parent = root.transform;
        dummy = Game.NewSprite(490, 200 + diff, "ch_ic_" + ara.ch5, 42);
        dummy.transform.parent = root.transform;
        dummy = Game.NewSprite(570, 200 + diff, "ch_ic_" + ara.ch6, 42);
        dummy.transform.parent = root.transform;
        var loop = ara.loop.Split(':');
        Debug.Log(string.Join(string.Empty, loop));
        // Only a loop value of the form a:b adds sprites, stacked 40 units apart at x 606; any
        // other form adds none.
        if (loop.Length == 2)
        {
            dummy = Game.NewSprite(606, 200 + diff, "ch_lg_" + loop[0], 42);
            dummy.transform.parent = root.transform;
            dummy = Game.NewSprite(606, 200 + diff + 40, "ch_lg_" + loop[1], 42);
            dummy.transform.parent = root.transform;
        }
        scroll.Add(root);
        return root;
    }

    void Update()
    {
    }

    /// <summary>
    /// Returns without naming a scene to go back to.
    /// </summary>
    void End()
    {
        Game.ReturnScene(null, false);
    }
}
