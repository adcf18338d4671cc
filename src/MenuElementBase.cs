/*
 * Base class for items in a navigable menu tree. Each element finds a MenuListLayout among its
 * parents in Awake or RefindMenuContainer and registers with it. Directional navigation asks that
 * container for the next or previous sibling and falls back to the container's own neighbour when
 * there is none. Showing and hiding go through an optional UIPanelBase, taken from the same object
 * or instantiated from a template and inserted as the element's new parent. BringIn and Dismiss
 * run the panel's transition and hand it the optional callback; without a panel, the callback runs
 * at once. elementEnabled switches the active state and the container registration together.
 */
using UnityEngine;

public delegate void OnIterateMenu( MenuElement element, int x, int y );

public abstract class MenuElementBase : MonoBehaviour
{
	/// <summary>
	/// When the object has no panel of its own, Awake clones this template and inserts the clone as
	/// the element's parent.
	/// </summary>
	[SerializeField]
	private UIPanelBase transitionTemplatePrefab;

	private MenuListLayout _menuContainer;

	public MenuListLayout menuContainer
	{
		get
		{
			return _menuContainer;
		}
		private set
		{
			_menuContainer = value;
		}
	}

	public virtual Menu menu
	{
		get
		{
			if (menuContainer != null)
			{
				return menuContainer.menu;
			}

			return null;
		}
	}

	public bool BroughtIn
	{
		get; private set;
	}

	/// <summary>
	/// In a Y-oriented container, Up moves to the next sibling and Down to the previous one. In an
	/// X-oriented container, Left moves to the next sibling and Right to the previous one. Movement
	/// across the axis, or off the end of the list, is passed to the container, which is itself an
	/// element, so the search climbs through nested layouts until one of them has a neighbour.
	/// </summary>
	public MenuElementBase GetElementBaseInDirection( Menu.Direction direction )
	{
		if (menuContainer == null)
			return null;

		if ( menuContainer._orientaiton == MenuListLayout.Orientation.Y )
		{
			switch( direction )
			{
				case Menu.Direction.Up:
					return NextElementBase ?? menuContainer.GetElementBaseInDirection( direction );
				
				case Menu.Direction.Down:
					return PreviousElementBase ?? menuContainer.GetElementBaseInDirection( direction );
					
				case Menu.Direction.Right:
				case Menu.Direction.Left:
					return menuContainer.GetElementBaseInDirection( direction );
			}
		}
		else if ( menuContainer._orientaiton == MenuListLayout.Orientation.X )
		{
			switch( direction )
			{
				case Menu.Direction.Up:
				case Menu.Direction.Down:
					return menuContainer.GetElementBaseInDirection( direction );
				
				case Menu.Direction.Left:
					return NextElementBase ?? menuContainer.GetElementBaseInDirection( direction );
					
				case Menu.Direction.Right:
					return PreviousElementBase ?? menuContainer.GetElementBaseInDirection( direction );
			}
		}
		// Also reached when the container's orientation is neither X nor Y.
		return null;
	}

	public MenuElementBase NextElementBase
	{
		get
		{
			if (menuContainer == null)
			{
				return null;
			}

			return menuContainer.GetNextElementBase( this );
		}
	}

	public MenuElementBase PreviousElementBase
	{
		get
		{
			if (menuContainer == null)
			{
				return null;
			}

			return menuContainer.GetPreviousElementBase( this );
		}
	}

