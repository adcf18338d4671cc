// Stand-in for the Unity engine: AudioSource, plays a sound clip.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
	}
}
