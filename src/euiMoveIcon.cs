/*
 * Shows one sprite on its own NGUI panel and animates it. LoadIcon asks nguiSpriteMng for the
 * sprite, and a single coroutine started by StartUpdate polls the load and then steps the fade and
 * the move every frame. MoveToPos and FadeTo only record a target, a duration and a zeroed timer.
 * UpdateMove and UpdateFade use those values, scaled by speed and halted by Pause. The coroutine
 * ends once the sprite is loaded and both targets are reached, and a later LoadIcon, MoveToPos or
 * FadeTo starts a new one.
 */
using UnityEngine;
using System.Collections;

public class euiMoveIcon
{
	/// <summary>
	/// Values for speedType; only SpeedTypeBattle changes speed, and any other value gives 1.
	/// </summary>
	static public readonly int SpeedTypeNormal	= 0;
	static public readonly int SpeedTypeBattle	= 1;

	private const float DefaultFadeTimeMax = 1.0f;
	private const float DefaultMoveTimeMax = 1.0f;

	private string			m_spriteName	= null;
	private bool			m_loading		= false;
	private EarthUISprite	m_spriteUI		= null;
	private bool			m_active		= false;
	private int				m_renderQueue	= 0;
	private UIPanel			m_panel			= null;
	/// <summary>
	/// -1 means UpdateSize takes the size from the loaded sprite; any other value is written to the
	/// sprite.
	/// </summary>
	private int				m_width			= -1;
	private int				m_height		= -1;
	private Vector3 		m_posNow		= Vector3.zero;
	private Vector3 		m_posNext		= Vector3.zero;
	/// <summary>
	/// Sideways offset of unit length times screen scale, fixed when a move starts and added to the
	/// starting point each frame with a weight that shrinks to zero, so the icon bows off the
	/// straight path.
	/// </summary>
	private Vector3 		m_posResist		= Vector3.zero;
	private float			m_posTimeNow	= 0.0f;
	private float			m_posTimeNext	= 0.0f;
	private float			m_alphaNow		= 1.0f;
	private float			m_alphaNext		= 1.0f;
	private float			m_alphaTimeNow	= 0.0f;
	private float			m_alphaTimeNext	= 0.0f;
	/// <summary>
	/// The running coroutine, or null when none runs; StartUpdate checks it so only one runs at a
	/// time.
	/// </summary>
	private IEnumerator		m_update		= null;
	
	public int speedType = SpeedTypeNormal;
	
	//--------------------------------------------------
	
	public delegate void OnEndFade();
	public delegate void OnEndMove();
	
	public OnEndMove onEndMove = null;
	public OnEndFade onEndFade = null;
	
	//--------------------------------------------------
	
	public euiMoveIcon( string panelName )
	{
		// m_renderQueue is still 0 here, so the panel starts at queue 0 until renderQueue is set
		// to a different value.
		m_panel = SingletonMonoBehaviour<nguiMng>.instance.CreatePanelObject( panelName, m_renderQueue );

		if( m_panel != null ){
			m_spriteUI = uiUtil.CreateSpriteObject( m_panel.gameObject, null );
			if( m_spriteUI != null ){
				m_spriteUI.transform.localScale = uiUtil.screenScale * Vector3.one;
			}
		}
	}
	
	//--------------------------------------------------
	
	public void LoadIcon( string spriteName, int loadPri )
	{
		// Releases the previous sprite and stops the coroutine first, so a running move or fade
		// halts until StartUpdate below restarts it.
		UnloadIcon();
		
		m_spriteName = spriteName;
		// An empty name loads nothing and leaves m_loading false, which IsLoaded treats as already
		// loaded.
		if( false == string.IsNullOrEmpty( m_spriteName ) ){
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Load( m_spriteName, loadPri );
			m_loading = true;
		}
		
		StartUpdate();
	}
	
	private void UpdateLoading()
	{
		if( m_loading && IsLoaded() ){
			// Cleared before SetSizeOriginal and UpdateSize because both do nothing while
			// m_loading is true; SetSizeOriginal then replaces any width or height assigned before
			// the load finished with the sprite's original size.
			m_loading = false;
			
			if( m_spriteUI != null && false == string.IsNullOrEmpty( m_spriteName ) ){
				uiUtil.SetSprite( m_spriteUI, m_spriteName );
				SetSizeOriginal();
			}
			UpdateSize();
		}
	}
	
	public void UnloadIcon()
	{
		StopUpdate();
		
		if( false == string.IsNullOrEmpty( m_spriteName ) ){
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Unload( m_spriteName );
		}
		m_spriteName	= null;
		m_loading		= false;
	}
	
	public void Unload()
	{
		// Destroying the panel transform takes the sprite object with it, so both references are
		// cleared; UnloadIcon then releases the sprite name.
		if( m_panel != null ){
			uiUtil.Destroy( m_panel.transform );
			m_panel			= null;
			m_spriteUI		= null;
		}
		UnloadIcon();
	}
	
