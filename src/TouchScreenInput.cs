/*
 * The on-screen controls of a player's HUD, driven by the kit's pointer events through the HUD's
 * camera: a move stick (its offset from where it was pressed, or from its own place when the
 * player's settings fix it, within its radius: x strafe, y forward), a look area (the drag of the
 * last frame), fire and revive buttons (down while held), and the weapon switch (WeaponSwitcher
 * writes weaponSelectionDelta; PlayerControls reads and clears it). The move stick and the fire
 * button sit at their places plus the player's saved offsets.
 */
using UnityEngine;

public class TouchScreenInput : MonoBehaviour
{
	[SerializeField] HUD _playerHUD;
	[SerializeField] UIButton _moveStick;
	[SerializeField] UIButton _lookArea;
	[SerializeField] UIButton _fireButton;
	[SerializeField] UIButton _reviveButton;
	// In screen pixels.
	[SerializeField] float _moveStickRadius = 100f;
	// The look, in radians, of a drag across the screen's height.
	[SerializeField] float _lookSpeed = Mathf.PI;

	Vector3 _moveStickPlace;
	Vector3 _fireButtonPlace;
	Vector3 _lookPointer;
	Vector2 _lookDrag;

	public Vector2 lookDelta { get; private set; }
	public Vector2 movement { get; private set; }
	public bool isTriggerPulled { get; private set; }
	public bool isRevivePressed { get; private set; }
	public int weaponSelectionDelta { get; set; }

	void Awake()
	{
		_moveStickPlace = _moveStick.transform.localPosition;
		_fireButtonPlace = _fireButton.transform.localPosition;
		_moveStick.AddInputDelegate(MoveStickInput);
		_lookArea.AddInputDelegate(LookAreaInput);
		_fireButton.AddInputDelegate(FireButtonInput);
		_reviveButton.AddInputDelegate(ReviveButtonInput);
	}

	void Start()
	{
		if (UIManager.instance != null)
		{
			UIManager.instance.AddCamera(_playerHUD.camera, LayerPresets.UIMask);
		}
		PlaceControls();
	}

	void OnLevelWasLoaded(int level)
	{
		PlaceControls();
	}

	void PlaceControls()
	{
		GlobalSaveData globalSaveData = SingletonBehaviour<SaveGameManager>.instance.globalSaveData[_playerHUD.playerIndex];
		_moveStick.transform.localPosition = _moveStickPlace + globalSaveData.moveStickOffset;
		_fireButton.transform.localPosition = _fireButtonPlace + globalSaveData.fireButtonOffset;
	}

	// The drag of a frame is the look of the next; the screen's y runs up, the look's down.
	void LateUpdate()
	{
		lookDelta = new Vector2(_lookDrag.x, -_lookDrag.y) * (_lookSpeed / Screen.height);
		_lookDrag = Vector2.zero;
	}

	static bool IsHeld(POINTER_INFO ptr)
	{
		return ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG;
	}

	void MoveStickInput(ref POINTER_INFO ptr)
	{
		Vector3 centre = ptr.origPos;
		if (SingletonBehaviour<SaveGameManager>.instance.globalSaveData[_playerHUD.playerIndex].useStaticMoveStick)
		{
			centre = (Vector2)_playerHUD.camera.WorldToScreenPoint(_moveStick.transform.position);
		}
		movement = IsHeld(ptr) ? Vector3.ClampMagnitude((ptr.devicePos - centre) / _moveStickRadius, 1f) : Vector2.zero;
	}

	void LookAreaInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			_lookDrag += (Vector2)(ptr.devicePos - _lookPointer);
		}
		_lookPointer = ptr.devicePos;
	}

	void FireButtonInput(ref POINTER_INFO ptr)
	{
		isTriggerPulled = IsHeld(ptr);
	}

	void ReviveButtonInput(ref POINTER_INFO ptr)
	{
		isRevivePressed = IsHeld(ptr);
	}
}
