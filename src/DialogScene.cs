/*
 * A scene that holds a public Dialog reference and has no behaviour.
 */
using UnityEngine;

public class DialogScene : SceneBase
{
	public Dialog dialog;
}
