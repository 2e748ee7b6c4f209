// Stand-in for NGUI's UIWidget: colour, alpha, size, depth and pivot kept as set.
using UnityEngine;

/// <summary>
/// A drawable rectangle. Nothing is drawn: the state is kept for the game to read back.
/// </summary>

public class UIWidget : UIRect
{
	/// <summary>
	/// Which point of the rectangle sits at the transform's position.
	/// </summary>

	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	/// <summary>
	/// Called with the material before rendering (never called, as nothing renders).
	/// </summary>

	public delegate void OnRenderCallback (Material mat);

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	/// <summary>
	/// Resize the box collider along with the widget.
	/// </summary>

	public bool autoResizeBoxCollider = false;

	/// <summary>
	/// Render callback.
	/// </summary>

	[System.NonSerialized] public OnRenderCallback onRender;

	/// <summary>
	/// Widget colour.
	/// </summary>

	public Color color { get { return mColor; } set { mColor = value; } }

	/// <summary>
	/// Widget alpha (the colour's alpha).
	/// </summary>

	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

	/// <summary>
	/// Pivot point.
	/// </summary>

	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	/// <summary>
	/// Pivot as a 0..1 offset (x right, y up).
	/// </summary>

	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	/// <summary>
	/// Width in pixels.
	/// </summary>

	public virtual int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); ResizeCollider(); } }

	/// <summary>
	/// Height in pixels.
	/// </summary>

	public virtual int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); ResizeCollider(); } }

	/// <summary>
	/// Draw order.
	/// </summary>

	public int depth { get { return mDepth; } set { mDepth = value; } }

	/// <summary>
	/// Whether the widget would be seen: active, enabled and not fully transparent.
	/// </summary>

	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

	/// <summary>
	/// Snap to the natural size of the content.
	/// </summary>

	public virtual void MakePixelPerfect () { }

	void ResizeCollider ()
	{
		if (!autoResizeBoxCollider) return;
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null) box.size = new Vector3(mWidth, mHeight, 0f);
	}
}
