/*
 * Lays out the child list items of this transform as one line, a grid with one fixed dimension, or
 * pages of fixed-size grids, and then keeps the laid-out block aligned to the parent panel's clip
 * region. Reposition gathers valid nguiListItem children into m_children and sorts them.
 * RepositionImpl measures each item's scaled bounds and places it through RepositionByBounds, and
 * then Reposition calls ClampInClipRange. ClampInClipRange and UpdateBounds share m_bounds, the
 * block's bounds in the parent's space, and UpdateBounds can fire onUpdateBounds. The lookup
 * helpers read m_children, so they reflect the last Reposition call.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class nguiListTable : euiListTableInterface
{
	/// <summary>
	/// Found on the first Reposition. Paged layout moves nothing while it is null, and
	/// ClampInClipRange does nothing.
	/// </summary>
	private UIPanel m_panel;
	[HideInInspector]
	public OnUpdateBounds onUpdateBounds;
	/// <summary>
	/// Items collected by the last Reposition, in sorted order. Every lookup method reads this
	/// list.
	/// </summary>
	private List<nguiListItem> m_children = new List<nguiListItem>();
	/// <summary>
	/// Bounds of the laid-out items in the space of this transform's parent, rebuilt by
	/// UpdateBounds.
	/// </summary>
	private Bounds m_bounds = new Bounds();
	/// <summary>
	/// When false, UpdateBounds still recomputes m_bounds but skips onUpdateBounds.
	/// </summary>
	public bool callbackEnabled = true;

	public delegate void OnUpdateBounds();

	/// <summary>
	/// m_bounds keeps its last value until UpdateBounds runs again.
	/// </summary>
	public override void Clear()
	{
		info = null;
		m_panel = null;
		m_children.Clear();
	}

	public static int SortByName(nguiListItem a, nguiListItem b)
	{
		// Culture-aware string order, not numeric, so "item10" sorts before "item2".
		return string.Compare(a.trans.name, b.trans.name);
	}

	public static int SortByIndex(nguiListItem a, nguiListItem b)
	{
		return a.index.CompareTo(b.index);
	}

	/// <summary>
	/// Moves t so that its scaled bounds b start at the given offsets. The third argument is used
	/// only for x alignment and the fourth only for y. Passing b itself for both turns the
	/// alignment off.
	/// </summary>
	private void RepositionByBounds(Transform t, Bounds b, Bounds bRow, Bounds bCol, float xOffset, float yOffset)
	{
		Vector3 lp = t.localPosition;

		switch (info.addPos)
		{
			case eNguiListAddPos.TopRight:
			case eNguiListAddPos.BottomRight:
				// Right-growing layouts put the item's left edge (position + center - extents) at
				// xOffset. The item is then shifted by its left edge minus the column's left edge.
				lp.x = xOffset + b.extents.x - b.center.x;
				if (b != bRow)
				{
					lp.x += b.min.x - bRow.min.x;
				}
				break;
			case eNguiListAddPos.TopLeft:
			case eNguiListAddPos.BottomLeft:
				// Left-growing layouts mirror this: the right edge lands at -xOffset, adjusted by
				// the gap to the column's right edge.
				lp.x = -xOffset - b.extents.x - b.center.x;
				if (b != bRow)
				{
					lp.x += b.max.x - bRow.max.x;
				}
				break;
		}

		switch (info.addPos)
		{
			case eNguiListAddPos.TopLeft:
			case eNguiListAddPos.TopRight:
				// Top layouts put the item's bottom edge at yOffset, so rows stack toward +y. An
				// item that differs from its row bounds is moved by half the height difference,
				// which centers it. Example: row 40 high, item 20 high, so lp.y += 10.
				lp.y = yOffset + b.extents.y - b.center.y;
				if (b != bCol)
				{
					lp.y -= (b.max.y - b.min.y - bCol.max.y + bCol.min.y) * 0.5f;
				}
				break;
			case eNguiListAddPos.BottomLeft:
			case eNguiListAddPos.BottomRight:
				// Bottom layouts put the top edge at -yOffset and stack toward -y, with the
				// centering sign flipped.
				lp.y = -yOffset - b.extents.y - b.center.y;
				if (b != bCol)
				{
					lp.y += (b.max.y - b.min.y - bCol.max.y + bCol.min.y) * 0.5f;
				}
				break;
		}

		t.localPosition = lp;
	}

	private void RepositionImpl(List<nguiListItem> children)
	{
		int cc = children.Count;

		if (0 < cc)
		{
			// When xNum + yNum is at most 1 (for example both 0, or one of them 1), items form a
			// single line along the movement axis.
			if (info.xNum + info.yNum <= 1)
			{
				float offset = 0.0f;
				Bounds[] listPoints = new Bounds[cc];

				for (int i = 0; i < cc; ++i)
				{
					Transform t = children[i].trans;
					Bounds b = children[i].bounds;
					// Scaling by local scale keeps offsets in the table's units.
					b.min = Vector3.Scale(b.min, t.localScale);
					b.max = Vector3.Scale(b.max, t.localScale);
					listPoints[i] = b;
				}

				if (info.movement == eNguiListMovement.Vertical)
				{
					for (int i = 0; i < cc; ++i)
					{
						Transform t = children[i].trans;
						Bounds b = listPoints[i];

						// Each item is its own row and column, so no alignment happens, and only
						// single padding separates neighbours. Example: heights 30 and 50 with
						// padding.y 5 give offsets 0, 35 and 85.
						RepositionByBounds(t, b, b, b, 0.0f, offset);
						offset += Mathf.Abs(b.size.y) + info.padding.y;
					}
				}
				else
				{
					for (int i = 0; i < cc; ++i)
					{
						Transform t = children[i].trans;
						Bounds b = listPoints[i];

						RepositionByBounds(t, b, b, b, offset, 0.0f);
						offset += Mathf.Abs(b.size.x) + info.padding.x;
					}
				}
			}
			else if (0 < info.xNum || 0 < info.yNum)
			{
				// Exactly one count is fixed, and the other comes from ceiling division. Example:
				// xNum=3, yNum=0 and 7 items give 3 columns and (7-1)/3+1=3 rows.
				if (info.xNum == 0 || info.yNum == 0)
				{
					float xOffset = 0.0f;
					float yOffset = 0.0f;

					int colCount = (0 < info.xNum) ? info.xNum : ((cc - 1) / info.yNum + 1);
					int rowCount = (0 < info.xNum) ? ((cc - 1) / info.xNum + 1) : info.yNum;

					// Column and row bounds start as zero-size boxes at the origin, so after
					// Encapsulate each one also contains the origin.
					Bounds[,] listPoints = new Bounds[rowCount, colCount];
					Bounds[] colBounds = new Bounds[colCount];
					Bounds[] rowBounds = new Bounds[rowCount];

					int xIndex = 0;
					int yIndex = 0;
					for (int i = 0; i < cc; ++i)
					{
						Transform t = children[i].trans;
						Bounds b = children[i].bounds;
						Vector3 v = t.localScale;
						b.min = Vector3.Scale(b.min, v);
						b.max = Vector3.Scale(b.max, v);

						listPoints[yIndex, xIndex] = b;
						colBounds[xIndex].Encapsulate(b);
						rowBounds[yIndex].Encapsulate(b);

						// With a positive column count, items fill a row and then wrap to the
						// next. The placement pass below must step the indices the same way.
						if (0 < colCount)
						{
							if (colCount <= ++xIndex)
							{
								xIndex = 0;
								++yIndex;
							}
						}
						else
						{
							if (rowCount <= ++yIndex)
							{
								yIndex = 0;
								++xIndex;
							}						
						}
					}

					xIndex = 0;
					yIndex = 0;
					for (int i = 0; i < cc; ++i)
					{
						Transform t = children[i].trans;
						Bounds b = listPoints[yIndex, xIndex];
						Bounds colBounds_ = colBounds[xIndex];
						Bounds rowBounds_ = rowBounds[yIndex];

						RepositionByBounds(t, b, colBounds_, rowBounds_, xOffset, yOffset);

						if (0 < colCount)
						{
							// Each column advances by its width plus padding on both sides. A wrap
							// resets x and moves by the row height plus double padding.
							xOffset += colBounds_.max.x - colBounds_.min.x + info.padding.x * 2f;

							if (colCount <= ++xIndex)
							{
								xOffset = 0.0f;
								xIndex = 0;
								yOffset += rowBounds_.size.y + info.padding.y * 2f;
								++yIndex;
							}
						}
						else
						{
							yOffset += rowBounds_.size.y + info.padding.y * 2f;

							if (rowCount <= ++yIndex)
							{
								yOffset = 0.0f;
								yIndex = 0;
								xOffset += colBounds_.max.x - colBounds_.min.x + info.padding.x * 2f;
								++xIndex;
							}						
						}
					}
				}
				else
				{
					// Paged mode, with both counts positive.
					if (m_panel == null) { return; }

					// Items split into groups of xNum*yNum. Vertical adds each group as extra
					// rows, and Horizontal adds it as extra columns. Example: xNum=2, yNum=2, 5
					// items and Horizontal give 2 groups, 4 columns and 2 rows.
					int spacedCount = info.xNum * info.yNum;
					int groupCount = (cc - 1) / spacedCount + 1;

					int colCount = (info.movement == eNguiListMovement.Vertical) ? info.xNum : info.xNum * groupCount;
					int rowCount = (info.movement == eNguiListMovement.Vertical) ? info.yNum * groupCount : info.yNum;

					Bounds[,] listPoints = new Bounds[rowCount, colCount];
					Bounds[] colBounds = new Bounds[colCount];
					Bounds[] rowBounds = new Bounds[rowCount];

					int group = 0;
					int xSpaced = 0;
					int ySpaced = 0;
					for (int i = 0; i < cc; ++i)
					{
						Transform t = children[i].trans;
						Bounds b = children[i].bounds;
						Vector3 v = t.localScale;
						b.min = Vector3.Scale(b.min, v);
						b.max = Vector3.Scale(b.max, v);

						listPoints[ySpaced, xSpaced] = b;
						colBounds[xSpaced].Encapsulate(b);
						rowBounds[ySpaced].Encapsulate(b);

						if (info.movement == eNguiListMovement.Vertical)
						{
							// Vertical fill keeps wrapping rows. ySpaced runs past yNum into the
							// next group's rows, and group only counts completed pages.
							if (info.xNum <= ++xSpaced)
							{
								xSpaced = 0;
								if ((++ySpaced % info.yNum) == 0)
								{
									++group;
								}
							}
						}
						else
						{
							// Horizontal fill goes row by row inside a group's xNum columns. After
							// yNum rows, xSpaced jumps to the next group's first column. In the
							// example, items 0-3 land at (0,0), (0,1), (1,0) and (1,1), and item 4
							// lands at (0,2).
							if ((++xSpaced % info.xNum) == 0)
							{
								if (info.yNum <= ++ySpaced)
								{
									ySpaced = 0;
									++group;
								}
								xSpaced = info.xNum * group;
							}
						}
					}

					group = 0;
					xSpaced = 0;
					ySpaced = 0;

					float xOffset = 0.0f;
					float yOffset = 0.0f;
					float groupBaseOffset = 0.0f;

					for (int i = 0; i < cc; ++i)
					{
						Transform t = children[i].trans;
						Bounds b = listPoints[ySpaced, xSpaced];
						Bounds colBounds_ = colBounds[xSpaced];
						Bounds rowBounds_ = rowBounds[ySpaced];

						RepositionByBounds(t, b, colBounds_, rowBounds_, xOffset, yOffset);

						if (info.movement == eNguiListMovement.Vertical)
						{
							xOffset += colBounds_.max.x - colBounds_.min.x + info.padding.x * 2f;

							if (info.xNum <= ++xSpaced)
							{
								xOffset = 0.0f;
								xSpaced = 0;

								yOffset += rowBounds_.size.y + info.padding.y * 2f;

								if ((++ySpaced % info.yNum) == 0)
								{
									++group;
								}
							}
						}
						else
						{
							xOffset += colBounds_.max.x - colBounds_.min.x + info.padding.x * 2f;

							// At a row end inside a group, x returns to groupBaseOffset. At a
							// group end, y resets and the next group starts from the current
							// xOffset.
							if ((++xSpaced % info.xNum) == 0)
							{
								yOffset += rowBounds_.size.y + info.padding.y * 2f;

								if (info.yNum <= ++ySpaced)
								{
									yOffset = 0.0f;
									ySpaced = 0;
									++group;
									groupBaseOffset = xOffset;
								}
								else 
								{
									xOffset = groupBaseOffset;
								}
								xSpaced = info.xNum * group;
							}						
						}
					}

				}
			}
		}
	}

	public override void Reposition()
	{
		if (IsInfo())
		{
			if (m_panel == null)
			{
				m_panel = NGUITools.FindInParents<UIPanel>(gameObject);
			}
			// Clears scroll position and clip offset before layout, so clamping measures against
			// the unscrolled clip region.
			m_panel.transform.localPosition = Vector3.zero;
			m_panel.clipOffset = Vector2.zero;

			m_children.Clear();

			Transform trans = this.transform;
			int count = trans.childCount;
			for (int i = 0; i < count; ++i)
			{
				Transform child = trans.GetChild(i);
				if (child == null || child.gameObject == null) { continue; }
				// Inactive children are skipped only when hideInactive is set. Children without a
				// valid nguiListItem are always skipped.
				if (!info.hideInactive || child.gameObject.activeSelf)
				{
					nguiListItem item = child.GetComponent<nguiListItem>();
					if (item == null) { continue; }
					if (item.IsValid())
					{
						m_children.Add(item);
						if (info.childOffset)
						{
							// These items recompute their own bounds before layout reads them.
							item.CalculateBounds();
						}
					}
				}
			}

			if (info.sortByIndex)
			{
				m_children.Sort(SortByIndex);
			}
			else
			{
				m_children.Sort(SortByName);
			}

			RepositionImpl(m_children);

			ClampInClipRange();
		}

		// The component disables itself after each call, whether or not layout ran.
		enabled = false;
	}

	/// <summary>
	/// Shifts the table so its bounds touch the clip edge chosen by info.pivot, while center pivots
	/// align the centers.
	/// </summary>
	public void ClampInClipRange()
	{
		if (m_panel != null)
		{
			Transform cT = transform;
			Vector3 adjust = Vector3.zero;

			// x and y are the clip center and z and w its size, and soft clipping removes the
			// softness band on each side. Example: x=0, z=400 and softness.x=10 put the left edge
			// at -190, so bounds min.x -150 under a left pivot give adjust.x = -40.
			Vector4 baseClip = m_panel.baseClipRegion;
			baseClip.x += m_panel.clipOffset.x;
			baseClip.y += m_panel.clipOffset.y;

			if (m_panel.clipping == UIDrawCall.Clipping.SoftClip)
			{
				baseClip.z -= m_panel.clipSoftness.x * 2f;
				baseClip.w -= m_panel.clipSoftness.y * 2f;
			}

			// UpdateBounds
			UpdateBounds();
			Bounds b = this.bounds;
			Vector3 bMin = b.min;
			Vector3 bMax = b.max;
			Vector3 bCenter = b.center;

			switch (info.pivot)
			{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.BottomLeft:
					adjust.x = baseClip.x - baseClip.z * 0.5f - bMin.x;
					break;
				case UIWidget.Pivot.TopRight:
				case UIWidget.Pivot.Right:
				case UIWidget.Pivot.BottomRight:
					adjust.x = baseClip.x + baseClip.z * 0.5f - bMax.x;
					break;
				default:
					adjust.x = baseClip.x - bCenter.x;
					break;
			}

			switch (info.pivot)
			{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.TopRight:
					adjust.y = baseClip.y + baseClip.w * 0.5f - bMax.y;
					break;
				case UIWidget.Pivot.BottomRight:
				case UIWidget.Pivot.Bottom:
				case UIWidget.Pivot.BottomLeft:
					adjust.y = baseClip.y - baseClip.w * 0.5f - bMin.y;
					break;
				default:
					adjust.y = baseClip.y - bCenter.y;
					break;
			}

			if (adjust.x != 0f || adjust.y != 0f)
			{
				cT.localPosition += adjust;
				// m_bounds includes the table's local position, so it must be rebuilt after the
				// move.
				UpdateBounds();
			}
		}
	}

	public override Bounds bounds
	{
		get
		{
			return m_bounds;
		}
	}

	public override void UpdateBounds()
	{
		m_bounds = new Bounds(Vector3.zero, Vector3.zero);

		if (m_children != null)
		{
			int childCount = m_children.Count;
			Bounds b;

			int idx = 0;
			bool useChildOffset = (info != null ? info.childOffset : false);
			// Without childOffset, the result is the union of all items' bounds in the table's
			// space.
			if (!useChildOffset)
			{
				for (idx = 0; idx < childCount; ++idx)
				{
					GetItemBounds(out b, m_children[idx]);
					if (idx == 0)
					{
						m_bounds = b;
					}
					else
					{
						m_bounds.Encapsulate(b);
					}
				}
			}
			else if (childCount == 1)
			{
				// With childOffset and exactly one item, walks its childItem chain, accumulating
				// scale and position (plus each childOffset transform). With several items,
				// m_bounds stays the zero box.
				nguiListItem item = m_children[0];
				Vector3 scale = Vector3.one;
				Vector3 pos = Vector3.zero;
				while (item != null)
				{
					item.CalculateBounds();
					GetItemBounds(out b, item);

					b.min = Vector3.Scale(b.min, scale);
					b.max = Vector3.Scale(b.max, scale);
					b.center += pos;

					if (idx == 0)
					{
						m_bounds = b;
					}
					else
					{
						m_bounds.Encapsulate(b);
					}

					scale.Scale(item.trans.localScale);
					pos += item.trans.localPosition;
					if (item.childOffset != null)
					{
						pos += item.childOffset.localPosition;
					}
					item = item.childItem;
					idx++;
				}
			}

			// Adding the table's own local position puts the result in the parent's space, which
			// ClampInClipRange compares against.
			Vector3 p = this.transform.localPosition;
			m_bounds.min += p;
			m_bounds.max += p;
		}

		if (onUpdateBounds != null && callbackEnabled)
		{
			onUpdateBounds();
		}
	}

	public void GetItemBounds(out Bounds b, nguiListItem item)
	{
		// Item bounds scaled by the item's local scale and moved by its local position, giving
		// them in the table's space.
		b = item.bounds;
		b.min = Vector3.Scale(b.min, item.trans.localScale);
		b.max = Vector3.Scale(b.max, item.trans.localScale);
		b.center += item.trans.localPosition;
	}

	public nguiListItem GetNearItem(Vector3 pos, Vector3 force)
	{
		nguiListItem result = null;
		if (m_children != null)
		{
			int childCount = m_children.Count;
			// pos is compared with item local positions, so it must be in the table's space. The
			// two closest items stay sorted in two slots, with -1 marking an empty slot, and on
			// equal distances the earlier item stays first.
			nguiListItem[] nearest = new nguiListItem[2];
			float[] distances = { -1f, -1f };
			for (int idx = 0; idx < childCount; idx++)
			{
				float dis = Vector3.Distance(pos, m_children[idx].trans.localPosition);
				for (int i = 0; i < 2; ++i)
				{
					if (distances[i] < 0 || dis < distances[i])
					{
						for (int j = 1; i < j; --j)
						{
							distances[j] = distances[j - 1];
							nearest[j] = nearest[j - 1];
						}
						distances[i] = dis;
						nearest[i] = m_children[idx];
						break;
					}
				}
			}
			result = nearest[0];

			// The runner-up wins when the nearest-minus-second offset, scaled per axis by force,
			// is non-negative in both x and y. Example: force (1,0,0), nearest x=100, second x=50
			// gives 50 ≥ 0 with y scaled to 0, so the second item is returned.
			if (force != Vector3.zero && nearest[0] != null && nearest[1] != null)
			{
				Vector3 offset = nearest[0].trans.localPosition - nearest[1].trans.localPosition;
				offset = Vector3.Scale(offset, force);
				if (0f <= offset.x && 0f <= offset.y)
				{
					result = nearest[1];
				}
			}
		}
		return result;
	}

	public nguiListItem GetNearItem(Vector3 pos)
	{
		return GetNearItem(pos, Vector3.zero);
	}

	/// <summary>
	/// Smallest index, first in list order on ties, and null when the list is empty.
	/// </summary>
	public nguiListItem GetFirstItem()
	{
		nguiListItem result = null;
		if (m_children != null)
		{
			int childCount = m_children.Count;
			int minIndex = -1;
			for (int idx = 0; idx < childCount; ++idx)
			{
				int index = m_children[idx].index;
				if (minIndex < 0 || index < minIndex)
				{
					result = m_children[idx];
					minIndex = index;
				}
			}
		}
		return result;
	}

	public override Transform GetItem(int index)
	{
		if (m_children != null)
		{
			// Searching from the end returns the last match in sorted order when indices repeat,
			// and null if there is none.
			for (int idx = m_children.Count - 1; 0 <= idx; --idx)
			{
				nguiListItem item = m_children[idx];
				if (item != null && item.index == index) { return item.trans; }
			}
		}
		return null;
	}

	public override int GetItemIndex(Transform trans)
	{
		if (m_children != null)
		{
			for (int idx = m_children.Count - 1; 0 <= idx; --idx)
			{
				nguiListItem item = m_children[idx];
				if (item != null && item.trans == trans) { return item.index; }
			}
		}
		// An unknown transform yields 0, the same as an item with index 0.
		return 0;
	}

	/// <summary>
	/// Passes each item with onChangeScale its distance from pos in multiples of its unscaled
	/// bounds size, along the movement axis or across x-y otherwise. Example: Horizontal, pos.x 0,
	/// item at x 150 and width 100 give 1.5.
	/// </summary>
	public void UpdateItemScale(Vector3 pos)
	{
		if (m_children != null)
		{
			if (info != null)
			{
				int childCount = m_children.Count;
				Vector3 sz;
				for (int idx = 0; idx < childCount; ++idx)
				{
					nguiListItem item = m_children[idx];
					if (item.onChangeScale == null) { continue; }
					sz = item.bounds.size;
					sz.z = 0f;
					float s = 0f;
					switch (info.movement)
					{
						case eNguiListMovement.Horizontal:
							s = Mathf.Abs(pos.x - item.trans.localPosition.x);
							s /= sz.x;
							break;
						case eNguiListMovement.Vertical:
							s = Mathf.Abs(pos.y - item.trans.localPosition.y);
							s /= sz.y;
							break;
						default:
							s = Vector3.Distance(pos, item.trans.localPosition);
							s /= sz.magnitude;
							break;
					}
					item.onChangeScale(item, s);
				}
			}
		}
	}
}
