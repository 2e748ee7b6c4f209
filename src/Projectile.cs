/*
 * Drives a physics-based shot from launch to removal. Awake caches the rigidbody, its drag and
 * particle start alphas, and OnEnable resets per-shot state so the same object can be fired again.
 * While flying, FixedUpdate lifts temporary collision ignores after about a second and turns a
 * drop below y=0 into a water splash, and LateUpdate enforces the lifetime. OnCollisionEnter
 * applies damage, buffs and debuffs to units that are hit. Destroy disarms the shot, stops
 * emission and removes the object after 1.5 seconds. mArmed gates all of this, so the firing code
 * must set source and baseDamage before any hit can count.
 */
using UnityEngine;

/// <summary>
/// Attach this script to a cannon ball and give it a rigidbody.
/// </summary>

public class Projectile : MonoBehaviour
{
	public PlayerItem.DamageType damageType;

	[Tooltip("Whether damage will be applied on hit. Turn this off for AoE effects like Inferno and positive effects like Water Barrel.")]
	public bool applyDamageOnHit = true;

	[Tooltip("How the damage is increased using this projectile")]
	public float damageMultiplier = 1f;

	[Tooltip("Chance of an effect applying on hit.")]
	[Range(0f, 1f)]
	public float effectChance = 0f;

	[Tooltip("Name of the effect applied on hit if the damage will hurt the target.")]
	[Header("Negative Hit Effect")]
	public string negativeEffect;
	public float negativeStrength = 1f;
	public float negativeDuration = 6f;
	public bool negativeResists = true;
	public string negativeStat;

	[Tooltip("Name of the effect applied to the source when hitting the target.")]
	[Header("Positive Hit Effect")]
	public string positiveEffect;
	public float positiveStrength = 1f;
	public float positiveDuration = 6f;
	public string positiveStat;

	[Header("Particles")]
	public ParticleSystem[] normalParticles;
	public ParticleSystem[] critParticles;
	public Renderer mainRenderer;

	/// <summary>
	/// Seconds of armed time after which LateUpdate destroys the projectile.
	/// </summary>
	public float maxLifetime = 4f;
	public string instantiateOnHit;
	public string instantiateOnHitWater;
	public float hitEffectDestroyDelay = 5f;

	/// <summary>
	/// Set by the firing code; a null source makes OnCollisionEnter ignore hits, and a baseDamage
	/// of zero skips the unit damage path.
	/// </summary>
	[System.NonSerialized] public GameUnit source;
	[System.NonSerialized] public int factionID;
	[System.NonSerialized] public float baseDamage;
	/// <summary>
	/// Counts collisions accepted while armed; OnEnable sets it back to zero.
	/// </summary>
	[System.NonSerialized] public int hitCount = 0;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Rigidbody mRb;
	[System.NonSerialized] protected float mDrag;
	[System.NonSerialized] protected float mLife;
	/// <summary>
	/// True from OnEnable until the first Destroy call; it gates lifetime counting and collision
	/// handling, and it makes Destroy run its body once per activation.
	/// </summary>
	[System.NonSerialized] protected bool mArmed = true;
	[System.NonSerialized] protected bool mHasParticles = true;
	/// <summary>
	/// Ensures the water splash below y=0 happens only once per activation.
	/// </summary>
	[System.NonSerialized] protected bool mSplash = true;
	/// <summary>
	/// Start alpha of each particle system, read in Awake, stored at the same index as in its
	/// particle array.
	/// </summary>
	[System.NonSerialized] protected float[] mStartingAlpha0;
	[System.NonSerialized] protected float[] mStartingAlpha1;
	[System.NonSerialized] protected FOWRenderers mFR;
	/// <summary>
	/// Time after which FixedUpdate restores collisions disabled by IgnoreCollision; set one second
	/// ahead.
	/// </summary>
	[System.NonSerialized] protected float mResetTime;
	[System.NonSerialized] protected GameUnit mDirectHit = null;

	[HideInInspector] public Collider[] disabledCollisionColliders;
	[HideInInspector] public Collider myCollider;

	public Rigidbody cachedRB { get { return mRb; } }

