// Stand-in for the Unity engine: Application. Every data path lies under one data folder, named by the
// environment variable EARTH_DATA_DIR (default: "earth-data" under the system temp folder).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Paths are folders made on demand under dataFolder, and the platform and product facts are
	/// fixed values.
	/// </summary>
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		XBOX360 = 10,
		PS3 = 9,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42,
		Hungarian = 18
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static void RegisterLogCallback(LogCallback handler)
		{
			logMessageReceived += handler;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback cb = logMessageReceived;
			if (cb != null)
			{
				cb(condition, stackTrace, type);
			}
		}

		// The one folder that holds every data path (EARTH_DATA_DIR, else "earth-data" under the temp folder).
		public static string dataFolder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("EARTH_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Path.GetTempPath(), "earth-data");
				}
				return dir;
			}
		}

		private static string Folder(string name)
		{
			string dir = Path.Combine(dataFolder, name);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		public static string dataPath
		{
			get { return Folder("data"); }
		}

		public static string streamingAssetsPath
		{
			get { return Folder("StreamingAssets"); }
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineLoop.QuitRequested = true;
		}

		public static void CancelQuit()
		{
			EngineLoop.QuitRequested = false;
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isMobilePlatform
		{
			get { return true; }
		}

		public static bool isFocused
		{
			get { return true; }
		}

		public static bool genuine
		{
			get { return true; }
		}

		public static bool genuineCheckAvailable
		{
			get { return false; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		/// <summary>
		/// Always Android, and isMobilePlatform is always true, whatever the host; Unity reports
		/// the platform it is running on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static string version
		{
			get { return "1.0"; }
		}

		public static string bundleIdentifier
		{
			get { return "earth"; }
		}

		public static string productName
		{
			get { return "Earth"; }
		}

		public static string companyName
		{
			get { return ""; }
		}

		public static string unityVersion
		{
			get { return "4.6.0"; }
		}

		/// <summary>
		/// Only eight languages are told apart and all others give English; Unity reports the
		/// device language from the full list.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
				case "ja":
					return SystemLanguage.Japanese;
				case "zh":
					return SystemLanguage.Chinese;
				case "ko":
					return SystemLanguage.Korean;
				case "fr":
					return SystemLanguage.French;
				case "de":
					return SystemLanguage.German;
				case "es":
					return SystemLanguage.Spanish;
				case "it":
					return SystemLanguage.Italian;
				case "ru":
					return SystemLanguage.Russian;
				default:
					return SystemLanguage.English;
				}
			}
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		/// <summary>
		/// Only logs the URL; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static int loadedLevel
		{
			get { return 0; }
		}

		public static string loadedLevelName
		{
			get { return "Main"; }
		}

		public static bool isLoadingLevel
		{
			get { return false; }
		}

		// One scene only: loading a level keeps the objects as they are (all of them outlive loads here).
		// The one scene is loaded again at the end of the frame (EngineLoop.LevelLoader builds it).
		public static void LoadLevel(int index)
		{
			EngineLoop.s_levelLoadRequested = true;
		}

		public static void LoadLevel(string name)
		{
			EngineLoop.s_levelLoadRequested = true;
		}
	}
}
