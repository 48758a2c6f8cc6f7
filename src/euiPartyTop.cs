/*
 * Runs the home screen. SceneMain builds the 3D background, a full-screen touch catcher and the
 * model controller, starts loading the overlay UIs, and then marks the scene initialised.
 * SetVisible later drives DoDisp or DoDispOff, and both wait for that setup. Buttons, banners,
 * arrows and character taps open sub-screens only while IsSceneBusy is false, and each sub-screen
 * sets a bit in sceneStates until its close path clears it. Screens that replace the home hide it
 * first and reopen it through the static OnCloseUIStaticAction, and every coroutine goes through
 * StartUpdate so FinalizeScene can stop them all.
 */
#define ENABLE_TOOLBOXBUTTON_ON_HOME
#define ENABLE_MULTIBUTTON_ON_HOME
#define ENABLE_KIRAKIRA_UI

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Earth;
using Earth.PartyUI;
using Earth.PartyUI.Extentions;
using Earth.NoticeUI;
using Earth.LoginUI;

/// <summary>
/// ホーム画面.
/// </summary>
public class euiPartyTop : euiScene
{
    /// <summary>
    /// シーンのステート
    /// </summary>
	private const int SceneStateMenu = 0;
	/// <summary>
	/// Each SceneState constant is a bit index into sceneStates, and SceneStateMax (12) is the bit
	/// count. While any bit is set, IsIdleSceneState returns false and IsSceneBusy refuses new
	/// taps. The menu, present, news, achievement, status, class-change, moving and wait bits are
	/// cleared again by close, move-end or handoff code.
	/// </summary>
	private const int SceneStatePresent = 1;
	private const int SceneStateNews = 2;
	private const int SceneStateEquip = 3;
	private const int SceneStateConnect = 4;
	private const int SceneStateWaitDispOffEnd = 5;
	private const int SceneStateFriend = 6;
	private const int SceneStateMulti = 7;
	private const int SceneStateClassChange = 8;
	private const int SceneStateAchievement = 9;
	private const int SceneStateStatus = 10;
	private const int SceneStateMoving = 11;
	private const int SceneStateMax = 12;

    /// <summary>
    /// These are unscaled UI units, multiplied by uiUtil.screenScale when the tool-box button is
    /// placed; at scale 1.5 the button lands at (273, -288).
    /// </summary>
    private const float ToolButtonOffsetX = 182f;    // ツールボタンのオフセット位置.
    private const float ToolButtonOffsetY = -192f;    // ツールボタンのオフセット位置.
    private const float MultiButtonOffsetY = -92f;    // 救助ボタンのオフセット位置.

	/// <summary>
	/// SceneMain adds this to the scene object and calls Initialize(2.0f); Update reads finger data
	/// from it only while it is enabled.
	/// </summary>
	private PointingMng			pointingMng;		//!< ポインティングマネージャ.
	private PartyTopModelController		modelController;	//!< 3Dモデルコントローラ.
    /// <summary>
    /// Holds one board per party slot, keyed 1 to GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; centerOrder
    /// and HomeChara.partyOrder index it, and it goes back to null if loading fails.
    /// </summary>
    private Dictionary<int, euiPartyTopCharaInfo> charaInfoUITable;    // キャラ情報UIテーブル.

	private nguiObject		buttonUI;
	private nguiObject		button_equipUI;

	private Earth.PartyUI.HomeInternal.HomeMenu	homeMenuView;	//!< ホームメニュー.

	private euiPartyTopBanner	bannerUI;			//!< バナーUI.
	private euiPartyTopBack3D	back3DUI;			//!< 3D背景UI.
	private euiPartyTopStatus	statusUI;			//!< ステータスUI.
	private euiPartyTopArrow arrowUI;				//!< 矢印UI.
	private euiSmallMedal medalUI;					//!< メダル枚数UI.
    private euiClassFavWeapon classFavWeaponUI;     //!< 得意武器表示UI.
    /// <summary>
    /// m_Active is true from DoDisp's start until DoDispOff has hidden everything; DoOpenFriendUI
    /// and DoOpenChangeEquipWeaponUI poll it. isTitleMode_ backs IsTitleMode, and
    /// DoCheckIntteraptEvent waits in its first loop while it is true.
    /// </summary>
    private bool

        m_Active
        , isTitleMode_
        ;

	/// <summary>
	/// Keeps every IEnumerator passed to StartUpdate so StopUpdate can stop them; it is created on
	/// first use and set back to null by StopUpdate.
	/// </summary>
	private List<IEnumerator>		m_update;								//!< 画面更新コルーチン更新用.

	// 配置するパーティ.
	public int				partyNum = 1;							//!< 表示するプレイヤーパーティ数.
	/// <summary>
	/// Holds the 1-based party order of the character in front. Swipes and arrow taps move it with
	/// GetNextOrder or GetPrevOrder, and a character tap sets it directly; the status, equipment
	/// and class-change screens open for this order.
	/// </summary>
	private int				centerOrder = 1;						//!< センター表示のキャラID.

	/// <summary>
	/// Sized to SceneStateMax and indexed by the SceneState constants; all bits start false.
	/// </summary>
	private System.Collections.BitArray	sceneStates = new System.Collections.BitArray(SceneStateMax);		//!< シーンのステート.

    /// <summary>フレンドリクエスト一覧</summary>
    public List<commMember> friendPendingDataList;

    /// <summary>起動またはリロード時のロード優先度</summary>
    public override int loadPriority { get { return SceneStateStatus; } }

	//!< シーン管理用メインコルーチン.
	protected override IEnumerator SceneMain()
	{
		// マルチプレイ情報初期化.
		SingletonMonoBehaviour<MultiPlayMng>.instance.initMulti();

		// 初期化完了フラグ.
		isInit     = false;
		// Clearing both flags makes DoWaitInitialSetup block until setup below finishes. It also
		// lets the first SetVisible(true) pass its same-value check.
		m_visible  = false;

		// 3Dの背景を表示してから、モデルコントローラを取得する.
		back3DUI = SingletonMonoBehaviour<nguiMng>.instance.StartScene<euiPartyTopBack3D>();
        back3DUI.partyTopUI = this;

		// ポインティング.
		this.pointingMng = NGUITools.AddMissingComponent<PointingMng>( this.gameObject );
		// InitializePointingParam resets centerOrder to 1 and clears the swipe flags, so every
		// start begins with slot 1 in front.
		this.pointingMng.Initialize( 2.0f );
		this.InitializePointingParam();
		
		// 頂点用コンポーネントを追加して画面サイズぶんのキャプチャ.
		GameObject posObj = euiLayoutBase.CreateGameObject("PointingBase");
		uiUtil.SetParent( posObj, this.gameObject );
		// The catcher is a screen-sized collider at depth -1, so it ranks below the home widgets;
		// touches it receives feed the swipe flags and the character hit test.
		posObj.AddComponent<BoxCollider>();
		EarthUIWidget widget = posObj.AddComponent<EarthUIWidget>();
		widget.SetDimensions( Screen.width, Screen.height );
		widget.ResizeCollider();
		widget.depth = -1;

		// タッチイベントを追加.
		EarthUIButton btn = posObj.AddComponent<EarthUIButton>();
		euiButton.SetSE( posObj, null );
		// Press and release only set flags that Update reads. A click clears both flags and runs a
		// hit test instead, so a plain tap is not also judged as a swipe.
		btn.AddCallBack( EarthUIButton.Trigger.OnPress,   this.OnPressPointing );
		btn.AddCallBack( EarthUIButton.Trigger.OnRelease, this.OnReleasePointing );
		btn.AddCallBack( EarthUIButton.Trigger.OnClick,   this.OnClickPointing );

		// 3Dの背景を取得.
		this.modelController = nguiMng.instance.modelController;

		// 3Dロード待ち(フェードイン完了待ってから、生成するので最初先に).
		//  後からフェードイン完了を待たずにホームシーン始動させるなら、先にロードしていい.
		while( nguiMng.instance.IsFadePlay() ) yield return null;

		// Without a model controller the scene ends itself at once and the rest of setup is
		// skipped.
		if( this.modelController == null ){
			this.EndScene();
			yield break;
		}
		// partyNum is copied before Initialize is called. The move callbacks set and clear the
		// Moving bit, which keeps the scene busy while characters turn.
		this.modelController.partyNum = this.partyNum;
		this.modelController.capture  = false;
		this.modelController.Initialize();
		this.modelController.OnMoveStartCharacter = OnMoveStartCharacter;
		this.modelController.OnMoveEndCharacter   = OnMoveEndCharacter;

		// 3Dのロードが終わるまで待つ.
		while( !this.modelController.isInit ) yield return null;

		// UIのロード.
		this.LoadUI();

		// 3Dキャラの入場演出(フェードイン)が終わるまで待機.
		while( nguiMng.instance.IsFadePlay() ) yield return null;

		// The mode switches to Menu only after the entrance fade ends. InitializeUI starts one
		// coroutine per UI, and isInit is set right after they start, not when they finish, so
		// DoDisp can run while layouts are still loading.
		SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Menu);

