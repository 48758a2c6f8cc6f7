/*
 * Shows the data-registration menu page on top of an euiMenu parent. It waits for the parent to
 * initialise, then loads a title prefab, and a banner prefab only while the parent's bridge data
 * says no reward has been received. It then reuses the parent's shared window to show a label with
 * OK and back buttons. Every visibility change goes through one WaitVisible coroutine, which
 * raises load priority, waits for init, then opens or closes. OK opens a registration web view;
 * when it closes, reward and status requests are sent, and connectCount blocks both buttons until
 * both replies have returned.
 */
using UnityEngine;
using System.Collections;

public class euiMenuData : euiScene
{
	private const float TITLE_Y = 331.00f;
	private const float WIN_Y = 0.00f;

	/// <summary>
	/// Invoked from Close and then cleared, so a later Close does not fire it a second time.
	/// </summary>
	public System.Action m_closeCB;
	public euiMenu m_parent;
	private nguiObject	m_nguiTitle;
	private euiMenu.TITLE m_title;
	private euiMenu.WIN m_win;
	private nguiObject	m_nguiBanner;

	private int WIN1SIZE_X = 1040;
	private int WIN1SIZE_Y = 1348;
	private int WIN2SIZE_X = 1000;
	private int WIN2SIZE_Y = 1026;

	public		bool			isLoadStart	= false;
	/// <summary>
	/// Number of server replies still outstanding: OnCloseWebView adds 2 for its two requests and
	/// each callback subtracts 1, so inConnectLock stays true until both have answered.
	/// </summary>
	private		int					connectCount	= 0;
	private		bool	inConnectLock	{ get { return connectCount > 0; } }

	protected override void FinalizeScene()
	{
		Unload();
		GameObject.Destroy (gameObject);
	}

	public void Unload()
	{
		UnloadObject(ref m_nguiTitle);
		UnloadObject(ref m_nguiBanner);
	}

	public void ChangeLoadPriority(int pri)
	{
		if(m_nguiTitle != null) euiLayoutBase.ChangeLoadPriority(m_nguiTitle,pri);
		if(m_nguiBanner != null) euiLayoutBase.ChangeLoadPriority(m_nguiBanner,pri);
	}

	/// <summary>
	/// m_parent is set from outside, so this polls each frame until it exists and is initialised.
	/// Load must run before the isLoaded waits, and Init needs both objects loaded because it
	/// instantiates the title. The banner wait is skipped when Load chose not to load it.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		while(m_parent==null) yield return new WaitForEndOfFrame();
		while(!m_parent.isInit) yield return new WaitForEndOfFrame();
		
		Load();
		isLoadStart=true;
		
