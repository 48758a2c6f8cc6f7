/*
 * Builds the gem shop submenu inside a parent euiMenu. SceneMain waits for the parent, loads the
 * title and button layouts plus three background sprites, then borrows the parent's window and
 * close button and adds three buttons that open the gem, stamina and bag-expansion shops before
 * setting isInit. SetVisible only records the wanted state and starts WaitVisible, which waits for
 * loading to begin, raises load priority, waits for isInit, then calls Open or Close.
 * FinalizeScene destroys the cloned buttons and unloads the loaded resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiMenuShop : euiScene
{
	private const float TITLE_Y = 333.0f;
	private const float WIN_Y = 0.0f;
	public Action m_closeCB = null;
	public euiMenu m_parent = null;
	/// <summary>
	/// Set once Load has been called; WaitVisible waits for this flag on both this menu and the
	/// parent before raising load priorities.
	/// </summary>
	public bool isLoadStart = false;
	//リソース
	private nguiObject m_nguiTitle = null;
	private nguiObject m_nguiBtn = null;
	//オブジェクト
	private euiMenu.TITLE m_title = null;
	private euiMenu.WIN m_win = null;
	private euiMenu.BTN m_btnClose = null;
	//Visible待ちCOR
	private IEnumerator m_WaitVisibleCor = null;
	//スプライトリスト
	private List<string> m_spriteList = new List<string>();
	//サイズ
	private int WIN1SIZE_X = 1040;
	private int WIN1SIZE_Y = 1390;
	private int WIN2SIZE_X = 1000;
	private int WIN2SIZE_Y = 1088;
	//メニューリスト
	private List<euiMenu.BTN> m_btnList = new List<euiMenu.BTN>();

//=============================================================================
//ベース
//=============================================================================
	//終了
	protected override void FinalizeScene()
	{
		//動的生成を消す
		foreach( var a in m_btnList ) {
			// Button roots are created in AddBtn rather than loaded, so they are destroyed
			// explicitly before the resources are unloaded.
			Destroy( a.offset );
		}
		UnloadObject( ref m_nguiTitle ); 
		UnloadObject( ref m_nguiBtn ); 
		UnloadIconSprites( ref m_spriteList );
		Destroy( gameObject );
	}
	//優先度付け直し
	public void ChangeLoadPriority( int pri )
	{
		if( m_nguiTitle != null ) {
			euiLayoutBase.ChangeLoadPriority( m_nguiTitle, pri );
		}
		if( m_nguiBtn != null ) {
			euiLayoutBase.ChangeLoadPriority( m_nguiBtn, pri );
		}
	}
	//メインループ
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		//親待ち
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}
		while( m_parent.isInit == false ) {
			yield return new WaitForEndOfFrame();
		}
		//ロードをかける
		Load();
		isLoadStart = true;
		//ロード待ち
		while( !m_nguiTitle.isLoaded ||
			!m_nguiBtn.isLoaded ) {
			yield return new WaitForEndOfFrame();
		}
		// Sprites are checked in list order, and each one blocks until loaded, so the wait ends
		// once the slowest sprite is ready.
		foreach( string spr in m_spriteList ) {
			while( IsLoadedSprite( spr ) == false ) {
				yield return new WaitForEndOfFrame();
			}
		}
		//初期化
		Init();
		isInit = true;
	}

//=============================================================================
//ロード
//=============================================================================
	private void Load()
	{
		if( m_nguiTitle == null ) { m_nguiTitle = LoadObject( "Jem_Shop_Title_UI" ); }
		if( m_nguiBtn == null ) { m_nguiBtn = LoadObject( "Jem_Shop_Btn_UI" ); }
		LoadSpriteAddList( "tt_Jemshop_Bg_jem" );
		LoadSpriteAddList( "tt_Jemshop_Bg_stamina" );
		LoadSpriteAddList( "tt_Jemshop_Bg_bagplus" );
	}
	public void LoadSpriteAddList( string sprite ) {
		// The Contains guard keeps a sprite from being loaded or listed twice, so the wait loop
		// and the unload each see it only once.
		if( !m_spriteList.Contains( sprite ) ) {
			LoadSprite( sprite );
			m_spriteList.Add( sprite );
		}
	}

//=============================================================================
//初期化
//=============================================================================
	private void Init() 
	{
		// Init must run after loading, because GetObjectParts instantiates the loaded title
		// layout; the render queue is copied from the parent.
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale; 
		GetObjectParts();
		InitWin();
	}
	//オブジェクトの取得
	private void GetObjectParts() 
	{
		m_win = m_parent.m_winUtil;
		m_btnClose = m_parent.m_btnClose;
		//タイトル用
		{
			m_nguiTitle.Instantiate( m_transform );
			uiUtil.SetActive( m_nguiTitle, true );
			m_title = new euiMenu.TITLE();
			m_title.obj = m_nguiTitle.gameObject;
			m_title.label = 
				euiLayoutBase.FindComponent<EarthUILabel>( 
					m_nguiTitle.transform, "Offset/Label" );
			euiLayoutBase.FindComponent<Animator>( 
				m_nguiTitle.transform, null ).enabled = false;
		}
	}
	//ウィンドウ初期化
	private void InitWin() {
		uiUtil.SetParent( m_nguiTitle.gameObject, m_win.offset );
		uiUtil.SetLabelMsg( m_title.label, "SYS_MENU_TOP_0004" );
		m_title.obj.transform.localPosition = new Vector3( 0.0f, TITLE_Y );
		//解像度変更
		if( m_parent.m_onlyOneMenu ) {
			m_parent.transform.localPosition = new Vector3( 0.0f, -30.0f );
			m_win.sprWin1.SetDimensions( WIN1SIZE_X, 1256 );
		} else {
			m_win.sprWin1.SetDimensions( WIN1SIZE_X, WIN1SIZE_Y );
		}
		m_win.sprWin2.SetDimensions( WIN2SIZE_X, WIN2SIZE_Y );
		//戻るボタンのイベント
		if( m_parent.m_onlyOneMenu ) {
			euiButton.AddTouchEvent( m_btnClose.btn, OnTouchBack );
			euiButton.SetBackButton( m_btnClose.btn );	//念のため
		} else {
			euiButton.AddTouchEvent( m_win.btnBack.btn, OnTouchBack );
			euiButton.SetBackButton( m_win.btnBack.btn );	//念のため
		}
		//戻るボタンの位置
		m_win.btnBack.offset.transform.localPosition = new Vector3( -180.0f, -287.0f );
		//項目追加
		AddBtn();
		AddBtn();
		AddBtn();
	}
	//項目追加
	private void AddBtn() {
		//ボタンの作成
		euiMenu.BTN a = new euiMenu.BTN();
		// The first button comes from the loaded layout; later ones clone the first button's root,
		// so they share its hierarchy. All buttons start hidden until Open.
		if( m_btnList.Count < 1 ) {
			a.offset = m_nguiBtn.Instantiate( m_win.offset.transform );
			uiUtil.SetActive( a.offset, false );
		} else {
			a.offset = Instantiate( m_btnList[ 0 ].offset ) as GameObject;
			uiUtil.SetParent( a.offset.transform, m_win.offset.transform );
			uiUtil.SetActive( a.offset, false );
		}
		Transform t = a.offset.transform;
		a.btn = euiLayoutBase.FindGameObject( t, "Option_Btn_Offset/Option_Btn" );
		a.spr = euiLayoutBase.FindComponent<EarthUISprite>( t, "Option_Btn_Offset/Option_Btn/Btn_Back_Img" );
		a.label = euiLayoutBase.FindComponent<EarthUILabel>( t, "Option_Btn_Offset/Option_Btn/Label" );
		m_btnList.Add( a );

		// The count after Add gives the role: 1 is gem at (0, 130), 2 is stamina at (119, -58) and
		// 3 is bag expansion at (-119, -58); a fourth call would get none.
		if( m_btnList.Count == 1 ) {
			uiUtil.SetLabelMsg( a.label, "SYS_MENU_GSP_0001" );	//ジェム購入
			uiUtil.SetSprite( a.spr, "tt_Jemshop_Bg_jem" );
			euiButton.AddTouchEvent( a.btn, OnTouchGem );
			a.offset.transform.localPosition = new Vector3( 0, 130 );
		}
		if( m_btnList.Count == 2 ) {
			uiUtil.SetLabelMsg( a.label, "SYS_MENU_GSP_0003" );	//スタ回復購入
			uiUtil.SetSprite( a.spr, "tt_Jemshop_Bg_stamina" );
			euiButton.AddTouchEvent( a.btn, OnTouchStamina );
			a.offset.transform.localPosition = new Vector3( 119, -58 );
		}
		if( m_btnList.Count == 3 ) {
			uiUtil.SetLabelMsg( a.label, "SYS_MENU_GSP_0002" );	//袋拡張購入
			uiUtil.SetSprite( a.spr, "tt_Jemshop_Bg_bagplus" );
			euiButton.AddTouchEvent( a.btn, OnTouchExpand );
			a.offset.transform.localPosition = new Vector3( -119, -58 );
		}
	}

//=============================================================================
//メニュー表示終了
//=============================================================================
	//表示切り替え
	protected override void SetVisible( bool visible )
	{
		// Only a change of state starts WaitVisible; repeated calls with the same value do
		// nothing.
		if( m_visible != visible ) {
			m_visible = visible;
			StartVisible();
		}
	}
	//表示しているか
	public override bool IsActive()
	{
		if( m_win == null ) { return false; }
		if( m_win.offset == null ) { return false; }
		return m_win.offset.activeSelf;
	}
	//非表示かける
	private void StartVisible()
	{
		// A running WaitVisible is not restarted; it reads m_visible only after its waits end, so
		// the latest requested state is the one applied.
		if( m_WaitVisibleCor == null ) {
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start( m_WaitVisibleCor );
		}
	}
	//非表示止める
	private void StopVisible()
	{
		// Cancels any pending WaitVisible, hides the window at once and calls the UI manager's
		// FadeIn with 0.375 seconds.
		if( m_WaitVisibleCor != null ) {
			CoroutineMng.Stop( m_WaitVisibleCor );
			m_WaitVisibleCor = null;
		}
		m_visible = false;
		if( m_win != null && m_win.offset != null ) {
			uiUtil.SetActive( m_win.offset, false );
		}
		nguiMng.instance.FadeIn( this, 0.375f );
	}
	//アニメ待ち
	private IEnumerator WaitVisible()
	{
		//親待ち
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}
		while( ( isLoadStart == false ) || ( m_parent.isLoadStart == false ) ) {
			yield return new WaitForEndOfFrame();
		}
		// Priority 10 is applied to both this menu's and the parent's layouts once both have
		// started loading.
		ChangeLoadPriority( 10 );
		m_parent.ChangeLoadPriority( 10 );
		//ロード待ち
		while( isInit == false ) {
			yield return new WaitForEndOfFrame();
		}
		//表示切り替え
		if( m_visible ) {
			Open();
		} else {
			Close();
		}
		// Clearing the reference lets a later SetVisible start a new wait.
		m_WaitVisibleCor = null;
	}
	//開く
	private void Open() {
		// The parent's own objects are hidden first, then the shared title, window and this menu's
		// buttons are shown; the window's OK button and label1 stay hidden here.
		m_parent.SetActiveAllObject( false );
		uiUtil.SetActive( m_title.obj, true );
		uiUtil.SetActive( m_win.offset, true );
		uiUtil.SetActive( m_win.btnBack.offset, !m_parent.m_onlyOneMenu );//onlyOneの場合は非表示
		if( m_parent.m_onlyOneMenu ) {
			uiUtil.SetActive( m_btnClose.offset, true );
		}
		uiUtil.SetActive( m_win.btnOk.offset, false );
		uiUtil.SetActive( m_win.label1.gameObject, false );
		foreach( euiMenu.BTN btn in m_btnList ) {
			uiUtil.SetActive( btn.offset, true );
		}
	}
	//閉じる
	private void Close() {
		if( m_parent != null && m_parent.m_onlyOneMenu ) {
			uiUtil.SetActive( m_btnClose.offset, false );
		}
		foreach( euiMenu.BTN btn in m_btnList ) {
			uiUtil.SetActive( btn.offset, false );
		}
		// The callback runs at most once per assignment, because it is cleared right after the
		// call.
		if( m_closeCB != null ) {
			m_closeCB();
			m_closeCB = null;
		}
		// With a parent, only single-menu mode ends the parent scene; without a parent, this scene
		// ends itself.
		if( m_parent != null ) {
			if( m_parent.m_onlyOneMenu ) {
				m_parent.EndScene();	//チェック用
			}
		} else {
			EndScene();	//1個テスト用
		}
	}

//=============================================================================
//イベント
//=============================================================================
	//戻る
	private void OnTouchBack( GameObject obj )
	{
		Close();
	}
	//ジェム購入
	private void OnTouchGem( GameObject obj )
	{
		Earth.GemShop.Open( null );
	}
	//スタ回復購入
	private void OnTouchStamina( GameObject obj )
	{
		Earth.GemShop.OpenStamina( null );
	}
	//袋拡張購入
	private void OnTouchExpand( GameObject obj )
	{
		Earth.GemShop.OpenExpand( null );
	}
}
