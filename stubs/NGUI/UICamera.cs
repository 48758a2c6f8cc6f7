// Stand-in for the NGUI widget kit: UICamera, the event system of the UI. It reads the stand-in
// engine's mouse and touches, finds the box collider under the pointer (the one of the deepest
// widget) and sends the UI messages (OnHover, OnPress, OnClick, OnDoubleClick, OnDragStart,
// OnDrag, OnDragEnd, OnSelect) to it, as well as to the static event delegates.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each frame, only the first enabled instance in the depth-sorted list does any work. It reads
/// touches if there are any, or the left mouse button otherwise. It hit-tests the pointer, then
/// passes press, drag, release and click through ProcessTouch, which updates that pointer's record
/// and calls both the static delegates and Notify. NGUI casts physics rays to find the hit object;
/// this stub scans box colliders instead. It also reads no keyboard, controller, scroll wheel or
/// tooltip input.
/// </summary>
public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public enum EventType
	{
		World_3D,
		UI_3D,
		World_2D,
		UI_2D,
	}

	/// <summary>One pointer: the mouse or a finger.</summary>
	public class MouseOrTouch
	{
		public KeyCode key = KeyCode.None;
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime = 0f;
		public float clickTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;
		public int ignoreDelta = 0;

		public float deltaTime
		{
			get { return RealTime.time - pressTime; }
		}

		/// <summary>Whether the pointer is over a UI object.</summary>
		public bool isOverUI
		{
			get { return current != null && current != fallThrough && NGUITools.FindInParents<UIRoot>(current) != null; }
		}
	}

	public delegate void MoveDelegate(Vector2 delta);
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);
	public delegate void KeyCodeDelegate(GameObject go, KeyCode key);
	public delegate void OnSchemeChange();
	public delegate void OnCustomInput();

	/// <summary>Every enabled UI camera, highest camera depth first.</summary>
	public static List<UICamera> list = new List<UICamera>();

	public static VoidDelegate onClick;
	public static VoidDelegate onDoubleClick;
	public static BoolDelegate onHover;
	public static BoolDelegate onPress;
	public static BoolDelegate onSelect;
	public static FloatDelegate onScroll;
	public static VectorDelegate onDrag;
	public static VoidDelegate onDragStart;
	public static ObjectDelegate onDragOver;
	public static ObjectDelegate onDragOut;
	public static VoidDelegate onDragEnd;
	public static ObjectDelegate onDrop;
	public static KeyCodeDelegate onKey;
	public static BoolDelegate onTooltip;
	public static MoveDelegate onMouseMove;
	public static OnSchemeChange onSchemeChange;
	public static OnCustomInput onCustomInput;

	/// <summary>The object that gets the events that hit nothing.</summary>
	public static GameObject fallThrough;

	/// <summary>An object that gets a copy of every event.</summary>
	public static GameObject genericEventHandler;

	public static MouseOrTouch currentTouch = null;
	public static int currentTouchID = -100;
	public static Camera currentCamera = null;
	public static KeyCode currentKey = KeyCode.None;
	public static ControlScheme currentScheme = ControlScheme.Mouse;
	public static RaycastHit lastHit;
	public static Vector3 lastWorldPosition = Vector3.zero;
	public static Vector2 lastTouchPosition = Vector2.zero;
	public static Vector2 lastEventPosition = Vector2.zero;
	public static bool isDragging = false;
	public static bool inputHasFocus = false;
	public static GameObject hoveredObject;
	public static GameObject controllerNavigationObject;

	static GameObject mSelected;
	static MouseOrTouch mMouse = new MouseOrTouch();
	static Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
	static List<int> mTouchIDs = new List<int>();
	static int mNotifying = 0;

	public EventType eventType = EventType.UI_3D;
	public bool eventsGoToColliders = false;
	public LayerMask eventReceiverMask = -1;
	public bool debug = false;
	public bool useMouse = true;
	public bool useTouch = true;
	public bool allowMultiTouch = true;
	public bool useKeyboard = true;
	public bool useController = true;
	public bool stickyTooltip = true;
	public float tooltipDelay = 1f;
	public float mouseDragThreshold = 4f;
	public float mouseClickThreshold = 10f;
	public float touchDragThreshold = 40f;
	public float touchClickThreshold = 40f;
	public float rangeDistance = -1f;
	public string scrollAxisName = "Mouse ScrollWheel";
	public string verticalAxisName = "Vertical";
	public string horizontalAxisName = "Horizontal";
	public KeyCode submitKey0 = KeyCode.Return;
	public KeyCode cancelKey0 = KeyCode.Escape;

	Camera mCam;

	/// <summary>The first enabled UI camera: the one that handles the events.</summary>
	public static UICamera eventHandler
	{
		get
		{
			for (int i = 0; i < list.Count; ++i)
			{
				UICamera cam = list[i];
				if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy)
				{
					return cam;
				}
			}
			return null;
		}
	}

	public static Camera mainCamera
	{
		get
		{
			UICamera mouse = eventHandler;
			return (mouse != null) ? mouse.cachedCamera : null;
		}
	}

	/// <summary>The selected object: it gets OnSelect(false) when another is selected.</summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value)
			{
				return;
			}
			if (mSelected != null)
			{
				Notify(mSelected, "OnSelect", false);
				if (onSelect != null)
				{
					onSelect(mSelected, false);
				}
			}
			mSelected = value;
			if (mSelected != null)
			{
				Notify(mSelected, "OnSelect", true);
				if (onSelect != null)
				{
					onSelect(mSelected, true);
				}
			}
		}
	}

	/// <summary>The number of pointers held down.</summary>
	public static int touchCount
	{
		get
		{
			int count = 0;
			foreach (MouseOrTouch t in mTouches.Values)
			{
				if (t.pressed != null)
				{
					++count;
				}
			}
			if (mMouse.pressed != null)
			{
				++count;
			}
			return count;
		}
	}

	public static int dragCount
	{
		get
		{
			int count = 0;
			foreach (MouseOrTouch t in mTouches.Values)
			{
				if (t.dragged != null)
				{
					++count;
				}
			}
			if (mMouse.dragged != null)
			{
				++count;
			}
			return count;
		}
	}

	public static bool isOverUI
	{
		get
		{
			if (currentTouch != null)
			{
				return currentTouch.isOverUI;
			}
			return mMouse.isOverUI;
		}
	}

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null)
			{
				mCam = GetComponent<Camera>();
			}
			return mCam;
		}
	}

	public Camera camera
	{
		get { return cachedCamera; }
	}

	public bool usesHarmonization
	{
		get { return eventType == EventType.UI_2D || eventType == EventType.UI_3D; }
	}

	/// <summary>The record of a touch by its finger id (-1 is the mouse), made when there is none.</summary>
	public static MouseOrTouch GetTouch(int id)
	{
		if (id < 0)
		{
			return mMouse;
		}
		MouseOrTouch touch;
		if (!mTouches.TryGetValue(id, out touch))
		{
			touch = new MouseOrTouch();
			touch.pressTime = RealTime.time;
			touch.touchBegan = true;
			mTouches.Add(id, touch);
		}
		return touch;
	}

	public static void RemoveTouch(int id)
	{
		mTouches.Remove(id);
	}

	/// <summary>
	/// The button is ignored: every button gives the one mouse record, which only the left button
	/// drives, whereas NGUI keeps a separate record for each of the three mouse buttons.
	/// </summary>
	public static MouseOrTouch GetMouse(int button)
	{
		return mMouse;
	}

	/// <summary>
	/// Sends the message to the object (when it is active), and a copy to the generic event
	/// handler.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (mNotifying > 10)
		{
			return;
		}
		if (go != null && go.activeInHierarchy)
		{
			++mNotifying;
			try
			{
				go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
				if (genericEventHandler != null && genericEventHandler != go)
				{
					genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
				}
			}
			finally
			{
				--mNotifying;
			}
		}
	}

	public static bool IsPressed(GameObject go)
	{
		if (mMouse.pressed == go)
		{
			return true;
		}
		foreach (MouseOrTouch t in mTouches.Values)
		{
			if (t.pressed == go)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The object under a screen point: among the enabled box colliders on the camera's layers,
	/// the one whose rectangle holds the point, preferring the deepest widget.
	/// </summary>
	public static bool Raycast(Vector3 inPos)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			UICamera cam = list[i];
			if (cam == null || !cam.enabled || !cam.gameObject.activeInHierarchy)
			{
				continue;
			}
			Camera c = cam.cachedCamera;
			if (c == null)
			{
				continue;
			}
			GameObject go = cam.HitTest(inPos);
			if (go != null)
			{
				currentCamera = c;
				hoveredObject = go;
				return true;
			}
		}
		hoveredObject = null;
		return false;
	}

	/// <summary>
	/// No ray is cast here, unlike NGUI, which uses physics raycasts. Every BoxCollider in the
	/// scene is tested by whether the point, brought into the box's space, falls within its x and y
	/// extent, with z ignored. lastHit only gets the point and a distance of 0, with no collider.
	/// </summary>
	GameObject HitTest(Vector3 screenPos)
	{
		Camera c = cachedCamera;
		int mask = c.cullingMask & (int)eventReceiverMask;
		Vector3 world = c.ScreenToWorldPoint(screenPos);
		BoxCollider[] boxes = FindObjectsOfType<BoxCollider>();
		GameObject best = null;
		int bestDepth = int.MinValue;
		for (int i = 0; i < boxes.Length; ++i)
		{
			BoxCollider box = boxes[i];
			if (box == null || !box.enabled)
			{
				continue;
			}
			GameObject go = box.gameObject;
			if (go == null || !go.activeInHierarchy || (mask & (1 << go.layer)) == 0)
			{
				continue;
			}
			Vector3 local = box.transform.InverseTransformPoint(world);
			Vector3 min = box.center - box.size * 0.5f;
			Vector3 max = box.center + box.size * 0.5f;
			if (local.x < min.x || local.x > max.x || local.y < min.y || local.y > max.y)
			{
				continue;
			}
			UIWidget w = go.GetComponent<UIWidget>();
			int depth = (w != null) ? w.raycastDepth : int.MinValue + 1;
			if (best == null || depth > bestDepth)
			{
				best = go;
				bestDepth = depth;
				RaycastHit hit = new RaycastHit();
				hit.point = world;
				hit.distance = 0f;
				lastHit = hit;
				lastWorldPosition = world;
			}
		}
		return best;
	}

	// ---- the frame ----

	protected virtual void Awake()
	{
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
			list.Sort((a, b) => (b.cachedCamera != null ? b.cachedCamera.depth : 0f).CompareTo(a.cachedCamera != null ? a.cachedCamera.depth : 0f));
		}
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>
	/// Only left-button mouse and touch input are handled. useKeyboard, useController, the axis and
	/// key names, tooltipDelay and rangeDistance are not read in this stub, as they are in NGUI.
	/// </summary>
	protected virtual void Update()
	{
		if (eventHandler != this)
		{
			return;
		}
		currentCamera = cachedCamera;
		if (useTouch && Input.touchCount > 0)
		{
			ProcessTouches();
		}
		else if (useMouse)
		{
			ProcessMouse();
		}
		currentTouch = null;
		currentTouchID = -100;
	}

	void ProcessMouse()
	{
		currentScheme = ControlScheme.Mouse;
		Vector2 pos = Input.mousePosition;
		mMouse.delta = pos - mMouse.pos;
		mMouse.pos = pos;
		lastTouchPosition = pos;
		bool pressed = Input.GetMouseButtonDown(0);
		bool unpressed = Input.GetMouseButtonUp(0);
		bool held = Input.GetMouseButton(0);
		bool moved = mMouse.delta.sqrMagnitude > 0.001f;

		if (moved && onMouseMove != null)
		{
			onMouseMove(mMouse.delta);
		}

		if (pressed || moved || mMouse.current == null)
		{
			Raycast(pos);
			mMouse.current = hoveredObject != null ? hoveredObject : fallThrough;
		}

		// Hover follows the pointer while no button is held.
		if (!held && !unpressed && mMouse.last != mMouse.current)
		{
			currentTouch = mMouse;
			currentTouchID = -1;
			if (mMouse.last != null)
			{
				Notify(mMouse.last, "OnHover", false);
				if (onHover != null)
				{
					onHover(mMouse.last, false);
				}
			}
			if (mMouse.current != null)
			{
				Notify(mMouse.current, "OnHover", true);
				if (onHover != null)
				{
					onHover(mMouse.current, true);
				}
			}
			mMouse.last = mMouse.current;
		}

		currentTouch = mMouse;
		currentTouchID = -1;
		ProcessTouch(pressed, unpressed, mouseDragThreshold, mouseClickThreshold);
	}

	void ProcessTouches()
	{
		currentScheme = ControlScheme.Touch;
		Touch[] touches = Input.touches;
		for (int i = 0; i < touches.Length; ++i)
		{
			Touch touch = touches[i];
			int id = allowMultiTouch ? touch.fingerId : 1;
			if (!allowMultiTouch && touch.fingerId != touches[0].fingerId)
			{
				continue;
			}
			MouseOrTouch t = GetTouch(id);
			bool pressed = (touch.phase == TouchPhase.Began) || t.touchBegan;
			bool unpressed = (touch.phase == TouchPhase.Canceled) || (touch.phase == TouchPhase.Ended);
			t.touchBegan = false;
			t.delta = pressed ? Vector2.zero : touch.position - t.pos;
			t.pos = touch.position;
			lastTouchPosition = t.pos;
			Raycast(t.pos);
			t.current = hoveredObject != null ? hoveredObject : fallThrough;
			currentTouch = t;
			currentTouchID = id;
			ProcessTouch(pressed, unpressed, touchDragThreshold, touchClickThreshold);
			if (unpressed)
			{
				RemoveTouch(id);
			}
			t.last = null;
		}
	}

	/// <summary>Press, drag, release and click of the current pointer.</summary>
	void ProcessTouch(bool pressed, bool unpressed, float dragThreshold, float clickThreshold)
	{
		MouseOrTouch t = currentTouch;
		lastEventPosition = t.pos;

		if (pressed)
		{
			t.pressStarted = true;
			t.dragStarted = false;
			t.pressed = t.current;
			t.dragged = t.current;
			t.pressedCam = currentCamera;
			t.clickNotification = ClickNotification.BasedOnDelta;
			t.totalDelta = Vector2.zero;
			t.pressTime = RealTime.time;
			isDragging = false;
			if (onPress != null)
			{
				onPress(t.pressed, true);
			}
			Notify(t.pressed, "OnPress", true);
			if (t.pressed != mSelected)
			{
				selectedObject = t.pressed;
			}
		}
		else if (t.pressed != null && (t.delta.sqrMagnitude != 0f || t.dragStarted))
		{
			t.totalDelta += t.delta;
			float mag = t.totalDelta.sqrMagnitude;
			if (!t.dragStarted && mag > dragThreshold * dragThreshold)
			{
				t.dragStarted = true;
				isDragging = true;
				if (onDragStart != null)
				{
					onDragStart(t.dragged);
				}
				Notify(t.dragged, "OnDragStart", null);
			}
			if (t.dragStarted && t.delta.sqrMagnitude != 0f)
			{
				isDragging = true;
				if (onDrag != null)
				{
					onDrag(t.dragged, t.delta);
				}
				Notify(t.dragged, "OnDrag", t.delta);
				if (t.clickNotification == ClickNotification.BasedOnDelta && mag > clickThreshold * clickThreshold)
				{
					t.clickNotification = ClickNotification.None;
				}
			}
		}

		// This stub never sends OnDragOver, OnDragOut or OnDrop, nor calls their delegates, while
		// NGUI sends them as a drag crosses objects and is released over them.
		if (unpressed)
		{
			t.pressStarted = false;
			if (t.pressed != null)
			{
				if (t.dragStarted)
				{
					if (onDragEnd != null)
					{
						onDragEnd(t.dragged);
					}
					Notify(t.dragged, "OnDragEnd", null);
				}
				if (onPress != null)
				{
					onPress(t.pressed, false);
				}
				Notify(t.pressed, "OnPress", false);

				if (t.pressed == t.current && t.clickNotification != ClickNotification.None)
				{
					float time = RealTime.time;
					if (onClick != null)
					{
						onClick(t.pressed);
					}
					Notify(t.pressed, "OnClick", null);
					if (t.clickTime + 0.35f > time)
					{
						if (onDoubleClick != null)
						{
							onDoubleClick(t.pressed);
						}
						Notify(t.pressed, "OnDoubleClick", null);
					}
					t.clickTime = time;
				}
			}
			t.dragStarted = false;
			t.pressed = null;
			t.dragged = null;
			isDragging = false;
		}
	}
}
