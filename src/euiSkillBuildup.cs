using UnityEngine;
using System.Collections.Generic;
using System.Collections;

//=============================================================================
// euiSkillBuildup
//-----------------------------------------------------------------------------
// アイテム育成画面
//=============================================================================
public partial class euiSkillBuildup : euiBaseCommon
{
	//=========================================================================
	// 定数定義
	//-------------------------------------------------------------------------
	/// <summary> 状態 </summary>
	// Second copy of STATE: the build uses the fuller one in euiSkillBuildup.StatesAndModes.cs (README, "Files left out").
#if EARTH_SECOND_COPY
	public enum STATE
	{
		/// <summary>
		/// UNINITIALIZED is pinned to -1, so INITIALIZED is 0 and END is 1. A STATE field left at
		/// its default therefore reads as INITIALIZED, not UNINITIALIZED, unless it is set
		/// explicitly.
		/// </summary>
		UNINITIALIZED = -1,
		INITIALIZED,
		END,
	}
#endif

	/// <summary>
	/// The second argument to CreateCacheTransformData must be one of these bundle names for a
	/// lookup to resolve.
	/// </summary>
	const string AB_ALCHEMY_UI             = "Alchemy_UI";                          ///< アルケミー_共通画面
	/// <summary>
	/// This has the same value as AB_ALCHEMY_SKILL_LIST, so both constants name one bundle.
	/// </summary>
	const string AB_ALCHEMY_ITEM_LIST      = "Alchemy_Skill_list_UI";               ///< アルケミー_アイテムリスト共通パーツ
	const string AB_ALCHEMY_CONFIRM        = "Alchemy_Weapon_Train4";               ///< アルケミー_装備強化確認
	const string AB_ALCHEMY_POPUP_COMP      = "Alchemy_SkillUp_direction_UI3";      ///< アルケミー_装備強化完了2
	const string AB_ALCHEMY_POPUP          = "Alchemy_Skill_Up_Popup_UI";           ///< アルケミー_ポップアップ
	const string AB_LVUP_EFFECT            = "SkillLvUP";                           ///< アルケミー_レベルアップエフェクト
	const string AB_TOUCH                    = "Shop_Chest_Info_New";
	const string AB_GOLD_FAIL              = "Alchemy_Gold_Fail";                   ///< アルケミー_ゴールド不足
	const string AB_BUTTON_CLEAR           = "Alchemy_Btn_Reset";                   ///< アルケミー_選択クリアボタン
	const string AB_ALCHEMY_SELECT_LABEL   = "Alchemy_Selected_Label";              ///< アルケミー_アイテムカウント表示
	const string AB_ALCHEMY_SKILL_LIST     = "Alchemy_Skill_list_UI";               ///< アルケミー_アイテムリスト共通パーツ
	const string AB_ALCHEMY_SUCCESS        = "Alchemy_Comment_Success";             ///< アルケミー_成功エフェクト
	const string AB_ALCHEMY_WARNING_SLOT_LABEL     = "Alchemy_Equip_Slot_Label";    ///< アルケミー_装備ウエポン用スロットラベル
	const string AB_ALCHEMY_SET_UP_POPUP   = "Alchemy_Set_UP_Popup_UI";             ///< アルケミー_セットアップ確認ポップアップ
	const string AB_ALCHEMY_ITEM_RING      = "Alchemy_ItemRing_UI";                 ///< アルケミー_アイテム装備用リング
	const string AB_ALCHEMY_COMBINE        = "ef_Item_Combine";                     ///< アルケミー_強化時エフェクト

	
	/// <summary>
	/// Bundles required by the screen. AB_ALCHEMY_POPUP, AB_ALCHEMY_POPUP_COMP, AB_ALCHEMY_SUCCESS,
	/// AB_ALCHEMY_SET_UP_POPUP and AB_TOUCH are not in this list.
	/// </summary>
	string[] AB_LIST = new string[]	//< 必要アセットバンドルリスト
	{
		AB_ALCHEMY_UI            ,
		AB_ALCHEMY_ITEM_LIST     ,
		AB_ALCHEMY_CONFIRM       ,
		AB_LVUP_EFFECT           ,
		AB_GOLD_FAIL             ,
		AB_BUTTON_CLEAR          ,
		AB_ALCHEMY_SELECT_LABEL  ,
		AB_ALCHEMY_SKILL_LIST    ,
		AB_ALCHEMY_WARNING_SLOT_LABEL,
		AB_ALCHEMY_ITEM_RING     ,
		AB_ALCHEMY_COMBINE      ,
		};

