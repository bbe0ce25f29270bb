/*
 * Starts an endless ping-pong iTween rotation by 0.25 around x after a 0.4 s delay, with
 * easeInOutBack.
 */
using UnityEngine;

public class RotateSample : MonoBehaviour {
	
	void Start () {
		iTween.RotateBy(gameObject, iTween.Hash("x", .25, "easeType", "easeInOutBack", "loopType", "pingPong", "delay", .4));
	}
}
