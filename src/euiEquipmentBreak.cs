/*
 * Runs a three-step screen for breaking up equipment: the player picks weapons or protectors,
 * confirms the pick in a warning popup, and then sees the skill orbs that were set in their slots.
 * m_state drives the screen, and ChangeState is the only place that moves it. For each state,
 * ChangeState runs a matching Setup method, calls UpdateProc (which opens the popup in the warning
 * state) and then calls Refresh, which shows the footer of the current state and hides the other
 * footers. OnTouchSelectFix stores the chosen items in m_SelectEquipInfo, which the confirm list,
 * the popup and ExecEquipBreak all read. GetSkillOrbCount rebuilds m_GetSkillOrbList, and the
 * result icon list later reads that list. The base lifecycle order is PreLoad, Load, then Setup
 * (repeated until everything has loaded), then UpdateProc on each frame, and RemoveProc on
 * teardown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class euiEquipmentBreak : euiBaseCommon {
	/// <summary>
	/// These are bundle object names. SetupObjectProc compares them to the loaded object's name, so
	/// they must match it exactly. The popup bundle is not in AB_LIST; its transforms are cached
	/// only when the popup calls SetupPopupUI.
	/// </summary>
	private const string AB_ALCHEMY_UI			= "Alchemy_UI";
	private const string AB_ALCHEMY_ITEM_LIST	= "Alchemy_Itemlist";
	private const string AB_ALCHEMY_POPUP		= "Alchemy_Break_Popup_UI";
	private const string AB_BUTTON_CLEAR		= "Alchemy_Btn_Reset";

	/// <summary>
	/// HIERARCKY_WIN locates the background window resized in SetupObjectProc_UI. HIERARCKY_IN_WIN
	/// locates the inner list window; it is also cached under the key "listStartOfs", which
	/// SetupConfirm requires.
	/// </summary>
	private const string HIERARCKY_WIN			= "Alchemy_UI_Offset/Background";
	private const string HIERARCKY_IN_WIN		= "Nonetab_Offset/Background_Main";

	// ウィンドウのリストの上下の調整値
	private const float LIST_START_OFS_Y_BG	= 0f;
	/// <summary>
	/// LIST_START_OFS_Y is the top offset of the list window. The END values are added to
	/// GetTopUIHeight() to get each window's bottom offset: LIST_END_OFS_Y for the background and
	/// LIST_END_OFS_Y_IN for the list.
	/// </summary>
	private const float LIST_START_OFS_Y	= 120f;
	private const float LIST_END_OFS_Y		= 47.5f;
	private const float LIST_END_OFS_Y_IN	= 162.5f;	// タブなし
	private const float LIST_END_OFS_Y_IN2	= 112.5f;	// タブあり
	// リストのフレームサイズを調整したい時の値
	private const int LIST_INSIDE_SIZE_OFS = 0;
	private const float LIST_TOP_Y1_W			= 200f;
	private const float LIST_TOP_Y1_P			= 270f;
	private const float LIST_TOP_Y1				= 125f;
	private const float LIST_TOP_Y2				= 190f;
	private const float LIST_TOP_Y3				= 160f;

	private const float LIST_BOTTOM_Y1			= 320f;
	private const float LIST_BOTTOM_Y2			= 280f;
	private const float LIST_BOTTOM_Y3			= 112.5f;

	/// <summary>
	/// 選択可能最大数は上限いっぱいに変更になったので到達できないはず、宝玉１つに付き５つ強化可能なので
	/// </summary>
	private const int SelectMaxWeapon			= 8;
	/// <summary>
	/// GetSelectMax picks one of these two by isWeapon. Because both are 8, the selection cap is
	/// the same for either tab. OnTouchSelect and UpdateMaterialListDark compare iconSelectCount
	/// against this cap.
	/// </summary>
	private const int SelectMaxProtector		= 8;

	// 解体を進行不可にしてしまうレアリティ
	private const int breakWarningRare = 3;
	// 解体を進行不可にしてしまう最大素材蓄積数（未使用）
	private const int breakWarningBuildup = 1;

	/// <summary>
	/// The values below MAX index setDispCBList, whose length of 4 equals (int)MAX.
	/// EQUIP_BUILDUP_POPUP_WARNING has no display callback, and Refresh_UI skips that state
	/// entirely, so the confirm footer stays visible behind the popup.
	/// </summary>
	public enum STATE {
		EQUIP_BREAK_SELECT,
		EQUIP_BREAK_CONFIRM,
		EQUIP_BREAK_RESULT,		// 完了画面
		EQUIP_BUILDUP_POPUP_WARNING,	// 解体不可になってしまうﾓﾉである警告
		MAX
	}

	////////////////////////
	// キャッシュ
	////////////////////////
	private List<cacheTransform> m_cacheTransformList;

    /////////////////////////////////////
    // メンバ
	/////////////////////////////////////
	private STATE			m_state								= STATE.EQUIP_BREAK_SELECT;
	/// <summary>
	/// OnTouchBack sets this flag in the select and result states. The next UpdateProc consumes it:
	/// it clears the flag and starts closing the screen.
	/// </summary>
	private bool			isEndScene							= false;
	/// <summary>
	/// OnTouchSelectFix sets this from the first selected item's part. SetupSelectEquip reopens
	/// that tab when the player returns to selection.
	/// </summary>
	private eEQUIPMENT_PART	m_lastSelectTab						= eEQUIPMENT_PART.WEAPON_SWORD;	// 最後に選んでいたタブ

	/// <summary>
	/// These objects are loaded by coroutine in Load. Setup waits until every one has passed
	/// through SetupObjectProc.
	/// </summary>
	private string[]		AB_LIST								= new string[]	{AB_ALCHEMY_UI, AB_ALCHEMY_ITEM_LIST, AB_BUTTON_CLEAR};
	private string[]		AB_SPRITE_LIST						= new string[]	{"pro_signboard05"};
	/// <summary>
	/// Y offsets by index: [0] for the background UI, [1] for the list in select, [2] for the list
	/// in confirm, and [3] for the list in result.
	/// </summary>
	private float[]			UI_OFS_Y_LIST						= new float[]{	0f,	-120f, -150f, -150f};
	/// <summary>
	/// This starts true and is reread from the tab list only in SetupConfirm. Until the first
	/// confirm, GetSelectMax uses the default value; after that it uses the last confirmed tab
	/// kind.
	/// </summary>
	public bool				isWeapon = true;

	private GameObject	m_go_UI;
	private GameObject	m_go_List;

	// フッター
	private euiItemListFotter	m_listFooter1UI;
	private euiItemListFotter	m_listFooter2UI;
	private euiItemListFotter	m_listFooter3UI;

	private	euiBuildupUtil.EquipTabList		m_equipTabList;		// 武器・防具切替

	// スキルアイコンリストUI
	private	euiSkillIconList	m_iconListSkill			= null;
	// 選択している宝玉情報の管理（アイコン作るのに必要）
	private	List<infoSkillOrb>	m_GetSkillOrbList		= new List<infoSkillOrb>();
	// 選択している素材情報の管理
	private	List<infoEquipmentUnique>	m_SelectEquipInfo	= null;
	// 選択用装備アイコン
	private	euiEquipIconList	m_iconListEquipConfirmW	= null;
	/// <summary>
	/// At most one of these is built per visit to confirm, chosen by isWeapon. SetupSelectEquip and
	/// SetupResult end it and set it to null, so the next visit to confirm builds a fresh list.
	/// </summary>
	private	euiEquipIconList	m_iconListEquipConfirmP	= null;
	// ボタン
	private	GameObject			m_go_ButtonClear	= null;
	/// <summary>
	/// UpdateMaterialListDark recomputes this before running DarkDispInCB, which reads it to dim
	/// unselected icons once the cap is reached.
	/// </summary>
	bool isMax = false;

	//	終了シーン用コールバック
	private static cbUICloseFinish	m_cbUICloseFinishEuiEquipmentBreak	= null;
	////////////////////////
	// キャッシュ
	////////////////////////
	static Dictionary<string, int> m_offset_map = null;
	/// <summary>
	/// PreLoad fills the first three slots. Slot 3 (the popup warning state) stays null, and
	/// Refresh_UI skips null entries.
	/// </summary>
	public setDispCB[] setDispCBList = new setDispCB[4];

	public euiEquipmentBreak() {
	}

	/// <summary>
	/// Registers the key, bundle and path for each transform that GetTransform, SetMsg and
	/// SetTransActive look up by key. A path is resolved only when CacheTransform runs on its
	/// bundle object. For popup keys, that happens in SetupPopupUI, so those keys are unusable
	/// before the popup builds its prefab.
	/// </summary>
	private void Awake() {
		m_cacheTransformList = new List<cacheTransform>();
		m_cacheTransformList.Add(CreateCacheTransformData("title",				AB_ALCHEMY_UI,			"Alchemy_UI_Offset/Title_Obj/Title_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("titleText",			AB_ALCHEMY_UI,			"Alchemy_UI_Offset/Info_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("titleIcon",			AB_ALCHEMY_UI,			"Alchemy_UI_Offset/Title_Obj/Shopicon"));

		m_cacheTransformList.Add(CreateCacheTransformData("listBgNoneTab",		AB_ALCHEMY_ITEM_LIST,	"Nonetab_Offset"));
		m_cacheTransformList.Add(CreateCacheTransformData("listBgTab",			AB_ALCHEMY_ITEM_LIST,	"Tab_Offset"));

		m_cacheTransformList.Add(CreateCacheTransformData("listHeaderFrame",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Weapon_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("listCommonAnimator",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Common_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("listWeaponTabBtn",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Common_Obj/Header_Obj/Tab1"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Common_Obj/Header_Obj/Tab2"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorAnimator",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Armor_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn1",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Armor_Obj/Subtabs/SubTab1"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn2",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Armor_Obj/Subtabs/SubTab2"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn3",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Armor_Obj/Subtabs/SubTab3"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn4",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Armor_Obj/Subtabs/SubTab4"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn5",	AB_ALCHEMY_ITEM_LIST,	"Tab_Offset/Armor_Obj/Subtabs/SubTab5"));
		m_cacheTransformList.Add(CreateCacheTransformData("listStartOfs",		AB_ALCHEMY_ITEM_LIST,	HIERARCKY_IN_WIN));

		m_cacheTransformList.Add(CreateCacheTransformData("popupHaveOver",		AB_ALCHEMY_POPUP,		"Offset/Popup_Break_SlotError"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBackBtnDisable",AB_ALCHEMY_POPUP,		"Offset/Button_Back"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBackBtn",		AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError/Button_Back"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBreakBtn",		AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError/Button_Break"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBreakBtnLabel",	AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError/Button_Break/Break_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupImgCaution",	AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError/Img_Caution"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupWinIn",			AB_ALCHEMY_POPUP,		"Offset/Popup_Window/Message_InsideWin"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupWin",			AB_ALCHEMY_POPUP,		"Offset/Popup_Window/Message_Win"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupConfirm",		AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupConfirmText1",	AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError/label_Message1"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupConfirmText2",	AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError/label_Message2"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupConfirmText3",	AB_ALCHEMY_POPUP,		"Offset/Popup_SlotError/label_Message3"));
	}

	/// <summary>
	/// Drops the cached entries and the selection lists. The null checks keep a second teardown
	/// from throwing.
	/// </summary>
	private void OnDestroy() {
		if( m_cacheTransformList != null ) {
			m_cacheTransformList.Clear();
			m_cacheTransformList = null;
		}
		if( m_GetSkillOrbList != null ) {
			m_GetSkillOrbList.Clear();
			m_GetSkillOrbList = null;
		}
		if( m_SelectEquipInfo != null ) {
			m_SelectEquipInfo.Clear();
			m_SelectEquipInfo = null;
		}
	}

	/////////////////////////////////////////
	// リロード
	/////////////////////////////////////////
	protected override void PreLoad() {
		// Queues the bundle objects and sprites to load at priority 40. It also binds each state's
		// display callback by its STATE index, which Refresh_UI relies on.
		ChangePreloadPriority();

		foreach( var ab in AB_LIST )
			Resources.EntryLoadObject(ab, 40);
		foreach( var ab in AB_SPRITE_LIST )
			Resources.EntryLoadSprite(ab, 40);

		setDispCBList[(int)STATE.EQUIP_BREAK_SELECT]	= DispSelect;
		setDispCBList[(int)STATE.EQUIP_BREAK_CONFIRM]	= DispConfirm;
		setDispCBList[(int)STATE.EQUIP_BREAK_RESULT]	= DispResult;
	}
	
	//////////////////////////
	// メニューのロード
	//////////////////////////
	protected override void Load() {
		// Switches the UI scene state and starts the popup scene so it is available to GetScene
		// later. It then starts a coroutine that loads each bundle object. Each footer is created
		// only when its field is null, so a repeated Load keeps the footers that already exist.
		ChangeLoadPriority();
		BaseMng.ChangeUISceneState(BaseMng.UI_SCENE_STATE.EQUIP_MENU_BREAK);
		nguiMng.instance.StartMissingScene<euiEquipmentBreakPopup>(-1);

		foreach( var ab_name in AB_LIST )
			StartCoroutine(EntryObject(new BaseObject(), ab_name));
		foreach( var ab in AB_SPRITE_LIST )
			Instances.EntryLoadSprite(ab, 10);

		if( m_listFooter1UI == null ) {
			m_listFooter1UI = AddLayout<euiItemListFotter>(m_transform);
			m_listFooter1UI.FooterPrefabName = "Alchemy_Footer9_UI";
			m_listFooter1UI.m_cbBack = OnTouchBack;
			m_listFooter1UI.m_cbDecision = OnTouchSelectFix;
			m_listFooter1UI.InitSelectInfo(GetSelectMax(), OnTouchSelectClear);
			m_listFooter1UI.Load();
			m_listFooter1UI.ChangeLoadPriority(10);
		}

		if( m_listFooter2UI == null ) {
			m_listFooter2UI = AddLayout<euiItemListFotter>(m_transform);
			m_listFooter2UI.FooterPrefabName = "Alchemy_Footer9_UI";
			m_listFooter2UI.m_cbDecision = OnTouchBreak;
			m_listFooter2UI.m_cbBack = OnTouchBack;
			m_listFooter2UI.Load();
			m_listFooter2UI.ChangeLoadPriority(10);
		}

		if( m_listFooter3UI == null ) {
			m_listFooter3UI = AddLayout<euiItemListFotter>(m_transform);
			m_listFooter3UI.FooterPrefabName = "Alchemy_Footer9_UI";
			m_listFooter3UI.m_cbDecision = OnTouchContinueBreak;
			m_listFooter3UI.m_cbBack = OnTouchBack;
			m_listFooter3UI.Load();
			m_listFooter3UI.ChangeLoadPriority(10);
		}

		m_equipTabList = new euiBuildupUtil.EquipTabList();

		State = BASE_UI_STATE.SETUP;
	}

	/////////////////////////////////////////////////////////
	// メニューの削除
	/////////////////////////////////////////////////////////
	protected override void RemoveProc() {
		// Resets isEndScene and m_state so the next open starts in selection. The footers are
		// unloaded and set to null, so Load recreates them.
		nguiMng.instance.EndScene<euiEquipmentBreakPopup>();
		isEndScene = false;
		m_state = STATE.EQUIP_BREAK_SELECT;

		if (m_iconListSkill != null)		m_iconListSkill.EndScene();
		if (m_iconListEquipConfirmW != null)	m_iconListEquipConfirmW.EndScene();
		if (m_iconListEquipConfirmP != null)	m_iconListEquipConfirmP.EndScene();

		if (m_listFooter1UI != null) {
			m_listFooter1UI.Unload();	m_listFooter1UI = null;
		}
		if (m_listFooter2UI != null) {
			m_listFooter2UI.Unload();	m_listFooter2UI = null;
		}
		if (m_listFooter3UI != null) {
			m_listFooter3UI.Unload();	m_listFooter3UI = null;
		}
		m_go_UI		= null;
		m_go_List	= null;
		m_equipTabList.Unload();

		Instances.Unload();
	}

	/////////////////////////////////////////////////////////
	// 更新
	/////////////////////////////////////////////////////////
	protected override void UpdateProc() {
        // When a close was requested, this installs a close-finish callback that reopens the base
        // menu without animation, clears the flag and starts the close. The range test holds only
        // for EQUIP_BUILDUP_POPUP_WARNING. In that state the popup is wired and opened once it is
        // not already playing, and that check keeps the popup from being reopened on every frame.
        Play = true;

		if( isEndScene )
		{
			m_cbUICloseFinish = () =>
			{
				euiBaseMenu menu = nguiMng.instance.StartMissingScene<euiBaseMenu>();
				if( menu != null )
				{
					menu.SetAnim( false );
					menu.UIOpenStart( false );
				}
			};
			isEndScene = false;
			UICloseStart(false);
			finishChangeSceneState = true;
		}

		if( (int)STATE.EQUIP_BUILDUP_POPUP_WARNING <= (int)m_state &&
			(int)m_state <= (int)STATE.EQUIP_BUILDUP_POPUP_WARNING ) {
			var uiPopup = nguiMng.instance.GetScene<euiEquipmentBreakPopup>();
			if( uiPopup != null && uiPopup.IsPlay() == false ) {
				uiPopup.m_cbExecBreak = OnTouchBreakPopup;
				uiPopup.m_cbBack = OnTouchBack;
				uiPopup.m_cbSetupPrefab = SetupPopupUI;
				uiPopup.FadeValue = 0.9f;
				uiPopup.UIOpenStart(false);
			}
		}
	}
	/////////////////////////////////////////////////////////
	// セットアップ
	/////////////////////////////////////////////////////////
	protected override void Setup() {
		// Each check returns early until the bundle objects, the sprites and all three footers are
		// ready, so Setup simply runs again later. It then hides the footers (Refresh shows the
		// right one), enters selection and turns off the gem shop, which UIDispOff turns back on.
		if (!IsCompleteSetupObject()) return;
		if (!Instances.IsLoadCompleted()) {
			return;
		}
		if ( m_listFooter1UI != null ) {
			if( !m_listFooter1UI.isLoaded )
				return;
			m_listFooter1UI.gameObject.SetActive(false);
		}
		if ( m_listFooter2UI != null ) {
			if( !m_listFooter2UI.isLoaded )
				return;
			m_listFooter2UI.gameObject.SetActive(false);
		}
		if ( m_listFooter3UI != null ) {
			if( !m_listFooter3UI.isLoaded )
				return;
			m_listFooter3UI.gameObject.SetActive(false);
		}

		uiUtil.SetActive( m_go_UI  , true );
		uiUtil.SetActive( m_go_List, true );

		SetMsg("title", "SYS_BREAK_TITLE");
		SetTransSprite("titleIcon", "pro_signboard05");
		SetupButtonEvent();

		ChangeState(STATE.EQUIP_BREAK_SELECT);

		Earth.TopUI.Status.canOpenGemShop = false;
		State = BASE_UI_STATE.UPDATE;
	}

	///////////////////////////////////////////////////////////
	// リフレッシュ
	///////////////////////////////////////////////////////////
	public override void Refresh() {
		RefreshObjct();
		Refresh_UI();
	}

	/// <summary>
	/// Undoes side effects of this screen on the top status bar: it shows the left status that
	/// SetupSelectEquip hid and restores the gem shop flag cleared in Setup.
	/// </summary>
	public override void UIDispOff() {
		nguiMng.instance.DispScene<euiTopStatus>();

		Earth.TopUI.Status.DispLeft();
		Earth.TopUI.Status.canOpenGemShop = true;
	}

    ///////////////////////////////////////////////////////////
    // オブジェクトのセットアップが完了
	///////////////////////////////////////////////////////////
	public override void SetupObjectProc(BaseObject base_obj) {
		// The m_setup flag makes each object's setup run once. Transforms are cached before the
		// per-bundle setup, so SetTransActive calls inside that setup can find keys from this
		// bundle.
		if ( base_obj.m_setup ) return;

		////////////////////
		// キャッシュに格納
		////////////////////
		CacheTransform(base_obj.m_go, m_cacheTransformList);

		////////////////////
		// セットアップ
		////////////////////
		switch( base_obj.m_go.name ) {
		case AB_ALCHEMY_UI:				SetupObjectProc_UI(base_obj); break;		// [0]背景
		case AB_ALCHEMY_ITEM_LIST:		SetupObjectProc_ListUI(base_obj); break;	// [1]リスト
		case AB_BUTTON_CLEAR:			SetupObjectProc_ButtonClear(base_obj); break;
		}

		base_obj.m_setup = true;
	}
	/// <summary>
	/// Calls every registered display callback, passing true only for the current state. For
	/// example, in CONFIRM this runs DispSelect(false), DispConfirm(true) and DispResult(false).
	/// While the popup warning is up, nothing is toggled.
	/// </summary>
	private void Refresh_UI() {
		if( m_state != STATE.EQUIP_BUILDUP_POPUP_WARNING ) {
			for( STATE i = STATE.EQUIP_BREAK_SELECT; i < STATE.MAX; ++i ) {
				if( setDispCBList[(int)i] != null )
					setDispCBList[(int)i](m_state == i);
			}
		}
	}

	/////////////////////////////////////////////////////////
	// ボタンにイベントを登録
	/////////////////////////////////////////////////////////
	private void SetupButtonEvent() {
		// Needs m_go_ButtonClear and footer3, so it runs only from Setup, after loading finishes.
		// Footer3's Button_Set is routed to OnTouchBack here, in addition to the footer's own back
		// callback.
		euiButton.AddTouchEvent(m_go_ButtonClear.transform,	"Offset/Btn_Sort",	EarthUIButton.Trigger.OnClick,	OnTouchSelectClear);
		euiButton.AddTouchEvent(m_listFooter3UI.Trans,		"Alchemy_Footer_Offset/Button_Set", EarthUIButton.Trigger.OnClick,	OnTouchBack );
	}

	/////////////////////////////////////////////////////////
	// ボタンにイベントを登録
	/////////////////////////////////////////////////////////
	private void SetupButtonEvent(string name, EarthUIButton.TouchAction action) {
		// A missing transform is skipped silently instead of throwing.
		Transform btn_ope					= GetTransform(name);
		if( btn_ope != null)
			euiButton.AddTouchEvent(btn_ope,	EarthUIButton.Trigger.OnClick,	action);
		
	}

	/////////////////////////////////////////////////////////
	// オブジェクトのセットアップ
	/////////////////////////////////////////////////////////
	private void SetupObjectProc_UI( BaseObject base_obj ) {
		// 背景の調整
		euiBaseCommon.SetWindowSize(base_obj.transform, HIERARCKY_WIN, null, 0, euiBaseCommon.GetTopUIHeight() + LIST_END_OFS_Y, 0);
		// The background window's bottom edge is the top UI height plus LIST_END_OFS_Y, and the
		// window is then shifted by UI_OFS_Y_LIST[0].
		m_go_UI = base_obj.m_go;

		SetPosY(m_go_UI, UI_OFS_Y_LIST[0]);

	}
	private void SetupObjectProc_ListUI( BaseObject base_obj ) {
		// 背景の調整
		euiBaseCommon.SetWindowSize(base_obj.transform, null, HIERARCKY_IN_WIN, LIST_START_OFS_Y, euiBaseCommon.GetTopUIHeight() + LIST_END_OFS_Y_IN, 0);
		// The list window starts LIST_START_OFS_Y down and ends at the top UI height plus
		// LIST_END_OFS_Y_IN. m_go_List is later repositioned for each state.
		m_go_List = base_obj.m_go;
		SetPosY(m_go_List, UI_OFS_Y_LIST[1]);
		SetTransActive("listHeaderFrame", true);
	}
	private void SetupObjectProc_ButtonClear( BaseObject base_obj ) {
		m_go_ButtonClear = base_obj.m_go;
	}

	/// <summary>
	/// 解体装備選択画面表示切替
	/// </summary>
	public void DispSelect(bool disp){
		// フッターUI
		if(m_listFooter1UI != null)
		{
			// Hiding also hides the tab list. Showing does not show the tab list again;
			// SetupSelectEquip rebuilds it on each entry to selection.
			if(disp == true) m_listFooter1UI.Disp();
			else m_listFooter1UI.DispOff();
		}
		
		if(!disp) m_equipTabList.ListDispOff();
	}

	/// <summary>
	/// 解体確認画面表示切替
	/// </summary>
	public void DispConfirm(bool disp){
		// フッターUI
		if(m_listFooter2UI != null)
		{
			if(disp == true) m_listFooter2UI.Disp();
			else m_listFooter2UI.DispOff();
		}
	}

	/// <summary>
	/// 解体結果表示切替
	/// </summary>
	public void DispResult(bool disp){
		// フッターUI
		if( m_listFooter3UI != null ) {
			if( disp == true ) m_listFooter3UI.Disp();
			else					m_listFooter3UI.DispOff();
		}
	}

	/// <summary>
	/// 素材選択画面へ移行する時のセットアップ
	/// </summary>
	private void SetupSelectEquip() {
		// ウィンドウ背景切替
		SetTransActive("listBgNoneTab", false);
		// Switches to the tabbed background and ends any confirm or result icon lists, because
		// selection shows only the tab list.
		SetTransActive("listBgTab",  true);

		if (m_iconListSkill != null)			{ m_iconListSkill.EndScene();			m_iconListSkill = null; }
		if (m_iconListEquipConfirmW != null)	{ m_iconListEquipConfirmW.EndScene();	m_iconListEquipConfirmW = null; }
		if (m_iconListEquipConfirmP != null)	{ m_iconListEquipConfirmP.EndScene();	m_iconListEquipConfirmP = null; }

		SetPosY(m_go_List, UI_OFS_Y_LIST[1]);

		// 左ステータス非表示
		Earth.TopUI.Status.DispOffLeft();

		// 装備リストの生成
		m_equipTabList.SetupList(euiBuildupUtil.eSCENE_MODE.BRK_LIST, m_go_List, m_listFooter1UI, renderQueue + 100,
									OnTouchSelect, null, UpdateList, null);
		// The tab list receives footer1 and these callbacks: OnTouchSelect for taps and UpdateList
		// for list updates. The footer is then reparented under m_offset and laid out for
		// break-list mode.
		uiUtil.SetParent(m_listFooter1UI.gameObject, m_offset);
		m_listFooter1UI.SetDispObject( false, false, false, true );
		euiBuildupUtil.SetupObjDisp(m_listFooter1UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.BRK_LIST);
		euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.BRK_LIST);

		// Reopens the tab of the first item from the last confirmed selection, or the sword tab on
		// the first visit.
		m_equipTabList.SetupInitialPageEquip(m_lastSelectTab);
		euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.BRK_LIST, m_go_List.transform);
	}

	/// <summary>
	/// 解体確認画面へ移行する時のセットアップ
	/// </summary>
	private void SetupConfirm() {
		// isWeapon is taken from the current tab before any list is built, so GetSelectMax and
		// SetupConfirmList both follow the tab that was just confirmed.
		isWeapon = m_equipTabList.IsWeapon();

		// ウィンドウ背景切替
		SetTransActive("listBgNoneTab", true);
		SetTransActive("listBgTab", false);

		//ポジションずらす
		SetPosY(m_go_List, UI_OFS_Y_LIST[2]);
		Transform ofstransform = GetTransform("listStartOfs");
		// Without the cached list offset transform, the method stops here, before the footer and
		// the confirm list are set up.
		if (ofstransform == null)return;

		// 装備リストの生成
		uiUtil.SetParent(m_listFooter2UI.gameObject, m_offset);
		m_listFooter2UI.SetDispObject( false, false, false, false );
		euiBuildupUtil.SetupObjDisp(m_listFooter2UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.BRK_CONF);
		euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.BRK_CONF, m_go_List.transform);
		euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.BRK_CONF);

		// 素材をリストにセット
		if (isWeapon)
		{
			// The confirm list is created only when absent, so re-entering confirm from the
			// popup's back button keeps the list it already has.
			if (m_iconListEquipConfirmW == null)
			{
				m_iconListEquipConfirmW = nguiMng.instance.AddScene<euiEquipIconList>(renderQueue + 100);
				SetupConfirmList(m_iconListEquipConfirmW);
			}
		}
		else
		{
			if(m_iconListEquipConfirmP == null)
			{
				m_iconListEquipConfirmP = nguiMng.instance.AddScene<euiEquipIconList>(renderQueue + 100);
				SetupConfirmList(m_iconListEquipConfirmP);
			}
		}

		// フッター
		UpdateConfirmFooterData();
	}

	private void SetupConfirmList(euiEquipIconList list) {
		float size_x, size_y;
		// The list size and type come from the break-confirm layout. The category and sort scene
		// follow isWeapon, and the list's data source is m_SelectEquipInfo through
		// GetInfoEquipmentBreakList.
		euiBuildupUtil.SetupListSize(euiBuildupUtil.eSCENE_MODE.BRK_CONF, euiBuildupUtil.ListTypeEquip(isWeapon), out size_x, out size_y);
		list.m_category		= isWeapon
							? eEQUIPMENT_PART.WEAPON_SWORD
							: eEQUIPMENT_PART.PROTECTOR_HEAD;
		list.SetSortScene( isWeapon ? eSORTSCENE.WEAPON_LIST : eSORTSCENE.PROTECTOR_LIST );
		if (isWeapon)
			list.SetWeaponListRectInfo( 530, size_x, size_y );
		else
			list.SetProtectorListRectInfo( 530, size_x, size_y );
		list.m_getInfoListFunc = GetInfoEquipmentBreakList;
		list.SetLongPressEventInfo(null);
		list.StartScene();
		list.Disp();
	}

	/// <summary>
	/// 解体結果画面へ移行する時のセットアップ
	/// </summary>
	private void SetupResult() {
		// The result skill list reads m_GetSkillOrbList, which was last rebuilt on entering
		// confirm. It therefore shows the orbs gathered from the confirmed items before
		// ExecEquipBreak removed them. The confirm lists are ended after the skill list is set up.
		float size_x, size_y;
		// リストのポジション調節
		SetPosY(m_go_List, UI_OFS_Y_LIST[3]);

		// フッター
		uiUtil.SetParent(m_listFooter3UI.gameObject, m_offset);
		m_listFooter3UI.SetDispObject( false, false, false, false );
		euiBuildupUtil.SetupObjDisp(m_listFooter3UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.BRK_RES);
		euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.BRK_RES);
		euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.BRK_RES, m_go_List.transform);
		euiBuildupUtil.SetFooterButtonLabel(m_listFooter3UI.Trans, euiBuildupUtil.eSCENE_MODE.BRK_RES);
		euiBuildupUtil.SetFooterBtnPosition(m_listFooter3UI.Trans, euiBuildupUtil.eSCENE_MODE.BRK_RES);

		euiBuildupUtil.SetupListSize(euiBuildupUtil.eSCENE_MODE.BRK_RES, euiBuildupUtil.ListTypeEquip(false), out size_x, out size_y);
		m_iconListSkill = nguiMng.instance.AddScene<euiSkillIconList>(renderQueue + 100);
		m_iconListSkill.SetListRectInfo( 530, size_x, size_y );
		m_iconListSkill.m_getInfoListFunc	= GetInfoSkilOrbList;
		m_iconListSkill.SetLongPressEventInfo(null);
		m_iconListSkill.StartScene();
		m_iconListSkill.Disp();

		if (m_iconListEquipConfirmW != null) { m_iconListEquipConfirmW.EndScene(); m_iconListEquipConfirmW = null; }
		if (m_iconListEquipConfirmP != null) { m_iconListEquipConfirmP.EndScene(); m_iconListEquipConfirmP = null; }
	}

	/// <summary>
	/// 解体確認用ポップアップウィンドウのセットアップ
	/// </summary>
	/// <param name="obj"></param>
	private void SetupPopupUI( GameObject obj ) {
		// Called back by the popup once its prefab exists. Caching here is what makes the popup
		// keys from Awake resolvable.
		CacheTransform(obj, m_cacheTransformList);

		SetTransActive("popupHaveOver",			false);
		SetTransActive("popupBackBtnDisable",	false);
		SetMsg("popupConfirmText1", "SYS_BREAK_WARNING1");
		SetMsg("popupConfirmText2", "SYS_BREAK_WARNING2");
		int selectCount = m_SelectEquipInfo.Count;
		// The selection count is inserted under "num" before popupConfirmText3 is set, so that
		// message can include it.
		msgMng.instance.InsertMsg("num", selectCount);
		SetMsg("popupConfirmText3", "SYS_BREAK_WARNING3");
		SetTransActive("popupBreakBtnLabel",	true);
		SetMsg("popupBreakBtnLabel",	"SYS_BTN_BREAK2");
		SetTransActive("popupBreakBtn",			true);
		SetTransActive("popupBackBtn",			true);

		Transform back			= GetTransform("popupBackBtn");
		Transform exec			= GetTransform("popupBreakBtn");
		Transform caution		= GetTransform("popupImgCaution");
		Transform warning1		= GetTransform("popupConfirmText1");
		Transform warning2		= GetTransform("popupConfirmText2");
		Transform warning3		= GetTransform("popupConfirmText3");
		Transform window		= GetTransform("popupWin");
		Transform windowIn		= GetTransform("popupWinIn");

		float back_pos;
		float exec_pos;
		float caution_pos;
		float warning2_pos;
		float win;
		float winIn;
		int win_h;
		int winIn_h;
		bool warning;

		// There are two fixed layouts. If any selected item triggers the warning check, the window
		// is taller (858 instead of 592), the buttons sit lower (-148 instead of -18) and warning
		// texts 1 and 2 are shown; otherwise those texts are hidden.
		if( CheckBreakWarning() ) {
			back_pos	= -148;
			exec_pos	= -148;
			caution_pos	= -30;
			warning2_pos= -8 ;
			win			= 42 ;
			winIn		= 16 ;
			winIn_h		= 704;
			win_h		= 858;
			warning		= true;
		} else {
			back_pos	= -18;
			exec_pos	= -18;
			caution_pos	= 72;
			warning2_pos= 94 ;
			win			= 108;
			winIn		= 82 ;
			winIn_h		= 440;
			win_h		= 592;
			warning		= false;
		}

		uiUtil.SetLocalPositionY(back, back_pos);
		uiUtil.SetLocalPositionY(exec, exec_pos);
		uiUtil.SetLocalPositionY(caution, caution_pos);
		uiUtil.SetLocalPositionY(warning3, warning2_pos);
		uiUtil.SetLocalPositionY(window, win);
		uiUtil.SetLocalPositionY(windowIn, winIn);
		uiUtil.SetSpriteHeight(window, win_h);
		uiUtil.SetSpriteHeight(windowIn, winIn_h);

		uiUtil.SetActive(warning1, warning);
		uiUtil.SetActive(warning2, warning);
	}

	public override void OnFallThroughPress(bool isDown) {
	}

	/////////////////////////////////////////////////////////
	// 戻るボタン
	/////////////////////////////////////////////////////////
	void OnTouchBack(GameObject obj) {
		// Ignored while the screen is not playing. Select and result close the screen; confirm
		// returns to select; the popup state closes the popup and returns to confirm. STATE.MAX
		// means that no state change happens.
		bool	is_popup_sound	= false;
		if( !IsPlay() )
			return;
		
		STATE	state			= STATE.MAX;
		switch( m_state ) {
		case STATE.EQUIP_BREAK_SELECT:
			isEndScene = true;
			break;
		case STATE.EQUIP_BREAK_CONFIRM:
			state	= STATE.EQUIP_BREAK_SELECT;
			break;
		case STATE.EQUIP_BREAK_RESULT:
			isEndScene = true;
			break;
		case STATE.EQUIP_BUILDUP_POPUP_WARNING:
			state			= STATE.EQUIP_BREAK_CONFIRM;
			is_popup_sound	= true;
			break;
		default:
			break;
		}

		if( is_popup_sound ) {
			euiEquipmentBreakPopup uiPopup = nguiMng.instance.GetScene<euiEquipmentBreakPopup>();
			if( uiPopup != null )
				uiPopup.UICloseStart( false );
		}

		// When a close was requested, no new state is set up. The close itself happens on the next
		// UpdateProc.
		if( isEndScene == false && state != STATE.MAX ) {
			ChangeState(state);
		}
	}
	/////////////////////////////////////////////////////////
	// 装備タップ
	/////////////////////////////////////////////////////////
	void OnTouchSelect(euiIconItem eui) {
		// Rejects items equipped by a character, used for looks, marked as favorite, or holding no
		// orbs. These are the same tests DarkDispInCB uses, so dimmed icons cannot be picked.
		if (eui == null) return;
		infoEquipmentUnique info = eui.GetInfoEquip;
		int charaNo = 0;
		if (eui.GetEquipCharacter(out charaNo) != null) return;
		if (eui.GetEquipCharacterLooks() != null) return;
		if (info == null || info.favorite > 0) return;

		if (GetSkillOrbCountEquipInfo(info) <= 0)
			return;

		// カーソルSelect選択
		bool apply = true;
		// A non-negative cursorSelect means the icon is already selected, so the tap passes
		// through even at the cap. For example, with 8 items selected, tapping an unselected item
		// returns here, while tapping a selected one is still passed on.
		if(eui.dispSetting.cursorSelect >= 0 )		apply = false;
		if( apply ) {
			if( m_equipTabList.CurrentEquipList().iconSelectCount >= GetSelectMax() ) {
				apply = false;
				return;
			}
		}
		m_equipTabList.CurrentEquipList().OnTouchIconCursorSelect(info);

		// フッター情報更新
		UpdateSelectFooterData();
		UpdateMaterialListDark();
	}

	/////////////////////////////////////////////////////////
	// 選択決定タップ
	/////////////////////////////////////////////////////////
	void OnTouchSelectFix( GameObject obj ) {
		// Needs at least one selection. The list is fetched from the tab list once, and later
		// states use this stored copy instead of the tab list.
		if( m_equipTabList.CurrentEquipList().iconSelectCount <= 0 )
			return;

		m_SelectEquipInfo	= m_equipTabList.CurrentEquipList().GetSelectInfoList();
		m_lastSelectTab		= m_SelectEquipInfo[0].uniquePart;
		ChangeState(STATE.EQUIP_BREAK_CONFIRM);
	}
	/////////////////////////////////////////////////////////
	// 素材選択確定タップ
	/////////////////////////////////////////////////////////
	void OnTouchBreak(GameObject obj) {
		// ChangeState calls UpdateProc right away, and UpdateProc opens the popup in this state.
		ChangeState(STATE.EQUIP_BUILDUP_POPUP_WARNING);
	}
	/////////////////////////////////////////////////////////
	// ポップアップ解体タップ
	/////////////////////////////////////////////////////////
	void OnTouchBreakPopup(GameObject obj) {
		// The break runs before the state change. SetupResult then shows the orbs gathered at
		// confirm, and only after that is the popup closed.
		ExecEquipBreak();
		ChangeState(STATE.EQUIP_BREAK_RESULT);
		euiEquipmentBreakPopup uiPopup = nguiMng.instance.GetScene<euiEquipmentBreakPopup>();
		if( uiPopup != null )
			uiPopup.UICloseStart( false );
	}
	/////////////////////////////////////////////////////////
	// 解体結果表示からそのまま続けて素材交換
	/////////////////////////////////////////////////////////
	void OnTouchContinueBreak(GameObject obj) {
		// Clears the selection and reloads the item list, so broken items disappear. The dimming
		// pass is deferred until that reload finishes.
		if (m_equipTabList.CurrentEquipList() != null)
		{
			m_equipTabList.CurrentEquipList().ResetCursorSelect();
			m_equipTabList.CurrentEquipList().StartUpdateItemList(() =>{UpdateMaterialListDark();});
		}
		UpdateSelectFooterData();
		ChangeState(STATE.EQUIP_BREAK_SELECT);
	}

	/////////////////////////////////////////////////////////
	// 選択解除
	/////////////////////////////////////////////////////////
	void OnTouchSelectClear(GameObject obj) {
		// Clears the footer's selection and the tab list's selection, then refreshes the counts
		// and dimming so icons that were capped become selectable again.
		m_listFooter1UI.OnTouchSelectClear(obj);
		if (m_equipTabList.CurrentEquipList() != null)
		{
			m_equipTabList.CurrentEquipList().ResetCursorSelect();
		}
		UpdateSelectFooterData();
		UpdateMaterialListDark();
	}

	/// <summary>
	/// 状態遷移
	/// </summary>
	/// <param name="state"></param>
	private void ChangeState(STATE state) {
		// m_state is assigned before setup, so the Setup methods and GetSkillOrbCount already see
		// the new state. Refresh then switches the footers to match.
		m_state = state;

		switch (state)
		{
		case STATE.EQUIP_BREAK_SELECT:
			SetupSelectEquip();
			break;
		case STATE.EQUIP_BREAK_CONFIRM:
			SetupConfirm();
			break;
		case STATE.EQUIP_BREAK_RESULT:
			SetupResult();
			break;
		case STATE.EQUIP_BUILDUP_POPUP_WARNING:
			// 特に何もやらない
			break;
		}

		UpdateProc();	// UI更新
		Refresh();
	}

	private int GetSelectMax() {
		return isWeapon ? SelectMaxWeapon : SelectMaxProtector;
	}

	/// <summary>
	/// フッター情報の更新
	/// </summary>
	private void UpdateSelectFooterData() {
		// The decision button is enabled only when at least one item is selected and the selection
		// holds at least one orb. The clear button's label shows the selected count out of
		// GetSelectMax().
		m_listFooter1UI.UpdateMsgNumSelect();

		int skillOrbCount = GetSkillOrbCount();
		int equipSelectCount = m_equipTabList.CurrentEquipList() != null ? m_equipTabList.CurrentEquipList().iconSelectCount : 0;
		euiBuildupUtil.SetHeaderButtonLabel(m_go_ButtonClear.transform, equipSelectCount, GetSelectMax());
		if (m_listFooter1UI.m_btnDecision != null)
		{
			euiBaseCommon.SetButtonValid(m_listFooter1UI.m_btnDecision.transform, euiButton.eType.LightGreen, (equipSelectCount > 0) && (skillOrbCount > 0), true);
		}
	}

	/// <summary>
	/// フッター情報の更新
	/// </summary>
	private void UpdateConfirmFooterData() {
		int skillOrbCount = GetSkillOrbCount();
		euiBuildupUtil.SetBreakSkillOrbNum(m_listFooter2UI.Trans, skillOrbCount);

	}

	/// <summary>
	/// 装備の合計所持数
	/// </summary>
	/// <returns></returns>
	private int GetEquipmentHaveNum() {
		// Walks every part value below PROTECTOR_MAX. At WEAPON_SWORD it adds the full weapon
		// list; at each other part it adds that part's protectors. Null lists count as zero.
		int haveCount = 0;
		for (eEQUIPMENT_PART part = 0; part < eEQUIPMENT_PART.PROTECTOR_MAX; part++)
		{
			List<infoEquipmentUnique> list =
					part == eEQUIPMENT_PART.WEAPON_SWORD ? dbUser.instance.GetEquipmentWeapons(null, null) :
														   dbUser.instance.GetEquipmentProtectors(null, part, null);
			if (list != null)
			{
				haveCount += list.Count;
			}
		}
		return haveCount;
	}

	/// <summary>
	/// 素材の合計所持数
	/// </summary>
	/// <returns></returns>
	private int GetSkillOrbHaveNum() {
		// Adds up the owned orbs in each category from SUPPORT up to MAX; null lists count as
		// zero.
		int haveCount = 0;
		for (eSKILL_CATEGORY category = eSKILL_CATEGORY.SUPPORT; category < eSKILL_CATEGORY.MAX; category++)
		{
			List<infoSkillOrb> list = dbUser.instance.GetSkillOrbs(null, category, null, null);
			if (list != null)
			{
				haveCount += list.Count;
			}
		}
		return haveCount;
	}

	/// <summary>
	/// リスト更新
	/// </summary>
	void UpdateList() {
		// Update callback of the tab list: it refreshes the dimming, then the footer.
		UpdateMaterialListDark();
		UpdateSelectFooterData();
	}

	/// <summary>
	/// 素材リスト暗く表示用チェック
	/// </summary>
	void UpdateMaterialListDark() {
		// isMax is reset first, so it stays false when there is no current list. The callback is
		// installed for icons shown later and is also applied to the icons already on screen.
		isMax = false;
		euiEquipIconList list = m_equipTabList.CurrentEquipList();
		if (list == null) return;

		isMax = list.iconSelectCount >= GetSelectMax();
		list.SetDsipInCB(DarkDispInCB);
		list.ActionToAllDispIcon(DarkDispInCB);
		UpdateSelectFooterData();
	}

	void DarkDispInCB( euiIconItem icon, int index ) {
		// An icon is forced dim when it is equipped, used for looks, marked as favorite, or holds
		// no orbs, or when it is unselected while the cap is reached. The icon panel is redrawn
		// only when the flag changes.
		bool is_fade_forced = false;

		if (icon == null) return;
		infoEquipmentUnique info = icon.GetInfoEquip;
		if (info == null) return;
		if (!is_fade_forced) { int charaNo = 0; is_fade_forced = icon.GetEquipCharacter(out charaNo) != null; }
		if (!is_fade_forced) is_fade_forced = icon.GetEquipCharacterLooks() != null;
		if (!is_fade_forced) is_fade_forced = info.favorite > 0;
		if (!is_fade_forced) is_fade_forced = (GetSkillOrbCountEquipInfo(info) <= 0);
		if (!is_fade_forced) {
			is_fade_forced = (icon.dispSetting.cursorSelect < 0 && isMax);
		}
		if (icon.dispSetting.fadeForced != is_fade_forced) {
			icon.dispSetting.fadeForced = is_fade_forced;
			icon.UpdateIconPanel();
		}
	}

	/// <summary>
	/// 確認選択アイテムのポジション返却
	/// </summary>
	private Vector3 ConfirmPanelPos( Vector3 vec, int no, bool is_weapon, infoEquipmentUnique oldinfo ) {
		// For weapons, the first item sits at y -115 and each later item sits one h below vec.y,
		// or h minus 50 when it has 3 or fewer skill slots; a null item counts as 6 slots. For
		// example, with vec.y -115 and 2 slots, y = -115 - 265 + 50 = -330. Protectors use two
		// columns: no 3 gives x = 500 - 250 = 250 and y = -(3/2)*265 - 115 = -380.
		Vector3 return_pos = Vector3.zero;

		float w = 500;
		float h = 265;
		if ( is_weapon ) {
			int skill_slot_num = m_equipTabList.CurrentEquipList().GetSkillSlotNum(oldinfo);
			if (oldinfo == null) skill_slot_num = 6;
			return_pos.x = 0;
			if ( no > 0 ) {
				if (skill_slot_num > 3) return_pos.y = vec.y - h;
				else return_pos.y = vec.y - h + 50;
			} else
				return_pos.y = -115;
		} else {
			return_pos.x = ((no % 2) * w - w / 2);
			return_pos.y = -1 * (no / 2) * h;
			return_pos.y -= 115;
		}

		return return_pos;
	}

	/// <summary>
	/// Clears m_GetSkillOrbList and refills it while counting. In confirm it uses the stored
	/// selection; otherwise it uses the current tab list's selection, and it returns 0 when neither
	/// exists.
	/// </summary>
	private	int			GetSkillOrbCount() {
		int ret = 0;
		m_GetSkillOrbList.Clear();
		euiEquipIconList list = m_equipTabList.CurrentEquipList();
		List<infoEquipmentUnique> selectInfoList = null;
		if (list != null) selectInfoList = list.GetSelectInfoList();
		if (m_state == STATE.EQUIP_BREAK_CONFIRM) selectInfoList = GetInfoEquipmentBreakList();

		if (selectInfoList != null)
		{
			foreach (infoEquipmentUnique info in selectInfoList)
			{
				ret += GetSkillOrbCountEquipInfo(info);
			}
		}
		return ret;
	}

	/// <summary>
	/// Counts slots whose category is not EMPTY and whose id is nonzero. A slot still counts when
	/// the orb lookup returns null, but only orbs that are found are appended to m_GetSkillOrbList.
	/// skillOrbIds is indexed by the length of skillOrbCategorys.
	/// </summary>
	private	int			GetSkillOrbCountEquipInfo(infoEquipmentUnique info) {
		if (info == null) return 0;

		int size = info.skillOrbCategorys.Length;
		int cnt = 0;
		for (int i = 0; i < size; i++)
		{
			if (info.skillOrbCategorys[i] == eSKILL_CATEGORY.EMPTY) continue;
			if (info.skillOrbIds[i] == 0) continue;
			infoSkillOrb skillOrb = dbUser.instance.GetSkillOrb((string)null, info.skillOrbCategorys[i], info.skillOrbIds[i]);
			if (skillOrb != null) m_GetSkillOrbList.Add(skillOrb);
			cnt++;
		}
		return cnt;
	}

	/////////////////////////////////////////////////////////
	// 解体する装備リストの取得
	/////////////////////////////////////////////////////////
	private List<infoEquipmentUnique> GetInfoEquipmentBreakList() {
		// Returns the stored selection itself; it is null before the first OnTouchSelectFix.
		return m_SelectEquipInfo;
	}

	// リストに渡す取得処理
	private	List<infoSkillOrb>	GetInfoSkilOrbList() {
		return m_GetSkillOrbList;
	}

	/////////////////////////////////////////////////////////
	// 武装解体に必要なチェック
	/////////////////////////////////////////////////////////
	private bool CheckBreakWarning() {
		// An empty or missing selection gives false. Otherwise the loop stops at the first item
		// that triggers the warning.
		bool is_warning = false;
		if (m_SelectEquipInfo == null || m_SelectEquipInfo.Count <= 0) return false;

		List<infoEquipmentUnique> idList = m_SelectEquipInfo;
		foreach (var equipInfo in idList)
		{
			is_warning |= CheckBreakWarning(equipInfo);
			if (is_warning) break;
		}
		return is_warning;
	}

	public bool AddCheck(infoEquipmentUnique info) {
		bool ret = false;
		// True when the item holds at least one orb. As a side effect, any orbs it holds are
		// appended to m_GetSkillOrbList.
		if (GetSkillOrbCountEquipInfo(info) > 0) ret = true;

		return ret;
	}

	private bool CheckBreakWarning(infoEquipmentUnique infoEquip) {
		// The check for a single item is delegated to CheckWarnigEquip with a fixed set of flags.
		return euiBaseCommon.CheckWarnigEquip( infoEquip, true, true, false, false, false );
	}

	/////////////////////////////////////////////////////////
	// 武装解体実行
	/////////////////////////////////////////////////////////
	private void ExecEquipBreak() {
		// サウンド再生
		SoundMng.instance.PlaySE("HOME_BUNKAI_EQUIP", -1f, -1f);
		// A break request is sent for every selected item first; then each item's local record is
		// deleted, weapons by id and protectors by part and id. Null entries are skipped in both
		// passes.
		List<infoEquipmentUnique> idList = m_SelectEquipInfo;
		foreach (var equipInfo in idList)
		{
			if (equipInfo == null) continue;
			//API投げる
			SessionMng.instance.EquipmentBreakup(null, equipInfo.uniquePart, equipInfo.uniqueId);
		}
		foreach (var equipInfo in idList)
		{
			if (equipInfo == null) continue;
			//武装削除
			if (equipInfo.isWeapon) {
				dbUser.instance.DelEquipmentWeapon((string)null, equipInfo.uniqueId);
			} else {
				dbUser.instance.DelEquipmentProtector(null, equipInfo.uniquePart, equipInfo.uniqueId);
			}
		}
	}
}
