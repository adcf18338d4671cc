using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class SoundBank
{
	public string name;
	
	public AudioClip[] _sounds ;
	List<AudioClip> _soundsList = new List<AudioClip>();
	
	void FillList()
	{
		foreach( AudioClip sound in _sounds)
		{
			_soundsList.Add( sound );
		}
	}
	
	public AudioClip GetRandomClip()
	{
		// If _sounds is empty, the refill adds nothing and the call returns null.
		if(_soundsList.Count == 0)
		{
			FillList();
		}
		
		if(_soundsList.Count > 0)
		{
			// A random clip of those not yet dealt, so each clip plays once before any repeats.
			int index = UnityEngine.Random.Range( 0, _soundsList.Count );
			AudioClip clip = _soundsList[ index ];
			_soundsList.RemoveAt( index );
			
			return clip;
		}
		return null;
	}
	
	public AudioClip GetClip( int index )
	{
		if(index < _sounds.Length)
		{
			return _sounds[ index ];
		}
		return null;
	}
}
