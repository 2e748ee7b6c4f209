// Stand-in for NGUI's UICamera: the UI event state (touch, hover, selection, tooltip) and event delivery.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI event system. Events are sent by name (OnClick, OnHover, OnPress, OnSelect, OnTooltip, OnKey)
/// with SendMessage. Nothing is ray-cast: the program drives it with Click, Hover and Select.
/// </summary>

public class UICamera : MonoBehaviour
{
	/// <summary>
	/// Input device in use.
	/// </summary>

	public enum ControlScheme { Mouse, Touch, Controller }

	/// <summary>
	/// State of one mouse button or touch.
	/// </summary>

	public class MouseOrTouch
	{
		public KeyCode key = KeyCode.None;
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public int clickCount = 0;
	}

	public delegate void BoolDelegate (GameObject go, bool state);
	public delegate void KeyCodeDelegate (GameObject go, KeyCode key);
	public delegate void OnSchemeChange ();
	public delegate void OnScreenResize ();

	/// <summary>
	/// Raised on every press and release, before the object is told.
	/// </summary>

	static public BoolDelegate onPress;

	/// <summary>
	/// Raised on every key that goes down, with the selected object.
	/// </summary>

	static public KeyCodeDelegate onKey;

	/// <summary>
	/// Raised when the control scheme changes.
	/// </summary>

	static public OnSchemeChange onSchemeChange;

	/// <summary>
	/// Raised when the screen size changes.
	/// </summary>

	static public OnScreenResize onScreenResize;

	/// <summary>
	/// Key-down test used by the UI (Input by default).
	/// </summary>

	static public System.Func<KeyCode, bool> GetKeyDown = delegate (KeyCode key) { return Input.GetKeyDown(key); };

	/// <summary>
	/// Key-up test used by the UI (Input by default).
	/// </summary>

	static public System.Func<KeyCode, bool> GetKeyUp = delegate (KeyCode key) { return Input.GetKeyUp(key); };

	/// <summary>
	/// Touch of the event in progress: -1 left mouse, -2 right, -3 middle.
	/// </summary>

	static public int currentTouchID = -100;

	/// <summary>
	/// Key of the event in progress.
	/// </summary>

	static public KeyCode currentKey = KeyCode.None;

	/// <summary>
	/// Touch of the event in progress.
	/// </summary>

	static public MouseOrTouch currentTouch;

	/// <summary>
	/// Whether the event in progress is over a UI object.
	/// </summary>

	static public bool isOverUI = false;

	/// <summary>
	/// Ignore controller input.
	/// </summary>

	static public bool disableController = false;

	/// <summary>
	/// Screen position of the last event.
	/// </summary>

	static public Vector2 lastEventPosition;

	/// <summary>
	/// World position of the last event.
	/// </summary>

	static public Vector3 lastWorldPosition;

	/// <summary>
	/// Active event cameras.
	/// </summary>

	static public List<UICamera> list = new List<UICamera>();

	static ControlScheme mScheme = ControlScheme.Mouse;
	static GameObject mHover;
	static GameObject mSelected;
	static GameObject mTooltip;
	static bool mCancelTooltip = false;
	static Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
	int mWidth;
	int mHeight;

	/// <summary>
	/// Current control scheme; a change raises onSchemeChange.
	/// </summary>

	static public ControlScheme currentScheme
	{
		get { return mScheme; }
		set
		{
			if (mScheme == value) return;
			mScheme = value;
			if (onSchemeChange != null) onSchemeChange();
		}
	}

	/// <summary>
	/// Object under the mouse. Setting it sends OnHover(false) to the old one and OnHover(true) to the new one.
	/// </summary>

	static public GameObject hoveredObject
	{
		get { return mHover; }
		set
		{
			if (mHover == value) return;
			GameObject old = mHover;
			mHover = value;
			if (old != null) Notify(old, "OnHover", false);
			if (value != null) Notify(value, "OnHover", true);
		}
	}

	/// <summary>
	/// Selected object. Setting it sends OnSelect(false) to the old one and OnSelect(true) to the new one.
	/// </summary>

