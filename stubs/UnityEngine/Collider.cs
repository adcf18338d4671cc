// Stand-in for the Unity engine: Collider, a physics shape. Every shape here is a segment swept by a
// radius (a sphere or a capsule) or a box; the queries in Physics, the character controller and the
// rigidbodies work on these shapes in world space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		// The body that moves this collider: on its own object or a parent's.
		public Rigidbody attachedRigidbody { get { return owner.GetComponentInParent<Rigidbody>(); } }

		public virtual Bounds bounds
		{
			get
			{
				Vector3 a, b;
				float radius;
				GetSegment(out a, out b, out radius);
				Bounds box = new Bounds(a, Vector3.zero);
				box.Encapsulate(b);
				box.extents += Vector3.one * radius;
				return box;
			}
		}

		// Counts for physics: enabled, not destroyed, on an active object.
		internal bool IsLive() { return !destroyed && m_Enabled && owner != null && owner.activeInHierarchy; }

		// The world shape of a round collider: the points within radius of the segment a-b.
		internal virtual void GetSegment(out Vector3 a, out Vector3 b, out float radius)
		{
			a = b = transform.position;
			radius = 0f;
		}

		// How deep a sphere reaches into the shape (negative: the gap between them) and the way out.
		internal virtual float Overlap(Vector3 center, float radius, out Vector3 normal)
		{
			Vector3 a, b;
			float round;
			GetSegment(out a, out b, out round);
			return RoundOverlap(center, radius, a, b, round, out normal);
		}

		// Where a sphere moving from origin along the unit direction first touches the shape; the
		// sphere must start outside it.
		internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
		{
			Vector3 a, b;
			float round;
			GetSegment(out a, out b, out round);
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			CastRound(origin, direction, a, b, round + radius, ref distance, ref normal);
			return distance < float.PositiveInfinity;
		}

		// Spheres that fill the shape, for a shape that moves or enters a trigger.
		internal virtual List<KeyValuePair<Vector3, float>> Spheres()
		{
			Vector3 a, b;
			float radius;
			GetSegment(out a, out b, out radius);
			var spheres = new List<KeyValuePair<Vector3, float>>();
			int count = radius > 0f ? Mathf.Min(8, (int)Math.Ceiling((b - a).magnitude / radius)) : 0;
			for (int i = 0; i <= count; i++)
				spheres.Add(new KeyValuePair<Vector3, float>(count == 0 ? a : Vector3.Lerp(a, b, (float)i / count), radius));
			return spheres;
		}

		internal static float RoundOverlap(Vector3 center, float radius, Vector3 a, Vector3 b, float round, out Vector3 normal)
		{
			Vector3 ab = b - a;
			float length = Vector3.Dot(ab, ab);
			float u = length > 1e-10f ? Mathf.Clamp01(Vector3.Dot(center - a, ab) / length) : 0f;
			Vector3 away = center - (a + ab * u);
			float distance = away.magnitude;
			normal = distance > 1e-6f ? away / distance : Vector3.up;
			return radius + round - distance;
		}

		// The first entry of a ray into the capsule a-b of the radius (a sphere when a == b), when
		// it is nearer than distance.
		internal static void CastRound(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float radius, ref float distance, ref Vector3 normal)
		{
			CastSphere(o, d, a, radius, ref distance, ref normal);
			CastSphere(o, d, b, radius, ref distance, ref normal);
			Vector3 ab = b - a, m = o - a;
			float length = Vector3.Dot(ab, ab);
			if (length < 1e-10f)
				return;
			Vector3 dp = d - ab * (Vector3.Dot(d, ab) / length), mp = m - ab * (Vector3.Dot(m, ab) / length);
			float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - radius * radius;
			float disc = qb * qb - qa * qc;
			if (qa < 1e-12f || disc < 0f)
				return;
			float t = (-qb - (float)Math.Sqrt(disc)) / qa;
			float u = Vector3.Dot(m + d * t, ab) / length;
			if (t >= 0f && t < distance && u >= 0f && u <= 1f)
			{
				distance = t;
				normal = (mp + dp * t).normalized;
			}
		}

		static void CastSphere(Vector3 o, Vector3 d, Vector3 c, float radius, ref float distance, ref Vector3 normal)
		{
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - radius * radius);
			if (disc < 0f)
				return;
			float t = -b - (float)Math.Sqrt(disc);
			if (t >= 0f && t < distance)
			{
				distance = t;
				normal = (m + d * t).normalized;
			}
		}

		internal static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		internal static Vector3 Unit(int i) { return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward; }

		internal static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }
	}
}
