using UnityEngine;

/// <summary>
/// Keeps this object's horizontal position on the point where the main camera's forward ray hits the ground plane.
/// The root object is only shown when the graphics quality level is at least the specified level.
/// </summary>

public class FollowCameraLookAt : MonoBehaviour
{
	public GameObject root;
	[Range(0f, 1f)] public float graphicsLevel = 0.5f;

	[System.NonSerialized] Plane mPlane;
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] Transform mCamTrans;
	[System.NonSerialized] bool mActive = true;

	void Start ()
	{
		mTrans = transform;
		mPlane = new Plane(Vector3.up, 0f);

		if (root != null && GraphicsQuality.level < graphicsLevel)
		{
			mActive = false;
			root.SetActive(false);
		}
	}

	void Update ()
	{
		bool isActive = (root != null && GraphicsQuality.level >= graphicsLevel);

		if (mActive != isActive)
		{
			mActive = isActive;
			if (root != null) root.SetActive(isActive);
		}
		if (!isActive) return;

		if (mCamTrans == null)
		{
			if (Camera.main == null) return;
			mCamTrans = Camera.main.transform;
		}

		Ray ray = new Ray(mCamTrans.position, mCamTrans.forward);
		float dist;

		if (mPlane.Raycast(ray, out dist))
		{
			Vector3 hit = ray.GetPoint(dist);
			Vector3 pos = mTrans.position;
			pos.x = hit.x;
			pos.z = hit.z;
			mTrans.position = pos;
		}
	}
}
