// Stand-in for the Unity engine: GameObject, the holder of a Transform and components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal Transform m_transform;
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;

		// Not in the scene: a prefab held by Resources or an asset bundle. Gets no lifecycle calls.
		internal bool m_isAsset;

		// A blank stand-in for a prefab the project doesn't hold: Find grows children, GetComponent adds components.
		internal bool m_placeholder;
		internal bool m_dontDestroyOnLoad;

		private string m_tag = "Untagged";

		public GameObject() : this("New Game Object", false)
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			if (components != null)
			{
				foreach (Type t in components)
				{
					AddComponent(t);
				}
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_isAsset = asset;
			Component.s_constructingFor = this;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!asset)
			{
				EngineLoop.RegisterGameObject(this);
			}
		}

		// Stand-in only: true for a blank placeholder prefab (and what grows from it).
		public bool IsPlaceholder
		{
			get { return m_placeholder; }
		}

		// Stand-in only: makes a blank placeholder prefab (not in the scene), as Resources.Load gives for art the project lacks.
		public static GameObject CreatePlaceholder(string name)
		{
			GameObject go = new GameObject(name, true);
			go.m_placeholder = true;
			return go;
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		// Unity 4's shortcuts to the object's parts: GetComponent of that kind.
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Light light
		{
			get { return GetComponent<Light>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		/// <summary>
		/// Any number is kept in this stub; Unity rejects a layer outside 0 to 31 and logs an
		/// error.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return m_tag; }
			// Any string is stored here; Unity throws when the tag is not defined in the project's
			// tag list.
			set { m_tag = value; }
		}

		public bool CompareTag(string tag)
		{
			// This is a plain string comparison; Unity logs an error when the tag is not defined.
			return m_tag == tag;
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf)
				{
					return false;
				}
				Transform p = m_transform.m_parent;
				return p == null || p.m_gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			m_activeSelf = value;
			EngineLoop.RefreshTree(this);
		}

		public void SetActiveRecursively(bool state)
		{
			SetActive(state);
			for (int i = 0; i < m_transform.childCount; i++)
			{
				m_transform.GetChild(i).gameObject.SetActiveRecursively(state);
			}
		}

		internal override void DestroyInternal()
		{
			base.DestroyInternal();
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (componentType == typeof(Transform))
			{
				return m_transform;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && GetComponent(t) == null && !t.IsAbstract)
					{
						AddComponent(t);
					}
				}
			}
			// A second copy of a type marked DisallowMultipleComponent is added here as well;
			// Unity refuses it.
			Component c;
			Component.s_constructingFor = this;
			try
			{
				c = (Component)Activator.CreateInstance(componentType, true);
			}
			catch (TargetInvocationException e)
			{
				Component.s_constructingFor = null;
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
			Component.s_constructingFor = null;
			c.m_gameObject = this;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !m_isAsset)
			{
				EngineLoop.RegisterBehaviour(mb);
				EngineLoop.Refresh(mb);
			}
			return c;
		}

		// A component of this type, or null. On a placeholder, a missing concrete component is added.
		private Component FindComponent(Type type, bool grow)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			if (grow && m_placeholder && CanGrow(type))
			{
				return Grow(type);
			}
			return null;
		}

		// A component the editor-made prefab held: added blank; an animator gets a blank controller, as missing art does.
		internal Component Grow(Type type)
		{
			Component c = AddComponent(type);
			Animator animator = c as Animator;
			if (animator != null && animator.runtimeAnimatorController == null)
			{
				animator.runtimeAnimatorController = new RuntimeAnimatorController();
			}
			return c;
		}

		internal static bool CanGrow(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
				&& !type.ContainsGenericParameters && type != typeof(Component) && type != typeof(Behaviour)
				&& type != typeof(MonoBehaviour);
		}

		public T GetComponent<T>()
		{
			object c = FindComponent(typeof(T), true);
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponent(Type type)
		{
			return FindComponent(type, true);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents<T>(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c is T)
				{
					results.Add((T)(object)c);
				}
			}
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					list.Add(c);
				}
			}
			return list.ToArray();
		}

		private void CollectInChildren(Type type, bool includeInactive, List<Component> result, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					result.Add(c);
					if (firstOnly)
					{
						return;
					}
				}
			}
			foreach (Transform child in m_transform.m_children)
			{
				child.m_gameObject.CollectInChildren(type, includeInactive, result, firstOnly);
				if (firstOnly && result.Count > 0)
				{
					return;
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			object c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, true);
			if (list.Count > 0)
			{
				return list[0];
			}
			// Unity's GetComponentInChildren never adds a component; here a placeholder with no
			// match anywhere below it grows the component on itself.
			if (m_placeholder && CanGrow(type))
			{
				return Grow(type);
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren<T>(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren<T>(false, results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			results.Clear();
			foreach (Component c in list)
			{
				results.Add((T)(object)c);
			}
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			object c = GetComponentInParent(typeof(T));
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy)
				{
					continue;
				}
				Component c = t.m_gameObject.FindComponent(type, false);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!includeInactive && !t.m_gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in t.m_gameObject.m_components)
				{
					if (!c.m_destroyed && c is T)
					{
						list.Add((T)(object)c);
					}
				}
			}
			return list.ToArray();
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = EngineLoop.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				received |= EngineLoop.SendMessageTo(t.m_gameObject, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		private bool Broadcast(string methodName, object parameter)
		{
			if (!activeInHierarchy)
			{
				return false;
			}
			bool received = EngineLoop.SendMessageTo(this, methodName, parameter);
			Transform[] children = m_transform.m_children.ToArray();
			foreach (Transform child in children)
			{
				received |= child.m_gameObject.Broadcast(methodName, parameter);
			}
			return received;
		}

		// ---- finding ----

		public static GameObject Find(string name)
		{
			return EngineLoop.FindGameObject(name);
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined simply finds nothing in this stub; Unity throws for it.
			foreach (GameObject go in EngineLoop.LiveGameObjects())
			{
				if (go.m_tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineLoop.LiveGameObjects())
			{
				if (go.m_tag == tag && go.activeInHierarchy)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}
	}
}
