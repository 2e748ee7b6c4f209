using UnityEngine;

/// <summary>
/// Clickable marker in the world (on a ground target object with a renderer and a collider), such
/// as a spot a town can be built at. onUpdate runs every frame, letting the owner set its color and
/// whether the player is close; while close, the marker's icon shows on the HUD and can be clicked
/// too. DestroySelf fades it out and removes it.
/// </summary>

public class ClickableTarget : MonoBehaviour
{
	public delegate void Callback (ClickableTarget target);

	/// <summary>
	/// Called every frame, and when the marker or its icon is clicked.
	/// </summary>

	[System.NonSerialized] public Callback onUpdate;
	[System.NonSerialized] public Callback onClick;

	/// <summary>
	/// Sprite of the icon shown on the HUD while the player is close.
	/// </summary>

	[System.NonSerialized] public string icon;

	/// <summary>
	/// Color the marker eases toward.
	/// </summary>

	[System.NonSerialized] public Color color = Color.white;

	/// <summary>
	/// Whether the player is close enough to use the marker.
	/// </summary>

	[System.NonSerialized] public bool isClose = false;

	[System.NonSerialized] Material mMat;
	[System.NonSerialized] UIClickableTarget mIcon;
	[System.NonSerialized] bool mActive = true;

	void Awake ()
	{
		mMat = GetComponentInChildren<Renderer>().material;
		Color c = mMat.color;
		c.a = 0f;
		mMat.color = c;
	}

	void Update ()
	{
		if (onUpdate != null) onUpdate(this);

		// Ease the color in, or out once DestroySelf was called
		Color c = mMat.color;
		float delta = Time.deltaTime * 5f;
		c.r = Mathf.Lerp(c.r, color.r, delta);
		c.g = Mathf.Lerp(c.g, color.g, delta);
		c.b = Mathf.Lerp(c.b, color.b, delta);
		c.a = Mathf.Lerp(c.a, mActive ? 1f : 0f, delta);
		mMat.color = c;

		if (!mActive)
		{
			if (c.a < 0.01f) Destroy(gameObject);
			return;
		}

		// The HUD icon shows while the player is close (with a controller, the skill shows its own)
		if (isClose && !string.IsNullOrEmpty(icon) && UICamera.currentScheme != UICamera.ControlScheme.Controller)
		{
			if (mIcon == null)
			{
				mIcon = UIClickableTarget.Create(transform, icon);
				mIcon.onClick = OnClickIcon;
			}
		}
		else RemoveIcon();
	}

	void OnDestroy () { RemoveIcon(); }

	void RemoveIcon ()
	{
		if (mIcon != null)
		{
			mIcon.DestroySelf();
			mIcon = null;
		}
	}

	/// <summary>
	/// The marker's icon was clicked.
	/// </summary>

	public void OnClickIcon ()
	{
		if (mActive && onClick != null) onClick(this);
	}

	/// <summary>
	/// The marker itself was clicked.
	/// </summary>

	void OnClick () { if (UICamera.currentTouchID != -2) OnClickIcon(); }

	/// <summary>
	/// Stop the callbacks and fade the marker out; it's destroyed once invisible.
	/// </summary>

	public void DestroySelf ()
	{
		onUpdate = null;
		onClick = null;
		mActive = false;
		RemoveIcon();
	}
}
