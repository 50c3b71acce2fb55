// Stand-in for the Unity engine: a top-down Camera, Ray, Plane, Physics.Raycast against BoxColliders.
using System;

namespace UnityEngine
{
	// The one camera looks straight down: screen (x, y) is world (x, z = y).
	public class Camera : Behaviour
	{
		static Camera s_Main;

		public static Camera main {
			get {
				if ((object)s_Main == null) {
					s_Main = new Camera();
				}
				return s_Main;
			}
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(new Vector3(position.x, 1000f, position.y), Vector3.down);
		}
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin {
			get { return m_Origin; }
		}

		public Vector3 direction {
			get { return m_Direction; }
		}

		public Vector3 GetPoint(float distance)
		{
			return m_Origin + m_Direction * distance;
		}
	}

	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		// As Unity: false when the ray is parallel (enter 0) or points away (enter negative).
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (vdot == 0f) {
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal float m_Distance;

		public Collider collider {
			get { return m_Collider; }
		}
	}

	public class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled {
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	// A box (center, size) in its transform's space: position and yaw; scale is ignored.
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		// Distance along the ray to where it enters the box; false when it misses or starts inside.
		internal bool Intersect(Ray ray, out float distance)
		{
			distance = 0f;
			Transform t = transform;
			float yaw = t.eulerAngles.y;
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = Transform.Yaw(ray.direction, -yaw);
			float[] origin = { o.x, o.y, o.z };
			float[] dir = { d.x, d.y, d.z };
			float[] c = { center.x, center.y, center.z };
			float[] half = { Math.Abs(size.x) / 2f, Math.Abs(size.y) / 2f, Math.Abs(size.z) / 2f };
			float near = float.NegativeInfinity;
			float far = float.PositiveInfinity;
			for (int i = 0; i < 3; ++i) {
				float min = c[i] - half[i];
				float max = c[i] + half[i];
				if (Math.Abs(dir[i]) < 1e-9f) {
					if (origin[i] < min || origin[i] > max) {
						return false;
					}
					continue;
				}
				float t1 = (min - origin[i]) / dir[i];
				float t2 = (max - origin[i]) / dir[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near > far || near < 0f) {
				return false;
			}
			distance = near;
			return true;
		}
	}

	public static class Physics
	{
		// The nearest live, active, enabled BoxCollider the ray crosses.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (!go.IsLive) {
					continue;
				}
				foreach (Component c in go.components) {
					BoxCollider box = c as BoxCollider;
					float distance;
					if ((object)box != null && !box.destroyed && box.enabled && box.Intersect(ray, out distance)
						&& (!hit || distance < hitInfo.m_Distance)) {
						hit = true;
						hitInfo.m_Collider = box;
						hitInfo.m_Distance = distance;
					}
				}
			}
			return hit;
		}
	}
}
