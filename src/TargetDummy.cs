using UnityEngine;
using TNet;
using System.Collections.Generic;

/// <summary>
/// This building is the same as a boss, except with deeper pockets.
/// </summary>

public class TargetDummy : GameBuilding
{
	const float updateInterval = 10f;

	public float armorMultiplier = 2f;
	public int resists = 3;

	static System.Collections.Generic.List<TargetDummy> mList = new System.Collections.Generic.List<TargetDummy>();
	static Dictionary<uint, float> mDPS = new Dictionary<uint, float>();
	static Dictionary<uint, float> mHPS = new Dictionary<uint, float>();

	/// <summary>
	/// You don't get XP for killing it.
	/// </summary>

	public override float xp { get { return 0f; } }

	/// <summary>
	/// Dock map icon.
	/// </summary>

	public override string mapIcon { get { return "Map Icon - Dock"; } }

	/// <summary>
	/// Target dummies are to be ignored by the AI.
	/// </summary>

	public override bool ignoredByAI { get { return true; } }

	/// <summary>
	/// Add this object to the static list of dummies.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		mList.Add(this);
	}

	/// <summary>
	/// Remove this object from the static list of dummies.
	/// </summary>

	protected override void OnDisable ()
	{
		base.OnDisable();
		mList.Remove(this);
	}

	/// <summary>
	/// The damage will be logged, showing up periodically as a summary.
	/// </summary>

	[RFC(21)]
	protected override void AdjustRFC (float primary, float secondary, uint srcID, float threshold)
	{
		if (secondary == 0f)
		{
			if (primary != 100000f && primary != 0f)
			{
				float val = primary * maxHealth;
				ShowDamage(val);

				if (val < 0f)
				{
					if (mDPS.ContainsKey(srcID))
					{
						mDPS[srcID] -= val;
					}
					else
					{
						mDPS[srcID] = -val;
					}
				}
				else if (mHPS.ContainsKey(srcID))
				{
					mHPS[srcID] += val;
				}
				else
				{
					mHPS[srcID] = val;
				}
			}

			if (onDamage != null) onDamage(primary, secondary, srcID);
		}
		else OnAdjustHP(0f, secondary);
	}

	/// <summary>
	/// Apply an armor bonus.
	/// </summary>

	protected override void SetInitialStats ()
	{
		int mod = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(GameZone.challengeLevel));
		int armor = 100 + Mathf.RoundToInt(mod * armorMultiplier);

		AdjustBaseStat(GameTools.statHull, 5000000);
		AdjustBaseStat(GameTools.statArmor, armor);
		AdjustBaseStat(GameTools.statResHeat, resists);
		AdjustBaseStat(GameTools.statResCold, resists);
		AdjustBaseStat(GameTools.statResAcid, resists);
		AdjustBaseStat(GameTools.statResEle, resists);

		InvokeRepeating("PeriodicSummary", updateInterval, updateInterval);
	}

	/// <summary>
	/// Show a summary of the DPS/HPS of the players inflicting damage.
	/// </summary>

	void PeriodicSummary ()
	{
		if (mList[0] != this) return;

		if (mDPS.Count > 0 || mHPS.Count > 0)
		{
			if (tno.isMine)
			{
				foreach (KeyValuePair<uint, float> pair in mDPS)
				{
					GameUnit unit = GameUnit.Find(pair.Key);
					if (unit == null) continue;
					int dps = Mathf.RoundToInt(pair.Value / updateInterval);
					string val = "DPS: " + dps.ToString("N0");
					unit.AddHudText(val, Color.yellow, updateInterval, false);
					if (MyPlayer.ship == unit) UIGameChat.AddCurrent(val, Color.yellow);
				}

				foreach (KeyValuePair<uint, float> pair in mHPS)
				{
					GameUnit unit = GameUnit.Find(pair.Key);
					if (unit == null) continue;
					int hps = Mathf.RoundToInt(pair.Value / updateInterval);
					string val = "HPS: " + hps.ToString("N0");
					unit.AddHudText(val, Color.green, updateInterval, false);
					if (MyPlayer.ship == unit) UIGameChat.AddCurrent(val, Color.green);
				}
			}
			mDPS.Clear();
			mHPS.Clear();
		}
	}
}
