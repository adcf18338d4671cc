// Stands in for the GUI kit (EZ GUI): one animation of a transition, how long it runs and its
// target vector (scale, colour or position, depending on the animation; nothing is drawn here).
using UnityEngine;

[System.Serializable]
public class AnimParams
{
	public float duration;
	public Vector3 vec2;
}
