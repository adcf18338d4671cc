// Stand-in for the Unity engine: ParticleSystem, a particle effect. Nothing is drawn here: it plays
// for its duration (for ever when it loops), from the frame its object first runs when playOnAwake
// is set. Play and Stop reach the systems of the children too, as in Unity; Clear has no particles
// to clear.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public float startSize = 1f;
		[NonSerialized] bool awoken, playing;
		[NonSerialized] float playTime;

		public bool isPlaying { get { Wake(); return playing; } }

		void Wake()
		{
			if (awoken || gameObject == null || gameObject.isAsset || !gameObject.activeInHierarchy)
				return;
			awoken = true;
			if (playOnAwake)
				StartPlaying();
		}

		void StartPlaying()
		{
			if (!playing)
				playTime = 0f;
			playing = true;
		}

		ParticleSystem[] Tree() { return GetComponentsInChildren<ParticleSystem>(); }

		public void Play()
		{
			foreach (ParticleSystem ps in Tree())
			{
				ps.awoken = true;
				ps.StartPlaying();
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem ps in Tree())
			{
				ps.awoken = true;
				ps.playing = false;
			}
		}

		public void Clear() { }

		internal static void Tick(float deltaTime)
		{
			foreach (ParticleSystem ps in FindObjectsOfType<ParticleSystem>())
			{
				bool wasAwake = ps.awoken;
				ps.Wake();
				if (!wasAwake || !ps.playing)
					continue;
				ps.playTime += deltaTime;
				if (!ps.loop && ps.playTime >= ps.duration)
					ps.playing = false;
			}
		}
	}
}
