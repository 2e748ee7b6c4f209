/*
 * Draws a fading spline from a ship toward a destination found by the pathfinder. Two repeating
 * timers choose the source ship and target: a town spot while building a town, a wreck for the
 * wreck quest, the player's target, or a watched AI ship's goal. They then request a query, and
 * OnPath writes the result into one of two alternating splines. LateUpdate fades the shared global
 * alpha of all splines in or out by distance.
 */
using UnityEngine;

/// <summary>
/// Path visualization.
/// </summary>

public class PlayerPath : MonoBehaviour
{
	/// <summary>
	/// This is compared as a square in LateUpdate, so 12 becomes 144 against the flat squared
	/// distance, and a ship within 12 units of its target hides the path.
	/// </summary>
	const float minDistance = 12f;

	static PlayerPath mInst;

	public Texture2D texture;
	public Shader shader;

	[System.NonSerialized] Vector3 mTargetPos = Vector3.zero;
	[System.NonSerialized] float mAlpha = 0f;
	[System.NonSerialized] GameObject mGo0;
	[System.NonSerialized] GameObject mGo1;
	[System.NonSerialized] GameShip mSource;
	[System.NonSerialized] SplinePath mPath0;
	[System.NonSerialized] SplinePath mPath1;
	[System.NonSerialized] bool mNeedsPath = false;
	[System.NonSerialized] bool mOdd = true;

	void Awake ()
	{
		if (mInst == null)
		{
			mInst = this;
			// Splines start hidden, and LateUpdate raises the alpha only once a source is far
			// enough away.
			SplinePath.globalAlpha = 0f;
		}
	}

	void OnDisable ()
	{
		if (mGo0 != null) { Destroy(mGo0); mGo0 = null; }
		if (mGo1 != null) { Destroy(mGo1); mGo1 = null; }
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	void Start ()
	{
		// The first timer runs every 0.5 s but acts only while no source is set, so it picks one
		// up quickly; the second refreshes an existing path every 2 s.
		InvokeRepeating("Periodic50", 0.5f, 0.5f);
		InvokeRepeating("Periodic200", 0.5f, 2.0f);
	}

	void LateUpdate ()
	{
		// Hide the path if it's within 12 meters away
		if (mSource && mSource != null)
		{
			float dist = minDistance;
			dist *= dist;
			mNeedsPath = (GameTools.GetFlatSqrDistance(mSource.position, mTargetPos) > dist);
		}
		else mNeedsPath = false;

		// Path animating setup
		if (mSource && mNeedsPath)
		{
			// When the alpha is already fully shown or hidden, the method returns without writing
			// the global alpha again.
			if (mAlpha == 1f) return;
			mAlpha = NGUIMath.SpringLerp(mAlpha, 1f, 4f, Time.deltaTime);
			if (mAlpha > 0.99f) mAlpha = 1f;
		}
		else
		{
			if (mAlpha == 0f) return;
			mAlpha = NGUIMath.SpringLerp(mAlpha, 0f, 4f, Time.deltaTime);
			if (mAlpha < 0.01f) mAlpha = 0f;
		}
		SplinePath.globalAlpha = mAlpha;
	}

	void Periodic50 () { if (!mSource) UpdatePath(); }
	void Periodic200 () { if (mSource) UpdatePath(); }

	/// <summary>
	/// Request a new path
	/// </summary>

	void UpdatePath ()
	{
		// Clearing the source first means a failed lookup leaves none, which returns refreshing to
		// the 0.5 s timer and makes LateUpdate fade the path out.
		mSource = null;

		if (MyPlayer.ship)
		{
			if (GameSkill.activeSkill != null)
			{
				if (GameSkill.activeSkill is SkillBuildTown)
				{
					ProceduralTowns.TownSpot spot = ProceduralTowns.instance.FindClosest(MyPlayer.ship.position);
					if (spot == null)
					{
						NGUITools.PlaySound(GameAudio.instance.error);
						GameSkill.activeSkill.Deactivate();
						UIStatusBar.ShowLocalized("No town spots");
					}
					else
					{
						mSource = MyPlayer.ship;
						mTargetPos = spot.pos;
					}
				}
			}
			else
			{
				// Direct the player in the direction of the closest shipwreck
				QuestWreck wreckQ = MyPlayer.GetQuest<QuestWreck>();

				if (wreckQ != null)
				{
					Shipwreck ws = Shipwreck.GetClosest(1000f);

					if (ws != null)
					{
						mSource = MyPlayer.ownedShip;
						mTargetPos = ws.position;
					}
				}
			}

			// This is the fallback when no skill or wreck gave a source; a town target uses its
			// dock position rather than its own position.
			if (mSource == null && MyPlayer.target)
			{
				mSource = MyPlayer.ownedShip;
				GameTown town = MyPlayer.target as GameTown;

				if (town != null) mTargetPos = town.dockPos;
				else mTargetPos = MyPlayer.target.position;
			}
		}
		else if (ShipCameraTarget.target && !ShipCameraTarget.target.playerControlled && ShipCameraTarget.target.ai != null)
		{
			// The player may be spectating someone else -- show the path of the ship they're watching
			mTargetPos = ShipCameraTarget.target.ai.pathTarget;
			mSource = ShipCameraTarget.target;
		}

		if (mSource)
		{
			Pathfinding.instance.CreateQuery(mSource.position, mTargetPos, float.MinValue, mSource.effectiveClearance, null, OnPath, true);
		}
	}

	/// <summary>
	/// Path callback.
	/// </summary>

	void OnPath (PFQuery query)
	{
		if (mOdd && mPath0 == null)
		{
			mGo0 = new GameObject("Spline Path 0");
			mGo0.layer = LayerMask.NameToLayer("Ignore Raycast");
			mPath0 = mGo0.AddComponent<SplinePath>();
			mPath0.texture = texture;
			mPath0.shader = shader;
		}

		if (!mOdd && mPath1 == null)
		{
			mGo1 = new GameObject("Spline Path 1");
			mGo1.layer = LayerMask.NameToLayer("Ignore Raycast");
			mPath1 = mGo1.AddComponent<SplinePath>();
			mPath1.texture = texture;
			mPath1.shader = shader;
		}

		SplinePath path;

		// The spline filled this time fades in while the other one, holding the previous path,
		// fades out; mOdd then flips so the next result swaps their roles.
		if (mOdd)
		{
			path = mPath0;
			if (mPath1 != null) mPath1.targetAlpha = 0f;
		}
		else
		{
			path = mPath1;
			if (mPath0 != null) mPath0.targetAlpha = 0f;
		}

		path.Clear();
		path.targetAlpha = 1f;
		mOdd = !mOdd;

		int nodeCount = query.nodeCount;
		if (nodeCount > 12) nodeCount = 12;

		// At most 12 nodes are read, keeping every second one from index 2: with 12 or more nodes
		// that gives indices 2, 4, 6, 8 and 10, five points.
		for (int i = 2; i < nodeCount; i += 2)
		{
			PFNode node = query.GetNode(i);
			path.Add(node.pos);
		}

		// The query is handed back only after its nodes are copied, so it must not be read after
		// this call.
		Pathfinding.instance.RecycleQuery(query);
	}
}
