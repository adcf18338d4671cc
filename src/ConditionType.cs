/*
 * The kinds of condition that gate an animation-tree transition.
 */
public enum ConditionType
{
	kTimed,
	kRequest,
	kProbability,
	kAnimationLoop,
}