	/// <summary>
	/// False when either the fog-of-war renderers or the main renderer report not visible; a
	/// missing component does not count against it.
	/// </summary>
	protected bool isVisible
	{
		get
		{
			if (mFR != null && !mFR.isVisible) return false;
			if (mainRenderer != null && !mainRenderer.isVisible) return false;
			return true;
		}
	}

	/// <summary>
	/// Cache values.
	/// </summary>

	protected virtual void Awake ()
	{
		mTrans = transform;
		mRb = GetComponent<Rigidbody>();
		mFR = GetComponent<FOWRenderers>();

		// With no particle arrays assigned, every child particle system, including inactive ones,
		// becomes a normal particle.
		if ((normalParticles == null || normalParticles.Length == 0) &&
			(critParticles == null || critParticles.Length == 0))
		{
			normalParticles = GetComponentsInChildren<ParticleSystem>(true);
		}

		if (normalParticles != null && normalParticles.Length > 0)
		{
			mStartingAlpha0 = new float[normalParticles.Length];

			for (int i = 0, imax = normalParticles.Length; i < imax; ++i)
			{
				var e = normalParticles[i];
				mStartingAlpha0[i] = e.startColor.a;
			}
		}

		if (critParticles != null && critParticles.Length > 0)
		{
			mStartingAlpha1 = new float[critParticles.Length];

			for (int i = 0, imax = critParticles.Length; i < imax; ++i)
			{
				var e = critParticles[i];
				mStartingAlpha1[i] = e.startColor.a;
			}
		}
		// Kept so OnEnable can restore drag after the water splash raised it to 5.
		mDrag = mRb.drag;
	}

	/// <summary>
	/// Projectile reset logic.
	/// </summary>

	protected void OnEnable ()
	{
		// Resets per-shot state because the object can be re-enabled and reused; drag is restored
		// and the one-second collision window restarts.
		hitCount = 0;
		mLife = 0f;
		mHasParticles = true;
		mSplash = true;
		mArmed = true;
		mRb.drag = mDrag;
		mResetTime = Time.time + 1f;
		mSplash = true;
		if (mainRenderer != null) mainRenderer.enabled = true;

		for (int i = 0; i < normalParticles.Length; ++i)
			normalParticles[i].enableEmission = true;
	}

	/// <summary>
	/// Enable the emission of the crit particles.
	/// </summary>

	public void EnableCritParticles ()
	{
		if (critParticles != null)
		{
			for (int i = 0; i < critParticles.Length; ++i)
				critParticles[i].enableEmission = true;
		}
	}

	/// <summary>
	/// Tell the projectile which which colliders it needs to ignore.
	/// </summary>

	public void IgnoreCollision (Collider myCollider, Collider[] otherColliders)
	{
		// Restores collisions from an earlier call before storing the new set, so only one set is
		// ignored at a time.
		if (disabledCollisionColliders != null) DisableCollision();
		mResetTime = Time.time + 1f;
		this.myCollider = myCollider;
		disabledCollisionColliders = otherColliders;
		
		if (myCollider)
		{
			foreach (var col in otherColliders)
				if (col) Physics.IgnoreCollision(col, myCollider);
		}
	}

	/// <summary>
	/// Disable any collision that we may have had.
	/// </summary>

	public void DisableCollision ()
	{
		// Acts only on a live, non-kinematic projectile; collisions are re-enabled only for active
		// colliders whose parent rigidbody is non-kinematic, and the stored references are then
		// cleared.
		if (this && mRb && !mRb.isKinematic && disabledCollisionColliders != null)
		{
			if (myCollider && myCollider.enabled && myCollider.gameObject.activeInHierarchy)
			{
				foreach (var col in disabledCollisionColliders)
				{
					if (col && col.enabled && col.gameObject.activeInHierarchy)
					{
						var rb = col.GetComponentInParent<Rigidbody>();
						if (rb && !rb.isKinematic) Physics.IgnoreCollision(col, myCollider, false);
					}
				}
			}
			disabledCollisionColliders = null;
			myCollider = null;
		}
	}

	/// <summary>
	/// We want to update on FixedUpdate, not anything else.
	/// </summary>

