/*
 * Switches the menu header between a logo and a text heading so that at most one of them is shown.
 * When the panel is brought in, the incoming menu decides the result: no menu, or a menu flagged
 * to hide both, dismisses everything; an empty name shows the logo; any other name becomes heading
 * text. Two flags record which element is in. Every swap dismisses the current element and brings
 * in the other only from the dismissal's callback, so the second animation starts after the first
 * ends.
 */
using System;
using UnityEngine;

public class MenuHeading : Menu
{
	[SerializeField]
	private MenuElementBase _logoElement;

	[SerializeField]
	private MenuElement _headingElement;

	private bool _logoBroughtIn;

	private bool _headingBroughtIn;

	/// <summary>
	/// Stays true until the first SetHeadingText call, which also dismisses the heading.
	/// </summary>
	private bool _atStart = true;

	public bool isLogoOrHeadingTransitioning => _logoElement.panelBase.IsTransitioning || _headingElement.panelBase.IsTransitioning;

	public bool isLogoOrHeadingActive => isLogoActive || isHeadingActive;

	/// <summary>
	/// True only when the element and all of its parents are active.
	/// </summary>
	public bool isLogoActive => _logoElement.gameObject.activeSelf && _logoElement.gameObject.activeInHierarchy;

	public bool isHeadingActive => _headingElement.gameObject.activeSelf && _headingElement.gameObject.activeInHierarchy;

	public void ShowLogo(Action onFinish)
	{
		DebugUtils.Log("ShowLogo (_logoBroughtIn = ", _logoBroughtIn, ")");
		// If the logo is already in, only onFinish runs.
		if (!_logoBroughtIn)
		{
			// The heading must finish leaving before the logo animates in.
			if (_headingBroughtIn)
			{
				DismissHeading(delegate
				{
					BringInLogo(onFinish);
				});
				return;
			}
			_headingBroughtIn = false;
			BringInLogo(onFinish);
		}
		else if (onFinish != null)
		{
			onFinish();
		}
	}

	private void BringInLogo(Action onFinish)
	{
		DebugUtils.Log("BringInLogo");
		// The flags change before the animation starts, so a call made mid-animation already sees
		// the new state.
		_logoBroughtIn = true;
		_headingBroughtIn = false;
		_headingElement.gameObject.SetActive(false);
		_logoElement.gameObject.SetActive(true);
		_logoElement.BringIn(onFinish);
	}

	private void BringInHeading(Action onFinish)
	{
		DebugUtils.Log("BringInHeading");
		_headingBroughtIn = true;
		_logoBroughtIn = false;
		_headingElement.gameObject.SetActive(true);
		_logoElement.gameObject.SetActive(false);
		_headingElement.BringIn(onFinish);
	}

	private void DismissLogo(Action onFinish = null)
	{
		DebugUtils.Log("DismissLogo");
		_logoBroughtIn = false;
		// The object is deactivated only in the dismissal callback, so the exit animation stays
		// visible.
		_logoElement.Dismiss(delegate
		{
			_logoElement.gameObject.SetActive(false);
			if (onFinish != null)
			{
				onFinish();
			}
		});
	}

	private void DismissHeading(Action onFinish)
	{
		DebugUtils.Log("DismissHeading");
		_headingBroughtIn = false;
		_headingElement.Dismiss(delegate
		{
			_headingElement.gameObject.SetActive(false);
			if (onFinish != null)
			{
				onFinish();
			}
		});
	}

	public override void BringIn(Action onFinish)
	{
		gameObject.SetActive(true);
		// The heading content is chosen only after the panel's own entrance finishes.
		base.BringIn(delegate
		{
			SetHeadingTextForMenu(onFinish);
		});
	}

	public void SetHeadingTextForMenu(Action onFinish)
	{
		if (menuManager.beingBroughtInMenu == null)
		{
			DismissAll(onFinish);
		}
		else if (menuManager.beingBroughtInMenu.hideLogoAndHeading)
		{
			DismissAll(onFinish);
		}
		else
		{
			SetHeadingText(menuManager.beingBroughtInMenu.menuName, onFinish);
		}
	}

	public void DismissAll(Action onFinish = null)
	{
		// When both flags are set, the heading leaves first and then the logo, chained so onFinish
		// runs once at the end. When neither is set, only onFinish runs.
		if (_logoBroughtIn && _headingBroughtIn)
		{
			DebugUtils.LogError("Heading AND logo being dismissed, should only be one or the other");
			DismissHeading(delegate
			{
				DismissLogo(onFinish);
			});
		}
		else if (_logoBroughtIn)
		{
			DismissLogo(onFinish);
		}
		else if (_headingBroughtIn)
		{
			DismissHeading(onFinish);
		}
		else if (onFinish != null)
		{
			onFinish();
		}
	}

	public void SetHeadingText(string newHeadingText, Action onFinish)
	{
		if (_atStart)
		{
			_headingElement.DismissImmediate();
		}
		_atStart = false;
		DebugUtils.Log("Setting heading to \"", newHeadingText, "\"");
		// An empty menu name means the screen shows the logo.
		if (newHeadingText == string.Empty)
		{
			ShowLogo(onFinish);
			return;
		}
		// While the logo is showing, the text is set on the hidden heading, then the logo goes out
		// and the heading comes in.
		if (_logoBroughtIn)
		{
			if (_headingElement.text.localized)
			{
				_headingElement.text.LocalizedTag = newHeadingText;
			}
			else
			{
				_headingElement.text.Text = newHeadingText;
			}
			DismissLogo(delegate
			{
				BringInHeading(onFinish);
			});
			return;
		}
		// Compares against the tag when the text is localized, otherwise against the displayed
		// text. For example, a heading showing "Shop" that is asked for "Shop" just calls
		// onFinish; asked for "Options", it is dismissed, given the new text and brought back in.
		bool textChanged = false;
		if (_headingElement.text.localized)
		{
			textChanged = _headingElement.text.LocalizedTag != newHeadingText;
		}
		else
		{
			textChanged = _headingElement.text.Text != newHeadingText;
		}
		if (textChanged)
		{
			Action action = delegate
			{
				if (_headingElement.text.localized)
				{
					_headingElement.text.LocalizedTag = newHeadingText;
				}
				else
				{
					_headingElement.text.Text = newHeadingText;
				}
				BringInHeading(onFinish);
			};
			if (_headingBroughtIn)
			{
				DismissHeading(action);
			}
			else
			{
				action();
			}
		}
		else if (_headingBroughtIn)
		{
			if (onFinish != null)
			{
				onFinish();
			}
		}
		else
		{
			// The text is unchanged but the heading is not in, so it is brought in as it is.
			BringInHeading(onFinish);
		}
	}
}
