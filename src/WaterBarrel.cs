/*
 * Heals friendly units with a thrown barrel on impact or when it breaks, pushes nearby ships away,
 * and removes locally owned harmful area effects near the break point. OnCollisionEnter heals the
 * unit it hits at full strength and remembers it in mIgnore. It then always calls Destroy, which
 * heals other units in the splash with a falloff and skips mIgnore so the direct target is not
 * healed twice. Heal scales the raw value against the target's max health and the source's
 * talents, and can add a heal-over-time buff. Healing only happens on the client that owns the
 * source.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Bullet specifically designed for the Water Barrel ability.
/// </summary>

public class WaterBarrel : Projectile
{
	[System.NonSerialized] public bool enlarged = false;
	[System.NonSerialized] public bool healOverTime = false;
	/// <summary>
	/// Unit already healed by a direct hit; Destroy skips it in the splash.
	/// </summary>
	[System.NonSerialized] GameUnit mIgnore;
	public GameObject[] detach;

	/// <summary>
	/// Only the client that owns the source heals, and never a target that is hostile to the
	/// source.
	/// </summary>
	bool CanHeal (GameUnit unit)
	{
		return unit && unit.isActive &&
			source != null && source.tno.isMine && GameConfig.GetReaction(unit, source) != GameConfig.Reaction.Hostile;
	}

	protected override void OnCollisionEnter (Collision col)
	{
		// mArmed lets one barrel be processed only once, even if several collisions arrive before
		// it is removed.
		if (!mArmed) return;
		mArmed = false;

		if (source != null)
		{
			var rb = col.rigidbody;

			if (rb != null)
			{
				var unit = rb.GetComponent<GameUnit>();

				if (unit != null && CanHeal(unit))
				{
					mIgnore = unit;

					Heal(unit, baseDamage);
				}
			}
		}
		// Reached whether or not anything was healed, so a barrel breaks on any contact.
		Destroy();
	}

	public override void Destroy ()
	{
		if (mHasParticles)
		{
			mHasParticles = false;

			for (int i = 0; i < normalParticles.Length; ++i)
				normalParticles[i].enableEmission = false;
		}

		// Detached children are moved under DynamicRoot so they outlive the barrel for 4 seconds.
		if (detach != null)
		{
			foreach (var go in detach)
			{
				if (!go) continue;
				go.transform.parent = DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}
		
		var pos = mTrans.position;
		// The burst is clamped to the water surface so an underwater break still shows at y = 0.
		if (pos.y < 0f) pos.y = 0f;

		GameObject pop = DynamicRoot.Create(enlarged ? "Prefabs/Explosion - Water Barrel 2" :
			"Prefabs/Explosion - Water Barrel", pos, Quaternion.identity);
		Destroy(pop, 4f);
		pos.y += 1f;

		float myRadius = enlarged ? 8f : 5f;
		float explosionForce = 25000f;
		var hits = Physics.OverlapSphere(pos, myRadius);
		var rbList = new List<Rigidbody>();
		
		foreach (var hit in hits)
		{
			// Colliders are resolved to their parent rigidbody, and rbList ensures a unit with
			// several colliders is pushed and healed once; the barrel's own rigidbody is skipped.
			Rigidbody rb = NGUITools.FindInParents<Rigidbody>(hit.gameObject);

			if (rb != null && !rbList.Contains(rb))
			{
				rbList.Add(rb);
				if (mRb == rb) continue;

				var unit = rb.GetComponent<GameUnit>();
				var ship = unit as GameShip;

				if (ship != null)
					ship.AddExplosionForce(explosionForce, pos, myRadius);

				if (mIgnore != unit && CanHeal(unit))
				{
					float rad = ship != null ? ship.radius : 1.5f;
					float dist = Vector3.Distance(unit.position, pos) - rad;
					float range = myRadius - rad;
					// Falloff is measured from the hull edge. Example: radius 5, ship radius 1.5,
					// centre 3.25 away: dist 1.75, range 3.5, alpha 0.5, then Lerp(0.5, 0.25, 0.5)
					// gives 0.375 of baseDamage. Alpha never drops below 0.2, which gives 0.12.
					float alpha = Mathf.Max(0.2f, (range > 0f ? (1f - Mathf.Clamp01(dist / range)) : 1f));
					Heal(unit, baseDamage * Mathf.Lerp(alpha, alpha*alpha, 0.5f));
				}
			}
		}

		// Remove potentially damaging area effects
		for (int i = 0; i < Effect.list.size; ++i)
		{
			var ae = Effect.list[i] as AreaEffect;

			if (ae && ae.tno.isMine)
			{
				// Squared flat distances 16 and 25 mean 4 or 5 units. The advanced version removes
				// every matching effect in range, and --i re-checks the element that shifted into
				// slot i. Otherwise only the first match is removed.
				if (ae is DamageAOE || ae is PoisonEffect || ae is FogEffect)
				{
					bool adv = (source != null && source.player != null &&
						source.player.talentPoints > 25 && source.player.specialization == (int)PlayerClass.Spec.Support);

					if (GameTools.GetFlatSqrDistance(ae.position, pos) < (adv ? 25f : 16f))
					{
						Effect.list.RemoveAt(i);
						ae.DestroySelf();
						if (adv) { --i; continue; }
						break;
					}
				}
			}
		}

		// Set the damage to zero in the event that the barrel isn't destroyed immediately
		baseDamage = 0f;

		if (detach == null || detach.Length == 0)
		{
			DynamicRoot.Destroy(gameObject);
		}
		else Destroy(gameObject);
	}

	void Heal (GameUnit unit, float heal)
	{
		var ship = unit as GameShip;

		// Heals cast by non-player sources on boss ships grow with tier squared. Example: tier 3
		// gives (1+3)^2 = 16 times the heal.
		if (ship != null && source != null && source.player == null)
		{
			int tier = ship.bossTier;
			if (tier > 1)
			{
				float factor = 1f + tier;
				factor *= factor;
				heal *= factor;
			}
		}

		// Healing is applied as a fraction of max health. Example: heal 50 on a 200 max-health
		// unit gives 0.25.
		float amount = heal / unit.maxHealth;

		if (amount > 0f)
		{
			// A large heal on a badly damaged AI ship from another ship can trigger a thank-you
			// line. Player sources skip the PrepareToSpeak check.
			if (amount > 0.2f && unit.health < 0.6f &&
				unit.player == null && source != unit && source is GameShip)
			{
				var ai = unit.GetComponent<AIShip>();

				if (ai != null &&
					(source.player != null || ai.PrepareToSpeak()))
				{
					ai.SayRandomHealThanks(source as GameShip, 3f);
				}
			}

			float multiplier = 0.6f;

			if (source != null)
			{
				if (source.player != null)
				{
					if (source.player != null &&
						source.player.Get<int>("spec") == (int)PlayerClass.Spec.Support)
						multiplier += 0.01f * source.GetTalentStrength("Sup3");
				}
				else
				{
					// Integer maths gives 3 × (challenge level − 2) percent, capped at 30.
					// Example: level 7 gives 0.15, so the multiplier is 0.75.
					float bonus = 0.01f * Mathf.Min(30, 6 * (GameZone.challengeLevel - 2) / 2);
					multiplier += bonus;
				}
			}

			GameConfig.AdjustDamage(ref amount, source, unit, PlayerItem.DamageType.Direct, false);

			if (healOverTime)
			{
				// An enlarged barrel applies 25% at once and the rest as a larger buff. A normal
				// barrel applies 80% at once. Both buffs are based on the raw heal, not the scaled
				// amount.
				if (enlarged)
				{
					unit.AdjustHP(amount * 0.25f, 0f, source, multiplier);
					unit.AddBuff("BuffHOT", heal * 0.075f, 10f, source);
				}
				else
				{
					unit.AdjustHP(amount * 0.8f, 0f, source, multiplier);
					unit.AddBuff("BuffHOT", heal * 0.02f, 10f, source);
				}
			}
			else
			{
				unit.AdjustHP(amount, 0f, source, multiplier);
			}
		}
	}
}
