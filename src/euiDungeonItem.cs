/*
 * Lets the user pick a tool or a food item from owned items usable in battle, with dispTypeFood
 * choosing which, and passes the pick to a caller-supplied callback. SceneMain loads the window
 * asset and builds a hidden icon list, waits until the asset is loaded, then Init finds and wires
 * the window's parts. SetVisible(true) runs WaitVisible, which raises load priority once loading
 * has started, waits for Init and then opens the window; the animation end callback shows the
 * list. Touching an icon opens a euiDungeonItemTake window whose result goes to OnEndAction, while
 * the remove button calls OnRemoveAction, and both then close this window. isTouchNow acts as a
 * shared input lock during transitions and sub-windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------
//----------------------------------------------------------------
public class euiDungeonItem : euiScene 
{
	//=========================================================================================
	public Action m_closeCB = null;
	
	//=========================================================================================
	private class WIN
	{
		/// <summary>
		/// Root of the instantiated window; Open activates it to show the window.
		/// </summary>
		public GameObject obj;

		public EarthUILabel labelTitle;
		public BTN btnBack;
		public BTN btnSort;
	}

	private class BTN
	{
		public GameObject obj;
		public EarthUISprite spr;
		public EarthUILabel label;
		/// <summary>
		/// Only filled for the sort button, where it shows a fixed category caption.
		/// </summary>
		public EarthUILabel label2;
	}
	
	/// <summary>
	/// Set by SceneMain right after Load, so WaitVisible knows m_nguiWin exists before it changes
	/// its load priority.
	/// </summary>
	bool isLoadStart = false;

	/// <summary>
	/// Input lock checked by the touch handlers: set by Open, TouchClose, TouchSort, TouchRemove
	/// and hiding, and cleared by OnEndWinAnim and CBItemSort.
	/// </summary>
	bool isTouchNow = false;

	/// <summary>
	/// Read by LoadList, DispInIcon and Open, so it must be set before the scene starts.
	/// </summary>
	public bool dispTypeFood = false;

	//=========================================================================================
	//NGUI
	nguiObject m_nguiWin = null;

	//=========================================================================================
	WIN m_win = null;

	//=========================================================================================
	euiItemIconList m_listIcon = null;

	//=========================================================================================

	public Action<infoItem> OnEndAction = null;
	public Action OnRemoveAction = null;

	/// <summary>
	/// Maps an item id to the cursor index drawn on its icon; while it is null, DispInIcon leaves
	/// cursors as they are.
	/// </summary>
	Dictionary<string, sbyte> m_multiSelectList = null;

	/// <summary>
	/// Null ids are ignored, and the first index stored for an id is kept when the same id is added
	/// again.
	/// </summary>
	public void MultiSelectItemAdd(string id, sbyte index = 0) 
	{
		if (id == null) {
			return;
		}
		
		if (m_multiSelectList == null) {
			m_multiSelectList = new Dictionary<string, sbyte>();
		}
		
		if (!m_multiSelectList.ContainsKey(id)) {
			m_multiSelectList.Add(id, index);
		}
	}
	
	public void	MultiSelectItemClear()
	{
		if (m_multiSelectList != null) {
			m_multiSelectList.Clear();
		}
	}

	/// <summary>
	/// Handle of the pending WaitVisible, kept so StopVisible can cancel it; WaitVisible clears it
	/// when it finishes.
	/// </summary>
	IEnumerator m_WaitVisibleCor = null;

	//-------------------------------------------------------------
	protected override void FinalizeScene() 
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);

		// Cancels a pending open first so WaitVisible cannot call Open on the window that is
		// unloaded below.
		StopVisible();
		
		UnloadObject(ref m_nguiWin);

		if (m_listIcon != null ) {
			m_listIcon.EndScene();
		}
		
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiItemSort>();

		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiDungeonItemTake>();
		
		GameObject.Destroy(gameObject);
	}

	public void ChangeLoadPriority(int pri)
	{
		// Calls made before Load creates the window are ignored, which is why WaitVisible waits
		// for isLoadStart.
		if (m_nguiWin != null) {
			euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);
		}
	}

	void Load() 
	{
		if (m_nguiWin == null) {
			m_nguiWin = LoadObject("Starting_Item_UI");
		}

		LoadList(dispTypeFood);
	}
	
	void LoadList(bool food) 
	{
		// The list is built only once, so the type given on the first call stays for the life of
		// this scene.
		if (m_listIcon != null) {
			return;
		}
		
		euiItemIconList listIcon = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemIconList>(-1);
		// Icons draw 100 above this window; the take window uses +200 to sit above both.
		listIcon.renderQueue = renderQueue + 100;
		listIcon.SetListRectInfo(518.0f, 460.0f, 60.0f, 0.0f);
			
		listIcon.m_useSort = true;
			
		//リストにツール削除ボタンを表示
		listIcon.dispRemoveBtn = true;
		listIcon.cbTouchRemove = TouchRemove;

		listIcon.SetDsipInCB(DispInIcon);

		if (food)
		{
			listIcon.msgRemoveBtn = "SYS_DONT_USE";

			listIcon.name = "DungeonItemListFood";
			listIcon.m_category = eITEMCATEGORY.FOOD;
			listIcon.SetSortScene(eSORTSCENE.FOOD_DUNGEON);
			listIcon.m_msgNothing = "SYS_MISSION_READY_NONE_FOOD";
			
			// Both branches share the filter; the category set here is what GetEnableItemList
			// passes to dbUser.
			listIcon.m_getInfoListFunc = GetEnableItemList;
			
			listIcon.SetTouchEventInfo( TouchFood );
		}		
		else
		{					
			listIcon.name = "DungeonItemListTool";
			listIcon.m_category = eITEMCATEGORY.TOOL;
			listIcon.SetSortScene(eSORTSCENE.TOOL_DUNGEON);
			listIcon.m_msgNothing = "SYS_MISSION_READY_NONE_TOOL";
			
			listIcon.m_getInfoListFunc = GetEnableItemList;
			
			listIcon.SetTouchEventInfo( TouchItem );
		}
		
		listIcon.StartScene();
		// Kept hidden until OnEndWinAnim calls Disp after the window animation.
		listIcon.DispOff();
		
		m_listIcon = listIcon;
	}

	//---------------------------------------------
	override protected IEnumerator SceneMain() 
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
		
		isInit = false;
		
		Load();
		
		isLoadStart = true;

		// Init needs the loaded asset to instantiate it and search its children.
		while (m_nguiWin.isLoaded == false) 
		{
			yield return new WaitForEndOfFrame();
		}
		
		Init();
		
		isInit = true;
	}
	
	//-------------------------------------------------------------
	void Init() 
	{		
		transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		m_nguiWin.Instantiate(this.gameObject.transform);
		uiUtil.SetActive(m_nguiWin, false);
		
		//---------------------------
		m_win = new WIN();
		m_win.obj = m_nguiWin.gameObject;

		m_win.obj.transform.localPosition = new Vector3(0.0f, 0.0f);

		uiUtil.InitAnim(m_win.obj.transform, new string[] { 
			"idle_out", 
			"open", 
			"close" });
			
		// This callback is what unlocks touch and shows the icon list.
		uiUtil.RegisterAnimCallBack(m_win.obj.transform, OnEndWinAnim);
		
		m_win.labelTitle = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Starting_Item_Win_Offset/Head Label");
		
		//---------------------------
		BTN back = new 	BTN();
		back.obj = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Starting_Item_Win_Offset/Button_Back");
		back.spr = euiLayoutBase.FindComponent<EarthUISprite>(back.obj.transform, null);
		back.label = euiLayoutBase.FindComponent<EarthUILabel>(back.obj.transform, "Back_Label");
		
		euiButton.AddTouchEvent(back.obj, EarthUIButton.Trigger.OnClick, TouchClose);

		euiButton.SetBackButton(back.obj);
		
		m_win.btnBack = back;
		
		BTN sort = new BTN();
		sort.obj = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Starting_Item_Win_Offset/Item_Obj/Sort_Button/Btn_Sort");
		sort.spr = euiLayoutBase.FindComponent<EarthUISprite>(sort.obj.transform, null);
		sort.label = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Starting_Item_Win_Offset/Item_Obj/Sort_Button/Btn_Sort/Sort_Label");
		sort.label2 = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Starting_Item_Win_Offset/Item_Obj/Sort_Button/SortCategory_Label");
		
		uiUtil.SetLabelMsg(sort.label2, "SYS_ITEM_SORT_0104");
		
		euiButton.AddTouchEvent(sort.obj, EarthUIButton.Trigger.OnClick, TouchSort);

		m_win.btnSort = sort;
	}
	
	//所有アイテム
	List<infoItem> GetEnableItemList()
	{
		// Keeps the list's category and sort order. Example: A (usable in battle, 2 owned), B (not
		// usable), C (usable, 0 owned) gives only A.
		List<infoItem> items = SingletonMonoBehaviour<dbUser>.instance.GetItems(m_listIcon.m_category, m_listIcon.m_infoSort);
		
		//不要なアイテムを除外
		List<infoItem> enableItems = new List<infoItem>();

		foreach(infoItem info in items)
		{
			//バトル中に使えないアイテムは除外
			if( !info.mItem.isUseBattle() ) continue;

			//所有数が０以下の場合
			if(info.num <= 0) continue;

			enableItems.Add(info);
		}
		
		return enableItems;
	}
	
	/// <summary>
	/// Runs per icon as it is shown. A multi-select entry sets the cursor index, otherwise -1;
	/// then, if a euiDungeonItemSelect scene exists, its selected id gets cursor 0 and no fade, ids
	/// absent from the food or tool slot table are not faded, and ids already in a slot are faded,
	/// which TouchItem and TouchFood treat as not selectable.
	/// </summary>
	void DispInIcon(euiIconItem icon, int index) 
	{
		if ( icon.GetInfoItem == null ) {
			return;
		}

		if ( m_multiSelectList != null ) {
		
			if ( m_multiSelectList.ContainsKey( icon.GetInfoItem.mItem.id ) ) {
				icon.dispSetting.cursorSelect = m_multiSelectList[icon.GetInfoItem.mItem.id];
			}
			else {
				icon.dispSetting.cursorSelect = -1;
			}
		}
		
		euiDungeonItemSelect sc = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonItemSelect>();
		
		if (sc != null) {
			Dictionary<string, int> targetList = null;

			if ( dispTypeFood == true ) {
				targetList = sc.FoodSlotList;
			}
			else {
				targetList = sc.ItemSlotList;
			}
		
			//選択中のアイテム
			if (icon.GetInfoItem.mItem.id == sc.SelectItemId) {
				// カーソル表示
				icon.dispSetting.cursorSelect = 0;
				icon.dispSetting.fadeForced = false;
			}
			// まだ持っていない
			else if (!targetList.ContainsKey( icon.GetInfoItem.mItem.id )) {
				icon.dispSetting.fadeForced = false;
			}
			else {
				icon.dispSetting.fadeForced = true;
			}
		}
		
		icon.UpdateIconPanel(false);
	}

	// 表示切替/m_visibleフラグを切り替えて、開く・閉じるを行う
	override protected void SetVisible(bool visible)
	{
		// Repeated calls with the same value do nothing; hiding locks touch and ends the whole
		// scene.
		if (m_visible == visible) {
			return;
		}
			
		m_visible = visible;
		if (m_visible) {
			StartVisible();
		}
		else {
			isTouchNow = true;
			EndScene();
		}
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_nguiWin);
	}

	//表示時のアニメ表示&UI操作有効化
	void StartVisible()
	{
		// Cancels an earlier wait so only one WaitVisible is running.
		StopVisible();

		if (m_WaitVisibleCor == null) {
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	void StopVisible()
	{
		if (m_WaitVisibleCor != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	IEnumerator WaitVisible()
	{
		while (isLoadStart == false) {
			yield return new WaitForEndOfFrame();
		}
		ChangeLoadPriority(10);

		while (isInit == false) {
			yield return new WaitForEndOfFrame();
		}

		// Checked again because the window may have been hidden during the waits.
		if (m_visible) {
			Open();
		}

		m_WaitVisibleCor = null;
	}

	void Open() 
	{
		if ( dispTypeFood ) {
			uiUtil.SetLabelMsg(m_win.labelTitle, "SYS_MISSION_READY_FOOD");
		}
		else {
			uiUtil.SetLabelMsg(m_win.labelTitle, "SYS_MISSION_READY_TOOL");
		}
		
		UpdateSortLabel();
		
		uiUtil.SetActive(m_win.obj.transform, true);
		// Stays locked until the animation end callback clears it.
		isTouchNow = true;
	}
	
	void OnEndWinAnim(GameObject obj, string tag) 
	{
		// With m_visible false the lock stays set and the list stays hidden.
		if (m_visible) {
			
			//タッチ有効化
			isTouchNow = false;

			m_listIcon.Disp();
		}
	}

	//-------------------------------------------------------------
	void TouchClose(GameObject obj) 
	{
		if (!isInit || isTouchNow) {
			return;
		}
		// Locking before DispOff makes a second touch during closing return early.
		isTouchNow = true;
		
		DispOff();
	}

	void TouchSort(GameObject obj) 
	{
		if (!isInit || isTouchNow) {
			return;
		}
		
		euiItemSort disp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSort>();
		
		if (disp == null) {
			disp = SingletonMonoBehaviour<nguiMng>.instance.StartScene<euiItemSort>(-1);
		}

		//すでに開かれてるか？
		if (disp != null && !disp.IsDisp()) {
			
			disp.category = euiItemSort.CATEGORY.tool;
			
			// CBItemSort runs when sorting ends and releases the lock set below.
			disp.SetuUpDispBefore(m_listIcon.m_infoSort, CBItemSort);
			disp.m_sortScene = this.m_listIcon.m_sortType;
			
			disp.Disp();

			isTouchNow = true;
		}
	}
	
	//コールバック
	public void CBItemSort(infoSort infoSort, bool isChange)
	{
		// Released before the isInit check, so every sort callback unlocks touch.
		isTouchNow = false;

		if (!isInit) {
			return;
		}
		
		//アイコンリスト更新
		if (m_listIcon.IsDisp()) {
			m_listIcon.SetSort(infoSort, isChange);
		}
		
		UpdateSortLabel();
	}

	//ラベル更新
	public void UpdateSortLabel()
	{
		if (!isInit) {
			return;
		}
		
		// The rule's enum value forms the key, e.g. value 3 gives "SYS_ITEM_SORT_3".
		euiLayoutBase.SetLabelMsg(m_win.btnSort.label, "SYS_ITEM_SORT_" + (int)m_listIcon.m_infoSort.GetSortRule());
	}
	
	void TouchItem(euiIconItem icon) 
	{
		// Faded icons are items already placed in a slot, see DispInIcon.
		if (icon.dispSetting.fadeForced || isTouchNow) {
			return;
		}

		infoItem info = icon.GetInfoItem;

		if (info == null) {
			return;
		}
			
		euiDungeonItemTake take = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonItemTake>(-1);
		
		if (take != null) {
			// Drawn 200 above this window and 100 above the icon list.
			take.renderQueue = renderQueue + 200;
			take.Categoty = icon.GetCategoryItem;
			take.SelectItem = info;
			take.OnEndAction = OnEndSelect;
			take.StartScene();
			take.Disp();
		}
	}
	
	void TouchFood(euiIconItem icon) 
	{
		if (icon.dispSetting.fadeForced || isTouchNow) {
			return;
		}
		
		infoItem info = icon.GetInfoItem;
		
		if (info == null) {
			return;
		}
		
		euiDungeonItemTake take = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonItemTake>(-1);
		
		if (take != null) {
			take.renderQueue = renderQueue + 200;
			take.Categoty = icon.GetCategoryItem;
			take.SelectItem = info;
			take.OnEndAction = OnEndSelect;
			take.StartScene();
			take.Disp();
		}
	}

	void OnEndSelect(infoItem item)
	{
		// The take window ends before the caller is told the item, then this window closes.
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiDungeonItemTake>();
		
		if (OnEndAction != null) {
			OnEndAction(item);
		}

		DispOff();
	}
	
	void TouchRemove(GameObject obj)
	{
		if (isTouchNow) {
			return;
		}

		// Locks only when a remove handler exists; DispOff runs either way.
		if (OnRemoveAction != null) {
			OnRemoveAction();
			isTouchNow = true;
		}
		
		DispOff();
	}
}
