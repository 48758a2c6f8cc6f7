// Stand-in for the Unity engine: the device (Screen, SystemInfo, QualitySettings) and PlayerPrefs,
// which are kept in a file "playerprefs.json" in the data folder (see Application.dataFolder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		// Stand-in: settable so a test can take another screen size.
		public static int width { get; set; } = 1280;

		public static int height { get; set; } = 720;

		public static float dpi { get; set; } = 320f;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static bool autorotateToPortrait { get; set; }

		public static bool autorotateToPortraitUpsideDown { get; set; }

		public static bool autorotateToLandscapeLeft { get; set; } = true;

		public static bool autorotateToLandscapeRight { get; set; } = true;

		public static bool fullScreen { get; set; } = true;

		public static bool showCursor { get; set; }

		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = width;
				r.height = height;
				r.refreshRate = 60;
				return r;
			}
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// The size changes at once in this stub, whereas Unity applies a resolution switch
			// only after the current frame has finished.
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			// The refresh rate argument is ignored here, so currentResolution keeps reporting 60,
			// unlike Unity.
			SetResolution(width, height, fullscreen);
		}
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class SystemInfo
	{
		private static string s_id;

		internal static void ResetCache()
		{
			s_id = null;
		}

		public static string deviceModel
		{
			// These values are fixed in this stub, where Unity reports the running device; only
			// processorCount reads the host, and deviceUniqueIdentifier is a random id kept in the
			// data folder.
			get { return "Stand-in Device"; }
		}

		public static string deviceName
		{
			get { return "stand-in"; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Handheld; }
		}

		// A fixed id for this data folder, made once and kept in it.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_id == null)
				{
					string file = Path.Combine(Application.dataFolder, "device-id");
					try
					{
						if (File.Exists(file))
						{
							s_id = File.ReadAllText(file).Trim();
						}
						if (string.IsNullOrEmpty(s_id))
						{
							s_id = Guid.NewGuid().ToString("N");
							Directory.CreateDirectory(Application.dataFolder);
							File.WriteAllText(file, s_id);
						}
					}
					catch (IOException)
					{
						s_id = Guid.NewGuid().ToString("N");
					}
				}
				return s_id;
			}
		}

		public static string operatingSystem
		{
			get { return "Android OS 4.4.2 / API-19 (stand-in)"; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static string processorType
		{
			get { return "ARMv7"; }
		}

		public static int systemMemorySize
		{
			get { return 2048; }
		}

		public static int graphicsMemorySize
		{
			get { return 512; }
		}

		public static string graphicsDeviceName
		{
			get { return "Stand-in GPU"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "Stand-in"; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "OpenGL ES 2.0"; }
		}

		public static int graphicsShaderLevel
		{
			get { return 30; }
		}

		public static int maxTextureSize
		{
			get { return 4096; }
		}

		public static bool supportsImageEffects
		{
			get { return true; }
		}

		public static bool supportsRenderTextures
		{
			get { return true; }
		}

		public static bool supportsShadows
		{
			get { return true; }
		}

		public static bool supportsVibration
		{
			get { return true; }
		}

		public static bool supportsGyroscope
		{
			get { return false; }
		}

		public static bool supportsAccelerometer
		{
			get { return true; }
		}

		public static bool supportsLocationService
		{
			get { return false; }
		}

		public static int supportedRenderTargetCount
		{
			get { return 1; }
		}

		public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
		{
			// The format is ignored and every format reports as supported, where Unity checks what
			// the device can do.
			return true;
		}
	}

	public static class QualitySettings
	{
		private static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		private static int s_level = 3;

		public static string[] names
		{
			get { return (string[])s_names.Clone(); }
		}

		public static int GetQualityLevel()
		{
			return s_level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			// applyExpensiveChanges is ignored and only s_level changes, so shadowDistance,
			// pixelLightCount and the other settings keep their values; in Unity they take the
			// chosen level's settings.
			s_level = Math.Max(0, Math.Min(s_names.Length - 1, index));
		}

		public static float shadowDistance { get; set; } = 40f;

		public static int pixelLightCount { get; set; } = 2;

		public static int antiAliasing { get; set; }

		public static int vSyncCount { get; set; } = 1;

		public static int masterTextureLimit { get; set; }

		public static int maximumLODLevel { get; set; }

		public static float lodBias { get; set; } = 1f;
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, JsonElement> s_values;
		private static string s_file;

		// Forgets what was read, so the next call reads the file again (EngineLoop.Reset).
		internal static void ResetCache()
		{
			lock (typeof(PlayerPrefs))
			{
				s_values = null;
			}
		}

		private static string FilePath
		{
			get { return Path.Combine(Application.dataFolder, "playerprefs.json"); }
		}

		private static Dictionary<string, JsonElement> Values
		{
			get
			{
				string file = FilePath;
				if (s_values == null || s_file != file)
				{
					s_file = file;
					s_values = new Dictionary<string, JsonElement>();
					if (File.Exists(file))
					{
						try
						{
							s_values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) ?? s_values;
						}
						catch (JsonException)
						{
							Debug.LogWarning("PlayerPrefs: unreadable file " + file + ", starting empty");
						}
					}
				}
				return s_values;
			}
		}

		private static void Set(string key, object value)
		{
			lock (typeof(PlayerPrefs))
			{
				Values[key] = JsonSerializer.SerializeToElement(value);
				// Every set writes the whole file at once, whereas Unity holds changes in memory
				// until Save is called or the application quits.
				Save();
			}
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (typeof(PlayerPrefs))
			{
				JsonElement e;
				int v;
				if (Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out v))
				{
					return v;
				}
				return defaultValue;
			}
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (typeof(PlayerPrefs))
			{
				JsonElement e;
				if (Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number)
				{
					return (float)e.GetDouble();
				}
				return defaultValue;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (typeof(PlayerPrefs))
			{
				JsonElement e;
				if (Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String)
				{
					return e.GetString();
				}
				return defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (typeof(PlayerPrefs))
			{
				return Values.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (typeof(PlayerPrefs))
			{
				if (Values.Remove(key))
				{
					Save();
				}
			}
		}

		public static void DeleteAll()
		{
			lock (typeof(PlayerPrefs))
			{
				Values.Clear();
				Save();
			}
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
			{
				string file = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, JsonSerializer.Serialize(Values));
			}
		}
	}
}
