// Stand-in for the NGUI widget kit: UIWidget, a sized, coloured rectangle that belongs to a panel.
// Widgets keep their values and draw nothing; their geometry is filled into the panel's draw calls.
using System;
using UnityEngine;

/// <summary>
/// A widget: width and height in pixels around a pivot, a depth that orders it within its panel,
/// and a colour whose alpha is multiplied by the parents' alpha.
/// </summary>
public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	public delegate void OnDimensionsChanged();

	public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols);

	public delegate bool HitCheck(Vector3 worldPos);

	[SerializeField]
	protected Color mColor = Color.white;

	[SerializeField]
	protected Pivot mPivot = Pivot.Center;

	[SerializeField]
	protected int mWidth = 100;

	[SerializeField]
	protected int mHeight = 100;

	[SerializeField]
	protected int mDepth = 0;

	/// <summary>The part of the widget that is drawn: left, bottom, right, top, as 0..1.</summary>
	[SerializeField]
	protected Vector4 mDrawRegion = new Vector4(0f, 0f, 1f, 1f);

	/// <summary>The geometry must be filled again.</summary>
	[NonSerialized]
	protected bool mChanged = true;

	[NonSerialized]
	protected UIPanel mPanel;

	[NonSerialized]
	protected Vector3[] mCorners = new Vector3[4];

	[NonSerialized]
	protected int mAlphaFrameID = -1;

	protected bool mIsVisibleByAlpha = true;
	protected bool mIsInFront = true;

	public OnDimensionsChanged onChange;
	public OnPostFillCallback onPostFill;
	public HitCheck hitCheck;

	public bool autoResizeBoxCollider = false;
	public bool hideIfOffScreen = false;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;
	public bool fillGeometry = true;

	/// <summary>The draw call this widget's geometry went into (set by the panel).</summary>
	[NonSerialized]
	public UIDrawCall drawCall;

	/// <summary>The geometry of the last fill, in the widget's own space.</summary>
	[NonSerialized]
	public BetterList<Vector3> verts = new BetterList<Vector3>();

	[NonSerialized]
	public BetterList<Vector2> uvs = new BetterList<Vector2>();

	[NonSerialized]
	public BetterList<Color32> cols = new BetterList<Color32>();

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				CreatePanel();
			}
			return mPanel;
		}
		set
		{
			mPanel = value;
		}
	}

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				bool alphaChange = (mColor.a != value.a);
				mColor = value;
				Invalidate(alphaChange);
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				Invalidate(true);
			}
		}
	}

	public bool isVisible
	{
		get { return mIsVisibleByAlpha && mIsInFront && finalAlpha > 0.001f && enabled && gameObject != null && gameObject.activeInHierarchy; }
	}

	public bool hasVertices
	{
		get { return verts.size > 0; }
	}

	public Pivot rawPivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value)
			{
				mPivot = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>
	/// Changing the pivot keeps the widget where it is on screen: the transform moves by the
	/// difference of the two pivot points.
	/// </summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value)
			{
				Vector3 before = cachedTransform.TransformPoint(PivotPoint(mPivot));
				mPivot = value;
				Vector3 after = cachedTransform.TransformPoint(PivotPoint(mPivot));
				Transform t = cachedTransform;
				Vector3 pos = t.position;
				float z = t.localPosition.z;
				pos += (before - after);
				t.position = pos;
				pos = t.localPosition;
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				pos.z = z;
				t.localPosition = pos;
				MarkAsChanged();
			}
		}
	}

	/// <summary>Where a pivot lies in the widget's own space while the transform sits at mPivot.</summary>
	Vector3 PivotPoint(Pivot pv)
	{
		Vector2 now = pivotOffset;
		Vector2 other = NGUIMath.GetPivotOffset(pv);
		return new Vector3((other.x - now.x) * mWidth, (other.y - now.y) * mHeight, 0f);
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				if (mPanel != null)
				{
					mPanel.SortWidgets();
					mPanel.SetDirty();
				}
				MarkAsChanged();
			}
		}
	}

	public int raycastDepth
	{
		get
		{
			UIPanel p = panel;
			return (p != null) ? mDepth + p.depth * 1000 : mDepth;
		}
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			int min = minWidth;
			if (value < min)
			{
				value = min;
			}
			if (mWidth != value && keepAspectRatio != AspectRatioSource.BasedOnHeight)
			{
				int h = mHeight;
				if (keepAspectRatio == AspectRatioSource.BasedOnWidth && aspectRatio > 0f)
				{
					h = Mathf.RoundToInt(value / aspectRatio);
				}
				SetDimensions(value, h);
			}
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			int min = minHeight;
			if (value < min)
			{
				value = min;
			}
			if (mHeight != value && keepAspectRatio != AspectRatioSource.BasedOnWidth)
			{
				int w = mWidth;
				if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
				{
					w = Mathf.RoundToInt(value * aspectRatio);
				}
				SetDimensions(w, value);
			}
		}
	}

	public Vector2 localSize
	{
		get
		{
			Vector3[] cr = localCorners;
			return cr[2] - cr[0];
		}
	}

	public Vector3 localCenter
	{
		get
		{
			Vector3[] cr = localCorners;
			return Vector3.Lerp(cr[0], cr[2], 0.5f);
		}
	}

	public Vector3 worldCenter
	{
		get { return cachedTransform.TransformPoint(localCenter); }
	}

	public Vector4 drawRegion
	{
		get { return mDrawRegion; }
		set
		{
			if (mDrawRegion != value)
			{
				mDrawRegion = value;
				if (autoResizeBoxCollider)
				{
					ResizeCollider();
				}
				MarkAsChanged();
			}
		}
	}

	/// <summary>Where the pivot sits in the widget: (0,0) bottom-left, (1,1) top-right.</summary>
	public virtual Vector2 pivotOffset
	{
		get { return NGUIMath.GetPivotOffset(pivot); }
	}

	public virtual int minWidth
	{
		get { return 2; }
	}

	public virtual int minHeight
	{
		get { return 2; }
	}

	/// <summary>The widget's border (left, bottom, right, top) in pixels; sliced sprites have one.</summary>
	public virtual Vector4 border
	{
		get { return Vector4.zero; }
		set { }
	}

	/// <summary>The drawn rectangle in the widget's space: left, bottom, right, top.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector4(
				mDrawRegion.x == 0f ? x0 : Mathf.Lerp(x0, x1, mDrawRegion.x),
				mDrawRegion.y == 0f ? y0 : Mathf.Lerp(y0, y1, mDrawRegion.y),
				mDrawRegion.z == 1f ? x1 : Mathf.Lerp(x0, x1, mDrawRegion.z),
				mDrawRegion.w == 1f ? y1 : Mathf.Lerp(y0, y1, mDrawRegion.w));
		}
	}

	[NonSerialized]
	Material mBaseMaterial;

	[NonSerialized]
	Texture mBaseTexture;

	[NonSerialized]
	Shader mBaseShader;

	/// <summary>The material the widget is drawn with (a bare widget only keeps what it is given).</summary>
	public virtual Material material
	{
		get { return mBaseMaterial; }
		set
		{
			if (mBaseMaterial != value)
			{
				mBaseMaterial = value;
				MarkAsChanged();
			}
		}
	}

	public virtual Texture mainTexture
	{
		get
		{
			if (mBaseTexture != null)
			{
				return mBaseTexture;
			}
			Material mat = material;
			return (mat != null) ? mat.mainTexture : null;
		}
		set
		{
			if (mBaseTexture != value)
			{
				mBaseTexture = value;
				MarkAsChanged();
			}
		}
	}

	public virtual Shader shader
	{
		get
		{
			if (mBaseShader != null)
			{
				return mBaseShader;
			}
			Material mat = material;
			return (mat != null) ? mat.shader : null;
		}
		set
		{
			if (mBaseShader != value)
			{
				mBaseShader = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>Corners in the widget's space: bottom-left, top-left, top-right, bottom-right.</summary>
	public override Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			mCorners[0] = new Vector3(x0, y0);
			mCorners[1] = new Vector3(x0, y1);
			mCorners[2] = new Vector3(x1, y1);
			mCorners[3] = new Vector3(x1, y0);
			return (Vector3[])mCorners.Clone();
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i)
			{
				corners[i] = t.TransformPoint(corners[i]);
			}
			return corners;
		}
	}

	public Collider collider
	{
		get { return GetComponent<Collider>(); }
	}

	/// <summary>The widget's alpha times its parents'.</summary>
	public override float CalculateFinalAlpha(int frameID)
	{
		if (mAlphaFrameID != frameID)
		{
			mAlphaFrameID = frameID;
			UIRect pt = parent;
			float a = mColor.a;
			if (pt != null)
			{
				a *= pt.CalculateFinalAlpha(frameID);
			}
			else
			{
				UIPanel p = panel;
				if (p != null)
				{
					a *= p.CalculateFinalAlpha(frameID);
				}
			}
			finalAlpha = a;
			mIsVisibleByAlpha = (mColor.a > 0.001f);
		}
		return finalAlpha;
	}

	public override void Invalidate(bool includeChildren)
	{
		mChanged = true;
		mAlphaFrameID = -1;
		if (mPanel != null)
		{
			mPanel.SetDirty();
		}
		base.Invalidate(includeChildren);
	}

	/// <summary>The geometry must be made again.</summary>
	public virtual void MarkAsChanged()
	{
		mChanged = true;
		if (mPanel != null && enabled && gameObject != null && gameObject.activeInHierarchy)
		{
			mPanel.SetDirty();
		}
	}

	public void SetDirty()
	{
		MarkAsChanged();
	}

	public void SetDimensions(int w, int h)
	{
		if (w < minWidth)
		{
			w = minWidth;
		}
		if (h < minHeight)
		{
			h = minHeight;
		}
		if (mWidth != w || mHeight != h)
		{
			mWidth = w;
			mHeight = h;
			if (keepAspectRatio != AspectRatioSource.Free && mHeight > 0)
			{
				aspectRatio = (float)mWidth / mHeight;
			}
			MarkAsChanged();
			if (autoResizeBoxCollider)
			{
				ResizeCollider();
			}
			if (onChange != null)
			{
				onChange();
			}
		}
	}

	/// <summary>
	/// Moves and sizes the widget so that its rectangle spans x..x+width and y..y+height in the
	/// parent's space.
	/// </summary>
	public override void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		float fx = Mathf.Lerp(x, x + width, po.x);
		float fy = Mathf.Lerp(y, y + height, po.y);
		int finalWidth = Mathf.FloorToInt(width + 0.5f);
		int finalHeight = Mathf.FloorToInt(height + 0.5f);
		if (po.x == 0.5f)
		{
			finalWidth = ((finalWidth >> 1) << 1);
		}
		if (po.y == 0.5f)
		{
			finalHeight = ((finalHeight >> 1) << 1);
		}
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Floor(fx + 0.5f);
		pos.y = Mathf.Floor(fy + 0.5f);
		t.localPosition = pos;
		SetDimensions(finalWidth, finalHeight);
		if (isAnchored)
		{
			SetAnchorsToCurrent();
		}
	}

	/// <summary>Fits the box collider on this object to the drawn rectangle.</summary>
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null)
		{
			Vector4 dr = drawingDimensions;
			Vector3 center = box.center;
			box.center = new Vector3((dr.x + dr.z) * 0.5f, (dr.y + dr.w) * 0.5f, center.z);
			box.size = new Vector3(dr.z - dr.x, dr.w - dr.y, box.size.z);
		}
	}

	/// <summary>Sizes the widget to its content's natural size (nothing to size for a bare widget).</summary>
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		t.localPosition = pos;
	}

	/// <summary>Puts the widget's quads into the buffers (a bare widget has none).</summary>
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
	}

	/// <summary>Fills the geometry again when it changed; true when it did.</summary>
	public bool UpdateGeometry()
	{
		if (!mChanged)
		{
			return false;
		}
		mChanged = false;
		verts.Clear();
		uvs.Clear();
		cols.Clear();
		if (fillGeometry && isVisible)
		{
			OnFill(verts, uvs, cols);
			if (onPostFill != null)
			{
				onPostFill(this, 0, verts, uvs, cols);
			}
		}
		return true;
	}

	/// <summary>Finds the panel above this widget and joins it.</summary>
	public UIPanel CreatePanel()
	{
		if (mPanel == null && enabled && gameObject != null && gameObject.activeInHierarchy)
		{
			UIPanel p = NGUITools.FindInParents<UIPanel>(cachedTransform);
			if (p != null)
			{
				mParentFound = false;
				p.AddWidget(this);
				mPanel = p;
				mChanged = true;
			}
		}
		return mPanel;
	}

	public void RemoveFromPanel()
	{
		if (mPanel != null)
		{
			mPanel.RemoveWidget(this);
			mPanel = null;
		}
		drawCall = null;
	}

	public override void ParentHasChanged()
	{
		base.ParentHasChanged();
		if (mPanel != null)
		{
			UIPanel p = NGUITools.FindInParents<UIPanel>(cachedTransform);
			if (mPanel != p)
			{
				RemoveFromPanel();
				CreatePanel();
			}
		}
	}

	/// <summary>Sorts by depth, lower first.</summary>
	public static int FullCompareFunc(UIWidget left, UIWidget right)
	{
		int val = PanelCompareFunc(left, right);
		return (val == 0) ? CompareFunc(left, right) : val;
	}

	public static int PanelCompareFunc(UIWidget left, UIWidget right)
	{
		UIPanel lp = left.mPanel;
		UIPanel rp = right.mPanel;
		if (lp == rp)
		{
			return 0;
		}
		if (lp == null)
		{
			return -1;
		}
		if (rp == null)
		{
			return 1;
		}
		return lp.depth.CompareTo(rp.depth);
	}

	public static int CompareFunc(UIWidget left, UIWidget right)
	{
		return left.mDepth.CompareTo(right.mDepth);
	}

	// ---- anchoring ----

	protected override void OnAnchor()
	{
		Transform t = cachedTransform;
		Transform parentTrans = t.parent;
		Vector3 pos = t.localPosition;
		Vector2 pvt = pivotOffset;

		float lt = pos.x - pvt.x * mWidth;
		float rt = lt + mWidth;
		float bt = pos.y - pvt.y * mHeight;
		float tt = bt + mHeight;

		if (leftAnchor.target)
		{
			lt = GetAnchorEdge(leftAnchor, parentTrans, true);
		}
		if (rightAnchor.target)
		{
			rt = GetAnchorEdge(rightAnchor, parentTrans, true);
		}
		if (bottomAnchor.target)
		{
			bt = GetAnchorEdge(bottomAnchor, parentTrans, false);
		}
		if (topAnchor.target)
		{
			tt = GetAnchorEdge(topAnchor, parentTrans, false);
		}

		// Only one edge of an axis anchored: the other keeps the size.
		if (leftAnchor.target && !rightAnchor.target)
		{
			rt = lt + mWidth;
		}
		else if (!leftAnchor.target && rightAnchor.target)
		{
			lt = rt - mWidth;
		}
		if (bottomAnchor.target && !topAnchor.target)
		{
			tt = bt + mHeight;
		}
		else if (!bottomAnchor.target && topAnchor.target)
		{
			bt = tt - mHeight;
		}

		int w = Mathf.FloorToInt(rt - lt + 0.5f);
		int h = Mathf.FloorToInt(tt - bt + 0.5f);
		if (w < minWidth)
		{
			w = minWidth;
		}
		if (h < minHeight)
		{
			h = minHeight;
		}
		Vector3 newPos = new Vector3(Mathf.Lerp(lt, rt, pvt.x), Mathf.Lerp(bt, tt, pvt.y), pos.z);
		newPos.x = Mathf.Round(newPos.x);
		newPos.y = Mathf.Round(newPos.y);
		if (pos != newPos)
		{
			t.localPosition = newPos;
		}
		SetDimensions(w, h);
	}

	// ---- the frame ----

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnInit()
	{
		base.OnInit();
		RemoveFromPanel();
		CreatePanel();
		mChanged = true;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		mChanged = true;
	}

	protected override void OnDisable()
	{
		RemoveFromPanel();
		base.OnDisable();
	}

	protected virtual void OnDestroy()
	{
		RemoveFromPanel();
	}

	protected override void OnStart()
	{
		CreatePanel();
	}

	protected override void OnUpdate()
	{
		if (mPanel == null)
		{
			CreatePanel();
		}
		CalculateFinalAlpha(Time.frameCount);
	}
}
