/*
 * Builds the base menu that shows either the equipment or the sell-shop page and hands control to
 * the sub-screen a button opens. PreLoad queues four assets, Load starts creating them, Setup
 * waits until all exist, then wires buttons, attaches the message window, fills the page for
 * m_Type and plays the open animation. Each sub-screen button creates the target screen, gives it
 * this menu's pending close-finish callback, and swaps in a callback that opens it once this
 * menu's close ends. m_NextUIOpen tells RemoveProc whether another screen took over or the UI
 * scene state must return to TOP.
 */
using UnityEngine;

public class euiBaseMenu : euiBaseCommon
{
//=============================================================================
//
//		定数
//
//=============================================================================
	private enum BTN
	{
		BUILDUP_WEAPON = 0,
		BUILDUP_PROTECTOR,
		SKILL_SET,
		BUILDUP_SKILL,
		BREAK_WEAPON,
		BREAK_PROTECTOR,
		SELL_WEAPON,
		SELL_PROTECTOR,
		SELL_SKILL,
		SELL_ITEM,
		TRADE_POINT,
		MAX,
	};

	public enum MENU_TYPE
	{
		/// <summary>
		/// The order must stay in step with MSG_LABEL_USAGI_MESSAGE, which UpdateUsagiInfo indexes
		/// by (int)m_Type: EQUIP 0, SKILL 1, SHOP 2.
		/// </summary>
		EQUIP = 0,
		SKILL,
		SHOP,
		MAX,
	};

	private const string AB_BASE_MENU_UI = "Shop_Menu_UI2";
	private const string AB_BASE_MENU_BTN = "Shop_Menu_set";
	private const string AB_BASE_MENU_MSG = "Shop_Menu_Message2";
	private const string AB_BASE_MENU_WARNING_TEXT = "Alchemy_Equip_Slot_Label";

	private string[] MSG_LABEL_USAGI_MESSAGE = new string[]
	{
		"SYS_BASE_MENU_MSG01",
		"SYS_BASE_MENU_MSG02",
		"SYS_BASE_MENU_MSG03",
	};

	/// <summary>
	/// The same names are used by PreLoad to queue loads, by Load to create objects, and by
	/// SetupObjectProc to match each created object by its GameObject name.
	/// </summary>
	private string[] AB_LOAD_LIST = new string[]
	{
		AB_BASE_MENU_UI,
		AB_BASE_MENU_BTN,
		AB_BASE_MENU_MSG,
		AB_BASE_MENU_WARNING_TEXT,
	};

	/// <summary>
	/// Local Y that UpdateUsagiInfo passes to SetPosY for the message window.
	/// </summary>
	private float msgPosY_bottom = -270.0f;

//=============================================================================
//
//		メンバー変数
//
//=============================================================================
	public MENU_TYPE m_Type = MENU_TYPE.EQUIP;

	/// <summary>
	/// Set to true only when a button handler gets a sub-screen; RemoveProc then leaves the UI
	/// scene state to that screen instead of resetting it to TOP.
	/// </summary>
	private bool m_NextUIOpen = false;

	private GameObject m_go_UI = null;
	private GameObject m_go_Btn = null;
	private GameObject m_go_Msg = null;
	private GameObject m_go_WarningText = null;

	/// <summary>
	/// Null means the default "open"/"close" animations. SetAnim(false) sets them to
	/// "idle"/"idle_out".
	/// </summary>
	private string m_OpenAnim = null;
	private string m_CloseAnim = null;

	private BaseMng m_base_mng = null;

//=============================================================================
//
//		メソッド
//
//=============================================================================
	public void SetAnim( bool use )
	{
		// For example, SetAnim(true) clears both names, so UIDisp plays "open" and UIDispOff plays
		// "close". SetAnim(false) makes UIDispOff play "idle_out".
		m_OpenAnim  = ( use ) ? ( null ) : ( "idle" );
		m_CloseAnim = ( use ) ? ( null ) : ( "idle_out" );
	}

	// 読み込み
	protected override void PreLoad()
	{
		// プリロード優先度変更
		ChangePreloadPriority();

		// These loads are queued under the raised preload priority; Load switches back to normal
		// priority before it creates the objects.
		foreach( var ab_name in AB_LOAD_LIST )
		{
			Resources.EntryLoadObject( ab_name );
		}
	}

