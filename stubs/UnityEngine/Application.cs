// Stand-in for UnityEngine.Application and RuntimePlatform: levels, quitting, paths, platform and the log callback.
using System;
using System.IO;

namespace UnityEngine
{
/// <summary>Platform the game runs on.</summary>
public enum RuntimePlatform
{
	OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
	WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
}

/// <summary>Application-level state and actions.</summary>
public class Application
{
	/// <summary>Receives every Debug message.</summary>
	public delegate void LogCallback (string condition, string stackTrace, LogType type);

	internal static int mLevel = -1;
	internal static string mLevelName = "";
	static LogCallback mLog;
	static bool mInLog = false;

	/// <summary>Index of the last loaded level.</summary>
	static public int loadedLevel { get { return mLevel; } }

	/// <summary>Name of the last loaded level.</summary>
	static public string loadedLevelName { get { return mLevelName; } }

	/// <summary>Number of registered levels.</summary>
	static public int levelCount { get { return Engine.mScenes.Count; } }

	/// <summary>Destroy every root not kept by DontDestroyOnLoad and build the named level.</summary>
	static public void LoadLevel (string name) { Engine.LoadLevel(name); }

	/// <summary>Destroy every root not kept by DontDestroyOnLoad and build the level.</summary>
	static public void LoadLevel (int index) { Engine.LoadLevel(index); }

	/// <summary>Stop the frame loop.</summary>
	static public void Quit ()
	{
		Engine.quit = true;
		PlayerPrefs.Save();
	}

	static public RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
	static public bool isEditor { get { return false; } }
	static public bool isPlaying { get { return true; } }
	static public bool isWebPlayer { get { return false; } }
	static public bool isMobilePlatform { get { return false; } }
	static public bool isLoadingLevel { get { return false; } }
	static public string unityVersion { get { return "4.7.2f1"; } }
	static public bool runInBackground { get; set; }
	static public int targetFrameRate { get; set; } = -1;

	/// <summary>Writable data folder: $GAME_DATA_PATH, else a folder under the user's home.</summary>
	static public string persistentDataPath
	{
		get
		{
			string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
			if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
			Directory.CreateDirectory(path);
			return path;
		}
	}

	/// <summary>The program's folder.</summary>
	static public string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); } }

	static public string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

	static public string temporaryCachePath { get { return Path.GetTempPath(); } }

	/// <summary>Only logs the address.</summary>
	static public void OpenURL (string url) { Debug.Log("OpenURL: " + url); }

	/// <summary>Set the callback that receives log messages (null clears it).</summary>
	static public void RegisterLogCallback (LogCallback handler) { mLog = handler; }

	static public void RegisterLogCallbackThreaded (LogCallback handler) { mLog = handler; }

	internal static void OnLog (string text, string stack, LogType type)
	{
		if (mLog == null || mInLog) return;
		mInLog = true;
		try { mLog(text, stack, type); }
		catch (Exception ex) { Console.WriteLine(ex); }
		finally { mInLog = false; }
	}

	internal static void Reset ()
	{
		mLevel = -1;
		mLevelName = "";
		mLog = null;
	}
}
}
