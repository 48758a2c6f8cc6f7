/*
 * Holds one trigger skill's master data and answers questions about it, mostly by resolving its
 * two action ids through the dbTriggerSkillAction singleton and inspecting those actions. Fields
 * are filled either by dbTriggerSkill's JSON loader or by SetFromRaw from a MessagePack record,
 * and both apply the same derived values. Most Is... predicates feed GetDefaultSkillAI, which
 * picks an AI name from skillToAi in a fixed priority order, while the ...WithLevel getters pass
 * this skill's maxLv on to level scaling in EarthUtil or in the action. SetMessageTag pushes
 * level-scaled numbers into msgMng, and the wait effect getters read the category table held by
 * the dbTriggerSkill instance.
 */
using UnityEngine;

public class entityTriggerSkill
{
    /// <summary>
    /// Slot count shared by effectId, seId, message and actionId; index 0 holds the first column of
    /// each pair and index 1 the column suffixed with 2.
    /// </summary>
    public const int action_num = 2;
    public string id;
    public int skillOrb;
    public eSKILL_CATEGORY skillCategory;
    public int addInfo;
    public int skillRank;
    public int equipmentCategory;
    public int count;
    public int maxLvCount;
    public string fireEffectId;
    public string[] effectId = new string[action_num];
    public string fireSeId;
    public string[] seId = new string[action_num];
    public string damageSeId;
    public eSKILL_ATK_TYPE atkType;
    public string[] message = new string[action_num];
    /// <summary>
    /// Source value minus one, so a source 0 is stored as -1.
    /// </summary>
    public int motionKind;
    public int actionGroup;
    public string[] actionId = new string[action_num];
    /// <summary>
    /// Source value times 100, set this way by both loaders.
    /// </summary>
    public int critical;
    public float actionTime;
    public float recastTime;
    public float maxLvRecastTime;
    public string expType;
    public int maxLv;
    public int buildupExp;
    /// <summary>
    /// Returned by IsDefaultSkill; both loaders force it true for id "ac001".
    /// </summary>
    public bool normalAtk;
    /// <summary>
    /// Set only when addInfo is 1; it removes the skill from several friend-side support checks and
    /// swaps its wait effects for the SUPPORT ones.
    /// </summary>
    public bool isGuardSkill;

    public enum eSKILL_AI
    {
        DEFAULT					= 0,	// 普通攻撃スキル
        HEAL					= 1,	// 回復系スキル
        RESURRECTION			= 2,	// 蘇生系スキル
        PARAM_FRIEND			= 3,	// 味方に付与系スキル
        PARAM_ENEMY				= 4,	// 敵に付与系スキル
        ACTION_FRIEND			= 5,    // 味方に正常行動操作系スキル（サブ・状態変化付与スキル持ち）
        ACTION_ENEMY			= 6,    // 敵に正常行動操作系スキル（サブ・状態変化付与スキル持ち）
        SUPPORT_ETC_F			= 7,	// 味方へのサポートスキル(上記以外)
        SUPPORT_ETC_E			= 8,	// 敵へのサポートスキル(上記以外)
        ATTACK                  = 9,    // 攻撃スキル
    }

    /// <summary>
    /// Indexed by eSKILL_AI values, so its ten entries must stay in the same order as the ten enum
    /// members, DEFAULT at 0 through ATTACK at 9.
    /// </summary>
    public static readonly string[] skillToAi = new string[]
    {
	    "BAI_NORMAL_ATTACK01",		// 普通攻撃
	    "BAI_SKILL_HEAL",			// 回復系スキル
	    "BAI_SKILL_RESURRECTION",	// 蘇生系スキル
	    "BAI_SKILL_PARAM_FRIEND",	// 味方に付与系スキル
	    "BAI_SKILL_PARAM_ENEMY",	// 敵に付与系スキル
	    "BAI_SKILL_ACTION_FRIEND",  // 味方に正常行動依存スキル
	    "BAI_SKILL_ACTION_ENEMY",   // 敵に正常行動依存スキル
	    "BAI_SKILL_SUPPORT_FRIEND", // 味方へのサポートスキル(上記以外)
	    "BAI_SKILL_SUPPORT_ENEMY",  // 敵へのサポートスキル(上記以外)
	    "BAI_SKILL_ATTACK",         // 攻撃スキル
    };

