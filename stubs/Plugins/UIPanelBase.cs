// Stands in for the GUI kit (EZ GUI): the base of panels, a group of controls brought in and
// dismissed by transitions. BringIn activates the panel; at the end of a dismissal it is
// deactivated. A temporary delegate is called once, when the next transition ends.
using UnityEngine;

public abstract class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	// One for each UIPanelManager.SHOW_MODE, in its order.
	public EZTransition[] transitions = { new EZTransition(), new EZTransition() };
	TransitionCompleteDelegate tempTransitionDelegate;

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
	{
		return transitions[(int)mode];
	}

	public bool IsTransitioning
	{
		get
		{
			foreach (EZTransition transition in transitions)
				if (EZAnimator.IsRunning(transition))
					return true;
			return false;
		}
	}

	public void BringIn()
	{
		gameObject.SetActive(true);
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	public void Dismiss()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		foreach (EZTransition transition in transitions)
			transition.Stop();
		GetTransition(mode).Start(this);
	}

	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		tempTransitionDelegate += del;
	}

	internal void OnTransitionEnded(EZTransition transition)
	{
		TransitionCompleteDelegate temp = tempTransitionDelegate;
		tempTransitionDelegate = null;
		if (transition == GetTransition(UIPanelManager.SHOW_MODE.DismissForward))
			gameObject.SetActive(false);
		if (temp != null)
			temp(this, transition);
	}
}
