// Stand-in for the Unity engine: Instantiate's deep copy of a GameObject hierarchy and its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		// Copies the hierarchy; returns the map from each source object (GameObjects, components) to its copy.
		internal static Dictionary<Object, Object> CloneGameObject(GameObject src, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> copies = new List<Component>();
			GameObject root = CopyTree(src, map, copies);
			root.name = src.name + "(Clone)";

			// Fields pointing into the source hierarchy now point into the copy, as Unity does.
			foreach (Component c in copies)
			{
				Remap(c, map);
			}

			Transform rt = root.transform;
			if (parent != null)
			{
				rt.m_parent = parent;
				parent.m_children.Add(rt);
			}
			if (position.HasValue)
			{
				rt.position = position.Value;
				rt.rotation = rotation.HasValue ? rotation.Value : Quaternion.identity;
			}
			else if (parent == null || worldStays)
			{
				// At the root (or keeping world space under a parent) the copy stands where the original stands.
				rt.position = src.transform.position;
				rt.rotation = src.transform.rotation;
				if (parent != null)
				{
					// The source's world scale becomes the local scale, so under a parent scaled
					// by 2 a source of world scale 1 ends at world scale 2, while Unity keeps
					// world scale 1 with local scale 0.5.
					rt.localScale = src.transform.lossyScale;
				}
			}

			// Awake and OnEnable of the copy, once it is whole.
			RegisterTree(root);
			EngineLoop.RefreshTree(root);
			return map;
		}

		private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<Component> copies)
		{
			GameObject go = new GameObject(src.name, false);
			go.m_activeSelf = src.m_activeSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			go.isStatic = src.isStatic;
			go.hideFlags = src.hideFlags;
			go.m_placeholder = src.m_placeholder;
			map[src] = go;
			Transform st = src.transform;
			Transform t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed)
				{
					continue;
				}
				// MemberwiseCopy copies every field, private and non-serialized ones too, and
				// leaves the copy sharing any plain reference such as a List<int> or a class
				// instance with the source; Unity's Instantiate copies only serialized fields and
				// gives the clone its own lists and serializable objects.
				Component copy = (Component)c.MemberwiseCopy();
				copy.m_gameObject = go;
				MonoBehaviour mb = copy as MonoBehaviour;
				if (mb != null)
				{
					mb.m_registered = false;
					mb.m_awoken = false;
					mb.m_on = false;
					mb.m_started = false;
					mb.m_destroyCalled = false;
					mb.m_coroutines = null;
					mb.m_invokes = null;
				}
				go.m_components.Add(copy);
				map[c] = copy;
				copies.Add(copy);
			}
			foreach (Transform child in st.m_children)
			{
				if (child.m_destroyed)
				{
					continue;
				}
				GameObject cc = CopyTree(child.m_gameObject, map, copies);
				cc.transform.m_parent = t;
				t.m_children.Add(cc.transform);
			}
			return go;
		}

		private static void RegisterTree(GameObject go)
		{
			foreach (Component c in go.m_components)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					EngineLoop.RegisterBehaviour(mb);
				}
			}
			foreach (Transform child in go.transform.m_children)
			{
				RegisterTree(child.m_gameObject);
			}
		}

		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		// The fields of a component's own classes (not the engine's bookkeeping in Object/Component/Behaviour/MonoBehaviour).
		private static FieldInfo[] FieldsOf(Type type)
		{
			lock (s_fields)
			{
				FieldInfo[] fields;
				if (s_fields.TryGetValue(type, out fields))
				{
					return fields;
				}
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.FieldType.IsValueType || f.FieldType.IsPointer)
						{
							continue;
						}
						list.Add(f);
					}
				}
				fields = list.ToArray();
				s_fields[type] = fields;
				return fields;
			}
		}

		private static void Remap(Component c, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in FieldsOf(c.GetType()))
			{
				object v = f.GetValue(c);
				if (v == null)
				{
					continue;
				}
				Object o = v as Object;
				if (o != null)
				{
					Object mapped;
					if (map.TryGetValue(o, out mapped))
					{
						f.SetValue(c, mapped);
					}
					continue;
				}
				Array arr = v as Array;
				if (arr != null && arr.Rank == 1 && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
				{
					Array copy = null;
					for (int i = 0; i < arr.Length; i++)
					{
						Object e = arr.GetValue(i) as Object;
						Object mapped;
						if ((object)e != null && map.TryGetValue(e, out mapped))
						{
							if (copy == null)
							{
								copy = (Array)arr.Clone();
							}
							copy.SetValue(mapped, i);
						}
					}
					if (copy != null)
					{
						f.SetValue(c, copy);
					}
					continue;
				}
				Type vt = v.GetType();
				if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(vt.GetGenericArguments()[0]))
				{
					IList list = (IList)v;
					IList copy = null;
					for (int i = 0; i < list.Count; i++)
					{
						Object e = list[i] as Object;
						Object mapped;
						if ((object)e != null && map.TryGetValue(e, out mapped))
						{
							if (copy == null)
							{
								copy = (IList)Activator.CreateInstance(vt, list);
							}
							copy[i] = mapped;
						}
					}
					if (copy != null)
					{
						f.SetValue(c, copy);
					}
				}
			}
		}
	}
}
