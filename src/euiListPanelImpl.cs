/*
 * Builds a clipped, scrollable list on an NGUI-style panel. The public Settings creates the panel
 * under this object, clamps the grid counts and runs InitList, which creates three parts once: a
 * table child, a scroll view on the panel, and a collider child that passes drags to the view. The
 * parameterless Settings then copies the list info into the clip region, collider box, table and
 * scroll direction, and can start an asynchronous scroll bar load whose callback sizes and places
 * the bar. colliderDepth drives the depths of the drag widget and the bar widgets. Scroll and
 * GetScrollValue map one amount onto the list's movement axis.
 */
using UnityEngine;

public abstract class euiListPanelImpl<View,Drag,Table> : euiListPanelInterface where View : euiScrollView where Drag : euiScrollDrag where Table : euiListTableInterface {
	protected View m_view         = null;
	protected GameObject m_tableObj = null;
	protected Table  m_table      = null;
	protected GameObject m_colObj = null;
	protected BoxCollider m_collider = null;

    protected nguiObject m_barObj  = null;
    protected EarthUIScrollBar m_bar = null;

    /// <summary>
    /// Base depth for the drag widget; the bar background is drawn at this value plus 1 and the
    /// foreground at plus 2 (1000, 1001, 1002 by default).
    /// </summary>
    private int m_colliderDepth = 1000;

	public  View view { get { return m_view; } }
	public  GameObject tableObject { get { return m_tableObj; } }
	public  Table table { get { return m_table; } }

    /// <summary>
    /// The setter reapplies depths at once, so it works whether the bar has loaded yet or not.
    /// </summary>
    public  int colliderDepth { 
    	get { return m_colliderDepth; } 
    	set { m_colliderDepth = value; UpdateDepth(); } 
    }

	/// <summary>
	/// Runs once, and only after a panel exists. The order matters: the table must exist before the
	/// scroll view receives it, and the view before the drag component is pointed at it.
	/// </summary>
	protected override void InitList() {
		if( !m_isInit && m_panelObj!=null ){
			SetupUIPanel();
			SetupListTable();
			SetupScrollView();
			SetupScrollDrag();
			m_isInit = true;
		}
	}
	protected virtual void SetupUIPanel() {
		if( m_panel!=null ){
			// Soft clipping with zero softness and an empty region until Settings supplies
			// clipRange and softness.
			m_panel.clipping = UIDrawCall.Clipping.SoftClip;
			m_panel.clipSoftness = Vector2.zero;
			m_panel.baseClipRegion = Vector4.zero;
		}
	}
	protected virtual void SetupListTable() {
		if( m_tableObj==null && m_panelObj!=null ){
			m_tableObj = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject( "Table", -1 );
			uiUtil.SetParent( m_tableObj, m_panelObj );
			m_table = m_tableObj.AddComponent<Table>();
		}
	}
	protected virtual void SetupScrollView() {
		if( m_view==null && m_panelObj!=null ){
			m_view = m_panelObj.AddComponent<View>();
			m_view.dragEffect = eUIDragEffect.MomentumAndSpring;
			m_view.restrictWithinPanel = true;
			m_view.disableDragIfFits = false;
			m_view.iOSDragEmulation = true;
			m_view.momentumAmount = MomentumAmount;
			m_view.relativePositionOnReset = Vector2.zero;
			m_view.table = m_table;
		}
	}
	protected virtual void SetupScrollDrag() {
		// The collider object is reused if present, and components are added only when missing, so
		// repeated calls do not stack duplicates. The collider starts zero-sized and disabled;
		// Settings sizes it and UpdateVisible or SetTouchEnable enables it.
		if( m_colObj==null ){
			m_colObj = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject( "Collider", -1 );
			uiUtil.SetParent( m_colObj, this.gameObject );
		}
		m_collider = NGUITools.AddMissingComponent<BoxCollider>( m_colObj );
		m_collider.center = Vector3.zero;
		m_collider.size = Vector3.zero;
		m_collider.enabled = false;
		NGUITools.AddMissingComponent<UIWidget>( m_colObj );
		UpdateDepth();
		NGUITools.AddMissingComponent<Drag>( m_colObj ).scrollView = m_view;
	}

