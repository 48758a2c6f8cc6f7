/*
 * Handles touches and state changes for a skill buildup screen. Tab, icon, footer and popup
 * handlers first check guards, such as IsPlayCoroutine and whether m_equipDetail is still setting
 * a skill. They then either act directly or call ChangeState, which closes the setup popup, stores
 * m_state, runs the matching Setup method and calls Refresh. Shared fields carry the selection
 * between handlers: m_SelectSkillUnique, m_SelectEquipmentUnique, m_selectSkillSlotNo,
 * m_isSkillSet, m_isSkillMode and FixSelectMaterials. A buildup runs only after material, gold and
 * warning checks pass. Setting a skill in skill mode goes through one stored coroutine that waits
 * for the equipment detail before showing completion.
 */
using System.Collections.Generic;

using System.Collections;
using UnityEngine;

public partial class euiSkillBuildup : euiBaseCommon
{
	/// <summary>
	/// Subtabs 3 to 5 follow one pattern: clear the current list's cursor, reapply fixed materials
	/// if the skill page is set up, and play the subtab animation. Only in the material-select
	/// state do they swap to the matching stock category. The info label is updated last so it
	/// reads whichever list is current after the swap.
	/// </summary>
	private void OnTouchTab_SkillTab3(GameObject obj)
	{
		if (m_iconListSkillNow != null) {
			m_iconListSkillNow.ResetCursorSelect ();
		}
		if (isSetupPageSkill) {
			// ResetupSelectMaterial clears the cursor again and re-marks every entry of
			// FixSelectMaterials, so fixed materials stay selected after the reset above.
			ResetupSelectMaterial();
		}
		SetTransPlayAnim ("listBgSkillAnimator", "subtab3");
		if (m_state == STATE.SKILL_BUILDUP_SELECT_MAT_SKILL) {
			DispSkillList (eSKILL_CATEGORY.STOCK_SKILL3);
		}
		UpateSelectInfoLabel (m_iconListSkillNow);
	}

	private void OnTouchTab_SkillTab4(GameObject obj)
	{
		if (m_iconListSkillNow != null) {
			m_iconListSkillNow.ResetCursorSelect ();
		}
		if (isSetupPageSkill) {
			ResetupSelectMaterial();
		}
		SetTransPlayAnim ("listBgSkillAnimator", "subtab4");
		if (m_state == STATE.SKILL_BUILDUP_SELECT_MAT_SKILL) {
			DispSkillList (eSKILL_CATEGORY.STOCK_SKILL4);
		}
		UpateSelectInfoLabel (m_iconListSkillNow);
	}

	private void OnTouchTab_SkillTab5(GameObject obj)
	{
		if (m_iconListSkillNow != null) {
			m_iconListSkillNow.ResetCursorSelect ();
		}
		if (isSetupPageSkill) {
			ResetupSelectMaterial();
		}
		SetTransPlayAnim ("listBgSkillAnimator", "subtab5");
		if (m_state == STATE.SKILL_BUILDUP_SELECT_MAT_SKILL) {
			DispSkillList (eSKILL_CATEGORY.STOCK_SKILL5);
		}
		UpateSelectInfoLabel (m_iconListSkillNow);
	}

	/// <summary>
	/// Needs no running coroutine, no skill set in progress and a selected skill. A skill already
	/// at max level opens ERROR1 instead of the confirm screen.
	/// </summary>
	public void OnTouchMoveSceneBuildup(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		if (m_equipDetail.IsExecSetSkill ()) {
			return;
		}

		if (m_SelectSkillUnique == null) {
			return;
		}

		// 限界突破している場合はポップアップを出す
		if (m_SelectSkillUnique.IsLevelMax ()) {
			ChangeState (STATE.SKILL_BUILDUP_POPUP_ERROR1);
			return;
		}

		// Fixed materials are cleared and m_isSkillSet lowered so the confirm screen starts in
		// buildup mode with no carried-over materials.
		if (FixSelectMaterials != null) {
			FixSelectMaterialsClear ();
		}
		m_isSkillSet = false;
		ChangeState (STATE.SKILL_BUILDUP_CONFIRM);
	}

	/// <summary>
	/// Only opens the ERROR9 popup state; the removal itself is done by
	/// OnTOuchMoveSceneSkillTakeOffExec.
	/// </summary>
	public void OnTouchMoveSceneSkillTakeOff(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		if (m_equipDetail.IsExecSetSkill ()) {
			return;
		}

		ChangeState (STATE.SKILL_BUILDUP_POPUP_ERROR9);
	}

	public void OnTOuchMoveSceneSkillTakeOffExec(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		if (m_equipDetail.IsExecSetSkill ()) {
			return;
		}

		// After removing all skills, the SET footer button and the remove button are turned off,
		// both popups are closed, and the state returns to skill selection.
		ExecSkillRemoveAll ();
		euiBuildupUtil.SetFooterButtonState (m_listFooter4UI.Trans, euiBuildupUtil.eBTN_TYPE.SET, false, true);
		SetupSkillRemoveBtn (m_listFooter4UI.Trans, false);
		DispOffSetupPopup ();
		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
		ChangeState (STATE.SKILL_BUILDUP_SELECT_SKILL);
	}

