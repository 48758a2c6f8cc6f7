/*
 * Lays out a scrolling list of entries inside an NGUI panel and builds game objects only for the
 * entries near the visible clip region. Callers register templates with Register, whose return
 * value is the 1-based id that AddItemGroup uses to append or insert runs of entries of one
 * template; the runs are kept as a run-length list. GetBounds, reached through UpdateBounds,
 * bounds, GetScrollAmount and UpdateDispItems, places every entry in a grid cell, builds or
 * recycles objects for those in view and hides the rest. m_calculatedBounds marks the cached
 * layout stale after each change, and UpdateDispItems starts a new layout when the view scrolls
 * past the built region on a flagged side. Reposition, run from Start, resets the panel's scroll,
 * aligns the content to the pivot and disables the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Earth;



public partial class euiListTable : euiListTableInterface {

	/// <summary>
	/// When set, each newly instantiated entry object is passed to its SetDragComponent.
	/// </summary>
	public euiListPanelInterface listPanel;

	/// <summary>
	/// Reading this relays out the whole list when the layout is stale, so it can build or hide
	/// entry objects.
	/// </summary>
	public override Bounds bounds {
		get {
			if ( !m_calculatedBounds ) {
				UpdateBounds();
			}
			return m_bounds;
		}
	}

	/// <summary>
	/// Union of the placed bounds of the entries that were in view at the last layout; reading it
	/// never refreshes it.
	/// </summary>
	public Bounds dispBounds {
		get {
			return m_dispBounds;
		}
	}

	/// <summary>
	/// Sums the group counts only on the first read; after that it returns m_count, which
	/// AddItemGroup, RemoveItemGroup and RemoveAll adjust directly.
	/// </summary>
	public int Count {
		get {
			if ( !m_calculatedCount ) {
				m_count = 0;
				if ( m_itemGroups != null ) {
					for ( int i = m_itemGroups.Count-1; 0 <= i; i-- ) {
						m_count += m_itemGroups[i].count;
					}
				}
				m_calculatedCount = true;
			}
			return m_count;
		}
	}


	/// <summary>
	/// When both counts are set, entries go in pages of xNum by yNum. Otherwise the count that
	/// matches the scroll direction sets the row width (vertical) or column height (horizontal),
	/// and 1 means a single line. Example: xNum 3, yNum 0 and Vertical give XNY0. No info or a
	/// mismatch gives Error, and GetBounds then lays nothing out.
	/// </summary>
	public eType Type {
		get {
			if ( this.info != null ) {
				if ( 0 < this.info.xNum && 0 < this.info.yNum ) {
					return eType.XNYN;

				} else if ( 0 < this.info.xNum && 
							this.info.movement == eNguiListMovement.Vertical ) {
					return ( this.info.xNum == 1 ? eType.X1Y0 : eType.XNY0 );

				} else if ( 0 < this.info.yNum &&
							this.info.movement == eNguiListMovement.Horizontal ) {
					return ( this.info.yNum == 1 ? eType.X0Y1 : eType.X0YN );
				}
			}
			return eType.Error;
		}
	}

	/// <summary>
	/// Drops built entries and groups first, then clears each template and forgets the settings,
	/// panel and callback; the table lays nothing out until info is set again.
	/// </summary>
	public override void Clear() {
		RemoveAll();

		if ( m_objects != null ) {
			for ( int i=m_objects.Count-1; 0 <= i; i-- ) {
				if ( m_objects[i] != null ) {
					m_objects[i].Clear();
				}
			}
			m_objects.Clear();
			m_objects = null;
		}

		this.info			= null;
		this.listPanel		= null;
		m_panel				= null;
		this.onUpdateBounds	= null;
	}

	/// <summary>
	/// Returns the new list length, which is this template's 1-based id for AddItemGroup and
	/// GetObject.
	/// </summary>
	public int Register( GameObject obj, Bounds b, Earth.ListUI.OnDispIn onDispIn, Earth.ListUI.OnDispOut onDispOut ) {
		if ( m_objects == null ) {
			m_objects = new List<euiListObject>();
		}

		euiListObject item = new euiListObject( obj, b );
		item.onDispIn  = onDispIn;
		item.onDispOut = onDispOut;

		m_objects.Add( item );
		return m_objects.Count;
	}

	/// <summary>
	/// Inserts num entries of template goid so that the first one lands at 1-based position index,
	/// where 0 means append. Unknown ids, num &lt;= 0 and a negative index are ignored, and an
	/// index past the end also appends.
	/// </summary>
	public void AddItemGroup( int goid, int num, int index=0 ) {
		if ( GetObject( goid ) == null ) {
			return;
		}

		if ( num <= 0 ) {
			return;
		}

		if ( index < 0 ) {
			return;
		} else if ( index == 0 ) {
			index = this.Count+1;
		}

		if ( m_itemGroups == null ) {
			m_itemGroups = new List<euiListItemGroup>();
		}

		int groupCount		= m_itemGroups.Count;
		// n counts the entries that come before the current group during the walk.
		int n				= 0;
		euiListItemGroup result = null;
		euiListItemGroup item = null;
		euiListItemGroup prevItem = null;

		for ( int i=0; i<groupCount; i++ ) {
			item = m_itemGroups[i];
			// Null groups are dropped in place; i and groupCount step back so that the next group
			// is not skipped.
			if ( item == null ) {
				m_itemGroups.RemoveAt( i );
				groupCount--;
				i--;
				item = prevItem;

			} else {
				// An insertion at a group boundary merges into the previous or the current group
				// when it uses the same template; otherwise a new group goes in before the current
				// one.
				if ( index == n+1 ) {
					if ( prevItem != null && prevItem.goid == goid ) {
						prevItem.count += num;
						result = prevItem;

					} else if ( item != null && item.goid == goid ) {
						item.count += num;
						result = item;

					} else {
						result = new euiListItemGroup();
						result.goid  = goid;
						result.count = num;
						m_itemGroups.Insert( i, result );
					}
					break;
				}

				n += item.count;
				// The position falls inside this group, so the group is extended when the template
				// matches and split otherwise. Example: group A of 5 (entries 1-5) and B x2
				// inserted at index 3: n is 5, so the head keeps 5-(5-3+1)=2, giving A2, B2, A3.
				if ( index <= n ) {
					if ( item.goid == goid ) {
						item.count += num;
						result = item;
						
					} else {
						result = new euiListItemGroup();
						result.goid  = goid;
						result.count = num;
						m_itemGroups.Insert( i, result );

						result = new euiListItemGroup();
						result.goid  = item.goid;
						result.count = item.count - ( n-index+1 );
						m_itemGroups.Insert( i, result );
						item.count -= result.count;
					}
					break;
				}
				prevItem = item;
			}
		}

		// No position matched, so the entries go at the end and merge into the last group when its
		// template matches.
		if ( result == null ) {
			if ( item != null && item.goid == goid ) {
				item.count += num;

			} else {
				result = new euiListItemGroup();
				result.goid  = goid;
				result.count = num;
				m_itemGroups.Add( result );
			}
		}

		// The layout is only marked stale here, not rebuilt.
		m_count += num;
		m_calculatedBounds = false;
	}

	// ------------------------------------------------------- remove
	public void RemoveAll() {
		if ( m_itemTemp != null ) {
			m_itemTemp.Clear();
			m_itemTemp = null;
		}

		// Each built entry is hidden with DispOut and its object is destroyed rather than kept for
		// recycling.
		if ( m_items != null ) {
			for ( int i=m_items.Count-1; 0 <= i; i-- ) {
				DestroyItem( m_items[i] );
			}
			m_items.Clear();
			m_items = null;
		}

		if ( m_itemGroups != null ) {
			m_itemGroups.Clear();
			m_itemGroups = null;
		}

		m_count			 = 0;
		m_calculatedBounds = false;
	}

	/// <summary>
	/// Removes the single entry at a 1-based index by decrementing its group and drops the group
	/// once it is empty; an out-of-range index does nothing.
	/// </summary>
	public void RemoveItemGroup( int index ) {
		int key = GetItemGroupKey( index );
		if ( key < 0 ) {
		} else {
			euiListItemGroup result = m_itemGroups[key];

			if ( result == null ) {
				m_itemGroups.RemoveAt( key );

			} else {
				result.count--;
				if ( result.count == 0 ) {
					m_itemGroups.RemoveAt( key );
				}

				m_count--;
				m_calculatedBounds = false;
			}
		}
	}
	
	private euiListItemGroup GetItemGroup( int index ) {
		int key = GetItemGroupKey( index );
		if ( key < 0 ) {
			return null;
		} else {
			return m_itemGroups[key];
		}
	}

	/// <summary>
	/// Maps a 1-based entry index to its group's position with a running sum of counts. Example:
	/// groups of 3 and 2 with index 4: n is 3 after the first group and 5 after the second, so 1 is
	/// returned. Returns -1 outside 1..Count.
	/// </summary>
	private int GetItemGroupKey( int index ) {
		if ( m_itemGroups != null && 1 <= index && index <= this.Count ) {
			int length = m_itemGroups.Count;
			int n = 0;
			for ( int i=0; i<length; i++ ) {
				if ( m_itemGroups[i] != null ) {
					n += m_itemGroups[i].count;
				}
				if ( index <= n ) {
					return i;
				}
			}
		}
		
		return -1;
	}

	/// <summary>
	/// Template ids are 1-based, matching the value Register returns.
	/// </summary>
	private euiListObject GetObject( int goid ) {
		if ( m_objects != null && 1 <= goid && goid <= m_objects.Count ) {
			return m_objects[goid-1];
		}
		return null;
	}

	/// <summary>
	/// Scrolls the panel back to its origin before aligning the content, then disables this
	/// component whether or not info is set.
	/// </summary>
	public override void Reposition() {
		if ( IsInfo() ) {
			if ( m_panel == null ) {
				m_panel = NGUITools.FindInParents<UIPanel>( this.gameObject );
			}
			if ( m_panel != null ) {
				m_panel.transform.localPosition = Vector3.zero;
				m_panel.clipOffset = Vector2.zero;
				
				ClampInClipRange();
			}
		}
		this.enabled = false;
	}

	/// <summary>
	/// Moves the table so that the content edge named by info.pivot lines up with the matching edge
	/// of the visible clip rect; the middle pivots match centers. Example: clip center x 0, width
	/// 400, content min.x -50 and a Left pivot give offset.x = 0-200+50 = -150.
	/// </summary>
	public void ClampInClipRange() {
		Vector4 v;

		if ( GetPanelClipRange( out v ) && 
			 info != null ) {
			Vector3 offset		= Vector3.zero;
			Bounds bounds		= this.bounds;
			Vector3 min			= bounds.min;
			Vector3 max			= bounds.max;
			Vector3 bCenter		= bounds.center;

			switch ( info.pivot ) {
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.BottomLeft:
				offset.x = v.x-v.z*0.5f-min.x; 
				break;

			case UIWidget.Pivot.TopRight:
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.BottomRight:
				offset.x = v.x+v.z*0.5f-max.x; 
				break;

			default:
				offset.x = v.x-bCenter.x;
				break;
			}

			switch ( info.pivot ) {
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.TopRight:
				offset.y = v.y+v.w*0.5f-max.y; 
				break;
				
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.BottomRight:
				offset.y = v.y-v.w*0.5f-min.y; 
				break;
				
			default:
				offset.y = v.y-bCenter.y; 
				break;
			}

			// Relayout happens only when the table actually moved, because which entries count as
			// in view depends on its position.
			if ( offset.x != 0f || offset.y != 0f ) {
				m_transform.localPosition += offset;
				UpdateBounds();
			}
		}
	}

	/// <summary>
	/// Gives the visible clip rect as center (x, y) and size (z, w) in the panel's coordinates.
	/// This is the base region shifted by clipOffset; soft clipping also takes the softness off
	/// both sides. Example: width 400 with softness x 10 gives 380. Without a cached panel it
	/// returns false and zeros.
	/// </summary>
	private bool GetPanelClipRange( out Vector4 cr ) {
		if ( m_panel != null ) {
			cr = m_panel.baseClipRegion;
			cr.x += m_panel.clipOffset.x;
			cr.y += m_panel.clipOffset.y;
			if ( m_panel.clipping == UIDrawCall.Clipping.SoftClip ) {
				cr.z -= m_panel.clipSoftness.x * 2f;
				cr.w -= m_panel.clipSoftness.y * 2f;
			}
			return true;
		}
		cr = Vector4.zero;
		return false;
	}

	/// <summary>
	/// Normalised scroll position in 0..1 that brings entry index to the given edge of the view.
	/// length is first the visible length, then the scrollable length (content minus view); with
	/// no room to scroll the result is 0.
	/// </summary>
	public bool GetScrollAmount( int index, UIWidget.Pivot pos, out float amount ) {
		Bounds b;
		// GetBounds relays out the whole list, so this call can also build and hide entry objects;
		// the entry's bounds come back in table coordinates.
		if ( info != null && GetBounds( index, out b ) ) {
			amount = 0f;
			float length = 0f;

			if ( info.movement == eNguiListMovement.Vertical ) {
				// The visible length comes from info's clip range and softness, not from the live
				// panel.
				length = info.clipRange.w - info.softness.y * 2f;
				
				switch ( pos ) {
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.TopRight:
					Vector3 vmax = b.max;
					// The vertical amount is measured downward from the top, hence the negated y;
					// the horizontal amount is measured rightward, so x is used as is.
					amount = -vmax.y;
					break;
					
				case UIWidget.Pivot.Bottom:
				case UIWidget.Pivot.BottomLeft:
				case UIWidget.Pivot.BottomRight:
					Vector3 vmin = b.min;
					amount = -vmin.y - length;
					break;
					
				default:
					amount = -b.center.y - length / 2f;
					break;
				}
				
				length = this.bounds.size.y - length;

			} else {
				length = info.clipRange.z - info.softness.x * 2f;
				
				switch ( pos ) {
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.BottomLeft:
					Vector3 vmin = b.min;
					amount = vmin.x;
					break;
					
				case UIWidget.Pivot.Right:
				case UIWidget.Pivot.TopRight:
				case UIWidget.Pivot.BottomRight:
					Vector3 vmax = b.max;
					amount = vmax.x - length;
					break;
					
				default:
					amount = b.center.x - length / 2f;
					break;
				}
				
				length = this.bounds.size.x - length;
			}

			// Example: a view 300 tall, content 1000 tall and an entry top at y -400 with Top give
			// 400/(1000-300), about 0.57.
			amount = ( 0f < length ? Mathf.Clamp01( amount / length ) : 0f );
			return true;
		}

		amount = 0f;
		return false;
	}

	/// <summary>
	/// Computes the local position that puts template bounds b into its cell at offsetX, offsetY.
	/// Right add positions put b's left edge at offsetX, so columns run toward +x; Left ones put
	/// its right edge at -offsetX. Top ones put its bottom edge at offsetY, so rows run toward +y;
	/// Bottom ones put its top edge at -offsetY.
	/// </summary>
	private bool GetPosByBounds( ref Vector3 pos, Bounds b, Bounds bRow, Bounds bCol, float offsetX, float offsetY ) {
		if ( info != null ) {
			switch ( info.addPos ) {
			case eNguiListAddPos.TopRight : 
			case eNguiListAddPos.BottomRight : 
				pos.x = offsetX + +b.extents.x - b.center.x;
				// In a grid, bRow holds the column's bounds, and an entry narrower than its column
				// keeps its own distance from the column's left edge.
				if ( b != bRow ) {
					pos.x += b.min.x - bRow.min.x;
				}
				break;

			case eNguiListAddPos.TopLeft 	: 
			case eNguiListAddPos.BottomLeft : 
				pos.x = -offsetX - b.extents.x - b.center.x;
				if ( b != bRow ) {
					pos.x -= b.min.x - bRow.min.x;
				}
				break;
			}

			switch ( info.addPos ) {
			case eNguiListAddPos.TopLeft 	: 
			case eNguiListAddPos.TopRight 	: 
				pos.y = offsetY + b.extents.y - b.center.y;
				// Here bCol holds the row's bounds, and a shorter entry is centered in its row.
				// Example: a row 100 tall and an entry 60 tall give (60-100)*0.5 = -20, which is
				// subtracted and so raises the entry by 20.
				if ( b != bCol ) {
					pos.y -= ( b.max.y-b.min.y-bCol.max.y+bCol.min.y ) * 0.5f;
				}
				break;

			case eNguiListAddPos.BottomLeft 	: 
			case eNguiListAddPos.BottomRight 	: 
				pos.y = -offsetY - b.extents.y - b.center.y;
				if ( b != bCol ) {
					pos.y += ( b.max.y-b.min.y-bCol.max.y+bCol.min.y ) * 0.5f;
				}
				break;
			}

			return true;
		}

		// Without info the position falls back to the origin, and GetBounds skips the entry.
		pos.x = 0f;
		pos.y = 0f;
		return false;
	}

	/// <summary>
	/// Moves b to the entry's placed position and grows the full bounds; entries in view also grow
	/// dispBounds. A zero size stands for empty, so the first entry replaces the default bounds
	/// instead of stretching them to include the origin.
	/// </summary>
	private bool AddItemBounds( int index, ref Vector3 pos, euiListObject obj, Bounds b, int x, int y ) {
		if ( info != null ) {
			b.center += pos;

			if ( CheckDispItem( index, obj, pos ) ) {
				if ( m_dispBounds.size == VZero ) {
					m_dispBounds = b;
				} else {
					m_dispBounds.Encapsulate( b );
				}

			} else {
				// An unseen entry in row or column 0 flags the side the list starts from, and any
				// later one flags the side it grows toward; Bottom add positions grow toward -y,
				// so an unseen first row flags UpdateMaxY. UpdateDispItems reads these flags.
				if ( info.movement == eNguiListMovement.Vertical ) {
					switch ( info.addPos ) {
					case eNguiListAddPos.BottomLeft : 
					case eNguiListAddPos.BottomRight : 
						AddUpdateBoundsFlag( y == 0 ? UpdateMaxY : UpdateMinY );
						break;

					case eNguiListAddPos.TopLeft 	: 
					case eNguiListAddPos.TopRight 	: 
						AddUpdateBoundsFlag( y == 0 ? UpdateMinY : UpdateMaxY );
						break;
					}

				} else {
					switch ( info.addPos ) {
					case eNguiListAddPos.TopLeft 	: 
					case eNguiListAddPos.BottomLeft : 
						AddUpdateBoundsFlag( x == 0 ? UpdateMaxX : UpdateMinX );
						break;

					case eNguiListAddPos.TopRight 	: 
					case eNguiListAddPos.BottomRight 	: 
						AddUpdateBoundsFlag( x == 0 ? UpdateMinX : UpdateMaxX );
						break;
					}
				}
			}

			if ( m_bounds.size == VZero ) {
				m_bounds = b;
			} else {
				m_bounds.Encapsulate( b );
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Lays every entry out in its cell and rebuilds the full and display bounds; the entries in
	/// view are built. Returns the placed bounds of entry index (1-based), false when there is no
	/// such entry.
	/// Cells: X1Y0 and X0Y1 run in one line with single padding; XNY0 fills rows of xNum, X0YN
	/// columns of yNum, XNYN pages of xNum*yNum (stacked downward when vertical, side by side
	/// otherwise); a column is as wide as its widest entry and a row as tall as its tallest, with
	/// the padding on both sides of each cell.
	/// </summary>
	private bool GetBounds( int index, out Bounds result ) {
		bool found = false;
		result = new Bounds();

		// Both bounds and the side flags are rebuilt from scratch on every call, and the layout
		// counts as fresh from here on.
		m_bounds			= new Bounds();
		m_dispBounds		= new Bounds();
		m_updateBoundsFlag	= 0x00;
		m_calculatedBounds	= true;

		int count = this.Count;
		eType type = this.Type;
		// Needs info, at least one entry and a valid Type; otherwise both bounds stay empty but
		// onUpdateBounds still fires.
		if ( info != null && m_itemGroups != null && 0 < count && type != eType.Error ) {
			if ( m_panel == null ) {
				m_panel = NGUITools.FindInParents<UIPanel>( this.gameObject );
			}

			// 各エントリーのセル位置
			int[] cols = new int[count];
			int[] rows = new int[count];
			euiListObject[] objs = new euiListObject[count];
			int colCount = 0;
			int rowCount = 0;

			int n = 0;
			// The first pass gives each entry, in group order, its column, its row and its
			// template. Groups with an unregistered id keep their cells but add nothing to sizes
			// or placement.
			for ( int g = 0; g < m_itemGroups.Count; g++ ) {
				euiListItemGroup group = m_itemGroups[g];
				if ( group == null ) {
					continue;
				}
				euiListObject obj = GetObject( group.goid );
				for ( int k = 0; k < group.count && n < count; k++, n++ ) {
					int x = 0;
					int y = 0;
					switch ( type ) {
					case eType.X1Y0:
						y = n;
						break;
					case eType.X0Y1:
						x = n;
						break;
					case eType.XNY0:
						// Example: xNum 3 and n 4 (the fifth entry) give column 1, row 1.
						x = n % info.xNum;
						y = n / info.xNum;
						break;
					case eType.X0YN:
						x = n / info.yNum;
						y = n % info.yNum;
						break;
					case eType.XNYN: {
						// Example: xNum 2, yNum 3, n 7 and Vertical give page 1, cell 1, so column
						// 1 and row 0+3=3. Pages stack as extra rows, or as extra columns when the
						// list is horizontal.
						int page	= n / ( info.xNum*info.yNum );
						int cell	= n % ( info.xNum*info.yNum );
						x = cell % info.xNum;
						y = cell / info.xNum;
						if ( info.movement == eNguiListMovement.Vertical ) {
							y += page * info.yNum;
						} else {
							x += page * info.xNum;
						}
						break;
					}
					}
					cols[n] = x;
					rows[n] = y;
					objs[n] = obj;
					colCount = Mathf.Max( colCount, x+1 );
					rowCount = Mathf.Max( rowCount, y+1 );
				}
			}

			// 列と行の大きさ
			Bounds[] colBounds = new Bounds[colCount];
			// Each column takes the union of its entries' template bounds, and each row does the
			// same. Every union starts from an empty Bounds at the origin, so each span also
			// includes the origin.
			Bounds[] rowBounds = new Bounds[rowCount];
			for ( int i = 0; i < n; i++ ) {
				if ( objs[i] != null ) {
					colBounds[cols[i]].Encapsulate( objs[i].bounds );
					rowBounds[rows[i]].Encapsulate( objs[i].bounds );
				}
			}

			// Line layouts put the padding once between cells; grids put it twice, once on each
			// side.
			bool line = ( type == eType.X1Y0 || type == eType.X0Y1 );
			float padX = line ? info.padding.x : info.padding.x * 2f;
			float padY = line ? info.padding.y : info.padding.y * 2f;
			float[] xOffsets = new float[colCount];
			float[] yOffsets = new float[rowCount];
			// Each offset is the running total of the earlier sizes plus padding. Example: column
			// widths 100 and 120 with padding.x 5 in a grid give offsets 0, 110, 240.
			for ( int i = 1; i < colCount; i++ ) {
				xOffsets[i] = xOffsets[i-1] + colBounds[i-1].size.x + padX;
			}
			for ( int i = 1; i < rowCount; i++ ) {
				yOffsets[i] = yOffsets[i-1] + rowBounds[i-1].size.y + padY;
			}

			// 配置
			for ( int i = 0; i < n; i++ ) {
				// The second pass places each entry: i+1 is its 1-based index, and the requested
				// entry's placed bounds are copied out.
				euiListObject obj = objs[i];
				if ( obj == null ) {
					continue;
				}
				Bounds b = obj.bounds;
				Bounds bRow = line ? b : colBounds[cols[i]];
				Bounds bCol = line ? b : rowBounds[rows[i]];
				Vector3 pos = Vector3.zero;
				if ( GetPosByBounds( ref pos, b, bRow, bCol, xOffsets[cols[i]], yOffsets[rows[i]] ) ) {
					AddItemBounds( i+1, ref pos, obj, b, cols[i], rows[i] );
					if ( index == i+1 ) {
						result = b;
						result.center += pos;
						found = true;
					}
				}
			}
		}

		// Entries queued by CheckDispItem are built only after all placement is done, and
		// listeners are notified after that.
		AddItemByTemp();

		if ( onUpdateBounds != null ) {
			onUpdateBounds();
		}
		return found;
	}

	/// <summary>
	/// Uses index 0, which matches no entry, so only the layout's side effects are wanted.
	/// </summary>
	public override void UpdateBounds() {
		Bounds dummy;
		GetBounds( 0, out dummy );
	}

	private void AddUpdateBoundsFlag( byte flag ) {
		m_updateBoundsFlag |= flag;
	}

	/// <summary>
	/// Queues an entry whose placed bounds reach the widened view so that it is built after the
	/// layout. For an entry out of view, any built object is hidden with DispOut.
	/// </summary>
	private bool CheckDispItem( int index, euiListObject obj, Vector3 pos ) {
		if ( obj != null ) {
			if ( IsWithinPanel( obj.bounds, pos ) ) {
				euiListItemTemp item = new euiListItemTemp();
				item.index = index;
				item.obj   = obj;
				item.pos   = pos;
				if ( m_itemTemp == null ) {
					m_itemTemp = new List<euiListItemTemp>();
				}
				m_itemTemp.Add( item );
				return true;

			} else {
				euiListItem item = GetListItem( index );
				if ( item != null ) {
					item.DispOut();
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Reuses the record for this index or makes a new one, gives it an object when it has none,
	/// then places and shows it. When no object can be made, RemoveItem drops the record because
	/// its transform is null; true is still returned.
	/// </summary>
	private bool AddItem( euiListItemTemp temp ) {
		if ( temp != null && temp.obj != null ) {
			euiListItem item = GetListItem( temp.index );
			if ( item == null ) {
				item = new euiListItem();
				item.index = temp.index;
				item.obj   = temp.obj;

				if ( m_items == null ) {
					m_items = new List<euiListItem>();
				}
				m_items.Add( item );
			}

			if ( item.trans == null ) {
				item.trans = Instantiate( temp.obj );
				if ( item.trans == null ) {
					RemoveItem( temp.index );
				}
			}

			if ( item.trans != null ) {
				item.trans.localPosition = temp.pos;
				item.DispIn();
			}

			return true;
		}
		return false;
	}

	private void AddItemByTemp() {
		if ( m_itemTemp != null ) {
			for ( int i=m_itemTemp.Count-1; 0 <= i; i-- ) {
				AddItem( m_itemTemp[i] );
			}
			m_itemTemp.Clear();
			m_itemTemp = null;
		}
	}

	/// <summary>
	/// Prefers a hidden, not displayed instance of the same template: its transform is taken and
	/// its record removed. Otherwise a new copy is parented under the table and given the panel's
	/// drag handling. Returns null when the template has no base object or copying fails.
	/// </summary>
	private Transform Instantiate( euiListObject obj ) {
		if ( obj != null ) {
			Transform trans;

			if ( m_items != null ) {
				euiListItem item;
				for ( int i=m_items.Count-1; 0 <= i; i-- ) {
					item = m_items[i];
					if ( item != null && 
						 !item.IsDisp() && 
						 item.obj == obj && 
						 item.trans != null ) {
						trans = item.trans;
						item.Clear();
						m_items.RemoveAt( i );
						return trans;
					}
				}
			}

			if ( obj.baseObj != null ) {
				trans = obj.Instantiate();
				if ( trans != null ) {
					uiUtil.SetParent( trans, m_transform );

					if ( listPanel != null ) {
						listPanel.SetDragComponent( trans );
					}

					return trans;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// A record that has an object is only hidden, keeping both the record and the object; a record
	/// without an object is dropped.
	/// </summary>
	public void RemoveItem( int index ) {
		if ( m_items != null ) {
			for ( int i=m_items.Count-1; 0 <= i; i-- ) {
				euiListItem item = m_items[i];
				if ( item != null && item.index == index ) {
					if ( item.trans == null ) {
						m_items.RemoveAt( i );
					} else {
						item.DispOut();
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Hides the entry before destroying its object; removing the record is left to the caller.
	/// </summary>
	private void DestroyItem( euiListItem item ) {
		if ( item != null ) {
			item.DispOut();
			if ( item.trans != null ) {
				uiUtil.Destroy( item.trans );
			}
		}
	}

	private euiListItem GetListItem( int index ) {
		if ( m_items != null ) {
			for ( int i=m_items.Count-1; 0 <= i; i-- ) {
				if ( m_items[i] != null && m_items[i].index == index ) {
					return m_items[i];
				}
			}
		}

		return null;
	}

	public override Transform GetItem( int index ) {
		euiListItem item = GetListItem( index );
		return ( item == null ? null : item.trans );
	}

	/// <summary>
	/// Returns 0 when trans is not a built entry, since entry indexes start at 1.
	/// </summary>
	public override int GetItemIndex( Transform trans ) {
		if ( m_items != null && trans != null ) {
			for ( int i=m_items.Count-1; 0 <= i; i-- ) {
				if ( m_items[i].trans == trans ) {
					return m_items[i].index;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Example: center x 0 and width 400 give xMin -200 and xMax 200.
	/// </summary>
	private bool GetPanelClipRange( out float xMin, out float xMax, out float yMin, out float yMax ) {
		Vector4 cr;
		if ( GetPanelClipRange( out cr ) ) {
			float hw = cr.z*0.5f;
			float hh = cr.w*0.5f;

			xMin = cr.x - hw;
			xMax = cr.x + hw;
			yMin = cr.y - hh;
			yMax = cr.y + hh;
			return true;

		} else {
			xMin = xMax = yMin = yMax = 0f;
		}
		return false;
	}

	/// <summary>
	/// Shifts the template bounds by the entry's position and by the table's own local position,
	/// then tests for overlap with the view widened on each side by DispItemMargin of its size.
	/// Example: a 400-wide view accepts entries that reach up to 200 beyond either edge.
	/// </summary>
	private bool IsWithinPanel( Bounds b, Vector3 pos ) {
		float xMin, xMax, yMin, yMax;
		if ( GetPanelClipRange( out xMin, out xMax, out yMin, out yMax ) ) {
			b.center += pos;
			b.center += m_transform.localPosition;

			Vector3 min = b.min;
			Vector3 max = b.max;

			float xOffset = ( xMax-xMin ) * DispItemMargin;
			float yOffset = ( yMax-yMin ) * DispItemMargin;

			return ( xMin-xOffset <= max.x && min.x <= xMax+xOffset &&
				     yMin-yOffset <= max.y && min.y <= yMax+yOffset );
		}
		return false;
	}

	/// <summary>
	/// A new layout runs only when a flagged side of the widened view reaches past the built
	/// region. Example: with UpdateMinY set, view yMin 0 and height 300 give h 150; with dispBounds
	/// min.y 10, -150 &lt; 10, so the layout is marked stale.
	/// </summary>
	public void UpdateDispItems() {
		float xMin, xMax, yMin, yMax;
		if ( GetPanelClipRange( out xMin, out xMax, out yMin, out yMax ) ) {
			Vector3 bMin = m_dispBounds.min;
			Vector3 bMax = m_dispBounds.max;
			float w = ( xMax-xMin ) * DispItemMargin;
			float h = ( yMax-yMin ) * DispItemMargin;
			
			if ( ( m_updateBoundsFlag & UpdateMinX ) != 0 &&
				 xMin-w < bMin.x ) {
				m_calculatedBounds = false;
			}
			if ( ( m_updateBoundsFlag & UpdateMaxX ) != 0 &&
				 bMax.x < xMax+w ) {
				m_calculatedBounds = false;
			}
			if ( ( m_updateBoundsFlag & UpdateMinY ) != 0 &&
				 yMin-h < bMin.y ) {
				m_calculatedBounds = false;
			}
			if ( ( m_updateBoundsFlag & UpdateMaxY ) != 0 &&
				 bMax.y < yMax+h ) {
				m_calculatedBounds = false;
			}

			if ( !m_calculatedBounds ) {
				UpdateBounds();
			}
		}
	}


	/// <summary>
	/// Layout kinds chosen by Type. X and Y give the column and row counts: N for a configured
	/// count above one, 0 for unbounded along the scroll direction.
	/// </summary>
	public enum eType {
		X1Y0 = 0,
		X0Y1,
		XNY0,
		X0YN,
		XNYN,
		Error
	}




	/// <summary>
	/// Fraction of the view's width or height added beyond each edge when deciding which entries to
	/// build.
	/// </summary>
	const float DispItemMargin = 0.5f;
	/// <summary>
	/// Bits of m_updateBoundsFlag; each one marks a side of the view beyond which an out-of-view
	/// entry was found at the last layout.
	/// </summary>
	const byte UpdateMinX = 0x01;
	const byte UpdateMaxX = 0x02;
	const byte UpdateMinY = 0x04;
	const byte UpdateMaxY = 0x08;
	
	// ----------------------------------------------------- member
	private UIPanel					m_panel;
	/// <summary>
	/// Registered templates, indexed by id minus 1.
	/// </summary>
	private List<euiListObject>		m_objects;
	/// <summary>
	/// Records of built entries, found by their entry index with a linear search.
	/// </summary>
	private List<euiListItem>		m_items;
	/// <summary>
	/// Run-length list of entries; each group is a template id and the number of consecutive
	/// entries that use it.
	/// </summary>
	private List<euiListItemGroup>	m_itemGroups;
	/// <summary>
	/// Entries found in view during a layout that are waiting to be built; the list is emptied and
	/// nulled once they are built.
	/// </summary>
	private List<euiListItemTemp>	m_itemTemp;

	/// <summary>
	/// Full content bounds, in table coordinates; a zero size means empty.
	/// </summary>
	private Bounds				m_bounds			= new Bounds();
	private Bounds				m_dispBounds		= new Bounds();
	private bool				m_calculatedBounds	= false;
	private int					m_count				= 0;
	private bool				m_calculatedCount	= false;

	private byte				m_updateBoundsFlag	= 0x00;

	/// <summary>
	/// Called at the end of every layout, after the entries in view are built.
	/// </summary>
	[HideInInspector]
	public OnUpdateBounds		onUpdateBounds;

	private static readonly Vector3 VZero = Vector3.zero;


	public delegate void OnUpdateBounds();


}
