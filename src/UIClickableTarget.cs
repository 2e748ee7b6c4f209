using UnityEngine;

/// <summary>
/// Clickable icon on the HUD that follows a world object, such as the target of a skill.
/// Created from the "UI/Clickable Target" prefab (this script, the icon sprite with a collider, and
/// a UIFollowTarget) under the HUD root. It removes itself when its target is gone.
/// </summary>

public class UIClickableTarget : MonoBehaviour
{
	public delegate void Callback ();

	const string prefabPath = "UI/Clickable Target";
	static GameObject mPrefab;

	/// <summary>
	/// Sprite showing the icon.
	/// </summary>

	public UISprite icon;

	/// <summary>
	/// Object the icon follows.
	/// </summary>

	[System.NonSerialized] public Transform target;

	/// <summary>
	/// Called when the icon is clicked.
	/// </summary>

	[System.NonSerialized] public Callback onClick;

	/// <summary>
	/// Create an icon with the specified sprite that follows the specified object.
	/// </summary>

	static public UIClickableTarget Create (Transform target, string sprite)
	{
		if (mPrefab == null) mPrefab = Resources.Load<GameObject>(prefabPath);
		GameObject go = NGUITools.AddChild(UIHudRoot.root, mPrefab);
		UIClickableTarget ct = go.GetComponent<UIClickableTarget>();
		ct.target = target;
		ct.icon.spriteName = sprite;
		UIFollowTarget follow = go.GetComponent<UIFollowTarget>();
		if (follow != null) follow.target = target;
		return ct;
	}

	/// <summary>
	/// The icon only shows the target, and can't be clicked.
	/// </summary>

	public void MakeNotInteractable ()
	{
		Collider[] cols = GetComponentsInChildren<Collider>();
		for (int i = 0; i < cols.Length; ++i) cols[i].enabled = false;
		onClick = null;
	}

	/// <summary>
	/// Remove the icon.
	/// </summary>

	public void DestroySelf ()
	{
		onClick = null;
		Destroy(gameObject);
	}

	void Update () { if (target == null) Destroy(gameObject); }

	void OnClick ()
	{
		if (UICamera.currentTouchID != -2 && onClick != null) onClick();
	}
}
