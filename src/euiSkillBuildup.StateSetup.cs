/*
 * Builds the screens of the skill buildup flow: the equipment list, the skill slot view of the
 * chosen equipment, the material confirmation, and the material skill list, plus a helper that
 * places a single skill slot. Each setup method shows m_go_UI, sets the title for its scene mode,
 * parents one footer to m_offset and lays out objects for that same mode. The methods share the
 * selection state in m_SelectEquipmentUnique, m_SelectSkillUnique, FixSelectMaterials and
 * m_iconListSkillNow, and the mode flags m_isSkillMode and m_isSkillSet. The skill, confirm and
 * material screens each return early when the selection they need is null, so an equipment or
 * skill must be chosen before those steps are set up.
 */
using System;
using UnityEngine;

public partial class euiSkillBuildup : euiBaseCommon
{
    private void SetupSelectEquip()
    {
        uiUtil.SetActive(m_go_UI, true);
        Earth.TopUI.Status.DispOffLeft();
        euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.SKILL_LIST);
        euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.SKILL_LIST, m_go_List.transform);
        // The list draws at renderQueue + 100 so it sits above this scene, shares footer 1, and
        // reports touches through OnTouchEquip.
        m_equipTabList.SetupList(euiBuildupUtil.eSCENE_MODE.SKILL_LIST, m_go_List, m_listFooter1UI, renderQueue + 100, OnTouchEquip);
        uiUtil.SetParent(m_listFooter1UI.gameObject, m_offset);
        m_listFooter1UI.SetDispObject(false, false, false, true);
        euiBuildupUtil.SetupObjDisp(m_listFooter1UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.SKILL_LIST, false);
        m_listFooter1UI.UpdateSortLabel();
        UpdateBaseListDark();
        // The initial page is found from the current equipment selection, and also from the skill
        // selection in skill mode. It must run before the selection is cleared further down, or
        // the list would always open at its default page.
        m_equipTabList.SetupInitialPage(euiBuildupUtil.eSCENE_MODE.SKILL_LIST, m_SelectEquipmentUnique, m_isSkillMode ? m_SelectSkillUnique : null);
        uiUtil.SetActive(m_go_List.transform, "Offset/Common_Obj/Header_Obj", true);
        if (m_iconListSkillNow != null)
        {
            m_iconListSkillNow.ResetCursorSelect();
        }
        // Returning to the equipment list discards any fixed materials. The null check covers the
        // case where the collection was never created.
        if (FixSelectMaterials != null)
        {
            FixSelectMaterials.Clear();
        }
        m_SelectEquipmentUnique = null;
    }

    private void SetupSelectSkill()
    {
        // Without a chosen equipment there is nothing to show, so the screen is left as it was.
        if (m_SelectEquipmentUnique == null)
        {
            return;
        }
        // The same mode drives the title and the object layout below, so the two stay consistent.
        euiBuildupUtil.eSCENE_MODE sceneMode = m_isSkillMode ? euiBuildupUtil.eSCENE_MODE.SKILL_SLOT2 : euiBuildupUtil.eSCENE_MODE.SKILL_SLOT;

        euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, sceneMode);
        if (!m_isSkillMode)
        {
            //スキルモードで有ればキャンセルする事はないので、行わない事にした。
            ResetSelectSlot();
        }
        uiUtil.SetActive(m_go_UI, true);
        uiUtil.SetParent(m_listFooter4UI.gameObject, m_offset);
        m_listFooter4UI.SetDispObject(false, false, false, false);
        euiBuildupUtil.SetupObjDisp(m_listFooter4UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, sceneMode, false);
        m_listFooter4UI.UpdateSortLabel();
        ResetMatSelect();
        m_equipDetail.SetInfo(m_SelectEquipmentUnique);
        bool warning = false;
        bool isSetSubSkill = IsSetSubSkill();

        // Exec is enabled only once a skill is selected. Its warning flag is always false here.
        euiBuildupUtil.SetFooterButtonState(m_listFooter4UI.Trans, euiBuildupUtil.eBTN_TYPE.EXEC, m_SelectSkillUnique != null, warning);
        // Set is enabled when IsSetSubSkill is true. Its second flag is raised only outside skill
        // mode when IsSubSkillSlot is true.
        euiBuildupUtil.SetFooterButtonState(m_listFooter4UI.Trans, euiBuildupUtil.eBTN_TYPE.SET, isSetSubSkill, !m_isSkillMode && IsSubSkillSlot());

        // The remove button uses the same isSetSubSkill result as the Set button.
        SetupSkillRemoveBtn(m_listFooter4UI.Trans, isSetSubSkill);
    }

    /// <summary>
    /// With refresh set, the equipment and skill panels keep their current placement. Only the
    /// gauge, labels, material slots and cost are recomputed.
    /// </summary>
    private void SetupConfirm(bool refresh = false)
    {
        // The confirm screen needs a selected skill and returns without changes otherwise.
        if (m_SelectSkillUnique == null) { return; }

        uiUtil.SetActive(m_go_UI, true);
        // The empty frame appears only when no equipment is selected, so the skill is confirmed on
        // its own.
        uiUtil.SetActive(m_go_Confirm.transform, "Weapon_Train_Offset/Skill_Up_Offset/Empty_Flame01", (m_SelectEquipmentUnique == null));

        int totalMatsExp = 0;

        SetButtonEventEnableAll(true);

        euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.SKILL_CONF);

        euiBuildupUtil.SetupPositionMiddle(euiBuildupUtil.eSCENE_MODE.SKILL_CONF, m_go_Confirm.transform.FindChild("Weapon_Train_Offset/Material_Obj/Empty_Box"), m_go_Confirm.transform, -24f);

        // A copy of the skill before buildup is kept in m_BufBuildupBeforeSkill.
        CopySkillInfo(out m_BufBuildupBeforeSkill, ref m_SelectSkillUnique);
        if (!refresh)
        {
            if (m_SelectEquipPanel != null)
            {
                // The equipment panel moves into the confirm offset at (-190, -35) with touch
                // disabled, but only when it is enabled and equipment exists. Otherwise it is
                // hidden.
                if (m_SelectEquipPanel.isEnable && m_SelectEquipmentUnique != null)
                {
                    m_SelectEquipPanel.dispSetting.touchEnable = false;
                    m_SelectEquipPanel.UpdateIconPanel(m_SelectEquipmentUnique, false);
                    m_SelectEquipPanel.Disp();
                    m_SelectEquipPanel.transform.parent = GetTransform("confirmEquipPanelOfs");
                    m_SelectEquipPanel.transform.localPosition = new Vector3(-190f, -35f);
                    m_SelectEquipPanel.transform.localScale = new Vector3(1f,1f);
                }
                else
                {
                    m_SelectEquipPanel.DispOff();
                }
            }
            if (m_SelectSkillPanel != null)
            {
                // The skill panel sits beside the equipment at (-75, -35), scaled to 0.9, with
                // touch, face, level and detail display turned off.
                uiUtil.SetParent(m_SelectSkillPanel.transform, GetTransform("confirmEquipPanelOfs"));
                m_SelectSkillPanel.transform.localPosition = new Vector3(-75f, -35f);
                m_SelectSkillPanel.transform.localScale = new Vector3(0.9f, 0.9f);
                m_SelectSkillPanel.dispSetting.touchEnable = false;
                m_SelectSkillPanel.dispSetting.dispFace = false;
                m_SelectSkillPanel.dispSetting.dispLevel = false;
                m_SelectSkillPanel.dispSetting.detailMode = false;
                m_SelectSkillPanel.UpdateIconPanel(m_SelectSkillUnique, false);
            }
        }
        Transform expBar = GetTransform("confirmExpBar");
        // m_buildupParam is filled from the total exp of the fixed materials. Entries 0 and 1
        // supply the two levels shown in the labels and the exp range used for the required exp
        // below.
        CreateBuildupParam(ref m_buildupParam, m_SelectSkillUnique, CalcBuildupExpAll(m_SelectSkillUnique, FixSelectMaterials));
        if (expBar != null)
        {
            Transform expBarGauge1 = GetTransform("confirmExpBarGauge1");
            Transform expBarGauge2 = GetTransform("confirmExpBarGauge2");
            Transform expBarFrame = GetTransform("confirmExpBarFrame");
            Transform expBarBg = GetTransform("confirmExpBarBg");
            if ((expBarGauge1 != null) && (expBarGauge2 != null) && (expBarFrame != null) && (expBarBg != null))
            {
                // The gauge animator is created once and reused on later calls. It is only touched
                // when all four gauge parts exist.
                if (gaugeAnimConfirm == null)
                {
                    gaugeAnimConfirm = uiUtil.AddComponent<euiGaugeAnimator>(expBar, true);
                    gaugeAnimConfirm.Init(null, expBarGauge1.GetComponent<EarthUISprite>(), expBarFrame.GetComponent<EarthUISprite>(), expBarBg.GetComponent<EarthUISprite>(), null);
                    gaugeAnimConfirm.InitSubGauge(expBarGauge2.GetComponent<EarthUISprite>());
                }
                UpdateExpGauge(m_buildupParam, gaugeAnimConfirm, true);
            }
        }
        uiUtil.SetParent(m_listFooter2UI.gameObject, m_offset);
        m_listFooter2UI.SetDispObject(false, false, false, false);
        euiBuildupUtil.SetupObjDisp(m_listFooter2UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.SKILL_CONF, false);
        ResetupSelectMaterial();
        SetTransActive("confirmArrow", IsSelectMaterial());

        // No warning is raised in skill-set mode. Otherwise IsMatSkillWarning decides it, and the
        // result switches the label, the button text and the material buttons below.
        bool warning = (!m_isSkillSet && IsMatSkillWarning());

        Transform warningLabel = GetTransform("warningLabel");
        if (warningLabel != null)
        {
            uiUtil.SetActive(warningLabel, warning);
        }

        Transform matMultiSelectBtn = GetTransform("confirmMatMultiSelectBtn");
        if (matMultiSelectBtn != null && matMultiSelectBtn.childCount > 0)
        {
            if (warning)
            {
                uiUtil.SetLabelMsg(matMultiSelectBtn.GetChild(0), "SYS_SKILL_BUILDUP_CONF_BTN2");
            }
            else
            {
                uiUtil.SetLabelMsg(matMultiSelectBtn.GetChild(0), "SYS_SKILL_BUILDUP_CONF_BTN1");
            }
        }

        // AnimSkillMatNum is recounted on every call and ends as the number of slots whose panel
        // is enabled and holds a material orb.
        AnimSkillMatNum = 0;
        int i = 0;
        for (i = 0; i < SelectMaxSkill; i++)
        {
            // Slot names are 1-based: i = 0 addresses "confirmMat1" and "takeOffMat1".
            string slotSuffix = (i + 1).ToString();
            infoSkillOrb matOrb = m_multiSelectInfo.GetInfoSlot(i);
            var iconPanel = m_SelectMatSkillPanels[i];
            if (iconPanel != null && iconPanel.isEnable)
            {
                if (matOrb != null)
                {
                    Transform matSlot = GetTransform("confirmMat" + slotSuffix);
                    string id = string.Empty;
                    // Weapon orbs are identified by their trigger skill and other orbs by their
                    // passive skill. The id stays empty when neither is set.
                    if (matOrb.isWeapon && matOrb.mTriggerSkill != null)
                    {
                        id = matOrb.mTriggerSkill.id;
                    }
                    else if (matOrb.mPassiveSkill != null)
                    {
                        id = matOrb.mPassiveSkill.id;
                    }
                    // When the panel already shows this item id, it is only refreshed if the
                    // unique id or category changed, and it keeps its parent. Any other id gets a
                    // full setup into the slot at local origin.
                    if (iconPanel.GetItemId == id)
                    {
                        if (iconPanel.GetInfoSkill.uniqueId != matOrb.uniqueId ||
                            iconPanel.GetInfoSkill.uniqueCategory != matOrb.uniqueCategory)
                        {
                            iconPanel.UpdateIconPanel(matOrb, false);
                        }
                        if (!iconPanel.IsDisp())
                        {
                            iconPanel.Disp();
                        }
                    }
                    else
                    {
                        iconPanel.UpdateIconPanel(matOrb, false);
                        iconPanel.Disp();
                        iconPanel.transform.parent = matSlot;
                        iconPanel.transform.localPosition = Vector3.zero;
                        iconPanel.transform.localScale = Vector3.one;
                        iconPanel.dispSetting.dispPanelBack = true;
                        iconPanel.dispSetting.dispFavorite = true;
                        iconPanel.dispSetting.fadeAutoLock = true;
                    }
                    // Disabling the panel's collider keeps it from receiving touches in the
                    // confirm slot.
                    BoxCollider boxCollider = null;
                    if (iconPanel.m_panel != null)
                    {
                        boxCollider = iconPanel.m_panel.collider;
                    }
                    if (boxCollider != null)
                    {
                        boxCollider.enabled = false;
                    }
                    AnimSkillMatNum++;
                }
                else
                {
                    iconPanel.DispOff();
                }
            }
            // These buttons are updated for every slot, even when the icon panel is null or
            // disabled. Take-off is valid only when the slot holds a material.
            Transform takeOffBtn = GetTransform("takeOffMat" + slotSuffix);
            if (takeOffBtn != null)
            {
                SetButtonValid(takeOffBtn, euiButton.eType.Blue, matOrb != null, true);
            }
            Transform matSelectBtn = GetTransform("confirmMat" + slotSuffix);
            if (matSelectBtn != null)
            {
                // Material select buttons are made invalid while the warning is active.
                euiBuildupUtil.SetupMatSelectBtnValid(matSelectBtn, !warning);
            }
        }

        totalMatsExp = CalcBuildupExpAll(m_SelectSkillUnique, FixSelectMaterials);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", totalMatsExp);
        SetMsg("confirmBuildupPoint", "SYS_NUM_3");
        UpdateParamLabel(this, m_SelectSkillUnique, IsSelectMaterial(), "confirm", m_buildupParam[0].level, m_buildupParam[1].level);

        // The required exp is max_exp - min_exp - exp of entry 0, clamped at zero. For example,
        // max 500, min 200 and exp 100 give 200, while exp 350 gives -50, which becomes 0.
        int needExp = m_buildupParam[0].max_exp - m_buildupParam[0].min_exp - m_buildupParam[0].exp;
        if (needExp < 0)
        {
            needExp = 0;
        }
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", needExp);
        SetMsg("confirmReqExp", "SYS_NUM_3");

        // The gold label is priced with GetSelectMatCount. The decision button below is priced
        // with the current icon list's iconSelectCount, or 0 when there is no list.
        euiBuildupUtil.SetGoldLabel(m_listFooter2UI.Trans, GetCost(m_SelectSkillUnique, GetSelectMatCount()), euiBaseUtil.GetHaveMoney(), m_go_GoldFail, "SYS_FOOTER_INFO_0", false);
        int conNum = (m_iconListSkillNow != null) ? m_iconListSkillNow.iconSelectCount : 0;
        int cost = GetCost(m_SelectSkillUnique, conNum);
        bool enable = true;
        // Decision needs both affordable cost and at least one selected icon. A count of 0
        // disables it even when the gold suffices.
        if (cost > euiBaseUtil.GetHaveMoney())
        {
            enable = false;
        }
        if (conNum <= 0)
        {
            enable = false;
        }
        euiItemListFotter.SetBtnValid(m_listFooter2UI.m_btnDecision, euiButton.eType.Yellow, enable);
    }

    /// <summary>
    /// With isFrameOnly set, the icon lists are neither created nor reconfigured. Only the title,
    /// footer and page are refreshed.
    /// </summary>
    private void SetupSelectMatSkill(bool isFrameOnly = false)
    {
        // A selected skill is required, except in skill-set mode.
        if (m_SelectSkillUnique == null && m_isSkillSet == false)
        {
            return;
        }
        uiUtil.SetActive(m_go_UI, true);
        float scroll_height;//ｽｸﾛｰﾙ可能高さ
        float item_height;//ｱｲﾃﾑ高さ
        euiItemListFotter footer = m_listFooter3UI;
        if (footer == null)
        {
            return;
        }

        // Multi-select outside skill-set mode gives MAT_LIST, otherwise MAT_LIST_SINGLE. Skill-set
        // mode then overrides this with SET_LIST_SINGLE.
        euiBuildupUtil.eSCENE_MODE sceneMode = m_isMultiSelect && !m_isSkillSet ? euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST : euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST_SINGLE;
        if (m_isSkillSet)
        {
            sceneMode = euiBuildupUtil.eSCENE_MODE.SKILL_SET_LIST_SINGLE;
        }
        euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, sceneMode);
        uiUtil.SetLabelMsg(m_go_SelectLabel.transform, "Label", (m_isSkillSet) ? string.Empty : "SYS_BLD_UP_SUBTITILE_S");
        // The scroll and item heights computed here size every icon list below.
        euiBuildupUtil.SetupListSize(sceneMode, euiBuildupUtil.eLIST_TYPE.SKILL, out scroll_height, out item_height);
        euiBuildupUtil.SetupWinListSize(sceneMode, m_go_ListSkill.transform);
        if (m_iconListSkillNow != null)
        {
            UpdateSelectMaterialFooterData(m_iconListSkillNow.GetSelectInfoList());
            UpateSelectInfoLabel(m_iconListSkillNow);
        }
        if (isFrameOnly == false)
        {

            euiSkillIconList iconlist = m_iconListSkillNow;

            if (m_iconListSkill != null)
            {
                // Lists are created when fewer than five exist: one per category from WEAPON up
                // to, but not including, EPITHET. The first one created becomes the current list.
                if (m_iconListSkill.Count < 5)
                {
                    m_iconListSkillNow = null;

                    for (eSKILL_CATEGORY category = eSKILL_CATEGORY.WEAPON; category < eSKILL_CATEGORY.EPITHET; category++)
                    {

                        iconlist = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiSkillIconList>(renderQueue + 100);

                        m_iconListSkill.Add(iconlist);
                        if (m_iconListSkillNow == null)
                        {
                            m_iconListSkillNow = iconlist;
                        }

                        if (m_isSkillSet)
                        {
                            iconlist.SetSortScene(eSORTSCENE.SKILL_SET);
                            iconlist.m_cbSortPriority = cbSortSkillOrbSet;
                        }
                        else
                        {
                            iconlist.SetSortScene(eSORTSCENE.SKILL_BUILDUP_MAT);
                            iconlist.m_cbSortPriority = cbSortSkillOrbMaterial;

                        }

                        iconlist.m_category = category;
                        iconlist.SetListRectInfo(530f, scroll_height, item_height);
                        if (m_isSkillSet)
                        {
                            // In skill-set mode, only the list matching the selected slot's
                            // category gets that slot's rank as its limit. Every other list gets
                            // -1.
                            if (m_SelectEquipmentUnique.GetSkillSlotCategory(m_selectSkillSlotNo) == category)
                            {
                                iconlist.rankLimit = (sbyte)m_SelectEquipmentUnique.GetSkillSlotRank(m_selectSkillSlotNo);
                            }
                            else
                            {
                                iconlist.rankLimit = -1;
                            }
                            iconlist.dispSelectCount = 0;
                        }
                        else
                        {
                            // In material mode there is no rank limit, one selection count is
                            // shown and dark lock is on.
                            iconlist.rankLimit = -1;
                            iconlist.dispSelectCount = 1;
                            iconlist.isDarkLock = true;
                        }
                        iconlist.SetTouchEventInfo(OnTouchSelect);
                        iconlist.m_cbPointFadeAnimAlpha = m_pointFadeControler.GetAlpha;
                        // Each new list is started and then hidden right away. Which list is shown
                        // is decided by SetupInitialPageSkill afterwards.
                        iconlist.StartScene();
                        iconlist.DispOff();

                    }

                    SetTransPlayAnim("listBgSkillAnimator", "subtab1");
                }
                else
                {
                    // Existing lists are reconfigured for the current mode instead of being
                    // recreated, and their clip range is reset to the new heights.
                    for (int ci = 0; ci < m_iconListSkill.Count; ++ci)
                    {
                        iconlist = m_iconListSkill[ci];

                        if (m_isSkillSet)
                        {
                            if (iconlist.m_category == m_SelectEquipmentUnique.GetSkillSlotCategory(m_selectSkillSlotNo))
                            {
                                iconlist.rankLimit = (sbyte)m_SelectEquipmentUnique.GetSkillSlotRank(m_selectSkillSlotNo);
                            }
                            else
                            {
                                iconlist.rankLimit = -1;
                            }
                            iconlist.SetSortScene(eSORTSCENE.SKILL_SET);
                            iconlist.m_cbSortPriority = cbSortSkillOrbSet;
                            iconlist.dispSelectCount = 0;
                        }
                        else
                        {
                            iconlist.rankLimit = -1;
                            iconlist.SetSortScene(eSORTSCENE.SKILL_BUILDUP_MAT);
                            iconlist.m_cbSortPriority = cbSortSkillOrbMaterial;
                            iconlist.dispSelectCount = 1;
                        }
                        iconlist.ResettingClipRange(530f, scroll_height, item_height);
                    }
                }
            }
        }
        SetupInitialPageSkill();
        uiUtil.SetParent(footer.gameObject, m_offset);
        footer.SetDispObject(true, false, false, true);
        footer.m_cbSelectClear = OnTouchSelectClear;
        euiBuildupUtil.SetupObjDisp(footer.Trans, m_go_ButtonClear.transform, m_go_UI.transform, sceneMode, false);
        footer.UpdateSortLabel();

        // The gold-failure display is hidden in every mode except MAT_LIST.
        if (sceneMode != euiBuildupUtil.eSCENE_MODE.SKILL_MAT_LIST)
        {
            m_eui_gold_fail.DispOffObject(true);
        }

        // The skill slot at y 125 appears only in skill-set mode while the state is
        // SKILL_BUILDUP_SELECT_MAT_SKILL.
        if (m_isSkillSet && m_state == euiSkillBuildup.STATE.SKILL_BUILDUP_SELECT_MAT_SKILL)
        {
            CreateSkillSlot(m_selectSkillSlotNo, 125f, IsSetSkillWarning());
        }
    }

    /// <summary>
    /// Replaces the displayed skill slot with a fresh one from m_equipDetail and returns it, or
    /// null when none was created. The warning label is shown or hidden to match is_warning.
    /// </summary>
    private GameObject CreateSkillSlot(int slot_no, float scr_pos_y, bool is_warning, bool use_original = false)
    {
        Vector3 slotPos = Vector3.zero;

        // The previous slot is deactivated and destroyed first, so at most one slot object is held
        // in m_go_SkillSlot.
        if (m_go_SkillSlot != null)
        {
            uiUtil.SetActive(m_go_SkillSlot, false);
            UnityEngine.Object.Destroy(m_go_SkillSlot);
            m_go_SkillSlot = null;
        }

        m_go_SkillSlot = m_equipDetail.CreateSkillSlot(slot_no);

        if (m_go_SkillSlot != null)
        {
            // With use_original, the slot keeps its world position under m_offset and its local
            // position is read back. Otherwise it goes to y = scr_pos_y, adjusted by top
            // alignment.
            if (use_original)
            {
                m_go_SkillSlot.transform.SetParent(m_offset.transform, true);
            }
            else
            {
                uiUtil.SetParent(m_go_SkillSlot, m_offset);
            }
            uiUtil.SetActive(m_go_SkillSlot, true);

            if (use_original)
            {
                slotPos = m_go_SkillSlot.transform.localPosition;
            }
            else
            {
                slotPos.y = scr_pos_y;
                slotPos = GetAligmentPosition(slotPos, RESOLUTION_ALIGN.TOP);
                m_go_SkillSlot.transform.localPosition = slotPos;
            }

            uiUtil.PlayAnim(m_go_SkillSlot, "idle");
        }

        // The label moves to the slot's y only when warning. When it exists, it is always switched
        // on or off according to is_warning.
        if (is_warning && m_go_WarningLabel != null)
        {
            uiUtil.SetParent(m_go_WarningLabel, m_offset);
            Vector3 labelPos = new Vector3(0f, scr_pos_y, 0f);
            labelPos = GetAligmentPosition(labelPos, RESOLUTION_ALIGN.TOP);
            m_go_WarningLabel.transform.localPosition = labelPos;
        }

        if (m_go_WarningLabel != null)
        {
            uiUtil.SetActive(m_go_WarningLabel, is_warning);
        }

        return m_go_SkillSlot;
    }
}
