using UnityEngine;
using TNet;
using StatList = System.Collections.Generic.List<NamedInt>;

/// <summary>
/// Base class of every unit in the world: ships, buildings and towns. It holds the identity, the faction,
/// the health pipeline, the stats, buffs, skill cooldowns and what the unit can currently see.
/// </summary>

public abstract class GameUnit : TNBehaviour
{
	/// <summary>
	/// How the unit shows up on the map.
	/// </summary>

	public enum Visibility
	{
		LineOfSight,
		OnceVisited,
	}

	public delegate void OnKillMsg (string victor, string victim);
	public delegate void OnDamage (float primary, float secondary, uint srcID);
	public delegate void OnSetHP (float old0, float old1, float new0, float new1);

	// How long a unit stays in combat after the last hostile act or sighting.
	const float combatDuration = 5f;

	// How often the sight and weapons range lists get rebuilt.
	const float listUpdateInterval = 0.5f;

	// Shared delay before any skill can be used again after one was.
	const float globalSkillDelay = 1f;

	// Prefab of the floating name tag and HUD text shown above each unit.
	const string hudPrefabPath = "UI/Unit HUD";

	/// <summary>
	/// All enabled units.
	/// </summary>

	static public List<GameUnit> list = new List<GameUnit>();

	/// <summary>
	/// Notification of a unit being killed (used by quests).
	/// </summary>

	static public System.Action<GameUnit> onKill;

	/// <summary>
	/// Optional transform that projectiles and skills aim at.
	/// </summary>

	public Transform aimTarget;

	/// <summary>
	/// Sparks emitted where projectiles hit the unit.
	/// </summary>

	public ParticleSystem hitEffectSystem;

	/// <summary>
	/// Stats the unit always has on top of its base stats.
	/// </summary>

	public StatList innateStats = new StatList();

	/// <summary>
	/// Quest markers don't show up on the map.
	/// </summary>

	public bool isVisibleOnTheMap = true;

	/// <summary>
	/// Final stats: base, equipment, talents and bonuses, without buffs.
	/// </summary>

	[System.NonSerialized] public StatList finalStats = new StatList();

	/// <summary>
	/// Basic stats of the unit, shown as such in the stats window.
	/// </summary>

	[System.NonSerialized] public StatList baseStats = new StatList();

	/// <summary>
	/// Temporary stat changes made by buffs.
	/// </summary>

	[System.NonSerialized] public StatList buffStats = new StatList();

	/// <summary>
	/// Units within sight range, rebuilt periodically.
	/// </summary>

	[System.NonSerialized] public List<GameUnit> sightRangeList = new List<GameUnit>();

	/// <summary>
	/// Units within weapons range, rebuilt periodically.
	/// </summary>

	[System.NonSerialized] public List<GameUnit> weaponsRangeList = new List<GameUnit>();

	/// <summary>
	/// Raised on the killer when it kills another unit.
	/// </summary>

	[System.NonSerialized] public OnKillMsg onKillMsg;

	/// <summary>
	/// Raised when the unit's hit points get adjusted.
	/// </summary>

	[System.NonSerialized] public OnDamage onDamage;

	/// <summary>
	/// Raised whenever the hit points change.
	/// </summary>

	[System.NonSerialized] public OnSetHP onSetHP;

	[System.NonSerialized] public bool enemiesNearby = false;
	[System.NonSerialized] public bool friendsNearby = false;
	[System.NonSerialized] public bool shipNearby = false;
	[System.NonSerialized] public bool isPlayerClose = false;
	[System.NonSerialized] public bool isOtherPlayerClose = false;
	[System.NonSerialized] public bool discoveredByPlayer = false;

	/// <summary>
	/// Friendly units minus hostile ones within sight, counting this unit.
	/// </summary>

