// Stand-in for UnityEngine.AnimationCurve, Keyframe and WrapMode: Hermite curves over keyframes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>How a curve or animation behaves past its ends.</summary>
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}

	/// <summary>One key of a curve: time, value and tangents.</summary>
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
		public int tangentMode;

		/// <summary>Key with flat tangents.</summary>
		public Keyframe (float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; tangentMode = 0; }

		public Keyframe (float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; tangentMode = 0;
		}
	}

	/// <summary>Curve through keyframes, evaluated with cubic Hermite segments; clamped past the ends.</summary>
	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> mKeys = new List<Keyframe>();
		List<bool> mAuto = new List<bool>();

		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve () { }

		public AnimationCurve (params Keyframe[] keys) { this.keys = keys; }

		/// <summary>Copy of the keys, sorted by time; setting replaces them all.</summary>
		public Keyframe[] keys
		{
			get { return mKeys.ToArray(); }
			set
			{
				mKeys.Clear();
				mAuto.Clear();
				if (value == null) return;
				foreach (Keyframe k in value) AddKey(k);
			}
		}

		/// <summary>Number of keys.</summary>
		public int length { get { return mKeys.Count; } }

		/// <summary>Key by index.</summary>
		public Keyframe this[int i] { get { return mKeys[i]; } }

		/// <summary>Adds a key with smooth tangents; returns its index, or -1 when a key has that time.</summary>
		public int AddKey (float time, float value)
		{
			int i = Insert(new Keyframe(time, value), true);
			if (i != -1) Smooth();
			return i;
		}

		/// <summary>Adds a key as given; returns its index, or -1 when a key has that time.</summary>
		public int AddKey (Keyframe key) { return Insert(key, false); }

		/// <summary>Removes the key at index.</summary>
		public void RemoveKey (int index)
		{
			mKeys.RemoveAt(index);
			mAuto.RemoveAt(index);
			Smooth();
		}

		/// <summary>Replaces the key at index; returns its new index.</summary>
		public int MoveKey (int index, Keyframe key)
		{
			mKeys.RemoveAt(index);
			mAuto.RemoveAt(index);
			return Insert(key, false);
		}

		int Insert (Keyframe key, bool auto)
		{
			int i = 0;
			while (i < mKeys.Count && mKeys[i].time < key.time) ++i;
			if (i < mKeys.Count && mKeys[i].time == key.time) return -1;
			mKeys.Insert(i, key);
			mAuto.Insert(i, auto);
			return i;
		}

		/// <summary>Gives the keys added without tangents the slope of their neighbours.</summary>
		void Smooth ()
		{
			int n = mKeys.Count;
			for (int i = 0; i < n; ++i)
			{
				if (!mAuto[i]) continue;
				Keyframe k = mKeys[i];
				Keyframe a = mKeys[i > 0 ? i - 1 : i];
				Keyframe b = mKeys[i + 1 < n ? i + 1 : i];
				float dt = b.time - a.time;
				k.inTangent = k.outTangent = dt > 0f ? (b.value - a.value) / dt : 0f;
				mKeys[i] = k;
			}
		}

		/// <summary>Value of the curve at a time.</summary>
		public float Evaluate (float time)
		{
			int n = mKeys.Count;
			if (n == 0) return 0f;
			Keyframe first = mKeys[0], last = mKeys[n - 1];
			if (n == 1) return first.value;
			float span = last.time - first.time;

			if (time < first.time) time = Wrap(time, first.time, span, preWrapMode);
			else if (time > last.time) time = Wrap(time, first.time, span, postWrapMode);
			if (time <= first.time) return first.value;
			if (time >= last.time) return last.value;

			int i = 1;
			while (mKeys[i].time < time) ++i;
			Keyframe k0 = mKeys[i - 1], k1 = mKeys[i];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		static float Wrap (float time, float start, float span, WrapMode mode)
		{
			if (span <= 0f) return time;
			if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, span);
			if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, span);
			return time;
		}

		/// <summary>Makes the tangents of a key equal (their mean).</summary>
		public void SmoothTangents (int index, float weight)
		{
			Keyframe k = mKeys[index];
			k.inTangent = k.outTangent = (k.inTangent + k.outTangent) * 0.5f;
			mKeys[index] = k;
		}

		/// <summary>Straight line between two points.</summary>
		static public AnimationCurve Linear (float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float s = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
		}

		/// <summary>S-shaped curve with flat ends.</summary>
		static public AnimationCurve EaseInOut (float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		/// <summary>Flat curve.</summary>
		static public AnimationCurve Constant (float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
		}
	}
}