		while(!m_nguiTitle.isLoaded) yield return new WaitForEndOfFrame();
		if(m_nguiBanner != null) while(!m_nguiBanner.isLoaded) yield return new WaitForEndOfFrame();
		Init();
		isInit=true;
	}

	/// <summary>
	/// The null checks stop a second call from loading duplicates; the banner is requested only
	/// while isGetReward is false.
	/// </summary>
	private void Load()
	{
		if(m_nguiTitle == null) 
		{
			m_nguiTitle = LoadObject( "Menu_Title_UI" );
		}
		if(m_nguiBanner == null) 
		{
			if(m_parent.recivedDALTALORBridge.isGetReward == false)
			{
				m_nguiBanner = LoadObject( "Menu_Backup_Info" );
			}
		}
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
		// This window object belongs to m_parent and is also used by euiMenuHelp, so the sizes,
		// labels and handlers set below stay on it.
		m_win = m_parent.m_winUtil;
		
		m_nguiTitle.Instantiate( m_transform );
		uiUtil.SetActive( m_nguiTitle, true );
		m_title = new euiMenu.TITLE();
		m_title.obj		= m_nguiTitle.gameObject;
		m_title.label	= euiLayoutBase.FindComponent<EarthUILabel>(m_nguiTitle.transform,"Offset/Label");
		Animator anim = euiLayoutBase.FindComponent<Animator>(m_nguiTitle.transform,null);
		anim.enabled = false;		// アニメが有効だと時間ですぐに閉じてしまうので無効化
	}
	
	private void InitWin()
	{
		uiUtil.SetParent( m_nguiTitle.gameObject, m_win.offset );
		uiUtil.SetLabelMsg( m_title.label, "SYS_MENU_TOP_0009" );
		m_title.obj.transform.localPosition = new Vector3( 0, TITLE_Y );

		m_win.sprWin1.SetDimensions(WIN1SIZE_X,WIN1SIZE_Y);
		m_win.sprWin2.SetDimensions(WIN2SIZE_X,WIN2SIZE_Y);

		uiUtil.SetLabelMsg(m_win.label1, "SYS_MENU_DAT_0001");
		uiUtil.SetActive(m_win.label1.gameObject,true);

		euiButton.AddTouchEvent(m_win.btnBack.btn,OnTouchBack);
		euiButton.SetBackButton(m_win.btnBack.btn);
		m_win.btnBack.offset.transform.localPosition = new Vector3(-180,-257);

		euiButton.AddTouchEvent(m_win.btnOk.btn,OnTouchOk);
		uiUtil.SetActive(m_win.btnOk.offset,true);
		UpdateRegistButton();
	}

	/// <summary>
	/// The label follows the current registration state; it is called at init and again after each
	/// status reply.
	/// </summary>
	private void UpdateRegistButton()
	{
		if(m_parent.recivedDALTALORBridge.isRegist)
		{
			uiUtil.SetLabelMsg(m_win.btnOk.label, "SYS_MENU_DAT_UNREGISTER");
		}
		else
		{
			uiUtil.SetLabelMsg(m_win.btnOk.label, "SYS_MENU_DAT_0002");
		}
	}

	/// <summary>
	/// The banner is instantiated only while its gameObject is still null, under the OK button at
	/// double scale, so repeated opens do not stack copies; once the reward is received it is
	/// unloaded instead.
	/// </summary>
	public void UpdadeBanner()
	{
		if(m_nguiBanner == null)
		{
			return;
		}
		if(m_parent.recivedDALTALORBridge.isGetReward == false)
		{
			if(m_nguiBanner.gameObject == null)
			{	
				m_nguiBanner.Instantiate( m_win.btnOk.btn );
				m_nguiBanner.transform.localScale	= Vector3.one * 2.00f;
				m_nguiBanner.transform.localPosition = new Vector3( 75.00f, 148.00f);
				uiUtil.SetLabelMsg( m_nguiBanner.transform, "Offset/Label", "SYS_MENU_DAT_BANNER" );
			}
		}
		else
		{
			UnloadObject(ref m_nguiBanner);
		}
	}
	/// <summary>
	/// Only a real change starts work, and StartVisible does nothing while a WaitVisible run is
	/// pending; that run reads m_visible at its end, so the latest value wins.
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		if( m_visible != visible ){
			m_visible = visible;
			StartVisible();
		}
	}

	public override bool IsActive(){
		if( m_win == null )					return false;
		if( m_win.offset == null )			return false;
		return m_win.offset.activeSelf;
	}

	private IEnumerator m_WaitVisibleCor = null;
	private void StartVisible(){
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
		m_visible = false;
		if( m_win != null && m_win.offset != null ){
			uiUtil.SetActive( m_win.offset, false );
		}
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn( this, 0.375f );
	}

	/// <summary>
	/// Both this page and the parent must have started loading before their priorities are raised
	/// to 10. The field is cleared at the end so a later SetVisible can start a new run.
	/// </summary>
	private IEnumerator WaitVisible()
	{
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}
		while( !isLoadStart || !m_parent.isLoadStart )	{
			yield return new WaitForEndOfFrame();
		}
		ChangeLoadPriority( 10 );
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

	/// <summary>
	/// Hides the parent's own objects first, then refreshes the banner (instantiating it on first
	/// open) before showing the title, window and back button.
	/// </summary>
	private void Open()
	{
		m_parent.SetActiveAllObject(false);
		UpdadeBanner();
		uiUtil.SetParent( m_title.obj,      m_win.offset );
		uiUtil.SetActive( m_title.obj,      true);
		uiUtil.SetActive( m_win.offset,		true );
		uiUtil.SetActive( m_win.btnBack.offset,		true );
	}

	private void Close()
	{
		//画面を閉じる前にテキストを消す
		uiUtil.SetActive(m_win.label1.gameObject,false);

		if( m_closeCB != null ){
			m_closeCB();
			m_closeCB = null;
		}
		EndScene();
	}
	
	/// <summary>
	/// Ignored while the requests sent from OnCloseWebView are still pending.
	/// </summary>
	private void OnTouchBack( GameObject obj )
	{
		if(inConnectLock){ return; }
		Close();
	}
	
	private void OnTouchOk( GameObject obj )
	{
		if(inConnectLock){ return; }
		// The flag is set before the web view opens and cleared again in OnCloseWebView.
		SingletonMonoBehaviour<euiSceneMng>.instance.SetFlagBridgeRegisterRewardCheck(true);
		Earth.WebViewUI.Bridge.OpenRegistURL(euiSceneRenderQueue.GetDefault<euiFullScreenWebView>(),new System.Action(this.OnCloseWebView));
	}

	private void OnCloseWebView()
	{
		// Incremented before either request is sent, so the lock covers both replies.
		connectCount+=2;
		SingletonMonoBehaviour<SessionMng>.instance.UserGetDALTALORBridgeAccReward(new CBCommData(CBBridgeAccReward));
		SingletonMonoBehaviour<SessionMng>.instance.UserGetDALTALORBridgeAccStatus(new CBCommData(CBBridgeAccStatus));
		SingletonMonoBehaviour<euiSceneMng>.instance.SetFlagBridgeRegisterRewardCheck(false);
		uiUtil.SetActive(m_win.label1.gameObject,true);
		uiUtil.SetActive(m_win.btnOk.offset,true);
	}

	/// <summary>
	/// A failed request or a false parse result shows nothing; success shows a thanks dialog and,
	/// if the party top scene exists, forces its present list to refresh.
	/// </summary>
	private void CBBridgeAccReward( CommData data )
	{
		connectCount--;
		bool flagRequest = false;
		if( data.IsSuccess() ){
			flagRequest = SessionUtil.JsonToUserGetDALTALORBridgeAccReward(data);
		}
		if(flagRequest)
		{
			Earth.Dialog.Disp("SYS_MENU_DAT_THANKS_REGISTER");
			euiPartyTop partyTop = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();
			if (partyTop != null)
			{
				// 会員情報系は通知欄から消えるので強制報酬受け取りリスト更新
				partyTop.ForceUpdatePresentList();
			}
		}
	}

	private void CBBridgeAccStatus( CommData data )
	{
		connectCount--;
		// Reset to a fresh object first, so a failed status request leaves the parent with default
		// values rather than the previous ones; the button label and banner then follow the new
		// state.
		m_parent.recivedDALTALORBridge = new commDALTALORBridgeRegist();
		if( data.IsSuccess() ){
			m_parent.recivedDALTALORBridge = SessionUtil.JsonToUserGetDALTALORBridgeAccStatus(data);
		}
		UpdateRegistButton();
		UpdadeBanner();
	}
}
