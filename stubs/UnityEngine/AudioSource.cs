// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener. Nothing is heard here,
// but a source keeps its play state: its clip plays for the clip's length (scaled by pitch, in real
// time) unless it loops, one-shot sounds play out beside it, and AudioListener.pause holds them all.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// A sound with no samples; the host gives it its length.
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
		public static bool pause;

		internal static void Reset()
		{
			volume = 1f;
			pause = false;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool playOnAwake = true;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		[NonSerialized] bool awoken, playing, paused;
		[NonSerialized] float playTime;
		[NonSerialized] List<float> oneShots = new List<float>();

		void Wake()
		{
			if (awoken || gameObject == null || gameObject.isAsset || !gameObject.activeInHierarchy)
				return;
			awoken = true;
			if (playOnAwake && enabled)
				Play();
		}

		public bool isPlaying { get { Wake(); return (playing || oneShots.Count > 0) && !paused; } }

		// Goes on from where Pause held it, else starts the clip from the beginning.
		public void Play()
		{
			awoken = true;
			if (clip == null)
				return;
			if (!paused)
				playTime = 0f;
			playing = true;
			paused = false;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			Wake();
			if (clip != null)
				oneShots.Add(clip.length);
		}

		public void Stop()
		{
			awoken = true;
			playing = paused = false;
			playTime = 0f;
			oneShots.Clear();
		}

		public void Pause()
		{
			Wake();
			paused = playing || oneShots.Count > 0;
		}

		internal static void Tick(float deltaTime)
		{
			if (AudioListener.pause)
				return;
			foreach (AudioSource source in FindObjectsOfType<AudioSource>())
			{
				source.Wake();
				if (source.paused || !source.enabled)
					continue;
				float step = deltaTime * Mathf.Abs(source.pitch);
				for (int i = source.oneShots.Count - 1; i >= 0; i--)
					if ((source.oneShots[i] -= step) <= 0f)
						source.oneShots.RemoveAt(i);
				if (!source.playing || source.clip == null)
					continue;
				source.playTime += step;
				if (source.playTime < source.clip.length)
					continue;
				if (source.loop && source.clip.length > 0f)
					source.playTime %= source.clip.length;
				else
				{
					source.playing = false;
					source.playTime = 0f;
				}
			}
		}
	}
}
