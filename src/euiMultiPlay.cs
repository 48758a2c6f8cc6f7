/*
 * Shows the multiplayer play screen as one loaded layout in two modes chosen by DipsMode: Create
 * mode's buttons start a multiplayer quest, and Search mode's buttons open room search. SceneMain
 * loads the "Multi_Create_UI" object, ends the scene on a load error, and otherwise runs Init to
 * instantiate, position, label and wire it. Showing runs DispWait, which fades the background,
 * waits for isInit, applies the saved party-setting on/off state and labels, and plays "open".
 * Hiding saves persistent data, closes the layout and fades back. The party setting flag and the
 * keyword, recruiting and target labels come from SessionMng's persistent data, and the settings
 * button opens euiMultiSetting and refreshes those labels when it calls back.
 */
using System.Collections;
using UnityEngine;
using Earth;
using Earth.DungeonUI;

/// <summary>
/// マルチ遊び方シーン
/// </summary>
public class euiMultiPlay : euiScene
{
	//--------------------------------------------------------
	// プロパティ
	//--------------------------------------------------------
	public Transform cachedTransform { get { return mTrans; } }

	/// <summary>
	/// Selects which handlers, colors and titles Init gives the buttons.
	/// </summary>
	public enum eDipsMode
	{
		Create,
		Search
	}
	/// <summary>
	/// DipsMode is read only in Init, so it must be set before SceneMain reaches Init; left unset
	/// it is Create, the zero value.
	/// </summary>
	public eDipsMode DipsMode { get; set; }

	//--------------------------------------------------------
	// プライベート定義
	//--------------------------------------------------------
	private nguiObject	m_PlayUi;
	/// <summary>
	/// Transform of the instantiated layout; it is null until Init, and the methods that use it
	/// check for that.
	/// </summary>
	private Transform	mTrans;
	private IEnumerator m_DispWaitCor;

	//--------------------------------------------------------
	// パブリック関数
	//--------------------------------------------------------
	/// <summary>
	/// デストラクタ
	/// </summary>
	protected override void FinalizeScene()
	{
		Unload();
	}

	/// <summary>
	/// メインシーン
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		//スケール合わせ
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		isInit = false;

		// Load creates the object only when m_PlayUi is null, so a repeated run does not load it
		// twice.
		Load();

		if( !m_PlayUi.isLoaded ){
			yield return WaitLoadObject( m_PlayUi );
		}
		if( m_PlayUi.isError ){
			EndScene();		// エラーまたは失敗した場合は、シーンを終了してください。
			yield break;
		}

		// Init needs m_PlayUi loaded without error.
		Init();

