/*
 * Keeps the local user database in step with equipment, skill orb and class changes, and starts
 * the matching server requests as coroutines through CoroutineMng and SessionMng. Util builds or
 * removes local records from server item records; its EquipmentEvolve replaces an item with its
 * evolved form. Regular runs the player-facing operations. Its evolve sequence is: snapshot the
 * item, check gold, strip material orbs, call the server, write the snapshot's skills into the
 * reply, find the wearer, replace the item locally, move skill exp, delete materials, re-equip,
 * deduct gold, then call back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth.PartyUI;

public static class SessionAPI
{
	/// <summary>
	/// Snapshot of an equipment's exp, favorite and per-slot skill orbs, taken while the old item
	/// still exists so it can be written onto its evolved replacement. The skills list is indexed
	/// by slot, and a null entry marks a slot whose orb the user DB did not return.
	/// </summary>
	private class EquipEvolveChangeData
	{
		/// <summary>
		/// Copy of one orb's skill id, exp and favorite; a null source leaves all three at their
		/// defaults.
		/// </summary>
		private class SkillChangeData
		{
			public string skillId;
			public int exp;
			public int favorite;
			public SkillChangeData(infoSkillOrb unique)
			{
				if (unique == null) {
					return;
				}
				this.skillId = unique.skillId;
				this.exp = unique.exp;
				this.favorite = unique.favorite;
			}

			public void Apply(infoSkillOrb targetUnique)
			{
				if (targetUnique == null) {
					return;
				}
				targetUnique.skillId = this.skillId;
				// Exp is set by adding the difference rather than by assignment, so the target's
				// own AddExp handling runs: saved 120 on a target at 30 gives AddExp(90), and a
				// lower saved value gives a negative amount.
				targetUnique.AddExp(this.exp - targetUnique.exp);
				targetUnique.favorite = this.favorite;
			}

			/// <summary>
			/// Only the item id of the server's orb record is replaced, with the saved skill id; an
			/// empty saved id returns the record unchanged. The caller stores the returned value
			/// back into its list.
			/// </summary>
			public commUniqueSkillOrb Apply(commUniqueSkillOrb targetData)
			{
				if (string.IsNullOrEmpty(skillId)) {
					return targetData;
				}
				targetData.itemId = skillId;
				return targetData;
			}
		}

		public int exp;
		public int favorite;
		private List<SkillChangeData> skills = new List<SkillChangeData>();
		public EquipEvolveChangeData(infoEquipmentUnique unique)
		{
			exp = unique.exp;
			favorite = unique.favorite;
			// skillOrbIds and skillOrbCategorys are read with the same index, so both arrays must
			// be at least as long as skillOrbIds.
			int slotCount = unique.skillOrbIds.Length;
			for (int i = 0; i < slotCount; i++) {
				skills.Add(CreateSkillChangeData(SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, unique.skillOrbCategorys[i], unique.skillOrbIds[i])));
			}
		}
		private SkillChangeData CreateSkillChangeData(infoSkillOrb unique)
		{
			if (unique == null) {
				return null;
			}
			return new SkillChangeData(unique);
		}

		/// <summary>
		/// Slot i of the snapshot goes onto whatever orb now sits in slot i of the target, so the
		/// target needs at least as many slots as the source. Slots with no saved data are skipped.
		/// </summary>
		public void Apply(infoEquipmentUnique targetUnique)
		{
			targetUnique.AddExp(exp - targetUnique.exp);
			targetUnique.favorite = favorite;
			int count = skills.Count;
			for (int i = 0; i < count; i++) {
				infoSkillOrb unique = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, targetUnique.skillOrbCategorys[i], targetUnique.skillOrbIds[i]);
				SkillChangeData skillChangeData = skills[i];
				if (skillChangeData != null) {
					skillChangeData.Apply(unique);
				}
			}
		}

		/// <summary>
		/// Writes saved skill ids into the server reply slot by slot, so the reply's skillOrbList
		/// must have at least skills.Count entries.
		/// </summary>
		public void Apply(ref commUniqueItem targetData)
		{
			int skillsCount = skills.Count;
			for (int index = 0; index < skillsCount; index++) {
				var skillChangeData = skills [index];
				if (null != skillChangeData) {
					targetData.skillOrbList [index] = skillChangeData.Apply (targetData.skillOrbList [index]);
				}
			}
		}
	}

	#region
	// ユーティリティ
	#endregion

	public static class Util
	{
		// Regularの関数を使わないバトルで装備品をLocal追加する系
		public static bool IsUniqueItem(commUniqueItem item)
		{
			// An item counts as unique only when its id is non-zero.
			if (IsValidUniqueId(item.id) == false) {
				return false;
			}
			return true;
		}

		public static bool CheckUniqueItemArrCount(List<commUniqueItem> items)
		{
			// False for a null list as well as for an empty one.
			if (items != null && 0 < items.Count) {
				return true;
			}
			return false;
		}

		public static bool IsValidUniqueId(long uniqueId)
		{
			return uniqueId != 0;
		}

		public static bool IsWeapon(commUniqueItem item)
		{
			// Items are classified by master-data lookup: an item id found in the weapon table is
			// a weapon.
			entityEquipmentWeapon entity = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(item.itemId);
			if (entity != null) {
				return true;
			}
			return false;
		}

		public static bool IsProtector(commUniqueItem item)
		{
			// Protectors are found by resolving the part from the item id, then looking the id up
			// within that part.
			eEQUIPMENT_PART part = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart(item.itemId);
			entityEquipmentProtectors protect = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(item.itemId, part);
			if (protect != null) {
				return true;
			}
			return false;
		}

		public static bool IsSkillOrb(commUniqueItem item)
		{
			// A hit in either the trigger or the passive skill table makes the item a skill orb.
			entityTriggerSkill trigger = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(item.itemId);
			if (trigger != null) {
				return true;
			}
			entityPassiveSkill passive = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(item.itemId);
			if (passive != null) {
				return true;
			}
			return false;
		}

		public static void AddLocalItemFromCommUniqueItemAny(commUniqueItem item)
		{
			// Checks run in the order weapon, protector, skill orb; an item matching none of them
			// is ignored, and the created record is not returned.
			if (IsWeapon(item)) {
				AddLocalItemFromCommUniqueItemWeapon(item);
			} else if (IsProtector(item)) {
				AddLocalItemFromCommUniqueItemProtector(item);
			} else if (IsSkillOrb(item)) {
				AddLocalItemFromCommUniqueItemSkillOrb(item);
			}
		}

		public static infoEquipmentUnique AddLocalItemFromCommUniqueItemWeapon(commUniqueItem item)
		{
			if (IsWeapon(item) == false) {
				return null;
			}
			// The weapon is stored under the server's unique id. A null result stops the method
			// before any orbs are attached.
			infoEquipmentUnique unique = SingletonMonoBehaviour<dbUser>.instance.AddEquipmentWeapon(null, item.id, item.itemId, 0, 0, item.lastAvailableDt);
			if (unique == null) {
				return null;
			}
			if (item.skillOrbList != null) {
				int skillsNum = item.skillOrbList.Count;
				for (int i = 0; i < skillsNum; i++) {
					commUniqueSkillOrb entitySkillOrb = item.skillOrbList[i];
					// Skipped slots keep their index i, so orbs land in the same slot positions
					// they have in the server list.
					if (IsValidUniqueId(entitySkillOrb.id) == false) {
						continue;
					}
					// Weapon slots take only orbs found in the trigger skill table; other orbs are
					// neither added nor bound.
					entityTriggerSkill entity = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(entitySkillOrb.itemId);
					if (entity == null) {
						continue;
					}
					infoSkillOrb skillOrb = SingletonMonoBehaviour<dbUser>.instance.AddSkillOrb(null, entitySkillOrb.id, entitySkillOrb.itemId, 0, 0, item.lastAvailableDt);
					// The orb is added to the user DB first, then bound to weapon slot i by its
					// category and unique id.
					SingletonMonoBehaviour<dbUser>.instance.UpdEquipmentWeaponSkillOrb(null, item.id, i, skillOrb.uniqueCategory, skillOrb.uniqueId);
				}
			}
			return unique;
		}

		public static infoEquipmentUnique AddLocalItemFromCommUniqueItemProtector(commUniqueItem item)
		{
			if (IsProtector(item) == false) {
				return null;
			}
			eEQUIPMENT_PART part = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart(item.itemId);
			infoEquipmentUnique unique = SingletonMonoBehaviour<dbUser>.instance.AddEquipmentProtector(null, item.id, item.itemId, part, 0, 0, item.lastAvailableDt);
			if (unique == null) {
				return null;
			}
			if (item.skillOrbList != null) {
				int skillsNum = item.skillOrbList.Count;
				for (int i = 0; i < skillsNum; i++) {
					commUniqueSkillOrb entitySkillOrb = item.skillOrbList[i];
					if (IsValidUniqueId(entitySkillOrb.id) == false) {
						continue;
					}
					// Protector slots take only orbs found in the passive skill table.
					entityPassiveSkill entity = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(entitySkillOrb.itemId);
					if (entity == null) {
						continue;
					}
					infoSkillOrb skillOrb = SingletonMonoBehaviour<dbUser>.instance.AddSkillOrb(null, entitySkillOrb.id, entitySkillOrb.itemId, 0, 0, item.lastAvailableDt);
					SingletonMonoBehaviour<dbUser>.instance.UpdEquipmentProtectorSkillOrb(null, unique.uniquePart, item.id, i, skillOrb.uniqueCategory, skillOrb.uniqueId);
				}
			}
			return unique;
		}

		public static infoSkillOrb AddLocalItemFromCommUniqueItemSkillOrb(commUniqueItem item)
		{
			if (IsSkillOrb(item) == false) {
				return null;
			}
			infoSkillOrb skillOrb = SingletonMonoBehaviour<dbUser>.instance.AddSkillOrb(null, item.id, item.itemId, 0, 0, item.lastAvailableDt);
			if (skillOrb == null) {
				return null;
			}
			return skillOrb;
		}

		/// <summary>
		/// The part selects the lookup. Any part other than the five listed leaves unique null, and
		/// nothing is deleted.
		/// </summary>
		public static void DeleteEquipment(long uniqueId, eEQUIPMENT_PART part, bool isDeleteSkill = false)
		{
			infoEquipmentUnique unique = null;
			switch (part) {
				case eEQUIPMENT_PART.WEAPON:
					unique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(null, uniqueId);
					break;
				case eEQUIPMENT_PART.HEAD:
				case eEQUIPMENT_PART.UPPER:
				case eEQUIPMENT_PART.LOWER:
				case eEQUIPMENT_PART.ACCESSORY:
					unique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(null, part, uniqueId);
					break;
			}
			if (unique == null) {
				return;
			}
			// With isDeleteSkill, every non-zero orb in the item's slots is removed from the user
			// DB before the item; otherwise the orbs stay as separate records.
			if (isDeleteSkill == true) {
				int count = unique.skillOrbIds.Length;
				for (int i = 0; i < count; i++) {
					if (unique.skillOrbIds[i] == 0) {
						continue;
					}
					long id = unique.skillOrbIds[i];
					eSKILL_CATEGORY category = unique.skillOrbCategorys[i];
					SingletonMonoBehaviour<dbUser>.instance.DelSkillOrb(null, category, id);
				}
			}
			switch (part) {
				case eEQUIPMENT_PART.WEAPON:
					SingletonMonoBehaviour<dbUser>.instance.DelEquipmentWeapon(null, uniqueId);
					break;
				case eEQUIPMENT_PART.HEAD:
				case eEQUIPMENT_PART.UPPER:
				case eEQUIPMENT_PART.LOWER:
				case eEQUIPMENT_PART.ACCESSORY:
					SingletonMonoBehaviour<dbUser>.instance.DelEquipmentProtector(null, part, uniqueId);
					break;
			}
		}

		// ユーザー装備の進化する
		public static infoEquipmentUnique EquipmentEvolve(long beforeUniqueId, commUniqueItem after, eEQUIPMENT_PART part)
		{
			infoEquipmentUnique unique = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, part, beforeUniqueId);
			if (unique == null) {
				return null;
			}
			// Must run before DeleteEquipment. The snapshot reads the old item's orbs from the
			// user DB, and the delete below removes them.
			EquipEvolveChangeData beforeChangeData = new EquipEvolveChangeData(unique);

			// こちらで先に進化元の装備を削除しておく
			DeleteEquipment(beforeUniqueId, part, true);
			// 後で進化先を作成しておく
			infoEquipmentUnique info = null;
			// The new item's orbs come from the after record. For a part outside the five listed,
			// info stays null and null is returned after the old item has already been removed.
			switch (part) {
				case eEQUIPMENT_PART.WEAPON:
					info = AddLocalItemFromCommUniqueItemWeapon(after);
					break;
				case eEQUIPMENT_PART.HEAD:
				case eEQUIPMENT_PART.UPPER:
				case eEQUIPMENT_PART.LOWER:
				case eEQUIPMENT_PART.ACCESSORY:
					info = AddLocalItemFromCommUniqueItemProtector(after);
					break;
			}
			if (info != null) {
				// Restores the old item's exp, favorite and per-slot orb data onto the freshly
				// created item.
				beforeChangeData.Apply(info);
			}
			return info;
		}
	}

	public static class Regular
	{
		/// <summary>
		/// Receives the evolved item, or null when the gold check fails.
		/// </summary>
		public delegate void CB_Evolve(infoEquipmentUnique unique);

		/// <summary>
		/// キャラクターに装備を着せる。
		/// </summary>
		/// <returns>常に null を返す。</returns>
		/// <param name="memberOrder">メンバーの位置</param>
		/// <param name="equipmentSlot">装備スロット</param>
		/// <param name="uniqueId">着せる装備のユニークID</param>
		/// <param name="isLocalOnly">true の場合、サーバへ送らずローカルのみで処理する</param>
		[Obsolete ("use local only new API. Earth.PartyUI.EquipUtil.CharacterEquip or Earth.PartyUI.EquipUtil.CharacterDressup.")]
		public static Coroutine CharacterEquip(int memberOrder, eEQUIPMENT_SLOT equipmentSlot, long uniqueId, bool isLocalOnly = false)
		{
			Coroutine ret = null;
			const int index = 1;  // 冒険メンバー は必ず１番目

			// Only member positions 1 to 3 are accepted; any other value returns before anything
			// changes.
			if (memberOrder <= 0 || memberOrder >= 4) {
				return null;
			}

			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(index, memberOrder);
			if (member == null) {
				return null;
			}
			// The slot is changed locally first, and then all seven slot ids are read back from
			// the member for the server coroutine.
			member.SetEquipmentUniqueId(equipmentSlot, uniqueId);
			if (isLocalOnly == false) {
				// 装備の着せ替えAPIを呼ぶ
				CoroutineMng.Start(iCharacterEquip(
					member.characterId,
					member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON),
					member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.SHIELD),
					member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.HEAD),
					member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.UPPER),
					member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.LOWER),
					member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESORY1),
					member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESORY2)));
			}
			return ret;
		}

		/// <summary>
		/// キャラクターに装備を着せる。
		/// </summary>
		/// <returns>常に null を返す。</returns>
		/// <param name="memberOrder">メンバーの位置</param>
		/// <param name="uniqueIdList">装備の unique id リスト</param>
		/// <param name="isLocalOnly">未使用</param>
		[Obsolete ("use 'SessionMng.instance.CharacterChangeEquip ()'")]
		public static Coroutine CharacterEquip(int memberOrder, List<long> uniqueIdList, bool isLocalOnly = false)
		{
			Coroutine ret = null;
			const int index = 1;  // 冒険メンバー は必ず１番目

			if (memberOrder <= 0 || memberOrder >= 4) {
				return null;
			}

			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(index, memberOrder);
			if (member == null) {
				return null;
			}
			// The list needs exactly one id per slot, eEQUIPMENT_SLOT.END entries. Index i is cast
			// to the slot, so list order must follow the enum order.
			if (uniqueIdList.Count != (int)eEQUIPMENT_SLOT.END) {
				return null;
			}
			for (int i = 0; i < uniqueIdList.Count; i++) {
				member.SetEquipmentUniqueId((eEQUIPMENT_SLOT)i, uniqueIdList[i]);
			}
			// 装備の着せ替えAPIを呼ぶ
			CoroutineMng.Start(iCharacterEquip(
			member.characterId,
			member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON),
			member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.SHIELD),
			member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.HEAD),
			member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.UPPER),
			member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.LOWER),
			member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESORY1),
			member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESORY2)));

			return ret;
		}

		private static IEnumerator iCharacterEquip(long characterId, long uniqueIdWeapon, long uniqueIdShield, long uniqueIdHead, long uniqueIdUpbody, long uniqueIdLowbody, long uniqueIdAccesory01, long uniqueIdAccesory02)
		{
			yield break;
		}

		// スキルの装着API
		public static Coroutine SetSkillOrb(eEQUIPMENT_PART equipmentPart, long equipmentUniqueId, int slotNo, eSKILL_CATEGORY skillCategory, long skillOrbUniqueId)
		{
			Coroutine ret = null;
			// Only weapons are handled; any other part returns null with nothing changed.
			if (equipmentPart != eEQUIPMENT_PART.WEAPON) {
				return null;
			}

			if (equipmentPart == eEQUIPMENT_PART.WEAPON) {
				//slotNo は1以上の数値で入力されるためマイナスをとる
				SingletonMonoBehaviour<dbUser>.instance.UpdEquipmentWeaponSkillOrb(null, equipmentUniqueId, slotNo - 1, skillCategory, skillOrbUniqueId);
			}
			ret = CoroutineMng.Start(iSetSkillOrb(equipmentUniqueId, slotNo, skillOrbUniqueId));
			return ret;
		}


		private static IEnumerator iSetSkillOrb(long equipmentUniqueId, int slotNo, long skillOrbUniqueId)
		{
			CommData data = SingletonMonoBehaviour<SessionMng>.instance.EquipmentSetSkillOrb(null, equipmentUniqueId, slotNo, skillOrbUniqueId);
			// Waits a frame per poll until the request leaves CONNECTING; each poll also sets
			// sessionWaiting. The result is not inspected here.
			while (data.IsConnecting()) {
				yield return 0;
			}
		}


		// スキルの着脱API
		public static Coroutine RemoveSkillOrb(eEQUIPMENT_PART equipmentPart, long equipmentUniqueId, int slotNo, bool isLocalOnly = false)
		{
			Coroutine ret = null;
			if (equipmentPart != eEQUIPMENT_PART.WEAPON) {
				return null;
			}

			if (equipmentPart == eEQUIPMENT_PART.WEAPON) {
				//slotNo は1以上の数値で入力されるためマイナスをとる
				SingletonMonoBehaviour<dbUser>.instance.UpdEquipmentWeaponSkillOrb(null, equipmentUniqueId, slotNo - 1, eSKILL_CATEGORY.END, 0);
			}
			if (isLocalOnly == false) {
				// Server-side removal is sent as a set with orb id 0.
				ret = CoroutineMng.Start(iSetSkillOrb(equipmentUniqueId, slotNo, 0));
			}
			return ret;
		}

		// 複合によるスキルの消去API
		public static Coroutine RemoveSubSkillOrbAll(eEQUIPMENT_PART equipmentPart, List<long> materialUniqueIdList, bool isLocalOnly = false)
		{
			return CoroutineMng.Start(iRemoveSubSkillOrbAll(equipmentPart, materialUniqueIdList, isLocalOnly));
		}

		public static IEnumerator iRemoveSubSkillOrbAll(eEQUIPMENT_PART equipmentPart, List<long> materialUniqueIdList, bool isLocalOnly = false)
		{
			// Serverがまだ対応が終わってないのでここで処理する
			const bool fixServer = true;
			if (fixServer) {
				// Because fixServer is a true constant, isLocalOnly is always true here.
				// RemoveSkillOrb then returns null, the yield below is skipped, and the removals
				// stay local.
				isLocalOnly = true;
			}
			// Only weapon materials are processed; other parts finish without changes.
			if (equipmentPart == eEQUIPMENT_PART.WEAPON) {
				int skillSlotMax = GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX;
				foreach (long uId in materialUniqueIdList) {
					// イーヴィルテ（交配元）
					infoEquipmentUnique matUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, equipmentPart, uId);
					if (matUnique == null) {
						continue;
					}
					//スキルのチェックは２番目から
					for (int i = 1; i < skillSlotMax; i++) {
						if (matUnique.skillOrbIds[i] != 0) {
							// i is 0-based and RemoveSkillOrb expects a 1-based slot, hence i+1.
							// For example, i=1 gives slotNo 2, which clears local slot 1; slot 0
							// is never cleared.
							Coroutine cor = RemoveSkillOrb(equipmentPart, uId, i+1, isLocalOnly);
							if (cor != null) {
								yield return cor;
							}
						}
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// 装備の進化
		/// </summary>
		/// <param name="equipmentPart">Equipment part.</param>
		/// <param name="equipmentUniqueId">進化させる装備.</param>
		/// <param name="materialUniqueIdList">進化の素材.</param>
		public static Coroutine EquipmentEvolve(CB_Evolve cb, eEQUIPMENT_PART equipmentPart, long equipmentUniqueId, List<long> materialUniqueIdList)
		{
			// Packs the part, cast to int, and the unique id into a commPositionId.
			return EquipmentEvolve(cb, new commPositionId((int)equipmentPart, equipmentUniqueId), materialUniqueIdList);
		}

		/// <summary>
		/// 装備の進化
		/// </summary>
		/// <param name="commPosId">commPositionId.</param>
		/// <param name="materialUniqueIdList">進化の素材.</param>
		public static Coroutine EquipmentEvolve(CB_Evolve cb, commPositionId commPosId, List<long> materialUniqueIdList)
		{
			Coroutine ret = null;
			ret = CoroutineMng.Start(iEquipmentEvolve(cb, commPosId, materialUniqueIdList));
			return ret;
		}

		private static IEnumerator iEquipmentEvolve(CB_Evolve cb, commPositionId commPosId, List<long> materialUniqueIdList)
		{
			//装備が剥がれるためスロットの番号を記録
			eEQUIPMENT_PART part = (eEQUIPMENT_PART)commPosId.position;
			string beforeEquipmentId = "";
			bool isWeapon = true;
			SessionAPI.EquipEvolveChangeData saveBeforeData = null;
			infoEquipmentUnique beforeUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, part, commPosId.id);
			if (beforeUnique == null) {
				yield break;
			}
			// The snapshot, master id and weapon flag are captured now, while the old item still
			// exists; later steps delete it.
			saveBeforeData = new SessionAPI.EquipEvolveChangeData(beforeUnique);
			beforeEquipmentId = beforeUnique.id;
			isWeapon = beforeUnique.isWeapon;

			// 所持ゴールド不足チェック
			infoEquipmentUnique uinfo = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, part, commPosId.id);
			if (uinfo != null) {
				// Compares the held count of ITMG0001 with the item's evolutionGold from master
				// data. A shortfall calls cb(null) and stops before any server request.
				if (SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001") < uinfo.mCommon.evolutionGold) {
					if (cb != null) {
						cb(null);
					}
					yield break;
				}
			}

			// サーバと整合性を整えるために、進化に利用された素材からスキルをすべてはく奪する（送信されてくるデータにスキルが含まれていないため）
			// もしスキルが装備されたまま残っていた場合はスキルも初期化する
			Coroutine cor = RemoveSubSkillOrbAll(part, materialUniqueIdList, false);
			if (cor != null) {
				yield return cor;
			}

			CommData data = SingletonMonoBehaviour<SessionMng>.instance.EquipmentEvolve(null, commPosId, materialUniqueIdList);
			// The coroutine waits here until the server request finishes.
			while (data.IsConnecting()) {
				yield return 0;
			}
			// エラー判定処理は SessionMng に行われる。
			commUniqueItem uniqueItem = SessionUtil.JsonToEquipmentEvolve(data);

			// The reply carries no skills, so the snapshot's skill ids are written into its slot
			// list before the local item is built from it.
			saveBeforeData.Apply(ref uniqueItem);

			// The wearer must be found before Util.EquipmentEvolve deletes the old item. Equip
			// slots are searched first, and dress-up slots only when the item is not equipped.
			infoEquipmentUnique beforeEquipInfo = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, part, commPosId.id);
			entityMember targetMember = null;
			bool isChangeDressup = false;
			eEQUIPMENT_SLOT changeSlot = eEQUIPMENT_SLOT.END;
			if (beforeEquipInfo != null) {
				//装備が着せ替えスロットのどこに着いているのか？
				targetMember = Earth.PartyUI.EquipUtil.FindEquipMember (beforeEquipInfo, out changeSlot);
				if (targetMember == null) {
					targetMember = Earth.PartyUI.EquipUtil.FindDressupMember(beforeEquipInfo, out changeSlot);
					if (targetMember != null) {
						isChangeDressup = true;
					}
				}
			}

			// いったん装備成長させてから
			infoEquipmentUnique newUniqueItem = SessionAPI.Util.EquipmentEvolve(commPosId.id, uniqueItem, part);
			// When the local replacement fails, nothing after this runs: materials remain, gold is
			// not deducted and cb is not called.
			if (newUniqueItem == null) yield break;

			// 進化アイテムのスキル経験値の移送
			// １．進化前アイテムのスキル取得
			// ２．新アイテムのスロット確認
			// ３．同じスキルならば経験値加算
			EquipmentEvolveAddSkillExp(part, beforeEquipmentId, newUniqueItem, materialUniqueIdList);

			//細工ためにマテリアルを消しておく
			int count = materialUniqueIdList.Count;
			// Materials and their orbs are deleted only after the exp transfer above, which reads
			// the material orbs from the user DB.
			for(int i=0; i<count; i++){
				SessionAPI.Util.DeleteEquipment(materialUniqueIdList[i], part, true);
			}

			//着せ替えているキャラクターの装備を変更
			if (targetMember != null && changeSlot != eEQUIPMENT_SLOT.END) {
				if (isChangeDressup) {
					Earth.PartyUI.EquipUtil.CharacterDressup (targetMember, changeSlot, newUniqueItem.uniqueId);
				} else {
					Earth.PartyUI.EquipUtil.CharacterEquip (targetMember, changeSlot, newUniqueItem.uniqueId);
				}
			}

			//ローカルで、ゴールド所持数を減らす
			if (isWeapon) {
				// The cost comes from the pre-evolution master id saved before deletion, and is
				// removed by a negative AddItem: evolutionGold 500 gives AddItem(-500).
				entityEquipmentWeapon entity = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(beforeEquipmentId);
				if (entity != null) {
					SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0001", -1 * entity.evolutionGold);
				}
			} else {
				entityEquipmentProtectors entity = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(beforeEquipmentId, part);
				if (entity != null) {
					SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0001", -1 * entity.evolutionGold);
				}
			}


			if (cb != null)
				cb(newUniqueItem);
		}


		/// <summary>
		/// Moves skill exp from materials onto the evolved item. Materials must still exist in the
		/// user DB, and the gain per match is the pre-evolution item's evolutionExp.
		/// </summary>
		static void EquipmentEvolveAddSkillExp(eEQUIPMENT_PART part, string beforeEquipmentId, infoEquipmentUnique newUniqueItem, List<long> materialUniqueIdList)
		{
			if (newUniqueItem == null || materialUniqueIdList == null || beforeEquipmentId == null) return;

			entityEquipmentWeapon beforeItemW = null;
			entityEquipmentProtectors beforeItemP = null;

			//element A:進化前の武器(防具)のデータ
			if (part == eEQUIPMENT_PART.WEAPON) {
				beforeItemW = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get (beforeEquipmentId);
			} else {
				beforeItemP = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(beforeEquipmentId, part);
			}

			//素材アイテムをループ
			foreach (long eviUId in materialUniqueIdList) {

				//materiel: 素材アイテムのユニークデータ
				if (beforeItemW != null) {
					infoEquipmentUnique materielUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon (null, eviUId);
					if (materielUnique == null)
						continue;

					//new 新しく進化したスキル
					infoSkillOrb mySkillN = EquipmentEvolveGetSkillOrb (newUniqueItem, 0);
					if (mySkillN == null)
						continue;

					//比較
					for (int i = 0; i < materielUnique.skillOrbIds.Length; i++) {

						infoSkillOrb mySkillM = EquipmentEvolveGetSkillOrb (materielUnique, i);
						if (mySkillM == null)
							continue;

						//同じスキルならば経験値を上げる
						if (mySkillN.skillId == mySkillM.skillId) {
							mySkillN.AddExp (beforeItemW.evolutionExp);
						}
					}
				
				//論理積は同じアイテムに複数のスキルがついている問題
				} else if (beforeItemP != null) {
					// In the protector branch, each material orb credits the first new slot that
					// has the same skill id and is not endOKIndex.
					infoEquipmentUnique materielUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector (null, part, eviUId);
					//一回使われたスロットはもう使わない
					int endOKIndex = -1;

					//素材のアイテムスロット
					for (int i = 0; i < materielUnique.skillOrbIds.Length; i++) {
						infoSkillOrb mySkillM = EquipmentEvolveGetSkillOrb (materielUnique, i);
						if (mySkillM == null)
							continue;

						//new
						bool isKbn = false;

						//まず同じスキルを回収
						for (int j = 0; j < newUniqueItem.skillOrbIds.Length; j++) {
							infoSkillOrb mySkillN = EquipmentEvolveGetSkillOrb (newUniqueItem, j);
							if (mySkillN == null)
								continue;

							//同じスキルがあった
							if (mySkillN.skillId == mySkillM.skillId && endOKIndex != j) {
								mySkillN.AddExp (beforeItemP.evolutionExp);
								endOKIndex = j;
								isKbn = true;
								break;
							}
						}

						//同じスキルが見つからなかった場合
						if (isKbn == false) {
							for (int j = 0; j < newUniqueItem.skillOrbIds.Length; j++) {
								infoSkillOrb mySkillN = EquipmentEvolveGetSkillOrb (newUniqueItem, j);
								if (mySkillN == null)
									continue;

								//同じスキルがあった
								if (mySkillN.skillId == mySkillM.skillId && endOKIndex != j) {
									mySkillN.AddExp (beforeItemP.evolutionExp);
									endOKIndex = j;
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the slot is out of range, its id is 0, its category is missing, NONE
		/// or END, or the user DB has no such orb.
		/// </summary>
		static infoSkillOrb EquipmentEvolveGetSkillOrb(infoEquipmentUnique infoEquip, int slotNum) {

			//chack0 要素足りない
			if (infoEquip.skillOrbIds.Length <= slotNum)
				return null;
			if (infoEquip.skillOrbIds[slotNum] == 0)
				return null;

			if (infoEquip.skillOrbCategorys.Length <= slotNum)
				return null;
			if (infoEquip.skillOrbCategorys[slotNum] == eSKILL_CATEGORY.NONE ||
				infoEquip.skillOrbCategorys[slotNum] == eSKILL_CATEGORY.END )
				return null;


			infoSkillOrb info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, infoEquip.skillOrbCategorys[slotNum], infoEquip.skillOrbIds[slotNum]);
			if (info == null)
				return null;

			return info;
		}


		/// <summary>
		/// クラスの変更
		/// </summary>
		/// <param name="mem">対象のメンバー.</param>
		/// <param name="cl">変更先のクラス.</param>
		public static Coroutine ClassChange(entityMember mem, eCLASS cl)
		{
			Coroutine ret = null;
			// The server request is started first, and the local class switch follows immediately
			// without waiting for it.
			ret = CoroutineMng.Start(iClassChange(mem.characterId, cl));
			mem.ClassChange(cl);
			return ret;
		}

		private static IEnumerator iClassChange(long characterId, eCLASS cl)
		{
			yield return SingletonMonoBehaviour<SessionMng>.instance.CharacterChangeClass(characterId, cl);
		}

		/// <summary>
		/// クラスの習得
		/// </summary>
		/// <param name="cl">取得するクラスリスト</param>
		public static Coroutine LearnClass(List<eCLASS> cl)
		{
			Coroutine ret = null;
			ret = CoroutineMng.Start(iLearnClass(cl));
			return ret;
		}

		private static IEnumerator iLearnClass(List<eCLASS> cl)
		{
			// Each class is learned locally before a single server request is made for the whole
			// list.
			foreach (eCLASS c in cl) {
				SingletonMonoBehaviour<dbMember>.instance.LearnClass(c);
			}
			yield return SingletonMonoBehaviour<SessionMng>.instance.CharacterLearnClass(cl);
		}
	}
}
