/*
 * Shows a confirmation popup for raising one of the player's map facilities by one grade, with the
 * cost item, the held and required amounts, and a confirm button that is enabled only when the
 * facility can pay. PreLoad registers the popup asset for loading, and Load checks that the
 * facility's kind exists before it starts loading and moves to SETUP. Setup waits until the loaded
 * object is set up and the instance data has finished loading, then fills the panel, wires the
 * buttons, plays the open animation and switches to UPDATE. The back button closes the popup and
 * ends the scene. Confirming closes the popup and, once closing finishes, starts the grade-up
 * coroutine on the euiMapObjGradeUp scene.
 */
using UnityEngine;
using System;
// 自分の施設のグレードアップ確認画面
public class euiMapObjGradeUpPopup : euiBaseCommon{
	/// <summary>
	/// This name is both the asset that gets loaded and the GameObject name that SetupObjectProc
	/// matches on, so the two must stay identical.
	/// </summary>
	const string AB_LIST_UI = "Speial_Product_Popup";
	/// <summary>
	/// This is the vertical step per grade in SetupGradePanel. For grade 3 the panel sits at y =
	/// -110 - 2*80 = -270.
	/// </summary>
	const int		GRADE_PANEL_HEIGHT = 80;

	// 施設データ
	public objMap		m_map;
	// UI
	GameObject			m_go_UI = null;

	// 初期化
	protected override void PreLoad() {
		Resources.EntryLoadObject(AB_LIST_UI, 40);
	}
	
	// 初期化
	protected override void Load() {

		// If the facility's kind is not in dbObjKind, Load returns before it starts any load or
		// changes State.
		objKind kind = SingletonMonoBehaviour<dbObjKind>.instance.Get( m_map.kind );
		if( kind == null ) {
			return;
		}
			

		// Starts the asynchronous load of the popup asset, then hands over to Setup by switching
		// State to SETUP.
		StartCoroutine( EntryObject( new BaseObject(), AB_LIST_UI ));
		State = BASE_UI_STATE.SETUP;
	}

	// 解放
	protected override void RemoveProc() {
	}

	// セットアップ
	protected override void Setup() {

		// オブジェクトが出揃ったか
		if( !IsCompleteSetupObject() ) {
			// An early return leaves State at SETUP, so nothing is built until the object has been
			// set up.
			return;
		}
		
		// データの出揃いを待つ
		if( !Instances.IsLoadCompleted() ) {
			// The panel reads grade, item and user data, so it also waits for the instance data to
			// finish loading.
			return;
		}
		
		// UI設定
		SetupUI();

		// ボタンイベントの登録
		SetupButtonEvent();

		// 開始
		UIDisp();
		
		// 完了
		State = BASE_UI_STATE.UPDATE;
	}

	// オブジェクトセットアップ	
	public override void SetupObjectProc( BaseObject base_obj ) {
		
		// The m_setup flag makes each BaseObject go through setup once. It is set even when the
		// name matches no case.
		if( base_obj.m_setup ) {
			return;
		}
		
		// Dispatches on the loaded GameObject's name, and only the AB_LIST_UI popup is handled.
		switch( base_obj.m_go.name ) {
		case AB_LIST_UI :
			SetupObjectProc_UI( base_obj );
			break;
		}

		base_obj.m_setup = true;
	}
	// UI開始
	public void UIDisp() {
		// Until SetupObjectProc_UI has stored the popup root, m_go_UI is null and this call does
		// nothing.
		if( m_go_UI == null ) {
			return;
		}
		m_go_UI.SetActive( true );


		uiUtil.PlayAnim( m_go_UI,"open" );
	}
	// UI終了開始
	public override void UIDispOff() {
		if( m_go_UI == null ) {
			return;
		}
		m_go_UI.SetActive( true );
		uiUtil.PlayAnim( m_go_UI,"close" );
	}
	// 更新
	protected override void UpdateProc() {

		if( IsPlay() ) {
		}


	}
	// バーの設定
	void SetupObjectProc_UI( BaseObject base_obj ) {
		// Stores the popup root that SetupUI, SetupButtonEvent, UIDisp and SetGradeInfo all work
		// on.
		m_go_UI = base_obj.m_go;
	}

	// UIセットアップ
	void SetupUI() {
		SetupWindow();

		// グレードデータ情報取得
		int grade = m_map.grade;
		string map_id = m_map.id;
		// Shows the next grade's data unless the current grade is already the limit, in which case
		// the current grade's data is shown. For example, a grade 2 facility below the limit looks
		// up grade 3.
		if(! SingletonMonoBehaviour<dbObjGrade>.instance.IsLimitGrade(map_id, grade) ){
			++grade;
		}
		entityObjGrade entityGrade = SingletonMonoBehaviour<dbObjGrade>.instance.Get( map_id, grade );
		
		// UIセットアップ
		SetupGradePanel(m_go_UI, m_go_UI.transform, entityGrade);
	}

