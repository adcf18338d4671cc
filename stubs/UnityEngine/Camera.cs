// Stand-in for the Unity engine: Camera, a camera that views the scene (nothing is drawn here).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
	}
}
