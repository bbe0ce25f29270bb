using System;
using UnityEngine;

// Extensions on GameObject for the 1280x720 layout, where one world unit is one pixel and the
// world origin is the centre of the screen.
public static class GameExtention
{
	// SetAlpha and SetColor reach the children too, so parts on a body follow it.
	private static void Paint(GameObject obj, Func<Color, Color> f)
	{
		foreach (SpriteRenderer r in obj.GetComponentsInChildren<SpriteRenderer>(true))
		{
			r.color = f(r.color);
		}
		foreach (TextMesh t in obj.GetComponentsInChildren<TextMesh>(true))
		{
			t.color = f(t.color);
		}
	}

	public static void SetAlpha(this GameObject obj, float alpha)
	{
		Paint(obj, c => new Color(c.r, c.g, c.b, alpha));
	}

	// Keeps each renderer's alpha: a wipe sets the alpha first and the colour after.
	public static void SetColor(this GameObject obj, Color color)
	{
		Paint(obj, c => new Color(color.r, color.g, color.b, c.a));
	}

	public static Color GetColor(this GameObject obj)
	{
		SpriteRenderer r = obj.GetComponent<SpriteRenderer>();
		if (r != null)
		{
			return r.color;
		}
		TextMesh t = obj.GetComponent<TextMesh>();
		return t != null ? t.color : Color.white;
	}

	public static float GetAlpha(this GameObject obj)
	{
		return obj.GetColor().a;
	}

	public static void SetZ(this GameObject obj, float z)
	{
		Vector3 p = obj.transform.position;
		obj.transform.position = new Vector3(p.x, p.y, z);
	}

	public static float X(this GameObject obj)
	{
		return obj.transform.position.x;
	}

	public static float Y(this GameObject obj)
	{
		return obj.transform.position.y;
	}

	public static float Z(this GameObject obj)
	{
		return obj.transform.position.z;
	}

	public static float Width(this GameObject obj)
	{
		Renderer r = obj.GetComponent<Renderer>();
		return r != null ? r.bounds.size.x : 0f;
	}

	public static float Height(this GameObject obj)
	{
		Renderer r = obj.GetComponent<Renderer>();
		return r != null ? r.bounds.size.y : 0f;
	}

	// The top-left corner stays where it was, as the full-screen layers (Scale 80x45 of a 16x16
	// image at 0,0) and the border panels around the screen expect.
	public static void ScaleTo(this GameObject obj, Vector3 scale)
	{
		Vector2 topLeft = obj.Pos2(obj.transform.position);
		obj.transform.localScale = scale;
		obj.transform.position = obj.Pos3(topLeft.x, topLeft.y);
	}

	// The world position that puts the object's top-left corner at x,y of the layout.
	public static Vector3 Pos3(this GameObject obj, float x, float y)
	{
		return new Vector3(x - 640f + obj.Width() / 2f, 360f - y - obj.Height() / 2f, obj.Z());
	}

	// The layout top-left corner of the object standing at the world position pos.
	public static Vector2 Pos2(this GameObject obj, Vector3 pos)
	{
		return new Vector2(pos.x + 640f - obj.Width() / 2f, 360f - pos.y - obj.Height() / 2f);
	}
}
