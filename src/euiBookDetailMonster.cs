/*
 * Shows a popup window with one monster's number, name and category label, paired with a separate
 * 3D viewer scene that loads and draws the monster model. SceneMain loads the window prefab and
 * listed sprites, waits until they are ready, wires touch handlers in Init, then finds or starts
 * the viewer. Showing, hiding and paging all run through the WaitVisible coroutine. It waits for
 * the window, initialisation, sprites and the viewer's model load, then plays an open or close
 * animation. The animation-end callback re-enables input, shows the model, chains a page change or
 * ends the scene. m_isPlayVisible lets only one transition run at a time.
 */
using UnityEngine;
using System.Collections;

public class euiBookDetailMonster : euiScene
{
	/// <summary>
	/// Zero-based position of the shown monster in the list scene. It is displayed as m_index + 1
	/// and is advanced by reference inside GetNextId when paging.
	/// </summary>
	public int m_index;

	private string m_id;
	private entityMonster m_entity;

	public euiBookListItem m_euiList;                   // 一覧scene
	public System.Action m_CloseCallBack;				// シーン破棄時に呼ばれるコールバック

	//===============================================
	// 追加項目
	private nguiObject m_win;
	private EarthUIAnimator m_winAnimator;
	private BoxCollider m_winCol;
	private GameObject m_arrowOffset;
	private GameObject m_btnL;
	private GameObject m_btnR;
	private GameObject m_btnBack;
	private EarthUILabel m_btnBackLabel;
	private GameObject m_infoOffset;
	private EarthUILabel m_labelNo;
	private EarthUILabel m_labelName;
	private GameObject m_objName;
	private EarthUILabel m_labelInfo;
	/// <summary>
	/// Counts FadeOut calls made by SetVisible(true), so FinalizeScene can issue the same number of
	/// FadeIn calls and leave the fades balanced.
	/// </summary>
	private int fadeCount;
	/// <summary>
	/// The running WaitVisible coroutine, or null when none is running. StartVisible stops any
	/// previous one first, so at most one runs.
	/// </summary>
	private System.Collections.IEnumerator m_WaitVisibleCor;
	/// <summary>
	/// Set by TryVisiblePlay and cleared when an open or close animation ends. While it is set, the
	/// back, left and right handlers do nothing.
	/// </summary>
	private bool m_isPlayVisible = false;

	private euiBookDetailMonsterViewer m_viewer; // 3dキャラ表示
	System.Collections.Generic.List<string> m_spriteList = new System.Collections.Generic.List<string>();

	//=============================================================================
	// 表示/非表示

	// 表示するモンスターの情報を設定
	public void SetInfo( string id )
	{

		m_id = id;
		m_entity = dbMonster.instance.Get( id );
		if (m_entity == null)
		{
			// The id may be a kind id rather than a monster id. When the direct lookup fails, it
			// is mapped to its monster id and looked up again.
			m_entity = dbMonster.instance.Get(dbMonster.instance.GetMonsterIdFromKindId(id));
		}

		// Sends the new kind to the 3D viewer, which hides the old model and starts loading the
		// new one.
		SetInfoViewer();
	}

	protected override void FinalizeScene()
	{
		StopVisible();
		// Undoes each fade started by SetVisible(true); with a count of 0 no FadeIn is issued.
		for( int i = 0; i < fadeCount; i++ )
		{
			nguiMng.instance.FadeIn( this, 0.375f );
		}
		fadeCount = 0;

		// The viewer is a separate scene, so it is ended explicitly before this object is
		// destroyed by Unload.
		ViewerEnd();

		Unload();
	}
	public void Unload()
	{
		UnloadObject( ref m_win );
		m_win = null;
		foreach( var sprite in m_spriteList )
		{
			UnloadSprite( sprite );
		}
		Object.Destroy( gameObject );
	}

	protected override IEnumerator SceneMain()
	{
		// Cleared first so that WaitVisible keeps waiting until the window is instantiated and set
		// up below.
		isInit = false;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		if (m_euiList != null)
		{
			// Draws this popup 100 queue steps above the list scene it opens from.
			renderQueue = m_euiList.renderQueue + 100;
		}
		Load();
		if( m_win != null )
		{
			while( !m_win.isLoaded )
				yield return new WaitForEndOfFrame();
		}
		foreach( var sprite in m_spriteList )
		{
			if( !string.IsNullOrEmpty( sprite ) )
			{
				while( !nguiSpriteMng.instance.IsLoaded( sprite ) )
					yield return new WaitForEndOfFrame();
			}
		}

		// Init needs the loaded prefab, so it runs only after both waits above finish.
		Init();

		ViewerStart();

		isInit = true;
	}

	private void Load()
	{
		if( m_win == null )
		{
			m_win = LoadObject( "Book_Monster_Popup2" );
		}
	}

