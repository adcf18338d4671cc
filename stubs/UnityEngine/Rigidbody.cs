// Stand-in for the Unity engine: Rigidbody, a body moved by physics. Each fixed step a body that is
// not kinematic and not asleep takes its forces and gravity into its velocity, moves by it, is
// pushed out of the solid colliders it then overlaps (losing the velocity into them) and tells
// both sides OnCollisionEnter when a contact begins.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		[SerializeField] bool m_UseGravity = true;
		[SerializeField] bool m_IsKinematic;
		[NonSerialized] Vector3 linear, angular, force;
		[NonSerialized] bool sleeping;
		[NonSerialized] HashSet<Collider> touching = new HashSet<Collider>();

		public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

		public Vector3 velocity
		{
			get { return linear; }
			set { linear = value; if (value != Vector3.zero) sleeping = false; }
		}

		public Vector3 angularVelocity
		{
			get { return angular; }
			set { angular = value; if (value != Vector3.zero) sleeping = false; }
		}

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// The move happens at once here, where Unity applies MovePosition during the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		public void Sleep() { sleeping = true; }
		public void WakeUp() { sleeping = false; }
		public bool IsSleeping() { return sleeping; }

		// Forces act over the next fixed step.
		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			// The position argument is ignored, so no torque results, unlike Unity, where a force
			// off the centre of mass also turns the body.
			this.force += force;
			sleeping = false;
		}

		// Away from the explosion, weaker linearly out to its radius and none beyond.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 away = transform.position - explosionPosition;
			float distance = away.magnitude;
			if (explosionRadius > 0f && distance > explosionRadius)
				return;
			float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			AddForceAtPosition((distance > 1e-5f ? away / distance : Vector3.up) * explosionForce * falloff, explosionPosition);
		}

		internal void Step(float dt)
		{
			if (m_IsKinematic || sleeping)
				return;
			// Force goes into velocity with no division by mass, as for a body of mass 1, where
			// Unity divides by the body's mass.
			linear += (force + (m_UseGravity ? Physics.gravity : Vector3.zero)) * dt;
			force = Vector3.zero;
			if (angular.sqrMagnitude > 1e-12f)
				transform.rotation = Quaternion.AngleAxis(angular.magnitude * dt * Mathf.Rad2Deg, angular) * transform.rotation;
			var own = new List<Collider>();
			foreach (Collider c in GetComponentsInChildren<Collider>())
				if (c.IsLive() && !c.isTrigger && c.attachedRigidbody == this)
					own.Add(c);
			if (own.Count == 0)
			{
				transform.position += linear * dt;
				return;
			}
			Bounds reach = own[0].bounds;
			foreach (Collider c in own)
				reach.Encapsulate(c.bounds);
			float thin = Math.Max(Math.Min(reach.extents.x, Math.Min(reach.extents.y, reach.extents.z)), 0.01f);
			reach.Encapsulate(new Bounds(reach.center + linear * dt, reach.size));
			reach.extents += Vector3.one * 0.1f;
			var solids = Physics.Solids(gameObject, reach);
			var contacts = new HashSet<Collider>();
			int steps = Mathf.Clamp((int)Math.Ceiling(linear.magnitude * dt / thin), 1, 100);
			for (int step = 0; step < steps; step++)
			{
				transform.position += linear * dt / steps;
				foreach (Collider other in solids)
					foreach (Collider mine in own)
					{
						float deepest = float.NegativeInfinity;
						Vector3 push = Vector3.zero, n;
						foreach (var sphere in mine.Spheres())
						{
							float depth = other.Overlap(sphere.Key, sphere.Value, out n);
							if (depth > deepest)
							{
								deepest = depth;
								push = n;
							}
						}
						if (deepest < -0.001f)
							continue;
						contacts.Add(other);
						if (deepest <= 0f)
							continue;
						transform.position += push * deepest;
						float into = Vector3.Dot(linear, push);
						if (into < 0f)
							linear -= push * into;
					}
			}
			foreach (Collider other in contacts)
				if (!touching.Contains(other) && !(other.attachedRigidbody != null && other.attachedRigidbody.touching.Contains(own[0])))
					Physics.Notify(own[0], other, "OnCollisionEnter", false);
			touching = contacts;
		}
	}
}
