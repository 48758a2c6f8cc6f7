/*
 * Drives one workshop slot in the base view. ObjSetup polls until the wait list, the name plate
 * and both UI assets are loaded, then attaches the instance to the slot's board, adds BasePlant
 * and the animator setup, and builds the name plate plus either a time balloon (product workshops)
 * or a probability label (PLT_EQUIP, PLT_SKILL), and finally sets m_state to UPDATE. Each
 * ObjUpdate call then reads dbPlantUser to switch work and focus animations, show remaining
 * production time, create completed item sprites once loaded, and add the workshop object to an
 * empty slot. CBOnComplete, ProduceInfoDisp and the sprite helpers share m_completed_item_setuped,
 * m_on_complete, m_proRemainState and m_load_remain_sprite.
 */
using UnityEngine;
using System.Collections.Generic;



public class BaseObjectPlant : BaseObject
{

	//! 最大深度.
	private	const	int		sprite_depth_max	= 20;


	/// <summary>
	/// Indexes both m_ui and resName; RES_MAX sizes m_ui, so a new entry needs a matching resName
	/// string.
	/// </summary>
	enum RES_PRO {
		RES_PRO_REMAIN = 0,
		RES_PROBABILITY,

		RES_MAX
	}

	//! スロット番号.
	private int m_slot_no = 0;
	public int SlotNo {
		get { return m_slot_no; }
		set { m_slot_no = value; }
	}
	//! 植えているプラントのID.
	private string m_playt_id = string.Empty;
	public string PlantID {
		get { return m_playt_id; }
		set { m_playt_id = value; }
	}

	//! 植えているかどうか.
	public bool IsBuild() {
		// Exactly the inverse of IsKoubouSlot, so an empty PlantID marks the slot's placeholder
		// rather than a built plant.
		return !string.IsNullOrEmpty(PlantID);
	}

	//!	工房のスロット名を取得.
	public string KoubouSlotName() { return "base_koubou[" + SlotNo.ToString("00") + "]"; }
	private	bool	IsKoubouSlot() { return string.IsNullOrEmpty(PlantID); }

	//! 料理工房かどうか.
	private	bool IsProductKoubou() {
		// Only PLT_EQUIP and PLT_SKILL return false; any other ID, including an empty one, counts
		// as a product workshop and uses the time balloon in m_ui[0].
		if(PlantID == "PLT_EQUIP")	return false;
		if(PlantID == "PLT_SKILL")	return false;
		return true;
	}

	//! リソース名の定義.
	private string[] resName = {
		"Pro_Remain",
		"Info_Probability",
	};

	/// <summary>
	/// Taken from this GameObject in Awake and used for every sprite and object load in this class.
	/// </summary>
	private BaseMng base_mng = null;

	//! UI基本系.
	BaseSimpleUI[] m_ui = new BaseSimpleUI[(int)RES_PRO.RES_MAX];

	//! 制作完了アイテムのセットアップ完了フラグ.
	bool m_completed_item_setuped = false;

	//! 完成.
	private	bool	m_on_complete = false;

	//! 光エフェクト.
	eui.effect.Effect_Hikari_UI	effect_hikari = new eui.effect.Effect_Hikari_UI();

	//! 完成したアイテムとして表示するスプライトの親(これにSlotNumでひっつける).
	Transform m_sprite_root = null;


	//! アイテムのリソースの名前.
	string m_load_remain_sprite = null;

	//! 工房名.
	private nguiObject m_nameLabel = null;
	/// <summary>
	/// Instantiated name plate; ObjUpdate hides it during focus scenes and fades and shows it again
	/// otherwise.
	/// </summary>
	private GameObject m_go_nameLabel = null;

	/// <summary>
	/// Last requested visibility of the time balloon; ProduceInfoDisp only acts when the requested
	/// state differs.
	/// </summary>
	bool m_proRemainState = false;

	//! 工房オブジェクト追加済みフラグ.
	private bool notAddKoubou = false;

	//! EUIシーンオブジェクト.
	private euiBase m_euiBase = null;

	private void Awake()
	{
		base_mng = gameObject.GetComponent<BaseMng>();
		m_completed_item_setuped = false;
		m_sprite_root = null;

		// The glow effect has to be initialised here, because EffectIsLoaded gates creation of
		// completed item sprites in ObjUpdate.
		effect_hikari.Initialize((euiLayoutBase)base_mng, null, m_asset_priority, null);

		//	プラントデータ.
		m_PlantData.Init();

		//	UI系.
		for(int i=0; i<(int)RES_PRO.RES_MAX; i++)
		{
			// One UI holder per RES_PRO entry; its asset is requested later in ObjSetup by the
			// matching resName.
			m_ui[i] = new BaseSimpleUI();
			m_ui[i].Init(base_mng);
		}
	}

	//! OnDestoroy.
	private void OnDestroy() {
		// The plant sprite is released by PlantID before DestroyData clears the plant data it
		// belongs to.
		m_PlantData.UnloadSprite(PlantID, base_mng);
		m_PlantData.DestroyData();
		m_PlantData = null;

		for(int i=0; i<(int)RES_PRO.RES_MAX; i++)
		{
			if(m_ui[i] != null) {
				m_ui[i].Unload();
				m_ui[i] = null;
			}
		}
		m_ui = null;

		ObjUnload();
	}


