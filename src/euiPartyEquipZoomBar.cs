/*
 * Wraps an NGUI zoom slider. Its value changes are forwarded to a listener. Load first requests
 * the "Zoom_Bar" object. Once isLoaded is true, Init creates the slider under this transform,
 * applies a fixed layout and subscribes to slider changes. The root widget starts fully
 * transparent and becomes opaque when SetVisible shows it. Unload reverses this setup and clears
 * isInit.
 */
using System;
using UnityEngine;


public class euiPartyEquipZoomBar : euiLayout
{
	public interface IChangeSliderValueEventListener
	{
		void OnChangeSliderValue( float value );
	}

	private nguiObject zoomBarUI;
	private EarthUIWidget rootWidget;
	private UISlider slider;
	private euiPartyEquipZoomBar.IChangeSliderValueEventListener listener;
	public bool isInit
	{
		get;
		private set;
	}
	public void Load()
	{
		if ( this.zoomBarUI == null )
		{
			this.zoomBarUI = LoadObject( "Zoom_Bar" );
		}
	}
	public void Init( euiPartyEquipZoomBar.IChangeSliderValueEventListener listener, Vector3 position )
	{
		// The scale follows the shared screen scale. The root widget starts at alpha 0, so nothing
		// shows before SetVisible.
		this.m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		this.m_transform.localPosition = position;
		this.rootWidget = NGUITools.AddMissingComponent<EarthUIWidget>( base.gameObject );
		uiUtil.SetWidgetAlpha( this.rootWidget, 0f );
		// The object is instantiated only when it has been loaded and has not yet been created, so
		// repeated calls to Init do not make a second bar.
		if ( this.zoomBarUI != null && this.zoomBarUI.gameObject == null )
		{
			this.listener = listener;
			Transform barRoot = this.zoomBarUI.Instantiate( this.m_transform ).transform;
			if ( uiUtil.TryFindComponent<UISlider>( out this.slider, barRoot, null ) )
			{
				this.slider = uiUtil.FindComponent<UISlider>( barRoot, null );
				// The slider starts at 0. The layout is applied inside the constructor of
				// ZoomBarPropertyApply, so the using block needs no body.
				this.slider.value = 0f;
				using ( new euiPartyEquipZoomBar.ZoomBarPropertyApply( barRoot ) )
				{
				}
				EventDelegate.Add( this.slider.onChange, new EventDelegate.Callback( this.OnChangeSliderValue ) );
			}
			this.isInit = true;
		}
	}
	public override void Unload()
	{
		if ( this.slider != null )
		{
			// The same method is removed that Init added, so the slider no longer calls back into
			// this object once it is unloaded.
			EventDelegate.Remove( this.slider.onChange, new EventDelegate.Callback( this.OnChangeSliderValue ) );
			this.slider = null;
		}
		base.UnloadObject( ref this.zoomBarUI );
		base.Unload();
		this.isInit = false;
	}
	public override bool isLoaded
	{
		get
		{
			// Counts as loaded when nothing was requested, so calling Init before Load is not held
			// up.
			return (this.zoomBarUI == null || this.zoomBarUI.isLoaded );
		}
	}
	public override bool isError
	{
		get
		{
			return this.zoomBarUI != null && this.zoomBarUI.isError;
		}
	}
	public override void ChangeLoadPriority( int pri )
	{
		if ( this.zoomBarUI != null )
		{
			this.zoomBarUI.ChangeLoadPriority( pri );
		}
	}
	protected override void SetVisible( bool visible )
	{
		// Returns early if the state has not changed. Otherwise it toggles the bar and sets the
		// root alpha to 1, undoing the alpha 0 set in Init.
		if ( this.m_visible == visible )
		{
			return;
		}
		this.m_visible = visible;
		uiUtil.SetActive( this.zoomBarUI, visible );
		uiUtil.SetWidgetAlpha( this.rootWidget, 1f );
	}

	/// <summary>
	/// Applies fixed sizes and positions to the created bar. These cover the bar itself, its
	/// Background and Foreground, the Zoom_Icon, and the Plus and Minus children, which are placed
	/// 86 units above and below the center. Children that are missing are skipped.
	/// </summary>
	private sealed class ZoomBarPropertyApply : IDisposable
	{
		private Vector3 offset = new Vector3( 0f, 38f, 0f );
		private Earth.Primitive.Point dimBar = new Earth.Primitive.Point( 32, 150 );
		private Earth.Primitive.Point dimBtn = new Earth.Primitive.Point( 48, 48 );
		private Earth.Primitive.Point dimBG = new Earth.Primitive.Point( 16, 140 );
		private Vector3 plusPosition = new Vector3( 0f, 86f, 0f );
		private Vector3 minusPosition = new Vector3( 0f, -86f, 0f );
		public ZoomBarPropertyApply( Transform uiRoot )
		{
			uiRoot.localPosition = this.offset;
			uiUtil.SetWidgetDimensions( uiRoot, this.dimBar.x, this.dimBar.y );
			uiUtil.SetWidgetDimensions( uiRoot, "Background", this.dimBG.x, this.dimBG.y );
			uiUtil.SetWidgetDimensions( uiRoot, "Foreground", this.dimBG.x, this.dimBG.y );
			uiUtil.SetWidgetDimensions( uiRoot, "Zoom_Icon", this.dimBtn.x, this.dimBtn.y );
			Transform plusTrans = uiRoot.FindChild( "Plus" );
			if ( plusTrans != null )
			{
				plusTrans.localPosition = this.plusPosition;
			}
			Transform minusTrans = uiRoot.FindChild( "Minus" );
			if ( minusTrans != null )
			{
				minusTrans.localPosition = this.minusPosition;
			}
		}
		public void Dispose()
		{
		}
	}

	public void AddZoomBarValue( float addValue )
	{
		if ( this.slider == null )
		{
			return;
		}
		// The change goes through the slider's own value setter, so onChange fires as it does for
		// a touch and the listener gets the new value.
		this.slider.value += addValue;
	}
	public void TouchEnable( bool enable )
	{
		// Turns the colliders under this transform on or off together with the slider component,
		// so touches are blocked on both.
		uiUtil.SetColliderEnabled( this.m_transform, enable );
		if ( this.slider != null )
		{
			this.slider.enabled = enable;
		}
	}
	private void OnChangeSliderValue()
	{
		// Only reacts when the change event comes from this slider. Events raised by other sliders
		// are ignored.
		if ( this.slider != UIProgressBar.current )
		{
			return;
		}
		if ( this.listener != null )
		{
			this.listener.OnChangeSliderValue( this.slider.value );
		}
	}
}
