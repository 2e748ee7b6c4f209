/*
 * Places a targeting marker that aims the active skill, either from the controller's right stick
 * around the player's ship or from a mouse raycast, optionally snapping to a nearby unit that
 * matches the snapping flags. Whenever a new position is chosen, onRaycast is called, and onUpdate
 * runs every active frame. The marker eases its colour and horizontal scale toward color and size,
 * follows the snapped unit, and destroys itself when its owner is gone or once DestroySelf has
 * faded it out.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Target fader, positioned at the mouse position. Always faces up.
/// </summary>

public class GameTarget : MonoBehaviour
{
	// Delegate type for the target updating callback
	public delegate void Callback (GameTarget target);

	/// <summary>
	/// Bit flags: the Unit combinations add both ship and building to a side, and All covers both
	/// sides.
	/// </summary>
	public enum Snapping
	{
		None = 0,
		Friendly = 1 << 0,
		Hostile = 1 << 1,
		Ship = 1 << 2,
		Building = 1 << 3,
		HostileUnit = Hostile | Building | Ship,
		FriendlyUnit = Friendly | Building | Ship,
		CanBeTerrain = 1 << 4,
		All = Friendly | Hostile | Building | Ship,
	}

	static public GameTarget instance;

	/// <summary>
	/// Callers set these to react to each new target position and to every active frame.
	/// </summary>
	[System.NonSerialized] public Callback onRaycast;
	[System.NonSerialized] public Callback onUpdate;
	[System.NonSerialized] public GameUnit unit;
	[System.NonSerialized] public int layerMask = 0;
	[System.NonSerialized] public Snapping snapping = Snapping.None;
	[System.NonSerialized] public MonoBehaviour owner;
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] Material mMat;

	[System.NonSerialized] public Vector3 position = Vector3.zero;
	[System.NonSerialized] public Vector3 normal = Vector3.up;
	[System.NonSerialized] public Color color = Color.white;
	[System.NonSerialized] public float size = 1f;
	[System.NonSerialized] bool mActive = true;

	void Awake ()
	{
		mTrans = transform;

		// The marker starts fully transparent, and its initial X scale becomes the size it eases
		// toward.
		Renderer ren = GetComponentInChildren<Renderer>();
		mMat = ren.material;
		color = mMat.color;
		color.a = 0f;
		mMat.color = color;
		size = mTrans.localScale.x;
	}

	void Start ()
	{
		// Runs after creators may have set color and size, hiding the marker again and applying
		// size to X and Z.
		Color c = color;
		c.a = 0f;
		mMat.color = c;
		Vector3 scale = mTrans.localScale;
		mTrans.localScale = new Vector3(size, scale.y, size);
	}

	void OnEnable () { instance = this; }
	void OnDisable () { if (instance == this) instance = null; }

	void Update ()
	{
		// An owner that was destroyed also tests false here, which removes the marker with it.
		if (!owner)
		{
			Destroy(gameObject);
			return;
		}

		// Cleared every frame, so a unit stays selected only while this frame's input picks it.
		unit = null;

		GameShip ship = MyPlayer.ship;

		if (mActive && ship != null)
		{
			if (UICamera.currentScheme == UICamera.ControlScheme.Controller && GameSkill.activeSkill != null)
			{
				if (UIWindow.current == null)
				{
					// Get the axis
					Vector2 thumb = InputManager.rightThumb;

					// Non-linear length
					float mag = thumb.magnitude;
					if (mag > 0.01f)
					{
						thumb /= mag;
						// Eases small deflections: 0.5 becomes lerp(0.25, 0.5, 0.5) = 0.375, while
						// full deflection stays 1.
						mag = Mathf.Lerp(mag * mag, mag, 0.5f);
						thumb *= mag;
					}

					// Our maximum targeting range
					float max = 8f;
					TargetableSkill sk = GameSkill.activeSkill as TargetableSkill;
					// Kept just under the skill's range so the aimed point counts as in range.
					if (sk != null) max = sk.maxRange * 0.99f;

					if (thumb.magnitude > 0.05f)
					{
						if (snapping != Snapping.None)
						{
							Vector3 dir = new Vector3(thumb.x, 0f, thumb.y);
							// Searches outward from the ship along the stick direction, passing 45
							// and the range limit to the ship's search.
							GameUnit target = ship.GetNearbyUnit(dir.normalized, 45f, max, snapping);

							if (target != null)
							{
								unit = target;
								position = target.position;
								position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
							}
							else
							{
								position = ship.position;
								position.x += thumb.x * max;
								position.z += thumb.y * max;
								position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
							}
						}
						else
						{
							position = ship.position;
							position.x += thumb.x * max;
							position.z += thumb.y * max;
							position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
						}

						normal = Vector3.up;
						if (onRaycast != null) onRaycast(this);
					}
					else
					{
						// With the stick centred, the ship targets itself.
						unit = ship;
						position = ship.position;
						position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
						normal = Vector3.up;
						if (onRaycast != null) onRaycast(this);
					}

					// Use the active skill
					if (UICamera.GetKeyDown(KeyCode.JoystickButton5))
					{
						// Returning here skips onUpdate, fading and positioning for this frame.
						GameSkill.activeSkill.Use();
						return;
					}
				}
			}
			else if (layerMask != 0 && Camera.main != null)
			{
			// Mouse
				Ray ray = Camera.main.ScreenPointToRay(InputManager.secondaryTouch);
				RaycastHit hit;

				// The raycast reaches 1000 units and hits only the layers in layerMask, and zero
				// disables mouse aiming.
				if (Physics.Raycast(ray, out hit, 1000f, layerMask))
				{
					position = hit.point;
					normal = hit.normal;
					// A unit within 2 units of the hit point captures the target.
					unit = Snap(position, 2f);
					if (unit != null) position = unit.position;
					// The height is clamped so the marker never goes below y 0.
					position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
					if (onRaycast != null) onRaycast(this);
				}
			}
			if (onUpdate != null) onUpdate(this);
		}

		Color mc = mMat.color;
		// With a rate of 5 per second, at 60 fps each frame closes about 8% of the remaining gap.
		float delta = Time.deltaTime * 5f;
		mc.r = Mathf.Lerp(mc.r, color.r, delta);
		mc.g = Mathf.Lerp(mc.g, color.g, delta);
		mc.b = Mathf.Lerp(mc.b, color.b, delta);
		mc.a = Mathf.Lerp(mc.a, mActive ? 1f : 0f, delta);
		mMat.color = mc;

		Vector3 scale = mTrans.localScale;
		scale.x = Mathf.Lerp(scale.x, size, delta);
		scale.z = Mathf.Lerp(scale.z, size, delta);
		mTrans.localScale = scale;

		// Once DestroySelf clears mActive, alpha fades toward 0 and the object is removed below
		// 0.01.
		if (!mActive && mc.a < 0.01f)
		{
			Destroy(gameObject);
		}
		else if (unit != null)
		{
			// Tracks the unit's live position so the marker moves with it.
			Vector3 pos = unit.position;
			pos.y = Mathf.Max(0f, GameTools.SampleHeight(pos));
			mTrans.position = pos;
		}
		else mTrans.position = position;
	}

	/// <summary>
	/// Find the closest unit matching the snapping flags within the specified radius.
	/// </summary>

	GameUnit Snap (Vector3 pos, float radius)
	{
		// Returns the unit closest to pos on the flat plane, or null when none lies within radius
		// or there is no player ship.
		GameUnit player = MyPlayer.ship;
		if (player == null) return null;

		bool friendly = (snapping & Snapping.Friendly) != 0;
		bool hostile = (snapping & Snapping.Hostile) != 0;
		bool ship = (snapping & Snapping.Ship) != 0;
		bool building = (snapping & Snapping.Building) != 0;

		GameUnit closest = null;
		float closestDist = float.MaxValue;

		// Hostile snapping searches units in weapons range, and otherwise units in sight range.
		List<GameUnit> list = hostile ? player.weaponsRangeList : player.sightRangeList;

		// The player's own unit is a candidate when friendly snapping allows its kind.
		if (friendly)
		{
			if ((building && player as GameBuilding != null) ||
				(ship && player as GameShip != null))
			{
				closest = player;
				closestDist = GameTools.GetFlatSqrDistance(pos, player.position);
			}
		}

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit u = list[i];
			// Towns are never snapped to.
			if (u == null || u as GameTown != null) continue;
			if (!building && u as GameBuilding != null) continue;
			if (!ship && u as GameShip != null) continue;

			if (friendly && !hostile)
			{
				// Friendly excludes units the player would attack, hostile keeps only those, and
				// with both flags or neither every side passes.
				if (GameConfig.GetReaction(player, u) == GameConfig.Reaction.Hostile) continue;
			}
			else if (hostile && !friendly && GameConfig.GetReaction(player, u) != GameConfig.Reaction.Hostile)
			{
				continue;
			}

			float dist = GameTools.GetFlatSqrDistance(pos, u.position);

			if (dist < closestDist)
			{
				closestDist = dist;
				closest = u;
			}
		}

		// Squared distances are compared, so radius 2 accepts squared distances under 4.
		return (closestDist < radius * radius) ? closest : null;
	}

	/// <summary>
	/// Stops callbacks and starts the fade, and Update destroys the object once it is nearly
	/// transparent.
	/// </summary>
	public void DestroySelf ()
	{
		onUpdate = null;
		mActive = false;
	}
}
