/*
 * A coroutine run on a shared host object that survives level loads, so it outlives whatever
 * started it. It starts at once, as StartCoroutine does; coroutine is what to yield on to wait for
 * it, Kill stops it and KillAllRoutines stops every one. A Routine made from null runs nothing.
 */
using System.Collections;
using UnityEngine;

public class Routine
{
	static GameObject _host;

	Coroutine _coroutine;

	public Routine(IEnumerator routine)
	{
		if (routine != null)
			_coroutine = host.StartCoroutine(routine);
	}

	public Coroutine coroutine
	{
		get { return _coroutine; }
	}

	public void Kill()
	{
		if (_coroutine != null)
			host.StopCoroutine(_coroutine);
	}

	public static void KillAllRoutines()
	{
		host.StopAllCoroutines();
	}

	static MonoBehaviour host
	{
		get
		{
			if (_host == null)
			{
				_host = new GameObject("Routines", typeof(MonoBehaviour));
				Object.DontDestroyOnLoad(_host);
			}
			return _host.GetComponent<MonoBehaviour>();
		}
	}
}
