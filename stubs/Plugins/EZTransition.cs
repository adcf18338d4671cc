// Stands in for the GUI kit (EZ GUI): a panel's transition (bring-in or dismissal). It runs as long
// as its longest animation, in real time, driven by the EZAnimator; when it ends (or End jumps to
// its end) the panel is told and its end delegates are called.
using UnityEngine;

[System.Serializable]
public class EZTransition
{
	public delegate void OnTransitionEndDelegate(EZTransition transition);

	public AnimParams[] animParams = new AnimParams[0];
	[System.NonSerialized]
	internal UIPanelBase owner;
	[System.NonSerialized]
	internal float startTime;
	[System.NonSerialized]
	OnTransitionEndDelegate endDelegates;

	internal float duration
	{
		get
		{
			float longest = 0f;
			foreach (AnimParams anim in animParams)
				longest = Mathf.Max(longest, anim.duration);
			return longest;
		}
	}

	public void AddTransitionEndDelegate(OnTransitionEndDelegate del)
	{
		endDelegates += del;
	}

	internal void Start(UIPanelBase panel)
	{
		owner = panel;
		startTime = Time.realtimeSinceStartup;
		EZAnimator.Add(this);
	}

	// Stops without ending, as when another transition of the panel takes over.
	internal void Stop()
	{
		EZAnimator.Remove(this);
	}

	public void End()
	{
		if (!EZAnimator.Remove(this))
			return;
		owner.OnTransitionEnded(this);
		if (endDelegates != null)
			endDelegates(this);
	}
}
