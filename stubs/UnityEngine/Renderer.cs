// Stand-in for the Unity engine: Renderer and its kinds, the meshes they draw and occlusion portals.
// Nothing is drawn here: they hold their state. A renderer is visible when a camera's view took it
// in the last frame (Camera.cs); `material` gives the renderer its own copy, as in Unity.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] bool m_UseLightProbes;
		[NonSerialized] internal int visiblePass = -1;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool useLightProbes { get { return m_UseLightProbes; } set { m_UseLightProbes = value; } }
		public bool isVisible { get { return visiblePass == Camera.renderPass; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = (Material[])value.Clone(); }
		}

		// The first material, copied for this renderer the first time it is asked for.
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared != null && shared.instanceOwner != this)
				{
					Material copy = new Material(shared) { name = shared.name + " (Instance)", instanceOwner = this };
					m_Materials[0] = copy;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		// Mesh bounds in the world, else a point at the object.
		internal Bounds worldBounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds local = filter.sharedMesh.bounds;
				Vector3 scale = transform.lossyScale;
				float radius = local.extents.magnitude * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
				return new Bounds(transform.TransformPoint(local.center), Vector3.one * radius * 2f);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[2];
		public bool useWorldSpace = true;
		public Color startColor = Color.white, endColor = Color.white;

		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, count); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[NonSerialized] bool ownsMesh;

		// The shared mesh, copied for this filter the first time it is asked for.
		public Mesh mesh
		{
			get
			{
				if (!ownsMesh)
					sharedMesh = sharedMesh != null ? new Mesh { name = sharedMesh.name + " Instance", bounds = sharedMesh.bounds } : new Mesh();
				ownsMesh = true;
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				ownsMesh = true;
			}
		}
	}

	public class OcclusionPortal : Component
	{
		public bool open = true;
	}
}
