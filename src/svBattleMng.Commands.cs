/*
 * Turns attack results into timed battle-log entries for hits, reflection, absorption, death,
 * status changes and revival. The two damage entry points split raw damage into the part dealt to
 * the target and the parts reflected or absorbed, and pass each part to CreateAddDamageCommand.
 * That method applies the HP loss and logs it, and on a kill calls CreateDeadCommand and, for
 * enemies, DeadEvent. Each method adds SubBattleTurn entries under request.logid at the current
 * timespan and then advances it by a delay scaled by speed, so callers must thread the same ref
 * timespan through the chain to keep entries in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


// 戦闘管理クラス
public partial class svBattleMng : SingletonMonoBehaviour<svBattleMng>
{
    // 攻撃ダメージ予約(反射分と吸収分をダメージから差し引く)
    public void CreateAddDamageCommandWithRefAbs(int damage, int combo, int refRate,int absRate, entityTriggerSkill skill, int actionNo, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request, int dmgStep = 0)
    {
        // 反射分
        int refDamage = 0;
        //吸収分
        int absDamage = 0;

        // 反射・吸収(陣営が異なる場合)
        if (own.isEnemy != ene.isEnemy)
        {
            // 反射ダメージ
            refDamage = damage * refRate / 100;
            // Reflection is taken from the full damage first and absorption from what is left;
            // e.g. damage 200, refRate 25, absRate 50 gives refDamage 50, then damage 150,
            // absDamage 75, and the target takes 75. Integer division truncates, so small hits can
            // reflect or absorb 0.
            damage -= refDamage;
            // 吸収ダメージ
            absDamage = damage * absRate / 100;
            damage -= absDamage;
        }

        // ダメージを保存しておく
        own.actValue = damage;
        //ダメージの合計を保存しておく
        own.actValueSum += damage;

        // Three cases: positive damage is a normal hit; a true zero with nothing reflected or
        // absorbed still logs a zero hit; anything else (everything diverted, or negative input)
        // logs a zero hit with a substitute skill so the target shows no damage.
        if (damage > 0)
        {
            // 敵にダメージを追加
            CreateAddDamageCommand(damage, combo, own, ene, ref timespan, speed, ref request, skill, actionNo, dmgStep);
            ene.isHit = true;
        }
        else if (damage == 0 && refDamage == 0 && absDamage == 0)
        {
            // The zero-damage command is still issued because the display of this hit is driven by
            // the log entry. actionNo is passed as 0 here.
            //ダメージが0でも必要なので自身のログ経由で表示処理をしないといけない

            CreateAddDamageCommand(damage, combo,own, ene, ref timespan, speed, ref request, skill, 0, dmgStep);
            // The target is marked as not hit even though an entry was logged.
            ene.isHit = false;
        }
        else
        {
            // 与ダメージを0に維持する
            entityTriggerSkill defskill = skill;
            // A skill that is not of AFFECT type is replaced by the GAMEDEFINE.REF_SKILL_ID skill
            // for display. A null skill stays null.
            if (defskill != null && defskill.atkType != eSKILL_ATK_TYPE.AFFECT)
            {
                defskill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GAMEDEFINE.REF_SKILL_ID);
            }
            // Combo and dmgStep are forced to 0 for this substitute entry.
            CreateAddDamageCommand(0, 0, own, ene, ref timespan, speed, ref request, defskill, actionNo, 0);
        }

        // 反射攻撃
        if (refDamage != 0)
        {
            // 反射関連を表示するコマンドを追加
            // Miss文言は下に載ってしまうので差し込む場合は動作を調整すること。
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, ene.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, own.battle_index, -absDamage, 0, 0, 0, "RPT_BATTLE_REFLECT", string.Empty, string.Empty, 0, false, 0));
            // The message delay is added before the self-damage so the reflected hit is logged
            // after the message.
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_MSG * speed);

            // 自分にダメージを追加

            entityTriggerSkill defskill = skill;
            if (defskill != null && defskill.atkType != eSKILL_ATK_TYPE.AFFECT)
            {
                defskill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GAMEDEFINE.REF_SKILL_ID);
            }
            // Reflected damage uses own as both attacker and defender, so it goes through the
            // normal damage path and can kill the attacker.
            CreateAddDamageCommand(refDamage, 0, own, own, ref timespan, speed, ref request, defskill, actionNo, 0);
            // isHit is set on the attacker here because it took the reflected hit.
            own.isHit = true;
        }

        // 吸収攻撃
        if (absDamage != 0)
        {
            // 吸収関連を表示するコマンドを追加
            // Miss文言は下に載ってしまうので差し込む場合は動作を調整すること。
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, ene.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, own.battle_index, -absDamage, 0, 0, 0, "RPT_BATTLE_ABSORB", string.Empty, string.Empty, 0, false, 0));
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_MSG * speed);

            // 吸収分の HP 変化を記録
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveHP, ene.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, -absDamage, 1, -1, actionNo, null, skill.id));
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE * speed);

            // 吸収分を回復
            ene.hp += absDamage;
            // The target's HP goes up by the absorbed amount but never above maxhp; e.g. hp 90,
            // maxhp 100, absDamage 30 gives 100.
            if (ene.hp > ene.maxhp) ene.hp = ene.maxhp;
        }
    }



    // 攻撃ダメージ予約(吸収分のみダメージから差し引き、反射分はそのまま返す)
    public void CreateAddDamageCommandWithDmgRefAbs(int damage, int combo, int refRate, int absRate, entityTriggerSkill skill, int actionNo, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request, int dmgStep = 0)
    {
        // 反射分
        int refDamage = 0;
        //吸収分
        int absDamage = 0;

        // 反射・吸収(陣営が異なる場合)
        if (own.isEnemy != ene.isEnemy)
        {
            // 反射ダメージ
            refDamage = damage * refRate / 100;
            // 吸収ダメージ
            absDamage = damage * absRate / 100;
            // Unlike the method above, reflection is not removed from the damage. Only absorption
            // reduces what the target takes, and the reflected part is dealt to the attacker as
            // extra damage. Example: damage 200, refRate 25, absRate 50 gives refDamage 50 and
            // absDamage 100; the target takes 100 and the attacker 50.
            damage -= absDamage;
        }

        // ダメージを保存しておく
        own.actValue = damage;
        //ダメージの合計を保存しておく
        own.actValueSum += damage;

        if (damage > 0)
        {
            // 敵にダメージを追加
            CreateAddDamageCommand(damage, combo, own, ene, ref timespan, speed, ref request, skill, actionNo, dmgStep);
            ene.isHit = true;
        }
        else if (damage == 0 && refDamage==0 && absDamage == 0)
        {
            //ダメージが0でも必要なので自身のログ経由で表示処理をしないといけない

            CreateAddDamageCommand(damage, combo, own, ene, ref timespan, speed, ref request, skill, 0, dmgStep);
            ene.isHit = false;
        }
        else
        {
            // 与ダメージを0に維持する
            entityTriggerSkill defskill = skill;
            if (defskill != null && defskill.atkType != eSKILL_ATK_TYPE.AFFECT)
            {
                defskill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GAMEDEFINE.REF_SKILL_ID);
            }
            CreateAddDamageCommand(0, 0, own, ene, ref timespan, speed, ref request, defskill, actionNo, 0);
        }

        // 反射攻撃
        if (refDamage != 0)
        {
            // 自分にダメージを追加
            entityTriggerSkill defskill = skill;
            if (defskill != null && defskill.atkType != eSKILL_ATK_TYPE.AFFECT)
            {
                defskill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(GAMEDEFINE.REF_SKILL_ID);
            }
            // No reflect message is logged in this variant, and the attacker's isHit is left
            // unchanged.
            CreateAddDamageCommand(refDamage, 0, own, own, ref timespan, speed, ref request, defskill, actionNo, 0);
        }

        // 吸収攻撃
        if (absDamage != 0)
        {

            // 吸収分の HP 変化を記録
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveHP, ene.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, -absDamage, 1, -1, actionNo, null, skill.id));
            // No absorb message is logged in this variant, only the HP-change entry and the
            // recovery.
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE * speed);

            // 吸収分を回復
            ene.hp += absDamage;
            if (ene.hp > ene.maxhp) ene.hp = ene.maxhp;
        }
    }

    // 死亡イベント処理
    void DeadEvent(workObject own, workObject ene, entityTriggerSkill skill, ref int deadKind, ref System.TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request) {
        // Runs after an enemy drops to 0 HP. It checks the enemy's own skills for a
        // death-triggered battle event or an after-death form change, and if every enemy is down
        // it records the final blow. deadKind is passed by ref so the caller sees a change to 4
        // (overkill).
        bool isSkipMetamoCmd = false;
        bool isBattleEvent = false;
        entityTriggerSkill defskill = null;

        // An AFTER_DEAD skill only sets the flag and the scan continues. The first skill with a
        // DEAD-timing event stops the loop, which leaves defskill pointing at that skill.
        for (int i=0;i<ene.ownSkillId.Count;i++)
        {
            defskill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ene.ownSkillId[i]);
            if (defskill.atkType == eSKILL_ATK_TYPE.AFTER_DEAD)
            {
                // 【処刑人】残Ａ＞死亡時
                isSkipMetamoCmd = true;
            }
            else if(GetEventTiming(defskill,svBattleMng.eEventTiming.DEAD)!=null)
            {
                isBattleEvent = true;
                break;
            }
        }

        if (isBattleEvent && defskill!=null)
        {
            string battleEvent = GetEventTiming(defskill, svBattleMng.eEventTiming.DEAD);

            // A skill with a damageSeId only reserves a battle-end event. Otherwise the enemy is
            // held at HP 1 and a BattleEvent entry is logged, with the event string also stored on
            // SubResumeParty.
            if (!string.IsNullOrEmpty(defskill.damageSeId))
            {
                // 災禍の類
                ReserveBattleEndEvent(battleEvent);
            }
            else
            {
                ene.SetParam(eWORK_PARAM.HP, 1);

                // SubBattleScene OnNextHit()に渡す用
                SubResumeParty.instance.battleEvent = battleEvent;

                GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.BattleEvent, ene.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, 1, 0, 0, 0, battleEvent));
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_ACTION * speed);
            }

            // 直近の EffectiveHP の bit 0x2 を落とす
            List<SubBattleTurn> lstBattleTurn = GetLogBattle().GetBattleLog(request.logid);
            if (lstBattleTurn != null)
            {
                for (int j = lstBattleTurn.Count - 1; j >= 0; j--)
                {
                    SubBattleTurn tmp = lstBattleTurn[j];
                    if (tmp != null)
                    {
                        if (tmp.command == SubBattleTurn.eCommand.EffectiveHP)
                        {
                            if (tmp.defender == ene.battle_index)
                            {
                                if ((tmp.value2 & 0x2) != 0)
                                {
                                    tmp.value2 = tmp.value2 & ~0x2;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        // 表示形態変更
        else if(isSkipMetamoCmd)
        {
            // With an after-death skill and no event, the enemy is kept at HP 1 and a form-change
            // command is logged. The wipe-out check below is then skipped.
            ene.SetParam(eWORK_PARAM.HP, 1);
            // 表示形態変更
            CreateMetamoCommand(ene, ref timespan, speed, ref request);
        }

        // 全滅したか
        if (!isSkipMetamoCmd)
        {
            // Counts enemy slots with HP above 0 and ignores null slots.
            int aliveNum = 0;
            for (int i = 0; i < enemyWork.Length; i++)
            {
                if (enemyWork[i] == null) continue;
                if (enemyWork[i].GetParam(eWORK_PARAM.HP) > 0) aliveNum++;
            }
            if (aliveNum == 0 && battle != null)
            {
                // Overkill (4) applies only when a player-side unit lands the final blow with a
                // non-default skill on an enemy that is not IsMetamo. All other final blows count
                // as complete defeat (2).
                if (!own.isEnemy && skill != null && !skill.IsDefaultSkill() && !ene.IsMetamo())
                {
                    deadKind = 4;   // オーバーキル
                    ene.isOverkill = true;
                }
                else
                {
                    deadKind = 2;   // 完全撃破
                }

                // Marks the battle-level and per-enemy last-attack flags before the LastAttack
                // entry is logged.
                isLastAttack = true;
                ene.isLast = true;

                GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.LastAttack, own.battle_index, 
                    eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, 0, deadKind));
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_MIN * speed);
            }
        }
    }

    // 敵ダメージ予約
    public void CreateAddDamageCommand(int damage, int combo, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request, entityTriggerSkill skill = null, int actionNo = 0, int dmgStep = 0)
    {
        // ダメージが負ならゼロにする
        if(damage < 0)
        {
            damage = 0;
        }

        // With no party, nothing is logged and no HP changes. The damage has already been clamped
        // to at least 0.
        if (party == null) return;

        if (party != null) party.resultData.CheckBattleMission(party.GetSubCharaFromBattleID(ene.battle_index), skill, eMIT_Scene.Attack);

        #region 残HP以上のダメージでHP1で耐えるステータス変化が発動した場合の処理
        // ダメージ量が残HP以上で、HP1で耐えるダメージ軽減特性付与ステータス変化を持っている場合は特別な処理
        StatusAddition actionGutsStatus = ene.statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.GUTS);
        // The endure-at-1-HP status fires only if the target is alive, the hit would bring HP to 0
        // or below, and the roll passes. The chance is the status rate times 100, rounded up; e.g.
        // rate 0.3 gives 30, which must exceed Rand(0, 99).
        if (actionGutsStatus != null && ene.hp <= damage && EarthUtil.CeilToInt(actionGutsStatus.GetValueRate() * 100) > Rand(0, 99) && ene.hp > 0)
        {
            // ダメージ量をHP-1として与えHPが0になることを防ぐ
            damage = ene.hp - 1;
            // ダメージ軽減特性付与ステータス変化を解除
            ene.statusMng.Delete(actionGutsStatus.id);
            // HPを減らす
            ene.AddDamageAndDead(damage);
            // Damage has become hp - 1 (e.g. hp 40, incoming 100 becomes 39), which leaves the
            // target at 1 HP. The status is consumed, and the early return below skips every death
            // check.
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveHP, own.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, damage, 0, ene.coveredIndex, actionNo,null,string.Empty,string.Empty,combo,false,dmgStep));
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE * speed);

            // ダメージ軽減特性付与ステータス変化発動メッセージ
            string message = actionGutsStatus.entity.GetStatusMessage(ene.isEnemy ? 1 : 0, eSTATUS_MESSAGE.invokeMsg);

            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, ene.battle_index, eBATTLE_TARGET.THREE, eBATTLE_SIDE.PLAYER, ene.battle_index, 0, 0, 0, 0, message));
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_MSG * speed);

            // 終了
            return;
        }
        #endregion

        // ダメージがそのまま有効かの判定
        // ダメージがそのまま有効の場合このままダメージ処理を実行
        string skillIdStr = null;
        if (skill != null)
        {
            skillIdStr = skill.id;
        }
        // HP is read before the hit so that addDead is true only when this hit took the unit from
        // alive to dead.
        int hp = ene.GetParam(eWORK_PARAM.HP);
        // 敵を倒したら
        if (ene.AddDamageAndDead(damage))
        {
            int deadKind = 2;   // 完全撃破
            // value2 carries deadKind 2 on a killing blow and 0 on a normal hit.
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveHP, own.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, damage, deadKind, ene.coveredIndex, actionNo, null, skillIdStr, string.Empty, combo, false, dmgStep));
            // Single hits wait TIME_DAMAGE plus TIME_WAIT_25 before the death entry. Multi-hit
            // skills (count above 1) use only the shorter quick delay.
            if (skill == null || skill.count <= 1)
            {
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE * speed);
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_25 * speed);
            }
            else
            {
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_QUICK * speed);
            }
            string deadMsg = string.Empty;
            if (ene.isEnemy)
            {
                deadMsg = "RPT_BATTLE_DEAD";
            }
            else
            {
                deadMsg = "RPT_BATTLE_DIE";
            }
            CreateDeadCommand(own, ene, ref timespan, speed, ref request, skill: skill, deadMsg: deadMsg, addDead: (hp > 0));

            // DeadEvent runs only for enemies still at 0 HP after CreateDeadCommand, which can
            // revive them through a status.
            if (ene.isEnemy && ene.GetParam(eWORK_PARAM.HP) <= 0)
            {
                DeadEvent(own, ene, skill, ref deadKind, ref timespan, speed, ref request);
            }
        }
        else // 敵が倒れなかったら
        {   
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveHP, own.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, damage, 0, ene.coveredIndex, actionNo, null, skillIdStr, string.Empty, combo, false, dmgStep));
            if (skill == null || skill.count <= 1)
            {
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE * speed);
            }
            else
            {
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_QUICK * speed);
            }
        }
    }

    //死亡予約
    public void CreateDeadCommand(workObject own, workObject ene
        , ref System.TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request, entityTriggerSkill skill = null, string deadMsg="", bool addDead=true)
    {

        // Logs the Dead entry, then looks for a Dead-timing status with an HP_DAMAGE effect that
        // revives the unit. With no such status it records defeat progress instead. In both cases
        // the dead-state statuses are cleared at the end.
        party.resultData.CheckBattleMission(party.GetSubCharaFromBattleID(ene.battle_index), skill, eMIT_Scene.Death);

        //敵死亡描画
        GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.Dead, own.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index,0,0,0,0,deadMsg));
        if (skill == null || skill.count <= 1)
        {
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_ENEMY_DEAD * speed);
        }
        else
        {
            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_DAMAGE_QUICK * speed);
        }
        string resurrectSc = string.Empty;
        // The callback keeps the id of the last invoked status whose entity has HP_DAMAGE, so if
        // several fire, the later one wins.
        ene.statusMng.CheckInvoke(eStatusChangeTiming.Dead, (stAdd, p_kind) => {
            entityStatusChange scE = SingletonMonoBehaviour<dbStatusChange>.instance.Get(stAdd.id);
            if (scE.IsParam(eSTATUS_CHANGE_KIND.HP_DAMAGE))
            {
                resurrectSc = stAdd.id;
            }
        });
        if (!string.IsNullOrEmpty(resurrectSc))
        {
			StatusAddition stAdd = ene.statusMng.GetStatusChangeData(resurrectSc);
            if (stAdd != null)
            {
                // ひまわり花輪の場合
                entityStatusChange sc = SingletonMonoBehaviour<dbStatusChange>.instance.Get(stAdd.id);
                string message = sc.GetStatusMessage(ene.isEnemy ? 1 : 0, eSTATUS_MESSAGE.invokeMsg);
                // The revive delay comes before the message, so the message appears after the
                // death animation time.
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_PLAYER_RESURRECTION * speed);
                // DrawMessageが要る
                GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, ene.battle_index, eBATTLE_TARGET.THREE, eBATTLE_SIDE.PLAYER, ene.battle_index, 0, 0, 0, 0, message));
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_25 * speed);

                // ひまわり花輪発動時に蘇生
                int resuHp = EarthUtil.MulFToInt(ene.maxhp, sc.valueRate[stAdd.GetRankIndex()] + sc.valueAdd[stAdd.GetRankIndex()]);
                party.effectManager.Load(sc.GetEffect(entityStatusChange.eStep.Up, 1), 20);
                GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.PlayStatusEffect, ene.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, ene.battle_index, 0, 1, 1, 0, null, string.Empty, sc.id));
                timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_MIN * speed);
                CreateResurrectionCommand(ene.battle_index, ref timespan, speed, ref request, resuHp);
                // The status is deleted after reviving, so it triggers only once.
                ene.statusMng.Delete(sc.id);
            }
        }
        else
        {
            // Enemies with callFlag 0 are recorded by slot number (the ENEMY slot counts as 1).
            // Other enemies are recorded by name, and only when they were alive before this death.
            if (ene.isEnemy && ene.callFlag == 0) SingletonMonoBehaviour<dbProgressDetails>.instance.defeatEnemy(party.partyNum, sceneID, (int)ene.battle_index - (int)eBATTLE_INDEX.ENEMY + 1);
            else if (ene.isEnemy && addDead) SingletonMonoBehaviour<dbProgressDetails>.instance.additionEnemies(party.partyNum, sceneID, ene.name);

            AddLastAtkUnit(ene);
        }
        // Runs on both the revival and the normal-death paths.
        ene.statusMng.ClearDead();
    }

    // 状態変化追加
    public void CreateAddStatusCommand(string skillId, string statusId, int valueAdd, workObject own, workObject ene, ref System.TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request, int actionNo = 0)
    {
        // An empty status id does nothing and logs no entry.
        if (string.IsNullOrEmpty(statusId)) return;

        entityStatusChange sc = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusId);

        // Status付与前
        if (party == null) return;

        // 初期ランクを取得
        int befRank = 0;
        int aftRank = 0;

        // オーバーキル挟んできたら以降スキップ
        if (ene.isOverkill)
        {
            // Once an overkill has finished the target, later statuses from the same action are
            // skipped.
            return;
        }
        // かばうなどで他人に付与するならworkObject先
        workObject work = ene;
        if (sc.IsParam(eSTATUS_CHANGE_KIND.COVER))
        {
            // COVER statuses go on the attacker rather than the target.
            work = own;
        }
        if (work.statusMng.GetStatusChangeData(statusId) != null)
        {
            // Ranks stay 0 when the status is absent, so a new status logs as 0 before and its new
            // rank after.
            befRank = work.statusMng.GetStatusChangeData(statusId).GetRank();
        }
        // The third argument is true only when the unit targets itself.
        work.AddStatus(statusId, valueAdd, own == ene);
        if (work.statusMng.GetStatusChangeData(statusId) != null)
        {
            aftRank = work.statusMng.GetStatusChangeData(statusId).GetRank();
        }
        GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.AddStatus, ene.battle_index, eBATTLE_TARGET.ONE, eBATTLE_SIDE.PLAYER, work.battle_index, befRank, aftRank, valueAdd, actionNo, null, skillId, statusId));
        timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_ADDSTATUS * speed);
        // A DEATH status with positive valueAdd and Just timing kills at once: HP is set to 0 and
        // the normal death path runs with an empty message. A negative valueAdd on a DEATH status
        // revives at HP 1 instead.
        if (sc.IsParam(eSTATUS_CHANGE_KIND.DEATH) && valueAdd > 0 && sc.IsInvokeTiming(eStatusChangeTiming.Just))
        {
            int hp = ene.GetParam(eWORK_PARAM.HP);
            ene.hp = 0;
            string deadMsg = string.Empty;
            entityTriggerSkill skillE = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);

            CreateDeadCommand(own, ene, ref timespan, speed, ref request, skill: skillE, deadMsg: deadMsg, addDead: (hp > 0));
            int deadKind = 2;   // 完全撃破

            if (ene.isEnemy && ene.GetParam(eWORK_PARAM.HP) <= 0)
            {
                DeadEvent(own, ene, skillE, ref deadKind, ref timespan, speed, ref request);
            }
        }
        else if (sc.IsParam(eSTATUS_CHANGE_KIND.DEATH) && valueAdd < 0)
        {
            // ケツイの蒼針
            CreateResurrectionCommand(ene.battle_index, ref timespan, speed, ref request);
        }
        else if (sc.IsParam(eSTATUS_CHANGE_KIND.COVER))
        {
            // Earlier cover targets are cleared, so the attacker covers only this target, indexed
            // by its battle_index.
            own.ResetCover();
            own.coverTarget[(int)ene.battle_index] = true;
        }
    }

    // 復活
    public void CreateResurrectionCommand(eBATTLE_INDEX f, ref System.TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request, int hp=1)
    {
        workObject restWork = null;
        
        // Slots up to FRIEND_04 index friendWork directly and return early on an empty slot.
        // Friends also get MP 1. Slots up to ENEMY_04 index enemy relative to ENEMY. Any later
        // index changes nothing and logs nothing.
        if(f <= eBATTLE_INDEX.FRIEND_04)
        {
            restWork = friendWork[(int)f];
            if (restWork == null) return;
            restWork.hp = hp;
            // MPを1にする
            restWork.mp = 1;
            restWork.overKillHp = 1;
            restWork.statusMng.ClearDead();
        }
        else if(f <= eBATTLE_INDEX.ENEMY_04)
        {
            // For example, an index two past ENEMY gives idx 2.
            int idx = (int)f - (int)eBATTLE_INDEX.ENEMY;
            restWork = enemy[idx];
            restWork.hp = hp;
            restWork.overKillHp = 1;
            restWork.statusMng.ClearDead();
        }


        if (restWork != null)
        {
            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.Resurrection, restWork.battle_index
                 , eBATTLE_TARGET.THREE, eBATTLE_SIDE.ENEMY, restWork.battle_index));

            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_PLAYER_RESURRECTION * speed);
        }
    }

    // 全滅時
    public void CreateAllResurrectionCommand(System.TimeSpan timespan, float speed, svBattleMng.paramRequestBattle request)
    {
        // This writes the class field own, not a local variable. The resurrection message is
        // logged only when the lead friend slot is filled.
        own = friendWork[(int)eBATTLE_INDEX.FRIEND];
        if (own != null)
        {
            //全滅時、蘇生させる時のメッセージ表示

            GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index
                , eBATTLE_TARGET.THREE, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, "RPT_BATTLE_RESURRECT"));

            timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_PLAYER_RESURRECTION * speed);
        }

        // Every non-null friend is restored to full HP and MP.
        for(int i = 0; i < friendWork.Length; ++i)
        {
            if (friendWork[i] == null) continue;

            friendWork[i].hp = friendWork[i].maxhp;
            friendWork[i].mp = friendWork[i].maxmp;
            friendWork[i].statusMng.ClearDead();
        }


        // ウェイトを入れる
        GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.WAIT_TIME, eBATTLE_INDEX.FRIEND, eBATTLE_TARGET.THREE, eBATTLE_SIDE.PLAYER, eBATTLE_INDEX.FRIEND));

        // The field ene defaults to the first enemy slot when unset, and the all-enemies check
        // runs only if a lead friend exists. The timespan is a copy here, so delays added in this
        // method do not reach the caller.
        if (own != null)
        {
            if (ene == null) ene = enemyWork[0];
            CheckEnemyAllDead(ref timespan, speed, ref request);
        }
    }

    // 倍率が1より大きければ1、1より小さければ2
    int GetDamageEffect(float rate)
    {
        // Returns 1 for a rate above 1, 2 for a rate below 1, and 0 for exactly 1f; e.g. 1.5 gives
        // 1 and 0.8 gives 2.
        int ret = 0;
        if (rate > 1f) ret = 1;
        else if (rate < 1f) ret = 2;
        return ret;
    }
}