	public bool IsLoaded()
	{
		// No sprite name counts as loaded, which lets the update coroutine finish for an icon
		// without a sprite.
		if( false == string.IsNullOrEmpty( m_spriteName ) ){
			if( false == SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded( m_spriteName ) ){
				return false;
			}
		}
		return true;
	}
	
	public bool IsError()
	{
		if( false == string.IsNullOrEmpty( m_spriteName ) ){
			if( SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError( m_spriteName ) ){
				return true;
			}
		}
		return false;
	}
	
	public void ChangeLoadPriority( int pri )
	{
		if( false == string.IsNullOrEmpty( m_spriteName ) ){
			uiUtil.ChangeSpriteLoadPriority( m_spriteName, pri );
		}
	}
	
	//--------------------------------------------------
	
	public void SetActive( bool active )
	{
		m_active = active;
		if( m_spriteUI != null ){
			uiUtil.SetActive( m_spriteUI.gameObject, m_active );
		}
		if( m_panel != null ){
			m_panel.enabled = m_active;
		}
	}
	public bool IsActive()
	{
		return m_active;
	}

	public int renderQueue{
		get{ return m_renderQueue; }
		set{
			if( m_renderQueue != value ){
				m_renderQueue = value;
				if( m_panel != null ) euiRenderQueue.Set( m_panel, m_renderQueue );
			}
		}
	}
	
	public void SetRenderQueueOn<T>() where T : euiScene
	{
		// Places the icon 99 above the scene type's default queue, the last value before the next
		// 100 step; e.g. a type mapped to 1600 gives 1699, and an unmapped type falls back to 1000
		// and gives 1099.
		renderQueue = euiSceneRenderQueue.GetDefault<T>() + 99;
	}

	public void SetRenderQueueUnder<T>() where T : euiScene
	{
		// One below the scene's default, e.g. 1600 gives 1599, so the icon is drawn before that
		// scene's panel.
		renderQueue = euiSceneRenderQueue.GetDefault<T>() - 1;
	}

	//--------------------------------------------------

	public int width{
		get{ return m_width; }
		set{
			if( m_width != value ){
				m_width = value;
				UpdateSize();
			}
		}
	}
	public int height{
		get{ return m_height; }
		set{
			if( m_height != value ){
				m_height = value;
				UpdateSize();
			}
		}
	}
	public void UpdateSize()
	{
		// Does nothing until a named sprite has finished loading; a -1 dimension adopts the
		// sprite's current size, so later reads of width and height return real values.
		if( m_spriteUI != null && false == m_loading && false == string.IsNullOrEmpty( m_spriteName ) ){
			if( m_width < 0 ){
				m_width = m_spriteUI.width;
			}else{
				m_spriteUI.width = m_width;
			}
			if( m_height < 0 ){
				m_height = m_spriteUI.height;
			}else{
				m_spriteUI.height = m_height;
			}
		}
	}
	public void SetSizeOriginal()
	{
		if( m_spriteUI != null && false == m_loading && false == string.IsNullOrEmpty( m_spriteName ) ){
			uiUtil.SetSpriteSizeOriginal( m_spriteUI );
			m_width = m_spriteUI.width;
			m_height = m_spriteUI.height;
		}
	}
	
	//--------------------------------------------------

	public void SetPos( Vector3 pos )
	{
		// Setting the target too ends any move in progress without raising onEndMove.
		m_posNow  = pos;
		m_posNext = m_posNow;
		if( m_spriteUI != null ){
			m_spriteUI.cachedTransform.localPosition = m_posNow;
		}
	}
	
	public Vector3 GetPos()
	{
		return m_posNow;
	}

	//--------------------------------------------------

	public void SetWorldPos( Vector3 worldPos, Camera cam )
	{
		SetPos( SingletonMonoBehaviour<nguiMng>.instance.PositionW2U( worldPos, cam ) );
	}
	
	//--------------------------------------------------

	public void MoveToPos( Vector3 pos, float time = DefaultMoveTimeMax )
	{
		MoveToPos( pos, true, MathUtil.eBezier.Fast1, MathUtil.eBezier.Slow1, time );
	}
	
	public void MoveToPos( Vector3 pos, bool circumvent, MathUtil.eBezier start, MathUtil.eBezier end, float time = DefaultMoveTimeMax )
	{
		m_posNext = pos;
		m_posTimeNow = 0.0f;
		m_posTimeNext = time;
		
		if( circumvent ){
			// Turns the direction next minus now, (dx, dy), by 90 degrees into (-dy, dx); e.g.
			// moving from (0,0) to (10,0) gives (0,10), normalized to (0,1), so the icon arcs
			// toward positive y. A zero-length move normalizes to zero.
			m_posResist.x = m_posNow.y - m_posNext.y;
			m_posResist.y = m_posNext.x - m_posNow.x;
			m_posResist.z = 0.0f;
			m_posResist.Normalize();
			m_posResist *= uiUtil.screenScale;
		}else{
			m_posResist.Set( 0, 0, 0 );
		}
		
		m_moveStart = start;
		m_moveEnd	= end;

		StartUpdate();
	}
	
