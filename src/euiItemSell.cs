/*
 * Runs the sell screen for weapons, protectors, skill orbs or items, chosen through m_Type before
 * Load. PreLoad and Load queue the asset bundles and create the footer and the popup scene; Setup
 * waits for all of them, then enters ITEM_SELL_SELECT, where SetupSelect builds the icon lists.
 * m_state drives everything: ChangeState stores it, Refresh_UI calls the matching entry of
 * setDispCBList to show or hide each panel, and UpdateProc opens the popup scene for any popup
 * state, which then calls back into SetupPopupUI. Taps move through the confirm, warning, quantity
 * and result popups, and ExecSell applies the sale locally before sending it through SessionMng.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds all state for one sell session; RemoveProc resets it so that opening the screen again
/// starts at the selection list.
/// </summary>
public class euiItemSell : euiBaseCommon
{
	private const string AB_ALCHEMY_UI = "Alchemy_UI";

	private const string AB_ALCHEMY_ITEM_LIST = "Alchemy_Itemlist";

	private const string AB_ALCHEMY_ITEM_LIST_ITEM = "Alchemy_Sell_Item_UI";

	private const string AB_ALCHEMY_POPUP = "Alchemy_Sell_Popup";

	private const string AB_BUTTON_CLEAR = "Alchemy_Btn_Reset";

	private const string AB_ALCHEMY_POPUP2 = "Alchemy_Skill_Up_Popup_UI";

	private const string HIERARCKY_WIN = "Alchemy_UI_Offset/Background";

	private const string HIERARCKY_IN_WIN = "Offset/Break04_Weapon_set/Nonetab_Offset/Background_Main";

	private const string HIERARCKY_IN_WIN2 = "Item_UI_Offset/Common_Obj/Background_Obj/Background_Main";

	private const float LIST_START_OFS_Y_BG = 0f;

	private const float LIST_START_OFS_Y = 100f;

	private const float LIST_END_OFS_Y = 47.5f;

	private const float LIST_END_OFS_Y_IN = 122.5f;

	private const float LIST_END_OFS_Y2_IN = 92.5f;

	private const int LIST_INSIDE_SIZE_OFS = 0;

	private const float LIST_TOP_Y1 = 115f;

	private const float LIST_TOP_Y2 = 185f;

	private const float LIST_BOTTOM_Y1 = 0f;

	private const float LIST_BOTTOM_Y2 = 0f;

	/// <summary>
	/// Most equipment or skill orbs that can be selected for one sale. GetSelectMax returns 1
	/// instead for items, but the header label in SetupSelect and UpdateMaterialListDark always
	/// shows this value as the limit.
	/// </summary>
	private const int SelectMax = 8;

	private const int star_coin_rate_rare = 3;

	private const int sellWarningRare = 3;

	private const int sellWarningRareItem = 2;

	private const int sellWarningBuildup = 1;

	private const int sellWarningBuildupLevel = 2;

	private const int buildupWarningSkillRank = 2;

	/// <summary>
	/// Bundles preloaded in PreLoad and instantiated in Load; SetupObjectProc matches each loaded
	/// object against these names. Popup entries in the cache list are resolved later, from the
	/// object passed to SetupPopupUI.
	/// </summary>
	private string[] AB_LIST = new string[]
	{
		"Alchemy_UI",
		"Alchemy_Itemlist",
		"Alchemy_Sell_Item_UI",
		"Alchemy_Btn_Reset"
	};

	/// <summary>
	/// Sprites loaded alongside the bundles; Setup sets pro_signboard06 as the title icon.
	/// </summary>
	private string[] AB_SPRITE_LIST = new string[]
	{
		"pro_signboard06"
	};

	/// <summary>
	/// Key, bundle and path entries built in Awake and handed to CacheTransform. The string keys
	/// passed to GetTransform, SetMsg and the button helpers name these entries.
	/// </summary>
	private List<euiBaseCommon.cacheTransform> m_cacheTransformList;

	/// <summary>
	/// Current screen state; its integer value also indexes setDispCBList.
	/// </summary>
	private euiItemSell.STATE m_state;

	/// <summary>
	/// State before the latest ChangeState. IsLastStatePopup reads it so that UpdateProc can tell
	/// the popup whether one popup is following another.
	/// </summary>
	private euiItemSell.STATE m_lastState;

	/// <summary>
	/// Which goods are sold. It must be set before Load, which copies it into the popup scene.
	/// </summary>
	public euiItemSell.TYPE m_Type;

	/// <summary>
	/// Index into cateList and m_iconListItem of the item tab chosen last; ChangeItemListTab
	/// restores it when the selection list is shown again.
	/// </summary>
	private int m_SelectItemListNo;

	/// <summary>
	/// Set by OnTouchBack in the selection state; the next UpdateProc closes this UI and clears the
	/// flag.
	/// </summary>
	private bool isEndScene;

	private euiItemSellPopup m_popupUI;

	/// <summary>
	/// Prices captured in SetupConfirm. The result popup shows them after ExecSell has already
	/// cleared the selection they were computed from.
	/// </summary>
	private int m_SellPrice;

	private int m_SellPriceTradePoint;

	/// <summary>
	/// Units being sold. For equipment and skills, SetupConfirm sets it to the selection count. For
	/// an item, OnTouchSelectItem sets it to the item's num, and the plus and minus buttons then
	/// change it.
	/// </summary>
	private int m_SellNum;

	/// <summary>
	/// Balances read in SetupConfirm, before the sale. SetupResult shows them, and CountupHaveMoney
	/// animates from them to the new balances.
	/// </summary>
	private int m_HaveMoneyBefor;

	private int m_HaveTradePointBefor;

	/// <summary>
	/// Set by ExecSell when the balance rose by less than the price. Backing out of the result then
	/// opens the ITEM_SELL_POPUP_WARNING2 notice instead of returning to the list.
	/// </summary>
	private bool m_AddMoneyLimit;

	/// <summary>
	/// Item touched in the item list; DispItemDetail shows it beside the quantity popup.
	/// </summary>
	private infoItem m_SelectItemInfo;

	/// <summary>
	/// Handle of the running count-up animation, or null when none runs. While it is set,
	/// OnTouchBack ignores taps.
	/// </summary>
	private IEnumerator coroutineHaveCountUp;

	/// <summary>
	/// Shared alpha source added in Setup. Every icon list and label fade anim takes its GetAlpha
	/// callback, so it must exist before SetupSelect first runs.
	/// </summary>
	private euiLadelFadeAnimControler m_pointFadeControler;

	/// <summary>
	/// Window whose layout SetupWarning has already shifted. It keeps the relative moves from being
	/// applied a second time.
	/// </summary>
	private Transform m_warningLayoutWin;

	/// <summary>
	/// Category for each item tab. Index 0, 1 and 2 match OnTouchTab1, Tab2 and Tab3, and
	/// SetupSelect builds one item list per entry in this order.
	/// </summary>
	private eITEMCATEGORY[] cateList = new eITEMCATEGORY[]
	{
		eITEMCATEGORY.ALL,
		eITEMCATEGORY.MATERIAL,
		eITEMCATEGORY.ABILITY
	};

	/// <summary>
	/// Y offsets passed to SetPosY: entry 0 for the main UI, entry 2 for the confirm popup and
	/// entry 3 for the result popup.
	/// </summary>
	private float[] UI_OFS_Y_LIST = new float[]
	{
		0f,
		-125f,
		0f,
		0f,
		-420f
	};

	private GameObject m_go_UI;

	private GameObject m_go_List;

	private GameObject m_go_List2;

	private GameObject m_go_ButtonClear;

	/// <summary>
	/// Footer with the back, decision and clear buttons. Load creates it once and RemoveProc
	/// unloads it; its SelectNum decides whether the decision button is enabled.
	/// </summary>
	private euiItemListFotter m_listFooter1UI;

	private euiEquipIconList m_iconListEquip;

	private euiSkillIconList m_iconListSkill;

	/// <summary>
	/// One item list per cateList entry, all created at once; only m_iconListItemNow is shown.
	/// </summary>
	private List<euiItemIconList> m_iconListItem;

	/// <summary>
	/// Item list of the visible tab. Item selection, price, warning check and sale all read this
	/// list.
	/// </summary>
	private euiItemIconList m_iconListItemNow;

	/// <summary>
	/// Seconds a plus or minus button has been held. OnTouchNumResetTime sets it to 0 on release,
	/// and LongPressPlusMinus stops as soon as it reads 0.
	/// </summary>
	private float touchtime;

	private IEnumerator m_LongPressPlusMinusCor;

	/// <summary>
	/// True when the current list already holds as many selections as GetSelectMax allows. While it
	/// is set, the per-icon UpdateMaterialListDark fades every unselected icon.
	/// </summary>
	private bool isMax;

	/// <summary>
	/// One show-or-hide callback per STATE value below MAX, filled in PreLoad in enum order.
	/// Refresh_UI calls each one with true only for the current state.
	/// </summary>
	public euiBaseCommon.setDispCB[] setDispCBList = new euiBaseCommon.setDispCB[7];

	public bool isWeapon
	{
		get
		{
			return this.m_Type == euiItemSell.TYPE.WEAPON;
		}
	}

	public bool isProtector
	{
		get
		{
			return this.m_Type == euiItemSell.TYPE.PROTECTOR;
		}
	}

	public bool isSkill
	{
		get
		{
			return this.m_Type == euiItemSell.TYPE.SKILL;
		}
	}

	public bool isItem
	{
		get
		{
			return this.m_Type == euiItemSell.TYPE.ITEM;
		}
	}

	/// <summary>
	/// Weapons and protectors share m_iconListEquip and most of the equipment code paths.
	/// </summary>
	public bool isEquip
	{
		get
		{
			return this.isWeapon || this.isProtector;
		}
	}

	/// <summary>
	/// Registers every UI part this screen touches under a short key, together with the bundle and
	/// hierarchy path where it lives. Entries from the list bundles resolve in SetupObjectProc.
	/// Popup entries resolve in SetupPopupUI once the popup prefab exists.
	/// </summary>
	private void Awake()
	{
		this.m_cacheTransformList = new List<euiBaseCommon.cacheTransform>();
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("title", "Alchemy_UI", "Alchemy_UI_Offset/Title_Obj/Title_Label"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("titleText", "Alchemy_UI", "Alchemy_UI_Offset/Info_Label"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("titleIcon", "Alchemy_UI", "Alchemy_UI_Offset/Title_Obj/Shopicon"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("listBgNoneTab", "Alchemy_Itemlist", "Nonetab_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("listBgTab", "Alchemy_Itemlist", "Tab_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("listBgTabAnimator", "Alchemy_Sell_Item_UI", "Item_UI_Offset/Tab4_Obj"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("listBgTabBtn1", "Alchemy_Sell_Item_UI", "Item_UI_Offset/Tab4_Obj/SubTab4_Obj/SubTab1"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("listBgTabBtn2", "Alchemy_Sell_Item_UI", "Item_UI_Offset/Tab4_Obj/SubTab4_Obj/SubTab2"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("listBgTabBtn3", "Alchemy_Sell_Item_UI", "Item_UI_Offset/Tab4_Obj/SubTab4_Obj/SubTab3"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm1", "Alchemy_Sell_Popup", "Offset/Sell_Popup01_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm1BtnBack", "Alchemy_Sell_Popup", "Offset/Sell_Popup01_Offset/Button_Back"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm1BtnSell", "Alchemy_Sell_Popup", "Offset/Sell_Popup01_Offset/Popup_TrainFinish/Button_Sell"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm1GetGold", "Alchemy_Sell_Popup", "Offset/Sell_Popup01_Offset/Have_Info/Have_Label"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm1Info", "Alchemy_Sell_Popup", "Offset/Sell_Popup01_Offset/Popup_TrainFinish/label_Message"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm1IconOfs", "Alchemy_Sell_Popup", "Offset/Sell_Popup01_Offset/Popup_TrainFinish"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1BtnSell", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset/Popup_SlotError/Button_Break"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1BtnBack", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset/Popup_SlotError/Button_Back"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1Text1", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset/Popup_SlotError/label_Message1"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1Text2", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset/Popup_SlotError/label_Message2"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1Text3", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset/Popup_SlotError/label_Message3"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1WinIn", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset/Popup_Window/Message_InsideWin"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning1Win", "Alchemy_Sell_Popup", "Offset/Sell_PopUp02_Offset/Popup_Window/Message_Win"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning2", "Alchemy_Sell_Popup", "Offset/Sell_PopUp04_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning2BtnNext", "Alchemy_Sell_Popup", "Offset/Sell_PopUp04_Offset/Button_Break"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarning2BtnBack", "Alchemy_Sell_Popup", "Offset/Sell_PopUp04_Offset/Button_Back"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupComplete1", "Alchemy_Sell_Popup", "Offset/Sell_PopUp03_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupComplete1BtnOk", "Alchemy_Sell_Popup", "Offset/Sell_PopUp03_Offset/Popup_SlotError/Button_OK"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupComplete1Info", "Alchemy_Sell_Popup", "Offset/Sell_PopUp03_Offset/Popup_SlotError/label_Txt"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupComplete1GetGold", "Alchemy_Sell_Popup", "Offset/Sell_PopUp03_Offset/Popup_SlotError/label_Num1"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupComplete1HaveGold", "Alchemy_Sell_Popup", "Offset/Sell_PopUp03_Offset/Popup_SlotError/label_Num2"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupSelectNum", "Alchemy_Sell_Popup", "Offset/Sell_PopUp05_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupSelectNumBtnPlus", "Alchemy_Sell_Popup", "Offset/Sell_PopUp05_Offset/Popup_SlotError/Btn_Plus"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupSelectNumBtnMinus", "Alchemy_Sell_Popup", "Offset/Sell_PopUp05_Offset/Popup_SlotError/Btn_Minus"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupSelectNumBtnBack", "Alchemy_Sell_Popup", "Offset/Sell_PopUp05_Offset/Button_Back"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupSelectNumBtnSell", "Alchemy_Sell_Popup", "Offset/Sell_PopUp05_Offset/Button_Confirm"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupSelectNumGetGold", "Alchemy_Sell_Popup", "Offset/Sell_PopUp05_Offset/Popup_SlotError/Label_Set/label_Num2"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupSelectNumLabel", "Alchemy_Sell_Popup", "Offset/Sell_PopUp05_Offset/Popup_SlotError/Num_Box/Have_Label"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm2", "Alchemy_Sell_Popup", "Offset/Sell_Popup06_Offset"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm2BtnSell", "Alchemy_Sell_Popup", "Offset/Sell_Popup06_Offset/Button_Break"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm2BtnBack", "Alchemy_Sell_Popup", "Offset/Sell_Popup06_Offset/Button_Back"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm2SellNum", "Alchemy_Sell_Popup", "Offset/Sell_Popup06_Offset/Label_set/label_Num1"));
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupConfirm2GetGold", "Alchemy_Sell_Popup", "Offset/Sell_Popup06_Offset/Label_set/label_Num2"));
		// This entry comes from a different bundle than the other popups; DispWarning2 shows it
		// for ITEM_SELL_POPUP_WARNING2.
		this.m_cacheTransformList.Add(euiBaseCommon.CreateCacheTransformData("popupWarningOver", "Alchemy_Skill_Up_Popup_UI", "Offset/Sell_PopUp04_Offset"));
	}

	private void OnDestroy()
	{
		if (this.m_cacheTransformList != null)
		{
			this.m_cacheTransformList.Clear();
			this.m_cacheTransformList = null;
		}
	}

	private bool IsCountUp()
	{
		return this.coroutineHaveCountUp != null;
	}

	/// <summary>
	/// Queues the bundles and sprites at priority 40 and binds the display callbacks. The array
	/// index of each callback must equal its STATE value, because Refresh_UI indexes the array with
	/// (int)state. For example, DisSelectNum sits at 4 for ITEM_SELL_POPUP_SELECT_NUM.
	/// </summary>
	protected override void PreLoad()
	{
		this.ChangePreloadPriority();
		string[] bundleList = this.AB_LIST;
		for (int i = 0; i < bundleList.Length; i++)
		{
			string bundleName = bundleList[i];
			Resources.EntryLoadObject(bundleName, 40);
		}
		string[] spriteList = this.AB_SPRITE_LIST;
		for (int j = 0; j < spriteList.Length; j++)
		{
			string spriteName = spriteList[j];
			Resources.EntryLoadSprite(spriteName, 40);
		}
		this.setDispCBList[0] = new euiBaseCommon.setDispCB(this.DispSelect);
		this.setDispCBList[1] = new euiBaseCommon.setDispCB(this.DispConfirm);
		this.setDispCBList[2] = new euiBaseCommon.setDispCB(this.DispResult);
		this.setDispCBList[3] = new euiBaseCommon.setDispCB(this.DispWarning);
		this.setDispCBList[4] = new euiBaseCommon.setDispCB(this.DisSelectNum);
		this.setDispCBList[5] = new euiBaseCommon.setDispCB(this.DispWarning2);
		this.setDispCBList[6] = new euiBaseCommon.setDispCB(this.DispWarning3);
	}

	/// <summary>
	/// Starts the popup scene and copies m_Type into it, starts one EntryObject coroutine per
	/// bundle, and builds the footer on the first load. Moving to SETUP hands control to Setup,
	/// which polls until all of these are ready.
	/// </summary>
	protected override void Load()
	{
		this.ChangeLoadPriority();
		BaseMng.ChangeUISceneState(BaseMng.UI_SCENE_STATE.EQUIP_MENU_BREAK);
		this.m_popupUI = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiItemSellPopup>(-1);
		this.m_popupUI.m_Type = this.m_Type;
		string[] bundleList = this.AB_LIST;
		for (int i = 0; i < bundleList.Length; i++)
		{
			string bundleName = bundleList[i];
			base.StartCoroutine(base.EntryObject(new euiBaseCommon.BaseObject(), bundleName, false));
		}
		string[] spriteList = this.AB_SPRITE_LIST;
		for (int j = 0; j < spriteList.Length; j++)
		{
			string spriteName = spriteList[j];
			Instances.EntryLoadSprite(spriteName, 10);
		}
		if (this.m_listFooter1UI == null)
		{
			this.m_listFooter1UI = base.AddLayout<euiItemListFotter>(this.m_transform);
			this.m_listFooter1UI.FooterPrefabName = "Alchemy_Footer9_UI";
			this.m_listFooter1UI.m_cbBack = new EarthUIButton.TouchAction(this.OnTouchBack);
			this.m_listFooter1UI.m_cbDecision = new EarthUIButton.TouchAction(this.OnTouchSelectFix);
			// The footer gets the selection limit for this type: 8 for equipment and skills, 1 for
			// items.
			this.m_listFooter1UI.InitSelectInfo(this.GetSelectMax(), new EarthUIButton.TouchAction(this.OnTouchSelectClear));
			this.m_listFooter1UI.Load();
			this.m_listFooter1UI.ChangeLoadPriority(10);
		}
		this.State = euiBaseCommon.BASE_UI_STATE.SETUP;
	}

	/// <summary>
	/// Tears down everything that Load and SetupSelect created and stops the count-up. It leaves
	/// m_state at ITEM_SELL_SELECT, so a reopened screen starts at the list.
	/// </summary>
	protected override void RemoveProc()
	{
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiItemSellPopup>();
		this.isEndScene = false;
		this.m_state = euiItemSell.STATE.ITEM_SELL_SELECT;
		if (this.m_iconListEquip != null)
		{
			this.m_iconListEquip.EndScene();
		}
		if (this.m_iconListSkill != null)
		{
			this.m_iconListSkill.EndScene();
		}
		if (this.m_iconListItem != null)
		{
			foreach (euiItemIconList itemList in this.m_iconListItem)
			{
				itemList.EndScene();
			}
			this.m_iconListItem.Clear();
		}
		this.m_iconListItem = null;
		this.m_iconListItemNow = null;
		if (this.m_listFooter1UI != null)
		{
			this.m_listFooter1UI.Unload();
			this.m_listFooter1UI = null;
		}
		if (this.coroutineHaveCountUp != null)
		{
			base.StopCoroutine(this.coroutineHaveCountUp);
			this.coroutineHaveCountUp = null;
		}
		this.m_go_UI = null;
		this.m_go_List = null;
		Instances.Unload();
	}

	/// <summary>
	/// Runs as the update step and is also called directly by ChangeState. It handles a pending
	/// exit first. Then, in any popup state, it configures the popup scene and opens it.
	/// </summary>
	protected override void UpdateProc()
	{
		this.Play = true;
		if (this.isEndScene)
		{
			// When closing finishes, the base menu scene is fetched or started and opened again.
			this.m_cbUICloseFinish = new euiBaseCommon.cbUICloseFinish(() =>
				{
					euiBaseMenu baseMenu = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>(-1);
					if (baseMenu != null)
					{
						baseMenu.SetAnim(false);
						baseMenu.UIOpenStart(false);
					}
				});
			this.isEndScene = false;
			this.UICloseStart(false);
			this.finishChangeSceneState = true;
		}
		// Nothing more to do unless m_state is one of the popup states.
		if (!this.IsNextStatePopup())
		{
			return;
		}
		euiItemSellPopup popup = this.m_popupUI;
		// The popup is configured only while it is not Updating. It gets layout 1 for the two
		// text-only warnings and 0 otherwise, plus SetupPopupUI as the callback that fills in its
		// prefab.
		if (popup != null && !popup.Updating)
		{
			int layoutType;
			if (this.m_state == euiItemSell.STATE.ITEM_SELL_POPUP_WARNING2 || this.m_state == euiItemSell.STATE.ITEM_SELL_POPUP_WARNING3)
			{
				layoutType = 1;
			}
			else
			{
				layoutType = 0;
			}
			popup.m_type = layoutType;
			popup.m_cbBack = new EarthUIButton.TouchAction(this.OnTouchBack);
			popup.m_cbSetupPrefab = new euiItemSellPopup.SetupPrefab(this.SetupPopupUI);
			popup.FadeValue = 0.9f;
			// The argument tells the popup whether the previous state was also a popup, as when
			// the confirm popup leads straight to the result.
			popup.UIOpenStart(this.IsLastStatePopup());
		}
	}

	/// <summary>
	/// Popup states are the contiguous range from ITEM_SELL_POPUP_CONFIRM up to, but not including,
	/// MAX. ITEM_SELL_SELECT and ITEM_SELL_END fall outside it.
	/// </summary>
	private bool IsNextStatePopup()
	{
		return this.m_state >= euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM && this.m_state < euiItemSell.STATE.MAX;
	}

	private bool IsLastStatePopup()
	{
		return this.m_lastState >= euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM && this.m_lastState < euiItemSell.STATE.MAX;
	}

	/// <summary>
	/// Polls each frame until the bundle objects, the Instances loads and the footer are all ready.
	/// Any missing piece makes it return early, and the check repeats on the next call.
	/// </summary>
	protected override void Setup()
	{
		if (!this.IsCompleteSetupObject())
		{
			return;
		}
		if (!Instances.IsLoadCompleted())
		{
			return;
		}
		if (this.m_listFooter1UI != null)
		{
			if (!this.m_listFooter1UI.isLoaded)
			{
				return;
			}
			// The footer stays hidden until DispSelect shows it during the first Refresh.
			this.m_listFooter1UI.gameObject.SetActive(false);
		}
		// The fade controller must be added before the ChangeState below, because SetupSelect
		// hands its GetAlpha to the icon lists.
		this.m_pointFadeControler = uiUtil.AddComponent<euiLadelFadeAnimControler>(base.transform, true);
		uiUtil.SetActive(this.m_go_UI, true);
		uiUtil.SetActive(this.m_go_List, true);
		// Items use the tabbed Alchemy_Sell_Item_UI list; the other types use the list window
		// without tabs.
		base.SetTransActive("listBgNoneTab", !this.isItem);
		base.SetTransActive("listBgTab", false);
		this.m_go_List.SetActive(!this.isItem);
		this.m_go_List2.SetActive(this.isItem);
		string key = null;
		switch (this.m_Type)
		{
		case euiItemSell.TYPE.WEAPON:
			key = "SYS_SELL_TITLE_W";
			break;
		case euiItemSell.TYPE.PROTECTOR:
			key = "SYS_SELL_TITLE_P";
			break;
		case euiItemSell.TYPE.SKILL:
			key = "SYS_SELL_TITLE_S";
			break;
		case euiItemSell.TYPE.ITEM:
			key = "SYS_SELL_TITLE_I";
			break;
		}
		this.SetMsg("title", key);
		this.SetTransSprite("titleIcon", "pro_signboard06");
		this.SetupButtonEvent();
		// Entering the selection state builds the lists through SetupSelect and then refreshes
		// every panel.
		this.ChangeState(euiItemSell.STATE.ITEM_SELL_SELECT, true, true);
		// The left side of the top status bar is hidden and the gem shop disabled while this
		// screen is shown; UIDispOff restores both.
		Earth.TopUI.Status.DispOffLeft();
		Earth.TopUI.Status.canOpenGemShop = false;
		this.State = euiBaseCommon.BASE_UI_STATE.UPDATE;
	}

	public override void Refresh()
	{
		base.RefreshObjct();
		this.Refresh_UI();
	}

	public override void UIDispOff()
	{
		Earth.TopUI.Status.DispLeft();
		Earth.TopUI.Status.canOpenGemShop = true;
	}

	/// <summary>
	/// Called for each bundle object started in Load, and m_setup makes it run once per object.
	/// CacheTransform resolves the cache keys first, then the object's name decides which field
	/// stores it.
	/// </summary>
	public override void SetupObjectProc(euiBaseCommon.BaseObject base_obj)
	{
		if (base_obj.m_setup)
		{
			return;
		}
		base.CacheTransform(base_obj.m_go, this.m_cacheTransformList);
		switch (base_obj.m_go.name)
		{
		case "Alchemy_UI":
			this.SetupObjectProc_UI(base_obj);
			break;
		case "Alchemy_Itemlist":
			this.SetupObjectProc_ListUI(base_obj);
			break;
		case "Alchemy_Sell_Item_UI":
			this.SetupObjectProc_List2UI(base_obj);
			break;
		case "Alchemy_Btn_Reset":
			this.SetupObjectProc_ButtonClear(base_obj);
			break;
		}
		base_obj.m_setup = true;
	}

	/// <summary>
	/// Shows the info text for the type only in the selection state, then drives the panels. Below
	/// ITEM_SELL_POPUP_CONFIRM, only the selection callback runs; otherwise every popup callback
	/// runs. In ITEM_SELL_POPUP_WARNING, for example, the loop covers 1 to 6, calls DispWarning
	/// with true and the other five with false, and leaves the list untouched.
	/// </summary>
	private void Refresh_UI()
	{
		Dictionary<euiItemSell.TYPE, string> infoKeys = new Dictionary<euiItemSell.TYPE, string>();
		infoKeys[euiItemSell.TYPE.WEAPON] = "SYS_SELL_INFO_W";
		infoKeys[euiItemSell.TYPE.PROTECTOR] = "SYS_SELL_INFO_P";
		infoKeys[euiItemSell.TYPE.SKILL] = "SYS_SELL_INFO_S";
		infoKeys[euiItemSell.TYPE.ITEM] = "SYS_SELL_INFO_I";
		string infoKey = null;
		if (this.m_state == euiItemSell.STATE.ITEM_SELL_SELECT)
		{
			infoKey = infoKeys[this.m_Type];
		}
		else
		{
			infoKey = null;
		}
		// When no key is chosen, the title text keeps its previous message.
		if (!string.IsNullOrEmpty(infoKey))
		{
			this.SetMsg("titleText", infoKey);
		}
		euiItemSell.STATE firstState = euiItemSell.STATE.ITEM_SELL_SELECT;
		euiItemSell.STATE endState = euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM;
		if (this.m_state >= euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM)
		{
			firstState = euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM;
			endState = euiItemSell.STATE.MAX;
		}
		for (euiItemSell.STATE dispState = firstState; dispState < endState; dispState++)
		{
			if (this.setDispCBList[(int)dispState] != null)
			{
				bool isCurrent = this.m_state == dispState;
				this.setDispCBList[(int)dispState](isCurrent);
			}
		}
	}

	private void SetupObjectProc_UI(euiBaseCommon.BaseObject base_obj)
	{
		this.m_go_UI = base_obj.m_go;
		this.SetPosY(this.m_go_UI, this.UI_OFS_Y_LIST[0]);
	}

	private void SetFotterUIPosY(Transform footer_object, int listNo = 1)
	{
		Vector3 position = footer_object.localPosition;
		position = euiBaseCommon.GetAligmentPosition(new Vector3(0f, euiBaseCommon.GetTopUIHeight(), 0f), euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
		footer_object.localPosition = position;
	}

	private void SetupObjectProc_ListUI(euiBaseCommon.BaseObject base_obj)
	{
		this.m_go_List = base_obj.m_go;
	}

	private void SetupObjectProc_List2UI(euiBaseCommon.BaseObject base_obj)
	{
		this.m_go_List2 = base_obj.m_go;
	}

	private void SetupObjectProc_ButtonClear(euiBaseCommon.BaseObject base_obj)
	{
		this.m_go_ButtonClear = base_obj.m_go;
	}

	/// <summary>
	/// Shows or hides the footer and whichever list matches m_Type. For items, showing goes through
	/// ChangeItemListTab in INIT mode, which restores the last tab and assigns m_iconListItemNow.
	/// </summary>
	public void DispSelect(bool disp)
	{
		if (this.m_listFooter1UI != null)
		{
			if (disp)
			{
				this.m_listFooter1UI.Disp();
			}
			else
			{
				this.m_listFooter1UI.DispOff();
			}
		}
		if (this.isEquip)
		{
			if (disp)
			{
				this.m_iconListEquip.Disp();
			}
			else
			{
				this.m_iconListEquip.DispOff();
			}
		}
		else if (this.isSkill)
		{
			if (disp)
			{
				this.m_iconListSkill.Disp();
			}
			else
			{
				this.m_iconListSkill.DispOff();
			}
		}
		else if (this.isItem)
		{
			if (disp)
			{
				this.ChangeItemListTab(euiItemSell.CHANGE_TAB_MODE.INIT, -1);
			}
			else
			{
				this.ChangeItemListTab(euiItemSell.CHANGE_TAB_MODE.DISPOFF, -1);
			}
		}
	}

	/// <summary>
	/// Equipment and skills use the first confirm layout and items use the second. The other
	/// variant is always hidden, so only one can be visible.
	/// </summary>
	public void DispConfirm(bool disp)
	{
		Transform popup = this.GetTransform((!this.isItem) ? "popupConfirm1" : "popupConfirm2");
		if (popup == null)
		{
			return;
		}
		popup.gameObject.SetActive(disp);
		popup = this.GetTransform((!this.isItem) ? "popupConfirm2" : "popupConfirm1");
		if (popup == null)
		{
			return;
		}
		popup.gameObject.SetActive(false);
	}

	public void DispResult(bool disp)
	{
		Transform popup = this.GetTransform("popupComplete1");
		if (popup == null)
		{
			return;
		}
		popup.gameObject.SetActive(disp);
	}

	/// <summary>
	/// Same pairing as DispConfirm: the warning layout for the type follows disp, and the other one
	/// is always hidden.
	/// </summary>
	public void DispWarning(bool disp)
	{
		Transform popup = this.GetTransform((!this.isItem) ? "popupWarning1" : "popupWarning2");
		if (popup == null)
		{
			return;
		}
		popup.gameObject.SetActive(disp);
		popup = this.GetTransform((!this.isItem) ? "popupWarning2" : "popupWarning1");
		if (popup == null)
		{
			return;
		}
		popup.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hiding the quantity popup also hides the item detail that SetupSelectNum opened.
	/// </summary>
	public void DisSelectNum(bool disp)
	{
		Transform popup = this.GetTransform("popupSelectNum");
		if (popup == null)
		{
			return;
		}
		popup.gameObject.SetActive(disp);
		if (!disp)
		{
			this.DispOffItemDetail();
		}
	}

	public void DispWarning2(bool disp)
	{
		Transform popup = this.GetTransform("popupWarningOver");
		if (popup == null)
		{
			return;
		}
		popup.gameObject.SetActive(disp);
	}

	public void DispWarning3(bool disp)
	{
	}

	/// <summary>
	/// Called through ChangeState each time ITEM_SELL_SELECT is entered with setup requested. On
	/// the first entry it creates the list scenes for m_Type at renderQueue plus 100. Later entries
	/// only restart their item updates, whose completion calls UpdateListCB to refresh the footer
	/// and the fading. It then lays out the footer, clear button and UI and fills in the price
	/// labels.
	/// </summary>
	private void SetupSelect()
	{
		float listHeight = 0f;
		float listY = 0f;
		euiBuildupUtil.eSCENE_MODE sceneMode = euiBuildupUtil.eSCENE_MODE.SELL_WEAPON;
		uiUtil.SetParent(this.m_listFooter1UI.gameObject, this.m_offset);
		if (this.isEquip)
		{
			euiEquipIconList equipList = this.m_iconListEquip;
			if (equipList == null)
			{
				equipList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipIconList>(this.renderQueue + 100);
				this.m_iconListEquip = equipList;
				equipList.m_isDark = true;
				equipList.useLabelPoint = true;
				equipList.m_cbPointFadeAnimAlpha = new euiLadelFadeAnimControler.cbAlpha(this.m_pointFadeControler.GetAlpha);
				if (this.isWeapon)
				{
					sceneMode = euiBuildupUtil.eSCENE_MODE.SELL_WEAPON;
					euiBuildupUtil.SetupListSize(sceneMode, euiBuildupUtil.eLIST_TYPE.NUM, out listHeight, out listY);
					equipList.SetSortScene(eSORTSCENE.WEAPON_SELECT_SELL);
					equipList.m_category = eEQUIPMENT_PART.WEAPON;
					equipList.SetWeaponListRectInfo(530f, listHeight, listY);
					equipList.SetTouchEventInfo(new euiIconItem.cbTouch(this.OnTouchSelectEquip));
					equipList.StartScene();
					equipList.DispOff();
					equipList.SetUpdateCompleteCB(delegate
					{
						this.UpdateListCB();
					});
					equipList.StartUpdateItemList(null);
				}
				else if (this.isProtector)
				{
					sceneMode = euiBuildupUtil.eSCENE_MODE.SELL_PROTECTOR;
					euiBuildupUtil.SetupListSize(sceneMode, euiBuildupUtil.eLIST_TYPE.NUM, out listHeight, out listY);
					equipList.SetSortScene(eSORTSCENE.PROTECTOR_SELECT_SELL);
					equipList.m_category = eEQUIPMENT_PART.PROTECTOR_HEAD;
					equipList.m_isProtectorAll = true;
					equipList.SetProtectorListRectInfo(530f, listHeight, listY);
					equipList.SetTouchEventInfo(new euiIconItem.cbTouch(this.OnTouchSelectEquip));
					equipList.StartScene();
					equipList.DispOff();
					equipList.SetUpdateCompleteCB(delegate
					{
						this.UpdateListCB();
					});
					equipList.StartUpdateItemList(null);
				}
				// Only the equipment and skill lists become the footer's select list; the item
				// lists are only added for sorting.
				this.m_listFooter1UI.SetSelectList(this.m_iconListEquip);
				this.m_listFooter1UI.AddSortList(this.m_iconListEquip);
				euiBuildupUtil.SetupWinListSize(sceneMode, this.m_go_List.transform);
			}
			else
			{
				equipList.SetUpdateCompleteCB(delegate
				{
					this.UpdateListCB();
				});
				equipList.StartUpdateItemList(null);
			}
		}
		else if (this.isSkill)
		{
			sceneMode = euiBuildupUtil.eSCENE_MODE.SELL_SKILL;
			euiBuildupUtil.SetupListSize(sceneMode, euiBuildupUtil.eLIST_TYPE.NUM, out listHeight, out listY);
			euiBuildupUtil.SetupWinListSize(sceneMode, this.m_go_List.transform);
			euiSkillIconList skillList = this.m_iconListSkill;
			if (skillList == null)
			{
				skillList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiSkillIconList>(this.renderQueue + 100);
				this.m_iconListSkill = skillList;
				skillList.m_cbPointFadeAnimAlpha = new euiLadelFadeAnimControler.cbAlpha(this.m_pointFadeControler.GetAlpha);
				skillList.SetSortScene(eSORTSCENE.SKILL_SELECT_SELL);
				skillList.m_category = eSKILL_CATEGORY.MAIN;
				skillList.SetListRectInfo(530f, listHeight, listY);
				skillList.SetTouchEventInfo(new euiIconItem.cbTouch(this.OnTouchSelectSkill));
				skillList.m_isAll = true;
				skillList.isDarkAuto = true;
				skillList.StartScene();
				skillList.DispOff();
				skillList.SetUpdateCompleteCB(delegate
				{
					this.UpdateListCB();
				});
				skillList.StartUpdateItemList(null);
				this.m_listFooter1UI.SetSelectList(this.m_iconListSkill);
				this.m_listFooter1UI.AddSortList(this.m_iconListSkill);
			}
			else
			{
				skillList.SetUpdateCompleteCB(delegate
				{
					this.UpdateListCB();
				});
				skillList.StartUpdateItemList(null);
			}
		}
		else if (this.isItem)
		{
			sceneMode = euiBuildupUtil.eSCENE_MODE.SELL_ITEM;
			euiBuildupUtil.SetupListSize(sceneMode, euiBuildupUtil.eLIST_TYPE.NUM, out listHeight, out listY);
			euiBuildupUtil.SetupWinListSize(sceneMode, this.m_go_List2.transform);
			if (this.m_iconListItem == null)
			{
				this.m_iconListItem = new List<euiItemIconList>();
				// Builds one list per cateList category. Each list has its own category filter but
				// the same touch handler, so icons from any tab reach OnTouchSelectItem.
				for (int i = 0; i < this.cateList.Length; i++)
				{
					euiItemIconList itemList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemIconList>(this.renderQueue + 100);
					itemList.m_cbPointFadeAnimAlpha = new euiLadelFadeAnimControler.cbAlpha(this.m_pointFadeControler.GetAlpha);
					this.m_iconListItem.Add(itemList);
					itemList.SetSortScene(eSORTSCENE.ITEM_SELECT_SELL);
					itemList.m_category = this.cateList[i];
					itemList.dispSelectCount = 0;
					itemList.SetListRectInfo(530f, listHeight, listY, 0f);
					itemList.SetTouchEventInfo(new euiIconItem.cbTouch(this.OnTouchSelectItem));
					itemList.StartScene();
					itemList.SetUpdateCompleteCB(delegate
					{
						this.UpdateListCB();
					});
					itemList.StartUpdateItemList(null);
					this.m_listFooter1UI.AddSortList(itemList);
				}
				// This Refresh reaches DispSelect, whose INIT tab change assigns
				// m_iconListItemNow; the ResetCursorSelect call after this block depends on it.
				this.Refresh();
			}
			else
			{
				foreach (euiItemIconList itemList in this.m_iconListItem)
				{
					itemList.SetUpdateCompleteCB(delegate
					{
						this.UpdateListCB();
					});
					itemList.StartUpdateItemList(null);
				}
			}
			// Coming back to the list clears the single item selection left over from the previous
			// popup.
			this.m_iconListItemNow.ResetCursorSelect();
		}
		euiBuildupUtil.SetupObjDisp(this.m_listFooter1UI.Trans, this.m_go_ButtonClear.transform, this.m_go_UI.transform, sceneMode, false);
		// Footer counts and icon fading are refreshed now, and again when each list update
		// completes.
		this.UpdateSelectFooterData();
		this.UpdateMaterialListDark();
		euiBuildupUtil.SetGoldLabel(this.m_listFooter1UI.Trans, this.GetPrice(), 0, null, null, true);
		euiBuildupUtil.SetTradePointLabel(this.m_listFooter1UI.Trans, this.GetPriceTradePoint());
		if (!this.isItem)
		{
			euiBuildupUtil.SetHeaderButtonLabel(this.m_go_ButtonClear.transform, this.m_listFooter1UI.SelectNum, euiItemSell.SelectMax);
		}
	}

	/// <summary>
	/// Callback given to the popup in UpdateProc, run with the popup prefab object. The popup's
	/// cache entries must be resolved before buttons are wired and before the state setup looks
	/// them up. The closing Refresh then shows the panel for the current state.
	/// </summary>
	private void SetupPopupUI(GameObject obj)
	{
		base.CacheTransform(obj, this.m_cacheTransformList);
		this.SetupButtonEventPopup();
		switch (this.m_state)
		{
		case euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM:
			this.SetupConfirm(obj);
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_RESULT:
			this.SetupResult(obj);
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_WARNING:
			this.SetupWarning(obj);
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_SELECT_NUM:
			this.SetupSelectNum(obj);
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_WARNING2:
			this.SetupWarning2(obj);
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_WARNING3:
			this.SetupWarning3(obj);
			break;
		}
		this.Refresh();
	}

	/// <summary>
	/// Fills the confirm popup for the current selection. Prices and the balances before the sale
	/// are captured first, because SetupResult shows them after ExecSell has cleared the selection.
	/// Each branch places one icon panel per selected entry and hides the unused ones. It colours
	/// the earnings red when they would push the holdings past the item's max, and moves the layout
	/// to make room for a caution line.
	/// </summary>
	private void SetupConfirm(GameObject obj)
	{
		int panelNo = 0;
		int sellPrice = this.m_SellPrice = this.GetPrice();
		int sellTradePoint = this.m_SellPriceTradePoint = this.GetPriceTradePoint();
		this.m_HaveMoneyBefor = euiBaseUtil.GetHaveMoney();
		this.m_HaveTradePointBefor = euiBaseUtil.GetHaveTradePoint();
		this.SetPosY(obj, this.UI_OFS_Y_LIST[2]);
		Transform iconParent = null;
		if (!this.isItem)
		{
			iconParent = this.GetTransform("popupConfirm1IconOfs");
		}
		else
		{
			iconParent = this.GetTransform("popupConfirm2");
		}
		if (iconParent == null)
		{
			return;
		}
		if (this.isEquip && this.m_iconListEquip != null)
		{
			euiIconItem iconPanel = null;
			List<infoEquipmentUnique> selectInfoList = this.m_iconListEquip.GetSelectInfoList();
			using (List<infoEquipmentUnique>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoEquipmentUnique equip = enumerator.Current;
					// Panels are taken by position from the popup's pool. A null or disabled panel
					// is skipped but still uses up its slot, so positions stay in step with
					// ConfirmPanelPos.
					iconPanel = this.m_popupUI.m_SelectEquipPanels[panelNo];
					if (equip != null && iconPanel != null && iconPanel.isEnable)
					{
						iconPanel.UpdateIconPanel(equip, true);
						uiUtil.SetParent(iconPanel.transform, iconParent);
						iconPanel.transform.localPosition = this.ConfirmPanelPos(panelNo);
						iconPanel.transform.localScale = Vector3.one;
						iconPanel.transform.localRotation = Quaternion.identity;
						iconPanel.dispSetting.dispName = true;
						iconPanel.dispSetting.dispRare = true;
						iconPanel.dispSetting.dispFavorite = true;
						iconPanel.dispSetting.dispCount = true;
						iconPanel.dispSetting.dispNew = false;
						iconPanel.dispSetting.dispFace = true;
						iconPanel.Disp();
					}
					panelNo++;
				}
			}
			// For equipment and skills, the number sold is simply the number selected.
			this.m_SellNum = this.m_iconListEquip.iconSelectCount;
			while (panelNo < this.m_popupUI.m_SelectEquipPanels.Count)
			{
				this.m_popupUI.m_SelectEquipPanels[panelNo].DispOff();
				panelNo++;
			}
			entityItem goldItem = SingletonMonoBehaviour<dbItem>.instance.Get("ITMG0001");
			entityItem tradePointItem = SingletonMonoBehaviour<dbItem>.instance.Get("ITMG0009");
			// The over checks add the earnings to the current count of each id and compare the sum
			// with that item's max. With a max of 1000, 900 held and 150 earned, 1050 exceeds the
			// max and the label turns red.
			bool isGoldOver = sellPrice + SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001") > goldItem.max;
			bool isTradePointOver = sellTradePoint + SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0009") > tradePointItem.max;
			bool isOver = isGoldOver || isTradePointOver;
			Color goldColor = (!isGoldOver) ? Color.yellow : Color.red;
			Color tradePointColor = (!isTradePointOver) ? Color.yellow : Color.red;
			this.SetMsg("popupConfirm1Info", (!this.isWeapon) ? "SYS_SELL_CONF_INFO_P" : "SYS_SELL_CONF_INFO_W");
			Transform goldLabel = this.GetTransform("popupConfirm1GetGold");
			Transform goldUnitLabel = null;
			if (goldLabel != null)
			{
				goldUnitLabel = goldLabel.parent.FindChild("Num_Label");
			}
			// Each InsertMsg call is followed by the label call that formats SYS_NUM_3 with it, so
			// the gold value here and the trade point value below each reach their own label.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", sellPrice);
			uiUtil.SetLabelColor(goldLabel, goldColor);
			uiUtil.SetLabelMsg(goldLabel, "SYS_NUM_3");
			uiUtil.SetLabelColor(goldUnitLabel, goldColor);
			uiUtil.SetLabelMsg(goldUnitLabel, "SYS_Tool_UNIT_1");
			Transform popup = this.GetTransform("popupConfirm1");
			// When either total would overflow, the popup and its rows move to leave room for the
			// caution image, and the window sprite grows from 1264 to 1460 high.
			uiUtil.SetLocalPositionY(popup, (float)((!isOver) ? 43 : 92));
			Transform haveInfo = popup.FindChild("Have_Info");
			uiUtil.SetLocalPositionY(haveInfo, (float)((!isOver) ? -120 : -230));
			// The trade point row is a copy of Have_Info, made the first time and found by name
			// afterwards, so repeated confirms do not add more rows.
			Transform tradePointInfo = haveInfo.parent.FindChild("Have_Info_TradePoint");
			if (tradePointInfo == null)
			{
				GameObject tradePointInfoObj = Object.Instantiate(haveInfo.gameObject);
				tradePointInfo = tradePointInfoObj.transform;
				uiUtil.SetParent(tradePointInfo, haveInfo.parent);
				tradePointInfoObj.name = "Have_Info_TradePoint";
			}
			Transform tradePointLabel = tradePointInfo.FindChild("Have_Label");
			Transform tradePointUnitLabel = tradePointInfo.FindChild("Num_Label");
			Transform tradePointTitle = tradePointInfo.FindChild("Static_Label");
			uiUtil.SetLocalPositionY(tradePointInfo, (float)((!isOver) ? -178 : -288));
			uiUtil.SetLabelMsg(tradePointTitle, "SYS_SELL_TRADE_POINT_TITLE");
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", sellTradePoint);
			uiUtil.SetLabelColor(tradePointLabel, tradePointColor);
			uiUtil.SetLabelColor(tradePointUnitLabel, tradePointColor);
			uiUtil.SetLabelMsg(tradePointLabel, "SYS_NUM_3");
			uiUtil.SetLabelMsg(tradePointUnitLabel, "SYS_Tool_UNIT_0");
			uiUtil.SetLocalPositionY(popup, "Button_Back", (float)((!isOver) ? -335 : -433));
			uiUtil.SetLocalPositionY(popup, "Popup_TrainFinish/Button_Sell", (float)((!isOver) ? -290 : -400));
			Transform insideWin = popup.FindChild("Popup_TrainFinish/Message_InsideWin");
			Transform win = popup.FindChild("Popup_TrainFinish/Message_Win");
			uiUtil.SetLocalPositionY(insideWin, 48f);
			uiUtil.SetLocalPositionY(win, (float)((!isOver) ? -25 : -74));
			uiUtil.SetSpriteSize(win, 1030, (!isOver) ? 1264 : 1460);
			string cautionKey = null;
			// The caution text names which total overflows: OVER1 for the goldItem total only,
			// OVER2 for the trade point total only, OVER3 for both. When nothing overflows, the
			// key stays null and the image is hidden.
			if (isOver)
			{
				if (isGoldOver && !isTradePointOver)
				{
					cautionKey = "SYS_SELL_WARNING_INFO_OVER1";
				}
				else if (!isGoldOver && isTradePointOver)
				{
					cautionKey = "SYS_SELL_WARNING_INFO_OVER2";
				}
				else
				{
					cautionKey = "SYS_SELL_WARNING_INFO_OVER3";
				}
			}
			uiUtil.SetLocalPositionY(popup, "Img_Caution", -145f);
			uiUtil.SetActive(popup, "Img_Caution", isOver);
			uiUtil.SetLabelMsg(popup, "Img_Caution/label_Txt", cautionKey);
		}
		else if (this.isSkill && this.m_iconListSkill != null)
		{
			euiIconItem iconPanel = null;
			List<infoSkillOrb> selectInfoList = this.m_iconListSkill.GetSelectInfoList();
			using (List<infoSkillOrb>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoSkillOrb skill = enumerator.Current;
					iconPanel = this.m_popupUI.m_SelectSkillOrbPanels[panelNo];
					if (skill != null && iconPanel != null && iconPanel.isEnable)
					{
						iconPanel.UpdateIconPanel(skill, true);
						uiUtil.SetParent(iconPanel.transform, iconParent);
						iconPanel.transform.localPosition = this.ConfirmPanelPos(panelNo);
						iconPanel.transform.localScale = Vector3.one;
						iconPanel.transform.localRotation = Quaternion.identity;
						iconPanel.Disp();
					}
					panelNo++;
				}
			}
			this.m_SellNum = this.m_iconListSkill.iconSelectCount;
			while (panelNo < this.m_popupUI.m_SelectSkillOrbPanels.Count)
			{
				this.m_popupUI.m_SelectSkillOrbPanels[panelNo].DispOff();
				panelNo++;
			}
			this.SetMsg("popupConfirm1Info", "SYS_SELL_CONF_INFO_S");
			this.SetMsg("popupConfirm1GetGold", sellPrice.ToString());
			// The skill layout has no trade point row, so only the goldItem total is checked and
			// only it moves the layout.
			entityItem goldItem = SingletonMonoBehaviour<dbItem>.instance.Get("ITMG0001");
			bool isGoldOver = sellPrice + SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001") > goldItem.max;
			Color goldColor = (!isGoldOver) ? Color.yellow : Color.red;
			Transform goldLabel = this.GetTransform("popupConfirm1GetGold");
			Transform goldUnitLabel = null;
			if (goldLabel != null)
			{
				goldUnitLabel = goldLabel.parent.FindChild("Num_Label");
			}
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", sellPrice);
			uiUtil.SetLabelColor(goldLabel, goldColor);
			uiUtil.SetLabelMsg(goldLabel, "SYS_NUM_3");
			uiUtil.SetLabelColor(goldUnitLabel, goldColor);
			uiUtil.SetLabelMsg(goldUnitLabel, "SYS_Tool_UNIT_1");
			Transform popup = this.GetTransform("popupConfirm1");
			Transform haveInfo = popup.FindChild("Have_Info");
			uiUtil.SetLocalPositionY(haveInfo, (float)((!isGoldOver) ? -120 : -230));
			uiUtil.SetLocalPositionY(popup, "Button_Back", (float)((!isGoldOver) ? -275 : -373));
			uiUtil.SetLocalPositionY(popup, "Popup_TrainFinish/Button_Sell", (float)((!isGoldOver) ? -230 : -340));
			Transform insideWin = popup.FindChild("Popup_TrainFinish/Message_InsideWin");
			Transform win = popup.FindChild("Popup_TrainFinish/Message_Win");
			uiUtil.SetLocalPositionY(insideWin, 48f);
			uiUtil.SetLocalPositionY(win, (float)((!isGoldOver) ? 5 : -44));
			uiUtil.SetSpriteSize(win, 1030, (!isGoldOver) ? 1144 : 1340);
			string cautionKey = null;
			if (isGoldOver)
			{
				cautionKey = "SYS_SELL_WARNING_INFO_OVER1";
			}
			uiUtil.SetLocalPositionY(popup, "Img_Caution", -145f);
			uiUtil.SetActive(popup, "Img_Caution", isGoldOver);
			uiUtil.SetLabelMsg(popup, "Img_Caution/label_Txt", cautionKey);
		}
		else if (this.isItem)
		{
			// Items sell one entry at a time. The loop breaks after the first selected item, so
			// only one panel is filled, and ConfirmPanelPos gives it the single item slot.
			euiIconItem iconPanel = null;
			List<infoItem> selectInfoList = this.m_iconListItemNow.GetSelectInfoList();
			using (List<infoItem>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoItem item = enumerator.Current;
					iconPanel = this.m_popupUI.m_SelectItemPanels[panelNo];
					if (item != null && iconPanel != null && iconPanel.isEnable)
					{
						iconPanel.UpdateIconPanel(item, true);
						uiUtil.SetParent(iconPanel.transform, iconParent);
						iconPanel.transform.localPosition = this.ConfirmPanelPos(panelNo);
						iconPanel.transform.localScale = Vector3.one;
						iconPanel.transform.localRotation = Quaternion.identity;
						iconPanel.dispSetting.dispName = true;
						iconPanel.dispSetting.dispRare = true;
						iconPanel.dispSetting.dispFavorite = true;
						iconPanel.dispSetting.dispNew = false;
						iconPanel.dispSetting.dispFace = true;
						iconPanel.dispSetting.dispCount = false;
						iconPanel.Disp();
					}
					panelNo++;
					break;
				}
			}
			while (panelNo < this.m_popupUI.m_SelectItemPanels.Count)
			{
				this.m_popupUI.m_SelectItemPanels[panelNo].DispOff();
				panelNo++;
			}
			entityItem goldItem = SingletonMonoBehaviour<dbItem>.instance.Get("ITMG0001");
			bool isGoldOver = sellPrice + SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001") > goldItem.max;
			Color goldColor = (!isGoldOver) ? Color.yellow : Color.red;
			// For items, the count shown is m_SellNum as chosen in the quantity popup.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", this.m_SellNum);
			this.SetMsg("popupConfirm2SellNum", "SYS_NUM_3");
			Transform goldLabel = this.GetTransform("popupConfirm2GetGold");
			Transform goldUnitLabel = null;
			if (goldLabel != null)
			{
				goldUnitLabel = goldLabel.parent.FindChild("Num_Label");
			}
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", sellPrice);
			uiUtil.SetLabelColor(goldLabel, goldColor);
			uiUtil.SetLabelMsg(goldLabel, "SYS_NUM_3");
			uiUtil.SetLabelColor(goldUnitLabel, goldColor);
			uiUtil.SetLabelMsg(goldUnitLabel, "SYS_Tool_UNIT_1");
			Transform popup = this.GetTransform("popupConfirm2");
			Transform caution = popup.FindChild("Img_Caution");
			// The item confirm popup borrows the caution image from the equipment confirm popup;
			// it is copied once and found by name afterwards.
			if (caution == null)
			{
				Transform equipPopup = this.GetTransform("popupConfirm1");
				caution = equipPopup.FindChild("Img_Caution");
				GameObject cautionObj = Object.Instantiate(caution.gameObject);
				cautionObj.name = caution.name;
				caution = cautionObj.transform;
				uiUtil.SetParent(caution, popup);
			}
			Transform haveInfo = popup.FindChild("Have_Info");
			uiUtil.SetLocalPositionY(haveInfo, (float)((!isGoldOver) ? -120 : -230));
			uiUtil.SetLocalPositionY(popup, "Button_Back", (float)((!isGoldOver) ? -185 : -303));
			uiUtil.SetLocalPositionY(popup, "Button_Break", (float)((!isGoldOver) ? -185 : -303));
			uiUtil.SetLocalPositionY(popup, "Label_set/label_Message2", (float)((!isGoldOver) ? -159 : -279));
			uiUtil.SetLocalPositionY(popup, "Label_set/label_Num2", (float)((!isGoldOver) ? -152 : -272));
			uiUtil.SetLocalPositionY(popup, "Label_set/label_Panel2", (float)((!isGoldOver) ? -164 : -284));
			uiUtil.SetLocalPositionY(popup, "Label_set/Num_Label", (float)((!isGoldOver) ? -162 : -282));
			Transform insideWin = popup.FindChild("Popup_TrainFinish/Message_InsideWin");
			Transform win = popup.FindChild("Popup_TrainFinish/Message_Win");
			uiUtil.SetLocalPositionY(insideWin, 88f);
			uiUtil.SetLocalPositionY(win, (float)((!isGoldOver) ? 39 : -9));
			uiUtil.SetSpriteSize(win, 1030, (!isGoldOver) ? 1024 : 1220);
			string cautionKey = null;
			if (isGoldOver)
			{
				cautionKey = "SYS_SELL_WARNING_INFO_OVER1";
			}
			uiUtil.SetLocalPositionY(popup, "Img_Caution", -145f);
			uiUtil.SetActive(popup, "Img_Caution", isGoldOver);
			uiUtil.SetLabelMsg(popup, "Img_Caution/label_Txt", cautionKey);
		}
	}

	/// <summary>
	/// Fills the result popup from the values SetupConfirm captured, then starts counting up the
	/// held balance. The OK button is disabled here and enabled again only when CountupHaveMoney
	/// finishes.
	/// </summary>
	private void SetupResult(GameObject obj)
	{
		this.SetPosY(obj, this.UI_OFS_Y_LIST[3]);
		string infoKey;
		if (this.isWeapon)
		{
			infoKey = "SYS_SELL_COMP_INFO_W";
		}
		else if (this.isProtector)
		{
			infoKey = "SYS_SELL_COMP_INFO_P";
		}
		else if (this.isSkill)
		{
			infoKey = "SYS_SELL_COMP_INFO_S";
		}
		else
		{
			infoKey = "SYS_SELL_COMP_INFO_I";
		}
		euiBaseCommon.SetButtonValid(this.GetTransform("popupComplete1BtnOk"), euiButton.eType.Yellow, false, true);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", this.m_SellNum.ToString());
		this.SetMsg("popupComplete1Info", infoKey);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", this.m_SellPrice.ToString());
		this.SetMsg("popupComplete1GetGold", "SYS_NUM_3");
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", this.m_HaveMoneyBefor.ToString());
		this.SetMsg("popupComplete1HaveGold", "SYS_NUM_3");
		// Equipment also earns trade points. The two gold rows are moved up and copied into trade
		// point rows with the _TradePoint suffix, and CountupHaveMoney finds label_Num2_TradePoint
		// by that name.
		if (this.isEquip)
		{
			Transform popup = this.GetTransform("popupComplete1");
			Transform slotError = popup.FindChild("Popup_SlotError");
			uiUtil.SetLocalPositionY(slotError, "Button_OK", -290f);
			Transform getGoldLabel = slotError.FindChild("label_Num1");
			Transform haveGoldLabel = slotError.FindChild("label_Num2");
			Transform getMessage = slotError.FindChild("label_Message1");
			Transform haveMessage = slotError.FindChild("label_Message2");
			Transform getPanel = slotError.FindChild("label_Panel1");
			Transform havePanel = slotError.FindChild("label_Panel2");
			Transform getUnitLabel = slotError.FindChild("Num_Label1");
			Transform haveUnitLabel = slotError.FindChild("Num_Label2");
			getGoldLabel.localPosition = new Vector3(175f, 24f);
			haveGoldLabel.localPosition = new Vector3(175f, -36f);
			getMessage.localPosition = new Vector3(-190f, 19f);
			haveMessage.localPosition = new Vector3(-190f, -42f);
			getPanel.localPosition = new Vector3(-208f, 14f);
			havePanel.localPosition = new Vector3(-208f, -47f);
			getUnitLabel.localPosition = new Vector3(190f, 16f);
			haveUnitLabel.localPosition = new Vector3(190f, -43f);
			uiUtil.SetSpriteSize(getPanel, 820, 100);
			uiUtil.SetSpriteSize(havePanel, 820, 100);
			Transform getPointLabel = this.CloneGameObject(getGoldLabel, "_TradePoint", 175f, -140f);
			Transform havePointLabel = this.CloneGameObject(haveGoldLabel, "_TradePoint", 175f, -201f);
			Transform getPointMessage = this.CloneGameObject(getMessage, "_TradePoint", -190f, -147f);
			Transform havePointMessage = this.CloneGameObject(haveMessage, "_TradePoint", -190f, -208f);
			Transform getPointPanel = this.CloneGameObject(getPanel, "_TradePoint", -208f, -152f);
			Transform havePointPanel = this.CloneGameObject(havePanel, "_TradePoint", -208f, -213f);
			Transform getPointUnitLabel = this.CloneGameObject(getUnitLabel, "_TradePoint", 194f, -150f);
			Transform havePointUnitLabel = this.CloneGameObject(haveUnitLabel, "_TradePoint", 194f, -208f);
			uiUtil.SetSpriteSize(getPointLabel, 180, 24);
			uiUtil.SetSpriteSize(havePointLabel, 180, 24);
			uiUtil.SetSpriteSize(getPointMessage, 820, 100);
			uiUtil.SetSpriteSize(havePointMessage, 820, 100);
			uiUtil.SetSpriteSize(getPointPanel, 820, 100);
			uiUtil.SetSpriteSize(havePointPanel, 820, 100);
			uiUtil.SetLabelMsg(getPointMessage, "SYS_SELL_TRADE_POINT_TITLE");
			uiUtil.SetLabelMsg(havePointMessage, "SYS_SELL_TRADE_POINT_TITLE2");
			uiUtil.SetLabelMsg(getPointUnitLabel, "SYS_Tool_UNIT_0");
			uiUtil.SetLabelMsg(havePointUnitLabel, "SYS_Tool_UNIT_0");
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", this.m_SellPriceTradePoint.ToString());
			uiUtil.SetLabelMsg(getPointLabel, "SYS_NUM_3");
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", this.m_HaveTradePointBefor.ToString());
			uiUtil.SetLabelMsg(havePointLabel, "SYS_NUM_3");
			Transform insideWin = popup.FindChild("Popup_Window/Message_InsideWin");
			Transform win = popup.FindChild("Popup_Window/Message_Win");
			uiUtil.SetLocalPositionY(insideWin, -80f);
			uiUtil.SetLocalPositionY(win, -47f);
			uiUtil.SetSpriteSize(insideWin, 952, 880);
			uiUtil.SetSpriteSize(win, 980, 1030);
		}
		// The count-up runs from the balances read before the sale to the ones read now, after
		// ExecSell.
		this.coroutineHaveCountUp = this.CountupHaveMoney(this.m_HaveMoneyBefor, euiBaseUtil.GetHaveMoney(), this.m_HaveTradePointBefor, euiBaseUtil.GetHaveTradePoint());
		base.StartCoroutine(this.coroutineHaveCountUp);
	}

	/// <summary>
	/// Returns the sibling named after obj plus AddName, creating it from obj if it does not exist
	/// yet, and places it at x, y on every call. Reusing the copy by name keeps repeated results
	/// from stacking copies.
	/// </summary>
	private Transform CloneGameObject(Transform obj, string AddName, float x, float y)
	{
		Transform clone = obj.parent.FindChild(obj.name + AddName);
		if (clone == null)
		{
			GameObject cloneObj = Object.Instantiate(obj.gameObject);
			clone = cloneObj.transform;
			uiUtil.SetParent(clone, obj.parent);
			cloneObj.name = obj.name + AddName;
		}
		clone.localPosition = new Vector3(x, y);
		return clone;
	}

	/// <summary>
	/// Sets the warning texts for the type. For weapons and protectors, the layout is stretched by
	/// extraHeight. With 92, the second line moves up 15, the third moves by -82, both buttons by
	/// -57 and both windows by -21, and both sprites grow by 92. These moves are relative, so
	/// m_warningLayoutWin makes them run once per window. Skill orbs keep the default layout.
	/// </summary>
	private void SetupWarning(GameObject obj)
	{
		if (!this.isItem)
		{
			string messageKey1;
			string messageKey2;
			string messageKey3;
			float extraHeight = 0f;
			float text2OffsetY = 0f;
			if (this.isWeapon)
			{
				messageKey1 = "SYS_SELL_WARNING_INFO1_W";
				messageKey2 = "SYS_SELL_WARNING_INFO2";
				messageKey3 = "SYS_SELL_WARNING_INFO3_W";
				extraHeight = 92f;
				text2OffsetY = 15f;
			}
			else if (this.isProtector)
			{
				messageKey1 = "SYS_SELL_WARNING_INFO1_P";
				messageKey2 = "SYS_SELL_WARNING_INFO2";
				messageKey3 = "SYS_SELL_WARNING_INFO3_P";
				extraHeight = 92f;
				text2OffsetY = 15f;
			}
			else
			{
				messageKey1 = "SYS_SELL_WARNING_INFO1_S";
				messageKey2 = "SYS_SELL_WARNING_INFO2_S";
				messageKey3 = "SYS_SELL_WARNING_INFO3_S";
			}
			if (extraHeight > 0f)
			{
				this.GetTransform("popupWarning1").Find("Popup_SlotError/Img_Caution").localPosition = new Vector3(-186f, -122f);
				Transform btnSell = this.GetTransform("popupWarning1BtnSell");
				Transform btnBack = this.GetTransform("popupWarning1BtnBack");
				Transform text2Label = this.GetTransform("popupWarning1Text2");
				Transform text3Label = this.GetTransform("popupWarning1Text3");
				Transform win = this.GetTransform("popupWarning1Win");
				Transform insideWin = this.GetTransform("popupWarning1WinIn");
				float lowerOffsetY = -extraHeight;
				if (win != this.m_warningLayoutWin)
				{
					this.AddPosY(text2Label, text2OffsetY);
					this.AddPosY(text3Label, lowerOffsetY + 10f);
					this.AddPosY(btnSell, lowerOffsetY + 35f);
					this.AddPosY(btnBack, lowerOffsetY + 35f);
					this.AddPosY(win, lowerOffsetY / 2f + 25f);
					this.AddPosY(insideWin, lowerOffsetY / 2f + 25f);
					this.AddSpriteHeight(win, (int)extraHeight);
					this.AddSpriteHeight(insideWin, (int)extraHeight);
					this.m_warningLayoutWin = win;
				}
			}
			this.SetMsg("popupWarning1Text1", messageKey1);
			this.SetMsg("popupWarning1Text2", messageKey2);
			this.SetMsg("popupWarning1Text3", messageKey3);
		}
		else
		{
			// Items show a single message on the second warning layout.
			string messageKey = "SYS_SELL_WARNING_INFO1_I";
			this.SetMsg("popupWarning2", messageKey);
		}
		// The prefab object is left hidden at the end of setup, as SetupWarning2 and SetupWarning3
		// also do.
		uiUtil.SetActive(obj, false);
	}

	/// <summary>
	/// Notice shown after a sale whose earnings were capped. Its confirm button acts as back, which
	/// returns to the list.
	/// </summary>
	private void SetupWarning2(GameObject obj)
	{
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", "ITMG0001");
		uiUtil.SetLabelMsg(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/label_Message", "SYS_HAVE_LIMIT_ITEM");
		euiButton.AddTouchEvent(obj.transform, "Alchemy_Popup_Offset/Button_Confirm", EarthUIButton.Trigger.OnClick, new EarthUIButton.TouchAction(this.OnTouchBack));
		euiButton.SetBackButton(obj.transform, "Alchemy_Popup_Offset/Button_Confirm");
		uiUtil.SetActive(obj, false);
	}

	/// <summary>
	/// Reshapes the text-only popup into a short notice with only a back button. OnTouchSelectEquip
	/// opens it for equipment that has a locked skill.
	/// </summary>
	private void SetupWarning3(GameObject obj)
	{
		Transform win = uiUtil.FindTransform(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Message_Win");
		Transform insideWin = uiUtil.FindTransform(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Message_InsideWin");
		Transform message = uiUtil.FindTransform(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/label_Message");
		Transform btnConfirm = uiUtil.FindTransform(obj.transform, "Alchemy_Popup_Offset/Button_Confirm");
		Transform btnBack = uiUtil.FindTransform(obj.transform, "Alchemy_Popup_Offset/Button_Back");
		Transform titleImg = uiUtil.FindTransform(obj.transform, "Alchemy_Popup_Offset/Img_Title");
		Transform titleLabel = uiUtil.FindTransform(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/label_Title");
		uiUtil.SetSpriteHeight(win, 358);
		uiUtil.SetSpriteHeight(insideWin, 204);
		uiUtil.SetLocalPositionY(message, 0f);
		uiUtil.SetLocalPositionY(titleImg, 100f);
		uiUtil.SetLocalPositionY(titleLabel, 67f);
		uiUtil.SetActive(btnConfirm, false);
		uiUtil.SetActive(btnBack, true);
		uiUtil.SetLabelMsg(message, "SYS_WARNING_LOCK_SKILL");
		euiButton.AddTouchEvent(btnBack, EarthUIButton.Trigger.OnClick, new EarthUIButton.TouchAction(this.OnTouchBack));
		euiButton.SetBackButton(btnBack);
		uiUtil.SetLocalPositionY(btnBack, -80f);
		uiUtil.SetActive(obj, false);
	}

	/// <summary>
	/// Only items choose a quantity. This refreshes the count and buttons and opens the item
	/// detail.
	/// </summary>
	private void SetupSelectNum(GameObject obj)
	{
		if (!this.isItem)
		{
			return;
		}
		this.UpdateSelectNum();
		this.DispItemDetail();
	}

	/// <summary>
	/// Wires the item tab buttons and the clear button; runs once from Setup.
	/// </summary>
	private void SetupButtonEvent()
	{
		this.SetupButtonEvent("listBgTabBtn1", new EarthUIButton.TouchAction(this.OnTouchTab1));
		this.SetupButtonEvent("listBgTabBtn2", new EarthUIButton.TouchAction(this.OnTouchTab2));
		this.SetupButtonEvent("listBgTabBtn3", new EarthUIButton.TouchAction(this.OnTouchTab3));
		euiButton.AddTouchEvent(this.m_go_ButtonClear.transform, "Offset/Btn_Sort", EarthUIButton.Trigger.OnClick, new EarthUIButton.TouchAction(this.OnTouchSelectClear));
	}

	/// <summary>
	/// Called from SetupPopupUI each time the popup prefab is set up. Keys missing from the cache
	/// are skipped by the helpers. Plus and minus also get long-press and release events for
	/// repeated steps.
	/// </summary>
	private void SetupButtonEventPopup()
	{
		this.SetupButtonEvent("popupConfirm1BtnBack", new EarthUIButton.TouchAction(this.OnTouchBack));
		this.SetupButtonEvent("popupConfirm1BtnSell", new EarthUIButton.TouchAction(this.OnTouchSell));
		this.SetupButtonEvent("popupWarning1BtnSell", new EarthUIButton.TouchAction(this.OnTouchSellExec));
		this.SetupButtonEvent("popupWarning1BtnBack", new EarthUIButton.TouchAction(this.OnTouchBack));
		this.SetupButtonEvent("popupWarning2BtnNext", new EarthUIButton.TouchAction(this.OnTouchNext));
		this.SetupButtonEvent("popupWarning2BtnBack", new EarthUIButton.TouchAction(this.OnTouchBack));
		this.SetupButtonEvent("popupComplete1BtnOk", new EarthUIButton.TouchAction(this.OnTouchBack));
		this.SetupButtonEvent("popupSelectNumBtnPlus", new EarthUIButton.TouchAction(this.OnTouchPlus));
		this.SetupButtonEvent("popupSelectNumBtnMinus", new EarthUIButton.TouchAction(this.OnTouchMinus));
		this.SetupButtonEvent("popupSelectNumBtnBack", new EarthUIButton.TouchAction(this.OnTouchBack));
		this.SetupButtonEvent("popupSelectNumBtnSell", new EarthUIButton.TouchAction(this.OnTouchFixNum));
		this.SetupButtonEvent("popupConfirm2BtnSell", new EarthUIButton.TouchAction(this.OnTouchSellExec));
		this.SetupButtonEvent("popupConfirm2BtnBack", new EarthUIButton.TouchAction(this.OnTouchBack));
		this.SetupBackButton("popupConfirm1BtnBack");
		this.SetupBackButton("popupWarning1BtnBack");
		this.SetupBackButton("popupWarning2BtnBack");
		this.SetupBackButton("popupSelectNumBtnBack");
		this.SetupBackButton("popupConfirm2BtnBack");
		Transform btnPlus = this.GetTransform("popupSelectNumBtnPlus");
		if (btnPlus != null)
		{
			euiButton.AddTouchEvent(btnPlus, EarthUIButton.Trigger.OnLongPress, new EarthUIButton.TouchAction(this.OnTouchNumPlusLong));
			euiButton.AddTouchEvent(btnPlus, EarthUIButton.Trigger.OnRelease, new EarthUIButton.TouchAction(this.OnTouchNumResetTime));
		}
		Transform btnMinus = this.GetTransform("popupSelectNumBtnMinus");
		if (btnMinus != null)
		{
			euiButton.AddTouchEvent(btnMinus, EarthUIButton.Trigger.OnLongPress, new EarthUIButton.TouchAction(this.OnTouchNumMinusLong));
			euiButton.AddTouchEvent(btnMinus, EarthUIButton.Trigger.OnRelease, new EarthUIButton.TouchAction(this.OnTouchNumResetTime));
		}
	}

	/// <summary>
	/// Looks up the key and adds the click action; does nothing when the entry is absent.
	/// </summary>
	private void SetupButtonEvent(string name, EarthUIButton.TouchAction action)
	{
		Transform button = this.GetTransform(name);
		if (button != null)
		{
			euiButton.AddTouchEvent(button, EarthUIButton.Trigger.OnClick, action);
		}
	}

	private void SetupBackButton(string name)
	{
		Transform button = this.GetTransform(name);
		if (button != null)
		{
			euiButton.SetBackButton(button);
		}
	}

	public override void OnFallThroughPress(bool isDown)
	{
	}

	/// <summary>
	/// Handles every back action according to the state. From the list, it flags the exit for
	/// UpdateProc. From a popup, it picks the next state, changes to it and only then closes the
	/// popup, so IsNextStatePopup already sees the new state. Taps are ignored while the screen is
	/// not playing or while the count-up runs.
	/// </summary>
	private void OnTouchBack(GameObject obj)
	{
		bool closePopup = false;
		if (!base.IsPlay())
		{
			return;
		}
		if (this.IsCountUp())
		{
			return;
		}
		euiItemSell.STATE nextState = euiItemSell.STATE.MAX;
		bool skipSetup = false;
		switch (this.m_state)
		{
		case euiItemSell.STATE.ITEM_SELL_SELECT:
			this.isEndScene = true;
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM:
			// Dropping back to the list clears the item cursor, so the next tap starts a new
			// selection.
			if (this.m_iconListItemNow != null)
			{
				this.m_iconListItemNow.ResetCursorSelect();
			}
			closePopup = true;
			skipSetup = true;
			nextState = euiItemSell.STATE.ITEM_SELL_SELECT;
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_RESULT:
			// A capped sale leads to the limit notice before the list is shown again.
			if (this.m_AddMoneyLimit)
			{
				nextState = euiItemSell.STATE.ITEM_SELL_POPUP_WARNING2;
			}
			else
			{
				nextState = euiItemSell.STATE.ITEM_SELL_SELECT;
			}
			closePopup = true;
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_WARNING:
			nextState = euiItemSell.STATE.ITEM_SELL_SELECT;
			if (this.m_iconListItemNow != null)
			{
				this.m_iconListItemNow.ResetCursorSelect();
			}
			closePopup = true;
			skipSetup = true;
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_WARNING2:
		case euiItemSell.STATE.ITEM_SELL_POPUP_WARNING3:
			if (this.m_iconListItemNow != null)
			{
				this.m_iconListItemNow.ResetCursorSelect();
			}
			nextState = euiItemSell.STATE.ITEM_SELL_SELECT;
			closePopup = true;
			skipSetup = true;
			break;
		case euiItemSell.STATE.ITEM_SELL_POPUP_SELECT_NUM:
			if (this.m_iconListItemNow != null)
			{
				this.m_iconListItemNow.ResetCursorSelect();
			}
			nextState = euiItemSell.STATE.ITEM_SELL_SELECT;
			closePopup = true;
			skipSetup = true;
			break;
		}
		if (!this.isEndScene && nextState != euiItemSell.STATE.MAX)
		{
			// The setup argument is !skipSetup. Going back from a popup that did not sell keeps the
			// current list and selection without rebuilding it. Going back from RESULT runs
			// SetupSelect, which reloads the lists after the sale.
			this.ChangeState(nextState, true, !skipSetup);
		}
		if (closePopup)
		{
			euiItemSellPopup popup = this.m_popupUI;
			if (popup != null)
			{
				popup.UICloseStart(this.IsNextStatePopup());
				this.DispOffItemDetail();
			}
		}
	}

	/// <summary>
	/// Toggles the selection of one equipment icon. A locked skill opens the WARNING3 popup.
	/// Equipment worn by a character, used for looks or marked favorite is ignored. Deselecting is
	/// always allowed, but a new selection is refused once the count reaches GetSelectMax.
	/// </summary>
	private void OnTouchSelectEquip(euiIconItem icon)
	{
		if (icon == null)
		{
			return;
		}
		infoEquipmentUnique equipInfo = icon.GetInfoEquip;
		if (icon.GetInfoEquip.IsLockSkill(null))
		{
			this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_WARNING3, true, true);
			return;
		}
		int acceNum = 0;
		if (icon.GetEquipCharacter(out acceNum) != null)
		{
			return;
		}
		if (icon.GetEquipCharacterLooks() != null)
		{
			return;
		}
		if (equipInfo == null || equipInfo.favorite > 0)
		{
			return;
		}
		bool isNewSelect = true;
		// A cursorSelect of 0 or more means the icon is already selected, so this tap removes it
		// and bypasses the limit.
		if (icon.dispSetting.cursorSelect >= 0)
		{
			isNewSelect = false;
		}
		if (isNewSelect && this.m_iconListEquip.iconSelectCount >= this.GetSelectMax())
		{
			isNewSelect = false;
			return;
		}
		this.m_iconListEquip.OnTouchIconCursorSelect(equipInfo);
		this.UpdateSelectFooterData();
		this.UpdateMaterialListDark();
	}

	/// <summary>
	/// Same toggle for skill orbs. Equipped or favorite orbs are ignored, and new selections stop
	/// at GetSelectMax.
	/// </summary>
	private void OnTouchSelectSkill(euiIconItem icon)
	{
		infoSkillOrb skillInfo = icon.GetInfoSkill;
		if (skillInfo.equip > 0L)
		{
			return;
		}
		if (skillInfo.favorite > 0)
		{
			return;
		}
		bool isNewSelect = true;
		if (icon.dispSetting.cursorSelect >= 0)
		{
			isNewSelect = false;
		}
		if (isNewSelect && this.m_iconListSkill.iconSelectCount >= this.GetSelectMax())
		{
			isNewSelect = false;
			return;
		}
		this.m_iconListSkill.OnTouchIconCursorSelect(skillInfo.uniqueCategory, skillInfo.uniqueId);
		this.UpdateSelectFooterData();
		this.UpdateMaterialListDark();
	}

	/// <summary>
	/// Items go straight from a tap to a popup. The touched entry becomes the one selection, and
	/// the quantity starts at its num. CheckSellWarning then chooses between the warning popup and
	/// the quantity popup. Refresh is skipped here; SetupPopupUI refreshes once the popup is built.
	/// </summary>
	private void OnTouchSelectItem(euiIconItem icon)
	{
		if (icon == null)
		{
			return;
		}
		if (icon.IsFade())
		{
			return;
		}
		this.m_iconListItemNow.OnTouchIconCursorSelect(icon);
		this.m_SelectItemInfo = icon.GetInfoItem;
		this.m_SellNum = this.m_SelectItemInfo.num;
		if (this.CheckSellWarning())
		{
			this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_WARNING, false, true);
		}
		else
		{
			this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_SELECT_NUM, false, true);
		}
	}

	/// <summary>
	/// Decision button: opens the confirm popup only when the current list has at least one
	/// selection.
	/// </summary>
	private void OnTouchSelectFix(GameObject obj)
	{
		if (this.isEquip && this.m_iconListEquip.iconSelectCount <= 0)
		{
			return;
		}
		if (this.isSkill && this.m_iconListSkill.iconSelectCount <= 0)
		{
			return;
		}
		if (this.isItem && this.m_iconListItemNow.iconSelectCount <= 0)
		{
			return;
		}
		this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM, false, true);
	}

	/// <summary>
	/// Clearing through the footer works only in the list state; counts and fading are then
	/// recomputed.
	/// </summary>
	private void OnTouchSelectClear(GameObject obj)
	{
		if (this.m_state != euiItemSell.STATE.ITEM_SELL_SELECT)
		{
			return;
		}
		this.m_listFooter1UI.OnTouchSelectClear(obj);
		this.UpdateSelectFooterData();
		this.UpdateMaterialListDark();
	}

	/// <summary>
	/// Each tab button plays its own tab animation and switches to the cateList index of that tab.
	/// </summary>
	private void OnTouchTab1(GameObject obj)
	{
		base.SetTransPlayAnim("listBgTabAnimator", "Tab1");
		this.ChangeItemListTab(euiItemSell.CHANGE_TAB_MODE.CHANGE, 0);
	}

	private void OnTouchTab2(GameObject obj)
	{
		base.SetTransPlayAnim("listBgTabAnimator", "Tab2");
		this.ChangeItemListTab(euiItemSell.CHANGE_TAB_MODE.CHANGE, 1);
	}

	private void OnTouchTab3(GameObject obj)
	{
		base.SetTransPlayAnim("listBgTabAnimator", "Tab3");
		this.ChangeItemListTab(euiItemSell.CHANGE_TAB_MODE.CHANGE, 2);
	}

	/// <summary>
	/// Sell button of the first confirm layout. If any selected entry needs a warning, the warning
	/// popup comes first and selling waits for OnTouchSellExec; otherwise ExecSell runs now. The
	/// guard ignores taps once the state has already moved to one of those popups.
	/// </summary>
	private void OnTouchSell(GameObject obj)
	{
		if (this.m_state == euiItemSell.STATE.ITEM_SELL_POPUP_WARNING || this.m_state == euiItemSell.STATE.ITEM_SELL_POPUP_RESULT)
		{
			return;
		}
		if (this.CheckSellWarning())
		{
			this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_WARNING, false, true);
		}
		else
		{
			this.ExecSell();
			this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_RESULT, false, true);
		}
		// The state is changed before closing, so PopupClose can tell the popup whether another
		// popup follows.
		this.PopupClose();
	}

	/// <summary>
	/// Sells without a further warning check. It is wired to the warning popup and to the item
	/// confirm popup, whose item was already checked when it was tapped.
	/// </summary>
	private void OnTouchSellExec(GameObject obj)
	{
		if (this.m_state == euiItemSell.STATE.ITEM_SELL_POPUP_RESULT)
		{
			return;
		}
		this.ExecSell();
		this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_RESULT, false, true);
		this.PopupClose();
	}

	/// <summary>
	/// Item warning accepted: go on to the quantity popup, unless it is already the state.
	/// </summary>
	private void OnTouchNext(GameObject obj)
	{
		if (this.m_state == euiItemSell.STATE.ITEM_SELL_POPUP_SELECT_NUM)
		{
			return;
		}
		this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_SELECT_NUM, false, true);
		this.PopupClose();
	}

	/// <summary>
	/// Quantity accepted: go on to the item confirm popup, unless it is already the state.
	/// </summary>
	private void OnTouchFixNum(GameObject obj)
	{
		if (this.m_state == euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM)
		{
			return;
		}
		this.ChangeState(euiItemSell.STATE.ITEM_SELL_POPUP_CONFIRM, false, true);
		this.PopupClose();
	}

	/// <summary>
	/// Quantity rises by one only while the count held is above it; with 5 held, it stops at 5.
	/// </summary>
	private void OnTouchPlus(GameObject obj)
	{
		if (this.IsSelectNumPlus())
		{
			this.m_SellNum++;
			this.UpdateSelectNum();
		}
	}

	/// <summary>
	/// Quantity never drops below 1.
	/// </summary>
	private void OnTouchMinus(GameObject obj)
	{
		if (this.m_SellNum > 1)
		{
			this.m_SellNum--;
			this.UpdateSelectNum();
		}
	}

	/// <summary>
	/// True when the count of some selected item held in dbUser is above m_SellNum.
	/// </summary>
	private bool IsSelectNumPlus()
	{
		List<infoItem> selectInfoList = this.m_iconListItemNow.GetSelectInfoList();
		using (List<infoItem>.Enumerator enumerator = selectInfoList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				infoItem item = enumerator.Current;
				if (item != null && item.mItem != null && SingletonMonoBehaviour<dbUser>.instance.CountItem(item.mItem.id) > this.m_SellNum)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Adds the frame time. Each time the total passes plustime times 0.133 seconds, it lowers
	/// plustime by 1, never below 2, and restarts the total at 0.033. Starting from 6, plustime
	/// drops to 5 after about 0.77 seconds, to 4 after a further 0.63, and so on until it stays at
	/// 2.
	/// </summary>
	private float AddTouchTime(float plustime = 8f)
	{
		this.touchtime += Time.deltaTime;
		if (this.touchtime > plustime * 0.133f)
		{
			if (plustime > 2f)
			{
				plustime -= 1f;
			}
			this.touchtime = 0.033f;
		}
		return plustime;
	}

	/// <summary>
	/// Release handler for both buttons; a zero touchtime is what ends LongPressPlusMinus.
	/// </summary>
	private void OnTouchNumResetTime(GameObject obj)
	{
		this.touchtime = 0f;
	}

	/// <summary>
	/// Only one repeat coroutine runs at a time; any previous one is stopped before the new one
	/// starts.
	/// </summary>
	private void OnTouchNumPlusLong(GameObject obj)
	{
		if (!base.m_visible)
		{
			return;
		}
		if (this.m_LongPressPlusMinusCor != null)
		{
			CoroutineMng.Stop(this.m_LongPressPlusMinusCor);
		}
		this.m_LongPressPlusMinusCor = this.LongPressPlusMinus(true);
		CoroutineMng.Start(this.m_LongPressPlusMinusCor);
	}

	private void OnTouchNumMinusLong(GameObject obj)
	{
		if (!base.m_visible)
		{
			return;
		}
		if (this.m_LongPressPlusMinusCor != null)
		{
			CoroutineMng.Stop(this.m_LongPressPlusMinusCor);
		}
		this.m_LongPressPlusMinusCor = this.LongPressPlusMinus(false);
		CoroutineMng.Start(this.m_LongPressPlusMinusCor);
	}

	/// <summary>
	/// First waits, while the button stays held, until 0.4 seconds have passed. Then it steps on
	/// each frame where touchtime modulo plustime/30 is under 0.034. With plustime 6 the period is
	/// 0.2 seconds, and with 2 it is about 0.067, so steps come faster the longer the press lasts.
	/// Plus stops at the held count and minus at 1. A release sets touchtime to 0, which ends
	/// either loop.
	/// </summary>
	private IEnumerator LongPressPlusMinus(bool plus)
	{
		this.touchtime += Time.deltaTime;
		while (this.touchtime != 0f)
		{
			this.touchtime += Time.deltaTime;
			yield return null;
			if (this.touchtime > 0.4f)
			{
				this.touchtime = 0.033f;
				break;
			}
		}
		float plustime = 6f;
		while (this.touchtime != 0f)
		{
			plustime = this.AddTouchTime(plustime);
			if (this.touchtime % (plustime / 30f) < 0.034f)
			{
				if (plus)
				{
					if (this.IsSelectNumPlus())
					{
						SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND", -1f, -1f);
						this.m_SellNum++;
						this.UpdateSelectNum();
					}
				}
				else if (this.m_SellNum > 1)
				{
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND", -1f, -1f);
					this.m_SellNum--;
					this.UpdateSelectNum();
				}
			}
			yield return null;
		}
		// Clearing the handle lets the next long press start without stopping anything.
		this.m_LongPressPlusMinusCor = null;
		yield break;
	}

	/// <summary>
	/// Records the previous state and switches. With setup, ITEM_SELL_SELECT rebuilds or reloads
	/// the lists, and UpdateProc runs at once so that a popup state opens its popup. With refresh,
	/// Refresh then calls every display callback for the new state.
	/// </summary>
	private void ChangeState(euiItemSell.STATE state, bool refresh = true, bool setup = true)
	{
		this.m_lastState = this.m_state;
		this.m_state = state;
		if (setup)
		{
			switch (state)
			{
			case euiItemSell.STATE.ITEM_SELL_SELECT:
				this.SetupSelect();
				break;
			}
			this.UpdateProc();
		}
		if (refresh)
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// Starts closing the popup, telling it whether the current state is again a popup, and hides
	/// the item detail.
	/// </summary>
	private void PopupClose()
	{
		euiItemSellPopup popup = this.m_popupUI;
		if (popup != null)
		{
			popup.UICloseStart(this.IsNextStatePopup());
			this.DispOffItemDetail();
		}
	}

	/// <summary>
	/// Items are sold one entry at a time, so their limit is 1.
	/// </summary>
	private int GetSelectMax()
	{
		return (!this.isItem) ? euiItemSell.SelectMax : 1;
	}

	/// <summary>
	/// Counts every owned weapon plus the protectors of each part after WEAPON; the footer shows
	/// the total against the equipment limit.
	/// </summary>
	private int GetEquipmentHaveNum()
	{
		int haveNum = 0;
		for (eEQUIPMENT_PART part = eEQUIPMENT_PART.WEAPON; part < eEQUIPMENT_PART.MAX; part++)
		{
			List<infoEquipmentUnique> list = (part != eEQUIPMENT_PART.WEAPON) ? SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtectors(null, part, null) : SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapons(null, null);
			if (list != null)
			{
				haveNum += list.Count;
			}
		}
		return haveNum;
	}

	/// <summary>
	/// Counts the orbs of each category from MAIN up to, but not including, WEAPON.
	/// </summary>
	private int GetSkillOrbHaveNum()
	{
		int haveNum = 0;
		for (eSKILL_CATEGORY category = eSKILL_CATEGORY.MAIN; category < eSKILL_CATEGORY.WEAPON; category++)
		{
			List<infoSkillOrb> list = new List<infoSkillOrb>(SingletonMonoBehaviour<dbUser>.instance.GetSkillOrbs(null, category, null, null));
			if (list != null)
			{
				haveNum += list.Count;
			}
		}
		return haveNum;
	}

	/// <summary>
	/// Collects orbs from the same categories that are not equipped and whose item entry allows
	/// selling.
	/// </summary>
	private List<infoSkillOrb> GetGoodsSkills()
	{
		List<infoSkillOrb> goodsSkills = new List<infoSkillOrb>();
		for (eSKILL_CATEGORY category = eSKILL_CATEGORY.MAIN; category < eSKILL_CATEGORY.WEAPON; category++)
		{
			List<infoSkillOrb> orbs = new List<infoSkillOrb>(SingletonMonoBehaviour<dbUser>.instance.GetSkillOrbs(null, category, null, null));
			entityItem itemData = null;
			using (List<infoSkillOrb>.Enumerator enumerator = orbs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoSkillOrb orb = enumerator.Current;
					itemData = SingletonMonoBehaviour<dbItem>.instance.Get(orb.skillId);
					if (orb.equip == 0L && itemData != null && itemData.IsSell())
					{
						goodsSkills.Add(orb);
					}
				}
			}
		}
		return goodsSkills;
	}

	/// <summary>
	/// Shows the item list of one tab and hides the others, making the shown one m_iconListItemNow.
	/// INIT restores m_SelectItemListNo, starting at 0 when no list is current yet. CHANGE stores a
	/// valid index. DISPOFF hides all lists and leaves m_iconListItemNow unchanged. It does nothing
	/// until a list exists for every cateList entry.
	/// </summary>
	private void ChangeItemListTab(euiItemSell.CHANGE_TAB_MODE mode, int selectNo = -1)
	{
		if (this.m_iconListItem.Count < this.cateList.Length)
		{
			return;
		}
		bool isValidNo = selectNo >= 0 && selectNo < this.cateList.Length;
		bool isInitMode = false;
		switch (mode)
		{
		case euiItemSell.CHANGE_TAB_MODE.INIT:
			if (this.m_iconListItemNow == null)
			{
				this.m_SelectItemListNo = 0;
			}
			selectNo = this.m_SelectItemListNo;
			isInitMode = true;
			break;
		case euiItemSell.CHANGE_TAB_MODE.CHANGE:
			if (isValidNo)
			{
				this.m_SelectItemListNo = selectNo;
			}
			break;
		case euiItemSell.CHANGE_TAB_MODE.DISPOFF:
			selectNo = -1;
			break;
		}
		if (isValidNo && (this.m_SelectItemListNo != selectNo || isInitMode))
		{
			base.SetTransPlayAnim("listBgTabAnimator", "Tab" + (selectNo + 1).ToString());
		}
		for (int i = 0; i < this.cateList.Length; i++)
		{
			if (selectNo == i)
			{
				this.m_iconListItemNow = this.m_iconListItem[i];
				this.m_iconListItemNow.Disp();
			}
			else
			{
				this.m_iconListItem[i].DispOff();
			}
		}
	}

	/// <summary>
	/// Updates the footer count, the price and the held-against-limit line. Equipment compares all
	/// equipment with the EQUIPMENT limit, orbs compare all orbs with the SKILL_ORB limit, and
	/// items show a fixed 1 against the ALL limit. The decision button is enabled only with one or
	/// more selections.
	/// </summary>
	private void UpdateSelectFooterData()
	{
		this.m_listFooter1UI.UpdateMsgNumSelect();
		int price = this.GetPrice();
		this.m_listFooter1UI.PointNum = price;
		this.m_listFooter1UI.UpdateMsgPoint();
		int haveNum;
		int itemCategoryMax;
		if (this.isEquip)
		{
			haveNum = this.GetEquipmentHaveNum();
			itemCategoryMax = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.EQUIPMENT);
		}
		else if (this.isSkill)
		{
			haveNum = this.GetSkillOrbHaveNum();
			itemCategoryMax = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.SKILL_ORB);
		}
		else
		{
			haveNum = 1;
			itemCategoryMax = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.ALL);
		}
		this.m_listFooter1UI.SetMsgNum(null, haveNum, itemCategoryMax);
		if (this.m_listFooter1UI.m_btnDecision != null)
		{
			euiBaseCommon.SetButtonValid(this.m_listFooter1UI.m_btnDecision.transform, euiButton.eType.LightGreen, this.m_listFooter1UI.SelectNum > 0, true);
		}
	}

	/// <summary>
	/// Computes isMax for the current list, then runs the per-icon overload on every shown icon and
	/// registers it for icons shown later. For items, each list sets isMax just before its own
	/// icons are processed. The header label shows the selection count against SelectMax, which is
	/// 0 for items.
	/// </summary>
	private void UpdateMaterialListDark()
	{
		this.isMax = false;
		if (this.isEquip)
		{
			euiEquipIconList iconListEquip = this.m_iconListEquip;
			if (iconListEquip == null)
			{
				return;
			}
			this.isMax = (iconListEquip.iconSelectCount >= this.GetSelectMax());
			iconListEquip.SetDsipInCB(new euiEquipIconList.DispInCB(this.UpdateMaterialListDark));
			iconListEquip.ActionToAllDispIcon(new euiEquipIconList.DispInCB(this.UpdateMaterialListDark));
			euiBuildupUtil.SetGoldLabel(this.m_listFooter1UI.Trans, this.GetPrice(), 0, null, null, true);
			euiBuildupUtil.SetTradePointLabel(this.m_listFooter1UI.Trans, this.GetPriceTradePoint());
		}
		else if (this.isSkill)
		{
			euiSkillIconList iconListSkill = this.m_iconListSkill;
			if (iconListSkill == null)
			{
				return;
			}
			this.isMax = (iconListSkill.iconSelectCount >= this.GetSelectMax());
			iconListSkill.SetDsipInCB(new euiSkillIconList.DispInCB(this.UpdateMaterialListDark));
			iconListSkill.ActionToAllDispIcon(new euiSkillIconList.DispInCB(this.UpdateMaterialListDark));
			euiBuildupUtil.SetGoldLabel(this.m_listFooter1UI.Trans, this.GetPrice(), 0, null, null, true);
			euiBuildupUtil.SetTradePointLabel(this.m_listFooter1UI.Trans, this.GetPriceTradePoint());
		}
		else
		{
			List<euiItemIconList> iconListItem = this.m_iconListItem;
			if (iconListItem == null)
			{
				return;
			}
			foreach (euiItemIconList itemList in iconListItem)
			{
				this.isMax = (itemList.iconSelectCount >= this.GetSelectMax());
				itemList.SetDsipInCB(new euiItemIconList.DispInCB(this.UpdateMaterialListDark));
				itemList.ActionToAllDispIcon(new euiItemIconList.DispInCB(this.UpdateMaterialListDark));
			}
		}
		int selectCount = 0;
		if (this.isEquip)
		{
			selectCount = this.m_iconListEquip.iconSelectCount;
		}
		else if (this.isSkill)
		{
			selectCount = this.m_iconListSkill.iconSelectCount;
		}
		euiBuildupUtil.SetHeaderButtonLabel(this.m_go_ButtonClear.transform, selectCount, euiItemSell.SelectMax);
	}

	/// <summary>
	/// Decides whether one icon is faded and refreshes its labels. Equipment fades when it is
	/// favorite, worn by a character or used for looks. Orbs fade when favorite, and items fade
	/// when their item cannot be sold. Any unselected icon also fades while isMax is set. The panel
	/// is redrawn only when the fade flag changes.
	/// </summary>
	private void UpdateMaterialListDark(euiIconItem icon, int index)
	{
		if (icon == null)
		{
			return;
		}
		bool isFade = false;
		infoEquipmentUnique equipInfo = null;
		int unitPrice = 0;
		entityItem itemData = null;
		if (this.isEquip)
		{
			equipInfo = icon.GetInfoEquip;
			if (equipInfo == null)
			{
				return;
			}
			if (!isFade)
			{
				isFade = (equipInfo.favorite > 0);
			}
			if (!isFade)
			{
				int acceNum = 0;
				isFade = (icon.GetEquipCharacter(out acceNum) != null);
			}
			if (!isFade)
			{
				isFade = (icon.GetEquipCharacterLooks() != null);
			}
			itemData = SingletonMonoBehaviour<dbItem>.instance.Get((equipInfo.mEquipmentWeapon != null) ? equipInfo.mEquipmentWeapon.itemId : equipInfo.mEquipmentProtector.itemId);
			unitPrice = itemData.GetSellGoldPrice();
		}
		else if (this.isSkill)
		{
			infoSkillOrb skillInfo = icon.GetInfoSkill;
			if (skillInfo == null)
			{
				return;
			}
			if (!isFade)
			{
				isFade = (skillInfo.favorite > 0);
			}
			itemData = SingletonMonoBehaviour<dbItem>.instance.Get(skillInfo.skillId);
			unitPrice = itemData.GetSellGoldPrice();
		}
		else
		{
			infoItem itemInfo = icon.GetInfoItem;
			if (itemInfo == null)
			{
				return;
			}
			if (!isFade)
			{
				isFade = !itemInfo.mItem.IsSell();
			}
			unitPrice = itemInfo.mItem.GetSellGoldPrice();
		}
		if (!isFade)
		{
			isFade = (icon.dispSetting.cursorSelect < 0 && this.isMax);
		}
		if (icon.dispSetting.fadeForced != isFade)
		{
			icon.dispSetting.fadeForced = isFade;
			icon.UpdateIconPanel(false);
		}
		// Only equipment shows a trade point label, and only when its point value is above 0.
		if (equipInfo != null)
		{
			int priceTradePointOne = this.GetPriceTradePointOne(equipInfo);
			string pointKey = "SYS_SELL_ITEM_TRADE_POINT";
			bool hasTradePoint = priceTradePointOne > 0;
			if (hasTradePoint)
			{
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", priceTradePointOne);
				uiUtil.SetLabelMsg(icon.m_panel.labelPoint, pointKey);
			}
			uiUtil.SetActive(icon.m_panel.labelPoint.gameObject, hasTradePoint);
		}
		if (this.isEquip)
		{
			euiEquipIconList iconListEquip = this.m_iconListEquip;
			if (iconListEquip != null)
			{
				iconListEquip.StartPointFadeMng();
			}
		}
		else if (this.isSkill)
		{
			euiSkillIconList iconListSkill = this.m_iconListSkill;
			if (iconListSkill != null)
			{
				iconListSkill.StartPointFadeMng();
			}
		}
		else
		{
			List<euiItemIconList> iconListItem = this.m_iconListItem;
			if (iconListItem != null)
			{
				foreach (euiItemIconList itemList in iconListItem)
				{
					itemList.StartPointFadeMng();
				}
			}
		}
		// The fade label is given two contents, the name and the unit price with a G suffix.
		// Equipment and skill icons in detail mode get a zero-alpha source; all other icons use
		// m_pointFadeControler.
		euiLabelFadeAnim labelFadeAnim = uiUtil.FindComponent<euiLabelFadeAnim>(icon.m_panel.obj.transform, null);
		if (labelFadeAnim != null)
		{
			if (!this.isEquip && !this.isSkill)
			{
				labelFadeAnim.SetupAlphaCB(new euiLadelFadeAnimControler.cbAlpha(this.m_pointFadeControler.GetAlpha), new euiLadelFadeAnimControler.cbAlphaReset(this.m_pointFadeControler.ResetAlpha), new euiLadelFadeAnimControler.cbIsAdd(this.m_pointFadeControler.IsAdd));
			}
			else if (icon.dispSetting.detailMode)
			{
				labelFadeAnim.SetupAlphaCB(new euiLadelFadeAnimControler.cbAlpha(euiLadelFadeAnimControler.GetAlphaZero), null, null);
			}
			else
			{
				labelFadeAnim.SetupAlphaCB(new euiLadelFadeAnimControler.cbAlpha(this.m_pointFadeControler.GetAlpha), new euiLadelFadeAnimControler.cbAlphaReset(this.m_pointFadeControler.ResetAlpha), new euiLadelFadeAnimControler.cbIsAdd(this.m_pointFadeControler.IsAdd));
			}
			string priceText = unitPrice.ToString() + "G";
			labelFadeAnim.ResetContents();
			string nameId = null;
			string namePlus = null;
			labelFadeAnim.AddContents(icon.GetItemNameString(ref nameId, ref namePlus, true));
			labelFadeAnim.AddContents(priceText);
		}
	}

	/// <summary>
	/// Completion callback given to every list in SetupSelect; it recomputes the footer and the
	/// fading after the list contents change.
	/// </summary>
	private void UpdateListCB()
	{
		this.UpdateSelectFooterData();
		this.UpdateMaterialListDark();
	}

	/// <summary>
	/// Grid position of confirm panel number no: four per row, 120 apart, starting at (-180, 60).
	/// For no 5, x is 1*120-180 = -60 and y is -(5/4)*120+60 = -60 with integer division. Items
	/// always use the single slot (0, 60).
	/// </summary>
	private Vector3 ConfirmPanelPos(int no)
	{
		Vector3 pos = Vector3.zero;
		if (!this.isItem)
		{
			pos.x = (float)(no % 4 * 120) - 180f;
			pos.y = (-(float)(no / 4)) * 120f + 60f;
		}
		else
		{
			pos.x = 0f;
			pos.y = 60f;
		}
		return pos;
	}

	/// <summary>
	/// Gets or creates the detail scene. If it is not shown yet, it fills the scene with
	/// m_SelectItemInfo one render queue step below the lists. The Y position is 250 for item
	/// category 5 and 185 otherwise, scaled by uiUtil.screenScale.
	/// </summary>
	private void DispItemDetail()
	{
		euiItemDetail itemDetail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemDetail>();
		if (itemDetail == null)
		{
			itemDetail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemDetail>(-1);
			itemDetail.m_isDispImplant = true;
			itemDetail.StartScene();
		}
		if (itemDetail != null)
		{
			if (!itemDetail.IsDisp())
			{
				Transform detailTrans = itemDetail.transform;
				GraphicsUtil.SetRenderQueue(itemDetail.gameObject, this.renderQueue + 99);
				itemDetail.m_euiList = null;
				itemDetail.SetInfo(this.m_SelectItemInfo);
				itemDetail.m_isDispCount = true;
				itemDetail.m_isDispImplant = true;
				itemDetail.Disp();
				detailTrans.localPosition = new Vector3(0f, (float)((this.m_SelectItemInfo.mItem.category != 5) ? 185 : 250) * uiUtil.screenScale, 0f);
			}
		}
	}

	private void DispOffItemDetail()
	{
		euiItemDetail scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemDetail>();
		if (scene != null)
		{
			scene.DispOff();
		}
	}

	/// <summary>
	/// Sums the sell price of the current selection: one unit price per selected equipment or orb,
	/// and unit price times m_SellNum for items, so 3 units at 50 give 150. Entries without item
	/// data add nothing, and with no current item list the result is 0.
	/// </summary>
	private int GetPrice()
	{
		int price = 0;
		if (this.isEquip)
		{
			entityItem itemData = null;
			List<infoEquipmentUnique> selectInfoList = this.m_iconListEquip.GetSelectInfoList();
			foreach (infoEquipmentUnique equip in selectInfoList)
			{
				itemData = SingletonMonoBehaviour<dbItem>.instance.Get((equip.mEquipmentWeapon != null) ? equip.mEquipmentWeapon.itemId : equip.mEquipmentProtector.itemId);
				if (itemData != null)
				{
					price += itemData.GetSellGoldPrice();
				}
			}
		}
		else if (this.isSkill)
		{
			entityItem itemData = null;
			List<infoSkillOrb> selectInfoList = this.m_iconListSkill.GetSelectInfoList();
			foreach (infoSkillOrb skill in selectInfoList)
			{
				itemData = SingletonMonoBehaviour<dbItem>.instance.Get(skill.skillId);
				if (itemData != null)
				{
					price += itemData.GetSellGoldPrice();
				}
			}
		}
		else if (this.m_iconListItemNow != null)
		{
			List<infoItem> selectInfoList = this.m_iconListItemNow.GetSelectInfoList();
			foreach (infoItem item in selectInfoList)
			{
				if (item != null && item.mItem != null)
				{
					price += item.mItem.GetSellGoldPrice() * this.m_SellNum;
				}
			}
		}
		return price;
	}

	/// <summary>
	/// Only equipment earns trade points; the total is the point value of each selected entry.
	/// </summary>
	private int GetPriceTradePoint()
	{
		int tradePoint = 0;
		if (this.isEquip)
		{
			using (List<infoEquipmentUnique>.Enumerator enumerator = this.m_iconListEquip.GetSelectInfoList().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoEquipmentUnique equip = enumerator.Current;
					tradePoint += this.GetPriceTradePointOne(equip);
				}
			}
		}
		return tradePoint;
	}

	/// <summary>
	/// Uses the weapon data when it is present and the protector data otherwise; a null entry gives
	/// 0.
	/// </summary>
	private int GetPriceTradePointOne(infoEquipmentUnique infoEquip)
	{
		if (infoEquip == null)
		{
			return 0;
		}
		return (infoEquip.mEquipmentWeapon != null) ? infoEquip.mEquipmentWeapon.point : infoEquip.mEquipmentProtector.point;
	}

	/// <summary>
	/// Shows the quantity and its price. It then greys out plus and disables its collider at the
	/// held count, and does the same for minus at 1.
	/// </summary>
	private void UpdateSelectNum()
	{
		int price = this.GetPrice();
		this.SetMsg("popupSelectNumLabel", this.m_SellNum.ToString());
		this.SetMsg("popupSelectNumGetGold", price.ToString());
		Transform btnPlus = this.GetTransform("popupSelectNumBtnPlus");
		if (btnPlus != null)
		{
			bool plusEnabled = this.IsSelectNumPlus();
			if (plusEnabled)
			{
				btnPlus.GetComponent<EarthUISprite>().color = Color.white;
			}
			else
			{
				btnPlus.GetComponent<EarthUISprite>().color = Color.gray;
			}
			btnPlus.GetComponent<BoxCollider>().enabled = plusEnabled;
		}
		Transform btnMinus = this.GetTransform("popupSelectNumBtnMinus");
		if (btnMinus != null)
		{
			bool minusEnabled = this.m_SellNum > 1;
			if (minusEnabled)
			{
				btnMinus.GetComponent<EarthUISprite>().color = Color.white;
			}
			else
			{
				btnMinus.GetComponent<EarthUISprite>().color = Color.gray;
			}
			btnMinus.GetComponent<BoxCollider>().enabled = minusEnabled;
		}
	}

	/// <summary>
	/// True when any selected entry of the current list needs a warning before selling; the check
	/// stops at the first such entry. An empty or missing selection gives false.
	/// </summary>
	private bool CheckSellWarning()
	{
		bool needWarning = false;
		if (this.isEquip)
		{
			if (this.m_iconListEquip == null || this.m_iconListEquip.iconSelectCount <= 0)
			{
				return false;
			}
			List<infoEquipmentUnique> selectInfoList = this.m_iconListEquip.GetSelectInfoList();
			using (List<infoEquipmentUnique>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoEquipmentUnique equip = enumerator.Current;
					if (this.CheckSellWarningEquip(equip))
					{
						needWarning = true;
						break;
					}
				}
			}
		}
		else if (this.isSkill)
		{
			if (this.m_iconListSkill == null || this.m_iconListSkill.iconSelectCount <= 0)
			{
				return false;
			}
			List<infoSkillOrb> selectInfoList = this.m_iconListSkill.GetSelectInfoList();
			using (List<infoSkillOrb>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoSkillOrb skill = enumerator.Current;
					if (this.CheckSellWarningSkill(skill))
					{
						needWarning = true;
						break;
					}
				}
			}
		}
		else
		{
			if (this.m_iconListItem == null || this.m_iconListItemNow.iconSelectCount <= 0)
			{
				return false;
			}
			List<infoItem> selectInfoList = this.m_iconListItemNow.GetSelectInfoList();
			using (List<infoItem>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoItem item = enumerator.Current;
					if (this.CheckSellWarningItem(item))
					{
						needWarning = true;
						break;
					}
				}
			}
		}
		return needWarning;
	}

	/// <summary>
	/// Equipment is checked with every flag passed as true.
	/// </summary>
	private bool CheckSellWarningEquip(infoEquipmentUnique infoEquip)
	{
		return euiBaseCommon.CheckWarnigEquip(infoEquip, true, true, true, true, true);
	}

	private bool CheckSellWarningSkill(infoSkillOrb infoSkill)
	{
		return euiBaseCommon.CheckWarnigSkill(infoSkill, false, true, true);
	}

	private bool CheckSellWarningItem(infoItem infoItem)
	{
		return euiBaseCommon.CheckWarningItem(infoItem);
	}

	/// <summary>
	/// After a 0.5 second pause, counts the shown balance from beforMoney up to afterMoney over d =
	/// 0.5 seconds of frame time, capping each value at the target. For equipment, it counts trade
	/// points the same way. t is clamped to d, so the last pass shows the end values and then
	/// stops. When the money did not rise, the loop is skipped. The OK button is enabled and the
	/// handle cleared at the end, which lets OnTouchBack act again.
	/// </summary>
	public IEnumerator CountupHaveMoney(int beforMoney, int afterMoney, int beforTradePoint = -1, int afterTradePoint = -1)
	{
		float t = 0f;
		float b = (float)beforMoney;
		float c = (float)(afterMoney - beforMoney);
		float d = 0.5f;
		float b_trade = (float)beforTradePoint;
		float c_trade = (float)(afterTradePoint - beforTradePoint);
		Transform have_trade_point = this.GetTransform("popupComplete1").FindChild("Popup_SlotError/label_Num2_TradePoint");
		// Trade points count only when both values are given and the type is equipment, because
		// only equipment results have the cloned trade point label.
		bool isTradePoint = beforTradePoint >= 0 && afterTradePoint >= 0 && this.isEquip;
		yield return new WaitForSeconds(0.5f);
		SingletonMonoBehaviour<SoundMng>.instance.PlaySEOneShotBySec("seCOUNTUPGOLD", d, 500);
		while (c > 0f)
		{
			if (t > d)
			{
				t = d;
			}
			float val = Easing.CalcLinear(t, b, c, d);
			int i_val = (int)val;
			if (i_val > afterMoney)
			{
				i_val = afterMoney;
			}
			this.SetMsg("popupComplete1HaveGold", i_val.ToString());
			if (isTradePoint)
			{
				float val_trade = Easing.CalcLinear(t, b_trade, c_trade, d);
				int i_val_trade = (int)val_trade;
				if (i_val_trade > afterTradePoint)
				{
					i_val_trade = afterTradePoint;
				}
				uiUtil.SetLabelMsg(have_trade_point, i_val_trade.ToString());
			}
			if (t >= d)
			{
				break;
			}
			yield return new WaitForEndOfFrame();
			t += Time.deltaTime;
		}
		Transform trans = this.GetTransform("popupComplete1BtnOk");
		if (trans != null)
		{
			euiBaseCommon.SetButtonValid(trans, euiButton.eType.Yellow, true, true);
		}
		this.coroutineHaveCountUp = null;
	}

	/// <summary>
	/// Applies the sale. Prices are read from the selection before it is reset, then money and
	/// trade points are added, the sold entries are deleted locally and their ids sent through
	/// SessionMng, and the list reloads. For items, only the first selected item is sold, with
	/// m_SellNum units.
	/// </summary>
	private void ExecSell()
	{
		int price = this.GetPrice();
		int priceTradePoint = this.GetPriceTradePoint();
		int haveMoney = euiBaseUtil.GetHaveMoney();
		euiBaseUtil.AddHaveMoney(price);
		euiBaseUtil.AddHaveTradePoint(priceTradePoint);
		int haveMoneyAfter = euiBaseUtil.GetHaveMoney();
		// A capped balance rises by less than the price. With 990 held, a price of 20 and a result
		// of 1000, 990 + 20 = 1010 > 1000 sets the flag.
		this.m_AddMoneyLimit = (haveMoney + price > haveMoneyAfter);
		if (this.isEquip)
		{
			List<commPositionId> positionIds = new List<commPositionId>();
			List<infoEquipmentUnique> selectInfoList = this.m_iconListEquip.GetSelectInfoList();
			using (List<infoEquipmentUnique>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoEquipmentUnique equip = enumerator.Current;
					if (equip != null)
					{
						// The id pairs for the request are collected in the same pass that deletes
						// the entries locally.
						positionIds.Add(new commPositionId((int)equip.uniquePart, equip.uniqueId));
						euiBaseUtil.DelEquipment(equip, true);
					}
				}
			}
			this.m_iconListEquip.ResetCursorSelect();
			SingletonMonoBehaviour<SessionMng>.instance.EquipmentSellEquipment(null, positionIds);
			this.m_iconListEquip.StartUpdateItemList(null);
		}
		else if (this.isSkill)
		{
			List<commSkillOrb> skillOrbs = new List<commSkillOrb>();
			List<infoSkillOrb> selectInfoList = this.m_iconListSkill.GetSelectInfoList();
			using (List<infoSkillOrb>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoSkillOrb skill = enumerator.Current;
					skillOrbs.Add(new commSkillOrb(skill.isWeapon, skill.uniqueId));
					euiBaseUtil.DelSkillOrb(skill);
				}
			}
			this.m_iconListSkill.ResetCursorSelect();
			SingletonMonoBehaviour<SessionMng>.instance.EquipmentSellSkillOrb(null, false, 0L, skillOrbs);
			this.m_iconListSkill.StartUpdateItemList(null);
		}
		else
		{
			string itemId = null;
			int sellNum = this.m_SellNum;
			List<infoItem> selectInfoList = this.m_iconListItemNow.GetSelectInfoList();
			using (List<infoItem>.Enumerator enumerator = selectInfoList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					infoItem item = enumerator.Current;
					itemId = item.mItem.id;
					euiBaseUtil.DelItem(item, this.m_SellNum);
					break;
				}
			}
			this.m_iconListItemNow.ResetCursorSelect();
			SingletonMonoBehaviour<SessionMng>.instance.ItemSellItem(null, itemId, sellNum);
			this.m_iconListItemNow.StartUpdateItemList(null);
		}
	}

	/// <summary>
	/// Values below MAX index setDispCBList, and ITEM_SELL_POPUP_CONFIRM through
	/// ITEM_SELL_POPUP_WARNING3 count as popups, so inserting or reordering values changes both.
	/// </summary>
	public enum STATE
	{
		ITEM_SELL_SELECT,
		ITEM_SELL_POPUP_CONFIRM,
		ITEM_SELL_POPUP_RESULT,
		ITEM_SELL_POPUP_WARNING,
		ITEM_SELL_POPUP_SELECT_NUM,
		ITEM_SELL_POPUP_WARNING2,
		ITEM_SELL_POPUP_WARNING3,
		MAX,
		ITEM_SELL_END
	}

	/// <summary>
	/// Set through m_Type; WEAPON and PROTECTOR both use the equipment list.
	/// </summary>
	public enum TYPE
	{
		WEAPON,
		PROTECTOR,
		SKILL,
		ITEM
	}

	/// <summary>
	/// Modes of ChangeItemListTab: restore the last tab, switch to a given tab, or hide all tabs.
	/// </summary>
	private enum CHANGE_TAB_MODE
	{
		INIT,
		CHANGE,
		DISPOFF
	}
}
