/*
 * Hides or destroys the object when it is enabled on a platform switched off for it, either the
 * web player or Android; every other platform keeps it.
 */
using UnityEngine;

public class PlatformSpecific : MonoBehaviour
{
	[SerializeField]
	private bool _destroyGameObject;
	
	[SerializeField]
	private bool _webPlayer = true;
	
	[SerializeField]
	private bool _android = true;
	
	private void OnEnable()
	{
		if(Application.isWebPlayer && !_webPlayer)
		{
			HideOrDestroy();
		}
		
		if(Application.platform == RuntimePlatform.Android && !_android)
		{
			HideOrDestroy();
		}
	}
	
	private void HideOrDestroy()
	{
		if(_destroyGameObject)
			Destroy(gameObject);
		else
			gameObject.SetActive(false);
	}
}