	public bool IsEndMove()
	{
		return (m_posNow == m_posNext);
	}
	
	private void UpdateMove()
	{
		if( m_posNow != m_posNext ){
			// A zero duration jumps straight to the target on the next frame.
			if( m_posTimeNext == 0.0f ){
				m_posNow = m_posNext;
			}else{
				// While paused, or with speed 0 or below, the timer does not advance, but the
				// position is still written to the transform below.
				if( false == m_pause && 0.0f < speed ){
					m_posTimeNow += Time.deltaTime * speed;
					float __t = Mathf.Clamp01( m_posTimeNow / m_posTimeNext );
					float _t = MathUtil.GetBezier( m_moveStart, m_moveEnd, __t );
					float _p = 1.0f - _t;
					// Lerps from the current position, not the start, so each frame closes a share
					// of the remaining gap; adding the offset times (1 - t) pushes the path
					// sideways early and fades the push out as t nears 1.
					m_posNow = Vector3.Lerp( m_posResist * _p + m_posNow, m_posNext, _t );
					// Snaps when nearly there so the exact equality checks in IsEndMove and below
					// can succeed.
					if( MathUtil.IsApproximatelyEqual0( m_posNow - m_posNext ) ){
						m_posNow = m_posNext;
					}
				}
			}
			if( m_spriteUI != null ){
				m_spriteUI.cachedTransform.localPosition = m_posNow;
			}

			// Raised once, on the frame the target is reached; if the target already equals the
			// current position when the move starts, this block is never entered and nothing is
			// raised.
			if( m_posNow == m_posNext && onEndMove != null ){
				onEndMove();
			}
		}
	}

	private MathUtil.eBezier m_moveStart;
	private MathUtil.eBezier m_moveEnd;

	static private float Square( float v )
	{
		return v * v;
	}
	
	//--------------------------------------------------
	
	public void FadeTo( float a, float time = DefaultFadeTimeMax )
	{
		m_alphaNext = a;
		m_alphaTimeNow = 0.0f;
		m_alphaTimeNext = time;
		
		StartUpdate();
	}
	
	public void FadeOut()
	{
		FadeTo( 0.0f, DefaultFadeTimeMax );
	}

	public void FadeIn()
	{
		FadeTo( 1.0f, DefaultFadeTimeMax );
	}

	public bool IsEndFade()
	{
		return (m_alphaNow == m_alphaNext);
	}
	
	private void UpdateFade()
	{
		if( m_alphaNow != m_alphaNext ){
			if( m_alphaTimeNext == 0.0f ){
				m_alphaNow = m_alphaNext;
			}else{
				if( false == m_pause ){
					m_alphaTimeNow += Time.deltaTime * speed;
					// Same progressive blend as the move: each frame lerps from the current alpha
					// and lands on the target once the time ratio clamps to 1.
					m_alphaNow = Mathf.Lerp( m_alphaNow, m_alphaNext, Mathf.Clamp01( m_alphaTimeNow / m_alphaTimeNext ) );
					if( MathUtil.IsApproximatelyEqual0( m_alphaNow - m_alphaNext ) ){
						m_alphaNow = m_alphaNext;
					}
				}
			}
			if( m_spriteUI != null ){
				m_spriteUI.alpha = m_alphaNow;
			}

			if( m_alphaNow == m_alphaNext && onEndFade != null ){
				onEndFade();
			}
		}
	}
	
	//--------------------------------------------------
	
	private bool m_pause = false;
	
	public void Pause()
	{
		m_pause = true;
	}

	public void Resume()
	{
		m_pause = false;
	}
	
	public bool IsPause()
	{
		return m_pause;
	}
	
	public float speed{
		get{
			// Battle icons follow the global battle speed from system, which scales Time.deltaTime
			// in both updates; all other icons use 1.
			return (speedType == SpeedTypeBattle) ? SingletonMonoBehaviour<system>.instance.speedBattleTrue : 1.0f;
		}
	}
	
	//--------------------------------------------------
	
	IEnumerator Update()
	{
		for(;;){
			UpdateLoading();
			UpdateFade();
			UpdateMove();

			// Ends once loading, fade and move are all done; the line after the loop then sets
			// m_update to null so the next StartUpdate creates a fresh coroutine.
			if( IsLoaded() && IsEndFade() && IsEndMove() ){
				break;
			}
			
			yield return null;
		}
		m_update = null;
	}
	
	private void StartUpdate()
	{
		if( m_update == null ){
			m_update = Update();
			CoroutineMng.Start( m_update ); 
		}
	}

	private void StopUpdate()
	{
		if( m_update != null ){
			// A coroutine stopped from outside never reaches its own reset after the loop, so the
			// field is cleared here.
			CoroutineMng.Stop( m_update );
			m_update = null;
		}
	}
	
	//--------------------------------------------------

}