		isInit = true;
	}

	/// <summary>
	/// 表示切替
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		if( m_visible == visible ) return;
		m_visible = visible;

		if( visible ){
			ChangeLoadPriority( m_PlayUi );
			if( m_DispWaitCor == null ){
				m_DispWaitCor = this.DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			if( m_DispWaitCor != null ){
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			this.DispOffWait();
		}
	}

	/// <summary>
	/// 表示待機
	/// </summary>
	IEnumerator DispWait()
	{
		// The fade starts before the wait, so it runs while loading may still be in progress.
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut( this, 1f, 0.375f );
		while( !isInit ){
			yield return null;
		}
		// PartySettingEnable writes the same flag back to persistent data.
		PartySettingEnable( SingletonMonoBehaviour<SessionMng>.instance.persistentData.partySetting );
		UpdatePartySetting();

		uiUtil.PlayAnim( mTrans, "open" );

		m_DispWaitCor = null;
	}

	/// <summary>
	/// 非表示待機
	/// </summary>
	void DispOffWait()
	{
		// Saving here keeps toggle changes made on this screen.
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();

		uiUtil.PlayAnim( mTrans, "close" );
		uiUtil.SetActive( mTrans, false );

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn( this, 0.375f );
	}

	/// <summary>
	/// オブジェクトのアクティブ判定
	/// </summary>
	/// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
	public override bool IsActive()
	{
		// The scene counts as active when its loaded layout object is active.
		return uiUtil.IsActive( m_PlayUi );
	}

	//--------------------------------------------------------
	// プライベート関数
	//--------------------------------------------------------
	private void Load()
	{
		if( m_PlayUi == null ){
			m_PlayUi = LoadObject("Multi_Create_UI");
		}
	}


	private void Unload()
	{
		DestroyObject( ref m_PlayUi );
	}

	private void Init()
	{
		m_PlayUi.Instantiate(this.gameObject);
		// The transform is cached in mTrans for the update and animation methods.
		Transform trans = mTrans = m_PlayUi.transform;
 
		// The layout starts inactive and stays that way until DispWait plays "open".
		uiUtil.SetActive( trans, false );

		trans.localPosition = new Vector3( 0f, 350f );

		trans.FindChild("Offset/Btn1").localPosition = new Vector3( 0f, 208f, 0f );
		trans.FindChild("Offset/Btn2").localPosition = new Vector3( 0f, 108f, 0f );

		uiUtil.InitAnim( trans, new string[]{ "idle_out", "open", "close", "idle" } );

		euiButton.AddTouchEvent( trans, "Offset/Setting_Offset/Btn_Off", OnTouchOff );
		euiButton.AddTouchEvent( trans, "Offset/Setting_Offset/Btn_On", OnTouchOn );
		euiButton.AddTouchEvent( trans, "Offset/Setting_Offset/Btn_Setting", OnTouchSetting );
		// Back is registered with AddTouchEventOnce and is also set as the back button.
		euiButton.AddTouchEventOnce( trans, "Offset/Button_Back", OnTouchBack );
		euiButton.SetBackButton( trans, "Offset/Button_Back" );

		uiUtil.SetLabelMsg( trans, "Offset/Setting_Offset/Btn_Off/Label",		"SYS_MENU_SET_0403" );
		uiUtil.SetLabelMsg( trans, "Offset/Setting_Offset/Btn_On/Label",		"SYS_MENU_SET_0402" );
		uiUtil.SetLabelMsg( trans, "Offset/Setting_Offset/Btn_Setting/Label",	"SYS_MULTI_SETTING" );
		uiUtil.SetLabelMsg( trans, "Offset/Setting_Offset/Head_Label",		"SYS_MULTI_PARTY_SETTING" );

		// These headers get localized text plus a full-width colon.
		uiUtil.SetLabelMsg( trans, "Offset/Setting_Offset/Setting/Head1_Label",	SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_MULTI_KEYWORD" )+"：" );
		uiUtil.SetLabelMsg( trans, "Offset/Setting_Offset/Setting/Head2_Label",	SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_MULTI_RECRUITING" )+"：" );
		uiUtil.SetLabelMsg( trans, "Offset/Setting_Offset/Setting/Head3_Label",	SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_MULTI_TARGET" )+"：" );

		uiUtil.SetLabelMsg( trans, "Offset/Button_Back/Back_Label",			"SYS_BACK" );

		// Both modes use Btn1 and Btn2, and each mode gives them its own handlers, colors and
		// labels.
		switch( DipsMode ){
			case eDipsMode.Create :
				InitDispCreateMode(trans);
				break;
			case eDipsMode.Search :
				InitDispSearchMode(trans);
				break;
		}

		{
			// Each cursor is scaled to 0.4 of dimensions 650 by 370, so it appears about 260 by
			// 148.
			var sprite1 = euiLayoutBase.FindComponent<EarthUISprite>( mTrans, "Offset/Setting_Offset/Btn_On/Cursor" );
			sprite1.transform.localScale = Vector3.one * 0.4f;
			sprite1.SetDimensions( 650, 370 );

			var sprite2 = euiLayoutBase.FindComponent<EarthUISprite>( mTrans, "Offset/Setting_Offset/Btn_Off/Cursor" );
			sprite2.transform.localScale = Vector3.one * 0.4f;
			sprite2.SetDimensions( 650, 370 );
		}

		// On sits at x -70 and Off at x 70 on the row y -94, with Setting above them at y -30; a
		// missing child is skipped.
		Transform buff = mTrans.Find("Offset/Setting_Offset/Btn_On");
		if( buff != null ){
			buff.localPosition = new Vector3( -70f, -94f  );
		}

		Transform bufff = mTrans.Find("Offset/Setting_Offset/Btn_Off");
		if( bufff != null ){
			bufff.localPosition = new Vector3( 70f, -94f  );
		}

		Transform bufft = mTrans.Find("Offset/Setting_Offset/Btn_Setting");
		if( bufft != null ){
			bufft.localPosition = new Vector3( 0f, -30f  );
		}
	}

	private void InitDispCreateMode( Transform trans )
	{
		// Btn3 is deactivated but still gets a handler and a label.
		uiUtil.SetActive( trans, "Offset/Btn3", false );

		euiButton.AddTouchEvent( trans, "Offset/Btn1", OnTouchNear );
		euiButton.AddTouchEvent( trans, "Offset/Btn2", OnTouchNetwork );
		euiButton.AddTouchEvent( trans, "Offset/Btn3", OnTouchLine );

		euiButton.Set( trans, "Offset/Btn1", euiButton.eType.Orange, true );
		euiButton.Set( trans, "Offset/Btn2", euiButton.eType.Orange, true );

		uiUtil.SetLabelMsg( trans, "Offset/Head_Offset/Head_Label", "SYS_MULTI_PLAY_TITLE" );

		uiUtil.SetLabelMsg( trans, "Offset/Btn1/Label",	"SYS_MULTI_PLAY_NEAR" );
		uiUtil.SetLabelMsg( trans, "Offset/Btn2/Label",	"SYS_MULTI_PLAY_NETWORK" );
		uiUtil.SetLabelMsg( trans, "Offset/Btn3/Label",	"SYS_MULTI_PLAY_LINE" );
	}

	private void InitDispSearchMode( Transform trans )
	{
		uiUtil.SetActive( trans, "Offset/Btn3", false );

		// Search mode recolors the header and window and sets a gradient on the title.
		uiUtil.SetSpriteColor( trans, "Offset/Head_Offset/Head", new nguiColor(190, 255, 212) );
		uiUtil.SetSpriteColor( trans, "Offset/Window", new nguiColor(190, 255, 212) );
		uiUtil.SetLabelGradient( trans, "Offset/Head_Offset/Head_Label", new nguiColor(255,255,255), new nguiColor(160,255,  0) );

		euiButton.AddTouchEvent( trans, "Offset/Btn1", OnTouchJoinNear );
		euiButton.AddTouchEvent( trans, "Offset/Btn2", OnTouchJoinNetwork );
		euiButton.AddTouchEvent( trans, "Offset/Btn3", OnTouchLine );

		euiButton.Set( trans, "Offset/Btn1", euiButton.eType.LightGreen, true );
		euiButton.Set( trans, "Offset/Btn2", euiButton.eType.LightGreen, true );

		uiUtil.SetLabelMsg( trans, "Offset/Head_Offset/Head_Label", "SYS_MULTI_JOIN_TITLE" );

		uiUtil.SetLabelMsg( trans, "Offset/Btn1/Label",	"SYS_MULTI_JOIN_NEWA" );
		uiUtil.SetLabelMsg( trans, "Offset/Btn2/Label",	"SYS_MULTI_JOIN_NETWORK" );
		uiUtil.SetLabelMsg( trans, "Offset/Btn3/Label",	"SYS_MULTI_PLAY_LINE" );
	}

	private void UpdatePartySetting()
	{
		if( mTrans == null ) return;

		string keyword = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord;
		// An empty keyword shows the SYS_MULTI_SETTING_NON message with spacing 0; a keyword is
		// shown as typed with spacing 10.
		uiUtil.SetLabelMsg( mTrans, "Offset/Setting_Offset/Setting/Label1", string.IsNullOrEmpty(keyword) ? "SYS_MULTI_SETTING_NON" : keyword );
		var label = euiLayoutBase.FindComponent<EarthUILabel>( mTrans, "Offset/Setting_Offset/Setting/Label1");
		if( label != null ){
			label.spacingX = string.IsNullOrEmpty(keyword) ? 0 : 10;
		}

		int recruiting = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyRecruiting;
		// Recruiting 0 shows the none message; otherwise the value picks a message key, so 3 gives
		// "SYS_MULTI_RECRUITING_3".
		uiUtil.SetLabelMsg( mTrans, "Offset/Setting_Offset/Setting/Label2", recruiting == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_RECRUITING_"+recruiting );

		int target = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyTarget;
		// Target follows the same rule, for example 2 gives "SYS_MULTI_TARGET_2".
		uiUtil.SetLabelMsg( mTrans, "Offset/Setting_Offset/Setting/Label3", target == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_TARGET_"+target );
	}

	private void PartySettingEnable( bool enable )
	{
		// Before Init this does nothing, and the flag is not stored either.
		if( mTrans != null ){
			if( enable ){
				// When on, the On button is yellow with its cursor shown, Off is gray, and the
				// Setting button is visible, white and clickable, with yellow headers and white
				// values.
				euiButton.Set( mTrans, "Offset/Setting_Offset/Btn_Off", euiButton.eType.Gray, true );
				euiButton.Set( mTrans, "Offset/Setting_Offset/Btn_On", euiButton.eType.Yellow, true );

				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Btn_Off/Label", Color.gray );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Btn_On/Label", Color.white );

				uiUtil.SetActive( mTrans, "Offset/Setting_Offset/Btn_On/Cursor", true );
				uiUtil.SetActive( mTrans, "Offset/Setting_Offset/Btn_Off/Cursor", false );

				uiUtil.SetActive( mTrans, "Offset/Setting_Offset/Btn_Setting", true );

				uiUtil.SetSpriteColor( mTrans, "Offset/Setting_Offset/Btn_Setting", Color.white );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Btn_Setting/Label", Color.white );
				uiUtil.SetColliderEnabled( mTrans, "Offset/Setting_Offset/Btn_Setting", true );

				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Head1_Label", new nguiColor(255,235,4) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Head2_Label", new nguiColor(255,235,4) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Head3_Label", new nguiColor(255,235,4) );

				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Label1", new nguiColor(255,255,255) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Label2", new nguiColor(255,255,255) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Label3", new nguiColor(255,255,255) );
			} else {
				// When off, the roles are swapped, the Setting button is hidden, grayed and its
				// collider disabled, and the headers and values turn gray.
				euiButton.Set( mTrans, "Offset/Setting_Offset/Btn_Off", euiButton.eType.Yellow, true );
				euiButton.Set( mTrans, "Offset/Setting_Offset/Btn_On", euiButton.eType.Gray, true );

				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Btn_Off/Label", Color.white );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Btn_On/Label", Color.gray );

				uiUtil.SetActive( mTrans, "Offset/Setting_Offset/Btn_On/Cursor", false );
				uiUtil.SetActive( mTrans, "Offset/Setting_Offset/Btn_Off/Cursor", true );

				uiUtil.SetActive( mTrans, "Offset/Setting_Offset/Btn_Setting", false );
				uiUtil.SetSpriteColor( mTrans, "Offset/Setting_Offset/Btn_Setting", Color.gray );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Btn_Setting/Label", Color.gray );
				uiUtil.SetColliderEnabled( mTrans, "Offset/Setting_Offset/Btn_Setting", false );

				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Head1_Label", new nguiColor(128,128,128) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Head2_Label", new nguiColor(128,128,128) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Head3_Label", new nguiColor(128,128,128) );

				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Label1", new nguiColor(128,128,128) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Label2", new nguiColor(128,128,128) );
				uiUtil.SetLabelColor( mTrans, "Offset/Setting_Offset/Setting/Label3", new nguiColor(128,128,128) );
			}
			// The stored flag is what DispWait restores and DispOffWait saves.
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.partySetting = enable;
		}
	}

	private void OnTouchNear( GameObject obj )
	{
		// Nearby play needs location services; without them an error dialog appears and the mode
		// is not changed.
		if( !Input.location.isEnabledByUser ){
			Earth.Dialog.Disp( "ERROR_MULTI_0001" );
			return;
		}
		// GPS is turned on for nearby play and off for network play.
		Earth.Multi.GPS.Set( true );
		// Changing the scene manager mode to QuestMulti leaves this screen for the multiplayer
		// quest.
		SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.QuestMulti;
	}

	private void OnTouchNetwork( GameObject obj )
	{
		Earth.Multi.GPS.Set( false );
		SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.QuestMulti;
	}

	private void OnTouchLine( GameObject obj )
	{

	}

	private void OnTouchJoinNear( GameObject obj )
	{
		if( !Input.location.isEnabledByUser ){
			Earth.Dialog.Disp( "ERROR_MULTI_0001" );
			return;
		}
		Earth.Multi.GPS.Set( true );
		// Search mode opens room search instead of changing the scene mode.
		Earth.DungeonUI.Disp.RoomSearch();
	}

	private void OnTouchJoinNetwork( GameObject obj )
	{
		Earth.Multi.GPS.Set( false );
		Earth.DungeonUI.Disp.RoomSearch();
	}

	private void OnTouchOff( GameObject obj )
	{
		this.PartySettingEnable( false );
	}

	private void OnTouchOn( GameObject obj )
	{
		this.PartySettingEnable( true );
	}

	private void OnTouchSetting( GameObject obj )
	{
		// The settings scene is added with -1 and started only if AddMissingScene returns one.
		euiMultiSetting scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiSetting>( -1 );
		if( scene != null ){
			scene.StartScene();
			// The labels are refreshed when Open invokes the callback, so values edited there show
			// here.
			scene.Open( () => UpdatePartySetting() );
		}
	}

	private void OnTouchBack( GameObject obj )
	{
		EndScene();
	}
}
