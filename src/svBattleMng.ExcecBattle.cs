/*
 * Runs a battle one step per call, with the shared mode field acting as a state machine. The
 * appear step plays the opening events and decides any first strike. The order step recalculates
 * passive states and the action order, and the resume step rebuilds the order array. The execute
 * step runs one unit's action and leaves mode at EXCEC, so each later call runs the next unit.
 * Each step appends timed SubBattleTurn entries under request.logid. In multiplayer, the parent
 * that has not yet received data picks the actor, target and skill, writes them to
 * connect.sendData and returns; the receiving side replays them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Earth.BattleUI;

/// <summary>
/// バトル：管理クラス
/// バトル用のデータを保持、ほかのバトル用クラスとのインターフェイスとして機能する
/// </summary>

public partial class svBattleMng : SingletonMonoBehaviour<svBattleMng>
{
#region バトル開始
	/// <summary>
	/// バトル実行。バトル内部同期処理を直に呼ばずにこちらを使う
	/// </summary>
	/// <param name="request">バトル情報</param>
	/// <param name="timespan">累積時間加算</param>
	/// <param name="cuttingSkillId">きりふだスキルID</param>
	/// <param name="cuttingUnitNo">きりふだを使用するプレイヤーのキャラ</param>
	/// <param name="lockonOrder">索敵 敵番号。Noneは -1</param>
	/// <returns>バトル結果</returns>
	public svBattleMng.paramResponseBattle ExcecBattle(svBattleMng.paramRequestBattle request, TimeSpan timespan, string cuttingSkillId, int cuttingUnitNo = -1, int cuttingTargetUnitNo = -1, float speed = 1.0f, int cuttingSkillLv = 1, int lockonOrder = -1)
	{
		
		
		// A missing party ends the call before any case runs, so mode and the log stay as they
		// were and the next call tries the same step again.
		if(null == party)
			return response;
		
		
		// A non-empty cuttingSkillId marks a cutting action; null or "" gives false, and the unit
		// then acts through its normal skill selection.
		bool isCutting = !String.IsNullOrEmpty(cuttingSkillId);
		// skillLv is reset on each call. In the execute step only a received cutting level
		// replaces it here, and the value then decides isSingleSkill and the level logged with
		// ACTION_START.
		skillLv = 1;
		
		// Only one case runs per call, and the mode a case leaves behind picks the step the next
		// call runs.
		switch(mode)
		{
		//盤面に敵出現
		case eBATTLE_EXCEC_MODE.APPEAR:

			// Without an event id, only the appear wait is added and no opening event entry is
			// logged.
			if (request.eventid == null) {
				timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_ENEMY_APPEAR * speed));
			} else {
				string eventId = null;
				entityTriggerSkill eventSkill = null;

				// Enemies are searched in slot order, and each enemy's own skills in list order,
				// for a skill with a START event timing. The first hit stops both loops, so later
				// enemies are not checked.
				for (int i=0; i<enemyWork.Length; ++i) {
					if (enemyWork[i] != null) {
						ene = enemyWork[i];
						for(int j=0; j<ene.ownSkillId.Count; ++j) {
							eventSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(ene.ownSkillId[j]);
							eventId = GetEventTiming(eventSkill,svBattleMng.eEventTiming.START);
							if (eventId != null) {
								break;
							}
						}
					}
					// This outer check is needed because the inner break leaves only the skill
					// loop.
					if (eventId != null) {
						break;
					}
				}

				// エネミー出現前の演出
				if (eventId != null) {
					// The found event id is logged as a BattleEvent. With no match, the fixed
					// "EVE_BOSS_START" event is logged instead. Either way, the minimum wait
					// follows.
					GetLogBattle().Add(request.logid,
					                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.BattleEvent,
					                                          eBATTLE_INDEX.ENEMYFIELD, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.ENEMYFIELD,
					                                          0, 0, 0, 0, eventId));
					timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
				} else {
					// エネミー出現？ 演出
					GetLogBattle().Add(request.logid,
					                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.BattleEvent,
					                                          eBATTLE_INDEX.ENEMYFIELD, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.ENEMYFIELD,
					                                          0, 0, 0, 0, "EVE_BOSS_START"));
					timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
				}
			}


            // This value is replaced by ORDER at the end of this case, so the next call runs the
            // order step.
            mode = eBATTLE_EXCEC_MODE.PHASESELECT; // 抜刀/不意打ち判定。

            //ボスが現れた
            GetLogBattle().Add(request.logid,
                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.DisappearName,
                                                      eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.FRONTEND, eBATTLE_INDEX.ENEMYFIELD,
                                                      UnityEngine.Random.seed, 0, 0, 0, null));
            // The DisappearName entry above carries the current UnityEngine.Random.seed in its
            // first numeric slot and is followed by only a 0.1 second gap, scaled by speed.
            timespan += TimeSpan.FromSeconds((0.1f * speed));






            // 奇襲フェイズ
            int friendSpeed = 0;
            // Both totals start at 0 and are filled through ref by calcSurprise from friendWork
            // and enemy, so a side it adds nothing to stays at 0.
            int enemySpeed = 0;
            svBattleMngCore.calcSurprise(ref friendSpeed, ref enemySpeed, friendWork, enemy);
            // fastRate is the value handed to RandPercent once one side is at least five times
            // faster than the other.
            float fastRate = 0.5f;
            
            // With NoFastAttack, both speeds become 1 and the rate 0. Then 1 >= 1*5 is false for
            // both sides, so no first strike can happen, whatever RandPercent returns.
            if(GetScriptFlag(eBattleScriptFlag.NoFastAttack))
            {
                friendSpeed = enemySpeed = 1;
                fastRate = 0.0f;
            }
            
            // Only a single-player battle or the multiplayer parent may roll a first strike, so a
            // child never decides it on its own.
            bool canFirstAttack = false;
            if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
            {
                if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
                   canFirstAttack = true;
            }
            else
                canFirstAttack = true;
            
            // A boss event turns the first strike off even where the connection checks above
            // allowed it.
            if(battle.IsBossEvent())
                canFirstAttack = false;
            
            //	0:何もなし
            //	1:プレイヤー先制
        	//	-1:エネミー先制
            firstAttackKind = 0;
            
            if(canFirstAttack)
            {
                // Worked example: friendSpeed 50 and enemySpeed 10 gives 50 >= 50, so the player
                // gets a chance at a first strike. With 40 against 10, both checks fail (40 < 50
                // and 10 < 200), so there is no roll at all.
                if(friendSpeed >= (enemySpeed * 5))
                {
                    if(RandPercent(fastRate))
                    {
                        // A player first strike gives slots 4 to 7 a wait_turn of 1. The friend
                        // all-dead check at the end of the execute step treats slots 0 to 3 as the
                        // friend side.
                        for(int i = 4; i <= 7; ++i)
                        {
                            if(state[i] != null)
                                state[i].wait_turn = 1;
                        }
                        
                        GetLogBattle().Add(request.logid,
                                           new SubBattleTurn(timespan, SubBattleTurn.eCommand.FirstAttack,
                                                                  eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.FRONTEND, eBATTLE_INDEX.ENEMYFIELD,
                                                                  0, partyMsgKind, 0, 0, null));
                        timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_PLAYER_FASTATTACK * speed));
                        // localTurn becomes -1 and oldTurn is kept equal to it, so the turn-change
                        // check in the execute step (oldTurn < localTurn) stays false until the
                        // counter moves on; turnCt is lowered by one for the extra round.
                        localTurn = -1;
                        oldTurn = localTurn;
                        --party.resultData.turnCt;
                        firstAttackKind = 1;
                    }
                }
                else if(enemySpeed >= (friendSpeed * 5))
                {
                    if(RandPercent(fastRate))
                    {
                        // Mirror case for an enemy first strike: slots 0 to 3 get a wait_turn of
                        // 1, and a FirstAttack entry is logged from the enemy field with the enemy
                        // fast-attack wait.
                        for(int i = 0; i <= 3; ++i)
                        {
                            if(state[i] != null)
                                state[i].wait_turn = 1;
                        }
                        
                        GetLogBattle().Add(request.logid,
                                           new SubBattleTurn(timespan, SubBattleTurn.eCommand.FirstAttack,
                                                                  eBATTLE_INDEX.ENEMYFIELD, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.FRIEND_0));
                        timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_ENEMY_FASTATTACK * speed));
                        localTurn = -1;
                        oldTurn = localTurn;
                        --party.resultData.turnCt;
                        firstAttackKind = -1;
                    }
                }
            }




            // With no first strike, the first turn banner is logged now with the number
            // localTurn+1. In multiplayer only the parent logs it and then sends the turn change
            // with kind 0 and the current counters.
            if(firstAttackKind == 0)
            {
                if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                {							// マルチ時は親機セットの時だけターンチェンジ
    				if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
    				{
    					GetLogBattle().Add(request.logid,
    										new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChange,
    											friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
    												localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
    					timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_TURN_CHANGE * speed));
    					GetLogBattle().Add(request.logid,
                                           new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChangeEnd,
    											friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
    											localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
    					timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
    					
    					// oldTurn is brought level with localTurn here, so the execute step does
    					// not log the same turn banner a second time.
    					oldTurn = localTurn;
    					SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendTurnChange(0, localTurn, party.resultData.turnCt, party.resultData.bossTurnCt);
    				}
                }
                else
                {
    				GetLogBattle().Add(request.logid,
                                       new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChange,
    										friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
    										localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
                    timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_TURN_CHANGE * speed));
                    GetLogBattle().Add(request.logid,
                                       new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChangeEnd,
    										friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
    										localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
                    timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
                    
                    oldTurn = localTurn;
                }
    		}
    		else if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
    		{
    			if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent()) {
    				SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendTurnChange(firstAttackKind, localTurn, party.resultData.turnCt, party.resultData.bossTurnCt);
    			}
    		}

            // A closing wait entry ends the appear step before mode moves on to ORDER.
            GetLogBattle().Add(request.logid,
                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.WAIT_TIME,
                                                      eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.FRIEND_0));
            timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
            

			mode = eBATTLE_EXCEC_MODE.ORDER; // 行動順算出フェイズへ移行
			break;




		case eBATTLE_EXCEC_MODE.RESUME:
			// The resume wait is added before the first entry is logged, so that entry already
			// carries the delay.
			timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_RESUME_WAIT * speed));
			GetLogBattle().Add(request.logid,
			                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.WAIT_TIME,
			                                          eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.FRIEND_0));


            // order is refilled from all eight state slots and sorted with
            // ComparerWorkObjectOrder. This step does not call CalcOrder, so actionOrder and
            // actionUnit keep the values they had before.
            for(int i = 0; i < 8; ++i)
				order[i] = state[i];
			
			ComparerWorkObjectOrder slower = new ComparerWorkObjectOrder();
			Array.Sort(order, slower);
			
            GetLogBattle().Add(request.logid,
                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.WAIT_TIME,
                                                      eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.FRIEND_0));
			timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
			
			//ボスが現れた
			GetLogBattle().Add(request.logid,
			                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.DisappearName,
			                                          eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.FRONTEND, eBATTLE_INDEX.ENEMYFIELD));
			timespan += TimeSpan.FromSeconds((0.1f * speed));


			// Resume skips the order step and goes straight to execute on the next call.
			mode = eBATTLE_EXCEC_MODE.EXCEC; // 再開してから抜刀チェック
			break;





		case eBATTLE_EXCEC_MODE.ORDER:
            
            // Passive states are recalculated for each occupied slot before CalcOrder, so the new
            // order is built from current values.
            for(int i = 0; i < state.Length; ++i)
            {
                if(state[i] != null)
                   state[i].RecalcPassiveState();
            }
                    
			// actionUnit is given the same value as actionOrder. From here, the execute step moves
			// through units with GetNextUnitIndex.
			actionOrder = CalcOrder();									// 行動順を更新
			actionUnit = actionOrder;
			mode = eBATTLE_EXCEC_MODE.EXCEC;
			
            GetLogBattle().Add(request.logid,
                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.WAIT_TIME,
                                                      eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.FRIEND_0));
			timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
			break;





		case eBATTLE_EXCEC_MODE.EXCEC:
			// The last attacker marker is cleared at the start of every execute call, including
			// calls that end early below.
			ClearLastAtkUnit();			// 前回の攻撃済キャラをクリア

			// doSend is true only on a multiplayer parent that has not received data (isReceive
			// false). It marks the call that decides the action and fills sendData.
			bool doSend = false;
			
			// マルチ時の同期処理
			if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() && !isReceive)
				{
					doSend = true;
				}
				
				if(doSend) {
					SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.isCutting = isCutting;
					SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.cuttingTargetUnitNo = cuttingTargetUnitNo;
				}
			}
			if(!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				// In single player, a normal action asks GetNextUnitIndex for the next unit. A
				// cutting action skips this, keeps actionOrder, and later picks its actor through
				// SelectActor with cuttingUnitNo.
				if(!isCutting)
				{
					bool isTurnNow = true;
					actionOrder = GetNextUnitIndex(out isTurnNow);
					
					// When localTurn has moved past oldTurn, the banner pair is logged and oldTurn
					// catches up, so each turn's banner is logged once. The isTurnChange flag in
					// sendData is set even in single player.
					if (oldTurn < localTurn)
					{
						GetLogBattle().Add(request.logid,
						                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChange,
						                                          friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
						                                          localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
						timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_TURN_CHANGE * speed));
						GetLogBattle().Add(request.logid,
						                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChangeEnd,
						                                          friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
						                                          localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
						timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
						
						oldTurn = localTurn;
						
						SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.isTurnChange = true;
					}
					
					// If isTurnNow comes back true, the call ends here with mode still at EXCEC,
					// so the next call tries again and runs an action.
					if(isTurnNow) //ターン終了法のtrueが帰ってきてたら戻る
					{
						break;
					}
				}
			}
			else
			{
				// Only the deciding parent moves the unit index forward. Unlike in single player,
				// a turn change ends this call right after the banner, so the banner and the first
				// action of the new turn come in separate calls.
				if(doSend && !isCutting)
				{
					bool isTurnNow = true;
					actionOrder = GetNextUnitIndex(out isTurnNow);
					
					if (oldTurn < localTurn)
					{
						GetLogBattle().Add(request.logid,
						                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChange,
						                                          friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
						                                          localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
						timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_TURN_CHANGE * speed));
						GetLogBattle().Add(request.logid,
						                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.TurnChangeEnd,
						                                          friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index,
						                                          localTurn+1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK"));
						timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
						
						oldTurn = localTurn;
						
						SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.isTurnChange = true;
						break;
					}
					
					if(isTurnNow) //ターン終了法のtrueが帰ってきてたら戻る
					{
						break;
					}
				}
			}

            // 行動使用者の能力初期化。
            for(int i = 0; i < state.Length; ++i)
            {  
                // Every unit's parameters are rebuilt from its baseParam before an actor is
                // picked, so each action starts from base values rather than from what the last
                // action left.
                if(state[i] != null)
					state[i].ResetParameterWithBase(state[i].baseParam);
            }
            
            // 行動者の選択
            if(!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
            {
                own = SelectActor(isCutting, cuttingUnitNo, cuttingSkillLv, actionOrder);
            }
            else
            {
                if(doSend)
                {
                    own = SelectActor(isCutting, cuttingUnitNo, cuttingSkillLv, actionOrder);
                    // The parent sends the chosen actor's battle_index so the other side can take
                    // the same unit.
                    SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.actor = own.battle_index;
                }
                else
                {
                    // The receiving side takes the actor from the sent index and, for a cutting
                    // action, the sent level. It then reseeds with the sent seed through RandSeed,
                    // so its random rolls start from the sender's seed.
                    own = state[(int)receive.actor];
                    if(receive.isCutting)
                    {
                        skillLv = receive.level;
                    }
                    
                    RandSeed(receive.seed);
                    
                    
                }
            }
            
            if (own == null)
			{
				// A missing actor ends the call with mode unchanged and nothing logged for this
				// step.
				return response;
			}
			
			//チャートで使われてないが一応ボスが全滅している場合も行動確認
			bool isBossAllDead = true;
			// isBossAllDead stays true unless some occupied enemyWork slot is still alive; an
			// array holding only null slots also counts as all dead.
			for(int i = 0; i < enemyWork.Length; ++i)
			{
                if(enemyWork[i] != null && !enemyWork[i].IsDead())
				{
					isBossAllDead = false;
				}
			}

			if (own != null && own.hp > 0 && !isBossAllDead)
			{       
                // UpdateDoAction runs before any CanAction check below, so those checks see the
                // refreshed action permissions.
                own.UpdateDoAction();
                
                bool isDone = false;
				// throwSkill is true only for normal actions. Together with isDone, it decides
				// whether after-action status handling runs at the end.
				bool throwSkill = !isCutting;
                
                // When the actor cannot act at all, a multiplayer parent still selects a skill and
                // returns, handing the decision on through the connection.
                if(!own.CanAction(workObject.eDO_ACTION.Action))
				{
                    if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                    {
                        if(doSend)
                        {
                            SelectSkill(request, ref timespan, cuttingSkillId, isCutting, cuttingSkillLv);
                            return response;
                        }
                    }
                    
                    // forceSkillChangeだとスキル使用しても行動不能の表記が出て
                    // 2重に行動不能になってしまう
                    
                    if(isCutting)
                    {
						// A cutting action that fails to start gets an ActionFailed entry, so the
						// chosen action is shown as not carried out.
						GetLogBattle().Add(request.logid,
								new SubBattleTurn(timespan, SubBattleTurn.eCommand.ActionFailed,
                            							own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, own.battle_index));
						timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
                    }
                    

					// Each BeforeAction status message gets its own DrawMessage entry and a
					// message wait; an empty list logs nothing.
					List<string> messageStack = own.statusMng.GetInvokeMessage(eStatusChangeTiming.BeforeAction, own.isEnemy);
					for (int i = 0; i < messageStack.Count; ++i) {
						GetLogBattle().Add(request.logid,
						                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage,
						                                          own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, messageStack[i]));
						timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_MESSAGE * speed));
					}
					
					// ClearStop returns the ids of the statuses it removed. Any non-empty result
					// puts the actor's character back into its idle motion and refreshes its
					// status effect.
					List<string> clearStatusIds = own.statusMng.ClearStop();
					if (clearStatusIds != null && clearStatusIds.Count > 0)
					{	// 行動不能状態が解除されたらアイドルに戻す
						SubChara subChara = party.GetSubCharaFromBattleID(own.battle_index);
						subChara.ChangeIdleMotion();
						subChara.ChangeStatusEffect(true);
					}
				}
				
                // This is a separate check, not an else, so it is evaluated after ClearStop above
                // and reflects any state that step changed.
                if(own.CanAction(workObject.eDO_ACTION.Action))
                {
                    bool isWork = true; // 行動可能ならば使用者当人が体調が悪くてもスキル発動
                    
                    // ターゲットの選択
                    if(!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                    {
                        // In single player, SelectTarget may rewrite cuttingTargetUnitNo through
                        // ref, and the fixed-target step below reads that value.
                        ene = SelectTarget(request.baggageItems, ref cuttingTargetUnitNo, lockonOrder);
                        SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.actor = ene.battle_index;
                    }
                    else
                    {
                        if(doSend)
                        {
                            ene = SelectTarget(request.baggageItems, ref cuttingTargetUnitNo, lockonOrder);
                            // The parent sends the AI key counts as a string along with the
                            // target, so the other side's AI state matches before it acts.
                            SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.aiKeyCount = DictToString(battle.aiKeyCount);
                            SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.target = ene.battle_index;
                        }
                        else
                        {
                            // A null parse result leaves the local aiKeyCount as it was. The
                            // received cuttingTargetUnitNo replaces the local one.
                            Dictionary<string, int> receivedAiKeyCount = StringToDict(receive.aiKeyCount);
                            if(receivedAiKeyCount != null)
                            {
                                battle.aiKeyCount = receivedAiKeyCount;
                            }
                            
                            ene = state[(int)receive.target];
                            cuttingTargetUnitNo = receive.cuttingTargetUnitNo;
                        }
                    }
                    
                    // A normal action by a unit barred from the default attack is dropped (isWork
                    // false). A cutting action goes ahead instead.
                    if(!own.CanAction(workObject.eDO_ACTION.DefaultAttack) && !isCutting)
					{
                        isWork = false; // 行動する状態ではないためスキルを発動しない（必中チャートを除く）
					}
					else if(!own.CanAction(workObject.eDO_ACTION.DefaultAttack) && isCutting)
					{	// きりふだを使う場合以外の状態異常は無視する
						// For a cutting action with a non-item skill, the statuses blocking the
						// default attack are cleared. Only the first removed id is logged, in one
						// EffectiveStatus entry with a status wait.
						if(!dbTriggerSkill.isItemSkill(cuttingSkillId)){
							List<string> removeIds = own.statusMng.ClearStatusWithCantDefaultAttack();
							if (removeIds.Count > 0) {
								GetLogBattle().Add(request.logid,
								                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveStatus,
								                                          own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, null, string.Empty, removeIds[0]));
								timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_ADDSTATUS * speed));
							}
						}
					}

                    // Without isWork, only the deciding parent leaves here, after selecting a
                    // skill. Other callers skip the attack block and go on to after-action
                    // handling.
                    if(!isWork)
                    {
                        if(doSend)
                        {
                            SelectSkill(request, ref timespan, cuttingSkillId, isCutting, cuttingSkillLv);
                            return response;
                        }
                    }

                    
                    //攻撃開始
                    if (isWork && ene != null)
					{
						// defaultResultTarget keeps the first target as the fallback if
						// redirection ends with no target.
						workObject defaultResultTarget = ene;

                        if (own.IsHpWarrning())
                        {// HPに応じた演出指示
                            own.FlashCalcStatusChange(eStatusChangeTiming.Dying);
                        }

						// Redirection runs only when the target is on the opposite side.
						// Candidates are the living members of the target's side, taken from
						// friendList or from enemyList.
						if (ene != null && own.isEnemy != ene.isEnemy)
						{
							// 状態異常による強制敵味方変更
							List<workObject> changeTargetList = new List<workObject>();
							if (!ene.isEnemy)
							{
								for(int i=0; i<friendList.Count; ++i)
								{
									if (!friendList[i].IsDead())
									{
										changeTargetList.Add(friendList[i]);
									}
								}
							}
							else
							{
								for (int i = 0; i < enemyList.Count; ++i)
								{
									if (!enemyList[i].IsDead())
									{
										changeTargetList.Add(enemyList[i]);
									}
								}
							}
							
							// おとり判定
							List<StatusAddition> findTaunt =  ene.statusMng.GetStatusAdditionTiming(eStatusChangeTiming.TargetMe);
							// If the target holds a TargetMe status and Rand100 passes with its
							// rate times 100, the target is removed from the list and a random
							// survivor is chosen with Rand(0, Count - 1). With no other survivor,
							// the target stays.
							if (findTaunt.Count > 0 && Rand100(findTaunt[0].GetValueRate() * 100.0f)) {
								changeTargetList.Remove(ene);
								if (changeTargetList.Count > 0) {
									int rndIndex = Rand(0, changeTargetList.Count - 1);
									ene = changeTargetList[rndIndex];
								}
							}
							
							// Each remaining candidate with a TargetFriend status then rolls in
							// list order. The first success becomes the target and ends the loop,
							// overriding the taunt result.
							for (int i=0; i<changeTargetList.Count; ++i)
							{
								List<StatusAddition> findTauntForce =  changeTargetList[i].statusMng.GetStatusAdditionTiming(eStatusChangeTiming.TargetFriend);
								if (findTauntForce.Count > 0 && Rand100(findTauntForce[0].GetValueRate() * 100.0f)) {
									ene = changeTargetList[i];
									break;
								}
							}
							
							if (ene == null) {
								ene = defaultResultTarget;
							}
						}
						
						//AIが固定の場合、ターゲットを指定してあげる
						if(cuttingTargetUnitNo > -1)
						{
							// A fixed target index above -1 replaces the target only while the
							// actor can use NormalAI; an empty slot makes the actor its own
							// target.
							if(own.CanAction(workObject.eDO_ACTION.NormalAI))
							{
								ene = state[cuttingTargetUnitNo];
								if(ene == null)
								{
									ene = own;
								}
								entityTriggerSkill ts = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(cuttingSkillId);
								// When the fixed target is dead and the skill cannot aim at the
								// dead, the default skill AI target is tried. Since IsTargetDead
								// is false here, the condition reduces to that slot being alive; a
								// dead replacement leaves the dead target in place.
								if(ene.IsDead() && !ts.IsTargetDead())
								{
									eBATTLE_INDEX ai = SingletonMonoBehaviour<SubPartyMng>.instance.GetSkillTarget(partyNum, cuttingSkillId, own.battle_index, ts.GetDefaultSkillAI());
									if(state[(int)ai] != null)
									{
										if((state[(int)ai].IsDead() && ts.IsTargetDead()) || (!state[(int)ai].IsDead()))
											ene = state[(int)ai];
									}
								}
							}
						}
                        
                        entityTriggerSkill skill = null;
                        
                        if(!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                        {
                            // In single player, the chosen skill id is looked up at once and the
                            // action runs in this same call.
                            string skillId = SelectSkill(request, ref timespan, cuttingSkillId, isCutting, cuttingSkillLv);
                            skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
                        }
                        else
                        {
                            if(doSend)
                            {
                                // The parent sends the skill and target and stops here; the skill
                                // runs on a later call that uses the received data.
                                string skillId = SelectSkill(request, ref timespan, cuttingSkillId, isCutting, cuttingSkillLv);
                                skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
                                
                                // マルチの場合、開始通信へ
                                
                                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.skill = skillId;
                                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.target = ene.battle_index;
                                
                                return response;
                            }
                            else
                            {
                                // 受け取ったデータからスキルを決定
                                
                                skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(receive.skill);
                                // The receiving side reseeds again right before the skill runs and
                                // takes the target from the sent index.
                                RandSeed(receive.seed);
                                
                                ene = state[(int)receive.target];
                            
                                // This is the same dead-target fallback as in the fixed-target
                                // step, using the received skill; a null skill skips it.
                                if(skill != null && ene.IsDead() && !skill.IsTargetDead())
                                {
                                    eBATTLE_INDEX ai = SingletonMonoBehaviour<SubPartyMng>.instance.GetSkillTarget(partyNum, skill.id, own.battle_index, skill.GetDefaultSkillAI());
                                    if(state[(int)ai] != null)
                                    {
                                        if((state[(int)ai].IsDead() && skill.IsTargetDead()) || (!state[(int)ai].IsDead()))
                                            ene = state[(int)ai];
                                    }
                                }
                            }
                        }
                        
						if (skill == null) // nullの場合フェイルセーフ（攻撃）で処理を行う
						{
							skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get("ac001");
						}

                        // useSkillId is recorded before any entry is logged, so the skill
                        // execution below sees which skill the actor is using.
                        own.useSkillId = skill.id;
                        if(isCutting)
                        {
							eBATTLE_INDEX targetIndex;
							if (ene == null)
								targetIndex = eBATTLE_INDEX.ENEMYFIELD;
							else
								targetIndex = ene.battle_index;

							// A cutting action logs CuttingSkillUse and StartAttackMotion before
							// ACTION_START. An enemy actor first gets a FocusCamera entry and the
							// enemy wait. These waits are added without the speed factor.
							float wait = GAMEDEFINE.TIME_BEFORE_CUTTING_P;
							if (own.isEnemy) {
								// エネミーに移動
								GetLogBattle().Add(request.logid,
								                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.FocusCamera,
								                                          own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, targetIndex,
								                                          skillLv, 0, 0, 0, null, skill.id, string.Empty));
								timespan += TimeSpan.FromSeconds(GAMEDEFINE.TIME_FOCUS_CAMERA);

								wait = GAMEDEFINE.TIME_BEFORE_CUTTING_E;
							}

                            GetLogBattle().Add(request.logid,
                                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.CuttingSkillUse,
													own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, targetIndex,
													skillLv, 0, 0, 0, null, skill.id, string.Empty));
							timespan += TimeSpan.FromSeconds(wait);
							
							
							
                            GetLogBattle().Add(request.logid,
                            					new SubBattleTurn(timespan, SubBattleTurn.eCommand.StartAttackMotion,
                            						own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, targetIndex,
                            						0, 0, 0, 0, null, skill.id, string.Empty));
                            timespan += TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_MIN);
						}

						// 単体の場合のみ自動でロックオンスキルの演出と変更するため、単体かそれ以外か判定しておく
						bool isSingleSkill = false;
						// isSingleSkill is true once skillLv reaches the skill's maxLv. For
						// example, skillLv 1 gives true with maxLv 1 and false with maxLv 3.
						if(skillLv >= skill.maxLv)
						{
							isSingleSkill = true;
						}
					
						GetLogBattle().Add(request.logid,
                        					new SubBattleTurn(timespan, SubBattleTurn.eCommand.ACTION_START,
                        						own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, ene.battle_index, skillLv, 0, 0, 0, null, skill.id, string.Empty, 0, isSingleSkill));
						// The ACTION_START delay is read as milliseconds and is not scaled by
						// speed.
						timespan += TimeSpan.FromMilliseconds(GAMEDEFINE.TIME_ACTION_START);

                        // An item skill sets isDone, which skips the after-action status handling
                        // further down.
                        isDone = dbTriggerSkill.isItemSkill(skill.id);
                        
                        // When the actor cannot use NormalAI, each BeforeAI message is logged
                        // against the target with a message wait.
                        if(!own.CanAction(workObject.eDO_ACTION.NormalAI))
                        {
							// AI操作不能メッセージが無いときは行動しない
							List<string> messageStack = own.statusMng.GetInvokeMessage(eStatusChangeTiming.BeforeAI, own.isEnemy);
							for (int i = 0; i < messageStack.Count; ++i) {
								GetLogBattle().Add(request.logid,
								                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage,
								                                          own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, messageStack[i]));
								timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_MESSAGE * speed));
							}
						}
                        
                        //使用スキルのエフェクトをロードしておく（SP）

						party.effectManager.Load(skill.fireEffectId, 20);
						
						// Every occupied unit on the actor's side records the current target in
						// afterSkillTarget, so the record reflects this action's target even if it
						// is swapped later.
						if(!own.isEnemy)
						{
							int len = friendWork.Length;
							for (int j=0; j<len; ++j) {
								if (friendWork[j] != null) {
									friendWork[j].afterSkillTarget = ene.battle_index;	// 攻撃終了後に入れ替わるかもしれないターゲットの意識判定用に情報を保持する
								}
							}
						}
						else
						{
							int len = enemyWork.Length;
							for (int j=0; j<len; ++j) {
								if (enemyWork[j] != null) {
									enemyWork[j].afterSkillTarget = ene.battle_index;	// 攻撃終了後に入れ替わるかもしれないターゲットの意識判定用に情報を保持する
								}
							}
						}
                        
						//　アクション開始
                        timespan = SkillExec(skill, request, timespan, speed);
                        
						// SkillExec returns the time advanced by everything it logged. That value
						// replaces timespan, so ACTION_END lands after all the skill's entries.
						GetLogBattle().Add(request.logid,
						                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.ACTION_END,
						                                          own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null, skill.id, string.Empty));
						timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_ACTION_ENDWAIT * speed));

						if(party != null) {
							// The hit effect of the used skill is loaded after the action ends;
							// the party null check guards only this call.
							party.effectManager.Load(skill.GetHitEffectName(0), 10);
						}

						// カウンター
						List<workObject> counterStack = new List<workObject>();
						// Counters are collected across all slots in slot order; each unit with
						// doCounter that can act is added, and its counter invoke message, if any,
						// is logged. All collected counters run afterwards in the same order.
						for (int i = 0; i < state.Length; ++i)
						{
							if (state[i] != null && state[i].doCounter && state[i].CanAction(workObject.eDO_ACTION.Action))
							{
								counterStack.Add(state[i]);
								
								StatusAddition counterStatus = state[i].statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.Counter);
								if (counterStatus != null) {
									string invokeMessage = counterStatus.entity.GetStatusMessage(state[i].isEnemy ? 1 : 0, eSTATUS_MESSAGE.invokeMsg);
									if (!String.IsNullOrEmpty(invokeMessage)) {
										GetLogBattle().Add(request.logid,
										                   new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage,
										                                          own.battle_index, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, invokeMessage, skill.id, string.Empty));
										timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_MESSAGE * speed));
									}
								}
							}
						}
						
						for (int i=0; i<counterStack.Count; ++i)
						{
							var work = counterStack[i];
							string defaultAtkSKill = work.defaultAtkSkill;
							var user = own;
							
							// CounterPack receives the counterer's own side array first and then
							// the user's side array. For example, a friend countering an enemy
							// gets friendWork, then enemyWork. When both are on the same side, the
							// same array is passed twice.
							if (!work.isEnemy) {
								if (user.isEnemy) {
									CounterPack(defaultAtkSKill, skillLv, work, user, ref timespan, speed, ref request, friendWork, enemyWork);
								} else {
									CounterPack(defaultAtkSKill, skillLv, work, user, ref timespan, speed, ref request, friendWork, friendWork);
								}
							} else {
								if (user.isEnemy) {
									CounterPack(defaultAtkSKill, skillLv, work, user, ref timespan, speed, ref request, enemyWork, enemyWork);
								} else {
									CounterPack(defaultAtkSKill, skillLv, work, user, ref timespan, speed, ref request, enemyWork, friendWork);
								}
							}
						}
                    }
                }
                else if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                {
                    // In multiplayer, a unit that ends up unable to act has its received item
                    // skill cancelled, so the item use is undone.
                    if(receive.skill != null && dbTriggerSkill.isItemSkill(receive.skill) && battle != null)
                    {
                        battle.CancelItemUseMultiOnExec(own.battle_index, receive.skill);
                    }
                }
                else if(isCutting && dbTriggerSkill.isItemSkill(cuttingSkillId))
                {
                    // In single player, a cutting item skill that could not run has its item use
                    // restored in the UI.
                    SubBattle.RestoreUIItemUse(party.partyNum, cuttingSkillId);
                }
                
                // After-action status handling runs only for normal, non-item actions: first
                // status damage, then the AfterAction count.
                if(throwSkill && !isDone)
				{
					CalcAndCreateStatusDamageAfterActionAndSkill(own, ref timespan, speed, ref request, isCutting);
                    // The message column comes from p_kind (3 for 0, 2 otherwise), and the row
                    // from the actor's side (0 friend, 1 enemy).
                    own.statusMng.Count(eStatusChangeTiming.AfterAction, (StatusAddition stAdd, int p_kind) => {
                        int idx = own.isEnemy ? 1 : 0;
						string effectiveMessage = null;
                        if (p_kind == 0) {
		                    effectiveMessage = SingletonMonoBehaviour<dbStatusChange>.instance.Get(stAdd.id).statusMsg[idx, 3];
                        } else {
                            effectiveMessage = SingletonMonoBehaviour<dbStatusChange>.instance.Get(stAdd.id).statusMsg[idx, 2];
                        }
                        // Both branches log the same EffectiveStatus entry with the turn and
                        // count; only the wait differs, a message wait or the minimum wait.
                        if (!string.IsNullOrEmpty(effectiveMessage)) {
                            int turn = stAdd.GetTurn();
                            GetLogBattle().Add(request.logid,
                                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveStatus,
                                                                      own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, own.battle_index, 0, p_kind,
                                                                      turn, stAdd.count, null, string.Empty, stAdd.id));
                            timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_MESSAGE * speed));
                        } else {
                            int turn = stAdd.GetTurn();
                            GetLogBattle().Add(request.logid,
                                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.EffectiveStatus,
                                                                      own.battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, own.battle_index, 0, p_kind,
                                                                      turn, stAdd.count, null, string.Empty, stAdd.id));
                            timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));
                        }
                    });

					// For a friend actor with battle AI on, skill-orb AI runs after the status
					// handling.
					if(!own.isEnemy && SingletonMonoBehaviour<SubPartyMng>.instance.isBattleAI) {
						doAIWithSkillOrb(own.battle_index);
					}
				}
			}
			else
            {
                // If the actor is dead or every enemy is dead, the deciding parent still selects a
                // skill and returns. Other callers only clear the actor's skill order effect.
                if(doSend)
                {
                    SelectSkill(request, ref timespan, cuttingSkillId, isCutting, cuttingSkillLv);
                    return response;
                }
                else
                {
                    if(own != null)
                    {
                        SubChara subChara = party.GetSubCharaFromBattleID(own.battle_index);
                        if (subChara != null)
                        {
                            subChara.skillOrderEffect.Clear();
                        }
                    }
                }
				
			}

			// リアルマルチの場合は：生存者がいないこと、HPが0のキャラクーがいればアイテムで起こす
			if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				// In multiplayer, each dead friend is checked on its own for an automatic revive,
				// using items held by its player.
				for (int i = 0; i < friendWork.Length; ++i) {
                    workObject w = friendWork[i];
                    if (w != null && w.IsDead()) {
                        var find_start = false;
                        infoItem find_cell = null;
						entityTriggerSkill use_skill = null;
						var target_player = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayer((int)w.battle_index);
						// The leader is not revived from its player's items while any living
						// member belongs to an NPC player. Other members whose player is an NPC
						// are always skipped.
						if (i == 0) {
							for (int j = 1; j < friendWork.Length; ++j) {
								if (friendWork[j] != null && !friendWork[j].IsDead()) {
									var buddy = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayer((int)friendWork[j].battle_index);
									if (buddy != null && buddy.npc) {
										target_player = null;
										break;
									}
								}
							}
						} else {
							if (target_player != null && target_player.npc) {
								target_player = null;
							}
						}
                        if(target_player != null && target_player.enable){
                            if(target_player.items != null)
                            {
                                foreach(Earth.Json.Item itm in target_player.items) {
									if (itm != null && itm.itemCnt > 0) {
										var data = SingletonMonoBehaviour<dbItem>.instance.Get(itm.itemId);
										if (data != null) {
											// Both flag bits must be set. For example, a useBattle
											// value holding RESURECT_ALL and BATTLE passes, while
											// one holding only RESURECT_ALL fails the second AND.
											if ((data.useBattle & (int)dbItem.eItemUseMode.RESURECT_ALL) != 0 && (data.useBattle & (int)dbItem.eItemUseMode.BATTLE) != 0) {
												var resurrection = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(itm.itemId);
												if (resurrection != null && resurrection.IsResurrection()) {
													// Only the first matching item is taken, and the
													// player's itemCnt drops by one.
													itm.itemCnt--;	// プレイヤーのアイテム所持数はそのまま使用する
													use_skill = resurrection;
													find_start = true;
													break;
												}
											}
										}
									}
								}
							}
						}
						
						if ( find_start && use_skill != null) {
							bool find_cell_item = false;
							workObject to = w;
							// 持ち物セルにある場合だけ対象のアイテムも消費する
							if (w.battle_index == SingletonMonoBehaviour<SubPartyMng>.instance.connect.GetMyBattleIndex()) {
								var pm = SingletonMonoBehaviour<dbProgress>.instance.Get(party.partyNum);
								if (pm != null && pm.baggageItems != null) {
									foreach ( var baggageItem in pm.baggageItems.Values ) {
										if (baggageItem != null && baggageItem.mItem.id == use_skill.id) {
											find_cell = baggageItem;
											find_cell_item = true;
											break;
										}
									}
								}
							}
							if (find_cell_item) {
								// マルチプレイ中は、同じアイテム手持ちが全員一匹しか持っていないとは限らない
								if (SingletonMonoBehaviour<SubPartyMng>.instance.IsMulti() && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara(to.battle_index)) {
									SingletonMonoBehaviour<dbProgressDetails>.instance.useItem(party.partyNum, battle.time, use_skill.id);
								}
								if (find_cell != null) {
									find_cell.num--;
								}
							}

							AutoResurrect(to, use_skill, request, ref timespan, speed);
						}
					}
				}
			} else {
				// In single player, the first baggage cell with stock, RESURECT_ALL and MAP flags,
				// and a resurrection skill is chosen.
				infoItem selectResurrectCell = null;
				entityTriggerSkill skill = null;
				var progress = SingletonMonoBehaviour<dbProgress>.instance.Get(party.partyNum);
				if (progress != null && progress.baggageItems != null) {
					foreach ( var cell in progress.baggageItems.Values ) {
						if (cell != null && cell.mItem != null) {
							if (cell.num > 0) {
								if ((cell.mItem.useBattle & (int)dbItem.eItemUseMode.RESURECT_ALL) != 0 && (cell.mItem.useBattle & (int)dbItem.eItemUseMode.MAP) != 0) {
									var resurrection = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(cell.mItem.id);
									if (resurrection != null && resurrection.IsResurrection()) {
										selectResurrectCell = cell;
										skill = resurrection;
										break;
									}
								}
							}
						}
					}
				}
				if (skill != null) {
					// allDead ignores null slots, so a party of only empty slots also counts as
					// all dead.
					bool allDead = true;
					for (int i = 0; i < friendWork.Length; ++i) {
						if (friendWork[i] != null && !friendWork[i].IsDead()) {
							allDead = false;
							break;
						}
					}
					if (allDead) {
						// The single-player revive uses one item only when the whole party is
						// down, and targets friendWork[0] alone.
						workObject to = friendWork[0];	// 結果的に蘇生アイテムを所持しているのは、行軍時のみで先頭部隊
						SingletonMonoBehaviour<dbProgressDetails>.instance.useItem(party.partyNum, battle.time, skill.id);
						if (selectResurrectCell != null) {
							selectResurrectCell.num--;
						}
						
						AutoResurrect(to, skill, request, ref timespan, speed);
					}
				}
			}
			
			// 味方が全滅したら終了
			if (state[0] == null || state[0].hp <= 0) {
				if(state[1] == null || state[1].hp <= 0) {
					if(state[2] == null || state[2].hp <= 0) {
						if(state[3] == null || state[3].hp <= 0) {
							// This runs only when slots 0 to 3 are all empty or at hp 0 or below.
							// The item UI is closed, FriendAllDead is logged, the battle is saved,
							// and the call ends with mode still at EXCEC.
							Earth.BattleUI.Item.Close(partyNum, false);
                            GetLogBattle().Add(request.logid,
                                               new SubBattleTurn(timespan, SubBattleTurn.eCommand.FriendAllDead,
                                                                      own.battle_index, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.FRONTEND, eBATTLE_INDEX.FRIEND_0));
							timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_PLAYER_ALLDEAD * speed));
							
							// バトル続行情報を保存
							if(party != null) {
								BattleSave();
							}
							break;
						}
					}
				}
			}
			
			// CheckEnemyAllDead may log entries and advance timespan through ref. On true, the
			// battle is saved and mode is not changed here.
			if(CheckEnemyAllDead(ref timespan, speed, ref request))
			{
				// バトル続行情報を保存
				if(party != null)
				{
					BattleSave();
				}
			}
			else
			{
				//アクション終了時のAI行動を行う
                ActionEndAIExec2(request, ref timespan, speed);
                
                // ACTION_FINISH is logged after the end-of-action AI, closing this unit's action
                // before the save.
                GetLogBattle().Add(request.logid,
                                    new SubBattleTurn(timespan, SubBattleTurn.eCommand.ACTION_FINISH,
                                                           eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.FRIEND_0));
                timespan += TimeSpan.FromSeconds((GAMEDEFINE.TIME_WAIT_MIN * speed));


				// バトル続行情報を保存
				if(party != null)
				{
					BattleSave();
				}

				mode = eBATTLE_EXCEC_MODE.EXCEC; // 自分の番が終ったらもう一度行動コードを回す
			}
			break;
		// LOSE and WIN do nothing and return the response at once.
		case eBATTLE_EXCEC_MODE.LOSE:
			break;
		case eBATTLE_EXCEC_MODE.WIN:
			break;
		}
		
		// timespan is a value parameter, so the time advanced here reaches the caller only through
		// the timestamps of the logged entries.
		return response;
	}











#endregion
}