	/// <summary>
	/// Slot numbers of zero or less are rejected. Outside skill mode this starts the scene-change
	/// coroutine with m_isSkillSet true and single selection. In skill mode it closes the popup and
	/// sets the skill through StartSkillSet2.
	/// </summary>
	public void OnTouchMoveSceneSkillSet(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		if (m_equipDetail.IsExecSetSkill ()) {
			return;
		}

		if (m_selectSkillSlotNo <= 0) {
			return;
		}

		if (!m_isSkillMode) {
			if (FixSelectMaterials != null) {
				FixSelectMaterialsClear ();
			}

			m_isMultiSelect = false;
			m_isSkillSet = true;
			coroutineChangeScene = StartChangeScene();
			StartCoroutine(coroutineChangeScene);
		} else {
			DispOffSetupPopup ();
			StartSkillSet2 ();
		}
	}




	/// <summary>
	/// Sets the skill and updates the detail window, then polls at each end of frame until
	/// m_equipDetail reports no set in progress. It waits 0.3 s, opens the completion popup and
	/// clears coroutineSetSkill2 so a later StartSkillSet2 can run again.
	/// </summary>
	private IEnumerator ExecSkillSet2()
	{
		ExecSkillSet ();
		m_equipDetail.UpdateWindow2 ();
		while (m_equipDetail.IsExecSetSkill ()) {
			yield return new WaitForEndOfFrame ();
		}
		yield return new WaitForSeconds (0.3f);
		ChangeState (STATE.SKILL_BUILDUP_POPUP_COMP_SET);
		coroutineSetSkill2 = null;
	}

	/// <summary>
	/// Starts ExecSkillSet2 only while no reference is stored, so repeated touches during a set
	/// start no second run.
	/// </summary>
	private void StartSkillSet2()
	{
		if (coroutineSetSkill2 == null) {
			coroutineSetSkill2 = ExecSkillSet2 ();
			StartCoroutine (coroutineSetSkill2);
		}
	}

	private bool IsExecSkillSet2()
	{
		return (coroutineSetSkill2 != null);
	}

	public void OnTouchSetupPopupClose(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		DispOffSetupPopup ();
	}

	/// <summary>
	/// The order of checks decides which popup appears. First an open buildup popup or no selected
	/// material stops the handler, then missing gold opens ERROR3, then a material warning opens
	/// WARNING, then exceeding max level opens ERROR11. For example, a cost of 500 with 400 gold
	/// shows ERROR3, and the later checks are not reached.
	/// </summary>
	private void OnTouchBuildup(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		if (nguiMng.instance.IsPlayScene<euiSkillBuildupPopup> ()) {
			return;
		}

		if (obj == null) {
			return;
		}

		// 素材が選択されていない場合
		if (!IsSelectMaterial ()) {
			return;
		}

		// お金足りてる？
		int need_gold = GetCost(m_SelectSkillUnique, GetSelectMatCount());
		int gold = euiBaseUtil.GetHaveMoney();
		if (need_gold > gold) {
			ChangeState (STATE.SKILL_BUILDUP_POPUP_ERROR3);
			return;
		}


		// 警告出す？
		if (CheckBuildupWarning ()) {
			ChangeState (STATE.SKILL_BUILDUP_POPUP_WARNING);
			return;
		}

		// 警告出す？
		if (CheckBuildupWarningLimitOver ()) {
			ChangeState (STATE.SKILL_BUILDUP_POPUP_ERROR11);		// 最大Lvを超えた場合
			return;
		}


		// The COMP state is set before ExecBuildup runs and the StartBuildup coroutine starts.
		ChangeState (STATE.SKILL_BUILDUP_POPUP_COMP);
		ExecBuildup ();
		StartCoroutine(StartBuildup());
	}

	/// <summary>
	/// TryGetTouchMatNo writes the touched slot into m_selectSlotNo; a failed lookup switches to
	/// multi-select. While the warning label is visible, a single-slot touch is ignored and a
	/// multi-select touch is turned back into single select before the state change.
	/// </summary>
	private void OnTouchMoveSceneSelectMat(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		m_isMultiSelect = !euiBuildupUtil.TryGetTouchMatNo(obj, out m_selectSlotNo);
		Transform warnLabel = GetTransform("warningLabel");
		if (warnLabel != null && warnLabel.gameObject.activeSelf)
		{
			if (m_isMultiSelect) {
				m_isMultiSelect = false;
			} else {
				return;
			}
		}
		ChangeState (STATE.SKILL_BUILDUP_SELECT_MAT_SKILL);
	}

