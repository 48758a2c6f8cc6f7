/*
 * Shows one of two legal-notice pages in a web view laid over the parent shop's shared title and
 * window. SceneMain waits for the parent to be set and initialised before Init borrows those
 * shared parts and wires the back button. SetVisible runs WaitVisible, which waits for the
 * parent's load and this scene's init. It then either opens the page chosen by the parent's
 * nowWindow, stretching the window to full screen, or closes the scene. FinalizeScene removes the
 * web view and restores the shared window's normal layout.
 */
using UnityEngine;

//-----------------------------------------
// 法定表記をWeb表示する画面
//-----------------------------------------
public class euiGemShopLegal : euiScene
{
	#region VARIABLES
	private const float TITLE_Y = 228.0f;

	public System.Action	m_closeCB;

	public euiGemShop		m_parent;

	euiGemShop.TITLE		m_title;
	euiGemShop.WIN			m_win;

	private System.Collections.IEnumerator	m_WaitVisibleCor;

	private WebViewObject	webViewObject;

	private int WIN1SIZE_X = 1040;
	private int WIN1SIZE_Y = 720;
	private int WIN2SIZE_X = 1000;
	private int WIN2SIZE_Y = 560;

	/// <summary>
	/// Field initialisers run once, so InitScale works from the screen size at creation.
	/// </summary>
	private Vector3 ScreenNow = new Vector3(uiUtil.screenWidth, uiUtil.screenHeight);
	/// <summary>
	/// These values equal half of WIN1SIZE_X and WIN1SIZE_Y; InitScale divides WinSize by them per
	/// axis.
	/// </summary>
	private Vector3 WinBase = new Vector3(520.0f, 360);
	private Vector3 Scale = new Vector3(uiUtil.screenWidth / uiUtil.screenBaseWidth, euiLayoutBase.screenHeight / uiUtil.screenBaseHeight);

	private float ScaleMin = 1.0f;
	private Vector3 ScaleDiff = new Vector3(1.0f, 1.0f);
	private Vector3 WinScale = new Vector3(1.0f, 1.0f);

	private Vector3 WinSize = new Vector3(0.0f, 0.0f);

	#endregion // VARIABLES

	#region FUNCTION
	/// <summary>
	/// Stops the pending coroutine first so it cannot open or close after teardown, then puts the
	/// borrowed window back to its normal layout and re-shows the status bar that Open hid.
	/// </summary>
	protected override void FinalizeScene() {
		StopVisible();

		if( webViewObject != null ) {
			SystemUtil.Destroy( webViewObject , false );
			webViewObject = null;
		}

		SetNomalSize();

		Earth.TopUI.Status.Disp();
	}

	protected override System.Collections.IEnumerator SceneMain() {
		isInit = false;

		// 親が指定されるのを待つ
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}

		// 親の初期化を待つ
		while( !m_parent.isInit ) {
			yield return new WaitForEndOfFrame();
		}

		// 初期化
		Init();

