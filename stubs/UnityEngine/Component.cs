// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		// The GameObject that AddComponent is building this component for (read by the constructor).
		[ThreadStatic]
		internal static GameObject s_constructingFor;

		internal GameObject m_gameObject;

		public Component()
		{
			m_gameObject = s_constructingFor;
			s_constructingFor = null;
		}

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject != null ? m_gameObject.transform : null; }
		}

		internal override string GetName()
		{
			return m_gameObject != null ? m_gameObject.name : base.GetName();
		}

		internal override void SetName(string value)
		{
			if (m_gameObject != null)
			{
				m_gameObject.name = value;
			}
			else
			{
				base.SetName(value);
			}
		}

		// Unity 4's shortcuts to the object's parts: GetComponent of that kind.
		public Renderer renderer
		{
			get { return gameObject.GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return gameObject.GetComponent<Camera>(); }
		}

		public Collider collider
		{
			get { return gameObject.GetComponent<Collider>(); }
		}

		public Light light
		{
			get { return gameObject.GetComponent<Light>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return gameObject.GetComponent<ParticleSystem>(); }
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return gameObject.CompareTag(tag);
		}

		internal override void DestroyInternal()
		{
			base.DestroyInternal();
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return gameObject.GetComponents<T>();
		}

		public void GetComponents<T>(List<T> results)
		{
			gameObject.GetComponents<T>(results);
		}

		public Component[] GetComponents(Type type)
		{
			return gameObject.GetComponents(type);
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component GetComponentInChildren(Type type)
		{
			return gameObject.GetComponentInChildren(type);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return gameObject.GetComponentInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			gameObject.GetComponentsInChildren<T>(includeInactive, result);
		}

		public void GetComponentsInChildren<T>(List<T> result)
		{
			gameObject.GetComponentsInChildren<T>(false, result);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return gameObject.GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return gameObject.GetComponentsInChildren(type, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return gameObject.GetComponentInParent<T>();
		}

		public Component GetComponentInParent(Type type)
		{
			return gameObject.GetComponentInParent(type);
		}

		public T[] GetComponentsInParent<T>()
		{
			return gameObject.GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return gameObject.GetComponentsInParent<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			gameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			gameObject.SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			gameObject.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			gameObject.SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			gameObject.SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			gameObject.SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			gameObject.SendMessageUpwards(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			gameObject.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			gameObject.BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			gameObject.BroadcastMessage(methodName, parameter, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null)
				{
					EngineLoop.Refresh(mb);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Lifecycle state, driven by EngineLoop.
		internal bool m_registered;
		internal bool m_awoken;
		internal bool m_on;
		internal bool m_started;
		internal bool m_destroyCalled;
		internal List<Coroutine> m_coroutines;
		internal List<EngineLoop.InvokeEntry> m_invokes;

		public bool useGUILayout { get; set; } = true;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = EngineLoop.CallByName(this, methodName, value, true) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineLoop.StopCoroutines(this, c => c.m_root == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_owner == this)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(string methodName)
		{
			EngineLoop.StopCoroutines(this, c => c.m_methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopCoroutines(this, c => true);
		}

		// ---- invokes ----

		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			if (m_invokes != null)
			{
				m_invokes.Clear();
			}
		}

		public void CancelInvoke(string methodName)
		{
			if (m_invokes != null)
			{
				m_invokes.RemoveAll(e => e.methodName == methodName);
			}
		}

		public bool IsInvoking()
		{
			return m_invokes != null && m_invokes.Count > 0;
		}

		public bool IsInvoking(string methodName)
		{
			return m_invokes != null && m_invokes.Exists(e => e.methodName == methodName);
		}
	}
}