	/// <summary>
	/// Works only in the confirm state. A non-negative index from TouchRemoveMatNo clears that slot
	/// with null, recomputes the gold label from the remaining material count and sets up the
	/// confirm view again with true.
	/// </summary>
	private void OnTouchTakeOffMaterial(GameObject obj)
	{

		if (m_state != STATE.SKILL_BUILDUP_CONFIRM) {
			return;
		}

		if (IsPlayCoroutine()) {
			return;
		}

		if (obj == null) {
			return;
		}

		int index = euiBuildupUtil.TouchRemoveMatNo(obj);
		if (index >= 0) {
			m_multiSelectInfo.SetInfo(null, index);
			euiBuildupUtil.SetGoldLabel(m_listFooter2UI.Trans, GetCost(m_SelectSkillUnique, GetSelectMatCount()), euiBaseUtil.GetHaveMoney(), m_go_GoldFail, "SYS_FOOTER_INFO_0", false);
			SetupConfirm(true);
		}
	}

	/// <summary>
	/// In set mode, tapping the icon whose category and id match the selected skill marks it for
	/// removal, which lets it through even when faded; any other faded icon is ignored. A new
	/// selection (cursorSelect below 0) is refused once iconSelectCount reaches SelectMaxSkill, but
	/// deselecting is not limited.
	/// </summary>
	private void OnTouchSelect(euiIconItem icon)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		euiSkillIconList list = m_iconListSkillNow;
		bool isSkillOff = false;

		if (list == null || icon == null) {
			return;
		}

		if (m_isSkillSet && icon != null && m_SelectSkillUnique != null) {
			// 選択中のスキルを外す
			if (icon.GetInfoSkill.uniqueCategory == m_SelectSkillUnique.uniqueCategory && icon.GetInfoSkill.uniqueId == m_SelectSkillUnique.uniqueId) {
				isSkillOff = true;
			}
		}

		if (!isSkillOff) {
			if (icon.IsFade ()) {
				return;
			}
		}

		bool isSelectCountPlus = true;
		if (icon.dispSetting.cursorSelect >= 0) {
			isSelectCountPlus = false;
		}

		if (isSelectCountPlus) {
			if (list.iconSelectCount >= SelectMaxSkill) {
				// もう選択できない
				isSelectCountPlus = false;
				return;
			}
		}

		// Toggles the icon's cursor, then refreshes darkening, the info label and the footer from
		// the list's new selection.
		list.OnTouchIconCursorSelect (icon.GetInfoSkill.uniqueCategory, icon.GetInfoSkill.uniqueId);
		UpdateMaterialListDark ();
		UpateSelectInfoLabel (list);
		List<infoSkillOrb> info_list = list.GetSelectInfoList ();
		UpdateSelectMaterialFooterData (info_list);

