/*
 * Drives the equipment upgrade screen: the player picks a base weapon or armor piece, fills up to
 * eight material slots, reviews the projected exp, level, stat and gold cost, then commits. The
 * current STATE decides what is visible: Refresh_UI reads that state's row of dispData and passes
 * each flag to one of the seven display callbacks that PreLoad registers. Committing runs
 * ExecBuildup, which either sends a server request or, while a tutorial flag is unset, applies the
 * result locally, and then merges skills, deducts gold and deletes the materials. Coroutines then
 * play the result animation, the exp gauge one level at a time, level-up effects and any skill
 * level-up popups. The euiEquipmentBuildupPopup sub-scene calls back into this class for its
 * buttons and for its prefab layout.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// 武具強化メイン画面制御クラス.
///	以下のクラス、関連クラスを使用しています.
///		euiEquipmentBuildup			  :	素材選択画面
///     euiEquipmentBuildupPopup      :	確認、終了ダイアログ
///     euiEquipIconList              :	素材選択アイコンリスト
/// </summary>
public class euiEquipmentBuildup : euiBaseCommon
{
	/// <summary>
	/// Holds one side (before or after) of an upgrade and is filled by CreateBuildupParam. min_exp
	/// and max_exp are the cumulative exp thresholds of the level and the next level, exp is
	/// progress measured from min_exp, buildup is the level, param is the attack or defense at that
	/// level, and maxlv records whether the after level was clamped to the upgrade limit.
	/// CreateBuildupParam writes the same maxlv into both sides.
	/// </summary>
	public class buildupParam
	{
		public int min_exp;
		public int max_exp;
		/// <summary>
		/// Relative to min_exp, not the equipment's cumulative exp; for example, a cumulative 130
		/// in a level that starts at 100 is stored as 30.
		/// </summary>
		public int exp;
		public int buildup;
		public int param;			// 武具パラメータ
		public bool maxlv;			// レベルMAX
	}

	/// <summary>
	/// Indices into m_buildupParam; MAX sizes that array to two entries.
	/// </summary>
	enum BUILDUP_PARAM
	{
		BEFOR = 0,
		AFTER,
		MAX,
	}

	// 武具強化素材の最大スロット数
	private const int selectMax = 8;

	/// <summary>
	/// Passed to GetBuildupEquipExp2 in CalcBuildupExpAll when summed material exp is turned into
	/// points. The server's result tier is applied later and separately, in the CBCommData_Buildup
	/// callbacks.
	/// </summary>
	private const float success_factor = 1f;

	// AssetBundle名の定義
	private const string AB_ALCHEMY_UI = "Alchemy_UI";
	private const string AB_ALCHEMY_ITEM_LIST = "Alchemy_Itemlist";
	private const string AB_ALCHEMY_CONFIRM = "Alchemy_Weapon_Train4";
	private const string AB_ALCHEMY_POPUP_COMP = "Alchemy_SkillUp_direction_UI3";
	private const string AB_ALCHEMY_POPUP = "Alchemy_Popup2";
	private const string AB_LVUP_EFFECT = "Plus1UP";
	private const string AB_SKILL_LVUP_EFFECT = "SkillLvUP";
	private const string AB_GOLD_FAIL = "Alchemy_Gold_Fail";
	private const string AB_BUTTON_CLEAR = "Alchemy_Btn_Reset";
	private const string AB_ALCHEMY_SELECT_LABEL = "Alchemy_Selected_Label";
	private const string AB_ALCHEMY_SUCCESS = "Alchemy_Comment_Success";
	private const string AB_ALCHEMY_ITEM_RING = "Alchemy_ItemRing_UI";
	private const string AB_ALCHEMY_COMBINE = "ef_Item_Combine";

	/// <summary>
	/// Every bundle named here is registered in PreLoad and instantiated in Load, and
	/// SetupObjectProc dispatches on the instantiated object's name, so that name must equal the
	/// constant. The popup bundles and AB_ALCHEMY_SUCCESS are absent; their cached paths are
	/// resolved in SetupPopupUI when the popup scene hands over its prefabs.
	/// </summary>
	private string[] AB_LIST = new string[] {
		AB_ALCHEMY_UI,
		AB_ALCHEMY_ITEM_LIST,
		AB_ALCHEMY_CONFIRM,
		AB_LVUP_EFFECT,
		AB_SKILL_LVUP_EFFECT,
		AB_GOLD_FAIL,
		AB_BUTTON_CLEAR,
		AB_ALCHEMY_SELECT_LABEL,
		AB_ALCHEMY_ITEM_RING,
		AB_ALCHEMY_COMBINE,
	};

	/// <summary>
	/// Sprites registered in PreLoad and loaded again through Instances in Load; Setup puts the
	/// first one on the title icon.
	/// </summary>
	private string[] AB_SPRITE_LIST = new string[] {
		"pro_signboard01",
		"itemicon_weapon_01",
		"itemicon_weapon_02",
		"itemicon_weapon_03",
		"itemicon_weapon_04",
		"itemicon_weapon_05",
		"itemicon_weapon_06",
		"itemicon_weapon_07",
		"itemicon_weapon_08",
		"itemicon_weapon_09",
		"itemicon_weapon_10",
		"itemicon_weapon_11",
		"itemicon_weapon_12",
	};

	// Hierarchy パス定義
	private const string HIERARCKY_WIN = "Alchemy_UI_Offset/Background";
	private const string HIERARCKY_IN_WIN = "Nonetab_Offset/Background_Main";
	private const string HIERARCKY_IN_WIN_TAB = "Tab_Offset/Common_Obj/Background_Obj/Background_Main";

	// AssetBundleオブジェクトの表示オフセット、サイズ定義
	private const float LIST_START_OFS_Y_BG = 0f;
	private const float LIST_START_OFS_Y = 120f;
	/// <summary>
	/// Added to the top UI height to size the main window in SetupObjectProc_UI, and also passed to
	/// StartDollyCamera in StartBuildup.
	/// </summary>
	private const float LIST_END_OFS_Y = 20f;
	private const float LIST_END_OFS_Y_IN = 0f;
	private const float LIST_END_OFS_Y_IN_TAB = 90f;
	private const int LIST_INSIDE_SIZE_OFS = 0;
	private const float LIST_TOP_Y1_W = 160f;
	private const float LIST_TOP_Y1_P = 240f;
	private const float LIST_TOP_Y2 = 190f;
	private const float LIST_TOP_Y3 = 100f;
	private const float LIST_BOTTOM_Y1_W = 190f;
	private const float LIST_BOTTOM_Y1_P = 190f;
	private const float LIST_BOTTOM_Y2 = 120f;
	private const float LIST_BOTTOM_Y3 = 200f;

	// メッセージ label id
	private const string MSG_LABEL_ERROR_GOLD = "SYS_SKL_SET_ERROR1";

	// UI Disp Off Data. 以下構成定義とあわせてください.
	//		0		:	タイトルバー
	//		1		:	基礎武器リストとフッター
	//		2		:	背景リスト
	//		3		:	素材選択リスト(Footer)
	//		4		:	素材選択リスト
	//		5		:	基礎武器、素材選択確認(Footer)
	//		6		:	ポップアップ
	private dispCtrlData[] dispData = new dispCtrlData[] {
		new dispCtrlData() { ui = true, baseEquip = true, listBg = true },
		new dispCtrlData() { ui = true, buildupConfirm = true },
		new dispCtrlData() { ui = true, listBg = true, footer2 = true, selectEquip = true },
		new dispCtrlData() { ui = true, buildupConfirm = true, popup = true},	// WARNING
		new dispCtrlData() { ui = true, buildupConfirm = true, popup = true},	// COMP
		new dispCtrlData() { ui = true, buildupConfirm = true, popup = true},	// ERROR1
		new dispCtrlData() { ui = true, baseEquip = true, listBg = true, popup = true},	// ERROR2
		new dispCtrlData() { ui = true, baseEquip = true, listBg = true, popup = true},	// ERROR3
		new dispCtrlData() { ui = true, buildupConfirm = true, popup = true},	// WARNING2
	};

	/// <summary>
	/// One row of dispData: the visibility of each screen part for one state. Refresh_UI indexes
	/// dispData by (int)m_state and passes the fields, in declaration order, to setDispCBList slots
	/// 0 to 6. This means the rows must follow STATE order. For example, row 2 (MAT_SELECT) turns
	/// on ui, listBg, footer2 and selectEquip.
	/// </summary>
	private class dispCtrlData
	{
		public bool ui = false;					// タイトルバー
		public bool baseEquip = false;			// 基礎武具リスト
		public bool listBg = false;				// 背景
		public bool footer2 = false;			// 素材選択フッター
		public bool selectEquip = false;		// 素材選択武具リスト
		public bool buildupConfirm = false;		// 強化確認
		public bool popup = false;				// ポップアップ
	}

	/// <summary>
	/// Name, bundle and hierarchy path entries built in Awake. CacheTransform receives the list
	/// when each bundle object is set up and when popup prefabs arrive, and later lookups such as
	/// GetTransform, SetMsg and SetTransActive address nodes by the entry's first string.
	/// </summary>
	private List<cacheTransform> m_cacheTransformList = null;

	/// <summary>
	/// The order matters. UpdateProc treats every value from POPUP_WARNING through POPUP_WARNING2
	/// as the buildup popup, and Refresh_UI hides the gold-fail overlay for values below
	/// MAT_CONFIRM. POPUP_COMP_SKILL sits after that range, so the buildup popup is not reopened
	/// while skill popups are shown.
	/// </summary>
	public enum STATE {
		EQUIP_BUILDUP_BASE_SELECT = 0,			// 基礎武器、防具選択
		EQUIP_BUILDUP_MAT_CONFIRM,				// 素材武器、防具選択確認
		EQUIP_BUILDUP_MAT_SELECT,				// 素材武器、防具選択
		EQUIP_BUILDUP_POPUP_WARNING,			// 警告ダイアログ
		EQUIP_BUILDUP_POPUP_COMP,				// 強化終了(レベルアップ)ダイアログ
		EQUIP_BUILDUP_POPUP_ERROR_TEXT1,		// 所持金不足エラーダイアログ
		EQUIP_BUILDUP_POPUP_ERROR_TEXT2,		// 強化武器最大エラーダイアログ
		EQUIP_BUILDUP_POPUP_ERROR_TEXT3,		// 素材スキルロックダイアログ
		EQUIP_BUILDUP_POPUP_WARNING2,			// 強化上限到達警告ダイアログ
		EQUIP_BUILDUP_POPUP_COMP_SKILL,			// スキルレベルアップ結果ダイアログ
		MAX,
	}

	/// <summary>
	/// Assigned in this class only through ChangeState. Handlers change it first and then call
	/// Refresh or a Setup method, so that visibility follows the new state.
	/// </summary>
	public STATE m_state;
	/// <summary>
	/// Cleared by StartBuildup while the result animation plays and set again by that animation's
	/// finish delegate. While it is false, UpdateProc neither opens the popup nor starts the gauge.
	/// </summary>
	private bool changePopupState = true;
	/// <summary>
	/// Set by the back button on base selection and by the popup's return buttons. UpdateProc
	/// consumes it on the next frame by closing this UI and reopening the base menu.
	/// </summary>
	bool isEndScene = false;
	/// <summary>
	/// DsipPopup compares it with the requested visibility and acts only when the two differ.
	/// SetupObjectProc_PopupUI resets it to false.
	/// </summary>
	bool m_popupOpen = false;

	/// <summary>
	/// The base equipment chosen in OnTouchEquip. After a commit, AddExp in the buildup callbacks
	/// changes its exp in place, so from then on it holds post-upgrade values.
	/// </summary>
	private infoEquipmentUnique m_SelectEquipmentUnique = null;
	/// <summary>
	/// A snapshot made by CopyEquipInfo each time the confirm screen is built. The result popup's
	/// panel shows it, and UpdatePanel overwrites its buildup with the level the gauge has reached.
	/// </summary>
	private infoEquipmentUnique m_BufBuildupBeforEquipment = null;
	/// <summary>
	/// The summed per-material exp before conversion, filled by ExecBuildup. The buildup callbacks
	/// multiply it by the result's success factor.
	/// </summary>
	private float m_BuildupExp = 0.0f;
	/// <summary>
	/// One flag per skill slot, set by BuildupSkill and read by ResultDispEvent. Load allocates it
	/// to GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX entries and RemoveProc drops it.
	/// </summary>
	private bool[] m_BuildupSkillLevelup = null;
	private buildupParam[] m_buildupParam = new buildupParam[(int)BUILDUP_PARAM.MAX];
	/// <summary>
	/// Copies of the base item's first two skills taken before BuildupSkill adds exp. The skill
	/// popup uses them as the "before" side; weapons use slot 0 only and armor uses slots 0 and 1.
	/// </summary>
	private infoSkillOrb[] m_BuildupSkillBefor = new infoSkillOrb[2];
	/// <summary>
	/// The level the popup gauge currently shows. It starts at the before level and is raised by
	/// one for each level-up step, or set straight to the final level on skip.
	/// </summary>
	private int m_gaugeAnimNowLevel = 0;
	/// <summary>
	/// Ensures the result gauge coroutine is started once per completion popup;
	/// InitBuildupExpGaugeAnim resets it.
	/// </summary>
	private bool m_gaugeAnimFirst = false;
	/// <summary>
	/// The result tier, taken from the server response or fixed to NORMAL locally. It selects the
	/// success prefabs and the success factor used to scale exp.
	/// </summary>
	private eBUILD_RESULT buildResult = eBUILD_RESULT.MAX;

	/// <summary>
	/// Found once, in StartBuildup, by matching PlantID under the base manager, and then reused.
	/// RemoveProc sets isMoveUnlock on its animator controller.
	/// </summary>
	BaseObjectPlant targetPlantObject = null;

	// 演出直接制御用コルーチン参照
	private IEnumerator coroutineBuildup = null;
	/// <summary>
	/// A non-null handle means that coroutine is running. IsBuildupNow checks all four handles,
	/// each coroutine nulls its own handle when it ends, and RemoveProc stops whichever are still
	/// set.
	/// </summary>
	private IEnumerator coroutineLvupDisp = null;
	private IEnumerator coroutineResultDisp = null;
	private IEnumerator coroutineResultGauge = null;
	/// <summary>
	/// Any coroutines in this list are stopped and the list is cleared in RemoveProc.
	/// </summary>
	private List<IEnumerator> m_list_SetupCoroutine = new List<IEnumerator>();

	/// <summary>
	/// Set by a fall-through press and read by the result animation's touch delegate. The
	/// animation's init and finish callbacks clear it.
	/// </summary>
	private bool m_isTouch = false;
	/// <summary>
	/// Set by LvupSkip. While it is set, WaitTime ends early and the gauge jumps straight to the
	/// final level. SetupPopupUI clears it when the completion popup is built.
	/// </summary>
	private bool m_isSkip = false;
	/// <summary>
	/// True from the start of StartBuildup until ResultDispEvent finishes; only
	/// Tutorial_IsPlayBuildup reads it.
	/// </summary>
	private bool m_isPlayBuildup = false;

	// 複数選択状態か
	bool m_isMultiSelect = false;
	// 選択中のスロット
	int m_selectSlotNo = 0;
	// 武具IDリスト ＆ スロット
	public euiBuildupUtil.MultiSelectInfo<infoEquipmentUnique> m_multiSelectInfo = null;

	/// <summary>
	/// Supplies the shared alpha for the fading name and point labels on material icons; Setup
	/// creates it.
	/// </summary>
	private euiLadelFadeAnimControler m_pointFadeControler = null;

	/// <summary>
	/// Root objects of the instantiated bundles, captured by the SetupObjectProc_* helpers and
	/// toggled by the display callbacks.
	/// </summary>
	private GameObject m_go_UI = null;
	private GameObject m_go_List = null;
	private GameObject m_go_Confirm = null;
	/// <summary>
	/// A holder created on first use under confirmEquipPanelOfs at y -25; the base equipment panel
	/// is parented to it.
	/// </summary>
	private GameObject m_go_EquipPanelOfs = null;
	private GameObject m_go_PopupEquipPanelOfs = null;

	/// <summary>
	/// The tabbed base-equipment list; IsWeapon on it decides which title text and material list
	/// apply.
	/// </summary>
	private euiBuildupUtil.EquipTabList m_equipTabList = null;
	/// <summary>
	/// Separate material lists for weapons and armor. SetupSelectMaterial rebuilds the one that
	/// matches m_SelectEquipmentUnique.isWeapon, and every handler picks the list by that same
	/// test.
	/// </summary>
	private euiEquipIconList m_iconListEquipMultiSelectW = null;
	private euiEquipIconList m_iconListEquipMultiSelectP = null;
	private euiIconItem m_EquipPanel = null;
	/// <summary>
	/// Footer 1 belongs to base selection, footer 2 to material selection and footer 3 to the
	/// confirm screen. Load creates each one only when its field is null, and RemoveProc unloads
	/// and nulls them.
	/// </summary>
	private euiItemListFotter m_listFooter1UI = null;
	private euiItemListFotter m_listFooter2UI = null;
	private euiItemListFotter m_listFooter3UI = null;
	private GameObject m_go_Popup = null;
	/// <summary>
	/// Created on first use and reused. One drives the confirm screen's projected gauge and the
	/// other the completion popup's animated gauge.
	/// </summary>
	private euiGaugeAnimator gaugeAnimConfirm = null;
	private euiGaugeAnimator gaugeAnimPopup = null;
	/// <summary>
	/// One icon per material slot, loaded in Load and parented under confirmMat1..8 by
	/// SetupConfirmMaterial.
	/// </summary>
	private euiBaseIconItem[] m_itemPanels = new euiBaseIconItem[selectMax];

	/// <summary>
	/// The success prefab and its effect, loaded in StartBuildup. They are kept between upgrades
	/// unless the next result needs a prefab with a different name.
	/// </summary>
	private nguiObject m_Result = null;
	private nguiObject m_Resultef = null;
	/// <summary>
	/// Effect handles. Each is passed back into the next Disp call through its Info, so repeated
	/// level-ups reuse it.
	/// </summary>
	private euiBaseObject m_ui_Lvup = null;
	private euiBaseObject m_ui_SkillLvup = null;

	private euiBaseGoldFail m_euiGoldFail = null;
	private GameObject m_go_GoldFail = null;
	private GameObject m_go_ButtonClear = null;
	private GameObject m_go_SelectLabel = null;

	/// <summary>
	/// Created in Setup with the three _Skill callbacks. It drives the skill level-up popups in
	/// ResultDispEvent and is finalized in RemoveProc.
	/// </summary>
	Earth.BaseUI.SkillBuildupPopup.Info m_SkillBuildupInfo = null;
	private GameObject m_go_ItemRing;
	private GameObject m_go_Combine;

	/// <summary>
	/// Seven callbacks registered in PreLoad. Slot i must match the i-th field of dispCtrlData,
	/// because Refresh_UI calls them in that order.
	/// </summary>
	public euiBaseCommon.setDispCB[] setDispCBList = new euiBaseCommon.setDispCB[7];

	/// <summary>
	/// Registers every UI node the class later addresses by name. Names built at run time, such as
	/// "confirmMat" + 1..8 and "takeOffMat" + 1..8, must each have an entry here, or the lookups
	/// return null and the related step is skipped.
	/// </summary>
	void Awake()
	{
		m_cacheTransformList = new List<euiBaseCommon.cacheTransform>();
		m_cacheTransformList.Add(CreateCacheTransformData("title", AB_ALCHEMY_UI, "Alchemy_UI_Offset/Title_Obj/Title_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("titleText", AB_ALCHEMY_UI, "Alchemy_UI_Offset/Info_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("titleIcon", AB_ALCHEMY_UI, "Alchemy_UI_Offset/Title_Obj/Shopicon"));
		m_cacheTransformList.Add(CreateCacheTransformData("listBgNoneTab", AB_ALCHEMY_ITEM_LIST, "Nonetab_Offset"));
		m_cacheTransformList.Add(CreateCacheTransformData("listBgTab", AB_ALCHEMY_ITEM_LIST, "Tab_Offset"));
		m_cacheTransformList.Add(CreateCacheTransformData("listHeaderFrame", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Weapon_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("listCommonAnimator", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Common_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("listWeaponTabBtn", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Common_Obj/Header_Obj/Tab1"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Common_Obj/Header_Obj/Tab2"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorAnimator", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Armor_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn1", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Armor_Obj/Subtabs/SubTab1"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn2", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Armor_Obj/Subtabs/SubTab2"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn3", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Armor_Obj/Subtabs/SubTab3"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn4", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Armor_Obj/Subtabs/SubTab4"));
		m_cacheTransformList.Add(CreateCacheTransformData("listProtectorTabBtn5", AB_ALCHEMY_ITEM_LIST, "Tab_Offset/Armor_Obj/Subtabs/SubTab5"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMatMultiSelectBtn", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Selected_Obj/Button_Reselect"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmBuildupPoint", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Point_Obj/Have_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmEquipPanelOfs", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmChangeParam", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Attack_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmChangeParamLabel", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Attack_Obj/Attack_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmChangeParamNow", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Attack_Obj/Now_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmChangeParamNext", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Attack_Obj/Next_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmChangeParamArrow", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Attack_Obj/Arrow"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmExpBar", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Exp_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmExpBarGauge1", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Exp_Obj/Bar1"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmExpBarGauge2", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Exp_Obj/Bar2"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmExpBarBg", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Exp_Obj/Background"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmExpBarFrame", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Exp_Obj/Frame"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmReqExp", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Exp_Obj/Exp_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmBuildMaxNum", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Max_Obj/Max_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmBuildup", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Strengthening_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmBuildupNext", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Strengthening_Obj/Plus_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmBuildupArrow", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Strengthening_Obj/Arrow"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat1", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box1"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat2", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box2"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat3", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box3"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat4", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box4"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat5", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box5"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat6", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box6"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat7", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box7"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmMat8", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box8"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmArrow", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Point_Obj_Back"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat1", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box1"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat2", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box2"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat3", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box3"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat4", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box4"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat5", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box5"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat6", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box6"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat7", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box7"));
		m_cacheTransformList.Add(CreateCacheTransformData("takeOffMat8", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box8"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmEquipPanelBgArm", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Background_Arm"));
		m_cacheTransformList.Add(CreateCacheTransformData("confirmEquipPanelBgWep", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Weapon_Obj/Background_Wep"));
		m_cacheTransformList.Add(CreateCacheTransformData("skillOfs", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/Skill_Up_Offset"));
		m_cacheTransformList.Add(CreateCacheTransformData("warningLabel", AB_ALCHEMY_CONFIRM, "Weapon_Train_Offset/None_Label"));
		// 強化ポップアップ
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildup", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildupTitle", AB_ALCHEMY_POPUP_COMP, "Offset/Title_Back/Title_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildupInfo", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Info_Set/label_Message"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildupInfoObj", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Info_Set"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupChangeParam", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Attack_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupChangeParamLabel", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Attack_Obj/Attack_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupChangeParamNow", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Attack_Obj/Now_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupChangeParamNext", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Attack_Obj/Next_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupChangeParamArrow", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Attack_Obj/Arrow"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupReqExp", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Exp_Obj/Exp_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildupChange", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Strengthening_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildupNext", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Strengthening_Obj/Plus_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildupArrow", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Strengthening_Obj/Arrow"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupExpBar", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Exp_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupExpBarGauge1", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Exp_Obj/Bar1"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupExpBarGauge2", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Exp_Obj/Bar2"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupExpBarBg", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Exp_Obj/Background"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupExpBarFrame", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Exp_Obj/Frame"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupPointInfo", AB_ALCHEMY_POPUP_COMP, "Offset/Point_Info"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupPointInfoLabel", AB_ALCHEMY_POPUP_COMP, "Offset/Point_Info/Point_Obj/Have_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupEquipPanelOfs", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupEquipPanelBgArm", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Background_Arm"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupEquipPanelBgWep", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Background_Wep"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBuildMaxNum", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Max_Obj/Max_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBtnContinue", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Button_ChangeSkill"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBtnFinish", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Button_Back"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBtnContinueChange", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Button_ChangeWeapon"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBtnContinueChangeLabel", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Button_ChangeWeapon/Ok_Label"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBtnNext", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Btn_Next"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupBtnSkip", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Btn_Skip"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupResChar", AB_ALCHEMY_POPUP_COMP, "Offset/Popup_TrainFinish/Info_Set/Chara_Img"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupDispOffObject", AB_ALCHEMY_POPUP_COMP, "Offset/Skill_Up_Offset"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupDispOffObjectWeaponName", AB_ALCHEMY_POPUP_COMP, "Offset/Weapon_Obj/Weapon_Icon"));
		// 強化ポップアップ警告
		m_cacheTransformList.Add(CreateCacheTransformData("popupWarning", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TextOnly"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupWarningText", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TrainConfirm/label_Message2"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupWarningBuildupBtn", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TrainConfirm/Button_Confirm"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupWarningReturnBtn", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TrainConfirm/Button_Back"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupText", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TextOnly"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupTextReturn", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TextOnly/Button_Back"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupTextTitle", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TextOnly/label_Title"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupTextInfo", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_TextOnly/label_Message"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupWarningBuildupLimit", AB_ALCHEMY_POPUP, "Alchemy_Popup_Offset/Popup_Warning"));
		m_cacheTransformList.Add(CreateCacheTransformData("popupSuccess", AB_ALCHEMY_SUCCESS, string.Empty));
	}

	/// <summary>
	/// Empties and drops the cached path list, the setup coroutine list and the slot info. The slot
	/// info is cleared through ClearInfoList before the reference is dropped.
	/// </summary>
	void OnDestroy()
	{
		if (m_cacheTransformList != null) {
			m_cacheTransformList.Clear();
			m_cacheTransformList = null;
		}

		if (m_list_SetupCoroutine != null) {
			m_list_SetupCoroutine.Clear();
			m_list_SetupCoroutine = null;
		}

		if (m_multiSelectInfo != null) {
			m_multiSelectInfo.ClearInfoList();
			m_multiSelectInfo = null;
		}
	}

	/// <summary>
	///  シーン制御ステート変更.
	/// </summary>
	/// <param name="set">Set.</param>
	public void ChangeState(STATE set)
	{
		// Only records the state. Visibility changes when the caller then runs Refresh, which
		// reads dispData for the new state.
		m_state = set;
	}

	/// <summary>素材情報参照プロパティ.</summary>
	/// <value>The fix select materials.</value>
	System.Collections.Generic.List<infoEquipmentUnique> FixSelectMaterials
	{
		get
		{
			// Null until Setup creates m_multiSelectInfo. Before then the setter below does
			// nothing, and callers such as GetSelectMatCount treat null as no materials.
			return m_multiSelectInfo != null ? m_multiSelectInfo.GetInfoList() : null;
		}
		set
		{
			if (m_multiSelectInfo != null) {
				m_multiSelectInfo.SetInfoList(value);
			}
		}
	}

	/// <summary>素材数取得.</summary>
	/// <returns>素材数.</returns>
	int GetSelectMatCount()
	{
		// A null list counts as zero materials, so IsSelectMaterial is false before Setup.
		return FixSelectMaterials == null ? 0 : FixSelectMaterials.Count;
	}

	/// <summary>素材が登録されているかの判定.</summary>
	/// <returns><c>true</c>, if select material was ised, <c>false</c> otherwise.</returns>
	bool IsSelectMaterial()
	{
		return GetSelectMatCount() > 0;
	}

	/// <summary>登録された素材を空にする.</summary>
	void FixSelectMaterialsClear()
	{
		// Has no null check. Callers either check FixSelectMaterials first or run after Setup has
		// created m_multiSelectInfo.
		m_multiSelectInfo.ClearInfoList();
	}

	public bool IsBuildupNow()
	{
		// Touch handlers use this to ignore input. coroutineBuildup is cleared only by the result
		// animation's finish delegate, so this stays true from the commit until the animation
		// hands back control.
		return (coroutineBuildup != null) || (coroutineLvupDisp != null) || (coroutineResultDisp != null) || (coroutineResultGauge != null);
	}

	/// <summary>
	/// 武具強化プリロード.
	/// </summary>
	protected override void PreLoad()
	{
		// Registers bundles and sprites at load priority 40 and wires the seven display callbacks.
		// Their order must match dispCtrlData's fields.
		ChangePreloadPriority();

		foreach (string name in AB_LIST) {
			Resources.EntryLoadObject(name, 40);
		}
		foreach (string name in AB_SPRITE_LIST) {
			Resources.EntryLoadSprite(name, 40);
		}

		Resources.EntryLoadIcon(null, 40);

		setDispCBList[0] = new setDispCB(DispUI);
		setDispCBList[1] = new setDispCB(DispSelectBaseEquip);
		setDispCBList[2] = new setDispCB(DsipListBg);
		setDispCBList[3] = new setDispCB(DsipFooter2);
		setDispCBList[4] = new setDispCB(DispMatSelect);
		setDispCBList[5] = new setDispCB(DsipBuildupConfirm);
		setDispCBList[6] = new setDispCB(DsipPopup);
	}

	/// <summary>
	/// 武具強化ロード.
	/// </summary>
	protected override void Load()
	{
		// Switches the base manager's UI scene state, instantiates every bundle and builds the
		// footers, the base panel and the eight slot icons. It then sets State to SETUP; Setup
		// returns early until all of these have loaded.
		BaseMng.ChangeUISceneState(BaseMng.UI_SCENE_STATE.EQUIP_MENU_BUILDUP);

		ChangeLoadPriority();

		// Each EntryObject coroutine instantiates one bundle. Setup checks IsCompleteSetupObject
		// before it uses any of them.
		foreach (string name in AB_LIST) {
			base.StartCoroutine(this.EntryObject(new BaseObject(), name, false));
		}
		foreach (string name in AB_SPRITE_LIST) {
			Instances.EntryLoadSprite(name, 10);
		}

		// Footers are built only when their field is null. RemoveProc nulls them, so reopening the
		// screen builds fresh ones.
		if (m_listFooter1UI == null) {
			// 基礎武具選択フッター
			m_listFooter1UI = this.AddLayout<euiItemListFotter>(this.m_transform);
			m_listFooter1UI.FooterPrefabName = "Alchemy_Footer9_UI";
			m_listFooter1UI.m_cbBack = OnTouchBack;
			m_listFooter1UI.InitSelectInfo(selectMax, null);
			m_listFooter1UI.Load();
			m_listFooter1UI.ChangeLoadPriority(10);
		}

		if (m_listFooter2UI == null) {
			// 素材選択フッター
			m_listFooter2UI = this.AddLayout<euiItemListFotter>(this.m_transform);
			m_listFooter2UI.FooterPrefabName = "Alchemy_Footer9_UI";
			m_listFooter2UI.m_cbBack = OnTouchBack;
			// The decision button of the material footer commits the multi-select choice through
			// OnTouchSelectMaterialFix.
			m_listFooter2UI.m_cbDecision = OnTouchSelectMaterialFix;
			m_listFooter2UI.InitSelectInfo(selectMax, null);
			m_listFooter2UI.Load();
			m_listFooter2UI.ChangeLoadPriority(10);
		}

		if (m_listFooter3UI == null) {
			// 強化確認フッター
			m_listFooter3UI = this.AddLayout<euiItemListFotter>(this.m_transform);
			m_listFooter3UI.FooterPrefabName = "Alchemy_Footer9_UI";
			// Footer 3's decision button is the commit button; it starts the checks in
			// OnTouchBuildup.
			m_listFooter3UI.m_cbDecision = OnTouchBuildup;
			m_listFooter3UI.m_cbBack = OnTouchBack;
			m_listFooter3UI.Load();
			m_listFooter3UI.ChangeLoadPriority(10);
		}

		m_equipTabList = new euiBuildupUtil.EquipTabList();

		// A detail-mode icon for the chosen base equipment on the confirm screen; touch is off
		// because it only displays.
		m_EquipPanel = this.AddLayout<euiIconItem>(null);
		m_EquipPanel.ChangeLoadPriority(10);
		m_EquipPanel.useDetailModeEquip = true;
		m_EquipPanel.dispSetting.detailMode = true;
		m_EquipPanel.dispSetting.detailLongForced = true;
		m_EquipPanel.dispSetting.touchEnable = false;
		m_EquipPanel.Load();

		for(int i=0; i<selectMax; ++i)
		{
			m_itemPanels[i] = Instances.EntryLoadIcon(null, 40);
			m_itemPanels[i].ChangeLoadPriority(10);
		}

		// Sized to the equipment skill slot maximum, although BuildupSkill and ResultDispEvent use
		// only the first one or two entries.
		m_BuildupSkillLevelup = new bool[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];

		// ゴールド不足ポップアップ
		m_euiGoldFail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseGoldFail>();
		// Reuses an existing gold-fail scene if one is registered; otherwise it adds one 200
		// render-queue steps above this scene.
		if (m_euiGoldFail == null) {
			m_euiGoldFail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBaseGoldFail>(renderQueue + 200);
			m_euiGoldFail.m_prefabName = AB_GOLD_FAIL;
			m_euiGoldFail.StartScene();
		}

		State = BASE_UI_STATE.SETUP;
	}

	/// <summary>
	/// Tears the screen down so that the next open starts from base selection. It stops setup
	/// coroutines, finalizes the skill popup info, ends the popup scene, unloads the lists, footers
	/// and effects, releases the result objects and stops all four effect coroutines, which makes
	/// IsBuildupNow false.
	/// </summary>
	protected override void RemoveProc()
	{
		foreach (System.Collections.IEnumerator iEnumerator in m_list_SetupCoroutine){
			base.StopCoroutine(iEnumerator);
		}
		m_list_SetupCoroutine.Clear();

		Earth.BaseUI.SkillBuildupPopup.Finalize(m_SkillBuildupInfo);

		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentBuildupPopup>();

		isEndScene = false;
		// Resets the state here so that a later reopen begins at base selection rather than
		// wherever this session stopped.
		ChangeState(STATE.EQUIP_BUILDUP_BASE_SELECT);

		if (m_equipTabList != null){
			m_equipTabList.Unload();
		}

		if (m_iconListEquipMultiSelectW != null) {
			m_iconListEquipMultiSelectW.EndScene();
		}
		if (m_iconListEquipMultiSelectP != null) {
			m_iconListEquipMultiSelectP.EndScene();
		}

		if (m_listFooter1UI != null) {
			m_listFooter1UI.Unload();
			m_listFooter1UI = null;
		}

		if (m_listFooter3UI != null) {
			m_listFooter3UI.Unload();
			m_listFooter3UI = null;
		}

		if (m_listFooter2UI != null) {
			m_listFooter2UI.Unload();
			m_listFooter2UI = null;
		}

		// UI解放
		if (m_ui_Lvup != null) {
			m_ui_Lvup.Unload();
			m_ui_Lvup = null;
		}
		if (m_ui_SkillLvup != null) {
			m_ui_SkillLvup.Unload();
			m_ui_SkillLvup = null;
		}

		if (targetPlantObject != null) {
			// Sets isMoveUnlock on the animator controller of the plant object that StartBuildup
			// targeted.
			BaseAnimatorController controller = targetPlantObject.Instance.gameObject.GetComponent<BaseAnimatorController>();
			if (controller != null) {
				controller.isMoveUnlock = true;
			}
		}

		// ResultObject解放
		UnloadObject(ref m_Result);
		UnloadObject(ref m_Resultef);

		// Each handle is stopped and then nulled. IsBuildupNow relies on null meaning not running.
		if (coroutineLvupDisp != null){
			StopCoroutine(coroutineLvupDisp);
			coroutineLvupDisp = null;
		}
		if (coroutineResultDisp != null){
			StopCoroutine(coroutineResultDisp);
			coroutineResultDisp = null;
		}
		if (coroutineResultGauge != null){
			StopCoroutine(coroutineResultGauge);
			coroutineResultGauge = null;
		}
		if (coroutineBuildup != null){
			StopCoroutine(coroutineBuildup);
			coroutineBuildup = null;
		}

		if (m_EquipPanel != null) {
			m_EquipPanel.Unload();
		}

		m_go_UI = null;
		gaugeAnimPopup = null;
		gaugeAnimConfirm = null;
		m_BuildupSkillLevelup = null;
		Instances.Unload();
	}

	/// <summary>
	/// Runs every frame. It handles a pending scene exit and, unless the result animation has
	/// paused it, keeps the buildup popup open in popup states and starts the completion gauge
	/// once.
	/// </summary>
	protected override void UpdateProc()
	{
		Play = true;

		if (isEndScene) {
			// Runs after the close animation finishes and opens (or finds) the base menu scene,
			// showing it without animation.
			m_cbUICloseFinish = () => {
				euiBaseMenu menuUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>();
				if (menuUI != null) {
					menuUI.SetAnim(false);
					menuUI.UIOpenStart(false);
				}
			};
			isEndScene = false;
			UICloseStart(false);
			finishChangeSceneState = true;
		}

		if (changePopupState) {
			// Relies on STATE order: WARNING, COMP, ERROR_TEXT1..3 and WARNING2 are contiguous,
			// and COMP_SKILL lies outside the range.
			if ((m_state >= STATE.EQUIP_BUILDUP_POPUP_WARNING) && (m_state <= STATE.EQUIP_BUILDUP_POPUP_WARNING2)) {
				euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
				// The IsPlay check stops this from reopening the popup every frame once it is
				// open; the callbacks are rewired on each open.
				if (popupUI != null && popupUI.IsPlay() == false) {
					popupUI.m_Comp = (m_state == STATE.EQUIP_BUILDUP_POPUP_COMP);
					popupUI.m_cbWarningBuildup = OnTouchPopupWarningExecBuildup;
					popupUI.m_cbCompChangeBaseEquip = OnTouchPopupChangeEquip;
					popupUI.m_cbCompSelectMat = OnTouchPopupSelectMaterial;
					popupUI.m_cbCompReturnBase = OnTouchPopupReturnBase;
					popupUI.m_cbBack = OnTouchBack;
					popupUI.m_cbSetupPrefab = SetupPopupUI;
					
					// Popup states are reached only after a base item has been chosen, so
					// m_SelectEquipmentUnique is set here.
					popupUI.m_isWeapon = m_SelectEquipmentUnique.isWeapon;
					popupUI.FadeValue = 0.75f;
					popupUI.m_cbSkip = OnTouchSkip;
					popupUI.UIOpenStart(false);
				}
			}

			// ゲージ演出
			if (m_state == STATE.EQUIP_BUILDUP_POPUP_COMP) {
				// Starts the gauge coroutine on the first eligible frame; m_gaugeAnimFirst blocks
				// any later start.
				UpdateBuildupExpGaugeAnim();
			}
		}
	}

	/// <summary>
	/// Returns early while any bundle object, icon, footer or the base panel is still loading, and
	/// leaves State at SETUP until every check passes. Once everything is ready it hides the
	/// footers and icons, creates the skill popup info, the slot info and the fade controller,
	/// builds the base list and the buttons, and then switches to UPDATE.
	/// </summary>
	protected override void Setup()
	{
		if (!IsCompleteSetupObject()) {
			return;
		}

		if (!Instances.IsLoadCompleted()) {
			return;
		}

		// フッターUI初期化
		if (m_listFooter1UI != null) {
			if (!m_listFooter1UI.isLoaded) {
				return;
			}
			// Footers start hidden; the display callbacks turn them on per state.
			m_listFooter1UI.gameObject.SetActive(false);
			m_listFooter1UI.name = "BUILDUP_EQUIP_BASE";
		}
		if (m_listFooter3UI != null) {
			if (!m_listFooter3UI.isLoaded) {
				return;
			}
			m_listFooter3UI.gameObject.SetActive(false);
			m_listFooter3UI.name = "BUILDUP_EQUIP_CONFIRM";
		}
		if (m_listFooter2UI != null) {
			if (!m_listFooter2UI.isLoaded) {
				return;
			}
			m_listFooter2UI.gameObject.SetActive(false);
			m_listFooter2UI.name = "BUILDUP_EQUIP_MATERIAL";
		}

		for(int i=0; i < selectMax; i++)
		{
			if (!m_itemPanels[i].isEnable) {
				return;
			}
			m_itemPanels[i].gameObject.SetActive(false);
		}

		if (m_EquipPanel != null) {
			if (!m_EquipPanel.isEnable) {
				return;
			}
			m_EquipPanel.gameObject.SetActive(false);
		}

		m_SkillBuildupInfo = new Earth.BaseUI.SkillBuildupPopup.Info(
			euiSkillBuildup.buildupSkillInfo.BUILDUP_MODE.EQUIP,
			this,
			null,
			null,
			null,
			null,
			OnTouchPopupChangeEquip_Skill,
			OnTouchPopupSelectMaterial_Skill,
			OnTouchPopupReturnBase_Skill,
			null,
			null,
			null);

		// FixSelectMaterials and every slot operation depend on this object, so they return null
		// or do nothing before this line runs.
		m_multiSelectInfo = new euiBuildupUtil.MultiSelectInfo<infoEquipmentUnique>();

		// フェードアニメーション
		m_pointFadeControler = uiUtil.AddComponent<euiLadelFadeAnimControler>(transform, true);

		SetupSelectBaseEquip();

		// ボタンイベント作成
		SetupButtonEvent();

		Refresh();

		SetMsg("title", "SYS_BLD_UP_TITILE_W");
		SetTransSprite("titleIcon", "pro_signboard01");

		SetTransActive("skillOfs", false);

		UIDisp();

		State = BASE_UI_STATE.UPDATE;

		// 武具強化ポップアップサブシーンロード
		SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiEquipmentBuildupPopup>();
	}

	public override void Refresh()
	{
		// Refresh_UI then applies the title text and the visibility flags for the current state.
		RefreshObjct();
		Refresh_UI();
	}

	public void UIDisp()
	{
		// Raises the scatter effect 500 render-queue steps above this scene and blocks the gem
		// shop. UIDispOff undoes both.
		euiScatterEffect uiScatter = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
		if(uiScatter != null)
		{
			uiScatter.renderQueue = renderQueue + 500;
		}

		Earth.TopUI.Status.canOpenGemShop = false;
	}

	public override void UIDispOff()
	{
		euiScatterEffect uiScatter = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
		Earth.TopUI.Status.DispLeft();

		Earth.TopUI.Status.canOpenGemShop = true;
		if(uiScatter != null)
		{
			// Restores the scatter effect to its default render queue.
			uiScatter.renderQueue = euiSceneRenderQueue.GetDefault<euiScatterEffect>();
		}
	}

	/// <summary>
	/// BaseObject初期化
	/// </summary>
	public override void SetupObjectProc(BaseObject base_obj)
	{
		// The m_setup guard makes setup run once per object. Transforms are cached before the
		// per-bundle setup so that setup can already use GetTransform.
		if (base_obj.m_setup) {
			return;
		}
		CacheTransform(base_obj.m_go, m_cacheTransformList);

		// The object's name equals its bundle constant; bundles without a case only get their
		// transforms cached.
		switch(base_obj.m_go.name) {
		case AB_ALCHEMY_UI:
			SetupObjectProc_UI(base_obj);
			break;
		case AB_ALCHEMY_ITEM_LIST:
			SetupObjectProc_ListUI(base_obj);
			break;
		case AB_ALCHEMY_CONFIRM:
			SetupObjectProc_BuildupConfirm(base_obj);
			break;
		case AB_GOLD_FAIL:
			SetupObjectProc_GoldFail(base_obj);
			break;
		case AB_BUTTON_CLEAR:
			SetupObjectProc_ButtonClear(base_obj);
			break;
		case AB_ALCHEMY_SELECT_LABEL:
			SetupObjectProc_SelectLabel(base_obj);
			break;
		case AB_ALCHEMY_ITEM_RING:
			SetupObjectProc_ItemRing(base_obj);
			break;
		case AB_ALCHEMY_COMBINE:
			SetupObjectProc_Combine(base_obj);
			break;
		}
		base_obj.m_setup = true;
	}

	public override void RefreshObjectProc(BaseObject base_obj)
	{
		// Objects not yet set up are skipped; the listed bundles currently need no refresh work.
		if (!base_obj.m_setup) {
			return;
		}

		switch(base_obj.m_go.name) {
		case AB_ALCHEMY_UI:
			break;
		case AB_ALCHEMY_ITEM_LIST:
			break;
		case AB_ALCHEMY_CONFIRM:
			break;
		}
	}

	void Refresh_UI()
	{
		Transform trans;
		string msg = null;
		// The title text and all visibility callbacks are applied only when the titleText node was
		// found.
		trans = GetTransform("titleText");
		if (trans != null) {
			switch (m_state) {
				case STATE.EQUIP_BUILDUP_BASE_SELECT:
					// Base and material selection show weapon or armor wording by the current tab.
					// MAT_CONFIRM yields an empty id and popup states yield null; the
					// IsNullOrEmpty check leaves the label unchanged in both cases.
					msg = m_equipTabList.IsWeapon() ? "SYS_BLD_UP_INFO1_W" : "SYS_BLD_UP_INFO1_P";
					break;
				case STATE.EQUIP_BUILDUP_MAT_CONFIRM:
					msg = string.Empty;
					break;
				case STATE.EQUIP_BUILDUP_MAT_SELECT:
					msg = m_equipTabList.IsWeapon() ? "SYS_BLD_UP_INFO3_W" : "SYS_BLD_UP_INFO3_P";
					break;
				default:
					msg = null;
					break;
			}
			if (!string.IsNullOrEmpty(msg)) {
				euiLayoutBase.SetLabelMsg(trans, msg);
			}

			// Passes each field of the state's row to its callback. For example, ERROR_TEXT2 (row
			// 6) shows ui, baseEquip, listBg and popup and hides the other three parts.
			setDispCBList[0](dispData[(int)m_state].ui);
			setDispCBList[1](dispData[(int)m_state].baseEquip);
			setDispCBList[2](dispData[(int)m_state].listBg);
			setDispCBList[3](dispData[(int)m_state].footer2);
			setDispCBList[4](dispData[(int)m_state].selectEquip);
			setDispCBList[5](dispData[(int)m_state].buildupConfirm);
			setDispCBList[6](dispData[(int)m_state].popup);
		}

		// Hides the gold-fail overlay on base selection and on single-slot material selection. In
		// multi-select and on the confirm screen, SetGoldLabel controls it instead.
		if (m_state < STATE.EQUIP_BUILDUP_MAT_CONFIRM || ((m_state == STATE.EQUIP_BUILDUP_MAT_SELECT) && !m_isMultiSelect)) {
			if (m_euiGoldFail != null) {
				m_euiGoldFail.DispOffObject(false);
			}
		}
	}

	/// <summary>
	///	Buttonイベント設定.
	/// </summary>
	void SetupButtonEvent()
	{
		// The reselect button and every slot frame open material selection.
		// OnTouchMoveSceneSelectMat then tells a numbered slot from the reselect button.
		SetupButtonEvent("confirmMatMultiSelectBtn", OnTouchMoveSceneSelectMat);
		// 素材登録イベント作成
		for (int i=1 ;i<=selectMax;i++) {
			SetupButtonEvent("confirmMat"+i, OnTouchMoveSceneSelectMat);
		}
		// 素材解除イベント作成.
		for (int i=1 ;i<=selectMax;i++) {
			// Take-off buttons empty one slot each through OnTouchTakeOffMaterial.
			SetupButtonEvent("takeOffMat"+i, OnTouchTakeOffMaterial);
		}

		// クリアボタンイベント作成
		euiButton.AddTouchEvent(m_go_ButtonClear.transform, "Offset/Btn_Sort", EarthUIButton.Trigger.OnPress, OnTouchSelectClear);
	}

	/// <summary>
	/// ExecBuildup turns these off so slots cannot be touched during the result sequence, and
	/// SetupConfirmMaterial turns them back on.
	/// </summary>
	void SetButtonEventEnableAll(bool enable)
	{
		SetButtonEventEnable("confirmMatMultiSelectBtn", enable);
		for (int i=1 ;i<=selectMax;i++) {
			SetButtonEventEnable("confirmMat"+i, enable);
		}
		for (int i=1 ;i<=selectMax;i++) {
			SetButtonEventEnable("takeOffMat"+i, enable);
		}
	}

	void SetupButtonEvent(string name, EarthUIButton.TouchAction action)
	{
		// A name missing from the cache leaves the button without a handler and raises no error.
		Transform trans = GetTransform(name);
		if (trans != null) {
			euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnPress, action);
		}
	}

	void SetButtonEventEnable(string name,bool enable)
	{
		Transform trans = GetTransform(name);
		if (trans != null) {
			euiButton.SetTouchEventEnable(trans, enable, false);
		}
	}

	/// <summary>
	/// Indexes UI_OFS_Y_LIST: 0 for the UI root, 1 for the list, 2 for the confirm panel and 3 for
	/// the popup. Any out-of-range index or null object is ignored.
	/// </summary>
	void SetOfsPosY(GameObject go, int listNo)
	{
		if (go != null && listNo >= 0 && listNo < UI_OFS_Y_LIST.Length) {
			SetPosY(go, UI_OFS_Y_LIST[listNo]);
		}
	}

	private float[] UI_OFS_Y_LIST = new float[] {
		0.0f,
		-90f,
		-440f,
		-450f,
	};

	void SetupObjectProc_UI(BaseObject base_obj)
	{
		// ウインドウ初期化
		SetWindowSize(base_obj.transform, HIERARCKY_WIN, null, 0, GetTopUIHeight() + LIST_END_OFS_Y, 0);

		GameObject work;
		m_go_UI = work = base_obj.m_go;
		SetOfsPosY(work, 0);
	}

	/// <summary>
	/// フッターUIのY座標設定
	/// </summary>
	/// <param name="footer_object"></param>
	void SetFotterUIPosY(Transform footer_object, int listNo = 1)
	{
		Vector3 whPosition = Vector3.zero;
		float tmpY = 0;
		switch (listNo) {
		case 0:
			tmpY = 300f;
			break;
		case 1:
			tmpY = GetTopUIHeight();
			break;
		case 2:
			tmpY = GetTopUIHeight();
			break;
		}

		whPosition = euiBaseCommon.GetAligmentPosition(new Vector3(0, tmpY), euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
		footer_object.localPosition = whPosition;
	}
	/// <summary>
	/// フッターUIのY座標設定
	/// </summary>
	/// <param name="footer_object"></param>
	void SetFotterUIPosY(Transform footer_object, string footer_name)
	{
		// A null or empty footer name leaves the footer where it is.
		if(string.IsNullOrEmpty(footer_name))
		{
			return;
		}
		Vector3 whPosition = Vector3.zero;
		whPosition.y = GetTopUIHeight();
		whPosition = euiBaseCommon.GetAligmentPosition(whPosition, euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
		footer_object.localPosition = whPosition;
	}

	/// <param name="base_obj">Base object info.</param>
	void SetupObjectProc_ListUI(BaseObject base_obj)
	{
		// The list starts in its tabbed form (tab background and header frame on) for base
		// selection; DispMatSelect swaps to the untabbed background.
		SetTransActive("listBgNoneTab", false);
		SetTransActive("listBgTab", true);
		SetTransActive("listHeaderFrame", true);

		// ウインドウ初期化
		euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.EQUIP_LIST, base_obj.transform);
		uiUtil.SetDepth(base_obj.transform, HIERARCKY_IN_WIN_TAB, 3);

		GameObject work;
		m_go_List = work = base_obj.m_go;
		SetOfsPosY(work, 1);
	}

	/// <param name="base_obj">Base object info.</param>
	void SetupObjectProc_BuildupConfirm(BaseObject base_obj)
	{
		// Keeps the confirm panel root and moves it to offset slot 2.
		GameObject work;
		m_go_Confirm = work = base_obj.m_go;
		SetOfsPosY(work, 2);

		// Reparents the empty-slot label under the slot frame at y 22 so that it moves together
		// with the frame when the frame is centered.
		Transform emptyTrans = m_go_Confirm.transform.FindChild("Weapon_Train_Offset/None_Label");
		Transform emptyParentTrans = m_go_Confirm.transform.FindChild("Weapon_Train_Offset/Material_Obj/Empty_Box");
		if (emptyTrans != null && emptyParentTrans != null) {
			uiUtil.SetParent(emptyTrans, emptyParentTrans);
			emptyTrans.localPosition = new Vector3(0.0f, 22.0f, 0);
		}

		// Sets the text of the exp bar's "next" label and its size, then moves the exp number
		// label beside it.
		EarthUILabel whLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_go_Confirm.transform, "Weapon_Train_Offset/Weapon_Obj/Exp_Obj/Next_Label");
		if (whLabel != null) {
			uiUtil.SetLabelMsg(whLabel, "SYS_EQUIP_BUILDUP_NEXT_LABEL");
			whLabel.SetDimensions(180, 16);
			m_go_Confirm.transform.Find("Weapon_Train_Offset/Weapon_Obj/Exp_Obj/Exp_Label").localPosition = new Vector3(-34.0f, -100.0f);
		}
	}

	/// <param name="base_obj">Base object info.</param>
	void SetupObjectProc_PopupUI(BaseObject base_obj)
	{
		// Keeps the popup object at offset slot 3 and starts it in its idle_out pose, marked
		// closed.
		GameObject work;
		m_go_Popup = work = base_obj.m_go;
		SetOfsPosY(work, 3);

		m_go_Popup.SetActive(true);
		m_popupOpen = false;
		uiUtil.PlayAnim(m_go_Popup, "idle_out");
	}

	/// <param name="base_obj">Base object info.</param>
	void SetupObjectProc_GoldFail(BaseObject base_obj)
	{
		m_go_GoldFail = base_obj.m_go;
	}

	void SetupObjectProc_ButtonClear(BaseObject base_obj)
	{
		m_go_ButtonClear = base_obj.m_go;
	}

	void SetupObjectProc_SelectLabel(BaseObject base_obj)
	{
		m_go_SelectLabel = base_obj.m_go;
	}

	void SetupObjectProc_ItemRing(BaseObject base_obj)
	{
		m_go_ItemRing = base_obj.m_go;
		// The ring and combine objects stay hidden until the result animation in StartBuildup is
		// handed them.
		uiUtil.SetActive(m_go_ItemRing, false);
	}

	void SetupObjectProc_Combine(BaseObject base_obj)
	{
		m_go_Combine = base_obj.m_go;
		uiUtil.SetActive(m_go_Combine, false);
	}

	/// <summary>
	/// UI表示切替
	/// </summary>
	/// <param name="disp">If set to <c>true</c> disp.</param>
	public void DispUI(bool disp)
	{
		if (m_go_UI == null) {
			return;
		}
		m_go_UI.SetActive(disp);
	}

	/// <summary>
	/// 基礎武具リスト表示切替
	/// </summary>
	/// <param name="disp">If set to <c>true</c> disp.</param>
	public void DispSelectBaseEquip(bool disp)
	{
		// Hiding turns the tab list off. Showing activates the list root and the tabbed
		// background; on hide, the list root is left to DsipListBg.
		if (disp == false) {
			m_equipTabList.ListDispOff();
		}
		if (m_listFooter1UI != null) {
			m_listFooter1UI.gameObject.SetActive(disp);
			if (disp) {
				m_listFooter1UI.Disp();
			} else {
				m_listFooter1UI.DispOff();
			}
		}
		if (disp) {
			uiUtil.SetActive(m_go_List, true);
			SetTransActive("listBgTab", true);
			SetTransActive("listBgNoneTab", false);
		}
	}

	/// <summary>
	/// 背景リスト表示切替
	/// </summary>
	/// <param name="disp">If set to <c>true</c> disp.</param>
	public void DsipListBg(bool disp)
	{
		if (m_go_List == null) {
			return;
		}
		m_go_List.SetActive(disp);
	}

	/// <summary>
	/// 素材選択フッターの表示切替
	/// </summary>
	/// <param name="disp">If set to <c>true</c> disp.</param>
	public void DsipFooter2(bool disp)
	{
		if (m_listFooter2UI != null) {
			if (disp) {
				m_listFooter2UI.Disp();
			} else {
				m_listFooter2UI.DispOff();
			}
		}
	}

	/// <summary>
	/// 素材選択リスト表示切替
	/// </summary>
	/// <param name="disp">If set to <c>true</c> disp.</param>
	public void DispMatSelect(bool disp)
	{
		// Shows only the list that matches the current tab. The clear button appears only in
		// multi-select; the gold-fail object and the selected-label template are always hidden
		// here.
		if (m_iconListEquipMultiSelectW != null) {
			if (disp && m_equipTabList.IsWeapon()) {
				m_iconListEquipMultiSelectW.Disp();
			} else {
				m_iconListEquipMultiSelectW.DispOff();
			}
		}
		if (m_iconListEquipMultiSelectP != null) {
			if (disp && !m_equipTabList.IsWeapon()) {
				m_iconListEquipMultiSelectP.Disp();
			} else {
				m_iconListEquipMultiSelectP.DispOff();
			}
		}
		if (disp) {
			uiUtil.SetActive(m_go_List, true);
			SetTransActive("listBgTab", false);
			SetTransActive("listBgNoneTab", true);
		}

		uiUtil.SetActive(m_go_GoldFail, false);
		uiUtil.SetActive(m_go_ButtonClear, disp && m_isMultiSelect);
		uiUtil.SetActive(m_go_SelectLabel, false);
	}

	/// <summary>
	/// 武具素材強化確認の表示切替.
	/// </summary>
	/// <param name="disp">If set to <c>true</c> disp.</param>
	public void DsipBuildupConfirm(bool disp)
	{
		// The confirm footer follows the confirm panel, but only when the panel object exists.
		if (m_go_Confirm == null) {
			return;
		}
		m_go_Confirm.SetActive(disp);
		if (m_listFooter3UI != null) {
			if (disp) {
				m_listFooter3UI.Disp();
			} else {
				m_listFooter3UI.DispOff();
			}
		}
	}

	/// <summary>
	/// 武具素材強化ポップアップの表示切替
	/// </summary>
	/// <param name="disp">If set to <c>true</c> disp.</param>
	public void DsipPopup(bool disp)
	{
		if (m_go_Popup == null) {
			return;
		}

		// Acts only when m_popupOpen differs from the requested visibility. It then opens the
		// popup if it is not playing and closes it otherwise, rewiring the callbacks each time.
		if (m_popupOpen != disp) {
			euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiEquipmentBuildupPopup>();
			if (popupUI != null) {
				popupUI.m_cbWarningBuildup = OnTouchPopupWarningExecBuildup;
				popupUI.m_cbCompChangeBaseEquip = OnTouchPopupChangeEquip;
				popupUI.m_cbCompSelectMat = OnTouchPopupSelectMaterial;
				popupUI.m_cbCompReturnBase = OnTouchPopupReturnBase;
				popupUI.m_cbBack = OnTouchBack;
				popupUI.m_cbSetupPrefab = SetupPopupUI;

				popupUI.m_isWeapon = m_equipTabList.IsWeapon();

				if (popupUI.IsPlay() == false) {
					popupUI.FadeValue = 0.9f;
					popupUI.UIOpenStart(false);
				} else {
					popupUI.UICloseStart(false);
				}
			}
		}
	}

	/// <summary>
	/// 基礎武具選択リストの設定.
	/// </summary>
	void SetupSelectBaseEquip()
	{
		// Rebuilds the base list with OnTouchEquip as its touch handler, sets up footer 1, opens
		// the initial page, resizes the window and applies the dimming.
		ChangeColEnable(true);

		Earth.TopUI.Status.DispOffLeft();

		m_equipTabList.SetupList(euiBuildupUtil.eSCENE_MODE.EQUIP_LIST, m_go_List, m_listFooter1UI
			, renderQueue + 100, OnTouchEquip, null, UpdateBaseListDark, null);
		uiUtil.SetParent(m_listFooter1UI.gameObject, m_offset);
		// フッター設定
		m_listFooter1UI.SetDispObject(false, false, false, true);
		euiBuildupUtil.SetupObjDisp(m_listFooter1UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.EQUIP_LIST, false);
		m_equipTabList.SetupInitialPage(euiBuildupUtil.eSCENE_MODE.EQUIP_LIST, null, null);

		// ウインドウ初期化
		euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.EQUIP_LIST, m_go_List.transform);

		// Dims items already at their upgrade limit; see UpdateBaseListDark(icon, index).
		UpdateBaseListDark();
	}

	/// <summary>
	/// 素材確認画面の設定.
	/// </summary>
	void SetupConfirmMaterial(bool refresh = false)
	{
		// Requires a chosen base. It snapshots the base, projects the buildup from the slotted
		// materials, and then fills the panel, gauge, gold label, slot icons, stat and level
		// labels, and the commit button state. refresh=true, used after a take-off, skips
		// re-placing the base panel.
		if (m_SelectEquipmentUnique == null) {
			return;
		}

		ChangeColEnable(true);

		bool isSelect;

		// A fresh snapshot each time. After an upgrade has changed the base through AddExp,
		// returning here records the post-upgrade values as the new "before".
		CopyEquipInfo( out m_BufBuildupBeforEquipment, ref m_SelectEquipmentUnique);
		// The projected points fill m_buildupParam; every label and gauge below reads from it.
		CreateBuildupParam(m_SelectEquipmentUnique, CalcBuildupExpAll(m_SelectEquipmentUnique, FixSelectMaterials));

		SetButtonEventEnableAll(true);
		isSelect = IsSelectMaterial();

		// 素材枠を中央配置に.
		euiBuildupUtil.SetupPositionMiddle(euiBuildupUtil.eSCENE_MODE.EQUIP_CONF,
			m_go_Confirm.transform.FindChild("Weapon_Train_Offset/Material_Obj/Empty_Box"), m_go_Confirm.transform, -24f);

		euiIconItem panel = m_EquipPanel;
		// Only a full build re-parents the base panel under the -25 holder and applies the weapon
		// plate layout.
		if (refresh == false) {
			panel.dispSetting.fadeForced = false;
			panel.dispSetting.dispDetailBack = false;
			panel.UpdateIconPanel(m_SelectEquipmentUnique, false);
			Transform popupEquipPanelOfs = GetTransform("confirmEquipPanelOfs");
			if (popupEquipPanelOfs != null) {
				if (m_go_EquipPanelOfs == null) {
					m_go_EquipPanelOfs = new GameObject("equipPanelOfs");
					uiUtil.SetParent(m_go_EquipPanelOfs.transform, popupEquipPanelOfs);
					m_go_EquipPanelOfs.transform.localPosition = new Vector3(0, -25.0f, 0);
				}
				uiUtil.SetParent(panel.transform, m_go_EquipPanelOfs.transform);
				if (m_SelectEquipmentUnique.isWeapon) {
					euiBuildupUtil.SetWeaponPanelPlateSetup(panel, LIST_TOP_Y3);
				}
			}
			m_EquipPanel.Disp();
		}

		// 強化レベルゲージを表示
		Transform whTrans = GetTransform("confirmExpBar");
		if (whTrans != null) {
			Transform gauge1 = GetTransform("confirmExpBarGauge1");
			Transform gauge2 = GetTransform("confirmExpBarGauge2");
			Transform frame = GetTransform("confirmExpBarFrame");
			Transform bg = GetTransform("confirmExpBarBg");
			if (gauge1 != null && gauge2 != null && frame != null && bg != null) {
				if (gaugeAnimConfirm == null) {
					gaugeAnimConfirm = uiUtil.AddComponent<euiGaugeAnimator>(whTrans, true);
					gaugeAnimConfirm.Init(null, gauge1.GetComponent<EarthUISprite>(), frame.GetComponent<EarthUISprite>(), bg.GetComponent<EarthUISprite>(), null);

					gaugeAnimConfirm.InitSubGauge(gauge2.GetComponent<EarthUISprite>());
				}
				// first=true forces the gauge to be reset even when the values match its current
				// state.
				UpdateExpGauge(gaugeAnimConfirm, true);
			}
		}

		// フッター作成
		uiUtil.SetParent(m_listFooter3UI.gameObject, m_offset);
		m_listFooter3UI.SetDispObject(true, false, false, false);
		euiBuildupUtil.SetupObjDisp(m_listFooter3UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.EQUIP_CONF, false);

		// 所持ゴールド/消費ゴールド更新
		euiBuildupUtil.SetGoldLabel(
			m_listFooter3UI.Trans, GetCost(m_SelectEquipmentUnique, GetSelectMatCount()), euiBaseUtil.GetHaveMoney()
			, m_go_GoldFail, "SYS_FOOTER_INFO_0", false);

		SetTransActive("warningLabel", false);

		// Re-marks the committed materials on the material list's cursors, so a later return to
		// selection shows them as selected.
		ResetupSelectMaterial();

		SetTransActive("confirmArrow" , IsSelectMaterial());
		SetTransActive("confirmEquipPanelBgWep" , m_SelectEquipmentUnique.isWeapon);
		SetTransActive("confirmEquipPanelBgArm" , !m_SelectEquipmentUnique.isWeapon);

		isSelect = IsSelectMaterial();

		// 素材一覧
		for(int i=0; i < selectMax ; i++ )
		{
			infoEquipmentUnique info;
			string no = (i + 1).ToString();
			// A slot can be empty while later slots are filled, because take-off clears a single
			// slot.
			info = m_multiSelectInfo.GetInfoSlot(i);

			euiBaseIconItem icon = m_itemPanels[i];
			if(icon != null && icon.isEnable)
			{
				if(info != null)
				{
					string id = string.Empty;
					if (info.isWeapon && info.mEquipmentWeapon != null) {
						id = info.mEquipmentWeapon.equipmentId;
					} else if (info.mEquipmentProtector != null) {
						id = info.mEquipmentProtector.equipmentId;
					}

					// When the slot already shows the same equipment id, the panel is updated only
					// if the unique item differs. Otherwise the icon is fully rebuilt and parented
					// to confirmMat(i+1) at the origin with unit scale.
					if (icon.GetEquipId == id) {
						if (icon.GetInfoEquip.uniqueId != info.uniqueId || icon.GetInfoEquip.uniquePart != info.uniquePart) {
							icon.UpdateIconPanel(info, false);
						}
						if (!icon.IsDisp()) {
							icon.Disp();
						}
					} else {
						icon.dispSetting.fadeAutoLock = true;
						icon.dispSetting.dispFavorite = true;
						icon.UpdateIconPanel(info, false);
						icon.Disp();
						icon.transform.parent = GetTransform("confirmMat" + (i+1));
						icon.transform.localPosition = new Vector3(0, 0);
						icon.transform.localScale = Vector3.one;
					}

					// Turns off the slot icon's own item button collider.
					BoxCollider buttonBox = euiLayoutBase.FindComponent<BoxCollider>(icon.transform, "Item_Panel2/Offset/Btn_Item");
					if (buttonBox != null) {
						buttonBox.enabled = false;
					}
				} else {
					icon.DispOff();
				}
			}

			Transform btn = GetTransform("takeOffMat"+no);
			if (btn != null) {
				// A take-off button is valid only when its slot holds a material.
				SetButtonValid(btn, euiButton.eType.Blue, info != null, true);
			}
		}

		// ポイント
		int point = CalcBuildupExpAll(m_SelectEquipmentUnique, FixSelectMaterials);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", point);
		SetMsg("confirmBuildupPoint", "SYS_NUM_3");
		SetMsg("confirmChangeParamLabel", m_SelectEquipmentUnique.isWeapon ? "SYS_EQUIP_LABEL_ATK" : "SYS_EQUIP_LABEL_DEF");
		int param = m_buildupParam[(int)BUILDUP_PARAM.BEFOR].param;
		// Each InsertMsg("num", …) supplies the number for the SetMsg that follows it, so the
		// pairs must stay adjacent.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", param);
		SetMsg("confirmChangeParamNow", "SYS_EQUIP_BASE_PARAM");
		int param_old = param;
		int param_new = m_buildupParam[(int)BUILDUP_PARAM.AFTER].param;
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", param_new);
		// The next value turns green only when the materials change the stat.
		SetMsg("confirmChangeParamNext", "SYS_EQUIP_BASE_PARAM", param_old == param_new ? Color.white : Color.green);

		SetTransActive("confirmChangeParamArrow", isSelect);
		SetTransActive("confirmChangeParamNext", isSelect);

		// 次のレベルまでのexp
		int nextExp = m_buildupParam[(int)BUILDUP_PARAM.BEFOR].max_exp - m_buildupParam[(int)BUILDUP_PARAM.BEFOR].min_exp - m_buildupParam[(int)BUILDUP_PARAM.BEFOR].exp;
		if (nextExp < 0) {
			nextExp = 0;
		}
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", nextExp);
		SetMsg("confirmReqExp", "SYS_NUM_3");

		// 強化値
		bool isBuildup = (m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup > 0) && IsSelectMaterial();
		if (isBuildup) {
			int before_build = m_buildupParam[(int)BUILDUP_PARAM.BEFOR].buildup;
			int after_build = m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup;
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", after_build);
			SetMsg("confirmBuildupNext", "SYS_EQUIP_BASE_PARAM", before_build == after_build ? Color.white : Color.green);

			// 武具名ラベルの横につける
			Transform parentTrans = panel.m_detail.eqLabelName.transform;
			Transform targetTrans = GetTransform("confirmBuildup");

			float labelWidth = GetLabelWidth(panel.m_detail.eqLabelName);
			Vector3 pos = Vector3.zero;
			float s = 1.0f;
			pos.x = labelWidth + 5.0f * s;
			pos.y = -8.0f * s;

			uiUtil.SetParent(targetTrans, parentTrans);
			targetTrans.localPosition = pos;
			targetTrans.localScale = new Vector3(s, s, s);
		}
		SetTransActive("confirmBuildup", isBuildup);

		UpdateBuildupLimitLabel("confirmBuildMaxNum", panel.GetInfoEquip);

		// 所持金チェック
		if (GetCost(m_SelectEquipmentUnique, GetSelectMatCount()) > euiBaseUtil.GetHaveMoney()) {
			isSelect = false;
		}
		euiItemListFotter.SetBtnValid(m_listFooter3UI.m_btnDecision, euiButton.eType.Yellow, isSelect);
	}

	/// <summary>
	/// 武具素材選択設定.
	/// </summary>
	void SetupSelectMaterial()
	{
		// Ends any existing list for the category and always adds a new one. The selection is then
		// replayed from FixSelectMaterials, so the committed slots decide what starts marked.
		ChangeColEnable(true);

		float startY;
		float endY;

		euiEquipIconList selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
		if (selectList != null) {
			selectList.EndScene();
			selectList = null;
		}

		if (selectList == null){
			selectList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipIconList>(renderQueue + 100);
			if (m_SelectEquipmentUnique.isWeapon) {
				// 武具
				m_iconListEquipMultiSelectW = selectList;
			} else {
				// 防具
				m_iconListEquipMultiSelectP = selectList;
			}
			selectList.useLabelPoint = true;
		}

		selectList.m_isDark = true;
		selectList.m_isDarkLock = true;

		foreach (infoEquipmentUnique info in FixSelectMaterials) {
			selectList.OnTouchIconCursorSelect(info);
		}

		// フッター作成
		uiUtil.SetParent(m_listFooter2UI.gameObject, m_offset);
		m_listFooter2UI.SetDispObject(true, false, false, true);

		// The reselect button opens a multi-select layout; a slot frame opens a single-pick
		// layout.
		euiBuildupUtil.eSCENE_MODE sceneMode = m_isMultiSelect ? euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST :
		euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST_SINGLE;
		euiBuildupUtil.SetupObjDisp(m_listFooter2UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, sceneMode, false);

		// Only multi-select shows the running point total and the gold cost in its header.
		if (m_isMultiSelect) {
			int point = CalcBuildupExpAll(m_SelectEquipmentUnique, FixSelectMaterials);
			euiBuildupUtil.SetHeaderBuildupPoint(m_go_ButtonClear.transform, point);

			euiBuildupUtil.SetGoldLabel(
				m_listFooter2UI.Trans, GetCost(m_SelectEquipmentUnique, GetSelectMatCount()), euiBaseUtil.GetHaveMoney()
				, m_go_GoldFail, "SYS_FOOTER_INFO_0", false);
		}

		euiBuildupUtil.SetupListSize(sceneMode, euiBuildupUtil.ListTypeEquip(m_SelectEquipmentUnique.isWeapon), out startY, out endY);
		euiBuildupUtil.SetupWinListSize(sceneMode, m_go_List.transform);
		if (m_SelectEquipmentUnique.isWeapon) {
			// 武具一覧
			selectList.SetSortScene(eSORTSCENE.EQUIP_WEAPON_ALL);
			// Weapons list every weapon. Armor lists every protector part, starting from the HEAD
			// category, with SelectListAddCheck removing artifacts.
			selectList.m_category = eEQUIPMENT_PART.WEAPON;
			selectList.SetWeaponListRectInfo(530.0f, startY, endY);
			selectList.SetTouchEventInfo(OnTouchSelectMaterial);
			selectList.m_cbPointFadeAnimAlpha = m_pointFadeControler.GetAlpha;
			selectList.m_cbAddCheck = null;
			selectList.StartScene();
			selectList.DispOff();
			selectList.name = "BUILDUP_WEAPON_MATERIAL";
		} else {
			// 防具一覧
			selectList.SetSortScene(eSORTSCENE.EQUIP_PROTECTOR_ALL);
			selectList.m_category = eEQUIPMENT_PART.HEAD;
			selectList.m_isProtectorAll = true;
			selectList.SetProtectorListRectInfo(530.0f, startY, endY);
			selectList.SetTouchEventInfo(OnTouchSelectMaterial);
			selectList.m_cbPointFadeAnimAlpha = m_pointFadeControler.GetAlpha;
			selectList.m_cbAddCheck = SelectListAddCheck;
			selectList.StartScene();
			selectList.DispOff();
			selectList.name = "BUILDUP_PROTECTOR_MATERIAL";
		}

		m_listFooter2UI.SetSelectList(selectList);
		m_listFooter2UI.AddSortList(selectList);

		// Dimming is re-applied whenever the list reloads its items and when its update completes.
		selectList.StartUpdateItemList(()=>{UpdateMaterialListDark();});

		UpdateSelectMaterialFooterData();
		UpdateMaterialListDark();

		if (m_isMultiSelect) {
			euiBuildupUtil.SetHeaderButtonLabel(m_go_ButtonClear.transform, m_listFooter2UI.SelectNum, selectMax);
		}
		selectList.SetUpdateCompleteCB(UpdateMaterialListDark);
	}

	// ポップアッププレファブ表示設定
	private void SetupPopupUI(GameObject obj, GameObject obj_comp, GameObject obj_success)
	{
		CacheTransform(obj, m_cacheTransformList);
		CacheTransform(obj_comp, m_cacheTransformList);
		CacheTransform(obj_success, m_cacheTransformList);

		Transform trans_popup_comp = obj.transform.FindChild("Alchemy_Popup_Offset/Popup_TrainFinish");
		Transform trans_popup_warning = obj.transform.FindChild("Alchemy_Popup_Offset/Popup_TrainConfirm");
		Transform trans_popup_text = obj.transform.FindChild("Alchemy_Popup_Offset/Popup_TextOnly");
		if (trans_popup_comp == null || trans_popup_warning == null || trans_popup_text == null) {
			return;
		}

		trans_popup_comp.gameObject.SetActive(false);
		trans_popup_warning.gameObject.SetActive(false);
		trans_popup_text.gameObject.SetActive(false);

		uiUtil.SetActive(obj, m_state != STATE.EQUIP_BUILDUP_POPUP_COMP);
		uiUtil.SetActive(obj_comp, m_state == STATE.EQUIP_BUILDUP_POPUP_COMP);

		SetTransActive("popupDispOffObject", false);
		SetTransActive("popupDispOffObjectWeaponName", false);

		switch(m_state) {
			// 完了ポップアップ
			case STATE.EQUIP_BUILDUP_POPUP_COMP:
				trans_popup_comp.gameObject.SetActive(true);

				// The completion panel starts from the before snapshot; UpdatePanel raises its
				// level as the gauge passes each level.
				infoEquipmentUnique info = m_BufBuildupBeforEquipment;

				euiEquipmentBuildupPopup classes = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
				if (classes != null && classes.m_EquipPanelBuildup != null) {
					classes.m_EquipPanelBuildup.dispSetting.fadeForced = false;
					classes.m_EquipPanelBuildup.dispSetting.dispDetailBack = false;
					classes.m_EquipPanelBuildup.UpdateIconPanel(info, false);
					classes.m_EquipPanelBuildup.Disp();
					Transform popupEquipPanelOfs = GetTransform("popupEquipPanelOfs");
					if (popupEquipPanelOfs != null) {
						if (m_go_PopupEquipPanelOfs == null) {
							m_go_PopupEquipPanelOfs = new GameObject("equipPanelOfs");
							uiUtil.SetParent(m_go_PopupEquipPanelOfs.transform, popupEquipPanelOfs);
							m_go_PopupEquipPanelOfs.transform.localPosition = new Vector3(0, -25.0f, 0);
						}
						uiUtil.SetParent(classes.m_EquipPanelBuildup.transform, m_go_PopupEquipPanelOfs.transform);
						euiBuildupUtil.SetWeaponPanelPlateSetup(classes.m_EquipPanelBuildup, LIST_TOP_Y3);
					}
					SetTransActive("popupEquipPanelBgWep", m_SelectEquipmentUnique.isWeapon);
					SetTransActive("popupEquipPanelBgArm", !m_SelectEquipmentUnique.isWeapon);

					UpdateBuildupLimitLabel("popupBuildMaxNum", classes.m_EquipPanelBuildup.GetInfoEquip);

					// The success balloon and character art are chosen from the result tier.
					euiBuildupUtil.SetBalloonSuccess(GetTransform("popupSuccess"), this.buildResult, classes);
					euiBuildupUtil.SetUsagiSuccess(GetTransform("popupResChar"), this.buildResult, classes);
				}

				// 強化ゲージ制御
				Transform whTrans = GetTransform("popupExpBar");
				// Passing the upgraded base as the third argument makes the after level and exp
				// the actual ones rather than a projection; add_exp 0 is then unused for the after
				// side.
				CreateBuildupParam(info, 0, m_SelectEquipmentUnique);
				if (whTrans != null) {
					Transform gauge1 = GetTransform("popupExpBarGauge1");
					Transform gauge2 = GetTransform("popupExpBarGauge2");
					Transform frame = GetTransform("popupExpBarFrame");
					Transform bg = GetTransform("popupExpBarBg");
					Transform label = GetTransform("popupReqExp");

					if (gauge1 != null && gauge2 != null && frame != null && bg != null && label != null) {
						if (gaugeAnimPopup == null) {
							gaugeAnimPopup = uiUtil.AddComponent<euiGaugeAnimator>(whTrans, true);
							gaugeAnimPopup.Init(null, gauge1.GetComponent<EarthUISprite>(), frame.GetComponent<EarthUISprite>(), bg.GetComponent<EarthUISprite>(), null);
							gaugeAnimPopup.InitSubGauge(gauge2.GetComponent<EarthUISprite>());
							gaugeAnimPopup.InitLabelLeft(label.GetComponent<EarthUILabel>(), UpdateExpPointCB);
							gaugeAnimPopup.InitSELabel("HOME_BUILDUP_EXP_BARUP", false);
						}
						// The gauge animation starts at the before level and steps up from there
						// in OnGaugeEndAnim.
						m_gaugeAnimNowLevel = m_buildupParam[(int)BUILDUP_PARAM.BEFOR].buildup;
						InitBuildupExpGaugeAnim();
						UpdateExpGauge(gaugeAnimPopup);
					}
				}

				SetMsg("popupChangeParamLabel", m_SelectEquipmentUnique.isWeapon? "SYS_EQUIP_LABEL_ATK" : "SYS_EQUIP_LABEL_DEF");
				UpdateParamLabel(m_buildupParam[(int)BUILDUP_PARAM.BEFOR].param, m_buildupParam[(int)BUILDUP_PARAM.AFTER].param);

				// 矢印、next非表示
				SetTransActive("popupChangeParamArrow", false);
				SetTransActive("popupChangeParamNext", false);

				// 必要exp
				int require_exp = m_buildupParam[(int)BUILDUP_PARAM.BEFOR].max_exp - m_buildupParam[(int)BUILDUP_PARAM.AFTER].exp;
				if (require_exp < 0) {
					require_exp = 0;
				}
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", require_exp);
				SetMsg("popupReqExp", "SYS_NUM_3");

				// Cumulative exp gained. For example, with before min 100 and exp 30 (130) and
				// after min 250 and exp 20 (270), the label shows 140.
				int got_exp = m_buildupParam[(int)BUILDUP_PARAM.AFTER].exp + m_buildupParam[(int)BUILDUP_PARAM.AFTER].min_exp - (m_buildupParam[(int)BUILDUP_PARAM.BEFOR].exp + m_buildupParam[(int)BUILDUP_PARAM.BEFOR].min_exp);
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", got_exp);
				SetMsg("popupPointInfoLabel", "SYS_NUM_3");

				// 矢印、next非表示
				SetTransActive("popupBuildupChange", false);
				SetTransActive("popupBuildupNext", false);
				SetTransActive("popupBuildupArrow", false);

				// タイトル名称
				SetMsg("popupBuildupTitle", (m_SelectEquipmentUnique.isWeapon) ? "SYS_BLD_UP_POPUP_FIN_TITLE_W" : "SYS_BLD_UP_POPUP_FIN_TITLE_P");

				// リザルトメッセージ
				int before_build = m_buildupParam[(int)BUILDUP_PARAM.BEFOR].buildup;
				int after_build = m_SelectEquipmentUnique.buildup;
				string msg = null;
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", Earth.Item.GetNameMsgId(m_SelectEquipmentUnique.mCommon.equipmentId));
				// There are four result texts: level rose from a nonzero level (both numbers),
				// rose from zero (the new level only), unchanged at zero, and unchanged at a
				// nonzero level.
				if (before_build < after_build) {
					if (before_build > 0) {
						msg = "SYS_BLD_UP_POPUP_FIN_INFO1_1";
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", before_build);
					} else {
						msg = "SYS_BLD_UP_POPUP_FIN_INFO1_2";
					}
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2", after_build);
				} else {
					if (before_build == 0) {
						msg = "SYS_BLD_UP_POPUP_FIN_INFO2_2";
					} else {
						msg = "SYS_BLD_UP_POPUP_FIN_INFO2_1";
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", before_build);
					}
				}
				SetMsg("popupBuildupInfo", msg);

				// 続けるボタン
				Transform contButtonTrans = GetTransform("popupBtnContinue");
				if (contButtonTrans != null) {
					// "Continue" is enabled while the upgraded item is still below its upgrade
					// limit.
					euiItemListFotter.SetBtnValid(contButtonTrans.gameObject, euiButton.eType.Yellow, m_SelectEquipmentUnique.mCommon.buildupLimit > m_SelectEquipmentUnique.buildup);
				}

				SetMsg("popupBtnContinueChangeLabel", m_SelectEquipmentUnique.isWeapon ? "SYS_BLD_UP_POPUP_CONTINUE_BTN_W" : "SYS_BLD_UP_POPUP_CONTINUE_BTN_P");

				// 成功ポップアップの位置
				if (obj_success != null) {
					Vector3 success_pos;
					success_pos.x = 140.0f;
					success_pos.y = 96.0f;
					success_pos.z = 0.0f;
					obj_success.transform.localPosition = success_pos;
				}

				// 吹き出しポップアップの位置
				Transform infoObjTrans = GetTransform("popupBuildupInfoObj");
				if (infoObjTrans != null) {
					uiUtil.SetActive(infoObjTrans, false);
					SetPosY(infoObjTrans, -24.0f);
					Transform infoTrans = GetTransform("popupBuildupInfo");
					EarthUILabel info_label = uiUtil.FindComponent<EarthUILabel>(infoTrans, null);
					if (info_label != null) {
						info_label.isTyping = true;
					}
				}

				// The result buttons stay hidden until ResultDispEvent shows them. The skip button
				// and point info are shown while the gauge plays, and skip is reset.
				SetButtonVisiblePopupResult(false);

				SetTransActive("popupBtnNext", false);
				SetTransActive("popupBtnSkip", true);
				SetTransActive("popupPointInfo", true);
				m_isSkip = false;
				break;
			// 警告ポップアップ
			case STATE.EQUIP_BUILDUP_POPUP_WARNING:
				SetMsg("popupWarningText", "SYS_BLD_UP_POPUP_WARNING1");
				trans_popup_warning.gameObject.SetActive(true);
				break;
			// エラーポップアップ
			case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT1:
			case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT2:
			case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT3:
				trans_popup_text.gameObject.SetActive(true);
				string strInfo = null;
				string strTitle = null;
				switch (m_state) {
					case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT1:
						strTitle = "SYS_BLD_UP_POPUP_ERROR_TITLE1";
						strInfo = MSG_LABEL_ERROR_GOLD;
						break;
					case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT2:
						strTitle = "SYS_BLD_UP_POPUP_ERROR_TITLE1";
						strInfo = "SYS_BLD_UP_POPUP_ERROR_INFO1";
						break;
					case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT3:
						strTitle = "SYS_BLD_UP_POPUP_ERROR_TITLE3";
						strInfo = "SYS_BLD_UP_POPUP_ERROR_INFO3";
						break;
				}

				SetMsg("popupTextTitle", strTitle);
				SetMsg("popupTextInfo", strInfo);
				break;
			case STATE.EQUIP_BUILDUP_POPUP_WARNING2:
				Transform trans = GetTransform("popupWarningBuildupLimit");
				uiUtil.SetActive(trans, true);

				// untilPoint is the exp still usable before the capped level; obtainPoint is what
				// the materials give, shown in red. For example, a cap starting at cumulative
				// 1000, current exp 900 and materials worth 250 show 100 against 250.
				int untilPoint = m_buildupParam[(int)BUILDUP_PARAM.AFTER].min_exp - m_SelectEquipmentUnique.exp;
				int obtainPoint = CalcBuildupExpAll(m_SelectEquipmentUnique, FixSelectMaterials);
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", untilPoint);
				uiUtil.SetLabelMsg(trans, "Info_Set01/Num_Obj/NextPoint_Label", "SYS_NUM_3");
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", obtainPoint);
				uiUtil.SetLabelColor(trans, "Info_Set02/Num_Obj/Point_Label", Color.red);
				uiUtil.SetLabelMsg(trans, "Info_Set02/Num_Obj/Point_Label", "SYS_NUM_3");

				// Confirm commits regardless of the overflow, and back returns to the confirm
				// screen through OnTouchBack.
				euiButton.AddTouchEvent(trans, "Button_Confirm", OnTouchPopupWarningExecBuildup);
				euiButton.AddTouchEvent(trans, "Button_Back", OnTouchBack);
				euiButton.SetBackButton(trans, "Button_Back");
				
				uiUtil.SetLabelMsg(trans, "Info_Set01/Txt01_Label", "SYS_EQUIP_BUILDUP_WARNING_LIMIT_INFO1");
				uiUtil.SetLabelMsg(trans, "Info_Set02/Txt02_Label", "SYS_EQUIP_BUILDUP_WARNING_LIMIT_INFO2");
				uiUtil.SetLabelMsg(trans, "Img_Caution/Txt03_Label", "SYS_EQUIP_BUILDUP_WARNING_LIMIT_INFO3");
				break;
		}
	}

	/// <summary>
	/// 強化上限数更新.
	/// </summary>
	/// <param name="trans">Trans.</param>
	/// <param name="info">Info.</param>
	void UpdateBuildupLimitLabel(string trans, infoEquipmentUnique info)
	{
		// Falls back to a limit of 1 when there is no info or master data. The label is pivoted to
		// its top and placed at x 30.
		int max = 1;
		if (info != null && info.mEquipment != null) {
			max = info.mCommon.buildupLimit;
		}

		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", max);
		SetMsg(trans, "SYS_NUM_MAX_BUILD");

		Transform whTrans = GetTransform(trans);
		if (whTrans != null) {
			EarthUILabel whLabel = whTrans.GetComponent<EarthUILabel>();
			if (whLabel != null) {
				whLabel.pivot = UIWidget.Pivot.Top;
			}
			Vector3 whPos = whTrans.localPosition;
			whPos.x = 30.0f;
			whTrans.localPosition = whPos;
		}
	}

	/// <summary>
	/// 強化ポップアップパラメータの更新
	/// </summary>
	/// <param name="befor">Befor.</param>
	/// <param name="after">After.</param>
	void UpdateParamLabel(int befor, int after)
	{
		// The next value turns green only when it differs from the current one; the arrow and next
		// label are then shown.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", befor);
		SetMsg("popupChangeParamNow", "SYS_EQUIP_BASE_PARAM");

		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", after);
		SetMsg("popupChangeParamNext", "SYS_EQUIP_BASE_PARAM", befor == after ? Color.white : Color.green); 

		SetTransActive("popupChangeParamArrow", true);
		SetTransActive("popupChangeParamNext", true);
	}

	/// <summary>
	/// リスト追加チェック
	/// </summary>
	/// <param name="info">Info.</param>
	public bool SelectListAddCheck(infoEquipmentUnique info)
	{
		// Used as the armor list's add check, so artifacts cannot be picked as material.
		return (info.uniquePart != eEQUIPMENT_PART.ARTIFACT);
	}

	public override void OnFallThroughPress(bool isDown)
	{
		// Only the press-down edge is recorded; the result animation reads and clears this flag.
		if (isDown) {
			m_isTouch = true;
		}
	}

	/// <summary>
	/// 戻る.
	/// </summary>
	void OnTouchBack(GameObject obj)
	{
		// Ignored while the scene is not playing. Each screen steps back one level. Popup states
		// also close the popup and restore colliders; ERROR_TEXT2 returns to base selection and
		// ERROR_TEXT3 to material selection. COMP and COMP_SKILL are not handled here.
		bool isOk = false;

		if (!IsPlay()) {
			return;
		}
		switch(m_state) {
			case STATE.EQUIP_BUILDUP_BASE_SELECT:
				isEndScene = true;
				break;
			case STATE.EQUIP_BUILDUP_MAT_CONFIRM:
				ChangeState(STATE.EQUIP_BUILDUP_BASE_SELECT);
				SetupSelectBaseEquip();
				break;
			case STATE.EQUIP_BUILDUP_MAT_SELECT:
				ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
				SetupConfirmMaterial();
				break;
			case STATE.EQUIP_BUILDUP_POPUP_WARNING:
				ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
				isOk = true;
				break;
			case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT1:
				ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
				isOk = true;
				break;
			case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT2:
				ChangeState(STATE.EQUIP_BUILDUP_BASE_SELECT);
				isOk = true;
				break;
			case STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT3:
				ChangeState(STATE.EQUIP_BUILDUP_MAT_SELECT);
				isOk = true;
				break;
			case STATE.EQUIP_BUILDUP_POPUP_WARNING2:
				ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
				isOk = true;
				break;
		}

		if (isOk) {
			euiEquipmentBuildupPopup closeUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
			if (closeUI != null) {
				closeUI.UICloseStart(false);
			}
			ChangeColEnable(true);
		}
		// No refresh on exit, because UpdateProc closes the whole UI on the next frame.
		if (!isEndScene) {
			Refresh();
		}
	}

	/// <summary>
	/// 基礎武具リストTouch.
	/// </summary>
	/// <param name="eui">Eui.</param>
	void OnTouchEquip(euiIconItem eui)
	{
		// Accepted only during base selection with no upgrade sequence running.
		if (!IsPlay() || IsBuildupNow() || m_state != STATE.EQUIP_BUILDUP_BASE_SELECT ) {
			return;
		}
		infoEquipmentUnique equipInfo = eui.GetInfoEquip;
		if (equipInfo == null) {
			return;
		}
		// Colliders are switched off here. The next Setup* call, or a popup closed through
		// OnTouchBack, switches them back on.
		ChangeColEnable(false);

		// 強化上限に達している武具はエラー
		if (equipInfo.buildup >= equipInfo.mCommon.buildupLimit) {
			m_SelectEquipmentUnique = equipInfo;
			ChangeState(STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT2);
			Refresh();
			return;
		}
		// Choosing a new base clears the slotted materials and footer 2's selection, so materials
		// from another base do not carry over.
		m_SelectEquipmentUnique = equipInfo;
		if (FixSelectMaterials != null) {
			FixSelectMaterialsClear();
		}
		ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
		SetupConfirmMaterial();
		Refresh();
		if (m_listFooter2UI != null) {
			m_listFooter2UI.OnTouchSelectClear(null);
		}
	}

	/// <summary>
	/// 素材選択へ移動.
	/// </summary>
	/// <param name="obj"></param>
	void OnTouchMoveSceneSelectMat(GameObject obj)
	{
		if (m_state != STATE.EQUIP_BUILDUP_MAT_CONFIRM) {
			return;
		}

		if (IsBuildupNow()) {
			return;
		}

		ChangeState(STATE.EQUIP_BUILDUP_MAT_SELECT);
		// TryGetTouchMatNo succeeds for a numbered slot frame and gives its index, which starts
		// single-pick mode for that slot; the reselect button gives multi-select.
		m_isMultiSelect = !euiBuildupUtil.TryGetTouchMatNo(obj, out m_selectSlotNo);
		SetupSelectMaterial();
		Refresh();
	}

	/// <summary>
	/// 武具素材解除.
	/// </summary>
	/// <param name="obj">Object.</param>
	void OnTouchTakeOffMaterial(GameObject obj)
	{
		if (m_state != STATE.EQUIP_BUILDUP_MAT_CONFIRM) {
			return;
		}

		if (obj == null || IsBuildupNow()) {
			return;
		}

		// A negative number means the touched object is not a take-off button; the slot is emptied
		// and the confirm screen is rebuilt in refresh mode.
		int no = euiBuildupUtil.TouchRemoveMatNo(obj);
		if (no >= 0) {
			m_multiSelectInfo.SetInfo (null, no);

			// UI再設定
			SetupConfirmMaterial(true);
		}
	}

	/// <summary>
	/// 武具素材選択Touch.
	/// </summary>
	/// <param name="eui"></param>
	void OnTouchSelectMaterial(euiIconItem eui)
	{
		if (m_state != STATE.EQUIP_BUILDUP_MAT_SELECT) {
			return;
		}

		// Rejects the base item itself, items equipped on a character or as looks, and faded
		// icons. Items with a locked main skill switch to ERROR_TEXT3 instead.
		infoEquipmentUnique info = eui.GetInfoEquip;
		euiEquipIconList selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
		if (info != null) {
			// 自分自身は選択できない
			if (info == m_SelectEquipmentUnique) {
				return;
			}

			int equipech = 0;
			if (eui.GetEquipCharacter(out equipech) != null) {
				return;
			}
			if (eui.GetEquipCharacterLooks() != null) {
				return;
			}
			if (eui.IsFade()) {
				return;
			}
			if (info.IsLockMainSkill(null)) {
				ChangeState(STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT3);
				return;
			}
		}

		bool isAdd = true;
		// An already marked icon is toggled off. A new pick is ignored once eight are marked.
		if (eui.dispSetting.cursorSelect >= 0) {
			// 既に選択されているので解除
			isAdd = false;
		} else {
			if (selectList.iconSelectCount >= selectMax) {
				isAdd = false;
				return;
			}
		}

		selectList.OnTouchIconCursorSelect (eui.GetInfoEquip);
		List<infoEquipmentUnique> whList = selectList.GetSelectInfoList ();

		UpdateSelectMaterialFooterData(whList);
		UpateSelectInfoLabel(selectList);

		UpdateMaterialListDark();

		// In single-pick mode the pick goes straight into the chosen slot and the screen returns
		// to confirm.
		if (!m_isMultiSelect) {
			m_multiSelectInfo.SetInfo(eui.GetInfoEquip, m_selectSlotNo);
			ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
			SetupConfirmMaterial ();
			Refresh();
		}
	}

	/// <summary>
	/// 武具素材選択確定ボタン.
	/// </summary>
	/// <param name="obj">Object.</param>
	void OnTouchSelectMaterialFix(GameObject obj)
	{
		// Commits the multi-select picks into the slots and returns to the confirm screen.
		if (obj == null) {
			return;
		}

		FixSelectMaterial();

		ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
		SetupConfirmMaterial();
		Refresh();
	}

	/// <summary>
	/// 強化実行Touch.
	/// </summary>
	/// <param name="obj">Object.</param>
	void OnTouchBuildup(GameObject obj)
	{
		// Checked in this order: enough gold (else ERROR_TEXT1), overflow past the upgrade limit
		// (WARNING2), a material that needs a warning (WARNING), and otherwise commit. Refresh
		// runs before the effect coroutine starts.
		if (m_state != STATE.EQUIP_BUILDUP_MAT_CONFIRM) {
			return;
		}

		bool nextpopup = false;

		// 武具強化ポップアップ表示中なら何もしない
		if (SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiEquipmentBuildupPopup>()) {
			return;
		}
		if (obj == null) {
			return;
		}
		if (!IsSelectMaterial()) {
			return;
		}

		int cost = GetCost(m_SelectEquipmentUnique, GetSelectMatCount());
		int haveGold = euiBaseUtil.GetHaveMoney();
		if (cost > haveGold) {
			ChangeState(STATE.EQUIP_BUILDUP_POPUP_ERROR_TEXT1);
		} else {
			int addPoint = CalcBuildupExpAll(m_SelectEquipmentUnique, FixSelectMaterials);
			// Overflow means the projection is capped and the current exp plus the points exceed
			// the capped level's start. For example, a cap at 1000 with 900 + 150 warns, while 900
			// + 100 does not.
			if (m_buildupParam[(int)BUILDUP_PARAM.AFTER].maxlv
				&& m_buildupParam[(int)BUILDUP_PARAM.AFTER].min_exp < m_SelectEquipmentUnique.exp + addPoint) {
				ChangeState(STATE.EQUIP_BUILDUP_POPUP_WARNING2);
			} else if (CheckBuildupWarning()) {	// 警告ダイアログ
				ChangeState(STATE.EQUIP_BUILDUP_POPUP_WARNING);
			} else {	// Ok
				ChangeState(STATE.EQUIP_BUILDUP_POPUP_COMP);
				ExecBuildup();
				nextpopup = true;
			}
		}
		Refresh();

		if (nextpopup) {
			coroutineBuildup = StartBuildup();
			StartCoroutine(coroutineBuildup);
		}
	}

	// 警告ダイアログOk
	void OnTouchPopupWarningExecBuildup(GameObject obj)
	{
		// Reached from the warning popups; it commits without re-checking gold and closes the
		// popup.
		ChangeState(STATE.EQUIP_BUILDUP_POPUP_COMP);
		ExecBuildup();
		Refresh();

		coroutineBuildup = StartBuildup();
		StartCoroutine(coroutineBuildup);

		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (popupUI != null) {
			popupUI.UICloseStart(false);
		}
	}
	
	// 基礎武具選択に戻る
	void OnTouchPopupChangeEquip(GameObject obj)
	{
		// Leaves the completion popup for base selection and keeps the upgraded item's new values.
		ChangeState(STATE.EQUIP_BUILDUP_BASE_SELECT);
		SetupSelectBaseEquip();
		Refresh();
		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (popupUI != null) {
			popupUI.UICloseStart(false);
		}
	}

	// 素材探しに戻る
	void OnTouchPopupSelectMaterial(GameObject obj)
	{
		// Does nothing once the upgrade reached its limit, which matches the disabled "continue"
		// button.
		if (!m_buildupParam[(int)BUILDUP_PARAM.AFTER].maxlv) {
			ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
			SetupConfirmMaterial();
			Refresh();
			euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
			if (popupUI != null) {
				popupUI.UICloseStart(false);
			}
		}
	}
	
	// 最初の画面に戻る.
	void OnTouchPopupReturnBase(GameObject obj)
	{
		// The scene exit itself happens in UpdateProc on the next frame.
		isEndScene = true;
		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (popupUI != null) {
			popupUI.UICloseStart(false);
		}
	}

	/// <summary>
	/// Same as the buildup popup handlers, but closes the skill popup; these three are passed to
	/// m_SkillBuildupInfo in Setup.
	/// </summary>
	void OnTouchPopupChangeEquip_Skill(GameObject obj)
	{
		ChangeState(STATE.EQUIP_BUILDUP_BASE_SELECT);
		SetupSelectBaseEquip();
		Refresh();
		euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
		if (popupUI != null) {
			popupUI.UICloseStart(false);
		}
	}

	// 素材探しに戻る
	void OnTouchPopupSelectMaterial_Skill(GameObject obj)
	{
		if (!m_buildupParam[(int)BUILDUP_PARAM.AFTER].maxlv) {
			ChangeState(STATE.EQUIP_BUILDUP_MAT_CONFIRM);
			SetupConfirmMaterial();
			Refresh();
			euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
			if (popupUI != null) {
				popupUI.UICloseStart(false);
			}
		}
	}
	
	// 最初の画面に戻る.
	void OnTouchPopupReturnBase_Skill(GameObject obj)
	{
		isEndScene = true;
		euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
		if (popupUI != null) {
			popupUI.UICloseStart(false);
		}
	}

	/// <summary>
	/// 素材選択をクリア.
	/// </summary>
	void OnTouchSelectClear(GameObject obj)
	{
		// Clears every pick in material selection and zeroes footer 2's points and cost before the
		// labels are recomputed.
		if (m_state != STATE.EQUIP_BUILDUP_MAT_SELECT) {
			return;
		}

		// クリア
		euiEquipIconList selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
		m_listFooter2UI.OnTouchSelectClear(obj);
		m_listFooter2UI.SetMsgPoint(null, 0);

		m_listFooter2UI.CostGold = 0;
		m_listFooter2UI.UpdateMsgNumCost();

		selectList.ResetCursorSelect();

		UpdateSelectMaterialFooterData();
		UpateSelectInfoLabel(selectList);
		UpdateMaterialListDark();

		UpateSelectInfoLabel(selectList);

		euiBuildupUtil.SetHeaderButtonLabel(m_go_ButtonClear.transform, selectList.iconSelectCount, selectMax);
	}

	/// <summary>
	/// スキップ.
	/// </summary>
	/// <param name="obj">Object.</param>
	void OnTouchSkip(GameObject obj)
	{
		// Forwarded to LvupSkip so that the gauge jumps to its final level.
		LvupSkip();
	}

	/// <summary>
	/// 選択された武具素材を確定する.
	/// </summary>
	void FixSelectMaterial()
	{
		// Copies the list's current picks into the slots. When no list exists, the slots are
		// emptied.
		euiEquipIconList selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
		if (selectList != null) {
			List<infoEquipmentUnique> whList = selectList.GetSelectInfoList ();
			if (whList != null) {
				FixSelectMaterials = new System.Collections.Generic.List<infoEquipmentUnique>(whList);
			}
		} else {
			if (FixSelectMaterials == null) {
				FixSelectMaterials = new System.Collections.Generic.List<infoEquipmentUnique>();
			}
			FixSelectMaterialsClear();
		}
	}

	/// <summary>
	/// 素材選択カーソルの再設定.
	/// </summary>
	void ResetupSelectMaterial()
	{
		// Clears every cursor and marks each committed material by part and unique id.
		euiEquipIconList selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
		if (selectList != null) {
			selectList.ResetCursorSelect();
			if (FixSelectMaterials != null) {
				foreach (infoEquipmentUnique info in FixSelectMaterials) {
					selectList.SetCursorSelect(info.uniquePart, info.uniqueId, 1);
				}
			}
		}
	}

	// 強化消費コストの計算
	int GetCost(infoEquipmentUnique base_info, int mat_num)
	{
		// Stays zero until the tutorial flag is set, so the tutorial upgrade is free. Otherwise
		// the cost comes from the base level, the material count and two master factors.
		int cost = 0;
		if (SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.TUT_WeaponBuild_001)) {
			if (base_info == null || mat_num < 0) {
				return 0;
			}
			int f_a = SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("BUILDUP_EQUIP_COST_FACTOR", 0);
			float f_b = SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("BUILDUP_EQUIP_COST_FACTOR2", 0);

			cost = Earth.Asm.Method.Base.GetBuildupEquipCost(base_info.buildup, mat_num, f_a, f_b);
		}
		return cost;
	}

	/// <summary>
	/// 基礎武具と素材のリストから、獲得ポイントを求める.
	/// </summary>
	/// <param name="base_info">基礎武具.</param>
	/// <param name="list">素材リスト.</param>
	int CalcBuildupExpAll(infoEquipmentUnique base_info, System.Collections.Generic.List<infoEquipmentUnique> list, out float tmpExp)
	{
		// Sums the per-material float exp first and converts once through GetBuildupEquipExp2.
		// tmpExp receives the raw sum for later scaling by the result tier; a null list gives 0.
		tmpExp = 0.0f;
		float buildup_exp = 0;
		if (list == null) {
			return 0;
		}
		foreach (infoEquipmentUnique mat_info in list) {
			buildup_exp += CalcBuildupExp(base_info, mat_info);
		}
		tmpExp = buildup_exp;
		return Earth.Asm.Method.Base.GetBuildupEquipExp2(buildup_exp, success_factor);
	}
	int CalcBuildupExpAll(infoEquipmentUnique base_info, System.Collections.Generic.List<infoEquipmentUnique> list)
	{
		float dummy;
		return CalcBuildupExpAll(base_info, list, out dummy);
	}

	float CalcBuildupExp(infoEquipmentUnique base_info, infoEquipmentUnique mat_info)
	{
		// Both master factors default to 0. The material's base exp and level and the categories
		// of both items feed the formula.
		float f_a = SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("BUILDUP_EQUIP_EXP_FACTOR", 0);
		float f_b = SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("BUILDUP_EQUIP_EXP_CATEGORY_FACTOR", 0);
		return Earth.Asm.Method.Base.GetBuildupEquipExp(mat_info.mEquipment.buildupExp,
			                mat_info.buildup,
							f_a, f_b,
							mat_info.mEquipment.category, base_info.mEquipment.category);
	}

	// スキル強化経験値.
	int CalcBuildupSkillExp(infoEquipmentUnique base_info_equip, infoSkillOrb base_info, infoSkillOrb mat_info)
	{
		// Non-zero only when both skills have the same id. The amount comes from a master key
		// built from the base item's rarity, for example "BUILDUP_EQUIP_SKILL_P_RARE_3" for rarity
		// 3.
		int addExp = 0;
		int rare = 0;
		if (base_info_equip != null && base_info != null && mat_info != null &&
		    string.Compare(base_info.skillId, mat_info.skillId) == 0) {
			if (base_info_equip.isWeapon) {
				rare = base_info_equip.mEquipmentWeapon.rare;
			} else {
				rare = base_info_equip.mEquipmentProtector.rare;
			}
			addExp = SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("BUILDUP_EQUIP_SKILL_P_RARE_" + rare, 0);
		}
		return addExp;
	}

	/// <summary>
	/// 素材選択フッター情報の更新.
	/// </summary>
	/// <param name="calcList">Calc list.</param>
	void UpdateSelectMaterialFooterData(List<infoEquipmentUnique> calcList = null)
	{
		// A supplied calcList, the live picks, takes precedence over the committed slots. Points
		// and cost are shown only in multi-select; the owned count is always refreshed.
		euiEquipIconList selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;

		m_listFooter2UI.UpdateMsgNumSelect();
		if (m_isMultiSelect == true) {
			// ポイント更新
			int point = CalcBuildupExpAll(m_SelectEquipmentUnique, calcList == null ? FixSelectMaterials : calcList);
			m_listFooter2UI.PointNum = point;
			m_listFooter2UI.UpdateMsgPoint();

			// 消費ゴールド更新
			int matCount = selectList != null ? selectList.iconSelectCount : 0;
			int cost = GetCost(m_SelectEquipmentUnique, matCount);
			m_listFooter2UI.CostGold = cost;
			m_listFooter2UI.UpdateMsgNumCost();
		}

		// 所持数
		int haveItemLimit = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.EQUIPMENT);
		int haveItemNow = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.EQUIPMENT);
		m_listFooter2UI.SetMsgNum(null, haveItemNow, haveItemLimit);
	}

	/// <summary>
	/// 所持武具数を返す.
	/// </summary>
	int GetEquipmentHaveNum()
	{
		int output = 0;
		eEQUIPMENT_PART part;
		// Walks every part from WEAPON to ARTIFACT, relying on enum order; weapons come from one
		// query and each armor part from another.
		for (part = eEQUIPMENT_PART.WEAPON; part <= eEQUIPMENT_PART.ARTIFACT; part++) {
			List<infoEquipmentUnique> list = (part == eEQUIPMENT_PART.WEAPON)?
			                                 SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapons(null, null):			// 武具
											 SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtectors(null, part, null);		// 防具
			if (list != null) {
				output += list.Count;
			}
		}
		return output;
	}

	/// <summary>
	/// 素材選択情報ラベルの更新
	/// </summary>
	void UpateSelectInfoLabel(euiEquipIconList list)
	{
		// Uses the list's live picks, not the slots, for the cost, the points and the "n / 8"
		// header.
		List<infoEquipmentUnique> whList = list.GetSelectInfoList ();
		euiBuildupUtil.SetGoldLabel(
			m_listFooter2UI.Trans, GetCost(m_SelectEquipmentUnique, whList.Count), euiBaseUtil.GetHaveMoney()
			, m_go_GoldFail, "SYS_FOOTER_INFO_0", false);

		int point = CalcBuildupExpAll(m_SelectEquipmentUnique, list.GetSelectInfoList());
		euiBuildupUtil.SetHeaderBuildupPoint(m_go_ButtonClear.transform, point);
		euiBuildupUtil.SetHeaderButtonLabel(m_go_ButtonClear.transform, whList.Count, selectMax);
	}

	/// <summary>
	/// 素材に警告対象の武具が含まれているか.
	/// </summary>
	bool CheckBuildupWarning()
	{
		// Stops at the first material that needs a warning; having no materials means no warning.
		bool isWarning = false;
		if (GetSelectMatCount() <= 0) {
			return false;
		}
		foreach (infoEquipmentUnique info in FixSelectMaterials) {
			if (CheckBuildupWarnig(info)) {
				isWarning = true;
				break;
			}
		}
		return isWarning;
	}

	/// <summary>
	/// 警告対象か.
	/// </summary>
	/// <returns><c>true</c>, if buildup warnig was checked, <c>false</c> otherwise.</returns>
	bool CheckBuildupWarnig(infoEquipmentUnique infoEquip)
	{
		// All five check options of CheckWarnigEquip are turned on.
		return euiBaseCommon.CheckWarnigEquip(infoEquip, true, true, true, true, true);
	}

	/// <summary>
	/// 強化ゲージ制御パラメータ
	/// </summary>
	/// <param name="info_equip_befor">Info equip befor.</param>
	/// <param name="add_exp">Add exp.</param>
	void CreateBuildupParam(infoEquipmentUnique info_equip_befor, int add_exp, infoEquipmentUnique info_equip_after = null)
	{
		// Treats GetExp(level) as the cumulative exp at which a level begins. For example, with
		// thresholds 0, 100, 250 and 450, base level 1 with exp 130 and add 200 gives 330, so
		// level 2. The before side is exp 30 in 100..250, and the after side exp 80 in 250..450.
		int gauge_range1_bef = info_equip_befor.mExp.GetExp(info_equip_befor.buildup);
		int gauge_range2_bef = info_equip_befor.mExp.GetExp(info_equip_befor.buildup + 1);
		int befor_exp = info_equip_befor.exp - gauge_range1_bef;
		int tmp_add_exp = info_equip_befor.exp + add_exp;

		int befor_level = info_equip_befor.buildup;
		int after_level = info_equip_befor.mExp.GetLevel(tmp_add_exp);
		// When the upgraded item is given, its real level replaces the projection, and its exp is
		// used further below.
		if (info_equip_after != null) {
			after_level = info_equip_after.buildup;
		}

		bool isMax = false;
		// Reaching the limit clamps the level and the exp to the start of the capped level and
		// marks both sides maxlv. In the example with limit 2, the after exp becomes 0.
		if (after_level >= info_equip_befor.mCommon.buildupLimit) {
			after_level = info_equip_befor.mCommon.buildupLimit;
			tmp_add_exp = info_equip_befor.mExp.GetExp(after_level);
			isMax = true;
		}

		int gauge_range1_after = info_equip_befor.mExp.GetExp(after_level);
		int gauge_range2_after = info_equip_befor.mExp.GetExp(after_level + 1);

		int after_exp = tmp_add_exp - gauge_range1_after;
		if (info_equip_after != null) {
			after_exp = info_equip_after.exp - gauge_range1_after;
		}

		// Both entries are created on first use and then overwritten in place.
		if (m_buildupParam[(int)BUILDUP_PARAM.BEFOR] == null) {
			m_buildupParam[(int)BUILDUP_PARAM.BEFOR] = new buildupParam();
		}
		buildupParam paramBefor = m_buildupParam[(int)BUILDUP_PARAM.BEFOR];
		paramBefor.exp = befor_exp;
		paramBefor.min_exp = gauge_range1_bef;
		paramBefor.max_exp = gauge_range2_bef;
		paramBefor.buildup = info_equip_befor.buildup;
		paramBefor.param = GetBuildupLevelParam(info_equip_befor, befor_level);
		paramBefor.maxlv = isMax;

		if (m_buildupParam[(int)BUILDUP_PARAM.AFTER] == null) {
			m_buildupParam[(int)BUILDUP_PARAM.AFTER] = new buildupParam();
		}
		buildupParam paramAfter = m_buildupParam[(int)BUILDUP_PARAM.AFTER];
		paramAfter.exp = after_exp;
		paramAfter.min_exp = gauge_range1_after;
		paramAfter.max_exp = gauge_range2_after;
		paramAfter.buildup = after_level;
		paramAfter.param = GetBuildupLevelParam(info_equip_befor, after_level);
		paramAfter.maxlv = isMax;
	}

	/// <summary>
	/// 強化値に応じた能力値取得.
	/// </summary>
	/// <returns>The buildup level parameter.</returns>
	/// <param name="info">Info.</param>
	/// <param name="level">Level.</param>
	int GetBuildupLevelParam(infoEquipmentUnique info, int level)
	{
		// The base attack (weapons) or defense (armor) plus the level bonus from
		// CalcEquipmentLevelVal, scaled by the limit and buildupValueMax; null gives 0.
		if (info == null) {
			return 0;
		}

		int output;
		if (info.isWeapon) {
			output = info.mEquipment.atk + EarthUtil.CalcEquipmentLevelVal(level, info.mCommon.buildupLimit, 0, info.mCommon.buildupValueMax);
		} else {
			output = info.mEquipment.def + EarthUtil.CalcEquipmentLevelVal(level, info.mCommon.buildupLimit, 0, info.mCommon.buildupValueMax);
		}

		return output;
	}

	/// <summary>
	/// 武具強化ゲージ更新.
	/// </summary>
	void UpdateExpGauge(euiGaugeAnimator gaugeAnimator, bool first = false)
	{
		// The bar's range is the width of the before level. If the level rises, the bar fills
		// completely; in the example, the width is 150 and the bar goes to 150.
		int value_new = m_buildupParam[(int)BUILDUP_PARAM.AFTER].exp;
		int value_max = m_buildupParam[(int)BUILDUP_PARAM.BEFOR].max_exp - m_buildupParam[(int)BUILDUP_PARAM.BEFOR].min_exp;

		value_new = m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup > m_buildupParam[(int)BUILDUP_PARAM.BEFOR].buildup ? value_max : value_new;

		// The start value is set without animation and then animated to the target, but only when
		// something changed or the caller forces it.
		if (!gaugeAnimator.IsNoChange(value_new, value_max) || first) {
			gaugeAnimator.SetValue(m_buildupParam[(int)BUILDUP_PARAM.BEFOR].exp,	false, value_max, -1);
			gaugeAnimator.SetValue(value_new, true, value_max, -1);
		}
	}

	/// <summary>
	/// Builds a separate infoEquipmentUnique from the source's fields and its six skill orb ids,
	/// then copies the six orb categories.
	/// </summary>
	public static void CopyEquipInfo(out infoEquipmentUnique dest, ref infoEquipmentUnique src) {
		dest = new infoEquipmentUnique(src.isWeapon, src.uniqueId, src.id, src.uniquePart, src.exp, src.favorite,
			src.skillOrbIds[0], src.skillOrbIds[1], src.skillOrbIds[2], src.skillOrbIds[3], src.skillOrbIds[4], src.skillOrbIds[5],
			0);
		dest.skillOrbCategorys[0] = src.skillOrbCategorys[0];
		dest.skillOrbCategorys[1] = src.skillOrbCategorys[1];
		dest.skillOrbCategorys[2] = src.skillOrbCategorys[2];
		dest.skillOrbCategorys[3] = src.skillOrbCategorys[3];
		dest.skillOrbCategorys[4] = src.skillOrbCategorys[4];
		dest.skillOrbCategorys[5] = src.skillOrbCategorys[5];
	}

	/// <summary>
	/// 素材リスト明暗更新
	/// </summary>
	private void UpdateMaterialListDark()
	{
		euiEquipIconList selectList = null;

		if (m_SelectEquipmentUnique != null){
			selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
		}

		// isMax is shared with the per-icon callback and must be set before the callback runs over
		// the icons.
		isMax = false;
		if (selectList == null){
			return;
		}

		isMax = (selectList.iconSelectCount >= selectMax);

		// Registering itself as the display-in callback dims icons that scroll into view later
		// too.
		selectList.SetDsipInCB(UpdateMaterialListDark);

		selectList.ActionToAllDispIcon (UpdateMaterialListDark);

		if (m_SelectEquipmentUnique != null) {
			selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
			UpateSelectInfoLabel(selectList);
		}
	}

	/// <summary>
	/// True when eight materials are marked; unmarked icons are then dimmed.
	/// </summary>
	private bool isMax = false;

	/// <summary>
	/// リストアイテム明暗切替コールバック.
	/// </summary>
	/// <param name="icon">Icon.</param>
	/// <param name="index">Index.</param>
	private void UpdateMaterialListDark(euiIconItem icon, int index)
	{
		bool isPixMode = false;
		bool isDark = false;

		if (icon == null) {
			return;
		}
		infoEquipmentUnique info = icon.GetInfoEquip;
		if (info == null) {
			return;
		}

		// Dims icons that cannot be picked: unmarked ones once the list is full, the base item
		// itself (which also hides its skill points) and favorites.
		isDark = (icon.dispSetting.cursorSelect < 0) && isMax;
		if (!isDark) {
			bool was = ((info.uniquePart == m_SelectEquipmentUnique.uniquePart)
			            && (info.uniqueId == m_SelectEquipmentUnique.uniqueId)) ;
			isDark = was;
			isPixMode = was;
		}
		if (!isDark) {
			isDark = info.favorite > 0;
		}
		// The panel is redrawn only when the dim state actually changes.
		if (icon.dispSetting.fadeForced != isDark) {
			icon.dispSetting.fadeForced = isDark;
			icon.UpdateIconPanel(false);
		}

		euiEquipIconList selectList;

		// Detail-mode icons keep the label at zero alpha. Other icons follow the shared fade
		// controller, cycling between the name and the exp the item would give.
		euiLabelFadeAnim animLabel = uiUtil.FindComponent<euiLabelFadeAnim>(icon.m_panel.obj.transform, null);
		if (animLabel != null) {
			if (icon.dispSetting.detailMode) {
				animLabel.SetupAlphaCB(euiLadelFadeAnimControler.GetAlphaZero, null, null);
			} else {
				animLabel.SetupAlphaCB(m_pointFadeControler.GetAlpha, m_pointFadeControler.ResetAlpha, m_pointFadeControler.IsAdd);
			}
			// point
			float pointExp = CalcBuildupExp(m_SelectEquipmentUnique, info);
			// The float exp is rounded up for display, so 12.2 shows as 13.
			string point = Mathf.CeilToInt(pointExp).ToString();

			animLabel.ResetContents();
			string nameId = null;
			string plusText = null;
			animLabel.AddContents(icon.GetItemNameString(ref nameId, ref plusText, true));
			animLabel.AddContents(point);
		}

		// The "selected" label is cloned from the template once per icon and kept as a child, then
		// shown only on the base item.
		Transform selectedLabelTrans = icon.transform.FindChild(m_go_SelectLabel.name);
		bool selectLabel;
		if (m_SelectEquipmentUnique != null && info.uniqueId == m_SelectEquipmentUnique.uniqueId) {
			if (selectedLabelTrans == null) {
				GameObject labelObj = Instantiate(m_go_SelectLabel);
				labelObj.name = m_go_SelectLabel.name;
				selectedLabelTrans = labelObj.transform;
				uiUtil.SetDepth(labelObj, 320);

				selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
				float posY = 0.0f;
				// Big icons place the label at y -25 for armor and for weapons with more than
				// three skill slots, and at 0 otherwise.
				if (selectList.IsIconBig()) {
					if ((m_SelectEquipmentUnique.isWeapon && icon.m_skillSlotCount > 3) || !m_SelectEquipmentUnique.isWeapon) {
						posY = -25.0f;
					} else {
						posY = 0.0f;
					}
				}
				
				SetPosY(labelObj, posY);
			}

			uiUtil.SetParent(selectedLabelTrans, icon.transform);
			uiUtil.SetActive(selectedLabelTrans,	true);

			selectLabel = true;
			uiUtil.SetLabelMsg(selectedLabelTrans, "Label", m_SelectEquipmentUnique.isWeapon ? "SYS_BLD_UP_SUBTITILE_W" : "SYS_BLD_UP_SUBTITILE_P");
		} else {
			selectLabel = false;
		}
		if (selectedLabelTrans != null) {
			uiUtil.SetActive(selectedLabelTrans,	selectLabel);
		}

		// スキル強化ポイント
		int addExp = GetCalcBuildupSkillExp(m_SelectEquipmentUnique, icon.GetInfoEquip);
		// Skill points show only for a matching skill on an item that is neither the base nor
		// labeled.
		bool isDispPoint = ((addExp > 0) && !isPixMode && !selectLabel);

		string id = "SYS_SKILL_BUILDUP_SKILL_P";
		if (isDispPoint) {
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", addExp);
			uiUtil.SetLabelMsg(icon.m_panel.labelPoint, id);
		}
		uiUtil.SetActive(icon.m_panel.labelPoint.gameObject, isDispPoint);

		if (m_SelectEquipmentUnique != null) {
			selectList = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;
			// Restarts the list's point fade so that new labels join the shared cycle.
			selectList.StartPointFadeMng();
		}
	}

	/// <summary>
	/// 基礎武具リストアイテム明暗切替.
	/// </summary>
	public void UpdateBaseListDark()
	{
		// Passes the per-icon callback so each shown base icon is re-dimmed.
		m_equipTabList.UpdateListDark(UpdateBaseListDark, null);
	}

	/// <summary>
	/// 基礎武具リスト更新.
	/// </summary>
	public void UpdateBaseList()
	{
		UpdateBaseListDark();
		m_equipTabList.UpdateListStart();
	}

	/// <summary>
	/// 基礎武具リストアイテム明暗切替コールバック.
	/// </summary>
	/// <param name="icon">Icon.</param>
	/// <param name="index">Index.</param>
	private void UpdateBaseListDark(euiIconItem icon, int index)
	{
		bool isDark = false;

		if (icon == null) {
			return;
		}
		infoEquipmentUnique info = icon.GetInfoEquip;
		if (info == null) {
			return;
		}

		if (!isDark) {
			// Base items already at their upgrade limit are dimmed.
			isDark = info.buildup >= info.mCommon.buildupLimit;
		}

		if (icon.dispSetting.fadeForced != isDark) {
			icon.dispSetting.fadeForced = isDark;
			icon.UpdateIconPanel(false);
		}
	}

	#region 演出
	/// <summary>
	/// 武具強化ゲージ
	/// </summary>
	private void InitBuildupExpGaugeAnim()
	{
		// Lets UpdateProc start the gauge coroutine once more for the new popup.
		m_gaugeAnimFirst = false;
	}
	private void UpdateBuildupExpGaugeAnim()
	{
		// Starts ResultGaugeEvent once per popup, after the popup's gauge animator exists.
		if (m_gaugeAnimFirst == false && gaugeAnimPopup != null) {
			m_gaugeAnimFirst = true;
			coroutineResultGauge = ResultGaugeEvent();
			StartCoroutine(coroutineResultGauge);
		}
	}

	// ゲージアニメーション終了
	private void OnGaugeEndAnim()
	{
		// Runs when a gauge fill ends and from LvupSkip. It decides whether another level-up step
		// follows or the result starts. For example, going from level 1 to 3 without the cap shows
		// level-ups at 2 and 3, then the result.
		if (gaugeAnimPopup == null) {
			return;
		}

		int nowLevel = m_gaugeAnimNowLevel;
		// On skip it jumps over all remaining levels; otherwise it advances one level.
		int levelBase = (m_isSkip && m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup != nowLevel)
			? (m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup - nowLevel) : 1;
		bool next = (nowLevel < m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup);

		bool isBeating_MAX = false;
		// The last step onto a capped level shows the level-up effect but no further gauge fill.
		if (next && nowLevel + levelBase >= m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup) {
			if (m_buildupParam[(int)BUILDUP_PARAM.AFTER].maxlv) {
				next = false;
				isBeating_MAX = true;
			}
		}

		// Skip snaps the gauge to the final level, cancels any level-up in progress together with
		// its copied name, and then plays one final level-up or the result.
		if (m_isSkip) {
			m_gaugeAnimNowLevel = m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup;
			StartGaugeNextLevel(m_isSkip);
			UpdatePanel();

			if (coroutineLvupDisp != null) {
				StopCoroutine(coroutineLvupDisp);
				coroutineLvupDisp = null;
				DispOffLevelUp(m_namePlusCopy_tmp, m_iconEquip_tmp);
			}
			coroutineLvupDisp = StartLvup(next, isBeating_MAX);
			StartCoroutine(coroutineLvupDisp);
		} else {
			if (next || isBeating_MAX) {
				coroutineLvupDisp = StartLvup(next, isBeating_MAX);
				StartCoroutine(coroutineLvupDisp);
			} else {
				coroutineResultDisp = ResultDispEvent();
				StartCoroutine(coroutineResultDisp);
				UpdatePanel();
			}
		}
	}

	// レベルアップ表示
	GameObject m_namePlusCopy_tmp = null;
	/// <summary>
	/// The copied name label and icon from the last level-up, kept so that skip can remove them.
	/// </summary>
	euiIconItem m_iconEquip_tmp = null;
	/// <summary>
	/// Shows the level-up effect for 1.5 seconds, which skip can shorten. It then fills the next
	/// level or, on the last step or after skip, starts the result. It always removes the copied
	/// name before finishing.
	/// </summary>
	private IEnumerator StartLvup(bool next, bool limit)
	{
		m_namePlusCopy_tmp = null;
		m_iconEquip_tmp = null;
		if (next || limit) {
			DispLevelUp(out m_namePlusCopy_tmp, out m_iconEquip_tmp);
			// Wait
			yield return CoroutineMng.Start(WaitTime(1.5f));
			// Gone
			if (m_ui_Lvup != null) {
				Earth.BaseUI.BaseObject.DispOff(m_ui_Lvup);
			}
		}
		if (next && !m_isSkip) {
			// Next level
			StartGaugeNextLevel();
		} else {
			// Result.
			coroutineResultDisp = ResultDispEvent();
			StartCoroutine(coroutineResultDisp);
			UpdatePanel();
			SetTransActive("popupBtnSkip", false);
		}
		DispOffLevelUp(m_namePlusCopy_tmp, m_iconEquip_tmp);
		coroutineLvupDisp = null;
	}

	/// <summary>
	/// レベルアップ演出表示.
	/// </summary>
	private void DispLevelUp(out GameObject name_copy, out euiIconItem icon_equip)
	{
		// Plays the jingle unless one is already playing. Without skip it also raises the gauge
		// level, because skip sets the level itself.
		if (!SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true)) {
			SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleLEVELUP", false, false, null);
		}

		if (!m_isSkip) {
			SetGaugeNextLevel();
		}

		euiEquipmentBuildupPopup classes = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		Transform parent = classes != null ? classes.GetOffsetTrans() : null;
		Vector3 ofs = new Vector3(25.0f, 285.0f, 0);

		name_copy = null;
		icon_equip = null;
		if (classes != null && classes.m_EquipPanelBuildup != null) {
			icon_equip = classes.m_EquipPanelBuildup;
			icon_equip.dispSetting.dispBuildup = false;
			icon_equip.UpdateDetailEqName();
			Transform trans = icon_equip.m_detail.eqLabelName.transform;
			float width = 0;
			if (trans != null) {
				parent = trans;
				width = GetLabelWidth(icon_equip.m_detail.eqLabelName);
				ofs = new Vector3(width, 0, 0);

				// 名前をコピーして表示する
				name_copy = Instantiate(parent.gameObject);
				// A copy of the name label pops next to the original, shows the new level text,
				// and becomes the anchor of the effect. Without a name label, the effect falls
				// back to the popup offset at (25, 285).
				if (name_copy != null) {
					uiUtil.SetParent(name_copy.transform, parent.parent);
					Poyon poyon = NGUITools.AddMissingComponent<Poyon>(name_copy);
					poyon.poyonStart(30.0f);
					euiLayoutBase.SetLabelMsg(name_copy.transform, icon_equip.GetBuildupString());
					name_copy.transform.localPosition = new Vector3(parent.localPosition.x + width * parent.localScale.x, parent.localPosition.y, parent.localPosition.z);
					ofs = new Vector3(60.0f / parent.localScale.x, 0.0f);
					parent = name_copy.transform;
				}
			}
		}

		string[] open = new string[] {"open"};
		int sortingOrder = 300;
		Earth.BaseUI.BaseObject.Info info = new Earth.BaseUI.BaseObject.Info(
				classes,
				AB_LVUP_EFFECT,
				ofs,
				1.0f,
				parent,
				open,
				sortingOrder,
				m_ui_Lvup
			);
		m_ui_Lvup = Earth.BaseUI.BaseObject.Disp(info);
	}

	private void DispOffLevelUp(GameObject name_copy, euiIconItem icon_equip)
	{
		// Restores the level display on the real name, coloured when the level rose, and destroys
		// the copy.
		if (name_copy != null) {
			if (icon_equip != null) {
				icon_equip.dispSetting.dispBuildup = true;
				icon_equip.dispSetting.buildupColorChangeForced = m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup > m_buildupParam[(int)BUILDUP_PARAM.BEFOR].buildup;
				icon_equip.UpdateDetailEqName();
			}
			Destroy(name_copy);
		}
		if (m_ui_Lvup != null && m_ui_Lvup.IsDisp()) {
			Earth.BaseUI.BaseObject.DispOff(m_ui_Lvup);
		}
	}

	private void SetGaugeNextLevel()
	{
		m_gaugeAnimNowLevel++;
		UpdatePanel();
	}

	// ゲージのアニメーション
	private void StartGaugeNextLevel(bool skip = false)
	{
		// Sizes the bar to the current level's width. It fills the bar completely while more
		// levels remain, or stops at the item's real exp on the final level.
		int gauge_range1 = m_SelectEquipmentUnique.mExp.GetExp(m_gaugeAnimNowLevel);
		int gauge_range2 = m_SelectEquipmentUnique.mExp.GetExp(m_gaugeAnimNowLevel + 1);
		int max_exp = gauge_range2 - gauge_range1;
		int set_exp = (m_gaugeAnimNowLevel < m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup) ? max_exp : m_SelectEquipmentUnique.exp - gauge_range1;

		// On skip at the cap, it shows a full bar of the level below the cap; otherwise it shows
		// the final level's progress. It sets the bar without animating and zeroes the
		// remaining-points label.
		if (skip) {
			if (m_buildupParam[(int)BUILDUP_PARAM.AFTER].maxlv) {
				int exp_zero = m_SelectEquipmentUnique.mExp.GetExp(m_gaugeAnimNowLevel - 1);
				set_exp = max_exp = m_buildupParam[(int)BUILDUP_PARAM.AFTER].min_exp - exp_zero;
			} else {
				// MAXまで行ってない
				int exp_before = m_buildupParam[(int)BUILDUP_PARAM.AFTER].min_exp;
				max_exp = m_buildupParam[(int)BUILDUP_PARAM.AFTER].max_exp - exp_before;
				set_exp = m_buildupParam[(int)BUILDUP_PARAM.AFTER].exp;
			}
		}

		gaugeAnimPopup.SetValue(0, false, max_exp, -1);
		if (!skip) {
			gaugeAnimPopup.SetValue(set_exp, true, max_exp, -1);
			gaugeAnimPopup.StartAnimation(OnGaugeEndAnim);
		} else {
			gaugeAnimPopup.SetValue(set_exp, false, max_exp, -1);
			uiUtil.SetLabelNum(GetTransform("popupPointInfoLabel"), 0);
		}
	}

	/// <summary>
	/// スキルレベルアップ演出表示.
	/// </summary>
	private void DispSkillLevelUp(int slotNo)
	{
		// Anchors the skill level-up effect at the given skill slot of the popup panel, or at the
		// popup offset when that slot is missing.
		if (!SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true)) {
			SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleLEVELUP", false, false, null);
		}

		euiIconItem icon = null;

		euiEquipmentBuildupPopup classes = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		Transform parent = classes != null ? classes.GetOffsetTrans() : null;
		Vector3 ofs = new Vector3(25.0f, -10.0f, 0);

		if (classes != null && classes.m_EquipPanelBuildup != null) {
			icon = classes.m_EquipPanelBuildup;
			if (icon.m_skill[slotNo] != null && icon.m_skill[slotNo].obj != null) {
				parent = icon.m_skill[slotNo].obj.transform;
			}
		}

		string[] open = new string[] {"open"};
		int sortingOrder = 250;
		float scale = 1f;
		Earth.BaseUI.BaseObject.Info info = new Earth.BaseUI.BaseObject.Info(
			classes,
			AB_SKILL_LVUP_EFFECT,
			ofs,
			scale,
			parent,
			open,
			sortingOrder,
			m_ui_SkillLvup
			);
		m_ui_SkillLvup = Earth.BaseUI.BaseObject.Disp(info);
	}

	private void DispOffSkillLevelup()
	{
		if (m_ui_SkillLvup != null) {
			Earth.BaseUI.BaseObject.DispOff(m_ui_SkillLvup);
		}
	}

	/// <summary>
	/// LvUPによるパネルの再設定
	/// </summary>
	private void UpdatePanel()
	{
		// Writes the gauge's level into the snapshot so the panel name shows intermediate levels,
		// and updates the stat labels from the before level to that level.
		infoEquipmentUnique info = m_BufBuildupBeforEquipment;
		euiEquipmentBuildupPopup classes = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (classes != null && classes.m_EquipPanelBuildup != null) {
			info.buildup = m_gaugeAnimNowLevel;
			classes.m_EquipPanelBuildup.dispSetting.buildupColorChangeForced = m_buildupParam[(int)BUILDUP_PARAM.AFTER].buildup > m_buildupParam[(int)BUILDUP_PARAM.BEFOR].buildup;
			classes.m_EquipPanelBuildup.UpdateDetailEqName();
		}
		UpdateParamLabel(
			GetBuildupLevelParam(m_SelectEquipmentUnique, m_buildupParam[(int)BUILDUP_PARAM.BEFOR].buildup),
			GetBuildupLevelParam(m_SelectEquipmentUnique, m_gaugeAnimNowLevel));
	}

	/// <summary>
	/// 武具強化ゲージ制御コルーチン.
	/// </summary>
	/// <returns>The gauge event.</returns>
	private IEnumerator ResultGaugeEvent()
	{
		// Waits 0.5 s (skippable) before the first fill so that the popup can appear first.
		yield return CoroutineMng.Start(WaitTime(0.5f));

		gaugeAnimPopup.StartAnimation(OnGaugeEndAnim);

		coroutineResultGauge = null;
	}

	/// <summary>
	/// ポップアップボタンの表示.
	/// </summary>
	/// <param name="visible">If set to <c>true</c> visible.</param>
	void SetButtonVisiblePopupResult(bool visible)
	{
		if (visible) {
			// 続ける
			Transform whTrans = GetTransform("popupBtnContinue");
			if (whTrans != null) {
				// "Continue" is enabled only when the item did not reach its limit.
				SetButtonValid(whTrans, euiButton.eType.Yellow, !m_buildupParam[(int)BUILDUP_PARAM.AFTER].maxlv, true);
			}
		}

		SetTransActive("popupBtnContinue", visible);
		SetTransActive("popupBtnContinueChange", visible);
		SetTransActive("popupBtnFinish", visible);
	}

	/// <summary>
	/// 待ち(スキップ可)
	/// </summary>
	/// <returns>The time.</returns>
	/// <param name="time">Time.</param>
	private IEnumerator WaitTime(float time)
	{
		// Counts down by frame time and ends early as soon as skip is set.
		while (time > 0.0f && m_isSkip == false) {
			time -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// 武具強化ゲージ完了後、スキルレベルアップ表示.
	/// </summary>
	/// <returns>The result disp event.</returns>
	private IEnumerator ResultDispEvent()
	{
		// Weapons check one skill slot and armor two. After a short pause it either waits for a
		// tap and shows each levelled skill in turn, or shows the result buttons and the top menu.
		int buildSkillNum = 0;
		bool nextSkills = false;

		int mat_skill_max = m_SelectEquipmentUnique.isWeapon ? 1 : 2;
		for (int slotNo = 0; slotNo < mat_skill_max; slotNo++ ) {
			if (m_BuildupSkillLevelup[slotNo]) {
				buildSkillNum++;
				nextSkills = true;
			}
		}

		yield return CoroutineMng.Start(WaitTime(0.5f));

		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		// タッチフラグをリセット
		popupUI.ResetTouch();

		SetTransActive("popupBtnNext", true);
		SetTransActive("popupBtnSkip", false);
		SetTransActive("popupPointInfo", false);
		// With skill level-ups, the buildup popup closes after a tap and the state moves to
		// COMP_SKILL, which UpdateProc does not reopen.
		if (nextSkills) {
			SetTransActive("popupBuildupInfoObj", true);
			// タッチ待ち
			while (!popupUI.IsTouch()) {
				yield return new WaitForEndOfFrame();
			}
			// タッチフラグをリセット
			popupUI.ResetTouch();

			popupUI.UICloseStart(false);
			// スキル合成制御用のポップアップ
			ChangeState(STATE.EQUIP_BUILDUP_POPUP_COMP_SKILL);
			for (int slotNo = 0; slotNo < mat_skill_max; slotNo++) {
				if (m_BuildupSkillLevelup[slotNo]) {
					buildSkillNum--;
					// Only the last skill popup is marked as the end and left open; the earlier
					// ones are closed after they finish.
					bool isEnd = (buildSkillNum == 0);
					Earth.BaseUI.SkillBuildupPopup.Disp(
						m_SkillBuildupInfo,
						m_BuildupSkillBefor[slotNo],
						m_SelectEquipmentUnique,
						m_SelectEquipmentUnique.GetSkill(null, slotNo),
						isEnd,
						eBUILD_RESULT.NORMAL,
						true);
					while (!Earth.BaseUI.SkillBuildupPopup.IsFinished(m_SkillBuildupInfo)) {
						yield return new WaitForEndOfFrame();
					}

					if (!isEnd) {
						Earth.BaseUI.SkillBuildupPopup.DispOff(m_SkillBuildupInfo);
					}
				}
			}
		} else {
			SetTransActive("popupBtnNext", false);
			SetTransActive("popupPointInfo", false);
			SetTransActive("popupSuccess", false);
			SetTransActive("popupBuildupInfoObj", true);

			// ポップアップボタン群表示
			SetButtonVisiblePopupResult(true);

			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
		}

		m_isPlayBuildup = false;
		coroutineResultDisp = null;
	}
	#endregion

	#region 通信
	/// <summary>
	/// 強化実行
	/// </summary>
	void ExecBuildup()
	{
		// Order matters. Points and cost are taken before materials are deleted, skill merging
		// reads the materials before deletion, and the slots are cleared last.
		if (m_SelectEquipmentUnique == null || FixSelectMaterials == null) {
			return;
		}
		int matCount = GetSelectMatCount();
		int cost = GetCost(m_SelectEquipmentUnique, matCount);
		CalcBuildupExpAll(m_SelectEquipmentUnique, FixSelectMaterials, out m_BuildupExp);

		SetButtonEventEnableAll(false);

		List<commPositionId> cpos = new List<commPositionId>();
		List<long> matIDs = new List<long>();
		// Ends as the part of the last material and is used for every id passed to
		// RemoveSubSkillOrbAll.
		eEQUIPMENT_PART partCurr = 0;
		foreach (infoEquipmentUnique info in FixSelectMaterials) {
			cpos.Add(new commPositionId((int)info.uniquePart, info.uniqueId));
			matIDs.Add(info.uniqueId);
			partCurr = info.uniquePart;
		}

		// While the tutorial flag is unset, orb removal and completion run locally. Otherwise the
		// request is sent and the popup is marked as waiting until CBCommData_Buildup answers.
		if (!SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.TUT_WeaponBuild_001)) {
			// チュートリアル中はローカルで処理する
			SessionAPI.Regular.RemoveSubSkillOrbAll(partCurr, matIDs, true);
			CBCommData_Buildup_Local();
		} else {
			SessionAPI.Regular.RemoveSubSkillOrbAll(partCurr, matIDs, false);
			SingletonMonoBehaviour<SessionMng>.instance.EquipmentBuildup(CBCommData_Buildup, m_SelectEquipmentUnique.uniquePart, m_SelectEquipmentUnique.uniqueId, cpos);
			euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
			if (popupUI != null) {
				popupUI.isWaitSession = true;
			}
		}

		// スキル合成
		if (m_SelectEquipmentUnique != null && FixSelectMaterials != null && FixSelectMaterials.Count > 0) {
			// Adds skill exp to the base item's skills from the materials before they are deleted.
			BuildupSkill(m_SelectEquipmentUnique, FixSelectMaterials);
		}

		euiBaseUtil.SubHaveMoney(cost);

		// 素材削除
		foreach (infoEquipmentUnique info in FixSelectMaterials) {
			// Each committed material is deleted through DelEquipment.
			euiBaseUtil.DelEquipment(info, true);
		}

		if (FixSelectMaterials != null) {
			FixSelectMaterialsClear();
		}
	}

	void BuildupSkill(infoEquipmentUnique info, System.Collections.Generic.List<infoEquipmentUnique> matList)
	{
		// Copies the base item's first one or two skills for the popup and resets the level-up
		// flags.
		if (m_SelectEquipmentUnique != null && FixSelectMaterials != null && FixSelectMaterials.Count > 0) {
			int mat_skill_max = info.isWeapon ? 1 : 2;
			int size = matList.Count;
			int addExp;
			System.Collections.Generic.List<infoSkillOrb> skillInfoBefor = new System.Collections.Generic.List<infoSkillOrb>(mat_skill_max);
			System.Collections.Generic.List<infoSkillOrb> skillInfoMat = new System.Collections.Generic.List<infoSkillOrb>(mat_skill_max);
			for (int i = 0; i < mat_skill_max; i++) {
				infoSkillOrb so_orig = info.GetSkill(null, i);
				if (so_orig != null) {
					m_BuildupSkillBefor[i] = new infoSkillOrb(so_orig.uniqueId, so_orig.skillId, so_orig.exp, so_orig.favorite, 0);
				}
				m_BuildupSkillLevelup[i] = false;
			}

			// For each material, it pairs an unmaxed base skill with a matching material skill,
			// scanning both from the end. It adds exp once per pair and removes both from the
			// working lists, so one material skill feeds at most one base skill.
			for (int i = 0; i < size; i++) {
				skillInfoBefor.Clear();
				skillInfoMat.Clear();
				for (int j = 0; j < mat_skill_max; j++) {
					infoSkillOrb s_orig = info.GetSkill(null, j);
					infoSkillOrb m_orig = matList[i].GetSkill(null, j);
					if (s_orig != null) {
						skillInfoBefor.Add(s_orig);
					}
					if (m_orig != null) {
						skillInfoMat.Add(m_orig);
					}
				}
				for (int j = skillInfoBefor.Count - 1; j >= 0; j--) {
					for (int k = skillInfoMat.Count - 1; k >= 0; k--) {
						infoSkillOrb s = skillInfoBefor[j];
						infoSkillOrb m = skillInfoMat[k];
						// レベルMAXならしない
						if (s.IsLevelMax()) {
							continue;
						}
						addExp = CalcBuildupSkillExp(info, s, m);
						if (addExp > 0) {
							s.AddExp(addExp);
							m_BuildupSkillLevelup[j] = true;

							skillInfoBefor.Remove(skillInfoBefor[j]);
							skillInfoMat.Remove(skillInfoMat[k]);

							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// スキル合成でレベルアップしたかの判定
	/// </summary>
	bool IsSkillLevelup()
	{
		// True if any skill slot was flagged by BuildupSkill.
		if (m_BuildupSkillLevelup != null) {
			for (int i =0; i<m_BuildupSkillLevelup.Length; i++) {
				if (m_BuildupSkillLevelup[i]) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// 素材武具によるスキル強化ポイント
	/// </summary>
	/// <returns>The buildup skill exp.</returns>
	/// <param name="infoEquipBase">Info equip base.</param>
	/// <param name="infoEquipMat">Info equip mat.</param>
	int GetCalcBuildupSkillExp(infoEquipmentUnique infoEquipBase, infoEquipmentUnique infoEquipMat)
	{
		// Returns the first non-zero match over the slot pairs, for display on a material icon;
		// matches are not summed.
		if (infoEquipBase == null || infoEquipMat == null) {
			return 0;
		}
		int mat_skill_max = infoEquipBase.isWeapon ? 1 : 2;
		int addExp = 0;
		int exp = 0;
		for (int i = 0; i < mat_skill_max; i++) {
			infoSkillOrb so = infoEquipBase.GetSkill(null, i);
			if (so == null) {
				continue;
			}
			for (int j = 0; j < mat_skill_max; j++) {
				infoSkillOrb so2 = infoEquipMat.GetSkill(null, j);
				if (so2 == null) {
					continue;
				}
				exp = CalcBuildupSkillExp(infoEquipBase, so, so2);
				
				if (exp != 0) {
					addExp = exp;
					break;
				}
			}
			if (addExp != 0) {
				break;
			}
		}
		return addExp;
	}

	/// <summary>
	/// 強化通信完了.
	/// </summary>
	/// <param name="data">Data.</param>
	public void CBCommData_Buildup(CommData data)
	{
		int result = SessionUtil.JsonToEquipmentBuildup(data);
		buildResult = (eBUILD_RESULT)result;
		// Scales the raw exp by the tier and rounds up. For example, 123.4 × 1.5 = 185.1 gives 186
		// points. Clearing isWaitSession lets StartBuildup continue.
		int point = Mathf.CeilToInt(m_BuildupExp * SingletonMonoBehaviour<Scene>.instance.GetBuildSuccessFactor(buildResult));
		// ポイント追加
		m_SelectEquipmentUnique.AddExp(point);
		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (popupUI != null) {
			popupUI.isWaitSession = false;
		}
		SingletonMonoBehaviour<dbAchievementUser>.instance.AddCount(
			(m_SelectEquipmentUnique.isWeapon) ? eACHIEVEMENT_TYPE.BUILDUP_WEAPON : eACHIEVEMENT_TYPE.BUILDUP_ARMOR, 1);
		SingletonMonoBehaviour<dbAchievementUser>.instance.StartSyncSorcialAchievement();
	}

	/// <summary>
	/// ローカル処理時の強化完了.
	/// </summary>
	public void CBCommData_Buildup_Local()
	{
		// The local path always uses the NORMAL tier and skips the achievement count.
		buildResult = eBUILD_RESULT.NORMAL;
		int point = Mathf.CeilToInt(m_BuildupExp * SingletonMonoBehaviour<Scene>.instance.GetBuildSuccessFactor(buildResult));
		// ポイント追加
		m_SelectEquipmentUnique.AddExp(point);
		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (popupUI != null) {
			popupUI.isWaitSession = false;
		}
	}

	/// <summary>
	/// 強化ポップアップのポイントラベル更新.
	/// </summary>
	public void UpdateExpPointCB(int now, int max)
	{
		// Remaining points to the final exp: the gauge value plus the start of the shown level
		// gives the cumulative value. For example, final 270, level start 250 and gauge 10 leave
		// 10.
		int stayExp = m_buildupParam[(int)BUILDUP_PARAM.AFTER].exp + m_buildupParam[(int)BUILDUP_PARAM.AFTER].min_exp;
		int requierExp = m_SelectEquipmentUnique.mExp.GetExp(m_gaugeAnimNowLevel);
		now += requierExp;
		int nextExp = stayExp - now;
		uiUtil.SetLabelNum(GetTransform("popupPointInfoLabel"), nextExp);
	}
	#endregion

	/// <summary>
	/// 武具強化演出.
	/// </summary>
	/// <returns>The first start event.</returns>
	private IEnumerator StartBuildup()
	{
		// Fades out and finds the base plant, then waits for the server answer. It loads the
		// success prefab for the tier, darkens the plant's shade and moves the camera, then hides
		// this UI and hands over to the result animation. Its finish delegate restores popup
		// handling and clears coroutineBuildup.
		m_isPlayBuildup = true;

		euiBuildupUtil.UsagiAnim usagiAnim = new euiBuildupUtil.UsagiAnim();

		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopMenu>();
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(renderQueue + 100, 1, 0.375f);
		BaseMng baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if (baseMng == null) {
			yield break;
		}

		// From here until the animation's finish delegate, UpdateProc leaves the popup and the
		// gauge alone.
		changePopupState = false;

		BaseAnimatorController base_anim_controller = null;
		if (targetPlantObject == null) {
			BaseObjectPlant[] plantList = baseMng.transform.GetComponentsInChildren<BaseObjectPlant>();
			foreach(BaseObjectPlant plant in plantList)
			{
				if(plant.PlantID == baseMng.PlantID)
				{
					targetPlantObject = plant;
					break;
				}
			}
			if (targetPlantObject == null) {
				yield break;
			}
		}

		base_anim_controller = targetPlantObject.Instance.gameObject.GetComponent<BaseAnimatorController>();
		if (base_anim_controller == null) {
			yield break;
		}

		// 通信待ち
		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (popupUI != null) {
			// Waits here while isWaitSession is set, until CBCommData_Buildup clears it and
			// buildResult holds the server tier.
			while (popupUI.isWaitSession) {
				yield return new WaitForEndOfFrame();
			}
		}

		string res_obj = null; 
		string res_obj_ef = null;
		switch (buildResult) {
		case eBUILD_RESULT.NORMAL:
			res_obj = "Alchemy_Success_N";
			res_obj_ef = "ef_Alchemy_Success_N";
			break;
		case eBUILD_RESULT.GREAT:
			res_obj = "Alchemy_Success_G";
			res_obj_ef = "ef_Alchemy_Success_G";
			break;
		case eBUILD_RESULT.ULTRA:
			res_obj = "Alchemy_Success_U";
			res_obj_ef = "ef_Alchemy_Success_U";
			break;
		}

		// 違うものを持っているかもしれないので
		if (m_Result != null && !string.IsNullOrEmpty(m_Result.prefabname) && m_Result.prefabname.CompareTo(res_obj) != 0) {
			UnloadObject(ref m_Result);
		}
		if (m_Resultef != null && !string.IsNullOrEmpty(m_Resultef.prefabname) && m_Resultef.prefabname.CompareTo(res_obj_ef) != 0) {
			UnloadObject(ref m_Resultef);
		}
		m_Result = LoadObject(res_obj, 10);
		m_Resultef = LoadObject(res_obj_ef, 10);

		if (m_Result == null || m_Resultef == null) {
			yield break;
		}
		// Waits frame by frame until both loaded objects report they are ready to instantiate.
		while (!m_Result.isEnable || !m_Resultef.isEnable) {
			yield return null;
		}

		GameObject useResultObject = m_Result.Instantiate();
		GameObject useResultObjectEf = m_Resultef.Instantiate();
		uiUtil.SetActive(useResultObject, false);
		uiUtil.SetActive(useResultObjectEf, false);

		uiUtil.SetParent(useResultObject, m_offset);

		// Darkens the plant's shade and raises its render queue by 500 for the result animation.
		Transform shade = targetPlantObject.Instance.transform.FindChild("offset/offset_shade");
		SetMaterialColor(shade.gameObject, "_SubColor", new Color(0.0f, 0.0f, 0.0f, 1.0f));
		GraphicsUtil.SetRenderQueueOffset(shade.gameObject, 500);

		// カメラの演出
		baseMng.StartDollyCamera(targetPlantObject.Instance.transform, 0, LIST_END_OFS_Y, 0,0);

		// フェードアウト完了待ち
		while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay()) {
			yield return new WaitForEndOfFrame();
		}

		// Waits for the fade to finish, then hides the title UI and the confirm panel before the
		// animation starts.
		DispUI(false);
		DsipBuildupConfirm(false);

		euiEquipIconList list = m_SelectEquipmentUnique.isWeapon ? m_iconListEquipMultiSelectW : m_iconListEquipMultiSelectP;

		usagiAnim.m_onTouchInitCB = delegate() {
			m_isTouch = false;
		};

		// The touch delegate reads m_isTouch, and the finish delegate restores popup handling so
		// that UpdateProc opens the completion popup on the next frame.
		StartCoroutine(usagiAnim.StartWork(this
											, useResultObject, useResultObjectEf
											, buildResult == eBUILD_RESULT.ULTRA ? "HOME_BUILDUP_RESULT_B" : "HOME_BUILDUP_SKILLORB_A"
											, null
											, delegate() {return m_isTouch;}
											, delegate() {
												changePopupState = true;
												coroutineBuildup = null;
												m_isTouch = false;
											}
											, m_go_ItemRing
											, m_SelectEquipmentUnique
											, list.GetSelectInfoList()
											, m_go_Combine
											, eSKILL_CATEGORY.GENERAL
											, 0
											, null));
	}

	/// <summary>
	/// スキップ.
	/// </summary>
	void LvupSkip()
	{
		// Hides skip and next and runs OnGaugeEndAnim at once, which jumps to the final level.
		m_isSkip = true;
		SetTransActive("popupBtnSkip", false);
		SetTransActive("popupBtnNext", false);

		OnGaugeEndAnim();
	}

	/// <summary>
	/// ラベル幅取得.
	/// </summary>
	/// <returns>The label width.</returns>
	/// <param name="label">Label.</param>
	float GetLabelWidth(EarthUILabel label)
	{
		// A null label has width 0.
		float x = 0, y = 0;
		if (label != null) {
			uiUtil.GetLabelSize(label, out x, out y);
		}
		return x;
	}

	/// <summary>
	/// チュートリアル用: 強化演出が終わりNEXTボタンが表示されているか
	/// </summary>
	/// <returns>The finished equipment buildup.</returns>
	public bool Tutorial_FinishedEquipmentBuildup()
	{
		// Used by the tutorial: the next button becomes active only once the gauge and level-ups
		// have finished.
		bool isFinish = false;
		Transform nextButton = GetTransform("popupBtnNext");
		if (nextButton != null) {
			isFinish = nextButton.gameObject.activeSelf;
		}
		return isFinish;
	}

	/// <summary>
	/// チュートリアル用: 強化ポップアップが表示されているか
	/// </summary>
	/// <returns><c>true</c>, if equipment buildup popup was visibleed, <c>false</c> otherwise.</returns>
	public bool Tutorial_VisibleEquipmentBuildupPopup()
	{
		// Used by the tutorial to detect whether the buildup popup is on screen.
		bool isVisible = false;
		euiEquipmentBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
		if (popupUI != null) {
			isVisible = popupUI.IsDisp();
		}
		return isVisible;
	}

	public bool Tutorial_IsPlayBuildup()
	{
		// True from the start of StartBuildup until ResultDispEvent completes.
		return m_isPlayBuildup;
	}
}
