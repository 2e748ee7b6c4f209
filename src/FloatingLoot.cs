/*
 * Loot that floats in the world until the local player's ship collects it or it expires. The
 * static Create overloads spawn a random loot prefab holding either an item or a resource array
 * and set its lifetime in seconds. While enabled, each instance is in the static list and checks
 * every 2 seconds whether it has left the terrain bounds or run out of lifetime. Pickup happens
 * either by clicking within 6 units or by the ship's collider touching it. PickupRoutine then
 * pulls the loot into the ship, hands the contents to MyPlayer and destroys the object. Hovering
 * shows a target icon, which DestroySelf always removes.
 */
using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// Floating loot in the world.
/// </summary>

public class FloatingLoot : MonoBehaviour
{
	public enum Type { Item, Resources, Both };

	[System.NonSerialized] PlayerItem mItem;
	[System.NonSerialized] NamedInt[] mResources;
	[System.NonSerialized] UIClickableTarget mTarget;
	[System.NonSerialized] new Rigidbody rigidbody;
	[System.NonSerialized] Transform mTrans;
	/// <summary>
	/// Set once the loot is being collected or removed; it blocks repeat pickups and periodic
	/// checks and suppresses the splash in DestroySelf.
	/// </summary>
	[System.NonSerialized] bool mPickedUp = false;
	[System.NonSerialized] float mTweenFactor = 0f;
	[System.NonSerialized] Collider[] mCols;

	// In-world lifetime
	public float lifetime = -1;

	// List of all active instances
	static public List<FloatingLoot> list = new List<FloatingLoot>();

	/// <summary>
	/// How many instances are active in the world?
	/// </summary>

	static public int count { get { return list.size; } }

	/// <summary>
	/// Position in a 2D space.
	/// </summary>

	public Vector2 position { get { Vector3 pos = mTrans.position; return new Vector2(pos.x, pos.z); } }

	/// <summary>
	/// Cache things.
	/// </summary>

	void Awake ()
	{
		rigidbody = GetComponent<Rigidbody>();
		mTrans = transform;
		mCols = GetComponentsInChildren<Collider>();
	}

	/// <summary>
	/// Mark the instance as being active.
	/// </summary>

	void OnEnable ()
	{
		// State is reset here so an instance that is disabled and enabled again starts visible,
		// full-size and with physics on.
		list.Add(this);
		mPickedUp = false;
		mTweenFactor = 0f;
		mTrans.localScale = Vector3.one;
		SetPhysics(true);

		// The random first delay of 0 to 2 seconds staggers the checks of many drops across
		// frames; after that it runs every 2 seconds, matching the lifetime decrement below.
		InvokeRepeating("PeriodicLB", Random.Range(0f, 2f), 2f);
	}

	/// <summary>
	/// Unmark the instance as being active.
	/// </summary>

	void OnDisable ()
	{
		list.Remove(this);
		CancelInvoke("PeriodicLB");
	}

	/// <summary>
	/// Periodic life-time update.
	/// </summary>

	void PeriodicLB ()
	{
		if (mPickedUp) return;

		Vector3 pos = mTrans.position;
		// The bound lies 2 units beyond the terrain's half-size; with terrainSize 100, loot past x
		// or z of ±52 is removed.
		float size = ZoneCreator.terrainSize * 0.5f + 2f;

		if (pos.x < -size || pos.x > size || pos.z < -size || pos.z > size)
		{
			// mPickedUp is set before DestroySelf so no splash is spawned for expired or
			// out-of-bounds loot.
			mPickedUp = true;
			CancelInvoke("PeriodicLB");
			DestroySelf();
			return;
		}
		
		// The default lifetime of -1 means an instance not set up by Create is removed on its
		// first check.
		lifetime -= 2f;

		if (lifetime < 0)
		{
			mPickedUp = true;
			CancelInvoke("PeriodicLB");
			DestroySelf();
			return;
		}
	}

	/// <summary>
	/// Destroy the instance.
	/// </summary>