	// 読み込み
	protected override void Load()
	{
		// UIのステートを切り替え
		var uiSceneState = BaseMng.UI_SCENE_STATE.EQUIP_MENU;
		// MENU_TYPE.SKILL has no case here, so it keeps the EQUIP_MENU default.
		switch( m_Type )
		{
		case MENU_TYPE.EQUIP: uiSceneState = BaseMng.UI_SCENE_STATE.EQUIP_MENU; break;
		case MENU_TYPE.SHOP:  uiSceneState = BaseMng.UI_SCENE_STATE.SELL_MENU; break;
		}
		BaseMng.ChangeUISceneState(uiSceneState);

		// Cleared on each load so that a flag left over from an earlier opening cannot stop
		// RemoveProc from returning to TOP.
		m_NextUIOpen = false;

		// 通常優先度に戻す
		ChangeLoadPriority();

		foreach( var ab_name in AB_LOAD_LIST )
		{
			// One coroutine is started per asset name; they may finish in any order. Setup
			// therefore polls for completion instead of assuming an order.
			StartCoroutine( EntryObject( new BaseObject(), ab_name ) );
		}

		// Setup may be called while the objects are still loading, so its early returns leave
		// State at SETUP until they are done.
		State = BASE_UI_STATE.SETUP;
	}

	// 削除
	protected override void RemoveProc()
	{
		// アビリティ、スキルのイベント解除
		if( m_base_mng != null )
		{
			// Both callbacks are removed whether or not they were added. m_base_mng is null only
			// when Setup never finished.
			m_base_mng.RemoveCBBuildupSccessChangeEvent( cbEventEquip );
			m_base_mng.RemoveCBBuildupSccessChangeEvent( cbEventSkill );
		}

		m_go_UI = null;
		m_go_Btn = null;
		m_go_Msg = null;

		if( !m_NextUIOpen )
		{
			BaseMng.ChangeUISceneState( BaseMng.UI_SCENE_STATE.TOP );
		}
	}

	// セットアップ
	protected override void Setup()
	{
		// Until every object from Load is set up and all loads complete, Setup returns without
		// advancing State.
		if( IsCompleteSetupObject() == false ) return;
		if( Instances.IsLoadCompleted() == false ) return;

		m_base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();

		// The order matters: SetupButtonEvent and SetupUI dereference m_go_Btn and m_go_UI, and
		// UIDisp needs the message window reparented first so that it animates inside the UI.
		SetupButtonEvent();
		SetupHierarchy();
		SetupUI();

		// UI表示
		UIDisp();

		State = BASE_UI_STATE.UPDATE;
	}

	// オブジェクトセットアップ
	// オーバーライドして使用する事
	public override void SetupObjectProc( BaseObject base_obj )
	{
		// The m_setup guard makes repeated calls for the same object do nothing, so each object's
		// handler runs once.
		if( base_obj.m_setup == true ) return;

		switch( base_obj.m_go.name )
		{
		case AB_BASE_MENU_UI:          SetupObjectProc_UI( base_obj ); break;
		case AB_BASE_MENU_BTN:         SetupObjectProc_Btn( base_obj ); break;
		case AB_BASE_MENU_MSG:         SetupObjectProc_Msg( base_obj ); break;
		case AB_BASE_MENU_WARNING_TEXT:SetupObjectProc_WarningText( base_obj ); break;
		}

		base_obj.m_setup = true;
	}

	// UI表示
	public void UIDisp()
	{
		if( m_go_UI == null )
		{
			return;
		}

		m_go_UI.SetActive( true );

		// 演出
		string anim_name = (string.IsNullOrEmpty(m_OpenAnim)) ? ("open") : (m_OpenAnim);
		// The same animation name is played on the UI, message and button objects so that the
		// three move together.
		uiUtil.PlayAnim( m_go_UI,  anim_name );
		uiUtil.PlayAnim( m_go_Msg, anim_name );
		uiUtil.PlayAnim( m_go_Btn, anim_name );
	}

