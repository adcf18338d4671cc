// Stand-in for the Unity engine: Camera, a camera that views the scene. Nothing is drawn here, but
// the projection math is real (viewport and world points, rays through the screen, in the
// part of the screen that rect gives), and each frame every enabled camera, by depth, "renders":
// the renderers in its view become visible and their scripts get OnWillRenderObject, then the
// camera's own scripts get OnPostRender.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		public RenderTexture targetTexture;
		[SerializeField] Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] float m_Aspect;
		[SerializeField] bool m_CustomProjection;
		[SerializeField] Matrix4x4 m_Projection;

		internal static int renderPass;
		static Camera currentCamera;

		public static Camera current { get { return currentCamera; } }

		public static Camera main
		{
			get
			{
				foreach (Camera cam in allCameras)
					if (cam.CompareTag("MainCamera"))
						return cam;
				return null;
			}
		}

		// The enabled cameras on active objects, by depth.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cams = new List<Camera>(FindObjectsOfType<Camera>()).FindAll(c => c.enabled);
				cams.Sort((a, b) => a.depth.CompareTo(b.depth));
				return cams.ToArray();
			}
		}

		public Rect rect
		{
			get { return m_NormalizedViewPortRect; }
			set { m_NormalizedViewPortRect = value; }
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }

		// The pixel rect's aspect until set; ResetAspect goes back to that.
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
			set { m_Aspect = value; }
		}

		public void ResetAspect() { m_Aspect = 0f; }

		public Matrix4x4 projectionMatrix
		{
			get { return m_CustomProjection ? m_Projection : Projection(); }
			set { m_Projection = value; m_CustomProjection = true; }
		}

		public void ResetProjectionMatrix() { m_CustomProjection = false; }

		Matrix4x4 Projection()
		{
			Matrix4x4 m = new Matrix4x4();
			float n = nearClipPlane, f = farClipPlane;
			if (orthographic)
			{
				m.m00 = 1f / (orthographicSize * aspect);
				m.m11 = 1f / orthographicSize;
				m.m22 = -2f / (f - n);
				m.m23 = -(f + n) / (f - n);
				m.m33 = 1f;
			}
			else
			{
				float cot = 1f / (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				m.m00 = cot / aspect;
				m.m11 = cot;
				m.m22 = -(f + n) / (f - n);
				m.m23 = -2f * f * n / (f - n);
				m.m32 = -1f;
			}
			return m;
		}

		// Camera space looks down its -z, as in Unity.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.identity;
				flip.m22 = -1f;
				return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		// x and y from 0 to 1 across the camera's rect, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(position);
			Matrix4x4 p = projectionMatrix;
			float w = p.m30 * c.x + p.m31 * c.y + p.m32 * c.z + p.m33;
			float x = (p.m00 * c.x + p.m01 * c.y + p.m02 * c.z + p.m03) / w;
			float y = (p.m10 * c.x + p.m11 * c.y + p.m12 * c.z + p.m13) / w;
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, -c.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 p = projectionMatrix;
			float z = -position.z;
			float w = p.m32 * z + p.m33;
			float x = ((position.x * 2f - 1f) * w - p.m02 * z - p.m03) / p.m00;
			float y = ((position.y * 2f - 1f) * w - p.m12 * z - p.m13) / p.m11;
			return cameraToWorldMatrix.MultiplyPoint3x4(new Vector3(x, y, z));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		// From the near plane, through the point.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		public void Render()
		{
			Camera outer = currentCamera;
			currentCamera = this;
			Matrix4x4 m = projectionMatrix * worldToCameraMatrix;
			foreach (Renderer r in FindObjectsOfType<Renderer>())
				if (r.enabled && (cullingMask & (1 << r.gameObject.layer)) != 0 && InView(m, r.worldBounds))
				{
					r.visiblePass = renderPass;
					foreach (MonoBehaviour mb in r.GetComponents<MonoBehaviour>())
						if (mb.started && mb.isActiveAndEnabled)
							Messages.Call(mb, "OnWillRenderObject", null, false);
				}
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
				if (mb.started && mb.isActiveAndEnabled)
					Messages.Call(mb, "OnPostRender", null, false);
			currentCamera = outer;
		}

		// The box is out when it lies wholly behind one of the six planes of the view.
		static bool InView(Matrix4x4 m, Bounds b)
		{
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float s = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + s * m[row, 0], m[3, 1] + s * m[row, 1], m[3, 2] + s * m[row, 2]);
				float d = m[3, 3] + s * m[row, 3];
				Vector3 e = b.extents;
				if (Vector3.Dot(n, b.center) + Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z + d < 0f)
					return false;
			}
			return true;
		}

		internal static void RenderAll()
		{
			renderPass++;
			foreach (Camera cam in allCameras)
				cam.Render();
		}

		internal static void Reset()
		{
			renderPass = 0;
			currentCamera = null;
		}
	}
}
