/*
 * Fires the game's named sound events (music cues, cutscene loops, animation sounds) from the
 * SoundLibrary components it holds. A Start event makes a new sound instance and returns its id;
 * a Fade or Stop event acts on the instance whose id it is given. Stop returns -1, so a caller that
 * keeps the id learns the sound is gone; so does an event that no library knows.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundController : SingletonBehaviour<SoundController>
{
	[SerializeField]
	List<SoundLibrary> _libraries = new List<SoundLibrary>();

	Dictionary<int, AudioSource> _instances = new Dictionary<int, AudioSource>();
	int _nextId;

	public void AddLibraries(params SoundLibrary[] libs)
	{
		foreach (SoundLibrary lib in libs)
		{
			if (lib != null && !_libraries.Contains(lib))
				_libraries.Add(lib);
		}
	}

	public void RemoveLibrary(SoundLibrary lib)
	{
		_libraries.Remove(lib);
	}

	public static int FireEvent(string name)
	{
		return FireEvent(name, -1);
	}

	public static int FireEvent(string name, int id)
	{
		if (!hasInstance)
			return -1;
		return instance.Fire(name, id);
	}

	SoundLibrary.SoundEvent FindEvent(string name)
	{
		for (int i = _libraries.Count - 1; i >= 0; i--)
		{
			SoundLibrary.SoundEvent e = _libraries[i] != null ? _libraries[i].GetEvent(name) : null;
			if (e != null)
				return e;
		}
		return null;
	}

	int Fire(string name, int id)
	{
		SoundLibrary.SoundEvent e = FindEvent(name);
		if (e == null)
		{
			Debug.LogWarning("SoundController: no sound event " + name);
			return -1;
		}
		AudioSource source;
		_instances.TryGetValue(id, out source);
		switch (e.action)
		{
		case SoundLibrary.Action.Start:
			source = SoundManager.instance.Play(e.sounds != null ? e.sounds.GetClip() : null, e.loop, e.isMusic, e.volume);
			_instances[++_nextId] = source;
			source.name = name;
			return _nextId;
		case SoundLibrary.Action.Fade:
			if (source == null)
				return -1;
			if (e.sounds != null && e.sounds._sounds != null && e.sounds._sounds.Length > 0)
			{
				source.clip = e.sounds.GetClip();
				source.Play();
			}
			SoundManager.instance.SetVolume(source, e.volume);
			return id;
		default:
			if (source != null)
				SoundManager.instance.Stop(source);
			_instances.Remove(id);
			return -1;
		}
	}
}
