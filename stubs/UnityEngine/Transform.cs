// Stand-in for the Unity engine: Transform and RectTransform. Only the Y rotation (yaw) moves positions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		Vector3 m_LocalPosition;
		Vector3 m_LocalEulerAngles;

		public Vector3 localPosition {
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Vector3 position {
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		// Angles are kept in [0, 360), as Unity reports them.
		public Vector3 localEulerAngles {
			get { return m_LocalEulerAngles; }
			set { m_LocalEulerAngles = Normalize(value); }
		}

		public Vector3 eulerAngles {
			get { return (object)m_Parent == null ? m_LocalEulerAngles : Normalize(m_Parent.eulerAngles + m_LocalEulerAngles); }
			set { localEulerAngles = (object)m_Parent == null ? value : value - m_Parent.eulerAngles; }
		}

		public Transform parent {
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get { return (object)m_Parent == null ? this : m_Parent.root; }
		}

		public int childCount {
			get { return children.Count; }
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent)) {
				return;
			}
			Vector3 worldPosition = position;
			Vector3 worldAngles = eulerAngles;
			if ((object)m_Parent != null) {
				m_Parent.children.Remove(this);
			}
			m_Parent = parent;
			if ((object)parent != null) {
				parent.children.Add(this);
			}
			if (worldPositionStays) {
				position = worldPosition;
				eulerAngles = worldAngles;
			}
			// It may now be under an inactive object (or a prefab), or no longer.
			Engine.Refresh(gameObject);
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place here, whereas Unity moves it among the scene's root
			// objects.
			if ((object)m_Parent == null) {
				return;
			}
			List<Transform> siblings = m_Parent.children;
			siblings.Remove(this);
			siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
		}

		// A child by name, or a path of names ("a/b"); inactive children too.
		public Transform FindChild(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform child in current.children) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if ((object)next == null) {
					return null;
				}
				current = next;
			}
			return current;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localEulerAngles = m_LocalEulerAngles + new Vector3(xAngle, yAngle, zAngle);
		}

		// Along the local axes.
		public void Translate(float x, float y, float z)
		{
			position += Yaw(new Vector3(x, y, z), eulerAngles.y);
		}

		/// <summary>
		/// No scale is applied here, while Unity's TransformPoint also multiplies by the
		/// transform's scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 position)
		{
			return this.position + Yaw(position, eulerAngles.y);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return Yaw(position - this.position, -eulerAngles.y);
		}

		// Unity's sense: yaw t maps (x, z) to (x cos t + z sin t, -x sin t + z cos t).
		internal static Vector3 Yaw(Vector3 v, float degrees)
		{
			double r = degrees * Math.PI / 180.0;
			double s = Math.Sin(r);
			double c = Math.Cos(r);
			if (Math.Abs(s) < 1e-9) {
				s = 0;
			}
			if (Math.Abs(c) < 1e-9) {
				c = 0;
			}
			return new Vector3((float)(v.x * c + v.z * s), v.y, (float)(-v.x * s + v.z * c));
		}

		static Vector3 Normalize(Vector3 angles)
		{
			return new Vector3(Repeat(angles.x), Repeat(angles.y), Repeat(angles.z));
		}

		static float Repeat(float t)
		{
			float r = t - (float)Math.Floor(t / 360f) * 360f;
			return r >= 360f ? 0f : r;
		}
	}

	public class RectTransform : Transform
	{
		Vector2 m_AnchoredPosition;
		Vector2 m_SizeDelta;

		/// <summary>
		/// Kept apart from localPosition here; in Unity, setting anchoredPosition also moves the
		/// transform.
		/// </summary>
		public Vector2 anchoredPosition {
			get { return m_AnchoredPosition; }
			set { m_AnchoredPosition = value; }
		}

		public Vector2 sizeDelta {
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}
	}
}