	[System.NonSerialized] public float alliedBalanceOfPower = 1f;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected int mKillCount = 0;
	[System.NonSerialized] float mHealth = 1f;
	[System.NonSerialized] float mSecondary = 1f;
	[System.NonSerialized] bool mIsActive = true;
	[System.NonSerialized] int mFaction = 0;
	[System.NonSerialized] Collider[] mCols;
	[System.NonSerialized] DataNode mData = new DataNode("Data");
	[System.NonSerialized] System.Collections.Generic.HashSet<uint> mAttackers = new System.Collections.Generic.HashSet<uint>();
	[System.NonSerialized] uint mLastAttacker = 0;
	[System.NonSerialized] System.Collections.Generic.Dictionary<string, float> mCooldowns = new System.Collections.Generic.Dictionary<string, float>();
	[System.NonSerialized] System.Collections.Generic.Dictionary<string, System.Type> mBuffTypes = new System.Collections.Generic.Dictionary<string, System.Type>();
	[System.NonSerialized] float mGlobalCooldown = 0f;
	[System.NonSerialized] float mNextListUpdate = 0f;
	[System.NonSerialized] bool mHudCreated = false;
	[System.NonSerialized] UIGameUnitHud mHud;

#region Identity

	/// <summary>
	/// Unique identifier of the unit, the same as its TNObject's.
	/// </summary>

	public int id { get { return (int)tno.uid; } }

	/// <summary>
	/// Player controlling this unit, if any. Null for NPCs.
	/// </summary>

	public GamePlayer player { get; set; }

	/// <summary>
	/// Whether this unit is controlled by this client.
	/// </summary>

	public virtual bool isMine { get { return tno.isMine; } }

	/// <summary>
	/// ID of the player that owns this unit.
	/// </summary>

	public virtual int ownerID { get { return tno.ownerID; } }

	/// <summary>
	/// Whether the unit is alive. Setting it to 'false' takes the unit out.
	/// </summary>

	public virtual bool isActive { get { return mIsActive; } set { mIsActive = value; } }

	/// <summary>
	/// Unit's position.
	/// </summary>

	public Vector3 position { get { return (mTrans != null) ? mTrans.position : transform.position; } }

	/// <summary>
	/// Point projectiles and skills should aim at.
	/// </summary>

	public Vector3 aimPosition { get { return (aimTarget != null) ? aimTarget.position : position + new Vector3(0f, 0.25f, 0f); } }

	/// <summary>
	/// All colliders of the unit (its own shots ignore them).
	/// </summary>

	public Collider[] colliders
	{
		get
		{
			if (mCols == null) mCols = GetComponentsInChildren<Collider>();
			return mCols;
		}
	}

	/// <summary>
	/// Faction the unit belongs to.
	/// </summary>

	public int factionID
	{
		get
		{
			return mFaction;
		}
		set
		{
			if (mFaction != value)
			{
				mFaction = value;
				OnFactionChanged();
			}
		}
	}

	/// <summary>
	/// Notification of the faction having changed.
	/// </summary>

	protected virtual void OnFactionChanged () { }

	/// <summary>
	/// Change the unit's faction on all clients.
	/// </summary>

	public void ChangeFaction (int id) { tno.Send("OnFaction", Target.AllSaved, id); }

	[RFC] protected virtual void OnFaction (int id) { factionID = id; }

	/// <summary>
	/// Rename the unit on all clients.
	/// </summary>

	public void Rename (string newName) { tno.Send("OnRename", Target.AllSaved, newName); }

	[RFC] protected void OnRename (string newName)
	{
		name = newName;
		if (mHud != null) mHud.UpdateNameTag();
	}

	/// <summary>
	/// Retrieve a value from the unit's synchronized data.
	/// </summary>

	public T Get<T> (string key) { return mData.GetChild<T>(key); }

	/// <summary>
	/// Set a value in the unit's synchronized data on all clients.
	/// </summary>

	public void Set (string key, object val) { tno.Send("OnSetData", Target.AllSaved, key, val); }

	[RFC] protected void OnSetData (string key, object val) { mData.SetChild(key, val); }

	/// <summary>
	/// Find a unit by its name.
	/// </summary>

