/*
 * Handles item healing and support effects, a few fixed skill formulas, battle setup, and saving
 * and restoring battle state for a resumed battle. Each skill-calculation method follows the same
 * pattern. It reads the action selected by actionNo, computes a value and changes the work
 * objects. It then appends a SubBattleTurn to the battle log under request.logid and advances
 * timespan by a duration scaled by speed, so later log entries play after it. StartBattleExcec
 * fills friendWork, enemyWork and the shared state array (friends from slot 0, enemies from slot
 * 4), preloads effects and sound, and ends by choosing RESUME or APPEAR. BattleSave copies that
 * state into SubResumeParty, and BattleContinue writes it back onto the enemy work objects and the
 * UI.
 */
#define EARTH_RESUME

using System;
using System.Collections.Generic;
using Earth.Battle;
using UnityEngine;

//---------------------------------------------------
// 戦闘管理クラス
//---------------------------------------------------
public partial class svBattleMng : SingletonMonoBehaviour<svBattleMng>
{
    /// <summary>
    /// アイテムのスキル処理
    /// </summary>
    bool calcHealItemUse(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref paramRequestBattle request)
    {
        // Nothing in this method sets ret to false, so callers always get true.
        bool ret = true;
        entityTriggerSkillAction action = skill.GetSkillAction(actionNo);

		// If the content matches none of the three branches below, heal stays 0 before the random
		// spread is added and kind stays NONE.
		int heal = 0;
		eWORK_PARAM kind = eWORK_PARAM.NONE;

		// 作用率
		own.pmgc_rate = skill.GetValueRateWithLevel(actionNo, skillLv);

		// 作用加算値
		own.pmgc_add = skill.GetValueAddWithLevel(actionNo, skillLv);

		// 最大値*作用率+作用加算値*すでに増加しているアイテム使用率補正かけている。

		// 対象の最大HPをベースに回復。
		if (action.content == eSKILL_CONTENT.maxHpRate)
		{
		    kind = eWORK_PARAM.HP;
			// Max-HP based heal: for example, MAXHP 500, rate 0.1 and add 20 give 70, and ITEMPOW
			// 150 then gives 70 * 150 / 100 = 105; the integer division truncates.
			heal = (int)(ene.GetParam(eWORK_PARAM.MAXHP) * own.pmgc_rate + own.pmgc_add);
			heal = (heal * ene.GetParam(eWORK_PARAM.ITEMPOW)) / 100;
		}
		else if (action.content == eSKILL_CONTENT.hp)
		{
		    kind = eWORK_PARAM.HP;
			// The base here is the target's current HP times (hit rate - 1), plus the unscaled
			// action.valueAdd; for example, HP 200 and hit rate 1.5 give 100 + valueAdd before
			// ITEMPOW is applied.
			heal = (int)(ene.GetParam(kind) * (skill.GetHitRateWithLevel(actionNo, skillLv) - 1) + action.valueAdd);
			heal = (heal * ene.GetParam(eWORK_PARAM.ITEMPOW)) / 100;
		}
		else if (action.content == eSKILL_CONTENT.mp)
		{
		    kind = eWORK_PARAM.MP;
			// Same formula as the HP case, applied to the target's current MP.
			heal = (int)(ene.GetParam(kind) * (skill.GetHitRateWithLevel(actionNo, skillLv) - 1) + action.valueAdd);
			heal = (heal * ene.GetParam(eWORK_PARAM.ITEMPOW)) / 100;
		}

		// Random spread from 0 up to the rounded Widt value is added after the ITEMPOW scaling, so
		// the spread itself is not scaled by ITEMPOW.
		heal += Rand(0, Mathf.RoundToInt(action.Widt));

		// 回復したときの増加値取得.
        int healAdd = 0;
		// The callback runs for statuses that fire at UseItem. Only those whose etcValue equals
		// the skill's actionGroup and that have the EFFECTIVE kind count. Each one multiplies heal
		// in turn, while the flat additions are summed separately and added after all the
		// multipliers, so later rates never scale them.
		ene.statusMng.CheckInvoke(eStatusChangeTiming.UseItem, (StatusAddition stAdd, int p_kind)=>
			{
				StatusAddition st = ene.statusMng.GetStatusChangeData(stAdd.id);
				if (st != null && skill.actionGroup == st.entity.etcValue && st.entity.IsParam(eSTATUS_CHANGE_KIND.EFFECTIVE))
				{
					heal = EarthUtil.MulFToInt(heal, st.GetValueRate());
					healAdd += EarthUtil.CeilToInt(st.GetValueAdd());
				}
			}
		);
		// 加算
		heal += healAdd;

		// Negative results from the formulas or status rates become no heal rather than damage.
		if (heal < 0) { heal = 0; }

		if (kind == eWORK_PARAM.HP)//HP回復
		{
			// A target already at or above max HP is logged with a heal of 0, and its HP is left
			// as it was.
			if (ene.GetParam(eWORK_PARAM.HP) >= ene.GetParam(eWORK_PARAM.MAXHP))
			{
			    heal = 0;
			}

			// The heal is logged as a negative value on EffectiveHP, before HP is changed.
			GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveHP, own.battle_index, eBATTLE_TARGET.TARGET_SIGLE, eBATTLE_SIDE.FRIEND, ene.battle_index, -heal, 1, hitTarget: -1, actionIdx: actionNo, srcID: skill.id));