	// UI非表示
	public override void UIDispOff()
	{
		if( m_go_UI == null )
		{
			return;
		}

		m_go_UI.SetActive( true );

		string anim_name = (string.IsNullOrEmpty(m_OpenAnim)) ? ("close") : (m_CloseAnim);
		uiUtil.PlayAnim( m_go_UI,  anim_name );
		uiUtil.PlayAnim( m_go_Msg, anim_name );
		uiUtil.PlayAnim( m_go_Btn, anim_name );
	}

	// UI のオブジェクトセットアップ
	private void SetupObjectProc_UI( BaseObject base_obj )
	{
		m_go_UI = base_obj.m_go;
	}

	// ボタンのオブジェクトセットアップ
	private void SetupObjectProc_Btn( BaseObject base_obj )
	{
		m_go_Btn = base_obj.m_go;
	}

	// メッセージのオブジェクトセットアップ
	private void SetupObjectProc_Msg( BaseObject base_obj )
	{
		m_go_Msg = base_obj.m_go;
	}

	// 警告文のオブジェクトセットアップ
	private void SetupObjectProc_WarningText( BaseObject base_obj )
	{
		m_go_WarningText = base_obj.m_go;
		// Hidden at creation. Only SetupUI_Shop shows it again, when the sell-item button is
		// disabled.
		uiUtil.SetActive( m_go_WarningText, false );
	}

	// 親子付けセットアップ
	private void SetupHierarchy()
	{
		// If either object is missing, or the UI has no "Offset" child, the message window stays
		// where it was created.
		if( m_go_UI == null || m_go_Msg == null ) return;

		GameObject offset = uiUtil.FindGameObject( m_go_UI.transform, "Offset" );
		if( offset == null ) return;

		// After reparenting, the local position, scale and rotation are reset so the window sits
		// exactly on the Offset origin. This menu's own m_offset is then zeroed as well.
		uiUtil.SetParent( m_go_Msg, offset );

		m_go_Msg.transform.localPosition = Vector3.zero;
		m_go_Msg.transform.localScale = Vector3.one;
		m_go_Msg.transform.localRotation = Quaternion.identity;

		// 自身のオフセットを合わせる
		m_offset.transform.localPosition = Vector3.zero;
	}

	// UI セットアップ
	private void SetupUI()
	{
		bool arrowUp = true;

		// EQUIP shows only set1 and SHOP shows only set3. For SKILL both stay hidden and no
		// page-specific setup runs.
		uiUtil.SetActive( m_go_Btn.transform, "Offset/Menu_set1_Offset", m_Type == MENU_TYPE.EQUIP );
		uiUtil.SetActive( m_go_Btn.transform, "Offset/Menu_set3_Offset", m_Type == MENU_TYPE.SHOP );
		uiUtil.SetActive( m_go_WarningText, false );

		switch( m_Type )
		{
		case MENU_TYPE.EQUIP: SetupUI_Equip(); break;
		// arrowUp is false only for SHOP and true otherwise.
		case MENU_TYPE.SHOP:  SetupUI_Shop();  arrowUp = false; break;
		}

		UpdateUsagiInfo( arrowUp );
	}

	// 装備UI セットアップ
	private void SetupUI_Equip()
	{
		// アビリティ、スキルのイベント登録
		if( m_base_mng != null )
		{
			// The callback is added for later buildup-success changes and is also called once at
			// once, so the rate panels match the current state when the page opens.
			m_base_mng.AddCBBuildupSccessChangeEvent( cbEventEquip );

			// 強化イベント
			cbEventEquip( m_base_mng.IsBuildupSccessEvent( eBUILDUP_KIND.WEAPON )
					   || m_base_mng.IsBuildupSccessEvent( eBUILDUP_KIND.PROTECTOR )
					   || m_base_mng.IsBuildupSccessEvent( eBUILDUP_KIND.SKILL ) );
		}

		// 装備タイトルテキスト変更
		uiUtil.SetLabelMsg( m_go_Btn.transform, "Offset/Menu_set1_Offset/Title/label_Title", "SYS_PLT_EQUIP" );
	}

