// Stand-in for UnityEngine's animation: AnimationClip, AnimationState, Animation (legacy) and Animator. Poses are not applied.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	/// <summary>An animation: name, length and wrap mode.</summary>
	public sealed class AnimationClip : Object
	{
		public float length;
		public float frameRate = 30f;
		public WrapMode wrapMode;
		public bool legacy = true;

		public AnimationClip () { name = ""; }
	}

	/// <summary>Playback state of one clip in an Animation.</summary>
	public sealed class AnimationState
	{
		internal Animation mOwner;
		internal bool mPlaying;
		float mTime;
		float mStamp;

		public string name;
		public AnimationClip clip;
		public float speed = 1f;
		public float weight;
		public bool enabled;
		public int layer;
		public WrapMode wrapMode;

		/// <summary>Clip length in seconds.</summary>
		public float length { get { return clip != null ? clip.length : 0f; } }

		/// <summary>Playback time; advances with Time.time while playing and enabled.</summary>
		public float time
		{
			get { return mPlaying && mOwner != null && mOwner.enabled ? mTime + (Time.time - mStamp) * speed : mTime; }
			set { mTime = value; mStamp = Time.time; }
		}

		/// <summary>Time as a fraction of the length.</summary>
		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}

		internal void Freeze () { mTime = time; mStamp = Time.time; }

		/// <summary>Whether the clip is still running.</summary>
		internal bool running
		{
			get
			{
				if (!mPlaying) return false;
				WrapMode w = wrapMode != WrapMode.Default ? wrapMode : (clip != null ? clip.wrapMode : WrapMode.Default);
				if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
				return time < length;
			}
		}
	}

	/// <summary>Legacy animation player: keeps named states and their play state.</summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();

		/// <summary>Default clip.</summary>
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public bool animatePhysics;

		/// <summary>This animation's states (a clone's copied list is remade with its own states).</summary>
		List<AnimationState> states
		{
			get
			{
				if (mStates.Count > 0 && mStates[0].mOwner != this)
				{
					mStates = mStates.ConvertAll(s => new AnimationState { name = s.name, clip = s.clip, speed = s.speed, layer = s.layer, wrapMode = s.wrapMode, mOwner = this });
				}
				return mStates;
			}
		}

		/// <summary>State of the named clip, or null.</summary>
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states) if (s.name == name) return s;
				return null;
			}
		}

		public IEnumerator GetEnumerator ()
		{
			Default();
			return states.ToArray().GetEnumerator();
		}

		/// <summary>Whether any clip is playing.</summary>
		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states) if (s.running) return true;
				return false;
			}
		}

		public int GetClipCount () { return states.Count; }

		public AnimationClip GetClip (string name)
		{
			AnimationState s = this[name];
			return s != null ? s.clip : null;
		}

		/// <summary>Adds a clip under a name (replacing a state of that name).</summary>
		public void AddClip (AnimationClip c, string newName)
		{
			RemoveClip(newName);
			states.Add(new AnimationState { name = newName, clip = c, mOwner = this });
		}

		public void RemoveClip (string name) { states.RemoveAll(s => s.name == name); }
		public void RemoveClip (AnimationClip c) { states.RemoveAll(s => s.clip == c); }

		/// <summary>State of the default clip (added on first use).</summary>
		AnimationState Default ()
		{
			if (clip == null) return states.Count > 0 ? states[0] : null;
			foreach (AnimationState s in states) if (s.clip == clip) return s;
			AddClip(clip, clip.name);
			return states[states.Count - 1];
		}

		/// <summary>Plays the default clip from the start.</summary>
		public bool Play () { return Start(Default()); }
		public bool Play (PlayMode mode) { return Play(); }

		/// <summary>Plays the named clip from the start.</summary>
		public bool Play (string animation) { return Start(this[animation]); }
		public bool Play (string animation, PlayMode mode) { return Play(animation); }

		bool Start (AnimationState st)
		{
			if (st == null) return false;
			foreach (AnimationState s in states) if (s != st && s.layer == st.layer) Halt(s);
			st.mPlaying = true;
			st.enabled = true;
			st.weight = 1f;
			st.time = 0f;
			return true;
		}

		static void Halt (AnimationState s)
		{
			s.mPlaying = false;
			s.enabled = false;
			s.time = 0f;
		}

		/// <summary>Fades into the named clip (switches at once).</summary>
		public void CrossFade (string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Start(this[animation]); }

		public bool IsPlaying (string name)
		{
			AnimationState s = this[name];
			return s != null && s.running;
		}

		public void Stop () { foreach (AnimationState s in states) Halt(s); }
		public void Stop (string name) { AnimationState s = this[name]; if (s != null) Halt(s); }

		/// <summary>Samples the current pose (poses are not applied).</summary>
		public void Sample () { }
	}

	/// <summary>Mecanim animator: keeps its parameters.</summary>
	public class Animator : Behaviour
	{
		Dictionary<string, object> mParams = new Dictionary<string, object>();

		public float speed = 1f;
		public bool applyRootMotion;

		public void SetFloat (string name, float v) { mParams[name] = v; }
		public float GetFloat (string name) { object v; return mParams.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		public void SetBool (string name, bool v) { mParams[name] = v; }
		public bool GetBool (string name) { object v; return mParams.TryGetValue(name, out v) && v is bool && (bool)v; }
		public void SetInteger (string name, int v) { mParams[name] = v; }
		public int GetInteger (string name) { object v; return mParams.TryGetValue(name, out v) && v is int ? (int)v : 0; }
		public void SetTrigger (string name) { mParams[name] = true; }
		public void ResetTrigger (string name) { mParams.Remove(name); }
		public void Play (string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
		public void CrossFade (string stateName, float transitionDuration, int layer = -1) { }
	}
}
