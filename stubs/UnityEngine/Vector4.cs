// Stand-in for the Unity engine: Vector4, the 4D vector value type.

namespace UnityEngine
{
	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2}, {3})", Mathf.Format(x, "F1"), Mathf.Format(y, "F1"), Mathf.Format(z, "F1"), Mathf.Format(w, "F1"));
		}
	}
}
