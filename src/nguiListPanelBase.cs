/*
 * Runs a generic scrolling list panel that keeps an ordered list of nguiListItem components,
 * parents them under a table object, and scrolls or snaps its view to individual items. Items
 * enter through Add, leave through RemoveImpl (called by Remove and RemoveAll), and Resort
 * renumbers their indices 1..n. In childOffset mode each item hangs under the previous item's
 * childOffset transform, forming a linked chain rather than a flat list. When fitItem is set,
 * Settings calls InitFitItem, and OnDragList then records recent view positions during a drag and
 * snaps the nearest item to the centre on release. The table's bounds callback is routed through
 * OnUpdateBounds so the view refreshes and, in fit mode, re-centres the first item.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class nguiListPanelBase<View, Drag> : euiListPanelImpl<View, Drag, nguiListTable>
	where View : euiScrollView
	where Drag : euiScrollDrag
{
	/// <summary>
	/// Length of the drag position history; the loop in FitCenterItem reads entries 0 to 29, which
	/// matches this value.
	/// </summary>
	private const int PanelPosLogCount = 30;

	public delegate void OnFitItem(nguiListItem item);
	/// <summary>
	/// Called after FitItemToCenter has started moving the view, with the item being centred.
	/// </summary>
	[HideInInspector]public OnFitItem onFitItem = null;

	/// <summary>
	/// True from a drag Start event until its End event; GetCurrentTouchItem returns null while
	/// this is false.
	/// </summary>
	private bool m_panelDraging = false;
	/// <summary>
	/// Newest position is at index 0; null outside a drag; on the first recorded event every slot
	/// gets the current position, so early differences are zero.
	/// </summary>
	private Vector3[] m_panelPosLog = null;

	/// <summary>
	/// Kept ordered by each item's index, which is 1-based.
	/// </summary>
	protected List<nguiListItem> m_lists = new List<nguiListItem>();
	public List<nguiListItem> lists { get { return m_lists; } }
	public override int Count { get { return m_lists.Count; } }

	/// <summary>
	/// Items are removed first while m_tableObj still exists, because RemoveImpl may re-parent
	/// chained children to it; then the collider, table, view and panel are released, and finally
	/// this panel's own GameObject is destroyed.
	/// </summary>
	public override void Unload()
	{
		RemoveAll();

		UnloadScrollBar();

		if (null != m_colObj)
		{
			GameObject.Destroy(m_colObj);
			m_colObj = null;
			m_collider = null;
		}

		if (null != m_table)
		{
			m_table.Clear();
			m_table = null;
		}

		if (null != m_tableObj)
		{
			GameObject.Destroy(m_tableObj);
			m_tableObj = null;
		}

		if (null != m_view)
		{
			m_view.StopMove();
			m_view = null;
		}		

		if (null != m_panelObj)
		{
			GameObject.Destroy(m_panelObj);
			m_panelObj = null;
			m_panel = null;
		}

		GameObject.Destroy(gameObject);
	}

	protected override void Settings()
	{
		base.Settings();

		if (null == m_info) return;

		if (null != m_table)
		{
			m_table.onUpdateBounds = new nguiListTable.OnUpdateBounds(OnUpdateBounds);
		}

		if (m_info.fitItem)
		{
			InitFitItem();
		}
	}

	/// <summary>
	/// Index 0 appends with index count+1; a positive index inserts after the last item whose index
	/// is smaller and keeps that index as given, so duplicates are possible until Resort. Example:
	/// indices [1,2,3] with index 2 scans 3, then 2 (not smaller), then 1, giving [1,2(new),2,3]. A
	/// negative index returns null.
	/// </summary>
	public T Add<T>(GameObject obj, Bounds b, int index =0) where T : nguiListItem
	{	
		if (null == obj) return null;
		if (null == m_info) return null;
		// Lazily runs setup if the panel has not been initialised yet.
		if (false == m_isInit) Settings();

		T item = NGUITools.AddMissingComponent<T>(obj);
		SetDragComponent(item.trans);

		int count = m_lists.Count;
		nguiListItem lastItem = null;
		if (0 == index)
		{
			lastItem = (0 == count) ? null : m_lists[count - 1];
			item.index = count + 1;
			m_lists.Add(item);
		}
		else if (0 < index)
		{			
			// Scans from the back, so an item goes after existing items with a smaller index; if
			// none is smaller, lastItem stays null and the item is inserted at the front.
			for (int i = count - 1; 0 <= i; --i)
			{
				if (m_lists[i].index < index)
				{
					lastItem = m_lists[i];
					if (i == count - 1)
					{
						m_lists.Add(item);
					}
					else
					{
						m_lists.Insert(i + 1, item);
					}					
					break;
				}
			}
			item.index = index;
			if (null == lastItem)
			{
				m_lists.Insert(0, item);
			}
		}
		else
		{
			return null;
		}		

		item.bounds = b;

		// With childOffset off, every item is a direct child of the table object; with it on, each
		// item is parented to its predecessor's childOffset.
		bool isChildOffset = (null != m_info) ? m_info.childOffset : false;
		if (false == isChildOffset)
		{
			uiUtil.SetParent(item.trans, m_tableObj.transform);
		}
		else
		{
			if (null != lastItem)
			{
				SetParentItem(item, lastItem);
			}
			else
			{
				uiUtil.SetParent(item.trans, m_tableObj.transform);
				// The item was inserted at the front, so the former first item, now at m_lists[1],
				// is re-hung beneath it.
				if (0 < count)
				{
					SetParentItem(m_lists[1], item);
				}
			}
		}
		
		return item;
	}

	/// <summary>
	/// Puts child under parent's childOffset; if parent already had a childItem, that item is
	/// recursively pushed beneath the new child so the chain stays single-linked. Does nothing when
	/// parent has no childOffset.
	/// </summary>
	private void SetParentItem(nguiListItem child, nguiListItem parent)
	{	
		if (null != child && null != parent && null != parent.childOffset)
		{
			nguiListItem foolParent = parent.childItem;
			uiUtil.SetParent(child.trans, parent.childOffset);
			child.parentItem = parent;
			parent.childItem = child;

			if (null != foolParent)
			{
				SetParentItem(foolParent, child);
			}
		}
	}

	public nguiListItem Add(GameObject obj, Bounds b, int index =0)	{
		return Add<nguiListItem>(obj, b, index);
	}

	/// <summary>
	/// Unlinks the item by joining its child to its parent, or to the table root when it had none,
	/// and detaches the item's widgets from m_panel. Does not renumber; Remove calls Resort
	/// afterwards.
	/// </summary>
	private void RemoveImpl(nguiListItem item)
	{
		if (null != item)
		{
			m_lists.Remove(item);

			if (null != item.childItem)
			{
				if (null != item.parentItem)
				{
					uiUtil.SetParent(item.childItem.trans, item.parentItem.childOffset);
					item.childItem.parentItem = item.parentItem;
					item.parentItem.childItem = item.childItem;
				}
				else
				{
					uiUtil.SetParent(item.childItem.trans, m_tableObj.transform);
					item.childItem.parentItem = null;
				}
			}
			else if (null != item.parentItem)
			{
				item.parentItem.childItem = null;
			}

			// The item is moved under this panel's transform, not destroyed.
			uiUtil.SetParent(item.trans, transform);

			if (null != m_panel)
			{
				UIWidget[] widgets = item.trans.GetComponentsInChildren<UIWidget>(true);
				if (null != widgets)
				{
					foreach (var widget in widgets)
					{
						m_panel.RemoveWidget(widget);
					}
				}
			}
		}
	}

	public void Remove(nguiListItem item)
	{
		RemoveImpl(item);
		Resort();
	}

	public void Remove(GameObject obj)
	{
		if (null != obj)
		{
			nguiListItem item = obj.GetComponent<nguiListItem>();
			if (null != item)
			{
				Remove(item);
			}
		}				
	}

	/// <summary>
	/// Works back to front so each item's chain neighbours are re-linked before they themselves are
	/// removed.
	/// </summary>
	public void RemoveAll()
	{
		int count = m_lists.Count;
		for (int i = count - 1; 0 <= i; --i)
		{
			RemoveImpl(m_lists[i]);
		}
		m_lists.Clear();
	}

	public override Transform GetItem(int index)
	{
		return (null == m_table) ? null : m_table.GetItem(index);
	}

	public override int GetItemIndex(Transform trans)
	{
		return (null == m_table) ? 0 : m_table.GetItemIndex(trans);
	}

	/// <summary>
	/// Sorts with nguiListTable.SortByIndex, then renumbers 1..n, closing gaps; for example indices
	/// [1,3,4] left after a removal become [1,2,3].
	/// </summary>
	public void Resort()
	{
		if (null != m_info && null != m_lists)
		{
			int count = m_lists.Count;
			if (0 < count)
			{
				m_lists.Sort(nguiListTable.SortByIndex);
				for (int i = 0; i < count; ++i)
				{
					m_lists[i].index = i + 1;
				}
			}
		}
	}

	/// <summary>
	/// Converts the item's bounds into a normalised scroll amount in 0..1, relative to content size
	/// minus clip size, and passes it to Scroll. Vertical example: content height 1000, clip height
	/// 400 gives maxOffset 600; aligning an item with max.y = -300 to Top gives 300/600 = 0.5.
	/// </summary>
	public void ScrollItemTo(nguiListItem item, UIWidget.Pivot pos, bool updateScrollbars = true)
	{			
		if (null != item && null != m_table && null != m_info)
		{
			Vector3 vPanelSize = m_table.bounds.size;

			Bounds b;
			m_table.GetItemBounds(out b, item);				
			Vector3 clipSize = new Vector3(m_info.clipRange.z, m_info.clipRange.w);
			Vector3 maxOffset = vPanelSize - clipSize;

			float offset = 0f;
			if (eNguiListMovement.Vertical == m_info.movement)
			{
				switch (pos)
				{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.TopRight:
					offset = -b.max.y;
					break;
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.Center:
				case UIWidget.Pivot.Right:
					offset = -clipSize.y * 0.5f - b.center.y;
					break;
				case UIWidget.Pivot.BottomLeft:
				case UIWidget.Pivot.Bottom:
				case UIWidget.Pivot.BottomRight:
					offset = -clipSize.y - b.min.y;
					break;
				}

				// When the content fits inside the clip area, maxOffset is not positive and the
				// scroll stays at 0.
				offset = (0f < maxOffset.y) ? Mathf.Clamp01(offset / maxOffset.y) : 0f;
			}
			else
			{
				switch (pos)
				{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.BottomLeft:
					offset = b.min.x;
					break;
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.Center:
				case UIWidget.Pivot.Bottom:
					offset = -clipSize.x * 0.5f + b.center.x;
					break;
				case UIWidget.Pivot.TopRight:
				case UIWidget.Pivot.Right:
				case UIWidget.Pivot.BottomRight:
					offset = -clipSize.x + b.max.x;
					break;
				}
				offset = (0f < maxOffset.x) ? Mathf.Clamp01(offset / maxOffset.x) : 0f;
			}

			Scroll(offset, updateScrollbars);
		}
	}

	public void ScrollItemTo(Transform trans, UIWidget.Pivot pos, bool updateScrollbars = true)
	{
		if (null != trans)
		{
			ScrollItemTo(trans.GetComponent<nguiListItem>(), pos, updateScrollbars);
		}
	}

	public void ScrollItemTo(GameObject obj, UIWidget.Pivot pos, bool updateScrollbars = true)
	{
		if (null != obj)
		{
			ScrollItemTo(obj.GetComponent<nguiListItem>(), pos, updateScrollbars);
		}
	}

	/// <summary>
	/// Installed on the table in Settings.
	/// </summary>
	private void OnUpdateBounds()
	{
		if (null != m_view) m_view.OnUpdateBounds();

        if (null != m_info && m_info.fitItem)
        {
            FitFirstItemToCenter(false);
        }
	}

	/// <summary>
	/// Turns off drag effects, momentum, panel restriction and iOS drag emulation, so the view
	/// stops where it is released and only the snap in OnDragList moves it afterwards.
	/// </summary>
	protected virtual void InitFitItem()
	{
		if (null != m_view)
		{
			m_view.dragEffect = eUIDragEffect.None;
			m_view.momentumAmount = 0.0f;			
			m_view.restrictWithinPanel = false;
			m_view.iOSDragEmulation = false;

			m_view.onDrag = OnDragList;
			m_view.onMoveStart = OnMoveStart;
			m_view.onMoveEnd = OnMoveEnd;
		}
	}

    /// <summary>
    /// Each event during a drag pushes the view position into the log; Move rescales items around
    /// the centre, and End snaps to an item and resets the drag state.
    /// </summary>
    protected virtual void OnDragList(eUIDragState state)
    {
		if (eUIDragState.Start == state) m_panelDraging = true;

        if (m_panelDraging)
        {
            Vector3 pos = (null != m_view) ? m_view.transform.localPosition : Vector3.zero;

			if (null == m_panelPosLog)
			{
				m_panelPosLog = new Vector3[PanelPosLogCount];

				for (int i = 0; i < PanelPosLogCount; ++i)
				{
					m_panelPosLog[i] = pos;
				}
			}
			else
			{
				// Shifts entries one slot toward the end, dropping the oldest.
				for (int i = PanelPosLogCount - 1; 0 < i; --i)
				{
					m_panelPosLog[i] = m_panelPosLog[i - 1];
				}

				m_panelPosLog[0] = pos;
			}
        }            
		
        switch (state)
        {
			case eUIDragState.Move:
            {				
				UpdateScale();
            } break;
			case eUIDragState.End:
            {		
				FitCenterItem(true);

				m_panelPosLog = null;
				m_panelDraging = false;
            } break;
        }
    }

	protected virtual void OnMoveStart()
	{

	}
	
	protected virtual void OnMoveEnd()
	{		

	}

	/// <summary>
	/// Maps the touch position into the same space as center: subtracts the panel's world position,
	/// adds the clip offset, then shifts by half the screen size and the clip range. Axes the view
	/// cannot scroll are set to 0.
	/// </summary>
	public Vector3 currentTouchPos
	{
		get
		{
			if (null == UICamera.currentTouch) return center;
			if (IsNULL()) return center;

			Vector3 pos = UICamera.currentTouch.pos;
			Vector3 localPos = transform.position;			
			pos.x -= localPos.x;
			pos.y -= localPos.y;

			pos += (Vector3)m_view.panel.clipOffset;
			if (true == m_view.canMoveVertically)
			{
				pos.y -= uiUtil.screenHeight / 2f + m_info.clipRange.y - m_info.clipRange.w / 2f;
			}
			else
			{
				pos.y = 0f;
			}

			if (true == m_view.canMoveHorizontally)
			{
				pos.x -= uiUtil.screenWidth / 2f + m_info.clipRange.x - m_info.clipRange.z / 2f;
			}
			else
			{
				pos.x = 0f;
			}

			return pos;
		}
	}

	public nguiListItem GetCurrentTouchItem()
	{
		if(m_panelDraging && null != m_table)
			return m_table.GetNearItem(currentTouchPos);

		return null;
	}

	/// <summary>
	/// Reference point for GetNearItem, UpdateItemScale and GetItemDistance: clip offset plus the
	/// negated table position, scaled by the view scale, plus the clip range offset, on each
	/// movable axis only.
	/// </summary>
	public Vector3 center
	{
		get
		{
			if (null != m_view && null != m_info)
			{
				Vector3 center = m_view.panel.clipOffset;

				if (true == m_view.canMoveVertically)
				{
					center.y += -m_tableObj.transform.localPosition.y * m_view.transform.localScale.y + m_info.clipRange.y;
				}

				if (true == m_view.canMoveHorizontally)
				{
					center.x += -m_tableObj.transform.localPosition.x * m_view.transform.localScale.x + m_info.clipRange.x;
				}

				return center;
			}
			else
			{
				return transform.localPosition;
			}
		}
	}

	public nguiListItem GetCenterItem()
	{
		return (null != m_view && null != m_table && null != m_info) ? m_table.GetNearItem(center) : null;
    }

	/// <summary>
	/// The summed consecutive differences telescope to log[0] - log[29], the net movement over the
	/// recorded events; a magnitude below FitCenterThreshold is zeroed so the nearest item is
	/// chosen by position alone.
	/// </summary>
	private void FitCenterItem(bool springFlag)
	{
        if (null != m_view && null != m_table)
        {
			Vector3 c = center;

			Vector3 offset = Vector3.zero;
			if (null != m_panelPosLog)
			{
				for (int i = 0; 28 >= i; ++i)
				{
					offset += m_panelPosLog[i] - m_panelPosLog[i + 1];
				}
			}

			if (0f != offset.x || 0f != offset.y)
			{
					if (offset.magnitude < FitCenterThreshold)
					offset = Vector3.zero;
			}

			nguiListItem item = m_table.GetNearItem(c, offset);
			FitItemToCenter(item, springFlag);
        }
    }

	/// <summary>
	/// OnFitItemStart receives the absolute distance on each movable axis before the view moves.
	/// </summary>
	public void FitItemToCenter(nguiListItem item, bool springFlag)
    {
		if (null == item) return;
		if (IsNULL()) return;

		Vector3 move = GetItemDistance(item);

		if (true == m_view.canMoveVertically) OnFitItemStart(Mathf.Abs(move.y));
		if (true == m_view.canMoveHorizontally) OnFitItemStart(Mathf.Abs(move.x));

		m_view.MoveRelative(move, springFlag);

        if (null != onFitItem)
        {
            onFitItem(item);
        }
    }

    public void FitFirstItemToCenter(bool springFlag)
    {
		if (null != m_table)
        {
            FitItemToCenter(m_table.GetFirstItem(), springFlag);
        }
    }

	protected virtual void OnFitItemStart(float moveDelta)
	{
		
	}

	/// <summary>
	/// Rounded to whole units per movable axis; for example, centre y 0 and item y -120.4 give
	/// move.y 120.
	/// </summary>
	public Vector3 GetItemDistance(nguiListItem item)
	{
		if (null == item) return Vector3.zero;
        if (IsNULL()) return Vector3.zero;

		Vector3 c = center;
		Vector3 move = Vector3.zero;
		if (true == m_view.canMoveVertically) move.y = Mathf.Round(c.y - item.trans.localPosition.y);
		if (true == m_view.canMoveHorizontally) move.x = Mathf.Round(c.x - item.trans.localPosition.x);

		return move;
	}

	/// <summary>
	/// Measures the item's offset from centre before and after the table Reposition, then moves the
	/// view by the difference so the item stays where it was on screen. Table callbacks are
	/// switched off during Reposition and view bounds are refreshed explicitly afterwards.
	/// </summary>
	public void RepositionToBasedItem(nguiListItem item)
	{
		if (null == item) return;
        if (IsNULL()) return;

		Vector3 beforeOffset = GetItemDistance(item);

		m_table.callbackEnabled = false;
        m_table.Reposition();
        m_table.callbackEnabled = true;		
		
        m_view.OnUpdateBounds();

		Vector3 afterOffset = GetItemDistance(item);
		m_view.MoveRelative(afterOffset - beforeOffset, false);
	}

	public void RepositionAndItemToCenter(nguiListItem item, bool springFlag)
    {
		if (null == item) return;
        if (IsNULL()) return;

		Vector3 beforeOffset = GetItemDistance(item);

        m_table.callbackEnabled = false;
        m_table.Reposition();
        m_table.callbackEnabled = true;

        m_view.OnUpdateBounds();

		Vector3 afterOffset = GetItemDistance(item);

        // With a spring, the view first jumps to cancel the layout shift, then springs by the old
        // offset to centre the item; without one, it jumps straight to the new centred offset.
        if (springFlag)
        {
			m_view.MoveRelative(afterOffset - beforeOffset, false);
			m_view.MoveRelative(beforeOffset, true);
        }
        else
        {
			m_view.MoveRelative(afterOffset, false);
        }
    }

	private bool UpdateScale()
    {
        if (null == m_view) return false;
        if (null == m_table) return false;

		m_table.UpdateItemScale(center);

		return true;
	}

	/// <summary>
	/// True when any of m_info, m_view or m_table is missing; callers use it to return early.
	/// </summary>
	private bool IsNULL()
	{
		if (null == m_info) return true;
		if (null == m_view) return true;
		if (null == m_table) return true;

		return false;
	}
}