	/// <summary>
	/// Created by its initializer at construction, so Awake can call Init on it even though the
	/// declaration comes later.
	/// </summary>
	private BasePlantData		m_PlantData = new BasePlantData();


	/// <summary>
	/// Registered with dbPlantUser in ObjSetup; clearing the flag makes the next ObjUpdate rebuild
	/// the item sprites, and m_on_complete lets it start the COMP animation once.
	/// </summary>
	private void CBOnComplete()
	{
		m_completed_item_setuped = false;
		m_on_complete = true;
	}


	public override void ObjSetup()
	{
		//-------------------------------------
		//	必要なリソースが取得できるまで、このまま.
		//-------------------------------------
		if(!IsWaitListSetuped()) return;

		//	いまのところ、工房はプレートがない.

	    // プレートロードチェック
		if(!IsKoubouSlot()) {
			// Slots with a plant wait until both the Pro_Shop_Name plate and the plant's sprite
			// are loaded; the first call starts those loads.
			if(IsLoadPlantName(ref m_nameLabel) == false) {
				return;
			}
		}

		//	UIのロード.
		bool	loaded = true;
		// Every entry is polled on each call, so all loads are in flight together; one unfinished
		// asset returns early and leaves m_state unchanged, so setup is retried.
		for(int i=0; i<(int)RES_PRO.RES_MAX; i++) {
			//	取得.
			if(m_ui[i].IsLoad(resName[i], 10) == false) {
				loaded = false;
			}
		}
		if(loaded == false) {
			return;
		}


		//	ここまで来たら、処理は成功とみなして、コールバックを登録.
		SingletonMonoBehaviour<dbPlantUser>.instance.CBProductCompleteBase(CBOnComplete, SlotNo);	//	コールバックに関しては機能してないかもしれない.


		//-------------------------------------
		//	土台の取得.
		//-------------------------------------
		string board_label = "offset/koubou/base_ALL_middle[" + SlotNo.ToString("00") + "]";
		// The board named for this slot, e.g. base_ALL_middle[03] for slot 3, must exist under the
		// attach root; it then becomes the attach root itself.
		Transform board_parent = m_attach_root.transform.FindChild(board_label);
		m_attach_root = board_parent.gameObject;


		//-------------------------------------
		//	指定の親にアタッチ.
		//-------------------------------------
		SetupHierarchy(m_attach_root.transform, m_attach_offset);
		// Slot 2 with no plant becomes base_koubou[02]Slot, with a plant base_koubou[02].
		Instance.gameObject.name = KoubouSlotName() + (IsKoubouSlot() ? "Slot": string.Empty);


		//-------------------------------------
		//	コンポーネント追加.
		//-------------------------------------
		//	プラントコンポーネント.
		BasePlant  plant = Instance.gameObject.AddComponent<BasePlant>();
		plant.PlantID = PlantID;
		plant.SlotNo = SlotNo;
		plant.BaseObjPlant = this;

		//	アニメ系.
		BaseAnimatorController anim = plant.GetComponent<BaseAnimatorController>();
		// The empty workshop slot gets level 3 before Setup, which has to run after both fields
		// are set.
		anim.usagi = FindWaitList("mon0000a");
		if(IsKoubouSlot()) anim.level = 3;
		anim.Setup();


		//--------------------------
		//  工房の名前を表示
		//--------------------------
		if(!IsKoubouSlot()) {
			BasePlantData.Data plant_data = m_PlantData.GetPlantData(PlantID);
			if(plant_data != null) {
				// Created only when plant data exists for PlantID, 720 units above the instance at
				// 0.6 scale, with the name written to WorkShop Label.
				m_go_nameLabel = CreateTextPlate( SingletonMonoBehaviour<dbPlant>.instance.GetPlantName(PlantID)
					, false
					, new Vector3(0.0f, 720.0f, 0.0f)
					, 0.6f
					, this.Instance.transform
					, "offset_name"
					, ref m_nameLabel
					, "WorkShop Label");

				BasePlantData.SetupPlantName(m_go_nameLabel, plant_data, base_mng);
			}
		}


		//--------------------------
		//  TimeLabelをつける.
		//--------------------------
		if(!IsKoubouSlot()) {
			//	料理工房のみ.
			if(!IsProductKoubou()){
				//	装備又はスキルの工房.
				m_ui[1].m_go = CreateTextPlate( SingletonMonoBehaviour<dbPlant>.instance.GetPlantName(PlantID)
					, false
					, new Vector3(-700.0f, 700.0f, 0.0f)
					, 1.0f
					, this.Instance.transform
					, "offset_time"
					, ref m_ui[1].m_res
					, "Offset/Detail Label");
				// The probability label starts hidden; the callback registered below with base_mng
				// decides when it shows and which rate info it holds.
				m_ui[1].SetActive(false);

				//	確率情報固定.
				BaseMng.cbBuildupEventChangeState cb = null;
				// The only other non-product ID is PLT_SKILL, which gets the skill callback.
				if( PlantID == "PLT_EQUIP" ) {
					//	装備工房イベント状態更新コールバック.
					cb	= new BaseMng.cbBuildupEventChangeState(cbEventEquip);
				} else {
					//	スキル工房イベント状態更新コールバック.
					cb	= new BaseMng.cbBuildupEventChangeState(cbEventSkill);
				}
				base_mng.AddCBBuildupSccessChangeEvent(cb);

			} else {
				//	料理工房.
				m_ui[0].m_go = CreateTextPlate(
					SingletonMonoBehaviour<dbPlant>.instance.GetPlantName(PlantID)
					, false
					, new Vector3(-400.0f, 450.0f, 0.0f)
					, 0.6f	//	中身は隠れて見えないので、ある程度小さく表示でおけｋ
					, this.Instance.transform
					, "offset_time"
					, ref m_ui[0].m_res
					, "Offset/Baloon/Time Label");

				// The balloon gets at least depth 60, its four animation states are prepared and
				// it stays hidden until ProduceInfoDisp opens it.
				uiUtil.SetDepthMin(m_ui[0].m_go, 60);	//	本来なら、すべてのアイコン系ｗ.
				uiUtil.InitAnim(m_ui[0].m_go.transform, new string[]{"idle_out", "idle", "open", "close"});
				uiUtil.SetActive(m_ui[0].m_go, false);
			}
		}

		//	タッチ系.
		BasePlayEffect[] plays = plant.GetComponentsInChildren<BasePlayEffect>();
		// Every touch effect found under the plant is set up with the same HIBANA entry.
		foreach(BasePlayEffect play in plays) {
			play.Setup(new string[]{"HIBANA"});
		}
			
		//-------------------------------------
		//	必要なコンポーネントを追加後に非表示.
		//-------------------------------------
	 	entityPlantUser plant_user = SingletonMonoBehaviour<dbPlantUser>.instance.Get(SlotNo);
		// A slot with a plant is hidden while the user has not built it; no entry for the slot
		// leaves the instance as it is.
		if(plant_user != null) {
			if(!IsKoubouSlot()) {
				//	プランテーション.
				if(!plant_user.IsBuild()) {
					Instance.SetActive(false);
				} 
			} else {
				//	工房.
				BaseStartBuilding build = Instance.GetComponent<BaseStartBuilding>();
				if(build == null) {
					// A BaseStartBuilding is added only when none exists yet, and only
					// the added one gets confirmedGrowth.
					BaseStartBuilding add_build = Instance.AddComponent<BaseStartBuilding>();
					add_build.confirmedGrowth = true;
				}
			}
		}


		//-------------------------------------
		//	セットアップ完了.
		//-------------------------------------
		m_state = STATE.UPDATE;
	}


