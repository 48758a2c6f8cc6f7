/*
 * Drives an equipment buildup popup: it loads three UI prefabs and several sprites, hides each
 * prefab once it is set up, and binds caller-supplied touch callbacks to their buttons. It then
 * shows either the confirmation popup or the completion popup, depending on m_Comp. PreLoad
 * registers the assets, and Load requests them and moves State to SETUP. Setup returns with State
 * unchanged until every object, sprite and the item icon is ready; it then binds buttons, hands
 * the three prefabs to m_cbSetupPrefab, displays, and sets State to UPDATE. The Next button only
 * raises a flag that callers read with IsTouch and clear with ResetTouch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiEquipmentBuildupPopup : euiBaseCommon
{
	// 初期化時実行メソッド定義
	public delegate void SetupPrefab( GameObject obj, GameObject obj_comp, GameObject obj_success );
	 
    // 錬成UIオブジェクト
    private const string AB_ALCHEMY_POPUP = "Alchemy_Popup2";
    /// <summary>
    /// These names are both load keys and the GameObject names that SetupObjectProc switches on, so
    /// a prefab whose object carries another name is never stored in its field.
    /// </summary>
    private const string AB_ALCHEMY_POPUP_COMP = "Alchemy_SkillUp_direction_UI3";
    private const string AB_ALCHEMY_SUCCESS = "Alchemy_Comment_Success";

    /// <summary>
    /// Each is null until SetupObjectProc handles the matching prefab; SetupButtonEvent uses these
    /// without checks and relies on Setup calling IsCompleteSetupObject first.
    /// </summary>
    private GameObject m_go_Popup;
	private GameObject m_go_PopupComp;
	private GameObject m_go_PopupSuccess;

	// 使用ソート装備
	public bool m_isWeapon = true;

    /// <summary>
    /// Callbacks left null get no button binding, except m_cbBack, which defaults to OnTouchBack,
    /// and m_cbNext, which SetupButtonEvent always overwrites.
    /// </summary>
    public EarthUIButton.TouchAction m_cbWarningBuildup;
    public EarthUIButton.TouchAction m_cbCompSelectMat;
    public EarthUIButton.TouchAction m_cbCompChangeBaseEquip;
    public EarthUIButton.TouchAction m_cbCompReturnBase;
    public EarthUIButton.TouchAction m_cbBack;		// 戻るボタン押下時処理
    public EarthUIButton.TouchAction m_cbSkip;
    public EarthUIButton.TouchAction m_cbNext;		// 進むボタン押下時処理
	public SetupPrefab m_cbSetupPrefab;             // 初期化時メソッド

    public EarthUISprite m_BtnContinue;				// 一覧に戻るボタン
	public euiIconItem m_EquipPanelBuildup;         // 選択中装備

    // 完了パネル分岐
    public Boolean m_Comp;

	/// <summary>
	/// While true, Setup stops after hiding the icon but before positioning and binding, so State
	/// stays SETUP.
	/// </summary>
	public bool isWaitSession = false;

	/// <summary>
	/// Load raises the priority of these same sprite names, so the two lists must stay in step.
	/// </summary>
	protected override void PreLoad()
	{
		ChangePreloadPriority();

        Resources.EntryLoadObject(AB_ALCHEMY_POPUP);
        Resources.EntryLoadObject(AB_ALCHEMY_POPUP_COMP);
        Resources.EntryLoadObject(AB_ALCHEMY_SUCCESS);
		Instances.EntryLoadSprite("Alchemy_great_succcess");
		Instances.EntryLoadSprite("Alchemy_ultra_succcess");
		Instances.EntryLoadSprite("CHA0012");
		Instances.EntryLoadSprite("CHA0012_01");
		Instances.EntryLoadSprite("CHA0012_08");

	}

	protected override void Load()
    {
        ChangeLoadPriority();

        // UIロード
        StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP));
        StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP_COMP));
        StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_SUCCESS));
		Instances.ChangePriorityLoadSprite("Alchemy_great_succcess");
		Instances.ChangePriorityLoadSprite("Alchemy_ultra_succcess");
		Instances.ChangePriorityLoadSprite("CHA0012");
		Instances.ChangePriorityLoadSprite("CHA0012_01");
		Instances.ChangePriorityLoadSprite("CHA0012_08");

        // 選択装備
        m_EquipPanelBuildup = AddLayout<euiIconItem>();
	    m_EquipPanelBuildup.useDetailModeEquip = true;		
        m_EquipPanelBuildup.dispSetting.detailMode = true;
        m_EquipPanelBuildup.dispSetting.detailLongForced = true;
        m_EquipPanelBuildup.dispSetting.touchEnable = false;
        m_EquipPanelBuildup.Load();
        m_EquipPanelBuildup.ChangeLoadPriority(10);

		State = BASE_UI_STATE.SETUP;
	}

    protected override void RemoveProc()
    {
        if (m_EquipPanelBuildup != null)
        {
            m_EquipPanelBuildup.Unload();
        }
    }

	protected override void Setup()
    {
        // Each guard returns without changing State, in this order: instantiated objects, sprites,
        // then the icon.
        if (IsCompleteSetupObject() == false) return;

        if (Instances.IsLoadCompleted() == false) return;

        if (m_EquipPanelBuildup != null)
        {
            if (m_EquipPanelBuildup.isEnable == false) return;

            m_EquipPanelBuildup.gameObject.SetActive(false);
        }

		if( isWaitSession == true ) return;

		m_offset.transform.localPosition = Vector3.zero;

        SetupButtonEvent();

		if( m_cbSetupPrefab != null ) {
			m_cbSetupPrefab( m_go_Popup, m_go_PopupComp, m_go_PopupSuccess ); 
		}

        UIDisp();

        State = BASE_UI_STATE.UPDATE;
    }

    // オブジェクト生成時のSetup
    public override void SetupObjectProc(BaseObject base_obj)
    {
        // The m_setup flag makes this run once per object, so a repeat call neither rebinds a
        // field nor hides the object again.
        if (base_obj.m_setup == true) return;

        switch (base_obj.m_go.name)
        {
        case AB_ALCHEMY_POPUP:
            SetupObjectProc_PopupUI(base_obj);
            break;
        case AB_ALCHEMY_POPUP_COMP:
            SetupObjectProc_PopupCompUI(base_obj);
            break;
        case AB_ALCHEMY_SUCCESS:
            SetupObjectProc_PopupSuccessUI(base_obj);
            break;
        default:
            break;
        }
        
        // セットアップ終了
        base_obj.m_setup = true;
    }

    // Popup
    private void SetupObjectProc_PopupUI(BaseObject base_obj)
    {
        m_go_Popup = base_obj.m_go;
        uiUtil.SetActive(m_go_Popup, false);
    }

    // PopupComp
    private void SetupObjectProc_PopupCompUI(BaseObject base_obj)
    {
        m_go_PopupComp = base_obj.m_go;
        uiUtil.SetActive(m_go_PopupComp, false);

		// Exactly one of the weapon and armor backgrounds is left active, chosen by m_isWeapon
		// when the prefab is set up; a later change to m_isWeapon does not touch them. Either
		// child may be absent, hence the null checks.
		Transform bg_wep = m_go_PopupComp.transform.FindChild("Offset/Weapon_Obj/Background_Wep");
		Transform bg_arm = m_go_PopupComp.transform.FindChild("Offset/Weapon_Obj/Background_Arm");
		if( bg_wep != null ) {
			bg_wep.gameObject.SetActive( m_isWeapon );
		}
		if( bg_arm != null ) {
			bg_arm.gameObject.SetActive( !m_isWeapon );
		}

        EarthUILabel next_exp_label = FindComponent<EarthUILabel>(m_go_PopupComp.transform, "Offset/Weapon_Obj/Exp_Obj/Next_Label");
        if (next_exp_label != null)
        {
            uiUtil.SetLabelMsg(next_exp_label, "強化値アップまであと");
            next_exp_label.SetDimensions(180, 16);
            // Exp_Label is repositioned only when Next_Label was found, to sit beside the label
            // resized to 180 by 16.
            m_go_PopupComp.transform.Find("Offset/Weapon_Obj/Exp_Obj/Exp_Label").localPosition = new Vector3(-34f, -100f);
        }
    }

    // PopupSuccess
    private void SetupObjectProc_PopupSuccessUI(BaseObject base_obj)
    {
        m_go_PopupSuccess = base_obj.m_go;
        uiUtil.SetActive(m_go_PopupSuccess, false);
    }

    private void SetupButtonEvent()
    {
        // 錬成実行ボタン
        if (m_cbWarningBuildup != null)
		    euiButton.AddTouchEvent(m_go_Popup.transform, "Alchemy_Popup_Offset/Popup_TrainConfirm/Button_Confirm", EarthUIButton.Trigger.OnRelease, m_cbWarningBuildup);

        // 素材変更
        if( m_cbCompSelectMat != null )
	        euiButton.AddTouchEvent( m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_ChangeSkill", EarthUIButton.Trigger.OnRelease, m_cbCompSelectMat );
		// チェンジ
        if (m_cbCompChangeBaseEquip != null)
	        euiButton.AddTouchEvent( m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_ChangeWeapon", EarthUIButton.Trigger.OnRelease, m_cbCompChangeBaseEquip );
		// 錬成に戻る
        if (m_cbCompReturnBase != null)
        {
	        euiButton.AddTouchEvent( m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_Back", EarthUIButton.Trigger.OnRelease, m_cbCompReturnBase );
            euiButton.SetBackButton(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_Back");
            uiUtil.SetLabelMsg(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Button_Back/Ok_Label", "SYS_BTN_RETURN_BASE");
        }
        // 戻る
        if (m_cbBack == null)
		    m_cbBack = OnTouchBack;
        euiButton.AddTouchEvent(m_go_Popup.transform, "Alchemy_Popup_Offset/Popup_TrainConfirm/Button_Back", EarthUIButton.Trigger.OnRelease, m_cbBack);
        euiButton.SetBackButton(m_go_Popup.transform, "Alchemy_Popup_Offset/Popup_TrainConfirm/Button_Back");

        euiButton.AddTouchEvent(m_go_Popup.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Button_Back", EarthUIButton.Trigger.OnRelease, m_cbBack);
        euiButton.SetBackButton(m_go_Popup.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Button_Back");

        // 次へ
        m_cbNext = OnTouchNext;

		// スキップ
        if (m_cbSkip != null)
            euiButton.AddTouchEvent(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Btn_Skip", EarthUIButton.Trigger.OnRelease, m_cbSkip);

        // m_cbNext was just assigned, so this check always passes and Btn_Next always calls
        // OnTouchNext, whatever a caller set.
        if (m_cbNext != null)
            euiButton.AddTouchEvent(m_go_PopupComp.transform, "Offset/Popup_TrainFinish/Btn_Next", EarthUIButton.Trigger.OnRelease, m_cbNext);
    }

    public void UIDisp() {
        // True selects the completion prefab, false the confirmation prefab; nothing happens if
        // the chosen one is not set up yet.
        GameObject go = (m_Comp) ? m_go_PopupComp : m_go_Popup;
        if (go == null)
            return;

        go.SetActive(true);
        uiUtil.PlayAnim(go, "open");
    }

	public override void UIDispOff()
	{
        GameObject go = (m_Comp) ? m_go_PopupComp : m_go_Popup;
        if (go == null)
			return;

		// The object is activated, not hidden, so the close animation can play; it remains active
		// after this call.
		go.SetActive(true);
		uiUtil.PlayAnim( go, "close" );
	}

	// 遷移後の開始アニメーション
	public override IEnumerator UIOpen( bool notFadeOut = false )
	{
		// Waits out INIT, finishes a partial fade, waits for preloads, sets LOAD, then waits one
		// frame and for any fade to end before SetupProc and Disp.
		Play = true;
		while( m_State == BASE_UI_STATE.INIT ) {
			yield return null;
		}

		if( FadeValue != 1 ) {	// 表示が完了してなければ修正
			nguiMng.instance.FadeOut( this, FadeValue, 0.375f );
		}

		// 事前ロード待ち
		if( Resources.IsLoadCompleted() == false ) {
			yield return Resources.WaitLoad(false);		
		}

		State = BASE_UI_STATE.LOAD;

		yield return null;
		while( nguiMng.instance.IsFadePlay() == true ) yield return 0;

		SetupProc();

		// Cleared before Disp, marking the open sequence as finished.
		coroutineUIOpen = null;

		Disp();
	}

	private void OnTouchBack( GameObject obj )
	{
		EndScene();
	}

	/// <summary>
	/// Empty body, so presses that fall through to this UI do nothing here.
	/// </summary>
	public override void OnFallThroughPress( bool isDown )
	{
	}
		
	/// <summary>
	/// Set only by Btn_Next and cleared only by ResetTouch, so a caller must reset it before it can
	/// detect the next press.
	/// </summary>
	private bool isTouch = false;
	public void ResetTouch() { isTouch = false; }
	public bool IsTouch() { return isTouch; }
	private void OnTouchNext( GameObject obj )
    {
        isTouch = true;
    }
}
