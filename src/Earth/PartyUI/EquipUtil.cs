/*
 * Finds which party member holds a given piece of equipment and changes a member's equipment and
 * dressup (appearance) ids. The two public searches share one private routine that maps the item's
 * part to a slot and walks the party members, differing only in whether each member's equipment id
 * or dressup id is compared. Equipping writes the equipment id and may also overwrite the dressup
 * id. Dressup changes go through one private routine that replaces a "none" id with the member's
 * current equipment id unless the slot allows a "none" dressup.
 */
namespace Earth.PartyUI
{
    using System;
    using Earth;
    using Earth.PartyUI.Extentions;

    public static class EquipUtil
    {
        /// <summary>
        /// Overload that discards the slot found by the search.
        /// </summary>
        public static entityMember FindEquipMember(infoEquipmentUnique info)
        {
            eEQUIPMENT_SLOT slot;
            return FindEquipMember(info, out slot);
        }

        // IDに属する装備しているメンバーを検索する
        public static entityMember FindEquipMember(infoEquipmentUnique info, out eEQUIPMENT_SLOT equipSlot)
        {
            // Compares each member's equipment id. equipSlot holds the slot mapped from the item's
            // part even when no member matches, and EQUIP_BODY_2 when an OPTION item is found
            // there.
            return FindEquipMemberImpl(
                info,
                out equipSlot,
                (entityMember member, eEQUIPMENT_SLOT slot) => { return member.GetEquipmentUniqueId(slot); });
        }

        public static entityMember FindDressupMember(infoEquipmentUnique info)
        {
            eEQUIPMENT_SLOT slot;
            return FindDressupMember(info, out slot);
        }

        // IDに属する装備しているメンバーを検索する
        public static entityMember FindDressupMember(infoEquipmentUnique info, out eEQUIPMENT_SLOT dressupSlot)
        {
            // Same search as FindEquipMember, but compares each member's dressup id for the slot
            // instead of the equipment id.
            return FindEquipMemberImpl(
                info,
                out dressupSlot,
                (entityMember member, eEQUIPMENT_SLOT slot) => { return member.GetDressupUniqueId(slot); });
        }

