// Stand-in for UnityEngine.Random: a seedable global random source.
using System;

namespace UnityEngine
{
	/// <summary>Global pseudo-random numbers; the same seed gives the same sequence.</summary>
	public sealed class Random
	{
		static int mSeed = 12345;
		static System.Random mRand = new System.Random(mSeed);

		/// <summary>Seed of the sequence; setting it restarts the sequence.</summary>
		static public int seed
		{
			get { return mSeed; }
			set { InitState(value); }
		}

		/// <summary>Restarts the sequence from a seed.</summary>
		static public void InitState (int s)
		{
			mSeed = s;
			mRand = new System.Random(s);
		}

		/// <summary>Random float in 0..1 (both inclusive).</summary>
		static public float value { get { return (float)(mRand.Next(0, 16777217) / 16777216.0); } }

		/// <summary>Random float in min..max (both inclusive).</summary>
		static public float Range (float min, float max) { return min + (max - min) * value; }

		/// <summary>Random int in min..max-1 (max exclusive); min when max &lt;= min.</summary>
		static public int Range (int min, int max) { return max > min ? mRand.Next(min, max) : min; }

		/// <summary>Random point inside the unit circle.</summary>
		static public Vector2 insideUnitCircle
		{
			get
			{
				for (;;)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		/// <summary>Random point inside the unit sphere.</summary>
		static public Vector3 insideUnitSphere
		{
			get
			{
				for (;;)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		/// <summary>Random point on the unit sphere's surface.</summary>
		static public Vector3 onUnitSphere
		{
			get
			{
				for (;;)
				{
					Vector3 v = insideUnitSphere;
					if (v.sqrMagnitude > 1e-4f) return v.normalized;
				}
			}
		}

		/// <summary>Random rotation.</summary>
		static public Quaternion rotation
		{
			get
			{
				for (;;)
				{
					Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float d = Quaternion.Dot(q, q);
					if (d > 1e-4f && d <= 1f) return Quaternion.Normalize(q);
				}
			}
		}

		static public Quaternion rotationUniform { get { return rotation; } }
	}
}
