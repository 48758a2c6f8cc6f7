/*
 * Pairs two weapon skill panels, one for the equipped weapon and one for a weapon being compared,
 * and keeps them in step with this view's activity. The compared panel and the equipped panel's
 * arrow are shown only while this view is active and a compared weapon is set.
 */
using UnityEngine;
using Earth.PartyUI.View;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
{
	public class EquipWeaponDiffSkillInfo : BaseUIView, IEntityMemberHolder {
		public EquipWeaponDiffSkillInfo(euiLayoutBase layout, EquipWeaponSkillInfo equipSkillInfo, EquipWeaponSkillInfo selectSkillInfo) : base(layout, layout.transform) {
			this.equipSkillInfo = equipSkillInfo;
			// Both panels take this view as their active parent.
			this.equipSkillInfo.activeParent = this;
			
			this.selectSkillInfo = selectSkillInfo;
			this.selectSkillInfo.activeParent = this;
			
			active = false;
			
		}
		
		protected override string RootPath { get { return null; } }
		
		
		private EquipWeaponSkillInfo equipSkillInfo; // 現在付け替えているスキル
		private EquipWeaponSkillInfo selectSkillInfo; // 比較先のスキル
		private entityMember member_;
		private infoEquipmentUnique equipInfo_;
		private infoEquipmentUnique selectInfo_;
		
		public entityMember member {
			get {
				return member_;
			}
			set {
				member_ = value;
				// A null member keeps the previous equipped info.
				if(member_ != null) {
					long unique = member_.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON);
					equipInfo = dbUser.instance.GetEquipmentWeapon(member_.userid, unique);
				}
			}
		}
		
		public infoEquipmentUnique equipInfo { set {
			// Assigning the same non-null info again is ignored; null always passes through.
			if(equipInfo_ != null && equipInfo_ == value) {
				return;
			}
			equipInfo_ = value;
			equipSkillInfo.info = equipInfo_;
		}}
		
		public long selectUniqueId {
			set {
				if(Equip.IsNone(eEQUIPMENT_PART.WEAPON, value)) {
					selectInfo = null;
				} else {
					// Needs member to be set first, because its userid is read here.
					infoEquipmentUnique sinfo = dbUser.instance.GetEquipmentWeapon(member_.userid, value);
					selectInfo = sinfo;
				}
			}
		}
		
		public infoEquipmentUnique selectInfo { set {
			if(selectInfo_ != null && selectInfo_ == value) {
				return;
			}
			selectInfo_ = value;
			selectSkillInfo.info = selectInfo_;
			bool arrowFlag = active && selectInfo_ != null;
			selectSkillInfo.active = arrowFlag;
			equipSkillInfo.VisibleArrow(arrowFlag);
		}}
		
		protected override void OnChangeActive(bool isActive) {
			equipSkillInfo.active = isActive;
			bool arrowFlag = isActive && selectInfo_ != null;
			selectSkillInfo.active = arrowFlag;
			equipSkillInfo.VisibleArrow(arrowFlag);
		}
		
		protected override void OnDispose() {
		}
	}
}
