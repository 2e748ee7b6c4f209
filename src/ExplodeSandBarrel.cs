using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Sand barrel explosion logic.
/// </summary>

public class ExplodeSandBarrel : TNBehaviour
{
	public GameObject[] detach;

	Transform mTrans;
	bool mArmed = true;

	/// <summary>
	/// Randomize the pitch of the explosion sound.
	/// </summary>

	void Awake ()
	{
		mTrans = transform;

		AudioSource aud = GetComponent<AudioSource>();
		if (aud != null) aud.pitch = Random.Range(0.8f, 1.2f);
	}

	/// <summary>
	/// Ignore collision with nearby objects other than the terrain after creation.
	/// </summary>

	void Start ()
	{
		Collider[] cols = Physics.OverlapSphere(mTrans.position, 1f);
		Collider ownCollider = GetComponentInChildren<Collider>();

		foreach (Collider col in cols)
		{
			if (col != ownCollider && col.GetComponent<Terrain>() == null)
			{
				Physics.IgnoreCollision(col, ownCollider, true);
			}
		}
	}

	/// <summary>
	/// Register the first sand barrel collision by detonating the parent building if present.
	/// </summary>

	void OnCollisionEnter (Collision col)
	{
		if (mArmed && tno.isMine)
		{
			mArmed = false;

			GameBuilding building = (col != null) ? col.collider.GetComponentInParent<GameBuilding>() : null;

			if (building != null)
			{
				bool remove = true;

				if (building.isActive)
				{
					if (GameZone.isInCombat) remove = false;
				}
				else if (building.factionID != 0 && GameZone.isInCombat) remove = false;

				if (remove)
				{
					if (building.explosion != null)
					{
						GameObject go = DynamicRoot.Create(building.explosion, building.position, Quaternion.identity);
						DynamicRoot.Destroy(go, 5f);
						tno.Send("CreateBuildingExplosion", Target.Others, building.id);
					}
					else tno.Send("CreateSandExplosion", Target.All, mTrans.position);

					building.DestroySelf();
					DestroySelf();
				}
				else
				{
					tno.Send("CreateSandExplosion", Target.All, mTrans.position);
					DestroySelf();
				}
			}
			else
			{
				// Explode the barrel and leave a clear sand behind it
				tno.Send("CreateSandExplosion", Target.All, mTrans.position);
				TNManager.CreateEx(17, true, "Prefabs/Clear Sand", mTrans.position, 5.0f);
				DestroySelf();
			}
		}
	}

	/// <summary>
	/// Explode the barrel if it's under water.
	/// </summary>

	void FixedUpdate ()
	{
		if (mTrans.position.y < 0f) OnCollisionEnter(null);
	}

	/// <summary>
	/// Create the sand explosion.
	/// </summary>

	[RFC] protected void CreateSandExplosion (Vector3 pos)
	{
		if (detach != null)
		{ 
			foreach (GameObject go in detach)
			{
				go.transform.parent = DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}

		GameObject ex = DynamicRoot.Create("Prefabs/Explosion - Terrain", pos, Quaternion.identity);
		Destroy(ex, 4f);
	}

	/// <summary>
	/// Create the building explosion.
	/// </summary>

	[RFC]
	protected void CreateBuildingExplosion (int unitID)
	{
		GameBuilding building = GameUnit.Find(unitID) as GameBuilding;

		if (building != null)
		{
			GameObject ex = DynamicRoot.Create(building.explosion, building.position, Quaternion.identity);
			DynamicRoot.Destroy(ex, 5f);
		}
	}

	/// <summary>
	/// Clear sand remote call.
	/// </summary>

	[RCC(17)]
	static GameObject OnRemoveSand (GameObject prefab, Vector3 pos, float radius)
	{
		ZoneCreator.ModifyTerrain(pos, radius, -3f, -2f, 2f, true);

		GameObject go = GameRoot.AddChild(prefab, pos, Quaternion.identity);
		go.name = prefab.name;

		// Trees tend to float in the air above the edges of the sand due to source heights being above the crater heights.
		// Re-paint the trees after creating the crater, extending the radius just a bit.
		TreeInvalidator ti = go.GetComponent<TreeInvalidator>();
		if (ti != null) ti.radius = radius + 1f;
		return go;
	}
}
