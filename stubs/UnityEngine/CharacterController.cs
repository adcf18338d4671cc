// Stand-in for the Unity engine: CharacterController, an upright capsule that Move pushes through
// the world, stopping and sliding on the colliders it meets, and CollisionFlags, where it met them.
namespace UnityEngine
{
	public class CharacterController : Collider
	{
		[SerializeField] Vector3 m_Center = Vector3.zero;
		[SerializeField] float m_Radius = 0.5f;
		[SerializeField] float m_Height = 2f;
		[SerializeField] float m_SlopeLimit = 45f;
		[SerializeField] float m_StepOffset = 0.3f;
		[System.NonSerialized] CollisionFlags flags;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public float slopeLimit { get { return m_SlopeLimit; } set { m_SlopeLimit = value; } }
		public float stepOffset { get { return m_StepOffset; } set { m_StepOffset = value; } }
		public bool isGrounded { get { return (flags & CollisionFlags.Below) != 0; } }

		internal override void GetSegment(out Vector3 a, out Vector3 b, out float radius)
		{
			CapsuleCollider.Capsule(transform, m_Center, m_Radius, m_Height, 1, out a, out b, out radius);
		}

		// Moves in steps of at most half the radius; after each the capsule is pushed out of what it
		// overlaps: up off a walkable slope, so it does not slide down; sideways only off a surface
		// steeper than slopeLimit, so it cannot be climbed, unless it is a ledge whose top lies within
		// stepOffset of the feet.
		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 a, b;
			float r;
			GetSegment(out a, out b, out r);
			int steps = Mathf.Clamp((int)System.Math.Ceiling(motion.magnitude / Mathf.Max(r * 0.5f, 0.01f)), 1, 100);
			Bounds reach = bounds;
			reach.Encapsulate(new Bounds(reach.center + motion, reach.size));
			reach.extents += Vector3.one * 0.1f;
			var solids = Physics.Solids(gameObject, reach);
			flags = CollisionFlags.None;
			for (int step = 0; step < steps; step++)
			{
				transform.position += motion / steps;
				for (int pass = 0; pass < 3; pass++)
					foreach (Collider other in solids)
						for (int k = 0; k < 3; k++)
						{
							GetSegment(out a, out b, out r);
							Vector3 c = k == 0 ? a : k == 1 ? b : (a + b) * 0.5f, n;
							float depth = other.Overlap(c, r, out n);
							if (depth < -0.001f)
								continue;
							Vector3 contact = c - n * r, side = new Vector3(n.x, 0f, n.z);
							flags |= contact.y < a.y - 0.01f * r ? CollisionFlags.Below : contact.y > b.y + 0.01f * r ? CollisionFlags.Above : CollisionFlags.Sides;
							if (depth <= 0f)
								continue;
							Vector3 ledge = new Vector3(contact.x, a.y - r + m_StepOffset, contact.z) - side.normalized * r, ignored;
							float angle = Vector3.Angle(n, Vector3.up);
							if (angle <= m_SlopeLimit && n.y > 0.1f)
								transform.position += Vector3.up * (depth / n.y);
							else if (angle > m_SlopeLimit && side.magnitude > 0.01f && other.Overlap(ledge, 0f, out ignored) > 0f)
								transform.position += side.normalized * (depth / side.magnitude);
							else
								transform.position += n * depth;
						}
			}
			return flags;
		}
	}

	[System.Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4,
		CollidedBelow = 4
	}
}
