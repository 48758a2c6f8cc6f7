/*
 * Shows a read-only list of one party member's seven equipment slots, each slot bound to a child
 * view and filled from the user database. Assigning member refreshes every slot. The weapon slot
 * uses a view that loads its icon through SetupIconSprite, and the others use views that also
 * carry skill display. Activation plays open/close animations on root, and the close animation
 * ends by hiding root in the animation-end callback. Every activation change then refreshes
 * skill-view visibility.
 */
using UnityEngine;
using Earth;
using Earth.PartyUI.View;
using Earth.PartyUI.View.Internal;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
{
	public class EquipListDetailInfo : BaseUIView {
		public EquipListDetailInfo(euiLayoutBase layout, Transform uiRoot) : base(layout, uiRoot) {
			// Must run before any activation, so that the open and close tags are set.
			activePlayAnimIsOpen = true;
			
			equipSlotView = new System.Collections.Generic.Dictionary<eEQUIPMENT_SLOT, EquipView>();
			uiUtil.InitAnim(root, null, new string[] {"idle_out", "open", "close", "idle"});
			uiUtil.RegisterAnimCallBack(root, OnUIAnimationEndCallback);
			
			eEQUIPMENT_SLOT[] slots = new eEQUIPMENT_SLOT[] {
				eEQUIPMENT_SLOT.WEAPON, eEQUIPMENT_SLOT.HEAD, 
				eEQUIPMENT_SLOT.BODY, eEQUIPMENT_SLOT.LEG, eEQUIPMENT_SLOT.SHIELD,
				eEQUIPMENT_SLOT.ACCESSORY_L, eEQUIPMENT_SLOT.ACCESSORY_R};
			var userId = (member_ == null) ? null : member_.userid;
			// Slot order decides the child path: WEAPON is Offset/Equip0 and ACCESSORY_R is
			// Offset/Equip6.
			for(int i=0;i<slots.Length;i++) {
				if(slots[i] == eEQUIPMENT_SLOT.WEAPON) {
					equipSlotView.Add(slots[i], new EquipWeaponView(FindChildFromRoot(string.Format("Offset/Equip{0}", i)),
					                                  	this, SetupIconSprite));
				} else {
					equipSlotView.Add(slots[i], new EquipAndSkillView(FindChildFromRoot(string.Format("Offset/Equip{0}", i)),
					                                  	this, userId));
				}
				
			}
			updateMember();
		}
		
		protected override string RootPath { get { return null; } }
		
		/// <summary>
		/// True plays open/close. False uses idle when shown and idle_out when hidden, and idle_out
		/// hides root without waiting for an animation.
		/// </summary>
		public bool activePlayAnimIsOpen {
			set {
				onActiveOpenAnimTag = value ? "open" : "idle";
				onActiveCloseAnimTag = value ? "close" : "idle_out";
			}
		}
		
		/// <summary>
		/// Uses a sprite that is already available when TrySetupSprite succeeds, and otherwise
		/// starts loading it.
		/// </summary>
		private void SetupIconSprite(Transform spriteTrans, string name) {
			if(!TrySetupSprite(spriteTrans, name))
				StartSetupSprite(spriteTrans, name);
		}
		
		public entityMember member {
			set {
				member_ = value;
				updateMember();
			}
		}
		
		private System.Collections.Generic.Dictionary<eEQUIPMENT_SLOT, EquipView> equipSlotView;
		private entityMember member_;
		private string onActiveOpenAnimTag;
		private string onActiveCloseAnimTag;
		
		private void updateMember() {
			// Without a member all seven slots are emptied; the dictionary holds every slot from
			// construction, so each lookup finds its entry.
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
			eEQUIPMENT_PART part = Equip.SlotToPart(slot);
			long unique = member_.GetEquipmentUniqueId(slot);
			// A slot counts as dressed up when its equipped item id differs from its dressup item
			// id.
			equipSlotView[slot].isDressup = (member_.GetEquipmentUniqueId(slot) != member_.GetDressupUniqueId(slot));
			EquipView view = equipSlotView[slot];
			// For an empty slot, info is cleared and SetupMember is not called, so the view keeps
			// the member it had before.
			if(Equip.IsNone(part, unique)) {
				view.info = null;
			} else {
				infoEquipmentUnique info = null;
				// Weapons and protectors come from separate database lookups; protectors also need
				// the part.
				if(slot == eEQUIPMENT_SLOT.WEAPON) {
					info = dbUser.instance.GetEquipmentWeapon(member_.userid, unique);
				} else {
					info = dbUser.instance.GetEquipmentProtector(member_.userid, part, unique);
				}
				view.SetupMember(member_);
				view.info = info;
			}
		}
		
		protected override void OnDispose() {
			equipSlotView.Clear();
			equipSlotView = null;
		}
		
		protected override void OnChangeActive(bool isActive) {
			if(layout.IsDisp()) {
				// Animation runs only while the layout is displayed; otherwise root is simply
				// hidden.
				string tag = isActive ? onActiveOpenAnimTag : onActiveCloseAnimTag;
				if(tag == "idle_out") {
					uiUtil.PlayAnim(root, tag);
					uiUtil.SetActive(root, false);
				} else {
					// Skips a tag that was already the last one played, so repeated activation
					// does not restart the animation.
					if(tag != uiUtil.GetLastAnim(root)) {
						uiUtil.SetActive(root, true);
						uiUtil.PlayAnim(root, tag);
					}
				}
			} else {
				uiUtil.SetActive(root, false);
			}
			// Runs whether or not an animation played.
			updateSlotVisible();
		}
		
		private void OnUIAnimationEndCallback(GameObject sender, string tag) {
			if(tag == "close") {
				uiUtil.SetActive(root, false);
			}
		}
		
		private void updateSlotVisible() {
			foreach(var pair in equipSlotView) {
				// Only slots whose view is an EquipAndSkillView are refreshed.
				EquipAndSkillView skillView = pair.Value as EquipAndSkillView;
				if(skillView != null) {
					skillView.UpdateVisible();
				}
			}
		}
	}
}
