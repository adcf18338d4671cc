/*
 * Shakes the object each frame by a random offset of up to _jitterAmount per axis around its Awake
 * position, so offsets never build up.
 */
using UnityEngine;

public class Jitter : MonoBehaviour 
{
	[SerializeField]
	private float _jitterAmount = 0.01f;
	private Vector3 _startPosition;	
	
	private void Awake () 
	{
		_startPosition = transform.position;
	}
	
	private void Update () 
	{
		transform.position = _startPosition + new Vector3(Random.Range(-_jitterAmount, _jitterAmount), Random.Range(-_jitterAmount, _jitterAmount), Random.Range(-_jitterAmount, _jitterAmount));
	}
}
