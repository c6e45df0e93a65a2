// Stand-in for UnityEngine.Camera and GeometryUtility (the engine is not rebuilt): a camera renders
// nothing, but its view and projection maths are real: points go between world and screen through
// its transform and its perspective or orthographic settings, on the device's screen size.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> s_cameras = new List<Camera>();

		Matrix4x4 _projection;
		bool _customProjection;

		Camera()
		{
			s_cameras.Add(this);
		}

		// The first enabled camera in the scene (objects have no tags here to pick "MainCamera" by).
		public static Camera main
		{
			get
			{
				s_cameras.RemoveAll(c => c._destroyed);
				return s_cameras.Find(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderTexture targetTexture { get; set; }

		public int pixelWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		public int pixelHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public float aspect
		{
			get { return pixelWidth / (float)pixelHeight; }
		}

		public void Render()
		{
		}

		// ------------------------------------------------------
		// A set matrix stays until ResetProjectionMatrix; otherwise it follows the settings.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_customProjection)
				{
					return _projection;
				}
				if (orthographic)
				{
					float h = orthographicSize, w = h * aspect;
					return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
				}
				float f = 1f / (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), n = nearClipPlane, fa = farClipPlane;
				var m = new Matrix4x4();
				m.m00 = f / aspect;
				m.m11 = f;
				m.m22 = (fa + n) / (n - fa);
				m.m23 = 2f * fa * n / (n - fa);
				m.m32 = -1f;
				return m;
			}
			set
			{
				_projection = value;
				_customProjection = true;
			}
		}

		// World to camera space, which looks down -z.
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		// ------------------------------------------------------
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var view = worldToCameraMatrix.MultiplyPoint3x4(position);
			var clip = Multiply(projectionMatrix, view, 1f);
			float w = clip.w != 0f ? clip.w : 1f;
			return new Vector3((clip.x / w + 1f) * 0.5f * pixelWidth, (clip.y / w + 1f) * 0.5f * pixelHeight, -view.z);
		}

		// z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 near, far;
			ViewLine(position, out near, out far);
			float t = (-position.z - near.z) / (far.z - near.z);
			return worldToCameraMatrix.inverse.MultiplyPoint3x4(near + (far - near) * t);
		}

		// A ray from the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near, far;
			ViewLine(position, out near, out far);
			var toWorld = worldToCameraMatrix.inverse;
			var origin = toWorld.MultiplyPoint3x4(near);
			return new Ray(origin, toWorld.MultiplyPoint3x4(far) - origin);
		}

		// The points in camera space on the near and far planes under a screen point.
		void ViewLine(Vector3 screen, out Vector3 near, out Vector3 far)
		{
			float x = 2f * screen.x / pixelWidth - 1f, y = 2f * screen.y / pixelHeight - 1f;
			var inverse = projectionMatrix.inverse;
			var n = Multiply(inverse, new Vector3(x, y, -1f), 1f);
			var f = Multiply(inverse, new Vector3(x, y, 1f), 1f);
			near = new Vector3(n.x, n.y, n.z) / n.w;
			far = new Vector3(f.x, f.y, f.z) / f.w;
		}

		internal static Vector4 Multiply(Matrix4x4 m, Vector3 v, float w)
		{
			return new Vector4(
				m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * w,
				m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * w,
				m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * w);
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	// ------------------------------------------------------
	public static class GeometryUtility
	{
		// The six planes of the camera's view volume, facing inwards: left, right, bottom, top, near, far.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			var m = camera.projectionMatrix * camera.worldToCameraMatrix;
			var planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float sign = i % 2 == 0 ? 1f : -1f;
				var n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
				float d = m[3, 3] + sign * m[row, 3];
				float length = n.magnitude;
				planes[i] = new Plane(n / length, d / length);
			}
			return planes;
		}

		// False only when the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 min = bounds.min, max = bounds.max;
			foreach (var p in planes)
			{
				var n = p.normal;
				var farthest = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
				if (p.GetDistanceToPoint(farthest) < 0f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