	static public GameUnit Find (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < list.size; ++i)
			if (list.buffer[i].name == name) return list.buffer[i];
		return null;
	}

	/// <summary>
	/// Find a unit by its ID (-1 and 0 mean none).
	/// </summary>

	static public GameUnit Find (int id) { return (id > 0) ? Find((uint)id) : null; }

	/// <summary>
	/// Find a unit by its TNObject ID.
	/// </summary>

	static public GameUnit Find (uint uid)
	{
		if (uid == 0) return null;

		for (int i = 0; i < list.size; ++i)
			if (list.buffer[i].tno.uid == uid) return list.buffer[i];
		return null;
	}

	/// <summary>
	/// Add the specified attachable script if it's not present yet, and associate it with the item.
	/// </summary>

	public Attachable Attach (System.Type type, PlayerItem item, ref bool changed)
	{
		var att = GetComponent(type) as Attachable;

		if (att == null)
		{
			att = gameObject.AddComponent(type) as Attachable;
			changed = true;
		}

		if (att != null && att.item != item)
		{
			att.item = item;
			changed = true;
		}
		return att;
	}
#endregion
#region Health

	/// <summary>
	/// Primary health (hull), 0 to 1.
	/// </summary>

	public float health { get { return mHealth; } set { mHealth = value; } }

	/// <summary>
	/// Secondary health (sails or construction), 0 to 1.
	/// </summary>

	public float secondaryHealth { get { return mSecondary; } set { mSecondary = value; } }

	/// <summary>
	/// Maximum hit points, from the hull stat.
	/// </summary>

	public virtual float maxHealth { get { return GameTools.HullToHealth(GetStat(GameTools.statHull)); } }

	/// <summary>
	/// Maximum damage, from the damage stat.
	/// </summary>

	public virtual float maxDamage { get { return GetStat(GameTools.statDamage); } }

	/// <summary>
	/// Maximum support value, from the diplomacy stat.
	/// </summary>

	public virtual float maxSupport { get { return GetStat(GameTools.statDiplomacy); } }

	/// <summary>
	/// Whether the unit can currently be attacked.
	/// </summary>

	public virtual bool canBeAttacked { get { return isActive; } }

	// A change counts on the client that owns its source, or the unit's own client when there is no source.
	// Projectiles fly on every client, so this keeps each hit from being counted more than once.
	bool CountsHere (GameUnit source) { return (source != null) ? source.isMine : isMine; }

	/// <summary>
	/// Adjust the hit points by the specified fractions (negative is damage). A heal can't lift health above the threshold.
	/// Returns the amount that was asked for.
	/// </summary>

	public virtual float AdjustHP (float primary, float secondary = 0f, GameUnit source = null, float threshold = 1f)
	{
		if (!CountsHere(source)) return primary;

		if (source != null && source != this && (primary < 0f || secondary < 0f)) source.PlaceInCombat();

		uint src = (source != null) ? source.tno.uid : 0;
		if (isMine) AdjustRFC(primary, secondary, src, threshold);
		else tno.Send("AdjustRFC", ownerID, primary, secondary, src, threshold);
		return primary;
	}

	/// <summary>
	/// Hit point adjustment, run by the unit's owner.
	/// </summary>

	[RFC(21)]
	protected virtual void AdjustRFC (float primary, float secondary, uint srcID, float threshold)
	{
		if (primary > 0f && health + primary > threshold) primary = Mathf.Max(0f, threshold - health);
		if (secondary > 0f && secondaryHealth + secondary > threshold) secondary = Mathf.Max(0f, threshold - secondaryHealth);

		if (primary < 0f || secondary < 0f)
		{
			if (srcID != 0 && srcID != tno.uid)
			{
				mAttackers.Add(srcID);
				mLastAttacker = srcID;
			}
			PlaceInCombat();
		}

		if (onDamage != null) onDamage(primary, secondary, srcID);
		if (primary != 0f) ShowDamage(primary * maxHealth);
		OnAdjustHP(primary, secondary);
	}

	/// <summary>
	/// Apply the hit point change.
	/// </summary>

	protected virtual void OnAdjustHP (float primary, float secondary)
	{
		float old0 = health;
		float old1 = secondaryHealth;
		SetHP(old0, old1, Mathf.Clamp01(old0 + primary), Mathf.Clamp01(old1 + secondary), primary, secondary);
	}

	/// <summary>
	/// Set the new hit points, inform the listeners and the other clients, and credit the kill.
	/// </summary>

	protected void SetHP (float old0, float old1, float new0, float new1, float primary, float secondary)
	{
		mHealth = new0;
		mSecondary = new1;
		if (onSetHP != null) onSetHP(old0, old1, new0, new1);
		tno.Send(17, Target.OthersSaved, new0, new1);

		if (old0 > 0f && new0 == 0f)
		{
			GameUnit killer = Find(mLastAttacker);
			if (killer != null) killer.tno.Send("OnKillCredit", Target.All, name);
		}
	}

	/// <summary>
	/// Hit points sent by the unit's owner.
	/// </summary>

	[RFC(17)]
	protected virtual void OnSyncHP (float primary, float secondary)
	{
		float old0 = health;
		float old1 = secondaryHealth;
		mHealth = primary;
		mSecondary = secondary;
		if (onSetHP != null) onSetHP(old0, old1, primary, secondary);
	}

	/// <summary>
	/// Show a floating number for the change in hit points.
	/// </summary>

	public void ShowDamage (float amount)
	{
		HUDText hud = hudText;
		if (hud == null || !HUDTextConfig.showDamage) return;
		int val = Mathf.RoundToInt(amount);
		if (val < 0) hud.Add(val, Color.red, 0f);
		else if (val > 0) hud.Add("+" + val, Color.green, 0f);
	}

	/// <summary>
	/// Apply damage given in absolute positive values. It goes through the damage adjustments (armor, resistances).
	/// </summary>

	public virtual void ApplyDirectDamage (GameUnit source, float primary, float secondary, PlayerItem.DamageType type)
	{
		float max = maxHealth;

		if (max > 0f && isActive && primary > 0f)
		{
			primary = -primary;
			secondary = -secondary;
			GameConfig.AdjustDamage(ref primary, ref secondary, source, this, type);
			AdjustHP(primary / max, secondary / max, source);
		}
	}

	/// <summary>
	/// Whether the specified source is allowed to damage this unit. Players can't fight white-flagged players outside of forced PvP.
	/// </summary>

	public bool CanApplyDamageFrom (GameUnit source, bool checkReaction = true)
	{
		if (!canBeAttacked) return false;
		if (source == null || source == this) return true;

		if (player != null && source.player != null && !GameZone.isForcedPvP &&
			(HasBuff<BuffWhiteFlag>() || source.HasBuff<BuffWhiteFlag>())) return false;

		return !checkReaction || GameConfig.GetReaction(source, this) == GameConfig.Reaction.Hostile;
	}

	/// <summary>
	/// Whether the specified unit can repair this one.
	/// </summary>

	public virtual bool CanBeRepairedBy (GameUnit unit) { return !isInCombat && (health < 1f || secondaryHealth < 1f); }

	/// <summary>
	/// Whether the unit can repair itself.
	/// </summary>

	public bool canRepairSelf { get { return CanBeRepairedBy(this); } }

	/// <summary>
	/// One tick of repairs done by the specified unit.
	/// </summary>

	public virtual void RepairTick (GameUnit source) { AdjustHP(0.04f, 0.04f, source); }
