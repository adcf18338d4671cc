// Stands in for the GUI kit (EZ GUI): the base of the controls. It holds what the control calls
// when it gets the input event whenToInvoke, its state and its input listeners.
using UnityEngine;

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIListObject
{
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public bool repeat;
	public bool deleted;
	[SerializeField]
	protected bool m_controlIsEnabled = true;
	protected UIButton.CONTROL_STATE m_ctrlState;
	EZInputDelegate inputDelegate;

	public UIButton.CONTROL_STATE controlState
	{
		get { return m_ctrlState; }
	}

	// The label of the control.
	public SpriteText TextObj
	{
		get { return GetComponentInChildren<SpriteText>(); }
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (inputDelegate != null)
			inputDelegate(ref ptr);
	}

	public virtual void Copy(SpriteRoot s, ControlCopyFlags flags)
	{
		if ((flags & ControlCopyFlags.Appearance) != 0)
			CopySprite(s);
		AutoSpriteControlBase control = s as AutoSpriteControlBase;
		if (control == null || (flags & ControlCopyFlags.Settings) == 0)
			return;
		whenToInvoke = control.whenToInvoke;
		delay = control.delay;
		scriptWithMethodToInvoke = control.scriptWithMethodToInvoke;
		methodToInvoke = control.methodToInvoke;
		repeat = control.repeat;
	}
}
