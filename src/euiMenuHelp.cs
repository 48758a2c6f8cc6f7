/*
 * Shows the help menu page, or runs in a web-view-only mode when no euiMenu parent is set. That
 * mode starts the support flow immediately and closes itself when the dialog or full-screen view
 * is dismissed. In normal mode it borrows the parent's window, title and template button, clones
 * the template into Q&A and support buttons according to URL flags, and opens and closes through a
 * WaitVisible coroutine. Q&A opens the help URL in the external browser, support opens a static
 * page or posts inquiry data to a fetched URL, and how-to-play uses an embedded WebViewObject.
 * While that embedded view is open, the window is enlarged by factors precomputed in InitScale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;	// Listは必須

public class euiMenuHelp : euiScene
{
	private const float TITLE_Y = 333.00f;
	private const float WIN_Y = 0.00f;

	public System.Action m_closeCB;
	public euiMenu m_parent;
	/// <summary>
	/// True when SceneMain finds no parent; SetVisible then ignores requests and FinalizeScene
	/// skips the web view teardown, which reads m_parent.
	/// </summary>
	private bool					webViewOnly	= false;
	private List<euiMenu.BTN> m_btnList	= new List<euiMenu.BTN>();
	private euiMenu.TITLE m_title;
	private euiMenu.WIN m_win;
	private euiMenu.BTN m_btn;
	private bool QandA;
	private bool isOpen;
	private WebViewObject webViewObject;

	private int WIN1SIZE_X = 1040;
	private int WIN1SIZE_Y = 1390;
	private int WIN2SIZE_X = 1000;
	private int WIN2SIZE_Y = 1088;

	/// <summary>
	/// Screen-dependent values are captured when the object is created; InitScale turns them into
	/// ScaleDiff and WinScale.
	/// </summary>
	private Vector3 ScreenNow = new Vector3(uiUtil.screenWidth,uiUtil.screenHeight);
	private Vector3 WinBase = new Vector3(520.00f,695.00f);
	private Vector3 Scale = new Vector3(uiUtil.screenWidth / uiUtil.screenBaseWidth,euiLayoutBase.screenHeight / uiUtil.screenBaseHeight);
	private float ScaleMin = 1.00f;
	private Vector3 ScaleDiff = new Vector3(1.00f,1.00f);
	private Vector3 WinScale = new Vector3(1.00f,1.00f);
	private Vector3 WinSize = new Vector3(0.00f,0.00f);

	protected override void FinalizeScene()
	{
		if(webViewOnly == false)
		{
			FinalizeWebView();
		}
		foreach( euiMenu.BTN btn in m_btnList ) {
			GameObject.Destroy( btn.offset );
		}
	}

	/// <summary>
	/// In web-view-only mode isInit is set before OnTouchRefer, so anything waiting on
	/// initialisation is released, and the coroutine ends there; the parent waits below apply only
	/// in normal mode.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		if(m_parent == null)
		{
			webViewOnly = true;
		}
		if(webViewOnly)
		{
			isInit = true;
			OnTouchRefer(null);
			yield break;
		}
		while(m_parent == null) yield return new WaitForEndOfFrame();
		while(!m_parent.isInit) yield return new WaitForEndOfFrame();
		
		InitScale();
		Init();
		isInit=true;
	}

	private void Init()
	{
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		GetObjectParts();
		InitWin();
	}

	private void GetObjectParts()
	{
		// These are the parent's own objects, not copies, so the text, positions and back-button
		// handlers set here stay on the parent's window.
		m_win = m_parent.m_winUtil;
		m_btn = m_parent.m_btn1;
		m_title = m_parent.m_title;
	}
	
	private void InitWin()
	{
		uiUtil.SetParent( m_title.obj, m_win.offset );
		uiUtil.SetLabelMsg( m_title.label, "SYS_MENU_TOP_0002" );
		m_title.obj.transform.localPosition = new Vector3( 0, TITLE_Y );
		
		m_win.sprWin1.SetDimensions(WIN1SIZE_X,WIN1SIZE_Y);
		m_win.sprWin2.SetDimensions(WIN2SIZE_X,WIN2SIZE_Y);
		euiButton.AddTouchEvent(m_win.btnBack.btn,OnTouchBack);
		euiButton.SetBackButton(m_win.btnBack.btn);
		m_win.btnBack.offset.transform.localPosition = new Vector3(-180,-287);

		// Buttons are added in this order, so Q&A, when enabled, always takes the first row.
		if (Earth.URL.DALTALOR_WEB_DISP_QA==1) {
			AddBtn(1);
		}
		if (Earth.URL.DALTALOR_WEB_DISP_SUPPORT==1) {
			AddBtn(2);
		}
	}
	
	/// <summary>
	/// Clones the template button under the same parent, hidden until Open. Its y depends on the
	/// list count after adding: the first button is at 100, the second at -40, 140 apart.
	/// </summary>
	private void AddBtn( int webType )
	{
		euiMenu.BTN btn = new euiMenu.BTN();
		btn.offset = Object.Instantiate( m_btn.offset ) as GameObject;
		uiUtil.SetParent( btn.offset.transform,m_btn.offset.transform.parent );
		uiUtil.SetActive( btn.offset, false );
		
		Transform tr = btn.offset.transform;
		btn.btn   = euiLayoutBase.FindGameObject        (tr,"Option_Btn");
		btn.spr   = euiLayoutBase.FindComponent<EarthUISprite>(tr,"Option_Btn");
		btn.label = euiLayoutBase.FindComponent<EarthUILabel> (tr,"Option_Btn/Label");
		
		m_btnList.Add( btn );
		float diffX = 0;
		float diffY = 100 - 140 * (m_btnList.Count-1);

		btn.offset.transform.localPosition = new Vector3(diffX,diffY);
		if(webType == 1)
		{
			uiUtil.SetLabelMsg(btn.label,"SYS_MENU_HLP_0001");
			euiButton.SetSprite(btn.spr,euiButton.eType.Yellow,true);
			euiButton.SetLabel(btn.label,euiButton.eType.Yellow,true);
			euiButton.AddTouchEvent(btn.btn,OnTouchQandA);
		}
		else if(webType == 2)
		{
			uiUtil.SetLabelMsg(btn.label,"SYS_MENU_HLP_0002");
			euiButton.SetSprite(btn.spr,euiButton.eType.Yellow,true);
			euiButton.SetLabel(btn.label,euiButton.eType.Yellow,true);
			euiButton.AddTouchEvent(btn.btn,OnTouchRefer);
		}
	}

	/// <summary>
	/// In web-view-only mode visibility requests are dropped; that mode ends only through the
	/// dialog or full-screen callbacks.
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		if( m_visible != visible )
		{
			if(webViewOnly == false)
			{
				m_visible = visible;
				StartVisible();
			}
		}
	}
	
	public override bool IsActive(){
		if( m_win == null )					return false;
		if( m_win.offset == null )			return false;
		return m_win.offset.activeSelf;
	}
	
	private IEnumerator m_WaitVisibleCor = null;
	private void StartVisible(){
		// Any pending run is stopped first, so the newest request restarts the wait.
		StopVisible();
		if( m_WaitVisibleCor == null ){
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start( m_WaitVisibleCor );
		}
	}
	
	private void StopVisible(){
		if( m_WaitVisibleCor != null ){
			CoroutineMng.Stop( m_WaitVisibleCor );
			m_WaitVisibleCor = null;
		}
	}

	private IEnumerator WaitVisible()
	{
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}
		while( !m_parent.isLoadStart ) {
			yield return new WaitForEndOfFrame();
		}
		m_parent.ChangeLoadPriority( 10 );

		while( !isInit ) {
			yield return new WaitForEndOfFrame();
		}
		if( m_visible ){
			Open();
		}else{
			Close();
		}
		m_WaitVisibleCor = null;
	}
	
	private void Open()
	{
		m_parent.SetActiveAllObject(false);
		uiUtil.SetActive( m_title.obj,      true );
		uiUtil.SetActive( m_win.offset,		true );
		uiUtil.SetActive( m_win.btnBack.offset,		true );
		foreach( euiMenu.BTN btn in m_btnList ) {
			uiUtil.SetActive( btn.offset,	true );
		}
		// When the parent is on its PLAY entry, opening goes straight to the how-to-play web view.
		if(m_parent.nowWindow == euiMenu.eMENU.PLAY) OnTouchPlay(null);
	}
	
	private void Close()
	{
		foreach( euiMenu.BTN btn in m_btnList ) {
			uiUtil.SetActive( btn.offset,	false );
		}
		if( m_closeCB != null ){
			m_closeCB();
			m_closeCB = null;
		}
		EndScene();
	}
	
	private void OnTouchBack( GameObject obj )
	{
		Close();
	}
	
	private void OnTouchPlay( GameObject obj )
	{
		QandA = false;
		euiLayoutBase.SetLabelMsg( m_title.label, "SYS_MENU_TOP_0001" );
		OpenWebView(Earth.URL.HowToPlay, true);
	}

	private void OnTouchQandA( GameObject obj )
	{
		QandA = true;
		// At the title screen the confirmation dialog is skipped and the help URL opens directly.
		if(SingletonMonoBehaviour<euiSceneMng>.instance.isTitle)
		{
			DialogCB(true);
		}
		else
		{
			OpenDialog();
		}
	}

	private void OnTouchRefer( GameObject obj )
	{
		QandA = false;
		// Support skips the confirmation dialog and goes straight to the yes branch.
		DialogCB(true);
	}

	private void OpenDialog()
	{
		msgInfo message		= null;
		if(QandA)
		{
			message		= new msgInfo( "SYS_BROWSER_OPEN2",eMsgKind.SYS	);
		}
		else
		{
			message		= new msgInfo( "SYS_BROWSER_OPEN1",eMsgKind.SYS	);
		}
		// Whatever the variable names, the first option shown carries the SYS_YES text and the
		// second SYS_NO.
		msgInfo no		= new msgInfo( "SYS_YES",eMsgKind.SYS	);
		msgInfo exit	= new msgInfo( "SYS_NO",eMsgKind.SYS	);
		Earth.Dialog.Disp( message, no, exit, DialogCB );
	}

	/// <summary>
	/// Yes with QandA opens the help URL externally. Yes otherwise opens the static support page
	/// when there is no session id, else requests inquiry info, whose reply reaches OnTouchReferCB.
	/// No closes the scene only in web-view-only mode, where nothing else would end it.
	/// </summary>
	private void DialogCB(bool yes)
	{
		if(yes)
		{
			if(QandA)
			{
				Application.OpenURL(Earth.URL.Help);
			}
			else
			{
				if( string.IsNullOrEmpty(SingletonMonoBehaviour<SessionMng>.instance.persistentData.sessionId) ) {
					// 会員登録していないので従来のお問い合わせシートを表示
					OpenInquiry();
				}else{
					SingletonMonoBehaviour<SessionMng>.instance.InquiryGetInfo( new CBCommData(OnTouchReferCB) );
				}
			}
		}
		else
		{
			if(webViewOnly)
			{
				Close();
			}
		}
	}
	
	/// <summary>
	/// Parses the reply and runs WaitForRequest as a coroutine tracked in m_wwwCor.
	/// </summary>
	private void OnTouchReferCB( CommData data )
	{
		commInquiryInfo info = SessionUtil.JsonToInquiryGetInfo( data );
		if( m_wwwCor != null ){
			CoroutineMng.Stop( m_wwwCor );
		}
		if( m_wwwCor == null ){
			m_wwwCor = WaitForRequest( info ); 
			CoroutineMng.Start( m_wwwCor );
		}
	}

	private IEnumerator m_wwwCor = null;
	/// <summary>
	/// Sends tagname and k as post data with the returned URL. In web-view-only mode a full-screen
	/// view drawn 100 above the title scene's queue is used and closes this scene on dismissal;
	/// otherwise the embedded view is used. It finishes in one step and clears m_wwwCor.
	/// </summary>
	private IEnumerator WaitForRequest(commInquiryInfo info)
	{
		Dictionary<string,string> post_data = new Dictionary<string, string>();
		post_data["tagname"] = info.tagname;
		post_data["k"]       = info.k;
		if(webViewOnly)
		{
			Earth.WebViewUI.FullScreen.Open( info.url, post_data, "SYS_MENU_HLP_0002", "SYS_BACK", GetTitleRenderQue()+100, cbFullScreenWebClose);
		}
		else
		{
			OpenWebView( info.url, false, post_data );
		}
		m_wwwCor = null;
		yield break;
	}

	private void OpenInquiry()
	{
		string url = SingletonMonoBehaviour<dbVariableMast>.instance.GetString("DALTALOR_SUPPORT_URL");
		// An empty or missing support URL makes the request return without opening anything.
		if(string.IsNullOrEmpty(url))
		{
			return;
		}
		if(webViewOnly)
		{
			Earth.WebViewUI.FullScreen.Open( url, "SYS_MENU_HLP_0002", "SYS_BACK", GetTitleRenderQue()+100, cbFullScreenWebClose);
		}
		else
		{
			OpenWebView( url );
		}
	}
	
	private void cbFullScreenWebClose()
	{
		Close();
	}
	
	/// <summary>
	/// Falls back to this scene's own queue when no title scene is present.
	/// </summary>
	private int GetTitleRenderQue()
	{
		euiTitleTopFirst titleFirst = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleTopFirst>();
		if(titleFirst != null){
			return titleFirst.renderQueue;
		}
		return renderQueue;
	}

	private void FinalizeWebView()
	{
		CloseWebViewUI();
	}

	/// <summary>
	/// isOpen makes CloseWebViewUI act once per open. The back button gets OnTouchBackWeb until
	/// CloseWebViewUI registers OnTouchBack again. sprWin2 stays visible only in PLAY mode.
	/// </summary>
	private void OpenWebView( string url, bool isSetCB = false, Dictionary<string,string> postData = null )
	{
		isOpen = true;
		SetFullScreenSize();
		foreach( euiMenu.BTN btn in m_btnList ) {
			uiUtil.SetActive( btn.offset, false );
		}
		bool isPlay = false;
		if(m_parent != null)
		{
			if(m_parent.nowWindow == euiMenu.eMENU.PLAY)
			{
				isPlay = true;
			}
		}
		m_win.sprWin2.enabled = isPlay;
		euiButton.AddTouchEvent(m_win.btnBack.btn,OnTouchBackWeb);
		
		InitWebView(isSetCB);
		if( webViewObject != null ){
			if(postData != null)
			{
				webViewObject.LoadURL(url,postData);
			}
			else
			{
				webViewObject.LoadURL(url);
			}
			webViewObject.SetVisibility(true);
		}
	}

	/// <summary>
	/// Returns early unless a view is open. The title becomes the help title when the parent is on
	/// HELP, and SYS_MENU_TOP_0000 for any other entry.
	/// </summary>
	private void CloseWebViewUI()
	{
		if( !isOpen ){
			return;
		}
		isOpen = false;
		SetNomalSize();
		m_win.sprWin2.enabled = true;
		foreach( euiMenu.BTN btn in m_btnList ) {
			uiUtil.SetActive( btn.offset,	true );
		}
		euiButton.AddTouchEvent(m_win.btnBack.btn,OnTouchBack);
		
		if(m_parent.nowWindow == euiMenu.eMENU.HELP){
			euiLayoutBase.SetLabelMsg( m_title.label, "SYS_MENU_TOP_0002" );
		}else{
			euiLayoutBase.SetLabelMsg( m_title.label, "SYS_MENU_TOP_0000" );
		}

		CloseWebView();
	}

	private void CloseWebView()
	{
		if( webViewObject != null ){
			SystemUtil.Destroy( webViewObject );
			webViewObject = null;
		}
	}

	/// <summary>
	/// The WebViewObject is added to the shared window offset once and reused until CloseWebView
	/// destroys it. Margins come from sprWin2's area with an inset passed to SetMargins as left,
	/// top, right, bottom: PLAY mode has 3 on each side, other modes 0, and both use -10 top and 18
	/// bottom.
	/// </summary>
	private void InitWebView(bool isSetCB = false)
	{
		if( webViewObject == null ){
			webViewObject = m_win.offset.AddComponent<WebViewObject>();
			if (isSetCB) {
				webViewObject.Init(cb:WebCB, err:ErrorCB);
			} else {
				webViewObject.Init(cb:WebCB, err:ErrorCB);
			}
			bool isPlay = false;
			if(m_parent != null)
			{
				if(m_parent.nowWindow == euiMenu.eMENU.PLAY)
				{
					isPlay = true;
				}
			}
			Vector4 margins = Vector4.one;
			if(isPlay)
			{
				margins = WebViewUtil.GetSize(m_win.sprWin2,new Vector4(3f,-10f,3f,18f));
			}
			else
			{
				margins = WebViewUtil.GetSize(m_win.sprWin2,new Vector4(0f,-10f,0f,18f));
			}
			webViewObject.SetMargins((int)margins.x,(int)margins.y,(int)margins.z,(int)margins.w);
		}
	}
	
	/// <summary>
	/// Set by any message from the page; it makes the next back press only step back in history
	/// instead of closing.
	/// </summary>
	private bool webBack;
	private void WebCB(string msg)
	{
		webBack = true;
		if( webViewObject != null ){
			if(msg.Contains("unity:") == true)
			{
				// Drops the six-character "unity:" prefix and loads the rest under HowToPlayDir,
				// e.g. "unity:page2.html" becomes HowToPlayDir + "/page2.html".
				msg = Earth.URL.HowToPlayDir + "/" + msg.Substring(6);
				webViewObject.LoadURL(msg);
			}
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "seCOMMAND", -1.00f, -1.00f );
		}
	}
	
	/// <summary>
	/// A load error is handled as a back press.
	/// </summary>
	private void ErrorCB( object obj ){
		if( webViewObject != null ){
			OnTouchBackWeb(null);
		}
	}

	/// <summary>
	/// history.back is sent first. If a page message arrived since the last back press, this press
	/// only navigates back. Otherwise the web view UI closes, and in PLAY mode the whole help scene
	/// closes too.
	/// </summary>
	private void OnTouchBackWeb( GameObject obj )
	{
		if( webViewObject != null ){
			webViewObject.EvaluateJS( "history.back();" );
		}
		if( webBack ){
			webBack = false;
			return;
		}
		
		CloseWebViewUI();
		if(m_parent.nowWindow == euiMenu.eMENU.PLAY)
		{
			OnTouchBack(null);
		}
	}
	
	/// <summary>
	/// Example: Scale (1.5, 1.2) gives ScaleMin 1.2 and ScaleDiff (1.3, 1.0); with ScreenNow.y
	/// 1668, WinSize.y is 1390 and WinScale.y is 1390/695 = 2.0. The x axis is computed the same
	/// way against 520.
	/// </summary>
	private void InitScale(){
		ScaleMin = Scale.x;
		if(Scale.x > Scale.y)
		{
			ScaleMin = Scale.y;
		}
		ScaleDiff = new Vector3(1.00f,1.00f);
		if(Scale.x > Scale.y)
		{
			ScaleDiff.x += Mathf.Abs(Scale.x - Scale.y);
		}
		else
		{
			ScaleDiff.y += Mathf.Abs(Scale.x - Scale.y);
		}
		WinSize.y = ScreenNow.y / ScaleMin;
		WinScale.y = WinSize.y / WinBase.y;
		
		WinSize.x = ScreenNow.x / ScaleMin;
		WinScale.x = WinSize.x / WinBase.x;
		
	}

	/// <summary>
	/// With WinScale (2.0, 2.0), sprWin1 becomes 2080 x 3058 (1390 * 2 * 1.1) and sprWin2 2080 x
	/// 2176; both take the WIN1SIZE_X width. The back button moves left 30 per ScaleDiff.x, e.g. to
	/// -204 at 1.3.
	/// </summary>
	private void SetFullScreenSize()
	{
		m_win.offset.transform.localPosition = new Vector3(0.00f,120.00f * ScaleDiff.y);
		m_title.obj.transform.localPosition = new Vector3( 0, 317 );
		m_win.sprWin1.SetDimensions((int)(WIN1SIZE_X * WinScale.x),(int)(WIN1SIZE_Y * WinScale.y * 1.10f));
		m_win.sprWin2.SetDimensions((int)(WIN1SIZE_X * WinScale.x),(int)(WIN2SIZE_Y * WinScale.y));
		m_win.sprWin1.transform.localPosition = new Vector3(0.00f,370.00f);
		m_win.sprWin2.transform.localPosition = new Vector3(0.00f,270.00f);
		m_win.btnBack.offset.transform.localPosition = new Vector3(-165 - 30.00f * ScaleDiff.x,-550.00f);

	}

	/// <summary>
	/// Restores the layout from InitWin and lays the buttons out again from y 120 in 140 steps,
	/// which starts 20 above AddBtn's first row at 100.
	/// </summary>
	private void SetNomalSize()
	{
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		m_win.offset.transform.localPosition = new Vector3(0.00f,0.00f);
		m_title.obj.transform.localPosition = new Vector3( 0, TITLE_Y );
		m_win.sprWin1.SetDimensions(WIN1SIZE_X,WIN1SIZE_Y);
		m_win.sprWin2.SetDimensions(WIN2SIZE_X,WIN2SIZE_Y);
		m_win.sprWin1.transform.localPosition = new Vector3(0.00f,370.00f);
		m_win.sprWin2.transform.localPosition = new Vector3(0.00f,298.00f);
		m_win.btnBack.offset.transform.localPosition = new Vector3(-180,-287);
		
		float diffY = 120.00f;
		foreach(euiMenu.BTN btn in m_btnList)
		{
			btn.offset.transform.localPosition = new Vector3(0.00f,diffY);
			diffY -= 140.00f;
		}
	}
}