	// 販売UI セットアップ
	private void SetupUI_Shop()
	{
		// 販売タイトルテキスト変更
		uiUtil.SetLabelMsg( m_go_Btn.transform, "Offset/Menu_set3_Offset/Title/label_Title", "SYS_SERV_SELL" );

		// フラグの確認
		if( !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.SELL_TOOL ) )
		{
			// 非活性状態に設定
			Color col = Color.gray;
			// Per objTgtTbl, this is the sell-item button. Turning off its collider stops
			// OnTouchSellItem from being reached, and the gray tint shows it as disabled.
			Transform btn_trans = m_go_Btn.transform.FindChild( "Offset/Menu_set3_Offset/Btn_Menu4" );
			uiUtil.SetSpriteColor( btn_trans, col );
			uiUtil.SetSpriteColor( btn_trans, "Menu_Icon1", col );
			uiUtil.SetSpriteColor( btn_trans, "Menu_Icon2", col );
			uiUtil.SetLabelColor( btn_trans, "Menu_Label", col );
			uiUtil.SetColliderEnabled( btn_trans, false );

			// 非活性ボタンに警告メッセージをつける
			Transform msg_trans = m_go_WarningText.transform.FindChild( "Offset/Label" );
			uiUtil.SetLabelMsg( msg_trans, "SYS_RESERVING" );
			// The warning label is moved under the disabled button, drawn at depth 40 with double
			// scale, and its text nudged 5 units up, so it covers that button.
			uiUtil.SetParent( m_go_WarningText.transform, btn_trans );
			uiUtil.SetActive( m_go_WarningText, true );
			uiUtil.SetDepth( m_go_WarningText, 40 );
			m_go_WarningText.transform.localScale = new Vector3( 2f, 2f, 2f );
			msg_trans.localPosition = new Vector3( 0f, 5f, 0f );
		}

		// 交換ポイントの設定
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", euiBaseUtil.GetHaveTradePoint() );
		// The held trade points are stored under "num" just before the SYS_NUM_3 label is applied,
		// and this order is kept.
		uiUtil.SetLabelMsg( m_go_Btn.transform, "Offset/Menu_set3_Offset/Btn_Menu5/Point_Label_Num", "SYS_NUM_3" );

