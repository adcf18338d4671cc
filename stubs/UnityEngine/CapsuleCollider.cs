// Stand-in for the Unity engine: CapsuleCollider, a capsule along the local X, Y or Z axis
// (direction 0, 1, 2).
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		[SerializeField] Vector3 m_Center = Vector3.zero;
		[SerializeField] float m_Radius = 0.5f;
		[SerializeField] float m_Height = 2f;
		[SerializeField] int m_Direction = 1;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }

		internal override void GetSegment(out Vector3 a, out Vector3 b, out float radius)
		{
			Capsule(transform, m_Center, m_Radius, m_Height, m_Direction, out a, out b, out radius);
		}

		// The world segment and radius of a capsule in the transform's space.
		internal static void Capsule(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float worldRadius)
		{
			Vector3 scale = t.lossyScale;
			float along = Mathf.Abs(Axis(scale, direction));
			worldRadius = radius * MaxAbs(Axis(scale, (direction + 1) % 3), Axis(scale, (direction + 2) % 3));
			float half = Mathf.Max(height * along * 0.5f - worldRadius, 0f);
			Vector3 mid = t.TransformPoint(center), axis = t.rotation * Unit(direction);
			a = mid - axis * half;
			b = mid + axis * half;
		}
	}
}
