using UnityEngine;
using System.Collections.Generic;

public class ObjectTracker : AutoSingletonBehaviour<ObjectTracker>
{
	private List<GameObject> _createdObjects;                            //A temporary list used for tracking objects that aren't pooled
	private List<GameObject> _destroyedObjects;                            //A temporary list used for tracking objects that are destroyed but not pooled
	private Dictionary<GameObject, List<GameObject>> _pooledObjects;    //A dictionary of pooled objects - key represents the prefab and value represents the list of GameObject instances. When a GameObject is instantiated, one will be taken from the list (if it has one) 
	private Dictionary<GameObject, GameObject> _objectToPrefabDictionary;  //Quick lookup for retrieving the prefab a tracked or destroyed GameObject came from
	
	private GameObject _poolGroup;           //Parent transform for pooled objects
	private GameObject _createdGroup;        //Parent transform for non-pooled objects that werre created
		
	public bool allowPooling = false;
		
	public override void Awake()
	{
		base.Awake();
			
		if(this == instance)
		{
			_createdObjects = new List<GameObject>();
			_destroyedObjects = new List<GameObject>();
			_pooledObjects = new Dictionary<GameObject, List<GameObject>>();
			_objectToPrefabDictionary = new Dictionary<GameObject, GameObject>();
				
			CreateGroups();
		}
	}
		
	private void CreateGroups()
	{
		_poolGroup = new GameObject("Pooled objects");
		_poolGroup.transform.parent = transform;
		_poolGroup.transform.localPosition = Vector3.zero;
		_poolGroup.transform.localRotation = Quaternion.identity;
			
		_createdGroup = new GameObject("Created objects");
		_createdGroup.transform.parent = transform;
		_createdGroup.transform.localPosition = Vector3.zero;
		_createdGroup.transform.localRotation = Quaternion.identity;
	}
		
	/// <summary>
	/// Instantiate wrapper that makes it easy to recycle pooled objects
	/// </summary>
	/// <param name="prefab">Prefab.</param>
	public static GameObject TrackedInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if(prefab == null)
			DebugUtils.LogWarning("TrackedInstantiate: Prefab was null");
        
		GameObject poolObj = null;
		
		if(instance.allowPooling && instance._pooledObjects.ContainsKey(prefab))
		{	
			while(instance._pooledObjects[prefab].Count > 0 && poolObj == null)
			{
				poolObj = instance._pooledObjects[prefab][0];
				instance._pooledObjects[prefab].RemoveAt(0);
				
				if(poolObj != null)
				{
					poolObj.SetActive(true);
					poolObj.BroadcastMessage("OnRestartLevel", SendMessageOptions.DontRequireReceiver);
					poolObj.transform.position = position;
					poolObj.transform.rotation = rotation;
					
					//Restart all particle systems
					foreach(ParticleSystem particleSystem in poolObj.GetComponentsInChildren<ParticleSystem>())
					{
						if(particleSystem.playOnAwake)
						{
							particleSystem.Stop();
							particleSystem.Play();
						}
					}
					
					//Restart all animationss
					foreach(Animation animation in poolObj.GetComponentsInChildren<Animation>())
					{
						if(animation.playAutomatically)
						{
							animation.Stop();
							animation.Play();
						}
					}
				}
			}
		}
		
		//No pooled object found, instantiate normally
		if(poolObj == null)
		{
			poolObj = Instantiate(prefab, position, rotation) as GameObject;
			instance._objectToPrefabDictionary[poolObj] = prefab;
			poolObj.transform.parent = instance._createdGroup.transform;
		}
		
		instance._createdObjects.Add(poolObj);
		return poolObj;
	}
	
	public static GameObject TrackedInstantiate(GameObject prefab)
	{
		return TrackedInstantiate(prefab, Vector3.zero, Quaternion.identity);
	}
		
	/// <summary>
	/// Destroy wrapper that makes it easy to setup up pooled objects
	/// </summary>
	public static void TrackedDestroy(GameObject destroyedObject)
	{
		if(destroyedObject == null)
			DebugUtils.LogWarning("TrackedDestroy: Object was null");
		
		if(instance._createdObjects.Contains(destroyedObject)) //If this object was instantiated/tracked
		{
			instance._createdObjects.Remove(destroyedObject);
			bool destroy = true; //If it's not pooled, assume it needs to be destroyed
			
			if(instance.allowPooling && instance._objectToPrefabDictionary.ContainsKey(destroyedObject)) //This object can be pooled
			{
				GameObject prefab = instance._objectToPrefabDictionary[destroyedObject]; //Attempt to grab the prefab from the dictionary
				
				if(prefab != null) //Can pool
				{
					if(!instance._pooledObjects.ContainsKey(prefab))
					{
						instance._pooledObjects[prefab] = new List<GameObject>(); // Create new list if it didn't already exist
					}
					
					instance._pooledObjects[prefab].Add(destroyedObject); //Add object to the pool, and we don't need to destroy it
					destroy = false;
					
					destroyedObject.transform.parent = instance._poolGroup.transform;
					destroyedObject.SetActive(false);
				}				
			}
			
			if(destroy)
				Destroy(destroyedObject);
		}
		else //Not tracked, deactivate so it can be brought back on Reset
		{
			instance._destroyedObjects.Add(destroyedObject);			
			destroyedObject.BroadcastMessage("OnTrackedDestroy", SendMessageOptions.DontRequireReceiver);
			destroyedObject.SetActive(false);
		}
	}
		
	/// <summary>
	/// Clears list of objects being tracked
	/// </summary>
	public static void Clear()
	{
		instance._createdObjects.Clear();
		instance._destroyedObjects.Clear();
		instance._objectToPrefabDictionary.Clear();
		instance._pooledObjects.Clear();
			
		Destroy(instance._poolGroup);
		Destroy(instance._createdGroup);
		
		instance.CreateGroups();
	}
		
	public static void Reset()
	{	
		//Destroy anything that was created
		for(int i = 0; i < instance._createdObjects.Count; i++)
			if(instance._createdObjects[i] != null)
				Destroy(instance._createdObjects[i]);
		
		instance._createdObjects.Clear();
		
		//Bring back anything that was destroyed
		for(int i = 0; i < instance._destroyedObjects.Count; i++)
			if(instance._destroyedObjects[i] != null)
				instance._destroyedObjects[i].SetActive(true);
		
		instance._destroyedObjects.Clear();
	}
}
