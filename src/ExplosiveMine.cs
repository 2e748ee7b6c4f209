using UnityEngine;
using System.Collections;
using TNet;
using Drararix;

/// <summary>
/// Explosive mine logic.
/// </summary>

public class ExplosiveMine : TNBehaviour
{
	public GameObject explosionPrefab;

	[System.NonSerialized] public float damageToHull = 300f;
	[System.NonSerialized] public float damageToSails = 300f;
	[System.NonSerialized] public GameUnit source;
	[System.NonSerialized] public int factionID;

	const float explosionRadius = 5f;
	const float explosionForce = 30000f;

	Transform mTrans;
	Rigidbody mRb;
	bool mActive = true;

	/// <summary>
	/// Cache the components and start the coroutines.
	/// </summary>

	void Start ()
	{
		mTrans = transform;
		mRb = rigidbody;
		StartCoroutine("PeriodicSync");
		StartCoroutine("ExpBarrelUpdate");
	}

	/// <summary>
	/// Periodic position synchronization in case the mine is spawned within a TNObject.
	/// </summary>

	IEnumerator PeriodicSync ()
	{
		for (; ; )
		{
			yield return new WaitForSeconds(4f);
			if (!mActive) break;

			if (tno.isMine)
			{
				tno.Send("ExpBarPos", Target.OthersSaved, mTrans.position);
			}
		}
	}

	/// <summary>
	/// Position update.
	/// </summary>

	[RFC] protected void ExpBarPos (Vector3 v)
	{
		mTrans.position = v;
	}

	/// <summary>
	/// Periodic explosion.
	/// </summary>

	IEnumerator ExpBarrelUpdate ()
	{
		for (; ; )
		{
			yield return new WaitForSeconds(15f);

			if (tno.isMine)
			{
				ExplodeNow();
			}
		}
	}

	/// <summary>
	/// Explode on collision with a ship that we are hostile to.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		if (mActive && tno.isMine)
		{
			GameShip ship = NGUITools.FindInParents<GameShip>(col.gameObject);

			if (ship != null && ship != source)
			{
				GameConfig.Reaction reaction = (source != null) ? GameConfig.GetReaction(source, ship) : GameConfig.GetReaction(factionID, ship.factionID);
				if (reaction == GameConfig.Reaction.Hostile) ExplodeNow();
			}
		}
	}

	/// <summary>
	/// Forced explosion.
	/// </summary>

	public void ExplodeNow ()
	{
		if (mActive)
		{
			mActive = false;
			tno.Send("ExplodeB", Target.All);
			DestroySelf();
		}
	}

	/// <summary>
	/// Explode the object.
	/// </summary>

	[RFC] protected void ExplodeB ()
	{
		mActive = false;
		renderer.enabled = false;

		Vector3 pos = mTrans.position;
		if (pos.y < 0) pos.y = 0;

		GameObject go = DynamicRoot.Create(explosionPrefab, pos, Quaternion.identity);
		DynamicRoot.Destroy(go, 4f);
		pos.y -= 1f;

		Collider[] cols = Physics.OverlapSphere(pos, explosionRadius);
		List<Rigidbody> used = new List<Rigidbody>();

		foreach (Collider col in cols)
		{
			Rigidbody rb = NGUITools.FindInParents<Rigidbody>(col.gameObject);

			if (rb != null && !used.Contains(rb))
			{
				used.Add(rb);
				if (mRb == rb) continue;

				GameShip ship = rb.GetComponent<GameShip>();

				if (ship != null && ship.isActive)
				{
					ship.AddExplosionForce(explosionForce, pos, explosionRadius);

					if (ship.tno.isMine)
					{
						float d = Vector3.Distance(ship.position, pos);
						float dmg = 1f - Mathf.Clamp01((d - 1f) / (explosionRadius - 1f));

						// 50% quadratic damage fall-off
						dmg = -Mathf.Lerp(dmg, dmg * dmg, 0.5f);
						GameConfig.AdjustDamage(ref dmg, source, ship, PlayerItem.DamageType.Physical);

						// Adjust hull and sail health
						ship.AdjustHP(dmg * (damageToHull / ship.maxHealth), dmg * (damageToSails / ship.maxSailHealth), null);
					}
				}
			}
		}
	}
}
