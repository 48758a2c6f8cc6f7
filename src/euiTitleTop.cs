using UnityEngine;
using System.Collections;

public class euiTitleTop : euiScene {
	#region define
	/// <summary>
	/// Display states. The normal cycle is IdleOut, then Open (logo opening), then Idle (everything
	/// shown), then Close, then back to IdleOut. Null as the next state means the scene should end
	/// once it is back in IdleOut.
	/// </summary>
	private enum eState {
		Null,
		IdleOut,
		Open,
		Idle,
		Close,
	}
	/// <summary>
	/// result stays None until a touch handler stores one of these, and a caller reads it from the
	/// public field.
	/// </summary>
	public enum eResult {
		None,
		BGMOut,
		Touched,
		Restore,
		FullDownload,
		Movie,
	}

	#region logoが表示中に他の操作が行われるのを防ぐ
	/// <summary>
	/// Starts locked. PlayAnim(Open) unlocks it so that a tap during the logo animation can skip
	/// it, and every handler that leaves the title locks it again.
	/// </summary>
	private bool m_lockFallthroughPress = true;
	#endregion logoが表示中に他の操作が行われるのを防ぐ
	#region アイコン
	/// <summary>
	/// Each index is a slot in m_objIcon and is also the case SetupIcon switches on. IconNumMax is
	/// the array length.
	/// </summary>
	private const int IconPortal   = 0;
	private const int IconRestore  = 1;
	private const int IconFAQ      = 2;
	private const int IconBackup   = 3;
	private const int IconEmark    = 4;
	private const int IconFullDownload    = 5;
	private const int IconNumMax   = 6;

	private const string IconSpriteEmark   = "Emark";
	private const string IconSpriteBackup  = "Title_Btn_002";
	private const string IconSpriteFAQ     = "Title_Btn_003";
	private const string IconSpriteRestore = "Title_Btn_001";
	private const string IconSpritePortal  = "Icon-76@2x";
	private const string IconSpriteFullDownload   = "Title_Btn_004";
	
	private const string IconMsgFAQ        = "SYS_TITLE_CONTACT";
	private const string IconMsgBackup     = "SYS_TITLE_BACKUP";
	private const string IconMsgRestore    = "SYS_TITLE_RESTORE";
	private const string IconMsgFullDownload      = "SYS_TITLE_FULLDOWNLOAD";
	
	private const string IconUrlEMark   = "http://account-portal.example/?utm_source=hoshinodq&utm_medium=app";
	/// <summary>
	/// Sizes and margins are in unscaled units and are multiplied by the full-screen scale in Init.
	/// </summary>
	private const float IconSize         = 96.0f;
	private const float IconMargin       =  8.0f;
	private const float IconFixedSideMargin = 16.0f;
	private const float IconMarginMax    = 15.0f;
	#endregion アイコン

	#region 動画再生ボタン
	private const float MovieBtnSizeX   = 180.0f;
	private const float MovieBtnSizeY   = 74.0f;
	private const float MovieBtnMargin  = 8.0f;
	#endregion 動画再生ボタン

	#region Copyright
	private const float CopyRightHeight = 45.0f;
	#endregion Copyright
	#endregion define

	#region variable
	#region UI管理
	private nguiObject m_objLogoDQ = null;
	private nguiObject m_objBtnStart = null;
	private nguiObject[] m_objIcon;
	private nguiObject m_objInfoLabel = null;
	private nguiObject m_objCopyRight = null;
	private nguiObject m_objMovie = null;			// 動画再生ボタン
	#endregion UI管理
	#region 画像
	private bool m_loadSprite = false;
	#endregion 画像
	#region アニメ内部
	/// <summary>
	/// m_stateNow is changed by PlayAnim and the logo events. m_stateNext is the target that
	/// SetVisible sets and UpdateTitle works toward.
	/// </summary>
	private eState m_stateNow = eState.IdleOut;
	private eState m_stateNext = eState.Null;
	#endregion アニメ内部
	#region 機能
	public eResult result = eResult.None;
	/// <summary>
	/// Holds the running UpdateTitle coroutine, or null. It prevents a second copy from starting
	/// and lets FinalizeScene stop it.
	/// </summary>
	private IEnumerator m_update = null;
	private bool m_touched = false;
	#endregion 機能
	#endregion variable

	#region function
	/// <summary>
	/// シーンメイン.
	/// </summary>
	protected override IEnumerator SceneMain(){
		// isInit stays false until Init has run, and it is never set true when loading fails.
		isInit = false;
		
		Load();
		
		// Waits one frame per check until every requested object and sprite reports loaded.
		while(IsLoaded() == false){
			yield return null;
		}
		// On any load error the scene ends without Init, so no element is instantiated.
		if(IsError() == true){
			EndScene();
			yield break;
		}
		
		Init();

		isInit = true;
	}
	
