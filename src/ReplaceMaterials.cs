/*
 * On Awake, in edit mode too, fills every material slot of each renderer beneath it with the
 * replacement material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ReplaceMaterials : MonoBehaviour {

	public Material replacementMaterial;

	void Replace()
	{
		Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
		
		// Apply new material
		foreach(Renderer renderer in renderers)
		{
			Debug.Log(renderer.name);
			// The slot count is kept so each submesh still has a material.
			Material[] newMats = new Material[renderer.sharedMaterials.Length];
			for(int i = 0; i < renderer.sharedMaterials.Length; i++)
			{
				newMats[i] = replacementMaterial;
			}
			renderer.sharedMaterials = newMats;
		}
	}

	// Use this for initialization
	void Awake () {
		Replace ();
	}
}
