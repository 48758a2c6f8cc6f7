/*
 * Coordinates the game's top-level UI modes as a singleton. A requested mode, set through mode or
 * OnTouchTopMenu, is applied step by step by UpdateScenes: it calls the current mode's DispOff
 * method until that reports DispOff, commits the switch, and then calls the new mode's Disp method
 * until that reports Disp. Scene switching is held back while the title sequence runs; StartTitle
 * drives one title coroutine at a time and EndTitleSeq unlocks UpdateScenes. The same object also
 * gates mission effects, rank-up playback and full-screen movie flags. It issues server requests
 * for login bonus, home info, notices, friends, support members and presents, and caches the
 * results in fields that the UI reads back through properties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Reflection.ObfuscationAttribute(Exclude=true)]
public class euiSceneMng : SingletonMonoBehaviour<euiSceneMng> {

	//---------------------------------------------

	const string MoviePrefabPath = "Prefab/Movie/MovieRender";		// ムービー再生用レンダラ・Prefab名
	const string MovieCameraPrefabPath = "Prefab/Movie/TestFrontCam";		// ムービー再生用カメラ・Prefab名

	/// <summary>
	/// Display phase of the current mode. Open is a pending asynchronous show (Gacya uses it), Disp
	/// is fully shown, Close is hiding in progress and DispOff is fully hidden. The Disp and
	/// DispOff methods write only m_modeDispNext; UpdateScenes copies it into m_modeDispNow at the
	/// end of each unblocked call.
	/// </summary>
	enum eDispState
	{
		Open,
		Disp,
		Close,
		DispOff,
	}
	eDispState m_modeDispNow = eDispState.DispOff;
	eDispState m_modeDispNext = eDispState.DispOff;

	/// <summary>
	/// m_modeNow is the mode actually shown and m_modeNext is the requested one. They differ while
	/// a switch is pending.
	/// </summary>
	eUISceneMode m_modeNow = eUISceneMode.Null;
	eUISceneMode m_modeNext = eUISceneMode.Null;
	/// <summary>
	/// The mode that was left at the last committed switch. DispParty reads it to reopen the party
	/// menu after Book, and DispMulti reads it to choose sublayer display.
	/// </summary>
	eUISceneMode m_modeLast = eUISceneMode.Null;

	/// <summary>
	/// Handle of the running title coroutine, non-null only while a sequence runs. OnEndTitleUpdate
	/// nulls it when the sequence finishes, and Clear and StartTitle stop it first.
	/// </summary>
	System.Collections.IEnumerator m_update = null;

	/// <summary>
	/// Last title sequence started. Only EndTitleSeq sets End, and End both turns StartTitle into a
	/// no-op and lets UpdateScenes switch scenes. Clear resets it to Null, which blocks
	/// UpdateScenes again.
	/// </summary>
	eUITitleMode m_titleMode = eUITitleMode.Null;
	public nguiObject[] titleUI = null;
	public bool titleRestart = false;
	public bool titleAutoDispLoading = false;		// true時は画面を暗転して次のローディング画面を表示するとき
	public bool titleDataInheritEntry = false;		// true時は「データを引き継ぐ」から遷移したタイトルである
	public bool titlePreDownload = false;			// true時はインストール直後、もしくはcacheKakunin失敗後に、必須なアセットのみDLした状態である
	public bool titleEndFileVerify = false;			// true時はcacheKakuninにより、ゲーム起動に必要なアセットはDL済であると判定されている
	public bool titleEndAllDownload = false;		// true時は必須アセット、任意アセットのDLを完了した状態である
	public bool tutorialSupport = false;			// 途中からチュートリアルを開始するためのglobalフラグ

	/// <summary>
	/// Created on demand by OnStartMission or OpenBattleWindow, stepped by UpdateScenes, and
	/// dropped once it reports IsEndWorking.
	/// </summary>
	euiMissionMng m_missionMng = null;

	/// <summary>
	/// Handle of the Scene_AfterDisplay run started by DispMap. UpdateScenes nulls it once the run
	/// finishes, so a later DispMap can start another one.
	/// </summary>
	public LuaMng.LuaInfo earthLuaInfo = null;
	public LuaMng.LuaInfo partyTopLuaInfo = null;
	/// <summary>
	/// Mode handed to euiQuest when DispQuest opens a fresh quest scene. DispMulti sets
	/// MultiEventTop for QuestMulti, and DispOffMulti sets it back to EventTop.
	/// </summary>
	public euiQuest.eDispMode QuestDispMode;
	private bool m_questReOpen = false;
	/// <summary>
	/// When true, DispOffQuest only hides the quest scene instead of ending it, and the next
	/// DispQuest reopens it and clears the flag. DispParty, DispItem and DispBase end a quest scene
	/// that was left hidden while the flag is set.
	/// </summary>
	public bool QuestReOpen
	{
		get
		{
			return m_questReOpen;
		}
		set
		{
			m_questReOpen = value;
		}
	}
	public bool dialogResult = false;
	public int currentBtn = 0;

	/// <summary>
	/// Stops the title coroutine, unloads the mission manager and resets the waiting view. The
	/// title mode becomes Null rather than End, so UpdateScenes stays blocked until EndTitleSeq is
	/// called again.
	/// </summary>
	public void Clear()
	{
		if(m_update != null) {
			CoroutineMng.Stop (m_update);
			m_update = null;
		}
		if(m_missionMng != null) {
			m_missionMng.Unload();
			m_missionMng = null;
		}
		m_waitingView.Clear ();
		m_titleMode = eUITitleMode.Null;
	}

	public bool IsUpdate()
	{
		return m_update != null;
	}

	/// <summary>
	/// Completion callback passed to every title sequence. Nulling m_update makes IsUpdate report
	/// false, and a pending titleAutoDispLoading request shows the loading view exactly once.
	/// </summary>
	void OnEndTitleUpdate()
	{
		m_update = null;

		if (titleAutoDispLoading) {
			Earth.LoadingView.Disp(true);
			titleAutoDispLoading = false;
		}
	}

	/// <summary>
	/// With all three modes on Title and both display states on DispOff, IsChanging reports true
	/// and IsNeedBlur false until a real mode is requested; touch stays disabled.
	/// </summary>
	public void InitTitle()
	{
		m_modeNow = eUISceneMode.Title;
		m_modeNext = eUISceneMode.Title;
		m_modeLast = eUISceneMode.Title;
		m_modeDispNow = eDispState.DispOff;
		m_modeDispNext = eDispState.DispOff;

		SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;
	}

	/// <summary>
	/// Ignored once the title has ended. Otherwise any running sequence is stopped first, so at
	/// most one runs at a time. Null and End build no sequence, which leaves nothing running and
	/// m_titleMode unchanged. A non-null arg must unbox to the enum of its case, or the cast
	/// throws.
	/// </summary>
	public void StartTitle(eUITitleMode titleMode, object arg)
	{
		if (m_titleMode == eUITitleMode.End) {
			return;
		}

		int titleFadeRQ = euiSceneRenderQueue.titleFadeRQ;
		if(m_update != null) {
			CoroutineMng.Stop (m_update);
			m_update = null;
		}
		switch (titleMode)
		{
		case eUITitleMode.Null:
		case eUITitleMode.End:
			break;
		case eUITitleMode.LoadTitle:
			m_update = euiTitleSeqCommon.Load(OnEndTitleUpdate);
			break;
		case eUITitleMode.Caution:
			m_update = euiTitleSeqCommon.Caution(titleFadeRQ, OnEndTitleUpdate);
			break;
		case eUITitleMode.TopFirst:
			if(arg == null) {
				arg = euiTitleSeqFirst.eBootMode.Default;
			}
			m_update = euiTitleSeqFirst.Top(titleFadeRQ, (euiTitleSeqFirst.eBootMode)arg, OnEndTitleUpdate);
			break;
		case eUITitleMode.TopContinue:
			m_update = euiTitleSeqContinue.Top(titleFadeRQ, OnEndTitleUpdate);
			break;
		case eUITitleMode.ConfirmDownload:
			if (arg == null)
			{
				arg = Earth.TitleUI.ConfirmDownload.eKind.FullDL;
			}
			m_update = euiTitleSeqCommon.ConfirmDownload((Earth.TitleUI.ConfirmDownload.eKind)arg, titleFadeRQ, OnEndTitleUpdate);
			break;
		case eUITitleMode.WaitDownload:
			m_update = euiTitleSeqCommon.Downloading(titleFadeRQ, OnEndTitleUpdate);
			break;
		case eUITitleMode.WaitFileVerifyAndDownload:
			if(arg == null) {
				arg = eLOAD_FILEMAP.FULL;
			}
			m_update = euiTitleSeqCommon.FileVerifyAndDownload(titleFadeRQ, OnEndTitleUpdate);
			break;
		case eUITitleMode.Charamake:
			m_update = euiTitleSeqFirst.CharaMake(titleFadeRQ, OnEndTitleUpdate);
			break;
		case eUITitleMode.MovieOP:
			m_update = euiTitleSeqFirst.Movie(titleFadeRQ, OnEndTitleUpdate);
			break;
		}
		// m_titleMode is recorded only when a sequence was actually built and started.
		if(m_update != null) {
			m_titleMode = titleMode;
			CoroutineMng.Start (m_update);
		}
	}

	public void LoadTitleCharaMake ()
	{
		// Loads character making only when booted into the title and only if it is not loaded yet,
		// so repeated calls do not reload it.
		if ((Scene.BootMode == Scene.eBootMode.Title) && (Earth.CharaMake.Exists () == false)) {
			Earth.CharaMake.Load (false, 1);
		}
	}

	//----------------------------------------

	public eUISceneMode mode
	{
		// Returns the requested mode, which may not be shown yet. The setter stores it and
		// refreshes the top menu highlight only when the value changes; the actual switch happens
		// later in UpdateScenes.
		get
		{
			return m_modeNext;
		}
		set
		{
			if(m_modeNext != value)
			{
				m_modeNext = value;
				UpdateTopMenu();
			}
		}
	}
	/// <summary>
	/// Highlights the tab for the requested mode, not the shown one. QuestMulti shares the Multi
	/// tab, and modes without a tab map to None. While an euiMulti scene exists the Multi tab is
	/// highlighted whatever the mode. Nothing happens when no top menu scene exists.
	/// </summary>
	public void UpdateTopMenu()
	{
		euiTopMenu topMenu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
		if(topMenu != null)
		{
			if(SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>() == null)
			{
				switch(m_modeNext)
				{
				case eUISceneMode.Party:
					topMenu.activeMenu = euiTopMenu.eMenu.Party;
					break;
				case eUISceneMode.Map:
					topMenu.activeMenu = euiTopMenu.eMenu.Map;
					break;
				case eUISceneMode.Quest:
					topMenu.activeMenu = euiTopMenu.eMenu.Quest;
					break;
				case eUISceneMode.Multi:
					topMenu.activeMenu = euiTopMenu.eMenu.Multi;
					break;
				case eUISceneMode.QuestMulti:
					topMenu.activeMenu = euiTopMenu.eMenu.Multi;
					break;
				case eUISceneMode.Gacya:
					topMenu.activeMenu = euiTopMenu.eMenu.Gacya;
					break;
				case eUISceneMode.Base:
					topMenu.activeMenu = euiTopMenu.eMenu.Base;
					break;
				default:
					topMenu.activeMenu = euiTopMenu.eMenu.None;
					break;
				}
			}
			else
			{
				topMenu.activeMenu = euiTopMenu.eMenu.Multi;
			}
		}
	}

	public void OnTouchTopMenu(eUISceneMode mode)
	{
		// Tapping the tab of the already requested mode returns that mode to its top. For Gacya, a
		// missing scene forces the state to DispOff so the next UpdateScenes runs DispGacya and
		// fetches the list again. Other modes ignore a repeated tap. Tapping a different tab
		// requests that mode and then runs the login-bonus check.
		if(m_modeNext == mode)
		{
			switch(mode)
			{
			case eUISceneMode.Base:
				BaseMng.ReturnBaseTop();
				break;
			case eUISceneMode.Gacya:
				euiGacya gacya = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacya>();
				if(gacya==null)
				{
					m_modeDispNow = eDispState.DispOff;
				}
				else
				{
					m_modeDispNow = eDispState.Disp;
					SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiGacya>();
				}
				break;
			case eUISceneMode.Multi:
				Earth.Multi.Scene.ReturnTop();
				break;
			}
		}
		else
		{
			this.mode = mode;
			RequestLogin();
		}
	}
	/// <summary>
	/// Title, Base and Gacya never need blur. Map needs it only while the switch to Map is still
	/// pending. Every other requested mode needs it.
	/// </summary>
	public bool IsNeedBlur()
	{
		switch(m_modeNext)
		{
		case eUISceneMode.Title:
		case eUISceneMode.Base:
		case eUISceneMode.Gacya:
			return false;
		case eUISceneMode.Map:
			return m_modeNow != m_modeNext;
		}
		return true;
	}
	/// <summary>
	/// True while a requested mode has not become current, or while the current mode is in Open,
	/// Close or DispOff rather than Disp.
	/// </summary>
	public bool IsChanging()
	{
		return m_modeNow != m_modeNext || m_modeDispNow != eDispState.Disp;
	}
	public bool CanPopup()
	{
		// A popup is allowed only when no switch is in progress, touch and button callbacks are
		// enabled, the requested mode is not Mission, no euiMsg scene is up, and the party top is
		// not at its interrupt timing.
		return !IsChanging()
				&& SingletonMonoBehaviour<nguiMng>.instance.canTouch
				&& euiButtonMng.instance.callbackEnabled
				&& mode != eUISceneMode.Mission
				&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMsg>() == null
				&& !IsPartyTopInterrupting();
	}

	public bool IsPartyTopInterrupting()
	{
		euiPartyTop partyTop = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();
		if (partyTop == null) {
			return false;
		}
		return partyTop.IsIntteraptTiming();
	}

	public eUISceneMode GetLastSceneMode()
	{
		return m_modeLast;
	}

	public void UpdateScenes(List<euiScene> scenes)
	{
		// A finished Lua run is released before the blocking checks, so this happens even while
		// dialogs block scene changes. Earth.TopUI.Status is also updated on every call, blocked
		// or not.
		if (earthLuaInfo != null)
		{
			if (earthLuaInfo.isFinish)
			{
				earthLuaInfo = null;
			}
		}

		// ダイアログ表示中はシーンを変更しない（エラー中でも変更しない）
		// 散布エフェクトが再生中は何もしない
		if(!(Earth.Dialog.IsDisp() || Earth.Dialog.isError) && !Earth.ScatterEffect.IsPlaying()
			&& m_titleMode == eUITitleMode.End && scenes != null)
		{
			// Hide branch. It runs while a switch is pending, or while the state is Close so that
			// a multi-call hide keeps going. Example, Party to Map: the first call hides the party
			// top and reports Close. A later call, once the party top is inactive, reports
			// DispOff; m_modeNow becomes Map and the Switcher goes to Field. Following calls take
			// the show branch until DispMap reports Disp.
			if(m_modeNow != m_modeNext || m_modeDispNow == eDispState.Close)
			{
				euiFadeMng fadeMng = SingletonMonoBehaviour<nguiMng>.instance.fadeMng;
				// A fade starts only when the blur panel is not already heading to a target
				// (alphaNext is 0). The second argument is 5000 when leaving Map and 0 otherwise.
				if(fadeMng != null)
				{
					euiBlurPanel blurPanel = fadeMng.blurPanel;
					if(blurPanel != null && blurPanel.alphaNext == 0f)
					{
						int zoneWait = (m_modeNow == eUISceneMode.Map) ? 5000 : 0;
						SingletonMonoBehaviour<nguiMng>.instance.FadeTo(true, zoneWait, 1f, 0f);
					}
				}
				switch(m_modeNow)
				{
				case eUISceneMode.Party:
					DispOffParty();
					break;
				case eUISceneMode.Item:
					DispOffItem();
					break;
				case eUISceneMode.Quest:
					DispOffQuest();
					break;
				case eUISceneMode.QuestMulti:
					DispOffMulti();
					break;
				case eUISceneMode.Multi:
					DispOffMulti();
					break;
				case eUISceneMode.Map:
					DispOffMap();
					break;
				case eUISceneMode.Base:
					DispOffBase();
					break;
				case eUISceneMode.Mission:
					DispOffMission();
					break;
				case eUISceneMode.Gacya:
					DispOffGacya();
					break;
				case eUISceneMode.CharMake:
					DispOffCharMake();
					break;
				case eUISceneMode.Book:
					DispOffBook();
					break;
				default:
					// Modes without a hide method, such as Title, count as hidden at once.
					m_modeDispNext = eDispState.DispOff;
					break;
				}
				// The switch commits only once the old mode reports fully hidden. m_modeDispNow
				// still holds the old mode's state here, so the fade-in runs only if the old mode
				// had been shown, the new mode needs blur, and the screen is black.
				if(m_modeDispNext == eDispState.DispOff)
				{
					m_modeLast = m_modeNow;
					m_modeNow = m_modeNext;
					
					if(m_modeNext == eUISceneMode.Map) {
						SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Field);
					} else if (m_modeDispNow!=eDispState.DispOff && IsNeedBlur() && SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack())
					{
						SingletonMonoBehaviour<nguiMng>.instance.FadeIn(0.375f);
					}
				}
			}
			else if(m_modeDispNow != eDispState.Disp)
			{
				switch(m_modeNow)
				{
				case eUISceneMode.Party:
					DispParty();
					break;
				case eUISceneMode.Item:
					DispItem();
					break;
				case eUISceneMode.Quest:
					DispQuest();
					break;
				case eUISceneMode.QuestMulti:
					DispMulti();
					break;
				case eUISceneMode.Multi:
					DispMulti();
					break;
				case eUISceneMode.Map:
					DispMap();
					break;
				case eUISceneMode.Base:
					DispBase();
					break;
				case eUISceneMode.Mission:
					DispMission();
					break;
				case eUISceneMode.Gacya:
					DispGacya();
					break;
				case eUISceneMode.CharMake:
					DispCharMake();
					break;
				case eUISceneMode.Book:
					DispBook();
					break;
				default:
					m_modeDispNext = eDispState.Disp;
					break;
				}
			}
			// Commits the phase chosen by whichever method ran this call; a method that did not
			// write m_modeDispNext leaves its previous value in force.
			m_modeDispNow = m_modeDispNext;
			
			// The mission manager is stepped only on unblocked calls, so dialogs and scatter
			// effects pause it too.
			if(m_missionMng!=null)
			{
				m_missionMng.UpdateMission();
				if(m_missionMng.IsEndWorking())
				{
					m_missionMng = null;
				}
			}
		}

		Earth.TopUI.Status.Update();
	}

	public bool isTitle
	{
		get
		{
			// Stays true from startup until EndTitleSeq, including while m_titleMode is Null.
			return m_titleMode != eUITitleMode.End;
		}
	}
	public void EndTitleSeq()
	{
		m_titleMode = eUITitleMode.End;
	}

	//----------------------------------------

	/// <summary>
	/// フォーカス変更。
	/// </summary>
	///  iOSの場合、Click..アセットのインストール・引き継ぎ確認ダイアログを閉じた際に呼ばれる
	void OnApplicationFocus(bool focus)
	{
		//----------------------------------------
		// ムービー再生中の外部復帰
		if (isPlayingMovie && !focus)
		{
			// Losing focus during playback marks the movie as suspended; PlayMovieFull clears both
			// flags when it finishes.
			suspendMovie = true;
		}
	}

	//--------------------------------------------

	public Coroutine PlayMovie_A()
	{
		// Each PlayMovie_* entry plays the opening movie through PlayMovieFull with the control
		// mode named in its call; the returned Coroutine can be yielded on.
		return CoroutineMng.Start(PlayMovieFull(GAMEDEFINE.MOVIE_OPENING_FILENAME_ENC, FullScreenMovieControlMode.Full));
	}
	public Coroutine PlayMovie_Full()
	{
		return CoroutineMng.Start(PlayMovieFull(GAMEDEFINE.MOVIE_OPENING_FILENAME_ENC, FullScreenMovieControlMode.Full));
	}
	public Coroutine PlayMovie_Cancel()
	{
		return CoroutineMng.Start(PlayMovieFull(GAMEDEFINE.MOVIE_OPENING_FILENAME_ENC, FullScreenMovieControlMode.CancelOnInput));
	}
	public Coroutine PlayMovie_Hidden()
	{
		return CoroutineMng.Start(PlayMovieFull(GAMEDEFINE.MOVIE_OPENING_FILENAME_ENC, FullScreenMovieControlMode.Hidden));
	}
	public bool IsPlayingMovie()
	{
		return isPlayingMovie;
	}

	// ムービー再生中か（PlayMovieFull後）
	private bool isPlayingMovie = false;
	// Application.Focus変更時に一時停止するフラグ
	private bool suspendMovie = false;
	// ムービー再生のフルスクリーン表示
	private IEnumerator PlayMovieFull(string filepath, FullScreenMovieControlMode mode = FullScreenMovieControlMode.CancelOnInput)
	{
		// isPlayingMovie is set before the play call and cleared after one yielded frame.
		// IsPlayingMovie and OnApplicationFocus read that window.
		string fullpath = ExternalUtil.CreateFullpath(filepath, eLOAD_PATH.STREAMINGASSETS);

		// ムービーデータの読み込み待ち用コルーチンも連動して止まるよう、このコルーチン全体を無限ループする
		// よってこのコルーチン中のyieldは1つまで？というかこのコルーチン自体を止める必要がある
		// 無条件にこのコルーチンを実行すると、アプリ終了までコルーチンが終了しなくなるので、enableフラグで切り替え
		bool enableSuspendLoop = false;
		if (enableSuspendLoop)
		{
			bool first = true;
			do
			{
				// ムービー再生開始前
				isPlayingMovie = true;
				suspendMovie = false;

				// エリア移動時に前のシーンのムービー再生をキャンセルする場合、php状態反映前に2フレーム空ける（即再生のidle状態にならない）
				if (!first)
				{
					for (int i = 0; i < 1; i++) yield return null;
				}
				first = false;

				Handheld.PlayFullScreenMovie(fullpath, Color.black, mode);

				yield return null;

				isPlayingMovie = false;
				// ムービー再生終了を待つ方法がなく、終了フラグも得られないので、外部起動状態に遷移した場合には再生中→終了→再生中→終了になる欠点を解決できていない
			}
			while (suspendMovie);
		}
		else
		{
			// ムービー再生開始前
			isPlayingMovie = true;

			// Playback starts on a black background with the caller's control mode.
			Handheld.PlayFullScreenMovie(fullpath, Color.black, mode);

			yield return null;
		}
		
		isPlayingMovie = false;
		suspendMovie = false;
	}

	public void PlayMovie(string filepath, int width, int height, string description = null)
	{
	}

	/// <summary>
	/// 動画再生終了時のコールバック
	/// </summary>
	private void OnMovieEnd()
	{
		// Full teardown: destroys the movie objects and also restores the scene state that
		// DestroyMovie resets.
		DestroyMovie();
	}
	/// <summary>
	/// 動画再生オブジェクトの破棄
	/// </summary>
	/// <param name="destroyOnly">オブジェクトの破棄のみ</param>
	public void DestroyMovie(bool destroyOnly = false)
	{
		// 再生オブジェクトの破棄
		if(m_movieObjects != null)
		{
			// Objects are destroyed from the last index down. The list is then released, so a
			// later call skips this loop.
			for(int i=m_movieObjects.Count - 1; 0<=i; i--)
			{
				SystemUtil.Destroy(m_movieObjects[i]);
			}
			m_movieObjects.Clear();
			m_movieObjects = null;
		}
		
		// With destroyOnly false, the sun object is shown again, the Switcher returns to Field and
		// the master volume is set back to 1.
		if(!destroyOnly)
		{
			// ムービー終了後のオブジェクト表示設定
			uiUtil.SetActive(m_sunObject, true);
			
			// オブジェクトのライティングなどの設定変更をしてるので戻す
			SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Field);
			
			SingletonMonoBehaviour<SoundMng>.instance.SetMasterVolume(1f);
		}
	}

	private List<GameObject> m_movieObjects = null;
	private GameObject m_sunObject = null;

	void DispMap()
	{
		// Until the terrain reports its minimum load, nothing happens and the state is left as it
		// is, so the next UpdateScenes retries.
		if(SingletonMonoBehaviour<TerrainUpdater>.instance.IsLoadedMinimum() == false) return;

		// While a fade is playing, the map scenes are not shown and Disp is not set, so this
		// method is called again. The LOD refresh, info message and dungeon preload below still
		// run on each of those calls.
		if(!SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
		{
			if(SingletonMonoBehaviour<nguiMng>.instance.IsFade())
			{
				SingletonMonoBehaviour<nguiMng>.instance.FadeIn(0.375f);
			}
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopStatus>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMapObjMng>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMapScaleBar>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopPreLocation>();

			m_modeDispNext = eDispState.Disp;

			// A new Scene_AfterDisplay run starts only if the previous one is no longer running.
			if(Earth.Lua.IsRunning (earthLuaInfo) == false)
			{
				// Earth.lua の Scene_AfterDisplay を呼ぶ
				earthLuaInfo = SingletonMonoBehaviour<LuaMng>.instance.CreateFromScene(GAMEDEFINE.SCENENAME_EARTH, LuaMng.eReservedFunction.Scene_AfterDisplay);
			}
			
			// ナビゲーション実行中の林エル再配置
			if(navRouteMng.isSetup)
			{
				SingletonMonoBehaviour<navMng>.instance.UpdatePlayerVehicle();
			}
		}
		
		SingletonMonoBehaviour<TerrainUpdater>.instance.ForceUpdateLODLevel();

		DispInfomationMsg(euiTopInfomationMsg.DispMode.fade);

		Earth.DungeonUI.Disp.preLoadDungeon();
	}
	/// <summary>
	/// Finishes in one call: the map scenes are hidden, and open navigation or grade-up scenes are
	/// closed through their own back or end paths.
	/// </summary>
	void DispOffMap()
	{
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMapObjMng>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMapScaleBar>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopCamera>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiObjInfo>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopPreLocation>();
	
		euiNavFieldMission navi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNavFieldMission>();
		if(navi != null)
		{
			navi.OnButton_Back(null);
		}
		euiMapObjGradeUp gradeUp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjGradeUp> ();
		if (gradeUp != null) {
			gradeUp.EndScene ();
		}

		m_modeDispNext = eDispState.DispOff;

		DispOffInfomationMsg();

		// The dungeon preload started by DispMap is kept when the next mode is Mission or Quest
		// and ended for any other mode.
		if (m_modeNext != eUISceneMode.Mission && m_modeNext != eUISceneMode.Quest) {
			Earth.DungeonUI.Disp.preLoadDungeonEnd ();
		}
	}

	void DispParty()
	{
		// Any multiplayer session is closed before the party top opens. This check repeats on
		// every retry while the party top is not yet ready.
		if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			Earth.Multi.Session.Close(true);
		}
		SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEndMulti = false;
		
		euiPartyTop partyTop = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiPartyTop>();
		if(partyTop!=null)
		{
			if(!partyTop.IsDisp())
			{
				partyTop.Disp();
			}
			// Returning before Disp is set makes UpdateScenes call DispParty again on later calls
			// until the party top reports ready.
			if(!partyTop.IsDispReady)
			{
				return;
			}
			// Coming back from Book reopens the party menu directly.
			if (euiSceneMng.instance.GetLastSceneMode () == eUISceneMode.Book) {
				partyTop.OpenMenu ();
			}
		}

		SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
		SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopStatus>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMapObjMng>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMapScaleBar>();

		if (QuestReOpen) {
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuest>();
		}

		m_modeDispNext = eDispState.Disp;

		DispInfomationMsg(euiTopInfomationMsg.DispMode.fade);

		Earth.TopUI.Kirakira.Disp ();
	}

	void DispOffParty()
	{
		// Displayed party top: it is hidden and Close is reported. Hidden but still active: the
		// state is left unchanged, so the hide continues next call. Inactive or missing: DispOff.
		euiPartyTop partyTop = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();
		if(partyTop!=null)
		{
			if(partyTop.IsDisp())
			{
				partyTop.DispOff();
				m_modeDispNext = eDispState.Close;
			}
			else if(!partyTop.IsActive())
			{
				m_modeDispNext = eDispState.DispOff;
			}
		}
		else
		{
			m_modeDispNext = eDispState.DispOff;
		}
		
		DispOffInfomationMsg();
		Earth.TopUI.Kirakira.DispOff ();
		// Leaving Party drops both present caches, so the next RequestPresentList or
		// RequestPresentHistoryList fetches from the server again.
		SingletonMonoBehaviour<euiSceneMng>.instance.AllClearPresentList();
	}

	void DispItem()
	{
		euiItem item = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiItem>();
		if(!item.IsDisp())
		{
			item.Disp();
		}
		SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
		SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopStatus>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMapObjMng>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMapScaleBar>();

		if (QuestReOpen) {
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuest>();
		}
		
		m_modeDispNext = eDispState.Disp;
	}

	void DispOffItem()
	{
		// Same three-way rule as DispOffParty: Close while hiding, unchanged while still active,
		// DispOff once inactive or gone.
		euiItem item = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItem>();
		if(item != null)
		{
			if(item.IsDisp())
			{
				item.DispOff();
				m_modeDispNext = eDispState.Close;
			}
			else if(!item.IsActive())
			{
				m_modeDispNext = eDispState.DispOff;
			}
		}
		else
		{
			m_modeDispNext = eDispState.DispOff;
		}
	}

	void DispQuest()
	{
		// A fresh quest scene starts in QuestDispMode. A scene hidden with QuestReOpen set is
		// reopened instead, and the flag is consumed here.
		euiQuest quest = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiQuest>();
		if(!quest.IsDisp())
		{
			if (!QuestReOpen) {
				quest.DispMode = QuestDispMode;
				quest.StartScene ();
				quest.Disp ();
			} else {
				quest.ReOpen ();
				QuestReOpen = false;
			}
		}

		m_modeDispNext = eDispState.Disp;

		DispInfomationMsg(euiTopInfomationMsg.DispMode.fade);

		Earth.DungeonUI.Disp.preLoadDungeon();
	}

	void DispOffQuest()
	{
		// A displayed quest is ended, which also ends the multi scene if an euiMulti exists. With
		// QuestReOpen set it is only hidden. Either way Close is reported until the scene is no
		// longer active.
		euiQuest quest = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuest>();
		if(quest != null)
		{
			if(quest.IsDisp())
			{
				if (!QuestReOpen) {
					quest.EndScene ();
					euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti> ();
					if (multi != null) {
						Earth.Multi.Scene.End ();
					}
				} else {
					quest.DispOff ();
				}
				m_modeDispNext = eDispState.Close;
			}
			else if(!quest.IsActive())
			{
				m_modeDispNext = eDispState.DispOff;
			}
		}
		else
		{
			m_modeDispNext = eDispState.DispOff;
		}

		// The dungeon preload is kept when the next mode is Mission or Map and ended otherwise;
		// DispOffMap applies the mirror rule.
		if (m_modeNext != eUISceneMode.Mission && m_modeNext != eUISceneMode.Map) {
			Earth.DungeonUI.Disp.preLoadDungeonEnd();
		}
	}

	void DispBase()
	{
		// The base scene is created only if missing, and Disp is reported in the same call.
		SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<BaseMng>();

		if (QuestReOpen) {
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiQuest>();
		}

		m_modeDispNext = eDispState.Disp;
	}

	void DispOffBase()
	{
		// EndBase is called on every call while the BaseMng scene still exists, and Close is
		// reported until it is gone.
		BaseMng baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if(baseMng != null)
		{
			baseMng.EndBase();
			m_modeDispNext = eDispState.Close;
		}
		else
		{
			m_modeDispNext = eDispState.DispOff;
		}

		DispOffInfomationMsg();
	}

	void DispMission()
	{
		m_modeDispNext = eDispState.Disp;
	}
	void DispOffMission()
	{
		{
			// The multi scene is ended unless the dungeon scene reports IsBack. All dungeon UI is
			// then ended and the hide finishes in one call.
			euiDungeon dungeon = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeon>();
			if(dungeon != null)
			{
				if(!dungeon.IsBack)
				{
					Earth.Multi.Scene.End();
				}
			}

		}



		Earth.DungeonUI.End.All();
		
		m_modeDispNext = eDispState.DispOff;
	}


	// ミッション
	public void OnStartMission()
	{
		// Reuses a manager created earlier by OpenBattleWindow, so battle windows and the mission
		// share one instance.
		if(m_missionMng == null)
		{
			m_missionMng = new euiMissionMng();
		}
		m_missionMng.StartMission();
	}
	public void OpenBattleWindow(int partyNum)
	{
		if(m_missionMng == null)
		{
			m_missionMng = new euiMissionMng();
		}
		m_missionMng.OpenBattleWindow(partyNum);
	}
	public void CloseBattleWindow(int partyNum)
	{
		// Without a manager there is no window to close, so the call is ignored.
		if(m_missionMng != null)
		{
			m_missionMng.CloseBattleWindow(partyNum);
		}
	}
	public void OnEndMission()
	{
		/*
			400のプロパティ(ラストボス捜索中)が来た後のオーバーフローでちゃんとエリアに戻ってない対応
			 (200のプロパティ(ミッション中)が来ていた場合のみエリアに戻る)
		*/
		svProgressMng.paramRequestIsProgress request = new svProgressMng.paramRequestIsProgress (
			(int)svProgressMng.eProgressType.IS_MISSION_PROGRESS,	// 調査区分
			null,													// 呼出元管理名　→　null：呼出し＝現在のシーン
			new svProgressMng.callbackFinishProgress(OnEndProgress)		// 呼出先特定名　→　受け取り先
		);
		// OnEndProgress ends the mission once the progress query calls back; the answer carried by
		// the request is not examined there.
		SingletonMonoBehaviour<svProgressMng>.instance.RequestIsProgress (request);

	}
	void OnEndProgress(svProgressMng.paramRequestIsProgress request)
	{
		if(m_missionMng != null)
		{
			m_missionMng.EndMission();
		}
	}

	public bool IsPlayMissionEffect()
	{
		// False when no manager exists, as after Clear or once UpdateScenes has dropped it.
		return m_missionMng != null ? m_missionMng.IsWorking() : false;
	}
	
	void DispMulti()
	{
		switch (m_modeNow) {
		case eUISceneMode.Multi:
			// Multi is shown as a sublayer only when entered from QuestMulti or Mission while an
			// euiMulti scene exists. Example: Mission to Multi with euiMulti present gives true;
			// Map to Multi gives false.
			bool sublayer = (m_modeLast == eUISceneMode.QuestMulti || m_modeLast == eUISceneMode.Mission);
			euiMulti multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti> ();
			if (multi == null)
				sublayer = false;
			
			Earth.Multi.Scene.DispTop (sublayer);
			m_modeDispNext = eDispState.Disp;
			break;

		case eUISceneMode.QuestMulti:
			// QuestMulti is the quest scene in MultiEventTop mode, shown through DispQuest with
			// all of its rules.
			QuestDispMode = euiQuest.eDispMode.MultiEventTop;
			DispQuest();
			break;
		}
	}

	void DispOffMulti()
	{
		// When moving within Mission, Multi and QuestMulti, only the current layer is hidden. For
		// any other next mode the quest is closed, QuestDispMode is reset and the multi scene is
		// ended.
		switch(m_modeNext)
		{
		case eUISceneMode.Mission:
		case eUISceneMode.Multi:
		case eUISceneMode.QuestMulti:
			switch (m_modeNow) {
			case eUISceneMode.Multi:
				Earth.Multi.Scene.DispOffTop();
				m_modeDispNext = eDispState.DispOff;
				break;

			case eUISceneMode.QuestMulti:
				DispOffQuest ();
				QuestDispMode = euiQuest.eDispMode.EventTop;
				break;
			}
			break;

		default:
			DispOffQuest ();
			QuestDispMode = euiQuest.eDispMode.EventTop;
			Earth.Multi.Scene.End();
			m_modeDispNext = eDispState.DispOff;
			break;
		}
	}

	void DispGacya()
	{
		// Acts only from DispOff. The state becomes Open while the list request is pending, and
		// later UpdateScenes calls find Open and do nothing.
		if(m_modeDispNow == eDispState.DispOff)
		{
			m_modeDispNext = eDispState.Open;
			
			Dictionary<string, commMysteryInfo> list = new Dictionary<string, commMysteryInfo>();
			// Disp is set only on success and only if Gacya is still the requested mode. Otherwise
			// the state stays Open, and IsChanging keeps reporting true until the mode changes.
			Earth.GacyaSession.GetList(list, (bool success) => {
				if(success && mode == eUISceneMode.Gacya)
				{
					Earth.GacyaUI.GacyaTop.Disp(list);
					m_modeDispNext = eDispState.Disp;
				}
			});
		}
	}

	void DispOffGacya()
	{
		// A shown gacha top is hidden and Close is reported. From Open or Close, DispOff is
		// reported only once the euiGacya scene no longer exists.
		if(m_modeDispNow == eDispState.Disp)
		{
			Earth.GacyaUI.GacyaTop.DispOff();
			m_modeDispNext = eDispState.Close;
		}
		else if(SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacya>() == null)
		{
			m_modeDispNext = eDispState.DispOff;
		}
	}

	void DispCharMake()
	{
		// Plays the tap sound, starts character making and reports Disp within one call;
		// DispOffCharMake is likewise immediate.
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_TAP_CHARACTERMAKE", -1f, -1f);
		Earth.CharaMake.Start(true);
		m_modeDispNext = eDispState.Disp;
	}

	void DispOffCharMake()
	{
		m_modeDispNext = eDispState.DispOff;
	}

	void DispBook()
	{
		// Disp is set before the book scene is opened, so this finishes in one call.
		m_modeDispNext = eDispState.Disp;
		euiMenu.OpenBookScene();
	}

	void DispOffBook()
	{
		m_modeDispNext = eDispState.DispOff;
	}

	public void DispInfomationMsg(euiTopInfomationMsg.DispMode dispMode = euiTopInfomationMsg.DispMode.fade)
	{
		// もしX日まではXXXXXXXXです表示するならaddMissingSceneOPに。DispScene<euiTopInformationMsg> or StartMissingScene<euiTopInformationMsg>で表示
		// addMissingSceneOPで追加している為、ScrollList継承の表示物が色々表示できる。カスタムサイズがオススメ
		// ダイアログを表示したか？TIPSを表示するか？
		if(m_modeNow == eUISceneMode.Map || m_modeNow == eUISceneMode.Party || m_modeNow == eUISceneMode.Base || m_modeNow == eUISceneMode.Item || m_modeNow == eUISceneMode.CharMake || m_modeNow == eUISceneMode.Book) {

			// In Map, Party, Base, Item, CharMake and Book, a maintenance value other than END
			// opens the message scene if none exists, and END hides an existing one. Any other
			// mode hides the message. Example: Party with a pending maintenance value opens it
			// once; later calls leave it as it is.
			eMAINTENANCE msgNum = SingletonMonoBehaviour<Scene>.instance.dispMaintenance;
			euiTopInfomationMsg topMSG = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopInfomationMsg>();

			if(msgNum == eMAINTENANCE.END && topMSG != null){
				topMSG.DispOff();
			}
			
			if(msgNum != eMAINTENANCE.END && topMSG == null){
				topMSG = SingletonMonoBehaviour<nguiMng>.instance.StartMissingSceneOP<euiTopInfomationMsg>();
				topMSG.msgNum = msgNum;
				topMSG.msgDispMode = dispMode;
				topMSG.Disp();
			}

		} else {
			euiTopInfomationMsg topMSG = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopInfomationMsg>();
			if(topMSG != null){
				topMSG.DispOff();
			}
		}
	}

	public void DispOffInfomationMsg()
	{
		// Checks the requested mode, not the current one, so moving between two of the six modes
		// keeps the message. Map to Party keeps it; Map to Quest hides it.
		if(m_modeNext != eUISceneMode.Map && m_modeNext != eUISceneMode.Party && m_modeNext != eUISceneMode.Base && m_modeNext != eUISceneMode.Item && m_modeNext != eUISceneMode.CharMake && m_modeNext != eUISceneMode.Book) {
			// SCENEで非表示にする
			euiTopInfomationMsg topMSG = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopInfomationMsg>();
			if(topMSG != null){
				topMSG.DispOff();
			}
		}
	}

	//===============================
	// ゲートジェム決済
	//===============================
	bool m_canOpenGemShop = true;
	/// <summary>
	/// The buy-gem button is refreshed only when the value actually changes.
	/// </summary>
	public bool canOpenGemShop
	{
		get
		{
			return m_canOpenGemShop;
		}
		set
		{
			if(m_canOpenGemShop != value)
			{
				m_canOpenGemShop = value;
				Earth.TopUI.Status.UpdateBuyGemButton();
			}
		}
	}
	//===============================
	// ランクアップ演出
	//===============================
	int m_rankPrev = 0;
	/// <summary>
	/// m_rankNext is the latest rank reported and m_rankPrev the rank last played from; 0 in
	/// m_rankPrev means nothing has been played yet.
	/// </summary>
	int m_rankNext = 0;
	bool m_canPlayRankUp = true;
	/// <summary>
	/// Re-enabling playback plays any rank change that was held back while disabled, as one
	/// animation from the old rank to the newest.
	/// </summary>
	public bool canPlayRankUp
	{
		get
		{
			return m_canPlayRankUp;
		}
		set
		{
			if(m_canPlayRankUp != value)
			{
				m_canPlayRankUp = value;
				if(m_canPlayRankUp && m_rankNext!=m_rankPrev)
				{
					Earth.RankUp.Play(m_rankPrev, m_rankNext);
					m_rankPrev = m_rankNext;
				}
			}
		}
	}
	/// <summary>
	/// Example: the first call PlayRankUp(5) sets prev to 4 and plays 4 to 5 if allowed. While
	/// disabled, PlayRankUp(6) then PlayRankUp(7) keep prev at 5, and re-enabling plays 5 to 7
	/// once.
	/// </summary>
	public void PlayRankUp(int rank)
	{
		m_rankNext = rank;
		if(m_rankPrev==0)
		{
			m_rankPrev = m_rankNext-1;
		}
		if(m_canPlayRankUp)
		{
			Earth.RankUp.Play(m_rankPrev, m_rankNext);
			m_rankPrev = m_rankNext;
		}
	}
	public bool IsPlayRankUp()
	{
		// True while a rank change is still pending or the rank-up scene is showing.
		return m_rankPrev != m_rankNext
				|| SingletonMonoBehaviour<nguiMng>.instance.IsDispScene<euiRankUp>();
	}

	public void OpenBuildupMenu()
	{
		// Requests the Base mode first; DispShopMenu then waits for the base scene that the mode
		// switch creates.
		Earth.UI.SceneMode = eUISceneMode.Base;
		StartCoroutine(DispShopMenu(0));
	}
	public void OpenSellMenu()
	{
		Earth.UI.SceneMode = eUISceneMode.Base;
		StartCoroutine(DispShopMenu(1));
	}
	/// <summary>
	/// Type 0 targets the "PLT_EQUIP" element and type 1 the "SELL" element; any other type ends at
	/// once.
	/// </summary>
	private IEnumerator DispShopMenu(int type)
	{
		Transform trans = null;
		// 0:装備作成,1:売却
		if (type < 0 || type > 1) { yield break; }
		string id = (type == 0) ? "PLT_EQUIP" : "SELL";
		BaseMng base_mng = null;
		// Polls once per frame until the BaseMng scene exists.
		do
		{
			base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
			if(base_mng == null) {
				yield return new WaitForEndOfFrame();
			}
		}while(base_mng == null);

		bool ready = false;
		// The tutorial state is reset before the target is checked; the coroutine then waits until
		// the target can be touched and the base is in play.
		base_mng.Tutorial_Reset();
		while(ready == false)
		{
			ready = base_mng.Tutorial_IsReadyTouch(id);
			if(!ready) {
				yield return new WaitForEndOfFrame();
			}
		}
		while(!BaseMng.IsBasePlay(false, false, false))
		{
			yield return new WaitForEndOfFrame();
		}
		switch(type)
		{
		case 1:
			// Type 1 opens selling on the BaseService found on the target transform; type 0 opens
			// the equipment menu on the BasePlant found there.
			base_mng.Tutorial_GetTrans(id, ref trans);
			BaseService service = trans.GetComponent<BaseService>();
			if (service != null) {
				service.OnClick_offset_Sell (null);
			}
			break;
		case 0:
		default:
			base_mng.Tutorial_GetTrans(id, ref trans);
			BasePlant plant = trans.GetComponent<BasePlant>();
			if(plant != null) {
				plant.OpenEquipMenuUI();
			}
			break;
		}
		yield break;
	}

	public void UpdateSessionView()
	{
		// The waiting view combines the session and websocket flags set below; this call refreshes
		// it.
		m_waitingView.Update();
	}

	private euiWaitingView m_waitingView = new euiWaitingView ();

	/// <summary>
	/// Write-only: it forwards to the waiting view and keeps no copy here. websocketWaiting works
	/// the same way.
	/// </summary>
	public bool sessionWaiting
	{
		set {
			m_waitingView.SetSessionFlag(value);
		}
	}

	public bool websocketWaiting
	{
		set
		{
			m_waitingView.SetWebSocketFlag(value);
		}
	}

	public List<Earth.Login.ApiInfo> LoginApiInfoList { get; set; }

	/// <summary>
	/// Clears the waiting view when the loading view is shown.
	/// </summary>
	public void OnDispLoadingView()
	{
		m_waitingView.Clear();
	}

	public void OnUICameraPress(GameObject obj, bool isPress)
	{
		// Stores the latest press state from the UI camera so touchPress reports whether a press
		// is currently held.
		m_touchPress = isPress;
	}

	bool m_touchPress = false;
	public bool touchPress
	{
		get
		{
			return m_touchPress;
		}
	}

	// ホームのクラスチェンジ用チュートリアルで使用するフラグ
	// 「クラスチェンジ対象選択」演出表示可能フラグ
	public bool HomeClassChangeTutorialMode { get; set; }
	// 「クラスチェンジ対象選択」演出表示中フラグ
	public bool HomeClassChangeTutorialWait { get; set; }

	/// <summary>
	/// フラットが必要なログイン状態通知
	/// ログインダイアログを経由していない直接ログインボーナス受け取りをした場合はnull。
	/// </summary>
	public UnityEngine.YieldInstruction RequestLogin()
	{
		// Returns null when the home login-bonus flag is off or loginCheck refuses. Otherwise it
		// returns the started coroutine, which callers may yield on.
		if (!Earth.User.FlagIsOn(eFLAGID.HOME_LOGINBONUS))
		{
			return null;
		}

		if (!loginCheck ())
		{
			return null;
		}
		
		return CoroutineMng.Start(DoRequestLogin());
	}

	private System.Collections.IEnumerator DoRequestLogin()
	{
		// Polls the request each frame. On failure or an empty result, LoginApiInfoList keeps its
		// previous value; otherwise it is replaced with a new list.
		var pLoginDoExec = SingletonMonoBehaviour<SessionMng>.instance.LoginDoExec();
		while (pLoginDoExec.IsConnecting())
		{
			yield return null;
		}

		if (!pLoginDoExec.IsSuccess())
		{
			yield break;
		}

		var resultList = SessionUtil.JsonToLoginDoExec(pLoginDoExec);
		if (resultList.Count == 0)
		{
			yield break;
		}
		
		LoginApiInfoList = new List<Earth.Login.ApiInfo>();
		foreach (var result in resultList)
		{
			LoginApiInfoList.Add(new Earth.Login.ApiInfo(result));
		}
	}

	/// <summary>　/// 最終アクセス時間　/// </summary>
	private System.DateTime lastLoginCheckLocalTime;

	/// <summary>
	/// Allows a check after a day change (with a random delay), after crossing 4:00 on the same
	/// day, or after more than 24 hours. The timestamp is updated only when the check is allowed.
	/// </summary>
	private bool loginCheck()
	{
		System.DateTime t = System.DateTime.Now;
		System.TimeSpan api_time = t - lastLoginCheckLocalTime;

		bool all = false;
		{
			// 日付が変わっていれば
			all = (lastLoginCheckLocalTime.Day != t.Day);
			if (all)
			{
				// The delay uses only minutes and seconds past the hour. Example: at 00:03:20, s
				// is 200; with r 600 the check passes when the random value in 0 to 599 is at most
				// 200. A refused check leaves the timestamp unchanged, so later calls retry with a
				// larger s.
				int s = (t.Minute * 60) + t.Second;
				// r is at least 10 whatever the variable holds.
				int r = UnityEngine.Mathf.Max (10, Earth.Variable.Int ("LOGIN_API_DELAY_CALL_RANDOM_SECOND"));
				all = (s >= UnityEngine.Random.Range (0, r));
			}
			// 深夜4時以降なら
			else if (lastLoginCheckLocalTime.Hour < 4 && t.Hour >= 4)
			{
				all = true;
			}
		}

		// On the first call the timestamp is still DateTime's default, so this difference exceeds
		// one day and the check always passes.
		bool time = api_time > OneDay;
		if (all || time)
		{
			lastLoginCheckLocalTime = t;
			return true;
		}

		return false;
	}
	private static readonly System.TimeSpan OneDay = new System.TimeSpan(1, 0, 0, 0);

	/// <summary>
	/// ユーザ最新関連情報要求情報を更新する間隔の時間
	/// </summary>
	private float RequestUserHomeInfoIntervalTime
	{
		// Read from the variable table on each access, so a changed value applies to the next
		// request.
		get { return Earth.Variable.Float( "HOMEINFO_UPDATE_INTERVAL" );	}
	}
	/// <summary>
	/// ユーザホーム情報[情報更新中か]
	/// </summary>
	public bool IsUpdatingUserHomeInfo { get; private set; }

	/// <summary>
	/// ユーザホーム情報[獲得Gemと通知数の更新済み時間]
	/// </summary>
	private float lastGetUserHomeInfoTime = 0f;

	/// <summary>
	/// ユーザ最新関連情報情報
	/// </summary>
	public commHome homeInfo { get; private set; }

	private float lastRequestNoticeListTime = 0f;
	private const float RequestNoticeListIntervalSecond = 30f;

	/// <summary>
	/// ユーザ最新関連情報要求する
	/// </summary>
	public UnityEngine.YieldInstruction RequestUserHomeInfo()
	{
		// Example with an interval of 60: a request at 100 makes a call at 130 return null and a
		// call at 161 request again. The first call always requests, and the timestamp is set
		// before the request, so a failed request also throttles.
		if (UnityEngine.Time.realtimeSinceStartup - lastGetUserHomeInfoTime < RequestUserHomeInfoIntervalTime
			&& lastGetUserHomeInfoTime > 0f)
		{
			return null;
		}
		lastGetUserHomeInfoTime = UnityEngine.Time.realtimeSinceStartup;
		
		return CoroutineMng.Start(DoRequestUserHomeInfo());
	}

	private System.Collections.IEnumerator DoRequestUserHomeInfo()
	{
		// IsUpdatingUserHomeInfo is true from the start of the request until it ends, on both the
		// failure and the success path.
		IsUpdatingUserHomeInfo = true;

		CommData commData = SingletonMonoBehaviour<SessionMng>.instance.UserHome();
		while (commData.IsConnecting())
		{
			yield return null;
		}

		if (!commData.IsSuccess())
		{
			IsUpdatingUserHomeInfo = false;
			yield break;
		}

		homeInfo = SessionUtil.JsonToUserHome(commData);
		m_NoticeList = homeInfo.noticeList;
		// Home info carries the notice list too, so the notice timer is reset and
		// RequestNoticeList skips the server for the next 30 seconds.
		lastRequestNoticeListTime = UnityEngine.Time.realtimeSinceStartup;

		IsUpdatingUserHomeInfo = false;
	}
	//===============================
	// ブリッジアカウント[確認済み]
	//===============================
	public void SetFlagBridgeRegisterRewardCheck(bool flag)
	{
		// The flag is written into the persistent data and saved right away.
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.bridgeAcc = flag;
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
	}

	public bool IsCheckBridgeRegisterRewardCheck()
	{
		return SingletonMonoBehaviour<SessionMng>.instance.persistentData.bridgeAcc;
	}

	/// <summary>
	/// サポートメンバーや仲間リストはF2P向け要望のため初回起動1度のみ要求する。
	/// すれ違いの報告が増えてきたのでProgress時ではなく先行で通信しておく方向に
	/// </summary>
	private List<commMember> m_FriendList = new List<commMember>();
	private List<commMember> m_SupportList = new List<commMember>();
	public void PreRequestFriendList(bool isFriendRequest = true)
	{
		// Requests run only after the named dungeon entry at Level2 exists with a clear count
		// above 0. The support list also requires the CATMERCENARY user flag.
		entityDungeon dun = SingletonMonoBehaviour<dbDungeon>.instance.Get("obj_Dungeon01_Center_001", (int)eMapLVType.Level2);
		if (dun == null || dun.clear_count <= 0) return;

		if(isFriendRequest) RequestFriendList();
		if (SingletonMonoBehaviour<dbUser>.instance.userFlags.Get((int)eFLAGID.CATMERCENARY) == true) RequestSupportList();
	}
	private void RequestFriendList()
	{
		// The list is emptied at once, so readers see it empty until a successful response
		// replaces it; after a failure it stays empty.
		m_FriendList.Clear();
		SingletonMonoBehaviour<SessionMng>.instance.FriendGetFriendInfo(new CBCommData((CommData data) => {
			if (data.IsSuccess())
			{
				commFriendInfo info = SessionUtil.JsonToFriendGetFriendInfo(data);
				m_FriendList = info.friends;
			}
		}));
	}
	public List<commMember> FriendList
	{
		get
		{
			return m_FriendList;
		}
		// Clears the list object handed out before and then stores the caller's list.
		set{
			m_FriendList.Clear();
			m_FriendList = value;
		}
	}

	private void RequestSupportList()
	{
		m_SupportList.Clear();
		// classNo stays 0 unless the item named by the CLASS_CHANGE_MENU variable is owned.
		// Otherwise it becomes the class with the highest level, skipping DK, and on equal levels
		// the lowest index wins because of the strict comparison. Example: levels 3, 7, 7 give
		// classNo 1.
		bool isOn = SingletonMonoBehaviour<dbUser>.instance.CountItem(SingletonMonoBehaviour<dbVariableMast>.instance.GetString( "CLASS_CHANGE_MENU" )) > 0;
		int classNo = 0;
		if (isOn) {
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.Get (0);
			if (member != null) {
				int numMax = (int)eCLASS.NUM;
				int lvMax = 0;
				for(int i=0;i<numMax;i++){
					if(i == (int)eCLASS.DK ){
						continue;
					}
					entityLevel level = SingletonMonoBehaviour<dbLevel>.instance.GetLevel ((eCLASS)i, member.classpoint[i]);
					if(level != null){
						if(lvMax < level.level){
							lvMax = level.level;
							classNo = i;
						}
					}
				}
			}
		}
		
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldGetSupportMemberList( new CBCommData((CommData data)=>{
			if (data.IsSuccess())
			{
				m_SupportList = SessionUtil.JsonToExplorationFieldGetSupportMemberList(data);
				entityMember player = SingletonMonoBehaviour<dbMember>.instance.Get(0);
				List<commMember> removeList = new List<commMember> ();
				// Drops the player's own entry, entries whose status is not None, and entries
				// whose first equipment id is 0.
				foreach (commMember supporter in m_SupportList)
				{
					if(player.userid == supporter.userCode){
						removeList.Add(supporter);
						continue;
					}
					if(supporter.status != (int)eFriendProgressType.None){
						removeList.Add(supporter);		
						continue;
					}
					if(supporter.equipments[0].id == 0){
						removeList.Add(supporter);		
						continue;
					}
				}
				// Entries are removed after the loop, because changing a List during foreach
				// throws.
				if(removeList.Count != 0){
					removeList.ForEach(delegate(commMember del){
						m_SupportList.Remove(del);
					});
				}
			}
		}), classNo);
	}
	public List<commMember> SupportList
	{
		get
		{
			return m_SupportList;
		}
	}

	//===============================
	// お知らせ
	//===============================
	private commNoticeList m_NoticeList;
	public void RequestNoticeList(int offset = 0, System.Action<bool> onEndAction = null, bool isForc = false)
	{
		// 判定だけしておき「未取得なら情報要求する」「要求中ならスルー」「時間中ならON/OFF判定」で分ける
		if (!isForc)
		{
			// Unless forced, a call within 30 seconds of the last request reports success at once
			// without contacting the server. Example: a request at 100.0 makes a call at 125 skip
			// and a call at 131 request. A forced call does not move the timestamp.
			if (lastRequestNoticeListTime > 0f
				&& UnityEngine.Time.realtimeSinceStartup - lastRequestNoticeListTime <= RequestNoticeListIntervalSecond)
			{
				if(onEndAction != null) onEndAction(true);
				return; // 一定時間経過していなければスルー
			}
			lastRequestNoticeListTime = UnityEngine.Time.realtimeSinceStartup;
		}
		SingletonMonoBehaviour<SessionMng>.instance.InfoList(new CBCommData((CommData data) =>
		{
			if (data.IsSuccess())
			{
				m_NoticeList = SessionUtil.JsonToInfoList(data);
			}
			// The callback receives the request's success; the cached list is replaced only on
			// success.
			if(onEndAction != null) onEndAction(data.IsSuccess());
		}), offset);
	}
	
	public commNoticeList NoticeList
	{
		get
		{
			return m_NoticeList;
		}
	}
	//===============================
	// プレゼントBOX
	//===============================
	Dictionary<long, commPresentInfo> m_PresentList = null;
	Dictionary<long, commPresentInfo> m_HistoryList = null;
	public void RequestPresentList(System.Action<bool> onEndAction = null)
	{
		// A non-null cache means a request was already made, so the call reports true even while
		// the response is pending. After a failure the empty dictionary remains until
		// ClearPresentList.
		if(m_PresentList != null)
		{
			if(onEndAction != null) onEndAction(true);
			return; // 初回要求なり、抜ける
		}

		m_PresentList = new Dictionary<long, commPresentInfo> ();
		// The callback fills the dictionary created by this call, even if the field has since been
		// cleared or replaced.
		Dictionary<long, commPresentInfo> presentList = m_PresentList;
		SingletonMonoBehaviour<SessionMng>.instance.PresentGetList (new CBCommData ((CommData data) => {
			if (data.IsSuccess () == true) {
				List<commPresentInfo> presents = SessionUtil.JsonToPresentGetList (data);
				presents.ForEach(delegate(commPresentInfo comm) {
					// The %itemName% and %itemCnt% placeholders in the title and body are replaced
					// with the item's message and its count plus unit. A duplicate id would make
					// Add throw.
					if(string.IsNullOrEmpty(comm.itemId) == false){
						string itemId = Earth.Item.GetItemId(comm.itemId);
						string itemName = SingletonMonoBehaviour<msgMng>.instance.GetMsg(itemId);
						comm.title = comm.title.Replace( "%itemName%" , itemName );
						comm.title = comm.title.Replace( "%itemCnt%" , comm.cnt.ToString () + SingletonMonoBehaviour<msgMng>.instance.GetMsg (Earth.Item.GetUnitMsgID(itemId) ));
						comm.body = comm.body.Replace( "%itemName%" , itemName );
						comm.body = comm.body.Replace( "%itemCnt%" , comm.cnt.ToString () + SingletonMonoBehaviour<msgMng>.instance.GetMsg (Earth.Item.GetUnitMsgID(itemId) ));
					}
					presentList.Add (comm.id, comm);
				});
			}
			if(onEndAction != null) onEndAction(data.IsSuccess());
		}));
	}
	public Dictionary<long, commPresentInfo> PresentList
	{
		get
		{
			return m_PresentList;
		}
	}
	
	public void RequestPresentHistoryList(System.Action<bool> onEndAction = null, long offset = 0)
	{
		// Cached the same way as RequestPresentList; the offset is used only on the request that
		// creates the cache.
		if(m_HistoryList != null)
		{
			if(onEndAction != null) onEndAction(true);
			return; // 初回要求なり、抜ける
		}
		
		m_HistoryList = new Dictionary<long, commPresentInfo> ();
		Dictionary<long, commPresentInfo> historyList = m_HistoryList;
		SingletonMonoBehaviour<SessionMng>.instance.PresentGetHistoryList (new CBCommData ((CommData data) => {
			if (data.IsSuccess () == true) {
				List<commPresentInfo> presents = SessionUtil.JsonToPresentGetList (data);
				presents.ForEach(delegate(commPresentInfo comm) {
					if(string.IsNullOrEmpty(comm.itemId) == false){
						string itemId = Earth.Item.GetItemId(comm.itemId);
						string itemName = SingletonMonoBehaviour<msgMng>.instance.GetMsg(itemId);
						comm.title = comm.title.Replace( "%itemName%" , itemName );
						comm.title = comm.title.Replace( "%itemCnt%" , comm.cnt.ToString () + SingletonMonoBehaviour<msgMng>.instance.GetMsg (Earth.Item.GetUnitMsgID(itemId) ));
						comm.body = comm.body.Replace( "%itemName%" , itemName );
						comm.body = comm.body.Replace( "%itemCnt%" , comm.cnt.ToString () + SingletonMonoBehaviour<msgMng>.instance.GetMsg (Earth.Item.GetUnitMsgID(itemId) ));
					}
					historyList.Add (comm.id, comm);
				});
			}
			if(onEndAction != null) onEndAction(data.IsSuccess());
		}), offset);
	}
	
	public Dictionary<long, commPresentInfo> HistoryList
	{
		get
		{
			return m_HistoryList;
		}
	}
	public void AllClearPresentList()
	{
		// Called by DispOffParty, so both caches are dropped whenever the Party mode is hidden.
		ClearPresentList ();
		ClearPresentHistoryList ();
	}
	public void ClearPresentList()
	{
		// The dictionary is emptied before the field is released, so an in-flight request still
		// fills the detached dictionary, not the field.
		if (m_PresentList != null) {
			m_PresentList.Clear ();
			m_PresentList = null;
		}
	}
	public void ClearPresentHistoryList()
	{
		if (m_HistoryList != null) {
			m_HistoryList.Clear ();
			m_HistoryList = null;
		}
	}
}
