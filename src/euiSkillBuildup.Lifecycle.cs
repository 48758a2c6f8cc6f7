/*
 * Sets up, runs and tears down the skill buildup screen. PreLoad queues the asset bundles and
 * registers one display callback for each panel state. Load creates the footers, popups, icon
 * panels and equipment detail scene, then sets the state to SETUP. SetupObjectProc routes each
 * loaded asset by its GameObject name, and Setup keeps returning early until every part reports
 * loaded or failed; it then either closes the screen or enters SKILL_BUILDUP_SELECT_EQUIP. After
 * that, UpdateProc drives scene exit and the popup states, Refresh_UI switches panels from
 * m_state, and RemoveProc releases everything and resets the counters and state for the next
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class euiSkillBuildup : euiBaseCommon
{
    /// <summary>
    /// Treats a null FixSelectMaterials as zero selected materials, so callers need no null check.
    /// </summary>
    private int GetSelectMatCount()
    {
        return FixSelectMaterials == null ? 0 : FixSelectMaterials.Count;
    }

    private bool IsSelectMaterial()
    {
        return GetSelectMatCount() > 0;
    }

    /// <summary>
    /// Clears the multi-select list, not FixSelectMaterials itself. m_multiSelectInfo is only
    /// created in Setup, so this must run after Setup has completed.
    /// </summary>
    private void FixSelectMaterialsClear()
    {
        m_multiSelectInfo.ClearInfoList();
    }

    /// <summary>
    /// Reports true while either tracked coroutine handle is set. RemoveProc stops both coroutines
    /// and nulls the handles, which makes this false again after teardown.
    /// </summary>
    private bool IsPlayCoroutine()
    {
        return (coroutineChangeScene != null)
            || (coroutineSetSkill2 != null)
            ;
    }

    protected override void PreLoad()
    {
        // The bundle, sprite and icon entries below are queued at priority 40. Load later raises
        // individual parts to priority 10.
        ChangePreloadPriority();

        for (int i = 0; i < AB_LIST.Length; i++)
        {
            Resources.EntryLoadObject(AB_LIST[i], 40);
        }

        for (int i = 0; i < AB_SPRITE_LIST.Length; i++)
        {
            Resources.EntryLoadSprite(AB_SPRITE_LIST[i], 40);
        }

        Resources.EntryLoadIcon(null, 40);

        // Each array slot is indexed by a panel state. Refresh_UI walks the slots from
        // SKILL_BUILDUP_SELECT_EQUIP to SKILL_BUILDUP_SELECT_SET_EQUIP and calls each registered
        // callback with whether that state is current, so a new panel state needs a slot here.
        setDispCBList[(int)STATE.SKILL_BUILDUP_SELECT_EQUIP] = new setDispCB(DispEquipSelect);
        setDispCBList[(int)STATE.SKILL_BUILDUP_SELECT_SKILL] = new setDispCB(DispSkillSelect);
        setDispCBList[(int)STATE.SKILL_BUILDUP_CONFIRM] = new setDispCB(DispConfirm);
        setDispCBList[(int)STATE.SKILL_BUILDUP_SELECT_MAT_SKILL] = new setDispCB(DispMatSelect);
        setDispCBList[(int)STATE.SKILL_BUILDUP_SELECT_SET_EQUIP] = new setDispCB(DispSetEquipSelect);
    }

    protected override void Load()
    {
        BaseMng.ChangeUISceneState(BaseMng.UI_SCENE_STATE.SKILL_MENU_BUILDUP);

        ChangeLoadPriority();

        // m_skillSlotNum is the next free index for SetupObjectProc_SlotBtn. m_loadObjectCount
        // decides which handler gets each "Alchemy_Skill_list_UI" copy in SetupObjectProc. Both
        // must start at zero before the bundle objects below begin loading.
        m_skillSlotNum = 0;

        m_loadObjectCount = 0;

        for (int i = 0; i < AB_LIST.Length; i++)
        {
            StartCoroutine(EntryObject(new BaseObject(), AB_LIST[i], false));
        }

        for (int i = 0; i < AB_SPRITE_LIST.Length; i++)
        {
            Instances.EntryLoadSprite(AB_SPRITE_LIST[i], 10);
        }

        // Each footer is created only when its field is null. RemoveProc nulls footers 1 to 4
        // after unloading them, so re-entering the screen builds those again.
        if (m_listFooter1UI == null)
        {
            m_listFooter1UI = AddLayout<euiItemListFotter>(m_transform);
            m_listFooter1UI.FooterPrefabName = "Alchemy_Footer9_UI";
            m_listFooter1UI.m_cbBack = OnTouchBack;
            m_listFooter1UI.Load();
            m_listFooter1UI.ChangeLoadPriority(10);
        }

        if (m_listFooter2UI == null)
        {
            // Only this footer's decision goes to OnTouchBuildup. DispConfirm shows it, so it acts
            // as the confirm-state footer.
            m_listFooter2UI = AddLayout<euiItemListFotter>(m_transform);
            m_listFooter2UI.FooterPrefabName = "Alchemy_Footer9_UI";
            m_listFooter2UI.m_cbDecision = OnTouchBuildup;
            m_listFooter2UI.m_cbBack = OnTouchBack;
            m_listFooter2UI.Load();
            m_listFooter2UI.ChangeLoadPriority(10);
        }

        if (m_listFooter3UI == null)
        {
            // Material-selection footer, shown by DispMatSelect. Its select info is capped at
            // SelectMaxSkill, the same count as the m_SelectMatSkillPanels array filled below.
            m_listFooter3UI = AddLayout<euiItemListFotter>(m_transform);
            m_listFooter3UI.FooterPrefabName = "Alchemy_Footer9_UI";
            m_listFooter3UI.m_cbBack = OnTouchBack;
            m_listFooter3UI.m_cbDecision = OnTouchSelectFix;
            m_listFooter3UI.InitSelectInfo(SelectMaxSkill);
            m_listFooter3UI.Load();
            m_listFooter3UI.ChangeLoadPriority(10);
        }

        if (m_listFooter4UI == null)
        {
            // Shown by DispSkillSelect. Its decision button goes to OnTouchMoveSceneBuildup.
            m_listFooter4UI = AddLayout<euiItemListFotter>(m_transform);
            m_listFooter4UI.FooterPrefabName = "Alchemy_Footer9_UI";
            m_listFooter4UI.m_cbDecision = OnTouchMoveSceneBuildup;
            m_listFooter4UI.m_cbBack = OnTouchBack;
            m_listFooter4UI.Load();
            m_listFooter4UI.ChangeLoadPriority(10);
        }

        if (m_listFooter5UI == null)
        {
            // Used by DispSetEquipSelect. Its decision callback is explicitly null, so only the
            // back callback is wired.
            m_listFooter5UI = AddLayout<euiItemListFotter>(m_transform);
            m_listFooter5UI.FooterPrefabName = "Alchemy_Footer9_UI";
            m_listFooter5UI.m_cbDecision = null;
            m_listFooter5UI.m_cbBack = OnTouchBack;
            m_listFooter5UI.Load();
            m_listFooter5UI.ChangeLoadPriority(10);
        }

        if (m_eui_gold_fail == null)
        {
            // Both popups are added at renderQueue + 200, so they draw above this scene. UIDisp
            // lifts the scatter effect further, to + 500.
            m_eui_gold_fail = nguiMng.instance.AddScene<euiBaseGoldFail>(renderQueue + 200);
            m_eui_gold_fail.m_prefabName = AB_GOLD_FAIL;
            m_eui_gold_fail.StartScene();
        }

        if (m_eui_popup_skill_btn == null)
        {
            // DispObject is called immediately. The setuped callback SetupObjectProc_PopupBtnCB
            // then wires the buttons and hides the popup again with DispOff.
            m_eui_popup_skill_btn = nguiMng.instance.AddScene<euiBasePopupSelectBtn>(renderQueue + 200);
            m_eui_popup_skill_btn.m_prefabName = AB_ALCHEMY_SET_UP_POPUP;
            m_eui_popup_skill_btn.SetSetupedCB(SetupObjectProc_PopupBtnCB);
            m_eui_popup_skill_btn.StartScene();
            m_eui_popup_skill_btn.DispObject(null, null);
        }
        if (m_eui_popup_skill_btn2 == null)
        {
            // Same setup as the first popup, but its setuped callback,
            // SetupObjectProc_PopupBtnCB2, wires this instance.
            m_eui_popup_skill_btn2 = nguiMng.instance.AddScene<euiBasePopupSelectBtn>(renderQueue + 200);
            m_eui_popup_skill_btn2.m_prefabName = AB_ALCHEMY_SET_UP_POPUP;
            m_eui_popup_skill_btn2.SetSetupedCB(SetupObjectProc_PopupBtnCB2);
            m_eui_popup_skill_btn2.StartScene();
            m_eui_popup_skill_btn2.DispObject(null, null);
        }

        m_buildupSkillInfo = new buildupSkillInfo();

        m_equipTabList = new euiBuildupUtil.EquipTabList();
        m_setEquipTabList = new euiBuildupUtil.EquipTabList();

        m_SelectEquipPanel = Instances.EntryLoadIcon(null, 40);
        m_SelectEquipPanel.ChangeLoadPriority(10);

        m_SelectSkillPanel = AddLayout<euiIconItem>(null);
        m_SelectSkillPanel.useSkillPanel = true;
        m_SelectSkillPanel.Load();
        m_SelectSkillPanel.ChangeLoadPriority(10);

        // Creates one skill icon panel per equipment skill slot, up to
        // GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX. Setup waits on every entry of m_EquipSlotSkills
        // before it continues.
        for (int i = 0; i < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; i++)
        {
            euiIconItem equipSlotSkillPanel = AddLayout<euiIconItem>(null);
            equipSlotSkillPanel.useSkillPanel = true;
            equipSlotSkillPanel.Load();
            equipSlotSkillPanel.ChangeLoadPriority(10);
            m_EquipSlotSkills.Add(equipSlotSkillPanel);
        }

        for (int i = 0; i < SelectMaxSkill; i++)
        {
            euiIconItem SelectMatSkillPanel = AddLayout<euiIconItem>(null);
            SelectMatSkillPanel.useSkillPanel = true;
            SelectMatSkillPanel.Load();
            SelectMatSkillPanel.ChangeLoadPriority(10);

            m_SelectMatSkillPanels[i] = SelectMatSkillPanel;
        }

        // Unlike the other skill panels, this one also sets useDetailModeSkill. DispSetEquipSelect
        // shows it.
        m_SelectSetSkillPanel = AddLayout<euiIconItem>(null);
        m_SelectSetSkillPanel.useSkillPanel = true;
        m_SelectSetSkillPanel.useDetailModeSkill = true;
        m_SelectSetSkillPanel.Load();
        m_SelectSetSkillPanel.ChangeLoadPriority(10);

        // 装着一覧
        m_equipDetail = nguiMng.instance.AddScene<euiEquipDetail>(renderQueue);
        m_equipDetail.m_isDetailMode = false;
        m_equipDetail.m_skillBtnCB = OnTouchSkill;
        m_equipDetail.m_winSizeCB = cbEquipDetailWinSize;
        m_equipDetail.StartScene();

        // The equipment detail scene is placed 25 units up and keeps the base renderQueue, so it
        // draws under the popups.
        SetPosY(m_equipDetail.gameObject, 25f);

        State = BASE_UI_STATE.SETUP;
    }

    /// <summary>
    /// Teardown mirrors Load. The popups and the gold-fail scene are ended with EndScene, and
    /// layout parts are released with Unload.
    /// </summary>
    protected override void RemoveProc()
    {
        nguiMng.instance.EndScene<euiEquipmentBreakPopup>();

        // Resetting these fields here means the next entry starts with no pending exit and in the
        // equipment selection state.
        isEndScene = false;
        m_state = STATE.SKILL_BUILDUP_SELECT_EQUIP;

        if (m_equipTabList != null)
        {
            m_equipTabList.Unload();
        }

        if (m_setEquipTabList != null)
        {
            m_setEquipTabList.Unload();
        }

        if (m_iconListSkill != null)
        {
            foreach (euiSkillIconList iconList in m_iconListSkill)
            {
                iconList.EndScene();
            }
            m_iconListSkill.Clear();
        }

        if (m_listFooter1UI != null)
        {
            m_listFooter1UI.Unload();
            m_listFooter1UI = null;
        }

        if (m_listFooter2UI != null)
        {
            m_listFooter2UI.Unload();
            m_listFooter2UI = null;
        }

        if (m_listFooter3UI != null)
        {
            m_listFooter3UI.Unload();
            m_listFooter3UI = null;
        }

        if (m_listFooter4UI != null)
        {
            m_listFooter4UI.Unload();
            m_listFooter4UI = null;
        }

        if (m_SelectEquipPanel != null)
        {
            m_SelectEquipPanel.Unload();
            m_SelectEquipPanel = null;
        }

        if (m_SelectSkillPanel != null)
        {
            m_SelectSkillPanel.Unload();
            m_SelectSkillPanel = null;
        }

        if (m_SelectSetSkillPanel != null)
        {
            m_SelectSetSkillPanel.Unload();
            m_SelectSetSkillPanel = null;
        }

        if (m_SelectEquipmentPanel != null)
        {
            m_SelectEquipmentPanel.Unload();
            m_SelectEquipmentPanel = null;
        }
        if (m_ui_Lvup != null)
        {
            m_ui_Lvup.Unload();
            m_ui_Lvup = null;
        }

        if (m_eui_gold_fail != null)
        {
            m_eui_gold_fail.EndScene();
            m_eui_gold_fail = null;
        }

        if (m_eui_popup_skill_btn != null)
        {
            m_eui_popup_skill_btn.EndScene();
            m_eui_popup_skill_btn = null;
        }
        if (m_eui_popup_skill_btn2 != null)
        {
            m_eui_popup_skill_btn2.EndScene();
            m_eui_popup_skill_btn2 = null;
        }

        if (m_buildupSkillInfo != null)
        {
            m_buildupSkillInfo.Remove();
            m_buildupSkillInfo = null;
        }

        if (m_go_SkillSlot != null)
        {
            Destroy(m_go_SkillSlot);
            m_go_SkillSlot = null;
        }

        // Sets isMoveUnlock back to true on the target object's animator controller, when one is
        // found.
        if (targetPlantObject != null)
        {
            BaseAnimatorController bac = targetPlantObject.Instance.gameObject.GetComponent<BaseAnimatorController>();
            if (bac != null)
            {
                bac.isMoveUnlock = true;
            }
        }

        UnloadObject(ref m_Result);
        UnloadObject(ref m_Resultef);

        if (m_equipDetail != null)
        {
            m_equipDetail.EndScene();
            m_equipDetail = null;
        }

        // Stopping and nulling both coroutine handles makes IsPlayCoroutine return false after
        // removal.
        if (coroutineSetSkill2 != null)
        {
            StopCoroutine(coroutineSetSkill2);
            coroutineSetSkill2 = null;
        }

        if (coroutineChangeScene != null)
        {
            StopCoroutine(coroutineChangeScene);
            coroutineChangeScene = null;
        }

        if (m_EquipSlotSkills != null)
        {
            foreach (euiIconItem iconitem in m_EquipSlotSkills)
            {
                if (iconitem != null) iconitem.Unload();
            }
            m_EquipSlotSkills.Clear();
        }

        // Frees the material skill panels by index but keeps the array, so Load can refill the
        // same slots.
        for (int i = 0; i < SelectMaxSkill; i++)
        {
            euiIconItem MatSkillPanel = m_SelectMatSkillPanels[i];
            if (MatSkillPanel != null)
            {
                MatSkillPanel.Unload();
                m_SelectMatSkillPanels[i] = null;
            }
        }

        m_go_UI = null;
        m_go_List = null;
        m_go_Confirm = null;

        m_skillSlotNum = 0;
        Instances.Unload();
    }

    protected override void UpdateProc()
    {
        // If isEndScene is set, the exit branch runs once per request. It clears the flag, starts
        // the close, and leaves reopening the menu to the close-finish callback set below.
        Play = true;

        if (isEndScene)
        {
            // 廃棄
            m_cbUICloseFinish = delegate ()
            {
                // メニューに戻る
                euiBaseMenu scene = nguiMng.instance.StartMissingScene<euiBaseMenu>();
                // The menu scene is configured only if StartMissingScene returned one.
                if (scene != null)
                {
                    scene.SetAnim(false);
                    scene.UIOpenStart(false);
                }
            };

            isEndScene = false;
            UICloseStart(false);
            finishChangeSceneState = true;
        }

        // Popup handling is skipped while IsExecSkillSet2 reports true. Only states after
        // SKILL_BUILDUP_SELECT_SET_EQUIP, up to and including SKILL_BUILDUP_POPUP_COMP, go through
        // m_buildupSkillInfo, and isOpen is true only for SKILL_BUILDUP_POPUP_COMP itself.
        if (changePopupState && !IsExecSkillSet2())
        {
            bool isOpen = (m_state == STATE.SKILL_BUILDUP_POPUP_COMP);
            if ((m_state > STATE.SKILL_BUILDUP_SELECT_SET_EQUIP)
                && (m_state <= STATE.SKILL_BUILDUP_POPUP_COMP)
            )
            {
                m_buildupSkillInfo.PopupUIOpen(isOpen, SetupPopupUI, OnTouchPopupChangeEquip, OnTouchPopupSelectMaterial, OnTouchPopupReturnBase, OnTouchBack, OnTouchBuildupPopup, OnTouchBuildupPopup2);
            }
        }
    }

    /// <summary>
    /// アクティブにするものをアクティブに、非アクティブにするものを非アクティブにしてDispを呼ぶ
    /// </summary>
    protected override void Setup()
    {
        // リソースの取得に失敗しているか
        bool isError = false;
        // 失敗を含めて全てのリソースを取得し終わっているか
        if (!IsCompleteSetupObject(out isError) && !isError)
        {
            // Nothing has finished or failed yet, so Setup returns with State still SETUP.
            return;
        }
        // 成功した場合はセカンダリDownloadが終わっていない場合は次へいかない
        if (!isError)
        {
            // If every bundle loaded without error, Setup also waits for Instances to finish.
            // After a bundle error this wait is skipped so the screen can close.
            if (!Instances.IsLoadCompleted())
            {
                return;
            }
        }

        // Each part below follows the same rule. A failed part only marks isError; a part that is
        // still loading returns early and leaves State at SETUP; a loaded part is hidden. Parts
        // hidden before an early return are hidden again on the next pass.
        if (m_listFooter1UI != null)
        {
            if (m_listFooter1UI.isError) {
                isError = true;
            }
            else {
                if (!m_listFooter1UI.isLoaded) {
                    return;
                }
                m_listFooter1UI.gameObject.SetActive(false);
            }
        }
        if (m_listFooter2UI != null)
        {
            if (m_listFooter2UI.isError) {
                isError = true;
            }
            else {
                if (!m_listFooter2UI.isLoaded) {
                    return;
                }
                m_listFooter2UI.gameObject.SetActive(false);
            }
        }
        if (m_listFooter3UI != null)
        {
            if (m_listFooter3UI.isError) {
                isError = true;
            }
            else {
                if (!m_listFooter3UI.isLoaded) {
                    return;
                }
                m_listFooter3UI.gameObject.SetActive(false);
            }
        }
        if (m_listFooter4UI != null)
        {
            if (m_listFooter4UI.isError) {
                isError = true;
            }
            else {
                if (!m_listFooter4UI.isLoaded) {
                    return;
                }
                m_listFooter4UI.gameObject.SetActive(false);
            }
        }
        if (m_listFooter5UI != null)
        {
            if (m_listFooter5UI.isError) {
                isError = true;
            }
            else {
                if (!m_listFooter5UI.isLoaded) {
                    return;
                }
                m_listFooter5UI.gameObject.SetActive(false);
            }
        }

        // m_EquipSlotSkills and m_SelectMatSkillPanels are iterated without null checks, so Load
        // must have filled every entry.
        foreach (euiIconItem iconitem in m_EquipSlotSkills)
        {
            if (iconitem.isError) {
                isError = true;
            }
            else {
                if (!iconitem.isEnable) {
                    return;
                }
                iconitem.gameObject.SetActive(false);
            }
        }
        foreach (euiIconItem iconitem in m_SelectMatSkillPanels)
        {
            if (iconitem.isError) {
                isError = true;
            }
            else {
                if (!iconitem.isEnable) {
                    return;
                }
                iconitem.gameObject.SetActive(false);
            }
        }

        if (m_SelectEquipPanel != null)
        {
            if (m_SelectEquipPanel.isError) {
                isError = true;
            }
            else {
                if (!m_SelectEquipPanel.isEnable) {
                    return;
                }
                m_SelectEquipPanel.gameObject.SetActive(false);
            }
        }
        if (m_SelectSkillPanel != null)
        {
            if (m_SelectSkillPanel.isError) {
                isError = true;
            }
            else {
                if (!m_SelectSkillPanel.isEnable) {
                    return;
                }
                m_SelectSkillPanel.gameObject.SetActive(false);
            }
        }
        if (m_SelectSetSkillPanel != null)
        {
            if (m_SelectSetSkillPanel.isError) {
                isError = true;
            }
            else {
                if (!m_SelectSetSkillPanel.isEnable) {
                    return;
                }
                m_SelectSetSkillPanel.gameObject.SetActive(false);
            }
        }

        // 取得に失敗していたら
        if (isError) {
            State = BASE_UI_STATE.UPDATE;
            UICloseStart(false);
            return;
        }

        // The multi-select list is first created here, which is why FixSelectMaterialsClear
        // depends on Setup having run.
        m_multiSelectInfo = new euiBuildupUtil.MultiSelectInfo<infoSkillOrb>();
        m_pointFadeControler = uiUtil.AddComponent<euiLadelFadeAnimControler>(transform);
        uiUtil.SetActive(m_go_UI, true);

        SetupButtonEvent();

        // Enters the first panel state before UIDisp runs and before State becomes UPDATE.
        ChangeState(STATE.SKILL_BUILDUP_SELECT_EQUIP);

        SetTransActive("weaponOfs", false);

        SetTransSprite("titleIcon", "pro_signboard05");

		UIDisp ();

        State = BASE_UI_STATE.UPDATE;

        //親UIのenable=falseにするとmonoBehaviorのUpdateも止まってしまうので常時有効にしておく。
        nguiMng.instance.StartMissingScene<euiSkillBuildupPopup>();
    }

    /// <summary>
    /// Stores the ring object and hides it straight away. The combine handler below does the same
    /// for its object.
    /// </summary>
    private void SetupObjectProc_ItemRing(BaseObject base_obj) {
        m_go_ItemRing = base_obj.m_go;
        uiUtil.SetActive(m_go_ItemRing, false);
    }

    private void SetupObjectProc_Combine(BaseObject base_obj) {
        m_go_Combine = base_obj.m_go;
        uiUtil.SetActive(m_go_Combine, false);
    }

    /// <summary>
    /// 情報を再取得します。
    /// </summary>
    public override void Refresh()
    {
        // RefreshObjct runs before Refresh_UI, so the panel callbacks act on refreshed data.
        RefreshObjct();
        Refresh_UI();
    }

	/// <summary>
	/// UI開始処理
	/// </summary>
	public void UIDisp()
	{
		euiScatterEffect scatterEffect = nguiMng.instance.GetScene<euiScatterEffect>();
		if( scatterEffect != null )
		{
			// Places the scatter effect 500 above this scene, which also puts it above the popups
			// at + 200. UIDispOff restores the effect's default queue.
			scatterEffect.renderQueue = renderQueue + 500;
		}

        // The gem shop is disabled while this screen is shown. UIDispOff turns it back on.
        Earth.TopUI.Status.canOpenGemShop = false;
    }

	/// <summary>
	/// UI終了処理
	/// </summary>
	public override void UIDispOff()
	{
		euiScatterEffect scatterEffect = nguiMng.instance.GetScene<euiScatterEffect>();

        // Also calls DispLeft on the top UI status before re-enabling the gem shop.
        Earth.TopUI.Status.DispLeft();
        Earth.TopUI.Status.canOpenGemShop = true;
        if ( scatterEffect != null )
		{
			scatterEffect.renderQueue = euiSceneRenderQueue.GetDefault<euiScatterEffect>();
		}
	}

    /// <summary>
    /// 表示情報の再抽出
    /// </summary>
    private void Refresh_UI()
    {
        // States above SKILL_BUILDUP_SELECT_SET_EQUIP are popup states shown through
        // m_buildupSkillInfo, not panels; they are left untouched here.
        if (m_state > STATE.SKILL_BUILDUP_SELECT_SET_EQUIP)
        {
            // ポップアップ
            return;
        }

        // Every panel callback runs with true only for the current state and false for the rest,
        // so the panel that was shown before gets hidden in the same pass. This relies on the
        // panel states being contiguous from SKILL_BUILDUP_SELECT_EQUIP to
        // SKILL_BUILDUP_SELECT_SET_EQUIP.
        for (STATE state = STATE.SKILL_BUILDUP_SELECT_EQUIP; state <= STATE.SKILL_BUILDUP_SELECT_SET_EQUIP; state++)
        {
            // State indices with no registered callback are skipped. Only the five panel states
            // get callbacks in PreLoad.
            if (setDispCBList[(int)state] != null)
            {
                setDispCBList[(int)state](m_state == state);
            }
        }
    }

    /// <summary>
    /// BaseObject毎のセットアップの処理を記載します。
    /// </summary>
    /// <param name="base_obj">Base object.</param>
    public override void SetupObjectProc(BaseObject base_obj)
    {
        // セットアップ終わってたら処理しない
        if (base_obj.m_setup) {
            return;
        }

        // Caches the object's transforms into m_cacheTransformList before the name-specific
        // handler runs.
        CacheTransform(base_obj.m_go, m_cacheTransformList);

        // Dispatch uses the instantiated GameObject's name. Objects whose name matches no case are
        // still marked as set up below.
        switch (base_obj.m_go.name)
        {
        case AB_ALCHEMY_UI:
            SetupObjectProc_UI(base_obj);
            break;

        // Load instantiates this list bundle more than once. The first copy to arrive becomes the
        // main list and every later copy becomes the skill tab list; for example, with two copies,
        // count 0 goes to SetupObjectProc_ListUI, count 1 goes to SetupObjectProc_ListUISkillTab,
        // and the count ends at 2.
        case "Alchemy_Skill_list_UI":
            if (m_loadObjectCount == 0) {
                SetupObjectProc_ListUI(base_obj);
            }
            else {
                SetupObjectProc_ListUISkillTab(base_obj);
            }
            ++m_loadObjectCount;
            break;

        case AB_ALCHEMY_CONFIRM:
            SetupObjectProc_Confirm(base_obj);
            break;

        case AB_GOLD_FAIL:
            SetupObjectProc_GoldFail(base_obj);
            break;

        case AB_BUTTON_CLEAR:
            SetupObjectProc_ButtonClear(base_obj);
            break;

        case AB_ALCHEMY_SELECT_LABEL:
            SetupObjectProc_SelectLabel(base_obj);
            break;

        case AB_ALCHEMY_WARNING_SLOT_LABEL:
            SetupObjectProc_WarningLabel(base_obj);
            break;

        case AB_ALCHEMY_ITEM_RING:
            SetupObjectProc_ItemRing(base_obj);
            break;

        case AB_ALCHEMY_COMBINE:
            SetupObjectProc_Combine(base_obj);
            break;
        }

        // Marking the object as set up makes a repeat call for the same object return at the top.
        base_obj.m_setup = true;
    }

    private void SetupObjectProc_UI(BaseObject base_obj)
    {
        GameObject go;

        m_go_UI = go = base_obj.m_go;

        // Sizes the window from the top UI height plus LIST_END_OFS_Y, then pins the object at y =
        // 0.
        SetWindowSize(m_go_UI.transform, HIERARCKY_WIN, HIERARCKY_IN_WIN, 0, GetTopUIHeight() + LIST_END_OFS_Y);
        SetPosY(go, 0);
    }

    /// <summary>
    /// listNo selects FOOTER1_Y, FOOTER2_Y or FOOTER3_Y by index; the default of 1 picks FOOTER2_Y.
    /// Any listNo of 3 or more leaves the position unchanged. The chosen y is bottom-aligned before
    /// it is applied, and the incoming x and z are dropped.
    /// </summary>
    private void SetFotterUIPosY( Transform footer_object , int listNo = 1 ) {
        Vector3 pos = footer_object.localPosition;

        float[] listY = {
            FOOTER1_Y ,
            FOOTER2_Y ,
            FOOTER3_Y ,
        };

        if( listY.Length <= listNo ) {
            return;
        }

        pos = GetAligmentPosition( new Vector3( 0.0f , listY[ listNo ] , 0.0f ) , RESOLUTION_ALIGN.BOTTOM );

        footer_object.localPosition = pos;
    }

    /// <summary>
    /// The name only gates the call: a null or empty name does nothing. Any other name places the
    /// footer at the top UI height, bottom-aligned.
    /// </summary>
    private void SetFotterUIPosY( Transform footer_object , string footer_name ) {
        if( string.IsNullOrEmpty( footer_name ) ) {
            return;
        }

        Vector3 pos = Vector3.zero;
        pos.y = GetTopUIHeight();
        pos = GetAligmentPosition( pos , RESOLUTION_ALIGN.BOTTOM );
        footer_object.localPosition = pos;
    }

    private void SetupObjectProc_ListUI( BaseObject base_obj ) {
        GameObject go;
        Vector3 top;
        Vector3 bottom;

        // The inner window starts at the bottom y from GetListTopPosition, with height equal to
        // the top UI height plus 80. The tab window starts at 120 and uses the top UI height plus
        // LIST_END_OFS_Y_IN_TAB.
        GetListTopPosition( out top , out bottom );
        float height = GetTopUIHeight();
        height += 80f;
        SetWindowSize(base_obj.transform, null, HIERARCKY_IN_WIN, bottom.y, height);
        SetWindowSize(base_obj.transform, null, HIERARCKY_IN_WIN_TAB, 120f, GetTopUIHeight() + LIST_END_OFS_Y_IN_TAB);

        m_go_List = go = base_obj.m_go;

        SetPosY(go, -90);
    }

    private void SetupObjectProc_ListUISkillTab( BaseObject base_obj ) {
        m_go_ListSkill = base_obj.m_go;
        // Hides all four disabled-state backgrounds of the skill tab list when it is set up.
        SetTransActive("listBgSkill_Disable1", false);
        SetTransActive("listBgSkill_Disable2", false);
        SetTransActive("listBgSkill_Disable3", false);
        SetTransActive("listBgSkill_Disable4", false);

    }

    private void SetupObjectProc_Confirm( BaseObject base_obj )
    {
        GameObject go;

        m_go_Confirm = go = base_obj.m_go;

        // Uses the fourth entry of UI_OFS_Y_LIST as the confirm panel's y offset.
        SetPosY(go, UI_OFS_Y_LIST[3]);

        Transform go_label_none = m_go_Confirm.transform.FindChild("Weapon_Train_Offset/None_Label");
        Transform go_label_parent = m_go_Confirm.transform.FindChild("Weapon_Train_Offset/Material_Obj/Empty_Box");

        // The label is moved only when both transforms exist. It is re-parented under Empty_Box,
        // set 22 units up, and given the SYS_SKILL_BLD_UP_ERROR4 message.
        if( go_label_none != null && go_label_parent != null )
        {
            // 親子付け替え
            uiUtil.SetParent( go_label_none , go_label_parent );
            // 座標移動
            go_label_none.localPosition = new Vector3( 0 , 22f , 0 );
            // 文字列変更
            uiUtil.SetLabelMsg( go_label_none , "SYS_SKILL_BLD_UP_ERROR4" );
        }
    }

    private void SetupObjectProc_SlotBtn(BaseObject base_obj)
    {
        GameObject go;

        m_go_SlotBtn[m_skillSlotNum] = go = base_obj.m_go;

        Transform btnTrans = go.transform;

        Vector3 btnPos = btnTrans.localPosition;

        // Lays out the slot buttons in rows of three. For example, slot 4 is column 4 % 3 = 1 and
        // row 4 / 3 = 1, so it goes at START_X + OFS_X and START_Y - OFS_Y.
        btnPos.x = UI_SELECT_SLOT_BTN_START_X + (UI_SELECT_SLOT_BTN_OFS_X * (m_skillSlotNum % 3));
        btnPos.y = UI_SELECT_SLOT_BTN_START_Y - (UI_SELECT_SLOT_BTN_OFS_Y * (m_skillSlotNum / 3));

        btnTrans.localPosition = btnPos;
        btnTrans.localScale = Vector3.one;

        SetTransActive("confirmBtnMainSkill", false);
        SetTransActive("confirmBtnSlotRank", false);
        SetTransActive("confirmBtnMoneyOfs", false);
        SetTransActive("confirmBtnSkill", false);

        // Advances the slot index only after the button is stored, so m_skillSlotNum ends equal to
        // the number of buttons set up.
        ++m_skillSlotNum;
    }

    private void SetupObjectProc_GoldFail( BaseObject base_obj )
    {
        GameObject go;

        m_go_GoldFail = go = base_obj.m_go;

        uiUtil.SetActive(go, false);
    }

    private void SetupObjectProc_ButtonClear(BaseObject base_obj)
    {
        m_go_ButtonClear = base_obj.m_go;
    }

    private void SetupObjectProc_SelectLabel(BaseObject base_obj)
    {
        m_go_SelectLabel = base_obj.m_go;
    }

    private void SetupObjectProc_WarningLabel(BaseObject base_obj)
    {
        m_go_WarningLabel = base_obj.m_go;

        // Sets the SYS_SKILL_BLD_UP_ERROR5 message on the child "Offset/Label" of the warning
        // label object.
        uiUtil.SetLabelMsg(m_go_WarningLabel.transform, "Offset/Label", "SYS_SKILL_BLD_UP_ERROR5");
    }

    private void SetupObjectProc_SetupPopup(BaseObject base_obj)
    {
    }

    public void SetupObjectProc_PopupBtnCB( euiBaseObject base_obj ) {
        // When the popup's base object exists, its close button gets OnTouckClose and is
        // registered as the back button, and the popup is scaled uniformly to uiUtil.screenScale.
        if( m_eui_popup_skill_btn.GetBaseObject() != null ) {
            euiButton.AddTouchEvent( m_eui_popup_skill_btn.GetBaseObject().cTransform , "Offset/Close_Button" , EarthUIButton.Trigger.OnClick , OnTouckClose );
            euiButton.SetBackButton( m_eui_popup_skill_btn.GetBaseObject().cTransform , "Offset/Close_Button" );

            m_eui_popup_skill_btn.transform.localScale = new Vector3( uiUtil.screenScale , uiUtil.screenScale , uiUtil.screenScale );
        }

        Transform WindowPanel = m_eui_popup_skill_btn.GetBaseObject().cTransform.FindChild( "Offset/Window" );
        // A collider on the popup window sends presses on it to OnFallThroughPressPopupBtn. The
        // popup is then hidden until it is needed.
        AddColliderButton( WindowPanel , OnFallThroughPressPopupBtn );

        m_eui_popup_skill_btn.DispOff();
    }

    public void SetupObjectProc_PopupBtnCB2( euiBaseObject base_obj ) {
        // Same wiring as SetupObjectProc_PopupBtnCB, applied to the second popup.
        if( m_eui_popup_skill_btn2.GetBaseObject() != null ) {
            euiButton.AddTouchEvent( m_eui_popup_skill_btn2.GetBaseObject().cTransform , "Offset/Close_Button" , EarthUIButton.Trigger.OnClick , OnTouckClose );
            euiButton.SetBackButton( m_eui_popup_skill_btn2.GetBaseObject().cTransform , "Offset/Close_Button" );

            m_eui_popup_skill_btn2.transform.localScale = new Vector3( uiUtil.screenScale , uiUtil.screenScale , uiUtil.screenScale );
        }

        Transform WindowPanel = m_eui_popup_skill_btn2.GetBaseObject().cTransform.FindChild( "Offset/Window" );
        AddColliderButton( WindowPanel , OnFallThroughPressPopupBtn );

        m_eui_popup_skill_btn2.DispOff();
    }

    /// equipment 一覧orスキル一覧
    /// <param name="disp">表示するならtrue</param>
    public void DispEquipSelect(bool disp)
    {
        // On hide, only the equipment tab list is closed. m_go_List is switched off by whichever
        // other panel is shown, because Refresh_UI calls every panel callback in the same pass.
        if (!disp) m_equipTabList.ListDispOff();

        SetFooterDisp(m_listFooter1UI, disp);
        if (disp) uiUtil.SetActive(m_go_List, true);
    }

    /// Skill 所持スキル一覧
    /// <param name="disp">表示するならtrue</param>
    public void DispSkillSelect(bool disp)
    {
        // Shows or hides the equipment detail scene. Hiding also closes the setup popup through
        // DispOffSetupPopup.
        if (disp) {
            m_equipDetail.Disp();
        }
        else {
            m_equipDetail.DispOff();
            DispOffSetupPopup();
        }

        if (disp) uiUtil.SetActive(m_go_List, false);
        SetFooterDisp(m_listFooter4UI, disp);
    }

    /// 確認
    /// <param name="disp">表示するならtrue</param>
    public void DispConfirm(bool disp)
    {
        // The confirm panel, its footer and the selected-skill icon are all switched together with
        // disp.
        uiUtil.SetActive(m_go_Confirm, disp);
        SetFooterDisp(m_listFooter2UI, disp);
        if (disp) uiUtil.SetActive(m_go_List, false);
        SetIconSkillDisp(m_SelectSkillPanel, disp);
    }

    /// MaterialSelect
    /// <param name="disp">表示するならtrue</param>
    public void DispMatSelect(bool disp)
    {
        // The list shows the current skill icon list's category, or SKILL_ACT_B when there is
        // none. When hidden, TRAINER_ALL is passed to DispSkillList instead.
        eSKILL_CATEGORY cate = eSKILL_CATEGORY.SKILL_ACT_B;
        if( m_iconListSkillNow != null ) {
            cate = m_iconListSkillNow.m_category;
        }
        DispSkillList( disp ? cate : eSKILL_CATEGORY.TRAINER_ALL );

        SetFooterDisp(m_listFooter3UI, disp);
        if (disp)
        {
            uiUtil.SetActive(m_go_List, false);
        }

        uiUtil.SetActive(m_go_ListSkill, disp);
        uiUtil.SetActive(m_go_SelectLabel, false);
        // The skill slot object is shown only while this panel is shown and m_isSkillSet is true.
        // The warning label is only ever hidden here, whenever that condition is false.
        uiUtil.SetActive(m_go_SkillSlot, disp && m_isSkillSet);

        if (!disp || !m_isSkillSet)
        {
            uiUtil.SetActive(m_go_WarningLabel, false);
        }
    }

    /// 装備選択（スキルセット用
    public void DispSetEquipSelect(bool disp)
    {
        // On hide, closes the set-equipment tab list, then toggles footer 5 and the set-skill icon
        // together with disp.
        if (!disp) m_setEquipTabList.ListDispOff();

        SetFooterDisp(m_listFooter5UI, disp);
        SetIconSkillDisp(m_SelectSetSkillPanel, disp);
    }
}