	/// <summary>
	/// Picks the element to land on when navigation enters this item. An element returns itself. A
	/// Y layout entered going Up and an X layout entered going Right yield their last element;
	/// every other direction yields the first. Any other subclass returns null.
	/// </summary>
	public MenuElement GetPrimaryMenuElementWithDirection( Menu.Direction flowDirection )
	{
		if ( this is MenuElement )
			return this as MenuElement;

		if ( this is MenuListLayout )
		{
			MenuListLayout layout = this as MenuListLayout;

			if ( layout._orientaiton == MenuListLayout.Orientation.Y )
			{
				switch( flowDirection )
				{
					case Menu.Direction.Up:
						return layout.GetLastMenuElement();

					case Menu.Direction.Down:
					case Menu.Direction.Left:
					case Menu.Direction.Right:
						return layout.GetFirstMenuElement( false );
				}
			}
			else if ( layout._orientaiton == MenuListLayout.Orientation.X )
			{
				switch( flowDirection )
				{
					case Menu.Direction.Up:
					case Menu.Direction.Down:
					case Menu.Direction.Left:
						return layout.GetFirstMenuElement( false );

					case Menu.Direction.Right:
						return layout.GetLastMenuElement();
				}
			}
		}

		return null;
	}

	public MenuElement GetPrimaryMenuElement()
	{
		if ( this is MenuElement )
			return this as MenuElement;

		if ( this is MenuListLayout )
		{
			MenuListLayout layout = this as MenuListLayout;

			return layout.GetFirstMenuElement( false );
		}

		return null;
	}

	[SerializeField] private bool _elementEnabled = true;

	public bool elementEnabled
	{
		get
		{
			return _elementEnabled;
		}
		set
		{
			// The flag is stored before the object is toggled. On a disabled element, OnEnable
			// then re-applies the stored value instead of the old one.
			_elementEnabled = value;
			EnableElementGameObject( _elementEnabled );

			if (menuContainer != null)
			{
				if (_elementEnabled)
				{
					menuContainer.RegisterChild( this );
				}
				else
				{
					menuContainer.UnregisterChild( this );
				}
			}
		}
	}

	public void EnableElementGameObject( bool enabled )
	{
		// When a panel exists, the panel object is switched instead. With a template panel, that
		// object is this element's parent, so this element goes with it.
		if (_panelBase != null)
		{
			_panelBase.gameObject.SetActive( enabled );
		}
		else
		{
			gameObject.SetActive( enabled );
		}
	}

	protected virtual void OnEnable()
	{
		// Re-applies the flag whenever Unity enables the object, so an element marked disabled
		// switches itself (or its panel) back off.
		EnableElementGameObject( elementEnabled );
	}

	protected void OnDestroy()
	{
	    if ( _menuContainer != null )
	    {
		    _menuContainer.UnregisterChild( this );
	    }		
	}

	public virtual void RegisterWithContainer( MenuListLayout menuContainer )
	{
		menuContainer.RegisterChild( this );
	}

	public virtual void UnregisterWithContainer( MenuListLayout menuContainer )
	{
		menuContainer.UnregisterChild( this );
	}

	private UIPanelBase _panelBase; // please don't change these to public fields unless you really have to
	public UIPanelBase panelBase
	{
		get
		{
			return _panelBase;
		}
	}

	[SerializeField] private bool doDeepSearchForParentContainer;
	public void RefindMenuContainer() // purpose: fix bug where menus are not registered with  Menus, perhaps because the menu fetched by the parent is destroyed?
	{
		// Unregisters from the old container first, so refinding does not leave the element
		// registered twice.
		if (menuContainer != null)
		{
			UnregisterWithContainer( menuContainer );
		}

		if (doDeepSearchForParentContainer)
		{
			// Walks up through the ancestors. menuContainer ends as the first layout found, or
			// null if there is none.
			for (Transform parent = transform.parent; parent != null; parent = parent.parent)
			{
				menuContainer = parent.gameObject.GetComponent<MenuListLayout>();

				if (menuContainer != null)
				{
					break;
				}
			}
		}
		else
		{
			// Only the direct parent is checked, so the object must have a parent here.
			menuContainer = transform.parent.gameObject.GetComponent<MenuListLayout>();
		}

		if (menuContainer != null)
		{
			RegisterWithContainer( menuContainer );
		}
	}

	/// <summary>
	/// When set, originalPosition follows the live position instead of the one recorded in Awake.
	/// </summary>
	[SerializeField] private bool dynamicPosition;

	private Vector3 _originalPosition;

