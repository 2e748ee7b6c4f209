// Stand-in for UnityEngine's particles: ParticleSystem and the legacy ParticleEmitter.
// Particles are kept as data: emitted ones live for their lifetime (by Time.time) and do not move.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Particle system: keeps its settings, play state and emitted particles.</summary>
	public sealed class ParticleSystem : Component
	{
		/// <summary>One particle.</summary>
		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float lifetime;
			public float startLifetime;
			public float size;
			public float rotation;
			public float angularVelocity;
			public Color32 color;
			public uint randomSeed;
		}

		public float startDelay;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public float startRotation;
		public Color startColor = Color.white;
		public float gravityModifier;
		public float playbackSpeed = 1f;
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public float emissionRate = 10f;
		public bool enableEmission = true;
		public int maxParticles = 1000;
		public float time;
		[System.NonSerialized] bool mPlaying = true;
		[System.NonSerialized] bool mPaused;
		[System.NonSerialized] List<Particle> mParts = new List<Particle>();
		[System.NonSerialized] List<float> mBorn = new List<float>();

		/// <summary>Drops particles past their lifetime.</summary>
		void Age ()
		{
			float now = Time.time;
			for (int i = mParts.Count - 1; i >= 0; --i)
			{
				if (now - mBorn[i] < mParts[i].startLifetime) continue;
				mParts.RemoveAt(i);
				mBorn.RemoveAt(i);
			}
		}

		/// <summary>Number of live particles.</summary>
		public int particleCount { get { Age(); return mParts.Count; } }

		public bool isPlaying { get { return mPlaying && !mPaused; } }
		public bool isStopped { get { return !mPlaying; } }
		public bool isPaused { get { return mPaused; } }

		/// <summary>Is playing or still has particles.</summary>
		public bool IsAlive (bool withChildren = true) { return mPlaying || particleCount > 0; }

		public void Play (bool withChildren = true) { Each(withChildren, p => { p.mPlaying = true; p.mPaused = false; }); }
		public void Stop (bool withChildren = true) { Each(withChildren, p => { p.mPlaying = false; p.mPaused = false; }); }
		public void Pause (bool withChildren = true) { Each(withChildren, p => p.mPaused = true); }

		public void Clear (bool withChildren = true)
		{
			Each(withChildren, p => { p.mParts.Clear(); p.mBorn.Clear(); });
		}

		public void Simulate (float t, bool withChildren = true, bool restart = true) { }

		void Each (bool withChildren, System.Action<ParticleSystem> f)
		{
			if (!withChildren || gameObject == null) { f(this); return; }
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) f(p);
		}

		/// <summary>Emits count particles at the system's position with its start settings.</summary>
		public void Emit (int count)
		{
			Age();
			Vector3 pos = gameObject != null ? transform.position : Vector3.zero;
			Vector3 dir = gameObject != null ? transform.forward : Vector3.forward;
			for (int i = 0; i < count && mParts.Count < maxParticles; ++i)
				Emit(pos, dir * startSpeed, startSize, startLifetime, startColor);
		}

		/// <summary>Emits one particle with the given values.</summary>
		public void Emit (Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			Particle p = new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, startLifetime = lifetime, color = color, rotation = startRotation };
			mParts.Add(p);
			mBorn.Add(Time.time);
		}

		/// <summary>Copies the live particles into the array; returns how many.</summary>
		public int GetParticles (Particle[] particles)
		{
			Age();
			int n = System.Math.Min(particles.Length, mParts.Count);
			float now = Time.time;
			for (int i = 0; i < n; ++i)
			{
				Particle p = mParts[i];
				p.lifetime = p.startLifetime - (now - mBorn[i]);
				particles[i] = p;
			}
			return n;
		}

		/// <summary>Replaces the live particles with the first size of the array.</summary>
		public void SetParticles (Particle[] particles, int size)
		{
			float now = Time.time;
			mParts.Clear();
			mBorn.Clear();
			for (int i = 0; i < size && i < particles.Length; ++i)
			{
				if (particles[i].lifetime <= 0f) continue;
				mParts.Add(particles[i]);
				mBorn.Add(now - (particles[i].startLifetime - particles[i].lifetime));
			}
		}
	}

	/// <summary>Legacy particle emitter: keeps its settings and a count of emitted particles.</summary>
	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public bool enabled = true;
		public float minEmission = 50f;
		public float maxEmission = 50f;
		[System.NonSerialized] int mCount;

		/// <summary>Particles emitted since the last ClearParticles.</summary>
		public int particleCount { get { return mCount; } }

		public void Emit () { mCount += (int)((minEmission + maxEmission) * 0.5f); }
		public void Emit (int count) { mCount += count; }
		public void ClearParticles () { mCount = 0; }
	}
}
