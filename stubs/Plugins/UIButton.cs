// Stands in for the GUI kit (EZ GUI): a button. Pressed it is ACTIVE until released; on the event
// whenToInvoke it calls methodToInvoke on scriptWithMethodToInvoke after delay, as Invoke does.
// Disabled, hidden or deleted buttons ignore input.
public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE
	{
		NORMAL,
		ACTIVE
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled || IsHidden())
			return;
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
			m_ctrlState = CONTROL_STATE.ACTIVE;
		else if (ptr.evt != POINTER_INFO.INPUT_EVENT.MOVE)
			m_ctrlState = CONTROL_STATE.NORMAL;
		base.OnInput(ref ptr);
		if (ptr.evt == whenToInvoke && scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
			scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
	}
}
