// Stand-in for the Unity engine: Renderer, what draws an object (nothing is drawn here).
namespace UnityEngine
{
	public class Renderer : Component
	{
	}
}
