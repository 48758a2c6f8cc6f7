/*
 * Shows an information sub-menu inside the parent euiMenu's shared window, with three cloned
 * buttons that each open an embedded web view on a page URL. SceneMain waits for m_parent to be
 * assigned and initialised, computes scale factors, then borrows the parent's window, title and
 * button template; isInit gates the display coroutine. SetVisible starts WaitVisible, which once
 * loading and init are done either opens the window, hiding the parent's objects, or ends the
 * scene through m_closeCB and EndScene. Opening a page switches to a screen-fitted layout and
 * points the back button at closing the web view, and closing it restores the normal layout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiMenuInfomation : euiScene
{
	const float			TITLE_Y											= 333.0f;
	const float			WIN_Y											= 0.0f;
	/// <summary>
	/// Invoked at most once by Close, then cleared, so a second Close does not call it again.
	/// </summary>
	public System.Action		m_closeCB									= null;
	public euiMenu				m_parent;
	public bool					isLoadStart									= false;
	/// <summary>
	/// Title, window and button template are shared objects owned by m_parent and are filled in by
	/// GetObjectParts; only the clones in m_btnList are owned here.
	/// </summary>
	private euiMenu.TITLE		m_title;
	private euiMenu.WIN			m_win;
	private euiMenu.BTN			m_btn;
	private IEnumerator			m_WaitVisibleCor;
	private IEnumerator			m_wwwCor;
	private WebViewObject		webViewObject								= null;

	private List<euiMenu.BTN> m_btnList										= new List<euiMenu.BTN>();

	private int WIN1SIZE_X													= 1040;
	private int WIN1SIZE_Y													= 1390;
	private int WIN2SIZE_X													= 1000;
	private int WIN2SIZE_Y													= 1088;
	/// <summary>
	/// Screen size and per-axis scale against the base resolution are read when the component is
	/// created; the height scale comes from euiLayoutBase, the width from uiUtil.
	/// </summary>
	private Vector3 ScreenNow												= new Vector3 (uiUtil.screenWidth, uiUtil.screenHeight);
	/// <summary>
	/// Reference window size used by InitScale to turn the visible screen area into WinScale.
	/// </summary>
	private Vector3 WinBase													= new Vector3 (520f, 695f);
	private Vector3 Scale													= new Vector3 (uiUtil.screenWidth / uiUtil.screenBaseWidth, euiLayoutBase.screenHeight / uiUtil.screenBaseHeight);
	private float ScaleMin													= 1f;
	private Vector3 ScaleDiff												= new Vector3 (1f, 1f);
	private Vector3 WinScale												= new Vector3 (1f, 1f);
	private Vector3 WinSize													= new Vector3 (0f, 0f);

	//--------------- オーバーライド ----------------|

	//ツリー終了
	protected override void FinalizeScene()
	{
		//WebView開放
		FinalizeWebView();

		//ボタン
		foreach (euiMenu.BTN btn in m_btnList) {
			// Only the cloned buttons are destroyed; the template m_btn stays with the parent.
			GameObject.Destroy (btn.offset);
		}
		GameObject.Destroy (gameObject);
	}

	public void ChangeLoadPriority(int pri)
	{
	}

	//メインループ
	protected override IEnumerator SceneMain()
	{
		isInit = false;

		//待機
		while( m_parent == null )
			yield return new WaitForEndOfFrame();
		// Init reads the parent's renderQueue and UI parts, so it must not run before the parent
		// has finished initialising.
		while( m_parent.isInit == false )
			yield return new WaitForEndOfFrame();

		//ロード
		Load();
		isLoadStart = true;

		//初期化
		InitScale ();
		Init();
		// WaitVisible polls this flag before opening or closing.
		isInit = true;

		yield break;
	}

	//ロード
	private void Load()
	{
	}

	//初期化
	private void Init()
	{
		//NGUI
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		//部品取得
		GetObjectParts();

		//表示初期化
		InitWin();
	}

	//部品取得
	private void GetObjectParts()
	{
		//ウィンドウ
		m_win = m_parent.m_winUtil;
		//ボタン
		m_btn = m_parent.m_btn1;
		//タイトル
		m_title = m_parent.m_title;
	}

	//表示初期化
	private void InitWin()
	{
		//タイトル
		uiUtil.SetParent (m_title.obj, m_win.offset);
		uiUtil.SetLabelMsg(m_title.label, StringTable.ID.SYS_MENU_TOP_0010);
		m_title.obj.transform.localPosition = new Vector3(0f, TITLE_Y);

		//ウィンドウ
		m_win.sprWin1.SetDimensions(WIN1SIZE_X, WIN1SIZE_Y);
		m_win.sprWin2.SetDimensions(WIN2SIZE_X, WIN2SIZE_Y);

		//戻るボタン
		euiButton.AddTouchEvent(m_win.btnBack.btn, OnTouchBack);
		euiButton.SetBackButton(m_win.btnBack.btn);
		// Back button sits at (-180, -287); SetNomalSize puts it back at the same spot.
		m_win.btnBack.offset.transform.localPosition = new Vector3(-180, -270 + -17f);

		//追加ボタン作成
		AddBtn();
		AddBtn();
		AddBtn();
	}

	//ボタン追加
	private void AddBtn()
	{
		euiMenu.BTN btn = new euiMenu.BTN();

		//表示オブジェクト
		btn.offset = Instantiate (m_btn.offset) as GameObject;
		// Each clone is parented beside the template and starts hidden until Open shows it.
		uiUtil.SetParent (btn.offset.transform, m_btn.offset.transform.parent);
		uiUtil.SetActive (btn.offset, false);

		//部品取得
		Transform trans = btn.offset.transform;
		btn.btn = euiLayoutBase.FindGameObject(trans, "Option_Btn");
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Option_Btn");
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Option_Btn/Label");

		//リストに保持
		m_btnList.Add(btn);

		//表示位置
		float x = 0f;
		// The list count sets the slot, so the buttons land at y = 160, 35 and -90, which matches
		// the spacing SetNomalSize uses.
		float y = 160f - 125 * (m_btnList.Count - 1);
		btn.offset.transform.localPosition = new Vector3(x, y);

		//１つ目
		if (m_btnList.Count == 1)
		{
			uiUtil.SetLabelMsg(btn.label, StringTable.ID.SYS_TITLE_LEGAL);
			euiButton.SetSprite(btn.spr, euiButton.eType.Yellow, true);
			euiButton.SetLabel(btn.label, euiButton.eType.Yellow, true);
			euiButton.AddTouchEvent(btn.btn, OnTouch1);
		}
		//２つ目
		else if (m_btnList.Count == 2)
		{
			uiUtil.SetLabelMsg(btn.label, StringTable.ID.SYS_MENU_INFO_0002);
			euiButton.SetSprite(btn.spr, euiButton.eType.Yellow, true);
			euiButton.SetLabel(btn.label, euiButton.eType.Yellow, true);
			euiButton.AddTouchEvent(btn.btn, OnTouch3);
		}
		//３つ目
		else if (m_btnList.Count == 3)
		{
			uiUtil.SetLabelMsg(btn.label, StringTable.ID.SYS_MENU_INFO_0003);
			euiButton.SetSprite(btn.spr, euiButton.eType.Yellow, true);
			euiButton.SetLabel(btn.label, euiButton.eType.Yellow, true);
			euiButton.AddTouchEvent(btn.btn, OnTouch4);
		}
	}

	//表示状態
	protected override void SetVisible(bool visible)
	{
		// Only a change starts the coroutine; repeated calls with the same value do nothing.
		if( m_visible != visible )
		{
			m_visible = visible;
			StartVisible();
		}
	}

	//表示判定
	public override bool IsActive()
	{
		if( m_win == null )						return false;
		if( m_win.offset == null )				return false;
		return m_win.offset.activeSelf;
	}

	//変更開始
	private void StartVisible()
	{
		// While a wait is already running, no second one starts; that wait reads m_visible when it
		// finishes, so the latest value wins.
		if( m_WaitVisibleCor == null )
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	//変更終了
	private void StopVisible()
	{
		//コルーチン停止
		if( m_WaitVisibleCor != null )
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}

		m_visible = false;

		//非表示
		if( m_win != null )
		{
			if( m_win.offset != null )
				uiUtil.SetActive(m_win.offset, false);
		}

		//FadeIn終了
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}

	//表示完了まで待機
	private IEnumerator WaitVisible()
	{
		//親 or 画像待機
		while( m_parent == null )
			yield return new WaitForEndOfFrame();
		// Both this scene and the parent must have started loading before display can be decided.
		while( isLoadStart == false || m_parent.isLoadStart == false )
			yield return new WaitForEndOfFrame();

		//優先度上げ
		ChangeLoadPriority(10);
		m_parent.ChangeLoadPriority(10);

		//初期化待機
		while (isInit == false)
			yield return new WaitForEndOfFrame ();

		//表示
		if( m_visible ) Open();
		//非表示
		else			Close();

		m_WaitVisibleCor = null;
		yield break;
	}

	//メインメニュー操作禁止
	private void Open()
	{
		// Hides the parent menu's objects so only this window's parts take input.
		m_parent.SetActiveAllObject(false);

		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetActive(m_win.offset, true);
		uiUtil.SetActive(m_win.btnBack.offset, true);

		foreach (euiMenu.BTN btn in m_btnList) {
			uiUtil.SetActive(btn.offset, true);
		}
	}

	//Win非表示
	private void Close()
	{
		if (m_closeCB != null) {
			m_closeCB ();
			m_closeCB = null;
		}

		EndScene();
	}

	//戻る
	private void OnTouchBack(GameObject obj)
	{
		Close();
	}

	private void OnTouch1(GameObject obj)
	{
		euiLayoutBase.SetLabelMsg(m_title.label, StringTable.ID.SYS_TITLE_LEGAL);
		OpenWebView(Earth.URL.Legal);
	}

	private void OnTouch3(GameObject obj)
	{
		euiLayoutBase.SetLabelMsg(m_title.label, StringTable.ID.SYS_MENU_INFO_0002);
		OpenWebView(Earth.URL.CopyRight);
	}

	private void OnTouch4(GameObject obj)
	{
		euiLayoutBase.SetLabelMsg(m_title.label, StringTable.ID.SYS_MENU_INFO_0003);
		OpenWebView(Earth.URL.Credits);
	}

		//紹介コードサーバからの応答
	private void OnTouchReferCB( CommData data )
	{
		//通信データ
		commInquiryInfo tv_data = SessionUtil.JsonToInquiryGetInfo (data);

		// A pending request is stopped before a new one starts, so at most one runs.
		if (m_wwwCor != null) {
			CoroutineMng.Stop (m_wwwCor);
			m_wwwCor = null;
		}

		if (m_wwwCor == null) {
			m_wwwCor = WaitForRequest (tv_data);
			CoroutineMng.Start (m_wwwCor);
		}
	}

	private IEnumerator WaitForRequest(commInquiryInfo info)
	{
		WWWForm form = new WWWForm();
		form.AddField("tagname", info.tagname);
		form.AddField("k", info.k);

		// Posts the two form fields to the URL from the response; only when the request has no
		// error is the request URL opened in the external browser.
		using (WWW www = new WWW(info.url, form)) 
		{
			yield return www;

			if (www.error == null) 
			{
				Application.OpenURL(www.url);
			} 
		}

		m_wwwCor = null;
	}

	////////////////////////////////////////////////////////

	//WebView
	private void FinalizeWebView()
	{
		if (webViewObject != null) {
			CloseWebView();
		}
	}

	private void OpenWebView(string url)
	{
		// Layout changes and hiding the buttons come before the web view is created, because
		// InitWebView measures its margins from sprWin2 at its current size.
		SetFullScreenSize();
		foreach (euiMenu.BTN btn in m_btnList) {
			uiUtil.SetActive(btn.offset, false);
		}

		m_win.sprWin2.enabled = true;

		// The back button is pointed at OnTouchBackWeb so that back closes the page instead of the
		// whole menu; CloseWebView points it at OnTouchBack again.
		euiButton.AddTouchEvent(m_win.btnBack.btn, OnTouchBackWeb);

		// The web view is created lazily on first use and then reused until CloseWebView destroys
		// it.
		if (webViewObject == null) {
			InitWebView();
		}

		if (webViewObject != null) {
			webViewObject.LoadURL(url);
			webViewObject.SetVisibility(true);
		}
	}

	private void CloseWebView()
	{
		// Restores the normal layout and buttons before the view is destroyed, and resets the
		// title that OnTouch1, OnTouch3 or OnTouch4 changed.
		SetNomalSize();
		m_win.sprWin2.enabled = true;

		foreach (euiMenu.BTN btn in m_btnList) {
			uiUtil.SetActive(btn.offset, true);
		}

		euiButton.AddTouchEvent(m_win.btnBack.btn, OnTouchBack);

		if (webViewObject != null) {
			SystemUtil.Destroy(webViewObject, false);
			webViewObject = null;
		}

		euiLayoutBase.SetLabelMsg(m_title.label, StringTable.ID.SYS_MENU_TOP_0010);
	}

	private void InitWebView()
	{
		//WebView
		if (webViewObject == null) {
			webViewObject = m_win.offset.AddComponent<WebViewObject>();
			webViewObject.Init(WebCB, null);

			// Margins come from sprWin2's screen area, padded by the given vector, so the page
			// fits inside the inner window sprite.
			Vector4 margins = WebViewUtil.GetSize(m_win.sprWin2, new Vector4(3f, -10f, 3f, 18f), true);
			webViewObject.SetMargins((int)margins.x, (int)margins.y, (int)margins.z, (int)margins.w);
		}
	}

	private void WebCB(string msg)
	{
		
	}

	//戻る
	private void OnTouchBackWeb(GameObject obj)
	{
		CloseWebView();
	}
	////////////////////////////////////////////////////////

	private void InitScale()
	{
		// ScaleMin is the smaller axis scale; ScaleDiff adds the gap between the two scales to the
		// larger axis. With Scale (1.2, 1.0), ScaleMin is 1.0 and ScaleDiff is (1.2, 1.0).
		ScaleMin = Scale.x;
		if (Scale.x > Scale.y) {
			ScaleMin = Scale.y;
		}


		ScaleDiff = new Vector3 (1f, 1f);
		if (Scale.x > Scale.y) {
			ScaleDiff.x += Mathf.Abs (Scale.x - Scale.y);
		} else {
			ScaleDiff.y += Mathf.Abs (Scale.x - Scale.y);
		}

		// Visible area in UI units divided by WinBase; for example a 1040x1390 screen with
		// ScaleMin 2 gives WinSize (520, 695) and WinScale (1, 1).
		WinSize.y = ScreenNow.y / ScaleMin;
		WinScale.y = WinSize.y / WinBase.y;
		WinSize.x = ScreenNow.x / ScaleMin;
		WinScale.x = WinSize.x / WinBase.x;
	}

	private void SetFullScreenSize()
	{
		m_win.offset.transform.localPosition = new Vector3(0f, 120f * ScaleDiff.y);
		m_title.obj.transform.localPosition = new Vector3(0f, 317f);

		// With WinScale (1, 1), sprWin1 becomes 1040x1529 (height times 1.1) and sprWin2 becomes
		// 1040x1088, using WIN1SIZE_X for both widths.
		m_win.sprWin1.SetDimensions((int)(WIN1SIZE_X * WinScale.x), (int)(WIN1SIZE_Y * WinScale.y * 1.1f));
		m_win.sprWin2.SetDimensions((int)(WIN1SIZE_X * WinScale.x), (int)(WIN2SIZE_Y * WinScale.y));

		m_win.sprWin1.transform.localPosition = new Vector3 (0f, 370f);
		m_win.sprWin2.transform.localPosition = new Vector3 (0f, 270f);

		// With ScaleDiff (1, 1) the back button goes to (-195, -550); a wider scale on either axis
		// pushes it further out.
		m_win.btnBack.offset.transform.localPosition = new Vector3(-165f - 30f * ScaleDiff.x, -550f * ScaleDiff.y);
	}

	private void SetNomalSize()
	{
		// Re-applies the root scale and every position and size that SetFullScreenSize changed,
		// including the button slots at the same 125 spacing AddBtn uses.
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		m_win.offset.transform.localPosition = new Vector3(0f, 0f);
		m_title.obj.transform.localPosition = new Vector3(0f, TITLE_Y);

		m_win.sprWin1.SetDimensions(WIN1SIZE_X, WIN1SIZE_Y);
		m_win.sprWin2.SetDimensions(WIN2SIZE_X, WIN2SIZE_Y);

		m_win.sprWin1.transform.localPosition = new Vector3 (0f, 370f);
		m_win.sprWin2.transform.localPosition = new Vector3 (0f, 270f + 28f);

		m_win.btnBack.offset.transform.localPosition = new Vector3(-180, -270 + -17f);

		float y = 160f;
		foreach (euiMenu.BTN btn in m_btnList) {
			btn.offset.transform.localPosition = new Vector3(0f, y);
			y -= 125f;
		}
	}


}