	// 窓の設定
	void SetupWindow() {

	}

	// グレード窓の設定
	void SetupGradePanel(GameObject obj, Transform parent, entityObjGrade entity) {

		Transform trans_offset = parent.Find("Offset");
		uiUtil.SetParent( obj.transform, trans_offset );
		// Moves the panel down one GRADE_PANEL_HEIGHT per grade above 1. Grade 1 gives y = -110,
		// and grade 4 gives -110 - 3*80 = -350.
		Vector3 localPos = new Vector3(0, ((-110) - ((entity.grade - 1) * GRADE_PANEL_HEIGHT )), 0f);
		obj.transform.localPosition = localPos;



		// Runs first so that the time label and the msgMng parameters "item", "item2", "num2" and
		// "num" are in place before gradeup_info is set on the same label.
		SetGradeInfo(entity);
		// ラベル 演出説明＆所要時間
		uiUtil.SetLabelMsg(obj.transform, "Offset/Head_Offset/Ex_Label", entity.gradeup_info);

		// アニメ初期化
		uiUtil.InitAnim(obj.transform, new string[]{"open", "close", "idle_out" });

		// 画像
		string itemId = entity.itemId;
		int itemCnt = entity.itemCnt;
		Color itemCntColor = Color.white;
		bool itemAppeal = false;
		// A positive rareAppeal swaps in the rare item's id and count for both the icon and the
		// count label.
		if(0 < entity.rareAppeal) {
			// レアアイテムで演出
			itemId = entity.rareItemId;
			itemCnt = entity.rareItemCnt;
		}
		SetSprite(obj.transform, "Offset/Head_Offset/ItemIcon", itemId );

		// Sizes the count backing to the number of digits in itemCnt.
		SetSizeItemNumWindow(obj, "Offset/Head_Offset/Num_Offset/Num_Back", itemCnt, itemAppeal);
		// The "num" parameter is inserted just before each SYS_NUM_3 label. This pairs the item
		// count here, the held amount and the required gold each with its own label.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", itemCnt);
		uiUtil.SetLabelColor(obj.transform, "Offset/Head_Offset/Num_Offset/Num_Label", itemCntColor);
		uiUtil.SetLabelMsg(obj.transform, "Offset/Head_Offset/Num_Offset/Num_Label", "SYS_NUM_3");

		// 支払い条件が満たされているかで色を変える
		bool isEnable = m_map.CanPayCostGradeUp();
		Color statusColor = (isEnable ? Color.yellow : Color.red);
		uiUtil.SetLabelColor(obj.transform, "Offset/Popup01_Offset/Have_Info/Num_Label", statusColor);
		uiUtil.SetLabelColor(obj.transform, "Offset/Popup01_Offset/Have_Info/Static_Label", statusColor);
		uiUtil.SetLabelColor(obj.transform, "Offset/Popup01_Offset/Have_Info/Unit_Label", statusColor);
		// 所持数
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001"));
		uiUtil.SetLabelMsg(obj.transform, "Offset/Popup01_Offset/Have_Info/Num_Label", "SYS_NUM_3");
		// 必要数
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", entity.gold);
		uiUtil.SetLabelMsg(obj.transform, "Offset/Popup01_Offset/Need_Info/Num_Label", "SYS_NUM_3");

		// Message2 グレードアップまであと数分です。アイコン前後のテキスト
		Color conditionColor = (isEnable ? Color.white : Color.red);
		uiUtil.SetLabelColor(obj.transform, "Offset/Popup01_Offset/Popup_TrainFinish/label_Message2", conditionColor);
		uiUtil.SetLabelMsg(obj.transform, "Offset/Popup01_Offset/Popup_TrainFinish/label_Message2", (m_map.CanPayCostGradeUp() ? "SYS_OBJ_GRADE_UP_WARNING" : "SYS_SKL_SET_ERROR1"));

		// ボタンボード
		euiButton.SetSprite( obj.transform, "Offset/Popup01_Offset/Popup_TrainFinish/Button", euiButton.eType.Yellow , isEnable );

		m_offset.transform.localPosition = Vector3.zero;
		obj.transform.localPosition = new Vector3(0f,0f,0f);

	}