    /// <summary>
    /// Copies a MessagePack record and applies the derived rules also used by
    /// dbTriggerSkill.AddFromJson: critical times 100, motionKind minus one, normalAtk only for a
    /// value of 1 or the id "ac001", and isGuardSkill only for addInfo 1. Unlike the JSON path it
    /// supplies no defaults of its own, so maxLvCount and maxLvRecastTime are taken as given
    /// instead of falling back to count and recastTime.
    /// </summary>
    public void SetFromRaw(active_skill_mast_raw raw)
    {
        id = raw.id;
        skillOrb = (int)raw.skillOrb;
        skillCategory = (eSKILL_CATEGORY)(int)raw.skillCategory;
        addInfo = (int)raw.addInfo;
        skillRank = (int)raw.skillRank;
        equipmentCategory = (int)raw.equipmentCategory;
        count = (int)raw.count;
        maxLvCount = (int)raw.maxLvCount;
        fireEffectId = raw.fireEffectId;
        fireSeId = raw.fireSeId;
        effectId[0] = raw.effectId;
        effectId[1] = raw.effectId2;
        seId[0] = raw.seId;
        seId[1] = raw.seId2;
        damageSeId = raw.damageSeId;
        atkType = (eSKILL_ATK_TYPE)(int)raw.atkType;
        message[0] = raw.message;
        message[1] = raw.message2;
        actionGroup = (int)raw.actionGroup;
        actionId[0] = raw.actionId1;
        actionId[1] = raw.actionId2;
        critical = (int)raw.critical * 100;
        actionTime = raw.actionTime;
        recastTime = raw.recastTime;
        maxLvRecastTime = raw.maxLvRecastTime;
        expType = raw.expType;
        maxLv = (int)raw.maxLv;
        buildupExp = (int)raw.buildupExp;

        motionKind = (int)raw.motionKind - 1;
        if ((int)raw.normalAtk == 1)
        {
            normalAtk = true;
        }
        else
        {
            normalAtk = false;
        }
        if (id == "ac001")
        {
            normalAtk = true;
        }
        if (addInfo == 1)
        {
            isGuardSkill = true;
        }
        else
        {
            isGuardSkill = false;
        }
    }

    // =================================================================================
    // =================================================================================
    public int GetCountWithLevel(int lv)
    {
        // Passes the base count, the max-level count and maxLv to EarthUtil.CalcSkillLevelVal,
        // which produces the value for the given level.
        return EarthUtil.CalcSkillLevelVal(lv, count, maxLvCount, maxLv);
    }

    public float GetRecastTimeWithLevel(int lv)
    {
        // Same scaling as GetCountWithLevel, applied to recastTime and maxLvRecastTime.
        return EarthUtil.CalcSkillLevelVal(lv, recastTime, maxLvRecastTime, maxLv);
    }

    /// <summary>
    /// actionNo indexes actionId, so only 0 and 1 are valid; the action does the scaling with this
    /// skill's maxLv. The next four getters follow the same pattern.
    /// </summary>
    public float GetValueAddWithLevel(int actionNo, int lv)
    {
        entityTriggerSkillAction action = GetSkillAction(actionNo);
        return action.GetValueAddWithLevel(lv, maxLv);
    }

    public float GetValueRateWithLevel(int actionNo, int lv)
    {
        entityTriggerSkillAction action = GetSkillAction(actionNo);
        return action.GetValueRateWithLevel(lv, maxLv);
    }

    public float GetNormalValueAddWithLevel(int actionNo, int lv)
    {
        entityTriggerSkillAction action = GetSkillAction(actionNo);
        return action.GetNormalValueAddWithLevel(lv, maxLv);
    }

    public float GetNormalValueRateWithLevel(int actionNo, int lv)
    {
        entityTriggerSkillAction action = GetSkillAction(actionNo);
        return action.GetNormalValueRateWithLevel(lv, maxLv);
    }

    public float GetHitRateWithLevel(int actionNo, int lv)
    {
        entityTriggerSkillAction action = GetSkillAction(actionNo);
        return action.GetHitRateWithLevel(lv, maxLv);
    }

