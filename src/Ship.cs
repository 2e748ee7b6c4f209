/*
 * Gives a ship a slow wobble by swaying its rigidbody's centre of mass along two sine waves, and
 * sets linear and angular drag on every physics step from the ship's speed. The owning player
 * picks both wave phases at random and sends them to the other players, who adopt them and push
 * them forward by the ping, so the copies start their wobble at matching phases.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Base class for ships.
/// </summary>

public abstract class Ship : Drararix.Car
{
	[System.NonSerialized] protected Vector3 mCenter;
	[System.NonSerialized] protected float mTime0 = 0f;
	[System.NonSerialized] protected float mTime1 = 0f;

	[Range(0f, 1f)]
	public float windTiltStrength = 1f;

	[System.NonSerialized] public GameTown dockedTown;

	protected override void OnStart ()
	{
		if (tno.isMine)
		{
			StartCoroutine("SendTime");
			// Random phases in [0, 10) keep ships from starting the same sway together.
			mTime0 = Random.value * 10f;
			mTime1 = Random.value * 10f;
		}

		mCenter = centerOfMass.localPosition;
		base.OnStart();
	}

	System.Collections.IEnumerator SendTime ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		// Sent only after joining finishes; OthersSaved stores the call so that players who join
		// later also receive the phases.
		if (tno.isMine) tno.Send("SetTO", Target.OthersSaved, mTime0, mTime1);
	}

	[RFC] protected void SetTO (float v0, float v1)
	{
		mTime0 = v0;
		mTime1 = v1;
		// Ping is in milliseconds, so a ping of 80 moves both phases 0.08 seconds ahead.
		AdvanceTime(0.001f * TNManager.ping);
	}

	protected void AdvanceTime (float delta)
	{
		mTime0 += delta;
		// The second phase runs faster with speed: at relativeMovementSpeed 1 it advances 3.7
		// times as fast as time, and at 0 only 0.7 times.
		mTime1 += delta * (0.7f + relativeMovementSpeed * 3f);
	}

	protected override void FixedUpdate ()
	{
		if (isActive)
		{
			AdvanceTime(Time.deltaTime);
			// The sideways sway amplitude is 0.015 and the fore-aft sway is 0.1, both times
			// windTiltStrength, around the centre captured in OnStart.
			Vector3 off = mCenter + new Vector3(windTiltStrength * 0.015f * Mathf.Sin(mTime0),
				0f, windTiltStrength * 0.1f * Mathf.Sin(mTime1));
			centerOfMass.localPosition = off;
			mRb.centerOfMass = off;
		}

		if (!mRb.isKinematic)
		{
			bool active = isActive;
			if (active) OnFixedUpdate();

			float val = Mathf.Clamp(relativeMovementSpeed, -1f, 1f);

			if (!active)
			{
				// Maps speed -1..1 onto curve input 1..0: full forward reads the curve at 0,
				// stopped at 0.5, full reverse at 1.
				val = velocityDragCurve.Evaluate(1f - (val * 0.5f + 0.5f));
				val += destroyedVelDrag;
			}
			else val = velocityDragCurve.Evaluate(1f - (val * 0.5f + 0.5f));

			mRb.drag = Mathf.Max(0f, val);
			// Active ships always get the 0.05 floor.
			mRb.angularDrag = Mathf.Max(0.05f, isActive ? 0f : destroyedAngDrag);
		}
	}
}
