/*
 * Builds and refreshes one UI icon cell for an item, an equipment piece, a skill orb or a bare
 * skill category. The cell can also have a wider detail strip, a row of skill slots, a selection
 * cursor and a message label. In the legacy path, Load requests prefab assets and WaitLoadCor
 * instantiates them as hidden children once every needed asset reports loaded. Init then wraps
 * those instances in PANEL, DETAIL, SKILL, CURSOR and MSG records; in the new-list path,
 * NewListSystemInit supplies ready objects instead. Each UpdateIconPanel overload resets the id
 * state, resolves ids and categories from the game databases, and hands off to StartSetIconPanel,
 * which runs UpdateCor2 at once or from a coroutine that waits for isEnable. UpdateCor2 computes
 * the shared fade flag, redraws every part from dispSetting, toggles visibility and unloads
 * sprites the pass no longer used, while touch and long-press callbacks default to opening a
 * detail scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Set the public use flags before Load or NewListSystemInit. isLoaded, isEnable, Load and the part
/// builders read these flags to decide which prefabs to request and which part records to build, so
/// changing a flag afterwards does not add or remove parts that were already built.
/// </summary>
public class euiIconItem : euiLayout
{
    /// <summary>
    /// An item whose dbItem icon file name equals this value is drawn through
    /// uiUtil.SetClassSkillIcon instead of as a plain sprite. Such items also keep the skill frame
    /// and rank icon that other named icons switch off in GetSpritePanelBack and UpdatePanelRank.
    /// </summary>
    const string FileNameClassSkill = "class";

    /// <summary>
    /// Either this flag or useDetailModeSkill requests the skill panel prefab, whose rank, level,
    /// set, category and rank-limit widgets GetObjectPartsPanelSkill moves onto the item panel.
    /// </summary>
    public bool useSkillPanel;
    /// <summary>
    /// Either detail flag requests the detail strip and skill slot prefabs. In the strip, the equip
    /// flag keeps the equipment name block and the skill flag keeps the skill info block;
    /// GetObjectPartsDetail destroys whichever block has no flag.
    /// </summary>
    public bool useDetailModeEquip;
    public bool useDetailModeSkill;
    /// <summary>
    /// Requests the message label prefab. isLoaded and isEnable then also wait for the message
    /// instance.
    /// </summary>
    public bool usePanelMsg;
    private bool m_useSexOnlyEquip;
    public bool useSexOnlyEquip
    {
        get { return m_useSexOnlyEquip; }
        // Switching the restriction on also switches on usePanelMsg, because the restriction text
        // is shown in the message label. Switching it off leaves usePanelMsg unchanged, so the
        // label prefab stays requested.
        set 
        {
            m_useSexOnlyEquip = value;
            if (value)
            {
                this.usePanelMsg = true;
            }
        }
    }
    /// <summary>
    /// When set, GetObjectPartsMsg applies it to the message label once, and UpdateSexOnlyEquip
    /// stops writing that label, so the caller owns its text.
    /// </summary>
    public MSG.Property panelMsgProperty;
    public bool useCursor;
    /// <summary>
    /// Set by NewListSystemInit. It makes Load and WaitLoadCor do nothing, makes isLoaded check
    /// only the supplied instances, makes isError always false, and makes each StartSetIconPanel
    /// search for parts and draw synchronously.
    /// </summary>
    public bool useNewList;
    /// <summary>
    /// When false, GetObjectPartsPanel destroys the panel's SkillP_Label child. When true, it keeps
    /// the child but disables its Animator, so the label does not animate.
    /// </summary>
    public bool useLabelPoint = false;
    /// <summary>
    /// A non-null callback makes the panel build a cross-fade copy of its name label with a
    /// euiLabelFadeAnim driven by this callback. UpatePanelFadeAnim advances that animation on each
    /// panel update.
    /// </summary>
    public euiLadelFadeAnimControler.cbAlpha useFadeLabel = null;
    /// <summary>
    /// A non-null callback makes the panel build a Fade_Sprite copy of its New mark and set up a
    /// euiLabelFadeAnim to cross-fade the two sprites.
    /// </summary>
    public euiLadelFadeAnimControler.cbAlpha useFadeSprite = null;

    /// <summary>
    /// Category state derived by SetCategory from m_itemId. ResetId sets NONE, PART_MAX and EFFECT
    /// as the values that mean nothing is shown.
    /// </summary>
    eITEMCATEGORY m_category = eITEMCATEGORY.ITEM;
    eEQUIPMENT_PART m_categoryEquip = eEQUIPMENT_PART.PART_MAX;
    /// <summary>
    /// m_itemId is the base item id used for dbItem and skill lookups. m_equipId is the full
    /// equipment id when it differs from that base id, and null otherwise.
    /// </summary>
    string m_itemId;
    string m_equipId;
    eBATTLE_SKILL_CATEGORY m_categorySkill;
    infoItem m_infoItem;
    infoEquipmentUnique m_infoEquip;
    infoSkillOrb m_infoSkill;
    euiLabelFadeAnim m_pointFadeAnim;

    /// <summary>
    /// m_spriteList holds every sprite this icon loaded through LoadSpriteAddList.
    /// m_spriteListCheck holds the names used during the current update pass and is null between
    /// passes, so ResetSpriteCheckList can unload whatever the latest pass did not touch.
    /// </summary>
    List<string> m_spriteList = new List<string>();
    List<string> m_spriteListCheck;

    /// <summary>
    /// Each nguiObject is a requested prefab asset in the legacy path, and the GameObject after it
    /// is the instance under this icon that the matching part record is built from.
    /// </summary>
    nguiObject m_nguiPanel;
    GameObject m_objPanel;
    nguiObject m_nguiPanelSkill;
    GameObject m_objPanelSkill;
    nguiObject m_nguiDetail;
    GameObject m_objDetail;
    nguiObject m_nguiSkill;
    GameObject m_objSkill;
    nguiObject m_nguiCursor;
    GameObject m_objCursor;
    nguiObject m_nguiMsg;
    GameObject m_objMsg;

    /// <summary>
    /// Optional number plate. It is never loaded as an asset, only found by name or passed to
    /// NewListSystemInit, and it is reparented onto the panel button to carry labelNo.
    /// </summary>
    GameObject m_objNo;

    /// <summary>
    /// Coroutine handle for the load wait. A non-null value means the wait is running, and
    /// StartWaitLoadCor uses that to avoid starting a second one.
    /// </summary>
    IEnumerator m_WaitLoadCor;
    /// <summary>
    /// Part records built by Init. Each stays null until its instance exists, and the update
    /// methods skip parts that are null.
    /// </summary>
    public PANEL m_panel;
    public DETAIL m_detail;
    public List<SKILL> m_skill;
    public CURSOR m_cursor;
    public MSG m_msg;
    /// <summary>
    /// Handle of the coroutine that waits for isEnable before drawing. StartSetIconPanel stops it
    /// before every new request, so only the latest request draws.
    /// </summary>
    IEnumerator m_updateCor;

    /// <summary>
    /// Recomputed by SetEnableSkillSlot at the start of each pass: the number of usable skill slots
    /// and, for slot indices 0 to 5, the slot category and rank. UpdateSkillNum,
    /// UpdateDetailWindow, UpdateCursorPosition and the slot drawing methods read them.
    /// </summary>
    public int m_skillSlotCount;
    public eSKILL_CATEGORY[] m_skillSlotCategory = new eSKILL_CATEGORY[6];
    public int[] m_skillSlotRank = new int[6];
    /// <summary>
    /// Set only by UpdateFadeAuto during a visible pass. Every panel and detail method greys its
    /// widgets while it is true, and IsFade exposes it to callers.
    /// </summary>
    bool fade = false;
    /// <summary>
    /// Cache for GetRareNum. A value of 0 means not yet computed, and ResetId clears it for each
    /// new id.
    /// </summary>
    int m_nowRare;

    /// <summary>
    /// Invoked by TouchBtn and TouchBtnLong with this icon as the argument. Init installs
    /// OpenDetailDef for whichever of the two is still unset.
    /// </summary>
    cbTouch m_cbTouch;
    cbTouch m_cbTouchLong;
    /// <summary>
    /// Passed as the list to the item, equipment and skill detail scenes respectively. While any of
    /// the three is non-null, UpdateRareBlink turns the background blink off.
    /// </summary>
    public euiItemIconList detailParentList;
    public euiEquipIconList detailParentList2;
    public euiSkillIconList detailParentList3;
    public bool detailDispFavorite;
    public bool detailDispCount;
    /// <summary>
    /// Only values above 0 are copied to the renderQueue of an opened detail scene; the default of
    /// -1 leaves the scene's own value.
    /// </summary>
    public int detailRenderQueue = -1;

    /// <summary>
    /// Display options read on every pass. Change them, then call UpdateIconPanel to redraw.
    /// </summary>
    public DISP_SETTING dispSetting = new DISP_SETTING();

    #region GET

    /// <summary>
    /// Read-only views of the state that UpdateIconPanel and SetCategory set. They return null or
    /// the reset values until an overload runs with a valid argument.
    /// </summary>
    public infoItem GetInfoItem
    {
        get { return m_infoItem; }
    }
    public infoEquipmentUnique GetInfoEquip
    {
        get { return m_infoEquip; }
    }
    public infoSkillOrb GetInfoSkill
    {
        get { return m_infoSkill; }
    }
    public string GetItemId
    {
        get { return m_itemId; }
    }
    public string GetEquipId
    {
        get { return m_equipId; }
    }
    public eITEMCATEGORY GetCategoryItem
    {
        get { return m_category; }
    }
    public eEQUIPMENT_PART GetCategoryEquip
    {
        get { return m_categoryEquip; }
    }
    public eBATTLE_SKILL_CATEGORY GetCategorySkill
    {
        get { return m_categorySkill; }
    }
    #endregion GET

    #region SIDE_METHOD
    /// <summary>
    /// Loads a sprite only the first time this icon needs it, and marks it as used in the current
    /// pass. Null names are ignored, so callers can pass the result of a lookup that found nothing.
    /// The check list is created on first use, which starts the marking for a pass.
    /// </summary>
    private void LoadSpriteAddList(string sprite)
    {
        if (sprite == null)
            return;
        if (!m_spriteList.Contains(sprite))
        {
            LoadSprite(sprite);
            m_spriteList.Add(sprite);
        }
        if (m_spriteListCheck == null)
            m_spriteListCheck = new List<string>();
        if (!m_spriteListCheck.Contains(sprite))
            m_spriteListCheck.Add(sprite);
    }
    /// <summary>
    /// Unloads and forgets a sprite only if this icon tracks it, so names loaded by other means are
    /// left alone.
    /// </summary>
    private void UnloadSpriteRemoveList(string sprite)
    {
        if (sprite == null)
            return;
        if (m_spriteList.Contains(sprite))
        {
            UnloadSprite(sprite);
            m_spriteList.Remove(sprite);
        }
    }
    /// <summary>
    /// Unloads every tracked sprite and starts again with an empty list.
    /// </summary>
    private void ResetSpriteList()
    {
        UnloadSprites(ref m_spriteList);
        m_spriteList = new List<string>();
    }
    /// <summary>
    /// Unloads every tracked sprite that has not been marked since the check list was created, then
    /// drops the check list. The removals go through a separate list because UnloadSpriteRemoveList
    /// edits m_spriteList, which cannot change while it is being enumerated. Example: tracked {A,
    /// B, C} with {A, C} marked unloads B and leaves {A, C}. If nothing was marked, the check list
    /// is null and nothing is unloaded.
    /// </summary>
    private void ResetSpriteCheckList()
    {
        if (m_spriteListCheck == null)
            return;
        List<string> removeList = new List<string>();
        foreach (string spriteName in m_spriteList)
            if (!m_spriteListCheck.Contains(spriteName))
                removeList.Add(spriteName);
        foreach (string remove in removeList)
            UnloadSpriteRemoveList(remove);
        m_spriteListCheck.Clear();
        m_spriteListCheck = null;
    }
    #endregion SIDE_METHOD

    #region Base

    /// <summary>
    /// Reports whether every prefab the use flags call for is ready. In new-list mode it checks
    /// only the supplied instances; otherwise each needed asset must exist and have finished
    /// loading. The skill panel stops being needed once m_panel exists, because
    /// GetObjectPartsPanelSkill destroys that instance after taking its parts.
    /// </summary>
    public override bool isLoaded
    {
        get
        {
            if (useNewList)
            {
                if (m_objPanel == null)
                {
                    return false;
                }
                if (useSkillPanel || useDetailModeSkill)
                {
                    if (m_panel == null)
                        if (m_objPanelSkill == null)
                        {
                            return false;
                        }
                }

                if (useDetailModeEquip || useDetailModeSkill)
                {
                    if (m_objDetail == null)
                    {
                        return false;
                    }
                    if (m_objSkill == null)
                    {
                        return false;
                    }
                }
                if (useCursor)
                {
                    if (m_objCursor == null)
                    {
                        return false;
                    }
                }
                if (usePanelMsg)
                {
                    if (m_objMsg == null)
                    {
                        return false;
                    }
                }
                return true;
            }
            if (m_nguiPanel == null)
            {
                return false;
            }
            if (!m_nguiPanel.isLoaded)
            {
                return false;
            }
            if (useSkillPanel || useDetailModeSkill)
            {
                if (m_panel == null)
                {
                    if (m_nguiPanelSkill == null)
                    {
                        return false;
                    }
                    if (!m_nguiPanelSkill.isLoaded)
                    {
                        return false;
                    }
                }
            }
            if (useDetailModeEquip || useDetailModeSkill)
            {
                if (m_nguiDetail == null)
                {
                    return false;
                }
                if (!m_nguiDetail.isLoaded)
                {
                    return false;
                }
                if (m_nguiSkill == null)
                {
                    return false;
                }
                if (!m_nguiSkill.isLoaded)
                {
                    return false;
                }
            }
            if (useCursor)
            {
                if (m_nguiCursor == null)
                {
                    return false;
                }
                if (!m_nguiCursor.isLoaded)
                {
                    return false;
                }
            }
            if (usePanelMsg)
            {
                if (m_nguiMsg == null)
                {
                    return false;
                }
                if (!m_nguiMsg.isLoaded)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// True once loading is done and the records that drawing needs exist: the panel always, the
    /// detail and skill records in detail modes, the cursor record, and the message instance.
    /// UpdateCor polls this before its first draw.
    /// </summary>
    public override bool isEnable
    {
        get
        {
            if (!isLoaded)
            {
                return false;
            }
            if (m_panel == null)
            {
                return false;
            }
            if (useDetailModeEquip || useDetailModeSkill)
            {
                if (m_detail == null)
                {
                    return false;
                }
                if (m_skill == null)
                {
                    return false;
                }
            }
            if (useCursor)
            {
                if (m_cursor == null)
                {
                    return false;
                }
            }
            if (usePanelMsg)
            {
                if (m_objMsg == null)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Reports whether any requested asset failed. New-list icons load nothing and so never report
    /// an error. The skill panel asset is ignored once m_panel exists, matching isLoaded.
    /// </summary>
    public override bool isError
    {
        get
        {
            if (useNewList)
                return false;
            if (m_nguiPanel != null && m_nguiPanel.isError)
            {
                return true;
            }
            if (useSkillPanel || useDetailModeSkill)
            {
                if (m_panel == null)
                    if (m_nguiPanelSkill != null && m_nguiPanelSkill.isError)
                        return true;
            }
            if (useDetailModeEquip || useDetailModeSkill)
            {
                if (m_nguiDetail != null && m_nguiDetail.isError)
                {
                    return true;
                }
                if (m_nguiSkill != null && m_nguiSkill.isError)
                {
                    return true;
                }
            }
            if (useCursor && m_nguiCursor != null && m_nguiCursor.isError)
            {
                return true;
            }
            if (usePanelMsg && m_nguiMsg != null && m_nguiMsg.isError)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Stops both coroutines first so that neither touches parts during teardown. It then releases
    /// the sprites and all six prefab assets, drops the detail list references and the skill
    /// records, and lets the base class finish.
    /// </summary>
    public override void Unload()
    {
        StopCoroutine();

        UnloadSprites(ref m_spriteList);
        UnloadObject(ref m_nguiPanel);
        UnloadObject(ref m_nguiPanelSkill);
        UnloadObject(ref m_nguiDetail);
        UnloadObject(ref m_nguiSkill);
        UnloadObject(ref m_nguiCursor);
        UnloadObject(ref m_nguiMsg);
        detailParentList = null;
        detailParentList2 = null;
        detailParentList3 = null;
        if (m_spriteList != null)
        {
            m_spriteList.Clear();
            m_spriteList = null;
        }
        if (m_spriteListCheck != null)
        {
            m_spriteListCheck.Clear();
            m_spriteListCheck = null;
        }
        if (m_skill != null)
        {
            m_skill.Clear();
            m_skill = null;
        }
        base.Unload();
    }
    /// <summary>
    /// Releases the loaded sprites but keeps the list object and every part, so a later update pass
    /// reloads whatever it draws.
    /// </summary>
    public void UnloadSpriteOnly()
    {
        if (m_spriteList != null)
        {
            foreach (string spriteName in m_spriteList)
            {
                UnloadSprite(spriteName);
            }
            m_spriteList.Clear();
        }
    }

    public void StopCoroutine()
    {
        StopWaitLoadCor();
        StopSetIconPanel();
    }

    /// <summary>
    /// Requests only the prefabs that the flags need and that are not already requested, then
    /// starts WaitLoadCor. Repeating the call is harmless: existing assets are kept, and
    /// StartWaitLoadCor does nothing while the wait is running.
    /// </summary>
    public void Load()
    {
        if (this.useNewList)
            return;

        if (m_nguiPanel == null)
            m_nguiPanel = LoadObject("Item_Panel2");

        if (useSkillPanel || useDetailModeSkill)
        {
            if (m_nguiPanelSkill == null)
                m_nguiPanelSkill = LoadObject("Alchemy_Skillup_Panel");
        }
        if (useDetailModeEquip || useDetailModeSkill)
        {
            if (m_nguiDetail == null)
                m_nguiDetail = LoadObject("Weapon_Panel2");
            if (m_nguiSkill == null)
                m_nguiSkill = LoadObject("Weapon_Panel_Skill");
        }

        if (useCursor)
            if (m_nguiCursor == null)
                m_nguiCursor = LoadObject("Weapon_Panel_Selected");

        if (usePanelMsg)
            if (m_nguiMsg == null)
                m_nguiMsg = LoadObject("Alchemy_Selected_Label");

        StartWaitLoadCor();
    }

    /// <summary>
    /// The handle is stored before the start so that StopWaitLoadCor can cancel the wait.
    /// </summary>
    private void StartWaitLoadCor()
    {
        if (m_WaitLoadCor == null)
        {
            m_WaitLoadCor = WaitLoadCor();
            CoroutineMng.Start(m_WaitLoadCor);
        }
    }
    /// <summary>
    /// The handle is cleared even when it was already null, so a later Load can start a fresh wait.
    /// </summary>
    private void StopWaitLoadCor()
    {
        if (m_WaitLoadCor != null)
            CoroutineMng.Stop(m_WaitLoadCor);
        m_WaitLoadCor = null;
    }

    /// <summary>
    /// First adopts any part instances already under this transform, then polls at the end of each
    /// frame until isLoaded is true. Each new instance is created hidden, so nothing shows before
    /// Init builds the parts and an update pass sets visibility. The handle is cleared at the end
    /// so that Load can start the wait again.
    /// </summary>
    private IEnumerator WaitLoadCor()
    {
        if (useNewList)
            yield break;

        FindThisHaveObject();

        while (!isLoaded)
        {
            yield return new WaitForEndOfFrame();
        }

        if (m_objPanel == null)
        {
            if (m_nguiPanel != null)
            {
                m_objPanel = m_nguiPanel.Instantiate(base.transform);
                uiUtil.SetActive(m_objPanel, false);
            }
        }
        if (m_objPanelSkill == null)
        {
            if (m_nguiPanelSkill != null)
            {
                m_objPanelSkill = m_nguiPanelSkill.Instantiate(base.transform);
                uiUtil.SetActive(m_objPanelSkill, false);
            }
        }
        if (m_objDetail == null)
        {
            if (m_nguiDetail != null)
            {
                m_objDetail = m_nguiDetail.Instantiate(base.transform);
                uiUtil.SetActive(m_objDetail, false);
            }
        }
        if (m_objSkill == null)
        {
            if (m_nguiSkill != null)
            {
                m_objSkill = m_nguiSkill.Instantiate(base.transform);
                uiUtil.SetActive(m_objSkill, false);
            }
        }
        if (m_objCursor == null)
        {
            if (m_nguiCursor != null)
            {
                m_objCursor = m_nguiCursor.Instantiate(base.transform);
                uiUtil.SetActive(m_objCursor, false);
            }
        }
        if (m_objMsg == null)
        {
            if (m_nguiMsg != null)
            {
                m_objMsg = m_nguiMsg.Instantiate(base.transform);
                uiUtil.SetActive(m_objMsg, false);
            }
        }
        
        Init(false);

        m_WaitLoadCor = null;
        yield break;
    }

    /// <summary>
    /// Forwards a new load priority to each asset that has been requested; assets that were never
    /// requested are skipped.
    /// </summary>
    public override void ChangeLoadPriority(int pri)
    {
        if (m_nguiPanel != null)
            euiLayoutBase.ChangeLoadPriority(m_nguiPanel, pri);
        if (m_nguiPanelSkill != null)
            euiLayoutBase.ChangeLoadPriority(m_nguiPanelSkill, pri);
        if (m_nguiDetail != null)
            euiLayoutBase.ChangeLoadPriority(m_nguiDetail, pri);
        if (m_nguiSkill != null)
            euiLayoutBase.ChangeLoadPriority(m_nguiSkill, pri);
        if (m_nguiCursor != null)
            euiLayoutBase.ChangeLoadPriority(m_nguiCursor, pri);
        if (m_nguiMsg != null)
            euiLayoutBase.ChangeLoadPriority(m_nguiMsg, pri);
    }

    /// <summary>
    /// Marks the icon as new-list, reparents each supplied object under this icon and stores it as
    /// the matching part instance, then builds the records at once. A null argument leaves the
    /// existing instance unchanged. The back argument becomes the detail strip instance.
    /// </summary>
    public void NewListSystemInit(GameObject panelItem = null,GameObject panelSkill = null, GameObject back = null, GameObject skill = null, GameObject cursor = null, GameObject msg = null, GameObject no = null)
    {
        useNewList = true;

        if (panelItem != null)
        {
            uiUtil.SetParent(panelItem, base.gameObject);
            m_objPanel = panelItem;
        }
        if (panelSkill != null)
        {
            uiUtil.SetParent(panelSkill, base.gameObject);
            m_objPanelSkill = panelSkill;
        }
        if (back != null)
        {
            uiUtil.SetParent(back, base.gameObject);
            m_objDetail = back;
        }
        if (skill != null)
        {
            uiUtil.SetParent(skill, base.gameObject);
            m_objSkill = skill;
        }
        if (cursor != null)
        {
            uiUtil.SetParent(cursor, base.gameObject);
            m_objCursor = cursor;
        }
        if (msg != null)
        {
            uiUtil.SetParent(msg, base.gameObject);
            m_objMsg = msg;
        }
        if (no != null)
        {
            uiUtil.SetParent(no, base.gameObject);
            m_objNo = no;
        }
        Init(false);
    }

    /// <summary>
    /// Adopts part instances that already exist, trying each name first as it is and then with the
    /// (Clone) suffix Unity gives instantiated copies. The search starts under this transform and,
    /// for some parts, continues under the panel or detail button. Slots that are already filled
    /// are skipped, so repeated calls only fill gaps, and Init then builds any missing records.
    /// </summary>
    private void FindThisHaveObject()
    {
        if (m_objPanel == null)
            m_objPanel = FindGameObject(base.transform, "Item_Panel2");
        if (m_objPanel == null)
            m_objPanel = FindGameObject(base.transform, "Item_Panel2(Clone)");

        if (m_objPanelSkill == null)
            m_objPanelSkill = FindGameObject(base.transform, "Alchemy_Skillup_Panel");
        if (m_objPanelSkill == null)
            m_objPanelSkill = FindGameObject(base.transform, "Alchemy_Skillup_Panel(Clone)");

        if (m_objDetail == null)
            m_objDetail = FindGameObject(base.transform, "Weapon_Panel2");
        if (m_objDetail == null)
            m_objDetail = FindGameObject(base.transform, "Weapon_Panel2(Clone)");

        if (m_objSkill == null)
            m_objSkill = FindGameObject(base.transform, "Weapon_Panel_Skill");
        if (m_objSkill == null)
            m_objSkill = FindGameObject(base.transform, "Weapon_Panel_Skill(Clone)");
        // Earlier passes may have reparented the skill row, cursor and message under the detail or
        // panel button, so those places are searched as well.
        if (m_objSkill == null && m_detail != null)
            m_objSkill = FindGameObject(m_detail.collider.transform, "Weapon_Panel_Skill");
        if (m_objSkill == null && m_detail != null)
            m_objSkill = FindGameObject(m_detail.collider.transform, "Weapon_Panel_Skill(Clone)");

        if (m_objCursor == null)
            m_objCursor = FindGameObject(base.transform, "Weapon_Panel_Selected");
        if (m_objCursor == null && m_panel != null)
            m_objCursor = FindGameObject(m_panel.collider.transform, "Weapon_Panel_Selected");
        if (m_objCursor == null && m_detail != null)
            m_objCursor = FindGameObject(m_detail.collider.transform, "Weapon_Panel_Selected");
        if (m_objCursor == null)
            m_objCursor = FindGameObject(base.transform, "Weapon_Panel_Selected(Clone)");
        if (m_objCursor == null && m_panel != null)
            m_objCursor = FindGameObject(m_panel.collider.transform, "Weapon_Panel_Selected(Clone)");
        if (m_objCursor == null && m_detail != null)
            m_objCursor = FindGameObject(m_detail.collider.transform, "Weapon_Panel_Selected(Clone)");

        if (m_objMsg == null)
            m_objMsg = FindGameObject(base.transform, "Alchemy_Equip_Slot_Label");
        if (m_objMsg == null && m_panel != null)
            m_objMsg = FindGameObject(m_panel.collider.transform, "Alchemy_Equip_Slot_Label");
        if (m_objMsg == null)
            m_objMsg = FindGameObject(base.transform, "Alchemy_Equip_Slot_Label(Clone)");
        if (m_objMsg == null && m_panel != null)
            m_objMsg = FindGameObject(m_panel.collider.transform, "Alchemy_Equip_Slot_Label(Clone)");

        if (m_objNo == null)
            m_objNo = FindGameObject(base.transform, "Panel_Number");
        if (m_objNo == null && m_panel != null)
            m_objNo = FindGameObject(m_panel.collider.transform, "Panel_Number");
        if (m_objNo == null)
            m_objNo = FindGameObject(base.transform, "Panel_Number(Clone)");
        if (m_objNo == null && m_panel != null)
            m_objNo = FindGameObject(m_panel.collider.transform, "Panel_Number(Clone)");
        // Rebinds the number label when the plate was found after the panel record already
        // existed.
        if (m_objNo != null && m_panel != null)
            m_panel.labelNo = FindComponent<EarthUILabel>(m_objNo.transform, "Offset/Num_Label");

        Init(true);
    }
    /// <summary>
    /// Builds the records in a fixed order. The panel comes first because the cursor and message
    /// builders read m_panel for depth and parent, and the detail comes before the skill row, which
    /// is parented under the detail button. Each builder except the skill one returns early when
    /// its record exists or its instance is missing. Default touch handlers are installed only if
    /// none are set.
    /// </summary>
    private void Init(bool isFind = false)
    {
        GetObjectPartsPanel(false);
        GetObjectPartsDetail(false);
        GetObjectPartsCursor(false);
        GetObjectPartsMsg(false);
        AddObjectPartsSkill(false);
        if (m_cbTouch == null)
        {
            SetTouchEvent(null, true);
        }
        if (m_cbTouchLong == null)
        {
            SetTouchEventLong(null, true);
        }
    }

    /// <summary>
    /// Wraps the panel instance in a PANEL record and looks up its widgets under Offset/Btn_Item.
    /// Depth floors keep the lock at 60, the New mark at 70 and the character badge at 40, above
    /// the icon. Unwanted children are destroyed so later lookups cannot find them, and both touch
    /// triggers on the button are routed to this icon's callbacks.
    /// </summary>
    private void GetObjectPartsPanel(bool isFind = false)
    {
        if (m_panel != null || m_objPanel == null)
            return;
        m_panel = new PANEL();
        m_panel.obj = m_objPanel;
        uiUtil.SetActive(m_panel.obj, false);

        m_panel.collider = FindComponent<BoxCollider>(m_panel.obj.transform, "Offset/Btn_Item");
        Transform trans = m_panel.collider.transform;
        m_panel.sprPanel = FindComponent<EarthUISprite>(trans);
        m_panel.sprIcon = FindComponent<EarthUISprite>(trans, "Icon_Item");
        m_panel.sprRare = FindComponent<EarthUISprite>(trans, "Star");
        m_panel.sprLock = FindComponent<EarthUISprite>(trans, "Lock");
        if(!isFind)
            uiUtil.SetDepthMin(m_panel.sprLock.transform, 60);
        m_panel.sprNew = FindComponent<EarthUISprite>(trans, "New");
        if(m_panel.sprNew != null)
            uiUtil.SetDepthMin(m_panel.sprNew.transform, 70);
        m_panel.labelName = FindComponent<EarthUILabel>(trans, "Name_Label");
        // The number plate is moved onto the button and doubled in scale, and its label becomes
        // labelNo, which UpdatePanelName uses for the index number.
        if (m_objNo != null)
        {
            uiUtil.SetParent(m_objNo.transform, trans);
            m_panel.labelNo = FindComponent<EarthUILabel>(m_objNo.transform, "Offset/Num_Label");
            m_objNo.transform.localScale = Vector3.one * 2;
        }
        m_panel.sprCount = FindComponent<EarthUISprite>(trans, "Num_Back");
        m_panel.labelCount = FindComponent<EarthUILabel>(trans, "Num_Label");
        m_panel.objChara = FindComponent<EarthUISprite>(trans, "Chara_E_Set/Pr_Chara");
        if (!isFind)
            uiUtil.SetDepthMin(m_panel.objChara.transform, 40);
        m_panel.sprChara = FindComponent<EarthUISprite>(trans, "Chara_E_Set/Pr_Chara/Face_Img");
        m_panel.sprCharaBack = FindComponent<EarthUISprite>(trans, "Chara_E_Set/Pr_Chara/Face_Back");
        m_panel.labelChara = FindComponent<EarthUILabel>(trans, "Chara_E_Set/Pr_Chara/Name Label");
        m_panel.labelCharaNum = FindComponent<EarthUILabel>(trans, "Chara_E_Set/Pr_Chara/Num_Label");
        // The character count label is forced visible, moved under the badge and given a fixed
        // size and font, so that UpdatePanelChara only has to set its text and colour.
        if (!isFind)
        {
            uiUtil.SetActive(m_panel.labelCharaNum.transform, true);
            m_panel.labelCharaNum.transform.localScale = Vector3.one;
            m_panel.labelCharaNum.transform.localPosition = new Vector3(0f, -43f);
            m_panel.labelCharaNum.SetDimensions(128, 20);
            m_panel.labelCharaNum.fontSize = 28;
        }

        m_panel.labelPoint = FindComponent<EarthUILabel>(trans, "SkillP_Label");

        if (!useLabelPoint)
        {
            if (m_panel.labelPoint != null)
            {
                GameObject.Destroy(m_panel.labelPoint.gameObject);
            }
            m_panel.labelPoint = null;
        }
        else
        {
            if (m_panel.labelPoint != null)
            {
                Animator anim = m_panel.labelPoint.transform.GetComponent<Animator>();
                if (anim != null)
                {
                    anim.enabled = false;
                }
            }
        }

        m_panel.objEvoMark = FindGameObject(trans, "Evolve_Set");
        m_panel.sprEvoMark = FindComponent<EarthUISprite>(trans, "Evolve_Set/Icon");
        m_panel.labelEvoMark = FindComponent<EarthUILabel>(trans, "Evolve_Set/Num_Label");

        GameObject EnGray = FindGameObject(trans, "Chara_E_Set/Armor_Btn_Gray");
        if (EnGray != null)
            GameObject.Destroy(EnGray);

        GameObject EMark = FindGameObject(trans, "E_Mark");
        if (EMark != null)
            GameObject.Destroy(EMark);

        euiButton.AddTouchEvent(m_panel.collider.gameObject, EarthUIButton.Trigger.OnClick, TouchBtn);
        euiButton.AddTouchEvent(m_panel.collider.gameObject, EarthUIButton.Trigger.OnLongPress, TouchBtnLong);
        // Skill widgets and cross-fade copies are built last because they read sprIcon, sprLock,
        // sprNew and labelName, which were found above.
        GetObjectPartsPanelSkill();

        SetupLabelCrossFade();
        SetupSpriteCrossFade();
    }
    /// <summary>
    /// Moves the rank, level, set, category and rank-limit widgets from the skill panel prefab onto
    /// the item panel, then destroys that prefab. If the panel button already has a Skill_Isset
    /// child, the widgets are taken from the panel itself and not reparented. The skill depth floor
    /// is the lock depth minus 40 when that is positive, else 15; for example, a lock depth of 60
    /// gives 20.
    /// </summary>
    private void GetObjectPartsPanelSkill(bool isFind = false)
    {
        if (!useSkillPanel && !useDetailModeSkill)
        {
            return;
        }
        Transform tran = null;
        bool otherInPanel = false;
        if (m_objPanelSkill != null)
        {
            tran = m_objPanelSkill.transform.Find("Offset/Skill_Panel/Skill_Btn");
            if (!isFind)
            {
                int d = 15;
                if (m_panel.sprLock != null && m_panel.sprLock.depth - 40 > 0)
                    d = m_panel.sprLock.depth - 40;
                uiUtil.SetDepthMin(m_objPanelSkill, d);
            }
        }
        if (m_panel.collider.transform.Find("Skill_Isset") != null)
        {
            tran = m_panel.collider.transform;
            otherInPanel = true;
        }
        // With neither source present, the panel gets no skill widgets, and later updates skip
        // them through their null checks.
        if (tran == null)
            return;

        if (otherInPanel)
            m_panel.sprRank = FindComponent<EarthUISprite>(m_panel.sprIcon.transform, "Rank_Icon");
        else
            m_panel.sprRank = FindComponent<EarthUISprite>(tran, "Skill_Slot_Btn1/Rank_Icon");
        if (!otherInPanel)
            uiUtil.SetParent(m_panel.sprRank.transform, m_panel.sprIcon.transform);
        m_panel.sprRank.transform.localScale = Vector3.one * 1.15f;
        m_panel.sprRank.transform.localPosition = new Vector3(0f, -2f);

        if (otherInPanel)
            m_panel.labelLevel = FindComponent<EarthUILabel>(tran, "Skill_Lv");
        else
            m_panel.labelLevel = FindComponent<EarthUILabel>(tran, "Skill_Name/Skill_Lv");
        if (!otherInPanel)
            uiUtil.SetParent(m_panel.labelLevel.transform, m_panel.collider.transform);
        m_panel.labelLevel.transform.localScale = Vector3.one * 2f;
        m_panel.labelLevel.transform.localPosition = new Vector3(18f, -32f);

        m_panel.sprSet = FindComponent<EarthUISprite>(tran, "Skill_Isset");
        m_panel.sprSet.transform.localScale = Vector3.one * 0.7f;
        m_panel.sprSet.transform.localPosition = new Vector3(0f, 86f);
        m_panel.labelSet = FindComponent<EarthUILabel>(tran, "Skill_Isset/label");
        if (!otherInPanel)
            uiUtil.SetParent(m_panel.sprSet.transform, m_panel.collider.transform);

        m_panel.objSenyou = FindComponent<EarthUISprite>(tran, "Skill_Category_BG");
        m_panel.objSenyou.transform.localScale = Vector3.one * 2.2f;
        m_panel.objSenyou.transform.localPosition = new Vector3(-68f, -46f);
        // The category background is loaded with LoadSprite rather than LoadSpriteAddList, so it
        // is not in m_spriteList and the unused-sprite sweep after each pass never unloads it.
        LoadSprite("Skill_Panel_Item_Category");
        uiUtil.SetSprite(m_panel.objSenyou.transform, "Skill_Panel_Item_Category");
        m_panel.sprSenyou = FindComponent<EarthUISprite>(tran, "Skill_Category_BG/Skill_Category");
        if (!otherInPanel)
            uiUtil.SetParent(m_panel.objSenyou.transform, m_panel.collider.transform);

        m_panel.sprHusoku = FindComponent<EarthUISprite>(tran, "Skill_Error_Rank");
        m_panel.labelHusoku = FindComponent<EarthUILabel>(tran, "Skill_Error_Rank/Label");
        m_panel.sprHusoku.transform.localScale = Vector3.one * 2f;
        m_panel.sprHusoku.transform.localPosition = new Vector3(0f, 4f);
        if (!otherInPanel)
            uiUtil.SetParent(m_panel.sprHusoku.transform, m_panel.collider.transform);

        // After its widgets have moved, the template is destroyed and the field cleared. From then
        // on, isLoaded and isError ignore the skill panel because m_panel exists.
        Destroy(m_objPanelSkill);
        m_objPanelSkill = null;
    }

    /// <summary>
    /// Finds or creates a Fade_Label copy of the name label for cross-fading. A new copy is cloned
    /// from labelName with its children destroyed, named, placed beside the name at y -78 and
    /// hidden. The fade component is added on the panel root and given the useFadeLabel callback.
    /// Without that callback, an existing Fade_Label is only looked up.
    /// </summary>
    private void SetupLabelCrossFade()
    {
        PANEL panel = this.m_panel;
        if (this.m_panel.labelFade == null)
        {
            this.m_panel.labelFade = FindComponent<EarthUILabel>(this.trans, "Offset/Btn_Item/Fade_Label");
        }
        if (useFadeLabel != null && panel.labelName != null)
        {
            Transform obj_fade = this.trans.FindChild("Offset/Btn_Item/Fade_Label");
            GameObject obj_btn_fade = null;

            if (obj_fade == null)
            {
                obj_btn_fade = Instantiate(panel.labelName.gameObject);

                foreach (Transform it in obj_btn_fade.transform)
                {
                    GameObject.Destroy(it.gameObject);
                }

            }
            else
            {
                obj_btn_fade = obj_fade.gameObject;
            }

            if (obj_btn_fade != null)
            {

                obj_btn_fade.name = "Fade_Label";
                panel.labelFade = FindComponent<EarthUILabel>(obj_btn_fade.transform);

                uiUtil.SetParent(obj_btn_fade, panel.labelName.transform.parent.gameObject);
                uiUtil.SetActive(obj_btn_fade, false);
                obj_btn_fade.transform.localPosition = new Vector3(0.0f, -78.0f, 0.0f);

                this.m_pointFadeAnim = uiUtil.AddComponent<euiLabelFadeAnim>(panel.obj.transform);

                if (this.m_pointFadeAnim != null)
                {
                    this.m_pointFadeAnim.m_cbAlpha = useFadeLabel;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern for the New mark: a Fade_Sprite copy is made next to sprNew and hidden, and the
    /// fade component receives useFadeSprite plus the paths of both sprites under the panel root.
    /// When no Fade_Sprite exists, this relies on sprNew having been found.
    /// </summary>
    private void SetupSpriteCrossFade()
    {
        PANEL panel = this.m_panel;
        if (this.m_panel.spriteFade == null)
        {
            this.m_panel.spriteFade = FindComponent<EarthUISprite>(this.trans, "Fade_Sprite");
        }
        if (useFadeSprite != null)
        {
            Transform obj_fade = this.trans.FindChild("Fade_Sprite");
            GameObject obj_New = null;

            if (obj_fade == null)
            {
                obj_New = Instantiate(panel.sprNew.gameObject);
                foreach (Transform it in obj_New.transform)
                {
                    GameObject.Destroy(it.gameObject);
                }
            }
            else
            {
                obj_New = obj_fade.gameObject;
            }

            if (obj_New != null)
            {

                obj_New.name = "Fade_Sprite";
                panel.spriteFade = FindComponent<EarthUISprite>(obj_New.transform);

                uiUtil.SetParent(obj_New.transform, panel.sprNew.transform.parent);
                uiUtil.SetActive(obj_New, false);

                this.m_pointFadeAnim = uiUtil.AddComponent<euiLabelFadeAnim>(panel.obj.transform);

                if (this.m_pointFadeAnim != null)
                {
                    this.m_pointFadeAnim.m_cbAlpha = useFadeSprite;
                    this.m_pointFadeAnim.SetupSprite(this.m_pointFadeAnim.transform, "Offset/Btn_Item/New", "Offset/Btn_Item/Fade_Sprite");
                }
            }
        }
    }

    /// <summary>
    /// Builds the DETAIL record from the wide strip instance, resets its Offset child to zero and
    /// makes sure the button has a UIWidget, adding one at depth 5 if missing. Kept widgets get
    /// fixed font sizes, dimensions and positions. The strip's open, close, idle and idle_out
    /// animations are initialised last.
    /// </summary>
    private void GetObjectPartsDetail(bool isFind = false)
    {
        if (m_detail != null || m_objDetail == null)
            return;
        m_detail = new DETAIL();
        m_detail.obj = m_objDetail;
        uiUtil.SetActive(m_detail.obj, false);
        m_detail.obj.transform.Find("Offset").localPosition = Vector3.zero;

        m_detail.collider = FindComponent<BoxCollider>(m_detail.obj.transform, "Offset/Btn_Offset");
        UIWidget widget = FindComponent<UIWidget>(m_detail.collider.transform);
        if (widget == null)
        {
            widget = m_detail.collider.gameObject.AddComponent<UIWidget>();
            widget.depth = 5;
        }

        Transform trans = m_detail.collider.transform;
        m_detail.sprWin = FindComponent<EarthUISprite>(trans, "Btn_Window");

        m_detail.objEq = FindGameObject(trans, "Weapon_Name");
        if (!useDetailModeEquip)
        {
            if (m_detail.objEq != null)
                GameObject.Destroy(m_detail.objEq);
            m_detail.objEq = null;
        }
        else
        {
            if (m_detail.objEq != null)
                m_detail.objEq.transform.localScale = Vector3.one;
            m_detail.eqLabelName = FindComponent<EarthUILabel>(trans, "Weapon_Name/Weapon_Name_Label");
            if (m_detail.eqLabelName != null)
                m_detail.eqLabelName.transform.localScale = Vector3.one * 1;
            m_detail.eqSprCategory = FindComponent<EarthUISprite>(trans, "Weapon_Name/Weapon_Icon");
            if (m_detail.eqSprCategory != null)
                m_detail.eqSprCategory.transform.localScale = Vector3.one * 0.5f;
        }

        m_detail.objSk = FindGameObject(trans, "Skill_Offset");
        if (!useDetailModeSkill)
        {
            if (m_detail.objSk != null)
                GameObject.Destroy(m_detail.objSk);
            m_detail.objSk = null;
        }
        else
        {
            m_detail.skLabelName = FindComponent<EarthUILabel>(trans, "Skill_Offset/Name_Label");
            if (m_detail.skLabelName != null)
            {
                m_detail.skLabelName.fontSize = 20;
                m_detail.skLabelName.SetDimensions(208, 25);
                m_detail.skLabelName.transform.localPosition = new Vector3(-153f, 30f);
            }

            m_detail.skObjCt = FindGameObject(trans, "Skill_Offset/Ct_Info");
            m_detail.skLabelCt = FindComponent<EarthUILabel>(trans, "Skill_Offset/Ct_Info/Head Label");
            m_detail.skNumCt = FindComponent<EarthUILabel>(trans, "Skill_Offset/Ct_Info/Head Label/Num Label");
            m_detail.skSprCt = FindComponent<EarthUISprite>(trans, "Skill_Offset/Ct_Info");
            if (m_detail.skNumCt != null)
            {
                m_detail.skNumCt.pivot = UIWidget.Pivot.Top;
            }
            if (m_detail.skObjCt != null)
            {
                m_detail.skObjCt.transform.localPosition = new Vector3(150f, 20f);
            }

            m_detail.skNumLevel = FindComponent<EarthUILabel>(trans, "Skill_Offset/Skill_Lv");
            if (m_detail.skNumLevel != null)
            {
                m_detail.skNumLevel.transform.localPosition = new Vector3(64f, 28f);
                m_detail.skNumLevel.fontSize = 26;
            }

            m_detail.skLabelEx = FindComponent<EarthUILabel>(trans, "Skill_Offset/Ex_Label");
            if (m_detail.skLabelEx != null)
            {
                m_detail.skLabelEx.fontSize = 18;
                m_detail.skLabelEx.transform.localPosition = new Vector3(-145f, -8f);
            }
            m_detail.skSprEx = FindComponent<EarthUISprite>(trans, "Skill_Offset/Ex_Label/Window");
            if (m_detail.skSprEx != null)
            {
                m_detail.skSprEx.SetDimensions(756, 66);
                m_detail.skSprEx.transform.localPosition = new Vector3(-10f, -6f);
            }
        }

        // The character badge of the strip prefab is destroyed because the panel, which the strip
        // hosts in detail mode, has its own badge.
        GameObject charaSet = FindGameObject(trans, "Chara_E_Set");
        if (charaSet != null)
            GameObject.Destroy(charaSet);

        euiButton.AddTouchEvent(m_detail.collider.gameObject, EarthUIButton.Trigger.OnClick, TouchBtn);
        euiButton.AddTouchEvent(m_detail.collider.gameObject, EarthUIButton.Trigger.OnLongPress, TouchBtnLong);

        if (m_detail.obj != null)
            uiUtil.InitAnim(m_detail.obj.transform, new string[] { "open", "close", "idle", "idle_out" });
    }
    /// <summary>
    /// Appends one skill slot record. The first call adopts the prefab instance itself; later calls
    /// clone it, which is how UpdateSkillNum grows the row to m_skillSlotCount. Each slot is
    /// parented under the detail button when there is one, starts hidden, and has its Selected
    /// child destroyed.
    /// </summary>
    private void AddObjectPartsSkill(bool isFind = false)
    {
        if (m_objSkill == null)
            return;


        SKILL skill = new SKILL();

        if (m_skill == null)
        {
            m_skill = new List<SKILL>();
            skill.obj = m_objSkill;
        }
        else
        {
            skill.obj = GameObject.Instantiate(m_objSkill);
            uiUtil.SetParent(skill.obj, this.gameObject);
        }

        if (m_detail != null && m_detail.collider != null)
        {
            uiUtil.SetParent(skill.obj, m_detail.collider.gameObject);
        }

        uiUtil.SetActive(skill.obj, false);

        skill.sprBack = FindComponent<EarthUISprite>(skill.obj.transform, "Skill_Background");
        skill.sprIcon = FindComponent<EarthUISprite>(skill.obj.transform, "Skill_Icon");
        skill.sprIcon.transform.localScale = Vector3.one * 0.98f;
        skill.sprRank = FindComponent<EarthUISprite>(skill.obj.transform, "Skill_Rank");
        skill.labelName = FindComponent<EarthUILabel>(skill.obj.transform, "Skill_Name");

        GameObject sele = FindGameObject(skill.obj.transform, "Selected");
        if (sele != null)
            GameObject.Destroy(sele);

        m_skill.Add(skill);
    }
    /// <summary>
    /// Wraps the cursor instance and finds its number circle and frame. The frame depth defaults to
    /// 21, or one above the panel icon so the frame draws over it; an icon at depth 30 gives 31.
    /// </summary>
    private void GetObjectPartsCursor(bool isFind = false)
    {
        if (m_cursor != null || m_objCursor == null)
            return;
        m_cursor = new CURSOR();
        m_cursor.obj = m_objCursor;

        if (m_cursor.obj.transform == null)
            return;

        uiUtil.SetActive(m_cursor.obj, false);

        m_cursor.objNum = FindGameObject(m_cursor.obj.transform, "Weapon_Panel_Selected_Offset/Circle");
        m_cursor.labelNum = FindComponent<EarthUILabel>(m_cursor.obj.transform, "Weapon_Panel_Selected_Offset/Circle/Number_Label");

        m_cursor.sprFlame = FindComponent<EarthUISprite>(m_cursor.obj.transform, "Weapon_Panel_Selected_Offset/Frame");
        if (m_cursor.sprFlame != null)
        {
            m_cursor.sprFlame.transform.localPosition = Vector3.zero;
            if (!isFind)
            {
                int d = 21;
                if (m_panel.sprIcon != null)
                    d = m_panel.sprIcon.depth + 1;
                uiUtil.SetDepthMin(m_cursor.sprFlame.transform, d);
            }
        }
    }
    /// <summary>
    /// Looks up the label under Offset/Label, falling back to a plain Label child, and parents the
    /// message under the panel button. This needs m_panel, which Init builds first; a configured
    /// panelMsgProperty is applied at this point.
    /// </summary>
    private void GetObjectPartsMsg(bool isFind = false)
    {
        if (m_msg != null || m_objMsg == null)
            return;
        m_msg = new MSG();
        m_msg.obj = m_objMsg;

        if (m_msg.obj.transform == null)
            return;
        uiUtil.SetActive(m_msg.obj, false);
        m_msg.label = FindComponent<EarthUILabel>(m_msg.obj.transform, "Offset/Label");
        if (m_msg.label == null)
        {
            m_msg.label = uiUtil.FindComponent<EarthUILabel>(m_objMsg.transform, "Label");
        }
        uiUtil.SetParent(m_msg.obj, m_panel.collider.gameObject);

        if (this.panelMsgProperty != null)
        {
            m_msg.ApplyProperty(panelMsgProperty);
        }

    }
    #endregion Base

    #region SET

    /// <summary>
    /// Acts only when the value changes. On becoming visible it redraws before activating, so the
    /// first visible frame shows current content; hiding only deactivates the transform.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        bool changed = m_visible != visible;

        if (changed)
        {
            m_visible = visible;

            if (m_visible)
                UpdateIconPanel(false);

            uiUtil.SetActive(base.transform, m_visible);
        }
    }
    #endregion SET

    #region UPDATE

    /// <summary>
    /// Earth.Item.GetItemId reduces the given id to its base item id; when the two differ, the
    /// given id is kept as the equipment id. A null id leaves the icon in its reset state without
    /// starting a draw.
    /// </summary>
    public void UpdateIconPanel(string id, bool nonAnim = false)
    {
        ResetId();
        if (id == null)
            return;
        m_itemId = Earth.Item.GetItemId(id);
        m_equipId = m_itemId != id ? id : null;
        m_infoItem = SingletonMonoBehaviour<dbUser>.instance.GetItem(m_itemId);
        SetCategory();
        StartSetIconPanel(nonAnim);
    }
    /// <summary>
    /// Uses the owned item record directly, taking the item id from its master entry; no equipment
    /// id is set.
    /// </summary>
    public void UpdateIconPanel(infoItem info, bool nonAnim = false)
    {
        ResetId();
        if (info == null)
            return;
        m_infoItem = info;
        m_itemId = m_infoItem.mItem.id;
        SetCategory();
        StartSetIconPanel(nonAnim);
    }
    /// <summary>
    /// Stores the owned equipment and its id, takes the base item id for the item record, and
    /// draws. The base item record is fetched only when that id is not null.
    /// </summary>
    public void UpdateIconPanel(infoEquipmentUnique info, bool nonAnim = false)
    {
        ResetId();
        if (info == null)
            return;
        m_infoEquip = info;
        m_equipId = info.id;
        m_itemId = Earth.Item.GetItemId(m_equipId);
        if (m_itemId != null)
            m_infoItem = SingletonMonoBehaviour<dbUser>.instance.GetItem(m_itemId);
        SetCategory();
        StartSetIconPanel(nonAnim);
    }
    /// <summary>
    /// Looks up the owned equipment for dispSetting.userCode, using the weapon table for WEAPON and
    /// the protector table for any other part, then draws through the equipment overload; a failed
    /// lookup passes null and leaves the icon reset.
    /// </summary>
    public void UpdateIconPanel(eEQUIPMENT_PART part,long id, bool nonAnim = false)
    {
        infoEquipmentUnique info = null;
        if (part == eEQUIPMENT_PART.WEAPON)
            info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(dispSetting.userCode,id);
        else
            info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(dispSetting.userCode , part,id);
        UpdateIconPanel(info,nonAnim);
    }
    /// <summary>
    /// When the orb has both skill entries, the passive id wins because it is assigned second.
    /// </summary>
    public void UpdateIconPanel(infoSkillOrb info, bool nonAnim = false)
    {
        ResetId();
        if (info == null)
            return;
        m_infoSkill = info;

        if (m_infoSkill.mTriggerSkill != null)
            m_itemId = m_infoSkill.mTriggerSkill.id;
        if (m_infoSkill.mPassiveSkill != null)
            m_itemId = m_infoSkill.mPassiveSkill.id;

        if (m_itemId != null)
            m_infoItem = SingletonMonoBehaviour<dbUser>.instance.GetItem(m_itemId);
        SetCategory();
        StartSetIconPanel(nonAnim);
    }
    /// <summary>
    /// Draws for a skill category alone. SetCategory is not called, so the item category stays NONE
    /// and the chosen skill category survives to the icon drawing.
    /// </summary>
    public void UpdateIconPanel(eBATTLE_SKILL_CATEGORY categoty, bool nonAnim = false)
    {
        ResetId();
        m_categorySkill = categoty;
        StartSetIconPanel(nonAnim);
    }
    /// <summary>
    /// Redraws with the current ids, for example after dispSetting has changed.
    /// </summary>
    public void UpdateIconPanel(bool nonAnim = false)
    {
        StartSetIconPanel(nonAnim);
    }

    /// <summary>
    /// Clears every id, record and category and the rarity cache, so nothing from the previous
    /// content leaks into the next draw.
    /// </summary>
    private void ResetId()
    {
        m_itemId = null;
        m_equipId = null;
        m_infoItem = null;
        m_infoEquip = null;
        m_infoSkill = null;
        m_category = eITEMCATEGORY.NONE;
        m_categoryEquip = eEQUIPMENT_PART.PART_MAX;
        m_categorySkill = eBATTLE_SKILL_CATEGORY.EFFECT;
        m_nowRare = 0;
    }

    /// <summary>
    /// Reads the item category from dbItem; for equipment it also reads the part, and for skills
    /// the battle skill category. Trigger skills take their own category, and passives map to
    /// SPEC_BONUS_START when content is 103, else PASSIVE_SHINKA. An id missing from dbItem leaves
    /// NONE and EFFECT. m_categoryEquip is not reset here, only in ResetId.
    /// </summary>
    private void SetCategory()
    {
        m_categorySkill = eBATTLE_SKILL_CATEGORY.EFFECT;
        m_category = eITEMCATEGORY.NONE;
        if (SingletonMonoBehaviour<dbItem>.instance.Is(GetItemId))
        {
            entityItem iteme = SingletonMonoBehaviour<dbItem>.instance.Get(GetItemId);
            m_category = (eITEMCATEGORY)iteme.category;
            if (m_category == eITEMCATEGORY.EQUIPMENT)
            {
                if (SingletonMonoBehaviour<dbEquipment>.instance.Is(GetItemId))
                    m_categoryEquip = SingletonMonoBehaviour<dbEquipment>.instance.Get(GetItemId).position;
            }
            if (m_category == eITEMCATEGORY.SKILL)
            {
                if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(GetItemId))
                {
                    m_categorySkill = (eBATTLE_SKILL_CATEGORY)SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GetItemId).skillCategory;
                }
                else if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(GetItemId))
                {
                    if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(GetItemId).content == 103)//クラスパッシブ
                        m_categorySkill = eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START;
                    else
                        m_categorySkill = eBATTLE_SKILL_CATEGORY.PASSIVE_SHINKA;
                }
            }
        }
    }
    
    /// <summary>
    /// Any pending update coroutine is stopped first, so the latest request wins. New-list icons
    /// search for parts and draw at once; legacy icons draw at once when isEnable is true,
    /// otherwise a coroutine waits for it.
    /// </summary>
    private void StartSetIconPanel(bool nonAnim = false)
    {
        StopSetIconPanel();
        if (useNewList)
        {
            FindThisHaveObject();
            UpdateCor2(nonAnim);
            return;
        }
        if (m_updateCor == null)
        {
            if (isEnable)
            {
                UpdateCor2(nonAnim);
            }
            else
            {
                m_updateCor = UpdateCor(nonAnim);
                CoroutineMng.Start(m_updateCor);
            }
        }
    }
    private void StopSetIconPanel()
    {
        if (m_updateCor != null)
        {
            CoroutineMng.Stop(m_updateCor);
            m_updateCor = null;
        }
    }
    /// <summary>
    /// Polls once per frame until the records exist, draws, and clears its handle so that the next
    /// request can start a new wait.
    /// </summary>
    private IEnumerator UpdateCor(bool nonAnim = false)
    {
        while (!isEnable)
        {
            yield return new WaitForEndOfFrame();
        }
        UpdateCor2(nonAnim);
        m_updateCor = null;
        yield break;
    }
    /// <summary>
    /// One redraw pass. The skill slot tables are recomputed first because UpdateSkill,
    /// UpdateDetailWindow and UpdateCursorPosition read them. Parts are drawn only while visible,
    /// but DispChange always runs, so a hidden icon's parts are switched off. The sweep at the
    /// start clears marks left by earlier calls, and the sweep at the end unloads sprites this pass
    /// did not use.
    /// </summary>
    private void UpdateCor2(bool nonAnim = false)
    {
        ResetSpriteCheckList();

        SetEnableSkillSlot();
        if (m_visible)
        {
            fade = UpdateFadeAuto();
            UpdatePanel();
            UpdateDetail();
            UpdateSkill();
            UpdateCursor();
        }    
        DispChange(nonAnim);
        ResetSpriteCheckList();
    }

    /// <summary>
    /// When visible, it applies the depth floor, shows the panel, and shows the detail strip only
    /// in detail mode. When hidden, it deactivates both. A part is toggled only when its current
    /// state differs.
    /// </summary>
    private void DispChange(bool nonAnim = false)
    {
        if (m_visible)
        {
            uiUtil.SetDepthMin(this.gameObject, dispSetting.depth);

            if (m_panel != null && m_panel.obj.activeSelf != true)
                uiUtil.SetActive(m_panel.obj, true);

            if (m_detail != null && m_detail.obj.activeSelf != true)
                uiUtil.SetActive(m_detail.obj, dispSetting.detailMode);
        }
        else
        {
            if (m_panel != null && m_panel.obj.activeSelf == true)
                uiUtil.SetActive(m_panel.obj, false);

            if (m_detail != null && m_detail.obj.activeSelf == true)
                uiUtil.SetActive(m_detail.obj, false);
        }
    }

    /// <summary>
    /// Blinks the panel background for items whose dbItem rarity is above 3 and that are not faded,
    /// and only while no detail list is attached. Example: an unfaded rarity 4 item blinks; a
    /// rarity 3 item or any faded item does not.
    /// </summary>
    public void UpdateRareBlink()
    {
        if (m_panel == null)
        {
            return;
        }
        if (m_panel.sprPanel == null)
        {
            return;
        }
        int rare = 0;
        if (SingletonMonoBehaviour<dbItem>.instance.Is(GetItemId))
        {
            rare = SingletonMonoBehaviour<dbItem>.instance.Get(GetItemId).rare;
        }

        if (rare > 3 && !fade)
        {
            m_panel.nowblink = true;
        }
        else
        {
            m_panel.nowblink = false;
        }


        if (m_panel.nowblink && detailParentList == null && detailParentList2 == null && detailParentList3 == null)
            m_panel.sprPanel.blinkAnim = true;
        else
            m_panel.sprPanel.blinkAnim = false;
    }
    /// <summary>
    /// The order matters here. UpdatePanelCharaMulti runs before UpdatePanelChara, which skips
    /// itself when a multiplayer face is set, and UpdatePanelHusoku reads the active state of the
    /// set badge that UpdatePanelSet has just written.
    /// </summary>
    private void UpdatePanel()
    {
        if (m_panel == null)
            return;

        UpdatePanelPosition();
        UpdatePanelColider();
        UpdatePanelBack();
        UpdatePanelName();
        UpdatePanelLevel();
        UpdatePanelNew();
        UpdatePanelLock();
        UpdatePanelCount();
        UpdatePanelRare();
        UpdatePanelCharaMulti();
        UpdatePanelChara();
        UpdatePanelIcon();
        UpdatePanelRank();
        UpdatePanelSenyou();
        UpdatePanelSet();
        UpdatePanelHusoku();
        UpdatePanelFade();
        UpdateSexOnlyEquip();
        UpdateRareBlink();
        UpdatePanelEvolveMark();
        UpatePanelFadeAnim();
    }

    /// <summary>
    /// Outside detail mode, moves the panel back under this icon at the origin and unit scale. This
    /// undoes UpdateDetailPosition, which moves it onto the detail button.
    /// </summary>
    private void UpdatePanelPosition()
    {
        if (dispSetting.detailMode)
            return;
        if (m_panel.obj == null)
            return;
        uiUtil.SetParentInSamePanel(m_panel.obj.transform, this.gameObject.transform);
        m_panel.obj.transform.localPosition = Vector3.zero;
        m_panel.obj.transform.localScale = Vector3.one;    
    }
    /// <summary>
    /// Touch is accepted only when it is enabled and the icon is not in detail mode; in detail mode
    /// the detail button takes touches instead.
    /// </summary>
    public void UpdatePanelColider()
    {
        if (m_panel.collider == null)
            return;
        bool acceptTouch = (dispSetting.touchEnable && !dispSetting.detailMode);
        euiButton.SetTouchEventEnable(m_panel.collider.gameObject, acceptTouch);
        m_panel.collider.enabled = acceptTouch;
    }
    /// <summary>
    /// Chooses the background through GetSpritePanelBack, or the paper frame when panelBackPaper is
    /// set. A skill orb set on equipment whose frame name has no "rare" in it uses the set frame
    /// tinted by set type: pink for 1 or 2, green for 3, darker when faded. Every other case is
    /// tinted white, or grey when faded.
    /// </summary>
    private void UpdatePanelBack()
    {
        if (m_panel.sprPanel == null)
            return;
        m_panel.sprPanel.enabled = dispSetting.dispPanelBack;
        bool setLevel = false;
        string spriteName = GetSpritePanelBack(GetItemId);
        if (dispSetting.panelBackPaper)
        {
            spriteName = "pro_btn_item_1st";
        }
        else
        {
            int setType = GetSkillSetType();
            if (setType > 0)
            {
                if (spriteName.Contains("rare") == false)
                {
                    setLevel = true;
                    spriteName = "itemframe_bg_Set";
                    // The none variant is used when touch is off and touchEnableChangeSprite is
                    // on, or in detail mode; && binds tighter than || here.
                    if (!dispSetting.touchEnable && dispSetting.touchEnableChangeSprite || dispSetting.detailMode)
                    {
                        spriteName = "itemframe_bg_Set_none";
                    }
                    if (setType > 1)
                    {
                        if (setType == 2)
                        {
                            if (fade)
                                m_panel.sprPanel.color = new Color(80f / 255f, 65f / 255f, 80f / 255f);
                            else
                                m_panel.sprPanel.color = new Color(255f / 255f, 180f / 255f, 180f / 255f);
                        }
                        else
                        {
                            if (fade)
                                m_panel.sprPanel.color = new Color(65f / 255f, 80f / 255f, 75f / 255f);
                            else
                                m_panel.sprPanel.color = new Color(190f / 255f, 255f / 255f, 200f / 255f);
                        }
                    }
                    else
                    {
                        if (fade)
                            m_panel.sprPanel.color = new Color(80f / 255f, 65f / 255f, 80f / 255f);
                        else
                            m_panel.sprPanel.color = new Color(255f / 255f, 180f / 255f, 180f / 255f);
                    }
                }
            }
        }

        if (!setLevel)
        {
            if (fade)
                m_panel.sprPanel.color = Color.gray;
            else
                m_panel.sprPanel.color = Color.white;
        }

        LoadSpriteAddList(spriteName);
        uiUtil.SetSprite(m_panel.sprPanel, spriteName);
    }
    /// <summary>
    /// The name text comes from GetItemNameString, with the buildup suffix appended separately. Its
    /// position depends on whether an index number is shown, whether a separate number label exists
    /// and, for skills, whether the name has a line break. Without labelNo, the index is appended
    /// as an extra line padded to three digits (index 7 gives No.007); with labelNo it goes there
    /// unpadded as No.7.
    /// </summary>
    public void UpdatePanelName()
    {
        if (m_panel.labelName == null)
            return;
        if (GetItemId == null)
        {
            uiUtil.SetActive(m_panel.labelName.transform, false);
            return;
        }
        uiUtil.SetActive(m_panel.labelName.transform, dispSetting.dispName);
        if (fade)
            m_panel.labelName.color = Color.gray;
        else
            m_panel.labelName.color = Color.white;
        if (m_panel.labelFade != null)
        {
            if (fade)
                m_panel.labelFade.color = Color.gray;
            else
                m_panel.labelFade.color = Color.white;
        }
        string getWord = null;
        string PlusWord = null;
        GetItemNameString(ref getWord,ref PlusWord, dispSetting.dispBuildup);

        if (dispSetting.indexNum > 0)
        {
            if (m_panel.labelNo != null)
            {
                if (GetCategoryItem == eITEMCATEGORY.SKILL)
                {
                    SetLabelMsg(m_panel.labelNo, "No." + dispSetting.indexNum);
                    SetLabelMsg(m_panel.labelName, getWord);
                    m_panel.labelName.text += PlusWord;
                    m_panel.labelName.fontSize = 16;
                    if (!getWord.Contains("\n"))
                        m_panel.labelName.transform.localPosition = new Vector3(0f, -64f);
                    else
                        m_panel.labelName.transform.localPosition = new Vector3(0f, -68f);
                }
                else
                {
                    m_panel.labelName.transform.localPosition = new Vector3(0f, -68f);
                    m_panel.labelName.fontSize = 16;
                    SetLabelMsg(m_panel.labelNo, "No." + dispSetting.indexNum);
                    SetLabelMsg(m_panel.labelName, getWord);
                    m_panel.labelName.text += PlusWord;
                }
            }
            else
            {
                if (GetCategoryItem == eITEMCATEGORY.SKILL)
                {
                    SetLabelMsg(m_panel.labelName, getWord);
                    m_panel.labelName.text += PlusWord + "\nNo." + dispSetting.indexNum.ToString("000");
                    m_panel.labelName.fontSize = 16;
                    if (!getWord.Contains("\n"))
                        m_panel.labelName.transform.localPosition = new Vector3(0f, -55f);
                    else
                        m_panel.labelName.transform.localPosition = new Vector3(0f, -63f);
                }
                else
                {
                    m_panel.labelName.transform.localPosition = new Vector3(0f, -63f);
                    m_panel.labelName.fontSize = 16;
                    SetLabelMsg(m_panel.labelName, getWord);
                    m_panel.labelName.text += PlusWord + "\nNo." + dispSetting.indexNum.ToString("000");
                }
            }
        }
        else
        {
            if (GetCategoryItem == eITEMCATEGORY.SKILL)
            {
                SetLabelMsg(m_panel.labelName, getWord);
                m_panel.labelName.text += PlusWord;
                m_panel.labelName.fontSize = 16;
                if (!getWord.Contains("\n"))
                    m_panel.labelName.transform.localPosition = new Vector3(0f, -78f);
                else
                    m_panel.labelName.transform.localPosition = new Vector3(0f, -63f);
            }
            else
            {
                m_panel.labelName.transform.localPosition = new Vector3(0f, -78f);
                m_panel.labelName.fontSize = 16;
                SetLabelMsg(m_panel.labelName, getWord);
                m_panel.labelName.text += PlusWord;
            }
        }    
    }
    /// <summary>
    /// Shown only for skill orbs with dispLevel set, and hidden whenever an index number is shown.
    /// The text is SYS_NUM_LV with the orb level inserted, prefixed with the [00e000] colour tag at
    /// or above the skill's max level. Example: level 5 of max 5 gets the tag, level 4 does not.
    /// </summary>
    private void UpdatePanelLevel()
    {
        if (m_panel.labelLevel == null)
            return;
        if (GetItemId == null || m_infoSkill == null || !dispSetting.dispLevel)
        {
            uiUtil.SetActive(m_panel.labelLevel.transform, false);
            return;
        }
        bool disp = dispSetting.dispName;
        if (dispSetting.indexNum > 0)
            disp = false;

        uiUtil.SetActive(m_panel.labelLevel.transform, disp);
        if (m_infoSkill != null)
        {
            int maxLv = 0;
            if (m_infoSkill.mPassiveSkill != null)
            {
                maxLv = m_infoSkill.mPassiveSkill.maxLv;
            }
            else if (m_infoSkill.mTriggerSkill != null)
            {
                maxLv = m_infoSkill.mTriggerSkill.maxLv;
            }
            msgMng.instance.InsertMsg("level", m_infoSkill.level);
            string levelText = msgMng.instance.GetMsg("SYS_NUM_LV");
            if (m_infoSkill.level >= maxLv)
            {
                SetLabelMsg(m_panel.labelLevel, "[00e000]" + levelText);
            }
            else
            {
                SetLabelMsg(m_panel.labelLevel, levelText);
            }
            uiUtil.SetActive(m_panel.labelLevel.gameObject, disp);
        }
        if (fade)
            m_panel.labelLevel.color = Color.gray;
        else
            m_panel.labelLevel.color = Color.white;
    }
    /// <summary>
    /// dispNewForced shows the mark in every case; otherwise the mark follows the user's new-item
    /// flag while dispNew is on and there is an item id. Non-skill icons move the mark to (20, 78).
    /// </summary>
    private void UpdatePanelNew()
    {
        if (m_panel.sprNew == null)
            return;
        bool disp = dispSetting.dispNewForced;
        if (disp == false && dispSetting.dispNew && GetItemId != null)
        {
            disp = SingletonMonoBehaviour<dbUser>.instance.IsNewItem(GetItemId);
        }

        uiUtil.SetActive(m_panel.sprNew.transform, disp);
        if (GetCategoryItem != eITEMCATEGORY.SKILL)
        {
            m_panel.sprNew.transform.localPosition = new Vector3(20f, 78f);
        }

        if (fade)
            m_panel.sprNew.color = Color.gray;
        else
            m_panel.sprNew.color = Color.white;
    }
    /// <summary>
    /// The lock mark follows the favorite count of the owned equipment, or else of the skill orb;
    /// an icon with neither record never shows it. Skills place it slightly higher.
    /// </summary>
    private void UpdatePanelLock()
    {
        if (m_panel.sprLock == null)
            return;
        bool disp = false;
        if (dispSetting.dispFavorite)
        {
            if (m_infoEquip != null)
                disp = m_infoEquip.favorite > 0;
            else if (m_infoSkill != null)
                disp = m_infoSkill.favorite > 0;
        }

        uiUtil.SetActive(m_panel.sprLock.transform, disp);
        if (GetCategoryItem == eITEMCATEGORY.SKILL)
        {
            m_panel.sprLock.transform.localPosition = new Vector3(-78f, 10f);
        }
        else
        {
            m_panel.sprLock.transform.localPosition = new Vector3(-78f, 0f);
        }
    }
    /// <summary>
    /// Hidden when counts are off, and for equipment and skills when countNum is negative. A
    /// countNum of 0 or more wins over the owned stack size. The backing plate widens with the
    /// number: 7 gives a width of 128, 42 gives 158 and 150 gives 188.
    /// </summary>
    private void UpdatePanelCount()
    {
        if (m_panel.sprCount == null || m_panel.labelCount == null)
            return;
        if (dispSetting.dispCount == false)
        {
            uiUtil.SetActive(m_panel.sprCount.transform, false);
            uiUtil.SetActive(m_panel.labelCount.transform, false);
            return;
        }
        if (dispSetting.countNum < 0 &&
            (GetCategoryItem == eITEMCATEGORY.EQUIPMENT || GetCategoryItem == eITEMCATEGORY.SKILL))
        {
            uiUtil.SetActive(m_panel.sprCount.transform, false);
            uiUtil.SetActive(m_panel.labelCount.transform, false);
            return;
        }
        uiUtil.SetActive(m_panel.sprCount.transform, dispSetting.dispCount);
        uiUtil.SetActive(m_panel.labelCount.transform, dispSetting.dispCount);
        int count = 0;
        if (dispSetting.countNum > -1)
        {
            count = dispSetting.countNum;
        }
        else if (m_infoItem != null)
        {
            count = m_infoItem.num;
        }
        msgMng.instance.InsertMsg("num", count);

        uiUtil.SetLabelMsg(m_panel.labelCount, "SYS_NUM_3");
        if (count < 10)
        {
            m_panel.sprCount.SetDimensions(128, 64);
        }
        else if (count < 100)
        {
            m_panel.sprCount.SetDimensions(158, 64);
        }
        else
        {
            m_panel.sprCount.SetDimensions(188, 64);
        }
        if (GetCategoryItem != eITEMCATEGORY.SKILL)
        {
            m_panel.sprCount.transform.localPosition = new Vector3(144f, -40f);
            m_panel.labelCount.transform.localPosition = new Vector3(108f, -22f);
        }
        if (fade)
        {
            m_panel.sprCount.color = Color.gray;
            m_panel.labelCount.color = Color.gray;
        }
        else
        {
            m_panel.sprCount.color = Color.white;
            m_panel.labelCount.color = Color.white;
        }
    }
    /// <summary>
    /// Hidden for skills, for a category whose value is 0, and when dispRare is off. With
    /// dispEvolved, the evolution target's id is passed to GetSpriteNameRare when one exists;
    /// otherwise the equipment or item id is passed. The star is then placed at the top-left
    /// corner.
    /// </summary>
    private void UpdatePanelRare()
    {
        if (m_panel.sprRare == null)
            return;
        if (GetCategoryItem == eITEMCATEGORY.SKILL || dispSetting.dispRare == false || GetCategoryItem == 0)
        {
            uiUtil.SetActive(m_panel.sprRare.transform, false);
            return;
        }
        uiUtil.SetActive(m_panel.sprRare.transform, true);

        string rareSpriteName = null;
        if (GetEquipId != null)
        {
            if (dispSetting.dispEvolved)
            {
                string getEvolveId = null;
                if (GetCategoryEquip == eEQUIPMENT_PART.WEAPON)
                {
                    if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(GetEquipId))
                    {
                        entityEquipmentWeapon ew = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(GetEquipId);
                        getEvolveId = ew.evolutionId;
                    }
                }
                else
                {
                    if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(GetEquipId))
                    {
                        entityEquipmentProtectors ep = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(GetEquipId, GetCategoryEquip);
                        getEvolveId = ep.evolutionId;
                    }
                }
                if (getEvolveId != null)
                    rareSpriteName = GetSpriteNameRare(getEvolveId, 0);
            }

            if (rareSpriteName == null)
                rareSpriteName = GetSpriteNameRare(GetEquipId, 0);
        }
        else
        {
            rareSpriteName = GetSpriteNameRare(GetItemId, 0);
        }

        LoadSpriteAddList(rareSpriteName);
        uiUtil.SetSprite(m_panel.sprRare, rareSpriteName);

        if (fade)
            m_panel.sprRare.color = Color.gray;
        else
            m_panel.sprRare.color = Color.white;

        m_panel.sprRare.transform.localPosition = new Vector3(-74f, 74f);
    }
    /// <summary>
    /// Shows which party member has this equipment, or the equipment behind a skill orb, equipped.
    /// If no one has it equipped, the badge shows which member wears it for looks, drawn green and
    /// labelled SYS_ICON_LOOKS. An accessory in slot 1 or 2 inserts that slot number into
    /// SYS_ICON_EQUIP.
    /// </summary>
    private void UpdatePanelChara()
    {
        if (m_panel.objChara == null || this.dispSetting.MultiPlayerFace != null)
            return;
        if (dispSetting.dispFace == false || (m_infoEquip == null && m_infoSkill == null))
        {
            uiUtil.SetActive(m_panel.objChara.transform, false);
            return;
        }
        int acceNum = 0;
        entityMember entMem = GetEquipCharacter(out acceNum);
        bool looks = false;
        if (entMem == null)
        {
            entMem = GetEquipCharacterLooks();
            if (entMem != null)
            {
                looks = true;
            }
        }
        if (entMem == null)
        {
            uiUtil.SetActive(m_panel.objChara.transform, false);
            return;
        }
        uiUtil.SetActive(m_panel.objChara.transform, true);
        uiUtil.SetSprite(m_panel.sprChara, entMem.faceImage, true);
        uiUtil.SetLabelMsg(m_panel.labelChara, entMem.name);
        if (looks)
        {
            uiUtil.SetLabelMsg(m_panel.labelCharaNum, "SYS_ICON_LOOKS");
            m_panel.objChara.color = new Color(0f, 200f / 255f, 0f);
        }
        else
        {
            if (acceNum > 0)
                msgMng.instance.InsertMsg("num", acceNum);
            uiUtil.SetLabelMsg(m_panel.labelCharaNum, "SYS_ICON_EQUIP");
            m_panel.objChara.color = Color.white;
        }

        bool otherPos = false;
        // The badge moves to a different place while the skill detail scene is active.
        euiSkillDetail skillDetail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillDetail>();
        if (skillDetail != null)
        {
            if (skillDetail.IsActive())
            {
                m_panel.objChara.transform.localPosition = new Vector3(360f, -286f);
                otherPos = true;
            }
        }
        if (otherPos == false)
        {
            m_panel.objChara.transform.transform.localPosition = new Vector3(30f, -7f);
        }

        // With a chosen member (EquipMemberNumber of 0 or more), members other than that one are
        // drawn dimmed and the chosen member is highlighted; without one, plain colours are used.
        if (dispSetting.EquipMemberNumber > -1)
        {
            if (entMem.partyorder != dispSetting.EquipMemberNumber)
            {
                if (looks)
                {
                    m_panel.objChara.color = new Color(0f, 105f / 255f, 0f);
                    m_panel.sprChara.color = Color.gray;
                    m_panel.labelChara.color = Color.white;
                    m_panel.sprCharaBack.color = new Color(0f, 140f / 255f, 72f / 255f);
                    m_panel.labelCharaNum.color = new Color(150f / 255f, 150f / 255f, 0f);
                }
                else
                {
                    m_panel.objChara.color = Color.gray;
                    m_panel.sprChara.color = Color.gray;
                    m_panel.labelChara.color = Color.white;
                    m_panel.sprCharaBack.color = Color.gray;
                    m_panel.labelCharaNum.color = new Color(70f / 255f, 115f / 255f, 130f / 255f);
                }
            }
            else
            {
                if (looks)
                {
                    m_panel.sprChara.color = Color.white;
                    m_panel.labelChara.color = Color.cyan;
                    m_panel.sprCharaBack.color = new Color(0f, 1f, 108f / 255f);
                    m_panel.labelCharaNum.color = Color.yellow;
                }
                else
                {
                    m_panel.sprChara.color = Color.white;
                    m_panel.labelChara.color = Color.yellow;
                    m_panel.sprCharaBack.color = Color.white;
                    m_panel.labelCharaNum.color = new Color(150f / 255f, 194f / 255f, 255f / 255f);
                }
            }
        }
        else
        {
            if (looks)
            {
                m_panel.sprChara.color = Color.white;
                m_panel.labelChara.color = Color.white;
                m_panel.sprCharaBack.color = new Color(0f, 1f, 108f / 255f);
                m_panel.labelCharaNum.color = Color.yellow;
            }
            else
            {
                m_panel.sprChara.color = Color.white;
                m_panel.labelChara.color = Color.white;
                m_panel.sprCharaBack.color = Color.white;
                m_panel.labelCharaNum.color = new Color(150f / 255f, 194f / 255f, 255f / 255f);
            }
        }

    }
    /// <summary>
    /// Skills use the dbItem icon file when one is set, the class skill icon for the special file
    /// name, and the category icon when there is no file or no dbItem entry. Other items use the
    /// icon file or, without one, the item id as the sprite name. Scale is 2 for skills and
    /// equipment and 1.7 for other items, in an 80 by 80 widget.
    /// </summary>
    private void UpdatePanelIcon()
    {
        if (m_panel.sprIcon == null)
            return;
        if (GetCategoryItem == eITEMCATEGORY.SKILL)
        {
            if (SingletonMonoBehaviour<dbItem>.instance.Is(GetItemId))
            {
                string iconName = SingletonMonoBehaviour<dbItem>.instance.Get(GetItemId).iconFilename;
                if (iconName == FileNameClassSkill)
                {
                    uiUtil.SetClassSkillIcon(m_panel.sprIcon.transform, fade);
                }
                else if (iconName != null)
                {
                    LoadSpriteAddList(iconName);
                    uiUtil.SetSprite(m_panel.sprIcon, iconName);
                }
                else
                {
                    uiUtil.SetSkillIcon(m_panel.sprIcon.transform, GetCategorySkill, fade);
                }
            }
            else
            {
                uiUtil.SetSkillIcon(m_panel.sprIcon.transform, GetCategorySkill, fade);
            }
            m_panel.sprIcon.transform.localPosition = new Vector3(0f, 0f);
            m_panel.sprIcon.transform.localScale = Vector3.one * 2f;
            m_panel.sprIcon.SetDimensions(80, 80);
        }
        else
        {
            if (SingletonMonoBehaviour<dbItem>.instance.Is(GetItemId))
            {
                string iconName = SingletonMonoBehaviour<dbItem>.instance.Get(GetItemId).iconFilename;
                if (iconName != null)
                {
                    LoadSpriteAddList(iconName);
                }
                else
                {
                    iconName = GetItemId;
                }
                uiUtil.SetSprite(m_panel.sprIcon, iconName);
            }
            m_panel.sprIcon.transform.localPosition = new Vector3(0f, -2f);

            if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT)
                m_panel.sprIcon.transform.localScale = Vector3.one * 2f;
            else
                m_panel.sprIcon.transform.localScale = Vector3.one * 1.7f;

            m_panel.sprIcon.SetDimensions(80, 80);
        }
        if (fade)
            m_panel.sprIcon.color = Color.gray;
        else
            m_panel.sprIcon.color = Color.white;
    }
    /// <summary>
    /// Shown only for skills drawn with the category or class skill icon; a named icon hides it.
    /// The rank comes from the passive entry when there is one, else from the trigger entry, else
    /// it is 0.
    /// </summary>
    private void UpdatePanelRank()
    {
        if (m_panel.sprRank == null)
            return;
        if (GetCategoryItem != eITEMCATEGORY.SKILL || SingletonMonoBehaviour<dbItem>.instance.Is(GetItemId) == false)
        {
            uiUtil.SetActive(m_panel.sprRank.transform, false);
            return;
        }
        if (SingletonMonoBehaviour<dbItem>.instance.Get(GetItemId).iconFilename != null && SingletonMonoBehaviour<dbItem>.instance.Get(GetItemId).iconFilename != FileNameClassSkill)
        {
            uiUtil.SetActive(m_panel.sprRank.transform, false);
            return;
        }
        uiUtil.SetActive(m_panel.sprRank.transform, true);
        int rank = 0;
        if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(GetItemId))
        {
            rank = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GetItemId).skillRank;
        }
        if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(GetItemId))
        {
            rank = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(GetItemId).skillRank;
        }
        uiUtil.SetSkillIconRank(m_panel.sprRank.transform, rank, fade);

        if (fade)
            m_panel.sprRank.color = Color.gray;
        else
            m_panel.sprRank.color = Color.white;
    }
    /// <summary>
    /// For skills with dispSenyou set, a trigger skill shows its equipment category badge, and a
    /// passive with content 103 shows the shield badge, tinted light blue when not faded. Only
    /// categories strictly between NONE and PART_MAX are shown. The badge rises from y -46 to -20
    /// when an index number is shown.
    /// </summary>
    private void UpdatePanelSenyou()
    {
        if (m_panel.objSenyou == null)
            return;
        eEQUIPMENT_CATEGORY cat = eEQUIPMENT_CATEGORY.NONE;
        if (GetCategoryItem == eITEMCATEGORY.SKILL)
        {
            if (dispSetting.dispSenyou && SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(GetItemId))
            {
                cat = (eEQUIPMENT_CATEGORY)SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GetItemId).equipmentCategory;
            }
            else if (dispSetting.dispSenyou && SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(GetItemId) && SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(GetItemId).content == 103)
            {
                cat = eEQUIPMENT_CATEGORY.SHIELD;
            }
        }
        if (cat > eEQUIPMENT_CATEGORY.NONE && cat < eEQUIPMENT_CATEGORY.PART_MAX)
        {
            string spriteName = GetSpriteEquipIcon(cat);
            LoadSpriteAddList(spriteName);
            SetSprite(m_panel.sprSenyou, spriteName);
            uiUtil.SetActive(m_panel.objSenyou.transform, true);
            if (dispSetting.indexNum > 0)
                m_panel.objSenyou.transform.localPosition = new Vector3(-68f, -20f);
            else
                m_panel.objSenyou.transform.localPosition = new Vector3(-68f, -46f);
        }
        else
        {
            uiUtil.SetActive(m_panel.objSenyou.transform, false);
        }

        if (fade)
        {
            m_panel.objSenyou.color = Color.gray;
            m_panel.sprSenyou.color = Color.gray;
        }
        else
        {
            if (cat == eEQUIPMENT_CATEGORY.SHIELD)
            {
                m_panel.objSenyou.color = new Color(140f / 255f, 230f / 255f, 1f);
            }
            else
                m_panel.objSenyou.color = Color.white;
            m_panel.sprSenyou.color = Color.white;
        }
    }
    /// <summary>
    /// The badge shows only for a skill orb set on equipment. Types 1 and 2 show SYS_MAIN on
    /// set_window01, and type 3 shows SYS_SUB on set_window02.
    /// </summary>
    private void UpdatePanelSet()
    {
        if (m_panel.sprSet == null)
            return;
        bool showSet = false;
        if (dispSetting.dispSet)
        {

            int setType = GetSkillSetType();
            if (setType > 0)
            {
                showSet = true;
                string setNo = null;
                string Sprite = "set_window01";
                if (setType > 1)
                {
                    if (setType == 2)
                        setNo = msgMng.instance.GetMsg("SYS_MAIN");
                    else
                    {
                        setNo = msgMng.instance.GetMsg("SYS_SUB");
                        Sprite = "set_window02";
                    }
                }

                if (setNo == null)
                    setNo = msgMng.instance.GetMsg("SYS_MAIN");
                uiUtil.SetLabelMsg(m_panel.labelSet, setNo);
                LoadSpriteAddList(Sprite);
                uiUtil.SetSprite(m_panel.sprSet.transform, Sprite);
            }
        }
        uiUtil.SetActive(m_panel.sprSet.transform, showSet);
    }
    /// <summary>
    /// Shown only when the set badge is hidden, a rank limit is given, and the skill's rank is
    /// above that limit. Example: with a limit of 2, rank 3 shows the badge and rank 2 does not.
    /// </summary>
    private void UpdatePanelHusoku()
    {
        if (m_panel.sprHusoku == null || m_panel.labelHusoku == null)
            return;
        if (m_panel.sprSet.gameObject.activeSelf || dispSetting.rankLimit < 0)
        {
            uiUtil.SetActive(m_panel.sprHusoku.transform, false);
            return;
        }
        int rank = 0;
        if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(GetItemId))
        {
            rank = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GetItemId).skillRank;
        }
        if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(GetItemId))
        {
            rank = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(GetItemId).skillRank;
        }
        uiUtil.SetActive(m_panel.sprHusoku.transform, dispSetting.rankLimit < rank);

        if (fade)
        {
            m_panel.labelHusoku.color = Color.gray;
            m_panel.sprHusoku.color = Color.gray;
        }
        else
        {
            m_panel.labelHusoku.color = Color.white;
            m_panel.sprHusoku.color = Color.white;
        }
    }
   
    /// <summary>
    /// Keeps the cross-fade copy of the name the same shade as the name itself.
    /// </summary>
    private void UpdatePanelFade()
    {
        if (m_panel.labelFade == null)
        {
            return;
        }

        if (fade)
            m_panel.labelFade.color = Color.gray;
        else
            m_panel.labelFade.color = Color.white;
    }
    
    /// <summary>
    /// Shows the message only when GetEquipOnlySex finds a restriction that does not match the
    /// chosen member. A value of 1 inserts SYS_MALE and 2 inserts SYS_FEMALE into
    /// SYS_ITEM_DETL_0106. The font is 46 in detail layouts and 36 otherwise. The label is left
    /// alone when a panelMsgProperty has configured it.
    /// </summary>
    private void UpdateSexOnlyEquip()
    {
        if (m_msg == null)
            return;
        if (m_msg.label == null || m_msg.obj == null)
            return;
        if (panelMsgProperty != null)
            return;
        int sex = GetEquipOnlySex(true);
        uiUtil.SetActive(m_msg.obj, (sex != 0));
        if (sex != (int)0)
        {
            if (sex == 1)
            {
                msgMng.instance.InsertMsg("msg", "SYS_MALE", eMsgKind.NONE);
            }
            if (sex == 2)
            {
                msgMng.instance.InsertMsg("msg", "SYS_FEMALE", eMsgKind.NONE);
            }
            uiUtil.SetLabelMsg(m_msg.label, "SYS_ITEM_DETL_0106");
        }
        if (dispSetting.detailMode || dispSetting.detailLongForced)
        {
            m_msg.label.fontSize = 46;
        }
        else
        {
            m_msg.label.fontSize = 36;
        }
    }
    /// <summary>
    /// Returns the item's dbEquipment sex value, or 0 when the feature is off or there is no id.
    /// With fadeCheck it also returns 0 when no member is chosen or when the chosen member's avatar
    /// sex equals the restriction, so a non-zero result means a mismatch. UpdateFadeAuto and
    /// UpdateSexOnlyEquip both call it this way.
    /// </summary>
    private int GetEquipOnlySex(bool fadeCheck = false)
    {
        if (m_useSexOnlyEquip == false || GetItemId == null)
            return 0;
        int sex = 0;
        if (dbEquipment.instance.Is(GetItemId))
        {
            sex = dbEquipment.instance.Get(GetItemId).sex;
        }
        if (fadeCheck)
        {
            if (sex != (int)0)
            {
                if (dispSetting.EquipMemberNumber > -1)
                {
                    entityMember em = dbMember.instance.GetUser(1, dispSetting.EquipMemberNumber);
                    if (em != null)
                    {
                        if (sex == em.avatarDesc.sex)
                        {
                            sex = 0;
                        }
                    }
                }
                else
                {
                    sex = 0;
                }
            }
        }
        return sex;
    }

    /// <summary>
    /// Shows the given multiplayer face and name on the character badge, or hides the badge when no
    /// face is set so that UpdatePanelChara can decide afterwards.
    /// </summary>
    private void UpdatePanelCharaMulti()
    {
        if (m_panel.objChara == null)
            return;
        if (this.dispSetting.MultiPlayerFace == null)
        {
            uiUtil.SetActive(m_panel.objChara.transform, false);
            return;
        }

        uiUtil.SetActive(m_panel.objChara.transform, true);
        uiUtil.SetSprite(m_panel.sprChara, this.dispSetting.MultiPlayerFace, true);
        uiUtil.SetLabelMsg(m_panel.labelChara, this.dispSetting.MultiPlayerFaceName);
        m_panel.objChara.transform.transform.localPosition = new Vector3(30f, 30f);        
    }
    /// <summary>
    /// Derives an evolution count from the last character of the equipment id: a capital letter
    /// gives its position in the alphabet, so A gives 1 and C gives 3; any other final character
    /// shows nothing. The mark uses evolve_star with a red label when the equipment has a further
    /// evolution, else evolve_star_max with a green label.
    /// </summary>
    private void UpdatePanelEvolveMark()
    {
        if (m_panel.objEvoMark == null)
            return;

        int evoMark = 0;
        if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT && !string.IsNullOrEmpty(GetEquipId))
        {
            int len = GetEquipId.Length;
            char evo = GetEquipId[len - 1];
            if (evo >= 'A' && evo <= 'Z')
            {
                evoMark = 1;
                // The loop adds the letter's offset from A. It always finds a match because evo
                // has already been checked to lie between A and Z.
                for (int i = 0; i < 26; i++)
                {
                    if (evo == 'A' + i)
                    {
                        evoMark += i;
                        break;
                    }
                }
            }
        }
        if (evoMark > 0)
        {
            uiUtil.SetActive(m_panel.objEvoMark, true);
            uiUtil.SetLabelNum(m_panel.labelEvoMark, evoMark);
            bool isEvoRightNow = false;
            if (GetCategoryEquip == eEQUIPMENT_PART.WEAPON)
            {
                if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(GetEquipId))
                {
                    entityEquipmentWeapon ew = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(GetEquipId);
                    isEvoRightNow = ew.evolutionId != null;
                }
            }
            else
            {
                if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(GetEquipId))
                {
                    entityEquipmentProtectors ep = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(GetEquipId, GetCategoryEquip);
                    isEvoRightNow = ep.evolutionId != null;
                }
            }
            if (isEvoRightNow)
            {
                LoadSpriteAddList("evolve_star");
                uiUtil.SetSprite(m_panel.sprEvoMark, "evolve_star");
                uiUtil.SetLabelColor(m_panel.labelEvoMark, new Color(1f, 64f / 255f, 64f / 255f));
            }
            else
            {
                LoadSpriteAddList("evolve_star_max");
                uiUtil.SetSprite(m_panel.sprEvoMark, "evolve_star_max");
                uiUtil.SetLabelColor(m_panel.labelEvoMark, Color.green);
            }
        }
        else
        {
            uiUtil.SetActive(m_panel.objEvoMark, false);
        }
    }

    /// <summary>
    /// Advances the cross-fade only when a label callback was given and the fade component exists.
    /// </summary>
    private void UpatePanelFadeAnim()
    {
        if (useFadeLabel == null || m_pointFadeAnim == null)
        {
            return;
        }

        this.m_pointFadeAnim.UpdateProc();
    }
    /// <summary>
    /// Runs only in detail mode. The panel is moved into the strip first, then the window and each
    /// text part are drawn.
    /// </summary>
    private void UpdateDetail()
    {
        if (m_detail == null)
            return;
        if (!dispSetting.detailMode)
            return;

        UpdateDetailPosition();
        UpdateDetailWindow();
        UpdateDetailEqName();
        UpdateDetailEqCategory();
        UpdateDetailSkName();
        UpdateDetailSkCT();
        UpdateDetailSkLv();
        UpdateDetailSkEx();
    }
    /// <summary>
    /// Reparents the panel onto the detail button and shrinks it, hiding the name, count and level
    /// because the strip shows them instead. Only the skill block or the equipment block, whichever
    /// matches the category, stays active.
    /// </summary>
    private void UpdateDetailPosition()
    {
        if (m_panel != null)
        {
            uiUtil.SetParent(m_panel.obj.transform, m_detail.collider.transform);
            m_panel.obj.transform.localPosition = new Vector3(-195f, 3f);
            m_panel.obj.transform.localScale = Vector3.one * 0.84f;
            if (m_panel.sprPanel != null)
                m_panel.sprPanel.enabled = true;
            if (m_panel.labelName != null)
                uiUtil.SetActive(m_panel.labelName.transform, false);
            if (m_panel.sprCount != null)
                uiUtil.SetActive(m_panel.sprCount.transform, false);
            if (m_panel.labelCount != null)
                uiUtil.SetActive(m_panel.labelCount.transform, false);
            if (m_panel.labelLevel != null)
                uiUtil.SetActive(m_panel.labelLevel.transform, false);
        }

        if (m_detail != null)
        {
            if (GetCategoryItem == eITEMCATEGORY.SKILL)
            {
                if (m_detail.objSk != null)
                    uiUtil.SetActive(m_detail.objSk, true);
                if (m_detail.objEq != null)
                    uiUtil.SetActive(m_detail.objEq, false);
            }
            else
            {
                if (m_detail.objSk != null)
                    uiUtil.SetActive(m_detail.objSk, false);
                if (m_detail.objEq != null)
                    uiUtil.SetActive(m_detail.objEq, true);
            }
        }
    }
    /// <summary>
    /// Armour in the short layout gets a narrow window, collider and panel placement. Everything
    /// else gets the wide window, made taller when there are more than three skill slots: 978 by
    /// 270 instead of 978 by 200. The weapon background is the default; armour and passive-type
    /// skills use the armour one.
    /// </summary>
    private void UpdateDetailWindow()
    {
        if (m_detail.sprWin == null)
            return;
        if (fade)
            m_detail.sprWin.color = Color.gray;
        else
            m_detail.sprWin.color = Color.white;
        if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT && GetCategoryEquip != eEQUIPMENT_PART.WEAPON && !dispSetting.detailLongForced)
        {
            m_detail.sprWin.SetDimensions(482, 272);
            m_detail.collider.center = new Vector3(-3f, -16f);
            m_detail.collider.size = new Vector3(246f, 130f);
            if (m_panel != null)
            {
                m_panel.obj.transform.localPosition = new Vector3(-68f, -33f);
                m_panel.obj.transform.localScale = Vector3.one * 0.8f;
            }
            if (m_detail.objEq != null)
            {
                m_detail.objEq.transform.localPosition = new Vector3(156f, -33f);
                if (m_detail.eqLabelName != null)
                {
                    m_detail.eqLabelName.fontSize = 20;
                    m_detail.eqLabelName.SetDimensions(178, 50);
                }
                if (m_detail.eqSprCategory != null)
                    m_detail.eqSprCategory.transform.localPosition = new Vector3(-250f, 60f);
            }
        }
        else
        {


            if (m_skillSlotCount > 3)
            {
                m_detail.sprWin.SetDimensions(978, 270);
                m_detail.collider.center = new Vector3(0f, -14f);
                m_detail.collider.size = new Vector3(490f, 130f);
            }
            else
            {
                m_detail.sprWin.SetDimensions(978, 200);
                m_detail.collider.center = new Vector3(0f, 0f);
                m_detail.collider.size = new Vector3(490f, 100f);
            }
            if (m_detail.objEq != null)
            {
                m_detail.objEq.transform.localPosition = new Vector3(116f, -35f);
                if (m_detail.eqLabelName != null)
                {
                    m_detail.eqLabelName.fontSize = 22;
                    m_detail.eqLabelName.SetDimensions(340, 50);
                }
                if (m_detail.eqSprCategory != null)
                    m_detail.eqSprCategory.transform.localPosition = new Vector3(-250f, 60f);
            }
        }
        string Sprite = "yk_weapon_list_background_Weapon";
        if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT)
        {
            if (GetCategoryEquip != eEQUIPMENT_PART.WEAPON)
                Sprite = "yk_weapon_list_background_Armor";
        }
        if (GetCategoryItem == eITEMCATEGORY.SKILL)
        {
            if (GetCategorySkill == eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START ||
                GetCategorySkill == eBATTLE_SKILL_CATEGORY.PASSIVE_SHINKA)
                Sprite = "yk_weapon_list_background_Armor";
        }

        LoadSpriteAddList(Sprite);
        uiUtil.SetSprite(m_detail.sprWin, Sprite);

        euiButton.SetTouchEventEnable(m_detail.collider.gameObject, dispSetting.touchEnable);
        m_detail.sprWin.enabled = dispSetting.dispDetailBack;
    }
    /// <summary>
    /// Shows the equipment name with its buildup suffix; it is hidden for skills, which use
    /// skLabelName instead.
    /// </summary>
    public void UpdateDetailEqName()
    {
        if (m_detail.eqLabelName == null)
            return;
        if (GetCategoryItem == eITEMCATEGORY.SKILL)
        {
            uiUtil.SetActive(m_detail.eqLabelName.transform, false);
            return;
        }
        uiUtil.SetActive(m_detail.eqLabelName.transform, true);
        if (fade)
            m_detail.eqLabelName.color = Color.gray;
        else
            m_detail.eqLabelName.color = Color.white;

        string getWord = null;
        string PlusWord = null;
        GetItemNameString(ref getWord, ref PlusWord, dispSetting.dispBuildup);
        SetLabelMsg(m_detail.eqLabelName, getWord);
        m_detail.eqLabelName.text += PlusWord;
    }
    /// <summary>
    /// Shows the equipment category icon from the dbEquipment category. A category outside the
    /// known range yields a null sprite name, which LoadSpriteAddList ignores.
    /// </summary>
    private void UpdateDetailEqCategory()
    {
        if (m_detail.eqSprCategory == null)
            return;
        if (GetCategoryItem != eITEMCATEGORY.EQUIPMENT)
        {
            uiUtil.SetActive(m_detail.eqSprCategory.transform, false);
            return;
        }
        uiUtil.SetActive(m_detail.eqSprCategory.transform, true);
        if (fade)
            m_detail.eqSprCategory.color = Color.gray;
        else
            m_detail.eqSprCategory.color = Color.white;

        if (SingletonMonoBehaviour<dbEquipment>.instance.Is(GetItemId))
        {
            entityEquipment ent = SingletonMonoBehaviour<dbEquipment>.instance.Get(GetItemId);

            eEQUIPMENT_CATEGORY cat = (eEQUIPMENT_CATEGORY)ent.category;
            string spriteName = GetSpriteEquipIcon(cat);
            LoadSpriteAddList(spriteName);
            SetSprite(m_detail.eqSprCategory, spriteName);
        }
    }
    /// <summary>
    /// The skill name is the message for the item id; it is hidden for non-skills.
    /// </summary>
    private void UpdateDetailSkName()
    {
        if (m_detail.skLabelName == null)
            return;
        if (GetCategoryItem != eITEMCATEGORY.SKILL)
        {
            uiUtil.SetActive(m_detail.skLabelName.transform, false);
            return;
        }
        uiUtil.SetActive(m_detail.skLabelName.transform, true);

        if (fade)
            m_detail.skLabelName.color = Color.gray;
        else
            m_detail.skLabelName.color = Color.white;

        SetLabelMsg(m_detail.skLabelName, GetItemId);
    }
    /// <summary>
    /// PASSIVE_SHINKA skills show a dash. SPEC_BONUS_START passives read their trigger through
    /// skillAction, and other skills use their own trigger entry. The recast time is taken at the
    /// orb's level when there is an orb, truncated to a whole number, and inserted as s into
    /// SYS_RETIME_4; without a trigger it shows 0.
    /// </summary>
    private void UpdateDetailSkCT()
    {
        if (m_detail.skObjCt == null)
            return;
        if (GetCategoryItem != eITEMCATEGORY.SKILL)
        {
            uiUtil.SetActive(m_detail.skObjCt.transform, false);
            return;
        }
        uiUtil.SetActive(m_detail.skObjCt.transform, true);

        if (fade)
        {
            if (m_detail.skLabelCt != null)
                m_detail.skLabelCt.color = Color.gray;
            if (m_detail.skNumCt != null)
                m_detail.skNumCt.color = Color.gray;
            if (m_detail.skSprCt != null)
                m_detail.skSprCt.color = Color.gray;
        }
        else
        {
            if (m_detail.skLabelCt != null)
                m_detail.skLabelCt.color = Color.white;
            if (m_detail.skNumCt != null)
                m_detail.skNumCt.color = Color.white;
            if (m_detail.skSprCt != null)
                m_detail.skSprCt.color = Color.white;
        }

        if (GetCategorySkill == eBATTLE_SKILL_CATEGORY.PASSIVE_SHINKA)
        {
            uiUtil.SetLabelMsg(m_detail.skNumCt, "ー");
            return;
        }
        double time = 0;
        entityTriggerSkill trigger = null;
        if (GetCategorySkill == eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START && SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(GetItemId))
        {
            trigger = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(GetItemId).skillAction);
        }
        else if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(GetItemId))
        {
            trigger = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GetItemId);
        }
        if (trigger != null)
        {
            if (m_infoSkill != null)
                time = trigger.GetRecastTimeWithLevel(m_infoSkill.level);
            else
                time = trigger.recastTime;
            time = ToRoundDown(time, 0);
        }

        msgMng.instance.InsertMsg("s", "" + time);
        uiUtil.SetLabelMsg(m_detail.skNumCt, "SYS_RETIME_4");
    }
    /// <summary>
    /// The level line is shown only for skill orbs; a skill shown by id alone has no level.
    /// </summary>
    private void UpdateDetailSkLv()
    {
        if (m_detail.skNumLevel == null)
            return;
        if (GetCategoryItem != eITEMCATEGORY.SKILL || m_infoSkill == null)
        {
            uiUtil.SetActive(m_detail.skNumLevel.transform, false);
            return;
        }
        uiUtil.SetActive(m_detail.skNumLevel.transform, true);

        if (fade)
            m_detail.skNumLevel.color = Color.gray;
        else
            m_detail.skNumLevel.color = Color.white;
        msgMng.instance.InsertMsg("level", m_infoSkill.level);
        SetLabelMsg(m_detail.skNumLevel, "SYS_NUM_LV");
    }
    /// <summary>
    /// The description uses a fixed yellow, or a darker yellow when faded. Its message id comes
    /// from the equipment id when there is one, else from the item id.
    /// </summary>
    private void UpdateDetailSkEx()
    {
        if (m_detail.skLabelEx == null)
            return;
        if (GetCategoryItem != eITEMCATEGORY.SKILL)
        {
            uiUtil.SetActive(m_detail.skLabelEx.transform, false);
            return;
        }
        uiUtil.SetActive(m_detail.skLabelEx.transform, true);
        if (fade)
        {
            m_detail.skLabelEx.color = new Color(150f / 255f, 110f / 255f, 0f / 255f);
            if (m_detail.skSprEx != null)
                m_detail.skSprEx.color = Color.white;
        }
        else
        {
            m_detail.skLabelEx.color = Color.yellow;
            if (m_detail.skSprEx != null)
                m_detail.skSprEx.color = Color.white;
        }
        if (string.IsNullOrEmpty(GetEquipId))
            SetLabelMsg(m_detail.skLabelEx, Earth.Item.GetTextMsgId(GetItemId));
        else
            SetLabelMsg(m_detail.skLabelEx, Earth.Item.GetTextMsgId(GetEquipId));
    }
    /// <summary>
    /// Truncates toward zero at iDigits decimals, using floor for positive values and ceiling
    /// otherwise. With 0 digits, 12.7 gives 12 and -3.4 gives -3; with 1 digit, 2.56 gives 2.5.
    /// </summary>
    private static double ToRoundDown(double dValue, int iDigits)
    {
        double dCoef = System.Math.Pow(10, iDigits);
        return dValue > 0 ? System.Math.Floor(dValue * dCoef) / dCoef :
                            System.Math.Ceiling(dValue * dCoef) / dCoef;
    }
    /// <summary>
    /// Slot records are resized on every pass that has at least one record, which also removes
    /// extra slots for non-equipment. Position and content are drawn only for equipment that has an
    /// equipment id.
    /// </summary>
    private void UpdateSkill()
    {
        if (m_skill == null)
            return;

        if (m_skill.Count < 1)
            return;
        UpdateSkillNum();
        if (GetCategoryItem != eITEMCATEGORY.EQUIPMENT || GetEquipId == null)
            return;
        UpdateSkillPosition();
        UpdateSkillInfo();
    }
    /// <summary>
    /// Non-equipment keeps only slot 0, hidden. Equipment trims the row to m_skillSlotCount and
    /// then clones slots until the count is reached, so three records with a count of 5 gain two.
    /// </summary>
    private void UpdateSkillNum()
    {
        if (GetCategoryItem != eITEMCATEGORY.EQUIPMENT || GetEquipId == null)
        {
            RemoveSkillSolot();
            return;
        }
        RemoveSkillSolot(m_skillSlotCount);
        for (int i = m_skill.Count; i < m_skillSlotCount; i++)
        {
            AddObjectPartsSkill();
        }
    }
    /// <summary>
    /// Weapon slots sit in two rows of three, spaced 125 apart from x -80; for example, slot 4 goes
    /// to (45, -50). Armour slots 0 and 1 sit side by side in the long layout and stacked at x 30
    /// otherwise.
    /// </summary>
    private void UpdateSkillPosition()
    {
        for (int i = 0; i < m_skill.Count; i++)
        {
            if (GetCategoryEquip == eEQUIPMENT_PART.WEAPON)
            {
                if (i < 3)
                    m_skill[i].obj.transform.localPosition = new Vector3(-80f + 125 * (i % 3), -11f);
                else
                    m_skill[i].obj.transform.localPosition = new Vector3(-80f + 125 * (i % 3), -50f);

                m_skill[i].labelName.transform.localPosition = new Vector3(-28f, 5f);
                m_skill[i].labelName.SetDimensions(80, 20);
                m_skill[i].sprBack.SetDimensions(247, 64);
                m_skill[i].sprBack.transform.localPosition = new Vector3(-56f, 0f);
            }
            else
            {
                if (dispSetting.detailLongForced)
                {
                    if (i == 0)
                        m_skill[i].obj.transform.localPosition = new Vector3(-80f, -11f);
                    if(i == 1)
                        m_skill[i].obj.transform.localPosition = new Vector3(58f, -11f);
                }
                else
                {
                    if (i == 0)
                        m_skill[i].obj.transform.localPosition = new Vector3(30f, -11f);
                    if (i == 1)
                        m_skill[i].obj.transform.localPosition = new Vector3(30f, -50f);
                }

                m_skill[i].labelName.transform.localPosition = new Vector3(-40f, 5f);
                m_skill[i].labelName.SetDimensions(106, 20);
                m_skill[i].sprBack.SetDimensions(288, 64);
                m_skill[i].sprBack.transform.localPosition = new Vector3(-60f, 0f);
            }
        }
    }
    /// <summary>
    /// Owned equipment reads the orbs in its slots; equipment shown only by id reads the master
    /// data's initial skills.
    /// </summary>
    private void UpdateSkillInfo()
    {
        for (int i = 0; i < m_skill.Count; i++)
        {
            if (m_infoEquip != null)
            {
                UpdateSkillUnique(i);
            }
            else
            {
                UpdateSkillNormal(i);
            }
        }
    }
    /// <summary>
    /// Reads the initial skill for slot i from master data: the weapon's per-slot array, or the
    /// armour's first field for slot 0 and second field for every other slot. When neither table
    /// has the id, the slot is drawn empty.
    /// </summary>
    private void UpdateSkillNormal(int i)
    {
        string skillId = null;
        if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(GetEquipId))
        {
            skillId = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(GetEquipId).initialSkillId[i];
        }
        else if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(GetEquipId))
        {
            if (i == 0)
            {
                skillId = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(GetEquipId, GetCategoryEquip).initialSkillId;
            }
            else
            {
                skillId = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(GetEquipId, GetCategoryEquip).initialSkillId2;
            }
        }
        entityTriggerSkill ets = null;
        entityPassiveSkill esk = null;
        if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(skillId))
        {
            ets = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
        }
        if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(skillId))
        {
            esk = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(skillId);
        }
        UpdateSkillInfo2(i, skillId, ets, esk);
    }
    /// <summary>
    /// Looks up the orb in slot i of the owned equipment for dispSetting.userCode. A slot past the
    /// orb array or an empty slot passes null skill data and level 1.
    /// </summary>
    private void UpdateSkillUnique(int i)
    {
        if (m_infoEquip == null)
            return;
        string skillId = null;
        entityTriggerSkill entTrigger = null;
        entityPassiveSkill entPassive = null;

        int nowLv = 1;
        infoSkillOrb info = null;
        if (m_infoEquip != null && m_infoEquip.skillOrbIds.Length > i)
            info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(dispSetting.userCode,m_infoEquip.skillOrbCategorys[i], m_infoEquip.skillOrbIds[i]);
        if (info != null)
        {
            skillId = info.skillId;
            entTrigger = info.mTriggerSkill;
            entPassive = info.mPassiveSkill;
            nowLv = info.level;
        }
        UpdateSkillInfo2(i, skillId, entTrigger, entPassive, nowLv, info);
    }
    /// <summary>
    /// A skill id of "ps000" has its passive entry dropped, so it draws as an empty slot unless a
    /// trigger exists. Empty slot 0 on armour, or on a weapon with no usable slots, is moved to
    /// show the no-skill text; other empty armour slots are hidden, while empty weapon slots stay
    /// visible as greyed frames.
    /// </summary>
    private void UpdateSkillInfo2(int i, string skillId, entityTriggerSkill entTrigger, entityPassiveSkill entPassive, int nowLv = 1, infoSkillOrb info = null)
    {
        if (skillId == "ps000")
        {
            entPassive = null;
        }

        uiUtil.SetActive(m_skill[i].obj, true);
        UpdateSkillInfo2Name(i, skillId, entTrigger, entPassive, nowLv, info);
        UpdateSkillInfo2Category(i, skillId, entTrigger, entPassive, nowLv, info);
        UpdateSkillInfo2Rank(i, skillId, entTrigger, entPassive, nowLv, info);

        if (entTrigger == null && entPassive == null)
        {
            if (i == 0)
            {
                if (m_skillSlotCount < 1 || GetCategoryEquip != eEQUIPMENT_PART.WEAPON)
                {
                    if (dispSetting.detailLongForced)
                    {
                        m_skill[i].obj.transform.localPosition = new Vector3(26f, -10f);
                    }
                    else
                    {
                        m_skill[i].obj.transform.localPosition = new Vector3(51f, -30f);
                    }
                    return;
                }
            }
            if(GetCategoryEquip != eEQUIPMENT_PART.WEAPON)
                uiUtil.SetActive(m_skill[i].obj.transform, false);
        }
    }
    /// <summary>
    /// Under the same condition as UpdateSkillInfo2, empty slot 0 shows SYS_ITEM_DETL_0104 greyed.
    /// Other empty slots hide the name, and filled slots show the message for the skill id.
    /// </summary>
    private void UpdateSkillInfo2Name(int i, string skillId, entityTriggerSkill entTrigger, entityPassiveSkill entPassive, int nowLv = 1, infoSkillOrb info = null)
    {
        if (m_skill[i].labelName == null)
            return;
        if (fade)
            m_skill[i].labelName.color = Color.gray;
        else
            m_skill[i].labelName.color = Color.white;

        if (entTrigger == null && entPassive == null)
        {
            if (i == 0 )
            {
                if (m_skillSlotCount < 1 || GetCategoryEquip != eEQUIPMENT_PART.WEAPON)
                {
                    SetLabelMsg(m_skill[i].labelName, "SYS_ITEM_DETL_0104");
                    m_skill[i].labelName.enabled = true;
                    m_skill[i].labelName.color = Color.gray;
                    return;
                }
            }
            m_skill[i].labelName.enabled = false;
        }
        else
        {
            SetLabelMsg(m_skill[i].labelName, skillId);
            m_skill[i].labelName.enabled = true;
        }
    }
    /// <summary>
    /// The category starts from the slot table and is replaced by the trigger's category, or by
    /// SPEC_BONUS_START or PASSIVE_SHINKA for a passive. Weapons show the mini icon, drawn in its
    /// empty style when there is no skill, and armour hides it. The background comes from
    /// GetSpriteEquipSkill, which uses the grey frame for empty slots.
    /// </summary>
    private void UpdateSkillInfo2Category(int i, string skillId, entityTriggerSkill entTrigger, entityPassiveSkill entPassive, int nowLv = 1, infoSkillOrb info = null)
    {
        if (m_skill[i].sprIcon == null || m_skill[i].sprBack == null)
            return;
        eBATTLE_SKILL_CATEGORY cat = (eBATTLE_SKILL_CATEGORY)m_skillSlotCategory[i];
        if (entTrigger != null)
        {
            cat = (eBATTLE_SKILL_CATEGORY)entTrigger.skillCategory;
        }
        if (entPassive != null)
        {
            if (entPassive.content == 103)
                cat = (eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START);
            else
                cat = (eBATTLE_SKILL_CATEGORY.PASSIVE_SHINKA);
        }

        if (GetCategoryEquip == eEQUIPMENT_PART.WEAPON)
        {
            uiUtil.SetSkillIconMini(m_skill[i].sprIcon.transform, cat, (entTrigger == null && entPassive == null));
            m_skill[i].sprIcon.enabled = true;
        }
        else
        {
            m_skill[i].sprIcon.enabled = false;
        }

        // The no-skill entry of slot 0 shows text only, so its background is switched off instead
        // of being given a frame.
        if (i == 0 && entTrigger == null && entPassive == null)
        {
            if (m_skillSlotCount < 1 || GetCategoryEquip != eEQUIPMENT_PART.WEAPON)
            {
                m_skill[i].sprBack.enabled = false;
                if (fade)
                {
                    m_skill[i].sprIcon.color = Color.gray;
                    m_skill[i].sprBack.color = Color.gray;
                }
                else
                {
                    m_skill[i].sprIcon.color = Color.white;
                    m_skill[i].sprBack.color = Color.white;
                }
                return;
            }
        }

        string spriteName = GetSpriteEquipSkill(cat, (entTrigger == null && entPassive == null));
        LoadSpriteAddList(spriteName);
        uiUtil.SetSprite(m_skill[i].sprBack, spriteName);
        m_skill[i].sprBack.enabled = true;

        if (fade)
        {
            m_skill[i].sprIcon.color = Color.gray;
            m_skill[i].sprBack.color = Color.gray;
        }
        else
        {
            m_skill[i].sprIcon.color = Color.white;
            m_skill[i].sprBack.color = Color.white;
        }


    }
    /// <summary>
    /// Weapon slots show the trigger's rank, or the slot's required rank in the empty style when
    /// there is no trigger; armour hides the rank. A negative slot rank also hides it.
    /// </summary>
    private void UpdateSkillInfo2Rank(int i, string skillId, entityTriggerSkill entTrigger, entityPassiveSkill entPassive, int nowLv = 1, infoSkillOrb info = null)
    {
        if (m_skill[i].sprRank == null)
            return;

        if (m_skillSlotRank[i] >= 0 && GetCategoryEquip == eEQUIPMENT_PART.WEAPON)
        {
            if (entTrigger == null)
                uiUtil.SetSkillIconRank(m_skill[i].sprRank.transform, m_skillSlotRank[i], true);
            else
                uiUtil.SetSkillIconRank(m_skill[i].sprRank.transform, entTrigger.skillRank, false);

            m_skill[i].sprRank.enabled = true;
        }
        else
        {
            m_skill[i].sprRank.enabled = false;
        }
        if (fade)
            m_skill[i].sprRank.color = Color.gray;
        else
            m_skill[i].sprRank.color = Color.white;
    }

    /// <summary>
    /// Drops records from the end down to index notRemoveNum. Record 0 is never destroyed, only
    /// hidden, because it wraps the original prefab instance. Example: five records with
    /// notRemoveNum 2 destroy records 4, 3 and 2; notRemoveNum 0 destroys records 4 to 1 and hides
    /// record 0.
    /// </summary>
    private void RemoveSkillSolot(int notRemoveNum = 0)
    {
        if (m_skill == null)
            return;
        if (m_skill.Count > notRemoveNum)
        {
            for (int i = m_skill.Count - 1; i >= notRemoveNum; i--)
            {
                if (i == 0)
                {
                    uiUtil.SetActive(m_skill[i].obj, false);
                }
                else
                {
                    GameObject.Destroy(m_skill[i].obj);
                    m_skill.Remove(m_skill[i]);
                }
            }
        }
    }
    
    /// <summary>
    /// A cursorSelect below 0 hides the cursor, 0 shows the frame only, and 1 or more also shows
    /// that number.
    /// </summary>
    private void UpdateCursor()
    {
        if (m_cursor == null)
            return;
        if (m_cursor.obj == null)
            return;
        UpdateCursorParent();
        if (dispSetting.cursorSelect < 0)
        {
            uiUtil.SetActive(m_cursor.obj, false);
            return;
        }
        uiUtil.SetActive(m_cursor.obj, true);
        UpdateCursorPosition();
        UpdateCursorNum();
    }
    /// <summary>
    /// The cursor follows whichever button is on screen: the detail button in detail mode,
    /// otherwise the panel button, otherwise this icon.
    /// </summary>
    private void UpdateCursorParent()
    {
        if (m_cursor.obj == null)
            return;
        if(dispSetting.detailMode && m_detail != null)
            uiUtil.SetParent(m_cursor.obj, m_detail.collider.gameObject);
        else if (m_panel != null)
            uiUtil.SetParent(m_cursor.obj, m_panel.collider.gameObject);
        else
            uiUtil.SetParent(m_cursor.obj, this.gameObject);
    }
    /// <summary>
    /// Matches the frame size and offset to the three layouts used by UpdateDetailWindow: the plain
    /// panel, the short armour strip, and the wide strip, which is taller when there are more than
    /// three slots.
    /// </summary>
    private void UpdateCursorPosition()
    {
        if (!dispSetting.detailMode)
        {
            m_cursor.sprFlame.SetDimensions(358, 344);
            m_cursor.sprFlame.transform.localScale = new Vector3(0.32f, 0.32f);
            m_cursor.obj.transform.localPosition = new Vector3(3f, 112f);
            m_cursor.obj.transform.localScale = Vector3.one * 2f;
            m_cursor.objNum.transform.localPosition = new Vector3(46f, -12f);
        }
        else if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT && GetCategoryEquip != eEQUIPMENT_PART.WEAPON && !dispSetting.detailLongForced)
        {
            m_cursor.sprFlame.SetDimensions(708, 360);
            m_cursor.sprFlame.transform.localScale = new Vector3(0.35f, 0.4f);
            m_cursor.obj.transform.localPosition = new Vector3(-1f, 57f);
            m_cursor.obj.transform.localScale = Vector3.one;
            m_cursor.objNum.transform.localPosition = new Vector3(109f, -15f);
        }
        else
        {
            if (m_skillSlotCount > 3)
            {
                m_cursor.sprFlame.SetDimensions(1414, 350);
            }
            else
            {
                m_cursor.sprFlame.SetDimensions(1414, 268);
            }
            m_cursor.sprFlame.transform.localScale = new Vector3(0.35f, 0.4f);
            m_cursor.obj.transform.localPosition = new Vector3(-1f, 55f);
            m_cursor.obj.transform.localScale = Vector3.one;
            m_cursor.objNum.transform.localPosition = new Vector3(236f, -15f);
        }
    }
    /// <summary>
    /// Numbers start at 1; a value of 0 hides the circle even though the frame stays visible.
    /// </summary>
    private void UpdateCursorNum()
    {
        if (m_cursor.objNum == null)
            return;
        if (dispSetting.cursorSelect < 1)
        {
            uiUtil.SetActive(m_cursor.objNum, false);
            return;
        }
        uiUtil.SetActive(m_cursor.objNum, true);
        if (m_cursor.labelNum == null)
            return;

        uiUtil.SetLabelMsg(m_cursor.labelNum, "" + dispSetting.cursorSelect);
    }

    /// <summary>
    /// Changes only the cursor without a full pass, so it uses the detail mode and slot count left
    /// by the last pass.
    /// </summary>
    public void UpdateCursorOnly(sbyte cursorNum)
    {
        this.dispSetting.cursorSelect = cursorNum;
        UpdateCursor();
    }

    /// <summary>
    /// Rebuilds the slot count, categories and ranks. For owned equipment, each orb slot counts if
    /// its orb has a unique category other than 0 and SPEC_BONUS_START, or, when the slot is empty,
    /// if the weapon master data gives such a category there. Unowned armour counts its one or two
    /// initial skills as PASSIVE_SHINKA. Weapons then add the master-data slots past the owned orb
    /// slots; for a weapon shown only by id, slot 0 always counts.
    /// </summary>
    private void SetEnableSkillSlot()
    {
        m_skillSlotCount = 0;
        for (int i = 0; i < m_skillSlotCategory.Length; i++)
        {
            m_skillSlotCategory[i] = eSKILL_CATEGORY.NONE;
        }
        for (int i = 0; i < m_skillSlotRank.Length; i++)
        {
            m_skillSlotRank[i] = 0;
        }
        if (GetCategoryItem != eITEMCATEGORY.EQUIPMENT || GetEquipId == null)
            return;
        if (m_infoEquip != null)
        {
            for (int i = 0; i < m_infoEquip.skillOrbIds.Length; i++)
            {
                infoSkillOrb info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(dispSetting.userCode,m_infoEquip.skillOrbCategorys[i], m_infoEquip.skillOrbIds[i]);
                if (info == null)
                {
                    if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(GetEquipId))
                    {
                        entityEquipmentWeapon ew = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(GetEquipId);
                        if (ew.skillCategory.Length > i && ew.skillCategory[i] != 0 && ew.skillCategory[i] != (int)eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START)
                        {
                            m_skillSlotCount++;
                            m_skillSlotCategory[i] = (eSKILL_CATEGORY)ew.skillCategory[i];
                            m_skillSlotRank[i] = ew.skillRank[i];
                        }
                    }
                }
                else
                {
                    if (info.uniqueCategory != 0 && info.uniqueCategory != (eSKILL_CATEGORY)eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START)
                    {
                        m_skillSlotCount++;
                        m_skillSlotCategory[i] = info.uniqueCategory;
                        if (info.mPassiveSkill != null)
                            m_skillSlotRank[i] = info.mPassiveSkill.skillRank;
                        else
                            m_skillSlotRank[i] = info.mTriggerSkill.skillRank;
                    }
                }
            }
        }
        if (m_infoEquip == null && SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(GetEquipId) && GetCategoryEquip != eEQUIPMENT_PART.WEAPON)
        {
            entityEquipmentProtectors ep = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(GetEquipId, GetCategoryEquip);
            if (ep.initialSkillId != null)
            {
                m_skillSlotCount++;
                m_skillSlotCategory[0] = (eSKILL_CATEGORY)eBATTLE_SKILL_CATEGORY.PASSIVE_SHINKA;
                m_skillSlotRank[0] = ep.initialSkillLevel;
            }
            if (ep.initialSkillId2 != null)
            {
                m_skillSlotCount++;
                m_skillSlotCategory[1] = (eSKILL_CATEGORY)eBATTLE_SKILL_CATEGORY.PASSIVE_SHINKA;
                m_skillSlotRank[1] = ep.initialSkillLevel2;
            }
        }
        else if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(GetEquipId))
        {
            entityEquipmentWeapon ew = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(GetEquipId);

            int orbSlotCount = 0;
            if (m_infoEquip != null)
                orbSlotCount = m_infoEquip.skillOrbIds.Length;

            for (int i = orbSlotCount; i < ew.skillCategory.Length; i++)
            {
                if (i == 0)
                {
                    m_skillSlotCount++;
                    m_skillSlotCategory[i] = (eSKILL_CATEGORY)ew.skillCategory[i];
                    m_skillSlotRank[i] = ew.skillRank[i];
                }
                else if (ew.skillCategory[i] != 0 && ew.skillCategory[i] != (int)eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START)
                {
                    m_skillSlotCount++;
                    m_skillSlotCategory[i] = (eSKILL_CATEGORY)ew.skillCategory[i];
                    m_skillSlotRank[i] = ew.skillRank[i];
                }
            }
        }
    }
    
    /// <summary>
    /// Returns 0 when the orb is on no equipment, 1 when it is on armour or its weapon slot is not
    /// found, 2 when it is in the weapon's first orb slot, and 3 when it is in a later slot.
    /// Equipment equal to the GetNoneUnique record for that part counts as not equipped. With
    /// setCheckOnly the result stops at 0 or 1.
    /// </summary>
    private int GetSkillSetType(bool setCheckOnly = false)
    {
        if(m_infoSkill == null)
            return 0;

        infoEquipmentUnique ieu = null;
        if (m_infoSkill.equipPart == eEQUIPMENT_PART.WEAPON)
        {
            ieu = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(dispSetting.userCode, m_infoSkill.equip);
        }
        else
        {
            ieu = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(dispSetting.userCode, m_infoSkill.equipPart, m_infoSkill.equip);
        }
        if (setCheckOnly)
        {
            if (ieu != null && ieu.uniqueId != Earth.Equip.GetNoneUnique(m_infoSkill.equipPart).uniqueId)
            {
                return 1;
            }
            return 0;
        }
        if (ieu != null && ieu.uniqueId != Earth.Equip.GetNoneUnique(m_infoSkill.equipPart).uniqueId)
        {
            if (m_infoSkill.equipPart == eEQUIPMENT_PART.WEAPON)
                for (int i = 0; i < ieu.skillOrbIds.Length; i++)
                {
                    if (ieu.skillOrbIds[i] == m_infoSkill.uniqueId)
                    {
                        if (i == 0)
                            return 2;
                        else
                            return 3;
                    }
                }
            return 1;
        }
        return 0;
    }
    public bool IsFade()
    {
        return fade;
    }

    /// <summary>
    /// fadeForced fades in every case. With fadeAuto, skills fade when their rank is above the
    /// limit or they are set on equipment, and equipment fades when a member wears it or uses it
    /// for looks. fadeAutoLock fades locked orbs and equipment. A sex restriction that does not
    /// match the chosen member fades regardless of these flags.
    /// </summary>
    private bool UpdateFadeAuto()
    {
        if (dispSetting.fadeForced)
        {
            return true;
        }
        bool resultFade = false;
        if (dispSetting.fadeAuto)
        {
            if (GetCategoryItem == eITEMCATEGORY.SKILL)
            {
                if (dispSetting.rankLimit > -1)
                {
                    int rank = 0;
                    if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(GetItemId))
                    {
                        rank = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GetItemId).skillRank;
                    }
                    if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(GetItemId))
                    {
                        rank = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(GetItemId).skillRank;
                    }
                    if (dispSetting.rankLimit < rank)
                    {
                        resultFade = true;
                    }
                }
                if (dispSetting.dispSet && m_infoSkill != null && GetSkillSetType(true) > 0)
                {
                    resultFade = true;
                }
            }
            if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT)
            {
                int i = 0;
                if (GetEquipCharacter(out i) != null)
                {
                    resultFade = true;
                }
                else if (GetEquipCharacterLooks() != null)
                {
                    resultFade = true;
                }
            }
        }
        if (dispSetting.fadeAutoLock)
        {
            if (GetCategoryItem == eITEMCATEGORY.SKILL && GetInfoSkill != null && GetInfoSkill.IsLock())
            {
                resultFade = true;
            }
            if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT && GetInfoEquip != null && GetInfoEquip.IsLock())
            {
                resultFade = true;
            }
        }
        if (GetEquipOnlySex(true) != 0)//性別制限
        {
            resultFade = true;
        }
        return resultFade;
    }
    /// <summary>
    /// Rarity 5 or more overrides the category and gives the gold frame, or its _b variant when
    /// touch is off or in detail mode. Otherwise equipment uses the weapon or armour frame by its
    /// category, skills with a named icon use item frames, other skills and key items use their own
    /// frames, and the rest use item frames. Each non-gold frame has a none variant, chosen as
    /// described for UpdatePanelBack.
    /// </summary>
    private string GetSpritePanelBack(string itemId)
    {
        string sprite = "itemframe_bg_item";
        if (!dispSetting.touchEnable && dispSetting.touchEnableChangeSprite || dispSetting.detailMode)
        {
            sprite = "itemframe_bg_item_none";
        }
        if (GetRareNum(itemId) >= 5)
        {
            if (dispSetting.touchEnable && !dispSetting.detailMode)
                return "itemframe_bg_raregold";
            else
                return "itemframe_bg_raregold_b";
        }
        if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT)
        {
            entityEquipment equip = dbEquipment.instance.Get(itemId);
            if (equip == null)
                return sprite;
            eEQUIPMENT_PART part = Earth.Equip.CategoryToPart((eEQUIPMENT_CATEGORY)equip.category);
            if (part == eEQUIPMENT_PART.WEAPON)
            {
                if (!dispSetting.touchEnable && dispSetting.touchEnableChangeSprite || dispSetting.detailMode)
                {
                    return ("itemframe_bg_weapon_none");
                }
                else
                {
                    return ("itemframe_bg_weapon_");
                }
            }
            else
            {
                if (!dispSetting.touchEnable && dispSetting.touchEnableChangeSprite || dispSetting.detailMode)
                {
                    return "itemframe_bg_armor_none";
                }
                else
                {
                    return "itemframe_bg_armor";
                }
            }
        }
        else if (GetCategoryItem == eITEMCATEGORY.SKILL)
        {

            if (dbItem.instance.Is(itemId) && dbItem.instance.Get(itemId).iconFilename != null
                    && dbItem.instance.Get(GetItemId).iconFilename != FileNameClassSkill)
            {
                if (!dispSetting.touchEnable && dispSetting.touchEnableChangeSprite || dispSetting.detailMode)
                {
                    return ("itemframe_bg_item_none");
                }
                else
                {
                    return ("itemframe_bg_item");
                }
            }
            if (!dispSetting.touchEnable && dispSetting.touchEnableChangeSprite || dispSetting.detailMode)
            {
                return ("itemframe_bg_Skill_none");
            }
            else
            {
                return ("itemframe_bg_Skill_");
            }
        }
        else if (GetCategoryItem == eITEMCATEGORY.KEY)
        {
            if (!dispSetting.touchEnable && dispSetting.touchEnableChangeSprite || dispSetting.detailMode)
            {
                return "itemframe_bg_important_none";
            }
            else
            {
                return "itemframe_bg_important";
            }
        }

        return sprite;
    }
    /// <summary>
    /// Builds itemicon_star followed by a two-digit rarity, so 3 gives itemicon_star03. A non-zero
    /// rare argument skips the lookup.
    /// </summary>
    private string GetSpriteNameRare(string itemId, int rare = 0)
    {
        if (rare == 0)
            rare = GetRareNum(itemId);
        return "itemicon_star" + rare.ToString("00");
    }
    /// <summary>
    /// Looks up the equipment rarity first, then the dbItem rarity, and clamps values at or below 0
    /// to 1. The result is cached in m_nowRare until ResetId, so later calls return it whatever id
    /// they pass.
    /// </summary>
    private int GetRareNum(string itemId)
    {
        if (m_nowRare > 0)
            return m_nowRare;
        int rare = 0;
        if (itemId != null)
        {
            rare = 0;
            if (GetCategoryItem == eITEMCATEGORY.EQUIPMENT)
            {
                if (GetCategoryEquip == eEQUIPMENT_PART.WEAPON)
                {
                    if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(itemId))
                        rare = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(itemId).rare;
                }
                else
                {
                    if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(itemId))
                        rare = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(itemId, GetCategoryEquip).rare;

                }
            }
            if (rare == 0)
            {
                if (SingletonMonoBehaviour<dbItem>.instance.Is(itemId))
                    rare = SingletonMonoBehaviour<dbItem>.instance.Get(itemId).rare;
            }
        }
        if (rare <= 0)
            rare = 1;
        m_nowRare = rare;
        return rare;
    }
    /// <summary>
    /// Armour and accessory categories map to fixed blue icons. Other categories between NONE and
    /// PART_MAX are formatted as a two-digit number, so a category whose value is 7 gives
    /// itemicon_weapon_07. Values outside that range give null.
    /// </summary>
    private string GetSpriteEquipIcon(eEQUIPMENT_CATEGORY cat)
    {
        if (cat <= eEQUIPMENT_CATEGORY.NONE || cat >= eEQUIPMENT_CATEGORY.PART_MAX)
            return null;
        if (cat == eEQUIPMENT_CATEGORY.SHIELD)
            return "itemicon_blue_shield";
        if (cat == eEQUIPMENT_CATEGORY.NORMAL_HEAD)
            return "itemicon_blue_helm";
        if (cat == eEQUIPMENT_CATEGORY.HEADGEAR_)
            return "itemicon_blue_helm";
        if (cat == eEQUIPMENT_CATEGORY.NORMAL_BODY)
            return "itemicon_blue_armor1";
        if (cat == eEQUIPMENT_CATEGORY.ROBE_)
            return "itemicon_blue_armor1";
        if (cat == eEQUIPMENT_CATEGORY.MAIL_)
            return "itemicon_blue_armor2";
        if (cat == eEQUIPMENT_CATEGORY.ARMOR_)
            return "itemicon_blue_armor2";
        if (cat == eEQUIPMENT_CATEGORY.ACCESARY)
            return "itemicon_blue_accesary";

        return "itemicon_weapon_" + string.Format("{0:00}", (int)cat);
    }
    /// <summary>
    /// Maps each known skill category to its frame; empty slots (gray true) and categories not
    /// listed use background5.
    /// </summary>
    private string GetSpriteEquipSkill(eBATTLE_SKILL_CATEGORY cat,bool gray)
    {
        if (gray == false)
        {
            if (cat == eBATTLE_SKILL_CATEGORY.ACTIVATION)
                return "yk_weapon_list_skill_background1";
            if (cat == eBATTLE_SKILL_CATEGORY.INSTANT)
                return "yk_weapon_list_skill_background2";
            if (cat == eBATTLE_SKILL_CATEGORY.SELF)
                return "yk_weapon_list_skill_background3";
            if (cat == eBATTLE_SKILL_CATEGORY.DURATION)
                return "yk_weapon_list_skill_background4";
            if (cat == eBATTLE_SKILL_CATEGORY.PASSIVE_SHINKA)
                return "yk_weapon_list_skill_background6";
            if (cat == eBATTLE_SKILL_CATEGORY.SPEC_BONUS_START)
                return "yk_weapon_list_skill_background7";
        }
        return "yk_weapon_list_skill_background5";
    }
    #endregion UPDATE

    /// <summary>
    /// Button handler for clicks on the panel or detail button; it does nothing when the callback
    /// was cleared.
    /// </summary>
    public void TouchBtn(GameObject obj)
    {
        if (m_cbTouch != null)
        {
            m_cbTouch(this);
        }
    }
    /// <summary>
    /// A null action installs OpenDetailDef unless NullIsDefaultEvent is false, in which case
    /// touches do nothing.
    /// </summary>
    public void SetTouchEvent(cbTouch action = null,bool NullIsDefaultEvent = true)
    {
        if (action == null && NullIsDefaultEvent)
            m_cbTouch = OpenDetailDef;
        else
            m_cbTouch = action;
    }
    public void TouchBtnLong(GameObject obj)
    {
        if (m_cbTouchLong != null)
        {
            m_cbTouchLong(this);
        }
    }
    public void SetTouchEventLong(cbTouch action = null, bool NullIsDefaultEvent = true)
    {
        if (action == null && NullIsDefaultEvent)
            m_cbTouchLong = OpenDetailDef;
        else
            m_cbTouchLong = action;
    }
    public delegate void cbTouch(euiIconItem euiIcon);

    public void OpenDetailDef(euiIconItem obj = null)
    {
        OpenDetail(obj);
    }
    /// <summary>
    /// Tries the equipment scene, then the skill scene, and falls back to the generic item scene.
    /// Each scene is configured before StartScene and gets the render queue after it, then Disp
    /// shows it. onOpenAction is forwarded only to the equipment scene.
    /// </summary>
    public void OpenDetail(euiIconItem obj = null, bool dispImplant = false, System.Action onCloseAction = null, System.Action onOpenAction = null)
    {
        if (OpenDetailEquip(dispImplant, onCloseAction,onOpenAction))
            return;
        if (OpenDetailSkill(onCloseAction))
            return;

        euiItemDetail euiDetail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemDetail>();

        euiDetail.m_isDispImplant = dispImplant;
        euiDetail.m_countNum = dispSetting.countNum;
        euiDetail.m_euiList = detailParentList;

        if (m_infoItem != null)
        {
            euiDetail.SetInfo(m_infoItem);
        }
        else
        {
            euiDetail.SetInfo(GetItemId);
        }

        euiDetail.m_isDispCount = detailDispCount;
        euiDetail.m_isDispImplant = dispImplant;
        if (onCloseAction != null)
        {
            euiDetail.m_CloseCallBack = onCloseAction;
        }

        euiDetail.StartScene();
        if (detailRenderQueue > 0)
            euiDetail.renderQueue = detailRenderQueue;
        euiDetail.Disp();
    }
    /// <summary>
    /// Opens the equipment scene for equipment found in either master table or owned by the user,
    /// preferring the owned record so its orbs and buildup appear.
    /// </summary>
    private bool OpenDetailEquip(bool dispImplant = false,System.Action onCloseAction = null, System.Action onOpenAction = null)
    {
        if (GetCategoryItem != eITEMCATEGORY.EQUIPMENT)
            return false;
        if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(GetEquipId) ||
                SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(GetEquipId) || m_infoEquip != null)
        {
            euiEquipDetail euiDetail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipDetail>();
            euiDetail.m_isDispImplant = dispImplant;
            if (onOpenAction != null)
            {
                euiDetail.m_OpenCallBack = onOpenAction;
            }
            euiDetail.m_euiList = detailParentList2;
            if (m_infoEquip != null)
            {
                euiDetail.SetInfo(m_infoEquip);
            }
            else
            {
                euiDetail.SetInfo(GetEquipId);
            }

            euiDetail.m_isDispFavorite = detailDispFavorite;
            euiDetail.m_isDispEquip = true;
            euiDetail.m_isDispImplant = dispImplant;
            if (onCloseAction != null)
            {
                euiDetail.m_CloseCallBack = onCloseAction;
            }
            euiDetail.StartScene();
            if (detailRenderQueue > 0)
                euiDetail.renderQueue = detailRenderQueue;
            euiDetail.Disp();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Opens the skill scene for skills found in either skill table or held as an orb, preferring
    /// the orb record.
    /// </summary>
    private bool OpenDetailSkill(System.Action onCloseAction = null)
    {
        if (GetCategoryItem != eITEMCATEGORY.SKILL)
        {
            return false;
        }
        if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(GetItemId) ||
                 SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(GetItemId) || m_infoSkill != null)
        {
            euiSkillDetail euiDetail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiSkillDetail>();
            
            euiDetail.m_euiList = detailParentList3;
            if (m_infoSkill != null)
            {
                euiDetail.SetInfo(m_infoSkill);
            }
            else
            {
                euiDetail.SetInfo(GetItemId);
            }

            euiDetail.m_isDispFavorite = detailDispFavorite;
            euiDetail.m_isDispEquip = true;
            if (onCloseAction != null)
            {
                euiDetail.m_CloseCallBack = onCloseAction;
            }
            euiDetail.StartScene();
            if (detailRenderQueue > 0)
                euiDetail.renderQueue = detailRenderQueue;
            euiDetail.Disp();
            return true;
        }
        return false;

    }
    /// <summary>
    /// For a skill orb on equipment, this first loads that equipment into m_infoEquip. That change
    /// lasts, and later parts such as the lock and the buildup text read it. It then checks members
    /// 1 to 3 from dbMember.GetUser(1, n) for that unique id in the matching slot. Accessories
    /// check slots 1 and 2 and report which one matched through acceNum.
    /// </summary>
    public entityMember GetEquipCharacter(out int acceNum)
    {
        acceNum = 0;
        if (m_infoEquip == null && m_infoSkill != null && m_infoSkill.equip > 0)
        {
            if (m_infoSkill.equipPart == eEQUIPMENT_PART.WEAPON)
            {
                m_infoEquip = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(dispSetting.userCode, m_infoSkill.equip);
            }
            else
            {
                m_infoEquip = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(dispSetting.userCode, m_infoSkill.equipPart, m_infoSkill.equip);
            }
        }
        if (m_infoEquip == null)
        {
            return null;
        }
        for (int playerNum = 1; playerNum < 4; playerNum++)
        {
            entityMember em = SingletonMonoBehaviour<dbMember>.instance.GetUser(1, playerNum);
            if (em != null)
            {
                if (m_infoEquip.uniquePart == eEQUIPMENT_PART.ACCESSORY)
                {
                    if (m_infoEquip.uniqueId == em.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY1))
                    {
                        acceNum = 1;
                        return em;
                    }
                    else if (m_infoEquip.uniqueId == em.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY2))
                    {
                        acceNum = 2;
                        return em;
                    }
                }
                else
                {
                    if (m_infoEquip.uniqueId == em.GetEquipmentUniqueId((eEQUIPMENT_SLOT)m_infoEquip.uniquePart))
                    {
                        return em;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Same search as GetEquipCharacter but against dressup slots. It does not load the equipment
    /// itself, so it relies on m_infoEquip having been set first.
    /// </summary>
    public entityMember GetEquipCharacterLooks()
    {
        if (m_infoEquip == null)
        {
            return null;
        }
        for (int playerNum = 1; playerNum < 4; playerNum++)
        {
            entityMember em = SingletonMonoBehaviour<dbMember>.instance.GetUser(1, playerNum);
            if (em != null)
            {
                if (m_infoEquip.uniquePart == eEQUIPMENT_PART.ACCESSORY)
                {
                    if (m_infoEquip.uniqueId == em.GetDressupUniqueId(eEQUIPMENT_SLOT.ACCESSORY1))
                    {
                        return em;
                    }
                    else if (m_infoEquip.uniqueId == em.GetDressupUniqueId(eEQUIPMENT_SLOT.ACCESSORY2))
                    {
                        return em;
                    }
                }
                else
                {
                    if (m_infoEquip.uniqueId == em.GetDressupUniqueId((eEQUIPMENT_SLOT)m_infoEquip.uniquePart))
                    {
                        return em;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the display name, writes its message id to id and writes the buildup suffix to plus.
    /// Skills use the item id's message. Equipment uses its evolution target's name when
    /// dispEvolved is set and one exists, else its own; other items use the item id. Currencies
    /// with an explicit count insert that count as num, and two specific ids get fixed message ids.
    /// With dispPuls the suffix is also appended to the returned name.
    /// </summary>
    public string GetItemNameString(ref string id, ref string plus, bool dispPuls = true)
    {
        string getWord = null;
        if (GetCategoryItem == eITEMCATEGORY.SKILL)
        {
            getWord = msgMng.instance.GetMsg(GetItemId);
            id = GetItemId;
        }
        else
        {
            getWord = null;
            if (GetEquipId != null)
            {
                if (dispSetting.dispEvolved)
                {
                    string getEvolveId = null;
                    if (GetCategoryEquip == eEQUIPMENT_PART.WEAPON)
                    {
                        if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(GetEquipId))
                        {
                            entityEquipmentWeapon ew = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(GetEquipId);
                            getEvolveId = ew.evolutionId;
                        }
                    }
                    else
                    {
                        if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(GetEquipId))
                        {
                            entityEquipmentProtectors ep = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(GetEquipId, GetCategoryEquip);
                            getEvolveId = ep.evolutionId;
                        }
                    }
                    if (getEvolveId != null)
                    {
                        getWord = msgMng.instance.GetMsg(Earth.Item.GetNameMsgId(getEvolveId));
                        id = Earth.Item.GetNameMsgId(getEvolveId);
                    }
                }
                if (getWord == null)
                {
                    getWord = msgMng.instance.GetMsg(Earth.Item.GetNameMsgId(GetEquipId));
                    id = Earth.Item.GetNameMsgId(GetEquipId);
                }
            }
            if (getWord == null)
            {
                if (dispSetting.countNum >= 0 && Earth.Item.IsCurrency(GetItemId))
                {
                    getWord = msgMng.instance.GetMsg(GetItemId);
                    msgMng.instance.InsertMsg("num", dispSetting.countNum);
                    if(GetItemId == "ITMG0001")
                        id = "SYS_Tool_NUM_1";
                    else if(GetItemId == "ITMG0002")
                        id = "SYS_LOGIN_GEMCOUNT";
                    else
                        id = GetItemId;
                }
                else
                {
                    getWord = msgMng.instance.GetMsg(GetItemId);
                    id = GetItemId;
                }
            }
            if (dispPuls)
            {
                getWord += GetBuildupString();
                plus = GetBuildupString();
            }
        }
        return getWord;
    }
    /// <summary>
    /// Returns null unless the icon shows owned equipment with buildup of 1 or more. Example with a
    /// limit of 5: buildup 3 gives " +3" and buildup 5 gives "[00e000] +5";
    /// buildupColorChangeForced adds the colour at any level.
    /// </summary>
    public string GetBuildupString()
    {
        string buildupText = null;
        if (m_infoEquip == null)
            return null;
        if (m_infoEquip.buildup < 1)
            return null;
        buildupText = " +" + m_infoEquip.buildup;
        if (m_infoEquip.buildup >= m_infoEquip.mCommon.buildupLimit || dispSetting.buildupColorChangeForced)
            buildupText = "[00e000]" + buildupText;
        return buildupText;
    }
    /// <summary>
    /// For countNum, indexNum, cursorSelect, rankLimit and EquipMemberNumber, a negative value
    /// means the feature is off.
    /// </summary>
    public class DISP_SETTING
    {
        public string userCode;
        /// <summary>
        /// Depth floor applied to the whole icon on every visible pass.
        /// </summary>
        public int depth = 20;
        public bool detailMode;
        public bool detailLongForced;
        public int countNum = -1;
        public bool dispName = true;
        public bool dispCount;
        public int indexNum = -1;
        public bool dispRare = true;
        public bool dispFace = true;
        public bool dispSet = true;
        public bool dispSenyou = true;
        public bool touchEnable = true;
        public bool touchEnableChangeSprite = true;
        public bool dispPanelBack = true;
        public bool dispDetailBack = true;
        public sbyte cursorSelect = -1;
        public bool dispBuildup = true;
        public bool buildupColorChangeForced;
        public bool dispNew;
        public bool dispLevel = true;
        public bool dispNewForced;
        public bool dispFavorite = true;
        public bool fadeForced;
        public bool fadeAuto;
        public bool fadeAutoLock;
        public sbyte rankLimit = -1;
        public bool panelBackPaper;
        public bool dispEvolved;

        /// <summary>
        /// When set, the character badge shows this sprite and MultiPlayerFaceName instead of an
        /// equipping member.
        /// </summary>
        public Sprite MultiPlayerFace;
        public string MultiPlayerFaceName;
        public int EquipMemberNumber = -1;
    }
    /// <summary>
    /// Widget references for the square icon cell, filled by GetObjectPartsPanel and
    /// GetObjectPartsPanelSkill. Any field can be null when the prefab lacks that child.
    /// </summary>
    public class PANEL
    {
        public GameObject obj;
        public BoxCollider collider;
        public EarthUISprite sprPanel;
        public EarthUISprite sprIcon;
        public EarthUISprite sprLock;
        public EarthUISprite sprNew;
        public EarthUISprite sprRare;
        public EarthUILabel labelName;
        public EarthUILabel labelNo;
        public EarthUISprite sprCount;
        public EarthUILabel labelCount;
        public EarthUISprite objChara;
        public EarthUISprite sprChara;
        public EarthUISprite sprCharaBack;
        public EarthUILabel labelChara;
        public EarthUILabel labelCharaNum;
        public EarthUILabel labelLevel;
        public EarthUISprite sprRank;
        public EarthUISprite sprSet;
        public EarthUILabel labelSet;
        public EarthUISprite objSenyou;
        public EarthUISprite sprSenyou;
        public EarthUISprite sprHusoku;
        public EarthUILabel labelHusoku;
        public EarthUILabel labelPoint;
        public EarthUILabel labelFade;
        public EarthUISprite spriteFade;

        /// <summary>
        /// Set by UpdateRareBlink from rarity and fade, before it checks for detail lists.
        /// </summary>
        public bool nowblink;

        public GameObject objEvoMark;
        public EarthUISprite sprEvoMark;
        public EarthUILabel labelEvoMark;
    }
    /// <summary>
    /// Widget references for the wide detail strip; the eq fields exist only with
    /// useDetailModeEquip and the sk fields only with useDetailModeSkill.
    /// </summary>
    public class DETAIL
    {
        public GameObject obj;
        public BoxCollider collider;
        public EarthUISprite sprWin;
        public GameObject objEq;
        public EarthUILabel eqLabelName;
        public EarthUISprite eqSprCategory;
        public GameObject objSk;
        public EarthUILabel skLabelName;
        public GameObject skObjCt;
        public EarthUILabel skLabelCt;
        public EarthUILabel skNumCt;
        public EarthUISprite skSprCt;
        public EarthUILabel skNumLevel;
        public EarthUILabel skLabelEx;
        public EarthUISprite skSprEx;
    }
    /// <summary>
    /// One skill slot in the row; record 0 wraps the prefab instance and later records are clones.
    /// </summary>
    public class SKILL
    {
        public GameObject obj;
        public EarthUISprite sprBack;
        public EarthUISprite sprIcon;
        public EarthUISprite sprRank;
        public EarthUILabel labelName;
    }
    public class CURSOR
    {
        public GameObject obj;
        public GameObject objNum;
        public EarthUILabel labelNum;
        public EarthUISprite sprFlame;
    }
    /// <summary>
    /// Wraps the message label. Besides its own update method, callers can drive it through
    /// SetActive and SetLabel.
    /// </summary>
    public sealed class MSG
    {
        public GameObject obj;
        public EarthUILabel label;

        /// <summary>
        /// offset is added to the label's current position, so applying the property twice moves
        /// the label twice. dimension sets the label size and fontSize the text size.
        /// </summary>
        public sealed class Property
        {
            public string msgId;
            public bool forceActive;
            public int fontSize = 32;
            public Vector2 offset = new Vector2(28, 88);
            public Earth.Primitive.Point dimension = new Earth.Primitive.Point(180, 64);

        }
        public void SetActive(bool active)
        {
            uiUtil.SetActive(this.obj, active);
        }
        public void SetLabel(string msgId,int fontSize)
        {
            uiUtil.SetLabelMsg(this.label, msgId);
            uiUtil.SetLabelFontSize(this.label, fontSize);
        }

        /// <summary>
        /// Activates the message only when forceActive is set; otherwise visibility is left to the
        /// caller.
        /// </summary>
        public void ApplyProperty(MSG.Property property)
        {
            if(property.forceActive)
                this.SetActive(true);
            uiUtil.SetWidgetDimensions(this.label, property.dimension.x, property.dimension.y);

            if (this.label != null)
            {
                var position = this.label.transform.localPosition;
                position.x += property.offset.x;
                position.y += property.offset.y;
                this.label.transform.localPosition = position;
            }

            SetLabel(property.msgId, property.fontSize);
        }
    }
}
