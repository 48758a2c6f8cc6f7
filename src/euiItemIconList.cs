/*
 * Shows the items of one category as a scrollable four-column icon grid and tracks which icons the
 * user has selected. SceneMain loads the template prefabs, waits for the user database and the
 * loads, builds the list panel with CreateList, then starts the UpdateList coroutine. UpdateList
 * builds m_haveDic from a custom callback or from dbUser, and SortDisp turns it into m_dispIdList,
 * which may open with a remove-button entry, plus one list slot per entry. The panel then calls
 * OnDispIn and OnDispOut as slots scroll in and out, and those bind or release icons by 1-based
 * slot index, keeping the visible ones in m_inDispDic. Selection is an ordered id list whose
 * positions become the cursor numbers, and separate coroutines drive rarity-frame blinking and
 * point-label fading over the visible icons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



/// <summary>
/// アイテムのリスト展開
/// </summary>
public class euiItemIconList : euiScene {

	#region parameter

	public eITEMCATEGORY m_category = eITEMCATEGORY.CHARACTER;
	/// <summary>
	/// Clip rectangle of the list in local units, passed to the panel by CreateLisiInfo; override
	/// it with SetListRectInfo before SceneMain reaches CreateList.
	/// </summary>
	private float m_listX = 0f;
	private float m_listWidth = 530f;
	private float m_listHeight = 490f;
	private float m_listY = -25f;

	public eSORTSCENE m_sortType = eSORTSCENE.MAX;
	public bool m_useSort = true;
	private euiIconItem.cbTouch m_touchAction = null;
	private euiIconItem.cbTouch m_longPressAction = null;
	/// <summary>
	/// Cursor mode: above 0 selected icons show their 1-based selection order, 0 shows an
	/// unnumbered cursor, and -1 or below allows a single selection only.
	/// </summary>
	public int dispSelectCount = 1;

	public delegate void DispInCB(euiIconItem icon, int index);
	public delegate List<infoItem> GetInfoListFunc();
	public delegate void cbTouch();
	private DispInCB m_dispInCB = null;
	public string m_msgNothing = null;
	public euiLadelFadeAnimControler.cbAlpha m_cbFadeAnimAlpha = null;
	public euiLadelFadeAnimControler.cbAlpha m_cbPointFadeAnimAlpha = null;
	public bool m_panelBackPaper = false;

	#endregion

#region private param

	/// <summary>リスト関連</summary>
	private euiListPanel m_listPanel = null;
	/// <summary>
	/// When set, it replaces the dbUser item query, and entries with zero or negative counts are
	/// then kept.
	/// </summary>
	public GetInfoListFunc m_getInfoListFunc = null;
	private Dictionary<string, infoItem> m_haveDic = new Dictionary<string, infoItem>();
	/// <summary>
	/// Item id for every list slot in slot order; slot index n maps to element n-1, and the remove
	/// button takes the first slot as "REMOVE_BUTTON".
	/// </summary>
	private List<string> m_dispIdList = new List<string>();
	/// <summary>
	/// Selected ids in selection order; an id's position plus one is the number shown on its
	/// cursor.
	/// </summary>
	public List<string> m_selectIdList = new List<string>();
	/// <summary>
	/// Icons currently on screen keyed by item id, filled by OnDispIn and emptied by OnDispOut, so
	/// per-icon updates reach visible icons only.
	/// </summary>
	private Dictionary<string, euiIconItem> m_inDispDic = new Dictionary<string, euiIconItem>();
	/// <summary>
	/// Layout bounds of one grid cell, used for both registered templates.
	/// </summary>
	private Bounds ItemBound = new Bounds(new Vector3(-10f, 0f), new Vector3(122f, 120f));

	/// <summary>
	/// Template ids from m_listPanel.Register for the item icon and the remove button; -1 until
	/// CreateList runs.
	/// </summary>
	private int m_goId = -1;
	private int m_goId2 = -1;

	/// <summary>生成素材</summary>
	private nguiObject m_originalPanel = null;
	private euiIconItem m_originalPanelEui = null;
	private nguiObject m_cursorSelect = null;
	private nguiObject m_nguiMsg = null;
	private nguiObject m_nguiRemove = null;

	/// <summary>
	/// The first callback runs once after the next list update and is then cleared; the second runs
	/// after every update.
	/// </summary>
	private System.Action m_updateCompliteCB = null;
	private System.Action m_updateCompliteCB2 = null;

	/// <summary>更新用コルーチン</summary>
	private IEnumerator m_UpdateCol = null;

	/// <summary>並び替えを行うか</summary>
	private bool isSort = false;

	/// <summary>
	/// Scroll position saved on hide and restored after the list is rebuilt.
	/// </summary>
	private float oldScroll = 0.0f;

	public euiItem m_parent = null;

	#endregion

	#region property

	public int itemHaveCount {
		get; private set;
	}

	public int itemHaveMax {
		get; private set;
	}

	public int iconSelectCount {
		get; private set;
	}

#endregion

	#region initialize

	/// <summary>
	/// Stops the coroutines first so none of them touches the lists or panels while they are
	/// cleared and unloaded.
	/// </summary>
	protected override void FinalizeScene()
	{
		StopUpdateCol();
		StopBlinkMng();
		StopPointFadeMng();

		if (m_haveDic != null) {
			m_haveDic.Clear();
		}

		if (m_dispIdList != null) {
			m_dispIdList.Clear();
		}

		if (m_selectIdList != null) {
			m_selectIdList.Clear();
		}

		if (m_listPanel != null) {
			m_listPanel.Unload();
			m_listPanel = null;
		}

		if (m_originalPanelEui != null) {
			m_originalPanelEui.Unload();
		}

		if (m_originalPanel != null) {
			m_originalPanel.Unload();
		}

		if (m_cursorSelect != null) {
			m_cursorSelect.Unload();
		}

		if (m_nguiMsg != null) {
			m_nguiMsg.Unload();
		}

		if (m_nguiRemove != null) {
			m_nguiRemove.Unload();
		}
	}

	public void SetListRectInfo(float _listWidth, float _listHeight ,float _listY , float _listX = 0){
		this.m_listWidth = _listWidth;
		this.m_listHeight = _listHeight;
		this.m_listY = _listY;
		this.m_listX = _listX;
	}

	/// <summary>タッチ情報のセット</summary>
	public void SetTouchEventInfo(euiIconItem.cbTouch action)
	{
		m_touchAction = action;
	}
	/// <summary>長押しアクション情報のセット</summary>
	public void SetLongPressEventInfo(euiIconItem.cbTouch action)
	{
		m_longPressAction = action;
	}

	/// <summary>アイテムが表示された際に呼ばれる</summary>
	public void SetDsipInCB(DispInCB action)
	{
		this.m_dispInCB = action;
	}

	public euiListPanel GetEuiListPanel()
	{
		return m_listPanel;
	}

	public int GetHaveCount()
	{
		if (m_haveDic == null) return 0;
		return m_haveDic.Count;
	}


	/// <summary>
	/// SetVisible raises priority to 10 while shown and lowers it to 50 while hidden.
	/// </summary>
	public void ChangeLoadPriority(int pri)
	{
		if (m_originalPanel != null) m_originalPanel.ChangeLoadPriority(pri);
		if (m_originalPanelEui != null) m_originalPanelEui.ChangeLoadPriority(pri);
		if (m_cursorSelect != null)   m_cursorSelect.ChangeLoadPriority(pri);
		if (m_nguiMsg != null) m_nguiMsg.ChangeLoadPriority(pri);
		if (m_nguiRemove != null) m_nguiRemove.ChangeLoadPriority(pri);
	}

	/// <summary>リスト作成まで</summary>
	protected override IEnumerator SceneMain()
	{
		// isInit stays false until the list exists; UpdateList and DispNothingMsg wait on it or
		// return early.
		isInit = false;
		m_transform.localPosition = new Vector3(0, 0);
		m_transform.localScale = Vector3.one * uiUtil.screenScale;

		Loadpanel();

		// InitSort reads the user's sort settings, so the user database has to be valid first.
		while (!SingletonMonoBehaviour<dbUser>.instance.IsValid()) {
			yield return new WaitForEndOfFrame();
		}
		

		//並び替え情報の生成
		InitSort();


		while (m_originalPanel.isLoaded == false ||
			m_cursorSelect.isLoaded == false ||
			m_nguiMsg.isLoaded == false) {
			yield return new WaitForEndOfFrame();
		}

		// The remove-button prefab is only loaded when dispRemoveBtn was set before Loadpanel ran.
		if (m_nguiRemove != null) {
			while (m_nguiRemove.isLoaded == false) {
				yield return new WaitForEndOfFrame();
			}
		}
		//リスト生成
		CreateList();



		StartUpdateItemList();

		isInit = true;
	}

	private void Loadpanel()
	{
		//リスト
		if (m_originalPanelEui == null) {
			m_originalPanelEui = this.AddLayout<euiIconItem>(m_transform);
		}

		if (this.m_originalPanel == null) {
			m_originalPanel = LoadObject("Item_Panel2");
		}

		if (m_cursorSelect == null) {
			m_cursorSelect = LoadObject("Weapon_Panel_Selected");
		}

		if (m_nguiMsg == null) {
			m_nguiMsg = LoadObject("Alchemy_Equip_Slot_Label");
		}

		if (dispRemoveBtn) {
			if (m_nguiRemove == null) {
				m_nguiRemove = LoadObject("Item_Panel_Out");
			}
		}

		if(m_cbFadeAnimAlpha != null && m_originalPanelEui != null){
			m_originalPanelEui.useFadeSprite = m_cbFadeAnimAlpha;
		}
		if(m_cbPointFadeAnimAlpha != null && m_originalPanelEui != null){
			m_originalPanelEui.useFadeLabel = m_cbPointFadeAnimAlpha;
		}
	}

	private void CreateList()
	{
		// The panel name includes the category, so lists for different categories get distinct
		// names.
		var info = CreateLisiInfo();
		m_listPanel = Earth.ListUI.Create<euiListPanel>("ItemList" + m_category, transform, info, renderQueue);
		m_listPanel.colliderDepth = 0;
		m_listPanel.renderQueue = renderQueue;


		// The template icon stays hidden; the panel creates copies of it for visible slots and
		// hands them to OnDispIn.
		m_originalPanelEui.DispOff();
		m_originalPanelEui.useNewList = true;
		m_originalPanelEui.useCursor = true;

		m_originalPanel.Instantiate(transform);
		m_cursorSelect.Instantiate(transform);
		m_originalPanelEui.NewListSystemInit(
			m_originalPanel.gameObject,
			null, null, null,
			m_cursorSelect.gameObject, null);

		uiUtil.SetActive(m_originalPanelEui.gameObject, false);
		uiUtil.SetDepthMin(m_originalPanelEui.gameObject, 2);

		// The returned id is what SortDisp passes to m_listPanel.Add for each item slot.
		m_goId = m_listPanel.Register(m_originalPanelEui.gameObject, ItemBound, OnDispIn, OnDispOut);

		if (m_nguiRemove != null) {
			m_nguiRemove.Instantiate(transform);

			if (msgRemoveBtn != null) {
				// The label is resized before its text is set so the caption fits the button.
				var label = m_nguiRemove.transform.FindComponent<EarthUILabel>("Offset/Btn_Item/Hazusu_Label");
				if (label != null) {
					((UIWidget)label).SetDimensions(88, 30);
					uiUtil.SetLabelMsg(label, msgRemoveBtn);
				}
			}

			m_goId2 = m_listPanel.Register(m_nguiRemove.gameObject, ItemBound, OnDispInRemove, OnDispOutRemove);
			uiUtil.SetActive(m_nguiRemove, false);
		}
	}

	/// <summary>リストUIの処理設定を作成</summary>
	private nguiListInfo CreateLisiInfo()
	{
		var info = new nguiListInfo();

		// Vector4 order is x, y, width, height; with the defaults this gives a 530 by 490 area
		// shifted 25 units down.
		info.clipRange = new Vector4(m_listX, m_listY, m_listWidth, m_listHeight);
		info.xNum = 4;
		info.softness = new Vector2(0, 10f);
		info.movement = eNguiListMovement.Vertical;
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;

		info.sortByIndex = true;
		info.fitItem = false;
		info.scrollBar = true;
		info.scrollBarScale = 1f;

		return info;
	}

	#endregion

	#region update

	/// <summary>
	/// 表示非表示を行っている間 常時アクティブ状態のsetVisible
	/// </summary>
	protected override void SetVisible(bool visible)
	{

		// Only a real change of visibility acts; repeated calls with the same value do nothing.
		if(m_visible != visible){
			m_visible = visible;
			StopBlinkMng();
			StopPointFadeMng();

			if (m_listPanel != null) {
				if (visible) {
					m_listPanel.Disp(false);
				}else{
					if (m_listPanel.IsDisp()) {
						// The scroll value is saved only while the panel is showing, so a hidden
						// panel does not overwrite the last real position.
						oldScroll = m_listPanel.GetScrollValue();
					}
					// Hiding drops every slot and visible icon; showing rebuilds them all through
					// StartUpdateItemList.
					m_listPanel.RemoveAll();
					m_dispIdList.Clear();
					m_inDispDic.Clear();
					m_listPanel.DispOff();
					if (m_nguiMsg != null) {
						if(m_nguiMsg.gameObject != null){
							m_nguiMsg.DestroyOnly();
						}
						
					}
				}
			}


			if (visible) {
				ChangeLoadPriority(10);
				isSort = true;
				// Passes the pending one-shot callback on again, since StartUpdateItemList
				// replaces m_updateCompliteCB with its argument.
				StartUpdateItemList(m_updateCompliteCB);
			}else{
				StopUpdateCol();
				ChangeLoadPriority(50);
			}
		}
	}

	public override bool IsActive()
	{
		return m_visible;
	}

	public void IconUpdateOnly()
	{
		foreach(var icon in m_inDispDic.Values) {
			icon.UpdateIconPanel(false);
		}
	}

	public void SetUpdateCompleteCB(System.Action cb){
		m_updateCompliteCB2 = cb;
	}

	/// <summary>
	/// 更新コルーチンをスタート
	/// </summary>
	public void StartUpdateItemList(System.Action cb = null)
	{
		// A second call before the first update finishes stops that update and drops its callback;
		// only the latest callback runs.
		m_updateCompliteCB = cb;
		StopUpdateCol();
		if (m_UpdateCol == null) {
			m_UpdateCol = UpdateList();
			CoroutineMng.Start(m_UpdateCol);
		}
	}

	private void StopUpdateCol()
	{
		if (m_UpdateCol != null) {
			CoroutineMng.Stop(m_UpdateCol);
			m_UpdateCol = null;
		}
	}

	/// <summary>
	/// リストの更新
	/// </summary>
	/// <returns>The list.</returns>
	private IEnumerator UpdateList()
	{
		// The visibility and panel checks run when the coroutine first steps, so an update started
		// while hidden ends without changing anything.
		if (!m_visible) {
			yield break;
		}
		if (m_listPanel == null) {
			yield break;
		}

		// StartUpdateItemList can be called before SceneMain finishes, so the update waits for
		// isInit here.
		while (!isInit) {
			yield return new WaitForEndOfFrame();
		}

		itemHaveMax = 0;
		itemHaveCount = 0;

		m_haveDic = GetHaveDictionary();


		SortDisp();
		m_listPanel.Scroll (oldScroll, true);
		//filterがかかっている存在しないものは除外
		NonSelectFilterItem();

		itemHaveMax = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(m_category);

		if (m_haveDic != null) {
			itemHaveCount = m_haveDic.Count;
		}

		if (m_updateCompliteCB != null) {
			m_updateCompliteCB();
		}
		m_updateCompliteCB = null;
		if (m_updateCompliteCB2 != null) {
			m_updateCompliteCB2();
		}

		// Cleared at the end so the next StartUpdateItemList creates a new coroutine.
		m_UpdateCol = null;
	}

	/// <summary>
	/// 持っているアイテム情報を取得する
	/// </summary>
	private Dictionary<string, infoItem> GetHaveDictionary()
	{
		var vals = m_getInfoListFunc != null
			? m_getInfoListFunc()
			: new List<infoItem>(SingletonMonoBehaviour<dbUser>.instance.GetItems(m_category, m_infoSort));

		var dic = new Dictionary<string, infoItem>();
		foreach(var info in vals) {
			// If an id appears twice, the first entry wins.
			if (!dic.ContainsKey(info.mItem.id)) {
				if (m_getInfoListFunc == null && info.num <= 0) continue;
				dic.Add(info.mItem.id, info);
			}
		}

		return dic;
	}

	private void NonSelectFilterItem()
	{
		// Walks backwards because SetCursorSelect with forceSelect 0 removes the id from
		// m_selectIdList while it is being walked.
		for (int i = m_selectIdList.Count - 1; i >= 0; i--) {
			if (!m_dispIdList.Contains(m_selectIdList[i])) {
				SetCursorSelect(m_selectIdList[i], 0);
			}
		}
	}

	#endregion

	#region sort

	public void SetSortScene(eSORTSCENE eScene)
	{
		if (m_sortType == eScene) {
			return;
		}
		m_sortType = eScene;
		InitSort();
	}

	public infoSort m_infoSort {
		get; private set;
	}

	private void InitSort()
	{
		// MAX means no sort scene was chosen; ITEM_BEAST is used then.
		if (m_sortType == eSORTSCENE.MAX) {
			m_sortType = eSORTSCENE.ITEM_BEAST;
		}

		var user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		// m_infoSort is the user's own stored settings object for this scene, so SetSort writes
		// into it.
		m_infoSort = user.infoSorts[(int)m_sortType];
	}

	/// <summary>並べ替えの確定</summary>
	public void SetSort(infoSort infoSort, bool isChange)
	{
		// The copy goes into the stored object field by field; the list only rebuilds when
		// isChange is true and the list is visible.
		isSort = isChange;

		m_infoSort.SetDispSkill(infoSort.GetDispSkill ());
		m_infoSort.SetSortPriority(infoSort.GetSortPriority());
		m_infoSort.SetSortRule(infoSort.GetSortRule());
		for (eITEMSORTFILTER i = 0; i < eITEMSORTFILTER.ITEM_RARE_MAX; i++) {
			m_infoSort.SetFilter(i, infoSort.GetFilter(i));
		}

		if (isSort && m_visible) {
			StartUpdateItemList(null);
		}
	}

	private void SortDisp()
	{
		if (m_visible == false || m_listPanel == null) {
			return;
		}
		// Clears the panel, the slot ids and the visible icons before adding the slots again, so
		// the three stay in step.
		m_listPanel.DispOff();
		m_listPanel.RemoveAll();
		m_dispIdList.Clear();
		m_inDispDic.Clear();
		if (m_haveDic == null) {
			return;
		}

		// The remove button takes slot 1, which shifts every item to the next slot; OnDispIn's
		// index-1 lookup already counts that extra entry.
		if (dispRemoveBtn && m_nguiRemove != null) {
			m_dispIdList.Add("REMOVE_BUTTON");
			m_listPanel.Add(m_goId2, 1, 0);
		}
		foreach(string key in m_haveDic.Keys) {
			m_dispIdList.Add(key);
			m_listPanel.Add(m_goId, 1, 0);
		}

		m_listPanel.Reposition();
		m_listPanel.Disp(false);

		m_listPanel.Scroll (oldScroll, true);

		isSort = false;

		FooterUpdate();

		DispNothingMsg();
	}

	/// <summary>
	/// ソートにかかったアイテムか
	/// </summary>
	/// <returns><c>true</c> if this instance filter check the specified item; otherwise, <c>false</c>.</returns>
	/// <param name="item">Item.</param>
	private bool FilterCheck(entityItem item)
	{
		// Buckets rarity 1 to 4 as is and everything else, including a null item, as 5, then reads
		// filter ITEM_RARE_1_2 plus bucket minus 1; for example rare 3 reads the third rarity
		// filter.
		int filterStart = (int)eITEMSORTFILTER.ITEM_RARE_1_2;

		int rare = 5;
		if (item != null) {
			
			if (item.rare <= 1) {
				rare = 1;
			}else if (item.rare <= 2) {
				rare = 2;
			} else if (item.rare <= 3) {
				rare = 3;
			} else if (item.rare <= 4) {
				rare = 4;
			} 
		}

		if (m_infoSort.GetFilter((eITEMSORTFILTER)filterStart + (rare - 1))) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// フッターを更新
	/// </summary>
	private void FooterUpdate()
	{
		// The parent euiItem scene is looked up again each time and cached in m_parent; without it
		// no footer is updated.
		m_parent = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItem>();
		if (m_parent == null) {
			return;
		}

		m_parent.UpdateFotter();
	}

	private void OnDispIn(Transform trans, int index)
	{
		if (trans == null) return;

		var icon = trans.GetComponent<euiIconItem>();
		if (icon == null) return;

		// index is 1-based; slots past the end, and ids missing from m_haveDic such as the
		// remove-button marker, get no item binding.
		if(index>m_dispIdList.Count){
			return;
		}
		if(!m_haveDic.ContainsKey(m_dispIdList[index-1])){
			return;
		}

		icon.StopCoroutine();

		m_inDispDic.Add(m_dispIdList[index-1], icon);
		var info = m_haveDic[m_dispIdList[index-1]];
		if (info == null) {
			return;
		}


		// The object is named after the item id, which is how OnTouchIconCursorSelect finds out
		// which item was touched.
		trans.gameObject.name = m_dispIdList[index-1];
		icon.SetTouchEvent(m_touchAction, true);
		icon.SetTouchEventLong(m_longPressAction,true);

		icon.useNewList = true;
		icon.useCursor = true;

		icon.detailParentList = this;
		icon.detailDispCount = true;
		icon.detailDispFavorite = true;


		//カーソル値の計算制限
		sbyte select = - 1;
		if (m_selectIdList.Contains (m_dispIdList[index-1])) {
			for(int i=0;i<m_selectIdList.Count;i++)
			{
				if(m_selectIdList[i] == m_dispIdList[index-1]){
					select = (sbyte)(i + 1);
					break;
				}
			}
		}
		if (select > 0 && dispSelectCount < 1) {
			select = 0;
		}

		icon.dispSetting.dispCount = true;
		icon.dispSetting.depth = 10;
		icon.dispSetting.cursorSelect = select;


		icon.dispSetting.panelBackPaper = m_panelBackPaper;
		
		icon.UpdateIconPanel(m_dispIdList[index-1], false);

		icon.Disp();

		if (m_dispInCB != null) {
			m_dispInCB(icon, index);
		}
		// Each newly shown icon resets the blink countdown, so the blink sync runs only after six
		// frames with no new icons.
		StartBlinkMng();
	}

	private void OnDispOut(Transform trans, int index)
	{
		if (trans == null) return;
		var icon = trans.GetComponent<euiIconItem>();
		if (icon != null) {
			// Sprites are released even for indexes past the end of m_dispIdList; only the
			// m_inDispDic entry needs a valid index.
			icon.UnloadSpriteOnly();
		}
		if (index > m_dispIdList.Count) {
			return;
		}
		if (m_inDispDic.ContainsKey(m_dispIdList[index - 1])) {
			m_inDispDic.Remove(m_dispIdList[index - 1]);
		}
	}


	#endregion

#region Cursor
	/// <summary>カーソルをすべて解除</summary>
public void ResetCursorSelect(){
		if (m_selectIdList == null)return;
		// Only visible icons are redrawn here; icons scrolled in later read their state from the
		// emptied m_selectIdList in OnDispIn.
		foreach (var item in m_inDispDic.Values) {
			item.UpdateCursorOnly(-1);
		}
		iconSelectCount = 0;
		m_selectIdList.Clear ();
	}

	/// <summary>
	///カーソルのセット　※個人差分
	/// </summary>
	public void SetCursorSelect(string id, int forceSelect = -1)
	{
		// forceSelect -1 toggles the id, 0 forces it off and 1 forces it on.
		if(m_selectIdList == null) return;
		bool isSelect = true;

		//カーソル解除
		if (m_selectIdList.Contains(id)) {
			isSelect = false;
		}
		if (forceSelect == 0) {//0はoff 1はon
			isSelect = false;
		}
		if (forceSelect == 1) {
			isSelect = true;
		}

		//選択
		if (isSelect) {
			//単一選択のときは既存の選択をすべて解除
			if (dispSelectCount <= -1) {
				ResetCursorSelect();
			}

			if(!m_selectIdList.Contains(id)) m_selectIdList.Add(id);

			if(m_inDispDic.ContainsKey(id)){
				if (dispSelectCount > 0) {
					// The new id was just appended, so its number equals the list count; with a, b
					// selected, selecting c shows 3.
					m_inDispDic [id].UpdateCursorOnly ((sbyte)m_selectIdList.Count);
				}else{
					m_inDispDic [id].UpdateCursorOnly (0);
				}
			}

		} else {
			if(m_selectIdList.Contains(id)) m_selectIdList.Remove(id);

			if(m_inDispDic.ContainsKey(id)){
				m_inDispDic[id].UpdateCursorOnly(-1);
			}
			if (dispSelectCount > 0) {
				// Removing from the middle shifts later positions, so every visible cursor is
				// renumbered; with a, b, c selected, removing a makes b 1 and c 2.
				UpdateCursorSelectAll ();
			}
		}

		iconSelectCount = m_selectIdList.Count;
	}

	private void UpdateCursorSelectAll(){
		//すべてカーソルのナンバーを更新
		int cnt = 0;

		foreach(var id in m_selectIdList) {
			cnt++;
			if(m_inDispDic.ContainsKey(id)){
				m_inDispDic[id].UpdateCursorOnly((sbyte)cnt);
			}
		}
	}

	/// <summary>
	/// カーソル選択をタッチした際にカーソルの有無をチェックするためのコールバック
	/// </summary>
	public void OnTouchIconCursorSelect (euiIconItem icon)
	{
			if (icon == null)
				return;
			var touchId = icon.gameObject.name;
			SetCursorSelect (touchId);

	}

#endregion

	/// <summary>選択されているInfoItemsを取得</summary>
	public List<infoItem> GetSelectInfoList()
	{
		var selectInfoList = new List<infoItem>();

		foreach (var id in m_selectIdList) {
			// Ids not in m_haveDic are skipped, so the result can be shorter than m_selectIdList.
			if (m_haveDic.ContainsKey(id)) {
				selectInfoList.Add(m_haveDic[id]);
			}
		}
		return selectInfoList;
	}

	/// <summary>
	/// Steps from id to the next or previous slot, wrapping around, and skips entries not in
	/// m_haveDic; for [REMOVE_BUTTON, a, b], going back from a passes the marker at 0, wraps to 2
	/// and returns b. Returns null when id is missing or no other slot holds an item.
	/// </summary>
	public infoItem GetNextItem(string id, bool plusIndex)
	{
		if (m_dispIdList != null) {
			if (!m_dispIdList.Contains(id)) {
				return null;
			}
			int listCount = m_dispIdList.Count;
			for (int listIdx = 0; listIdx < listCount; listIdx++){
				if (m_dispIdList [listIdx] == id) {
					int indexMax = listIdx;
					if (plusIndex) {
						indexMax++;
					}else{
						indexMax--;
					}
					if (indexMax < 0) {
						indexMax = listCount + indexMax;
					}
					if (listCount <= indexMax) {
						indexMax -= listCount;
					}
					while (listIdx != indexMax) {
						if (indexMax != listIdx && 0 <= indexMax && indexMax < listCount) {
							if (m_haveDic.ContainsKey (m_dispIdList [indexMax])) {
								return m_haveDic [m_dispIdList [indexMax]];
							}
						}

						if (plusIndex) {
							indexMax++;
						}else{
							indexMax--;
						}
						if (indexMax < 0) {
							indexMax = listCount + indexMax;
						}
						if (listCount <= indexMax) {
							indexMax -= listCount;
						}

					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The index argument is always 0 here, unlike OnDispIn, which passes the slot index.
	/// </summary>
	public void ActionToAllDispIcon(DispInCB action)
	{
		if (action == null) {
			return;
		}

		foreach (var icon in m_inDispDic.Values) {
			action (icon, 0);
		}
	}

	private void DispNothingMsg()
	{
		if (isInit == false)return ;

		// With the remove button, one entry in m_dispIdList is that button, so the list counts as
		// empty when it holds only that entry.
		int offSet = 0;
		if (dispRemoveBtn) {
			offSet = 1;
		}
		
		if (m_dispIdList.Count > offSet) {
			if (m_nguiMsg.gameObject != null) {
				m_nguiMsg.DestroyOnly();
			}
			return;
		}
		if (m_nguiMsg.gameObject == null) {
			m_nguiMsg.Instantiate(m_transform);
		}

		
		m_nguiMsg.transform.localPosition = new Vector3(0f, m_listY);

		var label = m_nguiMsg.transform.FindComponent<EarthUILabel>("Offset/Label");
		label.effectColor = Color.black;
		label.transform.GetComponent<Animator>().enabled = false;
		label.transform.localPosition = Vector3.zero;
		//アイテムを持っていないならフィルタに関係なくNothing表示
		if (SingletonMonoBehaviour<dbUser>.instance.IsHaveItem(m_category) == false || m_infoSort == null) {
			SetMsgNothing(label);
			return;
		}

		//全フィルタがOFFのときはNothing表示以外にNothing_2表示
		if (m_infoSort != null) {
			// As soon as any rarity filter is off, the message saying the filters left nothing is
			// shown instead.
			for (eITEMSORTFILTER filter = eITEMSORTFILTER.ITEM_RARE_1_2; filter < eITEMSORTFILTER.ITEM_RARE_MAX; filter++) {
				if (m_infoSort.GetFilter(filter) == false) {
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", GetCategoryName());
					uiUtil.SetLabelMsg(label,"SYS_ITEM_NOTHING_2");
					return;
				}
			}
		}

		SetMsgNothing(label);
	}

	private void SetMsgNothing(EarthUILabel label)
	{
		// A message key set in m_msgNothing replaces the default text and gets no category name
		// inserted.
		if (m_msgNothing != null) {
			uiUtil.SetLabelMsg(label,m_msgNothing);
			return;
		}
		//どのフィルタにもかかっていないときはNothing表示
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", GetCategoryName());
		uiUtil.SetLabelMsg(label,"SYS_ITEM_NOTHING_1");

	}
	private string GetCategoryName()
	{
		// Returns a message key inserted into the nothing messages as "name"; other categories
		// fall back to a literal word.
		switch (m_category) {
		case eITEMCATEGORY.CHARACTER:
			return "SYS_ITEM_CAT_1";
		case eITEMCATEGORY.ITEM:
			return "SYS_ITEM_CAT_5";
		case eITEMCATEGORY.MATERIAL:
			return "SYS_ITEM_CAT_3";
		case eITEMCATEGORY.ESSENCE:
			return "SYS_ITEM_CAT_4";
		default:
			return "アイテム";
		}

	}

#region handcopy

	/// <summary>
	/// 装備から削除ボタンを表示
	/// </summary>
	public bool dispRemoveBtn = false;
	public string msgRemoveBtn = null;
	public EarthUIButton.TouchAction cbTouchRemove = null;

	private IEnumerator m_BlinkMng = null;
	private int m_BlicnkMngCount = 0;

	private void OnDispInRemove(Transform trans, int index)
	{
		if (trans == null) return;
		if (cbTouchRemove != null) {
			// The touch action is added each time this slot comes into view.
			euiButton.AddTouchEvent(trans.FindGameObject("Offset/Btn_Item"), EarthUIButton.Trigger.OnClick, cbTouchRemove);
		}
		uiUtil.SetActive(trans, true);
	}

	private void OnDispOutRemove(Transform trans, int index)
	{
		if (trans == null) return;
	}

#endregion

#region Blink


	private void StartBlinkMng()
	{
		m_BlicnkMngCount = 0;
		if (m_BlinkMng == null) {
			m_BlinkMng = BlinkMng();
			CoroutineMng.Start(m_BlinkMng);
		}
	}
	private void StopBlinkMng()
	{
		if (m_BlinkMng != null) {
			CoroutineMng.Stop(m_BlinkMng);
		}
		m_BlinkMng = null;
	}

	//レアリティ枠の点滅。全部点滅している処理は重たい模様
	private IEnumerator BlinkMng()
	{
		// Waits six frames from the last StartBlinkMng before acting, since each OnDispIn resets
		// the counter.
		while (m_BlicnkMngCount < 6) {
			m_BlicnkMngCount++;
			yield return null;
		}


		var rareList = new List<string>();

		// Records every visible icon whose frame is blinking and switches blinking off on all
		// visible icons.
		foreach(var id in m_inDispDic.Keys){
			if (m_inDispDic [id].m_panel == null) {
				continue;
			}
			if (m_inDispDic [id].m_panel.nowblink) {
				rareList.Add (id);
			}

			if (m_inDispDic [id].m_panel.sprPanel == null) {
				continue;
			}
			if (m_inDispDic [id].m_panel.sprPanel.blinkAnim) {
				m_inDispDic [id].m_panel.sprPanel.blinkAnim = false;
			}
		}
		// One frame later blinking is switched back on only for the recorded icons, so they all
		// restart on the same frame; icons scrolled out meanwhile are skipped.
		yield return null;
		foreach(var id in rareList){
			if(!m_inDispDic.ContainsKey(id)){
				continue;
			}
			if (m_inDispDic [id].m_panel.sprPanel == null) {
				continue;
			}
			m_inDispDic [id].m_panel.sprPanel.blinkAnim = true;
		}

		rareList.Clear ();
		rareList = null;
		m_BlinkMng = null;
	}
#endregion


#region pointFade

	private IEnumerator m_PointFadeMng = null;

	public void StartPointFadeMng()
	{
		if (m_PointFadeMng == null) {
			m_PointFadeMng = PointFadeMng();
			CoroutineMng.Start(m_PointFadeMng);
		}
	}
	private void StopPointFadeMng()
	{
		if (m_PointFadeMng != null) {
			CoroutineMng.Stop(m_PointFadeMng);
		}
		m_PointFadeMng = null;
	}

	//LimitBreakMaxのパネルのポイント点滅
	private IEnumerator PointFadeMng()
	{
		// Runs until StopPointFadeMng, which SetVisible and FinalizeScene call; each frame the
		// current alpha goes to the point label of every visible icon.
		bool plus = true;
		float nowAlpha = 0f;
		float peakTime = 1f;
		while (true) {
			foreach(var id in m_inDispDic.Keys){
				if (m_inDispDic [id].m_panel == null) {
					continue;
				}

				if (m_inDispDic [id].m_panel.labelPoint == null) {
					continue;
				}
				m_inDispDic [id].m_panel.labelPoint.alpha = nowAlpha;

			}
			yield return null;

			// peakTime holds the alpha still until it reaches 1.3 seconds: starting at 1 the first
			// hold at 0 lasts 0.3 seconds, after reaching 1 it holds 1.3 seconds, and after
			// reaching 0 it holds 0.8 seconds.
			if (peakTime < 1.3f) {
				peakTime+=Time.deltaTime;
			}else if(plus){
				// The step shrinks as alpha grows: 0.1 per frame at alpha 0, about 0.05 near alpha
				// 1.
				nowAlpha += 0.1f /  (1f + (nowAlpha));
			}else{
				nowAlpha -= 0.1f /  (1f + (nowAlpha));
			}

			if (nowAlpha > 1) {
				nowAlpha = 1f;
				plus = false;
				peakTime = 0f;
			}
			if (nowAlpha < 0) {
				nowAlpha = 0f;
				plus = true;
				peakTime = 0.5f;
			}
		}
	}
#endregion

}
