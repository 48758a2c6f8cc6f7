/*
 * Builds a trade-point screen: loads a background prefab, a list-window prefab and a footer, and
 * starts child list and popup scenes hidden. SceneMain polls until the three loaded parts report
 * isLoaded, instantiates them into the BACK and TAB holders, and sets isInit. Visibility changes
 * go through one WaitVisible coroutine that waits on isInit, then opens the parts or ends the
 * scene. Sprites loaded through the helpers are tracked in m_spriteList so each loads once and all
 * unload at finalize, and the footer shows the held count of one item as the player's points.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
//---------------------------------------------------

public class euiTradePoint : euiBaseCommon {
	private nguiObject m_nguiBack;
	private nguiObject m_nguiTabWin;

	private euiItemListFotter m_footer;
	private euiTradePointList m_list;
	private euiTradePointPopup m_popup;

	private IEnumerator m_WaitVisibleCor = null;
	/// <summary>
	/// Tracks sprites loaded through LoadSpriteAddList; ResetSpriteLoad clears it and sets it to
	/// null at finalize.
	/// </summary>
	private List<string> m_spriteList = new List<string>();

	private euiTradePoint.BACK m_back = new euiTradePoint.BACK();	// バック部分
	private euiTradePoint.TAB m_tab = new euiTradePoint.TAB();		// List部分

//---------------------------------------------------

	private void LoadSpriteAddList(string sprite)
	{
		// Null names are ignored, and a name already listed is not loaded again, so repeated calls
		// cost one load.
		if (sprite == null) {
			return;
		}
		if (!m_spriteList.Contains(sprite)) {
			LoadSprite(sprite);
			m_spriteList.Add(sprite);
		}
	}

	private void UnloadSpriteRemoveList(string sprite)
	{
		// Only sprites that this class loaded and listed are unloaded.
		if (sprite == null) {
			return;
		}
		if (m_spriteList.Contains(sprite)) {
			UnloadSprite(sprite);
			m_spriteList.Remove(sprite);
		}
	}

	private void ResetSpriteLoad()
	{
		foreach (string _sprite in m_spriteList) {
			UnloadSprite(_sprite);
		}
		m_spriteList.Clear();
		m_spriteList = null;
	}

//---------------------------------------------------
	// 終了処理
	protected override void FinalizeScene()
	{
		// The visibility coroutine stops first so it cannot open or end the scene while parts are
		// being released.
		FinalizeCoroutineAll();
		UnloadObject(ref m_nguiBack);
		UnloadObject(ref m_nguiTabWin);

		if (m_footer != null) {
			m_footer.Unload();
			m_footer = null;
		}
		if (m_list != null) {
			m_list.EndScene();
			m_list = null;
		}
		if (m_popup != null) {
			m_popup.EndScene();
			m_popup = null;
		}

		// Sprites are unloaded after the child scenes end.
		ResetSpriteLoad();

		// 画面をフェードインさせておく
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this);
		// Unity destroys the object at the end of the frame, so the lines below still run.
		Destroy(this.gameObject);
		m_isPlay = false;

		//	DetailInfo戻るボタン制御用
		Earth.TopUI.Menu.Disp();
		Earth.TopUI.Status.Disp();

		// A full collection runs once every part has been released.
		SystemUtil.RunFullGC();
	}

	private void FinalizeCoroutineAll()
	{
		StopVisible();
	}

//---------------------------------------------------

	private void OnTouchEnd(GameObject obj)
	{
		// When a menu scene is returned, it is opened with animation off before this scene ends.
		euiBaseMenu _oMenu = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>();
		if (_oMenu != null) {
			_oMenu.SetAnim(false);
			_oMenu.UIOpenStart(false);
		}
		//終了シーン設定
		EndScene ();
	}

	private void LoadAll()
	{
		m_nguiBack = LoadObject("Alchemy_UI");
		m_nguiTabWin = LoadObject("Alchemy_Itemlist");

		m_footer = this.AddLayout<euiItemListFotter>(m_transform);
		// The prefab name has to be set before Load so the footer loads that prefab.
		m_footer.FooterPrefabName = "Alchemy_Footer9_UI";
		m_footer.Load();
		m_footer.ChangeLoadPriority(loadPriority);

		// List and popup start now but stay hidden; Open shows the list, and the popup appears
		// only through OnTouchIcon.
		m_list = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTradePointList>();
		m_list.m_euiParent = this;
		m_list.StartScene();
		m_list.DispOff();

		m_popup = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTradePointPopup>();
		m_popup.m_euiParent = this;
		m_popup.StartScene();
		m_popup.DispOff();
	}
	
	private void SetLoadPriority()
	{
		if (m_nguiBack != null) m_nguiBack.ChangeLoadPriority(loadPriority);
		if (m_nguiTabWin != null) m_nguiTabWin.ChangeLoadPriority(loadPriority);
		if (m_footer != null) m_footer.ChangeLoadPriority(loadPriority);
		if (m_list != null) m_list.SetLoadPriorityList(loadPriority);
	}
//---------------------------------------------------
	
	// 通常処理
	protected override IEnumerator SceneMain()
	{
		m_isPlay = true;
		// Finishing the closing UI ends this scene.
		m_cbUICloseFinish = new cbUICloseFinish(EndScene);

		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this);

		isInit = false;
		// Scale is applied before SetFullScreenSize, whose position uses the same screenScale.
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		SetFullScreenSize();
		LoadAll();			// 欠けている部品をロード
		SetLoadPriority();

		// Polls once per frame; m_list and m_popup are not waited on.
		while (!(m_nguiBack.isLoaded && m_nguiTabWin.isLoaded && m_footer.isLoaded) ) {
			yield return new WaitForEndOfFrame();
		}
		Init0();			// このクラスのデータを使用可能にする
		isInit = true;

		Disp();

		Earth.TopUI.Status.DispOff();

	}

	// 全画面サイズ調整
	private void SetFullScreenSize()
	{
		// For example, with a base height of 960 and a screen height of 1136, y becomes 1136 / 2 =
		// 568, used as is when scale exceeds 1, and 568 × 0.9 = 511.2 at a scale of 0.9.
		Vector2 _screenOffset = new Vector2(uiUtil.screenBaseWidth, uiUtil.screenBaseHeight); // 画面中心
		if (_screenOffset.y < euiLayoutBase.screenHeight) {
			_screenOffset.y = euiLayoutBase.screenHeight;
		}
		_screenOffset.y = _screenOffset.y/2f; //縦は半分

		// 位置補正
		if (euiLayoutBase.screenScale > 1f) {
			transform.localPosition = new Vector3(0, _screenOffset.y);
		} else {
			transform.localPosition = new Vector3(0, _screenOffset.y * euiLayoutBase.screenScale);
		}
	}

	//---------------------------------------------------

	private void Init0()
	{
		GetObjectPartsBack();
		GetObjectPartsTabWin();
	}
	
	// BackとTitleをメンバ変数に代入する
	private void GetObjectPartsBack()
	{
		m_back = new euiTradePoint.BACK();
		// The copy is parented under this transform and the loaded source is hidden.
		m_back.obj = m_nguiBack.Instantiate(transform);
		uiUtil.SetActive(m_nguiBack, false);
		m_back.labelTitle							= euiLayoutBase.FindComponent<EarthUILabel>(m_back.obj.transform, "Alchemy_UI_Offset/Title_Obj/Title_Label");
		m_back.labelMsg								= euiLayoutBase.FindComponent<EarthUILabel>(m_back.obj.transform, "Alchemy_UI_Offset/Info_Label");
		m_back.spr									= euiLayoutBase.FindComponent<EarthUISprite>(m_back.obj.transform, "Alchemy_UI_Offset/Background");

		LoadSpriteAddList("kn_shop_menu_icon_starcoin");
		uiUtil.SetSprite(m_back.obj.transform, "Alchemy_UI_Offset/Title_Obj/Shopicon", "kn_shop_menu_icon_starcoin");

		uiUtil.SetLabelMsg(m_back.labelTitle,		"SYS_TRADE_TITLE1");
	}

	// Tab下のWindow部分
	private void GetObjectPartsTabWin()
	{
		m_tab = new euiTradePoint.TAB();
		m_tab.obj = m_nguiTabWin.Instantiate(transform);
		uiUtil.SetActive(m_nguiTabWin, false);
		// objNone, objEquip and Weapon_Obj are looked up under m_nguiTabWin's transform, not under
		// m_tab.obj.
		m_tab.objNone = uiUtil.FindGameObject(m_nguiTabWin.transform, "Nonetab_Offset");
		m_tab.objEquip = uiUtil.FindGameObject(m_nguiTabWin.transform, "Tab_Offset");

		Transform _oTab = m_nguiTabWin.transform.Find("Tab_Offset/Weapon_Obj");
		uiUtil.SetActive(_oTab, true);
	}

	protected override void SetVisible(bool visible)
	{
		// Only a real change starts the coroutine; setting the same value again does nothing.
		if (m_visible != visible) {
			m_visible = visible;
			StartVisible();
		}
	}

	public override bool IsActive()
	{
		return gameObject.activeSelf;
	}

	private void StartVisible()
	{
		// Only one run at a time; a pending run reads m_visible only after isInit, so a change
		// made while it waits is still honoured.
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	private void StopVisible()
	{
		if (m_WaitVisibleCor != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	private IEnumerator WaitVisible()
	{
		// Waits for SceneMain to set isInit once the parts are loaded.
		while (!isInit) {
			yield return new WaitForEndOfFrame();
		}

		if (m_visible) {
			Open();
		} else {
			Close();
		}

		// Cleared so that the next change through SetVisible can start a new run.
		m_WaitVisibleCor = null;

		yield break;
	}

	/// <summary>
	/// Hiding ends the whole scene rather than just hiding its parts.
	/// </summary>
	private void Close()
	{
		EndScene();
	}

	void OnEndWinAnim(GameObject obj, string tag)
	{
		// Colliders are enabled only when the open animation finishes; other tags are ignored.
		if (tag == "open")
		{
			SetEnabledColliders(true);
		}
	}

	private void Open()
	{
		uiUtil.SetActive(m_nguiBack, true);
		uiUtil.SetActive(m_nguiTabWin, true);
		m_footer.Disp();
		m_list.Disp();

		euiBuildupUtil.SetupObjDisp(m_footer.Trans, null, m_nguiBack.transform, euiBuildupUtil.eSCENE_MODE.TRADE_POINT);
		// Shows the no-tab layout and hides the tabbed one.
		uiUtil.SetActive(m_tab.objEquip, false);
		uiUtil.SetActive(m_tab.objNone, true);
		euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.TRADE_POINT, m_nguiTabWin.transform);
		uiUtil.SetLabelMsg(m_back.labelMsg, "SYS_TRADE_MSG1");

		// The footer's back button goes to OnTouchEnd, which reopens the menu before ending.
		m_footer.m_cbBack = new EarthUIButton.TouchAction(OnTouchEnd);

		UpdateFotter();
	}

	public void UpdateFotter()
	{
		// フッターの所持ポイントの更新用
		EarthUISprite _oGold = euiLayoutBase.FindComponent<EarthUISprite>(m_footer.trans, "Alchemy_Footer9_UI/Alchemy_Footer_Offset/Have_Info");
		// Fixed sizes and positions reshape the footer's info area; each label is skipped when not
		// found, while _oGold is used without a check.
		_oGold.SetDimensions(540, 88);
		EarthUILabel _oHave = euiLayoutBase.FindComponent<EarthUILabel>(m_footer.trans, "Alchemy_Footer9_UI/Alchemy_Footer_Offset/Have_Info/Static_Label");
		if (_oHave != null) {
			_oHave.transform.localPosition = new Vector3(20,12);
			_oHave.SetDimensions(110, 16);
			uiUtil.SetLabelMsg(_oHave, "SYS_TRADE_MYPOINT");
		}
		EarthUILabel _oValue = euiLayoutBase.FindComponent<EarthUILabel>(m_footer.trans, "Alchemy_Footer9_UI/Alchemy_Footer_Offset/Have_Info/Have_Label");
		if (_oValue != null) {
			_oValue.transform.localPosition = new Vector3(500,16);
			_oValue.SetDimensions(138, 28);
			// For example, a count of 250 shows as the number 250 followed by the unit text looked
			// up for the same item.
			int _v = dbUser.instance.CountItem("ITMG0009");
			uiUtil.SetLabelNum(_oValue, _v);
			_oValue.text += msgMng.instance.GetMsg(Earth.Item.GetUnitMsgID("ITMG0009"));
		}
	}

	public void OnTouchIcon(entityTradeMast ent)
	{
		// The entry is stored in m_data before Disp so the popup shows this entry.
		m_popup.m_data = ent;
		m_popup.Disp();
	}

	//---------------------------------------------------
	
	// Backボタン関係クラス
	private class BACK {
		public GameObject obj;					// 親object[.Back]
		public EarthUILabel labelTitle;					// タイトルラベル
		public EarthUILabel labelMsg;						// 説明ラベル
		public EarthUISprite						spr;							// 背景スプライト
	}

	// Listタブ関係クラス
	private class TAB {
		public GameObject obj;				// 親object[.Tab_Win_Offset]
		public GameObject objNone;			// なし object[Nonetab_Offset]
		public GameObject objEquip;			// 追加 object[Tab_Offset]
	}
}
