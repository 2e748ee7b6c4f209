using UnityEngine;
using TNet;

/// <summary>
/// Attaching this script to an object will cause trees to be removed from that area when this script is enabled.
/// </summary>

public class TreeInvalidator : MonoBehaviour
{
	PlaceTrees.Invalidator mInv;
	bool mStarted = false;

	public float radius = 3f;
	static public List<TreeInvalidator> list = new List<TreeInvalidator>();

	void Start ()
	{
		mStarted = true;
		Clear();
	}

	void OnEnable ()
	{
		list.Add(this);
		Clear();
	}

	void Clear ()
	{
		if (mStarted && mInv == null)
		{
			mInv = new PlaceTrees.Invalidator();
			mInv.center = transform.position;
			mInv.radiusSqr = radius * radius;
			PlaceTrees.invalidators.Add(mInv);
			PlaceTrees.Invalidate(mInv.center, radius);
		}
	}

	void OnDisable ()
	{
		list.Remove(this);

		if (mInv != null)
		{
			PlaceTrees.invalidators.Remove(mInv);
			mInv = null;
		}
	}
}
