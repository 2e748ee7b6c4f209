/*
 * Keeps a persisted graphics level from 0 to 1 and applies display settings for the first
 * instance; on start, level changes and the network join callback it disables anti-aliasing,
 * rebuilds minimap textures and notifies onChange listeners.
 */
using UnityEngine;

/// <summary>
/// Container script managing fancy screen resolutions.
/// </summary>

public class GraphicsQuality : MonoBehaviour
{
	public delegate void OnGraphicsChanged ();

	static bool mLoaded;
	static float mLevel;
	static public OnGraphicsChanged onChange = null;
	
	static public float level
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				mLevel = PlayerPrefs.GetFloat("Graphics", 0f);
			}
			return mLevel;
		}
		set
		{
			value = Mathf.Clamp01(value);

			if (value != level)
			{
				mLevel = value;
				PlayerPrefs.SetFloat("Graphics", value);
				UpdateAll();
			}
		}
	}

	static GraphicsQuality mInst;

	void Awake ()
	{
		if (mInst == null)
		{
			mInst = this;
			Application.runInBackground = true;
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;
			Screen.sleepTimeout = -1;
			// Caps height at 720 keeping the aspect ratio, so 1920 by 1080 becomes 1280 by 720.
			if (Screen.height > 720) Screen.SetResolution(Mathf.RoundToInt(Screen.width * (720f / Screen.height)), 720, true);
		}
	}

	void Start () { UpdateAll(); }

	void OnDestroy ()
	{
		if (mInst == this)
		{
			onChange = null;
			mInst = null;
		}
	}

	void OnNetworkJoinChannel (bool success, string msg) { UpdateAll(); }

	static void UpdateAll ()
	{
		QualitySettings.antiAliasing = 0;

		// With an instance the rebuild waits one frame via the coroutine; otherwise it runs
		// immediately.
		if (mInst != null) mInst.StartCoroutine("RebuildTextures");
		else UIMinimap.RebuildTextures();

		if (onChange != null) onChange();
	}

	System.Collections.IEnumerator RebuildTextures ()
	{
		yield return null;
		UIMinimap.RebuildTextures();
	}
}
