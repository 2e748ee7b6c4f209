/*
 * Aims a particle stream of arrows at the first enemy within maxRange, tilting it and speeding it
 * up with distance, and once a second puts a buff on that target. Emission is switched off
 * whenever no target qualifies.
 */
using UnityEngine;
using TNet;
using System.Collections.Generic;

public class Archers : MonoBehaviour
{
	public ParticleSystem particle;
	public Transform tilt;

	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] GameUnit mTarget;

	public float maxRange = 8f;
	public float minVelocity = 5f;
	public float maxVelocity = 7f;
	public float minTilt = -20f;
	public float maxTilt = -35f;

	void Start ()
	{
		mTrans = transform;
		mUnit = GetComponentInParent<GameUnit>();
		particle.enableEmission = false;
		// The target is chosen in Update, so PeriodicSlow acts only on whatever mTarget was set
		// most recently.
		InvokeRepeating("PeriodicSlow", 0.1f, 1f);
	}

	void OnDeath () { particle.enableEmission = false; }

	void Update ()
	{
		mTarget = null;

		if (mUnit.isActive && mUnit.enemiesNearby && mUnit.isInCombat)
		{
			TNet.List<GameUnit> list = mUnit.weaponsRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				GameUnit unit = list[i];
				if (!unit.isActive || !unit.canBeAttacked) continue;
				// Air ships are skipped unless this archer's own unit is an air ship.
				if (unit is GameAirShip && !(mUnit is GameAirShip)) continue;

				if (GameConfig.GetReaction(mUnit, unit) == GameConfig.Reaction.Hostile)
				{
					Vector3 dir = unit.position - mUnit.position;
					dir.y = 0f;
					float dist = dir.magnitude;

					if (dist > maxRange) continue;
					mTrans.LookAt(unit.position);
					// Distance maps to 0..1 after a 2-unit dead zone: with maxRange 8 and dist 6,
					// factor is 0.5, which gives tilt -27.5 and speed 6.
					float factor = Mathf.Clamp01((dist - 2f) / maxRange);
					tilt.localEulerAngles = new Vector3(Mathf.Lerp(minTilt, maxTilt, factor), 0f, 0f);
					particle.startSpeed = Mathf.Lerp(minVelocity, maxVelocity, factor);
					particle.enableEmission = true;
					mTarget = unit;
					return;
				}
			}
		}
		particle.enableEmission = false;
	}

	void PeriodicSlow ()
	{
		if (mTarget != null && mTarget.CanApplyDamageFrom(mUnit, false))
			mTarget.AddBuff("BuffChainShot", 1f, 6f, mUnit);
	}
}
