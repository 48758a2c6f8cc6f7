// Stand-in for the NGUI widget kit: UIProgressBar, a value from 0 to 1 shown by how much of a
// foreground widget is drawn and where a thumb sits on the background.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	public delegate void OnDragFinished();

	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	public OnDragFinished onDragFinished;

	public Transform thumb;

	[SerializeField]
	protected UIWidget mBG;

	[SerializeField]
	protected UIWidget mFG;

	[SerializeField]
	protected float mValue = 1f;

	[SerializeField]
	protected FillDirection mFill = FillDirection.LeftToRight;

	protected Transform mTrans;
	protected bool mIsDirty = false;
	protected Camera mCam;
	protected float mOffset = 0f;

	/// <summary>0 for a smooth bar; otherwise the number of values it snaps to.</summary>
	public int numberOfSteps = 0;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null)
			{
				mCam = NGUITools.FindCameraForLayer(gameObject.layer);
			}
			return mCam;
		}
	}

	public UIWidget foregroundWidget
	{
		get { return mFG; }
		set
		{
			if (mFG != value)
			{
				mFG = value;
				mIsDirty = true;
			}
		}
	}

	public UIWidget backgroundWidget
	{
		get { return mBG; }
		set
		{
			if (mBG != value)
			{
				mBG = value;
				mIsDirty = true;
			}
		}
	}

	public FillDirection fillDirection
	{
		get { return mFill; }
		set
		{
			if (mFill != value)
			{
				mFill = value;
				ForceUpdate();
			}
		}
	}

	/// <summary>The value, snapped to the steps when there are some.</summary>
	public float value
	{
		get
		{
			if (numberOfSteps > 1)
			{
				return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			}
			return mValue;
		}
		set
		{
			Set(value, true);
		}
	}

	/// <summary>The alpha of the bar's widgets (foreground, background and thumb).</summary>
	public float alpha
	{
		get
		{
			if (mFG != null)
			{
				return mFG.alpha;
			}
			if (mBG != null)
			{
				return mBG.alpha;
			}
			return 1f;
		}
		set
		{
			if (mFG != null)
			{
				mFG.alpha = value;
				BoxCollider col = mFG.GetComponent<BoxCollider>();
				if (col != null)
				{
					col.enabled = mFG.alpha > 0.001f;
				}
			}
			if (mBG != null)
			{
				mBG.alpha = value;
				BoxCollider col = mBG.GetComponent<BoxCollider>();
				if (col != null)
				{
					col.enabled = mBG.alpha > 0.001f;
				}
			}
			if (thumb != null)
			{
				UIWidget w = thumb.GetComponent<UIWidget>();
				if (w != null)
				{
					w.alpha = value;
					BoxCollider col = w.GetComponent<BoxCollider>();
					if (col != null)
					{
						col.enabled = w.alpha > 0.001f;
					}
				}
			}
		}
	}

	protected bool isHorizontal
	{
		get { return mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft; }
	}

	protected bool isInverted
	{
		get { return mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom; }
	}

	/// <summary>Sets the value; onChange runs (with current set to this bar) when it changed.</summary>
	protected void Set(float val, bool notify)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val)
		{
			return;
		}
		float before = value;
		mValue = val;
		if (before == value)
		{
			return;
		}
		ForceUpdate();
		if (notify && NGUITools.GetActive(this) && EventDelegate.IsValid(onChange))
		{
			UIProgressBar prev = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = prev;
			}
		}
	}

	/// <summary>Shows the value: the drawn part of the foreground, and the thumb's place.</summary>
	public virtual void ForceUpdate()
	{
		mIsDirty = false;
		float v = value;
		if (mFG != null)
		{
			switch (mFill)
			{
			case FillDirection.LeftToRight:
				mFG.drawRegion = new Vector4(0f, 0f, v, 1f);
				break;
			case FillDirection.RightToLeft:
				mFG.drawRegion = new Vector4(1f - v, 0f, 1f, 1f);
				break;
			case FillDirection.BottomToTop:
				mFG.drawRegion = new Vector4(0f, 0f, 1f, v);
				break;
			case FillDirection.TopToBottom:
				mFG.drawRegion = new Vector4(0f, 1f - v, 1f, 1f);
				break;
			}
		}
		if (thumb != null && (mFG != null || mBG != null))
		{
			UIWidget w = (mBG != null) ? mBG : mFG;
			Vector3[] corners = w.worldCorners;
			Vector3 start, end;
			if (isHorizontal)
			{
				start = Vector3.Lerp(corners[0], corners[1], 0.5f);
				end = Vector3.Lerp(corners[2], corners[3], 0.5f);
			}
			else
			{
				start = Vector3.Lerp(corners[0], corners[3], 0.5f);
				end = Vector3.Lerp(corners[1], corners[2], 0.5f);
			}
			thumb.position = Vector3.Lerp(start, end, isInverted ? 1f - v : v);
		}
	}

	/// <summary>The value at a screen point, measured along the background (or the foreground).</summary>
	protected float ScreenToValue(Vector2 screenPos)
	{
		UIWidget w = (mBG != null) ? mBG : mFG;
		Camera cam = (UICamera.currentCamera != null) ? UICamera.currentCamera : cachedCamera;
		if (w == null || cam == null)
		{
			return value;
		}
		Vector3 world = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0f));
		Vector3 local = w.cachedTransform.InverseTransformPoint(world);
		Vector3[] corners = w.localCorners;
		float v;
		if (isHorizontal)
		{
			float len = corners[2].x - corners[0].x;
			v = (len != 0f) ? (local.x - corners[0].x) / len : 0f;
		}
		else
		{
			float len = corners[1].y - corners[0].y;
			v = (len != 0f) ? (local.y - corners[0].y) / len : 0f;
		}
		return isInverted ? 1f - v : v;
	}

	protected virtual void Start()
	{
		ForceUpdate();
	}

	protected virtual void Update()
	{
		if (mIsDirty)
		{
			ForceUpdate();
		}
	}
}
