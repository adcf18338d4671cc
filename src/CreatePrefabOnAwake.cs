/*
 * On awake, instantiates the assigned prefab as a child at this object's origin with unit local
 * scale.
 */
using UnityEngine;

public class CreatePrefabOnAwake : MonoBehaviour {

    [SerializeField]
    private GameObject _prefabToCreate;

	void Awake()
	{
	    GameObject newObject = Instantiate(_prefabToCreate) as GameObject;
		newObject.transform.parent = transform;

		newObject.transform.localPosition = Vector3.zero;
		newObject.transform.localScale = Vector3.one;
	}
}
