// Stand-in for the Unity engine: Collider, a physics shape.
namespace UnityEngine
{
	public class Collider : Component
	{
	}
}
