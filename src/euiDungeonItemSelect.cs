/*
 * Runs the screen where the player picks which items and which food to take into a dungeon, built
 * from three loaded prefabs: an item window, a food window and a button bar. SceneMain loads them,
 * ends the scene if any fails, builds the slot lists and fills them from the user's stored
 * baggage, then sets isInit. SetVisible starts DispWait, which waits for isInit before drawing the
 * slots and playing the open animations. Touching a slot stores its index in m_nowSlot and opens a
 * euiDungeonItem picker. The picker's callbacks write the choice, or a removal, back to both the
 * slot list and dbUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class euiDungeonItemSelect : euiScene
{
	/// <summary>
	/// Set by the slot touch handlers to the id of the touched slot, which is null for an empty
	/// slot; left unchanged when no slot matches the touched object.
	/// </summary>
	public string SelectItemId{get; private set;}

	// ui
	private nguiObject m_ItemUi;
	/// <summary>
	/// Transform of the instantiated item prefab, set in InitItem and null before it; transFood and
	/// transButton follow the same pattern.
	/// </summary>
	private Transform transItem;

	private nguiObject m_FoodUi;
	private Transform transFood;

	private nguiObject m_ButtonUi;
	private Transform transButton;

	// sprite
	private List<string> m_nguiSpriteList = new List<string>();

	/// <summary>
	/// Index of the last touched slot; OnEndItemSlot, OnEndFoodSlot and TouchRemove all write to
	/// this index, in whichever list they serve.
	/// </summary>
	private int m_nowSlot = 0;
	/// <summary>
	/// The constructor argument is only a capacity: the lists start empty and InitItem/InitFood add
	/// the slots, so indexing them earlier throws ArgumentOutOfRangeException.
	/// </summary>
	private List<ItemSlot> m_ItemSlotList = new List<ItemSlot>( GAMEDEFINE.BAGGAGE_ITEM_MAX );
	private List<ItemSlot> m_FoodSlotList = new List<ItemSlot>( GAMEDEFINE.BAGGAGE_FOOD_MAX );

	/// <summary>
	/// True from the start of the open animation until OnEndItemWindowAnim sees the "open" tag;
	/// read by IsPlayOpenAnim. m_FoodAnime works the same way for the food window.
	/// </summary>
	private bool m_ItemAnime = false;
	private bool m_FoodAnime = false;

	// <ItemId,Num>
	public Dictionary<string,int> ItemSlotList{
		// Builds a new dictionary on every read, holding only enabled slots that have an id; if
		// two slots held the same id, Dictionary.Add would throw ArgumentException.
		get{
			Dictionary<string,int> dic = new Dictionary<string, int>();
			m_ItemSlotList.ForEach ((ItemSlot slot) => {
				if(slot.enable == false) return;
				if(string.IsNullOrEmpty(slot.id)) return;

				dic.Add(slot.id, slot.num);
			});

			return dic;
		}
	}

	// <ItemId,Num>
	public Dictionary<string,int> FoodSlotList{
		// Same rule as ItemSlotList, applied to the food slots.
		get{
			Dictionary<string,int> dic = new Dictionary<string, int>();

			m_FoodSlotList.ForEach ((ItemSlot slot) => {
				if(slot.enable == false) return;
				if(string.IsNullOrEmpty(slot.id)) return;
				
				dic.Add(slot.id, slot.num);
			});
			
			return dic;
		}
	}


	protected override void FinalizeScene()
	{
		// refSceneのInstanceの表示中のままfinalizeが呼ばれてしまうので消す
		nguiMng.instance.EndScene<euiDungeonItem>();
		// Unload destroys the prefabs and sprites and sets both slot lists to null; nothing in
		// this class recreates them afterwards.
		Unload();
	}

	protected override IEnumerator SceneMain()
	{
		//サイズ変更
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		// While this is false, a DispWait coroutine started by SetVisible keeps waiting, so slots
		// are never drawn before they are filled.
		isInit = false;

		Load();
				
		// Each wait runs only if that prefab is still loading, and the three waits run one after
		// another.
		if(!m_ItemUi.isLoaded)
		{
			yield return WaitLoadObject (m_ItemUi);
		}
		if(!m_FoodUi.isLoaded){
					
			yield return WaitLoadObject (m_FoodUi);
		}
		if(!m_ButtonUi.isLoaded){
			
			yield return WaitLoadObject (m_ButtonUi);
		}
				
		// Any load error ends the scene before the Init calls, so isInit stays false and DispWait
		// never gets past its wait.
		if( m_ItemUi.isError == true )
		{					
			EndScene();
			yield break;
		}
		if( m_FoodUi.isError == true ){
		
			EndScene();
			yield break;
		}
		if( m_ButtonUi.isError == true ){
			
			EndScene();
			yield break;
		}
		
		// These must run before the loops below, because the loops index slot lists that only the
		// Init methods fill.
		InitItem();
		InitFood();
		InitBtn();
		
		for(int slot = 0; slot < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++slot){
			
			string itemId = null;
			int itemNum = 0;
			
			// The slot takes the smaller of the baggage count and the owned count: 5 in baggage
			// with 3 owned gives 3. If the user owns none, the baggage entry is cleared and the
			// slot stays empty; if either lookup returns null, the slot is empty but the baggage
			// is left alone.
			var slotItem = dbUser.instance.GetBaggageItem(slot);
			if(slotItem != null){
				
				var userItem = dbUser.instance.GetItem(slotItem.mItem.id);
				if(userItem != null){
					
					if(0 < userItem.num){
						
						itemId = slotItem.mItem.id;
						if(slotItem.num > userItem.num){
							itemNum = userItem.num;
						}else{
							itemNum = slotItem.num;
						}
					}else{
						dbUser.instance.ClrBaggageItem(slot);
					}
				}
			}
			
			m_ItemSlotList[slot].id = itemId;
			m_ItemSlotList[slot].num = itemNum;
		}
		
		for(int slot = 0; slot < GAMEDEFINE.BAGGAGE_FOOD_MAX; ++slot){
			
			string itemId = null;
			int itemNum = 0;
			
			// GetBaggageFood takes no slot index, so every pass of this loop reads the same stored
			// food entry.
			var slotFood = dbUser.instance.GetBaggageFood();
			if(slotFood != null){
				
				var userFood = dbUser.instance.GetItem(slotFood.mItem.id);
				if(userFood != null){
					
					if(0 < userFood.num){
						
						itemId = slotFood.mItem.id;
						if(slotFood.num > userFood.num){
							itemNum = userFood.num;
						}else{
							itemNum = slotFood.num;
						}
					}else{
						dbUser.instance.ClrBaggageFood();
					}
				}
			}
			
			m_FoodSlotList[slot].id = itemId;
			m_FoodSlotList[slot].num = itemNum;
		}
		
		// Releases the wait in DispWait.
		isInit = true;
	}

	protected override void SetVisible( bool visible )
	{
		// Returns early when visibility is unchanged, so the display coroutines are not started
		// twice.
		if ( m_visible == visible ) { return; }
		m_visible = visible;

		if ( visible )
		{
			ChangeLoadPriority( m_ItemUi );
			ChangeLoadPriority( m_FoodUi );
			ChangeLoadPriority( m_ButtonUi );

			if ( m_DispWaitCor == null ) {

				// Starts only if none is pending; DispWait clears this handle itself when it
				// finishes.
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		}
		else
		{
			if ( m_DispWaitCor != null )
			{
				// Stopping and nulling both handles makes IsPlayOpenAnim stop counting them and
				// lets a later show start fresh coroutines.
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			if(m_DispWaitFoodCor != null)
			{
				CoroutineMng.Stop( m_DispWaitFoodCor );
				m_DispWaitFoodCor = null;
			}
			DispOffWait();
		}
	}


	/// <summary>
	/// A non-null value means the coroutine is still pending; each coroutine sets its own handle
	/// back to null as its last step.
	/// </summary>
	private IEnumerator m_DispWaitCor = null;
	private IEnumerator m_DispWaitFoodCor = null;

	private IEnumerator DispWait()
	{
		nguiMng.instance.FadeOut( this, 1.0f, 0.375f );

		// 準備が整うとき
		while(isInit == false ) { yield return null; }

		// Slots and food text are drawn before the open animations start.
		UpdateItemSlot(m_ItemSlotList, GAMEDEFINE.BAGGAGE_ITEM_MAX);
		UpdateItemSlot(m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX);
		UpdateFoodInfo(m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX);

		// SE
		SoundMng.instance.PlaySE("MISSION_OPEN_INVENTORY");

		uiUtil.PlayAnim(transItem, "open");
		uiUtil.PlayAnim(transButton, "open");
		
		m_ItemAnime = true;
		
		// Clearing the handle lets a waiting DispWaitFoodWindow go on and lets SetVisible start
		// DispWait again on the next show.
		m_DispWaitCor = null;
	}

	private void DispOffWait()
	{
		// The item window plays "close" when the dungeon screen is in Item sub-mode and "close3"
		// otherwise; if no euiDungeon scene exists, no close clip is played for it.
		var screen = nguiMng.instance.GetScene<euiDungeon>();

		if(screen != null){

			if(screen.SubDispMode == euiDungeon.eSubDispMode.Item)
			{
				uiUtil.PlayAnim(transItem, "close");
			}
			else
			{
				uiUtil.PlayAnim(transItem, "close3");
			}
		}

		uiUtil.PlayAnim(transFood, "close");
		uiUtil.PlayAnim(transButton, "close");

		// refObject
		nguiMng.instance.EndScene<euiDungeonItemTake>();
		nguiMng.instance.EndScene<euiDungeonItem>();

		// Clearing both flags here, instead of waiting for animation callbacks, lets
		// IsPlayOpenAnim report false straight after hiding.
		m_ItemAnime = false;
		m_FoodAnime = false;

		uiUtil.SetActive(transItem, false);
		uiUtil.SetActive(transFood, false);
		uiUtil.SetActive(transButton, false);

		// FadeIn
		nguiMng.instance.FadeIn( this, 0.375f );
	}

	public override bool IsActive()
	{
		// Only the item prefab decides whether the scene counts as active.
		return uiUtil.IsActive(m_ItemUi);
	}

	public void DispFoodWindow()
	{
		// Calls made while a food-window coroutine is pending are ignored.
		if(m_DispWaitFoodCor == null) {
			
			m_DispWaitFoodCor = DispWaitFoodWindow();
			CoroutineMng.Start( m_DispWaitFoodCor );
		}
	}

	private IEnumerator DispWaitFoodWindow()
	{
		// Waits until DispWait has finished, so the item window has begun "open" before "open2" is
		// played.
		while(m_DispWaitCor != null) { yield return null; }

		uiUtil.PlayAnim(transItem, "open2");
		
		// Item slot buttons stop taking touches while the food window is open; DispOffFoodWindow
		// turns them back on.
		for(int i = 0; i < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++i)
		{
			euiButton.SetTouchEventEnable( m_ItemSlotList[i].selected, false, true );
			euiButton.SetTouchEventEnable( m_ItemSlotList[i].decision, false, true );
		}

		SoundMng.instance.PlaySE("MISSION_OPEN_COOK");
		
		uiUtil.PlayAnim(transFood, "open");
		
		m_FoodAnime = true;
		
		m_DispWaitFoodCor = null;
	}
	
	/// <summary>
	/// Reverses DispWaitFoodWindow's animations and touch changes; it does not reset m_FoodAnime or
	/// deactivate the food window.
	/// </summary>
	public void DispOffFoodWindow()
	{
		uiUtil.PlayAnim(transItem, "close2");
		
		for(int i = 0; i < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++i)
		{
			euiButton.SetTouchEventEnable( m_ItemSlotList[i].selected, true, true );
			euiButton.SetTouchEventEnable( m_ItemSlotList[i].decision, true, true );
		}
		
		uiUtil.PlayAnim(transFood, "close");
	}

	public void preLoad()
	{
		// Creates only the handles that are missing; since Load skips existing ones, calling this
		// first means SceneMain reuses these handles rather than loading again.
		if(m_ItemUi == null)
		{
			m_ItemUi = LoadObject( "Starting_ItemSelect_UI" );
		}

		if(m_FoodUi == null)
		{
			m_FoodUi = LoadObject( "Starting_FoodSelect_UI" );
		}

		if(m_ButtonUi == null)
		{
			m_ButtonUi = LoadObject( "Starting_Btn_UI" );
		}
	}

	private void Load()
	{
		if(m_ItemUi == null)
		{
			m_ItemUi = LoadObject( "Starting_ItemSelect_UI" );
		}
		
		if(m_FoodUi == null)
		{
			m_FoodUi = LoadObject( "Starting_FoodSelect_UI" );
		}
		
		if(m_ButtonUi == null)
		{
			m_ButtonUi = LoadObject( "Starting_Btn_UI" );
		}
	}

	private void Unload()
	{
		DestroyObject( ref m_ItemUi );
		DestroyObject( ref m_FoodUi );
		DestroyObject( ref m_ButtonUi );

		// Unloads every sprite name that LoadSpriteAndAddList recorded.
		UnloadSprites(ref m_nguiSpriteList );

		if(m_ItemSlotList != null){

			m_ItemSlotList.Clear();
			m_ItemSlotList = null;

		}

		if(m_FoodSlotList != null){

			m_FoodSlotList.Clear();
			m_FoodSlotList = null;

		}
	}

	private void LoadSpriteAndAddList( string spritename )
	{
		// Empty names are skipped, and each name is loaded and recorded once, so Unload releases
		// it once.
		if(string.IsNullOrEmpty(spritename) == false)
		{
			if(m_nguiSpriteList == null){
				
				m_nguiSpriteList = new List<string>();
			}
			
			if(m_nguiSpriteList.Contains(spritename) == false){
				
				LoadSprite( spritename, 10);
				m_nguiSpriteList.Add( spritename );
			}
		}
	}

	private void InitItem()
	{
		// The prefab is parented under this scene's object and starts inactive.
		m_ItemUi.Instantiate( gameObject );
		
		var tra = transItem = m_ItemUi.transform;

		uiUtil.SetActive(tra, false);

		uiUtil.SetActive(tra,       "Offset/Window_Item/Btn_ItemMantan", false);
		uiUtil.SetActive(tra,       "Offset/Window_Item_Gray", true);

		tra.localPosition = new Vector3(0,40,0);

		{
			// Arguments are slot number, enable, the empty-slot button, the filled-slot button,
			// the extension object and the owned-count panel; only slots 3 and 4 have an
			// extension.
			var slot = new ItemSlot(1, true,
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot1_Select"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot1"),
			                        null,
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Have_info1"));
			m_ItemSlotList.Add(slot);
		}


		{
			var slot = new ItemSlot(2, true,
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot2_Select"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot2"),
			                        null,
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Have_info2"));
			m_ItemSlotList.Add(slot);
		}

		{
			var slot = new ItemSlot(3, true,
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot3_Select"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot3"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot_Ex1"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Have_info3"));
			m_ItemSlotList.Add(slot);
		}

		{
			var slot = new ItemSlot(4, true,
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot4_Select"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot4"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Slot_Ex2"),
			                        tra.FindChild("Offset/Window_Item/Slot_Item/Have_info4"));
			m_ItemSlotList.Add(slot);
		}

		// Four slots are added above, so these loops assume BAGGAGE_ITEM_MAX is at most 4; both
		// buttons of a slot go to one handler, which tells them apart by which is currently in
		// use.
		for( int i = 0; i < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++i)
		{
			euiButton.AddTouchEvent( m_ItemSlotList[i].selected, OnTouchItemSlot);
			euiButton.AddTouchEvent( m_ItemSlotList[i].decision, OnTouchItemSlot);
		}
		
		uiUtil.InitAnim(tra, new string[]{"idle_out","open","open2","close","close2","close3"});
		// The callback is given the clip tag, and OnEndItemWindowAnim reacts only to "open".
		uiUtil.RegisterAnimCallBack(tra, OnEndItemWindowAnim);

		uiUtil.SetLabelMsg(tra, "Offset/Window_Item/Paper2/Head Label", "SYS_DUNGEON_ITEM_TAKE");
		uiUtil.SetLabelMsg(tra, "Offset/Window_Item/Paper2/Label",       "SYS_DUNGEON_ITEM_TAKE_TOUCH");

		for( int i = 0; i < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++i)
		{
			// The label path is built from the index: i = 0 gives "Slot1_Select/Select_Label".
			uiUtil.SetLabelMsg(tra, "Offset/Window_Item/Slot_Item/Slot" + (i + 1) + "_Select/Select_Label", "SYS_DUNGEON_ITEM_SELECT");
		}
	}
	
	private void InitFood()
	{
		m_FoodUi.Instantiate( gameObject );
		
		var tra = transFood = m_FoodUi.transform;
		
		uiUtil.SetActive(tra, false);

		tra.localPosition = new Vector3(0,15,0);
		
		{
			// Only one food slot is created, with no extension or owned-count panel, so
			// BAGGAGE_FOOD_MAX loops assume a value of 1.
			var slot = new ItemSlot(1, true,
			                        tra.FindChild("Offset/Window_cook/Slot_food/Slot1_Select"),
			                        tra.FindChild("Offset/Window_cook/Slot_food/Slot1"),
			                        null,
			                        null);
			m_FoodSlotList.Add(slot);
		}
		
		for( int i = 0; i < GAMEDEFINE.BAGGAGE_FOOD_MAX; ++i)
		{
			euiButton.AddTouchEvent( m_FoodSlotList[i].selected, OnTouchFoodSlot);
			euiButton.AddTouchEvent( m_FoodSlotList[i].decision, OnTouchFoodSlot);
		}

		uiUtil.InitAnim(tra, new string[]{"idle_out","open","close"});
		uiUtil.RegisterAnimCallBack(tra, OnEndFoodWindowAnim);

		uiUtil.SetLabelMsg(tra, "Offset/Window_cook/Paper3/Food_Txt/Name_Label", "SYS_DUNGEON_FOOD_TAKE_TOUCH");
		uiUtil.SetLabelMsg(tra, "Offset/Window_cook/Paper3/Head Label",     "SYS_DUNGEON_FOOD_TAKE");

		uiUtil.SetLabelMsg(tra, "Offset/Window_cook/Slot_food/Slot1_Select/Select_Label", "SYS_DUNGEON_FOOD_SELECT");
		// Fixed to "1", which matches OnEndFoodSlot always storing a food count of 1.
		uiUtil.SetLabelText(tra, "Offset/Window_cook/Slot_food/Slot1/Num_Label", "1");
	}
	
	private void InitBtn()
	{
		m_ButtonUi.Instantiate( gameObject );
		
		var tra = transButton = m_ButtonUi.transform;
		
		uiUtil.SetActive(tra, false);
		
		tra.localPosition = new Vector3(0,13,0);
		
		euiButton.AddTouchEvent( tra, "Offset/Btn_Set/Button_Start/Btn_Yellow", OnTouchOk);
		// The OK button is registered as the back button only while a euiMultiLobby scene exists.
		if(nguiMng.instance.GetScene<euiMultiLobby> () != null){
			euiButton.SetBackButton( tra, "Offset/Btn_Set/Button_Start/Btn_Yellow");
		}

		uiUtil.SetActive(tra, "Offset/Btn_Set/Button_Back", false);

		uiUtil.InitAnim(tra, new string[]{"open","close"});

		uiUtil.SetLabelMsg(tra, "Offset/Btn_Set/Button_Start/Btn_Yellow/Start_Label",  "SYS_OK");
	}

	private void UpdateItemSlot( List<ItemSlot> slot, int max)
	{
		// Each slot is in one of three states: disabled shows its extension and hides both
		// buttons; enabled and empty shows the select button; filled shows the decision button
		// with its labels and icon. Every slot built by the Init methods is enabled.
		for( int i = 0; i < max; ++i){

			// 選択できないアイテム
			if(slot[i].enable == false){

				if(slot[i].extension != null){
					uiUtil.SetActive(slot[i].extension, true);
				}

				uiUtil.SetActive(slot[i].selected, false);
				uiUtil.SetActive(slot[i].decision, false);

				continue;
			}

			// 選択可能なアイテム

			if(slot[i].extension != null){
				uiUtil.SetActive(slot[i].extension, false);
			}

			if(string.IsNullOrEmpty(slot[i].id)){

				uiUtil.SetActive(slot[i].selected, true);
				uiUtil.SetActive(slot[i].decision, false);
				uiUtil.SetActive(slot[i].haveinfo, false);

			}else{

				uiUtil.SetActive(slot[i].selected, false);
				uiUtil.SetActive(slot[i].decision, true);
				uiUtil.SetActive(slot[i].haveinfo, true);

				var label = slot[i].decision.FindChild("Name_Label");

				// Labels are written only if the decision button has a Name_Label child and the
				// user still has a record for the item; the icon below is set either way.
				if(label != null){

					var item = dbUser.instance.GetItem(slot[i].id);

					if(item != null){

						uiUtil.SetLabelMsg(slot[i].decision, "Name_Label", slot[i].id);
						uiUtil.SetLabelText(slot[i].decision, "Num_Label", slot[i].num.ToString());

						// The count is tinted (255,235,4) when it equals the item's baggageMax and
						// white otherwise; 9 of a baggageMax of 9 is tinted.
						if(slot[i].num == item.mItem.baggageMax){
							uiUtil.SetLabelColor(slot[i].decision, "Num_Label", new nguiColor((byte)255,(byte)235,(byte)004));
						}else{
							uiUtil.SetLabelColor(slot[i].decision, "Num_Label", new nguiColor((byte)255,(byte)255,(byte)255));
						}

						uiUtil.SetLabelMsg(slot[i].haveinfo, "have_Label",     "SYS_SORT_HAVE_ASC");
						uiUtil.SetLabelText(slot[i].haveinfo, "Num_Label", item.num.ToString());
					}
				}
				
				// The sprite is loaded and recorded before SetSprite uses the item id as the
				// sprite name.
				LoadSpriteAndAddList( slot[i].id );
				uiUtil.SetSprite(slot[i].decision, "Icon_Item", slot[i].id);
			}
		}
	}

	private void UpdateFoodInfo(List<ItemSlot> slot, int max){
		
		// All enabled slots write to the same two labels, so with several slots the last enabled
		// one wins.
		for( int i = 0; i < max; ++i){

			if(slot[i].enable == false){
				continue;
			}

			if(string.IsNullOrEmpty(slot[i].id)){
				
				uiUtil.SetLabelMsg(transFood, "Offset/Window_cook/Paper3/Food_Txt/Txttitle Label", "SYS_NULL");
				uiUtil.SetLabelMsg(transFood, "Offset/Window_cook/Paper3/Food_Txt/Txt Label",       "SYS_NULL");

			}else{

				uiUtil.SetLabelMsg(transFood, "Offset/Window_cook/Paper3/Food_Txt/Txttitle Label", slot[i].id);

				var entityFood = dbFoodMaster.instance.Get(slot[i].id);
				string effectText = msgMng.instance.GetMsg(entityFood.invokeMsgId);

				// ASCII and full-width spaces both become line breaks: "ATK up" shows as two
				// lines.
				effectText = effectText.Replace(" ", "\n").Replace("　", "\n");
				uiUtil.SetLabelMsg(transFood, "Offset/Window_cook/Paper3/Food_Txt/Txt Label", effectText);
			}
		}
	}

	private void OnTouchOk(GameObject obj)
	{
		// Does nothing if no handler has been set.
		if(OnEndAction != null){
			OnEndAction(obj);
		}
	}

	public Action<GameObject> OnEndAction;

	private void OnTouchItemSlot(GameObject obj)
	{
		var slot = 0;
		
		// The match is against whichever button the slot currently shows: select if empty,
		// decision if filled. If nothing matches, slot stays 0.
		for(int i = 0; i < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++i){
			
			GameObject watch = null;
			
			if(string.IsNullOrEmpty(m_ItemSlotList[i].id)){
				
				watch = m_ItemSlotList[i].selected.gameObject;
			}else{
				
				watch = m_ItemSlotList[i].decision.gameObject;
			}
			
			if(watch == obj){

				SelectItemId = m_ItemSlotList[i].id;
				slot = i;
				break;
			}
		}

		m_nowSlot = slot;

		var screen = nguiMng.instance.AddMissingScene<euiDungeonItem>(-1);

		if(screen != null){
			
			// The picker is drawn 200 queue steps above this scene, and its callbacks write into
			// the slot chosen here.
			screen.renderQueue = renderQueue + 200;
			screen.dispTypeFood = false;
			screen.OnEndAction   = OnEndItemSlot;
			screen.OnRemoveAction = TouchRemove;

			screen.StartScene();
			screen.Disp();
		}	
	}
	private void OnEndItemSlot(infoItem item)
	{
		// The loop acts only when i equals m_nowSlot. The count is capped at baggageMax: 12 owned
		// with a baggageMax of 9 stores 9 in both the slot and dbUser.
		for(int i = 0; i < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++i)
		{
			if(i != m_nowSlot){
				continue;
			}

			m_ItemSlotList[m_nowSlot].id  = item.mItem.id;
			m_ItemSlotList[m_nowSlot].num = item.num > item.mItem.baggageMax ? item.mItem.baggageMax : item.num;

			dbUser.instance.SetBaggageItem(m_nowSlot, item.mItem.id, (item.num > item.mItem.baggageMax ? item.mItem.baggageMax : item.num));
		}

		UpdateItemSlot(m_ItemSlotList, GAMEDEFINE.BAGGAGE_ITEM_MAX);
	}
	
	private void OnTouchFoodSlot(GameObject obj)
	{
		var slot = 0;
		
		// Same matching as OnTouchItemSlot, over the food slots.
		for(int i = 0; i < GAMEDEFINE.BAGGAGE_FOOD_MAX; ++i){
			
			GameObject watch = null;
			
			if(string.IsNullOrEmpty(m_FoodSlotList[i].id)){
				
				watch = m_FoodSlotList[i].selected.gameObject;
			}else{
				
				watch = m_FoodSlotList[i].decision.gameObject;
			}
			
			if(watch == obj){
				
				SelectItemId = m_FoodSlotList[i].id;

				slot = i;
				break;
			}
		}

		m_nowSlot = slot;
		
		var screen = nguiMng.instance.AddMissingScene<euiDungeonItem>(-1);

		if(screen != null){
			
			screen.renderQueue = renderQueue + 200;
			// dispTypeFood tells the picker, and later TouchRemove, that this is a food selection.
			screen.dispTypeFood = true;
			screen.OnEndAction   = OnEndFoodSlot;
			screen.OnRemoveAction = TouchRemove;
			
			screen.StartScene();
			screen.Disp();
		}
	}
	
	private void OnEndFoodSlot(infoItem item)
	{
		for(int i = 0; i < GAMEDEFINE.BAGGAGE_FOOD_MAX; ++i)
		{
			if(i != m_nowSlot){
				continue;
			}

			m_FoodSlotList[m_nowSlot].id  = item.mItem.id;
			// Food count is always 1, and SetBaggageFood takes no slot index.
			m_FoodSlotList[m_nowSlot].num = 1;
			
			dbUser.instance.SetBaggageFood(item.mItem.id, 1);
		}

		UpdateItemSlot(m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX);
		UpdateFoodInfo(m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX);
	}

	private void TouchRemove()
	{
		// Removal reads the picker's dispTypeFood to choose which list to clear, and does nothing
		// once the picker scene is gone.
		var screen = nguiMng.instance.GetScene<euiDungeonItem>();
		
		if(screen == null){
			return;
		}
		
		if(screen.dispTypeFood == false){
			
			// The count check guards only the list write; the dbUser entry is cleared either way.
			if(m_ItemSlotList.Count > m_nowSlot){
				
				m_ItemSlotList[m_nowSlot].id  = null;
				m_ItemSlotList[m_nowSlot].num = 0;
			}

			dbUser.instance.ClrBaggageItem(m_nowSlot);
			
			UpdateItemSlot(m_ItemSlotList, GAMEDEFINE.BAGGAGE_ITEM_MAX);
		}else{
			
			if(m_FoodSlotList.Count > m_nowSlot){
				
				m_FoodSlotList[m_nowSlot].id  = null;
				m_FoodSlotList[m_nowSlot].num = 0;
			}

			dbUser.instance.ClrBaggageFood();

			UpdateItemSlot(m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX);
			UpdateFoodInfo(m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX);
		}
	}

	private void OnEndItemWindowAnim(GameObject obj, string tag)
	{
		// Other clip tags such as "close" or "open2" leave the flag unchanged.
		if(tag == "open") {
			
			m_ItemAnime = false;
		}
	}
	
	private void OnEndFoodWindowAnim(GameObject obj, string tag)
	{
		if(tag == "open") {
			
			m_FoodAnime = false;
		}
	}

	public override bool IsPlayOpenAnim()
	{
		// True while either window's open clip is still running or either display coroutine is
		// still pending.
		return m_ItemAnime || m_FoodAnime || (m_DispWaitCor != null) || (m_DispWaitFoodCor != null);
	}

	/// <summary>
	/// One slot's state. A null or empty id means the slot is empty; num is the count to take;
	/// selected and decision are the empty and filled buttons.
	/// </summary>
	private class ItemSlot
	{
		public int no;
		public bool enable;
		public string id;
		public int   num;
		public Transform selected;
		public Transform decision;
		public Transform extension;
		public Transform haveinfo;

		public ItemSlot(int no, bool enable, Transform selected, Transform decision, Transform extension, Transform haveinfo)
		{
			this.no = no;
			this.enable = enable;
			this.selected = selected;
			this.decision = decision;
			this.extension = extension;
			this.haveinfo = haveinfo;
		}
	}
}