	/// <summary>
	/// シーン最終処理.
	/// </summary>
	protected override void FinalizeScene(){
		// The coroutine is stopped first so it cannot play animations on objects that Unload is
		// about to release.
		StopUpdateTitle();
		Unload();
	}
		
	#region ロード・アンロード及びその確認
	/// <summary>
	/// UIロード.
	/// </summary>
	public void Load(){
		// Each element is requested only while its field is null, so calling Load again requests
		// only what is missing.
		if(m_objLogoDQ == null){
			m_objLogoDQ = LoadObject("Title_Anime_UI");
		}
		if(m_objBtnStart == null){
			m_objBtnStart = LoadObject("Title_Start_btn_UI");
		}
		if(m_objIcon == null){
			m_objIcon = new nguiObject[IconNumMax];
			for(int i=0; i<IconNumMax; ++i){
				m_objIcon[i] = LoadObject("Title_Icon_UI");
			}
		}
		if(m_objInfoLabel == null){
			m_objInfoLabel = LoadObject("Title_Label_UI");
		}
		if(m_objCopyRight == null){
			m_objCopyRight = LoadObject("Title_copyright_UI");
		}
		// The movie button is loaded only when this check passes. When it is not loaded,
		// m_objMovie stays null and the later steps skip it.
		if ( EarthUtil.IsViewPlayMovieButton() ) {
			if( m_objMovie == null ){	// 動画再生ボタン
				m_objMovie = LoadObject( "Title_Button_Movie" );
			}
		}
		// This flag guards the whole sprite set. Unload must release the same six names this
		// loads.
		if( !m_loadSprite ){
			LoadSprite(IconSpriteEmark);
			LoadSprite(IconSpritePortal);
			LoadSprite(IconSpriteBackup);
			LoadSprite(IconSpriteRestore);
			LoadSprite(IconSpriteFullDownload);
			LoadSprite(IconSpriteFAQ);
			m_loadSprite = true;
		}
	}
	
	/// <summary>
	/// UIアンロード.
	/// </summary>
	public void Unload(){
		// Every field is reset to null after release so that Load can request the elements again.
		if(m_objLogoDQ != null){
			m_objLogoDQ.Unload();
			m_objLogoDQ = null;
		}
		if(m_objBtnStart != null){
			m_objBtnStart.Unload();
			m_objBtnStart = null;
		}
		if(m_objIcon != null){
			for(int i=0; i<IconNumMax; ++i){
				m_objIcon[i].Unload();
				m_objIcon[i] = null;
			}
			m_objIcon = null;
		}
		if(m_objInfoLabel != null){
			m_objInfoLabel.Unload();
			m_objInfoLabel = null;
		}
		if(m_objCopyRight != null){
			m_objCopyRight.Unload();
			m_objCopyRight = null;
		}
		if(m_objMovie != null){
			m_objMovie.Unload();
			m_objMovie = null;
		}
		if( m_loadSprite ){
			UnloadSprite(IconSpriteEmark);
			UnloadSprite(IconSpritePortal);
			UnloadSprite(IconSpriteBackup);
			UnloadSprite(IconSpriteRestore);
			UnloadSprite(IconSpriteFAQ);
			UnloadSprite(IconSpriteFullDownload);
			m_loadSprite = false;
		}
	}
	
