/*
 * Chooses a battle unit's next action by walking an ordered list of AI rule rows loaded from
 * dbBattleAI, in normal or interrupt form, and writing the chosen skill or item id and target into
 * an IOData. For each row, CheckProb rolls the row's probability and builds a fresh target list
 * with GetAITargetList. It then runs the condition delegate at index plan in checkAIConditional
 * and, if that passes, the action delegate at index doAction in aiActionSelector. Both delegate
 * tables are static and are rebuilt by Init on every construction, so they are bound to the most
 * recently constructed instance; ResetableUtil nulls them when a scene ends. Numeric work counters
 * live in the battle's aiKeyCount dictionary, so the Work conditions and the work actions share
 * them across all instances for the whole battle. CalcAI and CalcInterruptAI are the entry points
 * and stop after more than 100 failed row attempts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class svBattleAI
{
	/// <summary>
	/// Scene-lifecycle hook: starting a scene does nothing, and ending one drops both delegate
	/// tables so they are not kept past the scene.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public ResetableUtil() { }

		public override void OnStartScene_Impl()
		{
		}
		public override void OnEndScene_Impl()
		{
			svBattleAI.checkAIConditional = null;
			svBattleAI.aiActionSelector = null;
		}
	}

	private const string AllRangeID = "AllRange";

	/// <summary>
	/// Instance-owned IOData; the Calc methods and delegates work only on the IOData passed to them
	/// as an argument, which a caller may or may not point at this field.
	/// </summary>
	public svBattleAI.IOData ioData = new svBattleAI.IOData();

	/// <summary>
	/// Condition table indexed by (int)eBAI_PLAN, with 37 slots, each of 0 through 36 filled by
	/// InitPlanFunc; plan values must stay below 37 to index it.
	/// </summary>
	private static svBattleAI.CheckAIConditional[] checkAIConditional = null;

	/// <summary>
	/// Action table indexed by (int)doAction, with 32 slots; slots 1 and 24 are left null, so
	/// selectAIAction returns false for those doAction values.
	/// </summary>
	private static svBattleAI.AIActionSelector[] aiActionSelector;

    public svBattleAI()
    {
        Init();
    }

    /// <summary>
    /// Clearing both tables first defeats the null guards in InitPlanFunc and InitActionFunc, so
    /// every new instance rebuilds them and becomes the object the delegates are bound to.
    /// </summary>
    public void Init()
    {
	    checkAIConditional = null;
	    aiActionSelector = null;

        InitPlanFunc();
		InitActionFunc();
    }

    public void Destroy()
    {
    }

    /// <summary>
    /// The counters belong to svBattleMng's current battle, so values set by one rule persist
    /// across turns and are seen by every svBattleAI instance in that battle.
    /// </summary>
    private Dictionary<string, int> GetAiKeyCount()
	{
		return SingletonMonoBehaviour<svBattleMng>.instance.battle.aiKeyCount;
	}

	/// <summary>
	/// A null or empty key reads as 0 without touching the dictionary, while an unknown key is
	/// inserted with 0, so a read never throws KeyNotFoundException.
	/// </summary>
	private int GetAiValue(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return 0;
		}

		if (!GetAiKeyCount().ContainsKey(key))
		{
			GetAiKeyCount().Add(key, 0);
		}

		return GetAiKeyCount()[key];
	}

	/// <summary>
	/// Inserts or overwrites the value. Unlike GetAiValue there is no empty-key guard, and
	/// Dictionary rejects a null key.
	/// </summary>
	private void SetAiValue(string key, int value)
	{
		if (!GetAiKeyCount().ContainsKey(key))
		{
			GetAiKeyCount().Add(key, value);
		}
		else
		{
			GetAiKeyCount()[key] = value;
		}
	}

	/// <summary>
	/// The null guard makes this build once per clear; the slot order below is irrelevant because
	/// each index is assigned directly.
	/// </summary>
	private void InitPlanFunc()
	{
		if (checkAIConditional != null)
		{
			return;
		}
		checkAIConditional = new svBattleAI.CheckAIConditional[37];
		checkAIConditional[0] = new svBattleAI.CheckAIConditional(PlanNone);
		checkAIConditional[1] = new svBattleAI.CheckAIConditional(PlanHpMax);
		checkAIConditional[2] = new svBattleAI.CheckAIConditional(PlanHpMin);
		checkAIConditional[15] = new svBattleAI.CheckAIConditional(PlanDefMax);
		checkAIConditional[16] = new svBattleAI.CheckAIConditional(PlanDefMin);
		checkAIConditional[17] = new svBattleAI.CheckAIConditional(PlanDieLXatk);
		checkAIConditional[5] = new svBattleAI.CheckAIConditional(PlanHpGX);
		checkAIConditional[3] = new svBattleAI.CheckAIConditional(PlanHpGXp);
		checkAIConditional[6] = new svBattleAI.CheckAIConditional(PlanHpLX);
		checkAIConditional[4] = new svBattleAI.CheckAIConditional(PlanHpLXp);
		checkAIConditional[11] = new svBattleAI.CheckAIConditional(PlanMpGX);
		checkAIConditional[9] = new svBattleAI.CheckAIConditional(PlanMpGXp);
		checkAIConditional[12] = new svBattleAI.CheckAIConditional(PlanMpLX);
		checkAIConditional[10] = new svBattleAI.CheckAIConditional(PlanMpLXp);
		checkAIConditional[7] = new svBattleAI.CheckAIConditional(PlanMpMax);
		checkAIConditional[8] = new svBattleAI.CheckAIConditional(PlanMpMin);
		checkAIConditional[13] = new svBattleAI.CheckAIConditional(PlanUnitGX);
		checkAIConditional[14] = new svBattleAI.CheckAIConditional(PlanUnitLX);
		checkAIConditional[18] = new svBattleAI.CheckAIConditional(PlanRandFE);
		checkAIConditional[19] = new svBattleAI.CheckAIConditional(PlanDead);
		checkAIConditional[20] = new svBattleAI.CheckAIConditional(PlanMuchSupport);
		checkAIConditional[21] = new svBattleAI.CheckAIConditional(PlanAtkMax);
		checkAIConditional[22] = new svBattleAI.CheckAIConditional(PlanAtkMin);
		checkAIConditional[23] = new svBattleAI.CheckAIConditional(PlanMuchSupportGroup);
		checkAIConditional[24] = new svBattleAI.CheckAIConditional(PlanUseSpecialSkill);
		checkAIConditional[25] = new svBattleAI.CheckAIConditional(PlanBeforeSkill);
		checkAIConditional[26] = new svBattleAI.CheckAIConditional(PlanReceiveSkill);
		checkAIConditional[27] = new svBattleAI.CheckAIConditional(PlanNotMuchSupport);
		checkAIConditional[28] = new svBattleAI.CheckAIConditional(PlanMuchSupportParam);
		checkAIConditional[29] = new svBattleAI.CheckAIConditional(PlanNotMuchSupportParam);
		checkAIConditional[30] = new svBattleAI.CheckAIConditional(PlanBeforeSkillTarget);
		checkAIConditional[31] = new svBattleAI.CheckAIConditional(PlanWorkGX);
		checkAIConditional[32] = new svBattleAI.CheckAIConditional(PlanWorkLX);
		checkAIConditional[33] = new svBattleAI.CheckAIConditional(PlanWorkEQX);
		checkAIConditional[34] = new svBattleAI.CheckAIConditional(PlanWorkNEQX);
		checkAIConditional[35] = new svBattleAI.CheckAIConditional(PlanChargeAllRangeSkill);
		checkAIConditional[36] = new svBattleAI.CheckAIConditional(PlanNonUseSpSkill);
	}

	/// <summary>
	/// Picks a uniformly random target through svBattleMng.Rand; this is the only plan that guards
	/// against an empty list itself, the others rely on CheckProb rejecting empty lists first.
	/// </summary>
	private bool PlanNone(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		if (targetList == null || targetList.Count <= 0)
		{
			return false;
		}
		int index = svBattleMng.Rand(0, targetList.Count - 1);
		ioData.target = targetList[index];
		return true;
	}

	/// <summary>
	/// Sorting in place only reorders the fresh list built by GetAITargetList, never teams or
	/// enemys. List.Sort is unstable, so among equal values which target comes first is not fixed.
	/// </summary>
	private bool PlanParamMin(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData, eWORK_PARAM eParam)
	{
		targetList.Sort((workObject x, workObject y) => x.GetParam(eParam).CompareTo(y.GetParam(eParam)));
		ioData.target = targetList[0];
		return true;
	}

	private bool PlanParamMax(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData, eWORK_PARAM eParam)
	{
		targetList.Sort((workObject x, workObject y) => y.GetParam(eParam).CompareTo(x.GetParam(eParam)));
		ioData.target = targetList[0];
		return true;
	}

	/// <summary>
	/// Takes the target with the lowest value and succeeds only if that value is strictly below
	/// planX. For example, HP values 30 and 80 with planX 50 select the unit at 30, and planX 30
	/// selects nothing.
	/// </summary>
	private bool PlanParamLX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData, eWORK_PARAM eParam)
	{
		targetList.Sort((workObject x, workObject y) => x.GetParam(eParam).CompareTo(y.GetParam(eParam)));
		if (targetList[0].GetParam(eParam) < aiType.planX)
		{
			ioData.target = targetList[0];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Percentage form of the lowest-value test, computed by multiplying by 100 before dividing by
	/// maxhp. For example, a value of 45 against maxhp 200 gives 4500 / 200 = 22, which passes for
	/// planX 25.
	/// </summary>
	private bool PlanParamLXp(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData, eWORK_PARAM eParam)
	{
		targetList.Sort((workObject x, workObject y) => x.GetParam(eParam).CompareTo(y.GetParam(eParam)));
		if (targetList[0].GetParam(eParam) * 100 / targetList[0].maxhp < aiType.planX)
		{
			ioData.target = targetList[0];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes the target with the highest value and succeeds only when it is strictly above planX,
	/// so a value equal to planX fails.
	/// </summary>
	private bool PlanParamGX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData, eWORK_PARAM eParam)
	{
		targetList.Sort((workObject x, workObject y) => y.GetParam(eParam).CompareTo(x.GetParam(eParam)));
		if (targetList[0].GetParam(eParam) > aiType.planX)
		{
			ioData.target = targetList[0];
			return true;
		}
		return false;
	}

	/// <summary>
	/// For example, a value of 180 against maxhp 200 gives 90, which passes for planX 75 but not
	/// for planX 90.
	/// </summary>
	private bool PlanParamGXp(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData, eWORK_PARAM eParam)
	{
		targetList.Sort((workObject x, workObject y) => y.GetParam(eParam).CompareTo(x.GetParam(eParam)));
		if (targetList[0].GetParam(eParam) * 100 / targetList[0].maxhp > aiType.planX)
		{
			ioData.target = targetList[0];
			return true;
		}
		return false;
	}

	private bool PlanHpMin(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamMin(aiType, own, targetList, ioData, eWORK_PARAM.HP);
	}

	private bool PlanHpMax(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamMax(aiType, own, targetList, ioData, eWORK_PARAM.HP);
	}

	/// <summary>
	/// The def and atk variants below read the fields directly instead of GetParam and always
	/// succeed, since CheckProb guarantees at least one target.
	/// </summary>
	private bool PlanDefMax(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		targetList.Sort((workObject x, workObject y) => y.def.CompareTo(x.def));
		ioData.target = targetList[0];
		return true;
	}

	private bool PlanDefMin(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		targetList.Sort((workObject x, workObject y) => x.def.CompareTo(y.def));
		ioData.target = targetList[0];
		return true;
	}

	private bool PlanAtkMax(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		targetList.Sort((workObject x, workObject y) => y.atk.CompareTo(x.atk));
		ioData.target = targetList[0];
		return true;
	}

	private bool PlanAtkMin(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		targetList.Sort((workObject x, workObject y) => x.atk.CompareTo(y.atk));
		ioData.target = targetList[0];
		return true;
	}

	private bool PlanMpMax(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamMax(aiType, own, targetList, ioData, eWORK_PARAM.MP);
	}

	private bool PlanMpMin(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamMin(aiType, own, targetList, ioData, eWORK_PARAM.MP);
	}

	private bool PlanHpGX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamGX(aiType, own, targetList, ioData, eWORK_PARAM.HP);
	}

	private bool PlanHpGXp(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamGXp(aiType, own, targetList, ioData, eWORK_PARAM.HP);
	}

	private bool PlanHpLX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamLX(aiType, own, targetList, ioData, eWORK_PARAM.HP);
	}

	private bool PlanHpLXp(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamLXp(aiType, own, targetList, ioData, eWORK_PARAM.HP);
	}

	private bool PlanMpGX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamGX(aiType, own, targetList, ioData, eWORK_PARAM.MP);
	}

	private bool PlanMpGXp(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamGXp(aiType, own, targetList, ioData, eWORK_PARAM.MP);
	}

	private bool PlanMpLX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamLX(aiType, own, targetList, ioData, eWORK_PARAM.MP);
	}

	private bool PlanMpLXp(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.PlanParamLXp(aiType, own, targetList, ioData, eWORK_PARAM.MP);
	}

	/// <summary>
	/// Counts targets rather than reading a parameter; after CheckProb's filtering, planX 3 with
	/// three targetable enemies passes. The target is simply the first in list order.
	/// </summary>
	private bool PlanUnitGX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		if (targetList.Count >= aiType.planX)
		{
			ioData.target = targetList[0];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Inclusive bound: two targets with planX 2 pass.
	/// </summary>
	private bool PlanUnitLX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		if (targetList.Count <= aiType.planX)
		{
			ioData.target = targetList[0];
			return true;
		}
		return false;
	}

	private bool PlanRandFE(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return false;
	}

	/// <summary>
	/// Random pick with no empty-list guard, relying on CheckProb's count check before the call.
	/// </summary>
	private bool PlanDead(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		int index = svBattleMng.Rand(0, targetList.Count - 1);
		ioData.target = targetList[index];
		return true;
	}

	/// <summary>
	/// Walks targets from lowest HP up and takes the first whose hp is below the estimate (own.atk
	/// / 2 - def / 4) * planX. For example, atk 100, def 40 and planX 2 give (50 - 10) * 2 = 80, so
	/// a unit with hp 70 is chosen.
	/// </summary>
	private bool PlanDieLXatk(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		targetList.Sort((workObject x, workObject y) => x.GetParam(eWORK_PARAM.HP).CompareTo(y.GetParam(eWORK_PARAM.HP)));
		for (int i = 0; i < targetList.Count; i++)
		{
			if (targetList[i].hp < (own.atk / 2 - targetList[i].def / 4) * aiType.planX)
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Takes the first target, in team-then-enemy list order, for which IsStatus(planId, planX ==
	/// 1) holds.
	/// </summary>
	private bool PlanMuchSupport(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		for (int i = 0; i < targetList.Count; i++)
		{
			if (targetList[i].statusMng.IsStatus(aiType.planId, (aiType.planX == 1) ? true : false))
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// planX is cast directly to eStatusChangeGroup, so table data must store valid enum values
	/// there.
	/// </summary>
	private bool PlanMuchSupportGroup(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		for (int i = 0; i < targetList.Count; i++)
		{
			if (targetList[i].statusMng.IsStatusGroup((eStatusChangeGroup)aiType.planX))
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The walk stops with false at the first non-enemy, so only enemies met before any friend are
	/// checked. useSkills is indexed by battle_index - 4, so an enemy with battle_index 5 reads
	/// slot 1, and useSkills must have a slot for every enemy index reached.
	/// </summary>
	private bool PlanUseSpecialSkill(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		if (ioData.useSkills == null)
		{
			return false;
		}
		for (int i = 0; i < targetList.Count; i++)
		{
			if (!targetList[i].isEnemy)
			{
				return false;
			}
			int useSkillIndex = (int)(targetList[i].battle_index - 4);
			string useSkillId = ioData.useSkills[useSkillIndex];
			if (!string.IsNullOrEmpty(useSkillId) && useSkillId == aiType.planId)
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The planId "AllRange" switches from an exact useSkillId match to asking dbTriggerSkill
	/// whether each target's useSkillId is an all-range skill; ids the database does not know are
	/// skipped.
	/// </summary>
	private bool PlanBeforeSkill(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		if (aiType.planId != "AllRange")
		{
			for (int i = 0; i < targetList.Count; i++)
			{
				if (targetList[i].useSkillId == aiType.planId)
				{
					ioData.target = targetList[i];
					return true;
				}
			}
		}
		else
		{
			for (int j = 0; j < targetList.Count; j++)
			{
				entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(targetList[j].useSkillId);
				if (skill != null && skill.IsAllRange())
				{
					ioData.target = targetList[j];
					return true;
				}
			}
		}
		return false;
	}

	private bool PlanReceiveSkill(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		for (int i = 0; i < targetList.Count; i++)
		{
			if (targetList[i].receiveSkillId == aiType.planId)
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Inverse of PlanMuchSupport: takes the first target for which IsStatus(planId, planX == 1) is
	/// false.
	/// </summary>
	private bool PlanNotMuchSupport(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		for (int i = 0; i < targetList.Count; i++)
		{
			if (!targetList[i].statusMng.IsStatus(aiType.planId, (aiType.planX == 1) ? true : false))
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// planId must hold integer text here, since int.Parse throws FormatException otherwise.
	/// </summary>
	private bool PlanMuchSupportParam(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		int type = int.Parse(aiType.planId);
		for (int i = 0; i < targetList.Count; i++)
		{
			if (targetList[i].statusMng.IsStatusParam(type, (aiType.planX == 1) ? true : false))
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	private bool PlanNotMuchSupportParam(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		int type = int.Parse(aiType.planId);
		for (int i = 0; i < targetList.Count; i++)
		{
			if (!targetList[i].statusMng.IsStatusParam(type, (aiType.planX == 1) ? true : false))
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Selects the target whose battle_index equals own.afterSkillTarget; the count is read once,
	/// which is fine because the list is not changed inside the loop.
	/// </summary>
	private bool PlanBeforeSkillTarget(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		int count = targetList.Count;
		for (int i = 0; i < count; i++)
		{
			if (targetList[i].battle_index == own.afterSkillTarget)
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The four Work conditions compare the shared counter named by planId with planX and never set
	/// ioData.target, so the action runs with whatever target ioData already held. For example, a
	/// counter at 3 with planX 2 passes GX and NEQX and fails LX and EQX.
	/// </summary>
	private bool PlanWorkGX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.GetAiValue(aiType.planId) > aiType.planX;
	}

	private bool PlanWorkLX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.GetAiValue(aiType.planId) < aiType.planX;
	}

	private bool PlanWorkEQX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.GetAiValue(aiType.planId) == aiType.planX;
	}

	private bool PlanWorkNEQX(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return this.GetAiValue(aiType.planId) != aiType.planX;
	}

	private bool PlanChargeAllRangeSkill(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		int count = targetList.Count;
		for (int i = 0; i < count; i++)
		{
			if (targetList[i].ChargeAllRangeSkill())
			{
				ioData.target = targetList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Succeeds purely on own.firstSpSkill, ignoring targets and leaving ioData.target unchanged.
	/// </summary>
	private bool PlanNonUseSpSkill(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData)
	{
		return own.firstSpSkill;
	}
	
	/// <summary>
	/// Same build-once guard as InitPlanFunc; the delegates capture this instance.
	/// </summary>
	private void InitActionFunc()
	{
		if (svBattleAI.aiActionSelector != null)
		{
			return;
		}
		svBattleAI.aiActionSelector = new svBattleAI.AIActionSelector[32];
		svBattleAI.aiActionSelector[0] = new svBattleAI.AIActionSelector(this.doActionNone);
		svBattleAI.aiActionSelector[2] = new svBattleAI.AIActionSelector(this.doActionAtk);
		svBattleAI.aiActionSelector[3] = new svBattleAI.AIActionSelector(this.doActionSkill);
		svBattleAI.aiActionSelector[5] = new svBattleAI.AIActionSelector(this.doActionHpRecoverSkillMin);
		svBattleAI.aiActionSelector[4] = new svBattleAI.AIActionSelector(this.doActionHpRecoverSkillMax);
		svBattleAI.aiActionSelector[9] = new svBattleAI.AIActionSelector(this.doActionMpRecoverItemMin);
		svBattleAI.aiActionSelector[8] = new svBattleAI.AIActionSelector(this.doActionMpRecoverItemMax);
		svBattleAI.aiActionSelector[7] = new svBattleAI.AIActionSelector(this.doActionHpRecoverItemMin);
		svBattleAI.aiActionSelector[6] = new svBattleAI.AIActionSelector(this.doActionHpRecoverItemMax);
		svBattleAI.aiActionSelector[10] = new svBattleAI.AIActionSelector(this.doAttackSkill);
		svBattleAI.aiActionSelector[11] = new svBattleAI.AIActionSelector(this.doHealSkill);
		svBattleAI.aiActionSelector[12] = new svBattleAI.AIActionSelector(this.doResurrectionSkill);
		svBattleAI.aiActionSelector[13] = new svBattleAI.AIActionSelector(this.doParamFriendSkill);
		svBattleAI.aiActionSelector[14] = new svBattleAI.AIActionSelector(this.doParamEnemySkill);
		svBattleAI.aiActionSelector[15] = new svBattleAI.AIActionSelector(this.doActionFriendSkill);
		svBattleAI.aiActionSelector[16] = new svBattleAI.AIActionSelector(this.doActionEnemySkill);
		svBattleAI.aiActionSelector[17] = new svBattleAI.AIActionSelector(this.doGuardSkill);
		svBattleAI.aiActionSelector[18] = new svBattleAI.AIActionSelector(this.doEtcFriendSkill);
		svBattleAI.aiActionSelector[19] = new svBattleAI.AIActionSelector(this.doEtcEnemySkill);
		svBattleAI.aiActionSelector[20] = new svBattleAI.AIActionSelector(this.doSetTarget);
		svBattleAI.aiActionSelector[21] = new svBattleAI.AIActionSelector(this.doForceUseSkill);
		svBattleAI.aiActionSelector[22] = new svBattleAI.AIActionSelector(this.doAttackSkillRandom);
		svBattleAI.aiActionSelector[23] = new svBattleAI.AIActionSelector(this.doNonUseSpecialSkill);
		svBattleAI.aiActionSelector[25] = new svBattleAI.AIActionSelector(this.doWorkAdd);
		svBattleAI.aiActionSelector[26] = new svBattleAI.AIActionSelector(this.doWorkSet);
		svBattleAI.aiActionSelector[27] = new svBattleAI.AIActionSelector(this.doRecastSet);
		svBattleAI.aiActionSelector[28] = new svBattleAI.AIActionSelector(this.doIntervalSet);
		svBattleAI.aiActionSelector[29] = new svBattleAI.AIActionSelector(this.doSpSkillUse);
		svBattleAI.aiActionSelector[30] = new svBattleAI.AIActionSelector(this.doWaitOtherInterval);
		svBattleAI.aiActionSelector[31] = new svBattleAI.AIActionSelector(this.doSpSkillNonAction);
	}

	/// <summary>
	/// Emits the fixed skill id "ac900", the same id CalcAI falls back to when no rule fires.
	/// </summary>
	private bool doActionNone(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.action = eBAI_ACTION.SKILL;
		ioData.id = "ac900";
		return true;
	}

	private bool doActionAtk(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.action = eBAI_ACTION.SKILL;
		ioData.id = own.defaultAtkSkill;
		return true;
	}

	/// <summary>
	/// ioData.action is set to SKILL even on failure. Success requires the unit to own doSkill,
	/// unlike doForceUseSkill, which only checks that the skill exists.
	/// </summary>
	private bool doActionSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.action = eBAI_ACTION.SKILL;
		if (own.ownSkillId.Contains(aiType.doSkill))
		{
			ioData.id = aiType.doSkill;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scans both action slots (0 and 1) of every owned skill and keeps the heal with the smallest
	/// valueRate. Because the bound starts at 1000, a rate of 1000 or more is never chosen, and the
	/// strict comparison keeps the first of equal rates. For example, rates 1.5 then 1.2 end on the
	/// 1.2 skill.
	/// </summary>
	private bool doActionHpRecoverSkillMin(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		float minRate = 1000f;
		bool result = false;
		for (int i = 0; i < own.ownSkillId.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(own.ownSkillId[i]);
			for (int j = 0; j < 2; j++)
			{
				entityTriggerSkillAction skillAction = skill.GetSkillAction(j);
				if (skillAction.skillKind == eSKILL_KIND.heal && minRate > skillAction.valueRate)
				{
					minRate = skillAction.valueRate;
					ioData.action = eBAI_ACTION.SKILL;
					ioData.id = skill.id;
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Mirror of the minimum search; the bound starts at 0, so only a heal with a positive
	/// valueRate can be chosen.
	/// </summary>
	private bool doActionHpRecoverSkillMax(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		float maxRate = 0f;
		bool result = false;
		for (int i = 0; i < own.ownSkillId.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(own.ownSkillId[i]);
			for (int j = 0; j < 2; j++)
			{
				entityTriggerSkillAction skillAction = skill.GetSkillAction(j);
				if (skillAction.skillKind == eSKILL_KIND.heal && maxRate < skillAction.valueRate)
				{
					maxRate = skillAction.valueRate;
					ioData.action = eBAI_ACTION.SKILL;
					ioData.id = skill.id;
					result = true;
				}
			}
		}
		return result;
	}

	private bool doActionHpRecoverItem(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		bool result = false;
		ioData.action = eBAI_ACTION.ITEM;
		if (ioData.baggageItems != null)
		{
			bool searching = true;
			foreach (infoItem current in ioData.baggageItems)
			{
				switch (current.mItem.id)
				{
				case "ITMT0011":
				case "ITMT0012":
				case "ITMT0013":
					ioData.id = current.mItem.id;
					searching = false;
					result = true;
					break;
				}
				if (!searching)
				{
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Looks among the unit's own skills, not ioData.baggageItems, for healItem actions with HP
	/// content, and rates each by target.maxhp * (valueRate - 1) + valueAdd. For example, maxhp
	/// 500, rate 1.1 and add 20 give 70. It keeps the smallest amount under 1000, so it reads
	/// target, which must be non-null.
	/// </summary>
	private bool doActionHpRecoverItemMin(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		float minAmount = 1000f;
		bool result = false;
		for (int i = 0; i < own.ownSkillId.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(own.ownSkillId[i]);
			for (int j = 0; j < 2; j++)
			{
				entityTriggerSkillAction skillAction = skill.GetSkillAction(j);
				float amount = (float)target.maxhp * (skillAction.valueRate - 1f) + skillAction.valueAdd;
				if (skillAction.skillKind == eSKILL_KIND.healItem && skillAction.content == eSKILL_CONTENT.hp && minAmount > amount)
				{
					minAmount = amount;
					ioData.action = eBAI_ACTION.ITEM;
					ioData.id = skill.id;
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Same rating as the minimum version, keeping the largest positive amount.
	/// </summary>
	private bool doActionHpRecoverItemMax(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		float maxAmount = 0f;
		bool result = false;
		for (int i = 0; i < own.ownSkillId.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(own.ownSkillId[i]);
			for (int j = 0; j < 2; j++)
			{
				entityTriggerSkillAction skillAction = skill.GetSkillAction(j);
				float amount = (float)target.maxhp * (skillAction.valueRate - 1f) + skillAction.valueAdd;
				if (skillAction.skillKind == eSKILL_KIND.healItem && skillAction.content == eSKILL_CONTENT.hp && maxAmount < amount)
				{
					maxAmount = amount;
					ioData.action = eBAI_ACTION.ITEM;
					ioData.id = skill.id;
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// MP counterparts of the two HP searches above, rating by target.maxmp and requiring content
	/// mp.
	/// </summary>
	private bool doActionMpRecoverItemMin(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		float minAmount = 1000f;
		bool result = false;
		for (int i = 0; i < own.ownSkillId.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(own.ownSkillId[i]);
			for (int j = 0; j < 2; j++)
			{
				entityTriggerSkillAction skillAction = skill.GetSkillAction(j);
				float amount = (float)target.maxmp * (skillAction.valueRate - 1f) + skillAction.valueAdd;
				if (skillAction.skillKind == eSKILL_KIND.healItem && skillAction.content == eSKILL_CONTENT.mp && minAmount > amount)
				{
					minAmount = amount;
					ioData.action = eBAI_ACTION.ITEM;
					ioData.id = skill.id;
					result = true;
				}
			}
		}
		return result;
	}

	private bool doActionMpRecoverItemMax(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		float maxAmount = 0f;
		bool result = false;
		for (int i = 0; i < own.ownSkillId.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(own.ownSkillId[i]);
			for (int j = 0; j < 2; j++)
			{
				entityTriggerSkillAction skillAction = skill.GetSkillAction(j);
				float amount = (float)target.maxmp * (skillAction.valueRate - 1f) + skillAction.valueAdd;
				if (skillAction.skillKind == eSKILL_KIND.healItem && skillAction.content == eSKILL_CONTENT.mp && maxAmount < amount)
				{
					maxAmount = amount;
					ioData.action = eBAI_ACTION.ITEM;
					ioData.id = skill.id;
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The first qualifying id in ioData.skills wins, so the order of that list sets the priority.
	/// Default attack skills are excluded, and a null skill list fails.
	/// </summary>
	private bool doAttackSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsAttack() && !dbTriggerSkill.IsDefaultSkill(skill.id))
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// This and the category searches below share one pattern: the first id in ioData.skills whose
	/// database entry passes the named category test becomes a SKILL action; with no match, ioData
	/// stays unchanged.
	/// </summary>
	private bool doHealSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsHealSkill())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsResurrection.
	/// </summary>
	private bool doResurrectionSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsResurrection())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsSupportFriendAdd.
	/// </summary>
	private bool doParamFriendSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsSupportFriendAdd())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsSupportEnemyAdd.
	/// </summary>
	private bool doParamEnemySkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsSupportEnemyAdd())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsSupportActionFriend.
	/// </summary>
	private bool doActionFriendSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsSupportActionFriend())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsSupportActionEnemy.
	/// </summary>
	private bool doActionEnemySkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsSupportActionEnemy())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsGuardSkill.
	/// </summary>
	private bool doGuardSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsGuardSkill())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsSupportEtcFriend.
	/// </summary>
	private bool doEtcFriendSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsSupportEtcFriend())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Category test: IsSupportEtcEnemy.
	/// </summary>
	private bool doEtcEnemySkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsSupportEtcEnemy())
			{
				ioData.action = eBAI_ACTION.SKILL;
				ioData.id = skill.id;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Succeeds without touching ioData, so the result keeps the target chosen by the plan together
	/// with whatever action and id ioData already held.
	/// </summary>
	private bool doSetTarget(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		return true;
	}

	/// <summary>
	/// Only checks that doSkill exists in dbTriggerSkill, so it can emit a skill the unit does not
	/// own.
	/// </summary>
	private bool doForceUseSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.action = eBAI_ACTION.SKILL;
		if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(aiType.doSkill))
		{
			ioData.id = aiType.doSkill;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Collects every non-default attack skill and picks one at random, so unlike doAttackSkill the
	/// list order does not give priority.
	/// </summary>
	private bool doAttackSkillRandom(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		List<string> list = new List<string>();
		if (ioData.skills == null)
		{
			return false;
		}
		for (int i = 0; i < ioData.skills.Count; i++)
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ioData.skills[i]);
			if (skill.IsAttack() && !dbTriggerSkill.IsDefaultSkill(skill.id))
			{
				list.Add(skill.id);
			}
		}
		if (list.Count > 0)
		{
			int index = svBattleMng.Rand(0, list.Count - 1);
			ioData.id = list[index];
			ioData.action = eBAI_ACTION.SKILL;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Works in three stages when useSkills is non-empty. It first takes the first skill absent
	/// from useSkills; failing that, it takes the first listed skill whose charge percent exceeds
	/// doNum; otherwise it succeeds with a null id and a 1-second interval. For example, skills [A,
	/// B] with useSkills [A] yields B, while both used with charges 40 and 80 and doNum 50 yields
	/// B.
	/// </summary>
	private bool doNonUseSpecialSkill(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (ioData.skills == null)
		{
			return false;
		}
		if (ioData.useSkills.Count > 0)
		{
			for (int i = 0; i < ioData.skills.Count; i++)
			{
				ioData.id = ioData.skills[i];
				ioData.action = eBAI_ACTION.SKILL;
				bool notUsed = true;
				for (int j = 0; j < ioData.useSkills.Count; j++)
				{
					if (ioData.id == ioData.useSkills[j])
					{
						notUsed = false;
						break;
					}
				}
				if (notUsed)
				{
					return true;
				}
			}
			for (int k = 0; k < ioData.skills.Count; k++)
			{
				for (int l = 0; l < ioData.useSkills.Count; l++)
				{
					if (ioData.useSkills[l] == ioData.skills[k])
					{
						float skillToChargePercent = own.GetSkillToChargePercent(ioData.skills[k]);
						if (skillToChargePercent > aiType.doNum)
						{
							ioData.id = ioData.skills[k];
							ioData.action = eBAI_ACTION.SKILL;
							return true;
						}
					}
				}
			}
			// Returns true with no id, so the walk ends and the caller receives a null id plus
			// spIntervalTime 1.
			ioData.id = null;
			ioData.spIntervalTime = 1f;
			return true;
		}
		else
		{
			// An empty useSkills takes skills[0], so skills must be non-empty on this path.
			ioData.id = ioData.skills[0];
			ioData.action = eBAI_ACTION.SKILL;
			return true;
		}
	}

	/// <summary>
	/// Adds doNum to the counter named by doAI; for example, 2 plus doNum 3 stores 5. Returning
	/// false makes CheckProb move on to the next row, so work rows change state without ending the
	/// walk.
	/// </summary>
	private bool doWorkAdd(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		this.SetAiValue(aiType.doAI, this.GetAiValue(aiType.doAI) + aiType.doNum);
		return false;
	}

	private bool doWorkSet(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		this.SetAiValue(aiType.doAI, aiType.doNum);
		return false;
	}

	/// <summary>
	/// Like the work rows, the recast and interval setters write ioData and return false, so later
	/// rows still decide the action.
	/// </summary>
	private bool doRecastSet(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.spRecastTime = aiType.doNum;
		return false;
	}

	private bool doIntervalSet(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.spIntervalTime = aiType.doNum;
		return false;
	}

	/// <summary>
	/// Same existence check as doForceUseSkill.
	/// </summary>
	private bool doSpSkillUse(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.action = eBAI_ACTION.SKILL;
		if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(aiType.doSkill))
		{
			ioData.id = aiType.doSkill;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Copies the unit's remaining other-interval and charge time into spIntervalTime and lets the
	/// walk continue.
	/// </summary>
	private bool doWaitOtherInterval(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.spIntervalTime = own.GetOtherIntervalAndChargeTime();
		return false;
	}

	/// <summary>
	/// Unlike doIntervalSet, this ends the walk with success, leaving ioData.id as it was.
	/// </summary>
	private bool doSpSkillNonAction(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		ioData.spIntervalTime = aiType.doNum;
		return true;
	}

	/// <summary>
	/// Dispatches by doAction; an unfilled slot fails the row instead of throwing.
	/// </summary>
	private bool selectAIAction(entityBattleAI aiType, workObject own, workObject target, IOData ioData)
	{
		if (svBattleAI.aiActionSelector[(int)aiType.doAction] == null)
		{
			return false;
		}
		return svBattleAI.aiActionSelector[(int)aiType.doAction](aiType, own, target, ioData);
	}

	/// <summary>
	/// Always returns a new list, so plans can sort or pick from it freely. FBOSS looks up sub
	/// party 1 and keeps units on either side whose sub character is a boss. A who value not
	/// handled here yields an empty list, which CheckProb treats as a failed row.
	/// </summary>
	private List<workObject> GetAITargetList(eBAI_WHO who, workObject own, List<workObject> teams, List<workObject> enemys)
	{
		List<workObject> list = new List<workObject>();
		switch (who)
		{
		case eBAI_WHO.SELF:
			list.Add(own);
			break;
		case eBAI_WHO.FRIEND:
			for (int i = 0; i < teams.Count; i++)
			{
				list.Add(teams[i]);
			}
			break;
		case eBAI_WHO.ENEMY:
			for (int j = 0; j < enemys.Count; j++)
			{
				list.Add(enemys[j]);
			}
			break;
		case eBAI_WHO.ALL:
			for (int k = 0; k < teams.Count; k++)
			{
				list.Add(teams[k]);
			}
			for (int l = 0; l < enemys.Count; l++)
			{
				list.Add(enemys[l]);
			}
			break;
		case eBAI_WHO.FBOSS:
		{
			for (int m = 0; m < teams.Count; m++)
			{
				SubChara subChara = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1).GetSubCharaFromBattleID(teams[m].battle_index);
				if (subChara != null && subChara.isBoss)
				{
					list.Add(teams[m]);
				}
			}
			for (int n = 0; n < enemys.Count; n++)
			{
				SubChara subChara = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1).GetSubCharaFromBattleID(enemys[n].battle_index);
				if (subChara != null && subChara.isBoss)
				{
					list.Add(enemys[n]);
				}
			}
			break;
		}
		}
		return list;
	}

	private bool CheckProb(entityBattleAI aiType, workObject own, List<workObject> teams, List<workObject> enemys, IOData ioData)
	{
		if (aiType.prob <= svBattleMng.Rand(0, 99))
		{
			ioData.target = null;
			return false;
		}
		List<workObject> targetList = GetAITargetList(aiType.who, own, teams, enemys);
		if (targetList.Count == 0)
		{
			return false;
		}
		if (svBattleAI.checkAIConditional[(int)aiType.plan] == null)
		{
			return false;
		}
		if (!svBattleAI.checkAIConditional[(int)aiType.plan](aiType, own, targetList, ioData))
		{
			return false;
		}
		if (aiType.doAction == eBAI_DOACTION.AI)
		{
			List<entityBattleAI> list = SingletonMonoBehaviour<dbBattleAI>.instance.Get(aiType.id, eBAI_TYPE.NORMAL);
			entityBattleAI jumpAiType = list[aiType.doNum - 1];
			return this.CheckProb(jumpAiType, own, teams, enemys, ioData);
		}
		if (aiType.doAction == eBAI_DOACTION.WORKCLAER_CONDITIONAL_AI)
		{
			for (int i = 0; i < 5; i++)
			{
				own.ownAI[i] = aiType.doAI;
			}
			List<entityBattleAI> list = SingletonMonoBehaviour<dbBattleAI>.instance.Get(aiType.id, eBAI_TYPE.NORMAL);
			entityBattleAI jumpAiType = list[aiType.doNum - 1];
			return this.CheckProb(jumpAiType, own, teams, enemys, ioData);
		}
		return this.selectAIAction(aiType, own, ioData.target, ioData);
	}

	/// <summary>
	/// Switches to the rule list of another id while keeping the caller's check index; used when a
	/// row hands control to the list named by doAI.
	/// </summary>
	private bool CheckProb(string id, ref int check, workObject own, List<workObject> teams, List<workObject> enemys, IOData ioData)
	{
		List<entityBattleAI> aiTypeList = SingletonMonoBehaviour<dbBattleAI>.instance.Get(id, eBAI_TYPE.NORMAL);
		return this.CheckProb(aiTypeList, ref check, own, teams, enemys, ioData);
	}

	/// <summary>
	/// Evaluates the single row at check and returns true only when its action succeeded. On
	/// failure it either advances check by one or sets it to a jump target, which is what moves the
	/// loops in CalcAI and CalcInterruptAI. A null list fails without moving check.
	/// </summary>
	private bool CheckProb(List<entityBattleAI> aiTypeList, ref int check, workObject own, List<workObject> teams, List<workObject> enemys, IOData ioData)
	{
		if (aiTypeList == null)
		{
			return false;
		}
		entityBattleAI aiType = aiTypeList[check];
		// The row passes only when prob is greater than the Rand(0, 99) roll; a failed roll also
		// clears ioData.target.
		if (aiType.prob <= svBattleMng.Rand(0, 99))
		{
			ioData.target = null;
			check++;
			return false;
		}
		List<workObject> targetList = GetAITargetList(aiType.who, own, teams, enemys);
		// DIE rows keep only dead units and all other rows keep only units that pass CanTarget.
		// The loops run backwards so RemoveAt does not skip the element that shifts into the
		// removed slot.
		if (aiType.plan != eBAI_PLAN.DIE)
		{
			for (int i = targetList.Count - 1; i >= 0; i--)
			{
				if (!targetList[i].CanTarget())
				{
					targetList.RemoveAt(i);
				}
			}
		}
		else
		{
			for (int j = targetList.Count - 1; j >= 0; j--)
			{
				if (!targetList[j].IsDead())
				{
					targetList.RemoveAt(j);
				}
			}
		}
		// An emptied list fails the row before any plan runs, which is what lets most plans index
		// targetList[0] without a check.
		if (targetList.Count == 0)
		{
			check++;
			return false;
		}
		if (svBattleAI.checkAIConditional[(int)aiType.plan] == null)
		{
			check++;
			return false;
		}
		if (svBattleAI.checkAIConditional[(int)aiType.plan](aiType, own, targetList, ioData))
		{
			if (aiType.doAction == eBAI_DOACTION.AI)
			{
				// Jump: the caller's loop resumes at rule doNum - 1 (0-based) without a new prob
				// roll here, so rules can loop back and rely on the attempt cap in CalcAI and
				// CalcInterruptAI.
				check = aiType.doNum - 1;
				return false;
			}
			if (aiType.doAction == eBAI_DOACTION.WORKCLAER_CONDITIONAL_AI)
			{
				// Overwrites five ownAI slots with doAI, then evaluates row doNum - 1 of doAI's
				// rule list. On failure check has moved within that list, yet the caller keeps
				// using it against its own list.
				for (int k = 0; k < 5; k++)
				{
					own.ownAI[k] = aiType.doAI;
				}
				check = aiType.doNum - 1;
				return this.CheckProb(aiType.doAI, ref check, own, teams, enemys, ioData);
			}
			// A condition that holds but an action that fails still moves on to the next row.
			if (this.selectAIAction(aiType, own, ioData.target, ioData))
			{
				return true;
			}
			check++;
			return false;
		}
		else
		{
			check++;
			return false;
		}
	}

	/// <summary>
	/// Walks the NORMAL rules for aiID from row 0. The list is used without a null check and enemys
	/// must be non-empty for the fallback.
	/// </summary>
	public bool CalcAI(workObject own, string aiID, List<workObject> teams, List<workObject> enemys, IOData ioData)
	{
		List<entityBattleAI> list = SingletonMonoBehaviour<dbBattleAI>.instance.Get(aiID, eBAI_TYPE.NORMAL);
		int ruleIndex = 0;
		int attempts = 0;
		while (ruleIndex < list.Count)
		{
			if (this.CheckProb(list, ref ruleIndex, own, teams, enemys, ioData))
			{
				ioData.aiId = aiID;
				// aiNo is reported as 1-based: ruleIndex 0 becomes rule 1.
				ioData.aiNo = ruleIndex + 1;
				return true;
			}
			attempts++;
			// Attempts count failed rows, including jumps, so a data table that loops forever is
			// cut off here; this exit returns false without filling in the fallback action.
			if (attempts > 100)
			{
				// Logs an error message that ends with aiID, identifying which rule table looped.
				Debug.LogError("AIの試行回数が100を超えました!!データに何かしらの不備があります。ＡＩ担当にご連絡ください。：" + aiID);
				return false;
			}
		}
		// When every row has failed, the fallback targets enemys[0] with skill "ac900" but still
		// returns false, so callers can tell that no rule fired while ioData holds a usable
		// action.
		ioData.action = eBAI_ACTION.SKILL;
		ioData.target = enemys[0];
		ioData.id = "ac900";
		return false;
	}

	/// <summary>
	/// Same walk over the INTERRUPT rules, with the same attempt cap but no fallback action. A false
	/// result means no interrupt rule fired, and ioData is left as the last rule set it.
	/// </summary>
	public bool CalcInterruptAI(workObject own, string aiID, List<workObject> teams, List<workObject> enemys, IOData ioData)
	{
		List<entityBattleAI> aiTypeList = SingletonMonoBehaviour<dbBattleAI>.instance.Get(aiID, eBAI_TYPE.INTERRUPT);
		if (aiTypeList == null)
		{
			return false;
		}
		int ruleIndex = 0;
		int attempts = 0;
		// Each failed rule advances ruleIndex or jumps, so a table whose jumps form a cycle is
		// stopped by the same attempt cap as in CalcAI.
		while (ruleIndex < aiTypeList.Count)
		{
			if (this.CheckProb(aiTypeList, ref ruleIndex, own, teams, enemys, ioData))
			{
				ioData.aiId = aiID;
				ioData.aiNo = ruleIndex + 1;
				return true;
			}
			attempts++;
			if (attempts > 100)
			{
				Debug.LogError("AIの試行回数が100を超えました!!データに何かしらの不備があります。ＡＩ担当にご連絡ください。：" + aiID);
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Condition contract: receives the row, the acting unit and a fresh, already filtered,
	/// non-empty target list, returns whether the row applies, and usually writes its chosen target
	/// into ioData.target.
	/// </summary>
	[ObfuscationAttribute(Exclude = true)]
	private delegate bool CheckAIConditional(entityBattleAI aiType, workObject own, List<workObject> targetList, IOData ioData);

	/// <summary>
	/// Action contract: receives the target the condition chose and fills ioData.action and
	/// ioData.id. Returning false lets the walk continue, either to the next row or past a row that
	/// only changes state.
	/// </summary>
	[ObfuscationAttribute(Exclude = true)]
	private delegate bool AIActionSelector(entityBattleAI aiType, workObject own, workObject target, IOData ioData);

	/// <summary>
	/// Carries inputs and results through one AI evaluation. The caller fills skills, useSkills and
	/// baggageItems, and the rows write target, action, id, the sp timers, and aiId with aiNo for
	/// the rule that fired.
	/// </summary>
	public class IOData
	{
		public workObject target;

		public eBAI_ACTION action;

		public string id;

		public List<infoItem> baggageItems;

		public List<string> skills;

		/// <summary>
		/// Read two ways: as a per-enemy slot list indexed by battle_index - 4 in
		/// PlanUseSpecialSkill, and as a plain list of used skill ids in doNonUseSpecialSkill.
		/// </summary>
		public List<string> useSkills;

		/// <summary>
		/// Written by doIntervalSet, doWaitOtherInterval, doSpSkillNonAction and the last stage of
		/// doNonUseSpecialSkill.
		/// </summary>
		public float spIntervalTime;

		public float spRecastTime;

		public bool firstSpSkill;

		public string aiId;

		/// <summary>
		/// Zero after Init; after a successful Calc it holds the 1-based number of the row where
		/// the walk ended.
		/// </summary>
		public int aiNo;

		public IOData()
		{
		}

		/// <summary>
		/// Resets the inputs, the target, the id and the rule identity, but leaves action,
		/// spIntervalTime, spRecastTime and firstSpSkill as they were, so values from an earlier
		/// evaluation remain in those fields.
		/// </summary>
		public void Init()
		{
			this.skills = null;
			this.useSkills = null;
			this.baggageItems = null;
			this.target = null;
			this.id = null;
			this.aiId = string.Empty;
			this.aiNo = 0;
		}
	}
}
