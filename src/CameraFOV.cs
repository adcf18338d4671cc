/*
 * Keeps a camera's horizontal view angle when split screen changes its rect: Apply sets the vertical
 * field of view from _horizontalFOV and the camera's aspect.
 */
using UnityEngine;

public class CameraFOV : MonoBehaviour
{
	[SerializeField] float _horizontalFOV = 90f;

	public void Apply()
	{
		double halfWidth = System.Math.Tan(_horizontalFOV * 0.5f * Mathf.Deg2Rad);
		camera.fieldOfView = 2f * (float)System.Math.Atan(halfWidth / camera.aspect) * Mathf.Rad2Deg;
	}
}
