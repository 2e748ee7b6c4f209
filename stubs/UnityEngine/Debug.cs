// Stand-in for UnityEngine.Debug and LogType: messages go to standard output and to Application's log callbacks.
using System;

namespace UnityEngine
{
/// <summary>Kind of log message.</summary>
public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

/// <summary>Logging.</summary>
public class Debug
{
	/// <summary>
	/// Always true in this stub, unlike Unity, which gives false in non-development player builds.
	/// </summary>
	static public bool isDebugBuild { get { return true; } }

	static void Write (LogType type, string text, string stack)
	{
		string prefix = type == LogType.Log ? "" : (type == LogType.Warning ? "Warning: " : "Error: ");
		Console.WriteLine(prefix + text);
		Application.OnLog(text, stack, type);
	}

	static public void Log (object message) { Write(LogType.Log, message != null ? message.ToString() : "Null", ""); }
	static public void Log (object message, Object context) { Log(message); }
	static public void LogWarning (object message) { Write(LogType.Warning, message != null ? message.ToString() : "Null", ""); }
	static public void LogWarning (object message, Object context) { LogWarning(message); }
	static public void LogError (object message) { Write(LogType.Error, message != null ? message.ToString() : "Null", Environment.StackTrace); }
	static public void LogError (object message, Object context) { LogError(message); }
	static public void LogException (Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); Console.WriteLine(exception.StackTrace); }
	static public void LogException (Exception exception, Object context) { LogException(exception); }

	/// <summary>Drawing helpers: nothing is drawn.</summary>
	static public void DrawLine (Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
	/// <summary>
	/// Does nothing in this stub, unlike Unity, which draws the ray in the Scene view.
	/// </summary>
	static public void DrawRay (Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
	static public void Break () { }
}
}
