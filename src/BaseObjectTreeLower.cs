/*
 * Builds and drives the lower section of a base tree object: the shop, house and sell signboards,
 * two shopkeeper NPCs and a TP banner. Awake creates one BaseSimpleUI per label slot, each bound
 * to the BaseMng on the same GameObject. ObjSetup waits until every label resource reports loaded,
 * then builds the name plates under offset_service, configures the NPC builders and moves m_state
 * to UPDATE. After that, ObjUpdate adds poyon and touch components once touch pointing data
 * exists. It also shows or hides the labels to match the current scene and fade, and places the TP
 * banner once the base's network request has finished.
 */
using UnityEngine;


public class BaseObjectTreeLower : BaseObject {

	//ラベル表示
	enum RES_LABEL
	{
		RES_LABEL_SHOP = 0,
		RES_LABEL_HOUSE,
		RES_LABEL_SELL,
		RES_TP_BANNER,

		RES_MAX,
	}

	/// <summary>
	/// One label UI per RES_LABEL value; the enum values are used directly as indexes, so shop,
	/// house and sell occupy slots 0, 1 and 2, and the TP banner occupies slot 3.
	/// </summary>
	private BaseSimpleUI[] m_ui = new BaseSimpleUI[(int)RES_LABEL.RES_MAX];

	private bool setup_poyon = false;//プヨンセットアップ用
	private bool setup_touch = false;//touchcomセットアップ用

	private string nameLabel;

	/// <summary>
	/// BaseMng taken from this same GameObject in Awake; ObjUpdate checks it for null before using
	/// it.
	/// </summary>
	private BaseMng m_base_mng;

	public BaseObjectTreeLower()
	{
	}

	private void Awake()
	{
		// base の取得
		m_base_mng = this.gameObject.GetComponent<BaseMng>();
		
		// ラベル生成
		for ( int i = 0; i < (int)RES_LABEL.RES_MAX; i++ )
		{
			// Every slot gets its own BaseSimpleUI instance, so each label loads and owns a
			// separate UI object.
			m_ui[i] = new BaseSimpleUI();
			m_ui[i].Init( m_base_mng );
		}
	}

	private void OnDestroy(){
		ObjUnload();
	}

	/// <summary>
	/// Unloads every label and then drops the array itself, so m_ui is null once this returns.
	/// </summary>
	public void UIUnload(){

		for ( int i = 0; i < (int)RES_LABEL.RES_MAX; i++ )
		{
			m_ui[i].Unload();
			m_ui[i] = null;
		}
		m_ui = null;
	}

