using System;
using System.IO;
using UnityEngine;
using TNet;

/// <summary>
/// Game Configuration class that handles fetching various random params out of the config file.
/// </summary>

public class GameConfig : TNBehaviour
{
    static public GameConfig instance;

    /// <summary>
    /// If set, this generated paint will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGeneratePaint;

    /// <summary>
    /// If set, this generated dye will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateDye;

    /// <summary>
    /// If set, this generated symbol will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateSymbol;

    /// <summary>
    /// If set, this generated quest will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateQuest;

    /// <summary>
    /// If set, this generated special item will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateSpecial;

    /// <summary>
    /// If set, this generated tool will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateTool;

    /// <summary>
    /// If set, this generated hull will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateHull;

    /// <summary>
    /// If set, this generated sails will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateSails;

    /// <summary>
    /// If set, this generated cannons will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateCannons;

    /// <summary>
    /// If set, this generated ammo will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateAmmo;

    /// <summary>
    /// If set, this generated crew will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateCrew;

    /// <summary>
    /// If set, this generated captain will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateCaptain;

    /// <summary>
    /// If set, this generated specialist will be modified by the callback.
    /// </summary>

    static public GenerateDelegate onGenerateSpecialist;

    static System.Collections.Generic.Dictionary<int, Color> mFactionColors = new System.Collections.Generic.Dictionary<int, Color>();
    static System.Collections.Generic.Dictionary<string, int> mResourcePrices = new System.Collections.Generic.Dictionary<string, int>();
    static System.Collections.Generic.Dictionary<int, DamageConfig> mDmgConfig = new System.Collections.Generic.Dictionary<int, DamageConfig>();

    static TNet.DataNode mTownProduction;
    static List<string> mTown0 = null;
    static List<string> mTown1 = null;
    static List<string> mTown2 = null;
    static List<string> mShip0 = null;
    static List<string> mShip1 = null;
    static List<string> mShip2 = null;
    static bool mAllowPlayerShips = true;
    static bool mCap = true;
    static bool mWar = false;
    static int mMaskLimit = int.MaxValue;
    static float mChallenge = 0.5f;
    static float mDamage = 0.5f;
    static float mPirates = 0.5f;
    static float mMinSpeed = -1f;
    static float mMaxSpeed = -1f;
    static RandomGenerator mRand;
    static TNet.DataNode mLocalData;

    /// <summary>
    /// Configuration data currently in use.
    /// </summary>

    static public TNet.DataNode data;

    static DamageApplication mDmgApp = DamageApplication.Source;
    static bool mOnlineNotification = true;

    static int mHailSayCount = 0;
    static int mAttackSayCount = 0;
    static int mLowHealthSayCount = 0;
    static int mHealSayCount = 0;
    static int mWaterSayCount = 0;
    static int mDeathSayCount = 0;
    static int mProdSayCount = 0;
    static int mDemandSayCount = 0;
    static int mDrunkSayCount = 0;
    static int mTipCount = 0;

    internal static float skillCostMultiplier = 1f;

    /// <summary>
    /// Whether this is Halloween.
    /// </summary>

    static public bool isHalloween = false;

    /// <summary>
    /// Reward (including items) will be scaled by this number. Universal (Challenge Mode notwithstanding).
    /// </summary>

    internal static float rewardScale = 1f;

    static bool mOptionsSet = false;
    static bool mUpdateOptions = false;

    static public Color defaultHull0 = new Color32(90, 64, 44, 255);
    static public Color defaultHull1 = new Color32(255, 178, 107, 255);

    static bool mForceScaling = false;

    /// <summary>
    /// Simple version checking functionality.
    /// </summary>

    static public int version { get { return 1706170; } }

    /// <summary>
    /// The lowest supported version. If incrememnted, then whenever the game version is lower than this one then people running the game will see a notification.
    /// </summary>

    static public int minVersion { get { return 1706170; } }

    /// <summary>
    /// Load the player prefs.
    /// </summary>

    static void LoadPlayerPrefs ()
    {
        mDmgApp = (DamageApplication)Steam.GetInt("DmgApp", (int)DamageApplication.Source);
        mAllowPlayerShips = (Steam.GetInt("Player Ships", 1) == 1);
        mChallenge = Steam.GetFloat("Challenge", 0.5f);
        mDamage = Steam.GetFloat("Damage", 0.5f);
        mPirates = PlayerPrefs.GetFloat("Pirate Presence", 0.5f);
        mWar = (Steam.GetInt("War", 0) == 1);
        mCap = (Steam.GetInt("Cap", 1) == 1);
        mMaskLimit = int.MaxValue;
    }

    /// <summary>
    /// Whether saved data should be binary.
    /// </summary>

    static internal bool saveInBinary { get { return true; } }

    /// <summary>
    /// Whether saved data should be compressed.
    /// </summary>

    static internal bool saveCompressed { get { return false; } }

    /// <summary>
    /// Maximum challenge level.
    /// </summary>

    static public int maximumChallengeLevel { get { return 250; } }

    /// <summary>
    /// XP gained from trading.
    /// </summary>

    static public float xpFromTrading { get { return 25f; } }

    /// <summary>
    /// XP gained from questing.
    /// </summary>

    static public float xpFromQuesting { get { return 25f; } }

    /// <summary>
    /// XP gained from combat.
    /// </summary>

    static public float xpFromCombat { get { return 15f; } }

    /// <summary>
    /// Whether mods are allowed to be added into the game.
    /// </summary>

    static internal bool canUseMods
    {
        get { return Steam.GetInt("DM", 0) == 0; }
        set
        {
            if (canUseMods != value)
            {
                Steam.SetInt("DM", value ? 0 : 1, true);
                if (!value) Application.Quit();
            }
        }
    }

    /// <summary>
    /// Whether the user is allowed to play online.
    /// </summary>

    static internal bool canPlayOnline { get { return true; } }

    /// <summary>
    /// Random number generator used to generate various things.
    /// </summary>

    static public RandomGenerator random
    {
        get
        {
            if (mRand == null) mRand = new RandomGenerator((uint)DateTime.UtcNow.Ticks);
            return mRand;
        }
    }

	/// <summary>
	/// Whether player ships are allowed to be selected.
    /// Server-only option that must be synchronized in order to work properly for others.
	/// </summary>

    static public bool allowPlayerShips
    {
        get { return TNServerInstance.isActive ? true : mAllowPlayerShips; }
		set
		{
			if (mAllowPlayerShips != value && canChangeOptions)
			{
				Steam.SetInt("Player Ships", value ? 1 : 0, true);
				mAllowPlayerShips = value;
				SyncOptions();
			}
		}
    }

    /// <summary>
    /// Whether it's current possible to change the world options.
    /// </summary>

    static public bool canChangeOptions
    {
        get { return TNManager.isInChannel && TNManager.isAdmin && TNManager.channelID == 10000 && (!GameWorld.isLocked || TNServerInstance.isActive); }
    }

    /// <summary>
    /// Whether fog of war is used.
    /// </summary>

    static internal bool useFogOfWar { get { return true; } }

    /// <summary>
    /// Whether this game currently allows patron towns to be liberated.
    /// </summary>

    static internal bool canLiberateTowns
    {
        get { return GameZone.challengeLevel > 0 && TNManager.GetServerOption("canLiberate", true); }
    }

    /// <summary>
    /// Cap the damage and stats in combat.
    /// </summary>

    static public bool capPlayerStats
    {
        get { return mCap; }
        set
        {
            if (mCap != value && canChangeOptions)
            {
                Steam.SetInt("Cap", value ? 1 : 0, true);
                mCap = value;
                SyncOptions();
            }
        }
    }

    /// <summary>
    /// Enable or disable stat scaling.
    /// </summary>

    static public bool forceScaleStats
    {
        get { return mForceScaling || GameZone.isContested || alwaysAtWar || TNManager.channelID > 10000; }
        set
        {
            if (GameZone.isContested || alwaysAtWar || TNManager.channelID > 10000)
            {
                // Cannot disable stat scaling
            }
            else if (mForceScaling != value && instance != null)
            {
                instance.tno.Send("SetStatScaling", Target.AllSaved, value);
            }
        }
    }

    /// <summary>
    /// Whether everyone is always hostile to everyone else.
    /// Server-only option that must be synchronized in order to work properly for everyone.
    /// </summary>

    static public bool alwaysAtWar
    {
        get { return mWar; }
        set
        {
            if (mWar != value && canChangeOptions)
            {
                Steam.SetInt("War", value ? 1 : 0, true);
                mWar = value;
                SyncOptions();
            }
        }
    }

    /// <summary>
    /// This mask limit is used to prevent the level from having more combatants than the maximum allowed limit.
    /// </summary>

    static internal int terrainMaskLimit { get { return mMaskLimit; } }

    /// <summary>
    /// Which side calculates damage in a PVP situation.
    /// Server-only option that must be synchronized in order to work properly for all connecting clients.
    /// </summary>

    static internal DamageApplication damageApplication
    {
		get { return mDmgApp; }
		set
		{
            if (mDmgApp != value && canChangeOptions)
			{
				Steam.SetInt("DmgApp", (int)value, true);
				mDmgApp = value;
				SyncOptions();
			}
		}
    }

    /// <summary>
    /// Challenge scale: [0-1] range. 0 = easy, 0.5 = normal, 1 = hard.
    /// Server-only option that must be synchronized in order to work properly for all connecting clients.
    /// </summary>

    static public float challengeScale
    {
        get { return mChallenge; }
        set
        {
            if (mChallenge != value && canChangeOptions)
            {
                Steam.SetFloat("Challenge", value, true);
                mChallenge = value;
                SyncOptions();
            }
        }
    }

	/// <summary>
	/// Challenge multiplier -- scaling enemy's aggression and a variety of other factors.
	/// </summary>

	static public float challengeMultiplier
	{
		get
        {
            if (!GameZone.piratesDefeated)
            {
                switch (GameZone.regionType)
                {
                    case GameZone.RegionType.Raid:      return 3.5f;
                    case GameZone.RegionType.Heroic:    return 3.0f;
                }
            }

            float u = challengeScale;
            return (u < 0.5f) ? Mathf.Lerp(0.5f, 1f, u * 2f) : Mathf.Lerp(1f, 2f, (u - 0.5f) * 2f);
		}
	}

    /// <summary>
    /// Multiplies experience gained. This is not the same as challenge multiplier! Experience multiplier rapidly falls off
    /// below 50% challenge, as 0% challenge yields only 50% experience.
    /// </summary>

    static public float experienceMultiplier
    {
        get
        {
            if (!GameZone.piratesDefeated)
            {
                switch (GameZone.regionType)
                {
                    case GameZone.RegionType.Raid: return 1.0f;
                    case GameZone.RegionType.Heroic: return 1.0f;
                }
            }

            float u = challengeScale;
            return (u < 0.5f) ? Mathf.Lerp(0.5f, 1f, u * 2f) : Mathf.Lerp(1f, 2f, (u - 0.5f) * 2f);
        }
    }

    /// <summary>
    /// Whether the current player has elevated privileges.
    /// </summary>

	static public bool elevatedPrivileges { get { return TNManager.isAdmin || TNServerInstance.isActive; } }

    /// <summary>
    /// Whether the XP is shared across all instances created by the same player.
    /// </summary>

    static public bool sharedInstanceExperience { get { return true; } }

    /// <summary>
    /// For PvE, only allow a few pirate ships per zone.
    /// </summary>

    static public int maxPirates
    {
        get
        {
            int level = GameZone.challengeLevel;
            if (level == 0) return 1;

            float contest = challengeScale;

            if (level == 0) contest -= 0.5f;
            else if (level == 1) contest -= 0.25f;
            else if (level == 2) contest -= 0.1f;

            switch (GameZone.regionType)
            {
                case GameZone.RegionType.Raid: return 10;
            }

            if (contest > 0.99f) return 8;
            if (contest > 0.79f) return 7;

            if (GameZone.regionType == GameZone.RegionType.Heroic)
                return 7;

            if (contest > 0.59f) return 6;
            if (contest > 0.49f) return 5;
            if (contest > 0.24f) return 4;

            return 3;
        }
    }

    /// <summary>
    /// Item cost multiplier based on one's current level. For example, why buy a literal piece of junk when such an item is available for a one-time reward?
    /// </summary>

    static public float GetItemCostMultiplier (int level)
    {
        float mult = 1f + level * 0.25f;
        if (mult < 0.5f) mult = 0.5f;
        return mult * 0.1f;
    }

    /// <summary>
    /// Global skill cost multiplier based on one's current level.
    /// </summary>

    static public float GetSkillCostMultiplier (int level)
    {
        float mult = 1f + level * 0.25f;
        if (mult < 0.5f) mult = 0.5f;
        return mult;
    }

    /// <summary>
    /// Rewards multiplier based on one's current level (quest completion, trading, etc).
    /// </summary>

    static public float GetRewardMultiplier (int level, bool applyRewardScale = true)
    {
        float mult = 1f + level * 0.25f;
        if (applyRewardScale) mult *= rewardScale;
        if (mult < 0.5f) mult = 0.5f;
        return mult;
    }

    /// <summary>
    /// Damage done by all combatants -- value range is 0 to 1. Default is 0.5.
    /// </summary>

    static public float damageScale
    {
        get { return mDamage; }
        set
        {
            if (mDamage != value && canChangeOptions)
            {
                Steam.SetFloat("Damage", value, true);
                mDamage = value;
                SyncOptions();
            }
        }
    }

    /// <summary>
    /// Pirate presence. Default is 0.5. The value is saved in player prefs.
    /// </summary>

    static public float piratePresence
    {
        get { return mPirates; }
        set
        {
            if (mPirates != value && canChangeOptions)
            {
                PlayerPrefs.SetFloat("Pirate Presence", value);
                mPirates = value;
                SyncOptions();
            }
        }
    }

    /// <summary>
    /// Minimum travel speed. Can only be changed using a server option. Default is -1.
    /// If the value is not specified, it's calculated based on Challenge Level as:
    /// min = 1 - level * 0.7 -- which in turn means (arbitrarily) that
    /// Adventurer (100% level) = 30% speed
    /// Follower (50% level) = 65% speed
    /// Neophyte (20% level) = 86% speed
    /// </summary>

    static public float minSpeed { get { return (mMinSpeed == -1f) ? 1f - (challengeScale * 0.7f) : mMinSpeed; } }

    /// <summary>
    /// Maximum travel speed. Can only be changed using a server option. Default is 1.
    /// </summary>

    static public float maxSpeed { get { return (mMaxSpeed == -1f) ? 1f : mMaxSpeed; } }

    /// <summary>
    /// Damage multiplier derived from the damage scale.
    /// </summary>

    static public float damageMultiplier
    {
        get
        {
            float val = damageScale;
            return (val < 0.5f) ? Mathf.Lerp(0.5f, 1f, val * 2f) : Mathf.Lerp(1f, 2f, (val - 0.5f) * 2f);
        }
    }

