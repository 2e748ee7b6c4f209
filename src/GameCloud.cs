/*
 * Drifts a cloud with the wind and keeps it inside a 120-unit square centred where the screen
 * centre meets the y=0 plane, re-rolling its heading whenever it wraps. The lower transform is
 * offset horizontally along the sun direction, scaled by the upper layer's height. The upper
 * material fades in as the camera rises.
 */
using UnityEngine;

public class GameCloud : MonoBehaviour
{
	const float maxSpeed = 4f;
	const float maxX = 60f;
	const float maxZ = 60f;

	public Transform upper;
	public Transform lower;

	Transform mTrans;
	Camera mCam;
	Plane mPlane;
	Material mMat;

	void Awake ()
	{
		mTrans = transform;
		mPlane = new Plane(Vector3.up, 0f);
		mCam = Camera.main;
		mMat = upper.GetComponent<Renderer>().material;
	}

	void Start ()
	{
		mTrans.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
	}

	void Update ()
	{
		// While the game is paused the cloud neither moves nor updates its shadow or fade.
		if (Time.timeScale == 0f) return;

		Vector3 dir;
		float str;
		GameWind.GetAt(mTrans.position, out dir, out str);
		dir.y = 0f;

		Vector3 pos = mTrans.position;
		pos += dir * (str * Time.deltaTime * maxSpeed);
		mTrans.position = pos;

		Ray ray = mCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
		float dist = 0f;

		if (mPlane.Raycast(ray, out dist))
		{
			Vector3 pt = ray.origin + ray.direction * dist;
			pt.y = 0f;

			float minPosX = pt.x - maxX;
			float maxPosX = pt.x + maxX;
			float minPosZ = pt.z - maxZ;
			float maxPosZ = pt.z + maxZ;

			bool changed = false;
			// Wraps by 120, the full width of the ±60 window: a cloud 70 units past the centre on
			// x moves to 50 units before it.
			while (pos.x < minPosX) { pos.x += 120f; changed = true; }
			while (pos.x > maxPosX) { pos.x -= 120f; changed = true; }
			while (pos.z < minPosZ) { pos.z += 120f; changed = true; }
			while (pos.z > maxPosZ) { pos.z -= 120f; changed = true; }

			if (changed)
			{
				mTrans.position = pos;
				mTrans.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
			}
		}

		Vector3 s = GameSun.direction;
		s.y = 0f;
		s *= upper.localPosition.y;
		lower.position = mTrans.position + s;

		Color c = mMat.color;
		// Alpha is 0 at camera height 12 and 1 at height 19, because Lerp clamps the fraction to
		// 0–1.
		c.a = Mathf.Lerp(0f, 1f, (mCam.transform.position.y - 12f) / 7f);
		mMat.color = c;
	}
}
