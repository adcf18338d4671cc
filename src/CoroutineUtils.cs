/*
 * Small coroutine helpers: waits and delayed calls to yield on or start, and the "...Coroutine"
 * forms that start themselves as a Routine, apart from the caller's object.
 */
using System;
using System.Collections;
using UnityEngine;

public static class CoroutineUtils
{
	// Waits in real time, so it runs on while the game's time is scaled or stopped.
	public static IEnumerator WaitForRealSeconds(float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < end)
			yield return null;
	}

	public static IEnumerator OnNextFrame(Action action)
	{
		yield return null;
		action();
	}

	// Counts game time.
	public static IEnumerator AfterSeconds(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static Coroutine OnNextFrameCoroutine(Action action)
	{
		return new Routine(OnNextFrame(action)).coroutine;
	}

	public static Coroutine AfterGameSecondsCoroutine(float seconds, Action action)
	{
		return new Routine(AfterSeconds(seconds, action)).coroutine;
	}

	// Runs the routine on a new object of its own; destroying that object stops it.
	public static GameObject StartCoroutineOnUniqueGameObject(IEnumerator routine)
	{
		GameObject go = new GameObject("Coroutine", typeof(MonoBehaviour));
		go.GetComponent<MonoBehaviour>().StartCoroutine(routine);
		return go;
	}
}
