/*
 * Copies the parent's colour onto this object on Awake and every frame so that a child fades along
 * with its parent; the object must have a parent.
 */
using UnityEngine;

public class FollowFade : MonoBehaviour
{
	void Awake (){
		CopyParentColor ();
	}

	void Update (){
		CopyParentColor ();
	}

	void CopyParentColor (){
		Transform parent = gameObject.transform.parent;
		gameObject.SetColor (parent.gameObject.GetColor ());
		// The material colour is copied as well, but only when both objects have a Renderer.
		if (parent.GetComponent<Renderer> () != null)
			if (gameObject.GetComponent<Renderer> () != null)
				gameObject.GetComponent<Renderer> ().material.color = parent.GetComponent<Renderer> ().material.color;
	}
}
