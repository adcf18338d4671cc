/*
 * When a collider carrying a Player component enters this trigger, sends the configured message to
 * targetObject and passes the entering object along.
 */
using UnityEngine;

public class SendMessageOnTrigger : MonoBehaviour 
{
	public GameObject targetObject;
	public string message = string.Empty;

	void OnTriggerEnter(Collider col)
	{
		Player player = col.gameObject.GetComponent<Player>();
		if(player != null)
		{
			targetObject.SendMessage(message, col.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
