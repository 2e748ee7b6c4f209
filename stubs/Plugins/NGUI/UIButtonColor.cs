// Stand-in for NGUI's UIButtonColor: a button's visual state.
using UnityEngine;

/// <summary>
/// Keeps the button state (normal, hover, pressed, disabled).
/// </summary>

public class UIButtonColor : MonoBehaviour
{
	/// <summary>
	/// Button state.
	/// </summary>

	public enum State { Normal, Hover, Pressed, Disabled }

	protected State mState = State.Normal;

	/// <summary>
	/// Current state.
	/// </summary>

	public State state { get { return mState; } set { SetState(value, false); } }

	/// <summary>
	/// Change the state (instantly or not: nothing is drawn either way).
	/// </summary>

	public virtual void SetState (State state, bool instant) { mState = state; }
}
