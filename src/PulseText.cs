/*
 * Shows a short text popup on a main panel and a shadow panel together. Pulse sets the same text
 * on both, scales their bring-in transition by the given amount and brings both in. Awake makes
 * each panel dismiss itself as soon as its bring-in ends, so one call grows the text and then
 * fades it out.
 */
using UnityEngine;

public class PulseText : MonoBehaviour 
{
	private SpriteText _text = null;
	[SerializeField]
	private UIPanel _panel = null;
	
	private SpriteText _shadowText = null;
	[SerializeField]
	private UIPanel _shadowPanel = null;
	
	void Awake()
	{
		_text = _panel.GetComponentInChildren<SpriteText>();
		_shadowText = _shadowPanel.GetComponentInChildren<SpriteText>();
		_text.Text = string.Empty;
		_shadowText.Text = string.Empty;
		_panel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate( ( EZTransition transition)=> {
				_panel.Dismiss();
			});
		_shadowPanel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate( ( EZTransition transition)=> {
				_shadowPanel.Dismiss();
			});
	}
	
	public void Pulse( string text, float amount, float fadeTime)
	{
		// Ending any running transitions first lets a new pulse restart from the beginning.
		_panel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward).End();
		_panel.GetTransition( UIPanelManager.SHOW_MODE.DismissForward).End();

		_shadowPanel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward).End();
		_shadowPanel.GetTransition( UIPanelManager.SHOW_MODE.DismissForward).End();
		
		// An amount of 0.5 sets the bring-in target to one on every axis.
		_panel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward).animParams[0].vec2 = Vector3.one * 2.0f * amount;
		_shadowPanel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward).animParams[0].vec2 = Vector3.one * 2.0f * amount;
		
		// Only the main panel's dismiss duration follows fadeTime.
		_panel.GetTransition( UIPanelManager.SHOW_MODE.DismissForward).animParams[1].duration = fadeTime;
		if (_text.localized)
		{
			_text.LocalizedTag = text;
			_shadowText.LocalizedTag = text;
		}
		else
		{
			_text.Text = text;
			_shadowText.Text = text;
		}
		
		_panel.BringIn();
		_shadowPanel.BringIn();
	}
}
