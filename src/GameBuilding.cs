using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// Structures that belong to towns.
/// </summary>

public class GameBuilding : GameUnit
{
	static Shader mShader0;

	static Shader mShader1;

	// Buildings in the list
	static public List<GameBuilding> list = new List<GameBuilding>();

	// Required overrides
	public override bool isActive { get { return secondaryHealth == 1f && health > 0f; } }
	public override Visibility mapVisibility { get { return Visibility.OnceVisited; } }
	public override string mapIcon {  get { return "Map Icon - House"; } }
	public override string unitType { get { return "Structure"; } }

	[System.NonSerialized]
	Material mMat;
	[System.NonSerialized]
	float mConstruction = 0f;
	[System.NonSerialized]
	bool mCreated = false;
	[System.NonSerialized]
	float mHeight = 1f;

	// Main renderer .Used for faction colors. If not set, will grab one in the start.
	public Renderer mainRenderer;

	// Effect spawned when the building gets knocked down
	public GameObject explosion;

	// Color of the team playing for this faction
	Color factionColor { get { return GameConfig.GetFactionColor(factionID); } }

	/// <summary>
	/// Whether this building should be considered by NPCs.
	/// </summary>

	public virtual bool ignoredByAI { get { return false; } }

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		// Can't repair buildings if we're in combat
		if (enemiesNearby || isInCombat) return false;

		if (secondaryHealth < 1f)
		{
			// Only reparable by allies
			if (GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile) return false;

			// If health is dangerously low, repairs become more expensive
			if (secondaryHealth < 0.35f)
			{
				int cost = Mathf.RoundToInt(1f * GameZone.itemCostMultiplier);
				return (unit.player == null || unit.player.HasResource("stone", cost));
			}
			return true;
		}

