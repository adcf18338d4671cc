/*
 * Deactivates the object on enable when the current quality level is below requiredQualityLevel.
 */
using UnityEngine;

public class RequiresQuality : MonoBehaviour
{
	public int requiredQualityLevel;

	private void OnEnable()
	{
		if(requiredQualityLevel > QualitySettings.GetQualityLevel())
			gameObject.SetActive(false);
	}
}
