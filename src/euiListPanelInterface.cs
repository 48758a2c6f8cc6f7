/*
 * Base for list panels. It holds the panel, list info, visibility flag and init flag, and turns
 * show and hide requests into calls to the abstract UpdateVisible. Derived classes build the list
 * and decide what visibility, touch and drag settings actually change.
 */
using UnityEngine;

public abstract class euiListPanelInterface : MonoBehaviour {
	protected GameObject m_panelObj;
	protected UIPanel   m_panel = null;
	protected nguiListInfo m_info = null;

	protected bool m_visible = false;
	protected bool m_isInit = false;

	/// <summary>
	/// Tunables that subclasses may override; MomentumAmount is copied into the scroll view when it
	/// is set up.
	/// </summary>
	protected virtual float MomentumAmount { get { return 35.0f; } }
	protected virtual float FitCenterThreshold { get { return 5.0f; } }

	public UIPanel panel { get { return m_panel; } }
	/// <summary>
	/// Reads 0 when there is no panel; setting it without a panel does nothing.
	/// </summary>
	public int renderQueue { get { return ( m_panel!=null ) ? m_panel.startingRenderQueue : 0; } set { if( m_panel!=null ){ euiRenderQueue.Set( m_panel, value ); } } }
	public nguiListInfo info { get { return m_info; } }

	public bool isInit { get { return m_isInit; } }

	public abstract int Count { get; }

	public abstract void Unload();

	public abstract void Settings(nguiListInfo info, int renderQueue);
	protected abstract void InitList();
	protected abstract void Settings();

	public abstract void Reposition();
	public abstract void UpdateBounds();
	public abstract Transform GetItem(int index);
	public abstract int GetItemIndex(Transform trans);

	/// <summary>
	/// UpdateVisible runs only when visibility actually changes, while repositioning happens on
	/// every request that asks for it.
	/// </summary>
	public void Disp(bool reposition=false) {
		if( !m_visible ){
			m_visible = true;
			UpdateVisible();
		}
		if( reposition ){
			Reposition();
		}
	}
	public void DispOff() {
		if( m_visible ){
			m_visible = false;
			UpdateVisible();
		}
	}
	public bool IsDisp() { return m_visible; }

	public abstract void UpdateVisible();

	public abstract void SetTouchEnable(bool touchEnabled);

	public abstract void SetDragComponent(Transform trans);

	/// <summary>
	/// Applies the initial hidden state, since m_visible starts false, unless Disp was called
	/// earlier.
	/// </summary>
	protected virtual void Start() {
		UpdateVisible();
	}
}