		isInit = true;
		yield break;
	}

	private void Init() {
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		GetObjectParts();
		InitWin();
	}

	private void GetObjectParts(){
		m_title	= m_parent.m_title;
		m_win	= m_parent.m_winParent;
	}

	private void InitWin() {
		uiUtil.SetParent( m_title.obj , m_win.offset);
		m_title.obj.transform.localPosition = new Vector3( 0, TITLE_Y );

		// 戻る
		euiButton.AddTouchEvent( m_win.btn[0].btn , OnTouchBack );
		euiButton.SetBackButton( m_win.btn[0].btn );
		uiUtil.SetLabelMsg( m_win.btn[0].label , "SYS_BACK");
	}

	// 表示/非表示を設定
	protected override void SetVisible( bool visible ) {
		// Only a change restarts the wait; WaitVisible reads m_visible after its waits, so the
		// latest call wins.
		if( m_visible != visible ) {
			m_visible = visible;

			StartVisible();
		}
	}

	// 表示中かどうか
	public override bool IsActive() {
		if( m_win == null ) {
			return false;
		}
		if( m_win.offset == null ) {
			return false;
		}
		return m_win.offset.activeSelf;
	}

	// 表示/非表示を設定
	private void StartVisible() {
		StopVisible();
		
		if( m_WaitVisibleCor == null ) {
			m_WaitVisibleCor = WaitVisible();
			
			CoroutineMng.Start( m_WaitVisibleCor );
		}
	}
	
	// 表示/非表示を設定
	private void StopVisible() {
		if( m_WaitVisibleCor != null ) {
			CoroutineMng.Stop( m_WaitVisibleCor );
			m_WaitVisibleCor = null;
		}
	}
	
	// 表示/非表示を設定
	private System.Collections.IEnumerator WaitVisible() {
		// 親が読み込まれるまで待つ
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}
		while( !m_parent.isLoadStart ) {
			yield return new WaitForEndOfFrame();
		}		
		m_parent.ChangeLoadPriority(10);

		// 初期化待ち
		while( !isInit ) {
			yield return new WaitForEndOfFrame();
		}

		if( m_visible ) {
			Open();
		}else{
			Close();
		}
		
		m_WaitVisibleCor = null;
		yield break;
	}
	
	private void Open() {
		Earth.TopUI.Status.DispOff();
		m_parent.SetActiveAllObject( false , false );

		uiUtil.SetActive( m_title.obj , true );
		uiUtil.SetActive( m_win.offset , true );

		// Any nowWindow other than LEGAL1 shows the second page.
		if( m_parent.nowWindow == euiGemShop.eWIN.LEGAL1 )
		{
			uiUtil.SetLabelMsg( m_title.label , "SYS_MENU_GSP_0205");
			OpenWebView( Earth.URL.ShopLegal1 );
		}else{
			uiUtil.SetLabelMsg( m_title.label , "SYS_MENU_GSP_0206");
			OpenWebView( Earth.URL.ShopLegal2 );
		}
	}

	private void Close() {
		
		if( m_closeCB != null ) {
			m_closeCB();
			m_closeCB = null;
		}

		EndScene();
	}

	// 戻る
	private void OnTouchBack( GameObject obj ) {
		// Back does not end this scene itself; the parent's StartVisible switches to the LIST
		// window.
		m_parent.SetParentCheck(false);
		m_parent.nowWindow = euiGemShop.eWIN.LIST;
		m_parent.StartVisible();
	}

	// WebViewObject
	private void OpenWebView( string url ) {
		// The layout is stretched before InitWebView, which measures sprWin2 for the margins;
		// since the web view is kept afterwards, margins come from the first open only.
		SetFullScreenSize();

		if( webViewObject == null ) {
			InitWebView();
		}
		if( webViewObject != null ) {
			webViewObject.LoadURL( url );
			webViewObject.SetVisibility(true);
		}
	}

	// WebViewObject
	private void InitWebView() {
		if( webViewObject == null ) {
			// The web view is added to the shared window object, which is why FinalizeScene must
			// destroy it before the parent reuses that window.
			webViewObject = m_win.offset.AddComponent<WebViewObject>();
			webViewObject.Init( WebCB , null );

			// 透明にできなかったので周りに合わせて表示するように
			Vector4 size = WebViewUtil.GetSize( m_win.sprWin2 , new Vector4( 3 , -10 , 3 , 18 ) , true );
			webViewObject.SetMargins( (int)size.x , (int)size.y , (int)size.z , (int)size.w );
		}
	}

	private void WebCB( string msg ) {
	}

	// 拡大率の上限
	private void InitScale() {
		// 縦横で小さい方の拡大率を採用
		ScaleMin = Scale.x;
		
		if( Scale.x > Scale.y ) {
			ScaleMin = Scale.y;
		}
		
		// 縦横の拡大率の差異を算出
		ScaleDiff = new Vector3( 1.0f , 1.0f );
		
		if( Scale.x > Scale.y ) {
			ScaleDiff.x += Mathf.Abs( Scale.x - Scale.y );
		}else{
			ScaleDiff.y += Mathf.Abs( Scale.x - Scale.y );
		}

		// Example: Scale (1.5, 1.2) on a 1920x1080 screen gives ScaleMin 1.2, ScaleDiff (1.3, 1),
		// WinSize (1600, 900) and WinScale about (3.08, 2.5).
		WinSize.y = ScreenNow.y / (float)ScaleMin;
		WinScale.y = WinSize.y / WinBase.y;

		WinSize.x = ScreenNow.x / (float)ScaleMin;
		WinScale.x = WinSize.x / WinBase.x;
	}

	// フルスクリーンサイズにしていく処理
	private void SetFullScreenSize() {
		// 拡大率の調整
		InitScale();

		// Offsets are multiplied by ScaleDiff, so when both scale ratios match (ScaleDiff 1, 1)
		// the fixed values apply, and a larger ratio on one axis pushes the window and back button
		// further from the centre along that axis.
		m_win.offset.transform.localPosition	= new Vector3( 0 , 120 * ScaleDiff.y );
		m_title.obj.transform.localPosition 	= new Vector3( 0 , 317 );
		// Both sprites use WIN1SIZE_X for their width; sprWin1 gets 10% extra height.
		m_win.sprWin1.SetDimensions( (int) ( (float)WIN1SIZE_X * WinScale.x ) , (int) ( (float)WIN1SIZE_Y * WinScale.y * 1.1f ));
		m_win.sprWin2.SetDimensions( (int) ( (float)WIN1SIZE_X * WinScale.x ) , (int) ( (float)WIN2SIZE_Y * WinScale.y ));
		m_win.sprWin1.transform.localPosition 	= new Vector3( 0 , 370 );
		m_win.sprWin2.transform.localPosition 	= new Vector3( 0 , 270 );
		m_win.sprWin2.enabled = true;
		m_win.btn[0].offset.transform.localPosition = new Vector3( -165 - (float)30.0f * ScaleDiff.x , (float)-550.0f * ScaleDiff.y );

		// ボタン
		uiUtil.SetActive( m_win.btn[1].offset , false );
		uiUtil.SetActive( m_win.label[0].gameObject , false );
	}

	// 通常サイズに戻す処理
	private void SetNomalSize() {
		// Scale is reset before the null checks, so it applies even if Init never assigned the
		// shared parts.
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		if( m_title == null ) {
			return;
		}
		m_title.obj.transform.localPosition = new Vector3( 0 , TITLE_Y );
		if( m_win == null ) {
			return;
		}
		// This is the same offset euiGemShopParentCheck sets on this shared window.
		m_win.offset.transform.localPosition	= new Vector3( 0 , -30 );
		m_win.sprWin1.SetDimensions( WIN1SIZE_X , WIN1SIZE_Y );
		m_win.sprWin2.SetDimensions( WIN2SIZE_X , WIN2SIZE_Y );
		m_win.sprWin1.transform.localPosition = new Vector3( 0 , 263 );
		m_win.sprWin2.transform.localPosition = new Vector3( 0 , 198 );
		m_win.sprWin2.enabled = true;
		m_win.btn[0].offset.transform.localPosition = new Vector3( -194 , -128 );

		uiUtil.SetActive( m_win.btn[1].offset , true );
		uiUtil.SetActive( m_win.label[0].gameObject , true );
	}
	#endregion // FUNCTION
}