	//!	更新.
	public override void ObjUpdate()
	{
		// Set when any listed scene plays or base_mng is adding a slot or playing the magic
		// effect; it hides the name plate and lets the animation switch to focus states.
		bool is_focus = false;

		entityPlantUser plant = SingletonMonoBehaviour<dbPlantUser>.instance.Get(SlotNo);
		BaseAnimatorController anim = Instance.gameObject.GetComponent<BaseAnimatorController>();
		// Looked up until found, then reused on later calls.
		if(m_euiBase == null){	//	EUIシーンオブジェクト取得.
			m_euiBase = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
		}	

		//	フォーカスがかかる場面で、制作物を非表示にする.
		if(	SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiBase>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiBaseMenu>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiSkillBuildup>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiSkillBuildup>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiEquipmentBreak>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiEquipmentBuildup>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiEquipmentEvolution>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiItemSell>() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiTopMenu>() ||
			base_mng.IsPlayAddSlot() ||	//	開拓中表示も同条件のため.
			base_mng.IsPlayMagicEffect()){	//	プラント作成エフェクト再生.

			is_focus = true;	//	工房を移動して拡大.

			//	工房名を隠す.
			if((m_go_nameLabel != null) && (m_go_nameLabel.activeSelf == true)) {
				uiUtil.SetActive(m_go_nameLabel, false);
			}
		} else {
			is_focus = false;	//	工房を縮小して読み込み.

			//	工房名を表示.
			if((m_go_nameLabel != null) && (m_go_nameLabel.activeSelf == false)) {
				uiUtil.SetActive(m_go_nameLabel, true);
			}
		}

		//	フェードの場面.
		if(SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay() ||
			SingletonMonoBehaviour<nguiMng>.instance.IsFade()) {
			// A fade hides the name plate even outside focus scenes; the else branch above shows
			// it again once neither applies.
			uiUtil.SetActive(m_go_nameLabel, false);
		}

	
		bool b_work = false;
		// dbPlantUser reports whether this slot is currently producing; the animator's own work
		// flag is compared with it below.
		if(SingletonMonoBehaviour<dbPlantUser>.instance.IsProduct(SlotNo)) {
			b_work = true;
		}
		//	アニメの更新.
		if((anim != null) && (anim.IsWorkEvent() == false)) {

			//-------------------------------------
			//	作業フラグの反映.
			//-------------------------------------
			BaseAnimatorController.PLAY_STATE anim_state = BaseAnimatorController.PLAY_STATE.IDLE;
			//	作業状態が変わってれば、作業状態の更新.
			if(anim.IsWork() != b_work) {

				bool change = false;
				if(	(anim.IsWork() == true) &&
					(b_work == false)){
					//-------------------------------------
					//	作業状態終了.
					//-------------------------------------
					if(is_focus == true &&
						base_mng.PlantID == PlantID) {
						//	作業終了＋フォーカス.
						anim_state = BaseAnimatorController.PLAY_STATE.COMP_END_FOCUS;	//	フォーカス効果あり.
						change = true;

					} else {
						//	作業終了のみ.
						anim_state = BaseAnimatorController.PLAY_STATE.COMP_END;
						change = true;
					}

				} else if(	(anim.IsWork() == false) &&
						(b_work == true)) {
					//-------------------------------------
					//	作業状態開始.
					//-------------------------------------
					anim_state = BaseAnimatorController.PLAY_STATE.WORK;
					change = true;
				}

				if(change == true) {
					//	作業状態変更.
					anim.StartState(anim_state);

					//	SE再生.
					if(PlantID == "PLT_COOK") {
						PlayWorkSe("HOME_COOKING", b_work);
					} else if(PlantID == "PLT_ACCESSARY") {
						PlayWorkSe("HOME_MAKING_ACCESSORY", b_work);
					}
				}

			} else {

				//-------------------------------------
				//	フォーカス状態の更新のみ(IDLE<->FOCUS).
				//-------------------------------------
				bool change = false;
				// Work unchanged: leave FOCUS for IDLE when idle and no longer focused, or enter
				// FOCUS when focused, idle, not yet focused and base_mng has this plant selected.
				if(	(anim.IsFocus() == true) &&
					(b_work == false) &&
					(is_focus == false)) {
					//	フォーカス効果をやめる.
					anim_state = BaseAnimatorController.PLAY_STATE.IDLE;
					change = true;

				} else if(	(is_focus == true) &&
							(anim.IsWork() == false) &&
							(anim.IsFocus() == false) &&
							(base_mng.PlantID == PlantID)) {
					//	フォーカス中かどうか.
					anim_state = BaseAnimatorController.PLAY_STATE.FOCUS;	//	フォーカス効果あり.
					change = true;
				}

				if(change == true) {
					//	変更.
					anim.StartState(anim_state);
				}

				//	稼働中の音があるかどうか.
				if(PlantID == "PLT_COOK") {
					// Re-applied on every call, so the loop sound plays only while producing and
					// BaseMng.IsBasePlay(false, true) holds.
					PlayWorkSe("HOME_COOKING", (b_work == true) && (BaseMng.IsBasePlay(false, true) == true));
				} else if(PlantID == "PLT_ACCESSARY") {
					PlayWorkSe("HOME_MAKING_ACCESSORY", (b_work == true) && (BaseMng.IsBasePlay(false, true) == true));
				}

			}
		}


		//-------------------------------------
		//	作業時間の更新.
		//-------------------------------------
		if(b_work == true &&
			Earth.UI.SceneMode == eUISceneMode.Base) {
			//	作業中.
			if( (m_euiBase != null) &&
				(m_euiBase.IsPlay() == false) ) {
				//	リスト最上位の要素について、適用.
				RefreshProduceInfo(plant);
				ProduceInfoDisp(true);
			} else {
				ProduceInfoDisp(false);
			}
		} else {
			//	作業終了.
			ProduceInfoDisp(false);
		}

		//-------------------------------------
		//	完成状態.
		//-------------------------------------
		if(SingletonMonoBehaviour<dbPlantUser>.instance.IsCompleted(SlotNo) == true) {
			//	未生成状態.
			if(m_completed_item_setuped == false) {
				//	オーバーアンダーの対策.
				m_completed_item_setuped = CompletedItemIsLoadedSprite() && EffectIsLoaded();
				if(m_completed_item_setuped == true) {
					CreateCompletedItem();
				}
				if(anim != null &&
					SingletonMonoBehaviour<dbPlantUser>.instance.IsCompleted(SlotNo) == true) {	//	出来たアイテムがMaxのとき.
					// m_on_complete is consumed here, so the COMP animation is started at most
					// once per completion callback.
					if(m_on_complete) {
						m_on_complete = false;

						if(anim.IsStateComp() == false) {
							anim.StartState(BaseAnimatorController.PLAY_STATE.COMP);
						}
					}
				}
			}
		}

		//-------------------------------------
		//	建設中.
		//-------------------------------------
		UpdateBuild(plant, anim);
	}

