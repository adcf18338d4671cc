// Stand-in for the Unity engine: NetworkView, an object's link to the network.
namespace UnityEngine
{
	public class NetworkView : Behaviour
	{
	}
}
