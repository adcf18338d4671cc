/*
 * The kinds of node an animation tree holds.
 */
public enum AT_NodeType
{
	kState,
	kAnimation,
	kAdditiveBlend,
	kTransition,
}
