/*
 * Runs the character-creation window's step panels. SceneMain loads the window prefab, and Init
 * then looks up each panel's animator, buttons and labels by path and wires touch handlers that
 * write choices into the parent's per-avatar descriptors. The parent's m_step and m_stepOld decide
 * which panel opens or closes. SetVisible and StartChangeFlow each start one coroutine that waits
 * for isInit, and on parts steps for the icon sprites, before calling Open or Close. All five
 * parts steps share the PARTS_HAIR panel, whose eight buttons are reskinned per step. Open copies
 * m_step into m_stepOld so the next change can work out its animation direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// キャラクター作成画面ウィンドウ
/// </summary>
public class euiCharaMakeWindow : euiScene
{
	/// <summary>
	/// Owning scene that holds the step state, the avatar descriptors and the shared touch
	/// handlers. It is dereferenced at the start of SceneMain, so it must be assigned before the
	/// scene runs.
	/// </summary>
	public euiCharaMake m_parent = null;

	/// <summary>
	/// Companion avatar panel. WaitChangeFlow raises its priority and waits on its isInit before
	/// the CHARA step opens, and turns it off on some closes.
	/// </summary>
	public euiCharaMakeAvatarBack m_avaBack;
	//人数判定(rootにしておかないとクラス分けが厄介になる）
	public int m_avaNum = 0;

	/// <summary>
	/// Load priority for the window prefab. SceneMain watches it while loading. WaitVisible and
	/// WaitChangeFlow set it to 10, which SceneMain passes to ChangeLoadPriority on its next frame.
	/// </summary>
	public int m_pri = 60;

	/// <summary>
	/// Window prefab handle. SceneMain creates it, Init instantiates it under this transform, and
	/// FinalizeScene unloads it.
	/// </summary>
	nguiObject m_win;

	/// <summary>
	/// Handles for one step panel. anim is the panel root that plays the open/close clips. anim2 is
	/// set only on the parts panel and plays the button-layout clips. cursor and check are moved by
	/// re-parenting them under the chosen button. How the label slots are used differs per panel.
	/// </summary>
	private class SELECT
	{
		public EarthUIAnimator anim = null;
		public EarthUIAnimator anim2 = null;

		public BUTTON decBtn = null;
		public List<BUTTON> btn = new List<BUTTON>();
		public EarthUIAnimator cursor = null;
		public EarthUIAnimator check = null;

		public EarthUILabel	label = null;
		public EarthUILabel label2 = null;
		public EarthUILabel label3 = null;

		public bool isSelect = false;
		public int  slectNum = 0;
	}
	/// <summary>
	/// Keyed by step, with entries only for SEX, LOOKS, PARTS_HAIR, CHECK and CHARA. Every parts
	/// step looks up PARTS_HAIR. Indexing with any other step, such as NAME, throws
	/// KeyNotFoundException, which is why Open and Close route NAME elsewhere.
	/// </summary>
	Dictionary<euiCharaMake.STEP, SELECT> m_select = new Dictionary<euiCharaMake.STEP, SELECT>();

	/// <summary>
	/// Footer bar. btn[0] is the back button and btn[1] the next button, in the order InitFotter
	/// adds them. SetDispFotterBtn indexes them by that order.
	/// </summary>
	SELECT m_fotter = new SELECT();

	public List<string> m_loadSprites = new List<string>();

	/// <summary>
	/// One button's handles. obj receives touch events and is the re-parent target for the cursor
	/// and check mark. spr is reskinned by SetBtnSprite, and label gets its text from a message
	/// key.
	/// </summary>
	class BUTTON
	{
		public GameObject	obj = null;
		public EarthUISprite	spr = null;
		public EarthUILabel	label = null;
		public string pic;
		public string msg;
	}

	/// <summary>
	/// Both coroutines are stopped first so neither can reach m_win after it is unloaded. The
	/// scene's own GameObject is destroyed last.
	/// </summary>
	protected override void FinalizeScene()
	{
		//停止
		StopVisible();
		StopChangeFlow();
	
		UnloadObject(ref m_win);
		m_win = null;

		UnityEngine.Object.Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Parents this scene under the parent and requests the prefab once, reusing m_win if it
	/// already exists. It then polls isLoaded every frame and runs Init once loading finishes.
	/// isInit is the gate that WaitVisible, WaitChangeFlow and SetCursorPosition wait on.
	/// </summary>
	protected override IEnumerator SceneMain ()
	{
		// Cleared so the coroutines and SetCursorPosition hold off until Init has filled m_select.
		isInit = false;

		int pri = m_pri;

		uiUtil.SetParent(gameObject, m_parent.gameObject);

		if (m_win == null) 
		{
			m_win = LoadObject("CharaMake_Win");
		}

		while(!m_win.isLoaded)
		{
			// The priority is re-applied only when m_pri has changed since the last frame, for
			// example from 60 to 10 once WaitVisible starts.
			if(pri != m_pri && m_win != null)
			{
				pri = m_pri;
				euiLayoutBase.ChangeLoadPriority(m_win, pri);
			}

			yield return null;
		}

		// Init must run only after the load completes, because every lookup in it walks m_win's
		// transform.
		Init();

		//コライダーオフに
		SetEnabledColliders(false);
		
		// From here on, the waiting coroutines may call Open or Close.
		isInit = true;

		yield break;
	}

	/// <summary>
	/// The window is instantiated hidden. Every m_select entry must exist before any handler runs,
	/// because TouchSexBtn also indexes the LOOKS entry. SetFullScreenSize runs last, after the
	/// children it adjusts exist.
	/// </summary>
	private void Init()
	{
		m_win.Instantiate(this.m_transform);
		uiUtil.SetActive(m_win.gameObject, false);

		InitSelect1();
		InitSelect2();
		InitSelect3();
		InitSelect6();
		InitSelect7();
		InitFotter();

		SetFullScreenSize();
	}

	/// <summary>
	/// Sex panel. btn[0] is male and btn[1] is female. TouchSexBtn and SetCursorPosition rely on
	/// that index being the stored sex value minus one. The decide button advances through the
	/// parent's TouchNext.
	/// </summary>
	private void InitSelect1()
	{
		SELECT select = new SELECT();
		m_select.Add(euiCharaMake.STEP.SEX, select);

		select.anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select1");
		select.cursor = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select1/Man_Btn/Select_Cursor");
		select.check = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select1/Man_Btn/Check_Mark");

		select.decBtn = new BUTTON();
		select.decBtn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select1/Decide_Btn");
		select.decBtn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select1/Decide_Btn");
		select.decBtn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select1/Decide_Btn/Decide Label");

		euiButton.AddTouchEvent(select.decBtn.obj, EarthUIButton.Trigger.OnClick, m_parent.TouchNext);

		SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_001");
		uiUtil.SetLabelMsg(select.decBtn.label, "SYS_CHARAMAKE_010");

		//男性ボタン
		{
			BUTTON btn = new BUTTON();
			btn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select1/Man_Btn");
			btn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select1/Man_Btn");
			btn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select1/Man_Btn/Btn Label");
			select.btn.Add(btn);

			euiButton.AddTouchEvent(btn.obj, EarthUIButton.Trigger.OnClick, TouchSexBtn0);
			uiUtil.SetLabelMsg(btn.label, "SYS_MALE");
		}

		//女性ボタン
		{
			BUTTON btn = new BUTTON();
			btn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select1/Woman_Btn");
			btn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select1/Woman_Btn");
			btn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select1/Woman_Btn/Btn Label");
			select.btn.Add(btn);

			euiButton.AddTouchEvent(btn.obj, EarthUIButton.Trigger.OnClick, TouchSexBtn1);
			uiUtil.SetLabelMsg(btn.label, "SYS_FEMALE");
		}

		// The open1–3 and close1–3 clips match the "open"+move and "close"+move names built in
		// Open and Close, where move is 1, 2 or 3. The end of each clip calls the parent's
		// OnEndWindowAnim.
		uiUtil.InitAnim(select.anim.transform, new string[]{"idle_out", "open1", "open2", "open3", "close1", "close2", "close3"});
		uiUtil.RegisterAnimCallBack(select.anim.transform, m_parent.OnEndWindowAnim);
	}

	/// <summary>
	/// Looks panel. The cursor's local offset is nudged once here; after that it only moves between
	/// buttons by re-parenting.
	/// </summary>
	private void InitSelect2()
	{
		SELECT select = new SELECT();
		m_select.Add(euiCharaMake.STEP.LOOKS, select);

		select.anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select2");
		select.cursor = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select2/Looks_Btn1/Select_Cursor");
		select.cursor.transform.localPosition = new Vector3(-1, -2);
		select.check = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select2/Looks_Btn1/Check_Mark");

		select.decBtn = new BUTTON();
		select.decBtn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select2/Decide_Btn");
		select.decBtn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select2/Decide_Btn");
		select.decBtn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select2/Decide_Btn/Decide Label");

		euiButton.AddTouchEvent(select.decBtn.obj, EarthUIButton.Trigger.OnClick, m_parent.TouchNext);

		SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_002");
		uiUtil.SetLabelMsg(select.decBtn.label, "SYS_CHARAMAKE_010");

		// Builds Looks_Btn1 and Looks_Btn2 into btn[0] and btn[1]. Their sprite is the Btn_Looks
		// child rather than the button object itself.
		for(int i = 1; i <= 2; i++)
		{
			BUTTON btn = new BUTTON();
			btn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select2/Looks_Btn" + i);
			btn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select2/Looks_Btn" + i + "/Btn_Looks");
			btn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select2/Looks_Btn" + i + "/Btn Label");
			select.btn.Add(btn);
		}

		uiUtil.InitAnim(select.anim.transform, new string[]{"idle_out", "open1", "open2", "open3", "close1", "close2", "close3"});
		uiUtil.RegisterAnimCallBack(select.anim.transform, m_parent.OnEndWindowAnim);

		// btn[0] keeps the default, randomised looks on this step. btn[1] moves the flow on into
		// the parts steps.
		euiButton.AddTouchEvent(select.btn[0].obj, EarthUIButton.Trigger.OnClick, TouchLooksDefault);
		uiUtil.SetLabelMsg(select.btn[0].label, "SYS_CHARAMAKE_021");
		euiButton.AddTouchEvent(select.btn[1].obj, EarthUIButton.Trigger.OnClick, TouchLooksNext);
		uiUtil.SetLabelMsg(select.btn[1].label, "SYS_CHARAMAKE_022");
	}

	/// <summary>
	/// One panel shared by all five parts steps. Btn1 to Btn8 become btn[0] to btn[7] and have no
	/// labels. The explanation label is filled by SetPartsEXLabel.
	/// </summary>
	private void InitSelect3()
	{
		SELECT select = new SELECT();
		m_select.Add(euiCharaMake.STEP.PARTS_HAIR, select);

		select.anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select3");

		//説明文ラベル
		select.label	= euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select3/Select_Btn/Ex Label");

		select.cursor = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select3/Select_Btn/Btn1/Select_Cursor");
		select.check = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select3/Select_Btn/Btn1/Check_Mark");
		select.anim2 = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select3/Select_Btn");

		for(int i = 1; i <= 8; i++)
		{
			BUTTON btn = new BUTTON();
			btn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select3/Select_Btn/Btn" + i);
			btn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select3/Select_Btn/Btn" + i);
			select.btn.Add(btn);
		}

		uiUtil.InitAnim(select.anim.transform, new string[]{"idle_out", "open1", "open2", "open3", "close1", "close2", "close3"});
		// The button-layout clips are chosen in Open as "btn"+GetButtonNum(step), which gives btn8
		// or btn4.
		uiUtil.InitAnim(select.anim2.transform, new string[]{"btn8", "btn4", "btn5"});
		uiUtil.RegisterAnimCallBack(select.anim.transform, m_parent.OnEndWindowAnim);

		// Each wrapper passes its fixed 0-based index to TouchPartsBtn, which stores that index as
		// the chosen value.
		euiButton.AddTouchEvent(select.btn[0].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn0);
		euiButton.AddTouchEvent(select.btn[1].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn1);
		euiButton.AddTouchEvent(select.btn[2].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn2);
		euiButton.AddTouchEvent(select.btn[3].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn3);
		euiButton.AddTouchEvent(select.btn[4].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn4);
		euiButton.AddTouchEvent(select.btn[5].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn5);
		euiButton.AddTouchEvent(select.btn[6].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn6);
		euiButton.AddTouchEvent(select.btn[7].obj, EarthUIButton.Trigger.OnClick, TouchPartsBtn7);

		// Starts requesting every parts icon as soon as the panel exists, so later steps rarely
		// wait in IsLoadedSprite.
		LoadBtnSprite();
	}

	/// <summary>
	/// Confirmation panel. The three SetUp labels form heading, colon and value columns, which
	/// SetCheckWindowMsg fills. Its decide button goes to TouchCheck rather than straight to
	/// TouchNext.
	/// </summary>
	private void InitSelect6()
	{
		SELECT select = new SELECT();
		m_select.Add(euiCharaMake.STEP.CHECK, select);

		select.anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select6");

		select.decBtn = new BUTTON();
		select.decBtn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select6/Decide_Btn");
		select.decBtn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select6/Decide_Btn");
		select.decBtn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select6/Decide_Btn/Decide Label");

		select.label	= euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select6/SetUp/Head_Label");
		select.label2	= euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select6/SetUp/Colon_Label");
		select.label3	= euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select6/SetUp/SetUp_Label");

		uiUtil.InitAnim(select.anim.transform, new string[]{"idle_out", "open1", "open2", "open3", "close1", "close2", "close3"});
		uiUtil.RegisterAnimCallBack(select.anim.transform, m_parent.OnEndWindowAnim);
		euiButton.AddTouchEvent(select.decBtn.obj, EarthUIButton.Trigger.OnClick, TouchCheck);

		SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_023");
		uiUtil.SetLabelMsg(select.decBtn.label, "SYS_CHARAMAKE_010");
	}

	/// <summary>
	/// Character panel. SetCharaWindow decides whether its decide button looks and acts enabled,
	/// and TouchFinal repeats that check on touch.
	/// </summary>
	private void InitSelect7()
	{
		SELECT select = new SELECT();
		m_select.Add(euiCharaMake.STEP.CHARA, select);

		select.anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Select7");

		select.decBtn = new BUTTON();
		select.decBtn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Select7/Decide_Btn");
		select.decBtn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Select7/Decide_Btn");
		select.decBtn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select7/Decide_Btn/Decide Label");

		//ヘッダーラベル
		select.label	= euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Select7/Head_Label");

		uiUtil.InitAnim(select.anim.transform, new string[]{"idle_out", "open1", "open2", "open3", "close1", "close2", "close3"});
		uiUtil.RegisterAnimCallBack(select.anim.transform, m_parent.OnEndWindowAnim);
		euiButton.AddTouchEvent(select.decBtn.obj, EarthUIButton.Trigger.OnClick, TouchFinal);
	}

	/// <summary>
	/// Back is added first and next second, which sets the btn indexes used elsewhere. Only the
	/// back button is registered through SetBackButton and OnClickStopKeyboardOff. Next shares the
	/// parent's TouchNext with the decide buttons.
	/// </summary>
	private void InitFotter()
	{
		m_fotter.anim	= euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/Under_Info");

		{
			BUTTON btn = new BUTTON();
			m_fotter.btn.Add(btn);

			btn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Under_Info/Offset/Button_Back");
			btn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Under_Info/Offset/Button_Back");
			btn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Under_Info/Offset/Button_Back/Back_Label");

			euiButton.AddTouchEvent(btn.obj, EarthUIButton.Trigger.OnClick, m_parent.TouchBack);
			m_parent.OnClickStopKeyboardOff(btn.obj);

			euiButton.SetBackButton(btn.obj);

			uiUtil.SetLabelMsg(btn.label, "SYS_BACK");
		}

		{
			BUTTON btn = new BUTTON();
			m_fotter.btn.Add(btn);

			btn.obj   = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Under_Info/Offset/Next_Btn");
			btn.spr      = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Under_Info/Offset/Next_Btn");
			btn.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Under_Info/Offset/Next_Btn/Next Label");
			
			euiButton.AddTouchEvent(btn.obj, EarthUIButton.Trigger.OnClick, m_parent.TouchNext);

			uiUtil.SetLabelMsg(btn.label, "SYS_NEXT");
		}
	}

	/// <summary>
	/// Drops the window by half the screen height in UI units. For example, ScreenNow.y = 768 and
	/// ScaleMin = 1 give a y of -384.
	/// </summary>
	private void SetFullScreenSize()
	{
		Transform cacheObj	= null;

		m_win.transform.localPosition = new Vector3(0, -(m_parent.ScreenNow.y / 2 / m_parent.ScaleMin));

		cacheObj = m_win.transform.Find("Offset/Under_Info/Offset/Under_Back");
		// Without that child, only the window offset is applied. With it, the bar is stretched
		// relative to 1024 units: a screen 2048 wide at ScaleMin 1 gives an x-scale of 2. The bar
		// is then lowered by 5.
		if (cacheObj != null)
		{
			cacheObj.localScale = new Vector3(m_parent.ScreenNow.x / 1024 / m_parent.ScaleMin, cacheObj.localScale.y);
			cacheObj.localPosition = new Vector3(0, cacheObj.localPosition.y - 5);
		}
	}


	//--------------------------------------------------------------
	//EUIScene共通関数
	//--------------------------------------------------------------

	//--------------------------------------------------
	// シーンがアクティブか？ (シーンの実装によって再作成を待つ必要がある場合はオーバーライド)
	//--------------------------------------------------
	public override bool IsActive()
	{
		// Reports whether the loaded window object is active.
		return uiUtil.IsActive(m_win);
	}
	
	//--------------------------------------------------
	// 表示/非表示設定(シーンの実装によってアニメなどが必要な場合はオーバーライド)
	//--------------------------------------------------
	protected override void SetVisible(bool visible)
	{
		//基底クラスの処理
		if(visible == m_visible) return;
		// Setting the same value again returns early and starts nothing. The new value is stored
		// before StartVisible, so a WaitVisible that is already waiting reads it.
		m_visible = visible;

		// If WaitVisible is already running, it is left running. Because it reads m_visible only
		// after its waits, the last value set wins.
		StartVisible();
	}

	//--------------------------------------------------
	// 表示状態を今の状態にする
	//--------------------------------------------------
	private IEnumerator WaitVisibleCol = null;					//非表示中?
	/// <summary>
	/// Keeps at most one WaitVisible running. The handle is cleared by WaitVisible itself at its
	/// end, or by StopVisible.
	/// </summary>
	private void StartVisible()
	{
		if(WaitVisibleCol == null)
		{
			WaitVisibleCol = WaitVisible();
			CoroutineMng.Start(WaitVisibleCol);
		}
	}

	/// <summary>
	/// Stopping also clears the handle, so the next StartVisible can launch a fresh coroutine.
	/// </summary>
	private void StopVisible()
	{
		if(WaitVisibleCol != null)
		{
			CoroutineMng.Stop(WaitVisibleCol);
			WaitVisibleCol = null;
		}
	}

	/// <summary>
	/// Raises the load priority, re-requests the icons, and waits for Init and for the current
	/// step's icons. It then opens or closes with move 1, the plain clip.
	/// </summary>
	private IEnumerator WaitVisible()
	{
		m_pri = 10;
		LoadBtnSprite();

		while (!isInit) yield return null;
		while (!IsLoadedSprite()) yield return null;

		if(m_visible)	Open();
		else			Close();

		WaitVisibleCol = null;

		yield break;
	}

	/// <summary>
	/// 開くアニメ
	/// </summary>
	private void Open(int move = 1)
	{
		// move selects the clip variant: 1 is plain, 2 comes from an earlier step and 3 from a
		// later one, as WaitChangeFlow computes it. The footer, zoom bar and cursor are refreshed
		// before any panel animates.
		SetDispFotterBtn();

		m_parent.SwitchZoomBar(true);

		SetCursorPosition();

		//フローを見て切り替え
		if(m_parent.saloonMode && m_parent.m_step == euiCharaMake.STEP.CHARA)
		{
			// In saloon mode the CHARA step plays no clip. The window is shown, the CHARA panel
			// root is hidden, and touches are enabled directly.
			if(!m_win.gameObject.activeSelf)	uiUtil.SetActive(m_win, true);
			uiUtil.SetActive(m_select[euiCharaMake.STEP.CHARA].anim.transform, false);

			//コライダーオンに
			SetEnabledColliders(true);

			// No clip plays on this path, so the parent's end-of-animation handler is called here
			// with a null object and "open".
			m_parent.OnEndWindowAnim(null, "open");
		}
		//名前入力は別動作
		else if(m_parent.m_step == euiCharaMake.STEP.NAME)
		{
			m_parent.DispNameWindow(true, move);
		}
		else if(euiCharaMake.STEP.PARTS_HAIR <= m_parent.m_step &&
		        m_parent.m_step <= euiCharaMake.STEP.PARTS_SKIN_COLOR)
		{
			// The shared buttons are reskinned and the explanation set before the clip plays, so
			// the panel opens already showing this step's icons.
			SetBtnSprite();
			m_parent.DispFlowWindow(true);
			SetPartsEXLabel();

			uiUtil.PlayAnim(m_select[euiCharaMake.STEP.PARTS_HAIR].anim.transform, "open" + move);
			// Skin color gives "btn4" and the other parts steps give "btn8", switching the panel
			// between its 4- and 8-button layouts.
			uiUtil.PlayAnim(m_select[euiCharaMake.STEP.PARTS_HAIR].anim2.transform, "btn" + GetButtonNum(m_parent.m_step));
		}
		//どれでもないならウィンドウアニメを再生
		else
		{
			uiUtil.PlayAnim(m_select[m_parent.m_step].anim.transform, "open" + move);
				
			//確認画面
			if(m_parent.m_step == euiCharaMake.STEP.CHECK)
			{
				SetCheckWindowMsg();
			}
		}

		// Hides every panel that does not belong to the current step. The whole parts range counts
		// as one panel, so it stays active while moving between hair and skin color.
		if(m_parent.m_step != euiCharaMake.STEP.SEX)				uiUtil.SetActive(m_select[euiCharaMake.STEP.SEX].anim.transform, false);
		if(m_parent.m_step != euiCharaMake.STEP.LOOKS)				uiUtil.SetActive(m_select[euiCharaMake.STEP.LOOKS].anim.transform, false);
		
		if(m_parent.m_step < euiCharaMake.STEP.PARTS_HAIR ||
		   euiCharaMake.STEP.PARTS_SKIN_COLOR < m_parent.m_step)	uiUtil.SetActive(m_select[euiCharaMake.STEP.PARTS_HAIR].anim.transform, false);
		if(m_parent.m_step != euiCharaMake.STEP.CHECK)				uiUtil.SetActive(m_select[euiCharaMake.STEP.CHECK].anim.transform, false);

		// Recorded so Close knows which panel to close next time, and WaitChangeFlow can compare
		// the old and new steps for direction.
		m_parent.m_stepOld = m_parent.m_step;
	}

	/// <summary>
	/// 閉じるアニメ
	/// </summary>
	private void Close(int move = 1)
	{
		//コライダーオフに
		SetEnabledColliders(false);

		//フローを見て切り替え
		if(m_parent.saloonMode && m_parent.m_stepOld == euiCharaMake.STEP.CHARA)
		{
			// Close branches on m_stepOld, the panel that is showing. Touches were already
			// disabled above. Leaving CHARA in saloon mode ends the scene through the parent
			// instead of animating.
			m_parent.EndSceneReady();
		}
		//名前入力は別動作
		else if(m_parent.m_stepOld == euiCharaMake.STEP.NAME)
		{
			// Name entry is its own window, so the parent hides it using the same move value.
			m_parent.DispNameWindow(false, move);
		}
		else if(euiCharaMake.STEP.PARTS_HAIR <= m_parent.m_stepOld &&
		   		m_parent.m_stepOld <= euiCharaMake.STEP.PARTS_SKIN_COLOR)
		{
			// The flow window is hidden only when the new step leaves the parts range. Going from
			// hair to face keeps it up, because the shared panel reopens.
			uiUtil.PlayAnim(m_select[euiCharaMake.STEP.PARTS_HAIR].anim.transform, "close" + move);

			if(m_parent.m_step < euiCharaMake.STEP.PARTS_HAIR ||
			   euiCharaMake.STEP.PARTS_SKIN_COLOR < m_parent.m_step)	m_parent.DispFlowWindow(false);
		}
		else if(m_parent.m_step >= euiCharaMake.STEP.END)
		{
			// This branch tests the new step, not the old one. Reaching END or later hands off to
			// EndSceneReady instead of playing a close clip.
			m_parent.EndSceneReady();
		}
		//どれでもないならウィンドウアニメを再生
		else
		{
			// m_stepOld must be a key of m_select here, which the branches above ensure for NAME
			// and the parts steps.
			uiUtil.PlayAnim(m_select[m_parent.m_stepOld].anim.transform, "close" + move);
		}

		// The same hiding as in Open, but keyed on the step being closed.
		if( m_parent.m_stepOld != euiCharaMake.STEP.SEX)					uiUtil.SetActive(m_select[euiCharaMake.STEP.SEX].anim.transform, false);
		if( m_parent.m_stepOld != euiCharaMake.STEP.LOOKS)					uiUtil.SetActive(m_select[euiCharaMake.STEP.LOOKS].anim.transform, false);
		if( m_parent.m_stepOld < euiCharaMake.STEP.PARTS_HAIR ||
		   	euiCharaMake.STEP.PARTS_SKIN_COLOR < m_parent.m_stepOld)		uiUtil.SetActive(m_select[euiCharaMake.STEP.PARTS_HAIR].anim.transform, false);
		if( m_parent.m_stepOld != euiCharaMake.STEP.CHECK)				uiUtil.SetActive(m_select[euiCharaMake.STEP.CHECK].anim.transform, false);

		// Only a plain close advances m_stepOld. With move 2 or 3 the old step is kept, so the
		// following WaitChangeFlow(open) computes the same direction and Open plays the matching
		// clip.
		if(move == 1) m_parent.m_stepOld = m_parent.m_step;
	}

	/// <summary>
	/// In saloon mode the footer closes and the character window is hidden outright. Otherwise the
	/// CHARA panel plays close1 alongside the footer's close clip.
	/// </summary>
	public void EndClose()
	{
		if(m_parent.saloonMode)
		{
			uiUtil.PlayAnim(m_fotter.anim.anim.transform, "close");
			CloseCharaWindow();
		}
		else
		{
			uiUtil.PlayAnim(m_select[euiCharaMake.STEP.CHARA].anim.transform, "close1");
			uiUtil.PlayAnim(m_fotter.anim.anim.transform, "close");
		}
	}

	//--------------------------------------------------
	// 表示状態以外をやめて今の状態にする
	//--------------------------------------------------
	public void StartChangeFlow(bool open = false)
	{
		// Any flow coroutine that is still running is stopped first, so the newest request always
		// wins. StartVisible, by contrast, keeps the running one.
		StopChangeFlow();

		if(WaitAnimCol == null)
		{
			WaitAnimCol = WaitChangeFlow(open);
			CoroutineMng.Start(WaitAnimCol);
		}
	}

	void StopChangeFlow()
	{
		if(WaitAnimCol != null)
		{
			CoroutineMng.Stop(WaitAnimCol);
			WaitAnimCol = null;
		}
	}
	
	/// <summary>
	/// Handle for the running WaitChangeFlow. It is cleared by WaitChangeFlow itself or by
	/// StopChangeFlow.
	/// </summary>
	IEnumerator WaitAnimCol = null;

	IEnumerator WaitChangeFlow(bool open = false)
	{
		m_pri = 10;
		LoadBtnSprite();

		while (!isInit) yield return null;

		// Compares the last shown step with the new one. If m_stepOld is lower than m_step the
		// flow went forward and move is 2, giving "open2" or "close2". If higher it is 3. If the
		// steps are equal it stays 1.
		int move = 1;
		if(m_parent.m_stepOld < m_parent.m_step) move = 2;
		else if(m_parent.m_stepOld > m_parent.m_step) move = 3;

		if(open)
		{
			while (!IsLoadedSprite()) yield return null;

			// Before the character step opens, the avatar panel's priority is raised and this
			// waits for it to initialise, because SetCharaWindow writes into it.
			if(m_parent.m_step == euiCharaMake.STEP.CHARA)
			{
				m_avaBack.m_pri = 10;
				while (!m_avaBack.isInit) yield return null;

				SetCharaWindow();
			}

			Open(move);

			if(m_parent.m_step != euiCharaMake.STEP.CHARA)
			{
				// Header index: SEX gives 1, NAME gives 3, any step after NAME gives 4, and
				// everything else gives 2. CHARA is skipped because SetCharaWindow hides the
				// header.
				int headerNum = 2;
				if( m_parent.m_step == euiCharaMake.STEP.SEX)
				{
					headerNum = 1;
				}
				if( m_parent.m_step == euiCharaMake.STEP.NAME)
				{
					headerNum = 3;
				}
				if( m_parent.m_step > euiCharaMake.STEP.NAME)
				{
					headerNum = 4;
				}
				
				m_parent.DispHeaderWindow(true, headerNum);
			}
		}
		else
		{
			// Once the flow reaches END or later, the plain close clip is always used.
			if(m_parent.m_step >= euiCharaMake.STEP.END) move = 1;
			// The avatar panel is turned off only when it is active, the close is not saloon mode
			// leaving CHARA, and the new step is below END.
			if(m_avaBack.IsActive())
			{
				//キャラウィンドウ周り
				if(!(m_parent.saloonMode && m_parent.m_stepOld == euiCharaMake.STEP.CHARA))
				{
					//ワープが来たらこっちをしない(次シーンに繋げるため)
					if(m_parent.m_step < euiCharaMake.STEP.END)
					{
						m_avaBack.DispOff();
					}
				}
			}

			Close(move);
		}

		// Cleared on completion so StartChangeFlow's null check lets the next request start.
		WaitAnimCol = null;

		yield break;
	}

	/// <summary>
	/// Button 0 is stored as sex 1.
	/// </summary>
	public void TouchSexBtn0(GameObject obj)
	{
		TouchSexBtn(0);
	}

	/// <summary>
	/// Button 1 is stored as sex 2.
	/// </summary>
	public void TouchSexBtn1(GameObject obj)
	{
		TouchSexBtn(1);
	}

	/// <summary>
	/// sex is the 0-based button index and is stored as sex+1. Tapping the current choice again
	/// does nothing when dispDialog is true; with false, the same value is re-applied and defaults
	/// reset again. SetDeskDefault runs after every write. In saloon mode, returning to the
	/// starting sex restores the starting avatar. Switching away replaces mismatched equipment when
	/// HadakaCheck reports any and dispDialog is true.
	/// </summary>
	public void TouchSexBtn(int sex, bool dispDialog = true)
	{
		if(m_parent.m_desc[m_avaNum].sex == sex + 1 && dispDialog) return;

		m_parent.m_desc[m_avaNum].sex = sex + 1;
		m_parent.SetDeskDefault(m_avaNum);
		if(m_parent.saloonMode)
		{
			//元に戻した場合は戻す
			if(sex + 1 == m_parent.m_descStart[m_avaNum].sex)
			{
				m_parent.ResetStartAvatar(m_avaNum, true);
			}

			//変更した場合は
			if(sex + 1 != m_parent.m_descStart[m_avaNum].sex)
			{
				//変更して置き換えることになる装備があったら置き換え
				if(m_parent.HadakaCheck(m_avaNum))
				{
					if(dispDialog)
					{
						TouchSexDialogCb(true);
					}
				}
			}
		}

		euiCharaMake.STEP step = euiCharaMake.STEP.SEX;
		uiUtil.SetParent(m_select[step].cursor.transform, m_select[step].btn[sex].obj.transform);
		uiUtil.SetParent(m_select[step].check.transform, m_select[step].btn[sex].obj.transform);

		// Looks defaults were just reset, so the looks cursor and check go back to the first
		// button.
		uiUtil.SetParent(m_select[euiCharaMake.STEP.LOOKS].cursor.transform, m_select[euiCharaMake.STEP.LOOKS].btn[0].obj.transform);
		uiUtil.SetParent(m_select[euiCharaMake.STEP.LOOKS].check.transform, m_select[euiCharaMake.STEP.LOOKS].btn[0].obj.transform);
	}

	/// <summary>
	/// Only acts on yes. For each of the seven equipment slots it reads the starting descriptor's
	/// item. Where EquipSexCheck fails for the newly chosen sex, that slot in the current
	/// descriptor is overwritten with the fixed id shown. Slots that pass are left as the current
	/// descriptor holds them.
	/// </summary>
	private void TouchSexDialogCb(bool yes)
	{
		if(yes)
		{
			//強制的に裸に
			string equip = m_parent.m_descStart[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.HEAD);
			if(!m_parent.EquipSexCheck(m_parent.m_desc[m_avaNum].sex, equip))
				m_parent.m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.HEAD, "ITME9001");

			equip = m_parent.m_descStart[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY);
			if(!m_parent.EquipSexCheck(m_parent.m_desc[m_avaNum].sex, equip))
				m_parent.m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, "ITME9002");

			equip = m_parent.m_descStart[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.ARMS);
			if(!m_parent.EquipSexCheck(m_parent.m_desc[m_avaNum].sex, equip))
				m_parent.m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.ARMS, "ITME9003");

			equip = m_parent.m_descStart[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.HANDS);
			if(!m_parent.EquipSexCheck(m_parent.m_desc[m_avaNum].sex, equip))
				m_parent.m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.HANDS, "ITME9004");

			equip = m_parent.m_descStart[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.WAIST);
			if(!m_parent.EquipSexCheck(m_parent.m_desc[m_avaNum].sex, equip))
				m_parent.m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WAIST, "ITME9005");

			equip = m_parent.m_descStart[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.LEGS);
			if(!m_parent.EquipSexCheck(m_parent.m_desc[m_avaNum].sex, equip))
				m_parent.m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.LEGS, "ITME9006");

			equip = m_parent.m_descStart[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.FEET);
			if(!m_parent.EquipSexCheck(m_parent.m_desc[m_avaNum].sex, equip))
				m_parent.m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.FEET, "ITME9006");
		}
	}


	/// <summary>
	/// Marks this avatar as using defaults and applies them again with the extra SetDeskDefault
	/// arguments. The flow stays on the looks step.
	/// </summary>
	public void TouchLooksDefault(GameObject obj)
	{
		euiCharaMake.STEP step = euiCharaMake.STEP.LOOKS;
		uiUtil.SetParent(m_select[step].cursor.transform, obj.transform);
		uiUtil.SetParent(m_select[step].check.transform, obj.transform);

		m_parent.m_rand[m_avaNum] = true;
		m_parent.SetDeskDefault(m_avaNum, true, -1);
	}

	/// <summary>
	/// Clears the defaults flag and jumps the step straight to PARTS_HAIR. It then runs a
	/// close-only flow from the looks panel.
	/// </summary>
	public void TouchLooksNext(GameObject obj)
	{
		euiCharaMake.STEP step = euiCharaMake.STEP.LOOKS;
		uiUtil.SetParent(m_select[step].cursor.transform, obj.transform);
		uiUtil.SetParent(m_select[step].check.transform, obj.transform);

		m_parent.m_rand[m_avaNum] = false;
		m_parent.m_step = euiCharaMake.STEP.PARTS_HAIR;
		StartChangeFlow();
	}

	public void TouchPartsBtn0(GameObject obj)
	{
		TouchPartsBtn(0);
	}

	public void TouchPartsBtn1(GameObject obj)
	{
		TouchPartsBtn(1);
	}

	public void TouchPartsBtn2(GameObject obj)
	{
		TouchPartsBtn(2);
	}

	public void TouchPartsBtn3(GameObject obj)
	{
		TouchPartsBtn(3);
	}

	public void TouchPartsBtn4(GameObject obj)
	{
		TouchPartsBtn(4);
	}

	public void TouchPartsBtn5(GameObject obj)
	{
		TouchPartsBtn(5);
	}

	public void TouchPartsBtn6(GameObject obj)
	{
		TouchPartsBtn(6);
	}

	public void TouchPartsBtn7(GameObject obj)
	{
		TouchPartsBtn(7);
	}

	/// <summary>
	/// num is a 0-based button index and is stored as the chosen value: on PARTS_FACE, tapping Btn3
	/// (num 2) sets face to 2. The cursor always lives in the shared PARTS_HAIR panel. Outside the
	/// parts steps the cursor still moves but nothing is written.
	/// </summary>
	public void TouchPartsBtn(int num)
	{
		euiCharaMake.STEP step = euiCharaMake.STEP.PARTS_HAIR;
		uiUtil.SetParent(m_select[step].cursor.transform, m_select[step].btn[num].obj.transform);
		uiUtil.SetParent(m_select[step].check.transform, m_select[step].btn[num].obj.transform);
		
		switch(m_parent.m_step)
		{
		case euiCharaMake.STEP.PARTS_HAIR:
			m_parent.m_desc[m_avaNum].hair = num;
			break;
		case euiCharaMake.STEP.PARTS_FACE:
			m_parent.m_desc[m_avaNum].face = num;
			break;
		case euiCharaMake.STEP.PARTS_HAIR_COLOR:
			m_parent.m_desc[m_avaNum].hairColor = num;
			break;
		case euiCharaMake.STEP.PARTS_EYE_COLOR:
			m_parent.m_desc[m_avaNum].eyeColor = num;
			break;
		case euiCharaMake.STEP.PARTS_SKIN_COLOR:
			m_parent.m_desc[m_avaNum].skinColor = num;
			break;
		}
	}
	
	/// <summary>
	/// Marks this avatar as no longer first before advancing, which SetCharaWindow and TouchFinal
	/// later read.
	/// </summary>
	public void TouchCheck(GameObject obj)
	{
		m_parent.m_first[m_avaNum] = false;
		m_parent.CharaDispOff();
		m_parent.TouchNext(obj);
	}

	/// <summary>
	/// Only outside saloon mode, and with onlyCharaNum above -1, is advancing refused while any of
	/// avatars 0 to 2 still has m_first set. For example, {false, true, false} blocks. In saloon
	/// mode, or with onlyCharaNum at -1, it always advances.
	/// </summary>
	public void TouchFinal(GameObject obj)
	{
		bool ok = true;
		if( !m_parent.saloonMode && m_parent.onlyCharaNum > -1)
		{
			for(int setNum = 0; setNum < 3; setNum++)
			{
				if( m_parent.m_first[setNum] == true) 
				{
					ok = false;
					break;
				}
			}
		}

		if(ok) m_parent.TouchNext(obj);
	}

	/// <summary>
	/// ボタンカーソルの場所を決める
	/// </summary>
	public void SetCursorPosition()
	{
		//初期化が終了していなければならない
		if(!isInit) return;

		// Places the cursor from the stored descriptor so that reopening a step shows the earlier
		// choice. For SEX, sex 1 maps to btn[0] and any other value to btn[1]. For LOOKS, m_rand
		// maps to btn[0]. Those two move only the cursor, while parts steps move the check too.
		// Stored parts values index btn directly, so they must stay within 0–7.
		switch(m_parent.m_step)
		{
		case euiCharaMake.STEP.SEX:
			if(m_parent.m_desc[m_avaNum].sex == 1)
			{
				uiUtil.SetParent(m_select[euiCharaMake.STEP.SEX].cursor.transform, m_select[euiCharaMake.STEP.SEX].btn[0].obj.transform);
			}
			else
			{
				uiUtil.SetParent(m_select[euiCharaMake.STEP.SEX].cursor.transform, m_select[euiCharaMake.STEP.SEX].btn[1].obj.transform);
			}
			break;
		case euiCharaMake.STEP.LOOKS:
			if(m_parent.m_rand[m_avaNum])
			{
				uiUtil.SetParent(m_select[euiCharaMake.STEP.LOOKS].cursor.transform, m_select[euiCharaMake.STEP.LOOKS].btn[0].obj.transform);
			}
			else
			{
				uiUtil.SetParent(m_select[euiCharaMake.STEP.LOOKS].cursor.transform, m_select[euiCharaMake.STEP.LOOKS].btn[1].obj.transform);
			}
			break;
		case euiCharaMake.STEP.PARTS_HAIR:
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].cursor.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].hair].obj.transform);
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].check.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].hair].obj.transform);
			break;
		case euiCharaMake.STEP.PARTS_FACE:
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].cursor.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].face].obj.transform);
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].check.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].face].obj.transform);
			break;
		case euiCharaMake.STEP.PARTS_HAIR_COLOR:
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].cursor.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].hairColor].obj.transform);
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].check.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].hairColor].obj.transform);
			break;
		case euiCharaMake.STEP.PARTS_EYE_COLOR:
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].cursor.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].eyeColor].obj.transform);
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].check.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].eyeColor].obj.transform);
			break;
		case euiCharaMake.STEP.PARTS_SKIN_COLOR:
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].cursor.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].skinColor].obj.transform);
			uiUtil.SetParent(m_select[euiCharaMake.STEP.PARTS_HAIR].check.transform, m_select[euiCharaMake.STEP.PARTS_HAIR].btn[m_parent.m_desc[m_avaNum].skinColor].obj.transform);
			break;
		}
	}

	/// <summary>
	/// Requests every icon for hair, hair color, face and skin color, covering both the a and b
	/// variants of hair and face. Icons for the current step in the current sex go at 10 and all
	/// others at 40. For example, a female on PARTS_FACE gets the face b icons at 10 and the face a
	/// and hair icons at 40. GetIconPic gives eye color the hair-color names loaded here.
	/// </summary>
	private void LoadBtnSprite()
	{
		euiCharaMake.STEP loadStep;
		int cnt = 0;
		int prioment = 20;
		if(euiCharaMake.STEP.PARTS_HAIR <= m_parent.m_step &&
		   m_parent.m_step <= euiCharaMake.STEP.PARTS_SKIN_COLOR)
		{
			prioment = 10;
		}

		bool isMan = true;
		// Sex 2 selects the b variants, and any other value the a variants.
		if(m_parent.m_desc[m_avaNum].sex == 2)
		{
			isMan = false;
		}

		loadStep = euiCharaMake.STEP.PARTS_HAIR;
		cnt = GetButtonNum(loadStep);
		if(m_parent.m_step == euiCharaMake.STEP.PARTS_HAIR)
		{
			prioment = 10;
		}
		else
		{
			prioment = 40;
		}

		//髪型
		for(int i = 0;i < cnt;i++)
		{
			if(isMan)
			{
				m_parent.LoadSpr(GetIconPic(loadStep, i, true), prioment);
				m_parent.LoadSpr(GetIconPic(loadStep, i, false), 40);
			}
			else
			{
				m_parent.LoadSpr(GetIconPic(loadStep, i, true), 40);
				m_parent.LoadSpr(GetIconPic(loadStep, i, false), prioment);
			}
		}
		
		loadStep = euiCharaMake.STEP.PARTS_HAIR_COLOR;
		cnt = GetButtonNum(loadStep);
		if(m_parent.m_step == euiCharaMake.STEP.PARTS_HAIR_COLOR)
		{
			prioment = 10;
		}
		else
		{
			prioment = 40;
		}

		//髪色
		for(int i = 0;i < cnt;i++)
		{
			m_parent.LoadSpr(GetIconPic(loadStep, i, true), prioment);
		}
		
		loadStep = euiCharaMake.STEP.PARTS_FACE;
		cnt = GetButtonNum(loadStep);
		if(m_parent.m_step == euiCharaMake.STEP.PARTS_FACE)
		{
			prioment = 10;
		}
		else
		{
			prioment = 40;
		}

		//顔
		for(int i = 0;i < cnt;i++)
		{
			if(isMan)
			{
				m_parent.LoadSpr(GetIconPic(loadStep, i, true), prioment);
				m_parent.LoadSpr(GetIconPic(loadStep, i, false), 40);
			}
			else
			{
				m_parent.LoadSpr(GetIconPic(loadStep, i, true), 40);
				m_parent.LoadSpr(GetIconPic(loadStep, i, false), prioment);
			}
		}
		
		loadStep = euiCharaMake.STEP.PARTS_SKIN_COLOR;
		cnt = GetButtonNum(loadStep);
		if(m_parent.m_step == euiCharaMake.STEP.PARTS_SKIN_COLOR)
		{
			prioment = 10;
		}
		else
		{
			prioment = 40;
		}

		//肌色
		for(int i = 0;i < cnt;i++)
		{
			m_parent.LoadSpr(GetIconPic(loadStep, i, true), prioment);
		}
	}

	/// <summary>
	/// スプライトが全部ロードされているか
	/// </summary>
	private bool IsLoadedSprite()
	{
		//パーツ選択じゃなかったら
		if(m_parent.m_step < euiCharaMake.STEP.PARTS_HAIR ||
		   euiCharaMake.STEP.PARTS_SKIN_COLOR < m_parent.m_step)
		{
			return true;
		}

		// Past the non-parts exit, checks each of the current step's icons for the current sex
		// with nguiSpriteMng. The first one not loaded returns false, so WaitVisible and
		// WaitChangeFlow keep polling.
		bool isMan = true;
		if(m_parent.m_desc[m_avaNum].sex == 2)
		{
			isMan = false;
		}

		int cnt = GetButtonNum(m_parent.m_step);
		for(int i = 0;i < cnt;i++)
		{
			string pic = GetIconPic(m_parent.m_step, i, isMan);
			//ロードするのがない画像だったら
			if(string.IsNullOrEmpty(pic))
			{
				continue;
			}

			if(!SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(pic))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Reskins the shared parts buttons for the current step and sex.
	/// </summary>
	private void SetBtnSprite()
	{
		//パーツ選択じゃなかったら
		if(m_parent.m_step < euiCharaMake.STEP.PARTS_HAIR ||
		   euiCharaMake.STEP.PARTS_SKIN_COLOR < m_parent.m_step)
		{
			return;
		}

		bool isMan = true;
		if(m_parent.m_desc[m_avaNum].sex == 2)
		{
			isMan = false;
		}

		int cnt = GetButtonNum(m_parent.m_step);
		for(int i = 0;i < cnt;i++)
		{
			string pic = GetIconPic(m_parent.m_step, i, isMan);
			//ロードするのがない画像だったら
			if(string.IsNullOrEmpty(pic))
			{
				continue;
			}

			// Button i gets icon i. On skin color only btn[0] to btn[3] are reskinned, because
			// GetButtonNum returns 4 there.
			SetSprite(m_select[euiCharaMake.STEP.PARTS_HAIR].btn[i].spr, pic);
		}
	}

	/// <summary>
	/// ボタンで必要なスプライトの名称を取得
	/// </summary>
	private string GetIconPic(euiCharaMake.STEP step, int btnNum, bool isMan)
	{
		// Builds a prefix plus a two-digit 1-based number. For example, hair for a male at index 0
		// gives "cr_btn_hair_a01". The color steps ignore isMan, and eye color reuses the
		// hair-color names.
		string apendStr = string.Empty;
		string manStr = "a";
		if(!isMan)
		{
			manStr = "b";
		}

		// Converts the 0-based button index into the 1-based number used in sprite names.
		btnNum++;

		switch(step)
		{
		case euiCharaMake.STEP.PARTS_HAIR:
			apendStr = "cr_btn_hair_" + manStr;
			break;
		case euiCharaMake.STEP.PARTS_FACE:
			apendStr = "cr_btn_face_" + manStr;
			break;
		case euiCharaMake.STEP.PARTS_HAIR_COLOR:
			apendStr = "cr_btn_haircolor";
			break;
		case euiCharaMake.STEP.PARTS_EYE_COLOR:
			apendStr = "cr_btn_haircolor";
			break;
		case euiCharaMake.STEP.PARTS_SKIN_COLOR:
			apendStr = "cr_btn_skincolor";
			break;
		}

		//人数か女性ならテクスチャ結合時に交差してるから
		if(step == euiCharaMake.STEP.PARTS_HAIR && btnNum == 4 && isMan)
		{
			// Male hair swaps positions 4 and 8, and female hair swaps 3 and 8. For example, male
			// index 3 gives "cr_btn_hair_a08", and female index 7 gives "cr_btn_hair_b03".
			apendStr += string.Format("{0:00}", 8);;
		}
		else if(step == euiCharaMake.STEP.PARTS_HAIR && btnNum == 8 && isMan)
		{
			apendStr += string.Format("{0:00}", 4);
		}
		else if(step == euiCharaMake.STEP.PARTS_HAIR && btnNum == 3 && !isMan)
		{
			apendStr += string.Format("{0:00}", 8);;
		}
		else if(step == euiCharaMake.STEP.PARTS_HAIR && btnNum == 8 && !isMan)
		{
			apendStr += string.Format("{0:00}", 3);
		}
		else
		{
			// Unswapped path. For example, face for a female at index 5 gives "cr_btn_face_b06",
			// and skin color at index 0 gives "cr_btn_skincolor01".
			apendStr += string.Format("{0:00}", btnNum);
		}

		return apendStr;
	}

	/// <summary>
	/// Steps outside the parts range return 0, so the icon loops run no iterations. The value also
	/// names the layout clip in Open.
	/// </summary>
	private int GetButtonNum(euiCharaMake.STEP step)
	{
		int cnt = 0;
		switch(step)
		{
		case euiCharaMake.STEP.PARTS_HAIR:
			cnt = 8;
			break;
		case euiCharaMake.STEP.PARTS_FACE:
			cnt = 8;
			break;
		case euiCharaMake.STEP.PARTS_HAIR_COLOR:
			cnt = 8;
			break;
		case euiCharaMake.STEP.PARTS_EYE_COLOR:
			cnt = 8;
			break;
		case euiCharaMake.STEP.PARTS_SKIN_COLOR:
			cnt = 4;
			break;
		}

		return cnt;
	}

	/// <summary>
	/// The label's message key is the same on every parts step; only the message inserted under
	/// "msg" just before it changes per step.
	/// </summary>
	private void SetPartsEXLabel()
	{
		//パーツ選択じゃなかったら
		if(m_parent.m_step < euiCharaMake.STEP.PARTS_HAIR ||
		   euiCharaMake.STEP.PARTS_SKIN_COLOR < m_parent.m_step)
		{
			return;
		}

		//説明文ラベル
		switch(m_parent.m_step)
		{
		case euiCharaMake.STEP.PARTS_HAIR:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_005");
			break;
		case euiCharaMake.STEP.PARTS_HAIR_COLOR:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_006");
			break;
		case euiCharaMake.STEP.PARTS_FACE:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_007");
			break;
		case euiCharaMake.STEP.PARTS_EYE_COLOR:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_008");
			break;
		case euiCharaMake.STEP.PARTS_SKIN_COLOR:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_009");
			break;
		}
		euiLayoutBase.SetLabelMsg(m_select[euiCharaMake.STEP.PARTS_HAIR].label, "SYS_CHARAMAKE_012");
	}

	/// <summary>
	/// The back button is hidden on the non-saloon SEX step unless onlyCharaNum is -1, hidden on
	/// the non-saloon CHARA step, and shown everywhere else.
	/// </summary>
	public void SetDispFotterBtn()
	{
		if(m_parent.m_step == euiCharaMake.STEP.SEX && !m_parent.saloonMode)
		{
			uiUtil.SetActive(m_fotter.btn[0].obj, m_parent.onlyCharaNum == -1);
		}
		else if( m_parent.m_step == euiCharaMake.STEP.CHARA && !m_parent.saloonMode )
		{
			uiUtil.SetActive(m_fotter.btn[0].obj, false); 
		}
		else
		{
			uiUtil.SetActive(m_fotter.btn[0].obj, true); 
		}

		// The next button appears only on parts steps. The key inserted here is the one
		// SetPartsEXLabel uses for the following step, in the order hair, hair color, face, eye
		// color, skin color. Open calls this before SetPartsEXLabel. On skin color the label reads
		// SYS_NEXT.
		if(euiCharaMake.STEP.PARTS_HAIR <= m_parent.m_step &&
		   m_parent.m_step <= euiCharaMake.STEP.PARTS_SKIN_COLOR)
		{
			uiUtil.SetActive(m_fotter.btn[1].obj, true);
			switch(m_parent.m_step)
			{
			case euiCharaMake.STEP.PARTS_HAIR:
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_006");
				break;
			case euiCharaMake.STEP.PARTS_HAIR_COLOR:
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_007");
				break;
			case euiCharaMake.STEP.PARTS_FACE:
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_008");
				break;
			case euiCharaMake.STEP.PARTS_EYE_COLOR:
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("msg", "SYS_CHARAMAKE_009");
				break;
			}

			if(m_parent.m_step == euiCharaMake.STEP.PARTS_SKIN_COLOR)
			{
				euiLayoutBase.SetLabelMsg(m_fotter.btn[1].label, "SYS_NEXT");
			}
			else
			{
				euiLayoutBase.SetLabelMsg(m_fotter.btn[1].label, "SYS_CHARAMAKE_011");
			}
		}
		else
		{
			uiUtil.SetActive(m_fotter.btn[1].obj, false);
		}
	}

	/// <summary>
	/// Fills three columns line by line through "\n": the headings, colons, and the name and sex. A
	/// sex value other than 1 or 2 leaves args[1] null, which concatenates as empty.
	/// </summary>
	private void SetCheckWindowMsg()
	{
		string[] args = new string[2];
		//名前
		args[0] = m_parent.m_name[m_avaNum];

		//性別
		if(m_parent.m_desc[m_avaNum].sex == 1)
		{
			args[1] = SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MALE");
		}
		if(m_parent.m_desc[m_avaNum].sex == 2)
		{
			args[1] = SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_FEMALE");
		}

		euiLayoutBase.SetLabelText(m_select[euiCharaMake.STEP.CHECK].label, SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_CHARAMAKE_003") + "\n" + SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_CHARAMAKE_001"));
		euiLayoutBase.SetLabelText(m_select[euiCharaMake.STEP.CHECK].label2, "：\n：");
		euiLayoutBase.SetLabelText(m_select[euiCharaMake.STEP.CHECK].label3, args[0] + "\n" + args[1]);
	}

	/// <summary>
	/// Hides the zoom bar and header and closes any equipment window before showing the avatar
	/// panel. The name is passed only once this avatar is no longer first. The decide button turns
	/// yellow and touchable only when all three avatars have m_first cleared; otherwise it is gray
	/// with its collider off. This applies whatever saloonMode and onlyCharaNum are.
	/// </summary>
	private void SetCharaWindow()
	{
		m_parent.SwitchZoomBar(false);
		m_parent.DispHeaderWindow(false);

		m_parent.StopAvatarUpdate(false);
		//エリア内にいる場合は装備説明ウィンドウも閉じる
		SingletonMonoBehaviour<AvatarMng>.instance.EndEquipmentWindowAvatar(false);

		//名前が設定されているなら名前を入れる
		if(m_parent.m_first[m_avaNum])
		{
			m_avaBack.PanelSet(m_avaNum, false, string.Empty);
		}
		else
		{
			m_avaBack.PanelSet(m_avaNum, true, m_parent.m_name[m_avaNum]);
		}

		bool checkOk = true;
		for(int setNum = 0; setNum < 3; setNum++)
		{
			if( m_parent.m_first[setNum] == true) 
			{
				checkOk = false;
				break;
			}
		}

		if(checkOk)
		{
			euiButton.SetSprite(m_select[euiCharaMake.STEP.CHARA].decBtn.spr, euiButton.eType.Yellow, true);
			euiButton.SetLabel(m_select[euiCharaMake.STEP.CHARA].decBtn.label, euiButton.eType.Yellow, true);
		}
		else
		{
			euiButton.SetSprite(m_select[euiCharaMake.STEP.CHARA].decBtn.spr, euiButton.eType.Gray, false);
			euiButton.SetLabel(m_select[euiCharaMake.STEP.CHARA].decBtn.label, euiButton.eType.Gray, false);
		}

		if(checkOk)
		{
			m_select[euiCharaMake.STEP.CHARA].decBtn.obj.collider.enabled = true;
		}
		else
		{
			m_select[euiCharaMake.STEP.CHARA].decBtn.obj.collider.enabled = false;
		}

		m_avaBack.Disp();
	}

	/// <summary>
	/// Hides both the avatar panel and the CHARA panel root. EndClose calls this in saloon mode,
	/// and it is public for the parent.
	/// </summary>
	public void CloseCharaWindow()
	{
		m_avaBack.DispOff();
		uiUtil.SetActive(m_select[euiCharaMake.STEP.CHARA].anim.transform, false);
	}
}