	//! アイテム表示の親の取得
	public Transform GetSpriteParent() {
		Transform trans = null;
		// Lookup order: cached root, then a child of this object named like Instance, then a new
		// empty child with that name, which is cached. Only the created container is cached; the
		// result is null when Instance is null and nothing is cached.
		if (m_sprite_root == null) {
			if (Instance != null) {
				trans = this.transform.FindChild(Instance.name);
			}
		} else {
			trans = m_sprite_root;
		}
		if (trans == null && Instance != null) {
			GameObject stage = new GameObject(Instance.name);
			trans = stage.transform;
			trans.parent = this.transform;
			trans.localScale = Vector3.one;
			trans.localRotation = Quaternion.identity;
			trans.localPosition = Vector3.zero;
			m_sprite_root = trans;
		}
		return trans;
	}
	/// <summary>
	/// 現在いるステージのトランスフォームの取得
	/// </summary>
	/// <returns></returns>
	public Transform GetCurrentSprite() {
		Transform sprite_parent = GetSpriteParent();
		Transform sprite = null;
		foreach (Transform child in sprite_parent) {
 			// Completed items are named from 1 in CreateCompletedItem, so this returns the first
 			// one, or null when none exists.
 			if (child.name == "1") {
				sprite = child;
				break;
			}
		}
		return sprite;
	}
	/// <summary>
	/// アイテムのスプライト情報をリセットする
	/// </summary>
	public void ResetItemSprite() {
		Transform sprite_parent = GetSpriteParent();
		//	作成されているスプライトをすべて消去する
		foreach(Transform child in sprite_parent) {
			BaseCompletedItemData complete = child.GetComponent<BaseCompletedItemData>();
			if(complete != null) {
				// The glow object is deleted first because it is tracked by effect_hikari
				// separately from the sprite.
				effect_hikari.Delete(complete.effectObject);
			}
			UnityEngine.Object.Destroy(child.gameObject);
		}

		// Cleared so the next ObjUpdate recreates the sprites while the slot still counts as
		// completed.
		m_completed_item_setuped = false;
	}
	/// <summary>
	/// アイテムのスプライトを一時非表示にする.
	/// </summary>
	public void DispOffItemSprite() {
		Transform sprite_parent = GetSpriteParent();
		if(sprite_parent != null) {
			//	作成されているスプライトをすべて非表示にする
			foreach(Transform child in sprite_parent) {
				BaseCompletedItemData complete = child.GetComponent<BaseCompletedItemData>();
				if(complete != null) {
					// Only hidden, not destroyed; m_completed_item_setuped stays set, so ObjUpdate
					// does not recreate them.
					uiUtil.SetActive(complete.gameObject, false);
				}
			}
		}

		//	アイテムの残り時間も隠す.
		ProduceInfoDisp(false, false);
	}
	/// <summary>
	/// 完了したアイテムのリソースのロードチェック
	/// </summary>
	/// <returns></returns>
	public bool CompletedItemIsLoadedSprite()
	{
		entityPlantUser plant = SingletonMonoBehaviour<dbPlantUser>.instance.Get(SlotNo);

		// Each completed product's sprite is requested before it is checked; the first one not yet
		// loaded returns false. A slot that is not completed, or has an empty list, returns true.
		if(plant.IsCompleted() == true) {
			foreach(entityPlantUser.productData product in plant.CompleteList) {
				string itemId = Earth.Item.GetItemId(product.GetProductID());
				base_mng.LoadSprite(itemId);
				if(base_mng.IsLoadedSprite(itemId) == false) {
					return false;
				}
			}
		}
		return true;
	}