	protected void FixedUpdate ()
	{
		// Once the one-second window set by IgnoreCollision passes, the ignored colliders can hit
		// this projectile again.
		if (disabledCollisionColliders != null && mResetTime < Time.time)
		{
			mResetTime = 0f;
			DisableCollision();
		}

		Vector3 pos = mTrans.position;

		// A height below zero is treated as being under water.
		bool falling = pos.y < 0f;

		// If the cannon ball is falling off the world, destroy it
		if (falling)
		{
			if (mSplash)
			{
				mSplash = false;
				// Raised drag makes the ball sink slowly; the splash appears only when visible at
				// graphics above 0.5, at surface height, and a custom water effect lasts
				// hitEffectDestroyDelay seconds against two for the default splash.
				mRb.drag = 5f;

				if (isVisible)
				{
					// Hide the cannonball so it appears to go into the water
					if (mainRenderer != null) mainRenderer.enabled = false;

					if (GraphicsQuality.level > 0.5f)
					{
						pos.y = 0f;

						if (!string.IsNullOrEmpty(instantiateOnHitWater))
						{
							var go = Drararix.DynamicRoot.Create(instantiateOnHitWater, pos, Quaternion.identity);
							Drararix.DynamicRoot.Destroy(go, hitEffectDestroyDelay);
						}
						else
						{
							var go = Drararix.DynamicRoot.Create(Drararix.GamePrefabs.instance.cannonballSplash, pos, Quaternion.identity);
							Drararix.DynamicRoot.Destroy(go, 2f);
						}
					}
				}
			}
			// Called only while armed, so later frames under water don't repeat it.
			if (mArmed) Destroy();
		}
	}

	/// <summary>
	/// Destroy the projectile once its lifetime runs out.
	/// </summary>

	protected void LateUpdate ()
	{
		if (mArmed)
		{
			// With maxLifetime 4, the projectile is destroyed on the first LateUpdate after 4
			// seconds of armed time.
			mLife += Time.deltaTime;
			if (mLife > maxLifetime) Destroy();
		}
	}

	/// <summary>
	/// Check for a collision.
	/// </summary>

	protected virtual void OnCollisionEnter (Collision col)
	{
		// Hits are ignored once disarmed, without a source, or while joining a channel; any other
		// collision ends in Destroy below.
		if (!mArmed || source == null || TNManager.isJoiningChannel) return;
		++hitCount;

		Rigidbody rb = col.rigidbody;

		if (rb != null && baseDamage != 0f)
		{
			var obj = rb.GetComponent<GameUnit>();
			// Records the hit unit, or null when the rigidbody carries no GameUnit.
			mDirectHit = obj;

			if (obj != null)
			{
				if (applyDamageOnHit)
				{
					if (obj.hitEffectSystem != null)
					{
						var parent = obj.hitEffectSystem.transform;
						parent.position = mRb.position;
						Vector3 v = -mRb.velocity;
						// Sparks face back along the incoming velocity; near-zero velocity falls
						// back to identity so no zero look direction is used.
						parent.rotation = (v.sqrMagnitude > 0.001f) ? Quaternion.LookRotation(v) : Quaternion.identity;

						// Impact effect -- sparks
						if (GraphicsQuality.level > 0.25f) obj.hitEffectSystem.Emit(5);
					}
				}

				if (obj.isActive && obj.canBeAttacked)
				{
					// A hit counts when the target is the source itself or their reaction is
					// anything other than Friendly.
					bool hit = (obj == source) || (source != null ? GameConfig.GetReaction(source, obj) : GameConfig.GetReaction(factionID, obj.factionID)) != GameConfig.Reaction.Friendly;

					if (hit)
					{
						// Russians armor debuff
						if (obj.isActive && source != null && source.player != null && source.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense)
						{
							// Offense-spec players add a 3-second armor debuff of talent strength
							// times one percent of the damage stat; talent 10 with damage stat 50
							// gives 5.
							float debuff = source.GetTalentStrength("Off0");

							if (debuff != 0f)
							{
								debuff *= 0.01f * source.GetStat(GameTools.statDamage, false);
								var buff = obj.GetBuff<DebuffArmor>(true);
								buff.Refresh(debuff, 3f, source);
							}
						}

						if (applyDamageOnHit) ApplyDirectDamage(obj, baseDamage);
					}
				}
			}
		}

		if (!string.IsNullOrEmpty(instantiateOnHit) && GraphicsQuality.level > 0.7f)
		{
			var go = Drararix.DynamicRoot.Create(instantiateOnHit, mTrans.position, Quaternion.identity);
			Drararix.DynamicRoot.Destroy(go, hitEffectDestroyDelay);
		}
		Destroy();
	}