	/// <summary>
	/// Sprite names used by the screen: the signboard, twelve weapon icons and five button colours.
	/// </summary>
	string[] AB_SPRITE_LIST = new string[]	//< 必要アセットバンドルリスト
	{
		"pro_signboard05"					,	// 看板
		"itemicon_weapon_01"				,
		"itemicon_weapon_02"				,
		"itemicon_weapon_03"				,
		"itemicon_weapon_04"				,
		"itemicon_weapon_05"				,
		"itemicon_weapon_06"				,
		"itemicon_weapon_07"				,
		"itemicon_weapon_08"				,
		"itemicon_weapon_09"				,
		"itemicon_weapon_10"				,
		"itemicon_weapon_11"				,
		"itemicon_weapon_12"				,
		"wood_button_normal_blue"			,	// 青ボタン
		"wood_button_normal_red"			,	// 赤ボタン
		"wood_button_normal_yellow"			,	// 黄ボタン
		"wood_button_normal_gray"			,	// 灰色ボタン
		"wood_button_normal_lightgreen"		,	// 緑ボタン
	};

	/// <summary>
	/// The hierarchy paths are relative to the loaded UI root. Renaming a node in the bundle breaks
	/// the lookup without any compile error.
	/// </summary>
	const string HIERARCKY_WIN             = "Alchemy_UI_Offset/Background";        ///< 外箱ハイアラーキ

	const string HIERARCKY_IN_WIN = "Nonetab_Offset/Background_Main";           ///< 中枠ハイアラーキ
	/// <summary>
	/// This is the tabbed form of the inner frame path. HIERARCKY_IN_WIN is the form without tabs.
	/// </summary>
	const string HIERARCKY_IN_WIN_TAB = "Offset/Common_Obj/Background_Obj/Background_Main"; ///< 中枠ハイアラーキ

	const float LIST_START_OFS_Y_BG        =   0f;                                  ///< リスト上端Ｙオフセット環境依存（背景端合わせ用）
	const float LIST_START_OFS_Y           = 120f;                                  ///< リスト上端Ｙオフセット環境依存
	const float LIST_END_OFS_Y             =  20f;
	const float LIST_END_OFS_Y3            = 135f;
	const float LIST_END_OFS_Y_IN          = 210f;
	const float LIST_END_OFS_Y3_IN          = 0f;
	const float LIST_END_OFS_Y_IN_TAB            = 90f;
	const int LIST_INSIDE_SIZE_OFS			= 0;									///< リストボックスアイテム表示開始位置のオフセット
	const float LIST_TOP_Y1_W              = 160f;                                  ///< リスト上端Ｙオフセット素材所持有りパターンウエポンパネル有り
	const float LIST_TOP_Y1_P              = 240f;                                  ///< リスト上端Ｙオフセット素材所持有りパターンウエポンパネル無し
	const float LIST_TOP_Y2                = 190f;                                  ///< リスト上端Ｙオフセット素材所持無しパターンスキルセットアップボタンあり
	const float LIST_TOP_Y3                = 100f;                                  ///< リスト上端Ｙオフセット素材所持無しパターンスキルセットアップボタンなし

	/// <summary>
	/// The bottom offset is 190 whether or not the weapon panel is present, so only the top offset
	/// (160 or 240) differs between the two patterns.
	/// </summary>
	const float LIST_BOTTOM_Y1_W           = 190f;                                  ///< リスト下端Ｙオフセット素材所持有りパターンウエポンパネル有り
	const float LIST_BOTTOM_Y1_P           = 190f;                                  ///< リスト下端Ｙオフセット素材所持有りパターンウエポンパネル無し
	const float LIST_BOTTOM_Y2             = 120f;                                  ///< リスト下端Ｙオフセット素材所持無しパターンスキルセットアップボタンあり
	const float LIST_BOTTOM_Y3             = 200f;                                  ///< リスト下端Ｙオフセット素材所持無しパターンスキルセットアップボタンなし

