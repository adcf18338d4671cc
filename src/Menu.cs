/*
 * Shows and hides a menu over MenuListLayout transitions, keeps a chain of the menus and elements
 * that linked to it for back navigation and history checks, and turns gamepad or keyboard input
 * into selection moves and messages to the selected MenuElement. Init must run first: Update
 * ignores input until menuManager is set and names this menu as current and open. Update reads
 * input every frame and moves the selection through PerformDirectionPressed. Assigning
 * selectedItem always re-places the shared selector. The _debounce flag is shared between Update
 * and DirectionPressed so that one press moves the selection only once.
 */
using UnityEngine;
using System;

public class Menu : MenuListLayout
{
	public enum Direction
	{
		Up,
		Down,

		Left,
		Right
	}
	/// <summary>
	/// AlongOrientataionAxis only slides the selector along the layout's axis. The other placements parent the
	/// selector to the selected item and offset it according to _selectorAnchor.
	/// </summary>
	public enum SelectorPlacement {
		   AlongOrientataionAxis,
		   CenterOnControlAnchor,

		   OutsideControlAnchor,
		InsideControlAnchor,

	}

	public bool      useLinkedElementNameForMenuName;
	public bool      hideLogoAndHeading;
	public  bool 	  dontFadeOutMusic;
	
	public string    menuName = string.Empty;
	
	/// <summary>
	/// Stays null until Init supplies a manager, so every use is null-checked.
	/// </summary>
	public GameObject selector { get { return menuManager != null ? menuManager.selector : null ; } }
	public Menu linkedFromMenu { get; private set; }
	public MenuElement linkedFromMenuElement { get; private set; }

	public bool  doNotRecordInLinkHistories;

	/// <summary>
	/// Passing null clears both links; PerformBackAction relies on this. Also refreshes menuName
	/// when the name is taken from the link.
	/// </summary>
	public void SetLinkedFromElement(MenuElement element)
	{
		linkedFromMenuElement = element;
		linkedFromMenu = element == null ? null : element.menu;
		SetMenuNameFromLink();
	}

	/// <summary>
	/// Clears the element link, so VerifyButtonPressInHistory returns false at this menu without
	/// walking further back.
	/// </summary>
	public void SetLinkedFromMenu(Menu menu)
	{
		linkedFromMenuElement = null;
		linkedFromMenu = menu;
	}