	static public GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null) Notify(old, "OnSelect", false);
			if (value != null) Notify(value, "OnSelect", true);
		}
	}

	/// <summary>
	/// Object whose tooltip is shown.
	/// </summary>

	static public GameObject tooltipObject { get { return mTooltip; } }

	/// <summary>
	/// Whether a text input is selected.
	/// </summary>

	static public bool inputHasFocus { get { return UIInput.selection != null && mSelected != null && UIInput.selection.gameObject == mSelected; } }

	/// <summary>
	/// State of the touch with this id (-1 left mouse, -2 right, -3 middle).
	/// </summary>

	static public MouseOrTouch GetTouch (int id, bool createIfMissing = false)
	{
		MouseOrTouch t;

		if (!mTouches.TryGetValue(id, out t))
		{
			if (!createIfMissing && id >= 0) return null;
			t = new MouseOrTouch();
			t.key = (id < 0) ? KeyCode.Mouse0 + (-id - 1) : KeyCode.None;
			mTouches[id] = t;
		}
		if (id < 0) t.pos = Input.mousePosition;
		return t;
	}

	/// <summary>
	/// The next hover shows no tooltip.
	/// </summary>

	static public void CancelNextTooltip () { mCancelTooltip = true; }

	/// <summary>
	/// Send the message to the active object by name (no receiver needed).
	/// </summary>

	static public void Notify (GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Hover the object (null for none) and show its tooltip: OnHover, then OnTooltip.
	/// </summary>

	static public void Hover (GameObject go)
	{
		isOverUI = (go != null);
		hoveredObject = go;

		if (mTooltip != go)
		{
			if (mTooltip != null) Notify(mTooltip, "OnTooltip", false);
			mTooltip = null;

			if (go != null && !mCancelTooltip)
			{
				mTooltip = go;
				Notify(go, "OnTooltip", true);
			}
		}
		mCancelTooltip = false;
	}

	/// <summary>
	/// Select the object (null for none), as a press on it would.
	/// </summary>

	static public void Select (GameObject go) { selectedObject = go; }

	/// <summary>
	/// Click the object with the left (or right) mouse button: hover, press (selecting it), release, then OnClick.
	/// </summary>

	static public void Click (GameObject go, bool rightButton = false)
	{
		if (go == null || !go.activeInHierarchy) return;

		Hover(go);
		currentTouchID = rightButton ? -2 : -1;
		currentKey = rightButton ? KeyCode.Mouse1 : KeyCode.Mouse0;
		currentTouch = GetTouch(currentTouchID, true);
		currentTouch.current = go;
		currentTouch.pressed = go;
		lastEventPosition = currentTouch.pos;
		lastWorldPosition = go.transform.position;
		isOverUI = true;

		if (onPress != null) onPress(go, true);
		Notify(go, "OnPress", true);
		selectedObject = go;
		if (onPress != null) onPress(go, false);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);

		currentTouch.pressed = null;
		currentTouch = null;
		currentTouchID = -100;
		currentKey = KeyCode.None;
	}

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void Update ()
	{
		if (mWidth != Screen.width || mHeight != Screen.height)
		{
			bool changed = (mWidth != 0);
			mWidth = Screen.width;
			mHeight = Screen.height;
			if (changed && onScreenResize != null) onScreenResize();
		}

		if (list.Count == 0 || list[0] != this) return;

		// Keys that went down this frame go to the selected object
		KeyCode[] keys = NGUITools.keys;

		for (int i = 0; i < keys.Length; ++i)
		{
			KeyCode key = keys[i];
			if (key == KeyCode.Mouse0 || key == KeyCode.Mouse1 || key == KeyCode.Mouse2) continue;
			if (!GetKeyDown(key)) continue;
			currentKey = key;
			if (onKey != null) onKey(mSelected, key);
			Notify(mSelected, "OnKey", key);
			currentKey = KeyCode.None;
		}

		// Mouse buttons pressed and released over the world (no widget under the mouse): onPress with no object
		for (int b = 0; b < 2; ++b)
		{
			bool down = Input.GetMouseButtonDown(b);
			if (!down && !Input.GetMouseButtonUp(b)) continue;
			currentTouchID = -1 - b;
			currentTouch = GetTouch(currentTouchID, true);
			isOverUI = false;
			if (onPress != null) onPress(null, down);
			currentTouch = null;
			currentTouchID = -100;
		}
	}
}
