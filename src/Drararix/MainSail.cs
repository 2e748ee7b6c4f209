using UnityEngine;

namespace Drararix
{
/// <summary>
/// Script for changing the main sail's position and playing the flap sound when the sail's state changes.
/// </summary>

public class MainSail : MonoBehaviour
{
	Transform mTrans;
	GameShip mShip;
	Vector3 mStartPos;
	bool mState = true;
	public float heightAdjustment = 0f;

	void Start ()
	{
		mTrans = transform;
		mShip = NGUITools.FindInParents<GameShip>(gameObject);
		mStartPos = mTrans.localPosition;
	}

	void Update ()
	{
		if (!mShip.isActive) return;

		// Determine flapping/non-flapping state, look for state change
		Vector3 dir;
		float strength;
		GameWind.GetAt(mTrans.position, out dir, out strength, false);
		bool state = (mShip.moveAxis.y > 0.1f && Vector3.Dot(mShip.flatForward, dir) > 0f);

		if (mState != state)
		{
			mState = state;

			if (mShip.isCameraTarget && GameAudio.instance != null)
				GameAudio.Play(GameAudio.instance.sailFlap, 0.2f);

			Vector3 pos = mStartPos;
			if (!state) pos.y += heightAdjustment;
			TweenPosition.Begin(gameObject, 1, pos);
		}
	}
}
}
