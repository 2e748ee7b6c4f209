// Stand-in for UnityEngine.Input: key, mouse and axis state fed by Engine.SetKey / Engine.mousePosition.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>Device input. Down/up states last one frame.</summary>
public class Input
{
	static HashSet<KeyCode> mHeld = new HashSet<KeyCode>();
	static HashSet<KeyCode> mDown = new HashSet<KeyCode>();
	static HashSet<KeyCode> mUp = new HashSet<KeyCode>();

	internal static void Set (KeyCode key, bool down)
	{
		if (down) { if (mHeld.Add(key)) mDown.Add(key); }
		else if (mHeld.Remove(key)) mUp.Add(key);
	}

	internal static void EndFrame ()
	{
		mDown.Clear();
		mUp.Clear();
	}

	internal static void Reset ()
	{
		mHeld.Clear();
		EndFrame();
	}

	/// <summary>Key code for a key name such as "space", "left shift", "a", "1", "mouse 0".</summary>
	static KeyCode Parse (string name)
	{
		string n = name.Replace(" ", "").ToLowerInvariant();
		if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
		if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
		if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
		if (n == "enter") n = "return";
		KeyCode k;
		return Enum.TryParse(n, true, out k) ? k : KeyCode.None;
	}

	static public bool GetKey (KeyCode key) { return mHeld.Contains(key); }
	static public bool GetKeyDown (KeyCode key) { return mDown.Contains(key); }
	static public bool GetKeyUp (KeyCode key) { return mUp.Contains(key); }
	static public bool GetKey (string name) { return GetKey(Parse(name)); }
	static public bool GetKeyDown (string name) { return GetKeyDown(Parse(name)); }
	static public bool GetKeyUp (string name) { return GetKeyUp(Parse(name)); }

	/// <summary>Any key or button held.</summary>
	static public bool anyKey { get { return mHeld.Count > 0; } }

	/// <summary>Any key or button pressed this frame.</summary>
	static public bool anyKeyDown { get { return mDown.Count > 0; } }

	static public bool GetMouseButton (int button) { return GetKey(KeyCode.Mouse0 + button); }
	static public bool GetMouseButtonDown (int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
	static public bool GetMouseButtonUp (int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

	/// <summary>Mouse position in pixels (Engine.mousePosition).</summary>
	static public Vector3 mousePosition { get { return Engine.mousePosition; } }

	/// <summary>"Horizontal" and "Vertical" from the arrow and WASD keys; other axes are 0.</summary>
	static public float GetAxis (string axisName)
	{
		if (axisName == "Horizontal") return Dir(KeyCode.D, KeyCode.RightArrow) - Dir(KeyCode.A, KeyCode.LeftArrow);
		if (axisName == "Vertical") return Dir(KeyCode.W, KeyCode.UpArrow) - Dir(KeyCode.S, KeyCode.DownArrow);
		return 0f;
	}

	static float Dir (KeyCode a, KeyCode b) { return (GetKey(a) || GetKey(b)) ? 1f : 0f; }

	static public float GetAxisRaw (string axisName) { return GetAxis(axisName); }

	/// <summary>Virtual buttons: none are held.</summary>
	static public bool GetButton (string buttonName) { return false; }
	static public bool GetButtonDown (string buttonName) { return false; }
	static public bool GetButtonUp (string buttonName) { return false; }

	/// <summary>Characters typed this frame (none: text goes through the UI stand-in).</summary>
	static public string inputString { get { return ""; } }

	static public string compositionString { get { return ""; } }
	static public int touchCount { get { return 0; } }
	static public bool multiTouchEnabled { get; set; }
	static public bool mousePresent { get { return true; } }
	static public bool touchSupported { get { return false; } }
}
}
