/*
 * Lets the player rearrange a stamp set of up to 24 entries (3 pages of 8) by swapping pairs.
 * SceneMain loads the window prefab. Init then wires its buttons and animations, and InitStamp
 * builds the customized ID list and two child scenes: a horizontal page view of that list and a
 * vertical list of owned stamps. Taps in either child fill a two-slot selection (source, target).
 * checkStamp enables the change button once both are set and differ, and OnTouchChange swaps them.
 * Showing this scene hides the parent menu and hiding it shows the parent again; FinalizeScene
 * saves the list only when it differs from the stored one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// マルチバトル用スタンプセッティング
/// </summary>
public class euiMultiStampSetting : euiScene {
	//! スタンプ設定ウィンドウ
	private nguiObject m_StampSettingUi = null;

	/// <summary>
	/// Root of the instantiated window, assigned in Init; animation, label and button calls on it
	/// need Init to have run first.
	/// </summary>
	private Transform mTrans;
	public Transform cachedTransform { get { return this.mTrans; } }

	//! 親シーン(マルチオプションTOP)
	public euiMultiTop m_parent = null;

	//! コルーチン
	private IEnumerator m_DispWaitCor = null;
	//! 終了時に呼ぶアクション
	public System.Action OnEndAction = null;

	//! ページ数
	private int m_page;
	//! カスタマイズスタンプリスト
	public euiStampView m_stampCustomizeList = null;
	//! 持っているスタンプリスト
	private euiStampList m_stampHaveList = null;

	//! スタンプにカスタマイズされているスタンプのIDリスト
	public List<string> m_stampCustomizeIdList = new List<string>();
	//! 持っているスタンプのIDリスト
	public List<string> m_stampHaveIdList = new List<string>();

	//! 選択しているスタンプ
	private string[] m_selectStamp = new string[2];

	//! 変更するスタンプが選択済みかどうか
	private bool m_changeStamp;

	//! スタンプウインドウを表示する位置
	private readonly float STAMP_CHANGE_UI = 290.0f;

	//! ページNum
	private Transform m_pageNumTextTrans = null;
	//! 最大ページ数
	public int m_pageMax = 3;


	/**
	* @brief デストラクタで行う処理
	*/
	protected override void FinalizeScene()
	{
		// *** 変更があった場合だけ保存 ***
		bool isSame = true;
		// A list rebuilt to another count than the saved one counts as changed.
		List<string> stampIdList = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.emotionalStamp;
		// The comparison goes element by element, so a swap that only reorders stamps still counts
		// as a change and is saved.
		if (!this.isInit) {
			// InitStamp never ran, so nothing was edited and nothing is saved.
		} else if (stampIdList.Count != m_stampCustomizeIdList.Count) {
			isSame = false;
		} else {
			for (int i = 0; i < stampIdList.Count; i++) {
				if (!stampIdList[i].Equals(m_stampCustomizeIdList[i])) {
					isSame = false;
					break;
				}
			}
		}

		if (!isSame) {	// 変更後の値をセッション
			// The edited list object itself becomes the stored list, and that stored list is then
			// handed to the session call.
			SingletonMonoBehaviour<dbEmotionalStampMast>.instance.emotionalStamp = m_stampCustomizeIdList;
			SingletonMonoBehaviour<SessionMng>.instance.EmotionalStampList(null, SingletonMonoBehaviour<dbEmotionalStampMast>.instance.emotionalStamp);
		}

		// Releases the window prefab on every path, saved or not; the child scenes were already
		// ended in DispOffWait.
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
		// isInit stays false until Init and InitStamp both finish; DispWait polls it, so "open"
		// never plays on a half-built window.
		this.isInit = false;

		Load();

		if(false == m_StampSettingUi.isLoaded) {
			yield return WaitLoadObject(m_StampSettingUi);
		}
		// On a load error the scene ends here and isInit stays false, so FinalizeScene skips the
		// save check.
		if(m_StampSettingUi.isError) {
			EndScene();
			yield break;
		}

		Init();
		InitStamp();

		this.isInit = true;
	}

	/**
	* @brief 表示/非表示の切り替え
	*/
	protected override void SetVisible(bool visible) {
		// A repeated call with the same value does nothing, so DispWait is started at most once
		// per show.
		if(m_visible == visible) {
			return;
		}
		m_visible = visible;
		
		if(visible) {
			this.ChangeLoadPriority(this.m_StampSettingUi);
			// 表示開始
			if(null == this.m_DispWaitCor) {
				// DispWait clears m_DispWaitCor itself when it finishes, which lets a later show
				// start a fresh one.
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		} else {
			// Hiding while DispWait is still polling stops it before it can play "open" on a
			// window that is closing.
			if(null != m_DispWaitCor) {
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			SetOpeningWindow(false);
			DispOffWait();
		}
	}

	/**
	* @brief 表示待ち
	*/
	IEnumerator DispWait() {
		// The parent menu is hidden and the fade started before waiting, so the fade runs while
		// the window is still loading.
		m_parent.DispOff ();
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f );
		while(!this.isInit) {
			yield return null;
		}
		
		// Both child lists get the opening flag while "open" plays; OnAnimEvent clears it when an
		// animation event arrives.
		SetOpeningWindow( true );
		
		uiUtil.PlayAnim(this.mTrans ,"open");
		this.m_DispWaitCor = null;
	}
	
	/**
	* @brief 表示待ち
	*/
	void DispOffWait() {
		// The end callback runs before the child scenes are ended and before the parent menu is
		// shown again.
		if (OnEndAction != null) {
			OnEndAction.Invoke();
		}
		if (m_stampCustomizeList != null) {
			m_stampCustomizeList.EndScene();
		}
		if (m_stampHaveList != null) {
			m_stampHaveList.EndScene();
		}

		uiUtil.PlayAnim(this.mTrans ,"close");
		uiUtil.SetActive(this.mTrans, false);
		
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f );
		m_parent.Disp ();
	}

	public override bool IsActive()
	{
		return	uiUtil.IsActive( this.m_StampSettingUi );
	}

    /**
	* @brief 
	* @param 「オープンウィンドウフラグ」(true:アクティブウィンドウ / false:非アクティブウィンドウ)
	*/
	void SetOpeningWindow(bool val) {
		if (m_stampCustomizeList != null) {
			m_stampCustomizeList.m_openingWindow = val;
		}
		if (m_stampHaveList != null) {
			m_stampHaveList.m_openingWindow = val;
		}
	}

    /**
	* @brief アニメーション再生完了コールバック
	*/
	void OnAnimEvent( GameObject go, string anim )
	{		
		// Any animation event clears the flag, whichever animation raised it.
		SetOpeningWindow( false );
	}
	
	/**
	* @brief Load
	*/
	void Load() {
		if(null == this.m_StampSettingUi) {
            // The prefab is requested only while no handle is held, so calling Load again reuses
            // the first request.
            this.m_StampSettingUi = LoadObject("Multi_Stamp_Change_UI");
		}
	}
	
	void Unload() {
		DestroyObject( ref this.m_StampSettingUi );
	}

	void Init() {
		// The window is built under this scene's object and kept inactive at y 290 until DispWait
		// plays "open".
		this.m_StampSettingUi.Instantiate( this.gameObject );
		Transform t = this.mTrans = this.m_StampSettingUi.transform;
		uiUtil.SetActive(t, false);
		t.localPosition = new Vector3(0,STAMP_CHANGE_UI);

        // アニメーション初期化
        string[] animNames = {
            "idle_out",
			"open",
			"close",
			"idle",
        };
        uiUtil.InitAnim( t, animNames );
        // アニメイベントコールバックを登録
        uiUtil.RegisterAnimCallBack( t, OnAnimEvent );

        // ボタン用イベント初期化
		euiButton.AddTouchEvent( t, "Offset/Arrow01", OnTouchArrowRight );
		euiButton.AddTouchEvent( t, "Offset/Arrow02", OnTouchArrowLeft );
		euiButton.SetSE( t, "Offset/Arrow01", null );
		euiButton.SetSE( t, "Offset/Arrow02", null );
		euiButton.AddTouchEvent( t, "Offset/Btn_Change", OnTouchChange );
		euiButton.SetSE( t, "Offset/Btn_Change", "EQUIP_UNEQUIP" );
        euiButton.AddTouchEventOnce(t, "Offset/Button_Back", OnTouchBack);
        euiButton.SetBackButton(t,"Offset/Button_Back");

		// The change button starts gray with its collider off, the same state checkStamp sets when
		// no valid pair is chosen, so it can't be pressed before a selection.
		euiButton.Set( this.mTrans, "Offset/Btn_Change", euiButton.eType.Gray, true );
		uiUtil.SetLabelColor( this.mTrans, "Offset/Btn_Change/Label", Color.gray );
		uiUtil.SetSpriteColor( this.mTrans, "Offset/Btn_Change/Icon", Color.gray );
		uiUtil.SetColliderEnabled( this.mTrans, "Offset/Btn_Change", false);
		
		uiUtil.SetLabelMsg( this.mTrans, "Offset/Head_Offset/Head_Label", "SYS_MULTI_STAMP_SETTING" );
		uiUtil.SetLabelMsg( this.mTrans, "Offset/Label_Txt", "SYS_MULTI_STAMP_SELECT" );

		m_pageNumTextTrans = uiUtil.FindTransform(t, "Offset/Page_Dot");
		// m_page is still 0 here, so the first dot is drawn as current.
		UpdatePageNumText();
	}

	void InitStamp() {
		// ローカルのIDリストが無い場合は初期化
		if( SingletonMonoBehaviour<dbEmotionalStampMast>.instance.emotionalStamp == null ) {
			// A missing stored list is treated as empty; the count check below then decides
			// whether to rebuild it.
			m_stampCustomizeIdList = new List<string>();
		}else{
			m_stampCustomizeIdList = new List<string>(SingletonMonoBehaviour<dbEmotionalStampMast>.instance.emotionalStamp);
		}
				
		bool isFault = false;
		
		// 現在セットできているスタンプのIDリストを作成
		List<entityEmotionalStampMast> haveStamp = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.GetHave();
		// With no owned-stamp list the method returns before either child is created; the child
		// fields stay null and the null checks in SetOpeningWindow and DispOffWait skip them.
		if (haveStamp == null) {
			return;
		}
		
		// Filled back to front, so the owned list shows the last GetHave entry first: [A,B,C]
		// becomes [C,B,A].
		for (int i = haveStamp.Count - 1; i >= 0; i --) {
			entityEmotionalStampMast item = haveStamp[i];
			m_stampHaveIdList.Add(item.id);
		}

		// isFault is never set true, so only a wrong count (anything but the owned stamps up to 24)
		// rebuilds the list.
		if(m_stampCustomizeIdList.Count != Mathf.Min(haveStamp.Count, m_pageMax * 8) || isFault){
			m_stampCustomizeIdList.Clear();

			// Re-reversing the have list restores GetHave order: [C,B,A] gives back [A,B,C]. The
			// result holds the first 24 owned stamps, as UpdateFavorite keeps them.
			for (int i = haveStamp.Count - 1; i >= 0 && m_stampCustomizeIdList.Count < m_pageMax * 8; i --) {
				m_stampCustomizeIdList.Add(m_stampHaveIdList[i]);
			}
		}

		// The customize view is placed 100 render-queue steps above this scene; its clip box is
		// centred at y 260 (290 − 30), 480 wide and 250 high, and it pages horizontally over 3
		// pages.
		m_stampCustomizeList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiStampView>( this.renderQueue + 100);
		if (m_stampCustomizeList != null) {
			m_stampCustomizeList.m_stampList = m_stampCustomizeIdList;
			m_stampCustomizeList.m_clipRange = new Vector4(0, STAMP_CHANGE_UI - 30, 480, 250);
			m_stampCustomizeList.m_softness = Vector2.zero;
			m_stampCustomizeList.m_movement = eNguiListMovement.Horizontal;
			m_stampCustomizeList.m_pageMax = 3;
			m_stampCustomizeList.SetTouchEvent(this.onTouchStampCustomize);
			// The fit callback keeps the page dots in step when the view settles on an item after
			// a flick.
			m_stampCustomizeList.SetListFit(SetListFrick);
			m_stampCustomizeList.m_openingWindow = true;
			m_stampCustomizeList.StartScene ();
			m_stampCustomizeList.Disp ();
		}

		m_stampHaveList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiStampList>( this.renderQueue + 100);
		if (m_stampHaveList != null) {
			m_stampHaveList.m_stampList = m_stampHaveIdList;
			// The owned list's clip box is centred at y −160 (290 − 450), 515 by 273, with 10
			// units of softness on its vertical edges.
			m_stampHaveList.m_clipRange = new Vector4(-10, STAMP_CHANGE_UI - 450, 515, 273);
			m_stampHaveList.m_softness = new Vector2(0, 10);
			m_stampHaveList.m_movement = eNguiListMovement.Vertical;
			m_stampHaveList.SetTouchEvent(this.onTouchStamp);
			// The owned list also receives the customized list as m_setStampIdList, the same
			// object that FinalizeScene compares and OnTouchChange edits.
			m_stampHaveList.m_setStampIdList = m_stampCustomizeIdList;
			m_stampHaveList.m_openingWindow = true;
			m_stampHaveList.StartScene ();
			m_stampHaveList.Disp ();
		}

		// The selection starts empty, so the first tap in the customize view always picks a
		// source.
		m_selectStamp[0] = null;
		m_selectStamp[1] = null;
	}

	/**
	* @brief 開く
	*/
	public void Open(System.Action onEndAction) {
		// The callback is stored before Disp so that DispOffWait invokes it when the scene is
		// hidden.
		OnEndAction = onEndAction;
		Disp();
	}

	/**
	* @brief リスト用の
	*/
	private void SetListFrick(nguiListItem item) {
		m_page = m_stampCustomizeList.GetPage(item.trans);
		UpdatePageNumText();
	}

	void OnTouchArrowLeft(GameObject obj) {
		m_stampCustomizeList.ChangePage(true,true);
	}

	void OnTouchArrowRight(GameObject obj) {
		m_stampCustomizeList.ChangePage(false,true);
	}

	private void UpdatePageNumText() {
		var sb = new System.Text.StringBuilder();
		// One character per page, "0" for the current page and "1" for the rest: with m_pageMax 3
		// and m_page 1 the text is "101".
		for (int i = 0; i < m_pageMax; i++) {
			sb.Append (i == m_page ? "0" : "1");
		}
		
		uiUtil.SetLabelText(m_pageNumTextTrans , sb.ToString());
	}

	void onTouchStampCustomize(GameObject obj) {
		// The tapped object sits two levels below the list item that carries the stamp ID.
		euiStampListItem itemUI = obj.transform.parent.parent.GetComponent<euiStampListItem>() as euiStampListItem;
		
		if (m_selectStamp[0] == null) {
			m_stampCustomizeList.StampSelect(itemUI.stampId, true, "へんこう元");
			m_selectStamp[0] = itemUI.stampId;
		} else {
			// 変更前のカスタマイズスタンプを選択していた場合はキャンセル
			if(m_stampCustomizeList.GetCursor(itemUI.stampId)) {
				m_stampCustomizeList.StampSelect(itemUI.stampId, false, "へんこう元");

				// カーソルがついていたスタンプと一致している場合は、へんこう先に引いているカーソルがついていればそのアイテムをカーソルあり状態にして、なければリセットする
				if (m_selectStamp[0] == itemUI.stampId) {
					if (m_changeStamp) {
						m_selectStamp[0] = m_selectStamp[1];
						m_selectStamp[1] = null;
						m_stampCustomizeList.StampSelect(m_selectStamp[0], true, "へんこう元");
					}else{
						m_selectStamp[0] = null;
					}
				} else {
					// The tapped marked stamp was the target, so only the target is cleared and
					// the source stays.
					m_selectStamp[1] = null;
				}

				m_changeStamp = false;

			}else{
					// A new target replaces the old one, whose marks are first removed from both
					// children; m_changeStamp records that this target came from the customize
					// view.
					if (m_selectStamp[1] != null) {
						m_stampCustomizeList.StampSelect(m_selectStamp[1], false, "へんこう元");
						m_stampHaveList.StampUnSelect(m_selectStamp[1]);
					}
					m_stampCustomizeList.StampSelect(itemUI.stampId, true, "へんこう先");
					
					m_selectStamp[1] = itemUI.stampId;
					m_changeStamp = true;
			}
		}
		checkStamp();
	}

	void onTouchStamp(GameObject obj) {
		Transform item = obj.transform.parent;

		GameObject selectingUI = uiUtil.FindGameObject(item, "Slot_Select");
		GameObject changeLabel = uiUtil.FindGameObject(item, "Label_Change");

		euiStampListItem itemUI = item.parent.GetComponent<euiStampListItem>() as euiStampListItem;

		// Tapping an owned stamp toggles its "Slot_Select" and "Label_Change" children; an
		// already-selected one is simply cleared as target.
		if (uiUtil.IsActive(selectingUI)) {
			uiUtil.SetActive(selectingUI, false);
			uiUtil.SetActive(changeLabel, false);

			m_selectStamp[1] = null;
		} else {
				// 選択済みのスタンプのid
				if (m_selectStamp[1] != null) {
					m_stampCustomizeList.StampSelect(m_selectStamp[1], false, "へんこう元");
					m_stampHaveList.StampUnSelect(m_selectStamp[1]);
				}
				uiUtil.SetActive(selectingUI, true);
				uiUtil.SetLabelText(changeLabel, "へんこう先");
				uiUtil.SetActive(changeLabel, true);
				m_selectStamp[1] = itemUI.stampId;
				// A target chosen from the owned list is never promoted to source when the source
				// is deselected.
				m_changeStamp = false;
		}
		checkStamp();
	}

	/**
	* @brief スタンプがカスタマイズ可能かを確認し、ボタンの状態を変更
	*/
	private void checkStamp() {
		bool IsChangeStamp = false;
		// Both ends must be non-empty and different, so picking the same stamp twice leaves the
		// button disabled.
		if (!string.IsNullOrEmpty(m_selectStamp[0]) && !string.IsNullOrEmpty(m_selectStamp[1])) {
			IsChangeStamp = m_selectStamp[0] != m_selectStamp[1];
		}

		if (IsChangeStamp) {
			uiUtil.SetLabelMsg( this.mTrans, "Offset/Label_Txt", "SYS_MULTI_STAMP_CHANGE" );
			euiButton.Set( this.mTrans, "Offset/Btn_Change", euiButton.eType.LightGreen, true );
			uiUtil.SetLabelColor( this.mTrans, "Offset/Btn_Change/Label", Color.white );
			uiUtil.SetSpriteColor( this.mTrans, "Offset/Btn_Change/Icon", Color.white );
			uiUtil.SetColliderEnabled( this.mTrans, "Offset/Btn_Change", true );
		} else {
			uiUtil.SetLabelMsg( this.mTrans, "Offset/Label_Txt", "SYS_MULTI_STAMP_SELECT" );
			euiButton.Set( this.mTrans, "Offset/Btn_Change", euiButton.eType.Gray, true );
			uiUtil.SetLabelColor( this.mTrans, "Offset/Btn_Change/Label", Color.gray );
			uiUtil.SetSpriteColor( this.mTrans, "Offset/Btn_Change/Icon", Color.gray );
			uiUtil.SetColliderEnabled( this.mTrans, "Offset/Btn_Change", false);
		}
	}

	/**
	* @brief スタンプを入れ替え
	*/
	void OnTouchChange(GameObject obj) {
		if (m_selectStamp[0] != null && m_selectStamp[1] != null && !string.IsNullOrEmpty(m_selectStamp[0]) && !string.IsNullOrEmpty(m_selectStamp[1])) {

			string selectStamp0 = m_selectStamp[0];
			string selectStamp1 = m_selectStamp[1];

			if (selectStamp0 != selectStamp1) {
				
				// 元スタンプナンバー
				int oldStampNumber = 0;
				for (int i = 0; i < m_stampCustomizeIdList.Count; i++) {
					if (m_stampCustomizeIdList[i] == selectStamp0) {
						oldStampNumber = i;
						break;
					}
				}
				
				// 先スタンプナンバー、 変更先があるときと、非表示からの送り両方に対応
				for (int i = 0; i < m_stampCustomizeIdList.Count; i++) {
					if (m_stampCustomizeIdList[i] == selectStamp1) {
						// 変更先があるとき
						m_stampCustomizeIdList[i] = selectStamp0;
						
						m_stampCustomizeList.ChangeStamp(i, selectStamp0);
						break;
					}
				}
				
				// 元スタンプの位置に変更先スタンプを設定
				m_stampCustomizeIdList[oldStampNumber] = selectStamp1;
				m_stampCustomizeList.ChangeStamp(oldStampNumber, selectStamp1);
				
				// Refreshes the owned list's slot labels for both IDs, since their membership or
				// position in the set changed.
				m_stampHaveList.SetSlotLabel(selectStamp0);
				m_stampHaveList.SetSlotLabel(selectStamp1);

				// Both marks are removed from both children and the selection emptied, so
				// checkStamp grays the button again.
				m_stampCustomizeList.StampSelect(m_selectStamp[0], false, "へんこう元");
				m_stampHaveList.StampUnSelect(m_selectStamp[0]);
				m_selectStamp[0] = null;
				m_stampCustomizeList.StampSelect(m_selectStamp[1], false, "へんこう元");
				m_stampHaveList.StampUnSelect(m_selectStamp[1]);
				m_selectStamp[1] = null;
				
				checkStamp();
			}
		}
	}

	void OnTouchBack(GameObject obj) {
		// Back ends the whole scene rather than only hiding the window.
		EndScene();
	}
}
