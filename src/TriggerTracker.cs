/*
 * Keeps a list of the colliders inside this trigger and forwards each enter and exit to optional
 * delegates. OnRestartLevel empties the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerTracker : MonoBehaviour 
{
    private void Awake()
    {
        touchingColliders = new List<Collider>();
    }

	public TriggerEvent onTriggerEnter;
	public TriggerEvent onTriggerExit;

	public List<Collider> touchingColliders;

	public delegate void TriggerEvent(Collider c);

	private void OnTriggerEnter(Collider other)
	{
		// Repeat entries are kept, and each exit removes only one of them.
		touchingColliders.Add(other);
		if(onTriggerEnter != null)
			onTriggerEnter(other);
	}

	private void OnTriggerExit(Collider other)
	{
		touchingColliders.Remove(other);
		if(onTriggerExit != null)
			onTriggerExit(other);
	}

	void OnRestartLevel() 
	{
		touchingColliders.Clear();
	}
}
