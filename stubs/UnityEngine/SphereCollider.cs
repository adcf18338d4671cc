// Stand-in for the Unity engine: SphereCollider, a ball around its centre, scaled by the largest
// axis of the object's scale.
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		[SerializeField] float m_Radius = 0.5f;

		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		internal override void GetSegment(out Vector3 a, out Vector3 b, out float radius)
		{
			Vector3 scale = transform.lossyScale;
			a = b = transform.position;
			radius = m_Radius * MaxAbs(MaxAbs(scale.x, scale.y), scale.z);
		}
	}
}
