/*
 * One item of a menu: a button that opens its linked menu and/or calls the method wired on its
 * UIButton, or a value (on/off, a choice, a level) that left and right change. Value changes reach
 * the element's MenuElementValueDisplay components and, when the user made them, onValueChanged.
 */
using System;
using UnityEngine;

public class MenuElement : MenuElementBase
{
	[SerializeField]
	private SpriteText _text;

	[SerializeField]
	private bool _selectable = true;

	// The menu this element opens when pressed, linked back to this element's menu.
	[SerializeField]
	private Menu _linkedMenu;

	[SerializeField]
	private bool _hasValue;

	[SerializeField]
	private MenuValueHolder _valueHolder = new MenuValueHolder();

	// How many steps a second holding left or right moves the value; 0: one step a press only.
	[SerializeField]
	private float _continuousStepsPerSecond;

	private float _continuousSteps;

	public event Action<MenuElement> onValueChanged;

	public SpriteText text
	{
		get
		{
			if (_text == null)
			{
				_text = FirstInChildren<SpriteText>();
			}
			return _text;
		}
	}

	public SpriteRoot spriteRoot { get { return FirstInChildren<SpriteRoot>(); } }

	// Also while the element is hidden.
	private T FirstInChildren<T>() where T : Component
	{
		T[] found = GetComponentsInChildren<T>(true);
		return found.Length > 0 ? found[0] : null;
	}

	public bool IsSelectable { get { return _selectable && elementEnabled; } }

	public MenuValueHolder ValueHolder { get { return _valueHolder; } }

	public int intValue
	{
		get { return _valueHolder.intValue; }
		set { SetValue(value, false); }
	}

	public bool booleanValue
	{
		get { return intValue != 0; }
		set { intValue = value ? 1 : 0; }
	}

	public float percentageValue
	{
		get
		{
			int range = _valueHolder.maxValue - _valueHolder.minValue;
			return range == 0 ? 0f : (float)(intValue - _valueHolder.minValue) / range;
		}
	}

	public void SetIntValueFromPrecentage(float percentage)
	{
		intValue = _valueHolder.minValue + Mathf.RoundToInt(percentage * (_valueHolder.maxValue - _valueHolder.minValue));
	}

	// Keeps the value in range, shows it, and tells the listeners when the user changed it.
	private void SetValue(int value, bool byUser)
	{
		if (_valueHolder.wrap && value > _valueHolder.maxValue)
		{
			value = _valueHolder.minValue;
		}
		else if (_valueHolder.wrap && value < _valueHolder.minValue)
		{
			value = _valueHolder.maxValue;
		}
		value = Mathf.Clamp(value, _valueHolder.minValue, _valueHolder.maxValue);
		bool changed = value != _valueHolder.intValue;
		_valueHolder.intValue = value;
		foreach (MenuElementValueDisplay display in GetComponentsInChildren<MenuElementValueDisplay>(true))
		{
			display.OnDisplayValueChanged(this);
		}
		if (byUser && changed && onValueChanged != null)
		{
			onValueChanged(this);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		UIButton button = GetComponent<UIButton>();
		if (button != null)
		{
			button.AddInputDelegate(OnButtonInput);
		}
	}

	void Start()
	{
		if (_hasValue)
		{
			SetValue(_valueHolder.intValue, false);
		}
	}

	// A direct press on the button: it calls its own method; the linked menu opens from here.
	private void OnButtonInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == GetComponent<UIButton>().whenToInvoke)
		{
			OpenLinkedMenu();
		}
	}

	private void OpenLinkedMenu()
	{
		if (_linkedMenu != null && menu != null && menu.menuManager != null)
		{
			_linkedMenu.SetLinkedFromElement(this);
			menu.menuManager.Show(_linkedMenu);
		}
	}

	// Return or Cross on the selected element: as if its button were pressed.
	void OnPressedIndirectly()
	{
		UIButton button = GetComponent<UIButton>();
		if (button != null && button.scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(button.methodToInvoke))
		{
			button.scriptWithMethodToInvoke.Invoke(button.methodToInvoke, button.delay);
		}
		else if (_hasValue && _valueHolder.wrap)
		{
			SetValue(intValue + 1, true);
		}
		OpenLinkedMenu();
	}

	void OnCycleNext()
	{
		if (_hasValue)
		{
			SetValue(intValue + 1, true);
		}
	}

	void OnCyclePrevious()
	{
		if (_hasValue)
		{
			SetValue(intValue - 1, true);
		}
	}

	// Left or right held after the first step: whole steps at the element's rate.
	void OnCycleContinuous(float direction)
	{
		if (!_hasValue || _continuousStepsPerSecond <= 0f)
		{
			return;
		}
		_continuousSteps += direction * _continuousStepsPerSecond * Time.deltaTime;
		int steps = (int)_continuousSteps;
		_continuousSteps -= steps;
		if (steps != 0)
		{
			SetValue(intValue + steps, true);
		}
	}

	public MenuElement GetSelectableElementInDirection(Menu.Direction direction)
	{
		for (MenuElementBase step = GetElementBaseInDirection(direction); step != null; step = step.GetElementBaseInDirection(direction))
		{
			MenuElement element = step.GetPrimaryMenuElementWithDirection(direction);
			if (element != null && element.IsSelectable)
			{
				return element;
			}
		}
		return null;
	}

	public void RenderButtonDown()
	{
		SendMessage("RenderButtonPressed", SendMessageOptions.DontRequireReceiver);
	}

	public void RenderButtonUp()
	{
		SendMessage("RenderButtonReleased", SendMessageOptions.DontRequireReceiver);
	}
}
