/*
 * A sound source that any local player's listener hears. It drives an AudioSource on the same
 * object (added when missing), mirrors its members, plays overlapping one-shots and plays a clip
 * from a MultiSoundBank.
 */
using UnityEngine;

public class MultiAudioSource : MonoBehaviour
{
	AudioSource _source;

	AudioSource source
	{
		get
		{
			if (_source == null)
			{
				_source = GetComponent<AudioSource>();
				if (_source == null)
				{
					_source = gameObject.AddComponent<AudioSource>();
					_source.playOnAwake = false;
				}
			}
			return _source;
		}
	}

	public AudioClip clip { get { return source.clip; } set { source.clip = value; } }
	public bool loop { get { return source.loop; } set { source.loop = value; } }
	public float pitch { get { return source.pitch; } set { source.pitch = value; } }
	public float volume { get { return source.volume; } set { source.volume = value; } }
	public float maxDistance { get { return source.maxDistance; } set { source.maxDistance = value; } }
	public bool isPlaying { get { return source.isPlaying; } }

	public void Play()
	{
		source.Play();
	}

	public void Stop()
	{
		source.Stop();
	}

	public void Pause()
	{
		source.Pause();
	}

	public void PlayOneShot(AudioClip clip)
	{
		source.PlayOneShot(clip);
	}

	public void PlayOneShot(AudioClip clip, float volumeScale)
	{
		source.PlayOneShot(clip, volumeScale);
	}

	public void PlayOneShot(MultiSoundBank bank)
	{
		if (bank != null)
			source.PlayOneShot(bank.GetClip());
	}
}
