/*
 * Base of the game's one-of-a-kind scripts: the first copy to wake becomes the instance, reachable
 * through T.instance; a later copy leaves it in place (subclasses test this == instance). The
 * instance is cleared when it is destroyed.
 */
using UnityEngine;

public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T _instance;

	public static T instance
	{
		get { return _instance; }
	}

	public static bool hasInstance
	{
		get { return _instance != null; }
	}

	public virtual void Awake()
	{
		if (_instance == null)
			_instance = this as T;
	}

	public virtual void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}
}
