// Stand-in for the Unity engine: Animation, plays animation clips on an object.
namespace UnityEngine
{
	public class Animation : Behaviour
	{
	}
}
