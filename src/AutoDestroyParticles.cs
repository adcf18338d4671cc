/*
 * Destroys its game object through ObjectTracker once no particle system gathered in Start is
 * still playing, or when it is disabled earlier during play; _systemsHaveFinished keeps those two
 * paths from both destroying it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutoDestroyParticles : MonoBehaviour {

	[SerializeField]
	private bool _useLightProbes;

	private List<ParticleSystem> _systems;

	private bool _systemsHaveFinished;

	// Use this for initialization
	void Start () 
	{
		if( _useLightProbes && renderer != null )
			renderer.useLightProbes = true;

		_systems = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>());
		
		if( particleSystem != null )
			_systems.Add(particleSystem);
	}
	
	// Update is called once per frame
	void Update () 
	{
		foreach( ParticleSystem ps in _systems )
		{
			// Any one system still playing postpones the check to the next frame.
			if( ps.isPlaying )
				return;
		}

		_systemsHaveFinished = true;

		ObjectTracker.TrackedDestroy( gameObject );
	}

	void OnDisable()
	{
		if( !_systemsHaveFinished && ObjectTracker.hasInstance && Application.isPlaying )
		{
			_systemsHaveFinished = true;
			
			ObjectTracker.TrackedDestroy( gameObject );
		}
	}
}
