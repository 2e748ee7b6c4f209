using TNet;
using UnityEngine;

public abstract class SkillBuildStructure : TargetableSkill
{
	public override SkillType type { get { return SkillType.Peace; } }

	public override float baseCooldown { get { return 20f; } }
	public override string[] eliminationLayers { get { return new string[] { "Default", "Hull" }; } }
	public override float minHeight { get { return 0f; } }
	public virtual float maxSlopeAngle { get { return 30f; } }
	public virtual string  prefabPath { get { return null; } }
	public virtual float   placeRadius { get { return 1.5f; } }
	public override float  maxRange { get { return 7f; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			if (GameBuilding.list.size > Mathf.RoundToInt(ZoneCreator.sizeMultiplier * 39)) return false;
			GameAirShip air = mUnit as GameAirShip;
			return air == null || !air.isFlying;
		}
	}

	/// <summary>
	/// Determine whether the tower can be created.
	/// </summary>

	protected override string OnValidateTarget (Vector3 pos, GameUnit unit)
	{
		PFNode node = (mUnit is GameShip && (mUnit as GameShip).canGoOnLand) ?
			GameTools.FindClosestValidNode(pos, 0f, 5f, 9f, true, true, true) :
			GameTools.FindClosestValidNode(pos, -5f, 0f, 9f, true, true, true);

		if (node == null)
		{
			if (mTarget != null) mTarget.color = Color.red;
			return "Invalid location";
		}

		// Check if the ground is too steep
		Terrain terrain = ZoneCreator.terrain;

		if (terrain != null && maxSlopeAngle < 90f)
		{
			// Terrain is always at offset 0,0
			// Terrain position is the corner of the terrain, so it needs to be shifted
			// Terrain position also defines its height, so it doesn't need to be taken into consideration

			float ext = ZoneCreator.terrainSize * 0.5f - 1f;
			
			if (Mathf.Abs(pos.x) > ext || Mathf.Abs(pos.z) > ext)
			{
				if (mTarget != null) mTarget.color = Color.red;
				return "Invalid location";
			}

			// maxSlopeAngle defines the maximum angle of "solid ground". The range is performed in 45 degree circles (0-45-90-135-180-225-270-315-360).

			float maxDelta = Mathf.Tan(Mathf.Deg2Rad * maxSlopeAngle) * placeRadius;
			const int angleStep = 45;

			// Start at north and go clock-wise. If the slope is too steep, return the "too steep" result.
			Vector3 dir = Vector3.forward * placeRadius;
			Quaternion rot = Quaternion.Euler(0f, (float)angleStep, 0f);
			float terrainRelToGround = terrain.transform.position.y;

			for (int i = 0; i < 360; i += angleStep)
			{
				// Don't allow setups above the maxHeight
				float terrainY = terrain.SampleHeight(pos + dir);
				float realY = terrainRelToGround + terrainY;

				if (realY > maxHeight)
				{
					if (mTarget != null) mTarget.color = Color.red;
					return "Invalid location";
				}
				if (realY < minHeight && MyPlayer.talentPoints < 200)
				{
					if (mTarget != null) mTarget.color = Color.red;
					return "Invalid location";
				}

				// Don't allow based on maxSlopeAngle above water
				if (realY > 0 && Mathf.Abs(realY - pos.y) > maxDelta)
				{
					if (mTarget != null) mTarget.color = Color.red;
					return "Too steep";
				}
				dir = rot * dir;
			}
		}
		return null;
	}

	/// <summary>
	/// The structure has been created.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);
		string fn = prefabPath;

		if (!string.IsNullOrEmpty(fn))
		{
			float pitch = UnityEngine.Random.Range(0.8f, 1.2f);
			PlayBuildSound(pos, pitch);
			tno.Send("PlayBuildSound", Target.Others, pos, pitch);
			GameBuilding.Create(prefabPath, pos, UnityEngine.Random.Range(0f, 360f), placeRadius, 1f, mUnit.factionID, 0f);
		}
	}

	[RFC] protected void PlayBuildSound (Vector3 pos, float pitch)
	{
		GameTools.PlaySound(GameAudio.instance.build, 1f, pitch, pos, false, GameTools.priority.Always);
	}
}
