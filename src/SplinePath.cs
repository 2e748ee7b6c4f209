/*
 * Collects points the player places into a spline keyed by running distance and draws it as a
 * flat, terrain-hugging ribbon mesh that fades in and out. Add, UndoAdd and Clear only edit the
 * points and flag a rebuild. Update moves the alpha and, only while visible, rebuilds the mesh
 * through CreateMesh and derives an evenly resampled copy. All instances share one material.
 */
using UnityEngine;
using TNet;

// This script is responsible for drawing the spline when the user is building it.
// It uses a fancy mesh and texturing technique to make it appear as a highway for the transports.

public class SplinePath : MonoBehaviour
{
	static public TNet.List<SplinePath> list = new TNet.List<SplinePath>();
	/// <summary>
	/// Multiplies every instance's targetAlpha, so setting it to 0 fades all routes at once.
	/// </summary>
	static public float globalAlpha = 1f;

	public Texture2D texture;
	public Shader shader;
	[Range(0f, 1f)] public float targetAlpha = 1f;

	// Polygons per one world space unit
	public float density = 1f;

	public SplineV path { get { return mOriginal; } }
	public SplineV normalizedPath { get { return mNormalized; } }

	SplineV mOriginal = new SplineV();
	SplineV mNormalized = new SplineV();
	bool mRebuild = false;
	float mAlpha = 0f;
	float mLength = 0;

	Mesh mMesh;
	MeshFilter mFilter;
	MeshRenderer mRen;

	/// <summary>
	/// Static, so it is created once from the first rebuilding instance's shader and texture and
	/// reused by all others.
	/// </summary>
	static Material mMat = null;

	public Vector3 Sample (float time) { return mOriginal.Sample(time, SplineV.SampleType.Spline); }

	public void Clear ()
	{
		mOriginal.Clear();
		mNormalized.Clear();
		mRebuild = true;
	}

	public void Add (Vector3 v)
	{
		// Points are flattened to a fixed height here; CreateMesh later takes real heights from
		// the terrain.
		v.y = 0.05f;
		if (mOriginal.isValid)
		{
			// Each key's time is the running straight-line distance: points (0,0,0), (3,0,4),
			// (3,0,10) get times 0, 5 and 11.
			mOriginal.AddKey(mOriginal.endTime + (v - mOriginal.end).magnitude, v);
		}
		else mOriginal.AddKey(0f, v);
		mRebuild = true;
	}

	public bool UndoAdd ()
	{
		if (mOriginal.isValid)
		{
			mOriginal.list.RemoveAt(mOriginal.list.Count - 1);
			mRebuild = true;
			return true;
		}
		return false;
	}

	void OnEnable () { list.Add(this); }
	void OnDisable ()
	{
		list.Remove(this);

		if (mFilter != null)
		{
			Destroy(mFilter);
			mFilter = null;
		}

		if (mMesh != null)
		{
			Destroy(mMesh);
			mMesh = null;
		}
		mRebuild = true;
	}

	// Building spline and mesh vertices and texture coordinates:
	TNet.List<Vector3> mV = new TNet.List<Vector3>();
	TNet.List<Vector3> mN = new TNet.List<Vector3>();
	TNet.List<Vector2> mUv = new TNet.List<Vector2>();
	TNet.List<Color32> mCols = new TNet.List<Color32>();
	TNet.List<int> mFaces = new TNet.List<int>();

	void Update ()
	{
		// Whether the route was visible before this frame, so the renderer is switched off only
		// once when a fade-out ends.
		bool alive = mAlpha > 0.001f;
		// Alpha changes by 8 per second, so a full fade between 0 and 1 takes 0.125 seconds.
		mAlpha = Mathf.MoveTowards(mAlpha, targetAlpha * globalAlpha, Time.deltaTime * 8f);

		if (mAlpha > 0.001f)
		{
			// Edits made while hidden stay pending, with mRebuild still set, until the route
			// becomes visible again.
			if (mRebuild)
			{
				if (mOriginal.isValid)
				{
					mRebuild = false;

					if (mMesh == null)
					{
						mMesh = new Mesh();
						mMesh.name = "Spline Path " + GetInstanceID();
					}

					if (mFilter == null)
					{
						mFilter = gameObject.AddComponent<MeshFilter>();
						mFilter.mesh = mMesh;
					}

					if (mMat == null)
					{
						mMat = new Material(shader ?? Shader.Find("Transparent/Diffuse"));
						mMat.name = "Trade Route";
						mMat.mainTexture = texture;
					}

					if (mRen == null)
					{
						mRen = gameObject.AddComponent<MeshRenderer>();
						mRen.material = mMat;
						mRen.castShadows = false;
						mRen.receiveShadows = false;
					}

					// Put the middle of the spline at 0, 0, 0
					Vector3 offset = Vector3.zero;
					foreach (var p in mOriginal.list)
						offset += p.mVal;
					// The transform sits at the average of the points and the mesh is built with
					// the opposite offset, so vertices still land on the points in world space.
					offset *= (1f / mOriginal.list.Count);
					transform.position = offset;

					// Calculate the path's length
					mLength = mOriginal.GetMagnitude();
					// One mesh segment per 1/density world units, e.g. a length of 12.4 at density
					// 1 gives 12.
					int subdivisions = Mathf.RoundToInt(mLength * density);

					// Create the mesh using the original path, it will have more detail.
					CreateMesh(mOriginal, -offset, 0.15f, subdivisions);

					// Create a normalized path
					mNormalized = SplineV.Normalize(mOriginal, subdivisions);
					mLength = mNormalized.GetMagnitude();
				}
				else if (mMesh != null)
				{
					mMesh.Clear();
					if (mRen != null) mRen.enabled = false;
				}
			}

			if (mRen != null)
			{
				mRen.enabled = true;
				mRen.material.color = new Color(1f, 1f, 1f, mAlpha * 0.5f);
			}
		}
		else if (alive)
		{
			mAlpha = 0f;
			if (mRen != null) mRen.enabled = false;
		}
	}

