// Stand-in for the Unity engine: Animation, plays animation clips on an object, with one
// AnimationState for each of its clips. Clips are blank (no curves), so nothing moves, but each
// state keeps its time, speed, weight and layer as Unity does: time advances with the frames, fades
// move the weights, and a clip that does not loop stops at its end.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

	public class TrackedReference { }

	// A clip with no curves; the host gives it its length.
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate = 30f;
		public WrapMode wrapMode;
	}

	public sealed class AnimationState : TrackedReference
	{
		internal Animation owner;
		internal float targetWeight, fadeSpeed;
		internal bool fading, stopWhenFaded;

		public string name;
		public AnimationClip clip;
		public bool enabled;
		public float weight;
		public float time;
		public float speed = 1f;
		public int layer;
		public WrapMode wrapMode;

		public float length { get { return clip.length; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal WrapMode effectiveWrapMode { get { return wrapMode != WrapMode.Default ? wrapMode : owner.wrapMode; } }

		internal void Stop()
		{
			enabled = fading = false;
			weight = 0f;
			time = 0f;
		}

		internal void FadeTo(float target, float fadeLength, bool stop)
		{
			targetWeight = target;
			stopWhenFaded = stop;
			fading = true;
			fadeSpeed = fadeLength > 0f ? Mathf.Abs(target - weight) / fadeLength : float.PositiveInfinity;
		}

		internal void Advance(float deltaTime)
		{
			if (fading)
			{
				weight = Mathf.MoveTowards(weight, targetWeight, fadeSpeed * deltaTime);
				if (weight == targetWeight)
				{
					fading = false;
					if (stopWhenFaded && weight == 0f)
					{
						Stop();
						return;
					}
				}
			}
			time += deltaTime * speed;
			WrapMode mode = effectiveWrapMode;
			if ((mode == WrapMode.Once || mode == WrapMode.Default) && (speed >= 0f ? time >= length : time <= 0f))
				Stop();
		}
	}

	public class Animation : Behaviour
	{
		// The default clip, which a scene's loader sets as the inspector does.
#pragma warning disable 0649
		[SerializeField] AnimationClip m_Animation;
#pragma warning restore 0649
		[SerializeField] List<AnimationClip> m_Animations = new List<AnimationClip>();
		[SerializeField] bool m_PlayAutomatically = true;
		[SerializeField] WrapMode m_WrapMode;
		[NonSerialized] List<AnimationState> stateList;
		[NonSerialized] bool started;

		public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

		List<AnimationState> states
		{
			get
			{
				Wake();
				return Built();
			}
		}

		List<AnimationState> Built()
		{
			if (stateList == null)
			{
				stateList = new List<AnimationState>();
				foreach (AnimationClip c in m_Animations)
					if (c != null)
						stateList.Add(NewState(c));
			}
			return stateList;
		}

		// The default clip starts when the component first runs, as at Awake in Unity.
		void Wake()
		{
			if (started || gameObject == null || gameObject.isAsset || !gameObject.activeInHierarchy)
				return;
			started = true;
			if (m_PlayAutomatically)
				Play();
		}

		AnimationState NewState(AnimationClip c)
		{
			return new AnimationState { owner = this, clip = c, name = c.name, wrapMode = c.wrapMode };
		}

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

		// Under another name the state gets its own copy of the clip, as in Unity. Adding a clip
		// does not start the default one, so the host can set it afterwards.
		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip.name != newName)
				clip = new AnimationClip { name = newName, length = clip.length, frameRate = clip.frameRate, wrapMode = clip.wrapMode };
			Built().RemoveAll(s => s.name == newName);
			m_Animations.RemoveAll(c => c == null || c.name == newName);
			m_Animations.Add(clip);
			Built().Add(NewState(clip));
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state != null ? state.clip : null;
		}

		public bool isPlaying { get { return states.Exists(s => s.enabled); } }

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		public bool Play() { return m_Animation != null && Play(m_Animation.name); }

		// Starts the state at full weight at once; one already playing goes on from where it is.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
				return false;
			foreach (AnimationState other in states)
				if (other != state && other.layer == state.layer)
					other.Stop();
			state.enabled = true;
			state.fading = false;
			state.weight = 1f;
			return true;
		}

		public void CrossFade(string animation) { CrossFade(animation, 0.3f); }

		// Fades the state in and the others of its layer out, stopping each when it is out.
		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state == null)
				return;
			foreach (AnimationState other in states)
				if (other != state && other.enabled && other.layer == state.layer)
					other.FadeTo(0f, fadeLength, true);
			state.enabled = true;
			state.FadeTo(1f, fadeLength, false);
		}

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state == null)
				return;
			state.enabled = true;
			state.FadeTo(targetWeight, fadeLength, false);
		}

		public void Stop()
		{
			foreach (AnimationState state in states)
				state.Stop();
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
				state.Stop();
		}

		// The clips have no curves: there is nothing to apply.
		public void Sample() { }

		internal static void Tick(float deltaTime)
		{
			foreach (Animation anim in Object.FindObjectsOfType<Animation>())
				if (anim.enabled)
					foreach (AnimationState state in anim.states.ToArray())
						if (state.enabled)
							state.Advance(deltaTime);
		}
	}
}
