using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Barrel explosion is slightly different from the missile one, as it causes damage to nearby ships that are capable of damaging normally.
/// </summary>

public class ExplosiveBarrel : Projectile
{
	public GameObject[] detach;

	// Limit to 5 meters
	const float mRadius = 5f;
	const float mForce = 50000f;

	/// <summary>
	/// Kill the wreck.
	/// </summary>

	public override void Destroy ()
	{
		if (!mArmed) return;
		mArmed = false;

		if (mHasParticles)
		{
			mHasParticles = false;
			for (int i = 0; i < normalParticles.Length; ++i) normalParticles[i].enableEmission = false;
		}

		if (detach != null)
		{
			foreach (GameObject go in detach)
			{
				if (go == null) continue;
				go.transform.parent = DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}

		Vector3 pos = transform.position;
		if (pos.y < 0) pos.y = 0;

		GameObject ex = DynamicRoot.Create("Prefabs/Explosion - Water", pos, Quaternion.identity);
		Destroy(ex, 4f);

		pos.y += 1f;

		Collider[] cols = Physics.OverlapSphere(pos, mRadius);
		List<Rigidbody> used = new List<Rigidbody>();

		foreach (Collider col in cols)
		{
			Rigidbody rb = NGUITools.FindInParents<Rigidbody>(col.gameObject);

			if (rb != null && !used.Contains(rb))
			{
				used.Add(rb);
				if (mRb == rb) continue;

				GameUnit unit = rb.GetComponent<GameUnit>();
				if (unit == null || !unit.isActive) continue;

				// If we already dealt direct damage to the thing that we hit, don't deal secondary damage
				if (applyDamageOnHit && unit == mDirectHit) continue;

				GameShip ship = unit as GameShip;

				if (ship != null)
				{
					ship.AddExplosionForce(mForce, pos, mRadius);

					// Distance at which this ship is hit
					float d = Vector3.Distance(ship.position, pos);
					float mod = mRadius - ship.radius;
					float dmg = (mod > 0f) ? 1f - Mathf.Clamp01((d - ship.radius) / mod) : 1.0f;

					// 50% quadratic damage fall-off
					dmg = Mathf.Lerp(dmg, dmg * dmg, 0.5f);
					dmg *= baseDamage;

					if (ship.player == null)
					{
						// If the ship is a CPU and has a barrel buff, lower the damage of the explosion even more
						BuffUtility bu = ship.GetBuff<BuffUtility>();
						if (bu != null) dmg *= 0.15f + 0.85f * Mathf.Clamp01(1f - bu.strength);
					}
					else
					{
						// Talents that lower barrel damage
						int spec = ship.player.Get<int>("spec");

						if (spec == (int)PlayerClass.Spec.Defense)
						{
							dmg = Mathf.Lerp(dmg, dmg * 0.5f, 0.01f * ship.GetTalentStrength("Def3"));
						}
					}

					ApplyDirectDamage(ship, dmg, 0f);
				}
				else
				{
					float d = Vector3.Distance(unit.position, pos);
					float dmg = 1f - Mathf.Clamp01((d - 2f) / (mRadius - 2f));

					// 50% quadratic damage fall-off
					dmg = Mathf.Lerp(dmg, dmg * dmg, 0.5f);
					ApplyDirectDamage(unit, baseDamage * dmg, 0f);
				}
			}
		}

		// Destroy the barrel wreck
		baseDamage = 0f;

		if (detach == null || detach.Length == 0)
			DynamicRoot.Destroy(gameObject);
		else Destroy(gameObject);
	}
}
