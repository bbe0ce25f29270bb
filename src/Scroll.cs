/*
 * Pans a child container within clamped bounds in response to scroll input, adding touch inertia
 * that fades each frame. Awake creates the container and a KeyInput whose scroll callback feeds
 * DoScroll, and Start parents the container under this object. Content is attached with Add, after
 * which SetAutoBounds measures the children's renderers to set the limits. DoScroll is where
 * scrollX and scrollY are clamped and the container is moved.
 */
using UnityEngine;

public class Scroll: MonoBehaviour {

	GameObject ScrollObject;
	KeyInput key;
	Vector2 velocity;
	Rect scrollInRect;

	public float yMin;
	public float yMax;
	public float xMin;
	public float xMax;
	public float scrollX;
	public float scrollY;
	public float scrollSpeed = 1;

	public bool Enabled = true;

	private Scroll() {

	}

	void OnDestroy() {
		Destroy(ScrollObject);
	}

	void Awake() {
		float cut = 1.5f;
		ScrollObject = new GameObject();
		ScrollObject.name = "Scroll";
		key = gameObject.AddComponent<KeyInput>();
		// The drag delta is divided by 2 and by cut, a factor of one third: a delta of (30,-60)
		// becomes DoScroll((-10,20,0)), moving scrollX to 10 and scrollY to -20 before clamping.
		key.OnScroll = delegate (Vector2 cur, Vector2 delta) {
			DoScroll(new Vector3(-delta.x / 2 / cut,-delta.y /2 / cut,0));
		};
		key.DisableInputFunction();
		key.ScrollInput = true;
	}

	// Use this for initialization
	void Start () {
		ScrollObject.transform.parent = gameObject.transform;
	}

	// Update is called once per frame
	void Update () {
		// Disabling drops any inertia at once.
		if (!Enabled || !key.ScrollInput) {
			velocity = Vector2.zero;
		}
		//慣性処理
		velocity /= 1.05f;
		// Velocity shrinks by a factor of 1.05 per frame and stops below magnitude 1, e.g. a
		// magnitude of 10 drops under 1 after 48 frames.
		if (velocity.magnitude < 1) {
			velocity = Vector2.zero;
		}
		if (velocity != Vector2.zero) {
			// Inertia is replayed through the same scroll callback as a drag.
			key.OnScroll(Vector2.zero, velocity);
		}
		foreach (Touch t in Input.touches) {
			//慣性処理発生
			if (t.phase == TouchPhase.Ended) {
				// A touch lifted while moving more than 8 units starts inertia with its last
				// delta; a slower release stops it, and a stationary touch halves it each frame.
				if (t.deltaPosition.magnitude > 8) {
					velocity = t.deltaPosition;
					continue;
				}
			}
			if (t.phase == TouchPhase.Ended) {
				velocity = Vector2.zero;
			} else if (t.phase == TouchPhase.Stationary && velocity != Vector2.zero) {
				velocity /= 2;
			}
		}
	}

	public void Add(GameObject obj) {
		obj.transform.parent = ScrollObject.transform;
	}

	public void Add(SpriteBase spr) {
		Add(spr.gameObject);
	}

	/// <summary>
	/// Ignored while disabled; v is subtracted, then each axis is clamped to its bounds before the
	/// container moves.
	/// </summary>
	public void DoScroll(Vector3 v) {
		if (!Enabled || ! key.ScrollInput) {
			return;
		}

		scrollY -=  v.y * scrollSpeed;
		scrollX -=  v.x * scrollSpeed;

		//巻き過ぎストッパー
		if (yMin > scrollY) {
			scrollY = yMin;
		}
		if (yMax < scrollY) {
			scrollY = yMax;
		}
		if (xMin > scrollX) {
			scrollX = xMin;
		}
		if (xMax < scrollX) {
			scrollX = xMax;
		}
		ScrollObject.transform.position = new Vector3(scrollX,scrollY);

	}
	/// <summary>
	/// Goes through DoScroll with zero delta so the target is clamped and applied.
	/// </summary>
	public void ScrollToPosition(Vector2 v) {
		scrollX = v.x;
		scrollY = v.y;
		DoScroll(new Vector3(0,0,0));
		velocity = Vector2.zero;
	}
	/// 中心に置く対象の長方形
	public void CenterToObject(SpriteBase obj) {
		// Uses scrollInRect from the last SetAutoBounds; the offset from that rect's center to the
		// object's center is used as is for y and negated for x.
		Vector2 center = (obj.InitialPos + new Vector2(obj.Width(),obj.Height()) /2) - scrollInRect.center;
		scrollY = center.y;
		scrollX = -center.x;
		DoScroll(new Vector3());
		velocity = Vector2.zero;
		Debug.Log("Center"+center);
	}
	public void SetScrollBounds(float yMin, float yMax, float xMin = float.MinValue, float xMax = float.MaxValue) {
		this.yMin = yMin;
		this.yMax = yMax;
		this.xMax = xMax;
		this.xMin = xMin;
	}
	// 最大値最小値からいい感じのスクロールの大きさを割り出します
	public void SetAutoBounds(Rect inRect = new Rect(),Rect margin = new Rect()) {
		// Renderers of all children, active or not, give the content extent, and overflow beyond
		// inRect sets the travel, e.g. content 1000 high in a 600-high rect gives yMax = 400 +
		// margin.height; with no renderers the differences are negative, so Max leaves only the
		// margins.
		scrollInRect = inRect;
		float minY = float.MaxValue;
		float maxY = float.MinValue;
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		Renderer[] all = ScrollObject.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in all) {
			if (r != null) {
				//既にあるやつと比較してxが小さいほうをとる
				if (minX > r.bounds.min.x) {
					minX = r.bounds.min.x; 
				}
				// xが大きいときと比較しておおきいほうをとる
				if (maxX < r.bounds.max.x) {
					maxX = r.bounds.max.x;
				}
				// yが小さいときと比較し
				if (minY > r.bounds.min.y) {
					minY = r.bounds.min.y; 
				}
				// yが大きいときと比較しておおきいほうをとる
				if (maxY < r.bounds.max.y) {
					maxY = r.bounds.max.y;
				}
			}
		}
		Debug.Log("Bounds" + minX + "," + maxX + "," + minY + "," + maxY);
		yMin = -margin.y;
		yMax = Mathf.Max(maxY - minY - inRect.height,0) +margin.height;
		//できるだけものがちょっとでも見えるように端ではかくしてる
		xMin = -Mathf.Max(maxX - minX - inRect.width,0) - margin.x  ;
		xMax = margin.width;
		scrollX = 0;
		scrollY = 0;
		DoScroll(new Vector3());
	}

	/// <summary>
	/// Destroys the container with all its content and starts an empty one; bounds are kept, so
	/// SetAutoBounds is needed after refilling.
	/// </summary>
	public void Clear() {
		Destroy(ScrollObject);
		ScrollObject = new GameObject();
		ScrollObject.name = "Scroll";
		ScrollObject.transform.parent = gameObject.transform;
		scrollX = 0;
		scrollY = 0;

	}
}