	/// <summary>
	/// ロード完了判定.
	/// </summary>
	/// <returns>完了:true 未完了:false</returns>
	public bool IsLoaded(){
		// A null element counts as loaded, which is why the optional movie button does not block
		// loading. Sprites are checked only after Load has requested them.
		if(m_objLogoDQ != null && m_objLogoDQ.isLoaded == false){
			return false;
		}
		if(m_objBtnStart != null && m_objBtnStart.isLoaded == false){
			return false;
		}
		if(m_objIcon != null){
			for(int i=0; i<IconNumMax; ++i){
				if(m_objIcon[i].isLoaded == false){
					return false;
				}
			}
		}
		if(m_objInfoLabel != null && m_objInfoLabel.isLoaded == false){
			return false;
		}
		if(m_objCopyRight != null && m_objCopyRight.isLoaded == false){
			return false;
		}
		if(m_objMovie != null && m_objMovie.isLoaded == false){
			return false;
		}
		if( m_loadSprite ){
			if( IsLoadedSprite( IconSpriteEmark ) == false ){
				return false;
			}
			if( IsLoadedSprite( IconSpritePortal ) == false ){
				return false;
			}
			if( IsLoadedSprite( IconSpriteBackup ) == false ){
				return false;
			}
			if( IsLoadedSprite( IconSpriteRestore ) == false ){
				return false;
			}
			if( IsLoadedSprite( IconSpriteFAQ ) == false ){
				return false;
			}
			if( IsLoadedSprite( IconSpriteFullDownload ) == false ){
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// エラー確認.
	/// </summary>
	/// <returns>エラーあり:true エラーなし:false</returns>
	public bool IsError(){
		// Returns true at the first element or sprite that reports an error. Null elements are
		// ignored, as in IsLoaded.
		if(m_objLogoDQ != null && m_objLogoDQ.isError == true){
			return true;
		}
		if(m_objBtnStart != null && m_objBtnStart.isError == true){
			return true;
		}
		if(m_objIcon != null){
			for(int i=0; i<IconNumMax; ++i){
				if(m_objIcon[i].isError){
					return true;
				}
			}
		}
		if(m_objInfoLabel != null && m_objInfoLabel.isError == true){
			return true;
		}
		if(m_objCopyRight != null && m_objCopyRight.isError == true){
			return true;
		}
		if(m_objMovie != null && m_objMovie.isError == true){
			return true;
		}
		if( m_loadSprite ){
			if( IsErrorSprite( IconSpriteEmark ) ){
				return true;
			}
			if( IsErrorSprite( IconSpritePortal ) ){
				return true;
			}
			if( IsErrorSprite( IconSpriteBackup ) ){
				return true;
			}
			if( IsErrorSprite( IconSpriteRestore ) ){
				return true;
			}
			if( IsErrorSprite( IconSpriteFAQ ) ){
				return true;
			}
			if( IsErrorSprite( IconSpriteFullDownload ) ){
				return true;
			}
		}
		return false;
	}	
	#endregion ロード・アンロード及びその確認
	
	/// <summary>
	/// 表示状態ワーク初期化.
	/// </summary>
	/// <param name="visible">表示状態</param>
	protected override void SetVisible(bool visible ){
		// Repeated calls with the same value do nothing. A change sets the target state and starts
		// UpdateTitle unless it is already running.
		if( m_visible != visible ){
			m_visible = visible;
			m_stateNext = m_visible ? eState.Open : eState.Close;
			StartUpdateTitle();
		}
	}
		
	/// <summary>
	/// Sceneが動いているか判定.
	/// あと破棄時のコールバックで使うティッカーの停止用。
	/// </summary>
	/// <returns>真：動作中、偽：停止中</returns>
	public override bool IsActive () {
		// Always reports the scene as running.
		return true;
	}
	#endregion function

	#region private_function
	#region 表示初期化
	/// <summary>
	/// 表示初期化.
	/// </summary>
	private void Init(){
		// Every element's scale and every pixel offset below are multiplied by this one factor.
		float scaleAir = uiUtil.GetFullScreenScaleAir();
		Vector3 scale = Vector3.one * scaleAir;
		Vector3 pos = Vector3.zero;
		nguiObject iconObj;
		Transform trans;
		float iconMarginOffset = 5.0f;
		// iconMarginOffset counts the icons in the bottom row: five, or four when this setting is
		// not 1 (the FAQ icon is then left out).
		if ( Earth.URL.DALTALOR_WEB_DISP_SUPPORT != 1 )
		{
			iconMarginOffset -= 1.0f;
		}
		// This is the width left over after the icons and a fixed side margin are subtracted.
		float iconMargin = uiUtil.screenWidth - (IconSize*iconMarginOffset + IconFixedSideMargin)*scaleAir;
		// The leftover width is split into one more gap than there are icons, capped at
		// IconMarginMax, and one icon width is added to give the spacing between centers. For
		// example, with width 1136, scale 1 and five icons: 1136−496=640, 640/6≈107, capped to 15,
		// plus 96 gives 111.
		iconMargin = Mathf.Clamp(iconMargin / (iconMarginOffset + 1), 0.0f, IconMarginMax*scaleAir) + IconSize*scaleAir;
		// iconMarginOffset now becomes the center index, 2 for five icons or 1.5 for four, so that
		// the row is centered on x=0.
		iconMarginOffset = (iconMarginOffset-1) / 2;

		// ロゴ
		if(m_objLogoDQ != null && m_objLogoDQ.gameObject == null){
			// Instantiation happens only when no GameObject exists yet, so running Init again does
			// not duplicate elements.
			m_objLogoDQ.Instantiate(m_transform);
			m_objLogoDQ.transform.localScale = scale;
			// Registers the logo's animation clips. Its animation events are then routed to
			// OnAnimEventLogo, which drives the rest of the screen.
			uiUtil.InitAnim(m_objLogoDQ.transform, "open", "close", "idle", "idle_out");
			uiUtil.RegisterAnimCallBack(m_objLogoDQ.transform, OnAnimEventLogo);
			uiUtil.SetActive(m_objLogoDQ, false);
		}
		// スタートボタンボタン
		if(m_objBtnStart != null && m_objBtnStart.gameObject == null){
			m_objBtnStart.Instantiate(m_transform);
			m_objBtnStart.transform.localScale = scale;
			uiUtil.InitAnim(m_objBtnStart.transform, "open", "close");
			// A start tap goes to OnTouchStart, which sets result to Touched.
			euiButton.AddTouchEvent(m_objBtnStart.transform, "Offset/Start_Btn", OnTouchStart);
			uiUtil.SetLabelMsg(m_objBtnStart.transform, "Offset/Start_Btn/Label", "SYS_TITLE_START");
			uiUtil.SetActive(m_objBtnStart, false);
		}
		// コピーライト
		if(m_objCopyRight != null && m_objCopyRight.gameObject == null){
			m_objCopyRight.Instantiate(m_transform);
			m_objCopyRight.transform.localScale = scale;
			pos.x = 0.0f;
			pos.y = CopyRightHeight*scaleAir + uiUtil.screenBottom;
			m_objCopyRight.transform.localPosition = pos;
			uiUtil.SetLabelMsg(m_objCopyRight.transform, "Offset/Title_Label01", "SYS_TITLE_COPYRIGHT1");
			uiUtil.SetLabelMsg(m_objCopyRight.transform, "Offset/Title_Label02", "SYS_TITLE_COPYRIGHT2");
			uiUtil.SetActive(m_objCopyRight, false);
		}
		// アイコン
		if(m_objIcon != null){
			pos.y += 56.0f * scaleAir;
			for(int i=0; i<IconNumMax; ++i){
				iconObj = m_objIcon[i];
				if(iconObj != null && iconObj.gameObject == null){
					iconObj.Instantiate(m_transform);

					// With four icons, every slot after FAQ moves one step left. With center index
					// 1.5, slots 0–2 get factors −1.5, −0.5 and 0.5, and slots 3–5 get 0.5, 1.5
					// and 2.5. FAQ shares slot 3's position, but its open animation is never
					// played.
					if ( Earth.URL.DALTALOR_WEB_DISP_SUPPORT != 1 && i > IconFAQ )
					{
						pos.x = iconMargin * (i-iconMarginOffset-1);
						iconObj.transform.localScale = scale;
						iconObj.transform.localPosition = pos;
					}
					else
					{
						pos.x = iconMargin * (i-iconMarginOffset);
						iconObj.transform.localScale = scale;
						iconObj.transform.localPosition = pos;
					}
					
					uiUtil.InitAnim(iconObj.transform, "open", "close", "idle_out");
					trans = iconObj.transform.FindChild("Offset");
					if(trans != null){
						SetupIcon(trans, i);
					}
					uiUtil.SetActive(iconObj, false);
				}
			}
		}
		// 動画再生ボタン
	  if ( EarthUtil.IsViewPlayMovieButton() ) {
		if( m_objMovie != null && m_objMovie.gameObject == null ){
			m_objMovie.Instantiate(m_transform);
			m_objMovie.transform.localScale = scale;
			// This lines up with the leftmost icon's center, shifted 42 scaled units right and
			// raised 101 scaled units above the icon row.
			pos.x = -iconMarginOffset * iconMargin + 42*scaleAir;
			pos.y += 101.0f * scaleAir;
			m_objMovie.transform.localPosition = pos;
			uiUtil.InitAnim( m_objMovie.transform, "open", "close", "idle_out", "idle" );
			trans = m_objMovie.transform.FindChild( "Offset/Button_Movie" );
			if(trans != null){
				euiButton.AddTouchEvent(trans, OnTouchMovie);
				euiButton.Set(trans, euiButton.eType.LightGreen, false);
			}
			uiUtil.SetLabelMsg( m_objMovie.transform, "Offset/Button_Movie/Movie_Label", "SYS_TITLE_MOVIE" );
			uiUtil.SetActive(m_objMovie, false);
		}
	  }
		if(m_objIcon != null){
			// After the row is placed, the full-download icon is moved to the top-right corner, 56
			// scaled units in from both edges.
			iconObj = m_objIcon[IconFullDownload];
			if(iconObj != null && iconObj.gameObject != null){
				pos.x =   -56.0f*scaleAir + uiUtil.screenRight;
				pos.y = -56.0f*scaleAir + uiUtil.screenTop;
				iconObj.transform.localPosition = pos;
			}
		}
		// 情報ラベル
		if(m_objInfoLabel != null && m_objInfoLabel.gameObject == null){
			m_objInfoLabel.Instantiate(m_transform);
			m_objInfoLabel.transform.localScale = scale;
			// The info label is anchored 8 scaled units in from the top-left corner.
			pos.x = 8.0f*scaleAir + uiUtil.screenLeft;
			pos.y = -8.0f*scaleAir + uiUtil.screenTop;
			m_objInfoLabel.transform.localPosition = pos;
			trans = m_objInfoLabel.transform.FindChild("Offset/Title_Label");
			if(trans != null){
				// Without a user code, only the version is inserted and a message without the user
				// id is shown. Otherwise both uid and ver are inserted before the label text is
				// set.
				if( string.IsNullOrEmpty( SingletonMonoBehaviour<SessionMng>.instance.persistentData.userCode ) ){
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("ver", SingletonMonoBehaviour<system>.instance.version, eMsgKind.SYS);
					uiUtil.SetLabelMsg( trans, "SYS_TITLE_USER_INFO_NULL_USERCODE" );
				} else {
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("uid", SingletonMonoBehaviour<SessionMng>.instance.persistentData.userCode, eMsgKind.SYS);
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("ver", SingletonMonoBehaviour<system>.instance.version, eMsgKind.SYS);
					uiUtil.SetLabelMsg( trans, "SYS_TITLE_USER_INFO" );
				}
				pos.Set(0.0f, 0.0f, 0.0f);
				trans.localPosition = pos;
			}
			uiUtil.SetActive(m_objInfoLabel, false);
		}

  		// The state is reset and touch turned off, so nothing responds until the logo's open event
  		// runs.
  		m_stateNow = eState.IdleOut;
		// Touch stays off here because the buttons are enabled only from OnAnimEventLogo.
		SetTouchEnabled(false);
	}
	// アイコン初期化
	private void SetupIcon(Transform iconTrans, int type){
		// These defaults apply to IconEmark, which has no case: E-mark sprite, empty message and
		// the URL-opening handler.
		string format = IconSpriteEmark;
		string msg = string.Empty;
		EarthUIButton.TouchAction touchAction = OnTouchEmark;
		float addY = 0;

		switch(type){
		case IconPortal: // ハーツプロローグ
			format = IconSpritePortal;
			touchAction = OnTouchPortal;
			msg = string.Empty;
			break;
		case IconFAQ: // FAQ
			format = IconSpriteFAQ;
			msg = IconMsgFAQ;
			touchAction = OnTouchFAQ;
			break;
		case IconRestore: // 復旧
			format = IconSpriteRestore;
			msg = IconMsgRestore;
			touchAction = OnTouchRestore;
			break;
		case IconBackup: // バックアップ
			format = IconSpriteBackup;
			msg = IconMsgBackup;
			touchAction = OnTouchBackup;
			// Only the backup label is shifted up, by 15 units, from its prefab position.
			addY = 15.0f;
			break;
		case IconFullDownload: // フルダウンロード
			format = IconSpriteFullDownload;
			msg = IconMsgFullDownload;
			touchAction = OnTouchFullDownload;
			break;
		}

		uiUtil.SetSprite(iconTrans, "E_mark", format);
		Transform label = iconTrans.FindChild("Button_Label");
		if(label != null){
			// An empty message, as for Portal and E-mark, hides the label entirely.
			if(string.IsNullOrEmpty(msg)){
				uiUtil.SetActive(label, false);
			} else {
				uiUtil.SetActive(label, true);
				uiUtil.SetLabelMsg(label, msg);
				if(addY != 0) {
					Vector3 pos = label.localPosition;
					pos.y += addY;
					label.localPosition = pos;
				}
			}
		}
		euiButton.AddTouchEvent(iconTrans, "E_mark", touchAction);
	}
	#endregion 表示初期化

	/// <summary>
	/// 表示更新.
	/// </summary>
	private void PlayAnim(eState state){
		// Only a change of state does anything, and only the Open, Idle and Close targets play an
		// animation, always on the logo alone.
		if(m_stateNow != state){
			if(state == eState.Open){
				m_stateNow = state;
				// アニメ
				if(m_objLogoDQ != null && m_objLogoDQ.transform != null){
					uiUtil.PlayAnim(m_objLogoDQ.transform, "open");
					// Fall-through presses are unlocked so that a tap during the opening can skip
					// it through OnFallThroughPress.
					m_lockFallthroughPress = false;
				}
			} else if(state == eState.Idle){
				m_stateNow = state;
				// アニメ
				if(m_objLogoDQ != null && m_objLogoDQ.transform != null){
					uiUtil.PlayAnim(m_objLogoDQ.transform, "idle");
					// Skipping to idle does not wait for the logo's open event. It calls the
					// handler directly so that buttons and icons appear at once.
					OnAnimEventLogo(m_objLogoDQ.gameObject, "open");
				}
			} else if(state == eState.Close){
				m_stateNow = state;
				// アニメ
				if(m_objLogoDQ != null && m_objLogoDQ.transform != null){
					uiUtil.PlayAnim(m_objLogoDQ.transform, "close");
				}
			}
		}
	}
	/// <summary>
	/// ロゴアニメイベント.
	/// </summary>
	private void OnAnimEventLogo(GameObject obj, string t){
		if(t == "open"){
			if(m_objBtnStart != null && m_objBtnStart.transform != null){
				uiUtil.PlayAnim(m_objBtnStart.transform, t);
			}
			bool fullDownloaded = Earth.Download.IsFullDownloaded();
			if(m_objIcon != null){
				nguiObject icon;
				for(int i=0; i<IconNumMax; ++i){
			 		// The FAQ icon is skipped when this setting is not 1, and SetTouchEnabled
			 		// skips it under the same condition.
			 		if(i == IconFAQ && Earth.URL.DALTALOR_WEB_DISP_SUPPORT != 1) {
						continue;
					}
					icon = m_objIcon[i];
					if(icon != null && icon.transform != null){
						uiUtil.PlayAnim(icon.transform, t);
					}
				}
			}
			if(m_objMovie != null && m_objMovie.transform != null){
				uiUtil.PlayAnim(m_objMovie.transform, t);
			}
			uiUtil.SetActive(m_objInfoLabel, true);
			uiUtil.SetActive(m_objCopyRight, true);
			m_stateNow = eState.Idle;
			
			// #25532 起動時に容量が足りない場合は何か操作を行う前にダイアログを出す
			bool enableTouchButton = fullDownloaded ? true : Earth.StorageCapacity.Check();
			if (!enableTouchButton) {
				m_lockFallthroughPress = true;
				SetTouchEnabled(false);
			} else {
				m_lockFallthroughPress = false;
				SetTouchEnabled(true);
			}



			// The colliders are scaled by 1.4 here, so a 200×80 collider gets a 280×112 area.
			AppendNonTouchArea(m_transform, 1.4f);
		} else if(t == "close"){
			// The "close" event returns the state to IdleOut, which UpdateTitle waits for before
			// ending the scene.
			m_stateNow = eState.IdleOut;
		}
	}


	public override void OnFallThroughPress(bool isDown)
	{
		#region logoが表示中に他の操作が行われるのを防ぐ
		// While locked, every fall-through press is ignored.
		if(m_lockFallthroughPress)
		{
			// do nothing
		}
		else
		{
		#endregion logoが表示中に他の操作が行われるのを防ぐ
			// Only the release of a press is handled.
			if(isDown){
			} else {
				// 現状表示対象だけをタッチされるデザインなので
				// FALLTHROUGHはタッチイベントが阻害されてる時だけ来るので
				int surfaceRenderQueue;
				// A press counts only when no fade surface exists or the fade sits below this
				// scene's render queue.
				bool hasFadeQueue = SingletonMonoBehaviour<nguiMng>.instance.GetFadeRenderQueue(false, out surfaceRenderQueue);
				if(!hasFadeQueue || surfaceRenderQueue < renderQueue){
					// 開始演出中に別のタッチをされた場合は演出を飛ばす
					if(m_stateNow == eState.Open){
						// During the opening, a tap only skips the animation, and result is not
						// set.
						PlayAnim(eState.Idle);
					} else {
						// Outside the opening, a tap anywhere behaves like the start button.
						SetTouchEnabled(false);
						result = eResult.Touched;
					}
				}
			}
		#region logoが表示中に他の操作が行われるのを防ぐ
		}
		#endregion logoが表示中に他の操作が行われるのを防ぐ
	}
	#region イベント
	// スタートボタン押した
	private void OnTouchStart(GameObject obj){
		// The lock and disabled touch keep a second tap from overwriting result.
		m_lockFallthroughPress = true;
		SetTouchEnabled(false);
		result = eResult.Touched;
	}
	// eマークボタン押した
	private void OnTouchEmark(GameObject obj){
		Application.OpenURL(IconUrlEMark);
	}
	// ハーツプロボタン押した
	private void OnTouchPortal(GameObject obj){
		// Hands off to AndroidUtil.RunApp with an app package, an activity and a store page
		// address.
		AndroidUtil.RunApp("com.lanritix.android_googleplay.dqportal_gp", "com.lanritix.android_googleplay.dqportal_gp.MainActivity", "https://play.google.com/store/apps/details?id=com.lanritix.android_googleplay.dqportal_gp");
	}
	// FAQボタン押した
	private void OnTouchFAQ(GameObject obj){
		// Input stays locked while the help scene is open and is restored by its close callback.
		BeforeWebView();
		euiMenuHelp scr = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiMenuHelp>();
		scr.m_closeCB += () => AfterWebView();
	}
	// 復旧ボタン押した
	private void OnTouchRestore(GameObject obj){
		m_lockFallthroughPress = true;
		SetTouchEnabled(false);
		result = eResult.Restore;
	}
	// バックアップボタン押した
	private void OnTouchBackup(GameObject obj){
		BeforeWebView();
		// canTouch is forced on while the web view is open, and the saved value is put back when
		// it closes.
		bool storeTouchState = SingletonMonoBehaviour<nguiMng>.instance.canTouch;
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
		SingletonMonoBehaviour<euiSceneMng>.instance.SetFlagBridgeRegisterRewardCheck(true);
		Earth.WebViewUI.Bridge.OpenRegistURL(
			euiSceneRenderQueue.GetDefault<euiFullScreenWebView>(), () => {
				SingletonMonoBehaviour<nguiMng>.instance.canTouch = storeTouchState;
				// window or closeタブタップ時
				OnCloseWebViewBackup();
			}
		);
	}

	#region WebView完了イベント
	/// <summary>
	/// Counts server requests still pending after the backup web view closes. Touch returns only
	/// when it drops to zero.
	/// </summary>
	private int connectCount = 0;
	private void PlusConnectCount(int plus) {
		connectCount += plus;
		// Only a decrement can finish. For example, +2 gives 2, the first reply gives 1 and the
		// second gives 0, which calls AfterWebView.
		if(plus < 0 && connectCount <= 0) {
			// 通信終了
			AfterWebView();
			Earth.WebViewUI.FullScreen.WindowBtnEnable(true);
		}
	}

	/// <summary>
	/// 引き継ぎが完了したとき(戻るタップ時)
	/// </summary>
	private void OnCloseWebViewBackup(){
		// The window button stays disabled until both replies arrive.
		Earth.WebViewUI.FullScreen.WindowBtnEnable(false);


		// The count is raised before either request is sent, so a reply that comes back at once
		// cannot bring it to zero early.
		PlusConnectCount(2);
		SingletonMonoBehaviour<SessionMng>.instance.UserGetDALTALORBridgeAccReward(new CBCommData(CBBridgeAccReward));
		SingletonMonoBehaviour<SessionMng>.instance.UserGetDALTALORBridgeAccStatus(new CBCommData(CBBridgeAccStatus));

		// フラグ落として変更感知OFF
		SingletonMonoBehaviour<euiSceneMng>.instance.SetFlagBridgeRegisterRewardCheck(false);
	}
	/// <summary>
	/// 引き継ぎ報酬受け取り取得時処理。
	/// </summary>
	/// <param name='data'>
	/// Data.
	/// </param>
	private void CBBridgeAccReward(CommData data){

		// The count goes down whether or not the request succeeded, so a failure cannot leave
		// touch locked.
		PlusConnectCount(-1);
		bool result = false;
		if(data.IsSuccess())
		{
			// The dialog and present refresh happen only when the request succeeded and the reply
			// parsed as a reward.
			result = SessionUtil.JsonToUserGetDALTALORBridgeAccReward(data);
		}
		if(result == true)
		{
			Earth.Dialog.Disp("SYS_MENU_DAT_THANKS_REGISTER");
			// プレゼント更新
			euiPartyTop scenePartyTop = nguiMng.instance.GetScene<euiPartyTop>();
			// The present list is refreshed only if the party scene currently exists.
			if (scenePartyTop != null) 
			{
				scenePartyTop.ForceUpdatePresentList();
			}
		}
	}
	/// <summary>
	/// 引き継ぎ状態取得時処理。
	/// </summary>
	/// <param name='data'>
	/// Data.
	/// </param>
	private void CBBridgeAccStatus(CommData data){

		// The status reply only releases its share of the pending count.
		PlusConnectCount(-1);
	}
	#endregion WebView完了イベント
	/// <summary>
	/// フル再ダウンロードボタン押した
	/// </summary>
	/// <remarks>
	/// ダウンロード中は機能を続ける与件があったので、
	/// ボタンが重複していてはめんどくさいので
	/// ダウンロード中はこのタッチのボタンのタッチイベントを送らないようにしている。
	/// </remarks>
	private void OnTouchFullDownload(GameObject obj){
		// Like the other result handlers, this locks input so that only one result is reported.
		m_lockFallthroughPress = true;
		SetTouchEnabled(false);
		result = eResult.FullDownload;
	}

	// 動画再生ボタン押した
	private void OnTouchMovie(GameObject obj){
		// Sets result to Movie and locks input in the same way as the start button.
		m_lockFallthroughPress = true;
		SetTouchEnabled(false);
		result = eResult.Movie;
	}

	/// <summary>
	/// BeforeWebView and AfterWebView bracket any overlay opened from the title. The caller must
	/// make sure AfterWebView eventually runs, or the screen stays untouchable.
	/// </summary>
	private void BeforeWebView() {
		m_lockFallthroughPress = true;
		SetTouchEnabled(false);
	}
	private void AfterWebView() {
		m_lockFallthroughPress = false;
		SetTouchEnabled(true);
	}

	/// <summary>
	/// タッチイベントのon/off
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	private void SetTouchEnabled(bool enable){
		// Toggles the colliders of the start button, the icons and the movie button. Elements that
		// are not instantiated, and child paths that are not found, are skipped.
		nguiObject iconObj;
		Transform tr;
		BoxCollider bc;
		// スタートボタンボタン
		if(m_objBtnStart != null && m_objBtnStart.transform != null){
			tr = m_objBtnStart.transform.FindChild("Offset/Start_Btn");
			if(tr != null){
				bc = tr.GetComponent<BoxCollider>();
				if(bc != null){
					bc.enabled = enable;
				}
			}
		}
		// アイコン
		if(m_objIcon != null){
			for(int i=0; i<IconNumMax; ++i){
		 		if(i == IconFAQ && Earth.URL.DALTALOR_WEB_DISP_SUPPORT != 1) {
					continue;
				}
				iconObj = m_objIcon[i];
				if(iconObj != null && iconObj.transform != null){
					tr = iconObj.transform.FindChild("Offset/E_mark");
					if(tr != null){
						bc = tr.GetComponent<BoxCollider>();
						if(bc != null){
							bc.enabled = enable;
						}
					}
				}
			}
		}
		// 動画再生ボタン
		if(m_objMovie != null && m_objMovie.transform != null){
			tr = m_objMovie.transform.FindChild("Offset/Button_Movie");
			if(tr != null){
				bc = tr.GetComponent<BoxCollider>();
				if(bc != null){
					bc.enabled = enable;
				}
				// The movie button also needs its euiButton touch event toggled, in addition to
				// its collider.
				euiButton.SetTouchEventEnable(tr, enable, false);
			}
		}
	}
	#endregion イベント
	public bool isTouched{
		get{ return m_touched; }
	}
	/// <summary>
	/// 表示状態更新
	/// </summary>
	/// <returns>The title.</returns>
	private IEnumerator UpdateTitle(){
		// Works toward m_stateNext one frame at a time. Open runs once from IdleOut and exits.
		// Close waits for Idle, plays, then targets Null. Null waits for the close event's
		// IdleOut, then ends the scene.
		while(m_stateNow != m_stateNext){
			if(m_stateNext == eState.Open){
				if(m_stateNow == eState.IdleOut){
					PlayAnim(m_stateNext);
					break;
				}
			} else if(m_stateNext == eState.Close){
				if(m_stateNow == eState.Idle){
					PlayAnim(m_stateNext);
					// Switching the target to Null keeps the loop running after the close starts,
					// until the scene can end.
					m_stateNext = eState.Null;
				}
			} else if(m_stateNext == eState.Null){
				if(m_stateNow == eState.IdleOut){
					EndScene();
					break;
				}
			}
			yield return null;
		}
		// Clearing the handle lets a later SetVisible start a fresh coroutine.
		m_update = null;
	}
	/// <summary>
	/// 表示状態更新開始
	/// </summary>
	private void StartUpdateTitle(){
		// If a coroutine is already running, the new target is picked up by that running loop.
		if(m_update == null){
			m_update = UpdateTitle();
			CoroutineMng.Start(m_update);
		}
	}
	/// <summary>
	/// 表示状態更新停止
	/// </summary>
	private void StopUpdateTitle(){
		if(m_update != null){
			// Stopping the coroutine and clearing the handle keeps the scene from ending through
			// UpdateTitle.
			CoroutineMng.Stop(m_update);
			m_update = null;
		}
	}
	/// <summary>
	/// 表示状態更新確認
	/// </summary>
	/// <returns>The update title.</returns>
	public bool IsUpdateTitle(){
		// True while a display transition is still in progress.
		return m_update != null;
	}

	/// <summary>
	/// タッチエリアの内側に非タッチ領域を作る
	/// </summary>
	/// <param name="touchAreaTrans">タッチエリアを指定する</param>
	/// <param name="scaleFactor">非タッチエリアの倍率を指定する</param>
	private void AppendNonTouchArea(Transform touchAreaTrans, float scaleFactor)
	{
		// スタートボタンは非タッチエリアなのでスキップする
		BoxCollider startButtonBoxCollider = null;
		// The start button's first child collider is looked up so that it can be left without an
		// extra area.
		if (m_objBtnStart != null && m_objBtnStart.gameObject != null)
		{
			startButtonBoxCollider = m_objBtnStart.gameObject.GetComponentInChildren<BoxCollider>();
		}
		// The list includes inactive children. Colliders added below are not in this list, so they
		// are not expanded again within the same call.
		BoxCollider[] boxColliders = touchAreaTrans.GetComponentsInChildren<BoxCollider>(true);
		for (int i=0; i < boxColliders.Length; i++) {
			if(startButtonBoxCollider == boxColliders[i]){continue;}
			GameObject nonTouchArea = new GameObject("_nonTouchArea");
			EarthUIWidget widget = nonTouchArea.AddComponent<EarthUIWidget>();
			nonTouchArea.AddComponent<BoxCollider>();
			// Each extra area is the original collider size multiplied by scaleFactor.
			Earth.Primitive.Point size = new Earth.Primitive.Point(boxColliders[i].size * scaleFactor);
			widget.SetDimensions(size.x, size.y);
			widget.ResizeCollider();
			// A depth of −100 places the extra area below normal widgets. Its zero local position
			// and unit scale center it on its parent collider.
			widget.depth = -100;
			uiUtil.SetParent(nonTouchArea, boxColliders[i].gameObject);
			nonTouchArea.transform.localPosition = Vector3.zero;
			nonTouchArea.transform.localScale = Vector3.one;
		}
	}

	public override void OnPressBackKey(bool isDown)
	{
		// Acts only on key-down, and only when no dialog, dialog error or full-screen web view is
		// showing. Otherwise the application quits.
		if(!isDown){return;}
		if(Earth.Dialog.IsDisp()){return;}
		if(Earth.Dialog.isError){return;}
		if(SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiFullScreenWebView>()){return;}
		EarthUtil.QuitApplication();
	}


	#endregion private_function
}