	private void LoadSpriteAddList( string sprite )
	{
		if( sprite == null )
			return;
		// Skips duplicates, so each sprite is loaded once and unloaded once in Unload.
		if( !m_spriteList.Contains( sprite ) )
		{
			LoadSprite( sprite );
			m_spriteList.Add( sprite );
		}
	}

	public void ChangeLoadPriority( int pri )
	{
		if( m_win != null )
		{
			euiLayoutBase.ChangeLoadPriority( m_win, pri );
		}
	}

	private void Init()
	{
		m_win.Instantiate( m_transform );
		// The window starts hidden; it appears through the open animation.
		uiUtil.SetActive( m_win.gameObject, false );
		m_win.gameObject.transform.localPosition = new Vector3(0, 40);
		GetObjectParts();

		// add collider
		m_winCol = m_win.gameObject.AddComponent<BoxCollider>();
		m_winCol.size = new Vector3( 530.0f, 540.0f );
		m_winCol.center = new Vector3( 0.0f, -16.0f );
		euiButton.AddTouchEvent( m_winCol.gameObject, EarthUIButton.Trigger.OnRelease, OnTouchWin );
		euiButton.SetSE( m_winCol.gameObject, null );

		// Registers every animation tag that Open and Close can play, so OnEndWinAnim receives
		// their end events.
		uiUtil.InitAnim( m_winAnimator.transform, "idle_out", "open", "open2", "open3", "close", "close2", "close3" );
		uiUtil.RegisterAnimCallBack( m_winAnimator.transform, OnEndWinAnim );

		if( m_btnL != null )
		{
			euiButton.AddTouchEvent( m_btnL, EarthUIButton.Trigger.OnRelease, OnTouchLeft );
			euiButton.SetSE( m_btnL, null );
			BoxCollider bc = euiLayoutBase.FindComponent<BoxCollider>( m_btnL.transform );
			if( bc != null )
			{
				bc.size = new Vector3( 130.0f, 550.0f );
				bc.center = new Vector3( 0.0f, 15.0f );
			}
		}
		if( m_btnR != null )
		{
			BoxCollider bc = euiLayoutBase.FindComponent<BoxCollider>( m_btnR.transform );
			euiButton.SetSE( m_btnR, null );
			if( bc != null )
			{
				bc.size = new Vector3( 130.0f, 550.0f );
				bc.center = new Vector3( 0.0f, -15.0f );
			}
			euiButton.AddTouchEvent( m_btnR, EarthUIButton.Trigger.OnRelease, OnTouchRight );
		}
		if( m_btnBack != null )
		{
			euiButton.AddTouchEvent( m_btnBack, EarthUIButton.Trigger.OnRelease, OnTouchBack );
			// Also registers the button as the scene's back button, in addition to the touch
			// handler.
			euiButton.SetBackButton( m_btnBack );
			uiUtil.SetLabelMsg( m_btnBackLabel, "SYS_BACK" );
			m_btnBack.transform.localPosition = new Vector3(-194,-322);
		}
	}
	private void GetObjectParts()
	{
		Transform t = m_win.transform;
		m_winAnimator = euiLayoutBase.FindComponent<EarthUIAnimator>( t );
		t = m_winAnimator.transform.Find( "Offset" );
		m_arrowOffset	= euiLayoutBase.FindGameObject( t, "Arrow" );
		m_arrowOffset.transform.localPosition = new Vector3(0,-40);
		m_btnL			= euiLayoutBase.FindGameObject( m_arrowOffset.transform, "Arrow_L" );
		m_btnR			= euiLayoutBase.FindGameObject( m_arrowOffset.transform, "Arrow_R" );
		m_btnBack		= euiLayoutBase.FindGameObject( t, "Button_Back" );
		m_btnBackLabel	= euiLayoutBase.FindComponent<EarthUILabel>( m_btnBack.transform, "Back_Label" );

		m_infoOffset = euiLayoutBase.FindGameObject( t, "Monster_Info" );
		t = m_infoOffset.transform;
		euiLayoutBase.FindComponent<EarthUISprite>( t, "Window/Item_InsideWin1" ).SetDimensions( 992, 1040 );
		euiLayoutBase.FindComponent<EarthUISprite>( t, "Window/Item_Win" ).SetDimensions( 1040, 1084 );
		euiLayoutBase.FindComponent<EarthUISprite>( t, "Model_Back" ).SetDimensions( 480, 400 );
		t.Find("Model_Back").localPosition = new Vector3(0,10);
		m_labelNo		= euiLayoutBase.FindComponent<EarthUILabel>( t, "Name_Set/Name_Label" );
		m_labelName		= euiLayoutBase.FindComponent<EarthUILabel>( t, "Name_Set2/Name_Label02" );
		m_objName		= euiLayoutBase.FindGameObject( t, "Name_Set2" );
		m_objName.transform.localPosition = new Vector3(0,-96);
		m_labelInfo		= euiLayoutBase.FindComponent<EarthUILabel>( t, "Category_Set/Category_Label" );
		
	}