		// UIの初期化.
		this.InitializeUI();

		// 表示遅延させるためのフラグを立てておく.
		// 初期化完了フラグ.
		this.isInit = true;
	}
	
	public override bool IsActive()
	{
		return this.m_Active;
	}

	protected override void SetVisible( bool visible )
	{
		// A repeat call with the current value returns at once, so a show or hide that is already
		// running is not restarted.
		if( this.m_visible == visible ){
			return;
		}
		this.m_visible = visible;

		// 主に遅延描画等で用いる.
		this.IsDispReady = false;

		// Before DoDisp starts, showing fades the 3D background overlay out and moves each loaded
		// UI to this scene's loadPriority, which is 10, the value of SceneStateStatus.
		if( visible ){
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut( this.back3DUI, 1.0f, 0.375f );
			if( this.buttonUI != null ){
				this.buttonUI.ChangeLoadPriority( this.loadPriority );
			}
			if( this.button_equipUI != null ){
				this.button_equipUI.ChangeLoadPriority( this.loadPriority );
			}
			if( this.homeMenuView != null ){
				this.homeMenuView.UpdateLoadPriority();
			}
			if( this.charaInfoUITable != null ){
				this.charaInfoUITable.ChangeLoadPriorityAll(this.loadPriority);
			}
			// The handle of the previous show or hide run goes to StopCoroutine before the new run
			// replaces it, so the later call wins.
			if( this.dispCoroutine != null ){
				this.StopCoroutine(this.dispCoroutine);
			}
			this.dispCoroutine = this.StartUpdate(this.DoDisp());
		}else
		{
			if( this.dispCoroutine != null ){
				this.StopCoroutine(this.dispCoroutine);
			}
			this.dispCoroutine = this.StartUpdate(this.DoDispOff());
		}
	}

	//!< 表示処理を行います.
	private IEnumerator DoDisp()
	{
        // isIntterapt is raised at once so IsSceneBusy refuses taps, outside Lua scripts, while
        // the home comes up; DoCheckIntteraptEvent clears it later.
        this.isIntterapt = true;

		// Waits for SceneMain's isInit and for every party avatar to report ready; see
		// DoWaitInitialSetup.
		yield return this.WaitInitialSetup();

        // A euiPartyTopFade overlay covers the screen while avatars are rebuilt, and it is removed
        // again near the end of this method.
        this.FadeHomeScene(fadeOut: true);

		// Runs alongside this method and waits on its own for IsDispReady, which is set further
		// down, before it handles rank-up, script, notice and login-bonus events.
		this.StartUpdate( this.DoCheckIntteraptEvent() );

        this.m_Active = true;

		this.modelController.enabled = true;
		this.modelController.SetActiveBackground( true );

        this.modelController.SetupHomeAvatar();
        this.modelController.RegisterHomeAvatarTapAction(this.OnTapCharacter);

		// ロード待ち.
        while (modelController.WaitLoading())
        {
			yield return null;
		}

		this.modelController.UpdateHomeAvatarSettings();
		this.modelController.RegisterHomeAvatarTapAction(this.OnTapCharacter);
		this.modelController.SetupFemaleSpecialEquip();

		while( nguiMng.instance.IsFadePlay() ) yield return null;
		// The camera is switched on only after any running fade has ended.
		this.modelController.CameraActivate();

		// 各UI表示
		this.bannerUI.Disp();
		this.DispMultiButtonUI( true );
		this.StartUpdate(this.buttonUI.SetActiveDelay(true));

		this.homeMenuView.active = true;

		if( this.medalUI != null ){
			this.medalUI.Disp();
		}

        // Each board is placed at its character's baseOffset; a character whose partyOrder has no
        // board is skipped.
        if (this.charaInfoUITable != null)
        {
            HomeChara[] charas = this.modelController.GetHomeCharas();
            foreach (HomeChara chara in charas)
            {
                if (this.charaInfoUITable.ContainsKey(chara.partyOrder))
                    this.charaInfoUITable[chara.partyOrder].SetDispPosition(chara.baseOffset, this.modelController);
            }
            this.charaInfoUITable.DispObjects();
        }

		// From this point IsSceneBusy can return false, and Update starts handling swipes.
		this.IsDispReady = true;

        // Removing the overlay and disabling the blur panel undoes the cover that DoDispOff puts
        // up.
        this.FadeHomeScene(fadeOut: false);
        this.FadeBlurPanelActive(false);

        // USDKのUIが表示状態でないか確認
        if (!nguiMng.instance.IsDispScene<euiTopStatus>())
        {
            nguiMng.instance.DispScene<euiTopStatus>();
        }

	}

	//!< 非表示処理を行います.
	private IEnumerator DoDispOff()
	{
		// Hiding also waits for initial setup, so a hide requested during loading does not act on
		// half-built UI.
		this.isIntterapt = true;

		yield return this.WaitInitialSetup();

        AvatarMng.instance.ChangeDispMode(AvatarModel.DispMode.Field);

		// 一度画像を更新
		yield return new WaitForEndOfFrame();

        // After one end-of-frame wait, the camera and avatars are released and the controller is
        // disabled before the 2D UI is hidden.
        this.modelController.CameraDeactivate();
        this.modelController.Unload();
        this.modelController.enabled = false;

        this.bannerUI.DispOff();
        this.DispMultiButtonUI(false);
        uiUtil.SetActive(this.buttonUI, false);
		uiUtil.SetActive( this.button_equipUI, false );

		this.homeMenuView.active = false;

		if( this.medalUI != null ){
			this.medalUI.DispOff();
		}

        if( this.charaInfoUITable != null )
        {
            this.charaInfoUITable.DispOffObjects();
        }

		// Enabling the blur panel and fading the background overlay in cover the screen while the
		// next screen opens; DoDisp reverses both.
		this.FadeBlurPanelActive(true);

		nguiMng.instance.FadeIn( this.back3DUI, 0.375f );

		// Clearing m_Active releases DoOpenFriendUI or DoOpenChangeEquipWeaponUI. Those clear
		// SceneStateWaitDispOffEnd, which lets the loop below end the scene.
		this.m_Active = false;

		while( this.sceneStates.Get(SceneStateWaitDispOffEnd) ){
			yield return null;
		}

		// EndScene runs only after that handoff, and isIntterapt is cleared last.
		this.EndScene();
		this.isIntterapt = false;
	}

	/// <summary>
	/// Returns the Coroutine from StartUpdate so a caller can yield on it and resume only when
	/// DoWaitInitialSetup completes.
	/// </summary>
	YieldInstruction WaitInitialSetup()
	{
		return this.StartUpdate( this.DoWaitInitialSetup() );
	}

	IEnumerator DoWaitInitialSetup()
	{
		while( !this.isInit ){
			yield return null;
		}

		// Slots run from 1 to PARTY_PLAYER_MEMBER_MAX. Empty slots and slots without an avatar are
		// skipped, and each avatar that is found is polled every frame until IsReady.
		for( int i = 1; i <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; ++i){

			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember( partyNum, i );
			if( member == null ){
				continue;
			}

			// The avatar key joins the party number and the slot; for example, party 1 and slot 3
			// give "avatar13".
			string kindId = string.Format("avatar{0}{1}", partyNum, i);

			var avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(kindId);
			if (avatar != null)
			{
				while (avatar.IsReady() == false)
				{
					yield return null;
				}
			}
		}
	}

	//!< 諸々の初期起動処理を判別する関数.
	public bool CheckEndLoginBonus { get; private set; }

    /// <summary>
    /// Runs once per show. It waits while IsTitleMode is true, blocks touch, and waits for
    /// IsDispReady and any fade before showing the top UI. If a rank-up is reserved it stops early;
    /// otherwise it runs the home Lua event, the first-boot notice and the login bonus in that
    /// order. Both exits set CheckEndLoginBonus to true and clear isIntterapt.
    /// </summary>
    IEnumerator DoCheckIntteraptEvent()
    {
        // Reset on every show, so readers see false until this run reaches one of its exits.
        this.CheckEndLoginBonus = false;

        while( this.IsTitleMode ){
            yield return null;
        }

        this.CanTouch(false);
        this.isIntterapt = true;

        while( this.IsDispReady == false ){
            yield return null;
        }

        // ホーム画面が遷移してきたときはフェード中なので後に処理.
        while( nguiMng.instance.IsFadePlay() ){
            yield return null;
        }

        // フレンド、挑戦状が表示されるタイミングでちらつかないように調整。
        // 最初の表示がない場合は、表示する.
        if( this.bannerUI.IsDisp() == false )  this.bannerUI.Disp();
        this.DispMultiButtonUI( true );

        if (!nguiMng.instance.IsDispScene<euiTopMenu>())
        {
            nguiMng.instance.DispScene<euiTopMenu>();
        }

        Earth.TopUI.Kirakira.Disp();

        // ランクアップ報酬、コンテンツ開放報酬がランクアップ直後に起動したか判別.
        if( SingletonMonoBehaviour<dbUser>.instance.rankupReserved.IsEnable() ){
            // ランクアップ報酬, 一番最初に処理.
            this.CheckEndLoginBonus = true;
            // With a rank-up reserved, the Lua event, notice and login bonus are all skipped for
            // this show, and touch is released at once.
            this.CanTouch(true);
            this.isIntterapt = false;
            yield break;    // ランクアップを直後に起動した結果を返す.
        }

        // Touch is released while the home Lua event runs, then blocked again for the login and
        // notice dialogs.
        this.CanTouch(true);

        // ホーム画面が遷移してきたときはフェード中なので、後に処理を行う.
        if( Lua.IsRunning( euiSceneMng.instance.partyTopLuaInfo ) ){
            // A home event that is already running is only waited on; otherwise StartDispEvent
            // starts one and this coroutine yields on it.
            while( Lua.IsRunning( euiSceneMng.instance.partyTopLuaInfo ) ){
                yield return null;
            }
        }else yield return Earth.LuaEvent.Scene.StartDispEvent( this, ()=>{} );

        this.CanTouch(false);


        // ランクアップ報酬を受け取っていなければ、ログインボーナス表示をしない.
        if( User.FlagIsOn(eFLAGID.HOME_LOGINBONUS) ){    // ログインボーナス.
            // アクティブ中だけ、ログインボーナスの処理を通す.
            yield return euiSceneMng.instance.RequestLogin();
            // A non-null LoginApiInfoList after RequestLogin is what makes the login-bonus dialog
            // open further down.
            bool loginCheck = ( euiSceneMng.instance.LoginApiInfoList != null ) ? true : false;

            // ホーム情報取得.
            yield return euiSceneMng.instance.RequestUserHomeInfo();

            // 初回起動のときは、先にお知らせのダイアログを表示.
            if( Home.IsInitialBoot ){
                // The flag is cleared first, so later shows skip this notice unless something sets
                // the flag again.
                Home.IsInitialBoot = false;
                bool isClosedNoticeUI = false;    // お知らせ画面を閉じたか保存する.
                NoticeTop.Disp( true, ()=>{ 
                        // お知らせ画面を閉じた.
                        isClosedNoticeUI = true;
                });
                // お知らせ画面が開くまで、CanTouchを抑制する.
                while( !NoticeTop.IsActive() && isClosedNoticeUI == false ){
                    // Touch is forced off every frame until the notice reports active or has
                    // already closed, so no home button is hit while it opens.
                    nguiMng.instance.canTouch = false;
                    yield return null;
                }
                // 一度CanTouchを戻す.
                if( isClosedNoticeUI == false ){
                    // Touch comes back only if the notice is still open, so the player can use it;
                    // if it has already closed, touch stays off.
                    nguiMng.instance.canTouch = true;
                }
                // お知らせ画面が閉じるまで、待つ.
                while( isClosedNoticeUI == false ) yield return null;
                // シーンが消えるまで、待機しないと、スキップされる.
                while( nguiMng.instance.GetScene<euiNotice>() != null ) yield return null;
                // 例外処理. // CanTouchが効かないときは、強制的に停止する.
                nguiMng.instance.canTouch = false;
                // After the notice scene is gone, touch is forced off again and one frame passes
                // before the login bonus.
                yield return null;
            }

            // The list is cleared once the dialog closes, so the same bonus is not shown again on
            // the next show.
            if( loginCheck ){
                // ログインボーナスのダイアログを表示.
                bool isClosedLoginUI = false;
                LoginBonus.Open( euiSceneMng.instance.LoginApiInfoList, ()=>{
                    // シーン終了処理.
                    isClosedLoginUI = true;
                });
                // シーン終了までは、待機する.
                while( !isClosedLoginUI ) yield return null;

                // ログインボーナスが終了したら、値を消す.
                euiSceneMng.instance.LoginApiInfoList = null;
            }

            // Touch stays off until the end of this method, and the achievement badge count is
            // refreshed after the login round trip.
            nguiMng.instance.canTouch = false;

            if( this.homeMenuView != null ){
                this.homeMenuView.achievementCount = SingletonMonoBehaviour<dbAchievementUser>.instance.GetReceiveNum();
            }
        }

        // With isIntterapt cleared here, IsSceneBusy can return false again; touch is handed back
        // only when isScriptIntterapt is not set.
        this.CheckEndLoginBonus = true; // ログインボーナスが終了してからホーム画面の挑戦状や招待ページの表示.
        this.isIntterapt = false;

        if (!this.isScriptIntterapt)
        {
            this.CanTouch(true);
        }

        yield break;
	}

	[System.Diagnostics.Conditional("ENABLE_INTTERPAT_CHECK_LOG")]
	private void intteraptCheckLog(string exec, string status)
	{
	}

	/// <summary>
	/// Stops every tracked coroutine first, so none of them runs against unloaded objects. It then
	/// removes the fade overlay, and releases touch if a show was interrupted while no Lua script
	/// runs. Finally it releases the 3D background, the models and the layouts before a full
	/// garbage collection.
	/// </summary>
	protected override void FinalizeScene()
	{
		this.StopUpdate();

		// ここで暗転を消さないと、シーンが続行しても暗転状態が解消されない.
		this.FadeHomeScene(fadeOut: false);

		// 右クリックなどでシーンを遷移された場合、タッチ操作ができなくなるので直す.
		if( this.isIntterapt && !LuaMng.instance.IsRunning() ){
			this.CanTouch(true);
		}
		this.isIntterapt = false;

		// フレンド獲得ポップアップを閉じる.
		Earth.PartyUI.FriendPointGetPopup.Close();

		if( this.back3DUI != null ){
			this.back3DUI.EndScene();
		}

		if( this.modelController != null ){
			this.modelController.Unload();
		}
		this.modelController = null;

		this.UnloadUI();

		SystemUtil.RunFullGC();
	}

	/// <summary>
	/// Each load is guarded by a null check, so a second call keeps existing objects. Loading only
	/// starts here; InitializeUI's coroutines wait for it to complete and then place the objects.
	/// </summary>
	private void LoadUI()
	{
		// マルチUI ロード.
		if( this.buttonUI == null ){
			this.buttonUI = this.LoadObject("Button_UI");
		}

		this.LoadMultiButtonUI();

		// 通知バナー UI ロード.
		if( this.bannerUI == null ){
			this.bannerUI = this.AddLayout<euiPartyTopBanner>();
			this.bannerUI.Load();
		}

		if( this.homeMenuView == null ){
			this.homeMenuView = new Earth.PartyUI.HomeInternal.HomeMenu(this, this.m_transform,
					OnTapMenuButton,
					OnTapPresentButton,
					OnTapNewsButton,
					OnTapFriendButton,
					OnTapRewardButton
					);
		}

		// ステータスUI ロード.
		if( this.statusUI == null ){
			this.statusUI = this.AddLayout<euiPartyTopStatus>();
			this.statusUI.Load();
			// Runs when the status view closes, with actionInt telling how it closed. The Status
			// bit is cleared first because OnTapClassChange and OnTapEquip, called below, return
			// early while any state bit is set.
			this.statusUI.OnCloseUI = delegate( int actionInt ){
				// ここのシーンフラグを起動されていないと、フッタが残る。
				this.sceneStates.Set(SceneStateStatus, false);

				if( this.arrowUI != null ){
					this.arrowUI.DispOff();
				}
                if (this.classFavWeaponUI != null)
                {
                    this.classFavWeaponUI.DispOff();
                }

                // Both None and ClassChange lower the camera and restore the home buttons, banner,
                // medal and boards; ClassChange then opens the class-change screen for
                // centerOrder.
                if (euiPartyTopStatus.CloseActionIsNone(actionInt) || euiPartyTopStatus.CloseActionIsClassChange(actionInt))
                {
					this.modelController.LiftDownHomeCamera();

                    // キャラのボードUIテーブル.
                    if (this.charaInfoUITable != null)
                    {
                        this.charaInfoUITable.DispObjects();
                    }

					//カメラ降ろしが完了したら表示
					uiUtil.SetActive(this.buttonUI, true);
					uiUtil.SetActive( this.button_equipUI, true );

					if( this.homeMenuView != null ){
						this.homeMenuView.active = true;
					}

					// バナー表示
					if (this.bannerUI != null)
                    {
						this.bannerUI.Disp();
					}
					this.DispMultiButtonUI( true );

					if( this.medalUI != null ){
						this.medalUI.Disp();
					}

                    if (euiPartyTopStatus.CloseActionIsClassChange(actionInt))
                    {
                        Earth.TopUI.Kirakira.DispOff();

                        this.OnTapClassChange(centerOrder);
                    }
                    else
                    {
                        Earth.TopUI.Kirakira.Disp();
                    }

				}else
				{
                    Earth.TopUI.Kirakira.DispOff();

					// Any other action leaves the home for the equipment or dress-up screen, and
					// DoOpenChangeEquipWeaponUI picks which one through
					// CloseActionIsGoChangeEquip.
					this.OnTapEquip( centerOrder, actionInt );

                    // キャラのボードUIテーブル.
                    if (this.charaInfoUITable != null)
                    {
                        this.charaInfoUITable.DispOffObjects();
                    }
				}
			};
		}

		// 得意武器表示UI ロード.
		if( this.classFavWeaponUI == null && Home.IsJobActivated)
        {
			// Loaded only when Home.IsJobActivated is true; otherwise the field stays null, and
			// every use of it below is skipped.
			this.classFavWeaponUI = this.AddLayout<euiClassFavWeapon>();
			this.classFavWeaponUI.Load();
		}

		// ステータス左右切り替え矢印UI ロード.
		if( this.arrowUI == null ){
			this.arrowUI = this.AddLayout<euiPartyTopArrow>();
			this.arrowUI.Load();
		}

		// メダル枚数UI ロード.
		if( this.medalUI == null ){
			this.medalUI = this.AddLayout<euiSmallMedal>();
			this.medalUI.Load();
		}

		// キャラ情報UIのロード.
		if (this.charaInfoUITable == null)
        {
			// One layout is created per slot from 1 to PARTY_PLAYER_MEMBER_MAX, so the keys match
			// party orders.
			this.charaInfoUITable = new Dictionary<int, euiPartyTopCharaInfo>();
			for (int i = 1; i <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
            {
				var layout = this.AddLayout<euiPartyTopCharaInfo>(this.m_transform);
				layout.Load();
				this.charaInfoUITable.Add(i, layout);
			}
		}
	}

	private void InitializeUI()
	{
		// 位置調整.
		float shiftY = 224f * euiLayoutBase.screenScale;
		// Both buttons share x = 0 and sit 224 scaled units above Home.DeployY; at screenScale 2
		// that is DeployY + 448.
		float statusShiftX = 0f;
		Vector3 uiScale = Vector3.one * euiLayoutBase.screenScale;

		// マルチUI 初期化.
		StartUpdate( DoInitializeButtonUI( -statusShiftX, Home.DeployY + shiftY, uiScale ) );
		// Each UI gets its own coroutine, and they run side by side. Each one waits for its own
		// load, and one that fails unloads itself and leaves its field null.
		StartUpdate( DoInitializeEquipButtonUI(  statusShiftX, Home.DeployY + shiftY, uiScale ) );

		// ステータスUI 初期化.
		StartUpdate( DoInitializeStatusUI() );

		// 通知バナー 初期化.
		StartUpdate( DoInitializeBannerUI() );

		// ステータス左右切り替え矢印UI 初期化.
		StartUpdate( DoInitializeArrowUI() );

		// メダル枚数UI 初期化.
		StartUpdate( DoInitializeMedalUI() );

		// 得意武器表示UI 初期化.
		StartUpdate( DoInitializeClassFavWeaponUI() );

		StartUpdate(this.DoInitializeCharaInfoUITable());

		this.InitializeMultiButtonUI();
	}

	//!< ステータスボタンUI初期化.
	private IEnumerator DoInitializeButtonUI(float offsetX, float offsetY, Vector3 uiScale)
	{
		// Returns at once if nothing was loaded. It waits for the asset and unloads it on error.
		// It instantiates the button only while gameObject is null, so a repeat run does not
		// create a second copy.
		if (this.buttonUI == null){
			yield break;
		}

		// ロード待ち.
		while (!this.buttonUI.isLoaded){
			yield return null;
		}

		if (this.buttonUI.isError)
		{
			// エラー処理.
			this.UnloadObject(ref this.buttonUI);    // マルチUIオブジェクト.
			yield break;
		}

		// 表示する.
		if (this.buttonUI.gameObject == null)
		{
			// UIを生成する.
			Transform trans = this.buttonUI.Instantiate(this.m_transform).transform;
			trans.localPosition = new Vector3(offsetX, offsetY);
			trans.localScale = uiScale;

			euiButton.AddTouchEvent(trans, "Offset/Btn_Img", OnTapStatusInfo);
            uiUtil.SetLabelMsg(trans, "Offset/Btn_Img/Label", "SYS_HOME_BTN_STATUS_EQUIP" );

			// Created hidden; DoDisp shows it with SetActiveDelay, and status mode hides it again.
			uiUtil.SetActive(this.buttonUI, false);
		}
	}

	private IEnumerator DoInitializeEquipButtonUI( float offsetX, float offsetY, Vector3 uiScale )
	{
		// Follows the same load, error and single-instantiate steps as DoInitializeButtonUI, but
		// uses a light green sprite and the equipment tap handler.
		if( this.button_equipUI == null ){
			yield break;
		}
		// ロード待ち.
		while (!this.button_equipUI.isLoaded){
			yield return null;
		}
		if (this.button_equipUI.isError)
		{
			// エラー処理.
			this.UnloadObject(ref this.button_equipUI);    // マルチUIオブジェクト.
			yield break;
		}
		// 表示する.
		if( this.button_equipUI.gameObject == null )
		{
			// UIを生成する.
			Transform trans = this.button_equipUI.Instantiate(this.m_transform).transform;
			trans.name = "Button_EquipUI";
			trans.localPosition = new Vector3( offsetX, offsetY );
			trans.localScale = uiScale;

			euiButton.AddTouchEvent(trans, "Offset/Btn_Img", OnTapEquipChange);
			euiButton.SetSprite(trans, "Offset/Btn_Img", euiButton.eType.LightGreen, true);
			uiUtil.SetLabelMsg(trans, "Offset/Btn_Img/Label", "SYS_HOME_BTN_EQUIP");

			uiUtil.SetActive(this.button_equipUI, false);
		}
	}

	/// <summary>
	/// ステータスUI初期化.
	/// </summary>
	private IEnumerator DoInitializeStatusUI()
	{
		// On a load error the layout is unloaded and statusUI becomes null, so the null checks
		// elsewhere skip status mode.
		if( this.statusUI == null ){
			yield break;
		}

		// ロード待ち.
		while( !this.statusUI.isLoaded ){
			yield return null;
		}

		// エラー処理.
		if( this.statusUI.isError ){
			this.statusUI.Unload();
			this.statusUI = null;
			yield break;
		}

		this.statusUI.trans.localScale = Vector3.one * euiLayoutBase.screenScale;
		// Sits 352 scaled units above Home.DeployY and is scaled by screenScale before Init; at
		// scale 1.5 the offset is 528.
		float offsetY = Home.DeployY + 352f * euiLayoutBase.screenScale;
		this.statusUI.trans.localPosition = new Vector3( 0.0f, offsetY );

		// 初期化処理.
		this.statusUI.Init();
	}

	/// <summary>
	/// 通知バナー初期化.
	/// </summary>
	private IEnumerator DoInitializeBannerUI()
	{
		if( this.bannerUI == null ){
			yield break;
		}

		// ロード待ち.
		while( !this.bannerUI.isLoaded ){
			yield return null;
		}

		// エラー処理.
		if( this.bannerUI.isError ){
			this.bannerUI.Unload();
			this.bannerUI = null;
			yield break;
		}

		// バナーの情報リストを作る.
		List<entityNoticeBanner> bannerEntList = SingletonMonoBehaviour<dbNoticeBanner>.instance.Get();
		// One BannerData is built per entity from dbNoticeBanner; an empty list still goes to
		// Setup.
		List<euiPartyTopBanner.BannerData> bannerList = new List<euiPartyTopBanner.BannerData>();
		foreach( var banner in bannerEntList ){
			bannerList.Add(new euiPartyTopBanner.BannerData(banner));
		}

		// バナーの表示位置を設定する.
		float offsetY = 25f * euiLayoutBase.screenScale;
		// The banner sits 25 scaled units above Home.DeployY, and its taps go to OnTapBanner.
		this.bannerUI.transform.localPosition = new Vector3( 0.0f, Home.DeployY + offsetY );

		// 初期化処理を行う.
		this.bannerUI.Setup( bannerList, this.OnTapBanner );
	}

	//!< UIのアンロード.
	private void UnloadUI()
	{
        // Releases every layout and sets its field to null, so a later LoadUI creates fresh ones.
        // The status close handler is detached before unloading.
        if (this.charaInfoUITable != null)
        {
            this.charaInfoUITable.Dispose();
            this.charaInfoUITable = null;
        }

		if (this.buttonUI != null)
		{
			this.UnloadObject(ref this.buttonUI);
		}

		if (this.button_equipUI != null)
		{
			this.UnloadObject( ref this.button_equipUI );
		}

		this.UnloadMultiButtonUI();

		if( this.bannerUI != null )
        {
			this.bannerUI.Unload();
			this.bannerUI = null;
		}

		if( this.arrowUI != null ){
			this.arrowUI.Unload();
			this.arrowUI = null;
		}

		if( this.medalUI != null ){
			this.medalUI.Unload();
			this.medalUI = null;
		}
	
		if( this.homeMenuView != null ){
			this.homeMenuView.Dispose();
			this.homeMenuView = null;
		}

		if( this.statusUI != null ){
			this.statusUI.OnCloseUI = null;
			this.statusUI.Unload();
			this.statusUI = null;
		}

		if( this.classFavWeaponUI != null )
        {
			this.classFavWeaponUI.Unload();
			this.classFavWeaponUI = null;
		}
	}
	

	private IEnumerator DoInitializeArrowUI()
	{
		if( this.arrowUI == null ){
			yield break;
		}

		while( !this.arrowUI.isLoaded ){
			yield return null;
		}

		if( this.arrowUI.isError ){
			this.arrowUI.Unload();
			this.arrowUI = null;
			yield break;
		}

		this.arrowUI.Setup( this.modelController,
							new Vector3(0.0f,112f)*euiLayoutBase.screenScale,
							this.OnTapArrowUIAction );
	}

	private IEnumerator DoInitializeMedalUI()
	{
		if( this.medalUI == null ){
			yield break;
		}

		// ロード待ち.
		while( !this.medalUI.isLoaded ){
			yield return null;
		}

		if( this.medalUI.isError ){
			this.medalUI.Unload();
			this.medalUI = null;
			yield break;
		}

		// 初期化処理を行う.
		this.medalUI.Init();

		// 表示位置.
		this.medalUI.trans.localPosition = new Vector3( -230.0f, 282.0f ) * euiLayoutBase.screenScale;
		// Placed at (-230, 282) × screenScale after Init. The number shown is the user's item
		// count under a fixed id.
		this.medalUI.trans.localScale = Vector3.one * euiLayoutBase.screenScale;

		// 枚数を指定.
		this.medalUI.num = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0003");
	}

	/// <summary>
	/// 得意武器表示UI初期化.
	/// </summary>
	private IEnumerator DoInitializeClassFavWeaponUI()
	{
		if( this.classFavWeaponUI == null ){
			yield break;
		}

		// ロード待ち.
		while( !this.classFavWeaponUI.isLoaded ){
			yield return null;
		}

		// エラー処理.
		if( this.classFavWeaponUI.isError ){
			this.classFavWeaponUI.Unload();
			this.classFavWeaponUI = null;
			yield break;
		}

		// 初期化処理.
		this.classFavWeaponUI.Init();

		// 値を初期化.
		this.classFavWeaponUI.trans.localPosition = new Vector3( 256f, 382f ) * euiLayoutBase.screenScale;
		// Placed at (256, 382) × screenScale; it is shown only in status mode and is updated for
		// the order in front.
		this.classFavWeaponUI.trans.localScale = Vector3.one * euiLayoutBase.screenScale;
	}

    /// <summary>
    /// キャラ情報UIテーブルの初期化
    /// </summary>
	private IEnumerator DoInitializeCharaInfoUITable()
    {
		if (this.charaInfoUITable == null)
        {
			yield break;
		}

		// Waits for all boards to load; if any reports an error, the whole table is disposed and
		// set to null.
		while (!this.charaInfoUITable.IsLoaded())
        {
			yield return null;
		}

		if (this.charaInfoUITable.IsError())
        {
			this.charaInfoUITable.Dispose();
			this.charaInfoUITable = null;
			yield break;
		}

		this.charaInfoUITable.InitObjects(null);

		// Each board gets the member for its slot in partyNum, and an empty slot receives null.
		for (int i = 1; i <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
        {
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.partyNum, i);
			this.charaInfoUITable[i].member = member;
		}
	}

	/// <summary>
	/// Each coroutine starts through CoroutineMng and is recorded, so StopUpdate in FinalizeScene
	/// can stop it. The returned Coroutine can be yielded on.
	/// </summary>
	private Coroutine StartUpdate( IEnumerator update )
	{
		if( this.m_update == null ){
			this.m_update = new List<IEnumerator>();
		}
		this.m_update.Add( update );
		return CoroutineMng.Start( update );
	}

	private void StopUpdate()
	{
		if( this.m_update != null ){
			// Stops the coroutines in reverse start order and then drops the list; StartUpdate
			// builds a new list if it is called again.
			for( int i = this.m_update.Count-1; 0 <= i; i-- ){
				CoroutineMng.Stop( this.m_update[i] );
			}
			this.m_update.Clear();
			this.m_update = null;
		}
	}

	private void UpdatePresentCount()
	{
		if( this.homeMenuView == null ){
			return;
		}

		if( euiSceneMng.instance.PresentList != null ){
			// hasNew is true for any non-empty list. A null list leaves both the badge and the
			// home info unchanged.
			bool hasNew = ( euiSceneMng.instance.PresentList.Count != 0 ) ? true : false;
			this.homeMenuView.presentCount = hasNew;
			if( euiSceneMng.instance.homeInfo != null ) euiSceneMng.instance.homeInfo.hasPresents = hasNew;
		}
	}

	//!< プレゼントボックスの情報を強制的に更新する.
	public YieldInstruction ForceUpdatePresentList()
	{
		// Returns null when there is no menu view; a coroutine that yields null only waits one
		// frame.
		if( this.homeMenuView == null ){
			return null;
		}
		return this.homeMenuView.ForceUpdatePresentList();
	}


	//!< キャラ移動起動時に呼ばれる.
	private void OnMoveStartCharacter()
	{
		// The Moving bit keeps IsSceneBusy true while a character turns, so taps and menus wait
		// until the move ends.
		this.sceneStates.Set(SceneStateMoving, true);

		if( this.statusUI != null ){
			// 移動中は常に消しておいて、終了イベント時に表示する.
			this.statusUI.Hide();

            // The weapon view follows status mode: it is hidden during the move only if statusUI
            // reports displayed, and shown again at move end under the same test.
            if (this.classFavWeaponUI != null && this.statusUI.IsDisp())
            {
                this.classFavWeaponUI.DispOff();
            }
		}
	}
	
	//!< キャラ移動終了時に呼ばれる.
	private void OnMoveEndCharacter()
	{
		this.sceneStates.Set(SceneStateMoving, false);

		if( this.statusUI != null ){
			// 常に表示しておく.
			this.statusUI.Show();

			// After the move, the status view, boards and weapon view are refreshed for the new
			// centerOrder.
			this.UpdateUserInfo();

            if (this.classFavWeaponUI != null && this.statusUI.IsDisp())
            {
                this.classFavWeaponUI.Disp();
            }
		}
	}

	private void InitializePointingParam()
	{
		this.centerOrder   = 1;
		this.pointingPress   = false;
		this.pointingRelease = false;
		this.pointingPressPos  = Vector2.zero;
	}

	//!< コールバック用.
	private void OnPressPointing( GameObject sender )
	{
		this.pointingPress = true;
	}

	//!< コールバック用.
	private void OnReleasePointing( GameObject sender )
	{
		this.pointingRelease = true;
	}

	//!< コールバック用.
	private void OnClickPointing( GameObject sender )
	{
		this.pointingPress   = false;
		this.pointingRelease = false;

		// Clearing both flags first stops Update from also reading this tap as a swipe.
		this.modelController.CheckHitCharaOnTap( Vector2.zero );
	}

	/// <summary>
	/// Detects swipes. While pressed, the start point follows the finger each frame until it drags,
	/// and on release the two positions are compared. Nothing runs before init or IsDispReady,
	/// without a model controller, or while pointingMng is disabled.
	/// </summary>
	void Update()
	{
		if( !this.isInit ){
			return;
		}

		if( !this.IsDispReady ){
			return;
		}

		if( this.modelController == null ){
			return;
		}

		// 有効チェック.
		if( !pointingMng.enabled ){
			return;
		}

		// ポインティング系.
		if( !this.pointingPress && !this.pointingRelease ){
			return;    // ポインティングしていない.
		}

		// ポインティング座標を取得.
		PointingMng.InputData dat = pointingMng.Get();
		if( dat == null || 0 == dat.fingers.Length ){
			return;
		}

		// 移動したら長押しなし.
		if( dat.fingers[0].moveState == PointingMng.MoveStatus.Drag ){
			// Once the finger drags, pointingPressPos stops following it and keeps the last
			// position before the drag, which becomes the swipe start.
			this.pointingPress = false;
		}

		if( this.pointingPress ){
			this.pointingPressPos = dat.fingers[0].beforePos;
		}

		// リリース時にスワイプ判定を行う.
		if( this.pointingRelease ){
			// Only the x distance counts, with a 20-unit dead zone. A press at x 100 and a release
			// at 130 give 30, so TurnRightCharacter runs and centerOrder moves to the next order;
			// a release at 90 gives -10, and nothing turns.
			Vector2 centerPos = dat.fingers[0].pos - this.pointingPressPos;

			bool turnX = false;

			// スワイプ左.
			if( centerPos.x > 20.0f && this.modelController.TurnRightCharacter() ){
				this.centerOrder = PartyMemberOrderExtentions.GetNextOrder( this.centerOrder );
				turnX = true;
			}
			// スワイプ右.
			if( centerPos.x < -20.0f && this.modelController.TurnLeftCharacter() ){
				this.centerOrder = PartyMemberOrderExtentions.GetPrevOrder( this.centerOrder );
				turnX = true;
			}

			// The boards and the switch sound update only when the controller actually turned. The
			// flags are cleared either way, so one release is judged only once.
			if( turnX ){
				this.UpdateCharaInfoUI();
				SoundMng.instance.PlaySE( "ITEM_DETAIL_SWITCH" );
			}

			this.pointingPress   = false;
			this.pointingRelease = false;
		}
	}

	private void UpdateUserInfo()
	{
		// ステータス更新.
		if( this.statusUI != null ){
			this.statusUI.UpdateViewInfo( this.centerOrder );
		}

        // キャラ情報テーブル.
		if (this.charaInfoUITable != null)
        {
			this.charaInfoUITable.UpdateMemberStatus();
		}

		if( this.classFavWeaponUI != null ){
			this.classFavWeaponUI.UpdateViewInfo( this.centerOrder );
		}
	}

    private void UpdateCharaInfoUI()
    {
        // Outside status mode nothing changes; in status mode only the board of the new centre is
        // shown.
        if (this.charaInfoUITable != null && this.statusUI.IsDisp())
        {
            this.charaInfoUITable.DispOffObjects();
            this.charaInfoUITable[this.centerOrder].Disp();
        }
    }

    /// <summary>
    /// Turns the same way as a swipe, and centerOrder moves only when the controller accepts the
    /// turn; unlike a swipe, no sound plays here.
    /// </summary>
    private void OnTapArrowUIAction(int dir)
    {
        if (euiPartyTopArrow.IsTapLeft(dir) && this.modelController.TurnLeftCharacter())
        {
            this.centerOrder = PartyMemberOrderExtentions.GetPrevOrder(this.centerOrder);
            this.UpdateCharaInfoUI();
        }
        else if (euiPartyTopArrow.IsTapRight(dir) && this.modelController.TurnRightCharacter())
        {
            this.centerOrder = PartyMemberOrderExtentions.GetNextOrder(this.centerOrder);
            this.UpdateCharaInfoUI();
        }
    }

    private void OnTapStatusInfo(GameObject sender)
    {
        this.OnTapCharacter(this.centerOrder);
    }

    /// <summary>
    /// Only Jump_NewsDetail does anything. The News bit blocks other taps until the detail view's
    /// close callback clears it.
    /// </summary>
    private void OnTapBanner(int id, euiPartyTopBanner.BannerFunction func)
    {
        if (this.IsSceneBusy())
        {
            return;
        }

        if (func == euiPartyTopBanner.BannerFunction.Jump_NewsDetail)
        {
            if (!this.IsIdleSceneState())
            {
                return;
            }

            this.sceneStates.Set(SceneStateNews, true);

            NoticeDetail.Disp(id, euiNoticeDetail.eDispMode.NORMAL, () =>
            {
                this.sceneStates.Set(SceneStateNews, false);
            });
        }
    }

    private void OnTapMenuButton(GameObject sender)
    {
        if (this.IsSceneBusy())
        {
            return;
        }

        this.OpenMenu();
    }

    /// <summary>
    /// This public entry skips IsSceneBusy and only checks that status mode is off; the Menu bit
    /// stays set until OnCloseOptionUIAction runs.
    /// </summary>
    public void OpenMenu()
    {
        if (this.statusUI != null && this.statusUI.IsDisp())
        {
            return;
        }

        this.sceneStates.Set(SceneStateMenu, true);

        euiMenu menu = nguiMng.instance.StartMissingScene<euiMenu>();
        menu.m_closeCB += this.OnCloseOptionUIAction;
        menu.Disp();
    }

    /// <summary>
    /// The menu and the achievement screen share this close handler. It clears both bits, so
    /// closing either one frees the home, and it refreshes the count of receivable achievements.
    /// </summary>
    private void OnCloseOptionUIAction()
    {
        this.sceneStates.Set(SceneStateMenu, false);
        this.sceneStates.Set(SceneStateAchievement, false);
        if (this.homeMenuView != null)
        {
            this.homeMenuView.achievementCount = SingletonMonoBehaviour<dbAchievementUser>.instance.GetReceiveNum();
        }
    }

    /// <summary>
    /// The Present bit lasts until OnClosePresentUIAction, which also refreshes the present badge.
    /// </summary>
    private void OnTapPresentButton(GameObject sender)
    {
        if (this.IsSceneBusy())
        {
            return;
        }

        this.sceneStates.Set(SceneStatePresent, true);// true固定

        euiPresent ui = nguiMng.instance.StartMissingScene<euiPresent>();
        ui.OnClosePresentUIAction += this.OnClosePresentUIAction;
        ui.Disp();
    }

    //!< プレゼントUI終了.
    private void OnClosePresentUIAction()
    {
        this.sceneStates.Set(SceneStatePresent, false);

        // 数を更新.
        this.UpdatePresentCount();
    }

    /// <summary>
    /// The News bit stays set until NoticeTop's close callback clears it.
    /// </summary>
    private void OnTapNewsButton(GameObject sender)
    {
        if (this.IsSceneBusy())
        {
            return;
        }

        this.sceneStates.Set(SceneStateNews, true);

        NoticeTop.Disp(false, () =>
        {
            this.sceneStates.Set(SceneStateNews, false);
        });
    }

    /// <summary>
    /// The friend list replaces the home. The Friend bit and isIntterapt block taps. After DispOff
    /// is called, SceneStateWaitDispOffEnd keeps DoDispOff from ending the scene until
    /// DoOpenFriendUI has opened the list.
    /// </summary>
    private void OnTapFriendButton(GameObject sender)
    {
        if (this.IsSceneBusy())
        {
            return;
        }

        this.sceneStates.Set(SceneStateFriend, true);

        this.isIntterapt = true;

        this.DispOff();

        this.sceneStates.Set(SceneStateWaitDispOffEnd, true);
        this.StartUpdate(this.DoOpenFriendUI());
    }

    private IEnumerator DoOpenFriendUI()
    {
        while (nguiMng.instance.IsFadePlay())
        {
            yield return null;
        }

        // m_Active turns false in DoDispOff; only after that is the wait bit cleared, which lets
        // DoDispOff end this scene.
        while (this.m_Active)
        {
            yield return null;
        }

        this.sceneStates.Set(SceneStateWaitDispOffEnd, false);

        euiFriend friendUI = nguiMng.instance.AddMissingScene<euiFriend>();
        // Closing the friend list reopens the home through the static handler, which does not need
        // this instance.
        friendUI.OnCloseUI += OnCloseUIStaticAction;

        if (this.friendPendingDataList != null)
        {
            friendUI.SetPendingFriendList(this.friendPendingDataList);
        }

        friendUI.StartScene();

        friendUI.Disp();
    }

    /// <summary>
    /// Static so it can run after this instance has ended; it calls StartMissingScene for
    /// euiPartyTop and shows the scene it returns.
    /// </summary>
    public static void OnCloseUIStaticAction()
    {
        euiPartyTop partyTop = nguiMng.instance.StartMissingScene<euiPartyTop>();
        partyTop.Disp();
    }

	private void OnTapRewardButton( GameObject sender ){
		if( this.IsSceneBusy() ){
			return;
		}

		this.sceneStates.Set(SceneStateAchievement, true);

        // An existing achievement scene is reused, and otherwise one is started.
        // OnCloseOptionUIAction, hooked to m_cbUICloseFinish, clears the Achievement bit.
        euiAchievement achievement = nguiMng.instance.GetScene<euiAchievement>();
        if (achievement == null)
        {
            achievement = nguiMng.instance.StartMissingScene<euiAchievement>();
        }

        if (achievement != null)
        {
            achievement.FadeValue = 0.9f;
            achievement.RefreshPostion(new Vector3(0, -100, 0));
            achievement.m_cbUICloseFinish += this.OnCloseOptionUIAction;
            achievement.UIOpenStart(false);
        }
	}

    /// <summary>
    /// Passes action value 1, which DoOpenChangeEquipWeaponUI tests with CloseActionIsGoChangeEquip
    /// to pick weapon or dress-up mode.
    /// </summary>
    private void OnTapEquipChange(GameObject sender)
    {
        this.OnTapEquip(this.centerOrder, 1);
    }

	//!< キャラをタップしたらステータスUIを表示する.
	private void OnTapCharacter( int order )
	{
		// Enters status mode. A tap on another slot first makes it the centre if
		// ChangeCenterCharacter allows it. If status mode is off, it is then opened for the tapped
		// order, and the sound plays if either step happened.
		if( this.IsSceneBusy() ){
			return;
		}

		bool isTap = false;

		if( this.centerOrder != order && this.modelController.ChangeCenterCharacter(order) ){
			this.centerOrder = order;
			// ボード表示を中央の位置に変更する.
			this.UpdateCharaInfoUI();

			isTap = true;
		}

		if( this.statusUI != null && !this.statusUI.IsDisp() ){
			isTap = true;

			// キラキラ表示を消しておく.
			Earth.TopUI.Kirakira.DispOff();

			// 左右向き変更矢印UIを表示する.
			if( this.arrowUI != null ){
				this.arrowUI.Disp();
			}

			// 得意武器表示UIを表示する.
			if( this.classFavWeaponUI != null ){
				this.classFavWeaponUI.UpdateViewInfo( order );
				this.classFavWeaponUI.Disp();
			}

            // キャラ情報UIテーブル.
            if (this.charaInfoUITable != null)
            {
                for (int i = 1; i <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
                {
                    if (i == order)
                        this.charaInfoUITable[i].Disp();
                    else
                        this.charaInfoUITable[i].DispOff();
                }
            }

			// シーンフラグ。
			this.sceneStates.Set(SceneStateStatus, true);

			// ステータス情報所持、及び表示.
			this.statusUI.UpdateViewInfo( order );
			// The Status bit set above makes IsSceneBusy true, so further taps are ignored until
			// OnCloseUI clears it.
			this.statusUI.Disp();

			// カメラの位置が移動した後に消すべき.
			this.modelController.LiftUpHomeCamera();
			// The home buttons, banner, multi button, menu and medal are hidden; OnCloseUI
			// restores them for None and ClassChange closes.
			uiUtil.SetActive(this.buttonUI, false);
			uiUtil.SetActive( this.button_equipUI, false );

			// バナーを非表示.
			if( this.bannerUI != null ){
				this.bannerUI.DispOff();
			}

			this.DispMultiButtonUI( false );

			if( this.homeMenuView != null ){
				this.homeMenuView.active = false;
			}
			// メダル枚数を非表示.
			if( this.medalUI != null ){
				this.medalUI.DispOff();
			}
		}

		// SE再生.
		if( isTap ){
			SoundMng.instance.PlaySE( "seCOMMAND" );
		}
	}

	//!< 転職UIを開始する.
	private void OnTapClassChange( int centerOrder )
	{
		// The Status and MainButton top menus stay hidden while the class-change screen is open.
		// OnClassChageUIClose shows them again, clears the ClassChange bit and refreshes the
		// views.
		if( this.IsSceneBusy() ){
			return;
		}

		this.sceneStates.Set(SceneStateClassChange, true);

        // 不要UIを非表示.
		Earth.PartyUI.Home.DispOffTopUI( new Earth.PartyUI.Home.TopMenu[]{
			Earth.PartyUI.Home.TopMenu.Status,
			Earth.PartyUI.Home.TopMenu.MainButton
		});

        // 転職UIを表示する.
        Earth.PartyUI.ClassChange.Disp(
                                centerOrder,
								this.OnClassChageUIClose,
                                this.OnUpdateClassInfo
                            );
	}

	private void OnClassChageUIClose()
	{
		this.sceneStates.Set(SceneStateClassChange, false);

		// ホーム画面を戻す.
		Earth.PartyUI.Home.DispTopUI( new Earth.PartyUI.Home.TopMenu[]{
			Earth.PartyUI.Home.TopMenu.Status,
			Earth.PartyUI.Home.TopMenu.MainButton
		});
		Earth.TopUI.Kirakira.Disp();

		this.UpdateUserInfo();
	}

	private void OnUpdateClassInfo( entityMember member )
	{
	}


	/// <summary>
	/// Uses the same handoff as the friend list. The Equip bit and isIntterapt block taps, and
	/// SceneStateWaitDispOffEnd holds DoDispOff until DoOpenChangeEquipWeaponUI has requested its
	/// screen.
	/// </summary>
	private void OnTapEquip( int order, int actionInt )
	{
		if( this.IsSceneBusy() ){
			return;
		}

		this.sceneStates.Set(SceneStateEquip, true);

		this.isIntterapt = true;

		this.DispOff();

		this.sceneStates.Set(SceneStateWaitDispOffEnd, true);
		this.StartUpdate( this.DoOpenChangeEquipWeaponUI( order, actionInt ) );
	}

	private IEnumerator DoOpenChangeEquipWeaponUI( int order, int actionInt )
	{
		// なぜか、フレーム待ちしないと、f_textBMPの幅合わせのタイミングがおかしくなってしまう.
		yield return new WaitForSeconds(0.3f);

		while( nguiMng.instance.IsFadePlay() ){
			yield return null;
		}

		// Once m_Active is false the wait bit is cleared, which lets DoDispOff end the scene. The
		// mode is chosen from actionInt, and both modes reopen the home through
		// OnCloseUIStaticAction.
		while( this.m_Active ){
			yield return null;
		}

		this.sceneStates.Set(SceneStateWaitDispOffEnd, false);

		if( euiPartyTopStatus.CloseActionIsGoChangeEquip(actionInt) ){
			EquipAvaterMode.OpenWeaponMode( this.partyNum, order, OnCloseUIStaticAction );
		}else
		{
			EquipAvaterMode.OpenDressUpMode( this.partyNum, order, OnCloseUIStaticAction );
		}
	}

//!< バックキー処理 (UI無い場合は、バックキー処理をしない)  Android Only.
	public override void OnPressBackKey( bool isDown )
	{
		// Acts on key release only. It quits when the home is idle and status mode is off;
		// otherwise the key is ignored.
		if( !isDown ){
			if( this.IsSceneBusy() ){
				return;
			}

			if( this.statusUI != null && this.statusUI.IsDisp() ){
				return;
			}

			EarthUtil.QuitApplication();
		}
	}

	//!< 割り込み処理中か判別する.
	public bool IsIntteraptTiming()
	{
		return this.isIntterapt;
	}

    public bool IsTitleMode
    {
        get { return this.isTitleMode_; }
        set { this.isTitleMode_ = value; }
    }

    /// <summary>
    /// pos is a copy that the model controller converts in place before it is returned.
    /// </summary>
    public Vector3 homePosToScreenPos(Vector3 pos)
    {
        this.modelController.HomePosToScreenPos(ref pos, this.m_transform);    // ローカルのままで計算し、screenPosも次元を０面にして直接並列に書き込む.
        return pos;
    }

	/// <summary>
	/// SetVisible resets this and DoDisp sets it near its end; while it is false, IsSceneBusy and
	/// Update refuse input.
	/// </summary>
	public bool				IsDispReady{ get; private set; } //!< シーン表示準備フラグ.

	private Coroutine dispCoroutine;
	
	private bool			pointingPress;				//!< ポインティングプレス.
	private bool			pointingRelease;			//!< ポインティングリリース.
	private Vector2			pointingPressPos;			//!< ポインティングプレスした座標.

	/// <summary>
	/// True while a show, a hide or the event chain owns the screen; IsSceneBusy honours it only
	/// when no Lua script is running.
	/// </summary>
	[SerializeField]
	private bool			isIntterapt;			//!< お知らせ画面などの実移動でupdateを止めるか判別する.

	//------------------------------------------------------
	// メニュー処理の排他制御用.
	private bool isScriptIntterapt = false;

	private nguiObject		multiButtonUI;

	/// <summary>
	/// Scans all SceneStateMax bits; any set bit means a sub-screen, a handoff or a move is in
	/// progress.
	/// </summary>
	private bool IsIdleSceneState()
	{
		for( int i = 0; i < this.sceneStates.Length; i++ ){
			if( this.sceneStates.Get(i) ){
				return false;
			}
		}

		return true;
	}

	private void CanTouch( bool flag )
    {
		nguiMng.instance.canTouch = flag;
	}

	/// <summary>
	/// When fadeOut is true, a euiPartyTopFade overlay is started and faded out through nguiMng.
	/// When it is false, an existing overlay is faded in and ended, and nothing happens when there
	/// is none.
	/// </summary>
	private void FadeHomeScene( bool fadeOut )
	{
		if( fadeOut ){
			var fadeUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiPartyTopFade>();
            fadeUI.parentScene = this;
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut( fadeUI, 1.0f, 0.375f );
		}else
		{
			var fadeUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTopFade>();
			if( fadeUI != null ){
				SingletonMonoBehaviour<nguiMng>.instance.FadeIn( fadeUI, 0.375f );
                fadeUI.EndScene();
            }
		}
	}

	/// <summary>
	/// Busy before IsDispReady, while any state bit is set, while isIntterapt is set with no Lua
	/// script running, or while the screen is faded to black. The banner, menu, present, news,
	/// friend, reward, character, class-change, equipment, tool-box and back-key handlers check it
	/// first.
	/// </summary>
	public bool IsSceneBusy()
	{
		// 初期化前は、常にビジー.
		if (this.IsDispReady == false)
        {
            return true;
        }

        if (IsIdleSceneState() == false)
        {
			return true;
		}

		// スクリプトで外部起動している場合は、排他処理を行わない.
		if (LuaMng.instance.IsRunning() == false && IsIntteraptTiming() == true)
        {
			return true;
		}
		if (nguiMng.instance.IsFadeBlack()) {
			return true;
		}

		return false;
	}

	// 3D生成によってちらつくのを防ぐために、ブラーのアルファを入れる.
	private void FadeBlurPanelActive( bool active )
	{
		// Does nothing if the fade manager or its blur panel is absent; only the UIPanel's enabled
		// flag changes.
		if( SingletonMonoBehaviour<nguiMng>.instance.fadeMng != null && SingletonMonoBehaviour<nguiMng>.instance.fadeMng.blurPanel != null ){
			UIPanel panel = SingletonMonoBehaviour<nguiMng>.instance.fadeMng.blurPanel.GetComponent<UIPanel>();
			if( panel != null ){
				panel.enabled = active;
			}
		}
	}

#region マルチボタン表示
	/// <summary>
	/// With several Conditional attributes, a call is kept when any listed symbol is defined; both
	/// are defined at the top, so these calls are compiled in.
	/// </summary>
	[Conditional("ENABLE_MULTIBUTTON_ON_HOME")]
	[Conditional("ENABLE_TOOLBOXBUTTON_ON_HOME")]
	private void LoadMultiButtonUI()
	{
		if( this.multiButtonUI == null ){
			this.multiButtonUI = this.LoadObject("Button_Item");
		}
	}

	[Conditional("ENABLE_TOOLBOXBUTTON_ON_HOME")]
	[Conditional("ENABLE_MULTIBUTTON_ON_HOME")]
	private void UnloadMultiButtonUI()
	{
		this.UnloadObject( ref this.multiButtonUI );
	}

	/// <summary>
	/// A null button counts as loaded and not in error, so both checks pass when the button was
	/// never loaded or has been unloaded.
	/// </summary>
	private bool IsLoadedMultiButtonUI()
	{
		if( this.multiButtonUI != null && !this.multiButtonUI.isLoaded ){
			return false;
		}
		return true;
	}

	private bool IsErrorMultiButtonUI()
	{
		if( this.multiButtonUI != null && this.multiButtonUI.isError ){
			return true;
		}
		return false;
	}

	[Conditional("ENABLE_MULTIBUTTON_ON_HOME")]
	[Conditional("ENABLE_TOOLBOXBUTTON_ON_HOME")]
	private void InitializeMultiButtonUI()
	{
		StartUpdate( DoItnializeMultiButtonUI() );
	}

	private IEnumerator DoItnializeMultiButtonUI()
	{
		if( this.multiButtonUI == null ){
			yield break;
		}

		// ロード待ち.
		while( !this.multiButtonUI.isLoaded ){
			yield return null;
		}
		
		// エラー処理.
		if( this.multiButtonUI.isError ){
			this.UnloadObject( ref this.multiButtonUI );
			yield break;
		}
		
		// 表示する.
		if( this.multiButtonUI.gameObject == null ){
			// UIを生成する.
			Transform uiTrans = this.multiButtonUI.Instantiate( this.m_transform ).transform;
			uiTrans.localScale = Vector3.one * uiUtil.screenScale;
			// Scaled by uiUtil.screenScale rather than euiLayoutBase.screenScale; at scale 1 the
			// button sits at (182, -192). It is created hidden.
			uiTrans.localPosition = new Vector3(ToolButtonOffsetX,ToolButtonOffsetY, 0f) * uiUtil.screenScale;

			euiButton.AddTouchEvent(uiTrans, "Offset/Btn_Img", this.OnTapToolBoxButton);
 
			uiUtil.SetActive(uiTrans, false);
		}
		yield break;
	}


	/// <summary>
	/// The button stays hidden until Earth.User.IsEndTutorial() is true, whatever disp asks for.
	/// The change runs through SetActiveDelay in a tracked coroutine.
	/// </summary>
	[Conditional("ENABLE_MULTIBUTTON_ON_HOME")]
	[Conditional("ENABLE_TOOLBOXBUTTON_ON_HOME")]
	private void DispMultiButtonUI(bool disp)
	{
		// 救助チュートリアルが終了している.
		disp = disp && Earth.User.IsEndTutorial();

		// ボタンの表示
		this.StartUpdate(this.multiButtonUI.SetActiveDelay(disp));

		return;
	}

	/// <summary>
	/// Raises isIntterapt and switches euiSceneMng to Item mode; the home stays busy until
	/// isIntterapt is cleared again.
	/// </summary>
	private void OnTapToolBoxButton(GameObject sender)
	{
		if( this.IsSceneBusy() ){
			return;
		}

		this.isIntterapt = true;
		SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.Item;
	}
#endregion

    /// <summary>
    /// Calls are compiled only where ENABLE_PROMOTION_MODE is defined at the call site, and this
    /// file does not define it.
    /// </summary>
    [Conditional("ENABLE_PROMOTION_MODE")]
    public void PromotionDispBanner(bool flag)
    {
        if (this.bannerUI != null)
        {
            if (flag)
            {
                this.bannerUI.Disp();
            }
            else
            {
                this.bannerUI.DispOff();
            }
        }
    }

    /// <summary>
    /// Returns false when no status layout exists, including after a load error.
    /// </summary>
    public bool IsDispStatusUI()
    {
        if (this.statusUI == null)
        {
            return false;
        }

        return this.statusUI.IsDisp();
    }
}
