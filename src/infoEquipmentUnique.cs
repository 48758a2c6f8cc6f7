/// <summary>
/// 装備品共通パラメータ.
/// </summary>
/// <remarks>
/// 武器情報と防具情報の制御を共通して扱うための簡易データ管理クラス.
/// 権限は持たない
/// </remarks>
public class CommonEquipmentParam
{
    /// <summary>
    /// 武器マスタ.
    /// </summary>
    public entityEquipmentWeapon mEquipmentWeapon;

    /// <summary>
    /// 防具マスタ.
    /// </summary>
    public entityEquipmentProtectors mEquipmentProtector;

    /// <summary>
    /// 装備品マスタ.
    /// </summary>
    public entityEquipment mEquipment;

    /// <summary>
    /// Stores the three master records as given; callers pass null for whichever of weapon or
    /// protector does not apply.
    /// </summary>
    public CommonEquipmentParam(entityEquipment equipment, entityEquipmentWeapon weapon, entityEquipmentProtectors protector)
    {
        this.mEquipment = equipment;
        this.mEquipmentWeapon = weapon;
        this.mEquipmentProtector = protector;
    }

    /// <summary>
    /// 強化可能上限.
    /// </summary>
    public byte buildupLimit
    {
        get
        {
            // Each property reads the weapon master first, then the protector master, and returns
            // a fixed fallback when both are null.
            if (null != mEquipmentWeapon)
            {
                return mEquipmentWeapon.buildupLimit;
            }
            else if (null != mEquipmentProtector)
            {
                return mEquipmentProtector.buildupLimit;
            }
            return 0;
        }
    }

    /// <summary>
    /// 強化種別.
    /// </summary>
    public byte buildupKind
    {
        get
        {
            if (null != mEquipmentWeapon)
            {
                return mEquipmentWeapon.buildupKind;
            }
            else if (null != mEquipmentProtector)
            {
                return mEquipmentProtector.buildupKind;
            }
            return 0;
        }
    }

    /// <summary>
    /// 強化値の増加分値上限
    /// </summary>
    public int buildupValueMax
    {
        get
        {
            if (null != mEquipmentWeapon)
            {
                return mEquipmentWeapon.buildupValueMax;
            }
            else if (null != mEquipmentProtector)
            {
                return mEquipmentProtector.buildupValueMax;
            }
            return 0;
        }
    }

    /// <summary>
    /// 装備品ID.
    /// </summary>
    public string equipmentId
    {
        get
        {
            if (null != mEquipmentWeapon)
            {
                return mEquipmentWeapon.equipmentId;
            }
            else if (null != mEquipmentProtector)
            {
                return mEquipmentProtector.equipmentId;
            }
            // "error" is returned only when neither a weapon master nor a protector master is set.
            return "error";
        }
    }

    /// <summary>
    /// 進化に必要な金額
    /// </summary>
    public int evolutionGold
    {
        get
        {
            if (null != mEquipmentWeapon)
            {
                return mEquipmentWeapon.evolutionGold;
            }
            else if (null != mEquipmentProtector)
            {
                return mEquipmentProtector.evolutionGold;
            }
            // Returns -1 rather than 0 when there is no weapon or protector master.
            return -1;
        }
    }
}

/// <summary>
/// 装備品(武器/防具)情報.
/// </summary>
/// <remarks>
/// <c>dbUserComm</c>から作られるは装備品クラス.\n
/// １：武器マスタ情報\n
/// ２：防具マスタ情報\n
/// ３：装備品マスタ情報\n
/// ４：経験値マスタ情報
/// </remarks>
public class infoEquipmentUnique
{
    /// <summary>
    /// 武器マスタ.
    /// </summary>
    public entityEquipmentWeapon mEquipmentWeapon;

    /// <summary>
    /// 防具マスタ.
    /// </summary>
    public entityEquipmentProtectors mEquipmentProtector;

    /// <summary>
    /// 装備品マスタ.
    /// </summary>
    public entityEquipment mEquipment;

    /// <summary>
    /// 経験値マスタ.
    /// </summary>
    public entityExp mExp;

    /// <summary>
    /// 部位.
    /// </summary>
    public eEQUIPMENT_PART uniquePart;

    /// <summary>
    /// ユニークIDのみで判定する
    /// </summary>
    public long uniqueId;

    /// <summary>
    /// 装備品ID.
    /// </summary>
    public string id;

    /// <summary>
    /// 経験値.
    /// </summary>
    public int exp;

    /// <summary>
    /// お気に入り.
    /// </summary>
    public int favorite;

