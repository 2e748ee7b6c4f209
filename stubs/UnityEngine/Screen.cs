// Stand-in for UnityEngine.Screen, Resolution, SleepTimeout and QualitySettings: a fixed 1280x720 window.
namespace UnityEngine
{
/// <summary>A display mode.</summary>
public struct Resolution
{
	public int width;
	public int height;
	public int refreshRate;
	public override string ToString () { return width + " x " + height + " @ " + refreshRate + "Hz"; }
}

/// <summary>Screen sleep settings.</summary>
public sealed class SleepTimeout
{
	public const int NeverSleep = -1;
	public const int SystemSetting = -2;
}

/// <summary>The game window.</summary>
public sealed class Screen
{
	static int mWidth = 1280;
	static int mHeight = 720;

	static public int width { get { return mWidth; } }
	static public int height { get { return mHeight; } }
	/// <summary>
	/// Always 96 in this stub, whereas Unity reports the display's actual DPI, or 0 when it cannot
	/// tell.
	/// </summary>
	static public float dpi { get { return 96f; } }
	static public bool fullScreen { get; set; }
	static public int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	static public bool showCursor { get; set; } = true;
	static public bool lockCursor { get; set; }

	/// <summary>Available modes, smallest first.</summary>
	static public Resolution[] resolutions
	{
		get
		{
			return new Resolution[]
			{
				new Resolution { width = 1024, height = 768, refreshRate = 60 },
				new Resolution { width = 1280, height = 720, refreshRate = 60 },
				new Resolution { width = 1920, height = 1080, refreshRate = 60 },
			};
		}
	}

	static public Resolution currentResolution { get { return new Resolution { width = mWidth, height = mHeight, refreshRate = 60 }; } }

	/// <summary>Change the window size.</summary>
	static public void SetResolution (int width, int height, bool fullscreen, int preferredRefreshRate = 0)
	{
		// The new size shows at once in width and height here, unlike Unity, which switches when
		// the current frame ends; preferredRefreshRate is ignored.
		mWidth = width;
		mHeight = height;
		fullScreen = fullscreen;
	}
}

/// <summary>Graphics quality settings (kept only).</summary>
public sealed class QualitySettings
{
	static public int vSyncCount { get; set; } = 1;
	static public int antiAliasing { get; set; }
	static public string[] names { get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
	static int mLevel = 3;
	static public int GetQualityLevel () { return mLevel; }
	static public void SetQualityLevel (int index, bool applyExpensiveChanges = true) { mLevel = index; }
}
}
