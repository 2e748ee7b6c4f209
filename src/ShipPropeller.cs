/*
 * Spins a propeller model and drives its water or air particle effects from the parent airship's
 * forward input and hover height. Below height 0.1 only the water effect can emit, and above it
 * only the air effect can. Each is scaled by the absolute forward input and emits only above 0.05.
 * Without a parent airship both effects are switched off.
 */
using UnityEngine;

/// <summary>
/// Controller script for a ship's propeller.
/// </summary>

public class ShipPropeller : MonoBehaviour
{
	public Vector3 rotationsPerSecond = new Vector3(0f, 0f, 0f);

	public Transform rendererRoot;
	public Transform emitterRoot;
	public ParticleSystem waterEffect;
	public ParticleSystem airEffect;

	[System.NonSerialized] GameAirShip mUnit;
	[System.NonSerialized] float mWaterSpeed;
	[System.NonSerialized] float mAirSpeed;

	void Start ()
	{
		mUnit = gameObject.GetComponentInParent<GameAirShip>();

		if (waterEffect != null)
		{
			// The start speeds set in the Inspector are kept as the full-throttle maximum.
			mWaterSpeed = waterEffect.startSpeed;
			waterEffect.enableEmission = false;
		}
		if (airEffect != null)
		{
			mAirSpeed = airEffect.startSpeed;
			airEffect.enableEmission = false;
		}
	}

	void Update ()
	{
		if (mUnit)
		{
			float forward = mUnit.moveAxis.y;
			float height = mUnit.hoveringHeight;

			if (rendererRoot != null)
			{
				float delta = Time.deltaTime * 2f;
				Vector3 rot = rendererRoot.localEulerAngles;
				// Each axis turns at rotationsPerSecond × 720° per second × forward, slowed to 45%
				// at height 0; z 1 at full forward and height 1 turns 720° per second, and reverse
				// input spins it backward.
				delta *= 360f * forward * Mathf.Lerp(0.45f, 1f, height);
				rot.x += rotationsPerSecond.x * delta;
				rot.y += rotationsPerSecond.y * delta;
				rot.z += rotationsPerSecond.z * delta;
				rendererRoot.localEulerAngles = rot;
			}

			if (emitterRoot != null)
			{
				// Emitters turn to face backward when the ship reverses.
				emitterRoot.localEulerAngles = new Vector3(0f, (forward < 0f) ? 180f : 0f, 0f);
			}

			if (height < 0.1f)
			{
				if (waterEffect != null)
				{
					forward = Mathf.Abs(forward);
					waterEffect.startSpeed = Mathf.Lerp(0f, mWaterSpeed, forward);
					waterEffect.enableEmission = forward > 0.05f;
				}

				if (airEffect != null)
				{
					airEffect.enableEmission = false;
				}
			}
			else
			{
				if (waterEffect != null)
				{
					waterEffect.enableEmission = false;
				}

				if (airEffect != null)
				{
					forward = Mathf.Abs(forward);
					airEffect.startSpeed = Mathf.Lerp(0f, mAirSpeed, forward);
					// Alpha follows throttle, so the air particles fade out at low speed.
					airEffect.startColor = new Color(1f, 1f, 1f, forward);
					airEffect.enableEmission = forward > 0.05f;
				}
			}
		}
		else
		{
			if (waterEffect != null)
			{
				waterEffect.enableEmission = false;
			}

			if (airEffect != null)
			{
				airEffect.enableEmission = false;
			}
		}
	}
}
