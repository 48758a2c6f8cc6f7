/// <summary>
/// スキル情報.
/// </summary>
/// <remarks>
/// <c>dbUserComm</c>から作られるトリガースキル情報クラス.\n
/// １：トリガースキルマスタ情報\n
/// ２：経験値マスタ情報
/// </remarks>
public class infoSkillOrb
{
    /// <summary>
    /// トリガースキルマスタ.
    /// </summary>
    public entityTriggerSkill mTriggerSkill;

    /// <summary>
    /// パッシブスキルマスタ.
    /// </summary>
    public entityPassiveSkill mPassiveSkill;

    /// <summary>
    /// 経験値マスタ.
    /// </summary>
    public entityExp mExp;

    /// <summary>
    /// カテゴリー.
    /// </summary>
    public eSKILL_CATEGORY uniqueCategory;

    /// <summary>
    /// ユニークID.
    /// </summary>
    public long uniqueId;

    /// <summary>
    /// skill id
    /// </summary>
    public string skillId;

    /// <summary>
    /// 経験値
    /// </summary>
    public int exp;

    /// <summary>
    /// お気に入り.
    /// </summary>
    public int favorite;

    /// <summary>
    /// 最終入手日時.
    /// </summary>
    public long lastAvailableDt;

    /// <summary>
    /// 武器/防具スキル.
    /// </summary>
    public bool isWeapon;

    /// <summary>
    /// レベル
    /// </summary>
    public int level;

    /// <summary>
    /// 装着先部位
    /// </summary>
    public eEQUIPMENT_PART equipPart;

    /// <summary>
    /// 装着先のユニークID
    /// </summary>
    public long equip;

    /// <summary>
    /// 通知表示
    /// </summary>
    public int notice;

    /// <summary>
    /// スキル情報.
    /// </summary>
    /// <param name="uniqueId">登録済みの武器スキルの場合は999から、それ以外は1から設定.</param>
    /// <param name="skillId">スキルID.</param>
    /// <param name="exp">経験値.</param>
    /// <param name="favorite">お気に入り.</param>
    /// <param name="lastAvailableDt">最終入手日時.</param>
    public infoSkillOrb(long uniqueId, string skillId, int exp, int favorite, long lastAvailableDt = 0)
    {
        // The static check on the skill id decides the kind: trigger skills become weapon orbs
        // that take the master's category, and all other skills become passive orbs with category
        // PASSIVE.
        bool isTrigger = dbTriggerSkill.isTriggerSkill(skillId);
        if (isTrigger)
        {// トリガースキル.
            mTriggerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
            mPassiveSkill = null;
            this.uniqueCategory = mTriggerSkill.skillCategory;
            this.isWeapon = true;
        }
        else
        {// パッシブスキル
            mTriggerSkill = null;
            mPassiveSkill = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(skillId);
            this.uniqueCategory = eSKILL_CATEGORY.PASSIVE;
            this.isWeapon = false;
        }
        if (isTrigger)
        {
            // The exp master comes from the expType of whichever skill master was chosen, so that
            // master must be non-null here.
            mExp = SingletonMonoBehaviour<dbExp>.instance.Get(mTriggerSkill.expType);
        }
        else
        {
            mExp = SingletonMonoBehaviour<dbExp>.instance.Get(mPassiveSkill.expType);
        }
        this.uniqueId = uniqueId;
        this.skillId = skillId;
        this.exp = exp;
        this.favorite = favorite;
        // Zero stands for no time given and is replaced by the current Unix time.
        if (0 == lastAvailableDt)
        {
            this.lastAvailableDt = EarthUtil.NowUnixTime();
        }
        else
        {
            this.lastAvailableDt = lastAvailableDt;
        }

        // level stays 0 when no exp master is found.
        if (null != mExp)
        {
            level = mExp.GetLevel(exp);
        }

        // equip 0 means the orb is attached to no equipment; IsEqup and GetEquip rely on this.
        equip = 0;
        notice = 1;
    }

    public void AddExp(int exp)
    {
        // Exp is clamped at zero first. The derived level is then capped at the maxLv of the
        // trigger or passive master, chosen by isWeapon.
        this.exp += exp;
        if (0 > this.exp)
        {
            this.exp = 0;
        }

        int lv = mExp.GetLevel(this.exp);

        if (isWeapon)
        {
            if (mTriggerSkill.maxLv <= lv)
            {
                lv = mTriggerSkill.maxLv;
                // At the cap, exp is reset to GetExp of the cap; e.g. maxLv 5 with exp worth level
                // 7 gives level 5 and exactly level 5's exp.
                this.exp = mExp.GetExp(lv);
            }
        }
        else
        {
            if (mPassiveSkill.maxLv <= lv)
            {
                lv = mPassiveSkill.maxLv;
                this.exp = mExp.GetExp(lv);
            }
        }
        level = lv;
    }

    public void SetLevel(int level)
    {
        // The level is not checked against GetLevelMax.
        exp = mExp.GetExp(level);
        this.level = level;
    }

    public infoSkillOrb Level(int val)
    {
        SetLevel(val);
        return this;
    }

    /// <summary>
    /// レベルマックス値を返す.
    /// </summary>
    public int GetLevelMax()
    {
        // Reads the master chosen by isWeapon; that master must be non-null.
        return isWeapon ? mTriggerSkill.maxLv : mPassiveSkill.maxLv;
    }

    /// <summary>
    /// マックスレベル判定.
    /// </summary>
    public bool IsLevelMax()
    {
        // Uses >=, so a level set above the maximum through SetLevel still counts as max.
        return level >= GetLevelMax();
    }

    /// <summary>
    /// Records where the orb is attached; passing 0 for equip marks it as unattached.
    /// </summary>
    public void SetEquip(eEQUIPMENT_PART equipPart, long equip)
    {
        this.equipPart = equipPart;
        this.equip = equip;
    }

    public infoEquipmentUnique GetEquip()
    {
        // No lookup is made for an unattached orb.
        if (0 == equip) { return null; }

        infoEquipmentUnique info = null;
        // The WEAPON part uses the weapon lookup by unique id; any other part goes to the
        // protector lookup with that part.
        if (eEQUIPMENT_PART.WEAPON == equipPart)
        {
            info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(null, equip);
        }
        else
        {
            info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(null, equipPart, equip);
        }
        return info;
    }

    public bool IsNotice(int notice) { return (this.notice & notice) == notice; }
    public void AddNotice(int notice) { this.notice |= notice; }
    public void DelNotice(int notice) { this.notice &= ~notice; }

    /// <summary>
    /// トリガースキルを返す.
    /// </summary>
    public entityTriggerSkill GetTriggerSkill()
    {
        // A trigger orb returns its own master; a passive orb returns the trigger skill it adds,
        // if any, and otherwise null.
        if (null != mTriggerSkill) { return mTriggerSkill; }
        if (IsAddTriggerSkill())
        {
            return mPassiveSkill.GetAddTriggerSkill();
        }
        return null;
    }

    /// <summary>
    /// トリガーの付与判定.
    /// </summary>
    public bool IsAddTriggerSkill()
    {
        return mPassiveSkill != null && mPassiveSkill.IsAddTrigger();
    }

    public infoSkillOrb Clone()
    {
        // Shallow copy that shares the master and exp references with the original.
        return (infoSkillOrb)this.MemberwiseClone();
    }

    public bool IsEqup() { return (this.equip != 0); }
    public bool IsLock() { return (this.favorite > 0); }
}
