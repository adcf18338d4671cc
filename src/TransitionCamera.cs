/*
 * Creates a black full-screen camera, disabled until Show, to cover scene transitions.
 */
using UnityEngine;

public class TransitionCamera : AutoSingletonBehaviour<TransitionCamera>
{
	public override void Awake()
	{
		base.Awake();
		
		if (this == AutoSingletonBehaviour<TransitionCamera>.instance)
		{
			gameObject.AddComponent<Camera>();
			
			camera.depth = 100;
			camera.clearFlags = CameraClearFlags.SolidColor;
			camera.backgroundColor = Color.black;
			// Renders no objects, only clears black above lower-depth cameras.
			camera.cullingMask = 0;
			camera.enabled = false;
		}
	}

	public void Show() {
		camera.enabled = true;
	}
	
	public void Hide() {
		camera.enabled = false;
	}
}
