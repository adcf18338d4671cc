// Stand-in for the Unity engine: Random, the engine's seeded random number source.
namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed;
		/// <summary>
		/// Starts from seed 0 on every run, unlike Unity, which seeds its generator with a varying
		/// value at startup.
		/// </summary>
		static System.Random s_Generator = new System.Random(0);

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Generator = new System.Random(value);
			}
		}

		public static float value { get { return (float)s_Generator.NextDouble(); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return s_Generator.Next(min, max);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = insideUnitSphere;
					float m = v.magnitude;
					if (m > 1e-3f) return v / m;
				}
			}
		}
	}
}
