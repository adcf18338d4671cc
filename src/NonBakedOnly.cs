/*
 * Removes its game object at start whenever the scene has baked lightmaps.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class NonBakedOnly : MonoBehaviour {

	void Start () {
		if(LightmapSettings.lightmaps.Length>0)
			Destroy(gameObject);
	}
	
}
