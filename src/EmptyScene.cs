/*
 * A scene that only runs the base start and does nothing per frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyScene : SceneBase
{
	public override void SceneStart()
	{
		base.SceneStart();
	}

	private void Update()
	{
	}
}
