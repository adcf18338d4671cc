// Stand-in for the Unity engine: lights and baked lighting. Nothing is lit here: a Light is only a
// component, the scene's lightmaps, light probes and ambient light are what the host sets, and a
// light probe sample gives the coefficients of the nearest probe.
namespace UnityEngine
{
	public class Light : Behaviour { }

	public class LightmapData { }

	public sealed class LightmapSettings : Object
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
		public static LightProbes lightProbes;

		internal static void Reset()
		{
			lightmaps = new LightmapData[0];
			lightProbes = null;
		}
	}

	// Baked probes: 27 spherical-harmonics coefficients (9 for each of r, g, b) per position.
	public sealed class LightProbes : Object
	{
		public Vector3[] positions = new Vector3[0];
		public float[] coefficients = new float[0];

		public void GetInterpolatedLightProbe(Vector3 position, Renderer renderer, float[] coefficients)
		{
			int nearest = -1;
			for (int i = 0; i < positions.Length; i++)
				if (nearest < 0 || (positions[i] - position).sqrMagnitude < (positions[nearest] - position).sqrMagnitude)
					nearest = i;
			for (int i = 0; i < 27 && i < coefficients.Length; i++)
				coefficients[i] = nearest >= 0 ? this.coefficients[nearest * 27 + i] : 0f;
		}
	}

	public class LightProbeGroup : Component
	{
		public Vector3[] probePositions = new Vector3[0];
	}

	public sealed class RenderSettings : Object
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);

		internal static void Reset() { ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); }
	}
}