#endregion
#region Kills and XP

	/// <summary>
	/// Number of kills.
	/// </summary>

	public int killCount { get { return mKillCount; } set { mKillCount = value; } }

	/// <summary>
	/// Reset the number of kills.
	/// </summary>

	public void ResetKillCount () { mKillCount = 0; }

	[RFC] protected void OnKillCredit (string victim)
	{
		++mKillCount;
		OnKillNotification();
		if (onKillMsg != null) onKillMsg(name, victim);
	}

	/// <summary>
	/// Notification of this unit having killed another.
	/// </summary>

	protected virtual void OnKillNotification () { }

	/// <summary>
	/// How much XP this unit is worth when killed (a tenth of its hull and damage stats).
	/// </summary>

	public virtual float xp { get { return (GetStat(GameTools.statHull) + GetStat(GameTools.statDamage)) * 0.1f; } }

	/// <summary>
	/// Award the unit's XP to every enemy player who damaged it.
	/// </summary>

	protected virtual void AwardXP ()
	{
		AwardXPToEnemies(xp, 0f);
		mAttackers.Clear();
	}

	/// <summary>
	/// Award the specified XP, raised by the bonus fraction, to every enemy player who damaged this unit.
	/// </summary>

	public void AwardXPToEnemies (float xp, float bonus)
	{
		if (xp <= 0f) return;
		var players = new System.Collections.Generic.HashSet<GamePlayer>();

		foreach (uint uid in mAttackers)
		{
			GameUnit unit = Find(uid);
			if (unit == null) continue;

			GamePlayer p = unit.player;
			if (p == null || !players.Add(p)) continue;

			if (GameConfig.GetReaction(unit, this) == GameConfig.Reaction.Hostile)
				AwardXPToEnemy(p, AdjustAwardedXP(p, xp * (1f + bonus)), GameZone.rewardMultiplier);
		}
	}

	/// <summary>
	/// Adjust the XP awarded to the specified player.
	/// </summary>

	protected virtual float AdjustAwardedXP (GamePlayer receiver, float xp) { return xp; }

	/// <summary>
	/// Give XP to the specified enemy player.
	/// </summary>

	protected virtual void AwardXPToEnemy (GamePlayer player, float xp, float regionMult) { player.AwardXP(xp * regionMult, "Combat"); }
