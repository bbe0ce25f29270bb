// Stand-in for the Unity engine: 2D box colliders and the point raycast that clicks go through.
using System;
using System.Collections.Generic;

namespace UnityEngine {

public class Collider2D : Behaviour {
	public Vector2 offset;
}
public class BoxCollider2D : Collider2D {
	public Vector2 size = new Vector2(1f, 1f);
}
public struct RaycastHit2D {
	public Collider2D collider { get; internal set; }
	public Transform transform => collider?.transform;
}

public static class Physics2D {
	// Every enabled box (size and offset times the lossy scale, about the object's position) holding origin.
	public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) {
		var l = new List<RaycastHit2D>();
		foreach (var g in GameObject.Active()) foreach (var c in g.comps) if (c is BoxCollider2D b && b.enabled) {
			Vector3 p = g.tr.position, s = g.tr.lossyScale;
			if (Math.Abs(origin.x - p.x - b.offset.x * s.x) <= Math.Abs(b.size.x * s.x) / 2 && Math.Abs(origin.y - p.y - b.offset.y * s.y) <= Math.Abs(b.size.y * s.y) / 2)
				l.Add(new RaycastHit2D { collider = b });
		}
		return l.ToArray();
	}
}
}