	const float FOOTER1_Y                  = 190f;                                  ///< リスト下のＹオフセット、ウエポンパネル有り
	/// <summary>
	/// FOOTER2_Y and FOOTER3_Y are both 112.5, so the footer sits at the same height with no weapon
	/// panel and in the popup.
	/// </summary>
	const float FOOTER2_Y                  = 112.5f;                                  ///< リスト下のＹオフセット、ウエポンパネル無し
	const float FOOTER3_Y                  = 112.5f;                                ///< ポップアップ時のリスト下のＹオフセット

	const float UI_SELECT_SLOT             = -120f;                                 ///< スキルセットアップ時の選択スロットＹ位置補正

	/// <summary>
	/// The start values and offsets for the equip buttons are a pair per axis: X starts at -156
	/// with step 156, and Y starts at -240 with step 180.
	/// </summary>
	const float UI_SELECT_SLOT_BTN_START_X = -156f;                                 ///< スキルセットアップ時の選択スロット装備ボタン位置X開始位置補正
	const float UI_SELECT_SLOT_BTN_START_Y = -240f;                                 ///< スキルセットアップ時の選択スロット装備ボタン位置Y開始位置補正 
	const float UI_SELECT_SLOT_BTN_OFS_X   =  156f;                                 ///< スキルセットアップ時の選択スロット装備ボタン位置X位置補正
	const float UI_SELECT_SLOT_BTN_OFS_Y   =  180f;        

	/// <summary>
	/// Upper bound on selectable material orbs. It sizes m_SelectMatSkillPanels and matches the
	/// eight confirmMat slots.
	/// </summary>
	const int SelectMaxSkill = 8;

	const float success_factor = 1.0f;

	/// <summary>
	/// Read by position like setDispCBList. Index 0 aligns with the background edge (0), indices 1
	/// and 2 both use the skill setup slot correction (-120), and index 3 is -440. Keep the order
	/// when adding entries.
	/// </summary>
	float[] UI_OFS_Y_LIST = new float[]	                                            ///< 共通項目部Ｙオフセットリスト
	{
		LIST_START_OFS_Y_BG			,
		UI_SELECT_SLOT				,
		UI_SELECT_SLOT				,
		-440f						,
	};

	/// <summary>
	/// Callbacks are picked by array index: PreLoad fills one per panel STATE, and Refresh_UI skips
	/// a null slot.
	/// </summary>
	public setDispCB[] setDispCBList = new setDispCB[(int)STATE.MAX];	// 各表示切替コールバック

	List<cacheTransform > m_cacheTransformList;

