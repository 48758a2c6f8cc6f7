// Stand-in for the Unity engine: UnityEngine.Object, the base of everything the engine holds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextId = 0;

		private string m_name = "";
		private int m_id;

		// Unity's "fake null": a destroyed object still exists in C#, but compares equal to null.
		internal bool m_destroyed;

		// Destroy() was called; the object goes at the end of the frame.
		internal bool m_destroyPending;

		public Object()
		{
			m_id = System.Threading.Interlocked.Increment(ref s_nextId);
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_name;
		}

		internal virtual void SetName(string value)
		{
			m_name = value;
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_id;
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null)
			{
				return false;
			}
			return this == o;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// A shallow copy with its own identity.
		internal Object MemberwiseCopy()
		{
			Object clone = (Object)MemberwiseClone();
			clone.ResetIdentity();
			return clone;
		}

		private static bool IsNull(Object o)
		{
			return (object)o == null || o.m_destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x);
			bool yn = IsNull(y);
			if (xn || yn)
			{
				return xn && yn;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		// ---- destruction ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored here, so an asset is destroyed like any scene object;
		/// Unity refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineLoop.DestroyNow(obj);
		}

		// Called when the object really goes (end of frame, or DestroyImmediate).
		internal virtual void DestroyInternal()
		{
			m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				// A child object here marks its whole root hierarchy to be kept, whereas Unity
				// keeps only root GameObjects (or components on them) and logs a warning for a
				// child.
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
		}

		// ---- instantiation ----

		public static Object Instantiate(Object original)
		{
			return CloneObject(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return CloneObject(original, null, false, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return CloneObject(original, parent, false, position, rotation);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return CloneObject(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return CloneObject(original, parent, instantiateInWorldSpace, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)CloneObject(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)CloneObject(original, null, false, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)CloneObject(original, parent, false, position, rotation);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)CloneObject(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)CloneObject(original, parent, worldPositionStays, null, null);
		}

		private static Object CloneObject(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null)
			{
				go = comp.gameObject;
			}
			if (go != null)
			{
				Dictionary<Object, Object> map = ObjectCloner.CloneGameObject(go, parent, worldStays, position, rotation);
				return map[original];
			}
			// Plain assets (materials, meshes, textures, scriptable objects...): a shallow copy.
			Object clone = original.CloneAsset();
			clone.name = original.name + "(Clone)";
			return clone;
		}

		// A fresh copy of a non-GameObject object (shallow, as a stand-in).
		internal virtual Object CloneAsset()
		{
			Object clone = (Object)MemberwiseClone();
			clone.ResetIdentity();
			return clone;
		}

		internal void ResetIdentity()
		{
			// A clone keeps m_id from MemberwiseClone; give it its own.
			m_id = System.Threading.Interlocked.Increment(ref s_nextId);
			m_destroyed = false;
			m_destroyPending = false;
		}

		// ---- finding ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return EngineLoop.FindObjects(type).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = EngineLoop.FindObjects(typeof(T));
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}
	}
}
