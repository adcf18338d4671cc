// Stand-in for the Unity engine: Light, a light in the scene (nothing is drawn here).
namespace UnityEngine
{
	public class Light : Behaviour
	{
	}
}