	//=========================================================================
	// API
	//-------------------------------------------------------------------------
	/// <summary>
	/// キャッシュトランスフォーム設定
	/// </summary>
	/// <param name="list"></param>
	new static public void SetupCacheTransform( List<cacheTransform> list )
	{
		//titl
		list.Add (CreateCacheTransformData ( "title"  , AB_ALCHEMY_UI , "Alchemy_UI_Offset/Title_Obj/Title_Label" ));
		// Each key is the lookup name, and the path is relative to the root of the named bundle. A
		// renamed node in the bundle makes its lookup fail, while the key here stays unchanged.
		list.Add (CreateCacheTransformData ( "titleText"  , AB_ALCHEMY_UI , "Alchemy_UI_Offset/Info_Label" ));
		list.Add (CreateCacheTransformData ( "titleIcon"  , AB_ALCHEMY_UI , "Alchemy_UI_Offset/Title_Obj/Shopicon" ));
		list.Add (CreateCacheTransformData ( "listBgSkill_Disable1"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab1_Obj" ));
		list.Add (CreateCacheTransformData ( "listBgSkill_Disable2"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab2_Obj" ));
		list.Add (CreateCacheTransformData ( "listBgSkill_Disable3"   , AB_ALCHEMY_ITEM_LIST , "Offset/Common_Obj/Header_Obj" ));
		list.Add (CreateCacheTransformData ( "listBgSkill_Disable4"   , AB_ALCHEMY_ITEM_LIST , "Offset/Common_Obj/Background_Obj/Background_Top" ));
		// This node and the listBgSkillAnimator node share the path "Offset/Tab3_Obj". They are
		// separate keys for the same transform, so changing one path without the other splits
		// them.
		list.Add (CreateCacheTransformData ( "listBgSkill_Disable5"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab3_Obj" ));
		list.Add (CreateCacheTransformData ( "listBgSkillAnimator"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab3_Obj"));
		// Sub-tab buttons 1 to 5 map one-to-one to SubTab1 to SubTab5 under Tab3_Obj.
		list.Add (CreateCacheTransformData ( "listBgSkillTabBtn1"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab3_Obj/SubTab3_Obj/SubTab1"));
		list.Add (CreateCacheTransformData ( "listBgSkillTabBtn2"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab3_Obj/SubTab3_Obj/SubTab2"));
		list.Add (CreateCacheTransformData ( "listBgSkillTabBtn3"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab3_Obj/SubTab3_Obj/SubTab3"));
		list.Add (CreateCacheTransformData ( "listBgSkillTabBtn4"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab3_Obj/SubTab3_Obj/SubTab4"));
		list.Add (CreateCacheTransformData ( "listBgSkillTabBtn5"   , AB_ALCHEMY_ITEM_LIST , "Offset/Tab3_Obj/SubTab3_Obj/SubTab5"));
		// AB_ALCHEMY_CONFIRM 強化
		{
			// Every entry in this block resolves inside AB_ALCHEMY_CONFIRM under
			// "Weapon_Train_Offset".
			list.Add (CreateCacheTransformData ( "confirmMatMultiSelectBtn"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Material_Obj/Selected_Obj/Button_Reselect" ));           
			list.Add (CreateCacheTransformData ( "confirmBuildupPoint"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Material_Obj/Point_Obj/Have_Label" ));
			list.Add (CreateCacheTransformData ( "weaponOfs"							, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Weapon_Obj" ));
			list.Add (CreateCacheTransformData ( "warningLabel"							, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/None_Label" ));
			list.Add (CreateCacheTransformData ( "confirmExpBar"						, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Exp_Obj" ));
			list.Add (CreateCacheTransformData ( "confirmExpBarGauge1"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Exp_Obj/Bar1" ));
			list.Add (CreateCacheTransformData ( "confirmExpBarGauge2"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Exp_Obj/Bar2" ));
			list.Add (CreateCacheTransformData ( "confirmExpBarBg"						, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Exp_Obj/Exp_Obj_Back" ));
			list.Add (CreateCacheTransformData ( "confirmExpBarFrame"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Exp_Obj/Frame" ));
			list.Add (CreateCacheTransformData ( "confirmReqExp"						, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Exp_Obj/Exp_Label" ));
			list.Add (CreateCacheTransformData ( "confirmReqExpNext"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Exp_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupLv1"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Lv_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupLv2"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Lv_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupLvArrow"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Lv_Obj/Arrow" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamATitle"			, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Attack_Obj/Attack_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamA1"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Attack_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamA2"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Attack_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamAArrow"			, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Attack_Obj/Arrow" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamBTitle"			, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Hit_Obj/Attack_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamB1"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Hit_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamB2"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Hit_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamBArrow"			, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/Hit_Obj/Arrow" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamCTitle"			, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/CT_Obj/Attack_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamC1"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/CT_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamC2"				, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/CT_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "confirmBuildupParamCArrow"			, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset/CT_Obj/Arrow" ));
			// confirmEquipPanelOfs points at the same Skill_Up_Offset node that holds the level,
			// exp and parameter labels above. Moving that node moves all of them.
			list.Add (CreateCacheTransformData ( "confirmEquipPanelOfs"					, AB_ALCHEMY_CONFIRM		, "Weapon_Train_Offset/Skill_Up_Offset" ));
			// マルチセレクト
			list.Add (CreateCacheTransformData ( "confirmMat"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box" ));
			// Eight material boxes, matching SelectMaxSkill (8) and the eight takeOffMat entries
			// below. Changing the material limit means changing all three together.
			list.Add (CreateCacheTransformData ( "confirmMat1"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box1" ));
			list.Add (CreateCacheTransformData ( "confirmMat2"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box2" ));
			list.Add (CreateCacheTransformData ( "confirmMat3"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box3" ));
			list.Add (CreateCacheTransformData ( "confirmMat4"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box4" ));
			list.Add (CreateCacheTransformData ( "confirmMat5"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box5" ));
			list.Add (CreateCacheTransformData ( "confirmMat6"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box6" ));
			list.Add (CreateCacheTransformData ( "confirmMat7"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box7" ));
			list.Add (CreateCacheTransformData ( "confirmMat8"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Empty_Box8" ));
			// Each takeOffMatN pairs with confirmMatN by number.
			list.Add (CreateCacheTransformData ( "takeOffMat1"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box1" ));
			list.Add (CreateCacheTransformData ( "takeOffMat2"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box2" ));
			list.Add (CreateCacheTransformData ( "takeOffMat3"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box3" ));
			list.Add (CreateCacheTransformData ( "takeOffMat4"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box4" ));
			list.Add (CreateCacheTransformData ( "takeOffMat5"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box5" ));
			list.Add (CreateCacheTransformData ( "takeOffMat6"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box6" ));
			list.Add (CreateCacheTransformData ( "takeOffMat7"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box7" ));
			list.Add (CreateCacheTransformData ( "takeOffMat8"					, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Empty_Box/Take_off_Box8" ));
			// 矢印：UI共用のため名称を合わせていない
			list.Add (CreateCacheTransformData ( "confirmArrow"							, AB_ALCHEMY_CONFIRM	, "Weapon_Train_Offset/Material_Obj/Point_Obj_Back" ));
		}

		//ポップアップ
		{
			// These popup entries resolve inside AB_ALCHEMY_POPUP. Some sit under
			// Alchemy_Popup_Offset and others under Popup_TrainConfirm or Popup_Select at the
			// bundle root.
			list.Add (CreateCacheTransformData ( "popupText"						, AB_ALCHEMY_POPUP	, "Alchemy_Popup_Offset"  ));
			list.Add (CreateCacheTransformData ( "popupTextOKBtn"					, AB_ALCHEMY_POPUP	, "Alchemy_Popup_Offset/Button_Confirm" ));
			list.Add (CreateCacheTransformData ( "popupTextOKBtnLabel"				, AB_ALCHEMY_POPUP	, "Alchemy_Popup_Offset/Button_Confirm/Confirm_Label" ));
			list.Add (CreateCacheTransformData ( "popupTextMessage"					, AB_ALCHEMY_POPUP	, "Alchemy_Popup_Offset/Popup_TextOnly/label_Message" ));
			list.Add (CreateCacheTransformData ( "popupBuildupBtn"					, AB_ALCHEMY_POPUP	, "Popup_TrainConfirm/Button_Break" ));
			list.Add (CreateCacheTransformData ( "popupBackBtn"						, AB_ALCHEMY_POPUP	, "Popup_TrainConfirm/Button_Back" ));
			list.Add (CreateCacheTransformData ( "popupConfirmText1"			    , AB_ALCHEMY_POPUP	, "Popup_TrainConfirm/label_Message1" ));
			list.Add (CreateCacheTransformData ( "popupConfirmText2"                , AB_ALCHEMY_POPUP	, "Popup_TrainConfirm/label_Message2" ));
			list.Add (CreateCacheTransformData ( "popupConfirmText3"                , AB_ALCHEMY_POPUP	, "Popup_TrainConfirm/label_Message3"));
			list.Add (CreateCacheTransformData ( "popupWarning"						, AB_ALCHEMY_POPUP	, "Popup_TrainConfirm" ));
			list.Add (CreateCacheTransformData ( "popupConfirmSkillSet"				, AB_ALCHEMY_POPUP	, "Popup_Select" ));
		}

		//ポップアップ
		{
			// ウエポン、アームー共通所持スキルパス

			list.Add (CreateCacheTransformData ( "popupSkillBuildupTitle"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Title_Back/Title_Label" ));
			// Every entry in this block resolves inside AB_ALCHEMY_POPUP_COMP.
			list.Add (CreateCacheTransformData ( "popupSkillBuildupOfs"				, AB_ALCHEMY_POPUP_COMP	, "Offset" ));
			// popupSkillBuildup and popupEquipPanelOfs both name "Offset/Skill_Up_Offset", so they
			// are two keys for one transform.
			list.Add (CreateCacheTransformData ( "popupSkillBuildup"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset" ));
			list.Add (CreateCacheTransformData ( "popupBuildupLv1"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Lv_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupLv2"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Lv_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupLvArrow"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Lv_Obj/Arrow" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamATitle"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Attack_Obj/Attack_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamA1"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Attack_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamA2"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Attack_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamAArrow"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Attack_Obj/Arrow" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamBTitle"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Hit_Obj/Attack_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamB1"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Hit_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamB2"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Hit_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamBArrow"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Hit_Obj/Arrow" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamCTitle"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/CT_Obj/Attack_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamC1"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/CT_Obj/Now_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamC2"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/CT_Obj/Next_Label" ));
			list.Add (CreateCacheTransformData ( "popupBuildupParamCArrow"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/CT_Obj/Arrow" ));
			list.Add (CreateCacheTransformData ( "popupExpBar"						, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Exp_Obj" ));
			list.Add (CreateCacheTransformData ( "popupExpBarGauge1"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Exp_Obj/Bar1" ));
			list.Add (CreateCacheTransformData ( "popupExpBarGauge2"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Exp_Obj/Bar2" ));
			list.Add (CreateCacheTransformData ( "popupExpBarBg"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Exp_Obj/Exp_Obj_Back" ));
			list.Add (CreateCacheTransformData ( "popupExpBarFrame"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Exp_Obj/Frame" ));
			list.Add (CreateCacheTransformData ( "popupReqExp"						, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset/Exp_Obj/Exp_Label" ));
			list.Add (CreateCacheTransformData ( "popupPointInfo"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Point_Info" ));
			list.Add (CreateCacheTransformData ( "popupPointInfoLabel"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Point_Info/Point_Obj/Have_Label" ));
			//完了
			list.Add (CreateCacheTransformData ( "popupBuildupInfoObj"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Info_Set" ));
			list.Add (CreateCacheTransformData ( "popupBuildupInfo"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Info_Set/label_Message" ));
			list.Add (CreateCacheTransformData ( "popupResChar"						, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Info_Set/Chara_Img" ));
			list.Add (CreateCacheTransformData ( "popupEquipPanelOfs"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Skill_Up_Offset" ));
			list.Add (CreateCacheTransformData ( "popupBtnContinue"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Button_ChangeSkill" ));
			list.Add (CreateCacheTransformData ( "popupBtnFinish"					, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Button_Back" ));
			list.Add (CreateCacheTransformData ( "popupBtnContinueChange"			, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Button_ChangeWeapon" ));
			list.Add (CreateCacheTransformData ( "popupBtnContinueChangeLabel"		, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Button_ChangeWeapon/Ok_Label" ));
			list.Add (CreateCacheTransformData ( "popupBtnNext"						, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Btn_Next" ));
			list.Add (CreateCacheTransformData ( "popupBtnSkip"						, AB_ALCHEMY_POPUP_COMP	, "Offset/Popup_TrainFinish/Btn_Skip" ));
			// popupDispOffObject is the parent of both equipment panel backgrounds, so toggling it
			// toggles both.
			list.Add (CreateCacheTransformData ( "popupDispOffObject"       		, AB_ALCHEMY_POPUP_COMP	, "Offset/Weapon_Obj" ));
			list.Add (CreateCacheTransformData ( "popupEquipPanelBgArm"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Weapon_Obj/Background_Arm" ));
			list.Add (CreateCacheTransformData ( "popupEquipPanelBgWep"				, AB_ALCHEMY_POPUP_COMP	, "Offset/Weapon_Obj/Background_Wep" ));
		}

		// エフェクト
		list.Add (CreateCacheTransformData ( "popupSuccess"							, AB_ALCHEMY_SUCCESS, ""));
	}

	//=========================================================================
    // Monobehaviour
	void Awake()
	{
		// SetupCacheTransform is static and only appends, so it needs a fresh list. Running it
		// twice on the same list would register every key twice.
		List<cacheTransform> list = new List<cacheTransform>();
		
		SetupCacheTransform( list );

		// The list is stored only after it is fully filled, so m_cacheTransformList is either null
		// or complete.
		m_cacheTransformList = list;
	}

	//=============================================================================
	// Monobehaviour

	void OnDestroy()
	{
		// The null check makes OnDestroy harmless when the list was never built or was already
		// released.
		if (null != m_cacheTransformList)
		{
			m_cacheTransformList.Clear();
			// Dropping the reference after Clear lets the entries be collected even if the
			// component object lingers.
			m_cacheTransformList = null;
		}
	}

	//=========================================================================
	// メンバ変数宣言
	//-------------------------------------------------------------------------
	public STATE m_state; ///< 状態

	//コールバック
	static cbUICloseFinish cbBreakUICloseFinish; ///< アルケミー支添品分解閉じた時に呼ばれる
	/// <summary>
	/// Set once a move to the end scene has started, so a second move is not triggered.
	/// </summary>
	private bool isEndScene;					//!< 終了シーンへの遷移があったか

	//パラメータ
	private infoEquipmentUnique m_SelectEquipmentUnique;		///< 選択中の装備品
	private infoSkillOrb        m_SelectSkillUnique;		///< 選択中の装備品

	private int AnimSkillMatNum;								///< 残量減少アニメ中の具材数（加工開始の更新が毎フレーム行われるので、フレーム単位で行うためには必要）

	private int m_skillSlotNum;									///< スキルセットアップ時の選択スロット番号
	private float m_BuildupExp;									///< 途中逐次表示用経験値
	/// <summary>
	/// This is a snapshot taken before the build-up, so the popup can still show the old values
	/// after the selected orb changes.
	/// </summary>
	private infoSkillOrb m_BufBuildupBeforeSkill;				///< 現在育成中のバックアップ。ポップアップ表示時の「前のステータスの数値」に使う

	private int m_selectSlotNo;
	/// <summary>
	/// -1 means no skill slot is chosen. m_selectSlotNo has no such marker and starts at 0, a valid
	/// index.
	/// </summary>
	private int m_selectSkillSlotNo = -1;


	buildupSkillInfo m_buildupSkillInfo;						///< 選択したスキル
	
	/// <summary>
	/// The capacity only presizes the list, which starts empty. The array beside it has a fixed
	/// length of EQUIPMENT_SKILL_NUM_MAX and starts with null in every entry.
	/// </summary>
	List<euiIconItem> m_EquipSlotSkills = new List<euiIconItem>(GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX);				///< 装備品のスキル
	GameObject[] m_go_SlotBtn = new GameObject[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];
	BaseObjectPlant targetPlantObject;

	/// <summary>
	/// Two parameter sets, all fields and the phase at 0, used to reset the display.
	/// </summary>
	buildupParam[] m_buildupParam = new buildupParam[]	// 表示初期化用パラメータ
	{
		new buildupParam {
		m_Param1 = 0,
		m_Param2 = 0,
		m_Param3 = 0,
		m_Param4 = 0,
		m_Param5 = 0,
		m_phase = 0,
		},
		new buildupParam {
		m_Param1 = 0,
		m_Param2 = 0,
		m_Param3 = 0,
		m_Param4 = 0,
		m_Param5 = 0,
		m_phase = 0,
		},
	};


	bool m_isTouch;
	/// <summary>
	/// Multi-select stays off until turned on, even though m_multiSelectInfo exists as a field.
	/// </summary>
	private bool m_isMultiSelect = false;
	public euiBuildupUtil.MultiSelectInfo<infoSkillOrb> m_multiSelectInfo;
	private bool changePopupState = true;

	private bool m_isSkillMode = true;


	// ポップアップ選択
	private bool m_isSkillSet = false;
	euiLadelFadeAnimControler m_pointFadeControler;

	/// <summary> 育成可能状態 リザルト </summary>
	private eBUILD_RESULT buildResult = eBUILD_RESULT.SKILLBUILDCOST ;
	//=========================================================================
	// メソッド
	//-------------------------------------------------------------------------
	List<infoSkillOrb> FixSelectMaterials {
		// Returns null, not an empty list, while m_multiSelectInfo is unset, so callers must check
		// for null.
		get {
			return (m_multiSelectInfo != null) ? m_multiSelectInfo.GetInfoList() : null ;
		}
		// With no m_multiSelectInfo the assigned list is dropped without error.
		set {
			if( m_multiSelectInfo != null )
			{
				m_multiSelectInfo.SetInfoList(value) ;
			}
		}
	}

	/// <summary>
	/// The coroutine handles stay null until started, so null means not running.
	/// </summary>
	System.Collections.IEnumerator coroutineSetSkill2;
	int m_loadObjectCount = 0;
	System.Collections.IEnumerator coroutineChangeScene;

	//=========================================================================
	// UI制御系定義
	GameObject m_go_UI;
	GameObject m_go_List;
	GameObject m_go_ListSkill;
	GameObject m_go_WarningLabel;

	euiItemListFotter m_listFooter1UI;  // 素材選択
	euiBuildupUtil.EquipTabList m_equipTabList;  	// タブ

	euiItemListFotter m_listFooter4UI;  // スキルリスト
	GameObject m_go_Confirm;
	euiItemListFotter m_listFooter2UI;	// 育成コンファーム

	euiBaseIconItem m_SelectEquipPanel;

	euiIconItem m_SelectSkillPanel;	// スキル用
	/// <summary>
	/// Fixed at SelectMaxSkill entries, each null until a panel is assigned.
	/// </summary>
	euiIconItem[] m_SelectMatSkillPanels = new euiIconItem[SelectMaxSkill];

	euiGaugeAnimator gaugeAnimConfirm;
	euiItemListFotter m_listFooter3UI;	// ポップアップ用

	/// <summary>
	/// Presized for six skill icon lists and starts empty.
	/// </summary>
	List<euiSkillIconList> m_iconListSkill = new List<euiSkillIconList>(6);
	euiSkillIconList m_iconListSkillNow;

	nguiObject m_Result ;	// カードリザルト表示用
	nguiObject m_Resultef;  // カード入手後表示エフェクト用

	euiBaseObject m_ui_Lvup;  // カードケース用

	GameObject m_go_GoldFail;
	GameObject m_go_ButtonClear;
	GameObject m_go_SelectLabel;

	euiEquipDetail  m_equipDetail;
	GameObject m_go_SkillSlot;

	euiBaseGoldFail m_eui_gold_fail;
	euiBasePopupSelectBtn m_eui_popup_skill_btn;
	euiBasePopupSelectBtn m_eui_popup_skill_btn2;

	euiBuildupUtil.EquipTabList m_setEquipTabList;  // スキルセットアップ用タブ
	euiItemListFotter m_listFooter5UI; // スキルセットアップ用
	euiIconItem m_SelectSetSkillPanel;
	euiIconItem m_SelectEquipmentPanel;

	GameObject m_go_ItemRing;
	GameObject m_go_Combine;

	bool isMax;
	bool isSetupPageSkill;



	// セットアップウィンドウの深さランク（Tabもこの深さになる）
	static Dictionary<string, int> setupWindowDepthRank = new Dictionary<string, int>(){
		{ "itembuildParent" ,        10},		// スキル育成コンファーム・アイテム育成コンファーム用ボタンの入る箱
		{ "success_popup" ,          34},   //34～
	};
}
