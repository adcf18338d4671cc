/*
 * Base for components that refresh their display when a menu element's value changes.
 */
using UnityEngine;

public abstract class MenuElementValueDisplay : MonoBehaviour
{
	public abstract void OnDisplayValueChanged(MenuElement menuElement);
}