	public override void ObjSetup(){

		//アタッチ
		SetupHierarchy(m_attach_root.transform, m_attach_offset);

		//base
		//出店系の看板作る
		//オールロードしちゃう
		bool is_load = true;
		// The TP banner slot loads the Icon_Mpoint resource and the other slots load
		// Pro_Shop_Name. The loop does not stop at the first unloaded entry, so a load check is
		// issued for every slot on each call.
		for ( int i = 0; i < (int)RES_LABEL.RES_MAX; i++ ){
			string name = ((int)RES_LABEL.RES_TP_BANNER == i) ? "Icon_Mpoint" : "Pro_Shop_Name";
			if( false == m_ui[i].IsLoad( name , 10 ) ){
				is_load = false;
			}
		}

		// Returning here leaves m_state unchanged, so the signboards and NPCs are not built until
		// all four labels report loaded.
		if( is_load == false ){
			return;
		}

		Transform obj_offset = Instance.transform.FindChild("offset_service");

		// n, width and pos_x are overwritten by each matching child in the loop below, while
		// font_size stays at 17 for every plate.
		int n = 0;
		bool founded = false;
		int font_size = 17;
		float width = 609;
		float pos_x = -140;

		// Each service has its own string key, signboard sprite name and pair of colours, which
		// SetupPlantName applies to the plate.
		BasePlantData.Data data_shop = new BasePlantData.Data("SYS_SERV_SHOP",
			null, "pro_signboard07", new Color(140/255f,96/255f,205/255f, 1),new Color(211/255f,128/255f,255/255f, 1));

		BasePlantData.Data data_house = new BasePlantData.Data("SYS_SERV_HOUSE",
			null, "pro_signboard08", new Color(94/255f,141/255f,205/255f, 1),new Color(128/255f,192/255f,255/255f, 1));

		BasePlantData.Data data_sell = new BasePlantData.Data("SYS_SERV_SELL",
			null, "pro_signboard06", new Color(205/255f,96/255f,96/255f, 1),new Color(255/255f,128/255f,128/255f, 1));

		BasePlantData.Data data_work = null;

		//看板作るにょ
		foreach( Transform child in obj_offset){

			founded = true;
			
			data_work = null;

			// Maps the child's name to a label slot, a plate background width and a signboard x
			// offset. For example, offset_House selects slot 1, width 560 and x -126. Any other
			// name clears founded, and that child is skipped.
			switch( child.name ){
			case "offset_Shop":
				data_work = data_shop;
				n = 0;
				width = 500;
				pos_x = -102;
				break;
			case "offset_House":
				data_work = data_house;
				n = 1;
				width = 560;
				pos_x = -126;
				break;
			case "offset_Sell":
				data_work = data_sell;
				n = 2;
				width = 410;
				pos_x = -90;
				break;
			default:
				founded = false;
				break;
			}

			if(founded == false || null==data_work )
				continue;

			Transform name_obj = child.FindChild("offset_name");

			// A service child without an offset_name transform gets no plate.
			if ( name_obj != null && m_ui[n] != null ){

				GameObject obj_name = m_ui[n].CreateUIObject ( Vector3.zero, 0.6f, name_obj, "service_name_plate" );

				Transform bord = obj_name.transform.Find( "SignBoard" );

				EarthUISprite back	//伸ばしてる
				= uiUtil.FindComponent<EarthUISprite>( obj_name.transform, "WorkShop_Back" );

				BasePlantData.SetupPlantName( obj_name, data_work, nguiMng.instance.GetScene<BaseMng>() );

				// Depth rises with the slot index, so the shop, house and sell plates sit at
				// depths 30, 31 and 32.
				m_ui[n].SetDepth( 30 + n );

				uiUtil.SetLabelFontSize( obj_name.transform, font_size );

				//幅変更
				if( null != back ){
					back.width = (int)width;
				}

				if( null != bord ){
					// Only the signboard's x position changes; its y and z values are kept.
					bord.localPosition = new Vector3(pos_x, bord.localPosition.y, bord.localPosition.z);
				}
			}
		}

		//店主NPC
		Transform npc_root = Instance.transform.FindChild("offset_npc/offset_shopkeeper");

		// The first shopkeeper is built from the waiting prefab mon0000a. When that prefab's
		// BaseUsagiDesignPattern supplies mon0000_shopkeeper, that controller replaces the
		// builder's animation controller. Each lookup that returns null simply skips the remaining
		// steps.
		if(npc_root != null){

			BaseNpcBuilder builder = npc_root.GetComponent<BaseNpcBuilder>();

			if( builder != null ){

				Object prefab_npc = FindWaitList( "mon0000a" );

				if( prefab_npc != null){
					builder.usagi	= prefab_npc;
					
					builder.startSetup = true;
					
					BaseUsagiDesignPattern design_pattern
					= ((GameObject)builder.usagi).GetComponent<BaseUsagiDesignPattern>();

					if( null != design_pattern ){
						RuntimeAnimatorController anim = design_pattern.GetRuntimeAnimatorController("mon0000_shopkeeper");

						if(anim != null){
							builder.charAnimationController = anim;
						}
					}
				}
			}
		}

		BaseNpcBuilder builderA = null;
		BaseUsagiDesignPattern pattern	= null;
		Object prefab_npca = null;

		// The second shopkeeper goes through the same steps, but only when both the builder at
		// offset_shopkeeper2 and the prefab are found.
		if (
			uiUtil.TryFindComponent(out builderA, Instance.transform, "offset_npc/offset_shopkeeper2")
			&& TryFindWaitList( out prefab_npca, "mon0000a" )
			){

			builderA.usagi = prefab_npca;
			
			builderA.startSetup = true;
			
			if (
					uiUtil.TryFindComponent( out pattern, ((GameObject)builderA.usagi).transform, null ) 
			){
				RuntimeAnimatorController anim = pattern.GetRuntimeAnimatorController("mon0000_shopkeeper");
				
				if(anim != null){
					builderA.charAnimationController = anim;
				}
			}
		}

		GraphicsUtil.ReplaceShaders( Instance, false, null, true, float.NegativeInfinity );

		// Setup counts as finished only here, after the plates and NPCs have been configured.
		m_state			= STATE.UPDATE;
	}

