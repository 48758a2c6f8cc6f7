// Stand-in for the NGUI widget kit: UIRoot, the top of a UI. It scales the UI so that its height
// in UI pixels follows the scaling style, whatever the screen's pixel size.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scales the UI so that activeHeight UI pixels span the screen's height, following the scaling
/// style and constraint, and keeps a list of enabled roots for broadcasts. This stub never reads
/// adjustByDPI or shrinkPortraitUI, whereas NGUI's UIRoot uses them in activeHeight to adjust the
/// height by screen DPI and to shrink the UI on a portrait screen.
/// </summary>
public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public enum Constraint
	{
		Fit,
		Fill,
		FitWidth,
		FitHeight,
	}

	/// <summary>Every enabled root.</summary>
	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth = false;
	public bool fitHeight = true;
	public bool adjustByDPI = false;
	public bool shrinkPortraitUI = false;

	Transform mTrans;

	public Constraint constraint
	{
		get
		{
			if (fitWidth)
			{
				return fitHeight ? Constraint.Fit : Constraint.FitWidth;
			}
			return fitHeight ? Constraint.FitHeight : Constraint.Fill;
		}
	}

	public Scaling activeScaling
	{
		get
		{
			if (scalingStyle == Scaling.ConstrainedOnMobiles)
			{
				return (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) ? Scaling.Constrained : Scaling.Flexible;
			}
			return scalingStyle;
		}
	}

	/// <summary>The UI's height in UI pixels.</summary>
	public int activeHeight
	{
		get
		{
			Scaling scaling = activeScaling;
			int screenW = Mathf.Max(2, Screen.width);
			int screenH = Mathf.Max(2, Screen.height);
			if (scaling == Scaling.Flexible)
			{
				if (screenH < minimumHeight)
				{
					return minimumHeight;
				}
				if (screenH > maximumHeight)
				{
					return maximumHeight;
				}
				return screenH;
			}
			float aspect = (float)screenW / screenH;
			float manualAspect = (float)manualWidth / manualHeight;
			switch (constraint)
			{
			case Constraint.FitWidth:
				return Mathf.RoundToInt(manualWidth / aspect);
			case Constraint.Fit:
				return (aspect > manualAspect) ? manualHeight : Mathf.RoundToInt(manualWidth / aspect);
			case Constraint.Fill:
				return (aspect > manualAspect) ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
			default:
				return manualHeight;
			}
		}
	}

	/// <summary>UI pixels per screen pixel.</summary>
	public float pixelSizeAdjustment
	{
		get
		{
			int height = Mathf.RoundToInt(Screen.height);
			return (height < 2) ? 1f : GetPixelSizeAdjustment(height);
		}
	}

	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (activeScaling == Scaling.Constrained)
		{
			return (float)activeHeight / height;
		}
		if (height < minimumHeight)
		{
			return (float)minimumHeight / height;
		}
		if (height > maximumHeight)
		{
			return (float)maximumHeight / height;
		}
		return 1f;
	}

	/// <summary>UI pixels per screen pixel for the root above go (1 without one).</summary>
	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = (go != null) ? NGUITools.FindInParents<UIRoot>(go) : null;
		return (root != null) ? root.pixelSizeAdjustment : 1f;
	}

	/// <summary>Scales the root so that activeHeight UI pixels fill the screen's height (2 world units).</summary>
	public void UpdateScale()
	{
		UpdateScale(true);
	}

	public void UpdateScale(bool updateAnchors)
	{
		if (mTrans == null)
		{
			mTrans = transform;
		}
		float calcActiveHeight = activeHeight;
		if (calcActiveHeight > 0f)
		{
			float size = 2f / calcActiveHeight;
			Vector3 ls = mTrans.localScale;
			if (!(Mathf.Abs(ls.x - size) <= float.Epsilon) || !(Mathf.Abs(ls.y - size) <= float.Epsilon) || !(Mathf.Abs(ls.z - size) <= float.Epsilon))
			{
				mTrans.localScale = new Vector3(size, size, size);
				if (updateAnchors)
				{
					BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public static void Broadcast(string funcName)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			UIRoot root = list[i];
			if (root != null)
			{
				root.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public static void Broadcast(string funcName, object param)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			UIRoot root = list[i];
			if (root != null)
			{
				root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	protected virtual void Awake()
	{
		mTrans = transform;
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
		}
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	protected virtual void Start()
	{
		UpdateScale(false);
	}

	void Update()
	{
		UpdateScale();
	}
}
