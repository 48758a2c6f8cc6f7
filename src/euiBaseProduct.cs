/*
 * Drives the production panel of one plant, with a queue of up to five slots, a button that
 * unlocks the next slot and a button that finishes the head item at once. GetProductData builds
 * the slot list from the plant records, then constructs the two button helpers over that same
 * list, and Setup must follow to apply visibility and hook touch events. Property setters only
 * raise bits in an updateFlag, and LateUpdate applies the pending changes to the UI objects once
 * per frame. The head slot's countdown runs through a repeating UpdateTime call, which completes
 * due items and shifts the queue forward.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ベースの製造ビュー
/// </summary>
public class euiBaseProduct: MonoBehaviour
{
	// クラス
	private class updateFlag
	{
		// メンバ変数
		private int m_flag;	// 更新フラグ

		// 列挙型
		public enum UPDATE
		{
			/// <summary>
			/// Each value is a bit position in m_flag, so SETUP is bit 0 and ENTRY_TIME bit 7;
			/// values must stay below 32 to fit the int mask.
			/// </summary>
			SETUP = 0,	// 初期設定
			CONDITION,	// 活動状態

			ENABLE,		// 有効フラグ
			USENUM,		// 消費数
			FIT,		// フィッティングオブジェクト

			NAME,		// 名前ラベル
			TIME,		// 時間ラベル
			ENTRY_TIME,	// 時間表示更新開始時に行う処理
		};

		// コンストラクタ
		public updateFlag()
		{
			ResetFlag();
		}

		// フラグが更新中かどうか
		public bool isUpdate()
		{
			// True while any bit is pending, which lets Update skip all per-flag checks in the
			// common idle case.
			return (m_flag != 0) ? true : false;
		}
		// フラグの有効化
		public void EnableFlag( UPDATE no )
		{
			// Example: EnableFlag(TIME) ORs in 1 << 6 = 0x40; raising a bit that is already set
			// changes nothing, so repeated setter calls collapse into one UI update.
			m_flag |= (0x1 << ((int)no));
		}
		// フラグの無効化
		public void DisableFlag( UPDATE no )
		{
			m_flag &= ~(0x1 << ((int)no));
		}
		// フラグの確認
		public bool CheckFlag( UPDATE no )
		{
			return ((m_flag & (0x1 << ((int)no))) != 0) ? true : false;
		}

		// フラグのリセット
		public void ResetFlag()
		{
			m_flag = 0;
		}
	} // class updateFlag

	/// <summary>
	/// One queue position in the panel, holding its recipe, completion time and UI object; setters
	/// raise flags and Update later pushes those changes into the UI.
	/// </summary>
	public class productSlot
	{
		// クラス変数
		private updateFlag m_update;

		// メンバ変数
		private int m_slot_no;	// スロット番号
		private bool m_enable;	// 有効フラグ
		/// <summary>
		/// Derived only inside the Recipe setter, so it always equals Recipe != null.
		/// </summary>
		private bool m_is_reserve;	// 予約フラグ
		private entityRecipe m_recipe;	// レシピ
		private System.TimeSpan m_product_time;	// 生産時間
		private System.DateTime m_estimated_time;	// 生産完了予定時間
		private GameObject m_go;	// オブジェクト
		private GameObject m_go_remain;	// 残り時間の背景オブジェクト
		/// <summary>
		/// Marks a slot that AddReserve may fill; GetEmptySlot skips slots with this set.
		/// </summary>
		private bool m_advanceReserve = false;		// 予約済みかどうか(製作中)

		// コンストラクタ
		public productSlot( int _slot_no, bool _enable, entityRecipe _recipe, GameObject _root_obj, System.DateTime _comp_time )
		{
			// Created before the null check so Update and EntryTimeUpdate still work on a slot
			// built without a root object.
			m_update = new updateFlag();

			if( _root_obj == null ){
				return;
			}

			m_slot_no = _slot_no;
			SetEstinatedTime( _comp_time );	//生産完了予定時刻の設定
			// Goes through the property setters, so CONDITION, ENABLE, NAME, TIME and ENTRY_TIME
			// are all pending and the first Update draws the whole slot.
			Refresh( _enable, _recipe );	//予約されている生産物の名前、時間等の再設定

			//パスの作成
			string obj_path = SlotObjPath( m_slot_no );
			// The path is resolved under the root; if nothing matches, m_go stays null and the
			// UI-writing methods that test it do nothing.
			Transform trans = _root_obj.transform.FindChild( obj_path );
			if( trans != null ){
				m_go = trans.gameObject;
			}
		}

		// 即時着工予約更新フラグ
		public bool AdvanceReserve {
			set {
				m_advanceReserve = value;
			}
			get {
				return m_advanceReserve;
			}
		}

		// スロット番号プロパティ
		public int SlotNo{
			get { return m_slot_no; }
		}

		// 活動状態プロパティ
		public bool Enable{
			get { return m_enable; }
			set {
				m_enable = value;
				m_update.EnableFlag( updateFlag.UPDATE.ENABLE );	// 更新
			}
		}

		// 予約状態プロパティ
		public bool Reserve{
			get { return m_is_reserve; }
		}

		//スロットゲームオブジェクト
		public GameObject SlotGameObject{
			get{ return m_go; }
		}
		//残り時間のゲームオブジェクト
		public GameObject RemainGameObject{
			get {
				if( m_go_remain == null ){
					// Looked up once among the siblings of the slot object and cached; a missing
					// child leaves the cache null and the search repeats on the next access.
					Transform trans = m_go.transform.parent.FindChild( "Baloon_Pro_Remain" );
					if (trans != null) {
						m_go_remain = trans.gameObject;
					}
				}
				return m_go_remain;
			}
		}

		// 生産時間プロパティ
		public System.TimeSpan ProductTime {
			get { return m_product_time; }
			set {
				m_product_time = value;
				m_update.EnableFlag( updateFlag.UPDATE.TIME );	// 更新
			}
		}

		// 予約レシピプロパティ
		public entityRecipe Recipe {
			get {
				return m_recipe;
			}
			set {
				m_recipe = value;

				m_is_reserve = ( m_recipe == null ) ? false : true;

				m_update.EnableFlag( updateFlag.UPDATE.CONDITION );	// 更新
				m_update.EnableFlag( updateFlag.UPDATE.NAME );		// 更新
				m_update.EnableFlag( updateFlag.UPDATE.TIME );		// 更新
				// ENTRY_TIME tells LateUpdate to start the countdown; it survives only until the
				// next Update clears it.
				m_update.EnableFlag( updateFlag.UPDATE.ENTRY_TIME );// 更新
			}
		}

		// 生産完了予定時刻
		public System.DateTime EstinatedTime {
			get{ return m_estimated_time; }
			set{ m_estimated_time = value; }
		}

		// 生産時間のエントリー状態
		public bool EntryTimeUpdate()
		{
			// Only the head slot runs a countdown, so reservations in later slots never start the
			// timer.
			if( m_update.CheckFlag(updateFlag.UPDATE.ENTRY_TIME) && this.SlotNo == 0 ){
				return true;
			}
			return false;
		}

		// 完了予定時刻設定(基準時刻+経過時刻)
		public void SetEstinatedTime( System.DateTime baseTime, System.TimeSpan elapsedTime )
		{
			// Example: base 10:00 and elapsed 30 minutes give a completion time of 10:30.
			this.EstinatedTime = baseTime + elapsedTime;
		}

		// 完了予定時刻設定(設定時刻を完了予定とする)
		public void SetEstinatedTime( System.DateTime _time )
		{
			this.EstinatedTime = _time;
		}

		// 更新
		public void Update()
		{
			// Flags are applied in a fixed order: activity, then enabled look, then name, then
			// time, each bit cleared right after its step runs.
			if( m_update.isUpdate() )
			{
				// 状態更新
				if( m_update.CheckFlag( updateFlag.UPDATE.SETUP ) )
				{
					m_update.DisableFlag( updateFlag.UPDATE.SETUP );
				}
				// 稼働状態更新
				if( m_update.CheckFlag( updateFlag.UPDATE.CONDITION ) )
				{
					// スロットの稼働状態設定
					SetCondition();
					m_update.DisableFlag( updateFlag.UPDATE.CONDITION );
				}
				// 有効状態更新
				if( m_update.CheckFlag( updateFlag.UPDATE.ENABLE ) )
				{
					// スロットの有効状態設定
					SetEnalbe();
					m_update.DisableFlag( updateFlag.UPDATE.ENABLE );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.NAME ) ) {
					// 名前の設定
					SetName();
					m_update.DisableFlag( updateFlag.UPDATE.NAME );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.TIME ) ) {
					// 時間の設定
					SetTime();
					m_update.DisableFlag( updateFlag.UPDATE.TIME );
				}
				// エントリーのクリア(初回更新時のエントリー処理を実行するため)
				if( m_update.CheckFlag( updateFlag.UPDATE.ENTRY_TIME ) )
				{
					// Cleared without any action here; LateUpdate must read it through
					// EntryTimeUpdate before this Update runs.
					m_update.DisableFlag( updateFlag.UPDATE.ENTRY_TIME );
				}
			}
		}

		// スロットオブジェクトのパスを返す
		public static string SlotObjPath( int slot_no )
		{
			// Slot 0 maps to "Product_Offset/Btn_Item"; slot 2 maps to
			// "Product_Offset/Btn_Item_Reserve2".
			string ret = SLOT_BTN_PATH;
			if( slot_no > 0 )
			{
				ret = SLOT_BTN_RESERVE + slot_no.ToString();
			}
			return ret;
		}

		// 拡張スロットを使用するのに必要な数を測定
		public static int GetExSlotUseNum( int now_slot_num, int base_slot_num, int plant_slot_no )
		{
			if( base_slot_num < 1 ){
				return 0;
			}
			int ret = 0;
			if( now_slot_num < base_slot_num ) {
				return 0;	// WARNING
			}
			// Example: now_slot_num 3 with base_slot_num 2 gives index 0, the cost entry for the
			// first unlock beyond the base count.
			int expansion_num = now_slot_num - base_slot_num - 1;	//開く予定のスロットは拡張済みスロットの最後の加算しない
			// Indexes at or above the expand maximum cost 0.
			if( GAMEDEFINE.PLNAT_EXPAND_MAX > expansion_num ){
				ret = dbPlantUser.instance.GetExpandGold( plant_slot_no, expansion_num );
			}
			return ret;
		}

		// 稼働状態設定
		public void SetCondition()
		{
			m_go.SetActive( Enable );
		}
		// 有効状態設定
		public void SetEnalbe()
		{
			if( m_go != null ){
				if (Reserve) {
					//アイコン
					Transform trans = m_go.transform.FindChild(SLOT_ITEM_ICON);
					if (trans != null) {
						euiBase scene = nguiMng.instance.GetScene<euiBase>();
						// The icon is set only when its sprite is already loaded; otherwise the
						// previous sprite stays.
						if (scene != null && scene.IsLoadedIconSprite(Recipe.ProductItemId)) {
							scene.SetSprite(trans, Recipe.ProductItemId);
						}
					}
				}
				// All children of the slot follow the reservation state, so an empty slot shows
				// only its own root object.
				foreach( Transform child in m_go.transform )
				{
					child.gameObject.SetActive( Reserve );
				}
			}
		}

		//生産製品名の設定
		public void SetName()
		{
			// Name and time labels belong to the head slot only; later slots show just their icon.
			if( m_go != null && m_slot_no == 0 && Recipe != null ){	//生産時間(先頭のみ)
				uiUtil.SetLabelMsg( m_go.transform, SLOT_ITEM_NAME, Recipe.ProductItemId );
			}
		}
		//生産時間の設定
		public void SetTime()
		{
			if( m_go != null && m_slot_no == 0 && Recipe != null ){
				uiUtil.SetUILabelTimeSpan( m_go.transform.parent, PRODUCT_TIME, ProductTime );
				// The label depth is forced to 44 after each write.
				uiUtil.SetDepth( m_go.transform.parent, PRODUCT_TIME, 44 );	//必要な深さへ手動で調整

				GameObject remain_parent = RemainGameObject;
				if( remain_parent != null ){
					EarthUIAnimator anime = remain_parent.GetComponent<EarthUIAnimator>();
					// "open" is played only when the animator's current tag is not already "open",
					// so repeated time updates do not restart the animation.
					if (anime != null && anime.tagNow.CompareTo("open") != 0 ) {
						uiUtil.PlayAnim( remain_parent, "open" );
					}
				}
			}
		}

		// 再登録
		public void Refresh( bool _enable, entityRecipe _recipe )
		{
			// Reassigning the same values still raises the flags, which forces a full redraw on
			// the next Update.
			Enable = _enable;
			Recipe = _recipe;
			m_update.EnableFlag( updateFlag.UPDATE.NAME );	// 更新
		}
	} // class prodctSlot

	//***** 拡張スロット管理クラス
	public class btnExSlot
	{
		// メンバ変数
		private updateFlag m_update = new updateFlag();	// 更新管理
		private bool m_enable;	// 活動状態
		private int m_use_num;	// 消費数
		private GameObject m_fit;	// 拡張ボタンの外見フィット用オブジェクト
		private int m_base_slot_num;//拡張前の最大数
		private GameObject m_go;	// オブジェクト
		private int m_plant_slot_no;
		private GameObject m_root_obj;	//生産物のルートオブジェクト
		private List<productSlot> m_slot_list;	//スロット管理

		// コンストラクタ
		public btnExSlot( GameObject _root_obj, List<productSlot> slot_list, int _base_slot_num, int _plant_slot_no )
		{
			// The list is the caller's own instance, not a copy, so changes to it here are seen by
			// the panel.
			m_root_obj = _root_obj;
			m_slot_list = slot_list;
			m_base_slot_num = _base_slot_num;
			m_plant_slot_no = _plant_slot_no;
			Refresh();
		}

		// 活動状態プロパティ
		public bool Enable{
			get { return m_enable; }
			set {
				m_enable = value;
				m_update.EnableFlag( updateFlag.UPDATE.ENABLE );	// 更新
			}
		}
		// 消費数プロパティ
		public int UseNum{
			get { return m_use_num; }
			set {
				m_use_num = value;
				m_update.EnableFlag( updateFlag.UPDATE.USENUM );	// 更新
			}
		}
		// 拡張ボタンの外見フィット用オブジェクトプロパティ
		public GameObject Fit{
			get { return m_fit; }
			set {
				m_fit = value;
				m_update.EnableFlag( updateFlag.UPDATE.FIT );		// 更新
			}
		}

		// 更新
		public void Update()
		{
			if( m_update.isUpdate() )
			{
				// 初期設定更新
				if( m_update.CheckFlag( updateFlag.UPDATE.SETUP ) )
				{
					m_update.DisableFlag( updateFlag.UPDATE.SETUP );
				}
				// フィット更新
				if( m_update.CheckFlag( updateFlag.UPDATE.FIT ) )
				{
					SetFit();
					m_update.DisableFlag( updateFlag.UPDATE.FIT );
				}
				// 消費数更新
				if( m_update.CheckFlag( updateFlag.UPDATE.USENUM ) )
				{
					SetUseNum();
					m_update.DisableFlag( updateFlag.UPDATE.USENUM );
				}
				// 有効状態更新
				if( m_update.CheckFlag( updateFlag.UPDATE.ENABLE ) )
				{
					// スロットの有効状態設定
					SetEnalbe();
					m_update.DisableFlag( updateFlag.UPDATE.ENABLE );
				}
			}
		}

		// データの破棄
		public void DestroyData()
		{
			//ゲームオブジェクトは親が破棄するので管理されていれば削除する必要は無い
			if( m_slot_list != null ){
				// Clearing empties the panel's slot list too, because both hold the same list.
				m_slot_list.Clear();
				m_slot_list = null;
			}
		}

		// 再登録
		public void Refresh()
		{
			if( m_slot_list == null ){
				return;
			}

			//拡張スロットの表示設定
			Transform btn_parent = m_root_obj.transform.FindChild( SLOT_EX_BTN_PATH );
			if( btn_parent != null ){
				m_go = btn_parent.gameObject;
				uiUtil.SetActive( m_go.transform, "Btn_Plus", true );
			}
			//拡張スロットボタンの位置・表示設定
			bool is_expansionable = false;
			int enable_count = 0;
			Transform cfit = null;
			// Counts enabled slots up to the first disabled one; cfit then points at that disabled
			// slot, where the plus button is placed. Example: enabled, enabled, disabled gives
			// enable_count 2 and cfit at slot 2.
			foreach( productSlot slot in m_slot_list ){
				cfit = slot.SlotGameObject.transform;
				if( !slot.Enable ){
					is_expansionable = true;
					break;
				}
				enable_count ++;
			}
			this.UseNum = productSlot.GetExSlotUseNum( enable_count, m_base_slot_num, m_plant_slot_no );
			this.Enable = is_expansionable;
			// With no disabled slot the button is hidden and Fit keeps its previous object.
			if( cfit != null && this.Enable == true ){
				this.Fit = cfit.gameObject;
			}
			
		}
		// フィット設定
		public void SetFit()
		{
			if( m_go == null || Fit == null ){
				return;
			}

			Transform fit_transform = Fit.transform;
			Transform my_trans = m_go.transform;
			// Copying local values works because the button and the slot objects sit under the
			// same Product_Offset parent.
			my_trans.localPosition = fit_transform.localPosition;
			my_trans.localRotation = fit_transform.localRotation;
			my_trans.localScale = fit_transform.localScale;
		}
		 // 有効状態設定
		public void SetEnalbe()
		{
			if( m_go == null ){
				return;
			}
			m_go.SetActive( Enable );
		}
		// 消費数設定
		public void SetUseNum()
		{
			if( m_go == null ){
				return;
			}
			uiUtil.SetLabelText( m_go.transform, USE_EX_SLOT, UseNum.ToString() );
		}
	} // class btnExSlot


	//***** 即製作処理ボタン管理クラス
	public class btnSpeedUp
	{
		// メンバ変数
		private updateFlag m_update = new updateFlag();	// 更新管理
		private bool m_enable;	// 活動状態
		private int m_use_num;	// 消費数
		private GameObject m_go;	// オブジェクト


		// コンストラクタ
		public btnSpeedUp( GameObject _root_obj, List<productSlot> slot_list )
		{
			// A null list leaves the button unresolved, so its UI methods do nothing.
			if( slot_list == null ){
				return;
			}

			Transform trans = _root_obj.transform.FindChild( BTN_SPEEDUP );
			if( trans != null ){
				m_go = trans.gameObject;
			}

			Refresh( slot_list );
		}

		// 活動状態プロパティ
		public bool Enable{
			get { return m_enable; }
			set {
				m_enable = value;
				m_update.EnableFlag( updateFlag.UPDATE.ENABLE );	// 更新
			}
		}

		// 消費数プロパティ
		public int UseNum{
			get { return m_use_num; }
			set {
				m_use_num = value;
				m_update.EnableFlag( updateFlag.UPDATE.USENUM );	// 更新
			}
		}

		// 更新
		public void Update()
		{
			if( m_update.isUpdate() )
			{
				// 初期設定更新
				if( m_update.CheckFlag( updateFlag.UPDATE.SETUP ) )
				{
					m_update.DisableFlag( updateFlag.UPDATE.SETUP );
				}
				// 消費数更新
				if( m_update.CheckFlag( updateFlag.UPDATE.USENUM ) )
				{
					SetUseNum();
					m_update.DisableFlag( updateFlag.UPDATE.USENUM );
				}
				// 有効状態更新
				if( m_update.CheckFlag( updateFlag.UPDATE.ENABLE ) )
				{
					// スロットの有効状態設定
					SetEnalbe();
					m_update.DisableFlag( updateFlag.UPDATE.ENABLE );
				}
			}
		}

		// データの破棄
		public void DestroyData()
		{
			m_update = null;
			m_go = null;
		}

		// 有効状態設定
		public void SetEnalbe()
		{
			if( m_go != null ){
				m_go.SetActive( Enable );
			}
		}
		// 再登録
		public void Refresh( List<productSlot> slot_list )
		{
			//有効・無効の決定
			bool is_expantionable = false;
			foreach( productSlot slot in slot_list ){
				// The button is offered only when the head slot is enabled and has a reservation.
				if (slot.Enable && slot.Reserve && slot.SlotNo == 0) {
					is_expantionable = true;
				}
			}

			//予約時間分の加算時刻時検索
			UseNum = ( slot_list.Count > 0 ) ? GetGoldNumTimeCrunchCurrentSlot( slot_list[0].EstinatedTime ) : 0;
			this.Enable = is_expantionable;
		}
		// 消費数設定
		public void SetUseNum()
		{
			if( m_go == null ){
				return;
			}
			uiUtil.SetLabelText( m_go.transform, BTN_SPEEDUP_NUM, UseNum.ToString() );
		}
	} // class btnSpeedUp


	//***** 定数
	private const string SLOT_BTN_PATH = "Product_Offset/Btn_Item";						// ボタンのパス(先頭)
	private const string SLOT_BTN_RESERVE = "Product_Offset/Btn_Item_Reserve";			// ボタンのパス(残り)
	private const string SLOT_ITEM_ICON = "Icon_Item";									// アイテム:アイコン
	private const string SLOT_EX_BTN_PATH = "Product_Offset/Btn_Reserve_Plus";			// 拡張スロットボタン
	private const string SLOT_EX_BTN_PATH_COL = "Product_Offset/Btn_Reserve_Plus/Btn_Plus";	// 拡張スロットボタン(タッチ判定)
	private const string BTN_SPEEDUP = "Product_Offset/Btn_Gem_Plus";					// _スピードアップ
	private const string USE_EX_SLOT = "Btn_Plus/Num Label";							// 拡張スロット消費数ラベル
	private const string SLOT_ITEM_NAME = "Name_Label";									// アイテム
	private const string PRODUCT_TIME = "Baloon_Pro_Remain/Offset/Baloon/Time Label";	// スロット:製造時間
	private const string BTN_SPEEDUP_NUM = "Num Label";

	// クラス変数
	protected euiBase m_euiBase;

	// メンバ変数
	private List<productSlot> m_slot_list;	// スロット管理クラス
	private btnExSlot m_ex_slot_btn;	// 拡張スロットボタン管理クラス
	private btnSpeedUp m_speed_up_btn;	// 即製作処理ボタン管理クラス
	private bool m_empty_slot_exists;	// 空きスロットが存在するかどうか
	private bool m_request_update;	// 更新リクエストフラグ
	private bool m_isSetupComplete = false;	// セットアップが完了したらtrue, 初期化時はfalse
	private int m_plant_slot_no;	// プランとのスロット番号
	private Transform m_closeBtn = null;

	// コンストラクタ
	public euiBaseProduct()
	{
		RequestUpdate = false;
	}

	// シーン
	public euiBase EuiBase
	{
		get{
			if( m_euiBase == null ){
				// Resolved lazily from the scene manager and cached until it is set again.
				m_euiBase = nguiMng.instance.GetScene<euiBase>();
			}
			return m_euiBase;
		}
		set { m_euiBase = value; }
	}

	public static bool IsTutorial() {
		euiBase scene = nguiMng.instance.GetScene <euiBase>();
		// Tutorial mode needs a loaded scene, the plant ID "PLT_ITEM" and a user flag that is
		// still unset; in this mode speed-up costs 0 and the countdown shows a fixed 3 minutes.
		bool isSynthTut = (scene!=null) && (scene.PlantID.CompareTo("PLT_ITEM")==0) && !dbUser.instance.userFlags.Get(eFLAGID.TUT_ItemBuild_001);
		return isSynthTut;
	}

	// スロットリストプロパティ
	public List<productSlot> SlotList{
		get{ return m_slot_list; }
	}
	// 空きスロット存在状態プロパティ
	public bool EmptySlotExists{
		get { return m_empty_slot_exists; }
		set { m_empty_slot_exists = value; }
	}
	// 更新リクエストフラグプロパティ
	public bool RequestUpdate{
		get { return m_request_update; }
		set { m_request_update = value; }
	}
	public int PlantSlotNo{
		set { m_plant_slot_no = value; }
		get { return m_plant_slot_no; }
	}

	public bool IsSetupComplete()
	{
		return m_isSetupComplete;
	}

	public void SetupComplete()
	{
		m_isSetupComplete = true;
	}

	// 生産物情報取得
	public void GetProductData( int _slot_no )
	{
		//定数
		int MAX_SLOT = 5;
		// Fallback count of initially open slots, used when the plant master is missing and for
		// the expand button.
		int OPEN_SLOT = 1;
		int product_num = 0;
		
		//プラントの生産アイテム情報取得
		entityPlantUser data = dbPlantUser.instance.Get( _slot_no );
		m_slot_list = new List<productSlot>();
		SlotList.Clear();

		if( data != null )
		{
			this.PlantSlotNo = _slot_no;
			//プラントマスター情報取得
			entityPlant mast = dbPlant.instance.Get( data.PlantID );
			if( mast != null ){
				OPEN_SLOT = mast.init_slot;
			}

			//スロット情報作成
			product_num = data.OpenSlot + OPEN_SLOT;
			// All five slots are always built; a slot with no product record gets the current time
			// as its completion time.
			for( int slot_no = 0; slot_no < MAX_SLOT; slot_no++ )
			{
				entityPlantUser.productData info = data.GetProduct( slot_no );
				entityRecipe recipe = null;
				System.DateTime est_time = EarthUtil.NowDateTime();	//初期値
				if( info != null ){
					recipe = info.recipe;
					est_time = info.comp_time;
				}
				// Example: OpenSlot 1 plus init_slot 2 gives 3, so slots 0 to 2 are enabled and 3
				// to 4 are locked.
				bool isExslot = ( product_num > slot_no );
				this.SlotList.Add( new productSlot( slot_no, isExslot, recipe, this.gameObject, est_time ) );
			}
		}

		//拡張スロットボタンの表示設定
		m_ex_slot_btn = new btnExSlot( this.gameObject, this.SlotList, OPEN_SLOT, _slot_no );

		//即時完了ボタン設定
		m_speed_up_btn = new btnSpeedUp( this.gameObject, this.SlotList );
	}
	// 破棄
	void OnDestroy()
	{
		//ゲームオブジェクトは親が破棄するので管理されていれば削除する必要は無い
		if( m_ex_slot_btn != null ){
			// Helpers are released before the list itself.
			m_ex_slot_btn.DestroyData();
			m_ex_slot_btn = null;
		}
		//スピードアップ管理削除
		if( m_speed_up_btn != null ){
			m_speed_up_btn.DestroyData();
			m_speed_up_btn = null;
		}
		if( m_slot_list != null ){
			m_slot_list.Clear();
			m_slot_list = null;
		}

	}
	// 再登録
	public void Refresh()
	{
		// Redraws every slot with its current values and then recomputes the speed-up button.
		foreach( productSlot slot in this.SlotList )
		{
			slot.Refresh( slot.Enable, slot.Recipe );
		}
		//基本スロット内容だけで考慮
		m_speed_up_btn.Refresh( SlotList );
	}
	// プラントに生産を予約する
	public bool AddReserve( entityRecipe _recipe )
	{
		// 予約処理
		bool inReserve = false;
		// The first reservation starts from the scene's production time; each later one starts
		// from the slot before it.
		System.DateTime baseTime = EuiBase.ProduceProcessNowTime;

		productSlot emptySlot = null;
		foreach( productSlot slot in this.SlotList )
		{
			if( !slot.Enable ){continue;}
			if (!inReserve) {
				// Only a slot that is empty and flagged for advance reservation accepts the
				// recipe, and only the first such slot does.
				if (!slot.Reserve && slot.AdvanceReserve) {	//予約前&&即着工予約済み
					//生産アイテム登録
					slot.SetEstinatedTime( baseTime, _recipe.time );
					slot.Refresh( slot.Enable, _recipe );
					
					uiUtil.PlayAnim( slot.SlotGameObject, "set" );
					if( slot.SlotNo == 0 ){
						uiUtil.PlayAnim( slot.RemainGameObject, "open" );
					}
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE ("seQUEST_COMPLETE");
					
					//サーバー登録
					inReserve = true;
					slot.AdvanceReserve = false;
					//予約済みスロットを上から順に登録している。
					entityPlantUser plant = dbPlantUser.instance.Get( PlantSlotNo );
					if( plant != null ){
						entityPlantUser.AddList( plant.ProductList, EuiBase.ProduceProcessSeqno, slot.Recipe, slot.EstinatedTime );
					}
				}
				// Passing through a slot moves the chain base to its completion. Example: slot 0
				// done at 10:00 and a 30 minute recipe make slot 1 finish at 10:30.
				baseTime = slot.EstinatedTime;
			} else if (emptySlot == null) {
				//予約済みでは無い
				emptySlot = slot;
			}
		}

		if( inReserve ){
			//即製作リフレッシュ
			m_speed_up_btn.Refresh( SlotList );

			// emptySlot is only looked for among enabled slots after the new reservation; the flag
			// is written only when it disagrees with that result.
			if( EmptySlotExists == ( emptySlot == null ) ){
				//空きスロット更新
				EmptySlotExists = ( emptySlot == null ) ? false : true;
			}
		}
		return inReserve;
	}

	// 空きスロット取得
	public productSlot GetEmptySlot()
	{
		foreach( productSlot slot in this.SlotList )
		{
			// 空きスロットを見つける
			if( slot.Enable && !slot.Reserve && !slot.AdvanceReserve ){
				return slot;
			}
		}
		return null;
	}
	// 予約済みスロットの件数
	public int GetReserveSlotCount()
	{
		int cnt = 0;
		foreach( productSlot slot in this.SlotList )
		{
			// 予約済みスロットを数える
			if( slot.Enable && slot.Reserve ){
				cnt ++;
			}
		}
		return cnt;
	}
	// 時間短縮に必要な課金通貨の枚数
	public static int GetGoldNumTimeCrunchCurrentSlot( System.DateTime estinatedTime )
	{
		bool ready = IsTutorial();
		int ret = 0;
		if( !ready ){
			System.DateTime now = EarthUtil.NowDateTime();	//現在時刻
			// A time already reached costs 0 and avoids passing a negative span to the cost
			// lookup.
			bool minus = estinatedTime <= now;
			if( !minus ){	//マイナス時間にならないようにチェックしておく
				ret = dbPlantUser.instance.GetGoldNumTimeCrunch( estinatedTime - now );
			}
		}
		return ret;
	}
	// 再登録
	public void ResetupEstinatedTime()
	{
		//先頭アイテムの完了予定時刻短縮
		dbPlantUser.instance.CurrentProductShorten( this.PlantSlotNo );
		//予約中のスロットの完了時間再登録
		System.DateTime baseTime = EarthUtil.NowDateTime();	//現在時刻
		bool first = true;
		foreach( productSlot slot in this.SlotList )
		{
			if( slot.Enable && slot.Reserve ){
				// The first reserved slot is timed from now. Each later slot is timed from the
				// completion time of the reserved slot before it, so the queue chains after the
				// head is shortened.
				if( first ){
					first = false;	//先頭のスロットは現在時刻を使用して更新
				} else {	//先頭スロット以外は前のスロットの完了予定時刻を使用して更新
				}
				//生産アイテム登録
				slot.SetEstinatedTime( baseTime, slot.Recipe.time );
				// Example: now 12:00 and recipes of 10 and 20 minutes chain to 12:10 and 12:30.
				baseTime = slot.EstinatedTime;
			}
		}
	}
	
	// 時間表示更新
	[System.Reflection.Obfuscation(Exclude = true)]
	private void UpdateTime()
	{
		// The tutorial never completes items by time; it only shows a fixed 3 minute countdown.
		if( IsTutorial() ){
			if( SlotList[0] != null && SlotList[0].Reserve ){
				SlotList[0].ProductTime = new System.TimeSpan( 0, 3, 0 );
			}
			return;
		} else {
			// 先頭に予約があるかどうか調べる
			if( SlotList[0] != null && SlotList[0].Reserve ){
				// 時間比較
				System.DateTime baseTime = EarthUtil.NowDateTime();	//現在時刻

				bool flg = ( SlotList[0].EstinatedTime <= baseTime ) ? true : false;
				// 生産完了確認ポップアップ表示時は生産完了処理を行わない
				euiBaseConfirmPopup popup = nguiMng.instance.GetScene<euiBaseConfirmPopup>();
				if (popup != null && popup.IsPlayConfirmCompletionProduction()) {
					flg = false;
				}
				// Several items can be due after a long pause; each CompletionProduction shifts
				// the queue, and the loop repeats while the new head is reserved and due.
				while( flg ){
					CompletionProduction();
					flg = false;
					if (SlotList [0] != null && SlotList [0].Reserve && SlotList [0].EstinatedTime <= baseTime ) {
						flg = true;
					}
				}
				// The remaining time for the new head feeds the label through ProductTime on the
				// next slot Update.
				System.TimeSpan r = SlotList[0].EstinatedTime - baseTime;
				SlotList[0].ProductTime = r;
			}
		}
		// With an empty head the balloon is closed, unless it is already closing or idle, and the
		// repeating timer stops.
		if( SlotList[0] == null || !SlotList[0].Reserve ){
			// 表示オブジェクト
			GameObject remain_parent = SlotList[0].RemainGameObject;
			if( remain_parent != null ){
				EarthUIAnimator anime = remain_parent.GetComponent< EarthUIAnimator >();
				if (anime != null && anime.tagNow.CompareTo("close") != 0 && anime.tagNow.CompareTo("idle_out")!=0 ) {
					uiUtil.PlayAnim( remain_parent, "close" );
				}
			}
			CancelInvoke_UpdateTime();
		}
	}
	public void CancelInvoke_UpdateTime()
	{
		// UpdateTime is called by name, so renaming it breaks both InvokeRepeating and this
		// cancel.
		if( IsInvoking() ){
			CancelInvoke("UpdateTime");
		}
	}

	// 先頭の製造物を取得
	public entityRecipe GetProductItem()
	{
		// Returns the head recipe and shifts every later slot's recipe, time and advance flag one
		// place forward. Example: A, B, C, empty, empty becomes B, C, empty, empty, empty and
		// returns A.
		entityRecipe ret = SlotList[0].Recipe;

		productSlot first = SlotList[0];
		first.Recipe = null;
		for( int i = 1;i < SlotList.Count;i ++ )
		{
			first.Recipe = SlotList[i].Recipe;
			first.EstinatedTime = SlotList[i].EstinatedTime;
			first.AdvanceReserve = SlotList[i].AdvanceReserve;
			SlotList[i].Recipe = null;
			SlotList[i].AdvanceReserve = false;
			first = SlotList[i];
		}

		// Set unconditionally, even when nothing was in the queue.
		EmptySlotExists = true;
		return ret;
	}

	//生産完了処理
	public void CompletionProduction( bool use_short_item = false )
	{
		// The cost is taken from the head slot before the queue shifts.
		int use_num = GetGoldNumTimeCrunchCurrentSlot( SlotList[0].EstinatedTime );
		string item_code = "ITMG0001";

		//即時完了の場合
		if( use_short_item && !IsTutorial() ){
			// Too few held items aborts before any server or screen change.
			if( dbUser.instance.CountItem( item_code ) < use_num ){	//所持数チェック
				return;	//所持数が足りない場合は抜ける
			}
			//サーバー登録
			entityPlantUser plant = dbPlantUser.instance.Get( PlantSlotNo );
			if( plant != null ){
				entityPlantUser.productData product = plant.GetProduct(0);
				if( product != null ){
					SingletonMonoBehaviour<SessionMng>.instance.StudioCompleteProduct(null, plant.PlantID, product.seqno );
				}
			}
		}
		//画面データ削除
		entityRecipe recipe = GetProductItem();
		// Later steps run only when an item was actually removed: instant completion first
		// re-chains times from now and then deducts the cost.
		if( recipe != null ){
			if( use_short_item ){
				//完了予定時刻の調整
				ResetupEstinatedTime();
				//金額支払い
				euiBaseUtil.SubHaveMoney( use_num );
			}

			//残りのスロットの座標をずらすためにここで更新
			Refresh();

			//空きスロットがあるのを忘れずに
			EmptySlotExists = true;
			//更新リクエスト
			RequestUpdate = true;

			// Production monitoring restarts only after the local queue has been updated.
			dbPlantUser.instance.RestartMonitorProductionStatusItem();
		}
	}

	// スロット拡張
	public void ExpantionSlot()
	{
		//空きスロットを持ってくる
		bool canExtend = false;
		int use_num = 0;
		productSlot ext_slot = null;

		// The first locked slot is the one unlocked; with no locked slot nothing happens.
		foreach( productSlot slot in this.SlotList ){
			if( !slot.Enable ){
				ext_slot = slot;
				canExtend = true;
				break;
			}
		}

		if( canExtend ){
			//消費数算出
			int expansion_num = dbPlantUser.instance.GetExpandSlotNum( PlantSlotNo );
			int base_slot_num = dbPlantUser.instance.GetNumSlotBase( PlantSlotNo );
			// Current total slots from the plant records feed the same cost formula the plus
			// button shows.
			use_num = productSlot.GetExSlotUseNum(
				expansion_num + base_slot_num, 
				base_slot_num, 
				PlantSlotNo
			);

			//所持数チェック
			if( dbUser.instance.CountItem( "ITMG0001" ) < use_num ){
				// Too few held items aborts before the plant record changes.
				return;
			}

			//プラント更新
			dbPlantUser.instance.ExpansionSlot( PlantSlotNo );
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_EXTEND_WORKSHOP");

			//スロット拡張を反映させる
			ext_slot.Enable = true;
			ext_slot.Recipe = null;
			// Refresh after unlocking redraws the slot as enabled and empty.
			ext_slot.Refresh( ext_slot.Enable, ext_slot.Recipe );
			
			//拡張スロットの場所を修正
			m_ex_slot_btn.Refresh();
			//金額支払い
			euiBaseUtil.SubHaveMoney( use_num );
		}
	}

	// セットアップ
	public void Setup()
	{
		// GetProductData must have run first, since the button helpers are used here without null
		// checks.
		if( this.SlotList != null ){
			foreach( productSlot slot in SlotList )
			{
				slot.SetCondition();
				slot.SetEnalbe();
			}
			m_ex_slot_btn.SetFit();
			m_ex_slot_btn.SetEnalbe();
			m_speed_up_btn.SetEnalbe();
			// Touch handlers are attached each time Setup runs.
			euiButton.AddTouchEvent( this.transform.FindChild( BTN_SPEEDUP ).gameObject, EarthUIButton.Trigger.OnRelease, OnTouchButtonUseSpeedUp );
			euiButton.AddTouchEvent( this.transform.FindChild( SLOT_EX_BTN_PATH_COL ).gameObject, EarthUIButton.Trigger.OnRelease, OnTouchButtonUseExSlot );
			if (EuiBase != null) {
				m_closeBtn = this.transform.FindChild("Product_Offset/Board_Offset/Close_Button");
				euiButton.AddTouchEvent( m_closeBtn.gameObject, EarthUIButton.Trigger.OnRelease, EuiBase.OnTouchButtonBack );
				euiButton.SetBackButton( m_closeBtn.gameObject );
			}
		}
	}

	/// <summary>
	/// 閉じるボタンの有効状態変更
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable</param>
	public void CloseBtnEnable(bool enable)
	{
		// Uses the button cached by Setup, so Setup must run first.
		euiBaseCommon.SetButtonValid(m_closeBtn, euiButton.eType.Red, enable);
	}

	// 生産物使用ボタンタッチイベント
	public void OnTouchButtonUseSpeedUp( GameObject obj )
	{
		euiBase scene = nguiMng.instance.GetScene<euiBase>();
		// Both handlers forward to the scene only when it accepts updates, so touches during other
		// scene states are ignored.
		if( scene != null )
		{
			// 更新可能な状態でなければ反応しない
			if( !scene.IsStateUpdate() ){
				return;
			}

			scene.OnTouchButtonUseSpeedUpExec();
		}
	}

	// 拡張スロット使用ボタンタッチイベント
	public void OnTouchButtonUseExSlot( GameObject obj )
	{
		euiBase scene = nguiMng.instance.GetScene<euiBase>();
		if( scene != null )
		{
			// 更新可能な状態でなければ反応しない
			if( !scene.IsStateUpdate() ){
				return;
			}

			scene.OnTouchButtonUseExSlotExec();
		}
	}
	
	// 更新
	void LateUpdate()
	{
		if( this.SlotList != null )
		{
			//製造アイテムの時間表示を動かすかどうか
			if( SlotList[0].EntryTimeUpdate() ){
				UpdateTime();
				InvokeRepeating("UpdateTime", 1.0f, 1.0f);	// 処理稼働
			}

			m_ex_slot_btn.Update();
			m_speed_up_btn.Update();

			// 予約状態更新
			bool rsv = false;
			// EmptySlotExists becomes true when any enabled slot has no recipe; a change also
			// raises RequestUpdate for other code to handle.
			foreach( productSlot obj in this.SlotList )
			{
				obj.Update();
				if ( obj.Enable && !obj.Reserve )
				{
					rsv = true;
				}
			}
			if( EmptySlotExists != rsv )
			{
				EmptySlotExists = rsv;
				RequestUpdate = true;
			}
		}
	}
}
