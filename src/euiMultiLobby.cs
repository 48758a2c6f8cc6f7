/*
 * Drives the multiplayer lobby screen: a quest info panel, one character frame per party slot, and
 * a bottom button bar. SceneMain loads these objects, waits for them, and builds them; isInit is
 * then set, which releases the DispWait coroutine that SetVisible(true) starts. Each coroutine
 * field is non-null only while that coroutine runs, so it acts as a guard against starting it
 * twice. While the host's start sequence is running (m_TouchStartCor) or the ready scene exists,
 * the touch handlers ignore input. Standby and kick requests go out through MultiPlayMng, and
 * frame and button states are rebuilt from its player list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Overrides the euiScene hooks SceneMain, SetVisible, FinalizeScene, IsActive and
/// OnFallThroughPress; the remaining public methods are entry points for other scenes.
/// </summary>
public class euiMultiLobby : euiScene 
{
	//========================================
	// メンバ変数
	//========================================
	nguiObject m_InfoUi;
	/// <summary>
	/// Assigned in InitInfo and null until then, which is why UpdateQuestInfo and SetBtnColliderAll
	/// check it.
	/// </summary>
	Transform  transInfo;
	
	/// <summary>
	/// Holds PARTY_MEMBER_MAX frames loaded from the same object name. Index i is the zero-based
	/// slot; member lookups and avatar numbers use i + 1.
	/// </summary>
	List<nguiObject> m_listUi;
	
	nguiObject m_BtnUi;
	Transform  transBtn;
	
	/// <summary>
	/// Fetched from the scene manager in Load rather than loaded here; SceneMain ends the lobby if
	/// it is missing.
	/// </summary>
	euiMultiModel m_ModelCtrl;
	euiMultiFoodResetting m_foodScene;
	euiMultiStampWindow m_SpeakWindow;
	euiMultiStampWindow m_StampWindow;
	
	/// <summary>
	/// Name of the boss sprite once it has been loaded. A non-empty value stops
	/// LoadAndUpdateDungeon from loading the icon again on later shows, and Unload releases it.
	/// </summary>
	string m_MonsterIcon;
	/// <summary>
	/// Same role as m_MonsterIcon, for the quest icon set by LoadAndUpdateQuest.
	/// </summary>
	string m_QuestIcon;
	
	/// <summary>
	/// One sprite per frame slot, loaded in InitFrame so that SetPlayerInfo can assign the matching
	/// mark sprite.
	/// </summary>
	List<string> m_nguiSpriteList = new List<string>();
	
	/// <summary>
	/// Each of these four fields is non-null only while its coroutine runs. The coroutine clears
	/// its own field at the end, and SetVisible(false) stops and clears all four.
	/// </summary>
	IEnumerator m_DispWaitCor = null;
	IEnumerator m_TouchStartCor = null;
	IEnumerator m_UpdateDungeonCor = null;
	IEnumerator m_UpdateQuestCor = null;
	
	/// <summary>
	/// Zero-based slot of the member last opened in the member view. If no frame matches a touch,
	/// the previous value is kept.
	/// </summary>
	int m_CharaInfoNum = 0;
	/// <summary>
	/// Copy taken when the member view opens; the kick dialog callback reads it after the user
	/// answers. Starts at -1.
	/// </summary>
	int m_NowCharaInfoNum = -1;
	
	/// <summary>
	/// Set true while a confirmation dialog opened here is up and reset in its callback.
	/// PlayerUnjoinLobby and DispOffMemberView also clear it when they force a dialog closed.
	/// </summary>
	public bool bDialog = false;	//!< 汎用ダイアログメッセージ等が出ているか
	
	/// <summary>
	/// Last page shown in the speak and stamp windows. The close callbacks save it, and the next
	/// open restores it, because StampEndScene discards the window objects.
	/// </summary>
	int m_speakPage = -1;
	int m_stampPage = -1;
	/// <summary>
	/// Reference point in UTC for converting the event end time, counted in seconds, into a local
	/// DateTime.
	/// </summary>
	private readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	
	//========================================
	// 定義
	//========================================


	protected override void FinalizeScene() {
		// Releases everything Load acquired, plus the sub-scenes this lobby may have opened.
		Unload();
	}


	/// <summary>
	/// Load must run before the Init calls, because those instantiate the loaded objects. A load
	/// error on any object, or a missing model controller, ends the scene before isInit becomes
	/// true, so DispWait never proceeds.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale , uiUtil.screenScale , uiUtil.screenScale );
		
		isInit = false;
		
		// 読み込み開始
		Load();
		
		// Waits only on objects that are not yet loaded, so objects already loaded add no delay.
		if( m_InfoUi.isLoaded == false ) yield return WaitLoadObject( m_InfoUi );
		foreach( nguiObject UI in m_listUi )
		{
			if( UI.isLoaded == false ) yield return WaitLoadObject( UI );
		}
		if( m_BtnUi.isLoaded == false ) yield return WaitLoadObject( m_BtnUi );
		
		// エラー判定
		if( m_InfoUi.isError == true ) {
			EndScene();
			yield break;
		}
		foreach( nguiObject UI in m_listUi )
		{
			if( UI.isError == true ) {
				EndScene();
				yield break;
			}
		}
		if( m_BtnUi.isError == true ) {
			EndScene();
			yield break;
		}
		// m_ModelCtrl is used without null checks in JoinLobby and PlayerUnjoinLobby, so the lobby
		// does not continue without it.
		if( m_ModelCtrl == null )
		{
			EndScene();
			yield break;
		}
		
		// 初期表示
		InitInfo();
		InitFrame();
		InitBtn();

		// Set only after all three Init calls, because DispWait uses transInfo and transBtn, which
		// those calls assign.
		isInit = true;
	}
	
	
	protected override void SetVisible(bool visible) {
		// Repeated calls with the same value do nothing, so the coroutines are started or stopped
		// only on a real change.
		if( m_visible == visible ) return;
		
		m_visible = visible;
		
		if( visible == true )
		{
			// Loadの優先度を上げる
			ChangeLoadPriority( m_InfoUi );
			if( m_listUi != null ) 
			{
				foreach( nguiObject UI in m_listUi ) ChangeLoadPriority( UI );
			}
			ChangeLoadPriority( m_BtnUi );
			
			// 更新開始
			if( m_DispWaitCor == null )	{
				if( m_listUi != null ) {
					m_DispWaitCor = DispWait();
				}
				CoroutineMng.Start( m_DispWaitCor );
			}
			
			// Opening the lobby closes the multiplayer top and play scenes.
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiTop>();
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiPlay>();
		}
		else
		{
			// 停止
			if( m_UpdateDungeonCor != null ) {
				CoroutineMng.Stop( m_UpdateDungeonCor );
				m_UpdateDungeonCor = null;
			}
			if( m_UpdateQuestCor != null ) {
				CoroutineMng.Stop( m_UpdateQuestCor );
				m_UpdateQuestCor = null;
			}
			if( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			if( m_TouchStartCor != null ) {
				CoroutineMng.Stop( m_TouchStartCor );
				m_TouchStartCor = null;
			}
			// Hiding runs right away and does not wait for isInit.
			DispOffWait();
		}
	}
	
	
	
	/// <summary>
	/// Polls once per frame until SceneMain has built the UI. It then shows the surrounding
	/// euiMulti scene, switches the avatar display mode, starts the quest info loaders, plays the
	/// open animations and shows the stamp window scene.
	/// </summary>
	IEnumerator DispWait()
	{
		while( !isInit )
		{
			yield return null;
		}
		
		euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
		if( multi != null )
		{
			multi.Disp();
		}
		SingletonMonoBehaviour<nguiMng>.instance.DispOffTopUI(this);
		
		//全画面を消す
		SingletonMonoBehaviour<AvatarMng>.instance.RequestDispMode( AvatarModel.DispMode.SubWindow_Multi );
		
		// Needs transInfo, which is why this runs only after the isInit wait.
		UpdateQuestInfo();
		
		uiUtil.PlayAnim( transInfo , "open" );
		uiUtil.PlayAnim( transBtn  , "open" );
		foreach( nguiObject UI in m_listUi ) uiUtil.PlayAnim( UI.transform , "open" );
		
		euiMultiStampWindow stamp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiStampWindow>();
		if( stamp != null )	stamp.Disp();
		
		m_DispWaitCor = null;
	}
	
	
	/// <summary>
	/// Runs in a single call: it plays the close animations and then sets the same objects inactive
	/// straight away. It also ends the stamp windows and hides euiMulti.
	/// </summary>
	void DispOffWait()
	{
		uiUtil.PlayAnim( transInfo , "close" );
		uiUtil.PlayAnim( transBtn  , "close" );
		foreach( nguiObject UI in m_listUi ) uiUtil.PlayAnim( UI.transform , "close" );
		
		uiUtil.SetActive( transInfo , false );
		uiUtil.SetActive( transBtn , false );
		foreach( nguiObject UI in m_listUi ) uiUtil.SetActive( UI.transform , false );
		
		StampEndScene();
		
		euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
		if( multi )	multi.DispOff();
	}
	
	
	public override bool IsActive()
	{
		// Visibility is judged from the info panel alone.
		return uiUtil.IsActive( m_InfoUi );
	}
	
	
	
	//========================================
	// シーン制御
	//========================================
	void Load(){
		if( m_InfoUi == null ) m_InfoUi = LoadObject("Multi_Quest_Info");
		if( m_listUi == null )
		{
			m_listUi = new List<nguiObject>();
			for( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; i++ )
			{
				m_listUi.Add( LoadObject("Multi_Chara_Frame") );
			}
		}
		if( m_BtnUi == null ) m_BtnUi = LoadObject("Multi_Button_UI");
		if( m_ModelCtrl == null ) m_ModelCtrl = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiModel>();
	}
	
	
	/// <summary>
	/// Besides its own objects and sprites, this ends the model, food and stamp scenes and any
	/// item, ready, detail or member-view scene opened from this lobby.
	/// </summary>
	void Unload(){
		DestroyObject( ref m_InfoUi );
		DestroyObjects( ref m_listUi );
		DestroyObject( ref m_BtnUi );
		
		UnloadSprite( ref m_MonsterIcon );
		UnloadSprite( ref m_QuestIcon   );
		UnloadSprites( ref m_nguiSpriteList );
		
		if( m_ModelCtrl != null )
			m_ModelCtrl.EndScene();
		if( m_foodScene != null )
		{
			m_foodScene.EndScene();
			m_foodScene = null;
		}
		
		StampEndScene();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiDungeonItemSelect>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiReady>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiDungeonDetail>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMemberView>();
	}
	
	//========================================
	// 初期表示
	//========================================
	
	void InitInfo() {
		// Instantiated under this object and left inactive; DispWait activates it through the open
		// animation.
		m_InfoUi.Instantiate( this.gameObject );
		Transform trans = transInfo = m_InfoUi.transform;
		uiUtil.SetActive( trans , false );
		
		trans.localPosition = new Vector3( 0.0f , 410.0f );
		
		euiButton.SetSE( trans , "Offset/Plate/Detail_Btn/Btn" , "seQUEST_DETAIL" );
		euiButton.AddTouchEvent( trans , "Offset/Plate/Detail_Btn/Btn" , OnTouchDetail  );
		
		uiUtil.InitAnim( trans , (new string[]{"idle_out","open","close"}) );
		// The boss and quest icons stay hidden until the loading coroutines have a sprite to show.
		uiUtil.SetActive( trans , "Offset/Plate/Appear_Info/Appear_Icon" , false );
		uiUtil.SetActive( trans , "Offset/Plate/Appear_Info/Name_Label" , true );
		uiUtil.SetActive( trans , "Offset/Quest_Offset/Icon" , false );
		
		uiUtil.SetLabelMsg( trans , "Offset/Plate/Detail_Btn/Btn/Label" , "SYS_DETAIL" );
	}
	
	
	/// <summary>
	/// Builds each frame in a row. For example, i = 0 gives x = -198 and i = 1 gives x = -66, a
	/// step of 132. Every frame starts in the empty layout.
	/// </summary>
	void InitFrame()
	{
		for( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; i++ )
		{
			m_listUi[i].Instantiate( this.gameObject );
			Transform trans = m_listUi[i].transform;
			uiUtil.SetActive( trans , false );
			
			trans.localPosition = new Vector3( -198.0f + i * 132.0f , -30.0f );
			
			uiUtil.InitAnim( trans , (new string[]{"idle_out","open","close"}) );
			
			euiButton.AddTouchEvent( trans , "Offset/Ch_Frame/Chara_Info/Detail_Btn/Btn" , OnTouchCharaInfo  );
			
			// The sprite name ends in i + 1, which matches the name SetPlayerInfo builds from its
			// one-based slot number.
			m_nguiSpriteList.Add( LoadSprite("bt_ope_icon0" + ( i + 1 )) );
			
			SetActiveFrame( trans );
		}
	}
	
	
	/// <summary>
	/// The start button starts out gray, with no collider and blank labels. SetReadyBtnColorHost or
	/// SetReadyBtnColorMember fills it in once roles are known.
	/// </summary>
	void InitBtn() {
		m_BtnUi.Instantiate( this.gameObject );
		Transform trans = transBtn = m_BtnUi.transform;
		uiUtil.SetActive( trans , false );
		
		trans.localPosition = new Vector3( 0.0f , -430.0f );
		
		uiUtil.InitAnim( trans , (new string[]{"idle_out","open","close"}) );
		euiButton.AddTouchEvent( trans , "Offset/Button_Back" , OnTouchDissolution );
		euiButton.SetBackButton ( trans , "Offset/Button_Back" );
		euiButton.SetSE( trans , "Offset/Button_Back" , "seCOMMAND" );
		
		euiButton.AddTouchEvent( trans , "Offset/Btn_Cook" , OnTouchFood          );
		euiButton.AddTouchEvent( trans , "Offset/Btn_Item" , OnTouchItem          );
		euiButton.AddTouchEvent( trans , "Offset/Btn_Speak" , OnTouchSpeak          );
		euiButton.AddTouchEvent( trans , "Offset/Btn_Stamp" , OnTouchStamp          );
		euiButton.AddTouchEvent( trans , "Offset/Btn_Yellow" , OnTouchStart    );
		
		// No automatic sound for these two buttons: their handlers play seCOMMAND themselves, and
		// only when a window opens, not when one is toggled off.
		euiButton.SetSE( trans , "Offset/Btn_Speak" , null );
		euiButton.SetSE( trans , "Offset/Btn_Stamp" , null );
		
		uiUtil.SetLabelMsg( trans, "Offset/Btn_Item/Label", "SYS_MULTI_ITEM_CONFIRM" );
		uiUtil.SetLabelMsg( trans, "Offset/Btn_Cook/Label", "SYS_MULTI_FOOD_CONFIRM" );
		
		euiButton.Set( trans , "Offset/Btn_Yellow" , euiButton.eType.Gray , false );
		uiUtil.SetColliderEnabled( trans , "Offset/Btn_Yellow" , false );
		uiUtil.SetLabelText( trans , "Offset/Btn_Yellow/Start_Label" , string.Empty );
		uiUtil.SetLabelText( trans , "Offset/Button_Back/Back_Label" , string.Empty );
	}
	
	
	/// <summary>
	/// Does nothing without transInfo or a mission entity. Each loader starts only if it is not
	/// already running.
	/// </summary>
	void UpdateQuestInfo()
	{
		entityDungeon dungeon = SingletonMonoBehaviour<nguiMng>.instance.missionEntity;
		if( transInfo != null && dungeon != null )
		{
			if( m_UpdateDungeonCor == null ) {
				m_UpdateDungeonCor = LoadAndUpdateDungeon( transInfo , dungeon );
				CoroutineMng.Start( m_UpdateDungeonCor );
			}
			if( m_UpdateQuestCor == null ) {
				m_UpdateQuestCor = LoadAndUpdateQuest( transInfo , dungeon );
				CoroutineMng.Start( m_UpdateQuestCor );
			}
		}
	}
	
	
	/// <summary>
	/// Fills the labels at once. The boss icon is the only part that yields, so the coroutine
	/// finishes in the same frame when the icon is already known.
	/// </summary>
	IEnumerator LoadAndUpdateDungeon( Transform trans , entityDungeon dungeon )
	{
		objMap mapInfo = SingletonMonoBehaviour<dbObjMap>.instance.Get( dungeon.objectId );
		if( mapInfo != null )
		{
			uiUtil.SetLabelMsg( trans , "Offset/List/Ticket_Info/Quest_Info/Floor_Label/Floor02_Label" , mapInfo.labelid );
		}
		uiUtil.SetActive( trans , "Offset/New" , (dungeon.IsNotice(1)) ? true : false );
		uiUtil.SetLabelMsg( trans , "Offset/List/Ticket_Info/Quest_Info/Floor_Label/Floor03_Label" , dungeon.caption );
		uiUtil.SetLabelMsg( trans , "Offset/Plate/Difficult_Info/Num Label" , dungeon.difficulty.ToString() );
		uiUtil.SetLabelMsg( trans , "Offset/Plate/Stamina_Info/Num Label" , dungeon.stamina.ToString() );
		uiUtil.SetLabelMsg( trans , "Offset/Plate/Time_Info/Num Label" , dungeon.battleCnt.ToString() );
		// idx 0 to 2 map to Cap01 to Cap03; a non-zero progress value shows CapNN and hides
		// CapNN_back. missionTargetsProgress must have at least three entries.
		for( int idx = 0; idx < 3; ++idx )
		{
			if( dungeon.missionTargetsProgress[idx] != 0 )
			{
				uiUtil.SetActive( trans.FindChild( "Offset/List/Icon_Cap_Set/Cap0" + ( idx + 1 ) ) , true );
				uiUtil.SetActive( trans.FindChild( "Offset/List/Icon_Cap_Set/Cap0" + ( idx + 1 ) + "_back" ) , false );
			}
			else
			{
				uiUtil.SetActive( trans.FindChild( "Offset/List/Icon_Cap_Set/Cap0" + ( idx + 1 ) ) , false );
				uiUtil.SetActive( trans.FindChild( "Offset/List/Icon_Cap_Set/Cap0" + ( idx + 1 ) + "_back" ) , true );
			}
		}
		
		string iconBoss = SingletonMonoBehaviour<dbDungeon>.instance.GetBossIcon( dungeon );
		// The icon is loaded only the first time; later shows keep the sprite already set.
		if( !string.IsNullOrEmpty(iconBoss) && string.IsNullOrEmpty(m_MonsterIcon) )
		{
			string monsterKindId = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId( iconBoss );
			LoadSprite( monsterKindId , 10 );
			while( IsLoadedSprite( monsterKindId ) == false ) yield return WaitLoadSprite( monsterKindId );
			
			m_MonsterIcon = monsterKindId;
			uiUtil.SetSprite( trans , "Offset/Plate/Appear_Info/Appear_Icon" , monsterKindId );
			// A zero bossBattleDt shows the unknown name and a dark tint instead of the boss name.
			if ( dungeon.bossBattleDt == 0L )
			{
				uiUtil.SetLabelMsg( trans , "Offset/Plate/Appear_Info/Name_Label" , "SYS_UNKNOWN" );
				uiUtil.SetSpriteColor( trans , "Offset/Plate/Appear_Info/Appear_Icon" , new nguiColor( 0x28 , 0x28 , 0x28 ) );
			}
			else {
				uiUtil.SetLabelMsg( trans , "Offset/Plate/Appear_Info/Name_Label" , iconBoss );
			}
			uiUtil.SetActive( trans , "Offset/Plate/Appear_Info/Appear_Icon" , true );
			uiUtil.SetActive( trans , "Offset/Plate/Appear_Info/Name_Label" , true );
		}
		
		m_UpdateDungeonCor = null;
	}
	
	
	/// <summary>
	/// Category 3 takes its name from the map area id. Category 4 takes the chapter name, but only
	/// when that chapter is in the displayed event list. Any other category leaves the name null.
	/// Whether quest display master rows exist decides between the map icon with no term box and
	/// the chapter image with an end time.
	/// </summary>
	IEnumerator LoadAndUpdateQuest( Transform trans , entityDungeon dungeon )
	{
		string questIcon  = null;
		string questName  = null;
		
		// クエストわくの取得
		entityQuest quest = SingletonMonoBehaviour<dbQuest>.instance.GetFromObjectId( dungeon.objectId );
		if( quest != null )
		{
			// クエスト名
			if ( quest.category == 3 )
			{
				objMap mapInfo = SingletonMonoBehaviour<dbObjMap>.instance.Get( dungeon.objectId );
				if( mapInfo != null ) {
					questName = mapInfo.areaid;
				}
			}
			//イベントだった場合イベント名
			else if ( quest.category == 4 )
			{
				List<int> idList = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiEvent();
				if ( idList.Contains( quest.chapter ) )
				{
					entityChapterMast entity = SingletonMonoBehaviour<dbChapterMast>.instance.Get( 2, quest.chapter );
					if ( entity != null ) {
						questName = entity.msgidName;
					}
				}
			}
			
			// questName can still be null here, when no branch above found a name.
			uiUtil.SetLabelMsg( trans , "Offset/Quest_Offset/Quest_Name" , questName );
			
			// 残り時間
			List<entityQuestDispMast> dispMast = SingletonMonoBehaviour<dbQuestDispMast>.instance.Get( quest.id );
			// No display master rows means a non-event quest.
			if( dispMast == null )
			{
				// イベント以外
				objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get( dungeon.objectId );
				if( map != null ) {
					questIcon = map.areaid;
				}
				uiUtil.SetActive( trans , "Offset/Quest_Offset/Term_Info" , false );
			}
			else
			{
				// イベント
				entityChapterMast entity = SingletonMonoBehaviour<dbChapterMast>.instance.Get( 2, quest.chapter );
				if ( entity != null ) {
					questIcon = entity.imageFilename;
					DateTime nowDT;
					DateTime beginDT;
					DateTime endDT;
					// SubCategory不正、及びFreeの場合は何も出ない。
					switch ( (eQUEST_SUBCATEGORY)entity.subCategory )
					{
						case eQUEST_SUBCATEGORY.LIMIT:	// 期間 from - endまで
							// Seconds since the epoch, converted to local time; ToString("00")
							// pads, so 3 becomes "03".
							DateTime endDate = UnixEpoch.AddSeconds( dispMast[0].endDt ).ToLocalTime();
							SetEventTime( trans.FindChild( "Offset/Btn_Offset/Term_Info" ) ,
										  endDate.Month.ToString( "00" ) ,
										  endDate.Day.ToString( "00" )   ,
										  endDate.Hour.ToString( "00" )  ,
										  endDate.Minute.ToString( "00" ));
							break;
						case eQUEST_SUBCATEGORY.DAY:	// 毎日 start - endの時間
							// End time is today's date at the start hour and minute, plus
							// termMinute. For example, 23:30 plus 60 minutes gives 00:30 the next
							// day, and only "00" and "30" are passed on.
							nowDT = EarthUtil.NowDateTime();
							beginDT = new DateTime(
												nowDT.Year,
												nowDT.Month,
												nowDT.Day,
												dispMast[0].startHour,
												dispMast[0].startMinute,
												0 );
							endDT = beginDT.AddMinutes( dispMast[0].termMinute );
							SetEventTime( trans.FindChild( "Offset/Btn_Offset/Term_Info" ) ,
										  null ,
										  null ,
										  endDT.Hour.ToString( "00" )  ,
										  endDT.Minute.ToString( "00" ));
							break;
						case eQUEST_SUBCATEGORY.GUERRILLA:	// ゲリラ start - endの時間
							// Same computation as the DAY case.
							nowDT = EarthUtil.NowDateTime();
							beginDT = new DateTime(
												nowDT.Year,
												nowDT.Month,
												nowDT.Day,
												dispMast[0].startHour,
												dispMast[0].startMinute,
												0 );
							endDT = beginDT.AddMinutes( dispMast[0].termMinute );
							SetEventTime( trans.FindChild( "Offset/Btn_Offset/Term_Info" ) ,
										  null ,
										  null ,
										  endDT.Hour.ToString( "00" )  ,
										  endDT.Minute.ToString( "00" ));
							break;
					}
				}
				uiUtil.SetActive( trans , "Offset/Quest_Offset/Term_Info" , true );
			}
		}
		
		// フロア画像の変更
		if( string.IsNullOrEmpty(m_QuestIcon) ) {
			LoadSprite( questIcon , 10 );
			while( IsLoadedSprite( questIcon ) == false ) yield return WaitLoadSprite( questIcon );
			
			m_QuestIcon = questIcon;
			uiUtil.SetSprite ( trans, "Offset/Quest_Offset/Icon", questIcon );
			uiUtil.SetActive ( trans, "Offset/Quest_Offset/Icon", true );
		}
		
		m_UpdateQuestCor = null;
	}
	
	
	/// <summary>
	/// Each non-empty part is inserted under the key m, d, h or i before either label message is
	/// set. When month and day are both empty, the window is moved and resized to a width of 340
	/// and the short message is used; otherwise the full message is set. Nothing happens when trans
	/// is null.
	/// </summary>
	void SetEventTime( Transform trans, string m, string d, string h, string i )
	{
		if ( trans != null )
		{
			if ( !string.IsNullOrEmpty( m ) ) {	SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "m", m, eMsgKind.COMMON ); }
			if ( !string.IsNullOrEmpty( d ) ) {	SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "d", d, eMsgKind.COMMON ); }
			if ( !string.IsNullOrEmpty( h ) ) {	SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "h", h, eMsgKind.COMMON ); }
			if ( !string.IsNullOrEmpty( i ) ) {	SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "i", i, eMsgKind.COMMON ); }
			
			if ( string.IsNullOrEmpty( m ) && string.IsNullOrEmpty( d ) )
			{
				Transform  windowOffset = trans.FindChild("Window");
				Transform  labelOffset  = trans.FindChild("Label");
				if( windowOffset != null ) 
				{
					windowOffset.localPosition = new Vector3( 74.0f , 0.0f, 0.0f );
					EarthUISprite window = euiLayoutBase.FindComponent<EarthUISprite>( windowOffset , null );
					if( window != null ) window.SetDimensions( 340 , window.height );
					
				}
				if( labelOffset != null )
				{
					labelOffset.localPosition = new Vector3( -10.0f , 4.0f , 0.0f );
					uiUtil.SetLabelMsg( labelOffset , "SYS_QST_TIME_LIMIT_SHORT" );
				}
			}
			else
			{
				uiUtil.SetLabelMsg( trans , "Label" , "SYS_QST_TIME_LIMIT" );
			}
		}
	}
	
	void OnTouchFood( GameObject obj )
	{
		// Every bottom-bar handler returns early while the host's start sequence is running.
		if( m_TouchStartCor != null )
			return;
		
		StampDispOffScene();
		
		// The food scene is kept in a field so that PlayerUnjoinLobby can refresh it and Unload
		// can end it.
		m_foodScene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene< euiMultiFoodResetting >(-1);
		if( m_foodScene != null )
		{
			m_foodScene.OnEndAction = OnTouchFoodOk;
			m_foodScene.StartScene();
			m_foodScene.Disp();
		}
	}
	
	
	void OnTouchFoodOk( GameObject obj )
	{
		if( m_foodScene != null )
		{
			m_foodScene.EndScene();
			m_foodScene = null;
		}
	}
	
	void OnTouchItem( GameObject obj )
	{
		if( m_TouchStartCor != null )
			return;
		
		StampDispOffScene();
		
		euiDungeonItemSelect scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonItemSelect>(-1);
		if( scene != null )
		{
			// Uses a render queue 100 above this scene's.
			scene.renderQueue = renderQueue + 100;
			scene.OnEndAction = OnTouchOk;
			scene.StartScene();
			scene.Disp();
		}
	}
	
	void OnTouchOk( GameObject obj )
	{
		// Looks the scene up again instead of storing a reference, because only this lookup ties
		// the callback to the scene.
		euiDungeonItemSelect scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonItemSelect>();
		if( scene != null )
		{
			scene.EndScene();
		}
	}
	
	/// <summary>
	/// Works as a toggle. It closes the stamp window, hides the speak window if it is showing, and
	/// otherwise creates it on first use with four pages and reopens it at the saved page.
	/// </summary>
	void OnTouchSpeak( GameObject obj ){
		if( m_TouchStartCor != null )
			return;
		
		if( m_StampWindow != null ) m_StampWindow.DispOff();
		if( m_SpeakWindow != null && m_SpeakWindow.IsDisp() ) {
			m_SpeakWindow.DispOff();
			return;
		}
		
		if( m_SpeakWindow == null ) {
			m_SpeakWindow = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiMultiStampWindow>(-1);
			m_SpeakWindow.m_mode = euiMultiStampWindow.eMode.Speak;
			m_SpeakWindow.m_pageMax = 4;
			m_SpeakWindow.m_windowY = -170;
			m_SpeakWindow.renderQueue = renderQueue;
			m_SpeakWindow.m_closeCB = CloseSpeak;
			m_SpeakWindow.StartScene();
		}
		m_SpeakWindow.m_page = m_speakPage;
		m_SpeakWindow.Disp();
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "seCOMMAND" );
	}

	void CloseSpeak()
	{
		if( m_SpeakWindow != null )
		{
			// Keeps the page so the window can be recreated at the same page after StampEndScene.
			m_speakPage = m_SpeakWindow.m_page;
		}
	}

	/// <summary>
	/// Mirrors OnTouchSpeak, with Stamp mode and three pages.
	/// </summary>
	void OnTouchStamp( GameObject obj ){
		if( m_TouchStartCor != null )
			return;
		
		if( m_SpeakWindow != null ) m_SpeakWindow.DispOff();
		if( m_StampWindow != null && m_StampWindow.IsDisp() ) {
			m_StampWindow.DispOff();
			return;
		}
		
		if( m_StampWindow == null ) {
			m_StampWindow = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiMultiStampWindow>(-1);
			m_StampWindow.m_mode = euiMultiStampWindow.eMode.Stamp;
			m_StampWindow.m_pageMax = 3;
			m_StampWindow.m_windowY = -170;
			m_StampWindow.renderQueue = renderQueue;
			m_StampWindow.m_closeCB = CloseStamp;
			m_StampWindow.StartScene();
		}
		m_StampWindow.m_page = m_stampPage;
		m_StampWindow.Disp();
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "seCOMMAND" );
	}

	void CloseStamp()
	{
		if( m_StampWindow != null )
		{
			m_stampPage = m_StampWindow.m_page;
		}
	}
	
	/// <summary>
	/// Does nothing when there is no story leader. The leader starts TouchStartCoroutine after
	/// closing the room and disabling every collider. Any other player toggles their own standby
	/// flag and recolours the button from the standby value read from the player list.
	/// </summary>
	void OnTouchStart( GameObject obj ){
		if( IsMultiReady() == true )
			return;

		string storyLeader = Earth.Multi.Scene.GetStoryLeaderId();
		if( !string.IsNullOrEmpty( storyLeader ) ) 
		{
			if ( SingletonMonoBehaviour<dbUser>.instance.GetUserCode() == storyLeader ) {
				StampDispOffScene();
				
				if( m_TouchStartCor == null ) {
					euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
					if( multi != null ) {
						multi.SetRoomStatus( false );
					}
					SetBtnColliderAll( false );
					m_TouchStartCor = TouchStartCoroutine();
					CoroutineMng.Start( m_TouchStartCor );
				}
			}
			else {
				StampDispOffScene(true);
				
				Dictionary<PlayListKey, PlayerInfo> infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
				
				foreach( var info in infoList )
				{
					if( SingletonMonoBehaviour<dbUser>.instance.GetUserCode() == info.Value.userCode )
					{
						SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol( "CC_PLAYER_STANDBY", delegate( string ParentKey )
						{
							SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "userCode", SingletonMonoBehaviour<dbUser>.instance.GetUserCode());
							SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "standby", !info.Value.standby );
							SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "LogOff", true );
							SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg(false);
							SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
						});
						
						if( info.Value.standby )
							SetReadyBtnColorMember(true);
						else
							SetReadyBtnColorMember(false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Waits 0.5 s, sends standby true, then waits another 0.5 s before deciding whether the game
	/// can start. IsMultiReady returns true for this whole period.
	/// </summary>
	IEnumerator TouchStartCoroutine()
	{
		yield return new WaitForSeconds( 0.5f );
		
		SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol( "CC_PLAYER_STANDBY", delegate( string ParentKey )
		{
			SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "userCode", SingletonMonoBehaviour<dbUser>.instance.GetUserCode());
			SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "standby", true );
			SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "LogOff", true );
			SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg(false);
			SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
		});
		
		yield return new WaitForSeconds( 0.5f );
		
		bool bStart = false;
		Dictionary<PlayListKey, PlayerInfo> infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
		euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
		if( multi != null )
		{
			// Requires euiMulti, at least two players and bListPush at or below zero. For example,
			// a host alone gives Count 1 and does not start.
			if ( infoList.Count > 1 && multi.bListPush <= 0 )
			{
				bStart = true;
			}
		}
		
		if ( bStart )
		{
			euiMultiReady scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiReady>(-1);
			if( scene != null )
			{
				scene.renderQueue = renderQueue + 100;
				scene.m_BackBtnCB = SetBtnColliderAll;
				scene.StartScene();
				scene.Disp();
			}	
		}
		else
		{
			// When the start is refused, standby is reset to false, the room is reopened and the
			// colliders are enabled again.
			SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol( "CC_PLAYER_STANDBY", delegate( string ParentKey )
			{
				SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "userCode", SingletonMonoBehaviour<dbUser>.instance.GetUserCode());
				SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "standby", false );
				SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( ParentKey, "LogOff", true );
				SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg(false);
				SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
			});
			
			if( multi != null ) {
				multi.SetRoomStatus( true );
			}
			SetBtnColliderAll();
		}
		
		m_TouchStartCor = null;
	}
	
	
	/// <summary>
	/// True during the start sequence or while the ready scene exists; the touch handlers then
	/// ignore input.
	/// </summary>
	bool IsMultiReady() {
		if ( m_TouchStartCor != null || SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiReady>() != null )
			return true;	// この画面に対しての操作は受け付けない
		
		return false;
	}

	/// <summary>
	/// Returns false and changes nothing unless the local user is the story leader. The start
	/// button is enabled only when the player list exists with at least two entries. The method
	/// returns true even when transBtn is null.
	/// </summary>
	public bool SetReadyBtnColorHost()
	{
		string storyLeader = Earth.Multi.Scene.GetStoryLeaderId();
		
		string userCode = SingletonMonoBehaviour<dbUser>.instance.GetUserCode();
		if( string.IsNullOrEmpty( storyLeader ) || storyLeader != userCode )
			return false;

		if( transBtn != null )
		{
			uiUtil.SetLabelMsg( transBtn , "Offset/Button_Back/Back_Label" , "SYS_MULTI_LOBBY_BREAKUP" );
			uiUtil.SetLabelMsg( transBtn , "Offset/Btn_Yellow/Start_Label" , "SYS_MULTI_LOBBY_START" );

			bool enable = true;
			if( enable )
			{
				Dictionary<PlayListKey, PlayerInfo> infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
				
				if( infoList == null )
				{
					enable = false;
				}
				else if( infoList.Count <= 1 )
				{
					enable = false;
				}
			}
			
			if( enable )
			{
				euiButton.Set( transBtn , "Offset/Btn_Yellow" , euiButton.eType.Yellow , true );
				uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Yellow" , true );
				uiUtil.SetLabelGradient( transBtn , "Offset/Btn_Yellow/Start_Label" , new nguiColor( 0xFF , 0xFF , 0xFF ) , new nguiColor( 0xFF , 0xE3 , 0x70 ) );
				uiUtil.SetLabelOutlineColor( transBtn , "Offset/Btn_Yellow/Start_Label" , new nguiColor( 0x6C , 0x4A , 0x00 ) );
			}
			else
			{
				euiButton.Set( transBtn , "Offset/Btn_Yellow" , euiButton.eType.Gray , false );
				uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Yellow" , false );
				uiUtil.SetLabelGradient( transBtn , "Offset/Btn_Yellow/Start_Label" , new nguiColor( 0xFF , 0xFF , 0xFF ) , new nguiColor( 0xFF , 0xFF , 0xFF ) );
				uiUtil.SetLabelOutlineColor( transBtn , "Offset/Btn_Yellow/Start_Label" , new nguiColor( 0x40 , 0x40 , 0x40 ) );
			}
		}
		
		return true;
	}

	/// <summary>
	/// The yellow state uses the READY label and the red state uses READY2; the collider stays on
	/// in both. The same flag is passed to SetOtherBtnColor, so red also locks the cook, item and
	/// back buttons.
	/// </summary>
	public void SetReadyBtnColorMember(bool yellow)
	{
		if( transBtn != null )
		{
			uiUtil.SetLabelMsg( transBtn , "Offset/Button_Back/Back_Label" , "SYS_MULTI_LOBBY_LEAVE" );
			if( yellow )
			{
				euiButton.Set( transBtn , "Offset/Btn_Yellow" , euiButton.eType.Yellow , true);
				uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Yellow" , true );
				uiUtil.SetLabelMsg( transBtn , "Offset/Btn_Yellow/Start_Label" , "SYS_MULTI_LOBBY_READY" );
				uiUtil.SetLabelOutlineColor( transBtn , "Offset/Btn_Yellow/Start_Label" , new nguiColor( 0x6C , 0x4A , 0x00 ) );
			}
			else
			{
				euiButton.Set( transBtn , "Offset/Btn_Yellow" , euiButton.eType.Red , true);
				uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Yellow" , true );
				uiUtil.SetLabelMsg( transBtn , "Offset/Btn_Yellow/Start_Label" , "SYS_MULTI_LOBBY_READY2" );
			}
			
			SetOtherBtnColor(yellow);
		}
	}
	
	/// <summary>
	/// false greys out and disables cook, item and back; true makes them yellow and enabled. Speak
	/// and stamp are left untouched.
	/// </summary>
	void SetOtherBtnColor(bool white)
	{
		if( !white )
		{
			euiButton.Set( transBtn , "Offset/Btn_Cook" , euiButton.eType.Gray, true );
			uiUtil.SetLabelColor( transBtn , "Offset/Btn_Cook/Label" , Color.gray );
			uiUtil.SetSpriteColor( transBtn , "Offset/Btn_Cook/Icon" , Color.gray );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Cook" , false );
			
			euiButton.Set( transBtn , "Offset/Btn_Item" , euiButton.eType.Gray, true );
			uiUtil.SetLabelColor( transBtn , "Offset/Btn_Item/Label" , Color.gray );
			uiUtil.SetSpriteColor( transBtn , "Offset/Btn_Item/Icon" , Color.gray );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Item" , false );
			
			euiLayoutBase.FindComponent<EarthUISprite>( transBtn , "Offset/Button_Back" ).color = Color.gray;
			uiUtil.SetLabelColor( transBtn , "Offset/Button_Back/Back_Label" , Color.gray );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Button_Back" , false );
		}
		else
		{
			euiButton.Set( transBtn , "Offset/Btn_Cook" , euiButton.eType.Yellow, true );
			uiUtil.SetLabelColor( transBtn , "Offset/Btn_Cook/Label" , Color.white );
			uiUtil.SetSpriteColor( transBtn , "Offset/Btn_Cook/Icon" , Color.white );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Cook" , true );
			
			euiButton.Set( transBtn , "Offset/Btn_Item" , euiButton.eType.Yellow, true );
			uiUtil.SetLabelColor( transBtn , "Offset/Btn_Item/Label" , Color.white );
			uiUtil.SetSpriteColor( transBtn , "Offset/Btn_Item/Icon" , Color.white );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Item" , true );
			
			euiLayoutBase.FindComponent<EarthUISprite>( transBtn , "Offset/Button_Back" ).color = Color.white;
			uiUtil.SetLabelColor( transBtn , "Offset/Button_Back/Back_Label" , Color.white );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Button_Back" , true );
		}
	}

	/// <summary>
	/// Parameterless overload that enables everything, used where a callback takes no argument.
	/// </summary>
	void SetBtnColliderAll(){
		SetBtnColliderAll( true );
	}

	/// <summary>
	/// Covers the bottom buttons, the quest detail button and every frame's detail button.
	/// </summary>
	void SetBtnColliderAll( bool active )
	{
		// 下部ボタン
		if( transBtn != null )
		{
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Cook" , active );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Item" , active );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Speak" , active );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Stamp" , active );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Speak" , active );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Btn_Yellow" , active );
			uiUtil.SetColliderEnabled( transBtn , "Offset/Button_Back" , active );
		}
		
		// クエスト情報
		if( transInfo != null )
		{
			uiUtil.SetColliderEnabled( transInfo , "Offset/Plate/Detail_Btn/Btn" , active );
		}
		
		// Charaframe
		if( m_listUi != null ) 
		{
			for ( int i = 0; i < m_listUi.Count; i++ ) {
				uiUtil.SetColliderEnabled( m_listUi[i].transform , "Offset/Ch_Frame/Chara_Info/Detail_Btn/Btn" , active );
			}
		}
	}

	/// <summary>
	/// Ready layout: the info and ready label are shown, the empty frame is hidden, and then the
	/// player data is filled in.
	/// </summary>
	void SetActiveReadyComp( Transform trans )
	{
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Chara_Info" , true );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Frame" , false );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Info_Label" , false );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Ready_Label" , true );
		SetPlayerInfo( trans );
	}

	/// <summary>
	/// Asks for confirmation, with breakup text for the leader and leave text for others. Yes
	/// switches the scene mode to Party. Nothing happens when there is no story leader.
	/// </summary>
	void OnTouchDissolution( GameObject obj ){
		if( IsMultiReady() == true )
			return;
		
		StampDispOffScene();
		
		string storyLeader = Earth.Multi.Scene.GetStoryLeaderId();
		if( !string.IsNullOrEmpty( storyLeader ) ) {
			bDialog = true;

			if ( SingletonMonoBehaviour<dbUser>.instance.GetUserCode() == storyLeader ) {
				msgInfo msg      = new msgInfo( "SYS_MULTI_BREAKUP" );
				msgInfo msgYes   = new msgInfo( "SYS_YES" );
				msgInfo msgNo    = new msgInfo( "SYS_NO" );
				
				Earth.Dialog.Disp( msg , msgYes , msgNo , delegate( bool yes ) {
					if( yes ) {
						SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.Party;
					}
					bDialog = false;
				});
			}
			else {
				msgInfo msg      = new msgInfo( "SYS_MULTI_LEAVE" );
				msgInfo msgYes   = new msgInfo( "SYS_YES" );
				msgInfo msgNo    = new msgInfo( "SYS_NO" );
				
				Earth.Dialog.Disp( msg , msgYes , msgNo , delegate( bool yes ) {
					if( yes ) {
						SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.Party;
					}
					bDialog = false;
				});
			}
		}
	}
	
	void OnTouchDetail( GameObject obj ) {
		if( IsMultiReady() == true )
			return;
		
		StampDispOffScene();
		
		euiDungeonDetail scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonDetail>(-1);
		if( scene != null )
		{
			scene.renderQueue = renderQueue + 100;
			scene.Dungeon = SingletonMonoBehaviour<nguiMng>.instance.missionEntity;
			// Map objects with the CHANGE flag resolve their kind through dbObjChange; the icon
			// name is "quest_" plus the kind's image.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get( SingletonMonoBehaviour<nguiMng>.instance.missionObjID );
			if (map != null) {
				string kindKey = null;
				if (map.GetFlag(eOBJ_FLAG.CHANGE))
				{
					kindKey = SingletonMonoBehaviour<dbObjChange>.instance.GetObjKind(SingletonMonoBehaviour<nguiMng>.instance.missionObjID, map.kind);
				}
				else
				{
					kindKey = map.kind;
				}
				objKind kind = SingletonMonoBehaviour<dbObjKind>.instance.Get( kindKey );
				if( kind != null ) {
					scene.ObjIcon = "quest_" + kind.image;
				}
			}
			scene.OnEndAction = OnTouchClose;
			scene.StartScene();
			scene.Disp();
		}
	}
	
	void OnTouchClose( GameObject obj )
	{
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiDungeonDetail>();
	}
	
	/// <summary>
	/// Ends both windows and drops the references, so the next touch recreates them. Saved pages
	/// survive in m_speakPage and m_stampPage.
	/// </summary>
	public void StampEndScene()
	{
		Earth.Multi.Stamp.StampDispOff();
		if( m_SpeakWindow != null ) m_SpeakWindow.EndScene();
		if( m_StampWindow != null ) m_StampWindow.EndScene();
		m_SpeakWindow = null;
		m_StampWindow = null;
	}

	/// <summary>
	/// Only hides the windows. windowOnly leaves the Earth.Multi.Stamp display as it is.
	/// </summary>
	public void StampDispOffScene( bool windowOnly = false )
	{
		if( !windowOnly )
			Earth.Multi.Stamp.StampDispOff();

		if( m_SpeakWindow != null ) m_SpeakWindow.DispOff();
		if( m_StampWindow != null ) m_StampWindow.DispOff();
	}

	public override void OnFallThroughPress(bool isDown){
		if( isDown ) {
			// A press that reaches the lobby closes the stamp windows, except while a dialog or
			// the ready state is up.
			if( Earth.Dialog.IsDisp() || Earth.DialogLabel.IsDisp() || IsMultiReady() ) {
				return;
			}
			StampDispOffScene( true );
		}
	}
	
	public void JoinLobby( int index )
	{
		// Ignored while the member view is open. The avatar number is one-based, so index 0 shows
		// avatar 1.
		if ( SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiMemberView >() == null )
		{
			if( -1 < index && index < m_listUi.Count )
			{
				Transform trans = m_listUi[index].transform;
				SetActiveJoinPlayer( trans );
				
				m_ModelCtrl.DispAvater( index + 1 );
			}
		}
	}
	
	private void SetActiveFrame( Transform trans )
	{
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Chara_Info" , false );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Frame" , true );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Info_Label" , true );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Ready_Label" , false );
	}
	
	/// <summary>
	/// Also refreshes the host start button, since a join changes the player count it checks.
	/// </summary>
	private void SetActiveJoinPlayer( Transform trans )
	{
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Chara_Info" , true );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Frame" , false );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Info_Label" , false );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Ready_Label" , false );
		SetPlayerInfo( trans );
		SetReadyBtnColorHost();
	}
	
	private void SetActiveReady( Transform trans )
	{
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Chara_Info" , true );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Frame" , false );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Info_Label" , false );
		uiUtil.SetActive( trans , "Offset/Ch_Frame/Ready_Label" , true );
		
		SetPlayerInfo( trans );
	}
	
	/// <summary>
	/// Finds the slot by comparing transforms; the number is one-based, and 0 means trans is not
	/// one of the frames, in which case nothing changes. The leader mark is toggled only when a
	/// story leader id exists.
	/// </summary>
	private void SetPlayerInfo( Transform trans )
	{
		// スライド番号
		int number = 0;
		for( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; i++ )
		{
			Transform correctTrans = m_listUi[i].transform;
			if( trans == correctTrans )
			{
				number = i + 1;
				break;
			}
		}
		
		if ( number > 0 )
		{
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1 , number );
			if ( member != null )
			{
				uiUtil.SetLabelText( trans , "Offset/Ch_Frame/Chara_Info/Name_Label" , member.name );
				uiUtil.SetLabelText ( trans , "Offset/Ch_Frame/Chara_Info/Job_Label/Lv_Label", "Lv" + member.GetLevel() );
				Earth.Class.SetName(trans, "Offset/Ch_Frame/Chara_Info/Job_Label", member.classid);
				uiUtil.SetSprite( trans , "Offset/Ch_Frame/Chara_Info/Name_Label/Mark" , "bt_ope_icon0" + number );
				
				// リーダーアイコン
				string storyLeader = Earth.Multi.Scene.GetStoryLeaderId();
				if( !string.IsNullOrEmpty( storyLeader ) ) 
				{
					if( member.userid == storyLeader ) {
						uiUtil.SetActive( trans , "Offset/Ch_Frame/Chara_Info/Name_Label/Mark/Leader_Label" , true );
					}
					else {
						uiUtil.SetActive( trans , "Offset/Ch_Frame/Chara_Info/Name_Label/Mark/Leader_Label" , false );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshes avatars only when no member view is open or it shows the leaving user. The frame
	/// at index infoList.Count is reset; for example, a list of two entries clears the third frame.
	/// The frames are then rebuilt, and if the member view showed the leaving user, it is closed
	/// and the lobby restored.
	/// </summary>
	public void PlayerUnjoinLobby( string userCode )
	{
		euiMemberView scene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiMemberView >();
		Dictionary<PlayListKey, PlayerInfo> infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
		if( 0 < infoList.Count || infoList.Count >= m_listUi.Count )
		{
			if( scene == null || scene.property.member.userid == userCode ) {
				m_ModelCtrl.DispOffAvater();
			}
			SetActiveFrame( m_listUi[infoList.Count].transform );
			
			if( scene == null || scene.property.member.userid == userCode )
			{
				foreach( KeyValuePair<PlayListKey, PlayerInfo> info in infoList )
				{
					int number = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNumber(info.Value.userCode);
					m_ModelCtrl.DispAvater( number + 1 );
				}
			}
		}
		
		UpdeteSetActive();
		if( m_foodScene != null )
			m_foodScene.UpdateFood();
		
		if( scene != null && scene.property.member.userid == userCode )
		{
			scene.EndScene();
			
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMultiModel>();
			
			Disp();
			
			m_CharaInfoNum = 0;
			
			//ダイアログが開きっぱなしになることを修正
			bool IsMultiStampWindow = false;
			euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
			// The open dialog is closed only when there is no euiMulti scene or it reports
			// IsWaitingDialog() as true.
			if( multi != null ) IsMultiStampWindow = !multi.IsWaitingDialog();
			if( Earth.Dialog.IsDisp() && !IsMultiStampWindow )
			{
				bDialog = false;
				Earth.Dialog.DispOff( null );
			}
		}
	}
	
	/// <summary>
	/// The player number is used directly as the frame index. A non-leader gets the ready or joined
	/// layout from its standby flag, while the leader always gets the joined layout. Number 0
	/// refreshes only the host button and does not touch frame 0. Nothing changes without a story
	/// leader id.
	/// </summary>
	public void UpdeteSetActive()
	{
		Dictionary<PlayListKey, PlayerInfo> infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
		
		foreach( KeyValuePair<PlayListKey, PlayerInfo> info in infoList )
		{
			string storyLeader = Earth.Multi.Scene.GetStoryLeaderId();
			if( !string.IsNullOrEmpty( storyLeader ) ) 
			{
				int number = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNumber(info.Value.userCode);
				
				if( number > 0 )
				{
					if( info.Value.userCode != storyLeader )
					{
						if( !info.Value.standby )
							SetActiveJoinPlayer( m_listUi[number].transform );
						else
							SetActiveReady( m_listUi[number].transform );
					}
					else
						SetActiveJoinPlayer( m_listUi[number].transform );
				}
				else if( number == 0 )//赤くする
				{
					SetReadyBtnColorHost();
				}
			}
		}
	}
	
	void OnTouchCharaInfo( GameObject obj )
	{
		if( IsMultiReady() == true )
			return;
		
		StampDispOffScene();
		
		for(int i = 0 ; i < GAMEDEFINE.PARTY_MEMBER_MAX ; ++i )
		{
			GameObject trans = uiUtil.FindGameObject( m_listUi[i].transform , "Offset/Ch_Frame/Chara_Info/Detail_Btn/Btn");
			// Matches the touched object against each frame's detail button to find the slot.
			if( obj == trans )
			{
				m_CharaInfoNum = i;
				break;
			}
		}
		m_NowCharaInfoNum = m_CharaInfoNum;
		
		// Member numbers are one-based, so slot 0 is member 1. The lobby and model scene are
		// hidden before the member view opens.
		entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1 , m_CharaInfoNum + 1 );
		if( member != null )
		{
			DispOff();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMultiModel>();
			
			Earth.PartyUI.MemberView.OpenMulti( member , OnTouchCharaInfoClose , OnTouchKick );
		}
	}
	
	void OnTouchKick( )
	{
		bDialog = true;

		msgInfo msg      = new msgInfo( "SYS_MULTI_KICK_PLAYER" );
		msgInfo msgYes   = new msgInfo( "SYS_YES" );
		msgInfo msgNo    = new msgInfo( "SYS_NO" );

		// bDialog is cleared first, so OnTouchKickYes can set it again for its own dialog.
		Earth.Dialog.Disp( msg , msgYes , msgNo , delegate( bool yes ) {
			
			bDialog = false;
			if( yes ) {
				
				//キック人数確認
				PlayerInfo info = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayer(m_NowCharaInfoNum);
				// The kick request is sent only when a player exists at the saved slot, but the
				// follow-up dialog and the closing of the member view run either way.
				if( info != null )
				{
					SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol("HC_MULTI_KICK", delegate(string ParentKey)
                    {
                         SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "targetUserCode", info.userCode);
                         SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
                         SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg(false);
                         SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
                    });
				}
				OnTouchKickYes();
			}
		});
	}

	/// <summary>
	/// Shows a single-button notice and closes the member view right away, without waiting for the
	/// OK.
	/// </summary>
	void OnTouchKickYes()
	{
		bDialog = true;

		msgInfo msg      = new msgInfo( "SYS_MULTI_KICK_PLAYER_CONFIRM" );
		msgInfo msgYes   = new msgInfo( "SYS_OK" );

		Earth.Dialog.Disp( msg , msgYes , delegate( bool yes ) {
			bDialog = false;
		});
		
		DispOffMemberView();
	}
	
	void OnTouchCharaInfoClose( )
	{
		DispOffMemberView();
	}

	/// <summary>
	/// Acts only when a member view exists. Without a model controller it just hides the view.
	/// Otherwise it redisplays avatars 1 to playerList.Count, shows the lobby again and, if asked,
	/// applies the same dialog check as PlayerUnjoinLobby.
	/// </summary>
	public void DispOffMemberView( bool isCheckDialog = false )
	{
		euiMemberView scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMemberView>();
		if( scene != null )
		{
			scene.DispOff();
			
			if( m_ModelCtrl == null )
				return;
			
			m_ModelCtrl.DispOffAvater();
			for( int i = 1; i <= SingletonMonoBehaviour<MultiPlayMng>.instance.playerList.Count; i++ )
			{
				m_ModelCtrl.DispAvater( i );
			}
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMultiModel>();
			
			Disp();
			
			m_CharaInfoNum = 0;
			
			if (isCheckDialog)
			{
				//ダイアログが開きっぱなしになることを修正
				bool IsMultiStampWindow = false;
				euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
				if( multi != null ) IsMultiStampWindow = !multi.IsWaitingDialog();
				if( Earth.Dialog.IsDisp() && !IsMultiStampWindow )
				{
					bDialog = false;
					Earth.Dialog.DispOff( null );
				}
			}
		}
	}
}
