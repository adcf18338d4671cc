/*
 * Keeps one copy of an object across scenes: the first instance renames itself with a suffix and
 * loads its prefabs as children, and any later instance that finds that name already taken
 * deactivates and destroys itself.
 */
using UnityEngine;

public class EnforceUnique : MonoBehaviour
{
	private const string nameSuffix = " (Unique)";
	
	[SerializeField]
	private bool _dontDestroyOnLoad;
	
	[SerializeField]
	private GameObject[] _prefabsToLoad;
	
	private void Awake()
	{
		string uniqueName = gameObject.name + nameSuffix;
		if(GameObject.Find(uniqueName) != null)
		{
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
		else
		{
			// Instance loaded first
			gameObject.name = uniqueName;
			
			if(_dontDestroyOnLoad)
				DontDestroyOnLoad(gameObject);
			
			foreach(GameObject prefabDependency in _prefabsToLoad)
			{
				GameObject gameObject = Instantiate(prefabDependency) as GameObject;
				gameObject.transform.parent = transform;
			}
			
		}
	}
}
