/*
 * Works out the result of one skill action by an acting workObject (own) on a target (ene):
 * physical, magic and breath attacks, heals, gauge charging, and support magic that adds, clears
 * or revives. Each method reads the action's values for the given action number and skill level.
 * It stores intermediate results in work fields on the objects (cri_probability, patk_*, pmgc_*,
 * hit_*) and makes its random rolls. It then appends SubBattleTurn entries to the battle log under
 * request.logid and moves the shared timespan forward by durations scaled by speed. Final amounts
 * go to the Create*Command helpers, and the bool result tells the caller whether the skill's later
 * steps should go on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// RequestBattleⅡ用のC#版簡易シミュレーター、バトル処理もマスタのサーバ参照値でシミュレーション
public partial class svBattleMng : SingletonMonoBehaviour<svBattleMng>
{
	//================================================================
	// Method - Calc
	//================================================================

	// 物理攻撃計算
	public bool calcSkillAttack(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, float dmgRate, ref TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		// Only a physical miss clears this flag. Clearing it also skips the sleep and confusion
		// wake-up rolls at the end, and the caller receives it as the result.
		bool isNext = true;
		int damage = 0;
		entityTriggerSkillAction skillAction = skill.GetSkillAction(actionNo);
					
		// クリティカル確率を計算
		own.cri_probability = svBattleMngCore.calc_criProbability(
			own.dex, own.cri_prat, 
			(skillAction.content == eSKILL_CONTENT.critical), 
			actionNo, skillLv, 
			skill.GetValueRateWithLevel, skill.GetValueAddWithLevel, ene.isOverkill);

		// The target's CRI_AVOID is subtracted straight from the chance. For example, a chance of
		// 30 against CRI_AVOID 10 leaves 20 for the roll.
		own.cri_probability -= ene.GetParam(eWORK_PARAM.CRI_AVOID);
		
		// クリティカル判定を行う
		bool isCri = Rand100(own.cri_probability);
		// A skill whose critical field is 0 never crits. The roll above has already been made, so
		// this check does not change how many random draws happen.
		if(skill.critical==0)isCri=false;

		// バトルスクリプトでのクリティカル強制非許可
		if(GetScriptFlag(eBattleScriptFlag.NoCritical))isCri = false;
				
		// クリティカル時
		if(isCri){
			// Default skills keep a rate of 1 and do not add to the target's combo. AddCombo runs
			// before GetComboRate, so the rate already counts this hit.
			float addDmgRate = 1f;
			// 通常スキルならコンボカウント
			if(!skill.IsDefaultSkill()){
				ene.combo.AddCombo();
				addDmgRate = ene.combo.GetComboRate();
			}
			
			// ダメージ計算
			own.patk_base = own.atk / 2;// 基本攻撃力を計算
			// The critical base is simply half of atk. Unlike a normal hit, it does not go through
			// calc_patk_base with the target's def and supDef. phenoAtk is a percentage for the
			// target's phenotype, so 120 becomes 1.2.
			own.patk_wcor = own.phenoAtk[ene.pheno] / 100f;// 属性による有利不利
			
			// 武器によるダメージ幅を計算
			int criWeakBlow = 3;
			
			float patk = svBattleMngCore.calc_skillWidth(own.patk_base, skillAction.Widt);	// 武器で加算されるダメージ幅
			
			// 与ダメージ計算
			damage = svBattleMngCore.calc_damage_critical(EarthUtil.RoundToInt, own.patk_base, patk, own.patk_wcor, addDmgRate);
			// The int cast truncates, so 101 * 0.5 = 50.5 becomes 50. The normal-hit path rounds
			// at the same step instead.
			damage = (int)(damage * dmgRate);
			
			// 防御率
			float def_rate = ene.defence_rate / 100f;
			// defence_rate is a percentage, so 80 keeps 80% of the damage, again truncated.
			damage = (int)(damage * def_rate);
			{
				// クリティカル防御
				StatusAddition stAdd = ene.statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.CRITICAL_GUARD);
				if(stAdd != null)
				{
					// Critical guard scales the damage and then adds a flat amount. A negative add
					// can bring the result below zero, so it is clamped to zero here.
					damage = EarthUtil.RoundToInt(damage*stAdd.GetValueRate()+stAdd.GetValueAdd());
					if(damage < 0)damage = 0;
				}
			}
			
			// カウンター予約
			if(ene.statusMng.IsStatusParam((int)eSTATUS_CHANGE_KIND.DEATH))
			{
				// If the target has the DEATH status param, a counter is queued on it and this hit
				// deals 0. The attack is still logged with that 0.
				ene.doCounter = true;
				damage = 0;
			}
			
			// 行動コマンド
			GetLogBattle().Add(request.logid, new SubBattleTurn(
				timespan,SubBattleTurn.eCommand.CriticalAttack,
				own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
				damage,0,ene.coveredIndex));
				
			// Every later log entry for this action, including the follow-up hit commands, uses
			// this advanced time.
			timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_CRITICALATTACK*speed);

			// 敵のコンボＵＩ更新
			int combocount = ene.combo.GetComboCount();
			// A hit for 0 sends a combo count of 0 to the command, but the combo object itself
			// keeps its count. On this path the fixed criWeakBlow value of 3 is passed as the
			// effect, where a normal hit passes the GetDamageEffect result.
			if(damage == 0)combocount = 0;
			
			// 追加ヒット判定
			CreateAddDamageCommandWithDmgRefAbs(damage, combocount, ene.refAtk, ene.absAtk
				, skill, actionNo, own, ene, ref timespan, speed, ref request, criWeakBlow);
		}
		else
		{
			// Actions with critical content use their level values as crit chance (see the crit
			// calculation above). So on a normal hit they deal damage at rate 1 and add 0.
			float patkrate = 1;
			float skillAddAtk = 0;
			if(skillAction.content != eSKILL_CONTENT.critical)
			{
				patkrate 	= skill.GetValueRateWithLevel(actionNo, skillLv);
				skillAddAtk = skill.GetValueAddWithLevel(actionNo, skillLv);
			}
			
			// 物理命中、回避を求める
			own.hit_hit = svBattleMngCore.calc_physicsHit(own.dex, own.sup_hit, skill.GetHitRateWithLevel(actionNo, skillLv), GetScriptFlag(eBattleScriptFlag.NoMiss));
			ene.hit_eva = svBattleMngCore.calc_hitEva(ene.avoid, GetScriptFlag(eBattleScriptFlag.NoMiss));
			
			// 命中処理
			int successrate = Mathf.CeilToInt(own.hit_hit - ene.hit_eva);
			// Overkill targets, and targets that cannot take the Aboid action, are always hit: 100
			// is above any value Rand(0, 99) returns.
			if(ene.isOverkill)successrate = 100;
			if(!ene.CanAction(workObject.eDO_ACTION.Aboid))successrate = 100;
			if(successrate > Rand(0, 99))
			{
				// 命中
				// 攻撃力決定
				// 通常スキルならコンボ増加
				float addDmgRate = 1f;
				if(!skill.IsDefaultSkill()){
					ene.combo.AddCombo();
					addDmgRate = ene.combo.GetComboRate();
				}
				
				// ダメージ計算
				int patkAddGrant=0;
				
				own.patk_base = svBattleMngCore.calc_patk_base(own.atk, own.supAtk, ene.def, ene.supDef);// ゲームサーバに合わせる
				own.patk_wcor = 1f;// 敵属性によるダメージ補正
				
				// 属性倍率
				float patkrateWithAdd = 1f;
				// The rate and add from the level values apply only to these contents; any other
				// content keeps wcor 1 and add 0. For revise, the target phenotype must match the
				// action target, or the action target must be 0 (any). The "normal" level values
				// apply on a mismatch. Only a real match on a nonzero target also carries the rate
				// into patkrateWithAdd, which drives the hit effect.
				if(!skill.IsDefaultSkill()){
					if(skillAction.content == eSKILL_CONTENT.revise)
					{
						if(ene.pheno==(int)skillAction.target || skillAction.target==0){
							own.patk_wcor = patkrate;
							patkAddGrant  = (int)(skillAddAtk);
							if(ene.pheno == (int)skillAction.target && skillAction.target!=0)patkrateWithAdd = own.patk_wcor;
						}else{
							own.patk_wcor = skill.GetNormalValueRateWithLevel(actionNo, skillLv);
							patkAddGrant  = (int)skill.GetNormalValueAddWithLevel(actionNo, skillLv);
						}
					}
					else if(skillAction.content == eSKILL_CONTENT.tgStatus)
					{
						// tgStatus applies when the target has the status under either flag value.
						// tgStatusU below checks only true, and tgStatusD only false.
						if(ene.statusMng.IsStatus(skillAction.statusId, true)
							|| ene.statusMng.IsStatus(skillAction.statusId, false)){
							own.patk_wcor = patkrate;
							patkAddGrant = (int)(skillAddAtk);
						}
					}
					else if(skillAction.content == eSKILL_CONTENT.tgStatusU)
					{
						if(ene.statusMng.IsStatus(skillAction.statusId, true)){
							own.patk_wcor = patkrate;
							patkAddGrant = (int)(skillAddAtk);
						}
					}
					else if(skillAction.content == eSKILL_CONTENT.tgStatusD)
					{
						if(ene.statusMng.IsStatus(skillAction.statusId, false)){
							own.patk_wcor = patkrate;
							patkAddGrant = (int)(skillAddAtk);
						}
					}
				}
				
				// The phenotype percentage multiplies whatever wcor the branches chose, and a flat
				// per-phenotype add follows. For example, wcor 1.5 with phenoAtk 120 gives 1.8.
				float p_pheno_rate = own.phenoAtk[ene.pheno] / 100f;
				own.patk_wcor *= p_pheno_rate;// 属性による有利不利
				patkAddGrant+=own.phenoAtk_add[ene.pheno]; // 属性による無条件＋値
				
				// The effect rate includes the phenotype multiplier only when the target's
				// phenotype is not 0.
				if(ene.pheno!=0)patkrateWithAdd *= p_pheno_rate;
				
				own.patk_elem = 1;
				// Elements past the end of the tolerance array count as neutral (1). A tolerance
				// of 150 gives 1.5.
				if(ene.tolerance.Length > (int)skillAction.element)
				{
					own.patk_elem = ene.tolerance[(int)skillAction.element] / 100f;
				}else{
				}
				// The effect value depends only on the phenotype/revise rate and element
				// multiplier, not on the final damage.
				int effect = GetDamageEffect(patkrateWithAdd*own.patk_elem);

				// 武器によるダメージ幅を計算
				float patk = own.patk_base * skillAction.Widt / 100f + 1f;// 武器で加算されるダメージ幅			

				// 不意打ち属性のみレンジを強制で0にする（ホワイトプエルタ用）				
				if(ene.pheno == (int)ePHENOTYPE.PC){
					if(own.specialAdd > 0 ||  skillAction.target==ePHENOTYPE.PC){
						own.patk_widt = 0;
						// With width 0, the range term is base*0/100 + 1 = 1. own.patk_widt stays
						// 0 on the object after this call.
						patk = own.patk_base * own.patk_widt / 100f + 1f;
					}
				}
				
				// 与ダメージ計算
				damage = svBattleMngCore.calc_damage( EarthUtil.RoundToInt,
					own.patk_base, patk, own.patk_wcor, own.patk_elem, addDmgRate, patkAddGrant);
				// Unlike the critical path, dmgRate is applied with rounding.
				damage = EarthUtil.RoundToInt(damage * dmgRate);
				
				// 特殊ダメージ
				if(ene.pheno == (int)ePHENOTYPE.PC){					
					// specialAdd is added after dmgRate, so it is still reduced by the defence
					// rate on the next step.
					damage += own.specialAdd;
				}
				
				// 防御率
				float def_rate = ene.defence_rate / 100f;
				damage = EarthUtil.RoundToInt(damage * def_rate);
								
				// カウンター予約
				if(ene.statusMng.IsStatusParam((int)eSTATUS_CHANGE_KIND.DEATH))
				{
					// This works the same as on the critical path: the counter is queued and the
					// hit is nulled. The clamp below then keeps any negative result from the flat
					// adds at 0.
					ene.doCounter = true;
					damage = 0;
				}
				
				// 最低ダメージを補正
				if(damage < 0)damage = 0;
				
				// 敵のコンボＵＩ更新
				int combocount = ene.combo.GetComboCount();
				if(damage == 0)combocount = 0;
				
				// 追加ヒット判定
				CreateAddDamageCommandWithDmgRefAbs(damage, combocount, ene.refAtk, ene.absAtk
					, skill, actionNo, own, ene, ref timespan, speed, ref request, effect);
			}
			else
			{
				// 行動コマンド
				GetLogBattle().Add(request.logid, new SubBattleTurn(
					timespan,SubBattleTurn.eCommand.MissAttack,
					own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
					0,0,0));
					
				// A miss logs a MissAttack for 0 and advances time. Clearing isNext returns false,
				// so the caller stops the skill's later steps.
				timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_MISSATTACK*speed);
				isNext = false;
			}
		}
		
		if(isNext)
		{
			// 解除系ステータス
			eSTATUS_CHANGE_KIND[] kinds = {
				eSTATUS_CHANGE_KIND.SLEEP,
				eSTATUS_CHANGE_KIND.CONFUSION,
			};
			// After any hit, even one for 0, sleep is checked first and then confusion. Each
			// status's value rate is the percent chance that the hit removes it. Each removal logs
			// EffectiveStatus with the status id and adds TIME_ADDSTATUS.
			foreach(eSTATUS_CHANGE_KIND kind in kinds)
			{
				StatusAddition stAdd = ene.statusMng.GetActionStatusChange(kind);
				if(stAdd != null)
				{
					float value = stAdd.GetValueRate();
					if(RandPercent(value))
					{
						ene.statusMng.Delete(stAdd.id);
						GetLogBattle().Add(request.logid, new SubBattleTurn(
							timespan,SubBattleTurn.eCommand.EffectiveStatus,
							own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
							1,0,0,0,null,string.Empty,stAdd.id));
							
						timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS*speed);
					}
				}
			}
		}
		
		return isNext;
	}
	
	// 魔法攻撃計算
	public bool calcMagicAttack(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		// No path in this method sets this to false, so magic attacks always report true.
		bool isNext = true;
		bool isCri = false;
		int damage = 0;
		entityTriggerSkillAction skillAction = skill.GetSkillAction(actionNo);

		// クリティカル確率を計算
		own.cri_probability = svBattleMngCore.calc_McriProbability(own.dex,own.cri_prat);
		if(skillAction.content == eSKILL_CONTENT.critical)
		{
			// Critical content replaces the computed chance with the level rate plus add.
			// CRI_AVOID is then subtracted as usual.
			own.cri_probability = skill.GetValueRateWithLevel(actionNo, skillLv) + skill.GetValueAddWithLevel(actionNo, skillLv);
		}
		
		own.cri_probability -= ene.GetParam(eWORK_PARAM.CRI_AVOID);
		
		// クリティカル判定を行う
		if(Rand100(own.cri_probability))
		{
			isCri = true;
		}
		bool isCriDraw = true;

		// criticalKind is state kept on the attacker. FirstOnly fixes the first roll's result as
		// Force or NonCritical, so later calls reuse that result and turn off the crit message.
		// The roll above still happens every time.
		if(own.criticalKind == workObject.eCriticalCalc.FirstOnly){
			if(isCri) own.criticalKind = workObject.eCriticalCalc.ForceCritical;
			else own.criticalKind = workObject.eCriticalCalc.NonCritical;
		}
		else if(own.criticalKind == workObject.eCriticalCalc.ForceCritical)
		{
			isCriDraw = false;
			isCri = true;
		}else if(own.criticalKind == workObject.eCriticalCalc.NonCritical){
			isCriDraw = false;
			isCri = false;
		}
		
		if(skill.critical==0)isCri=false;

		float patkrate = 1f;
		float skillAddAtk = 0f;
		// Critical content keeps rate 1 and add 0 here; its level values were used as the crit
		// chance.
		if(skillAction.content == eSKILL_CONTENT.critical)
		{
		}
		else
		{
			patkrate = skill.GetValueRateWithLevel(actionNo, skillLv);
			skillAddAtk = skill.GetValueAddWithLevel(actionNo, skillLv);
		}
																
		// 連続魔法コンボ数加算
		ene.combo.AddCombo();
		// 敵のコンボ数からダメージを算出する為のレートを取得
		float addDmgRate = ene.combo.GetComboRate();
		
		// 計算に使うパラメーターをワークにセットしダメージを算出
		own.pmgc_rate = patkrate;
		own.pmgc_add  = skillAddAtk;		
		// Every magic skill adds to the combo, including default skills, which the physical path
		// leaves out. The base is (matk*rate + add) * pmgc_Matk/100, then clamped. For example,
		// 200*1.5 + 20 = 320, and pmgc_Matk 110 gives 352 before the clamp to [minValue,
		// maxValue].
		own.pmgc_base = own.matk * own.pmgc_rate + own.pmgc_add;
		own.pmgc_base = own.pmgc_base * own.pmgc_Matk / 100f;
		own.pmgc_base = Mathf.Clamp(own.pmgc_base, skillAction.minValue, skillAction.maxValue);
		
		// 敵の有効不利属性を取得し割合をかける（有効・不利）
		own.pmgc_weak = 1f;
		if(ene.tolerance.Length > (int)skillAction.element)
		{
			own.pmgc_weak = ene.tolerance[(int)skillAction.element] / 100f;
		}else{
		}
		// As on the physical path, elements past the tolerance array count as 1, and the effect
		// comes from this element multiplier only.
		int effect = GetDamageEffect(own.pmgc_weak);

		own.patk_widt = EarthUtil.CeilToInt(skillAction.Widt);
	
		// pmgc_Mdef is the target's magic defence as a percentage, passed to calc_damage_magic as
		// a multiplier.
		float pmgc_def_rate = ene.pmgc_Mdef / 100f;
		damage = svBattleMngCore.calc_damage_magic(own.pmgc_base, own.patk_widt, own.pmgc_weak, pmgc_def_rate, addDmgRate);
		
		// バトルスクリプトでのクリティカル強制非許可
		if(GetScriptFlag(eBattleScriptFlag.NoCritical))isCri = false;

		if(isCri){
			// The crit multiplier applies after the base magic damage and before critical guard
			// and the overall defence rate.
			damage = svBattleMngCore.calc_damage_magic_critical(damage);
			
			{
				// 攻撃力クリティカルガード
				StatusAddition stAdd = ene.statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.CRITICAL_GUARD);
				if(stAdd != null)
				{
					// No clamp is made here. A negative result from the guard's add is caught by
					// the clamp after the defence rate below.
					damage = (int)(damage*stAdd.GetValueRate()+stAdd.GetValueAdd());
				}
			}
			
			// クリティカル表記
			if(isCriDraw){
				// The CriticalMagic message and its time cost appear only on a fresh roll, not
				// when a forced FirstOnly result is reused.
				GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.CriticalMagic,
					own.battle_index,eBATTLE_TARGET.TARGET1,eBATTLE_SIDE.DEFENCE,ene.battle_index,0,0,0,0,"RPT_BATTLE_CRITICALMAGIC",skill.id));
					
				timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_MSG*speed);
			}
		}
		
		// 防御率による算出を行う
		float p_defence_rate = ene.defence_rate / 100f;
		damage = (int)(damage * p_defence_rate);
		
		// 最低ダメージを補正
		if(damage < 0)damage = 0;
		
		// 敵のコンボＵＩ更新
		int combocount = ene.combo.GetComboCount();
		if(damage == 0)combocount = 0;
		
		// Magic hits pass the target's magic reflect and absorb values (refMAtk, absMAtk), where
		// physical hits pass refAtk and absAtk.
		CreateAddDamageCommandWithRefAbs(damage, combocount, ene.refMAtk, ene.absMAtk
			, skill, actionNo, own, ene, ref timespan, speed, ref request, effect);
		
		return isNext;
	}
	
	// ブレスシステム
	public bool calcBreathAttack(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		// Breath follows the magic formula but uses pmgc_Batk and pmgc_Bdef and never rolls a
		// critical. It always returns true.
		bool isNext = true;
		int damage = 0;
		entityTriggerSkillAction skillAction = skill.GetSkillAction(actionNo);
		float patkrate = 1f;
		float skillAddAtk = 0f;
		
		patkrate = skill.GetValueRateWithLevel(actionNo, skillLv);
		skillAddAtk = skill.GetValueAddWithLevel(actionNo, skillLv);
																		
		// 連続魔法コンボ数加算
		ene.combo.AddCombo();
		// 敵のコンボ数からダメージを算出する為のレートを取得
		float addDmgRate = ene.combo.GetComboRate();
		
		// 計算に使うパラメーターをワークにセットしダメージを算出
		own.pmgc_rate = patkrate;
		own.pmgc_add  = skillAddAtk;		
		own.pmgc_base = own.matk * own.pmgc_rate + own.pmgc_add;
		// For example, matk 200, rate 1.0, add 0 and pmgc_Batk 150 give 300 before the clamp.
		own.pmgc_base = own.pmgc_base * own.pmgc_Batk / 100f;
		own.pmgc_base = Mathf.Clamp(own.pmgc_base, skillAction.minValue, skillAction.maxValue);
		
		// 敵の有効不利属性を取得し割合をかける（有効・不利）
		own.pmgc_weak = 1f;
		if(ene.tolerance.Length > (int)skillAction.element)
		{
			own.pmgc_weak = ene.tolerance[(int)skillAction.element] / 100f;
		}else{
		}
		int effect = GetDamageEffect(own.pmgc_weak);

		own.patk_widt = EarthUtil.CeilToInt(skillAction.Widt);
	
		float pmgc_def_rate = ene.pmgc_Bdef / 100f;
		damage = svBattleMngCore.calc_damage_breath(own.pmgc_base, own.patk_widt, own.pmgc_weak, pmgc_def_rate, addDmgRate);
		
		// 防御率による算出を行う
		float p_defence_rate = ene.defence_rate / 100f;
		damage = (int)(damage * p_defence_rate);
		
		// 最低ダメージを補正
		if(damage < 0)damage = 0;

		{
			// 攻撃力クリティカルガード
			StatusAddition stAdd = ene.statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.CRITICAL_GUARD);
			if(stAdd != null)
			{
				// Breath applies critical guard even though it never rolls a critical. Its add
				// can make damage negative again, so it is clamped to zero here too.
				damage = (int)(damage*stAdd.GetValueRate()+stAdd.GetValueAdd());
				if(damage < 0)damage = 0;
			}
		}

		// 敵のコンボＵＩ更新
		int combocount = ene.combo.GetComboCount();
		if(damage == 0)combocount = 0;
		
		// Breath passes 0 for both reflect and absorb, where magic passes the target's refMAtk and
		// absMAtk.
		CreateAddDamageCommandWithRefAbs(damage, combocount, 0, 0
			, skill, actionNo, own, ene, ref timespan, speed, ref request, effect);
		
		return isNext;
	}
	
	// 魔法補正(魔法回復や状態異常などもここで計算してる)
	public bool calcMagicHeal(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		bool isNext = true;
		bool isCri = false;
		
		// A dead target ends the method before any roll or log entry, and false is returned.
		if(ene.IsDead()){
			return false;
		}
		
		// クリティカル判定を行う
		own.cri_probability = svBattleMngCore.calc_McriProbability(own.dex,own.cri_prat);
		// Unlike the attack paths, the target's CRI_AVOID is not subtracted for heals.
		if(Rand100(own.cri_probability))
		{
			isCri = true;
		}
		bool isCriDraw = true;

		if(own.criticalKind == workObject.eCriticalCalc.FirstOnly){
			if(isCri) own.criticalKind = workObject.eCriticalCalc.ForceCritical;
			else own.criticalKind = workObject.eCriticalCalc.NonCritical;
		}
		else if(own.criticalKind == workObject.eCriticalCalc.ForceCritical)
		{
			isCriDraw = false;
			isCri = true;
		}else if(own.criticalKind == workObject.eCriticalCalc.NonCritical){
			isCriDraw = false;
			isCri = false;
		}
		
		if(skill.critical==0)isCri=false;
				
		// 回復量算出
		int damage = 0;
		entityTriggerSkillAction skillAction = skill.GetSkillAction(actionNo);
		own.pmgc_rate = skill.GetValueRateWithLevel(actionNo, skillLv);
		own.pmgc_add  = skill.GetValueAddWithLevel(actionNo, skillLv);
		// The source value depends on the content: the target's max HP, the target's current HP,
		// the attacker's actValue, or else the attacker's MHEAL. For example, MAXHP 1000 with rate
		// 0.1 and add 50 gives 150.
		if(skillAction.content == eSKILL_CONTENT.maxHpRate)
		{
			// 相手の最大HPの？％
			own.pmgc_base = ene.GetParam(eWORK_PARAM.MAXHP) * own.pmgc_rate + own.pmgc_add;
		}else
		if(skillAction.content == eSKILL_CONTENT.hp)
		{
			// 相手のHPの？％
			own.pmgc_base = ene.GetParam(eWORK_PARAM.HP) * own.pmgc_rate + own.pmgc_add;
		}
		else if(skillAction.content == eSKILL_CONTENT.actValue)
		{	//アクション値を参照する場合
			own.pmgc_base = own.actValue * own.pmgc_rate + own.pmgc_add;
		}else
		{
			// 術者の回復魔力分回復
			own.pmgc_base = own.GetParam(eWORK_PARAM.MHEAL) * own.pmgc_rate + own.pmgc_add;
		}
		
		// 最低値、最大値補正
		own.pmgc_base = Mathf.Clamp(own.pmgc_base, skillAction.minValue, skillAction.maxValue);
							
		// ダメージ(回復総量)算出
		own.patk_widt = EarthUtil.CeilToInt(skillAction.Widt);		
		// The base is truncated, and then a random offset within ±width is added. A base of 150.7
		// with width 10 gives about 140 to 160.
		damage = (int)own.pmgc_base + Rand(-own.patk_widt, own.patk_widt);
		
		// バトルスクリプトでのクリティカル強制非許可
		if(GetScriptFlag(eBattleScriptFlag.NoCritical))isCri = false;

		// クリティカル
		if(isCri){
			// 回復倍率は変わらない
			damage = damage * Rand((int)(GAMEDEFINE.BASE_MCRI_MIN*100), (int)(GAMEDEFINE.BASE_MCRI_MAX*100))/100;
			
			// クリティカル表記
			if(isCriDraw){
				GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage,
					own.battle_index,eBATTLE_TARGET.TARGET1,eBATTLE_SIDE.DEFENCE,ene.battle_index,0,0,0,0,"RPT_BATTLE_CRITICALHEAL",skill.id));
				
				timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_MSG*speed);
			}
		}
		{
			// 回復量アップ状態
			int addHeal = 0;
			// Each status on the target that fires at UseHealSkill is checked. When its entity's
			// etcValue equals the skill's actionGroup and it has the EFFECTIVE param, the heal is
			// multiplied and the status's rounded-up add is collected. All multiplications happen
			// first, and the adds are applied once at the end.
			ene.statusMng.CheckInvoke(
				eStatusChangeTiming.UseHealSkill,
				(stAdd,p_kind)=>{
					StatusAddition origin = ene.statusMng.GetStatusChangeData(stAdd.id);
					// 値が存在し、アクショングループが合致し、どちらかというと有効なときのみ反映
					if( origin!=null && skill.actionGroup == origin.entity.etcValue && origin.entity.IsParam(eSTATUS_CHANGE_KIND.EFFECTIVE) ){
						damage = EarthUtil.MulFToInt(damage, origin.GetValueRate());
						// レートの差を足して
						addHeal += EarthUtil.CeilToInt(origin.GetValueAdd());
					}
				});
				
			// 最後に加算
			damage += addHeal;
		}
		
		// 最低ダメージを補正
		if(damage < 0)damage = 0;
		
		// HP+しかしてないなら無駄ヒール
		if(ene.GetParam(eWORK_PARAM.HP) >= ene.GetParam(eWORK_PARAM.MAXHP)){
			// A target already at max HP heals 0, but the heal command is still created below.
			damage = 0;
		}
		
		CreateHealCommand(damage, own, ene, ref timespan, speed, ref request, actionNo);

		return isNext;
	}

	// ゲージチャージ
	void ChargeGauge(entityTriggerSkill skill, int actionNo, int skillLv, workObject own, workObject ene, ref TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		// Without a party, nothing is changed or logged and time does not advance.
		if(party == null) return;
		if(ene.isEnemy)
		{	//敵
			// The enemy's new charged time is its current charged time plus recast time * rate,
			// plus add. For example, 2 + 10*0.3 + 1 = 6.
			float value = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeChargedTime(party.partyNum, ene.battle_index);
			value += Earth.BattleUI.EnemyStatusUI.GetSkillGaugeRecastTime(party.partyNum, ene.battle_index) * skill.GetValueRateWithLevel(actionNo, skillLv)+skill.GetValueAddWithLevel(actionNo, skillLv);
			Earth.BattleUI.EnemyStatusUI.SetSkillGaugeRealTime(partyNum, ene.battle_index, value);
		}
		else
		{	//味方
			euiBattleChara chara = null;
			Earth.BattleUI.Chara.Get(party.partyNum, ene.battle_index, out chara, true);
			// For allies, rate and add go straight to the character's recast change. If no
			// character is found, only the log entry below is made.
			if(chara)chara.ChangeSkillRecastAllRealTimeDirect(skill.GetValueRateWithLevel(actionNo, skillLv), skill.GetValueAddWithLevel(actionNo, skillLv));
		}

		// 行動コマンド
		GetLogBattle().Add(request.logid, new SubBattleTurn(timespan,SubBattleTurn.eCommand.EffectiveCT,
			own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,0,0,skillLv,actionNo,null,skill.id));
			
		timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS*speed);
	}
	
	/// <summary>
	/// 成功で true, 失敗で false
	/// </summary>
	bool calcMagicSupport(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		bool isNext = true;

		// スキルアクション取得
		entityTriggerSkillAction skillAction = skill.GetSkillAction(actionNo);
		
		// ステータス関連計算済みのhit率を決める
		// 第二引数は回避側
		int randomValue = Rand(0, 99);
		own.hit_hit = svBattleMngCore.calc_hitMagicSupport(
			own.matk, own.mheal, ene.tolerance[(int)skillAction.element],
			(own == ene), skill.GetHitRateWithLevel(actionNo, skillLv), 
			skillAction.minValue, skillAction.maxValue);
		bool hitMag = (own.hit_hit > randomValue);

		// プリロード
		entityStatusChange statusEntity = null;
		// Both loop effects of the linked status (arguments 1 and -1) are loaded ahead of time.
		// The same statusEntity is used below to check for the DEATH param.
		if(!String.IsNullOrEmpty(skillAction.statusId))
		{
			statusEntity = dbStatusChange.instance.Get(skillAction.statusId);
			if(statusEntity!=null)
			{
				string preload = statusEntity.GetLoopEffect(1);
				if(!String.IsNullOrEmpty(preload)){
					party.effectManager.Load(preload, 20);
				}
				
				preload = statusEntity.GetLoopEffect(-1);
				if(!String.IsNullOrEmpty(preload)){
					party.effectManager.Load(preload, 20);
				}
			}
		}
		
		//======= 状態異常系 ==============
		if(skillAction.content == eSKILL_CONTENT.Resurrect
			|| statusEntity != null && statusEntity.IsParam(eSTATUS_CHANGE_KIND.DEATH) && skill.GetValueAddWithLevel(actionNo, skillLv) < 0f)
		{
			// A revive needs both a hit and a dead target. HP restored is max HP scaled by the
			// level rate, plus the level add rounded up, and the method returns true.
			if(hitMag && ene.IsDead())
			{
				// プレイヤーステ赤くする
				GetLogBattle().Add(request.logid,
					new SubBattleTurn(timespan,SubBattleTurn.eCommand.AddStatus,ene.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
						1,0,-1,actionNo,null,skill.id,skillAction.statusId));
						
				timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS*speed);
					
				// 蘇生効果
				int damage = EarthUtil.MulFToInt(ene.GetParam(eWORK_PARAM.MAXHP), skill.GetValueRateWithLevel(actionNo, skillLv)) + EarthUtil.CeilToInt(skill.GetValueAddWithLevel(actionNo, skillLv));
				CreateResurrectionCommand(ene.battle_index, ref timespan,speed,ref request,damage);
				
				return true;
			}else
			{
				if(skillAction.drawMiss == 1){
					// ミス表示、いわゆる魔法汎用ミス
					SubBattleTurn turn = new SubBattleTurn(timespan,SubBattleTurn.eCommand.MissStatus,
						own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
						0,0,0,0,null,skill.id);
					GetLogBattle().Add(request.logid, turn);
					timespan = timespan + TimeSpan.FromSeconds(skill.actionTime*speed);
				}
			}
			// A failed revive returns false, unlike the other miss paths here, which return true.
			return false;
		}
		else if(statusEntity != null && statusEntity.IsParam(eSTATUS_CHANGE_KIND.DEATH) && skill.GetValueAddWithLevel(actionNo, skillLv) > 0f && ene.IsDead() && skillAction.drawMiss == 1)
		{
			// ミス表示、いわゆる魔法汎用ミス
			SubBattleTurn turn = new SubBattleTurn(timespan,SubBattleTurn.eCommand.MissStatus,
				own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
				0,0,0,0,null,skill.id);
			GetLogBattle().Add(request.logid, turn);
			timespan = timespan + TimeSpan.FromSeconds(skill.actionTime*speed);
			return false;
		}
		//================================
		else if(own.isEnemy != ene.isEnemy && ene.refMAtk >= 100 && skill.atkType == eSKILL_ATK_TYPE.MAGIC)	//対象側が魔法無効で味方が相手の場合失敗させる
		{	
			if(hitMag)
			{
				if(skillAction.content == eSKILL_CONTENT.status){
					// 対象(ene)側、行動側(own)
					CreateAddStatusCommand(
						skill.id, skillAction.statusId, (int)skillAction.valueAdd,
						own, own, ref timespan, speed, ref request, actionNo);
				}
				else if(skillAction.content == eSKILL_CONTENT.ChargedTime){
					ChargeGauge(skill, actionNo, skillLv, own, ene, ref timespan, speed, ref request);
				}
			}
			else
			{
				// Miss display here and in the final else appears only for action 0, so a
				// multi-action skill shows at most one such miss.
				if(actionNo == 0 && skillAction.drawMiss == 1)
				{
					// ミス表示、いわゆる魔法汎用ミス
					SubBattleTurn turn = new SubBattleTurn(timespan,SubBattleTurn.eCommand.MissStatus,
						own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,own.battle_index,
						0,0,0,0,null,skill.id);
					GetLogBattle().Add(request.logid, turn);
					timespan = timespan + TimeSpan.FromSeconds(skill.actionTime*speed);
				}
			}
			return isNext;
		}
		else if(hitMag)
		{
			if(skillAction.content == eSKILL_CONTENT.status)
			{
				CreateAddStatusCommand(
					skill.id, skillAction.statusId, (int)skillAction.valueAdd,
					own, ene, ref timespan, speed, ref request, actionNo);
			}
			else if(skillAction.content == eSKILL_CONTENT.ChargedTime){
				ChargeGauge(skill, actionNo, skillLv, own, ene, ref timespan, speed, ref request);
			}
			else
			{
				// ステータス消す系（※基本的に敵または自分が対象、味方プレイヤーが対象じゃないに注意）
				List<string> cancelStAdd = null;
				// Only the delStatus0 to delStatus4 contents clear a group. For any other content,
				// cancelStAdd stays null and group stays Group0.
				eStatusChangeGroup group = eStatusChangeGroup.Group0;
				if(skillAction.content == eSKILL_CONTENT.delStatus0){
					group = eStatusChangeGroup.Group0;
					cancelStAdd = ene.statusMng.ClearStatusWithGroup(eStatusChangeGroup.Group0);
				}
				else if(skillAction.content == eSKILL_CONTENT.delStatus1){
					group = eStatusChangeGroup.Group1;
					cancelStAdd = ene.statusMng.ClearStatusWithGroup(eStatusChangeGroup.Group1);
				}
				else if(skillAction.content == eSKILL_CONTENT.delStatus2){
					group = eStatusChangeGroup.Group2;
					cancelStAdd = ene.statusMng.ClearStatusWithGroup(eStatusChangeGroup.Group2);
				}
				else if(skillAction.content == eSKILL_CONTENT.delStatus3){
					group = eStatusChangeGroup.Group3;
					cancelStAdd = ene.statusMng.ClearStatusWithGroup(eStatusChangeGroup.Group3);
				}
				else if(skillAction.content == eSKILL_CONTENT.delStatus4){
					group = eStatusChangeGroup.Group4;
					cancelStAdd = ene.statusMng.ClearStatusWithGroup(eStatusChangeGroup.Group4);
				}
				
				// 状態異常解除対象が存在する場合、
				// スキルで効果ありの状態異常の同グループ分解除のリクエストを送る
				if(cancelStAdd != null && cancelStAdd.Count > 0)
				{
					// However many statuses were cleared, only the first cleared id is logged.
					GetLogBattle().Add(request.logid, new SubBattleTurn(
						timespan,SubBattleTurn.eCommand.AddStatus,
						own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
						1,0,-1,0,null,skill.id,cancelStAdd[0]));
						
					timespan = timespan + TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS*speed);
				}
				else
				{
					// グループ指定の効果がない
					// 付与可能な状態異常取得
					entityStatusChange groupStatusEntity = dbStatusChange.instance.GetByGroup(group);
					// A miss (if drawMiss is set) is shown when nothing was cleared because the
					// content was not a clear, or when the group has no status entity. Otherwise
					// an AddStatus entry with value 0 is logged for the group's entity. Time
					// advances by actionTime in both cases.
					if(cancelStAdd == null || groupStatusEntity == null)
					{
						if(skillAction.drawMiss == 1){
							SubBattleTurn turn = new SubBattleTurn(timespan,SubBattleTurn.eCommand.MissStatus,
								own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
								0,0,0,0,null,skill.id);
							GetLogBattle().Add(request.logid, turn);
						}
					}else
					{
						GetLogBattle().Add(request.logid,
							new SubBattleTurn(timespan,SubBattleTurn.eCommand.AddStatus,own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
								0,0,-1,actionNo,null,skill.id,groupStatusEntity.id));
					}
					timespan = timespan + TimeSpan.FromSeconds(skill.actionTime*speed);
				}
			}
		}
		else
		{
			if(actionNo == 0 && skillAction.drawMiss == 1)
			{
				// ミス表示、いわゆる魔法汎用ミス
				SubBattleTurn turn = new SubBattleTurn(timespan,SubBattleTurn.eCommand.MissStatus,
					own.battle_index,eBATTLE_TARGET.TARGET0,eBATTLE_SIDE.DEFENCE,ene.battle_index,
					0,0,0,0,null,skill.id);
				GetLogBattle().Add(request.logid, turn);
				timespan = timespan + TimeSpan.FromSeconds(skill.actionTime*speed);
			}
		}
		
		// Every path that reaches this line returns true, misses included.
		return isNext;
	}
}
