// Stand-in for the Unity engine: ParticleSystem, a particle effect (nothing is drawn here).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
	}
}