	public override void ObjUpdate(){

		// Both setup steps retry every frame until touch pointing data is available, and each one
		// sets its flag once it has run.
		if( false == setup_poyon ){
			PoyonSetup();
		}
		if( false == setup_touch ){
			uiOpenSetup();
		}

		bool is_view = true;
		BaseMng base_mng = nguiMng.instance.GetScene<BaseMng>();

		//装備いじってる画面系ではui消しておく
		if (
				nguiMng.instance.IsPlayScene<euiBase>() 
				|| nguiMng.instance.IsPlayScene<euiBaseMenu>() 
				|| nguiMng.instance.IsPlayScene<euiSkillBuildup>()
				|| nguiMng.instance.IsPlayScene<euiSkillBuildup>()
				|| nguiMng.instance.IsPlayScene<euiEquipmentBreak>()
				|| nguiMng.instance.IsPlayScene<euiEquipmentBuildup>()
				|| nguiMng.instance.IsPlayScene<euiEquipmentEvolution>() 
				|| nguiMng.instance.IsPlayScene<euiItemSell>() 
				|| base_mng.IsNewRecipeEffect() 
				|| base_mng.IsPlayAddSlot()
				|| base_mng.IsPlayMagicEffect() 
		)
		{
			is_view = false;
		}
		else{
			is_view = true;
		}
		
		if( nguiMng.instance.IsFadePlay() 
		   || nguiMng.instance.IsFade()
		   ){
			is_view = false;
		}

		//壊された後で存在しないものを弄ろうとしてんじゃねぇ
		for( int i = 0; i < m_ui.Length; i++ ){

			// Null labels, labels with no GameObject yet, and labels already in the wanted state
			// are skipped, so SetActive runs only when the visibility actually changes.
			if( null == m_ui[i] || null == m_ui[i].m_go || is_view == m_ui[i].m_go.activeSelf )
				continue;

			uiUtil.SetActive( m_ui[i].m_go, is_view );
		}

		if( null != m_base_mng )
		{
			// The item box button follows the same visibility as the labels.
			m_base_mng.DispItemBoxButton( is_view );
		}

		SetupTPBanner();
	}

	/// <summary>
	/// プヨンセットアップ
	/// </summary>
	private void PoyonSetup()
	{
		if( nguiMng.instance.GetScene<BaseMng>().Touch.PointingData != null )
		{
			//プヨンを適用する
			Transform obj_offset = Instance.transform.FindChild( "offset_service" );
			// Every service child except offset_Plesent receives the poyon component.
			foreach( Transform child in obj_offset )
			{
				//ぷよんを入れてはいけない部分
				if( child.name == "offset_Plesent" ){
					//プレゼント箱を飛ばす
					continue;
				}
				
				//プヨン
				BaseMng.AddComponentPoyon( child );
			}
			setup_poyon = true;
		}
	}


	/// <summary>
	/// タッチアップ
	/// </summary>
	private void uiOpenSetup()
	{
		if( nguiMng.instance.GetScene<BaseMng>().Touch.PointingData != null ){
			//タッチを適用する
			Transform		obj_offset	= Instance.transform.FindChild("offset_service");

			foreach( Transform child in obj_offset)
			{
				// Every service child gets a BaseService, but only the shop, house and sell
				// children are wired to its click handlers.
				BaseService comp_service = uiUtil.AddComponent<BaseService>(child, true);
				
				if(comp_service == null){
					continue;
				}

				switch( child.name )
				{
				case "offset_Shop":
					AddComponentTouch( child, comp_service.OnClick_offset_Shop );
					break;
				case "offset_House":
					AddComponentTouch( child, comp_service.OnClick_offset_House );
					break;
				case "offset_Sell":
					AddComponentTouch( child, comp_service.OnClick_offset_Sell );
					break;
				}
			}
			setup_touch = true;
		}
	}

