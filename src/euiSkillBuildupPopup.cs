/*
 * Loads four popup prefabs and several sprites, hides each prefab as it is set up, then binds its
 * buttons to callbacks the owner assigns beforehand. PreLoad registers assets, Load starts the
 * entry coroutines and creates a skill icon panel and an equipment icon panel, and Setup returns
 * early until objects and instances are ready and isWaitSession is false. Setup then binds events,
 * passes the prefabs to m_cbSetupPrefab so the owner can fill them, and shows the confirm or
 * completion popup according to m_Comp. By default Back ends the scene and Next only raises a flag
 * that the owner polls with IsTouch and clears with ResetTouch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class euiSkillBuildupPopup : euiBaseCommon
{
	/// <summary>
	/// Receives the confirm, completion, success and second popup objects in that order, matching
	/// the call in Setup.
	/// </summary>
	public delegate void SetupPrefab(GameObject obj, GameObject obj_comp, GameObject obj_success, GameObject obj2);

	private const string AB_ALCHEMY_POPUP				= "Alchemy_Skill_Up_Popup_UI";
	private const string AB_ALCHEMY_POPUP_COMP			= "Alchemy_SkillUp_direction_UI3";
	private const string AB_ALCHEMY_SUCCESS				= "Alchemy_Comment_Success";
	private const string AB_ALCHEMY_POPUP2				= "Alchemy_Popup2";

	private GameObject m_go_Popup;
	private GameObject m_go_PopupComp;
	private GameObject m_go_PopupSuccess;
	private GameObject m_go_Popup2;

	/// <summary>
	/// Set by the owner before Setup runs; any still null then gets no button binding, except
	/// m_cbBack and m_cbNext, which receive defaults in SetupButtonEvent.
	/// </summary>
	public EarthUIButton.TouchAction				m_cbWarningBuildup;
	public EarthUIButton.TouchAction				m_cbWarningBuildup2;
	public EarthUIButton.TouchAction				m_cbCompSelectMat;
	public EarthUIButton.TouchAction				m_cbCompChangeBaseEquip;
	public EarthUIButton.TouchAction				m_cbCompReturnBase;
	public EarthUIButton.TouchAction				m_cbBack;
	public EarthUIButton.TouchAction				m_cbSkip;
	public EarthUIButton.TouchAction				m_cbNext;

	public SetupPrefab								m_cbSetupPrefab;

	public EarthUISprite							m_BtnContinue;
	public euiBaseIconItem							m_SelectEquipPanel;
	public euiIconItem								m_SkillPanelBuildup;
	/// <summary>
	/// Chooses which popup UIDisp and UIDispOff act on: the completion popup when true, the confirm
	/// popup otherwise.
	/// </summary>
	public bool										m_Comp = false;
	/// <summary>
	/// While true, Setup returns before binding or showing anything, so display waits until the
	/// owner clears it.
	/// </summary>
	public bool										isWaitSession = false;

	/// <summary>
	/// Raised by the default Next handler and read through IsTouch.
	/// </summary>
	bool											isTouch = false;

	protected override void PreLoad()
	{
		// 高速化の為、UIの個別プライオリティを行う
		ChangePreloadPriority();

		// UI AssetBundle はここで読み込む
		Resources.EntryLoadObject(AB_ALCHEMY_POPUP, 40);
		// Only two of the four bundles are registered here; the success and second popup bundles
		// are entered only in Load.
		Resources.EntryLoadObject(AB_ALCHEMY_POPUP_COMP, 40);
		Instances.EntryLoadSprite("Alchemy_great_succcess", 40);
		Instances.EntryLoadSprite("Alchemy_ultra_succcess", 40);
		Instances.EntryLoadSprite("CHA0012", 40);
		Instances.EntryLoadSprite("CHA0012_01", 40);
		Instances.EntryLoadSprite("CHA0012_08", 40);
	}

	protected override void Load()
	{
		ChangeLoadPriority();

		// UI AssetBundle はここで読み込む
		StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP, false));
		StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP_COMP, false));
		StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_SUCCESS, false));
		StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP2, false));
		// Re-applies priority 40 to the five sprites registered in PreLoad.
		Instances.ChangePriorityLoadSprite("Alchemy_great_succcess", 40);
		Instances.ChangePriorityLoadSprite("Alchemy_ultra_succcess", 40);
		Instances.ChangePriorityLoadSprite("CHA0012", 40);
		Instances.ChangePriorityLoadSprite("CHA0012_01", 40);
		Instances.ChangePriorityLoadSprite("CHA0012_08", 40);

		// The skill icon is loaded with its level hidden and at load priority 10, like the
		// equipment icon below.
		m_SkillPanelBuildup = AddLayout<euiIconItem>(null);
		m_SkillPanelBuildup.useSkillPanel = true;
		m_SkillPanelBuildup.dispSetting.dispLevel = false;
		m_SkillPanelBuildup.Load();
		m_SkillPanelBuildup.ChangeLoadPriority(10);

		m_SelectEquipPanel = Instances.EntryLoadIcon(null, 40);
		m_SelectEquipPanel.ChangeLoadPriority(10);

		State = BASE_UI_STATE.SETUP;
	}

	protected override void RemoveProc()
	{
		if (m_SkillPanelBuildup != null)
		{
			m_SkillPanelBuildup.Unload();
			m_SkillPanelBuildup = null;
		}
		if (m_SelectEquipPanel != null)
		{
			m_SelectEquipPanel.Unload();
			m_SelectEquipPanel = null;
		}
	}

	protected override void Setup()
	{
		// Each early return leaves State unchanged, so the popup is not bound or shown until every
		// check passes.
		if (!IsCompleteSetupObject()) return;
		if (!Instances.IsLoadCompleted()) return;

		if (m_SkillPanelBuildup != null)
		{
			if (!m_SkillPanelBuildup.isEnable)  return;
			// Icon panels are hidden as soon as they report isEnable, so they do not appear inside
			// the popup.
			m_SkillPanelBuildup.gameObject.SetActive(false);
		}
		if (m_SelectEquipPanel != null)
		{
			if (!m_SelectEquipPanel.isEnable) return;
				m_SelectEquipPanel.gameObject.SetActive(false);
		}

		if(isWaitSession)
			return;

		m_offset.transform.localPosition = Vector3.zero;
		SetupButtonEvent();
		// The owner's hook runs after buttons are bound and before UIDisp, so it can relabel or
		// adjust parts before the popup opens.
		if (m_cbSetupPrefab != null)
			m_cbSetupPrefab(m_go_Popup, m_go_PopupComp, m_go_PopupSuccess, m_go_Popup2);

		UIDisp();
		State = BASE_UI_STATE.UPDATE;
	}

	public override void SetupObjectProc(BaseObject base_obj)
	{
		// m_setup stops an object from being handled twice; objects whose name matches no bundle
		// are still marked as set up but not stored.
		if (base_obj.m_setup) {
			return;
		}else{
			switch(base_obj.m_go.name) {
			case AB_ALCHEMY_POPUP:			SetupObjectProc_PopupUI(base_obj);			break;
			case AB_ALCHEMY_POPUP_COMP:		SetupObjectProc_PopupCompUI(base_obj);		break;
			case AB_ALCHEMY_SUCCESS:		SetupObjectProc_PopupSuccessUI(base_obj);	break;
			case AB_ALCHEMY_POPUP2:			SetupObjectProc_PopupUI2(base_obj);			break;
			}
		}
		base_obj.m_setup = true;
	}

	/// <summary>
	/// Each handler keeps the reference and hides the object, so nothing shows until UIDisp
	/// activates it.
	/// </summary>
	void SetupObjectProc_PopupUI(BaseObject base_obj)
	{
		m_go_Popup = base_obj.m_go;
		m_go_Popup.SetActive(false);
	}
	void SetupObjectProc_PopupCompUI(BaseObject base_obj)
	{
		m_go_PopupComp = base_obj.m_go;
		m_go_PopupComp.SetActive(false);
	}
	void SetupObjectProc_PopupSuccessUI(BaseObject base_obj)
	{
		m_go_PopupSuccess = base_obj.m_go;
		m_go_PopupSuccess.SetActive(false);
	}
	void SetupObjectProc_PopupUI2(BaseObject base_obj)
	{
		m_go_Popup2 = base_obj.m_go;
		m_go_Popup2.SetActive(false);
	}

	/// <summary>
	/// All three popups must already be stored: m_cbBack and m_cbNext are never null after the
	/// defaults below, so their bindings always reach m_go_Popup, m_go_Popup2 and m_go_PopupComp.
	/// </summary>
	void SetupButtonEvent()
	{
		if(m_cbWarningBuildup != null)
			euiButton.AddTouchEvent(m_go_Popup.transform, "Popup_TrainConfirm/Button_Break", EarthUIButton.Trigger.OnClick, m_cbWarningBuildup);
		if(m_cbCompSelectMat != null)
			euiButton.AddTouchEvent(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_ChangeSkill", EarthUIButton.Trigger.OnClick, m_cbCompSelectMat);
		if(m_cbCompChangeBaseEquip != null)
			euiButton.AddTouchEvent(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_ChangeWeapon", EarthUIButton.Trigger.OnClick, m_cbCompChangeBaseEquip);
		if(m_cbCompReturnBase != null) {
			euiButton.AddTouchEvent(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_Back", EarthUIButton.Trigger.OnClick, m_cbCompReturnBase);
			euiButton.SetBackButton(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_Back");
			// The return-to-base label is written only when that handler exists.
			uiUtil.SetLabelMsg(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_Back/Ok_Label", "SYS_BTN_RETURN_BASE");
		}

		// The default handler ends the scene; an owner-supplied m_cbBack replaces it on every back
		// and confirm binding below.
		if (m_cbBack == null) m_cbBack = new EarthUIButton.TouchAction(OnTouchBack);
		euiButton.AddTouchEvent(m_go_Popup.transform, "Popup_TrainConfirm/Button_Back", EarthUIButton.Trigger.OnClick, m_cbBack);
		euiButton.SetBackButton(m_go_Popup.transform, "Popup_TrainConfirm/Button_Back");
		// The confirm button under Alchemy_Popup_Offset shares the back callback, so by default it
		// also ends the scene.
		euiButton.AddTouchEvent(m_go_Popup.transform, "Alchemy_Popup_Offset/Button_Confirm", EarthUIButton.Trigger.OnClick, m_cbBack);
		euiButton.SetBackButton(m_go_Popup.transform, "Alchemy_Popup_Offset/Button_Back");

		if (m_cbNext == null) m_cbNext = new EarthUIButton.TouchAction(OnTouchNext);
		if(m_cbSkip != null)
			euiButton.AddTouchEvent(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Btn_Skip", EarthUIButton.Trigger.OnClick, m_cbSkip);
		if (m_cbNext != null)
			euiButton.AddTouchEvent(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Btn_Next", EarthUIButton.Trigger.OnClick, m_cbNext);
		if(m_cbWarningBuildup2 != null)
			euiButton.AddTouchEvent(m_go_Popup2.transform, "Alchemy_Popup_Offset/Popup_Warning/Button_Confirm", m_cbWarningBuildup2);
		if(m_cbBack != null) {
			euiButton.AddTouchEvent(m_go_Popup2.transform, "Alchemy_Popup_Offset/Popup_Warning/Button_Back", m_cbBack);
			euiButton.SetBackButton(m_go_Popup2.transform, "Alchemy_Popup_Offset/Popup_Warning/Button_Back");
		}
	}

	public void UIDisp()
	{
		// Does nothing when the chosen popup has not been stored yet; otherwise activates it and
		// plays its open animation.
		GameObject _go = m_Comp? m_go_PopupComp : m_go_Popup;
		if (_go == null) {
			return;
		}
		_go.SetActive(true);

		uiUtil.PlayAnim(_go, "open");
	}

	public override void UIDispOff()
	{
		GameObject _go = m_Comp? m_go_PopupComp : m_go_Popup;
		if (_go == null) {
			return;
		}
		_go.SetActive(true);

		uiUtil.PlayAnim(_go, "close");
	}

	public override IEnumerator UIOpen(bool notFadeOut = false)
	{
		// Waits while State is NONE, fades out unless FadeValue is 1, and waits for resources
		// before switching to LOAD.
		Play = true;
		while (State == BASE_UI_STATE.NONE) yield return null;
		if (FadeValue != 1) SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, FadeValue);
		if (!Resources.IsLoadCompleted()) yield return Resources.WaitLoad();
		State = BASE_UI_STATE.LOAD;
		// One frame passes after entering LOAD before SetupProc and Disp run.
		yield return null;
		SetupProc();
		coroutineUIOpen = null;
		Disp();
	}

	void OnTouchBack(GameObject obj)
	{
		EndScene();
	}
	/// <summary>
	/// An empty override, so presses that fall through this popup are ignored.
	/// </summary>
	public override void OnFallThroughPress(bool isDown) {}

	/// <summary>
	/// Clears the Next flag so the owner can detect a later tap.
	/// </summary>
	public void ResetTouch()
	{
		isTouch = false;
	}

	public bool IsTouch()
	{
		return isTouch;
	}

	void OnTouchNext(GameObject obj)
	{
		isTouch = true;
	}

}
