/*
 * Keeps the game's music and sound levels and every source that plays through it: the sources
 * SoundController starts, one-shot sounds and external AudioSources that register themselves.
 * A level applies to a source's own volume; StopAllSounds stops them, loops only when asked. A sound
 * that does not loop goes once it has played out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each source keeps its own base volume in an Entry, and it plays at that base times the music or
/// sound level, so changing a level rescales every source at once. Sources made by Play are owned
/// and destroyed here; external ones are only stopped, never destroyed.
/// </summary>
public class SoundManager : SingletonBehaviour<SoundManager>
{
	class Entry
	{
		public bool isMusic;
		public bool isExternal;
		public float volume = 1f;
	}

	float _musicLevel = 1f;
	float _soundLevel = 1f;
	Dictionary<AudioSource, Entry> _sources = new Dictionary<AudioSource, Entry>();
	AudioSource _oneShotSource;

	public float MusicLevel
	{
		get { return _musicLevel; }
		set { _musicLevel = value; ApplyLevels(); }
	}

	public float SoundLevel
	{
		get { return _soundLevel; }
		set { _soundLevel = value; ApplyLevels(); }
	}

	/// <summary>
	/// Destroyed sources compare equal to null in Unity and are skipped, though their entries stay.
	/// </summary>
	void ApplyLevels()
	{
		foreach (KeyValuePair<AudioSource, Entry> pair in _sources)
		{
			if (pair.Key != null)
				pair.Key.volume = pair.Value.volume * (pair.Value.isMusic ? _musicLevel : _soundLevel);
		}
	}

	public AudioSource Play(AudioClip clip, bool loop, bool isMusic, float volume)
	{
		GameObject go = new GameObject(clip != null ? clip.name : "Sound");
		go.transform.parent = transform;
		AudioSource source = go.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.clip = clip;
		source.loop = loop;
		_sources[source] = new Entry { isMusic = isMusic };
		SetVolume(source, volume);
		source.Play();
		// A clipless source, such as the one-shot source, is never playing, so watching it would
		// destroy it at once.
		if (!loop && clip != null)
			StartCoroutine(StopWhenPlayedOut(source));
		return source;
	}

	IEnumerator StopWhenPlayedOut(AudioSource source)
	{
		while (source != null && source.isPlaying)
			yield return null;
		Stop(source);
	}

	public void SetVolume(AudioSource source, float volume)
	{
		Entry entry;
		if (!_sources.TryGetValue(source, out entry))
			return;
		entry.volume = volume;
		// For example, a base of 0.5 on a music source with a music level of 0.8 plays at 0.4.
		source.volume = volume * (entry.isMusic ? _musicLevel : _soundLevel);
	}

	public void Stop(AudioSource source)
	{
		Entry entry;
		if (source == null || !_sources.TryGetValue(source, out entry))
			return;
		source.Stop();
		// External sources stay registered so level changes still reach them; only
		// DeregisterExternalSource drops them.
		if (!entry.isExternal)
		{
			_sources.Remove(source);
			Destroy(source.gameObject);
		}
	}

	public void PlaySound(AudioClip clip)
	{
		// Made on first use, and again after StopAllSounds has destroyed it, since Unity's null
		// check is true for a destroyed object.
		if (_oneShotSource == null)
		{
			_oneShotSource = Play(null, false, false, 1f);
			_oneShotSource.name = "OneShots";
		}
		_oneShotSource.PlayOneShot(clip, _soundLevel);
	}

	public void StopAllSounds(bool stopLoops)
	{
		// The keys are copied because Stop removes entries from the dictionary inside the loop.
		foreach (AudioSource source in new List<AudioSource>(_sources.Keys))
		{
			if (source != null && (stopLoops || !source.loop))
				Stop(source);
		}
	}

	public void RegisterExternalSource(AudioSource source)
	{
		if (source == null)
			return;
		_sources[source] = new Entry { isExternal = true, volume = source.volume };
		SetVolume(source, source.volume);
	}

	public void DeregisterExternalSource(AudioSource source)
	{
		if (source != null)
			_sources.Remove(source);
	}
}