		if (health < 1f || secondaryHealth < 1f)
		{
			// Only reparable by allies
			if (GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile) return false;

			// If health is dangerously low, repairs become more expensive
			if (health < 0.5f)
			{
				int cost = Mathf.RoundToInt(1f * GameZone.itemCostMultiplier);
				return (unit.player == null || unit.player.HasResource("stone", cost));
			}
			return true;
		}
		return false;
	}

	public override void RepairTick (GameUnit source)
	{
		if (health < 0.5f || secondaryHealth < 0.35f)
		{
			if (MyPlayer.ownedShip == source)
			{
				int cost = Mathf.RoundToInt(SkillRepair.resourceRequirement);
				if (MyPlayer.ModifyResource("stone", -cost) < cost)
					source.hudText.Add(Localization.Format("Need resource", GameTools.GetResourceSymbol("stone")), Color.yellow, 0f);
			}
		}
		AdjustHP(0.04f, 0.04f, source, 1f);
	}

	/// <summary>
	/// Called when this unit's faction changes.
	/// </summary>
	[RFC]
	protected override void OnFaction (int id)
	{
		factionID = id;
		TweenColor.Begin(mainRenderer != null ? mainRenderer.gameObject : gameObject, 1f, factionColor);
	}

	/// <summary>
	/// Keep track of buildings.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		list.Remove(this);
	}

	/// <summary>
	/// Unfortunately buildings get initialized too early and levelRef stats get lost,
	/// plus, we need to wait until the scenario data arrives, thus there is this flickering.
	/// Wait until we've joined a channel before changing initial stats. This way we can get
	/// the zone data in advance.
	/// </summary>

	IEnumerator SetProperStats ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		SetInitialStats();
	}

	/// <summary>
	/// Cache some values.
	/// </summary>

	protected virtual void Start ()
	{
		StartCoroutine("SetProperStats");

		if (mFlattenNeeded && GameZone.isReady)
			FlattenTerrain();

		if (mShader0 == null) mShader0 = Shader.Find("Windward/Diffuse Bump AO2");
		if (mShader1 == null) mShader1 = Shader.Find("Windward/Under Construction Bump AO2");
		mConstruction = secondaryHealth;

		if (mainRenderer == null)
			mainRenderer = GetComponentInChildren<MeshRenderer>();

		if (mainRenderer != null)
		{
			mainRenderer.gameObject.layer = 0;
			mHeight = mainRenderer.bounds.max.y - transform.position.y;
			mMat = mainRenderer.material;
			if (mMat != null)
			{
				mMat.color = factionColor;
			}
			Update();
		}

		if (!mCreated) StartCoroutine("SelfConstruct");
	}

	protected IEnumerator SelfConstruct ()
	{
		while (!mCreated)
		{
			yield return new WaitForSeconds(0.5f);

			if (TNManager.isJoiningChannel) continue;

			if (tno.isMine)
			{
				if (secondaryHealth == 1f)
				{
					mCreated = true;
					tno.Send("MarkCR", Target.OthersSaved);
					break;
				}
				else if (!isInCombat) AdjustHP(0f, 0.02f);
			}
		}
	}

	[RFC]
	protected void MarkCR () { mCreated = true; }

	/// <summary>
	/// Update our color.
	/// </summary>

	protected override void Update ()
	{
		base.Update();

		if (mMat != null)
		{
			mConstruction = Mathf.Lerp(mConstruction, secondaryHealth, Time.deltaTime * 5f);
			if (mConstruction > 0.99f && secondaryHealth == 1f) mConstruction = 1f;

			if (mConstruction < 1f)
			{
				if (mMat.shader != mShader1) mMat.shader = mShader1;
			}
			else if (mMat.shader != mShader0) mMat.shader = mShader0;

			if (mMat.shader == mShader1) mMat.SetFloat("_Height", mConstruction * mHeight);
		}
	}

	/// <summary>
	/// Change the color to the faction color when the faction changes.
	/// Again a workaround: buildings get created with a faction of 0.
	/// </summary>

	protected override void OnFactionChanged () { TweenColor.Begin(gameObject, TNManager.isJoiningChannel ? 0f : 1f, factionColor); }

	/// <summary>
	/// Create a building with the specified parameters.
	/// </summary>

	static public void Create (string prefab, Vector3 pos, float angle, float radius, float border, int factionID, float construction = 0f)
	{
		TNManager.CreateEx(14, true, prefab, pos, angle, radius, border, factionID, construction);
	}

	// Flatten the terrain only after the final step below.
	[System.NonSerialized]
	bool mFlattenNeeded = false;
	[System.NonSerialized]
	Vector3 mFlattenPos;
	[System.NonSerialized]
	float mFlattenRadius;
	[System.NonSerialized]
	float mFlattenBorder;
	[System.NonSerialized]
	float mFlattenHeight;

	public void FlattenTerrain ()
	{
		if (mFlattenNeeded)
		{
			mFlattenNeeded = false;
			ZoneCreator.FlattenTerrain(mFlattenPos, mFlattenRadius, mFlattenBorder, mFlattenHeight);
		}
	}

	/// <summary>
	/// Instantiate the buildings on all clients.
	/// </summary>

	[RCC(14)] static GameObject OnCreateBuilding (GameObject prefab, Vector3 pos, float angle, float radius, float border, int factionID, float construction)
	{
		var go = GameRoot.AddChild(prefab, pos, Quaternion.Euler(0f, angle, 0f));
		go.name = Localization.Get(prefab.name);
		var b = go.GetComponent<GameBuilding>();

		PlaceTrees.Invalidate(pos, radius + border);

		if (radius > 0f || border > 0f)
		{
			b.mFlattenNeeded = true;
			b.mFlattenPos = pos;
			b.mFlattenRadius = radius;
			b.mFlattenBorder = border;
			b.mFlattenHeight = pos.y;
		}

		// This isn't a good thing, but existing buildings need to check for more sufficient space
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			var t = GameTown.list[i];
			if (t) t.InvalidateSpots();
		}

		if (b != null)
		{
			b.factionID = factionID;
			b.secondaryHealth = construction;
			b.health = 1f;
		}
		return go;
	}

	/// <summary>
	/// Set the appropriate initial stats. Can be overwritten for per-building adjustments.
	/// </summary>

	protected virtual void SetInitialStats ()
	{
		int level = GameZone.challengeLevel;
		int mul = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(level));
		AdjustBaseStat(GameTools.statHull, mul * 4);
		AdjustBaseStat(GameTools.statArmor, mul);
	}

	/// <summary>
	/// Buildings should never exceed one health point.
	/// </summary>

	protected override void OnAdjustHP (float primary, float secondary)
	{
		if (primary == 0f && secondary == 0f) return;
		if (secondaryHealth < 1f && primary < 0f) return;
		if (primary < 0f && !canBeAttacked) return;

		float oldH = health;
		float oldS = secondaryHealth;

		float newH = Mathf.Clamp01(oldH + primary);
		float newS = Mathf.Clamp01(oldS + secondary);

		SetHP(oldH, oldS, newH, newS, primary, secondary);

		if (tno.isMine)
		{
			// Buildings can't be fully destroyed (respawning it would get complicated, so no)
			if (oldH != newH || oldS != newS)
			{
				if (newH == 0f && newS == 1f)
				{
					// Prevent us from self-targeting
					if (MyPlayer.target == this) MyPlayer.target = null;

					// Restore health, but knock the construction back down
					health = 1f;
					secondaryHealth = 0.35f;
					tno.Send(17, Target.OthersSaved, health, secondaryHealth);
					tno.Send("CreateExplosion", Target.All);

					AwardXP();
					RemoveAllBuffs();
					ResetKillCount();
				}
			}
		}
	}

	/// <summary>
	/// Explode, creating smoke.
	/// </summary>

	[RFC]
	protected void CreateExplosion ()
	{
		// Prevent us from self-targeting
		if (MyPlayer.target == this) MyPlayer.target = null;

		if (explosion != null)
		{
			var go = Drararix.DynamicRoot.Create(explosion, transform.position, transform.rotation, false);
			GameObject.Destroy(go, 4f);
		}
	}

	/// <summary>
	/// Apply damage.
	/// </summary>

	public override void ApplyDirectDamage (GameUnit source, float primary, float secondary, PlayerItem.DamageType type)
	{
		primary = -primary;
		var max = maxHealth;

		if (max > 0f && isActive && primary < 0f && secondaryHealth == 1f)
		{
			GameConfig.AdjustDamage(ref primary, source, this, type);

			AdjustHP(primary / max, 0f, source);

			if (type == PlayerItem.DamageType.Nether && source != null && primary < 0f)
			{
				var ship = source as GameShip;
				source.AdjustHP(-primary * 0.4f / source.maxHealth, ship != null ? secondary * 0.5f * 0.4f / ship.maxSailHealth : 0f, source);
			}
		}
	}
}
