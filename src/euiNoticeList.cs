/*
 * Shows the notice list. It loads a panel prefab, a paging button prefab and category sprites,
 * then builds a scrolling list with one panel per entry in NoticeList. SceneMain loads,
 * initializes and sets isInit. SetVisible(true) starts DispWait, which waits for isInit, rebuilds
 * the panels and starts UpdateNoticePanel to fill them in. ChangeList filters the same panels by
 * tab, and touching a panel passes its notice to OnEndAction. Hiding stops both coroutines, and
 * Unload releases the sprites, panels and prefabs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;

/// <summary>
/// タイトル画面のお知らせ一覧画面
/// </summary>
public class euiNoticeList : euiScene {
	/// <summary>
	/// Loaded here only so it can be waited on and checked for errors; each panel loads its own
	/// copy of the same prefab.
	/// </summary>
	private nguiObject m_preLoadUi = null;					//! お知らせ一覧UI（仮）
	private nguiObject m_BtnUi = null;						//! ボタンUI

	private nguiListPanel m_listPanel = null;				//! ListPanel
	/// <summary>
	/// Keyed by infoId, which is also the panel GameObject's name that the touch handlers parse
	/// back; Dictionary.Add throws if infoList repeats an id.
	/// </summary>
	private Dictionary<int, NoticePanel> m_NoticeList = null;
	List<string> m_nguiSpriteList = new List<string>();		//! ロードしたスプライトのリスト
	/// <summary>
	/// Indexed by infoCategoryId - 1, so category ids 1 to 10 map to its ten entries in order.
	/// </summary>
	private string[] CategorySpr;							//! カテゴリーID用画像
	private string DefaultBanner = "Mail_Banner_List_000";	//! デフォルトバナー

	public commNoticeList NoticeList { get; set; }
	public System.Action<commNoticeInfo> OnEndAction = null;

	private Bounds PanelBounds = new Bounds(new Vector3(5,10), new Vector3(540,175));
	private Bounds ButtonBounds = new Bounds(new Vector3(0, 0), new Vector3(500,100));

	/// <summary>
	/// Kept so SetVisible(false) can stop them, and so showing the scene again does not start a
	/// second DispWait or UpdateNoticePanel.
	/// </summary>
	private System.Collections.IEnumerator m_DispWaitCor = null;
	private System.Collections.IEnumerator m_UpdateCor = null;

	/// <summary>
	/// 終了処理.<br />
	/// シーンを終了する際に実行される.
	/// </summary>
	protected override void FinalizeScene() {
		Unload();
	}
	//! メインルーチンコルーチン
	protected override IEnumerator SceneMain() {
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		isInit = false;
		
		// データ読み込み
		Load();
		// データ読み込み待ち
		if( !m_preLoadUi.isLoaded ) {
			// Both prefabs must finish loading before the error checks; if either one fails, the
			// scene ends without Init.
			yield return WaitLoadObject( m_preLoadUi );
		}
		if( !m_BtnUi.isLoaded ){
			yield return WaitLoadObject( m_BtnUi );
		}

		// エラー
		if( m_preLoadUi.isError ) {
			EndScene();
			yield break;
		}
		if( m_BtnUi.isError ){
			EndScene();
			yield break;
		}
		
		// 初期化
		Init();
		InitBtn();

		// 初期化完了
		isInit = true;
	}

	/// <summary>
	/// 表示切り替え.<br />
	/// シーンの表示制御を実装する必要がある.<br />
	/// <br />
	/// <param name="visible">表示したかどうか</param>
	/// <br />
	/// 特に何もしない場合は、<br />
	/// gameObject.SetActive( visible ); を実行する.
	/// </summary>
	protected override void SetVisible( bool visible ) {
		if( visible ) {
			ChangeLoadPriority( m_preLoadUi );
			ChangeLoadPriority( m_BtnUi );
			if( m_DispWaitCor == null) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			if( m_UpdateCor != null) {
				CoroutineMng.Stop( m_UpdateCor );
				m_UpdateCor = null;
			}
			if( m_DispWaitCor != null) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			if( m_listPanel != null) {
				m_listPanel.DispOff();
			}
		}
	}

	//! 表示待ち
	private IEnumerator DispWait() {
		// SetVisible can run before SceneMain finishes, so this polls each frame until Init and
		// InitBtn have created the list and the button.
		while( !isInit ) {
			yield return null;
		}
		if( m_listPanel != null) {
			m_listPanel.DispOff();
			// Each show tears down the previous panels and builds new ones from the current
			// NoticeList.
			DelListPanelAll();
			LoadPanelAndAddList();
			if( m_NoticeList != null && m_UpdateCor == null) {
				m_UpdateCor = UpdateNoticePanel();
				CoroutineMng.Start( m_UpdateCor );
			}
			// The paging button is added after the panels only when totalResults exceeds the
			// per-page limit from the variable table (default 10): 12 results show it, 10 do not.
			bool isadd = NoticeList.totalResults > SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("NOTICE_LIMIT_PER_PAGE", 10);
			uiUtil.SetActive( m_BtnUi, isadd );
			if( isadd ) {
				m_listPanel.Add( m_BtnUi.gameObject, ButtonBounds );
			}
			m_listPanel.Reposition();
			m_listPanel.Disp( false );
		}
		// Cleared so that the next SetVisible(true) can start a new DispWait.
		m_DispWaitCor = null;
	}
	
	/// <summary>
	/// アクティブ状態を返す<br />
	/// <br />
	/// <returns>アクティブなら true を返す</returns>
	/// </summary>
	public override bool IsActive() {
		if( m_listPanel == null) {
			return false;
		}
		if( m_listPanel.gameObject == null ) {
			return false;
		}
		return m_listPanel.gameObject.activeSelf;
	}
	
	//! データ読み込み
	private void Load() {
		if( m_preLoadUi == null ) {
			m_preLoadUi = LoadObject( "Notice_List_Ui_2" );
		}
		if( m_BtnUi == null ){
			m_BtnUi = LoadObject( "Notice_Button_UI" );
		}
		CategorySpr = new string[]{
			"tt_Notice_icon_important",
			"tt_Notice_icon_updata",
			"tt_Notice_icon_normal",
			"tt_Notice_icon_mainte",
			"tt_Notice_icon_normal",
			"tt_Notice_icon_canpaign",
			"tt_Notice_icon_Failure",
			"tt_Notice_icon_event",
			"tt_Notice_icon_notice",
			"tt_Notice_icon_normal"
		};
		for(int i = 0; i < CategorySpr.Length; i++){
			LoadSpriteAndAddList( CategorySpr[i] );
		}
		LoadSpriteAndAddList( DefaultBanner );
	}

	//! データ破棄
	private void Unload() {
		if( m_listPanel != null) {
			DelListPanelAll();
			m_listPanel.Unload();
			m_listPanel = null;
		}
		UnloadSprites( ref m_nguiSpriteList );
		DestroyObject( ref m_preLoadUi );
		DestroyObject( ref m_BtnUi );
	}

	//! フレームスプライトロード
	private void LoadSpriteAndAddList( string spritename ) {
		if( !string.IsNullOrEmpty( spritename ) ) {
			if( m_nguiSpriteList == null ) {
				m_nguiSpriteList = new List<string>();
			}
			
			// A name already in the list is not loaded again, and Unload releases every name in
			// the list.
			if( !m_nguiSpriteList.Contains( spritename ) ) {
				LoadSprite( spritename, 10 );
				m_nguiSpriteList.Add( spritename );
			}
		}
	}

	//! 初期化
	private void Init() {
		CreateList();
	}

	//! ボタンの初期化
	private void InitBtn(){
		// The button starts inactive; DispWait or ChangeList turns it on only when paging applies.
		// A nonzero NoticeOffset labels it SYS_NOTICE_NEW, and zero labels it SYS_NOTICE_OLD.
		m_BtnUi.Instantiate( gameObject );
		Transform buttonTrans = m_BtnUi.transform;
		uiUtil.SetActive( buttonTrans, false );
		buttonTrans.localPosition = new Vector3( 0, 0 );
		euiNotice scene = nguiMng.instance.GetScene<euiNotice>();
		if( scene != null ){
			euiButton.AddTouchEvent( buttonTrans, "Offset/Button_New", scene.OnTouchChangeNotice );
			if( scene.NoticeOffset != 0){
				uiUtil.SetLabelMsg( buttonTrans, "Offset/Button_New/Label", "SYS_NOTICE_NEW" );
			}else{
				uiUtil.SetLabelMsg( buttonTrans, "Offset/Button_New/Label", "SYS_NOTICE_OLD" );
			}
		}
	}

//**** NGUI生成

	//! リスト生成
	public void CreateList(){
		nguiListInfo info = new nguiListInfo();
		info.clipRange = new Vector4(  0, 15,  530, 715);
		info.softness = new Vector2( 0, 20);
		info.movement = eNguiListMovement.Vertical;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.addPos = eNguiListAddPos.BottomRight;
		info.sortByIndex = true;
		info.xNum = 1;
		info.fitItem = false;
		info.scrollBar = true;
		
		m_listPanel = Earth.ListUI.Create( "NoticeList", transform,  info );
		m_listPanel.colliderDepth = 0;
	}

	//! パネル生成、リスト追加
	private void LoadPanelAndAddList(){
		if( m_NoticeList == null ) {
			m_NoticeList = new Dictionary<int, NoticePanel>();
		}
		foreach( commNoticeInfo info in NoticeList.infoList ){
			// Each notice gets its own prefab instance, hidden together with its List_Frame until
			// UpdateNoticePanel activates and fills it.
			NoticePanel panel = new NoticePanel( LoadObject( "Notice_List_Ui_2" ), gameObject, info );
			uiUtil.SetActive( panel.nguiobj.transform, false);
			uiUtil.SetActive( panel.nguiobj.transform, "Offset/Panel_Set/List_Frame", false );
			// Keeps panel widgets at depth 1 or more, above the list collider depth of 0 set in
			// CreateList.
			uiUtil.SetDepthMin( panel.trans, m_listPanel.colliderDepth + 1);
			
			euiButton.AddTouchEvent( panel.trans, "Offset/Panel_Set", OnTouchDetailPanel );
			euiButton.AddTouchEvent( panel.trans, "Offset/Panel_Set/List_Button", OnTouchDetailButton );
			uiUtil.SetActive( panel.trans, "Offset/Panel_Set/List_Button", true );
			uiUtil.SetLabelMsg( panel.trans, "Offset/Panel_Set/List_Button/Btn Label", "SYS_DETAIL" );

			m_listPanel.Add( panel.nguiobj.gameObject, PanelBounds );
			m_NoticeList.Add(panel.info.infoId, panel);
		}
	}

	//! リストパネル削除
	private void DelListPanelAll(){
		if( m_NoticeList != null ) {
			foreach(NoticePanel panel in m_NoticeList.Values){
				// The frame's texture is destroyed explicitly before its panel object, because
				// DownLoadImage may have put a texture there for the notice.
				UITexture frame = uiUtil.FindComponent<UITexture>( panel.nguiobj.transform, "Offset/Panel_Set/List_Frame" );
				if( frame != null){
					SystemUtil.Destroy(frame.mainTexture, true);
					frame.mainTexture = null;
				}
				DestroyObject( ref panel.nguiobj );
			}
			m_NoticeList.Clear();
			m_NoticeList = null;
		}
		// Items are copied first because Remove changes m_listPanel.lists, which cannot be changed
		// while ForEach walks it.
		List<nguiListItem> delList = new List<nguiListItem>();
		m_listPanel.lists.ForEach( delegate( nguiListItem listItem ) {
			delList.Add( listItem );
		});
		delList.ForEach( delegate( nguiListItem listItem ) {
			m_listPanel.Remove( listItem );
			if( listItem.index != 1 ){
				Destroy( listItem.gameObject );
			}
		});
	}

	//! パネル更新
	private IEnumerator UpdateNoticePanel() {
		// Walks every panel once; it yields only after replacing a frame with the default banner,
		// waiting for the end of the frame before activating the new sprite.
		foreach(NoticePanel panel in m_NoticeList.Values){
			uiUtil.SetActive( panel.nguiobj, true );
			// Category id 3 uses CategorySpr[2] and the label key SYS_NOTICE_CATEGORY3.
			uiUtil.SetSprite( panel.trans, "Offset/Panel_Set/Info_Icon/Category_ Frame", CategorySpr[panel.info.infoCategoryId - 1] );
			uiUtil.SetLabelMsg( panel.trans, "Offset/Panel_Set/Info_Icon/Category_Label", "SYS_NOTICE_CATEGORY" + panel.info.infoCategoryId);
			// Only notices without an image show their title as a text label.
			if( string.IsNullOrEmpty(panel.info.infoImg)) {
				uiUtil.SetLabelMsg( panel.trans, "Offset/Panel_Set/txt_Label", panel.info.infoTitle );
				uiUtil.SetActive( panel.trans, "Offset/Panel_Set/txt_Label", true );
			}else{
				uiUtil.SetActive( panel.trans, "Offset/Panel_Set/txt_Label", false );
			}

			// Exactly one unit is shown: 2 days 5 hours shows 2 with SYS_DAYS_AGO, 3 hours 40
			// minutes shows 3 with SYS_HOURS_AGO, and anything under an hour shows minutes. The
			// number is inserted as "time" before the label key is set.
			DateTime start = DateTime.Parse( panel.info.startAt );
			DateTime now = EarthUtil.NowDateTime();
			TimeSpan span = now - start;
			if( span.Days > 0 ) {
				msgMng.instance.InsertMsg( "time",span.Days );
				uiUtil.SetLabelMsg( panel.trans, "Offset/Panel_Set/Info_Icon/num_Label",  "SYS_DAYS_AGO" );
			}else if( span.Hours > 0 ) {
				msgMng.instance.InsertMsg( "time",span.Hours );
				uiUtil.SetLabelMsg( panel.trans, "Offset/Panel_Set/Info_Icon/num_Label",  "SYS_HOURS_AGO");
			}else{
				msgMng.instance.InsertMsg( "time",span.Minutes );
				uiUtil.SetLabelMsg( panel.trans, "Offset/Panel_Set/Info_Icon/num_Label",  "SYS_MINUTES_AGO");
			}

			// The NEW icon shows while the notice id is absent from the session's newNotice keys;
			// UpdateInfoNew applies the same test later.
			uiUtil.SetActive( panel.trans, "Offset/Panel_Set/Info_Icon/Icon_New", SessionMng.instance.persistentData.newNotice.ContainsKey( panel.info.infoId.ToString() ) ? false : true );

			Transform listFrame = panel.nguiobj.transform.FindChild("Offset/Panel_Set/List_Frame");
			if( listFrame != null ) {
				UITexture tex = listFrame.GetComponent<UITexture>();
				if( tex != null ) {
					// Without an image, the UITexture frame is replaced by a default-banner sprite
					// that copies its transform, depth and size, and the old frame is destroyed.
					// With an image, the download coroutine fills the texture instead.
					if( string.IsNullOrEmpty( panel.info.infoImg ) ) {
						Sprite spr = uiUtil.GetSprite( DefaultBanner );
						EarthUISprite uiSpr = uiUtil.CreateSpriteObject( "List_Frame_2", listFrame.parent.gameObject, spr );
						Transform newListFrame = uiSpr.transform;
						newListFrame.localPosition = listFrame.localPosition;
						newListFrame.localRotation = listFrame.localRotation;
						newListFrame.localScale = listFrame.localScale;
						uiSpr.depth = tex.depth;

						uiUtil.SetSpriteSize( uiSpr, tex.width, tex.height );
						uiUtil.Destroy( listFrame );
						// リフレッシュ更新対策
						yield return new WaitForEndOfFrame();
						uiUtil.SetActive( newListFrame, true );

					}else{
						CoroutineMng.Start( Earth.NoticeUI.NoticePanel.DownLoadImage( listFrame, panel.info, tex ) );
					}
				}
			}
		}
	}

	//! NEWアイコンの更新
	public void UpdateInfoNew() {
		foreach(NoticePanel panel in m_NoticeList.Values){
			uiUtil.SetActive( panel.trans, "Offset/Panel_Set/Info_Icon/Icon_New", SessionMng.instance.persistentData.newNotice.ContainsKey( panel.info.infoId.ToString() ) ? false : true );
		}
	}

	//! ページ遷移
	public IEnumerator ChangeList( int type ){
		// Hides the list and lets a frame pass before the items are removed and added again.
		m_listPanel.DispOff();
		yield return new WaitForEndOfFrame();

		m_listPanel.RemoveAll();
		foreach(NoticePanel panel in m_NoticeList.Values){
			bool isAdd = false;
			// LIST adds every panel, EVENT adds categories 1, 2, 8 and 9, and OTHER adds
			// categories 3 to 7 and 10; any other value adds none. Panels that are left out stay
			// in m_NoticeList and are only deactivated.
			switch( (euiNotice.eNoticeTab)type ){
			case euiNotice.eNoticeTab.LIST:
				isAdd = true;
				break;
			case euiNotice.eNoticeTab.EVENT:
				if( panel.info.infoCategoryId == 1 ||
					panel.info.infoCategoryId == 2 ||
					panel.info.infoCategoryId == 8 ||
					panel.info.infoCategoryId == 9
					) {
					isAdd = true;
				}
				break;
			case euiNotice.eNoticeTab.OTHER:
				if( panel.info.infoCategoryId == 4  ||
					panel.info.infoCategoryId == 5  ||
					panel.info.infoCategoryId == 7  ||
					panel.info.infoCategoryId == 10 ||
					panel.info.infoCategoryId == 3  ||
					panel.info.infoCategoryId == 6
					) {
					isAdd = true;
				}
				break;
			}
			if( isAdd ) {
				m_listPanel.Add( panel.nguiobj.gameObject, PanelBounds );
				uiUtil.SetActive( panel.nguiobj, true );
			}else{
				uiUtil.SetActive( panel.nguiobj, false );
				
			}
		}
		// Only tab value 0 can show the paging button, using the same totalResults test as
		// DispWait.
		if(type == 0){
			bool isadd = NoticeList.totalResults > SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("NOTICE_LIMIT_PER_PAGE", 10);
			uiUtil.SetActive( m_BtnUi, isadd );
			if( isadd ) {
				m_listPanel.Add( m_BtnUi.gameObject, ButtonBounds );
			}
		}else{
			uiUtil.SetActive( m_BtnUi, false );
		}
		m_listPanel.Reposition();
		m_listPanel.Disp( false );
	}
	
//**** オリジナルタッチイベント

	//! 詳細画面オープン
	private void OnTouchDetailPanel( GameObject obj ) {
		// The panel root is named with infoId and sits two parents above the touched Panel_Set but
		// three above List_Button, so each handler climbs a different number of levels.
		int infoId = int.Parse( obj.transform.parent.parent.name );
		TouchDetail( infoId );
	}

	private void OnTouchDetailButton( GameObject obj ) {
		int infoId = int.Parse( obj.transform.parent.parent.parent.name );
		TouchDetail( infoId );
	}

	private void TouchDetail( int noticeId ){
		// Does nothing when no callback is set or the id is not in m_NoticeList.
		if( OnEndAction != null ) {
			NoticePanel panel = null;
			if( m_NoticeList.TryGetValue( noticeId, out panel ) ) {
				OnEndAction(panel.info);
			}
		}
	}

	private class NoticePanel{
		public nguiObject nguiobj;
		public Transform trans;
		public commNoticeInfo info = new commNoticeInfo();

		/// <summary>
		/// Instantiates the prefab under obj and renames the instance to infoId so that touches can
		/// be mapped back to this panel.
		/// </summary>
		public NoticePanel( nguiObject nguiobj, GameObject obj, commNoticeInfo info ){
			this.nguiobj = nguiobj;
			this.nguiobj.Instantiate( obj );
			this.trans = this.nguiobj.transform;
			this.trans.gameObject.name = info.infoId.ToString();
			this.info = info;
		}
	}
}