    /// <summary>
    /// Adjust the damage for the specified combatants.
    /// </summary>

    static public void AdjustDamage (ref float hull, GameUnit source, GameUnit target,
        PlayerItem.DamageType damageType, bool isDoT = false)
    {
        float dummy = 0f;
        AdjustDamage(ref hull, ref dummy, source, target, damageType, isDoT);
    }

    /// <summary>
    /// Adjust the damage for the specified combatants.
    /// </summary>

    static public void AdjustDamage (ref float hull, ref float sails, GameUnit source, GameUnit target,
        PlayerItem.DamageType damageType, bool isDoT = false)
    {
        if (target == null) return;

        hull *= damageMultiplier;
        sails *= damageMultiplier;

        // Always set sail damage to 0 for all types of buildings
        if (target is GameBuilding) sails = 0f;

        // Damage comes in as negative values; positive ones are heals, which take no adjustment
        if (hull > 0f || sails > 0f) return;

        // Enraged low health enemies deal extra damage
        if (source != null && source.health < 0.25f)
        {
            if (source.HasBuff<BuffEnrage>())
            {
                hull *= 1.5f;
                sails *= 1.5f;
            }
        }

        if (damageType != PlayerItem.DamageType.Direct)
        {
            DamageConfig dmg = GameConfig.GetDamageConfig(damageType);

            if (dmg != null)
            {
                if (target is GameAirShip)
                {
                    hull *= dmg.airShipDamage;
                    sails *= dmg.sailDamage;
                }
                else if (target is GameShip)
                {
                    hull *= dmg.shipDamage;
                    sails *= dmg.sailDamage;
                }
                else if (target is TargetDummy)
                {
                    // Target dummies don't have sails -- for testing purposes we don't want to mess them up
                    sails = 0f;
                }
                else if (target is GameBuilding)
                {
                    hull *= dmg.structureDamage;
                    sails = 0f;
                }

                // Reduce armor based on source's piercing stat (if armor stat is non-zero)
                if (dmg.armorEffect > 0f && hull < 0f)
                {
                    if (source != null)
                    {
                        float pierce = GameTools.GetDamageReduction(source.GetStat(GameTools.statPiercing));
                        float armor = GameTools.GetDamageReduction(target.GetStat(GameTools.statArmor));
                        float scale = Mathf.Lerp(1f, armor / pierce, dmg.armorEffect);

                        hull *= scale;
                        sails *= scale;
                    }
                    else
                    {
                        float armor = GameTools.GetDamageReduction(target.GetStat(GameTools.statArmor));
                        float scale = Mathf.Lerp(1f, armor, dmg.armorEffect);

                        hull *= scale;
                        sails *= scale;
                    }
                }
            }
        }

        // The target's resistance to the damage type
        int res = 0;

        switch (damageType)
        {
            case PlayerItem.DamageType.Physical:
            case PlayerItem.DamageType.Direct:
                break;

            case PlayerItem.DamageType.Heat: res = target.GetStat(GameTools.statResHeat); break;
            case PlayerItem.DamageType.Cold: res = target.GetStat(GameTools.statResCold); break;
            case PlayerItem.DamageType.Acid: res = target.GetStat(GameTools.statResAcid); break;
            case PlayerItem.DamageType.Electricity: res = target.GetStat(GameTools.statResEle); break;
            case PlayerItem.DamageType.Nether: res = target.GetStat(GameTools.statResNether); break;
            default: res = target.GetStat("Res" + damageType); break;
        }

        if (res != 0)
        {
            // 5% damage reduction per point.
            // Note that this is a linear relationship, which makes getting to '100%' less probable the higher the resistance is.
            // An alternative formula of: 1 - (power(0.95, res)) would make such a state more likely -- it's a curve.
 
            float resFinal = res * 0.05f;

            if (resFinal > 0f)
            {
                if (resFinal < 1f) hull *= (1f - resFinal);
                else hull = -hull * (resFinal - 1f);
            }
            else
            {
                hull *= (1f - resFinal);
            }
        }

        // Player's item-based bonus damage against specific NPC ships
        if (source != null && target.player == null && source.player != null)
        {
            GameShip targetShip = target as GameShip;

            if (targetShip != null)
            {
                float mult = source.player.GetDamageMultiplier(targetShip.prefabName);

                hull *= mult;
                sails *= mult;
            }
        }

        if (isDoT)
        {
            if (target.player == null)
            {
                // Healing utility skill reduces damage taken
                BuffUtility heal = target.GetBuff<BuffUtility>(false);

                if (heal != null)
                {
                    float mult = 0.15f + 0.85f * Mathf.Clamp01(1f - heal.strength);
                    hull *= mult;
                    sails *= mult;
                }
            }
            else
            {
                // Defensive talent reduces damage-over-time taken
                if (target.player.Get<int>("spec") == (int)PlayerClass.Spec.Defense)
                {
                    float mult = Mathf.Lerp(1f, 0f, 0.0065f * target.GetTalentStrength("Def3"));
                    hull *= mult;
                    sails *= mult;
                }
            }
        }
    }

    /// <summary>
    /// Resource value in gold.
    /// </summary>

    static public int GetResourcePrice (string resName)
    {
        int val;
        if (!mResourcePrices.TryGetValue(resName, out val)) val = 250;
        return val;
    }

    /// <summary>
    /// Get the cooldown for the specified skill.
    /// </summary>

    static public float GetSkillCooldown (string skillName, float fallback = 1f)
    {
        DataNode skills = data.GetChild("Skills");
        if (skills == null) return fallback;
        DataNode skill = skills.GetChild(skillName);
        if (skill == null) return fallback;
        return skill.GetChild("cooldown", fallback);
    }

    /// <summary>
    /// Get the point level for the specified amount of experience.
    /// </summary>

    static public void GetPointsFromXP (int xp, out int points, out int baseXP, out int neededXP)
    {
        int required = 50;
        points = 0;

        baseXP = 0;
        neededXP = required;

        while (neededXP < xp)
        {
            baseXP = neededXP;
            required += 20 + 10 * points;
            neededXP += required;
            ++points;
        }
    }

    void OnNetworkDisconnect ()
    {
        MyPlayer.lastEnteredRegionID = -1;
        Localization.ClearReplacements();

        mOptionsSet = false;
        mUpdateOptions = false;

        mFactions = null;
        mSymbols = null;

        mMinSpeed = -1f;
        mMaxSpeed = -1f;

        data = null;
        Load();
    }

    void OnNetworkConnect (bool val, string msg) { if (!val) OnNetworkDisconnect(); }

    /// <summary>
    /// Synchronize the config file with other clients.
    /// </summary>

    static void SyncOptions ()
    {
        if (canChangeOptions)
        {
            SendOptions();
        }
        else
        {
            Debug.LogWarning("Shouldn't change options");
        }
    }

    static void SendOptions ()
    {
        if (canChangeOptions)
        {
            mOptionsSet = true;
            mUpdateOptions = false;
            ForceSendOptions();
        }
    }

    static void ForceSendOptions ()
    {
        DataNode opt = new DataNode("Options", minVersion);

        opt.SetChild("ships", mAllowPlayerShips);
        opt.SetChild("cap", mCap);
        opt.SetChild("war", mWar);
        opt.SetChild("challenge", mChallenge);
        opt.SetChild("damage", mDamage);
        opt.SetChild("dmgApp", (int)mDmgApp);
        opt.SetChild("mask", mMaskLimit);
        opt.SetChild("pirates", mPirates);

        instance.tno.Send("OnOptions", Target.OthersSaved, opt);

        // Save all options
        TNManager.SetServerOption(factions);
        TNManager.Log("*** GameConfig: " + TNManager.playerName + " (" + Steam.steamID + ") has changed options (" + minVersion + ")");
        TNManager.SetServerOption("war", mWar);
        TNManager.SetServerOption("playerShips", mAllowPlayerShips);
        TNManager.SetServerOption("challenge", mChallenge);
        TNManager.SetServerOption("damage", mDamage);
        TNManager.SetServerOption("capStats", mCap);
        GlobalManager.SetServerMods();
    }

    static int mLastGreet = -1;
    static int mLastInsult = -1;
    static int mLastLow = -1;
    static int mLastHeal = -1;
    static int mLastWater = -1;
    static int mLastDeath = -1;
    static int mLastProd = -1;
    static int mLastDem = -1;
    static int mLastDrunk = -1;

    [RFC]
    void OnSetOptions (bool playerShips, bool fogOfWar, bool creative)
    {
        if (!canChangeOptions) return;

        mAllowPlayerShips = playerShips;
        mChallenge = 0.5f;
        mDamage = 0.5f;
        mDmgApp = DamageApplication.Source;
        mMaskLimit = 3;
        mOptionsSet = true;
    }

    [RFC]
    void OnSetOptions2 (bool playerShips, bool fogOfWar, bool creative, float challenge, float damage)
    {
        if (!canChangeOptions) return;

        mAllowPlayerShips = playerShips;
        mChallenge = challenge;
        mDamage = damage;
        mDmgApp = DamageApplication.Source;
        mMaskLimit = 3;
        mOptionsSet = true;
    }

    [RFC]
    void OnSetOptions3 (bool playerShips, bool creative, float challenge, float damage, byte da)
    {
        if (!canChangeOptions) return;

        mAllowPlayerShips = playerShips;
        mChallenge = challenge;
        mDamage = damage;
        mDmgApp = (DamageApplication)da;
        mMaskLimit = 3;

        mOptionsSet = true;
    }

    [RFC]
    void OnSetOptions4 (bool playerShips, bool creative, float challenge, float damage, byte da, int mask)
    {
        if (!canChangeOptions) return;

        mAllowPlayerShips = playerShips;
        mChallenge = challenge;
        mCap = false;
        mWar = false;
        mDamage = damage;
        mDmgApp = (DamageApplication)da;
        mMaskLimit = mask;

        mOptionsSet = true;
    }

    [RFC]
    void OnSetOptions5 (bool playerShips, bool cap, float challenge, float damage, byte da, int mask)
    {
        if (!canChangeOptions) return;

        mAllowPlayerShips = playerShips;
        mCap = cap;
        mWar = false;
        mChallenge = challenge;
        mDamage = damage;
        mDmgApp = (DamageApplication)da;
        mMaskLimit = mask;

        mOptionsSet = true;
    }

    /// <summary>
    /// Received after connecting to game server, or when options change.
    /// </summary>

    [RFC]
    void OnOptions (DataNode opt)
    {
        if (TNManager.channelID != 10000) return;
        int version = opt.Get<int>();

        mOptionsSet = true;
        mUpdateOptions = false;

        mAllowPlayerShips   = opt.GetChild<bool>("ships", true);
        mCap                = opt.GetChild<bool>("cap", false);
        mWar                = opt.GetChild<bool>("war", false);
        mChallenge          = opt.GetChild("challenge", mChallenge);
        mDamage             = opt.GetChild("damage", mDamage);
        mPirates            = opt.GetChild("pirates", mPirates);
        mDmgApp             = (DamageApplication)opt.GetChild<int>("dmgApp", (int)mDmgApp);
        mMaskLimit          = opt.GetChild("mask", mMaskLimit);

        mWar                = TNManager.GetServerOption("war", mWar);
        mAllowPlayerShips   = TNManager.GetServerOption("playerShips", mAllowPlayerShips);
        mChallenge          = TNManager.GetServerOption("challenge", mChallenge);
        mDamage             = TNManager.GetServerOption("damage", mDamage);
        mCap                = TNManager.GetServerOption("capStats", mCap);

        // If the channel is old, resend our options
        if (version > GameConfig.version)
        {
            UIDialogWindow.Show(Localization.Get("Version mismatch"), Localization.Get("Version mismatch info"), null,
                delegate() { TNManager.Disconnect(); });
        }
        else if (version < minVersion)
        {
            mUpdateOptions = true;
        }
    }

    /// <summary>
    /// Get the ship data node.
    /// </summary>

    static public TNet.DataNode ships { get { return data != null ? data.GetChild("Ships") : null; } }

    /// <summary>
    /// Get ship data block for the specified ship.
    /// </summary>

    static public TNet.DataNode GetShipData (string type)
    {
        TNet.DataNode node = ships;
        if (node == null || node.children.size == 0) return null;
        TNet.DataNode ship = node.GetChild(type);
        return (ship != null) ? ship : node.children[0];
    }

    /// <summary>
    /// Get the ship configuration for the specified prefab.
    /// </summary>

    static public TNet.DataNode GetShipData (GameObject prefab)
    {
        TNet.DataNode node = ships;
        return (node != null) ? ships.GetChild(prefab.name) : null;
    }

    /// <summary>
    /// Get the ship configuration for a tagged ship.
    /// </summary>

    static public TNet.DataNode GetShipStats (string type)
    {
        TNet.DataNode node = GetShipData(type);
        return (node != null) ? node.GetChild("Stats") : null;
    }

    /// <summary>
    /// Get the ship configuration for the specified prefab.
    /// </summary>

    static public TNet.DataNode GetShipStats (GameObject prefab)
    {
        TNet.DataNode node = ships;
        if (node == null) return null;
        
        TNet.DataNode ship = ships.GetChild(prefab.name);
        return (ship != null) ? ship.GetChild("Stats") : null;
    }

    /// <summary>
    /// Get the goods that the specified climate produces.
    /// </summary>

    static public string GetTownResources (ZoneData.Climate climate)
    {
        if (mTownProduction == null) Load();
        int index = (int)climate + 4;
        return (mTownProduction != null && index < mTownProduction.children.size) ? mTownProduction.children[index].name : null;
    }

    /// <summary>
    /// Retrieve the specified quest's information.
    /// </summary>

    static public TNet.DataNode GetQuest (string questType) { return data.GetChild("Quests").GetChild(questType); }

    /// <summary>
    /// Tint-related values don't need to be symmetric, so this function is separate from the coloration one.
    /// </summary>

    static public float GenerateRandomTint (RandomGenerator rand)
    {
        if (rand == null) rand = random;
        float val = rand.Range(0f, 1f) * 2f - 1f;

        if (val < 0f)
        {
            val = -val;
            val = 1f - val;
            val *= val * val;
            val = 1f - val;
            val = -val;
        }
        else {
            val = 1f - val;
            val *= val * val;
            val = 1f - val;
        }

        return 1f - (val * 0.5f + 0.5f);
    }

    /// <summary>
    /// Pick a random color.
    /// </summary>

    static public Color GenerateRandomColor (RandomGenerator rand)
    {
        float decide = rand.value;
        if (decide < 0.5f) return new Color(rand.Range(0.2f, 0.4f), rand.Range(0.2f, 0.4f), rand.Range(0.2f, 0.4f));
        else return new Color(rand.Range(0.65f, 1f), rand.Range(0.65f, 1f), rand.Range(0.65f, 1f));
    }