	//! エフェクトがロードされているかどうか.
	private bool EffectIsLoaded()
	{
		return (effect_hikari.IsLoaded() && effect_hikari.IsSuccess());
	}

	/// <summary>
	/// 完成したアイテムの作成
	/// </summary>
	public void CreateCompletedItem()
	{
		// Rechecked here as well, so calling it before loads finish creates nothing.
		if(CompletedItemIsLoadedSprite() && EffectIsLoaded()) {

			entityPlantUser plant = SingletonMonoBehaviour<dbPlantUser>.instance.Get(SlotNo);
			int item_no = 1;
			foreach(entityPlantUser.productData product in plant.CompleteList) {
				string product_id = product.GetProductID();

				//-------------------------------------
				//	コンテナのglobal指定.
				//-------------------------------------
				Transform sprite_parent = GetSpriteParent();
				if (sprite_parent == null) {
					GameObject stage = new GameObject(Instance.name);
					sprite_parent = stage.transform;
					sprite_parent.parent = this.transform;
					sprite_parent.localScale = Vector3.one;			//	scale.
					sprite_parent.localRotation = Quaternion.identity;	//	回転.
					sprite_parent.localPosition = Vector3.zero;	//	工房拡大時の表示.
				}

				//-------------------------------------
				//	作成済みかどうか.
				//-------------------------------------
				Transform num_trans = sprite_parent.FindChild (item_no.ToString());
				// A sprite already named with this number is destroyed so each product index maps
				// to one new sprite.
				if (num_trans != null) {
					//	作成済みだったら、消去して作り直す.
					UnityEngine.Object.Destroy(num_trans.gameObject);
				}

				//-------------------------------------
				//	アイテムの新規作成.
				//-------------------------------------
				EarthUISprite sprite = base_mng.CreateSpriteUI(sprite_parent.gameObject, Earth.Item.GetItemId(product_id));

				//-------------------------------------
				//	位置や角度などの補正.
				//-------------------------------------
				if(sprite != null) {
					// Falls back to the instance itself when offset/offset_product is absent.
					Transform pare_trans = Instance.transform.FindChild("offset/offset_product");
					if(pare_trans == null) {
						pare_trans = Instance.transform;
					} 
					BaseUISpritePosAdjust adjust = sprite.gameObject.AddComponent<BaseUISpritePosAdjust>();
					adjust.SetTargetTransform(pare_trans);

					float [] ofs_x = {
						0.0f,
						20.0f,
						-20.0f,
						30.0f,
						-30.0f,
						17.0f,
						-17.0f,
						0.0f,
					};
					// Wraps every 8 items: item 1 gives (0, 0), item 2 (20, 5), item 3 (-20, 10),
					// item 8 (0, 35), item 9 (0, 0) again.
					adjust.offset_pos = new Vector3(ofs_x[(item_no -1) % ofs_x.Length], 0.0f + ((item_no -1) % ofs_x.Length) * 5.0f, 0.0f );

					float sprite_add_scale = 1.25f;
					// 1.25 times the screen scale; a screen scale of 0.8 gives 1.0.
					sprite_add_scale *= uiUtil.screenScale;
					adjust.transform.localScale = new Vector3(sprite_add_scale, sprite_add_scale, sprite_add_scale);

					//-------------------------------------
					//	追加したスプライトの調整.
					//-------------------------------------
					//	先に名前を付ける.
					sprite.gameObject.name = item_no.ToString();

					//	深度指定.
					sprite.depth = sprite_depth_max - item_no;

					//	レイヤー指定.
					sprite.gameObject.layer = LayerMask.NameToLayer("ui");

					//	自分自身のスクリプトインスタンス追加.
					BaseCompletedItemData complete = sprite.gameObject.AddComponent<BaseCompletedItemData>();
					// Kept on the item so ResetItemSprite can delete the matching glow object.
					complete.effectObject = effect_hikari.New(sprite.gameObject);
				}
				item_no++;
			}
		}
	}

