/*
 * Shows a facility's grade-up window: a header with the facility's image, name, required item,
 * countdown and production gauge, and one panel for each grade after the first. PreLoad and Load
 * register sprites, an icon and prefabs, and SetupObjectProc stores each prefab as it arrives,
 * numbering the grade panels in arrival order. Setup waits until everything is ready, then lays
 * out the window, wires the buttons and plays the open animations. A panel's state comes from
 * comparing its numeric name with the facility's current grade. StartGradeUp and TakeClose first
 * collect finished production through a session request, and both wait on greadupNextState, which
 * CBTake sets when the reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class euiMapObjGradeUp : euiBaseCommon {

	private const string AB_LIST_UI		= "Special_Product_UI";
	private const string AB_LIST_ITEM	= "Special_Product_Donation_UI";
	private const string AB_GAUGE		= "Gauge_UI";

	private const string MSG_LABEL_INFO	= "SYS_OBJ_GRADE_INFO";

	private const string SP_PANEL_WIN_ENABLE	= "dg_ticket_window2";
	private const string SP_PANEL_WIN_DISABLE	= "dg_ticket_window";

	private const int GRADE_PANEL_HEIGHT		= 80;

	public objMap m_map = null;

	private string m_loadObjKindSprite = null;
	/// <summary>
	/// Filled in arrival order by SetupObjectProc_Item, so index i - 1 holds the panel that SetupUI
	/// pairs with grade entry i.
	/// </summary>
	private List<GameObject> m_go_gradePanels = new List<GameObject>();
	//---------------
	GameObject	m_go_UI	= null;
	GameObject m_go_Gauge = null;
	euiGaugeAnimator m_gaugeAnim	= null;

	euiBaseIconItem m_ItemIcon = null;

	/// <summary>
	/// Shared wait flag: it is cleared before a FieldGetFacilityItem request and set by CBTake,
	/// which ends the frame-by-frame wait in StartGradeUp or TakeClose.
	/// </summary>
	bool			greadupNextState = false;
	/// <summary>
	/// Set to null when StartGradeUp finishes or finds no panel for the next grade.
	/// </summary>
	public	IEnumerator coroutineGreadUp	= null;

	//---------------
	// 事前ロード処理
	protected override void PreLoad(){
		Resources.EntryLoadObject(AB_LIST_UI, 40);
		Resources.EntryLoadObject(AB_GAUGE, 40);
		Resources.EntryLoadObject(AB_LIST_ITEM, 40);
		Resources.EntryLoadIcon(null, 40);
		Resources.EntryLoadSprite(SP_PANEL_WIN_ENABLE, 40);
		Resources.EntryLoadSprite(SP_PANEL_WIN_DISABLE, 40);
	}
	// ロード処理
	protected override void Load(){
		// An early return here leaves State unchanged, so the window never reaches SETUP when
		// there is no map or no kind entry.
		if(m_map == null) return;
		objKind kind = dbObjKind.instance.Get(m_map.kind);
		if(kind == null) return;
		m_loadObjKindSprite = "quest_" + kind.image;
		//
		Instances.EntryLoadSprite(m_loadObjKindSprite, 10);
		Instances.EntryLoadSprite(SP_PANEL_WIN_ENABLE, 10);
		Instances.EntryLoadSprite(SP_PANEL_WIN_DISABLE, 10);
		m_ItemIcon = Instances.EntryLoadIcon(null, 10);
		//
		StartCoroutine(EntryObject(new BaseObject(), AB_LIST_UI));
		StartCoroutine(EntryObject(new BaseObject(), AB_GAUGE));
		//
		List<entityObjGrade> entity_list = dbObjGrade.instance.GetIDList(m_map.id);
		// One item prefab per grade after the first. For example, 4 grade entries give 3 panels,
		// and entries 1 to 3 supply the item and rare-item sprites.
		for(int i = 0; i < entity_list.Count - 1; ++i) {
			StartCoroutine(EntryObject(new BaseObject(), AB_LIST_ITEM));
			if(!string.IsNullOrEmpty(entity_list[i + 1].itemId)) {
				Instances.EntryLoadSprite(entity_list[i + 1].itemId, 10);
			}
			if(!string.IsNullOrEmpty(entity_list[i + 1].rareItemId)) {
				Instances.EntryLoadSprite(entity_list[i + 1].rareItemId, 10);
			}
		}
		//
		State = BASE_UI_STATE.SETUP;
	}
	// 削除前処理
	protected override void RemoveProc(){
	}
	//セットアップ 呼び出し
	protected override void Setup(){
		// Each check returns without changing State, so setup stays pending until all prefabs are
		// set up, all instances are loaded and the item icon is enabled.
		if(!IsCompleteSetupObject()) return;
		if(!Instances.IsLoadCompleted()) return;
		if(!m_ItemIcon.isEnable) return;
		//
		SetupUI();
		//
		SetupButtonEvent();
		//
		UIDisp();
		//
		State = BASE_UI_STATE.UPDATE;
	}
	// オブジェクトセットアップ
	public override void SetupObjectProc(BaseObject base_obj){
		// The m_setup flag makes this run once per object, and the switch matches the prefab name
		// before SetupObjectProc_Item renames grade panels.
		if(base_obj.m_setup) return;
		switch(base_obj.m_go.name) {
			case AB_LIST_UI:
				SetupObjectProc_UI(base_obj);
				break;
			case AB_GAUGE:
				SetupObjectProc_Gauge(base_obj);
				break;
			case AB_LIST_ITEM:
				SetupObjectProc_Item(base_obj);
				break;
		}
		base_obj.m_setup = true;
	}
	// UI表示
	public void UIDisp() {
		uiUtil.PlayAnim(m_go_UI, "open");
		foreach(GameObject gradePanel in m_go_gradePanels) {
			uiUtil.PlayAnim(gradePanel, "open");
		}
	}
	// UI不表示
	public override void UIDispOff() {
		uiUtil.PlayAnim(m_go_UI, "close");
		foreach(GameObject gradePanel in m_go_gradePanels) {
			uiUtil.PlayAnim(gradePanel, "close");
		}
	}
	//更新
	protected override void UpdateProc(){
		if(IsPlay()) {
			UpdateTime();
		}
	}
	//オブジェクトセットアップ[ UIプレハブ ]
	private void SetupObjectProc_UI(BaseObject base_obj) {
		m_go_UI = base_obj.m_go;
	}
	//オブジェクトセットアップ[ ゲージプレハブ ]
	private void SetupObjectProc_Gauge(BaseObject base_obj) {
		m_go_Gauge = base_obj.m_go;
	}
	//オブジェクトセットアップ[ グレード項目プレハブ ]
	private void SetupObjectProc_Item(BaseObject base_obj) {
		m_go_gradePanels.Add(base_obj.m_go);
		// Renames the panel to its 1-based arrival count, for example "1", "2", "3". GetState and
		// StartGradeUp read this name back as a grade number.
		base_obj.m_go.name = m_go_gradePanels.Count.ToString();
	}
	//セットアップ UI全体
	private void SetupUI() {
		SetupWindow();
		SetupGradeInfo();
		if(m_map == null) return;
		List<entityObjGrade> entity_list = dbObjGrade.instance.GetIDList(m_map.id);
		// Starts at 1 because the first grade entry gets no panel, matching the count created in
		// Load.
		for(int i = 1; i < entity_list.Count; ++i) {
			SetupGradePanel(m_go_gradePanels[i - 1], m_go_UI.transform, entity_list[i]);
		}
	}
	//セットアップ ウィンドウ
	private void SetupWindow() {
		// SetWindowHeight must run first: it enlarges the window sprite for the panel count, and
		// the returned half-height is used for the vertical placement.
		int height = SetWindowHeight();
		CalcWindowPosYAligmentTop(height, TOP_WINDOW_SPACE, BOTTOM_WINDOW_SPACE);
		//
		uiUtil.SetSprite(m_go_UI.transform, "Offset/Place_Img", m_loadObjKindSprite);
		if(m_map != null) {
			uiUtil.SetLabelMsg(m_go_UI.transform, "Offset/Place_Name", m_map.labelid);
		}
		SetupGauge();
		uiUtil.SetParent(m_ItemIcon.transform, m_go_UI.transform.FindChild("Offset/ItemPanel_Obj"));
	}
	//セットアップ 建築物ゲージ
	private void SetupGauge() {
		Transform t = m_go_UI.transform.FindChild("Offset/Gauge_Obj");
		uiUtil.SetParent(m_go_Gauge.transform, t);
		uiUtil.SetActive(m_go_Gauge, true);
		Transform gauge			= m_go_Gauge.transform.FindChild("Offset/Gauge1");
		Transform gaugeRed		= m_go_Gauge.transform.FindChild("Offset/Gauge2");
		Transform gaugeRare		= m_go_Gauge.transform.FindChild("Offset/Gauge3");
		// Only Gauge1 stays visible, and the red and rare gauges are hidden.
		uiUtil.SetActive(gaugeRed, false);
		uiUtil.SetActive(gaugeRare, false);
		Transform frame			= m_go_Gauge.transform.FindChild("Offset/Frame");
		Transform frame_back	= m_go_Gauge.transform.FindChild("Offset/Frame_Back");
		Transform gloss			= m_go_Gauge.transform.FindChild("Offset/Gauge_Gloss");
		if(gauge != null && frame != null && frame_back != null && gloss != null) {
			// The animator is added once, so repeated setup reuses it instead of stacking
			// components.
			if(m_gaugeAnim == null) { 
				m_gaugeAnim = uiUtil.AddComponent<euiGaugeAnimator>(m_go_Gauge.transform, true);
				m_gaugeAnim.Init(null, gauge.GetComponent<EarthUISprite>(), frame.GetComponent<EarthUISprite>(), frame_back.GetComponent<EarthUISprite>(), null);
			}
			UpdateProduceGauge(m_gaugeAnim);
			//
			int depth_offset = 5;
			uiUtil.SetDepth(gauge, depth_offset + 4);
			uiUtil.SetDepth(frame, depth_offset + 5);
			uiUtil.SetDepth(frame_back, depth_offset + 1);
			uiUtil.SetDepth(gloss, depth_offset + 6);
		}
	}
	//セットアップ グレード情報
	private void SetupGradeInfo() {
		if(m_map == null) return;
		//
		string itemID;
		int itemNum;
		// When no item info is available, the icon, labels and countdown are left as they were.
		if(m_map.TryGetItemInfo(false, out itemID, out itemNum) == false) {
			return;
		}
		//
		entityObjGrade entity = m_map.GetObjGrade();
		//
		if(m_ItemIcon != null) {
			m_ItemIcon.dispSetting.dispName = false;
			m_ItemIcon.dispSetting.dispRare = false;
			// The icon shows only the quantity, with name and rarity hidden.
			m_ItemIcon.dispSetting.dispCount = true;
			m_ItemIcon.dispSetting.countNum = itemNum;
			m_ItemIcon.UpdateIconPanel(itemID, false);
			m_ItemIcon.Disp();
		}
		uiUtil.SetLabelMsg(m_go_UI.transform, "Offset/Head_Win_Offset/Item_Label", itemID);
		//
		SetGradeInfo(entity);
		//
		if(entity != null)
			uiUtil.SetLabelMsg(m_go_UI.transform, "Offset/Head_Win_Offset/Ex_Label", entity.now_info);
		UpdateTime();
	}
	//セットアップ グレード項目
	private void SetupGradePanel(GameObject obj, Transform parent, entityObjGrade entity) {
		Transform t = parent.Find("Offset");
		uiUtil.SetParent(obj.transform, t);
		// Stacks panels downward by grade. For example, grade 3 gives y = -110 - 2 * 80 = -270.
		obj.transform.localPosition = new Vector3(0.0f, -110.0f - (entity.grade - 1) * GRADE_PANEL_HEIGHT, 0.0f);
		//
		SetGradeInfo(entity);		// グレード情報
		//
		uiUtil.SetLabelMsg(obj.transform, "Offset/Ex_Label"		, entity.gradeup_info);
		//
		uiUtil.InitAnim(obj.transform, "open", "close", "idle_out", "Finished_open");
		uiUtil.RegisterAnimCallBack(obj.transform, OnEndItemAnim);
		//
		string itemID		= entity.itemId;
		int    itemCnt		= entity.itemCnt;
		Color  itemColor	= Color.white;
		bool   change_color	= false;
		// A positive rareAppeal makes the panel show the rare item and its count instead of the
		// normal ones.
		if(entity.rareAppeal > 0) {
			itemID			= entity.rareItemId;
			itemCnt			= entity.rareItemCnt;
		}
		SetSprite(obj.transform, "Offset/ItemIcon", itemID);
		SetSizeItemNumWindow(obj, "Offset/Num_Offset/Num_Back", itemCnt, change_color);
		//
		msgMng.instance.InsertMsg("num", itemCnt);
		uiUtil.SetLabelColor(obj.transform, "Offset/Num_Offset/Num_Label", itemColor);
		uiUtil.SetLabelMsg(obj.transform, "Offset/Num_Offset/Num_Label"	, "SYS_NUM_3");
		//
		msgMng.instance.InsertMsg("num", entity.gold);
		uiUtil.SetLabelMsg(obj.transform,	"Offset/Btn_Donation/Num_Label","SYS_Tool_NUM_1");
		msgMng.instance.InsertMsg("num", entity.gold);
		uiUtil.SetLabelMsg(obj.transform,	"Offset/Finished/Num_Label"		,"SYS_Tool_NUM_1");
		msgMng.instance.InsertMsg("num", entity.gold);
		uiUtil.SetLabelMsg(obj.transform,	"Offset/Locked/Num_Label"		,"SYS_Tool_NUM_1");
		//
		SetGoldColor(obj);
		//
		SetListItemState(obj);
	}
	//ボタンイベント設定
	private void SetupButtonEvent() {
		euiButton.AddTouchEvent(m_go_UI.transform, "Offset/Close_Button", OnTouchClose);		// 閉じるボタン
		euiButton.SetBackButton(m_go_UI.transform, "Offset/Close_Button");
		foreach(GameObject gradePanel in m_go_gradePanels) {
			euiButton.AddTouchEvent(gradePanel.transform, "Offset/Btn_Donation", OnTouchGreadUp);		// 昇格ボタン
		}
	}
	// 閉じるボタン
	private void OnTouchClose(GameObject obj) {
		bool closeExec = false;
		if(m_map != null) {
			// With finished production, the item is collected first through TakeClose, which then
			// closes the window; otherwise the window closes immediately.
			if(m_map.IsProductionComplete()) {
				StartCoroutine(TakeClose());
			}
			else {
				closeExec = true;
			}
		}
		else {
			closeExec = true;
		}
		if(closeExec) {
			CloseExec();
		}
	}
	public override void OnFallThroughPress(bool isDown) {}
	// 昇格ボタン
	private void OnTouchGreadUp(GameObject obj) {
		// Opens the grade-up popup for this map only if the popup is not already playing, so
		// repeated taps do not restart it.
		euiMapObjGradeUpPopup scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiMapObjGradeUpPopup>();
		if(scene != null) {
			if(!scene.IsPlay()) {
				if(m_map != null) {
					scene.m_map = m_map;
					scene.UIOpenStart();
				}
			}
		}
	}
	// UIを閉じる
	private void CloseExec() {
		// The scene is ended from the close-finished callback, after the close animation rather
		// than at the tap.
		m_cbUICloseFinish = ()=>{
			nguiMng.instance.EndScene<euiMapObjGradeUp>();
		};
		// Outside the Play state no close animation starts, so the callback set above does not
		// fire here.
		if(IsPlay()) {							// Play状態
			UICloseStart();
		}
	}
	// 時間更新
	private void UpdateTime() {
		if(m_map == null) return;
		long timeUnit = m_map.GetProduceCompleteSpan();
		// A positive remaining span shows a countdown; zero or less shows the completion text in
		// the same label.
		if(timeUnit > 0) {
			TimeSpan timeSpan = EarthUtil.FromUnitTime(m_map.GetProduceCompleteSpan());
			if(m_go_UI != null) {
				uiUtil.SetUILabelTimeSpan(m_go_UI.transform, "Offset/Head_Win_Offset/Time_Label", timeSpan, 2, true);
			}
		}
		else {
			if(m_go_UI != null) {
				uiUtil.SetLabelMsg(m_go_UI.transform, "Offset/Head_Win_Offset/Time_Label", "かんせい！");
			}
		}
		UpdateProduceGauge(m_gaugeAnim);
	}
	// ゲージ更新
	private void UpdateProduceGauge(euiGaugeAnimator gaugeAnimator) {
		if(gaugeAnimator == null || m_map == null)	return;
		if(!m_map.IsProduce()) return;
		long startDt		= m_map.GetProduceStartDt();
		// The gauge maximum is the full production span, and its value is the elapsed time. For
		// example, start 1000, complete 4600 and now 2800 give 1800 of 3600, half full. Both
		// values are cast to int.
		long baseUnixTime	= m_map.GetProduceCompleteDt() - startDt;
		long fixUnixTime	= EarthUtil.NowUnixTime() - startDt;
		gaugeAnimator.SetValue((int)fixUnixTime, false, (int)baseUnixTime);
	}
	//Y位置を上から固定していい感じに調整する調整
	private float CalcWindowPosYAligmentTop(int height, int top_space, int bottom_space) {
		// Converts screen height to UI units and centers the window between 100-unit top and
		// bottom margins, then lifts it 20. For example, a virtual height of 1136 and height 300
		// give (936 / 2) - 150 + 100 = 418, so y = -398.
		float v_height = uiUtil.screenHeight / uiUtil.screenScale;
		float center_height = (v_height - top_space - bottom_space) / 2.0f - (height / 2) + top_space;
		Vector3 pos = m_go_UI.transform.localPosition;
		pos.y = -center_height + 20;
		m_go_UI.transform.localPosition = pos;
		
		return(center_height);
	}
	//ウィンドウサイズを固定
	private int SetWindowHeight() {
		if(m_map == null) return(0);
		int count = dbObjGrade.instance.GetCountListItem(m_map.id);
		// With one grade entry or none there are no panels, so the window keeps its size and 0 is
		// returned.
		if(count <= 1) return(0);
		
		--count;
		
		EarthUISprite window = uiUtil.FindComponent<EarthUISprite>(m_go_UI.transform, "Offset/Window");
		if(window == null) { return(0); }
		EarthUISprite win_title = uiUtil.FindComponent<EarthUISprite>(m_go_UI.transform, "Offset/Window/Title_InsideWin");
		if(win_title == null) { return(0); }
		
		// The prefab fits one panel, and each extra panel adds 160 units to the window and its
		// title. For example, 4 entries give count 3, so the height grows by 320. The half-height
		// is returned for positioning.
		int plus_height = (count - 1) * GRADE_PANEL_HEIGHT * 2;
		window.height += plus_height;
		win_title.height += plus_height;
		return(window.height / 2);
	}
	//エンティティからグレード上げの情報を設定
	private void SetGradeInfo(entityObjGrade entity) {
		if(entity == null) return;
		// entity.time is read as seconds.
		TimeSpan timeSpan = new TimeSpan(0, 0, entity.time);
		uiUtil.SetUILabelTimeSpan(m_go_UI.transform, "Offset/Head_Win_Offset/Ex_Label", timeSpan, -1);
		//
		if(!string.IsNullOrEmpty(entity.itemId)) {
			msgMng.instance.InsertMsg("item", entity.itemId);
		}
		// Rare item values are inserted only when a rare item id is present and its count is above
		// 0. The "num" value is always inserted.
		if(!string.IsNullOrEmpty(entity.rareItemId) && entity.rareItemCnt > 0) {
			msgMng.instance.InsertMsg("item2", entity.rareItemId);
			msgMng.instance.InsertMsg("num2", entity.rareItemCnt);
		}
		msgMng.instance.InsertMsg("num", entity.itemCnt);
	}
	//アニメコールバック
	public void OnEndItemAnim(GameObject obj, string tag) {
		// Registered on every grade panel, so the end of any panel's "close" animation leaves
		// Play.
		if(tag == "close") {
			Play = false;
		}
	}
	const int TOP_WINDOW_SPACE		= 100;
	const int BOTTOM_WINDOW_SPACE	= 100;
	//
	//アイテムリストの表示
	private void SetListItemState(GameObject obj) {
		eLIST_ITEM_STATE state = GetState(obj);
		uiUtil.SetActive(obj.transform, "Offset/Btn_Donation", state == eLIST_ITEM_STATE.UPGRADE);
		uiUtil.SetActive(obj.transform, "Offset/Finished", state == eLIST_ITEM_STATE.UPGRADED);
		uiUtil.SetActive(obj.transform, "Offset/Locked", state == eLIST_ITEM_STATE.LOCK);
		//
		string spriteName = state != eLIST_ITEM_STATE.UPGRADED ? SP_PANEL_WIN_ENABLE : SP_PANEL_WIN_DISABLE;
		uiUtil.SetSprite(obj.transform, "Offset/Window", spriteName);
	}
	//お金の色
	private void SetGoldColor(GameObject obj) {
		Color color;
		// Grey at 112 of 255 per channel is used for the finished and locked labels; the donation
		// button labels are white.
		Color color_disable = new Color(112.0f / 255.0f, 112.0f / 255.0f, 112.0f / 255.0f);
		color = Color.white;
		uiUtil.SetLabelColor(obj.transform, "Offset/Btn_DonationNum_Label",	color);
		uiUtil.SetLabelColor(obj.transform, "Offset/Btn_DonationUnit_Label",	color);
		color = color_disable;
		uiUtil.SetLabelColor(obj.transform, "Offset/FinishedNum_Label",		color);
		uiUtil.SetLabelColor(obj.transform, "Offset/FinishedUnit_Label",		color);
		color = color_disable;
		uiUtil.SetLabelColor(obj.transform, "Offset/LockedNum_Label"	,	color);
		uiUtil.SetLabelColor(obj.transform, "Offset/LockedUnit_Label"	,	color);
	}
	//アイテムの数字のサイズ調整
	private void SetSizeItemNumWindow(GameObject obj, string path, int num, bool change_col) {
		int[] Width = { 132, 162, 192 };
		if(num > 999) { return; }
		int level = 0;
		// Widens the count backing by digit count: 5 gives 132, 42 gives 162 and 250 gives 192.
		// Counts above 999 leave the width unchanged.
		if(num / 100 > 0) { level = 2; }
		else if(num / 10 > 0) { level = 1; }
		else { level = 0; }
		EarthUISprite win = uiUtil.FindComponent<EarthUISprite>(obj.transform, path);
		if(win == null) { return; }
		win.width = Width[level];
	}
	//状態をゲット
	private eLIST_ITEM_STATE GetState(GameObject obj) {
		// Falls back to LOCK when the name does not parse or no grade entry exists. For example,
		// at grade 2, panels "1" and "2" are UPGRADED, "3" is UPGRADE and "4" is LOCK.
		if(obj == null || m_map == null) return eLIST_ITEM_STATE.LOCK;
		eLIST_ITEM_STATE state = eLIST_ITEM_STATE.LOCK;
		int panelGrade;
		entityObjGrade entity;
		if(int.TryParse(obj.name, out panelGrade) && dbObjGrade.instance.TryGet(m_map.id, panelGrade, out entity)) {
			if(m_map.grade >= panelGrade) {
				state = eLIST_ITEM_STATE.UPGRADED;
			}
			else if(m_map.grade + 1 == panelGrade) {
				state = eLIST_ITEM_STATE.UPGRADE;
			}
		}
		return(state);
	}
	//------------------------------------------
	// セッション
	//------------------------------------------
	//------------------------------
	// グレード上げ
	public IEnumerator StartGradeUp() {
		if(m_map == null) yield break;
		// The current grade is captured first, so the next panel and the one after it can be found
		// by name once the grade changes.
		int now_grade = m_map.grade;
		string next_grade_str = (now_grade + 1).ToString();
		string nextnext_grade_str = (now_grade + 2).ToString();
		greadupNextState		= false;
		GameObject objGradePanel = m_go_gradePanels.Find(a => a.name == next_grade_str);
		if(objGradePanel == null) {
			coroutineGreadUp	= null;
			yield break;
		}
		//
		if(m_map.IsProductionComplete()) {
			greadupNextState = false;
			SessionMng.instance.FieldGetFacilityItem(new CBCommData(CBTake), m_map.id);
			while(greadupNextState == false) yield return new WaitForEndOfFrame();
			greadupNextState = false;
		}
		//
		m_map.GradeUp();
		while(now_grade == m_map.grade) yield return new WaitForEndOfFrame();
		SetListItemState(objGradePanel);					// 建設中の行に設定
		uiUtil.PlayAnim(objGradePanel, "Finished_open");	// 完了の行に変更
		//
		SoundMng.instance.PlaySE("BUILD_UPGRADE");			// 施設グレードアップＳＥ再生
		//
		yield return new WaitForSeconds(0.5f);
		// At the grade limit no further panel is unlocked.
		if(m_map.IsLimitGrade() == false) {
			objGradePanel = m_go_gradePanels.Find(a => a.name == nextnext_grade_str);
			SetListItemState(objGradePanel);				// 建設中の行に設定
		}
		SetupGradeInfo();									// 最上部UIの表示を更新
		//
		// グレードアップ表示エフェクト
		objUnit unit = objMng.instance.GetUnit(m_map.id);
		if(unit != null && unit.m_label != null) {
			unit.m_label.isGradeup = true;
		}
		// グレードアップ選択パネルを閉じる
		euiMapObjGradeUpPopup popup = nguiMng.instance.GetScene<euiMapObjGradeUpPopup>();
		if (popup != null) {
			popup.EndScene();
		}
		coroutineGreadUp		= null;
	}

	// 勲章もらう
	private void CBTake(CommData data) {
		//  json解析
		infoItem takenItem = SessionUtil.JsonToFieldGetFacilityItem(data);
		if(takenItem != null && takenItem.mItem != null) {
			string itemId = takenItem.mItem.id;
			int itemCount = takenItem.num;
			StartTakeEffect(m_ItemIcon.transform, itemId, itemCount);
			if(m_map != null)
				m_map.SetProduce(takenItem.lastAvailableDt);
		}
		// Set whether or not the reply held an item, so the waiting coroutine always moves on once
		// a reply arrives.
		greadupNextState	= true;
	}
	// 勲章エフェクト開始
	void StartTakeEffect(Transform start, string item_id, int item_cnt)	{
		// Nothing plays without a start transform, an item id or a positive count.
		if(start == null || string.IsNullOrEmpty(item_id) || item_cnt <= 0)	return;
		//
		euiScatterEffect effect = nguiMng.instance.GetScene<euiScatterEffect>();
		if(effect != null) {
			Vector3 start_worldPos = start.position;
			euiScatterEffect.Desc desc = euiScatterEffect.GenerateDesc.Item.Generate(euiScatterEffect.eTYPE.ITEM, start_worldPos, null, item_id, item_cnt);
			effect.CreateFromUI(desc);
		}
	}
	// 自動もらう演出
	private IEnumerator TakeClose() {
		if(m_map == null) yield break;
		// Waits for the collection reply in the same way as StartGradeUp before closing.
		if(m_map.IsProductionComplete()) {
			greadupNextState = false;
			SessionMng.instance.FieldGetFacilityItem(new CBCommData(CBTake), m_map.id);
			while(greadupNextState == false) yield return new WaitForEndOfFrame();
			greadupNextState = false;
		}
		CloseExec();
	}
	//
	private enum eLIST_ITEM_STATE {
		UPGRADED,
		UPGRADE,
		LOCK,
	};
};
