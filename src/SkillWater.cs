/*
 * Lobs a healing water barrel toward a point. The owner decides the barrel's healing, size and
 * heal-over-time mode and sends them to every client, and each client spawns its own physics
 * barrel. The enlarged flag widens the radius, lowers healing and lengthens the cooldown, while
 * healOverTime is passed on to the barrel. Both flags depend on boss tier or, for the local ship,
 * on having the water stat and not holding Shift. They are therefore captured at use time rather
 * than recomputed on receivers.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Water Barrel skill: the barrel heals in a circle where it lands.
/// </summary>

public class SkillWater : TargetableSkill
{
	NamedInt[] reqRes;

	bool enlarged
	{
		get
		{
			// Bosses above tier 2 always use the large splash; the local player opts out by
			// holding either Shift key.
			if (mUnit.bossTier > 2) return true;

			if (MyPlayer.ship == mUnit && mUnit.GetStat(GameTools.statWater, true) > 0)
			{
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) return false;
				return true;
			}
			return false;
		}
	}

	bool healOverTime
	{
		get
		{
			// The threshold is one tier lower than for enlarged, so tier 2 bosses heal over time
			// at normal size.
			if (mUnit.bossTier > 1) return true;

			if (MyPlayer.ship == mUnit && mUnit.GetStat(GameTools.statWater, true) > 0)
			{
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) return false;
				return true;
			}
			return false;
		}
	}

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("powder", 3) };
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			float cd;

			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Support)
				cd = Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Sup2"));
			else cd = base.cooldown;
			// The enlarged shot costs 25% more cooldown, so 12 s becomes 15 s.
			return enlarged ? cd * 1.25f : cd;
		}
	}

	public override string skillIcon { get { return "Skill - Water"; } }
	public override float baseCooldown { get { return 15f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return enlarged ? 7f : 4f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			if (mUnit.player != null && !GameZone.isForcedPvP && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested) return false;
			return true;
		}
	}

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition;
		var ship = target as GameShip;

		// Calculate the position that the target will likely occupy when the barrel gets there
		if (ship) pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / 2f);
		return pos;
	}

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		// Deviate the accuracy a bit
		float devi = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy, true));
		pos.x += Random.Range(-devi, devi);
		pos.z += Random.Range(-devi, devi);

		Vector3 firePos = mUnit.position + Vector3.up;
		Vector3 angVel = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(firePos, pos, 2f);
		// The flags are sampled here, on the machine whose keyboard they depend on, and sent as
		// parameters.
		bool enlarged = this.enlarged;
		bool healOverTime = this.healOverTime;

		float healing = GetHealing(mUnit.maxSupport);
		// Example: a maxSupport of 10 heals 70, or 56 when enlarged, doubling to 112 on a crit.
		if (enlarged) healing *= 0.8f;

		if (mUnit.doCrit) healing *= 2f;
		tno.Send("OnWater2", Target.All, firePos, vel, angVel, Random.Range(0.8f, 1.2f), healing, enlarged, healOverTime);
	}

	static public float GetHealing(float diploStat)
	{
		return diploStat * 7f;
	}

	[RFC]
	protected void OnWater (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength)
	{
		// Play the sound
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos, false, 128);

		// Create the barrel
		GameObject barrel = DynamicRoot.Create("Prefabs/Water Barrel", pos, Quaternion.identity);
		Rigidbody rb = barrel.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		// Barrel should not collide with the unit that fired it
		var wb = barrel.GetComponent<WaterBarrel>();
		wb.factionID = mUnit.factionID;
		wb.source = mUnit;
		wb.baseDamage = strength;
		wb.IgnoreCollision(barrel.GetComponentInChildren<Collider>(), mUnit.colliders);
	}

	[RFC]
	protected void OnWater2 (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength, bool enlarged, bool healOverTime)
	{
		// Play the sound
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos, false, 128);

		// Create the barrel
		GameObject barrel = DynamicRoot.Create("Prefabs/Water Barrel", pos, Quaternion.identity);
		Rigidbody rb = barrel.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		// Barrel should not collide with the unit that fired it
		var wb = barrel.GetComponent<WaterBarrel>();
		wb.factionID = mUnit.factionID;
		wb.source = mUnit;
		wb.baseDamage = strength;
		// Both flags come from the sender, so every client builds the same kind of barrel.
		wb.enlarged = enlarged;
		wb.healOverTime = healOverTime;
		wb.IgnoreCollision(barrel.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
