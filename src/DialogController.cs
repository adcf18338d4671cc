/*
 * Fills a dialog menu's body text and button labels, enables the ok and back buttons for the
 * requested layout, and asks the menu's manager to show it linked to the menu that was current.
 * ShowDialog stores the callbacks, and OkPressed or BackPressed runs each one once. With no
 * callback, or after it has run, a press falls back to the back action of the menu holding the
 * back button, which HideDialog also uses. If the dialog is already visible, each button whose
 * enabled state changes is animated in or out.
 */
using UnityEngine;
using System;

/// <summary>
/// Shows a dialog menu with optional ok and back buttons
/// </summary>
public class DialogController : MonoBehaviour
{
	public enum DialogType
	{
		OkBack,
		Ok,
		Back,
		None
	}

	[SerializeField]
	Menu _dialogMenu = null;
	[SerializeField]
	MenuElement _okButton = null;
	[SerializeField]
	MenuElement _backButton = null;
	
	[SerializeField]
	SpriteText _okText = null;
	[SerializeField]
	SpriteText _backText = null;
	[SerializeField]
	SpriteText _dialogText = null;
	
	Action _onOkAction = null;
	Action _onBackAction = null;
	
	public bool Shown { get { return _dialogMenu.gameObject.activeInHierarchy; } }
	
	public void ShowDialog(string text, DialogType dialogType = DialogType.OkBack, Action onOk = null, Action onBack = null,
		string customOkText = "UI_DIALOG_OK", string customBackText = "UI_DIALOG_BACK", SpriteText.Alignment_Type alignment = SpriteText.Alignment_Type.Center,
		MenuManager.MenuChangeOption menuChangeOptions = MenuManager.MenuChangeOption.None)
	{
		_onOkAction = onOk;
		_onBackAction = onBack;
		
		// Each label treats the string as a localization tag or shows it as written, depending on
		// its own localized flag; the back label and the body text follow the same rule.
		if (_okText.localized)
		{
			_okText.LocalizedTag = customOkText;
		}
		else
		{
			_okText.Text = customOkText;
		}
		
		if (_backText.localized)
		{
			_backText.LocalizedTag = customBackText;
		}
		else
		{
			_backText.Text = customBackText;
		}
		
		_dialogText.SetAlignment(alignment);
		
		if (_dialogText.localized)
		{
			_dialogText.LocalizedTag = text;
		}
		else
		{
			_dialogText.Text = text;
		}
		
		// The states before the change are kept so that, on an open dialog, only buttons that
		// actually flip are brought in or dismissed.
		bool wasOkEnabled = _okButton.elementEnabled;
		bool wasBackEnabled = _backButton.elementEnabled;

		if (dialogType == DialogType.OkBack)
		{
			_okButton.elementEnabled = true;
			_backButton.elementEnabled = true;
		}
		
		if (dialogType == DialogType.Ok)
		{
			_okButton.elementEnabled = true;
			_backButton.elementEnabled = false;
		}
		
		if (dialogType == DialogType.Back)
		{
			_okButton.elementEnabled = false;
			_backButton.elementEnabled = true;
		}
		
		if (dialogType == DialogType.None)
		{
			_okButton.elementEnabled = false;
			_backButton.elementEnabled = false;
		}
		
		if (Shown)
		{
			if (!wasOkEnabled && _okButton.elementEnabled)
			{
				_okButton.BringIn();
			}

			if (!wasBackEnabled && _backButton.elementEnabled)
			{
				_backButton.BringIn();
			}
			
			if (wasOkEnabled && !_okButton.elementEnabled)
			{
				_okButton.Dismiss();
			}

			if (wasBackEnabled && !_backButton.elementEnabled)
			{
				_backButton.Dismiss();
			}
		}
		
		_dialogMenu.SetLinkedFromMenu(_dialogMenu.menuManager.currentMenu);
		_dialogMenu.menuManager.Show(_dialogMenu, menuChangeOptions, MenuManager.MenuChangeOption.DoNotRecordHistory);
	}
	
	public void OkPressed()
	{
		if (_onOkAction != null)
		{
			// The callback is cleared before it runs, so a repeated press falls through to the
			// back action, and a ShowDialog call made inside the callback keeps the callback it
			// sets.
			Action onOkAction = _onOkAction;
			_onOkAction = null;
			
			onOkAction();
		}
		else
		{
			// Ok also uses the back button's menu, so an ok press without a callback closes the
			// dialog like back.
			_backButton.menu.PerformBackAction();
		}
	}
	
	public void BackPressed()
	{
		if (_onBackAction != null)
		{
			Action onBackAction = _onBackAction;
			_onBackAction = null;
			
			onBackAction();
		}
		else
		{
			_backButton.menu.PerformBackAction();
		}
	}
	
	public void HideDialog()
	{
		_backButton.menu.PerformBackAction();
	}
}
