/*
 * Shows a multiplayer food-selection panel with one slot per party member, filled from the shared
 * baggage food list, and a set slot that lights up when the foods form a set. SceneMain calls Load
 * to start loading the panel prefab, the cursor prefab and the sprites, waits for them, then
 * builds the layout in Init. SetVisible starts DispWait, which waits for isInit and then calls
 * UpdateFoodInfo to refresh the slots; UpdateFoodInfo starts WaitLoadFoodIcon, which fills in the
 * icons once their sprites have loaded. Touching the local player's slot opens a euiDungeonItem
 * scene whose callbacks store or clear the chosen food and share the baggage. m_nguiSpriteList
 * records each sprite loaded so that Unload can release them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.Multi;

public class euiMultiFoodSelect : euiScene
{
	#region define
	/// <summary>
	/// Set-slot background sprites. Init and UpdateFoodInfo use the disable one when no set is
	/// formed; WaitLoadFoodIcon switches to the enable one once it finds a set id.
	/// </summary>
	private readonly string FoodSetDisable = "tt_Strength_Point_Frame_gray";
	private readonly string FoodSetEnable = "tt_Strength_Point_Frame";
	#endregion

	#region 

	/// <summary>
	/// m_SelectUi is the panel prefab handle; m_cursorUi is a cursor that UpdateFoodInfo reparents
	/// under the local player's slot.
	/// </summary>
	nguiObject m_SelectUi;
	nguiObject m_cursorUi; //Weapon_Panel_Selected.prefabのインスタンス

	/// <summary>
	/// Assigned in Init. It stays null until then, and UpdateFoodInfo returns early while it is
	/// null.
	/// </summary>
	UnityEngine.Transform mTrans;

	/// <summary>
	/// Handle of the pending DispWait. It is non-null only while that coroutine runs, so SetVisible
	/// never starts a second one and can stop it on hide.
	/// </summary>
	IEnumerator m_DispWaitCor;

	/// <summary>
	/// The base differs by caller: Init and OnTouchFoodSelect store the player number plus one,
	/// which matches the 1-based slot names, while UpdateFoodInfo stores it 0-based to compare with
	/// its loop index.
	/// </summary>
	int m_MyIndex;

	/// <summary>
	/// Duplicates are never added, and Unload hands the whole list to UnloadSprites.
	/// </summary>
	List<string> m_nguiSpriteList = new List<string>();	//!< 外部から登録されるスプライト一覧.

	public Transform cachedTransform { get { return mTrans; } }
	#endregion

	#region 内部処理

	/// <summary>
	/// Ends any euiDungeonItem scene opened by OnTouchFoodSelect before releasing this scene's own
	/// objects and sprites.
	/// </summary>
	protected override void FinalizeScene()
	{
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiDungeonItem>();

		Unload();
	}

	protected override IEnumerator SceneMain()
	{
		// 初期化待ち.
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		// Keeps DispWait waiting until Init has run.
		isInit = false;

		Load();

		// ロード待ち.
		if( !m_SelectUi.isLoaded )
			yield return WaitLoadObject( m_SelectUi );
		if( !m_cursorUi.isLoaded )
			yield return WaitLoadObject( m_cursorUi );

		//ひとつずつスプライトを非同期で読む
		List<string> tmp = new List<string>(m_nguiSpriteList);
		// Iterates over a copy because UpdateFoodInfo can add to m_nguiSpriteList during the
		// yields, and changing a List inside its own foreach throws.
		foreach (var spr in tmp)
		{
			if (!IsLoadedSprite(spr))
				yield return WaitLoadSprite(spr);
		}

		// On a load error Init is skipped, so isInit stays false and mTrans stays null.
		if( m_SelectUi.isError || m_cursorUi.isError )
		{
			// 読み込みエラー.
			EndScene();

		yield break;
		}

		Init();

		// 初期化完了.
		isInit = true;
	}

	protected override void SetVisible( bool visible )
	{
		// Repeated calls with an unchanged state do nothing, so the open and close animations are
		// not replayed.
		if( m_visible == visible )
			return;
		m_visible = visible;

		if( visible )
		{
			ChangeLoadPriority( m_SelectUi );
			ChangeLoadPriority( m_cursorUi );

			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// 表示開始待ちコルーチン中断.
			if (m_DispWaitCor != null)
			{
				// Stopping the pending DispWait keeps a hide that comes before init finishes from
				// later playing the open animation.
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			// 即非表示.
			DispOffWait();
		}
	}

	IEnumerator DispWait()
	{
		// Polls once per frame until SceneMain finishes Init.
		while (!isInit)
			yield return null;

		//食材情報更新
		UpdateFoodInfo();

		// Open表示
		uiUtil.PlayAnim( m_SelectUi.transform, "open" );

		// Cleared so the next SetVisible(true) starts a fresh DispWait.
		m_DispWaitCor = null;
	}

	// 閉じた表示開始
	void DispOffWait()
	{
		// Close表示
		uiUtil.PlayAnim( m_SelectUi.transform, "close" );
		// The panel is deactivated in the same call that starts the close animation.
		uiUtil.SetActive( m_SelectUi, false );
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive( m_SelectUi );
	}
	#endregion

	#region input event
	#endregion

	#region privateメソッド

	// UIロード
	void Load()
	{
		// ここでロード開始しておく.
		if (m_SelectUi == null)
			m_SelectUi = LoadObject("Multi_Food_Confirm_UI");
		// Handles are created only when null, so calling Load again reuses the existing handles.
		if (m_cursorUi == null)
			m_cursorUi = LoadObject("Weapon_Panel_Selected");

		// Both background sprites are requested up front because Init assigns the disable one
		// before any set is known.
		LoadSpriteAndAddList( FoodSetDisable );
		LoadSpriteAndAddList(FoodSetEnable);
	}
	void Unload()
	{
		DestroyObject( ref m_SelectUi );
		DestroyObject( ref m_cursorUi );
		UnloadSprites(ref m_nguiSpriteList);
	}
	/// <summary>
	/// Ignores null or empty names and names already listed. Otherwise it requests the sprite with
	/// the argument 10 and records the name for the waits and for Unload.
	/// </summary>
	private void LoadSpriteAndAddList(string spritename)
	{
		if (string.IsNullOrEmpty(spritename))
			return;

		if (m_nguiSpriteList == null)
			m_nguiSpriteList = new List<string>();

		//すでに存在する場合は、無視
		if (m_nguiSpriteList.Contains(spritename))
			return;

		LoadSprite(spritename, 10);
		m_nguiSpriteList.Add(spritename);
	}
	// UIの初期化
	void Init()
	{
		// Instantiates the panel under this scene's object and keeps it inactive until DispWait
		// plays the open animation.
		m_SelectUi.Instantiate( gameObject );

		UnityEngine.Transform trans = mTrans = m_SelectUi.transform;
		uiUtil.SetActive( trans, false );

		//上方に表示
		trans.localPosition = new Vector3(0f, 313f);

		// 持ち物情報.
		m_MyIndex = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNumber(SingletonMonoBehaviour<dbUser>.instance.GetUserCode()) + 1;
		// Every slot starts in its empty state, with the filled variant hidden and the _Select
		// variant shown.
		for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
		{
			uiUtil.SetActive(trans, "Offset/Slot_food/Slot" + i, false);
			uiUtil.SetActive(trans, "Offset/Slot_food/Slot" + i + "_Select", true);
		}

		// Setの食材情報.
		uiUtil.SetActive(trans, "Offset/Slot_Setfood/Slot5", false);
		uiUtil.SetActive(trans, "Offset/Slot_Setfood/Slot5_Select", true);
		uiUtil.SetSprite(trans, "Offset/Slot_Setfood/Food_Back2", FoodSetDisable);
		uiUtil.SetLabelMsg(trans, "Offset/Slot_Setfood/Slot5_Select/Select_Label", "SYS_DUNGEON_FOOD_SET_NOTHING");

		// 効果情報.
		uiUtil.SetLabelMsg(trans, "Offset/Ex_Offset/Label", string.Empty);

		// アニメーション.
		uiUtil.InitAnim( trans, new string[] {
			"idle_out", "open", "close"
		} );
		// All arrows start on idle3. UpdateFoodInfo replays idle3 when no set is formed, and
		// WaitLoadFoodIcon plays idle2 when one is.
		for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
		{
			uiUtil.InitAnim(trans, "Offset/Food_Arrow_Set/Food_Arrow0" + i, new string[]{
															    "idle_out", "open", "close",
															    "idle", "idle2", "idle3"
														    });
			uiUtil.PlayAnim(trans, "Offset/Food_Arrow_Set/Food_Arrow0" + i, "idle3");
		}

		// ラベル設定
		uiUtil.SetLabelMsg( trans, "Offset/Paper/Head Label", "SYS_DUNGEON_FOOD_TAKE" );
		uiUtil.SetLabelMsg(trans, "Offset/Ex_Offset/Head Label", "SYS_DUNGEON_FOOD_EFFECT_SET");


		// アイテムアイコンのResourceロード後、バッグの現在参照位置を示すカーソルをインスタンス化する
		m_cursorUi.Instantiate(gameObject);
		//カーソル初期位置
		m_cursorUi.transform.localPosition = new Vector3(2f, 40f);

		//フレームのスケール
		EarthUISprite sprite = euiLayoutBase.FindComponent<EarthUISprite>(m_cursorUi.transform, "Weapon_Panel_Selected_Offset/Frame");
		if (sprite != null)
		{
			// A 300x300 frame scaled by 0.36 is drawn about 108 units wide.
			sprite.transform.localScale = Vector3.one * 0.36f;
			sprite.SetDimensions(300, 300);
			uiUtil.SetDepthMin(sprite.gameObject, 10);
		}

		GameObject frameCircle = euiLayoutBase.FindGameObject(m_cursorUi.transform, "Weapon_Panel_Selected_Offset/Circle");
		if (frameCircle != null)
		{
			// Removes the circle child so that only the frame remains on the cursor.
			GameObject.Destroy(frameCircle);
		}

	}
	/// <summary>
	/// Returns early before Init (mTrans is null) or when the baggage list is null. Otherwise it
	/// sets each slot's frame, touch state and filled or empty variant, and resets the set slot
	/// when no set is found. The final icons, names and set display are written later by
	/// WaitLoadFoodIcon.
	/// </summary>
	public void UpdateFoodInfo()
	{
		if (mTrans == null)
			return;

		var foodList = Earth.Multi.Scene.GetBaggageFood();	//投符する食材
		if (foodList == null)
			return;

		//自分のプレイヤーIndex
		m_MyIndex = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNumber(SingletonMonoBehaviour<dbUser>.instance.GetUserCode());

		Transform selecting = null;
		if (m_cursorUi != null)
		{
			selecting = m_cursorUi.transform;
		}

		// A negative number or one above PARTY_MEMBER_MAX hides the cursor. A value equal to
		// PARTY_MEMBER_MAX keeps it visible, but i never reaches it, so the cursor is not
		// reparented.
		if (m_MyIndex < 0 || GAMEDEFINE.PARTY_MEMBER_MAX < m_MyIndex)
		{
			uiUtil.SetActive(selecting, false);
		}
		else
		{
			uiUtil.SetActive(selecting, true);
		}

		List<string> baggageFoods = new List<string>(foodList);
		if (baggageFoods != null)
		{
			// With player number 1, only i == 1 (Slot2) gets the own-slot frame, touch handlers
			// and select label; every other slot has its touch events and _Select collider
			// disabled.
			for (int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
			{
				//(先頭をl==1として数えて) l == m_MyIndex なフレームを表示
				if (i == m_MyIndex)
				{
					uiUtil.SetSprite(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select/Slot_Frame", "itemframe_bg_Starting_");
					uiUtil.SetSpriteColor(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select/Slot_Frame", new nguiColor(255, 255, 255));
					euiButton.AddTouchEvent(mTrans, "Offset/Slot_food/Slot" + (i + 1), OnTouchFoodSelect);
					euiButton.AddTouchEvent(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select", OnTouchFoodSelect);
					euiButton.SetTouchEventEnable(mTrans, "Offset/Slot_food/Slot" + (i + 1), true);
					euiButton.SetTouchEventEnable(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select", true);
					uiUtil.SetLabelMsg(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select/Select_Label", "SYS_DUNGEON_FOOD_SELECT");
				}
				else
				{
					uiUtil.SetSprite(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select/Slot_Frame", "itemframe_bg_Starting_none");
					uiUtil.SetSpriteColor(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select/Slot_Frame", new nguiColor(255, 255, 255));
					euiButton.SetTouchEventEnable(mTrans, "Offset/Slot_food/Slot" + (i + 1), false);
					euiButton.SetTouchEventEnable(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select", false);
					uiUtil.SetLabelMsg(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select/Select_Label", "SYS_DUNGEON_FOOD_NOTHING");
					var collider = euiLayoutBase.FindComponent<BoxCollider>(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select");
					if (collider != null)
					{
						collider.enabled = false;
					}
				}

				var nofood = true;

				//食材情報
				if (i < baggageFoods.Count && baggageFoods[i] != null)
				{
					uiUtil.SetActive(mTrans, "Offset/Slot_food/Slot" + (i + 1), true);
					uiUtil.SetActive(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select", false);
					LoadSpriteAndAddList(baggageFoods[i]);
					nofood = false;

				}
				if(nofood)
				{
					uiUtil.SetActive(mTrans, "Offset/Slot_food/Slot" + (i + 1), false);
					uiUtil.SetActive(mTrans, "Offset/Slot_food/Slot" + (i + 1) + "_Select", true);
				}

				// The cursor goes under whichever variant of the local slot is now active, so it
				// follows the visible one.
				if (i == m_MyIndex)	//数えて l == m_MyIndex に対してカーソル置く
				{
					if (nofood)
					{
						Transform trans = mTrans.Find("Offset/Slot_food/Slot" + (i + 1) + "_Select");
						if (trans != null)
							uiUtil.SetParent(selecting, trans);
					}
					else
					{
						Transform trans = mTrans.Find("Offset/Slot_food/Slot" + (i + 1));
						if (trans != null)
							uiUtil.SetParent(selecting, trans);
					}
				}
			}


			//食材セットのIDをとる
			string foodSetId = null;
			// A set is looked up only when no slot holds null; the resulting id's sprite is queued
			// so WaitLoadFoodIcon can wait for it.
			if (!baggageFoods.Contains(null))
			{
				foodSetId = SingletonMonoBehaviour<dbFoodSetMast>.instance.GetSetFoodId(baggageFoods, EarthUtil.NowUnixTime());
				LoadSpriteAndAddList(foodSetId);
			}

			// Only the no-set reset is done here. The set display itself is applied by
			// WaitLoadFoodIcon after the sprites load.
			if (string.IsNullOrEmpty(foodSetId))
			{
				uiUtil.SetActive(mTrans, "Offset/Slot_Setfood/Slot5", false);
				uiUtil.SetActive(mTrans, "Offset/Slot_Setfood/Slot5_Select", true);

				// 効果情報.
				uiUtil.SetLabelMsg(mTrans, "Offset/Ex_Offset/Label", string.Empty);

				//矢印リセット
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
				{
					uiUtil.PlayAnim(mTrans, "Offset/Food_Arrow_Set/Food_Arrow0" + i, "idle3");
				}

				//食材セットのスプライトをdisableに
				uiUtil.SetSprite(mTrans, "Offset/Slot_Setfood/Food_Back2", FoodSetDisable);
			}

			// Each call starts a new, untracked icon coroutine.
			CoroutineMng.Start( WaitLoadFoodIcon());
		}

		return;
	}

	//メンバー分のアイコンをロード
	private IEnumerator WaitLoadFoodIcon()
	{
		//ひとつずつスプライトを非同期で読む
		List<string> tmp = new List<string>(m_nguiSpriteList);
		// Waits for every listed sprite, including food and set sprites added by UpdateFoodInfo.
		foreach (var spr in tmp)
		{
			if (!IsLoadedSprite(spr))
				yield return WaitLoadSprite(spr);
		}

		// Re-reads the baggage list after the waits, so the icons reflect its state at that time.
		var foodList = Earth.Multi.Scene.GetBaggageFood();	//投符する食材
		if (foodList == null)
			yield break;
		for (int l = 0; l < foodList.Count; ++l)
		{
			if (foodList[l] != null)
			{
				// The food id string serves as both the icon sprite name and the name label text.
				uiUtil.SetSprite(mTrans, "Offset/Slot_food/Slot" + (l + 1) + "/Icon_Item", foodList[l]);
				uiUtil.SetActive(mTrans, "Offset/Slot_food/Slot" + (l + 1) + "/Icon_Item", true);
				
				uiUtil.SetLabelMsg(mTrans, "Offset/Slot_food/Slot" + (l + 1) + "/Name_Label", foodList[l]);
				uiUtil.SetActive(mTrans, "Offset/Slot_food/Slot" + (l + 1) + "/Name_Label", true);

				//メンバー情報(0,1,2,3 に対して、l==1,2,3,4, 配列では0,1,2,3なのよね、ふつうは、l==0とかなのに、おかしいなー)
				entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, l + 1);
				if (member != null)
				{
					uiUtil.SetLabelMsg(mTrans, "Offset/Slot_food/Slot" + (l + 1) + "/Chara_Label", member.name);
				}

			}
		}

		//食材セットのID
		if (!foodList.Contains(null))
		{
			// A non-empty id switches the set slot to its filled variant and fills in the icon,
			// label, effect text, arrows and background.
			var foodSetId = SingletonMonoBehaviour<dbFoodSetMast>.instance.GetSetFoodId(foodList, EarthUtil.NowUnixTime());
			if (!string.IsNullOrEmpty(foodSetId))
			{
				uiUtil.SetActive(mTrans, "Offset/Slot_Setfood/Slot5", true);
				uiUtil.SetActive(mTrans, "Offset/Slot_Setfood/Slot5_Select", false);
				uiUtil.SetSprite(mTrans, "Offset/Slot_Setfood/Slot5/Icon_Item", foodSetId);
				uiUtil.SetLabelMsg(mTrans, "Offset/Slot_Setfood/Slot5/Select_Label", foodSetId);

				//メッセージに変換
				entityFoodMaster foodMast = SingletonMonoBehaviour<dbFoodMaster>.instance.Get(foodSetId);
				// The message id comes from the set's food-master entry; both ASCII spaces and
				// full-width spaces in the message are turned into line breaks.
				var effectMsg = SingletonMonoBehaviour<msgMng>.instance.GetMsg(foodMast.invokeMsgId);
				//改行文字を置きかえ
				effectMsg = effectMsg.Replace(" ", "\n").Replace("　", "\n");
				// 効果情報.
				uiUtil.SetLabelMsg(mTrans, "Offset/Ex_Offset/Label", effectMsg);

				//矢印点灯
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
				{
					uiUtil.PlayAnim(mTrans, "Offset/Food_Arrow_Set/Food_Arrow0" + i, "idle2");
				}

				//食材セットのスプライトをenableに
				uiUtil.SetSprite(mTrans, "Offset/Slot_Setfood/Food_Back2", FoodSetEnable);
			}
		}
	}

	/// <summary>
	/// Reacts only to touches on the local player's own slot, in either variant. For example,
	/// player number 2 gives m_MyIndex 3, so only Slot3 and Slot3_Select open the picker.
	/// </summary>
	void OnTouchFoodSelect(GameObject obj)
	{

		m_MyIndex = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNumber(SingletonMonoBehaviour<dbUser>.instance.GetUserCode()) + 1;
		GameObject sendObj = uiUtil.FindGameObject(mTrans, "Offset/Slot_food/Slot" + m_MyIndex);
		GameObject sendSelectObj = uiUtil.FindGameObject(mTrans, "Offset/Slot_food/Slot" + m_MyIndex + "_Select");

		if (obj == sendObj || obj == sendSelectObj)
		{
			// The item picker is drawn 100 render-queue steps above this scene and reports back
			// through OnEndFoodSelect or TouchRemove.
			euiDungeonItem diui = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonItem>(-1);
			diui.renderQueue = renderQueue + 100;
			diui.dispTypeFood = true;
			diui.OnEndAction = OnEndFoodSelect;
			diui.OnRemoveAction = TouchRemove;
			diui.StartScene();

			var foodList = Earth.Multi.Scene.GetBaggageFood();	//投符する食材
			// m_MyIndex is 1-based, so entry m_MyIndex-1 is this player's current food. Index 1
			// reads element 0 and needs a count of at least 1.
			if (foodList != null && foodList.Count > m_MyIndex-1 && m_MyIndex >= 0)
			{
				//選択後のキャンセル用データ.
				diui.MultiSelectItemAdd(foodList[m_MyIndex-1], 0);
			}

			//表示
			diui.Disp();
		}
	}

	/// <summary>
	/// Stores the chosen item id with the value 1 and then shares the baggage.
	/// </summary>
	void OnEndFoodSelect( infoItem item )
	{
        // バック情報更新
		SingletonMonoBehaviour<dbUser>.instance.SetBaggageFood(item.mItem.id, 1);

		//サーバーに情報を送る
		Earth.Multi.Scene.ShareBaggage();
	}
	/// <summary>
	/// Clears the baggage food and shares the empty state.
	/// </summary>
	void TouchRemove()
	{
		SingletonMonoBehaviour<dbUser>.instance.ClrBaggageFood();
		//サーバーに情報を送る
		Earth.Multi.Scene.ShareBaggage();
	}
		


	#endregion
}
