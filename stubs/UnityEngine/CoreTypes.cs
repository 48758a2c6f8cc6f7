// Stand-in for the Unity engine: small engine types (flags, options, exceptions, attributes, ScriptableObject, TextAsset).
using System;
using System.Text;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}

		public UnityException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException()
		{
		}

		public MissingReferenceException(string message) : base(message)
		{
		}
	}

	public class MissingComponentException : Exception
	{
		public MissingComponentException()
		{
		}

		public MissingComponentException(string message) : base(message)
		{
		}
	}

	// ---- attributes (the editor reads them; here they only mark) ----

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	public abstract class PropertyAttribute : Attribute
	{
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip)
		{
			this.tooltip = tooltip;
		}
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;

		public SpaceAttribute()
		{
			height = 8f;
		}

		public SpaceAttribute(float height)
		{
			this.height = height;
		}
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class MultilineAttribute : PropertyAttribute
	{
		public readonly int lines;

		public MultilineAttribute()
		{
			lines = 3;
		}

		public MultilineAttribute(int lines)
		{
			this.lines = lines;
		}
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class TextAreaAttribute : PropertyAttribute
	{
		public readonly int minLines;
		public readonly int maxLines;

		public TextAreaAttribute()
		{
			minLines = 3;
			maxLines = 3;
		}

		public TextAreaAttribute(int minLines, int maxLines)
		{
			this.minLines = minLines;
			this.maxLines = maxLines;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
			componentMenu = menuName;
		}

		public AddComponentMenu(string menuName, int order)
		{
			componentMenu = menuName;
			componentOrder = order;
		}

		public string componentMenu { get; private set; }

		public int componentOrder { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;

		public ContextMenu(string itemName)
		{
			menuItem = itemName;
		}

		/// <summary>
		/// isValidateFunction is ignored in this stub and nothing records it, whereas Unity keeps
		/// it in the attribute's validate field so the editor can tell a validation method from the
		/// menu command itself.
		/// </summary>
		public ContextMenu(string itemName, bool isValidateFunction)
		{
			menuItem = itemName;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ImageEffectOpaque : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ImageEffectTransformsToLDR : Attribute
	{
	}

	/// <summary>
	/// This stub has only the parameterless form; Unity also offers a constructor that takes a
	/// RuntimeInitializeLoadType and exposes it through the loadType property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
	}

	// ---- ScriptableObject, TextAsset ----

	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
		}

		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className);
				if (t != null)
				{
					return CreateInstance(t);
				}
			}
			return null;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			EngineLoop.RegisterObject(so);
			MonoScriptCalls.Call(so, "Awake");
			MonoScriptCalls.Call(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public void SetDirty()
		{
		}
	}

	// Calls a lifecycle method by name on an object that is not a MonoBehaviour (a ScriptableObject).
	internal static class MonoScriptCalls
	{
		internal static void Call(object target, string name)
		{
			System.Reflection.MethodInfo m = EngineLoop.FindMethod(target.GetType(), name);
			if (m == null || m.GetParameters().Length != 0)
			{
				return;
			}
			try
			{
				m.Invoke(target, null);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}
	}

	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		public TextAsset() : this(new byte[0])
		{
		}

		// Stand-in only: a text asset holding these bytes (what Resources reads from a data file).
		public TextAsset(byte[] bytes)
		{
			m_bytes = bytes ?? new byte[0];
		}

		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? ""))
		{
		}

		public byte[] bytes
		{
			get { return (byte[])m_bytes.Clone(); }
		}

		public string text
		{
			get
			{
				int start = 0;
				if (m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF)
				{
					start = 3;
				}
				return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
