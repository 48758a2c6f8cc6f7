/*
 * Shows the player's owned equipment as a scrolling icon list for one equipment part, all
 * protectors, or weapons, and tracks which icons the player has selected. SceneMain loads the
 * panel prefabs and waits for the user database and every prefab. It then builds two list panels,
 * a one- or two-column list of detailed panels and a four-column list of small icons, and starts
 * UpdateList. UpdateList gathers the items into m_haveDic, and SortDisp fills m_dispIdList with
 * one entry per row and adds each row to whichever list the sort settings choose. The lists call
 * OnDispIn and OnDispOut as rows scroll in and out; these bind icons through m_inDispDic and apply
 * the selection order kept in m_selectIdList as "part_id" strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiEquipIconList : euiScene
{
	/// <summary>
	/// When true, protectors of every part from LOWER_HEAD up to but not including forceOne are
	/// gathered, and SceneMain turns off the weapon layout even if m_category is UPPER_HEAD.
	/// </summary>
	public bool m_isProtectorAll;
	/// <summary>
	/// Equipment part to list; UPPER_HEAD selects the weapon layout, the weapon list size and the
	/// weapon data query. The default forceOne is also the exclusive upper bound of the protector
	/// part loops.
	/// </summary>
	public eEQUIPMENT_PART m_category = eEQUIPMENT_PART.forceOne;
	/// <summary>
	/// Chooses weapon row templates in CreateList and SortDisp; SceneMain sets it from the category
	/// and InitSort overwrites it from the sort scene group.
	/// </summary>
	private bool m_isWeapon = false;
	private euiIconItem.cbTouch m_touchAction;
	private euiIconItem.cbTouch m_longPressAction;
	/// <summary>
	/// Called with each icon after OnDispIn has bound it, together with its 1-based row index.
	/// </summary>
	private DispInCB m_dispInCB;

	/// <summary>
	/// Forces the small four-column list and non-detail icons whatever the sort settings say.
	/// </summary>
	public bool m_forceMiniPanel;
	public bool m_isDark;
	public bool m_isDarkLock;
	public bool m_isDsipFavoriteBtn;
	/// <summary>
	/// When set, GetHaveDictionary returns this dictionary as the item source instead of building
	/// one from a query.
	/// </summary>
	public Dictionary<eEQUIPMENT_PART, Dictionary<long, infoEquipmentUnique>> OriginalInfoDic;
    /// <summary>
    /// Replaces the default empty-list message when not null; see SetMsgNothing.
    /// </summary>
    public string m_msgNothing;
	public bool m_dispSexOnlyEquip;

	// WeaponPanel自領域
	private Bounds BoundWeapon1 = new Bounds(new Vector3(5f, 0f), new Vector3(500f, 110f));
	// WeaponPanel自領域+SKIP
	private Bounds BoundWeapon2 = new Bounds(new Vector3(5f, -15f), new Vector3(500f, 145f));
	// ProtectorPanel自領域
	private Bounds BoundProtector = new Bounds(new Vector3(-5f, 0f), new Vector3(255f, 145f));
	// Itemパネル自領域
	private Bounds ItemBound = new Bounds(new Vector3(-10f, 0f), new Vector3(122f, 120f));

	/// <summary>
	/// Clip width, height and vertical centre for the non-weapon layout; the width is used by both
	/// layouts and SetWeaponListRectInfo writes it too.
	/// </summary>
	private float m_protector_listWidth = 530f;
	private float m_protector_listHeight = 490f;
	private float m_protector_listY = -25f;
	/// <summary>
	/// Used instead of the protector height and Y when m_category is UPPER_HEAD.
	/// </summary>
	private float m_weapon_listHeight = 590f;
	private float m_weapon_listY = 21f;

	/// <summary>
	/// When false, OnDispIn shows rows in detail mode whatever the sort's skill display says, and
	/// SortDisp shows the big list unless m_forceMiniPanel is set.
	/// </summary>
	public bool m_useSort = true;
	public bool m_isChara = true;
	public bool m_isDispIconBackSprite = true;
	/// <summary>
	/// Above 0, selected icons show their 1-based selection order; 0 or less passes cursor value 0
	/// instead of the order; -1 or less also makes selection single, as SetCursorSelect clears
	/// earlier picks first.
	/// </summary>
	public int dispSelectCount = 1;
	public int EquipMemberNumber = -1;

	/// <summary>
	/// Items available to show, grouped by part and then unique id; rebuilt by each UpdateList and
	/// read by OnDispIn, GetNextItem and GetSelectInfoList.
	/// </summary>
	private Dictionary<eEQUIPMENT_PART, Dictionary<long, infoEquipmentUnique>> m_haveDic = new Dictionary<eEQUIPMENT_PART, Dictionary<long, infoEquipmentUnique>>();
	/// <summary>
	/// Rows in display order. List indexes are 1-based, so row n reads entry n - 1; with the remove
	/// button on, entry 0 is a placeholder with id -1 that keeps this offset matching the remove
	/// row.
	/// </summary>
	private List<Part_UniqueId> m_dispIdList = new List<Part_UniqueId>();
	/// <summary>
	/// The same Part_UniqueId objects as m_dispIdList, keyed by "part_id" strings, so GetNextItem's
	/// reference comparison finds them; the remove placeholder is not in here.
	/// </summary>
	private Dictionary<string, Part_UniqueId> m_dispIdListDic = new Dictionary<string, Part_UniqueId>();
	/// <summary>
	/// Icons currently scrolled into view, by part and id; filled by OnDispIn and emptied by
	/// OnDispOut, so per-icon updates only touch visible rows.
	/// </summary>
	private Dictionary<eEQUIPMENT_PART, Dictionary<long, euiIconItem>> m_inDispDic = new Dictionary<eEQUIPMENT_PART, Dictionary<long, euiIconItem>>();
    /// <summary>
    /// Selected items as "part_id" strings in selection order; a key's position plus one is the
    /// number shown on its cursor.
    /// </summary>
    public List<string> m_selectIdList = new List<string>();

	private euiListPanel m_listPanel;
	private euiListPanel m_listPanel2;
	/// <summary>
	/// Ordered item list from the last query; SortDisp walks it to set the row order.
	/// GetHaveDictionary leaves it unchanged when OriginalInfoDic is used.
	/// </summary>
	private List<infoEquipmentUnique> m_sortedList;
	/// <summary>
	/// When set, replaces GetInfoList as the source of the ordered item list.
	/// </summary>
	public GetInfoListFunc m_getInfoListFunc;

	/// <summary>
	/// Template ids returned by Register on the big list: m_goId for standard rows, m_goIdB for
	/// weapons with more than three skill slots, which use the taller bound.
	/// </summary>
	private int m_goId = -1;
	private int m_goIdB = -1;
	/// <summary>
	/// Template id of the small icon cell on the four-column list.
	/// </summary>
	private int m_goId2 = -1;

	private bool m_useLabelPoint;

	public eSORTSCENE m_sortType = eSORTSCENE.number;
	public bool useLabelPoint
	{
		set { m_useLabelPoint = value; }
		get { return m_useLabelPoint; }
	}

	public int iconSelectCount
	{
		get;
		private set;
	}

	public int itemHaveCount
	{
		get;
		private set;
	}

	public int itemHaveMax
	{
		get;
		private set;
	}

	/// <summary>
	/// Per-item filter used by GetInfoList; when set for protectors, items are gathered per part
	/// and sorted again as one list.
	/// </summary>
	public cbAddCheck m_cbAddCheck;

	/// <summary>
	/// When set, Loadpanel gives this alpha callback to the small icon template and a zero-alpha
	/// callback to the detail template.
	/// </summary>
	public euiLadelFadeAnimControler.cbAlpha m_cbPointFadeAnimAlpha;

	private euiIconItem m_originalPanelEui;
	private euiIconItem m_originalPanelEui2;
	private nguiObject m_originalPanel;
	private nguiObject m_originalPanel2;
	private nguiObject m_cursorSelect;
	private nguiObject m_skillPanel;
	private nguiObject m_nguiMsg;
    private nguiObject m_nguiRemove;
	private nguiObject m_nguiRemove2;

	/// <summary>
	/// Template ids of the remove button row on the big and small lists.
	/// </summary>
	private int m_goId3 = -1;
	private int m_goId4 = -1;

	/// <summary>
	/// One-shot callback run after the next UpdateList and then cleared; m_updateCompliteCB2 below
	/// runs after every update.
	/// </summary>
	private System.Action m_updateCompliteCB;
	private System.Action m_updateCompliteCB2;

	/// <summary>
	/// Handle of the running UpdateList coroutine, null when none is running; StopUpdateCol relies
	/// on this.
	/// </summary>
	private IEnumerator m_UpdateCol;
	private bool isSort = false;

	/// <summary>
	/// Scroll position saved when the lists are hidden and restored by SortDisp; SetSort resets it
	/// to 0 so a changed sort starts at the top.
	/// </summary>
	private float oldScroll = 0f;

    /// <summary>
    /// Filled by FooterUpdate with the open item scene each time it runs.
    /// </summary>
    public euiItem m_parent;

    public bool dispRemoveBtn;
    public string msgRemoveBtn;
    public EarthUIButton.TouchAction cbTouchRemove;
	/// <summary>
	/// Whether the remove row's cursor should show; kept while the row is out of view so
	/// OnDispInRemove can restore it.
	/// </summary>
	private bool m_dispCursorRemove = false;
	private Transform m_removeBtnTrans;
	private Transform m_removeCursorTrans;

	// 点滅管理
	private IEnumerator m_BlinkMng;
	// 演出管理
	private int m_BlicnkMngCount;

	/// <summary>
	/// Handle of the PointFadeMng loop, null when it is not running.
	/// </summary>
	private IEnumerator m_PointFadeMng;

	/// <summary>
	/// The values are read when SceneMain builds the lists and by DispNothingMsg, so lists that
	/// already exist keep their old clip rectangle.
	/// </summary>
	public void SetProtectorListRectInfo( float _listWidth, float _listHeight, float _listY )
	{
		m_protector_listWidth = _listWidth;
		m_protector_listHeight = _listHeight;
		m_protector_listY = _listY;
	}

	/// <summary>
	/// Sets the weapon layout's height and Y; the width goes into the shared width field, so it
	/// changes the protector layout as well.
	/// </summary>
	public void SetWeaponListRectInfo(float _listWidth, float _listHeight, float _listY)
	{
		m_protector_listWidth = _listWidth;
		m_weapon_listHeight = _listHeight;
		m_weapon_listY = _listY;
	}

	public void SetTouchEventInfo(euiIconItem.cbTouch action)
	{
		m_touchAction = action;
	}

	public void SetLongPressEventInfo(euiIconItem.cbTouch action)
	{
		m_longPressAction = action;
	}

	public void SetDsipInCB( DispInCB action )
	{
		m_dispInCB = action;
	}

	/// <summary>
	/// Non-null turns on panel messages in both templates and in every bound icon, and is called
	/// after each row is bound.
	/// </summary>
	private DispInCB m_panelMsgCB;

	public void SetPanelMsgCB( DispInCB action )
	{
		m_panelMsgCB = action;
	}

	public euiListPanel GetEuiListPanel(bool bigIcon)
	{
		if (bigIcon)
		{
			return m_listPanel;
		}
		else
		{
			return m_listPanel2;
		}
	}

	/// <summary>
	/// Big detail rows need the sort's skill display on, sorting in use and no forced mini panel.
	/// The sort settings are loaded on first use.
	/// </summary>
	public bool IsIconBig()
	{
		if (m_infoSort == null)
		{
			InitSort();
		}
		return m_infoSort.GetDispSkill() && m_useSort && m_forceMiniPanel == false;
	}

	/// <summary>
	/// Counts part groups in m_haveDic, not individual items.
	/// </summary>
	public int GetHaveCount()
	{
		if (m_haveDic == null)
		{
			return 0;
		}
		return m_haveDic.Count;
	}

	//-------------------------------------------------------------------------
	// デストラクタ
	//-------------------------------------------------------------------------
	protected override void FinalizeScene()
	{
		// The coroutines are stopped first so none of them reads the collections and panels
		// released below.
		StopUpdateCol();
		StopBlinkMng();
		StopPointFadeMng();

		if (m_haveDic != null)
		{
			m_haveDic.Clear();
		}

		if (m_dispIdList != null)
		{
			m_dispIdList.Clear();
		}

		if (m_selectIdList != null)
		{
			m_selectIdList.Clear();
		}

		// Lists are unloaded and nulled so SortDisp and SetVisible skip them afterwards.
		if (m_listPanel != null)
		{
			m_listPanel.Unload();
			m_listPanel = null;
		}

		if (m_listPanel2 != null)
		{
			m_listPanel2.Unload();
			m_listPanel2 = null;
		}

		if (m_originalPanelEui != null)
		{
			m_originalPanelEui.Unload();
		}

		if (m_originalPanelEui2 != null)
		{
			m_originalPanelEui2.Unload();
		}

		if (m_originalPanel != null)
		{
			m_originalPanel.Unload();
		}

		if (m_originalPanel2 != null)
		{
			m_originalPanel2.Unload();
		}

		if (m_cursorSelect != null)
		{
			m_cursorSelect.Unload();
		}

		if (m_skillPanel != null)
		{
			m_skillPanel.Unload();
		}

		if (m_nguiMsg != null)
		{
			m_nguiMsg.Unload();
		}

		if (m_nguiRemove != null)
		{
			m_nguiRemove.Unload();
		}

		if (m_nguiRemove2 != null)
		{
			m_nguiRemove2.Unload();
		}
	}

	/// <summary>
	/// Passes the priority to every loaded prefab and template; SetVisible uses 10 when shown and
	/// 50 when hidden.
	/// </summary>
	public void ChangeLoadPriority(int pri)
	{
		if ( m_originalPanel != null )
		{
			m_originalPanel.ChangeLoadPriority( pri );
		}
		if ( m_originalPanel2 != null )
		{
			m_originalPanel2.ChangeLoadPriority( pri );
		}
		if ( m_originalPanelEui != null )
		{
			m_originalPanelEui.ChangeLoadPriority( pri );
		}
		if ( m_originalPanelEui2 != null )
		{
			m_originalPanelEui2.ChangeLoadPriority( pri );
		}

		if ( m_cursorSelect != null )
		{
			m_cursorSelect.ChangeLoadPriority( pri );
		}

		if ( m_nguiMsg != null )
		{
			m_nguiMsg.ChangeLoadPriority(pri);
		}

		if ( m_skillPanel != null )
		{
			m_skillPanel.ChangeLoadPriority( pri );
		}

		if (m_nguiRemove != null)
		{
			m_nguiRemove.ChangeLoadPriority(pri);
		}

		if (m_nguiRemove2 != null)
		{
			m_nguiRemove2.ChangeLoadPriority(pri);
		}


	}

	//-------------------------------------------------------------------------
	// コルーチン
	//-------------------------------------------------------------------------
	protected override IEnumerator SceneMain()
	{
		// Stays false until the lists exist; UpdateList waits on it and DispNothingMsg checks it.
		isInit = false;

		// The weapon layout is chosen for UPPER_HEAD unless all protectors are listed.
		if (m_category == eEQUIPMENT_PART.UPPER_HEAD)
		{
			m_isWeapon = true;
		}

		if (m_isProtectorAll)
		{
			m_isWeapon = false;
		}

		// 座標設定
		m_transform.localPosition = new Vector3(0f, 0f);
		// スケール設定
		m_transform.localScale = Vector3.one * uiUtil.screenScale;

		// Starts the prefab loads, then waits for the user database that GetInfoList and InitSort
		// read.
		Loadpanel();

		while (!SingletonMonoBehaviour<dbUser>.instance.IsValid())
		{
			yield return new WaitForEndOfFrame();
		}

		// CreateList instantiates these prefabs, so each must be loaded first; the remove prefabs
		// exist only when dispRemoveBtn is set, hence the null checks below.
		while (m_originalPanel.isLoaded == false ||
			m_originalPanel2.isLoaded == false ||
			m_cursorSelect.isLoaded == false ||
			m_skillPanel.isLoaded == false || 
			m_nguiMsg.isLoaded == false )
		{
			yield return new WaitForEndOfFrame();
		}

		if (m_nguiRemove != null)
		{
			while (m_nguiRemove.isLoaded == false)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		if (m_nguiRemove2 != null)
		{
			while (m_nguiRemove2.isLoaded == false)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		// The message instance is needed only while CreateList clones it into the detail template,
		// and it is destroyed right after; DispNothingMsg creates its own instance when the list
		// is empty.
		if (m_nguiMsg.gameObject == null)
		{
			if (m_dispSexOnlyEquip || m_panelMsgCB != null)
			{
				m_nguiMsg.Instantiate(m_transform);
                uiUtil.SetActive(m_nguiMsg, false);
			}
		}

		CreateList();
		CreateList2();

		if (m_nguiMsg.gameObject != null)
		{
			m_nguiMsg.DestroyOnly();
		}

		// リスト構築
		StartUpdateItemList();

		isInit = true;
	}

	/// <summary>
	/// Creates the two icon templates and requests each prefab once; the null checks stop a second
	/// call from loading again. Both remove prefabs come from the same asset, one for each list.
	/// </summary>
	private void Loadpanel()
	{
		if (m_originalPanelEui == null)
		{
			m_originalPanelEui = AddLayout<euiIconItem>(m_transform);
		}

		if (m_originalPanelEui2 == null)
		{
			m_originalPanelEui2 = AddLayout<euiIconItem>(m_transform);
		}

		if (m_cursorSelect == null)
		{
			m_cursorSelect = LoadObject("Weapon_Panel_Selected");
		}

        if ( dispRemoveBtn && m_nguiRemove == null)
		{
            m_nguiRemove = LoadObject("Item_Panel_Out");
		}

		if (dispRemoveBtn && m_nguiRemove2 == null)
		{
			m_nguiRemove2 = LoadObject("Item_Panel_Out");
		}

		if (m_originalPanel == null)
		{
			m_originalPanel = LoadObject("Weapon_Panel2");
		}

		if (m_skillPanel == null)
		{
			m_skillPanel = LoadObject("Weapon_Panel_Skill");
		}

		if (m_originalPanel2 == null)
		{
			m_originalPanel2 = LoadObject("Item_Panel2");
		}

		if (m_cbPointFadeAnimAlpha != null && m_originalPanelEui != null && m_originalPanelEui2 != null)
		{
			m_originalPanelEui.useFadeLabel = euiLadelFadeAnimControler.GetAlphaZero;
			m_originalPanelEui2.useFadeLabel = m_cbPointFadeAnimAlpha;
		}

		if (m_nguiMsg == null)
		{
			m_nguiMsg = LoadObject("Alchemy_Equip_Slot_Label");
		}
	}

	/// <summary>
	/// Builds the big list and its detail row template. The template's parts are instantiated under
	/// this scene and handed to NewListSystemInit, then the template is registered; Register
	/// returns the id that SortDisp passes to Add for each row.
	/// </summary>
	private void CreateList()
	{
		nguiListInfo SetData = CreateLisiInfo1();
		m_listPanel = Earth.ListUI.Create<euiListPanel>("EquipList" + m_category + "_big", this.transform, SetData, renderQueue);
		m_listPanel.colliderDepth = 1;
		m_listPanel.renderQueue = renderQueue;

		m_originalPanelEui.DispOff();
		m_originalPanelEui.useDetailModeEquip = true;
		m_originalPanelEui.useNewList = true;
		m_originalPanelEui.useCursor = true;
		m_originalPanelEui.usePanelMsg = (m_panelMsgCB != null);
		m_originalPanelEui.useSexOnlyEquip = m_dispSexOnlyEquip;
		m_originalPanelEui.useLabelPoint = useLabelPoint;

		m_originalPanel.Instantiate(this.transform);

		uiUtil.SetActive(m_originalPanelEui.gameObject, false);

		m_originalPanel2.Instantiate(this.transform);
		m_cursorSelect.Instantiate(this.transform);
        uiUtil.SetActive(m_cursorSelect, false);

		GameObject messageObject = null;
		if (m_dispSexOnlyEquip || m_panelMsgCB != null)
		{
			if (m_nguiMsg.gameObject != null)
			{
				messageObject = Instantiate (m_nguiMsg.gameObject) as GameObject;
				uiUtil.SetParent ( messageObject.transform, this.transform );
			}
		}

		m_skillPanel.Instantiate (this.transform);
		m_originalPanelEui.NewListSystemInit ( m_originalPanel2.gameObject, null, m_originalPanel.gameObject, m_skillPanel.gameObject, m_cursorSelect.gameObject, messageObject );

		uiUtil.SetDepthMin( m_originalPanelEui.gameObject, 2 );

		// The two weapon templates differ only in bounds: BoundWeapon2 is 35 taller and sits 15
		// lower, for weapons with more than three skill slots.
		if (m_isWeapon)
		{
			m_goId = m_listPanel.Register(m_originalPanelEui.gameObject, BoundWeapon1, OnDispIn, OnDispOut);
			m_goIdB = m_listPanel.Register(m_originalPanelEui.gameObject, BoundWeapon2, OnDispIn, OnDispOut);
		}
		else
		{
			m_goId = m_listPanel.Register(m_originalPanelEui.gameObject, BoundProtector, OnDispIn, OnDispOut);
		}

		// The remove row uses the protector bound; SortDisp adds it as the first row.
		if (m_nguiRemove != null)
		{
			m_nguiRemove.Instantiate(this.transform);

			if (msgRemoveBtn != null)
			{
				EarthUILabel label = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiRemove.transform, "Offset/Btn_Item/Hazusu_Label");
				if (label != null)
				{
					// Label and button sizes here fit a big list row; CreateList2 uses smaller
					// values for the small icon cell.
					label.SetDimensions(140, 30);
					uiUtil.SetLabelMsg(label, msgRemoveBtn);
				}

				EarthUISprite btn = euiLayoutBase.FindComponent<EarthUISprite>(m_nguiRemove.transform, "Offset/Btn_Item");
				if (btn != null)
				{
					btn.transform.localPosition = new Vector3(0f, -16f);
					uiUtil.SetSpriteSize(btn, 482, 272);

					BoxCollider boxCol = euiLayoutBase.FindComponent<BoxCollider>(btn.transform, null);
					if (boxCol != null)
					{
						boxCol.size = new Vector3(482, 272);
					}
				}
			}

			m_goId3 = m_listPanel.Register(m_nguiRemove.gameObject, BoundProtector, OnDispInRemove, OnDispOutRemove);
			uiUtil.SetActive(m_nguiRemove, false);
		}
	}

	/// <summary>
	/// Builds the small icon list. It clones the already instantiated item panel and cursor so this
	/// template owns separate copies, and passes no detail panel, skill panel or message object.
	/// </summary>
	private void CreateList2()
	{
		nguiListInfo SetData = CreateLisiInfo2();
		m_listPanel2 = Earth.ListUI.Create<euiListPanel>("EquipList" + m_category, this.transform, SetData, renderQueue);
		m_listPanel2.colliderDepth = 1;
		m_listPanel2.renderQueue = renderQueue;

		m_originalPanelEui2.DispOff();
		m_originalPanelEui2.useNewList = true;
		m_originalPanelEui2.useCursor = true;
		m_originalPanelEui2.usePanelMsg = (m_panelMsgCB != null);
		m_originalPanelEui2.useSexOnlyEquip = m_dispSexOnlyEquip;
		m_originalPanelEui2.useLabelPoint = useLabelPoint;

		uiUtil.SetActive(m_originalPanelEui2.gameObject, false);

		GameObject panel = Instantiate(m_originalPanel2.gameObject) as GameObject;
		uiUtil.SetParent ( panel.transform, this.transform );

		GameObject cursor = Instantiate(m_cursorSelect.gameObject) as GameObject;
		uiUtil.SetParent ( cursor.transform, this.transform );
		m_originalPanelEui2.NewListSystemInit ( panel, null, null, null, cursor );

		uiUtil.SetDepthMin( m_originalPanelEui2.gameObject, 2 );

		m_goId2 = m_listPanel2.Register(m_originalPanelEui2.gameObject, ItemBound, OnDispIn, OnDispOut);

		if (m_nguiRemove2 != null)
		{
			m_nguiRemove2.Instantiate(this.transform);

			if (msgRemoveBtn != null)
			{
				EarthUILabel label = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiRemove2.transform, "Offset/Btn_Item/Hazusu_Label");
				if (label != null)
				{
					label.SetDimensions(88, 30);
					uiUtil.SetLabelMsg(label, msgRemoveBtn);
				}

				EarthUISprite btn = euiLayoutBase.FindComponent<EarthUISprite>(m_nguiRemove2.transform, "Offset/Btn_Item");
				if (btn != null)
				{
					btn.transform.localPosition = new Vector3(0f, 0f);
					uiUtil.SetSpriteSize(btn, 256, 256);

					BoxCollider boxCol = euiLayoutBase.FindComponent<BoxCollider>(btn.transform, null);
					if (boxCol != null)
					{
						// The collider is 220 square inside the 256 square sprite.
						boxCol.size = new Vector3(220, 220);
					}
				}
			}

			m_goId4 = m_listPanel2.Register(m_nguiRemove2.gameObject, ItemBound, OnDispInRemove, OnDispOutRemove);
			uiUtil.SetActive(m_nguiRemove2, false);
		}
	}

	/// <summary>
	/// Two columns anchored top-left for protectors, one top-centred column for weapons; with the
	/// defaults, the weapon clip is centred at Y 21 with height 590 and width 530.
	/// </summary>
	private nguiListInfo CreateLisiInfo1()
	{
		nguiListInfo SetData = new nguiListInfo ();
		float _listWidth = m_protector_listWidth;
		float _listHeight = m_protector_listHeight;
		float _listY = m_protector_listY;
		if (m_category == eEQUIPMENT_PART.UPPER_HEAD)
		{
			_listHeight = m_weapon_listHeight;
			_listY = m_weapon_listY;
		}
		SetData.clipRange = new Vector4 ( 0f, _listY, _listWidth, _listHeight );
		SetData.xNum = 2;
		SetData.pivot = UIWidget.Pivot.TopLeft;
		if (m_category == eEQUIPMENT_PART.UPPER_HEAD)
		{
			SetData.xNum = 1;
			SetData.pivot = UIWidget.Pivot.Top;
		}
		SetData.softness = new Vector2 ( 0, 10f );
		SetData.movement = eNguiListMovement.Vertical;
		SetData.addPos = eNguiListAddPos.BottomRight;
		SetData.padding = Vector2.zero;
		SetData.sortByIndex = true;
		SetData.fitItem = false;
		// スクロールバー有効化
		SetData.scrollBar = true;
		SetData.scrollBarScale = 1f;

		return SetData;
	}

	/// <summary>
	/// Four columns inside the same clip rectangle as the big list, so either list fills the same
	/// area.
	/// </summary>
	private nguiListInfo CreateLisiInfo2()
	{
		nguiListInfo SetData = new nguiListInfo ();
		float _listWidth = m_protector_listWidth;
		float _listHeight = m_protector_listHeight;
		float _listY = m_protector_listY;
		if (m_category == eEQUIPMENT_PART.UPPER_HEAD)
		{
			_listHeight = m_weapon_listHeight;
			_listY = m_weapon_listY;
		}
		SetData.clipRange = new Vector4 ( 0, _listY, _listWidth, _listHeight );
		SetData.xNum = 4;
		SetData.pivot = UIWidget.Pivot.TopLeft;
		SetData.softness = new Vector2 ( 0, 10f );
		SetData.movement = eNguiListMovement.Vertical;
		SetData.addPos = eNguiListAddPos.BottomRight;
		SetData.padding = Vector2.zero;
		SetData.sortByIndex = true;
		SetData.fitItem = false;
		// スクロールバー有効化
		SetData.scrollBar = true;
		SetData.scrollBarScale = 1f;

		return SetData;
	}

	/// <summary>
	/// Acts only when visibility changes. Hiding saves the shown list's scroll position, clears all
	/// rows and row bookkeeping, and lowers load priority. Showing raises priority and rebuilds the
	/// rows through UpdateList, passing on the pending one-shot callback.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;

			StopUpdateCol();
			StopPointFadeMng();

			if (m_listPanel != null)
			{
				if (visible)
				{
					m_listPanel.Disp(false);
				}
				else
				{
					if(m_listPanel.IsDisp())
					{
						// If both lists report being shown, the small list's value below
						// overwrites this one.
						oldScroll = m_listPanel.GetScrollValue();
					}
					m_listPanel.RemoveAll();
					m_dispIdList.Clear();
					m_dispIdListDic.Clear();
					foreach (eEQUIPMENT_PART key in m_inDispDic.Keys)
					{
						m_inDispDic[key].Clear();
					}
					m_inDispDic.Clear();
                    m_listPanel.DispOff();
				}
			}
			if (m_listPanel2 != null)
			{
				if (visible)
				{
					m_listPanel2.Disp(false);
				}
				else
				{
					if(m_listPanel2.IsDisp())
					{
						oldScroll = m_listPanel2.GetScrollValue();
					}
					m_listPanel2.RemoveAll();
					m_listPanel2.DispOff();
				}
			}

			if (visible)
			{
				ChangeLoadPriority(10);
				isSort = true;
				// リスト構築
				StartUpdateItemList(m_updateCompliteCB);
			}
			else
			{
				ChangeLoadPriority(50);
                if (m_nguiMsg != null)
                {
                    if (m_nguiMsg.gameObject != null)
                    {
                        m_nguiMsg.DestroyOnly();
                    }
                }

			}
		}
	}

	public override bool IsActive()
	{
		return m_visible;
	}

	/// <summary>
	/// Refreshes only the icons in view, without rebuilding rows.
	/// </summary>
	public void IconUpdateOnly()
	{
		foreach (eEQUIPMENT_PART key in m_inDispDic.Keys)
		{
			foreach (euiIconItem icon in m_inDispDic[key].Values)
			{
				icon.UpdateIconPanel(false);
			}
		}
	}

	public void SetUpdateCompleteCB(System.Action cb)
	{
		m_updateCompliteCB2 = cb;
	}

	/// <summary>
	/// Any running UpdateList is stopped first, so the null check that follows always passes and
	/// the newest request wins. A stopped run never calls its callback, and cb replaces any earlier
	/// pending one.
	/// </summary>
	public void StartUpdateItemList(System.Action cb = null)
	{
		m_updateCompliteCB = cb;
		StopUpdateCol();
		if (m_UpdateCol == null)
		{
			m_UpdateCol = UpdateList();
			CoroutineMng.Start(m_UpdateCol);
		}
	}

	private void StopUpdateCol()
	{
		if (m_UpdateCol != null)
		{
			CoroutineMng.Stop(m_UpdateCol);
			m_UpdateCol = null;
		}
	}


	/// <summary>
	/// Does nothing while hidden, since SetVisible starts it again on show. Otherwise waits for
	/// SceneMain to finish, rebuilds m_haveDic, the rows and the selection, and then runs the
	/// one-shot callback (cleared after use) followed by the persistent one.
	/// </summary>
	private IEnumerator UpdateList()
	{
		if (m_visible == false)
		{
			yield break;
		}

		while (isInit == false)
		{
			yield return new WaitForEndOfFrame();
		}
		itemHaveMax = 0;
		itemHaveCount = 0;

		m_haveDic = GetHaveDictionary();
		SortDisp();
		// Must come after SortDisp, because it checks selections against the freshly built
		// m_dispIdListDic.
		NonSelectFilterItem();

		if (m_haveDic != null)
		{
			// Counts part groups, as GetHaveCount does.
			itemHaveCount = m_haveDic.Count;
		}


		if (m_updateCompliteCB != null)
			m_updateCompliteCB();

		m_updateCompliteCB = null;

		if (m_updateCompliteCB2 != null)
			m_updateCompliteCB2();

		// Marks that no update is running, so StopUpdateCol has nothing to stop.
		m_UpdateCol = null;
	}

	/// <summary>
	/// Groups the item list by each item's equipment position and unique id; a repeated id within
	/// one part keeps its first entry. The list is also kept in m_sortedList for SortDisp.
	/// </summary>
	private Dictionary<eEQUIPMENT_PART, Dictionary<long, infoEquipmentUnique>> GetHaveDictionary()
	{
		if (OriginalInfoDic != null)
		{
			return OriginalInfoDic;
		}

		List<infoEquipmentUnique> sortedList = m_sortedList = (m_getInfoListFunc == null) ? GetInfoList() : m_getInfoListFunc();
		Dictionary<eEQUIPMENT_PART, Dictionary<long, infoEquipmentUnique>> dic = new Dictionary<eEQUIPMENT_PART, Dictionary<long, infoEquipmentUnique>>();
		foreach (infoEquipmentUnique info in sortedList)
		{
			eEQUIPMENT_PART part = info.mEquipment.position;
			if (dic.ContainsKey(part) == false)
			{
				dic[part] = new Dictionary<long, infoEquipmentUnique>();
			}
			if (dic[part].ContainsKey(info.uniqueId) == false)
			{
				dic[part].Add(info.uniqueId, info);
			}
		}
		return dic;
	}

	/// <summary>
	/// Queries the user database with the current sort settings. Weapons come from one query,
	/// filtered by m_cbAddCheck when it is set. All protectors, or one part with a filter, come
	/// from one query per part, pass through m_cbAddCheck and are sorted again together. A single
	/// part without a filter is a single query.
	/// </summary>
	private List<infoEquipmentUnique> GetInfoList()
	{
		if (m_category == eEQUIPMENT_PART.UPPER_HEAD)
		{
			if (m_cbAddCheck == null)
			{
				return new List<infoEquipmentUnique>(SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapons(null, m_infoSort));
			}
			else
			{
				List<infoEquipmentUnique> list = new List<infoEquipmentUnique>();

				List<infoEquipmentUnique> weapons = new List<infoEquipmentUnique>(SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapons(null, m_infoSort));
				foreach (infoEquipmentUnique info in weapons)
				{
					if (m_cbAddCheck(info))
					{
						list.Add(info);
					}
				}

				return list;
			}
		}
		else if (m_isProtectorAll || m_cbAddCheck != null)
		{
			List<infoEquipmentUnique> list = new List<infoEquipmentUnique>();
			List<infoEquipmentUnique> infoListProtector = null;
			eEQUIPMENT_PART catStart = eEQUIPMENT_PART.LOWER_HEAD;
			eEQUIPMENT_PART catEnd = eEQUIPMENT_PART.forceOne;
			// With a filter and one part the loop runs once: for category c the range becomes c up
			// to but not including c + 1.
			if (m_isProtectorAll == false && m_cbAddCheck != null)
			{
				catEnd = catStart = m_category;
				++catEnd;
			}
			for (eEQUIPMENT_PART cat = catStart; cat < catEnd; ++cat)
			{
				infoListProtector = new List<infoEquipmentUnique>(SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtectors(null, cat, m_infoSort));
				foreach (infoEquipmentUnique info in infoListProtector)
				{
					if (m_cbAddCheck == null)
					{
						list.Add(info);
					}
					else
					{
						if (m_cbAddCheck(info))
						{
							list.Add(info);
						}
					}
				}
			}
			// A list gathered from several queries is sorted again as a whole, so it follows the
			// sort rule rather than per-part order.
			if (m_infoSort != null)
			{
				SingletonMonoBehaviour<dbUser>.instance.iSortEquipment(list, m_infoSort.GetSortRule());
			}
			return list;
		}
		return new List<infoEquipmentUnique>(SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtectors(null, m_category, m_infoSort));
	}

	/// <summary>
	/// Deselects each selected key whose item is no longer among the displayed rows, for example
	/// after a filter hides it. The loop runs backwards because each deselect removes that key from
	/// m_selectIdList.
	/// </summary>
	private void NonSelectFilterItem()
	{
		Part_UniqueId part;
		eEQUIPMENT_PART nowpart;
		long nowid;
		for (int i = m_selectIdList.Count - 1; i >= 0; i--)
		{
			SplitIdPart(m_selectIdList[i], out nowid, out nowpart);
			if (!m_dispIdListDic.TryGetValue(m_selectIdList[i], out part))
			{
				// forceSelect 0 deselects whatever the current toggle state.
				SetCursorSelect (nowpart, nowid, 0);
			}
		}
	}

	/// <summary>
	/// Sort and filter settings of the current sort scene, loaded by InitSort from the user's
	/// stored sorts; null until InitSort runs.
	/// </summary>
	public infoSort m_infoSort
	{
		get;
		private set;
	}
	//-------------------------------------------------------------------------
	// sort
	//-------------------------------------------------------------------------
	public void SetSortScene(eSORTSCENE eScene)
	{
		// The settings are reloaded only when the scene actually changes.
		if (m_sortType == eScene)
		{
			return;
		}
		m_sortType = eScene;
		InitSort();
	}

	/// <summary>
	/// Resolves the number sentinel to equip for weapons or knight otherwise. It then sets the
	/// weapon layout flag from the scene's group and loads that scene's settings, indexed by the
	/// enum value.
	/// </summary>
	private void InitSort()
	{
		entityUser euser = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		if (m_sortType == eSORTSCENE.number)
		{
			if (m_category == eEQUIPMENT_PART.UPPER_HEAD)
			{
				m_sortType = eSORTSCENE.equip;
			}
			else
			{
				m_sortType = eSORTSCENE.knight;
			}
		}
		switch (m_sortType)
		{
			case eSORTSCENE.gallery:
			case eSORTSCENE.status:
			case eSORTSCENE.alchemyBase:
			case eSORTSCENE.alchemyMaterial:
			case eSORTSCENE.alchemyDust:
			case eSORTSCENE.alchemyAmulet:
			case eSORTSCENE.alchemySlot:
			case eSORTSCENE.equip:
			case eSORTSCENE.equipSkill:
				m_isWeapon = true;
				break;
			default:
				m_isWeapon = false;
				break;
		}
		m_infoSort = euser.infoSorts[(int)m_sortType];
	}

	/// <summary>
	/// Copies skill display, priority, rule and every filter into m_infoSort, which must already be
	/// loaded. When isChange is true and the list is visible, the scroll resets to the top and the
	/// rows are rebuilt; otherwise the copy waits for the next rebuild.
	/// </summary>
	public void SetSort(infoSort infoSort, bool isChange)
	{
		isSort = isChange;

		m_infoSort.SetDispSkill(infoSort.GetDispSkill());
		m_infoSort.SetSortPriority(infoSort.GetSortPriority());
		m_infoSort.SetSortRule(infoSort.GetSortRule());
		for (eITEMSORTFILTER i = eITEMSORTFILTER.btn_01; i < eITEMSORTFILTER.num; ++i)
		{
			m_infoSort.SetFilter(i, infoSort.GetFilter(i));
		}

		if (isSort && m_visible)
		{
			oldScroll = 0;
			StartUpdateItemList();
		}
	}

	/// <summary>
	/// Rebuilds rows from m_sortedList. It clears both lists and all row bookkeeping, adds the
	/// optional remove row, adds one row per item to the big or small list, and shows the chosen
	/// list at the saved scroll. It returns with no change while hidden or before the lists exist,
	/// and returns after clearing when there is no item data.
	/// </summary>
	private void SortDisp()
	{
		if (m_visible == false)
			return;
		if (m_listPanel == null || m_listPanel2 == null)
		{
			return;
		}
		m_listPanel.DispOff();
		m_listPanel2.DispOff();
		m_listPanel.RemoveAll();
		m_listPanel2.RemoveAll();

		m_dispIdList.Clear();
		m_dispIdListDic.Clear();
		m_inDispDic.Clear();

		if (m_haveDic == null || m_sortedList == null)
		{
			return;
		}

		//-------------------------------------------------------------------------------------

		if (dispRemoveBtn && m_nguiRemove != null && m_nguiRemove2 != null)
		{
			// Placeholder that keeps m_dispIdList aligned with list indexes for the remove row; it
			// has no m_haveDic entry and is not put in m_dispIdListDic.
			Part_UniqueId PId_U = new Part_UniqueId();
			PId_U.part = eEQUIPMENT_PART.UPPER_BODY;
			PId_U.id = -1;
			m_dispIdList.Add(PId_U);
			if (m_infoSort != null && m_infoSort.GetDispSkill() && m_forceMiniPanel == false)
			{
				m_listPanel.Add(m_goId3, 1, 0);
			}
			else
			{
				m_listPanel2.Add(m_goId4, 1, 0);
			}
		}
		foreach(infoEquipmentUnique info in m_sortedList)
		{
			eEQUIPMENT_PART part = info.uniquePart;
			long id = info.uniqueId;
			bool disp = true;

			// Same key format as the selection list: part value 3 and id 120 give "3_120".
			string key = ((int)part) + "_" + id;

			if (m_useSort == false)
			{
				disp = true;
			}

			if (disp)
			{
				Part_UniqueId PId_U = new Part_UniqueId();
				PId_U.part = part;
				PId_U.id = id;
				m_dispIdList.Add(PId_U);
				// Add expects each key only once per rebuild; the dictionaries were cleared above.
				m_dispIdListDic.Add(key, PId_U);
				if (m_infoSort != null && m_infoSort.GetDispSkill() && m_forceMiniPanel == false)
				{
					if (m_isWeapon)
					{
						// A weapon whose skill categories are [anything, none, growth, any other
						// value] counts 2 slots and gets the standard row; 4 or more slots get the
						// taller one.
						if (GetSkillSlotNum(m_haveDic[part][id]) <= 3)
						{
							m_listPanel.Add(m_goId, 1, 0);
						}
						else
						{
							m_listPanel.Add(m_goIdB, 1, 0);
						}
					}
					else
					{
						m_listPanel.Add(m_goId, 1, 0);
					}
				}
				else
				{
					m_listPanel2.Add(m_goId2, 1, 0);
				}
			}

		}

		// The big list is shown when skill display is on or sorting is off, unless the mini panel
		// is forced; otherwise the small list is shown.
		if ((m_infoSort != null && m_infoSort.GetDispSkill()) || !m_useSort)
		{
			if (m_forceMiniPanel == false)
			{
				m_listPanel.Reposition();
				m_listPanel.Disp(false);
				m_listPanel.Scroll(oldScroll, true);
			}
			else
			{
				m_listPanel2.Reposition();
				m_listPanel2.Disp(false);
				m_listPanel2.Scroll(oldScroll, true);
			}
		}
		else
		{
			m_listPanel2.Reposition();
			m_listPanel2.Disp(false);
			m_listPanel2.Scroll(oldScroll, true);
		}

		isSort = false;

		// Refreshes the parent scene's footer and the empty-list message once the row count is
		// known.
		FooterUpdate();
		DispNothingMsg();
	}

	private bool FilterCheck(string id)
	{
		return true;
	}

	/// <summary>
	/// The first entry always counts as a slot, and each later one counts only if it is neither
	/// none nor growth. Returns 0 for null info or when the item has no weapon data.
	/// </summary>
	public int GetSkillSlotNum(infoEquipmentUnique info)
	{
		if (info == null)
		{
			return 0;
		}
		int skillSlotNum = 0;
		entityEquipmentWeapon ee = info.mEquipmentWeapon;
		if (ee != null)
		{
			for (int j = 0; j < ee.skillCategory.Length; j++)
			{
				if (j == 0)
				{
					skillSlotNum++;
				}
				else if (ee.skillCategory[j] != (int)eSKILL_GROUP.none && ee.skillCategory[j] != (int)eSKILL_GROUP.growth)
				{
					skillSlotNum++;
				}
			}
		}
		return skillSlotNum;
	}

	/// <summary>
	/// Looks up the open item scene on each call and does nothing if there is none.
	/// </summary>
	private void FooterUpdate()
	{
		m_parent = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItem>();
		if (m_parent == null)
			return;
		m_parent.UpdateFotter();
	}

	//-------------------------------------------------------------------------
	// cb
	//-------------------------------------------------------------------------
	private void OnDispIn(Transform trans, int index)
	{
		// Called by a list when a row comes into view. It binds the row's icon to its item,
		// records it in m_inDispDic, and applies display and cursor settings. index is 1-based
		// into m_dispIdList, and indexes past the end are ignored.
		if (trans == null)
		{
			return;
		}
		euiIconItem icon = trans.GetComponent<euiIconItem>();
		if (icon == null)
		{
			return;
		}
		// Stops work left over from the icon's previous item before it is rebound.
		icon.StopCoroutine();
		if(index > m_dispIdList.Count)
		{
			return;
		}

		Part_UniqueId PId_U = m_dispIdList[index - 1];
		eEQUIPMENT_PART part = PId_U.part;
		long id = PId_U.id;
		if (m_haveDic[part] == null)
		{
			return;
		}

		if (m_haveDic[part].ContainsKey(id) == false)
		{
			return;
		}

		if (m_inDispDic.ContainsKey(part) == false)
		{
			m_inDispDic[part] = new Dictionary<long, euiIconItem>();
		}
		if (m_inDispDic[part].ContainsKey(id) == false)
		{
			m_inDispDic[part].Add(id, icon);
		}
		infoEquipmentUnique info = m_haveDic[part][id];
		if (info == null)
		{
			return;
		}

		trans.gameObject.name = PId_U.id.ToString();

		icon.SetTouchEvent(m_touchAction, true);
		icon.SetTouchEventLong(m_longPressAction, true);

		icon.useNewList = true;

		icon.usePanelMsg = (m_panelMsgCB != null);
		icon.useSexOnlyEquip = m_dispSexOnlyEquip;
		icon.detailParentList2 = this;

		icon.detailDispFavorite = m_isDsipFavoriteBtn;

		icon.dispSetting.EquipMemberNumber = EquipMemberNumber;
		icon.dispSetting.depth = 10;

		// Detail mode follows the sort's skill display when sorting is used, and is always off
		// with a forced mini panel.
		bool disp = true;
		if (m_useSort)
		{
			if (m_infoSort != null)
			{
				disp = m_infoSort.GetDispSkill();
			}
		}
		if (m_forceMiniPanel)
		{
			disp = false;
		}
		icon.dispSetting.detailMode = disp;
		icon.dispSetting.fadeAuto = m_isDark;
		icon.dispSetting.fadeAutoLock = m_isDarkLock;
		icon.dispSetting.dispFace = m_isChara;
		icon.dispSetting.touchEnable = true;
		icon.dispSetting.dispDetailBack = m_isDispIconBackSprite;

		string key = ((int)part) + "_" + id;

        // Cursor value -1 means not selected, n means the n-th selection, and 0 means selected
        // while dispSelectCount is below 1; a key third in m_selectIdList gets 3.
        sbyte cursor = -1;
		if (m_selectIdList.Contains(key))
		{
			for (int i = 0; i < m_selectIdList.Count; i++)
			{
				if (m_selectIdList[i] == key)
				{
					cursor = (sbyte)(i + 1);
					break;
				}
			}
		}
		if (cursor > 0 && dispSelectCount < 1)
		{
			cursor = 0;
		}
		icon.dispSetting.cursorSelect = cursor;

		icon.UpdateIconPanel(PId_U.part, PId_U.id, false);
		icon.Disp();

		if (m_dispInCB != null)
		{
			m_dispInCB(icon, index);
		}
		if (m_panelMsgCB != null)
		{
			m_panelMsgCB(icon, index);
		}

		// Each row shown restarts the six-frame wait, so the blink resync runs once rows stop
		// appearing.
		StartBlinkMng();
	}

	private void OnDispOut(Transform trans, int index)
	{
		// Releases a row leaving view: frees its sprites and drops it from m_inDispDic, resetting
		// its cursor setting so the reused icon starts unselected.
		if (trans == null)
		{
			return;
		}
		euiIconItem icon = trans.GetComponent<euiIconItem>();
		if (icon != null)
		{
			icon.UnloadSpriteOnly();
		}

		if(index > m_dispIdList.Count)
		{
			return;
		}

		eEQUIPMENT_PART part = m_dispIdList[index - 1].part;
		long id = m_dispIdList[index - 1].id;

		Dictionary<long, euiIconItem> group;
		euiIconItem out_icon;
		if (m_inDispDic.TryGetValue (part, out group) &&
		    group.TryGetValue (id, out out_icon))
		{
			out_icon.StopCoroutine ();
			out_icon.dispSetting.cursorSelect = -1;
			group.Remove (id);
		}
	}

	/// <summary>
	/// Returns the item after the given one in display order, or before it when plusIndex is false.
	/// The walk wraps at both ends and skips rows without item data, such as the remove
	/// placeholder. Returns null if the item is not displayed or no other row has data.
	/// </summary>
	public infoEquipmentUnique GetNextItem(infoEquipmentUnique info, bool plusIndex = true)
	{
		if (info == null)
		{
			return null;
		}
		if (m_dispIdList == null)
		{
			return null;
		}
		if (m_dispIdListDic == null)
		{
			return null;
		}
		eEQUIPMENT_PART part = info.mEquipment.position;
		long id = info.uniqueId;
		string key = ((int)part) + "_" + id;
		if (!m_dispIdListDic.ContainsKey(key))
		{
			return null;
		}
		Part_UniqueId PId_U = m_dispIdListDic[key];
		if (m_haveDic.ContainsKey(part) == false)
		{
			return null;
		}
		if (!m_dispIdList.Contains(PId_U))
		{
			return null;
		}
		int dispCount = m_dispIdList.Count;
		for (int i = 0; i < dispCount; i++)
		{
			// Part_UniqueId has no equality override, so this compares references; the instance
			// taken from m_dispIdListDic is the one stored in the list.
			if(m_dispIdList[i] == PId_U)
			{
				int index = i;
				if (plusIndex)
				{
					index++;
				}
				else
				{
					index--;
				}
				// Wraps around both ends: from the first item going back lands on the last, for
				// example index -1 with dispCount 5 becomes 4.
				if(index < 0)
				{
					index = dispCount + index;
				}
				else if (index >= dispCount)
				{
					index = index - dispCount;
				}
				// Steps until a row with data turns up or the walk returns to the start; with 5
				// rows, going forward from row 4 checks rows 0, 1, 2 and 3 in turn.
				while (i != index)
				{
					if(index != i &&
						0 <= index && index < dispCount)
					{
						Part_UniqueId id_u = m_dispIdList[index];
						Dictionary<long, infoEquipmentUnique> group;
						infoEquipmentUnique return_info;
						if (m_haveDic.TryGetValue (id_u.part, out group) &&
						    group.TryGetValue (id_u.id, out return_info))
						{
							return return_info;
						}
					}
					if (plusIndex)
					{
						index++;
					}
					else
					{
						index--;
					}
					if (index < 0)
					{
						index = dispCount + index;
					}
					else if (index >= dispCount)
					{
						index = index - dispCount;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The value comes from m_isDispIconBackSprite, which DispIconBackSpriteAll sets before calling
	/// here, and it is applied to both backgrounds.
	/// </summary>
	private void DispIconBackSprite( euiIconItem icon, bool disp)
	{
		if (icon == null)
		{
			return;
		}
		icon.dispSetting.dispDetailBack = m_isDispIconBackSprite;
		icon.dispSetting.dispPanelBack = m_isDispIconBackSprite;
		icon.UpdateIconPanel(false);
	}

	/// <summary>
	/// Stores the setting for rows bound later, then applies it to the rows now in view.
	/// </summary>
	public void DispIconBackSpriteAll(bool disp)
	{
		m_isDispIconBackSprite = disp;

		foreach (eEQUIPMENT_PART key in m_inDispDic.Keys)
		{
			foreach (euiIconItem icon in m_inDispDic[key].Values)
			{
				DispIconBackSprite(icon, disp);
			}
		}
	}

	//-------------------------------------------------------------------------
	// カーソル選択
	//-------------------------------------------------------------------------
	public void ResetCursorSelect()
	{
		// Clears every selection and the cursors of the icons in view; rows out of view get the
		// cleared state when OnDispIn binds them.
		if (m_selectIdList == null)
		{
			return;
		}
		foreach (eEQUIPMENT_PART key in m_inDispDic.Keys)
		{
			foreach (euiIconItem item in m_inDispDic[key].Values)
			{
				item.UpdateCursorOnly(-1);
			}
		}
		iconSelectCount = 0;
		m_selectIdList.Clear();
	}

	/// <summary>
	/// forceSelect -1 toggles, 0 deselects and 1 or more selects. Selecting appends the key and
	/// numbers the icon by the new count; deselecting removes the key and, when numbers are shown,
	/// renumbers the remaining visible icons. iconSelectCount follows the list size.
	/// </summary>
	public void SetCursorSelect(eEQUIPMENT_PART part, long id, int forceSelect = -1)
	{
		if (m_selectIdList == null)
		{
			return;
		}

		string key = ((int)part) + "_" + id;
		bool icon_select = true;
		if (m_selectIdList.Contains(key))
		{
			icon_select = false;
		}
		if (forceSelect == 0)
		{
			icon_select = false;
		}
		if (forceSelect >= 1)
		{
			icon_select = true;
		}

		if (icon_select)
		{
			// Single-select mode: earlier picks are cleared before the new one is added.
			if (dispSelectCount <= -1)
			{
				ResetCursorSelect();
			}

			if (m_selectIdList.Contains(key) == false)
			{
				m_selectIdList.Add(key);
			}

			if (m_inDispDic.ContainsKey(part) && m_inDispDic[part].ContainsKey(id))
			{
                if (dispSelectCount > 0)
                {
                    m_inDispDic[part][id].UpdateCursorOnly((sbyte)m_selectIdList.Count);
                }
                else
                {
                    m_inDispDic[part][id].UpdateCursorOnly((sbyte)0);
                }
			}
		}
		else
		{
			if (m_selectIdList.Contains(key))
			{
				m_selectIdList.Remove(key);
			}
			if (m_inDispDic.ContainsKey(part) && m_inDispDic[part].ContainsKey(id))
			{
				m_inDispDic[part][id].UpdateCursorOnly(-1);
			}
			// Later picks move up one place; removing the first of three makes the others 1 and 2.
			if (dispSelectCount > 0)
			{
				UpdateCursorSelectAll();
			}
		}
		iconSelectCount = m_selectIdList.Count;
	}

	/// <summary>
	/// Numbers visible selected icons by their position in m_selectIdList; keys that are not
	/// displayed still use up a number, so the numbers keep matching positions.
	/// </summary>
	private void UpdateCursorSelectAll()
	{
		int select_num = 0;
		foreach (string key in m_selectIdList)
		{
			select_num++;
			if (m_dispIdListDic.ContainsKey(key))
			{
				eEQUIPMENT_PART part = m_dispIdListDic[key].part;
				long id = m_dispIdListDic[key].id;
				if (m_inDispDic.ContainsKey(part) && m_inDispDic[part].ContainsKey(id))
				{
					m_inDispDic[part][id].UpdateCursorOnly((sbyte)select_num);
				}
			}
		}
	}

	public void OnTouchIconCursorSelect( infoEquipmentUnique info )
	{
		if (info == null)
		{
			return;
		}
		SetCursorSelect(info.mEquipment.position, info.uniqueId);
	}

	/// <summary>
	/// Returns selected items in selection order, skipping keys that no longer resolve in
	/// m_haveDic.
	/// </summary>
	public List<infoEquipmentUnique> GetSelectInfoList()
	{
		List<infoEquipmentUnique> list = new List<infoEquipmentUnique>();
		foreach (string key in m_selectIdList)
		{
			eEQUIPMENT_PART part;
			long id;
			SplitIdPart(key, out id, out part);
			
			if (m_haveDic.ContainsKey(part) && m_haveDic[part].ContainsKey(id))
			{
				list.Add(m_haveDic[part][id]);
			}
		}
		return list;
	}

	/// <summary>
	/// The number before the underscore is added to UPPER_HEAD's value to form the part, and the
	/// text after it is parsed as the id; a piece that does not parse leaves 0.
	/// </summary>
	private void SplitIdPart(string key, out long id, out eEQUIPMENT_PART part)
	{
		string[] temp = key.Split('_');
		int add_part = 0;
		int.TryParse(temp[0], out add_part);
		part = (eEQUIPMENT_PART)(((int)eEQUIPMENT_PART.UPPER_HEAD) + add_part);
		id = 0;
		long.TryParse(temp[1], out id);
	}

	/// <summary>
	/// Every icon gets index 0, since m_inDispDic keeps no row index.
	/// </summary>
	public void ActionToAllDispIcon(DispInCB action)
	{
		if (action == null)
		{
			return;
		}
		foreach (eEQUIPMENT_PART key in m_inDispDic.Keys)
		{
			foreach (euiIconItem icon in m_inDispDic[key].Values)
			{
				action(icon, 0);
			}
		}
	}

	// クリッピングRect再設定
	public void ResettingClipRange(float w, float h, float y)
	{
		// Only the big list's clip rectangle is changed, centred at x 0, and its settings are
		// reapplied.
		nguiListInfo listInfo = m_listPanel.info;
		if (listInfo == null)
		{
			return;
		}
		listInfo.clipRange = new Vector4(0, y,
										 w, h);
		m_listPanel.Settings(listInfo, renderQueue);
	}

	/// <summary>
	/// Shows a message when no rows are displayed and removes it otherwise. Owning nothing in the
	/// category leads to SetMsgNothing. When items are owned and at least one filter is off, the
	/// filtered-out message is shown instead.
	/// </summary>
	private void DispNothingMsg()
	{
        if (!isInit)
        {
            return;
        }

        if (m_dispIdList.Count > 0)
        {
			if (m_nguiMsg.gameObject != null)
			{
				m_nguiMsg.DestroyOnly();
			}
        }
        else
        {
			if (m_nguiMsg.gameObject == null)
			{
				m_nguiMsg.Instantiate(m_transform);
			}

            float _listY = m_protector_listY;
            if (m_category == eEQUIPMENT_PART.UPPER_HEAD)
            {
                _listY = m_weapon_listY;
            }
			// The message sits at the vertical centre of the list's clip area.
			m_nguiMsg.transform.localPosition = new Vector3(0f, _listY);

            EarthUILabel label = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiMsg.transform, "Offset/Label");
			label.effectColor = Color.black;
			label.transform.GetComponent<Animator>().enabled = false;
            label.transform.localPosition = Vector3.zero;

            // Without sort settings the list is treated as owning nothing.
            bool isHaveItemZero = (m_infoSort == null);
			if (!isHaveItemZero)
			{
				if (m_isProtectorAll)
				{
					isHaveItemZero = true;
					for (eEQUIPMENT_PART i = eEQUIPMENT_PART.LOWER_HEAD; i < eEQUIPMENT_PART.forceOne; ++i)
					{
						if (SingletonMonoBehaviour<dbUser>.instance.IsHaveItem(i) )
						{
							isHaveItemZero = false;
							break;
						}
					}
				}
				else
				{
					isHaveItemZero = !SingletonMonoBehaviour<dbUser>.instance.IsHaveItem(m_category);
				}
			}

			if ( isHaveItemZero )
            {
                SetMsgNothing(label);
                return;
            }

            if (m_infoSort != null)
            {
                for (eITEMSORTFILTER filter = eITEMSORTFILTER.btn_01; filter < eITEMSORTFILTER.num; ++filter)
                {
                    if (!m_infoSort.GetFilter(filter))
                    {
                        // The category name fills the "name" placeholder of the message.
                        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", GetCategoryName(), eMsgKind.eMsgKind_none);
                        uiUtil.SetLabelMsg(label, "SYS_ITEM_NOTHING_2");
                        return;
                    }
                }
            }
            SetMsgNothing(label);
        }
    }

    private void SetMsgNothing(EarthUILabel label)
    {
        if (m_msgNothing != null)
        {
            uiUtil.SetLabelMsg(label, m_msgNothing);
        }
        else
        {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", GetCategoryName(), eMsgKind.eMsgKind_none);
            uiUtil.SetLabelMsg(label, "SYS_ITEM_NOTHING_1");
        }
    }

    /// <summary>
    /// Some cases return a message key and others return text already joined from two messages;
    /// either one is passed as the name parameter.
    /// </summary>
    private string GetCategoryName()
    {
        if (m_isProtectorAll)
        {
            return "SYS_ITEM_CAT_6"; // 防具
        }
        switch (m_category)
        {
            case eEQUIPMENT_PART.UPPER_HEAD:
                return "SYS_ITEM_CAT_7"; // 武器
            case eEQUIPMENT_PART.UPPER_BODY:
                return SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_ITEM_CAT_8") + SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_ITEM_CAT_2");
            case eEQUIPMENT_PART.LOWER_BODY:
                return SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_ITEM_CAT_9") + SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_ITEM_CAT_2");
            case eEQUIPMENT_PART.BACKSIDE:
                return SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_ITEM_CAT_10") + SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_ITEM_CAT_2");
            case eEQUIPMENT_PART.LOWER_HEAD:
                return "SYS_ITEM_CAT_11";
            case eEQUIPMENT_PART.UNIQUE:
                return "SYS_ITEM_CAT_12";
            default:
                return "SYS_ITEM_CAT_2";
        }
    }

    //-------------------------------------------------------------------------
    // 「外す」用カーソルセレクトフレーム制御
    //-------------------------------------------------------------------------
	private void OnDispInRemove( Transform trans, int index )
	{
		// Keeps the remove row's transform while it is in view, attaches the touch handler to its
		// button, and reapplies the stored cursor state.
		if (trans == null)
		{
			return;
		}

        m_removeBtnTrans = trans;

		if (cbTouchRemove != null)
		{
			euiButton.AddTouchEvent(euiLayoutBase.FindGameObject(trans, "Offset/Btn_Item"), EarthUIButton.Trigger.OnPress, cbTouchRemove);
		}

		uiUtil.SetActive(trans, true);
		SetCursorRemoveBtn(m_dispCursorRemove);
    }

    private void OnDispOutRemove(Transform trans, int index)
    {
		// The cursor is parented under the row's button, so it is destroyed when the row leaves
		// view and rebuilt by OnDispInRemove.
		DestroyRemoveCursor();
        m_removeBtnTrans = null;

        if (trans == null)
        {
            return;
        }
    }

	public bool IsDispCursorRemoveBtn()
	{
        return m_dispCursorRemove;
	}

    /// <summary>
    /// The state is stored first so it survives the row leaving view. Showing needs the loaded
    /// cursor prefab and the remove row in view: the cursor is cloned once, its Circle child
    /// removed, its frame sized for a big or small row at scale 2, and the clone parented to the
    /// button. Hiding destroys the clone.
    /// </summary>
    public void SetCursorRemoveBtn(bool disp)
    {
		m_dispCursorRemove = disp;

		if (disp && m_cursorSelect == null)
		{
			return;
		}
		if (disp && m_cursorSelect.gameObject == null)
		{
			return;
		}
		// OnDispInRemove calls this again with the kept state once the remove row comes into view.
		if (disp && m_removeBtnTrans == null)
		{
			return;
		}

        if (disp)
        {
			if (m_removeCursorTrans == null)
			{
				GameObject go = Instantiate(m_cursorSelect.gameObject) as GameObject;
				m_removeCursorTrans = go.transform;

				GameObject circle = euiLayoutBase.FindGameObject(m_removeCursorTrans, "Weapon_Panel_Selected_Offset/Circle");
				if (circle != null)
				{
					Destroy(circle);
				}
				EarthUISprite frame = euiLayoutBase.FindComponent<EarthUISprite>(m_removeCursorTrans, "Weapon_Panel_Selected_Offset/Frame");
				if (frame != null)
				{
					bool _disp = true;
					if (m_useSort)
					{
						if (m_infoSort != null)
						{
							_disp = m_infoSort.GetDispSkill();
						}
					}
					if (m_forceMiniPanel)
					{
						_disp = false;
					}
					if (_disp)
					{
						frame.SetDimensions(468, 268);
						m_removeCursorTrans.localPosition = new Vector3(0, 130f);
					}
					else
					{
						frame.SetDimensions(248, 248);
						m_removeCursorTrans.localPosition = new Vector3(0, 120f);
					}

					m_removeCursorTrans.localScale = Vector3.one * 2f;
				}
			}
			uiUtil.SetActive(m_removeCursorTrans, disp);

			Transform btn = m_removeBtnTrans.Find("Offset/Btn_Item");
			if (btn != null)
			{
				uiUtil.SetParent(m_removeCursorTrans, btn);
			}
        }
        else
        {
			DestroyRemoveCursor();
        }
    }

	private void DestroyRemoveCursor()
	{
		if (m_removeCursorTrans != null)
		{
			Destroy(m_removeCursorTrans.gameObject);
			m_removeCursorTrans = null;
		}
	}

    //-------------------------------------------------------------------------
    // 点滅
    //-------------------------------------------------------------------------
	private void StartBlinkMng()
	{
		// The frame count is reset even while BlinkMng runs, so each call postpones the resync by
		// another six frames.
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
		m_BlinkMng = null;
	}

	/// <summary>
	/// After six frames without a new row, blinking is switched off on every visible panel sprite
	/// and the panels that were blinking are remembered. One frame later blinking is switched back
	/// on for those, so all blinking icons restart together.
	/// </summary>
	private IEnumerator BlinkMng()
	{
		while (m_BlicnkMngCount < 6)
		{
			m_BlicnkMngCount++;
			yield return null;
		}

        Dictionary<eEQUIPMENT_PART, List<long>> rareList = new Dictionary<eEQUIPMENT_PART, List<long>>();
		foreach(eEQUIPMENT_PART part in m_inDispDic.Keys)
		{
            if (m_inDispDic.ContainsKey(part) == false)
            {
                continue;
            }
            rareList.Add(part, new List<long> ());
			foreach (long key in m_inDispDic[part].Keys)
			{
				if (m_inDispDic[part][key].m_panel == null)
				{
					continue;
				}
				if (m_inDispDic[part][key].m_panel.nowblink)
				{
					rareList[part].Add(key);
				}
				if (m_inDispDic[part][key].m_panel.sprPanel == null)
				{
					continue;
				}
				if (m_inDispDic[part][key].m_panel.sprPanel.blinkAnim == true)
				{
					m_inDispDic[part][key].m_panel.sprPanel.blinkAnim = false;
				}
			}
		}

		// The off state lasts this one frame before blinking resumes.
		yield return null;

        foreach (eEQUIPMENT_PART part in rareList.Keys)
        {
            if (m_inDispDic.ContainsKey(part) == false)
            {
                continue;
            }

            foreach (long key in rareList[part])
            {
                if (m_inDispDic[part].ContainsKey(key) == false)
                {
                    continue;
                }
                if (m_inDispDic[part][key].m_panel.sprPanel == null)
                {
                    continue;
                }

                m_inDispDic[part][key].m_panel.sprPanel.blinkAnim = true;
            }
            rareList[part].Clear();
        }
        rareList.Clear();
        rareList = null;


        m_BlinkMng = null;
	}



	//-------------------------------------------------------------------------
	// Record画面用のランクが低いアイテム点滅
	//-------------------------------------------------------------------------
	public void StartPointFadeMng()
	{
		// Starts at most one fade loop; it runs until StopPointFadeMng, which hiding and
		// FinalizeScene call.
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

	/// <summary>
	/// Pulses the point label alpha of visible icons between 0 and 1. peakTime counts up to 1.3 as
	/// a hold: reset to 0 at full alpha (a 1.3 s hold), to 0.5 at zero (0.8 s), and the first hold
	/// lasts 0.3 s. Between holds each frame steps alpha by 0.1 / (1 + alpha), so the first step
	/// from 0 is 0.1 and at 0.5 it is about 0.067.
	/// </summary>
	private IEnumerator PointFadeMng()
	{
		bool plus = true;
		float nowAlpha = 0f;
		float peakTime = 1.0f;

		while (true)
		{
			foreach (eEQUIPMENT_PART part in m_inDispDic.Keys)
			{
				foreach (long key in m_inDispDic[part].Keys)
				{
					if (m_inDispDic[part][key].m_panel == null)
					{
						continue;
					}
					if (m_inDispDic[part][key].m_panel.labelPoint == null)
					{
						continue;
					}

					m_inDispDic[part][key].m_panel.labelPoint.alpha = nowAlpha;
				}
			}

			yield return null;

			if (peakTime < 1.3f)
			{
				peakTime += Time.deltaTime;
			}
			else
			{
				if (plus)
				{
					nowAlpha += 0.1f / (1f + nowAlpha);
				}
				else
				{
					nowAlpha -= 0.1f / (1f + nowAlpha);
				}
			}

			// Clamps at each end and reverses direction.
			if (nowAlpha > 1f)
			{
				nowAlpha = 1f;
				plus = false;
				peakTime = 0f;
			}
			if (nowAlpha < 0f)
			{
				nowAlpha = 0f;
				plus = true;
				peakTime = 0.5f;
			}
		}
	}


	/// <summary>
	/// One display row, made of an equipment part and a unique id; id -1 marks the remove button
	/// placeholder.
	/// </summary>
	public class Part_UniqueId
	{
		public eEQUIPMENT_PART part;
		public long id = -1;
	}


	/// <summary>
	/// index is the 1-based row from OnDispIn, or 0 when called from ActionToAllDispIcon.
	/// </summary>
	public delegate void DispInCB(euiIconItem icon, int index);

	public delegate List<infoEquipmentUnique> GetInfoListFunc();

	/// <summary>
	/// リストへの表示を「true:表示する, false:表示しない」
	/// </summary>
	public delegate bool cbAddCheck( infoEquipmentUnique info );

	public delegate void cbTouch();
}