	/// <summary>
	/// アイテムのスプライトの作成
	/// </summary>
	public EarthUISprite CreateItemSprite(Transform parentTrans, string sprite_name, int num = 1) {

		//----------------------------------------
		//	スプライトを生成
		//----------------------------------------
		EarthUISprite sprite	= base_mng.CreateSpriteUI(parentTrans.gameObject, sprite_name);

		//----------------------------------------
		//	表示位置を直す
		//----------------------------------------
		if(sprite != null) {
			Transform pare_trans = Instance.transform.FindChild("offset/offset_product");
			if(pare_trans == null) {
				pare_trans = Instance.transform;
			} 
			BaseUISpritePosAdjust adjust = sprite.gameObject.AddComponent<BaseUISpritePosAdjust>();
			adjust.SetTargetTransform(pare_trans);

			float [] ofs_x = {
				0.0f,
				20.0f,
				-20.0f,
				30.0f,
				-30.0f,
				17.0f,
				-17.0f,
				0.0f,
			};
			adjust.offset_pos = new Vector3(ofs_x[(num -1) % ofs_x.Length], 0.0f + ((num -1) % ofs_x.Length) * 5.0f, 0.0f );

			float sprite_add_scale = 1.25f;
			sprite_add_scale *= uiUtil.screenScale;
			adjust.transform.localScale = new Vector3(sprite_add_scale, sprite_add_scale, sprite_add_scale);

			//-------------------------------------
			//	追加したスプライトの調整.
			//-------------------------------------
			//	先に名前を付ける.
			sprite.gameObject.name = num.ToString();

			//	深度指定.
			sprite.depth = sprite_depth_max - num;

			//	レイヤー指定.
			sprite.gameObject.layer = LayerMask.NameToLayer("ui");

			//	自分自身のスクリプトインスタンス追加.
			BaseCompletedItemData complete = sprite.gameObject.AddComponent<BaseCompletedItemData>();
			complete.effectObject = effect_hikari.New(sprite.gameObject);
		}
		return	sprite;
	}

	/// <summary>
	/// 工房名の作成
	/// </summary>
	public bool IsLoadPlantName(ref nguiObject obj) {
		BaseMng base_mng = this.base_mng;
		// With no object yet, the first call starts loading the plate and the plant sprite; later
		// calls only poll. Without base_mng and object it returns false.
		if(obj == null && base_mng != null) {
			obj = base_mng.LoadObject("Pro_Shop_Name", m_asset_priority);
			m_PlantData.LoadSprite(PlantID, base_mng);
		}
		if(obj != null) {
			return (obj.isLoaded && m_PlantData.IsLoadedSprite(PlantID, base_mng) );
		}
		return false;
	}