#endregion
#region Stats

	/// <summary>
	/// Value of the specified stat, with or without the buffs.
	/// </summary>

	public int GetStat (string statName, bool withBuffs = true)
	{
		int val = GameTools.GetStat(finalStats, statName);
		if (withBuffs) val += GameTools.GetStat(buffStats, statName);
		return val;
	}

	/// <summary>
	/// Temporarily adjust the stat (used by buffs).
	/// </summary>

	public void AdjustStat (string statName, int delta) { GameTools.AddStat(buffStats, statName, delta); }

	/// <summary>
	/// Adjust the base stat.
	/// </summary>

	public void AdjustBaseStat (string statName, int delta)
	{
		GameTools.AddStat(baseStats, statName, delta);
		GameTools.AddStat(finalStats, statName, delta);
	}

	/// <summary>
	/// Set the stat's value.
	/// </summary>

	public void SetStat (string statName, int val)
	{
		GameTools.SetStat(baseStats, statName, val);
		GameTools.SetStat(finalStats, statName, val);
	}

	/// <summary>
	/// Chance of a critical hit (100 crit points give 5%, and each kill up to 10 counts as a point, as the stats window shows).
	/// </summary>

	public float critChance { get { return (GetStat(GameTools.statCrit) + Mathf.Min(10, killCount)) * 0.0005f; } }

	/// <summary>
	/// Roll for a critical hit.
	/// </summary>

	public bool doCrit { get { return Random.value < critChance; } }

	/// <summary>
	/// Type of damage dealt by the unit's ammunition.
	/// </summary>

	public PlayerItem.DamageType damageType
	{
		get
		{
			if (GetStat(GameTools.statHeat) > 0) return PlayerItem.DamageType.Heat;
			if (GetStat(GameTools.statCold) > 0) return PlayerItem.DamageType.Cold;
			if (GetStat(GameTools.statAcid) > 0) return PlayerItem.DamageType.Acid;
			if (GetStat(GameTools.statEle) > 0) return PlayerItem.DamageType.Electricity;
			if (GetStat(GameTools.statNether) > 0) return PlayerItem.DamageType.Nether;
			return PlayerItem.DamageType.Direct;
		}
	}

	/// <summary>
	/// Boss tier of this unit.
	/// </summary>

	public virtual int bossTier { get { return 0; } }

	/// <summary>
	/// Whether the unit is a boss.
	/// </summary>

	public virtual bool isBoss { get { return bossTier > 0; } }

	/// <summary>
	/// Strength of the talent (talents are stored as stats). A specialization talent only works for players of that specialization.
	/// </summary>

	public float GetTalentStrength (string talent, int spec = -1)
	{
		if (spec >= 0 && (player == null || player.specialization != spec)) return 0f;
		return GameConfig.GetTalentStrength(talent, GetStat(talent));
	}

	/// <summary>
	/// Strength and duration of the talent. Returns whether the unit has it.
	/// </summary>

	public bool GetTalentData (string talent, out float strength, out float duration)
	{
		int points = GetStat(talent);
		strength = GameConfig.GetTalentStrength(talent, points);
		duration = GameConfig.GetTalentDuration(talent, points);
		return points > 0;
	}
