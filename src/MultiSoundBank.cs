/*
 * A bank of clips for one kind of sound (a door opening, a ricochet): each GetClip gives one of
 * its clips at random, as SoundBank deals them.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiSoundBank : SoundBank
{
	public AudioClip GetClip()
	{
		return GetRandomClip();
	}
}
