/*
 * Runs the dungeon selection screen as a coroutine scene. SceneMain loads the UI prefab and then
 * fetches data: the challengeable dungeons for the current map object, or in Party mode a
 * multiplayer token, a GPS fix and a room search. It then clamps the baggage slots, sets the
 * terrain and calls Init. SetVisible starts DispWait, which waits for isInit before showing the
 * root and opening the child scene for DispMode; DispOffWait tears that down again. DispMode is
 * the shared cursor: ChangeDispModeScene closes the current mode's child scene, switches the value
 * and opens the next, and OnTouchBack dispatches on it to step back. Network calls report through
 * m_eStateList, which the coroutines poll through isConnect and isSuccess, and a run ends in
 * ExecMissionStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;


/////////////////////////////////////////////////////////////////////
//
// ダンジョン画面
//
public class euiDungeon : euiScene {
    /// <summary>
    /// Which child scene is on screen. OpenList, CloseList and OnTouchBack each switch on it, so a
    /// new value needs a case in all three.
    /// </summary>
    public enum eDispMode
    {
        Party = 0,
        Dungeon,
        Detail,
        Friend,
        Select,
        Starting,
    }

    /// <summary>
    /// Step inside Select mode: Item shows the item picker and Food the food window. OnTouchNext
    /// moves Item to Food and TouchBackSelectItem moves Food back to Item.
    /// </summary>
    public enum eSubDispMode
    {
        Item = 0,
        Food,
    }

    /// <summary>
    /// Prefab handle, filled by preLoad or Load, instantiated in Init and destroyed in Unload.
    /// </summary>
    private nguiObject m_DungeonUi = null;
    /// <summary>
    /// Root of the instantiated UI, assigned only in Init. It stays null until then, which is why
    /// the button setters and list openers check it before touching children.
    /// </summary>
    private Transform mTrans = null;

    // 本体
    public Transform cachedTransform{
        get{
            return mTrans;
        }
    }

    /// <summary>
    /// Set by the caller before SceneMain runs. Party makes SceneMain skip the dungeon request and
    /// take the multiplayer room path instead.
    /// </summary>
    public eDispMode DispMode{
        get;
        set;
    }
    public eSubDispMode SubDispMode{
        get;
        set;
    }
    /// <summary>
    /// Dungeon chosen for the run. When it is set before SceneMain, the terrain around both route
    /// ends is loaded. OnTouchPlate and OnTouchPartyPanel set it later, and ExecMissionStart,
    /// OnTouchStart and OpenSelectItemList dereference it without a null check.
    /// </summary>
    public entityDungeon DungeonInfo{
        get;
        set;
    }
    /// <summary>
    /// Read by the back handlers and CloseList to pick between the quest path and the map or
    /// room-party path.
    /// </summary>
    public bool IsQuest{
        get;
        set;
    }
    /// <summary>
    /// Copied into the scene manager's QuestReOpen when backing out of a field mission.
    /// </summary>
    public bool ThruQuest{
        get;
        set;
    }
    /// <summary>
    /// Switches the update button, friend selection, Next handling and mission start between single
    /// play and room-based play.
    /// </summary>
    public bool IsMultiMode{
        get;
        set;
    }

    /// <summary>
    /// Dungeons from the server that pass IsChallenge, collected by SetDungeon. RequestDungeonList
    /// empties it first.
    /// </summary>
    private List<entityDungeon> m_entityList = new List<entityDungeon>();
    /// <summary>
    /// Sprite name for the header: the vehicle image for NPC dungeons (set in Load), otherwise
    /// "quest_" plus the map object's kind image (set in RequestDungeonList).
    /// </summary>
    private string m_ObjIcon = null;

    /// <summary>
    /// Set from the picked member's type in UpdateMemberAvatar and passed to
    /// SubPartyUI.SetupMission when the run starts.
    /// </summary>
    private bool m_IsFriend = false;
    private bool m_IsNpc = false;

    /// <summary>
    /// Object name of the tapped friend entry. OnTouchFriend ignores a second tap on the same id,
    /// and update and back clear it so the next tap is accepted.
    /// </summary>
    private string m_SelectUserId = null;

    /// <summary>
    /// Set by the back handlers. FinalizeScene uses it to return avatars to field display and
    /// destroy the friend avatar.
    /// </summary>
    private bool m_IsBack = false;
    public bool IsBack{
        get{
            return m_IsBack;
        }
    }

    /// <summary>
    /// IsUpdate is true while a dungeon list request is in flight and is cleared in RequestEnd.
    /// IsError is set there when the request failed or yielded no challengeable dungeon.
    /// </summary>
    private bool IsUpdate = false;
    private bool IsError = false;

    // avater
    private List<commMember> m_FriendList = null;
    /// <summary>
    /// Shallow copies taken in SceneMain and handed to the friend scene in OpenSupportList.
    /// </summary>
    private List<commMember> m_SupportList = null;

    // multi
    private enum eRequest
    {
        /// <summary>
        /// Keys of m_eStateList. ROOM tracks the room search; CREATE is reused by every
        /// room-creation step, so those steps must run one after another, each awaited before the
        /// next.
        /// </summary>
        ROOM = 0,   //!< 協力プレイ
        CREATE,     //!< ルーム作成
        MAX
    }
    private enum eState
    {
        /// <summary>
        /// NONE means idle or finished, CONNECT means a reply is pending, and FAILED means the last
        /// reply on that key was an error.
        /// </summary>
        NONE = 0,
        CONNECT,
        FAILED
    }
    /// <summary>
    /// Seeded with one NONE entry per request in SceneMain and cleared in DispOffWait. The
    /// callbacks write entries back to NONE or FAILED.
    /// </summary>
    private Dictionary<eRequest, eState> m_eStateList = new Dictionary<eRequest, eState>();
    private bool isConnect
    {
        get
        {
            // True while any request is pending; an empty dictionary gives false, so a wait loop
            // falls straight through.
            foreach (eState state in m_eStateList.Values)
            {
                if (state == eState.CONNECT) return true;
            }
            return false;
        }
    }
    private bool isSuccess
    {
        get
        {
            // False once any entry is FAILED; an empty dictionary counts as success. A FAILED
            // entry stays until that key is written again.
            foreach (eState state in m_eStateList.Values)
            {
                if (state == eState.FAILED) return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Rooms from the last search. Panels are named from 1, so the tap handlers subtract one to
    /// index this list.
    /// </summary>
    private List<commRoomInfo> m_RoomList = new List<commRoomInfo>();
    /// <summary>
    /// Value returned by the room-modify response; PartyCreate passes it to Session.Connect once
    /// the room is ready.
    /// </summary>
    private string m_en = null;
    /// <summary>
    /// Party slot picked in multi mode, one-based. PartyCreate reads the member at this order for
    /// the room request.
    /// </summary>
    private int m_MultiPartyOrder = 0;

    // timer
    private IEnumerator m_DispWaitCor = null;
    /// <summary>
    /// Each holds its running coroutine, so it can be stopped or a second start can be skipped
    /// while one is active.
    /// </summary>
    private IEnumerator m_UpdateAvatarCor = null;
    private IEnumerator m_CloseAvatarCor = null;
    private IEnumerator m_WaitDispHelperTxtLabel = null;

	//---------------------------------------------
	// FinalizeScene
	protected override void FinalizeScene()
	{
        // Stops the pending helper-label coroutine, which would otherwise keep polling for the
        // avatar scene after this scene ends.
        StopWaitDispHelperTxtLabel();

		if( m_IsBack ){
			// On the back path, avatars return to field display and the friend avatar is
			// destroyed. Otherwise, if the scene manager asks for a quest reopen, the quest scene
			// is ended.
			SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode( AvatarModel.DispMode.Field );

			SingletonMonoBehaviour<AvatarMng>.instance.DestroyFriend();
		}else if( SingletonMonoBehaviour<euiSceneMng>.instance.QuestReOpen ){
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuest>();
		}

		// Releases the prefab, the icon sprite and all three lists, then forces a full collection.
		Unload();
		SystemUtil.RunFullGC();
	}

	//---------------------------------------------
	// SceneMain
	protected override IEnumerator SceneMain()
	{
		// Scales the scene root uniformly to the current screen scale.
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );

		// Stays false until the end of this coroutine; DispWait polls it, so showing the scene
		// early is deferred rather than lost.
		isInit = false;

		Load();

		//-----------------------------------------
		// ローディング
		if( !m_DungeonUi.isLoaded ){
			// Waits only when the prefab is not already loaded, for example after preLoad.
			yield return WaitLoadObject( m_DungeonUi );
		}

		// Holds the scene here for as long as the scene manager's tutorialSupport flag is set.
		while (SingletonMonoBehaviour<euiSceneMng>.instance.tutorialSupport ) {
			yield return null;
		}

		// A failed prefab load sends the UI back to the map and ends the scene before anything
		// else is built.
		if( m_DungeonUi.isError == true ){
			Earth.UI.SceneMode = eUISceneMode.Map;

			EndScene();

			yield break;
		}

        //-----------------------------------------
		// ダンジョンのリストを取ってくる

		if( DispMode != eDispMode.Party )
		{
			// RequestDungeonList sets IsUpdate before issuing the call and RequestEnd clears it,
			// so this loop waits one frame at a time for the server to finish.
			RequestDungeonList();

			while( IsUpdate == true ){
				yield return null;
			}

			// IsError also covers a successful reply with zero challengeable dungeons, so an empty
			// list returns to the map as well.
			if( IsError == true ){
				Earth.UI.SceneMode = eUISceneMode.Map;

				EndScene();

				yield break;
			}

			if( m_ObjIcon != null ){
				// Starts the header sprite load at priority 50. SetVisible raises it again when
				// the scene is shown.
				LoadSprite( m_ObjIcon, 50 );
			}
		}

        //-----------------------------------------
        // ダンジョンと一緒に行く人のリストを取ってくる
        m_FriendList = new List<commMember>(SingletonMonoBehaviour<euiSceneMng>.instance.FriendList);
        // Copies are taken so later edits to the scene manager's lists do not change what the
        // friend scene receives.
        m_SupportList = new List<commMember>(SingletonMonoBehaviour<euiSceneMng>.instance.SupportList);

        //-----------------------------------------
        // マルチ情報を取ってくる
        int i = 0;
        // Seeds one NONE entry per request kind. Dictionary.Add throws on a duplicate key, so the
        // dictionary must be empty here; DispOffWait clears it.
        while (i < (int)eRequest.MAX)
        {
            m_eStateList.Add((eRequest)i, eState.NONE);
            ++i;
        }

        //-----------------------------------------
        // ルームを作成する
        if (DispMode == eDispMode.Party)
        {
            // ロックする（流石に厳しい・・・3秒くらいだから仕方ないかな）
            Earth.LoadingView.Disp(true);
            // Locks the screen behind the loading view for the token, GPS and room-search steps.
            // Every exit below undoes this.
            SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

            #region Connect
            // Marks CREATE pending before the call so the wait loop below blocks until the
            // callback writes NONE or FAILED. The stored multi token is cleared first.
            m_eStateList[eRequest.CREATE] = eState.CONNECT;
            SingletonMonoBehaviour<SessionMng>.instance.m_multiToken = string.Empty;
            SingletonMonoBehaviour<SessionMng>.instance.MultibattleCreateToken(
                    new CBCommData((CommData data) =>
                    {
                        if (data.IsSuccess())
                        {
                            SessionUtil.JsonToMultibattleCreateToken(data);
                            m_eStateList[eRequest.CREATE] = eState.NONE;
                        }
                        else
                        {
                            m_eStateList[eRequest.CREATE] = eState.FAILED;
                        }
                    }
                ));
            #endregion Connect

            // 待機
            while (isConnect) yield return null;

            // エラーぽ
            if (false == isSuccess)
            {
                // アンロック
                Earth.LoadingView.DispOff(true);
                // Unlocks the screen before the dialog so the dialog can be tapped.
                SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

                // ダイアログ
                Earth.Dialog.Disp("ERROR_MULTI_0003", delegate(bool ok) {
                    // Closing the dialog returns to Party mode, ends the multiplayer scene and
                    // ends this scene.
                    Earth.UI.SceneMode = eUISceneMode.Party;
                    Earth.Multi.Scene.End();
                    EndScene();
                });
                yield break;
            }

            //-----------------------------------------

            //-----------------------------------------
            // GPSの情報
            //-----------------------------------------
            float flat = 0f;
            // The coordinates stay 0 unless a GPS search succeeds. GPS.Is() is 0 to search, 1 to
            // go on without a fix, and any other value counts as an error; the same value is later
            // passed to the room search as its gps argument.
            float flon = 0f;
            bool searchCmp = false;
            bool searchErr = false;

            if (Earth.Multi.GPS.Is() == 0)
            {
                // The callback writes the captured locals. searchCmp is also polled below, so the
                // flow waits for the callback even if the started coroutine returns before it has
                // run.
                yield return CoroutineMng.Start(Earth.Multi.GPS.Search((bool ret) =>
                {
                    if (ret)
                    {
                        Earth.Multi.GPS.GetLocation(out flat, out flon);
                    }
                    else searchErr = true;

                    searchCmp = true;
                }));
            }
            else if (Earth.Multi.GPS.Is() == 1)
            {
                // No search is needed in this state, so the room search runs with coordinates 0,
                // 0.
                searchCmp = true;
            }
            else
            {
                searchErr = true;
                searchCmp = true;
            }

            while (false == searchCmp) yield return null;

            // A GPS failure unlocks the screen and sends the player to the Multi scene instead of
            // Party.
            if (searchErr)
            {
                Earth.LoadingView.DispOff(true);
                SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
                Earth.Dialog.Disp("ERROR_MULTI_0002", delegate(bool ok) {
                    Earth.UI.SceneMode = eUISceneMode.Multi;
                    EndScene();
                });
                yield break;
            }

            //-----------------------------------------
            // ルーム検索
            //-----------------------------------------
            RequestRoomList(Earth.Multi.GPS.Is(), flat, flon);

            // 待機
            while (isConnect) yield return null;

            // The lock is released after the room search whichever way it ended; a failure then
            // shows the dialog.
            Earth.LoadingView.DispOff(true);
            SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

            // The failure handler goes back to Party mode without ending the multiplayer scene,
            // unlike the token failure above.
            if (false == isSuccess)
            {
                Earth.Dialog.Disp("ERROR_MULTI_0003", delegate(bool ok) {
                    Earth.UI.SceneMode = eUISceneMode.Party;
                    EndScene();
                });
                yield break;
            }
        }
        //-----------------------------------------

        // バックパック
        int slot = 0;
		// Clamps each baggage slot to what the user owns, up to the item's baggageMax. For
		// example, with baggageMax 5 an owned count of 3 gives 3 and an owned count of 8 gives 5.
		// Slots whose item the user no longer has an entry for are left untouched.
		while( slot < GAMEDEFINE.BAGGAGE_ITEM_MAX ){
			string itemId = null;
			int    itemNum = 0;

			infoItem slotItem = SingletonMonoBehaviour<dbUser>.instance.GetBaggageItem( slot );
			if( slotItem != null ){
				infoItem userItem = SingletonMonoBehaviour<dbUser>.instance.GetItem( slotItem.mItem.id );
				if( userItem != null ){
					itemId = slotItem.mItem.id;

					if( -1 > userItem.num ){
						SingletonMonoBehaviour<dbUser>.instance.ClrBaggageItem( slot );
					}else if( slotItem.mItem.baggageMax > userItem.num ){
						itemNum = userItem.num;
					}else{
						itemNum = slotItem.mItem.baggageMax;
					}

					SingletonMonoBehaviour<dbUser>.instance.SetBaggageItem( slot, itemId, itemNum );
				}
			}

			++slot;
		}

		// フェードアウトするのを待つ
		while( SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay() ){
            yield return null;
		}

		// フィールド
		EarthUtil.MoveCameraToObject_Warp( SingletonMonoBehaviour<nguiMng>.instance.missionObjID );

		// 表示モードの変更
		SingletonMonoBehaviour<Switcher>.instance.Set( Switcher.Mode.Menu );

		// With a dungeon set, the continents of the route start and end objects load at NORMAL
		// detail and the rest at SIMPLE. Either id stays null when its map object is unknown.
		if( DungeonInfo != null ){
			string startTerrainId = null;
			string endTerrainId = null;

			{
				objMap objmap = SingletonMonoBehaviour<dbObjMap>.instance.Get( DungeonInfo.routeObjectIdS );
				if( objmap != null ){
					startTerrainId = objmap.continentid;
				}
			}

			{
				objMap objmap = SingletonMonoBehaviour<dbObjMap>.instance.Get( DungeonInfo.routeObjectIdE );
				if( objmap != null ){
					endTerrainId = objmap.continentid;
				}
			}

			SingletonMonoBehaviour<TerrainUpdater>.instance.SwitchTerrainMode( new string[]{ startTerrainId, endTerrainId }, TerrainUpdater.TerrainMode.NORMAL, TerrainUpdater.TerrainMode.SIMPLE, true, false );
		}else{
			// Without a dungeon, every terrain is switched to SIMPLE.
			SingletonMonoBehaviour<TerrainUpdater>.instance.SwitchTerrainMode( new string[]{}, TerrainUpdater.TerrainMode.SIMPLE, TerrainUpdater.TerrainMode.SIMPLE, true, false );
		}

		// 初期化
		Init();

		// Raised only after Init has built mTrans, so DispWait can use it safely.
		isInit = true;
	}

	//---------------------------------------------
	// SetVisible
	protected override void SetVisible( bool visible )
	{
		// Repeated calls with the same value do nothing, so the coroutines below are not started
		// or stopped twice.
		if( m_visible == visible ){
			return;
		}

		// 状態の変更
		m_visible = visible;

		if( visible ){
			// Showing the scene puts the UI in Mission mode and raises the load priority of the
			// prefab and icon.
			Earth.UI.SceneMode = eUISceneMode.Mission;

			// 優先順位の変更
			ChangeLoadPriority( m_DungeonUi );
			ChangeSpriteLoadPriority( m_ObjIcon );

			// DispWait is started only when none is running; it clears the field itself when it
			// finishes.
			if( m_DispWaitCor == null ){
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		}else{
			// Hiding stops a DispWait still waiting for isInit, so the scene cannot reappear after
			// being hidden.
			if( m_DispWaitCor != null ){
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}

			DispOffWait();
		}
	}

	//---------------------------------------------
	// DispWait
	private IEnumerator DispWait()
	{
		// 初期化されるまで待つ
		while( !isInit ){
			// Covers SetVisible(true) arriving while SceneMain is still loading or waiting on the
			// network.
			yield return null;
		}

		// ダンジョンの情報を更新
		UpdateDungeonInfo();

		// 消去
		uiUtil.SetActive( mTrans, true );

		// 表示リストを生成します
		OpenList( DispMode );

		// Cleared so the next SetVisible(true) can start a fresh DispWait.
		m_DispWaitCor = null;
	}

	//---------------------------------------------
	// DispOffWait
	private void DispOffWait()
	{
		// マルチ情報
		m_eStateList.Clear();

		// 表示リストを破棄します
		CloseList(DispMode);

		// 詳細の場合はダンジョンもやっとかないと
		if( DispMode == eDispMode.Detail ){
			// OnTouchDetail only hides the dungeon list, so leaving from Detail must also end that
			// list.
			CloseList(eDispMode.Dungeon);
		}

		// 消去
		uiUtil.SetActive( mTrans, false );

		// ダンジョン情報
		if( m_entityList != null ){
			// Dungeon entries and the icon name are dropped, so a later show needs a new list
			// request.
			m_entityList.Clear();
		}
		m_ObjIcon = null;

		// 消去
		uiUtil.SetActive( mTrans, false );
	}

	//---------------------------------------------
	// IsActive
	public	override bool IsActive()
	{
		// Reports whether the prefab object is active.
		return uiUtil.IsActive( m_DungeonUi );
	}

	//---------------------------------------------
	//! 事前ロード
	public void preLoad()
	{
		//-----------------------------------------
		// UIを読み込みます
		if( m_DungeonUi == null ){
			// Same guard as Load, so an early call here makes SceneMain skip its own load and its
			// wait.
			m_DungeonUi = LoadObject( "Dungeon_UI_2" );
		}
	}

	//---------------------------------------------
	// Load
	private void Load()
	{
		//-----------------------------------------
		// UIを読み込みます
		if( m_DungeonUi == null ){
			m_DungeonUi = LoadObject( "Dungeon_UI_2" );
		}

		//-----------------------------------------
		// ダンジョンNPC画像を読み込みます（人間系だけで良いかな？）
		if( DungeonInfo != null ){
			if( DungeonInfo.type == eMISSION_TYPE.NPC ){
				// Only NPC dungeons take their header icon from the vehicle image. Others get it
				// in RequestDungeonList, which skips the lookup when this is already set.
				m_ObjIcon = DungeonInfo.GetVehicleImage();
			}
		}
	}

	//---------------------------------------------
	// Unload
	private void Unload()
	{
		// The ref calls release the prefab and sprite through their fields.
		DestroyObject( ref m_DungeonUi );
		UnloadSprite( ref m_ObjIcon );
		if( m_FriendList != null ){
			m_FriendList.Clear();
		}
		if( m_SupportList != null ){
			m_SupportList.Clear();
		}
		if (m_RoomList != null)
		{
			m_RoomList.Clear();
		}
	}

	//---------------------------------------------
	// Init
	private void Init()
	{
		// The prefab is instantiated under this scene's game object, and its transform becomes
		// mTrans.
		m_DungeonUi.Instantiate( gameObject );

		Transform trans = mTrans = m_DungeonUi.transform;	

		// ここで一回消しておかないと分岐の都合上、start通らないことがある
		uiUtil.SetActive( trans, false );

		// 描画オフセット
		trans.localPosition = new Vector3( 0, 36 );

		// フリーヘルプ
		trans.FindChild( "Txt_Label" ).localPosition = new Vector3( 0, 128 );

		// アイテム選択から
		SubDispMode = eSubDispMode.Item;

		// フレンドの反応を取るのに必要
		m_IsFriend = false;
		m_IsNpc = false;
		m_MultiPartyOrder = 0;
	
		// ユーザーID
		m_SelectUserId = null;
		
		// タッチ
		euiButton.AddTouchEvent( trans, "Button_Back",				OnTouchBack );		//戻る
		// Wires the back, update, decide and scenario buttons; their handlers act on the current
		// DispMode.
		euiButton.AddTouchEvent( trans, "Btn_Update",					OnTouchUpdate );	//更新
		euiButton.AddTouchEvent( trans, "Btn_OK",						OnTouchEnter );		//決定
		euiButton.AddTouchEvent( trans, "Offset/Head_Paper/Icon_Btn",	OnTouchScenario );	// シナリオ

		//-----------------------------------------
		// ボタンの位置
		trans.FindChild( "Button_Back" ).transform.localPosition = new Vector3( -190, -370 );		// 戻る
		trans.FindChild( "Btn_Update" ).transform.localPosition = new Vector3( 170, -370 );		// 更新
		trans.FindChild( "Btn_OK" ).transform.localPosition = new Vector3( 0, -370 );			// 決定

        // バックボタン 
 		euiButton.SetBackButton( trans, "Button_Back" );
		// The back button is registered as the scene's back button and shown in every mode.
		uiUtil.SetActive( trans, "Button_Back", true );

		// アニメーション
		uiUtil.InitAnim( trans, new string[]{ "idle_out", "open", "close" } );

		// テキスト
		uiUtil.SetLabelMsg( trans, "Button_Back/Back_Label", "SYS_BACK" );
        // In multi mode the update button repeats the room search, so it gets a search-again label
        // instead of the update label.
        if (IsMultiMode)
        {
            uiUtil.SetLabelMsg(trans, "Btn_Update/Label", "SYS_MULTI_SEARCH_AGAIN");
        }
        else
        {
            uiUtil.SetLabelMsg(trans, "Btn_Update/Label", "SYS_UPDATE");
        }
		uiUtil.SetLabelMsg( trans, "Btn_OK/Label", "SYS_DECIDE" );
		uiUtil.SetLabelMsg( trans, "Txt_Label", "SYS_DUNGEON_HEAD_FRIEND" );

		// そのたもろもろ
		uiUtil.SetActive( trans, "Btn_Update", false );
		// The campaign badge, scenario button, both header images and the helper text start
		// hidden. UpdateDungeonInfo and the list openers reveal what each mode needs.
		uiUtil.SetActive( trans, "Offset/Head_Paper/campaign", false );
		uiUtil.SetActive( trans, "Offset/Head_Paper/Icon_Btn", false );
		uiUtil.SetActive( trans, "Offset/Head_Paper/Icon_Img", false );
		uiUtil.SetActive( trans, "Offset/Head_Paper/Place_Img", false );
		uiUtil.SetActive( trans, "Txt_Label", false );
	}

	//---------------------------------------------
	//! ダンジョンリストをリクエスト
	public void RequestDungeonList()
	{
		// リストの初期化
		m_entityList.Clear();

        // Only derives an icon when none is set yet, so an NPC vehicle image from Load is kept.
        if (m_ObjIcon == null)
        {
            objMap objmap = SingletonMonoBehaviour<dbObjMap>.instance.Get(SingletonMonoBehaviour<nguiMng>.instance.missionObjID);
            if (objmap != null)
            {
                string kind = null;
                // Objects flagged CHANGE resolve their kind through dbObjChange using the mission
                // object id. Others use the map's own kind.
                if (objmap.GetFlag(eOBJ_FLAG.CHANGE))
                {
                    kind = SingletonMonoBehaviour<dbObjChange>.instance.GetObjKind(SingletonMonoBehaviour<nguiMng>.instance.missionObjID, objmap.kind);
                }
                else
                {
                    kind = objmap.kind;
                }

                objKind objkind = SingletonMonoBehaviour<dbObjKind>.instance.Get(kind);
                if (objkind != null)
                {
                    // The sprite name is "quest_" followed by the kind's image name. With no map
                    // object or kind entry, the icon stays null.
                    m_ObjIcon = "quest_" + objkind.image;
                }
            }
        }

		//-----------------------------------------
		// ダンジョンデータをリクエスト
		svDungeonMng.paramRequestDungeonData param =
				new svDungeonMng.paramRequestDungeonData(
					  SingletonMonoBehaviour<nguiMng>.instance.missionObjID,
					  new svDungeonMng.callbackRequestDungeonDataAdd( SetDungeon ),	// ひとつ要素を取得するたびに呼び出される
					  new svDungeonMng.callbackRequestDungeonDataEnd( RequestEnd )		// サーバーデータをすべて見るたびに呼び出される
					);

		// 状態の初期化
		IsError = false;
		// Both flags are set before the request is issued, so a callback that runs during
		// RequestDungeonData still leaves them correct.
		IsUpdate = true;

		// サーバーに取得に行ってもらいます
		SingletonMonoBehaviour<svDungeonMng>.instance.RequestDungeonData( param );
	}

	//---------------------------------------------
	// SetDungeon
	private void SetDungeon( svDungeonMng.paramRequestDungeonData request, bool comm, entityDungeon dungeon )
	{
		// Entries arrive one at a time; only those from the server (comm true) that pass
		// IsChallenge are kept.
		if( comm ){
			// サーバーから取得した情報
			if (dungeon.IsChallenge())
			{
				m_entityList.Add(dungeon);
			}
		}
	}

	//---------------------------------------------
	// RequestEnd
	private void RequestEnd( svDungeonMng.paramRequestDungeonData request, bool comm )
	{
		// Called once after all entries. For example, a successful reply holding only
		// non-challengeable dungeons leaves the list empty and sets IsError.
		if( comm && m_entityList.Count > 0 ){
			IsError = false;
		}else{
			IsError = true;
		}

		// Clearing this releases the polling loops in SceneMain and Cor_WaitCloseAvater.
		IsUpdate = false;
	}

	//---------------------------------------------
	// UpdateDungeonInfo
	private void UpdateDungeonInfo()
	{
		// Offset holds the normal header and Offset2 the header used when the dungeon has advice
		// text.
		Transform parent = mTrans.FindChild( "Offset/Head_Paper" );
		Transform parent2 = mTrans.FindChild("Offset2/Head_Paper");

		// 画面右上のダンジョン情報を更新します
		if( m_ObjIcon != null ){
			// An NPC dungeon shows the icon image and the mission label, or SYS_NULL when no label
			// is set.
			if( DungeonInfo != null && DungeonInfo.type == eMISSION_TYPE.NPC ){
				uiUtil.SetActive( parent, "Place_Img", false );
				uiUtil.SetActive( parent, "Icon_Img", true );
				uiUtil.SetSprite( parent, "Icon_Img", m_ObjIcon );

				// どこで〜
				uiUtil.SetLabelMsg( parent, "Dg_Label", string.IsNullOrEmpty( SingletonMonoBehaviour<nguiMng>.instance.missionLabelID ) ? "SYS_NULL" : SingletonMonoBehaviour<nguiMng>.instance.missionLabelID );
			}else{
				uiUtil.SetActive( parent, "Icon_Img", false );
				uiUtil.SetActive( parent, "Place_Img", true );
				uiUtil.SetSprite( parent, "Place_Img", m_ObjIcon );

                // The Offset2 header gets the same place image and, below, the same headline.
                uiUtil.SetSprite(parent2, "Place_Img", m_ObjIcon);

				// どこまで〜
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "object",	SingletonMonoBehaviour<nguiMng>.instance.missionLabelID, eMsgKind.NORMAL ); 
				// The headline message is filled with the mission label and the number of
				// challengeable dungeons.
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num",		m_entityList.Count );

				uiUtil.SetLabelMsg( parent, "Dg_Label", "SYS_DUNGEON_HEAD" );

                SingletonMonoBehaviour<msgMng>.instance.InsertMsg("object", SingletonMonoBehaviour<nguiMng>.instance.missionLabelID, eMsgKind.NORMAL);
                SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_entityList.Count);
                uiUtil.SetLabelMsg(parent2, "Dg_Label", "SYS_DUNGEON_HEAD");
			}
		}else{
			// With no icon, the place image is hidden and the icon slot is shown without setting a
			// sprite.
			uiUtil.SetActive( parent, "Place_Img", false );
			uiUtil.SetActive( parent, "Icon_Img", true );
		}
	}

	//---------------------------------------------
	//! OnTouchEnter
	private void OnTouchEnter( GameObject obj )
	{
        // Only one close sequence runs at a time; repeated taps while it is running are ignored.
        if (m_CloseAvatarCor == null)
        {
            m_CloseAvatarCor = Cor_WaitCloseAvater();
            CoroutineMng.Start(m_CloseAvatarCor);
        }
	}
    /// <summary>
    /// Waits until the avatar equip view may close, closes it and publishes DungeonInfo as the
    /// mission entity. It then hides the friend scene, waits for the equip scene to go inactive,
    /// prepares for the next step and opens item selection.
    /// </summary>
    private IEnumerator Cor_WaitCloseAvater()
    {
        while (!Earth.PartyUI.EquipAvaterMode.IsReadyClose())
        {
            yield return null;
        }
        Earth.PartyUI.EquipAvaterMode.Close();
        SingletonMonoBehaviour<nguiMng>.instance.missionEntity = DungeonInfo;

        euiDungeonFriend dungeonUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonFriend>();
        if (dungeonUi != null)
        {
            dungeonUi.ResetFocus();
            dungeonUi.DispOff();
        }

        euiPartyEquipAvaterMode avaterUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyEquipAvaterMode>();
        if (avaterUi != null)
        {
            while (avaterUi.IsActive())
            {
                yield return null;
            }
        }

        // Single play preloads the battle window and sub party 1; TouchBackSelectItem later waits
        // on this preload before going back.
        if (!IsMultiMode)
        {
            //-----------------------------------------
            // 戦闘準備
            Earth.BattleUI.Window.PreloadAndSetup();

            //-----------------------------------------
            // 事前ロード
            SubPartyUI.PreLoadMission(1);
        }
        else
        {
            // A joined room may arrive without a header icon. The mission object and label are
            // then taken from DungeonInfo and the dungeon list is fetched again, which rebuilds
            // the icon name.
            if (0 < m_RoomList.Count)
            {
                if (m_ObjIcon == null)
                {
                    objMap objmap = SingletonMonoBehaviour<dbObjMap>.instance.Get(DungeonInfo.objectId);
                    if (objmap != null)
                    {
                        SingletonMonoBehaviour<nguiMng>.instance.missionObjID = DungeonInfo.objectId;
                        SingletonMonoBehaviour<nguiMng>.instance.missionLabelID = objmap.labelid;

                        RequestDungeonList();
                        while (IsUpdate == true)
                        {
                            yield return null;
                        }
                    }
                    // The icon is loaded at priority 10 and awaited, so UpdateDungeonInfo below
                    // finds the sprite ready.
                    LoadSprite(m_ObjIcon, 10);
                    if (!IsLoadedSprite(m_ObjIcon))
                    {
                        yield return WaitLoadSprite(m_ObjIcon);
                    }
                }
                UpdateDungeonInfo();
            }
        }

        // Select is opened directly, without ChangeDispModeScene, because the friend scene was
        // already hidden above.
        DispMode = eDispMode.Select;

        OpenList(DispMode);

        m_CloseAvatarCor = null;
    }

	//---------------------------------------------
	// OnTouchUpdate
	private void OnTouchUpdate( GameObject obj )
	{
		// Clearing the selection lets the next tap on any entry, even the previous one, load its
		// avatar again.
		m_SelectUserId = null;

        if (!IsMultiMode)
        {
            // Single play refreshes the friend scene's list.
            euiDungeonFriend friend = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonFriend>();
            if (friend != null)
            {
                friend.OnTouchUpdate();
            }
        }
        else
        {
            // Multi play ends this scene and starts a new room search instead.
            euiDungeon scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeon>();
            if (scene != null)
            {
                scene.EndScene();
                Earth.DungeonUI.Disp.RoomSearch();
            }
        }
	}

	//---------------------------------------------
	// SetEnabledUpdateBtn
	public void SetEnabledUpdateBtn( bool enable )
	{
		// Before Init there is no UI to change, so the call is ignored.
		if( mTrans == null ){
			return;
		}

		if( enable ){
			// Enabled shows the yellow style and accepts taps; disabled shows gray and does not.
			euiButton.Set( mTrans, "Btn_Update", euiButton.eType.Yellow, true );
		}else{
			euiButton.Set( mTrans, "Btn_Update", euiButton.eType.Gray, false );
		}
	}

	//---------------------------------------------
	// SetEnabledEnterBtn
	public void SetEnabledEnterBtn( bool enable )
	{
		if( mTrans == null ){
			return;
		}

		if( enable ){
			// Used to grey out decide until a friend is picked; OnTouchFriend enables it again.
			euiButton.Set( mTrans, "Btn_OK", euiButton.eType.Yellow, true );
		}else{
			euiButton.Set( mTrans, "Btn_OK", euiButton.eType.Gray, false );
		}
	}

    //---------------------------------------------
    // OnTouchScenario

    private void OnTouchScenario(GameObject obj)
    {
        // Starts the talk scenario for the current mission object; QuestTalkForDungeon does
        // nothing for ids that are not quest ids.
        QuestTalkForDungeon(SingletonMonoBehaviour<nguiMng>.instance.missionObjID, false, true);
        return;
    }
    
    //---------------------------------------------
	// OnTouchBack
	public void OnTouchBack( GameObject obj )
	{
		// 装備画面の変更が終了するまでタッチロック
		if( !Earth.PartyUI.EquipAvaterMode.IsReadyClose() ){
			return;
		}

		// Each mode has its own way back; see the matching TouchBack method.
		switch( DispMode ){
		case eDispMode.Party:		TouchBackParty();		break;
		case eDispMode.Dungeon:		TouchBackDungeon();		break;
		case eDispMode.Detail:		TouchBackDetail();		break;
		case eDispMode.Friend:		TouchBackSupport();		break;
		case eDispMode.Select:		TouchBackSelectItem();	break;
		case eDispMode.Starting:	TouchBackStarting();	break;
		}
	}

	//---------------------------------------------
	// TouchBackParty
	private void TouchBackParty()
	{
        // Leaving the room list returns to the Multi scene mode; FinalizeScene reads m_IsBack.
        Earth.UI.SceneMode = eUISceneMode.Multi;
		m_IsBack = true;
	}

	//---------------------------------------------
	// TouchBackDungeon
	private void TouchBackDungeon()
	{
		//-----------------------------------------
		// マップアイコンを復帰
		if( IsMultiMode ){
			// From the dungeon list, multi play returns to QuestMulti and single play to the quest
			// or the map, depending on IsQuest.
			Earth.UI.SceneMode = eUISceneMode.QuestMulti;
		}else{
			Earth.UI.SceneMode = IsQuest ? eUISceneMode.Quest : eUISceneMode.Map;
		}

		m_IsBack = true;
	}

	//---------------------------------------------
	// TouchBackDetail
	private void TouchBackDetail()
	{
		// 詳細を閉じます
		CloseList( eDispMode.Detail );

		// In multi play a quest goes back to the dungeon list and a room goes back to the room
		// party list. Single play always returns to the dungeon list.
		if (IsMultiMode)
        {
			if( mTrans != null ){
				uiUtil.SetActive( mTrans, true );

                if (IsQuest)
                {
                    euiDungeonList dungeon = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonList>();
                    if (dungeon != null)
                    {
                        dungeon.Disp();
                    }
                    DispMode = eDispMode.Dungeon;
                }
                else
                {
                    euiDungeonParty dungeon = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonParty>();
                    if (dungeon != null)
                    {
                        dungeon.Disp();
                    }
                    DispMode = eDispMode.Party;
                }
			}
        }
        else
		{
			if( mTrans != null ){
				uiUtil.SetActive( mTrans, true );

				euiDungeonList dungeon = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonList>();
				if( dungeon != null ){
					dungeon.Disp();
				}
			}

			DispMode = eDispMode.Dungeon;
		}
	}

	//---------------------------------------------
	// TouchBackSupport
	private void TouchBackSupport()
	{
		// ユーザーIDの消去
		m_SelectUserId = null;

		// 装備画面を終了します
		Earth.PartyUI.EquipAvaterMode.Close();

		// NPCが一つだけ渡されていて、Cancelならダンジョンに行っちゃう
		if( DungeonInfo != null ){
			// A field mission cannot stay here without a support member, so the scene leaves for
			// the field mission navigator. Outside a quest it also restores NORMAL terrain and
			// passes ThruQuest on as QuestReOpen.
			if( DungeonInfo.type == eMISSION_TYPE.FIELD ){
				// フィールドミッション、NPCがいないとタブすべてが決定を押せないのとハート表記がやっかいなので、元の場所に戻しちゃう
                SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = true;
                euiNavFieldMission navi = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiNavFieldMission>();
                if (navi != null)
                {
                    if (IsQuest)
                    {
                        Earth.UI.SceneMode = eUISceneMode.Quest;
                    }
                    else
                    {
                        SingletonMonoBehaviour<TerrainUpdater>.instance.SwitchTerrainMode(new string[] { }, TerrainUpdater.TerrainMode.NORMAL, TerrainUpdater.TerrainMode.NORMAL, true, true);

                        SingletonMonoBehaviour<euiSceneMng>.instance.QuestReOpen = ThruQuest;
                        Earth.UI.SceneMode = eUISceneMode.Map;
                        navi.Disp(DungeonInfo);
                    }
                }

				// Marks the back path before EndScene so FinalizeScene restores the field avatars.
				m_IsBack = true;

				EndScene();
			}else{
				// 装備開始画面が押されているので、間違いを正しましょう
				SingletonMonoBehaviour<nguiMng>.instance.DispTopUI( this );

				// ケースで画面遷移しちゃう
				eDispMode mode = eDispMode.Dungeon;
				// The screen before friend selection: the room party list for multi play outside a
				// quest, and the dungeon list otherwise.
				if( IsMultiMode ){
					if( IsQuest ){
						mode = eDispMode.Dungeon; 
					}else{
						mode = eDispMode.Party;
					}
				}else{
					mode = eDispMode.Dungeon; 
				}
				ChangeDispModeScene( mode );
			}
		}
	}

	//---------------------------------------------
	// TouchBackSelectItem
	private void TouchBackSelectItem()
	{
		// In the item step, back returns to friend selection. If the sub party preload has not
		// ended, the tap is ignored and has to be repeated.
		if( SubDispMode == eSubDispMode.Item ){
			SubParty sub = SingletonMonoBehaviour<SubPartyMng>.instance.Get( 1 );
			if( sub != null && !sub.WaitEndPreload() ){
				return;
			}

            // baseのみ優先度をさげる
            int baseRenderQueue = nguiMng.instance.GetRenderQueue<euiPartyEquipAvaterMode>();
            // Puts this scene 100 render-queue steps above the equip view's base, as
            // OpenSupportList does.
            nguiMng.instance.SetRenderQueue(this, baseRenderQueue + 100);

			// アイテム選択を終了
			CloseList( eDispMode.Select );

			// フレンド選択画面にチェンジ
			DispMode = eDispMode.Friend;

			// 戦闘画面の開放
			euiBattleWindow battleUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleWindow>();
			// The battle window and sub party preloaded for the chosen member are released, since
			// another member may now be picked.
			if( battleUi != null ){
				battleUi.EndScene();
			}

			// 事前ロードされた味方パーティの開放
			SingletonMonoBehaviour<SubPartyMng>.instance.UnloadPreLoadedSubParty( 1 );

			// 決定ボタンは無機質化する
			SetEnabledEnterBtn( false );

			// キャラ指定してないじゃん
			m_SelectUserId = null;

			// 装備開始
			Earth.PartyUI.EquipAvaterMode.OpenSupportMode( 1, GAMEDEFINE.PARTY_MEMBER_MAX, null );

			// UI画面開始
			euiDungeonFriend dungeonFriendUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonFriend>();
			// Repeats OpenSupportList's setup, but uses GetScene, so an existing friend scene is
			// shown again instead of restarted.
			if( dungeonFriendUi != null ){
                if (mTrans != null)
                {
                    uiUtil.SetActive(mTrans, "Btn_OK", true);
                    uiUtil.SetActive(mTrans, "Head_Offset", false);
                    uiUtil.SetActive(mTrans, "Offset", false);
                    uiUtil.SetActive(mTrans, "Offset2", false);

                    if (!IsMultiMode)
                    {
                        uiUtil.SetActive(mTrans, "Btn_Update", true);

                        StartWaitDispHelperTxtLabel();
                    }
                    else
                    {
                        uiUtil.SetActive(mTrans, "Btn_Update", false);
                        uiUtil.SetActive(mTrans, "Txt_Label", false);
                    }
                }

				dungeonFriendUi.ResetFocus();
				dungeonFriendUi.Disp();
			}
		}else{
			// In the food step, back only closes the food window and returns to the item step.
			euiDungeonItemSelect itemSelectUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonItemSelect>();
			if( itemSelectUi != null ){
				if( itemSelectUi.IsActive() ){
					SubDispMode = eSubDispMode.Item;
					itemSelectUi.DispOffFoodWindow();
				}
			}
		}
	}

	//---------------------------------------------
	// TouchBackStarting
	private void TouchBackStarting()
	{
		// 一時的に見た目だけいじっていたのでサポート選択者からやりなおし
		eDispMode mode = eDispMode.Dungeon;
		// Starting goes back to item selection, so the support choice shown before is selected
		// again.
		mode = eDispMode.Select;

		// 登録先を変更
		ChangeDispModeScene( mode );
	}

	//---------------------------------------------
	// OnTouchPlate
	public void OnTouchPlate( GameObject obj )
	{
		// A full compound or material category blocks every dungeon and opens the limit-over scene
		// instead.
		bool isfullcap = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.COMPOUND);
		bool isfullmat = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.MATERIAL);

		if( isfullcap || isfullmat ){
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "OPEN_COMMON_WARNING" );
			SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeonLimitOver>();
			return;
		}

		// Checks run in order: period, required item, stamina cap, then current stamina. The first
		// failure shows its dialog.
		euiDungeonListItem uiDungeon = Earth.ListUI.GetItem<euiDungeonListItem>( obj );

		// 期間内に挑戦できない
		if( !uiDungeon.Dungeon.isCanChallengeWithinThePeriod ){
			Earth.Dialog.Disp( "SYS_DUNGEON_EVENT_TIME_OVER" );
		}else if( !uiDungeon.IsItem ){
			Earth.Dialog.Disp( "SYS_DUNGEON_USE_ITEM_ERROR" );
		}else if( !uiDungeon.IsStamina ){
			Earth.Dialog.Disp( "SYS_STAMINA_UPPER_LIMIT" );
		}else if( !uiDungeon.CheckStamina() ){

			// スタミナが足りないので追加する
			Earth.GemShop.OpenStamina( ()=>{
				euiDungeonList scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonList>();
				if( scene != null ){
					scene.UpdateListPanel( true );
				}
			});
		}else{
			// スタミナが違う敵にチャレンジするのは危険だよ
			entityRank cur_rankup = SingletonMonoBehaviour<dbRank>.instance.GetRank( SingletonMonoBehaviour<dbUser>.instance.CountItem( "ITMG0004" ) );
			// The rank comes from the user's count of one item. For example, with staminaMax 30 a
			// dungeon costing 30 goes straight on, while one costing 31 asks first.
			if( uiDungeon.Dungeon.stamina <= cur_rankup.staminaMax ){
				NextFriendSelect( uiDungeon.Dungeon );
			}else{
				Earth.Dialog.Disp( "SYS_DUNGEON_WARNING" , "SYS_YES", "SYS_NO", delegate( bool yes ){
					if( yes ){
						NextFriendSelect( uiDungeon.Dungeon );
					}
				} );
			}
		}
	}

	//---------------------------------------------
	// NextFriendSelect
	private void NextFriendSelect( entityDungeon dungeon )
	{
		// ダンジョンの決定
		DungeonInfo = dungeon;
	
		// パーティ選択を呼び出し
		ChangeDispModeScene( eDispMode.Friend );
	}

	//---------------------------------------------
	// OnTouchDetail
	public void OnTouchDetail( GameObject obj )
	{
		// The list item is looked up from the tapped object to get its dungeon.
		euiDungeonListItem uiDungeon = Earth.ListUI.GetItem<euiDungeonListItem>( obj );

		// こっちの画面を隠しちゃう
		euiDungeonDetail detail = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonDetail>();
		// Detail hides this scene's root and the dungeon list without ending them, and
		// TouchBackDetail shows them again.
		if( detail != null ){
			// ダンジョンの詳細情報を開いちゃう
			DispMode = eDispMode.Detail;

			// 忘れずに
			uiUtil.SetActive( mTrans, false );

			// ダンジョン一覧もCloseさせちゃう
			euiDungeonList list = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonList>();
			if( list != null ){
				list.DispOff();
			}

			detail.Dungeon = uiDungeon.Dungeon;
			detail.ObjIcon = m_ObjIcon;			// NPCなのでダンジョンに置き換える必要があるよ
			// Closing the detail runs OnTouchBack, which in Detail mode reopens the list.
			detail.OnEndAction = OnTouchBack;

			detail.StartScene();
			detail.Disp();
		}
	}

	/// <summary>
	/// The room index is the name of the tapped object's great-grandparent minus one; for example,
	/// a name of 1 selects m_RoomList[0]. Out-of-range values do nothing, and int.Parse throws on a
	/// name that is not a number.
	/// </summary>
	public void OnTouchRoomDetail(GameObject obj)
	{
        int tmp = int.Parse(obj.transform.parent.parent.parent.name)-1;
        if (tmp > -1 && tmp < m_RoomList.Count)
        {
            euiDungeonRoomDetail detail = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonRoomDetail>();
            if (detail != null)
            {
                DispMode = eDispMode.Detail;
                uiUtil.SetActive(mTrans, false);

                // ダンジョン一覧もCloseさせちゃう
                euiDungeonParty list = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonParty>();
                if (list != null)
                {
                    list.DispOff();
                }

                // Passes the tapped room's entry to the detail scene.
                detail.RoomInfo = m_RoomList[tmp];

                detail.StartScene();
                detail.Disp();
            }
        }
	}

	//---------------------------------------------
	// OnTouchFriend
	public void OnTouchFriend( GameObject obj )
	{
		// アバター更新中は受け付けない
		if( m_UpdateAvatarCor != null ){
			// Taps are ignored while an avatar is still being built, so member data is not rebuilt
			// twice at once.
			return;
		}

		SetEnabledEnterBtn( true );

		// 同じキャラなら何もしない
		string userId = obj.transform.parent.parent.name;
		// A second tap on the same entry returns early; decide has already been enabled above.
		if( m_SelectUserId != userId ){
			m_SelectUserId = userId;
		}else{
			return;
		}

		euiDungeonFriend friendUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonFriend>();
		if( friendUi != null ){
			friendUi.SetActiveCursor( userId );

			if( IsMultiMode ){
				// 自分のパーティから選択
				m_UpdateAvatarCor = UpdateMemberAvatar( int.Parse( userId.Split( '_' )[1] ) + 1 );
				CoroutineMng.Start( m_UpdateAvatarCor );
			}else{
				commMember member = friendUi.GetUserInfo( userId );
				// Single play builds the tapped friend's member; the type decides the friend, NPC
				// and friend-request flags.
				int type = (int)friendUi.GetUserType( userId );

				m_UpdateAvatarCor = UpdateMemberAvatar( member, type );
				CoroutineMng.Start( m_UpdateAvatarCor );
			}
		}
	}

	//---------------------------------------------
	// UpdateMemberAvatar
	private IEnumerator UpdateMemberAvatar( commMember data, int type )
	{
		// Polls until the member database lock is taken. Every path below reaches Unlock, because
		// nothing returns early after this point.
		uint lockId = 0;
		while( !SingletonMonoBehaviour<dbMember>.instance.Lock( ref lockId ) ){
			yield return null;
		}

		// 自分自身は登録しない
		if( SingletonMonoBehaviour<dbUser>.instance.GetUserCode( null ) != data.userCode ){
			// Type 1 marks a friend and type 2 an NPC; type 0 sets friendReq on the built member
			// below.
			m_IsFriend = ( type == 1 );
			m_IsNpc = ( type == 2 );

			// アバターの準備が終わるまで待つ
			AvatarModel model = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar( GAMEDEFINE.PARTY_MEMBER_MAX - 1 );
			// Waits for the last party avatar slot to be ready before replacing its data.
			if( model != null ){
				while( !model.IsReady() ){
					yield return null;
				}
			}

			// サーバー情報からメンバーを作成
			yield return CoroutineMng.Start( SingletonMonoBehaviour<dbMember>.instance.BuiltMembarWithServerInfo( 1, GAMEDEFINE.PARTY_MEMBER_MAX, data, false ) );

			// The member is built into sub party 1 at slot PARTY_MEMBER_MAX, the slot read back
			// here and by ExecMissionStart.
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1, GAMEDEFINE.PARTY_MEMBER_MAX );
			if( member != null ){
				member.friendReq = ( type == 0 );
			}

			// 装備画面の更新
			euiPartyEquipAvaterMode avaterUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyEquipAvaterMode>();
			if( avaterUi != null ){
				while( !avaterUi.isInit ){
					yield return null;
				}
				// Waits for the equip scene's init before refreshing the support slot, then
				// requests a collection with the value 10.
				avaterUi.UpdateEquipTargetInfo( GAMEDEFINE.PARTY_MEMBER_MAX );
				avaterUi.GCRequest( 10 );
			}

			if( model != null ){
				while( !model.IsReady() ){
					yield return null;
				}
			}

			euiDungeonFriend friendUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonFriend>();
			if( friendUi != null ){
				// Records that a support member has been built at least once.
				friendUi.IsSupportInitializedLeastOnce = true;
			}
		}

		SingletonMonoBehaviour<dbMember>.instance.Unlock( lockId );

		m_UpdateAvatarCor = null;
	}

	//---------------------------------------------
	// UpdateMemberAvatar（マルチ）
	private IEnumerator UpdateMemberAvatar( int partyOrder )
	{
		// Stored first so PartyCreate uses the chosen order even if the equip scene is missing.
		m_MultiPartyOrder = partyOrder;

		uint lockId = 0;
		while( !SingletonMonoBehaviour<dbMember>.instance.Lock( ref lockId ) ){
			yield return null;
		}

		euiPartyEquipAvaterMode avaterUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyEquipAvaterMode>();
		if( avaterUi != null ){
			while( !avaterUi.isInit ){
				yield return null;
			}
			avaterUi.UpdateEquipTargetInfo( partyOrder );
			avaterUi.GCRequest( 10 );

			// The party order is also passed to the multiplayer scene, but only when the equip
			// scene exists.
			Earth.Multi.Scene.SetPartyOrder( partyOrder );
		}

		SingletonMonoBehaviour<dbMember>.instance.Unlock( lockId );

		m_UpdateAvatarCor = null;
	}

	//---------------------------------------------
	// ExecMissionStart
	private void ExecMissionStart()
	{
		// Menuは戦闘開始と一緒に消す
		Earth.TopUI.Menu.DispOff();

        // The run is recorded by UpdateBeBack only while the dungeon is still within its period.
        if (DungeonInfo.isCanChallengeWithinThePeriod)
        {
            DungeonInfo.UpdateBeBack();
        }
        // ーーー
        if (IsMultiMode)
        {
            // Multi play opens the lobby, and the room handles the party; the item and food setup
            // below is single-play only.
            Earth.Multi.Scene.LobbyOpen();
        }
        else
        {
            euiDungeonStarting starting = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonStarting>();
            if (starting != null)
            {
                //-----------------------------------------
                // パーティ登録

                // item
                List<infoItem> plates = starting.ItemSlotList;

                // Drops repeated item ids and keeps the first. For example, slots A, B, A become
                // A, B. A copy is iterated because the list is changed inside the loop.
                List<string> checkItem = new List<string>();
                foreach (infoItem i in plates.ToArray())
                {
                    if (checkItem.Contains(i.mItem.id))
                    {
                        plates.Remove(i);
                    }
                    else
                    {
                        checkItem.Add(i.mItem.id);
                    }
                }

                // food
                List<string> foods = starting.FoodSlotList;

                entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, GAMEDEFINE.PARTY_MEMBER_MAX);
                if (member != null)
                {
                    string foodId = null;
                    if (foods.Count != 0)
                    {
                        // The first food slot is passed on separately; with no food it stays null.
                        foodId = foods[0];
                    }

                    // 防衛編成へご飯を設定する
                    SubPartyUI.SetupMission(1, plates, foods, foodId,
                        m_IsFriend, m_IsNpc ? (string)null : member.userid);

                    // とりあえずクリアするか
                    SingletonMonoBehaviour<dbUser>.instance.ClrBaggageFood();
                }
            }
        }

		//-----------------------------------------
		// パーティ選択を閉じます
		CloseList( eDispMode.Friend );

		// 開始を閉じます
		CloseList( eDispMode.Starting );

		// 基本リストは当然閉じます
		CloseList( eDispMode.Dungeon );

		// ここで単一のみQuestをActiveからはずそうか
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuest>();

		// The quest scene and this scene end, leaving only the battle flow.
		EndScene();
		// あとは、戦闘するだけぽ
	}

	//---------------------------------------------
	// ChangeDispModeScene
	private void ChangeDispModeScene( eDispMode mode )
	{
		// 前の画面をクローズ
		CloseList( DispMode );

		// 画面区分の変更
		DispMode = mode;

		// 次の画面をオープン
		OpenList( DispMode );
	}

	//---------------------------------------------
	// OpenList
	private void OpenList( eDispMode mode )
	{
		// 次のシーンを表示にします
		switch( mode ){
		// Opens the child scene that matches the mode.
		case eDispMode.Party:		OpenPartyList();		break;
		case eDispMode.Dungeon:		OpenDungeonList();		break;
		case eDispMode.Detail:		OpenDetail();			break;
		case eDispMode.Friend:		OpenSupportList();		break;
		case eDispMode.Select:		OpenSelectItemList();	break;
		case eDispMode.Starting:	OpenStarting();			break;
		}
	}

	//---------------------------------------------
	// OpenPartyList
	private void OpenPartyList()
	{
		if( mTrans != null ){
			// The room list needs update (search again) and back but no decide.
			uiUtil.SetActive( mTrans, "Btn_OK", false );

			uiUtil.SetActive( mTrans, "Btn_Update", true );
			uiUtil.SetActive( mTrans, "Button_Back", true );
			uiUtil.SetActive( mTrans, "Head_Offset", true );
			uiUtil.SetActive( mTrans, "Offset", false );
			uiUtil.SetActive( mTrans, "Offset2", false );
			uiUtil.SetActive( mTrans, "Txt_Label", false );
		}

		// 新規にシーンを開きます
		euiDungeonParty dungeonParty = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonParty>();
		if( dungeonParty != null ){
			// The room party scene gets the current room list before it starts.
			dungeonParty.RoomList = m_RoomList;

			dungeonParty.StartScene();
			dungeonParty.Disp();
		}
	}

	//---------------------------------------------
	// OpenDungeonList
	private void OpenDungeonList()
	{
		if( mTrans != null ){
			// The dungeon list shows the normal header and the scenario button.
			uiUtil.SetActive( mTrans, "Btn_OK", false );
			uiUtil.SetActive( mTrans, "Btn_Update", false );
			uiUtil.SetActive( mTrans, "Button_Back", true );
			uiUtil.SetActive( mTrans, "Head_Offset", false );
			uiUtil.SetActive( mTrans, "Offset", true );
			uiUtil.SetActive( mTrans, "Offset2", false );
			uiUtil.SetActive( mTrans, "Offset/Head_Paper/Icon_Btn", true );
			uiUtil.SetActive( mTrans, "Txt_Label", false );
            // ミニュクエストのアイコンをタッチしちゃダメです
            entityQuest quest = SingletonMonoBehaviour<dbQuest>.instance.GetFromObjectId(SingletonMonoBehaviour<nguiMng>.instance.missionObjID);

            // The scenario button stays only for story and side quests that are not complete;
            // other categories hide it. With no quest for the object, it stays shown.
            if (quest != null)
            {
                if (quest.category == (int)eQUEST_CATEGORY.STORY || quest.category == (int)eQUEST_CATEGORY.SIDE)
                {
                    entityQuestUser questUser = SingletonMonoBehaviour<dbQuestUser>.instance.Get(quest.id);
                    if (questUser != null)
                    {
                        if (questUser.progress == eQUEST_PROGRESS.COMPLETE)
                        {
                            uiUtil.SetActive(mTrans, "Offset/Head_Paper/Icon_Btn", false);
                        }
                    }
                }
                else
                {
                    uiUtil.SetActive(mTrans, "Offset/Head_Paper/Icon_Btn", false);
                }
            }
		}

		euiDungeonList dungeonList = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonList>();
		if( dungeonList != null ){
			// The list scene is given this scene's dungeon list before StartScene.
			dungeonList.DungeonList = m_entityList;

			dungeonList.StartScene();
			dungeonList.Disp();
		}
	}

	//---------------------------------------------
	// OpenDetail
	private void OpenDetail()
	{
		// 新規にシーンを開きます
		euiDungeonDetail detail = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonDetail>();
		if( detail != null ){
			// Starts and shows the detail scene.
			detail.StartScene();
			detail.Disp();
		}
	}

	//---------------------------------------------
	//! OpenSupportList
	private void OpenSupportList()
	{
        // baseのみ優先度をさげる
        int baseRenderQueue = nguiMng.instance.GetRenderQueue<euiPartyEquipAvaterMode>();
        // Puts this scene 100 render-queue steps above the equip view, so its buttons sit over the
        // avatar view.
        nguiMng.instance.SetRenderQueue(this, baseRenderQueue + 100);

		// 決定ボタンは無機質化する
		SetEnabledEnterBtn( false );

		// 装備開始
		Earth.PartyUI.EquipAvaterMode.OpenSupportMode( 1, GAMEDEFINE.PARTY_MEMBER_MAX, null );

		if( mTrans != null ){
			uiUtil.SetActive( mTrans, "Btn_OK", true );
			uiUtil.SetActive( mTrans, "Head_Offset", false );
			uiUtil.SetActive( mTrans, "Offset", false );
			uiUtil.SetActive( mTrans, "Offset2", false );

            if (!IsMultiMode)
            {
                // Single play shows the update button and, once the equip view is up, the helper
                // text. Multi play hides both.
                uiUtil.SetActive(mTrans, "Btn_Update", true);

                StartWaitDispHelperTxtLabel();
            }
            else
            {
                uiUtil.SetActive(mTrans, "Btn_Update", false);
                uiUtil.SetActive(mTrans, "Txt_Label", false);
            }
		}

		// UI画面開始
		euiDungeonFriend friendUi = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonFriend>();
		if( friendUi != null ){

			// フレンド選択画面を最上部に持ってくる
			SingletonMonoBehaviour<nguiMng>.instance.DispTopUI( friendUi );

			// The friend scene is brought to the top and given the mode and both member lists
			// before it starts.
			friendUi.IsMultiMode = IsMultiMode;
			friendUi.FriendList = m_FriendList;
			friendUi.SupportList = m_SupportList;
			friendUi.StartScene();
			friendUi.Disp();
		}
	}

    /// <summary>
    /// Stops any running helper-label wait before starting a new one, so only one can run at a
    /// time.
    /// </summary>
    private void StartWaitDispHelperTxtLabel()
    {
        StopWaitDispHelperTxtLabel();
        m_WaitDispHelperTxtLabel = WaitDispHelperTxtLabel();
        CoroutineMng.Start(m_WaitDispHelperTxtLabel);
    }
    /// <summary>
    /// Stops the wait if one is running and clears the handle either way.
    /// </summary>
    private void StopWaitDispHelperTxtLabel()
    {
        if (m_WaitDispHelperTxtLabel != null) CoroutineMng.Stop(m_WaitDispHelperTxtLabel);

        m_WaitDispHelperTxtLabel = null;
    }
    /// <summary>
    /// Waits one frame, then until the equip scene exists, is initialized and is active, and shows
    /// the helper text in single play only.
    /// </summary>
    private IEnumerator WaitDispHelperTxtLabel()
    {
        yield return null;
        
        while (nguiMng.instance.GetScene<euiPartyEquipAvaterMode>() == null)
        {
            yield return null;
        }

        euiPartyEquipAvaterMode avaterUi = nguiMng.instance.GetScene<euiPartyEquipAvaterMode>();

        while (avaterUi.isInit == false || avaterUi.IsActive() == false)
        {
            yield return null;
        }
        
        if (!IsMultiMode)
        {
            if (mTrans != null)
            {
                uiUtil.SetActive(mTrans, "Txt_Label", true);
            }
        }

        m_WaitDispHelperTxtLabel = null;
        yield break;
    }

	//---------------------------------------------
	private void OpenSelectItemList()
	{
		// リセットしておこう
		nguiMng.instance.SetRenderQueueDefault( this );

		if( mTrans != null ){
			uiUtil.SetActive( mTrans, "Btn_Update", false );
			uiUtil.SetActive( mTrans, "Btn_OK", false );
			uiUtil.SetActive( mTrans, "Txt_Label", false );
			uiUtil.SetActive( mTrans, "Head_Offset", false );

			// アドバイスがあったら切り替える
			if( SingletonMonoBehaviour<msgMng>.instance.ExistsId( DungeonInfo.objectId + "_" + DungeonInfo.index + "_ADVICE" ) ){
				// When an advice message exists for this dungeon (id made from objectId, index and
				// "_ADVICE"), Offset2 shows it instead of the normal header.
				uiUtil.SetActive( mTrans, "Offset", false );
				uiUtil.SetActive( mTrans, "Offset2", true );
				uiUtil.SetLabelMsg( mTrans, "Offset2/Txt_Label", SingletonMonoBehaviour<msgMng>.instance.GetMsg( DungeonInfo.objectId + "_" + DungeonInfo.index + "_ADVICE" ) );
			}else{
				uiUtil.SetActive( mTrans, "Offset", true );
				// Without advice, the normal header is kept but the scenario button is hidden.
				uiUtil.SetActive( mTrans, "Offset/Head_Paper/Icon_Btn", false );

				uiUtil.SetActive( mTrans, "Offset2", false );
			}
		}

		euiDungeonItemSelect itemSelectUi = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonItemSelect>();

		if( itemSelectUi != null )
		{
			SingletonMonoBehaviour<nguiMng>.instance.DispTopUI( itemSelectUi );

			// The selection scene's finish action is OnTouchNext, which moves from items to food
			// and then on.
			itemSelectUi.OnEndAction = OnTouchNext;

			itemSelectUi.StartScene();
			itemSelectUi.Disp();

			// Returning to Select while already in the food step reopens the food window.
			if( SubDispMode == eSubDispMode.Food ){
				itemSelectUi.DispFoodWindow();
			}

		}
	}

	//---------------------------------------------
	// OpenStarting
	private void OpenStarting()
	{
		// 新規にシーンを開きます
		euiDungeonStarting starting = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonStarting>();
		if( starting != null ){
			// Starts and shows the starting scene, which holds the item and food slots that
			// ExecMissionStart reads.
			starting.StartScene();
			starting.Disp();
		}
	}

	//---------------------------------------------
	// OnTouchNext
	public void OnTouchNext( GameObject obj )
	{
		// The first Next moves from the item step to the food step.
		if( SubDispMode == eSubDispMode.Item ){
            euiDungeonItemSelect itemSelectUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonItemSelect>();

            if (itemSelectUi != null)
            {
                SubDispMode = eSubDispMode.Food;

                itemSelectUi.DispFoodWindow();
            }
		}else{
            if (IsMultiMode)
            {
                // With no rooms, the player creates a room; otherwise they join one. Joining
                // connects with an empty key and starts at once.
                if (0 == m_RoomList.Count)
                {
                    //ルームがないときだけ動くように
                    CoroutineMng.Start(PartyCreate());
                }
                else
                {
                    // 入る前からつなげておく
                    Earth.Multi.Session.Connect(string.Empty, false);
                    ExecMissionStart();
                }
            }
            else
            {
			    // 登録先が違うので間違いを正しましょう
			    ChangeDispModeScene( eDispMode.Starting );
            }
		}
	}

    /// <summary>
    /// Creates a room step by step: token, GPS fix, food, public key, create, modify with location,
    /// member and dungeon, then ready. Each step marks CREATE pending and is awaited; any failure
    /// unlocks the screen and shows a dialog. On success the session connects with m_en and the run
    /// starts.
    /// </summary>
    private IEnumerator PartyCreate()
    {
        // ロックする（流石に厳しい・・・3秒くらいだから仕方ないかな）
        Earth.LoadingView.Disp(true);
        SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

        #region Connect
        // ----
        m_eStateList[eRequest.CREATE] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.m_multiToken = string.Empty;
        SingletonMonoBehaviour<SessionMng>.instance.MultibattleCreateToken(
                new CBCommData((CommData data) =>
                {
                    if (data.IsSuccess())
                    {
                        SessionUtil.JsonToMultibattleCreateToken(data);
                        m_eStateList[eRequest.CREATE] = eState.NONE;
                    }
                    else
                    {
                        m_eStateList[eRequest.CREATE] = eState.FAILED;
                    }
                }
            ));
        // ----
        #endregion Connect
        // 待機
        while (isConnect) yield return null;
        // エラーぽ
        if (false == isSuccess)
        {
            // アンロック
            Earth.LoadingView.DispOff(true);
            // A token failure also ends the multiplayer scene; the later failures do not.
            SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

            // ダイアログ
            Earth.Dialog.Disp("ERROR_MULTI_0003", delegate(bool ok) {
                Earth.UI.SceneMode = eUISceneMode.Party;
                Earth.Multi.Scene.End();
                EndScene();
            });
            yield break;
        }

        //-----------------------------------------
        //-----------------------------------------
        // GPSの情報
        //-----------------------------------------
        float flat = 0f;
        float flon = 0f;
        bool searchCmp = false;
        bool searchErr = false;

        // Same GPS handling as in SceneMain. Here a failure only shows the dialog and keeps the
        // scene open.
        if (Earth.Multi.GPS.Is() == 0)
        {
            yield return CoroutineMng.Start(Earth.Multi.GPS.Search((bool ret) =>
            {
                if (ret)
                {
                    Earth.Multi.GPS.GetLocation(out flat, out flon);
                }
                else searchErr = true;

                searchCmp = true;
            }));
        }
        else if (Earth.Multi.GPS.Is() == 1)
        {
            searchCmp = true;
        }
        else
        {
            searchErr = true;
            searchCmp = true;
        }

        while (false == searchCmp) yield return null;

        if (searchErr)
        {
            // アンロック
            Earth.LoadingView.DispOff(true);
            SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

            // ダイアログ
            Earth.Dialog.Disp("ERROR_MULTI_0002");
            yield break;
        }

        string foodId = null;

        infoItem slotFood = SingletonMonoBehaviour<dbUser>.instance.GetBaggageFood();
        // Food is sent only when the baggage food is still owned with a count above 0; otherwise
        // null goes to the room.
        if (slotFood != null)
        {
            // 実際のアイテムデータ
            infoItem userFood = SingletonMonoBehaviour<dbUser>.instance.GetItem(slotFood.mItem.id);

            if (userFood != null && 0 < userFood.num)
            {
                foodId = slotFood.mItem.id;
            }
        }
        // Keyの取得
        GetPublicKey();

        while (isConnect) yield return null;

        // ルーム作成前プロセス
        if (isSuccess)
        {
            // RequestRoomCreateinit sends the key stored by GetPublicKey, so it must run after
            // that step succeeds.
            RequestRoomCreateinit();
            while (isConnect) yield return null;
        }

        if (isSuccess)
        {
            // The member at the chosen party order supplies the character id for the room.
            entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, m_MultiPartyOrder);
            	
            RequestRoomCreate(flat, flon, member.characterId, foodId, DungeonInfo.objectId, DungeonInfo.index, Earth.Multi.GPS.Is() == 0);
            while (isConnect) yield return null;
        }

        // アンロック
        Earth.LoadingView.DispOff(true);

        // An empty room name after the modify step also counts as failure.
        if (!isSuccess || string.IsNullOrEmpty(SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName))
        {
            SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

            Earth.Dialog.Disp("ERROR_MULTI_0003", delegate(bool ok) {
                // ルーム作成失敗
                Earth.UI.SceneMode = eUISceneMode.Party;
                EndScene();

            });
            yield break;
        }

        // 先ルーム準備
        m_eStateList[eRequest.CREATE] = eState.CONNECT;
        // Marks the created room as ready; the room name from the earlier steps is sent with it.
        SingletonMonoBehaviour<SessionMng>.instance.RoomReadyRoom(new CBCommData((data) =>
        {
            if (data.IsSuccess())
            {
                m_eStateList[eRequest.CREATE] = eState.NONE;
            }
            else
            {
                m_eStateList[eRequest.CREATE] = eState.FAILED;
            }
        }), SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName, false);

        while (isConnect) yield return null;

        if (!isSuccess)
        {
            SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

            Earth.Dialog.Disp("ERROR_MULTI_0003", delegate(bool ok) {
                Earth.UI.SceneMode = eUISceneMode.Party;
                EndScene();
            });
            yield break;
        }

        // -----------------------

        SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
        // 繋げておく
        Earth.Multi.Session.Connect(m_en, true);

        // -----------------------
        ExecMissionStart();
    }

	//---------------------------------------------
	public void OnTouchStart( GameObject obj )
	{
		// ダンジョンに挑戦できるかチェック
		if( !DungeonInfo.isCanChallengeWithinThePeriod ){
			// The period is checked again here, since time may have passed since the list was
			// shown.
			Earth.Dialog.Disp( "SYS_DUNGEON_EVENT_TIME_OVER" );
			return;
		}

        // A dungeon with an item cost shows the use-item scene, and the run starts only if it
        // reports true.
        if (!string.IsNullOrEmpty(DungeonInfo.itemId))
        {
            // アイテム使います
            // アイテム選択画面に飛ばずに戦闘開始させずにアイテム消費画面をかませちゃいます
            euiDungeonUseItem scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonUseItem>();
            if (scene != null)
            {
                scene.SetUseItemInfo(DungeonInfo.itemId, DungeonInfo.itemCnt);
                scene.StartScene();
                scene.Open((bool ret) =>
                {
                    if (ret)
                    {
                        ExecMissionStart();
                    }
                });
            }
        }
        else
        {
		    ExecMissionStart();
        }
	}


    /// <summary>
    /// The room index is the tapped panel's grandparent name minus one. Out-of-range values return
    /// early, and the try block swallows any exception, including a name that is not a number.
    /// </summary>
    public void OnTouchPartyPanel(GameObject obj)
    {
        if (null == m_RoomList) return;
        if (0 == m_RoomList.Count) return;

        int roomIndex = int.Parse(obj.transform.parent.parent.name) - 1;

        if (roomIndex < 0 || m_RoomList.Count - 1 < roomIndex)
        {
            return;
        }

        try
        {
            // The room's id, socket address, sub port and world go into the shared multiplayer and
            // session state for the later connect.
            SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName = m_RoomList[roomIndex].roomId;
            SingletonMonoBehaviour<MultiPlayMng>.instance.sSocketUrl = m_RoomList[roomIndex].socketUrl;
            SingletonMonoBehaviour<MultiPlayMng>.instance.sSocketSubPort = m_RoomList[roomIndex].socketSubPort;

            // FQDN
            SingletonMonoBehaviour<SessionMng>.instance.m_multiFQDN = m_RoomList[roomIndex].world;

            Earth.Multi.Scene.SetStoryLeaderId(m_RoomList[roomIndex].storyLeader);
            // DungeonInfo is looked up from the room's object id and index before friend selection
            // opens.
            DungeonInfo = SingletonMonoBehaviour<dbDungeon>.instance.Get(m_RoomList[roomIndex].objectId, m_RoomList[roomIndex].index);

            ChangeDispModeScene(eDispMode.Friend);
        }
        catch
        {
            // ここには来ないはずだが・・・
            return;
        }
    }

    //---------------------------------------------
	// CloseList
	private void CloseList( eDispMode mode )
	{
		euiScene next = null;

		switch( mode ){
		case eDispMode.Party:		next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonParty>();			break;
		case eDispMode.Dungeon:		next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonList>();				break;
		// In multi play a quest detail uses the dungeon detail scene and a room uses the room
		// detail scene.
		case eDispMode.Detail:
            if (IsMultiMode)
            {
                if (IsQuest)
                {
                    next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonDetail>();
                }
                else
                {
                    next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonRoomDetail>();
                }
            }
            else
            {
                next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonDetail>();
            }
            break;
		case eDispMode.Friend:		next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonFriend>();			break;
		case eDispMode.Select:		next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonItemSelect>();		break;
		case eDispMode.Starting:	next = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonStarting>();			break;
        }

		// もしあったら終わらせちゃう
		if( next != null ){
			// A mode whose scene is not open is a no-op.
			next.EndScene();
		}
	}

    //--------------------------------------------------------------
	// クエストのObjIdかどうかをチェック
	private bool IsQuestID( string objectId )
	{
        // Checks whether the object id is a quest id.
        return TestData.IsQuestID(objectId);
	}

	//---------------------------------------------
	// QuestTalkForDungeon
	// 会話シナリオ呼出用
	public void QuestTalkForDungeon( string objectId, bool isFirst, bool isButton )
	{
		//-----------------------------------------
		// 有効なクエストIDかどうかをチェック
		if( !IsQuestID( objectId ) ){
			// クエストIDじゃないみたいだよ・・・
			return;
		}
		
		// Runs the object's talk function through the Lua manager.
		SingletonMonoBehaviour<LuaMng>.instance.CreateFromObjectId( objectId, LuaMng.eReservedFunction.Object_Talk );
	}
    #region MULTI
    /// <summary>
    /// ルーム一覧を取得
    /// </summary>
    /// <param name="gps">0:取得する 1:取得しない</param>
    /// <param name="flat">緯度</param>
    /// <param name="flon">経度</param>
    private void RequestRoomList(int gps, float flat = 0f, float flon = 0f)
    {
        // The callback assigns a new list, so this Clear only empties the old list object.
        m_RoomList.Clear();

        m_eStateList[eRequest.ROOM] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.RoomSearchRoom(
                new CBCommData((CommData data) =>
                {
                    if (data.IsSuccess())
                    {
                        m_eStateList[eRequest.ROOM] = eState.NONE;
                        m_RoomList = SessionUtil.JsonToExplorationMultiSearchRoomList(data);
                    }
                    else
                    {
                        m_eStateList[eRequest.ROOM] = eState.FAILED;
                    }
                }
            ), flat, flon, gps);
    }

    private void GetPublicKey()
    {
        // On success the key and seed from the reply are stored through NetworkUtil for
        // RequestRoomCreateinit.
        m_eStateList[eRequest.CREATE] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.GetPublicKey(
                new CBCommData((CommData data) =>
                {
                    if (data.IsSuccess())
                    {
                        m_eStateList[eRequest.CREATE] = eState.NONE;
                        string key = null, seed = null;
                        SessionUtil.JsonToPublicKey(data, ref key, ref seed);
                        NetworkUtil.SetRoomSeed(key, seed);
                    }
                    else
                    {
                        m_eStateList[eRequest.CREATE] = eState.FAILED;
                    }
                }
            ));
    }
    /// <summary>
    /// Sends the encrypted key and stores the create reply through SessionUtil.
    /// </summary>
    private void RequestRoomCreateinit()
    {
        m_eStateList[eRequest.CREATE] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.RoomCreateRoom(
                new CBCommData((CommData data) =>
                {
                    if (data.IsSuccess())
                    {
                        m_eStateList[eRequest.CREATE] = eState.NONE;
                        SessionUtil.JsonToExplorationRoomCreateRoom(data);
                    }
                    else
                    {
                        m_eStateList[eRequest.CREATE] = eState.FAILED;
                    }
                }
            ),
                NetworkUtil.GetEncryptedKey()
            );
    }
    /// <summary>
    /// Sends the location, room name, character, food and dungeon. The reply's value is kept in
    /// m_en for the later connect.
    /// </summary>
    private void RequestRoomCreate(float flat, float flon, long characterId, string foodId, string objectId, int index, bool isLocation)
    {
        m_eStateList[eRequest.CREATE] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.RoomModifyRoom(
                new CBCommData((CommData data) =>
                {
                    if (data.IsSuccess())
                    {
                        m_eStateList[eRequest.CREATE] = eState.NONE;
                        m_en = SessionUtil.JsonToExplorationRoomModifyRoom(data);
                    }
                    else
                    {
                        m_eStateList[eRequest.CREATE] = eState.FAILED;
                    }
                }
            ), flat, flon, SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName, characterId, foodId, objectId, index, isLocation);
    }
    #endregion
}