	// ボタンイベント設定
	void SetupButtonEvent() {
		// クローズボタン
		euiButton.AddTouchEvent( m_go_UI.transform, "Offset/Popup01_Offset/Button_Back", OnTouchClose );
		euiButton.SetBackButton( m_go_UI.transform, "Offset/Popup01_Offset/Button_Back" );
		// 訓練強化
		euiButton.AddTouchEvent( m_go_UI.transform, "Offset/Popup01_Offset/Popup_TrainFinish/Button", OnTouchGreadUp);
	}


	// クローズボタン
	void OnTouchClose( GameObject obj ) {
		// The callback must be set before UICloseStart so that EndScene runs once the close
		// finishes.
		m_cbUICloseFinish = delegate() {
			EndScene();
		};
		UICloseStart(false);
	}

	public override void OnFallThroughPress(bool isDown)
	{
	}
	
	// グレードアップボタン
	void OnTouchGreadUp( GameObject obj ) {
		// Touches are ignored when the cost can't be paid. The button sprite is already shown
		// disabled in that case.
		if( m_map.CanPayCostGradeUp() ) {
			// Defers the grade-up until the popup's close has completed, through cbCloseFinish.
			m_cbUICloseFinish = new cbUICloseFinish( cbCloseFinish );
			UICloseStart(false);
		}
	}

	// 画面終了通知
	void cbCloseFinish() {
		euiMapObjGradeUp map_grade = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjGradeUp>();
		if( map_grade != null ) {
			// The coroutine is kept on the grade-up scene's coroutineGreadUp field but is run by
			// this component. If that scene isn't found, nothing starts.
			map_grade.coroutineGreadUp = map_grade.StartGradeUp();
			StartCoroutine( map_grade.coroutineGreadUp );
		}
	}
	


	void SetGradeInfo(entityObjGrade entity )
	{
		if( entity == null ) {
			return;
		}

		// 所要時間設定
		TimeSpan grade_up_span		= new TimeSpan(0,0,entity.time);
		uiUtil.SetUILabelTimeSpan( m_go_UI.transform,"Offset/Head_Offset/Ex_Label", grade_up_span );
		
		// アイテムアイコン取得
		if(!String.IsNullOrEmpty(entity.itemId)){
			// 「アイテム」
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", entity.itemId);
		}
		// The rare item parameters are inserted only when a rare id is present and its count is
		// positive.
		if((!String.IsNullOrEmpty(entity.rareItemId)) && (0 < entity.rareItemCnt)){
			// 「アイテム」
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item2", entity.rareItemId);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2", entity.rareItemCnt);
		}
		// "num" always gets the normal item count, even when the rare item is shown.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", entity.itemCnt);

	}

	/// <summary>
	/// Sets the donation labels to white and the finished and locked labels to grey (0x70/255,
	/// about 0.44 per channel).
	/// </summary>
	void SetGoldColor(GameObject obj )
	{
		Color col;
		Color targetcol				= new Color( 0x70/255.0f, 0x70/255.0f, 0x70/255.0f );

		col			= Color.white;
		uiUtil.SetLabelColor( obj.transform,"Offset/Btn_DonationNum_Label",		col );
		uiUtil.SetLabelColor( obj.transform,"Offset/Btn_DonationUnit_Label",	col );
		
		col			= targetcol;
		uiUtil.SetLabelColor( obj.transform,"Offset/FinishedNum_Label",			col );
		uiUtil.SetLabelColor( obj.transform,"Offset/FinishedUnit_Label",		col );
		
		col			= targetcol;
		uiUtil.SetLabelColor( obj.transform,"Offset/LockedNum_Label",			col );
		uiUtil.SetLabelColor( obj.transform,"Offset/LockedUnit_Label",			col );
	}

	/// <summary>
	/// Picks a width from the digit count: 1 digit gives 132, 2 digits give 162, 3 digits give 192.
	/// For example, 45 has 45/100 = 0 and 45/10 = 4, so the width is 162. Counts above 999 leave
	/// the width unchanged, and counts of zero or below get 132.
	/// </summary>
	void SetSizeItemNumWindow( GameObject obj, string path, int num, bool change_col )
	{
		
		int[] width = { 132, 162, 192 };
		if(999 < num) {
			return; // 今回のケースでは、桁数増える事はないので、割愛
		}
		int w;
		if((num / 100) > 0) {
			w = width[2];
		} else if((num / 10) > 0) {
			w = width[1];
		} else {
			w = width[0];
		}
		EarthUISprite sprite = uiUtil.FindComponent<EarthUISprite>(obj.transform , path);
		if(sprite == null) {
			return;
		}
		sprite.width = w;
	}

}
