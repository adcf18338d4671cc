/*
 * A list of menu elements laid out along one axis (Menu derives from it; layouts nest). Its children
 * register themselves and are kept in screen order: top to bottom along Y, left to right along X,
 * near to far along Z. The "next" neighbour of an element is the one before it in that order (up,
 * or left), the "previous" one the one after it, as MenuElementBase maps directions.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuListLayout : MenuElementBase
{
	public enum Orientation
	{
		X,
		Y,
		Z
	}

	public Orientation _orientaiton = Orientation.Y;

	[SerializeField]
	private MenuElement _defaultSelectedElement;

	private List<MenuElementBase> _children = new List<MenuElementBase>();

	public void RegisterChild(MenuElementBase element)
	{
		if (element != this && !_children.Contains(element))
		{
			_children.Add(element);
		}
	}

	public void UnregisterChild(MenuElementBase element)
	{
		_children.Remove(element);
	}

	// The children in screen order, by where each was laid out.
	private List<MenuElementBase> OrderedChildren()
	{
		_children.RemoveAll(child => child == null);
		List<MenuElementBase> ordered = new List<MenuElementBase>(_children);
		ordered.Sort((a, b) => ScreenOrder(a).CompareTo(ScreenOrder(b)));
		return ordered;
	}

	private float ScreenOrder(MenuElementBase element)
	{
		Vector3 position = element.originalPosition;
		switch (_orientaiton)
		{
			case Orientation.X: return position.x;
			case Orientation.Y: return -position.y;
			default: return position.z;
		}
	}

	public MenuElementBase GetNextElementBase(MenuElementBase element)
	{
		List<MenuElementBase> ordered = OrderedChildren();
		int index = ordered.IndexOf(element);
		return index > 0 ? ordered[index - 1] : null;
	}

	public MenuElementBase GetPreviousElementBase(MenuElementBase element)
	{
		List<MenuElementBase> ordered = OrderedChildren();
		int index = ordered.IndexOf(element);
		return index >= 0 && index < ordered.Count - 1 ? ordered[index + 1] : null;
	}

	public MenuElement GetFirstMenuElement(bool selectableOnly)
	{
		foreach (MenuElementBase child in OrderedChildren())
		{
			MenuElement element = child.GetPrimaryMenuElement();
			if (element != null && (!selectableOnly || element.IsSelectable))
			{
				return element;
			}
		}
		return null;
	}

	public MenuElement GetLastMenuElement()
	{
		List<MenuElementBase> ordered = OrderedChildren();
		for (int i = ordered.Count - 1; i >= 0; i--)
		{
			MenuListLayout layout = ordered[i] as MenuListLayout;
			MenuElement element = layout != null ? layout.GetLastMenuElement() : ordered[i] as MenuElement;
			if (element != null)
			{
				return element;
			}
		}
		return null;
	}

	// The element chosen when the layout is brought in: the one set in the scene if it can be
	// selected, else the first that can.
	public MenuElement GetDefaultSelectedElement()
	{
		if (_defaultSelectedElement != null && _defaultSelectedElement.IsSelectable)
		{
			return _defaultSelectedElement;
		}
		return GetFirstMenuElement(true);
	}
}
