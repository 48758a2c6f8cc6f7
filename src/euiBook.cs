/*
 * Drives a full-screen encyclopedia scene with four main tabs (monster, equipment, skill, item).
 * Each equipment, skill and item tab is split into sub-tabs, and every tab or sub-tab is backed by
 * its own euiBookListItem child scene. SceneMain computes the layout scale, loads and waits for
 * the window, wires its parts and buttons, then creates the monster list; CoroutineSetVisible
 * later creates the remaining lists and shows or hides everything. The selected main tab and the
 * selected sub-tab per category live in fields that PlayTabAnim, SetTabMain/SetTabSub and
 * SetLoadPriority all read, so among the lists only the selected one gets load priority 10 while
 * the rest drop to 40 or 50. Hiding the scene ends it, and FinalizeScene undoes its fades,
 * restores the top UI, ends all list and detail scenes and releases the window.
 */
#define ENABLE_KIRAKIRA_UI

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiBook : euiScene {
	// バナーのサイズ
	private float SPACE_HEAD	  = 0;	//広告スペース
	private float SPACE_BOTTOM	= 0;	//広告スペース
	//-------------------------
	private Vector3 ScreenNow	= new Vector3(uiUtil.screenWidth, uiUtil.screenHeight);
	/// <summary>
	/// Reference window size; WinScale is WinSize divided by this, so a 540-unit-wide area gives a
	/// horizontal factor of 1.
	/// </summary>
	private Vector3 WinBase	  = new Vector3(540f, 500f);

	private float	FOOTER_HEIGHT	= 85f;
	private float	HEADER_HEIGHT	= 87f;
	private float	SUBHEADER_HEIGHT= 72f;

	/// <summary>
	/// Subtracted from half the scaled screen height to place the window; with a 960 screen,
	/// ScaleMin 1 and no spacers the window sits at y = 480 - 387 = 93.
	/// </summary>
	private float	WINDOW_PIVOT	= 387;

	/// <summary>
	/// Ratio of the current screen to the base screen on each axis; InitScale takes the smaller
	/// axis as the uniform scale.
	/// </summary>
	private Vector3 Scale		= new Vector3(uiUtil.screenWidth/uiUtil.screenBaseWidth, euiLayoutBase.screenHeight/uiUtil.screenBaseHeight);
	/// <summary>
	/// Uniform scale applied to the scene root; every position formula divides screen sizes by it
	/// to work in unscaled units.
	/// </summary>
	private float	ScaleMin		= 1;
	private Vector3 ScaleDiff		= new Vector3(1f, 1f);
	/// <summary>
	/// Factors that stretch the window background, sub-tab headers and footer to fill the space
	/// left after the fixed header and footer heights.
	/// </summary>
	private Vector3 WinScale		= new Vector3(1f, 1f);
	private Vector3 WinSize		= new Vector3(0f, 0f);

	//-------------------------

	public System.Action m_CloseCallBack;
	/// <summary>
	/// Invoked from CoroutineSetVisible each time the scene becomes visible; m_CloseCallBack is
	/// invoked first thing in FinalizeScene.
	/// </summary>
	public System.Action m_OpenCallBack;

	//ウィンドウ
	private nguiObject m_win;

	/////////////////////
	//Main
	/////////////////////
	// メインタブ
	private Dictionary<eTabMain, GameObject> m_tabMain = new Dictionary<eTabMain, GameObject>();
	/// <summary>
	/// Parent of the main tab buttons; its transform is the target of the main tab animations.
	/// </summary>
	private GameObject m_tabOffsetMain;
	public eTabMain SelectMainCategory { get { return m_selectTabMain; } }
	/// <summary>
	/// Starts at -1, a value matching no enum member, until InitTab picks the first tab.
	/// </summary>
	private eTabMain m_selectTabMain = (eTabMain)(-1);
	/// <summary>
	/// NONE and ALL are bounds: list-creation loops run from the first real member up to but not
	/// including ALL, and the integer value of each member is used to build animation names, so new
	/// members belong between them and shift those names.
	/// </summary>
	public enum eTabMain
	{
		NONE,
		MONSTER,	// モンスター図鑑
		EQUIP,		// 防具図鑑
		SKILL,		// スキル図鑑
		ITEM,		// アイテム図鑑
		ALL,		// すべて
	}

	//フッター
	private Fotter	m_fotter	= null;
	/// <summary>
	/// Holds the footer parts looked up once in GetPartsOfAssetBundle; UpdateFotter and
	/// SetFullScreenSize read them.
	/// </summary>
	private class Fotter {
		public GameObject		obj			= null;
		public GameObject		numWin		= null;
		public EarthUILabel		numLabel1	= null;
		public EarthUILabel		numLabel2	= null;
		public GameObject		backBtn		= null;
		public EarthUILabel		backLabel	= null;
	}

	/////////////////////
	//防具
	/////////////////////
	private Dictionary<eTabEquip, GameObject> m_tabProtector = new Dictionary<eTabEquip, GameObject>();
	/// <summary>
	/// Parent of the equipment sub-tab buttons; it is shown only while the EQUIP main tab is
	/// selected.
	/// </summary>
	private GameObject		m_tabOffsetEquip = null;
	private SubTabBack	m_equipBack	= null;
	//ラインとバック
	private class SubTabBack {
		public EarthUISprite	back	= null;
		public EarthUISprite	line	= null;
	}

	/// <summary>
	/// One list scene per equipment sub-tab, filled by LoadList; at most one of them is displayed
	/// at a time.
	/// </summary>
	private Dictionary<eTabEquip, euiBookListItem>	m_iconListEquip	= new Dictionary<eTabEquip, euiBookListItem>();
	public eTabEquip SelectEquipCategory { get { return m_selectTabEquip; } }
	/// <summary>
	/// The equipment sub-tab that is remembered while another main tab is open, so returning to
	/// EQUIP reopens it.
	/// </summary>
	private eTabEquip m_selectTabEquip = (eTabEquip)(-1);
	public enum eTabEquip
	{
		NONE,
		WEAPON,		// 武器
		HEAD,		// 頭
		UPBODY,		// 体上
		LOWBODY,	// 体下
		SHIELD,		// 盾
		ACCESSORY,	// その他
		ALL,		// すべて
	}

	/////////////////////
	//スキル
	/////////////////////
	private Dictionary<eTabSkill, GameObject> m_tabSkill = new Dictionary<eTabSkill, GameObject>();
	private GameObject		m_tabOffsetSkill = null;
	private SubTabBack	m_skillBack	= null;

	/// <summary>
	/// One list scene per skill sub-tab, created in LoadList and shown one at a time by
	/// PlayTabAnim(eTabSkill).
	/// </summary>
	private Dictionary<eTabSkill, euiBookListItem>	m_iconListSkill	= new Dictionary<eTabSkill, euiBookListItem>();
	public eTabSkill SelectSkillCategory { get { return m_selectTabSkill; } }
	private eTabSkill m_selectTabSkill = (eTabSkill)(-1);
	public enum eTabSkill
	{
		NONE,
		ATTACK1,	// 攻撃
		SUPPORT1,	// 支援
		ATTACK2,	// 追加攻撃
		SUPPORT2,	// 追加支援
		DEFENCE,	// 回避
		ALL,		// すべて
	}

	/////////////////////
	//アイテム
	/////////////////////
	private Dictionary<eTabItem, GameObject> m_tabItem = new Dictionary<eTabItem, GameObject>();
	private GameObject		m_tabOffsetItem = null;
	private SubTabBack	m_itemBack	= null;

	/// <summary>
	/// One list scene per item sub-tab, created in LoadList and shown one at a time by
	/// PlayTabAnim(eTabItem).
	/// </summary>
	private Dictionary<eTabItem, euiBookListItem>	m_iconListItem	= new Dictionary<eTabItem, euiBookListItem>();
	public eTabItem SelectItemCategory { get { return m_selectTabItem; } }
	private eTabItem m_selectTabItem = (eTabItem)(-1);
	public enum eTabItem
	{
		NONE,
		TOOL,		// どうぐ
		FOOD,		// たべもの
		MATERIAL,	// ざいりょう
		IMPORTANT,	// たいせつ
		ALL,		// すべて
	}

	//モンスター
	private euiBookListItem	m_iconListMonster = null;

	
	/// <summary>
	/// Number of FadeOut calls issued by this scene; it is raised only from 0 to 1, and
	/// FinalizeScene issues the same number of FadeIn calls to balance them.
	/// </summary>
	private int			fadenum				= 0;

	/// <summary>
	/// Handle of the running visibility coroutine, kept so a newer SetVisible or FinalizeScene can
	/// stop it before it finishes.
	/// </summary>
	private IEnumerator	m_corVisible;

	//=========================
	//NGUIのサブシーンの扱いはちょっと特殊です。。
	//LoadSceneメソッドを使うと、念のためにAssetBundleの再ロードをしてしまうので。。
	//したがってここからは特例扱いです～
	//同じ理由でAddSceneも原則使えないです。
	[System.Reflection.Obfuscation( Exclude = true )]
	new void LoadScene< T >() where T : euiScene
	{
		// Reuses an existing scene of type T if the manager has one; otherwise adds it and starts
		// it, so repeated calls never create a second instance.
		T setScene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< T >();

		if( setScene == null )
		{
			setScene = SingletonMonoBehaviour< nguiMng >.instance.AddScene< T >();
			setScene.StartScene();
		}
	}
	/// <summary>
	/// Ends the scene of type T only if the manager currently has one, so calling it for a scene
	/// never opened does nothing.
	/// </summary>
	[System.Reflection.Obfuscation( Exclude = true )]
	new void UnloadScene< T >() where T : euiScene
	{
		T setScene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< T >();

		if( setScene != null ) setScene.EndScene();
	}

	/// <summary>
	/// Hides the scene of type T without ending it; does nothing when no such scene exists.
	/// </summary>
	[System.Reflection.Obfuscation( Exclude = true )]
	void DispOffScene< T >() where T : euiScene
	{
		T setScene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< T >();
		
		if( setScene != null ) setScene.DispOff();
	}
	//=========================================================

	//=========================================================
	/// <summary>
	/// シーンが終了化起動時に呼ばれます（オーバロード関数）。
	/// </summary>
	//---------------------------------------------------------
	protected override void FinalizeScene()
	{
		// The close callback runs before any teardown, while the window and lists still exist.
		if (m_CloseCallBack != null)
		{
			m_CloseCallBack();
		}
		if (m_corVisible != null)
		{
			CoroutineMng.Stop(m_corVisible);
		}
		// Balances each FadeOut issued in CoroutineSetVisible; with fadenum 0 (scene never shown)
		// no FadeIn is issued.
		for (int i = 0; i < fadenum; i++)
		{
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this);
		}

		// 表示復活
		Earth.TopUI.Status.Disp();
		// The status bar, menu and Kirakira parts were hidden in CoroutineSetVisible; they are
		// shown again here whichever way the scene ends.
		Earth.TopUI.Menu.Disp();
		Earth.TopUI.Kirakira.Disp();

		// アイテム一覧アンロード
		UnloadItemList();

		// The window is released after the lists are ended and before the detail scenes close;
		// nulling it lets a later Load create a fresh window.
		if( m_win != null )
		{
			m_win.Unload();
			m_win = null;
		}

		// 子シーンの終了
		AllSceneClose();

		// Runs after the window and every child scene are released, so their objects can be
		// collected.
		SystemUtil.RunFullGC();	// 念のためガベージコレクタを呼んでおく

		// シーンモードの戻し処理
		Earth.UI.SceneMode = SingletonMonoBehaviour<euiSceneMng>.instance.GetLastSceneMode();
	}

	/// <summary>
	/// Ends every list scene created by LoadList; dictionaries that were never filled are simply
	/// skipped by their loops.
	/// </summary>
	private void UnloadItemList()
	{
		if (m_iconListMonster != null)
		{
			m_iconListMonster.EndScene();
		}
		foreach (euiBookListItem item in m_iconListEquip.Values)
		{
			item.EndScene();
		}
		foreach (euiBookListItem item in m_iconListSkill.Values)
		{
			item.EndScene();
		}
		foreach (euiBookListItem item in m_iconListItem.Values)
		{
			item.EndScene();
		}
	}

	/// <summary>
	/// Closes the detail and viewer scenes that may have been opened on top of the book; each one
	/// is ended only if it exists.
	/// </summary>
	private void AllSceneClose()
	{
		UnloadScene<euiItemDetail>();
		UnloadScene<euiSkillDetail>();
		UnloadScene<euiBookDetailMonster>();
		UnloadScene<euiBookDetailMonsterViewer>();
	}

	/// <summary>
	/// Order matters: scale values must exist before Load and Init use them, and isInit stays false
	/// until Init has wired every part, which is what CoroutineSetVisible and SetLoadPriority wait
	/// on.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;

		InitScale();

		// ロード
		Load();

		// ロード待ち
		if (!m_win.isLoaded)
		{
			yield return WaitLoadObject(m_win);
		}

		// 失敗したら終了
		if (m_win.isError)
		{
			// A failed window load ends the scene before Init, so no part lookup runs on a missing
			// window.
			EndScene();
			yield break;
		}

		// 初期化
		Init();

		isInit = true;

		// Only the monster list is created here because it is the first tab shown; the other lists
		// are created by LoadList(ALL) at the end of CoroutineSetVisible.
		LoadList(eTabMain.MONSTER);
	}

	/// <summary>
	/// Picks the smaller axis scale as ScaleMin and sizes the window from it. Example with screen
	/// 640x960 and ScaleMin 1: WinSize.y = 960 - 87 - 85 + 10 = 798, WinScale.y = 798 / 500 =
	/// 1.596, WinSize.x = 640, WinScale.x = 640 / 540 ≈ 1.185.
	/// </summary>
	private void InitScale()
	{
		ScaleMin = Scale.x;
		if (Scale.x > Scale.y)
		{
			ScaleMin = Scale.y;
		}
		
		ScaleDiff = new Vector3(1f, 1f);
		if (Scale.x > Scale.y)
		{
			ScaleDiff.x += Mathf.Abs(Scale.x - Scale.y);
		}
		else
		{
			ScaleDiff.y += Mathf.Abs(Scale.x - Scale.y);
		}
		
		//広さサイズ
		WinSize.y = ScreenNow.y / ScaleMin - SPACE_HEAD - SPACE_BOTTOM - HEADER_HEIGHT - FOOTER_HEIGHT + 10f;
		// The usable height is the scaled screen height minus both spacers, the header and the
		// footer, plus 10; WinScale.y is that height against the 500-unit base.
		WinScale.y = WinSize.y / WinBase.y;
		
		//広さサイズ
		WinSize.x = ScreenNow.x / ScaleMin;
		WinScale.x = WinSize.x / WinBase.x;
	}

	/// <summary>
	/// Needs GetPartsOfAssetBundle to have run, since it reads the footer and the three SubTabBack
	/// pairs. Several scales multiply the current local scale, so running it twice on the same
	/// window would stretch those parts twice.
	/// </summary>
	private void SetFullScreenSize()
	{
		//大きさ設定
		m_transform.localScale = new Vector3(ScaleMin, ScaleMin);
		
		//親の移動設定
		m_win.transform.localPosition = new Vector3(0, ScreenNow.y / 2f / ScaleMin - SPACE_HEAD - WINDOW_PIVOT);
		// Extra horizontal stretch applied on top of WinScale.x to the list background, window
		// frame, sub-tab headers and footer.
		float RateX = 1.15f;
		
		Transform trans = null;
		// Each path must exist under the loaded window; Transform.Find returns null for a missing
		// child, and the next line would then throw.
		trans = m_win.transform.Find("Offset/ListBack_set/Background_Main");
		// Only the height of the main background is stretched here; its width follows from its
		// parent ListBack_set, scaled on the next lines.
		trans.localScale = new Vector3(trans.localScale.x, trans.localScale.y * WinScale.y);
		
		trans = m_win.transform.Find("Offset/ListBack_set");
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, trans.localScale.y);
		
		trans = m_win.transform.Find("Offset/Window_Set/Friend_Win");
		trans.localPosition = new Vector3(0f, 20f);
		trans.localScale = new Vector3(0.5f, 1f * RateX);
		
		trans = m_win.transform.Find("Offset/Window_Set");
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, 1f);
		
		trans = m_equipBack.back.transform;
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, 0.5f);
		
		trans = m_equipBack.line.transform;
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, 0.5f);
		
		trans = m_skillBack.back.transform;
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, 0.5f);
		
		trans = m_skillBack.line.transform;
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, 0.5f);
		
		trans = m_itemBack.back.transform;
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, 0.5f);
		
		trans = m_itemBack.line.transform;
		trans.localScale = new Vector3(trans.localScale.x * WinScale.x * RateX, 0.5f);

		//右パート(フッター)
		m_fotter.obj.transform.Find("Background_Footer").localPosition = new Vector3(0, -4);
		m_fotter.obj.transform.Find("Border_Bottom").localPosition = Vector3.zero;
		// Stretches the footer to the window width while keeping its height unscaled.
		m_fotter.obj.transform.localScale = new Vector3(m_fotter.obj.transform.localScale.x * WinScale.x * RateX, 1f);
		// Places the footer at the bottom of the scaled screen in its parent's space; with a 960
		// screen, ScaleMin 1 and no spacers that is y = -960 + 85 = -875.
		m_fotter.obj.transform.localPosition = new Vector3(0, -ScreenNow.y / ScaleMin + SPACE_BOTTOM + FOOTER_HEIGHT);
		
		// The count window and back button use the same footer baseline, moved down by 230 and 45
		// units, keeping their current x.
		m_fotter.numWin.transform.localPosition = new Vector3(m_fotter.numWin.transform.localPosition.x, -ScreenNow.y / ScaleMin + SPACE_BOTTOM + FOOTER_HEIGHT - 230f); 
		m_fotter.backBtn.transform.localPosition = new Vector3(m_fotter.backBtn.transform.localPosition.x, -ScreenNow.y / ScaleMin + SPACE_BOTTOM + FOOTER_HEIGHT - 45f);
	}

	private void Load()
	{
		//ウィンドウ
		if (m_win == null)
		{
			// Loaded only when no window exists yet, so a second SceneMain run reuses the window;
			// 10 is the load priority it starts with.
			m_win = LoadObject( "Book_UI" , 10 );
		}
	}

	/// <summary>
	/// Creates the list scenes for one main tab, or for all of them with ALL; each list is created
	/// only if missing, so repeated calls add only what is absent. New lists start hidden and are
	/// shown later by PlayTabAnim.
	/// </summary>
	private void LoadList(eTabMain loadonly = eTabMain.ALL)
	{
		float sizeX = WinSize.x - 8;
		float sizeY = WinSize.y - 16; 
		// Centers the list vertically below the header. Example with WinSize.y 798, a 960 screen,
		// ScaleMin 1 and no spacers: sizeY = 782 and localY = 480 - 391 - 87 - 6 = -4.
		float localY = ScreenNow.y / ScaleMin / 2 - sizeY / 2 - SPACE_HEAD - HEADER_HEIGHT - 6;
		// モンスターリスト
		if (loadonly == eTabMain.ALL || loadonly == eTabMain.MONSTER)
		{
			if (m_iconListMonster == null)
			{
				// The monster list is the only list not tied to a sub-tab, so it is a single scene
				// rather than a dictionary entry.
				m_iconListMonster = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBookListItem>();
				m_iconListMonster.SetListRectInfoBook(sizeX, sizeY, localY);
				m_iconListMonster.tabMain = eTabMain.MONSTER;
				m_iconListMonster.m_euiBook = this;
				m_iconListMonster.StartScene();
				m_iconListMonster.DispOff();
			}
		}

		// Sub-tab lists lose the sub-header height; continuing the example, sizeY becomes 782 - 72
		// = 710 and localY = 480 - 355 - 87 - 72 - 6 = -40.
		sizeY -= SUBHEADER_HEIGHT;	// 上がサブヘッダー分下げる
		localY = ScreenNow.y / ScaleMin / 2 - sizeY / 2 - SPACE_HEAD - HEADER_HEIGHT - SUBHEADER_HEIGHT - 6;
		// 防具一覧
		if (loadonly == eTabMain.ALL || loadonly == eTabMain.EQUIP)
		{
			// Iterates WEAPON through ACCESSORY by enum value, creating one list per sub-tab with
			// the part returned by GetCategory.
			for (eTabEquip tabEquip = eTabEquip.WEAPON; tabEquip < eTabEquip.ALL; ++tabEquip)
			{
				if (!m_iconListEquip.ContainsKey(tabEquip))
				{
					m_iconListEquip[tabEquip] = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBookListItem>();
					m_iconListEquip[tabEquip].SetListRectInfoBook(sizeX, sizeY, localY);
					m_iconListEquip[tabEquip].tabMain = eTabMain.EQUIP;
					m_iconListEquip[tabEquip].categoryEquip = GetCategory(tabEquip);
					m_iconListEquip[tabEquip].m_euiBook = this;
					m_iconListEquip[tabEquip].StartScene();
					m_iconListEquip[tabEquip].DispOff();
				}
			}
		}

		// スキル一覧
		if (loadonly == eTabMain.ALL || loadonly == eTabMain.SKILL)
		{
			// Iterates ATTACK1 through DEFENCE, creating one list per skill sub-tab with its
			// category from GetCategory.
			for (eTabSkill tabSkill = eTabSkill.ATTACK1; tabSkill < eTabSkill.ALL; ++tabSkill)
			{
				if (!m_iconListSkill.ContainsKey(tabSkill))
				{
					m_iconListSkill[tabSkill] = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBookListItem>();
					m_iconListSkill[tabSkill].SetListRectInfoBook(sizeX, sizeY, localY);
					m_iconListSkill[tabSkill].tabMain = eTabMain.SKILL;
					m_iconListSkill[tabSkill].categorySkill = GetCategory(tabSkill);
					m_iconListSkill[tabSkill].m_euiBook = this;
					m_iconListSkill[tabSkill].StartScene();
					m_iconListSkill[tabSkill].DispOff();
				}
			}
		}

		// アイテム一覧
		if (loadonly == eTabMain.ALL || loadonly == eTabMain.ITEM)
		{
			// Iterates TOOL through IMPORTANT, creating one list per item sub-tab with its
			// category from GetCategory.
			for (eTabItem tabItem = eTabItem.TOOL; tabItem < eTabItem.ALL; ++tabItem)
			{
				if (!m_iconListItem.ContainsKey(tabItem))
				{
					m_iconListItem[tabItem] = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBookListItem>();
					m_iconListItem[tabItem].SetListRectInfoBook(sizeX, sizeY, localY);
					m_iconListItem[tabItem].tabMain = eTabMain.ITEM;
					m_iconListItem[tabItem].categoryItem = GetCategory(tabItem);
					m_iconListItem[tabItem].m_euiBook = this;
					m_iconListItem[tabItem].StartScene();
					m_iconListItem[tabItem].DispOff();
				}
			}
		}
	}

	// ロード優先
	void SetLoadPriority(bool disp)
	{
		// When visible, the window and the selected list get priority 10 and every other list 40;
		// when hidden, everything gets 50. Lists are left unchanged while isInit is false, because
		// they are created only after Init.
		if (disp) 
		{
			// ウィンドウ
			if (m_win != null) 
			{
				euiLayoutBase.ChangeLoadPriority(m_win, 10);
			}

			// 作成されてなかったら何もしない
			if (!isInit) return;

			// The monster list uses ChangeLoadPriority, while the sub-tab lists below use
			// ChangeLoadPriorityBook.
			if (m_iconListMonster != null)
			{
				if (m_selectTabMain == eTabMain.MONSTER)
				{
					m_iconListMonster.ChangeLoadPriority(10);
				}
				else
				{
					m_iconListMonster.ChangeLoadPriority(40);
				}
			}
			
			if (m_iconListEquip != null)
			{
				foreach (eTabEquip tab in m_iconListEquip.Keys)
				{
					// A sub-tab list gets priority 10 only when its category is the open main tab
					// and it is the selected sub-tab; the remembered sub-tab of a closed category
					// gets 40.
					if (m_selectTabMain == eTabMain.EQUIP && tab == m_selectTabEquip)
					{
						m_iconListEquip[tab].ChangeLoadPriorityBook(10);
					}
					else
					{
						m_iconListEquip[tab].ChangeLoadPriorityBook(40);
					}
				}
			}
			
			if (m_iconListSkill != null)
			{
				foreach (eTabSkill tab in m_iconListSkill.Keys)
				{
					if (m_selectTabMain == eTabMain.SKILL && tab == m_selectTabSkill)
					{
						m_iconListSkill[tab].ChangeLoadPriorityBook(10);
					}
					else
					{
						m_iconListSkill[tab].ChangeLoadPriorityBook(40);
					}
				}
			}
			
			if (m_iconListItem != null)
			{
				foreach (eTabItem tab in m_iconListItem.Keys)
				{
					if (m_selectTabMain == eTabMain.ITEM && tab == m_selectTabItem)
					{
						m_iconListItem[tab].ChangeLoadPriorityBook(10);
					}
					else
					{
						m_iconListItem[tab].ChangeLoadPriorityBook(40);
					}
				}
			}
		}
		else
		{
			// ウィンドウ
			if (m_win != null)
			{
				// Hidden scene: the window and every existing list share the lowest priority, 50,
				// whichever tabs are selected.
				euiLayoutBase.ChangeLoadPriority(m_win, 50);
			}
			
			if (m_iconListMonster != null)
			{
				m_iconListMonster.ChangeLoadPriority(50);
			}
			
			if (m_iconListEquip != null)
			{
				foreach (eTabEquip tab in m_iconListEquip.Keys)
				{
					m_iconListEquip[tab].ChangeLoadPriorityBook(50);
				}
			}
			
			if (m_iconListSkill != null)
			{
				foreach (eTabSkill tab in m_iconListSkill.Keys)
				{
					m_iconListSkill[tab].ChangeLoadPriorityBook(50);
				}
			}
			
			if (m_iconListItem != null)
			{
				foreach (eTabItem tab in m_iconListItem.Keys)
				{
					m_iconListItem[tab].ChangeLoadPriorityBook(50);
				}
			}
		}
	}

	/// <summary>
	/// Must run after the window has loaded. The window is instantiated under this scene and kept
	/// inactive until CoroutineSetVisible activates it.
	/// </summary>
	private void Init()
	{
		//ロードしたオブジェクトを作成
		m_win.Instantiate(gameObject);

		uiUtil.SetActive(m_win, false);

		// Part lookup has to come first: layout, button wiring, animation setup and tab selection
		// all read the fields it fills.
		GetPartsOfAssetBundle();
		SetFullScreenSize();
		SetButtonEvent();
		InitAnim();
		InitTab();
	}

	/// <summary>
	/// Finds every footer, tab and header part by path and sets their labels. The tab dictionaries
	/// use Add, which throws on a duplicate key, so this may run only once per scene instance.
	/// </summary>
	private void GetPartsOfAssetBundle()
	{
		Transform trans = null;

		//フッター
		m_fotter = new Fotter();
		m_fotter.obj = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Footer_Set");
		m_fotter.numWin = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Info_Obj");
		m_fotter.numLabel1 = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Info_Obj/Have_Info/Have_Label");
		m_fotter.numLabel2 = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Info_Obj/Have_Info/Num Label");
		m_fotter.backBtn = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Button_Back");
		m_fotter.backLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Button_Back/Back_Label");

		/////////////////////
		//メインタブ
		/////////////////////
		int memberNo = 1;
		// Main tab objects are named Tab1 to Tab4, numbered from 1 in MONSTER, EQUIP, SKILL, ITEM
		// order.
		m_tabOffsetMain = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Tab_Offset");
		trans = m_tabOffsetMain.transform;

		// モンスター図鑑
		m_tabMain.Add(eTabMain.MONSTER, euiLayoutBase.FindGameObject(trans, "Tab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Tab" + memberNo + "/Tab_Label"), "SYS_MONSTER");
		memberNo++;

		// 装備図鑑
		m_tabMain.Add(eTabMain.EQUIP, euiLayoutBase.FindGameObject(trans, "Tab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Tab" + memberNo + "/Tab_Label"), "SYS_ITEM_CAT_2");
		memberNo++;

		// スキル図鑑
		m_tabMain.Add(eTabMain.SKILL, euiLayoutBase.FindGameObject(trans, "Tab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Tab" + memberNo + "/Tab_Label"), "SYS_SKILL");
		memberNo++;

		// アイテム図鑑
		m_tabMain.Add(eTabMain.ITEM, euiLayoutBase.FindGameObject(trans, "Tab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Tab" + memberNo + "/Tab_Label"), "SYS_ITEM_CAT_1");
		memberNo++;

		/////////////////////
		//防具
		/////////////////////
		memberNo = 0;	//0から始まるので注意
		// Equipment sub-tab objects are SubTab0 to SubTab5, so WEAPON (enum value 1) is SubTab0.
		m_tabOffsetEquip = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Armor_Tab/Subtabs");
		trans = m_tabOffsetEquip.transform;

		// 武器
		m_tabProtector.Add(eTabEquip.WEAPON, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_7");
		memberNo++;
		// 頭
		m_tabProtector.Add(eTabEquip.HEAD, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_8");
		memberNo++;
		// 上半身
		m_tabProtector.Add(eTabEquip.UPBODY, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_9");
		memberNo++;
		// 下半身
		m_tabProtector.Add(eTabEquip.LOWBODY, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_10");
		memberNo++;
		// 盾
		m_tabProtector.Add(eTabEquip.SHIELD, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_11");
		memberNo++;
		// アクセサリ
		m_tabProtector.Add(eTabEquip.ACCESSORY, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_12TAB");
		memberNo++;

		// ラインとバック
		m_equipBack = new SubTabBack();
		m_equipBack.back = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Armor_Tab/Background_Header");
		m_equipBack.line = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Armor_Tab/Border_Header");

		// Skill sub-tabs are SubTab1 to SubTab5, and the same number picks the label key, e.g.
		// ATTACK1 uses SubTab1 with SYS_SKILL_CATE_1.
		memberNo = 1;	// CSVに合わせてるので、1から始まる
		m_tabOffsetSkill = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Skill_Tab/SubTab_Obj");
		trans = m_tabOffsetSkill.transform;

		// 攻撃
		m_tabSkill.Add(eTabSkill.ATTACK1, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_SKILL_CATE_" + memberNo);
		memberNo++;
		// 支援
		m_tabSkill.Add(eTabSkill.SUPPORT1, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_SKILL_CATE_" + memberNo);
		memberNo++;
		// 追加攻撃
		m_tabSkill.Add(eTabSkill.ATTACK2, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_SKILL_CATE_" + memberNo);
		memberNo++;
		// 追加支援
		m_tabSkill.Add(eTabSkill.SUPPORT2, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_SKILL_CATE_" + memberNo);
		memberNo++;
		// 回避
		m_tabSkill.Add(eTabSkill.DEFENCE, euiLayoutBase.FindGameObject(trans, "SubTab" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab" + memberNo + "/SubTab_Label"), "SYS_SKILL_CATE_" + memberNo);
		memberNo++;

		// ラインとバック
		m_skillBack = new SubTabBack();
		m_skillBack.back = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Skill_Tab/Background_Header");
		m_skillBack.line = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Skill_Tab/Border_Header");

		memberNo = 1;	// CSVに合わせてるので、1から始まる
		// Item sub-tab objects are SubTab_Item01 to SubTab_Item04 in TOOL, FOOD, MATERIAL,
		// IMPORTANT order.
		m_tabOffsetItem = euiLayoutBase.FindGameObject(m_win.transform, "Offset/Item_Tab/SubTab_Item");
		trans = m_tabOffsetItem.transform;

		// どうぐ
		m_tabItem.Add(eTabItem.TOOL, euiLayoutBase.FindGameObject(trans, "SubTab_Item0" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab_Item0" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_1");
		memberNo++;
		// たべもの
		m_tabItem.Add(eTabItem.FOOD, euiLayoutBase.FindGameObject(trans, "SubTab_Item0" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab_Item0" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_5");
		memberNo++;
		// ざいりょう
		m_tabItem.Add(eTabItem.MATERIAL, euiLayoutBase.FindGameObject(trans, "SubTab_Item0" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab_Item0" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_3");
		memberNo++;
		// たいせつ
		m_tabItem.Add(eTabItem.IMPORTANT, euiLayoutBase.FindGameObject(trans, "SubTab_Item0" + memberNo));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab_Item0" + memberNo + "/SubTab_Label"), "SYS_ITEM_CAT_4");
		memberNo++;

		// ラインとバック
		m_itemBack = new SubTabBack();
		m_itemBack.back = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Item_Tab/Background_Header");
		m_itemBack.line = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/Item_Tab/Border_Header");
	}

	/// <summary>
	/// Every sub-tab button of all three categories goes to the same OnTouchTabSub handler, which
	/// works out the category from the selected main tab.
	/// </summary>
	private void SetButtonEvent()
	{
		// Back
		euiButton.AddTouchEvent(m_fotter.backBtn, EarthUIButton.Trigger.OnRelease, OnTouchBack);
		// Also registers the footer button as the scene's back button.
		euiButton.SetBackButton(m_fotter.backBtn);
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_fotter.backBtn.transform, "Back_Label"), "SYS_BACK");

		/////////////////////
		//メインタブ
		/////////////////////
		foreach (var item in m_tabMain)
		{
			euiButton.AddTouchEvent(item.Value, EarthUIButton.Trigger.OnRelease, OnTouchTabMain);
		}

		/////////////////////
		//防具
		/////////////////////
		foreach (var item in m_tabProtector)
		{
			euiButton.AddTouchEvent(item.Value, EarthUIButton.Trigger.OnRelease, OnTouchTabSub);
		}

		/////////////////////
		//スキル
		/////////////////////
		foreach (var item in m_tabSkill)
		{
			euiButton.AddTouchEvent(item.Value, EarthUIButton.Trigger.OnRelease, OnTouchTabSub);
		}

		/////////////////////
		//アイテム
		/////////////////////
		foreach (var item in m_tabItem)
		{
			euiButton.AddTouchEvent(item.Value, EarthUIButton.Trigger.OnRelease, OnTouchTabSub);
		}
	}

	public void InitAnim()
	{
		// These names must match the ones PlayTabAnim builds: main tab MONSTER (1) plays Tab01,
		// WEAPON (1) plays SubTab00, ATTACK1 (1) plays Skill_Tab01 and TOOL (1) plays SubTab01.
		uiUtil.InitAnim(m_tabOffsetMain.transform, new string[] { "Tab01", "Tab02", "Tab03", "Tab04" });
		uiUtil.InitAnim(m_tabOffsetEquip.transform, new string[] { "SubTab00", "SubTab01", "SubTab02", "SubTab03", "SubTab04", "SubTab05" });
		uiUtil.InitAnim(m_tabOffsetSkill.transform, new string[] { "Skill_Tab01", "Skill_Tab02", "Skill_Tab03", "Skill_Tab04", "Skill_Tab05" });
		uiUtil.InitAnim(m_tabOffsetItem.transform, new string[] { "SubTab01", "SubTab02", "SubTab03", "SubTab04" });
	}

	/// <summary>
	/// Resets every selection to the first tab of its category; it runs in Init and again on each
	/// show, so reopening the book always starts on the monster tab.
	/// </summary>
	private void InitTab()
	{
		m_selectTabMain = eTabMain.MONSTER;
		m_selectTabEquip = eTabEquip.WEAPON;
		m_selectTabSkill = eTabSkill.ATTACK1;
		m_selectTabItem = eTabItem.TOOL;
	}

	//========================
	//表示
	//========================
	// 表示・非表示
	protected override void SetVisible( bool visible ) {
		// Acts only on a real change. Any running visibility coroutine is stopped before a new one
		// starts, so two cannot run at once, and hiding also ends the scene.
		if (m_visible != visible)
		{
			m_visible = visible;

			// 実行されてたら強制終了
			if (m_corVisible != null)
			{
				CoroutineMng.Stop(m_corVisible);
			}
			m_corVisible = CoroutineSetVisible();
			CoroutineMng.Start(m_corVisible);

			// 非表示の場合は終了する
			if (!m_visible)
			{
				EndScene();
			}
		}
	}

	public override bool IsActive() {
		// Active state follows the window object, which stays inactive until CoroutineSetVisible
		// has run.
		return uiUtil.IsActive(m_win);
	}

	public IEnumerator CoroutineSetVisible()
	{
		// The coroutine can start before SceneMain has called Load, so it first waits for the
		// window object to exist.
		while (m_win == null)
		{
			yield return null;
		}

		// Priorities are set before waiting for Init, so a hidden scene lowers its window's
		// priority at once; the list part of SetLoadPriority is skipped until isInit is true.
		SetLoadPriority(m_visible);

		while (!isInit)
		{
			yield return null;
		}

		if (m_visible)
		{
			// タブを初期化
			InitTab();

			// 最初のタブを開く
			PlayTabAnim(m_selectTabMain);

			// ステータスバーなど非表示
			Earth.TopUI.Status.DispOff();
			// The top UI hidden here is shown again in FinalizeScene.
			Earth.TopUI.Menu.DispOff();
			Earth.TopUI.Kirakira.DispOff();

			if (m_OpenCallBack != null)
			{
				m_OpenCallBack();
			}

			// Only the first show fades out, one frame after the tab setup; later shows find
			// fadenum at 1 and skip it, so FinalizeScene fades in exactly once.
			if (fadenum == 0)
			{
				yield return null;
				fadenum++;
				SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this);
			}
		}
		else
		{
			// With NONE as the exception, every list is hidden.
			CloseAllIconList(eTabMain.NONE);
		}

		uiUtil.SetActive(m_win, m_visible);
		// Turns the touch events under this scene on or off to match visibility.
		euiButton.SetTouchEventEnable(m_transform, m_visible, true);

		// リストをロード
		LoadList(eTabMain.ALL);
	}

	/// <summary>
	/// Opens a main tab: hides the other categories' lists, shows only the matching sub-tab header,
	/// shows or hides the monster list, and replays the remembered sub-tab so its list appears.
	/// </summary>
	private void PlayTabAnim(eTabMain tabMain)
	{
		m_selectTabMain = tabMain;

		// リストを閉じる
		CloseAllIconList(m_selectTabMain);

		// 防具のラインとバックを非表示
		uiUtil.SetActive(m_equipBack.back.gameObject, tabMain == eTabMain.EQUIP);
		uiUtil.SetActive(m_equipBack.line.gameObject, tabMain == eTabMain.EQUIP);

		// スキルのラインとバックを非表示
		uiUtil.SetActive(m_skillBack.back.gameObject, tabMain == eTabMain.SKILL);
		uiUtil.SetActive(m_skillBack.line.gameObject, tabMain == eTabMain.SKILL);

		// アイテムのラインとバックを非表示
		uiUtil.SetActive(m_itemBack.back.gameObject, tabMain == eTabMain.ITEM);
		uiUtil.SetActive(m_itemBack.line.gameObject, tabMain == eTabMain.ITEM);

		// モンスターリストを開く
		if (m_iconListMonster != null)
		{
			if (tabMain == eTabMain.MONSTER)
			{
				m_iconListMonster.ChangeLoadPriority(10);
				m_iconListMonster.Disp();
			}
			else
			{
				m_iconListMonster.DispOff();
				m_iconListMonster.ChangeLoadPriority(50);
			}
		}

		// アイコン再生
		if (m_tabOffsetMain != null && tabMain > eTabMain.NONE && tabMain < eTabMain.ALL)
		{
			// Animation names come from the enum value, e.g. SKILL (3) plays Tab03; NONE and ALL
			// play nothing.
			uiUtil.PlayAnim(m_tabOffsetMain.transform, "Tab0"+ (int)tabMain);
		}
		
		// 防具再生
		if (m_tabOffsetEquip != null)
		{
			uiUtil.SetActive(m_tabOffsetEquip, tabMain == eTabMain.EQUIP);
			if (tabMain == eTabMain.EQUIP)
			{
				// Reopens the remembered equipment sub-tab instead of resetting to WEAPON.
				PlayTabAnim(m_selectTabEquip);
			}
		}

		// スキル再生
		if (m_tabOffsetSkill != null)
		{
			uiUtil.SetActive(m_tabOffsetSkill, tabMain == eTabMain.SKILL);
			if (tabMain == eTabMain.SKILL)
			{
				PlayTabAnim(m_selectTabSkill);
			}
		}

		// アイテム再生
		if (m_tabOffsetItem != null)
		{
			uiUtil.SetActive(m_tabOffsetItem, tabMain == eTabMain.ITEM);
			if (tabMain == eTabMain.ITEM)
			{
				PlayTabAnim(m_selectTabItem);
			}
		}
	}
	/// <summary>
	/// Shows only the chosen equipment list at priority 10 and hides the others at 50; only lists
	/// already created by LoadList are affected.
	/// </summary>
	private void PlayTabAnim(eTabEquip tabSub)
	{
		m_selectTabEquip = tabSub;

		if (m_tabOffsetEquip != null && tabSub > eTabEquip.NONE && tabSub < eTabEquip.ALL)
		{
			// The animation index is the enum value minus 1, so WEAPON (1) plays SubTab00 and
			// ACCESSORY (6) plays SubTab05.
			uiUtil.PlayAnim(m_tabOffsetEquip.transform, "SubTab0" + ((int)tabSub - 1));		// 防具種類は0スタートなので引いてる
		}

		foreach (eTabEquip tab in m_iconListEquip.Keys)
		{
			if (tab == tabSub)
			{
				m_iconListEquip[tab].ChangeLoadPriorityBook(10);
				m_iconListEquip[tab].Disp();
			}
			else
			{
				m_iconListEquip[tab].DispOff();
				m_iconListEquip[tab].ChangeLoadPriorityBook(50);
			}
		}
	}
	private void PlayTabAnim(eTabSkill tabSub)
	{
		m_selectTabSkill = tabSub;

		if (m_tabOffsetSkill != null && tabSub > eTabSkill.NONE && tabSub < eTabSkill.ALL)
		{
			// The skill animation index is the enum value itself, e.g. DEFENCE (5) plays
			// Skill_Tab05.
			uiUtil.PlayAnim(m_tabOffsetSkill.transform, "Skill_Tab0" + (int)tabSub);
		}

		foreach (eTabSkill tab in m_iconListSkill.Keys)
		{
			if (tab == tabSub)
			{
				m_iconListSkill[tab].ChangeLoadPriorityBook(10);
				m_iconListSkill[tab].Disp();
			}
			else
			{
				m_iconListSkill[tab].DispOff();
				m_iconListSkill[tab].ChangeLoadPriorityBook(50);
			}
		}
	}
	private void PlayTabAnim(eTabItem tabSub)
	{
		m_selectTabItem = tabSub;

		if (m_tabOffsetItem != null && tabSub > eTabItem.NONE && tabSub < eTabItem.ALL)
		{
			// The item animation index is the enum value itself, e.g. IMPORTANT (4) plays
			// SubTab04.
			uiUtil.PlayAnim(m_tabOffsetItem.transform, "SubTab0" + (int)tabSub);
		}

		foreach (eTabItem tab in m_iconListItem.Keys)
		{
			if (tab == tabSub)
			{
				m_iconListItem[tab].ChangeLoadPriorityBook(10);
				m_iconListItem[tab].Disp();
			}
			else
			{
				m_iconListItem[tab].DispOff();
				m_iconListItem[tab].ChangeLoadPriorityBook(50);
			}
		}
	}

	/// <summary>
	/// Hides the lists of every main tab except notClose; lists are only hidden, never ended, so
	/// they keep their loaded contents.
	/// </summary>
	private void CloseAllIconList(eTabMain notClose)
	{
		if (notClose != eTabMain.MONSTER && m_iconListMonster != null)
		{
			m_iconListMonster.DispOff();
		}
		
		if (notClose != eTabMain.EQUIP)
		{
			foreach (eTabEquip tab in m_iconListEquip.Keys)
			{
				m_iconListEquip[tab].DispOff();
			}
		}

		if (notClose != eTabMain.SKILL)
		{
			foreach (eTabSkill tab in m_iconListSkill.Keys)
			{
				m_iconListSkill[tab].DispOff();
			}
		}

		if (notClose != eTabMain.ITEM)
		{
			foreach (eTabItem tab in m_iconListItem.Keys)
			{
				m_iconListItem[tab].DispOff();
			}
		}
	}

	//=========================
	//タブ
	//=========================
	private void OnTouchTabMain(GameObject obj)
	{
		// Maps the touched button back to its tab key; a button that is not a main tab does
		// nothing.
		foreach (var tab in m_tabMain)
		{
			if (obj == tab.Value)
			{
				SetTabMain(tab.Key);
				break;
			}
		}
	}

	private void OnTouchTabSub(GameObject obj)
	{
		// Only the sub-tabs of the open main tab are matched; a touch while MONSTER is open, which
		// has no sub-tabs, does nothing.
		switch (m_selectTabMain)
		{
		case eTabMain.EQUIP:
			foreach (var tab in m_tabProtector)
			{
				if (obj == tab.Value)
				{
					SetTabSub(tab.Key);
					break;
				}
			}
			break;
		case eTabMain.SKILL:
			foreach (var tab in m_tabSkill)
			{
				if (obj == tab.Value)
				{
					SetTabSub(tab.Key);
					break;
				}
			}
			break;
		case eTabMain.ITEM:
			foreach (var tab in m_tabItem)
			{
				if (obj == tab.Value)
				{
					SetTabSub(tab.Key);
					break;
				}
			}
			break;
		}
	}

	//---- メイン ----//
	private void SetTabMain(eTabMain tabMain)
	{
		// Tapping the already open tab skips the animation and list switch but still refreshes
		// load priorities.
		if (m_selectTabMain != tabMain)
		{
			PlayTabAnim(tabMain);
		}

		// While visible, SetLoadPriority then raises the unselected lists that PlayTabAnim dropped
		// to 50 up to 40.
		m_selectTabMain = tabMain;

		/*
		 * 使いまわしてるリストが多いので、ロード優先度をちゃんと
		 * 変えてあげないとダウンロードがめちゃくちゃ。
		 */
		SetLoadPriority(m_visible);
	}

	//---- 防具 ----//
	private void SetTabSub(eTabEquip tabSub)
	{
		// Same pattern as SetTabMain: switch lists only on a change, then refresh priorities so
		// the new selection gets 10.
		if (m_selectTabEquip != tabSub)
		{
			PlayTabAnim(tabSub);
		}

		m_selectTabEquip = tabSub;

		/*
		 * 使いまわしてるリストが多いので、ロード優先度をちゃんと
		 * 変えてあげないとダウンロードがめちゃくちゃ。
		 */
		SetLoadPriority(m_visible);
	}

	//---- スキル ----//
	private void SetTabSub(eTabSkill tabSub)
	{
		// Same pattern for skill sub-tabs: switch only on a change, then refresh priorities.
		if (m_selectTabSkill != tabSub)
		{
			PlayTabAnim(tabSub);
		}

		m_selectTabSkill = tabSub;

		/*
		 * 使いまわしてるリストが多いので、ロード優先度をちゃんと
		 * 変えてあげないとダウンロードがめちゃくちゃ。
		 */
		SetLoadPriority(m_visible);
	}

	//---- アイテム ----//
	private void SetTabSub(eTabItem tabSub)
	{
		// Same pattern for item sub-tabs: switch only on a change, then refresh priorities.
		if (m_selectTabItem != tabSub)
		{
			PlayTabAnim(tabSub);
		}

		m_selectTabItem = tabSub;

		/*
		 * 使いまわしてるリストが多いので、ロード優先度をちゃんと
		 * 変えてあげないとダウンロードがめちゃくちゃ。
		 */
		SetLoadPriority(m_visible);
	}

	/// <summary>
	/// Does nothing until the footer labels have been found in Init. The count is zero-padded to
	/// three digits, e.g. now 7 and max 120 give 007/120; values of 1000 or more print all their
	/// digits.
	/// </summary>
	public void UpdateFotter(int now, int max)
	{
		if (m_fotter == null) return;
		if (m_fotter.numLabel1 == null) return;
		if (m_fotter.numLabel2 == null) return;

		uiUtil.SetLabelMsg(m_fotter.numLabel1, "SYS_MENU_BOK_0001");
		uiUtil.SetLabelMsg(m_fotter.numLabel2, now.ToString("000") + "/" + max.ToString("000"));
	}

	#region 変換系
	// カテゴリ
	eEQUIPMENT_PART GetCategory(eTabEquip tab)
	{
		// Maps a sub-tab to the equipment part its list shows; NONE, ALL and any other value fall
		// back to WEAPON.
		switch (tab)
		{
		case eTabEquip.WEAPON:
			return eEQUIPMENT_PART.WEAPON;
		case eTabEquip.SHIELD:
			return eEQUIPMENT_PART.SHIELD;
		case eTabEquip.HEAD:
			return eEQUIPMENT_PART.HEAD;
		case eTabEquip.UPBODY:
			return eEQUIPMENT_PART.UPBODY;
		case eTabEquip.LOWBODY:
			return eEQUIPMENT_PART.LOWBODY;
		case eTabEquip.ACCESSORY:
			return eEQUIPMENT_PART.ACCESSORY;
		}
		return eEQUIPMENT_PART.WEAPON;
	}

	//  カテゴリ方向
	eSKILL_CATEGORY GetCategory(eTabSkill tab)
	{
		// Maps a sub-tab to its skill category; NONE, ALL and any other value fall back to DEF.
		switch (tab)
		{
		case eTabSkill.ATTACK1:
			return eSKILL_CATEGORY.ATK1;
		case eTabSkill.SUPPORT1:
			return eSKILL_CATEGORY.SUP1;
		case eTabSkill.ATTACK2:
			return eSKILL_CATEGORY.ATK2;
		case eTabSkill.SUPPORT2:
			return eSKILL_CATEGORY.SUP2;
		case eTabSkill.DEFENCE:
			return eSKILL_CATEGORY.DEF;
		}
		return eSKILL_CATEGORY.DEF;
	}

	/// <summary>
	/// Maps a sub-tab to its item category; IMPORTANT maps to PRECIOUS, which is also the fallback
	/// for NONE and ALL.
	/// </summary>
	eITEMCATEGORY GetCategory(eTabItem tab)
	{
		switch( tab )
		{
		case eTabItem.TOOL:
			return eITEMCATEGORY.TOOL;
		case eTabItem.FOOD:
			return eITEMCATEGORY.FOOD;
		case eTabItem.MATERIAL:
			return eITEMCATEGORY.MATERIAL;
		case eTabItem.IMPORTANT:
			return eITEMCATEGORY.PRECIOUS;
		}
		return eITEMCATEGORY.PRECIOUS;
	}
	#endregion

	private void OnTouchBack(GameObject obj)
	{
		// The back button ends the scene directly, which leads into the same teardown as hiding
		// it.
		EndScene();
	}
}
