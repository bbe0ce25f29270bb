/*
 * Plays a sequence of logos on a white background, each in its own coroutine that fades in, holds,
 * fades out and then starts the next; English builds show one extra logo in the middle. After the
 * last logo, SaveCheck prepares common save data under a black cover, then the opening video plays
 * and the title scene replaces this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SplashScene : SceneBase
{

    SpriteBase logo1;
    SpriteBase logo2;
    SpriteBase bg;

    public override void SceneStart()
    {
        base.SceneStart();

        bg = Game.NewSprite(0, 0, "white", 0);
        bg.Scale(new Vector3(80, 45));

        Action GameStartAction = () =>
        {
            SaveCheck(() =>
            {
                VideoPlayer.PlayVideo("OP", () =>
                {

                    Game.ChangeScene("TitleScene", Game.SceneMode.Single);
                });
            });
        };

        ChartSelectScene.LoadCurrentPoint();
        StartCoroutine(Logo("logo_large", () =>
        {
            if (GameInitialize.Lang == GameInitialize.Language.en)
            {
                StartCoroutine(Logo("norrelor_logo_thicker_outline", () =>
                {
                    StartCoroutine(Logo("madewithunity-logo-rgb", GameStartAction, false));
                }, true));
            }
            else
            {

                StartCoroutine(Logo("madewithunity-logo-rgb", GameStartAction, false));
            }
        }));
    }

    /// <summary>
    /// Each logo takes about 3 seconds after one frame: a 0.5 second fade in during a 2.5 second
    /// wait, then a 0.5 second fade out covered by a 0.52 second wait.
    /// </summary>
    IEnumerator Logo(string name, Action next = null, bool LoadResource = false)
    {
        yield return new WaitForEndOfFrame();

        // Created off-screen at 9999,9999 and then moved to the centre at z -1 with alpha 0, so it
        // never shows at full opacity before the fade starts.
        var sprite = Game.NewSprite(9999, 9999, name, 0, false, false, true, LoadResource);
        sprite.transform.position = new Vector3(0, 0, -1);
        sprite.gameObject.SetAlpha(0);
        iTween.FadeTo(sprite.gameObject, 1, 0.5f);
        yield return new WaitForSeconds(2.5f);

        iTween.FadeTo(sprite.gameObject, 0, 0.5f);
        yield return new WaitForSeconds(0.52f);

        if (next != null)
        {
            next();
        }
    }

    /// <summary>
    /// Click-to-continue version of Logo: the submit key forwards to the button's click handler,
    /// and a four-frame prompt pulses its alpha until proceed runs.
    /// </summary>
    IEnumerator LogoWithClick(string name, Action next = null)
    {
        Action proceed = null;

        yield return new WaitForEndOfFrame();

        var button = Game.NewButton(9999, 9999, name, 0, null, true);
        button.transform.position = new Vector3(0, 0, -1);
        button.gameObject.SetAlpha(0);
        iTween.FadeTo(button.gameObject, 1, 0.5f);

        key.OnSubmitKey = () =>
        {
            if (button != null)
            {
                if (button.OnClicked != null)
                {
                    button.OnClicked();
                }
            }
        };

        var toast = Game.NewSprite(1173, 611, "a01_1", 550);
        toast.SetAnimation(
            3,
            "a01_1",
            "a01_2",
            "a01_3",
            "a01_4"
        );
        iTween.FadeTo(toast.gameObject, iTween.Hash(
        "loopType", "pingpong",
        "alpha", 0f
        ));

        // Turns the background black, fades the button out, destroys both objects after 0.5
        // seconds and calls next after the same delay; next is called without a null check here.
        proceed = () =>
        {

            Debug.Log("Next");
            // proceed is cleared on the first run, so repeated clicks or submits cannot start next
            // twice.
            proceed = null;
            bg.gameObject.SetColor(Color.black);
            Destroy(button.gameObject, 0.5f);
            Destroy(toast.gameObject, 0.5f);
            iTween.FadeTo(button.gameObject, 0, 0.5f);
            StartCoroutine(Game.Delay(0.5f, () =>
                {
                    next();
                }));
        };

        button.OnClicked = () =>
        {
            if (proceed != null)
            {
                proceed();
            }
        };
    }

    /// <summary>
    /// The callback runs only after the common data has been loaded and saved again, and the black
    /// cover on layer 551 hides the screen until then; the return value is always true.
    /// </summary>
    private bool SaveCheck(Action callback)
    {
        SaveData.convertSaveData();

        var black = Game.NewSprite(0, 0, "black", 551);
        black.Scale(new Vector3(80, 45));

        SaveData.LoadCommon(() =>
        {
            SaveData.SaveCommon(() =>
            {
                Destroy(black.gameObject);
                callback();
            });
        });
        return true;
    }

}
