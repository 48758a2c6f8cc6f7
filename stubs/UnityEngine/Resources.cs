// Stand-in for the Unity engine: Resources and AssetBundle. Data files come from the folder "Resources"
// beside the running assembly (a TextAsset from a file with any extension, a settings ScriptableObject from a JSON
// object of its fields); art the project doesn't hold
// (prefabs, textures, materials, sprites, fonts, animator controllers...) is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Resources
	{
		private static string s_root;
		private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		// The folder Load reads from: AppContext.BaseDirectory + "Resources" unless set (stand-in only).
		public static string RootFolder
		{
			get { return s_root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_root = value; }
		}

		internal static void ClearCache()
		{
			lock (s_cache)
			{
				s_cache.Clear();
			}
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
			{
				return null;
			}
			Type type = systemTypeInstance ?? typeof(Object);
			string key = path.ToLowerInvariant() + "|" + type.FullName;
			lock (s_cache)
			{
				Object cached;
				if (s_cache.TryGetValue(key, out cached) && cached)
				{
					return cached;
				}
			}
			Object result = null;
			string file = FindFile(RootFolder, path);
			if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				result = new TextAsset(File.ReadAllBytes(file));
				result.name = Path.GetFileNameWithoutExtension(file);
			}
			else if (file != null && typeof(ScriptableObject).IsAssignableFrom(type))
			{
				result = LoadScriptableObject(file, type);
			}
			else
			{
				result = Placeholder(Path.GetFileName(path.TrimEnd('/')), type);
			}
			if (result != null)
			{
				lock (s_cache)
				{
					s_cache[key] = result;
				}
			}
			return result;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		// Every data file in the folder that fits the type (TextAssets); art isn't held, so none of that.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				string dir = FindDirectory(RootFolder, path);
				if (dir != null)
				{
					foreach (string f in Directory.GetFiles(dir))
					{
						if (f.EndsWith(".meta"))
						{
							continue;
						}
						TextAsset t = new TextAsset(File.ReadAllBytes(f));
						t.name = Path.GetFileNameWithoutExtension(f);
						list.Add(t);
					}
				}
			}
			return list.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				result[i] = (T)all[i];
			}
			return result;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		/// <summary>
		/// The asset is loaded at once inside this call, so it is set before the request is
		/// returned. Unity loads it over later frames.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_asset = Load(path, type);
			return r;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		/// <summary>
		/// This stub only drops the cache entries that hold this object, so the next Load makes a
		/// fresh one. The object itself is not freed, unlike in Unity, which unloads it from
		/// memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			lock (s_cache)
			{
				List<string> keys = new List<string>();
				foreach (KeyValuePair<string, Object> e in s_cache)
				{
					if (ReferenceEquals(e.Value, assetToUnload))
					{
						keys.Add(e.Key);
					}
				}
				foreach (string k in keys)
				{
					s_cache.Remove(k);
				}
			}
		}

		/// <summary>
		/// Nothing is freed here; a new operation is returned at once. Unity unloads the assets
		/// that nothing references any more.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		// A settings asset: the file holds its serialized fields as a JSON object ({"field": value, ...}).
		private static Object LoadScriptableObject(string file, Type type)
		{
			ScriptableObject asset = ScriptableObject.CreateInstance(type);
			using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(File.ReadAllBytes(file)))
			{
				foreach (System.Text.Json.JsonProperty p in doc.RootElement.EnumerateObject())
				{
					System.Reflection.FieldInfo f = type.GetField(p.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
					if (f != null)
					{
						f.SetValue(asset, System.Text.Json.JsonSerializer.Deserialize(p.Value, f.FieldType));
					}
				}
			}
			asset.name = Path.GetFileNameWithoutExtension(file);
			return asset;
		}

		// A blank stand-in for art the project doesn't hold; null for what Unity would not find
		// (a TextAsset, a ScriptableObject, an abstract type).
		internal static Object Placeholder(string name, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				return GameObject.CreatePlaceholder(name);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (!GameObject.CanGrow(type))
				{
					return null;
				}
				return GameObject.CreatePlaceholder(name).GetComponent(type);
			}
			if (type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface
				|| !typeof(Object).IsAssignableFrom(type))
			{
				return null;
			}
			return BlankAsset(type, name);
		}

		// An empty instance of an asset type, made through the first of its constructors that takes blank
		// arguments (sizes 2, zeroes, empty strings, blank assets); bare if none does.
		internal static Object BlankAsset(Type type, string name)
		{
			return BlankAsset(type, name, 0);
		}

		private static Object BlankAsset(Type type, string name, int depth)
		{
			Object o = null;
			System.Reflection.ConstructorInfo[] ctors = type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			Array.Sort(ctors, (x, y) => x.GetParameters().Length.CompareTo(y.GetParameters().Length));
			foreach (System.Reflection.ConstructorInfo ctor in ctors)
			{
				System.Reflection.ParameterInfo[] ps = ctor.GetParameters();
				object[] args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					args[i] = BlankArgument(ps[i].ParameterType, depth);
				}
				try
				{
					o = (Object)ctor.Invoke(args);
					break;
				}
				catch (System.Reflection.TargetInvocationException)
				{
				}
				catch (ArgumentException)
				{
				}
			}
			if (o == null)
			{
				o = (Object)RuntimeHelpers.GetUninitializedObject(type);
				o.ResetIdentity();
			}
			o.name = name;
			return o;
		}

		private static object BlankArgument(Type t, int depth)
		{
			if (t == typeof(int))
			{
				return 2;
			}
			if (t == typeof(string))
			{
				return "";
			}
			if (t.IsValueType)
			{
				return Activator.CreateInstance(t);
			}
			if (depth < 2 && typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(GameObject))
			{
				return BlankAsset(t, "", depth + 1);
			}
			return null;
		}

		// The file for a resource path without extension ("Msg/msg_APP" -> Msg/msg_APP.bytes), any letter case.
		internal static string FindFile(string root, string path)
		{
			string dir = root;
			string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
			for (int i = 0; i < parts.Length - 1; i++)
			{
				dir = ChildDirectory(dir, parts[i]);
				if (dir == null)
				{
					return null;
				}
			}
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string last = parts[parts.Length - 1];
			string found = null;
			foreach (string f in Directory.GetFiles(dir))
			{
				string fn = Path.GetFileName(f);
				if (fn.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string stem = Path.GetFileNameWithoutExtension(fn);
				if (stem == last || fn == last)
				{
					return f;
				}
				if (found == null && (string.Equals(stem, last, StringComparison.OrdinalIgnoreCase) || string.Equals(fn, last, StringComparison.OrdinalIgnoreCase)))
				{
					found = f;
				}
			}
			return found;
		}

		private static string FindDirectory(string root, string path)
		{
			string dir = root;
			foreach (string part in path.Replace('\\', '/').Trim('/').Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				dir = ChildDirectory(dir, part);
				if (dir == null)
				{
					return null;
				}
			}
			return Directory.Exists(dir) ? dir : null;
		}

		private static string ChildDirectory(string dir, string name)
		{
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string exact = Path.Combine(dir, name);
			if (Directory.Exists(exact))
			{
				return exact;
			}
			foreach (string d in Directory.GetDirectories(dir))
			{
				if (string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase))
				{
					return d;
				}
			}
			return null;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;

		public Object asset
		{
			get { return m_asset; }
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_asset;
		internal Object[] m_allAssets;

		public Object asset
		{
			get { return m_asset; }
		}

		public Object[] allAssets
		{
			get { return m_allAssets ?? new Object[] { m_asset }; }
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_bundle;

		public AssetBundle assetBundle
		{
			get { return m_bundle; }
		}
	}

	// A bundle file is not read: its assets are blank placeholders of the asked type.
	public sealed class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();

		internal string m_path;

		private AssetBundle()
		{
		}

		public static AssetBundle CreateFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return null;
			}
			AssetBundle ab = new AssetBundle();
			ab.m_path = path;
			ab.name = Path.GetFileName(path);
			return ab;
		}

		public static AssetBundle LoadFromFile(string path)
		{
			return CreateFromFile(path);
		}

		/// <summary>
		/// The bytes are not read, and the bundle is set at once, or left null when the bytes are
		/// null. Unity builds the bundle asynchronously from their contents.
		/// </summary>
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			if (binary != null)
			{
				r.m_bundle = new AssetBundle();
			}
			return r;
		}

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			return binary != null ? new AssetBundle() : null;
		}

		/// <summary>
		/// Unity gives the main asset stored in the bundle. Here it is a placeholder named after
		/// the bundle and made through Load.
		/// </summary>
		public Object mainAsset
		{
			get { return Load(name); }
		}

		/// <summary>
		/// This is true for every name here, since any name loads as a placeholder. Unity answers
		/// from what the bundle holds.
		/// </summary>
		public bool Contains(string name)
		{
			return true;
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			type = type ?? typeof(Object);
			string key = name + "|" + type.FullName;
			Object o;
			if (m_loaded.TryGetValue(key, out o) && o)
			{
				return o;
			}
			o = Resources.Placeholder(name, type);
			m_loaded[key] = o;
			return o;
		}

		public T Load<T>(string name) where T : Object
		{
			return Load(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object LoadAsset(string name, Type type)
		{
			return Load(name, type);
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return Load(name, typeof(T)) as T;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.m_asset = Load(name, type);
			return r;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return LoadAsync(name, type);
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return LoadAsync(name, typeof(T));
		}

		// Nothing is read from the file, so there is nothing to list.
		public Object[] LoadAll()
		{
			return new Object[0];
		}

		public Object[] LoadAll(Type type)
		{
			return new Object[0];
		}

		public Object[] LoadAllAssets()
		{
			return new Object[0];
		}

		public Object[] LoadAllAssets(Type type)
		{
			return new Object[0];
		}

		public string[] GetAllAssetNames()
		{
			return new string[0];
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in m_loaded.Values)
				{
					if (o)
					{
						Object.DestroyImmediate(o, true);
					}
				}
			}
			m_loaded.Clear();
			Object.DestroyImmediate(this, true);
		}
	}
}
