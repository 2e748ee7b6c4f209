/*
 * Curse on a ship. Activate spawns a following particle effect and starts three timers: arming
 * after four seconds, a one-second tick, and EndCurse after the duration. Death also calls
 * EndCurse. Once armed, it damages nearby non-hostile units and may spawn a ship. It then destroys
 * itself, and OnDisable cleans up listeners, timers and effect.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Curse attached to the ship -- triggers after duration elapses, or right when it gets killed, whichever comes first.
/// </summary>

[RequireComponent(typeof(GameShip))]
public class Curse : TNBehaviour
{
	GameShip mUnit;
	GameUnit mSource;
	GameObject mEffect;
	/// <summary>
	/// EndCurse explodes only once this is set. A curse that ends within four seconds removes
	/// itself without effect.
	/// </summary>
	bool mArmed = false;
	/// <summary>
	/// Stops a second Activate on the same component from restarting the curse.
	/// </summary>
	bool mIsActive = false;
	float mStartTime = 0f;
	float mDuration = 0f;

	PlayerItem.DamageType mDamageType = PlayerItem.DamageType.Heat;

	/// <summary>
	/// Percent factor from 0 to 1. 0 being curse just placed, 1 being curse about to expire.
	/// </summary>

	public float factor { get { return Mathf.Clamp01((Time.time - mStartTime) / mDuration); } }

	/// <summary>
	/// Remaining time in seconds.
	/// </summary>

	public float remainingTime { get { return Mathf.Max(0f, mStartTime + mDuration - Time.time); } }

	protected override void OnEnable ()
	{
		base.OnEnable();
		mUnit = GetComponent<GameShip>();
		mUnit.onDeath += Died;
	}

	/// <summary>
	/// Runs when the component is destroyed. It unsubscribes from death and cancels all three
	/// timers, so no tick or EndCurse fires afterwards.
	/// </summary>
	void OnDisable ()
	{
		mUnit.onDeath -= Died;

		CancelInvoke("PeriodicDoT");
		CancelInvoke("ArmCurse");
		CancelInvoke("EndCurse");

		// Emission stops first so the particles can fade during the three seconds before the
		// object is destroyed.
		if (mEffect != null)
		{
			var fx = mEffect.GetComponentsInChildren<ParticleSystem>();

			foreach (var ps in fx)
			{
				ps.enableEmission = false;
			}

			if (TNManager.GetServerOption<bool>("destroyCurse"))
				Destroy(mEffect, 3f);
			else
				DynamicRoot.Destroy(mEffect, 3f);

			mEffect = null;
		}
	}

	void Died (GameShip ship)
	{
		EndCurse();
	}

	/// <summary>
	/// Curse will be detonated after the specified duration elapses, or right after the ship dies, whichever comes first.
	/// </summary>

	public void Activate (GameUnit sourceUnit, float duration)
	{
		if (mIsActive) return;

		mIsActive = true;
		mSource = sourceUnit;
		mStartTime = Time.time;
		mDuration = duration;

		// A missing source uses Heat, and Direct is also mapped to Heat. The resulting type names
		// both the effect prefab and the explosion prefab.
		mDamageType = (mSource != null ? mSource.damageType : PlayerItem.DamageType.Heat);
		if (mDamageType == PlayerItem.DamageType.Direct) mDamageType = PlayerItem.DamageType.Heat;

		mEffect = DynamicRoot.Create("Prefabs/Curse - " + mDamageType, mUnit.position, Quaternion.identity);

		if (mEffect != null)
		{
			var fx = mEffect.GetComponentsInChildren<ParticleSystem>(true);
			foreach (var ps in fx) { ps.enableEmission = true; ps.Play(); }

			FollowTarget ft = NGUITools.AddMissingComponent<FollowTarget>(mEffect);
			ft.target = mUnit.transform;
		}

		var msg = Localization.Format((mUnit == MyPlayer.ship ? "Curse1" : "Curse0"), name);
		UIGameChat.AddCurrent(msg, Color.yellow);

		if (mUnit.hudText != null) mUnit.hudText.Add(msg, Color.red, 3f);
		if (MyPlayer.ship == mUnit && GameAudio.instance != null) NGUITools.PlaySound(GameAudio.instance.error);

		// Timers: arm at 4 seconds, tick every second starting at 1 second, and end at the given
		// duration.
		Invoke("ArmCurse", 4f);
		InvokeRepeating("PeriodicDoT", 1f, 1f);
		Invoke("EndCurse", duration);
	}

	void ArmCurse () { mArmed = true; }

	void PeriodicDoT ()
	{
		float rem = remainingTime;

		if (rem > 0f)
		{
			var hud = mUnit.hudText;

			if (hud != null)
			{
				// In the last 5.5 seconds the countdown is shown in red with emphasis. Before that
				// it is shown in yellow.
				if (rem < 5.5f)
				{
					hud.Add("** (T) " + Mathf.RoundToInt(rem) + " **", Color.red, 1f);
				}
				else
				{
					hud.Add("(T) " + Mathf.RoundToInt(rem), Color.yellow, 0f);
				}
			}
		}

		if (tno.isMine)
		{
			// On the owner, the cursed ship gains 0.02 and 0.1 each tick. Each non-hostile unit in
			// weapons range loses 0.01 + 0.06 × factor, so at the halfway point factor is 0.5 and
			// the loss is 0.04.
			mUnit.AdjustHP(0.02f, 0.1f, mSource);

			for (int i = 0; i < mUnit.weaponsRangeList.size; ++i)
			{
				var unit = mUnit.weaponsRangeList[i];

				if (GameConfig.GetReaction(mUnit, unit) != GameConfig.Reaction.Hostile)
				{
					unit.AdjustHP(-0.01f - factor * 0.06f, 0f, mSource);
				}
			}
		}
	}

	public void EndCurse ()
	{
		if (mArmed)
		{
			// Explosion effect
			GameObject go = DynamicRoot.Create("Prefabs/Curse End - " + mDamageType, mUnit.position, Quaternion.identity);
			if (go != null) DynamicRoot.Destroy(go, 2f);

			if (tno.isMine)
			{
				bool noTarget = true;
				var list = mUnit.sightRangeList;

				for (int i = 0; i < list.size; ++i)
				{
					var unit = list[i];

					if (!unit.isActive || !unit.canBeAttacked) continue;
					if (unit.HasBuff<BuffInvulnerable>()) continue;
					if (unit.HasBuff<BuffFlawless>()) continue;

					if (GameConfig.GetReaction(mUnit, unit) != GameConfig.Reaction.Hostile)
					{
						var spawn = false;
						var dist = GameTools.GetFlatDistance(mUnit.position, unit.position);

						// Within 10 units the loss is a full 1. Beyond that, damage falls linearly
						// from 1 at 10 units to 0.1 at 20. At 15 units it is 0.55, and because
						// Mathf.Lerp clamps, it stays 0.1 past 20.
						if (dist < 10f)
						{
							GameChat.SendNotification(Localization.Format("Curse3", name, unit.name));
							unit.AdjustHP(-1f, 0f, mSource);
							spawn = true;
							noTarget = false;
						}
						else
						{
							float damage = Mathf.Lerp(1f, 0.1f, (dist - 10f) / 10f);

							if (damage > 0f)
							{
								// If the damage is not below unit.health, the Curse3 message is
								// sent and a spawn is flagged, the same as inside 10 units.
								if (damage < unit.health)
								{
									GameChat.SendNotification(Localization.Format("Curse2", name, unit.name));
								}
								else
								{
									GameChat.SendNotification(Localization.Format("Curse3", name, unit.name));
									spawn = true;
								}

								unit.AdjustHP(-damage, 0f, mSource);
								noTarget = false;
							}
						}

						Vector3 p;
						float b;

						if (spawn && GameShip.GetRandomSpawnPosition(out p, out b))
						{
							// The spawn level is half the integer challenge level, capped at 5.
							// Challenge 7 gives 3, and challenge 14 gives 5.
							int level = Mathf.Min(GameZone.challengeLevel / 2, 5);
							GameShip.CreateRandom(p, b, (mSource != null ? mSource.factionID : 0), 1, level, true, Localization.Format("Wyrm0", GameConfig.GenerateRandomName()));
						}
					}
				}

				// No target? Apply a buff.
				if (noTarget) mUnit.AddBuff("BuffFlawless", 30f, mUnit);
			}
		}

		// Runs whether or not the curse was armed. Destroying the component leads Unity to call
		// OnDisable, which performs the cleanup.
		Destroy(this);
	}
}