#endregion
#region Buffs and skills

	/// <summary>
	/// Remember the buff's type so that it can be removed by name.
	/// </summary>

	public void RegisterBuff (System.Type type) { mBuffTypes[type.ToString()] = type; }

	/// <summary>
	/// Whether the unit has the specified buff.
	/// </summary>

	public bool HasBuff<T> () where T : Buff { return GetComponent<T>() != null; }

	/// <summary>
	/// Get the specified buff, optionally adding it.
	/// </summary>

	public T GetBuff<T> (bool create = false) where T : Buff
	{
		T b = GetComponent<T>();
		if (b == null && create) b = gameObject.AddComponent<T>();
		return b;
	}

	/// <summary>
	/// Add or refresh the specified buff on all clients.
	/// </summary>

	public void AddBuff (string type, float strength, float duration, GameUnit source)
	{
		if (CountsHere(source)) tno.Send("OnAddBuff", Target.All, type, strength, duration, (source != null) ? source.tno.uid : 0u);
	}

	/// <summary>
	/// Add or refresh the specified buff on all clients.
	/// </summary>

	public void AddBuff (string type, float duration, GameUnit source) { AddBuff(type, 1f, duration, source); }

	[RFC] protected void OnAddBuff (string typeName, float strength, float duration, uint source)
	{
		System.Type type = GlobalManager.GetType(typeName);
		if (type == null) return;

		Buff b = GetComponent(type) as Buff;
		if (b == null) b = gameObject.AddComponent(type) as Buff;
		if (b != null) b.Refresh(strength, duration, source);
	}

	/// <summary>
	/// Remove the buff of the specified type.
	/// </summary>

	public void RemoveBuff (string typeName)
	{
		System.Type type;
		if (!mBuffTypes.TryGetValue(typeName, out type)) type = GlobalManager.GetType(typeName);

		if (type != null)
		{
			Component c = GetComponent(type);
			if (c != null) Destroy(c);
		}
	}

	/// <summary>
	/// Remove all buffs on all clients.
	/// </summary>

	public void RemoveAllBuffs () { tno.Send("OnRemoveAllBuffs", Target.All); }

	[RFC] protected void OnRemoveAllBuffs ()
	{
		Buff[] buffs = GetComponents<Buff>();
		foreach (Buff b in buffs) Destroy(b);
	}

	/// <summary>
	/// Get or add the damage-over-time debuff of the specified type.
	/// </summary>

	public DebuffDOT AddAoE (PlayerItem.DamageType type)
	{
		DebuffDOT[] dots = GetComponents<DebuffDOT>();
		foreach (DebuffDOT d in dots) if (d.damageType == type) return d;

		DebuffDOT dot = gameObject.AddComponent<DebuffDOT>();
		dot.damageType = type;
		return dot;
	}

	/// <summary>
	/// Remaining cooldown of the specified skill.
	/// </summary>

	public float GetSkillCooldown (string skillName)
	{
		float end;
		return mCooldowns.TryGetValue(skillName, out end) ? Mathf.Max(0f, end - Time.time) : 0f;
	}

	/// <summary>
	/// Start the skill's cooldown, along with the shared one.
	/// </summary>

	public void SetSkillCooldown (string skillName, float cooldown)
	{
		mCooldowns[skillName] = Time.time + cooldown;
		mGlobalCooldown = Time.time + globalSkillDelay;
	}

	/// <summary>
	/// Remaining shared cooldown of all skills.
	/// </summary>

	public float globalCooldown { get { return Mathf.Max(0f, mGlobalCooldown - Time.time); } }