	/// <summary>
	/// BaseRaycastをアタッチしてタッチ設定をする
	/// </summary>
	public void AddComponentTouch( Transform trans, string name )
	{
		//タッチ用コンポーネントをアタッチ
		BaseRaycast rayc = trans.GetComponent<BaseRaycast>();
		if( rayc == null ){
			rayc = trans.gameObject.AddComponent<BaseRaycast>();
		}

		//情報再取得用フラグセット
		BaseSetupRefPointData data = trans.GetComponent<BaseSetupRefPointData>();
		if( data == null ){
			data = trans.gameObject.AddComponent<BaseSetupRefPointData>();
		}
		data.setup = false;

		//処理転送先オブジェクト
		rayc.Target = rayc.gameObject;

		//タッチされる関数名
		rayc.Message = "OnClick_"+name;

		//タッチ時に渡すオブジェクトがnullだと動作しない
		//dummyにした
		BaseService service = trans.gameObject.GetComponent<BaseService>();
		if( service == null ){
			trans.gameObject.AddComponent<BaseService>();
		}
	}

	/// <summary>
	/// BaseRaycastをアタッチしてタッチ設定をする
	/// </summary>
	public void AddComponentTouch( Transform trans, BaseRaycast.OnTouchProc cbTouch )
	{
		if( cbTouch == null ){
			return;
		}

		//タッチ用コンポーネントをアタッチ
		BaseRaycast rayc = trans.GetComponent<BaseRaycast>();
		if( rayc == null ){
			rayc = trans.gameObject.AddComponent<BaseRaycast>();
		}
		
		//情報再取得用フラグセット
		BaseSetupRefPointData data = trans.GetComponent<BaseSetupRefPointData>();
		if( data == null ){
			data = trans.gameObject.AddComponent<BaseSetupRefPointData>();
		}
		data.setup = false;
		
		//処理転送先オブジェクト
		rayc.Target = rayc.gameObject;
		
		//タッチ時のコールバック
		rayc.m_cbTouch = cbTouch;
		
		//タッチ時に渡すオブジェクトがnullだと動作しない
		//dummyにした
		BaseService service = trans.gameObject.GetComponent<BaseService>();
		if( service == null )
		{
			trans.gameObject.AddComponent<BaseService>();
		}
	}

	//TPバナーが表示済みならリクエストしない
	bool isSetupedTPBanner = false;

	/// <summary>
	/// Called from every ObjUpdate. It waits while the BaseMng on this GameObject is still
	/// connecting, then builds the banner only when the request succeeded.
	/// </summary>
	private void SetupTPBanner()
	{
		if( false == isSetupedTPBanner )
		{
			BaseMng manager = this.gameObject.GetComponent<BaseMng>();

			if( manager == null )
				return;

			//ネットワーク待ち中は何もしない(TPバナーのレスポンスを待っている)
			if( manager.isConnect )
				return;

			//ネットワーク通信が成功ならTPバナーを設定
			if( manager.isSuccess )
			{
				SetupTPBunnerSprite();
			}

			//セットアップ設定
			isSetupedTPBanner = true;
		}
	}

	/// <summary>
	/// TPバナーをセットアップ
	/// </summary>
	void SetupTPBunnerSprite()
	{
		BaseMng base_mng = this.gameObject.GetComponent<BaseMng>();

		if( base_mng == null )
			return;

		// 看板の位置に配置する
		GameObject tptb = m_ui[(int)RES_LABEL.RES_TP_BANNER].Create( m_ui[(int)RES_LABEL.RES_LABEL_SELL].m_go.transform );

		if( tptb != null )
		{
			// Fixed offset from the sell signboard, with unit scale so the parent's scale alone
			// decides the banner's size.
			tptb.transform.localPosition	= new Vector3( 139, 24, 0 );
			tptb.transform.localScale		= Vector3.one;
		}
	}
}
