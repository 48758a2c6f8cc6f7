// Stand-in for the NGUI widget kit: UIRect, the base of widgets and panels, a rectangle whose
// edges can be anchored to other rectangles or transforms.
using System;
using UnityEngine;

/// <summary>
/// A rectangle in its parent's space. Each edge may follow a target: the edge sits at
/// <c>relative</c> (0 = the target's left/bottom side, 1 = its right/top side) plus
/// <c>absolute</c> pixels. When the anchors are applied is set by <see cref="updateAnchors"/>.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		[NonSerialized]
		public UIRect rect;

		[NonSerialized]
		public Camera targetCam;

		public AnchorPoint()
		{
		}

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		/// <summary>
		/// Picks 0, 0.5 or 1 for relative, whichever side of the target the edge is nearest to,
		/// and keeps the distance in absolute. abs0..abs2 are the edge's distances to the three.
		/// </summary>
		public void SetToNearest(float abs0, float abs1, float abs2)
		{
			SetToNearest(0f, 0.5f, 1f, abs0, abs1, abs2);
		}

		public void SetToNearest(float rel0, float rel1, float rel2, float abs0, float abs1, float abs2)
		{
			float a0 = Mathf.Abs(abs0);
			float a1 = Mathf.Abs(abs1);
			float a2 = Mathf.Abs(abs2);
			if (a0 < a1 && a0 < a2)
			{
				Set(rel0, abs0);
			}
			else if (a1 < a0 && a1 < a2)
			{
				Set(rel1, abs1);
			}
			else
			{
				Set(rel2, abs2);
			}
		}

		/// <summary>The target's sides (left, top, right, bottom) in relativeTo's space.</summary>
		public Vector3[] GetSides(Transform relativeTo)
		{
			if (target != null)
			{
				if (rect != null)
				{
					return rect.GetSides(relativeTo);
				}
				UIRect r = target.GetComponent<UIRect>();
				if (r != null)
				{
					return r.GetSides(relativeTo);
				}
			}
			return null;
		}
	}

	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart,
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	/// <summary>The alpha this rectangle is drawn with: its own times its parents'.</summary>
	[NonSerialized]
	public float finalAlpha = 1f;

	protected GameObject mGo;
	protected Transform mTrans;
	protected UIRoot mRoot;
	protected UIRect mParent;
	protected bool mRootSet = false;
	protected bool mParentFound = false;
	protected bool mStarted = false;
	protected bool mAnchorsCached = false;
	protected bool mUpdateAnchors = true;
	protected int mUpdateFrame = -1;

	protected static Vector3[] mSides = new Vector3[4];

	public GameObject cachedGameObject
	{
		get
		{
			if (mGo == null)
			{
				mGo = gameObject;
			}
			return mGo;
		}
	}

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

	public Camera anchorCamera
	{
		get { return NGUITools.FindCameraForLayer(cachedGameObject.layer); }
	}

	public bool isFullyAnchored
	{
		get { return leftAnchor.target && rightAnchor.target && topAnchor.target && bottomAnchor.target; }
	}

	public virtual bool isAnchoredHorizontally
	{
		get { return leftAnchor.target || rightAnchor.target; }
	}

	public virtual bool isAnchoredVertically
	{
		get { return bottomAnchor.target || topAnchor.target; }
	}

	public virtual bool canBeAnchored
	{
		get { return true; }
	}

	/// <summary>The nearest rectangle above this one.</summary>
	public UIRect parent
	{
		get
		{
			if (!mParentFound)
			{
				mParentFound = true;
				Transform p = cachedTransform.parent;
				mParent = (p != null) ? NGUITools.FindInParents<UIRect>(p) : null;
			}
			return mParent;
		}
	}

	public UIRoot root
	{
		get
		{
			if (!mRootSet)
			{
				mRootSet = true;
				mRoot = NGUITools.FindInParents<UIRoot>(cachedTransform);
			}
			return mRoot;
		}
	}

	public bool isAnchored
	{
		get
		{
			return (leftAnchor.target || rightAnchor.target || topAnchor.target || bottomAnchor.target) && canBeAnchored;
		}
	}

	public abstract float alpha { get; set; }

	public abstract float CalculateFinalAlpha(int frameID);

	public abstract Vector3[] localCorners { get; }

	public abstract Vector3[] worldCorners { get; }

	/// <summary>Moves and sizes the rectangle: x, y are its left and bottom edges.</summary>
	public abstract void SetRect(float x, float y, float width, float height);

	/// <summary>Makes the alpha (and, when asked, the children's) be worked out again.</summary>
	public virtual void Invalidate(bool includeChildren)
	{
		mUpdateFrame = -1;
		if (includeChildren)
		{
			UIRect[] rects = GetComponentsInChildren<UIRect>(true);
			for (int i = 0; i < rects.Length; ++i)
			{
				if (rects[i] != this)
				{
					rects[i].Invalidate(false);
				}
			}
		}
	}

	/// <summary>The sides (left, top, right, bottom: the middles of the edges) in relativeTo's space.</summary>
	public virtual Vector3[] GetSides(Transform relativeTo)
	{
		Vector3[] corners = worldCorners;
		mSides[0] = Vector3.Lerp(corners[0], corners[1], 0.5f);
		mSides[1] = Vector3.Lerp(corners[1], corners[2], 0.5f);
		mSides[2] = Vector3.Lerp(corners[2], corners[3], 0.5f);
		mSides[3] = Vector3.Lerp(corners[3], corners[0], 0.5f);
		if (relativeTo != null)
		{
			for (int i = 0; i < 4; ++i)
			{
				mSides[i] = relativeTo.InverseTransformPoint(mSides[i]);
			}
		}
		return (Vector3[])mSides.Clone();
	}

	/// <summary>A point of the target in relativeTo's space, where the target has no rectangle.</summary>
	protected Vector3 GetLocalPos(AnchorPoint ac, Transform relativeTo)
	{
		if (ac.target == null)
		{
			return Vector3.zero;
		}
		Vector3 pos = ac.target.position;
		return (relativeTo != null) ? relativeTo.InverseTransformPoint(pos) : pos;
	}

	/// <summary>The parent changed: forget what was looked up from it.</summary>
	public virtual void ParentHasChanged()
	{
		mParentFound = false;
		mRootSet = false;
		mAnchorsCached = false;
	}

	/// <summary>Looks the anchor targets' rectangles up again.</summary>
	public void ResetAnchors()
	{
		mAnchorsCached = true;
		leftAnchor.rect = leftAnchor.target ? leftAnchor.target.GetComponent<UIRect>() : null;
		bottomAnchor.rect = bottomAnchor.target ? bottomAnchor.target.GetComponent<UIRect>() : null;
		rightAnchor.rect = rightAnchor.target ? rightAnchor.target.GetComponent<UIRect>() : null;
		topAnchor.rect = topAnchor.target ? topAnchor.target.GetComponent<UIRect>() : null;
		Camera cam = anchorCamera;
		leftAnchor.targetCam = cam;
		bottomAnchor.targetCam = cam;
		rightAnchor.targetCam = cam;
		topAnchor.targetCam = cam;
		OnAnchorsReset();
	}

	protected virtual void OnAnchorsReset()
	{
	}

	public void ResetAndUpdateAnchors()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	/// <summary>Puts the anchored edges where their targets say.</summary>
	public void UpdateAnchors()
	{
		if (!mAnchorsCached)
		{
			ResetAnchors();
		}
		if (isAnchored)
		{
			OnAnchor();
		}
		mUpdateAnchors = false;
	}

	/// <summary>Applies the anchors to the rectangle.</summary>
	protected virtual void OnAnchor()
	{
	}

	/// <summary>Anchors every edge to the target at its present distance (none when t is null).</summary>
	public void SetAnchor(Transform t)
	{
		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;
		ResetAnchors();
		if (t != null)
		{
			SetAnchorsToCurrent();
		}
		UpdateAnchors();
	}

	public void SetAnchor(GameObject go)
	{
		SetAnchor(go != null ? go.transform : null);
	}

	/// <summary>Anchors every edge to go's same edge with the given pixel offsets.</summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = (go != null) ? go.transform : null;
		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;
		leftAnchor.relative = 0f;
		rightAnchor.relative = 1f;
		bottomAnchor.relative = 0f;
		topAnchor.relative = 1f;
		leftAnchor.absolute = left;
		rightAnchor.absolute = right;
		bottomAnchor.absolute = bottom;
		topAnchor.absolute = top;
		ResetAnchors();
		UpdateAnchors();
	}

	/// <summary>Keeps each anchored edge where it is now: absolute is set from the present distance.</summary>
	protected void SetAnchorsToCurrent()
	{
		Transform parentTrans = cachedTransform.parent;
		Vector3[] mine = GetSides(parentTrans);
		SetEdgeToCurrent(leftAnchor, mine[0].x, parentTrans, true);
		SetEdgeToCurrent(rightAnchor, mine[2].x, parentTrans, true);
		SetEdgeToCurrent(bottomAnchor, mine[3].y, parentTrans, false);
		SetEdgeToCurrent(topAnchor, mine[1].y, parentTrans, false);
	}

	void SetEdgeToCurrent(AnchorPoint ac, float edge, Transform parentTrans, bool horizontal)
	{
		if (!ac.target)
		{
			return;
		}
		Vector3[] sides = ac.GetSides(parentTrans);
		if (sides != null)
		{
			float lo = horizontal ? sides[0].x : sides[3].y;
			float hi = horizontal ? sides[2].x : sides[1].y;
			float mid = Mathf.Lerp(lo, hi, 0.5f);
			ac.SetToNearest(edge - lo, edge - mid, edge - hi);
		}
		else
		{
			Vector3 p = GetLocalPos(ac, parentTrans);
			ac.Set(0f, horizontal ? edge - p.x : edge - p.y);
		}
	}

	/// <summary>Where an anchored edge goes, in the parent's space.</summary>
	protected float GetAnchorEdge(AnchorPoint ac, Transform parentTrans, bool horizontal)
	{
		Vector3[] sides = ac.GetSides(parentTrans);
		if (sides != null)
		{
			float lo = horizontal ? sides[0].x : sides[3].y;
			float hi = horizontal ? sides[2].x : sides[1].y;
			return Mathf.Lerp(lo, hi, ac.relative) + ac.absolute;
		}
		Vector3 p = GetLocalPos(ac, parentTrans);
		return (horizontal ? p.x : p.y) + ac.absolute;
	}

	// ---- the frame ----

	protected virtual void Awake()
	{
		mStarted = false;
		mGo = gameObject;
		mTrans = transform;
	}

	protected virtual void OnEnable()
	{
		mUpdateFrame = -1;
		if (updateAnchors == AnchorUpdate.OnEnable)
		{
			mAnchorsCached = false;
			mUpdateAnchors = true;
		}
		if (mStarted)
		{
			OnInit();
		}
		mUpdateFrame = -1;
	}

	protected virtual void OnInit()
	{
		mParentFound = false;
		mRootSet = false;
	}

	protected virtual void OnDisable()
	{
	}

	protected void Start()
	{
		mStarted = true;
		OnInit();
		OnStart();
	}

	public void Update()
	{
		if (!mAnchorsCached)
		{
			ResetAnchors();
		}
		int frame = Time.frameCount;
		if (mUpdateFrame != frame)
		{
			if (updateAnchors == AnchorUpdate.OnUpdate || mUpdateAnchors)
			{
				mUpdateFrame = frame;
				UpdateAnchors();
			}
			OnUpdate();
		}
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}
}
