/*
 * Passes the camera's pre- and post-render callbacks on to the ViewController, which is found by
 * object name at start.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour
{
	private ViewController controller;

	void Start (){
		controller = GameObject.Find ("ViewController").GetComponent<ViewController>();
	}

	void Update (){
	}

	void OnPostRender (){
		controller.OnPostRender ();
	}

	void OnPreRender (){
		controller.OnPreRender ();
	}
}
