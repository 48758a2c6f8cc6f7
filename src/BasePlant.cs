/*
 * Handles touches on one plant slot in the base. Start hooks a BaseRaycast on the parent to
 * OnClickPlant and adds a Poyon bounce, and OnClickPlant picks the action from the slot's PlantID
 * and its dbPlantUser entry. An empty PlantID marks a workshop slot, which opens a curtain or
 * starts construction. Other slots open the equipment menu, collect a finished product, warn about
 * box space or open the production UI. Collecting runs GetItem as a coroutine on CoroutineMng,
 * which asks the server for the items, shows a result popup, waits for OnTapTakeProduct and
 * scatters the items.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasePlant : MonoBehaviour {

	//===================================================================================================
	//	メンバ変数
	//===================================================================================================
	BaseMng				m_baseMng = null;			// ベースマネージャへの参照
	/// <summary>
	/// Raycast on the parent object that forwards touches to OnClickPlant.
	/// </summary>
	BaseRaycast			m_raycast = null;
	Poyon				m_poyon = null;

	BaseObjectPlant		m_base_obj_plant = null;	// 植物コンポーネントへの参照

	private string m_plant_id = string.Empty;		// 植物ID
	
	//===================================================================================================
	// チュートリアル用
	//===================================================================================================
	private bool tutorial_target = false;
	/// <summary>
	/// Tutorial cursor anchor, created on first use and kept as a child of this object.
	/// </summary>
	private GameObject ofs_base_tut_cur = null;

	/// <summary>
	/// 植物ベースタイプ 数字で指定
	/// </summary>
	public int m_plant_type;

	//===================================================================================================
	//プロパティ
	//===================================================================================================
	/// <summary>
	/// ベースオブジェクト
	/// </summary>
	public BaseObjectPlant BaseObjPlant {
		get { return m_base_obj_plant; }
		set { m_base_obj_plant = value; }
	}

	/// <summary>
	/// 植物ID
	/// </summary>
	public string PlantID {
		get { return m_plant_id; }
		set { m_plant_id = value; }
	}
	/// <summary>
	/// Slot number used as the key into dbPlantUser and copied to BaseMng when a menu or popup
	/// opens.
	/// </summary>
	int		m_slot_no = 0;
	public int SlotNo {
		get { return m_slot_no; }
		set { m_slot_no = value; }
	}


	/// <summary>
	/// 工房(play/asset/studio/base/studio_outside.unity3d)用のスロットかどうか
	/// </summary>
	private bool IsKoubouSlot() {
		// OnClickPlant takes a separate branch for the workshop slot, and the tutorial helpers
		// ignore it.
		return string.IsNullOrEmpty(PlantID);
	}

	/// <summary>
	/// OnClickPlant uses this to hand out the fixed tutorial product, and GetItem uses it to skip
	/// the server request and the normal scatter callback.
	/// </summary>
	private bool IsToolTutorial() {
		//** 改造ツールチュートリアル未受注でかつ改造ツール工房ならばtrueを返す
		return !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.TUT_ItemBuild_001) && PlantID.CompareTo("PLT_ITEM") == 0;
	}

	//===================================================================================================
	// MonoBehaviourコールバック関数
	//===================================================================================================
	/// <summary>
	/// 生成
	/// </summary>
	void Start() {
		// The manager is found through the scene object named BaseMng. An existing raycast on the
		// parent is reused, or a new one is added, and its target, touch callback and pointing
		// data are then set for this plant.
		m_baseMng = GameObject.Find("BaseMng").GetComponent<BaseMng>();

		m_raycast = transform.parent.GetComponent<BaseRaycast>();

		if (m_raycast == null) {
			m_raycast = transform.parent.gameObject.AddComponent<BaseRaycast>();
		}

		m_raycast.Target = this.gameObject;
		m_raycast.m_cbTouch = OnClickPlant;
		m_raycast.RefPointingData = m_baseMng.Touch.PointingData;

		m_poyon = m_raycast.gameObject.GetComponent<Poyon>();

		// The settings are applied only when the Poyon is added here, so an existing one keeps its
		// own scale factor and sync target. The sync transform is found by path from the raycast
		// object's parent.
		if( m_poyon == null )
		{
			m_poyon = m_raycast.gameObject.AddComponent<Poyon>();
			m_poyon.ScaleFactor = 0.1f;

			var parent_obj = m_poyon.transform.parent.FindChild("offset_miki/base_k_00");
			m_poyon.SetSyncTrans(parent_obj);
		}
	}
	/// <summary>
	/// 解放処理
	/// </summary>
	void OnDestroy() {
		// Clearing the manager makes the menu close callbacks skip their camera move once this
		// object is gone.
		m_baseMng =  null;

		if( m_ProductionResult != null )
		{
			m_ProductionResult.EndScene();
			m_ProductionResult = null;
		}
		if(m_ProductionResultEffect != null)
		{
			m_ProductionResultEffect.EndScene();
			m_ProductionResultEffect = null;
		}
		// The coroutine runs on CoroutineMng rather than on this component, so it would keep
		// running after this object is destroyed unless it is stopped here.
		if(coroutineGetItem != null)
		{
			SingletonMonoBehaviour<CoroutineMng>.instance.StopCoroutine(coroutineGetItem);
			coroutineGetItem = null;
		}
	}
	
	public GameObject SetTutorialCursor( string plant_id )
	{
		GameObject ret_obj = null;

		// Acts only for a non-workshop slot whose PlantID equals plant_id and returns null in
		// every other case. The anchor is placed 400 units above this object with zero local
		// scale.
		if( !IsKoubouSlot() && PlantID.CompareTo( plant_id ) == 0 )
		{
			if( ofs_base_tut_cur == null )
			{
				ofs_base_tut_cur = new GameObject("Offset_Base_Tut_Cur");
			}

			ofs_base_tut_cur.transform.parent = transform;
			ofs_base_tut_cur.transform.localPosition = new Vector3( 0.0f, 400.0f, 0.0f );
			ofs_base_tut_cur.transform.localRotation = Quaternion.identity;
			ofs_base_tut_cur.transform.localScale = Vector3.zero;
			ret_obj = ofs_base_tut_cur;
		}
		return ret_obj;
	}

	public bool SetTutorialTouchLimit( string target_id )
	{
		bool result = false;

		// Marks this slot as the tutorial target, and OnClickPlant passes that mark to the
		// tutorial's IsDontTouch check.
		if( !IsKoubouSlot() && PlantID.CompareTo( target_id ) == 0 )
		{
			tutorial_target = true;
			result = true;
		}
		return result;
	}

	public void ResetTutorial()
	{
		tutorial_target = false;
		// The field is not set to null, but once Unity finishes destroying the object its
		// overloaded null check lets SetTutorialCursor create a new anchor.
		if( ofs_base_tut_cur != null )
		{
			GameObject.Destroy( ofs_base_tut_cur );
		}
	}

	/// <summary>
	/// アイテムゲット終了
	/// </summary>
	public bool IsGetItemEnd()
	{
		// Returns false from the start of GetItem until it finishes or aborts, and also before any
		// collection has run, because the field starts out false.
		return m_isGetComplete;
	}

	/// <summary>
	/// ベースオブジェクト設定
	/// </summary>
	public void SetBaseObjectPlant(BaseObjectPlant _base_obj_plant) {
		m_base_obj_plant = _base_obj_plant;
	}

	private bool CheckSelectPlant()
	{
		// While euiBase is playing, only the plant whose PlantID matches the one stored on BaseMng
		// passes. While any listed menu scene is playing, every plant fails; otherwise the touch
		// is allowed.
		bool ret = true;

		// 伝説の武具のUI処理中に、建物をタッチしてしまう対策
		if( SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene< euiBase >() )
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>().PlantID !=  PlantID )
			{
				ret = false;
			}
		}
		else if( 
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiBaseMenu>() || 
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiEquipmentBuildup>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiEquipmentEvolution>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiSkillBuildup>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiEquipmentBreak>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiItemSell>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiGacya>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiCharaMake>()|| 
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiGemShop>())
		{
			// それ以外の時に、工房をタッチしてしまうのではじく
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// 類似のギミックはe_TW_Tutorial_OnTouchObjectを参照して下さい
	/// </summary>
	public void OnClickPlant( GameObject obj ) { 

		euiBase baseUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
		bool check_select = CheckSelectPlant();
		entityPlantUser entity = SingletonMonoBehaviour<dbPlantUser>.instance.Get(SlotNo);

		// Workshop slot: acts only when the instance carries BaseStartBuilding. An unconfirmed
		// completion opens the curtain, and an empty slot starts constructing PLT_EQUIP.
		if (IsKoubouSlot()) {
			var info = BaseObjPlant.Instance.GetComponent<BaseStartBuilding>();
			if (info != null)
			{
				// 未確認の完了ゲットがある場合
				if (entity.IsUnconfirmedCompletion())
				{
					info.startOpenCurtain = true;
				}
				else if (entity.InStateEmpty())
				{
					SingletonMonoBehaviour<dbPlantUser>.instance.ConstructionPlant(SlotNo, "PLT_EQUIP");
				}
			}
		}
		else if (!IsKoubouSlot() && BaseMng.IsBasePlay(true, false, false) && check_select && !m_baseMng.IsPlayItemBoxButton()) {
			bool dont_touch = false;
			// The tutorial can block the touch. When it is allowed, the plant bounces, the touch
			// sound plays and tutorial mode records the selection.
			dont_touch = m_baseMng.Tutorial.IsDontTouch( m_baseMng, tutorial_target );

			if( !dont_touch )
			{
				m_poyon.poyonStart();
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seHOME_TOUCH", -1, -1);

				if( m_baseMng.Tutorial.Mode )
				{
					m_baseMng.Tutorial.Selected = true;
				}
				// ★★見た目と同じ判定にすること
				if( PlantID.CompareTo("PLT_EQUIP") == 0 )
				{
					OpenEquipMenuUI();
				}
				else if( PlantID.CompareTo("PLT_SKILL") == 0 )
				{
				}
				else
				{
					// 作製完了済み
					bool left_material = false;
					entityRecipe recipe = null;
					long seqno = 0;
					int product_num = 1;
					string product_id = null;
					// Only a completed entity yields a product; otherwise recipe and product_id
					// stay null and the touch opens recipe selection.
					if ((entity != null) && entity.IsCompleted()) {
						// チュートリアル作製完了時は改造ツールを一個固定で入れる
						if (IsToolTutorial())
						{
							// In the tool tutorial the recipe and a single ITMT0012 are fixed, and
							// the box space check is skipped.
							recipe = SingletonMonoBehaviour<dbRecipe>.instance.Get("REC_0013");
							product_num = 1;
							product_id = "ITMT0012";
						}
						else
						{
							entityPlantUser.productData prod_data = entity.GetCompleteData(false);
							if( prod_data != null )
							{
								recipe = prod_data.recipe;
								seqno = prod_data.seqno;
								product_id = prod_data.product_id;
								product_num = prod_data.product_num;
							}

							// ボックス空き容量チェック
							if (!string.IsNullOrEmpty(product_id)) {
								// Compares the product count with how many more of that item the
								// user can hold. Making 3 with room for 2 sets left_material, so
								// the confirm popup opens instead of collecting.
								int empty = SingletonMonoBehaviour<dbUser>.instance.NumberThatCanHaveItem(product_id);
								if (product_num > empty) {
									left_material = true;
								}
							}
						}
					}

					// Only one outcome happens: a popup when the box lacks room, collection when
					// both a recipe and a product are known, and the production UI otherwise.
					if ( left_material ) {
						// 部屋の明け渡しできるかをチェックする
						if (baseUI != null) {
							m_baseMng.SlotNo = SlotNo;
							
							// 現在の材料アイテムを置いておけるかチェック
							baseUI.OpenPopupUI( euiBaseConfirmPopup.TYPE.WAR_HAVE_AFTER );
						}
					}
					else if (recipe != null && !string.IsNullOrEmpty(product_id)) {
						// 完成品ゲット
						GetCompleteProduct(seqno, product_id, product_num);
					}
					else {
						// レシピ選択
						OpenProducePlantUI();
					}
				}
			}
		}
	}

	/// <summary>
	/// スフィアの武器、防具メニューを開く。
	/// </summary>
	public void OpenEquipMenuUI() {
		euiBaseMenu equipMenu = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>();
		
		if( equipMenu != null ) {
			equipMenu.m_Type = euiBaseMenu.MENU_TYPE.EQUIP;

			m_baseMng.PlantID = PlantID;
			m_baseMng.SlotNo = SlotNo;
			equipMenu.FadeValue = 1.0f;
			// When the menu closes, the camera dollies back toward this plant with other values;
			// the null check covers a plant destroyed while the menu was open.
			equipMenu.m_cbUICloseFinish = ()=>
			{
				if( m_baseMng != null )
				{
					m_baseMng.StartDollyCamera(this.transform, 100, 30, 0,0);
				}
			};

		    equipMenu.SetAnim(true);
			equipMenu.UIOpenStart(false);

			// While the menu is open, the camera dollies to this plant and clamping is turned off.
			m_baseMng.StartDollyCamera(this.transform, 190, 20, 0.5f, 0.0f);
			m_baseMng.CameraClampMode = false;
		}
	}

	/// <summary>
	/// ギアの製造メニューを開く。
	/// </summary>
	public void OpenProducePlantUI() {
		euiBase baseUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
		// Opens only while the base is in play and euiBase exists but is not already playing; the
		// close callback and camera setup follow OpenEquipMenuUI.
		if (BaseMng.IsBasePlay(false, false, false) && baseUI != null && !baseUI.Play) {
			m_baseMng.PlantID = PlantID;
			m_baseMng.SlotNo = SlotNo;
			baseUI.FadeValue = 1.0f;
			baseUI.m_cbUICloseFinish = ()=>
			{
				if( m_baseMng != null )
				{
					m_baseMng.StartDollyCamera(this.transform, 190, 30, 0.5f,0);
				}
			};

			baseUI.UIOpenStart(false);

			m_baseMng.StartDollyCamera(this.transform, 190, 20, 0.5f, 0.0f);
			m_baseMng.CameraClampMode = false;

			// The item, cook and accessory rooms also start their reserved Lua function, and other
			// plant ids start none.
			if (PlantID.CompareTo("PLT_ITEM") == 0)
			{
				SingletonMonoBehaviour<LuaMng>.instance.CreateFromBase(LuaMng.eReservedFunction.Base_ToolRoom_Touch);
			}
			else if (PlantID.CompareTo("PLT_COOK") == 0)
			{
				SingletonMonoBehaviour<LuaMng>.instance.CreateFromBase(LuaMng.eReservedFunction.Base_KitchenRoom_Touch);
			}
			else if (PlantID.CompareTo("PLT_ACCESSARY") == 0)
			{
				SingletonMonoBehaviour<LuaMng>.instance.CreateFromBase(LuaMng.eReservedFunction.Base_AccessoryRoom_Touch);
			}
		}
	}

	/// <summary>
	/// アイテムゲット
	/// </summary>
	public void GetCompleteProduct(long seqno, string product_id, int pro_num) {

		entityPlantUser entity = SingletonMonoBehaviour<dbPlantUser>.instance.Get(SlotNo);
		if( m_base_obj_plant != null )
		{
			// Collection starts only when the plant component and its current sprite both exist,
			// and the sprite's world position is where the scattered items begin.
			// GetCompleteData(true) is called on the entity just before the coroutine starts.
			Transform trans = m_base_obj_plant.GetCurrentSprite();
			if( trans != null ) {
				entity.GetCompleteData(true);
				coroutineGetItem = GetItem(PlantID, seqno, product_id, pro_num, trans.position);
				SingletonMonoBehaviour<CoroutineMng>.instance.StartCoroutine(coroutineGetItem);
			}
		}

		// 演出用アイテムスプライトを破棄
		if( BaseObjPlant != null )
		{
			// The item sprite is reset even when no coroutine was started.
			BaseObjPlant.ResetItemSprite();
		}

		// 明け渡します
		if( !SingletonMonoBehaviour<dbPlantUser>.instance.IsCompletedAll() )
		{
			SingletonMonoBehaviour<dbPlantUser>.instance.CBOutOfStockFunc();
		}
	}

	// 結果をタップしたら
	public void OnTapTakeProduct()
	{
		// Called by the fall-through presses of both the popup and the result scene; GetItem waits
		// for this flag.
		m_isTapComplete = true;
	}

	// 取得中断時に表示とフラグを戻す
	private void EndGetItemAborted()
	{
		// Restores the top UI that GetItem hid and sets the same end flags as a normal finish, so
		// IsGetItemEnd turns true and OnDestroy has nothing to stop.
		Earth.TopUI.Menu.Disp();
		Earth.TopUI.Status.Disp();
		m_isGetComplete = true;
		coroutineGetItem = null;
		m_baseMng.EndGetItemFlag();
	}

	/// <summary>
	/// 製作したアイテムを取得する
	/// </summary>
	private IEnumerator GetItem(string plant_id, long seqno, string id, int num, Vector3 world_pos) {
		// Hides the top menu and status and raises BaseMng's get-item flag; both the abort path
		// and the normal finish undo these.
		Earth.TopUI.Menu.DispOff();
		Earth.TopUI.Status.DispOff();
		m_baseMng.StartGetItemFlag();
		m_isGetComplete = false;
		// 取得データが入ります
		List<commUniqueItem> takeList = null;

		// サーバーからのレスポンスを待つ
		if (!IsToolTutorial()) {
			//** 通常時
			CommData comm_data = SessionMng.instance.StudioTake(null, plant_id, seqno);
			// Polls the request once per frame; a failed request or an empty take list aborts
			// through EndGetItemAborted.
			while( comm_data.IsConnecting() ) {
				yield return new WaitForEndOfFrame();
			}

			// 通信エラー時はこちらで独自にダイアログを出さない。
			if( !comm_data.IsSuccess()) {
				EndGetItemAborted();
				yield break;
			}

			// 取得処理
			takeList = SessionUtil.JsonToStudioTake(comm_data);
			if(takeList == null || takeList.Count <= 0) {
				EndGetItemAborted();
				yield break;
			}
		}

		// 製造レアリティ取得
		GAMEDEFINE_EXT.eEncounterTreasureRare rare = 0;

		List<commStudioProduct> comm_list = SingletonMonoBehaviour<dbPlantUser>.instance.GetCommStudioProductList(plant_id);
		if( comm_list != null && comm_list.Count > 0 )
		{
			commStudioProduct product = comm_list.Find( (commStudioProduct a)=> {
				return a.seqno == seqno;
			} );
			rare = (GAMEDEFINE_EXT.eEncounterTreasureRare)product.rare;
		}

		// Takeしたアイテムのidを取得/usrn3191対応
		string item_id =  null;
		if(takeList == null){
			item_id = "ITMT0012";
		} else {
			item_id = takeList[0].itemId;
		}

		// 完了ダイアログ
		euiBaseConfirmPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBaseConfirmPopup>();
		popupUI.m_onFallThroughPress = OnTapTakeProduct;

		string result_ef = null;
		// Only RARE and SUPPER_RARE name an effect, and for any other rarity result_ef stays null.
		switch( rare )
		{
		case GAMEDEFINE_EXT.eEncounterTreasureRare.RARE:result_ef = "Alchemy_Success_N";break;
		case GAMEDEFINE_EXT.eEncounterTreasureRare.SUPPER_RARE:result_ef = "Alchemy_Success_G";break;
		}



		float scr_scale = uiUtil.screenScale;

		popupUI.m_type = euiBaseConfirmPopup.TYPE.COMPLETE;
		popupUI.m_itemId = item_id;
		if (takeList == null) {
			popupUI.m_cnt = 1;
		} else {
			popupUI.m_cnt = takeList[0].cnt;
		}
		popupUI.FadeValue = 0.4f;
		popupUI.StartScene();
		popupUI.UIOpenStart(false);

		m_ProductionResult = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBaseSimpleObject>(5000);
		m_ProductionResult.m_prefabName = result_ef;
		m_ProductionResult.m_onFallThroughPress = OnTapTakeProduct;
		m_ProductionResult.StartScene();

		m_ProductionResultEffect = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBaseSimpleObject>(2000);
		m_ProductionResultEffect.m_prefabName = "ef_"+result_ef;
		m_ProductionResultEffect.StartScene();
		m_ProductionResultEffect.transform.localScale = new Vector3( scr_scale, scr_scale, scr_scale );

		// ダイアログエフェクトを上に隠す
		m_ProductionResultEffect.DispObject( null, null );
		m_ProductionResult.DispObject( null, null );
		m_ProductionResult.transform.localScale = new Vector3( scr_scale, scr_scale, scr_scale );
		// Vertical offset of the result by item kind: 270 for protectors, 380 for weapons with the
		// tap prompt moved from -400 to -440, and 200 otherwise, so the starting 100 is always
		// replaced.
		float y = 100;
		float touch_y = -400;
		if(Earth.Item.IsProtector(item_id))
		{
			y = 270;
		}
		else if(Earth.Item.IsWeapon(item_id))
		{
			touch_y = -440;
			y = 380;
		}else{
			y = 200;
		}
		m_ProductionResult.SetupTrans(new Vector3(0, y), 1.0f);
		m_ProductionResultEffect.SetupTrans(new Vector3(0, y), 1.0f);

		yield return new WaitForSeconds( 0.5f );
		Earth.GacyaUI.GacyaTouchNext.Disp( touch_y, false );

		// 結果を見せる
		m_isTapComplete = false;
		while( !m_isTapComplete )
		{
			yield return new WaitForEndOfFrame();
		}
		// After the tap, the popup takes the product and both result scenes are hidden, ended and
		// released before the top UI comes back.
		popupUI.OnTouchTakeProduct();

		Earth.GacyaUI.GacyaTouchNext.DispOff();
		m_ProductionResultEffect.DispOffObject( false );
		m_ProductionResult.DispOffObject( false );
		m_ProductionResultEffect.EndScene();
		m_ProductionResult.EndScene();
		m_ProductionResultEffect = null;
		m_ProductionResult = null;
		Earth.TopUI.Menu.Disp();
		Earth.TopUI.Status.Disp();

		// Without a take list, one item is scattered with count 1. The finish callback skips the
		// normal item handling and the UI refresh during the tool tutorial.
		if (takeList == null) {
			// エフェクトを発動してアイテムをゲット
			euiScatterEffect scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
			if(scatterEffect!=null)
			{
				euiScatterEffect.Desc desc = euiScatterEffect.GenerateDesc.Item.Generate(
					euiScatterEffect.eTYPE.ITEM
					,world_pos
					,null
					,Earth.Item.GetItemId(item_id)
					,1
					,callbackFinishBullet:(euiScatterEffect.Desc cbDesc)=>
						{
							if (!IsToolTutorial())
							{
								euiScatterEffect.GenerateDesc.Item.Callback_FinishBullet(cbDesc);
								euiBase scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
								if (scene != null && scene.Play) {
									scene.Refresh();
								}
							}
						}
					);
				scatterEffect.CreateFromUI(desc);
			}
		} else {
			// Each taken item gets its own scatter effect with its own count, and entries with a
			// positive id also carry their unique data.
			foreach (commUniqueItem item in takeList) {
				item_id =  item.itemId;
				// エフェクトを発動してアイテムをゲット
				euiScatterEffect scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
				if(scatterEffect!=null)
				{
					euiScatterEffect.Desc desc = euiScatterEffect.GenerateDesc.Item.Generate(
						euiScatterEffect.eTYPE.ITEM
						,world_pos
						,null
						,Earth.Item.GetItemId(item_id)
						,item.cnt
						,callbackFinishBullet:(euiScatterEffect.Desc cbDesc)=>
							{
								if (!IsToolTutorial())
								{
									euiScatterEffect.GenerateDesc.Item.Callback_FinishBullet(cbDesc);
									euiBase scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
									if (scene != null && scene.Play) {
										scene.Refresh();
									}
								}
							}
						);
					if(item.id>0){desc.SetUnique(item);}
					scatterEffect.CreateFromUI(desc);
				}
			}
		}
		// After the loop, item_id holds the last taken item, so the get sound is chosen from that
		// item.
		SingletonMonoBehaviour<SoundMng>.instance.PlayItemGetSound(Earth.Item.GetItemId(item_id));
		m_isGetComplete = true;
		coroutineGetItem = null;
		m_baseMng.EndGetItemFlag();
	}
	
	//===================================================================================================
	//	入力関連
	//===================================================================================================
	/// <summary>
	/// 毎フレーム更新
	/// </summary>
	void Update() {
		// Keeps the raycast's pointing data in step with BaseMng's touch data every frame.
		m_raycast.RefPointingData = m_baseMng.Touch.PointingData;
	}

	//===================================================================================================
	//	メンバ変数
	//===================================================================================================
	bool				m_isTapComplete;
	/// <summary>
	/// Result scenes created by GetItem; OnDestroy ends any that are still open.
	/// </summary>
	euiBaseSimpleObject	m_ProductionResult			= null;
	euiBaseSimpleObject	m_ProductionResultEffect	= null;
	bool				m_isGetComplete				= false;
	/// <summary>
	/// Handle of the running GetItem coroutine, cleared when it finishes or aborts.
	/// </summary>
	IEnumerator			coroutineGetItem;
}
