/*
 * A set of named sound events that SoundController fires. An event either starts a new sound
 * instance (its clips, looping or not, as music or as sound), or acts on a running instance: fades
 * it to a volume (and another clip, if it names one) or stops it.
 */
using System;
using UnityEngine;

public class SoundLibrary : MonoBehaviour
{
	public enum Action { Start, Fade, Stop }

	[Serializable]
	public class SoundEvent
	{
		public string name = string.Empty;
		public Action action;
		public MultiSoundBank sounds;
		public bool loop;
		public bool isMusic;
		public float volume = 1f;
	}

	public SoundEvent[] events = new SoundEvent[0];

	public SoundEvent GetEvent(string eventName)
	{
		foreach (SoundEvent e in events)
		{
			if (e.name == eventName)
				return e;
		}
		return null;
	}
}