        /// <summary>
        /// Shared search. getUniqueIdFunc chooses which id of a member is compared with
        /// info.uniqueId, so one loop serves both equipment and dressup lookups.
        /// </summary>
        private static entityMember FindEquipMemberImpl(
            infoEquipmentUnique info,
            out eEQUIPMENT_SLOT slot,
            Func<entityMember, eEQUIPMENT_SLOT, long> getUniqueIdFunc)
        {
            // EQUIP_MAX is what the caller gets back for null info or for a part the switch below
            // does not list.
            slot = eEQUIPMENT_SLOT.EQUIP_MAX;
            if (info == null)
            {
                // 何も装備していない
                return null;
            }

            // Maps the item's part to the slot a member would wear it in, e.g. GIRDLE to
            // EQUIP_BODY and OPTION to EQUIP_ACCESSORY.
            switch (info.mEquipment.position)
            {
            case eEQUIPMENT_PART.WEAPON:
                slot = eEQUIPMENT_SLOT.EQUIP_WEAPON;
                break;

            case eEQUIPMENT_PART.HEAD:
                slot = eEQUIPMENT_SLOT.EQUIP_HEADGEAR;
                break;

            case eEQUIPMENT_PART.ARM:
                slot = eEQUIPMENT_SLOT.EQUIP_ARMLET;
                break;

            case eEQUIPMENT_PART.GIRDLE:
                slot = eEQUIPMENT_SLOT.EQUIP_BODY;
                break;

            case eEQUIPMENT_PART.BOOTS:
                slot = eEQUIPMENT_SLOT.EQUIP_FOOT;
                break;

            case eEQUIPMENT_PART.OPTION:
                slot = eEQUIPMENT_SLOT.EQUIP_ACCESSORY;
                break;
            }

            // メンバー装備
            for (int i = 1; i <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
            {
                // Member orders run from 1 to PARTY_PLAYER_MEMBER_MAX inclusive, with the first
                // argument fixed at 1. Empty positions return null and are skipped.
                entityMember member = dbMember.instance.GetUser(1, i);
                if (member == null)
                {
                    continue;
                }
                if (getUniqueIdFunc(member, slot) == info.uniqueId)
                {
                    return member;
                }
                else
                {
                    // An OPTION item can also sit in EQUIP_BODY_2. For example, with the accessory
                    // slot holding a different id but EQUIP_BODY_2 holding this one, the member is
                    // returned and slot is changed to EQUIP_BODY_2.
                    if (info.mEquipment.position == eEQUIPMENT_PART.OPTION)
                    {
                        // 胴2
                        if (getUniqueIdFunc(member, eEQUIPMENT_SLOT.EQUIP_BODY_2) == info.uniqueId)
                        {
                            slot = eEQUIPMENT_SLOT.EQUIP_BODY_2;
                            return member;
                        }
                    }
                }
            }

            // No member holds the item, and slot keeps the mapped value.
            return null;
        }

        // 装備の所持数と所持可能数を取得
        public static void GetEquipmentTotalCount(out int haveCount, out int maxCount)
        {
            // Both values come from dbUser for the EQUIPMENT item category.
            haveCount = dbUser.instance.GetItemCategoryCnt(eITEMCATEGORY.EQUIPMENT);
            maxCount = dbUser.instance.GetItemCategoryMax(eITEMCATEGORY.EQUIPMENT);
        }

        // キャラクターに装備をつける
        public static void CharacterEquip(entityMember member, eEQUIPMENT_SLOT slot, long uniqueId)
        {
            // A null member is ignored silently.
            if (member == null) return ;

            // Read before the equipment id is written, so the later choice uses the slot's state
            // from before this call.
            var isWasDressupSlot = member.IsDressupSlot(slot);

            member.SetEquipmentUniqueId(slot, uniqueId);

            bool isOverrideDressup = false;

            // 武器の場合、表情違い武器IDをセットする
            if (slot == eEQUIPMENT_SLOT.EQUIP_WEAPON)
            {
                // Both infos are read after the new equipment id is set. A null equipment info, or
                // a category that differs from the current dressup, forces the dressup to follow
                // the new weapon.
                infoEquipmentUnique info = member.GetEquipmentUniqueInfo(slot);
                infoEquipmentUnique dressupInfo = member.GetDressupUniqueInfo(slot);
                if (info == null)
                {
                    isOverrideDressup = true;
                }
                else
                {
                    isOverrideDressup = !info.IsSameCategory(dressupInfo);
                }
            }

            // The dressup id is overwritten unless the slot already counted as a dressup slot and
            // no weapon override applied. For example, a weapon slot with a same-category dressup
            // keeps its look.
            if (isWasDressupSlot == false || isOverrideDressup)
            {
                member.SetDressupUniqueId(slot, uniqueId);
            }
        }

        // キャラクターから装備を外す
        public static void CharacterEquipRemove(entityMember member, eEQUIPMENT_SLOT slot)
        {
            // Removal equips the slot's "none" id through the same rules as CharacterEquip, so the
            // dressup id may be reset to "none" too.
            CharacterEquip(member, slot, Equip.GetNoneUniqueId(slot));
        }

        // ドレスアップなら「なし」が表示される設定を無視する
        public static void CharacterNoneDressup(entityMember member, eEQUIPMENT_SLOT slot)
        {
            // Requests a "none" dressup that is honoured only for slots
            // CheckAllowedSlotNoneDressup accepts. Other slots fall back to the equipped id.
            CharacterDressup(member, slot, Equip.GetNoneUniqueId(slot), true);
        }

        // キャラクターの見た目装備をつける
        public static void CharacterDressup(entityMember member, eEQUIPMENT_SLOT slot, long uniqueId)
        {
            CharacterDressup(member, slot, uniqueId, false);
        }

        /// <summary>
        /// isNoneDressup decides whether a "none" id may be stored as the dressup or must be
        /// replaced by the current equipment id.
        /// </summary>
        private static void CharacterDressup(entityMember member, eEQUIPMENT_SLOT slot, long uniqueId, bool isNoneDressup)
        {
            if (member == null)
            {
                return;
            }

            if (Equip.IsNone(Equip.SlotToPart(slot), uniqueId))
            {
                if (!isNoneDressup || !CheckAllowedSlotNoneDressup(slot))
                {
                    // For example, removing the dressup on EQUIP_WEAPON copies the equipped weapon
                    // id into the dressup, so the look matches the real gear.
                    uniqueId = member.GetEquipmentUniqueId(slot);
                }
            }
            member.SetDressupUniqueId(slot, uniqueId);
        }

        // キャラクターから見た目の装備を外す（外されると現在装備しているものの見た目になる）
        public static void CharacterDressupRemove(entityMember member, eEQUIPMENT_SLOT slot)
        {
            // Passing the "none" id with isNoneDressup false always resolves to the current
            // equipment id.
            CharacterDressup(member, slot, Equip.GetNoneUniqueId(slot));
        }

        // 「なし」装備のドレスアップを許可するか
        public static bool CheckAllowedSlotNoneDressup(eEQUIPMENT_SLOT slot)
        {
            // Only EQUIP_ARMLET returns true; every other slot returns false.
            switch (slot)
            {
            // 盾はドレスアップ非対象
            case eEQUIPMENT_SLOT.EQUIP_ARMLET:
                return true;
            // その他装備は非対応
            default:
                return false;
            }
        }
    }
}
