/*
 * A singleton that makes itself: asking for the instance when there is none creates an object
 * named after T holding a T.
 */
using UnityEngine;

public class AutoSingletonBehaviour<T> : SingletonBehaviour<T> where T : MonoBehaviour
{
	public static new T instance
	{
		get
		{
			if (_instance == null)
			{
				T created = new GameObject(typeof(T).Name).AddComponent<T>();
				if (_instance == null)
					_instance = created;
			}
			return _instance;
		}
	}
}
