// Stand-in for the NGUI widget kit: UIPanel, the owner of a set of widgets. It orders them,
// gathers their geometry into draw calls and may clip them to a region. Nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public enum RenderQueue
	{
		Automatic,
		StartAt,
		Explicit,
	}

	public delegate void OnGeometryUpdated();

	public delegate void OnClippingMoved(UIPanel panel);

	/// <summary>Every enabled panel, lowest depth first.</summary>
	public static List<UIPanel> list = new List<UIPanel>();

	public OnGeometryUpdated onGeometryUpdated;
	public OnClippingMoved onClipMove;

	public bool showInPanelTool = true;
	/// <summary>
	/// generateNormals, widgetsAreStatic, cullWhileDragging, alwaysOnScreen and anchorOffset are
	/// never read in this stub, while NGUI acts on each of them when it builds, culls or places the
	/// panel's content.
	/// </summary>
	public bool generateNormals = false;
	public bool widgetsAreStatic = false;
	public bool cullWhileDragging = true;
	public bool alwaysOnScreen = false;
	public bool anchorOffset = false;
	public bool softBorderPadding = true;

	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;

	[NonSerialized]
	public List<UIWidget> widgets = new List<UIWidget>();

	[NonSerialized]
	public List<UIDrawCall> drawCalls = new List<UIDrawCall>();

	[SerializeField]
	float mAlpha = 1f;

	[SerializeField]
	UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;

	/// <summary>Centre x, y and size z, w of the clip region.</summary>
	[SerializeField]
	Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);

	[SerializeField]
	Vector2 mClipSoftness = new Vector2(4f, 4f);

	[SerializeField]
	Vector2 mClipOffset = Vector2.zero;

	[SerializeField]
	int mDepth = 0;

	[SerializeField]
	int mSortingOrder = 0;

	bool mRebuild = false;
	bool mResized = false;
	bool mSortWidgets = false;
	int mAlphaFrameID = -1;
	int mUpdateCount = 0;

	public static int nextUnusedDepth
	{
		get
		{
			int highest = int.MinValue;
			for (int i = 0; i < list.Count; ++i)
			{
				highest = Mathf.Max(highest, list[i].depth);
			}
			return (highest == int.MinValue) ? 0 : highest + 1;
		}
	}

	public override bool canBeAnchored
	{
		get { return mClipping != UIDrawCall.Clipping.None; }
	}

	public override float alpha
	{
		get { return mAlpha; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mAlpha != val)
			{
				mAlphaFrameID = -1;
				mResized = true;
				mAlpha = val;
				SetDirty();
				Invalidate(true);
			}
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				list.Sort(CompareFunc);
				SetDirty();
			}
		}
	}

	public int sortingOrder
	{
		get { return mSortingOrder; }
		set
		{
			if (mSortingOrder != value)
			{
				mSortingOrder = value;
				for (int i = 0; i < drawCalls.Count; ++i)
				{
					drawCalls[i].sortingOrder = value;
				}
			}
		}
	}

	public float width
	{
		get { return GetViewSize().x; }
	}

	public float height
	{
		get { return GetViewSize().y; }
	}

	/// <summary>
	/// Always false in this stub; NGUI works the half-pixel offset out from the platform it runs
	/// on.
	/// </summary>
	public bool halfPixelOffset
	{
		get { return false; }
	}

	/// <summary>
	/// Always true in this stub; NGUI answers from the panel's camera, true only when that camera
	/// is orthographic.
	/// </summary>
	public bool usedForUI
	{
		get { return true; }
	}

	public int clipCount
	{
		get
		{
			int count = 0;
			for (UIPanel p = this; p != null; p = p.parentPanel)
			{
				if (p.mClipping == UIDrawCall.Clipping.SoftClip || p.mClipping == UIDrawCall.Clipping.TextureMask)
				{
					++count;
				}
			}
			return count;
		}
	}

	public UIPanel parentPanel
	{
		get
		{
			Transform p = cachedTransform.parent;
			return (p != null) ? NGUITools.FindInParents<UIPanel>(p) : null;
		}
	}

	public bool hasClipping
	{
		get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; }
	}

	public bool hasCumulativeClipping
	{
		get { return clipCount != 0; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set
		{
			if (mClipping != value)
			{
				mResized = true;
				mClipping = value;
				SetDirty();
			}
		}
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set
		{
			if (mClipSoftness != value)
			{
				mClipSoftness = value;
			}
		}
	}

	/// <summary>Moves the clip region (scroll views move it against the transform).</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (Mathf.Abs(mClipOffset.x - value.x) > 0.001f || Mathf.Abs(mClipOffset.y - value.y) > 0.001f)
			{
				mClipOffset = value;
				if (onClipMove != null)
				{
					onClipMove(this);
				}
			}
		}
	}

	/// <summary>The clip region before the offset: centre x, y, size z, w.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set
		{
			if (Mathf.Abs(mClipRange.x - value.x) > 0.001f || Mathf.Abs(mClipRange.y - value.y) > 0.001f
				|| Mathf.Abs(mClipRange.z - value.z) > 0.001f || Mathf.Abs(mClipRange.w - value.w) > 0.001f)
			{
				mResized = true;
				mClipRange = value;
				SetDirty();
				if (onClipMove != null)
				{
					onClipMove(this);
				}
			}
		}
	}

	/// <summary>
	/// The region the panel shows, in its own space: centre x, y and size z, w. Without clipping it
	/// is the screen, in UI pixels, around the panel.
	/// </summary>
	public Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = GetViewSize();
			if (mClipping != UIDrawCall.Clipping.None)
			{
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
			}
			return new Vector4(0f, 0f, size.x, size.y);
		}
	}

	public Vector4 clipRange
	{
		get { return baseClipRegion; }
		set { baseClipRegion = value; }
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - 0.5f * cr.z;
			float y0 = cr.y - 0.5f * cr.w;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			return new Vector3[]
			{
				new Vector3(x0, y0),
				new Vector3(x0, y1),
				new Vector3(x1, y1),
				new Vector3(x1, y0),
			};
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

	public static int CompareFunc(UIPanel a, UIPanel b)
	{
		if (a != b && a != null && b != null)
		{
			if (a.mDepth < b.mDepth)
			{
				return -1;
			}
			if (a.mDepth > b.mDepth)
			{
				return 1;
			}
			return (a.GetInstanceID() < b.GetInstanceID()) ? -1 : 1;
		}
		return 0;
	}

	/// <summary>The nearest panel at or above the transform.</summary>
	public static UIPanel Find(Transform trans)
	{
		return Find(trans, false, -1);
	}

	public static UIPanel Find(Transform trans, bool createIfMissing)
	{
		return Find(trans, createIfMissing, -1);
	}

	/// <summary>
	/// The layer is ignored here, and a missing panel is only added to the topmost transform; NGUI
	/// instead builds a new UI root with its own camera on that layer.
	/// </summary>
	public static UIPanel Find(Transform trans, bool createIfMissing, int layer)
	{
		UIPanel panel = (trans != null) ? NGUITools.FindInParents<UIPanel>(trans) : null;
		if (panel == null && createIfMissing && trans != null)
		{
			Transform top = trans;
			while (top.parent != null)
			{
				top = top.parent;
			}
			panel = top.gameObject.AddComponent<UIPanel>();
		}
		return panel;
	}

	public override float CalculateFinalAlpha(int frameID)
	{
		if (mAlphaFrameID != frameID)
		{
			mAlphaFrameID = frameID;
			UIRect pt = parent;
			finalAlpha = (pt != null) ? pt.CalculateFinalAlpha(frameID) * mAlpha : mAlpha;
		}
		return finalAlpha;
	}

	public override void Invalidate(bool includeChildren)
	{
		mAlphaFrameID = -1;
		base.Invalidate(includeChildren);
	}

	/// <summary>The size of the region the panel shows: the clip size, or the screen in UI pixels.</summary>
	public Vector2 GetViewSize()
	{
		if (mClipping != UIDrawCall.Clipping.None)
		{
			return new Vector2(mClipRange.z, mClipRange.w);
		}
		return NGUITools.screenSize * UIRoot.GetPixelSizeAdjustment(cachedGameObject);
	}

	public Vector2 GetWindowSize()
	{
		return GetViewSize();
	}

	/// <summary>Makes the clip region span x..x+width, y..y+height.</summary>
	public override void SetRect(float x, float y, float width, float height)
	{
		int finalWidth = Mathf.FloorToInt(width + 0.5f);
		int finalHeight = Mathf.FloorToInt(height + 0.5f);
		finalWidth = ((finalWidth >> 1) << 1);
		finalHeight = ((finalHeight >> 1) << 1);
		Vector4 cr = mClipRange;
		cr.x = Mathf.Round(x + width * 0.5f) - mClipOffset.x;
		cr.y = Mathf.Round(y + height * 0.5f) - mClipOffset.y;
		cr.z = finalWidth;
		cr.w = finalHeight;
		baseClipRegion = cr;
		if (isAnchored)
		{
			SetAnchorsToCurrent();
		}
	}

	protected override void OnAnchor()
	{
		if (mClipping == UIDrawCall.Clipping.None)
		{
			return;
		}
		Transform parentTrans = cachedTransform.parent;
		Vector3 pos = cachedTransform.localPosition;
		Vector4 cr = finalClipRegion;
		float lt = pos.x + cr.x - cr.z * 0.5f;
		float rt = lt + cr.z;
		float bt = pos.y + cr.y - cr.w * 0.5f;
		float tt = bt + cr.w;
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
		SetRect(lt - pos.x, bt - pos.y, rt - lt, tt - bt);
	}

	/// <summary>Whether a world-space rectangle (four corners) overlaps the shown region.</summary>
	public bool IsVisible(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		if (mClipping == UIDrawCall.Clipping.None || mClipping == UIDrawCall.Clipping.ConstrainButDontClip)
		{
			return true;
		}
		Transform t = cachedTransform;
		a = t.InverseTransformPoint(a);
		b = t.InverseTransformPoint(b);
		c = t.InverseTransformPoint(c);
		d = t.InverseTransformPoint(d);
		Vector4 cr = finalClipRegion;
		float x0 = cr.x - cr.z * 0.5f;
		float x1 = cr.x + cr.z * 0.5f;
		float y0 = cr.y - cr.w * 0.5f;
		float y1 = cr.y + cr.w * 0.5f;
		float minX = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x));
		float maxX = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
		float minY = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y));
		float maxY = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
		return !(maxX < x0 || maxY < y0 || minX > x1 || minY > y1);
	}

	public bool IsVisible(Vector3 worldPos)
	{
		return IsVisible(worldPos, worldPos, worldPos, worldPos);
	}

	public bool IsVisible(UIWidget w)
	{
		if (w == null)
		{
			return false;
		}
		Vector3[] corners = w.worldCorners;
		return IsVisible(corners[0], corners[1], corners[2], corners[3]);
	}

	public bool Affects(UIWidget w)
	{
		if (w == null)
		{
			return false;
		}
		UIPanel expected = w.panel;
		for (UIPanel p = this; p != null; p = p.parentPanel)
		{
			if (p == expected)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// How far content spanning min..max (in the panel's space) must move to sit inside the shown
	/// region (less the soft border). Content larger than the region is moved only as far as it
	/// takes to cover the region.
	/// </summary>
	public virtual Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float offsetX = cr.z * 0.5f;
		float offsetY = cr.w * 0.5f;
		Vector2 minArea = new Vector2(cr.x - offsetX, cr.y - offsetY);
		Vector2 maxArea = new Vector2(cr.x + offsetX, cr.y + offsetY);
		if (mClipping == UIDrawCall.Clipping.SoftClip && softBorderPadding)
		{
			minArea.x += mClipSoftness.x;
			minArea.y += mClipSoftness.y;
			maxArea.x -= mClipSoftness.x;
			maxArea.y -= mClipSoftness.y;
		}
		return new Vector3(ConstrainAxis(min.x, max.x, minArea.x, maxArea.x, false), ConstrainAxis(min.y, max.y, minArea.y, maxArea.y, true), 0f);
	}

	/// <summary>
	/// The move for one axis. Content smaller than the area is pulled in; larger content is held
	/// against the area's start (left, or top when topFirst).
	/// </summary>
	static float ConstrainAxis(float min, float max, float areaMin, float areaMax, bool topFirst)
	{
		float contentSize = max - min;
		float areaSize = areaMax - areaMin;
		if (contentSize <= areaSize)
		{
			if (min < areaMin)
			{
				return areaMin - min;
			}
			if (max > areaMax)
			{
				return areaMax - max;
			}
			return 0f;
		}
		if (topFirst)
		{
			if (max < areaMax)
			{
				return areaMax - max;
			}
			if (min > areaMin)
			{
				return areaMin - min;
			}
			return 0f;
		}
		if (min > areaMin)
		{
			return areaMin - min;
		}
		if (max < areaMax)
		{
			return areaMax - max;
		}
		return 0f;
	}

	/// <summary>
	/// immediate is ignored in this stub, so the target always jumps at once; NGUI eases it into
	/// place with a spring unless immediate is true.
	/// </summary>
	public bool ConstrainTargetToBounds(Transform target, ref Bounds targetBounds, bool immediate)
	{
		Vector3 offset = CalculateConstrainOffset(targetBounds.min, targetBounds.max);
		if (offset.sqrMagnitude > 0f)
		{
			target.localPosition += offset;
			targetBounds.center += offset;
			return true;
		}
		return false;
	}

	public bool ConstrainTargetToBounds(Transform target, bool immediate)
	{
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, target);
		return ConstrainTargetToBounds(target, ref bounds, immediate);
	}

	// ---- widgets and draw calls ----

	public void AddWidget(UIWidget w)
	{
		if (w == null || widgets.Contains(w))
		{
			return;
		}
		widgets.Add(w);
		mSortWidgets = true;
		mRebuild = true;
	}

	public void RemoveWidget(UIWidget w)
	{
		if (w != null && widgets.Remove(w))
		{
			if (w.drawCall != null)
			{
				w.drawCall.widgets.Remove(w);
				w.drawCall = null;
			}
			mRebuild = true;
		}
	}

	/// <summary>Orders the widgets by depth.</summary>
	public void SortWidgets()
	{
		mSortWidgets = false;
		widgets.Sort(UIWidget.CompareFunc);
	}

	/// <summary>The panel's geometry must be made again at the end of the frame.</summary>
	public void SetDirty()
	{
		mRebuild = true;
	}

	/// <summary>Makes everything again, now.</summary>
	public void Refresh()
	{
		mRebuild = true;
		UpdateSelf();
	}

	/// <summary>
	/// Fills every widget again and puts the widgets, in depth order, into draw calls: widgets
	/// that follow each other with the same material, texture and shader share one.
	/// </summary>
	public void RebuildAllDrawCalls()
	{
		for (int i = 0; i < drawCalls.Count; ++i)
		{
			drawCalls[i].Destroy();
		}
		drawCalls.Clear();

		if (mSortWidgets)
		{
			SortWidgets();
		}

		int rq = (renderQueue == RenderQueue.Automatic) ? 3000 : startingRenderQueue;
		UIDrawCall dc = null;
		for (int i = 0; i < widgets.Count; ++i)
		{
			UIWidget w = widgets[i];
			if (w == null)
			{
				continue;
			}
			w.drawCall = null;
			w.CalculateFinalAlpha(Time.frameCount);
			w.UpdateGeometry();
			if (!w.isVisible || !w.hasVertices)
			{
				continue;
			}
			if (dc == null || !dc.Matches(w))
			{
				dc = new UIDrawCall();
				dc.panel = this;
				dc.baseMaterial = w.material;
				dc.mainTexture = w.mainTexture;
				dc.shader = w.shader;
				dc.clipping = mClipping;
				dc.sortingOrder = mSortingOrder;
				dc.renderQueue = (renderQueue == RenderQueue.Explicit) ? startingRenderQueue : rq++;
				drawCalls.Add(dc);
			}
			dc.Add(w);
		}
		for (int i = 0; i < drawCalls.Count; ++i)
		{
			drawCalls[i].Build();
		}
		mRebuild = false;
	}

	void UpdateSelf()
	{
		bool changed = mRebuild || mResized;
		if (!changed)
		{
			for (int i = 0; i < widgets.Count; ++i)
			{
				UIWidget w = widgets[i];
				if (w != null && w.UpdateGeometry())
				{
					changed = true;
				}
			}
		}
		if (changed)
		{
			RebuildAllDrawCalls();
			mResized = false;
			if (onGeometryUpdated != null)
			{
				onGeometryUpdated();
			}
		}
	}

	/// <summary>Whether the panel has had a frame while active.</summary>
	public bool IsStarted()
	{
		return mUpdateCount > 0;
	}

	// ---- the frame ----

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (!list.Contains(this))
		{
			list.Add(this);
			list.Sort(CompareFunc);
		}
		mRebuild = true;
	}

	protected override void OnInit()
	{
		base.OnInit();
		mAlphaFrameID = -1;
	}

	protected override void OnDisable()
	{
		for (int i = 0; i < drawCalls.Count; ++i)
		{
			drawCalls[i].Destroy();
		}
		drawCalls.Clear();
		list.Remove(this);
		base.OnDisable();
	}

	protected override void OnStart()
	{
	}

	protected override void OnUpdate()
	{
		CalculateFinalAlpha(Time.frameCount);
	}

	void LateUpdate()
	{
		++mUpdateCount;
		UpdateSelf();
	}
}
