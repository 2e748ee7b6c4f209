using UnityEngine;
using Drararix;

/// <summary>
/// Projectiles that explode on destruction.
/// </summary>

public class ExplosiveProjectile : Projectile
{
	/// <summary>
	/// Prefab game object that will be instantiated as an effect.
	/// </summary>

	public string effect;

	/// <summary>
	/// An effect may be local if it's not affecting gameplay.
	/// If this bool is 'false', the effect will be instantiated over the network.
	/// </summary>

	public bool localEffect = false;

	/// <summary>
	/// Automatically pick a target next to the explosion center, for clinging purposes.
	/// </summary>

	public bool effectClings = false;

	/// <summary>
	/// List of objects to detach from this one on destruction.
	/// </summary>

	public GameObject[] detach;

	/// <summary>
	/// Duration of the effect on the target.
	/// </summary>

	public float effectDuration = 5f;

	TNObject mTno;

	protected override void Awake ()
	{
		base.Awake();
		mTno = GetComponent<TNObject>();
	}

	/// <summary>
	/// Create the explosion, and kill the projectile.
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

		Vector3 pos = mTrans.position;
		float terrainHeight = Mathf.Max(0f, GameTools.SampleHeight(pos));
		if (pos.y < terrainHeight) pos.y = terrainHeight;

		// If we have a direct hit, always cling to the ship that was hit
		if (mDirectHit) effectClings = true;

		// Create the burning effect
		if (localEffect)
		{
			GameObject go = DynamicRoot.Create(effect, pos, Quaternion.identity);
			Effect eff = go.GetComponent<Effect>();

			if (eff != null)
			{
				eff.factionID = factionID;
				eff.source = source;
				eff.duration = effectDuration;
				eff.strength = baseDamage;

				// Only cling to a direct target if there is one.
				// Only target enemies in order to prevent friendly-fire.
				if (mDirectHit)
				{
					eff.targetID = mDirectHit.id;
				}
				else if (effectClings && eff.source != null)
				{
					GameShip ship = eff.source as GameShip;

					if (ship != null)
					{
						GameShip closest = ship.FindClosest(pos, 4f, GameConfig.Reaction.Hostile);
						if (closest != null) eff.targetID = closest.id;
					}
				}
			}
		}
		else if ((mTno != null && mTno.isMine) ||
			(mTno == null && source != null && source.tno.isMine))
		{
			Effect.Create(effect, pos, baseDamage, effectDuration, source, effectClings);
		}

		// Destroy the explosive projectile
		baseDamage = 0f;

		if (mTno != null)
		{
			if (mTno.isMine) mTno.DestroySelf();
		}
		else if (detach == null || detach.Length == 0)
			DynamicRoot.Destroy(gameObject);
		else Destroy(gameObject);
	}
}