	public void DestroySelf ()
	{
		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
		// Only loot destroyed without being collected splashes here; PickupRoutine makes its own
		// splash when collection starts.
		if (!mPickedUp) CreateSplash();
		Drararix.DynamicRoot.Destroy(gameObject);
	}

	/// <summary>
	/// Create a splash effect where the loot was destroyed.
	/// </summary>

	void CreateSplash ()
	{
		Vector3 pos = transform.position;
		pos.y = 0f;
		GameObject go = Drararix.DynamicRoot.Create("Prefabs/Splash - Medium", pos, Quaternion.identity);
		Drararix.DynamicRoot.Destroy(go, 1.5f);
	}

	/// <summary>
	/// Set physics enabled or disabled.
	/// </summary>

	void SetPhysics (bool active)
	{
		foreach (Collider c in mCols)
		{
			c.enabled = active;
		}

		// Kinematic while physics is off, so the rigidbody doesn't fight the position tween in
		// PickupRoutine.
		if (rigidbody != null)
			rigidbody.isKinematic = !active;
	}

	/// <summary>
	/// Show a clickable target icon when the mouse hovers over the object.
	/// </summary>

	void OnHover (bool isOver)
	{
		if (isOver && !mPickedUp)
		{
			if (mTarget == null)
			{
				// The real item icon is shown only if the ship has the Spyglass or Telescope buff;
				// otherwise every drop shows the generic crate icon.
				bool showItemIcon = (mItem != null && MyPlayer.ownedShip != null) && (MyPlayer.ownedShip.HasBuff<Spyglass>() || MyPlayer.ownedShip.HasBuff<Telescope>());
				mTarget = UIClickableTarget.Create(transform, showItemIcon ? mItem.icon : "Item - Crates");
				if (showItemIcon && mItem != null) mItem.icon = mTarget.icon.spriteName;
				mTarget.MakeNotInteractable();
			}
		}
		else if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	/// <summary>
	/// Pick up the loot when the user clicks on the instance.
	/// </summary>

	void OnClick ()
	{
		if (MyPlayer.ownedShip == null || !MyPlayer.ownedShip.isActive)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		else if (Vector3.SqrMagnitude(MyPlayer.ownedShip.position - transform.position) < 36f)
		{
			if (canPickup)
			{
				PickupLoot();
			}
			else if (MyPlayer.ownedShip.hudText != null)
			{
				MyPlayer.ownedShip.hudText.AddLocalized("No cargo space", Color.yellow, 0f);
			}
		}
		else if (MyPlayer.ownedShip.hudText != null)
		{
			MyPlayer.ownedShip.hudText.AddLocalized("Too far", Color.yellow, 2f);
		}
	}

	/// <summary>
	/// Instant collection of the loot.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		GameShip ship = col.gameObject.GetComponentInParent<GameShip>();

		// Only the local player's own ship collects, and only when canPickup holds; resource-only
		// loot always passes canPickup.
		if (ship != null && MyPlayer.ownedShip == ship && canPickup)
		{
			PickupLoot();
		}
	}

	/// <summary>
	/// Is it possible to pick up this loot?
	/// </summary>

	public bool canPickup { get { return (mItem == null || MyPlayer.CanPickup(mItem)); } }

	/// <summary>
	/// Pick up this loot.
	/// </summary>

	public void PickupLoot ()
	{
		if (mPickedUp || MyPlayer.ownedShip == null || !MyPlayer.ownedShip.isActive) return;

		if (canPickup)
		{
			mPickedUp = true;
			// mPickedUp is set before the coroutine starts so repeated clicks or trigger hits in
			// the meantime can't start a second pickup.
			StartCoroutine("PickupRoutine");
		}
		else if (MyPlayer.ownedShip.hudText != null)
		{
			MyPlayer.ownedShip.hudText.AddLocalized("No cargo space", Color.yellow, 0f);
		}
	}

	/// <summary>
	/// Coroutine that moves the loot drop toward the player's ship. Once it's within range, it instantly disappears.
	/// </summary>