	protected override void SetVisible( bool visible )
	{
		// Only a real change restarts the show/hide coroutine. Each show also starts a fade and
		// records it in fadeCount.
		if( m_visible != visible )
		{
			m_visible = visible;
			StartVisible();
			if( visible )
			{
				fadeCount++;
				nguiMng.instance.FadeOut( this, 1.0f, 0.375f );
			}
		}
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive( m_win );
	}

	// 表示状態に合わせて表示/非表示を起動
	private void StartVisible( int pageMove = 0 )
	{
		StopVisible();
		// StopVisible has just cleared the field, so a new coroutine is always started here.
		if( m_WaitVisibleCor == null )
		{
			m_WaitVisibleCor = WaitVisible( pageMove );
			CoroutineMng.Start( m_WaitVisibleCor );
		}
	}
	// 表示/非表示処理を止める
	private void StopVisible()
	{
		if( m_WaitVisibleCor != null )
		{
			CoroutineMng.Stop( m_WaitVisibleCor );
			m_WaitVisibleCor = null;
		}
	}
	private bool TryVisiblePlay()
	{
		// Returns true only to the first caller until ResetPlayVisible runs. This blocks repeated
		// taps while an animation plays.
		if( !m_isPlayVisible )
		{
			m_isPlayVisible = true;
			return true;
		}
		return false;
	}
	private void ResetPlayVisible()
	{
		m_isPlayVisible = false;
	}
	// 表示状態に合わせて表示/非表示を行なうコルーチン
	private IEnumerator WaitVisible( int pageMove = 0 )
	{
		if( pageMove != 0 )
		{
			// A page move always ends with the new page opening, so visibility is forced on.
			m_visible = true;
		}
		while( m_win == null )
			yield return new WaitForEndOfFrame();
		// Waits until the window prefab has been requested, then raises its load priority to 10.
		ChangeLoadPriority( 10 );
		while( !isInit )
			yield return new WaitForEndOfFrame();

		// Input stays off until an open animation ends in OnEndWinAnim.
		SetEnabledColliders( false );

		foreach( var sprite in m_spriteList )
		{
			if( !string.IsNullOrEmpty( sprite ) )
			{
				while( !nguiSpriteMng.instance.IsLoaded( sprite ) )
					yield return new WaitForEndOfFrame();
			}
		}

		// Waits for the viewer's model load. If it reports ERROR, this scene ends instead of
		// opening.
		while (m_viewer.m_loadState != euiBookDetailMonsterViewer.MV_LOAD_STATE.IDLE)
		{
			if (m_viewer.m_loadState == euiBookDetailMonsterViewer.MV_LOAD_STATE.ERROR) 
			{
				EndScene();
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}

		if( m_visible )
		{
			UpdateWindow();
			// Waits one frame after filling the labels before starting the open animation.
			yield return new WaitForEndOfFrame();
			Open(pageMove);
		}
		else
		{
			Close(pageMove);
		}

		// Clearing the field lets the next StartVisible run without stopping anything.
		m_WaitVisibleCor = null;
		yield break;
	}

	// 表示を開始する
	private void Open( int pageMove = 0 )
	{
		// The direction picks the animation: -1 (left) plays open2, +1 (right) plays open3, and 0
		// plays open.
		string anim = "open";
		if( pageMove < 0 )
		{
			anim = "open2";
		}
		if( pageMove > 0 )
		{
			anim = "open3";
		}
		uiUtil.PlayAnim( m_winAnimator.transform, anim );
	}
	// 非表示を開始する
	private void Close( int pageMove = 0 )
	{
		// Hides the model so it is not drawn while the window closes.
		m_viewer.DispOff();
		string anim = "close";
		if( pageMove < 0 )
		{
			anim = "close2";
		}
		if( pageMove > 0 )
		{
			anim = "close3";
		}
		uiUtil.PlayAnim( m_winAnimator.transform, anim );
	}
	private void OnEndWinAnim( GameObject obj, string tag )
	{
		if( tag == "open" || tag == "open2" || tag == "open3" )
		{
			SetEnabledColliders( true );
			m_viewer.Disp();
			ResetPlayVisible();
		}
		// After close2 or close3 finishes, the same direction is passed to a new WaitVisible,
		// which then opens the window with open2 or open3.
		if( tag == "close2" )
		{
			StartVisible(-1);
		}
		if( tag == "close3" )
		{
			StartVisible(1);
		}
		if( tag == "close" )
		{
			// A plain close notifies the owner, unlocks input and ends this scene.
			if (m_CloseCallBack != null)
			{
				m_CloseCallBack();
			}
			ResetPlayVisible();
			EndScene();
		}
	}
	// 設定反映
	private void UpdateWindow()
	{
		if( !isInit )
		{
			return;
		}
		if (m_entity == null)
		{
			return;
		}

		// Both arrows are shown only when a list scene exists and it reports a next id for the
		// current monster.
		bool active = false;
		if( m_euiList != null )
		{
			if( m_entity == null )
			{
				// not active
			}
			else if( m_euiList.GetNextId( m_id ) != null )
			{
				active = true;
			}
		}
		uiUtil.SetActive( m_btnL, active );
		uiUtil.SetActive( m_btnR, active );

		string monsterName = msgMng.instance.GetMsg(m_id);
		// If the lookup returns the key unchanged, it is treated as not found. The id is then
		// mapped as a kind id to its monster id, and that is used as the key.
		if (monsterName == m_id)
		{
			monsterName = msgMng.instance.GetMsg(dbMonster.instance.GetMonsterIdFromKindId(m_id));
		}
		uiUtil.SetLabelMsg( m_labelName, monsterName);
		uiUtil.SetLabelMsg( m_labelNo, "No." + (m_index + 1));
		// The phenotype is padded to two digits for the key; for example, phenotype 3 gives
		// "SYS_PHENOTYPE_03".
		string classInfo = msgMng.instance.GetMsg("SYS_PHENOTYPE_" + string.Format("{0:00}", ((int)m_entity.phenotype)));
		uiUtil.SetLabelMsg( m_labelInfo, classInfo );
	}
	//-----------------------------------------------------------------------------
	// 入力
	// 戻るボタンを押した時の処理
	public void OnTouchBack( GameObject obj )
	{
		if( !TryVisiblePlay() )
			return;

		DispOff();
	}
	public override void OnFallThroughPress( bool isDown )
	{
		// Only acts on press-down while the window collider is enabled, that is, after an open
		// animation. It then plays the back sound and behaves like the back button.
		if( isDown && m_winCol != null && m_winCol.enabled )
		{
			SoundMng.instance.PlaySE( "seBACK_MENU" );
			OnTouchBack( null );
		}
	}

	// <ボタンを押した時の処理
	public void OnTouchLeft( GameObject obj )
	{
		if( m_euiList == null )
		{
			return;
		}

		if( m_id == null )
		{
			return;
		}

		// Passing false moves one entry back, updating m_index by reference. A null result means
		// there is no entry, and nothing else happens.
		string nextId = m_euiList.GetNextId( ref m_index, false );
		if( nextId == null )
		{
			return;
		}
		
		if( !TryVisiblePlay() )
			return;
		// Hides the window before loading the next monster, so the new page appears only through
		// its open animation.
		uiUtil.SetActive( m_win.gameObject, false );
		SetInfo( nextId );
		StartVisible( -1 );
		SoundMng.instance.PlaySE( "ITEM_DETAIL_SWITCH" );
	}
	// >ボタンを押した時の処理
	public void OnTouchRight( GameObject obj )
	{
		if( m_euiList == null )
		{
			return;
		}

		if( m_id == null )
		{
			return;
		}
		string nextId = m_euiList.GetNextId( ref m_index, true );
		if( nextId == null )
		{
			return;
		}
		if( !TryVisiblePlay() )
			return;
		uiUtil.SetActive( m_win.gameObject, false );
		SetInfo( nextId );
		StartVisible( 1 );
		SoundMng.instance.PlaySE( "ITEM_DETAIL_SWITCH" );
	}

	// 3Dデータ用シーンをスタート
	private void ViewerStart()
	{
		// Reuses a viewer scene that is already running. A new one gets this popup's render queue.
		m_viewer = nguiMng.instance.GetScene<euiBookDetailMonsterViewer>();
		if( m_viewer == null )
		{
			m_viewer = nguiMng.instance.StartMissingScene<euiBookDetailMonsterViewer>( -1 );
			m_viewer.renderQueue = renderQueue;
		}
	}
	// 3Dデータ用シーンを終わらせる
	private void ViewerEnd()
	{
		var viewer = nguiMng.instance.GetScene<euiBookDetailMonsterViewer>();
		if (viewer != null)
			viewer.EndScene();
	}
	// 3D表示情報設定
	private void SetInfoViewer()
	{
		if( m_viewer == null )
		{
			ViewerStart();
		}
		if (m_entity == null)
		{
			return;
		}
		// Hides the current model before requesting the new kind's model.
		m_viewer.DispOff();
		m_viewer.LoadModel(m_entity.kindId);
	}
	public void OnTouchWin( GameObject obj )
	{
		if( m_viewer == null )
		{
			ViewerStart();
		}
		if (m_entity == null)
		{
			return;
		}
	}
}
