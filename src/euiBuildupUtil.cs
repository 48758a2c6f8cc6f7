/*
 * Lays out the footer, header and background of a family of item upgrade, evolve, break, sell and
 * trade screens, chosen by an eSCENE_MODE value, and checks whether skill orbs may be set or used
 * as material. SetupObjDisp sets per-mode visibility flags and then calls the sizing helpers.
 * SetupListSize, SetupWinListSize and SetupPositionMiddle all derive their space from the same
 * GetHeaderOfsHeight and GetFooterWindowHeight tables, so those tables and the prefab layout must
 * agree. MultiSelectInfo keeps up to 8 material picks both by slot and in pick order. EquipTabList
 * builds one icon list per equipment part and skill category, shows one at a time as tabs are
 * touched, and remembers the last tab. UsagiAnim runs a coroutine that builds a ring of material
 * icons, plays the creature's work animation, waits for a touch, then tears the ring down and
 * calls a finish callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth.GacyaUI;

/// <summary>
/// Every member of the outer class is static. The only state lives in instances of the nested
/// MultiSelectInfo, EquipTabList and UsagiAnim classes.
/// </summary>
public class euiBuildupUtil{
	
	/// <summary>
	/// Tracks up to 8 picked items in two structures kept in step: slotArry maps a slot number to
	/// its item, and slotList holds the same items in pick order. INFO must be a reference type, so
	/// null marks an empty slot and the == tests in Add and SetSlot compare references.
	/// </summary>
	public class MultiSelectInfo<INFO> where INFO : class {
		public MultiSelectInfo(){
			// The capacity of 8 must match the literal 8 used for bounds in SetSlot, ClearInfoList
			// and SetInfo.
			slotArry = new INFO[8];
			slotList = new List<INFO>(8);
			ClearInfoList();
			addReset = false;
		}

		/// <summary>
		/// This counts selected items, not filled slots. The two match because an item is in the
		/// list exactly when it is in a slot.
		/// </summary>
		public int SelectNum {
			get { return slotList.Count; }
		}
		
		/// <summary>
		/// This keeps slotList in the order items were picked. A value that replaces a slot's old
		/// item takes that item's place in the list instead of going to the end. A value already in
		/// the list is moved, never duplicated.
		/// </summary>
		private void Add(INFO now, INFO next){
			// Putting back the item a slot already holds changes nothing. This includes clearing a
			// slot that is already empty.
			if (now == next) {
				return ;
			}
			
			// The incoming item is removed first, so picking an item that sits in another slot
			// moves it rather than listing it twice.
			if (next != null && slotList.Contains(next)) slotList.Remove(next);

			if (now != null && slotList.Contains(now)) {
				// The index is read after next has been removed, so the insert lands where the old
				// item now sits. For example, with list [A,B,C], putting A into C's slot first
				// gives [B,C], the index of C is 1, and the result is [B,A].
				int i = slotList.IndexOf(now);
				slotList.Remove(now);
				// Passing null removes the slot's item from the list without inserting anything.
				// The list gets shorter and later items move up.
				if (next != null) slotList.Insert(i, next);
			} 
			else if (next != null) slotList.Add(next);
		}
		/// <summary>
		/// An item may occupy only one of the 8 slots. Any other slot holding the same reference is
		/// cleared.
		/// </summary>
		private void SetSlot(INFO info, int slotNo){
			// The loop scans all 8 slots, including slotNo itself, which is skipped by the index
			// test so the write below can replace it.
			for (int i=0; i<8; ++i) {
				if (slotArry[i] == info && slotNo != i) {
					slotArry[i] = null;
				}
			}
			// After this write the slot holds info, and when info is null the slot simply becomes
			// empty.
			slotArry[slotNo] = info;
		}
		public void ClearInfoList(){
			for (int i=0; i< 8; ++i) slotArry[i] = null;
			slotList.Clear();
			// Clearing also disarms a pending AddReset. Both SetInfoList and the reset inside
			// SetInfo therefore leave the flag off.
			addReset = false;
		}
		public void AddReset(){
			// This arms a one-shot clear. The flag stays set until the next in-range SetInfo runs
			// ClearInfoList, which turns it off again.
			addReset = true;
		}
		public void AddResetCancel(){
			// This disarms the pending clear without touching the current slots or list.
			addReset = false;
		}
		/// <summary>
		/// Slot numbers outside 0 to 7 are ignored. After AddReset, the next valid call clears
		/// every slot and the list before placing this item, so it becomes the only selection.
		/// </summary>
		public void SetInfo(INFO info, int slotNo){
			// An out-of-range call returns before the reset check, so a pending AddReset stays
			// armed for the next valid call.
			if(slotNo < 0 || 8 <= slotNo){ return;}
			// The reset runs before the slot is read on the next line. After a reset, Add
			// therefore sees an empty slot and appends info as the only entry.
			if (addReset) ClearInfoList();
			// Add must run before SetSlot because it needs the slot's previous item to keep list
			// order, and SetSlot overwrites that item. Passing a null info empties the slot and
			// removes its old item from the list.
			Add(slotArry[slotNo], info);
			SetSlot(info, slotNo);
		}

		/// <summary>
		/// Items go into slots 0, 1, 2 and so on in list order. Entries past the eighth are dropped
		/// by the range check in SetInfo.
		/// </summary>
		public void SetInfoList(List<INFO> list){
			int i = 0;
			ClearInfoList();
			// A reference that appears twice in the input ends up only in the later slot. For
			// example, [A,B,A] leaves slot 0 empty, B in slot 1 and A in slot 2, with the list
			// [B,A].
			for (i=0; i<list.Count; ++i) SetInfo (list[i], i);
		}
		
		/// <summary>
		/// This returns the live list, not a copy. Changing it on the outside bypasses the slot
		/// array and the two can go out of step.
		/// </summary>
		public List<INFO> GetInfoList(){
			return slotList;
		}
		/// <summary>
		/// slotNo must be 0 to 7. Unlike SetInfo, this has no range check.
		/// </summary>
		public INFO GetInfoSlot(int slotNo){
			return slotArry[slotNo];
		}

		/// <summary>
		/// The index is the slot number 0 to 7, and null means the slot is empty.
		/// </summary>
		private INFO[] slotArry;
		/// <summary>
		/// Holds the non-null slot items in the order they were picked.
		/// </summary>
		private List<INFO> slotList;
		private int selectNum;
		/// <summary>
		/// Set by AddReset and cleared by ClearInfoList and AddResetCancel.
		/// </summary>
		private bool addReset;
	}

	/// <summary>
	/// Every layout helper below switches on this value. A mode without a case in a given switch
	/// gets that switch's defaults, so adding a mode means checking each switch.
	/// </summary>
	public enum eSCENE_MODE
	{
		// リスト
		EQUIP_LIST,			// 装備リスト
		EQUIP_CONF,			// 装備確認
		EQUIP_MAT_LIST,		// 素材リスト
		EQUIP_MAT_LIST_SINGLE,		// 素材リスト
		SKILL_LIST,			// スキルリスト
		SKILL_SLOT,			// スキル装備変更
		SKILL_CONF,			// スキル装備確認
		SKILL_CONF2,		// 武器スキル確認
		SKILL_MAT_LIST,		// スキル素材
		SKILL_MAT_LIST_SINGLE,		// スキル素材
		SKILL_SET_LIST_SINGLE,
		SKILL_SELECT_EQUIP,	// スキル装備用素材選択
		SKILL_SLOT2,		// スキル装備スロット選択

		BRK_LIST,			// 分解リスト
		BRK_CONF,			// 分解確認
		BRK_RES,			// 分解結果

		EVO_LIST,			// 進化リスト
		EVO_CONF,			// 進化確認
		EVO_MAT_LIST,		// 素材リスト
		EVO_MAT_LIST_SINGLE,		// 素材リスト

		SELL_WEAPON,		// 武器売却
		SELL_PROTECTOR,		// 防具売却
		SELL_SKILL,			// スキル売却
		SELL_ITEM,			// アイテム売却
		TRADE_POINT,		// 常世の石交換所
	}

	/// <summary>
	/// NUM doubles as the default listType for GetHeaderOfsHeight, where it counts as not a weapon.
	/// </summary>
	public enum eLIST_TYPE
	{
		WEAPON		= 0,
		PROTECTOR	= 1,
		SKILL		= 2,
		NUM			,
	}
	
	/// <summary>
	/// Selects which footer button SetFooterButtonState looks up and which colour it gets.
	/// </summary>
	public enum eBTN_TYPE
	{
		EXEC		= 0,
		SET			= 1,
		BACK		= 2,
		NUM			,
	}

	// 複数選択ボタンが押されたか？
	public static bool TouchModeMulti(GameObject obj){
		// The match is on the exact GameObject name, so a renamed button in the prefab is no
		// longer recognised as the reselect button.
		return obj.name == "Button_Reselect";
	}

	// 押された素材スロット番号を取得
	public static int TouchMatNo(GameObject obj){
		if(!TouchModeMulti(obj)){
			int no = 0;
			// A slot button is identified by the last character of its name, which must be a digit
			// because int.Parse throws on anything else.
			string slotDigit = obj.name.Substring(obj.name.Length - 1, 1);
			if(!string.IsNullOrEmpty(slotDigit)) no = int.Parse(slotDigit);
			// Subtracting 1 turns the 1-based digit into the 0-based slot index that
			// MultiSelectInfo.SetInfo takes. For example, a name ending in 3 gives 2.
			return no - 1;
		}
		// The reselect button counts as no slot, so callers must treat -1 as "multi-select" and
		// not as an index.
		return -1;
	}

	/// <summary>
	/// This returns false for the reselect button, or for a name ending in 0.
	/// </summary>
	public static bool TryGetTouchMatNo(GameObject obj, out int matNo){
		matNo = TouchMatNo(obj);
		return matNo >= 0;
	}

	// 外すボタンが押された素材スロット番号を取得
	public static int TouchRemoveMatNo(GameObject obj){
		int no = 0;
		// Only names containing Take_off_Box count. SetupPositionMiddle places these as
		// Take_off_Box1 to Take_off_Box8, so Take_off_Box4 gives index 3.
		if(obj.name.Contains("Take_off_Box")){
			string slotDigit = obj.name.Substring(obj.name.Length - 1, 1);
			if(!string.IsNullOrEmpty(slotDigit)) no = int.Parse(slotDigit);
			return no - 1;
		}
		return -1;
	}

	// シーンごとのオブジェクト表示設定
	public static void SetupObjDisp(Transform footer, Transform header, Transform bg, euiBuildupUtil.eSCENE_MODE mode, bool isSkillSet = false){
		// Each flag starts hidden, except Back, and each mode's case turns on what it shows.
		// SKILL_SLOT2 has no case, so it gets only the Back button and no header.
		bool dispHave	= false;
		bool dispExec	= false;
		bool dispSet	= false;
		bool dispNeed	= false;
		bool dispSort	= false;
		bool dispPoint	= false;
		bool dispReset	= false;
		bool dispInfo	= false;
		bool dispBack	= true;
		// The default is centred, so any mode that shows the need label without setting this gets
		// x -177 from SetupLabelPositionFooter.
		bool needCenter	= true;
		// The default is not centred, which puts the info label at x -90 unless a case sets this.
		bool infoCenter	= false;
		// This is read once here and later used as the footer's Y offset before bottom alignment.
		float topHeight = euiBaseCommon.GetTopUIHeight();

		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.EQUIP_LIST:
			dispSort = true;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:
			dispSort = true;
			dispInfo = false;
			break;
		case euiBuildupUtil.eSCENE_MODE.EVO_LIST:
			dispSort = true;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_CONF:
			dispExec = true;
			dispNeed = true;
			needCenter = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST:
			dispExec = true;
			dispHave = true;
			dispSort = true;
			dispNeed = true;
			needCenter = false;
			dispPoint = true;
			dispReset = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST_SINGLE:
			dispHave = true;
			dispSort = true;
			dispNeed = false;
			needCenter = false;
			dispPoint = false;
			dispReset = false;
			dispInfo = true;
			infoCenter = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT:
			dispExec = true;
			dispSet = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_CONF2:
			dispExec = false;
			dispNeed = false;
			needCenter = false;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_CONF:
			dispExec = true;
			dispNeed = true;
			needCenter = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST:
			dispExec = true;
			dispHave = true;
			dispSort = true;
			dispNeed = true;
			needCenter = false;
			dispPoint = true;
			dispReset = true;
			dispInfo = false;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST_SINGLE:
			dispHave = true;
			dispSort = true;
			dispNeed = false;
			needCenter = false;
			dispPoint = false;
			dispInfo = true;
			infoCenter = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SET_LIST_SINGLE:
			dispHave = true;
			dispSort = true;
			dispNeed = false;
			needCenter = false;
			dispPoint = false;
			dispInfo = false;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP:
			dispHave = false;
			dispSort = true;
			dispNeed = false;
			needCenter = false;
			dispPoint = false;
			dispInfo = false;
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_LIST:
			dispExec = true;
			dispSort = true;
			dispReset = true;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_CONF:
			dispExec = true;
			dispNeed = true;
			dispInfo = true;
			infoCenter = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_RES:
			dispExec = true;
			dispSet = true;
			dispInfo = true;
			infoCenter = true;
			dispBack = false;
			break;
		case euiBuildupUtil.eSCENE_MODE.EVO_CONF:
			dispExec = true;
			dispNeed = true;
			needCenter = true;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST:
			dispExec = true;
			dispHave = false;
			dispSort = true;
			dispNeed = false;
			needCenter = false;
			dispPoint = false;
			dispReset = true;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST_SINGLE:
			dispExec = false;
			dispHave = false;
			dispSort = true;
			dispNeed = false;
			needCenter = false;
			dispPoint = false;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SELL_WEAPON:
		case euiBuildupUtil.eSCENE_MODE.SELL_PROTECTOR:
		case euiBuildupUtil.eSCENE_MODE.SELL_SKILL:
			dispExec = true;
			dispHave = true;
			dispSort = true;
			dispNeed = true;
			needCenter = false;
			dispPoint = false;
			dispReset = true;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SELL_ITEM:
			dispExec = false;
			dispHave = false;
			dispSort = true;
			dispPoint = false;
			dispReset = false;
			dispInfo = true;
			break;
		case euiBuildupUtil.eSCENE_MODE.TRADE_POINT:
			dispExec = false;
			dispHave = true;
			dispSort = false;
			dispPoint = false;
			dispReset = false;
			dispInfo = true;
			break;
		}

		// All footer paths are relative to the footer root and sit under Alchemy_Footer_Offset.
		uiUtil.SetActive(footer, "Alchemy_Footer_Offset/Have_Info",			dispHave);
		uiUtil.SetActive(footer, "Alchemy_Footer_Offset/Button_strength",	dispExec);
		uiUtil.SetActive(footer, "Alchemy_Footer_Offset/Button_Set",		dispSet);
		uiUtil.SetActive(footer, "Alchemy_Footer_Offset/Need_Label",		dispNeed);
		uiUtil.SetActive(footer, "Alchemy_Footer_Offset/Btn_Sort",			dispSort);
		uiUtil.SetActive(footer, "Alchemy_Footer_Offset/Button_Back",		dispBack);
		// The need label is repositioned only when it is shown. A hidden label keeps its last
		// position.
		if(dispNeed){
			SetupLabelPositionFooter(footer.FindChild("Alchemy_Footer_Offset/Need_Label"), needCenter);
		}
		// Size, button labels and position are applied for every mode, even when the footer shows
		// only the Back button.
		SetupFooterWindowSize(footer, mode);
		SetFooterButtonLabel(footer, mode);
		SetupFooterPosition(footer, topHeight);

		// The header appears only if it has a point display or a reset button, and never on the
		// skill-set screen.
		bool dispHeader = (dispPoint || dispReset) && !isSkillSet;
		// Child objects are set only while the header is shown, so a hidden header keeps whatever
		// child states it last had.
		uiUtil.SetActive(header, dispHeader);
		if(header != null && dispHeader){
			uiUtil.SetActive(header, "Offset/Point_Obj",	dispPoint);
			// The header's Btn_Sort object is the reset button. SetHeaderButtonLabel and
			// SetHeaderButtonState drive it through the same path.
			uiUtil.SetActive(header, "Offset/Btn_Sort",		dispReset);
			SetupPositionHeader(header);
		}

		// The info label lives under the background root, not the footer, and a background without
		// it is skipped.
		Transform info = uiUtil.FindComponent<Transform>(bg, "Alchemy_UI_Offset/Info_Label");
		if(info != null){
			uiUtil.SetActive(info, dispInfo);
			if(dispInfo) SetupLabelPositionBGInfo(info, infoCenter);
		}
	}

	public static euiBuildupUtil.eLIST_TYPE ListTypeEquip(bool isWeapon){
		// Any false value maps to PROTECTOR, so this never yields SKILL or NUM.
		return isWeapon ? euiBuildupUtil.eLIST_TYPE.WEAPON : euiBuildupUtil.eLIST_TYPE.PROTECTOR;
	}

	// フッターのボタン状態設定
	public static Transform SetFooterButtonState(Transform footer, euiBuildupUtil.eBTN_TYPE type, bool valid, bool disp = true){
		string name = null;
		// Yellow is the fallback colour and is kept for EXEC.
		euiButton.eType btnType = euiButton.eType.Yellow;
		Transform btn = null;
		switch(type){
		case euiBuildupUtil.eBTN_TYPE.EXEC:
			name = "Button_strength";
			btnType = euiButton.eType.Yellow;
			break;
		case euiBuildupUtil.eBTN_TYPE.SET:
			name = "Button_Set";
			// A SET button that is being hidden is given the gray colour before it is deactivated
			// below.
			btnType = disp ? euiButton.eType.Yellow : euiButton.eType.Gray;
			break;
		case euiBuildupUtil.eBTN_TYPE.BACK:
			name = "Button_Back";
			btnType = euiButton.eType.Blue;
			break;
		}
		Transform find = footer.FindChild("Alchemy_Footer_Offset/" + name);
		if(find != null){
			btn = find;
			// Validity and colour are applied before visibility. The method returns null when the
			// button is not found under Alchemy_Footer_Offset.
			euiBaseCommon.SetButtonValid(btn, btnType, valid, true);
			find.gameObject.SetActive(disp);
		}
		return btn;
	}

	// フッターのボタン位置設定
	public static void SetFooterBtnPosition(Transform footer, euiBuildupUtil.eSCENE_MODE mode){
		// Both buttons are forced valid and visible before they are moved.
		Transform exec = SetFooterButtonState(footer, euiBuildupUtil.eBTN_TYPE.EXEC, true, true);
		Transform set = SetFooterButtonState(footer, euiBuildupUtil.eBTN_TYPE.SET, true, true);
		Vector3 pos;
		// Only x is overwritten on each button, so their y and z keep the prefab values. The break
		// result screen centres the exec button at 0 and turns the set button blue at -192 with
		// width 320. Every other mode uses 176 and -9 with width 300.
		if(mode == euiBuildupUtil.eSCENE_MODE.BRK_RES){
			euiBaseCommon.SetButtonValid(set, euiButton.eType.Blue, true, true);
			pos = exec.localPosition;
			pos.x = 0f;
			exec.localPosition = pos;
			pos = set.localPosition;
			pos.x = -192f;
			set.localPosition = pos;
			uiUtil.SetSpriteWidth(set, 320);
		}
		else {
			pos = exec.localPosition;
			pos.x = 176f;
			exec.localPosition = pos;
			pos = set.localPosition;
			pos.x = -9f;
			set.localPosition = pos;
			uiUtil.SetSpriteWidth(set, 300);
		}
	}

	private static void SetupFooterWindowSize(Transform footer, euiBuildupUtil.eSCENE_MODE mode){
		float bgY;
		int bgHeight;
		float borderY;
		if(!IsFooterWindowLarge(mode)){
			// In both sizes the border sits 3 units above the background, at -139 against -136 and
			// at -86 against -83.
			bgY			= -139f;
			// The sprite height is twice the logical window height. For example, the small window
			// is 81 and the sprite is 162.
			bgHeight	= GetFooterWindowHeight(false) * 2;
			borderY		= -136f;
		}
		else {
			// The large window is raised by 53, from -139 to -86, which is the same 53 by which
			// its logical height of 134 exceeds 81.
			bgY			= -86f;
			bgHeight	= GetFooterWindowHeight(true) * 2;
			borderY		= -83f;
		}
		EarthUISprite bgSpr		= uiUtil.FindComponent<EarthUISprite>(footer, "Alchemy_Footer_Offset/Window_Obj/Background_Footer");
		EarthUISprite border	= uiUtil.FindComponent<EarthUISprite>(footer, "Alchemy_Footer_Offset/Window_Obj/Border_Bottom");
		EarthUILabel label		= uiUtil.FindComponent<EarthUILabel>(footer, "Alchemy_Footer_Offset/Need_Label/Static_Label");
		// Both sprites must be found or neither is changed, so a footer missing one of them keeps
		// its prefab size.
		if(bgSpr != null && border != null){
			bgSpr.SetDimensions(bgSpr.width, bgHeight);
			bgSpr.transform.localPosition = new Vector3(bgSpr.transform.localPosition.x, bgY);
			border.transform.localPosition = new Vector3(border.transform.localPosition.x, borderY);
		}
		if(label != null){
			// Ruby display is turned off on the need label's text for every mode.
			label.useRuby = false;
		}
		// Trade-point modes first get the normal size, then the extra layout. The order matters
		// because the trade-point setup overrides the Have_Info Y and the background size set
		// before it.
		SetupFooterHavePosition(footer, mode);
		if(IsFooterWindowTradePoint(mode)){
			SetupFooterWindowTradePoint(footer);
		}
	}

	/// <summary>
	/// Any mode not listed, including the confirm screens, the material lists and the weapon,
	/// protector and skill sell screens, gets the large footer.
	/// </summary>
	private static bool IsFooterWindowLarge(euiBuildupUtil.eSCENE_MODE mode){
		bool large;
		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.EQUIP_LIST:
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT:
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.SKILL_SET_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP:
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT2:
		case euiBuildupUtil.eSCENE_MODE.BRK_LIST:
		case euiBuildupUtil.eSCENE_MODE.BRK_RES:
		case euiBuildupUtil.eSCENE_MODE.EVO_LIST:
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.SELL_ITEM:
		case euiBuildupUtil.eSCENE_MODE.TRADE_POINT:
			large = false;
			break;
		default:
			large = true;
			break;
		}
		return large;
	}

	/// <summary>
	/// This is true only for SELL_WEAPON and SELL_PROTECTOR. SELL_SKILL and TRADE_POINT return
	/// false.
	/// </summary>
	private static bool IsFooterWindowTradePoint(euiBuildupUtil.eSCENE_MODE mode){
		return mode == euiBuildupUtil.eSCENE_MODE.SELL_WEAPON || mode == euiBuildupUtil.eSCENE_MODE.SELL_PROTECTOR;
	}

	private static int GetFooterWindowHeight(bool large){
		// These are logical heights. SetupFooterWindowSize doubles them for the sprite, while the
		// list-size and centring code uses them as they are.
		return large ? 134 : 81;
	}

	/// <summary>
	/// The weapon and protector sell screens reserve 170 for the taller footer. All other modes use
	/// 134 or 81.
	/// </summary>
	private static int GetFooterWindowHeight(euiBuildupUtil.eSCENE_MODE mode){
		if(IsFooterWindowTradePoint(mode)){
			return 170;
		}
		// Every other mode takes the small or large height. For example, SELL_SKILL falls through
		// to large and gets 134.
		return GetFooterWindowHeight(IsFooterWindowLarge(mode));
	}

	/// <summary>
	/// This is the header height reserved above a list. With tabs, it is 160, or 240 with a
	/// category row. Without tabs, it is 70, or 120 (153 for skills) with a category row, plus 30
	/// per info row. A reset button adds 40. For example, BRK_LIST on protectors is 240 + 40 = 280,
	/// and SELL_ITEM is 120 + (int)(2.2 * 30) = 186.
	/// </summary>
	private static int GetHeaderOfsHeight(bool useTab, bool useCategoryTab, bool useResetBtn, bool isSkill, float infoRow = 1f){
		int height = 0;
		// With tabs, the info-row term is not added, so infoRow and isSkill matter only in the
		// tab-less branch.
		if(useTab){
			height = useCategoryTab ? 240 : 160;
		}
		else {
			if(useCategoryTab){
				height = isSkill ? 153 : 120;
			}
			else {
				height = 70;
			}
			height += (int)(infoRow * 30f);
		}
		if(useResetBtn){
			height += 40;
		}
		return height;
	}

	/// <summary>
	/// listType matters only for the tabbed modes, where any non-weapon type adds the category row.
	/// NUM counts as non-weapon.
	/// </summary>
	private static int GetHeaderOfsHeight(euiBuildupUtil.eSCENE_MODE mode, euiBuildupUtil.eLIST_TYPE listType = euiBuildupUtil.eLIST_TYPE.NUM){
		// Modes without a case, which are SKILL_SLOT, SKILL_SLOT2, EVO_CONF and TRADE_POINT, keep
		// these defaults and get 70 + 30 = 100.
		bool useTab			= false;
		bool useCategoryTab	= false;
		bool useResetBtn	= false;
		bool isSkill		= false;
		float infoRow		= 1f;
		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.EQUIP_LIST:
		case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:
		case euiBuildupUtil.eSCENE_MODE.EVO_LIST:
			useTab			= true;
			// In EQUIP_LIST, a weapon list gets 160 and any other list type gets 240 because of
			// the category row.
			useCategoryTab	= listType != euiBuildupUtil.eLIST_TYPE.WEAPON;
			useResetBtn		= false;
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_LIST:
			useTab			= true;
			useCategoryTab	= listType != euiBuildupUtil.eLIST_TYPE.WEAPON;
			useResetBtn		= true;
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST_SINGLE:
			// The material lists have no tab or category row, so they get 70 + 30 + 40 = 140.
			useResetBtn		= true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST_SINGLE:
			useCategoryTab	= true;
			useResetBtn		= false;
			isSkill			= true;
			// Skill material lists get 153 + 2 × 30 = 213.
			infoRow			= 2f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SET_LIST_SINGLE:
			useCategoryTab	= true;
			useResetBtn		= false;
			isSkill			= true;
			// SKILL_SET_LIST_SINGLE gets 153 + 120 = 273. SKILL_SELECT_EQUIP below has no category
			// row, so it gets 70 + 120 = 190.
			infoRow			= 4f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP:
			useResetBtn		= false;
			isSkill			= true;
			infoRow			= 4f;
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_CONF:
		case euiBuildupUtil.eSCENE_MODE.BRK_RES:
			// The break confirm and result screens get 70 + 60 = 130.
			infoRow			= 2f;
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_CONF:
		case euiBuildupUtil.eSCENE_MODE.SKILL_CONF:
		case euiBuildupUtil.eSCENE_MODE.SKILL_CONF2:
			// The confirm screens reserve six info rows, giving 70 + 180 = 250.
			infoRow			= 6f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SELL_WEAPON:
		case euiBuildupUtil.eSCENE_MODE.SELL_PROTECTOR:
		case euiBuildupUtil.eSCENE_MODE.SELL_SKILL:
			// The weapon, protector and skill sell screens get 70 + 30 + 40 = 140.
			useResetBtn		= true;
			break;
		case euiBuildupUtil.eSCENE_MODE.SELL_ITEM:
			infoRow			= 2.2f;
			useCategoryTab	= true;
			break;
		default:
			break;
		}
		return GetHeaderOfsHeight(useTab, useCategoryTab, useResetBtn, isSkill, infoRow);
	}

	/// <summary>
	/// Single-select material screens move the held-count display to the left. Every other mode
	/// uses a fixed position near the top of the footer.
	/// </summary>
	private static void SetupFooterHavePosition(Transform footer, euiBuildupUtil.eSCENE_MODE mode){
		if(footer == null) return;
		Transform have = footer.FindChild("Alchemy_Footer_Offset/Have_Info");
		if(have == null) return;
		// Starting from Vector3.zero means z is always reset to 0, whatever the prefab had.
		Vector3 pos = Vector3.zero;
		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.TRADE_POINT:
			// TRADE_POINT uses the same height as the single-select screens but sits 90 further
			// right.
			pos.x = -10f;
			pos.y = 40f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.SKILL_SET_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST_SINGLE:
			pos.x = -100f;
			pos.y = 40f;
			break;
		default:
			pos.x = 92f;
			pos.y = 102f;
			break;
		}
		have.localPosition = pos;
	}

	private static void SetupFooterPosition(Transform footer, float pos_y){
		if(footer == null) return;
		Vector3 pos = Vector3.zero;
		pos.y = pos_y;
		// x and z start at 0, and GetAligmentPosition converts the offset against the bottom
		// alignment before it is assigned.
		pos = euiBaseCommon.GetAligmentPosition(pos, euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
		footer.localPosition = pos;
	}

	private static void SetHeaderButtonState(Transform header, bool valid){
		// Red is the reset button's colour. SetHeaderButtonLabel is the only caller here that
		// changes its validity.
		euiBaseCommon.SetButtonValid(header.FindChild("Offset/Btn_Sort"), euiButton.eType.Red, valid, true);
	}

	// 売却時のフッター（交換ポイント表示付き）
	private static void SetupFooterWindowTradePoint(Transform header){
		// The parameter is the footer root, since every path starts with Alchemy_Footer_Offset.
		// The values set below replace those from SetupFooterWindowSize and
		// SetupFooterHavePosition.
		Transform bgSpr			= header.FindChild("Alchemy_Footer_Offset/Window_Obj/Background_Footer");
		Transform border		= header.FindChild("Alchemy_Footer_Offset/Window_Obj/Border_Bottom");
		Transform need			= header.FindChild("Alchemy_Footer_Offset/Need_Label");
		Transform selectInfo	= header.FindChild("Alchemy_Footer_Offset/Need_Label/Select_Info");
		Transform needTrade		= header.FindChild("Alchemy_Footer_Offset/Need_Label_TradePoint");
		GameObject copy = null;
		uiUtil.SetLocalPositionY(header, "Alchemy_Footer_Offset/Have_Info", 121f);
		uiUtil.SetLocalPositionY(bgSpr, -56f);
		uiUtil.SetSpriteSize(bgSpr, 1154, 329);
		uiUtil.SetLocalPositionY(border, -52f);
		uiUtil.SetLocalPositionY(need, 142f);
		// Select_Info is resized before the clone below, so a newly made trade-point label
		// inherits the 708 by 76 size.
		uiUtil.SetSpriteSize(selectInfo, 708, 76);
		// The label is cloned only once. Later calls find the copy by name and skip instantiation,
		// so repeated setup does not stack copies.
		if(needTrade == null){
			// The position given to Instantiate is a world position and is set before the object
			// is reparented, so the final local position depends on SetParent.
			copy = UnityEngine.Object.Instantiate(need.gameObject, new Vector3(-256f, 102f, 0f), Quaternion.identity) as GameObject;
			if(copy != null){
				// This name must stay as it is, because the lookup above and SetTradePointLabel
				// both find the copy by this path.
				copy.name = "Need_Label_TradePoint";
				needTrade = copy.transform;
				// The copy becomes a sibling of Need_Label under Alchemy_Footer_Offset, which is
				// where the lookups expect it.
				uiUtil.SetParent(needTrade, need.parent);
			}
		}
	}

	public static void SetupLabelPositionBGInfo(Transform label, bool center){
		if(label == null) return;
		// The label is pinned at its top, so longer text grows downward from the same spot.
		EarthUILabel uiLabel = uiUtil.FindComponent<EarthUILabel>(label, (string)null);
		if(uiLabel != null){
			uiLabel.pivot = UIWidget.Pivot.Top;
		}
		Vector3 pos = label.transform.localPosition;
		// Only x changes: 0 when centred, otherwise -90. y and z keep their current values.
		pos.x = center ? 0f : -90f;
		label.transform.localPosition = pos;
	}

	private static void SetupLabelPositionFooter(Transform footer, bool center){
		if(footer == null) return;
		Vector3 pos = footer.transform.localPosition;
		// This receives the need label itself. Centred puts it at -177 and otherwise at -256, and
		// y and z are kept.
		pos.x = center ? -177f : -256f;
		footer.transform.localPosition = pos;
	}

	private static void SetupPositionHeader(Transform header){
		if(header == null) return;
		Vector3 pos = Vector3.zero;
		// The header always goes to y -94 with x and z at 0, whatever the screen size.
		pos.y = -94f;
		header.localPosition = pos;
	}

	// 防具サブタブの並び替え
	private static void SetupProtectorTab(Transform listBg){
		Transform subTabs = listBg.FindChild("Tab_Offset/Armor_Obj/Subtabs");
		// Layouts without Tab_Offset/Armor_Obj, such as the skill layout, return here unchanged.
		if(subTabs == null) return;
		uiUtil.SetActive(subTabs, "SubTab5", false);
		Transform tab = null;
		// SubTab5 is hidden, and the first four entries put SubTab2, 3, 4 and 1 from left to
		// right, 103 apart, at -154.5, -51.5, 51.5 and 154.5.
		int[] order = new int[]{ 2, 3, 4, 1, 5 };
		for(int i = 0; i < 4; ++i){
			tab = subTabs.FindChild("SubTab" + order[i].ToString());
			if(tab == null) continue;
			Vector3 pos = tab.localPosition;
			pos.x = -154.5f + 103f * i;
			tab.localPosition = pos;
		}
	}

	/// <summary>
	/// The list fills the space left between the header height and the top UI plus the footer
	/// height. Both outputs are overwritten.
	/// </summary>
	public static void SetupListSize(euiBuildupUtil.eSCENE_MODE mode, euiBuildupUtil.eLIST_TYPE listType, out float list_size, out float list_y){
		list_size = 0f;
		list_y = 0f;
		// listType changes the result only for tabbed modes. For example, BRK_LIST gives 200 for
		// WEAPON (160 + 40).
		float headerHeight = GetHeaderOfsHeight(mode, listType);
		float footerHeight = GetFooterWindowHeight(mode);
		// The top UI height is added to the footer height, so the bottom reserve for SELL_WEAPON
		// is the top UI height plus 170.
		euiBaseCommon.GetListRectInfo(headerHeight, euiBaseCommon.GetTopUIHeight() + footerHeight, out list_size, out list_y);
	}

	/// <summary>
	/// For most tabbed modes the bottom offset equals how far the window is moved down, so the list
	/// still ends at the same bottom edge. For example, posY -90 gives 90. Skill slot screens keep
	/// the window's current Y. Modes without a case pass a null path.
	/// </summary>
	public static void SetupWinListSize(euiBuildupUtil.eSCENE_MODE mode, Transform window){
		string path		= null;
		// TRADE_POINT sets only the path and keeps these defaults of y -90, top 120 and bottom 0.
		float posY		= -90f;
		float ofsTop	= 120f;
		float ofsBottom	= 0f;
		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.EQUIP_LIST:
		case euiBuildupUtil.eSCENE_MODE.EVO_LIST:
			path		= "Tab_Offset/Common_Obj/Background_Obj/Background_Main";
			posY		= -90f;
			ofsTop		= 120f;
			ofsBottom	= posY * -1f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:
			path		= "Offset/Common_Obj/Background_Obj/Background_Main";
			posY		= -55f;
			ofsTop		= 120f;
			ofsBottom	= posY * -1f;
			// SKILL_LIST hides the tab's own background, orders the header at depth 2 under the
			// common background at 3, and moves that background to y -75.
			uiUtil.SetActive(window, "Offset/Tab1_Obj/Background_Main", false);
			uiUtil.SetDepth(window, "Offset/Tab1_Obj/Background_Header", 2);
			uiUtil.SetDepth(window, path, 3);
			uiUtil.SetLocalPositionY(window, path, -75f);
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_LIST:
			path		= "Tab_Offset/Common_Obj/Background_Obj/Background_Main";
			posY		= -125f;
			ofsTop		= 120f;
			ofsBottom	= posY * -1f;
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_CONF:
		case euiBuildupUtil.eSCENE_MODE.BRK_RES:
			path		= "Nonetab_Offset/Background_Main";
			posY		= -120f;
			ofsTop		= 120f;
			// The confirm and result screens use a fixed bottom offset of 10 instead of following
			// posY.
			ofsBottom	= 10f;
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST_SINGLE:
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST_SINGLE:
			path		= "Nonetab_Offset/Background_Main";
			posY		= -125f;
			ofsTop		= 120f;
			ofsBottom	= 20f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST_SINGLE:
			path		= "Offset/Common_Obj/Background_Obj/Background_Main";
			posY		= -35f;
			ofsTop		= 120f;
			ofsBottom	= posY * -1f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SET_LIST_SINGLE:
			path		= "Offset/Common_Obj/Background_Obj/Background_Main";
			posY		= -95f;
			ofsTop		= 120f;
			ofsBottom	= posY * -1f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT:
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT2:
			path		= "Item_Win";
			// Skill slot screens keep their current y. The final assignment below still zeroes
			// their x and z.
			posY		= window.localPosition.y;
			ofsTop		= 120f;
			ofsBottom	= 0f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP:
			path		= "Offset/Common_Obj/Background_Obj/Background_Main";
			posY		= -90f;
			ofsTop		= 95f;
			ofsBottom	= posY * -1f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SELL_WEAPON:
		case euiBuildupUtil.eSCENE_MODE.SELL_PROTECTOR:
		case euiBuildupUtil.eSCENE_MODE.SELL_SKILL:
			path		= "Nonetab_Offset/Background_Main";
			posY		= -125f;
			ofsTop		= 120f;
			ofsBottom	= 20f;
			break;
		case euiBuildupUtil.eSCENE_MODE.SELL_ITEM:
			path		= "Item_UI_Offset/Common_Obj/Background_Obj/Background_Main";
			posY		= -30f;
			ofsTop		= 120f;
			ofsBottom	= posY * -1f;
			// Item_UI_Offset is reset to y 0 before the window is sized.
			uiUtil.SetLocalPositionY(window, "Item_UI_Offset", 0f);
			break;
		case euiBuildupUtil.eSCENE_MODE.TRADE_POINT:
			path		= "Nonetab_Offset/Background_Main";
			break;
		default:
			// The default case still moves the window to y -90 after sizing with a null path.
			path		= null;
			break;
		}
		// The window is sized first and moved on the next line. The bottom offset includes the top
		// UI height, as in SetupListSize.
		euiBaseCommon.SetWindowSize(window, null, path, ofsTop, euiBaseCommon.GetTopUIHeight() + ofsBottom, 0);
		// x and z are zeroed for every mode.
		window.localPosition = new Vector3(0f, posY, 0f);
	}

	public static void SetWeaponPanelPlateSetup(euiIconItem equip_panel, float ofsSizeH = 0f){
		if(equip_panel == null) return;
		// The detail background flag is cleared before UpdateIconPanel so the redraw uses it. The
		// detail window sprite is then hidden if the detail exists.
		equip_panel.dispSetting.dispDetailBack = false;
		equip_panel.UpdateIconPanel(false);
		if(equip_panel.m_detail != null){
			uiUtil.SetActive(equip_panel.m_detail.sprWin.gameObject, false);
		}
	}

	// ヘッダーとフッターの中間に配置
	private static void SetupPositionMiddle(Transform trans, float top, float bottom){
		Vector3 posTop = Vector3.zero;
		Vector3 posBottom = Vector3.zero;
		posTop.y = top;
		posBottom.y = bottom;
		posTop = euiBaseCommon.GetAligmentPosition(posTop, euiBaseCommon.RESOLUTION_ALIGN.TOP);
		posBottom = euiBaseCommon.GetAligmentPosition(posBottom, euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
		// This takes the midpoint of the two aligned positions, since (top − bottom) / 2 + bottom
		// equals (top + bottom) / 2. For example, aligned y values of 300 and -200 give 50.
		trans.localPosition = (posTop - posBottom) / 2f + posBottom;
	}

	private static void SetupPositionMiddle(euiBuildupUtil.eSCENE_MODE mode, Transform trans){
		// NUM is passed, so tabbed modes count the category row, as for a non-weapon list.
		float top = GetHeaderOfsHeight(mode, euiBuildupUtil.eLIST_TYPE.NUM);
		float bottom = GetFooterWindowHeight(mode);
		SetupPositionMiddle(trans, top, bottom);
	}

	/// <summary>
	/// _base must not be null. The shift is half the distance from the base, capped at 37. Slots 1
	/// to 4 move up by the full shift with their remove buttons at half. Slots 5 to 8 move down by
	/// half with their remove buttons at the full amount. For example, a distance of 50 gives a
	/// shift of 25, so slot 1 moves +25 and slot 5 moves -12.5.
	/// </summary>
	public static void SetupPositionMiddle(euiBuildupUtil.eSCENE_MODE mode, Transform trans, Transform _base, float ofs_center){
		if(trans == null) return;
		SetupPositionMiddle(mode, trans);
		Vector3 pos = trans.localPosition;
		// The middle position is made relative to _base, then shifted down by ofs_center on the
		// next line.
		pos -= _base.localPosition;
		pos.y = pos.y - ofs_center;
		trans.localPosition = pos;
		// For example, a final y of -100 gives 50, capped to 37. Slot 1 then sits at 52 with its
		// take-off box at -37.5, and slot 5 sits at -154.5 with its take-off box at -244.
		float ofs = Mathf.Abs(pos.y / 2f);
		Transform noneLabel = trans.FindChild("None_Label");
		if(ofs > 37f) ofs = 37f;
		for(int no = 1; no <= 8; ++no){
			float emptyY, takeOffY, emptyRate, takeOffRate;
			if(no < 5){
				emptyY		= 15f;
				takeOffY	= -56f;
				emptyRate	= 1f;
				takeOffRate	= 0.5f;
			}
			else {
				emptyY		= -136f;
				takeOffY	= -207f;
				emptyRate	= -0.5f;
				takeOffRate	= -1f;
			}
			Transform empty = trans.FindChild("Empty_Box" + no.ToString());
			Transform takeOff = trans.FindChild("Take_off_Box" + no.ToString());
			// A slot missing either its empty box or its take-off box is left where it is, and the
			// other slots still move.
			if(empty != null && takeOff != null){
				uiUtil.SetLocalPositionY(empty, emptyY + ofs * emptyRate);
				uiUtil.SetLocalPositionY(takeOff, takeOffY + ofs * takeOffRate);
			}
		}
		if(noneLabel != null){
			// The none label rises from 22 by the full capped shift.
			uiUtil.SetLocalPositionY(noneLabel, 22f + ofs);
		}
	}

	// 必要ゴールド表示
	public static void SetGoldLabel(Transform footer, int cost, int have, GameObject goldFail = null, string defaultLabel = "SYS_FOOTER_INFO_0", bool get = false){
		string msg;
		Transform label = footer.FindChild("Alchemy_Footer_Offset/Need_Label/Static_Label");
		// A negative cost means there is no cost to show. The default message appears and goldFail
		// is hidden.
		if(cost < 0){
			msg = defaultLabel;
			uiUtil.SetActive(goldFail, false);
		}
		else {
			// A cost equal to the money held counts as enough.
			bool enough = cost <= have;
			// get picks the sell wording over the enough or short choice for the text. enough
			// still decides whether goldFail is shown.
			if(get)			msg = "SYS_SELL_FOOTER_INFO_GOLD";
			else if(enough)	msg = "SYS_BUILDUP_GOLD";
			else			msg = "SYS_BUILDUP_GOLD_SHORT";
			// The cost is registered under the key num for the message applied to the label at the
			// end.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", cost);
			if(goldFail != null){
				// This parent call runs before the label null check below, so a goldFail object
				// needs the Static_Label to exist.
				uiUtil.SetParent(goldFail, label.gameObject);
				goldFail.transform.localPosition = new Vector3(0f, 30f, 0f);
				// When the gold-fail scene is found, it is attached to goldFail while money is
				// short and told to hide otherwise.
				euiBaseGoldFail gold = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseGoldFail>();
				if(gold != null){
					if(!enough)	gold.DispObject(gold.transform, goldFail.transform);
					else		gold.DispOffObject(false);
				}
				uiUtil.SetActive(goldFail, !enough);
			}
		}
		if(label != null){
			uiUtil.SetLabelMsg(label, msg);
		}
	}

	public static void SetTradePointLabel(Transform footer, int coin){
		// Nothing is written until the Need_Label_TradePoint clone exists, so
		// SetupFooterWindowTradePoint must have run first.
		string msg = "SYS_SELL_FOOTER_INFO_POINT";
		Transform label = footer.FindChild("Alchemy_Footer_Offset/Need_Label_TradePoint/Static_Label");
		if(label != null){
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", coin);
			uiUtil.SetLabelMsg(label, msg);
		}
	}

	public static void SetBreakSkillOrbNum(Transform footer, int num){
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", num);
		// This writes to the same label as SetGoldLabel, so whichever runs last decides the text.
		uiUtil.SetLabelMsg(footer, "Alchemy_Footer_Offset/Need_Label/Static_Label", "SYS_BREAK_SKILL_NUM");
	}

	// フッターのボタンラベル設定
	public static void SetFooterButtonLabel(Transform footer, euiBuildupUtil.eSCENE_MODE mode){
		string execLabel	= null;
		string setLabel		= null;
		string backLabel	= "SYS_BACK";
		// Only BRK_CONF changes these, to font 22, label y 42 and line spacing 6. Every other exec
		// label gets 30, 14 and 0.
		int fontSize		= 30;
		float labelY		= 14f;
		int spacingY		= 0;
		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT:
			execLabel	= "SYS_BTN_BUILDUP";
			setLabel	= "SYS_BTN_SUBSKILL_TAKE_OFF_ALL";
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_CONF:
		case euiBuildupUtil.eSCENE_MODE.SKILL_CONF:
		case euiBuildupUtil.eSCENE_MODE.SKILL_CONF2:
			execLabel	= "SYS_BTN_BUILDUP_START";
			break;
		case euiBuildupUtil.eSCENE_MODE.EVO_CONF:
			execLabel	= "SYS_BTN_EVO_START";
			break;
		case euiBuildupUtil.eSCENE_MODE.EQUIP_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST:
		case euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST:
			execLabel	= "SYS_DECIDE";
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_LIST:
			execLabel	= "SYS_MSG_BTN_01";
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_CONF:
			execLabel	= "SYS_BTN_BREAK";
			fontSize	= 22;
			labelY		= 42f;
			spacingY	= 6;
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_RES:
			execLabel	= "SYS_BTN_MORE_BREAK";
			setLabel	= "SYS_BTN_RETURN_BASE";
			break;
		default:
			break;
		}
		// Modes with no exec label leave that button's text and style as they were.
		if(!string.IsNullOrEmpty(execLabel)){
			uiUtil.SetLabelMsg(footer, "Alchemy_Footer_Offset/Button_strength/strength_Label", execLabel);
			EarthUILabel execText = uiUtil.FindComponent<EarthUILabel>(footer, "Alchemy_Footer_Offset/Button_strength/strength_Label");
			if(execText != null){
				execText.fontSize = fontSize;
				execText.spacingY = spacingY;
				uiUtil.SetLocalPositionY(execText.transform, labelY);
			}
		}
		// Only SKILL_SLOT and BRK_RES set a set label.
		if(!string.IsNullOrEmpty(setLabel)){
			EarthUILabel setText = uiUtil.FindComponent<EarthUILabel>(footer, "Alchemy_Footer_Offset/Button_Set/Set_Label");
			EarthUISprite setSpr = uiUtil.FindComponent<EarthUISprite>(footer, "Alchemy_Footer_Offset/Button_Set");
			// setText and setSpr are used without a null check. Any mode that sets a set label
			// must have both objects in its footer.
			if(mode == euiBuildupUtil.eSCENE_MODE.SKILL_SLOT){
				setText.SetDimensions(340, 48);
				setText.fontSize = 18;
				setText.spacingY = 8;
				setText.transform.localPosition = new Vector3(0f, 38f);
				setSpr.SetDimensions(400, 156);
				setSpr.transform.localPosition = new Vector3(156f, 42f);
			}
			else {
				setText.SetDimensions(320, 48);
				setText.fontSize = 24;
				setText.spacingY = 8;
				setText.transform.localPosition = new Vector3(0f, 14f);
				setSpr.SetDimensions(150, 156);
				setSpr.transform.localPosition = new Vector3(166f, 42f);
			}
			uiUtil.SetLabelMsg(setText, setLabel);
		}
		// backLabel is a constant here, so the back button text is written for every mode.
		if(!string.IsNullOrEmpty(backLabel)){
			uiUtil.SetLabelMsg(footer, "Alchemy_Footer_Offset/Button_Back/Back_Label", backLabel);
		}
	}

	/// <summary>
	/// The reset button is usable only when at least one item is selected.
	/// </summary>
	public static void SetHeaderButtonLabel(Transform header, int num, int max){
		// Both values are registered for the placeholders of the reset label's message before it
		// is applied.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", num);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", max);
		uiUtil.SetLabelMsg(header, "Offset/Btn_Sort/Sort_Label", "SYS_BTN_RESET_NUM");
		SetHeaderButtonState(header, num != 0);
	}

	public static void SetHeaderBuildupPoint(Transform header, int point){
		uiUtil.SetLabelNum(header, "Offset/Point_Obj/Have_Label", point);
	}

	// タイトルと説明（装備）
	public static void SetTitleInfoEquip(Transform bg, euiBuildupUtil.eSCENE_MODE mode, bool isWeapon){
		// Only EQUIP_LIST and EVO_LIST set text. Other modes leave the title and info as they
		// were.
		string title = null;
		string info = null;
		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.EQUIP_LIST:
			title	= "SYS_BLD_UP_TITILE_W";
			info	= "SYS_BLD_UP_INFO1_W";
			break;
		case euiBuildupUtil.eSCENE_MODE.EVO_LIST:
			title	= "SYS_EVOLVE_EQUIP_01";
			info	= "SYS_EVOLVE_EQUIP_02";
			break;
		default:
			break;
		}
		if(!string.IsNullOrEmpty(title)){
			uiUtil.SetLabelMsg(bg, "Alchemy_UI_Offset/Title_Obj/Title_Label", title);
		}
		if(!string.IsNullOrEmpty(info)){
			uiUtil.SetLabelMsg(bg, "Alchemy_UI_Offset/Info_Label", info);
		}
	}

	// タイトルと説明（スキル）
	public static void SetTitleInfoSkill(Transform bg, euiBuildupUtil.eSCENE_MODE mode){
		// Modes without a title or info keep the existing text. BRK_CONF and BRK_RES change only
		// the info line.
		string title = null;
		string info = null;
		switch(mode){
		case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:
			title	= "SYS_SKILL_TITLE";
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT:
		case euiBuildupUtil.eSCENE_MODE.SKILL_SLOT2:
			title	= "SYS_SKILL_TITLE";
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_CONF:
			title	= "SYS_SKILL_TITLE_BLD";
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST:
			title	= "SYS_SKILL_TITLE_BLD";
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST_SINGLE:
			title	= "SYS_SKILL_TITLE_BLD";
			info	= "SYS_FOOTER_INFO_0";
			break;
		case euiBuildupUtil.eSCENE_MODE.SKILL_SET_LIST_SINGLE:
			title	= "SYS_SKILL_TITLE_SET";
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_LIST:
			title	= "SYS_BREAK_TITLE";
			info	= "SYS_BREAK_INFO1";
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_CONF:
			info	= "SYS_BREAK_INFO2";
			break;
		case euiBuildupUtil.eSCENE_MODE.BRK_RES:
			info	= "SYS_BREAK_INFO3";
			break;
		}
		if(!string.IsNullOrEmpty(title)){
			uiUtil.SetLabelMsg(bg, "Alchemy_UI_Offset/Title_Obj/Title_Label", title);
		}
		if(!string.IsNullOrEmpty(info)){
			uiUtil.SetLabelMsg(bg, "Alchemy_UI_Offset/Info_Label", info);
		}
	}

	// 大成功の吹き出し
	public static void SetBalloonSuccess(Transform balloon, eBUILD_RESULT result, euiScene scene){
		if(balloon == null) return;
		bool disp = false;
		// The balloon is shown only for non-NORMAL results, and only when both the comment label
		// and the success image are found. Otherwise it is hidden.
		if(result != eBUILD_RESULT.NORMAL){
			EarthUILabel comment = null;
			EarthUISprite img = null;
			if(uiUtil.TryFindComponent<EarthUILabel>(out comment, balloon, "Offset/Comment_Label") && uiUtil.TryFindComponent<EarthUISprite>(out img, balloon, "Offset/Success_Img")){
				float factor = SingletonMonoBehaviour<Scene>.instance.GetBuildSuccessFactor(result);
				disp = true;
				// The factor is printed with one decimal, for example 1.5.
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", factor.ToString("F1"), eMsgKind.NORMAL);
				uiUtil.SetLabelMsg(comment, "SYS_NUM_1");
				// Every non-NORMAL result other than GREAT gets the ultra image.
				scene.SetSprite(img, result == eBUILD_RESULT.GREAT ? "Alchemy_great_succcess" : "Alchemy_ultra_succcess");
			}
			else {
				disp = false;
			}
		}
		uiUtil.SetActive(balloon.gameObject, disp);
	}

	// 結果に応じた牛兎の表情
	public static void SetUsagiSuccess(Transform usagi, eBUILD_RESULT result, euiScene scene){
		string sprite = null;
		// Any result other than ULTRA and GREAT falls to the base sprite.
		switch(result){
		case eBUILD_RESULT.ULTRA:
			sprite = "CHA0012_08";
			break;
		case eBUILD_RESULT.GREAT:
			sprite = "CHA0012_01";
			break;
		case eBUILD_RESULT.NORMAL:
		default:
			sprite = "CHA0012";
			break;
		}
		scene.SetSprite(usagi, sprite);
	}

	public static void SetupMatSelectBtnValid(Transform btn, bool valid){
		uiUtil.SetSpriteColor(btn, valid ? Color.white : Color.gray);
		// The first child is treated as the label, so the button must have at least one child.
		euiButton.SetLabel(btn.GetChild(0), euiButton.eType.Green, valid);
	}

	// スキルを装備スロットにセットできるか？
	public static bool CanSkillSet(infoSkillOrb info, infoEquipmentUnique euip, int equipSkillSlotNo){
		bool can = true;
		// Slot 0 is never eligible. Usable slot numbers index the weapon's skillRank and
		// skillCategory arrays directly.
		if(equipSkillSlotNo == 0){
			return false;
		}
		int slotRank		= euip.mEquipmentWeapon.skillRank[equipSkillSlotNo];
		// An orb with neither a trigger nor a passive skill keeps rank 0 and both categories 0.
		int skillRank		= 0;
		int equipCategory	= 0;
		int skillCategory	= 0;
		if(info.mTriggerSkill != null){
			skillRank		= info.mTriggerSkill.skillRank;
			// A trigger skill whose equipment category is 0 fits any item category.
			equipCategory	= info.mTriggerSkill.equipmentCategory;
			skillCategory	= (int)info.mTriggerSkill.skillCategory;
		}
		else if(info.mPassiveSkill != null){
			skillRank		= info.mPassiveSkill.skillRank;
			// A passive skill uses -1 for both categories. It fits only a slot whose category is
			// -1, and because -1 is not 0, it also needs an item category of -1.
			equipCategory	= -1;
			skillCategory	= -1;
		}
		// The checks run in order: slot category, item category, then rank. For example, a rank 4
		// skill is refused by a slot of rank 3.
		if(can && euip.mEquipmentWeapon.skillCategory[equipSkillSlotNo] != skillCategory) can = false;
		if(can && equipCategory != 0 && euip.mEquipment.category != equipCategory) can = false;
		if(can && skillRank > slotRank) can = false;
		// This rejects an orb that already sits in one of the skill slots of the item it is
		// equipped to. A weapon has 1 such slot and a protector has 2.
		if(can && info.IsEqup()){
			infoEquipmentUnique equiped = info.GetEquip();
			if(equiped != null){
				int slotNum = equiped.isWeapon ? 1 : 2;
				for(int i = 0; i < slotNum; ++i){
					infoSkillOrb skill = equiped.GetSkill(null, i);
					if(skill != null && skill.uniqueId == info.uniqueId && skill.uniqueCategory == info.uniqueCategory){
						can = false;
						break;
					}
				}
			}
		}
		return can;
	}

	// スキル強化の素材にできるか？
	public static bool CanSkillBuildup(infoSkillOrb matInfo, infoSkillOrb baseInfo){
		bool can = true;
		// A base already at its maximum level accepts no material.
		if(can && baseInfo.level >= baseInfo.GetLevelMax()) can = false;
		// Favourited or equipped material orbs are refused.
		if(can && matInfo.favorite > 0) can = false;
		if(can && matInfo.equip > 0) can = false;
		if(can){
			// The same skill on a different orb is accepted directly. A different skill, or the
			// base orb itself, is accepted only if the scene marks the material's skill as an
			// enhancement material for the base's category.
			if(matInfo.skillId != baseInfo.skillId || (matInfo.uniqueId == baseInfo.uniqueId && matInfo.uniqueCategory == baseInfo.uniqueCategory)){
				if(!SingletonMonoBehaviour<Scene>.instance.IsSkillEnhancementMaterial(matInfo.skillId, baseInfo.uniqueCategory)){
					can = false;
				}
			}
		}
		return can;
	}

	/// <summary>
	/// Owns up to 6 equipment lists, indexed by eEQUIPMENT_PART value, and 5 skill lists, indexed
	/// by category minus 1. It shows one list at a time and remembers the last tab and subtab so
	/// they can be restored.
	/// </summary>
	public class EquipTabList
	{
		private euiItemListFotter				m_listFooterUI;			// リストタブ側の素材選択UIのインスタンス
		private euiEquipIconList				m_iconListEquipNow;		// 現在のタブで表示しているアイテムリスト
		/// <summary>
		/// The index equals the eEQUIPMENT_PART value, which is how DispEquipList reads it.
		/// </summary>
		private List<euiEquipIconList>			m_iconListEquip;		// 武器タブの
		private euiSkillIconList				m_iconListSkillNow;		// 現在のタブで表示しているスキルリスト
		/// <summary>
		/// The index is the skill category minus 1.
		/// </summary>
		private List<euiSkillIconList>			m_iconListSkill;
		private GameObject						m_go_List;
		/// <summary>
		/// This is the animator for the main tab row. SetupTabAnimator finds it once per instance.
		/// </summary>
		private GameObject						m_anim_TabWP;
		private GameObject						m_anim_TabProtector;
		private GameObject						m_anim_TabSkill;
		/// <summary>
		/// Only the skill layout has this object, so it stays null in the default layout.
		/// </summary>
		private GameObject						m_anim_TabWeapon;
		private bool							m_isWeapon;
		private bool							m_isSkill;
		/// <summary>
		/// Stored by SetupList and called each time a list is shown.
		/// </summary>
		public Action							m_cbUpdateDispList;
		public delegate void UpdateDispList();

		private string[] m_tabAnimName;
		/// <summary>
		/// The indexes mean 0 ARMOR, 1 GAUNTLET, 2 BOOTS, 3 FACE_MASK and 4 ACCESSORY, as
		/// PlayTabAnimEquip reads them.
		/// </summary>
		private string[] m_tabPAnimName;
		private string[] m_tabSAnimName;

		/// <summary>
		/// 0 means weapon, 1 means protector and 2 means skill. When set, it overrides what the
		/// item passed to SetupInitialPage would have picked.
		/// </summary>
		private int  m_oldTab = -1;						// 一番最後に操作したタブ位置を保持（スキル選択で使用）
		/// <summary>
		/// These are the last protector part and skill category shown, reused when the main
		/// protector or skill tab is touched.
		/// </summary>
		private eEQUIPMENT_PART m_oldSubTabE = eEQUIPMENT_PART.ARMOR;
		private eSKILL_CATEGORY m_oldSubTabS = eSKILL_CATEGORY.SKILL1;

		// 初期化
		public EquipTabList()
		{
			// The capacities match the 6 equipment parts and the 5 skill categories.
			m_iconListEquip	= new List<euiEquipIconList>(6);
			m_iconListSkill	= new List<euiSkillIconList>(5);
			m_go_List		= null;
			m_anim_TabWP	= null;
			m_anim_TabWeapon= null;
			m_anim_TabProtector = null;
			m_anim_TabSkill	= null;
			m_isWeapon		= true;
			m_isSkill		= false;

			m_tabAnimName = new string[3];
			m_tabPAnimName = new string[5];
			m_tabSAnimName = new string[5];
		}

		// 選択しているリスト取得（装備）
		public euiEquipIconList CurrentEquipList(){ return m_iconListEquipNow; }
		
		// 選択しているリスト取得（スキル）
		public euiSkillIconList CurrentSkillList(){ return m_iconListSkillNow; }
		
		// 武器タブか？
		public bool IsWeapon(){ return m_isWeapon; }
		
		// スキルタブか？
		public bool IsSkill(){ return m_isSkill; }

		// 開放
		public void Unload(){
			// Each list's EndScene runs before the list is cleared. Afterwards the counts are 0,
			// so the next SetupList builds new lists.
			if(m_iconListEquip != null){
				foreach(euiEquipIconList il in m_iconListEquip){
					il.EndScene();
				}
				m_iconListEquip.Clear();
			}
			if(m_iconListSkill != null){
				foreach(euiSkillIconList il in m_iconListSkill){
					il.EndScene();
				}
				m_iconListSkill.Clear();
			}
			m_iconListEquipNow = null;
			m_iconListSkillNow = null;

			if(m_listFooterUI != null){
				m_listFooterUI = null;
			}
		}

		// 各リストの生成
		public void SetupList(euiBuildupUtil.eSCENE_MODE mode, GameObject goList, euiItemListFotter footer, int renderQueue,
		                      euiIconItem.cbTouch touch,
							  euiIconItem.cbTouch longPress = null,
		                      Action cbUpdateDispList = null,
		                      euiEquipIconList.DispInCB cbPanelMsg = null
		                     ){

			// With no list root or no footer, nothing is set up and the earlier state remains.
			if(goList == null || footer == null) { 
				return;
			}

			float list_size	= 0.0f;
			float list_y	= 0.0f;

			float list_size_protector	= 0.0f;
			float list_y_protector		= 0.0f;
			
			float list_size_skill		= 0.0f;
			float list_y_skill			= 0.0f;

			int	 list_num = 0;
			m_listFooterUI = footer;
			
			// Only the first root is stored and gets the protector reorder. Later calls reuse it,
			// ignore goList, and register the tab events again.
			if(m_go_List == null){
				m_go_List = goList;
				SetupTabButtonEvent(m_go_List);
				euiBuildupUtil.SetupProtectorTab(m_go_List.transform);
			}
			else {
				SetupTabButtonEvent(m_go_List);
			}
			SetupTabAnimator(mode);

			// Sizes for all three list types are computed first. Each list below takes the pair
			// that fits its kind.
			euiBuildupUtil.SetupListSize(mode, euiBuildupUtil.eLIST_TYPE.WEAPON,    out list_size,           out list_y);
			euiBuildupUtil.SetupListSize(mode, euiBuildupUtil.eLIST_TYPE.PROTECTOR, out list_size_protector, out list_y_protector);
			euiBuildupUtil.SetupListSize(mode, euiBuildupUtil.eLIST_TYPE.SKILL,     out list_size_skill,     out list_y_skill);

			switch(mode){
			case euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP: list_num = 1;	break; // 武器のみ
			case euiBuildupUtil.eSCENE_MODE.BRK_LIST:			list_num = 1;	break; // 武器のみ
			case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:			list_num = 6;	break; // 全リスト
			default:											list_num = 6;	break; // ★立状態で全表示
			}
		
			// New lists are created only when the count differs from what this mode needs.
			// Otherwise the existing lists are just reloaded in the else branch.
			if(m_iconListEquip.Count != list_num){

				string name = null;
				for(int i = 0; i < 6; ++i){

					// Each list is a scene added at the given render queue, and the loop index
					// doubles as its part.
					euiEquipIconList ic = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipIconList>(renderQueue);
					m_iconListEquip.Add(ic);
					ic.m_category	= (eEQUIPMENT_PART)i;
					ic.SetPanelMsgCB(cbPanelMsg);

					if(i == 0){
						// 武器
						eSORTSCENE	sort = eSORTSCENE.BUILDUP_WEAPON_BASE;
						switch(mode){
						case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:			sort = eSORTSCENE.SKILL_BASE_WEAPON;			name = "SKILL_BASE_WEAPON";			break;
						case euiBuildupUtil.eSCENE_MODE.BRK_LIST:			sort = eSORTSCENE.BREAKUP_WEAPON;				name = "BREAKUP_WEAPON";			break;
						case euiBuildupUtil.eSCENE_MODE.EVO_LIST:			sort = eSORTSCENE.EVOLVE_BASE_WEAPON;			name = "EVOLVE_BASE_WEAPON";		break;
						case euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP:	sort = eSORTSCENE.SKILL_SET_WEAPON;				name = "SKILL_SET_WEAPON";			break;
						case euiBuildupUtil.eSCENE_MODE.EQUIP_LIST:			sort = eSORTSCENE.BUILDUP_WEAPON_BASE;			name = "BUILDUP_WEAPON_BASE";		break;
						default:											sort = eSORTSCENE.BUILDUP_WEAPON_BASE;			name = "BUILDUP_WEAPON_BASE";		break;
						}
						ic.SetSortScene(sort);
						ic.SetWeaponListRectInfo(530f, list_size, list_y);
					}
					else {
						// 防具
						eSORTSCENE sort = eSORTSCENE.BUILDUP_PROTECTOR_BASE;
						switch(mode){
						case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:			sort = eSORTSCENE.SKILL_BASE_PROTECTOR;			name = "SKILL_BASE_PROTECTOR";			break;
						case euiBuildupUtil.eSCENE_MODE.BRK_LIST:			sort = eSORTSCENE.BREAKUP_PROTECTOR;			name = "BREAKUP_PROTECTOR";				break;
						case euiBuildupUtil.eSCENE_MODE.EVO_LIST:			sort = eSORTSCENE.EVOLVE_BASE_PROTECTOR;		name = "EVOLVE_BASE_PROTECTOR";			break;
						case euiBuildupUtil.eSCENE_MODE.EQUIP_LIST:			sort = eSORTSCENE.BUILDUP_PROTECTOR_BASE;		name = "BUILDUP_PROTECTOR_BASE";		break;
						default:											sort = eSORTSCENE.BUILDUP_PROTECTOR_BASE;		name = "BUILDUP_PROTECTOR_BASE";		break;
						}
						// Protector list names get the part appended, for example
						// BUILDUP_PROTECTOR_BASE_ARMOR.
						name = name + "_" + ((eEQUIPMENT_PART)i).ToString();
						ic.SetSortScene(sort);
						// The weapon size variables are reused here, so they hold protector values
						// after the first protector list.
						list_size			= list_size_protector;
						list_y				= list_y_protector;
						ic.SetProtectorListRectInfo(530f, list_size, list_y);
					}

					ic.SetLongPressEventInfo(longPress);
					ic.SetTouchEventInfo(touch);
					ic.StartScene();
					// Every list starts hidden. The tab handlers later show one of them.
					ic.DispOff();
					if(!string.IsNullOrEmpty(name)) ic.name = name;
					ic.SetUpdateCompleteCB(cbUpdateDispList);
					// Item loading starts now, and cbUpdateDispList is registered to run when it
					// completes.
					ic.StartUpdateItemList();

					// With list_num of 1, only the weapon list is made. That is why DispEquipList
					// checks the count before indexing.
					if(m_iconListEquip.Count == list_num) break; // 入手武器と防具だけの場合等
				}
				
				// スキルリスト生成
				if( mode == euiBuildupUtil.eSCENE_MODE.SKILL_LIST ){
					// Skill lists start at category 1, so m_iconListSkill[0] is SKILL1.
					for(int i = 1; i < 6; ++i){
						
						euiSkillIconList ic = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiSkillIconList>(renderQueue);
						m_iconListSkill.Add(ic);
						ic.m_category	= (eSKILL_CATEGORY)i;
						
						eSORTSCENE sort = eSORTSCENE.SKILL_BASE_SKILL;

						ic.SetSortScene(sort);
						list_size			= list_size_skill;
						list_y				= list_y_skill;
						ic.SetListRectInfo(530f, list_size, list_y);

						ic.SetLongPressEventInfo(longPress);
						ic.SetTouchEventInfo(touch);
						ic.StartScene();
						ic.DispOff();
						name = "SKILL_BASE_SKILL_" + ((eSKILL_CATEGORY)i).ToString();
						ic.name = name;
						ic.SetUpdateCompleteCB(cbUpdateDispList);
						ic.StartUpdateItemList();
					}
				}
			}
			else {
				// Reloads at most list_num existing lists, and the break stops early when fewer
				// exist.
				for(int i = 0; i < list_num; ++i){
					euiEquipIconList ic = m_iconListEquip[i];
					ic.SetUpdateCompleteCB(cbUpdateDispList);
					ic.StartUpdateItemList();
					if(i + 1 >= m_iconListEquip.Count) break; // 入手武器と防具だけの場合等
				}
				// スキルリスト生成
				if( mode == euiBuildupUtil.eSCENE_MODE.SKILL_LIST ){
					for(int i = 1; i < 6; ++i){
						// This reads the 5 skill lists built by an earlier SKILL_LIST setup.
						euiSkillIconList ic = m_iconListSkill[i-1];
						ic.SetUpdateCompleteCB(cbUpdateDispList);
						ic.StartUpdateItemList();
					}
				}
			}
			if( mode == euiBuildupUtil.eSCENE_MODE.BRK_LIST ){
				// Break lists have only the weapon list, so the protector tab button is hidden.
				uiUtil.SetActive(m_go_List.transform, "Tab_Offset/Common_Obj/Header_Obj/Tab2", false);
			}
			m_cbUpdateDispList = cbUpdateDispList;
		}

		//	ダークコールバックの更新
		public void UpdateListDark(euiEquipIconList.DispInCB callback, euiSkillIconList.DispInCB callBackS = null)
		{
			if(m_iconListEquip == null) return;
			// The callback is stored on each list and also passed to ActionToAllDispIcon for the
			// icons it already has.
			foreach (euiEquipIconList ic in m_iconListEquip) {
				ic.SetDsipInCB(callback);
				ic.ActionToAllDispIcon(callback);
			}
			// When callBackS is null, the skill lists keep their earlier callback.
			if(callBackS != null){
				foreach(euiSkillIconList ic in m_iconListSkill){
					ic.SetDsipInCB(callBackS);
					ic.ActionToAllDispIcon(callBackS);
				}
			}
		}
		
		//	リストの更新呼び出し
		//	素材表示の際、素材がすでに存在しないかのチェックをはじめに行う
		public void UpdateListStart()
		{
			// Only the lists currently shown are reloaded.
			if(m_iconListEquipNow != null) m_iconListEquipNow.StartUpdateItemList();
			if(m_iconListSkillNow != null) m_iconListSkillNow.StartUpdateItemList();
		}

		//	メニューから開いたときのタブの位置調整
		public void SetupInitialPage(euiBuildupUtil.eSCENE_MODE mode, infoEquipmentUnique info = null, infoSkillOrb infoS = null){

			// For SKILL_LIST an orb argument wins over an equipment argument, and for every other
			// mode the equipment wins. With neither argument, the equipment side opens.
			bool isSkill = false;
			switch(mode){
			case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:	isSkill = true;	break;
			}

			if(isSkill){
				if(infoS != null){
					isSkill = true;
				}
				else if(info != null){
					isSkill = false;
				}
				else {
					isSkill = false;
				}
			}
			else {
				if(info != null){
					isSkill = false;
				}
				else if(infoS != null){
					isSkill = true;
				}
				else {
					isSkill = false;
				}
			}

			// A remembered tab overrides the arguments. m_oldTab is -1 until a list is first
			// shown, so the first open follows the arguments alone.
			if(isSkill || m_oldTab == 2){
				eSKILL_CATEGORY cate = (infoS == null) ? eSKILL_CATEGORY.SKILL1 : infoS.uniqueCategory;
				if(m_oldTab == 2) cate = m_oldSubTabS;
				SetupInitialPageSkill(cate);
			}
			else {
				// The part comes from the item, so opening with a BOOTS item shows the BOOTS list.
				eEQUIPMENT_PART part = (info == null) ? eEQUIPMENT_PART.WEAPON : info.uniquePart;
				if(m_oldTab == 0) part = eEQUIPMENT_PART.WEAPON;
				if(m_oldTab == 1) part = m_oldSubTabE;
				SetupInitialPageEquip(part);
			}
		}

		public void SetupInitialPageEquip(eEQUIPMENT_PART part){
			// This goes through the same handlers a tab touch uses, with a null object, so the tab
			// visuals, flags and m_oldTab all update.
			switch(part){
			case eEQUIPMENT_PART.FACE_MASK:	OnTouchTab_ProtectorTab4(null);	break;
			case eEQUIPMENT_PART.ARMOR:		OnTouchTab_ProtectorTab1(null);	break;
			case eEQUIPMENT_PART.GAUNTLET:	OnTouchTab_ProtectorTab2(null);	break;
			case eEQUIPMENT_PART.BOOTS:		OnTouchTab_ProtectorTab3(null);	break;
			case eEQUIPMENT_PART.ACCESSORY:	OnTouchTab_ProtectorTab5(null);	break;
			case eEQUIPMENT_PART.WEAPON:
			default:						OnTouchTab_Weapon(null);		break;
			}
		}
		public void SetupInitialPageSkill(eSKILL_CATEGORY cate){
			switch(cate){
			case eSKILL_CATEGORY.SKILL2:	OnTouchTab_SkillTab2(null);	break;
			case eSKILL_CATEGORY.SKILL3:	OnTouchTab_SkillTab3(null);	break;
			case eSKILL_CATEGORY.SKILL4:	OnTouchTab_SkillTab4(null);	break;
			case eSKILL_CATEGORY.SKILL5:	OnTouchTab_SkillTab5(null);	break;
			case eSKILL_CATEGORY.SKILL1:
			default:						OnTouchTab_SkillTab1(null);	break;
			}
		}

		/// <summary>
		/// Hides every list without changing m_oldTab or the remembered subtabs. Both current-list
		/// getters return null afterwards.
		/// </summary>
		public void ListDispOff(){
			DispOffEquipList();
			DispOffSkillList();
		}
		
		private void SetupTabAnimator(euiBuildupUtil.eSCENE_MODE mode){
			// Object lookups are cached once. The name tables are rewritten on every call because
			// the two layouts use different names and orders.
			switch(mode){
			case euiBuildupUtil.eSCENE_MODE.SKILL_LIST:
			case euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP:
				if(m_anim_TabWP == null)
					m_anim_TabWP			= uiUtil.FindGameObject(m_go_List.transform, "Offset/Common_Obj/Header_Obj"); //	アニメータ自体がタブではない場合がある為
				if(m_anim_TabWeapon == null)
					m_anim_TabWeapon		= uiUtil.FindGameObject(m_go_List.transform, "Offset/Tab1_Obj");
				if(m_anim_TabProtector == null)
					m_anim_TabProtector		= uiUtil.FindGameObject(m_go_List.transform, "Offset/Tab2_Obj");
				if(m_anim_TabSkill == null)
					m_anim_TabSkill			= uiUtil.FindGameObject(m_go_List.transform, "Offset/Tab3_Obj");
				
				// Index 0 is played for weapon, 1 for protector and 2 for skill. This layout
				// orders its header tabs skill, weapon, protector, so weapon plays Tab2.
				m_tabAnimName[0]		= "Tab2";
				m_tabAnimName[1]		= "Tab3";
				m_tabAnimName[2]		= "Tab1";
				m_tabPAnimName[0]		= "subtab1";
				m_tabPAnimName[1]		= "subtab2";
				m_tabPAnimName[2]		= "subtab3";
				m_tabPAnimName[3]		= "subtab4";
				m_tabPAnimName[4]		= "subtab5";
				m_tabSAnimName[0]		= "subtab1";
				m_tabSAnimName[1]		= "subtab2";
				m_tabSAnimName[2]		= "subtab3";
				m_tabSAnimName[3]		= "subtab4";
				m_tabSAnimName[4]		= "subtab5";
				break;
			default:
				if(m_anim_TabWP == null)
					m_anim_TabWP			= uiUtil.FindGameObject(m_go_List.transform, "Tab_Offset/Common_Obj");
				if(m_anim_TabProtector == null)
					m_anim_TabProtector		= uiUtil.FindGameObject(m_go_List.transform, "Tab_Offset/Armor_Obj");
				if(m_anim_TabSkill == null)
					m_anim_TabSkill			= uiUtil.FindGameObject(m_go_List.transform, "Tab_Offset/Skill_Obj");

				// In the default layout, the protector animation slots follow the reordered
				// subtabs, so FACE_MASK plays subtab1 and ARMOR plays subtab2. The skill layout
				// keeps them in straight order.
				m_tabAnimName[0]		= "tab1";
				m_tabAnimName[1]		= "tab2";
				m_tabAnimName[2]		= "tab3";
				m_tabPAnimName[3]		= "subtab1";
				m_tabPAnimName[0]		= "subtab2";
				m_tabPAnimName[1]		= "subtab3";
				m_tabPAnimName[2]		= "subtab4";
				m_tabPAnimName[4]		= "subtab5";
				m_tabSAnimName[0]		= "subtab1";
				m_tabSAnimName[1]		= "subtab2";
				m_tabSAnimName[2]		= "subtab3";
				m_tabSAnimName[3]		= "subtab4";
				m_tabSAnimName[4]		= "subtab5";
				break;
			}
		}
		
		// 装備系リストの表示 同じ装備パートが選択された際は破棄する
		private void DispEquipList(eEQUIPMENT_PART part){
			// 装備スキル確認の際、武器パートのみしかリストがない為
			m_iconListEquipNow = null;
			// Every existing list other than part's is hidden, and passing NUM hides them all.
			for(eEQUIPMENT_PART p = eEQUIPMENT_PART.WEAPON; p < eEQUIPMENT_PART.NUM; ++p){
				if(m_iconListEquip.Count > (int)p){ 
					if(p == part) {
						m_iconListEquipNow = m_iconListEquip[(int)p];
						m_iconListEquip[(int)p].Disp();
						// The update callback runs once per call, right after the chosen list is
						// shown.
						if(m_cbUpdateDispList != null) m_cbUpdateDispList();
						if(p == eEQUIPMENT_PART.WEAPON) m_oldTab = 0;
						else 							m_oldTab = 1;
					}
					else {
						m_iconListEquip[(int)p].DispOff();
					}

					// The weapon list alone is registered for sorting when the weapon is shown,
					// and all protector lists when any protector part is shown. NUM registers
					// nothing.
					if( (part == eEQUIPMENT_PART.WEAPON && p == part)
						|| (part != eEQUIPMENT_PART.WEAPON && p != eEQUIPMENT_PART.WEAPON && part < eEQUIPMENT_PART.NUM)
					){
						if(m_listFooterUI != null){
							m_listFooterUI.AddSortList( m_iconListEquip[(int)p] );
						}
					}
				}
			}
			// NUM and WEAPON leave the remembered protector subtab alone, so the protector tab
			// reopens the last protector part.
			if(part != eEQUIPMENT_PART.WEAPON && part != eEQUIPMENT_PART.NUM) m_oldSubTabE = part; 
		}
		
		private void DispOffEquipList(){
			// ★NUMを設定する事で、「どのリストが選択されている場合でも」DispOffになる。
			DispEquipList(eEQUIPMENT_PART.NUM);
		}

		// スキル系リストの表示
		private void DispSkillList(eSKILL_CATEGORY cate){
			// This does nothing until all 5 skill lists exist, which happens only after SetupList
			// in SKILL_LIST mode. List index is category minus 1, because SKILL1 sits at index 0.
			if(m_iconListSkill.Count < 5) return;
			m_iconListSkillNow = null;
			for(eSKILL_CATEGORY c = eSKILL_CATEGORY.SKILL1; c < eSKILL_CATEGORY.NUM; ++c){
				if(c == cate) {
					m_iconListSkill[(int)c - 1].Disp();
					m_iconListSkillNow = m_iconListSkill[(int)c-1];
					if(m_cbUpdateDispList != null) m_cbUpdateDispList();
					m_oldTab = 2;
				}
				else {
					m_iconListSkill[(int)c -1].DispOff();
				}
				// Every skill list is offered to the footer for sorting whenever a real category
				// is shown. The NUM call used to hide them registers nothing.
				if( ( (int)cate < (int)eSKILL_CATEGORY.NUM ) && ( (int)cate > 0 ) && (m_listFooterUI != null) ){
					m_listFooterUI.AddSortList( m_iconListSkill[(int)c -1] );
				}
			}
			if(cate != eSKILL_CATEGORY.NUM && cate != 0) m_oldSubTabS = cate;
		}

		private void DispOffSkillList(){ DispSkillList(eSKILL_CATEGORY.NUM); }
		

		// タブのイベントを登録
		private void SetupTabButtonEvent(GameObject root){

			// The presence of Tab_Offset selects the default layout. Otherwise the skill layout
			// under Offset is assumed.
			if(root.transform.FindChild("Tab_Offset") != null){
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Common_Obj/Header_Obj/Tab1",				EarthUIButton.Trigger.OnClick,  OnTouchTab_Weapon);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Common_Obj/Header_Obj/Tab2",				EarthUIButton.Trigger.OnClick,  OnTouchTab_Protector);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Common_Obj/Header_Obj/Tab3",				EarthUIButton.Trigger.OnClick,  OnTouchTab_Skill);
				// SubTab1 opens the face-mask list, and SubTabs 2 to 4 open armor, gauntlet and
				// boots. This matches the reordering in SetupProtectorTab.
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Armor_Obj/Subtabs/SubTab1",					EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab4);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Armor_Obj/Subtabs/SubTab2",					EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab1);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Armor_Obj/Subtabs/SubTab3",					EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab2);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Armor_Obj/Subtabs/SubTab4",					EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab3);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Armor_Obj/Subtabs/SubTab5",					EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab5);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Skill_Obj/Subtabs/SubTab1",					EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab1);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Skill_Obj/Subtabs/SubTab2",					EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab2);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Skill_Obj/Subtabs/SubTab3",					EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab3);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Skill_Obj/Subtabs/SubTab4",					EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab4);
				euiButton.AddTouchEvent(root.transform, "Tab_Offset/Skill_Obj/Subtabs/SubTab5",					EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab5);

				uiUtil.SetLabelMsg(root.transform, "Tab_Offset/Common_Obj/Header_Obj/Tab1/Tab_Label",			"SYS_ITEM_CAT_7");
				uiUtil.SetLabelMsg(root.transform, "Tab_Offset/Common_Obj/Header_Obj/Tab2/Tab_Label",			"SYS_ITEM_CAT_6");
				uiUtil.SetLabelMsg(root.transform, "Tab_Offset/Common_Obj/Header_Obj/Tab3/Tab_Label",			"SYS_SKILL");
				// In the default layout, SubTab1 to 4 get category numbers 11, 8, 9 and 10,
				// matching the handlers bound above. SubTab5 gets its own key.
				int itemCategoryNo = 7;
				for(int i = 1; i <= 5; ++i){
					if(i == 5 ){
						uiUtil.SetLabelMsg(root.transform, "Tab_Offset/Armor_Obj/Subtabs/SubTab" + i + "/SubTab_Label",	"SYS_ITEM_CAT_12TAB");
					}
					else {
						switch( i ){
						case 1:	itemCategoryNo = 11;	break;
						case 2:	itemCategoryNo = 8;		break;
						case 3:	itemCategoryNo = 9;		break;
						case 4:	itemCategoryNo = 10;	break;
						}
						uiUtil.SetLabelMsg(root.transform, "Tab_Offset/Armor_Obj/Subtabs/SubTab" + i + "/SubTab_Label",	"SYS_ITEM_CAT_" + itemCategoryNo);
					}
					uiUtil.SetLabelMsg(root.transform, "Tab_Offset/Skill_Obj/Subtabs/SubTab" + i + "/SubTab_Label",	"SYS_SKILL_CATE_" + i);
				}
			}
			else {

				// This layout orders its header tabs skill, weapon, protector. Its protector
				// subtabs map straight to ARMOR, GAUNTLET, BOOTS, FACE_MASK and ACCESSORY.
				euiButton.AddTouchEvent(root.transform, "Offset/Common_Obj/Header_Obj/Tab1",						EarthUIButton.Trigger.OnClick,  OnTouchTab_Skill);
				euiButton.AddTouchEvent(root.transform, "Offset/Common_Obj/Header_Obj/Tab2",						EarthUIButton.Trigger.OnClick,  OnTouchTab_Weapon);
				euiButton.AddTouchEvent(root.transform, "Offset/Common_Obj/Header_Obj/Tab3",						EarthUIButton.Trigger.OnClick,  OnTouchTab_Protector);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab2_Obj/SubTab2_Obj/SubTab1",						EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab1);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab2_Obj/SubTab2_Obj/SubTab2",						EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab2);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab2_Obj/SubTab2_Obj/SubTab3",						EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab3);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab2_Obj/SubTab2_Obj/SubTab4",						EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab4);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab2_Obj/SubTab2_Obj/SubTab5",						EarthUIButton.Trigger.OnClick,  OnTouchTab_ProtectorTab5);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab3_Obj/SubTab3_Obj/SubTab1",						EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab1);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab3_Obj/SubTab3_Obj/SubTab2",						EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab2);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab3_Obj/SubTab3_Obj/SubTab3",						EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab3);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab3_Obj/SubTab3_Obj/SubTab4",						EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab4);
				euiButton.AddTouchEvent(root.transform, "Offset/Tab3_Obj/SubTab3_Obj/SubTab5",						EarthUIButton.Trigger.OnClick,  OnTouchTab_SkillTab5);


				uiUtil.SetLabelMsg(root.transform, "Offset/Common_Obj/Header_Obj/Tab1/Tab_Label",				"SYS_SKILL");
				uiUtil.SetLabelMsg(root.transform, "Offset/Common_Obj/Header_Obj/Tab2/Tab_Label",				"SYS_ITEM_CAT_7");
				uiUtil.SetLabelMsg(root.transform, "Offset/Common_Obj/Header_Obj/Tab3/Tab_Label",				"SYS_ITEM_CAT_6");
				for(int i = 1; i <= 5; ++i){
					if(i == 5 ){
						uiUtil.SetLabelMsg(root.transform, "Offset/Tab2_Obj/SubTab2_Obj/SubTab" + i + "/SubTab_Label",	"SYS_ITEM_CAT_12TAB");
					}
					else {
						// Here SubTab1 to 4 get category numbers 8 to 11 in straight order.
						uiUtil.SetLabelMsg(root.transform, "Offset/Tab2_Obj/SubTab2_Obj/SubTab" + i + "/SubTab_Label",	"SYS_ITEM_CAT_" + (7 + i));
					}
					uiUtil.SetLabelMsg(root.transform, "Offset/Tab3_Obj/SubTab3_Obj/SubTab" + i + "/SubTab_Label",	"SYS_SKILL_CATE_" + i);
				}
			}
		}

		// アニメータ再生（武器用）
		private void PlayTabAnimEquip(eEQUIPMENT_PART part){
			// Any protector part plays the protector header animation, then its subtab animation.
			// The weapon plays only its header animation.
			if(part != eEQUIPMENT_PART.WEAPON) uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[1]);
			switch(part){
			case eEQUIPMENT_PART.ARMOR:		uiUtil.PlayAnim(m_anim_TabProtector, m_tabPAnimName[0]);	break;
			case eEQUIPMENT_PART.GAUNTLET:	uiUtil.PlayAnim(m_anim_TabProtector, m_tabPAnimName[1]);	break;
			case eEQUIPMENT_PART.BOOTS:		uiUtil.PlayAnim(m_anim_TabProtector, m_tabPAnimName[2]);	break;
			case eEQUIPMENT_PART.FACE_MASK:	uiUtil.PlayAnim(m_anim_TabProtector, m_tabPAnimName[3]);	break;
			case eEQUIPMENT_PART.ACCESSORY:	uiUtil.PlayAnim(m_anim_TabProtector, m_tabPAnimName[4]);	break;
			case eEQUIPMENT_PART.WEAPON:
			default:						uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[0]);			break;
			}
		}

		// 武器タブが押された際の処理（イベント用）
		private void OnTouchTab_Weapon(GameObject obj){
			// m_anim_TabWeapon is found only in the skill layout. In the default layout only the
			// protector and skill objects are found here.
			uiUtil.SetActive(m_anim_TabWeapon,	true);
			uiUtil.SetActive(m_anim_TabProtector,	false);
			uiUtil.SetActive(m_anim_TabSkill,		false);
			m_isWeapon = true;
			m_isSkill = false;
			PlayTabAnimEquip(eEQUIPMENT_PART.WEAPON);
			// The chosen list is shown before the skill lists are hidden. Hiding with NUM does not
			// touch m_oldTab, so it stays 0.
			DispEquipList(eEQUIPMENT_PART.WEAPON);
			DispOffSkillList();
		}
		
		// 防具タブを選択状態にする
		private void SelectProtectorTab(){
			// This is shared by the protector tab and every protector subtab handler.
			uiUtil.SetActive(m_anim_TabWeapon,	false);
			uiUtil.SetActive(m_anim_TabProtector,	true);
			uiUtil.SetActive(m_anim_TabSkill,		false);
			m_isWeapon = false;
			m_isSkill = false;
		}
		
		// 防具タブが押された際の処理（イベント用）
		private void OnTouchTab_Protector(GameObject obj){
			SelectProtectorTab();
			// Reopens the last protector part shown, which is ARMOR until another part has been
			// opened.
			PlayTabAnimEquip(m_oldSubTabE);
			DispEquipList(m_oldSubTabE);
			DispOffSkillList();
		}
		
		// サブタブの4番目（ヘルム）が押された際の処理（イベント用）
		private void OnTouchTab_ProtectorTab4(GameObject obj){
			// Every protector subtab handler follows the same order: select the tab, play the
			// header and subtab animations, show the list, then hide the skill lists.
			SelectProtectorTab();
			uiUtil.PlayAnim(m_anim_TabWP, "tab2");
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[1]);
			PlayTabAnimEquip(eEQUIPMENT_PART.FACE_MASK);
			DispEquipList(eEQUIPMENT_PART.FACE_MASK);
			DispOffSkillList();
		}
		// サブタブの1番目（防具）が押された際の処理（イベント用）
		private void OnTouchTab_ProtectorTab1(GameObject obj){
			SelectProtectorTab();
			uiUtil.PlayAnim(m_anim_TabWP, "tab2");
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[1]);
			PlayTabAnimEquip(eEQUIPMENT_PART.ARMOR);
			DispEquipList(eEQUIPMENT_PART.ARMOR);
			DispOffSkillList();
		}
		// サブタブの2番目（籠手）が押された際の処理（イベント用）
		private void OnTouchTab_ProtectorTab2(GameObject obj){
			SelectProtectorTab();
			uiUtil.PlayAnim(m_anim_TabWP, "tab2");
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[1]);
			PlayTabAnimEquip(eEQUIPMENT_PART.GAUNTLET);
			DispEquipList(eEQUIPMENT_PART.GAUNTLET);
			DispOffSkillList();
		}
		// サブタブの3番目（具足）が押された際の処理（イベント用）
		private void OnTouchTab_ProtectorTab3(GameObject obj){
			SelectProtectorTab();
			uiUtil.PlayAnim(m_anim_TabWP, "tab2");
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[1]);
			PlayTabAnimEquip(eEQUIPMENT_PART.BOOTS);
			DispEquipList(eEQUIPMENT_PART.BOOTS);
			DispOffSkillList();
		}
		// サブタブの5番目（アクセサリー）が押された際の処理（イベント用）
		private void OnTouchTab_ProtectorTab5(GameObject obj){
			SelectProtectorTab();
			uiUtil.PlayAnim(m_anim_TabWP, "tab2");
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[1]);
			PlayTabAnimEquip(eEQUIPMENT_PART.ACCESSORY);
			DispEquipList(eEQUIPMENT_PART.ACCESSORY);
			DispOffSkillList();
		}
		
		// スキルタブが押された際の処理（イベント用）
		private void OnTouchTab_Skill(GameObject obj){
			// m_isWeapon is not changed here.
			uiUtil.SetActive(m_anim_TabWeapon,	false);
			uiUtil.SetActive(m_anim_TabProtector,	false);
			uiUtil.SetActive(m_anim_TabSkill,		true);
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[2]);
			// This assumes m_oldSubTabS is SKILL1 to SKILL5, because it indexes the animation
			// names with category minus 1.
			uiUtil.PlayAnim(m_anim_TabSkill, m_tabSAnimName[(int)m_oldSubTabS - 1]);
			m_isSkill = true;
			// If the skill lists were never built, nothing is shown and m_oldTab keeps its value.
			// Otherwise it ends at 2, because hiding the equipment lists does not reset it.
			DispSkillList(m_oldSubTabS);
			DispOffEquipList();
		}
		
		// スキルタブのサブタブの1番目が押された際の処理（イベント用）
		private void OnTouchTab_SkillTab1(GameObject obj){
			// The subtab handlers show the skill tab and hide the protector tab, but leave the
			// weapon tab object as it was.
			uiUtil.SetActive(m_anim_TabSkill,		true);
			uiUtil.SetActive(m_anim_TabProtector,	false);
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[2]);
			uiUtil.PlayAnim(m_anim_TabSkill, m_tabSAnimName[0]);
			m_isSkill = true;
			DispSkillList(eSKILL_CATEGORY.SKILL1);
			DispOffEquipList();
		}
		// スキルタブのサブタブの2番目が押された際の処理（イベント用）
		private void OnTouchTab_SkillTab2(GameObject obj){
			uiUtil.SetActive(m_anim_TabSkill,		true);
			uiUtil.SetActive(m_anim_TabProtector,	false);
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[2]);
			uiUtil.PlayAnim(m_anim_TabSkill, m_tabSAnimName[1]);
			m_isSkill = true;
			DispSkillList(eSKILL_CATEGORY.SKILL2);
			DispOffEquipList();
		}
		// スキルタブのサブタブの3番目が押された際の処理（イベント用）
		private void OnTouchTab_SkillTab3(GameObject obj){
			uiUtil.SetActive(m_anim_TabSkill,		true);
			uiUtil.SetActive(m_anim_TabProtector,	false);
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[2]);
			uiUtil.PlayAnim(m_anim_TabSkill, m_tabSAnimName[2]);
			m_isSkill = true;
			DispSkillList(eSKILL_CATEGORY.SKILL3);
			DispOffEquipList();
		}
		// スキルタブのサブタブの4番目が押された際の処理（イベント用）
		private void OnTouchTab_SkillTab4(GameObject obj){
			uiUtil.SetActive(m_anim_TabSkill,		true);
			uiUtil.SetActive(m_anim_TabProtector,	false);
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[2]);
			uiUtil.PlayAnim(m_anim_TabSkill, m_tabSAnimName[3]);
			m_isSkill = true;
			DispSkillList(eSKILL_CATEGORY.SKILL4);
			DispOffEquipList();
		}
		// スキルタブのサブタブの5番目が押された際の処理（イベント用）
		private void OnTouchTab_SkillTab5(GameObject obj){
			uiUtil.SetActive(m_anim_TabSkill,		true);
			uiUtil.SetActive(m_anim_TabProtector,	false);
			uiUtil.PlayAnim(m_anim_TabWP, m_tabAnimName[2]);
			uiUtil.PlayAnim(m_anim_TabSkill, m_tabSAnimName[4]);
			m_isSkill = true;
			DispSkillList(eSKILL_CATEGORY.SKILL5);
			DispOffEquipList();
		}
	};

	// 牛兎さんの色々なアニメーション
	public class UsagiAnim
	{
		/// <summary>
		/// isInit needs all three of these cached objects.
		/// </summary>
		private BaseMng baseMng;
		private BaseObjectPlant plantObj;
		private BaseAnimatorController controller;
		/// <summary>
		/// Every step that touches the creature model goes through this check, so a missing
		/// manager, plant object or controller quietly turns those steps into no-ops.
		/// </summary>
		private bool isInit {
			get {
				return baseMng != null && plantObj != null && controller != null;
			}
		}

		public UsagiAnim(){
			// Only the manager is found here. The plant object and controller are found later by
			// InitAnimationController.
			baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
			controller = null;
			plantObj = null;
		}
		public void Destroy(){
			// Only references are dropped and no objects are destroyed. A later StartWork ends at
			// once because the manager is null.
			baseMng = null;
			controller = null;
			plantObj = null;
		}

		//	円になってアイテム吸収演出
		//	***********
		//	baseEquip => 基となるアイテム
		//	matEquip => 使われる素材アイテムのリスト
		//	itemRing => 背景のアイテム
		//	ringEf => リング状になって回るエフェクト
		//	se => 演出終了後に鳴らすSE
		//	touch => 画面タッチされた際のコールバック
		//	finish => 演出終了後コールバック
		public IEnumerator StartWork(
			euiScene	scene,
			GameObject	useResultObject, 
			GameObject	useResultObjectEf,
			string		se,
			string		jingle,
			onTouchCB	touch,
			onFinishCB	finish,
			GameObject		itemRing = null,
			infoEquipmentUnique	baseEquip = null,
			List<infoEquipmentUnique> matEquip = null,
			GameObject		ringEf = null,
			eSKILL_CATEGORY	skillCat = eSKILL_CATEGORY.NONE,
			int	skillMatNum = 0,
			euiIconItem[] matSkill = null
		)
		{
			float item_ring_time		= 1.1f;
			// The ring path waits 0 + 2 = 2 seconds while telling the creature to work for 1.1 + 2
			// = 3.1. The no-ring path tells it 1.1 and also waits 2.
			float item_ring_open_time	= 0f;
			float item_ring_end_time	= 2f;
			float touch_next_time		= 1f;
			float rotate_anim_speed		= 1f;
			
			// Without both result objects nothing is shown. The top bar, fade and skip button are
			// not touched.
			if(useResultObject == null || useResultObjectEf == null) {
				yield break;
			}
			if(!InitAnimationController(touch, finish)) {
				yield break;
			}
			
			// 右上のバーを非表示
			Earth.TopUI.Status.DispOffRight();
			
			// The flag is cleared for each run, so an earlier skip does not carry over.
			isSkip = false;
			// The button goes at half the screen width and height, divided by the scene's scale.
			// Its scale is the screen scale, with a minimum of 1.
			Earth.BaseUI.BaseObject.Info	skip_btn_obj_info = new Earth.BaseUI.BaseObject.Info(
				scene,
				"Skip_Button",
				new Vector3(
					( uiUtil.screenWidth / 2f / scene.transform.localScale.x ) ,
					( uiUtil.screenHeight / 2f	/ scene.transform.localScale.y),
					0f
				),
				( uiUtil.screenScale < 1f ) ? 1f :  uiUtil.screenScale,
				scene.trans
			);
			euiBaseObject skip_btn_obj = Earth.BaseUI.BaseObject.Disp(skip_btn_obj_info);
			bool				ring_effect = false;
			int					icon_num = 0;
			GameObject			ofs = null;
			GameObject []		item_icon = null;
			GameObject			ef = null;
			GameObject			baseItem = null;
			// Skill fusion takes priority whenever a real category, a positive count and icons are
			// all given. Otherwise the equipment ring is built from baseEquip and matEquip.
			if(skillCat != eSKILL_CATEGORY.NONE && skillCat != eSKILL_CATEGORY.NUM && skillMatNum > 0 && matSkill != null){
				// icon_num stays 0 when no ring is built, so every icon loop below does nothing.
				ring_effect = SetupItemRing(scene.trans, itemRing, skillCat, matSkill, skillMatNum, ringEf, out ofs, out item_icon, out ef, out baseItem);
				if(ring_effect && item_icon != null) {
					icon_num = item_icon.Length;
				}
			}
			else {
				ring_effect = SetupItemRing(scene.trans, itemRing, baseEquip, matEquip, ringEf, out ofs, out item_icon, out ef, out baseItem);
				if(ring_effect && item_icon != null) {
					icon_num = item_icon.Length;
				}
			}
			
			// Setup darkens the backdrop, starts the dolly camera and locks the creature's
			// movement before the fade-in.
			Setup();
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn(scene);
			while(SingletonMonoBehaviour<nguiMng>.instance.IsFade()) yield return new WaitForEndOfFrame();
			while(!skip_btn_obj.IsInit()) yield return new WaitForEndOfFrame();

			// The skip handler is attached only after the fade and the button's own initialisation
			// finish, so skip cannot be pressed before that.
			euiButton.AddTouchEvent(skip_btn_obj.cTransform, "Offset/Btn", EarthUIButton.Trigger.OnClick,  OnTouchSkipBtn);
			
			if(ring_effect){
				// ベースアイテム出現演出
				yield return scene.StartCoroutine(WaitTime(0.5f));
				uiUtil.PlayAnim(baseItem, "open");
				
				if(!isSkip) SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_BUILDUP_EFFECT_01", -1f, -1f);
				yield return scene.StartCoroutine(WaitTime(0.7f));
			
				// 素材アイテム出現演出
				for(int i = 0; i < icon_num; ++i){
					// Icons open one at a time, 0.2 seconds apart, with a sound each. After a skip
					// they all open at once with no sound.
					uiUtil.SetAnimSpeed(item_icon[i], rotate_anim_speed);
					uiUtil.PlayAnim(item_icon[i], "open");
					if(!isSkip) yield return scene.StartCoroutine(WaitTime(0.2f));
					if(!isSkip) SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_BUILDUP_EFFECT_02", -1f, -1f);
				}
				if(!isSkip) {
					bool wait_end_open = true;
					// Polls every frame until no material icon is still playing its open
					// animation.
					while(wait_end_open){
						wait_end_open = false;
						for(int i = 0; i < icon_num; ++i){
							if(uiUtil.IsPlayAnim(item_icon[i])) wait_end_open = true;
						}
						yield return 0;
					}
				}
				yield return scene.StartCoroutine(WaitTime(0.3f));
				
				// 素材アイテム回転、進化演出
				for(int i = 0; i < icon_num; ++i){ uiUtil.PlayAnim(item_icon[i], "rotate"); }
				if(!isSkip) SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_BUILDUP_EFFECT_03", -1f, -1f);
				// The creature is told to work for 3.1 seconds, but the coroutine waits only 2 of
				// them before showing the power-up effect.
				StartWorkAnim(item_ring_time + item_ring_end_time);
			
				// 素材アイテム力を吸う演出開始または消えるまでの待機時間
				yield return scene.StartCoroutine(WaitTime(item_ring_open_time + item_ring_end_time));
				// A skipped sequence hides the material icons right away instead of letting them
				// finish rotating.
				if(isSkip){
					for(int i = 0; i < icon_num; ++i){ uiUtil.SetActive(item_icon[i], false); }
				}
			
				// パワーアップエフェクト
				uiUtil.SetActive(ef, true);
				if(!isSkip) SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_BUILDUP_EFFECT_04", -1f, -1f);
				// The power-up effect runs for one second, or is hidden at once after a skip.
				yield return scene.StartCoroutine(WaitTime(1f));
				if(isSkip){
					uiUtil.SetActive(ef, false);
				}
			}
			else {
				StartWorkAnim(item_ring_time);
				// 素材アイテム力を吸う演出開始または消えるまでの待機時間
				yield return scene.StartCoroutine(WaitTime(item_ring_open_time + item_ring_end_time));
			}
			
			// 結果出現演出
			if(!isSkip){
				// The result sound depends on the scene's GameObject name. Only a scene named
				// euiSkillBuildup gets the skill orb sound.
				if(scene.name == "euiSkillBuildup"){
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_BUILDUP_SKILLORB_EFFECT_01", -1f, -1f);
				}
				else {
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_BUILDUP_EFFECT_05", -1f, -1f);
				}
			}
			yield return scene.StartCoroutine(WaitTime(0.5f));
			uiUtil.PlayAnim(baseItem, "finish");
			yield return scene.StartCoroutine(WaitTime(0.5f));
			
			// If skip was pressed, this is set again after the waits. StartWorkAnim clears
			// isWorkSkip, and it may have run after the skip button was tapped.
			if(isSkip && controller != null){
				controller.isWorkSkip = true;
			}
			if(ring_effect){
				uiUtil.SetActive(ef, false);
			}
			
			// The result object is placed at y -480, and the effect is parented to it before it is
			// shown.
			useResultObject.transform.localPosition = new Vector3(0, -480, 0);
			uiUtil.SetParent(useResultObjectEf, useResultObject);
			uiUtil.SetActive(useResultObjectEf, true);
			// The effect named ef_Alchemy_Success_N draws at queue 5000 and every other effect at
			// 2000. Renaming that prefab changes how it layers.
			int ef_render_queue = useResultObjectEf.name == "ef_Alchemy_Success_N" ? 5000 : 2000;
			GraphicsUtil.SetRenderQueue(useResultObjectEf, ef_render_queue );
			uiUtil.PlayAnim(useResultObject, "open");
			// A non-empty se is played instead of the jingle, never both.
			if(!string.IsNullOrEmpty(se)){
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE(se, -1f, -1f);
			}
			else {
				SingletonMonoBehaviour<SoundMng>.instance.PlayJingle(jingle, false, false);
			}
			// The skip button is removed before the touch wait, so skip has no effect from here
			// on.
			Earth.BaseUI.BaseObject.DispOff(skip_btn_obj);
			// ★エフェクトが見れるように少し待つ
			yield return new WaitForSeconds(touch_next_time);

			// タッチ待機
			GacyaTouchNext.Disp(-400f);
			touchNext = false;
			// The optional init callback runs once, just before the wait loop starts polling.
			if(m_onTouchInitCB != null) m_onTouchInitCB();
			// The wait ends on either a TouchAnimNext call or the touch callback returning true,
			// whichever comes first. touchNext is cleared just above, so a tap during the
			// animation does not carry over.
			while(!touchNext && !m_onTouchCB()){
				yield return new WaitForEndOfFrame();
			}
			GacyaTouchNext.DispOff();

			// 画面フェードアウト
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(scene, 0.4f);		//	現在オブジェクト非表示までのフェード時間調整してる為に短縮
			
			// 結果オブジェクト非表示
			uiUtil.PlayAnim(useResultObject, "close");
			uiUtil.SetActive(useResultObjectEf, false);
			uiUtil.SetActive(useResultObject, false);
			uiUtil.SetActive(baseItem, false);
			yield return new WaitForSeconds(0.5f);

			// The ring parent and the base item are created only when a ring is built, so they are
			// destroyed only in that case. Material icons and the effect are children of ofs and
			// go with it.
			if(ring_effect && ofs != null && baseItem != null){
				UnityEngine.Object.Destroy(ofs);
				UnityEngine.Object.Destroy(baseItem);
			}
			
			// The finish callback runs before the top-right bar is shown again.
			if(m_onFinishCB != null) m_onFinishCB();
			
			// 右上のバーを表示
			Earth.TopUI.Status.DispRight();
		}

		// 次の演出へ遷移するようタッチ判定を更新
		public void TouchAnimNext(){
			touchNext = true;
		}

		public delegate bool onTouchCB();
		/// <summary>
		/// m_onTouchCB is polled every frame during the touch wait, and returning true ends it.
		/// </summary>
		public delegate void onFinishCB();
		public delegate void onTouchInitCB();

		public onTouchCB	m_onTouchCB;
		public onFinishCB	m_onFinishCB;
		/// <summary>
		/// This is optional and public. StartWork never assigns it, so the caller sets it
		/// beforehand.
		/// </summary>
		public onTouchInitCB m_onTouchInitCB;
		/// <summary>
		/// Set by the skip button, and read by WaitTime and by each sound and wait step in
		/// StartWork.
		/// </summary>
		private bool isSkip;
		private bool touchNext;

		//	演出開始に必要な牛兎や飼育オブジェのキャッシュ
		private bool InitAnimationController(onTouchCB cb, onFinishCB finish){
			
			//	牛兎の親となる空のオブジェクトをキャッシュ
			if(baseMng == null){
				return false;
			}

			//	飼育オブジェを探してキャッシュ
			if(plantObj == null){
				// 飼育オブジェ探し
				BaseObjectPlant [] objs = baseMng.transform.GetComponentsInChildren<BaseObjectPlant>();
				// Only the plant whose PlantID matches the manager's is used. If none matches, the
				// animation does not start.
				foreach(BaseObjectPlant plant in objs){
					if(plant.PlantID == baseMng.PlantID){
						plantObj = plant;
						break;
					}
				}
				if(plantObj == null){
					return false;
				}
			}

			//	牛兎のコントローラを取得
			controller = plantObj.Instance.gameObject.GetComponent<BaseAnimatorController>();
			
			// The callbacks are stored even when the method goes on to return false.
			m_onTouchCB = cb;
			m_onFinishCB = finish;
			
			// A null touch callback fails here. That is why the touch-wait loop in StartWork can
			// call m_onTouchCB without checking it.
			return controller != null && cb != null;
		}

		//	演出を行いやすいようにモデルを調整
		private void Setup(){
			
			if(!isInit) return;
			
			//	黒背景
			Transform shade = plantObj.Instance.transform.FindChild("offset/offset_shade");
			euiBaseCommon.SetMaterialColor(shade.gameObject, "_SubColor" , new Color(0f, 0f, 0f, 1f));
			// The shade is set to opaque black and raised 500 in render queue so it draws over the
			// scene behind the creature.
			GraphicsUtil.SetRenderQueueOffset(shade.gameObject, 500);
			
			baseMng.StartDollyCamera(plantObj.Instance.transform, 0f, 20f, 0.5f, 0f);
			
			//	飼育ケースでの動作を止める
			if(controller != null) controller.isMoveLock = true;
		}
		
		//	演出開始
		private void StartWorkAnim(float time){
			// The work animation length comes from the caller. The ring path passes 1.1 + 2 = 3.1
			// seconds, and the no-ring path passes 1.1.
			if(controller != null){
				controller.SetWorkAnimTime(time);
				controller.isWorkSkip = false;
				controller.isPlayWorkAnim = true;
			}
		}

		// リングを生成（武器防具用）
		private bool SetupItemRing(
			Transform offset, GameObject itemRing, 
			infoEquipmentUnique baseEquip, List<infoEquipmentUnique> matEquip,
			GameObject ringEf,
			out GameObject ofs, out GameObject[] item_icon, out GameObject ef, out GameObject baseItem
		)
		{
			bool effect = false;
			int matCount = 0;
			ofs = null;
			item_icon = null;
			ef = null;
			baseItem = null;

			// Without a ring prefab or an effect prefab nothing is created and false is returned,
			// so StartWork takes the no-ring path.
			if(itemRing != null && ringEf != null){

				// The base icon is made only when baseEquip is given. The material ring can still
				// be built without it.
				if(baseEquip != null){
					baseItem = UnityEngine.Object.Instantiate(itemRing) as GameObject;
					uiUtil.SetParent(baseItem, offset.gameObject);
					baseItem.transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
					baseItem.transform.localPosition = new Vector3(0f, 0f, 0f);
					uiUtil.SetSprite(baseItem.transform, "Offset/Icon", Earth.Item.GetItemIconName(baseEquip.id));
				}

				// ofs is the ring centre, 100 scaled units above the base item. For example,
				// screen scale 1.5 puts it at 150. The material icons and the effect are its
				// children.
				ofs = new GameObject();
				uiUtil.SetParent(ofs, offset.gameObject);
				ofs.transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
				ofs.transform.localPosition = new Vector3(0f, (100f * uiUtil.screenScale), 0f);
				
				if(matEquip != null && matEquip.Count > 0){
					effect = true;
					matCount = matEquip.Count;
					item_icon = new GameObject[matCount];
					// matEquip.Count is greater than zero here, so the division is safe. For
					// example, 3 materials give 120 degrees between icons.
					float r = 360f / matCount;
					for(int i = 0; i < matCount; ++i){
						item_icon[i] = UnityEngine.Object.Instantiate(itemRing) as GameObject;
						// Icons are made inactive and placed on the ring. StartWork plays their
						// open animation one by one.
						uiUtil.SetActive(item_icon[i], false);
						uiUtil.SetParent(item_icon[i], ofs);
						item_icon[i].transform.localEulerAngles = new Vector3(0, 0, r * i * -1);
						Transform tr = item_icon[i].transform.FindChild("Offset/Icon");
						uiUtil.SetSprite(tr, Earth.Item.GetItemIconName(matEquip[i].id));
						uiUtil.AddComponent<euiBuildupEquipRotate>(tr);
					}
				}
				// The effect is made hidden under ofs. StartWork shows it after the rotation.
				ef = UnityEngine.Object.Instantiate(ringEf) as GameObject;
				ef.transform.localPosition = new Vector3(0f, 0f, 0f);
				uiUtil.SetParent(ef, ofs);
				uiUtil.SetActive(ef, false);
			}
			// True only when at least one material icon was made.
			return effect;
		}

		// リングを生成（スキル用）
		private bool SetupItemRing(
			Transform offset, GameObject itemRing, 
			eSKILL_CATEGORY skillCat, euiIconItem[] matSkill, int skillMatNum,
			GameObject ringEf,
			out GameObject ofs, out GameObject[] item_icon, out GameObject ef, out GameObject baseItem
		)
		{
			bool effect = false;
			int matCount = 0;
			ofs = null;
			item_icon = null;
			ef = null;
			baseItem = null;
			
			if(itemRing != null && ringEf != null){

				// The base icon shows the skill category icon, since no base orb is passed in.
				if(skillCat != eSKILL_CATEGORY.NONE && skillCat != eSKILL_CATEGORY.NUM){
					baseItem = UnityEngine.Object.Instantiate(itemRing) as GameObject;
					uiUtil.SetParent(baseItem, offset.gameObject);
					baseItem.transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
					baseItem.transform.localPosition = new Vector3(0f, 0f, 0f);
					uiUtil.SetSkillIcon(baseItem.transform, "Offset/Icon", skillCat);
				}
				
				ofs = new GameObject();
				uiUtil.SetParent(ofs, offset.gameObject);
				ofs.transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
				ofs.transform.localPosition = new Vector3(0f, (100f * uiUtil.screenScale), 0f);
				
				// These are the same conditions StartWork checks before choosing this overload.
				if( skillCat != eSKILL_CATEGORY.NONE && skillCat != eSKILL_CATEGORY.NUM &&
				   matSkill != null && skillMatNum > 0
				){
					effect = true;
					matCount = skillMatNum;
					item_icon = new GameObject[matCount];
					// Only icons that are currently shown count as materials. At least skillMatNum
					// of them must be shown, because infos is indexed up to matCount - 1 below.
					List<infoSkillOrb> infos = new List<infoSkillOrb>();
					for(int i = 0; i < matSkill.Length; ++i){
						if(!matSkill[i].IsDisp()) continue;
						infos.Add(matSkill[i].GetInfoSkill);
					}

					// The icons are spread evenly and clockwise. For example, 4 materials sit at
					// 0, -90, -180 and -270 degrees.
					float r = 360f / matCount;
					for(int i = 0; i < matCount; ++i){
						item_icon[i] = UnityEngine.Object.Instantiate(itemRing) as GameObject;
						uiUtil.SetActive(item_icon[i], false);
						uiUtil.SetParent(item_icon[i], ofs);
						item_icon[i].transform.localEulerAngles = new Vector3(0, 0, r * i * -1);
						Transform tr = item_icon[i].transform.FindChild("Offset/Icon");
						// The icon file comes from the item database entry for the orb's skill id.
						// A null file name falls back to the category icon.
						string icon = SingletonMonoBehaviour<dbItem>.instance.Get(infos[i].skillId).iconFilename;
						if(icon != null){
							uiUtil.SetSprite(tr, icon);
						}
						else {
							uiUtil.SetSkillIcon(tr, skillCat);
						}
						uiUtil.AddComponent<euiBuildupEquipRotate>(tr);
					}
				}
				ef = UnityEngine.Object.Instantiate(ringEf) as GameObject;
				ef.transform.localPosition = new Vector3(0f, 0f, 0f);
				uiUtil.SetParent(ef, ofs);
				uiUtil.SetActive(ef, false);
			}
			return effect;
		}

		// 時間配分
		private IEnumerator WaitTime(float wait ){
			// Once skip is pressed, every pending and later wait returns at once. The whole
			// sequence then runs in a few frames, but every state change still happens.
			while(wait > 0){
				if(isSkip) break;
				// The countdown is by frame time, so for example 0.5 seconds at 60 frames per
				// second takes about 30 frames.
				wait -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
		}

		// スキップボタン処理
		private void OnTouchSkipBtn(GameObject obj){
			// The local flag shortens every remaining wait, and the controller's flag passes the
			// skip to the creature's animation.
			isSkip = true;
			if(controller != null){
				controller.isWorkSkip = true;
			}
		}
	};
}
