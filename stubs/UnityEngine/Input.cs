// Stand-in for the Unity engine: Input, touches, keys and the location service. No device feeds it:
// nothing is pressed unless a test or the host sets it through the stand-in's Set* calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum LocationServiceStatus
	{
		Stopped = 0,
		Initializing = 1,
		Running = 2,
		Failed = 3
	}

	public struct LocationInfo
	{
		public float latitude { get; set; }
		public float longitude { get; set; }
		public float altitude { get; set; }
		public float horizontalAccuracy { get; set; }
		public float verticalAccuracy { get; set; }
		public double timestamp { get; set; }
	}

	// No location device: the user has not enabled it, and starting it fails.
	public class LocationService
	{
		/// <summary>
		/// Always false here, unlike Unity, which reports whether the user has turned on location
		/// services on the device.
		/// </summary>
		public bool isEnabledByUser
		{
			get { return false; }
		}

		public LocationServiceStatus status { get; private set; }

		public LocationInfo lastData
		{
			get { return default(LocationInfo); }
		}

		public void Start()
		{
			// Every overload goes straight to Failed and ignores the accuracy and distance
			// arguments, so no fix is ever reported; in Unity, Start moves the service to
			// Initializing and then to Running once the device answers.
			status = LocationServiceStatus.Failed;
		}

		public void Start(float desiredAccuracyInMeters)
		{
			Start();
		}

		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
		{
			Start();
		}

		public void Stop()
		{
			status = LocationServiceStatus.Stopped;
		}
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		FaceUp = 5,
		FaceDown = 6
	}

	public static class Input
	{
		private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_keysLast = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_keysPrev = new HashSet<KeyCode>();
		private static Touch[] s_touches = new Touch[0];
		private static LocationService s_location = new LocationService();

		// Called at the start of each frame: keys pressed/released since the last frame become "down"/"up" for this one.
		internal static void BeginFrame()
		{
			s_keysPrev.Clear();
			s_keysPrev.UnionWith(s_keysLast);
			s_keysLast.Clear();
			s_keysLast.UnionWith(s_keys);
		}

		internal static void ResetInput()
		{
			s_keys.Clear();
			s_keysLast.Clear();
			s_keysPrev.Clear();
			s_touches = new Touch[0];
			s_location = new LocationService();
			mousePosition = Vector3.zero;
			acceleration = Vector3.zero;
		}

		// Stand-in only: holds a key (or mouse button, KeyCode.Mouse0..) down or lets it go, from the next frame.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				s_keys.Add(key);
			}
			else
			{
				s_keys.Remove(key);
			}
		}

		// Stand-in only: the touches the next frames report.
		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches ?? new Touch[0];
		}

		public static bool GetKey(KeyCode key)
		{
			return s_keysLast.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_keysLast.Contains(key) && !s_keysPrev.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !s_keysLast.Contains(key) && s_keysPrev.Contains(key);
		}

		public static bool GetKey(string name)
		{
			// Key names are never reported as held here, even for a key set through SetKey; Unity
			// maps the name to a key and reads it.
			return false;
		}

		public static bool GetKeyDown(string name)
		{
			return false;
		}

		public static bool GetKeyUp(string name)
		{
			return false;
		}

		public static bool GetButton(string buttonName)
		{
			// Every Input Manager button reads false and every axis reads 0 here, for any name;
			// Unity reads the configured axes and throws when a name is not set up.
			return false;
		}

		public static bool GetButtonDown(string buttonName)
		{
			return false;
		}

		public static bool GetButtonUp(string buttonName)
		{
			return false;
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return 0f;
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static bool anyKey
		{
			get { return s_keysLast.Count > 0; }
		}

		public static bool anyKeyDown
		{
			get
			{
				foreach (KeyCode k in s_keysLast)
				{
					if (!s_keysPrev.Contains(k))
					{
						return true;
					}
				}
				return false;
			}
		}

		// Stand-in: settable so a test can point the mouse.
		public static Vector3 mousePosition { get; set; }

		public static Vector2 mouseScrollDelta
		{
			// No scroll wheel and no mouse are ever reported here, whatever the host machine has;
			// Unity reports the real device.
			get { return Vector2.zero; }
		}

		public static bool mousePresent
		{
			get { return false; }
		}

		public static int touchCount
		{
			get { return s_touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_touches.Clone(); }
		}

		public static bool multiTouchEnabled { get; set; } = true;

		public static bool touchSupported
		{
			get { return true; }
		}

		public static bool simulateMouseWithTouches { get; set; } = true;

		public static LocationService location
		{
			get { return s_location; }
		}

		// Stand-in: settable so a test can tilt the device.
		public static Vector3 acceleration { get; set; }

		public static DeviceOrientation deviceOrientation
		{
			// Fixed at LandscapeLeft here, however acceleration is set; Unity reads the device's
			// sensors.
			get { return DeviceOrientation.LandscapeLeft; }
		}

		public static string inputString
		{
			// Always empty here, even while keys are set; Unity gives the characters typed during
			// the frame.
			get { return ""; }
		}

		public static string compositionString
		{
			get { return ""; }
		}

		public static bool imeIsSelected
		{
			get { return false; }
		}

		/// <summary>
		/// Does nothing here; in Unity it returns all axes and buttons to zero for one frame.
		/// </summary>
		public static void ResetInputAxes()
		{
		}
	}

	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3
	}

	public enum FullScreenMovieScalingMode
	{
		None = 0,
		AspectFit = 1,
		AspectFill = 2,
		Fill = 3
	}

	// No movie player: a movie "plays" and ends at once.
	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path)
		{
			Debug.Log("Handheld.PlayFullScreenMovie: " + path);
			return true;
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor)
		{
			return PlayFullScreenMovie(path);
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return PlayFullScreenMovie(path);
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			return PlayFullScreenMovie(path);
		}

		/// <summary>
		/// Does nothing here; Unity vibrates the device.
		/// </summary>
		public static void Vibrate()
		{
		}

		public static void StartActivityIndicator()
		{
		}

		public static void StopActivityIndicator()
		{
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7
	}

	// No on-screen keyboard: one opens and reports itself done with the text it was given.
	public class TouchScreenKeyboard
	{
		public static bool visible
		{
			// Stays false even after Open, unlike Unity, where an opened keyboard is shown on
			// screen.
			get { return false; }
		}

		public static bool hideInput { get; set; }

		public static bool isSupported
		{
			get { return true; }
		}

		public string text { get; set; }

		public bool active { get; set; }

		public bool done
		{
			get { return true; }
		}

		public bool wasCanceled
		{
			get { return false; }
		}

		public static TouchScreenKeyboard Open(string text)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text;
			return k;
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
		{
			return Open(text);
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection)
		{
			return Open(text);
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline)
		{
			return Open(text);
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
		{
			return Open(text);
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return Open(text);
		}
	}
}