    /// <summary>
    /// Looks up actionId[n] in the dbTriggerSkillAction singleton on every call; nothing is cached
    /// on this entity.
    /// </summary>
    public entityTriggerSkillAction GetSkillAction(int n)
    {
        return SingletonMonoBehaviour<dbTriggerSkillAction>.instance.Get(actionId[n]);
    }

    /**
     *	@brief	スキル名のIDを取得
     *	@retval	スキル名IDを返す
     */
    public string GetSkillNameID()
    {
        return id;
    }

    /**
     *	@brief	ガードスキルかどうか
     *	@retval	ガードスキルかどうか
     */
    public bool IsGuardSkill()
    {
        return isGuardSkill;
    }

    public string GetSkillMessage(eSKILL_MESSAGE kind)
    {
        // The enum value is used directly as the array index, so only members with values 0 and 1
        // are valid.
        return message[(int)kind];
    }

    public string GetSkillStartMessage(string defMsg = "")
    {
        // メッセージタグが存在すれば、それを使用して通常メッセージは使わない
        if (!string.IsNullOrEmpty(message[(int)eSKILL_MESSAGE.START]))
        {
            return message[(int)eSKILL_MESSAGE.START];
        }
        // Without a custom start message, the key follows atkType; COVER reuses the SKILL key, and
        // NORMAL sets a key only when the id is registered in dbTriggerSkill and flagged
        // normalAtk. Any other case, including a NORMAL skill that is not default, returns the
        // caller's defMsg unchanged, which is "" when omitted.
        switch (atkType)
        {
            case eSKILL_ATK_TYPE.NORMAL:
                {
                    if (dbTriggerSkill.IsDefaultSkill(id))
                    {
                        defMsg = "RPT_BATTLE_NORMALATTACK";
                    }
                    break;
                }
            case eSKILL_ATK_TYPE.SKILL:
                {
                    defMsg = "RPT_BATTLE_SKILLATTACK";
                    break;
                }
            case eSKILL_ATK_TYPE.MAGIC:
                {
                    defMsg = "RPT_BATTLE_MAGICATTACK";
                    break;
                }
            case eSKILL_ATK_TYPE.BREATH:
                {
                    defMsg = "RPT_BATTLE_USEBREATH";
                    break;
                }
            case eSKILL_ATK_TYPE.DANCE:
                {
                    defMsg = "RPT_BATTLE_USEDANCE";
                    break;
                }
            case eSKILL_ATK_TYPE.ITEM:
                {
                    defMsg = "RPT_BATTLE_USEITEM";
                    break;
                }
            case eSKILL_ATK_TYPE.COVER:
                {
                    defMsg = "RPT_BATTLE_SKILLATTACK";
                    break;
                }
            default: break;
        }
        return defMsg;
    }