	/// <summary>
	/// Walks back through linkedFromMenu recursively and returns true if any menu in the chain was
	/// reached through elementPressed. The walk ends with false at the first menu that has no
	/// element link.
	/// </summary>
	public bool VerifyButtonPressInHistory(MenuElement elementPressed)
	{
		if (linkedFromMenu == this)
		{
			DebugUtils.LogError("Infinite recursion error in history verification");
			return false;
		}
		if (linkedFromMenuElement == null || elementPressed == null)
		{
			return false;
		}
		else if (linkedFromMenuElement == elementPressed)
		{
			return true;
		}
		else if (linkedFromMenu != null)
		{
			return linkedFromMenu.VerifyButtonPressInHistory(elementPressed);
		}
		else
		{
			return false;
		}
	}
	/// <summary>
	/// Returns true if menuIn appears anywhere in the chain of menus that led here. Passing this
	/// menu itself logs an error and returns false.
	/// </summary>
	public bool VerifyMenuLinkInHistory(Menu menuIn)
	{
		if (linkedFromMenu == this)
		{
			DebugUtils.LogError("Infinite recursion error in history verification");
			return false;
		}
		if (menuIn == this)
		{
			DebugUtils.LogError("Infinite recursion error in history verification");
			return false;
		}
		if (linkedFromMenu == null || menuIn == null)
		{
			return false;
		}
		else if (linkedFromMenu == menuIn)
		{
			return true;
		}
		else if (menuIn != null)
		{
			return linkedFromMenu.VerifyMenuLinkInHistory(menuIn);
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Matches the chain against the arguments, most recent first. Example: C was linked from B and
	/// B from A. C.VerifyLinkFromHistory(B, A) checks B, then calls B.VerifyLinkFromHistory(A),
	/// which returns true. Menus further back than the last argument are not checked. An empty
	/// array or a null first entry returns false.
	/// </summary>
	public bool VerifyLinkFromHistory(params Menu[] mostRecentFirst)
	{
		if (linkedFromMenu == this)
		{
			DebugUtils.LogError("Infinite recursion error in history verification");
			return false;
		}
		if (linkedFromMenu == null )
		{
			return false;
		}
		else if (mostRecentFirst.Length == 0 )
		{
			return false;
		}
		else if (mostRecentFirst[0] == null)
		{
			return false;
		}
		else if (mostRecentFirst.Length == 1
			&& mostRecentFirst[0] == linkedFromMenu)
		{
			return true;
		}

		// Drops the head of the array for the next level of recursion.
		Menu[] nestedList = new Menu[mostRecentFirst.Length - 1];
		Array.Copy(mostRecentFirst, 1, nestedList, 0, nestedList.Length);

		return (linkedFromMenu == mostRecentFirst[0]
			&& mostRecentFirst[0].VerifyLinkFromHistory(nestedList));
	}


	
	private MenuElement _selectedItem;
	/// <summary>
	/// A non-null item that is not selectable is ignored and the previous selection is kept. Null
	/// is always accepted. The selector is re-placed on every assignment, including rejected ones.
	/// </summary>
	public MenuElement selectedItem
	{
		get { return _selectedItem; }
		set 
		{
			if (value != null)
			{
				if (value.IsSelectable)
				{
					_selectedItem = value;
				}
			}
			else 
			{
				_selectedItem = value;
			}

			UpdateSelectorPosition();
		}
	}
	
	public bool isTransitioning { get; private set; }	
	public MenuManager menuManager { get; private set; }
	public bool isVisible        { get { return gameObject.activeInHierarchy; } }
	
	/// <summary>
	/// Falls back to 0 without a manager. Index 0 is also the only player that gets keyboard input.
	/// </summary>
	public int playerIndex 		 {
		get 
		{
			if (menuManager != null)
			{
				return menuManager.playerIndex;
			}
			else
			{
				return 0;
			}
		}
	}

	
	[SerializeField] private SelectorPlacement _selectorPlacement;
	[SerializeField] private SpriteRoot.ANCHOR_METHOD _selectorAnchor = SpriteRoot.ANCHOR_METHOD.TEXTURE_OFFSET;
	// TEXTURE_OFFSET needs to be the default otherwise all the default menus
	// will now be anchored to the bottom left and look funny.

	[SerializeField] private float _selectorOffset;	
	
	public override Menu menu { get { return this; } }

	/// <summary>
	/// Assigning null first runs UpdateSelectorPosition with no selection, which hides the selector
	/// before the default element is chosen.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		selectedItem = null;
		isTransitioning = false;
		selectedItem = GetDefaultSelectedElement();
		
	}
	
	/// <summary>
	/// Menus start dismissed and inactive until they are brought in.
	/// </summary>
	void Start()
	{
		DismissImmediate();
	}


	/// <summary>
	/// DismissImmediate deactivates this object, which can re-enter OnDisable. The guard stops that
	/// second call.
	/// </summary>
	void OnDisable()
	{
		if (_recursiveDisableGuard)
		{
			//recursion failure
			return;
		}

		_recursiveDisableGuard = true;
		if (EZAnimator.Exists())
		{
			DismissImmediate();
		}
		_recursiveDisableGuard = false;
	}

	public void Init(MenuManager owner) 
	{
		menuManager = owner;
	}
	
	/// <summary>
	/// Reads linkedFromMenu before clearing the links. Needs menuManager to be set.
	/// </summary>
	public void PerformBackAction()
	{
		Menu linkedFrom = linkedFromMenu;
		SetLinkedFromElement(null);
		menuManager.Show(linkedFrom, MenuManager.MenuChangeOption.DoNotRecordHistory);
	}
	
	/// <summary>
	/// A null element link gives an empty name. Localized text supplies its tag rather than the
	/// displayed text.
	/// </summary>
	private void SetMenuNameFromLink()
	{
		if (useLinkedElementNameForMenuName)
		{
			if (linkedFromMenuElement == null)
			{
				menuName = string.Empty;
				return;
			}

			if (linkedFromMenuElement.text.localized)
			{
				menuName = linkedFromMenuElement.text.LocalizedTag;
			}
			else
			{
				menuName = linkedFromMenuElement.text.Text;
			}
		}
	}

	/// <summary>
	/// The selector stays hidden during the transition. When it finishes, the default element is
	/// selected again, and the caller's onFinish runs before isTransitioning is cleared, so Update
	/// accepts no input until then.
	/// </summary>
	public override void BringIn(Action onFinish = null)
	{
		if (MenuManager.logMenuTransitionsForDebug)
		{
			DebugUtils.Log("Menu::BringIn ", this.name);
		}

		isTransitioning = true;

		base.gameObject.SetActive(true);
		if(selector != null) 
			selector.gameObject.SetActive(false);
		BroadcastMessage("OnMenuShown", SendMessageOptions.DontRequireReceiver);
		base.BringIn(
			delegate
			{
				if(MenuManager.logMenuTransitionsForDebug)
				{
					DebugUtils.Log("Menu::BringIn onFinish ", this.name);
				}

				if (selector != null)
					selector.gameObject.SetActive(true);
				
				selectedItem = GetDefaultSelectedElement();
				
				if (onFinish != null)
				{
					onFinish();
				}

				isTransitioning = false;
			}
		);
	}

	/// <summary>
	/// The caller's onFinish runs before OnMenuHidden is broadcast and before the object is
	/// deactivated.
	/// </summary>
	public override void Dismiss(Action onFinish = null)
	{
		if (MenuManager.logMenuTransitionsForDebug)
		{
			DebugUtils.Log("Menu::Dismiss ", this.name);
		}

		isTransitioning = true;

		if(selector != null) 
			selector.gameObject.SetActive(false);
		base.Dismiss(
			delegate 
			{
				if(onFinish != null) 
					onFinish();
				
				BroadcastMessage("OnMenuHidden", SendMessageOptions.DontRequireReceiver);

				isTransitioning = false;
				this.gameObject.SetActive(false);
			}
		);
	}
	
	/// <summary>
	/// Broadcasts only in play mode. Shows the selector without choosing a new selection.
	/// </summary>
	public override void BringInImmediate()
	{
		this.gameObject.SetActive(true);
		
		if(Application.isPlaying)
		{
			BroadcastMessage("OnMenuShown", SendMessageOptions.DontRequireReceiver);
		}
		
		base.BringInImmediate();

		if(selector != null)
			selector.SetActive(true);
	}

	public override void DismissImmediate()
	{
		base.DismissImmediate();
		
		if(selector != null) 
			selector.SetActive(false);

		if(Application.isPlaying)
		{
			BroadcastMessage( "OnMenuHidden", SendMessageOptions.DontRequireReceiver );
		}
		
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns true on a D-pad press, or on a held button when includeHeldDown is set. It also
	/// returns true when the left stick is near direction: a squared distance under 0.1, for
	/// example stick (0.1, -0.95) against (0, -1) gives 0.0125. Gamepad hits set _debounce, which
	/// blocks later fresh-press checks until Update clears it. Keyboard keys never set it. On
	/// Android, an available gamepad disables the keyboard check.
	/// </summary>
	private bool DirectionPressed(Gamepad.Button button, KeyCode key, Vector2 direction, bool includeHeldDown = false)
	{

		if (_debounce && !includeHeldDown) return false;
		
		if (Gamepad.IsGamepadAvailable(playerIndex))
		{
			
			if (includeHeldDown)
			{
				if (Gamepad.GetButton(button, playerIndex))
				{
					_debounce = true;
					return true;
				}
			}
			else
			{
				if (Gamepad.GetButtonDown(button, playerIndex))
				{
					_debounce = true;
					return true;
				}
			}
			
			if ((Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, playerIndex) - direction).sqrMagnitude < .1f)
			{
				_debounce = true;
				return true;
			}
			
			if (Application.platform == RuntimePlatform.Android)
			{
				return false;
			}
		}
		
		if (playerIndex == 0) 
		{
			if (includeHeldDown)
			{
				return Input.GetKey(key);
			}
			else
			{
				return Input.GetKeyDown(key);
			}
		}
		
		return false;
	}
	
	private bool UpPressed(bool includeHeldDown = false)
	{
		return DirectionPressed(Gamepad.Button.DPadUp, KeyCode.UpArrow, new Vector2(0, -1), includeHeldDown);
	}
	
	private bool DownPressed(bool includeHeldDown = false)
	{
		return DirectionPressed(Gamepad.Button.DPadDown, KeyCode.DownArrow, new Vector2(0, 1), includeHeldDown);
	}
	
	private bool LeftPressed(bool includeHeldDown = false)
	{
		return DirectionPressed(Gamepad.Button.DPadLeft, KeyCode.LeftArrow, new Vector2(-1, 0), includeHeldDown);
	}
	
	private bool RightPressed(bool includeHeldDown = false)
	{
		return DirectionPressed(Gamepad.Button.DPadRight, KeyCode.RightArrow, new Vector2(1, 0), includeHeldDown);
	}
	
	/// <summary>
	/// Keeps the current item when there is no neighbour in that direction. Returns whether the
	/// selection changed.
	/// </summary>
	private bool PerformDirectionPressed(Direction directionPressed)
	{
		if (selectedItem == null) return false;

		MenuElement previousItem = selectedItem;
		
		selectedItem = selectedItem.GetSelectableElementInDirection(directionPressed) ?? selectedItem;
		
		return selectedItem != previousItem;
	}
	
	/// <summary>
	/// Runs the same neighbour query without changing the selection. Update uses it to choose
	/// between moving the selection and cycling the item's value.
	/// </summary>
	private bool IsItemInDirection(Direction directionPressed)
	{
		if (selectedItem == null) return false;

		MenuElement newSelected = selectedItem.GetSelectableElementInDirection(directionPressed);
		
		return newSelected != null && newSelected != selectedItem;
	}

	/// <summary>
	/// Checks gamepad index 0 rather than playerIndex. With no gamepad, no selection or no
	/// selector, the selector is hidden and placement is skipped.
	/// </summary>
	private void UpdateSelectorPosition()
	{
		bool isUsingKeyboard = true;
		if (Gamepad.IsGamepadAvailable(0))
		{
			isUsingKeyboard = false;
		}
		if (selectedItem == null || selector == null || isUsingKeyboard)
		{
			if (selector != null)
			{
				selector.gameObject.SetActive(false);
			}
			return;
		}
		
		selector.gameObject.SetActive(true);

		float width = 0;
		float height = 0;
		
		AutoSpriteBase sprite = selector.GetComponent<AutoSpriteBase>();
		if (sprite != null)
		{
			width = sprite.width;
			height = sprite.height;
		}
		
		// When both components exist, the text size replaces the sprite size.
		SpriteText selectorText = selector.GetComponent<SpriteText>();
		if (selectorText != null)
		{
			width = selectorText.TotalWidth;
			height = selectorText.BaseHeight;
		}

		// The selector keeps its parent; only its coordinate on _orientaiton's axis follows the item.
		if (_selectorPlacement == SelectorPlacement.AlongOrientataionAxis)
		{
			Vector3 selectorPosition = selector.transform.position;

			if (_orientaiton == Orientation.X)
			{
				selectorPosition.x = selectedItem.transform.position.x;
			}

			if (_orientaiton == Orientation.Y)
			{
				selectorPosition.y = selectedItem.transform.position.y;
			}

			if (_orientaiton == Orientation.Z)
			{
				selectorPosition.z = selectedItem.transform.position.z;
			}

			selector.transform.position = selectorPosition;
		} 
		else 
		{
			// Offsets are measured from the item's centre. Example: a 200×50 item with a 20×20
			// selector, OutsideControlAnchor and _selectorOffset 5 gives left -100-10-5 = -115 and
			// top 25+10+5 = 40. InsideControlAnchor gives left -100+10-5 = -95.
			float xCursorOffsetOnCenterLeft  = -selectedItem.spriteRoot.width / 2;
			float xCursorOffsetOnCenterRight =  selectedItem.spriteRoot.width / 2;
			float xCursorOffsetOnCenterCenter = 0;


			float yCursorOffsetOnCenterTop    =  selectedItem.spriteRoot.height / 2;
			float yCursorOffsetOnCenterBottom = -selectedItem.spriteRoot.height / 2;
			float yCursorOffsetOnCenterMiddle = 0;

			if (_selectorPlacement == SelectorPlacement.OutsideControlAnchor)
			{
				//so we do efforts to get outside the sprite
				xCursorOffsetOnCenterLeft += -width / 2;
				xCursorOffsetOnCenterRight += width / 2;

				yCursorOffsetOnCenterTop    += height / 2;
				yCursorOffsetOnCenterBottom += -height / 2;
			}

			if (_selectorPlacement == SelectorPlacement.InsideControlAnchor)
			{

				xCursorOffsetOnCenterLeft -= -width / 2;
				xCursorOffsetOnCenterRight -= width / 2;

				yCursorOffsetOnCenterTop    -= height / 2;
				yCursorOffsetOnCenterBottom -= -height / 2;

			}

			xCursorOffsetOnCenterLeft -= _selectorOffset;
			xCursorOffsetOnCenterRight += _selectorOffset;

			yCursorOffsetOnCenterTop += _selectorOffset;
			yCursorOffsetOnCenterBottom -= _selectorOffset;



			Vector3 offset = Vector3.zero;
			// TEXTURE_OFFSET, and any anchor not listed, leaves the offset at zero, which puts the
			// selector at the item's origin.
			switch (_selectorAnchor)
			{
				case SpriteRoot.ANCHOR_METHOD.TEXTURE_OFFSET:
					break;

				case SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER:
					offset.x = xCursorOffsetOnCenterCenter;
					offset.y = yCursorOffsetOnCenterBottom;
					break;

				case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
					offset.x = xCursorOffsetOnCenterLeft;
					offset.y = yCursorOffsetOnCenterBottom;
					break;

				case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
					offset.x = xCursorOffsetOnCenterRight;
					offset.y = yCursorOffsetOnCenterBottom;
					break;

				case SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER:
					offset.x = xCursorOffsetOnCenterCenter;
					offset.y = yCursorOffsetOnCenterMiddle;
					break;

				case SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT:
					offset.x = xCursorOffsetOnCenterLeft;
					offset.y = yCursorOffsetOnCenterMiddle;
					break;

				case SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT:
					offset.x = xCursorOffsetOnCenterRight;
					offset.y = yCursorOffsetOnCenterMiddle;
					break;

				case SpriteRoot.ANCHOR_METHOD.UPPER_CENTER:
					offset.x = xCursorOffsetOnCenterCenter;
					offset.y = yCursorOffsetOnCenterTop;
					break;

				case SpriteRoot.ANCHOR_METHOD.UPPER_LEFT:
						offset.x = xCursorOffsetOnCenterLeft;
						offset.y = yCursorOffsetOnCenterTop;
						break;

				case SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT:
						offset.x = xCursorOffsetOnCenterRight;
						offset.y = yCursorOffsetOnCenterTop;
						break;
				
			}
			
			// Parenting makes the selector follow the item. Scale is reset locally and rotation in
			// world space.
			selector.transform.parent = selectedItem.transform;
			selector.transform.localPosition = offset;
			selector.transform.rotation = Quaternion.identity;
			selector.transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// Cleared in Update only once the stick, the D-pad and Cross are all released.
	/// </summary>
	bool _debounce = false;
	bool _recursiveDisableGuard = false;
	
	/// <summary>
	/// Only the first matching input branch runs each frame. Held-direction branches are reached
	/// only when no fresh press was detected, for example while debounced.
	/// </summary>
	void Update()
	{
		if ((menuManager == null || !menuManager.isOpen) || menuManager.currentMenu != this)
		{
			return;
		}

		if (!isTransitioning)
		{
			// Requires the stick to be exactly zero, so any stick drift keeps _debounce set.
			if (Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, playerIndex) == Vector2.zero &&
				Gamepad.GetDPad(playerIndex) == Vector2.zero 
				&& !Gamepad.GetButton(Gamepad.Button.Cross, playerIndex))
			{
				_debounce = false;
			}
			
			if (UpPressed())
			{
				PerformDirectionPressed(Direction.Up);
			}
			else if (DownPressed())
			{
				PerformDirectionPressed(Direction.Down);
			}
			else if (LeftPressed())
			{
				if (IsItemInDirection (Direction.Left))
				{
					PerformDirectionPressed(Direction.Left);
				}
				else
				{
					if (selectedItem != null)
					{
						selectedItem.SendMessage("OnCyclePrevious", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			else if (LeftPressed(true))
			{
				if (!IsItemInDirection(Direction.Left))
				{
					if (selectedItem != null)
					{
						selectedItem.SendMessage("OnCycleContinuous", -1F, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			else if (RightPressed())
			{
				if (IsItemInDirection (Direction.Right))
				{
					PerformDirectionPressed(Direction.Right);
				}
				else
				{
					if (selectedItem != null)
					{
						selectedItem.SendMessage("OnCycleNext", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			else if (RightPressed(true))
			{
				if (!IsItemInDirection (Direction.Right))
				{
					if (selectedItem != null)
					{
						selectedItem.SendMessage("OnCycleContinuous", 1F, SendMessageOptions.DontRequireReceiver);
					}
				}
				else
				{
					_debounce = true;
				}				
			}
			else if ((playerIndex == 0 && Input.GetKeyDown(KeyCode.Return)) || Gamepad.GetButtonDown(Gamepad.Button.Cross, playerIndex))
			{
				if (selectedItem != null)
				{
					selectedItem.SendMessage("OnPressedIndirectly", SendMessageOptions.DontRequireReceiver);
				}
				_debounce = true;
				
			}

		}
	}

	/// <summary>
	/// Receives the OnMenuShown broadcast that this component sends to its own object; it has no
	/// effect here.
	/// </summary>
	private void OnMenuShown()
	{
	}

	private void OnMenuHidden()
	{
	}
}
