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
			// Taking the head rather than a random element means clips cycle in array order: with
			// three clips the calls return 0, 1, 2, 0, and so on.
			AudioClip clip = _soundsList[ 0 ];
			_soundsList.RemoveAt( 0 );
			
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