    /// <summary>
    /// True when either action slot reports IsRangeAll; both slots are resolved even when an action
    /// id is empty, and the same holds for each predicate down to IsResurrection.
    /// </summary>
    public bool IsAllRange()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsRangeAll())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tests the level-scaled count, unlike IsMultiHit, which tests the unscaled count field.
    /// </summary>
    public bool IsManyAttack(int level)
    {
        return (GetCountWithLevel(level) > 1);
    }

    public bool IsHealSkill()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsHeal())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsSupport()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsSupport())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsAttack()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsDamage())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Needs a support action aimed at friends that changes parameters, and guard skills never
    /// match; IsSupportEnemyAdd below has no guard exclusion.
    /// </summary>
    public bool IsSupportFriendAdd()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsSupport() && action.IsRangeFriend() && action.IsEffectiveParam() && !IsGuardSkill())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsSupportEnemyAdd()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsSupport() && action.IsRangeEnemy() && action.IsEffectiveParam())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Enemy-side counterpart of IsSupportActionFriend, without its guard-skill exclusion.
    /// </summary>
    public bool IsSupportActionEnemy()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsSupport() && action.IsRangeEnemy() && action.IsEffectiveAction())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsSupportActionFriend()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsSupport() && action.IsRangeFriend() && action.IsEffectiveAction() && !IsGuardSkill())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Matches friend-side support that is neither a parameter nor an action effect; resurrection
    /// and guard skills never match here, and IsResurrection is evaluated for the whole skill on
    /// each iteration, not per slot.
    /// </summary>
    public bool IsSupportEtcFriend()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsSupport() && action.IsRangeFriend() &&
                !action.IsEffectiveAction() && !action.IsEffectiveParam() && !IsResurrection() && !IsGuardSkill())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsSupportEtcEnemy()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.IsSupport() && action.IsRangeEnemy() &&
                !action.IsEffectiveAction() && !action.IsEffectiveParam() && !IsResurrection() && !IsGuardSkill())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any slot has Resurrect content, or is a support or supportItem action with status
    /// content whose status change is flagged DEATH and whose valueAdd is negative; a status id
    /// with no entry in dbStatusChange does not match.
    /// </summary>
    public bool IsResurrection()
    {
        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);
            if (action.content == eSKILL_CONTENT.Resurrect)
            {
                return true;
            }

            if ((action.skillKind == eSKILL_KIND.support || action.skillKind == eSKILL_KIND.supportItem) && action.content == eSKILL_CONTENT.status)
            {
                entityStatusChange ch = SingletonMonoBehaviour<dbStatusChange>.instance.Get(action.statusId);
                if (ch != null && ch.IsParam(eSTATUS_CHANGE_KIND.DEATH) && action.valueAdd < 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /**
     *	@brief	デフォルトスキルのIDが入ったスキル
     *	@retval	true:デフォルトスキル,false:固有スキル
     */
    public bool IsDefaultSkill()
    {
        return normalAtk;
    }

    /**
     *	@brief	デフォルトスキルのAI取得
     *	@return	AIのID名
     */
    public string GetDefaultSkillAI()
    {
        // The first check that passes decides the result, so the order sets priority: a skill with
        // one damage action and one heal action gets the ATTACK entry, and the enemy-side support
        // checks run before the friend-side ones.
        if (IsAttack())
            return skillToAi[(int)eSKILL_AI.ATTACK];

        if (IsSupportEnemyAdd())
            return skillToAi[(int)eSKILL_AI.PARAM_ENEMY];

        if (IsSupportActionEnemy())
            return skillToAi[(int)eSKILL_AI.ACTION_ENEMY];

        if (IsHealSkill())
            return skillToAi[(int)eSKILL_AI.HEAL];

        if (IsResurrection())
            return skillToAi[(int)eSKILL_AI.RESURRECTION];

        if (IsSupportFriendAdd())
            return skillToAi[(int)eSKILL_AI.PARAM_FRIEND];

        if (IsSupportActionFriend())
            return skillToAi[(int)eSKILL_AI.ACTION_FRIEND];

        if (IsSupportEtcFriend())
            return skillToAi[(int)eSKILL_AI.SUPPORT_ETC_F];

        if (IsSupportEtcEnemy())
            return skillToAi[(int)eSKILL_AI.SUPPORT_ETC_E];

        // ここまできたらすべてガードスキルとなる
        if (IsGuardSkill())
            return skillToAi[(int)eSKILL_AI.SUPPORT_ETC_F];

        // Reached only when no check matched and the skill is not a guard skill.
        return skillToAi[(int)eSKILL_AI.DEFAULT];
    }

    /// <summary>
    /// Writes named values for the given level into msgMng.instance, first for the whole skill and
    /// then per action under names suffixed 1 or 2; each number is rounded through
    /// EarthUtil.RoundToInt and formatted without decimals.
    /// </summary>
    public void SetMessageTag(int level)
    {
        msgMng.instance.InsertMsg("recastTime", EarthUtil.RoundToInt(GetRecastTimeWithLevel(level)).ToString("F0"));
        msgMng.instance.InsertMsg("count", GetCountWithLevel(level).ToString("F0"));
        msgMng.instance.InsertMsg("power", level.ToString());

        for (int i = 0; i < action_num; i++)
        {
            entityTriggerSkillAction action = GetSkillAction(i);

            string actionNo = (i + 1).ToString();
            msgMng.instance.InsertMsg("element" + actionNo, GAMEDEFINE.TOLERANCE_MSG_ID[(int)action.element]);
            // Rates are multiplied by 100, so a rate of 1.25 is inserted as 125.
            msgMng.instance.InsertMsg("rate" + actionNo, EarthUtil.RoundToInt(GetValueRateWithLevel(i, level) * 100f).ToString("F0"));
            if (i == 0)
            {
                // Distance of the rate from 100 percent: a rate of 1.25 gives |125 - 100| = 25 and
                // a rate of 0.8 gives |80 - 100| = 20. The first action writes it under both
                // "rateZero" and "rateZero1".
                msgMng.instance.InsertMsg("rateZero", EarthUtil.RoundToInt(Mathf.Abs(GetValueRateWithLevel(i, level) * 100f - 100f)).ToString("F0"));
                msgMng.instance.InsertMsg("rateZero1", EarthUtil.RoundToInt(Mathf.Abs(GetValueRateWithLevel(i, level) * 100f - 100f)).ToString("F0"));
            }
            else
            {
                msgMng.instance.InsertMsg("rateZero" + actionNo, EarthUtil.RoundToInt(Mathf.Abs(GetValueRateWithLevel(i, level) * 100f - 100f)).ToString("F0"));
            }
            msgMng.instance.InsertMsg("add" + actionNo, EarthUtil.RoundToInt(GetValueAddWithLevel(i, level)).ToString("F0"));

            msgMng.instance.InsertMsg("baseRate" + actionNo, EarthUtil.RoundToInt(GetNormalValueRateWithLevel(i, level) * 100f).ToString("F0"));
            msgMng.instance.InsertMsg("baseRateZero" + actionNo, EarthUtil.RoundToInt(Mathf.Abs(GetNormalValueRateWithLevel(i, level) * 100f - 100f)).ToString("F0"));
            msgMng.instance.InsertMsg("baseAdd" + actionNo, EarthUtil.RoundToInt(GetNormalValueAddWithLevel(i, level)).ToString("F0"));

            msgMng.instance.InsertMsg("pheno" + actionNo, GAMEDEFINE.PHENOTYPE_MSG_ID[(int)action.target]);
            msgMng.instance.InsertMsg("range" + actionNo, action.GetRangeName());
            msgMng.instance.InsertMsg("hitRate" + actionNo, EarthUtil.RoundToInt(GetHitRateWithLevel(i, level) * 100f).ToString("F0"));

            // Only critical actions report their level-scaled add as the crit rate; every other
            // action reports 0.
            if (action.content == eSKILL_CONTENT.critical)
            {
                msgMng.instance.InsertMsg("criRate" + actionNo, EarthUtil.RoundToInt(GetValueAddWithLevel(i, level)).ToString("F0"));
            }
            else
            {
                msgMng.instance.InsertMsg("criRate" + actionNo, 0);
            }

            msgMng.instance.InsertMsg("width" + actionNo, EarthUtil.RoundToInt(action.Widt).ToString("F0"));
            // Rounds Widt with Mathf.RoundToInt first, adds the level-scaled add, then rounds the
            // sum again.
            msgMng.instance.InsertMsg("addWidth" + actionNo, EarthUtil.RoundToInt(Mathf.RoundToInt(action.Widt) + GetValueAddWithLevel(i, level)).ToString("F0"));
        }
    }

    /**
     *	@brief	被弾エフェクト名を取得
     *	@actNum	スキルアクションナンバー
     */
    public string GetHitEffectName(int actNum = 0)
    {
        // Returns the effect id for the slot, which is null when the source had no value; actNum
        // must be 0 or 1.
        string skillEffectName = null;
        {
            skillEffectName = effectId[actNum];
        }
        return skillEffectName;
    }

    public string GetHitSe(int actNum = 0)
    {
        return seId[actNum];
    }

    /**
     *	@brief	発動待ちエフェクト取得
     */
    public string GetWaitEffectName()
    {
        // Only categories present in the dbTriggerSkill table yield a name, and any other category
        // returns an empty string even for a guard skill. A guard skill in a listed category, for
        // example ATK, gets the SUPPORT entry instead of its own.
        System.Collections.Generic.Dictionary<eSKILL_CATEGORY, SKILL_CATEGORY_DATA> allWaitEffectData = SingletonMonoBehaviour<dbTriggerSkill>.instance.dictSkillCategoryData;

        // スキルカテゴリに応じて発動待ちエフェクトを取得
        if (allWaitEffectData.ContainsKey(skillCategory))
        {
            if (this.IsGuardSkill())
                return allWaitEffectData[eSKILL_CATEGORY.SUPPORT].waitEffectName;

            return allWaitEffectData[skillCategory].waitEffectName;
        }

        return string.Empty;
    }

    /**
     *	@brief	発動完了待ちエフェクト取得
     */
    public string GetWaitEndEffectName()
    {
        // Same lookup as GetWaitEffectName, reading the wait-end name.
        System.Collections.Generic.Dictionary<eSKILL_CATEGORY, SKILL_CATEGORY_DATA> allWaitEffectData = SingletonMonoBehaviour<dbTriggerSkill>.instance.dictSkillCategoryData;

        // スキルカテゴリに応じて発動完了待ちエフェクトを取得
        if (allWaitEffectData.ContainsKey(skillCategory))
        {
            if (this.IsGuardSkill())
                return allWaitEffectData[eSKILL_CATEGORY.SUPPORT].waitEndEffectName;

            return allWaitEffectData[skillCategory].waitEndEffectName;
        }

        return string.Empty;
    }
    /// <summary>
    /// Unlike the predicates above, skips slots whose id is empty or "SA0000" before resolving
    /// them; true when a used slot has a friend, randFriend, allFriend or afterAllFriend range.
    /// </summary>
    public bool IsTargetMember()
    {
        for (int i = 0; i < action_num; i++)
        {
            if (!string.IsNullOrEmpty(actionId[i]) && actionId[i] != "SA0000")
            {
                if (GetSkillAction(i).range == eSKILL_RANGE.friend
                || GetSkillAction(i).range == eSKILL_RANGE.randFriend
                || GetSkillAction(i).range == eSKILL_RANGE.allFriend
                || GetSkillAction(i).range == eSKILL_RANGE.afterAllFriend)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Narrower than IsTargetMember: only the single friend range counts.
    /// </summary>
    public bool IsSelectMember()
    {
        for (int i = 0; i < action_num; i++)
        {
            if (!string.IsNullOrEmpty(actionId[i]) && actionId[i] != "SA0000")
            {
                if (GetSkillAction(i).range == eSKILL_RANGE.friend)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The all range also counts as targeting enemies here.
    /// </summary>
    public bool IsTargetEnemy()
    {
        for (int i = 0; i < action_num; i++)
        {
            if (!string.IsNullOrEmpty(actionId[i]) && actionId[i] != "SA0000")
            {
                entityTriggerSkillAction action = GetSkillAction(i);
                if (action.range == eSKILL_RANGE.all
                || action.range == eSKILL_RANGE.allEnemy
                || action.range == eSKILL_RANGE.enemy
                || action.range == eSKILL_RANGE.randEnemy)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same resurrect-or-negative-DEATH-status rule as IsResurrection, but for any action
    /// kind with a status id, and only in used slots.
    /// </summary>
    public bool IsTargetDead()
    {
        for (int i = 0; i < action_num; i++)
        {
            if (!string.IsNullOrEmpty(actionId[i]) && actionId[i] != "SA0000")
            {
                entityTriggerSkillAction action = GetSkillAction(i);
                if (action.content == eSKILL_CONTENT.Resurrect || !string.IsNullOrEmpty(action.statusId))
                {
                    if (action.content == eSKILL_CONTENT.Resurrect)
                    {
                        return true;
                    }

                    entityStatusChange deathStatus = SingletonMonoBehaviour<dbStatusChange>.instance.Get(action.statusId);
                    if (deathStatus.IsParam(eSTATUS_CHANGE_KIND.DEATH) && action.valueAdd < 0)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the raw count field, not the level-scaled value.
    /// </summary>
    public bool IsMultiHit()
    {
        return count > 1;
    }

    public bool CanCover()
    {
        return skillCategory == eSKILL_CATEGORY.SHOT || skillCategory == eSKILL_CATEGORY.BUILD || skillCategory == eSKILL_CATEGORY.ATK;
    }

    /// <summary>
    /// BUILD skills pass CanCover but not CanParry.
    /// </summary>
    public bool CanParry()
    {
        return skillCategory == eSKILL_CATEGORY.SHOT || skillCategory == eSKILL_CATEGORY.ATK;
    }
}
