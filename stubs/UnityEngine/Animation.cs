// Part of the engine stand-in: legacy animation (Animation, AnimationState, AnimationClip).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public sealed class AnimationState : TrackedReference
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1f;
		public float weight;
		public WrapMode wrapMode;
		public bool enabled;
		public int layer;
		internal float fadeTo, fadeSpeed;

		public float length { get { return clip != null ? clip.length : 0f; } }

		/// <summary>
		/// This stub ignores both arguments, so the state still drives the whole hierarchy; in
		/// Unity, AddMixingTransform limits the state to the given transform (and its children when
		/// recursive is true).
		/// </summary>
		public void AddMixingTransform(Transform mix, bool recursive = true) { }

		internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
	}

	public class Animation : Behaviour
	{
		public bool playAutomatically = true;
		List<AnimationState> states = new List<AnimationState>();
		AnimationClip defaultClip;
		WrapMode defaultWrap;
		bool started;

		public AnimationClip clip
		{
			get { return defaultClip; }
			set { defaultClip = value; if(value != null && this[value.name] == null) AddClip(value, value.name); }
		}

		public WrapMode wrapMode
		{
			get { return defaultWrap; }
			set { defaultWrap = value; foreach(AnimationState s in states) s.wrapMode = value; }
		}

		public AnimationState this[string name]
		{
			get { foreach(AnimationState s in states) if(s.name == name) return s; return null; }
		}

		public bool isPlaying { get { foreach(AnimationState s in states) if(s.enabled) return true; return false; } }

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = this[newName];
			if(s == null) states.Add(s = new AnimationState { name = newName, wrapMode = defaultWrap });
			s.clip = clip;
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		public bool Play() { return defaultClip != null && Play(defaultClip.name); }

		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState s = this[animation];
			started = true;
			if(s == null) return false;
			foreach(AnimationState o in states)
				if(o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) StopState(o);
			s.enabled = true;
			s.weight = 1f;
			s.fadeSpeed = 0f;
			return true;
		}

		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState s = this[animation];
			started = true;
			if(s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return; }
			if(fadeLength <= 0f) { Play(animation, mode); return; }
			foreach(AnimationState o in states)
				if(o != s && o.enabled && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.fadeTo = 0f; o.fadeSpeed = 1f / fadeLength; }
			if(!s.enabled) { s.enabled = true; s.weight = 0f; }
			s.fadeTo = 1f;
			s.fadeSpeed = 1f / fadeLength;
		}

		public void Stop() { started = true; foreach(AnimationState s in states) StopState(s); }

		public void Stop(string name)
		{
			AnimationState s = this[name];
			started = true;
			if(s != null) StopState(s);
		}

		/// <summary>
		/// This stub does nothing here, while Unity makes the animations in that layer play at
		/// matching speeds.
		/// </summary>
		public void SyncLayer(int layer) { }

		static void StopState(AnimationState s)
		{
			s.enabled = false;
			s.time = 0f;
			s.fadeSpeed = 0f;
		}

		/// <summary>
		/// This stub only advances time, weight and fades; no clip is ever sampled onto transforms,
		/// unlike Unity, which applies the blended animation to the object every frame.
		/// </summary>
		internal override void EngineUpdate()
		{
			if(!started) { started = true; if(playAutomatically) Play(); }
			float dt = Time.deltaTime;
			foreach(AnimationState s in states)
			{
				if(!s.enabled) continue;
				s.time += dt * s.speed;
				if(s.fadeSpeed > 0f)
				{
					float step = s.fadeSpeed * dt;
					s.weight = Mathf.Abs(s.fadeTo - s.weight) <= step ? s.fadeTo : s.weight + (s.fadeTo > s.weight ? step : -step);
					if(s.weight == s.fadeTo) { s.fadeSpeed = 0f; if(s.fadeTo == 0f) { StopState(s); continue; } }
				}
				WrapMode m = s.wrapMode != WrapMode.Default ? s.wrapMode : defaultWrap;
				if((m == WrapMode.Once || m == WrapMode.Default) && (s.speed >= 0f ? s.time >= s.length : s.time <= 0f)) StopState(s);
			}
		}

		internal override void EngineCloned(Component original)
		{
			states = new List<AnimationState>();
			foreach(AnimationState s in ((Animation)original).states) states.Add(s.Copy());
			started = false;
		}
	}
}
