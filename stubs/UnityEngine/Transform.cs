// Plain stand-in of the engine's Transform (headless): local position/rotation/scale, world values from the parent chain.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Vector3 m_localPosition = new Vector3(0, 0, 0);
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = new Vector3(1, 1, 1);
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		/// <summary>
		/// Read-only in this stub, unlike Unity, where localRotation can also be set; only
		/// localEulerAngles or rotation change it here.
		/// </summary>
		public Quaternion localRotation => m_localRotation;
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return m_parent is null ? m_localPosition : m_parent.ToWorld(m_localPosition); }
			set { m_localPosition = m_parent is null ? value : m_parent.ToLocal(value); }
		}

		public Quaternion rotation {
			get { return m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale {
			get { return m_parent is null ? m_localScale : Multiply(m_parent.lossyScale, m_localScale); }
		}

		/// <summary>
		/// Read-only in this stub, unlike Unity, where setting up turns the object to face it.
		/// </summary>
		public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

		public Transform root {
			get {
				Transform t = this;
				while (!(t.m_parent is null))
					t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		// With worldPositionStays the world position, rotation and scale are kept; otherwise the local ones.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_parent))
				return;
			for (Transform t = parent; !(t is null); t = t.m_parent) {
				if (ReferenceEquals(t, this))
					return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_gameObject.activeInHierarchy;

			if (!(m_parent is null))
				m_parent.m_children.Remove(this);
			m_parent = parent;
			if (!(parent is null)) {
				parent.m_children.Add(this);
				Engine.SetScene(m_gameObject, parent.m_gameObject.m_scene);
			}
			if (worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
				m_localScale = parent is null ? worldScale : Divide(worldScale, parent.lossyScale);
			}

			bool isActive = m_gameObject.activeInHierarchy;
			if (isActive && !wasActive)
				Engine.Activate(m_gameObject);
			else if (wasActive && !isActive)
				Engine.Deactivate(m_gameObject);
		}

		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place in this stub, unlike Unity, which reorders the root
			// objects of the scene.
			if (m_parent is null)
				return;
			List<Transform> siblings = m_parent.m_children;
			siblings.Remove(this);
			siblings.Insert(index < 0 ? 0 : index > siblings.Count ? siblings.Count : index, this);
		}

		// Moves along the object's own axes.
		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		internal Vector3 ToWorld(Vector3 local)
		{
			Vector3 p = m_localPosition + m_localRotation * Multiply(m_localScale, local);
			return m_parent is null ? p : m_parent.ToWorld(p);
		}

		internal Vector3 ToLocal(Vector3 world)
		{
			Vector3 p = m_parent is null ? world : m_parent.ToLocal(world);
			return Divide(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
		}

		private static Vector3 Multiply(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		private static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}
	}
}
