/*
 * Runs a plant's production screen through the base class lifecycle. PreLoad queues every prefab
 * and recipe sprite, and Load raises their priority to 10 and starts SettingProcProduct to build
 * the product panel, plant sign and recipe list. Setup then polls until the product component,
 * Resources and Instances are ready, plays "open" and enters UPDATE. A recipe touch opens the
 * short-item scene, and a production start runs Coroutine_ProductExec, which sends the request or
 * takes the local tutorial path, plays the scatter effect, and leaves CoroutineAddReserve waiting
 * for isProduceProcess to reach COMM_END. coroutineStartExec and isProduceProcess are the shared
 * gates that block new touches until a start finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/**
 * @brief ベース開発画面
 */
public class euiBase : euiBaseCommon {

	// ----------------------------------------------
	//  Member variables
	private const float PLANT_NAME_OFS_Y = 100.0f;					// プラント名OffsetY基準値
	/// <summary>
	/// SettingProcProduct applies each offset negated as a local Y under m_offset, so the product
	/// panel sits at y = -258.1 and the recipe window at y = -557.
	/// </summary>
	private const float PRODUCT_OFS_Y = 258.1f;						// Product OffsetY基準値
	private const float RECIPE_DATA_OFS_Y = 557.0f;					// レシピリストOffsetY基準値
	private const float RECIPE_LIST_HEIGHT = 490.0f;				// レシピリスト高さ
	private const float RECIPE_LIST_WIDTH = 540.0f;					// レシピリスト幅
	/// <summary>
	/// The three process values are ordered so that CoroutineAddReserve can wait with a single
	/// less-than test against COMM_END.
	/// </summary>
	private const int PRODUCE_PROCESS_NONE = 0;						// 生産加工プロセス：なし
	private const int PRODUCE_PROCESS_COMM = 1;						// 生産加工プロセス：通信中
	private const int PRODUCE_PROCESS_COMM_END = 2;					// 生産加工プロセス：通信終了
	private GameObject m_go_Product;								// 仕掛品
	private GameObject m_go_PlantName;								// プラント名称
	private GameObject m_go_Window;									// ウィンドウ
	private euiBaseProduct m_co_Product;							// 仕掛品制御コンポーネント
	private string m_plant_id;										// 選択プラントID
	private int m_slot_no;											// 選択プラントスロットNo（ショートカット用）
	/// <summary>
	/// Goes to COMM when a server request is sent, then to COMM_END from CBStudioProduce or the
	/// local tutorial path, then back to NONE from CoroutineAddReserve or on a null recipe.
	/// OnTouchRecipe accepts touches only at NONE.
	/// </summary>
	private int isProduceProcess = PRODUCE_PROCESS_NONE;			// 生産加工プロセス
	/// <summary>
	/// Set to EarthUtil.NowDateTime() when a start is answered and exposed through
	/// ProduceProcessNowTime.
	/// </summary>
	private DateTime produceProcessNowTime;							// 生産加工時間(タイムアウト確認用)
	/// <summary>
	/// Reset to 0 before each server request and replaced by the value parsed from the response. On
	/// the tutorial path it is not updated.
	/// </summary>
	private long produceProcessSeqno;								// 生産加工トラッキングシーケンス
	private euiProduceUtil.TabList m_recipeListMng;					// レシピリスト管理

	/// <summary>
	/// Setup coroutines are kept here so Load and RemoveProc can stop any still running from an
	/// earlier load.
	/// </summary>
	private List<IEnumerator> coroutineSetupList = new List<IEnumerator>();	// セットアップコルーチンリスト
	/// <summary>
	/// Non-null while a production start runs. IsProductExec reads it, so the back button and
	/// recipe touches are ignored during that time.
	/// </summary>
	private IEnumerator coroutineStartExec;									// スタートコルーチンリスト

	/// <summary>
	/// Per-plant display settings: message IDs for the sign and window title, the sign sprite, and
	/// a colour shared by the label outline and the sign background.
	/// </summary>
	public class PlantData {
		public string m_msgIdPlantName;		// プラント名メッセージID
		public string m_msgIdWindow;		// ウィンドウメッセージID
		public string m_fileIcon;			// アイコンファイル名
		public Color m_colorLabel;			// ラベル色
		public PlantData( string name, string win, string icon, Color label ) {
			m_msgIdPlantName = name;
			m_msgIdWindow = win;
			m_fileIcon = icon;
			m_colorLabel =label;
		}
	}

	/// <summary>
	/// Keyed by plant ID and filled in Awake. AddPlantData keeps the first entry for a key.
	/// </summary>
	private Dictionary<string, PlantData> m_ListPlantData = new Dictionary<string, PlantData>();

	// ----------------------------------------------
	//  Get/Set  member variables
	public euiBaseProduct GetEuiProduct() { return m_co_Product; }
	/// <summary>
	/// PlantID and SlotNo are read from the BaseMng scene on every access rather than cached, so
	/// they follow whatever BaseMng currently holds.
	/// </summary>
	public string PlantID	{ get { return SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>().PlantID; } }
	public int SlotNo		{ get { return SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>().SlotNo; } }
	public bool IsProduceReady() { return (isProduceProcess == PRODUCE_PROCESS_NONE); }

	public long ProduceProcessSeqno { get { return produceProcessSeqno; } }
	public DateTime ProduceProcessNowTime { get { return produceProcessNowTime; } }

	/**
	 *  <PRE>
	 *  更新中状態かを返す
	 *  @param	なし
	 *  @retval true		更新中
	 *  @retval false		その他
	 *  </PRE>
	 */
	public bool IsStateUpdate() {
		return (State == BASE_UI_STATE.UPDATE);
	}

