/*
 * Shows an in-battle popup from which the player picks a stamp to send to other players in a
 * multiplayer battle. SceneMain loads the prefab and creates a touch-blocking collider. Init then
 * sets up the arrows, close button and animations, and InitStamp fills a paged euiStampView with
 * either 32 fixed speak IDs or the saved stamp set. Showing waits for init, pauses party 1's
 * battle window if it is active, and plays "open"; the list itself appears only when the open
 * animation event arrives. Tapping a stamp sends it through MultiPlayMng and closes the popup
 * without the back sound, and hiding resumes the battle window and calls m_closeCB.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// マルチバトル用スタンプ機能
/// </summary>
public class euiMultiStampWindow : euiScene {

	/**
	 * @brief  表示モード
	*/
	public enum eMode
	{
		Speak,	//!< @brief ひとこと
		Stamp	//!< @brief スタンプ
	}
	//! 表示モード
	public eMode m_mode = eMode.Speak;

	//! スタンプUI
	private nguiObject m_StampWindowUi = null;

	private Transform mTrans;
	public Transform cachedTransform { get { return this.mTrans; } }
	
	//! コルーチン
	private IEnumerator m_DispWaitCor = null;
	// ! 現在のページ
	public int m_page;
	//! スタンプを表示するスクロールビュー
	public euiStampView m_stampList = null;

	//! スタンプウインドウを低める位置
	public float m_windowY = -170;
	/// <summary>
	/// When false, the next close skips the back sound; DispOffWait sets it back to true after
	/// every close.
	/// </summary>
	private bool isCloseSE = true;

	//! ページNum
	private Transform m_pageNumTextTrans = null;
	//! 最大ページ数
	public int m_pageMax = 4;
	//! 終了時に呼ぶアクション
	public System.Action m_closeCB = null;

	//! アクティブ時にタッチ判定を無効にするオブジェクト
	private GameObject m_nonTouchObj = null;

	//! スタンプリスト
	public List<string> m_stampIdList = new List<string>();

	/**
	* @brief デストラクタで行う処理
	*/
	protected override void FinalizeScene()
	{
		if( m_nonTouchObj != null )
		{
			// The blocker is parented to this scene rather than to the prefab, so it is destroyed
			// here on its own before Unload.
			GameObject.Destroy( m_nonTouchObj );
			m_nonTouchObj = null;
		}

		Unload();
	}
	
	/**
	* @brief メインコルーチン
	*/
	protected override IEnumerator SceneMain()
	{	
		this.m_transform.localScale = new Vector3(  uiUtil.screenScale,
													uiUtil.screenScale,
													uiUtil.screenScale );
		this.isInit = false;

		this.Load();
		// The blocker is created right away, before the load wait, with its active state taken
		// from m_visible.
		InitNonTouchObj();

		if(false == m_StampWindowUi.isLoaded) {
			yield return WaitLoadObject(m_StampWindowUi);
		}
		if(m_StampWindowUi.isError) {
			EndScene();
			yield break;
		}

		Init();
		InitStamp();

        isInit = true;
	}

	/**
	* @brief 表示/非表示の切り替え
	*/
	protected override void SetVisible(bool visible) {
		if(m_visible == visible) {
			return;
		}
		m_visible = visible;
		
		if( null != m_nonTouchObj )
		{
			// The blocker is active only while the popup is visible, so it takes touches only
			// then.
			uiUtil.SetActive( m_nonTouchObj, m_visible );
		}

		if(visible) {
			this.ChangeLoadPriority(this.m_StampWindowUi);
			// 表示開始
			if(null == this.m_DispWaitCor) {
				this.m_DispWaitCor = this.DispWait();
				CoroutineMng.Start(this.m_DispWaitCor);
			}
		} else {
			if(null != this.m_DispWaitCor) {
				CoroutineMng.Stop(this.m_DispWaitCor);
				this.m_DispWaitCor = null;
			}
			SetOpeningWindow(false);
			this.DispOffWait();
		}
	}

	/**
	* @brief 表示待ち
	*/
	IEnumerator DispWait() {
		while(!this.isInit) {
			yield return null;
		}

		if ( m_stampList != null ) {
			// Flick sounds stay off while opening; OnAnimEvent turns them back on after "open".
			m_stampList.isEnableFrickSE = false;
		}
		
		int partyNum = 1;	// どのパーティのコマンドか
		// Party number 1 is fixed here; if its window is active, character selection is cancelled
		// and the battle window paused with PauseMulti(false).
		if (SubPartyUI.IsActiveWindow( partyNum ) ) {
			Earth.BattleUI.Window.CancelSelectChara(partyNum);
			
			euiBattleWindow processUI;
			if ( Earth.BattleUI.Window.Get( partyNum, out processUI ,true) ) {
				processUI.PauseMulti( false );
			}
		}

		SetOpeningWindow( true );

		uiUtil.PlayAnim(this.mTrans ,"open");
		this.m_DispWaitCor = null;
	}

	/**
	* @brief 表示待ち
	*/
	void DispOffWait() {
		uiUtil.PlayAnim(this.mTrans ,"close");
		// Plays the back sound unless a stamp send cleared isCloseSE, then re-arms the flag for
		// the next close.
		if (this.isCloseSE) {
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seBACK_MENU",-1,-1);
		}
		this.isCloseSE = true;
		uiUtil.SetActive(this.mTrans, false);
		if ( m_stampList != null ) {
			m_stampList.DispOff();
		}

		// 会話中だったら、再開
		int partyNum = 1;
		euiBattleWindow processUI;
		// Resumes only under the same condition DispWait checked before pausing.
		if (SubPartyUI.IsActiveWindow( partyNum ) && Earth.BattleUI.Window.Get( partyNum, out processUI ,true)) {
			processUI.ResumeMulti();
		}

		if (m_closeCB != null) {
			m_closeCB.Invoke();
		}
	}

	public override bool IsActive()
	{
		return	uiUtil.IsActive( this.m_StampWindowUi );
	}

    /**
	* @brief 
	* @param 「オープンウィンドウフラグ」(true:アクティブウィンドウ / false:非アクティブウィンドウ)
	*/
	private void SetOpeningWindow(bool val) {
		if (m_stampList != null) {
			m_stampList.m_openingWindow = val;
		}
	}

    /**
	* @brief アニメーション再生完了コールバック
	*/
	void OnAnimEvent( GameObject go, string anim )
	{
		// The list is refreshed and shown only after "open", since InitStamp left it hidden.
		if (anim == "open" && m_stampList != null) {
			UpdatePageNumText();
			m_stampList.Disp();
			m_stampList.isEnableFrickSE = true;
		}
		SetOpeningWindow( false );
	}
	
	/**
	* @brief Load
	*/
	void Load() {
		if(null == this.m_StampWindowUi) {
			this.m_StampWindowUi = LoadObject("Multi_Stamp_Button");
		}
	}
	
	void Unload() {
		if( null != this.m_stampList )
		{
			this.m_stampList.EndScene();
			this.m_stampList = null;
		}
		DestroyObject( ref this.m_StampWindowUi );
	}

	void Init() {
		this.m_StampWindowUi.Instantiate( this.gameObject );
		Transform t = this.mTrans = this.m_StampWindowUi.transform;
		uiUtil.SetActive(t, false);
		// The window starts inactive at y −170 (m_windowY), the same height the blocker uses.
		t.localPosition = new Vector3(0, m_windowY);

        // アニメーション初期化
        string[] animNames = {
            "idle_out",
			"open",
			"close"
        };
        uiUtil.InitAnim( t, animNames );
        // アニメイベントコールバックを登録
        uiUtil.RegisterAnimCallBack( t, OnAnimEvent );

        // ボタン用イベント初期化
		euiButton.AddTouchEvent( t, "Offset/Arrow01", OnTouchArrowRight );
		euiButton.AddTouchEvent( t, "Offset/Arrow02", OnTouchArrowLeft );
		euiButton.AddTouchEventOnce( t, "Offset/Btn_Close", OnTouchBack );
		euiButton.SetSE( t, "Offset/Arrow01", null );
		euiButton.SetSE( t, "Offset/Arrow02", null );
		euiButton.SetSE( t, "Offset/Btn_Close", null );

		m_pageNumTextTrans = uiUtil.FindTransform(t, "Offset/Page_Dot");
		UpdatePageNumText();
	}
	
	/**
	* @brief タッチ判定を無効のオブジェクトを生成する
	*/
	void InitNonTouchObj()
	{
		if(m_nonTouchObj != null) {
			return;
		}
		
		m_nonTouchObj = euiLayoutBase.CreateGameObject();
		m_nonTouchObj.name = "Collider";
		uiUtil.SetParent( m_nonTouchObj.transform, transform );
		uiUtil.SetActive( m_nonTouchObj, m_visible );

		BoxCollider c = m_nonTouchObj.AddComponent<BoxCollider>();
		// The blocker box is 550 by 290, centred 18 units below its origin, placed at y −170 with
		// a minimum depth of 40.
		c.size = new Vector3(550, 290);
		c.center = new Vector3(0,-18,0);
		
		m_nonTouchObj.AddComponent<EarthUIWidget>();
		uiUtil.SetDepthMin( m_nonTouchObj, 40 );
		m_nonTouchObj.transform.localPosition = new Vector3(0, -170);
	}
		
	void InitStamp() {
		if (m_mode == eMode.Speak) {
			// IDs are padded to four digits: i = 7 gives "ITMH0007", i = 12 gives "ITMH0012".
			for (int i = 1; i <= 32; i++) {
				string itemId;
				if (i < 10) {
					itemId = "ITMH000" + i;
				}else{
					itemId = "ITMH00" + i;
				}
				m_stampIdList.Add(itemId);
			}
		}else{
			// This is a copy of the shared saved list, so the Clear below leaves the stored
			// customization intact.
			m_stampIdList = new List<string>(SingletonMonoBehaviour<dbEmotionalStampMast>.instance.emotionalStamp);
			//!< @brief カスタマイズスタンプがない場合は持っているスタンプアイテムを全て表示する
			if (m_stampIdList.Count != m_pageMax * 8) {
				// 現在セットできているスタンプのIDリストを作成
				List<entityEmotionalStampMast> haveStamp = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.GetHave();
				if (haveStamp == null) {
					// With no owned-stamp list the method returns before m_stampList is created.
					return;
				}
				m_stampIdList.Clear();
				// This reads up to the first 32 owned stamps (4 pages of 8) by index.
				for (int i = 0; i < m_pageMax * 8 && i < haveStamp.Count; i++) {
					entityEmotionalStampMast item = haveStamp[i];
					m_stampIdList.Add(item.id);
				}
			}
		}
		
		if (m_stampList == null) {
			m_stampList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiStampView>( this.renderQueue + 50);
		}
		
		if (m_stampList != null) {
			// Eight stamps per page; the clip box is centred at y −180 (m_windowY − 10), 480 by
			// 250.
			m_stampList.InitializeStampList(m_stampIdList,8);	//スタンプを8つに変更
			m_stampList.m_clipRange = new Vector4(0, m_windowY - 10, 480, 250);
			m_stampList.m_softness = Vector2.zero;
			m_stampList.m_movement = eNguiListMovement.Horizontal;
			m_stampList.SetTouchEvent(this.OnTouchStamp);
			m_stampList.SetListFit(SetListFrick);
			m_stampList.m_openingWindow = true;
			m_stampList.m_isTouchSE = false;	//スタンプ画面での効果音は別に出します
			m_stampList.StartScene ();
			// Started but hidden; OnAnimEvent shows it after the open animation.
			m_stampList.DispOff();
		}
	}

	/**
	* @brief スタンプ画像をタッチした時に呼ばれる
	*/
	void OnTouchStamp(GameObject obj) {
		if (Earth.Dialog.IsDisp()) {
			return;
		}
		
		// The ID is read from the tapped object's grandparent, the list item.
		string stampId = euiStampListItem.GetID(obj.transform.parent.parent);
		
		// 選択したスタンプを送る
		SendStamp(stampId);
		// Clearing isCloseSE makes the close that follows a send silent.
		this.isCloseSE  = false;
		DispOff();
	}

	private void SendStamp(string stampId) {
		SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(
			"CC_PLAYER_STAMP",
			delegate(string ParentKey) {
				// The callback adds the user code, the stamp ID and LogOff = true under the
				// protocol key, then sends and completes that message.
				SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "userCode", SingletonMonoBehaviour<dbUser>.instance.GetUserCode(null));
				SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "StampId", stampId );
				SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "LogOff", true );
				SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg(false);
				SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg( ParentKey );
			}
			);
	}

	void OnTouchArrowLeft(GameObject obj) {
		// Arrow, close and stamp taps are ignored while a dialog is shown.
		if ( Earth.Dialog.IsDisp() )
		{
			return;
		}
		m_stampList.ChangePage(true,true);
	}

	void OnTouchArrowRight(GameObject obj) {
		if ( Earth.Dialog.IsDisp() )
		{
			return;
		}
		m_stampList.ChangePage(false,true);
	}

	void OnTouchBack(GameObject obj) {
		if ( Earth.Dialog.IsDisp() )
		{
			return;
		}
		DispOff();
	}

	/**
	* @brief リスト用の
	*/
	private void SetListFrick(nguiListItem item) {
		if (m_stampList == null) {
			return;
		}
		// While opening, the view's own fitting doesn't change m_page, but the dots are still
		// redrawn.
		if (!(m_stampList.m_openingWindow)) {
			m_page = m_stampList.GetPage(item.trans);
		}
		UpdatePageNumText();
	}
	
	private void UpdatePageNumText() {
		var sb = new System.Text.StringBuilder();
		for (int i = 0; i < m_pageMax; i++) {
			// With m_pageMax 4 and m_page 0 the text is "0111".
			sb.Append (i == m_page ? "0" : "1");
		}

		uiUtil.SetLabelText(m_pageNumTextTrans , sb.ToString());
	}
}
