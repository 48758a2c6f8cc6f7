/*
 * Shows the seven equipment slots of the member being edited, with one slot marked as focused, in
 * either normal or dressup mode. Setting member or dressUp stores the value and rebuilds every
 * slot. Normal mode fills each view from the equipped item in the user database. Dressup mode
 * fills it from the member's dressup info, and the weapon icon falls back to the equipped weapon's
 * category. Open and close animations run on the parent of root, and the close animation hides
 * that parent when it ends.
 */
using UnityEngine;
using Earth;
using Earth.PartyUI.View;
using Earth.PartyUI.View.Internal;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
{
	public class EquipListInfo : BaseUIView {
		public EquipListInfo(euiPartyEquipMainUI layout, Transform uiRoot) : base(layout, uiRoot) {
			equipSlotView = new System.Collections.Generic.Dictionary<eEQUIPMENT_SLOT, EquipView>();
			// Animations and hiding apply to the parent of root, not to root itself.
			animRootTrans = root.parent;
			uiUtil.InitAnim(animRootTrans, null, new string[] {"idle_out", "open", "close"});
			uiUtil.RegisterAnimCallBack(animRootTrans, OnUIAnimationEndCallback);
			eEQUIPMENT_SLOT[] slots = new eEQUIPMENT_SLOT[] {
				eEQUIPMENT_SLOT.WEAPON, eEQUIPMENT_SLOT.HEAD, 
				eEQUIPMENT_SLOT.BODY, eEQUIPMENT_SLOT.LEG, eEQUIPMENT_SLOT.SHIELD,
				eEQUIPMENT_SLOT.ACCESSORY_L, eEQUIPMENT_SLOT.ACCESSORY_R};
			// Children Equip0 to Equip6 under root follow the slots order, WEAPON first.
			for(int i=0;i<slots.Length;i++) {
				Transform tr = FindChildFromRoot(string.Format("Equip{0}", i));
				if(slots[i] == eEQUIPMENT_SLOT.WEAPON) {
					equipSlotView.Add(slots[i], new EquipWeaponView(tr, this, SetupIconSprite));
				} else {
					equipSlotView.Add(slots[i], new EquipView(tr, this));
				}
			}
			
			// The weapon slot starts focused.
			focusSlot = eEQUIPMENT_SLOT.WEAPON;
			equipSlotView[eEQUIPMENT_SLOT.WEAPON].current = true;
			updateMember();
		}
		
		protected override string RootPath { get { return "Offset"; } }
		
		private void SetupIconSprite(Transform spriteTrans, string name) {
			if(!TrySetupSprite(spriteTrans, name))
				StartSetupSprite(spriteTrans, name);
		}
		
		public void SetFocusSlot(eEQUIPMENT_SLOT slot) {
			// Moves the current mark from the old focused slot to the new one; passing the same
			// slot does nothing.
			if(focusSlot != slot) {
				equipSlotView[focusSlot].current = false;
				equipSlotView[slot].current = true;
				focusSlot = slot;
			}
		}
		/// <summary>
		/// Clears the mark on all slots but leaves focusSlot unchanged, so a later SetFocusSlot
		/// with that same slot returns early.
		/// </summary>
		public void ResetFocusSlot() {
			foreach(var pair in equipSlotView) {
				pair.Value.current = false;
			}
		}
		
		public entityMember member {
			set {
				member_ = value;
				updateMember();
			}
		}
		/// <summary>
		/// Each setter refreshes all slots, so setting member and then dressUp rebuilds them twice.
		/// </summary>
		public bool dressUp {
			set {
				dressupMode_ = value;
				updateMember();
			}
		}
		
		private bool dressupMode_ = false;
		private Transform animRootTrans;
		private eEQUIPMENT_SLOT focusSlot;
		private System.Collections.Generic.Dictionary<eEQUIPMENT_SLOT, EquipView> equipSlotView;
		private entityMember member_;
		
		private void updateMember() {
			if(member_ == null) {
				equipSlotView[eEQUIPMENT_SLOT.WEAPON].info = null;
				equipSlotView[eEQUIPMENT_SLOT.HEAD].info = null;
				equipSlotView[eEQUIPMENT_SLOT.BODY].info = null;
				equipSlotView[eEQUIPMENT_SLOT.LEG].info = null;
				equipSlotView[eEQUIPMENT_SLOT.SHIELD].info = null;
				equipSlotView[eEQUIPMENT_SLOT.ACCESSORY_L].info = null;
				equipSlotView[eEQUIPMENT_SLOT.ACCESSORY_R].info = null;
			} else {
				setupSlotInfo(eEQUIPMENT_SLOT.WEAPON);
				setupSlotInfo(eEQUIPMENT_SLOT.HEAD);
				setupSlotInfo(eEQUIPMENT_SLOT.BODY);
				setupSlotInfo(eEQUIPMENT_SLOT.LEG);
				setupSlotInfo(eEQUIPMENT_SLOT.SHIELD);
				setupSlotInfo(eEQUIPMENT_SLOT.ACCESSORY_L);
				setupSlotInfo(eEQUIPMENT_SLOT.ACCESSORY_R);
			}
		}
		private void setupSlotInfo(eEQUIPMENT_SLOT slot) {
			equipSlotView[slot].dressupMode = dressupMode_;
			// Both modes get the dressed-up flag, which is true when the equipped id differs from
			// the dressup id.
			equipSlotView[slot].isDressup = (member_.GetEquipmentUniqueId(slot) != member_.GetDressupUniqueId(slot));
			eEQUIPMENT_PART part = Equip.SlotToPart(slot);
			// Normal mode shows what is actually equipped.
			if(!dressupMode_) {
				long unique = member_.GetEquipmentUniqueId(slot);
				if(Equip.IsNone(part, unique)) {
					equipSlotView[slot].info = null;
				} else {
					infoEquipmentUnique equipInfo = null;
					if(slot == eEQUIPMENT_SLOT.WEAPON) {
						equipInfo = dbUser.instance.GetEquipmentWeapon(member_.userid, unique);
					} else {
						equipInfo = dbUser.instance.GetEquipmentProtector(member_.userid, part, unique);
					}
					equipSlotView[slot].info = equipInfo;
				}
			} else {
				// Dressup mode takes the slot's dressup info; null means the slot shows the bare
				// equipment.
				infoEquipmentUnique info = member_.GetDressupUniqueInfo(slot);
				if(info == null) {
					// ドレスアップの情報が無い場合は素装備
					if(slot == eEQUIPMENT_SLOT.WEAPON) {
						// 武器の場合はドレスアップ無し(計算用)とした時に通常装備から画像を取ってくる
						var icon = FindChildFromRoot("Equip0/Icon");
						long unique = member_.GetEquipmentUniqueId(slot);
						// With no weapon equipped, the icon is hidden.
						if(Equip.IsNone(part, unique)) {
							uiUtil.SetActive(icon, false);
							equipSlotView[slot].info = null;
						} else {
							infoEquipmentUnique equipInfo = dbUser.instance.GetEquipmentWeapon(member_.userid, unique);
							// The sprite name uses the equipped weapon's category with two digits:
							// category 3 gives itemicon_weapon_03.
							StartSetupSprite(icon, string.Format("itemicon_weapon_{0:00}",equipInfo.mEquipment.category));
							uiUtil.SetActive(icon, true);
						}
					}
					// The view gets no info whenever the dressup info is missing, including after
					// the weapon icon was set.
					equipSlotView[slot].info = null;
				} else {
					equipSlotView[slot].info = info;
				}
				// Only dressup mode updates the naked flag; normal mode leaves the earlier value.
				equipSlotView[slot].naked = member_.IsNakedDressupSlot(slot);
			}
		}
		
		protected override void OnDispose() {
			equipSlotView.Clear();
			equipSlotView = null;
		}
		
		protected override void OnChangeActive(bool isActive) {
			// The as cast yields null if layout is not a euiScene, and reading isInit would then
			// throw.
			euiScene scene = (layout as euiScene);
			// Before the scene is initialised, or while the layout is hidden, nothing plays and
			// visibility is unchanged.
			if(scene.isInit && layout.IsDisp()) {
				string animTag = isActive ? "open" : "close";
				if(animTag != uiUtil.GetLastAnim(root)) {
					uiUtil.PlayAnim(animRootTrans, animTag);
				}
			}
		}
		
		private void OnUIAnimationEndCallback(GameObject sender, string tag) {
			if(tag == "close") {
				uiUtil.SetActive(animRootTrans, false);
			}
		}
	}
}