	/**
	 *  <PRE>
	 *  生産チュートリアルかを判断する
	 *  @param	なし
	 *  @retval true		チュートリアル中
	 *  @retval false		チュートリアル以外
	 *  </PRE>
	 */
	private bool IsToolTutorial() {
		// Returns true only while the tutorial flag is unset and the plant is "PLT_ITEM". In that
		// case Coroutine_ProductExec marks the start as answered locally and sends nothing to the
		// server.
		if( !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.TUT_ItemBuild_001	) ) {
			if( PlantID.CompareTo( "PLT_ITEM" ) == 0 ) {
				return true;
			}
		}
		return false;
	}

	/**
	 *  <PRE>
	 *  プラント名データの取得
	 *  @param[in]	plant_id	プラントID
	 *  @retval PlantData	データ
	 *  </PRE>
	 */
	private PlantData GetPlantData( string plant_id ) {
		// Null, empty and unregistered IDs all return null, and callers skip plant-specific
		// display in that case.
		if( string.IsNullOrEmpty( plant_id ) ) {
			return null;
		}

		PlantData data = null;
		if( m_ListPlantData.TryGetValue( plant_id, out data ) ) {
			return data;
		}

		return null;
	}

	/**
	 *  <PRE>
	 *  プラント名データの追加
	 *  @param[in]	plant_id	プラントID
	 *  @param[in]	data		データ
	 *  @retval なし
	 *  </PRE>
	 */
	private void AddPlantData( string plant_id, PlantData data ) {
		if( string.IsNullOrEmpty( plant_id ) ) {
			return;
		}
		// A duplicate ID is ignored, so the first registration wins and a later call cannot
		// overwrite it.
		if( m_ListPlantData.ContainsKey( plant_id ) ) {
			return;
		}
		m_ListPlantData[ plant_id ] = data;
	}

	/**
	 *  <PRE>
	 *  初期化
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	private void Awake()
	{
		// Cleared first so the table holds exactly the entries added below.
		m_ListPlantData.Clear();

		// 不要なメモリ消去
		SystemUtil.RunGC();

		// sceneスイッチャ
		SingletonMonoBehaviour<Switcher>.instance.Set( Switcher.Mode.Base );

		// ここでデータを定義
		AddPlantData( "PLT_EQUIP",     new PlantData( "SYS_PLT_EQUIP",     "SYS_PLT_EQUIP_WIN",     "pro_signboard01", new Color(0.80784315f, 0.36862746f, 0.36862746f) ) );
		AddPlantData( "PLT_SKILL",     new PlantData( "SYS_PLT_SKILL",     "SYS_PLT_SKILL_WIN",     "pro_signboard05", new Color(0.78431374f, 0.5176471f, 0.03137255f) ) );
		AddPlantData( "PLT_COOK",      new PlantData( "SYS_PLT_COOK",      "SYS_PLT_COOK_WIN",      "pro_signboard04", new Color(0.78431374f, 0.5176471f, 0.03137255f) ) );
		AddPlantData( "PLT_ITEM",      new PlantData( "SYS_PLT_ITEM",      "SYS_PLT_ITEM_WIN",      "pro_signboard03", new Color(0.627451f, 0.57254905f, 0.11764706f) ) );
		AddPlantData( "PLT_ACCESSARY", new PlantData( "SYS_PLT_ACCESSARY", "SYS_PLT_ACCESSARY_WIN", "pro_signboard02", new Color(0.78431374f, 0.5176471f, 0.03137255f) ) );

		// member variables create
		m_recipeListMng = new euiProduceUtil.TabList();
	}

	/// <summary>
	/// Releases the lookup table and the coroutine list. Scene objects and running coroutines are
	/// handled by RemoveProc.
	/// </summary>
	private void OnDestroy() {
		if( m_ListPlantData != null ) {
			m_ListPlantData.Clear();
			m_ListPlantData = null;
		}

		if( coroutineSetupList != null ) {
			coroutineSetupList.Clear();
			coroutineSetupList = null;
		}
	}

	/// <summary>
	/// Requires obj to have a "WorkShop Label" child with an EarthUILabel and a "WorkShop_Back"
	/// child with an EarthUISprite, because both are dereferenced without checks.
	/// </summary>
	public static void SetupPlantName( GameObject obj, PlantData plant_data, euiLayoutBase scene ) {
		Transform label = obj.transform.Find( "WorkShop Label" );
		// 標識文字
		euiLayoutBase.SetLabelMsg( label, plant_data.m_msgIdPlantName );
		// 標識画像
		Transform back = obj.transform.Find( "WorkShop_Back");
		// プラントタイプ別標識ファイル生成
		scene.SetSprite( obj.transform, "SignBoard", plant_data.m_fileIcon );
		// ラベルフォント色設定
		UILabel label_font = label.GetComponent<EarthUILabel>();
		// The label outline and the sign background get the same colour, so both match the plant's
		// entry.
		label_font.effectColor = plant_data.m_colorLabel;

		// 標識画像色を合わせる
		EarthUISprite b_layout = back.GetComponent<EarthUISprite>();
		b_layout.spriteColor = plant_data.m_colorLabel;
	}

	/**
	 *  <PRE>
	 *  プリロードを行う。
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	protected override void PreLoad() {
		ChangePreloadPriority();
		ChangePreloadPriority();

		// Objects are queued at priority 50 and sprites at 40. Load later moves every one of these
		// names to 10.
		Resources.EntryLoadObject( "Pro_Shop_Name", 50 );// プラント名称
		Resources.EntryLoadObject( "Product_UI2", 50 );// 仕掛品UI
		Resources.EntryLoadObject( "Panel_EX2", 50 );// 仕掛品UI
		Resources.EntryLoadObject( "Pro_Window", 50 );// プラント名称
		Resources.EntryLoadObject( "Pro_Short3", 50 );// プラント名称

		// 全プラント名称
		foreach( PlantData data in m_ListPlantData.Values ) {
			// マーク
			Resources.EntryLoadSprite( data.m_fileIcon, 40 );
		}
		// 全レシピの製品画像
		int count = SingletonMonoBehaviour<dbRecipe>.instance.GetCount();
		// Walks every recipe in the database, not only this plant's, queueing the product sprite
		// and up to four material sprites. Empty IDs are skipped.
		for( int i = 0; i < count; i++ ) {
			entityRecipe recipe = SingletonMonoBehaviour<dbRecipe>.instance.Get( i );

			if( !string.IsNullOrEmpty( recipe.ProductItemId ) ) {
				Resources.EntryLoadSprite( recipe.ProductItemId, 40 );
			}

			// 素材
			if( !string.IsNullOrEmpty( recipe.mat1_id ) ) {
				Resources.EntryLoadSprite( recipe.mat1_id, 40 );
			}
			if( !string.IsNullOrEmpty( recipe.mat2_id ) ) {
				Resources.EntryLoadSprite( recipe.mat2_id, 40 );
			}
			if( !string.IsNullOrEmpty( recipe.mat3_id ) ) {
				Resources.EntryLoadSprite( recipe.mat3_id, 40 );
			}
			if( !string.IsNullOrEmpty( recipe.mat4_id ) ) {
				Resources.EntryLoadSprite( recipe.mat4_id, 40 );
			}
		}

		// レシピリスト表示アイテム
		Resources.EntryLoadSprite( "info_new", 40 );
		Resources.EntryLoadSprite( "Pro_none_Img", 40 );
		Resources.EntryLoadSprite( "Pro_period_Img", 40 );

		// 初期化完了状態へ遷移
		State = BASE_UI_STATE.INIT;
	}

	/**
	 *  <PRE>
	 *  ロードを行う
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	protected override void Load() {
		ChangeLoadPriority();

		// Stops SettingProcProduct runs left over from an earlier load, so two runs never build
		// the panels at once.
		foreach( IEnumerator coroutine in coroutineSetupList ) {
			StopCoroutine( coroutine );
		}
		coroutineSetupList.Clear();
		// Returns without reaching SETUP when a plant ID is set but has no recipe ID list. An
		// empty PlantID passes this check and continues.
		if( !string.IsNullOrEmpty( PlantID ) && SingletonMonoBehaviour<dbRecipe>.instance.GetIDList( PlantID ) == null ) {
			return;
		}
		// プラント画面シーンに更新
		BaseMng.ChangeUISceneState( BaseMng.UI_SCENE_STATE.PLANT );

		// The same names queued in PreLoad, now raised to priority 10.
		Resources.ChangePriorityLoadObject( "Pro_Shop_Name", 10 );// プラント名称
		Resources.ChangePriorityLoadObject( "Product_UI2", 10 );// 仕掛品UI
		Resources.ChangePriorityLoadObject( "Panel_EX2", 10 );// 仕掛品UI
		Resources.ChangePriorityLoadObject( "Pro_Window", 10 );// プラント名称
		Resources.ChangePriorityLoadObject( "Pro_Short3", 10 );// プラント名称

		// 全レシピの製品画像
		int count = SingletonMonoBehaviour<dbRecipe>.instance.GetCount();
		for( int i = 0; i < count; i++ ) {
			entityRecipe recipe = SingletonMonoBehaviour<dbRecipe>.instance.Get( i );

			if( !string.IsNullOrEmpty( recipe.ProductItemId ) ) {
				// レシピリスト表示アイテム更新
				Resources.ChangePriorityLoadSprite( recipe.ProductItemId, 10 );
			}

			// 素材
			if( !string.IsNullOrEmpty( recipe.mat1_id ) ) {
				// レシピリスト表示アイテム更新
				Resources.ChangePriorityLoadSprite( recipe.mat1_id, 10 );
			}
			if( !string.IsNullOrEmpty( recipe.mat2_id ) ) {
				// レシピリスト表示アイテム更新
				Resources.ChangePriorityLoadSprite( recipe.mat2_id, 10 );
			}
			if( !string.IsNullOrEmpty( recipe.mat3_id ) ) {
				// レシピリスト表示アイテム更新
				Resources.ChangePriorityLoadSprite( recipe.mat3_id, 10 );
			}
			if( !string.IsNullOrEmpty( recipe.mat4_id ) ) {
				// レシピリスト表示アイテム更新
				Resources.ChangePriorityLoadSprite( recipe.mat4_id, 10 );
			}
		}

		// レシピリスト表示アイテム
		Resources.ChangePriorityLoadSprite( "info_new", 10 );
		Resources.ChangePriorityLoadSprite( "Pro_none_Img", 10 );
		Resources.ChangePriorityLoadSprite( "Pro_period_Img", 10 );

		// RemoveProc sets the manager to null, so a load after removal needs a fresh one here.
		if( m_recipeListMng == null ) {
			m_recipeListMng = new euiProduceUtil.TabList();
		}

		// The build runs asynchronously, and Setup polls IsCompleteSetup under the SETUP state
		// until it is done.
		EntryLoad();

		// ロード完了待ち状態へ遷移
		State = BASE_UI_STATE.SETUP;
	}

	/**
	 *  <PRE>
	 *  コルーチンを停止する
	 *  @param	なし
	 *  @retval なし
	 *  </PRE>
	 */
	protected override void StopCoroutines() {
		// 更新を停止する
		m_co_Product.CancelInvoke_UpdateTime();
	}

	/**
	 *  <PRE>
	 *  削除を行う
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	protected override void RemoveProc() {

		// Instancesのロード中にこのシーンが削除されるとゲームが止まってしまう対策
		Instances.Unload();

		// プロパティ削除
		if( m_go_Product != null ) {
			// The destroyed objects are nulled further down, so IsCompleteSetup and PlayAnim treat
			// them as gone.
			GameObject.Destroy( m_go_Product );
		}
		if( m_recipeListMng != null ) {
			m_recipeListMng.Unload();
			m_recipeListMng = null;
		}
		if( m_go_Window != null ) {
			GameObject.Destroy( m_go_Window );
		}
		if( m_go_PlantName != null ) {
			GameObject.Destroy( m_go_PlantName );
		}
		foreach( IEnumerator coroutine in coroutineSetupList ) {
			StopCoroutine( coroutine );
		}
		coroutineSetupList.Clear();

		// Stopping the start coroutine and nulling the marker lets IsProductExec report false on
		// the next load.
		if( coroutineStartExec != null ) {
			StopCoroutine( coroutineStartExec );
			coroutineStartExec = null;
		}

		m_go_Product = null;
		m_go_Window = null;
		m_go_PlantName = null;
		m_co_Product = null;
		Play = false;
		// トップ画面シーンに更新
		BaseMng.ChangeUISceneState( BaseMng.UI_SCENE_STATE.TOP );
	}

	/**
	 *  <PRE>
	 *  セットアップを行う
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	protected override void SetupProc() {
		// トップメニュー非表示
		this.SetVisibleTopMenu( false );
	}
	/// <summary>
	/// Called repeatedly while the state is SETUP. It returns early until the product, Resources
	/// and Instances are all ready, then plays "open" once and switches to UPDATE.
	/// </summary>
	protected override void Setup() {
		// セットアップ完了待ち
		if( !IsCompleteSetup() ) {
			return;
		}

		// Resourceのロードが終わるまで待つ
		if( !Resources.IsLoadCompleted() ) {
			return;
		}

		// Instances holds the prefabs requested in SettingProcProduct.
		if( !Instances.IsLoadCompleted() ) {
			return;
		}

		// 選択から入っているメニュー定義
		this.PlayAnim( "open" );

		// 更新完了状態へ遷移
		State = BASE_UI_STATE.UPDATE;
	}

	/**
	 *  <PRE>
	 *  UI情報を消去
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	public override void UIDispOff() {
		// トップメニュー表示
		this.SetVisibleTopMenu( true );
		PlayAnim( "close" );
		m_recipeListMng.ListDispOff();
	}

	/**
	 *  <PRE>
	 *  表示データを再更新する
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	public override void Refresh() {
		// Refreshing only re-evaluates the recipe list badges.
		UpdateListDark();
	}

	/**
	 *  <PRE>
	 *  更新処理
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	protected override void UpdateProc() {
		// Marks the screen as playing and clears any pending RequestUpdate flag on every update.
		Play = true;
		if( m_co_Product != null && m_co_Product.RequestUpdate ) {
			m_co_Product.RequestUpdate = false;
		}
	}

	/**
	 *  <PRE>
	 *  Windowsの場合、ESCをタッチした際の処理を行う
	 *  @param	isDown	isDown
	 *  @retval	なし
	 *  </PRE>
	 */
	public override void OnFallThroughPress( bool isDown ) {
	}

	/**
	 *  <PRE>
	 *  トップメニューの表示・非表示を行う
	 *  @param[in]	visible	trueなら表示、falseなら非表示
	 *  @retval		なし
	 *  </PRE>
	 */
	private void SetVisibleTopMenu( bool visible ) {
		// If the top menu scene is not present, nothing happens.
		euiTopMenu scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
		if( scene != null ) {
			if( visible ) {
				scene.Disp();
			}
			else {
				scene.DispOff();
			}
		}
	}

	/**
	 *  <PRE>
	 *  データのロード
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	private void EntryLoad() {
		// データマスター取得
		IEnumerator coroutine = SettingProcProduct();
		// Added to the list before starting, so Load and RemoveProc can stop it.
		coroutineSetupList.Add( coroutine );
		StartCoroutine( coroutine );
	}

	/**
	 *  <PRE>
	 *  レシピ名称リスト取得
	 *  @param[in]	plant_id プラントID
	 *  @retval		リストデータ
	 *  </PRE>
	 */
	private List<euiBaseItemListData> GetRecipeNameList( string plant_id ) {

		// Uses this.PlantID to pick the plant. An empty ID, or a null result from
		// GetLearnedRecipe, yields an empty list. Each entry carries its recipe with no icon.
		List<euiBaseItemListData> list = new List<euiBaseItemListData>();
		list.Clear();

		if( string.IsNullOrEmpty( this.PlantID ) ) {
			return list;
		}

		List<entityRecipe> learned_recipe = null;
		learned_recipe = SingletonMonoBehaviour<dbRecipe>.instance.GetLearnedRecipe( this.PlantID, false/*isFurniture*/ );

		if( learned_recipe != null ) {
			foreach( entityRecipe recipe in learned_recipe ) {
				euiBaseItemListData data = new euiBaseItemListData();
				data.Recipe = recipe;
				data.IconItem = null;
				list.Add( data );
			}
		}
		return list;
	}

	/**
	 *  <PRE>
	 *  仕掛品セットアップ
	 *  @param	なし
	 *  @retval	なし
	 *  </PRE>
	 */
	private IEnumerator SettingProcProduct() {
		// @menu_deliteした場合の対策
		nguiObject res_product = Instances.EntryLoadObject("Product_UI2", 10);
		nguiObject res_plant_name = Instances.EntryLoadObject("Pro_Shop_Name", 10);
		nguiObject res_window = Instances.EntryLoadObject( "Pro_Window2", 10);

		// 仕掛品生成

		// インスペクタで引っ張ったGameObjectだと何故か途中で消えることがあるので、
		// 引数を渡してシーンの親Objを作るのではなくResourceプレハブから読み込む変更
		if( !res_product.isLoaded ) {
			// Waits only while the prefab is still loading.
			yield return WaitLoadObject( res_product );
		}
		GameObject go_product = res_product.Instantiate();
		// If instantiation returns null, the whole product setup is skipped and m_co_Product keeps
		// its previous value.
		if( go_product != null ) {
			uiUtil.SetParent( go_product, m_offset );

			// The component gets a back-reference to this screen before its data is read.
			euiBaseProduct product = go_product.AddComponent<euiBaseProduct>();
			product.EuiBase = this;
			m_co_Product = product;
			m_go_Product = go_product;
			// The product panel is placed at y = -PRODUCT_OFS_Y under m_offset.
			m_go_Product.transform.localPosition = new Vector3( 0.0f, -PRODUCT_OFS_Y, 0.0f );
			m_go_Product.AddComponent<euiBasePlayAnim>();

			// プラントユーザ情報設定
			product.GetProductData( this.SlotNo );

			// 表示反映
			product.Setup();

			// 商品スロットのアイテム画像を差し込む
			this.SetItemSpriteProduct( product );

			// 現在製造中アイテムスロットのアニメーション
			EarthUIAlpha alpha = product.transform.FindChild( "Product_Offset" ).GetComponent<EarthUIAlpha>();
			EarthUIAnimator remain = null;

			// The true argument includes inactive children, so animators in hidden parts are
			// initialised too.
			EarthUIAnimator[] animators = product.GetComponentsInChildren<EarthUIAnimator>( true );
			foreach( EarthUIAnimator anim in animators ) {
				// Each animator is set up by its GameObject name. Unnamed cases get the
				// "set"/"idle" pair used for items arriving in a slot.
				switch( anim.gameObject.name ) {
				case "Product_Offset":
					// パネル全体の パネルが消える時のアニメ
					uiUtil.InitAnim( anim.transform, "open", "close", "idle_out" );
					break;

				case "Baloon_Pro_Remain":
					// 横のバルーンパネル アイテム数演出
					remain = anim;
					uiUtil.InitAnim( anim.transform, "open", "close", "idle_out", "idle" );
					break;

				case "NowProduct":
					// スロット部分
					// 特に何もしてない。
					break;

				default:
					// 商品 アイテムが来た時のアニメ
					uiUtil.InitAnim( anim.transform, "set", "idle") ;
					break;
				}
			}
			// 生産中アイテムスロット非表示アニメーション再生
			uiUtil.PlayAnim( alpha.transform, "idle_out" );

			if( remain != null ) {
				uiUtil.PlayAnim( remain.transform, "idle_out" );
				// The remaining-count balloon is played out and then deactivated until it is
				// needed.
				uiUtil.SetActive( remain.transform, false );

				// タイマー表示のみ前面に
				EarthUILabel sp = uiUtil.FindComponent<EarthUILabel>( remain.transform, "Offset/Baloon/Time Label" );
				if( sp != null ) {
					sp.depth = 41;
				}
			}

			// Called last, after slots, sprites and animations are prepared. Setup waits on
			// m_co_Product.IsSetupComplete().
			product.SetupComplete();
		}

		if( !res_plant_name.isLoaded ) {
			yield return WaitLoadObject( res_plant_name );
		}
		if( !res_window.isLoaded ) {
			yield return WaitLoadObject( res_window );
		}
		// The plant name and window are parented under m_offset, like the product panel.
		m_go_PlantName = res_plant_name.Instantiate( m_offset );
		m_go_Window = res_window.Instantiate( m_offset );

		m_go_PlantName.transform.localPosition = new Vector3( 0.0f, -PLANT_NAME_OFS_Y, 0.0f );
		m_go_Window.transform.localPosition = new Vector3( 0.0f, -RECIPE_DATA_OFS_Y, 0.0f );
		m_go_Window.AddComponent<euiBasePlayAnim>();

		// プラントユーザ情報からプラント名を取得
		entityPlantUser plant_user = SingletonMonoBehaviour<dbPlantUser>.instance.Get( m_co_Product.PlantSlotNo );
		// The plant is found from the product's slot number, not from PlantID. If the user or
		// plant is unknown, plant_data is null and the title and sign keep their prefab text.
		PlantData plant_data = GetPlantData( plant_user != null ? plant_user.PlantID : null );

		if( m_go_Product != null ) {
			GameObject product_title = uiUtil.FindGameObject( m_go_Product.transform, "Product_Offset/Board_Offset/Label" );
			if( product_title != null && plant_data != null ) {
				uiUtil.SetLabelMsg( product_title.transform, plant_data.m_msgIdWindow );
			}
		}

		// プラントユーザ情報からプラント名を取得
		plant_user = SingletonMonoBehaviour<dbPlantUser>.instance.Get( m_co_Product.PlantSlotNo );
		// The sign is filled only when both the plant user and its display data exist.
		if( plant_user != null && plant_data != null ) {
			SetupPlantName( m_go_PlantName, plant_data, this );
		}

		// レシピリストの生成
		m_recipeListMng.m_fadeControler = uiUtil.AddComponent<euiLadelFadeAnimControler>( base.transform, true );
		// The list draws 100 render-queue steps above this screen, sends touches to OnTouchRecipe
		// and refreshes badges through UpdateListDark.
		m_recipeListMng.SetupList(
			euiProduceUtil.TabList.GetItemCategory( this.PlantID ),
			m_go_Window,
			null,
			this.renderQueue + 100,
			OnTouchRecipe,
			null,
			this.UpdateListDark );
	}

	/**
	 *  <PRE>
	 *  仕掛り品アイテム画像のロード
	 *  @param[in]	product		生産品アイテム画像データ
	 *  @retval		なし
	 *  </PRE>
	 */
	private void LoadItemSpriteProduct( euiBaseProduct product ) {
	}

	/**
	 *  <PRE>
	 *  仕掛り品アイテム画像のロード完了待ち
	 *  @param[in]	product		生産品アイテム画像データ
	 *  @retval		なし
	 *  </PRE>
	 */
	private IEnumerator WaitLoadItemSpriteProduct( euiBaseProduct product ) {
		// Waits on each slot's product sprite in turn. Slots without a recipe are skipped.
		foreach( euiBaseProduct.productSlot _slot in product.SlotList ) {
			if( _slot.Recipe != null && !IsLoadedSprite( _slot.Recipe.ProductItemId ) ) {
				yield return WaitLoadSprite( _slot.Recipe.ProductItemId );
			}
		}
	}

	/**
	 *  <PRE>
	 *  仕掛り品アイテム画像のロード完了
	 *  @param[in]	product		生産品アイテム画像データ
	 *  @retval		true		成功
	 *  @retval		false		失敗
	 *  </PRE>
	 */
	private bool IsLoadedItemSpriteProduct( euiBaseProduct product ) {
		// Checks every slot without stopping early. The result is true only when each slot that
		// has a recipe has its product sprite loaded, and slots with no recipe count as loaded.
		bool ret = true;
		foreach( euiBaseProduct.productSlot _slot in product.SlotList ) {
			if( _slot.Recipe != null && !IsLoadedSprite( _slot.Recipe.ProductItemId ) ) {
				ret = false;
			}
		}

		return ret;
	}

	/**
	 *  <PRE>
	 *  仕掛り品アイテム画像のの差し込み
	 *  @param[in]	product		生産品アイテム画像データ
	 *  @retval		なし
	 *  </PRE>
	 */
	private void SetItemSpriteProduct( euiBaseProduct product ) {
		foreach( euiBaseProduct.productSlot _slot in product.SlotList ) {
			if( _slot.Recipe != null ) {
				// Writes the product sprite into the slot's "Icon_Item" child. Slots without a
				// recipe keep their current image.
				SetSprite( _slot.SlotGameObject.transform, "Icon_Item", _slot.Recipe.ProductItemId );
			}
		}
	}

	/**
	 *  <PRE>
	 *  仕掛り品アイテム画像のリソース破棄
	 *  @param[in]	product		生産品アイテム画像データ
	 *  @retval		なし
	 *  </PRE>
	 */
	private void UnloadSpriteProduct( euiBaseProduct product ) {
	}

	/**
	 *  <PRE>
	 *  画面起動アニメーション再生
	 *  @param[in]	anim_tag	anim定義
	 *  @retval		なし
	 *  </PRE>
	 */
	private void PlayAnim( string anim_tag ) {
		bool flg = true;
		// Returns quietly when either panel has not been built yet, for example when UIDispOff
		// runs before SettingProcProduct finishes.
		if( m_go_Product == null || m_go_Window == null ) {
			return;
		}

		// 仕掛かり品
		euiBasePlayAnim script_product = m_go_Product.GetComponent<euiBasePlayAnim>();
		if( script_product == null ) {
			flg = false;
		}
		// ウィンドウ
		euiBasePlayAnim script_window = m_go_Window.GetComponent<euiBasePlayAnim>();
		if( script_window == null ) {
			flg = false;
		}

		// MonoBehaviour.Invoke calls a method by name, so each anim_tag such as "open" or "close"
		// must be a method on euiBasePlayAnim. Nothing plays unless both panels carry that
		// component.
		if( flg ) {
			// Product_UI アニメーション再生
			script_product.Invoke( anim_tag, 0.0f );

			// デザイン側にBaloon_Pro_Remain用意済み。
			// 仕掛品 現在製造中 アイテム のアニメーション
			if( m_go_Window != null ) {
				euiBasePlayAnim animationWindow = m_go_Window.GetComponent<euiBasePlayAnim>();
				animationWindow.Invoke( anim_tag, 0.0f );
				// Animation events from the window are routed to CallBackAnimEvent.
				uiUtil.RegisterAnimCallBack( m_go_Window.transform, this.CallBackAnimEvent );
			}
		}
	}

	/**
	 * CallBackAnimEvent
	 */
	private void CallBackAnimEvent( GameObject obj, string tag ) {

		if( obj == m_go_Window && tag.CompareTo( "open" ) == 0 ) {
		}
	}

	/**
	 *  <PRE>
	 *  セットアップ完了か
	 *  @param[out]		bool		trueは完了
	 *  </PRE>
	 */
	private bool IsCompleteSetup() {
		bool ret = true;
		// Stays false until the product object and component both exist and the component reports
		// its setup complete.
		if( m_go_Product != null && m_co_Product != null ) {
			if( !m_co_Product.IsSetupComplete() ) {
				ret = false;
			}
		}
		else {
			ret = false;
		}

		// レシピリストのセットアップは必要ない。アクションごとにチェックをかける形にする
		// 画面がアクティブである所に非アクティブを返さないように作っているため

		return ret;
	}

	/**
	 *  <PRE>
	 *  選択中のものをグレーアウトする。
	 *  </PRE>
	 */
	public void UpdateListDark() {
		// Hands the per-icon overload to the list manager, which calls it with each icon and its
		// index.
		m_recipeListMng.UpdateListDark( this.UpdateListDark );
	}

	/// <summary>
	/// Rebuilds one icon's badge set from its recipe's state. It returns early when the icon, its
	/// recipe or its fade component is missing.
	/// </summary>
	private void UpdateListDark( euiIconItem icon, int index ) {
		if( icon == null ) {
			return;
		}

		string itemCode = icon.GetItemId;
		entityRecipe recipe = SingletonMonoBehaviour<dbRecipe>.instance.GetRecipeFromProductItemId( this.PlantID, itemCode );
		if( recipe == null ) {
			return;
		}

		euiLabelFadeAnim fade = uiUtil.FindComponent<euiLabelFadeAnim>( icon.m_panel.obj.transform, null );
		if( fade == null ) {
			return;
		}

		// フラグとアルファを同時管理するためにPanel_EXではなくPanel毎に書き換える
		fade.SetupAlphaCB(
			m_recipeListMng.m_fadeControler.GetAlpha,
			m_recipeListMng.m_fadeControler.ResetAlpha,
			m_recipeListMng.m_fadeControler.IsAdd
		);

		fade.SetupSprite(
			fade.transform,
			"Offset/Btn_Item/New",
			"Offset/Btn_Item/Fade_Sprite"
		);

		// Badge names are collected in a fixed order: new, material shortage, limited time. A
		// recipe that is new and time-limited gives ["info_new", "Pro_period_Img"].
		List<string> b = new List<string>();

		if( recipe.IsNew() ) {
			b.Add( "info_new" );
		}
		if( recipe.IsMatShort() ) {
			b.Add( "Pro_none_Img" );
		}
		if( recipe.IsLimitedTime() ) {
			b.Add( "Pro_period_Img" );
		}
		infoItem info = icon.GetInfoItem;

		// The contents are rebuilt only when CheckDiff(b) returns false. With exactly one badge,
		// the current index is pinned to 0.
		if( !fade.CheckDiff( b ) ) {
			fade.ResetContents();

			foreach( string uri in b ) {
				fade.AddContents( uri );
			}
			if( b.Count == 1 ) {
				fade.CurrentContentsNo = 0;
			}
			icon.UpdateIconPanel( false );
		}
		else if( PlantID.CompareTo( "PLT_ITEM" ) == 0 || PlantID.CompareTo( "PLT_COOK" ) == 0 ) {
			// 調理部、鍛冶部は短時間製造チェックが入っている可能性あり
			if( info != null ) {
				// For "PLT_ITEM" and "PLT_COOK", the icon is also refreshed when it has info, even
				// when the badges are unchanged.
				icon.UpdateIconPanel( false );
			}
		}

		// フェード等の補助表示は外側に表示するので、あらかじめ優先度を下げておき、使う時に上げる
		fade.SetContents( 1, -1 );
		fade.SetContents( 2, -1 );
		fade.SetActiveWidget( false );
	}

	/** 生産実行管理メソット */
	/**
	 * 生産処理中かを返す
	 */
	public bool IsProductExec() {
		return( coroutineStartExec != null );
	}
	/**
	 * 生産実行タッチ処理（ショートカットも兼ねる）
	 */
	private void SetProductExecState( bool enable ) {
		// Without a product component nothing changes, including coroutineStartExec.
		if( m_co_Product == null ) {
			return;
		}
		if( enable ) {
			// タイムリミットが来た場合など、処理終了時には強制的にNULLに更新
			coroutineStartExec = null;
			m_co_Product.CloseBtnEnable( true );
		}
		else {
			// The close button stays disabled while a start is running.
			m_co_Product.CloseBtnEnable( false );
		}
	}
	/**
	 * 画面を戻る処理
	 */
	public void OnTouchButtonBack( GameObject obj ) {
		// Back touches are ignored while a production start is running.
		if( !IsProductExec() ) {
			this.UICloseStart();
		}
	}
	/**
	 * 短時間生産項目のタッチ処理(テスト用に、タッチするとこの処理が呼ばれる）
	 * 短時間用のスロットが無い場合は、呼び出し直前にメッセージが表示されるので、ここでチェックはしない
	 */
	public bool OnTouchButtonProductExecShort() {
		// If the short-item scene cannot be obtained, nothing starts and false is returned.
		// Otherwise the start runs with the short scene and no list item.
		euiBaseListItemShort in_scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseListItemShort>();
		if( in_scene == null ) {
			return false;
		}
		coroutineStartExec = Coroutine_ProductExec( null, in_scene );
		StartCoroutine( coroutineStartExec );
		return true;
	}
	/**
	 * 共通確認ポップアップ表示
	 */
	public void OpenPopupUI( euiBaseConfirmPopup.TYPE type ) {
		euiBaseConfirmPopup popup = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBaseConfirmPopup>();
		popup.m_type = type;
		// Every confirmation popup opens with a 0.4 background fade.
		popup.FadeValue = 0.4f;
		popup.StartScene();
		popup.UIOpenStart();
	}
	/**
	 * 生産時間短縮タッチ処理
	 */
	public void OnTouchButtonUseSpeedUpExec() {
		// すべて生産完了させるならス頭で、してから確認ポップアップを表示する
		this.OpenPopupUI( euiBaseConfirmPopup.TYPE.COMF_SHORT );
	}
	/**
	 * 生産時間短縮の実行処理
	 */
	public bool SpeedUpExec() {
		euiBaseProduct product = m_co_Product;
		bool isExec = false;
		if( product != null ) {
			// Completes only when the reserved slot count equals the plant's product count, for
			// example 3 and 3. With 2 against 3, a warning is shown instead, and any answer closes
			// both the popup and the screen.
			if( product.GetReserveSlotCount() == SingletonMonoBehaviour<dbPlantUser>.instance.Get( this.PlantID ).GetProductCount() ) {
				product.CompletionProduction( true );

				product.RequestUpdate = true;
				this.UICloseStart();
				isExec = true;
			}
			else {
				Earth.Dialog.Disp( "SYS_PLT_WARNING_COMPLETE", delegate( bool ok ) {
					// 共通確認ポップアップを閉じる
					euiBaseConfirmPopup popup = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseConfirmPopup>();
					if( popup != null ) {
						popup.UICloseStart();
					}
					// 生産画面を閉じる
					this.UICloseStart();
				} );
				isExec = false;
			}
		}
		return isExec;
	}
	/**
	 * スロット拡張タッチ処理
	 */
	public void OnTouchButtonUseExSlotExec() {
		this.OpenPopupUI( euiBaseConfirmPopup.TYPE.COMF_SLOT );
	}
	/**
	 * スロット拡張の実行処理
	 */
	public void ExSlotExec() {
		euiBaseProduct product = m_co_Product;
		if( product != null ) {
			// RequestUpdate is flagged after the slot expansion so the product component is marked
			// for an update.
			product.ExpantionSlot();
			product.RequestUpdate = true;
		}
	}
	/**
	 * フリック終了までの間待ち、生産を開始するためのコルーチン
	 */
	private IEnumerator Coroutine_ProductExec( euiBaseListItem _co_recipe, euiBaseListItemShort _co_short = null ) {
		// Without a product component, the marker is cleared and the coroutine exits without
		// disabling any buttons.
		euiBaseProduct product = m_co_Product;
		if( product == null ) {
			coroutineStartExec = null;
			yield break;
		}
		// 触る前に操作不可能にする
		SetProductExecState( false );

		GameObject desc_obj = null;
		entityRecipe desc_recipe = null;

		BulletGenerator.CallbackFinishBullet cb = null;
		int offset_renderqueue = 400;
		Vector3 world_pos;
		// The short-scene source takes precedence. With neither source, the buttons are re-enabled
		// and nothing is sent.
		if( _co_short == null ) {
			if( _co_recipe == null ) {
				coroutineStartExec = null;
				SetProductExecState( true );
				yield break;
			}
			// The effect starts from the item's ProItem, or from this screen's position when
			// ProItem is null.
			world_pos = _co_recipe.ProItem != null ? _co_recipe.ProItem.position : transform.position;
			desc_obj = _co_recipe.gameObject;
			desc_recipe = _co_recipe.Recipe;
			cb = this.CallbackFinishBullet_Recipe;
			offset_renderqueue = 400;
		}
		else {
			world_pos = _co_short.m_tra_ProductIcon.position;
			desc_obj = _co_short.gameObject;
			desc_recipe = _co_short.Recipe;
			cb = this.CallbackFinishBullet_RecipeShort;
			// The short path draws its scatter effect 500 render-queue steps up, against 400 for
			// list items.
			offset_renderqueue = 500;
		}

		if( this.IsToolTutorial() ) {
			this.CBStudioProduce_Local();
		}
		else {
			// サーバへの通知パラメータ取得
			entityPlantUser plant_user = SingletonMonoBehaviour<dbPlantUser>.instance.Get( product.PlantSlotNo );
			isProduceProcess = PRODUCE_PROCESS_COMM;
			produceProcessSeqno = 0;
			// When the plant user is missing no request is sent, so the state stays COMM
			// and only a later successful start can move it on; a missing recipe is reset below.
			if( plant_user != null && desc_recipe != null ) {
				// サーバへの通知
				SingletonMonoBehaviour<SessionMng>.instance.StudioProduce(
					new CBCommData( this.CBStudioProduce ),
					plant_user.PlantID,
					desc_recipe.id
				);
			}
		}

		// A null recipe ends the start here, after the server step; the process state is reset
		// so later starts are accepted.
		if( desc_recipe == null ) {
			isProduceProcess = PRODUCE_PROCESS_NONE;
			this.SetProductExecState( true );
			if( _co_short != null ) {
				_co_short.UICloseStart();
			}
			yield break;
		}

		/* 演出用にここでローカル処理を行う MENUだとさくさく感を出すため、通信が終わる前に演出を割り込ませる*/
		euiBaseProduct.productSlot slot = product.GetEmptySlot();
		euiScatterEffect scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
		if( scatterEffect != null && slot != null ) {
			// The slot's world position is converted into UI space to give the bullet its target.
			Vector3 target_pos = SingletonMonoBehaviour<nguiMng>.instance.PositionUW2U( slot.SlotGameObject.transform.position );

			// マテリアルの消費
			euiBaseUtil.DelItem( desc_recipe.mat1_id, desc_recipe.mat1_num );
			euiBaseUtil.DelItem( desc_recipe.mat2_id, desc_recipe.mat2_num );
			euiBaseUtil.DelItem( desc_recipe.mat3_id, desc_recipe.mat3_num );
			euiBaseUtil.DelItem( desc_recipe.mat4_id, desc_recipe.mat4_num );

			int bullet_count = 1;
			euiScatterEffect.Desc desc = euiScatterEffect.GenerateDesc.Item.GenerateOther(
				world_pos,
				target_pos,
				desc_obj,
				desc_recipe.ProductItemId,
				bullet_count,
				offset_renderqueue,
				null, null, null,
				cb,
				null
				);
			scatterEffect.CreateFromUI( desc );

			// The slot is flagged in advance, while the real reservation comes later from
			// CoroutineAddReserve.
			slot.AdvanceReserve = true;
			product.RequestUpdate = true;

			UpdateListDark();
		}

		// With no free slot the warning popup is shown and the buttons are re-enabled; the reserve
		// coroutine finds no slot to fill and resets the process state once the start is answered.
		if( slot == null ) {
			// スロットが無い場合エラー表示
			OpenPopupUI( euiBaseConfirmPopup.TYPE.WAR_SLOT );
			SetProductExecState( true );
			StartCoroutine( CoroutineAddReserve( product, desc_recipe ) );
		}
		// The short scene is closed on both the slot and no-slot paths.
		if( _co_short != null ) {
			_co_short.UICloseStart();
		}

		// The marker is cleared here even if the reserve coroutine is still waiting. From this
		// point new touches are held back only by isProduceProcess.
		coroutineStartExec = null;
	}
	/** ユーザデータ通信系 */
	/**
	 * 通信）生産開始通知コールバック
	 */
	private void CBStudioProduce( CommData data ) {
		// Reaching COMM_END releases any CoroutineAddReserve waiting for this answer.
		isProduceProcess = PRODUCE_PROCESS_COMM_END;
		this.produceProcessNowTime = EarthUtil.NowDateTime();
		produceProcessSeqno = SessionUtil.JsonToStudioProduce( data );
	}
	/**
	 * (チュートリアル・ローカル用)
	 * 生産開始通知処理
	 */
	private void CBStudioProduce_Local() {
		// Releases waiting reserve coroutines exactly as the server callback does, but leaves the
		// sequence number untouched.
		isProduceProcess = PRODUCE_PROCESS_COMM_END;
		this.produceProcessNowTime = EarthUtil.NowDateTime();
	}
	/** 花吹雪通過・終了コールバック連携 */
	/**
	 * 短時間以外の花吹雪用吹っ飛びBulletの終了通知
	 */
	private void CallbackFinishBullet_Recipe( euiScatterEffect.Desc desc ) {
		euiBaseProduct product = m_co_Product;
		// The recipe comes from the list item on the GameObject that launched the bullet. A
		// missing object, component or recipe drops the reservation silently.
		if( desc.obj == null ) {
			return;
		}
		euiBaseListItem item = desc.obj.GetComponent<euiBaseListItem>();
		if( item == null) {
			return;
		}
		entityRecipe recipe = item.Recipe;
		if( recipe == null ) {
			return;
		}
		this.StartCoroutine( CoroutineAddReserve( product, recipe ) );
	}
	/**
	 * 短時間用の花吹雪用吹っ飛びBulletの終了通知
	 */
	private void CallbackFinishBullet_RecipeShort( euiScatterEffect.Desc desc ) {
		euiBaseProduct product = m_co_Product;
		if( desc.obj == null ) {
			return;
		}
		euiBaseListItemShort item = desc.obj.GetComponent<euiBaseListItemShort>();
		if( item == null) {
			return;
		}
		entityRecipe recipe = item.Recipe;
		if( recipe == null ) {
			return;
		}
		// The short variant refreshes the list badges before reserving.
		this.UpdateListDark();
		this.StartCoroutine( CoroutineAddReserve( product, recipe ) );
	}
	/**
	 * 通信）生産開始通知コールバック待ちと予約データ挿入
	 */
	private IEnumerator CoroutineAddReserve( euiBaseProduct product, entityRecipe recipe ) {
		// Polls once per frame end and keeps waiting as long as the state stays below COMM_END. If
		// the answer arrives three frames later, the loop runs three times.
		while( this.isProduceProcess < PRODUCE_PROCESS_COMM_END ) {
			yield return new WaitForEndOfFrame();
		}
		// 仕掛り品を追加する
		if( product.AddReserve( recipe ) ) {
			product.RequestUpdate = true;
			SingletonMonoBehaviour<dbPlantUser>.instance.StartMonitorProductionStatusItem();
		}
		this.SetProductExecState( true );
		// Returning to NONE lets OnTouchRecipe accept the next touch.
		isProduceProcess = PRODUCE_PROCESS_NONE;
	}

	/**
	 * レシピリスト項目タッチ
	 */
	private void OnTouchRecipe( euiIconItem euiIcon ) {
		if( this.IsProductExec() ) {
			return;
		}
		euiBaseListItemShort s_item = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseListItemShort>();
		if( s_item != null ) {
			// A touch that arrives while the short scene is open or closing only cancels its
			// pending close coroutine and is consumed.
			if( s_item.IsPlay() || s_item.IsCloseNow() || s_item.m_closeAnimCor != null ) {
				if( s_item.m_closeAnimCor != null ) {
					CoroutineMng.Stop( s_item.m_closeAnimCor );
					s_item.m_closeAnimCor = null;
				}
				return;
			}
		}

		if( !this.IsProduceReady() ) {
			return;
		}

		string itemCode = euiIcon.GetItemId;
		// The recipe may be null. The short scene still opens, and Coroutine_ProductExec handles a
		// null recipe by resetting the state.
		entityRecipe recipe = SingletonMonoBehaviour<dbRecipe>.instance.GetRecipeFromProductItemId( this.PlantID, itemCode );

		//面板逻辑
		//変更内容により引数をProductItemIdへ変更
		s_item = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseListItemShort>();
		s_item.Recipe = recipe;
		s_item.SlotNo = this.SlotNo;
		s_item.PlantID = this.PlantID;
		s_item.FadeValue = 0.4f;
		StartCoroutine( s_item.UIOpen() );
	}

	public static void DialogTakeComplete() {
		msgInfo msg = new msgInfo("SYS_PRODUCE_WARNING_01",eMsgKind.NORMAL);
		msgInfo yes = new msgInfo("SYS_YES",eMsgKind.NORMAL);
		// Shows a dialog with a single yes button. The callback closes this screen and the short
		// scene whatever the answer.
		Earth.Dialog.Disp(msg,yes,DialogTakeCompleteCB);
	}

	public static void DialogTakeCompleteCB(bool ok ) {

		euiBase m_scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
		euiBaseListItemShort scene_key = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseListItemShort>();
		if( m_scene != null ) {
			m_scene.UICloseStart();
		}
		if( scene_key != null ) {
			scene_key.UICloseStart();
		}
	}
} // euiBase
