using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Ship script used by both player-controlled and AI-controlled ships. It should be attached to the same prefab that contains the ship itself.
/// </summary>

public class GameShip : Ship
{
	public delegate void DeathCallback (GameShip ship);

	// List of all active ships
	static public List<GameShip> list = new List<GameShip>();

	// Cached layer used for terrain collisions
	static protected int terrainLayer = -1;

	/// <summary>
	/// Optional animation played when the ship is dying.
	/// </summary>

	[System.NonSerialized] public Animation deathAnimation;
	public bool useDeathAnimation = true;
	public bool explodesOnDeath = true;
	public string spawnOnDeath;
	public string deathEffectPrefab = "Prefabs/Sinking Ship";
	public string wakeEffectPrefab = "Prefabs/Wake 13";
	public string ghostEffectPrefab = "Prefabs/Ghost 13";
	public float zoomBonus = 0f;
	public PFObstacle obstacle;
	public string[] innateSkills;
	public bool autoBrake = false;
	public DeathCallback onDeath;
	public float rammingSize = 1f;
	public float clearance = -0.5f;
	public float radius = 1.5f;
	public float explodeBelow = -0.5f;
	public AnimationCurve windEffectCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(90f, 0.5f), new Keyframe(180f, 0f));
	[Range(0.1f, 1f)] public float speedLimiter = 1f;
	[System.NonSerialized] internal float stationaryTurningMultiplier = 1f;
	[System.NonSerialized] public string prefabName;
	[System.NonSerialized] public bool canGoOnLand = false;
	[System.NonSerialized] List<System.Type> mInnate;

	// Where and from which direction the ship last hit something
	[System.NonSerialized] public Vector3 collisionPoint;
	[System.NonSerialized] public Vector3 collisionDirection;
	[System.NonSerialized] public float lastCollisionTime;

	/// <summary>
	/// Custom pennant texture, if any.
	/// </summary>

	[System.NonSerialized] public string pennantTex;

	/// <summary>
	/// Ship color properties used by customization skills.
	/// </summary>

	[System.NonSerialized] public Color hullColor0 = new Color32(97, 67, 47, 255);
	[System.NonSerialized] public Color hullColor1 = new Color32(255, 178, 107, 255);
	[System.NonSerialized] public Color sailColor0 = Color.white;
	[System.NonSerialized] public Color sailColor1 = new Color(0.5f, 0f, 0f);
	[System.NonSerialized] public Color pennantColor0 = new Color(1f, 0f, 0f);
	[System.NonSerialized] public Color pennantColor1 = new Color(0.35f, 0f, 0f);
	[System.NonSerialized] public Color pennantColor2 = Color.white;
	[System.NonSerialized] public string symbolTex = "Squares";
	[System.NonSerialized] protected bool mIsPlayingAnim = false;

	// Faction data that determines what this ship looks like
	[System.NonSerialized] protected DataNode mFactionData;

	// Ship building stats
	[System.NonSerialized] protected int mCollisions = 0;
	[System.NonSerialized] protected int mRepairWood = 0;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] float mNextStatUpdate = 0f;
	[System.NonSerialized] float mHullHP, mSailHP;
	[System.NonSerialized] float mHullVal, mSailVal, mDamageVal, mSupportVal, mSpeedVal, mMobilityVal;
	[System.NonSerialized] float mSpeedFactor, mMobilityFactor, mTurningVal;
	[System.NonSerialized] int mTier;
	[System.NonSerialized] protected float mWindCurveMin = -1f;
	[System.NonSerialized] float mReefTime;
	[System.NonSerialized] int mAdv;
	[System.NonSerialized] bool mCanTravel = true;

	// Aggro multiplier computed from the player's specialization.
	[System.NonSerialized] float mAggro = 1f;

	/// <summary>
	/// Skill types that every ship of this kind has.
	/// </summary>

	public List<System.Type> innateSkillTypes
	{
		get
		{
			if (mInnate == null)
			{
				mInnate = new List<System.Type>();

				if (innateSkills != null && innateSkills.Length != 0)
				{
					foreach (string skill in innateSkills)
					{
						System.Type type = GlobalManager.GetType(skill);
						if (type != null) mInnate.Add(type);
						else Debug.LogWarning("Unable to resolve innate skill type '" + skill + "'", this);
					}
				}
			}
			return mInnate;
		}
	}

	/// <summary>
	/// How deep the ship sits in the water.
	/// </summary>

	public virtual float effectiveClearance { get { return clearance; } }

	public Material GetMaterial (Material sharedMaterial)
	{
		if (sharedMaterial == null) return null;
		if (mMats == null) mMats = new System.Collections.Generic.Dictionary<Material, Material>();

		Material myMat;

		if (!mMats.TryGetValue(sharedMaterial, out myMat))
		{
			myMat = new Material(sharedMaterial);
			mMats[sharedMaterial] = myMat;
		}
		return myMat;
	}

	public Material[] GetMaterials (Material[] sharedMaterials)
	{
		if (sharedMaterials == null) return null;
		int size = sharedMaterials.Length;

		var mats = new Material[size];

		for (int i = 0; i < size; ++i)
			mats[i] = GetMaterial(sharedMaterials[i]);

		return mats;
	}

	/// <summary>
	/// Root game object that contains all of the renderers.
	/// </summary>

	public GameObject rendererRoot
	{
		get
		{
			if (deathAnimation == null) return gameObject;
			return deathAnimation.gameObject;
		}
	}

	/// <summary>
	/// Whether this ship should appear to be a ghost.
	/// </summary>

	[System.NonSerialized] bool mIsGhost = false;
	[System.NonSerialized] System.Collections.Generic.Dictionary<Material, Material> mMats;
	[System.NonSerialized] GameObject mGhost;
	[System.NonSerialized] ParticleSystem[] mGhostEffects;

	public bool isGhost
	{
		get
		{
			return mIsGhost;
		}
		set
		{
			if (mIsGhost != value)
			{
				SetGhost(value);
				tno.Send("SetGhost", Target.AllSaved, value);
			}
		}
	}

	[RFC]
	protected void SetGhost (bool val)
	{
		if (mIsGhost != val)
		{
			mIsGhost = val;
		}
	}

	// AI class, if this ship has one
	[System.NonSerialized] AIShip mAI;

	/// <summary>
	/// Whether the ship is traveling across maps.
	/// </summary>

	protected bool mIsTraveling = false;

	/// <summary>
	/// Position at which to move the ship across the map when the borders are reached.
	/// </summary>

	[System.NonSerialized] float mThreshold0 = 0f;
	[System.NonSerialized] float mThreshold1 = 0f;

	/// <summary>
	/// The player that controls this ship. In cases were this ship is an NPC being controlled by a player, this will return the controlling player.
	/// </summary>

	public GamePlayer controllingPlayer { get { return (mAI != null) ? mAI.control : player; } }

	/// <summary>
	/// Number of ships currently following this ship.
	/// </summary>

	public int followerCount
	{
		get
		{
			int count = 0;

			for (int i = 0; i < list.size; ++i)
			{
				GameShip fol = list[i];
				if (fol == this || fol.factionID == 0 || fol.player != null) continue;
				if (fol.mAI != null && fol.mAI.followTarget == this) ++count;
			}
			return count;
		}
	}

	/// <summary>
	/// First ship that currently follows this ship.
	/// </summary>

	public GameShip firstFollower
	{
		get
		{
			for (int i = 0; i < list.size; ++i)
			{
				GameShip fol = list[i];
				if (fol == this || fol.factionID == 0 || fol.player != null) continue;
				if (fol.mAI != null && fol.mAI.followTarget == this && GameConfig.GetReaction(factionID, fol.factionID) != GameConfig.Reaction.Hostile) return fol;
			}
			return null;
		}
	}

	/// <summary>
	/// Count the number of ships of the specified faction.
	/// </summary>

	static public int CountFaction (int fid)
	{
		int count = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip ship = list[i];
			if (ship && ship.factionID == fid && ship.isActive) ++count;
		}
		return count;
	}

	/// <summary>
	/// The ship's adversary receives ten times the XP.
	/// </summary>

	protected override float AdjustAwardedXP (GamePlayer receiver, float xp)
	{
		if (receiver != null && receiver.netPlayer.id == mAdv) xp *= 10;
		return xp;
	}

	/// <summary>
	/// Update the stats.
	/// </summary>

	void UpdateStats ()
	{
		mNextStatUpdate = Time.time + 0.25f;

		mHullVal = GetStat(GameTools.statHull, true) * scaleDefense;
		mSailVal = GetStat(GameTools.statSails, true) * scaleDefense;
		mDamageVal = GetStat(GameTools.statDamage, true) * scaleOffense;
		mSupportVal = GetStat(GameTools.statDiplomacy, true) * scaleSupport;
		mMobilityVal = GetStat(GameTools.statMobility, true) * scaleMobility;
		mSpeedVal = GetStat(GameTools.statSpeed, true) * scaleSpeed;

		// Base hit points derived from total stat values
		mHullHP = GameTools.HullToHealth(mHullVal);
		mSailHP = GameTools.HullToHealth(mSailVal);

		// Movement factors for both tiller and real ships
		mMobilityFactor = GameTools.GetMobilityFactor(mMobilityVal);
		mSpeedFactor = GameTools.GetMovementSpeed(mSpeedVal);

		mTurningVal = Mathf.Min(30f, 22f * mMobilityFactor);

		if (mSpeedFactor > 7f) mSpeedFactor = 7f + Mathf.Clamp01((mSpeedFactor - 7f) * 0.1f);

		if (this.HasBuff<BuffChainShot>())
		{
			mSpeedFactor *= 0.65f;
		}

		// Specialization bonuses
		{
			if (player != null)
			{
				if (player != null && player.Get<int>("spec") == (int)PlayerClass.Spec.Support)
				{
					float strength = 0.01f * GetTalentStrength("Sup3");
					mSupportVal *= 1f + strength;
				}
			}
			else
			{
				float strength = 0.01f * Mathf.Min(30, (6 * (GameZone.challengeLevel - 2)) / 2);
				mSupportVal *= 1f + (strength * 2f);
			}
		}

		// Boss tier and adversary
		mTier = GetStat("Boss", true);
		mAdv = GetStat("Adversary", false);

		// Aggro
		if (player != null && player.Get<int>("spec") == (int)PlayerClass.Spec.Support)
		{
			float strength = GetTalentStrength("Sup0");

			if (strength != 0f)
			{
				float sight = sightRange;
				float reduction = 0.0008f * strength * mSupportVal;
				mAggro = Mathf.Max(sight - reduction, 10f) / sight;
			}
			else mAggro = 1f;
		}
		else mAggro = 1f;
	}

	/// <summary>
	/// Minimum value found within the wind effect curve.
	/// </summary>

	protected float windCurveMin
	{
		get
		{
			if (mWindCurveMin == -1f)
			{
				mWindCurveMin = 1f;
				for (int i = 0, imax = windEffectCurve.keys.Length; i < imax; ++i)
				{
					float val = windEffectCurve.keys[i].value;
					if (val < mWindCurveMin) mWindCurveMin = val;
				}
			}
			return mWindCurveMin;
		}
	}

	/// <summary>
	/// Conditional determines what kind of icon the map should use to represent this unit.
	/// </summary>

	public override string unitType { get { return "Ship"; } }

	/// <summary>
	/// Name of the icon used when shown on the map.
	/// </summary>

	public override string mapIcon { get { return "Blip"; } }

	/// <summary>
	/// Visibility on the map.
	/// </summary>

	public override Visibility mapVisibility { get { return GameUnit.Visibility.LineOfSight; } }

	/// <summary>
	/// Whether the ship has recently run aground.
	/// </summary>

	public bool isReefed { get { return mReefTime > Time.time; } }

	/// <summary>
	/// When did the player last reefed?
	/// </summary>

	public float lastReefedTime { get { return mReefTime; } }

	/// <summary>
	/// Ship's current angle.
	/// </summary>

	public float angle { get { return Quaternion.LookRotation(flatForward).eulerAngles.y; } }

	/// <summary>
	/// Whether the ship is controlled by a player, either directly or through its AI.
	/// </summary>

	public override bool playerControlled { get { return (player != null || (mAI != null && mAI.control != null)); } }

	/// <summary>
	/// Whether the ship is the current target of the camera.
	/// </summary>

	public bool isCameraTarget { get { return ShipCameraTarget.target == this; } }

	/// <summary>
	/// When braking, the ships stop faster as they slow down.
	/// </summary>

	protected override float effectiveBrakeTorque
	{
		get
		{
			float speed = Mathf.Abs(relativeMovementSpeed);
			float bt = (brake || (dockedTown != null && !isInCombat)) ? brakeTorque : brakeTorque*0.4f;
			bt *= 0.25f + 0.75f * Mathf.Clamp01(speed * 4f);
			return bt;
		}
	}

	/// <summary>
	/// Maximum hit points determines base health and armor values.
	/// </summary>

	public override float maxHealth
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mHullHP;
		}
	}

	/// <summary>
	/// Maximum sail hit points.
	/// </summary>

	public float maxSailHealth
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSailHP;
		}
	}

	/// <summary>
	/// Maximum damage determines base DPS.
	/// </summary>

	public override float maxDamage
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mDamageVal;
		}
	}

	/// <summary>
	/// Maximum support value.
	/// </summary>

	public override float maxSupport
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSupportVal;
		}
	}

	/// <summary>
	/// How fast the ship can move.
	/// </summary>

	public override float maximumSpeed
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSpeedFactor * speedLimiter;
		}
	}

	/// <summary>
	/// How fast the ship can turn the ship's wheel.
	/// </summary>

	public override float steeringWheelAngle
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mTurningVal;
		}
	}

	/// <summary>
	/// Ship's movement is a function of an engine torque and current acceleration vs maximum speed.
	/// </summary>

	protected override float effectiveEngineTorque
	{
		get { return engineTorque * acceleration; }
	}

	/// <summary>
	/// Ship's acceleration.
	/// </summary>

	public float acceleration { get { return Mathf.Lerp(1f, mobility, 0.5f); } }

	/// <summary>
	/// How easy the ship is to control, and how fast it can accelerate and decelerate.
	/// </summary>

	public float mobility
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			float factor = mMobilityFactor;

			Vector3 pos = mTrans.position;
			float height = pos.y;

			if (height < -0.5f)
			{
				factor = Mathf.Lerp(factor, factor * 0.5f, -(height + 0.5f));
			}
			return factor;
		}
	}

	/// <summary>
	/// How fast the ship can turn the wheel while at a standstill.
	/// </summary>

	public override float stationaryTurning
	{
		get
		{
			float value = (dockedTown == null) ? mobility * stationaryTurningMultiplier : mobility;
			return Mathf.Lerp(value * Mathf.Lerp(0.75f, 0.25f, GameConfig.challengeScale), value, secondaryHealth);
		}
	}

	/// <summary>
	/// If 'true', the wheel rotation is frozen when moving in reverse.
	/// </summary>

	protected override bool freezeWheelRotationInReverse { get { return !canGoOnLand || position.y < 0.15f; } }

	/// <summary>
	/// If 'true', the ship's axis get flipped when moving in reverse. This is appropriate for ships that drive on roads.
	/// </summary>

	protected override bool flipTurningInReverse { get { return canGoOnLand && position.y > 0.15f; } }

	/// <summary>
	/// Whether the ship is considered to be a boss.
	/// </summary>

	public override bool isBoss { get { return bossTier > 0; } }

	/// <summary>
	/// Boss tier of this ship.
	/// </summary>

	public override int bossTier
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mTier;
		}
	}

	/// <summary>
	/// Player ID of the ship's adversary.
	/// </summary>

	public int adversary
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mAdv;
		}
	}

	/// <summary>
	/// Multiplies the player's aggro (sight range) value. This is used by specializations to have an effect over aggro.
	/// </summary>

	public override float aggroFactor
	{
		get
		{
			if (player == null) return base.aggroFactor;
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mAggro;
		}
	}

	/// <summary>
	/// Engine strength multiplier -- dependent on the ship's health.
	/// </summary>

	public override float effectiveEnginePower { get { return base.effectiveEnginePower * (0.25f + secondaryHealth * 0.75f); } }

	/// <summary>
	/// Steering strength gets reduced when half or more of the ship is destroyed.
	/// </summary>
	public override float effectiveSteerPower { get { return base.effectiveSteerPower * (0.5f + health * 0.5f); } }

	/// <summary>
	/// Maximum forward movement speed taking into account drag, max angular velocity, and current wind.
	/// </summary>

	public virtual float maximumEffectiveSpeed
	{
		get
		{
			// Wind direction and strength at the ship's position
			Vector3 windDir;
			float windStrength;
			Vector3 pos = (mTrans ?? transform).position;

			GameWind.GetAt(pos, out windDir, out windStrength, false);

			bool reverse = (relativeMovementSpeed < -0.1f);
			Vector3 shipDir = reverse ? -flatForward : flatForward;

			float wcMin = windCurveMin;
			if (wcMin < 0f) wcMin = 0f;
			else if (wcMin > 1f) wcMin = 1f;

			float angle = Vector3.Angle(shipDir, windDir);
			float val0 = windEffectCurve.Evaluate(angle);

			// The line below normalizes the effect of the wind to the 0-1 range
			float val1 = (wcMin < 1f) ? (val0 - wcMin) / (1f - wcMin) : 1f;

			// Final movement factor that takes all factors into effect: the speed of the ship and how close the ship is to the wind
			float movementFactor = GetMovementSpeed(windStrength * val1);

			// Limit the ship's movement speed
			if (mNextStatUpdate < Time.time) UpdateStats();

			if (reverse && !canGoOnLand) movementFactor *= 0.35f;

			if (canGoOnLand && pos.y < 0f)
			{
				movementFactor *= Mathf.Max(0.65f, 1f + pos.y);
			}
			return maximumSpeed * movementFactor;
		}
	}

	/// <summary>
	/// Keep in mind that 0 and 1 wind strength here are not equal to the global min/max wind strengths. That's why they are calculated and delegated into the function here.
	/// </summary>

	protected virtual float GetMovementSpeed (float windStrength)
	{
		float factor = Mathf.Lerp(GameConfig.minSpeed, GameConfig.maxSpeed, windStrength);

		// AI-controlled ships always keep a minimum speed
		if (controllingPlayer == null && factor < 0.1f) factor = 0.1f;
		return factor;
	}

	/// <summary>
	/// A preferred calculation that takes drag into account, so the returned value varies between min and max value supported by the ship.
	/// </summary>
	protected override float relativeSpeed
	{
		get
		{
			float speed = currentSpeed;
			float max = maximumSpeed * GetMovementSpeed(1f);

			if (max == 0f) return 0f;

			float val = Mathf.Clamp01((Mathf.Abs(speed) + 0.05f) * 0.9f / max);
			val = val * val * val;
			return (speed < 0f) ? -val : val;
		}
	}

	/// <summary>
	/// Relative torque value determines how good the ship can turn and how predictable its turning is.
	/// </summary>

	protected override float relativeTorque
	{
		get
		{
			float maxSpeed = maximumEffectiveSpeed;
			float val = maxSpeed != 0f ? currentSpeed / maxSpeed : 0f;
			return val * val * val;
		}
	}

	/// <summary>
	/// The ship is only considered to be active while it still has health.
	/// </summary>

	public override bool isActive { get { return health > 0f && base.isActive; } }

	/// <summary>
	/// AI class, if this ship has one.
	/// </summary>

	public AIShip ai { get { return mAI; } }

	public override bool isMine { get { return (mAI == null) ? tno.isMine : mAI.isMine; } }

	public override int ownerID { get { return (mAI == null) ? tno.ownerID : mAI.ownerID; } }

	/// <summary>
	/// How much XP is this ship worth when killed.
	/// </summary>

	public override float xp
	{
		get
		{
			float val = ((mHullVal + mSailVal + mDamageVal + mSupportVal) * 0.5f - 100f);
			val *= 0.15f; // Ships are overpowered otherwise

			if (val < 15f) val = 15f;

			if (factionID == 0) val = Mathf.RoundToInt(val * GameConfig.experienceMultiplier);

			if (player == null && ai != null && ai.control != null)
				val *= 1.5f;

			return val;
		}
	}

	/// <summary>
	/// Find a ship by the specified name.
	/// </summary>

	static public GameShip Find (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < list.size; ++i)
			if (list[i].name == name) return list[i];
		return null;
	}

	/// <summary>
	/// Find a ship by the specified player.
	/// </summary>

	static public GameShip Find (GamePlayer p)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GameShip s = list[i];

			if (s.player == p) return s;
			if (s.ai != null && s.ai.control == p) return s;
		}
		return null;
	}

	protected override void Awake ()
	{
		base.Awake();
		mWindCurveMin = -1f;

		tno.onDestroy += RemoveCloth;

		if (!isActive && TNManager.isHosting)
		{
			DestroySelf();
			return;
		}

		DataNode factions = GameConfig.factions;

		if (factions == null || factions.children.size < 1)
		{
			Debug.LogError("No faction data available");
			DestroySelf();
			return;
		}
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	protected override void OnDisable ()
	{
		list.Remove(this);
		base.OnDisable();
	}

	protected override void OnStart ()
	{
		if (tno.isMine && health == 0f)
		{
			tno.DestroySelf();
			return;
		}

		if (GamePrefabs.instance != null)
		{
			Collider[] cols = GetComponentsInChildren<Collider>();
			int layer = LayerMask.NameToLayer("Hull");

			foreach (Collider col in cols)
			{
				if (!col.isTrigger && col.gameObject.layer == layer)
				{
					// Hull colliders use the shared hull physics material
					col.sharedMaterial = GamePrefabs.instance.hullMat;
				}
			}
		}

		// Obstacle for pathfinding
		if (obstacle == null) obstacle = GetComponentInChildren<PFObstacle>();

		// Explosion prefab for destruction
		if (explosionPrefab == null && explodesOnDeath)
			explosionPrefab = Resources.Load<GameObject>("Prefabs/Explosion - Medium Ship");

		if (useDeathAnimation)
		{
			// Try to find the animation component if not already referenced
			if (deathAnimation == null) deathAnimation = gameObject.GetComponentInChildren<Animation>();

			// If there is still no animation element, create it on the "FBX" or "Renderers" object, if found
			if (deathAnimation == null)
			{
				Transform t = mTrans.FindChild("FBX");

				if (t == null)
					t = mTrans.FindChild("Renderers");

				if (t != null)
					deathAnimation = t.gameObject.AddComponent<Animation>();
			}

			// If we have the death animation, assign the death clip to it
			if (deathAnimation != null)
			{
				AnimationClip clip = Resources.Load<AnimationClip>("Animations/Ship Death");
				deathAnimation.playAutomatically = false;
				deathAnimation.clip = clip;
				deathAnimation.AddClip(clip, "Ship Death");
			}
		}

		// Create the wake emitter if there is no wake emitter available
		if (dustEmitters == null || dustEmitters.Length == 0)
		{
			if (!string.IsNullOrEmpty(wakeEffectPrefab))
			{
				dustEmitters = UnityTools.AddChildren<ParticleSystem>(gameObject, wakeEffectPrefab, delegate(GameObject go)
				{
					dustEmitters = go.GetComponentsInChildren<ParticleSystem>();
					UpdateEmitters(false, 0f);
				});
				if (dustEmitters == null || dustEmitters.Length == 0) wakeEffectPrefab = null;
			}
		}

		base.OnStart();

		// Initialize the ship if it isn't done already
		if (!mInitDone) Init();

		if (bossTier > 1 && tno.isMine && GameConfig.isHalloween) isGhost = true;

		// Setup for the local player's own ship
		if (MyPlayer.ownedShip == this)
		{
			if (MyPlayer.isObserver)
			{
				DestroySelf();
				return;
			}

			killCount = MyPlayer.carryOverKillPoints; // Kill points from before

			int faction = factionID;

			// Pirate players get moved to an underdog faction in safe or special regions
			if (faction == 0)
			{
				if (GameZone.challengeLevel < 1 || GameZone.isSafe || GameZone.regionType != GameZone.RegionType.Normal)
				{
					faction = GamePlayer.GetUnderdogFaction(null);
					if (faction == 0) faction = 1;
					ChangeFaction(faction);
				}
			}

			if (!GameZone.CanCaptureToOwn(faction))
			{
				UIStatusBar.Show(Localization.Format("Can't capture", Localization.Get("Fac" + faction)), 10f);
			}

			if (TeamManager.instance != null && !TeamManager.instance.isPaused)
			{
				// Highly ranked players get at least 2 followers
				if (MyPlayer.GetReputationRank(factionID) > 5) MyPlayer.carryOverFollowers = 2;

				// Number of followers defined by the faction
				DataNode cfac = GameConfig.GetFaction(factionID) ?? GameConfig.GetFaction(1);
				int max = cfac.GetChild<int>("followers");
				if (max > MyPlayer.carryOverFollowers) MyPlayer.carryOverFollowers = max;

				// Followers are only spawned if the ship is not white-flagged, not on land and not in contested waters
				if (MyPlayer.carryOverFollowers > 0 && GetComponent<BuffWhiteFlag>() == null &&
					!canGoOnLand && !GameZone.isContested &&
					(max != 0 || MyPlayer.hasNearbyRegionUnderControl))
				{
					// Ask the host to spawn his ships
					tno.Send("OnSpawnHelp", Target.Host, faction, (byte)MyPlayer.carryOverFollowers);
				}
			}

			// Reset the carry overs
			MyPlayer.carryOverFollowers = 0;
			MyPlayer.carryOverKillPoints = 0;

			UIProTip.Show(ProTip.Basics);

			// The player starts with a quest to take over nearby regions
			if (GameWorld.region != null && GameWorld.region.dominantPlayerFaction < 1)
				UIProTip.Show(ProTip.Owner);

			// Region-specific quests
			GameZone.RegionType rt = GameZone.regionType;

			if (rt == GameZone.RegionType.Normal)
			{
				if (MyPlayer.Get<int>("tutorial1") == 1)
				{
					NGUITools.AddMissingComponent<QuestTutorial1>(gameObject);
					if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
				}
			}
			else if (rt == GameZone.RegionType.Combat || rt == GameZone.RegionType.Heroic)
			{
				NGUITools.AddMissingComponent<QuestCombatInstance>(gameObject);
				if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
			}
			else if (rt == GameZone.RegionType.Raid)
			{
				NGUITools.AddMissingComponent<QuestRaidInstance>(gameObject);
				if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
			}

			// Pirate raid quest
			if (TeamManager.pirateRaidInProgress)
			{
				NGUITools.AddMissingComponent<QuestRaid>(gameObject);
				if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
			}

			// Starter equipment, given only once
			if (!MyPlayer.Get<bool>("dec15"))
			{
				MyPlayer.Set("dec15", true);

				// No gold so there are no confusing cost-related issues
				EquipStarterItem(GameConfig.GenerateRandomHull(0, 10, null, GameConfig.Bias.None, PlayerItem.DamageType.Direct));
				EquipStarterItem(GameConfig.GenerateRandomSails(0, 10, null, GameConfig.Bias.None, PlayerItem.DamageType.Direct));
				EquipStarterItem(GameConfig.GenerateRandomCannons(0, 10, null, GameConfig.Bias.None, PlayerItem.DamageType.Direct));
				EquipStarterItem(GameConfig.GenerateRandomAmmo(0, 10, null, GameConfig.Bias.None, PlayerItem.DamageType.Direct));
				EquipStarterItem(GameConfig.GenerateRandomCaptain(0, 10, null, GameConfig.Bias.None, PlayerItem.DamageType.Direct));
				EquipStarterItem(GameConfig.GenerateRandomCrew(0, 10, null, GameConfig.Bias.None, PlayerItem.DamageType.Direct));

				// Tool based on the faction's affinity
				DataNode fac = GameConfig.GetFaction(factionID);
				string aff = fac.GetChild<string>("affinity");

				if (aff == "Exploration")
				{
					EquipStarterItem(new PlayerItem{ icon = "Item - Diving Suit", name = Localization.Get("Diving Suit"), info = Localization.Get("Diving Suit Info"),
						quality = 10, type = "Tool", attachables = new string[] { "SkillDivingSuit" } });
				}
				else if (aff == "Questing")
				{
					EquipStarterItem(new PlayerItem{ icon = "Item - Hook", name = Localization.Get("Grappling Hook"), info = Localization.Get("Grappling Hook Info"),
						quality = 10, type = "Tool", attachables = new string[] { "PickupItems" } });
				}

				if (!GameConfig.alwaysAtWar)
				{
					EquipStarterItem(new PlayerItem{ name = Localization.Get("White Flag"), info = Localization.Get("White Flag Info"), type = "Flag", icon = "Item - White Flag",
						attachables = new string[] { "BuffWhiteFlag" }, quality = 10 });
				}

				MyPlayer.Sync();
				MyPlayer.Save(false);
			}
		}

		StartCoroutine(NemesisCheck());
	}

	protected System.Collections.IEnumerator NemesisCheck ()
	{
		yield return new WaitForSeconds(5f);

		// Remove nemesis ships that are duplicates or whose adversary is no longer present. The delay gives the ship time to spawn.
		if (mAdv != 0 && isMine)
		{
			if (GameUnit.Find(name) != this)
			{
				AdjustHP(-1f);
			}
			else
			{
				GamePlayer pl = GamePlayer.Find(mAdv);
				if (pl == null) AdjustHP(-1f);
			}
		}
	}

	static void EquipStarterItem (PlayerItem item)
	{
		item.gold = 0;
		MyPlayer.EquipItem(item, null);
	}

	/// <summary>
	/// Host will spawn ships around the local player.
	/// </summary>

	[RFC]
	protected void OnSpawnHelp (int factionID, byte count)
	{
		if (player == null) return;

		// Don't spawn followers if the player's team has disbanded.
		if (TeamManager.instance == null || TeamManager.instance.isPaused) return;

		// We only want to spawn additional ships if there aren't enough around us already.
		int have = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip ally = list[i];
			if (!ally) continue;

			if (GameConfig.GetReaction(factionID, ally.factionID) != GameConfig.Reaction.Hostile)
			{
				++have;
			}
		}

		if (have < 4)
		{
			++have;

			Vector3 pos = mTrans.position;
			Vector3 offs = mTrans.right * 3.5f;
			float ang = angle;

			TeamManager.CreateRandomShip(pos + offs, ang, factionID, 0);
			if (have < 4 && count > 1) TeamManager.CreateRandomShip(pos - offs, ang, factionID, 0);
		}
	}

	/// <summary>
	/// Initialize the specified ship.
	/// </summary>

	public void Init ()
	{
		mInitDone = true;

		UpdateFactionColors();

		if (player != null)
		{
			player.AttachScripts();
			UpdateCustomColors();
		}
		else
		{
			bool isRaid = GameZone.regionType == GameZone.RegionType.Raid;

			sailColor0 = mFactionData.GetChild<Color>("sail0", Color.white);
			sailColor1 = mFactionData.GetChild<Color>("sail1", Color.black);
			hullColor0 = mFactionData.GetChild<Color>("hull0", GameConfig.defaultHull0);
			hullColor1 = mFactionData.GetChild<Color>("hull1", GameConfig.defaultHull1);
			symbolTex = isRaid && factionID == 0 ? "Dragon" : mFactionData.GetChild<string>("symbol", "Pirate");

			if (factionID == 0)
			{
				RandomGenerator rg = new RandomGenerator();
				rg.SetSeed((uint)base.name.GetHashCode());
				Color c = new Color(rg.value * 0.2f + 0.2f, rg.value * 0.2f + 0.2f, rg.value * 0.2f + 0.2f);

				if (rg.value < 0.5f)
				{
					hullColor0 = c;
					if (rg.value < 0.5f) hullColor1 *= rg.Range(0.75f, 1f);
				}
				else
				{
					hullColor0 = hullColor1;
					hullColor1 = c;
					if (rg.value < 0.5f) hullColor0 *= rg.Range(1.2f, 1f);
				}

				// Darker sails for pirates
				sailColor0 = c * 0.5f;

				if (!isRaid)
				{
					if (mAdv != 0 || bossTier > 1)
					{
						string[] presets = GameConfig.data.GetChild<string[]>("symbols");
						symbolTex = presets[rg.Range(presets.Length)];
					}
				}
			}
		}

		UpdateStatsAndTalents();

		if (MyPlayer.ownedShip == this)
		{
			Effect.CreatePlayerEffects();

			if (MyPlayer.onSync != null) MyPlayer.onSync();
			if (MyPlayer.onStatsChanged != null) MyPlayer.onStatsChanged();
			if (MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
		}
	}

	/// <summary>
	/// Update the faction colors.
	/// </summary>

	public void UpdateFactionColors ()
	{
		DataNode factions = GameConfig.factions;
		int fid = QuestSmuggle.IsActiveOn(this) ? 0 : factionID;
		mFactionData = (fid > -1 && fid < factions.children.size) ? factions.children[fid] : null;

		if (mFactionData == null || (!GameConfig.alwaysAtWar && this.HasBuff<BuffWhiteFlag>()))
		{
			pennantColor0 = Color.gray;
			pennantColor1 = Color.white;
			pennantColor2 = Color.white;
		}
		else
		{
			pennantColor0 = mFactionData.GetChild<Color>("pennant0", Color.white);
			pennantColor1 = mFactionData.GetChild<Color>("pennant1", Color.white);
			pennantColor2 = mFactionData.GetChild<Color>("pennant2", Color.white);
		}
	}

	/// <summary>
	/// Update the player's ship colors based on the current customization settings.
	/// </summary>

	public void UpdateCustomColors ()
	{
		if (player == null) return;

		hullColor0 = GameConfig.defaultHull0;
		hullColor1 = GameConfig.defaultHull1;

		DataNode factions = GameConfig.factions;
		mFactionData = (factionID > -1 && factionID < factions.children.size) ? factions.children[factionID] : null;

		if (mFactionData != null)
		{
			hullColor0 = mFactionData.GetChild<Color>("hull0", hullColor0);
			hullColor1 = mFactionData.GetChild<Color>("hull1", hullColor1);
			sailColor0 = mFactionData.GetChild<Color>("sail0", Color.white);
			sailColor1 = mFactionData.GetChild<Color>("sail1", Color.black);
			symbolTex = mFactionData.GetChild<string>("symbol", "Pirate");
		}

		// Custom colors
		DataNode cust = player.data.GetChild("Custom", false);

		if (cust != null)
		{
			hullColor0 = cust.GetChild<Color>("hull0", hullColor0);
			hullColor1 = cust.GetChild<Color>("hull1", hullColor1);
			sailColor0 = cust.GetChild<Color>("sail0", sailColor0);
			sailColor1 = cust.GetChild<Color>("sail1", sailColor1);
			pennantTex = cust.GetChild<string>("pennant", pennantTex);
			symbolTex = cust.GetChild<string>("symbol", symbolTex);
		}

		// Custom equipment takes the top priority
		DataNode equip = player.equipment;

		if (equip != null)
		{
			PlayerItem item = equip.GetChild<PlayerItem>("Paint0");
			if (item != null) hullColor0 = GetHullColor0(item.info);

			item = equip.GetChild<PlayerItem>("Paint1");
			if (item != null) hullColor1 = GetHullColor1(item.info);

			item = equip.GetChild<PlayerItem>("Dye0");
			if (item != null) sailColor0 = GetSailColor0(item.info);

			item = equip.GetChild<PlayerItem>("Dye1");
			if (item != null) sailColor1 = GetSailColor1(item.info);

			item = equip.GetChild<PlayerItem>("Symbol");
			if (item != null) symbolTex = item.info;

			item = equip.GetChild<PlayerItem>("Flag");
			if (item != null) if (item.attachables == null || item.attachables.Length == 0) pennantTex = item.info;
		}
	}

	static Color GetHullColor0 (string text)
	{
		Color c = NGUIText.ParseColor(text, 0);
		c.r = Mathf.Clamp01(0.1f + c.r * 0.9f);
		c.g = Mathf.Clamp01(0.1f + c.g * 0.9f);
		c.b = Mathf.Clamp01(0.1f + c.b * 0.9f);
		c.a = Mathf.Clamp01(c.a);
		return c;
	}

	static Color GetHullColor1 (string text)
	{
		Color c = NGUIText.ParseColor(text, 0);
		c.r = Mathf.Clamp01(0.3f + c.r * 0.7f);
		c.g = Mathf.Clamp01(0.3f + c.g * 0.7f);
		c.b = Mathf.Clamp01(0.3f + c.b * 0.7f);
		c.a = Mathf.Clamp01(c.a);
		return c;
	}

	static Color GetSailColor0 (string text)
	{
		Color c = NGUIText.ParseColor(text, 0);
		c.r = Mathf.Clamp01(c.r);
		c.g = Mathf.Clamp01(c.g);
		c.b = Mathf.Clamp01(c.b);
		c.a = Mathf.Clamp01(c.a);
		return c;
	}

	static Color GetSailColor1 (string text)
	{
		Color c = NGUIText.ParseColor(text, 0);
		c.r = Mathf.Clamp01(c.r);
		c.g = Mathf.Clamp01(c.g);
		c.b = Mathf.Clamp01(c.b);
		c.a = Mathf.Clamp01(c.a);
		return c;
	}

	protected override void OnFactionChanged () { UpdateFactionColors(); }

	/// <summary>
	/// Whether the ship can repair its hull.
	/// Ships can't repair the hull while in combat or with enemies nearby.
	/// High-tier bosses need to be near a friendly town to repair.
	/// </summary>

	public bool canRepairHull
	{
		get
		{
			if (enemiesNearby || isInCombat) return false;

			if (health < 1f)
			{
				// Bosses are allowed to repair hull when near friendly towns
				if (bossTier > 1)
				{
					if (dockedTown == null || GameConfig.GetReaction(dockedTown, this) == GameConfig.Reaction.Hostile)
					{
						List<GameUnit> local = sightRangeList;

						for (int i = 0; i < local.size; ++i)
						{
							GameUnit unit = local[i];

							if (unit is GameTown)
							{
								GameTown town = unit as GameTown;

								if (GameConfig.GetReaction(town, this) == GameConfig.Reaction.Hostile) continue;

								if (GameTools.GetFlatSqrDistance(position, town.dockPos) < 6f)
								{
									return true;
								}
							}
						}
						return false;
					}
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Can this unit be repaired by the specified unit?
	/// </summary>

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		if (!this || !unit) return false;
		if (enemiesNearby || isInCombat) return false;

		if (unit == this)
		{
			// If the sails are damaged, allow them to be repaired
			if (secondaryHealth < 1f) return true;

			// If the hull is damaged, check to ensure that it can be repaired
			if (health < 1f)
			{
				// If the ship can't repair its hull, always return false
				if (!canRepairHull) return false;

				// If this isn't a player, there is no need to check for wood -- just return 'true'.
				if (player == null) return true;

				// If the faction is not hostile to the owner of this ship, repairs should be free
				if (dockedTown != null && GameConfig.GetReaction(dockedTown, this) != GameConfig.Reaction.Hostile) return true;

				// Players should cost wood to repair hull
				if (MyPlayer.ownedShip == this)
				{
					// Ensure that there is enough wood for repair
					int resourceCost = 1;
					PlayerItem hull = MyPlayer.equipment.GetChild<PlayerItem>("Hull");
					if (hull != null) resourceCost = Mathf.Min(60, 1 + (hull.gold / 2000));
					if (mRepairWood > 0 || MyPlayer.GetResource("wood") >= resourceCost)
						return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Perform one repair tick.
	/// </summary>

	public override void RepairTick (GameUnit source)
	{
		if (canRepairHull)
		{
			float max = maxHealth;

			// Regular repairs
			float normal = Mathf.Lerp(16f, (0.08f * max), 0.5f) / max;

			// Free repair when unit is friendly
			if (dockedTown != null && GameConfig.GetReaction(this, dockedTown) != GameConfig.Reaction.Hostile)
			{
				AdjustHP(normal, 0.08f);
				return;
			}

			// Repairs slow down the deeper the water is
			if (health < 1f)
			{
				float alt = GameTools.SampleHeight(position);
				normal = Mathf.Lerp(normal, normal * 0.5f, -(alt + 1.5f) / 3f);

				// The player's own repairs cost wood
				if (source != this || player == null)
				{
					AdjustHP(normal, 0.08f);
					return;
				}
				else if (MyPlayer.ownedShip == this)
				{
					SkillRepair rep = GetComponent<SkillRepair>();
					int resourceCost = (rep != null) ? rep.requiredResources[0].value : 0;

					if (mRepairWood > 0 || resourceCost == 0 || MyPlayer.ModifyResource("wood", -resourceCost) >= 0)
					{
						AdjustHP(normal, 0.08f, source);
						if (this.HasBuff<BuffFog>()) Steam.UnlockAchievement("Fog Repair");
						if (mRepairWood > 0) --mRepairWood;
						else mRepairWood = 1;
						return;
					}
					else source.hudText.Add(Localization.Format("Need resource", GameTools.GetResourceSymbol("wood")), Color.yellow);
				}
			}
		}
		AdjustHP(0f, 0.08f, source);
	}

	/// <summary>
	/// Stop the ship's throttle and briefly hold the brake.
	/// </summary>

	public override void ForceBrake () { mMove.y = 0f; mBrakeRelease = Time.time + 1f; }

	/// <summary>
	/// Function that updates the local steering axes.
	/// </summary>

	protected override void UpdateMoveAxes ()
	{
		if (!MouseControl.isActive && !UILoadingScreen.isVisible && MyPlayer.ship == this)
		{
			Vector3 move = InputManager.moveAxis;

			mMove.x = move.x;
			brake = (InputManager.brake || ((Mathf.Abs(move.y) < 0.1f && mMove.y < 0.5f) && (autoBrake || this.HasBuff<AutoAnchor>())));

			if (brake) UIProTip.Hide(ProTip.Movement);
			bool forceReverse = brake;

			if (forceReverse) move.y = 0f;
			bool hasChange = (Mathf.Abs(move.y) > 0.1f);

			if (!hasChange && dockedTown != null && !isInCombat)
			{
				forceReverse = true;
			}

			if (hasChange)
			{
				mMove.y = Mathf.Clamp(mMove.y + Time.unscaledDeltaTime * move.y, -1f, 1f);
			}
			else if (mMove.y < 0f)
			{
				forceReverse = true;
			}

			if (UIWindow.current == null && InputManager.leftThumb.magnitude > 0.1f)
			{
				Vector3 pos = position;
				pos.x += InputManager.leftThumb.x * 10f;
				pos.z += InputManager.leftThumb.y * 10f;
				SteerTowards(pos);
			}

			if (forceReverse)
			{
				if (mMove.y < 0f)
				{
					mMove.y = Mathf.Min(mMove.y + Time.unscaledDeltaTime, 0f);
				}
				else
				{
					mMove.y = Mathf.Max(mMove.y - Time.unscaledDeltaTime, 0f);
				}
			}
		}
	}

	public bool isShiftHeld { get; set; }

	/// <summary>
	/// Sync the state of the shift key for the player's own ship.
	/// </summary>

	protected override void Update ()
	{
		base.Update();

		if (!UILoadingScreen.isVisible && tno.isMine && MyPlayer.ship == this)
		{
			bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

			if (isShiftHeld != shift)
			{
				isShiftHeld = shift;
				tno.Send("SetShift", Target.AllSaved, shift);
			}
		}
	}

	[RFC] protected void SetShift (bool val) { isShiftHeld = val; }

	/// <summary>
	/// Function that updates the wheel emitter within the ship -- invisible with the car, but visible with the tiller.
	/// </summary>

	protected override void UpdateWheelEmitters ()
	{
		float speed = 1f - Mathf.Clamp01(Mathf.Abs(relativeMovementSpeed * 2f));
		speed *= speed;
		speed = 1f - speed;

		Vector3 pos = mTrans.position;
		bool active = isActive;

		mAlpha = Mathf.Lerp(mAlpha, (active && pos.y > -0.5f && pos.y < 0.2f) ? speed : 0f, Time.deltaTime * 3f);
		UpdateEmitters(isActive, mAlpha);

		if (mWheels != null)
		{
			active = isActive && pos.y > 0f;
			float wheelAlpha = active ? speed : 0f;

			for (int i = 0; i < mWheels.Length; ++i)
				mWheels[i].UpdateEmitter(wheelAlpha, active);
		}
	}

	/// <summary>
	/// Update the emitters.
	/// </summary>

	protected override void UpdateEmitters (bool enable, float alpha)
	{
		if (dustEmitters != null && dustEmitters.Length > 0)
		{
			if (mEmitterColors == null)
			{
				mEmitterColors = new Color[dustEmitters.Length];

				for (int i = 0; i < dustEmitters.Length; ++i)
				{
					ParticleSystem ps = dustEmitters[i];
					mEmitterColors[i] = ps.startColor;
					ps.enableEmission = false;
				}
			}

			for (int i = 0; i < dustEmitters.Length; ++i)
			{
				ParticleSystem ps = dustEmitters[i];

				if (enable && (i < 2 || GraphicsQuality.level > 0.15f))
				{
					Color c = mEmitterColors[i];
					c.a *= alpha;
					ps.startColor = c;
					if (isActive && !ps.isPlaying) ps.Play();
					ps.enableEmission = isActive;
				}
				else
				{
					ps.enableEmission = false;
				}
			}
		}
	}

	/// <summary>
	/// Update the engine sound.
	/// </summary>

	protected override void UpdateEngineSound ()
	{
		if (engineSound != null)
		{
			float delta = Time.deltaTime * 3f;
			engineSound.volume = Mathf.Lerp(engineSound.volume, isActive ? Mathf.Abs(relativeMovementSpeed) * NGUITools.soundVolume * mMaxVolume: 0f, delta);

			if (!engineSound.isPlaying && engineSound.volume > 0.01f)
			{
				engineSound.enabled = true;
				engineSound.loop = true;
				engineSound.Play();
			}
		}
	}

	/// <summary>
	/// Explode sunken or capsized ships, check for map borders and update the drag and buoyancy.
	/// </summary>

	protected override void OnFixedUpdate ()
	{
		base.OnFixedUpdate();

		Vector3 pos = mTrans.position;

		if (!mIsTraveling && isActive && isMine)
		{
			if (pos.y < explodeBelow || (pos.y < 0.2f && Vector3.Dot(Vector3.up, mTrans.rotation * Vector3.up) < 0f))
			{
				if (deathAnimation != null)
				{
					// Level the ship on the water so that the death animation plays correctly
					pos.y = 0f;
					mTrans.position = pos;

					Vector3 dir = mTrans.rotation * Vector3.forward;
					dir.y = 0f;
					dir.Normalize();
					mTrans.rotation = Quaternion.LookRotation(dir);
				}
				Explode();
			}
			else TravelCheck();
		}

		float speed = relativeMovementSpeed;
		float drag = Mathf.Clamp(speed, -1f, 1f);
		drag = velocityDragCurve.Evaluate(1f - (drag * 0.5f + 0.5f));
		if (!isActive) drag += destroyedVelDrag;

		mRb.drag = Mathf.Max(0.05f, drag);
		mRb.angularDrag = isActive ? 0.05f : Mathf.Max(0.05f, destroyedAngDrag);

		// Buoyancy for ships that are allowed to go deep
		if (explodeBelow < -1f && pos.y < 0f)
		{
			float lift = Mathf.Clamp01(-pos.y * 2f);

			if (lift > 0.001f)
			{
				lift *= mRb.mass * -Physics.gravity.y * 0.8f;
				mRb.AddForce(Vector3.up * lift);
			}
		}
	}

	/// <summary>
	/// Move the ship to the neighboring region when it crosses the map's border.
	/// </summary>

	protected void TravelCheck ()
	{
		if (!mCanTravel) return;
		if (bossTier > 2) return;

		Vector3 pos = mTrans.position;

		if (mThreshold0 == 0f)
		{
			mThreshold0 = ZoneCreator.terrainSize * 0.5f + 0.5f;
			mThreshold1 = ZoneCreator.terrainSize * 0.5f + 7f;
		}

		if (pos.x < -mThreshold0 || pos.x > mThreshold0 || pos.z < -mThreshold0 || pos.z > mThreshold0)
		{
			ZoneData region = GameWorld.region;
			if (region == null) return;

			if (MyPlayer.ship == this) UIStatusBar.ShowLocalized("Leaving area", 0.25f);

			float edge = ZoneCreator.terrainSize * 0.5f - 1f;

			if (pos.x > mThreshold1)
			{
				pos.x = -edge;
				TravelToZone(region.x + 1, region.y, pos, 0);
			}
			else if (pos.z > mThreshold1)
			{
				pos.z = -edge;
				TravelToZone(region.x, region.y + 1, pos, 3);
			}
			else if (pos.x < -mThreshold1)
			{
				pos.x = edge;
				TravelToZone(region.x - 1, region.y, pos, 2);
			}
			else if (pos.z < -mThreshold1)
			{
				pos.z = edge;
				TravelToZone(region.x, region.y - 1, pos, 1);
			}
		}
	}

	/// <summary>
	/// Travel to the specified neighboring zone. NPCs, and players fighting near other players, sink at the border instead.
	/// </summary>

	void TravelToZone (int x, int y, Vector3 pos, int direction)
	{
		if (player == null || (isInCombat && isOtherPlayerClose))
		{
			AdjustHP(-1f);
			return;
		}

		ZoneData zone = GameWorld.GetZone(x, y);
		if (zone == null || (zone.isBlocked && zone.townCount == 0)) return;

		mIsTraveling = true;
		mCanTravel = false;
		MyPlayer.TravelTo(zone.id, pos, angle, direction);
	}

	/// <summary>
	/// Send the ship's position, rotation and velocity to other players.
	/// </summary>

	protected override void SyncNow ()
	{
		if (isActive)
		{
			Vector3 pos = mTrans.position;
			Vector3 vel = mRb.velocity;

			if (canGoOnLand)
			{
				tno.Send((byte)18, Target.OthersSaved, pos.x, pos.z, mTrans.rotation, vel, brake);
			}
			else
			{
				float ang = mTrans.rotation.eulerAngles.y;
				tno.Send((byte)16, Target.OthersSaved, pos.x, pos.z, ang, vel, brake);
			}
		}
	}

	[RFC(16)]
	protected void OnSyncShip (float x, float z, float angle, Vector3 vel, bool br)
	{
		Vector3 pos = new Vector3(x, mTrans.position.y, z);
		Vector3 euler = mTrans.rotation.eulerAngles;
		euler.y = angle;
		brake = br;
		MoveLocal(pos, Quaternion.Euler(euler), vel);
		UpdateFactionColors();
	}

	[RFC(18)]
	protected void OnSyncShip (float x, float z, Quaternion rot, Vector3 vel, bool br)
	{
		Vector3 pos = new Vector3(x, mTrans.position.y, z);
		brake = br;
		MoveLocal(pos, rot, vel);
		UpdateFactionColors();
	}

	/// <summary>
	/// Hostile projectiles pass through the sails first, damaging them and losing some of their strength.
	/// </summary>

	protected void OnTriggerEnter (Collider col)
	{
		Projectile proj = col.GetComponent<Projectile>();

		if (proj != null && proj.hitCount == 0 && proj.baseDamage != 0f)
		{
			if (proj.source != null && !CanApplyDamageFrom(proj.source, false)) return;

			GameConfig.Reaction reaction = (proj.source != null) ?
				GameConfig.GetReaction(proj.source, this) :
				GameConfig.GetReaction(proj.factionID, factionID);

			if (reaction == GameConfig.Reaction.Hostile)
			{
				float max = maxSailHealth;
				if (max > 0f) AdjustHP(0f, -proj.baseDamage / max);

				proj.baseDamage *= 1f - secondaryHealth;

				float drag = secondaryHealth * 4f;
				if (proj.cachedRB.drag < drag) proj.cachedRB.drag = drag;
				++proj.hitCount;
			}
		}
	}

	/// <summary>
	/// Handle running aground and ramming other ships.
	/// </summary>

	protected virtual void OnCollisionEnter (Collision col)
	{
		if (!isActive)
		{
			mReefTime = 0f;
			return;
		}

		Rigidbody rb = col.rigidbody;
		Projectile proj = (rb != null) ? rb.GetComponent<Projectile>() : null;
		if (proj != null) return;

		lastCollisionTime = Time.time;

		Vector3 vel = col.relativeVelocity;
		vel.y = 0f;
		float speed = vel.magnitude;

		if (MyPlayer.ship == this) InputManager.Vibrate(speed * 0.15f);

		int layer = col.gameObject.layer;
		if (terrainLayer == -1) terrainLayer = LayerMask.NameToLayer("Terrain");

		if (layer == terrainLayer)
		{
			if (effectiveClearance < 0f)
			{
				mReefTime = Time.time + 2f;

				if (col.contacts.Length > 0)
				{
					collisionPoint = col.contacts[0].point;
					collisionDirection = mTrans.position - collisionPoint;
					collisionDirection.y = 0f;
					collisionDirection.Normalize();
				}
				else collisionDirection = Vector3.zero;

				if (isMine) OnHitObstacle(speed);
			}
		}
		else if (layer == 0)
		{
			if (isMine) OnHitObstacle(speed);
		}
		else
		{
			GameShip other = col.gameObject.GetComponentInParent<GameShip>();
			if (other == null) return;

			if (++mCollisions == 1) mRb.constraints |= RigidbodyConstraints.FreezePositionY;

			if (GameAudio.instance != null && this == MyPlayer.ship)
				GameTools.PlaySound(GameAudio.instance.hitShip, 1f, 1f, transform.position, false, 128);

			if (other.CanApplyDamageFrom(this, false))
			{
				int otherTier = other.bossTier;
				float sizeRatio = (rammingSize + bossTier) / (other.rammingSize + otherTier);
				float damage = 0.035f * speed * sizeRatio;
				if (damage > 0.35f) damage = 0.35f;

				if (damage > 0.1f)
				{
					if (other.player == null && other.isBoss) damage *= 0.75f;
					if (otherTier > 2) return;
					if (otherTier > 1) damage *= 0.25f;

					if (other.player != null && other.player.Get<int>("spec") == (int)PlayerClass.Spec.Defense)
						damage = Mathf.Lerp(damage, 0f, 0.03f * other.GetTalentStrength("Def2"));

					if (damage != 0f) other.AdjustHP(-damage, 0f, this);
				}
			}
		}
	}

	/// <summary>
	/// Damage the ship after hitting the terrain or a static obstacle.
	/// </summary>

	void OnHitObstacle (float speed)
	{
		float damage = 0.05f * speed;
		if (damage > 0.35f) damage = 0.35f;

		if (damage > 0.1f)
		{
			ForceBrake();
			Sync();

			if (GameAudio.instance != null && this == MyPlayer.ship)
				GameTools.PlaySound(GameAudio.instance.hitReef, 1f, 1f, transform.position, false, 128);

			if (player != null || (mAI != null && mAI.control != null && bossTier < 3))
				AdjustHP(-damage);
		}
		else if (MyPlayer.ship == this) UIProTip.Show(ProTip.Movement);
	}

	protected void OnCollisionExit (Collision col)
	{
		if (col.gameObject.GetComponentInParent<GameShip>() != null && --mCollisions < 1)
		{
			mCollisions = 0;
			mRb.constraints &= ~RigidbodyConstraints.FreezePositionY;

			if (!mRb.isKinematic)
			{
				mRb.angularVelocity = Vector3.zero;
				LimitVelocity();
			}
			return;
		}

		if (terrainLayer != -1 && col.gameObject.layer == terrainLayer) mReefTime = 0f;
	}

	/// <summary>
	/// Limit the sideways velocity of the ship.
	/// </summary>

	void LimitVelocity ()
	{
		if (!mRb.isKinematic)
		{
			Vector3 fwd = mTrans.forward;
			fwd.y = 0f;

			Quaternion rot = Quaternion.LookRotation(fwd);
			Vector3 vel = Quaternion.Inverse(rot) * mRb.velocity;
			vel.x = Mathf.Clamp(vel.x, -0.5f, 0.5f);
			vel.y = 0f;
			mRb.velocity = rot * vel;
		}
	}

	/// <summary>
	/// Apply the wind tilt, the push-back after running aground and low-speed damping, then sync the ship.
	/// </summary>

	protected override void FixedUpdate ()
	{
		bool active = isActive;

		Vector3 windDir;
		float windStrength;

		GameWind.GetAt(mTrans.position, out windDir, out windStrength, false);

		if (active)
		{
			AdvanceTime(Time.deltaTime);

			if (isReefed)
			{
				mRb.AddForce(collisionDirection * mRb.mass * 8f, ForceMode.Force);
			}
			else
			{
				float tiltStrength = windTiltStrength;
				Vector3 comPos = mCenter;

				if (!canGoOnLand || mTrans.position.y < 0f)
				{
					comPos.x += tiltStrength * 0.015f * Mathf.Sin(mTime0);
					comPos.z += tiltStrength * 0.1f * Mathf.Sin(mTime1);
					comPos += mTrans.InverseTransformDirection(windDir) * (windStrength * tiltStrength * 0.03f);
				}
				else if (mTrans.up.y < 0f)
				{
					comPos.y -= 1f;
				}

				centerOfMass.localPosition = comPos;
				mRb.centerOfMass = comPos;

				// Slow the ship down further when it's nearly stopped and there is no throttle
				if (Mathf.Abs(mMove.y) < 0.15f)
				{
					float spd = Mathf.Abs(relativeMovementSpeed);

					if (spd < 0.25f)
					{
						Vector3 vel = mRb.velocity;
						spd = Mathf.Lerp(0.95f, 1f, spd / 0.25f);
						vel.x *= spd;
						vel.z *= spd;
						mRb.velocity = vel;
					}
				}
			}
		}
		
		if (!mRb.isKinematic)
		{
			// Limit the possible velocity with custom axes
			if (mCollisions > 0) LimitVelocity();

			// Custom FixedUpdate function informs derived classes that it's time to do their work
			OnFixedUpdate();
		}

		// Sync the ship's numbers at a regular interval
		if (active && mNextSync < Time.time) Sync();
	}

	/// <summary>
	/// Adjust the ship's hit points. Returns the amount that was requested.
	/// </summary>

	public override float AdjustHP (float primary, float secondary = 0f, GameUnit source = null, float threshold = 1f)
	{
		try
		{
			// Undiscovered non-pirate quest units ignore damage while no enemies are nearby
			if (primary < 0f || secondary < 0f)
			{
				if (factionID != 0 && !enemiesNearby && isUndiscoveredQuestUnit) return primary;
			}

			base.AdjustHP(primary, secondary, source, threshold);
		}
		catch
		{
			return 0f;
		}
		return primary;
	}

	/// <summary>
	/// Mark the unit as being in combat -- overwrites the base function.
	/// </summary>

	protected override void PlaceInCombat () { if (!isReefed || enemiesNearby) isInCombat = true; }

	public override bool canBeAttacked
	{
		get
		{
			if (!this) return false;

			// Sunken ships can't be attacked
			if (mTrans != null)
			{
				if (mTrans.position.y < -0.5f) return false;
			}

			// If this is the player, most of these special cases don't apply
			if (player != null)
			{
				// Invincible ships can't be damaged
				if (this.HasBuff<BuffInvulnerable>()) return false;

				// White-flagged ships that are in contested waters can't be attacked
				if (!GameZone.isForcedPvP && this.HasBuff<BuffWhiteFlag>() && GameZone.isContested) return false;
				return true;
			}

			// Nemesis ships can't be touched until discovered by the player
			if (mAdv != 0) return discoveredByPlayer;

			// Undiscovered enemies don't have to allow themselves to be attacked
			return !isUndiscoveredQuestUnit || isPlayerClose;
		}
	}

	/// <summary>
	/// Adjust the number of hit points.
	/// </summary>

	protected override void OnAdjustHP (float primary, float secondary)
	{
		if (!canBeAttacked)
		{
			if (primary < 0f) primary = 0f;
			if (secondary < 0f) secondary = 0f;
		}

		if (health > 0f)
		{
			// If the ship should receive damage
			float oldT0 = health;
			float oldT1 = secondaryHealth;

			float newT0 = Mathf.Clamp01(oldT0 + primary);
			float newT1 = Mathf.Clamp01(oldT1 + secondary);

			SetHP(oldT0, oldT1, newT0, newT1, primary, secondary);

			if (MyPlayer.ownedShip == this && oldT0 > 0.25f && newT0 <= 0.25f) UIProTip.Show(ProTip.LowHealth);

			// The ship has died -- time to explode
			if (health == 0f && tno.isMine)
			{
				if (bossTier > 3 && name == GameZone.Get<string>("boss"))
				{
					GameZone.Set("bossDead", true);
				}

				AwardXP();
				Explode();
			}
		}
	}

	/// <summary>
	/// Notification of a kill.
	/// </summary>

	protected override void OnKillNotification ()
	{
		if (player == null && mAI != null) mAI.OnKill();
		if (MyPlayer.ownedShip == this && isMine) Steam.IncrementStat("kills");
	}

	/// <summary>
	/// Remove the ship's cloth when the TNO gets destroyed.
	/// </summary>

	void RemoveCloth ()
	{
		var cloth = GetComponentsInChildren<ShipSail>();
		foreach (var c in cloth) c.DestroyCloth();
	}

	/// <summary>
	/// Handle the ship's death: stats, blueprints, lost cargo, death animation and cleanup.
	/// </summary>

	protected override void OnDeath (Vehicle v)
	{
		if (factionID == 0 && isPlayerClose && player == null && GameZone.challengeLevel > 12 && isBoss) Steam.UnlockAchievement("Ch13");

		// Notification that this unit was killed (used by quests)
		if (GameUnit.onKill != null) GameUnit.onKill(this);

		// If the world is currently at war, end the war
		if (TNManager.isHosting)
		{
			GameZone.EndWarIfPossible();
		}

		// Nemesis kill stat
		if (mAdv != 0 && MyPlayer.id == mAdv) Steam.IncrementStat("Adv");

		// Gain 'aggressive' status if the player's ship was within this unit's sight range
		if (MyPlayer.ownedShip != null && (sightRangeList.Contains(MyPlayer.ownedShip)))
		{
			MyPlayer.CompleteBonus(Quest.Bonus.Aggressive);
			MyPlayer.CompleteBonus(Quest.Bonus.Pacifist, false);
			if (isBoss) Steam.UnlockAchievement("Pirate Captain", false);
			Steam.IncrementStat("part");

			// Ships created from a prefab may grant their blueprints
			if (!string.IsNullOrEmpty(prefabName))
			{
				DataNode data = GameConfig.GetShipData(prefabName);

				// Only unlockable ships can grant blueprints
				if (data != null && data.GetChild<bool>("unlockable", true))
				{
					// Blueprint: "Ship Name Blueprints"
					string bp = prefabName + " Blueprints";

					// If the player does not already have the blueprints, there is a slight chance they will receive them
					if (!MyPlayer.IsUnlocked(bp))
					{
						// Guaranteed after enough kills, otherwise a small luck-based chance
						if (MyPlayer.IncrementCounter(prefabName) > 9 || GameConfig.random.value < 0.05f * MyPlayer.GetLuckMultiplier())
						{
							string shipName = NGUIText.EncodeColor(Localization.Get(prefabName), new Color(1f, 0.65f, 0.33f));
							UIStatusBar.Show(Localization.Format("Unlock Blueprints", shipName), 5f);
							MyPlayer.Unlock(bp);
						}
					}
				}
			}
		}

		health = 0f;
		secondaryHealth = 0f;

		if (player != null) ++player.summaryDeaths;

		// Remove the ship's cloth or death will look weird
		RemoveCloth();

		// The player loses any shipments carried when the ship sinks
		if (MyPlayer.ownedShip == this && isMine)
		{
			MyPlayer.carryOverKillPoints = 0;
			MyPlayer.carryOverFollowers = 0;
			Steam.IncrementStat("deaths");
			DataNode equip = MyPlayer.equipment;

			for (int i = 0; i < 5; ++i)
			{
				DataNode cargo = equip.GetChild("Cargo" + i);
				if (cargo == null) continue;

				PlayerItem item = cargo.Get<PlayerItem>();
				if (item == null) continue;

				if (item.type != "Shipment") continue;

				Quest q = MyPlayer.GetQuest(item);
				if (q != null && !q.lostOnDeath) continue;

				cargo.value = null;
				MyPlayer.syncNeeded = true;
				MyPlayer.saveNeeded = true;

				UIStatusBar.Show(Localization.Format("Something lost", item.name));
				UIProTip.Show(ProTip.Death);

				if (item.quest == null) StartCoroutine(DelayedDrop(item, 8f + i * 0.65f));
			}

			// Respawning should now be possible
			MyPlayer.respawnTown = GameTown.FindClosestRespawn(transform.position, factionID);
		}

		// Get rid of references to the player
		bool show = true;
		if (player != null && player.ship == this)
		{
			show = (killCount > 3 && GameZone.challengeLevel < 13);
			player.ship = null;
		}
		player = null;

		// Play the death animation
		if (!mIsPlayingAnim)
		{
			mIsPlayingAnim = true;
			PlayDeathAnimation(show);
		}

		// Award rep for killing a pirate
		if (factionID == 0 && TNManager.isHosting) GameZone.AwardPirateXP();

		if (mGhostEffects != null) foreach (ParticleSystem ps in mGhostEffects) ps.enableEmission = false;

		if (!string.IsNullOrEmpty(spawnOnDeath))
		{
			GameObject go = DynamicRoot.Create(spawnOnDeath, position, Quaternion.LookRotation(flatForward));
			if (go != null) DynamicRoot.Destroy(go, 10f);
		}

		// Remove all buffs
		Buff[] buffs = GetComponents<Buff>();
		foreach (Buff b in buffs) Destroy(b);

		if (onDeath != null) onDeath(this);
	}

	/// <summary>
	/// Play the death animation. If it's not there, splash right away.
	/// </summary>

	protected virtual void PlayDeathAnimation (bool eligibleForItems)
	{
		if (deathAnimation != null)
		{
			deathAnimation.Play();
			StartCoroutine(DelayedSplash());
			StartCoroutine(DelayedDisable());
		}
		else Splash();

		if (discoveredByPlayer && !MyPlayer.isObserver && GamePlayer.me != null && !GamePlayer.me.isAFK)
			StartCoroutine(DelayedLoot(eligibleForItems));
					
		StartCoroutine(DelayedDestroy());
	}

	/// <summary>
	/// Drop an item, considering that after death the ship may sink slightly.
	/// </summary>

	protected System.Collections.IEnumerator DelayedDrop (PlayerItem item, float delay)
	{
		yield return new WaitForSeconds(delay);

		Vector3 pos = position;
		pos.x += Random.Range(-0.2f, 0.2f);
		pos.y = -0.1f;
		pos.z += Random.Range(-0.2f, 0.2f);
		FloatingLoot.Create(pos, item);
	}

	/// <summary>
	/// Create a nice visual explosion when the ship dies.
	/// </summary>

	protected override void OnCreateExplosion ()
	{
		if (explodesOnDeath)
		{
			DamageNearbyShips(position);
			DisableObjectsOnExplosion();
			var explosion = DynamicRoot.Create(explosionPrefab, mTrans.position, Quaternion.LookRotation(flatForward), false);
			Destroy(explosion, 4f);
		}
		else DisableObjectsOnExplosion();
	}

	/// <summary>
	/// Damage nearby ships as the ship explodes.
	/// </summary>

	protected void DamageNearbyShips (Vector3 myPos)
	{
		int hullMask = 1 << LayerMask.NameToLayer("Hull");
		Collider[] cols = Physics.OverlapSphere(myPos, 5f, hullMask);
		var list = new List<GameUnit>();

		// Damage all nearby GameShips
		for (int i = 0, imax = cols.Length; i < imax; ++i)
		{
			Collider col = cols[i];
			GameUnit ship = col.GetComponentInParent<GameUnit>();

			if (ship != null && ship is GameShip && ship.isActive && ship.isMine && !list.Contains(ship))
			{
				list.Add(ship);
				float dist = Vector3.Distance(myPos, ship.position);
				dist -= 2f;
				dist /= 5f;
				dist = Mathf.Clamp01(1f - dist);
				dist = Mathf.Lerp(dist, dist * dist, 0.5f);
				if (dist > 0.01f && ship.bossTier < 3) ship.AdjustHP(-0.25f * dist, -0.35f * dist);
			}
		}
	}

	/// <summary>
	/// Disable specified objects during explosion.
	/// </summary>

	protected void DisableObjectsOnExplosion ()
	{
		if (variousEmitters != null)
			for (int i = 0, imax = variousEmitters.Length; i < imax; ++i)
				variousEmitters[i].enableEmission = false;

		if (disableOnExplosion != null)
			for (int i = 0, imax = disableOnExplosion.Length; i < imax; ++i)
				if (disableOnExplosion[i] != null) disableOnExplosion[i].SetActive(false);
	}

	/// <summary>
	/// Delayed splash effect to sync up with the ship's death animation.
	/// </summary>

	protected System.Collections.IEnumerator DelayedSplash ()
	{
		yield return new WaitForSeconds(2.25f);
		Splash();
	}

	/// <summary>
	/// Create a splash effect when the ship hits water.
	/// </summary>

	protected void Splash ()
	{
		if (deathEffectPrefab != null)
		{
			Vector3 pos = mTrans.position;

			if (pos.y < 0.2f)
			{
				pos.y = 0f;

				// The effect faces along the ship's flattened forward direction
				Vector3 dir = mTrans.forward;
				dir.y = 0f;
				dir.Normalize();

				GameObject go = DynamicRoot.Create(deathEffectPrefab, pos, Quaternion.LookRotation(dir));
				Destroy(go, 12f);
			}
		}
	}

	/// <summary>
	/// If the ship still hasn't sunk far enough after the animation, deactivate all colliders to prevent accidental impacts.
	/// </summary>

	protected System.Collections.IEnumerator DelayedDisable ()
	{
		yield return new WaitForSeconds(7f);

		if (mTrans.position.y > -0.5f)
		{
			Collider[] cols = GetComponentsInChildren<Collider>();
			foreach (Collider c in cols) c.enabled = false;
		}
	}

	/// <summary>
	/// Spawn item drops a few seconds after the ship has exploded.
	/// </summary>

	protected System.Collections.IEnumerator DelayedLoot (bool eligibleForItems)
	{
		yield return new WaitForSeconds(7.5f);

		int tier = bossTier;
		GameZone.RegionType rt = GameZone.regionType;

		// Only heroic mode will generate heroic loot, except for raids that have increased chance
		bool heroicLoot = factionID == 0 && !GameZone.piratesDefeated && (rt == GameZone.RegionType.Heroic || rt == GameZone.RegionType.Raid);

		if (heroicLoot)
		{
			if (tier > 1)
			{
				float threshold = (rt == GameZone.RegionType.Raid) ? 0.35f : 0.25f;
				if (threshold < GameConfig.random.value) heroicLoot = false;
			}
			else heroicLoot = false;
		}

		// Special case -- high tier pirate bosses always drop heroic loot
		if (factionID == 0)
		{
			if (tier > 3) heroicLoot = true;

			if (tier == 5)
			{
				// Dragon Essence for large groups in heroic regions and raids
				if (rt == GameZone.RegionType.Heroic || rt == GameZone.RegionType.Raid)
				{
					if (TNManager.players.size + 1 > 5)
					{
						PlayerItem essence = GameConfig.GenerateDragonEssence(damageType);
						
						if (essence != null)
						{
							Vector3 pos = position;
							pos.y = -0.1f;
							FloatingLoot.Create(pos, essence);
							yield return new WaitForSeconds(0.35f);
						}
					}
				}
			}
		}

		if (factionID == 0 || !heroicLoot)
		{
			Vector3 pos = position;
			pos.y = -0.1f;
			int level = GameZone.challengeLevel;
			bool nonHeroicLoot = !heroicLoot && (tier > 0 && mAI != null);

			// Lower the drop chance of low tier bosses on high levels
			if (nonHeroicLoot && tier < 2 && eligibleForItems && level > 12)
			{
				if (GameZone.piratesDefeated && !TeamManager.pirateRaidInProgress)
				{
					int count = 1;

					for (int i = 0; i < list.size; ++i)
					{
						GameShip ship = list[i];
						if (ship != null && ship && ship.bossTier > 0) ++count;
					}

					if (count > 3) nonHeroicLoot = (UnityEngine.Random.value < 0.125f);
					else if (count > 2) nonHeroicLoot = (UnityEngine.Random.value < 0.2f);
					else if (count > 1) nonHeroicLoot = (UnityEngine.Random.value < 0.25f);
				}
				else nonHeroicLoot = (UnityEngine.Random.value < 0.125f);
			}

			bool isAdversary = (adversary != 0);

			if (isAdversary) nonHeroicLoot = true;

			// Non-heroic loot
			if (nonHeroicLoot && eligibleForItems)
			{
				// Construction supplies
				float rv = GameConfig.random.value;

				if (rv < 0.1f)
				{
					PlayerItem item = new PlayerItem();

					if (GameZone.challengeLevel > 12)
					{
						item.quality = 13;
						item.type = "Tool";
						item.name = Localization.Get("Advanced Construction Supplies");
						item.info = Localization.Get("Advanced Construction Supplies Info");
						item.attachables = new string[] { "SkillBuildSiege", "SkillBuildTower", "SkillBuildLighthouse", "SkillClearSand" };
					}
					else
					{
						item.quality = 11;
						item.type = "Cargo";
						item.name = Localization.Get("Construction Supplies");
						item.info = Localization.Get("Construction Supplies Info");
						item.attachables = new string[] { "SkillBuildTower", "SkillBuildLighthouse", "SkillClearSand" };
					}
					item.icon = "Item - Crates";
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}
				else if (rv < ((level < 13)? 0.6f: 0.25f))
				{
					PlayerItem item = GameConfig.GenerateRandomSpecial(GameZone.lootLevel, null, PlayerItem.DamageType.Direct);
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}
				else
				{
					// Customization item
					PlayerItem item = GameConfig.GenerateRandomCustomization(null);
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}

				// Little easter egg loot
				if (player != null && GameConfig.random.value < 0.05f)
				{
					PlayerItem item = GameConfig.GenerateRandomFluffItem(null);
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}
			}

			// More luck means better loot
			float multiplier = 1f;

			if (MyPlayer.ownedShip != null && !heroicLoot)
			{
				multiplier += 0.01f * MyPlayer.ownedShip.GetTalentStrength("Luck");
			}

			if (heroicLoot)
			{
				int qual = (tier > 3) ? 15 : GameConfig.GetRandomQuality((rt == GameZone.RegionType.Raid) ? 0.85f : 0.67f, 3, null);
				int drops = 1 + Mathf.Clamp(tier - 3, 0, 3);

				for (int i = 0; i < drops; ++i)
				{
					PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, qual, this);
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.5f);
				}
			}
			else
			{
				// Random equipment drops
				if (eligibleForItems && (nonHeroicLoot || GameConfig.random.value < 0.125f))
				{
					int count = isAdversary ? 2 : 1;

					for (int i = 0; i < count; ++i)
					{
						int qual = GameConfig.GetRandomQuality(multiplier, null);

						if (nonHeroicLoot)
						{
							++qual;
							if (qual == 11 || UnityEngine.Random.value < 0.1f * multiplier) ++qual;
							int lvl = isAdversary ? 3 : bossTier;
							if (lvl > 2) qual += (lvl - 2);
						}
						
						if (qual > 15) qual = 15;

						PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, qual, this);
						FloatingLoot.Create(pos, item);
						yield return new WaitForSeconds(0.5f);
					}
				}
				// Otherwise he will drop a chest
				else
				{
					if (GameConfig.random.value < 0.15f)
					{
						FloatingLoot.Create(pos, GameConfig.GenerateRandomCustomization(null));
					}
					else if (GameConfig.random.value < 0.1f)
					{
						PlayerItem item = new PlayerItem();
						item.name = Localization.Get("Chest" + GameConfig.random.Range(3));
						item.info = Localization.Get("Chest Info");
						item.icon = "Item - Crates";

						level = GameZone.lootLevel;

						if (GameConfig.random.value < 0.1f)
						{
							item.quality = 12;
							item.gold = Mathf.RoundToInt(multiplier * GameConfig.random.Range(130 + level * 40, 200 + level * 70));
						}
						else
						{
							item.quality = 11;
							item.gold = Mathf.RoundToInt(multiplier * GameConfig.random.Range(65 + level * 20, 100 + level * 35));
						}

						float val = GameConfig.random.value;
						DataNode data = GameConfig.data.GetChild("Loot Resources", true);

						if (val < 0.25f)
						{
							// Salvage in gold
							item.salvage = new Resource[] { new Resource("gold", item.gold), new Resource("wood", GameConfig.random.Range(10, 15)) };
						}
						else
						{
							int gold = data.GetChild<int>("gold", 15);

							if (val < 0.5f)
							{
								// Salvage in wood
								int wood = data.GetChild<int>("wood", 8);
								float diff = (float)wood / (float)gold;
								item.salvage = new Resource[] { new Resource("wood", GameConfig.random.Range(10, 15) + Mathf.RoundToInt(diff * item.gold)) };
							}
							else if (val < 0.75f)
							{
								// Salvage in stone
								int stone = data.GetChild<int>("stone", 6);
								float diff = (float)stone / (float)gold;
								item.salvage = new Resource[] { new Resource("stone", Mathf.RoundToInt(diff * item.gold)), new Resource("wood", GameConfig.random.Range(10, 15)) };
							}
							else
							{
								// Salvage in gunpowder
								int powder = data.GetChild<int>("powder", 4);
								float diff = (float)powder / (float)gold;
								item.salvage = new Resource[] { new Resource("powder", Mathf.RoundToInt(diff * item.gold)), new Resource("wood", GameConfig.random.Range(10, 15)) };
							}
						}
						FloatingLoot.Create(pos, item);
					}
					else
					{
						NamedInt[] reward = GameTools.GenerateRandomReward(GameZone.rewardMultiplier);
						FloatingLoot.Create(pos, reward);
					}
				}
			}
		}
	}

	/// <summary>
	/// After the ship animation is complete, delete the ship.
	/// </summary>

	protected System.Collections.IEnumerator DelayedDestroy ()
	{
		if (aimTarget != null)
		{
			mRb.centerOfMass = mTrans.InverseTransformPoint(aimTarget.position);
		}

		if (deathAnimation != null)
		{
			mRb.isKinematic = true;
			mTrans.rotation = Quaternion.LookRotation(flatForward);
		}

		yield return new WaitForSeconds((deathAnimation != null && deathAnimation.clip != null) ? deathAnimation.clip.length : 8f);
		if (isMine) DestroySelf();
	}

	void OnDestroy ()
	{
		if (mMats != null)
		{
			foreach (System.Collections.Generic.KeyValuePair<Material, Material> kvp in mMats) Destroy(kvp.Value);
			mMats.Clear();
		}

		if (player && player.ship == this) player.ship = null;
		player = null;
	}

	/// <summary>
	/// Ships are never respawned; a new ship is created instead.
	/// </summary>

	protected override void OnRespawn (Vehicle v) { Debug.LogError("This should never be called!"); }

	/// <summary>
	/// Spawn a new instance of the specified player's ship.
	/// </summary>

	static public void Create (GamePlayer player, Vector3 pos, float angle)
	{
		var data = GameConfig.GetShipData(player.shipPrefab);

		if (data != null && !data.GetChild<bool>("unlockable", true))
		{
			data = GameConfig.GetShipData("Sloop");
		}

		if (data == null)
		{
			Debug.LogError("Unable to load ship data");
			return;
		}

		if (string.IsNullOrEmpty(data.name))
		{
			Debug.LogError("Player's ship has no prefab associated with it", player);
			return;
		}

		TNManager.CreateEx(22, false, "Ships/" + data.name, pos, angle, player.factionID);
	}

	/// <summary>
	/// Spawn a ship owned by the specified player.
	/// </summary>

	[RCC(12)] static protected GameObject OnCreateShipOld (GameObject go, Vector3 pos, float angle)
	{
		return OnCreateShip(go, pos, angle, GamePlayer.Find(TNManager.objectOwnerID).factionID);
	}

	/// <summary>
	/// Spawn a ship owned by the specified player.
	/// </summary>

	[RCC(22)] static protected GameObject OnCreateShip (GameObject go, Vector3 pos, float angle, int factionID)
	{
		var create = (GameObject)MonoBehaviour.Instantiate(go, pos, Quaternion.Euler(0f, angle, 0f));

		create.SetActive(true);
		GameShip gs = create.GetComponent<GameShip>();

		if (gs != null)
		{
			gs.prefabName = go.name;

			DataNode data = GameConfig.GetShipData(gs.prefabName);
			if (data != null) gs.canGoOnLand = data.GetChild<bool>("land");

			gs.player = GamePlayer.Find(TNManager.objectOwnerID);

			if (gs.player != null)
			{
				gs.name = gs.player.name;
				gs.factionID = factionID;
				gs.player.SetShip(gs);
			}

			Buff bi = gs.gameObject.AddComponent<BuffInvulnerable>();
			bi.duration = 10f;
			bi.strength = 1f;

			// Ensure that the player always owns at most one ship
			if (TNManager.playerID == TNManager.objectOwnerID)
			{
				if (MyPlayer.ownedShip) MyPlayer.ownedShip.DestroySelf();
				GamePlayer.me.isReadyToRespawn = false;
				MyPlayer.ownedShip = gs;
			}
			gs.Init();
		}
		else Debug.LogError("Ship creation function called, but the prefab has no ship script attached!", create);

		return create;
	}

	/// <summary>
	/// Choose a random ship to spawn, seeded by the ship's name.
	/// </summary>

	static public string ChooseRandomShip (string shipName, int extraChallenge, int boss, out int level, bool flyerOnly = false)
	{
		level = GameZone.challengeLevel;

		if (level == 0) extraChallenge -= 2;
		else if (level == 1) extraChallenge -= 1;

		level += extraChallenge;
		if (level < 0) level = 0;

		RandomGenerator rg = new RandomGenerator();
		rg.SetSeed((uint)shipName.GetHashCode());
		return ChooseRandomShip(level, boss, rg, flyerOnly);
	}

	/// <summary>
	/// Choose a random ship to spawn based on its tier requirements. All ships contain references to the tier of ship that they can spawn.
	/// </summary>

	static public string ChooseRandomShip (int level, int boss = 0, RandomGenerator rg = null, bool flyerOnly = false)
	{
		// A negative boss value picks the boss tier based on the challenge level
		if (boss < 0)
		{
			int cl = GameZone.challengeLevel;

			if (cl < 4) boss = 0;
			else if (cl < 9) boss = 1;
			else if (cl < 25) boss = 2;
			else boss = 3;
		}

		// Each boss tier raises the effective level by 2
		level += boss * 2;

		// List of matching ship names
		List<string> list = new List<string>();

		// The ship's chance of appearing must be taken into consideration when choosing
		List<float> chances = new List<float>();
		DataNode data = GameConfig.ships;
		float totalChance = 0f;

		for (int i = 0; i < data.children.size; ++i)
		{
			DataNode child = data.children[i];
			if (flyerOnly && !child.GetChild<bool>("flying")) continue;

			// Check to see if the child ship fits the requirements
			int minLevel = child.GetChild<int>("minTier", 0);
			int maxLevel = child.GetChild<int>("maxTier", 999);

			if (minLevel > level || maxLevel < level)
				continue;

			float chance = child.GetChild<float>("chance", 1f);
			totalChance += chance;
			list.Add(child.name);
			chances.Add(chance);
		}

		if (list.size == 0 && flyerOnly)
		{
			for (int i = 0; i < data.children.size; ++i)
			{
				DataNode child = data.children[i];

				// Check to see if the child ship fits the requirements
				int minLevel = child.GetChild<int>("minTier", 0);
				int maxLevel = child.GetChild<int>("maxTier", 999);

				if (minLevel > level || maxLevel < level)
					continue;

				float chance = child.GetChild<float>("chance", 1f);
				totalChance += chance;
				list.Add(child.name);
				chances.Add(chance);
			}
		}

		// If there are any matching ships, spawn a random one
		if (totalChance > 0f)
		{
			if (rg == null) rg = GameConfig.random;

			totalChance *= rg.value;

			for (int i = 0; i < chances.size; ++i)
			{
				totalChance -= chances[i];
				if (totalChance < 0f) return list[i];
			}
			return list[list.size - 1];
		}
		return "Sloop";
	}

	/// <summary>
	/// Create a random ship with a random name.
	/// </summary>

	static public string CreateRandom (Vector3 pos, float angle, int faction, int size, int challenge, bool flyerOnly = false, string name = null)
	{
		bool genName = string.IsNullOrEmpty(name);
		if (genName) name = GameConfig.GenerateRandomName();

		float hp = 1f;
		float damage = 1f;
		int boss = 0;

		if (size == 1)
		{
			if (genName) name = (faction == 0)
				? Localization.Format((GameZone.regionType == GameZone.RegionType.Raid) ? "Wyrm0" : "Captain X", name)
				: Localization.Get("Rep3") + " " + name;
			hp = GameConfig.Get<float>("captainHP", 4f);
			damage = GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 1;
		}
		else if (size == 2)
		{
			if (genName) name = (faction == 0)
				? Localization.Format((GameZone.regionType == GameZone.RegionType.Raid) ? "Wyrm1" : "Pirate Lord", name)
				: Localization.Get("Rep4") + " " + name;
			hp = 6f * GameConfig.Get<float>("captainHP", 4f);
			damage = 1.5f * GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 2;
		}
		else if (size == 3)
		{
			if (genName) name = (faction == 0)
				? (GameConfig.isHalloween && Localization.language == "English" ? ("Ghost Lord " + name) :
					Localization.Format((GameZone.regionType == GameZone.RegionType.Raid) ? "Wyrm2" : "Dread Lord", name)) : Localization.Get("Rep6") + " " + name;
			hp = 12f * GameConfig.Get<float>("captainHP", 4f);
			damage = 2f * GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 3;
		}
		else if (size == 4)
		{
			if (genName) name = (faction == 0)
				? (GameConfig.isHalloween && Localization.language == "English" ? ("Ghost King " + name) :
					Localization.Format((GameZone.regionType == GameZone.RegionType.Raid) ? "Wyrm3" : "Pirate King", name))
				: Localization.Format("Grand Admiral", name);
			hp = 25f * GameConfig.Get<float>("captainHP", 4f);
			damage = 5f * GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 4;
			challenge += 10;
		}

		CreateRandom(name, pos, angle, faction, challenge, hp, damage, boss, flyerOnly);
		return name;
	}

	/// <summary>
	/// Create a random ship type seeded by the specified ship name.
	/// </summary>

	static public void CreateRandom (string shipName, Vector3 pos, float angle, int factionID = 0, int extraChallenge = 0, float hp = 1f, float damage = 1f, int boss = 0, bool flyerOnly = false)
	{
		int level;
		string shipType = ChooseRandomShip(shipName, extraChallenge, boss, out level, flyerOnly);
		Create(shipName, shipType, factionID, pos, angle, level, hp, damage, boss);
	}

	/// <summary>
	/// This function should only be called by the server.
	/// </summary>
	static public void Create (string shipName, string shipType, int factionID, Vector3 pos, float angle, int level, float hp = 1f, float damage = 1f, int boss = 0)
	{
		DataNode data = GameConfig.GetShipData(shipType);

		if (data == null)
		{
			Debug.LogError("Unable to load ship data");
			return;
		}

		// Ensure that land ships always show up on land
		if (data != null && data.GetChild<bool>("land"))
		{
			PFNode node = Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f);
			if (node != null) pos = node.pos + Vector3.up;
		}
		Create(shipName, data, factionID, pos, angle, level, hp, damage, boss);
	}

	/// <summary>
	/// This function should only be called by the server.
	/// </summary>
	static public void Create (string shipName, DataNode shipData, int factionID, Vector3 pos, float angle, int level, float hp = 1f, float damage = 1f, int boss = 0)
	{
		var stats = new System.Collections.Generic.List<NamedInt>();
		if (boss > 0) GameTools.AddStat(stats, "Boss", boss);
		else if (boss < 0) GameTools.SetStat(stats, "Adversary", -boss);
		Create(shipName, shipData, factionID, pos, angle, level, stats, hp, damage);
	}

	/// <summary>
	/// This function should only be called by the server.
	/// </summary>
	static public void Create (string shipName, string shipType, int factionID, Vector3 pos, float angle, int level, System.Collections.Generic.List<NamedInt> stats, float hp = 1f, float damage = 1f)
	{
		DataNode data = GameConfig.GetShipData(shipType);

		if (data == null)
		{
			Debug.LogError("Unable to load ship data");
			return;
		}

		// Ensure that land ships always show up on land
		if (data != null && data.GetChild<bool>("land"))
		{
			PFNode node = Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f);
			if (node != null) pos = node.pos + Vector3.up;
		}
		Create(shipName, data, factionID, pos, angle, level, stats, hp, damage);
	}

	/// <summary>
	/// This function should only be called by the server.
	/// </summary>

	static public void Create (string shipName, DataNode shipData, int factionID, Vector3 pos, float angle, int level, System.Collections.Generic.List<NamedInt> stats, float hp = 1f, float damage = 1f)
	{
		TNManager.CreateEx(29, true, "Ships/" + shipData.name, shipName, factionID, pos, angle, stats, level, hp, damage);
	}

	/// <summary>
	/// RCC to respawn a ship NPC for everyone other than the server.
	/// </summary>

	[RCC(9)] static GameObject OnCreateOldNPC (GameObject go, string name, int factionID, Vector3 pos, float angle, System.Collections.Generic.List<NamedInt> stats, int level)
	{
		return OnCreateNPC(go, name, factionID, pos, angle, stats, level, 1f, 1f);
	}

	static void AddRandomizedSkills (GameShip ship, RandomGenerator rg, int max)
	{
		GameObject go = ship.gameObject;
		List<int> list = new List<int>();
		list.Add(0);
		if (max > 1) list.Add(1);
		if (max > 2) list.Add(2);

		for (int i = 0, imax = list.size; i < imax; ++i)
		{
			int index = rg.Range(list.size);
			int choice = list[index];
			list.RemoveAt(index);

			if (choice == 0)
			{
				go.AddComponent<SkillInferno>();
				ship.AdjustBaseStat("Inferno", 3);
			}
			else if (choice == 1)
			{
				go.AddComponent<SkillPoison>();
				ship.AdjustBaseStat("Poison", 3);
			}
			else
			{
				go.AddComponent<SkillMortar>();
			}
		}
	}

	/// <summary>
	/// RCC to respawn a ship NPC for everyone other than the server.
	/// </summary>

	[RCC(29)] static GameObject OnCreateNPC (GameObject go, string name, int factionID, Vector3 pos, float angle, System.Collections.Generic.List<NamedInt> stats, int level, float hp, float damage)
	{
		DataNode data = GameConfig.GetShipData(go);

		if (data == null)
		{
			Debug.LogError("The ship type '" + go.name + "' has no data associated with it", go);
			return null;
		}

		RandomGenerator rg = new RandomGenerator((uint)name.GetHashCode());
		var create = (GameObject)MonoBehaviour.Instantiate(go, pos, Quaternion.Euler(0f, angle, 0f));

		create.SetActive(true);
		GameShip gs = create.GetComponent<GameShip>();

		if (gs != null)
		{
			gs.name = name;
			gs.prefabName = go.name;

			DataNode node = GameConfig.GetShipData(gs.prefabName);
			if (node != null) gs.canGoOnLand = node.GetChild<bool>("land");
			gs.factionID = factionID;
			gs.SetStats(data, stats, level);
			create.AddComponent<SkillRepair>();
			gs.mAI = create.AddComponent<AIShip>();

			// Adjust the hull and sails
			if (hp != 1f)
			{
				int val = GameTools.GetStat(gs.finalStats, GameTools.statHull);
				val = Mathf.RoundToInt(val * hp);
				GameTools.SetStat(gs.finalStats, GameTools.statHull, val);

				val = GameTools.GetStat(gs.finalStats, GameTools.statSails);
				val = Mathf.RoundToInt(val * hp);
				GameTools.SetStat(gs.finalStats, GameTools.statSails, val);
			}

			// Adjust the damage
			if (damage != 1f)
			{
				int val = GameTools.GetStat(gs.finalStats, GameTools.statDamage);
				val = Mathf.RoundToInt(val * damage);
				GameTools.SetStat(gs.finalStats, GameTools.statDamage, val);
			}

			if (level == -100) level = GameZone.challengeLevel;
			float chM = GameConfig.challengeMultiplier;
			float above = Mathf.Clamp01(chM - 1f);
			float below = Mathf.Clamp01(1f - chM);
			level += (chM < 1f) ? -Mathf.RoundToInt(below * 4f) : Mathf.RoundToInt(above * 4f);

			gs.AdjustBaseStat("Volley", Mathf.Min(5, level));

			if (rg.value < 0.5f)
			{
				if (level > 2) create.AddComponent<SkillChainShot>();
				create.AddComponent<SkillNormalVolley>();
			}
			else
			{
				create.AddComponent<SkillNormalVolley>();
				if (level > 2) create.AddComponent<SkillChainShot>();
			}

			// Nemesis stuff
			gs.mAdv = GameTools.GetStat(stats, "Adversary");

			if (gs.mAdv != 0 || rg.value * 0.25f < above) gs.mKillCount = 10;
			else gs.mKillCount = rg.Range(0, 7);

			float support = data.GetChild("Stats", true).GetChild<float>("Support");
			gs.mAI.useWater = false;

			// Heroic+ ship tech
			GameZone.RegionType rt = GameZone.regionType;

			if (level > 4)
			{
				create.AddComponent<SkillWater>();

				if (support > 2f && (factionID != 0 || rt == GameZone.RegionType.Heroic || rt == GameZone.RegionType.Raid || rg.value < above))
				{
					if (support > 3.1f || rg.value < 0.5f)
					{
						gs.mAI.useWater = true;
					}
				}
			}

			if (gs.bossTier != 0)
			{
				// Bosses get random specials on higher levels
				if (level > 4)
				{
					AddRandomizedSkills(gs, rg, 1 + Mathf.Max(0, (level - 4) / 2));
				}

				if (gs.bossTier > 2)
				{
					create.AddComponent<BuffSight>();
				}

				if (gs.bossTier > 3)
				{
					create.AddComponent<SkillFog>();
					gs.AdjustBaseStat("Fog", 3);
					create.AddComponent<SkillHaste>();
					gs.AdjustBaseStat("Haste", 3);
					create.AddComponent<SkillBuildSiege>();
					create.AddComponent<SkillImprove>();
					gs.AdjustBaseStat("Improve", 3);
					create.AddComponent<SkillClearSand>();
				}

				// Resistances or ammo for high level bosses without innate stats
				if (level > 7 && gs.innateStats.Count == 0)
				{
					if (rt == GameZone.RegionType.Heroic || rt == GameZone.RegionType.Raid || rg.value < Mathf.Min(0.1f * gs.bossTier, (level - 7) * 0.1f))
					{
						if (TNManager.GetServerOption<bool>("randomAmmo", false))
							GameConfig.AddRandomResistance(gs, rg, gs.bossTier);
						else GameConfig.ChooseAppropriateAmmo(gs);
					}
					else gs.AdjustBaseStat(GameTools.statExplosive, 1);
				}
			}
			else if (level > 8 && rg.value < (level - 4) * 0.2f)
			{
				AddRandomizedSkills(gs, rg, (gs.mAI.useWater || level <= 12) ? 2 : 3);
			}
			else if (level > 4 && rg.value < (level - 4) * 0.2f)
			{
				create.AddComponent<SkillPoison>();
				gs.AdjustBaseStat("Poison", level - 4);
			}

			// Regular ships
			if (gs.adversary == 0 && gs.bossTier == 0)
			{
				if (level > 7)
				{
					if (rg.value < 0.5f)
					{
						create.AddComponent<SkillHaste>();
						gs.AdjustBaseStat("Haste", Mathf.Min(3, level - 7));
						create.AddComponent<SkillDeflect>();
						gs.AdjustBaseStat("Deflect", 3);
					}
					else
					{
						create.AddComponent<SkillDeflect>();
						gs.AdjustBaseStat("Deflect", 3);
						create.AddComponent<SkillHaste>();
						gs.AdjustBaseStat("Haste", Mathf.Min(3, level - 7));
					}
				}
				else if (level > 4)
				{
					create.AddComponent<SkillDeflect>();
					gs.AdjustBaseStat("Deflect", Mathf.Min(3, level - 4));
				}
			}
			else if (level > 4 && rg.value < above)
			{
				create.AddComponent<SkillDeflect>();
				gs.AdjustBaseStat("Deflect", Mathf.Min(3, level - 4));
			}

			foreach (System.Type type in gs.innateSkillTypes)
			{
				if (create.GetComponent(type) == null) create.AddComponent(type);
			}
		}
		else Debug.LogError("Ship creation function called, but the prefab has no ship script attached!", create);
		return create;
	}

	/// <summary>
	/// Update the player ship's stat values from its equipment and talents.
	/// </summary>

	public void UpdateStatsAndTalents ()
	{
		if (player != null && player.netPlayer != null)
		{
			DataNode node = player.shipItem;

			if (node != null && node.name != player.Get<string>("ship"))
			{
				player.shipItem = null;
				node = player.shipItem;
			}

			SetStats(node, null, player.level, true);
		}
	}

	void SetBaseStat (string statName, DataNode factionMultipliers)
	{
		// Almost every race has slight variations in their base stats, with more diversity on higher tiers.
		int originalStat = 100;

		// First off -- there is a natural faction difference in stats
		if (factionMultipliers != null)
		{
			DataNode child = factionMultipliers.GetChild(statName);
			
			if (child != null)
			{
				float val = child.Get<float>(1f);
				val = Mathf.Clamp(val, 0.8f, 1.2f);
				originalStat = Mathf.RoundToInt(val * originalStat);
			}
		}

		GameTools.SetStat(finalStats, statName, originalStat);
		GameTools.SetStat(baseStats, statName, originalStat);
	}

	[System.NonSerialized]
	public float scaleDefense = 1f;

	[System.NonSerialized]
	public float scaleOffense = 1f;

	[System.NonSerialized]
	public float scaleSupport = 1f;

	[System.NonSerialized]
	public float scaleMobility = 1f;

	[System.NonSerialized]
	public float scaleSpeed = 1f;

	/// <summary>
	/// Set the ship's stats. If it's an NPC ship, subtly reduce its stats depending on its level.
	/// </summary>

	public void SetStats (DataNode shipData, System.Collections.Generic.List<NamedInt> bonusStats = null, int level = 0, bool isPlayer = false)
	{
		Buff.notifications = false;

		List<Buff> local = new List<Buff>();
		Buff[] buffs = GetComponents<Buff>();
		foreach (Buff bf in buffs)
		{
			if (bf)
			{
				local.Add(bf);
				bf.OnDeactivate();
			}
		}

		finalStats.Clear();
		baseStats.Clear();
		buffStats.Clear();

		// First off -- there is a natural faction difference in stats
		DataNode fm = null;

		if (!GameZone.isForcedPvP)
		{
			int fac = factionID;

			if (fac < GameConfig.factions.children.size)
			{
				fm = GameConfig.factions.children[fac].GetChild("Multipliers");
			}
		}

		SetBaseStat(GameTools.statHull, fm);
		SetBaseStat(GameTools.statSails, fm);
		SetBaseStat(GameTools.statDamage, fm);
		SetBaseStat(GameTools.statDiplomacy, fm);
		SetBaseStat(GameTools.statMobility, fm);
		SetBaseStat(GameTools.statSpeed, fm);
		SetBaseStat(GameTools.statAccuracy, fm);
		if (isPlayer) SetBaseStat(GameTools.statCrit, fm);
		SetBaseStat(GameTools.statRange, fm);
		SetBaseStat(GameTools.statArmor, fm);
		SetBaseStat(GameTools.statPiercing, fm);

		// Innate stats
		for (int i = 0; i < innateStats.Count; ++i)
		{
			NamedInt ni = innateStats[i];

			GameTools.AddStat(baseStats, ni.name, ni.value);
			GameTools.AddStat(finalStats, ni.name, ni.value);
		}

		// Scale based on the ship prefab -- the ship's minimum tier limits how strong it can be.
		DataNode shipStats = (shipData != null) ? shipData.GetChild("Stats") : null;

		if (shipStats != null)
		{
			scaleDefense = shipStats.GetChild<float>(GameTools.specDefense, 1f);
			scaleOffense = shipStats.GetChild<float>(GameTools.specOffense, 1f);
			scaleSupport = shipStats.GetChild<float>(GameTools.specSupport, 1f);
			scaleMobility = shipStats.GetChild<float>(GameTools.statMobility, 1f);
			scaleSpeed = shipStats.GetChild<float>(GameTools.statSpeed, 1f);

			int minTier = shipData.GetChild<int>("minTier");
			float overall = Mathf.Max(1f, (scaleDefense + scaleOffense + scaleSupport) / 3f);
			float val = Mathf.Min(1f, (1f + 0.3f * minTier) / overall);
			scaleDefense *= val;
			scaleOffense *= val;
			scaleSupport *= val;

			float movement = (scaleMobility + scaleSpeed) * 0.5f;
			val = Mathf.Min(1f, (1f + 0.1f * minTier) / movement);
			scaleMobility *= val;
			scaleSpeed *= val;
		}

		if (player != null)
		{
			int bonusPoints = player.talentPoints / 3;

			// Equipment first
			DataNode equip = player.equipment;

			if (equip != null)
			{
				PlayerItem item = equip.GetChild<PlayerItem>("Captain");
				if (item != null) item.AddStats(finalStats, bonusPoints);

				item = equip.GetChild<PlayerItem>("Crew");
				if (item != null) item.AddStats(finalStats, bonusPoints);

				item = equip.GetChild<PlayerItem>("Specialist");
				if (item != null) item.AddStats(finalStats, bonusPoints);

				item = equip.GetChild<PlayerItem>("Ammo");
				if (item != null) item.AddStats(finalStats, bonusPoints);

				item = equip.GetChild<PlayerItem>("Cannons");
				if (item != null) item.AddStats(finalStats, bonusPoints);

				item = equip.GetChild<PlayerItem>("Sails");
				if (item != null) item.AddStats(finalStats, bonusPoints);

				item = equip.GetChild<PlayerItem>("Hull");
				if (item != null) item.AddStats(finalStats, bonusPoints);

				item = equip.GetChild<PlayerItem>("Special");

				if (item != null)
				{
					int total = 0;
					Resource[] stats = item.stats;
					if (stats != null && stats.Length < 10)
					{
						foreach (Resource rs in stats)
						{
							if ((int)rs.value < 4 && (int)rs.value > -4)
							{
								total += (int)rs.value;
							}
						}

						if (total < 6)
						{
							foreach (Resource rs in stats)
							{
								if ((int)rs.value < 4 && (int)rs.value > -4)
								{
									PlayerItem.AddStat(finalStats, rs.name, (int)rs.value);
								}
							}
						}
					}
				}
			}

			// Next go the talents
			DataNode talents = player.data.GetChild("Talents");

			if (talents != null)
			{
				for (int i = 0; i < talents.children.size; ++i)
				{
					DataNode child = talents.children[i];
					int points = child.Get<int>();

					if (points > 0)
					{
						DataNode talent = GameConfig.GetTalent(child.name);
						if (talent == null) continue;

						if (talent.GetChild<bool>("stat", false))
						{
							float mult = 1f + 0.01f * GameConfig.GetTalentStrength(child.name, points);
							GameTools.MultiplyStat(finalStats, child.name, mult);
							GameTools.MultiplyStat(baseStats, child.name, mult);
						}
						else
						{
							GameTools.SetStat(finalStats, child.name, points);
						}
					}
				}
			}

			// Optional for challenge modes
			if (GameConfig.forceScaleStats || GameConfig.capPlayerStats)
			{
				int cl = GameZone.challengeLevel;
				float max = 1f + (cl * ((cl < 4) ? 0.25f : cl < 9 ? 0.3f : 0.35f));

				if (scaleDefense > max) scaleDefense = max;
				if (scaleOffense > max) scaleOffense = max;
				if (scaleSupport > max) scaleSupport = max;
				if (scaleMobility > max) scaleMobility = max;
				if (scaleSpeed > max) scaleSpeed = max;
			}
		}
		else if (level == -100 && bonusStats != null)
		{
			for (int i = 0, imax = bonusStats.Count; i < imax; ++i)
			{
				NamedInt child = bonusStats[i];
				GameTools.AddStat(finalStats, child.name, child.value);
			}
		}
		else
		{
			int change = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(level));

			if (change > 0)
			{
				// NPC ship deviation via random generation
				RandomGenerator rg = new RandomGenerator((uint)(base.name.GetHashCode() + 47157));

				// The more stats you add into one place, the more you should add into another to compensate
				float defenseFactor = rg.Range(0.8f, 1.2f);
				float offenseFactor = rg.Range(0.8f, 1.2f);

				int defense = Mathf.RoundToInt(defenseFactor * change);
				int offense = Mathf.RoundToInt((2f - defenseFactor) * change);
				int mobility = Mathf.RoundToInt(offenseFactor * change);
				int support = Mathf.RoundToInt((2f - offenseFactor) * change);

				GameTools.AddStat(finalStats, GameTools.statHull, defense);
				GameTools.AddStat(finalStats, GameTools.statSails, defense);
				GameTools.AddStat(finalStats, GameTools.statArmor, defense);
				GameTools.AddStat(finalStats, GameTools.statDamage, offense);
				GameTools.AddStat(finalStats, GameTools.statAccuracy, offense);
				GameTools.AddStat(finalStats, GameTools.statRange, offense);
				GameTools.AddStat(finalStats, GameTools.statSpeed, mobility);
				GameTools.AddStat(finalStats, GameTools.statMobility, mobility);
				GameTools.AddStat(finalStats, GameTools.statPiercing, mobility);
				GameTools.AddStat(finalStats, GameTools.statDiplomacy, support);
			}

			if (bonusStats != null)
			{
				for (int i = 0, imax = bonusStats.Count; i < imax; ++i)
				{
					NamedInt child = bonusStats[i];
					GameTools.AddStat(finalStats, child.name, child.value);
				}
			}

			// Pirate stats scale with the challenge multiplier
			if (factionID == 0)
			{
				float challengeMult = GameConfig.challengeMultiplier;

				if (challengeMult != 1f)
				{
					float defenseMult = Mathf.Lerp(1f, challengeMult, 0.7f);
					float damageMult = Mathf.Lerp(1f, challengeMult, 0.3f);

					GameTools.MultiplyStat(finalStats, GameTools.statHull, defenseMult);
					GameTools.MultiplyStat(finalStats, GameTools.statSails, defenseMult);
					GameTools.MultiplyStat(finalStats, GameTools.statDamage, damageMult);

					GameTools.MultiplyStat(baseStats, GameTools.statHull, defenseMult);
					GameTools.MultiplyStat(baseStats, GameTools.statSails, defenseMult);
					GameTools.MultiplyStat(baseStats, GameTools.statDamage, damageMult);
				}
			}
		}

		// Reactivate the re-saved buffs, forcing them to re-adjust stats
		for (int i = 0; i < local.size; ++i) local[i].OnActivate();

		Buff.notifications = true;
	}

	/// <summary>
	/// Function that uses the ship's steering angle and wheel turning speed to direct the ship towards a target position.
	/// Returns the dot product between the ship's forward direction and the direction to the target.
	/// </summary>

	public float SteerTowards (Vector3 target)
	{
		Vector3 dir = target - position;
		dir.y = 0f;
		dir.Normalize();

		Vector3 myDir = flatForward;
		float angle = Vector3.Angle(myDir, dir);
		float dot = Vector3.Dot(myDir, dir);

		Vector3 myRt = Vector3.Cross(myDir, Vector3.up);

		if (Vector3.Dot(myRt, dir) > 0f) angle = -angle;

		baseSteerPower = Mathf.Clamp(angle / 45f, -1f, 1f);
		return dot;
	}

	/// <summary>
	/// Steer and move towards the target. Returns the flat distance to the target.
	/// </summary>

	public virtual float SteerAndMoveTowards (Vector3 target, bool stopIfClose = false)
	{
		float dot = SteerTowards(target);
		float dist = GameTools.GetFlatDistance(target, position);

		if (dot < 0f)
		{
			bool reef = isReefed || (lastReefedTime + 3f) > Time.time;

			if (reef || GameTools.SampleHeight(position) > -1f)
			{
				baseEnginePower = (reef && Vector3.Dot(flatForward, collisionDirection) > 0f) ? -1f : 0.3f;
			}
			else
			{
				baseEnginePower = stopIfClose ? Mathf.Min(baseEnginePower, 0.3f) : 0.3f;
			}
			brake = false;
		}
		else
		{
			dot = 1f - dot;
			dot *= dot;
			dot *= dot;
			dot = 1f - dot;

			if (stopIfClose)
			{
				if (dist < 4f)
				{
					baseEnginePower = 0f;
					brake = true;
				}
				else
				{
					dist -= 4f;
					baseEnginePower = dot * Mathf.Clamp01(dist * 0.15f);
					brake = false;
				}
			}
			else
			{
				baseEnginePower = 0.3f + 0.7f * dot * (Mathf.Clamp01(dist * 0.15f));
				brake = false;
			}
		}
		return dist;
	}

	static void Merge (System.Collections.Generic.List<NamedInt> list, string statName, int statValue)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			NamedInt ni = list[i];

			if (ni.name == statName)
			{
				ni.value += statValue;
				return;
			}
		}
		list.Add(new NamedInt(statName, statValue));
	}

	public override void AddExplosionForce (float force, Vector3 pos, float forceRadius)
	{
		if (isActive)
		{
			if (MyPlayer.ship == this)
			{
				InputManager.Vibrate(force / 50000f);
			}
			mRb.AddExplosionForce(force, pos, forceRadius);
		}
	}

	void OnClick ()
	{
		if (GameSkill.clickFrame == Time.frameCount) return;
		if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.currentTouchID == -1) return;

		NGUITools.PlaySound(GameAudio.instance.tap);
		if (player != null || !isActive || isQuestUnit || mAI == null) return;

		if (MyPlayer.ownedShip == null && MyPlayer.isObserver)
		{
			var popup = UIGameWindow.popupList;
			popup.Clear();

			if (GameObserver.ship != this)
			{
				popup.AddItem(Localization.Get("Observe"), "Observe");
			}
			else
			{
				popup.AddItem(Localization.Get("Stop observing"), "Stop");
			}

			if (ai.control == GamePlayer.me)
			{
				popup.AddItem(Localization.Get("Release"), "Release");
			}
			else if (ai.control == null && bossTier < 4)
			{
				popup.AddItem(Localization.Get("Control"), "Control");
			}

			EventDelegate.Set(popup.onChange, delegate {

				string val = popup.data as string;

				if (val == "Observe")
				{
					GameObserver.ship = this;
				}
				else if (val == "Stop")
				{
					GameObserver.ship = null;
				}
				else if (val == "Control")
				{
					if (!TNManager.GetServerOption<bool>("freeControl", false))
					{
						int req = 50 + bossTier * 75;
						if (MyPlayer.MeetsTalentRequirement(req))
						{
							ai.control = GamePlayer.me;
						}
						else
						{
							UIStatusBar.Show(Localization.Format("Requires TP", req));
						}
					}
					else ai.control = GamePlayer.me;
				}
				else if (val == "Release")
				{
					ai.control = null;
				}

				NGUITools.PlaySound(GameAudio.instance.tap);
			});

			popup.Show();
			return;
		}

		int playerFaction = MyPlayer.activeFaction;

		if (playerFaction == 0) return;

		if (ai.followTarget == MyPlayer.ownedShip)
		{
			var popup = UIGameWindow.popupList;
			popup.Clear();
			popup.AddItem(Localization.Get("Dismiss"), "Dismiss");

			EventDelegate.Set(popup.onChange, delegate {

				ai.followTarget = null;
				
			});
			popup.Show();
		}
		else if (ai.followTarget != null) return;
		else
		{
			int followerCount = MyPlayer.ownedShip.followerCount;

			if (followerCount > 1)
			{
				UIStatusBar.Show(Localization.Format("Max followers", followerCount));
				return;
			}

			bool war = GameConfig.alwaysAtWar || (GameWorld.region != null && GameWorld.region.isAtWar);

			if (factionID == 0)
			{
				int diplomacy = MyPlayer.ownedShip.GetStat(GameTools.statDiplomacy, true);
				
				if (playerFaction == 2) diplomacy = Mathf.RoundToInt(diplomacy * 1.5f);
				else if (playerFaction == 4) diplomacy = Mathf.RoundToInt(diplomacy * 1.25f);

				// Bosses should not be available for bribe
				if (adversary != 0 || isBoss) return;

				float scale = GameConfig.challengeScale;

				// Diplomacy reduces the bribe price
				float final = xp * 6f * GameTools.GetPriceReduction(diplomacy);

				if (scale > 0.5f) final = Mathf.Lerp(final, final * 10f, (scale * 2f - 1f));
				else if (scale < 0.5f) final = Mathf.Lerp(final * 0.25f, final, scale * 2f);

				int gold = Mathf.RoundToInt(final);
				string goldText = GameTools.FormatGold(gold, false, true);

				var popup = UIGameWindow.popupList;
				popup.Clear();
				popup.AddItem(Localization.Format("Bribe for", goldText), "Hire");

				EventDelegate.Set(popup.onChange, delegate {

					int count = 0;

					for (int i = 0; i < list.size; ++i)
					{
						GameShip ship = list[i];
						if (!ship || ship.factionID == 0 || !ship.isActive) continue;

						// When in wartime, only friendly ships should account towards the ship total
						if (!war || ship.factionID == playerFaction) ++count;
					}

					if (count > 6)
					{
						UIStatusBar.Show(Localization.Format("Max ships", count));
						return;
					}

					if (MyPlayer.Buy(gold))
					{
						ChangeFaction(playerFaction);

						UIProTip.Hide(ProTip.Escort);
						UIProTip.Show(ProTip.Follower);

						NGUITools.PlaySound(GameAudio.instance.buy);
						hudText.AddLocalized("Following" + GameConfig.random.Range(3));
						ai.followTarget = MyPlayer.ownedShip;
						Steam.UnlockAchievement("Hire");
					}
				});
				popup.Show();
			}
			else if (!war || playerFaction == factionID)
			{
				// Ships in combat can't be hired
				if (isInCombat) return;
				int rank = MyPlayer.GetReputationRank(factionID);

				// Can't hire anybody at the lowest rep
				if (rank < 0) return;
				int gold = 0;

				if (MyPlayer.factionID != 6)
				{
					// You can hire ships for free if you're highly ranked in the same faction
					if (rank > 5 || MyPlayer.ownedShip.killCount > 5 || (GamePlayer.me.talentPoints > 25 && GamePlayer.me.specialization == (int)PlayerClass.Spec.Support))
					{
					}
					else
					{
						gold = Mathf.RoundToInt(MyPlayer.GetPriceModifier(factionID) * xp);
					}
				}

				string goldText = GameTools.FormatGold(gold, false, true);

				var popup = UIGameWindow.popupList;
				popup.Clear();
				if (bossTier < 2) popup.AddItem(Localization.Format("Hire for", goldText), "Hire");

				EventDelegate.Set(popup.onChange, delegate { if (MyPlayer.Buy(gold))
				{
					UIProTip.Hide(ProTip.Escort);
					UIProTip.Show(ProTip.Follower);

					NGUITools.PlaySound(GameAudio.instance.buy);
					AddHudText("Following" + GameConfig.random.Range(3));
					ai.followTarget = MyPlayer.ownedShip;
					Steam.UnlockAchievement("Hire");
				}});
				popup.Show();
			}
		}
	}

	/// <summary>
	/// Find the closest ship (of any faction) to this ship.
	/// </summary>

	public GameShip FindClosest (float maxDistance = 100f)
	{
		Vector3 pos = position;
		pos.y = 0f;

		float minDist = maxDistance * maxDistance;
		GameShip closest = null;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip ship = list[i];

			if (ship && ship != this)
			{
				Vector3 p = ship.position;
				p.y = 0f;

				float sq = Vector3.SqrMagnitude(p - pos);

				if (sq < minDist)
				{
					minDist = sq;
					closest = ship;
				}
			}
		}
		return closest;
	}

	/// <summary>
	/// Find the closest ship with the specified reaction towards this ship.
	/// </summary>

	public GameShip FindClosest (Vector3 pos, float maxDistance, GameConfig.Reaction reaction)
	{
		pos.y = 0f;

		float minDist = maxDistance * maxDistance;
		GameShip closest = null;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip ship = list[i];

			if (ship)
			{
				Vector3 p = ship.position;
				p.y = 0f;

				float sq = Vector3.SqrMagnitude(p - pos);

				if (sq < minDist && GameConfig.GetReaction(this, ship) == reaction)
				{
					minDist = sq;
					closest = ship;
				}
			}
		}
		return closest;
	}

	/// <summary>
	/// Directly change the ship's rotation without taking drag into account.
	/// </summary>

	protected override void TurnInPlace (float turn)
	{
		float maxSpeed = stationaryTurning;

		if (dockedTown != null && !isInCombat) maxSpeed *= 4f;

		float visualMax = Mathf.Max(1.5f, 1.2f * scaleMobility);
		if (maxSpeed > visualMax) maxSpeed = visualMax;

		float speed = (maxSpeed != 0f) ? Mathf.Abs(mRb.angularVelocity.y / maxSpeed) : 0f;

		if (dockedTown == null)
		{
			Vector3 windDir;
			float windStrength;

			GameWind.GetAt(transform.position, out windDir, out windStrength, false);

			float wcMin = windCurveMin;
			float angle = Vector3.Angle(flatForward, windDir);
			float val0 = windEffectCurve.Evaluate(angle);

			// The line below normalizes the effect of the wind to the 0-1 range
			float val1 = (wcMin < 1f) ? (val0 - wcMin) / (1f - wcMin) : 1f;

			// Final movement factor that takes all factors into effect: the speed of the ship and how close the ship is to the wind
			speed = Mathf.Max(speed, (1f - GameConfig.minSpeed) * (1f - windStrength * val1));
		}

		turn *= (1f - Mathf.Abs(relativeSpeed)) * Mathf.Lerp(20f, 0f, speed);
		mRb.AddRelativeTorque(0f, turn * mRb.mass, 0f);
	}

	protected override void AwardXPToEnemy (GamePlayer player, float xp, float regionMult)
	{
		float mult = player.GetDamageMultiplier(prefabName);
		if (mult < 1f) xp /= mult;
		base.AwardXPToEnemy(player, xp, regionMult);
	}

	public override void ApplyDirectDamage (GameUnit source, float primary, float secondary, PlayerItem.DamageType type)
	{
		float max = maxHealth;

		if (max > 0f && isActive && primary > 0f)
		{
			// Damage is applied as a negative value
			primary = -primary;
			secondary = -secondary;

			// Adjust the damage
			GameConfig.AdjustDamage(ref primary, ref secondary, source, this, type);

			// Convert the values into percent
			primary /= max;
			secondary /= maxSailHealth;

			// Apply the damage
			float actual = AdjustHP(primary, secondary, source);

			if (actual != primary && !TNServerInstance.isActive)
			{
				GamePlayer.IncreaseInfraction("Active trainer outside of single player");
				return;
			}

			// Nether damage also affects the source
			if (type == PlayerItem.DamageType.Nether)
			{
				if (source != null && primary < 0f)
				{
					GameShip src = source as GameShip;
					source.AdjustHP(-primary * max * 0.4f / source.maxHealth, (src != null) ? (-secondary * maxSailHealth * 0.5f * 0.4f / src.maxSailHealth) : 0f, source);
				}
			}
			if (primary < 0f && this == MyPlayer.ownedShip) UIProTip.Show(ProTip.IdentifyFood);
		}
	}
}