#endregion
#region Awareness

	/// <summary>
	/// How far the unit can see (20).
	/// </summary>

	public virtual float sightRange { get { return 20f; } }

	/// <summary>
	/// Multiplies how far away others notice this unit.
	/// </summary>

	public virtual float aggroFactor { get { return 1f; } }

	/// <summary>
	/// Reach of the unit's guns.
	/// </summary>

	public float weaponsRange
	{
		get
		{
			GunnerCrew gc = GetComponent<GunnerCrew>();
			return (gc != null) ? gc.maxRange : 0f;
		}
	}

	/// <summary>
	/// Whether the unit sees through fog and invisibility.
	/// </summary>

	public bool hasTrueSight { get { return HasBuff<BuffSight>(); } }

	/// <summary>
	/// Whether the unit is in combat. It lasts a few seconds after the last hostile act or sighting.
	/// </summary>

	public bool isInCombat
	{
		get
		{
			return HasBuff<BuffInCombat>();
		}
		set
		{
			if (value) GetBuff<BuffInCombat>(true).Refresh(1f, combatDuration, (GameUnit)null);
			else RemoveBuff(typeof(BuffInCombat).ToString());
		}
	}

	/// <summary>
	/// Mark the unit as being in combat.
	/// </summary>

	protected virtual void PlaceInCombat () { isInCombat = true; }

	/// <summary>
	/// Rebuild the lists of units within sight and weapons range.
	/// </summary>

	void UpdateLists ()
	{
		mNextListUpdate = Time.time + listUpdateInterval;
		sightRangeList.Clear();
		weaponsRangeList.Clear();

		bool enemies = false, friends = false, ships = false, players = false, others = false, hostileInRange = false;
		float balance = 1f;
		float sight = sightRange;
		float weapons = weaponsRange;
		Vector3 pos = position;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit u = list.buffer[i];
			if (u == this || !u.isActive) continue;

			Vector3 diff = u.position - pos;
			diff.y = 0f;
			float dist = diff.magnitude;
			bool hostile = GameConfig.GetReaction(this, u) == GameConfig.Reaction.Hostile;

			if (dist <= weapons)
			{
				weaponsRangeList.Add(u);
				if (u is GameShip) ships = true;
				if (hostile && u.canBeAttacked) hostileInRange = true;
			}

			if (dist <= sight * u.aggroFactor)
			{
				sightRangeList.Add(u);

				if (hostile)
				{
					enemies = true;
					balance -= 1f;
				}
				else
				{
					friends = true;
					balance += 1f;
				}

				if (u.player != null)
				{
					players = true;
					if (u.player != player) others = true;
				}
			}
		}

		enemiesNearby = enemies;
		friendsNearby = friends;
		shipNearby = ships;
		isPlayerClose = players;
		isOtherPlayerClose = others;
		alliedBalanceOfPower = balance;
		if (players) discoveredByPlayer = true;
		if (hostileInRange && isActive) PlaceInCombat();
	}

	/// <summary>
	/// Find the best unit within the cone in front of the unit that matches the filter.
	/// </summary>

	public GameUnit GetNearbyUnit (Vector3 dir, float maxAngle, float maxRange, GameTarget.Snapping filter)
	{
		GameUnit best = null;
		float bestScore = float.MaxValue;
		Vector3 pos = position;
		dir.y = 0f;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit u = list.buffer[i];
			if (u == this || !u.isActive) continue;

			GameTarget.Snapping kind = (u is GameShip) ? GameTarget.Snapping.Ship : GameTarget.Snapping.Building;
			if ((filter & kind) == 0) continue;

			bool hostile = GameConfig.GetReaction(this, u) == GameConfig.Reaction.Hostile;
			if (hostile ? ((filter & GameTarget.Snapping.Hostile) == 0 || !u.canBeAttacked) : (filter & GameTarget.Snapping.Friendly) == 0) continue;

			Vector3 diff = u.position - pos;
			diff.y = 0f;
			float dist = diff.magnitude;
			if (dist > maxRange) continue;

			float angle = Vector3.Angle(dir, diff);
			if (angle > maxAngle) continue;

			float score = angle / Mathf.Max(maxAngle, 1f) + dist / Mathf.Max(maxRange, 1f);

			if (score < bestScore)
			{
				bestScore = score;
				best = u;
			}
		}
		return best;
	}