	/// <summary>
	/// プラントの情報表示用UI作成
	/// </summary>
	/// <param name="text">テキスト.</param>
	/// <param name="local_pos">ローカル座標.</param>
	/// <param name="parent">親がわのtransform.</param>
	/// <param name="obj">パスを指定しないときの回収先.</param>
	/// <param name="path">パス.</param>
	public GameObject CreateTextPlate(string text, bool isMsg, Vector3 local_pos, float _scale, Transform parent, string offset_obj_name, ref nguiObject obj, string path = null) {
		GameObject result = null;

		// Nothing is created, and null returned, until the plate is loaded or when text is null.
		if(IsLoadPlantName(ref obj) && result == null && text != null) {
			BaseMng base_mng = this.base_mng;

			//--------------------------
			//  テキストの座標をずらすため、Offset用オブジェクトを作成
			//--------------------------
			GameObject offset = new GameObject(offset_obj_name);
			offset.transform.parent = Instance.transform;
			offset.transform.localPosition = local_pos;
			offset.transform.localScale = Vector3.one;
			offset.transform.localRotation = Quaternion.identity;
			result = obj.Instantiate(base_mng.gameObject);

			//--------------------------
			//  オフセットポイントに追尾させる
			//--------------------------
			BaseUISpritePosAdjust adjust = result.AddComponent<BaseUISpritePosAdjust>();
			adjust.SetTargetTransform(offset.transform);
			adjust.offset_pos = new Vector3(0.0f, 0.0f, 0.0f );

			float sprite_add_scale = _scale;
			sprite_add_scale *= uiUtil.screenScale;
			adjust.transform.localScale = new Vector3(sprite_add_scale, sprite_add_scale, sprite_add_scale);

			//--------------------------
			//  文字列を適用
			//--------------------------
			if(path == null) {
				if(isMsg) {
					euiLayoutBase.SetLabelMsg(result.transform, text);
				} else {
					euiLayoutBase.SetLabelText(result.transform, text);
				}
			} else {
				if(isMsg) {
					euiLayoutBase.SetLabelMsg(result.transform, path, text);
				} else {
					euiLayoutBase.SetLabelText(result.transform, path, text);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// レシピ(装備)の新規フラグの更新.
	/// </summary>
	public void UpdateRecipeNew()
	{
		// Does nothing until ObjSetup has created the name plate.
		if(m_go_nameLabel != null) {
			bool is_new = SingletonMonoBehaviour<dbRecipe>.instance.IsNewRecipePlant(PlantID);
			uiUtil.SetActive(m_go_nameLabel.transform, "SignBoard/New_Img", is_new);
		}
	}


	#region Private Method
    /// <summary>
    /// 制作料理アイテムUI表示リフレッシュ処理.
    /// </summary>
	void RefreshProduceInfo(entityPlantUser plant_user)
	{
		// Only the first product in the slot's list is shown; a missing one leaves the balloon
		// unchanged.
		entityPlantUser.productData produceFood_data = plant_user.GetProduct(0);
		if (produceFood_data == null) return;

		if(!IsProductKoubou()){
			return;
		}

		//-------------------------------
		//	料理工房.
		//-------------------------------
		uiUtil.SetUILabelTimeSpan(m_ui[0].m_go.transform, "Offset/Baloon/Time Label", produceFood_data.comp_time - EarthUtil.NowDateTime(), 0, false);

		string real_item_id	= Earth.Item.GetItemId(produceFood_data.GetProductID());
		// No id remembered: load it and remember it. Same id loaded: set the icon. Other id:
		// unload the old one and load the new. The same id still loading matches no branch and
		// waits for a later call.
		if (m_load_remain_sprite != null && base_mng.IsLoadedSprite(real_item_id)) {
			uiUtil.SetSprite(m_ui[0].m_go.transform, "Offset/Baloon/ItemIcon", real_item_id);
		} else if (m_load_remain_sprite == null) {
			base_mng.LoadSprite(real_item_id);
			m_load_remain_sprite = real_item_id;
		} else if (m_load_remain_sprite.CompareTo(real_item_id) != 0) {
			//	別のアイテム.
			base_mng.UnloadSprite(m_load_remain_sprite);
			base_mng.LoadSprite(real_item_id);
			m_load_remain_sprite = real_item_id;
		}
	}

	//!	制作中情報を表示、または消去.
	void ProduceInfoDisp(bool disp, bool enableAnim = true)
	{
		if(IsProductKoubou()) {
			//	料理工房.
			if(m_ui[0].m_go == null) return;	//	オブジェクト生成ができていないのであれば、処理しない.

			// Repeated calls with the same value do nothing, so open or close plays once per
			// change.
			if(m_proRemainState != disp) {
				//	表示状態の更新.
				m_proRemainState = disp;

				//	表示状態のアニメ.
				Animator anim = m_ui[0].m_go.transform.GetComponent<Animator>();
				if(enableAnim) {
					anim.enabled = true;
					uiUtil.PlayAnim(m_ui[0].m_go, (disp == true)? "open": "close");	//	表示するならば open、作業報告なら、 close

				} else {

					//	アニメーションの停止.
					anim.enabled = false;
					uiUtil.SetActive(m_ui[0].m_go, false);
				}

				// Hiding releases the remembered sprite and clears it, so RefreshProduceInfo loads
				// it again on the next show.
				if(disp == false) {
					//	アイテム残り時間情報の消去.
					base_mng.UnloadSprite(m_load_remain_sprite);
					m_load_remain_sprite = null;
				}
			}
		}
	}

	//! 確率情報表示切り替え..
	void ProbabilityInfoDisp(bool disp)
	{
		if(!IsProductKoubou()) {
			if(m_ui[1].m_go == null) return;	//	オブジェクト生成ができていないのであれば、処理しない.
			// Showing goes through the event callbacks, which set visibility themselves, so the
			// label can stay hidden when no event period is active.
			if(disp == false) {
				uiUtil.SetActive(m_ui[1].m_go, false);
			} else {
				//	みてればわかるけど、たまに切り替わるタイミングで表示されないことがある.
				//	切り替わるたびに更新するひつようあり.
				if(PlantID == "PLT_EQUIP") {
					cbEventEquip(false);
				} else {
					cbEventSkill(false);
				}
			}
		}
	}


	//!	建設更新.
	private void UpdateBuild(entityPlantUser plant_user, BaseAnimatorController koubou_anim) {
		if(IsBuild() == false) {
			//	守りたかったので、ここで取得.
			BaseStartBuilding build = Instance.GetComponent<BaseStartBuilding>();

			//	工房がないのであれば、建設する.
			if(plant_user.IsEmpty() == false) {
				// notAddKoubou is set before AddKoubouObject, so the object is added at most once
				// even if AddPlant returns null.
				if(CheckKoubouObject() == false && notAddKoubou == false) {
					//	まだIsProduct()の状態ではないので、最後のオブジェクトを追加する.
					notAddKoubou = true;
					AddKoubouObject();

					//	コンポーネントがあれば、オンオフ両対応.
					if(build != null) {
						build.startAlpha = true;	//	前回の親を削除すると、なんかエラー出る......
					}
				}
			}
		}
	}

	//! 工房の最下層のオブジェクトが、追加されているかどうか.
	private bool CheckKoubouObject() {
		//	安全にひっつける.
		return (Instance.transform.parent.childCount > 1);
	}

	//	工房建設.
	private void AddKoubouObject() {
		if(base_mng == null) {
			return;
		}

		// Only a successfully added plant registers the build-complete callback and starts status
		// monitoring.
		BaseObjectPlant added_plant = base_mng.AddPlant(SlotNo, GetWaitList(), false);
		if(added_plant != null) {
			SingletonMonoBehaviour<dbPlantUser>.instance.CBBuildCompleteBase(OnBuilcComplete, SlotNo);
			SingletonMonoBehaviour<dbPlantUser>.instance.StartMonitorBuildPlantStatus();
		}
	}

	//!	完成コールバック.
	public void OnBuilcComplete() {
		//	確実に取得できるとは限らないので、失敗してもそのまま.
		BaseStartBuilding build = Instance.GetComponent<BaseStartBuilding>();
		// Without BaseStartBuilding on the instance, the completion is ignored.
		if(build != null) {
			build.startBuildComp = true;
		}
	}


	//! 装備工房イベント状態更新コールバック.
	private void cbEventEquip(bool is_event) {
		List<entityBuildupMast> equip_even_01 = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId(null, eBUILDUP_KIND.EVENT_01);
		List<entityBuildupMast> equip_even_02 = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId(null, eBUILDUP_KIND.EVENT_02);
		List<entityBuildupMast> equip_reissue = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId(null, eBUILDUP_KIND.REISSUE);

		// The is_event argument is overwritten; the label shows when any of the three lists is
		// non-null.
		is_event = equip_even_01 != null || equip_even_02 != null;
		bool is_reissue = equip_reissue != null;

		//	表示切り替え.
		uiUtil.SetActive(m_ui[(int)RES_PRO.RES_PROBABILITY].m_go, is_event || is_reissue);

		// Priority is EVENT_01, then EVENT_02, then REISSUE: with EVENT_02 and REISSUE both
		// active, EVENT_02 info is shown.
		if(is_event == true) {
			//	情報更新.
			if(equip_even_01 != null) {
				BaseMng.SetupInfoProbability(m_ui[(int)RES_PRO.RES_PROBABILITY].m_go, eBUILDUP_KIND.EVENT_01);
			} else {
				BaseMng.SetupInfoProbability(m_ui[(int)RES_PRO.RES_PROBABILITY].m_go, eBUILDUP_KIND.EVENT_02);
			}
		} else if(is_reissue) {
			//	情報更新.
			BaseMng.SetupInfoProbability(m_ui[(int)RES_PRO.RES_PROBABILITY].m_go, eBUILDUP_KIND.REISSUE);
		}
	}

	//! スキル工房イベント状態更新コールバック.
	private void cbEventSkill(bool is_event) {
		List<entityBuildupMast> skill_ssr_up = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId(null, eBUILDUP_KIND.REISSUE);

		// The skill workshop looks only at REISSUE entries; the argument is overwritten as in
		// cbEventEquip.
		is_event = skill_ssr_up != null;

		//	表示切り替え.
		uiUtil.SetActive(m_ui[(int)RES_PRO.RES_PROBABILITY].m_go, is_event);

		if(is_event == true) {
			//	情報更新.
			BaseMng.SetupInfoProbability(m_ui[(int)RES_PRO.RES_PROBABILITY].m_go, eBUILDUP_KIND.REISSUE);
		}
	}
	#endregion
}
