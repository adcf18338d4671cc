// Stand-in for the Unity engine: Physics, the world's queries (rays, sphere casts, overlaps) over the
// live colliders, with layer masks; and each fixed step the rigidbodies and the trigger messages.
// As in Unity 4, queries also find trigger colliders, and a cast ignores what it starts inside.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		static Vector3 gravityValue = new Vector3(0f, -9.81f, 0f);
		// trigger pairs overlapping after the last step, keyed by their instance ids
		static Dictionary<(int, int), (Collider, Collider)> pairs = new Dictionary<(int, int), (Collider, Collider)>();

		public static Vector3 gravity { get { return gravityValue; } set { gravityValue = value; } }

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Cast(origin, 0f, direction, out hit, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, 0f, direction, out hitInfo, distance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, 0f, ray.direction, out hitInfo, distance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, radius, direction, out hitInfo, distance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Live(layerMask))
			{
				Vector3 n;
				if (c.Overlap(position, radius, out n) >= 0f)
					found.Add(c);
			}
			return found.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider c in Live(layerMask))
			{
				Vector3 n;
				if (c.Overlap(position, radius, out n) >= 0f)
					return true;
			}
			return false;
		}

		// The nearest collider that a sphere (a ray when radius is 0) meets within distance.
		static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			if (d == Vector3.zero)
				return false;
			bool found = false;
			foreach (Collider c in Live(layerMask))
			{
				float t;
				Vector3 n;
				if (c.Overlap(origin, radius, out n) > 0f || !c.Cast(origin, d, radius, out t, out n) || t > distance || (found && t >= hitInfo.distance))
					continue;
				found = true;
				hitInfo = new RaycastHit(origin + d * t - n * radius, n, t, c);
			}
			return found;
		}

		static List<Collider> Live(int layerMask)
		{
			List<Collider> live = new List<Collider>();
			foreach (GameObject go in Engine.SceneObjects())
				if ((layerMask & (1 << go.layer)) != 0 && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is Collider collider && collider.IsLive())
							live.Add(collider);
			return live;
		}

		// The solid colliders near reach that a body or controller on mover runs into: not triggers,
		// not the mover's own object and children.
		// The project's layer collision matrix: pairs of layers whose colliders pass through each other.
		static readonly int[] ignoredLayers = new int[32];

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			ignoredLayers[layer1] = ignore ? ignoredLayers[layer1] | 1 << layer2 : ignoredLayers[layer1] & ~(1 << layer2);
			ignoredLayers[layer2] = ignore ? ignoredLayers[layer2] | 1 << layer1 : ignoredLayers[layer2] & ~(1 << layer1);
		}

		internal static List<Collider> Solids(GameObject mover, Bounds reach)
		{
			List<Collider> solids = new List<Collider>();
			foreach (Collider c in Live(~ignoredLayers[mover.layer]))
				if (!c.isTrigger && !c.transform.IsChildOf(mover.transform) && c.bounds.Intersects(reach))
					solids.Add(c);
			return solids;
		}

		// The engine's fixed step: bodies move, then triggers tell who entered, stays and left.
		internal static void Step()
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
				if (body)
					body.Step(Time.fixedDeltaTime);
			List<Collider> live = Live(AllLayers);
			var now = new Dictionary<(int, int), (Collider, Collider)>();
			foreach (Collider trigger in live)
			{
				if (!trigger.isTrigger)
					continue;
				Bounds zone = trigger.bounds;
				foreach (Collider other in live)
				{
					Rigidbody body = other.attachedRigidbody, own = trigger.attachedRigidbody;
					if (other == trigger || other.gameObject == trigger.gameObject || (other.isTrigger && other.GetInstanceID() < trigger.GetInstanceID())
						|| (body == null && own == null && !(other is CharacterController)) || (body != null && body == own) || !zone.Intersects(other.bounds))
						continue;
					foreach (var sphere in other.Spheres())
					{
						Vector3 n;
						if (trigger.Overlap(sphere.Key, sphere.Value, out n) > 0f)
						{
							now[(trigger.GetInstanceID(), other.GetInstanceID())] = (trigger, other);
							break;
						}
					}
				}
			}
			var last = pairs;
			pairs = now;
			// a pair that ended because one side was disabled or destroyed gets no exit, as in Unity 4
			foreach (var pair in last)
				if (!now.ContainsKey(pair.Key) && pair.Value.Item1.IsLive() && pair.Value.Item2.IsLive())
					Notify(pair.Value.Item1, pair.Value.Item2, "OnTriggerExit", true);
			foreach (var pair in now)
				Notify(pair.Value.Item1, pair.Value.Item2, last.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter", true);
		}

		// Tells each side's scripts (and its body's, if that is on another object) about the other;
		// disabled scripts hear it too, as in Unity.
		internal static void Notify(Collider a, Collider b, string message, bool trigger)
		{
			Send(a, message, trigger ? (object)b : new Collision(b));
			Send(b, message, trigger ? (object)a : new Collision(a));
		}

		static void Send(Collider to, string message, object other)
		{
			if (!to)
				return;
			Messages.Send(to.gameObject, message, other, SendMessageOptions.DontRequireReceiver, Messages.Direction.Self);
			Rigidbody body = to.attachedRigidbody;
			if (body != null && body.gameObject != to.gameObject)
				Messages.Send(body.gameObject, message, other, SendMessageOptions.DontRequireReceiver, Messages.Direction.Self);
		}

		internal static void Reset()
		{
			gravityValue = new Vector3(0f, -9.81f, 0f);
			pairs.Clear();
			System.Array.Clear(ignoredLayers, 0, 32);
		}
	}

	public struct RaycastHit
	{
		Vector3 m_Point;
		Vector3 m_Normal;
		float m_Distance;
		Collider m_Collider;

		internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
		{
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
			m_Collider = collider;
		}

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
	}

	// What OnCollisionEnter is told: the other side of the contact.
	public class Collision
	{
		Collider m_Collider;

		internal Collision(Collider collider) { m_Collider = collider; }

		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
	}
}
