/*
 * Loads two popup prefabs, builds the icon panels for the chosen sell category, and shows one of
 * the two popups. PreLoad registers both assets, Load starts their load coroutines and creates
 * panels for the category in m_Type, and SetupObjectProc stores and hides each loaded prefab.
 * Setup runs only once objects, instances and panels are ready; it then hides the panels, passes
 * the selected popup to m_cbSetupPrefab, opens it, and moves to UPDATE. The int m_type picks the
 * popup (0 or 1), while m_Type picks the category.
 */
using System.Collections.Generic;
using UnityEngine;

public class euiItemSellPopup : euiBaseCommon
{
    /// <summary>
    /// Callback type that receives the popup GameObject chosen by m_type, letting the caller fill
    /// it in before it opens.
    /// </summary>
    public delegate void SetupPrefab(GameObject obj);

    const string AB_ALCHEMY_POPUP = "Alchemy_Sell_Popup";
    const string AB_ALCHEMY_POPUP2 = "Alchemy_Skill_Up_Popup_UI";

    const int SelectMax = 8;

    GameObject m_go_Popup = null;
    GameObject m_go_Popup2 = null;

    /// <summary>
    /// Selects the popup: 0 uses the sell popup and 1 uses the skill-up popup. With any other
    /// value, Setup skips m_cbSetupPrefab and UIDisp shows nothing.
    /// </summary>
    public int m_type;

    public EarthUIButton.TouchAction m_cbExec = null;
    public EarthUIButton.TouchAction m_cbBack = null;

    public SetupPrefab m_cbSetupPrefab = null;

    public euiItemSell.TYPE m_Type;
    public List<euiIconItem> m_SelectEquipPanels = null;
    public List<euiIconItem> m_SelectSkillOrbPanels = null;
    public List<euiIconItem> m_SelectItemPanels = null;

    public bool isWeapon { get { return m_Type == euiItemSell.TYPE.WEAPON; } }
    public bool isProtector { get { return m_Type == euiItemSell.TYPE.PROTECTOR; } }
    public bool isSkill { get { return m_Type == euiItemSell.TYPE.SKILL; } }
    public bool isItem { get { return m_Type == euiItemSell.TYPE.ITEM; } }
    public bool isEquip { get { return (isWeapon || isProtector); } }

    /// <summary>
    /// Item sales allow one slot and every other category allows SelectMax, so WEAPON gives 8 and
    /// ITEM gives 1.
    /// </summary>
    int GetSelectMax()
    {
        return ((isItem) ? 1 : SelectMax);
    }

	//////////////////////////////////////
	// Override
	//////////////////////////////////////
	protected override void PreLoad()
    {
        ChangePreloadPriority();
        Resources.EntryLoadObject(AB_ALCHEMY_POPUP, 40);
        Resources.EntryLoadObject(AB_ALCHEMY_POPUP2, 40);
    }

