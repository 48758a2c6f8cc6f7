/*
 * Runs a four-slot battle item pouch: it loads a prefab and button sprites, then builds open and
 * close buttons and touch handlers for each slot. SceneMain loads resources, waits for isLoaded
 * and calls Init unless isError reports a failure. Opening the pouch pauses the party's battle
 * window. Touching an item selects it, disables touch, shows a flying icon and raises onTouchItem,
 * and OnSelectTarget then consumes one unit. When the icon lands, a recast timer starts in Update,
 * and its end callback turns touch back on. The flags m_visible, m_canTouch, m_canUse, m_pause,
 * extCanButtonTouch and the total item count all feed UpdateButtons and UpdateItems, which must
 * run again after any of them changes.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Earth;
using Earth.Battle;
using BattleUI = Earth.BattleUI;

public class euiBattleItem : euiScene
{
	/// <summary>
	/// Child paths relative to the instantiated prefab root.
	/// </summary>
	private const string PathOffsetRoot = "Offset";
	private const string PathUseItem = "Offset/Use Label";
	private const string PathOpenBtn = "Offset/Btn_Item";
	private const string PathCloseBtn = "Offset/Btn_Close";
	/// <summary>
	/// Raised from OnTouchItem with the chosen slot's item ID, after the slot is marked and touch
	/// is disabled.
	/// </summary>
	public delegate void CallBackOnTouchItem(string id);
	public CallBackOnTouchItem onTouchItem = null;

	private nguiObject m_objItem = null;
	/// <summary>
	/// Index 0 is the active sprite and index 1 the gray inactive one. Load fills the array and
	/// Unload sets it back to null, and null means nothing was requested, so isLoaded and isError
	/// skip it.
	/// </summary>
	private string[] m_arrowSprites = null;
	private string[] m_pouchSprites = null;

	/// <summary>
	/// Slots are numbered 1 to ItemSlotMax in every public method, and m_items is indexed by slot -
	/// 1.
	/// </summary>
	private const int ItemSlotMax = 4;
	/// <summary>
	/// Stays null until the first SetItemInfo call.
	/// </summary>
	private infoItem[] m_items;
	/// <summary>
	/// Item picked and waiting for a target. SetItemTouch compares against it by reference so its
	/// slot stays undimmed while the others go dark.
	/// </summary>
	private infoItem m_itemSelected = null;
	/// <summary>
	/// The "Select" child taken from slot 1. SetItemSelectMarker reparents it under whichever slot
	/// is chosen.
	/// </summary>
	Transform selectTrans = null;
	/// <summary>
	/// Sum of the positive counts across all slots, recomputed by CheckItems. When it is zero the
	/// open button stays gray.
	/// </summary>
	private int m_itemNum = 0;
	/// <summary>
	/// Created on an item touch and unloaded once its movement ends.
	/// </summary>
	private euiMoveIcon m_moveIcon = null;

	//****サブパーティ
	public int partyNum = 1;

	//追加 攻撃できる時に 押しても押せないようなUIの表記をする為
	private bool m_canUse = true;	// 攻撃できないとき

	/// <summary>
	/// The canTouch setter can store false even when true is requested.
	/// </summary>
	private bool m_canTouch = false;	// タッチ有効・無効切り替えフラグ
	/// <summary>
	/// True after open2 has played. CloseItemWindow clears it, and so does hiding the UI.
	/// </summary>
	private bool m_open = false;	// UI表示の開閉フラグ
	private bool m_pause = false;
	/// <summary>
	/// Set by the PlayAnim helper and cleared at the end of every OnAnimEvent. OnTouchOpen ignores
	/// touches while it is set.
	/// </summary>
	private bool isPlayingAnim = false;

#region ボタンの状態管理用クラス

	/// <summary>
	/// Wraps a button's root, collider, color type and icon sprites. Lock is a separate flag on top
	/// of the collider's enabled state.
	/// </summary>
	private struct Button
	{
		public struct SpriteSet
		{
			public string active;
			public string inactive;
					
			public SpriteSet(string active, string inactive)
			{
				this.active = active;
				this.inactive = inactive;
			}
		}
		
		private Transform root;
		private BoxCollider collider;
		private euiButton.eType type;
		private SpriteSet spriteSet;
		private bool lock_;
		
		public Button(Transform root, BoxCollider collider, euiButton.eType type, SpriteSet spriteSet)
		{
			this.root = root;
			this.collider = collider;
			this.type = type;
			this.spriteSet = spriteSet;
			this.lock_ = false;
		}

		public bool Lock
		{
			get
			{
				return this.lock_;
			}
			set
			{
				// Assigning the value it already holds does nothing.
				if (this.lock_ == value)	
				{
					return;
				}
				
				this.lock_ = value;
			}
		}
		
		public void SetActive(bool flag)
		{
			uiUtil.SetActive(this.root, flag);		
		}

		/// <summary>
		/// A single flag switches the collider, the background sprite, the "Label" text and the
		/// "Icon" sprite between their active and gray forms.
		/// </summary>
		public void UpdateState(bool flag)
		{
			if (this.collider != null)	{	this.collider.enabled = flag;					}
			euiButton.SetSprite(this.root, this.type, flag);
			euiButton.SetLabel(this.root, "Label", this.type, flag);
			uiUtil.SetSprite(this.root, "Icon", flag ? this.spriteSet.active : this.spriteSet.inactive);
		}
		
		/// <summary>
		/// With no collider this always returns false. Otherwise the collider must be enabled and
		/// the button not locked, so an enabled but locked open button still refuses touches.
		/// </summary>
		public bool IsTouchable()
		{
			return this.collider != null ? this.collider.enabled && !this.Lock : false;
		}
	}

	/// <summary>
	/// The constructor wires both touch handlers and registers the close button as the back button.
	/// Lock and Release always act on both buttons together.
	/// </summary>
	private struct Buttons
	{
		public Button open;
		public Button close;
		
		public Buttons(Transform openBtn, Transform closeBtn, 
						EarthUIButton.TouchAction openBtnTouchAction, EarthUIButton.TouchAction closeBtnTouchAction,
						Button.SpriteSet openBtnSprite, Button.SpriteSet closeBtnSprite)
		{
			// Init passes the pouch sprites for the yellow open button and the arrow sprites for
			// the light green close button.
			open = new Button(openBtn, uiUtil.FindComponent<BoxCollider>(openBtn),
									euiButton.eType.Yellow, openBtnSprite);
			close = new Button(closeBtn, uiUtil.FindComponent<BoxCollider>(closeBtn),
									euiButton.eType.LightGreen, closeBtnSprite);
			euiButton.AddTouchEvent(openBtn, openBtnTouchAction);
			euiButton.AddTouchEvent(closeBtn, closeBtnTouchAction);
			euiButton.SetBackButton(closeBtn);
		}

		public void Lock()
		{
			this.open.Lock = true;
			this.close.Lock = true;
		}

		public void Release()
		{
			this.open.Lock = false;
			this.close.Lock = false;
		}
	}

	private Buttons buttons;
	
#endregion

#region public プロパティ

	/// <summary>
	/// Extra gate that affects only the open button. Init resets it to true.
	/// </summary>
	public bool extCanButtonTouch { get; set; }
	public bool isOpen			{ get { return this.m_open; } }
	/// <summary>
	/// Also passed to the move icon's LoadIcon.
	/// </summary>
	public override int loadPriority			{ get { return 10; } }

#endregion

#region virtual メソッド

	/// <summary>
	/// Polls isLoaded once per frame. If loading fails, the scene ends without running Init, and
	/// isInit becomes true only after Init completes.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		this.isInit = false;
		this.Load();
		
		while(!this.isLoaded)
		{
			yield return null;
		}

		//## エラー
		if (this.isError)
		{			
			this.EndScene();
			yield break;
		}

		this.Init();
		this.isInit = true;
	}

	// コルーチン中止 / メインのシーンから気づかないタイミングで抜けたとき用の解放処理
	protected override void FinalizeScene()
	{
		this.Unload();
	}

	/// <summary>
	/// Every step checks for null first, so calling it again does not reload anything. Item sprites
	/// are loaded later, in SetItemInfo.
	/// </summary>
	private void Load()
	{
		if(this.m_objItem == null)
		{
			this.m_objItem = this.LoadObject("Battle_ItemButton");
		}
		
		if(this.m_arrowSprites == null)
		{
			this.m_arrowSprites = new string[]{ "wood_button_option_arrow", "wood_button_option_arrow_gray" };
			this.LoadSprite(this.m_arrowSprites[0]);
			this.LoadSprite(this.m_arrowSprites[1]);
		}
		
		if(this.m_pouchSprites == null)
		{
			this.m_pouchSprites = new string[]{ "battle_pouch", "battle_pouch_gray" };
			this.LoadSprite(this.m_pouchSprites[0]);
			this.LoadSprite(this.m_pouchSprites[1]);
		}
		
		// 使用アイテムはイベントで読み込む
		this.LoadRecastUIParts();
	}
	
	/// <summary>
	/// Releases the per-battle parts first, then the prefab and the shared sprite pairs.
	/// </summary>
	private void Unload()
	{
		this.UnloadExceptCommons();
		this.UnloadObject(ref this.m_objItem);
		
		if(this.m_arrowSprites != null)
		{
			this.UnloadSprite(this.m_arrowSprites[0]);
			this.UnloadSprite(this.m_arrowSprites[1]);
			this.m_arrowSprites = null;
		}
		
		if(this.m_pouchSprites != null)
		{
			this.UnloadSprite(this.m_pouchSprites[0]);
			this.UnloadSprite(this.m_pouchSprites[1]);
			this.m_pouchSprites = null;
		}
	}

	/// <summary>
	/// Unloads each slot's item sprite by its ID, then the move icon and the recast parts, and
	/// resets the item count to zero.
	/// </summary>
	private void UnloadExceptCommons()
	{
		if(this.m_items != null)
		{
			for(int i=1; i<=euiBattleItem.ItemSlotMax; i++)
			{
				this.UnloadSprite(this.GetItemID(i));
			}
			
			this.m_items = null;
		}
		
		this.m_itemNum = 0;

		this.UnloadMoveIcon();
		this.FinalizeRecastUIParts();
	}

	/// <summary>
	/// Each resource that was requested must have finished loading. Fields that are null count as
	/// not requested and do not block.
	/// </summary>
	public bool isLoaded
	{
		get
		{
			if(this.m_objItem != null && !this.m_objItem.isLoaded)				{	return false;	}

			// 上下矢印スプライト
			if(this.m_arrowSprites != null)
			{
				if(!this.IsLoadedSprite(this.m_arrowSprites[0]))	{	return false;	}
				if(!this.IsLoadedSprite(this.m_arrowSprites[1]))	{	return false;	}
			}

			// カバンスプライト
			if(this.m_pouchSprites != null)
			{
				if(!this.IsLoadedSprite(this.m_pouchSprites[0]))	{	return false;	}
				if(!this.IsLoadedSprite(this.m_pouchSprites[1]))	{	return false;	}
			}
			
			for(int i=1; i<=euiBattleItem.ItemSlotMax; i++)
			{
				if(!this.IsLoadedSprite(this.GetItemID(i)))	{	return false;	}
			}

			//リキャスト関連UI
			if (!IsLoadedRecastUIParts())	{	return false;	}
			
			return true;
		}
	}

	// エラー
	public bool isError
	{
		get
		{
			if(this.m_objItem != null && this.m_objItem.isError)				{	return true;	}

			// 上下矢印スプライト
			if(this.m_arrowSprites != null)
			{
				if(this.IsErrorSprite(this.m_arrowSprites[0]))					{	return true;	}
				if(this.IsErrorSprite(this.m_arrowSprites[1]))					{	return true;	}
			}

			// カバンスプライト
			if(this.m_pouchSprites != null)
			{
				if(this.IsErrorSprite(this.m_pouchSprites[0]))					{	return true;	}
				if(this.IsErrorSprite(this.m_pouchSprites[1]))					{	return true;	}
			}

			for(int i=1; i<=euiBattleItem.ItemSlotMax; i++)
			{
				if(this.IsErrorSprite(this.GetItemID(i)))					{	return true;	}
			}
			
			if (IsErrorRecastUIParts())					{	return true;	}
						
			return false;
		}
	}
	
#endregion

#region パブリック メソッド

	/// <summary>
	/// The prefab is instantiated only while it has no game object, so later calls only refresh
	/// state. Load must be complete first, because the sprite arrays are indexed here.
	/// </summary>
	public void Init(WindowUIContinueData continueData = null)
	{
		this.extCanButtonTouch = true;
		if (this.m_objItem != null)
		{
			if(this.m_objItem.gameObject == null)
			{
				var trans = this.m_objItem.Instantiate(this.m_transform).transform;
				
				// Registers the animation tags that OnAnimEvent later receives as its parameter.
				uiUtil.InitAnim(trans, "idle_out", "open", "close", "open2", "close2");
				uiUtil.RegisterAnimCallBack(trans, OnAnimEvent);
				uiUtil.StopAnim(trans);
				this.buttons = new Buttons(uiUtil.FindTransform(trans, euiBattleItem.PathOpenBtn),
											uiUtil.FindTransform(trans, euiBattleItem.PathCloseBtn),
											OnTouchOpen, OnTouchClose,
											new Button.SpriteSet(this.m_pouchSprites[0], this.m_pouchSprites[1]),
											new Button.SpriteSet(this.m_arrowSprites[0], this.m_arrowSprites[1])
										  );
				
				Transform itemTrans;
				for(int i=1; i<=euiBattleItem.ItemSlotMax; i++)
				{
					itemTrans = GetItemTrans(i);
					if(itemTrans != null)
					{
						// Each slot gets press, long-press and release handlers, and long-press
						// detection is switched on.
						euiButton.AddTouchEvent(itemTrans, EarthUIButton.Trigger.OnPress, OnTouchItem);
						euiButton.AddTouchEvent(itemTrans, EarthUIButton.Trigger.OnLongPress, OnLongPressItem);
						euiButton.AddTouchEvent(itemTrans, EarthUIButton.Trigger.OnRelease, OnReleaseItem);
						uiUtil.SetLongPressCheck(itemTrans, true);
					}
				}
			}
					
			if(this.m_objItem.gameObject != null)
			{
				// Touch starts off, and a caller must set canTouch to true before any slot or
				// button responds.
				this.m_canTouch = false;
				
				this.UpdateItems();
				this.UpdateButtons();

				uiUtil.SetActive(m_objItem.transform, PathUseItem, false);
				uiUtil.SetActive( m_objItem.transform, "Offset/Btn_Pause", false);
				// The root is deactivated before UpdateVisible runs, so if m_visible is true the
				// active state now differs from it and the "open" animation plays.
				uiUtil.SetActive(this.m_objItem.gameObject, false);
				this.UpdateVisible();
			}

			//アイテム決定時の選択中マーカー
			InitializeItemSelectMarker();

			// Any continuation data restores the recast progress below.
			ItemUIContinueData? optItemRapper = null;
			if (continueData != null)
			{
				optItemRapper = continueData.itemUIDatas;
			}

			InitializeRecastUIParts(m_objItem.transform, optItemRapper);
		}
	}
	
	/// <summary>
	/// Draws above the cut-off overlay (renderQueue + CutOffDepth). It starts hidden, and its
	/// landing callback is OnEndMoveIcon.
	/// </summary>
	private void LoadMoveIcon()
	{
		if(this.m_moveIcon == null)
		{
			this.m_moveIcon = new euiMoveIcon("BattleItemIcon");
			this.m_moveIcon.renderQueue = this.renderQueue + euiBattleItem.CutOffDepth;
			this.m_moveIcon.SetActive(false);
			this.m_moveIcon.onEndMove = this.OnEndMoveIcon;
		}
	}

	private void UnloadMoveIcon()
	{
		if(m_moveIcon != null)
		{
			this.m_moveIcon.Unload();
			this.m_moveIcon = null;
		}
	}

	protected override void SetVisible(bool visible)
	{
		base.m_visible = visible;
		this.UpdateVisible();
	}

	/// <summary>
	/// The open or close animation plays only when the desired visibility differs from the root's
	/// active state. Hiding also clears m_open. The move icon fades to match, and the buttons are
	/// refreshed.
	/// </summary>
	private void UpdateVisible()
	{
		if(this.m_objItem != null && this.m_objItem.transform != null && this.m_visible != this.m_objItem.gameObject.activeSelf)
		{
			uiUtil.PlayAnim(this.m_objItem.transform, (this.m_visible ? "open" : "close"));
			
			if(!this.m_visible)
			{
				this.m_open = false;
			}
		}
		
		if(this.m_moveIcon != null)
		{
			if(this.m_visible)
			{
				this.m_moveIcon.FadeIn();
			}
			else
			{
				this.m_moveIcon.FadeOut();
			}
		}

		this.UpdateButtons();
	}

	public bool pause
	{
		get
		{
			return this.m_pause;
		}
		// Refreshes items and buttons only when the value actually changes.
		set
		{
			//### ポーズ中はボタンを無効にする
			if(this.m_pause != value)
			{
				this.m_pause = value;
				this.UpdateItems();
				this.UpdateButtons();
			}
		}
	}

	public bool canTouch
	{
		get
		{
			return this.m_canTouch;
		}
		// The stored value is the request ANDed with "not recasting" and battle state 0, but
		// ButtonLock uses the raw request. For example, asking for true during a recast stores
		// false yet unlocks both buttons. Because the change test compares with the stored value,
		// a repeated true request is evaluated again.
		set
		{
			if(this.m_canTouch != value)
			{
				this.m_canTouch = value && !IsItemRecasting() && Earth.Battle.LuaEvent.BattleStates.Is(0);
				UpdateItems();
				UpdateButtons();
				ButtonLock(!value);
			}
		}
	}
	
	//アクセッサ
	public bool canUse
	{
		get
		{
			return m_canUse;
		}
		// Items and buttons are refreshed only when the value actually changes.
		set
		{
			if (m_canUse != value)
			{
				m_canUse = value;
				this.UpdateItems();
				this.UpdateButtons();
			}
		}
	}

	/// <summary>
	/// The open button needs all six conditions. The close button needs only m_canTouch, so with
	/// zero items the pouch stays shut but an open pouch can still close.
	/// </summary>
	private void UpdateButtons()
	{
		// canUse状態の時はOpenBtnを触れないようにする
		bool active = this.m_visible && this.m_canTouch && this.m_canUse  && !this.m_pause && 0 < this.m_itemNum && this.extCanButtonTouch;

		this.buttons.open.UpdateState(active);

		bool active2 = this.m_canTouch;
		
		this.buttons.close.UpdateState(active2);
		
	}

	/// <summary>
	/// CheckItems runs first because it clears every slot flag and recounts the items. A slot can
	/// be touched when touch and use are allowed, the item is not barred and its count is positive.
	/// Outside multiplayer, m_pause must also be set. Empty slots are hidden.
	/// </summary>
	private void UpdateItems()
	{
		this.CheckItems();

		bool isActive = this.m_canTouch && this.m_canUse;
		if(!Earth.Battle.Multi.Enable)
		{
			isActive = isActive && this.m_pause;
		}
		
		Transform trans;
		if(this.m_objItem != null && this.m_objItem.transform != null)
		{
			for(int i=1; i<=euiBattleItem.ItemSlotMax; i++)
			{
				trans = GetItemTrans(i);
				if(trans != null)
				{
					bool slotVisible = false;
					infoItem item = this.GetItemInfo(i);
					if(item != null)
					{
						slotVisible = true;
						
						uiUtil.SetSprite(trans, "Icon_Item", item.mItem.id);
						uiUtil.SetLabelMsg(trans, "Name_Label", item.mItem.id);
						// The "num" value must be inserted before SetLabelMsg so that the count
						// appears in the message.
						msgMng.instance.InsertMsg("num", item.num);
						uiUtil.SetLabelMsg(trans, "Num_Label", "SYS_NUM_1");//１は抜かない様に注意

						// Bit 2 (mask 4) bars the item in battle. For example, useBattle 5 gives 5
						// & 4 = 4, so the item is barred, while 3 gives 0, so it can be used.
						bool isCanUse = ((uint)item.mItem.useBattle & (1 << 2)) == 0;
						this.itemSlotTouchFlags[i] = isActive && isCanUse && 0 < item.num;
						this.SetItemTouch(trans, item, this.itemSlotTouchFlags[i]);
					}
					
					uiUtil.SetActive(trans, slotVisible);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns child SlotN, or null if the prefab has no transform yet.
	/// </summary>
	private Transform GetItemTrans(int slot)
	{
		return m_objItem == null ? null : m_objItem.transform == null ? null : m_objItem.transform.FindChild("Offset/Item_Slot_Offset/Slot" + slot);
	}

	/// <summary>
	/// For example, counts of 3, 0, an empty slot and 2 give m_itemNum = 5.
	/// </summary>
	private void CheckItems()
	{
		this.m_itemNum = 0;
		this.itemSlotTouchFlags.SetAll(false);
		if(this.m_items != null)
		{
			for(int i=0; i<euiBattleItem.ItemSlotMax; i++)
			{
				if(this.m_items[i] != null && 0 < this.m_items[i].num)
				{
					this.m_itemNum += this.m_items[i].num;
				}
			}
		}
	}

	/// <summary>
	/// Records the slot's flag and updates its dark overlay in one step.
	/// </summary>
	private void SetItemTouch(int slot, bool touch)
	{
		//### 引数設定
		if(this.m_objItem != null && this.m_objItem.transform != null)
		{
			this.itemSlotTouchFlags[slot] = touch;
			this.SetItemTouch(GetItemTrans(slot), this.GetItemInfo(slot), touch);
		}
	}
	
	private void SetItemTouch( Transform slotTrans, infoItem item, bool touch)
	{
		if(slotTrans != null)
		{
			// The overlay is shown when the slot cannot be touched, except on the selected item's
			// slot.
			uiUtil.SetActive(slotTrans, "Dark", !touch && !object.ReferenceEquals(item, this.m_itemSelected));
		}
	}

	/// <summary>
	/// Valid slots run from 1 to ItemSlotMax. Anything else returns false, and callers then fall
	/// through to null or do nothing.
	/// </summary>
	private bool IsValidSlot(int slot, string errTitle)
	{
		if(slot < 1 || euiBattleItem.ItemSlotMax < slot)	
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Assigning the same reference does nothing. A new item unloads the old item's sprite and
	/// loads one named by the new item's ID, which UpdateItems then uses as the slot's icon.
	/// Passing null empties the slot.
	/// </summary>
	public void SetItemInfo(int slot, infoItem item)
	{
		if(this.IsValidSlot(slot, "SetItemInfo"))
		{
			int i = slot - 1;
			
			if(this.m_items == null)	
			{
				this.m_items = new infoItem[euiBattleItem.ItemSlotMax];
			};

			if(!object.ReferenceEquals(this.m_items[i], item))
			{
				if(this.m_items[i] != null)
				{
					this.UnloadSprite(this.GetItemID(slot));
				}
				
				this.m_items[i] = item;
				
				if(this.m_items[i] != null)
				{
					this.LoadSprite(this.m_items[i].mItem.id);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the live array itself, which can be null.
	/// </summary>
	public infoItem[] GetItemInfo()
	{
		return this.m_items;
	}

	/// <summary>
	/// Returns null for an invalid slot, when there is no array, or for an empty slot.
	/// </summary>
	public infoItem GetItemInfo(int slot)
	{
		if(this.IsValidSlot(slot, "GetItemInfo"))
		{
			if(this.m_items != null)
			{
				return this.m_items[slot - 1];
			}
		}
		
		return null;
	}

	public string GetItemID(int slot)
	{
		if(this.IsValidSlot(slot, "GetItemID"))
		{
			infoItem item = this.GetItemInfo(slot);
			if(item != null)
			{
				return item.mItem.id;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Acts only while the pouch is closed, the open button is touchable and no tracked animation
	/// is running. It plays open2, hides the switch UI, pauses the battle window (in the
	/// multiplayer form when connected) and starts the display event.
	/// </summary>
	public void OnTouchOpen(GameObject obj)
	{
		if (isPlayingAnim)	{	return;						}
		if (!this.buttons.open.IsTouchable())	{	return;	}
		
		if(!this.m_open)
		{
			this.m_open = true;

			if(this.m_objItem != null && this.m_objItem.transform != null)
			{
				uiUtil.PlayAnim(m_objItem.transform, "open2");	//アイテムを開く
			}
			
			euiBattleWindow wnd;
			if(BattleUI.Window.Get(this.partyNum, out wnd, true))
			{
				if (wnd.switchUI != null)
				{
					wnd.switchUI.DispOff();
				}

				if(!SubPartyMng.instance.connect.IsMulti())
				{
					wnd.Pause(true, true);
				}
				else
				{
					wnd.PauseMulti(true);
				}
			}
			
			Earth.LuaEvent.Scene.StartDispEvent(this, null);
		}
	}

	public void OnTouchClose(GameObject obj)
	{
		this.CloseItemWindow();
	}
	
	/// <summary>
	/// The only place that sets isPlayingAnim.
	/// </summary>
	private void PlayAnim(string tag)
	{
		if(this.m_objItem != null && this.m_objItem.transform != null)
		{
			this.isPlayingAnim = true;
			uiUtil.PlayAnim(this.m_objItem.transform, tag);
		}
	}
	
	/// <summary>
	/// The parameter is the animation tag. open2 refreshes the slots. close deactivates the object
	/// and unlocks the buttons. close2 closes the detail popup, shows the switch UI again with
	/// touch off, refreshes the panel and unlocks the buttons.
	/// </summary>
	private void OnAnimEvent(GameObject obj, string param)
	{
		if(param == "open2")
		{
			this.UpdateItems();
		}
		else if(param == "close")
		{
			BattleUI.Window.CloseItemDetailPopup();
			uiUtil.SetActive(obj, false);

			this.buttons.Release();
		}
		else if(param == "close2")
		{
			BattleUI.Window.CloseItemDetailPopup();
			euiBattleWindow wnd;
			if(BattleUI.Window.Get(this.partyNum, out wnd, true) && wnd.switchUI != null)
			{
				wnd.switchUI.canTouch = false;
				wnd.switchUI.Disp();
			}
			panel.Refresh();

			this.buttons.Release();
		}

		this.isPlayingAnim = false;
	}
	
	
	/// <summary>
	/// Does nothing unless the pouch is open. It plays close2, resumes the battle window in the
	/// mode matching OnTouchOpen, and clears m_open. Both the close button and the end of an item
	/// use call it.
	/// </summary>
	private void CloseItemWindow()
	{
		if(this.m_open)
		{
			if(this.m_objItem != null && this.m_objItem.transform != null)
			{
				uiUtil.PlayAnim(this.m_objItem.transform, "close2");
			}

			euiBattleWindow wnd;
			if(BattleUI.Window.Get(this.partyNum, out wnd, true))
			{
				if(!SubPartyMng.instance.connect.IsMulti())
				{
					wnd.Resume();
				}
				else
				{
					wnd.ResumeMulti();
				}
			}

			this.m_open = false;
		}
	}
	
	/// <summary>
	/// Only slots whose touch flag is set can match. m_itemSelected is set before UpdateItems so
	/// the chosen slot stays undimmed. Setting canTouch to false then locks the buttons, and the
	/// move icon starts at the slot's UI position.
	/// </summary>
	public void OnTouchItem(GameObject obj)
	{
		if(obj != null)
		{
			Transform trans;
			for(int i=1; i<=euiBattleItem.ItemSlotMax; i++)
			{
				if(!this.itemSlotTouchFlags[i])	{	continue;	}

				trans = GetItemTrans(i);
				if(trans != null && trans.gameObject == obj)
				{
					this.SetItemSelectMarker(i);
					
					this.m_itemSelected = this.GetItemInfo(i);
					this.UpdateItems();
					
					this.canTouch = false;
					
					string itemId = this.GetItemID(i);

					this.LoadMoveIcon();
					if(this.m_moveIcon != null)
					{
						this.m_moveIcon.LoadIcon(itemId, this.loadPriority);
						this.m_moveIcon.SetPos(SingletonMonoBehaviour<nguiMng>.instance.PositionUW2U(trans.position));
					}

					if(this.onTouchItem != null)
					{
						this.onTouchItem(itemId);
					}
					
					break;
				}
			}
		}
	}
	
	//長押しで詳細表示
	private void OnLongPressItem(GameObject obj)
	{
		if(obj != null)
		{
			Transform trans;
			for(int i=1; i<=euiBattleItem.ItemSlotMax; i++)
			{
				trans = GetItemTrans(i);
				if(trans != null && trans.gameObject == obj)
				{
					this.canTouch = false;
					
					string itemId = this.GetItemID(i);
					BattleUI.Window.OpenDetailPopup(this.partyNum, itemId, (i - 1), obj,
				delegate()
				{
					this.canTouch = true;
				});
					
					break;
				}
			}
		}
	}
	
	private void OnReleaseItem(GameObject obj)
	{
		BattleUI.Window.CloseItemDetailPopup();
	}

	/// <summary>
	/// Takes one unit from the selected item, never going below 0. DebugBattleItemInfinity always
	/// returns false here. Without an icon or a target, finishing happens at once and no movement
	/// plays.
	/// </summary>
	public void OnSelectTarget(euiBattleChara chara)
	{
		if(this.m_itemSelected != null && !DebugBattleItemInfinity)
		{
			this.m_itemSelected.num = Mathf.Max(0, this.m_itemSelected.num - 1);
			this.UpdateItems();
		}

		if(this.m_moveIcon != null && chara != null)
		{
			this.m_moveIcon.MoveToPos(chara.GetMemberPos(), 0.75f);
			this.m_moveIcon.SetActive(true);
		}
		else
		{
			this.OnEndMoveIcon();
		}
	}
	
	/// <summary>
	/// Clears the selection and the marker, then starts the recast. OnUseItemRecastEnd is removed
	/// and added again so that it is registered only once. Finally the pouch is closed.
	/// </summary>
	private void OnEndMoveIcon()
	{
		this.UnloadMoveIcon();
		this.m_itemSelected = null;
		this.UpdateItems();

		this.HideItemSelectMarker();
		this.StartItemRecastUpdate();
		this.onItemRecastEnd -= this.OnUseItemRecastEnd;
		this.onItemRecastEnd += this.OnUseItemRecastEnd;

		this.CloseItemWindow();
	}

	/// <summary>
	/// Unlike OnEndMoveIcon, this leaves the count untouched and starts no recast.
	/// </summary>
	public void OnCancelItem()
	{
		this.HideItemSelectMarker();
		this.m_itemSelected = null;
		this.UpdateItems();
		this.canTouch = true;
	}

	/// <summary>
	/// Runs once per recast. Update sets nowRecastTime to the total before firing, so
	/// IsItemRecasting is false and the canTouch request of true takes effect.
	/// </summary>
	private void OnUseItemRecastEnd()
	{
		this.canTouch = true;
		this.onItemRecastEnd -= this.OnUseItemRecastEnd;
	}
	
#endregion

	/// <summary>
	/// If slot 1 is missing, selectTrans stays null and SetItemSelectMarker does nothing.
	/// </summary>
	private void InitializeItemSelectMarker()
	{
		var itemTrans = GetItemTrans(1);
		if (itemTrans != null)
		{
			this.selectTrans = itemTrans.FindChild("Select");
		}
		
		
		uiUtil.SetActive(selectTrans, false);
	}

	private void SetItemSelectMarker(int slot)
	{
		if (this.selectTrans == null)
		{
			return;
		}

		var itemTrans = GetItemTrans(slot);
		if (itemTrans != null)
		{
			uiUtil.SetParent(selectTrans, itemTrans);
			// Placed 2 units to the right of the chosen slot's origin.
			selectTrans.localPosition = new Vector3(2f, 0f, 0f);
			uiUtil.SetActive(selectTrans, true);
		}
		else
		{
			uiUtil.SetActive(selectTrans, false);
		}
	}

	private void HideItemSelectMarker()
	{
		uiUtil.SetActive(selectTrans, false);
	}

#region リキャストUI制御

	/// <summary>
	/// End means idle, Active means the timer is counting in Update, and Suspend means the timer is
	/// frozen but keeps its progress.
	/// </summary>
	public enum ItemRecastState
	{
		End, Active, Suspend
	}
	
	/// <summary>
	/// Bits 1 to 4 are used and bit 0 is never read.
	/// </summary>
	private BitArray itemSlotTouchFlags = new BitArray(5);// スロット1からだから5だけ用意しておきます

	/// <summary>
	/// Replaced by ITEM_CAST_TIME during load and again during Init.
	/// </summary>
	private float totalRecastTime = 15.0f;
	private float nowRecastTime = 0.0f;        // 現在の秒数
	private const float RootOffseyY = 30.0f;   //UIリキャスト時にRootから独自のオフセット領域でItemボタンから距離を取りたいとき

	/// <summary>
	/// Dark overlay whose value shrinks as the recast progresses.
	/// </summary>
	private euiCutOffTexture recastCutOffUI = null;
	private const float DummyItemRecastTime = 15.0f;

	/// <summary> アイテムUIのテクスチャ切り取りの深さ </summary>
	private const int CutOffDepth = 50;
	private nguiObject restrictMarkUI = null;            //アイテムを操作できない説明のUI要素
	private ItemRecastState itemRecastState = ItemRecastState.End;//使用中を表す

	private	System.Action onItemRecastStart;//アイテムのリキャスト開始時のコールバック
	private	System.Action onItemRecastSuspend;//アイテムのリキャスト中断時のコールバック
	/// <summary>
	/// Fired from Update on completion and from RestoreItemRecast. The restrict mark hides on it,
	/// and OnUseItemRecastEnd is added to it after each item use.
	/// </summary>
	private	System.Action onItemRecastEnd;//アイテムのリキャスト終了時のコールバック

	//デバッグ用定数
	public static bool DebugBattleItemInfinity
	{
		// Assignments are discarded, and the getter is always false.
		set {}
		get { return false; }
	}

	private void LoadRecastUIParts()
	{
		if (this.recastCutOffUI == null)
		{
			this.recastCutOffUI = this.AddLayout<euiCutOffTexture>();
			this.recastCutOffUI.Load();
		}			
		if(this.restrictMarkUI == null)
		{
			this.restrictMarkUI = this.LoadObject("Battle_Item_Ban");
		}

		this.nowRecastTime = 0.0f;
		this.totalRecastTime = dbVariableMast.instance.GetFloat("ITEM_CAST_TIME", 0.0f);
		itemRecastState = ItemRecastState.End;
	}
	/// <summary>
	/// アイテムUIの読み込みリソース初期化
	/// </summary>
	/// <param name="rootTrans">Item_Button_0のオブジェクトのトランスフォーム</param>
	/// <param name="continueData">コンティニュー情報</param>
	private void InitializeRecastUIParts(Transform rootTrans, ItemUIContinueData? continueData)
	{
		Transform offsetRootTrans = rootTrans.FindChild(PathOffsetRoot);
		Vector3 offsetPos = new Vector3(0.0f, euiBattleItem.RootOffseyY, 0.0f); 

		// デリゲートの登録解除
		this.onItemRecastStart = null;
		this.onItemRecastEnd = null;
		this.onItemRecastSuspend = null;

		//テクスチャ切り取りのUIの特殊なセットアップ
		if (this.recastCutOffUI != null)
		{
			this.recastCutOffUI.trans.parent = offsetRootTrans;
			if (this.recastCutOffUI.texUI != null)
			{
				this.recastCutOffUI.texUI.width = 192;			
				this.recastCutOffUI.texUI.height = 94;

				this.recastCutOffUI.texUI.color = Color.black;
				this.recastCutOffUI.texUI.alpha = 0.5f;

				this.recastCutOffUI.texUI.depth = euiBattleItem.CutOffDepth;

				this.recastCutOffUI.trans.localPosition = offsetPos;
				
			}
			this.recastCutOffUI.LoadTex("button_charge_item",eUIResType.Texture);
			this.recastCutOffUI.DispOff();
		}
		if ((this.restrictMarkUI != null) && (this.restrictMarkUI.gameObject == null))
		{
			Transform instanceTrans = this.restrictMarkUI.Instantiate(offsetRootTrans).transform;
			instanceTrans.localPosition = offsetPos;
			uiUtil.SetDepthMin(instanceTrans, euiBattleItem.CutOffDepth + 10);		//テクスチャを被らないようにする表記深さ
			uiUtil.SetActive(instanceTrans, false);
		}
		onItemRecastStart += this.RestrictMarkUIActivate;
		onItemRecastSuspend += this.RestrictMarkUIDeActivate;
		onItemRecastEnd += this.RestrictMarkUIDeActivate;

		totalRecastTime = dbVariableMast.instance.GetFloat("ITEM_CAST_TIME", 0.0f);

		//コンティニュー情報の設定
		if (continueData != null)
		{
			var rapptedContinue = continueData.Value;
			this.nowRecastTime = rapptedContinue.restTime;
			this.itemRecastState = rapptedContinue.GetRecastState();
		}
		else
		{
			this.nowRecastTime = 0.0f;
			this.itemRecastState = ItemRecastState.End;
		}
	}
	private void RestrictMarkUIActivate()
	{
		uiUtil.SetActive(this.restrictMarkUI,true);
	}

	private void RestrictMarkUIDeActivate()
	{
		uiUtil.SetActive(this.restrictMarkUI,false);
	}

	private bool IsLoadedRecastUIParts()
	{
		if((this.recastCutOffUI != null) && !this.recastCutOffUI.isLoaded)
		{
			return false;
		}
		if((this.restrictMarkUI != null) && !this.restrictMarkUI.isLoaded)
		{
			return false;
		}

		return true;
	}
	private bool IsErrorRecastUIParts()
	{
		if ((this.recastCutOffUI != null) && this.recastCutOffUI.isError)
		{
			return true;
		}
		if ((this.restrictMarkUI != null) && this.restrictMarkUI.isError)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// The delegates are cleared before StopItemRecastUpdate, so stopping here fires no suspend
	/// callback.
	/// </summary>
	private void FinalizeRecastUIParts()
	{
		this.onItemRecastStart = null;
		this.onItemRecastEnd = null;
		this.onItemRecastSuspend = null;
		this.StopItemRecastUpdate();
		if (this.recastCutOffUI != null)
		{
			this.recastCutOffUI.Unload();
			this.recastCutOffUI = null;
		}

		this.UnloadObject(ref this.restrictMarkUI);
	}

	/// <summary>
	/// Does nothing if already Active. nowRecastTime is not reset, so a Suspend resumes from its
	/// progress.
	/// </summary>
	private void StartItemRecastUpdate()
	{
		if (this.itemRecastState != ItemRecastState.Active)
		{
			this.itemRecastState = ItemRecastState.Active;
			if (this.recastCutOffUI != null)
			{
				this.recastCutOffUI.Disp();
			}
			if (this.onItemRecastStart != null)
			{
				this.onItemRecastStart();
			}
		}

	}

	/// <summary>
	/// Only Active moves to Suspend, and the overlay stays on screen.
	/// </summary>
	private void StopItemRecastUpdate()
	{
		if (this.itemRecastState == ItemRecastState.Active)
		{
			this.itemRecastState = ItemRecastState.Suspend;		//SUSPEND
			if (this.onItemRecastSuspend != null)
			{
				this.onItemRecastSuspend();
			}
		}

	}

	private void ResetItemRecastRate()
	{
		this.nowRecastTime = 0.0f;
		this.UpdateRecastUI();
	}
	
	/// <summary>
	/// Each frame adds delta × party cast speed rate × item cast rate. For example, with a total of
	/// 15, a delta of 0.1 and both rates at 1, completion takes 150 frames, or 75 with a rate of 2.
	/// On completion the end callbacks fire, progress resets to 0, the state becomes End and the
	/// overlay hides.
	/// </summary>
	void Update()
	{
		if (this.itemRecastState != ItemRecastState.Active)
		{
			return;
		}
		if (this.recastCutOffUI == null)
		{
			return;
		}
		this.nowRecastTime = this.nowRecastTime + (EarthUtil.GetBattleDeltaTime() * BattleUI.Window.MasterSkillCastSpeedRate.GetParty(this.partyNum) * svBattleMng.instance.GetItemCastRate());
		
		//maxに合わせる
		if (this.nowRecastTime >= this.totalRecastTime)
		{
			this.nowRecastTime = this.totalRecastTime;
			if (this.onItemRecastEnd != null)
			{
				this.onItemRecastEnd();
			}
			this.nowRecastTime = 0.0f;
			this.itemRecastState = ItemRecastState.End;			
			if (this.recastCutOffUI != null)
			{
				this.recastCutOffUI.DispOff();
			}
		}
		this.UpdateRecastUI();
	
	}
	
	/// <summary>
	/// Progress p = now / total. For example, now 6 and total 15 give p = 0.4, so Y = 30 + 0.8 =
	/// 30.8 and the value is 0.6.
	/// </summary>
	private void UpdateRecastUI()
	{
		if (this.recastCutOffUI == null)
		{
			return;
		}
		//切り取り
		float offsetY = euiBattleItem.RootOffseyY + ((this.nowRecastTime / this.totalRecastTime) * 2f);		//離したい距離なので数字自由
		this.recastCutOffUI.trans.localPosition = new Vector3(0f, offsetY, 0f);

		this.recastCutOffUI.value = Mathf.Clamp01(1f-(this.nowRecastTime/this.totalRecastTime));
	}

	/// <summary>
	/// True for Active and for Suspend while time remains.
	/// </summary>
	private bool IsItemRecasting()
	{
		return this.itemRecastState != ItemRecastState.End && this.nowRecastTime < this.totalRecastTime;
	}
	/// <summary>
	/// アイテムUIの使用中描写を中止 → フリーズ。
	/// </summary>
	public void PauseItemRecast()
	{
		this.StopItemRecastUpdate();
	}

	/// <summary>
	/// アイテムUIの使用中描写を再開する
	/// </summary>
	public void ResumeItemRecast()
	{
		if (this.IsItemRecasting())
		{
			this.StartItemRecastUpdate();
		}
	}

	/// <summary>
	/// アイテムUIの使用中描写を逆戻しする。
	/// </summary>
	public void RestoreItemRecast()
	{
		if (this.itemRecastState == ItemRecastState.Active)
		{
			if (this.onItemRecastEnd != null)
			{
				this.nowRecastTime = this.totalRecastTime;
				this.onItemRecastEnd();
			}
		}
		this.nowRecastTime = 0.0f;
		this.itemRecastState = ItemRecastState.End;
		if (this.recastCutOffUI != null)
		{
			this.recastCutOffUI.DispOff();
		}
		if (!this.m_pause)
		{
			this.UpdateVisible();
		}
	}

	/// <summary> コンティニュー情報に格納される情報を生成して返す </summary>
	/// <returns>アイテムUIのコンティニュー情報</returns>
	public ItemUIContinueData StoreItemUIContinueData()
	{
		var storeInfo = ItemUIContinueData.Identity;
		storeInfo.SetRecastState(this.itemRecastState);
		storeInfo.restTime = this.nowRecastTime;

		return storeInfo;
	}
	/// <summary> コンティニュー情報をアイテムUIに設定する。 </summary>
	/// <param name="continueData">アイテムUIのコンティニュー情報</param>
	public void SetContinueData(ItemUIContinueData continueData)
	{
		this.itemRecastState = continueData.GetRecastState();
		this.nowRecastTime = Mathf.Clamp(continueData.restTime, 0.0f, dbVariableMast.instance.GetFloat("ITEM_CAST_TIME", 0.0f));

		if (this.itemRecastState == ItemRecastState.End)
		{
			this.nowRecastTime = 0.0f;
		}
		if (this.itemRecastState == ItemRecastState.Suspend)
		{
			if (this.recastCutOffUI != null)
			{
				this.recastCutOffUI.Disp();
			}
			this.onItemRecastEnd += this.OnUseItemRecastEnd;
		}
		this.UpdateRecastUI();
	}

#endregion

#region ボタンの状態を無効にする処理
	//ボタンをロックもしくは解除
	private void ButtonLock(bool flag)		//有効無効
	{
		if (flag)
		{
			buttons.Lock();
		}
		else
		{
			buttons.Release();
		}
	}
#endregion
}
