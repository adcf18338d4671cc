/*
 * Registers two callbacks with the sibling UIManager on Start and logs a warning for every pointer
 * event: one for pointer events that hit UI, one for events that hit none.
 */
using UnityEngine;

[RequireComponent(typeof(UIManager))]
public class DebugUIManager : MonoBehaviour
{
	private UIManager _uiManger = null;
	
	// Use this for initialization
	void Start ()
	{
		_uiManger = GetComponent<UIManager>();
		_uiManger.AddNonUIHitDelegate( new UIManager.PointerInfoDelegate(NonHitDelegate) );
		_uiManger.AddMouseTouchPtrListener( new UIManager.PointerInfoDelegate(HitDelegate) );
	}
	
	void HitDelegate( POINTER_INFO ptr)
	{
		// Includes the hit collider as well as the raw hit info.
		Debug.LogWarning("Registered hit "+ ptr.camera+":"+ptr.devicePos+":"+ptr.evt+":"+ptr.actionID+":"+ptr.hitInfo+":"+ptr.hitInfo.collider);
	}
	
	void NonHitDelegate(POINTER_INFO ptr)
	{
		Debug.LogWarning("Non hit "+ptr.devicePos+":"+ptr.evt+":"+ptr.actionID);
	}
}
