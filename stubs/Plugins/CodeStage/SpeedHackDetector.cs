// Stand-in for the Anti-Cheat Toolkit's SpeedHackDetector (nothing tampers with the clock here).
namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// Detects a sped-up clock. Keeps the callback; it is never called.
	/// </summary>

	public class SpeedHackDetector
	{
		static System.Action mCallback;

		/// <summary>
		/// Callback given to StartDetection.
		/// </summary>

		static public System.Action callback { get { return mCallback; } }

		/// <summary>
		/// Start detecting; the callback would run on a speed hack.
		/// </summary>

		static public void StartDetection (System.Action callback) { mCallback = callback; }
	}
}
