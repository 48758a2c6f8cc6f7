/*
 * Runs a full-screen inventory menu with four main tabs: weapons, protectors, skills and items.
 * Each of the last three has sub tabs, and every tab or sub tab owns its own icon-list scene.
 * SceneMain computes the scale, loads the window prefab and footer, and waits for both. Init then
 * finds the tab objects, lays them out and wires the buttons, and LoadList creates the list scenes
 * lazily. SetVisible restarts CoroutineSetVisible, which shows or hides the window, footer and
 * lists. The m_selectTab* fields hold the current selection and drive PlayTabAnim, which shows one
 * list, hides the rest and adjusts load priorities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A scene object whose lifetime runs from SceneMain (build) through FinalizeScene (release), with
/// SetVisible toggling it in between.
/// </summary>
public class euiItem : euiScene
{
	/// <summary>
	/// Values 1 to 4 must stay consecutive and in this order. PlayTabAnim builds animation names as
	/// "tab" plus the numeric value, and each value also pairs with header object TabN. NONE and
	/// ALL act as bounds and as the "no tab" and "every tab" arguments.
	/// </summary>
	public enum eTabMain
	{
		NONE = 0,
		WEAPON,
		PROTECTOR,
		SKILL,
		ITEM,
		ALL,
	}

	/// <summary>
	/// HEAD to ACCESSORY are 1 to 5 and map to SubTab1 to SubTab5 and to animations "subtab1" to
	/// "subtab5". LoadList loops from HEAD up to, but not including, ALL.
	/// </summary>
	public enum eTabProtector
	{
		NONE = 0,
		HEAD,
		UPBODY,
		LOWBODY,
		SHIELD,
		ACCESSORY,
		ALL,
	}

	/// <summary>
	/// ATTACK1 to DEFENCE are 1 to 5, pairing with SubTab1 to SubTab5 and "subtabN" animations.
	/// They are looped from ATTACK1 up to, but not including, ALL.
	/// </summary>
	public enum eTabSkill
	{
		NONE = 0,
		ATTACK1,
		SUPPORT1,
		ATTACK2,
		SUPPORT2,
		DEFENCE,
		ALL,
	}

	/// <summary>
	/// TOOL to IMPORTANT are 1 to 4, pairing with SubTab1 to SubTab4 and "subtabN" animations.
	/// LoadList loops up to, but not including, ALL.
	/// </summary>
	public enum eTabItem
	{
		NONE = 0,
		TOOL,
		FOOD,
		MATERIAL,
		IMPORTANT,
		ALL,
	}

	
	//座標
	Vector3 ScreenNow = new Vector3(uiUtil.screenWidth, uiUtil.screenHeight);
	/// <summary>
	/// Reference window size in layout units; InitScale divides the computed WinSize by it to get
	/// WinScale.
	/// </summary>
	Vector3 WinBase = new Vector3(540, 500);
	/// <summary>
	/// The vertical margins and bar heights are in layout units. InitScale and LoadList subtract
	/// them from the screen height divided by ScaleMin.
	/// </summary>
	float SPACE_HEAD = 75f;
	float SPACE_BOTTOM = 115;
	float FOOTER_HEIGHT = 75;
	float HEADER_HEIGHT = 87;
	float SUBHEADER_HEIGHT = 78f;

	/// <summary>
	/// Per-axis ratio of the current screen to the base resolution. It is evaluated once when the
	/// field is initialised, not on each show.
	/// </summary>
	Vector3 Scale = new Vector3(uiUtil.screenWidth / uiUtil.screenBaseWidth, euiLayoutBase.screenHeight / uiUtil.screenBaseHeight);
	/// <summary>
	/// Set by InitScale to the smaller of Scale.x and Scale.y, so uniform scaling by it keeps the
	/// layout inside both screen axes.
	/// </summary>
	float ScaleMin = 1f;
	Vector3 ScaleDiff = new Vector3(1, 1);

	/// <summary>
	/// WinSize is the window area in layout units, and WinScale is that size relative to WinBase;
	/// both are filled by InitScale.
	/// </summary>
	Vector3 WinScale = new Vector3(1, 1);
	Vector3 WinSize = new Vector3(0, 0);

	//ウィンドウ
	nguiObject m_win;

	//1層
	GameObject m_tab1Obj;
	/// <summary>
	/// Header tab button objects, filled by GetPartsOfAssetBundle. OnTouchTabMain matches a touched
	/// object against these values by identity.
	/// </summary>
	Dictionary<eTabMain, GameObject> m_tabMain = new Dictionary<eTabMain, GameObject>();

	//2層
	GameObject m_tabOffsetMain;
	/// <summary>
	/// Roots of the protector, skill and item sub-tab bars. PlayTabAnim activates only the one
	/// whose main tab is selected.
	/// </summary>
	GameObject m_tabOffsetProtector;
	GameObject m_tabOffsetSkill;
	GameObject m_tabOffsetItem;

	/// <summary>
	/// Sub-tab button objects per group. They are filled with Dictionary.Add, so
	/// GetPartsOfAssetBundle can run only once per instance.
	/// </summary>
	Dictionary<eTabProtector, GameObject> m_tabProtector = new Dictionary<eTabProtector, GameObject>();
	Dictionary<eTabSkill, GameObject> m_tabSkill = new Dictionary<eTabSkill, GameObject>();
	Dictionary<eTabItem, GameObject> m_tabItem = new Dictionary<eTabItem, GameObject>();

	//フッター
	euiItemListFotter m_fotter;


	//リスト表示領域
	euiEquipIconList m_iconListWeapon;
	/// <summary>
	/// List scenes keyed by sub tab and created lazily by LoadList. A key is present only once its
	/// list exists, so every loop over these dictionaries touches only lists already built.
	/// </summary>
	Dictionary<eTabProtector, euiEquipIconList> m_iconListProtector = new Dictionary<eTabProtector, euiEquipIconList>();
	Dictionary<eTabSkill, euiSkillIconList> m_iconListSkill = new Dictionary<eTabSkill, euiSkillIconList>();
	Dictionary<eTabItem, euiItemIconList> m_iconListItem = new Dictionary<eTabItem, euiItemIconList>();

	//コルーチン
	IEnumerator m_corVisible;

	//選択中のタブ
	eTabMain m_selectTabMain = (eTabMain)(-1);
	/// <summary>
	/// The value -1 is none of the enum members, so until InitTab runs, no tab counts as selected
	/// and the first SetTab call always sees a change.
	/// </summary>
	eTabProtector m_selectTabProtector = (eTabProtector)(-1);
	eTabSkill m_selectTabSkill = (eTabSkill)(-1);
	eTabItem m_selectTabItem = (eTabItem)(-1);

	/// <summary>
	/// Read-only views of the current selection, updated by InitTab, PlayTabAnim and the SetTab
	/// methods.
	/// </summary>
	public eTabMain SelectMainCategory { get { return m_selectTabMain; } }
	public eTabProtector SelectProtectorCategory { get { return m_selectTabProtector; } }
	public eTabSkill SelectSkillCategory { get { return m_selectTabSkill; } }
	public eTabItem SelectItemCategory { get { return m_selectTabItem; } }



	//-------------------------------------------------------------------------
	//	生成
	//-------------------------------------------------------------------------
	[global::System.Reflection.Obfuscation(Exclude = true)]
	void LoadScene<T>() where T : euiScene
	{
		// Reuses a scene the manager already holds; otherwise it adds one and starts it.
		T scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<T>();
		if (scene == null)
		{
			scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<T>(-1);
			scene.StartScene();
		}
	}

	[global::System.Reflection.Obfuscation(Exclude = true)]
	void UnloadScene<T>() where T : euiScene
	{
		// Ends the scene only if the manager has one; otherwise does nothing.
		T scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<T>();
		if (scene != null)
		{
			scene.EndScene();
		}
	}

	[global::System.Reflection.Obfuscation(Exclude = true)]
	void DispOffScene<T>() where T : euiScene
	{
		// Hides the scene without ending it, and only if it exists.
		T scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<T>();
		if (scene != null)
		{
			scene.DispOff();
		}
	}

	//-------------------------------------------------------------------------
	//	消去
	//-------------------------------------------------------------------------
	protected override void FinalizeScene()
	{
		//コルーチン
		if (m_corVisible != null) CoroutineMng.Stop(m_corVisible);

		// The coroutine is stopped first so CoroutineSetVisible cannot touch lists or the footer
		// while they are being ended here.
		UnloadItemList();

		//ウィンドウ
		if (m_win != null)
		{
			// Fields are nulled after Unload so the null guards in Load and the coroutine see them
			// as gone.
			m_win.Unload();
			m_win = null;
		}
		//フッター
		if (m_fotter != null)
		{
			m_fotter.Unload();
			m_fotter = null;
		}

		// Also ends the detail and sort scenes, whichever exist; for any that do not, UnloadScene
		// does nothing.
		this.UnloadScene<euiItemDetail>();
		this.UnloadScene<euiSkillDetail>();
		this.UnloadScene<euiEquipDetail>();
		this.UnloadScene<euiItemSort>();

		// A full collection runs last, after every scene and asset above has been released.
		SystemUtil.RunFullGC();
	}
	/// <summary>
	/// Ends every list scene created so far. The dictionaries themselves are left holding the ended
	/// scenes.
	/// </summary>
	void UnloadItemList()
	{
		if (m_iconListWeapon != null) m_iconListWeapon.EndScene();

		foreach (euiEquipIconList list in m_iconListProtector.Values)
		{
			list.EndScene();
		}
		foreach (euiSkillIconList list in m_iconListSkill.Values)
		{
			list.EndScene();
		}
		foreach (euiItemIconList list in m_iconListItem.Values)
		{
			list.EndScene();
		}
	}

	//-------------------------------------------------------------------------
	//	ローディング
	//-------------------------------------------------------------------------
	protected override IEnumerator SceneMain()
	{
		// isInit stays false until Init finishes. SetLoadPriority, UpdateSortBtn and
		// CoroutineSetVisible check it before touching tab state.
		isInit = false;

		// InitScale must run before Load and LoadList, since both read WinSize and ScaleMin.
		InitScale();
		Load();

		// Waits for the window asset, then stops the scene if it failed to load.
		if (!m_win.isLoaded) yield return WaitLoadObject(m_win);
		if (m_win.isError)
		{
			EndScene();
			yield return null;
		}

		while (!m_fotter.isLoaded) yield return new WaitForEndOfFrame();
		while (!m_fotter.isEnable) yield return new WaitForEndOfFrame();
		// The footer is polled until loaded and enabled, and an error ends the scene just as a
		// window error does.
		if (m_fotter.isError)
		{
			EndScene();
			yield return null;
		}

		// Init needs the loaded window to instantiate and search, so it comes after both waits.
		Init();
		isInit = true;

		// Only the weapon list is built here because WEAPON is the default tab.
		// CoroutineSetVisible builds the rest with LoadList(ALL).
		LoadList(eTabMain.WEAPON);
	}

	void InitScale()
	{
		// Example: Scale (1.5, 1.2) gives ScaleMin 1.2. The x branch then runs, so ScaleDiff
		// becomes (1.3, 1).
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

		// Example with a 1920x1080 screen and ScaleMin 1.2: WinSize.y = 900 - 75 - 115 - 87 - 75 +
		// 10 = 558, and WinScale.y = 558 / 500 = 1.116. WinSize.x = 1600, and WinScale.x = 1600 /
		// 540 ≈ 2.96.
		WinSize.y = ScreenNow.y / ScaleMin - SPACE_HEAD - SPACE_BOTTOM - HEADER_HEIGHT - FOOTER_HEIGHT + 10f;
		WinScale.y = WinSize.y / WinBase.y;
		WinSize.x = ScreenNow.x / ScaleMin;
		WinScale.x = WinSize.x / WinBase.x;
	}
	/// <summary>
	/// The root is scaled by ScaleMin, so child positions are given in screen units divided by
	/// ScaleMin. With 1080 and 1.2, the half height is 450, the window sits at y 375 and the footer
	/// at -450 + 115 + 75 = -260.
	/// </summary>
	void SetFullScreenSize()
	{
		Transform trans = null;
		m_transform.localScale = new Vector3(ScaleMin, ScaleMin);

		//ウィンドウ
		m_win.transform.localPosition = new Vector3(0f, ScreenNow.y / 2f / ScaleMin - SPACE_HEAD);
		//フッター
		if (m_fotter != null && m_fotter.Trans != null)
		{
			m_fotter.Trans.localPosition = new Vector3(0f, -ScreenNow.y / 2f / ScaleMin + SPACE_BOTTOM + FOOTER_HEIGHT);
		}
		//背景の高さ調節
		//Common_Obj以下
		trans = m_tabOffsetMain.transform.Find("Background_Obj/Background_Main");
		// Both main backgrounds are stretched by WinScale.y relative to their current scale, so a
		// second call would stretch them again. Init calls this once, right after instantiating
		// the window.
		trans.localScale = new Vector3(trans.localScale.x, trans.localScale.y * WinScale.y);
		//Item_UI_Offset/Tab1_Obj以下
		trans = m_win.transform.Find("Item_UI_Offset/Tab1_Obj/Background_Main");
		trans.localScale = new Vector3(trans.localScale.x, trans.localScale.y * WinScale.y);
		//上部余白の調整
		trans = m_tabOffsetMain.transform.Find("Background_Obj/Background_Top");
		// The top background and border get fixed positions and scales that do not depend on the
		// screen size.
		trans.localPosition = new Vector3(0f, -80f);
		trans.localScale = new Vector3(0.5f, 0.8f);
		trans = m_tabOffsetMain.transform.Find("Border_Top");
		trans.localScale = new Vector3(0.5f, 0.6f);
	}

	/// <summary>
	/// Each load is guarded by a null check, so calling Load again does not create a second window
	/// or footer.
	/// </summary>
	void Load()
	{
		if (m_win == null) m_win = LoadObject("Item_New_UI", 50);

		//フッター
		if (m_fotter == null)
		{
			// The footer is parented to this scene's transform and gets AutoHaveMsg before its
			// Load call.
			m_fotter = AddLayout<euiItemListFotter>(m_transform);
			m_fotter.AutoHaveMsg = true;
			m_fotter.Load();
		}

	}

	/// <summary>
	/// リスト生成
	/// </summary>
	void LoadList(euiItem.eTabMain loadonly = eTabMain.ALL)
	{
		// The 530 width is fixed, and the height is WinSize.y minus 10. With the 558 example, the
		// height is 548 and cPosY = 450 - 274 - 75 - 87 + 3 = 17.
		float WINDOW_WIDTH = 530;
		float WINDOW_HEIGHT = WinSize.y - 10;

		float cPosY = ScreenNow.y / ScaleMin / 2 - WINDOW_HEIGHT / 2 - SPACE_HEAD - HEADER_HEIGHT + 3f;

		// Passing ALL builds every missing list, and any other value builds only that group. Lists
		// that already exist are skipped and never resized or moved.
		if (loadonly == eTabMain.ALL || loadonly == eTabMain.WEAPON)
		{
			if (m_iconListWeapon == null)
			{
				m_iconListWeapon = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipIconList>(-1);
				//武具リスト
				m_iconListWeapon.SetWeaponListRectInfo(WINDOW_WIDTH, WINDOW_HEIGHT, cPosY);
				// Passing NONE makes GetCategory fall through to its default of
				// eEQUIPMENT_PART.WEAPON.
				m_iconListWeapon.m_category = GetCategory(eTabProtector.NONE);
				m_iconListWeapon.SetSortScene(eSORTSCENE.SORT_WEAPON);
				m_iconListWeapon.m_isDsipFavoriteBtn = true;
				m_iconListWeapon.m_useSort = true;

				// Each new list is started and hidden at once. PlayTabAnim later shows only the
				// one that is selected.
				m_iconListWeapon.StartScene();
				m_iconListWeapon.DispOff();
			}
		}
		// Sub-tab lists lose the sub header's height and move down by it. With the example, the
		// height is 470 and cPosY = 450 - 235 - 75 - 87 - 78 + 5 = -20.
		WINDOW_HEIGHT -= SUBHEADER_HEIGHT;
		cPosY = ScreenNow.y / ScaleMin / 2 - WINDOW_HEIGHT / 2 - SPACE_HEAD - HEADER_HEIGHT - SUBHEADER_HEIGHT + 5f;

		if (loadonly == eTabMain.ALL || loadonly == eTabMain.PROTECTOR)
		{
			// Builds one protector list per sub tab from HEAD to ACCESSORY, which relies on the
			// enum values being consecutive.
			for (eTabProtector tabSub = eTabProtector.HEAD; tabSub < eTabProtector.ALL; ++tabSub)
			{
				if (!m_iconListProtector.ContainsKey(tabSub))
				{
					m_iconListProtector[tabSub] = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipIconList>(-1);
					//防具リスト
					m_iconListProtector[tabSub].SetProtectorListRectInfo(WINDOW_WIDTH, WINDOW_HEIGHT, cPosY);
					m_iconListProtector[tabSub].m_category = GetCategory(tabSub);
					// Every protector sub-tab list uses the SORT_SHIELD sort scene.
					m_iconListProtector[tabSub].SetSortScene(eSORTSCENE.SORT_SHIELD);
					m_iconListProtector[tabSub].m_isDsipFavoriteBtn = true;
					m_iconListProtector[tabSub].m_useSort = true;

					m_iconListProtector[tabSub].StartScene();
					m_iconListProtector[tabSub].DispOff();
				}
			}
		}

		if (loadonly == eTabMain.ALL || loadonly == eTabMain.SKILL)
		{
			for (eTabSkill tabSub = eTabSkill.ATTACK1; tabSub < eTabSkill.ALL; ++tabSub)
			{
				if (!m_iconListSkill.ContainsKey(tabSub))
				{
					// Builds one skill list per sub tab, each filtered by the skill category that
					// GetCategory maps from the tab.
					m_iconListSkill[tabSub] = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiSkillIconList>(-1);
					//スキルリスト
					m_iconListSkill[tabSub].SetListRectInfo(WINDOW_WIDTH, WINDOW_HEIGHT, cPosY);
					m_iconListSkill[tabSub].m_category = GetCategory(tabSub);
					m_iconListSkill[tabSub].SetSortScene(eSORTSCENE.SORT_SKILL);
					m_iconListSkill[tabSub].m_isDsipFavoriteBtn = true;
					m_iconListSkill[tabSub].m_useSort = true;

					m_iconListSkill[tabSub].StartScene();
					m_iconListSkill[tabSub].DispOff();
				}
			}
		}

		if (loadonly == eTabMain.ALL || loadonly == eTabMain.ITEM)
		{
			for (eTabItem tabSub = eTabItem.TOOL; tabSub < eTabItem.ALL; ++tabSub)
			{
				if (!m_iconListItem.ContainsKey(tabSub))
				{
					// Item lists use SORT_ITEM, and unlike the others they do not set
					// m_isDsipFavoriteBtn.
					m_iconListItem[tabSub] = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemIconList>(-1);
					//アイテムリスト
					m_iconListItem[tabSub].SetListRectInfo(WINDOW_WIDTH, WINDOW_HEIGHT, cPosY);
					m_iconListItem[tabSub].m_category = GetCategory(tabSub);
					m_iconListItem[tabSub].SetSortScene(eSORTSCENE.SORT_ITEM);
					m_iconListItem[tabSub].m_useSort = true;

					m_iconListItem[tabSub].StartScene();
					m_iconListItem[tabSub].DispOff();
				}
			}
		}
	}

	/// <summary>
	/// 選択してるウインドウのロード優先順位を上げる
	/// </summary>
	/// <param name="disp"></param>
	void SetLoadPriority(bool disp)
	{
		// When shown, the window and footer get 10. The selected list gets 10 and every other
		// built list gets 40, the same values PlayTabAnim uses. When hidden, everything gets 50.
		if (disp)
		{
			if (m_win != null)
			{
				euiLayoutBase.ChangeLoadPriority(m_win, 10);
			}
			if (m_fotter != null) m_fotter.ChangeLoadPriority(10);
			// Before Init the selection fields are still -1, so only the window and footer are
			// adjusted.
			if (!isInit) return;

			if (m_iconListWeapon != null)
			{
				if (m_selectTabMain == eTabMain.WEAPON) m_iconListWeapon.ChangeLoadPriority(10);
				else m_iconListWeapon.ChangeLoadPriority(40);
			}

			if (m_iconListProtector != null)
			{
				foreach (eTabProtector tabSub in m_iconListProtector.Keys)
				{
					// A protector list gets 10 only if PROTECTOR is the main tab and its key is
					// the selected sub tab; any other protector list gets 40.
					if (m_selectTabMain == eTabMain.PROTECTOR && tabSub == m_selectTabProtector)
					{
						m_iconListProtector[tabSub].ChangeLoadPriority(10);
					}
					else
					{
						m_iconListProtector[tabSub].ChangeLoadPriority(40);
					}
				}
			}

			if (m_iconListSkill != null)
			{
				foreach (eTabSkill tabSub in m_iconListSkill.Keys)
				{
					if (m_selectTabMain == eTabMain.SKILL && tabSub == m_selectTabSkill)
					{
						m_iconListSkill[tabSub].ChangeLoadPriority(10);
					}
					else
					{
						m_iconListSkill[tabSub].ChangeLoadPriority(40);
					}
				}
			}

			if (m_iconListItem != null)
			{
				foreach (eTabItem tabSub in m_iconListItem.Keys)
				{
					if (m_selectTabMain == eTabMain.ITEM && tabSub == m_selectTabItem)
					{
						m_iconListItem[tabSub].ChangeLoadPriority(10);
					}
					else
					{
						m_iconListItem[tabSub].ChangeLoadPriority(40);
					}
				}
			}
		}
		else
		{
			// Hiding drops every built list to 50, whatever tab is selected.
			if (m_win != null)
			{
				euiLayoutBase.ChangeLoadPriority(m_win, 50);
			}
			if (m_fotter != null) m_fotter.ChangeLoadPriority(50);

			if (m_iconListWeapon != null) m_iconListWeapon.ChangeLoadPriority(50);

			if (m_iconListProtector != null)
			{
				foreach (eTabProtector tabSub in m_iconListProtector.Keys)
				{
					m_iconListProtector[tabSub].ChangeLoadPriority(50);
				}
			}

			if (m_iconListSkill != null)
			{
				foreach (eTabSkill tabSub in m_iconListSkill.Keys)
				{
					m_iconListSkill[tabSub].ChangeLoadPriority(50);
				}
			}

			if (m_iconListItem != null)
			{
				foreach (eTabItem tabSub in m_iconListItem.Keys)
				{
					m_iconListItem[tabSub].ChangeLoadPriority(50);
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	//	初期化
	//-------------------------------------------------------------------------
	void Init()
	{
		//とりあえずパーツ取ってやる
		m_win.Instantiate(gameObject);

		// The instantiated window stays inactive until CoroutineSetVisible activates it.
		uiUtil.SetActive(m_win, false);

		// Fills the tab fields that SetFullScreenSize, SetButtonEvent, InitAnim and the tab
		// methods use, so it must run before them.
		GetPartsOfAssetBundle();

		//メニューUI
		if (m_fotter != null) uiUtil.SetParent(m_fotter.transform, m_transform);

		// Layout runs before the buttons and animations are set up, and InitTab runs last to set
		// the default selection.
		SetFullScreenSize();
		SetButtonEvent();
		InitAnim();
		InitTab();
	}

	//アセットバンドルからパーツを取得
	bool GetPartsOfAssetBundle()
	{
		// Every object is found by a fixed path inside the window prefab. Labels get localised
		// text by message key.
		m_tab1Obj = euiLayoutBase.FindGameObject(m_win.transform, "Item_UI_Offset/Tab1_Obj");

		m_tabOffsetMain = euiLayoutBase.FindGameObject(m_win.transform, "Item_UI_Offset/Common_Obj");
		Transform trans = m_tabOffsetMain.transform;

		m_tabMain.Add(eTabMain.WEAPON, euiLayoutBase.FindGameObject(trans, "Header_Obj/Tab1"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Header_Obj/Tab1/Tab_Label"), "SYS_ITEM_CAT_7");
		m_tabMain.Add(eTabMain.PROTECTOR, euiLayoutBase.FindGameObject(trans, "Header_Obj/Tab2"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Header_Obj/Tab2/Tab_Label"), "SYS_ITEM_CAT_6");
		m_tabMain.Add(eTabMain.SKILL, euiLayoutBase.FindGameObject(trans, "Header_Obj/Tab3"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Header_Obj/Tab3/Tab_Label"), "SYS_SKILL");
		m_tabMain.Add(eTabMain.ITEM, euiLayoutBase.FindGameObject(trans, "Header_Obj/Tab4"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Header_Obj/Tab4/Tab_Label"), "SYS_ITEM_CAT_1");

		m_tabOffsetProtector = euiLayoutBase.FindGameObject(m_win.transform, "Item_UI_Offset/Tab2_Obj");
		trans = m_tabOffsetProtector.transform;
		m_tabProtector.Add(eTabProtector.HEAD, euiLayoutBase.FindGameObject(trans, "SubTab2_Obj/SubTab1"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab2_Obj/SubTab1/SubTab_Label"), "SYS_ITEM_CAT_8");
		m_tabProtector.Add(eTabProtector.UPBODY, euiLayoutBase.FindGameObject(trans, "SubTab2_Obj/SubTab2"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab2_Obj/SubTab2/SubTab_Label"), "SYS_ITEM_CAT_9");
		m_tabProtector.Add(eTabProtector.LOWBODY, euiLayoutBase.FindGameObject(trans, "SubTab2_Obj/SubTab3"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab2_Obj/SubTab3/SubTab_Label"), "SYS_ITEM_CAT_10");
		m_tabProtector.Add(eTabProtector.SHIELD, euiLayoutBase.FindGameObject(trans, "SubTab2_Obj/SubTab4"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab2_Obj/SubTab4/SubTab_Label"), "SYS_ITEM_CAT_11");
		m_tabProtector.Add(eTabProtector.ACCESSORY, euiLayoutBase.FindGameObject(trans, "SubTab2_Obj/SubTab5"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab2_Obj/SubTab5/SubTab_Label"), "SYS_ITEM_CAT_12TAB");

		m_tabOffsetSkill = euiLayoutBase.FindGameObject(m_win.transform, "Item_UI_Offset/Tab3_Obj");
		trans = m_tabOffsetSkill.transform;
		m_tabSkill.Add(eTabSkill.ATTACK1, euiLayoutBase.FindGameObject(trans, "SubTab3_Obj/SubTab1"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab3_Obj/SubTab1/SubTab_Label"), "SYS_SKILL_CATE_1");
		m_tabSkill.Add(eTabSkill.SUPPORT1, euiLayoutBase.FindGameObject(trans, "SubTab3_Obj/SubTab2"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab3_Obj/SubTab2/SubTab_Label"), "SYS_SKILL_CATE_2");
		m_tabSkill.Add(eTabSkill.ATTACK2, euiLayoutBase.FindGameObject(trans, "SubTab3_Obj/SubTab3"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab3_Obj/SubTab3/SubTab_Label"), "SYS_SKILL_CATE_3");
		m_tabSkill.Add(eTabSkill.SUPPORT2, euiLayoutBase.FindGameObject(trans, "SubTab3_Obj/SubTab4"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab3_Obj/SubTab4/SubTab_Label"), "SYS_SKILL_CATE_4");
		m_tabSkill.Add(eTabSkill.DEFENCE, euiLayoutBase.FindGameObject(trans, "SubTab3_Obj/SubTab5"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab3_Obj/SubTab5/SubTab_Label"), "SYS_SKILL_CATE_5");

		m_tabOffsetItem = euiLayoutBase.FindGameObject(m_win.transform, "Item_UI_Offset/Tab4_Obj");
		trans = m_tabOffsetItem.transform;
		m_tabItem.Add(eTabItem.TOOL, euiLayoutBase.FindGameObject(trans, "SubTab4_Obj/SubTab1"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab4_Obj/SubTab1/SubTab_Label"), "SYS_ITEM_CAT_1");
		m_tabItem.Add(eTabItem.FOOD, euiLayoutBase.FindGameObject(trans, "SubTab4_Obj/SubTab2"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab4_Obj/SubTab2/SubTab_Label"), "SYS_ITEM_CAT_5");
		m_tabItem.Add(eTabItem.MATERIAL, euiLayoutBase.FindGameObject(trans, "SubTab4_Obj/SubTab3"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab4_Obj/SubTab3/SubTab_Label"), "SYS_ITEM_CAT_3");
		m_tabItem.Add(eTabItem.IMPORTANT, euiLayoutBase.FindGameObject(trans, "SubTab4_Obj/SubTab4"));
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(trans, "SubTab4_Obj/SubTab4/SubTab_Label"), "SYS_ITEM_CAT_4");

		//チェック
		bool isNull = false;
		// The lambda sets the captured flag on any null reference. Unity's == null also counts
		// destroyed objects, so the method returns false if any root or tab is missing.
		Action<UnityEngine.Object> check = (UnityEngine.Object val) => { if (val == null) isNull = true; };

		check(m_tabOffsetMain);
		foreach (KeyValuePair<eTabMain, GameObject> pair in m_tabMain)
		{
			check(pair.Value);
		}

		check(m_tabOffsetProtector);
		foreach (KeyValuePair<eTabProtector, GameObject> pair in m_tabProtector)
		{
			check(pair.Value);
		}

		check(m_tabOffsetSkill);
		foreach (KeyValuePair<eTabSkill, GameObject> pair in m_tabSkill)
		{
			check(pair.Value);
		}

		check(m_tabOffsetItem);
		foreach (KeyValuePair<eTabItem, GameObject> pair in m_tabItem)
		{
			check(pair.Value);
		}

		// True only when every tab root and every tab object in the dictionaries was found.
		return !isNull;
	}

	/// <summary>
	/// ボタンイベントを登録
	/// </summary>
	void SetButtonEvent()
	{
		// All three sub-tab groups share OnTouchTabSub, which uses the current main tab to decide
		// which dictionary to search.
		foreach (KeyValuePair<eTabMain, GameObject> pair in m_tabMain)
		{
			euiButton.AddTouchEvent(pair.Value, EarthUIButton.Trigger.OnPress, OnTouchTabMain);
		}
		foreach (KeyValuePair<eTabProtector, GameObject> pair in m_tabProtector)
		{
			euiButton.AddTouchEvent(pair.Value, EarthUIButton.Trigger.OnPress, OnTouchTabSub);
		}

		foreach (KeyValuePair<eTabSkill, GameObject> pair in m_tabSkill)
		{
			euiButton.AddTouchEvent(pair.Value, EarthUIButton.Trigger.OnPress, OnTouchTabSub);
		}
		foreach (KeyValuePair<eTabItem, GameObject> pair in m_tabItem)
		{
			euiButton.AddTouchEvent(pair.Value, EarthUIButton.Trigger.OnPress, OnTouchTabSub);
		}

		// The close button is optional. When present, it also becomes the back button and gets a
		// null sound effect.
		Transform trans = m_win.transform.FindChild("Item_UI_Offset/Close_Button");
		if (trans != null)
		{
			euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnPress, OnTouchClose);
			euiButton.SetBackButton(trans);
			euiButton.SetSE(trans, null);
		}
	}

	/// <summary>
	/// アニメを初期化
	/// </summary>
	public void InitAnim()
	{
		//全面タブアニメ
		uiUtil.InitAnim(m_tabOffsetMain.transform, new string[4] { "tab1", "tab2", "tab3", "tab4" });
		//武具マルチタブ
		uiUtil.InitAnim(m_tabOffsetProtector.transform, new string[5] { "subtab1", "subtab2", "subtab3", "subtab4", "subtab5" });

		//スキルマルチタブ
		uiUtil.InitAnim(m_tabOffsetSkill.transform, new string[5] { "subtab1", "subtab2", "subtab3", "subtab4", "subtab5" });

		//アイテムマルチタブ
		uiUtil.InitAnim(m_tabOffsetItem.transform, new string[4] { "subtab1", "subtab2", "subtab3", "subtab4" });

	}

	/// <summary>
	/// 表示をデフォルトに戻す
	/// </summary>
	void InitTab()
	{
		// Resets to the weapon tab and the first sub tab of each group. It runs from Init and
		// again on every show, so reopening the menu does not keep the earlier tabs.
		m_selectTabMain = eTabMain.WEAPON;
		m_selectTabProtector = eTabProtector.HEAD;
		m_selectTabSkill = eTabSkill.ATTACK1;
		m_selectTabItem = eTabItem.TOOL;
	}


	/// <summary>
	/// Acts only when visibility changes. Any running visibility coroutine is stopped before a new
	/// one starts, so two never run at once.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;
			if (m_visible)
			{
				SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
			}
			else
			{
				SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
			}

			if (m_corVisible != null) CoroutineMng.Stop(m_corVisible);
			m_corVisible = CoroutineSetVisible();
			CoroutineMng.Start(m_corVisible);
			// When hiding, EndScene is called right after the hide coroutine starts.
			if (!m_visible)
			{
				EndScene();
			}
		}
	}

	/// <summary>
	/// Visibility is judged by the window object's active state alone.
	/// </summary>
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}

	/// <summary>
	/// Waits until the window and footer references exist, then applies priorities for the new
	/// visibility. It waits for Init before any tab work.
	/// </summary>
	public IEnumerator CoroutineSetVisible()
	{
		while (m_win == null) yield return new WaitForEndOfFrame();
		while (m_fotter == null) yield return new WaitForEndOfFrame();

		//セットビジブルなどの処理はintが見えてから
		SetLoadPriority(m_visible);
		while (!isInit) yield return new WaitForEndOfFrame();

		if (m_visible)
		{
			//リストを作っておく
			LoadList(eTabMain.WEAPON);
			// Runs a second time so the weapon list just created by LoadList also gets its
			// priority.
			SetLoadPriority(m_visible);
			if (m_iconListWeapon != null)
			{
				while (!m_iconListWeapon.isInit) yield return new WaitForEndOfFrame();
			}

			// The switcher mode is set only after the weapon list reports isInit.
			SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Menu);

			// After a one-frame wait, the tabs are reset and the weapon tab is shown, which also
			// refreshes the footer, before the footer is displayed.
			yield return null;
			InitTab();

			PlayTabAnim(m_selectTabMain);
			UpdateFotter();

			m_fotter.Disp();
		}
		else
		{
			// NONE matches no group, so every list is hidden.
			CloseAllIconList(eTabMain.NONE);

			m_fotter.DispOff();

			DispOffScene<euiItemDetail>();
			DispOffScene<euiSkillDetail>();
			DispOffScene<euiEquipDetail>();
		}

		// The window is activated or deactivated only after the lists and footer have been
		// updated.
		uiUtil.SetActive(m_win, m_visible);

		if (m_visible)
		{
			//リストを作っておく
			yield return null;
			// The remaining lists are built one frame after the window appears. Each starts
			// hidden, and since WEAPON is selected, none of them is shown yet.
			LoadList(eTabMain.ALL);
		}

		// Touch input under this scene is enabled only while it is visible.
		euiButton.SetTouchEventEnable(m_transform, m_visible);

		yield break;
	}

	/// <summary>
	/// タブの切り替えアニメを再生
	/// </summary>
	/// <param name="tabMain"></param>
	void PlayTabAnim(eTabMain tabMain)
	{
		// The selection is stored first because CloseAllIconList, UpdateFotter and UpdateSortBtn
		// all read it.
		m_selectTabMain = tabMain;
		CloseAllIconList(m_selectTabMain);

		UpdateFotter();
		UpdateSortBtn();

		//リストを見えなく
		if (m_iconListWeapon != null)
		{
			// The weapon list and Tab1_Obj are shown only for WEAPON. Otherwise both are hidden,
			// and the list's priority drops to 40.
			if (tabMain == eTabMain.WEAPON)
			{
				m_iconListWeapon.Disp();
				m_iconListWeapon.ChangeLoadPriority(10);
				uiUtil.SetActive(m_tab1Obj, true);
			}
			else
			{
				m_iconListWeapon.DispOff();
				m_iconListWeapon.ChangeLoadPriority(40);
				uiUtil.SetActive(m_tab1Obj, false);
			}
		}

		if (m_tabOffsetMain != null)
		{
			if (tabMain > eTabMain.NONE && tabMain < eTabMain.ALL)
			{
				// For example, PROTECTOR (2) plays "tab2". NONE and ALL play nothing.
				uiUtil.PlayAnim(m_tabOffsetMain.transform, "tab" + (int)tabMain);
			}
		}
		if (m_tabOffsetProtector != null)
		{
			// Each sub-tab bar is active only under its main tab. The group's remembered sub tab
			// is replayed, and that shows its list.
			uiUtil.SetActive(m_tabOffsetProtector, tabMain == eTabMain.PROTECTOR);
			if (tabMain == eTabMain.PROTECTOR)
			{
				PlayTabAnim(m_selectTabProtector);
			}
		}
		if (m_tabOffsetSkill != null)
		{
			uiUtil.SetActive(m_tabOffsetSkill, tabMain == eTabMain.SKILL);
			if (tabMain == eTabMain.SKILL)
			{
				PlayTabAnim(m_selectTabSkill);
			}
		}
		if (m_tabOffsetItem != null)
		{
			uiUtil.SetActive(m_tabOffsetItem, tabMain == eTabMain.ITEM);
			if (tabMain == eTabMain.ITEM)
			{
				PlayTabAnim(m_selectTabItem);
			}
		}
	}
	void PlayTabAnim(eTabProtector tabSub)
	{
		// Example: SHIELD (4) plays "subtab4". Only lists already in the dictionary are shown or
		// hidden, so a sub tab whose list is not built yet shows nothing until LoadList creates
		// it.
		m_selectTabProtector = tabSub;
		UpdateFotter();

		if (m_tabOffsetProtector != null)
		{
			if (tabSub > eTabProtector.NONE && tabSub < eTabProtector.ALL)
			{
				uiUtil.PlayAnim(m_tabOffsetProtector.transform, "subtab" + (int)tabSub);
			}
		}

		//リストを見えなく
		foreach (eTabProtector tab in m_iconListProtector.Keys)
		{
			if (tab == tabSub)
			{
				// The shown list gets priority 10 before Disp, while hidden lists go to 40 after
				// DispOff.
				m_iconListProtector[tab].ChangeLoadPriority(10);
				m_iconListProtector[tab].Disp();
			}
			else
			{
				m_iconListProtector[tab].DispOff();
				m_iconListProtector[tab].ChangeLoadPriority(40);
			}
		}
	}
	void PlayTabAnim(eTabSkill tabSub)
	{
		// Same flow as the protector overload: store the selection, refresh the footer, play
		// "subtabN", and show only the matching skill list.
		m_selectTabSkill = tabSub;
		UpdateFotter();

		if (m_tabOffsetSkill != null)
		{
			if (tabSub > eTabSkill.NONE && tabSub < eTabSkill.ALL)
			{
				uiUtil.PlayAnim(m_tabOffsetSkill.transform, "subtab" + (int)tabSub);
			}
		}

		//リストを見えなく
		foreach (eTabSkill tab in m_iconListSkill.Keys)
		{
			if (tab == tabSub)
			{
				m_iconListSkill[tab].ChangeLoadPriority(10);
				m_iconListSkill[tab].Disp();
			}
			else
			{
				m_iconListSkill[tab].DispOff();
				m_iconListSkill[tab].ChangeLoadPriority(40);
			}
		}
	}
	void PlayTabAnim(eTabItem tabSub)
	{
		// Same flow for item sub tabs, where TOOL to IMPORTANT play "subtab1" to "subtab4".
		m_selectTabItem = tabSub;
		UpdateFotter();

		if (m_tabOffsetItem != null)
		{
			if (tabSub > eTabItem.NONE && tabSub < eTabItem.ALL)
			{
				uiUtil.PlayAnim(m_tabOffsetItem.transform, "subtab" + (int)tabSub);
			}
		}

		//リストを見えなく
		foreach (eTabItem tab in m_iconListItem.Keys)
		{
			if (tab == tabSub)
			{
				m_iconListItem[tab].ChangeLoadPriority(10);
				m_iconListItem[tab].Disp();
			}
			else
			{
				m_iconListItem[tab].DispOff();
				m_iconListItem[tab].ChangeLoadPriority(40);
			}
		}
	}

	/// <summary>
	/// Hides every group except notClose; NONE hides them all. It does not change load priorities.
	/// </summary>
	void CloseAllIconList(eTabMain notClose)
	{
		//リストを見えなく
		if (notClose != eTabMain.WEAPON)
		{
			if (m_iconListWeapon != null) m_iconListWeapon.DispOff();
		}
		if (notClose != eTabMain.PROTECTOR)
		{
			foreach (eTabProtector tab in m_iconListProtector.Keys)
			{
				m_iconListProtector[tab].DispOff();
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

	/// <summary>
	/// Finds the touched header by object identity. A touch on an object that is not a header does
	/// nothing.
	/// </summary>
	void OnTouchTabMain(GameObject obj)
	{
		foreach (KeyValuePair<eTabMain, GameObject> pair in m_tabMain)
		{
			if (obj == pair.Value)
			{
				SetTabMain(pair.Key);
				break;
			}
		}
	}
	/// <summary>
	/// Searches only the dictionary for the current main tab. On WEAPON no case matches, and
	/// touches on other groups' objects are ignored.
	/// </summary>
	void OnTouchTabSub(GameObject obj)
	{
		switch (m_selectTabMain)
		{
			case eTabMain.PROTECTOR:
				{
					foreach (KeyValuePair<eTabProtector, GameObject> pair in m_tabProtector)
					{
						if (obj == pair.Value)
						{
							SetTabSub(pair.Key);
							break;
						}
					}
				}
				break;
			case eTabMain.SKILL:
				{
					foreach (KeyValuePair<eTabSkill, GameObject> pair in m_tabSkill)
					{
						if (obj == pair.Value)
						{
							SetTabSub(pair.Key);
							break;
						}
					}
				}
				break;
			case eTabMain.ITEM:
				{
					foreach (KeyValuePair<eTabItem, GameObject> pair in m_tabItem)
					{
						if (obj == pair.Value)
						{
							SetTabSub(pair.Key);
							break;
						}
					}
				}
				break;
		}
	}
	/// <summary>
	/// Replays the tab only on a change, so touching the selected tab again does nothing visible.
	/// </summary>
	void SetTabMain(eTabMain tabMain)
	{
		if (m_selectTabMain != tabMain)
		{
			PlayTabAnim(tabMain);
		}

		m_selectTabMain = tabMain;
	}
	/// <summary>
	/// Each SetTabSub overload replays its sub tab only when the selection changes.
	/// </summary>
	void SetTabSub(eTabProtector tabSub)
	{
		if (m_selectTabProtector != tabSub)
		{
			PlayTabAnim(tabSub);
		}

		m_selectTabProtector = tabSub;
	}

	void SetTabSub(eTabSkill tabSub)
	{
		if (m_selectTabSkill != tabSub)
		{
			PlayTabAnim(tabSub);
		}

		m_selectTabSkill = tabSub;
	}

	void SetTabSub(eTabItem tabSub)
	{
		if (m_selectTabItem != tabSub)
		{
			PlayTabAnim(tabSub);
		}

		m_selectTabItem = tabSub;
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	/// <param name="obj"></param>
	void OnTouchClose(GameObject obj)
	{
		//前の画面へ戻る
		Earth.UI.SceneMode = SingletonMonoBehaviour<euiSceneMng>.instance.GetLastSceneMode();
	}

	/// <summary>
	/// フッターちょっと手間がかかるので関数化
	/// </summary>
	public void UpdateFotter()
	{
		//装備宝箱開けれる系はモードアリ
		bool modeAlbe = false;

		// The first footer flag is true for WEAPON, PROTECTOR and SKILL, and false for ITEM or no
		// selection.
		if (m_selectTabMain == eTabMain.WEAPON || m_selectTabMain == eTabMain.PROTECTOR)
		{
			modeAlbe = true;

		}
		else if (m_selectTabMain == eTabMain.SKILL)
		{
			modeAlbe = true;
		}
		else if (m_selectTabMain == eTabMain.ITEM)
		{
		}

		// m_fotter is used without a null check, so the footer must already exist;
		// CoroutineSetVisible waits for it before this can run.
		m_fotter.SetDispObject(modeAlbe, true, true, true);
		m_fotter.SetMsgSort("SYS_ITEM_SORT_0103", "SYS_ITEM_SORT_1");
		m_fotter.UpdateSortLabel();
		m_fotter.UpdatePlusBtn();
	}

	/// <summary>
	/// Maps a protector tab to an equipment part. NONE and ALL fall through to WEAPON, which
	/// LoadList relies on for the weapon list.
	/// </summary>
	eEQUIPMENT_PART GetCategory(eTabProtector tab)
	{
		if (tab == eTabProtector.SHIELD) return eEQUIPMENT_PART.SHIELD;
		else if (tab == eTabProtector.HEAD) return eEQUIPMENT_PART.HEAD;
		else if (tab == eTabProtector.UPBODY) return eEQUIPMENT_PART.UPBODY;
		else if (tab == eTabProtector.LOWBODY) return eEQUIPMENT_PART.LOWBODY;
		else if (tab == eTabProtector.ACCESSORY) return eEQUIPMENT_PART.ACCESSORY;
		return eEQUIPMENT_PART.WEAPON;
	}
	/// <summary>
	/// ATTACK1 to SUPPORT2 map directly, and every other value, including NONE and ALL, maps to
	/// DEFENCE.
	/// </summary>
	eSKILL_CATEGORY GetCategory(eTabSkill tab)
	{
		if (tab == eTabSkill.ATTACK1) return eSKILL_CATEGORY.ATTACK1;
		else if (tab == eTabSkill.SUPPORT1) return eSKILL_CATEGORY.SUPPORT1;
		else if (tab == eTabSkill.ATTACK2) return eSKILL_CATEGORY.ATTACK2;
		else if (tab == eTabSkill.SUPPORT2) return eSKILL_CATEGORY.SUPPORT2;
		return eSKILL_CATEGORY.DEFENCE;
	}
	/// <summary>
	/// TOOL, FOOD and MATERIAL map directly, and every other value maps to IMPORTANT_ITEM.
	/// </summary>
	eITEMCATEGORY GetCategory(eTabItem tab)
	{
		if (tab == eTabItem.TOOL) return eITEMCATEGORY.TOOL;
		else if (tab == eTabItem.FOOD) return eITEMCATEGORY.FOOD;
		else if (tab == eTabItem.MATERIAL) return eITEMCATEGORY.MATERIAL;
		return eITEMCATEGORY.IMPORTANT_ITEM;
	}

	/// <summary>
	/// The inverse of GetCategory. WEAPON or any other part gives NONE, which is never a dictionary
	/// key.
	/// </summary>
	eTabProtector GetTab(eEQUIPMENT_PART category)
	{
		if (category == eEQUIPMENT_PART.SHIELD) return eTabProtector.SHIELD;
		else if (category == eEQUIPMENT_PART.HEAD) return eTabProtector.HEAD;
		else if (category == eEQUIPMENT_PART.UPBODY) return eTabProtector.UPBODY;
		else if (category == eEQUIPMENT_PART.LOWBODY) return eTabProtector.LOWBODY;
		else if (category == eEQUIPMENT_PART.ACCESSORY) return eTabProtector.ACCESSORY;
		return eTabProtector.NONE;
	}
	/// <summary>
	/// Any category outside the five known ones gives NONE, so the skill panel lookup returns null.
	/// </summary>
	eTabSkill GetTab(eSKILL_CATEGORY category)
	{
		if (category == eSKILL_CATEGORY.ATTACK1) return eTabSkill.ATTACK1;
		else if (category == eSKILL_CATEGORY.SUPPORT1) return eTabSkill.SUPPORT1;
		else if (category == eSKILL_CATEGORY.ATTACK2) return eTabSkill.ATTACK2;
		else if (category == eSKILL_CATEGORY.SUPPORT2) return eTabSkill.SUPPORT2;
		else if (category == eSKILL_CATEGORY.DEFENCE) return eTabSkill.DEFENCE;
		return eTabSkill.NONE;
	}
	/// <summary>
	/// Every category that is not TOOL, FOOD or MATERIAL maps to IMPORTANT, so it always finds a
	/// key once the item lists exist.
	/// </summary>
	eTabItem GetTab(eITEMCATEGORY category)
	{
		if (category == eITEMCATEGORY.TOOL) return eTabItem.TOOL;
		else if (category == eITEMCATEGORY.FOOD) return eTabItem.FOOD;
		else if (category == eITEMCATEGORY.MATERIAL) return eTabItem.MATERIAL;
		return eTabItem.IMPORTANT;
	}

	/// <summary>
	/// 選択しているタブからソートボタンに表示するソートリストを入れ替える
	/// </summary>
	void UpdateSortBtn()
	{
		// Before Init there is nothing to register. Afterwards, the footer's sort list is rebuilt
		// from every built list in the selected group, not just the visible one.
		if (!isInit) return;

		m_fotter.ResetSortList();

		switch (m_selectTabMain)
		{
			case eTabMain.WEAPON:
				if (m_iconListWeapon != null) m_fotter.AddSortList(m_iconListWeapon);
				break;
			case eTabMain.PROTECTOR:
				foreach (euiEquipIconList list in m_iconListProtector.Values)
				{
					m_fotter.AddSortList(list);
				}
				break;
			case eTabMain.SKILL:
				foreach (euiSkillIconList list in m_iconListSkill.Values)
				{
					m_fotter.AddSortList(list);
				}
				break;
			case eTabMain.ITEM:
				foreach (euiItemIconList list in m_iconListItem.Values)
				{
					m_fotter.AddSortList(list);
				}
				break;
		}
	}

	/// <summary>
	/// リストのスクロールパネル取得
	/// </summary>
	public euiListPanel GetEuiListPanel(eITEMCATEGORY category)
	{

		// Returns null while the list for that category has not been built yet.
		if (m_iconListItem != null && m_iconListItem.ContainsKey(GetTab(category)))
		{
			return m_iconListItem[GetTab(category)].GetEuiListPanel();
		}

		return null;
	}
	/// <summary>
	/// リストのスクロールパネル取得
	/// </summary>
	public euiListPanel GetEuiListPanel(eSKILL_CATEGORY category)
	{

		if (m_iconListSkill != null && m_iconListSkill.ContainsKey(GetTab(category)))
		{
			return m_iconListSkill[GetTab(category)].GetEuiListPanel();
		}

		return null;
	}
	/// <summary>
	/// リストのスクロールパネル取得
	/// </summary>
	public euiListPanel GetEuiListPanel(eEQUIPMENT_PART category, bool bigIcon)
	{

		// WEAPON goes to the single weapon list, and other parts go through GetTab to the
		// protector lists. Null comes back when the matching list is missing.
		if (category == eEQUIPMENT_PART.WEAPON)
		{
			if (m_iconListWeapon != null)
			{
				return m_iconListWeapon.GetEuiListPanel(bigIcon);
			}
		}
		else if (m_iconListProtector != null && m_iconListProtector.ContainsKey(GetTab(category)))
		{
			return m_iconListProtector[GetTab(category)].GetEuiListPanel(bigIcon);
		}

		return null;
	}

	/// <summary>
	/// アイコンがビッグかどうか
	/// </summary>
	public bool IsIconBig(eEQUIPMENT_PART category, bool bigIcon)
	{

		// Reports the icon size of the matching list, or false when that list is not built.
		if (category == eEQUIPMENT_PART.WEAPON)
		{
			if (m_iconListWeapon != null)
			{
				return m_iconListWeapon.IsIconBig();
			}
		}
		else if (m_iconListProtector != null && m_iconListProtector.ContainsKey(GetTab(category)))
		{
			return m_iconListProtector[GetTab(category)].IsIconBig();
		}
		return false;
	}

}
