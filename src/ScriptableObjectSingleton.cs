/*
 * A data asset of which the game holds one: the first use loads it from Resources by T's name, or,
 * when none is shipped there, makes one holding its serialized defaults. It is kept from then on.
 */
using UnityEngine;

public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
{
	static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load(typeof(T).Name, typeof(T)) as T ?? CreateInstance<T>();
			return _instance;
		}
	}
}
