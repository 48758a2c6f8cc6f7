/*
 * Shows emotional stamps as horizontally scrolling tables, one table per page of 8 slots, each
 * slot cloned from a loaded template panel. InitializeStampList must set the stamp ids and page
 * count before the scene runs, because Load reads m_stampList to load sprites and build
 * m_stampData. After Init places page 0, each fit of the list calls OnListFrick, whose CreateItem
 * clones neighbouring pages on demand, wraps around at m_pageMax, and drops tables far from the
 * centre. m_tableItem and m_tablePage are parallel lists that map each built table to its page.
 * ChangeStamp and StampSelect use them to patch live tables, while m_stampData keeps the state
 * that tables built later will read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiStampView : euiScene
{
	public struct StampData {
		public string _stampId;
		public bool _cursor;
		public string _labelText;
		/// <summary>
		/// Chaining to this() zero-fills the fields first, because a struct constructor may not
		/// call property setters until every field is assigned.
		/// </summary>
		public StampData (string stampId, bool cursor, string labelText) : this() {
			this.stampId = stampId;
			this.cursor = cursor;
			this.labelText = labelText;
		}
		public string stampId {
			get { return _stampId; }
			set { _stampId = value; }
		}
		public bool cursor {
			get { return _cursor; }
			set { _cursor = value; }
		}
		public string labelText {
			get { return _labelText; }
			set { _labelText = value; }
		}
	}


	/// <summary>
	/// Copied into the list's clip range by CreateList, so it sets the visible area of the scroll
	/// list.
	/// </summary>
	public Vector4 m_clipRange = new Vector4(0.0f, 0.0f, 480.0f, 250.0f);
	/// <summary>
	/// Size of one page table, used both for its collider and for its slot in the list, so paging
	/// moves by this width.
	/// </summary>
	Bounds TableBounds = new Bounds(new Vector3(0.0f, 0.0f), new Vector3(500.0f, 250.0f));
	/// <summary>
	/// Passed to table.SetPos to lay out the stamp panels inside each table.
	/// </summary>
	Bounds StampBounds = new Bounds(new Vector3(0.0f, 0.0f), new Vector3(120.0f, 120.0f));
	public eNguiListMovement m_movement = eNguiListMovement.Horizontal;
	public Vector2 m_softness = new Vector2(0.0f, 10.0f);

	/// <summary>
	/// Number of page tables. InitializeStampList recomputes it from the stamp count, and
	/// CreateItem wraps page numbers with it.
	/// </summary>
	public int m_pageMax = 2;

	public bool m_isTouchSE = true;//スタンプ選択時のSEを流すか
	public bool m_touchStampTapSE = false;//スタンプ選択時のSE
	public bool isEnableFrickSE = true;//フリック移動時のSEを流すか

	public List<string> m_stampList = null;


    /// <summary>
    /// Attached to each slot frame only while SetListItem builds a table, so a new action reaches
    /// only tables built after this call.
    /// </summary>
    EarthUIButton.TouchAction m_touchAction = null;
    public void SetTouchEvent(EarthUIButton.TouchAction action)
    {
        m_touchAction = action;
    }

    /// <summary>
    /// Called from OnListFrick on every fit, after the page sound and before neighbouring tables
    /// are built.
    /// </summary>
    nguiListPanelBase<euiScrollView, euiScrollDrag>.OnFitItem m_onFitItem;
    public void SetListFit(nguiListPanelBase<euiScrollView, euiScrollDrag>.OnFitItem action)
    {
        m_onFitItem = action;
    }

	/// <summary>
	/// Animation names registered on the template and on every stamp panel; "idle_out", "open0" and
	/// "idle" are the ones played here.
	/// </summary>
	string[] StampAnim = new string[]{
		"open",
		"close",
		"idle",
		"idle_out",
		"open0",
		"open2",
		"open3",
		"open4",
		"open5",
		"open6",
	};

	/// <summary>
	/// Read when a table is built: panels built while this is true play "open0", otherwise "idle".
	/// </summary>
	public bool m_openingWindow = false;
	public int m_page = 0;
	nguiListPanel m_listPanel = null;
	nguiObject m_originalPanel = null;

	protected override void FinalizeScene()
	{
		Unload ();
	}

	protected override IEnumerator SceneMain()
	{
		// The scene's scale follows the screen scale before anything is loaded or instantiated.
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
		isInit = false;
		Load();

		// The template must finish loading before Init instantiates it; on a load error the scene
		// ends and Init never runs.
		if (!m_originalPanel.isLoaded)
		{
			yield return WaitLoadObject(m_originalPanel);
		}

		if (m_originalPanel.isError)
		{
			EndScene();
			yield break;
		}

		Init();
		// DispWait polls this flag, so a show request made while loading is held until here.
		isInit = true;

	}

	/// <summary>
	/// Showing starts at most one DispWait. Hiding cancels a pending one, so a quick hide and show
	/// does not run an old re-fit.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible) return;
		m_visible = visible;

		if (visible)
		{
			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			if (m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			if(m_listPanel != null) {
				m_listPanel.DispOff ();
			}
			DispOffWait ();
		}
	}

	IEnumerator m_DispWaitCor = null;
	IEnumerator DispWait()
	{
		while (!isInit) yield return null;

		// Re-centres on the current centre item after Reposition so the list is shown on the same
		// page it was hidden on.
		if (m_listPanel != null)
		{
			nguiListItem item = m_listPanel.GetCenterItem();
			m_listPanel.Reposition();
			m_listPanel.FitItemToCenter(item, false);
			m_listPanel.Disp(false);
		}

		m_DispWaitCor = null;
	}

	void DispOffWait() {
		if (m_listPanel != null)
		{
			m_listPanel.DispOff();
		}
	}

	void Load()
	{
		if (m_originalPanel == null)
		{
			m_originalPanel = LoadObject ("Multi_Stamp_UI");
		}

		// m_stampData gets one entry per id, in the same order as m_stampList, each with the
		// cursor off, so a flat stamp index is valid in both lists.
		if (m_stampList != null)
		{
			m_stampData = new List<euiStampView.StampData> ();
			for (int i = 0; i < m_stampList.Count; ++i) {
				LoadSprite (m_stampList [i]);
				m_stampData.Add (new euiStampView.StampData (m_stampList [i], false, "へんこう元"));
			}
		}


	}

	void Unload()
	{
		DestroyObject (ref m_originalPanel);

		if (m_stampList != null) {
			for (int i = 0; i < m_stampList.Count; ++i)
				UnloadSprite (m_stampList [i]);
		}

		if(m_listPanel != null) {
			m_listPanel.Unload ();
			m_listPanel = null;
		}

		if(m_originalItem != null) {
			m_originalItem.Clear ();
			m_originalItem = null;
		}
		
		if(m_tableItem != null) {
			m_tableItem.Clear ();
			m_tableItem = null;
		}

		if(m_tablePage != null) {
			m_tablePage.Clear ();
			m_tablePage = null;
		}

		if(m_stampData != null) {
			m_stampData.Clear ();
			m_stampData = null;
		}
	}

	/// <summary>
	/// The template is scaled to 0.9, hidden and left on "idle_out". It serves only as a source for
	/// clones, and SetListItem briefly activates it while copying.
	/// </summary>
	void Init()
	{
		m_originalPanel.Instantiate (m_transform);

		Transform trans = m_originalPanel.transform;
		trans.localPosition = new Vector3(0.0f, 0.0f);
		trans.localScale *= 0.9f;
		uiUtil.SetActive (trans, false);
		uiUtil.InitAnim (trans, StampAnim);
		uiUtil.PlayAnim (trans, "idle_out");
		uiUtil.SetActive (trans, "Offset/Slot_Frame/Label_Page", false);
		uiUtil.SetActive (trans, "Offset/Slot_Select", false);

		CreateList ();

		m_originalItem = new List<nguiListItem>();
		// One empty "stampTable" object per page is added to the list just to get an nguiListItem
		// wrapper. RemoveAll then empties the list, and m_originalItem[page] stays as the source
		// that CreateItem clones for that page.
		for (int i = 0; i < m_pageMax; ++i) {
			GameObject templateObj = new GameObject("stampTable");
			euiStampTable table = NGUITools.AddMissingComponent<euiStampTable> (templateObj);
			if (table != null) {
				table.SetCollider(TableBounds);
				nguiListItem item = m_listPanel.Add (templateObj, TableBounds, 0);
				m_originalItem.Add (item);
				uiUtil.SetActive (templateObj, false);
			}
		}
		m_listPanel.RemoveAll ();

		if (m_tableItem == null)
			m_tableItem = new List<nguiListItem> ();
		if (m_tablePage == null)
			m_tablePage = new List<int> ();
		// Only page 0 is built at start; neighbouring pages appear when the first fit reaches
		// CreateItem.
		GameObject tableObj = Instantiate(m_originalItem[0].gameObject) as GameObject;
		if (tableObj != null) {
			uiUtil.SetActive(tableObj, true);
			SetListItem(tableObj.transform, 0);
			nguiListItem newItem = m_listPanel.Add (tableObj, TableBounds, 0);
			m_tableItem.Add (newItem);
			m_tablePage.Add (0);
			m_listPanel.Resort ();
			m_listPanel.Reposition();
		}
	}

	void CreateList()
	{
		nguiListInfo info = new nguiListInfo();
		info.clipRange = m_clipRange;
		info.softness = m_softness;
		info.movement = m_movement;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.Left;
		info.addPos = eNguiListAddPos.BottomRight;
		info.sortByIndex = true;
		// A horizontal list uses a single row; any other movement lays items out 4 per row.
		if(m_movement == eNguiListMovement.Horizontal) {
			info.yNum = 1;
		} else {
			info.xNum = 4;
		}

		// With fitting on, the list snaps to an item and raises onFitItem, which drives
		// OnListFrick.
		info.fitItem = true;
		info.scrollBar = false;

		
		m_listPanel = Earth.ListUI.Create<nguiListPanel>("StampList", m_transform, info);
		m_listPanel.colliderDepth = 0;
		m_listPanel.SetTouchEnable(true);
		
		m_listPanel.renderQueue = this.renderQueue;

		m_listPanel.onFitItem = OnListFrick;
	}

	int m_oldPage = 0;
	void OnListFrick(nguiListItem item) {
		int pageIndex = GetPage(item.trans);
		// The page-switch sound plays only while shown and only when the fitted page differs from
		// the last one, so re-fitting the same page is silent.
		if (IsDisp() && m_oldPage != pageIndex)
		{
			//フリック移動で出るSE
			if(isEnableFrickSE)
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "ITEM_DETAIL_SWITCH", -1f, -1f );
			}
		}

		if (m_onFitItem != null) {
			m_onFitItem(item);
		}

		// m_oldPage is updated before CreateItem, which may add or remove tables but does not
		// change which page is centred.
		m_oldPage = pageIndex;
		CreateItem (item);
	}

	/// <summary>
	/// Fills one table with 8 stamp panels. Page index 1, slot 3 reads stamp 1 * 8 + 3 = 11; a
	/// slot past the end of m_stampList is hidden, so the last page may be partly filled.
	/// </summary>
	void SetListItem(Transform trans, int index) {
		// Only slots with i < m_stampList.Count get an id, sprite, cursor and label; cursor and
		// label come from m_stampData by the same index, so both lists must be the same length.
		if (m_stampList != null) {
			euiStampTable table = trans.GetComponentInChildren<euiStampTable>();
			GameObject originalObj = m_originalPanel.gameObject;
			// Clones copy the template's active state, so it is switched on for copying and off
			// again afterwards.
			uiUtil.SetActive(originalObj, true);
			for (int i = 0; i < table.stampPanel.Length; ++i) {
				table.stampPanel[i] = Instantiate(originalObj) as GameObject;
				if (table.stampPanel[i] != null) {
					Transform panel = table.stampPanel[i].transform;
					panel.parent = table.gameObject.transform;
					panel.localScale = originalObj.transform.localScale;
					int stampIndex = index * 8 + i;
					if (stampIndex >= m_stampList.Count) {
						uiUtil.SetActive (panel, false);
						continue;
					}
					entityEmotionalStampMast mast = null;
					mast = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.Get(m_stampList[stampIndex]);
					euiStampListItem stampListItem = NGUITools.AddMissingComponent<euiStampListItem>(panel.gameObject);
					stampListItem.stampId = m_stampList[stampIndex];
					uiUtil.SetSprite (panel, "Offset/Slot_Frame", mast.fileName);
					uiUtil.SetActive (panel, "Offset/Slot_Select", m_stampData[stampIndex].cursor);
					uiUtil.SetActive (panel, "Offset/Label_Change", m_stampData[stampIndex].cursor);
					uiUtil.SetLabelText (panel, "Offset/Label_Change", m_stampData[stampIndex].labelText);
					uiUtil.InitAnim (panel, StampAnim);

					if (m_openingWindow)
					{
						uiUtil.PlayAnim (panel, "open0");
					}
					else
					{
						uiUtil.PlayAnim (panel, "idle");
					}

					//タッチ処理を追加
					euiButton.AddTouchEvent(panel, "Offset/Slot_Frame", m_touchAction);

					//SEを鳴らすか設定する
					if(m_isTouchSE == false)
					{
						euiButton.SetSE(panel, "Offset/Slot_Frame",null);
					}
					
				}
			}
			uiUtil.SetActive(originalObj, false);

			//必要な機能をアタッチする
			table.SetPos(StampBounds);
		}
	}

	/// <summary>
	/// Builds neighbours around the centre first, then fits the item at list position 1 for left or
	/// 3 for right. With three tables in the list, these are the previous and next pages. Returns
	/// the new page, or 0 when there is no list or no such item.
	/// </summary>
	public int ChangePage(bool left = true, bool anim = true) {
		if (m_listPanel != null) {
			CreateItem(m_listPanel.GetCenterItem());
			Transform item = null;
			if (left) {
				item = m_listPanel.GetItem(1);
			} else {
				item = m_listPanel.GetItem(3);
			}

			if (item != null) {
				// GetTableIndex falls back to 0 when the item is unknown, so the first built table
				// is fitted in that case.
				int index = GetTableIndex(item);
				if (m_tableItem[index] != null) {
					m_listPanel.FitItemToCenter(m_tableItem[index], anim);
				}

				return GetTablePage(m_tableItem[index].trans);
			}
		}

		return 0;
	}

	/// <summary>
	/// Flat index to page and slot. Index 13 is page 1, slot 5. Only tables currently built for
	/// that page are updated, and the rest read the new id from m_stampList, which the caller
	/// has changed first, when they are created.
	/// </summary>
	public void ChangeStamp(int index, string id) {
		if (m_stampData == null)
			return;

		// Cursor and label are kept; only the id changes. An index outside m_stampData throws from
		// the list indexer.
		m_stampData[index] = new euiStampView.StampData (id, m_stampData[index].cursor, m_stampData[index].labelText);
		int page = index / 8;
		int pos = index % 8;
		for (int i = 0; i < m_tablePage.Count; ++i) {
			if (m_tablePage [i] == page && i < m_tableItem.Count) {
				euiStampTable table = m_tableItem[i].trans.GetComponentInChildren<euiStampTable>();
				// A matching table without euiStampTable ends the whole update, not just this
				// table.
				if (table == null) return;
				if (table.stampPanel [pos] != null) {
					Transform panel = table.stampPanel[pos].transform;
					entityEmotionalStampMast mast = null;
					mast = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.Get (id);
					euiStampListItem stampListItem = NGUITools.AddMissingComponent<euiStampListItem>(panel.gameObject);
					stampListItem.stampId = id;
					uiUtil.SetSprite (panel, "Offset/Slot_Frame", mast.fileName);
				}
			}
		}
	}

	public int GetPage(Transform trans) {
		int page = GetTablePage (trans);
		return page;
	}

	public void InitializeStampList(List<string> stampList, int pageItemNum) {
		m_stampList = stampList;//表示させたいスタンプのリスト
		
		// Sets m_pageMax to the rounded-up page count: 19 stamps at 8 per page gives 19 / 8 = 2,
		// remainder 3, so 3. A size below 1 is treated as 1, and a null list keeps the old
		// m_pageMax.
		pageItemNum = Mathf.Max (1, pageItemNum);//1ページに乗るスタンプの数
		if (stampList != null) {
			int stampNum = stampList.Count;
			m_pageMax = stampNum / pageItemNum;
			if (stampNum % pageItemNum > 0) {
				m_pageMax++;
			}
		}
	}

	List<nguiListItem> m_originalItem = null;
	List<nguiListItem> m_tableItem = null;
	List<int> m_tablePage = null;
	void CreateItem(nguiListItem item) {
		if (m_listPanel == null)
			return;
		
		if (m_originalItem == null)
			return;
		
		if (m_tableItem == null)
			m_tableItem = new List<nguiListItem> ();
		
		if (m_tablePage == null)
			m_tablePage = new List<int> ();
		
		// GetItem is used as 1-based here: position 1 is the leftmost table and position Count the
		// rightmost. A fitted edge table causes the page beyond it to be built.
		int page = 0;
		if (item.trans != null) {
			Transform before = m_listPanel.GetItem (1);
			if (item.trans == before) {
				page = GetTablePage(item.trans);
				page--;
				// Wraps backwards: with m_pageMax 3, the page before 0 is -1 + 3 = 2.
				if (page < 0)
					page += m_pageMax;
				
				GameObject beforeObj = Instantiate (m_originalItem [page].gameObject) as GameObject;
				if (beforeObj != null) {			
					uiUtil.SetActive (beforeObj, true);
					SetListItem (beforeObj.transform, page);
					nguiListItem newItem = m_listPanel.Add (beforeObj, TableBounds, 1);
					m_tableItem.Add (newItem);
					m_tablePage.Add (page);
					m_listPanel.Resort ();
					m_listPanel.RepositionToBasedItem (item);
				}
			}
			
			Transform next = m_listPanel.GetItem (m_listPanel.Count);
			if (item.trans == next) {
				page = GetTablePage (item.trans);
				page++;
				// Wraps forwards: with m_pageMax 3, the page after 2 is 3 - 3 = 0.
				if (page > m_pageMax - 1)
					page -= m_pageMax;
				
				GameObject nextObj = Instantiate (m_originalItem [page].gameObject) as GameObject;
				if (nextObj != null) {			
					uiUtil.SetActive (nextObj, true);
					SetListItem (nextObj.transform, page);
					nguiListItem newItem = m_listPanel.Add (nextObj, TableBounds, 0);
					m_tableItem.Add (newItem);
					m_tablePage.Add (page);
					m_listPanel.Resort ();
					m_listPanel.RepositionToBasedItem (item);
				}
			}
			
			// Once more than three tables exist, tables outside the fitted item's index -1 to
			// index +1 are removed from the list, from the parallel lists and from the scene.
			if (m_listPanel.Count > 3) {
				
				int index = m_listPanel.GetItemIndex (item.trans) - 1;
				for (int i = 0; i < m_listPanel.Count; ++i) {
					if (index - 1 > i || i > index + 1) {
						Transform trans = m_listPanel.GetItem(i + 1);
						m_listPanel.Remove(trans.gameObject);
						RemoveTableItem (trans);
						m_listPanel.Resort ();
						m_listPanel.RepositionToBasedItem (item);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Linear search over the parallel lists. An unknown transform returns 0, the same result as
	/// page 0.
	/// </summary>
	int GetTablePage(Transform trans) {
		if (m_tableItem == null) {
			return 0;
		}
		
		for (int i = 0; i < m_tableItem.Count; ++i) {
			if (trans == m_tableItem [i].trans && i < m_tablePage.Count) {
				return m_tablePage [i];
			}
		}
		
		return 0;
	}
	
	int GetTableIndex(Transform trans) {
		
		if (m_tableItem == null) {
			return 0;
		}
		
		for (int i = 0; i < m_tableItem.Count; ++i) {
			if (trans == m_tableItem [i].trans) {
				return i;
			}
		}
		return 0;
	}


	/// <summary>
	/// Per-stamp state, in the same order as m_stampList, so it outlives the tables: a table built
	/// later reads cursor and label from here.
	/// </summary>
	List<StampData> m_stampData = null;

	/// <summary>
	/// 現在入力されているメッセージを実行したスタンプが選択されているかを切り替える
	/// 切り替えは一つしか行えない
	/// </summary>
	/// <param name="stampId">切り替えるスタンプのID</param>
	/// <param name="cursor">切り替え処理　スタンプをつける処理ならtrue</param>
	public void StampSelect(string stampId, bool cursor, string labelText) {
		if (m_stampData == null)
			return;

		// Only the first entry with a matching id is changed; duplicate ids keep their old state.
		for (int j = 0; j < m_stampData.Count; ++j) {
			if (m_stampData[j].stampId == stampId) {
				m_stampData[j] = new euiStampView.StampData (stampId, cursor, labelText);
				int page = j / 8; //スタンプの数÷画面に映るスタンプの数(現在は　4 × 2 ) = 現在のページ数 
				int id = j % 8; //スタンプの数 % 画面に映るスタンプの数 : 現在画面映っている場所を確認するための情報
				for (int i = 0; i < m_tablePage.Count; ++i) {
					if (m_tablePage [i] == page && i < m_tableItem.Count) {
						euiStampTable table = m_tableItem[i].trans.GetComponentInChildren<euiStampTable>();
						if (table == null) return;
						if (table.stampPanel [id] != null) {
							Transform panel = table.stampPanel [id].transform;
							uiUtil.SetActive (panel, "Offset/Slot_Select", cursor);
							uiUtil.SetActive (panel, "Offset/Label_Change", cursor);
							uiUtil.SetLabelText (panel, "Offset/Label_Change", labelText);
						}
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Reads the stored state, not the panel, so it also answers for stamps whose table is not
	/// built; an unknown id or unloaded data gives false.
	/// </summary>
	public bool GetCursor (string stampId) {
		if (m_stampData == null)
			return false;
		
		for (int j = 0; j < m_stampData.Count; ++j) {
			if (m_stampData[j].stampId == stampId) {
				return m_stampData[j].cursor;
			}
		}
		return false;
	}

	void RemoveTableItem(Transform trans) {
		for (int i = 0; i < m_tableItem.Count; ++i) {
			if (trans == m_tableItem [i].trans) {
				uiUtil.SetActive (m_tableItem [i].gameObject, false);
				// Both lists lose the same index, so table item and page number stay paired.
				m_tableItem.RemoveAt (i);
				m_tablePage.RemoveAt (i);

				if(trans != null)
				{
					Object.Destroy(trans.gameObject);
				}

				break;
			}
		}
	}
}