	/// <summary>
	/// Only the first call, before init, creates the panel and stores the info; later calls ignore
	/// both arguments and just reapply the stored info.
	/// </summary>
	public override void Settings(nguiListInfo info, int renderQueue) {
		if( !m_isInit ){
			if( m_panel==null ){
				m_panel = SingletonMonoBehaviour<nguiMng>.instance.CreatePanelObject( "Panel", renderQueue );
				if( m_panel!=null ){
					m_panelObj = m_panel.gameObject;
					uiUtil.SetParent( m_panelObj, this.gameObject );
				}
			}
			m_info = info;
			if(m_info!=null){
				// Negative counts become 0, which the movement switch below treats as unspecified.
				if( m_info.xNum<0 ){
					m_info.xNum = 0;
				}
				if( m_info.yNum<0 ){
					m_info.yNum = 0;
				}
			}
			InitList();
		}
		Settings();
	}
	protected override void Settings() {
		InitList();
		if( m_info!=null ){
			if( m_panel!=null ){
				m_panel.baseClipRegion = m_info.clipRange;
				// Zero softness keeps the zero softness set in SetupUIPanel.
				if( m_info.softness.x!=0.0f || m_info.softness.y!=0.0f ){
					m_panel.clipping = UIDrawCall.Clipping.SoftClip;
					m_panel.clipSoftness = m_info.softness;
				}
			}
			if( m_collider!=null ){
				m_collider.center = m_info.center;
				m_collider.size = m_info.size;
			}
			if( m_table!=null ){
				m_table.info = m_info;
			}
			// When both counts are 0, a vertical list becomes one column (xNum=1) and a horizontal
			// list one row (yNum=1). The table sees this change because it was handed the same
			// info object above.
			switch( m_info.movement ){
			case eNguiListMovement.Vertical:
				m_view.movement = eUIScrollMovement.Vertical;
				if( m_info.xNum==0 && m_info.yNum==0 ){
					m_info.xNum = 1;
				}
				break;
			case eNguiListMovement.Horizontal:
				m_view.movement = eUIScrollMovement.Horizontal;
				if( m_info.xNum==0 && m_info.yNum==0 ){
					m_info.yNum = 1;
				}
				break;
			}
			m_view.pivot = (m_info!=null) ? m_info.pivot : UIWidget.Pivot.TopLeft;
			if( m_info.scrollBar ){
				LoadScrollBar();
			}
		}
	}
	public override void UpdateVisible() {
		uiUtil.SetActive( this.gameObject, m_visible );
		if( m_collider!=null && m_view!=null ){
			// The drag collider is active only while the list is visible and its view is enabled.
			m_collider.enabled = m_visible & m_view.enabled;
		}
	}
	public void UpdateDepth() {
		if( m_colObj!=null ){
			UIWidget widget = m_colObj.GetComponent<UIWidget>();
			if( widget!=null ){
				widget.depth = m_colliderDepth;
			}
		}
		if( m_bar!=null ){
			if( m_bar.backgroundWidget!=null ){
				m_bar.backgroundWidget.depth = m_colliderDepth+1;
			}
			if( m_bar.foregroundWidget!=null ){
				m_bar.foregroundWidget.depth = m_colliderDepth+2;
			}
		}
	}
	public override void Reposition() {
		if( m_table!=null ){
			m_table.Reposition();
		}
	}
	public override void UpdateBounds() {
		if( m_table!=null ){
			m_table.UpdateBounds();
		}
	}
	/// <summary>
	/// Resets the panel position and clip offset to zero first, so the amount is applied from a
	/// fixed origin. Only the axis matching the movement is set, and only when the view reports it
	/// should move on that axis.
	/// </summary>
	public void Scroll(float amount, bool updateScrollbars=true) {
		if( m_panel!=null ){
			m_panel.transform.localPosition = Vector3.zero;
			m_panel.clipOffset = Vector2.zero;
		}
		if( m_view!=null && m_info!=null ){
			if( m_info.movement == eNguiListMovement.Vertical ){
				if( m_view.shouldMoveVertically ){
					m_view.SetDragAmount( 0.0f, amount, updateScrollbars );
				}
			}else{
				if( m_view.shouldMoveHorizontally ){
					m_view.SetDragAmount( amount, 0.0f, updateScrollbars );
				}
			}
		}
		if( m_panel!=null ){
			// Moves the panel opposite to the new clip offset. It is switched off and on only if
			// it was already enabled, so it ends enabled.
			m_panel.transform.localPosition = new Vector3( -m_panel.clipOffset.x, -m_panel.clipOffset.y );
			if( m_panel.enabled ){
				m_panel.enabled = false;
				m_panel.enabled = true;
			}
		}
	}
	/// <summary>
	/// Returns the drag amount on the movement axis, or 0 when the view or info is missing.
	/// </summary>
	public float GetScrollValue() {
		if( m_view!=null && m_info!=null ){
			float offsetX, offsetY;
			m_view.GetDragAmount( out offsetX, out offsetY );
			return ( m_info.movement==eNguiListMovement.Vertical ) ? offsetY : offsetX;
		}
		return 0.0f;
	}

