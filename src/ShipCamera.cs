/*
 * Drives the follow camera's three transforms from the ship that ShipCameraTarget publishes. One
 * shared strength value pulls the camera back and down, slides it ahead and tilts it, and the
 * pull-back widens when the ship has lookout abilities. Strength and offset ease toward their
 * targets in each LateUpdate, falling at half the rate they rise. Panning adds an offset the
 * player controls with the right stick or a secondary touch, and the pan choice is stored in
 * PlayerPrefs.
 */
using UnityEngine;

/// <summary>
/// Camera controller attached to the camera.
/// </summary>

public class ShipCamera : MonoBehaviour
{
	public Transform offsetTransform;
	public Transform slideTransform;
	public Transform tiltTransform;
	public float offsetAmount = 10f;
	public float tiltAmount = 10f;
	public float slideRange = 3f;

	float mStrength = 0f;
	float mOffsetAmount = 10f;
	Vector3 mStartingOffset;
	Vector3 mStartingSlide;
	Vector3 mStartingRot;
	Vector3 mForward = Vector3.forward;
	Vector2 mOffset = Vector2.zero;
	bool mPanCamera = false;
	float mHalfTerrainSize = 0f;

	void Start ()
	{
		// Lookout zoom applies only while the ship stays inside this bound around the origin, one
		// unit short of the terrain's edge.
		mHalfTerrainSize = ZoneCreator.terrainSize * 0.5f - 1f;
		if (offsetTransform != null) mStartingOffset = offsetTransform.localPosition;
		if (slideTransform != null) mStartingSlide = slideTransform.localPosition;
		if (tiltTransform != null) mStartingRot = tiltTransform.localRotation.eulerAngles;
		mPanCamera = PlayerPrefs.GetInt("Pan Camera", 1) == 1;
	}

	public void SetPanCamera ()
	{
		// Reads UIToggle.current, so it only works when called from a toggle's change event.
		mPanCamera = UIToggle.current.value;
		PlayerPrefs.SetInt("Pan Camera", mPanCamera ? 1 : 0);
	}

	void LateUpdate ()
	{
		float val = 0f;
		bool lookout = false, scopeLookout = false;

		// Determine the current lean
		if (ShipCameraTarget.target != null)
		{
			float move = Mathf.Abs(ShipCameraTarget.target.moveAxis.y);

			// A lean is computed unless the ship sits idle in a town and out of combat; in that
			// case val stays 0 and the camera settles back.
			if (ShipCameraTarget.target.dockedTown == null || ShipCameraTarget.target.isInCombat || move > 0.05f)
			{
				int tier = ShipCameraTarget.target.bossTier;
				// A boss tier above 1 or a Spyglass buff grants lookout; a tier above 3 or a
				// Telescope buff grants the stronger scope lookout.
				lookout = (tier > 1 || ShipCameraTarget.target.HasBuff<Spyglass>());
				scopeLookout = (tier > 3 || ShipCameraTarget.target.HasBuff<Telescope>());

				if (MyPlayer.isObserverOrDead)
				{
					// Observers and dead players always get a lookout, and it becomes the scope
					// from challenge level 25 up.
					if (GameZone.challengeLevel < 25) lookout = true;
					else scopeLookout = true;
				}

				mForward = ShipCameraTarget.target.forward;
				mForward.y = 0f;

				if (UITown.isVisible)
				{
					val = Mathf.Clamp01(ShipCameraTarget.target.moveAxis.y);
				}
				else if (ShipCameraTarget.target.dockedTown != null &&
					ShipCameraTarget.target.dockedTown.factionID == ShipCameraTarget.target.factionID)
				{
					// At a friendly town, no movement gives 0.5 and full movement gives 1; in
					// other cases the value starts at 0.75.
					val = move * 0.5f + 0.5f;
				}
				else val = move * 0.25f + 0.75f;
			}
		}

		float targetOffset = offsetAmount;

		if (lookout || scopeLookout)
		{
			val = 1f;
			Vector3 pos = ShipCameraTarget.target.position;

			if (Mathf.Abs(pos.x) < mHalfTerrainSize && Mathf.Abs(pos.z) < mHalfTerrainSize)
			{
				// Ships that are not airships always qualify; airships qualify only while flying.
				var air = ShipCameraTarget.target as GameAirShip;

				if (air == null || air.isFlying)
				{
					float bonus = ShipCameraTarget.target.zoomBonus;
					// Scope doubles the zoom bonus, so a bonus of 5 pulls the camera back 10 extra
					// units.
					if (scopeLookout) bonus *= 2f;
					targetOffset += bonus;
				}
			}
		}

		// Interpolate between the values
		float delta = (val < mStrength) ? Time.deltaTime * 0.5f : Time.deltaTime;
		// Because the rate is halved when strength falls, the camera eases out more slowly than it
		// eases in.
		mStrength = Mathf.Lerp(mStrength, val, delta);
		mOffsetAmount = Mathf.Lerp(mOffsetAmount, targetOffset, delta);

		// Move the camera forward and backward
		if (offsetTransform != null && mOffsetAmount != 0f)
		{
			Vector3 pos = mStartingOffset;
			// With offsetAmount 10 and strength 1, the camera sits 10 units back and its height
			// moves from 1 down to -1.
			pos.z -= (mOffsetAmount * mStrength);
			pos.y = Mathf.Lerp(1f, -1f, mStrength);
			offsetTransform.localPosition = pos;
		}

		// Slide camera forward and backward
		if (slideTransform != null && slideRange != 0f)
		{
			Vector3 pos = mForward;
			pos.x = 0f;
			// The base slide is along local z only, up to slideRange scaled by the flattened
			// forward's z component.
			pos.z *= mStrength * slideRange;

			if (mPanCamera && ShipCameraTarget.target != null && ShipCameraTarget.target.dockedTown == null)
			{
				float range = 2f;
				float strength = delta;

				if (lookout)
				{
					range = 4f;
					strength *= 0.5f;
				}

				if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
				{
					if (UIWindow.current == null)
					{
						Vector2 right = Drararix.InputManager.rightThumb;
						mOffset = Vector2.Lerp(mOffset, right * range, strength);
					}
				}
				else
				{
					Vector2 pan = Drararix.InputManager.secondaryTouch;
					// Converts the touch to a centre-relative offset in screen heights, then
					// doubles it, clamps it to ±1 and scales it by range; on a 1920×1080 screen, x
					// 1500 gives 0.5, then 1, then 2.
					pan.x = (pan.x - Screen.width * 0.5f) / Screen.height;
					pan.y = (pan.y - Screen.height * 0.5f) / Screen.height;
					pan.x = Mathf.Clamp(pan.x * 2f, -1f, 1f) * range;
					pan.y = Mathf.Clamp(pan.y * 2f, -1f, 1f) * range;
					mOffset = Vector2.Lerp(mOffset, pan, strength);
				}
			}
			else mOffset = Vector2.Lerp(mOffset, Vector2.zero, delta);

			pos.x += mOffset.x;
			pos.z += mOffset.y;
			// Eases toward the target at four times the blend rate.
			slideTransform.localPosition = Vector3.Lerp(slideTransform.localPosition, mStartingSlide + pos, delta * 4f);
		}

		// Tilt the camera up and down
		if (tiltTransform != null && tiltAmount != 0f)
		{
			Vector3 rot = mStartingRot;
			// At full strength the camera pitches by tiltAmount degrees from its starting angle.
			rot.x -= tiltAmount * mStrength;
			tiltTransform.localRotation = Quaternion.Euler(rot);
		}
	}
}