    /// <summary>
    /// スキルオーブカテゴリ.
    /// </summary>
    public eSKILL_CATEGORY[] skillOrbCategorys;

    /// <summary>
    /// スキルオーブ.
    /// </summary>
    public long[] skillOrbIds;

    /// <summary>
    /// 入手日時.
    /// </summary>
    public long lastAvailableDt;

    /// <summary>
    /// 武器防具共通データ.
    /// </summary>
    public CommonEquipmentParam mCommon;

    /// <summary>
    /// 武器判定.
    /// </summary>
    public bool isWeapon;

    /// <summary>
    /// Current enhancement level, derived from exp through the exp master. AddExp caps it at
    /// GetMaxBuildup.
    /// </summary>
    public int buildup;

    /// <summary>
    /// Bit flags read and changed by IsNotice, AddNotice and DelNotice.
    /// </summary>
    public int notice;

    /// <summary>
    /// 装備情報.
    /// </summary>
    /// <param name="uniqueId">ユニーク値.</param>
    /// <param name="id">ID.</param>
    /// <param name="part">部位.</param>
    /// <param name="exp">経験値.</param>
    /// <param name="favorite">お気に入り.</param>
    /// <param name="skillOrbId1">スキルオーブ1.</param>
    /// <param name="skillOrbId2">スキルオーブ2.</param>
    /// <param name="skillOrbId3">スキルオーブ3.</param>
    /// <param name="skillOrbId4">スキルオーブ4.</param>
    /// <param name="skillOrbId5">スキルオーブ5.</param>
    /// <param name="skillOrbId6">スキルオーブ6.</param>
    /// <param name="lastAvailableDt">入手日時.</param>
    public infoEquipmentUnique(bool isWeapon, long uniqueId, string id, eEQUIPMENT_PART part, int exp,
        int favorite,
        long skillOrbId1, long skillOrbId2, long skillOrbId3,
        long skillOrbId4, long skillOrbId5, long skillOrbId6,
        long lastAvailableDt = 0)
    {
        // Weapons are looked up by id alone, protectors by id and part. The general equipment
        // master is then found through the item id of that record.
        if (isWeapon)
        {
            mEquipmentWeapon = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(id);
            // A failed lookup returns at once, leaving mCommon, mExp, the skill arrays, isWeapon
            // and the other fields at their default values. AddExp, GetMaxBuildup and the Calc
            // methods dereference those fields.
            if (null == mEquipmentWeapon) { return; }

            mEquipmentProtector = null;
            mEquipment = SingletonMonoBehaviour<dbEquipment>.instance.Get(mEquipmentWeapon.itemId);
            if (null == mEquipment) { return; }
        }
        else
        {
            mEquipmentWeapon = null;
            mEquipmentProtector = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(id, part);
            if (null == mEquipmentProtector) { return; }

            mEquipment = SingletonMonoBehaviour<dbEquipment>.instance.Get(mEquipmentProtector.itemId);
            if (null == mEquipment) { return; }
        }

        mCommon = new CommonEquipmentParam(mEquipment, mEquipmentWeapon, mEquipmentProtector);

        mExp = SingletonMonoBehaviour<dbExp>.instance.Get(mEquipment.expType);

        // The part is taken from the equipment master; the part argument is used only for the
        // protector lookup.
        this.uniquePart = mEquipment.position;
        this.uniqueId = uniqueId;
        this.id = id;
        this.exp = exp;
        this.favorite = favorite;
        // The six index assignments below need EQUIPMENT_SKILL_NUM_MAX to be at least six, or they
        // throw IndexOutOfRangeException. Every slot category starts as NONE until SetSkillOrb
        // changes it.
        skillOrbCategorys = new eSKILL_CATEGORY[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];
        skillOrbCategorys[0] = eSKILL_CATEGORY.NONE;
        skillOrbCategorys[1] = eSKILL_CATEGORY.NONE;
        skillOrbCategorys[2] = eSKILL_CATEGORY.NONE;
        skillOrbCategorys[3] = eSKILL_CATEGORY.NONE;
        skillOrbCategorys[4] = eSKILL_CATEGORY.NONE;
        skillOrbCategorys[5] = eSKILL_CATEGORY.NONE;
        skillOrbIds = new long[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];
        skillOrbIds[0] = skillOrbId1;
        skillOrbIds[1] = skillOrbId2;
        skillOrbIds[2] = skillOrbId3;
        skillOrbIds[3] = skillOrbId4;
        skillOrbIds[4] = skillOrbId5;
        skillOrbIds[5] = skillOrbId6;
        // Zero means no acquisition time was given, so the current Unix time is recorded instead.
        if (0 == lastAvailableDt)
        {
            this.lastAvailableDt = EarthUtil.NowUnixTime();
        }
        else
        {
            this.lastAvailableDt = lastAvailableDt;
        }

        this.isWeapon = isWeapon;

        // Without an exp master, buildup stays 0.
        if (null != mExp)
        {
            this.buildup = mExp.GetLevel(exp);
        }
        // Each new instance starts with notice bit 1 set.
        this.notice = 1;
    }

