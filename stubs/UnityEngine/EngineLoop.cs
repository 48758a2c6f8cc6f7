// Stand-in for the Unity engine: the frame loop that calls the scripts' Awake, OnEnable, Start, Update,
// LateUpdate, coroutines, OnDisable and OnDestroy as Unity does. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// Scene objects in creation order (assets such as prefabs are not here).
		private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
		private static readonly List<Object> s_otherObjects = new List<Object>();
		private static bool s_inFrame;
		private static readonly Stopwatch s_clock = Stopwatch.StartNew();

		// Set by Application.Quit().
		public static bool QuitRequested { get; internal set; }

		// Stand-in only: builds the game's one scene; the start sets it, Application.LoadLevel runs it again.
		public static Action LevelLoader { get; set; }
		internal static bool s_levelLoadRequested;

		// When true, RunFrame sleeps so that each frame takes its time step of real time (for the host).
		public static bool Paced { get; set; }

		// Frames run since the start (or the last Reset).
		public static int FramesRun { get; private set; }

		// Runs frames until Application.Quit is called or maxFrames have run. Returns the frames run.
		public static int Run(int maxFrames)
		{
			int n = 0;
			while (!QuitRequested && n < maxFrames)
			{
				RunFrame();
				n++;
			}
			return n;
		}

		// One frame: time step, Start, Update, invokes, coroutines, LateUpdate, end-of-frame coroutines, destroys.
		public static void RunFrame()
		{
			long startTicks = s_clock.ElapsedTicks;
			s_inFrame = true;
			try
			{
				Time.Advance();
				Input.BeginFrame();
				CallStarts();
				// FixedUpdate runs in steps of Time.fixedDeltaTime up to the frame's time (at most a few per frame).
				for (int i = 0; i < 10 && Time.NextFixedStep(); i++)
				{
					foreach (MonoBehaviour b in s_behaviours.ToArray())
					{
						if (b.m_started && b.m_on && !b.m_destroyed)
						{
							Call(b, "FixedUpdate");
						}
					}
					StepCoroutines(Coroutine.Phase.FixedUpdate);
				}
				foreach (MonoBehaviour b in s_behaviours.ToArray())
				{
					if (b.m_started && b.m_on && !b.m_destroyed)
					{
						Call(b, "Update");
					}
				}
				RunInvokes();
				StepCoroutines(Coroutine.Phase.Update);
				foreach (MonoBehaviour b in s_behaviours.ToArray())
				{
					if (b.m_started && b.m_on && !b.m_destroyed)
					{
						Call(b, "LateUpdate");
					}
				}
				StepCoroutines(Coroutine.Phase.EndOfFrame);
				ProcessDestroys();
				if (s_levelLoadRequested)
				{
					LoadLevel();
				}
				if (QuitRequested)
				{
					foreach (MonoBehaviour b in s_behaviours.ToArray())
					{
						if (!b.m_destroyed)
						{
							Call(b, "OnApplicationQuit");
						}
					}
				}
			}
			finally
			{
				s_inFrame = false;
				FramesRun++;
			}
			if (Paced)
			{
				double spent = (s_clock.ElapsedTicks - startTicks) / (double)Stopwatch.Frequency;
				double wait = Time.FrameStep - spent;
				if (wait > 0)
				{
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
				}
			}
		}

		// A level load: every root not kept by DontDestroyOnLoad goes (OnDisable, OnDestroy), then the scene is built again.
		static void LoadLevel()
		{
			s_levelLoadRequested = false;
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroyOnLoad && !go.m_isAsset)
				{
					DestroyNow(go);
				}
			}
			if (LevelLoader != null)
			{
				LevelLoader();
			}
		}

		// Destroys every object and clears time, input and quit state (for tests).
		public static void Reset()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed && go.transform.m_parent == null)
				{
					DestroyNow(go);
				}
			}
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed)
				{
					DestroyNow(go);
				}
			}
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_destroyQueue.Clear();
			s_otherObjects.Clear();
			QuitRequested = false;
			s_levelLoadRequested = false;
			LevelLoader = null;
			Paced = false;
			FramesRun = 0;
			Time.ResetTime();
			Application.targetFrameRate = -1;
			Input.ResetInput();
			Resources.ClearCache();
			PlayerPrefs.ResetCache();
			SystemInfo.ResetCache();
		}

		// Sends OnApplicationPause(paused) to every script, as a device going to the background would.
		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
			{
				if (!b.m_destroyed && b.m_awoken)
				{
					Call(b, "OnApplicationPause", paused);
					Call(b, "OnApplicationFocus", !paused);
				}
			}
		}

		// ---- registry ----

		internal static void RegisterGameObject(GameObject go)
		{
			s_gameObjects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour b)
		{
			if (!b.m_registered)
			{
				b.m_registered = true;
				s_behaviours.Add(b);
			}
		}

		// Objects that are not GameObjects/Components but should be found by FindObjectsOfType (ScriptableObjects).
		internal static void RegisterObject(Object o)
		{
			s_otherObjects.Add(o);
		}

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed)
				{
					yield return go;
				}
			}
		}

		internal static int RootIndex(Transform t)
		{
			int i = 0;
			foreach (GameObject go in s_gameObjects)
			{
				if (go.m_destroyed || go.transform.m_parent != null)
				{
					continue;
				}
				if (go.transform == t)
				{
					return i;
				}
				i++;
			}
			return -1;
		}

		internal static List<Object> FindObjects(Type type)
		{
			List<Object> list = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (GameObject go in s_gameObjects)
				{
					if (!go.m_destroyed && go.activeInHierarchy)
					{
						list.Add(go);
					}
				}
				if (type != typeof(Object))
				{
					return list;
				}
			}
			if (typeof(Component).IsAssignableFrom(type) || type == typeof(Object) || type.IsInterface)
			{
				foreach (GameObject go in s_gameObjects)
				{
					if (go.m_destroyed || !go.activeInHierarchy)
					{
						continue;
					}
					foreach (Component c in go.m_components)
					{
						if (!c.m_destroyed && type.IsInstanceOfType(c))
						{
							Behaviour b = c as Behaviour;
							if (b == null || b.m_enabled)
							{
								list.Add(c);
							}
						}
					}
				}
			}
			foreach (Object o in s_otherObjects)
			{
				if (!o.m_destroyed && type.IsInstanceOfType(o))
				{
					list.Add(o);
				}
			}
			return list;
		}

		// GameObject.Find: an active object by name, or by path "a/b" ("/a/b" starts at a root).
		internal static GameObject FindGameObject(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in s_gameObjects)
				{
					if (!go.m_destroyed && go.name == name && go.activeInHierarchy)
					{
						return go;
					}
				}
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in s_gameObjects)
			{
				if (go.m_destroyed || go.name != parts[0] || (fromRoot && go.transform.m_parent != null))
				{
					continue;
				}
				Transform t = go.transform;
				for (int i = 1; i < parts.Length && t != null; i++)
				{
					Transform next = null;
					foreach (Transform c in t.m_children)
					{
						if (!c.m_destroyed && c.m_gameObject.name == parts[i])
						{
							next = c;
							break;
						}
					}
					t = next;
				}
				if (t != null && t.m_gameObject.activeInHierarchy)
				{
					return t.m_gameObject;
				}
			}
			return null;
		}

		// ---- lifecycle ----

		// Brings a script's Awake/OnEnable/OnDisable state in line with its object's state.
		internal static void Refresh(MonoBehaviour b)
		{
			GameObject go = b.m_gameObject;
			if (go == null || go.m_isAsset || b.m_destroyed)
			{
				return;
			}
			bool active = go.activeInHierarchy && !go.m_destroyed;
			if (active && !b.m_awoken)
			{
				b.m_awoken = true;
				Call(b, "Awake");
				active = go.activeInHierarchy && !go.m_destroyed && !b.m_destroyed;
			}
			bool on = active && b.m_enabled && !b.m_destroyPending && !go.m_destroyPending;
			if (on && !b.m_on)
			{
				b.m_on = true;
				Call(b, "OnEnable");
			}
			else if (!on && b.m_on)
			{
				b.m_on = false;
				Call(b, "OnDisable");
			}
			if (!go.activeInHierarchy)
			{
				// Unity stops the coroutines of an object that goes inactive.
				StopCoroutines(b, c => true);
			}
		}

		// Refreshes every script of an object and of its children (after SetActive or a parent change).
		internal static void RefreshTree(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null)
				{
					Refresh(b);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				RefreshTree(child.m_gameObject);
			}
		}

		private static void CallStarts()
		{
			// Start may create new scripts: they start in this pass too.
			for (int guard = 0; guard < 100; guard++)
			{
				bool any = false;
				foreach (MonoBehaviour b in s_behaviours.ToArray())
				{
					if (!b.m_started && b.m_on && !b.m_destroyed)
					{
						any = true;
						b.m_started = true;
						object r = Call(b, "Start");
						IEnumerator routine = r as IEnumerator;
						if (routine != null && !b.m_destroyed)
						{
							StartCoroutine(b, routine, "Start");
						}
					}
				}
				if (!any)
				{
					break;
				}
			}
		}

		// ---- reflection calls ----

		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// The method a script declares with that name (private too, the most derived one), or null.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> table;
			lock (s_methods)
			{
				if (!s_methods.TryGetValue(type, out table))
				{
					table = new Dictionary<string, MethodInfo>();
					s_methods[type] = table;
				}
				MethodInfo found;
				if (table.TryGetValue(name, out found))
				{
					return found;
				}
				found = null;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					MethodInfo best = null;
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1)
						{
							continue;
						}
						if (best == null || m.GetParameters().Length < best.GetParameters().Length)
						{
							best = m;
						}
					}
					if (best != null)
					{
						found = best;
						break;
					}
				}
				table[name] = found;
				return found;
			}
		}

		// Calls a script's method by name (nothing if it has none); an exception is logged and swallowed.
		internal static object Call(MonoBehaviour b, string name)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null || m.GetParameters().Length != 0)
			{
				return null;
			}
			return Invoke(b, m, null, false);
		}

		internal static object Call(MonoBehaviour b, string name, object arg)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null)
			{
				return null;
			}
			return Invoke(b, m, arg, true);
		}

		private static object Invoke(object target, MethodInfo m, object arg, bool hasArg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				object a = hasArg ? arg : null;
				if (a == null && ps[0].ParameterType.IsValueType)
				{
					a = Activator.CreateInstance(ps[0].ParameterType);
				}
				args = new object[] { a };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// StartCoroutine(string), Invoke: calls a method by name, logging when there is none.
		internal static object CallByName(MonoBehaviour b, string name, object arg, bool hasArg)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null)
			{
				return null;
			}
			return Invoke(b, m, arg, hasArg);
		}

		// SendMessage: calls the method on every script of the object that has it. True if one had it.
		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.m_destroyed)
				{
					continue;
				}
				MethodInfo m = FindMethod(b.GetType(), methodName);
				if (m == null)
				{
					continue;
				}
				received = true;
				Invoke(b, m, value, value != null);
			}
			return received;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (owner.m_gameObject != null && !owner.m_gameObject.m_isAsset && !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_owner = owner;
			c.m_root = routine;
			c.m_methodName = methodName;
			c.m_stack.Push(routine);
			if (owner.m_coroutines == null)
			{
				owner.m_coroutines = new List<Coroutine>();
			}
			owner.m_coroutines.Add(c);
			s_coroutines.Add(c);
			// The first step runs at once, up to the first yield.
			c.Step();
			if (c.m_done)
			{
				owner.m_coroutines.Remove(c);
				s_coroutines.Remove(c);
			}
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			if (owner.m_coroutines == null)
			{
				return;
			}
			foreach (Coroutine c in owner.m_coroutines.ToArray())
			{
				if (match(c))
				{
					c.Stop();
					owner.m_coroutines.Remove(c);
				}
			}
		}

		private static void StepCoroutines(Coroutine.Phase phase)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done)
				{
					continue;
				}
				MonoBehaviour owner = c.m_owner;
				if (owner.m_destroyed)
				{
					c.Stop();
					continue;
				}
				if (c.Ready(phase))
				{
					c.Step();
				}
			}
			for (int i = s_coroutines.Count - 1; i >= 0; i--)
			{
				Coroutine c = s_coroutines[i];
				if (c.m_done)
				{
					s_coroutines.RemoveAt(i);
					if (c.m_owner.m_coroutines != null)
					{
						c.m_owner.m_coroutines.Remove(c);
					}
				}
			}
		}

		// ---- Invoke / InvokeRepeating ----

		internal sealed class InvokeEntry
		{
			internal string methodName;
			internal double time;
			internal float repeatRate;
		}

		internal static void AddInvoke(MonoBehaviour b, string methodName, float time, float repeatRate)
		{
			if (b.m_invokes == null)
			{
				b.m_invokes = new List<InvokeEntry>();
			}
			InvokeEntry e = new InvokeEntry();
			e.methodName = methodName;
			e.time = Time.timeAsDouble + Math.Max(0f, time);
			e.repeatRate = repeatRate;
			b.m_invokes.Add(e);
		}

		private static void RunInvokes()
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
			{
				if (b.m_invokes == null || b.m_invokes.Count == 0 || b.m_destroyed || !b.m_gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (InvokeEntry e in b.m_invokes.ToArray())
				{
					if (Time.timeAsDouble + 1e-5 < e.time)
					{
						continue;
					}
					if (e.repeatRate > 0f)
					{
						e.time += e.repeatRate;
					}
					else
					{
						b.m_invokes.Remove(e);
					}
					if (FindMethod(b.GetType(), e.methodName) == null)
					{
						Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + e.methodName + " couldn't be called.");
						continue;
					}
					CallByName(b, e.methodName, null, false);
				}
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t <= 0f)
			{
				obj.m_destroyPending = true;
			}
			s_destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + Math.Max(0f, t)));
		}

		private static void ProcessDestroys()
		{
			if (s_destroyQueue.Count == 0)
			{
				return;
			}
			List<KeyValuePair<Object, double>> due = new List<KeyValuePair<Object, double>>();
			for (int i = 0; i < s_destroyQueue.Count; i++)
			{
				if (s_destroyQueue[i].Value <= Time.timeAsDouble + 1e-5)
				{
					due.Add(s_destroyQueue[i]);
					s_destroyQueue.RemoveAt(i);
					i--;
				}
			}
			foreach (KeyValuePair<Object, double> e in due)
			{
				if (!e.Key.m_destroyed)
				{
					DestroyNow(e.Key);
				}
			}
		}

		// Really destroys an object: OnDisable and OnDestroy of its scripts, its children, then marks it destroyed.
		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go, true);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					obj.m_destroyPending = false;
					return;
				}
				DestroyComponent(comp);
				if (comp.m_gameObject != null)
				{
					comp.m_gameObject.m_components.Remove(comp);
				}
				return;
			}
			obj.DestroyInternal();
			s_otherObjects.Remove(obj);
		}

		private static void DestroyComponent(Component comp)
		{
			MonoBehaviour b = comp as MonoBehaviour;
			if (b != null && !b.m_destroyed)
			{
				b.m_destroyPending = true;
				if (b.m_on)
				{
					b.m_on = false;
					Call(b, "OnDisable");
				}
				if (b.m_awoken && !b.m_destroyCalled)
				{
					b.m_destroyCalled = true;
					Call(b, "OnDestroy");
				}
				StopCoroutines(b, c => true);
				if (b.m_invokes != null)
				{
					b.m_invokes.Clear();
				}
				s_behaviours.Remove(b);
			}
			comp.DestroyInternal();
		}

		private static void DestroyGameObject(GameObject go, bool detach)
		{
			if (go.m_destroyed)
			{
				return;
			}
			go.m_destroyPending = true;
			// OnDisable runs for the whole tree first, then OnDestroy, as in Unity.
			DisableTree(go);
			DestroyTree(go);
			if (detach && go.transform.m_parent != null)
			{
				go.transform.m_parent.m_children.Remove(go.transform);
			}
		}

		private static void DisableTree(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && b.m_on)
				{
					b.m_on = false;
					Call(b, "OnDisable");
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				child.m_gameObject.m_destroyPending = true;
				DisableTree(child.m_gameObject);
			}
		}

		private static void DestroyTree(GameObject go)
		{
			if (go.m_destroyed)
			{
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is Transform))
				{
					DestroyComponent(c);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				DestroyTree(child.m_gameObject);
			}
			go.transform.DestroyInternal();
			go.DestroyInternal();
			s_gameObjects.Remove(go);
		}

		internal static bool InFrame
		{
			get { return s_inFrame; }
		}
	}
}
