// Stand-in for the Unity engine: Rigidbody, a body moved by physics.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
	}
}
