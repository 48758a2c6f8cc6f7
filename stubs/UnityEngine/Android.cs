// Stand-in for the Unity engine: the Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI).
// There is no Java VM: a call answers the default value of its type (a blank AndroidJavaObject where
// one is asked for, so chained calls go on). android.os.StatFs answers from this machine's disk.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Java bridge types that reach no Java VM, unlike Unity's: JNI helpers answer zero, and void
	/// calls and field writes do nothing.
	/// </summary>
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}

		public AndroidJavaException(string message, string javaStackTrace) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		private readonly string m_className;
		private readonly object[] m_args;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className ?? "";
			m_args = args ?? new object[0];
		}

		internal string ClassName
		{
			get { return m_className; }
		}

		public void Dispose()
		{
		}

		public IntPtr GetRawObject()
		{
			return IntPtr.Zero;
		}

		public IntPtr GetRawClass()
		{
			return IntPtr.Zero;
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			object known = Known(methodName);
			if (known is ReturnType)
			{
				return (ReturnType)known;
			}
			return Blank<ReturnType>();
		}

		public void CallStatic(string methodName, params object[] args)
		{
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Blank<ReturnType>();
		}

		public FieldType Get<FieldType>(string fieldName)
		{
			return Blank<FieldType>();
		}

		public void Set<FieldType>(string fieldName, FieldType val)
		{
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Blank<FieldType>();
		}

		public void SetStatic<FieldType>(string fieldName, FieldType val)
		{
		}

		internal static T Blank<T>()
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject("java.lang.Object");
			}
			return default(T);
		}

		// The few Java calls answered for real.
		private object Known(string methodName)
		{
			// Only a StatFs made with a path answers: block size is a fixed 4096, not the disk's,
			// int counts stop at int.MaxValue, and a path DriveInfo rejects gives null, so Call
			// returns the blank value.
			if (m_className == "android.os.StatFs" && m_args.Length > 0)
			{
				long free;
				long total;
				try
				{
					DriveInfo d = new DriveInfo(Path.GetFullPath(m_args[0].ToString()));
					free = d.AvailableFreeSpace;
					total = d.TotalSize;
				}
				catch (Exception)
				{
					return null;
				}
				const int blockSize = 4096;
				switch (methodName)
				{
				case "getBlockSize":
					return blockSize;
				case "getAvailableBlocks":
					return (int)Math.Min(int.MaxValue, free / blockSize);
				case "getBlockCount":
					return (int)Math.Min(int.MaxValue, total / blockSize);
				case "getBlockSizeLong":
					return (long)blockSize;
				case "getAvailableBlocksLong":
					return free / blockSize;
				case "getAvailableBytes":
					return free;
				}
			}
			return null;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}

		public static int DetachCurrentThread()
		{
			return 0;
		}

		public static int PushLocalFrame(int capacity)
		{
			return 0;
		}

		public static IntPtr PopLocalFrame(IntPtr ptr)
		{
			return IntPtr.Zero;
		}

		public static IntPtr FindClass(string name)
		{
			return IntPtr.Zero;
		}

		public static IntPtr ExceptionOccurred()
		{
			return IntPtr.Zero;
		}

		public static void ExceptionClear()
		{
		}
	}

	public delegate void AndroidJavaRunnable();

	public class AndroidJavaProxy
	{
		public readonly string javaInterface;

		public AndroidJavaProxy(string javaInterface)
		{
			this.javaInterface = javaInterface;
		}
	}
}