	/// <summary>
	/// Any earlier bar is unloaded first. Without info the load priority is 30, and the result
	/// arrives in OnLoadedScrollBar.
	/// </summary>
	protected void LoadScrollBar() {
		UnloadScrollBar();
		int loadPriority = (m_info!=null) ? m_info.loadPriority : 30;
		m_barObj = new nguiObject( "Scroll_Bar", loadPriority );
		m_barObj.callback = OnLoadedScrollBar;
	}
	protected void UnloadScrollBar() {
		if( m_barObj!=null ){
			m_barObj.Unload();
			m_barObj = null;
			m_bar = null;
		}
	}
	/// <summary>
	/// Reports true when no bar was requested, so a caller waiting for the load is not held up.
	/// </summary>
	protected bool IsLoadedScrollBar() {
		if( m_barObj!=null ){
			return m_barObj.isLoaded;
		}
		return true;
	}
	protected void OnLoadedScrollBar(nguiObject barObj) {
		// Ignores a callback that arrives after UnloadScrollBar or before the view exists. The
		// parent is scaled by half of scrollBarScale, so a value of 2 gives scale 1.
		if( m_barObj!=null && m_info!=null && m_view!=null && m_barObj.isLoaded ){
			GameObject parentObj = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject( "ScrollBar", -1 );
			Transform parentTrans = parentObj.transform;
			float barScale = m_info.scrollBarScale;
			parentTrans.localScale = Vector3.one*(barScale*0.5f);
			uiUtil.SetParent( parentTrans, this.transform );
			m_barObj.Instantiate( parentTrans );

			m_bar = NGUITools.AddMissingComponent<EarthUIScrollBar>( m_barObj.gameObject );

			UIWidget foregroundWidget = uiUtil.FindComponent<UIWidget>( m_barObj.transform, "Scroll_Bar_Button" );
			UIWidget backgroundWidget = uiUtil.FindComponent<UIWidget>( m_barObj.transform, null );

			// Only vertical lists attach the bar to the view; for other movements the bar is
			// loaded but not wired.
			switch( m_info.movement ){
			case eNguiListMovement.Vertical:
				switch( m_info.pivot ){
				case UIWidget.Pivot.BottomLeft:
				case UIWidget.Pivot.Bottom:
				case UIWidget.Pivot.BottomRight:
					m_bar.Init( UIProgressBar.FillDirection.BottomToTop, 0.0f );
					break;
				default:
					m_bar.Init( UIProgressBar.FillDirection.TopToBottom, 0.0f );
					break;
				}

				m_bar.foregroundWidget = foregroundWidget;
				m_bar.backgroundWidget = backgroundWidget;

				// clipRange x plus half of z gives the right edge of the clip region when x,y is
				// its centre, so the bar is pinned to that side.
				Vector3 pos = new Vector3( (m_info.clipRange.z*0.5f)+m_info.clipRange.x, m_info.clipRange.y );
				uiUtil.LocalPosToScreenPos( ref pos, this.transform );
				uiUtil.FitToScreenPos( m_barObj.transform, uiUtil.Point.Right, pos );

				// The clip height is divided by the accumulated scale to get local widget height.
				// Example: parent scale 1, background scale 1, clip height 400 gives 400. The
				// foreground also multiplies in the background's scale.
				float scale = parentTrans.localScale.y;
				if( backgroundWidget!=null ){
					scale *= backgroundWidget.transform.localScale.y;
					backgroundWidget.height = Mathf.RoundToInt( m_info.clipRange.w / scale );
					uiUtil.SetBoxColliderHeight( backgroundWidget, backgroundWidget.height );
				}
				if( foregroundWidget!=null ){
					scale *= foregroundWidget.transform.localScale.y;
					foregroundWidget.height = Mathf.RoundToInt( m_info.clipRange.w / scale );
					uiUtil.SetBoxColliderHeight( foregroundWidget, foregroundWidget.height );
				}
				m_view.verticalScrollBar = m_bar;
				break;
			}

			UpdateDepth();

			m_view.showScrollBars = eUIShowCondition.OnlyIfNeeded;
			m_view.InitDrag();
		}
	}
	public override void SetTouchEnable(bool touchEnabled) {
		if( m_view!=null ){
			m_view.enabled = touchEnabled;
			if( m_collider!=null ){
				m_collider.enabled = touchEnabled;
			}
		}
	}
	/// <summary>
	/// Adds a drag component to every BoxCollider under trans, inactive ones included, so dragging
	/// on an item also scrolls this view.
	/// </summary>
	public override void SetDragComponent(Transform trans) {
		if( trans!=null ){
			BoxCollider[] colliders = trans.GetComponentsInChildren<BoxCollider>( true );
			for( int i=colliders.Length-1; i>=0; i-- ){
				GameObject colliderObj = colliders[i].gameObject;
				NGUITools.AddMissingComponent<Drag>( colliderObj ).scrollView = m_view;
			}
		}
	}
}
