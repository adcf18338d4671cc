// Stand-in for the Unity engine: BoxCollider, a box of the given size around its centre, turned
// with the object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		/// <summary>
		/// The box is always centred on the transform's position; Unity's BoxCollider also has a
		/// center property that offsets the box in local space, and this stub has no such offset.
		/// </summary>
		void GetBox(out Vector3 center, out Quaternion rotation, out Vector3 extents)
		{
			Vector3 scale = transform.lossyScale;
			center = transform.position;
			rotation = transform.rotation;
			extents = new Vector3(Math.Abs(m_Size.x * scale.x), Math.Abs(m_Size.y * scale.y), Math.Abs(m_Size.z * scale.z)) * 0.5f;
		}

		/// <summary>
		/// These bounds are computed even when the collider is disabled or its object is inactive;
		/// Unity returns an empty bounding box in those cases.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 center, e;
				Quaternion rotation;
				GetBox(out center, out rotation, out e);
				Vector3 x = rotation * Vector3.right, y = rotation * Vector3.up, z = rotation * Vector3.forward;
				Vector3 extents = new Vector3(
					Math.Abs(x.x) * e.x + Math.Abs(y.x) * e.y + Math.Abs(z.x) * e.z,
					Math.Abs(x.y) * e.x + Math.Abs(y.y) * e.y + Math.Abs(z.y) * e.z,
					Math.Abs(x.z) * e.x + Math.Abs(y.z) * e.y + Math.Abs(z.z) * e.z);
				return new Bounds(center, extents * 2f);
			}
		}

		internal override float Overlap(Vector3 center, float radius, out Vector3 normal)
		{
			Vector3 c, e;
			Quaternion rotation;
			GetBox(out c, out rotation, out e);
			Vector3 p = Quaternion.Inverse(rotation) * (center - c);
			Vector3 q = new Vector3(Math.Clamp(p.x, -e.x, e.x), Math.Clamp(p.y, -e.y, e.y), Math.Clamp(p.z, -e.z, e.z));
			Vector3 away = p - q;
			float distance = away.magnitude;
			if (distance > 1e-6f)
			{
				normal = rotation * (away / distance);
				return radius - distance;
			}
			// inside: out through the nearest face
			int axis = 0;
			for (int i = 1; i < 3; i++)
				if (Axis(e, i) - Math.Abs(Axis(p, i)) < Axis(e, axis) - Math.Abs(Axis(p, axis)))
					axis = i;
			normal = rotation * (Unit(axis) * Mathf.Sign(Axis(p, axis)));
			return radius + Axis(e, axis) - Math.Abs(Axis(p, axis));
		}

		// The box grown by the sphere's radius: three boxes each grown along one axis, and a
		// capsule on each of the twelve edges.
		internal override bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
		{
			Vector3 c, e;
			Quaternion rotation;
			GetBox(out c, out rotation, out e);
			Quaternion inverse = Quaternion.Inverse(rotation);
			Vector3 o = inverse * (origin - c), d = inverse * direction;
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				CastBox(o, d, e + Unit(i) * radius, ref distance, ref normal);
				if (radius <= 0f)
					break;
				for (int corner = 0; corner < 4; corner++)
				{
					Vector3 side = Vector3.Scale(e, Unit((i + 1) % 3) * (corner % 2 == 0 ? 1f : -1f) + Unit((i + 2) % 3) * (corner < 2 ? 1f : -1f));
					CastRound(o, d, side - Vector3.Scale(e, Unit(i)), side + Vector3.Scale(e, Unit(i)), radius, ref distance, ref normal);
				}
			}
			normal = rotation * normal;
			return distance < float.PositiveInfinity;
		}

		static void CastBox(Vector3 o, Vector3 d, Vector3 e, ref float distance, ref Vector3 normal)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 face = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float oi = Axis(o, i), di = Axis(d, i), ei = Axis(e, i);
				if (Math.Abs(di) < 1e-12f)
				{
					if (oi < -ei || oi > ei)
						return;
					continue;
				}
				float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
				if (Math.Min(t1, t2) > near)
				{
					near = Math.Min(t1, t2);
					face = Unit(i) * (di > 0f ? -1f : 1f);
				}
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near >= 0f && near <= far && near < distance)
			{
				distance = near;
				normal = face;
			}
		}

		// Rows of balls as thick as the thinnest side.
		internal override List<KeyValuePair<Vector3, float>> Spheres()
		{
			Vector3 c, e;
			Quaternion rotation;
			GetBox(out c, out rotation, out e);
			float r = Math.Min(e.x, Math.Min(e.y, e.z));
			int[] n = new int[3];
			for (int i = 0; i < 3; i++)
				n[i] = r > 0f ? Math.Min(5, 1 + (int)Math.Ceiling((Axis(e, i) - r) / r)) : 1;
			var spheres = new List<KeyValuePair<Vector3, float>>();
			for (int x = 0; x < n[0]; x++)
				for (int y = 0; y < n[1]; y++)
					for (int z = 0; z < n[2]; z++)
					{
						Vector3 local = new Vector3(Spread(x, n[0], e.x - r), Spread(y, n[1], e.y - r), Spread(z, n[2], e.z - r));
						spheres.Add(new KeyValuePair<Vector3, float>(c + rotation * local, r));
					}
			return spheres;
		}

		static float Spread(int i, int count, float half) { return count == 1 ? 0f : -half + 2f * half * i / (count - 1); }
	}
}
