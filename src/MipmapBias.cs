/*
 * Applies _mipmapBias to the shared material's main texture at Start, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MipmapBias : MonoBehaviour
{
	[SerializeField]
	private float _mipmapBias = 0.0f;
	
	private void Start()
	{
		renderer.sharedMaterial.mainTexture.mipMapBias = _mipmapBias;
	}	
}