		// In single-select mode the tap also acts at once. In set mode it removes the selected
		// skill, opens ERROR10 if IsEqup is true, or sets the tapped skill. In buildup mode it
		// stores the skill in slot m_selectSlotNo and returns to confirm.
		if (!m_isMultiSelect) {
			if (m_isSkillSet) {
				if (isSkillOff) {
					if (m_SelectSkillUnique != null) {
						ExecSkillRemove ();
						ChangeState (STATE.SKILL_BUILDUP_SELECT_SKILL);
					}
				} else {
					m_SelectSkillUnique = icon.GetInfoSkill;
					if (m_SelectSkillUnique != null) {
						// スキルがこのエクィップに装備中の場合は確変を表示
						if (m_SelectSkillUnique.IsEqup ()) {
							ChangeState (STATE.SKILL_BUILDUP_POPUP_ERROR10);
						} else {
							ExecSkillSet ();
							ChangeState (STATE.SKILL_BUILDUP_SELECT_SKILL);
						}
					}
				}
			} else {
				m_multiSelectInfo.SetInfo(icon.GetInfoSkill, m_selectSlotNo);
				ChangeState (STATE.SKILL_BUILDUP_CONFIRM);
			}
		}
	}


	/// <summary>
	/// Copies the current list's selection into FixSelectMaterials, then returns to confirm.
	/// </summary>
	private void OnTouchSelectFix(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		FixSelectMaterial ();
		ChangeState (STATE.SKILL_BUILDUP_CONFIRM);
	}

	/// <summary>
	/// Clears the footer selection and the list cursor, then recomputes footer data, darkening and
	/// the label from the list's selection after the reset.
	/// </summary>
	private void OnTouchSelectClear(GameObject obj)
	{

		if (IsPlayCoroutine()) {
			return;
		}

		m_listFooter3UI.OnTouchSelectClear (obj);
		m_iconListSkillNow.ResetCursorSelect ();
		UpdateSelectMaterialFooterData (m_iconListSkillNow.GetSelectInfoList ());
		UpdateMaterialListDark ();
		UpateSelectInfoLabel (m_iconListSkillNow);
	}

	/// <summary>
	/// Reached from the warning popup, which OnTouchBuildup opens before its max-level check, so
	/// the limit is checked here. Unlike OnTouchBuildup, ExecBuildup runs before the state change.
	/// </summary>
	private void OnTouchBuildupPopup(GameObject obj)
	{
		// 最大Lvを超えた場合
		if (CheckBuildupWarningLimitOver ()) {
			ChangeState (STATE.SKILL_BUILDUP_POPUP_ERROR11);
		} else {
			// スキル強化の実行
			ExecBuildup ();
			StartCoroutine(StartBuildup());
			ChangeState (STATE.SKILL_BUILDUP_POPUP_COMP);
		}

		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
	}
	/// <summary>
	/// Runs the buildup without the max-level check, then closes the popup.
	/// </summary>
	private void OnTouchBuildupPopup2(GameObject obj)
	{
		// スキル強化の実行
		ExecBuildup ();
		StartCoroutine(StartBuildup());
		ChangeState (STATE.SKILL_BUILDUP_POPUP_COMP);

		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
	}

	private void OnTouchPopupChangeEquip(GameObject obj)
	{
		ChangeState (STATE.SKILL_BUILDUP_SELECT_EQUIP);

		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
	}

	/// <summary>
	/// Leaves for confirm only when the AFTER parameter is not at max level; otherwise the popup
	/// stays open.
	/// </summary>
	private void OnTouchPopupSelectMaterial(GameObject obj)
	{
		if (!m_buildupParam [(int)BUILDUP_PARAM.AFTER].maxlv) {
			ChangeState (STATE.SKILL_BUILDUP_CONFIRM);

			euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup> ();
			if (popup != null) {
				popup.UICloseStart (false);
			}
		}
	}

	/// <summary>
	/// Only sets isEndScene and closes the popup; the state is not changed here.
	/// </summary>
	private void OnTouchPopupReturnBase(GameObject obj)
	{
		isEndScene = true;

		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
	}

	private void OnTouchPopupWarning6(GameObject obj)
	{
		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
		ChangeState (STATE.SKILL_BUILDUP_SELECT_SKILL);
	}

	/// <summary>
	/// In ERROR7 the skill is set through the coroutine, which shows completion once the detail
	/// window settles. From any other state it is set immediately and the state returns to skill
	/// selection.
	/// </summary>
	private void OnTouchPopupWarning7(GameObject obj)
	{
		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
		if (m_state == STATE.SKILL_BUILDUP_POPUP_ERROR7) {
			StartSkillSet2 ();
		} else {
			ExecSkillSet ();
			ChangeState (STATE.SKILL_BUILDUP_SELECT_SKILL);
		}
	}

	/// <summary>
	/// For an equipped skill, its equipment becomes selected and the slot whose orb id matches
	/// becomes m_selectSkillSlotNo; if ids repeat, the last match wins. Buildup mode is then
	/// forced, the same checks as the buildup touch run, and the skill button popups close.
	/// </summary>
	private void OnTouchPopupBtnBuildup(GameObject obj)
	{
		if (m_SelectSkillUnique != null && m_SelectSkillUnique.IsEqup ()) {
			m_SelectEquipmentUnique = m_SelectSkillUnique.GetEquip ();
			for(int i = 0; i < m_SelectEquipmentUnique.skillOrbIds.Length; i++)
			{
				if(m_SelectEquipmentUnique.skillOrbIds[i] == m_SelectSkillUnique.uniqueId)
				{
					m_selectSkillSlotNo = i;
				}
			}
		}
		m_isSkillSet = false;
		OnTouchMoveSceneBuildup (obj);
		OnTouckClose (obj);
	}

	private void OnTouchPopupBtnSet(GameObject obj)
	{
		m_isSkillSet = true;
		ChangeState (STATE.SKILL_BUILDUP_SELECT_SET_EQUIP);
		OnTouckClose (obj);
	}

	/// <summary>
	/// Returns to skill selection in plain buildup mode, with m_isSkillSet and m_isSkillMode both
	/// false.
	/// </summary>
	private void OnTouchPopupBtnEqupConf(GameObject obj)
	{
		if (m_SelectSkillUnique != null && m_SelectSkillUnique.IsEqup ()) {
			m_SelectEquipmentUnique = m_SelectSkillUnique.GetEquip ();
		}
		m_isSkillSet = false;
		m_isSkillMode = false;
		ChangeState (STATE.SKILL_BUILDUP_SELECT_SKILL);
		OnTouckClose (obj);
	}

	/// <summary>
	/// A fall-through press closes the button popups when either is displayed; OnTouckClose hides
	/// both, so it runs twice when both are shown.
	/// </summary>
	private void OnFallThroughPressPopupBtn(GameObject obj)
	{
		if (m_eui_popup_skill_btn.IsDisp ()) {
			OnTouckClose (null);
		}
		if (m_eui_popup_skill_btn2.IsDisp ()) {
			OnTouckClose (null);
		}
	}

	private void OnTouckClose(GameObject obj)
	{
		if (m_eui_popup_skill_btn != null) {
			m_eui_popup_skill_btn.DispOff ();
		}
		if (m_eui_popup_skill_btn2 != null) {
			m_eui_popup_skill_btn2.DispOff ();
		}
	}


	private void OnTouchSetEquip(euiIconItem eui)
	{
		m_SelectEquipmentUnique = eui.GetInfoEquip;
		ChangeState (STATE.SKILL_BUILDUP_SELECT_SKILL);
	}

	private void OnLongPressSetEquip(euiIconItem eui)
	{
	}

	private void OnTouchPopupChangeSkil(GameObject obj)
	{
		euiSkillBuildupPopup popup = nguiMng.instance.GetScene<euiSkillBuildupPopup>();
		if (popup != null) {
			popup.UICloseStart(false);
		}
		ChangeState (STATE.SKILL_BUILDUP_SELECT_EQUIP);
	}



	# region セットアップ系
	//---------------- セットアップ系

	// 状態設定
	private void ChangeState(STATE state)
	{
		// Relies on enum order: every state declared before SKILL_BUILDUP_CONFIRM hides the
		// gold-fail display.
		if ((int)state < (int)STATE.SKILL_BUILDUP_CONFIRM) {
			m_eui_gold_fail.DispOffObject(false);
		}
		// The setup popup is closed on every transition before m_state changes.
		DispOffSetupPopup ();
		m_state = state;



		// States without a case, such as the popup and error states, only store m_state and call
		// Refresh.
		switch (state) {
		case STATE.SKILL_BUILDUP_SELECT_EQUIP:			// エクィップ装備アイコンリスト
			SetupSelectEquip ();
			break;

		case STATE.SKILL_BUILDUP_SELECT_SKILL:			// バイタルにセットされたスキル一覧
			SetupSelectSkill ();
			break;

		case STATE.SKILL_BUILDUP_CONFIRM:				// 強化確認
			SetupConfirm (false);
			break;

		case STATE.SKILL_BUILDUP_SELECT_MAT_SKILL:		// 元にするスキルを選択
			SetupSelectMatSkill (false);
			break;

		case STATE.SKILL_BUILDUP_SELECT_SET_EQUIP:		// スキルを装着するエクィップ
			SetupSelectSetEquip ();
			break;

		default:
			break;
		}

		Refresh ();
	}

	/// <summary>
	/// Builds the per-slot popup with a base (buildup) button and a set button. It decides each
	/// button's validity and visibility, anchors the popup to the slot, then picks a layout.
	/// </summary>
	private void DispSetupPopup(int slot_no, infoSkillOrb info)
	{
		// Close button x position: 234 for the two-button layout, replaced by LIST_END_OFS_Y3 for
		// the narrower layouts.
		float WIN_OLD_X = 234.0f;
		if (m_eui_popup_skill_btn2 == null) {
			return;
		}
		euiBaseObject ui = m_eui_popup_skill_btn2.GetBaseObject ();
		if (ui == null || ui.IsInit() == false) {
			return;
		}
		m_eui_popup_skill_btn2.DispOff ();

		Transform btn0 = ui.cTransform.FindChild ("Offset/Button1");
		Transform btn1 = ui.cTransform.FindChild ("Offset/Button2");
		Transform win = ui.cTransform.FindChild ("Offset/Window");
		Transform cls = ui.cTransform.FindChild ("Offset/Close_Button");


		// The base button is valid only when the slot has info and the selected skill is below max
		// level. The set button is off for slot 0 and otherwise needs a weapon skill. In skill
		// mode it must also pass CanSkillSet when the equipment's category array has an entry for
		// the slot.
		bool isBaseInfoActive = false;
		bool isSetActive = false;

		// 元にするスキルはメインスキルすべてLvMAX以下
		if (info != null && m_SelectSkillUnique != null && m_SelectSkillUnique.IsLevelMax () == false)
		{
			isBaseInfoActive = true;	// 元にするスキルとして活性
		}

		if (slot_no == 0)
		{
			isSetActive = false;	// スキルスロット0はサポートスキルであり装着できない
		}
		else {
			if (m_isSkillMode) {
				// スキル付け替えモードだったらスキルが装着可能かを判定する
				isSetActive = m_SelectSkillUnique != null && m_SelectSkillUnique.isWeapon;	// メインスキル以外は装着不可
				if (isSetActive) {
					if (info != null && m_SelectEquipmentUnique != null) {
						if (m_SelectEquipmentUnique.skillOrbCategorys != null && m_SelectEquipmentUnique.skillOrbCategorys.Length > slot_no)
						{
							isSetActive = euiBuildupUtil.CanSkillSet (info, m_SelectEquipmentUnique, slot_no);
						}
					}
				}
			}
			else {
				isSetActive = m_SelectSkillUnique != null && m_SelectSkillUnique.isWeapon;	// メインスキル以外は装着不可
			}
		}

		// The base button is valid only outside skill mode and is always shown, greyed when
		// invalid; the set button is shown only when setting is allowed.
		euiButton.AddTouchEvent(btn0, OnTouchMoveSceneBuildup);
		euiButton.AddTouchEvent(btn1, OnTouchMoveSceneSkillSet);
		euiButton.AddTouchEvent(cls, OnTouchSetupPopupClose);


		// 元にするスキルは装着中のものは不可能
		euiBaseCommon.SetButtonValid (btn0, euiButton.eType.Yellow, isBaseInfoActive && !m_isSkillMode, true);	// Inactiveの場合は灰色利！
		euiBaseCommon.SetButtonValid (btn1, euiButton.eType.Yellow, isSetActive, true);	// Inactiveの場合は灰色利！
		uiUtil.SetActive (btn0, true);
		uiUtil.SetActive (btn1, isSetActive);

		Transform arrow0 = ui.cTransform.FindChild ("Offset/Arrow1");
		Transform arrow1 = ui.cTransform.FindChild ("Offset/Arrow2");

		// Slots below 4 use Arrow1 and y -80; slots 4 and up use Arrow2 and y +80. Slot 2 gives
		// Arrow1 at -80, slot 5 gives Arrow2 at +80.
		uiUtil.SetActive (arrow0, slot_no < 4);
		uiUtil.SetActive (arrow1, slot_no >= 4);

		uiUtil.SetLocalPositionY (ui.transform, slot_no < 4 ? -80.0f : 80.0f);

		// PopupAttach
		m_eui_popup_skill_btn2.SetupInfoParent(m_eui_popup_skill_btn2.transform, m_equipDetail.GetTransformSkill(slot_no));
		m_eui_popup_skill_btn2.SetParentPosKeepInfo();


		// Layout: slot 0 or a non-weapon skill centres the base button in a 530-wide window.
		// Outside skill mode, a non-zero slot with no selected skill centres the set button,
		// forces it valid and hides the base button. Otherwise both buttons sit at ±104 in a
		// 920-wide window.
		m_eui_popup_skill_btn2.Disp ();;

		// return/backボタンの移動
		if (slot_no == 0 || (m_SelectSkillUnique != null && !m_SelectSkillUnique.isWeapon) ) {
			// ウィンドウサイズを変更する
			btn0.localPosition = Vector3.zero;
			uiUtil.SetSpriteWidth(win, 530);

			WIN_OLD_X = LIST_END_OFS_Y3;
		} else if (!m_isSkillMode && slot_no != 0 && (m_SelectSkillUnique == null)) {
			btn1.localPosition = Vector3.zero;
			isSetActive = true;
			// ボタン移動した場合はボタンを再設定
			uiUtil.SetActive (btn0, false);
			uiUtil.SetActive (btn1, isSetActive);
			euiBaseCommon.SetButtonValid (btn1, euiButton.eType.Yellow, isSetActive, true);
			uiUtil.SetSpriteWidth(win, 530);

			WIN_OLD_X = LIST_END_OFS_Y3;
		} else {
			// 左右に2ボタン
			if (info == null) {
				btn0.localPosition = new Vector3 (104.0f, 0.0f, 0.0f);
				btn1.localPosition = new Vector3 (-104.0f, 0.0f, 0.0f);
				uiUtil.SetSpriteWidth(win, 920);
			}
			else {
				btn0.localPosition = new Vector3 (104.0f, 0.0f, 0.0f);
				btn1.localPosition = new Vector3 (-104.0f, 0.0f, 0.0f);
				uiUtil.SetSpriteWidth(win, 920);
			}
		}

		// The close button takes the chosen x, becomes the back button, and the open animation
		// plays.
		Vector3 pos = cls.localPosition;
		pos.x = WIN_OLD_X;
		cls.localPosition = pos;
		euiButton.SetBackButton (cls);

		uiUtil.PlayAnim (ui.cTransform, "open");;
	}

	/// <summary>
	/// Plays close only if the last animation was open and the object is active in the hierarchy,
	/// so the call made on every ChangeState does not replay it.
	/// </summary>
	private void DispOffSetupPopup()
	{
		if (m_eui_popup_skill_btn2 == null) {
			return;
		}
		euiBaseObject ui = m_eui_popup_skill_btn2.GetBaseObject ();
		if (ui == null) {
			return;
		}
		if (!ui.IsInit()) {
			return;
		}
		if (uiUtil.GetLastAnim (ui.cTransform) == "open" && ui.gameObject.activeInHierarchy) {
			uiUtil.PlayAnim (ui.cTransform, "close");
		}
	}

	//---------------- 警告ウィンドウ系

	/// <summary>
	/// 強化素材選択後、警告が出るか調べる
	/// </summary>
	/// <returns><c>true</c>, if buildup warning was checked, <c>false</c> otherwise.</returns>
	private bool CheckBuildupWarning()
	{
		bool ret = false;
		// No selected materials means no warning. Otherwise the result is true as soon as any
		// entry in FixSelectMaterials triggers CheckWarnigSkill.
		int cnt = GetSelectMatCount ();
		
		if (cnt <= 0) {
			return false;
		}

		foreach (var info in FixSelectMaterials) {
			if (CheckBuildupWarnig (info)) {
				ret = true;
				break;
			}
		}
		return ret;
	}
	private bool CheckBuildupWarnig(infoSkillOrb infoSkill)
	{
		return euiBaseCommon.CheckWarnigSkill (infoSkill, false, true, true);
	}

	/// <summary>
	/// 強化素材選択後、最大Lvを超えた場合は警告のウィンドウを出す
	/// </summary>
	/// <returns><c>true</c>, if buildup warning limit over was checked, <c>false</c> otherwise.</returns>
	private bool CheckBuildupWarningLimitOver()
	{
		// Needs a non-null m_SelectSkillUnique. With max-level exp 1000 and current exp 900,
		// adding 150 gives 1050 and returns true, while adding 100 gives 1000 and returns false.
		bool ret = false;

		int add = CalcBuildupExpAll ( m_SelectSkillUnique, FixSelectMaterials );
		int max_exp = m_SelectSkillUnique.mExp.GetExp (m_SelectSkillUnique.GetLevelMax ());
		int tmp_exp = m_SelectSkillUnique.exp + add;
		
		ret = (max_exp < tmp_exp);

		return ret;
	}
	#endregion //セットアップ系




	// --------------------------------------------------------------------
	// 各種取得系

	/// <summary>
	/// 強化スキルのコストを取得する
	/// </summary>
	int GetCost(infoSkillOrb base_info, int mat_num)
	{
		// A null base or negative count costs 0; zero materials still goes through the formula.
		// Missing master factors default to 0.
		if (base_info == null || mat_num < 0) {
			return 0;
		}
		int factor = dbVariableMast.instance.GetInt("BUILDUP_SKILL_COST_FACTOR", 0);
		float factor2 = dbVariableMast.instance.GetFloat("BUILDUP_SKILL_COST_FACTOR2", 0.0f);
		return Earth.Asm.Method.Base.GetBuildupSkillCost(base_info.level, mat_num, factor, factor2);
	}

	/// <summary>
	/// 強化スキルで稼いだ経験値を返す
	/// </summary>
	int CalcBuildupExpAll(infoSkillOrb base_info, List<infoSkillOrb> list, out float tmpExp)
	{
		// tmpExp receives the raw sum of per-material exp; the return value is that sum passed
		// through GetBuildupSkillExp2 with factor 1.0. A null list yields 0 for both.
		tmpExp = 0;

		float calc = 0.0f;

		if (list == null) {
			return 0;
		}
		foreach (var info in list) {
			calc += CalcBuildupExp (base_info, info);
		}
		tmpExp = calc;
		return Earth.Asm.Method.Base.GetBuildupSkillExp2 (calc, 1.0f);	/* 50%減衰はしない */;
	}
	int CalcBuildupExpAll(infoSkillOrb base_info, List<infoSkillOrb> list)
	{
		float tmpExp;
		return CalcBuildupExpAll (base_info, list, out tmpExp);
	}

	/// <summary>
	/// 強化スキルで稼いだ経験値を返す
	/// </summary>
	float CalcBuildupExp(infoSkillOrb base_info, infoSkillOrb mat_info)
	{
		// Uses the trigger skill's buildupExp when present, otherwise the passive skill's,
		// together with the material's level and the master exp factor.
		int a_exp = (mat_info.mTriggerSkill != null) ? mat_info.mTriggerSkill.buildupExp : mat_info.mPassiveSkill.buildupExp;
		return Earth.Asm.Method.Base.GetBuildupSkillExp(a_exp, mat_info.level, dbVariableMast.instance.GetFloat("BUILDUP_SKILL_EXP_FACTOR", 0.0f));
	}


	// Slot情報リセット
	void ResetSelectSlot()
	{
		// The slot and skill are reset only when m_equipDetail exists.
		if (m_equipDetail != null) {
			m_selectSkillSlotNo = -1;
			m_SelectSkillUnique = null;
		}
	}

	/// <summary>
	/// A null list leaves the count at 0 and the info list null, giving 0 exp. In set mode the gold
	/// label gets -1 and the set info text instead of a cost.
	/// </summary>
	private void UpateSelectInfoLabel(euiSkillIconList list)
	{
		List<infoSkillOrb> info_list = null;
		int cnt = 0;
		if (list != null) {
			info_list = list.GetSelectInfoList();
			cnt = info_list.Count;
		}

		euiBuildupUtil.SetGoldLabel(m_listFooter3UI.Trans, m_isSkillSet ? -1 : GetCost(m_SelectSkillUnique, cnt), euiBaseUtil.GetHaveMoney(), m_go_GoldFail, m_isSkillSet ? "SYS_SKL_SET_INFO3":"SYS_FOOTER_INFO_0", false);
		int up_xp = CalcBuildupExpAll ( m_SelectSkillUnique, info_list );
		euiBuildupUtil.SetHeaderBuildupPoint(m_go_ButtonClear.transform, up_xp);
		euiBuildupUtil.SetHeaderButtonLabel(m_go_ButtonClear.transform, cnt, SelectMaxSkill);
	}

	private void cbEquipDetailWinSize(EarthUISprite sprWin)
	{
		euiBuildupUtil.SetupWinListSize (euiBuildupUtil.eSCENE_MODE.SKILL_SLOT, sprWin.transform.parent);
	}

	/// <summary>
	/// Points use calcList when given, else FixSelectMaterials; cost uses the current list's
	/// iconSelectCount, not calcList's size. The owned orb count is shown against the category
	/// maximum.
	/// </summary>
	private void UpdateSelectMaterialFooterData(List<infoSkillOrb> calcList = null)
	{
		if (m_listFooter3UI == null) {
			return;
		}
		euiItemListFotter footer = m_listFooter3UI;
		footer.UpdateMsgNumSelect();

		int point = CalcBuildupExpAll ( m_SelectSkillUnique, (calcList != null) ? calcList : FixSelectMaterials );
		footer.PointNum = point;
		footer.UpdateMsgPoint ();

		int sel_num = m_iconListSkillNow != null ? m_iconListSkillNow.iconSelectCount : 0;
		int cost = GetCost(m_SelectSkillUnique, sel_num);
		footer.CostGold = cost;
		footer.UpdateMsgNumCost ();

		int Max = dbUser.instance.GetItemCategoryMax (eITEMCATEGORY.SKILL_ORB);
		int HaveNum = GetSkillOrbHaveNum ();
		footer.SetMsgNum (null, HaveNum, Max);
	}

	/// <summary>
	/// Adds up owned orb counts over every category from WEAPON up to MAX, excluding MAX.
	/// </summary>
	private int GetSkillOrbHaveNum ()
	{
		int ret = 0;
		List<infoSkillOrb> list = null;
		for (eSKILL_CATEGORY category = eSKILL_CATEGORY.WEAPON; category < eSKILL_CATEGORY.MAX; category++) {
			list = dbUser.instance.GetSkillOrbs (null, category, null, null);
			ret += list.Count;
		}
		return ret;
	}

	/// <summary>
	/// Switching to a different category resets m_multiSelectInfo's additions, except when the
	/// target is OVER. Only the target list is shown and every other list is hidden; an already
	/// displayed target is left unchanged.
	/// </summary>
	private void DispSkillList(eSKILL_CATEGORY cate)
	{
		if (m_iconListSkillNow != null) {
			if (m_iconListSkillNow.m_category != cate)
			{
				if(cate != eSKILL_CATEGORY.OVER)
				{
					m_multiSelectInfo.AddReset();
				}
			}
		}
		for(eSKILL_CATEGORY i = eSKILL_CATEGORY.WEAPON; i < eSKILL_CATEGORY.MAX; i++) {
			euiSkillIconList list = m_iconListSkill.Find(a => a.m_category == i);
			if (list == null) {
				continue;
			}
			if (i == cate) {
				if (!list.IsDisp ()) {
					m_iconListSkillNow = list;
					m_listFooter3UI.AddSortList (list);
					// In set mode the rank limit is the slot's rank when the list category matches
					// the slot's category, otherwise -1; outside set mode it is always -1.
					if (m_isSkillSet) {
						if (list.m_category == m_SelectEquipmentUnique.GetSkillSlotCategory (m_selectSkillSlotNo))
					{
						m_iconListSkillNow.rankLimit = (sbyte)m_SelectEquipmentUnique.GetSkillSlotRank (m_selectSkillSlotNo);
					} else
					{
						m_iconListSkillNow.rankLimit = -1;
					}
				} else
					{
						m_iconListSkillNow.rankLimit = -1;
					}
					UpdateMaterialListDark ();
					list.Disp ();
				}
			} else {
				list.DispOff ();
			}
		}
	}

	/// <summary>
	/// Copies the selection into a new list so later cursor changes do not alter it. With no
	/// selection list, an empty FixSelectMaterials is ensured and cleared.
	/// </summary>
	private void FixSelectMaterial()
	{
		List<infoSkillOrb> list = null;

		if(m_iconListSkillNow != null)
		{
			list = m_iconListSkillNow.GetSelectInfoList();
		}

		if(list != null)
		{
			FixSelectMaterials = new List<infoSkillOrb>(list);
		} else 
		{
			if(FixSelectMaterials == null)
			{
				FixSelectMaterials = new List<infoSkillOrb>();
			}
			FixSelectMaterialsClear();
		}
	}

	/// <summary>
	/// Clears the cursor, then re-marks each fixed material with selection value 1.
	/// </summary>
	private void ResetupSelectMaterial()
	{
		if (m_iconListSkillNow != null) {
			m_iconListSkillNow.ResetCursorSelect();
			if (FixSelectMaterials != null) {
				foreach (var info in FixSelectMaterials) {
					m_iconListSkillNow.SetCursorSelect (info.uniqueCategory, info.uniqueId, 1);
				}
			}
		}
	}

	/// <summary>
	/// Clears both the list cursor and the fixed materials.
	/// </summary>
	private void ResetMatSelect()
	{
		if (m_iconListSkillNow != null) {
			m_iconListSkillNow.ResetCursorSelect();
		}
		if (FixSelectMaterials != null) {
			FixSelectMaterialsClear ();
		}
	}
}
