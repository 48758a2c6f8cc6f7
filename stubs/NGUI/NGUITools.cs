// Stand-in for the NGUI widget kit: NGUITools, helpers for game objects, components and widgets.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	/// <summary>The screen size in pixels.</summary>
	public static Vector2 screenSize
	{
		get { return new Vector2(Screen.width, Screen.height); }
	}

	/// <summary>The component of that type on the object, added when it has none.</summary>
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		return comp;
	}

	/// <summary>The nearest component of that type on the object or above it.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		return FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	public static bool IsChild(Transform parent, Transform child)
	{
		if (parent == null || child == null)
		{
			return false;
		}
		for (Transform t = child; t != null; t = t.parent)
		{
			if (t == parent)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>The colour with its alpha multiplied into red, green and blue.</summary>
	public static Color ApplyPMA(Color c)
	{
		if (c.a != 1f)
		{
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		return c;
	}

	/// <summary>Destroys now when the game is not running (no frame to wait for), else at the end of the frame.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null)
		{
			return;
		}
		if (Application.isPlaying)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				go.transform.parent = null;
			}
			Object.Destroy(obj);
		}
		else
		{
			Object.DestroyImmediate(obj);
		}
	}

	public static void DestroyImmediate(Object obj)
	{
		DestroyImmediate(obj, false);
	}

	public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
	{
		if (obj != null)
		{
			Object.DestroyImmediate(obj, allowDestroyingAssets);
		}
	}

	/// <summary>A new empty child of parent, on the parent's layer, with an identity transform.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		return AddChild(parent, true);
	}

	public static GameObject AddChild(GameObject parent, bool undo)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>A copy of the prefab as a child of parent, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	/// <summary>A new widget under go, drawn above the widgets already there.</summary>
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		T widget = AddChild<T>(go);
		widget.width = 100;
		widget.height = 100;
		widget.depth = depth;
		return widget;
	}

	/// <summary>One more than the highest widget depth under go.</summary>
	public static int CalculateNextDepth(GameObject go)
	{
		if (go == null)
		{
			return 0;
		}
		int depth = -1;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; ++i)
		{
			depth = Mathf.Max(depth, widgets[i].depth);
		}
		return depth + 1;
	}

	public static int CalculateNextDepth(GameObject go, bool ignoreChildrenWithColliders)
	{
		return CalculateNextDepth(go);
	}

	/// <summary>Moves every widget (or, for panels, the panels) under go by the given depth.</summary>
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null)
		{
			return 0;
		}
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null)
		{
			UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
			for (int i = 0; i < panels.Length; ++i)
			{
				panels[i].depth = panels[i].depth + adjustment;
			}
			return 1;
		}
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		for (int i = 0; i < widgets.Length; ++i)
		{
			widgets[i].depth = widgets[i].depth + adjustment;
		}
		return 2;
	}

	public static void SetActive(GameObject go, bool state)
	{
		SetActive(go, state, true);
	}

	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		if (go == null)
		{
			return;
		}
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			t.GetChild(i).gameObject.SetActive(state);
		}
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>Puts go and everything under it on the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		if (go == null)
		{
			return;
		}
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			SetLayer(t.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>Tells the rectangles under go that their parents changed.</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		UIRect[] rects = go.GetComponentsInChildren<UIRect>();
		for (int i = 0; i < rects.Length; ++i)
		{
			rects[i].ParentHasChanged();
		}
	}

	/// <summary>The camera that draws the layer: a UI camera first, then any camera.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int layerMask = 1 << layer;
		for (int i = 0; i < UICamera.list.Count; ++i)
		{
			UICamera uc = UICamera.list[i];
			Camera cam = (uc != null) ? uc.cachedCamera : null;
			if (cam != null && (cam.cullingMask & layerMask) != 0)
			{
				return cam;
			}
		}
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & layerMask) != 0)
		{
			return main;
		}
		Camera[] cameras = Object.FindObjectsOfType<Camera>();
		for (int i = 0; i < cameras.Length; ++i)
		{
			Camera cam = cameras[i];
			if (cam != null && cam.enabled && (cam.cullingMask & layerMask) != 0)
			{
				return cam;
			}
		}
		return null;
	}

	/// <summary>The path of names from the root down to obj, e.g. "UI/Panel/Label".</summary>
	public static string GetHierarchy(GameObject obj)
	{
		if (obj == null)
		{
			return "";
		}
		string path = obj.name;
		for (Transform t = obj.transform.parent; t != null; t = t.parent)
		{
			path = t.name + "/" + path;
		}
		return path;
	}

	public static string GetTypeName<T>()
	{
		return typeof(T).Name;
	}

	public static string GetTypeName(Object obj)
	{
		return (obj != null) ? obj.GetType().Name : "Null";
	}

	/// <summary>Sends the message to every enabled behaviour under the UI roots.</summary>
	public static void Broadcast(string funcName)
	{
		Broadcast(funcName, null);
	}

	public static void Broadcast(string funcName, object param)
	{
		List<UIRoot> roots = UIRoot.list;
		for (int i = 0; i < roots.Count; ++i)
		{
			if (roots[i] != null)
			{
				roots[i].BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>Sizes every widget under go to its content's natural size.</summary>
	public static void MakePixelPerfect(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null)
		{
			w.MakePixelPerfect();
		}
		for (int i = 0; i < t.childCount; ++i)
		{
			MakePixelPerfect(t.GetChild(i));
		}
	}
}
