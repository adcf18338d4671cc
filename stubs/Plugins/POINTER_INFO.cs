// Stands in for the GUI kit (EZ GUI): one pointer event as the UIManager hands it to controls and
// listeners.
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		PRESS,
		DRAG,
		MOVE,
		MOVE_OFF,
		RELEASE,
		RELEASE_OFF,
		TAP
	}

	public INPUT_EVENT evt;
	public Vector3 devicePos;
	// Where the pointer went down.
	public Vector3 origPos;
	public Camera camera;
	public int actionID;
	// What the pointer's ray hit.
	public RaycastHit hitInfo;
}