			// The HP branch waits TIME_DAMAGE, while the MP branch waits the skill's actionTime.
			timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE * speed);
			int val = ene.GetParam(kind) + heal;

			// Caps the result at MAXHP; for example, HP 480 + heal 50 with MAXHP 500 stores 500,
			// although the log shows 50.
			if (val > ene.GetParam(eWORK_PARAM.MAXHP))
			{
				val = ene.GetParam(eWORK_PARAM.MAXHP);
			}
			ene.SetParam(kind, val);
		}
		else//MP回復
		{
			//レスポンスデータに格納
			GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveMP, own.battle_index, eBATTLE_TARGET.TARGET_SIGLE, eBATTLE_SIDE.FRIEND, ene.battle_index, -heal, 1, srcID: skill.id));

			timespan += System.TimeSpan.FromSeconds(skill.actionTime * speed);
			int val = ene.GetParam(kind) + heal;

			// Caps the result at MAXMP; unlike the HP branch, there is no full-MP check, so the
			// logged value can exceed what is actually restored.
			if (val > ene.GetParam(eWORK_PARAM.MAXMP))
			{
				val = ene.GetParam(eWORK_PARAM.MAXMP);
			}
			ene.SetParam(kind, val);
		}
        return ret;
    }

	/// <summary>
	/// アイテムのスキル処理
	/// </summary>
	bool calcSupportItemUse(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		bool ret = true;
		// hit is computed for every content type, but only the status branch reads it.
		bool hit = true;
		entityTriggerSkillAction action = skill.GetSkillAction(actionNo);
		// アイテムなのでにかかり率を使う.
		// 属性補正
		int rand = Rand(0, 99);
		// Chance is the hit rate times the target's tolerance for the action's element, rounded;
		// for example, a product that rounds to 40 hits only when rand is below 40.
		own.hit_hit = Mathf.RoundToInt(skill.GetHitRateWithLevel(actionNo, skillLv) * ene.tolerance[(int)action.element]);
		hit = own.hit_hit > rand;

		if(action.content == eSKILL_CONTENT.status)
		{
			if(hit)
			{
				// 追加される状態異常セット.
				CreateAddStatusCommand(skill.id, action.statusId, (int)action.valueAdd, own, ene, ref timespan, speed, ref request);
			}
			// ミスステータスを出す.
			else if (actionNo == 0 && action.drawMiss == 1)
			{
				// A miss is shown only for the first action of the skill, and only when the
				// action's drawMiss flag is 1.
				SubBattleTurn turn = new SubBattleTurn(timespan, SubBattleTurn.eCommand.MissStatus, own.battle_index, eBATTLE_TARGET.TARGET_SIGLE, eBATTLE_SIDE.FRIEND, ene.battle_index, srcID: skill.id);
				GetLogBattle().Add(request.logid, turn);
				timespan += System.TimeSpan.FromSeconds((double)(skill.actionTime * speed));
			}
		}
		else if (action.content == eSKILL_CONTENT.Resurrect)
		{
			// Resurrection works only on a dead target; the AddStatus turn is logged first so the
			// revive plays after it.
			if (ene.IsDead())
			{
				{
					// 状態異常付加を表示する.
					SubBattleTurn tmp = new SubBattleTurn(time: timespan, command: SubBattleTurn.eCommand.AddStatus, srcIdx: ene.battle_index, targetType: eBATTLE_TARGET.TARGET_SIGLE, side: eBATTLE_SIDE.FRIEND, targetIdx: ene.battle_index, value: 1, num: 0, hitTarget: -1, actionIdx: actionNo, srcID: skill.id, dataID: action.statusId);
					GetLogBattle().Add(request.logid, tmp);
					// 表示倒したので少し後の処理にする。
					timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS * speed);
				}

				// 実際の復活は計算で。

				// 作用率0.1なら最大HPの10％復活。
				int healAdd = EarthUtil.MulFToInt(ene.GetParam(eWORK_PARAM.MAXHP), skill.GetValueRateWithLevel(actionNo, skillLv)) + EarthUtil.CeilToInt(skill.GetValueAddWithLevel(actionNo, skillLv));
				// For example, MAXHP 500, rate 0.1 and add 0.2 give 50 + ceil(0.2) = 51 HP on
				// revival.
				CreateResurrectionCommand(ene.battle_index, ref timespan, speed, ref request, healAdd);
				// Returns early, so nothing after the content branches runs for a revive.
				return true;
			}
			else
			{
				if (action.drawMiss == 1)
				{
					SubBattleTurn turn = new SubBattleTurn(timespan, SubBattleTurn.eCommand.MissStatus, own.battle_index, eBATTLE_TARGET.TARGET_SIGLE, eBATTLE_SIDE.FRIEND, ene.battle_index, srcID: skill.id);
					GetLogBattle().Add(request.logid, turn);
					timespan += System.TimeSpan.FromSeconds(skill.actionTime * speed);
				}
				// The only false result in this method: the resurrect item found a living target.
				return false;
			}
		}
		// ためゲージの増減
		else if (action.content == eSKILL_CONTENT.ChargedTime)
		{
			// The charge gauge change is handled entirely by ChargeGauge, which gets the same
			// timing and request references.
			ChargeGauge(skill, actionNo, skillLv, own, ene, ref timespan, speed, ref request);
			
		}
		// 状態異常付加解除
		else
		{
			// gr starts at Group0, so the lookup below has a group even when no delStatus branch
			// matched; in that case delGroup stays null.
			eStatusChangeGroup gr = eStatusChangeGroup.Group0;
			// 削除するステータスのグループが入る。
			List<string> delGroup = null;
			if (action.content == eSKILL_CONTENT.delStatus0)
			{
				delGroup = ene.statusMng.ClearStatusWithGroup(gr = eStatusChangeGroup.Group0);
			}
			else if (action.content == eSKILL_CONTENT.delStatus1)
			{
				delGroup = ene.statusMng.ClearStatusWithGroup(gr = eStatusChangeGroup.Group1);
			}
			else if (action.content == eSKILL_CONTENT.delStatus2)
			{
				delGroup = ene.statusMng.ClearStatusWithGroup(gr = eStatusChangeGroup.Group2);
			}
			else if (action.content == eSKILL_CONTENT.delStatus3)
			{
				delGroup = ene.statusMng.ClearStatusWithGroup(gr = eStatusChangeGroup.Group3);
			}
			else if (action.content == eSKILL_CONTENT.delStatus4)
			{
				delGroup = ene.statusMng.ClearStatusWithGroup(gr = eStatusChangeGroup.Group4);
			}

			// When statuses were removed, AddStatus is logged with value 1, hitTarget set to the
			// number removed, and the first removed id as dataID.
			if (delGroup != null && delGroup.Count > 0)
			{
				// 状態異常付加を表示する.
				SubBattleTurn tmp = new SubBattleTurn(time: timespan, command: SubBattleTurn.eCommand.AddStatus, srcIdx: own.battle_index, targetType: eBATTLE_TARGET.TARGET_SIGLE, side: eBATTLE_SIDE.FRIEND, targetIdx: ene.battle_index, value: 1, num: 0, hitTarget: delGroup.Count, actionIdx: actionNo, srcID: skill.id, dataID: delGroup[0]);

				GetLogBattle().Add(request.logid, tmp);
				// 表示倒したので少し後の処理にする。
				timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS * speed);
			}
			// そもそも対象になる状態異常が次の場合
			//	0 : かかっていない.
			//	1 : データがない.
			else
			{
				// Nothing was removed, so the group's status entry is fetched only to name it in
				// the log.
				entityStatusChange entityStatus = SingletonMonoBehaviour<dbStatusChange>.instance.GetByGroup(gr);

				// 処理できない場合＝＝miss出してもいいかも、スキルで扱っているけど
				if (delGroup == null || entityStatus == null)
				{
					if (action.drawMiss == 1)
					{
						SubBattleTurn turn = new SubBattleTurn(timespan, SubBattleTurn.eCommand.MissStatus, own.battle_index, eBATTLE_TARGET.TARGET_SIGLE, eBATTLE_SIDE.FRIEND, ene.battle_index, srcID: skill.id);
						GetLogBattle().Add(request.logid, turn);
					}
				}
				// 状態異常付加を表示する.
				else
				{
					// value 0, unlike the removal case above, marks that the target had nothing to
					// clear.
					SubBattleTurn tmp = new SubBattleTurn(time: timespan, command: SubBattleTurn.eCommand.AddStatus, srcIdx: own.battle_index, targetType: eBATTLE_TARGET.TARGET_SIGLE, side: eBATTLE_SIDE.FRIEND, targetIdx: ene.battle_index, value: 0, num:0, hitTarget: -1, actionIdx: actionNo, srcID: skill.id, dataID: entityStatus.id);
					GetLogBattle().Add(request.logid, tmp);
				}

				// 表示したので少し後の処理にする。
				timespan += System.TimeSpan.FromSeconds(skill.actionTime * speed);
			}
		}
		return ret;
	}

	/// <summary>
	/// スキルにより追撃回数カウント
	/// </summary>
	bool calcEtcSkill1(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		bool ret = true;
		// Damage is always 1; this skill exists to build up the follow-up count.
		int damage = 1;

		// 通常攻撃ではない.
		if (!skill.IsDefaultSkill())
		{
			// Only non-default skills raise the combo, so a plain attack logs the current count
			// without adding to it.
			ene.combo.AddCombo();
		}

		// The count passed is read after the increment; for example, a combo of 2 becomes 3 and 3
		// is logged.
		CreateAddDamageCommand(damage, ene.combo.GetComboCount(), own, ene, ref timespan, speed, ref request, skill, actionNo);

		return ret;
	}

	/// <summary>
    /// ダメージ用公式
    /// </summary>
	bool calcFixDamageSkill(entityTriggerSkill skill, int skillLv, int actionNo, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		bool ret = true;
		int damage = 0;

		entityTriggerSkillAction action = skill.GetSkillAction(actionNo);

		// 作用率補正加算合計値
		own.pmgc_rate = skill.GetValueRateWithLevel(actionNo, skillLv);
		// Rate and add are stored on own, where calc_damage_fix reads them with actValueSum.
		own.pmgc_add = skill.GetValueAddWithLevel(actionNo, skillLv);

		// actValueSum is the only content this formula handles; any other content returns false
		// without logging anything.
		if (action.content == eSKILL_CONTENT.actValueSum)
		{
			damage = svBattleMngCore.calc_damage_fix(own.actValueSum, own.pmgc_rate, own.pmgc_add);
			CreateAddDamageCommand(damage, ene.combo.GetComboCount(), own, ene, ref timespan, speed, ref request, skill, actionNo, 0);
		}
		else
		{
			ret = false;
		}

		return ret;
	}

	/// <summary>
	/// 名前基礎データをカウントします
	/// エネミー名にBOOK名を使うようになったので flag はいらなくなっている
	/// </summary>
	/// <returns>個数</returns>
	/// <param name="id">BookID</param>
	int GetNameKindNum(string id)
	{
		// An id never counted returns 0.
		if (nameKindDict.ContainsKey(id)) {
			return nameKindDict[id];
		}
		return 0;
	}
	/// <summary>
	/// 名前基礎データをカウントします
	/// </summary>
	/// <returns>個数</returns>
	/// <param name="id">BookID</param>
	int CreateNameKind(string id)
	{
		// 英字(複数サイズ) "A"-"Z"
		if (nameKindDict.ContainsKey(id)) {
			// Counts wrap at 27. The first call for an id stores 1 but returns 0; later calls
			// return 2, 3 and so on up to 26, then 0 and 1 after the wrap.
			nameKindDict[id]++;
			nameKindDict[id] %= 27;
			return nameKindDict[id];
		}
		nameKindDict.Add(id, 1);
		return 0;
	}

	/// <summary>
	/// バトル中の状態を設定する
	/// </summary>
	/// <param name="request">戦闘データオブジェクト</param>
	/// <param name="sceneID">シチュ追加位置</param>
	/// <param name="pBattle">SubBattleインスタンス</param>
	public void StartBattleExcec(paramRequestBattle request, System.TimeSpan sceneID, SubBattle pBattle)
	{
		// party is fetched from SubPartyMng with key 1, and the effect preloads and BattleSave
		// both use it.
		party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
		// INIT marks setup in progress until the mode is replaced at the end of this method.
		mode = eBATTLE_EXCEC_MODE.INIT;

		//戦闘直接制御インスタンスセット
		battle = pBattle;

		//チェンジシーンで戦闘を設定する
		this.sceneID = sceneID;

		//最終ターン解除
		isLastAttack = false;

		//スキル打ち込めるかFlag初期化
		inputSkillRush = true;

		//戦闘開始時イベント初期化
		InitBattleEndEvent();

		//プレイヤーと味方キャラ分ループ
		for (int i = 0; i < request.friend.Length; ++i)
		{
			// A clone of the incoming object is kept as the base copy from before level-up, while
			// the request object itself becomes the live work and points at that clone through
			// baseParam.
			if (request.friend[i] != null)
			{
				//ベースの味方ワーク初期化
				friendWorkBase[i] = new workObject();

				//レベルアップ前のワークオブジェクトを残す
				CloneWorkObject(out friendWorkBase[i], request.friend[i]);

				//味方初期化
				friendWork[i] = request.friend[i];

				//味方ワークにベースの味方ワークセット
				friendWork[i].baseParam = friendWorkBase[i];

				//プレイヤーと味方キャラデータスロットセット
				state[i + 0] = friendWork[i];

				//ステータス異常UI初期化
				foreach (StatusAddition value in friendWork[i].statusMng.status.Values)
				{
					// Re-shows icons for statuses the friend carries into the battle.
					if(value != null && value.entity != null && !string.IsNullOrEmpty(value.entity.iconId))
					{
						SubPartyUI.OnChangeStatus(this.partyNum, friendWork[i], value);
					}
				}
			}
			else
			{
				// Empty slots are nulled so a unit from an earlier battle cannot stay in the
				// arrays.
				friendWorkBase[i] = null;
				friendWork[i] = null;
				state[i + 0] = null;
			}
		}

		//------------------------------
		//アイテム取得量UP--{
		//------------------------------
		// mulutiの場合
		if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
		}
		// ソロの場合
		else
		{
			// In solo play, the ITEMUSE percentages of all members are multiplied together and
			// written back to every member. For example, 150 and 120 give 100*150/100 = 150, then
			// 150*120/100 = 180; each step truncates.
			int itemUseRate = 100;

			for (int unit = 0; unit < friendWorkBase.Length; ++unit)
			{
				if (friendWorkBase[unit] != null)
				{
					int useRate = friendWorkBase[unit].GetParam(eWORK_PARAM.ITEMUSE);
					itemUseRate = itemUseRate * useRate / 100;
				}
			}

			for (int unit = 0; unit < friendWorkBase.Length; ++unit)
			{
				if(friendWorkBase[unit] != null)
				{
					// Every base now holds the same combined rate, which GetItemCastRate depends
					// on when it reads the first non-null base.
					friendWorkBase[unit].SetParam(eWORK_PARAM.ITEMUSE, itemUseRate);
				}
			}
		}
		//------------------------------
		//}--アイテム取得量UP
		//------------------------------

		//レスポンスデータ作成
		response = new svBattleMng.paramResponseBattle();

		//戦う敵の数をカウント
		for (int i = 0; i < 4; ++i)
		{
			// Only the first four enemy ids are counted, and the count is added to the current
			// enemynum.
			if (request.enemyid[i] != null)
			{
				enemynum++;
			}
		}

		//ベースの敵ワークの初期化
		{
			int enemyCnt = 0;
			// Each enemy gets battle index ENEMY_0 + i and shares state slot i + 4 with its live
			// work object.
			for (int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
			{
				if (!string.IsNullOrEmpty(request.enemyid[i]))
				{
					//敵初期化
					enemy[i] = new workObject(eBATTLE_INDEX.ENEMY_0 + i, SingletonMonoBehaviour<dbMonster>.instance.Get(request.enemyid[i]));

					//レベルアップ前のワークオブジェクトを残す
					enemyWorkBase[i] = new workObject();
					CloneWorkObject(out enemyWorkBase[i], enemy[i]);

					//敵ワークオブジェクト格納
					enemyWork[i] = enemy[i];

					//敵ワークオブジェクトにベースの敵ワークオブジェクトを設置
					enemyWork[i].baseParam = enemyWorkBase[i];

					//プレイヤーと敵キャラデータスロットセット
					state[i + 4] = enemyWork[i];

					//敵カウントアップ
					enemyCnt++;
				}
				else
				{
					enemy[i] = null;
					enemyWorkBase[i] = null;
					enemyWork[i] = null;
					state[i + 4] = null;
				}
			}
			// Name letters are only assigned when there is more than one enemy; the counts start
			// fresh for each battle.
			if (enemyCnt > 1)
			{
				//--戦闘の名前リセット--
				nameKindDict.Clear();

				for (int i = 0; i < enemyWork.Length; i++)
				{
					if (enemyWork[i] != null)
					{
						// 名前基礎データのカウントを取得-
						enemyWork[i].nameKind = CreateNameKind(enemyWork[i].bookIdx);
						// A second enemy with the same book id gets 2, and any earlier one still
						// at 0 becomes 1. For example, A, A, B end up as 1, 2 and 0.
						if (enemyWork[i].nameKind == 2)
						{
							// 同じ敵で 2 体目の場合1体目を旧敵表示に書き換える-
							for (int Prev = 0; Prev < i; Prev++)
							{
								if (enemyWork[i].bookIdx == enemyWork[Prev].bookIdx)
								{
									if (enemyWork[Prev].nameKind == 0)
									{
										enemyWork[Prev].nameKind = 1;
									}
								}
							}
						}
					}
				}
				//--戦闘の名前リセット編集は此処まで--
			}
		}

		// バトルエフェクトのプリロードをここで行う
		if (party != null && party.effectManager != null)
		{
			// ダメージ時の死亡エフェクト
			party.effectManager.Load("ef_dead01", 20);

			// いつもどこかで使ってる
			party.effectManager.Load("ef_powerup01", 20);
			// These effects are preloaded for any battle, whatever skills the units have.
			party.effectManager.Load("ef_powerdown01", 20);
			party.effectManager.Load("ef_magic01", 20);
			party.effectManager.Load("ef_magic02", 20);

			// スキル（死亡後も発動する）
			party.effectManager.Load("ef_hit_kaishin", 20);
			party.effectManager.Load("ef_hit_tuukon", 20);

			// 位置補正サンプル用
			party.effectManager.Load("ef_linework", 20);

			// スキルカテゴリ関連
			foreach (var c in SingletonMonoBehaviour<dbTriggerSkill>.instance.dictSkillCategoryData)
			{
				// Every skill category's wait and wait-end effects are loaded, not only those of
				// the units present.
				party.effectManager.Load(c.Value.waitEffectName, 20);
				party.effectManager.Load(c.Value.waitEndEffectName, 20);
			}

			// 一応ポコッチと開けたときの中身も
			party.effectManager.Load("ef_treasure_appear1", 20);
			party.effectManager.Load("ef_treasure_appear2", 20);

			// プレイヤー側
			for (int i = 0; i < friendWork.Length; ++i)
			{
				if (friendWork[i] == null)
				{
					continue;
				}

				for (int j = 0; j < friendWork[i].ownSkillId.Count; j++)
				{
					string skillID = friendWork[i].ownSkillId[j];
					entityTriggerSkill entitySkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillID);
					// Each skill has two hit-effect slots, 0 and 1; empty names are skipped.
					for (int k = 0; k < 2; ++k)
					{
						string effName = entitySkill.GetHitEffectName(k);
						if (!string.IsNullOrEmpty(effName))
						{
							party.effectManager.Load(effName, 20);
						}
					}

					if (!string.IsNullOrEmpty(entitySkill.fireEffectId))
					{
						party.effectManager.Load(entitySkill.fireEffectId, 20);
					}
				}
			}

			// 敵側
			for (int i = 0; i < enemyWork.Length; ++i)
			{
				if (enemyWork[i] == null)
				{
					continue;
				}

				for (int j = 0; j < enemyWork[i].ownSkillId.Count; j++)
				{
					string skillID = enemyWork[i].ownSkillId[j];
					entityTriggerSkill entitySkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillID);
					for (int k = 0; k < 2; ++k)
					{
						string effName = entitySkill.GetHitEffectName(k);
						if (!string.IsNullOrEmpty(effName))
						{
							party.effectManager.Load(effName, 20);
						}
					}

					if (!string.IsNullOrEmpty(entitySkill.fireEffectId))
					{
						party.effectManager.Load(entitySkill.fireEffectId, 20);
					}
				}
			}

			//ボス死亡時に出すエフェクト
			if (pBattle.IsBossEvent())
			{
				// Boss death effects are loaded only for boss battles.
				party.effectManager.Load("ef_Boss_dead01", 20);
				party.effectManager.Load("ef_Boss_dead02", 20);
				party.effectManager.Load("ef_Boss_dead03", 20);
			}
		}

		//SEプリロード
		PreloadSEFromWork(friendWork);
		// Skill SE for both sides is preloaded under BTL_SKILL, which EndBattle releases.
		PreloadSEFromWork(enemyWork);

		//ローカルターン数リセット
		localTurn = 0;

		//前に格納したローカルターン数
		oldTurn = localTurn - 1;

		//------------------------------
		//戦闘モード設定 ( 打ち込み時はRESUMEで初期化 )（入り込み時にAPPEARで初期化 )
		//------------------------------
		if (SubResumeParty.instance.IsContinue())
		{
			// A resumed battle starts in RESUME, and BattleContinue later restores its state;
			// otherwise the battle starts in APPEAR.
			mode = eBATTLE_EXCEC_MODE.RESUME;
		} else {
			mode = eBATTLE_EXCEC_MODE.APPEAR;
		}
		//------------------------------
	}

	/// <summary>
	/// バトルモードを終了する
	/// </summary>
	public void EndBattle()
	{
		//---------------------------------------------
		//現在戦闘スキルSEプリロード解放
		//---------------------------------------------
		SingletonMonoBehaviour<SoundMng>.instance.PreloadUnload(eSOUND_PRELOAD_KIND.BTL_SKILL);
	}

	/// <summary>
	/// 戦闘前にスキルがらみのSEがあればプリロードしておく
	/// </summary>
	/// <param name="works">SEプリロードしたい選手</param>
	void PreloadSEFromWork(workObject[] works)
	{
		//データが入っていれば見ていく
		if (works != null)
		{
			// Preload is skipped for empty slots, units without a skill list, skills missing from
			// the database, and empty SE ids.
			string loopSe;

			//ワークリストに入っているキャラ分回す
			foreach (var work in works)
			{
				if (work == null || work.ownSkillId == null)
				{
					continue;
				}

				int skillCount = work.ownSkillId.Count;

				//ワークが持っているスキルを回す
				for (int i = 0; i < skillCount; ++i)
				{
					entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(work.ownSkillId[i]);

					if (skill == null || skill.seId == null )
					{
						continue;
					}

					int seCount = skill.seId.Length;

					// スキルが持っているSEを回す
					for (int k = 0; k < seCount; ++k)
					{
						loopSe = skill.seId[k];
						if (!string.IsNullOrEmpty(loopSe))
						{
							SingletonMonoBehaviour<SoundMng>.instance.Preload(eSOUND_PRELOAD_KIND.BTL_SKILL, loopSe);
						}
					}
				}
			}
		}
	}



	/// <summary>
	/// 戦闘情報を保存して打ち込む
	/// </summary>
	void BattleSave()
	{
		//打ち込み中は保存しない。
		if (SubResumeParty.instance.IsContinue())
		{
			// While a resume is in progress, saving is skipped so the data being restored is not
			// overwritten.
			return;
		}

		SubResumeParty resume = SubResumeParty.instance;

		// 打ち込みポイントを戦闘中に設定
		if (resume.battleTiming == SubResumeParty.Timing.BeforeBattle)
		{
			// Only the BeforeBattle timing moves to PlayingBattle; any other timing is kept.
			resume.battleTiming = SubResumeParty.Timing.PlayingBattle;
		}
		
		resume.time = SingletonMonoBehaviour<svProgressMng>.instance.GetTime();
		
		workObject[] friend = party.GetFriendworks();

		//----------
		//プレイヤーと味方全員の残りHPを取得
		//----------
		for (int i = 0; i < friend.Length; ++i)
		{
			workObject work = friend[i];
			if (work != null)
			{
				// Friend HP is stored by slot index, and empty slots keep the values from earlier
				// saves.
				resume.hp[i] = work.hp;//仲間HP格納
			}
		}

		//味方統括ステータス異常取得
		for (int i = 0; i < friend.Length; ++i)
		{
			workObject work = friend[i];
			if (work != null)
			{
				resume.status[i] = work.statusMng.status;//味方状態異常格納
				resume.doActionArray[i] = work.doAction;   //スキル入力情報格納
			}
		}
		

		//アイテムスキル再使用カウンタ取得
		WindowUIContinueData continueData = WindowUIContinueData.StoreContinueData();
		// Per-character item gauge data is stored by index from the UI snapshot.
		for (int i = 0; i < continueData.charaDatas.Length; i++)
		{
			resume.skillGauge[i] = continueData.charaDatas[i];
		}

		for (int i = 0; i < resume.enemiesId.Length; i++)
		{
			if ((i < party.m_enemies.Count) && (party.m_enemies[i] != null))
			{
				// Every slot of enemiesId is written, with an empty string where there is no
				// enemy.
				resume.enemiesId[i] = party.m_enemies[i].GetWorkObject().name;
			}
			else
			{
				resume.enemiesId[i] = string.Empty;
			}
		}

		// エネミーの呼応ガウントをセットして保存。
		for (int i = 0; i < party.m_enemies.Count; i++)
		{
			// callFlag is indexed by position in party.m_enemies, which BattleContinue reads back
			// with the enemyWork index.
			if (party.m_enemies[i].GetWorkObject() != null)
			{
				resume.callFlag[i] = party.m_enemies[i].GetWorkObject().callFlag;
			}
			else
			{
				resume.callFlag[i] = 0;
			}
		}

		workObject[] enemies = this.enemyWork;

		//----------
		//敵の残りHPを取得
		//----------
		for (int i = 0; i < enemies.Length; ++i)
		{
			workObject work = enemies[i];

			if (work != null)
			{
				resume.enemyHp[i] = work.hp;//敵HP格納
				resume.statusEnemy[i] = work.statusMng.status;//敵状態異常格納
				resume.doActionEnemyArray[i] = work.doAction;//敵スキル入力情報格納
				// The combo count and stack are saved so follow-up counts carry across a resume.
				resume.comboNum[i] = work.combo.num;
				resume.comboStack[i] = work.combo.stackNum;
			}
		}

		//敵統括アイテムスキル再使用カウンタ取得
		for (int i = 0; i < continueData.enemyUIData.enemies.Count; i++)
		{
			// The gauge for enemy i is keyed by ENEMY_0 + i, and missing keys keep the old values.
			eBATTLE_INDEX battle_index = (eBATTLE_INDEX)((int)eBATTLE_INDEX.ENEMY_0 + i);
			if (continueData.enemyUIData.enemies.ContainsKey(battle_index))
			{
				resume.enemySkillGauge[i] = continueData.enemyUIData.enemies[battle_index];
			}
		}

		//状態配列
		for (int i = 0; i < resume.order_point.Length; ++i)
		{
			if (state[i] != null)
			{
				// Turn order data is saved for every state slot, friends and enemies alike.
				resume.order_point[i] = state[i].order_point;
				resume.wait_turn[i] = state[i].wait_turn;
			}
		}


		resume.action_order = actionUnit;//行動配列番号格納

		resume.localTurn = localTurn;//残りターンカウンタ格納

		resume.firstAttackKind = firstAttackKind;//ファーストタイプ格納

		//味方フォーカス格納
		if (friend[0] != null)
		{
			// Only the focus of slot 0 on each side is saved; on restore, eAtkTarget is applied to
			// every enemy.
			resume.fAtkTarget = (int)friend[0].afterSkillTarget;
		}

		//敵フォーカス格納
		if (enemyWork[0] != null)
		{
			resume.eAtkTarget = (int)enemyWork[0].afterSkillTarget;
		}

		resume.aiKeyCount = battle.aiKeyCount;
		resume.itemUIRecast = continueData.itemUIDatas;

#region // 復活の石で使うアイテムの持ち物対応
		entityProgress progress = SingletonMonoBehaviour<dbProgress>.instance.Get(partyNum);
		if (progress != null)
		{
			// The saved item counts are replaced by the current bag contents whenever the progress
			// entry exists.
			resume.item.Clear();
			if (progress.baggageItems != null)
			{
				foreach (KeyValuePair<string, infoItem> kvpItem in progress.baggageItems)
				{
					resume.item.Add(kvpItem.Key, kvpItem.Value.num);
				}
			}
		}
#endregion

		// Writes the resume data; the battle event is cleared only after the save.
		SubResumeParty.instance.Save();

		//戦闘開始イベント初期化
		SubResumeParty.instance.battleEvent = null;

	}

	/// <summary>
	/// 戦闘打ち込み情報取得 ( 味方HP、与えた状態異常、行動入力、味方狙いキャラクター、敵キャラ)
	/// </summary>
	public void BattleContinue()
	{
		workObject[] enemies = enemyWork;//敵作業データ
		SubResumeParty resume = SubResumeParty.instance;//打ち込み機能

		//----------
		//敵の残りHPを格納
		//----------
		for (int i = 0; i < enemies.Length; ++i)
		{
			workObject work = enemies[i];
			if (work != null)
			{
				string loopID;
				// Values are written into the enemy work objects made by StartBattleExcec, so it
				// must run first with the same enemy slots.
				work.hp = resume.enemyHp[i];//HP格納
				work.callFlag = resume.callFlag[i];//敵の呼応ガウント数値格納
				work.combo.num = resume.comboNum[i];
				work.combo.stackNum = resume.comboStack[i];
				work.afterSkillTarget = (eBATTLE_INDEX)resume.eAtkTarget;//フォーカスの協力位置格納

				// セーブしたステータスを持っていないことがあるっぽい
				if (resume.statusEnemy[i] != null)
				{
					// The status list is rebuilt from the save: it is cleared, each id is added
					// with its rank, count, rank and id are copied, and the entity is reloaded
					// from the database.
					work.statusMng.status.Clear();//ステータス消す
					foreach (KeyValuePair<string, StatusAddition> kvp in resume.statusEnemy[i])//ステータス異常格納
					{
						loopID = kvp.Key;
						work.statusMng.Add(loopID, kvp.Value.rank);
						work.statusMng.status[loopID].count = kvp.Value.count;
						work.statusMng.status[loopID].rank = kvp.Value.rank;
						work.statusMng.status[loopID].id = kvp.Value.id;
						work.statusMng.status[loopID].entity = SingletonMonoBehaviour<dbStatusChange>.instance.Get(loopID);

						// ルーフェクトのロード
						entityStatusChange entityStatus;//状態異常データ
						// For each restored status found in the database, its loop effect for the
						// saved rank is loaded and played on the enemy's character.
						if (SingletonMonoBehaviour<dbStatusChange>.instance.Get(kvp.Value.id, out entityStatus))
						{
							var loopEffect = entityStatus.GetLoopEffect(kvp.Value.rank);

							party.effectManager.Load(loopEffect, 20); // 一応プリロードも
							var subChara = party.GetEnemyFromIndex(i);
							if (subChara != null && !string.IsNullOrEmpty(loopEffect))
							{
								var effEnt = SingletonMonoBehaviour<dbEffect>.instance.Get(loopEffect);
								Vector3 pos = subChara.GetDefaultEffectPosition(loopEffect);
								ParticleController partProc;

								// When basePos is 5 and a node name is set, the effect is attached
								// to that child transform at zero offset; otherwise it plays at
								// the default world position.
								if (effEnt != null && effEnt.basePos == 5)
								{
									if (!string.IsNullOrEmpty(effEnt.nodeName))
									{
										partProc = party.PlayEffect(loopEffect, Vector3.zero, 1f, subChara.transform.FindChild(effEnt.nodeName));
									}
									else
									{
										partProc = party.PlayEffect(loopEffect, pos, 1f, null);
									}
								}
								else
								{
									partProc = party.PlayEffect(loopEffect, pos, 1f, null);
								}

								SubChara.StatusEffect statusEffect = new SubChara.StatusEffect();
								statusEffect.effect = partProc;
								statusEffect.priority = entityStatus.effectPriority;
								statusEffect.rank = kvp.Value.rank;

								// The restored effect is registered under the status id, which
								// lets the character manage it like a status added during play.
								subChara.effectDict.Add(loopID, statusEffect);
								subChara.SetActiveStatusEffect(true);
							}
						}
					}
				}

				if (resume.doActionEnemyArray[i] != null)
				{
					for (int j = 0; j < resume.doActionEnemyArray[i].Length; ++j)
					{
						// Saved action patterns are copied element by element into the existing
						// doAction array.
						work.doAction[j] = resume.doActionEnemyArray[i][j];//アクションパターン格納
					}
				}

				//ステータス異常UI初期化
				foreach (StatusAddition value in work.statusMng.status.Values)
				{
					if (value != null && value.entity != null && !string.IsNullOrEmpty(value.entity.iconId))
					{
						// Status icons are refreshed after the status list has been rebuilt.
						SubPartyUI.OnChangeStatus(this.partyNum, work, value);
					}
				}
			}
		}


		for (int i = 0; i < resume.order_point.Length; ++i)
		{
			if (this.state[i] != null)
			{
				// Order points and wait turns are restored for every state slot that holds a unit.
				this.state[i].order_point = resume.order_point[i];
				this.state[i].wait_turn = resume.wait_turn[i];
			}
		}


		actionUnit = resume.action_order;//行動配列番号を格納

		localTurn = resume.localTurn;//残りターンカウンタ格納

		firstAttackKind = resume.firstAttackKind;//ファーストタイプ格納

		battle.aiKeyCount = resume.aiKeyCount;//AIカウント格納


		//敵の死亡を反映
		for (int i = 0; i < enemies.Length; i++)
		{
			if (enemies[i] == null) continue;
			SubChara subChara = this.party.GetSubCharaFromBattleID(enemies[i].battle_index);
			// Dead enemies are hidden, made transparent, removed from targeting and marked killed
			// in the UI; living ones get their HP and status display resynced.
			if (enemies[i].IsDead())
			{
				if (subChara != null)
				{
					subChara.SetDeadFlag(true);
					subChara.StopAlphaAnim();
					subChara.SetAlpha(0f);
					subChara.SetVisible(false);
					subChara.SetShadowVisible(false);
					subChara.isFadeOut = true;
					SubPartyUI.IgnoreTargetCursor(this.party.partyNum, subChara.index);
					SubPartyUI.KillCharacter(this.party.partyNum, subChara.index);
					subChara.skillOrderEffect.Clear();
				}
			}
			else
			{
				SubPartyUI.SyncEnemyHpFromWork(this.party.partyNum, subChara.index);
				SubPartyUI.UpdateEnemyStatus(this.party.partyNum, subChara.index);
			}
		}
	}

	/// <summary>
	/// 戦闘の状態を取得
	/// </summary>
	/// <returns>戦闘の状態</returns>
	public eBATTLE_EXCEC_MODE GetExcecMode()
	{
		return mode;
	}

	/// <summary>
	/// モードを強制的に止める
	/// </summary>
	public void SetOverKill()
	{
		// Switching to EXCEC stops the current mode and forces the execution state.
		mode = eBATTLE_EXCEC_MODE.EXCEC;
	}

	public workObject GetWorkObject(eBATTLE_INDEX kind)
	{
		if (state == null)
		{
			return null;
		}

		// Only slots 0 to 7 are valid: friends from 0 and enemies from 4.
		if (kind < 0 || 8 <= (int)kind)
		{
			return null;
		}

		return state[(int)kind];
	}

	/// <summary>
	/// アイテム回数の比率計算
	/// </summary>
	/// <returns>アイテムの回数比率</returns> 
	public float GetItemCastRate()
	{
		int itemUseRateRaw = 100;// 生のアイテム取得量UP%を格納
		// -1 stands for solo play, and it is kept if multiplayer gives no battle index.
		eBATTLE_INDEX mine = (eBATTLE_INDEX)(-1);

		// mulutiの場合
		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			mine = SingletonMonoBehaviour<SubPartyMng>.instance.connect.GetMyBattleIndex();
		}

		if (mine == (eBATTLE_INDEX)(-1))
		{
			// とりあえずソロ
			for (int unit = 0; unit < friendWorkBase.Length; ++unit)
			{
				if (friendWorkBase[unit] != null)
				{
					// In solo play, the first non-null base is enough, because StartBattleExcec
					// wrote the same combined rate to every base.
					itemUseRateRaw = friendWorkBase[unit].GetParam(eWORK_PARAM.ITEMUSE);
					break;
				}
			}
		}
		else
		{
			// In multiplayer, only the local player's own character rate is used.
			if (eBATTLE_INDEX.FRIEND_0 <= mine && mine <= eBATTLE_INDEX.ENEMY_0)
			{//マルチ。自分の入力キャラクターのみ	
				if (friendWorkBase[(int)mine] != null)
				{
					itemUseRateRaw = friendWorkBase[(int)mine].GetParam(eWORK_PARAM.ITEMUSE);
				}
			}
		}

		//アイテム取得量の割合が0%以下だったら1に設置
		if (itemUseRateRaw <= 0)
		{
			// A zero or negative rate becomes 1, which prevents division by zero in the return
			// below.
			itemUseRateRaw = 1;
		}

		//UP効果のアイテム回数を割合にして返す
		return 100f / itemUseRateRaw;
	}

	/// <summary>
	/// Each status damage entry is applied separately: values of 0 or more become damage, negative
	/// values become heals of the opposite sign.
	/// </summary>
	void CalcAndCreateStatusDamage(workObject own, eStatusChangeTiming timing, ref TimeSpan timespan, float speed, ref paramRequestBattle request)
	{
		List<int> damageList = own.CalcHpDamage(timing);
		for(int i = 0; i < damageList.Count; ++i)
		{
			if(damageList[i] >= 0)
			{
				CreateAddDamageCommand(damageList[i], 0, own, own, ref timespan, speed, ref request);
			}
			else
			{
				CreateHealCommand(-damageList[i], own, own, ref timespan, speed, ref request);
			}
		}

		// Revival is only checked for a dead unit with a DEATH-kind status at this timing; on a
		// successful roll it gets MAXHP times the rate plus the truncated add.
		List<StatusAddition> toReviveList = own.statusMng.GetStatusAdditionTiming(timing);
		for (int i = 0; i < toReviveList.Count; ++i)
		{
			// 死んでいないと復帰チェックされない
			if (own.IsDead() && toReviveList[i].entity.IsParam(eSTATUS_CHANGE_KIND.DEATH))
			{
				if (RandPercent(toReviveList[i].GetRate()))
				{
					int healAdd = EarthUtil.MulFToInt(own.GetParam(eWORK_PARAM.MAXHP), toReviveList[i].GetValueRate()) + (int)toReviveList[i].GetValueAdd();
					CreateResurrectionCommand(own.battle_index, ref timespan, speed, ref request, healAdd);
				}
			}
		}
	}

	/// <summary>
	/// スキルでダメージを受けるか選択する。
	/// </summary>
	void CalcAndCreateStatusDamageAfterActionAndSkill(workObject own, ref TimeSpan timespan, float speed, ref paramRequestBattle request, bool useSkill = false)
	{
        // 行動後のステータス計算
		List<int> damageList = own.CalcHpDamage(eStatusChangeTiming.AfterAction);

		// 自身スキル使用時のステータス計算
		List<int> useSkillDamageList;
		// UseSkill statuses add to the list only when the unit actually used a skill.
		if (useSkill)
		{
			// スキルを使用した場合のみ計算する
			useSkillDamageList = own.CalcHpDamage(eStatusChangeTiming.UseSkill);
		}
		else
		{
			// 空リストで計算なしとする
			useSkillDamageList = new List<int>();
		}

		damageList.AddRange(useSkillDamageList);

		// ボス対策のためダメージと回復の合算を回して処理しなおす-
		int damageSum = 0;
		int healSum = 0;
		// For example, [30, -20, 10] sums to 40 damage and -20 heal; the heal of 20 is applied
		// first, then the damage of 40.
		for (int i = 0; i < damageList.Count; ++i)
		{
			int damage = damageList[i];
			if (damage >= 0)
			{
				damageSum += damage;
			}
			else
			{
				healSum += damage;
			}
		}

		// 回復があれば回復を行う
		if (healSum < 0)
		{
			CreateHealCommand(-healSum, own, own, ref timespan, speed, ref request);
		}

		// ダメージがあれば毒ダメージを行う
		if (damageSum > 0)
		{
			// Friends take no status damage on the last attack; enemies always do.
			if (isLastAttack == false || own.isEnemy == true)
			{
				CreateAddDamageCommand(damageSum, 0, own, own, ref timespan, speed, ref request);
			}
		}
	}

	/// <summary>
	/// ユニットの回復を作ります
	/// </summary>
	void CreateHealCommand(int heal, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref paramRequestBattle request, int actionNo = 0)
	{
		// HP is capped at maxhp before logging, but the log shows the full requested heal as a
		// negative value, with no source skill id.
		ene.hp += heal;
		if (ene.hp > ene.maxhp)
		{
			ene.hp = ene.maxhp;
		}
		GetLogBattle().Add(request.logid, new SubBattleTurn(time: timespan, command: SubBattleTurn.eCommand.EffectiveHP, srcIdx: own.battle_index, targetType:eBATTLE_TARGET.TARGET_SIGLE, side: eBATTLE_SIDE.ENEMY, targetIdx: ene.battle_index, value: -heal, num: 1, hitTarget: -1, actionIdx: actionNo, srcID: string.Empty));
		// 表示したので少し後の処理にする。
		timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS * speed);
	}
}
