/*
 * Shows sixteen full-screen license pages one at a time, using the ZH image paths for Chinese and
 * the unprefixed paths otherwise. The arrow-key handler is the only code that changes the page,
 * and the left and right buttons and the L1 and R1 shortcuts all call it. Each move clamps the
 * page to the list and replaces the page sprite. The cancel shortcut and the return button both
 * leave through Game.ReturnScene.
 */
using UnityEngine;

public class LicenseScene : SceneBase
{
    private string[] imgList;
    private SpriteBase image;
    /// <summary>
    /// Index into imgList; it starts at 0 and is kept within 0 to imgList.Length - 1.
    /// </summary>
    private int page;

    public override void SceneStart()
    {
        if (GameInitialize.Lang == GameInitialize.Language.ZH)
        {
            // Chinese uses the ZH-prefixed image set, and every other language uses the
            // unprefixed set.
            imgList = new[]
            {
                "ZH/license/steam/p01",
                "ZH/license/steam/p02",
                "ZH/license/steam/p03",
                "ZH/license/steam/p04",
                "ZH/license/steam/p05",
                "ZH/license/steam/p06",
                "ZH/license/steam/p07",
                "ZH/license/steam/p08",
                "ZH/license/steam/p09",
                "ZH/license/steam/p10",
                "ZH/license/steam/p11",
                "ZH/license/steam/p12",
                "ZH/license/steam/p13",
                "ZH/license/steam/p14",
                "ZH/license/steam/p15",
                "ZH/license/steam/p16"
            };
        }
        else
        {
            imgList = new[]
            {
                "license/steam/p01",
                "license/steam/p02",
                "license/steam/p03",
                "license/steam/p04",
                "license/steam/p05",
                "license/steam/p06",
                "license/steam/p07",
                "license/steam/p08",
                "license/steam/p09",
                "license/steam/p10",
                "license/steam/p11",
                "license/steam/p12",
                "license/steam/p13",
                "license/steam/p14",
                "license/steam/p15",
                "license/steam/p16"
            };
        }
        base.SceneStart();


        // page starts at 0, so the first image in the list is shown on entry.
        image = Game.NewSprite(0, 0, imgList[page],0);
        Button back = Game.NewButton(0, 10, "b01_off", 60);
        back.OnClicked = () => {
            End();
        };
        back.SetPressedImage("b01_on");

        key.ShortcutCancel = back;

        // Left and right change the page by one; any other direction keeps the page but still
        // replaces the sprite with the same image.
        key.OnArrowKey = (d) => {
            if (d == KeyInput.Direction.Left)
            {
                --page;
            }
            else if (d == KeyInput.Direction.Right)
            {
                ++page;
            }

            // Clamping makes the ends stop rather than wrap: Right on page 15 gives 16, which is
            // clamped back to 15.
            if (page <0)
            {
                page = 0;
            }

            if (page > imgList.Length-1)
            {
                page = imgList.Length-1;
            }

            if (image != null)
            {
                // Unity's Destroy removes the old sprite at the end of the frame, while the new
                // sprite is created right away.
                GameObject.Destroy(image.gameObject);
            }
            image = Game.NewSprite(0, 0, imgList[page], 0);
        };
        Button pageLeft = null;
        Button pageRight = null;

        pageLeft= Game.NewButton(60, 650, "ps_p03_off", 30);
        pageLeft.SetPressedImage("ps_p03_on");
        pageRight = Game.NewButton(1130, 650, "ps_p04_off", 30);
        pageRight.SetPressedImage("ps_p04_on");

        if(pageLeft != null)
        {
            // Both page buttons reuse the arrow-key handler, so clicks and keys move pages the
            // same way.
            pageLeft.OnClicked = () => {
                key.OnArrowKey(KeyInput.Direction.Left);
            };
            pageRight.OnClicked = () => {
                key.OnArrowKey(KeyInput.Direction.Right);
            };

            key.ShortcutL1 = pageLeft;
            key.ShortcutR1 = pageRight;
        }

        key.ShortcutCancel = back;
    }

    /// <summary>
    /// Leaves through Game.ReturnScene; the return button's click calls this.
    /// </summary>
    private void End()
    {
        Game.ReturnScene();
    }
}
