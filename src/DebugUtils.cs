/*
 * Logging helpers: each call joins its arguments into one message and hands it to Unity's log.
 */
using UnityEngine;

public static class DebugUtils
{
	public static void Log(params object[] args)
	{
		Debug.Log(Join(args));
	}

	public static void LogWarning(params object[] args)
	{
		Debug.LogWarning(Join(args));
	}

	public static void LogError(params object[] args)
	{
		Debug.LogError(Join(args));
	}

	// Marks a value as used, to quiet the compiler's warning about it.
	public static void SuppressWarning(object o)
	{
	}

	static string Join(object[] args)
	{
		return args == null ? "Null" : string.Concat(args);
	}
}
