/*
 * Static helpers that change the current user's stored inventory through dbUser.instance. Removing
 * equipment first unequips each filled skill orb slot, deletes some of those orbs, then deletes
 * the weapon or protector itself. Money, trade points and gems are changed by passing signed
 * amounts to AddItem under fixed item ids and are read back with CountItem.
 */
using System;
using UnityEngine;

public class euiBaseUtil
{
    public enum WARNING_ELEMENT
    {
        RARE,
        BUILDUP,
        SET,
        SKILL_LV,
        SKILL_RANK,
        MAX
    }

    public enum WARNING_TYPE
    {
        EQUIP_BUILDUP,
        SKILL_BUILDUP,
        EQUIP_BREAK,
        EQUIP_SELL,
        SKILL_SELL,
        ITEM_SELL,
        MAX
    }

    /// <summary>
    /// Slots 0 to 5 are scanned, and an orb is deleted when delSubSkill is true, when it sits in
    /// slot 0, or when it sits in slot 1 of a non-weapon, so a weapon removed with delSubSkill
    /// false keeps the orbs from slots 1 to 5 in storage.
    /// </summary>
    public static void DelEquipment(infoEquipmentUnique info, bool delSubSkill = true)
    {
        if (info == null) { return; }

        // スキルオーブを装備解除、必要であれば削除
        for (int i = 0; i < 6; ++i)
        {
            // A slot counts as empty when its category is NONE or its id is 0.
            if (info.skillOrbCategorys[i] == eSKILL_CATEGORY.eSKILL_CATEGORY_NONE) { continue; }
            if (info.skillOrbIds[i] == 0) { continue; }

            eSKILL_CATEGORY category = info.skillOrbCategorys[i];
            Int64 oid = info.skillOrbIds[i];

            dbUser.instance.UpdSkillOrbEquip(null, category, oid, info.uniquePart, 0);

            if (delSubSkill
                || i == 0
                || (i == 1 && !info.isWeapon)
             )
            {
                dbUser.instance.DelSkillOrb(null, category, oid);
            }
        }

        // 本命を削除
        if (info.isWeapon) { dbUser.instance.DelEquipmentWeapon(info.uniqueId); }
        else { dbUser.instance.DelEquipmentProtector(null, info.uniquePart, info.uniqueId); }
    }

    public static void DelSkillOrb(infoSkillOrb info)
    {
        if (info == null) { return; }

        dbUser.instance.DelSkillOrb(null, info.uniqueCategory, info.uniqueId);
    }

    public static void DelItem(infoItem info, int num)
    {
        if ((info == null) || (info.mItem == null)) { return; }

        // Removal adds -num, so a negative num would add items instead.
        dbUser.instance.AddItem(info.mItem.id, -num, 0L);
    }
    public static void DelItem(string id, int num)
    {
        if (String.IsNullOrEmpty(id)) { return; }
        dbUser.instance.AddItem(id, -num, 0L);
    }
    public static void AddItem(string id, int num)
    {
        if (String.IsNullOrEmpty(id)) { return; }
        dbUser.instance.AddItem(id, num, 0L);
    }

    public static void SubHaveMoney(int gold)
    {
        dbUser.instance.AddItem("ITMG0001", -gold, 0L);
    }

    public static void AddHaveMoney(int gold)
    {
        dbUser.instance.AddItem("ITMG0001", gold, 0L);
    }
    public static void AddHaveTradePoint(int point)
    {
        dbUser.instance.AddItem("ITMG0009", point, 0L);
    }

    public static int GetHaveMoney()
    {
        return dbUser.instance.CountItem("ITMG0001");
    }
    public static int GetHaveTradePoint()
    {
        return dbUser.instance.CountItem("ITMG0009");
    }

    public static void UseGem(int num)
    {
        dbUser.instance.AddItem("ITMG0002", -num, 0L);
    }
}