    public void AddExp(int exp)
    {
        // Negative amounts can lower exp, which is clamped at zero before the level is derived.
        this.exp += exp;
        if (0 > this.exp)
        {
            this.exp = 0;
        }

        int lv = mExp.GetLevel(this.exp);

        var max = GetMaxBuildup();
        // Example: with a limit of 10 and an exp total that maps to level 12, the level becomes 10
        // and exp is reset to GetExp(10), so surplus exp is discarded.
        if (max <= lv)
        {
            lv = max;
            this.exp = mExp.GetExp(lv);
        }

        buildup = lv;
    }

    /// <summary>
    /// 最大強化値を返す
    /// </summary>
    public int GetMaxBuildup()
    {
        int max = 0;
        // Picks the master by isWeapon; the matching master must be non-null.
        if (isWeapon)
        {
            max = mEquipmentWeapon.buildupLimit;
        }
        else
        {
            max = mEquipmentProtector.buildupLimit;
        }
        return max;
    }

    /// <summary>
    /// 最大強化値に達しているかどうか
    /// </summary>
    public bool IsMaxBuildup()
    {
        // Compares for exact equality with the limit; AddExp never raises buildup above that
        // limit.
        return buildup == GetMaxBuildup();
    }

    /// <summary>
    /// スロットにスキルオーブを設定.
    /// </summary>
    public void SetSkillOrb(int slot, eSKILL_CATEGORY skillCategory, long skillNum)
    {
        // Slots outside 0 to EQUIPMENT_SKILL_NUM_MAX - 1 are ignored without error.
        if (0 <= slot && slot < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX)
        {
            skillOrbCategorys[slot] = skillCategory;
            skillOrbIds[slot] = skillNum;
        }
    }

    /// <summary>
    /// 武器攻撃力計算.
    /// </summary>
    public int CalcLevelAtk()
    {
        // Base attack from the equipment master plus the enhancement bonus, which is nonzero only
        // when the buildup kind is ATK.
        return CalcLevelValue(eEQUIPMENT_BUILDUP_KIND.ATK, mEquipment.atk);
    }

    /// <summary>
    /// 防具防御力計算.
    /// </summary>
    public int CalcLevelDef()
    {
        return CalcLevelValue(eEQUIPMENT_BUILDUP_KIND.DEF, mEquipment.def);
    }

    /// <summary>
    /// 武器攻撃力計算(加算分).
    /// </summary>
    public int CalcLevelAddAtk()
    {
        // Only the bonus part, which is 0 when the buildup kind is not ATK.
        return CalcLevelAddValue(eEQUIPMENT_BUILDUP_KIND.ATK);
    }

    /// <summary>
    /// 防具防御力計算(加算分).
    /// </summary>
    public int CalcLevelAddDef()
    {
        return CalcLevelAddValue(eEQUIPMENT_BUILDUP_KIND.DEF);
    }

    /// <summary>
    /// 計算.
    /// </summary>
    private int CalcLevelValue(eEQUIPMENT_BUILDUP_KIND targetKind, int targetVal)
    {
        return targetVal + CalcLevelAddValue(targetKind);
    }

    /// <summary>
    /// ※加算分の数値を予想する計算
    /// </summary>
    private int CalcLevelAddValue(eEQUIPMENT_BUILDUP_KIND targetKind)
    {
        int ret = 0;
        // The bonus applies only to the stat that matches the equipment's buildup kind; e.g. a
        // DEF-kind protector gets 0 from CalcLevelAddAtk. mCommon must be set, which needs a
        // constructor that completed.
        if (this.mCommon.buildupKind == (int)targetKind)
        {
            if (null != mEquipmentWeapon)
            {
                // Passes the current level, the level limit, 0 and the maximum increase to the
                // shared calculation.
                ret = EarthUtil.CalcEquipmentLevelVal(this.buildup, mEquipmentWeapon.buildupLimit, 0, mEquipmentWeapon.buildupValueMax);
            }
            else if (null != mEquipmentProtector)
            {
                ret = EarthUtil.CalcEquipmentLevelVal(this.buildup, mEquipmentProtector.buildupLimit, 0, mEquipmentProtector.buildupValueMax);
            }
        }

        return ret;
    }