	protected override void Load()
	{
        ChangeLoadPriority();
        StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP, false));
        StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP2, false));

        // Only the list for the current category is created, and the other two stay null.
        // RemoveProc and Setup rely on that null state to skip them.
        switch(m_Type) {
            case euiItemSell.TYPE.WEAPON:
            case euiItemSell.TYPE.PROTECTOR:
                m_SelectEquipPanels = new List<euiIconItem>(); break;
            case euiItemSell.TYPE.SKILL:
                m_SelectSkillOrbPanels = new List<euiIconItem>(); break;
            case euiItemSell.TYPE.ITEM:
                m_SelectItemPanels = new List<euiIconItem>(); break;
        }
        
        // For WEAPON or PROTECTOR this builds 8 panels in m_SelectEquipPanels. Skill panels are
        // flagged useSkillPanel before Load, and the single item panel hides its count.
        if((isEquip) && (m_SelectEquipPanels != null)) {
            for(int i=0, iMax=GetSelectMax(); i<iMax; i++) {
                euiIconItem panel = AddLayout<euiIconItem>(null);
                panel.Load();
                panel.ChangeLoadPriority(10);
                m_SelectEquipPanels.Add(panel);
            }
        } else if((isSkill) && (m_SelectSkillOrbPanels != null)) {
            for(int i=0, iMax=GetSelectMax(); i<iMax; i++) {
                euiIconItem panel = AddLayout<euiIconItem>(null);
                panel.useSkillPanel = true;
                panel.Load();
                panel.ChangeLoadPriority(10);
                m_SelectSkillOrbPanels.Add(panel);
            }
        } else if((isItem) && (m_SelectItemPanels != null)) {
            // Builds one panel, which matches GetSelectMax for items.
            for(int i=0, iMax=1; i<iMax; i++) {
                euiIconItem panel = AddLayout<euiIconItem>(null);
                panel.Load();
                panel.ChangeLoadPriority(10);
                panel.dispSetting.dispCount = false;
                m_SelectItemPanels.Add(panel);
            }
        }

        State = BASE_UI_STATE.SETUP;
	}

	protected override void RemoveProc()
	{
        // Unloads each panel, then clears and nulls the list so that a later Setup skips it.
        if(m_SelectEquipPanels != null) {
            foreach(euiIconItem panel in m_SelectEquipPanels) {
                if(panel != null) {
                    panel.Unload();
                }
            }
            m_SelectEquipPanels.Clear();
            m_SelectEquipPanels = null;
        }
        if(m_SelectSkillOrbPanels != null) {
            foreach(euiIconItem panel in m_SelectSkillOrbPanels) {
                if(panel != null) {
                    panel.Unload();
                }
            }
            m_SelectSkillOrbPanels.Clear();
            m_SelectSkillOrbPanels = null;
        }
        if(m_SelectItemPanels != null) {
            foreach(euiIconItem panel in m_SelectItemPanels) {
                if(panel != null) {
                    panel.Unload();
                }
            }
            m_SelectItemPanels.Clear();
            m_SelectItemPanels = null;
        }
	}

	protected override void Setup()
	{
        // Each early return leaves State at SETUP, so setup only finishes on a call made after
        // everything has loaded.
        if(!IsCompleteSetupObject())
        {
			return;
		}

		if(!Instances.IsLoadCompleted())
        {
			return ;
		}
        
        if(m_SelectEquipPanels != null) {
            foreach(euiIconItem panel in m_SelectEquipPanels) {
                // If a panel is not yet enabled, this returns. Panels earlier in the same list
                // have already been deactivated by then.
                if(!panel.isEnable) {
                    return;
                }
                panel.gameObject.SetActive(false);
            }
        }
        if(m_SelectSkillOrbPanels != null) {
            foreach(euiIconItem panel in m_SelectSkillOrbPanels) {
                if(!panel.isEnable) {
                    return;
                }
                panel.gameObject.SetActive(false);
            }
        }
        if(m_SelectItemPanels != null) {
            foreach(euiIconItem panel in m_SelectItemPanels) {
                if(!panel.isEnable) {
                    return;
                }
                panel.gameObject.SetActive(false);
            }
        }

        // Resets the offset to the origin before the popup is shown.
        m_offset.transform.localPosition = Vector3.zero;

        SetupButtonEvent();

        // The callback runs before UIDisp, so anything it sets on the prefab is in place when the
        // open animation starts.
        if(m_cbSetupPrefab != null) {
            switch(m_type) {
                case 0:
                    m_cbSetupPrefab(m_go_Popup);
                    break;
                case 1:
                    m_cbSetupPrefab(m_go_Popup2);
                    break;
            }
        }
        
        UIDisp();

        State = BASE_UI_STATE.UPDATE;
	}

	protected override void UpdateProc()
	{
        Play = true;
	}

	/// <summary>
	/// Dispatches on the loaded object's name, which matches the asset constants. The m_setup flag
	/// keeps an object from being processed twice.
	/// </summary>
	public override void SetupObjectProc(BaseObject base_obj)
	{
		if(base_obj.m_setup) {
			return;
        }

        switch(base_obj.m_go.name)
        {
            case AB_ALCHEMY_POPUP:
                SetupObjectProc_PopupUI(base_obj);
                break;
            case AB_ALCHEMY_POPUP2:
                SetupObjectProc_PopupUI2(base_obj);
                break;
        }

		base_obj.m_setup = true;
	}

    /// <summary>
    /// Keeps a reference to the sell popup and hides it until UIDisp activates it.
    /// </summary>
    void SetupObjectProc_PopupUI(BaseObject base_obj)
    {
        m_go_Popup = base_obj.m_go;
        m_go_Popup.SetActive(false);
    }

    void SetupObjectProc_PopupUI2(BaseObject base_obj)
    {
        m_go_Popup2 = base_obj.m_go;
        m_go_Popup2.SetActive(false);

        // This looks up children of this popup only, so it does not depend on the load order.
        Transform tr_base_1 = m_go_Popup2.transform.FindChild("Popup_Select");
        // Removes two child sections from the skill-up popup if they exist. Unity's Destroy takes
        // effect at the end of the frame.
        Transform tr_base_2 = m_go_Popup2.transform.FindChild("Popup_TrainConfirm");
        if(tr_base_1 != null) 
        {
            Destroy(tr_base_1.gameObject);
        }
        if(tr_base_2 != null) 
        {
            Destroy(tr_base_2.gameObject);
        }
    }

    void SetupButtonEvent()
    {
    }

    /// <summary>
    /// Activates the popup chosen by m_type and plays its "open" animation. It does nothing if
    /// m_type is not 0 or 1 or if that prefab has not loaded.
    /// </summary>
    public void UIDisp()
    {
        GameObject go_target = null;

        switch(m_type) {
            case 0:
                go_target = m_go_Popup;
                break;
            case 1:
                go_target = m_go_Popup2;
                break;
        }

        if(go_target == null)
            return;

        go_target.SetActive(true);

        uiUtil.PlayAnim(go_target, "open");
    }

    /// <summary>
    /// Uses the same m_type selection as UIDisp, sets the popup active, and plays its "close"
    /// animation.
    /// </summary>
    public override void UIDispOff()
    {
        GameObject go_target = null;

        switch(m_type) {
            case 0:
                go_target = m_go_Popup;
                break;
            case 1:
                go_target = m_go_Popup2;
                break;
        }

        if(go_target == null)
            return;

        go_target.SetActive(true);

        uiUtil.PlayAnim(go_target, "close");
    }

    /// <summary>
    /// Touching back ends the scene.
    /// </summary>
    void OnTouchBack(GameObject obj)
    {
        EndScene();
    }

	/// <summary>
	/// Calls the fall through press.
	/// </summary>
	/// <param name="isDown">If set to <c>true</c> is down.</param>
	public override void OnFallThroughPress(bool isDown)
	{

	}
}
