using UnityEngine;
using TNet;

/// <summary>
/// Cannons only handle aiming. All shots come from this script.
/// </summary>

[RequireComponent(typeof(GameUnit))]
public class GunnerCrew : TNBehaviour
{
	private enum ProjectileType : byte
	{
		Regular = 0,
		Corrosive,
		Explosive,
		Shredding,
	}

	const float baseRange = 16f;

	public float baseRecharge = 1f;
	public Transform cannonRoot;
	public float maxYaw = 30f;
	public bool canSpeak = true;
	public bool frontalAttack = false;
	public bool ramEnemies = false;
	public string cannonballPrefab;

	[System.NonSerialized] public bool canFire = true;
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] GameShip mShip;
	[System.NonSerialized] GameAirShip mAir;
	[System.NonSerialized] GameUnit mTarget;
	[System.NonSerialized] public List<Cannon> cannons = new List<Cannon>();
	[System.NonSerialized] float mCalculatedRange = 0f;
	[System.NonSerialized] float mLastVelocity = 0f;

	public string fireEffectPrefab = "Prefabs/Fire Effect";

	[System.NonSerialized] ParticleSystem mFireEffect;

	/// <summary>
	/// Access to the shared fire effect particle system.
	/// </summary>

	public ParticleSystem fireEffect
	{
		get
		{
			if (mFireEffect == null && !string.IsNullOrEmpty(fireEffectPrefab))
			{
				mFireEffect = UnityTools.AddChild<ParticleSystem>(gameObject, fireEffectPrefab, null);

				if (mFireEffect == null)
				{
					fireEffectPrefab = null;
				}
			}
			return mFireEffect;
		}
	}

	/// <summary>
	/// Maximum attack range of the unit.
	/// </summary>

	public float maxRange
	{
		get
		{
			if (mCalculatedRange == 0f)
			{
				RebuildListOfCannons();

				if (mCalculatedRange == 0f)
				{
					mCalculatedRange = 0.1f;
				}
			}
			return mCalculatedRange;
		}
	}

	/// <summary>
	/// Damage value of a single cannonball.
	/// </summary>

	public float baseDamage
	{
		get
		{
			return (2f * mUnit.maxDamage) / cannons.size;
		}
	}

	/// <summary>
	/// Relying on GameShip.critChance directly will mean that script reloading will work from game data.
	/// </summary>

	public float baseCrit { get { return mUnit.critChance; } }
	public float baseDeviation { get { return GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy)); } }

	/// <summary>
	/// Base velocity of the projectiles launched.
	/// </summary>

	public float baseVelocity
	{
		get
		{
			int val = mUnit.GetStat(GameTools.statRange);
			
			if(mAir!=null)
				return baseRange * (0.875f + 0.125f*mAir.hoveringHeight) * GameTools.GetRangeMultiplier(val);
			else return baseRange * GameTools.GetRangeMultiplier(val);
		}
	}

	/// <summary>
	/// Recalculate the list of cannons. Happens when the player sends in a refit request, which triggers an RFC.
	/// </summary>

	void RebuildListOfCannons ()
	{
		float bv = baseVelocity;

		// Don't rebuild if we don't have to
		if (bv == mLastVelocity) return;

		cannons.Clear();
		mCalculatedRange = 0f;

		// If the cannon root is missing, reestablish it
		if (cannonRoot == null) cannonRoot = mUnit.transform.FindChild("Cannons");
		if (cannonRoot == null) return;
		mLastVelocity = bv;

		// Work through the list of all cannons
		for (int i = 0, imax = cannonRoot.childCount; i < imax; ++i)
		{
			Transform t = cannonRoot.GetChild(i);
			Cannon c = new Cannon();

			// The cannon needs to know the unit and the transform
			c.unit = mUnit;
			c.trans = t;
			c.maxYaw = maxYaw;

			// Add this cannon to the list
			cannons.Add(c);

			// The maximum range this sort of cannon can fire. Cached for convenience.
			float range = Cannon.CalculateMaxRange(bv, 45f, -t.position.y);

			// Record the highest available range
			if (mCalculatedRange < range) mCalculatedRange = range;
		}
	}

	protected override void OnEnable () { base.OnEnable(); TNManager.onPlayerSync += OnSync; }
	void OnDisable () { TNManager.onPlayerSync -= OnSync; }

	void OnSync (Player p)
	{
		if (this != null)
		{
			GamePlayer gp = GamePlayer.Find(p.id);

			if (gp != null && gp.ship == mUnit)
			{
				RebuildListOfCannons();
			}
		}
	}

	/// <summary>
	/// Cache the components right away.
	/// </summary>

	void Awake ()
	{
		mTrans = transform;
		mUnit = GetComponent<GameUnit>();
		mShip = mUnit as GameShip;
		mAir = mUnit as GameAirShip;
	}

	/// <summary>
	/// If the fire effect prefab has been specified, instantiate it.
	/// </summary>

	void Start ()
	{
		if (!string.IsNullOrEmpty(fireEffectPrefab))
		{
			GameObject go = Resources.Load<GameObject>(fireEffectPrefab);

			if (go != null)
			{
				go = Instantiate(go) as GameObject;

				Transform tr = go.transform;
				tr.parent = transform;
				tr.localPosition = Vector3.zero;
				tr.localRotation = Quaternion.identity;
				tr.localScale = Vector3.one;
				mFireEffect = go.GetComponent<ParticleSystem>();
			}
			else
			{
				Debug.LogError("Unable to load prefab '" + fireEffectPrefab + "'", this);
				fireEffectPrefab = null;
			}
		}

		if (mFireEffect != null)
		{
			mFireEffect.maxParticles = 1000;
			mFireEffect.enableEmission = false;
			mFireEffect.gameObject.SetActive(true);
		}

		RebuildListOfCannons();

		// Gunners can be added to any object, so gunner crew is not mandatory
		if (cannons.size == 0)
		{
			Debug.LogError("No cannons available to work with!", this);
			enabled = false;
		}
		else InvokeRepeating("FireCoroutine", Random.Range(0.1f, 0.2f), 0.15f);
	}

	/// <summary>
	/// The main work function of this scr
	/// </summary>

	void FireCoroutine ()
	{
		// This only matters for player-controlled objects
		if (mUnit == null || !tno.isMine || !mUnit.isInCombat || !mUnit.isActive) return;

		// Turning off fire cooldown should reset all cannons
		if (!canFire)
		{
			for (int i = 0, imax = cannons.size; i < imax; ++i)
			{
				Cannon c = cannons[i];
				if (c.canFire) c.Reset();
			}
			return;
		}

		// Start off by not firing anything
		bool fired = false;
		float damage = 0f;
		float deviation = 0f;

		// Next cannon to fire
		for (int i = 0, imax = cannons.size; i < imax; ++i)
		{
			Cannon c = cannons[i];

			if (c.canFire)
			{
				if (!fired)
				{
					damage = baseDamage;
					deviation = baseDeviation;
					if (damage == 0f) break;
				}

				if (Fire(c, damage, deviation))
				{
					fired = true;
				}
				else c.Aim( Random.value * 0.2f );
			}
			else if (c.canAim)
			{
				// Only aim the cannon if given the opportunity. We want to avoid aiming all cannons all the time and focus on one or two.
				c.Aim( Random.value * 0.2f );
			}
		}
	}

	/// <summary>
	/// Fire the specified type of cannonball.
	/// </summary>

	bool Fire (Cannon c, float damage, float deviation)
	{
		if (damage == 0f) return false;

		// Find a hostile target in range
		Vector3 dir = c.trans.rotation * Vector3.forward;
		mTarget = mUnit.GetNearbyUnit(dir, maxYaw, maxRange, GameTarget.Snapping.HostileUnit);

		// If there is no valid target in range, don't fire
		if (mTarget == null) return false;

		// Target's aim node
		Vector3 targetPos = (mTarget.aimTarget != null) ?
			mTarget.aimTarget.position : mTarget.position + new Vector3(0f, 0.25f, 0f);

		// If this is a ship, try to compensate for its velocity by predicting its future position
		GameShip targetShip = mTarget as GameShip;

		// Firing position
		Vector3 pos = mTrans.position;

		// Horizontal direction
		Vector2 a = new Vector2(targetPos.x, targetPos.z);
		Vector2 b = new Vector2(pos.x, pos.z);
		Vector2 horDir = a - b;

		// Distance of the target
		float dist = horDir.magnitude;
		if (dist > 0.001f) horDir *= (1f / dist);

		// The velocity that will be used -- starts off as the base velocity
		float vel = baseVelocity;

		Vector3 wind;
		float ratio;
		GameWind.GetAt(mUnit.position, out wind, out ratio);

		Vector2 flatWind = new Vector2(wind.x, wind.z);
		vel *= 1f + 0.1f * Vector2.Dot(horDir, flatWind) * ratio;

		if (targetShip != null)
		{
			float time = dist / vel;
			targetPos += targetShip.movementVelocity * time;
		}
		return Fire(c, targetPos, damage, deviation, vel, baseCrit);
	}

	/// <summary>
	/// Actually trigger the fire sequence based on the specified settings.
	/// </summary>

	public bool Fire (Cannon c, Vector3 pos, float damage, float deviation, float velocity, float critChance, string basePrefab = null, bool playSound = true, bool resetCooldown = true)
	{
		if (!c.CanFireAt(pos)) return false;

		if (mShip != null)
		{
			// Add some jitter, it looks cool
			Vector3 forward = mUnit.transform.forward;
			pos += forward * Random.Range(-0.75f, 0.75f);
		}

		// Enraged units recharge faster
		float recharge = baseRecharge;

		if (mUnit.HasBuff<BuffEnrage>())
		{
			recharge *= 0.667f;
		}

		// Ask the cannon to fire, and get an ACTUAL velocity vector
		Vector3 vel = c.Fire(pos, velocity, deviation, recharge, resetCooldown);

		bool isCrit = (Random.value < critChance);

		if (isCrit)
		{
			damage *= 2f;
		}
		else if (critChance < 0f)
		{
			damage *= 1f + critChance;
		}

		if (damage > 0f)
		{
			// Firing projectiles at dummies will make it extremely easy to measure their dps
			// So instead random damage will be applied
			var units = mUnit.weaponsRangeList;

			if ((units.size == 0 || !(units[0] is TargetDummy)))
			{
				damage *= Random.Range(0.85f, 1.15f);
			}

			basePrefab = cannonballPrefab;
			PlayerItem.DamageType dt = mUnit.damageType;

			if (string.IsNullOrEmpty(basePrefab))
			{
				if (dt != PlayerItem.DamageType.Direct)
				{
					basePrefab = "Prefabs/Cannonball - " + dt;
				}
				else if (mUnit.GetStat(GameTools.statExplosive) > 0)
				{
					basePrefab = "Prefabs/Cannonball - Explosive";
				}
				else if (mUnit.GetStat(GameTools.statShredding) > 0)
				{
					basePrefab = "Prefabs/Cannonball - Shredding";
				}
				else
				{
					basePrefab = "Prefabs/Cannonball - Regular";
				}
			}
			else if (basePrefab == "Prefabs/Cannonball - Dragon Fire")
			{
				basePrefab = "Prefabs/Cannonball - Dragon Heat";
			}

			if (isCrit && string.IsNullOrEmpty(cannonballPrefab))
			{
				GamePlayer gp = mUnit.player;

				if (gp != null)
				{
					DataNode dn = gp.equipment;
					if (dn != null)
					{
						PlayerItem pi = dn.GetChild<PlayerItem>("Special");

						if (pi != null && Random.value < pi.Get<float>("ultraCrit", 0.2f))
						{
							string pre = pi.Get<string>("ultraPrefab");
							if (pre != null) basePrefab = pre;
						}
					}
				}
			}
			OnFire2(c.trans.position, vel, damage, (isCrit ? (byte)0x1 : (byte)0x0), playSound, basePrefab);
			if (TNManager.isConnected) tno.Send(40, Target.Others, c.trans.position, vel, damage, (isCrit ? (byte)0x1 : (byte)0x0), playSound, basePrefab);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Actual fire function, called on all clients. Responsible for spawning particles and sounds.
	/// </summary>

	[RFC(20)]
	void OnFire (Vector3 pos, Vector3 vel, float damage, byte type, bool playSound)
	{
		ProjectileType projType = (ProjectileType)type;
		string pref;

		switch (projType)
		{
			case ProjectileType.Corrosive: pref = "Prefabs/Cannonball - Acid"; break;
			case ProjectileType.Shredding: pref = "Prefabs/Cannonball - Shredding"; break;
			case ProjectileType.Explosive: pref = "Prefabs/Cannonball - Explosive"; break;
			default: pref = "Prefabs/Cannonball - Regular"; break;
		}

		OnFire2(pos, vel, damage, type, playSound, pref);
	}

	[RFC(40)]
	void OnFire2 (Vector3 pos, Vector3 vel, float damage, byte type, bool playSound, string prefab)
	{
		if (mFireEffect != null)
		{
			if (playSound) GameTools.PlaySound(GameAudio.instance.cannonFire, 1f, Random.Range(0.8f, 1.2f), pos);
			Transform tr = mFireEffect.transform;
			tr.position = pos;
			tr.rotation = Quaternion.LookRotation(vel);
			mFireEffect.Emit(10);
		}

		var go = Drararix.DynamicRoot.Create(prefab, pos, Quaternion.identity);
		if (go == null) return;
		go.rigidbody.velocity = vel;

		Projectile projectile = go.GetComponent<Projectile>();
		projectile.baseDamage = damage;
		projectile.source = mUnit;
		projectile.factionID = mUnit.factionID;
		if (type == 1) projectile.EnableCritParticles();

		Collider shellCollider = go.GetComponentInChildren<Collider>();

		if (shellCollider && shellCollider.enabled)
		{
			Collider[] colliders = mUnit.colliders;

			foreach (Collider col in colliders)
			{
				if (col && col.enabled)
				{
					Physics.IgnoreCollision(col, shellCollider);
				}
			}
		}
	}
}
