/*
 * Shows a user's skill orbs in one of two scrollable lists: a four-column grid of small panels or
 * a one-column list of large detail panels. It also tracks which orbs are selected. SceneMain
 * loads the templates, waits for user data and assets, builds both lists and starts the UpdateList
 * coroutine. That coroutine pulls orbs from dbUser or an injected function, groups them in
 * m_haveDic, and SortDisp adds one list slot per orb in sorted order. As slots scroll in and out,
 * OnDispIn and OnDispOut fill icons from m_dispIdList and keep m_inDispDic holding only on-screen
 * icons, while selections live as "category_id" strings in m_selectIdList.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Earth;

/// <summary>スキル一覧用コンポーネント</summary>
public class euiSkillIconList : euiScene
{
	/// <summary>表示時のコールバック</summary>
	public delegate void DispInCB(euiIconItem icon, int index);
	/// <summary>一覧取得用のコールバック</summary>
	public delegate List<infoSkillOrb> GetInfoListFunc();

	/// <summary>スキルカテゴリー</summary>
	public eSKILL_CATEGORY m_category;
	/// <summary>全表示フラグ</summary>
	public bool m_isAll;
	/// <summary>タッチ事象のラムダ式</summary>
	private euiIconItem.cbTouch m_touchAction;
	/// <summary>長押し事象のラムダ式</summary>
	private euiIconItem.cbTouch m_longPressAction;
	/// <summary>ウィンドウに表示する際のコールバック</summary>
	private DispInCB m_dispInCB;
	/// <summary>小さい表示を優先するか</summary>
	public bool m_forceMiniPanel = false;
	/// <summary>お気に入りボタンを表示するか</summary>
	public bool m_isDsipFavoriteBtn = false;
	/// <summary>スキルがないときの文字列</summary>
	public string m_msgNothing = null;
	/// <summary>ソートの詳細を行う際のコールバック</summary>
	public dbUser.CallbackSortSkillOrb m_cbSortPriority = null;

	/// <summary>表示用リストコントロール(小スキルパネル用)</summary>
	private euiListPanel m_listPanel;
	/// <summary>表示用リストコントロール(大スキルパネル用)</summary>
	private euiListPanel m_listPanel2;
	/// <summary>ソートしたデータリスト</summary>
	private List<infoSkillOrb> m_sortedList = null;
	/// <summary>一覧を取得する際のコールバック</summary>
	public GetInfoListFunc m_getInfoListFunc = null;

	/// <summary>
	/// Copied into each icon's dispSetting.fadeAuto and fadeAutoLock by OnDispIn, so changes only
	/// reach icons that are filled after the change.
	/// </summary>
	public bool isDarkAuto;
	public bool isDarkLock;

	/// <summary>
	/// When set before Loadpanel runs, becomes the small template's fade-label callback, while the
	/// large template gets GetAlphaZero instead.
	/// </summary>
	public euiLadelFadeAnimControler.cbAlpha m_cbPointFadeAnimAlpha;

	/// <summary>スキルアイテムのアンカー</summary>
	private nguiObject		m_originalPanel;
	/// <summary>
	/// Templates for the item panel, the selection cursor, the detail panel and the empty-list
	/// message; SceneMain waits until all of them report isLoaded before building the lists.
	/// </summary>
	private nguiObject		m_originalPanelIt;
	private nguiObject		m_cursorSelect;
	private nguiObject		m_originalPanelDe;
	private nguiObject		m_nguiMsg;

	/// <summary>スキル小アイテムのアンカーリスト</summary>
	private euiIconItem	m_originalPanelEui;
	/// <summary>スキル大アイテムのアンカーリスト</summary>
	private euiIconItem m_originalPanelEui2;

	/// <summary>
	/// Item bounds passed to Register for the small grid; ItemBound2 is used for the large list.
	/// </summary>
	private Bounds ItemBound = new Bounds(new Vector3(-10f, 0f), new Vector3(122f, 120f));
	private Bounds ItemBound2 = new Bounds(new Vector3(0f, 0f), new Vector3(500f, 110f));

	/// <summary>
	/// m_updateCompliteCB is one-shot: UpdateList invokes it once and clears it.
	/// m_updateCompliteCB2 stays set and runs after every completed update.
	/// </summary>
	private System.Action m_updateCompliteCB;
	private System.Action m_updateCompliteCB2;
	/// <summary>
	/// Handle of the running UpdateList coroutine; null when no update is in progress, which
	/// StartUpdateItemList and StopUpdateCol rely on.
	/// </summary>
	private IEnumerator m_UpdateCol;

	/// <summary>ソートタイプ</summary>
	public eSORTSCENE m_sortType = eSORTSCENE.NONE;
	/// <summary>
	/// Set when a re-sort is requested by SetVisible or SetSort, and cleared at the end of
	/// SortDisp.
	/// </summary>
	private bool isSort = false;
	/// <summary>
	/// Scroll position carried across a rebuild: saved when the list is hidden, restored by
	/// SortDisp, and reset to 0 by SetSort so a changed sort starts at the top.
	/// </summary>
	private float oldScroll = 0;

	/// <summary>フッター更新先の親シーン</summary>
	public euiItem m_parent;

	/// <summary>リストの大きさ</summary>
	private float m_listWidth = 530;
	/// <summary>
	/// Clip rectangle values used by both list infos; change them through SetListRectInfo or
	/// ResettingClipRange so the panels pick them up.
	/// </summary>
	private float m_listHeight = 490;
	private float m_listY = -25;

	/// <summary>ソートをするか</summary>
	public bool m_useSort = true;
	/// <summary>スキルプレートを使用するか</summary>
	public bool m_isDispIconPlate = true;

	/// <summary>ランクの上限</summary>
	public sbyte rankLimit = -1;

	/// <summary>
	/// One display slot's identity. The defaults NONE and -1 match the values
	/// OnTouchIconCursorSelect ignores.
	/// </summary>
	public class Cate_UniqueId
	{
		public eSKILL_CATEGORY cate = eSKILL_CATEGORY.NONE;
		public long id = -1;
		public Cate_UniqueId () {}
	}

	/// <summary>表示するスキルを管理するデータリスト</summary>
	private Dictionary<eSKILL_CATEGORY, Dictionary<long, infoSkillOrb>> m_haveDic = new Dictionary<eSKILL_CATEGORY, Dictionary<long, infoSkillOrb>>();
	
	/// <summary>表示するスキルに区分けを行ったデータリスト リスト</summary>
	private List<Cate_UniqueId> m_dispIdList = new List<Cate_UniqueId>();
	/// <summary>
	/// Maps the "category_id" key (for example "2_123") to the same Cate_UniqueId instance stored
	/// in m_dispIdList, so GetNextItem can find a slot's position by reference.
	/// </summary>
	private Dictionary<string, Cate_UniqueId> m_dispIdListDic = new Dictionary<string, Cate_UniqueId>();

	/// <summary>選択中のスキルを管理するリスト</summary>
	public List<string> m_selectIdList = new List<string>();
	/// <summary>同時選択数</summary>
	public int dispSelectCount  = 1;

	/// <summary>すでにリストに表示されているアイテム</summary>
	private Dictionary<eSKILL_CATEGORY, Dictionary<long, euiIconItem>> m_inDispDic = new Dictionary<eSKILL_CATEGORY, Dictionary<long, euiIconItem>>();

	/// <summary>
	/// Template ids returned by Register on each list panel; SortDisp passes them to Add so each
	/// slot is built from the right template.
	/// </summary>
	private int	m_goId = -1;
	private int m_goId2 = -1;
	
	/// <summary>現在表示しているスキルオーブの個数</summary>
	public int itemHaveCount { get; private set; }
	/// <summary>最大スキルオーブ所持数</summary>
	public int itemHaveMax { get; private set; }
	/// <summary>スキルオーブの選択数</summary>
	public int iconSelectCount { get; private set; }

	/// <summary>リストの大きさをセットする。</summary>
	public void SetListRectInfo(float _listWidth, float _listHeight, float _listY)
	{
		// Only stores the values; the live panels are not updated until ResettingClipRange or
		// CreateList reads them.
		m_listWidth = _listWidth;
		m_listHeight = _listHeight;
		m_listY = _listY;
	}
	
	/// <summary>タッチ時か長押し時のイベントなどをセットする</summary>
	public void SetTouchEventInfo(euiIconItem.cbTouch action)
	{
		m_touchAction = action;
	}

	public void SetLongPressEventInfo(euiIconItem.cbTouch action)
	{
		m_longPressAction = action;
	}

	public void SetDsipInCB(DispInCB action)
	{
		m_dispInCB = action;
	}

	public euiListPanel GetEuiListPanel()
	{
		// Returns the large list while it is displayed, otherwise the small one, even if that one
		// is hidden too.
		if (null != m_listPanel2 && m_listPanel2.IsDisp())
		{
			return m_listPanel2;
		}
		return m_listPanel;
	}

	public int GetHaveCount()
	{
		if (null == m_haveDic) { return 0; }
		// Counts category buckets in m_haveDic, not individual orbs; itemHaveCount is set from the
		// same count in UpdateList.
		return m_haveDic.Count;
	}

	public bool IsIconBig()
	{
		// Can run before SceneMain, so the sort data is created lazily here; InitSort needs
		// dbUser's user to be available.
		if (null == m_infoSort)
		{
			InitSort();
		}
		// Uses the same rule as OnDispIn for large detail panels: the sort's display flag, sorting
		// enabled and no forced mini panels.
		return m_infoSort.GetDispSkill() && m_useSort && !m_forceMiniPanel;
	}

	protected override void FinalizeScene()
	{
		// Coroutines are stopped first so none of them touches the dictionaries or panels after
		// they are cleared and unloaded.
		StopUpdateCol();
		StopBlinkMng();
		StopPointFadeMng();

		if (null != m_haveDic) { m_haveDic.Clear(); }
		if (null != m_dispIdList) { m_dispIdList.Clear(); }
		if (null != m_selectIdList) { m_selectIdList.Clear(); }

		if (null != m_listPanel) { m_listPanel.Unload(); m_listPanel = null; }
		if (null != m_listPanel2) { m_listPanel2.Unload(); m_listPanel2 = null; }

		if (null != m_originalPanelEui) { m_originalPanelEui.Unload(); }
		if (null != m_originalPanelEui2) { m_originalPanelEui2.Unload(); }
		if (null != m_originalPanel) { m_originalPanel.Unload(); }
		if (null != m_cursorSelect) { m_cursorSelect.Unload(); }
		if (null != m_originalPanelIt) { m_originalPanelIt.Unload(); }
		if (null != m_originalPanelDe) { m_originalPanelDe.Unload(); }
		if (null != m_nguiMsg) { m_nguiMsg.Unload(); }
	}

	public void ChangeLoadPriority(int pri)
	{
		// Forwards the priority to every loaded template. SetVisible passes 10 when showing and 50
		// when hiding.
		if (null != m_originalPanel) { m_originalPanel.ChangeLoadPriority(pri); }
		if (null != m_originalPanelIt) { m_originalPanelIt.ChangeLoadPriority(pri); }
		if (null != m_originalPanelDe) { m_originalPanelDe.ChangeLoadPriority(pri); }
		if (null != m_cursorSelect) { m_cursorSelect.ChangeLoadPriority(pri); }
		if (null != m_nguiMsg) { m_nguiMsg.ChangeLoadPriority(pri); }
		
		if (null != m_originalPanelEui){ m_originalPanelEui.ChangeLoadPriority(pri); }
		if (null != m_originalPanelEui2){ m_originalPanelEui2.ChangeLoadPriority(pri); }
	}

	protected override IEnumerator SceneMain()
	{
		// isInit stays false until both lists exist; UpdateList and DispNothingMsg wait on or
		// check it.
		isInit = false;
		m_transform.localPosition = new Vector3(0, 0);
		m_transform.localScale = Vector3.one * uiUtil.screenScale;
		
		Loadpanel();
		
		// InitSort reads the user's sort table from dbUser, so the wait must finish before it is
		// called.
		while(!SingletonMonoBehaviour<dbUser>.instance.IsValid()) { yield return new WaitForEndOfFrame(); }

		InitSort();
		
		while(!m_originalPanel.isLoaded
			|| !m_originalPanelDe.isLoaded
			|| !m_originalPanelIt.isLoaded
			|| !m_cursorSelect.isLoaded
			|| !m_nguiMsg.isLoaded
			) 
		{ yield return new WaitForEndOfFrame(); }
		
		// Both lists are built only after all templates have loaded, because CreateList
		// instantiates their game objects.
		CreateList();
		StartUpdateItemList(null);
		
		isInit = true;
	}

	/// <summary>パネルを読み込む</summary>
	private void Loadpanel()
	{
		// Each template is created only if missing, so calling this again does not load
		// duplicates.
		if( null == m_originalPanelEui ) { m_originalPanelEui = AddLayout<euiIconItem >(m_transform); }
		if( null == m_originalPanelEui2) { m_originalPanelEui2= AddLayout<euiIconItem >(m_transform); }
		if (null == m_originalPanel) { m_originalPanel = LoadObject("Alchemy_Skillup_Panel"); }
		if (null == m_originalPanelIt) { m_originalPanelIt = LoadObject("Item_Panel2"); }
		if (null == m_originalPanelDe) { m_originalPanelDe = LoadObject("Weapon_Panel2"); }
		if (null == m_cursorSelect) { m_cursorSelect = LoadObject("Weapon_Panel_Selected"); }

		// The fade callback is only wired when one was supplied and both icon templates exist.
		if( null != m_cbPointFadeAnimAlpha && null != m_originalPanelEui && null != m_originalPanelEui2)
		{
			m_originalPanelEui.useFadeLabel = m_cbPointFadeAnimAlpha;
			m_originalPanelEui2.useFadeLabel = euiLadelFadeAnimControler.GetAlphaZero;
		}

		if (null == m_nguiMsg) { m_nguiMsg = LoadObject("Alchemy_Equip_Slot_Label"); }

	}

	/// <summary>スキルアイテムリストを作成する</summary>
	private void CreateList()
	{
		nguiListInfo info = CreateLisiInfo();

		// The category is part of the object name, and the large list adds "_big", so the two list
		// objects get distinct names.
		m_listPanel = ListUI.Create<euiListPanel>("SkillList"+m_category, base.transform, info, renderQueue);
		m_listPanel.renderQueue = renderQueue;
		m_listPanel.colliderDepth = 0;

		// The small template is set up for the new list system with a skill panel and cursor but
		// without detail mode; it is hidden, and only clones made by the list are shown.
		m_originalPanelEui.DispOff();
		m_originalPanelEui.useNewList = true;
		m_originalPanelEui.useSkillPanel = true;
		m_originalPanelEui.useCursor = true;

		//なぞいんすたんす作る
		m_originalPanel.Instantiate(this.transform);
		m_originalPanelIt.Instantiate(this.transform);
		m_cursorSelect.Instantiate(this.transform);

		//最初に作っておく
		GameObject originItemIt = Object.Instantiate(m_originalPanelIt.gameObject) as GameObject;
		uiUtil.SetParent(originItemIt.transform, this.transform);
		GameObject originSkillPanel = Object.Instantiate(m_originalPanel.gameObject) as GameObject;
		uiUtil.SetParent(originSkillPanel.transform, this.transform);

		m_originalPanelDe.Instantiate(this.transform);
		GameObject originCursor = Object.Instantiate(m_cursorSelect.gameObject) as GameObject;
		uiUtil.SetParent(originCursor.transform, this.transform);

		// The small template receives the original item panel, skill panel and cursor objects but
		// no detail panel; the large template below also gets m_originalPanelDe.
		m_originalPanelEui.NewListSystemInit(m_originalPanelIt.gameObject, m_originalPanel.gameObject, null, null, m_cursorSelect.gameObject, null, null);
		uiUtil.SetActive(m_originalPanelEui.gameObject, false);
		uiUtil.SetDepthMin(m_originalPanelEui.gameObject, 2);

		// The list calls OnDispIn and OnDispOut for slots made from this template; both lists
		// share these handlers.
		m_goId = m_listPanel.Register(m_originalPanelEui.gameObject, ItemBound, OnDispIn, OnDispOut);




		// 大きなスキルパネル用
		nguiListInfo info2 = CreateLisiInfo2();

		// The large list uses the same clip rectangle but one column (CreateLisiInfo2), and its
		// template enables useDetailModeSkill.
		m_listPanel2 = ListUI.Create<euiListPanel>("SkillList" + m_category + "_big", base.transform, info2, renderQueue);
		m_listPanel2.renderQueue = renderQueue;
		m_listPanel2.colliderDepth = 0;

		m_originalPanelEui2.DispOff();
		m_originalPanelEui2.useNewList = true;
		m_originalPanelEui2.useSkillPanel = true;
		m_originalPanelEui2.useDetailModeSkill = true;
		m_originalPanelEui2.useCursor = true;


		m_originalPanelEui2.NewListSystemInit(originItemIt, originSkillPanel, m_originalPanelDe.gameObject, null, originCursor, null, null);
		uiUtil.SetActive(m_originalPanelEui2.gameObject, false);
		uiUtil.SetDepthMin(m_originalPanelEui2.gameObject, 2);

		m_goId2 = m_listPanel2.Register(m_originalPanelEui2.gameObject, ItemBound2, OnDispIn, OnDispOut);
	}

	/// <summary>リストの情報をつくる</summary>
	private nguiListInfo CreateLisiInfo()
	{

		nguiListInfo info = new nguiListInfo();
		info.clipRange = new Vector4(0, m_listY, m_listWidth, m_listHeight);
		// Four items per row; CreateLisiInfo2 is identical except for one item per row.
		info.xNum = 4;
		info.softness = new Vector2(0, 10);
		info.movement = eNguiListMovement.Vertical;
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.sortByIndex = true;
		info.fitItem = false;
		
		info.scrollBar = true;
		info.scrollBarScale = 1.0f;

		return info;
	}

	/// <summary>大きいパネル用のリストの情報をつくる</summary>
	private nguiListInfo CreateLisiInfo2()
	{

		nguiListInfo info = new nguiListInfo();
		info.clipRange = new Vector4(0, m_listY, m_listWidth, m_listHeight);
		info.xNum = 1;
		info.softness = new Vector2(0, 10);
		info.movement = eNguiListMovement.Vertical;
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.sortByIndex = true;
		info.fitItem = false;
		
		info.scrollBar = true;
		info.scrollBarScale = 1.0f;

		return info;
	}

	protected override void SetVisible(bool visible)
	{
		// Only a real change of visibility does anything, so repeated calls with the same value
		// are ignored.
		if (m_visible != visible)
		{
			m_visible = visible;
			StopBlinkMng();
			StopPointFadeMng();

			// When hiding, the scroll position of whichever list is displayed is saved before its
			// items are removed, so SortDisp can restore it on the next show.
			if( null != m_listPanel && !visible )
			{
				if (m_listPanel.IsDisp())
				{
					oldScroll = m_listPanel.GetScrollValue();
				}
				m_listPanel.RemoveAll();
				m_listPanel.DispOff();
			}
			if (null != m_listPanel2 && !visible)
			{
				if (m_listPanel2.IsDisp())
				{
					oldScroll = m_listPanel2.GetScrollValue();
				}
				m_listPanel2.RemoveAll();
				m_listPanel2.DispOff();
			}

			if (visible)
			{
				// Showing restarts the update and passes along any one-shot callback still stored
				// from an earlier request.
				ChangeLoadPriority(10);
				isSort = true;
				StartUpdateItemList(m_updateCompliteCB);
			}
			else
			{
				// When hidden no slot is on screen, so the slot and on-screen maps are emptied and
				// any running update is stopped.
				m_dispIdList.Clear();
				m_dispIdListDic.Clear();
				m_inDispDic.Clear();
				StopUpdateCol();
				ChangeLoadPriority(50);
				if (null != m_nguiMsg && m_nguiMsg.gameObject != null)
				{
					m_nguiMsg.DestroyOnly();
				}
			}
		}
	}
	
	public override bool IsActive()
	{
		return m_visible;
	}
	
	/// <summary>表示しているアイテムの画像のみ更新する</summary>
	public void IconUpdateOnly()
	{
		// Refreshes only icons currently on screen; off-screen slots are filled fresh by OnDispIn
		// when they scroll in.
		foreach(eSKILL_CATEGORY cate in m_inDispDic.Keys)
		{
			foreach(euiIconItem icon in m_inDispDic[cate].Values)
			{
				icon.UpdateIconPanel(false);
			}
		}
	}

	/// <summary>ItemListの更新が終わったときのコールバック</summary>
	public void SetUpdateCompleteCB(System.Action cb)
	{
		// Unlike the callback given to StartUpdateItemList, this one is kept and runs after every
		// update.
		m_updateCompliteCB2 = cb;
	}
	
	/// <summary>ItemListの更新を開始する</summary>
	public void StartUpdateItemList(System.Action cb = null)
	{
		// The new callback replaces any stored one before the running coroutine is stopped, so a
		// stopped update's callback is dropped.
		m_updateCompliteCB = cb;
		
		StopUpdateCol();
		
		// After StopUpdateCol this is always null, so each call starts a fresh UpdateList from the
		// beginning.
		if (m_UpdateCol == null)
		{
			m_UpdateCol = UpdateList();
			CoroutineMng.Start(m_UpdateCol);
		}
	}

	/// <summary>ItemListの更新を停止する</summary>
	private void StopUpdateCol()
	{
		if (m_UpdateCol != null)
		{
			CoroutineMng.Stop(m_UpdateCol);
			m_UpdateCol = null;
		}
	}
	
	private IEnumerator UpdateList()
	{
		// A hidden list does no work; SetVisible(true) starts the update again.
		if (false == m_visible)
			yield break;
		
		// 初期化終わっているかどうかを見る
		while(!isInit) { yield return new WaitForEndOfFrame(); }
		
		// Counts are zeroed before rebuilding so callers see 0 if the rebuild finds no data.
		itemHaveMax = 0;
		itemHaveCount = 0;
		
		m_haveDic = GetHaveDictionary();
		// SortDisp must run before NonSelectFilterItem, because the filter checks selections
		// against the m_dispIdListDic that SortDisp rebuilds.
		SortDisp();
		NonSelectFilterItem();
		if (null != m_haveDic) { itemHaveCount = m_haveDic.Count; }
		if (null != m_updateCompliteCB) { m_updateCompliteCB.Invoke(); }
		
		m_updateCompliteCB = null;
		
		if (null != m_updateCompliteCB2) { m_updateCompliteCB2.Invoke(); }
		
		// Clearing the handle lets StopUpdateCol and StartUpdateItemList see that no update is
		// running.
		m_UpdateCol = null;
	}

	/// <summary>表示するリストを作る</summary>
	private Dictionary<eSKILL_CATEGORY, Dictionary<long, infoSkillOrb>> GetHaveDictionary()
	{
		// The raw list is also stored in m_sortedList, whose order SortDisp uses; the dictionary
		// only serves lookups by category and id.
		List<infoSkillOrb> haveList = m_sortedList = (null == m_getInfoListFunc) ? GetInfoList() : (m_getInfoListFunc());
		
		Dictionary<eSKILL_CATEGORY, Dictionary<long, infoSkillOrb>> dic = new Dictionary<eSKILL_CATEGORY, Dictionary<long, infoSkillOrb>>();
		if (null != haveList)
		{
			foreach (infoSkillOrb info in haveList)
			{
				eSKILL_CATEGORY categoryType = info.uniqueCategory;
				if (!dic.ContainsKey(categoryType)) { dic[categoryType] = new Dictionary<long, infoSkillOrb>(); }
				
				// If an orb appears twice with the same category and id, only the first is kept.
				if (!dic[categoryType].ContainsKey(info.uniqueId))
				{
					dic[categoryType].Add(info.uniqueId, info);
				}
			}
		}
		return dic;
	}

	private List<infoSkillOrb> GetInfoList()
	{
		if (m_isAll)
		{
			List<infoSkillOrb> allList = new List<infoSkillOrb>();
			List<infoSkillOrb> getitemList = null;
			// In all-categories mode, every category from NORMAL up to but not including NUM is
			// fetched and concatenated. The combined list is then re-sorted as a whole when sort
			// data exists, without the priority callback.
			for(eSKILL_CATEGORY p = eSKILL_CATEGORY.NORMAL ; p < eSKILL_CATEGORY.NUM ; p++)
			{
				getitemList = new List<infoSkillOrb>(
					SingletonMonoBehaviour<dbUser>.instance.GetSkillOrbs(null, p, m_infoSort, m_cbSortPriority)
				);
				foreach (infoSkillOrb orb in getitemList)
				{
					allList.Add(orb);
				}
			}
			if (null != m_infoSort)
			{
				SingletonMonoBehaviour<dbUser>.instance.iSortSkillOrb(allList, m_infoSort, null);
			}
			return allList;
			
		}
		return new List<infoSkillOrb>(
			SingletonMonoBehaviour<dbUser>.instance.GetSkillOrbs(null, m_category, m_infoSort, m_cbSortPriority)
		);
	}

	/// <summary>選択中のアイテムのフィルターを無視する</summary>
	private void NonSelectFilterItem()
	{
		// Iterates backwards because SetCursorSelect removes entries from m_selectIdList during
		// the loop.
		for(int i = m_selectIdList.Count-1; 0 <= i; i--)
		{
			long id;
			eSKILL_CATEGORY ctype;
			SplitIdPart(m_selectIdList[i], out id, out ctype);
			
			Cate_UniqueId tmp = null;
			// Any selection no longer shown after the rebuild is forced off (forceSelect 0), so
			// hidden orbs cannot stay selected.
			if(!m_dispIdListDic.TryGetValue(m_selectIdList[i], out tmp))
			{
				SetCursorSelect(ctype, id, 0);
			}
		}
	}

	//---ソート・フィルター関連---//

	/// <summary>ソート用データ</summary>
	public infoSort m_infoSort { get; private set; }

	/// <summary>ソート用データをセットする文脈コード</summary>
	public void SetSortScene(eSORTSCENE eScene)
	{
		// Setting the current scene again does nothing, so the sort data is not re-read.
		if (m_sortType == eScene) { return; }
		m_sortType = eScene;
		InitSort();
	}

	private void InitSort()
	{
		// With no scene chosen, ALCHEMY_EQUIP is used, and m_sortType is updated to match.
		if (m_sortType == eSORTSCENE.NONE)
		{
			m_sortType = eSORTSCENE.ALCHEMY_EQUIP;
		}
		
		entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		// Indexes the user's sort table by the enum value, so eSORTSCENE values must be valid
		// indexes into infoSorts.
		m_infoSort = user.infoSorts[(int)m_sortType];
	}
	
	public void SetSort(infoSort infoSort, bool isChange)
	{
		isSort = isChange;
		
		// Fields are copied into the existing m_infoSort instead of replacing it; filters 1 to 5
		// are copied one by one.
		m_infoSort.SetDispSkill(infoSort.GetDispSkill());
		m_infoSort.SetSortPriority(infoSort.GetSortPriority());
		m_infoSort.SetSortRule(infoSort.GetSortRule());
		for(eITEMSORTFILTER ft = eITEMSORTFILTER.SKILL_FILTER_1; ft <= eITEMSORTFILTER.SKILL_FILTER_5; ft++)
		{
			m_infoSort.SetFilter(ft, infoSort.GetFilter(ft));
		}
		
		// The list is only rebuilt when the caller marks the sort as changed and the list is
		// visible; otherwise the new settings apply on the next update.
		if (true == isSort && m_visible)
		{
			oldScroll = 0f;
			StartUpdateItemList();
		}		
	}
	
	/// <summary>ソートされたリストを表示する</summary>
	private void SortDisp()
	{
		// Requires both list panels to exist, which CreateList guarantees only after SceneMain.
		if (!m_visible || null == m_listPanel || null == m_listPanel2) { return; }
		
		m_listPanel.DispOff();
		m_listPanel.RemoveAll();
		m_listPanel2.DispOff();
		m_listPanel2.RemoveAll();
		m_dispIdList.Clear();
		m_dispIdListDic.Clear();
		m_inDispDic.Clear();
		if (null == m_haveDic || null == m_sortedList) { return; }

		// Slots are added in m_sortedList order, and OnDispIn maps a list index n to
		// m_dispIdList[n - 1], so the two must stay in step.
		foreach (infoSkillOrb info in m_sortedList)
		{
			long id = info.uniqueId;
			int type = (int)info.uniqueCategory;
			string key = type + "_" + id;
			
			Cate_UniqueId cu = new Cate_UniqueId();
			cu.cate = info.uniqueCategory;
			cu.id = id;
			m_dispIdList.Add(cu);
			m_dispIdListDic.Add(key, cu);
			
			// Every orb goes to exactly one of the two lists. The large list is chosen when the
			// sort's display flag is on and mini panels are not forced.
			if (m_infoSort.GetDispSkill() && false == m_forceMiniPanel)
			{
				m_listPanel2.Add(m_goId2, 1, 0);
			}
			else
			{
				m_listPanel.Add(m_goId, 1, 0);
			}
		}
		
		if (m_infoSort.GetDispSkill() && false == m_forceMiniPanel)
		{
			m_listPanel2.Reposition();
			m_listPanel2.Disp(false);
			// Restores the scroll saved when hiding, or 0 after SetSort.
			m_listPanel2.Scroll(oldScroll, true);
		}
		else
		{
			m_listPanel.Reposition();
			m_listPanel.Disp(false);
			m_listPanel.Scroll(oldScroll, true);
		}
		
		isSort = false;
		
		// Runs after the lists are rebuilt so the footer and the empty-list message reflect the
		// new contents.
		FooterUpdate();
		
		DispNothingMsg();
	}
	
	/// <summary>指定のアイテムがフィルタにかかっているかをチェックする</summary>
	private bool FilterCheck(entityItem item)
	{
		// Maps rarity to filters 1 to 5: a null item or rarity above 4 counts as 5. For example,
		// rarity 3 checks SKILL_FILTER_3.
		int rare = 5;
		if (item != null)
		{
			if (item.rare <= 1) { rare = 1; }
			else if (item.rare <= 2) { rare = 2; }
			else if (item.rare <= 3) { rare = 3; }
			else if (item.rare <= 4) { rare = 4; }
		}
		
		if (m_infoSort.GetFilter(eITEMSORTFILTER.SKILL_FILTER_1 + (rare-1)))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>指定のアイテムがフィルタにかかっているかをチェックする</summary>
	private bool RankCheck(infoSkillOrb info)
	{
		// Reads the rank from the trigger skill first, then the passive skill, else 0. For
		// example, rank 2 checks SKILL_FILTER_1 + 2, that is SKILL_FILTER_3.
		int rank = 0;
		if (info == null) { return false; }
		if (info.mTriggerSkill != null) { rank = info.mTriggerSkill.skillRank; }
		else if (info.mPassiveSkill != null) { rank = info.mPassiveSkill.skillRank; }
		
		if (m_infoSort.GetFilter(eITEMSORTFILTER.SKILL_FILTER_1 + rank))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>スキルの親に対して、フッターの更新を行う</summary>
	private void FooterUpdate()
	{
		// Overwrites m_parent with the scene lookup on every call, so a value assigned from
		// outside does not last.
		m_parent = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItem>();
		if (null == m_parent) { return; }
		
		m_parent.UpdateFotter();
	}

	/// <summary>アイテムが表示されるアニメーション終了時のイベント</summary>
	private void OnDispIn(Transform trans, int index)
	{
		if (null == trans) { return; }
		euiIconItem icon = trans.GetComponent<euiIconItem>();
		if (null == icon) { return; }
		// Index is treated as 1-based: index 1 is m_dispIdList[0].
		if (index > m_dispIdList.Count) { return; } //indexが大きい場合は、範囲内に収める
		
		eSKILL_CATEGORY cate = m_dispIdList[index-1].cate;
		long uniqueId = m_dispIdList[index-1].id;
		
		if (null == m_haveDic[cate]) { return; }
		if (!m_haveDic[cate].ContainsKey(uniqueId)) { return; }
		
		// Records the icon as on screen so selection, blink and fade updates can reach it until
		// OnDispOut removes it.
		if (!m_inDispDic.ContainsKey(cate))
		{
			m_inDispDic[cate] = new Dictionary<long, euiIconItem>();
		}
		if (!m_inDispDic[cate].ContainsKey(uniqueId))
		{
			m_inDispDic[cate].Add(uniqueId, icon);
		}
		
		infoSkillOrb info = m_haveDic[cate][uniqueId];
		if (null == info){ return; }

		// Renames the pooled object after its slot so the reused object shows which entry it
		// holds.
		trans.gameObject.name = "" + m_dispIdList[index-1];
		
		icon.SetTouchEvent(m_touchAction, true);//最後にtrueにしているのはparent.classで使われているから
		icon.SetTouchEventLong(m_longPressAction, true);
		
		icon.useNewList = true;
		icon.useCursor = true;
		icon.detailParentList3 = this;
		icon.detailDispCount = true;
		icon.detailDispFavorite = m_isDsipFavoriteBtn;
		
		icon.dispSetting.depth = 10;
		
		bool detailMode = true;

		// Detail mode follows the sort's display flag only when sorting is used; forced mini
		// panels always win.
		if( m_useSort)
		{
			detailMode = m_infoSort.GetDispSkill();
		}
		if (m_forceMiniPanel)
		{
			detailMode = false;
		}
		
		icon.dispSetting.detailMode = detailMode;
		
		icon.dispSetting.dispPanelBack = m_isDispIconPlate;
		icon.dispSetting.dispDetailBack = m_isDispIconPlate;
		icon.dispSetting.dispSenyou = true;
		icon.dispSetting.dispFace = false;
		
		icon.dispSetting.rankLimit = rankLimit; 
		
		icon.dispSetting.fadeAuto = isDarkAuto;
		icon.dispSetting.fadeAutoLock = isDarkLock;
		
		string selectkey = (int)cate + "_" + uniqueId;
		sbyte selectNum = -1;
		// The cursor number is the 1-based position in the selection list. For example, the third
		// selected key shows 3, and unselected icons get -1.
		if (m_selectIdList.Contains(selectkey))
		{
			for(int i = 0 ; i < m_selectIdList.Count ; i++)
			{
				if (m_selectIdList[i] == selectkey)
				{
					selectNum = (sbyte)(i + 1);
					break;
				}
			}
		}
		// With dispSelectCount below 1, selected icons show 0 instead of an order number, matching
		// SetCursorSelect.
		if (0 < selectNum && dispSelectCount < 1) { selectNum = 0; }
		
		icon.dispSetting.cursorSelect = selectNum;
		
		icon.UpdateIconPanel(info, false);
		icon.Disp();
		
		if (m_dispInCB != null)
		{
			m_dispInCB(icon, index);
		}

		// Called for every slot shown; each call resets the blink countdown, so the sync waits
		// until slots stop arriving.
		StartBlinkMng();
	}
	
	/// <summary>アイテムが非表示になるときのイベント</summary>
	private void OnDispOut(Transform trans, int index)
	{
		if (null == trans) { return; }
		euiIconItem icon = trans.GetComponent<euiIconItem>();
		if (null != icon)
		{
			// Sprites are unloaded before the index check, so even out-of-range slots release
			// them.
			icon.UnloadSpriteOnly();
		}
		if (index > m_dispIdList.Count) { return; } //indexが大きい場合は、範囲内に収める
		
		eSKILL_CATEGORY cate = m_dispIdList[index-1].cate;
		long uniqueId = m_dispIdList[index-1].id;
		
		if (m_inDispDic.ContainsKey(cate) && m_inDispDic[cate].ContainsKey(uniqueId))
		{
			// The icon object is reused for other slots, so its coroutine is stopped and its
			// cursor cleared before it leaves m_inDispDic.
			m_inDispDic[cate][uniqueId].StopCoroutine();
			m_inDispDic[cate][uniqueId].dispSetting.cursorSelect = -1;
			
			m_inDispDic[cate].Remove(uniqueId);
		}
	}
	
	//---アイテム選択 関連処理---//
	
	/// <summary>カーソル選択をすべて初期化する</summary>
	public void ResetCursorSelect()
	{
		if (null == m_selectIdList) { return; }
		foreach(eSKILL_CATEGORY cate in m_inDispDic.Keys)
		{
			foreach(euiIconItem icon in m_inDispDic[cate].Values)
			{
				// Clears cursors only on on-screen icons; other slots read the emptied
				// m_selectIdList when OnDispIn next fills them.
				icon.UpdateCursorOnly(-1);
			}
		}
		
		iconSelectCount = 0;
		m_selectIdList.Clear();
	}

	/// <summary>リストアイテムをカーソル選択状態にする</summary>
	public void SetCursorSelect(eSKILL_CATEGORY cate, long id, int forceSelect = -1)
	{
		if (null == m_selectIdList) { return; }
		// Uses the same "category_id" key format as SortDisp and SplitIdPart.
		string key = (int)cate + "_" + id;
		
		// With forceSelect -1 the call toggles; 0 always deselects and 1 always selects, whatever
		// the current state.
		bool isSelect = true;
		// 選択済みの場合は一度消してみる
		if (m_selectIdList.Contains(key)) { isSelect = false; }
		// 強制的にフラグを変えていいなら、変数を逆にする
		if (forceSelect == 0) { isSelect = false; }
		if (forceSelect == 1) { isSelect = true; }
		
		if (isSelect)
		{
			// A dispSelectCount of -1 or less means single selection: earlier selections are
			// cleared before the new key is added.
			if (-1 >= dispSelectCount)
			{
				ResetCursorSelect();
			}
			
			if (!m_selectIdList.Contains(key))
			{
				m_selectIdList.Add(key);
			}
			
			if (m_inDispDic.ContainsKey(cate) && m_inDispDic[cate].ContainsKey(id))
			{
				if (0 < dispSelectCount)
				{
					// With numbered selection, the new key is last in the list, so its number is
					// the list count. Selecting A, B, C gives A 1, B 2, C 3.
					m_inDispDic[cate][id].UpdateCursorOnly((sbyte)m_selectIdList.Count);
				}
				else
				{
					m_inDispDic[cate][id].UpdateCursorOnly(0);
				}
			}
		}
		else
		{
			if (m_selectIdList.Contains(key))
			{
				m_selectIdList.Remove(key);
			}
			
			if (m_inDispDic.ContainsKey(cate) && m_inDispDic[cate].ContainsKey(id))
			{
				m_inDispDic[cate][id].UpdateCursorOnly(-1);
			}
			// Deselecting shifts later entries: if B is removed from A, B, C,
			// UpdateCursorSelectAll redraws A as 1 and C as 2.
			if (0<dispSelectCount)
			{
				UpdateCursorSelectAll();
			}
		}
		
		iconSelectCount = m_selectIdList.Count;
	}

	private void UpdateCursorSelectAll()
	{
		// Number i counts every selected key, including ones not on screen, so on-screen icons
		// keep their true position in the selection order.
		int i = 0;
		foreach(string s in m_selectIdList)
		{
			i++;
			
			if (m_dispIdListDic.ContainsKey(s))
			{
				eSKILL_CATEGORY cate = m_dispIdListDic[s].cate;
				long id = m_dispIdListDic[s].id;
				
				if (m_inDispDic.ContainsKey(cate) && m_inDispDic[cate].ContainsKey(id))
				{
					m_inDispDic[cate][id].UpdateCursorOnly((sbyte)i);
				}
			}
		}
	}

	/// <summary>アイテム選択中にアイコンを押した時に呼ばれる</summary>
	public void OnTouchIconCursorSelect(eSKILL_CATEGORY cate, long id)
	{
		// Ignores the default values of Cate_UniqueId, so an unset icon cannot be toggled.
		if (id != -1 && cate != eSKILL_CATEGORY.NONE) { SetCursorSelect(cate, id); }
	}
	
	/// <summary>選択中のアイテムをtotalのinfoList全体から食い込みで返す</summary>
	public List<infoSkillOrb> GetSelectInfoList()
	{
		List<infoSkillOrb> items = new List<infoSkillOrb>();
		
		// Results follow selection order; keys whose orb is not in m_haveDic are skipped.
		foreach (string key in m_selectIdList)
		{
			eSKILL_CATEGORY cate;
			long id;
			
			SplitIdPart(key, out id, out cate);
			if (m_haveDic.ContainsKey(cate) && m_haveDic[cate].ContainsKey(id))
			{
				items.Add(m_haveDic[cate][id]);
			}
		}
		
		return items;
	}
	
	/// <summary>キー文字列からIDとカテゴリーを取り出す</summary>
	private void SplitIdPart(string key, out long id, out eSKILL_CATEGORY cate)
	{
		// Parses keys like "2_123" into category 2 and id 123; a part that fails to parse becomes
		// 0.
		string[] splitKey = key.Split('_');
		int cateNum = 0;
		int.TryParse(splitKey[0], out cateNum);
		cate = (eSKILL_CATEGORY)(0+cateNum);
		
		id = 0;
		long.TryParse(splitKey[1], out id);
	}
	
	//--- 次のアイテムと入れ替え ---//
	
	/// <summary>指定操作の次のアイテムを取得する</summary>
	public infoSkillOrb GetNextItem(eSKILL_CATEGORY cate, long id, bool plusIndex = true)
	{
		if (null == m_dispIdList) { return null; }
		if (null == m_dispIdListDic) { return null; }
		
		// Finds the current orb's slot, then walks forward or backward with wraparound. With 5
		// slots, forward from index 4 goes to 0 and backward from 0 goes to 4.
		string key = (int)cate + "_" + id;
		if (!m_dispIdListDic.ContainsKey(key)){ return null; }
		
		//キーからCate_UniqueIdインスタンスを取り出す
		Cate_UniqueId cu = m_dispIdListDic[key];
		if (null == m_haveDic[cate]) { return null; }
		if (!m_dispIdList.Contains(cu)) { return null; }
		
		//指定のCate_UniqueIdインスタンスがなんばんめか調査
		for(int i = 0, idx = m_dispIdList.Count ; i < idx ; i++)
		{
			if (m_dispIdList[i] == cu)
			{
				int nextIndex = i;
				if (plusIndex) { nextIndex++; }
				else { nextIndex--; }
				
				// Wraps one step past either end back into range.
				if (nextIndex < 0){ nextIndex = idx + nextIndex; }
				else if (idx <= nextIndex) { nextIndex -= idx; }
				
				// The loop ends once it is back at the starting slot, so with only one slot, or no
				// other valid entry, the method returns null.
				while(i != nextIndex) //ぐるっと一週しても次のを見つけられない状態であれば無限ループなのでそれを防ぐように
				{
					if (nextIndex != i &&
					    0 <= nextIndex && nextIndex < idx && //一応範囲内のインデックスか調査
					    null != m_haveDic[m_dispIdList[nextIndex].cate] && //カテゴリを調査(かなりありえない気がするけど一応・・・
					    m_haveDic[m_dispIdList[nextIndex].cate].ContainsKey(m_dispIdList[nextIndex].id) //ユニークIDが存在するかを調査
					    )
					{
						return m_haveDic[m_dispIdList[nextIndex].cate][m_dispIdList[nextIndex].id];
					}
					
					if (plusIndex) { nextIndex++; }
					else { nextIndex--; }
					
					if (nextIndex < 0){ nextIndex = idx + nextIndex; }
					else if (idx <= nextIndex) { nextIndex -= idx; }
				}
			}
		}
		return null;
	}
	
	/// <summary>描写中のすべてのアイコンに対して指定のメソッドをかける</summary>
	public void ActionToAllDispIcon(DispInCB action)
	{
		if (null == action) { return; }
		foreach(eSKILL_CATEGORY cate in m_inDispDic.Keys)
		{
			foreach(euiIconItem icon in m_inDispDic[cate].Values)
			{
				// Passes 0 as the index for every icon, not its slot index.
				action(icon, 0);
			}
		}
	}

	/// <summary>指定サイズでクリップ範囲を更新する</summary>
	public void ResettingClipRange(float w, float h, float y)
	{
		SetListRectInfo(w, h, y);
		ResettingClipRange();
	}

	public void ResettingClipRange()
	{
		// Assumes CreateList has run; both panels are reconfigured from the stored rectangle.
		nguiListInfo info = m_listPanel.info;
		nguiListInfo info2 = m_listPanel2.info;
		if (info != null)
		{
			info.clipRange = new Vector4(0, m_listY, m_listWidth, m_listHeight);
			m_listPanel.Settings(info, renderQueue);
		}
		if (info2 != null)
		{
			info2.clipRange = new Vector4(0, m_listY, m_listWidth, m_listHeight);
			m_listPanel2.Settings(info2, renderQueue);
		}
	}

	private void DispNothingMsg()
	{
		// Before initialization the message template may not be loaded yet, so nothing is shown.
		if (!isInit) return;
		// Any displayed slot removes the message, and the method stops there.
		if(0 < m_dispIdList.Count)
		{
			if (m_nguiMsg.gameObject != null)
			{
				m_nguiMsg.DestroyOnly();
			}
			return;
		}
		
		// The message object is created only when absent, and placed at the list's vertical
		// offset.
		if (m_nguiMsg.gameObject == null)
		{
			m_nguiMsg.Instantiate(m_transform);
		}
		m_nguiMsg.transform.localPosition = new Vector3(0, m_listY);
		
		EarthUILabel label = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiMsg.transform, "Offset/Label");
		label.effectColor = Color.black;	
		label.transform.GetComponent<Animator>().enabled = false;
		label.transform.localPosition = Vector3.zero;
		
		//ソート条件によって表示内容を変える
		// null == m_infoSortなら何も押してない
		bool isNoSelectSort = (null == m_infoSort);
		if (isNoSelectSort == false)
		{
			// 1回「全て」にチェックが入った後に「非表示」に変えた瞬間ソートが不安定になる
			if (m_isAll)
			{
				isNoSelectSort = true;
				for(eSKILL_CATEGORY p = eSKILL_CATEGORY.NORMAL ; p < eSKILL_CATEGORY.NUM ; p++)
				{
					// 「非表示」をせずに、スキルを持っていない場合
					if (SingletonMonoBehaviour<dbUser>.instance.IsHaveItem(p))
					{
						isNoSelectSort = false;
						break;
					}
				}
			}
			else
			{
				// 個別で見た時に（カテゴリー別）、スキルを持っていない場合
				isNoSelectSort = !SingletonMonoBehaviour<dbUser>.instance.IsHaveItem(m_category);
			}
		}
		// スキルが一つもなかった場合
		if (false == SingletonMonoBehaviour<dbUser>.instance.IsHaveItem(m_category) || null == m_infoSort)
		{
			SetMsgNothing(label);
			return;
		}
		
		// もし表示全てが非表示であった場合
		if (null != m_infoSort)
		{
			// If any of filters 1 to 5 is off, the message with the category name and the
			// SYS_ITEM_NOTHING_2 key is shown instead of the plain one.
			for(eITEMSORTFILTER i = eITEMSORTFILTER.SKILL_FILTER_1 ; i <= eITEMSORTFILTER.SKILL_FILTER_5 ; i++)
			{
				if (!m_infoSort.GetFilter(i))
				{
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", GetCategoryName(), eMsgKind.METHOD);
					uiUtil.SetLabelMsg(label, "SYS_ITEM_NOTHING_2");
					return;
				}
			}
		}
		
		
		// その他
		SetMsgNothing(label);
	}
	
	private void SetMsgNothing(EarthUILabel label)
	{
		// A custom message key, when set, replaces the default key and the category-name insert.
		if (null != m_msgNothing)
		{
			uiUtil.SetLabelMsg(label, m_msgNothing);
			return;
		}
		
		//msgMng.cs内の項目を作る
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", GetCategoryName(), eMsgKind.METHOD);
		uiUtil.SetLabelMsg(label, "SYS_ITEM_NOTHING_1");
	}
	
	private string GetCategoryName()
	{
		// The ALCHEMY_SKILL sort scene overrides the category; every other case maps the category
		// to a message key.
		if (m_sortType == eSORTSCENE.ALCHEMY_SKILL)
		{
			return "SYS_SORT_SKILL"; //SKILL
		}
		
		switch(m_category)
		{
		case eSKILL_CATEGORY.NORMAL:	return "SYS_SKILL_CATE_1";
		case eSKILL_CATEGORY.EXCITE:	return "SYS_SKILL_CATE_2";
		case eSKILL_CATEGORY.SECRET:	return "SYS_SKILL_CATE_3";
		case eSKILL_CATEGORY.SEAL:		return "SYS_SKILL_CATE_4";
		case eSKILL_CATEGORY.ILLUSION:	return "SYS_SKILL_CATE_5";
		// Unknown categories, NONE included, return a literal text instead of a key.
		default:						return "スキル玉";
		}
	}

	#region Blink
	int m_BlicnkMngCount = 0;
	private IEnumerator m_BlinkMng;
	private void StartBlinkMng()
	{
		// Resetting the count on every OnDispIn keeps an already running BlinkMng waiting, without
		// starting a second coroutine.
		m_BlicnkMngCount = 0;
		if (m_BlinkMng == null)
		{
			m_BlinkMng = BlinkMng();
			CoroutineMng.Start(m_BlinkMng);
		}
	}

	private void StopBlinkMng()
	{
		if (m_BlinkMng != null)
		{
			CoroutineMng.Stop(m_BlinkMng);
		}
		// Cleared even when not running, so the next StartBlinkMng always begins a new coroutine.
		m_BlinkMng = null;
	}

	private IEnumerator BlinkMng()
	{
		// Waits until six frames pass with no call to StartBlinkMng.
		while (m_BlicnkMngCount < 6)
		{
			m_BlicnkMngCount++;
			yield return null;
		}
		// Records which on-screen icons are blinking and switches their blink off. One frame later
		// the same set is switched back on together.
		Dictionary<eSKILL_CATEGORY, List<long>> rareList = new Dictionary<eSKILL_CATEGORY, List<long>>();
		// ブリンクオフ
		foreach (eSKILL_CATEGORY rare in m_inDispDic.Keys)
		{
			rareList.Add(rare, new List<long>());
			foreach (long obj in m_inDispDic[rare].Keys)
			{
				if (m_inDispDic[rare][obj].m_panel == null){ continue; }
				if (m_inDispDic[rare][obj].m_panel.nowblink)
				{
					rareList[rare].Add(obj);
				}
				if (m_inDispDic[rare][obj].m_panel.sprPanel == null) { continue; }
				if (m_inDispDic[rare][obj].m_panel.sprPanel.blinkAnim)
				{
					m_inDispDic[rare][obj].m_panel.sprPanel.blinkAnim = false;
				}
				
			}
		}
		yield return null;
		// ブリンクオン
		foreach (eSKILL_CATEGORY rare in rareList.Keys)
		{
			foreach (long obj in rareList[rare])
			{
				// Icons that scrolled out during the skipped frame are no longer in m_inDispDic
				// and are skipped.
				if (!m_inDispDic.ContainsKey(rare)){ continue; }
				if (!m_inDispDic[rare].ContainsKey(obj)) { continue; }
				if (m_inDispDic[rare][obj].m_panel.sprPanel == null) { continue; }
				m_inDispDic[rare][obj].m_panel.sprPanel.blinkAnim = true;
			}
			rareList[rare].Clear();
		}
		rareList.Clear();
		rareList = null;
		// Clearing the handle lets a later StartBlinkMng start a new run.
		m_BlinkMng = null;
	}
	#endregion //Blink

	#region PointFade
	private IEnumerator m_PointFadeMng;
	/// <summary>
	/// Runs until StopPointFadeMng is called by SetVisible or FinalizeScene; a second start while
	/// running is ignored.
	/// </summary>
	public void StartPointFadeMng()
	{
		if (m_PointFadeMng == null)
		{
			m_PointFadeMng = PointFadeMng();
			CoroutineMng.Start(m_PointFadeMng);
		}
	}
	
	private void StopPointFadeMng()
	{
		if (m_PointFadeMng != null)
		{
			CoroutineMng.Stop(m_PointFadeMng);
		}
		m_PointFadeMng = null;
	}
	
	private IEnumerator PointFadeMng()
	{
		// Alpha rises in steps of 0.1 / (1 + alpha): from 0 to 0.1, then to about 0.19, with
		// smaller steps as it nears 1.
		bool plus = true;
		float nowAlpha = 0;
		float peakTime = 1f;
		while (true)
		{
			foreach (eSKILL_CATEGORY rare in m_inDispDic.Keys)
			{
				foreach (long obj in m_inDispDic[rare].Keys)
				{
					if (m_inDispDic[rare][obj].m_panel == null){ continue; }
					if (m_inDispDic[rare][obj].m_panel.labelPoint == null) { continue; }
					m_inDispDic[rare][obj].m_panel.labelPoint.alpha = nowAlpha;
					
				}
			}
			
			yield return null;
			
			// peakTime is a hold timer that counts up to 1.3 before alpha moves. At start it holds
			// at 0 for about 0.3 s. At the top it holds at 1 for 1.3 s. At the bottom it holds at
			// 0 for about 0.8 s.
			if (peakTime < 1.3f)
			{
				peakTime += Time.deltaTime;
			}
			else if (plus)
			{
				nowAlpha += 0.1f / (1 + nowAlpha);
			}
			else
			{
				nowAlpha -= 0.1f / (1 + nowAlpha);
			}
			// Clamping at the bounds reverses the direction and restarts the hold timer.
			if (nowAlpha > 1)
			{
				nowAlpha = 1;
				plus = false;
				peakTime = 0;
			}
			if (nowAlpha < 0)
			{
				nowAlpha = 0;
				plus = true;
				peakTime = 0.5f;
			}
		}
	}
	#endregion //PointFade
}
