// Stand-in for NGUI's NGUITools: object, widget and sound helpers the game calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper functions.
/// </summary>

static public class NGUITools
{
	/// <summary>
	/// Creates a widget on first use.
	/// </summary>

	public delegate void OnInitFunc<T> (T w) where T : Component;

	static bool mLoaded = false;
	static float mGlobalVolume = 1f;
	static AudioSource mSource;
	static KeyCode[] mKeys;
	static Dictionary<string, UIWidget> mDrawn = new Dictionary<string, UIWidget>();

	/// <summary>
	/// Volume of UI and effect sounds: the "Sound" preference, 1 by default.
	/// </summary>

	static public float soundVolume
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				mGlobalVolume = PlayerPrefs.GetFloat("Sound", 1f);
			}
			return mGlobalVolume;
		}
		set
		{
			mLoaded = true;
			mGlobalVolume = value;
			PlayerPrefs.SetFloat("Sound", value);
		}
	}

	/// <summary>
	/// Play the clip at the volume scaled by soundVolume, on a shared audio source.
	/// </summary>

	static public AudioSource PlaySound (AudioClip clip, float volume = 1f, float pitch = 1f)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;

		if (mSource == null)
		{
			GameObject go = new GameObject("NGUI Sound");
			Object.DontDestroyOnLoad(go);
			mSource = go.AddComponent<AudioSource>();
		}
		mSource.pitch = pitch;
		mSource.PlayOneShot(clip, volume);
		return mSource;
	}

	/// <summary>
	/// Keys that can be bound: keyboard keys, mouse buttons and the first joystick buttons (Unity's KeyCode order).
	/// </summary>

	static public KeyCode[] keys
	{
		get
		{
			if (mKeys == null)
			{
				List<KeyCode> list = new List<KeyCode>();

				foreach (KeyCode k in System.Enum.GetValues(typeof(KeyCode)))
				{
					int v = (int)k;
					if (v > 0 && v < 350 && !list.Contains(k)) list.Add(k);
				}
				mKeys = list.ToArray();
			}
			return mKeys;
		}
	}

	/// <summary>
	/// Short caption for a key.
	/// </summary>

	static public string KeyToCaption (KeyCode key)
	{
		if (key == KeyCode.None) return null;
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return ((int)(key - KeyCode.Alpha0)).ToString();
		if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return "K" + (int)(key - KeyCode.Keypad0);
		if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6) return "M" + (int)(key - KeyCode.Mouse0);
		if (key >= KeyCode.JoystickButton0 && key <= KeyCode.JoystickButton19) return "J" + (int)(key - KeyCode.JoystickButton0);

		switch (key)
		{
			case KeyCode.Escape: return "Esc";
			case KeyCode.Return: return "Enter";
			case KeyCode.Backspace: return "BS";
			case KeyCode.Space: return "SP";
			case KeyCode.LeftShift: return "LS";
			case KeyCode.RightShift: return "RS";
			case KeyCode.LeftControl: return "LC";
			case KeyCode.RightControl: return "RC";
			case KeyCode.LeftAlt: return "LA";
			case KeyCode.RightAlt: return "RA";
			case KeyCode.UpArrow: return "Up";
			case KeyCode.DownArrow: return "Dn";
			case KeyCode.LeftArrow: return "Lt";
			case KeyCode.RightArrow: return "Rt";
			case KeyCode.Slash: return "/";
			case KeyCode.Minus: return "-";
			case KeyCode.Equals: return "=";
		}
		return key.ToString();
	}

	/// <summary>
	/// Path of the object from its root, "Root/Child/Object".
	/// </summary>

	static public string GetHierarchy (GameObject obj)
	{
		if (obj == null) return "";
		string path = obj.name;

		for (Transform t = obj.transform.parent; t != null; t = t.parent)
			path = t.name + "/" + path;
		return path;
	}

	/// <summary>
	/// Whether the behaviour is enabled on an active object.
	/// </summary>

	static public bool GetActive (Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	/// <summary>
	/// A new empty child object at the parent's origin, on its layer.
	/// </summary>

	static public GameObject AddChild (GameObject parent)
	{
		GameObject go = new GameObject("GameObject");
		Attach(parent, go);
		return go;
	}

	/// <summary>
	/// A clone of the prefab under the parent (keeping the prefab's name) at the parent's origin.
	/// </summary>

	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		go.name = prefab.name;
		Attach(parent, go);
		return go;
	}

	static void Attach (GameObject parent, GameObject go)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>
	/// A new child object holding a new component of the type (named after the type).
	/// </summary>

	static public T AddChild<T> (GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A new child widget at the depth.
	/// </summary>

	static public T AddWidget<T> (GameObject go, int depth) where T : UIWidget
	{
		T w = AddChild<T>(go);
		w.width = 100;
		w.height = 100;
		w.depth = depth;
		return w;
	}

	/// <summary>
	/// A new child sprite of the atlas.
	/// </summary>

	static public UISprite AddSprite (GameObject go, UIAtlas atlas, string spriteName, int depth)
	{
		UISprite sprite = AddWidget<UISprite>(go, depth);
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// <summary>
	/// A box collider the size of the object's widget.
	/// </summary>

	static public BoxCollider AddWidgetCollider (GameObject go)
	{
		BoxCollider box = AddMissingComponent<BoxCollider>(go);
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) box.size = new Vector3(w.width, w.height, 0f);
		return box;
	}

	/// <summary>
	/// The object's component of the type, added when missing.
	/// </summary>

	static public T AddMissingComponent<T> (this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>
	/// The component of the type on the object or the nearest parent, or null.
	/// </summary>

	static public T FindInParents<T> (GameObject go) where T : Component
	{
		return (go != null) ? FindInParents<T>(go.transform) : null;
	}

	/// <summary>
	/// The component of the type on the transform or the nearest parent, or null.
	/// </summary>

	static public T FindInParents<T> (Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>
	/// The camera that draws the layer: the first UI event camera's, else the main camera.
	/// </summary>

	static public Camera FindCameraForLayer (int layer)
	{
		foreach (UICamera uic in UICamera.list)
		{
			Camera cam = uic.GetComponent<Camera>();
			if (cam != null) return cam;
		}
		return Camera.main;
	}

	/// <summary>
	/// Keep the content on screen. Nothing is drawn, so nothing moves.
	/// </summary>

	static public void FitOnScreen (Camera cam, Transform t, Transform content, Vector3 pos) { }

	/// <summary>
	/// Widget made once per id under the first UI root and reused afterwards.
	/// </summary>

	static public T Draw<T> (string id, OnInitFunc<T> onInit = null) where T : UIWidget
	{
		UIWidget w;
		if (mDrawn.TryGetValue(id, out w) && w != null) return w as T;

		GameObject parent = (UIRoot.list.Count != 0) ? UIRoot.list[0].gameObject : null;
		T widget = (parent != null) ? AddWidget<T>(parent, 0) : new GameObject(id).AddComponent<T>();
		widget.name = id;
		mDrawn[id] = widget;
		if (onInit != null) onInit(widget);
		return widget;
	}

	/// <summary>
	/// Destroy the object. A game object leaves its parent at once.
	/// </summary>

	static public void Destroy (Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>
	/// Destroy every child of the transform; they leave it at once.
	/// </summary>

	static public void DestroyChildren (Transform t)
	{
		for (int i = t.childCount; i > 0; )
			Destroy(t.GetChild(--i).gameObject);
	}
}
