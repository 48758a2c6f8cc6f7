/*
 * Builds and runs the achievement dialog. PreLoad queues the asset bundles and sprites, Load
 * raises their priority and requests the dialog object, and Setup then polls until the dialog
 * object and the instance loads are ready and the scrolling list is filled. Each displayable
 * achievement entry gets its own coroutine, which instantiates a row and a medal and adds the row
 * to the list panel. Setup finishes only when the number of rows under the list parent equals
 * m_ListNum. After that, UpdateProc keeps the back button's enabled state in step with the scatter
 * effect and, once the back button has been pressed, starts the close sequence that ends the
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiAchievement : euiBaseCommon
{
	/// <summary>
	/// Asset bundle names, filled in by Awake. AB_LIST gathers all three so PreLoad and Load can
	/// queue and reprioritise them together.
	/// </summary>
	private string						AB_ACHIEVEMENT_UI			= "";
	private string						AB_ACHIEVEMENT_LIST			= "";
	private string						AB_ACHIEVEMENT_MEDAL		= "";
	private string[]					AB_LIST						= null;
	/// <summary>
	/// Sprite names. PreLoad queues them with Resources at priority 40, and Load registers them
	/// with Instances at priority 10.
	/// </summary>
	private string[]					AB_SPRITE_LIST				= null;

	// ヒエラルキー位置
	private string						HIERARCKY_CLOSE_BTN			= "";
	/// <summary>
	/// Child paths under the dialog root, looked up with FindChild in SetupObjectProc_UI and
	/// SetupHierarchy.
	/// </summary>
	private string						HIERARCKY_HEADER_OBJ		= "";
	private string						HIERARCKY_WIN				= "";
	private string						HIERARCKY_IN_WIN			= "";

	private GameObject					m_go_UI						= null;								// ダイアログ
	/// <summary>
	/// Created once by SetupHierarchy. Its tableObject becomes m_go_ListParent, the parent that
	/// every row is attached to.
	/// </summary>
	private nguiListPanel				m_co_ListPanel				= null;								
	private GameObject					m_go_ListParent				= null;

	private Transform					trans_close					= null;								// 閉じるボタン

	/// <summary>
	/// Number of rows expected, set by SetupListItem. SetupHierarchy compares it with the child
	/// count of m_go_ListParent to tell when all row coroutines have finished.
	/// </summary>
	private int							m_ListNum					;									// 表示リスト数
	/// <summary>
	/// Row setup coroutines, kept so RemoveProc can stop any that are still waiting on loads.
	/// </summary>
	private List<IEnumerator>			m_list_SetupCoroutine		;

	/// <summary>
	/// Set by the back button and consumed by UpdateProc, so the close starts there once IsPlay()
	/// is true.
	/// </summary>
	bool								isUIClose					= false;							// 閉じるUIタップフラグ

	/// <summary>
	/// Last enabled state pushed to the close button. UpdateProc compares against it so
	/// SetButtonValid runs only when the scatter effect starts or stops.
	/// </summary>
	private	bool						buttonEnable				= true;

	//==========================================================================================================
	//　初期化
	//==========================================================================================================
	void Awake()
	{
		AB_ACHIEVEMENT_UI			= "Achievement_UI2";
		AB_ACHIEVEMENT_LIST			= "Achievement_List";
		AB_ACHIEVEMENT_MEDAL		= "Achievement_Medal";

		AB_LIST						= new string[]{
													AB_ACHIEVEMENT_UI,
													AB_ACHIEVEMENT_LIST,
													AB_ACHIEVEMENT_MEDAL
												   };

		AB_SPRITE_LIST				= new string[]{
													"yk_achievement_list_title_bg_2",
													"yk_achievement_list_title_bg_1",
													"yk_avhievement_medal_gold",
													"yk_avhievement_medal_silver",
													"yk_avhievement_medal_bronze"
												   };

		HIERARCKY_CLOSE_BTN			= "Achievement_Offset/Window/Btn_Back";
		HIERARCKY_HEADER_OBJ		= "Achievement_Offset/Header_Obj";
		HIERARCKY_WIN				= "Achievement_Offset/Window/Window_1";
		HIERARCKY_IN_WIN			= "Achievement_Offset/Window/Window_2";

		m_go_UI						= null;
		m_co_ListPanel				= null;
		m_go_ListParent				= null;
		trans_close					= null;
		m_ListNum					= 0;
		m_list_SetupCoroutine		= new List<IEnumerator>();

		isUIClose					= false;
	}

	/// <summary>
	/// Only drops the coroutine references; stopping them is done in RemoveProc.
	/// </summary>
	void OnDestroy()
	{
		if(m_list_SetupCoroutine != null){
			m_list_SetupCoroutine.Clear();
			m_list_SetupCoroutine	= null;
		}
	}

	//==========================================================================================================
	//　プリロード
	//==========================================================================================================
	protected override void PreLoad()
	{
		// Queues every bundle and sprite with Resources at priority 40, ahead of the scene's Load.
		ChangePreloadPriority();
		
		// アセットバンドル読み込み
		foreach(string abname in AB_LIST)
		{
			Resources.EntryLoadObject(abname, 40);
		}
		
		// スプライト読み込み
		foreach(string SpriteName in AB_SPRITE_LIST)
		{
			Resources.EntryLoadSprite(SpriteName, 40);
		}
	}

	//==========================================================================================================
	//　読み込み
	//==========================================================================================================
	protected override void Load()
	{
		// The same names as in PreLoad get their priority raised. Then the dialog object is
		// requested, the sprites are registered with Instances, and State moves to SETUP so Setup
		// starts polling for completion.
		ChangeLoadPriority();

		foreach(string abname in AB_LIST)
		{
			Resources.ChangePriorityLoadObject(abname, 40);
		}
		
		// スプライト読み込み
		foreach(string SpriteName in AB_SPRITE_LIST)
		{
			Resources.ChangePriorityLoadSprite(SpriteName, 40);
		}

		BaseMng.ChangeUISceneState(BaseMng.UI_SCENE_STATE.ACHIEVEMENT);

		// SetupObjectProc later receives this object and recognises it by comparing its name with
		// AB_ACHIEVEMENT_UI.
		StartCoroutine(EntryObject(new BaseObject(), AB_ACHIEVEMENT_UI));
		
		foreach(string SpriteName in AB_SPRITE_LIST)
		{
			Instances.EntryLoadSprite(SpriteName, 10);
		}

		State					= BASE_UI_STATE.SETUP;
	}

	//==========================================================================================================
	//　消去
	//==========================================================================================================
	protected override void RemoveProc()
	{
		// Stops pending row coroutines and resets m_ListNum to 0. After this reset, SetupHierarchy
		// requests rows again when the list parent has no children.
		foreach(IEnumerator iele in m_list_SetupCoroutine){
			StopCoroutine(iele);
		}
		m_ListNum				= 0;

		if(m_co_ListPanel != null){
			m_co_ListPanel.Unload();
		}
		m_go_UI								= null;
		isUIClose							= false;

		Instances.Unload();

		Play								= false;
	}

	//==========================================================================================================
	//　データ設定
	//==========================================================================================================
	protected override void Setup()
	{
		// Each early return leaves State at SETUP, so later calls retry. The order matters because
		// SetupHierarchy needs m_go_UI from the dialog object, and the row coroutines depend on
		// Instances loads.
		if(!IsCompleteSetupObject())
		{
			return;
		}

		if(!Instances.IsLoadCompleted())
		{
			return;
		}

		if(!SetupHierarchy()){
			return;
		}

		// Refresh reads m_go_UI and the rows, so it runs only after SetupHierarchy has returned
		// true.
		Refresh();

		SetActiveAll(true);
		UIDisp();

		State					= BASE_UI_STATE.UPDATE;
	}

	public override void Refresh()
	{
		RefreshObjct();

		Refresh_UI();
		Refresh_List();
	}

	public void UIDisp()
	{
		// Top status and stamina go to renderQueue+200, above the list panel's renderQueue+100 set
		// in SetupHierarchy. The scatter effect goes to +500, above both. UIDispOff restores their
		// defaults.
		SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStatus>(renderQueue+200);
		SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStamina>(renderQueue+200);
		SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiScatterEffect>(renderQueue+500);

		uiUtil.PlayAnim(m_go_UI,"open");

		m_co_ListPanel.Disp(false);
	}

	//==========================================================================================================
	//　非表示
	//==========================================================================================================
	public override void UIDispOff()
	{
		SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiTopStatus>();
		SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiTopStamina>();
		SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiScatterEffect>();

		uiUtil.PlayAnim(m_go_UI,"close");

		// The panel is created during Setup. A hide before setup completes still resets the render
		// queues and plays the close animation, but skips the list.
		if(m_co_ListPanel == null){
			return;
		}

		m_co_ListPanel.DispOff();
	}

	//==========================================================================================================
	//　ボタンの有効無効設定
	//　引数：falseで無効
	//==========================================================================================================
	private void SetButtonEventEnableAll(bool enable)
	{
		//　閉じるボタン
		euiBaseCommon.SetButtonValid(trans_close, euiButton.eType.Blue, enable, false);
	}

	public override void OnFallThroughPress(bool isDown)
	{
		
	}

	//==========================================================================================================
	//　閉じるボタン
	//==========================================================================================================
	public void OnTouchButtonBack(GameObject obj)
	{
		// The press is ignored while the scatter effect plays. Otherwise only the flag is set, and
		// UpdateProc performs the close.
		if(Earth.ScatterEffect.IsPlaying())
		{
			return;
		}

		isUIClose		= true;
	}

	//==========================================================================================================
	//　並び替えボタン
	//==========================================================================================================
	private void OnTouchBtn_Sort(GameObject obj)
	{
		// Refreshes the database display list before SortList reads GetDispList. Reposition then
		// applies the new row indexes.
		SingletonMonoBehaviour<dbAchievementUser>.instance.GetDispListUpdate();
		SortList();
		m_co_ListPanel.Reposition();
	}

	//==========================================================================================================
	//　オブジェクトアップデートアクション　継承
	//==========================================================================================================
	public override void SetupObjectProc(BaseObject base_obj)
	{
		// m_setup makes this run at most once per object. Only the object named AB_ACHIEVEMENT_UI
		// gets real setup; any other object is just marked done.
		if(base_obj.m_setup){
			return;
		}

		if(base_obj.m_go.name == AB_ACHIEVEMENT_UI)
		{
			SetupObjectProc_UI(base_obj);
		}

		base_obj.m_setup		= true;
	}

	//==========================================================================================================
	//　オブジェクトアップデートアクション　継承
	//==========================================================================================================
	public override void RefreshObjectProc(BaseObject base_obj)
	{
		if(!base_obj.m_setup){
			return;
		}
	}

	//==========================================================================================================
	//　更新　継承
	//==========================================================================================================
	protected override void UpdateProc()
	{
		// Acts only on a change. isPlaying equals buttonEnable either when the effect started
		// while buttons were enabled or when it stopped while they were disabled. In both cases
		// buttonEnable becomes the inverse of isPlaying and the close button is updated.
		bool	isPlaying	= Earth.ScatterEffect.IsPlaying();
		if(isPlaying == buttonEnable)
		{
			buttonEnable	= !isPlaying;

			SetButtonEventEnableAll(buttonEnable);
		}

		// The flag is cleared before starting, so EndScene is added to m_cbUICloseFinish once per
		// press and runs when the close started by UICloseStart finishes.
		if(isUIClose && IsPlay())
		{
			isUIClose						= false;
			m_cbUICloseFinish				+= () => EndScene();
			UICloseStart();
		}
	}

	/// <summary>
	/// Returns true only once every expected row exists. The panel is built on the first call, and
	/// rows are requested when none exist and no count is set.
	/// </summary>
	bool SetupHierarchy()
	{
		//　リスト
		if(m_co_ListPanel == null)
		{
			float			add_y		= 0;
			nguiListInfo	list_setting	= new nguiListInfo();
		
			// Vertical offset for the whole dialog: half the screen height minus 100 scaled units.
			// For example, screenHeight 1280 at scale 1.5 gives 640 - 150 = 490. At scale 1.0 or
			// below with screenBaseHeight 960, it gives 480 - 100 = 380.
			if(uiUtil.screenScale > 1.0f)
			{
				add_y		= ( uiUtil.screenHeight / 2.0f) - (100 * uiUtil.screenScale);
			}
			else
			{
				add_y		= (uiUtil.screenBaseHeight / 2.0f) - 100;
			}

			list_setting.clipRange		= new Vector4(0.0f, 0.0f, 500, 588);
			list_setting.xNum			= 1;
			list_setting.softness		= new Vector2(0, 10);
			list_setting.movement		= eNguiListMovement.Vertical;
			list_setting.addPos			= eNguiListAddPos.BottomLeft;
			list_setting.padding		= Vector2.zero;
			list_setting.pivot			= UIWidget.Pivot.Top;
			list_setting.sortByIndex	= true;

			list_setting.fitItem		= false;
			list_setting.scrollBar		= true;
			list_setting.scrollBarScale	= 1.0f;

			// Created under m_offset with renderQueue, then raised to renderQueue+100 and hidden
			// until UIDisp calls Disp.
			m_co_ListPanel				= Earth.ListUI.Create<nguiListPanel>("ItemList", m_offset.transform, list_setting, renderQueue);
			m_co_ListPanel.colliderDepth	= 1;
			m_co_ListPanel.renderQueue		= renderQueue + 100;
		
			m_go_ListParent				= m_co_ListPanel.tableObject;
			m_co_ListPanel.DispOff();
			m_go_ListParent.transform.localPosition		= new Vector3(0, 0, 0);
			m_co_ListPanel.transform.localPosition		= new Vector3(0, -364, 0);

			uiUtil.SetLocalPositionY(GetOffsetTrans(), add_y);
		}

		// Both values being zero means no rows have been requested since the count was last reset.
		if(m_go_ListParent.transform.childCount == 0
		   && m_ListNum == 0)
		{
			SetupListItem();
		}

		// Each finished coroutine parents one row under m_go_ListParent, so equality means every
		// row is in place. With no displayable entries both values are zero and setup completes
		// with an empty list.
		if(m_go_ListParent.transform.childCount == m_ListNum){
			m_co_ListPanel.Reposition();

			// The close button is bound here, only after all rows exist.
			trans_close					= m_go_UI.transform.FindChild(HIERARCKY_CLOSE_BTN);
			if(trans_close != null)
			{
				euiButton.AddTouchEvent(trans_close.gameObject, EarthUIButton.Trigger.OnClick, 	OnTouchButtonBack);
				euiButton.SetBackButton(trans_close);
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Takes the dialog object, resets its position and prepares its open, close and idle_out
	/// animations. It then resizes the two window sprites to the screen, but only when all four
	/// children and both sprites are found.
	/// </summary>
	void SetupObjectProc_UI(BaseObject base_obj)
	{
		m_go_UI										= base_obj.m_go;
		m_go_UI.transform.localPosition				= new Vector3(0, 0, 0);

		Transform		offsetTrans					= m_go_UI.transform.FindChild(HIERARCKY_WIN);
		Transform		infoTrans					= m_go_UI.transform.FindChild(HIERARCKY_IN_WIN);
		Transform		trans_close					= m_go_UI.transform.FindChild(HIERARCKY_CLOSE_BTN);
		Transform		haederTrans					= m_go_UI.transform.FindChild(HIERARCKY_HEADER_OBJ);

		EarthUISprite	sprite_offset				= uiUtil.FindComponent<EarthUISprite>(offsetTrans);
		EarthUISprite	sprite_info					= uiUtil.FindComponent<EarthUISprite>(infoTrans);

		uiUtil.InitAnim(m_go_UI.transform, new string[]{"open", "close", "idle_out"} );

		if( offsetTrans != null
		&& infoTrans != null
		&& trans_close != null
		&& haederTrans != null
		&& sprite_offset != null
		&& sprite_info != null)
		{
			float	tmpOffsetHeight		= sprite_offset.height;
			float	tmpInfoHeight		= sprite_info.height;
			float	offsetHeight		= 0.0f;
			float	infoHeight			= 0.0f;

			{
				const float	bandMergin	= 40.0f;

				// At screenScale 2 or more, screenHeight divided by screenScale replaces
				// screenBaseHeight. For example, onePgsHeight 480 gives offsetHeight 960 - 40 -
				// 400 = 520 and infoHeight 520 - 296 = 224.
				float		onePgsHeight	= uiUtil.screenBaseHeight;
				if(uiUtil.screenScale >= 2)
				{
					onePgsHeight		= (uiUtil.screenHeight / uiUtil.screenScale);
				}
				offsetHeight			= (onePgsHeight*2.0f)-bandMergin - 400.0f;
				infoHeight				= offsetHeight - 296.0f;
			}

			// Half of the outer sprite's growth. With an original height of 500 and an
			// offsetHeight of 520 this is 10, which moves the close button down 20 and the header
			// down 10.
			float	postMoveY			= (offsetHeight - tmpOffsetHeight) / 2.0f;
			Vector3	pos	= trans_close.transform.localPosition;
			pos.y	-= postMoveY + 10.0f;
			trans_close.transform.localPosition	= pos;

			pos	= haederTrans.transform.localPosition;
			pos.y	-= postMoveY;
			haederTrans.transform.localPosition	= pos;

			// The float heights are truncated to int for the sprite sizes.
			sprite_offset.height		= (int)offsetHeight;
			sprite_info.height			= (int)infoHeight;
		}
	}

	private void SetupListItem()
	{
		// Row numbers start at 1, and i counts only entries whose IsDisp() is true. With three
		// displayable entries out of five, the rows get 1, 2 and 3, and m_ListNum becomes 3.
		int	i		= 1;

		List<entityAchievementUser> list	= SingletonMonoBehaviour<dbAchievementUser>.instance.GetDispListUpdate();
		foreach(entityAchievementUser entity in list)
		{
			if(entity.IsDisp())
			{
				IEnumerator iele	= SettingProcListItem(i, entity);
				if(iele != null)
				{
					StartCoroutine(iele);
					m_list_SetupCoroutine.Add(iele);
				}
				
				i++;
			}
		}

		m_ListNum	= i-1;
	}

	/// <summary>
	/// Waits for the row and medal assets if they are not loaded yet, then instantiates both. The
	/// medal is placed under the same parent at the row's Nomedal position. The row is then added
	/// to the panel with a fixed bounds and list_no as its index, which the panel sorts by.
	/// </summary>
	private IEnumerator SettingProcListItem(int list_no, entityAchievementUser entity)
	{
		nguiObject listItem	= Instances.EntryLoadObject(AB_ACHIEVEMENT_LIST, 10);
		nguiObject obj_medal	= Instances.EntryLoadObject(AB_ACHIEVEMENT_MEDAL, 10);

		if(!listItem.isLoaded){
			yield return WaitLoadObject(listItem);
		}
		if(!obj_medal.isLoaded){
			yield return WaitLoadObject(obj_medal);
		}

		GameObject				list_item	= listItem.Instantiate();
		GameObject				medal	= obj_medal.Instantiate();
		Transform				offset		= list_item.transform.FindChild("Achievement_List_Offset/Nomedal");
		Bounds					b			= new Bounds(new Vector3(5, 12f), new Vector3(0, 166));

		uiUtil.SetParent(list_item, m_go_ListParent);
		uiUtil.SetParent(medal, offset.parent.gameObject);
		medal.transform.localPosition			= offset.localPosition;

		euiAchievementListItem item		= m_co_ListPanel.Add<euiAchievementListItem>(list_item, b, list_no);

		item.entity		= entity;
		// Setup runs after entity is assigned so the row can read its data.
		item.Setup();
	}


	//==========================================================================================================
	//　ヘッダー表示と実績ボタン
	//==========================================================================================================
	private void Refresh_UI()
	{
		// The unlocked and total counts are inserted under "num" and "max" just before the count
		// label is set from "SYS_NUM_2".
		Transform		head		= m_go_UI.transform.FindChild("Achievement_Offset/Header_Obj/Have_Info/Num Label");
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", SingletonMonoBehaviour<dbAchievementUser>.instance.GetUnlockNum());
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", SingletonMonoBehaviour<dbAchievementUser>.instance.GetTotalNum());
		euiLayoutBase.SetLabelMsg(head, "SYS_NUM_2");
		euiLayoutBase.SetLabelMsg(m_go_UI.transform, "Achievement_Offset/Head_Obj/label_Title", "SYS_MENU_TOP_0006");

		uiUtil.SetActive(m_go_UI.transform, "Achievement_Offset/Btn_Achive", true);
		// Shows the achievement button and binds it to OnTouch_PGSButton.
		euiButton.AddTouchEvent(m_go_UI.transform, "Achievement_Offset/Btn_Achive",OnTouch_PGSButton);
	}

	private void Refresh_List()
	{
		euiAchievementListItem		item;

		// Walks the direct children of the list parent, skipping any child without a row
		// component.
		foreach (Transform itemObj in m_go_ListParent.transform)
		{
			item		= itemObj.GetComponent<euiAchievementListItem>();
	        if(item != null)
	        {
				item.Refresh();
			}
		}
	}

	private void SortList()
	{
		euiAchievementListItem		item;

		foreach (Transform itemObj in m_go_ListParent.transform)
		{
			item		= itemObj.GetComponent<euiAchievementListItem>();
	        if(item != null)
	        {
				// The index is the entry's position in GetDispList plus one, matching the 1-based
				// numbers from SetupListItem. An entry missing from the list gets 0.
				item.index	= SingletonMonoBehaviour<dbAchievementUser>.instance.GetDispList().IndexOf(item.entity) + 1;
			}
		}
	}

	//==========================================================================================================
	//　実績表示ボタン
	//==========================================================================================================
	public void OnTouch_PGSButton(GameObject obj)
	{
		// Opens the platform achievement view through SocialMng.
		SingletonMonoBehaviour<SocialMng>.instance.ShowAchievements();
	}
}
