/*
 * Declares the buildup screen's state list, a three-way buildup mode and a private before/after
 * index for the partial euiSkillBuildup class. buildupSkillInfo.SetupButtonLabel turns a mode into
 * two label keys and a lock flag, then applies them to the change-skill and change-weapon buttons
 * of the completion popup passed in.
 */
using UnityEngine;

public partial class euiSkillBuildup : euiBaseCommon
{
	/// <summary>
	/// Values run from zero in order, so MAX equals 19, the number of states declared before it.
	/// </summary>
	public enum STATE
	{
		SKILL_BUILDUP_SELECT_EQUIP = 0,
		SKILL_BUILDUP_SELECT_SKILL,
		SKILL_BUILDUP_CONFIRM,
		SKILL_BUILDUP_SELECT_MAT_SKILL,
		SKILL_BUILDUP_SELECT_SET_EQUIP,
		SKILL_BUILDUP_POPUP_WARNING,
		SKILL_BUILDUP_POPUP_ERROR1,
		SKILL_BUILDUP_POPUP_ERROR2,
		SKILL_BUILDUP_POPUP_ERROR3,
		SKILL_BUILDUP_POPUP_ERROR4,
		SKILL_BUILDUP_POPUP_ERROR5,
		SKILL_BUILDUP_POPUP_ERROR6,
		SKILL_BUILDUP_POPUP_ERROR7,
		SKILL_BUILDUP_POPUP_ERROR8,
		SKILL_BUILDUP_POPUP_ERROR9,
		SKILL_BUILDUP_POPUP_ERROR10,
		SKILL_BUILDUP_POPUP_ERROR11,
		SKILL_BUILDUP_POPUP_COMP_SET,
		SKILL_BUILDUP_POPUP_COMP,
		MAX
	}
	public partial class buildupSkillInfo
	{
		public enum BUILDUP_MODE
		{
			NORMAL,
			EQUIP,
			EVOLUTION
		}

		/// <summary>
		/// Returns without effect when _obj_comp is null; otherwise the lock flag depends on
		/// baseSkill in NORMAL mode and on baseEquip in the other two modes.
		/// </summary>
		public void SetupButtonLabel(buildupSkillInfo.BUILDUP_MODE mode, GameObject _obj_comp)
		{
			if (null == _obj_comp) {
				return;
			}
			string changeSkillKey = null;
			string changeWeaponKey = null;
			// Starts false, so a mode outside the switch leaves the button enabled, and with both
			// keys still null no label is rewritten.
			bool isLocked = false;
			switch (mode) {
			case buildupSkillInfo.BUILDUP_MODE.NORMAL:
				changeSkillKey = "SYS_BLD_UP_POPUP_CONTINUE_BTN";
				changeWeaponKey = "SYS_BLD_UP_POPUP_CONTINUE_BTN_S";
				// A null baseSkill leaves the button unlocked; only a skill that reports max level
				// locks it.
				if (null != this.baseSkill && this.baseSkill.IsLevelMax()) {
					isLocked = true;
				}
				break;

			case buildupSkillInfo.BUILDUP_MODE.EQUIP:
				changeSkillKey = "SYS_BLD_UP_POPUP_CONTINUE_BTN";
				changeWeaponKey = "SYS_BLD_UP_POPUP_CONTINUE_BTN_W";
				if (null != this.baseEquip && this.baseEquip.IsMaxBuildup()) {
					isLocked = true;
				}
				break;

			case buildupSkillInfo.BUILDUP_MODE.EVOLUTION:
				changeSkillKey = "SYS_EVOLVE_EQUIP_08";
				changeWeaponKey = "SYS_EVOLVE_EQUIP_09";
				// EVOLUTION starts locked and unlocks only when the weapon or protector data has a
				// non-null evolutionId, so a null baseEquip keeps the button locked.
				isLocked = true;
				if (this.baseEquip != null) {
					if (this.baseEquip.mCommon.mEquipmentWeapon != null && this.baseEquip.mCommon.mEquipmentWeapon.evolutionId != null) {
						isLocked = false;
					}
					if (this.baseEquip.mCommon.mEquipmentProtector != null && this.baseEquip.mCommon.mEquipmentProtector.evolutionId != null) {
						isLocked = false;
					}
				}
				break;
			}
			if (mode == buildupSkillInfo.BUILDUP_MODE.EVOLUTION) {
				Transform btn = uiUtil.FindTransform(_obj_comp.transform, "Offset/Popup_TrainFinish/Button_ChangeSkill");
				// The button is valid when isLocked is false.
				euiBaseCommon.SetButtonValid(btn, euiButton.eType.Yellow, !isLocked, true);
				// A null or empty key skips the label, so it keeps whatever text it already shows.
				if (!string.IsNullOrEmpty(changeSkillKey)) {
					uiUtil.SetLabelMsg(_obj_comp.transform, "Offset/Popup_TrainFinish/Button_ChangeSkill/Ok_Label", changeSkillKey);
				}
				if (!string.IsNullOrEmpty(changeWeaponKey)) {
					uiUtil.SetLabelMsg(_obj_comp.transform, "Offset/Popup_TrainFinish/Button_ChangeWeapon/Ok_Label", changeWeaponKey);
				}
			} else {
				Transform btn = uiUtil.FindTransform(_obj_comp.transform, "Offset/Popup_TrainFinish/Button_ChangeSkill");
				euiBaseCommon.SetButtonValid(btn, euiButton.eType.Yellow, !isLocked, true);
				if (!string.IsNullOrEmpty(changeSkillKey)) {
					uiUtil.SetLabelMsg(_obj_comp.transform, "Offset/Popup_TrainFinish/Button_ChangeSkill/Ok_Label", changeSkillKey);
				}
				if (!string.IsNullOrEmpty(changeWeaponKey)) {
					uiUtil.SetLabelMsg(_obj_comp.transform, "Offset/Popup_TrainFinish/Button_ChangeWeapon/Ok_Label", changeWeaponKey);
				}
			}
		}
	}
	/// <summary>
	/// BEFORE indexes 0 and AFTER 1, and MAX (2) is the count of the two.
	/// </summary>
	private enum BUILDUP_PARAM
	{
		BEFORE,
		AFTER,
		MAX
	}
}
