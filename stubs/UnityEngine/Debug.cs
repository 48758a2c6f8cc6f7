// Stand-in for the Unity engine: Debug writes the log to the console; the drawing helpers draw nothing.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		/// <summary>
		/// Always false in this stub, whereas Unity gives true in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild
		{
			get { return false; }
		}

		public static bool developerConsoleVisible { get; set; }

		internal static void Write(LogType type, string message, string stackTrace)
		{
			string line;
			switch (type)
			{
			case LogType.Warning:
				line = "Warning: " + message;
				break;
			case LogType.Error:
			case LogType.Assert:
				line = "Error: " + message;
				break;
			case LogType.Exception:
				line = "Exception: " + message;
				break;
			default:
				line = message;
				break;
			}
			Console.Out.WriteLine(line);
			Application.RaiseLog(message, stackTrace, type);
		}

		private static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(LogType.Log, Text(message), "");
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogFormat(Object context, string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, Text(message), "");
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, Text(message), "");
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.ToString());
			Console.Out.WriteLine(exception.StackTrace);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Write(LogType.Assert, "Assertion failed", "");
			}
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				Write(LogType.Assert, Text(message), "");
			}
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				Write(LogType.Assert, message, "");
			}
		}

		/// <summary>
		/// An empty body in this stub, whereas Unity pauses the editor's play mode when this is
		/// called.
		/// </summary>
		public static void Break()
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
		{
		}
	}
}
