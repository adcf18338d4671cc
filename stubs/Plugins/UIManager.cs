// Stands in for the GUI kit (EZ GUI): the manager that turns the pointer into events for the
// controls and its listeners, and keeps the UI cameras. The host's mouse (Engine.SetMouseButton /
// SetMousePosition) reaches it, and the control under it, each frame. For the host it also clicks
// a button by its text, finds where a control shows on the screen and lists the texts on screen.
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
	bool dragged;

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

	// The mouse as a pointer: PRESS goes to the control under it; DRAG while held and moved, and
	// RELEASE (RELEASE_OFF when no longer over it), go to the control it pressed, and TAP follows a
	// RELEASE with no drag before it; MOVE while up and moved goes to the control under it. The
	// control under it is the first that a ray hits from a UI camera whose part of the screen holds
	// it; without one the event goes to the non-UI-hit delegates.
	void Update()
	{
		Vector3 pos = Input.mousePosition;
		POINTER_INFO ptr = new POINTER_INFO();
		if (Input.GetMouseButtonDown(0))
		{
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			pressPos = pos;
			dragged = false;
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
			if (cam.Key != null && cam.Key.pixelRect.Contains(pos) && Physics.Raycast(cam.Key.ScreenPointToRay(pos), out hitInfo, cam.Key.farClipPlane, cam.Value))
			{
				ptr.camera = cam.Key;
				ptr.hitInfo = hitInfo;
				hit = hitInfo.collider.GetComponent<AutoSpriteControlBase>();
				break;
			}
		}
		AutoSpriteControlBase target = hit;
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			target = pressed;
			dragged |= ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG;
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE && hit != pressed)
				ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE_OFF;
		}
		Dispatch(ptr, target);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			pressed = hit;
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE && hit != null && !dragged)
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
			if (!ShowsLabel(button, text))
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

	// For the host: the screen point of the label of the first visible active control that reads
	// text, as a UI camera whose part of the screen shows it sees it; null when there is none.
	public static Vector3? ScreenPointOf(string text)
	{
		if (instance == null)
			return null;
		foreach (AutoSpriteControlBase control in FindObjectsOfType<AutoSpriteControlBase>())
		{
			if (!ShowsLabel(control, text))
				continue;
			foreach (KeyValuePair<Camera, int> cam in instance.uiCameras)
			{
				Vector3 point = cam.Key != null ? cam.Key.WorldToScreenPoint(control.TextObj.transform.position) : Vector3.zero;
				if (point.z > 0f && cam.Key.pixelRect.Contains(point))
					return new Vector3(point.x, point.y, 0f);
			}
		}
		return null;
	}

	static bool ShowsLabel(AutoSpriteControlBase control, string text)
	{
		SpriteText label = control.TextObj;
		return !control.IsHidden() && label != null && label.PlainText.Trim() == text.Trim();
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
