using UnityEngine;

/// <summary>
/// A path of Vector3 keys over time, sampled linearly or as a smooth Catmull-Rom spline.
/// </summary>

public class SplineV
{
	public enum SampleType
	{
		Linear,
		Spline,
	}

	/// <summary>
	/// A key: a value at a time.
	/// </summary>

	public struct Key
	{
		public float mTime;
		public Vector3 mVal;
	}

	/// <summary>
	/// Keys, sorted by time.
	/// </summary>

	public System.Collections.Generic.List<Key> list = new System.Collections.Generic.List<Key>();

	/// <summary>
	/// Whether there is at least one key.
	/// </summary>

	public bool isValid { get { return list.Count > 0; } }

	public float startTime { get { return list.Count > 0 ? list[0].mTime : 0f; } }
	public float endTime { get { return list.Count > 0 ? list[list.Count - 1].mTime : 0f; } }

	/// <summary>
	/// Value of the last key.
	/// </summary>

	public Vector3 end { get { return list.Count > 0 ? list[list.Count - 1].mVal : Vector3.zero; } }

	/// <summary>
	/// Remove all keys.
	/// </summary>

	public void Clear () { list.Clear(); }

	/// <summary>
	/// Add a key, keeping the keys sorted by time.
	/// </summary>

	public void AddKey (float time, Vector3 val)
	{
		var key = new Key();
		key.mTime = time;
		key.mVal = val;

		int index = list.Count;
		while (index > 0 && list[index - 1].mTime > time) --index;
		list.Insert(index, key);
	}

	/// <summary>
	/// Value at the specified time, clamped to the keys' range.
	/// </summary>

	public Vector3 Sample (float time, SampleType type)
	{
		int count = list.Count;
		if (count == 0) return Vector3.zero;
		if (count == 1 || time <= list[0].mTime) return list[0].mVal;
		if (time >= list[count - 1].mTime) return list[count - 1].mVal;

		int i = 1;
		while (list[i].mTime < time) ++i;

		Key k1 = list[i - 1];
		Key k2 = list[i];
		float span = k2.mTime - k1.mTime;
		float t = (span > 0f) ? (time - k1.mTime) / span : 0f;

		if (type == SampleType.Linear) return Vector3.Lerp(k1.mVal, k2.mVal, t);

		Vector3 p0 = (i > 1) ? list[i - 2].mVal : k1.mVal;
		Vector3 p3 = (i + 1 < count) ? list[i + 1].mVal : k2.mVal;
		Vector3 p1 = k1.mVal;
		Vector3 p2 = k2.mVal;

		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	/// <summary>
	/// Length of the path through the keys.
	/// </summary>

	public float GetMagnitude ()
	{
		float length = 0f;
		for (int i = 1; i < list.Count; ++i) length += Vector3.Distance(list[i - 1].mVal, list[i].mVal);
		return length;
	}

	/// <summary>
	/// Resample the spline into the specified number of evenly spaced segments. Each key's time is its
	/// distance along the path.
	/// </summary>

	static public SplineV Normalize (SplineV spline, int segments)
	{
		var result = new SplineV();
		if (!spline.isValid || segments < 1) return result;

		// Walk the smooth curve in small steps, measuring its length
		int steps = segments * 8;
		float start = spline.startTime;
		float len = spline.endTime - start;
		var points = new Vector3[steps + 1];
		var dist = new float[steps + 1];

		for (int i = 0; i <= steps; ++i)
		{
			points[i] = spline.Sample(start + len * i / steps, SampleType.Spline);
			if (i > 0) dist[i] = dist[i - 1] + Vector3.Distance(points[i - 1], points[i]);
		}

		float total = dist[steps];
		int index = 1;

		for (int s = 0; s <= segments; ++s)
		{
			float d = total * s / segments;
			while (index < steps && dist[index] < d) ++index;
			float seg = dist[index] - dist[index - 1];
			float t = (seg > 0f) ? (d - dist[index - 1]) / seg : 0f;
			result.AddKey(d, Vector3.Lerp(points[index - 1], points[index], t));
		}
		return result;
	}
}
