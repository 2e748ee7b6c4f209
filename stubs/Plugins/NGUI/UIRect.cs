// Stand-in for NGUI's UIRect: the base of widgets and panels (alpha, anchors, cached transform).
using UnityEngine;

/// <summary>
/// Base of UIWidget and UIPanel. Anchors are kept as set; nothing is laid out by them.
/// </summary>

public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// One side's anchor: a relative point of the target plus an absolute pixel offset.
	/// </summary>

	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint () { }
		public AnchorPoint (float relative) { this.relative = relative; }

		/// <summary>
		/// Set the relative and absolute values.
		/// </summary>

		public void Set (float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	/// <summary>
	/// Own alpha.
	/// </summary>

	public abstract float alpha { get; set; }

	/// <summary>
	/// The game object's transform.
	/// </summary>

	public Transform cachedTransform { get { return transform; } }

	/// <summary>
	/// The game object.
	/// </summary>

	public GameObject cachedGameObject { get { return gameObject; } }

	/// <summary>
	/// Alpha multiplied by the alpha of every rect above it.
	/// </summary>

	public float finalAlpha
	{
		get
		{
			float a = alpha;

			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) a *= r.alpha;
			}
			return a;
		}
	}

	/// <summary>
	/// Anchor all four sides to the target object.
	/// </summary>

	public void SetAnchor (GameObject go)
	{
		Transform t = (go != null) ? go.transform : null;
		leftAnchor.target = t;
		rightAnchor.target = t;
		bottomAnchor.target = t;
		topAnchor.target = t;
	}

	/// <summary>
	/// Set all four anchors relative to the parent.
	/// </summary>

	public void SetAnchor (float left, int leftOffset, float bottom, int bottomOffset,
		float right, int rightOffset, float top, int topOffset)
	{
		Transform t = transform.parent;
		leftAnchor.target = t;
		rightAnchor.target = t;
		bottomAnchor.target = t;
		topAnchor.target = t;
		leftAnchor.Set(left, leftOffset);
		rightAnchor.Set(right, rightOffset);
		bottomAnchor.Set(bottom, bottomOffset);
		topAnchor.Set(top, topOffset);
	}

	/// <summary>
	/// Nothing is laid out by anchors here.
	/// </summary>

	public void UpdateAnchors () { }

	/// <summary>
	/// Nothing is laid out by anchors here.
	/// </summary>

	public void ResetAndUpdateAnchors () { }
}
