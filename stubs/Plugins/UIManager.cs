// Stands in for the GUI kit (EZ GUI): the manager that turns the pointer into events for the
// controls and its listeners, and keeps the UI cameras. The host's mouse (Engine.SetMouseButton /
// SetMousePosition) reaches it, and the control under it, each frame. For the host it also clicks
// a button by its text and lists the texts on screen.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIManager : MonoBehaviour
{
	public enum RAY_ACTIVE_STATE
	{
		Inactive,
		Momentary,
		Constant
	}

	public delegate void PointerInfoDelegate(POINTER_INFO ptr);

	static UIManager s_instance;

	List<KeyValuePair<Camera, int>> uiCameras = new List<KeyValuePair<Camera, int>>();
	PointerInfoDelegate nonUIHitDelegate;
	PointerInfoDelegate mouseTouchListeners;
	RAY_ACTIVE_STATE rayActive;
	Vector3 lastPos;
	Vector3 pressPos;
	AutoSpriteControlBase pressed;

	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
				s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
			return s_instance;
		}
	}

	public RAY_ACTIVE_STATE RayActive
	{
		get { return rayActive; }
		set { rayActive = value; }
	}

	void Awake()
	{
		s_instance = this;
	}

	// The camera comes first in the list, so RemoveCamera(0) takes it out again.
	public void AddCamera(Camera cam, int mask)
	{
		uiCameras.Insert(0, new KeyValuePair<Camera, int>(cam, mask));
	}

	public void RemoveCamera(int index)
	{
		uiCameras.RemoveAt(index);
	}

	public void AddNonUIHitDelegate(PointerInfoDelegate del)
	{
		nonUIHitDelegate += del;
	}

	public void AddMouseTouchPtrListener(PointerInfoDelegate del)
	{
		mouseTouchListeners += del;
	}

	// The mouse as a pointer: PRESS, DRAG while held and moved, RELEASE (and TAP when released
	// over the control it pressed), MOVE while up and moved. The control under it is the first
	// that a ray from a UI camera hits; without one the event goes to the non-UI-hit delegates.
	void Update()
	{
		Vector3 pos = Input.mousePosition;
		POINTER_INFO ptr = new POINTER_INFO();
		if (Input.GetMouseButtonDown(0))
		{
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			pressPos = pos;
		}
		else if (Input.GetMouseButtonUp(0))
			ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		else if (pos != lastPos)
			ptr.evt = Input.GetMouseButton(0) ? POINTER_INFO.INPUT_EVENT.DRAG : POINTER_INFO.INPUT_EVENT.MOVE;
		else
			return;
		lastPos = pos;
		ptr.devicePos = pos;
		ptr.origPos = pressPos;
		AutoSpriteControlBase hit = null;
		foreach (KeyValuePair<Camera, int> cam in uiCameras)
		{
			RaycastHit hitInfo;
			if (cam.Key != null && Physics.Raycast(cam.Key.ScreenPointToRay(pos), out hitInfo, cam.Key.farClipPlane, cam.Value))
			{
				ptr.camera = cam.Key;
				ptr.hitInfo = hitInfo;
				hit = hitInfo.collider.GetComponent<AutoSpriteControlBase>();
				break;
			}
		}
		Dispatch(ptr, hit);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			pressed = hit;
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE && hit != null && hit == pressed)
		{
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			Dispatch(ptr, hit);
		}
	}

	static void Dispatch(POINTER_INFO ptr, AutoSpriteControlBase hit)
	{
		UIManager manager = instance;
		if (manager != null)
		{
			if (ptr.camera == null && manager.uiCameras.Count > 0)
				ptr.camera = manager.uiCameras[0].Key;
			if (manager.mouseTouchListeners != null)
				manager.mouseTouchListeners(ptr);
			if (hit == null && manager.nonUIHitDelegate != null)
				manager.nonUIHitDelegate(ptr);
		}
		if (hit != null)
			hit.OnInput(ref ptr);
	}

	// For the host: presses and taps the first visible active button whose label reads text;
	// false when there is none.
	public static bool ClickButton(string text)
	{
		foreach (UIButton button in FindObjectsOfType<UIButton>())
		{
			SpriteText label = button.TextObj;
			if (button.IsHidden() || label == null || label.PlainText.Trim() != text.Trim())
				continue;
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			Dispatch(ptr, button);
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			Dispatch(ptr, button);
			return true;
		}
		return false;
	}

	// For the host: the texts of the active SpriteTexts, only the characters that are not
	// transparent, one per text that shows anything.
	public static List<string> VisibleTexts()
	{
		List<string> texts = new List<string>();
		foreach (SpriteText spriteText in FindObjectsOfType<SpriteText>())
		{
			string plain = spriteText.PlainText;
			Color[] colors = spriteText.CharacterColors;
			StringBuilder shown = new StringBuilder();
			for (int i = 0; i < plain.Length; i++)
				if (colors[i].a > 0f)
					shown.Append(plain[i]);
			if (shown.ToString().Trim().Length > 0)
				texts.Add(shown.ToString().Trim());
		}
		return texts;
	}
}