    /// <summary>
    /// Generate two separate colors.
    /// </summary>

    static public void GenerateRandomColors (RandomGenerator rand, out Color c0, out Color c1)
    {
        c0 = GenerateRandomColor(rand);
        c1 = GenerateRandomColor(rand);
    }

    /// <summary>
    /// Generate a random paint.
    /// </summary>

    static public PlayerItem GenerateRandomPaint (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        PlayerItem item = new PlayerItem();
        item.name = Localization.Get("Paint");

        Color color;

        if (rand.value < 0.2f)
        {
            if (rand.value < 0.5f) color = defaultHull0;
            else color = defaultHull1;
        }
        else
        {
            color = new Color(GenerateRandomTint(rand), GenerateRandomTint(rand), GenerateRandomTint(rand));
        }

        item.info = NGUIText.EncodeColor(color);
        item.icon = "Icon - Paint";
        item.type = "Paint";
        item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));

        if (onGeneratePaint != null)
            onGeneratePaint(item);

        return item;
    }

    /// <summary>
    /// Generate a random dye.
    /// </summary>

    static public PlayerItem GenerateRandomDye (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        PlayerItem item = new PlayerItem();
        item.name = Localization.Get("Dye");

        Color color;

        if (rand.value < 0.15f)
        {
            color = Color.white;
        }
        else
        {
            color = new Color(GenerateRandomTint(rand), GenerateRandomTint(rand), GenerateRandomTint(rand));
        }

        item.info = NGUIText.EncodeColor(color);
        item.icon = "Icon - Dye";
        item.type = "Dye";
        item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));

        if (onGenerateDye != null)
            onGenerateDye(item);

        return item;
    }

    /// <summary>
    /// Generate a random symbol decal.
    /// </summary>

    static public PlayerItem GenerateRandomSymbol(RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        if (symbols == null) return null;

        PlayerItem item = new PlayerItem();
        item.name = Localization.Get("Symbol");
        item.info = symbols[rand.Range(symbols.Length)];
        item.type = "Symbol";
        item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));

        if (onGenerateSymbol != null)
            onGenerateSymbol(item);

        return item;
    }

    /// <summary>
    /// Generate a random symbol, paint or dye.
    /// </summary>

    static public PlayerItem GenerateRandomCustomization (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        float chance = rand.value;
        if (chance < 0.333f) return GenerateRandomSymbol(rand);
        if (chance < 0.667f) return GenerateRandomPaint(rand);
        return GenerateRandomDye(rand);
    }

    /// <summary>
    /// Generate an unimportant collectible.
    /// </summary>

    static public PlayerItem GenerateRandomFluffItem (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        float chance = rand.value;

        PlayerItem item = new PlayerItem();
        item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));
        item.quality = (int)PlayerItem.Quality.Normal;

        if (chance < 0.5f)
        {
            item.icon = "Icon - Barrels";
            item.name = Localization.Get("Popcorn");
            item.info = Localization.Get("Popcorn Info");
        }
        else
        {
            item.name = Localization.Get("Tissues");
            item.info = Localization.Get("Tissues Info");
        }

        return item;
    }

    /// <summary>
    /// Generate a "quest" item that starts a random quest when used.
    /// </summary>

    static public PlayerItem GenerateRandomQuest (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        PlayerItem item = new PlayerItem();
        item.name = Localization.Get("Sealed Letter");
        item.info = Localization.Get("Starts a Quest" + rand.Range(3));
        item.SetStat("Level", Mathf.Min(MyPlayer.desiredChallengeLevel, GameZone.lootLevel));
        item.icon = "Item - Scroll";
        item.gold = 1;
        item.quality = (int)PlayerItem.Quality.Normal;

        float chance = rand.value;

        // We don't want Zeppelin MK II quest to show up early in the game
        if (GameZone.challengeLevel > 11)
        {
            DataNode unlocks = MyPlayer.data.GetChild("Unlocks");

            if (unlocks == null || !unlocks.GetChild<bool>("Zeppelin") && !GamePlayer.me.HasItemQuest("QuestZPL"))
            {
                chance *= 2f;
            }
        }

        if (chance < 0.4f)
        {
            item.quest = new TNet.DataNode("Quest", typeof(QuestExchange).ToString());
        }
        else if (chance < 0.8f)
        {
            item.quest = new TNet.DataNode("Quest", typeof(QuestUncoverShipment).ToString());
        }
        else if (chance < 1.0001f)
        {
            item.quest = new TNet.DataNode("Quest");
            item.quest.SetChild("legacy", true);
        }
        else
        {
            string questName = typeof(QuestZPL).ToString();
            item.name = Localization.Get(questName);
            item.info = Localization.Get(questName + " Item Info");
            item.quest = new TNet.DataNode("Quest", questName);
            item.icon = "Item - Diagram";
            item.quality = (int)PlayerItem.Quality.Legendary;
        }

        if (onGenerateQuest != null)
            onGenerateQuest(item);
        return item;
    }

    /// <summary>
    /// Generate a dragon essence item of the specified damage type.
    /// </summary>

    static public PlayerItem GenerateDragonEssence (PlayerItem.DamageType type)
    {
        PlayerItem item = new PlayerItem();
        item.type = "Special";
        item.quality = (int)PlayerItem.Quality.Unique;
        item.Set("bound", true);
        item.SetStat(GameTools.statWater, 1);
        item.SetStat(GameTools.statSticky, 1);
        item.attachables = new string[] { typeof(SkillMortar).ToString(), typeof(SkillWater).ToString() };

        switch (type)
        {
            case PlayerItem.DamageType.Heat:
            {
                item.icon = "Item - Barrel 4";
                item.name = Localization.Get("EssenceHeat0");
                item.info = Localization.Get("EssenceHeat1");
                item.Set("ultraPrefab", "Prefabs/Cannonball - Dragon Heat");
                item.SetStat(GameTools.statHeat, 1);
                item.SetStat(GameTools.statResHeat, -1);
                item.SetStat(GameTools.statResCold, 2);
                break;
            }
            case PlayerItem.DamageType.Cold:
            {
                item.icon = "Item - Barrel 5";
                item.name = Localization.Get("EssenceCold0");
                item.info = Localization.Get("EssenceCold1");
                item.Set("ultraPrefab", "Prefabs/Cannonball - Dragon Cold");
                item.SetStat(GameTools.statCold, 1);
                item.SetStat(GameTools.statResCold, -1);
                item.SetStat(GameTools.statResHeat, 2);
                break;
            }
            case PlayerItem.DamageType.Acid:
            {
                item.icon = "Item - Barrel 2";
                item.name = Localization.Get("EssenceAcid0");
                item.info = Localization.Get("EssenceAcid1");
                item.Set("ultraPrefab", "Prefabs/Cannonball - Dragon Acid");
                item.SetStat(GameTools.statAcid, 1);
                item.SetStat(GameTools.statResAcid, -1);
                item.SetStat(GameTools.statResEle, 2);
                break;
            }
            case PlayerItem.DamageType.Electricity:
            {
                item.icon = "Item - Barrel 3";
                item.name = Localization.Get("EssenceEle0");
                item.info = Localization.Get("EssenceEle1");
                item.Set("ultraPrefab", "Prefabs/Cannonball - Dragon Electricity");
                item.SetStat(GameTools.statEle, 1);
                item.SetStat(GameTools.statResEle, -1);
                item.SetStat(GameTools.statResAcid, 2);
                break;
            }
            case PlayerItem.DamageType.Nether:
            {
                item.icon = "Item - Barrel 4";
                item.name = Localization.Get("EssenceNether0");
                item.info = Localization.Get("EssenceNether1");
                item.Set("ultraPrefab", "Prefabs/Cannonball - Dragon Nether");
                item.SetStat(GameTools.statNether, 1);
                item.SetStat(GameTools.statResNether, -2);
                item.SetStat(GameTools.statResHeat, 1);
                item.SetStat(GameTools.statResCold, 1);
                item.SetStat(GameTools.statResAcid, 1);
                item.SetStat(GameTools.statResEle, 1);
                break;
            }
            default: return null;
        }
        return item;
    }

    /// <summary>
    /// Randomly generate a special item.
    /// </summary>

    static public PlayerItem GenerateRandomSpecial (int level, RandomGenerator rand = null,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;
        PlayerItem item = new PlayerItem();

        GameZone.RegionType region = GameZone.regionType;

        if (rand.value < 0.75f)
        {
            // Random value used to pick the type of special item
            float loot = rand.value;

            // Higher levels get better weapons
            if (level > 10) loot *= 1.25f;

            if (loot > 1f)
            {
                // Mortars cause explosive damage
                item.name = Localization.Get("Mortar");
                item.type = "Special";
                item.info = Localization.Get("Mortar Info");
                item.icon = "Item - Mortar";
                item.AddStat(GameTools.statExplosive, 1);
                item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 1000f);

                if (region == GameZone.RegionType.Heroic || region == GameZone.RegionType.Raid)
                {
                    item.AddStat(GameTools.statSticky, 1);

                    if (rand.value < 0.1f)
                    {
                        item.quality = (int)PlayerItem.Quality.Unique;
                        item.attachables = new string[] { typeof(SkillWater).ToString(), typeof(SkillMortar).ToString() };
                    }
                    else
                    {
                        item.quality = (int)PlayerItem.Quality.Legendary;
                        item.attachables = new string[] { typeof(SkillMortar).ToString() };
                    }
                }
                else
                {
                    item.quality = (int)PlayerItem.Quality.Mythic;
                    item.attachables = new string[] { typeof(SkillMortar).ToString() };
                }
            }
            else if (loot > 0.65f)
            {
                // Explosive items cause explosive damage wherever they land
                item.name = Localization.Get("Explosive Ammo");
                item.type = "Special";
                item.info = Localization.Get("Explosive Ammo Info");
                item.icon = "Item - Barrel 3";
                item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500f);
                item.AddStat(GameTools.statExplosive, 1);

                if (region == GameZone.RegionType.Heroic || region == GameZone.RegionType.Raid)
                {
                    item.quality = (int)PlayerItem.Quality.Legendary;
                    item.AddStat(GameTools.statSticky, 1);
                }
                else
                {
                    item.quality = (int)PlayerItem.Quality.Mythic;
                }
            }
            else
            {
                // Shredding ammo reduces target's armor
                item.name = Localization.Get("Shredding Ammo");
                item.type = "Special";
                item.info = Localization.Get("Shredding Ammo Info");
                item.icon = "Item - Barrel 4";
                item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500f);

                if (region == GameZone.RegionType.Heroic || region == GameZone.RegionType.Raid)
                {
                    item.quality = (int)PlayerItem.Quality.Legendary;
                    item.AddStat(GameTools.statSticky, 1);
                }
                else
                {
                    item.quality = (int)PlayerItem.Quality.Mythic;
                }

                item.AddStat(GameTools.statShredding, 1);
            }
        }
        else
        {
            // Water-based weapons -- utility items. Improved versions only in Heroic and Raid regions.
            if (region == GameZone.RegionType.Heroic || region == GameZone.RegionType.Raid)
            {
                item.name = Localization.Get("Improved Water");
                item.type = "Special";
                item.info = Localization.Get("Improved Water Info");
                item.icon = "Item - Barrel 5";
                item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500f);
                item.AddStat(GameTools.statWater, 1);
                item.AddStat(GameTools.statSticky, 1);

                if (rand.value < 0.1f)
                {
                    item.quality = (int)PlayerItem.Quality.Unique;
                    item.attachables = new string[] { typeof(SkillWater).ToString(), typeof(SkillMortar).ToString() };
                }
                else
                {
                    item.quality = (int)PlayerItem.Quality.Legendary;
                    item.attachables = new string[] { typeof(SkillWater).ToString() };
                }
            }
            else
            {
                item.name = Localization.Get("Water Launcher");
                item.type = "Special";
                item.info = Localization.Get("Water Launcher Info");
                item.icon = "Item - Barrel 5";
                item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500f);

                item.quality = (int)PlayerItem.Quality.Mythic;
                item.attachables = new string[] { typeof(SkillWater).ToString() };
            }
        }

        if (onGenerateSpecial != null)
            onGenerateSpecial(item);
        return item;
    }

    /// <summary>
    /// Add stats to the item, divided between stats in question based on the split array.
    /// </summary>

    static int SetItemStats (PlayerItem item, string[] statNames, float[] split, float statMultiplier, RandomGenerator rand)
    {
        if (rand == null) rand = random;

        int[] stats = new int[split.Length];
        int size = split.Length;
        float sum = 0f;

        for (int i = 0; i < size; ++i)
        {
            split[i] *= rand.Range(0.7f, 1.3f);
            sum += split[i];
        }

        sum = 1f / sum;
        for (int i = 0; i < size; ++i) split[i] *= sum;

        int total = 0;

        for (int i = 0; i < size; ++i)
        {
            int val = Mathf.RoundToInt(statMultiplier * split[i]);
            stats[i] = val;
            total += val;
        }

        for (int i = 0; i < statNames.Length; ++i)
        {
            if (stats[i] != 0) item.AddStat(statNames[i], stats[i]);
        }

        return total;
    }

    /// <summary>
    /// Different items have different stat multipliers.
    /// </summary>

    static public float GetItemStatMultiplier (int level, int quality, float multiplier = 20f)
    {
        // Items without a set quality get bonus quality based on their level
        if (quality == 0)
        {
            if (level > 4) ++quality;
            if (level > 8) ++quality;
            if (level > 12) ++quality;
            if (level > 15) ++quality;
        }
        else
        {
            quality -= 10;
            if (quality < 0) quality = 0;
        }
        return (1f + (level + quality) * 0.25f) * (1f + quality * 0.1f) * multiplier;
    }

    /// <summary>
    /// Get the level of the item based on its stats.
    /// </summary>

    static public int GetItemLevel (float stats, int quality, float baseItemStatSum = 34f)
    {
        stats /= baseItemStatSum;
        quality -= 10;
        if (quality < 0) quality = 0;
        if (quality > 5) quality = 5;
        stats /= 1f + quality * 0.1f;
        int lvl = Mathf.RoundToInt((stats - 1f) * 4f - quality);
        return (lvl < 0) ? 0 : lvl;
    }

    /// <summary>
    /// Get the base stat multiplier for the specified item type.
    /// </summary>

    static public float GetBaseItemStatSum (string itemType)
    {
        if (itemType == "Hull") return 40f;
        if (itemType == "Sails") return 40f;
        if (itemType == "Cannons") return 40f;
        if (itemType == "Ammo") return 40f;
        if (itemType == "Crew") return 40f;
        if (itemType == "Captain") return 40f;
        if (itemType == "Specialist") return 20f;
        return 1f;
    }

    /// <summary>
    /// Different NPCs now have different stat multipliers -- much more powerful than before.
    /// </summary>

    static public float GetNPCStatMultiplier (int level)
    {
        // NPCs become more of a threat the higher the level is.

        if (level == 0) return 0f;
        if (level == 1) return GetItemStatMultiplier(level, 10, 10f);
        if (level < 4) return GetItemStatMultiplier(level, 10, 20f);
        if (level < 6) return GetItemStatMultiplier(level, 11, 20f);
        if (level < 9) return GetItemStatMultiplier(level, 12, 20f);
        if (level < 13) return GetItemStatMultiplier(level, 13, 20f);
        if (level < 18) return GetItemStatMultiplier(level, 14, 20f);
        if (level < 30) return GetItemStatMultiplier(level, 15, 20f);
        return GetItemStatMultiplier(level, 15, 25f);
    }

    /// <summary>
    /// Get a random item quality given the specified possibility.
    /// </summary>

    static public int GetRandomQuality (float multiplier, RandomGenerator rand = null) { return GetRandomQuality(multiplier, 0, rand); }

    /// <summary>
    /// Get a random item quality given the specified possibility.
    /// </summary>

    static public int GetRandomQuality (float multiplier, int additional, RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        int quality = (int)PlayerItem.Quality.Normal;

        float unique = rand.value / multiplier;

        if (unique < 0.00001f) quality = (int)PlayerItem.Quality.Unique;
        else if (unique < 0.0001f) quality = (int)PlayerItem.Quality.Legendary;
        else if (unique < 0.001f) quality = (int)PlayerItem.Quality.Epic;
        else if (unique < 0.01f) quality = (int)PlayerItem.Quality.Mythic;
        else if (unique < 0.1f) quality = (int)PlayerItem.Quality.Rare;

        quality += additional;

        // Higher challenge levels get a quality bonus
        if (GameZone.challengeLevel > 12) ++quality;

        return (quality < (int)PlayerItem.Quality.Unique) ? quality : (int)PlayerItem.Quality.Unique;
    }

    /// <summary>
    /// Determine a random ammo stat.
    /// </summary>

    static string RandomAmmoStat (RandomGenerator rg)
    {
        float val = rg.value;
        if (val < 0.25f) return GameTools.statAccuracy;
        if (val < 0.50f) return GameTools.statRange;
        if (val < 0.75f) return GameTools.statPiercing;
        return GameTools.statCrit;
    }

    /// <summary>
    /// Determine a random captain stat.
    /// </summary>

    static string RandomCaptainStat (RandomGenerator rg)
    {
        float val = rg.value;
        if (val < 0.20f) return GameTools.statDamage;
        if (val < 0.40f) return GameTools.statMobility;
        if (val < 0.60f) return GameTools.statArmor;
        if (val < 0.80f) return GameTools.statAccuracy;
        return GameTools.statDiplomacy;
    }

    /// <summary>
    /// Randomly generate an assortment of tools.
    /// </summary>

    static public PlayerItem GenerateRandomTool (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        PlayerItem item = new PlayerItem();
        item.type = "Tool";

        float type = rand.value;

        if (type < 0.01f)
        {
            item.icon = "Item - Lantern";
            item.name = Localization.Get("Fog Light");
            item.info = Localization.Get("Fog Light Info");
            item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500f);

            item.quality = (int)PlayerItem.Quality.Unique;
            item.attachables = new string[] { typeof(BuffSight).ToString() };
        }
        else if (type < 0.1f)
        {
            item.icon = "Item - Hook";
            item.name = Localization.Get("AutoAnchor");
            item.info = Localization.Get("AutoAnchor Info");
            item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 400f);

            item.quality = (int)PlayerItem.Quality.Legendary;
            item.attachables = new string[] { typeof(AutoAnchor).ToString() };
        }
        else if (type < 0.5f)
        {
            item.icon = "Item - Hook";
            item.name = Localization.Get("Grappling Hook");
            item.info = Localization.Get("Grappling Hook Info");
            item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 100f);

            item.quality = (int)PlayerItem.Quality.Mythic;
            item.attachables = new string[] { typeof(PickupItems).ToString() };
        }
        else if (type < 0.85f)
        {
            if (rand.value < 0.2f)
            {
                item.icon = "Item - Spyglass";
                item.name = Localization.Get("Telescope");
                item.info = Localization.Get("Telescope Info");
                item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 400f);

                item.quality = (int)PlayerItem.Quality.Legendary;
                item.attachables = new string[] { typeof(Telescope).ToString() };
            }
            else
            {
                item.icon = "Item - Spyglass";
                item.name = Localization.Get("Spyglass");
                item.info = Localization.Get("Spyglass Info");
                item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 200f);

                item.quality = (int)PlayerItem.Quality.Epic;
                item.attachables = new string[] { typeof(Spyglass).ToString() };
            }
        }
        else
        {
            item.icon = "Item - Diving Suit";
            item.name = Localization.Get("Diving Suit");
            item.info = Localization.Get("Diving Suit Info");
            item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 400f);

            item.quality = (int)PlayerItem.Quality.Legendary;
            item.attachables = new string[] { typeof(SkillDivingSuit).ToString() };
        }

        if (onGenerateTool != null)
            onGenerateTool(item);

        return item;
    }

    /// <summary>
    /// Add random resistances to the item in accordance with game progression.
    /// </summary>

    static public void AddRandomResistances (PlayerItem item, RandomGenerator rand, PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        int val = 1;
        int rem = -1;

        float pct = rand.value;

        if (pct < 0.1f)
        {
            // Bonus 100% item
            val = 2;
        }
        else if (pct < 0.2f)
        {
            // Cheaper item without a penalty
            rem = 0;
        }

        if (resist == PlayerItem.DamageType.Direct)
        {
            pct = rand.value;

            if (pct < 0.25f) resist = PlayerItem.DamageType.Heat;
            else if (pct < 0.5f) resist = PlayerItem.DamageType.Cold;
            else if (pct < 0.75f) resist = PlayerItem.DamageType.Acid;
            else resist = PlayerItem.DamageType.Electricity;
        }

        else if (resist == PlayerItem.DamageType.Physical)
        {
            resist = ChooseAppropriateResist();
        }

        switch (resist)
        {
            case PlayerItem.DamageType.Heat:
            {
                item.SetStat(GameTools.statResHeat, val);
                item.SetStat(GameTools.statResCold, rem);
                break;
            }

            case PlayerItem.DamageType.Cold:
            {
                item.SetStat(GameTools.statResCold, val);
                item.SetStat(GameTools.statResHeat, rem);
                break;
            }

            case PlayerItem.DamageType.Acid:
            {
                item.SetStat(GameTools.statResAcid, val);
                item.SetStat(GameTools.statResEle, rem);
                break;
            }

            case PlayerItem.DamageType.Electricity:
            {
                item.SetStat(GameTools.statResEle, val);
                item.SetStat(GameTools.statResAcid, rem);
                break;
            }

            case PlayerItem.DamageType.Nether:
            {
                item.SetStat(GameTools.statResNether, val);

                pct = rand.value;
                if (pct < 0.25f) item.SetStat(GameTools.statResHeat, rem);
                else if (pct < 0.5f) item.SetStat(GameTools.statResCold, rem);
                else if (pct < 0.75f) item.SetStat(GameTools.statResAcid, rem);
                else item.SetStat(GameTools.statResEle, rem);
                break;
            }
        }
    }

    /// <summary>
    /// Given the specified NPC amplification value, add a random resistance to it.
    /// </summary>

    static public void AddRandomResistance (GameUnit unit, RandomGenerator rg, int amp)
    {
        float pct = rg.value;

        if (pct < 0.25f)
        {
            unit.AdjustBaseStat(GameTools.statResHeat, amp);
            unit.AdjustBaseStat(GameTools.statResCold, -amp);
            unit.AdjustBaseStat(GameTools.statHeat, 1);
        }
        else if (pct < 0.5f)
        {
            unit.AdjustBaseStat(GameTools.statResCold, amp);
            unit.AdjustBaseStat(GameTools.statResHeat, -amp);
            unit.AdjustBaseStat(GameTools.statCold, 1);
        }
        else if (pct < 0.75f)
        {
            unit.AdjustBaseStat(GameTools.statResAcid, amp);
            unit.AdjustBaseStat(GameTools.statResEle, -amp);
            unit.AdjustBaseStat(GameTools.statAcid, 1);
        }
        else
        {
            unit.AdjustBaseStat(GameTools.statResEle, amp);
            unit.AdjustBaseStat(GameTools.statResAcid, -amp);
            unit.AdjustBaseStat(GameTools.statEle, 1);
        }
    }

    /// <summary>
    /// Choose the appropriate ammo for the current situation.
    /// </summary>

    static public PlayerItem.DamageType ChooseAppropriateAmmo (GameUnit unit)
    {
        RandomGenerator rg = new RandomGenerator((uint)(GameWorld.seed + TNManager.channelID * 10) + unit.tno.uid);
        int level = GameZone.challengeLevel;
        GameZone.RegionType type = GameZone.regionType;

        PlayerItem.DamageType dmg = PlayerItem.DamageType.Physical;

        if (level > 7 && (type == GameZone.RegionType.Heroic || type == GameZone.RegionType.Raid) &&
            rg.value < (level - 7) * 0.10f)
        {
            // Resistance amplification grows by 1 per 20 levels of challenge
            int amp = 1 + level / 20;

            // The opposing resistance penalty grows with the amplification
            int rem = -(1 + amp*2/3);

            // Amp should be capped at 6, and the penalty capped at -4; 
            if (amp > 6) amp = 6;
            if (rem < -4) rem = -4;
        
            dmg = ChooseAppropriateResist();

            switch (dmg)
            {
                case PlayerItem.DamageType.Heat:
                {
                    unit.AdjustBaseStat(GameTools.statResHeat, amp);
                    unit.AdjustBaseStat(GameTools.statResCold, rem);
                    unit.AdjustBaseStat(GameTools.statHeat, 1);
                    dmg = PlayerItem.DamageType.Heat;
                    break;
                }
                case PlayerItem.DamageType.Cold:
                {
                    unit.AdjustBaseStat(GameTools.statResCold, amp);
                    unit.AdjustBaseStat(GameTools.statResHeat, rem);
                    unit.AdjustBaseStat(GameTools.statCold, 1);
                    dmg = PlayerItem.DamageType.Cold;
                    break;
                }
                case PlayerItem.DamageType.Acid:
                {
                    unit.AdjustBaseStat(GameTools.statResAcid, amp);
                    unit.AdjustBaseStat(GameTools.statResEle, rem);
                    unit.AdjustBaseStat(GameTools.statAcid, 1);
                    break;
                }
                case PlayerItem.DamageType.Electricity:
                {
                    unit.AdjustBaseStat(GameTools.statResEle, amp);
                    unit.AdjustBaseStat(GameTools.statResAcid, rem);
                    unit.AdjustBaseStat(GameTools.statEle, 1);
                    break;
                }
                case PlayerItem.DamageType.Nether:
                {
                    unit.AdjustBaseStat(GameTools.statNether, 1);
                    unit.AdjustBaseStat(GameTools.statResNether, amp);

                    float pct = rg.value;
                    if (pct < 0.25f) unit.AdjustBaseStat(GameTools.statResHeat, rem);
                    else if (pct < 0.5f) unit.AdjustBaseStat(GameTools.statResCold, rem);
                    else if (pct < 0.75f) unit.AdjustBaseStat(GameTools.statResAcid, rem);
                    else unit.AdjustBaseStat(GameTools.statResEle, rem);
                    break;
                }
            }
        }
        else if (unit is GameBuilding)
        {
            // Buildings get explosive ammo, everything else gets shredding ammo
            unit.AdjustBaseStat(GameTools.statExplosive, 1);
        }
        else
        {
            unit.AdjustBaseStat(GameTools.statShredding, 1);
        }
        return dmg;
    }

    /// <summary>
    /// Get the appropriate resist based on the region.
    /// </summary>

    static public PlayerItem.DamageType ChooseAppropriateResist ()
    {
        return GameZone.damageType;
    }

    /// <summary>
    /// Generate an item with the appropriate basics.
    /// </summary>

    static public PlayerItem GenerateItemStub (int quality, string type, Prefix prefix, RandomGenerator rand = null,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;

        PlayerItem item = new PlayerItem();
        item.type = type;
        item.name = GetRandomItemName(type, prefix, rand);

        if (quality == 0) quality = GetRandomQuality(challengeMultiplier, rand);
        if (quality > (int)PlayerItem.Quality.Unique) quality = (int)PlayerItem.Quality.Unique;
        item.quality = quality;

        // Add random resistances to the item as the scenario progresses
        GameZone.RegionType regionType = GameZone.regionType;

        if (regionType == GameZone.RegionType.Heroic ||
            regionType == GameZone.RegionType.Raid ||
            resist != PlayerItem.DamageType.Direct ||
            rand.value < 0.1f)
        {
            AddRandomResistances(item, rand, resist);
        }
        return item;
    }

    /// <summary>
    /// Generate an item with the appropriate basics.
    /// </summary>

    static public PlayerItem GenerateUnnamedItemStub (int quality, string type, RandomGenerator rand = null,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;

        PlayerItem item = new PlayerItem();
        item.type = type;

        if (quality == 0) quality = GetRandomQuality(challengeMultiplier, rand);
        if (quality > (int)PlayerItem.Quality.Unique) quality = (int)PlayerItem.Quality.Unique;
        item.quality = quality;

        // Add random resistances to the item as the scenario progresses
        GameZone.RegionType regionType = GameZone.regionType;

        if (regionType == GameZone.RegionType.Heroic ||
            regionType == GameZone.RegionType.Raid ||
            rand.value < 0.1f)
        {
            AddRandomResistances(item, rand, resist);
        }
        return item;
    }

    /// <summary>
    /// Get a random bias based on chance.
    /// </summary>

    static Bias GetRandomBias (RandomGenerator rand)
    {
        float decision = rand.value;
        if (decision < 0.4f) return Bias.Balanced;
        if (decision < 0.6f) return Bias.Defense;
        if (decision < 0.8f) return Bias.Offense;
        return Bias.Support;
    }

    /// <summary>
    /// Generate a random hull for the specified level and quality settings.
    /// </summary>

    static public PlayerItem GenerateRandomHull (int level, int quality,
        RandomGenerator rand = null, Bias bias = Bias.None,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;
        if (bias == Bias.None) bias = GetRandomBias(rand);

        PlayerItem item = GenerateItemStub(quality, "Hull", Prefix.Wood, rand, resist);
        float mult = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Hull"));

        string[] stats;
        float[] split;

        if (bias == Bias.Balanced)
        {
            stats = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
            split = new float[] { 16f, 8f, 6f, 8f, 2f };
        }
        else if (bias == Bias.Defense)
        {
            stats = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor };
            split = new float[] { 22f, 4f, 4f, 10f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                item.AddStat(typeof(SkillDeflect).ToString(), add);
            }
        }
        else if (bias == Bias.Offense)
        {
            stats = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor };
            split = new float[] { 18f, 6f, 6f, 10f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                item.AddStat(typeof(SkillFireBreath).ToString(), add);
            }
        }
        else
        {
            stats = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
            split = new float[] { 14f, 4f, 4f, 12f, 6f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                item.AddStat(typeof(SkillHaste).ToString(), add);
            }
        }

        int total = SetItemStats(item, stats, split, mult, rand);
        item.gold = GetItemValue(level, item.quality, total, rand);
        item.SetSalvage("wood", total * 3);
        item.icon = "Item - Armor";

        if (onGenerateHull != null)
            onGenerateHull(item);

        return item;
    }

    /// <summary>
    /// Generate a random sails for the specified level and quality settings.
    /// </summary>

    static public PlayerItem GenerateRandomSails (int level, int quality,
        RandomGenerator rand = null, Bias bias = Bias.None,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;
        if (bias == Bias.None) bias = GetRandomBias(rand);

        PlayerItem item = GenerateItemStub(quality, "Sails", Prefix.Cloth, rand, resist);
        float mult = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Sails"));

        string[] stats;
        float[] split;

        if (bias == Bias.Balanced)
        {
            stats = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
            split = new float[] { 16f, 8f, 8f, 4f, 4f };
        }
        else if (bias == Bias.Defense)
        {
            stats = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor };
            split = new float[] { 20f, 4f, 8f, 8f };
        }
        else if (bias == Bias.Offense)
        {
            stats = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
            split = new float[] { 14f, 6f, 8f, 6f, 6f };
        }
        else
        {
            stats = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
            split = new float[] { 12f, 6f, 6f, 8f, 8f };
        }

        int total = SetItemStats(item, stats, split, mult, rand);
        item.gold = GetItemValue(level, item.quality, total, rand);
        item.icon = "Item - Sails";

        if (onGenerateSails != null)
            onGenerateSails(item);
        return item;
    }

    /// <summary>
    /// Generate a random cannon for the specified level and quality settings.
    /// </summary>

    static public PlayerItem GenerateRandomCannons (int level, int quality,
        RandomGenerator rand = null, Bias bias = Bias.None,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;
        if (bias == Bias.None) bias = GetRandomBias(rand);

        PlayerItem item = GenerateItemStub(quality, "Cannons", Prefix.Metal, rand, resist);
        float mult = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Cannons"));

        float[] split;
        string[] stats;

        if (bias == Bias.Balanced)
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, RandomAmmoStat(rand) };
            split = new float[] { 6, 8, 10, 6, 4, 6f };
        }
        else if (bias == Bias.Defense)
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statHull, RandomAmmoStat(rand) };
            split = new float[] { 4, 10, 8, 4, 8, 4f, 2f };
        }
        else if (bias == Bias.Offense)
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing };
            split = new float[] { 12, 8, 10, 8, 2f };
        }
        else
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statDiplomacy };
            split = new float[] { 2, 12, 12, 4, 10f };
        }

        if (item.quality > (int)PlayerItem.Quality.Epic)
        {
            // Higher quality cannons get a bonus skill
            if (rand.value < 0.25f)
            {
                item.AddStat(typeof(SkillChainShot).ToString(), 1);
            }
            else
            {
                item.AddStat(typeof(SkillVolley).ToString(), 1);
            }
        }

        int total = SetItemStats(item, stats, split, mult, rand);

        item.gold = GetItemValue(level, item.quality, total, rand);
        item.icon = "Item - Cannon";
        item.SetSalvage("powder", total * 3);

        if (onGenerateCannons != null)
            onGenerateCannons(item);

        return item;
    }

    /// <summary>
    /// Generate a random ammo for the specified level and quality settings.
    /// </summary>

    static public PlayerItem GenerateRandomAmmo (int level, int quality,
        RandomGenerator rand = null, Bias bias = Bias.None,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;
        if (bias == Bias.None) bias = GetRandomBias(rand);

        PlayerItem item = GenerateItemStub(quality, "Ammo", Prefix.Metal, rand, resist);
        float mult = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Ammo"));

        float[] split;
        string[] stats;

        if (bias == Bias.Balanced)
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, RandomAmmoStat(rand) };
            split = new float[] { 10, 8, 4, 6, 8, 4f };
        }
        else if (bias == Bias.Defense)
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statHull};
            split = new float[] { 8, 10, 2, 4, 12, 4f };
        }
        else if (bias == Bias.Offense)
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing };
            split = new float[] { 16, 8, 4, 6, 6f };
        }
        else
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statDiplomacy };
            split = new float[] { 8, 12, 6, 4, 6, 4f };
        }

        if (item.quality > (int)PlayerItem.Quality.Epic)
        {
            // Higher quality ammo gets a bonus skill
            if (rand.value < 0.25f)
            {
                item.AddStat(typeof(SkillChainShot).ToString(), 1);
            }
            else
            {
                item.AddStat(typeof(SkillVolley).ToString(), 1);
            }
        }

        int total = SetItemStats(item, stats, split, mult, rand);
        item.gold = GetItemValue(level, item.quality, total, rand);
        item.icon = "Item - Ammo";
        item.SetSalvage("stone", total);
        item.SetSalvage("powder", total * 2);

        if (onGenerateAmmo != null)
            onGenerateAmmo(item);
        return item;
    }

    /// <summary>
    /// Generate a random crew for the specified level and quality settings.
    /// </summary>

    static public PlayerItem GenerateRandomCrew (int level, int quality,
        RandomGenerator rand = null, Bias bias = Bias.None,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;
        if (bias == Bias.None) bias = GetRandomBias(rand);

        PlayerItem item = GenerateItemStub(quality, "Crew", Prefix.Person, rand, resist);
        float mult = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Crew"));

        float[] split;
        string[] stats;

        if (bias == Bias.Balanced)
        {
            stats = new string[] { GameTools.statSails, GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statArmor, GameTools.statPiercing, GameTools.statDiplomacy };
            split = new float[] { 4, 4, 4, 6, 4, 4, 8, 6f };
        }
        else if (bias == Bias.Defense)
        {
            stats = new string[] { GameTools.statSails, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statArmor, GameTools.statPiercing, GameTools.statDiplomacy, GameTools.statHull };
            split = new float[] { 6, 2, 4, 2, 8, 10, 4, 4f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                if (rand.value < 0.5f)
                {
                    item.AddStat(GameTools.specDefense, 1);
                    item.AddStat(rand.value < 0.5f ? GameTools.specOffense : GameTools.specSupport, -1);

                    int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                    if (rand.value < 0.5f) item.AddStat(typeof(SkillHaste).ToString(), add);
                    else item.AddStat(typeof(SkillWater).ToString(), add);
                }
                else
                {
                    AddRandomSpec(item, rand);
                }
            }
        }
        else if (bias == Bias.Offense)
        {
            stats = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statDiplomacy };
            split = new float[] { 8, 6, 10, 8, 6, 2f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                if (rand.value < 0.5f)
                {
                    item.AddStat(GameTools.specOffense, 1);
                    item.AddStat((rand.value < 0.5f ? GameTools.specDefense : GameTools.specSupport), -1);

                    int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                    if (rand.value < 0.5f) item.AddStat(typeof(SkillInferno).ToString(), add);
                    else item.AddStat(typeof(SkillMortar).ToString(), add);
                }
                else
                {
                    AddRandomSpec(item, rand);
                }
            }
        }
        else
        {
            stats = new string[] { GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statArmor, GameTools.statPiercing, GameTools.statDiplomacy };
            split = new float[] { 8, 8, 4, 2, 8, 12f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                if (rand.value < 0.5f)
                {
                    item.AddStat(GameTools.specSupport, 1);
                    item.AddStat((rand.value < 0.5f ? GameTools.specDefense : GameTools.specOffense), -1);

                    int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                    if (rand.value < 0.5f) item.AddStat(typeof(SkillWater).ToString(), add);
                    else item.AddStat(typeof(SkillInferno).ToString(), add);
                }
                else
                {
                    AddRandomSpec(item, rand);
                }
            }
        }

        int total = SetItemStats(item, stats, split, mult, rand);
        item.gold = GetItemValue(level, item.quality, total, rand);
        item.icon = "Item - Crew";
        item.SetSalvage("xp", total * 2);

        if (onGenerateCrew != null)
            onGenerateCrew(item);

        return item;
    }

    /// <summary>
    /// Generate a random captain for the specified level and quality settings.
    /// </summary>

    static public PlayerItem GenerateRandomCaptain (int level, int quality,
        RandomGenerator rand = null, Bias bias = Bias.None,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;
        if (bias == Bias.None) bias = GetRandomBias(rand);

        PlayerItem item = GenerateUnnamedItemStub(quality, "Captain", rand, resist);
        float mult = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Captain"));

        float[] split;
        string[] stats;

        if (bias == Bias.Balanced)
        {
            stats = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statRange, GameTools.statArmor, GameTools.statDiplomacy, RandomCaptainStat(rand) };
            split = new float[] { 4, 4, 6, 4, 4, 8, 10f };
        }
        else if (bias == Bias.Defense)
        {
            stats = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statRange, GameTools.statArmor, GameTools.statDiplomacy, RandomCaptainStat(rand) };
            split = new float[] { 8, 2, 8, 2, 8, 6, 6f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                if (rand.value < 0.5f)
                {
                    item.AddStat(GameTools.specDefense, 1);
                    item.AddStat((rand.value < 0.5f ? GameTools.specOffense : GameTools.specSupport), -1);
                }
                else
                {
                    AddRandomSpec(item, rand);
                }

                int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                if (rand.value < 0.5f) item.AddStat(typeof(SkillPoison).ToString(), add);
                else item.AddStat(typeof(SkillFog).ToString(), add);
            }
        }
        else if (bias == Bias.Offense)
        {
            stats = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statRange,
                GameTools.statArmor, GameTools.statDiplomacy, GameTools.statCrit, GameTools.statDamage, RandomCaptainStat(rand) };

            split = new float[] { 4, 4, 2, 6, 6, 4, 4, 8, 2f };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                if (rand.value < 0.5f)
                {
                    item.AddStat(GameTools.specOffense, 1);
                    item.AddStat((rand.value < 0.5f ? GameTools.specDefense : GameTools.specSupport), -1);
                }
                else
                {
                    AddRandomSpec(item, rand);
                }

                int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                if (rand.value < 0.5f) item.AddStat(typeof(SkillPoison).ToString(), add);
                else item.AddStat(typeof(SkillMortar).ToString(), add);
            }
        }
        else
        {
            stats = new string[] { GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy, GameTools.statAccuracy, RandomCaptainStat(rand) };
            split = new float[] { 4, 6, 8, 14, 2f, 6 };

            if (item.quality > (int)PlayerItem.Quality.Epic)
            {
                if (rand.value < 0.5f)
                {
                    item.AddStat(GameTools.specSupport, 1);
                    item.AddStat(rand.value < 0.5f ? GameTools.specDefense : GameTools.specOffense, -1);
                }
                else
                {
                    AddRandomSpec(item, rand);
                }

                int add = (item.quality > (int)PlayerItem.Quality.Legendary && rand.value < 0.1f) ? 2 : 1;
                if (rand.value < 0.5f) item.AddStat(typeof(SkillWater).ToString(), add);
                else item.AddStat(typeof(SkillFog).ToString(), add);
            }
        }

        int total = SetItemStats(item, stats, split, mult, rand);
        item.name = Localization.Format("Named Captain", GenerateRandomName());
        item.gold = GetItemValue(level, item.quality, total, rand);
        item.icon = "Item - Captain";
        item.SetSalvage("xp", total * 2);

        if (onGenerateCaptain != null)
            onGenerateCaptain(item);

        return item;
    }

    /// <summary>
    /// Add random specialization bonuses to the item.
    /// </summary>

    static public void AddRandomSpec (PlayerItem item, RandomGenerator rand)
    {
        float spec = rand.value;

        if (spec < 0.33f)
        {
            item.AddStat(GameTools.specDefense, 1);
            item.AddStat(rand.value < 0.5f ? GameTools.specOffense : GameTools.specSupport, -1);
        }
        else if (spec < 0.67f)
        {
            item.AddStat(GameTools.specOffense, 1);
            item.AddStat(rand.value < 0.5f ? GameTools.specDefense : GameTools.specSupport, -1);
        }
        else
        {
            item.AddStat(GameTools.specSupport, 1);
            item.AddStat(rand.value < 0.5f ? GameTools.specDefense : GameTools.specOffense, -1);
        }
    }

    /// <summary>
    /// Generate a random pilot/sailor/gunner/powder monkey type item.
    /// </summary>

    static public PlayerItem GenerateRandomSpecialist (int level, int quality,
        RandomGenerator rand = null, PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (rand == null) rand = random;

        PlayerItem item = GenerateUnnamedItemStub(quality, "Specialist", rand, resist);
        float mult = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Specialist"));

        float[] split;
        string[] stats;

        List<string> selStats = new List<string>();

        selStats.Add(GameTools.statHull);
        selStats.Add(GameTools.statDamage);
        selStats.Add(GameTools.statDiplomacy);
        selStats.Add(GameTools.statSpeed);
        selStats.Add(GameTools.statMobility);
        selStats.Add(GameTools.statAccuracy);
        selStats.Add(GameTools.statRange);
        selStats.Add(GameTools.statCrit);
        selStats.Add(GameTools.statArmor);
        selStats.Add(GameTools.statPiercing);

        float count = rand.value;

        if (count < 0.25f)
        {
            // 5 stats
            split = new float[]
            {
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
            };
        }
        else if (count < 0.5f)
        {
            // 4 stats
            split = new float[]
            {
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
            };
        }
        else if (count < 0.75f)
        {
            // 3 stats
            split = new float[]
            {
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
            };
        }
        else
        {
            // 2 stats
            split = new float[]
            {
                rand.Range(0.2f, 1f),
                rand.Range(0.2f, 1f),
            };
        }

        stats = new string[split.Length];

        for (int i = 0; i < split.Length; ++i)
        {
            int index = rand.Range(selStats.size);
            stats[i] = selStats[index];
            selStats.RemoveAt(index);
        }

        int total = SetItemStats(item, stats, split, mult, rand);
        string highestStatName = Localization.Get(item.highestStat);

        item.gold = GetItemValue(level, item.quality, total, rand);
        item.SetSalvage("xp", total * 2);

        int special = rand.Range(100);

        if (item.quality > (int)PlayerItem.Quality.Epic)
        {
            AddRandomSpec(item, rand);
        }

        // Small chance of a spymaster
        if (special < 7)
        {
            item.name = Localization.Format("Spymaster Name", GenerateRandomName());
            item.info = Localization.Get("Spymaster Info");
            item.icon = "Item - Spymaster";

            if (item.quality > (int)PlayerItem.Quality.Legendary)
            {
                item.info = item.info + "\n\n" + Localization.Get("SpecialistRegen");
                item.attachables = new string[] { typeof(Spymaster).ToString(), typeof(Regeneration).ToString() };
            }
            else
            {
                item.attachables = new string[] { typeof(Spymaster).ToString() };
            }
        }
        // Small chance for regeneration (only for special specialist)
        else if (special < 22 && item.quality < (int)PlayerItem.Quality.Unique)
        {
            item.name = Localization.Format("Named Specialist", highestStatName, GenerateRandomName());
            item.info = Localization.Get("SpecialistRegen");
            item.icon = "Item - Specialist";
            item.attachables = new string[] { typeof(Regeneration).ToString() };
        }
        else
        {
            item.name = Localization.Format("Named Specialist", highestStatName, GenerateRandomName());
            item.info = Localization.Format("SpecialistStat", highestStatName);
            item.icon = "Item - Specialist";

            if (item.quality > (int)PlayerItem.Quality.Legendary)
            {
                item.info = item.info + "\n\n" + Localization.Get("SpecialistRegen");
                item.attachables = new string[] { typeof(CombatSpecialist).ToString(), typeof(Regeneration).ToString() };
            }
            else
            {
                item.attachables = new string[] { typeof(CombatSpecialist).ToString() };
            }
        }

        if (onGenerateSpecialist != null)
            onGenerateSpecialist(item);
        return item;
    }

    /// <summary>
    /// Generate a random item based on quality.
    /// </summary>

    static public PlayerItem GenerateRandomItem (int level, bool canBeCustomization, int quality, GameUnit source)
    {
        PlayerItem.DamageType type = (source != null) ? source.damageType : PlayerItem.DamageType.Direct;

        // Bosses always deal nether damage
        if (source != null && source.bossTier == 5)
        {
            type = PlayerItem.DamageType.Nether;
            quality = (int)PlayerItem.Quality.Unique;
        }
        return GenerateRandomItem(level, canBeCustomization, quality, null, type);
    }

    /// <summary>
    /// Generate a random item based on quality.
    /// </summary>

    static public PlayerItem GenerateRandomItem (int level, bool canBeCustomization, int quality, RandomGenerator rand = null,
        PlayerItem.DamageType resist = PlayerItem.DamageType.Direct)
    {
        if (data == null) return null;
        if (rand == null) rand = random;

        // 1.11 Update: A chance to produce something cosmetic, like a paint or dye
        if (rand.value < 0.01f)
        {
            // Very low chance of picking up a tool
            return GenerateRandomTool(rand);
        }
        else if (canBeCustomization && rand.value < 0.2f)
        {
            // Small chance to pick up a customization item
            return GenerateRandomCustomization(rand);
        }

        float chance = rand.value;

        // Low-level players are more likely to get basic items, higher levels are more likely to get specialists and specials.
        if (level < 2) chance *= 0.78f;
        else if (level > 8) chance *= 1.02f;
        else if (level > 4) chance *= 1.01f;

        // Clamp the item level
        if (level > maximumChallengeLevel + 1) level = maximumChallengeLevel + 1;

        if (chance < 0.13f) return GenerateRandomHull(level, quality, rand, Bias.None, resist);
        else if (chance < 0.26f) return GenerateRandomSails(level, quality, rand, Bias.None, resist);
        else if (chance < 0.39f) return GenerateRandomCannons(level, quality, rand, Bias.None, resist);
        else if (chance < 0.52f) return GenerateRandomAmmo(level, quality, rand, Bias.None, resist);
        else if (chance < 0.65f) return GenerateRandomCrew(level, quality, rand, Bias.None, resist);
        else if (chance < 0.78f) return GenerateRandomCaptain(level, quality, rand, Bias.None, resist);
        else if (chance < 1f) return GenerateRandomSpecialist(level, quality, rand, resist);
        else return GenerateRandomSpecial(level, rand, resist);
    }

    /// <summary>
    /// While names are generated randomly they do use color formatting tags. IMPORTANT: When displaying these names strip the symbols first!
    /// </summary>

    static public string GetRandomItemName (string type, Prefix prefix, RandomGenerator rand)
    {
        if (rand == null) rand = random;
        if (prefix == Prefix.Auto) return Localization.Get(type);

        string aux = prefix.ToString();
        int count = data.GetChild<int>(aux + " Types");
        if (count > 0) return Localization.Format(type + " Item", Localization.Get(aux + rand.Range(count)));

        return Localization.Get(type);
    }

    /// <summary>
    /// Get the value of an item (in gold).
    /// </summary>

    static public int GetItemValue (int level, int quality, int points, RandomGenerator rand)
    {
        if (rand == null) rand = random;

        float randomness = rand.Range(0.85f, 1.15f);
        int value = Mathf.RoundToInt(randomness * 5000f * GetItemCostMultiplier(level));

        if (quality > (int)PlayerItem.Quality.Legendary) value = Mathf.RoundToInt(value * 20f);
        else if (quality > (int)PlayerItem.Quality.Epic) value = Mathf.RoundToInt(value * 7f);
        else if (quality > (int)PlayerItem.Quality.Mythic) value = Mathf.RoundToInt(value * 2.3f);
        else if (quality > (int)PlayerItem.Quality.Rare) value = Mathf.RoundToInt(value * 0.7f);
        else if (quality > (int)PlayerItem.Quality.Normal) value = Mathf.RoundToInt(value * 0.3f);
        else value = Mathf.RoundToInt(value * 0.2f);
        return value;
    }

    /// <summary>
    /// Calculate a new stat randomly from the specified value.
    /// </summary>

    static public int RandomStat (int baseVal, int adjustment, ref int total)
    {
        int val = baseVal + adjustment;
        total += val;
        return val;
    }

    /// <summary>
    /// 10% random generator.
    /// </summary>

    static public int Rnd10 ()
    {
        int val0 = random.Range(100);
        int val1 = mRand.Range(-1, 1);

        if (val0 == 99) return val1 + 3;
        if (val0 > 94) return val1 + 2;
        if (val0 > 74) return val1 + 1;

        if (val0 == 0) return val1 - 3;
        if (val0 < 5) return val1 - 2;
        if (val0 < 25) return val1 - 1;
        return val1;
    }

    /// <summary>
    /// 20% random generator.
    /// </summary>

    static public int Rnd5 ()
    {
        int val0 = random.Range(100);
        int val1 = mRand.Range(-1, 1);

        if (val0 > 80) return val1 + 1;
        if (val0 < 20) return val1 - 1;
        return val1;
    }

    /// <summary>
    /// 33% random generator.
    /// </summary>

    static public int Rnd3 ()
    {
        return mRand.Range(-1, 1);
    }

	/// <summary>
	/// Load game configuration.
	/// </summary>

	static public void Load ()
	{
		mResourcePrices.Clear();
		mFactionColors.Clear();
		mDmgConfig.Clear();

        // Load the local copy of the configuration file if it's not already loaded
        // Local data is allocated only once, and the config is cloned as data for each server.
 
        if (mLocalData == null)
        {
            byte[] bytes = Resources.Load<TextAsset>("Config/Config").bytes;
            mLocalData = TNet.DataNode.Read(bytes);
        }

		// Clone the local data
        data = mLocalData.Clone();

		// Expand the configuration with enabled mods
        var townNames = Resources.Load<TextAsset>("Config/Town Names").bytes;
        var shipNames = Resources.Load<TextAsset>("Config/Ship Names").bytes;

		for (int i = 0; i < GlobalManager.enabledMods.size; ++i)
		{
			GlobalManager.Mod mod = GlobalManager.enabledMods[i];

			if (data.Merge(mod.config, true))
			{
				GlobalManager.assemblyMods.Add(mod, true);
			}
		}

        // Merge the localization options
        DataNode loc0 = data.GetChild("Localization");
        if (loc0 != null)
        {
            for (int x = 0; x < loc0.children.size; ++x)
            {
                DataNode loc1 = loc0.children[x];

                for (int y = 0; y < loc1.children.size; ++y)
                {
                    DataNode loc2 = loc1.children[y];
                    Localization.Set(loc1.name, loc2.name, loc2.Get<string>());
                }
            }
        }

        // Load all count-based values
        mHailSayCount       = data.GetChild<int>("hailSay");
        mAttackSayCount     = data.GetChild<int>("attackSay");
        mLowHealthSayCount  = data.GetChild<int>("lowHealthSay");
        mHealSayCount       = data.GetChild<int>("healedSay");
        mWaterSayCount      = data.GetChild<int>("helpWaterSay");
        mDeathSayCount      = data.GetChild<int>("deathSay");
        mProdSayCount       = data.GetChild<int>("productionSay");
        mDemandSayCount     = data.GetChild<int>("demandSay");
        mDrunkSayCount      = data.GetChild<int>("drunkSay");
        mTipCount           = data.GetChild<int>("tipCount");

        // Town first name -- common for all
        mTown0 = new List<string>();

        // Second and third name -- optional
        mTown1 = new List<string>();
        mTown2 = new List<string>();

        // Null entries are always present for certain name combinations
        mTown1.Add(string.Empty);
        mTown2.Add(string.Empty);

        // Read all town names from the config
        {
            ByteReader reader = new ByteReader(townNames);
            for (;;)
            {
                BetterList<string> list = reader.ReadCSV();
                if (list == null) break;
                if (list.size == 0) break;

                mTown0.Add(list[0]);

                if (list.size > 1 && !string.IsNullOrEmpty(list[1])) mTown1.Add(list[1]);
                if (list.size > 2 && !string.IsNullOrEmpty(list[2])) mTown2.Add(list[2]);
            }
        }

        // Ship first name -- common for all
        mShip0 = new List<string>();

        // Second and third name -- optional
        mShip1 = new List<string>();
        mShip2 = new List<string>();

        // Null entries are always present for certain name combinations
        mShip1.Add(string.Empty);
        mShip2.Add(string.Empty);

        // Read all ship names from the config
        {
            ByteReader reader = new ByteReader(shipNames);
            for (;;)
            {
                BetterList<string> list = reader.ReadCSV();
                if (list == null) break;
                if (list.size == 0) break;

                mShip0.Add(list[0]);

                if (list.size > 1 && !string.IsNullOrEmpty(list[1])) mShip1.Add(list[1]);
                if (list.size > 2 && !string.IsNullOrEmpty(list[2])) mShip2.Add(list[2]);
            }
        }

		// Store town production values
		mTownProduction = data.GetChild("Town Production");

		// Convert prices into a dictionary for faster access
		DataNode prices = data.GetChild("Prices");

		if (prices != null && prices.children.size > 0)
		{
			for (int i = 0; i < prices.children.size; ++i)
			{
				DataNode node = prices.children[i];
                int val = node.Get<int>();

				if (mResourcePrices.ContainsKey(node.name))
				{
					mResourcePrices[node.name] = val;
				}
				else
				{
					mResourcePrices.Add(node.name, val);
				}
			}
		}
	}

    /// <summary>
    /// Generates random town name.
    /// </summary>

    static public string GenerateTownName (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        if (mTown0 == null) return "Town";
        int type = 0;

        if (rand != null)
        {
            if (rand.value < 0.15f) type = 1;
            else if (rand.value < 0.3f) type = 2;
        }
        else if (rand.value < 0.2f) type = 1;
        else if (random.value < 0.3f) type = 2;

        if (rand != null)
        {
            if (type == 1) return mTown0[rand.Range(mTown0.size)] + mTown1[rand.Range(mTown1.size)];
            else if (type == 2) return mTown0[rand.Range(mTown0.size)] + mTown2[rand.Range(mTown2.size)];
            else return mTown0[rand.Range(mTown0.size)] + mTown1[rand.Range(mTown1.size)] + mTown2[rand.Range(mTown2.size)];
        }
        else if (type == 1) return mTown0[rand.Range(mTown0.size)] + mTown1[rand.Range(mTown1.size)];
        else if (type == 2) return mTown0[rand.Range(mTown0.size)] + mTown2[rand.Range(mTown2.size)];
        else return mTown0[rand.Range(mTown0.size)] + mTown1[rand.Range(mTown1.size)] + mTown2[rand.Range(mTown2.size)];
    }

    /// <summary>
    /// Generates random unique ship name, ensuring that there are no two ships with the same name in the same zone.
    /// </summary>

    static public string GenerateUniqueShipName (RandomGenerator rg = null)
    {
        for (int i = 0; i < 100; ++i)
        {
            string newName = GenerateRandomName(rg);

            if (GameUnit.Find(newName) == null)
                return newName;
        }
        return "Pirate";
    }

    /// <summary>
    /// Generates random ship name.
    /// </summary>

    static public string GenerateRandomName (RandomGenerator rand = null)
    {
        if (rand == null) rand = random;
        if (mShip0 == null) return "Ship";
        int type = 0;

        if (rand != null)
        {
            if (rand.value < 0.15f) type = 1;
            else if (rand.value < 0.3f) type = 2;
        }
        else if (rand.value < 0.2f) type = 1;
        else if (random.value < 0.3f) type = 2;

        if (rand != null)
        {
            if (type == 1) return mShip0[rand.Range(mShip0.size)] + mShip1[rand.Range(mShip1.size)];
            else if (type == 2) return mShip0[rand.Range(mShip0.size)] + mShip2[rand.Range(mShip2.size)];
            else return mShip0[rand.Range(mShip0.size)] + mShip1[rand.Range(mShip1.size)] + mShip2[rand.Range(mShip2.size)];
        }
        else if (type == 1) return mShip0[rand.Range(mShip0.size)] + mShip1[rand.Range(mShip1.size)];
        else if (type == 2) return mShip0[rand.Range(mShip0.size)] + mShip2[rand.Range(mShip2.size)];
        else return mShip0[rand.Range(mShip0.size)] + mShip1[rand.Range(mShip1.size)] + mShip2[rand.Range(mShip2.size)];
    }

    /// <summary>
    /// Get a random greeting.
    /// </summary>

    static public string GetRandomGreeting (string target)
    {
        if (mHailSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mHailSayCount);
            if (phrase == mLastGreet && mHailSayCount > 1) continue;
            break;
        }
        mLastGreet = phrase;

        return '\'' + Localization.Format("Hail" + phrase, target) + '\'';
    }

    /// <summary>
    /// Get a random insult when attacking someone maliciously.
    /// </summary>

    static public string GetRandomInsult (string target)
    {
        if (mAttackSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mAttackSayCount);
            if (phrase == mLastInsult && mAttackSayCount > 1) continue;
            break;
        }
        mLastInsult = phrase;

        return '\'' + Localization.Format("Attack" + phrase, target) + '\'';
    }

    /// <summary>
    /// Get a random fearful exclamation when low on health.
    /// </summary>

    static public string GetRandomFearExclamation (string target)
    {
        if (mLowHealthSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mLowHealthSayCount);
            if (phrase == mLastLow && mLowHealthSayCount > 1) continue;
            break;
        }
        mLastLow = phrase;

        return '\'' + Localization.Format("LowHealth" + phrase, target) + '\'';
    }

    /// <summary>
    /// Get a random "thank you for repairing me".
    /// </summary>

    static public string GetRandomHealThanks (string target)
    {
        if (mHealSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mHealSayCount);
            if (phrase == mLastHeal && mHealSayCount > 1) continue;
            break;
        }
        mLastHeal = phrase;

        return '\'' + Localization.Format("Healed" + phrase, target) + '\'';
    }

    /// <summary>
    /// Get a random "encouragement when assisting someone".
    /// </summary>

    static public string GetRandomEncouragement (string target)
    {
        if (mWaterSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mWaterSayCount);
            if (phrase == mLastWater && mWaterSayCount > 1) continue;
            break;
        }
        mLastWater = phrase;

        return '\'' + Localization.Format("HelpWater" + phrase, target) + '\'';
    }

    /// <summary>
    /// Get a random fearful exclamation for when the player is about to die.
    /// </summary>

    static public string GetRandomDeathCry (string target)
    {
        if (mDeathSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mDeathSayCount);
            if (phrase == mLastDeath && mDeathSayCount > 1) continue;
            break;
        }
        mLastDeath = phrase;

        return '\'' + Localization.Format("Die" + phrase, target) + '\'';
    }

    /// <summary>
    /// Get a random drunk comment.
    /// </summary>

    static public string GetRandomDrunkSay ()
    {
        if (mDrunkSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mDrunkSayCount);
            if (phrase == mLastDrunk && mDrunkSayCount > 1) continue;
            break;
        }
        mLastDrunk = phrase;

        return '\'' + Localization.Get("Drunk" + phrase) + '\'';
    }

    /// <summary>
    /// Get a random production info phrase.
    /// </summary>

    static public string GetRandomProductionInfo()
    {
        if (mProdSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mProdSayCount);
            if (phrase == mLastProd && mProdSayCount > 1) continue;
            break;
        }

        List<GameTown> towns = GameTown.list;
        if (towns.size == 0) return null;
        GameTown town = GameTown.list[random.Range(GameTown.list.size)];
        if (town.production.size == 0) return null;
        TownResource res = town.production[random.Range(town.production.size)];
        if (res.count == 0) return null;

        mLastProd = phrase;

        string goodName = Localization.Get(res.name);
        return '\'' + Localization.Format("TradeProd" + phrase, town.name, goodName) + '\'';
    }

    /// <summary>
    /// Get a random demand info phrase.
    /// </summary>

    static public string GetRandomDemandInfo()
    {
        if (mDemandSayCount == 0) return null;
        int phrase;

        for (;;)
        {
            phrase = random.Range(mDemandSayCount);
            if (phrase == mLastDem && mDemandSayCount > 1) continue;
            break;
        }

        List<GameTown> towns = GameTown.list;
        if (towns.size == 0) return null;
        GameTown town = GameTown.list[random.Range(GameTown.list.size)];
        if (town.demand.size == 0) return null;
        TownResource res = town.demand[random.Range(town.demand.size)];
        if (res.count == 0) return null;

        mLastDem = phrase;

        string goodName = Localization.Get(res.name);
        return '\'' + Localization.Format("TradeNeed" + phrase, town.name, goodName) + '\'';
    }

    /// <summary>
    /// Get a random tip.
    /// </summary>

    static public string GetRandomTip ()
    {
        if (mTipCount == 0) return null;

        for (;;)
        {
            int phrase = random.Range(mTipCount);
            if (phrase == 0 || phrase == 12 || phrase == 22 || phrase == 32 || phrase == 34) continue;
            return Localization.Get("ProTip" + phrase);
        }
    }

    [RFC]
    void OnUpdatedFile (string path)
    {
        if (path.EndsWith(".png") && IsRelativeSubPath(path))
        {
            TNet.Tools.DeleteFile(path);

            if (path.StartsWith("Symbols/"))
            {
                ShipCloth.RefreshSymbol(Path.GetFileNameWithoutExtension(path.Substring("Symbols/".Length)));
            }
            else if (path.StartsWith("Pennants/"))
            {
                ShipPennant.RefreshTexture(Path.GetFileNameWithoutExtension(path.Substring("Pennants/".Length)));
            }
        }
    }

    /// <summary>
    /// Whether the path is relative and never steps above the folder it's resolved against.
    /// </summary>

    static bool IsRelativeSubPath (string path)
    {
        if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || path.IndexOf(':') != -1) return false;
        string[] parts = path.Split('/', '\\');
        for (int i = 0; i < parts.Length; ++i) if (parts[i] == "..") return false;
        return true;
    }

    /// <summary>
    /// Single instance reference -- GameConfig should always be accessed through here, unless the data was extracted already.
    /// </summary>

    void Awake ()
    {
        if (instance == null)
        {
            Debug.Log("Windward version " + UIVersion.Format(version));
            instance = this;
            mOnlineNotification = true;
            DontDestroyOnLoad(gameObject);

            TNManager.AddRCCs<GameBuilding>();
            TNManager.AddRCCs<GameTown>();
            TNManager.AddRCCs<GameShip>();
            TNManager.AddRCCs<Effect>();
            TNManager.AddRCCs<ExplodeSandBarrel>();
            TNManager.AddRCCs<ExplosiveProjectile>();

            LoadPlayerPrefs();
            Load();

            DateTime today = DateTime.Today;

            if (today.Month == 10 && today.Day > 25 || today.Month == 11 && today.Day < 3)
            {
                isHalloween = true;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy ()
    {
		if (instance == this)
		{
			instance = null;
			data = null;
		}
    }

    [System.NonSerialized]
    static TNet.DataNode mFactions;

    /// <summary>
    /// Faction configuration data should always be accessed through here.
    /// </summary>

    static public TNet.DataNode factions
    {
        get
        {
            if (mFactions != null) return mFactions;
            if (data == null) Load();
            return data.GetChild("Factions");
        }
    }

    /// <summary>
    /// Set faction data to null.
    /// </summary>

    static public void ResetFactionData() { mFactions = null; }

    [System.NonSerialized]
    static string[] mSymbols;

    /// <summary>
    /// Array of symbols available.
    /// </summary>

    static public string[] symbols
    {
        get
        {
            if (mSymbols != null) return mSymbols;
            if (data == null) Load();
            return data.GetChild<string[]>("symbols");
        }
    }

    /// <summary>
    /// Start listening for server option changes.
    /// </summary>

    protected override void OnEnable()
    {
        base.OnEnable();
        if (TNManager.client != null) TNManager.client.onServerOption += OnServerOption;
    }

    /// <summary>
    /// Stop listening for server option changes.
    /// </summary>

    void OnDisable ()
    {
        if (TNManager.client != null) TNManager.client.onServerOption -= OnServerOption;
    }

    /// <summary>
    /// A server-side option value has changed, and we got notification of it.
    /// </summary>

    void OnServerOption (DataNode node)
    {
        if (node.name == "Factions")
        {
            mFactions = node;
            UpdateLocalizationKeys();
        }
        else if (node.name == "symbols")
        {
            mSymbols = node.Get<string[]>();
        }
        else if (node.name == "minSpeed")
        {
            mMinSpeed = Mathf.Clamp01(node.Get<float>(1f - challengeScale * 0.7f));
        }
        else if (node.name == "maxSpeed")
        {
            mMaxSpeed = Mathf.Clamp01(node.Get<float>(1f));
        }
        else if (node.name == "Ships")
        {
            // Merge the ships received from the server with the ships already present.
            // New ships get added to the end, and old ships are overwritten.
            ships.Merge(node, true);
        }
        // 1.1.3 change
        else if (node.name == "skillCostMultiplier")
        {
            skillCostMultiplier = Mathf.Clamp(node.Get<float>(1f), 0.05f, 10f);
        }
        // 1.1.4 change, changes to options in place of the old client/channel one
        else if (node.name == "war")
        {
            mWar = node.Get<bool>();
        }
        else if (node.name == "playerShips")
        {
            mAllowPlayerShips = node.Get<bool>();
        }
        else if (node.name == "challenge")
        {
            mChallenge = Mathf.Clamp01(node.Get<float>());
        }
        else if (node.name == "damage")
        {
            mDamage = Mathf.Clamp01(node.Get<float>());
        }
        else if (node.name == "capStats")
        {
            mCap = node.Get<bool>();
        }
    }

    /// <summary>
    /// Update the localization keys to have a same-named prefix as the faction.
    /// </summary>

    void UpdateLocalizationKeys ()
    {
        if (mFactions != null)
        {
            for (int i = 0; i < mFactions.children.size; ++i)
            {
                DataNode faction    = mFactions.children[i];
                string  name        = faction.GetChild<string>("name");
                string  info        = faction.GetChild<string>("info");

                if (!string.IsNullOrEmpty(name))    Localization.ReplaceKey(faction.name, name);
                if (!string.IsNullOrEmpty(info))    Localization.ReplaceKey(faction.name + " Info", info);
            }
        }
    }

    /// <summary>
    /// Add a symbol to the list if it's a valid symbol file.
    /// </summary>

    static void AddSymbol (List<string> list, string file)
    {
        if (file.EndsWith(".png", System.StringComparison.CurrentCultureIgnoreCase))
        {
            file = Path.GetFileNameWithoutExtension(file);
            if (!list.Contains(file)) list.Add(file);
        }
    }

    /// <summary>
    /// Send the available options into the server's options.
    /// </summary>

    void OnNetworkJoinChannel (bool success, string msg)
    {
        if (success)
        {
            TNManager.SetTimeout(20);
            TNManager.playerDataNode.RemoveChild("tempShip");

            if (TNManager.channelID == 10000)
            {
                DataNode opts = TNManager.serverOptions;
                for (int i = 0; i < opts.children.size; ++i) OnServerOption(opts.children[i]);

                var client = TNManager.client;

                // Register the enabled mods when connected to a non-local server
                if (!TNServerInstance.isLocal)
                {
                    for (int i = 0; i < GlobalManager.enabledMods.size; ++i)
                    {
                        GlobalManager.Mod mod = GlobalManager.enabledMods[i];
                        if (mod.config != null) GlobalManager.assemblyMods.Add(mod, true);
                    }
                }

                // Build the array of all symbols
                if (mSymbols == null && TNManager.isAdmin)
                {
                    mSymbols = data.GetChild<string[]>("symbols");

                    TNet.List<string> symbols = new TNet.List<string>();
                    for (int i = 0; i < mSymbols.Length; ++i) symbols.Add(mSymbols[i]);

                    var mods = GlobalManager.enabledMods;

                    for (int i = 0; i < mods.size; ++i)
                    {
                        var mod = mods[i];

                        if (mod != null && mod.isEnabled)
                        {
                            var files = TNet.Tools.GetFiles(Path.Combine(mod.path, "Symbols/"), false);
                            if (files != null) for (int b = 0; b < files.Length; ++b) AddSymbol(symbols, files[b]);
                        }
                    }

                    mSymbols = symbols.ToArray();
                    TNManager.SetServerOption("symbols", mSymbols);

                    client.GetFiles("Symbols/", delegate(string path, string[] files)
                    {
                        if (files != null)
                        {
                            for (int i = 0; i < files.Length; ++i) AddSymbol(symbols, files[i]);
                            mSymbols = symbols.ToArray();
                            TNManager.SetServerOption("symbols", mSymbols);
                        }
                    });
                }

                if (!TNServerInstance.isLocal)
                {
                    // Ensure that the mods match
                    if (!GlobalManager.MatchEnabledMods())
                    {
                        string m1 = Localization.Get("Mod mismatch 2");
                        TNet.List<GlobalManager.Mod> required = GlobalManager.GetServerMods("Required Mods");

                        if (required != null && required.size > 0)
                        {
                            string line = required[0].name + " (v." + required[0].version + ")";

                            for (int i = 1; i < required.size; ++i)
                                line += ", " + required[i].name + " (v." + required[i].version + ")";
                            m1 = string.Format(m1, line);
                        }
                        else
                        {
                            m1 = string.Format(m1, "none");
                        }

                        UIDialogWindow.Show(Localization.Get("Mod mismatch 1"), m1,
                            null, delegate() { TNManager.Disconnect(); });
                        return;
                    }
                }
                else
                {
                    GlobalManager.SetServerMods();
                }

                if (!mOptionsSet)
                {
                    SyncOptions();
                }
                else if (mUpdateOptions && TNManager.isInChannel && TNManager.isAdmin && TNManager.channelID == 10000)
                {
                    mOptionsSet = true;
                    mUpdateOptions = false;
                    ForceSendOptions();
                }
            }
            else if (!TNServerInstance.isActive && mOnlineNotification)
            {
                mOnlineNotification = false;
                tno.Send("PC2", Target.Broadcast, TNManager.playerID, TNManager.playerName, TNManager.channelID, minVersion,
                    MyPlayer.activeFaction, (int)Application.platform, MyPlayer.isAnonymous, TNManager.isAdmin, TNet.Tools.externalAddress.ToString(),
                    Steam.username, Steam.steamID);
            }
        }
    }

	/// <summary>
	/// Another player is connecting to the game.
	/// </summary>

	[RFC]
	void PC2 (int playerID, string playerName, int channel, int otherVersion, int factionID, int platform, bool anon, bool admin, string addr, string username, string steamID)
	{
        if (playerID == TNManager.playerID) return;

        if (otherVersion > version) UIGameChat.AddCurrent(Localization.Get("Old version"), new Color(1f, 0.3f, 0f));
        if (anon && !TNManager.isAdmin) return;

		playerName	= NGUIText.StripSymbols(playerName);
        username    = NGUIText.StripSymbols(username);
		steamID		= NGUIText.StripSymbols(steamID);

        UIGameChat.Show();

        if (Steam.isActive)
        {
            string friend = Steam.GetFriendName(steamID);

            if (!string.IsNullOrEmpty(friend))
            {
                friend = NGUIText.StripSymbols(friend);
                string text = "[[url=p:" + playerName + "]" + playerName + "[/url]] (" + friend + ")";
                UIGameChat.AddCurrent(Localization.Format("Friend online", text), Color.yellow);
            }
        }

        if (!UIGameChat.IsIgnoring("join"))
        {
            string name2 = (TNManager.isAdmin ? playerName + " (" + steamID + ") [" + username + "]" : playerName + " (" + steamID.GetHashCode() + ")");
            string text2 = Localization.Format("X connected", name2);
            UIGameChat.AddMisc(text2, new Color(0.4f, 0.4f, 0.4f));
        }
	}

    /// <summary>
    /// A player has received a punishment.
    /// </summary>

    [RFC]
    void CW (string playerName, string reason, int gold, int tp, int kills, int quests, int trades, int inf,
        string steamID, string machineID)
    {
        UIGameChat.AddCurrent("Infraction #" + inf + " (" + reason + ") by " + GetClickableName(playerName) + ": " +
            GameTools.FormatGold(gold) + " and is (TP) " + tp + " with " + kills + " kills (infraction #" + inf + ")", Color.yellow);

        string text = "Infraction #" + inf + " (" + reason + ") by " + playerName + " (" + steamID + ", " + machineID + "): " +
            gold.ToString("N0") + " " + tp + " " + kills + " " + quests + " " + trades;

        GameTools.Log(text, "Debug/wwlog.txt");
    }

    static string GetClickableName (string name) { return "[[url=p:" + name + "]" + name + "[/url]]"; }

    /// <summary>
    /// A new report has been submitted by one of the players.
    /// </summary>

    [RFC]
    void Report (string playerName, string text)
    {
        UIGameChat.AddCurrent("Report by " + GetClickableName(playerName) + ": " + text, Color.yellow);
        GameTools.Log("REPORT by [" + playerName + "]: " + text, "log.txt");
    }

    /// <summary>
    /// A new bug report has been submitted by one of the players.
    /// </summary>

    [RFC]
    void Bug (string playerName, string text)
    {
        UIGameChat.AddCurrent("Bug report by " + GetClickableName(playerName) + ": " + text, Color.yellow);
        GameTools.Log("BUG by [" + playerName + "]: " + text, "log.txt");
    }

    /// <summary>
    /// A list of mods has been received from a player.
    /// </summary>

    [RFC]
    void OnSetMods (List<GlobalManager.Mod> savedMods)
    {
    }

    /// <summary>
    /// Data is being sent to the server in chunks.
    /// </summary>

    [RFC]
    void OnSetData (byte[] data)
    {
    }

    /// <summary>
    /// Admin command to summon everyone for a specific region.
    /// </summary>

    [RFC]
    void Summon (int regionID)
    {
        MyPlayer.isObserver = false;
        MyPlayer.TravelTo(regionID, GameZone.RegionType.World);
    }

    /// <summary>
    /// Kick the player.
    /// </summary>

    [RFC]
    void Kick () { TNManager.Disconnect(); }

    /// <summary>
    /// Disable mods for the player.
    /// </summary>

    [RFC]
    void DisM () { canUseMods = false; }

    /// <summary>
    /// Set the stat scaling state (forced).
    /// </summary>

    [RFC]
    void SetStatScaling (bool val)
    {
        if (mForceScaling != val)
        {
            mForceScaling = val;

            if (TNManager.isAdmin) UIGameChat.AddCurrent("Stat scaling: " + val, Color.yellow);

            // Mechanics have changed -- units must be updated
            foreach (GameShip unit in GameShip.list) if (unit) unit.UpdateStatsAndTalents();
        }
    }

    /// <summary>
    /// Reset the flags.
    /// </summary>

    void OnNetworkLeaveChannel () { mForceScaling = false; }

    /// <summary>
    /// All environments and the menus use a common abstraction to define the types of reactions different objects have in regards to each other.
    /// </summary>

    public enum Reaction
    {
        /// <summary>
        /// Non-allied unit that attacks the player on sight.
        /// </summary>

        Hostile,

        /// <summary>
        /// Can be traded with.
        /// </summary>

        Neutral,

        /// <summary>
        /// Can be healed and repaired by the player.
        /// </summary>

        Friendly,
    }

    /// <summary>
    /// This generic callback function is used by generating delegates.
    /// </summary>

    public delegate void GenerateDelegate (PlayerItem item);

    /// <summary>
    /// For other mods to specify their faction-related callbacks.
    /// </summary>

    static public OnGetFactionReaction onGetReaction = null;

    /// <summary>
    /// For other mods to specify their unit-related callbacks.
    /// </summary>

    static public OnGetUnitFactionReaction onGetUnitReaction = null;

    /// <summary>
    /// Callback function for modders wanting to listen for config loading being complete.
    /// </summary>

    public delegate void OnConfigLoaded();

    /// <summary>
    /// Callback function for modders wanting to have control over faction reputations.
    /// </summary>

    public delegate Reaction OnGetFactionReaction(int faction0, int faction1);

    /// <summary>
    /// Callback function for modders wanting to have control over unit reputations.
    /// </summary>

    public delegate Reaction OnGetUnitFactionReaction(GameUnit unit0, GameUnit unit1);

    /// <summary>
    /// Get the reaction of one faction towards another.
    /// </summary>

    static public Reaction GetReaction (int faction0, int faction1)
    {
        if (onGetReaction != null) return onGetReaction(faction0, faction1);
        if (GameZone.isFFA) return Reaction.Hostile;
        if (faction0 == faction1) return Reaction.Friendly;
        if (faction0 == 0 || faction1 == 0) return Reaction.Hostile;
        if (alwaysAtWar) return Reaction.Hostile;
        if (GameZone.regionType == GameZone.RegionType.Duel) return Reaction.Hostile;
        if (!GameZone.isContested) return Reaction.Neutral;
        return Reaction.Hostile;
    }

    /// <summary>
    /// Get the reaction of one unit towards another.
    /// </summary>

    static public Reaction GetReaction (GameUnit a, GameUnit b)
    {
        if (onGetUnitReaction != null) return onGetUnitReaction(a, b);
        if (a == b) return Reaction.Friendly;
        if (a == null || b == null) return Reaction.Neutral;
        if (GameZone.isFFA) return Reaction.Hostile;

        // Ships on a smuggling run are hostile to NPC ships that aren't
        if (a is GameShip && b is GameShip && (a.player == null || b.player == null))
        {
            if (QuestSmuggle.IsActiveOn(a) != QuestSmuggle.IsActiveOn(b)) return Reaction.Hostile;
        }

        if (a.factionID == b.factionID)
        {
            if (onGetReaction != null) return onGetReaction(a.factionID, b.factionID);
            return Reaction.Friendly;
        }

        if (GameZone.isContested && a.factionID != 0 && b.factionID != 0)
        {
            if (GameZone.regionType == GameZone.RegionType.Battle) return Reaction.Hostile;
            return (a.HasBuff<BuffWhiteFlag>() || b.HasBuff<BuffWhiteFlag>()) ? Reaction.Neutral : Reaction.Hostile;
        }
        return GetReaction(a.factionID, b.factionID);
    }

    /// <summary>
    /// Get the faction's data node.
    /// </summary>

    static public DataNode GetFaction (int id)
    {
        if (id < 0) return null;
        DataNode root = factions;
        return (root != null && id < root.children.size) ? root.children[id] : null;
    }

    /// <summary>
    /// Get the name of the specified faction.
    /// </summary>

    static public string GetFactionName (int id)
    {
        if (id < 0) return null;
        DataNode root = factions;

        if (root != null && id < root.children.size)
        {
            DataNode node = root.children[id];
            string name = node.GetChild<string>("name");

            if (!string.IsNullOrEmpty(name))
                return name;

            return Localization.Get(node.name);
        }
        return null;
    }

    /// <summary>
    /// Get the info of the specified faction.
    /// </summary>

    static public string GetFactionInfo (int id)
    {
        if (id < 0) return null;
        DataNode root = factions;

        if (root != null && id < root.children.size)
        {
            DataNode node = root.children[id];
            string info = node.GetChild<string>("info");

            if (!string.IsNullOrEmpty(info))
                return info;

            return Localization.Get(node.name + " Info");
        }
        return null;
    }

    /// <summary>
    /// Retrieve a value from the config file.
    /// </summary>

    static public T Get<T> (string name, T defaultVal)
    {
        return (data != null) ? data.GetChild<T>(name, defaultVal) : defaultVal;
    }

    /// <summary>
    /// Config values related to damage of specific types.
    /// </summary>

    static public DamageConfig GetDamageConfig (PlayerItem.DamageType type)
    {
        DamageConfig dmg = null;
        int typeVal = (int)type;

        if (data != null && !mDmgConfig.TryGetValue(typeVal, out dmg))
        {
            DataNode dmgConfig = data.GetChild("Damage Config");
            
            if (dmgConfig == null)
            {
                Debug.LogError("Configuration is missing the Damage Config section!");
            }
            else
            {
                dmg = dmgConfig.GetChild<DamageConfig>(type.ToString());
            }

            if (dmg == null)
            {
                dmg = new DamageConfig();
            }
            mDmgConfig[typeVal] = dmg;
        }
        return dmg;
    }

    /// <summary>
    /// Get a faction's specialization skills.
    /// </summary>

    static public string[] GetFactionSkills (int id)
    {
        DataNode node = GetFaction(id);
        return (node != null) ? node.GetChild<string[]>("Skills") : null;
    }

    /// <summary>
    /// Faction color is used to highlight faction decals on ships, as well as to tint some of the UI elements.
    /// </summary>

    static public Color GetFactionColor (int id)
    {
        Color c;

        if (!mFactionColors.TryGetValue(id, out c))
        {
            DataNode faction = GetFaction(id);
            c = (faction != null) ? faction.GetChild<Color>("color") : Color.white;
            mFactionColors[id] = c;
        }
        return c;
    }

    /// <summary>
    /// Get the faction's suggested color for text to be written in.
    /// </summary>

    static public Color GetFactionTextColor (int id)
    {
        Color c = GetFactionColor(id);
        float max = 0.5f + 0.5f * Mathf.Max(c.r, Mathf.Max(c.g, c.b));
        c.r = Mathf.Lerp(1f, c.r, max);
        c.g = Mathf.Lerp(1f, c.g, max);
        c.b = Mathf.Lerp(1f, c.b, max);
        return c;
    }

    /// <summary>
    /// Get the rate of experience gain from the specific faction.
    /// </summary>

    static public float GetFactionXpMultiplier (int id)
    {
        DataNode faction = GetFaction(id);
        if (faction == null) return 1f;

        DataNode mults = faction.GetChild("Multipliers");
        if (mults == null) return 1f;

        float hull          = mults.GetChild<float>(GameTools.statHull);
        float sails         = mults.GetChild<float>(GameTools.statSails);
        float speed         = mults.GetChild<float>(GameTools.statSpeed);
        float mobility      = mults.GetChild<float>(GameTools.statMobility);
        float damage        = mults.GetChild<float>(GameTools.statDamage);
        float accuracy      = mults.GetChild<float>(GameTools.statAccuracy);
        float diplomacy     = mults.GetChild<float>(GameTools.statDiplomacy);

        #region xpGainRate clamp to 80% min and 120% max -- needed for proper XP gain rate

        hull        = Mathf.Clamp(hull,     0.8f,   1.2f);
        sails       = Mathf.Clamp(sails,    0.8f,   1.2f);
        speed       = Mathf.Clamp(speed,    0.8f,   1.2f);
        mobility    = Mathf.Clamp(mobility, 0.8f,   1.2f);
        damage      = Mathf.Clamp(damage,   0.8f,   1.2f);
        accuracy    = Mathf.Clamp(accuracy, 0.8f,   1.2f);
        diplomacy   = Mathf.Clamp(diplomacy, 0.8f,  1.2f);

        #endregion

        float scale = (hull + sails + speed + mobility + damage + accuracy + diplomacy) / 7f;
        return GameTools.GetXpGainRate(scale);
    }

    /// <summary>
    /// Get a talent entry from the system.
    /// </summary>

    static public DataNode GetTalent (string name) { return data.GetChild("Talents", true).GetChild(name); }

    /// <summary>
    /// Get a talent value.
    /// </summary>

    static public float GetTalentValue (string talentName, string fieldName, int points, float defaultValue = 0f)
    {
        if (points == 0) return defaultValue;

        DataNode talent = GetTalent(talentName);

        if (talent == null) return defaultValue;
        int maxPoints = talent.Get<int>();
        if (maxPoints < 1) return defaultValue;
        DataNode field = talent.GetChild(fieldName);

        if (field != null)
        {
            Vector2 val = field.Get<Vector2>();

            return (maxPoints > 1) ? Mathf.Lerp(val.x, val.y, (float)(points - 1) / (maxPoints - 1)) : val.x;
        }
        return defaultValue;
    }

    /// <summary>
    /// Get a list of town climates that produce the specified resource.
    /// </summary>

    static public string GetResourceClimates (string resName)
    {
        // Parse off the numbered portion of the resource name
        if (resName.Length > 3 && (resName.StartsWith("Res")))
        {
            int resID = 0;
            if (int.TryParse(resName.Substring(3), out resID))
            {
                return GetResourceClimates(resID);
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Get a list of town climates that produce the specified resource.
    /// </summary>

    static public string GetResourceClimates (int resID)
    {
        string retVal = string.Empty;

        if (mTownProduction == null)
            return retVal;

        for (int i = 0; i < mTownProduction.children.size; ++i)
        {
            string res = mTownProduction.children[i].name;

            if ((resID < res.Length) && (res[resID] == 'x'))
            {
                string cli = Localization.Get(ZoneData.GetClimate(i).ToString());

                if (string.IsNullOrEmpty(retVal))
                {
                    retVal = cli;
                }
                else
                {
                    retVal += ", " + cli;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Get the strength field of the specified talent.
    /// </summary>

    static public float GetTalentStrength (string talentName, int points)
    {
        return (points > 0) ? GetTalentValue(talentName, "strength", points) : 0f;
    }

    /// <summary>
    /// Get the duration field of the specified talent.
    /// </summary>

    static public float GetTalentDuration (string talentName, int points)
    {
        return (points > 0) ? GetTalentValue(talentName, "duration", points) : 0f;
    }

    /// <summary>
    /// Prefix used when generating random item names.
    /// </summary>

    public enum Prefix
    {
        /// <summary>
        /// Don't chose automatically.
        /// </summary>

        Auto,

        /// <summary>
        /// Wood-style items.
        /// </summary>

        Wood,

        /// <summary>
        /// Sail-style items.
        /// </summary>

        Cloth,

        /// <summary>
        /// Metal-style items.
        /// </summary>

        Metal,

        /// <summary>
        /// Person-style items.
        /// </summary>

        Person,
    }

    /// <summary>
    /// Some rewards are biased towards a certain set of behaviors.
    /// </summary>

    public enum Bias
    {
        /// <summary>
        /// No bias is applied.
        /// </summary>

        None,

        /// <summary>
        /// Stats are more or less evenly split.
        /// </summary>

        Balanced,

        /// <summary>
        /// Stats are biased towards defense.
        /// </summary>

        Defense,

        /// <summary>
        /// Stats are biased towards offense.
        /// </summary>

        Offense,

        /// <summary>
        /// Stats are biased towards support.
        /// </summary>

        Support,
    }

    /// <summary>
    /// Which side is responsible for damage calculations in PvP situations.
    /// </summary>

    public enum DamageApplication
    {
        /// <summary>
        /// The host is responsible for damage calculations.
        /// </summary>

        Host,

        /// <summary>
        /// Client that owns the attacking unit is responsible for damage calculations.
        /// </summary>

        Source,

        /// <summary>
        /// Client that owns the target unit is responsible for damage calculations.
        /// </summary>

        Target,
    }
}
