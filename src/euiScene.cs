/*
 * Abstract base for UI scenes. InitPanel supplies the panel and render queue, StartScene runs
 * SceneMain as a coroutine through CoroutineMng, and EndScene tears the scene down once. It also
 * wraps sprite loading for item icons: each icon id is paired with a ground sprite named by
 * euiItemUtil, and the two are waited for, unloaded and reprioritized together.
 */
using UnityEngine;
using System.Collections;

public abstract class euiScene : euiLayoutBase
{
	private IEnumerator m_mainCoroutine = null;
	
	protected UIPanel m_panel;
	
	protected int m_renderQueue;
	
	private bool m_isInit = false;
	
	//----
	
	protected abstract void FinalizeScene();

	//----
	
	public UIPanel panel{
		get{ return m_panel; }
	}

	public int renderQueue{
		get{ return m_renderQueue; }
		set{
			// The setter never writes m_renderQueue; it passes the value to nguiMng, and within
			// this class only InitPanel stores it.
			if( m_renderQueue != value ){
				SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue( this, value );
			}
		}
	}
	
	public int layer{
		get{ return euiRenderQueue.ToLayer( m_renderQueue ); }
	}

	public bool isInit{
		get{ return m_isInit; }
		protected set{ m_isInit = value; }
	}
	
	//----
	
	public void InitPanel( int _renderQueue, UIPanel _panel )
	{
		m_renderQueue	= _renderQueue;
		m_panel			= _panel;
	}
	
	//----
	
	public void StartScene()
	{
		if( m_mainCoroutine == null ){
			m_mainCoroutine = this.SceneMain();
			CoroutineMng.Start( m_mainCoroutine );
		}
	}

	public bool IsRunning()
	{
		// m_mainCoroutine is not cleared when SceneMain finishes, so this stays true until
		// StopScene or EndScene clears it.
		return (m_mainCoroutine != null);
	}

	public void StopScene()
	{
		if( m_mainCoroutine != null ){
			CoroutineMng.Stop( m_mainCoroutine );
			m_mainCoroutine = null;
		}
	}
	
	private bool m_endedScene;
	public void EndScene()
	{
		// The flag makes repeat calls do nothing. The scene is hidden, its coroutine stopped and
		// the subclass finalized before the manager removes it and Unity destroys the game object
		// at the end of the frame; ClearNull runs last.
		if( m_endedScene == false ){
			m_endedScene = true;
			DispOff();
			StopScene();
			FinalizeScene();
			SingletonMonoBehaviour<nguiMng>.instance.RemoveScene( this );
			Object.Destroy( gameObject );
			euiButtonMng.instance.ClearNull();
		}
	}
	
	protected virtual IEnumerator SceneMain()
	{
		yield break;
	}

	public void Disp( int renderQueue )
	{
		// Goes through the renderQueue setter, so nguiMng gets the queue before Disp is called.
		this.renderQueue = renderQueue;
		Disp();
	}
	
	//----
	
	public virtual void OnFallThroughHover( bool isOver ){}
	public virtual void OnFallThroughPress( bool isDown )
	{
		// Only a press down clears m_isPlay; a release does nothing.
		if( isDown == true )
		{
			m_isPlay = false;
		}
	}
	public virtual void OnFallThroughClick(){}
	public virtual void OnFallThroughDoubleClick(){}
	public virtual void OnFallThroughSelect( bool selected ){}
	public virtual void OnFallThroughDrag( Vector2 delta ){}
	public virtual void OnFallThroughDrop( GameObject drag ){}
	public virtual void OnFallThroughInput( string text ){}
	public virtual void OnFallThroughTooltip( bool show ){}
	public virtual void OnFallThroughScroll( float delta ) {}
	public virtual void OnFallThroughKey ( KeyCode key ) {}
	public virtual void OnPressBackKey( bool isDown ) {}
	
	//----
	
	public nguiObject LoadIconPanel( int loadPri )
	{
		return LoadObject( "Item_Panel", loadPri );
	}

	public nguiObject LoadIconPanel()
	{
		return LoadIconPanel( loadPriority );
	}

	public void SetIconPanel( nguiObject iconPanel, string id, euiItemUtil.eDispFlag flag )
	{
	}

	public void LoadIconSprite( string id )
	{
		LoadIconSprite( id, loadPriority );
	}

	public void LoadIconSprite( string id, int loadPri )
	{
	}
	
	public YieldInstruction WaitLoadIconSprite( string id )
	{
		return StartCoroutine( CoWaitLoadIconSprite( id ) );
	}
	
	IEnumerator CoWaitLoadIconSprite( string id )
	{
		// Waits for the icon sprite first, then for its ground sprite.
		yield return WaitLoadSprite( id );
		yield return WaitLoadSprite( euiItemUtil.GetIconPanelGroundName( id ) );
	}
	
	public bool IsLoadedIconSprite( string spritename )
	{
		return true;
	}

	public void UnloadIconSprite( string id )
	{
		// Empty ids are skipped; otherwise the icon and its ground sprite are both unloaded.
		if( false == string.IsNullOrEmpty( id ) ){
			UnloadSprite( id );
			UnloadSprite( euiItemUtil.GetIconPanelGroundName( id ) );
		}
	}
	
	public void UnloadIconSprites( ref System.Collections.Generic.List<string> list )
	{
		if( list != null ){
			foreach( string id in list ){
				UnloadIconSprite( id );
			}
			// Clears the list and nulls the caller's variable through ref, so the same ids cannot
			// be unloaded twice from it.
			list.Clear();
			list = null;
		}
	}
	
	public void ChangeIconSpriteLoadPriority( string id, int pri )
	{
		if( false == string.IsNullOrEmpty( id ) ){
			// The icon and its ground sprite get the same priority, so both load in step.
			euiLayoutBase.ChangeSpriteLoadPriority( id, pri );
			euiLayoutBase.ChangeSpriteLoadPriority( euiItemUtil.GetIconPanelGroundName( id ), pri );
		}
	}
	
	public void ChangeIconSpriteLoadPriority( System.Collections.Generic.List<string> list, int pri )
	{
		if( list != null ){
			foreach( string id in list ){
				ChangeIconSpriteLoadPriority( id, pri );
			}
		}
	}
	
	public void ChangeIconSpriteLoadPriority( string id )
	{
		ChangeIconSpriteLoadPriority( id, loadPriority );
	}
	
	public void ChangeIconSpriteLoadPriority( System.Collections.Generic.List<string> list )
	{
		ChangeIconSpriteLoadPriority( list, loadPriority );
	}
}
