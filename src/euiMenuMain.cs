/*
 * Builds and runs the top menu screen as a scene that borrows its title, window, close button and
 * button template from a parent euiMenu. SceneMain waits until m_parent is assigned and
 * initialised, loads an optional banner and eleven icon sprites, waits for them, then lays the
 * buttons out in a two-column grid. Visibility changes go through one pending WaitVisible
 * coroutine at a time. That coroutine waits for both scenes to start loading and for this one to
 * finish init, then opens or closes. A menu button stores its entry in m_parent.nowWindow and
 * calls m_parent.Open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// メニュー本部
/// </summary>
public class euiMenuMain : euiScene
{
	private const float TITLE_Y = 333f;
	private const float WIN_Y = 0f;

	/// <summary>
	/// Called at most once per assignment: Close invokes it and then clears it.
	/// </summary>
	public System.Action			m_closeCB = null;
	public euiMenu					m_parent = null;
	/// <summary>
	/// Set once Load has issued its requests; WaitVisible waits for this and the parent's flag
	/// before raising load priority.
	/// </summary>
	public bool						isLoadStart = false;
	private euiMenu.TITLE			m_title = null;
	private euiMenu.WIN				m_win = null;
	private euiMenu.BTN				m_btn = null;
	private euiMenu.BTN				m_btnClose = null;
	private nguiObject				m_nguiBanner = null;
	/// <summary>
	/// Every sprite loaded through LoadSpriteAddList, without duplicates; SceneMain waits on each
	/// one, ChangeLoadPriority reprioritises them and Unload releases them.
	/// </summary>
	private List< string >			m_spriteList = new List<string>();
	/// <summary>
	/// Entry 0 is the parent's own template button (m_parent.m_btn2); later entries are clones of
	/// it parented under the shared window.
	/// </summary>
	private List<euiMenu.BTN>		m_btnList = new List<euiMenu.BTN>();
	/// <summary>
	/// Non-null while a WaitVisible run is pending; StartVisible uses it to keep to one run at a
	/// time.
	/// </summary>
	private System.Collections.IEnumerator m_WaitVisibleCor = null;


	// ================================================================================ //


	protected override void FinalizeScene()
	{
		Unload();
		Object.Destroy(gameObject);
	}



	// ---------------------------------------------------------------  // 
	/// <summary>
	/// オブジェクト破棄
	/// </summary>
	public void Unload()
	{
		UnloadIconSprites(ref m_spriteList);
		UnloadObject(ref m_nguiBanner);
		
		for(int i=0; i<m_btnList.Count; i++)
		{
			// Entry 0 is the parent's template object, so it is only deactivated; destroying it
			// would remove a part the parent still uses.
			if(i == 0)
			{
				uiUtil.SetActive(m_btnList[0].offset, false);
			}else{
				Object.Destroy(m_btnList[i].offset);
			}
		}
	}



	// ---------------------------------------------------------------  // 
	/// <summary>
	/// 読み込み優先順位変更
	/// </summary>
	public void ChangeLoadPriority(int pri)
	{
		if(m_nguiBanner!=null) euiLayoutBase.ChangeLoadPriority(m_nguiBanner, pri);
		foreach(string spr in m_spriteList) ChangeIconSpriteLoadPriority(spr, pri);
	}



	// ================================================================================ //


	/// <summary>
	/// メイン処理
	/// </summary>
	protected override System.Collections.IEnumerator SceneMain()
	{		
		isInit = false;

		// m_parent is assigned from outside after the scene starts, so this polls each frame until
		// it exists and has finished init; Load and Init read its bridge and parts.
		while(m_parent == null){ yield return new WaitForEndOfFrame(); }
		while(!m_parent.isInit){ yield return new WaitForEndOfFrame(); }

		Load();
		isLoadStart = true;
		
		if(m_nguiBanner != null){
			// Init runs only after the banner and every listed icon sprite report loaded, so
			// layout works with loaded sprites.
			while(!m_nguiBanner.isLoaded){ yield return new WaitForEndOfFrame(); }
		}
		
		foreach(string spr in m_spriteList){
			while(!IsLoadedSprite(spr)){ yield return new WaitForEndOfFrame(); }
		}
			
		Init();
		isInit = true;
		yield break;
	}



	// ---------------------------------------------------------------  // 
	/// <summary>
	/// オブジェクトロード
	/// </summary>
	private void Load()
	{
		// The banner is loaded only while the parent's bridge reports isGetReward false, and not
		// again if one is already held.
		if((m_nguiBanner == null) && (m_parent.recivedDALTALORBridge.isGetReward == false)){
			m_nguiBanner = LoadObject("Menu_Backup_Info");
		}
		
		// Formats the number as three digits, e.g. i=7 gives "tt_Option_Icon_007", so icons 001 to
		// 011 are requested.
		for(int i=1; i<=11; i++){
			LoadSpriteAddList("tt_Option_Icon_"+string.Format("{0:000}",i));
		}
	}

	public void LoadSpriteAddList(string sprite)
	{
		// Skips names already listed, so a sprite is loaded and tracked once.
		if( ! m_spriteList.Contains(sprite) ) {
			LoadSprite(sprite);
			m_spriteList.Add(sprite);
		}
	}


	// ---------------------------------------------------------------  // 
	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		// Copies the parent's render queue and scales by the screen scale so these parts draw and
		// size like the parent's.
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		GetObjectParts();
		InitWin();
	}


	// ---------------------------------------------------------------  // 
	/// <summary>
	/// オブジェクトの各パーツ取得
	/// </summary>
	private void GetObjectParts()
	{
		m_title					= m_parent.m_title;
		m_win					= m_parent.m_winUtil;
		m_btn					= m_parent.m_btn2;
		m_btnClose				= m_parent.m_btnClose;
	}


	// ---------------------------------------------------------------  // 
	/// <summary>
	/// ウィンドウ初期化
	/// </summary>
	private void InitWin()
	{
		euiButton.AddTouchEvent(m_btnClose.btn, OnTouchBack);
		euiButton.SetBackButton(m_btnClose.btn);

		// This loop relies on PLAY being the first value and ALL coming after the last button. Each
		// value from PLAY up to, not including, ALL gets one AddBtn call; FRIEND and ALL2 get none.
		for(euiMenu.eMENU eType=euiMenu.eMENU.PLAY; eType<euiMenu.eMENU.ALL; eType++) {
			AddBtn(eType);
		}

		UpdateWin();
	}

	private void AddBtn(euiMenu.eMENU e)
	{
		int i = (int)e;
		// When neither the support nor the QA web display flag is ON, HELP gets no button and
		// every entry after INFOMATION moves back one slot, so the grid has no gap.
		if(Earth.URL.DALTALOR_WEB_DISP_SUPPORT != (int)Earth.URL.DALTALOR_DISP_TYPE.ON && Earth.URL.DALTALOR_WEB_DISP_QA != (int)Earth.URL.DALTALOR_DISP_TYPE.ON) {
			if(e == euiMenu.eMENU.HELP) return;
			if( i > (int)euiMenu.eMENU.INFOMATION ) i--;
		}

		euiMenu.BTN newBtn = new euiMenu.BTN();
		// The first button reuses the parent's template itself; later ones clone its offset and
		// look up sprite, icon and label by child path, so those paths must exist in the template.
		if(m_btnList.Count == 0) {
			newBtn = m_btn;
			uiUtil.SetParent(newBtn.offset, m_win.offset);
		}else {
			newBtn.offset = Object.Instantiate(m_btn.offset) as GameObject;
			uiUtil.SetParent(newBtn.offset, m_win.offset);
			Transform tr = newBtn.offset.transform;

			newBtn.btn = euiLayoutBase.FindGameObject(tr, "Option_Btn01");
			newBtn.spr = euiLayoutBase.FindComponent<EarthUISprite>(tr, "Option_Btn01");
			newBtn.icon = euiLayoutBase.FindComponent<EarthUISprite>(tr, "Option_Btn01/Icon_Img");
			newBtn.label = euiLayoutBase.FindComponent<EarthUILabel>(tr, "Option_Btn01/Label");
		}
		m_btnList.Add(newBtn);
		newBtn.offset.name = "Btn_" + m_btnList.Count.ToString();

		// Odd slots go in the left column at x=-118, even slots at x=132, and rows step down 88
		// from y=243. E.g. slot 3: x=-118, row (3-1)/2=1, y=155; slot 4: x=132, same row.
		float x = -118;
		if(i%2==0) x += 250;
		int row = (i-1)/2;
		float y = 243 - 88*row;
		newBtn.offset.transform.localPosition = new Vector3(x, y);
		
		InitBtn(e, newBtn);
		// Buttons start hidden; Open activates them.
		uiUtil.SetActive(newBtn.offset, false);
	}

	private void InitBtn(euiMenu.eMENU e, euiMenu.BTN btn)
	{
		switch(e)
		{
		// Each case sets the label before SetBtn_Position_Color, whose label position depends on
		// the label's text length.
		case euiMenu.eMENU.FRIEND:
			uiUtil.SetLabelMsg(btn.label, "フレンド");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchFriend);
			break;
		case euiMenu.eMENU.PLAY:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0001");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchPlay);
			break;
		case euiMenu.eMENU.SETTING:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0011");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchSetting);
			break;
		case euiMenu.eMENU.BOOK:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0007");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchDictionary);
			break;
		case euiMenu.eMENU.GEMSHOP:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0004");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchGemShop);
			break;
		case euiMenu.eMENU.ACCOUNT:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0003");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchAccount);
			break;
		case euiMenu.eMENU.DATA:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0009");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchData);
			break;
		case euiMenu.eMENU.HELP:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0002");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchHelp);
			break;
		case euiMenu.eMENU.INFOMATION:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0010");
			SetBtn_Position_Color(btn, e);
			euiButton.AddTouchEvent(btn.btn, OnTouchInfomation);
			break;
		// TITLE has no icon and uses the blue style, so it sets up its look here instead of
		// through SetBtn_Position_Color.
		case euiMenu.eMENU.TITLE:
			uiUtil.SetLabelMsg(btn.label, "SYS_MENU_TOP_0012");
			uiUtil.SetActive(btn.icon.gameObject, false);
			euiButton.SetSprite(btn.spr, euiButton.eType.Blue);
			euiButton.SetLabel(btn.label, euiButton.eType.Blue);
			btn.label.transform.localPosition = new Vector3(0, 18);
			euiButton.AddTouchEvent(btn.btn, OnTouchTitle);
			break;
		}
	}

	private void SetBtn_Position_Color(euiMenu.BTN btn, euiMenu.eMENU e)
	{
		uiUtil.SetSprite(btn.icon, GetIconSpriteName(e));
		euiButton.SetSprite(btn.spr, euiButton.eType.Yellow);
		euiButton.SetLabel(btn.label, euiButton.eType.Yellow);
		// Text of up to 4 characters sits at (5,14), 5 or 6 characters at (20,14); longer text
		// keeps the position it already had.
		if(btn.label.text.Length <= 4){
			btn.label.transform.localPosition = new Vector3(5, 14);
		}else if(btn.label.text.Length <= 6){
			btn.label.transform.localPosition = new Vector3(20, 14);
		}
	}

	private string GetIconSpriteName(euiMenu.eMENU e)
	{
		switch (e)
		{
			case euiMenu.eMENU.FRIEND :
				return "tt_Option_Icon_001";
			case euiMenu.eMENU.SETTING :
				return "tt_Option_Icon_002";
			case euiMenu.eMENU.BOOK :
				return "tt_Option_Icon_003";
			case euiMenu.eMENU.GEMSHOP :
				return "tt_Option_Icon_005";
			case euiMenu.eMENU.ACCOUNT :
				return "tt_Option_Icon_006";
			case euiMenu.eMENU.DATA :
				return "tt_Option_Icon_007";
			case euiMenu.eMENU.HELP :
				return "tt_Option_Icon_010";
			case euiMenu.eMENU.INFOMATION :
				return "tt_Option_Icon_011";
			case euiMenu.eMENU.PLAY :
				return "tt_Option_Icon_001";
		}
		// Entries without a case, such as TITLE, get an empty name.
		return string.Empty;
	}



	// ---------------------------------------------------------------  // 
	/// <summary>
	/// ウィンドウ内容更新
	/// </summary>
	private void UpdateWin()
	{
		// These objects belong to the parent, so this menu sets its own parenting, sizes and
		// positions on them each time it opens.
		uiUtil.SetParent(m_title.obj, m_win.offset);
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_TOP_0000");
		m_title.obj.transform.localPosition			= new Vector3(0, TITLE_Y);
		m_btnClose.offset.transform.localPosition	= new Vector3(224, 312);
		m_win.offset.transform.localPosition			= new Vector3(0, -20);
		m_win.sprWin1.SetDimensions(1040, 1080);
		m_win.sprWin2.SetDimensions(1000, 918);

		UpdadeBanner();
	}



	// ---------------------------------------------------------------  // 
	/// <summary>
	/// バナー表示の更新
	/// </summary>
	public void UpdadeBanner()
	{
		if(m_nguiBanner == null){ return; }
		// While no reward has been received, the banner is instantiated once, when it has no
		// GameObject yet, with the button at list index (int)ACCOUNT passed in; after the reward
		// it is unloaded and dropped.
		if(m_parent.recivedDALTALORBridge.isGetReward == false) {
			if(m_nguiBanner.gameObject == null){
				m_nguiBanner.Instantiate(m_btnList[(int)euiMenu.eMENU.ACCOUNT].btn);
				m_nguiBanner.transform.localScale = Vector3.one * 1.6f;
				m_nguiBanner.transform.localPosition = new Vector3(68, 122);
				uiUtil.SetLabelMsg(m_nguiBanner.transform, "Offset/Label", "SYS_MENU_DAT_BANNER");
			}
		}else {
			UnloadObject(ref m_nguiBanner);
			m_nguiBanner = null;
		}
	}



	// ================================================================================ //


	/// <summary>
	/// 表示/非表示
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		// Only a change of state starts work; if a WaitVisible run is already pending, it reads
		// m_visible when it finishes, so the latest value wins.
		if( m_visible != visible ) {
			m_visible = visible;
			StartVisible();
		}
	}

	/// <summary>
	/// 表示状態取得
	/// </summary>
	public override bool IsActive()
	{
		// False until GetObjectParts has taken the window from the parent, or once its object is
		// gone.
		if(m_win == null){
			return false;
		}else if(m_win.offset == null){
			return false;
		}else{
			return m_win.offset.activeSelf;
		}
	}



	// ---------------------------------------------------------------  // 

	/// <summary>
	/// 開いたり閉じたり
	/// </summary>
	private void StartVisible()
	{
		if(m_WaitVisibleCor == null) {
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	/// <summary>
	/// 開いたり閉じたりの停止
	/// </summary>
	private void StopVisible()
	{
		// Cancels any pending run and forces the hidden state at once, without calling Close or
		// the callback.
		if(m_WaitVisibleCor != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}

		m_visible = false;

		if(m_win != null && m_win.offset != null) {
			uiUtil.SetActive(m_win.offset, false);
		}
	}

	/// <summary>
	/// 開いたり閉じたりの処理
	/// </summary>
	private IEnumerator WaitVisible()
	{
		// 親の準備完了まで待つ
		while(m_parent == null){
			yield return new WaitForEndOfFrame();
		}

		// Waits until both this scene and the parent have issued their loads, so
		// ChangeLoadPriority finds their banner and sprites.
		while(!isLoadStart || !m_parent.isLoadStart ){
			yield return new WaitForEndOfFrame();
		}

		// 読み込み優先順位変更
		ChangeLoadPriority(10);
		m_parent.ChangeLoadPriority(10);

		// Open and Close use the parts set up by Init, so they wait for isInit.
		while(!isInit) {
			yield return new WaitForEndOfFrame();
		}
		
		if(m_visible) {
			Open();
		}else {
			Close();
		}

		// Clearing the field lets the next SetVisible start a new run.
		m_WaitVisibleCor = null;
	}


	// ---------------------------------------------------------------  // 
	/// <summary>
	/// 起動
	/// </summary>
	public void Open()
	{
		// The parent hides all its objects first; then only the menu's own parts are shown, and
		// the window's OK, back and label1 parts stay off.
		m_parent.SetActiveAllObject(false);

		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetActive(m_btnClose.offset, true);

		uiUtil.SetActive(m_win.btnOk.offset, false);
		uiUtil.SetActive(m_win.btnBack.offset, false);
		uiUtil.SetActive(m_win.label1.gameObject, false);
		uiUtil.SetActive(m_win.offset, true);
		foreach(euiMenu.BTN btn in m_btnList){
			uiUtil.SetActive(btn.offset, true);
		}

		UpdateWin();
		// The close button is shared with the parent, so its touch handler and back-button role
		// are set again on each open.
		euiButton.AddTouchEvent(m_btnClose.btn, OnTouchBack);
		euiButton.SetBackButton(m_btnClose.btn);
	}



	// ---------------------------------------------------------------  // 
	/// <summary>
	/// 終了時
	/// </summary>
	private void Close()
	{
		// コールバック呼び出し
		if (m_closeCB != null) {
			// Cleared after the call so the callback cannot fire a second time.
			m_closeCB();
			m_closeCB = null;
		}

		EndScene();
		
		return;
	}



	// ---------------------------------------------------------------  // 
	/// <summary>
	/// 戻る
	/// </summary>
	private void OnTouchBack(GameObject obj)
	{
		if(!obj.activeSelf) return;
		// Acts only when the parent has no sub-window open (nowWindow is NONE); it then hides the
		// menu and ends the parent scene.
		if( m_parent!=null && m_parent.nowWindow==euiMenu.eMENU.NONE ) {
			ActiveOff();
			m_parent.EndScene();
		}
	}


	/// <summary>
	/// 押した瞬間1回
	/// </summary>
	public override void OnFallThroughPress(bool isDown)
	{
		if(isDown) {}
	}


	/// <summary>
	/// いったん表示オフ
	/// </summary>
	private void ActiveOff()
	{
		uiUtil.SetActive(m_title.obj, false);
		uiUtil.SetActive(m_btnClose.offset, false);
		foreach(euiMenu.BTN btn in m_btnList){
			uiUtil.SetActive(btn.offset, false);
		}
		// Sets the shared window's back button label, font size and position for the sub-window
		// about to open.
		m_win.btnBack.label.fontSize = 28;
		m_win.btnBack.label.transform.localPosition = new Vector3(6, 10);
		uiUtil.SetLabelMsg(m_win.btnBack.label, "SYS_BACK");
	}

	// =====================================================================================================//
	// ---☆---    ボタン処理
	// =====================================================================================================//

	// フレンド
	private void OnTouchFriend(GameObject obj)
	{
		// Each handler hides the menu, stores the chosen entry in m_parent.nowWindow and lets
		// m_parent.Open show that window.
		ActiveOff();
		m_parent.nowWindow = euiMenu.eMENU.FRIEND;
		m_parent.Open();
	}
	// プレイ
	private void OnTouchPlay(GameObject obj)
	{
		ActiveOff();
		m_parent.nowWindow = euiMenu.eMENU.PLAY;
		m_parent.Open();
	}
	// 各種設定
	private void OnTouchSetting(GameObject obj)
	{
		ActiveOff();
		m_parent.nowWindow = euiMenu.eMENU.SETTING;
		m_parent.Open();
	}
	// 図鑑
	private void OnTouchDictionary(GameObject obj)
	{
		// Unlike most handlers, this one and OnTouchAccount skip ActiveOff, so the menu's parts
		// stay as they are.
		m_parent.nowWindow = euiMenu.eMENU.BOOK;
		m_parent.Open();
	}
	// アチーブメント
	private void OnTouchAchivement(GameObject obj)
	{
		m_parent.Open();
	}
	// ジェムショップ
	private void OnTouchGemShop(GameObject obj)
	{
		ActiveOff();
		m_parent.nowWindow = euiMenu.eMENU.GEMSHOP;
		m_parent.Open();
	}
	// アカウント管理
	private void OnTouchAccount(GameObject obj)
	{
		m_parent.nowWindow = euiMenu.eMENU.ACCOUNT;
		m_parent.Open();
	}
	// データ管理
	private void OnTouchData(GameObject obj)
	{
		ActiveOff();
		m_parent.nowWindow = euiMenu.eMENU.DATA;
		m_parent.Open();
	}
	// ヘルプ
	private void OnTouchHelp(GameObject obj)
	{
		ActiveOff();
		m_parent.nowWindow = euiMenu.eMENU.HELP;
		m_parent.Open();
	}
	// 運営からのお知らせ
	private void OnTouchInfomation(GameObject obj)
	{
		ActiveOff();
		m_parent.nowWindow = euiMenu.eMENU.INFOMATION;
		m_parent.Open();
	}
	// タイトルへ戻る
	private void OnTouchTitle(GameObject obj)
	{
		// Auto-close is off while the confirm dialog is up and turned back on in its callback; Yes
		// does an immediate soft reset, No just closes the dialog.
		Earth.Dialog.isCloseAuto = false;
		Earth.Dialog.Disp(
			"SYS_MENU_TITLE_TEXT",
			eMsgKind.NORMAL,
			"SYS_YES",
			eMsgKind.NORMAL,
			"SYS_NO",
			eMsgKind.NORMAL,
			(bool ok) => {
				Earth.Dialog.isCloseAuto = true;
				if(ok) EarthUtil.SoftResetImmediate();
				else Earth.Dialog.DispOff(null);
			}
		);
	}
}