    public void SetBuildup(int buildup)
    {
        // Exp is set to the amount GetExp returns for the level, and the level is not checked
        // against GetMaxBuildup.
        exp = mExp.GetExp(buildup);
        this.buildup = buildup;
    }

    /// <summary>
    /// Works like SetBuildup but returns this for chaining.
    /// </summary>
    public infoEquipmentUnique Buildup(int buildup)
    {
        SetBuildup(buildup);
        return this;
    }

    /// <summary>
    /// True only when every bit of the mask is set; e.g. with notice 1, IsNotice(1) is true and
    /// IsNotice(3) is false.
    /// </summary>
    public bool IsNotice(int notice) { return (this.notice & notice) == notice; }
    public void AddNotice(int notice) { this.notice |= notice; }
    /// <summary>
    /// Clears only the given bits and leaves the others as they are.
    /// </summary>
    public void DelNotice(int notice) { this.notice &= ~notice; }

    /// <summary>
    /// スキルオーブを更新する.
    /// </summary>
    public infoEquipmentUnique UpdSkillOrb(int slot, infoSkillOrb orb)
    {
        // Writes the orb into the user store for this equipment; the local skillOrbIds and
        // skillOrbCategorys are not changed here, and a null orb does nothing.
        if (null != orb)
        {
            if (isWeapon)
            {
                SingletonMonoBehaviour<dbUser>.instance.UpdEquipmentWeaponSkillOrb(uniqueId, slot, orb.uniqueCategory, orb.uniqueId);
            }
            else
            {
                // Protectors are addressed by part plus unique id, weapons by unique id alone.
                SingletonMonoBehaviour<dbUser>.instance.UpdEquipmentProtectorSkillOrb(uniquePart, uniqueId, slot, orb.uniqueCategory, orb.uniqueId);
            }
        }

        return this;
    }

    /// <summary>
    /// スキルスロットカテゴリー取得.
    /// </summary>
    public eSKILL_CATEGORY GetSkillSlotCategory(int slotNo)
    {
        // For weapons, slots other than 0 take their category from the weapon master; slot 0 and
        // every protector slot use the category stored on this instance.
        if (isWeapon && 0 != slotNo)
        {
            return (eSKILL_CATEGORY)mEquipmentWeapon.skillCategory[slotNo];
        }
        return skillOrbCategorys[slotNo];
    }

    /// <summary>
    /// スキルスロットランク取得.
    /// </summary>
    public int GetSkillSlotRank(int slotNo)
    {
        if (isWeapon)
        {
            return mEquipmentWeapon.skillRank[slotNo];
        }
        // Protectors have no per-slot rank here, which is signalled by -1.
        return -1;
    }

    /// <summary>
    /// スキルスロットスキル取得.
    /// </summary>
    public infoSkillOrb GetSkill(string userCode, int slotNo)
    {
        // Looks up the orb by the id stored in the slot; slotNo must lie within skillOrbIds.
        return SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(userCode, isWeapon, skillOrbIds[slotNo]);
    }

    /// <summary>
    /// メインスキルのロック判定.
    /// </summary>
    public bool IsLockMainSkill(string userCode)
    {
        bool ret = false;

        // Weapons treat slot 0 as the main skill, protectors slots 0 and 1. The protector check
        // stops at the first orb whose favorite is positive.
        if (isWeapon)
        {
            var orb = GetSkill(userCode, 0);
            if (null != orb)
            {
                ret = (orb.favorite > 0);
            }
        }
        else
        {
            var orb = GetSkill(userCode, 0);
            if (null != orb)
            {
                ret = (orb.favorite > 0);
            }
            if (false == ret)
            {
                orb = GetSkill(userCode, 1);
                if (null != orb)
                {
                    ret = (orb.favorite > 0);
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// サブスキルのロック判定.
    /// </summary>
    public bool IsLockSkill(string userCode)
    {
        // Main slots are checked first, and sub slots only when no main slot is locked.
        bool ret = IsLockMainSkill(userCode);
        if (false == ret)
        {
            if (isWeapon)
            {
                // Every occupied sub slot is checked; the loop stops at the first locked one.
                // Protectors check only their main slots.
                for (int i = 1; i < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; ++i)
                {
                    var orb = GetSkill(userCode, i);
                    if (null != orb)
                    {
                        ret = (orb.favorite > 0);
                        if (ret) { break; }
                    }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// 装備品ロック判定
    /// </summary>
    public bool IsLock()
    {
        // The equipment counts as locked when favorite is positive, independent of its skill orbs.
        return this.favorite > 0;
    }
}