	IEnumerator PickupRoutine ()
	{
		mTweenFactor = 0f;
		CreateSplash();
		lifetime = -1f;
		// Colliders are switched off so the loot no longer triggers or takes clicks while it flies
		// to the ship.
		SetPhysics(false);

		GameUnit target = MyPlayer.ownedShip;
		if (target != null)
		{
			Transform targetTrans = target.transform;
			Vector3 fromPos = mTrans.position;
			Vector3 fromScale = Vector3.one;
			Vector3 tinyScale = new Vector3(0.01f, 0.01f, 0.01f);

			while (targetTrans != null)
			{
				yield return null;

				// The factor rises by 4 per second, so the flight lasts a quarter second; scale
				// uses the squared factor, so at half way the scale has shrunk only a quarter of
				// the way.
				mTweenFactor += Time.deltaTime * 4f;
				if (mTweenFactor > 1f) mTweenFactor = 1f;

				mTrans.position = Vector3.Lerp(fromPos, targetTrans.position + Vector3.up, mTweenFactor);
				mTrans.localScale = Vector3.Lerp(fromScale, tinyScale, mTweenFactor * mTweenFactor);

				if (mTweenFactor >= 1f) break;
			}

			// If the ship's transform is destroyed mid-flight, the loop ends early and the
			// contents are still awarded here.
			if (mItem != null)
			{
				MyPlayer.AddItem(mItem, true, true, true);
				mItem = null;
			}
			else if (mResources != null)
			{
				// Luck strength counts as a percentage: strength 10 gives mod 1.1.
				float mod = 1f + target.GetTalentStrength("Luck") * 0.01f;

				for (int i = 0; i < mResources.Length; ++i)
					mResources[i].value = Mathf.RoundToInt(mResources[i].value * mod);

				MyPlayer.AddResources(mResources);
				mResources = null;
			}
		}

		mTrans.localScale = Vector3.one;
		DestroySelf();
	}

	/// <summary>
	/// Create a new single player loot drop containing the specified item.
	/// </summary>

	static public void Create (Vector3 pos, PlayerItem item)
	{
		if (item != null)
		{
			if (MyPlayer.isObserver) return;

			// Clamped to 4 units inside the terrain edge, well within the 2-unit-outside bound in
			// PeriodicLB, so a fresh drop isn't removed on its first check.
			float half = ZoneCreator.terrainSize * 0.5f - 4f;
			pos.x = Mathf.Clamp(pos.x, -half, half);
			pos.z = Mathf.Clamp(pos.z, -half, half);

			float height = GameTools.SampleHeight(pos);

			// Above terrain the drop sits 0.5 units over the ground; otherwise it keeps the y it
			// was given.
			if (height > 0f)
			{
				pos.y = height + 0.5f;
			}

			GameObject[] prefabs = References.instance.floatingLootPrefabs;
			Vector3 rot = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
			GameObject go = Drararix.DynamicRoot.Create(prefabs[GameConfig.random.Range(prefabs.Length)], pos, Quaternion.Euler(rot), false);
			FloatingLoot fl = go.AddMissingComponent<FloatingLoot>();
			fl.mItem = item;
			fl.mResources = null;
			// A Unique item stays for 600 seconds; any other item stays for 300.
			fl.lifetime = (item.quality == (int)PlayerItem.Quality.Unique) ? 600 : 300;
		}
	}

	/// <summary>
	/// Create a new single player loot drop containing the specified resources.
	/// </summary>

	static public void Create (Vector3 pos, NamedInt[] resources)
	{
		if (MyPlayer.isObserver) return;

		// Unlike the item overload, this one doesn't clamp the position, so a drop spawned past
		// the bound is removed at its first periodic check.
		float height = GameTools.SampleHeight(pos);

		if (height > 0f)
		{
			pos.y = height + 0.5f;
		}

		GameObject[] prefabs = References.instance.floatingLootPrefabs;
		Vector3 rot = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
		GameObject go = Drararix.DynamicRoot.Create(prefabs[GameConfig.random.Range(prefabs.Length)], pos, Quaternion.Euler(rot), false);
		FloatingLoot fl = go.AddMissingComponent<FloatingLoot>();
		fl.mItem = null;
		fl.mResources = resources;
		fl.lifetime = 180;
	}
}
