/*
 * Shows the quest window and switches it among child list scenes: a chapter list and story list,
 * an area top list and area list, and an event top list and event list. SceneMain loads the window
 * prefab and the two tab sprites, then Init builds the window. SetVisible(true) starts DispWait,
 * which waits for Init and plays the "open" animation. That animation's callback starts
 * openCB_Cor, which waits for the sprites and opens the list for DispMode. From there, tab
 * touches, the back button and the top lists' selection callbacks close one list group and open
 * another. DispMode is the shared state: it picks the list and also decides IsMultiMode.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
public class euiQuest : euiScene
{
	/// <summary>
	/// Returns mTrans, which stays null until Init instantiates the window.
	/// </summary>
	public UnityEngine.Transform cachedTransform
	{
		get
		{
			return mTrans;
		}
	}
	
	#region privates
	private nguiObject	m_WinUi		= null;
	private Transform	mTrans		= null;
	/// <summary>
	/// Holds every sprite name loaded through LoadSpriteAndAddList. SetVisible raises their load
	/// priority, openCB_Cor waits on them, and Unload releases them together.
	/// </summary>
	private List<string>	m_nguiSpriteList = new List<string>(); // all the sprite we create
	/// <summary>
	/// The tab background names are loaded in Load, so they are already in m_nguiSpriteList when
	/// SetQuestTabSpr first uses them in Init.
	/// </summary>
	private readonly string TabActive = "quest_inside_tab_active";
	private readonly string TabActiveOff = "quest_inside_tab_deactive";
	/// <summary>
	/// GCChecker forces a full collection after this many CloseList or DispOffList calls.
	/// </summary>
	private readonly byte Border = 10;
	private int m_ChapterId = 0; // chapterId for story
	/// <summary>
	/// The area id that OnSubAreaSelect passes on to the area list; it stays null until an area is
	/// selected.
	/// </summary>
	private string m_AreaId;
	private int m_EventChapterId = 0; // chapterId for event
	/// <summary>
	/// Handles of the running coroutines. SetVisible(false) uses them to stop the coroutines, and
	/// SetVisible and animCB use them to skip a second start. Each coroutine clears its own handle
	/// when it finishes.
	/// </summary>
	private IEnumerator m_DispWaitCor = null;
	private IEnumerator m_openCB_Cor = null;
	/// <summary>
	/// Set by DispWait just before it plays "open", so only that animation's callback opens the
	/// list. ReOpen plays "open" without setting it, so its callback opens nothing.
	/// </summary>
	private bool  startOpenCBflag = false; // only one time

	/// <summary>
	/// Stays within 0 to Border because GCChecker resets it on reaching Border.
	/// </summary>
	private byte m_Cnt = 0;
	#endregion privates

	#region privates props
	/// <summary>
	/// IsMultiMode reads this value. So the mode set before the window opens decides both the first
	/// list and whether the tab bar uses the multi layout.
	/// </summary>
	public eDispMode DispMode { get; set; }
	#endregion privates props

	/// <summary>
	/// Each Top value shows a selection list, and the value after it shows the list for the chosen
	/// item. The four Multi values make IsMultiMode true.
	/// </summary>
	public enum eDispMode
	{
		EventTop,
		Event,
		StoryTop,
		Story,
		SubTop,
		Sub,
		MultiTop,
		Multi,
		MultiEventTop,
		MultiEvent,
	}

	#region UI close
	/// <summary>
	/// Clears the manager's reopen flag and ends the list scenes of the current mode before
	/// destroying the window and sprites.
	/// </summary>
	protected override void FinalizeScene()
	{
		SingletonMonoBehaviour<euiSceneMng>.instance.QuestReOpen = false;
		CloseList( DispMode );
		Unload();

		SystemUtil.RunFullGC();
	}
	#endregion UI close

	#region UI main cor
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		// Lets a DispWait already started by SetVisible wait until Init has built the window.
		isInit = false;
		Load();

		if (m_WinUi.isLoaded == false)
		{
			yield return WaitLoadObject(m_WinUi);
		}

		// A failed load ends the scene before Init, so mTrans is never assigned.
		if (m_WinUi.isError == true)
		{
			// Failed to download.
			EndScene();
			yield break;
		}

		Init();

		isInit = true;
	}
	#endregion UI main cor

	#region UI disp
	protected override void SetVisible(bool visible)
	{
		// Repeated calls with the same value do nothing, so DispWait cannot be restarted while the
		// window is already visible.
		if (m_visible == visible) return;
		m_visible = visible;

		if (visible == true) {
			this.ChangeLoadPriority(m_WinUi);
			foreach (string s in m_nguiSpriteList) {
				this.ChangeSpriteLoadPriority(s);
			}

			if( m_DispWaitCor == null ) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		}
		else {
			// Stopping both coroutines keeps a pending openCB_Cor from opening a list after the
			// window has been hidden.
			if( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			if( m_openCB_Cor != null ) {
				CoroutineMng.Stop( m_openCB_Cor );
				m_openCB_Cor = null;
			}
			DispOffWait();
		}
	}
	#endregion UI disp

	#region disp coroutine
	IEnumerator DispWait() {
		// Fades, brings this scene's top UI forward and sets the menu mode right away. It then
		// polls each frame until SceneMain finishes Init.
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
		SingletonMonoBehaviour<nguiMng>.instance.DispOffTopUI(this);
		SingletonMonoBehaviour<nguiMng>.instance.DispTopUI(this);
		SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Menu);

		while( isInit == false )	yield return null;

		startOpenCBflag = true;
		// The list is not opened here. animCB opens it when this animation reports its "open" tag.
		uiUtil.PlayAnim( mTrans, "open" );

		m_DispWaitCor = null;
	}

	/// <summary>
	/// Registered in Init for the window's animations. It only acts on the "open" tag while
	/// startOpenCBflag is set, and it clears the flag first so the list opens once.
	/// </summary>
	void animCB( GameObject obj, string tag ) {
		if( tag == "open" && startOpenCBflag ) {
			startOpenCBflag = false;
			if( m_openCB_Cor == null ) {
				m_openCB_Cor = openCB_Cor();
				CoroutineMng.Start( m_openCB_Cor );
			}
		}
	}

	IEnumerator openCB_Cor() {
		// wait for sprite load end
		var tmp = new List<string>(m_nguiSpriteList);
		foreach (string spr in tmp) {
			if (IsLoadedSprite(spr) == false) {
				yield return WaitLoadSprite(spr);
			}
		}

		// If the window was hidden while the sprites were loading, the list is not opened.
		if( IsActive() ) {
			OpenList( DispMode );
		}

		m_openCB_Cor = null;
	}

	/// <summary>
	/// Hides the current list scenes without ending them, so ReOpen can show them again. It then
	/// closes and deactivates the window and fades back in.
	/// </summary>
	void DispOffWait() {
		DispOffList( DispMode );
		uiUtil.PlayAnim( mTrans, "close" );
		uiUtil.SetActive( mTrans, false );
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn( this, 0.375f );
	}

	#endregion disp coroutine

	#region UI access
	public override bool IsActive()
	{
		return uiUtil.IsActive( m_WinUi );
	}
	#endregion UI access

	#region User input
	/// <summary>
	/// On key release, and only in the three non-multi top modes, this quits the app unless the
	/// screen is faded black. Other modes ignore the back key here.
	/// </summary>
	public override void OnPressBackKey( bool isDown )
	{
		if( isDown == false ) {
			if( DispMode == eDispMode.EventTop || DispMode == eDispMode.StoryTop || DispMode == eDispMode.SubTop ) {
				if( SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack() == true )	return;
				EarthUtil.QuitApplication();
			}
		}
	}
	#endregion User input

	#region UI icon ctrl
	void Load() {
		// The window prefab is loaded only once. Repeated sprite loads are filtered out by
		// LoadSpriteAndAddList.
		if(m_WinUi == null )	m_WinUi = LoadObject("Quest_Window");
		LoadSpriteAndAddList( TabActive );
		LoadSpriteAndAddList( TabActiveOff );
	}

	void Unload() {
		DestroyObject(ref m_WinUi );
		UnloadSprites( ref m_nguiSpriteList );
	}

	void LoadSpriteAndAddList( string spritename ) {
		// Null or empty names are ignored. The list is recreated if it was cleared through the ref
		// passed to UnloadSprites.
		if( string.IsNullOrEmpty( spritename ) )	return;
		if( m_nguiSpriteList == null ) m_nguiSpriteList = new List<string>();
		// 重複ロード対策
		if( m_nguiSpriteList.Contains( spritename ) )	return;

		LoadSprite(spritename, 50);
		m_nguiSpriteList.Add( spritename );
	}
	#endregion UI icon ctrl

	#region init
	void Init() {
		// The window is instantiated under this object. Every later method reaches it through
		// mTrans.
		m_WinUi.Instantiate(gameObject);
		var	win = mTrans = m_WinUi.transform;

		// 非表示
		uiUtil.SetActive( win, false );

		// 画面調整
		FitWin( win );

		// アニメーション
		uiUtil.InitAnim(win, new string[]{"open", "close", "idle_out"});
		uiUtil.RegisterAnimCallBack(win, animCB );

		// タブ画像設定
		SetQuestTabSpr();
		// 戻るボタン設定
		euiButton.AddTouchEvent(win, "Offset/Button_Back", OnTouchBack);
		euiButton.SetBackButton(win, "Offset/Button_Back");
		// The back button starts hidden. OpenList shows or hides it for each mode it opens.
		uiUtil.SetActive( win, "Offset/Button_Back", false );

		// クエストタブ
		euiButton.AddTouchEvent(win, "Offset/Inside_Tab_Offset/Tab1", OnTouchTabEvent);

		// クエストタブ
		euiButton.AddTouchEvent(win, "Offset/Inside_Tab_Offset/Tab2", OnTouchTabStory);
		euiButton.AddTouchEvent(win, "Offset/Inside_Tab_Offset/Tab3", OnTouchTabSub);

		// タブの文字
		uiUtil.SetLabelMsg( win, "Offset/Inside_Tab_Offset/Tab1/Icon/Label", "SYS_QST_TAB_EVENT" );
		uiUtil.SetLabelMsg( win, "Offset/Inside_Tab_Offset/Tab2/Icon/Label", "SYS_QST_TAB_STORY" );
		// In multi mode Tab3 becomes the multi tab, with a wider label moved to x -150. FitWin
		// hides Tab2, so only Tab1 and Tab3 remain.
		if( IsMultiMode )
		 {
			uiUtil.SetLabelMsg( win, "Offset/Inside_Tab_Offset/Tab3/Icon/Label", "SYS_QST_TAB_MULTI" );
			var label = euiLayoutBase.FindComponent<EarthUILabel>( win, "Offset/Inside_Tab_Offset/Tab3/Icon/Label" );
			if( label != null ) {
				label.SetDimensions( 150, 22 );
				label.transform.parent.transform.localPosition = new Vector3( -150, 20 );
			}
		}
		else {
			uiUtil.SetLabelMsg( win, "Offset/Inside_Tab_Offset/Tab3/Icon/Label", "SYS_QST_TAB_SUB" );
		}
	}

	/// <summary>
	/// Places the window at y 415 and sets the outer window height to 1560 and the inner height to
	/// 1300. OpenList later switches the inner height between 1300 and 1190. In multi mode it
	/// widens Tab1 and Tab3 to 450 with 430-wide colliders and hides Tab2.
	/// </summary>
	void FitWin( Transform trans ) {
		trans.localPosition = new Vector3(0f, 415);
		Transform tmp = null;
		tmp = trans.FindChild("Offset/Window");
		var window = euiLayoutBase.FindComponent<EarthUISprite>( tmp, null);
		window.SetDimensions( window.width, 1560 );

		tmp = trans.FindChild("Offset/Inside_Window");
		var innerWindow = euiLayoutBase.FindComponent<EarthUISprite>( tmp, null);
		innerWindow.SetDimensions( innerWindow.width, 1300 );

		trans.FindChild("Offset/Button_Back").localPosition = new Vector3( -190, -715 ,0); 

		if( IsMultiMode ) {
			var iconTrans = trans.FindChild( "Offset/Inside_Tab_Offset/Tab1" );
			iconTrans.localPosition = new Vector3( -110, 0 );
			UIWidget boxCollider = euiLayoutBase.FindComponent<UIWidget>(iconTrans, null);
			EarthUISprite icon = euiLayoutBase.FindComponent<EarthUISprite>(iconTrans, null);
			icon.SetDimensions( 450, icon.height );
			uiUtil.SetBoxColliderWidth( boxCollider, 430.0f );

			iconTrans = trans.FindChild( "Offset/Inside_Tab_Offset/Tab3" );
			iconTrans.localPosition = new Vector3( 120, 0 );
			UIWidget boxCollider2 = euiLayoutBase.FindComponent<UIWidget>(iconTrans, null);
			EarthUISprite icon2 = euiLayoutBase.FindComponent<EarthUISprite>(iconTrans, null);
			icon2.SetDimensions( 450, icon2.height );
			uiUtil.SetBoxColliderWidth( boxCollider2, 430.0f );
			uiUtil.SetActive( trans, "Offset/Inside_Tab_Offset/Tab2", false );
		}
	}
	#endregion init

	#region user action
	/// <summary>
	/// From a detail mode, this ends both scenes of the group and reopens the top list with isBack
	/// set. For example, Story ends the story and chapter lists, sets StoryTop and opens the
	/// chapter list. From MultiTop or MultiEventTop it switches the manager to Multi and ends this
	/// scene. The three non-multi top modes only re-enable the tabs.
	/// </summary>
	public void OnTouchBack(GameObject obj)
	{
		switch( DispMode ) {
		case eDispMode.Story:
			CloseList( eDispMode.Story );
			CloseList( eDispMode.StoryTop );
			DispMode = eDispMode.StoryTop;
			OpenList( DispMode, isBack: true );
			break;

		case eDispMode.Sub:
		case eDispMode.Multi:
			// IsMultiMode reads DispMode, so Sub takes the else branch and Multi takes this one.
			if( IsMultiMode ) {
				CloseList( eDispMode.Multi );
				CloseList( eDispMode.MultiTop );
				DispMode = eDispMode.MultiTop;
			}
			else {
				CloseList( eDispMode.Sub );
				CloseList( eDispMode.SubTop );
				DispMode = eDispMode.SubTop;
			}
			OpenList( DispMode, isBack: true );
			break;

		case eDispMode.Event:
		case eDispMode.MultiEvent:
			if( IsMultiMode ) {
				CloseList( eDispMode.MultiEvent );
				CloseList( eDispMode.MultiEventTop );
				DispMode = eDispMode.MultiEventTop;
			}
			else {
				CloseList( eDispMode.Event );
				CloseList( eDispMode.EventTop );
				DispMode = eDispMode.EventTop;
			}
			OpenList( DispMode, isBack: true );
			break;

		case eDispMode.MultiTop:
		case eDispMode.MultiEventTop:
			SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.Multi;
			CloseList( DispMode );
			EndScene();
			break;
		}
		SetEnableQuestTab( true );
	}

	/// <summary>
	/// Nothing happens if the event top list is already showing. Otherwise the mode is stored in
	/// the manager's QuestDispMode and the lists are swapped. IsMultiMode is read before the
	/// change, so a multi window stays multi.
	/// </summary>
	void OnTouchTabEvent( GameObject obj ) {
		if( DispMode == eDispMode.EventTop )	return;
		if( DispMode == eDispMode.MultiEventTop )	return;
		if( IsMultiMode ) {
			SingletonMonoBehaviour<euiSceneMng>.instance.QuestDispMode = eDispMode.MultiEventTop;
			ChangeDispModeScene( eDispMode.MultiEventTop );
		}
		else {
			SingletonMonoBehaviour<euiSceneMng>.instance.QuestDispMode = eDispMode.EventTop;
			ChangeDispModeScene( eDispMode.EventTop );
		}
		SetQuestTabSpr();
	}

	/// <summary>
	/// There is no multi variant here, because FitWin hides Tab2 in multi mode.
	/// </summary>
	void OnTouchTabStory( GameObject obj ) {
		if( DispMode == eDispMode.StoryTop )	return;
		SingletonMonoBehaviour<euiSceneMng>.instance.QuestDispMode = eDispMode.StoryTop;
		ChangeDispModeScene( eDispMode.StoryTop );
		SetQuestTabSpr();
	}

	void OnTouchTabSub( GameObject obj ) {
		if( DispMode == eDispMode.SubTop )	return;
		if( DispMode == eDispMode.MultiTop )	return;
		if( IsMultiMode ) {
			SingletonMonoBehaviour<euiSceneMng>.instance.QuestDispMode = eDispMode.MultiTop;
			ChangeDispModeScene( eDispMode.MultiTop);
		}
		else {
			SingletonMonoBehaviour<euiSceneMng>.instance.QuestDispMode = eDispMode.SubTop;
			ChangeDispModeScene( eDispMode.SubTop );
		}
		SetQuestTabSpr();
	}
	#endregion user action

	#region disp helper
	/// <summary>
	/// The old group must be closed before DispMode changes, because CloseList picks the scenes to
	/// end from the mode it is given.
	/// </summary>
	void ChangeDispModeScene( eDispMode mode ) {
		CloseList( DispMode );
		DispMode = mode;
		OpenList( DispMode );
	}

	/// <summary>
	/// AddMissingScene adds or returns the child list scene. It is then given the stored ids, the
	/// IsBack flag and the selection callbacks before StartScene and Disp. The top lists report
	/// selections through OnEndAction to the On...Select methods.
	/// </summary>
	void OpenList( eDispMode mode, bool isBack = false ) {
		switch( mode ) {
		case eDispMode.StoryTop:
			var topstory = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiQuestChapterList>(-1);
			if( topstory != null ) {
				topstory.IsBack = isBack;
				topstory.OnEndAction = OnChapterSelect;
				topstory.StartScene();
				topstory.Disp();
			}
			break;
		case eDispMode.Story:
			var story = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiQuestStoryList>(-1);
			if( story != null ) {
				// m_ChapterId is set by OnChapterSelect and is 0 before any selection.
				story.ChapterID = m_ChapterId;
				story.StartScene();
				story.Disp();
			}
			break;
		case eDispMode.SubTop:
		case eDispMode.MultiTop:
			var topsub = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiQuestSubTopList>(-1);
			if( topsub != null ) {
				topsub.IsBack = isBack;
				topsub.IsMultiMode = IsMultiMode;
				topsub.OnEndAction = OnSubAreaSelect;
				topsub.StartScene();
				topsub.Disp();
			}
			break;
		case eDispMode.Sub:
		case eDispMode.Multi:
			var sub = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiQuestSubList>(-1);
			if( sub != null ) {
				sub.AreaID = m_AreaId;
				sub.IsMultiMode = IsMultiMode;
				sub.StartScene();
				sub.Disp();
			}
			break;

		case eDispMode.EventTop:
		case eDispMode.MultiEventTop:
			var topevent = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiQuestEventTopList>(-1);
			if( topevent != null ) {
				topevent.IsBack = isBack;
				topevent.IsMultiMode = IsMultiMode;
				topevent.OnEndAction = OnEventSelect;
				topevent.StartScene();
				topevent.Disp();
			}
			break;
		case eDispMode.Event:
		case eDispMode.MultiEvent:
			var eve = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiQuestEventList>(-1);
			if( eve != null ) {
				eve.ChapterID = m_EventChapterId;
				eve.IsMultiMode = IsMultiMode;
				eve.StartScene();
				eve.Disp();
			}
			break;
		}

		var inWindow = mTrans.FindChild("Offset/Inside_Window");
		var innerWindow = euiLayoutBase.FindComponent<EarthUISprite>( inWindow, null);

		// For example, StoryTop gets an inner height of 1300 and no back button. Story, or
		// MultiTop, gets 1190 and a visible back button.
		if( mode == eDispMode.EventTop || mode == eDispMode.StoryTop || mode == eDispMode.SubTop ) {
			// 戻るボタン非表示
			if( innerWindow != null )	innerWindow.SetDimensions( innerWindow.width, 1300 );
			uiUtil.SetActive( mTrans, "Offset/Button_Back", false );
		}
		else {
			if( innerWindow != null )	innerWindow.SetDimensions( innerWindow.width, 1190 );
			uiUtil.SetActive( mTrans, "Offset/Button_Back", true );
		}
	}

	/// <summary>
	/// Ends both scenes of the mode's group whichever member is passed, so closing Story also
	/// removes the chapter list. Each call counts toward GCChecker.
	/// </summary>
	void CloseList( eDispMode mode ) {
		switch( mode ) {
		case eDispMode.StoryTop:
		case eDispMode.Story:
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuestStoryList>();
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuestChapterList>();
			break;
		case eDispMode.EventTop:
		case eDispMode.Event:
		case eDispMode.MultiEventTop:
		case eDispMode.MultiEvent:
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuestEventTopList>();
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuestEventList>();
			break;
		case eDispMode.SubTop:
		case eDispMode.Sub:
		case eDispMode.MultiTop:
		case eDispMode.Multi:
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuestSubTopList>();
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuestSubList>();
			break;
		}
		GCChecker( Border );
	}

	/// <summary>
	/// Only hides the scenes of the group and keeps them alive. It counts toward GCChecker like
	/// CloseList.
	/// </summary>
	void DispOffList( eDispMode mode ) {
		switch( mode ) {
		case eDispMode.StoryTop:
		case eDispMode.Story:
			var storyGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestStoryList>();
			if( storyGo != null ) {
				storyGo.DispOff();
			}
			var topchGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestChapterList>();
			if( topchGo != null ) {
				topchGo.DispOff();
			}
			break;
		case eDispMode.EventTop:
		case eDispMode.Event:
		case eDispMode.MultiEventTop:
		case eDispMode.MultiEvent:
			var eventGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestEventTopList>();
			if( eventGo != null ) {
				eventGo.DispOff();
			}
			var eventTopGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestEventList>();
			if( eventTopGo != null ) {
				eventTopGo.DispOff();
			}
			break;
		case eDispMode.SubTop:
		case eDispMode.Sub:
		case eDispMode.MultiTop:
		case eDispMode.Multi:
			var subGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestSubTopList>();
			if( subGo != null ) {
				subGo.DispOff();
			}
			var subTopGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestSubList>();
			if( subTopGo != null ) {
				subTopGo.DispOff();
			}
			break;
		}
		GCChecker( Border );
	}

	/// <summary>
	/// The detail list opens while the top list is still there, and the tabs stay hidden until
	/// OnTouchBack re-enables them.
	/// </summary>
	void OnChapterSelect( int chapterId ) {
		m_ChapterId = chapterId;
		DispMode = eDispMode.Story;
		OpenList( DispMode );
		SetEnableQuestTab( false );
	}

	void OnSubAreaSelect( string areaId ) {
		m_AreaId = areaId;
		if( IsMultiMode ) {
			DispMode = eDispMode.Multi;
		}
		else {
			DispMode = eDispMode.Sub;
		}
		OpenList( DispMode );
		SetEnableQuestTab( false );
	}

	void OnEventSelect( int chapterId ) {
		m_EventChapterId = chapterId;
		if( IsMultiMode ) {
			DispMode = eDispMode.MultiEvent;
		}
		else {
			DispMode = eDispMode.Event;
		}
		OpenList( DispMode );
		SetEnableQuestTab( false );
	}

	/// <summary>
	/// The tab matching the current top mode gets the active sprite and has its icon raised from y
	/// 20 to y 26. In detail modes all tabs use the inactive sprite. In multi mode Tab3's icon
	/// stays at x -150, matching Init.
	/// </summary>
	void SetQuestTabSpr() {
		uiUtil.SetSprite( mTrans, "Offset/Inside_Tab_Offset/Tab1", DispMode == eDispMode.EventTop || DispMode == eDispMode.MultiEventTop ? TabActive : TabActiveOff);
		uiUtil.SetSprite( mTrans, "Offset/Inside_Tab_Offset/Tab2", DispMode == eDispMode.StoryTop ? TabActive : TabActiveOff);
		uiUtil.SetSprite( mTrans, "Offset/Inside_Tab_Offset/Tab3", DispMode == eDispMode.SubTop || DispMode == eDispMode.MultiTop ?  TabActive : TabActiveOff);

		mTrans.FindChild( "Offset/Inside_Tab_Offset/Tab1/Icon" ).localPosition  = DispMode == eDispMode.EventTop || DispMode == eDispMode.MultiEventTop ? new Vector3(-96, 26, 0): new Vector3( -96, 20, 0);
		mTrans.FindChild( "Offset/Inside_Tab_Offset/Tab2/Icon" ).localPosition  = DispMode == eDispMode.StoryTop ? new Vector3(-96, 26, 0): new Vector3( -96, 20, 0);
		if( IsMultiMode ) {
			mTrans.FindChild( "Offset/Inside_Tab_Offset/Tab3/Icon" ).localPosition  = DispMode == eDispMode.MultiTop ? new Vector3(-150, 26): new Vector3(-150, 20, 0 );
		}
		else {
			mTrans.FindChild( "Offset/Inside_Tab_Offset/Tab3/Icon" ).localPosition  = DispMode == eDispMode.SubTop ? new Vector3(-96, 26, 0): new Vector3( -96, 20, 0);
		}
	}

	/// <summary>
	/// In multi mode Tab2 is left alone, so it stays hidden as FitWin set it.
	/// </summary>
	void SetEnableQuestTab( bool enable ) {
		uiUtil.SetActive( mTrans, "Offset/Inside_Tab_Offset/Tab1", enable );
		if( !IsMultiMode ) {
			uiUtil.SetActive( mTrans, "Offset/Inside_Tab_Offset/Tab2", enable);
		}
		uiUtil.SetActive( mTrans, "Offset/Inside_Tab_Offset/Tab3", enable);
	}
	#endregion disp helper

	#region public API
	/// <summary>
	/// Shows the window again without DispWait. Because startOpenCBflag is not set, the "open"
	/// callback opens nothing. Instead, for detail modes, this marks the selected panel in the
	/// surviving top list and reopens the detail list. Top modes reopen no list here.
	/// </summary>
	public void ReOpen() {
		SingletonMonoBehaviour<nguiMng>.instance.DispOffTopUI(this);
		SingletonMonoBehaviour<nguiMng>.instance.DispTopUI(this);
		m_visible = true;
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

		uiUtil.PlayAnim( mTrans, "open" );

		switch( DispMode ) {
		case eDispMode.Story: {
			var storyGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestChapterList>();
			if( storyGo != null ) {
				storyGo.SetPanelActive( m_ChapterId );
			}
			OpenList( eDispMode.Story );
			break;
		}

		case eDispMode.Event:
		case eDispMode.MultiEvent: {
			var eventGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestEventTopList>();
			if( eventGo != null ) {
				eventGo.SetPanelActive( m_EventChapterId );
			}
			// OpenList handles Event the same as MultiEvent, and the multi flag still comes from
			// the unchanged DispMode.
			OpenList( eDispMode.Event );
			break;
		}

		case eDispMode.Sub:
		case eDispMode.Multi: {
			var subGo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuestSubTopList>()	as euiQuestSubTopList;
			if( subGo != null ) {
				subGo.SetPanelActive( m_AreaId );
			}
			OpenList( eDispMode.Sub );
			break;
		}

		default:
			break;
		}
	}
	#endregion public API

	#region QuestMulti
	/// <summary>
	/// There is no separate multi flag. Any change of DispMode to or from a Multi value changes
	/// this result.
	/// </summary>
	public bool IsMultiMode {
		get {
			if( DispMode == eDispMode.MultiTop || DispMode == eDispMode.Multi  || DispMode == eDispMode.MultiEventTop || DispMode == eDispMode.MultiEvent ) {
				return true;
			}
			return false;
		}
	}
	#endregion QuestMulti

	#region GC
	/// <summary>
	/// Counts calls and runs a full collection when the count reaches the border. With Border 10,
	/// the tenth call collects and resets the count to 0.
	/// </summary>
	private void GCChecker( byte _border )
	{
		m_Cnt++;
		if(m_Cnt >= _border)
		{
			m_Cnt = 0;
			SystemUtil.RunFullGC();
		}
	}
	#endregion GC

}
