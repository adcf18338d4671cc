// Stands in for the GUI kit (EZ GUI): the object that runs the kit's animations. It comes into being
// with the first transition, lasts across levels and ends each running transition when its time is
// up.
using System.Collections.Generic;
using UnityEngine;

public class EZAnimator : MonoBehaviour
{
	static EZAnimator s_instance;
	static List<EZTransition> running = new List<EZTransition>();

	public static bool Exists()
	{
		return s_instance != null;
	}

	internal static void Add(EZTransition transition)
	{
		if (s_instance == null)
		{
			running.Clear();
			GameObject go = new GameObject("EZAnimator");
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<EZAnimator>();
		}
		running.Remove(transition);
		running.Add(transition);
	}

	internal static bool IsRunning(EZTransition transition)
	{
		return s_instance != null && running.Contains(transition);
	}

	internal static bool Remove(EZTransition transition)
	{
		return running.Remove(transition);
	}

	void Update()
	{
		foreach (EZTransition transition in running.ToArray())
		{
			if (transition.owner == null)
				running.Remove(transition);
			else if (Time.realtimeSinceStartup - transition.startTime >= transition.duration)
				transition.End();
		}
	}
}