	public Vector3 originalPosition
	{
		get
		{
			if (dynamicPosition)
			{
				return transform.position;
			}
			else
			{
				return _originalPosition;
			}
		}
	}

	[SerializeField]
	private AudioSource _soundOnTransition;

	/// <summary>
	/// The position is recorded and the container found before any panel is inserted, so both refer
	/// to the original parent. Setting transform.parent keeps the element's world position, and the
	/// new panel sits at the original parent's origin.
	/// </summary>
	protected virtual void Awake()
	{
		BroughtIn = true;

		_originalPosition = transform.position;

		RefindMenuContainer();

		_panelBase = gameObject.GetComponent<UIPanelBase>();

		if (_panelBase == null && transitionTemplatePrefab != null)
		{
			GameObject panelObject = Instantiate( transitionTemplatePrefab.gameObject ) as GameObject;
			panelObject.name = name + " (panel)";
			_panelBase = panelObject.GetComponent<UIPanelBase>();
			_panelBase.transform.parent = transform.parent;
			_panelBase.transform.localPosition = Vector3.zero;
			_panelBase.transform.localRotation = Quaternion.identity;
			_panelBase.transform.localScale = Vector3.one;
			transform.parent = _panelBase.transform; // add the panel base in between so it doesn't break how the layouts attach
		}
	}

	// delegate version
	public virtual void BringIn( System.Action onFinish = null )
	{
		if (MenuManager.logMenuTransitionsForDebug)
		{
			DebugUtils.LogWarning( "MenuElementBase::BringIn ", name, " (panel? ", _panelBase, ")", " (action? ", onFinish != null, ")" );
		}

		BroughtIn = true;

		if (_soundOnTransition != null && _soundOnTransition.clip != null)
		{
			_soundOnTransition.PlayOneShot( _soundOnTransition.clip );
		}

		if (_panelBase != null)
		{
			if (onFinish != null)
			{
				// The callback is attached to the panel's transition delegate, so it runs from
				// there rather than during this call.
				_panelBase.AddTempTransitionDelegate(
					( panel, transition ) => // transition part is for debug
					{
						onFinish();
					}
				);
			}

			_panelBase.BringIn();
		}
		else
		{
			// Without a panel, there is no transition, so the callback runs right away.
			if (onFinish != null)
			{
				onFinish();
			}
		}
	}

	// delegate version  
	public virtual void Dismiss( System.Action onFinish = null )
	{
		BaseDismiss( onFinish );
	}

	/// <summary>
	/// Kept apart from the virtual Dismiss so that overrides can still reach the base behaviour.
	/// Unlike BringIn, it plays no sound.
	/// </summary>
	protected void BaseDismiss( System.Action onFinish = null )
	{
		BroughtIn = false;

		if (MenuManager.logMenuTransitionsForDebug)
		{
			DebugUtils.LogWarning( "MenuElementBase::Dismiss ", name, "(", _panelBase, "), ", onFinish );
		}

		if (_panelBase != null)
		{
			if (onFinish != null)
			{
				_panelBase.AddTempTransitionDelegate(
					( panel, transition ) => // transition part is for debug
					{
						onFinish();
					}
				);
			}

			_panelBase.Dismiss();
		}
		else
		{
			if (onFinish != null)
			{
				onFinish();
			}
		}
	}

	public virtual void BringInImmediate()
	{
		BroughtIn = true;

		if (_panelBase != null)
		{
			_panelBase.BringIn();
			// Starts the transition and then ends it at once, so the panel reaches its shown state
			// in the same call.
			_panelBase.GetTransition( UIPanelManager.SHOW_MODE.BringInForward ).End();
		}
	}

	public virtual void DismissImmediate()
	{
		BroughtIn = false;

		if (_panelBase != null)
		{
			_panelBase.Dismiss();
			// Ends the dismiss transition at once, so the panel is hidden in the same call.
			_panelBase.GetTransition( UIPanelManager.SHOW_MODE.DismissForward ).End();
		}
	}
}
