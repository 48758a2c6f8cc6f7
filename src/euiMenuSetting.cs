/*
 * Builds and runs the settings window that sits inside a parent euiMenu. Once the parent has
 * initialised, SceneMain loads the Option_Setting_UI2 layout and takes the parent's title and
 * window. It then fills a scrolling list with BGM, SE and graphics sliders, a Google Play sign-in
 * row and three push-notification toggle rows. Slider steps and toggles write straight into dbUser
 * userWorks and userFlags and into SoundMng, so changes take effect while the window is open.
 * SetVisible starts WaitVisible, which waits for loading and Init before calling Open or Close.
 * FinalizeScene saves user data, applies a changed graphics level and destroys what was created.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 設定
/// </summary>
public class euiMenuSetting : euiScene {

	/// <summary>
	/// コールバック
	/// </summary>
	public System.Action m_closeCB = null;

	/// <summary>
	/// 親
	/// </summary>
	public euiMenu	m_parent = null;

	/// <summary>
	/// Set by SceneMain as soon as the layout load has been requested; WaitVisible waits for this
	/// flag and the parent's before raising load priority.
	/// </summary>
	public bool isLoadStart = false;


#region UI Work
	/// <summary>
	/// Loaded layout. Its instance supplies the notification row and the BGM and graphics sliders,
	/// and it is the source that the SE slider and the Google Play row are cloned from.
	/// </summary>
	private nguiObject	m_nguiSetting = null;
	euiItemListPanel m_euiList = null;
	/// <summary>
	/// Title and window are taken from the parent euiMenu in GetObjectParts; this scene
	/// repositions, resizes and relabels them instead of creating its own.
	/// </summary>
	private euiMenu.TITLE	m_title = null;
	private euiMenu.WIN		m_win = null;
	/// <summary>
	/// Notification rows: two come from the layout and InitPushInfo clones a third, so after Init
	/// its lists hold three entries each.
	/// </summary>
	private SETBTN			m_setBtn = null;
	/// <summary>
	/// Google Play row, built from a clone of the whole layout. GetPartsSetBtn returns null for a
	/// null object, and every Google Play method checks for that before use.
	/// </summary>
	private SETBTN			m_setBtnGoogle = null;
	private SETSLIDER		m_sliderBGM = new SETSLIDER();
	private SETSLIDER		m_sliderSE = new SETSLIDER();
	private SETSLIDER		m_sliderGRA = new SETSLIDER();
	/// <summary>
	/// Graphics level read in InitSliderGRA; CloseUpdateGraphicConfig compares the saved level
	/// against it to decide whether to apply a change.
	/// </summary>
	private int oldGraphic = 0;		// ロード時のグラフィックレベル
#endregion

#region UI Variable



#region Common Variable
	/// <summary>
	/// Clip rectangle of the scroll list, passed to nguiListInfo.clipRange as (0, listY, listWidth,
	/// listHeight).
	/// </summary>
	private float listWidth = 490;
	private float listHeight = 538;	
	private float listY = 25;

	/// <summary>
	/// Dimensions applied to the parent's two window sprites in UpdateWin.
	/// </summary>
	private int WIN1SIZE_X = 1040;
	private int WIN1SIZE_Y = 1390;
	private int WIN2SIZE_X = 1000;
	private int WIN2SIZE_Y = 1088;

	/// <summary>
	/// Local y of the title after UpdateWin moves it under the window offset.
	/// </summary>
	private const float TITLE_Y = 333;
	private const float WIN_Y = 0;

	/// <summary>
	/// Non-null while WaitVisible is running. StartVisible uses it to avoid a second run, and
	/// UpdateGooglePlay skips its immediate save while it is set.
	/// </summary>
	private System.Collections.IEnumerator m_WaitVisibleCor = null;
#endregion Common Variable

#region Loading Variable
	/// <summary>
	/// Polled by LoadingViewCor: set true just before SignIn and cleared by SignInCB, which ends
	/// the loading display.
	/// </summary>
	private bool DispLoading = false;
	/// <summary>
	/// Guards against starting a second LoadingViewCor while one is showing.
	/// </summary>
	private System.Collections.IEnumerator m_LoadingViewCor = null;
#endregion Loading Variable

#endregion UI Variable

	/// <summary>
	/// Teardown order: hide the list, save user data (volumes, graphics level and flags written
	/// while open), apply a graphics change measured against oldGraphic, then destroy the parts
	/// before the GameObject itself.
	/// </summary>
	protected override void FinalizeScene()
	{
		m_euiList.DispOff();
		SingletonMonoBehaviour<dbUser>.instance.SaveGeneralText();
		CloseUpdateGraphicConfig();
		Unload ();
		Destroy( gameObject );
	}


	/// <summary>
	/// Destroys the parts built by GetObjectParts and InitPushInfo, then releases the list and the
	/// loaded layout. m_setBtn and m_euiList are used without a null check, so this expects Init to
	/// have run; the Google Play row is the only optional part.
	/// </summary>
	public void Unload()
	{
		if( m_setBtn.offset != null ) Destroy( m_setBtn.offset );
		if( m_sliderBGM.offset != null ) Destroy( m_sliderBGM.offset );
		if( m_sliderSE.offset != null ) Destroy( m_sliderSE.offset );
		if( m_sliderGRA.offset != null ) Destroy( m_sliderGRA.offset );
		if( m_setBtnGoogle != null && m_setBtnGoogle.offset != null ) Destroy( m_setBtnGoogle.offset );
		m_euiList.Unload();
		UnloadObject( ref m_nguiSetting );
	}

	public void ChangeLoadPriority( int pri)
	{
		// Has no effect before SceneMain has requested the layout.
		if( m_nguiSetting != null ) euiLayoutBase.ChangeLoadPriority( m_nguiSetting, pri );
	}


	protected override IEnumerator SceneMain()
	{
		// Cleared first so WaitVisible cannot open the window while the parts are still being
		// built.
		isInit = false;

		while( m_parent == null ) yield return new WaitForEndOfFrame();

		while( !m_parent.isInit ) yield return new WaitForEndOfFrame();

		// Reuses an already assigned layout object instead of requesting it again.
		if( m_nguiSetting == null ) m_nguiSetting = LoadObject( "Option_Setting_UI2" );

		// Set before waiting on the load so WaitVisible can raise this layout's load priority
		// while it is still loading.
		isLoadStart = true;

		while( !m_nguiSetting.isLoaded ) yield return new WaitForEndOfFrame();

		Init();

		isInit = true;
	}

	private void Init()
	{
		// The render queue is copied from the parent so that CreateList can place the list 50
		// above it.
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * screenScale;
		// Parts must be fetched before InitWin, which wires, labels and positions them.
		GetObjectParts();
		InitWin();
	}

	// 各部品取得
	private void GetObjectParts()
	{
		// Title and window come from the parent, so UpdateWin and Open act on the parent's own
		// objects.
		m_title = m_parent.m_title;
		m_win = m_parent.m_winUtil;
		// 設定
		m_nguiSetting.Instantiate( m_transform );
		m_setBtn = GetPartsSetBtn( m_nguiSetting.gameObject );
		// The Google Play row comes from a clone of the whole layout object, taken before any part
		// is changed. Its row therefore still has both button pairs, which InitGooglePlay later
		// trims to one.
		m_setBtnGoogle = GetPartsSetBtn( Instantiate( m_nguiSetting.gameObject ) as GameObject );
		Transform t = null;
		// BGMスライダー
		m_sliderBGM.offset = FindGameObject( m_nguiSetting.transform, "Setting_Offset/Option_002_Slider_BGM" );
		t = m_sliderBGM.offset.transform;
		m_sliderBGM.title = FindComponent<EarthUILabel>( t, "Label_name" );
		m_sliderBGM.msgMin = FindComponent<EarthUILabel>( t, "Label_Small" );
		m_sliderBGM.msgMax = FindComponent<EarthUILabel>( t, "Label_Large" );
		// The SE slider is cloned from this offset after these min/max labels are set, and it sets
		// no min/max text of its own.
		SetLabelMsg( m_sliderBGM.msgMin, "SYS_MENU_SET_0104" );
		SetLabelMsg( m_sliderBGM.msgMax, "SYS_MENU_SET_0103" );
		EarthUISprite spr = FindComponent<EarthUISprite>( t, "Slider_Frame/Slider_Gauge" );
		// The gauge sprite gets the same scale and size on all three sliders.
		spr.transform.localScale = new Vector3( 2, 0.5f );
		spr.SetDimensions( 397, 128 );
		// SEスライダー
		m_sliderSE.offset = Instantiate( m_sliderBGM.offset ) as GameObject;
		// Instantiate leaves the clone without a parent, so it is attached under this scene's
		// object here.
		uiUtil.SetParent( m_sliderSE.offset, gameObject );
		t = m_sliderSE.offset.transform;
		m_sliderSE.title = FindComponent<EarthUILabel>( t, "Label_name" );
		m_sliderSE.msgMin = FindComponent<EarthUILabel>( t, "Label_Small" );
		m_sliderSE.msgMax = FindComponent<EarthUILabel>( t, "Label_Large" );
		spr = FindComponent<EarthUISprite>( t, "Slider_Frame/Slider_Gauge" );
		spr.transform.localScale = new Vector3( 2, 0.5f );
		spr.SetDimensions( 397, 128 );
		// グラフィック設定スライダー
		m_sliderGRA.offset = FindGameObject( m_nguiSetting.transform, "Setting_Offset/Option_006_Slider_Graphic" );
		t = m_sliderGRA.offset.transform;
		m_sliderGRA.title = FindComponent<EarthUILabel>( t, "Label_name" );
		// Only the graphics slider uses msg (Label_Txt).
		m_sliderGRA.msg = FindComponent<EarthUILabel>( t, "Label_Txt" );
		m_sliderGRA.msgMin = FindComponent<EarthUILabel>( t, "Label_Small" );
		m_sliderGRA.msgMax = FindComponent<EarthUILabel>( t, "Label_Large" );
		spr = FindComponent<EarthUISprite>( t, "Slider_Frame/Slider_Gauge" );
		spr.transform.localScale = new Vector3( 2, 0.5f );
		spr.SetDimensions( 397, 128 );
		SetLabelMsg( m_sliderGRA.msgMin, "SYS_MENU_SET_0204" );
		SetLabelMsg( m_sliderGRA.msgMax, "SYS_MENU_SET_0203" );
		SetLabelMsg( m_sliderGRA.msg, "SYS_MENU_SET_0202" );
	}

	/// <summary>
	/// Builds a SETBTN from a layout instance: reparents the instance under this object and
	/// collects its Option_001_camera row. Pass i adds Label{i} to btnMsg, Btn_Normal{i} to btnOn
	/// and Btn_Reverse{i} to btnOff, so list index 0 holds suffix 1 and index 1 holds suffix 2.
	/// </summary>
	private SETBTN GetPartsSetBtn( GameObject obj)
	{
		if( obj == null ) return null;
		uiUtil.SetParent( obj, gameObject );
		SETBTN	setBtn = new SETBTN();
		Transform t = null;
		setBtn.offset = FindGameObject( obj.transform, "Setting_Offset/Option_001_camera");
		t = setBtn.offset.transform;
		setBtn.back = FindComponent<EarthUISprite>(t , "back");
		setBtn.title = FindComponent<EarthUILabel>(t , "Label");
		for( int i = 1; i <= 2; i++)
		{
			int index = i;
			setBtn.btnMsg.Add( FindComponent<EarthUILabel>(t , "Label" + i));
			euiMenu.BTN btn = new euiMenu.BTN();
			// offset and btn are the same object; handlers attach to btn, while layout code moves
			// or destroys offset.
			btn.offset = FindGameObject(t, "Btn_Normal" + index);
			btn.btn = FindGameObject(t, "Btn_Normal" + index);
			btn.spr = FindComponent<EarthUISprite>(t , "Btn_Normal" + index);
			btn.label = FindComponent<EarthUILabel>(t , "Btn_Normal" + index + "/Label");
			setBtn.btnOn.Add(btn);
			euiMenu.BTN btnOff = new euiMenu.BTN();
			btnOff.offset = FindGameObject(t, "Btn_Reverse" + index);
			btnOff.btn = FindGameObject(t, "Btn_Reverse" + index);
			btnOff.spr = FindComponent<EarthUISprite>(t , "Btn_Reverse" + index);
			btnOff.label = FindComponent<EarthUILabel>(t , "Btn_Reverse" + index + "/Label");
			setBtn.btnOff.Add(btnOff);
		}
		return setBtn;
	}

	private void InitWin()
	{
		// CreateList must run before the slider and row setup, because each of them adds itself to
		// m_euiList. The list is repositioned once after all items are added and then hidden with
		// Disp(false) until Open.
		UpdateWin();
		CreateList();
		// スライダー
		InitSliderBGM();
		InitSliderSE();
		InitSliderGRA();
		// 通知情報
		InitGooglePlay();
		InitPushInfo();
		// リポジション
		m_euiList.Reposition();
		m_euiList.Disp( false );
	}

	// ウィンドウ更新
	private void UpdateWin()
	{
		// タイトル
		uiUtil.SetParent(m_title.obj, m_win.offset);
		// The parent's title is moved under the window offset first, so the local position set
		// next is relative to the window.
		uiUtil.SetLabelMsg( m_title.label, "SYS_MENU_TOP_0011");
		m_title.obj.transform.localPosition = new Vector3( 0, TITLE_Y );
		// ウィンドウ
		m_win.sprWin1.SetDimensions(WIN1SIZE_X, WIN1SIZE_Y);
		m_win.sprWin2.SetDimensions(WIN2SIZE_X, WIN2SIZE_Y);

		// A tap on back runs Close; the same button is also registered through
		// euiButton.SetBackButton.
		euiButton.AddTouchEvent(m_win.btnBack.btn , OnTouchBack);
		euiButton.SetBackButton(m_win.btnBack.btn);
		m_win.btnBack.offset.transform.localPosition = new Vector3(-180,-287);
		m_win.btnBack.label.fontSize = 21;
		m_win.btnBack.label.transform.localPosition = new Vector3(6,18);
		m_win.btnBack.label.useRuby = false;
		uiUtil.SetLabelMsg(m_win.btnBack.label, "保存して\nもどる");
	}

	// リスト作成
	private void CreateList()
	{
		// リスト作成
		nguiListInfo info = CreateLisiInfo();
		// The list is created under the window offset, so it shows and hides together with the
		// window in Open and StopVisible.
		m_euiList = Earth.ListUI.Create<euiItemListPanel>("SettingList", m_win.offset.transform, info);

		// コライダー深度調整
		m_euiList.colliderDepth = 0;

		// レンダーQ調整
		m_euiList.renderQueue = renderQueue + 50;
	}

	// リストUI用情報作成
	private nguiListInfo CreateLisiInfo()
	{
		// One item per row, vertical movement, pivot at the top, no padding, 8 units of vertical
		// softness, and a scroll bar at scale 1.
		nguiListInfo info = new nguiListInfo();

		// クリップ範囲
		info.clipRange = new Vector4( 0, listY, listWidth , listHeight );
		
		// リスト1行あたりの表示数
		info.xNum = 1;
		
		// 表示アイテムの余白
		info.softness = new Vector2( 0, 8 );
		info.movement = eNguiListMovement.Vertical;
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.Top;
		info.sortByIndex = true;
		info.fitItem = false;
		info.scrollBar = true;
		info.scrollBarScale = 1.0f;	// スクロールバー
		return info;
	}

#region 表示関連
	/// <summary>
	/// 表示状態変更
	/// </summary>
	/// <param name="visible">表示するかどうか</param>
	protected override void SetVisible(bool visible)
	{
		// Only a change starts WaitVisible. If one is already running, StartVisible does nothing
		// and the running coroutine reads m_visible at its end, so the last requested state wins.
		if( m_visible != visible )
		{
			m_visible = visible;

			StartVisible();
		}
	}

	/// <summary>
	/// アクティブ状態を確認する
	/// </summary>
	public override bool IsActive()
	{
		// Reports whether the borrowed window offset is active; this is false until GetObjectParts
		// has set m_win.
		if( m_win == null ) return false;
		if( m_win.offset == null ) return false;
		return m_win.offset.activeSelf;
	}

	// 開始
	private void StartVisible()
	{
		// A running WaitVisible is left alone; it applies whatever m_visible holds when it
		// finishes.
		if( m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	// 終了
	private void StopVisible()
	{
		// Cancels a pending WaitVisible and hides the window directly without going through Close,
		// so m_closeCB is not called. It then calls nguiMng FadeIn for this scene with 0.375.
		if( m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
		m_visible = false;
		if( m_win != null && m_win.offset != null ) uiUtil.SetActive(m_win.offset, false);
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn( this, 0.375f);
	}

	// 表示待ち（コルーチン）
	private IEnumerator WaitVisible()
	{
		// Waits in three stages. First the parent must be assigned. Next, both this scene and the
		// parent must have started loading, at which point both get load priority 10. Last, this
		// scene's Init must have finished. Only then is m_visible applied.
		while( m_parent == null)
		{
			yield return new WaitForEndOfFrame();
		}
		while( !isLoadStart || !m_parent.isLoadStart)
		{
			yield return new WaitForEndOfFrame();
		}
		
		// ロード優先度上昇
		ChangeLoadPriority( 10 );
		m_parent.ChangeLoadPriority( 10 );
		// srceneの初期化
		while( !isInit)
		{
			yield return new WaitForEndOfFrame();
		}

		// 表示・非表示変更
		if( m_visible )
		{
			Open();
		}
		else
		{
			Close();
		}
		// Cleared last, so while Open runs UpdateGooglePlay still sees a running coroutine and
		// skips its immediate save.
		m_WaitVisibleCor = null;
	}

	// ウィンドウ表示
	private void Open()
	{
		// Hides the parent's contents and shows the borrowed title, window and back button. It
		// then reloads every control from saved user data, so the window reflects dbUser each time
		// it opens.
		m_parent.SetActiveAllObject( false);
		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetActive(m_win.offset, true);
		uiUtil.SetActive( m_win.btnBack.offset, true);
		UpdateSliderBGM();
		UpdateSliderSE();
		UpdateSliderGRA();
		UpdatePushInfo();
		UpdateGooglePlay();
	}

	// ウィンドウ消去
	private void Close()
	{
		// The callback runs at most once for each assignment, because it is cleared before
		// EndScene.
		if( m_closeCB != null ) { m_closeCB(); m_closeCB = null; }
		EndScene();
	}

	/// <summary>
	/// 戻るタッチ
	/// </summary>
	private void OnTouchBack( GameObject obj)
	{
		Close();
	}
	#endregion 表示関連

	#region BGMスライダー
	/// <summary>
	/// Attaches an NGUI UISlider to the layout slider and overlays nine tap targets named "0" to
	/// "8". They are 50 units apart from x = -208 to x = 192, each with a 50x60 collider, and a
	/// press on one jumps straight to that step. Releasing the thumb after a drag snaps the value
	/// in ReleaceIconBGM.
	/// </summary>
	private void InitSliderBGM()
	{
		SetLabelMsg( m_sliderBGM.title, "SYS_MENU_SET_1001");

		m_sliderBGM.uiSlider = m_sliderBGM.offset.AddComponent<UISlider>();
		m_sliderBGM.uiSlider.foregroundWidget = FindComponent<UIWidget>( m_sliderBGM.offset.transform, "Slider_Frame/Slider_Gauge" );
		m_sliderBGM.uiSlider.backgroundWidget = FindComponent<UIWidget>( m_sliderBGM.offset.transform, "Slider_Frame/Slider_Back" );
		m_sliderBGM.uiSlider.thumb = m_sliderBGM.offset.transform.Find( "Slider_icon");
		m_sliderBGM.uiSlider.numberOfSteps = 20;
		euiButton.AddTouchEvent(m_sliderBGM.uiSlider.thumb, EarthUIButton.Trigger.OnRelease, ReleaceIconBGM );
		for( int i = 0; i < 9; ++i)
		{
			// The object name carries the step index, which OnTouchBGM parses back.
			GameObject stepButton = new GameObject( ""+i);
			m_sliderBGM.btn.Add( stepButton);
			uiUtil.SetParent( stepButton, m_sliderBGM.offset);
			stepButton.transform.localPosition = new Vector3( -208 + 50 * i, 0);
			BoxCollider col = stepButton.AddComponent<BoxCollider>();
			col.size = new Vector3( 50, 60);
			stepButton.AddComponent<EarthUIButton>().touchScale = EarthUIButton.TouchScaleFactor;
			UIWidget w = stepButton.AddComponent<UIWidget>();
			w.depth = 5;
			euiButton.AddTouchEvent( stepButton, EarthUIButton.Trigger.OnPress, OnTouchBGM );
		}
		Bounds area = new Bounds(new Vector3(0, 14 ), new Vector3( 450, 150));
		uiUtil.SetActive(m_sliderBGM.offset, true);
		m_euiList.Add(m_sliderBGM.offset, area, 0);
	}

	private void UpdateSliderBGM()
	{
		// The stored volume is 0–255 (SetSliderBGM writes step*255/8) and is divided by 255 for
		// the 0–1 slider. For example, step 3 is stored as 95, which reads back as about 0.373
		// rather than 0.375. Only BGMVolume is restored here, not JingleVolume.
		SingletonMonoBehaviour<SoundMng>.instance.BGMVolume = SingletonMonoBehaviour<dbUser>.instance.userWorks.Get(eWORKID.CONFIG_VOLUME_BGM) / 255.0f;
		m_sliderBGM.uiSlider.value = SingletonMonoBehaviour<SoundMng>.instance.BGMVolume;
	}

	private void OnTouchBGM( GameObject obj)
	{
		// Objects whose name is empty or not an integer are ignored, so only the step targets move
		// the slider.
		if( obj == null ) return;
		if( obj.name.Length <= 0 ) return;
		int step = 0;
		if(!int.TryParse(obj.name, out step)) return;
		SetSliderBGM( step );
	}

	private void ReleaceIconBGM( GameObject obj)
	{
		// Rounds the dragged value to the nearest of nine steps 0.125 apart. Step i-1 is chosen at
		// the first threshold 0.125i − 0.0625 that the value falls below. For example, 0.3 is
		// above 0.0625 and 0.1875 but below 0.3125, giving step 2 (0.25). Values of 0.9375 and up
		// keep the default step 8.
		int step = 8;
		for( int i = 1; i < 9; ++i)
		{
			if( m_sliderBGM.uiSlider.value < 0.125f * i - 0.0625f)
			{
				step = i - 1;
				break;
			}
		}
		SetSliderBGM( step );
		// The confirmation sound plays on thumb release only; step taps go straight to
		// SetSliderBGM without it.
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "seCOMMAND");
	}

	private void SetSliderBGM( int step)
	{
		// Drives BGM and jingle volume from the same value and stores step*255/8 with integer
		// division: step 8 gives 255, step 4 gives 127 and step 1 gives 31.
		m_sliderBGM.uiSlider.value = 0.125f * step;
		SingletonMonoBehaviour<SoundMng>.instance.BGMVolume = m_sliderBGM.uiSlider.value;
		SingletonMonoBehaviour<SoundMng>.instance.JingleVolume = m_sliderBGM.uiSlider.value;
		SingletonMonoBehaviour<dbUser>.instance.userWorks.Set(eWORKID.CONFIG_VOLUME_BGM, step * 255 / 8);
	}
	#endregion BGMスライダー

	#region SEスライダー
	/// <summary>
	/// Same nine-step targets, rounding and 0–255 storage as the BGM slider; this one differs in
	/// its title and list area, and it sets only SEVolume.
	/// </summary>
	private void InitSliderSE()
	{
		SetLabelMsg( m_sliderSE.title, "SYS_MENU_SET_0102");

		m_sliderSE.uiSlider = m_sliderSE.offset.AddComponent<UISlider>();
		m_sliderSE.uiSlider.foregroundWidget = FindComponent<UIWidget>( m_sliderSE.offset.transform, "Slider_Frame/Slider_Gauge" );
		m_sliderSE.uiSlider.backgroundWidget = FindComponent<UIWidget>( m_sliderSE.offset.transform, "Slider_Frame/Slider_Back" );
		m_sliderSE.uiSlider.thumb = m_sliderSE.offset.transform.Find( "Slider_icon");
		m_sliderSE.uiSlider.numberOfSteps = 20;
		euiButton.AddTouchEvent(m_sliderSE.uiSlider.thumb, EarthUIButton.Trigger.OnRelease, ReleaceIconSE );
		for( int i = 0; i < 9; ++i)
		{
			GameObject stepButton = new GameObject( ""+i);
			m_sliderSE.btn.Add( stepButton);
			uiUtil.SetParent( stepButton, m_sliderSE.offset);
			stepButton.transform.localPosition = new Vector3( -208 + 50 * i, 0);
			BoxCollider col = stepButton.AddComponent<BoxCollider>();
			col.size = new Vector3( 50, 60);
			stepButton.AddComponent<EarthUIButton>().touchScale = EarthUIButton.TouchScaleFactor;
			UIWidget w = stepButton.AddComponent<UIWidget>();
			w.depth = 5;
			euiButton.AddTouchEvent( stepButton, EarthUIButton.Trigger.OnPress, OnTouchSE );
		}
		Bounds area = new Bounds(new Vector3(0, 4 ), new Vector3( 450, 150));
		uiUtil.SetActive(m_sliderSE.offset, true);
		m_euiList.Add(m_sliderSE.offset, area, 0);
	}

	private void UpdateSliderSE()
	{
		SingletonMonoBehaviour<SoundMng>.instance.SEVolume = SingletonMonoBehaviour<dbUser>.instance.userWorks.Get(eWORKID.CONFIG_VOLUME_SE) / 255.0f;
		m_sliderSE.uiSlider.value = SingletonMonoBehaviour<SoundMng>.instance.SEVolume;
	}

	private void OnTouchSE( GameObject obj)
	{
		if( obj == null ) return;
		if( obj.name.Length <= 0 ) return;
		int step = 0;
		if(!int.TryParse(obj.name, out step)) return;
		SetSliderSE( step );
	}

	private void ReleaceIconSE( GameObject obj)
	{
		int step = 8;
		for( int i = 1; i < 9; ++i)
		{
			if( m_sliderSE.uiSlider.value < 0.125f * i - 0.0625f)
			{
				step = i - 1;
				break;
			}
		}
		SetSliderSE( step );
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "seCOMMAND");
	}

	private void SetSliderSE( int step)
	{
		m_sliderSE.uiSlider.value = 0.125f * step;
		SingletonMonoBehaviour<SoundMng>.instance.SEVolume = m_sliderSE.uiSlider.value;
		SingletonMonoBehaviour<dbUser>.instance.userWorks.Set(eWORKID.CONFIG_VOLUME_SE, step * 255 / 8);
	}
	#endregion SEスライダー

	#region グラフィックスライダー
	private void InitSliderGRA()
	{
		// Three-level variant: the UISlider has 3 steps, and there are three tap targets named "0"
		// to "2". The middle one is 120 wide and centred at x = -8 (−208 + 200). The outer ones
		// are 156 wide and centred at x = -148 and x = 128.
		SetLabelMsg( m_sliderGRA.title, "SYS_MENU_SET_0201");

		m_sliderGRA.uiSlider = m_sliderGRA.offset.AddComponent<UISlider>();
		m_sliderGRA.uiSlider.foregroundWidget = FindComponent<UIWidget>( m_sliderGRA.offset.transform, "Slider_Frame/Slider_Gauge" );
		m_sliderGRA.uiSlider.backgroundWidget = FindComponent<UIWidget>( m_sliderGRA.offset.transform, "Slider_Frame/Slider_Back" );
		m_sliderGRA.uiSlider.thumb = m_sliderGRA.offset.transform.Find( "Slider_icon");
		m_sliderGRA.uiSlider.numberOfSteps = 3;
		euiButton.AddTouchEvent(m_sliderGRA.uiSlider.thumb, EarthUIButton.Trigger.OnRelease, ReleaceIconGRA );
		for( int i = 0; i < 3; ++i)
		{
			GameObject levelButton = new GameObject( ""+ i);
			m_sliderGRA.btn.Add( levelButton);
			uiUtil.SetParent( levelButton, m_sliderGRA.offset);
			BoxCollider col = levelButton.AddComponent<BoxCollider>();
			if( i == 1 )
			{
				col.size = new Vector3( 120, 60);
				levelButton.transform.localPosition = new Vector3( -208 + 200 * i, 0);
			}
			else
			{
				col.size = new Vector3( 156, 60);
				if( i < 1 ) levelButton.transform.localPosition = new Vector3( -148, 0);
				else        levelButton.transform.localPosition = new Vector3( 128, 0);
			}
			levelButton.AddComponent<EarthUIButton>().touchScale = EarthUIButton.TouchScaleFactor;
			UIWidget w = levelButton.AddComponent<UIWidget>();
			w.depth = 5;
			euiButton.AddTouchEvent( levelButton, EarthUIButton.Trigger.OnPress, OnTouchGRA );
		}
		Bounds area = new Bounds(new Vector3(0, 50 ), new Vector3( 450, 186));
		uiUtil.SetActive(m_sliderGRA.offset, true);
		m_euiList.Add(m_sliderGRA.offset, area, 0);

		// Level saved before any change in this session; CloseUpdateGraphicConfig applies the
		// level only if it differs from this one.
		oldGraphic = SingletonMonoBehaviour<dbUser>.instance.userWorks.Get(eWORKID.CONFIG_GRAPHICS_LEVEL);
	}

	private void UpdateSliderGRA()
	{
		// The level 0–2 is stored as-is and maps to slider values 0, 0.5 and 1.
		m_sliderGRA.uiSlider.value = 0.5f * SingletonMonoBehaviour<dbUser>.instance.userWorks.Get(eWORKID.CONFIG_GRAPHICS_LEVEL);
	}

	private void OnTouchGRA( GameObject obj)
	{
		if( obj == null ) return;
		if( obj.name.Length <= 0 ) return;
		int level = 0;
		if(!int.TryParse(obj.name, out level)) return;
		SetSliderGRA( level );
	}

	private void ReleaceIconGRA( GameObject obj)
	{
		// Thresholds 0.25 and 0.75 split the slider into three levels. For example, 0.6 is not
		// below 0.25 but is below 0.75, giving level 1. Values of 0.75 and above keep level 2.
		int level = 2;
		for( int i = 1; i < 3; ++i)
		{
			if( m_sliderGRA.uiSlider.value < 0.5f * i - 0.25f)
			{
				level = i - 1;
				break;
			}
		}
		SetSliderGRA( level );
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "seCOMMAND");
	}

	private void SetSliderGRA( int level)
	{
		m_sliderGRA.uiSlider.value = 0.5f * level;
		// Only the saved level changes here; the graphics change itself waits for
		// CloseUpdateGraphicConfig during FinalizeScene.
		SingletonMonoBehaviour<dbUser>.instance.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, level);
	}
	#endregion グラフィックスライダー

	#region 通知情報
	private void InitPushInfo()
	{
		// Rows 0 (stamina) and 1 come from the layout. Row 2 is built below by cloning row 0's
		// message and both buttons and placing the clones lower (y -152 and -160). They are
		// appended so that all three lists share index 2, and each on/off pair toggles one user
		// flag.
		uiUtil.SetLabelMsg( m_setBtn.title, "SYS_MENU_SET_0401");
		m_setBtn.back.SetDimensions(920, 486);

		// スタミナ
		uiUtil.SetLabelMsg( m_setBtn.btnMsg[ 0], "SYS_MENU_SET_0404");
		uiUtil.SetLabelMsg( m_setBtn.btnOn[ 0].label, "SYS_MENU_SET_0402");
		uiUtil.SetLabelMsg( m_setBtn.btnOff[0].label, "SYS_MENU_SET_0403");
		euiButton.AddTouchEvent( m_setBtn.btnOn[ 0].btn, OnTouchPushInfoStamina1);
		euiButton.AddTouchEvent( m_setBtn.btnOff[0].btn, OnTouchPushInfoStamina2);
		
		// キラキラ
		uiUtil.SetLabelMsg( m_setBtn.btnMsg[ 1], "SYS_MENU_SET_0408");
		uiUtil.SetLabelMsg( m_setBtn.btnOn[ 1].label, "SYS_MENU_SET_0402");
		uiUtil.SetLabelMsg( m_setBtn.btnOff[1].label, "SYS_MENU_SET_0403");
		euiButton.AddTouchEvent( m_setBtn.btnOn[ 1].btn, OnTouchPushInfoKiraKira1);
		euiButton.AddTouchEvent( m_setBtn.btnOff[1].btn, OnTouchPushInfoKiraKira2);

		GameObject clone = Instantiate( m_setBtn.btnMsg[0].gameObject) as GameObject;
		uiUtil.SetParent( clone, m_setBtn.offset);
		m_setBtn.btnMsg.Add( FindComponent<EarthUILabel>( clone.transform, null ));
		clone.transform.localPosition = new Vector3( -144, -152 );

		clone = Instantiate( m_setBtn.btnOn[0].offset) as GameObject;
		uiUtil.SetParent( clone, m_setBtn.offset);
		euiMenu.BTN btn = new euiMenu.BTN();
		btn.offset = clone;
		btn.btn = clone;
		btn.spr = FindComponent<EarthUISprite>( clone.transform, null);
		btn.label = FindComponent<EarthUILabel>( clone.transform, "Label");
		m_setBtn.btnOn.Add( btn );
		clone.transform.localPosition = new Vector3( 10, -160 );

		clone = Instantiate( m_setBtn.btnOff[0].offset) as GameObject;
		uiUtil.SetParent( clone, m_setBtn.offset);
		euiMenu.BTN btnOff = new euiMenu.BTN();
		btnOff.offset = clone;
		btnOff.btn = clone;
		btnOff.spr = FindComponent<EarthUISprite>( clone.transform, null);
		btnOff.label = FindComponent<EarthUILabel>( clone.transform, "Label");
		m_setBtn.btnOff.Add( btnOff );
		clone.transform.localPosition = new Vector3( 148, -160 );

		uiUtil.SetLabelMsg( m_setBtn.btnMsg[ 2], "SYS_MENU_SET_0406");
		uiUtil.SetLabelMsg( m_setBtn.btnOn[ 2].label, "SYS_MENU_SET_0402");
		uiUtil.SetLabelMsg( m_setBtn.btnOff[2].label, "SYS_MENU_SET_0403");
		euiButton.AddTouchEvent( m_setBtn.btnOn[ 2].btn, OnTouchPushInfoBaseItem1);
		euiButton.AddTouchEvent( m_setBtn.btnOff[2].btn, OnTouchPushInfoBaseItem2);

		// Draws the saved states before the row is added to the list.
		UpdatePushInfo();

		Bounds area = new Bounds(new Vector3(0, -60 ), new Vector3( 450, 350));
		m_euiList.Add(m_setBtn.offset, area, 0);
	}

	private void UpdatePushInfo()
	{
		// Row index to flag: 0 is CONFIG_PUSH_STAMINA, 1 is CONFIG_PUSH_KIRAKIRA and 2 is
		// CONFIG_PUSH_PRODUCT.
		uiUtil.SetActive(m_setBtn.offset, true);
		UpdatePushInfoBtn( 0, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_STAMINA));
		UpdatePushInfoBtn( 1, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_KIRAKIRA));
		UpdatePushInfoBtn( 2, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_PRODUCT));
	}

	private void UpdatePushInfoBtn( int num, bool on)
	{
		// The selected side is drawn LightGreen and the other side Gray, so only one button of the
		// pair looks chosen.
		if( on )
		{
			euiButton.SetSprite( m_setBtn.btnOn[num].spr, euiButton.eType.LightGreen, true );
			euiButton.SetLabel( m_setBtn.btnOn[num].label, euiButton.eType.LightGreen, true );
			euiButton.SetSprite( m_setBtn.btnOff[num].spr, euiButton.eType.Gray, false );
			euiButton.SetLabel( m_setBtn.btnOff[num].label, euiButton.eType.Gray, false );
		}
		else
		{
			euiButton.SetSprite( m_setBtn.btnOn[num].spr, euiButton.eType.Gray, false );
			euiButton.SetLabel( m_setBtn.btnOn[num].label, euiButton.eType.Gray, false );
			euiButton.SetSprite( m_setBtn.btnOff[num].spr, euiButton.eType.LightGreen, true );
			euiButton.SetLabel( m_setBtn.btnOff[num].label, euiButton.eType.LightGreen, true );
		}
	}

	private void OnTouchPushInfoStamina1( GameObject obj)
	{
		// Returns early when the flag already has the requested value, so tapping the highlighted
		// button does nothing. All six toggle handlers below follow this pattern for their own
		// flag and row.
		if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_STAMINA) ) return;
		SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(eFLAGID.CONFIG_PUSH_STAMINA, true);
		UpdatePushInfoBtn( 0, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_STAMINA));
	}

	private void OnTouchPushInfoStamina2( GameObject obj)
	{
		if( !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_STAMINA) ) return;
		SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(eFLAGID.CONFIG_PUSH_STAMINA, false);
		UpdatePushInfoBtn( 0, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_STAMINA));
	}

	private void OnTouchPushInfoKiraKira1( GameObject obj)
	{
		if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_KIRAKIRA) ) return;
		SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(eFLAGID.CONFIG_PUSH_KIRAKIRA, true);
		UpdatePushInfoBtn( 1, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_KIRAKIRA));
	}

	private void OnTouchPushInfoKiraKira2( GameObject obj)
	{
		if( !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_KIRAKIRA) ) return;
		SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(eFLAGID.CONFIG_PUSH_KIRAKIRA, false);
		UpdatePushInfoBtn( 1, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_KIRAKIRA));
	}

	private void OnTouchPushInfoBaseItem1( GameObject obj)
	{
		if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_PRODUCT) ) return;
		SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(eFLAGID.CONFIG_PUSH_PRODUCT, true);
		UpdatePushInfoBtn( 2, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_PRODUCT));
	}

	private void OnTouchPushInfoBaseItem2( GameObject obj)
	{
		if( !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_PRODUCT) ) return;
		SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(eFLAGID.CONFIG_PUSH_PRODUCT, false);
		UpdatePushInfoBtn( 2, SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_PRODUCT));
	}
	#endregion 通知情報

	#region Google Play
	// Google Play情報初期化
	private void InitGooglePlay()
	{
		// Turns the cloned row into a single sign-in / sign-out pair. The index 0 buttons are
		// relabelled, moved to x = -120 and x = 100 and enlarged, and every other button and
		// message is destroyed.
		if( m_setBtnGoogle == null ) return;
		uiUtil.SetLabelMsg( m_setBtnGoogle.title, "SYS_MENU_SET_0301");
		m_setBtnGoogle.back.SetDimensions(920, 160);

		uiUtil.SetLabelMsg( m_setBtnGoogle.btnOn[ 0].label, "SYS_MENU_SET_0302");
		uiUtil.SetLabelMsg( m_setBtnGoogle.btnOff[0].label, "SYS_MENU_SET_0303");
		euiButton.AddTouchEvent( m_setBtnGoogle.btnOn[ 0].btn, OnTouchGooglePlay1);
		euiButton.AddTouchEvent( m_setBtnGoogle.btnOff[0].btn, OnTouchGooglePlay2);

		// 位置変更
		m_setBtnGoogle.btnOn[ 0].offset.transform.localPosition = new Vector3( -120, 0);
		m_setBtnGoogle.btnOff[0].offset.transform.localPosition = new Vector3(  100, 0);
		FindComponent<BoxCollider>( m_setBtnGoogle.btnOn[ 0].offset.transform ,null).size = new Vector3( 320, 120);
		FindComponent<BoxCollider>( m_setBtnGoogle.btnOff[0].offset.transform ,null).size = new Vector3( 320, 120);
		m_setBtnGoogle.btnOn[ 0].spr.SetDimensions( 360, 148);
		m_setBtnGoogle.btnOff[0].spr.SetDimensions( 360, 148);
		m_setBtnGoogle.btnOn[ 0].label.SetDimensions( 160, 24);
		m_setBtnGoogle.btnOff[0].label.SetDimensions( 160, 24);
		// Runs while isInit is still false, so the flag sync in UpdateGooglePlay cannot save yet.
		UpdateGooglePlayAll();

		// 不要ボタン削除
		Destroy( m_setBtnGoogle.btnMsg[0].gameObject);
		// btnOn.Count is 2 here, so this pass removes the second message and the index 1 buttons.
		// The destroyed entries stay in the lists, which is why only index 0 is used afterwards.
		for( int i = 1; i < m_setBtnGoogle.btnOn.Count; ++i)
		{
			Destroy( m_setBtnGoogle.btnMsg[i].gameObject);
			Destroy( m_setBtnGoogle.btnOn[i].offset);
			Destroy( m_setBtnGoogle.btnOff[i].offset);
		}

		Bounds area = new Bounds(new Vector3(0, 20 ), new Vector3( 450, 170));
		m_euiList.Add(m_setBtnGoogle.offset, area, 0);
	}
	
	private void UpdateGooglePlayAll()
	{
		if( m_setBtnGoogle == null ) return;
		uiUtil.SetActive(m_setBtnGoogle.offset, true);
		UpdateGooglePlay();
	}

	// Google Play情報更新
	private void UpdateGooglePlay()
	{
		if( m_setBtnGoogle == null ) return;

		// On is highlighted when SocialMng reports a signed-in state, Off otherwise.
		if( SingletonMonoBehaviour<SocialMng>.instance.IsSignIn() )
		{
			euiButton.SetSprite( m_setBtnGoogle.btnOn[ 0].spr, euiButton.eType.LightGreen, true );
			euiButton.SetLabel( m_setBtnGoogle.btnOn[ 0].label, euiButton.eType.LightGreen, true );
			euiButton.SetSprite( m_setBtnGoogle.btnOff[0].spr, euiButton.eType.Gray, false );
			euiButton.SetLabel( m_setBtnGoogle.btnOff[0].label, euiButton.eType.Gray, false );
		}
		else
		{
			euiButton.SetSprite( m_setBtnGoogle.btnOn[ 0].spr, euiButton.eType.Gray, false );
			euiButton.SetLabel( m_setBtnGoogle.btnOn[ 0].label, euiButton.eType.Gray, false );
			euiButton.SetSprite( m_setBtnGoogle.btnOff[0].spr, euiButton.eType.LightGreen, true );
			euiButton.SetLabel( m_setBtnGoogle.btnOff[0].label, euiButton.eType.LightGreen, true );
		}
		// flagを保存しておく、初回以外は保存しておく
		if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.CONFIG_GOOGLEPLAY) != SingletonMonoBehaviour<SocialMng>.instance.IsSignIn())
		{
			// Keeps CONFIG_GOOGLEPLAY equal to the live sign-in state. The immediate save only
			// runs after Init and outside WaitVisible, that is after SignInCB or a sign-out tap.
			// Syncs made during Init or Open are saved later by FinalizeScene.
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(eFLAGID.CONFIG_GOOGLEPLAY, SingletonMonoBehaviour<SocialMng>.instance.IsSignIn());
			if( isInit && m_WaitVisibleCor == null)
				SingletonMonoBehaviour<dbUser>.instance.SaveGeneralText();
		}
	}

	/// <summary>
	/// ログイン
	/// </summary>
	private void OnTouchGooglePlay1( GameObject obj)
	{
		if( m_setBtnGoogle == null ) return;
		// The loading view is started before SignIn so that it covers the whole wait; SignInCB
		// clears DispLoading to end it.
		if( SingletonMonoBehaviour<SocialMng>.instance.IsSignIn() ) return;

		DispLoading = true;
		StartLoadingViewCor();
		SingletonMonoBehaviour<SocialMng>.instance.SignIn(SignInCB);
	}

	private void SignInCB( bool succces)
	{
		// The success argument is not used; the row is redrawn from SocialMng's current state
		// either way.
		UpdateGooglePlay();
		DispLoading = false;
	}
	// ローディング開始
	private void StartLoadingViewCor()
	{
		// A second tap while loading does not start another loading coroutine.
		if( m_LoadingViewCor == null)
		{
			m_LoadingViewCor = LoadingViewCor();
			CoroutineMng.Start( m_LoadingViewCor );
		}
	}
	// ローディングコルーチン
	private IEnumerator LoadingViewCor()
	{
		// ウィンドウ遷移
		float SingInTime = 0.0f;
		// Blocks touches and shows the loading view while DispLoading is set, then keeps it up for
		// at least one second in total. A callback after 0.3 s adds a 0.7 s wait, and one after
		// 1.5 s adds none. One more frame passes before the view is hidden and input comes back.
		SingInTouchEnable( false );
		Earth.LoadingView.Disp( true );
		while( DispLoading )
		{
			SingInTime += Time.deltaTime;
			yield return null;
		}
		if(SingInTime < 1.0f) yield return new WaitForSeconds(1.0f - SingInTime);
		yield return null;
		Earth.LoadingView.DispOff( false );
		SingInTouchEnable(true);
		m_LoadingViewCor = null;
	}

	private void SingInTouchEnable( bool enable )
	{
		// ローディング中はタッチ不可
		m_win.btnBack.btn.collider.enabled = enable;
		// Disables the back button and both Google buttons, so the window cannot close or start a
		// second sign-in while loading; back is also tinted gray. This is reached only through
		// OnTouchGooglePlay1, which has already checked m_setBtnGoogle.
		m_setBtnGoogle.btnOn[ 0].btn.collider.enabled = enable;
		m_setBtnGoogle.btnOff[0].btn.collider.enabled = enable;
		m_win.btnBack.spr.color = enable ? Color.white : Color.gray;
		m_win.btnBack.label.color = enable ? Color.white : Color.gray;
	}

	/// <summary>
	/// ログアウト
	/// </summary>
	private void OnTouchGooglePlay2( GameObject obj)
	{
		if( m_setBtnGoogle == null ) return;
		if( !SingletonMonoBehaviour<SocialMng>.instance.IsSignIn() ) return;
		// Sign-out is handled as immediate: the row is redrawn right after SignOut, with no
		// loading view.
		SingletonMonoBehaviour<SocialMng>.instance.SignOut();
		UpdateGooglePlay();
	}
	#endregion Google Play

	private void CloseUpdateGraphicConfig()
	{
		// Called from FinalizeScene. GraphicsUtil applies the level only when it differs from
		// oldGraphic, so closing without a change skips the reapply.
		int l = SingletonMonoBehaviour<dbUser>.instance.userWorks.Get(eWORKID.CONFIG_GRAPHICS_LEVEL);
		if( oldGraphic == l ) return;
		GraphicsUtil.ChangeGraphicsLevel( l );
	}

#region SetParts定義
	/// <summary>
	/// Parts of one toggle row group. btnMsg, btnOn and btnOff are parallel lists indexed by row,
	/// so row i uses btnMsg[i], btnOn[i] and btnOff[i].
	/// </summary>
	private class SETBTN {
		public GameObject offset;
		public EarthUISprite back;
		public EarthUILabel title;
		public List< EarthUILabel > btnMsg = new List<EarthUILabel>();
		public List< euiMenu.BTN > btnOn = new List<euiMenu.BTN>();
		public List< euiMenu.BTN > btnOff = new List<euiMenu.BTN>();
	}
	/// <summary>
	/// Parts of one slider; btn holds the tap targets created by the Init methods, each named by
	/// its step or level index.
	/// </summary>
	private class SETSLIDER {
		public GameObject offset;
		public EarthUILabel title;
		public EarthUILabel msg;
		public EarthUILabel msgMin;
		public EarthUILabel msgMax;
		public UISlider uiSlider;
		public List<GameObject> btn = new List<GameObject>();
	}
#endregion
}
