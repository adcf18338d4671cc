/*
 * Plays sounds that belong to no object: a one-shot at a world position, now or after a delay,
 * from a temporary source that removes itself when the sound is over.
 */
using System.Collections;
using UnityEngine;

public class MultiAudioManager : SingletonBehaviour<MultiAudioManager>
{
	public void PlayOneShot(MultiSoundBank bank, Vector3 position, float maxDistance, float delay)
	{
		if (bank != null)
			PlayOneShot(bank.GetClip(), position, maxDistance, 1f, maxDistance, delay);
	}

	public void PlayOneShot(AudioClip clip, Vector3 position, float minDistance, float volume, float maxDistance, float delay)
	{
		if (clip != null)
			StartCoroutine(PlayRoutine(clip, position, minDistance, volume, maxDistance, delay));
	}

	IEnumerator PlayRoutine(AudioClip clip, Vector3 position, float minDistance, float volume, float maxDistance, float delay)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);
		GameObject go = new GameObject("OneShot " + clip.name);
		go.transform.position = position;
		AudioSource source = go.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.minDistance = minDistance;
		source.maxDistance = maxDistance;
		source.PlayOneShot(clip, volume);
		while (source != null && source.isPlaying)
			yield return null;
		if (go != null)
			Destroy(go);
	}
}