	void CreateMesh (SplineV initial, Vector3 offset, float width, int subdivisions)
	{
		// Clear the mesh
		mMesh.Clear();
		// Fewer than three keys leave the mesh empty.
		if (initial.list.Count < 3) return;

		// Over-sample the spline
		SplineV spline = SplineV.Normalize(initial, subdivisions * 4);

		// Linear length
		float start = spline.startTime;
		float len = spline.endTime - start;

		// One extra to accommodate jagged lines at joints and a wider texture
		subdivisions += 1;

		Color32 white0 = new Color32(255, 255, 255, 0);
		Color32 white1 = new Color32(255, 255, 255, 255);

		// Create the vertex buffer
		for (int i = 0; i < subdivisions; ++i)
		{
			// Each quad spans samples i and i+1 (v1 to v2); samples i-1 and i+2 only steer its
			// side directions. With 12 subdivisions the loop runs 13 times, giving 52 vertices and
			// 78 indices.
			float f0 = (float)(i - 1) / subdivisions;
			float f1 = (float)(i) / subdivisions;
			float f2 = (float)(i + 1) / subdivisions;
			float f3 = (float)(i + 2) / subdivisions;

			Vector3 v0 = spline.Sample(start + f0 * len, SplineV.SampleType.Linear);
			Vector3 v1 = spline.Sample(start + f1 * len, SplineV.SampleType.Linear);
			Vector3 v2 = spline.Sample(start + f2 * len, SplineV.SampleType.Linear);
			Vector3 v3 = spline.Sample(start + f3 * len, SplineV.SampleType.Linear);

			// Clamp all heights above 0
			v0.y = Mathf.Max(0f, GameTools.SampleHeight(v0));
			v1.y = Mathf.Max(0f, GameTools.SampleHeight(v1));
			v2.y = Mathf.Max(0f, GameTools.SampleHeight(v2));
			v3.y = Mathf.Max(0f, GameTools.SampleHeight(v3));

			// Each end's direction comes from its two neighbours, so adjacent quads compute
			// identical edge points at a shared joint and the ribbon has no gaps.
			Vector3 dir1 = (v2 - v0).normalized;
			Vector3 dir2 = (v3 - v1).normalized;
			// Rotates the direction 90 degrees in the ground plane; width 0.15 sets the half-width
			// of the ribbon.
			Vector3 left1 = new Vector3(-dir1.z, 0f, dir1.x);
			Vector3 left2 = new Vector3(-dir2.z, 0f, dir2.x);

			left1 *= width;
			left2 *= width;

			Vector3 vl0 = v1 - left1;
			Vector3 vl1 = v2 - left2;
			Vector3 vr0 = v2 + left2;
			Vector3 vr1 = v1 + left1;

			mV.Add(offset + vl1);
			mN.Add(Vector3.up);
			mUv.Add(new Vector2(1f, 0.5f));

			mV.Add(offset + vl0);
			mN.Add(Vector3.up);
			mUv.Add(new Vector2(1f, 0.5f));

			mV.Add(offset + vr1);
			mN.Add(Vector3.up);
			mUv.Add(new Vector2(0f, 0.5f));

			mV.Add(offset + vr0);
			mN.Add(Vector3.up);
			mUv.Add(new Vector2(0f, 0.5f));

			// Vertex alpha is zero on the edge at the path's start in the first quad and at its
			// end in the last, so the ribbon fades out at both ends.
			if (i == 0)
			{
				mCols.Add(white1);
				mCols.Add(white0);
				mCols.Add(white0);
				mCols.Add(white1);
			}
			else if (i + 1 == subdivisions)
			{
				mCols.Add(white0);
				mCols.Add(white1);
				mCols.Add(white1);
				mCols.Add(white0);
			}
			else
			{
				mCols.Add(white1);
				mCols.Add(white1);
				mCols.Add(white1);
				mCols.Add(white1);
			}
		}

		// Populate the faces array
		for (int i = 0, imax = mV.Count; i < imax; i += 4)
		{
			mFaces.Add(i);
			mFaces.Add(i + 1);
			mFaces.Add(i + 2);
			mFaces.Add(i + 2);
			mFaces.Add(i + 3);
			mFaces.Add(i);
		}

		// Assign the mesh
		mMesh.vertices = mV.ToArray();
		mMesh.normals = mN.ToArray();
		mMesh.uv = mUv.ToArray();
		mMesh.colors32 = mCols.ToArray();
		mMesh.triangles = mFaces.ToArray();
		mV.Clear();
		mN.Clear();
		mUv.Clear();
		mCols.Clear();
		mFaces.Clear();
	}
}