	/// <summary>
	/// Apply direct damage to the target.
	/// </summary>

	protected void ApplyDirectDamage (GameUnit target, float primary, float secondary = 0f)
	{
		if (target != null)
		{
			// The effect roll comes before the damage permission check; ApplyEffectTo performs its
			// own check.
			if (effectChance > 0f && Random.value < effectChance) ApplyEffectTo(target);

			if (source != null && !target.CanApplyDamageFrom(source, false)) return;

			// Primary and secondary are both scaled; 20 primary with multiplier 1.5 deals 30.
			target.ApplyDirectDamage(source, primary * damageMultiplier, secondary * damageMultiplier, damageType);
		}
	}

	/// <summary>
	/// Apply the positive or negative effect to the target.
	/// </summary>

	public void ApplyEffectTo (GameUnit target)
	{
		if (target == null || source == null) return;
		var reac = GameConfig.GetReaction(source, target);

		// The projectile is not a friendly
		if (reac != GameConfig.Reaction.Friendly && target.CanApplyDamageFrom(source, false))
		{
			if (!string.IsNullOrEmpty(negativeEffect))
			{
				float duration = negativeDuration;
				float mult = -1f;
				// Starts at -1 and is adjusted by reference; only a negative result lets the
				// effect apply when resistance drives the multiplier.
				float resistance = -1f;

				GameConfig.AdjustDamage(ref resistance, source, target, damageType, false);

				if (negativeResists)
				{
					// Without negativeResists the multiplier stays -1, so the effect always
					// applies, and duration is scaled by the negated resistance instead.
					mult = resistance;
				}
				else
				{
					// Longer duration, but no armor resist. The more armor, the longer the duration, unless it's protected from the effect
					duration *= -resistance;
				}

				if (mult < 0f)
				{
					// Flipping the sign gives a positive strength; resistance -0.8 with
					// negativeStrength 2 gives 1.6 before stat scaling.
					mult *= -negativeStrength;
					if (!string.IsNullOrEmpty(negativeStat)) mult *= source.GetStat(negativeStat, false);

					// Russians special ability -- increase the strength and duration of debuffs
					if (source.player != null)
					{
						int spec = source.player.specialization;

						if (spec == (int)PlayerClass.Spec.Support)
						{
							// Support spec lengthens duration by the talent as a percent; talent
							// 20 turns 6 seconds into 7.2.
							duration *= 1f + 0.01f * source.GetTalentStrength("Sup2");
						}
					}

					target.AddBuff(negativeEffect, mult, duration, source);
				}
			}
			else if (source.isActive && !string.IsNullOrEmpty(positiveEffect))
			{
				float mult = positiveStrength;
				float duration = positiveDuration;
				// Only used when no negative effect is named; strength scales by the source stat
				// relative to baseStatValue and the buff goes on the source, not the target.
				if (!string.IsNullOrEmpty(positiveStat)) mult *= source.GetStat(positiveStat, true) / GameTools.baseStatValue;
				source.AddBuff(positiveEffect, mult, duration, source);
			}
		}
	}

	/// <summary>
	/// Destroy this object.
	/// </summary>

	public virtual void Destroy ()
	{
		if (mArmed)
		{
			// Clearing mArmed and zeroing baseDamage stops further damage and lifetime checks;
			// emission stops, but particles already emitted remain while the object lingers 1.5
			// seconds.
			mArmed = false;
			baseDamage = 0f;

			if (mHasParticles)
			{
				mHasParticles = false;

				if (normalParticles != null)
				{
					for (int i = 0; i < normalParticles.Length; ++i)
						normalParticles[i].enableEmission = false;
				}

				if (critParticles != null)
				{
					for (int i = 0; i < critParticles.Length; ++i)
						critParticles[i].enableEmission = false;
				}
			}

			// At low graphics the ball is hidden at once; otherwise it stays visible until
			// removed.
			if (mainRenderer != null && GraphicsQuality.level < 0.49f)
				mainRenderer.enabled = false;

			Drararix.DynamicRoot.Destroy(gameObject, 1.5f);
		}
	}
}
