// Stand-in for the Unity engine: Transform, a real hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Transform stores only local position, rotation and scale, plus parent and child links. Each
	/// world value and conversion is computed on demand by walking up the parent chain, and a world
	/// setter writes back a local value converted through the parent. SetParent keeps the parent's
	/// m_children list in step with m_parent. With worldPositionStays it saves the world pose first
	/// and reapplies it after relinking.
	/// </summary>
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		private Vector3 m_localPosition = Vector3.zero;
		private Quaternion m_localRotation = Quaternion.identity;
		private Vector3 m_localScale = Vector3.one;

		protected internal Transform()
		{
		}

		public bool hasChanged { get; set; }

		// ---- local ----

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// ---- world ----

		public Vector3 position
		{
			get { return m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition; }
			set { localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation; }
			set { localRotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get
			{
				if (m_parent == null)
				{
					return m_localScale;
				}
				return Vector3.Scale(m_parent.lossyScale, m_localScale);
			}
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value, Vector3.up); }
		}

		private static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 axis = Vector3.Cross(from, to);
			float angle = Vector3.Angle(from, to);
			if (axis.sqrMagnitude < 1e-12f)
			{
				if (angle < 90f)
				{
					return Quaternion.identity;
				}
				axis = Mathf.Abs(from.x) < 0.9f ? Vector3.Cross(from, Vector3.right) : Vector3.Cross(from, Vector3.up);
			}
			return Quaternion.AngleAxis(angle, axis.normalized);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 own = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return m_parent != null ? m_parent.localToWorldMatrix * own : own;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 s = m_localScale;
				Vector3 inv = new Vector3(s.x != 0f ? 1f / s.x : 0f, s.y != 0f ? 1f / s.y : 0f, s.z != 0f ? 1f / s.z : 0f);
				Matrix4x4 own = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, inv)
					* Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(m_localRotation), Vector3.one)
					* Matrix4x4.TRS(-m_localPosition, Quaternion.identity, Vector3.one);
				return m_parent != null ? own * m_parent.worldToLocalMatrix : own;
			}
		}

		// ---- space conversion ----

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_localRotation * Vector3.Scale(m_localScale, position) + m_localPosition;
			return m_parent != null ? m_parent.TransformPoint(p) : p;
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_parent != null ? m_parent.InverseTransformPoint(position) : position;
			p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
			return DivideScale(p, m_localScale);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 TransformDirection(float x, float y, float z)
		{
			return TransformDirection(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformDirection(float x, float y, float z)
		{
			return InverseTransformDirection(new Vector3(x, y, z));
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = m_localRotation * Vector3.Scale(m_localScale, vector);
			return m_parent != null ? m_parent.TransformVector(v) : v;
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = m_parent != null ? m_parent.InverseTransformVector(vector) : vector;
			return DivideScale(Quaternion.Inverse(m_localRotation) * v, m_localScale);
		}

		private static Vector3 DivideScale(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
		}

		// ---- moving ----

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
			{
				position += translation;
			}
			else
			{
				position += TransformDirection(translation);
			}
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Translate(Vector3 translation, Transform relativeTo)
		{
			if (relativeTo != null)
			{
				position += relativeTo.TransformDirection(translation);
			}
			else
			{
				position += translation;
			}
		}

		public void Translate(float x, float y, float z, Transform relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
			{
				localRotation = m_localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
			{
				localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
			}
			else
			{
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			}
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			LookAt(target.position, worldUp);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude < 1e-12f)
			{
				return;
			}
			rotation = Quaternion.LookRotation(dir, worldUp);
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent)
			{
				return;
			}
			for (Transform t = p; t != null; t = t.m_parent)
			{
				if (t == this)
				{
					Debug.LogError("Cannot make a transform a child of itself or of its children.");
					return;
				}
			}
			Vector3 wp = Vector3.zero;
			Quaternion wr = Quaternion.identity;
			Vector3 ws = Vector3.one;
			if (worldPositionStays)
			{
				wp = position;
				wr = rotation;
				ws = lossyScale;
			}
			bool wasActive = m_gameObject.activeInHierarchy;
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = p;
			if (p != null)
			{
				p.m_children.Add(this);
			}
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale = p != null ? DivideScale(ws, p.lossyScale) : ws;
			}
			hasChanged = true;
			if (wasActive != m_gameObject.activeInHierarchy)
			{
				EngineLoop.RefreshTree(m_gameObject);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return m_children[index];
		}

		public void DetachChildren()
		{
			foreach (Transform child in m_children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				if (t == parent)
				{
					return true;
				}
			}
			return false;
		}

		public int GetSiblingIndex()
		{
			return m_parent != null ? m_parent.m_children.IndexOf(this) : EngineLoop.RootIndex(this);
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform is left where it is here, unlike Unity, which reorders root objects
			// within the scene.
			if (m_parent == null)
			{
				return;
			}
			List<Transform> list = m_parent.m_children;
			list.Remove(this);
			if (index < 0)
			{
				index = 0;
			}
			if (index > list.Count)
			{
				index = list.Count;
			}
			list.Insert(index, this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		// Finds a child by name, or by a path "a/b/c" below this transform. On a placeholder the missing part grows.
		public Transform Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Transform t = this;
			string[] parts = name.Split('/');
			foreach (string part in parts)
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				if (part == "..")
				{
					next = t.m_parent;
				}
				else if (part == ".")
				{
					next = t;
				}
				else
				{
					foreach (Transform c in t.m_children)
					{
						if (!c.m_destroyed && c.m_gameObject.name == part)
						{
							next = c;
							break;
						}
					}
					if (next == null && t.m_gameObject.m_placeholder)
					{
						next = t.GrowChild(part);
					}
				}
				if (next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		// A new placeholder child, as the editor-made layout would have held.
		internal Transform GrowChild(string name)
		{
			GameObject go = new GameObject(name, m_gameObject.m_isAsset);
			go.m_placeholder = true;
			go.layer = m_gameObject.layer;
			go.transform.SetParent(this, false);
			return go.transform;
		}

		public IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		private sealed class Enumerator : IEnumerator
		{
			private readonly Transform outer;
			private int currentIndex = -1;

			internal Enumerator(Transform outer)
			{
				this.outer = outer;
			}

			public object Current
			{
				get { return outer.GetChild(currentIndex); }
			}

			public bool MoveNext()
			{
				int childCount = outer.childCount;
				return ++currentIndex < childCount;
			}

			public void Reset()
			{
				currentIndex = -1;
			}
		}
	}
}
