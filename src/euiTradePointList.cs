/*
 * Shows the trade master entries as a vertical scrolling list, one row per entry, with a shared
 * item icon set into a background template. SceneMain loads three templates and waits for them and
 * the user database; CreateList then registers the background, with the icon nested inside it, as
 * the row template. UpdateItemList adds one row per cached entry, and the list panel calls
 * OnDispIn and OnDispOut as rows enter and leave view. Those callbacks keep m_inDispDic, keyed by
 * trade id, and write each row's zero-based data index into its name, which GetTouchNum reads back
 * to route taps to the parent or open details.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class euiTradePointList : euiBaseCommon
{
	const string IconName = "Item_Panel2";
	const string TouchObj = "Offset/StarCoin_List_Set";
	const string ParentIcon = "Offset/StarCoin_List_Set/Item_Plate_Img";
	// ラベル情報.
	const string LabelTradeItem = "Offset/StarCoin_List_Set/Item_Num_Set/Item01_Label";
	const string LabelTradeNum = "Offset/StarCoin_List_Set/Item_Num_Set/Item02_Label";
	const string LabelTradeCount = "Offset/StarCoin_List_Set/Item_Num_Set/Item03_Label";
	const string LabelTradeExplain = "Offset/StarCoin_List_Set/Item_Status_Set/Item_Label";

	// リストのタッチ範囲を決定するBound.
	Bounds ItemBound = new Bounds(new Vector3(-6.0f, -65.0f), new Vector3(500.0f, 150.0f));

	// LayoutのGameObject.
	public euiTradePoint m_euiParent = null;

	euiIconItem m_originalPanelEui = null;
	nguiObject m_originalPanelItem = null;
	nguiObject m_originalPanelSkill = null;
	nguiObject m_originalPanelBack = null;

	// 交換対象情報.
	List<entityTradeMast> m_allItemList;

	// リスト.
	euiListPanel m_listPanel;
	/// <summary>
	/// Template id returned by Register in CreateList; UpdateItemList passes it to Add, so it stays
	/// -1 until CreateList has run.
	/// </summary>
	int m_goId = -1;
	/// <summary>
	/// Icon components of the rows currently on screen, keyed by trade entry id; BlinkMng and the
	/// long-press detail read only these.
	/// </summary>
	Dictionary<string, euiIconItem> m_inDispDic = new Dictionary<string, euiIconItem>();

	// 点滅管理
	IEnumerator m_BlinkMng = null;
	/// <summary>
	/// Frames counted by BlinkMng before it checks the blinking; StartBlinkMng resets it to zero.
	/// </summary>
	int m_BlicnkMngCount;

	protected override void FinalizeScene()
	{
		// The blink coroutine reads m_inDispDic and the icon panels, so it is stopped before the
		// panels are unloaded.
		StopBlinkMng();
		if(m_listPanel != null){
			m_listPanel.Unload();
			m_listPanel = null;
		}
		if (m_originalPanelItem != null) {
			m_originalPanelItem.Unload();
		}
		if (m_originalPanelSkill != null) {
			m_originalPanelSkill.Unload();
		}
		if (m_originalPanelBack != null) {
			m_originalPanelBack.Unload();
		}
		if (m_originalPanelEui != null) {
			m_originalPanelEui.Unload();
		}
    }

	// ロード優先度を変更する
	public void SetLoadPriorityList(int pri)
	{
		if (m_originalPanelItem != null) {
			m_originalPanelItem.ChangeLoadPriority(pri);
		}
		if (m_originalPanelSkill != null) {
			m_originalPanelSkill.ChangeLoadPriority(pri);
		}
		if (m_originalPanelBack != null) {
			m_originalPanelBack.ChangeLoadPriority(pri);
		}
	}

	/// <summary>
	/// Runs with isInit false until the list is built and filled. The icon layout is added right
	/// away, but CreateList waits until the user database is valid and all three templates report
	/// isLoaded, checked once per frame.
	/// </summary>
	protected override IEnumerator SceneMain() 
	{
		isInit = false;

		//親オブジェクトがあれば、基準にして描画番号を取得する.
		if (m_euiParent != null) {
			// Draws the list 100 queue steps above the parent, so it renders over it.
			renderQueue = m_euiParent.renderQueue + 100;
		}
		
		//表示領域の初期設定を行う.
		m_transform.localPosition = new Vector3(0, 0);
		//画面サイズを基準に表示を拡大.
		m_transform.localScale = Vector3.one * uiUtil.screenScale;

		//リストを作る前の各オブジェクトの情報を取得.
		if (m_originalPanelItem == null) {
			m_originalPanelItem = LoadObject(IconName);
		}
		if (m_originalPanelSkill == null) {
			m_originalPanelSkill = LoadObject("Alchemy_Skillup_Panel");
		}
		if (m_originalPanelBack == null) {
			m_originalPanelBack = LoadObject("Coin_Shop_List_UI");
		}

		m_originalPanelEui = AddLayout<euiIconItem>(m_transform);

		// アイテムのルール変更のため、スキルパネルは常時表示.
		m_originalPanelEui.useSkillPanel = true;

		// ステーキングオブジェクトのリスト版.
		m_originalPanelEui.useNewList = true;

		//各情報の取得ができるまで待機.
		while (!SingletonMonoBehaviour<dbUser>.instance.IsValid() ||
			   !m_originalPanelItem.isLoaded ||
			   !m_originalPanelSkill.isLoaded ||
		       !m_originalPanelBack.isLoaded) {
			yield return new WaitForEndOfFrame();
		}

		// リスト生成.
		CreateList();

		// 交換アイテムリストを更新.
		UpdateItemList();

		isInit = true;
	}

	//-- create -------------------------------------------------
	// リストを作る.
	void CreateList() {
		// CreateList needs all three templates loaded, which SceneMain ensures.
		nguiListInfo info = CreateLisiInfo();
		m_listPanel = Earth.ListUI.Create<euiListPanel>("TradePointList", this.transform, info, renderQueue);
		m_listPanel.colliderDepth = 0;

		// 表示非表示の制御を親側が行うのでこちらはfalseにしておく.
		m_originalPanelEui.DispOff();
		// stakingの初期化.
		m_originalPanelEui.useNewList = true;
		m_originalPanelItem.Instantiate(this.transform);
		m_originalPanelEui.NewListSystemInit(
			m_originalPanelItem.gameObject,
			m_originalPanelSkill.gameObject,
			null, null, null, null, null);
		uiUtil.SetDepthMin(m_originalPanelItem.gameObject, 2);

		// 背景はこちらでInstantiateして、Icon部分に派生表示
		m_originalPanelBack.Instantiate(this.transform);
		// The background acts only as the row template, so the original is hidden; the icon is
		// moved under its ParentIcon child, so every row built from it carries an icon that
		// OnDispIn finds at ParentIcon + "/euiIconItem".
		uiUtil.SetActive(m_originalPanelBack.gameObject, false);
		uiUtil.SetParent(m_originalPanelEui.transform, m_originalPanelBack.transform.Find(ParentIcon));
		m_originalPanelEui.transform.localScale = Vector3.one * 2.0f;
		m_originalPanelEui.transform.localPosition = new Vector3(0.0f, 5.0f);

		// リスト生成.
		m_goId = m_listPanel.Register(m_originalPanelBack.gameObject,
		                              ItemBound,
		                              OnDispIn,
		                              OnDispOut);
	}
	
	// リストの情報を取得.
	nguiListInfo CreateLisiInfo()
	{
		nguiListInfo info = new nguiListInfo();

		// スクロールビューのサイズを指定.
		Vector4 rect = GetListSize();
		// The rectangle returned by GetListSize: x 0, a vertical centre offset, width 530 and the
		// computed height.
		info.clipRange = rect;

		info.xNum = 1;			// アイテムの列数.
		info.softness = new Vector2(0.0f, 10.0f);	// リストの動き.
		info.movement = eNguiListMovement.Vertical;	// リストのスクロール方向.
		info.addPos = eNguiListAddPos.BottomRight;	// UIWrapContentの伸びる方向.
		info.padding = Vector2.zero;		// アイテムの余白.
		info.pivot = UIWidget.Pivot.TopLeft; 	// アイテムのPivot位置.
		info.sortByIndex = true;			// indexを使って並び替えを行うか.
		info.fitItem = false;				// クリップ範囲とアイテムのサイズを合わせるか.
		info.scrollBar = true;				// スクロールバーを表示するか.
		info.scrollBarScale = 1.0f;			// スクロールバーのスケール.
		return info;
	}
	// リストサイズの取得.
	Vector4 GetListSize()
	{
		Vector3 itemSize = new Vector3(540.0f, 500.0f);		// アイテムのサイズ
		float labelSizeTop = 111.0f;						// ラベルのサイズ
		float labelSizeBottom = 171.0f;						// ラベルのサイズ

		// Ratio of the current screen to the base size on each axis; the smaller ratio becomes
		// scale.
		Vector3 screenRatio = new Vector3(uiUtil.screenWidth / uiUtil.screenBaseWidth,
		                                  euiLayoutBase.screenHeight / uiUtil.screenBaseHeight);

		// 画面比率を計算する
		float scale = 1.0f;									// パネルの伸縮比率
		// 縦横狭い方をscaleにセット		
		scale = screenRatio.x;		
		// Example: ratios x 1.2 and y 1.0 give scale 1.0, so the list fits the narrower axis.
		if (screenRatio.x > screenRatio.y){
			scale = screenRatio.y;
		}

		// スクロールビュー処理範囲を作成.
		Vector3 scrollRange = new Vector3(1.0f, 1.0f);
		// リストの大きさ.
		Vector3 listSize = new Vector3(0.0f, 0.0f);

		//リストのサイズを画面サイズにあわせて伸ばす
		if (screenRatio.x > screenRatio.y){
			//リストのx幅を広げる
			scrollRange.x += Mathf.Abs(screenRatio.x - screenRatio.y);
		} else {
			//リストのy幅を広げる
			scrollRange.y += Mathf.Abs(screenRatio.x - screenRatio.y);
		}

		// パネルの大きさ.
		Vector3 panelsize = new Vector3(uiUtil.screenWidth , uiUtil.screenHeight);

		// シンボルの大きさを計算する
		// 縦長なので縦をスケールに合わせて、横は理想値から計算
		//リストの高さ = パネルサイズ / シンボル拡大比率 - 上部ラベルサイズ - 下部ラベルサイズ
		listSize.y = (panelsize.y / scale - labelSizeTop - labelSizeBottom) + 10;
		//リストの高さ拡大比率 = リストの高さ / リストの縦幅
		scrollRange.y = listSize.y / itemSize.y;

		//リストの幅 = パネルサイズ / シンボル拡大比率
		listSize.x = panelsize.x / scale ;
		//リストの幅拡大比率 = パネルのサイズ / リストの横幅
		scrollRange.x = listSize.x / itemSize.x;
		
		//スクロールビューのレンジを決定.
		float width = 530.0f;
		// Example with scale 1 and screenHeight 1136: listSize.y = 1136 - 111 - 171 + 10 = 864,
		// height = 854, and yPos = 568 - 427 - 111 + 3 = 33, returning (0, 33, 530, 854).
		float height = listSize.y - 10;

		// Y軸を中央配置.
		float yPos = ((panelsize.y / scale) / 2) - (height / 2) - labelSizeTop + 3;
		return new Vector4(0.0f, yPos, width, height);
	}

	//-- static --------------------------------------------------
	protected override void SetVisible(bool visible)
	{
		// Acts only on a real change, so repeated calls with the same value do nothing.
		if (m_visible != visible) 
		{
			m_visible = visible;
			if (m_listPanel != null) {
				if (visible) {
					//表示の時.
					UpdateItemList();
					// リストの表示.
					m_listPanel.Disp(false);
				} else {
					// Clearing the shown-row map while hidden stops long presses from opening
					// details and leaves the blink pass nothing to touch.
					m_inDispDic.Clear();
					m_listPanel.DispOff();
				}
			}

			if (visible) {
				// Shown lists load their templates at priority 10, hidden ones at 50.
				SetLoadPriorityList(10);
			} else {
				SetLoadPriorityList(50);
			}
		}
	}

	/// <summary>
	/// Determines whether this instance is active.
	/// </summary>
	/// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
	public override bool IsActive()
	{
		return m_visible;
	}

	// リストを更新する
	public void UpdateItemList()
	{
		// Returns while hidden, so the call at the end of SceneMain fills nothing until
		// SetVisible(true) calls it again.
		if (m_visible == false) {
			return;
		}

		// Every row is rebuilt below, and OnDispIn adds each row again as it appears, so stale
		// entries are dropped first.
		m_inDispDic.Clear();

		// 交換情報を取得.
		if (m_allItemList == null) {
			// Built once from the trade master dictionary values and then cached; row order
			// follows the dictionary enumeration, and later updates reuse this list.
			m_allItemList = new List<entityTradeMast>();
			foreach (entityTradeMast baseData in SingletonMonoBehaviour<dbTradeMast>.instance.m_dict.Values) {
				m_allItemList.Add(baseData);
			}
		}

		// 交換商品がない場合.
		if (m_allItemList == null) {
			return;
		}

		//setup for exchange
		m_listPanel.DispOff();
		m_listPanel.RemoveAll();
		for (int i = 0; i < m_allItemList.Count; i++) {
			// One row per trade entry, all from the template registered as m_goId; an empty trade
			// table gives an empty list.
			m_listPanel.Add(m_goId,1);
		}
		m_listPanel.Reposition();
		
		//show for exchange
		m_listPanel.Disp(false);
	}

	/// <summary>
	/// Raises the disp in event.
	/// </summary>
	private void OnDispIn(Transform trans, int index)
	{
		// 念のためチェック.
		if (trans == null) {
			return;
		}

		// アイテム情報を設定.
		euiIconItem iconItem = euiLayoutBase.FindComponent<euiIconItem>(trans, ParentIcon + "/" + "euiIconItem");
		if (iconItem == null) {
			return;
		}

		// The list index is used one-based here: index 1 maps to m_allItemList[0].
		if(index > m_allItemList.Count)
			return;

		// Dictionary.Add throws on a duplicate key, so a trade id must leave the map (OnDispOut or
		// a clear) before its row shows again.
		m_inDispDic.Add(m_allItemList[index-1].id, iconItem);
		// データナンバを設定しておく
		trans.gameObject.name = string.Empty + (index-1);
		// stakingの初期化.
		iconItem.useNewList = true;
		iconItem.useSkillPanel = true;
		iconItem.dispSetting.touchEnable = false;
		// 表示.
		iconItem.UpdateIconPanel(m_allItemList[index-1].itemId);
		iconItem.Disp();
		// Each row that appears resets the blink counter, so the blink check runs six frames after
		// the last row came into view.
		StartBlinkMng();

		// 表示.
		uiUtil.SetActive(trans, true);
		// Click goes to the parent as a trade selection; long press opens the item detail.
		euiButton.AddTouchEvent(trans, TouchObj, EarthUIButton.Trigger.OnClick, OnTouchIcon);
		euiButton.AddTouchEvent(trans, TouchObj, EarthUIButton.Trigger.OnLongPress, OnTouchIconLong);
		
		// ラベルの情報を更新.
		uiUtil.SetLabelMsg(trans, LabelTradeExplain, Earth.Item.GetTextMsgId(m_allItemList[index-1].itemId));
		uiUtil.SetLabelMsg(trans, LabelTradeItem, Earth.Item.GetItemId(m_allItemList[index-1].needItemId));
		uiUtil.SetLabelNum(trans, LabelTradeNum, m_allItemList[index-1].needItemNum);
		uiUtil.SetLabelMsg(trans, LabelTradeCount, Earth.Item.GetUnitMsgID(Earth.Item.GetItemId(m_allItemList[index-1].needItemId)));
	}
	
	/// <summary>
	/// Raises the disp out event.
	/// </summary>
	private void OnDispOut(Transform trans, int index)
	{
		// 念のためチェック.
		if (trans == null) {
			return;
		}
		if(index > m_allItemList.Count)
			return;
		
		// Removing the id keeps the map limited to rows in view, so BlinkMng and the long-press
		// detail skip scrolled-out rows.
		if (m_inDispDic.ContainsKey(m_allItemList[index-1].id)) {
			m_inDispDic.Remove(m_allItemList[index-1].id);
		}
	}

	/// <summary>
	/// Raises the touch icon event.
	/// </summary>
	private void OnTouchIcon(GameObject obj)
	{
		// 親オブジェクトが無ければ何もしない
		if (m_euiParent == null) {
			return;
		}

		// データ取得.
		int touchIndex = GetTouchNum(obj);
		// A negative value means the row name was not a number or was out of range.
		if (touchIndex < 0) {
			return;
		}
		
		//親側にタッチ位置を教える.
		m_euiParent.OnTouchIcon(m_allItemList[touchIndex]);
	}

	private void OnTouchIconLong(GameObject obj)
	{
		// データ取得.
		int touchIndex = GetTouchNum(obj);
		if (touchIndex < 0) {
			return;
		}
		// 詳細を開く.
		if (m_inDispDic.ContainsKey(m_allItemList[touchIndex].id)) {
			m_inDispDic[m_allItemList[touchIndex].id].OpenDetail();
		}
	}

	/// <summary>
	/// タッチしたアイコンの番号を取得
	/// </summary>
	int GetTouchNum(GameObject obj)
	{
		// The row name was set to index-1 in OnDispIn; for example, list index 3 gives the name
		// "2" and selects m_allItemList[2].
		int touchIndex = -1;
		// タップすまえにフラグがオフの場合もここにくるのでチェック
		if(!int.TryParse(obj.transform.parent.parent.name,out touchIndex))
			return -1;
		// Returns -1 for a parsed index at or past the end of the list; the callers also reject
		// negative values.
		if(m_allItemList.Count <= touchIndex && touchIndex >= 0)
			return -1;

		return touchIndex;
	}

	private void StartBlinkMng()
	{
		m_BlicnkMngCount = 0;
		// Only one blink coroutine runs at a time; a call during a run just restarts its six-frame
		// wait.
		if(m_BlinkMng == null) {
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
	
	private IEnumerator BlinkMng()
	{
		// Waits six frames after the last reset before checking.
		while(m_BlicnkMngCount < 6)
		{
			m_BlicnkMngCount++;
			yield return null;
		}
		//blinkアニメーションがおわったか確認
		List<string> rareList = new List<string>();
		foreach(string key in m_inDispDic.Keys) {
			if (m_inDispDic[key].m_panel == null) {
				continue;
			}

			// レア演出必要なものは保管しておく.
			if (m_inDispDic[key].m_panel.nowblink) {
				rareList.Add(key);
			}
			// スプライトがなかったら抜ける.
			if ((m_inDispDic[key].m_panel.sprPanel == null)) {
				continue;
			}
			if (m_inDispDic[key].m_panel.sprPanel.blinkAnim) {
				m_inDispDic[key].m_panel.sprPanel.blinkAnim = false;
			}
		}
		yield return null;

		// レア演出する.
		foreach (string key in rareList) {
			// なければ抜ける.
			if (!m_inDispDic.ContainsKey(key)) {
				continue;
			}
			// スプライトがなかったら抜ける.
			if ((m_inDispDic[key].m_panel.sprPanel == null)) {
				continue;
			}
			// One frame later, blinkAnim is turned back on for the noted panels still in view, so
			// they all restart blinking on the same frame.
			m_inDispDic[key].m_panel.sprPanel.blinkAnim = true;
		}

		rareList.Clear();
		rareList = null;
		// Clearing the handle lets the next StartBlinkMng start a new run.
		m_BlinkMng = null;
	}
}
