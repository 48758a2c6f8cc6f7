/*
 * Shows the guardian-consent step of the gem shop on the parent's shared title and window. Once
 * the parent is set and initialised, Init borrows those parts, labels them and wires a back button
 * and an OK button. SetVisible runs WaitVisible, which after the parent's load and this scene's
 * init shows the window or closes the scene. Both buttons return control to the parent through
 * nowWindow and its StartVisible.
 */
using UnityEngine;

//-----------------------------------------
// 保護者の同意確認画面
//-----------------------------------------
public class euiGemShopParentCheck : euiScene
{
	#region VARIABLES
	private const float TITLE_Y = 228.0f;

	public System.Action	m_closeCB;

	public euiGemShop		m_parent;

	euiGemShop.TITLE		m_title;
	euiGemShop.WIN			m_win;

	private System.Collections.IEnumerator	m_WaitVisibleCor;
	#endregion // VARIABLES

	#region FUNCTION
	protected override void FinalizeScene() {
		StopVisible();
		// Unlike the list and legal screens, teardown here also destroys this scene's own
		// GameObject.
		GameObject.Destroy(base.gameObject);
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
		uiUtil.SetLabelMsg( m_title.label , "SYS_MENU_GSP_0303");
		m_title.obj.transform.localPosition				= new Vector3( 0, TITLE_Y );
		// This is the same normal offset the legal screen restores on this shared window.
		m_win.offset.transform.localPosition			= new Vector3( 0 , -30 );
		
		// 戻る
		euiButton.AddTouchEvent( m_win.btn[0].btn , OnTouchBack );
		euiButton.SetBackButton( m_win.btn[0].btn );
		uiUtil.SetLabelMsg( m_win.btn[0].label , "SYS_BACK");
		
		// 親のチェック
		euiButton.AddTouchEvent( m_win.btn[1].btn , OnTouchOk );
		uiUtil.SetLabelMsg( m_win.btn[1].label , "SYS_MENU_GSP_0305");
		
		uiUtil.SetLabelMsg( m_win.label[0] , "SYS_MENU_GSP_0304");
	}
	
	// 表示/非表示を設定
	protected override void SetVisible( bool visible ) {
		if( m_visible != visible ) {
			m_visible = visible;
			
			StartVisible();
		}
	}
	
	// 表示つかどうか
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
		// A running coroutine is not restarted: a call while one is pending is ignored, and that
		// coroutine reads m_visible when its waits end.
		if( m_WaitVisibleCor == null ) {
			m_WaitVisibleCor = WaitVisible();
			
			CoroutineMng.Start( m_WaitVisibleCor );
		}
	}
	
	// 表示/非表示を設定
	private void StopVisible() {
		// Called only from FinalizeScene here; besides stopping the coroutine, it clears
		// m_visible, hides the window and calls FadeIn with this scene.
		if( m_WaitVisibleCor != null ) {
			CoroutineMng.Stop( m_WaitVisibleCor );
			m_WaitVisibleCor = null;
		}

		m_visible = false;
		if( m_win != null && m_win.offset != null ) {
			uiUtil.SetActive( m_win.offset , false );
		}

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn( this , 0.375f );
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
		m_parent.SetActiveAllObject( false , false );

		uiUtil.SetActive( m_title.obj , true );
		uiUtil.SetActive( m_win.offset , true );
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
		// Back returns to LIST with the parent check flag false; OK below sets it true and goes to
		// BUY.
		m_parent.SetParentCheck(false);
		m_parent.nowWindow = euiGemShop.eWIN.LIST;
		m_parent.StartVisible();
	}

	// 同意して購入確認へ
	private void OnTouchOk( GameObject obj ) {
		// Ignored until Init has wired the window.
		if( !isInit ) {
			return;
		}

		m_parent.SetParentCheck(true);
		m_parent.nowWindow = euiGemShop.eWIN.BUY;
		m_parent.StartVisible();
	}
	#endregion // FUNCTION
}
