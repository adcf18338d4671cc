/*
 * Registers _targetMaterial with UVAnimationManager, which returns the animated copy. Every
 * Renderer that uses the target material is then switched to that copy. The swap runs at Start and
 * again after each level load, so newly loaded renderers are covered; the copy is registered again
 * only when the manager no longer holds it, so the one removal on destroy balances it.
 */
using UnityEngine;

public class UVAnimationEffect : MonoBehaviour 
{
	#region Inspector Variables
	
	[SerializeField]
	private Material _targetMaterial;

	[SerializeField]
	private Vector2 _frameOffset = Vector2.zero;

	[SerializeField]
	private UVAnimationManager.AnimationType _animationType;

	[SerializeField]
	private float _frameDuration;

	#endregion

	#region Private Variables

	private Material _replacementMaterial;

	#endregion

	#region MonoBehaviour Messages

	void Start()
	{
		ReplaceSceneMaterials();
	}

	#endregion

	private void ReplaceSceneMaterials()
	{
		// Create a unique copy of the material, counted once for this effect while its manager keeps it
		if(_replacementMaterial == null || AutoSingletonBehaviour<UVAnimationManager>.instance.GetAnimatedMaterial(_replacementMaterial) == null)
			_replacementMaterial = AutoSingletonBehaviour<UVAnimationManager>.instance.Add(
				_targetMaterial, 
				_animationType,
				_frameOffset,
				_frameDuration);

		// Replace any scene materials that reference the target material
		Renderer[] renderers = FindObjectsOfType(typeof(Renderer)) as Renderer[];

		foreach(Renderer renderer in renderers)
		{
			// sharedMaterials returns an array copy, so changes must be written back through the
			// setter.
			Material[] materials = renderer.sharedMaterials;
			bool hasReplaced = false;

			// All slots are checked, so a renderer that uses the target material several times has
			// every occurrence replaced.
			for(int i = 0; i < materials.Length; i++)
			{
				if(materials[i] == _targetMaterial)
				{
					materials[i] = _replacementMaterial;

					hasReplaced = true;
				}
			}
			
			// Did a material get replaced?
			if(hasReplaced)
			{
				// Assign the materials
				renderer.sharedMaterials = materials;
			}
		}
	}

	void OnDestroy()
	{
		// Tell the manager to remove this from it's animating materials
		if(AutoSingletonBehaviour<UVAnimationManager>.hasInstance)
		{
			AutoSingletonBehaviour<UVAnimationManager>.instance.Remove(_replacementMaterial);
		}
	}

	void OnLevelWasLoaded(int levelNumber)
	{
		ReplaceSceneMaterials();
	}
}
