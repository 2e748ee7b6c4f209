// Stand-in for the Anti-Cheat Toolkit's ObscuredCheatingDetector (nothing tampers with memory here).
namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// Detects tampering with obscured values. Keeps the callback; it is never called.
	/// </summary>

	public class ObscuredCheatingDetector
	{
		static System.Action mCallback;

		/// <summary>
		/// Callback given to StartDetection.
		/// </summary>

		static public System.Action callback { get { return mCallback; } }

		/// <summary>
		/// Start detecting; the callback would run on cheating.
		/// </summary>

		static public void StartDetection (System.Action callback) { mCallback = callback; }
	}
}
