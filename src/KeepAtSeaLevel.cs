using UnityEngine;

/// <summary>
/// Simple script that keeps the object at sea level.
/// </summary>

public class KeepAtSeaLevel : MonoBehaviour
{
	Transform mTrans;

	void Awake () { mTrans = transform; }

	void Update ()
	{
		Vector3 pos = mTrans.position;
		pos.y = 0f;
		mTrans.position = pos;
	}
}
