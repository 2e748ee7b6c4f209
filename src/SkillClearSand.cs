/*
 * Lobs a sand barrel (ExplodeSandBarrel) at the targeted spot. The barrel is a networked object
 * created through RCC 18, which gives it its flight; on impact it blows up the building it hits or
 * leaves a crater of clear sand behind.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Clear sand skill: blasts away sand banks and structures.
/// </summary>

public class SkillClearSand : TargetableSkill
{
	NamedInt[] reqRes;

	public override NamedInt[] baseResources { get { if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("powder", 2) }; return reqRes; } }
	public override string skillIcon { get { return "Skill - Clear Sand"; } }
	public override float baseCooldown { get { return 10f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 5f; } }
	public override float minRange { get { return 3f; } }
	public override float maxRange { get { return 14f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	protected override void Awake ()
	{
		base.Awake();
		TNManager.AddRCCs<SkillClearSand>();
	}

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		Vector3 start = mUnit.position + Vector3.up;
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos);
		Vector3 rot = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		tno.Send("PlayCS", Target.All, start);
		TNManager.CreateEx(18, false, "Prefabs/Sand Barrel", start, vel, rot);
	}

	[RFC] protected void PlayCS (Vector3 pos) { GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, Random.Range(0.8f, 1.2f), pos); }

	/// <summary>
	/// Create the sand barrel in flight.
	/// </summary>

	[RCC(18)]
	static GameObject OnCreateSandBarrel (GameObject prefab, Vector3 pos, Vector3 vel, Vector3 angVel)
	{
		GameObject go = Drararix.DynamicRoot.Create(prefab, pos, Quaternion.identity);
		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;
		return go;
	}
}
