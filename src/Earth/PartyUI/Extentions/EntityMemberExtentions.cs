/*
 * Extension helpers for a party member. They build battle parameter work objects for a chosen
 * class and equipment list, resolve equipped and dressup items per slot through the user database,
 * pick the accessory slot for a new accessory, report level progress for any class, and push
 * labels and avatar updates to the UI. The slot arrays equipUniqueIdList and dressupUniqueIdList
 * are indexed by the eEQUIPMENT_SLOT value, and a slot is treated as dressed up when its two ids
 * differ.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Earth.PartyUI.Extentions {
	static public class EntityMemberExtentions {

		/// <summary>
		/// The three shorter overloads fill in the member's current equipment list, current class
		/// or both, and then delegate to the four-argument version.
		/// </summary>
		static public workObject CreateWorkEquipParamData(this entityMember member) {
			return CreateWorkEquipParamData(member, member.equipUniqueIdList, member.classid);
		}

		static public workObject CreateWorkEquipParamData(this entityMember member, long[] equipUniqueIdList) {
			return CreateWorkEquipParamData(member, equipUniqueIdList, member.classid);
		}

		static public workObject CreateWorkEquipParamData(this entityMember member, eCLASS classValue) {
			return CreateWorkEquipParamData(member, member.equipUniqueIdList, classValue);
		}

		/// <summary>
		/// For a class other than the current one, the level is looked up from that class's
		/// accumulated points instead of using the cached mLevel. partyorder is 1-based, so order 1
		/// becomes battle index 0.
		/// </summary>
		static public workObject CreateWorkEquipParamData(this entityMember member, long[] equipUniqueIdList, eCLASS classValue) {
			entityLevel level = member.mLevel;
			if (member.classid != classValue) {
				level = SingletonMonoBehaviour<dbLevel>.instance.GetLevel(classValue, member.classpoint[(int)classValue]);
			}

			workObject work = new workObject(
				(eBATTLE_INDEX)(member.partyorder - 1),
				member.userid,
				equipUniqueIdList,
				level,
				member.classpoint[(int)classValue],
				member.hp,
				member.mp,
				classValue,
				new List<string>() // ここでは特性効果は不要
			);
			return work;
		}

		/// <summary>
		/// Returns null for an empty slot, as judged by Equip.IsNone on the slot's part, before the
		/// user database is queried.
		/// </summary>
		static public infoEquipmentUnique GetEquipmentUniqueInfo(this entityMember self, eEQUIPMENT_SLOT slot) {
			long id = self.GetEquipmentUniqueId(slot);
			eEQUIPMENT_PART part = Equip.SlotToPart(slot);
			if (Equip.IsNone(part, id)) {
				return null;
			}
			return SingletonMonoBehaviour<dbUser>.instance.GetEquipment(self.userid, part, id);
		}

		/// <summary>
		/// Returns null when the dressup id matches the equipped id, because then no separate look
		/// is set; otherwise the dressup item is fetched under the slot's part.
		/// </summary>
		static public infoEquipmentUnique GetDressupUniqueInfo(this entityMember self, eEQUIPMENT_SLOT slot) {
			long eqId = self.GetEquipmentUniqueId(slot);
			long layId = self.GetDressupUniqueId(slot);
			eEQUIPMENT_PART part = Equip.SlotToPart(slot);
			if (eqId == layId) {
				return null;
			}
			return SingletonMonoBehaviour<dbUser>.instance.GetEquipment(self.userid, part, layId);
		}

		static public bool CanEquipment(this entityMember member, entityEquipment entity) {
			int sex = entity.sex;
			// 性別の指定がない
			if (sex == 0) {
				return true;
			}
			// 性別が一致してる
			if (sex == member.avatarDesc.sex) {
				return true;
			}
			return false;
		}

		static public bool CanEquipment(this entityMember member, infoEquipmentUnique info) {
			if (info == null) {
				return false;
			}
			return member.CanEquipment(info.mEquipment);
		}

		/// <summary>
		/// Tries ACC_0 first and falls back to ACC_1. Once the item has master data this always
		/// returns true, so the bool only signals missing master data.
		/// </summary>
		static public bool FindAccessoryEquipSlot(this entityMember member, infoEquipmentUnique accessory, out eEQUIPMENT_SLOT slot) {
			slot = eEQUIPMENT_SLOT.ACC_0;
			entityEquipment entity = accessory.mEquipment;
			if (entity == null) {
				return false;
			}

			if (CanSetupAccessory(eEQUIPMENT_SLOT.ACC_0, entity, member.equipUniqueIdList, member.userid)) {
				slot = eEQUIPMENT_SLOT.ACC_0;
				return true;
			}
			slot = eEQUIPMENT_SLOT.ACC_1;
			return true;
		}

		/// <summary>
		/// Unlike the equip version, an accessory with detailPosition 0 gets no slot. ACC_0 is
		/// chosen only if the equip list accepts it under dressup rules and, when ACC_0 is already
		/// dressed up, the dressup list accepts it too; every other case lands on ACC_1.
		/// </summary>
		static public bool FindAccessoryDressupSlot(this entityMember member, infoEquipmentUnique accessory, out eEQUIPMENT_SLOT slot) {
			slot = eEQUIPMENT_SLOT.ACC_0;
			entityEquipment entity = accessory.mEquipment;
			if (entity == null) {
				return false;
			}
			if (entity.detailPosition == 0) {
				return false;
			}
			if (CanSetupAccessory(eEQUIPMENT_SLOT.ACC_0, entity, member.equipUniqueIdList, member.userid, true)) {
				if (!member.IsDressupSlot(eEQUIPMENT_SLOT.ACC_0) || CanSetupAccessory(eEQUIPMENT_SLOT.ACC_0, entity, member.dressupUniqueIdList, member.userid)) {
					slot = eEQUIPMENT_SLOT.ACC_0;
					return true;
				}
			}
			slot = eEQUIPMENT_SLOT.ACC_1;
			return true;
		}

		/// <summary>
		/// Decides whether the accessory can occupy accSlot of idList. An empty slot accepts it,
		/// and so does an occupant whose detailPosition bits overlap the new one; for example,
		/// occupant 0b0110 and new 0b0010 share 0b0010. In dressup mode an occupant with no
		/// position also accepts it, provided the ACC_1 item exists and its position does not
		/// overlap the new one. Every other case returns false, including an occupant without
		/// master data.
		/// </summary>
		static private bool CanSetupAccessory(eEQUIPMENT_SLOT accSlot, entityEquipment selectAccEnt, long[] idList, string userid, bool isDressup = false) {
			long id = idList[(int)accSlot];
			if (Equip.IsNone(eEQUIPMENT_PART.ACCETIRE, id)) {
				return true;
			}

			infoEquipmentUnique info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(userid, eEQUIPMENT_PART.ACCETIRE, id);
			if (info != null && info.mEquipment != null) {
				int detailPos = info.mEquipment.detailPosition & selectAccEnt.detailPosition;
				if (detailPos != 0) {
					return true;
				}

				if (info.mEquipment.detailPosition == (int)eEQUIPMENT_DETAIL_POSITION.NONE) {
					if (isDressup) {
						// ドレスアップ対応
						long subStateId = idList[(int)eEQUIPMENT_SLOT.ACC_1];
						infoEquipmentUnique selSubStateInfo = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(userid, eEQUIPMENT_PART.ACCETIRE, subStateId);
						if (selSubStateInfo != null && selSubStateInfo.mEquipment != null) {
							if (selSubStateInfo.mEquipment.detailPosition != (int)eEQUIPMENT_DETAIL_POSITION.NONE) {
								detailPos = selSubStateInfo.mEquipment.detailPosition & selectAccEnt.detailPosition;
								if (detailPos != 0) {
									return false;
								}
							}
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Example: equip id 5 with dressup id 0 counts as dressed up only on slots that
		/// EquipUtil.CheckAllowedSlotNoneDressup allows to be dressed as empty; on other slots a
		/// zero dressup id means no dressup.
		/// </summary>
		static public bool IsDressupSlot(this entityMember self, eEQUIPMENT_SLOT slot) {
			int index = (int)slot;
			long id = self.equipUniqueIdList[index];
			long dressId = self.dressupUniqueIdList[index];
			// 双方が存在しない場合
			if (id == 0 && dressId == 0) {
				return false;
			}
			// 双方のIDが違う場合
			bool isDiff = id != dressId;
			// ドレスアップ非対応スロット以外ならドレスアップが存在してないとfalseになるように調整する
			if (!EquipUtil.CheckAllowedSlotNoneDressup(slot)) {
				isDiff = isDiff && dressId != 0;
			}
			// ドレスアップしている
			return isDiff;
		}

		/// <summary>
		/// A naked dressup is the case IsDressupSlot accepts where an item is equipped but the
		/// dressup id is 0. This case can only pass on slots that are allowed to dress up as empty.
		/// </summary>
		static public bool IsNakedDressupSlot(this entityMember self, eEQUIPMENT_SLOT slot) {
			if (!self.IsDressupSlot(slot)) {
				return false;
			}
			int index = (int)slot;
			long id = self.equipUniqueIdList[index];
			long dressId = self.dressupUniqueIdList[index];
			// 装備のみが存在する、ドレスアップなし
			return id != 0 && dressId == 0;
		}

		/// <summary>
		/// Queues the dressup id for every slot from WEAPON up to MAX, then calls
		/// dispAvatar.SetDirty once after the loop rather than once per slot.
		/// </summary>
		static public void RequestDefaultAvatarView(this entityMember self) {
			for (eEQUIPMENT_SLOT slot = eEQUIPMENT_SLOT.WEAPON; slot < eEQUIPMENT_SLOT.MAX; slot++) {
				self.RequestUpdateAvatarInfo(slot, self.dressupUniqueIdList[(int)slot]);
			}
			dispAvatar.SetDirty();
		}

		/// <summary>
		/// Works the same as the default view but uses the equipped ids, so the avatar reflects the
		/// actual gear instead of the dressup.
		/// </summary>
		static public void RequestEquipmentAvatarView(this entityMember self) {
			for (eEQUIPMENT_SLOT slot = eEQUIPMENT_SLOT.WEAPON; slot < eEQUIPMENT_SLOT.MAX; slot++) {
				self.RequestUpdateAvatarInfo(slot, self.equipUniqueIdList[(int)slot]);
			}
			dispAvatar.SetDirty();
		}

		/// <summary>
		/// Fills info with numbers relative to the current level. For example, 150 points at a
		/// level starting at 100 with next at 200 gives exp 50 and next 100. Returns false without
		/// touching info when info is null or no level row exists; lvmax falls back to
		/// GAMEDEFINE.CLASS_LEVEL_MAX when the class master is missing.
		/// </summary>
		static public bool GetClassCurrentLevelInfo(this entityMember self, eCLASS classValue, ref IDictionary<string, int> info) {
			if (info == null) {
				return false;
			}

			int exp = self.classpoint[(int)classValue];
			entityLevel levelData = SingletonMonoBehaviour<dbLevel>.instance.GetLevel(classValue, exp);
			if (levelData == null) {
				return false;
			}

			info["level"] = levelData.level;
			info["exp"] = exp - levelData.point;
			info["next"] = levelData.next - levelData.point;
			entityClassMast classMast = SingletonMonoBehaviour<dbClassMast>.instance.Get(classValue);
			info["lvmax"] = (classMast != null) ? classMast.levelCap : GAMEDEFINE.CLASS_LEVEL_MAX;
			return true;
		}

		static public void SetClassName(this entityMember member, Transform labelTrans) {
			Class.SetName(labelTrans, member.classid);
		}

		static public void SetClassName(this entityMember member, Transform labelTrans, string path) {
			Class.SetName(labelTrans, path, member.classid);
		}

		static public void SetClassShortName(this entityMember member, Transform labelTrans) {
			Class.SetShortName(labelTrans, member.classid);
		}

		static public void SetClassShortName(this entityMember member, Transform labelTrans, string path) {
			Class.SetShortName(labelTrans, path, member.classid);
		}

		static public void SetClassLevel(this entityMember member, Transform labelTrans) {
			uiUtil.SetLabelNum(labelTrans, member.GetLevel());
		}

		static public void GetClassEquipRateupCategories(this entityMember member, List<eEQUIPMENT_CATEGORY> list) {
			Class.GetRateUpEquipCategories(member, list);
		}

		/// <summary>
		/// A class with no master entry is reported as already at its level cap.
		/// </summary>
		static public bool IsClassLevelBorder(this entityMember self) {
			entityClassMast master = Class.GetEntity(self);
			if (master == null) {
				return true;
			}
			return self.GetLevel() >= master.levelCap;
		}

		/// <summary>
		/// Unlike the overload above, the level here is derived from the given class's points, so
		/// it works for classes the member is not currently using. Any failed lookup counts as
		/// capped.
		/// </summary>
		static public bool IsClassLevelBorder(this entityMember self, eCLASS classValue) {
			entityClassMast master = Class.GetEntity(classValue);
			if (master == null) {
				return true;
			}

			IDictionary<string, int> info = new Dictionary<string, int>();
			if (!GetClassCurrentLevelInfo(self, classValue, ref info)) {
				return true;
			}
			return info["level"] >= master.levelCap;
		}

		static public bool IsMale(this entityMember member) {
			// 1:男性,2:女性
			return member.avatarDesc.sex == 1;
		}

		static public void SetName(this entityMember member, Transform labelTrans) {
			uiUtil.SetLabelText(labelTrans, member.name);
		}
	}

}
