/*
 * Keeps two reusable spline objects and alternates between them: Update sends a route query at
 * most every two seconds, and OnPath fills whichever spline's turn it is while setting the other's
 * target alpha to zero. The mOdd flag is the only state carried between callbacks, and each result
 * flips it.
 */
using UnityEngine;

/// <summary>
/// Attach this script to an empty game object to visualize pathfinding requests.
/// </summary>

[AddComponentMenu("Common/Path Visualization")]
public class PFVisualization : MonoBehaviour
{
	public Transform from;
	public Transform to;
    public Texture2D texture;
    public Shader shader;

    GameObject mGo0, mGo1;
    SplinePath mPath0, mPath1;
    bool mOdd = true;
    /// <summary>
    /// Zero makes the first Update with both transforms set send a query at once.
    /// </summary>
    float mNextUpdate = 0f;

    public float minHeight = -10f;
    public float maxHeight = -0.5f;

	void OnDisable ()
    {
        if (mGo0 != null) { Destroy(mGo0); mGo0 = null; }
        if (mGo1 != null) { Destroy(mGo1); mGo1 = null; }
	}

	void Update ()
    {
		if (from != null && to != null && mNextUpdate < Time.time)
		{
            // The owned ship's position, when present, overrides from, though from must still be
            // set for a query to start.
            Vector3 start = MyPlayer.ownedShip != null ? MyPlayer.ownedShip.position : from.position;
			mNextUpdate = Time.time + 2f;
			Pathfinding.instance.CreateQuery(start, to.position, minHeight, maxHeight, null, OnPath, true);
		}
	}

	void OnPath (PFQuery query)
    {
		// Create the path visualization object for this turn if it doesn't exist yet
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
		
        // We want the new path to fade in while the old one fades out
        SplinePath sp;

        if (mOdd)
        {
            sp = mPath0;
            if (mPath1 != null) mPath1.targetAlpha = 0f;
        }
        else
        {
            sp = mPath1;
            if (mPath0 != null) mPath0.targetAlpha = 0f;
        }

		sp.Clear();
		sp.targetAlpha = 1f;
        mOdd = !mOdd;
		
		// Get this query's result set
		int count = query.nodeCount;
		// Only indices 2 to 9 are drawn, so a 15-node result gives 8 spline points, and a result
		// of 2 or fewer nodes leaves the cleared spline empty.
		if (count > 10) count = 10;

		for (int i = 2; i < count; ++i)
		{
			PFNode node = query.GetNode(i);
			sp.Add(node.pos);
		}
		// Recycle the query
		Pathfinding.instance.RecycleQuery(query);
	}
}
