using UnityEngine;
using System.Collections;

/// <summary>
/// Object that spawns explosions in a radius, provided the player is within the trigger
/// </summary>
[RequireComponent(typeof (SphereCollider))]
public class AutoExploder : MonoBehaviour 
{
	[SerializeField]
	private float _gap = 0.25f;
	
	[SerializeField]
	private GameObject _explosionPrefab;
	
	private int _playersInside;
	
	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.tag == "Player")
		{
			if(_playersInside == 0)
				StartCoroutine(Trigger());
			
			++_playersInside;
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		// A restart zeroes the count while a player may be inside: his exit then leaves it at zero.
		if(other.gameObject.tag == "Player" && _playersInside > 0)
		{
			--_playersInside;
			
			if(_playersInside == 0)
				StopAllCoroutines();
		}
	}
	
	private IEnumerator Trigger()
	{
		SphereCollider sphereCollider = GetComponent<SphereCollider>();

		while(true)
		{
			Vector3 position = transform.position + Random.insideUnitSphere * sphereCollider.radius;
			position.y = Mathf.Clamp(position.y, 0, 6);
			
			ObjectTracker.TrackedInstantiate(_explosionPrefab, position, _explosionPrefab.transform.rotation);
			
			yield return new WaitForSeconds(_gap);
		}
	}
    
    void OnRestartLevel()
    {
        StopAllCoroutines();
        _playersInside = 0;
    }
}
