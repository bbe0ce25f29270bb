/*
 * Drives a sprite's frame animation and position. FixedUpdate advances CurrentFrame at most once
 * per 1/30 s and picks a sprite either from a fixed interval or from per-sprite tick lengths in
 * TimingArray; the interval path wins when both are set. OnUpdate is called each Update and
 * cleared on destroy. setPos places the sprite by its top-left corner in a 1280×720 y-down layout.
 */
using System;
using UnityEngine;

public class SpriteBase : MonoBehaviour
{
	public Vector2 InitialPos;

	public Vector2 Size;

	private double delta;

	public Sprite[] Animation;

	public int AnimationInterval;

	public int[] TimingArray;

	public int CurrentFrame;

	public string ParentScene;

	public string ImageName;

	public Action OnUpdate;

	private void Start()
	{
	}

	private void Update()
	{
		if (OnUpdate != null)
		{
			OnUpdate();
		}
	}

	public void Scale(Vector3 value)
	{
		GameExtention.ScaleTo(base.gameObject, value * Game.UNITY_SCALE);
	}

	private void FixedUpdate()
	{
		delta += Time.fixedDeltaTime;
		if (delta < 1.0 / 30.0)
		{
			return;
		}
		// Leftover time is dropped on reset, so with a 0.02 s fixed step two steps pass per frame
		// and frames advance 25 times a second.
		delta = 0.0;
		CurrentFrame++;
		if (Animation != null && base.GetComponent<SpriteRenderer>() != null && AnimationInterval > 0)
		{
			// Interval 3 with four sprites shows sprite 2 at CurrentFrame 7, as 7 / 3 = 2 and 2 %
			// 4 = 2.
			base.GetComponent<SpriteRenderer>().sprite = Animation[CurrentFrame / AnimationInterval % Animation.Length];
			return;
		}
		// TimingArray holds a tick length per sprite; the cycle length is their sum, and the first
		// sprite whose running total passes the position in the cycle is shown.
		if (TimingArray != null && TimingArray.Length > 0)
		{
			int cycleLength = 0;
			int runningTotal = 0;
			int index = 0;
			for (index = 0; index < TimingArray.Length; index++)
			{
				cycleLength += TimingArray[index];
			}
			// With {2, 3} the cycle is 5; CurrentFrame 8 sits at 3, past 2 but under 5, so sprite
			// 1 shows.
			for (index = 0; index < TimingArray.Length; index++)
			{
				runningTotal += TimingArray[index];
				if (CurrentFrame % cycleLength < runningTotal)
				{
					break;
				}
			}
			base.GetComponent<SpriteRenderer>().sprite = Animation[index % Animation.Length];
		}
	}

	public void SetAnimation(int interval, params string[] anim)
	{
		Animation = Game.NewFrameAnimation(anim);
		AnimationInterval = interval;
	}

	public void SetTexture(string image)
	{
		Texture2D texture = Game.LoadStreamImage(image, true);
		GetComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), Game.UNITY_SCALE);
		ImageName = image;
		Size = new Vector2(texture.width, texture.height);
	}

	public float Width()
	{
		if ((bool)GetComponent<Renderer>())
		{
			return GetComponent<Renderer>().bounds.size.x;
		}
		return 0f;
	}

	public float Height()
	{
		if ((bool)GetComponent<Renderer>())
		{
			return GetComponent<Renderer>().bounds.size.y;
		}
		return 0f;
	}

	public float X
	{
		get
		{
			return base.gameObject.transform.position.x;
		}
		set
		{
			Vector3 position = base.gameObject.transform.position;
			position.x = value;
			base.gameObject.transform.position = position;
		}
	}

	public float Y
	{
		get
		{
			return base.gameObject.transform.position.y;
		}
		set
		{
			Vector3 position = base.gameObject.transform.position;
			position.y = value;
			base.gameObject.transform.position = position;
		}
	}

	public void setPos(float x, float y)
	{
		Renderer component = base.gameObject.GetComponent<Renderer>();
		if (component != null)
		{
			// Converts a top-left pixel position to the centre-origin, y-up world: x 0, y 0 for a
			// 100×50 sprite gives (-590, 335). Nothing moves without a Renderer.
			base.gameObject.transform.position = new Vector3(x - 640f + Width() / 2f, -y + 360f - Height() / 2f, base.gameObject.transform.position.z);
		}
	}

	public void RestoreInitialPos()
	{
		base.transform.position = GameExtention.Pos3(base.gameObject, InitialPos.x, InitialPos.y);
	}

	private void OnDestroy()
	{
		OnUpdate = null;
	}
}
