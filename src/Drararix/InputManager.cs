using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Driving input read from the keyboard and mouse: movement axes, brake, thumbsticks and touches.
	/// </summary>

	static public class InputManager
	{
		// Seconds without input after which the player counts as idle.
		const float idleTime = 300f;

		static int mFrame = -1;
		static Vector2 mMove;
		static bool mBrake;
		static float mLastInput = 0f;

		/// <summary>
		/// Movement axes: X steers (A/D or arrows), Y is the throttle (W/S or arrows).
		/// </summary>

		static public Vector2 moveAxis { get { Refresh(); return mMove; } }

		/// <summary>
		/// Whether the brake (Space, a picked key) is held.
		/// </summary>

		static public bool brake { get { Refresh(); return mBrake; } }

		/// <summary>
		/// Left thumbstick. There is no gamepad, so it stays centered.
		/// </summary>

		static public Vector2 leftThumb { get { return Vector2.zero; } }

		/// <summary>
		/// Right thumbstick. There is no gamepad, so it stays centered.
		/// </summary>

		static public Vector2 rightThumb { get { return Vector2.zero; } }

		/// <summary>
		/// Position of the primary touch: the mouse.
		/// </summary>

		static public Vector3 primaryTouch { get { return Input.mousePosition; } }

		/// <summary>
		/// Position of the secondary touch: the mouse.
		/// </summary>

		static public Vector3 secondaryTouch { get { return Input.mousePosition; } }

		/// <summary>
		/// Whether the player hasn't touched the controls for a while.
		/// </summary>

		static public bool isIdle { get { Refresh(); return Time.time - mLastInput > idleTime; } }

		/// <summary>
		/// Vibrate the controller. There is none, so nothing happens.
		/// </summary>

		static public void Vibrate (float strength) { }

		static void Refresh ()
		{
			if (mFrame == Time.frameCount) return;
			mFrame = Time.frameCount;

			mMove.x = Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
			mMove.y = Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
			mBrake = Input.GetKey(KeyCode.Space);

			if (mMove.x != 0f || mMove.y != 0f || mBrake) mLastInput = Time.time;
		}

		static float Axis (KeyCode a, KeyCode b) { return (Input.GetKey(a) || Input.GetKey(b)) ? 1f : 0f; }
	}
}