		// 交換ポイントの説明文
		uiUtil.SetLabelMsg( m_go_Btn.transform, "Offset/Menu_set3_Offset/Btn_Menu5/Info/Menu_Label2", "SYS_SERV_SELL_INFO2" );
		uiUtil.SetLabelMsg( m_go_Btn.transform, "Offset/Menu_set3_Offset/Btn_Menu5/Info/Menu_Label3", "SYS_SERV_SELL_INFO3" );
	}

	// 装備強化到達率イベント
	private void cbEventEquip( bool is_event )
	{
		// The callback's argument is overwritten. Visibility comes from whether dbBuildupMast
		// returns an entry within the period for each kind.
		var entWEquip = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId( null, eBUILDUP_KIND.WEAPON );
		var entPEquip = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId( null, eBUILDUP_KIND.PROTECTOR );
		var entSkill  = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId( null, eBUILDUP_KIND.SKILL );
		is_event = (entWEquip != null) || (entPEquip != null);

		bool is_event_skill = (entSkill != null);

		GameObject buildupEquip = uiUtil.FindGameObject( m_go_Btn.transform, "Offset/Menu_set1_Offset/Info_Probability_Equip" );
		GameObject buildupSkill = uiUtil.FindGameObject( m_go_Btn.transform, "Offset/Menu_set1_Offset/Info_Probability_Skill" );

		// オブジェクト有効切り替え
		uiUtil.SetActive( buildupEquip, is_event );
		uiUtil.SetActive( buildupSkill, is_event_skill );

		// テキストメッセージ設定
		if( is_event )
		{
			// The equip panel is shared between weapon and protector, and weapon wins. For
			// example, weapon entry null and protector entry set gives PROTECTOR, while both set
			// gives WEAPON.
			BaseMng.SetupInfoProbability( buildupEquip, (entWEquip != null) ? (eBUILDUP_KIND.WEAPON) : (eBUILDUP_KIND.PROTECTOR) );
		}

		if( is_event_skill )
		{
			BaseMng.SetupInfoProbability( buildupSkill, eBUILDUP_KIND.SKILL );
		}
	}

	// アビリティ・スキル切替強化到達率イベント
	private void cbEventSkill( bool is_event )
	{
		var entSkill  = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId( null, eBUILDUP_KIND.SKILL );
		is_event = (entSkill != null);

		// It looks in set2, which SetupUI never activates, and this class only ever unregisters
		// this callback.
		GameObject buildupSkill = uiUtil.FindGameObject( m_go_Btn.transform, "Offset/Menu_set2_Offset/Info_Probability" );

		// オブジェクト有効切り替え
		uiUtil.SetActive( buildupSkill, is_event );

		// テキストメッセージ設定
		if( is_event )
		{
			BaseMng.SetupInfoProbability( buildupSkill, eBUILDUP_KIND.SKILL );
		}
	}
	//--------------------------------------------------------------
	// ボタンのタッチイベント登録
	private void SetupButtonEvent()
	{
		// The two tables are parallel: entry i of objTgtTbl receives handler i. set1 Btn_Menu1–4
		// map to equip buildup, evolution, skill buildup and break. set3 Btn_Menu1–5 map to
		// selling weapon, protector, skill and item, and to trade points.
		EarthUIButton.TouchAction[] touchActionTbl = new EarthUIButton.TouchAction[]
		{
			OnTouchBuildupEquip,
			OnTouchEvolutionEquip,
			OnTOuchBuildupSkill,
			OnTouchBreakEquip,
			OnTouchSellWeapon,
			OnTouchSellProtector,
			OnTouchSellSkill,
			OnTouchSellItem,
			OnTouchTradePoint,
		};

		string[] objTgtTbl = new string[]
		{
			"Offset/Menu_set1_Offset/Btn_Menu1",
			"Offset/Menu_set1_Offset/Btn_Menu2",
			"Offset/Menu_set1_Offset/Btn_Menu3",
			"Offset/Menu_set1_Offset/Btn_Menu4",
			"Offset/Menu_set3_Offset/Btn_Menu1",
			"Offset/Menu_set3_Offset/Btn_Menu2",
			"Offset/Menu_set3_Offset/Btn_Menu3",
			"Offset/Menu_set3_Offset/Btn_Menu4",
			"Offset/Menu_set3_Offset/Btn_Menu5",
		};

		// If the lengths differ, the method returns before anything is registered, including the
		// close button.
		if( objTgtTbl.Length != touchActionTbl.Length ) return;

		for( int i=0; i<touchActionTbl.Length; i++ )
		{
			euiButton.AddTouchEvent( m_go_Btn.transform, objTgtTbl[i], touchActionTbl[i] );
		}

		// クローズボタン
		euiButton.AddTouchEvent( m_go_UI.transform, "Offset/Close_Button", OnTouchClose );
		// The close button is also registered as the back button, so back input ends up in
		// OnTouchClose.
		euiButton.SetBackButton( m_go_UI.transform, "Offset/Close_Button" );
	}

	// 閉じる
	private void OnTouchClose( GameObject obj )
	{
		// Touches are ignored unless IsPlay() is true.
		if( IsPlay() == true )
		{
			// No m_NextUIOpen is set here, so RemoveProc returns the scene to TOP. The camera
			// dolly differs by page: SHOP uses -250 and EQUIP uses 100, while SKILL moves nothing.
			m_cbUICloseFinish = () =>
			{
				var base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
				if( base_mng != null )
				{
					switch( m_Type )
					{
					case MENU_TYPE.SHOP:  base_mng.StartDollyCamera( null, -250.0f, 30.0f, 0.0f, 0.0f ); break;
					case MENU_TYPE.EQUIP: base_mng.StartDollyCamera( null, 100.0f, 30.0f, 0.0f, 0.0f ); break;
					}
				}
			};

			// SetAnim(true) selects the default "close" animation, unlike the hand-off buttons,
			// which use SetAnim(false).
			SetAnim( true );
			UICloseStart( false );
		}
	}

	// 落下ボタン
	public override void OnFallThroughPress( bool isDown ) { }

	// 装備強化ボタン
	private void OnTouchBuildupEquip( GameObject obj )
	{
		// If no screen is returned, this menu still closes, but m_NextUIOpen stays false and
		// RemoveProc goes back to TOP.
		euiEquipmentBuildup pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiEquipmentBuildup>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			// The sub-screen takes over the pending close-finish callback (for example the camera
			// dolly), and this menu's callback now only opens the sub-screen. Closing it later
			// therefore runs what this menu would have run.
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					// FadeValue is 0.4 for every hand-off except evolution, which uses 1.0.
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// プロテクター強化ボタン
	private void OnTouchBuildupProtector( GameObject obj )
	{
	}

	// アビリティ進化ボタン
	private void OnTouchEvolutionEquip( GameObject obj )
	{
		euiEquipmentEvolution pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiEquipmentEvolution>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					pMenuUI.FadeValue = 1.0f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// 装備限界突破ボタン
	private void OnTouchBreakEquip( GameObject obj )
	{
		euiEquipmentBreak pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiEquipmentBreak>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.isWeapon = true;	// 初期表示を武器にしておく
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// アビリティ・スキル切替ボタン
	private void OnTOuchBuildupSkill( GameObject obj )
	{
		euiSkillBuildup pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiSkillBuildup>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// 武器売却ボタン
	private void OnTouchSellWeapon( GameObject obj )
	{
		euiItemSell pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiItemSell>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					// All four sell buttons open the same euiItemSell screen. Only the TYPE set
					// here before UIOpenStart decides the list it shows.
					pMenuUI.m_Type   = euiItemSell.TYPE.WEAPON;
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// 防具売却ボタン
	private void OnTouchSellProtector( GameObject obj )
	{
		euiItemSell pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiItemSell>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					pMenuUI.m_Type   = euiItemSell.TYPE.PROTECTOR;
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// アビリティ・スキル売却ボタン
	private void OnTouchSellSkill( GameObject obj )
	{
		euiItemSell pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiItemSell>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					pMenuUI.m_Type   = euiItemSell.TYPE.SKILL;
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// アイテム売却ボタン
	private void OnTouchSellItem( GameObject obj )
	{
		euiItemSell pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiItemSell>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					pMenuUI.m_Type   = euiItemSell.TYPE.ITEM;
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	// 交換ポイントボタン
	private void OnTouchTradePoint( GameObject obj )
	{
		euiTradePoint pMenuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTradePoint>();
		if( pMenuUI != null )
		{
			m_NextUIOpen = true;
			pMenuUI.m_cbUICloseFinish = this.m_cbUICloseFinish;
			m_cbUICloseFinish = () =>
			{
				if( pMenuUI != null )
				{
					pMenuUI.FadeValue = 0.4f;
					pMenuUI.UIOpenStart( false );
				}
			};
		}

		// アニメーションを再生
		SetAnim( false );
		UICloseStart( false );
	}

	//--------------------------------------------------------------

	// キャラメッセージ更新
	private void UpdateUsagiInfo( bool arrow_up )
	{
		// Without the message window, the name, text and position are all left alone.
		if( m_go_Msg == null ) return;

		// 内容設定
		uiUtil.SetLabelMsg( m_go_Msg.transform, "Offset/Chara_Img/Name_Label",         "CHA0012" );
		// The entry is selected by (int)m_Type, so adding a MENU_TYPE before MAX also needs a
		// matching entry in MSG_LABEL_USAGI_MESSAGE.
		uiUtil.SetLabelMsg( m_go_Msg.transform, "Offset/Message_Win/Mes Label", MSG_LABEL_USAGI_MESSAGE[(int)m_Type] );

		// メッセージ変更に伴い、タイプライターで文章が構築されるのでそれを停止している
		EarthUILabel pLabel = uiUtil.FindComponent<EarthUILabel>( m_go_Msg.transform, "Offset/Message_Win/Mes Label" );
		if( pLabel != null )
		{
			// With typing turned off, the new text that the typewriter would otherwise build up
			// gradually appears at once.
			pLabel.isTyping = false;
		}

		// Yオフセットを設定
		SetPosY( m_go_Msg, msgPosY_bottom );
	}
}
