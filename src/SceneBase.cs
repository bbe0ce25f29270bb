/*
 * Base class for every scene behaviour. Start makes the Unity scene named after this GameObject
 * active, finds that scene's ViewController, moves the shared view under the scene object, adds
 * KeyInput and caches common save data. It then calls the subclass SceneStart and adds an almost
 * invisible full-screen button behind everything. Tasks queued statically run on the next
 * SceneActivate, and SceneUpdate is throttled to about 30 calls per second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneBase : MonoBehaviour
{

    public static Queue<Action> SceneChangeTask = new Queue<Action>();
    public const float SCROLL_FACTOR = 3f;

    public ViewController controller;
    public GameObject SSView;
    public KeyInput key;
    public GameObject sceneObject;
    public SaveData.CommonData save;

    private double delta;

    public void Start()
    {
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(name));
        sceneObject = GameObject.Find(name);
        var controllers = GameObject.FindGameObjectsWithTag("ViewController");
        foreach (var controllerObject in controllers)
        {
            // When several tagged controllers are in the active scene, the last one found is kept.
            if (controllerObject.scene == SceneManager.GetActiveScene())
            {
                this.controller = controllerObject.GetComponent<ViewController>();
            }
        }
        SSView = GameObject.Find("ViewController/View");
        SSView.transform.parent = sceneObject.transform;
        key = gameObject.AddComponent<KeyInput>();

        save = SaveData.Common;

        // The view's sorting order is taken from Game.Layer before SceneStart runs, so layer
        // changes made inside SceneStart do not affect it.
        SSView.GetComponent<Renderer>().sortingOrder = Game.Layer;
        SceneStart();

        {
            // Created after SceneStart on layer -1 at alpha 0.01, so it catches clicks that no
            // other element takes.
            var background = Game.NewButton(0, 0, "black", -1);
            background.Scale(new Vector3(80, 45, 1));
            background.gameObject.SetAlpha(0.01f);
            background.name = "BackgroundButton";
        }
    }

    public void UnloadScene()
    {
    }

    public void PauseScene()
    {
    }

    public void ResumeScene()
    {
    }

    public virtual void SceneStart()
    {
    }

    public virtual void SceneActivate()
    {
        // The queue is copied and cleared before running, so a task queued while running waits for
        // the next activation.
        var tasks = new Queue<Action>(SceneChangeTask);
        SceneChangeTask.Clear();
        foreach (var task in tasks)
        {
            task();
        }
    }

    public virtual void SceneUpdate()
    {
    }

    private void Update()
    {
        delta += Time.deltaTime;
        if (delta < 1d / 30)
        {
            return;
        }
        // delta is reset to zero rather than reduced, so leftover time is dropped; at 60 frames
        // per second SceneUpdate runs on every other frame.
        delta = 0;
        SceneUpdate();
    }

    public static void AddSceneChangeTask(Action t)
    {
        SceneChangeTask.Enqueue(t);
    }

}
