/*
 * Turns battle actions into timed SubBattleTurn entries in a log keyed by request.logid. Every
 * step appends entries at the current TimeSpan and then pushes that TimeSpan forward by a
 * GAMEDEFINE wait scaled by speed. The methods share the fields own (the actor), ene (the target),
 * skillLv, the slot arrays state, order, friendWork and enemyWork, and the AI scratch object
 * aiMng.ioData. A normal action runs GetNextUnitIndex, then SelectActor, then SelectTarget, then
 * SelectSkill, then SelectSkill's chosen skill goes through SkillExec. SelectSkill must follow
 * SelectTarget, because it reads the skill the AI stored in ioData. CheckEnemyAllDead closes a won
 * battle and queues status clears, and StatusClearBattleEnd later applies those clears to the UI.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public partial class svBattleMng : SingletonMonoBehaviour<svBattleMng>
{
	// === 関数 === //
	public void ActionEndAIExec2(
		svBattleMng.paramRequestBattle request,
		ref TimeSpan timespan,
		float speed)
	{
		// The loop below overwrites the shared own and ene fields that SkillExec and CalcSkill
		// read, so the caller's actor and target are saved here and put back at the end.
		workObject old_ene = ene;
		workObject old_own = own;

		// Before any enemy reacts, the default target becomes the unit that just acted, which was
		// own on entry.
		ene = this.own;
		for (int j = 0; j < enemyWork.Length; j++) {
			// Only enemies that exist, are alive and have a positive overKillHp get a chance to
			// interrupt.
			if (enemyWork [j] != null && !enemyWork [j].IsDead () && enemyWork [j].overKillHp > 0) {

				this.own = enemyWork [j];

				// Only the first AI id of the reacting enemy is consulted.
				string ai_id = this.own.ownAI [0];
				// ioData is shared scratch space, so Init clears the previous unit's results
				// first. Setting baggageItems to null keeps items out of an enemy's choices.
				aiMng.ioData.Init ();
				aiMng.ioData.skills = this.own.ownSkillId;
				aiMng.ioData.baggageItems = null;
				// enemyList is passed as the actor's own side and friendList as the opposing side,
				// mirroring SelectTarget for enemies. Nothing is logged when the AI declines to
				// interrupt.
				if (aiMng.CalcInterruptAI (this.own, ai_id, enemyList, friendList, aiMng.ioData)) {

					if (aiMng.ioData.target != null) {
						this.ene = aiMng.ioData.target;
					}

					// The AI leaves the chosen trigger-skill id in ioData.id.
					entityTriggerSkill ret_skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get (aiMng.ioData.id);
					// The skill's fire effect is preloaded before its entries are logged.
					party.effectManager.Load (ret_skill.fireEffectId, 20);
					
					// ACTION_START and the ACTION_END below bracket every entry SkillExec writes.
					// Both waits around them are added with FromMilliseconds, while SkillExec adds
					// its waits with FromSeconds.
					GetLogBattle ().Add (request.logid, new SubBattleTurn (timespan, SubBattleTurn.eCommand.ACTION_START, this.own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, this.ene.battle_index, skillLv, 0, 0, 0, null, ret_skill.id,""));
					timespan = timespan + TimeSpan.FromMilliseconds (GAMEDEFINE.TIME_WAIT_MIN * speed);

					// SkillExec returns the advanced time rather than taking it by ref, so the
					// result must be assigned back.
					timespan = SkillExec (ret_skill, request, timespan, speed);

					GetLogBattle ().Add (request.logid, new SubBattleTurn (timespan, SubBattleTurn.eCommand.ACTION_END, this.own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, this.ene.battle_index, skillLv, 0, 0, 0, null, ret_skill.id,""));
					timespan = timespan + TimeSpan.FromMilliseconds (GAMEDEFINE.TIME_WAIT_MIN * speed);
				}
			}
		}

		// Restoring own and ene lets the caller continue with its own actor and target after the
		// interrupts.
		own = old_own;
		ene = old_ene;
	}

	// スキルの発動・命中処理　【スキルの種類で大別する】
	TimeSpan SkillExec( entityTriggerSkill skill, svBattleMng.paramRequestBattle request, TimeSpan timespan, float speed )
	{
		// スキルの種類による処理
		switch ( skill.atkType ) {
			// 通常攻撃
			case eSKILL_ATK_TYPE.PHYSICS:
				// Each case logs the visible part of the action at the current time and then
				// advances it. A PHYSICS skill logs a NormalAttack only when it is the default
				// skill, so any other PHYSICS skill goes straight to damage with no entry here.
				if ( skill.IsDefaultSkill() ) {
					GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.NormalAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
					timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
				}
				break;
			// 物理攻撃
			case eSKILL_ATK_TYPE.PHYSICS_USKILL:
				// PHYSICS_USKILL, BREATH, STONE, ACT and ESCAPE all log the same SkillAttack
				// command, so only the skill id in the entry tells them apart.
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.SkillAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
				break;
			// 魔法攻撃
			case eSKILL_ATK_TYPE.MAGIC:
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.MagicAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
				break;
			// 息
			case eSKILL_ATK_TYPE.BREATH:
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.SkillAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
				break;
			// 効果のみ攻撃ミス
			case eSKILL_ATK_TYPE.STONE:
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.SkillAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
				break;
			// アイテム使用
			case eSKILL_ATK_TYPE.ITEM:
				// Item use is recorded only for allies. In multiplayer it is recorded only on the
				// device whose character acted, and offline it is recorded every time.
				if( !own.isEnemy ){
					if (SingletonMonoBehaviour<SubPartyMng>.instance.IsMulti ()) {
						if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara (own.battle_index)) {
							SingletonMonoBehaviour<dbProgressDetails>.instance.useItem(party.partyNum, battle.time, skill.id );
						}
					} else {
						SingletonMonoBehaviour<dbProgressDetails>.instance.useItem(party.partyNum, battle.time, skill.id );
					}
				}
				// Unlike attacks, this entry names the actor's own side, and its wait is
				// TIME_USEITEM instead of TIME_ACTION.
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.UseItem, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.SELF, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_USEITEM * speed );
				break;
			// アクション
			case eSKILL_ATK_TYPE.ACT:
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.SkillAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
				break;
			// 逃げる -----------------
			case eSKILL_ATK_TYPE.ESCAPE:
				// The attempt is logged before the outcome is known, and both branches below
				// follow this same entry.
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.SkillAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );

				// 逃げられる状態なら必ず成功
				if( own.CanAction( workObject.eDO_ACTION.Escape ) && party.CanEscape() ){

					// 逃げる成功ログ.
					this.GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, "RPT_BATTLE_ESCAPE", string.Empty, string.Empty, 0, false) );
					// The escape message and the Escape command share one timestamp, and
					// own.Escape() runs only after both are logged. An ESCAPE skill never reaches
					// CalcSkill, whether it succeeds or fails.
					GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.Escape, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.SELF, own.battle_index, 0, 0, 0, 0, null,skill.id ) );
					timespan += TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_75 * speed);
					own.Escape();
				}
				// 逃げる失敗.
				else{
					// On a failed escape the same RPT_BATTLE_ESCAPE message is shown first and
					// then RPT_BATTLE_ESCAPE_MISS. Each message is followed by a TIME_WAIT_75
					// pause, so a failure takes two such pauses.
					this.GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, "RPT_BATTLE_ESCAPE", string.Empty, string.Empty, 0, false));
					timespan += TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_75 * speed);
					this.GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, "RPT_BATTLE_ESCAPE_MISS", string.Empty, string.Empty, 0, false));
					timespan += TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_75 * speed);
				}
				break;
			// メッセージ
			case eSKILL_ATK_TYPE.STRING_MSG:
				// When MSG_1 is empty, this case logs nothing and adds no time.
				if ( !string.IsNullOrEmpty( skill.GetSkillMessage( eSKILL_MESSAGE.MSG_1 ) ) ) {
					GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.SkillAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, skill.GetSkillMessage( eSKILL_MESSAGE.MSG_1 ),skill.id ) );
					timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_MESSAGE * speed );
				}
				break;
			// 仲間を呼ぶ
			case eSKILL_ATK_TYPE.CALL:
				// The call attempt names the caller as its own target.
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.SkillAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, null,skill.id ) );
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_WAIT_100 * speed );

				// Only enemies can call. An ally using CALL logs the attempt and nothing else.
				if ( own.isEnemy ) {

					bool blank_exist = false;
					int blank_pos = 0;
					// Only the first three enemy slots are searched, and the first one that is
					// empty or dead is used. For example, if slot 0 is alive and slot 1 is dead,
					// blank_pos becomes 1.
					for ( int blank = 0; blank < 3; blank++ ) {
						if ( this.enemyWork[blank] == null || this.enemyWork[blank].IsDead() ) {
							blank_exist = true;
							blank_pos = blank;
							break;
						}
					}
					
					// The caller's monster entity provides callId. An empty callId turns the call
					// into a miss even when a slot is free.
					SubChara sub_chara = party.GetSubCharaFromBattleID( own.battle_index );
					if ( string.IsNullOrEmpty( sub_chara.GetMonsterEntity().callId ) ) {
						blank_exist = false;
					}
					// 仲間が最大体数まで来ていたら、呼べない.
					else if( this.GetNameKindNum( sub_chara.GetMonsterEntity().callId ) > ( GAMEDEFINE.CALL_ENEMY_MAX - 3 ) ){
						// The count of the called kind already present, as given by
						// GetNameKindNum, must stay at or below CALL_ENEMY_MAX minus 3.
						blank_exist = false;
					}

					if ( blank_exist ) {
						
						entityMonster mon_entity = SingletonMonoBehaviour<dbMonster>.instance.Get(sub_chara.GetMonsterEntity().callId);
						
						// The summoned unit's battle index is PARTY_EN_POS_CENTER plus the chosen
						// slot, and it is built fresh from the monster database.
						enemy[blank_pos] = new workObject( (eBATTLE_INDEX)(GAMEDEFINE.PARTY_EN_POS_CENTER + blank_pos), mon_entity );;
						
						enemyWorkBase[blank_pos] = new workObject();
						// EnemyWork→EnemyWorkBaseへコピー
						CloneWorkObject(out this.enemyWorkBase[blank_pos], enemy[blank_pos]);
						
						// enemyWork and enemy now hold the same object. Its baseParam points to
						// the clone made just above, which keeps the unit's starting values.
						enemyWork[blank_pos] = enemy[blank_pos];
						enemyWork[blank_pos].baseParam = enemyWorkBase[blank_pos];
						// callFlag set to 1 marks this unit as a called one.
						enemyWork[blank_pos].callFlag = 1;
						
						//複数体呼んだ時、同モンスター（ブック（図鑑）Indexが同じ）であれば「名称識別番号」を１にする
						enemyWork[blank_pos].nameKind = this.CreateNameKind( this.enemyWork[blank_pos].bookIdx );
						// When the new unit shares a bookIdx with another enemy whose nameKind is
						// still 0, that other enemy is given nameKind 1 so the two can be told
						// apart. All four enemy slots are checked.
						for ( int duplicate_call = 0; duplicate_call < 4; duplicate_call++ ) {
							if ( duplicate_call != blank_pos
								&& this.enemyWork[duplicate_call] != null
								&& this.enemyWork[blank_pos] != null
								&& this.enemyWork[duplicate_call].bookIdx == this.enemyWork[blank_pos].bookIdx
								&& this.enemyWork[duplicate_call].nameKind == 0 ) {
								this.enemyWork[duplicate_call].nameKind = 1;
							}
						}

						// The state slot mirrors the enemyWork slot, so the called unit is counted
						// by CheckEnemyAllDead and CalcOrder.
						state[GAMEDEFINE.PARTY_EN_POS_CENTER + blank_pos] = enemyWork[blank_pos];
						
						// 行動順にも加える.
						for(int order_index = (this.order.Length - 1); order_index >= 0; order_index--){
							// The called unit takes the last empty or dead place in the order,
							// searching from the end. The next CalcOrder re-ranks it by agility.
							if( this.order[order_index] == null || this.order[order_index].IsDead() ){
								this.order[order_index] = this.state[GAMEDEFINE.PARTY_EN_POS_CENTER + blank_pos];
								break;
							}
						}

						// 呼ばれたモンスター表示.
						GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.CallEnemy, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, enemyWork[blank_pos].battle_index, 0, 0, 0, 0, sub_chara.GetMonsterEntity().callId, string.Empty,string.Empty ) );
						// The CallEnemy entry carries the called monster id so the new unit can be
						// shown, and the success message follows after TIME_ACTION.
						timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
						// 呼んだ成功ロギング
						GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, enemyWork[blank_pos].battle_index, 0, 0, 0, 0, "RPT_BATTLE_CALL_SUCCESS", string.Empty, string.Empty, 0, false ) );
						timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_WAIT_75 * speed );
					}
					// 仲間が最大体数まで来ていたら、呼べない.
					else{
						// 呼んだ失敗ロギング
						GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, "RPT_BATTLE_CALL_MISS", string.Empty, string.Empty, 0, false ) );
						// A miss, whether from no free slot, no callId or too many of that kind,
						// waits TIME_ACTION instead of TIME_WAIT_75.
						timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
					}
				}
				break;
			// CCL
			case eSKILL_ATK_TYPE.CCL_PACK:
				// No wait is added after this message. CreateMetamoCommand adds its own wait after
				// the Metamo entry.
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, skill.GetSkillMessage( eSKILL_MESSAGE.MSG_1 ),string.Empty,string.Empty,0,false));
				CreateMetamoCommand( own, ref timespan, speed, ref request );
				break;
			// イベント発動
			case eSKILL_ATK_TYPE.EVENT:
				// The EVENT entry carries MSG_1 as its payload in the message field.
				GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.BattleEvent, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, own.battle_index, 0, 0, 0, 0, skill.GetSkillMessage( eSKILL_MESSAGE.MSG_1 ),string.Empty,string.Empty,0,false));
				timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
				break;
		}

		// Every type except ESCAPE goes on to CalcSkill, including ITEM, CALL, STRING_MSG and
		// EVENT.
		if (skill.atkType != eSKILL_ATK_TYPE.ESCAPE)
		{

			// reverseDamage is set when the first skill action's range disagrees with the actual
			// target. For example, an ally using an enemy-range skill on another ally gives true
			// against false, so reverseDamage is true.
			bool reverseDamage = false;
			if (skill.GetSkillAction(0).IsRangeEnemy() != IsOpponent(own, ene))
			{
				reverseDamage = true;
			}

			// CalcSkill normally gets the actor's own side first and the opposing side second.
			// When reverseDamage is set, the two arrays are swapped. The enemy branch mirrors the
			// ally branch.
			if (own.isEnemy == false)
			{
				if (reverseDamage == false)
				{
					CalcSkill(skill, skillLv, own, ene, ref timespan, speed, ref request,friendWork,enemyWork);
				}
				else
				{
					CalcSkill(skill, skillLv, own, ene, ref timespan, speed, ref request,enemyWork,friendWork);
				}
			}
			else
			{
				if (reverseDamage == false)
				{
					CalcSkill(skill, skillLv, own, ene, ref timespan, speed, ref request,enemyWork,friendWork);
				}
				else
				{
					CalcSkill(skill, skillLv, own, ene, ref timespan, speed, ref request,friendWork,enemyWork);
				}
			}
		}

		// メッセージ表示 ダメージの後で表示
		string msg = skill.GetSkillMessage( eSKILL_MESSAGE.MSG_2 );
		// MSG_2 is shown after the damage entries, and only when it is not empty.
		if ( !string.IsNullOrEmpty( msg ) ) {
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.PARTY, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, msg, skill.id ) );
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_DAMAGE_MSG * speed );
		}
		// The caller must store this value, because SkillExec works on a copy of the time.
		return timespan;
	}

	// 自動蘇生スキルの演出
	void AutoResurrect( workObject resurrectWork, entityTriggerSkill skill, svBattleMng.paramRequestBattle request, ref TimeSpan timespan, float speed )
	{
		// The revive is logged like an action at fixed skill level 1, with the revived unit as
		// both actor and target.
		GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.ACTION_START, resurrectWork.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, resurrectWork.battle_index, 1, 0, 0, 0, null, skill.id ));
		// These waits use FromSeconds, unlike the millisecond waits around ActionEndAIExec2.
		timespan = timespan + TimeSpan.FromSeconds( GAMEDEFINE.TIME_WAIT_MIN * speed );

		// The revive is shown as an item use on the unit's own side.
		GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.UseItem, resurrectWork.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.SELF, resurrectWork.battle_index, 0, 0, 0, 0, null, skill.id ) );
		timespan = timespan + TimeSpan.FromSeconds( GAMEDEFINE.TIME_USEITEM * speed );

		// The second skill action runs only when calcAction reports that the first one succeeded,
		// and both actions use level 1 and a rate of 1.
		if (calcAction(skill, 1, skill.GetSkillAction(0), 0, resurrectWork, resurrectWork, 1f, ref timespan, speed, ref request))
		{
			calcAction(skill, 1, skill.GetSkillAction(1), 1, resurrectWork, resurrectWork, 1f, ref timespan, speed, ref request);
		}


		GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.ACTION_END, resurrectWork.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, resurrectWork.battle_index, 1, 0, 0, 0, null, skill.id ));
		timespan = timespan + TimeSpan.FromSeconds( GAMEDEFINE.TIME_WAIT_MIN * speed );
		// The effects are loaded only after every entry is logged.
		party.effectManager.Load( skill.fireEffectId, 20 );

		// スキル受けのエフェクトをロード
		party.effectManager.Load( skill.GetHitEffectName(0), 10 );
	}

	// すべての敵が死んだかのチェック、ログ書き出し
	bool CheckEnemyAllDead( ref TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request )
	{
		// Only the four enemy positions are checked. A position counts as down when it is empty or
		// its hp is 0 or less, whether or not death was processed.
		if ( ( state[GAMEDEFINE.PARTY_EN_POS_1] == null || state[GAMEDEFINE.PARTY_EN_POS_1].hp <= 0 )
			&& ( state[GAMEDEFINE.PARTY_EN_POS_2] == null || state[GAMEDEFINE.PARTY_EN_POS_2].hp <= 0 )
			&& ( state[GAMEDEFINE.PARTY_EN_POS_3] == null || state[GAMEDEFINE.PARTY_EN_POS_3].hp <= 0 )
			&& ( state[GAMEDEFINE.PARTY_EN_POS_4] == null || state[GAMEDEFINE.PARTY_EN_POS_4].hp <= 0 ) ) {

			// アイテムポップアップ終了
			Earth.BattleUI.Item.Close( partyNum, false );

			// 残存ステータスのバトル終了時発動分をまとめて処理する.
			for ( int index = 0; index < this.state.Length; index++ ) {

				// End-of-battle statuses are processed for every occupied slot, allies included.
				// Status damage is logged first, then the change is flushed.
				if ( this.state[index] != null ) {
					CalcAndCreateStatusDamage( this.state[index], eStatusChangeTiming.EndBattle, ref timespan, speed, ref request );
					this.state[index].FlashCalcStatusChange( eStatusChangeTiming.EndBattle);

					// クリアされるステータスを積む
					List<string> clear_status = this.state[index].statusMng.ClearEndBattle();
					// The statuses removed at battle end are only queued per slot here.
					// StatusClearBattleEnd later reports them to the UI, and new names are
					// appended to any list already queued.
					if ( clear_status != null && clear_status.Count > 0 ) {
						if ( clearOnBattleEndListArray[index] != null ) {
							clearOnBattleEndListArray[index].AddRange(clear_status);
						}
						else{
							clearOnBattleEndListArray[index] = clear_status;
						}
					}
				}
			}

			// The Finish entries need an enemy target. If ene is missing or is an ally,
			// enemyWork[0] is used.
			if ( ene == null || ene.isEnemy == false ) {
				ene = this.enemyWork[0];
			}

			// endBattle
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.Finish, own.battle_index, eBATTLE_TARGET.PARTY, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, partyMsgKind, 0, 0, null) );
			// Finish, ItemDropPos, BattleCommandEnd and WAIT_TIME follow in this order, each with
			// its own wait. The longest wait, TIME_ENEMY_ALLDEAD, comes after BattleCommandEnd.
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_WAIT_MIN * speed );
			
			// アイテムドロップ.
			this.GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.ItemDropPos, own.battle_index, eBATTLE_TARGET.PARTY, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, partyMsgKind, 0, 0, null ) );
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_WAIT_MIN * speed );

			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.BattleCommandEnd, own.battle_index, eBATTLE_TARGET.PARTY, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null) );
			// TIME_ENEMY_ALLDEAD is the pause before the trailing WAIT_TIME entry.
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ENEMY_ALLDEAD * speed );

			// イベント設定とcomeから最初の行動は例外が起こるので、WAIT_TIMEを「１個」挿入して回避.
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.WAIT_TIME, 0, eBATTLE_TARGET.PARTY, eBATTLE_SIDE.ENEMY, 0, 0, 0, 0, 0, null ) );
			// logspan receives the time after every entry, so it covers the whole closing
			// sequence.
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_WAIT_MIN * speed );

			// 演出開始をReturn値へ
			response.logspan = timespan;
			// Setting mode to WIN and returning true tells the caller the battle is over. A false
			// return leaves the time and the log unchanged.
			response.dead = false;

			mode = eBATTLE_EXCEC_MODE.WIN;
			return true;
		}
		return false;
	}

	// カウンターパック(CCL)
	void CounterPack( string skillId, int skillLv, workObject own, workObject ene, ref TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request, workObject[] teams, workObject[] enemys )
	{
		// The counter skill is looked up by id, with the given actor, target and level.
		entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get( skillId );
		GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.ACTION_START, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, skillLv, 0, 0, 0, null, skill.id ) );
		// The start and end markers each add only 1 ms, so the counter's visible time comes from
		// the attack and CalcSkill.
		timespan = timespan + TimeSpan.FromMilliseconds( 1 );

		// 反撃を受けた対象が対象を攻撃する.
		if ( skill.IsDefaultSkill() ) {
			// As in SkillExec, only the default skill logs a NormalAttack before damage.
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.NormalAttack, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, 0, 0, 0, 0, null, skill.id ) );
			timespan +=  TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
		}
		// The team arrays are passed through as given, with no range check like the one SkillExec
		// does.
		CalcSkill(skill, skillLv, own, ene, ref timespan, speed, ref request,teams,enemys);

		GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.ACTION_END, own.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, ene.battle_index, skillLv, 0, 0, 0, null, skill.id ) );
		timespan = timespan + TimeSpan.FromMilliseconds( 1 );
	}

	/// ステータスクリア　バトル終了時
	public void StatusClearBattleEnd() {

		// Each queued status name is turned into a StatusAddition and passed to the UI for its
		// slot.
		for ( int index = 0; index < this.state.Length; index++ ) {
			List<string> clear_status_array = clearOnBattleEndListArray[index];
			if ( clear_status_array != null && clear_status_array.Count > 0 ) {
				foreach ( string clear_status in clear_status_array ) {
					StatusAddition stat_add = new StatusAddition();
					stat_add.entity = SingletonMonoBehaviour<dbStatusChange>.instance.Get( clear_status );
					stat_add.id = clear_status;
					SubPartyUI.OnChangeStatus( partyNum, this.state[index], stat_add );
				}
			}

			// The slot's list is reset even when it was empty, so a second call reports nothing.
			clearOnBattleEndListArray[index] = null;
		}
	}

	public void EnemyAllDead()
	{
		// Only hp is zeroed and nothing is logged. The next CheckEnemyAllDead call then sees every
		// enemy position as down.
		for ( int index = 0; index < this.state.Length; index++ ) {
			if ( this.state[index] != null && this.state[index].isEnemy ) {
				// ダメージ.
				this.state[index].hp = 0;
			}
		}
	}

	public void EndMission()
	{
		// Every occupied slot, ally or enemy, has all of its statuses cleared.
		for ( int index = 0; index < this.state.Length; index++ ) {
			if ( this.state[index] != null ) {
				// ゲームオーバーと脱出時に残存ステータスをクリアする.
				this.state[index].statusMng.Clear();
			}
		}
	}

	// 自分のターンか調べる
	int GetNextUnitIndex( out bool turnEnd )
	{
		// The loop takes at most order.Length steps. A unit with wait_turn above 0 loses one from
		// it and is passed over, and empty places are skipped. For example, with 8 places and
		// actionUnit at 6, if order[6] has wait_turn 1 it drops to 0, order[7] is empty, and the
		// third step reaches 8. That ends the turn, reranks the order and returns 0.
		turnEnd = false;

		for ( int index = 0; index < this.order.Length; index++ ) {
			// 残りターン数を持っているモンスターのターン数を減算しつつ、次の行動へ.
			if( actionUnit < this.order.Length && this.order[actionUnit] != null && this.order[actionUnit].wait_turn > 0 ){
				this.order[actionUnit].wait_turn--;
				actionUnit++;
			}
			else{
				// 行動予定ユニットが充足したら、またカウントをゼロに戻す
				if ( actionUnit >= this.order.Length ) {
					// turnEnd is true only on this path. Here the turn counters advance, the order
					// is rebuilt, and actionUnit restarts at the index CalcOrder returns.
					turnEnd = true;

					// ゲームオーバー条件
					party.resultData.turnCt++;
					// 報酬計算
					localTurn++;

					// ボスバトルだったらカウント.
					if( battle.IsBossEvent() ){
						party.resultData.bossTurnCt++;
					}

					// 行動順スピード再計算
					int unit = CalcOrder();
					actionUnit = unit;
					return unit;
				}
				else if( this.order[actionUnit] != null ){
					// The returned index is this unit's place in order, and actionUnit moves past
					// it for the next call.
					int unit = actionUnit;
					actionUnit++;
					return unit;
				}
				else{
					actionUnit++;
				}
			}
		}

		// This is reached when every step only decremented a wait or skipped a place. turnEnd
		// stays false, and the index may equal order.Length, which SelectActor turns into null.
		return actionUnit;
	}


	// バトルイベント初期化
	void InitBattleEndEvent()
	{
		// A null name means no battle-end event is pending.
		this.battle_end_event_eventName = null;
	}

	/// 予約
	void ReserveBattleEndEvent( string eventName )
	{
		// A later reservation replaces any earlier one, so only one event is kept.
		this.battle_end_event_eventName = eventName;
	}

	public bool IsBattleEndEvent()
	{
		// An empty name counts as no event here.
		return !string.IsNullOrEmpty( this.battle_end_event_eventName );
	}

	/// コマンドターンを使って作成する
	public SubBattleTurn CreateBattleEndEventCommandTurn( TimeSpan timespan )
	{
		// The pending name is used once and then cleared. The method returns null when none is
		// pending.
		SubBattleTurn result = null;
		if ( this.battle_end_event_eventName != null ) {
			result = this.CreateEventCommandTurn( timespan, this.battle_end_event_eventName );
			battle_end_event_eventName = null;
		}
		return result;
	}

	/// イベント発動コマンドを作成する
	public SubBattleTurn CreateEventCommandTurn( TimeSpan timespan, string eventName )
	{
		// The same entry the appear step logs for an opening event: the enemy field plays the
		// named event.
		return new SubBattleTurn( timespan, SubBattleTurn.eCommand.BattleEvent, eBATTLE_INDEX.ENEMYFIELD, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.ENEMYFIELD, 0, 0, 0, 0, eventName );
	}

	/// イベント発動コマンドをログに積む
	public void CreateEventCommand( svBattleMng.paramRequestBattle request, TimeSpan timespan, string eventName )
	{
		// The entry is appended to the request's log at the given time.
		GetLogBattle().Add( request.logid, CreateEventCommandTurn( timespan, eventName ) );
	}

	/// マルチ：親機から届いたターン切り替え
	public void TurnChangeCommand( svBattleMng.paramRequestBattle request, TimeSpan timespan, int turnFlag, int turnCount )
	{
		// The host logs its own turn changes and surprise while it runs the battle, so only
		// guests take them from the host's message.
		if ( SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() ) {
			return;
		}

		// The guest takes the host's turn count, and oldTurn is set to the same value.
		localTurn = turnCount;
		oldTurn = localTurn;

		// 1: プレイヤー先制 -1: エネミー先制 0: 通常のターン切り替え
		if ( turnFlag > 0 ) {
			// On a player surprise attack, enemy slots 4 to 7 get wait_turn 1, so GetNextUnitIndex
			// passes over them once. The wait here is not scaled by speed.
			firstAttackKind = 1;
			for ( int i = 4; i <= 7; ++i ) {
				if ( state[i] != null ) {
					state[i].wait_turn = 1;
				}
			}
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.FirstAttack, eBATTLE_INDEX.FRIEND_0, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.FRONTEND, eBATTLE_INDEX.ENEMYFIELD, 0, partyMsgKind, 0, 0, null ) );
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_PLAYER_FASTATTACK );
		}
		else if ( turnFlag < 0 ) {
			// On an enemy surprise attack, ally slots 0 to 3 are held for one pass instead.
			firstAttackKind = -1;
			for ( int i = 0; i <= 3; ++i ) {
				if ( state[i] != null ) {
					state[i].wait_turn = 1;
				}
			}
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.FirstAttack, eBATTLE_INDEX.ENEMYFIELD, eBATTLE_TARGET.MYSELF, eBATTLE_SIDE.ENEMY, eBATTLE_INDEX.FRIEND_0 ) );
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ENEMY_FASTATTACK );
		}
		else {
			firstAttackKind = 0;
			// The shown turn is one past the count received. For example, turnCount 2 is logged as
			// turn 3. TurnChangeEnd is logged TIME_TURN_CHANGE later.
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.TurnChange, friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index, localTurn + 1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK" ) );
			timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_TURN_CHANGE );
			GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.TurnChangeEnd, friendWork[0].battle_index, eBATTLE_TARGET.NORMAL, eBATTLE_SIDE.ENEMY, friendWork[0].battle_index, localTurn + 1, 0, 0, 0, "RPT_BATTLE_TURN_BLANK" ) );
		}
	}

	/// 敵ワークを別のモンスターで作り直す(メタモルフォーゼ)
	public void RemakeEnemyWork( int num, string id )
	{
		// The old object is kept so its place in order can be found after the slot is replaced.
		workObject old = enemyWork[num];
		entityMonster mon_entity = SingletonMonoBehaviour<dbMonster>.instance.Get( id );

		// Enemy slot num has battle index ENEMY1 plus num, and its state slot is num plus 4.
		enemy[num] = new workObject( (eBATTLE_INDEX)( (int)eBATTLE_INDEX.ENEMY1 + num ), mon_entity );
		enemyWorkBase[num] = new workObject();
		CloneWorkObject( out this.enemyWorkBase[num], enemy[num] );

		enemyWork[num] = enemy[num];
		enemyWork[num].baseParam = enemyWorkBase[num];
		// Unlike a called unit, the new form gets no callFlag and no nameKind.
		state[num + 4] = enemyWork[num];

		// The new form takes the old one's place in the action order, so it acts when the old one
		// would have.
		for ( int index = 0; index < order.Length; index++ ) {
			if ( old != null && order[index] == old ) {
				order[index] = enemyWork[num];
			}
		}
	}

	/// 表示形態変更コマンドを作成する
	void CreateMetamoCommand( workObject work, ref TimeSpan timespan, float speed, ref svBattleMng.paramRequestBattle request )
	{
		// An enemy's work name is its monster id; a monster without a next form does not change.
		entityMonster mon_entity = SingletonMonoBehaviour<dbMonster>.instance.Get( work.name );
		// Nothing is logged and no time passes when the monster is missing or has no next form.
		if ( mon_entity == null || string.IsNullOrEmpty( mon_entity.metamoMonsterId ) ) {
			return;
		}
		string metamoId = mon_entity.metamoMonsterId;

		// The slot number is found from the battle index. For example, ENEMY1 plus 2 gives slot 2.
		// The entry below still uses the old object, whose battle index is the same.
		RemakeEnemyWork( (int)work.battle_index - (int)eBATTLE_INDEX.ENEMY1, metamoId );

		// The Metamo entry carries the new monster id.
		GetLogBattle().Add( request.logid, new SubBattleTurn( timespan, SubBattleTurn.eCommand.Metamo, work.battle_index, eBATTLE_TARGET.SELF, eBATTLE_SIDE.ENEMY, work.battle_index, 0, 0, 0, 0, metamoId ) );
		timespan += TimeSpan.FromSeconds( GAMEDEFINE.TIME_ACTION * speed );
	}

	/// 行動順を算出する
	int CalcOrder()
	{
		// Every slot is ranked by its current agility; ComparerWorkObjectOrder puts the highest
		// first and empty slots ahead of all units, which GetNextUnitIndex skips.
		for ( int index = 0; index < this.state.Length; index++ ) {
			// The order is rebuilt from state every time, which requires order to be at least as
			// long as state.
			this.order[index] = this.state[index];
			if ( this.state[index] != null ) {
				// order_point is the unit's current AGI, including any change from its present
				// parameters.
				this.state[index].order_point = this.state[index].GetParam( eWORK_PARAM.AGI );
			}
		}
		Array.Sort( this.order, new ComparerWorkObjectOrder() );
		// Returning 0 makes the next action start at the first place in the new order.
		return 0;
	}

	/// 行動者の選択
	workObject SelectActor( bool isCutting, int cuttingUnitNo, int cuttingSkillLv, int actionOrder )
	{
		// A trump card names its own user and level; otherwise the unit at this place in the order
		// acts.
		if ( isCutting ) {
			// skillLv is set even when the slot number is out of range and null is returned.
			skillLv = cuttingSkillLv;
			if ( cuttingUnitNo < 0 || this.state.Length <= cuttingUnitNo ) {
				return null;
			}
			// The slot number indexes state directly, not the action order.
			return this.state[cuttingUnitNo];
		}
		if ( actionOrder < 0 || this.order.Length <= actionOrder ) {
			return null;
		}
		// An index outside order, such as the one GetNextUnitIndex can return, yields null.
		return this.order[actionOrder];
	}

	/// ターゲットの選択
	workObject SelectTarget( List<infoItem> baggageItems, ref int cuttingTargetUnitNo, int lockonOrder )
	{
		// The lists are rebuilt from every non-null slot, dead units included, so the AI sees the
		// current sides.
		friendList.Clear();
		enemyList.Clear();
		for ( int i = 0; i < friendWork.Length; i++ ) {
			if ( friendWork[i] != null ) {
				friendList.Add( friendWork[i] );
			}
		}
		for ( int i = 0; i < enemyWork.Length; i++ ) {
			if ( enemyWork[i] != null ) {
				enemyList.Add( enemyWork[i] );
			}
		}

		// The actor's AI picks the target and the skill together; SelectSkill reads the skill from
		// ioData afterwards. Only allies may use the baggage items.
		aiMng.ioData.Init();
		aiMng.ioData.skills = own.ownSkillId;
		if ( !own.isEnemy ) {
			aiMng.ioData.baggageItems = baggageItems;
			// The actor's own side is passed first. For an enemy, the two lists are swapped.
			aiMng.CalcAI( own, own.ownAI[0], friendList, enemyList, aiMng.ioData );
		}
		else {
			aiMng.CalcAI( own, own.ownAI[0], enemyList, friendList, aiMng.ioData );
		}

		workObject target = aiMng.ioData.target;

		// 索敵：ロックオン中の敵がいれば、敵を狙う行動はその敵へ向ける
		if ( !own.isEnemy && target != null && IsOpponent( own, target )
			&& 0 <= lockonOrder && lockonOrder < this.state.Length
			&& CanTarget( this.state[lockonOrder] ) && IsOpponent( own, this.state[lockonOrder] ) ) {
			// The lock-on applies only to an ally whose AI already chose an opposing target, and
			// only when the locked slot can be targeted and is also an opponent.
			target = this.state[lockonOrder];
		}

		if ( target == null ) {
			// A null target falls back to the actor itself, so this method never returns null.
			target = own;
		}
		return target;
	}

	/// スキルの選択
	string SelectSkill( svBattleMng.paramRequestBattle request, ref TimeSpan timespan, string cuttingSkillId, bool isCutting, int cuttingSkillLv )
	{
		string skillId;
		if ( isCutting ) {
			// A trump card supplies both the skill and the shared skillLv.
			skillId = cuttingSkillId;
			skillLv = cuttingSkillLv;
		}
		else {
			// The AI's choice from SelectTarget; without one the unit uses its default attack.
			skillId = aiMng.ioData.id;
			// An empty AI choice falls back to the unit's default attack skill.
			if ( string.IsNullOrEmpty( skillId ) ) {
				skillId = own.defaultAtkSkill;
			}
		}

		// マルチの親機は選んだ行動を送信データに積む
		if ( SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()
			&& SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() && !isReceive ) {
			// Only the host writes the choice into sendData, and only when the action did not
			// itself come from a received message.
			SubConnect.ConnectData send = SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData;
			send.skill = skillId;
			send.level = skillLv;
			send.isCutting = isCutting;
			// Every device reseeds with this before it plays the action, so all of them roll the
			// same numbers.
			send.seed = UnityEngine.Random.Range( 0, int.MaxValue );
		}
		// The skill id returned is the one SkillExec later runs through dbTriggerSkill.
		return skillId;
	}

	public void Clear()
	{
		// ポインタクリア
		for ( int index = 0; index < friendWork.Length; index++ ) {
			// Only references are cleared, and every array keeps its length. Queued lists in
			// clearOnBattleEndListArray are not touched here.
			friendWork[index] = null;
		}
		for ( int index = 0; index < enemyWork.Length; index++ ) {
			enemyWork[index] = null;
		}
		// バトル開始時のステータス.
		for ( int index = 0; index < friendWorkBase.Length; index++ ) {
			friendWorkBase[index] = null;
		}
		for ( int index = 0; index < enemyWorkBase.Length; index++ ) {
			enemyWorkBase[index] = null;
		}
		for ( int index = 0; index < state.Length; index++ ) { 
			state[index] = null;
		}
		for ( int index = 0; index < order.Length; index++ ) {
			order[index] = null;
		}
		for ( int index = 0; index < enemy.Length; index++ ) {
			enemy[index] = null;
		}
		// friendList and enemyList are emptied as well. SelectTarget rebuilds them before its next
		// use.
		friendList.Clear();
		enemyList.Clear();
	}

	// system
	string DictToString(Dictionary<string, int> dict)
	{
		// The dictionary is written as a JSON object.
		return MiniJSON.Json.Serialize(dict);
	}

	Dictionary<string, int> StringToDict(string json)
	{
		// A null or empty string gives null, and so does JSON that is not an object.
		if (string.IsNullOrEmpty(json)) {
			return null;
		}
		Dictionary<string, int> dict = null;
		Dictionary<string, object> dict_object = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		if (dict_object != null)
		{
			dict = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> pair in dict_object)
			{
				// Each value is unboxed as Int64, so every value must be a JSON integer. Any other
				// kind throws InvalidCastException. The conversion to int truncates without a
				// check. For example, 5 becomes 5.
				Int64 val = (Int64)pair.Value;
				dict.Add(pair.Key, (int)val);
			}
		}
		return dict;
	}

	/*====================================================================================*/
	// Request/Response
	/*====================================================================================*/
	// バトル依頼パラメータ
	public class paramRequestBattle
	{
		/// <summary>
		/// logid is the key under which every entry for this battle is logged.
		/// </summary>
		public string logid; // log名
		public workObject[] friend;//パーティ味方ユニット
		public int enemyCount;//戦闘する相手の数
		public string[] enemyid;//相手id
		public List<infoItem> baggageItems;
		public List<string> baggageCooking;
		public string eventid = null;//強制戦闘
		public int[] enemyGauge;
		public string dropItemId; //敵が持つアイテム
		public paramRequestBattle( string logid,
									workObject[] friend,
									int enemyCount,
									string[] p_enemyid,
									List<infoItem> baggageItems,
									List<string> baggageCooking,
									string[] dropItem,
									string eventid = null) {
			// enemyCount and baggageCooking are not assigned by this constructor and keep their
			// defaults.
			this.logid = logid;
			this.friend = friend;
			// Both arrays get PARTY_MEMBER_MAX places, but only the first four are filled, so
			// p_enemyid needs at least four entries.
			this.enemyid = new string[GAMEDEFINE.PARTY_MEMBER_MAX];
			this.enemyGauge = new int[GAMEDEFINE.PARTY_MEMBER_MAX];

			for ( int index = 0; index < 4; index++ ) {
				this.enemyid[index] = p_enemyid[index];
				this.enemyGauge[index] = 0;
			}
			
			this.baggageItems = baggageItems;

			// An empty dropItem array leaves dropItemId null, and only its first entry is used.
			if (dropItem.Length > 0) {
				this.dropItemId = dropItem[0];
			}
			this.eventid = eventid;
		}
	}

	// バトル返答パラメータ
	public class paramResponseBattle
	{
		/// <summary>
		/// CheckEnemyAllDead sets logspan to the time after its closing entries and sets dead to
		/// false.
		/// </summary>
		public TimeSpan logspan;          // スリープ間隔
		public bool dead = false;		  // こけた？
	}

	public class BattleLogReference
	{
		/// <summary>
		/// Entries for each id are kept in one list, in the order they were added.
		/// </summary>
		public Dictionary<string, List<SubBattleTurn>> m_BattleLog = new Dictionary<string, List<SubBattleTurn>>();
		public BattleLogReference()
		{
		}
		// バトルログを追加する
		public void Add( string id, SubBattleTurn entity )
		{
			// The first entry for an id creates that id's list.
			if ( m_BattleLog.ContainsKey( id ) ) {
				m_BattleLog[id].Add( entity );
			}
			else {
				m_BattleLog.Add( id , new List<SubBattleTurn>() );
				m_BattleLog[id].Add( entity );
			}
		}
		// 指定のコードをリストでもらう
		public List<SubBattleTurn> GetBattleLog( string id )
		{
			// An id with no entries gives null, not an empty list.
			if ( m_BattleLog.ContainsKey( id ) ) {
				return m_BattleLog[id];
			}
			return null;
		}
	}
}