#endregion
#region Quests, map and HUD

	/// <summary>
	/// Whether the local player has a quest targeting this unit.
	/// </summary>

	public bool isMyQuestUnit { get { return MyPlayer.GetQuest<Quest>(name) != null; } }

	/// <summary>
	/// Whether this unit is the target of a quest.
	/// </summary>

	public bool isQuestUnit { get { return isMyQuestUnit; } }

	/// <summary>
	/// Quest units that no player has come close to yet.
	/// </summary>

	public bool isUndiscoveredQuestUnit { get { return !discoveredByPlayer && isQuestUnit; } }

	/// <summary>
	/// Type of the unit, shown in its tooltip.
	/// </summary>

	public virtual string unitType { get { return "Unit"; } }

	/// <summary>
	/// Name of the icon used on the map.
	/// </summary>

	public virtual string mapIcon { get { return "Blip"; } }

	/// <summary>
	/// Visibility on the map.
	/// </summary>

	public virtual Visibility mapVisibility { get { return Visibility.LineOfSight; } }

	/// <summary>
	/// Floating text shown above the unit, if it has a HUD.
	/// </summary>

	public HUDText hudText { get { return (mHud != null) ? mHud.hudText : null; } }

	/// <summary>
	/// Show floating text above the unit on all clients.
	/// </summary>

	public void AddHudText (string text, Color color, float duration = 2f, bool localize = true)
	{
		tno.Send("OnHudText", Target.All, text, color, duration, localize);
	}

	/// <summary>
	/// Show floating white text above the unit on all clients.
	/// </summary>

	public void AddHudText (string text) { AddHudText(text, Color.white); }

	[RFC] protected void OnHudText (string text, Color color, float duration, bool localize)
	{
		HUDText hud = hudText;
		if (hud != null) hud.Add(localize ? Localization.Get(text) : text, color, duration);
	}

	/// <summary>
	/// Create the unit's name tag and HUD text under the HUD root.
	/// </summary>

	void CreateHud ()
	{
		mHudCreated = true;
		GameObject prefab = Resources.Load<GameObject>(hudPrefabPath);
		if (prefab == null) return;

		GameObject go = NGUITools.AddChild(UIHudRoot.root, prefab);
		mHud = go.GetComponent<UIGameUnitHud>();
		mHud.unit = this;
		UIFollowTarget follow = go.GetComponent<UIFollowTarget>();
		if (follow != null) follow.target = (aimTarget != null) ? aimTarget : mTrans;
	}
#endregion
#region Lifecycle

	protected virtual void Awake () { mTrans = transform; }

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
		if (!mHudCreated && UIHudRoot.root != null) CreateHud();
	}

	protected virtual void OnDisable ()
	{
		list.Remove(this);

		if (mHud != null)
		{
			Destroy(mHud.gameObject);
			mHud = null;
			mHudCreated = false;
		}
	}

	protected virtual void Update ()
	{
		if (!mHudCreated && UIHudRoot.root != null) CreateHud();
		if (mNextListUpdate < Time.time) UpdateLists();
	}
#endregion
}
