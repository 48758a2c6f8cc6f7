/*
 * Represents one queued battle step: a command kind, attacker and defender indices, up to four
 * integer payloads, a string and a skill ID. The caller fills party, chara1 and chara2, then calls
 * StartTurn once. StartTurn applies the immediate effects (animations, sounds, UI, member HP or
 * MP, result counters) and then builds a log line through AddBattleReport. After that, UpdateTurn
 * is polled each frame and returns true while the step still needs time, such as a fade, an enemy
 * call-in or an event director. battle.totalDmg is shared across steps: ACTION_START sets it up,
 * EffectiveHP fills it, and ACTION_END reports it and clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SubBattleTurn : ObjectBase
{
	/// <summary>
	/// Kind of step. StartTurn, UpdateTurn and AddBattleReport each switch on it, and a kind
	/// missing from one of those switches does nothing in that method.
	/// </summary>
	public enum eCommand
	{
		FirstAttack,
		DisappearName,
		NormalAttack,
		SkillAttack,
		MagicAttack,
		MagicHeal,
		MagicSupport,
		CriticalAttack,
		EffectiveHP,
		EffectiveMP,
		EffectiveStatus,
		EffectiveCT,
		AddStatus,
		MissAttack,
		MissStatus,
		Refrect,
		Absorb,
		UseItem,
		Dead,
		Escape,
		ItemDropPos,
		ItemDrop,
		Finish,
		Resurrection,
		Reward,
		Levelup,
		ACTION_START,
		ACTION_END,
		ACTION_FINISH,
		WAIT_TIME,
		StartAttackMotion,
		FocusCamera,
		CuttingSkillUse,
		FriendAllDead,
		DrawMessage,
		BattleCommandEnd,
		CallEnemy,
		Metamo,
		CriticalMagic,
		BattleEvent,
		PlayStatusEffect,
		LastAttack,
		ActionFailed,
		TurnChange,
		TurnChangeEnd
	}
	/// <summary>
	/// Values carried in value2. LastAttack tests bit 4, so SKILL_FINISH (4) and SKLL_FINISH_DEAD
	/// (6 = 4 | 2) both count as a skill finish, while DEAD_ATTACK (2) alone does not.
	/// </summary>
	public enum eValue2Command
	{
		DAMAGE,
		HEAL_HP,
		DEAD_ATTACK,
		SKILL_FINISH = 4,
		SKLL_FINISH_DEAD = 6
	}
	public enum eBattleEventValue1
	{
		StartBattle,
		DeadTargetEnemy
	}
	public TimeSpan time;

	public eCommand command;

	public eBATTLE_INDEX attacker;

	public eBATTLE_TARGET target;

	public eBATTLE_SIDE targetSide;

	public eBATTLE_INDEX defender;

	/// <summary>
	/// The payload meaning depends on command. EffectiveHP adds value1 to the damage total.
	/// EffectiveMP subtracts value1 from a member's MP. AddStatus reads value1 as the old rank and
	/// value2 as the new one. TurnChange shows value1 as the turn number.
	/// </summary>
	public int value1;

	public int value2;

	public int value3;

	public int value4;

	public string str1;

	private string _skillID;

	/// <summary>
	/// Cached result of the dbTriggerSkill lookup for _skillID, refreshed only by the skillID
	/// setter.
	/// </summary>
	private entityTriggerSkill _skillIDToentityTriggerSkill;

	public string statusChangeID;

	public int combo;

	public bool isMaxSkill;

	public int dmgEffect;

	public int cmdPackId;

	public SubParty party;

	public SubChara chara1;

	public SubChara chara2;

	/// <summary>
	/// Progress through the EffectiveHP/EffectiveMP wait in UpdateTurn. StartTurn resets it to 0 so
	/// every step starts its wait fresh.
	/// </summary>
	private int m_state;

	/// <summary>
	/// Phase of the CallEnemy sequence (0 start, 1 fade-out wait, 2 fade-in wait, 3 no-fade
	/// finish). StartTurn resets it for each CallEnemy step.
	/// </summary>
	private int callDirect;

	/// <summary>
	/// Seconds left in the current CallEnemy phase, lowered by the battle delta time on each
	/// UpdateTurn call.
	/// </summary>
	private float callDirectCt;

	public bool isProcessed;

	public GameObject objChangeBG;

	public SubModel modelBG;

	public entityBG entBG;

	/// <summary>
	/// Event director created by StartEvent and run by UpdateEvent for BattleEvent steps.
	/// </summary>
	private SubBattleDirector director;

	/// <summary>
	/// Each assignment looks the ID up in dbTriggerSkill straight away. Writing the property keeps
	/// skillIDToentityTriggerSkill in step with the ID; writing _skillID directly would not.
	/// </summary>
	public string skillID
	{
		get
		{
			return _skillID;
		}
		set
		{
			_skillID = value;
			_skillIDToentityTriggerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillID);
		}
	}

	public entityTriggerSkill skillIDToentityTriggerSkill
	{
		get
		{
			return _skillIDToentityTriggerSkill;
		}
	}

	/// <summary>
	/// Leaves every field at its default. skillID is never assigned here, so the cached skill stays
	/// null.
	/// </summary>
	public SubBattleTurn()
	{
	}

	/// <summary>
	/// Sets neither skillID nor cmdPackId. Any command whose handling reads
	/// skillIDToentityTriggerSkill without a null check, such as ACTION_START or a skill attack,
	/// needs the longer constructor.
	/// </summary>
	public SubBattleTurn(TimeSpan time, eBATTLE_INDEX attacker, eBATTLE_INDEX defender, eCommand command, int value1)
	{
		this.time = time;
		this.attacker = attacker;
		this.defender = defender;
		this.command = command;
		this.value1 = value1;
		combo = 0;
		isMaxSkill = false;
		isProcessed = false;
	}

	/// <summary>
	/// cmdPackId is copied from svBattleMng when the step is built, not when it runs. Assigning
	/// skillID through the property here also fills the cached skill entry.
	/// </summary>
	public SubBattleTurn(TimeSpan time, eCommand command, eBATTLE_INDEX srcIdx, eBATTLE_TARGET targetType, eBATTLE_SIDE side, eBATTLE_INDEX targetIdx, int value = 0, int num = 0, int hitTarget = 0, int actionIdx = 0, string str1 = null, string srcID = "", string dataID = "", int pcombo = 0, bool maxSkill = false, int dmgEf = 0)
	{
		cmdPackId = SingletonMonoBehaviour<svBattleMng>.instance.cmdPackId;
		this.time = time;
		this.command = command;
		this.attacker = srcIdx;
		this.target = targetType;
		this.targetSide = side;
		this.defender = targetIdx;
		this.value1 = value;
		this.value2 = num;
		value3 = hitTarget;
		value4 = actionIdx;
		this.str1 = str1;
		this.skillID = srcID;
		statusChangeID = dataID;
		combo = pcombo;
		isMaxSkill = maxSkill;
		dmgEffect = dmgEf;
		isProcessed = false;
	}

	/// <summary>
	/// Drops the party and character references. Afterwards StartTurn returns at once and
	/// UpdateTurn returns false, because both check party first.
	/// </summary>
	public void Clear()
	{
		party = null;
		chara1 = null;
		chara2 = null;
	}

	/// <summary>
	/// Chooses the animation for a skill. A skill-table motionKind of 0 means no animation for
	/// either side: BlankMotion fires the hit after a delay instead. For friends, a negative kind
	/// plays the given default tag and a positive one is cast to an animator tag. For enemies, the
	/// monster entity's per-skill kind replaces the table value and follows the same rules, with 0
	/// again meaning blank.
	/// </summary>
	private void PlaySkillMotion(SubChara chara, string skillId, SubModelAnimator.eTag defa)
	{
		if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId).motionKind == 0)
		{
			CoroutineMng.Start(BlankMotion(chara));
			return;
		}
		if (!chara.isEnemy)
		{
			int motionKind = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId).motionKind;
			if (motionKind < 0)
			{
				chara.PlayAnim(defa);
			}
			else
			{
				chara.PlayAnim((SubModelAnimator.eTag)motionKind);
			}
		}
		else
		{
			int motionKind = chara.GetMonsterEntity().GetMotionKind(skillId);
			if (motionKind < 0)
			{
				chara.PlayAnim(defa);
			}
			else if (motionKind == 0)
			{
				CoroutineMng.Start(BlankMotion(chara));
			}
			else
			{
				chara.PlayAnim((SubModelAnimator.eTag)motionKind);
			}
		}
	}

	/// <summary>
	/// With no animation to raise the hit event, this waits GAMEDEFINE.BLANKMOTION_TIME and then
	/// forces the hit. Hit-driven follow-ups therefore still run on skills that have no motion.
	/// </summary>
	private IEnumerator BlankMotion(SubChara chara)
	{
		yield return new WaitForSeconds(GAMEDEFINE.BLANKMOTION_TIME);
		objEvent oe = chara.GetObjEvent();
		if (oe != null)
		{
			oe.ForceCallEventHit();
		}
	}

	/// <summary>
	/// Resets only the party gauge speed when friends struck first, only the enemy speed when
	/// enemies struck first, and both otherwise.
	/// </summary>
	private void SkillCastSpeedReset()
	{
		if (SingletonMonoBehaviour<svBattleMng>.instance.IsFriendFirst())
		{
			Earth.BattleUI.Window.MasterSkillCastSpeedRate.ResetParty(1);
		}
		else if (SingletonMonoBehaviour<svBattleMng>.instance.IsEnemyFirst())
		{
			Earth.BattleUI.Window.MasterSkillCastSpeedRate.ResetEnemy(1);
		}
		else
		{
			Earth.BattleUI.Window.MasterSkillCastSpeedRate.Reset(1);
		}
	}

	/// <summary>
	/// Applies a step's immediate effects once, then writes its report. Nothing at all happens when
	/// party is unset, and that includes the report.
	/// </summary>
	public void StartTurn(SubBattle battle)
	{
		// Reference to the battle's shared accumulator, so changes made here carry on into later
		// steps of the same action.
		SubBattle.TotalDamage totalDmg = battle.totalDmg;
		m_state = 0;
		if (!(party != null))
		{
			return;
		}
		switch (command)
		{
		// Starts a new action with an empty damage total. An all-range skill only switches to a
		// combined message when more than one target on its side is alive. For example, with 3
		// living enemies both flags are set; with 1 left, neither is set and hits are reported one
		// by one. The side is the members when chara2 is a friend, and the enemies otherwise,
		// including when chara2 is null.
		case eCommand.ACTION_START:
		{
			totalDmg.Clear();
			entityTriggerSkill skill = skillIDToentityTriggerSkill;
			if (skill.IsAllRange())
			{
				int aliveCount;
				if (chara2 != null && !chara2.isEnemy)
				{
					aliveCount = party.GetAliveMemberCount();
				}
				else
				{
					aliveCount = party.GetAliveEnemyCount();
				}
				if (aliveCount > 1)
				{
					totalDmg.isAllRange = true;
					totalDmg.isTotalMsg = true;
				}
			}
			else if (skill.IsManyAttack(value1))
			{
				totalDmg.isAllRange = false;
				totalDmg.isTotalMsg = true;
			}
			break;
		}
		// An enemy target means the party struck first; any other target means a back attack. In
		// multiplayer, firstAttackKind records 1 or -1, and TurnChange later sets it back to 0.
		case eCommand.FirstAttack:
			if (chara2 != null && chara2.isEnemy)
			{
				SubPartyUI.InitiativeAttackEffect(party.partyNum);
				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
				{
					SingletonMonoBehaviour<svBattleMng>.instance.firstAttackKind = 1;
				}
			}
			else
			{
				SubPartyUI.BackAttackEffect(party.partyNum);
				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
				{
					SingletonMonoBehaviour<svBattleMng>.instance.firstAttackKind = -1;
				}
			}
			SkillCastSpeedReset();
			break;
		case eCommand.DisappearName:
			Earth.BattleUI.EnemyStatusUI.HideDispName(party.partyNum);
			Earth.BattleUI.EnemyStatusUI.UpdateOffset(party.partyNum);
			// missionTurnKind 1 counts boss turns and 2 counts all turns, each against
			// battle.missionTurn. Any other kind leaves the turn display untouched.
			if (battle.missionTurnKind == 1)
			{
				Earth.BattleUI.TurnInfo.RequestUpdateTurnCount(battle.partyNum, party.resultData.bossTurnCt, battle.missionTurn);
			}
			else if (battle.missionTurnKind == 2)
			{
				Earth.BattleUI.TurnInfo.RequestUpdateTurnCount(battle.partyNum, party.resultData.turnCt, battle.missionTurn);
			}
			break;
		case eCommand.NormalAttack:
			if (chara1.isEnemy)
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seENEMY_ATTACK");
			}
			else
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("sePLAYER_ATTACK");
			}
			chara1.PlayAnim(SubModelAnimator.eTag.Attack);
			battle.StartActionMotion(chara1);
			break;
		// Only enemy actors move the camera and hide their own status panel while acting.
		case eCommand.FocusCamera:
			if (chara1.isEnemy)
			{
				SubBattleEvent.Focus(party, chara1.GetTargetPosition());
				Earth.BattleUI.EnemyStatusUI.DispOff(party.partyNum, chara1.index);
			}
			break;
		// Clears the actor's pending skill-order effect and plays the skill's wait-end effect at
		// the actor's hit point. The effect is skipped when no skill entry was found.
		case eCommand.CuttingSkillUse:
		{
			entityTriggerSkill skill = skillIDToentityTriggerSkill;
			chara1.skillOrderEffect.Clear();
			if (skill != null)
			{
				party.effectManager.PlayEffect(skill.GetWaitEndEffectName(), chara1.offsetHit.position);
				SubPartyUI.TriggerSkillEffect(1, skillID, chara1.m_TransList[2]);
			}
			break;
		}
		// An equipped orb takes priority over skillID for the use notice. No notice is sent
		// without a target character.
		case eCommand.StartAttackMotion:
			if (chara1.m_useOrb != null)
			{
				if (chara2 != null)
				{
					SubPartyUI.OnUseSkill(1, chara1.index, chara2.index, chara1.m_useOrb);
				}
			}
			else if (chara2 != null)
			{
				SubPartyUI.OnUseSkill(1, chara1.index, chara2.index, skillID);
			}
			break;
		// The skill's atkType picks the default animation tag: magic, END (skill) or attack. A
		// motionKind from the table or the monster entity can still override it inside
		// PlaySkillMotion.
		case eCommand.SkillAttack:
		case eCommand.MagicAttack:
		case eCommand.MagicHeal:
		case eCommand.MagicSupport:
		{
			entityTriggerSkill skill = skillIDToentityTriggerSkill;
			if (skill.atkType == eSKILL_ATK_TYPE.MGC)
			{
				PlaySkillMotion(chara1, skill.id, SubModelAnimator.eTag.Magic);
				battle.StartActionMotion(chara1);
				if (chara1.gameObject != null)
				{
					List<BattleEventArgs> effects = new List<BattleEventArgs>();
					BattleEventArgs effectArgs = new BattleEventArgs(party);
					// The magic circle grows with collider width. A width of 3 gives 1 + (3 - 1) *
					// 0.2 = 1.4, a width of 1 gives 1, and a width of 0.5 gives 0.9.
					float effectScale = 1f;
					if (chara1.gameObject.collider != null)
					{
						effectScale += (chara1.gameObject.collider.bounds.size.x - 1f) * 0.2f;
					}
					effectArgs.Effect((!battle.isCriticalMagic) ? "ef_magic01" : "ef_magic02", (!battle.isCriticalMagic) ? "seMAGIC" : "MAGIC_KAISHIN", chara1.GetEffectPosition("ef_magic01"), effectScale);
					effects.Add(effectArgs);
					SubBattleEvent.PlayEffect(party, effects.ToArray());
				}
				// The critical-magic flag is used by a single cast: it picks the stronger effect
				// and sound once and is then cleared.
				battle.isCriticalMagic = false;
			}
			else if (skill.atkType == eSKILL_ATK_TYPE.END)
			{
				PlaySkillMotion(chara1, skill.id, SubModelAnimator.eTag.Skill);
				battle.StartActionMotion(chara1);
			}
			else
			{
				PlaySkillMotion(chara1, skill.id, SubModelAnimator.eTag.Attack);
				battle.StartActionMotion(chara1);
			}
			if (!string.IsNullOrEmpty(skill.fireSeId))
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE(skill.fireSeId);
			}
			if (!string.IsNullOrEmpty(skill.fireEffectId))
			{
				List<BattleEventArgs> fireEffects = new List<BattleEventArgs>();
				BattleEventArgs fireEffectArgs = new BattleEventArgs(party);
				fireEffectArgs.Effect(skill.fireEffectId, null, chara1.GetEffectPosition(skill.fireEffectId));
				entityEffect effectEntity = SingletonMonoBehaviour<dbEffect>.instance.Get(skill.fireEffectId);
				// An effect entry with basePos 5 and a node name is parented to that child node of
				// the actor at zero local offset, so it follows the node instead of staying at a
				// world position.
				if (effectEntity != null && effectEntity.basePos == 5 && !string.IsNullOrEmpty(effectEntity.nodeName))
				{
					fireEffectArgs.target = chara1.transform.FindChild(effectEntity.nodeName);
					fireEffectArgs.effectPosition = Vector3.zero;
					fireEffectArgs.worldPositionStays = false;
				}
				fireEffects.Add(fireEffectArgs);
				SubBattleEvent.PlayEffect(party, fireEffects.ToArray());
			}
			// Resets the camera field of view and yaw for the action, and hides the spot effect on
			// the camera's first child if it is on.
			Camera camera = party.GetCamera();
			SubCamera subCamera = camera.GetComponent<SubCamera>();
			subCamera.SetFovFromType();
			subCamera.SetYaw();
			SpotEffect spotEffect = party.GetCamera().transform.GetChild(0).GetComponent<SpotEffect>();
			if (spotEffect.enabled)
			{
				spotEffect.Hide();
			}
			break;
		}
		// Only friends have their stored MP lowered by value1. Enemy MP changes are not written to
		// dbMember here.
		case eCommand.EffectiveMP:
			if (chara2 != null && !chara2.isEnemy)
			{
				SingletonMonoBehaviour<dbMember>.instance.AddMemberMP(party.partyNum, chara2.order, -value1);
			}
			break;
		// When a status or charge-time change leaves the target unable to act, its queued skill is
		// cancelled so it does not fire later.
		case eCommand.EffectiveCT:
		case eCommand.AddStatus:
			if (chara2 != null && !chara2.GetWorkObject().CanAction(workObject.eDO_ACTION.Action))
			{
				party.CancelSkillOrder(chara2);
			}
			break;
		case eCommand.PlayStatusEffect:
		{
			List<BattleEventArgs> statusEffects = new List<BattleEventArgs>();
			battle.PlayStatusEffect(party, this, statusEffects, statusChangeID, value2, value3);
			SubBattleEvent.PlayEffect(party, statusEffects.ToArray());
			break;
		}
		// A friend who dies or escapes counts toward deadCt and has stored HP set to 0. On both
		// sides the character is flagged dead, dropped from targeting, has its queued skill
		// cancelled and its status icons rebuilt. The item window recheck runs even without a
		// target character.
		case eCommand.Dead:
		case eCommand.Escape:
			if (chara2 != null)
			{
				if (!chara2.isEnemy)
				{
					party.resultData.deadCt++;
				}
				if (!chara2.isEnemy)
				{
					SingletonMonoBehaviour<dbMember>.instance.SetMemberHP(party.partyNum, chara2.order, 0);
				}
				chara2.SetDeadFlag(true);
				chara2.isDeadCommand = true;
				SubPartyUI.IgnoreTargetCursor(party.partyNum, chara2.index);
				SubPartyUI.KillCharacter(party.partyNum, chara2.index);
				chara2.skillOrderEffect.Clear();
				party.CancelSkillOrder(chara2);
				UpdateAllStatusIcon(party.partyNum, chara2);
			}
			if (Earth.BattleUI.Window.Get(1, out euiBattleWindow deadWindow))
			{
				deadWindow.UpdateCanUseItem();
			}
			break;
		case eCommand.ItemDropPos:
			if (chara2 != null)
			{
				battle.SetDropPos(chara2.GetTransData(SubChara.eTransList.BASE));
			}
			break;
		// Releases the actor's recast lock: the orb lock for orb users, or the enemy special-skill
		// lock, which also shows the enemy panel again. It then drops the actor from the Lua order
		// check and restores its weapon. The damage total is cleared after the report, at the end
		// of StartTurn.
		case eCommand.ACTION_END:
			if (chara1.m_useOrb != null)
			{
				Earth.BattleUI.Chara.RequestSkillRecastLockRelease(1, chara1.index);
			}
			else if (chara1.isEnemy && chara1.hasSpecialSkill)
			{
				entityTriggerSkill skill = skillIDToentityTriggerSkill;
				Earth.BattleUI.EnemyStatusUI.RequestSkillRecastLockRelease(1, chara1.index, skill.id);
				Earth.BattleUI.EnemyStatusUI.Disp(party.partyNum, chara1.index);
			}
			SkillCastSpeedReset();
			Earth.Battle.LuaEvent.ActionOrderCheck.Remove(chara1.index);
			chara1.ClearUseOrb();
			chara1.ShowWeaponCb(true);
			break;
		case eCommand.ACTION_FINISH:
			party.updateSkillSet();
			break;
		// On a skill finish, battle.isSkillFinish makes sFinishCt and the assist mission check
		// happen once while the flag stays set. A plain last hit during a boss event is checked
		// against the actor's skill, or against a fixed skill entry when an enemy dealt it.
		case eCommand.LastAttack:
			if ((value2 & 4) == 4)
			{
				entityTriggerSkill skill = skillIDToentityTriggerSkill;
				if (!battle.isSkillFinish)
				{
					battle.isSkillFinish = true;
					if (battle.IsBossEvent())
					{
						party.resultData.CheckBattleMission(party.GetSubCharaFromBattleID(chara2.index), skill, eMIT_Scene.BATTLEFINISHASSIST);
					}
					party.resultData.sFinishCt++;
				}
			}
			else if (battle.IsBossEvent())
			{
				entityTriggerSkill skill;
				if (chara1.isEnemy)
				{
					skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get("ac001");
				}
				else
				{
					skill = skillIDToentityTriggerSkill;
				}
				party.resultData.CheckBattleMission(party.GetSubCharaFromBattleID(chara2.index), skill, eMIT_Scene.BATTLEFINISHASSIST);
			}
			break;
		// Clears battle statuses, shows the speed-clear effect when the turn count is within the
		// mission limit, and marks the battle finished. For example, with missionTurnKind 2,
		// missionTurn 5 and turnCt 4, the effect is shown.
		case eCommand.Finish:
		{
			SingletonMonoBehaviour<svBattleMng>.instance.StatusClearBattleEnd();
			if (battle.missionTurnKind == 1)
			{
				if (party.resultData.bossTurnCt <= battle.missionTurn)
				{
					SubPartyUI.SpeedClearEffect(party.partyNum, party.resultData.bossTurnCt);
				}
			}
			else if (battle.missionTurnKind == 2 && party.resultData.turnCt <= battle.missionTurn)
			{
				SubPartyUI.SpeedClearEffect(party.partyNum, party.resultData.turnCt);
			}
			battle.isFinish = true;
			float gaugeCharge = 0f;
			// After a skill finish, living members have their hit events forced and the cast speed
			// is set to 0. The overkill HP of an enemy marked isLast becomes a heal-gauge charge;
			// if several are marked, the last one in the list wins.
			if (battle.isSkillFinish)
			{
				int memberCount = party.GetMemberCount();
				for (int i = 0; i < memberCount; i++)
				{
					SubChara member = party.GetMember(i + 1);
					if (member != null && !member.IsDead())
					{
						member.GetObjEvent().ForceCallEventHit();
					}
				}
				Earth.BattleUI.Window.MasterSkillCastSpeedRate.Set(party.partyNum, 0f);
				int overKillHp = 0;
				for (int j = 0; j < party.m_enemies.Count; j++)
				{
					if (party.m_enemies[j] != null)
					{
						party.m_enemies[j].isFinish = false;
						if (party.m_enemies[j].GetWorkObject() != null && party.m_enemies[j].GetWorkObject().isLast)
						{
							overKillHp = Mathf.Abs(party.m_enemies[j].GetWorkObject().overKillHp);
						}
					}
				}
				gaugeCharge = SingletonMonoBehaviour<svBattleMng>.instance.GetHealGaugeWithDmg(overKillHp);
			}
			// Every living UI character among indices 0 to 3 gets the quick charge. The shared
			// counter lets only the last callback to finish cancel the selection, stop the gauges
			// and reset the cast speed. The bonus shown is rounded to a percentage: a charge of
			// 0.256 gives (int)(25.6 + 0.5) = 26.
			if (gaugeCharge > 0f)
			{
				euiBattleChara battleChara = null;
				int count = 0;
				for (int k = 0; k < 4; k++)
				{
					if (Earth.BattleUI.Chara.Get(battle.partyNum, (eBATTLE_INDEX)k, out battleChara) && battleChara.isAlive)
					{
						count++;
						battleChara.AllSkillQuickCharge(gaugeCharge, 0f, delegate
						{
							count--;
							if (count == 0)
							{
								SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
								if (!Earth.BattleUI.PauseMenu.IsActive(1))
								{
									Earth.BattleUI.Window.CancelSelectChara(subParty.partyNum);
								}
								subParty.StopAllGauge();
								Earth.BattleUI.Window.MasterSkillCastSpeedRate.Reset(subParty.partyNum);
							}
						});
					}
				}
				SubPartyUI.SkillChargeTimeBonusEffect(battle.partyNum, (int)(gaugeCharge * 100f + 0.5f));
			}
			else
			{
				// With no gauge charge, overkilled enemies that are not yet dead die now, and the
				// gauges stop at once instead of waiting for callbacks.
				for (int l = 0; l < party.m_enemies.Count; l++)
				{
					SubChara subChara = party.m_enemies[l];
					if (!(subChara == null) && subChara.isOverKill && !subChara.IsDead())
					{
						subChara.isFinish = false;
						subChara.isOverKill = false;
						subChara.OnDead();
					}
				}
				if (!Earth.BattleUI.PauseMenu.IsActive(1))
				{
					Earth.BattleUI.Window.CancelSelectChara(party.partyNum);
				}
				party.StopAllGauge();
			}
			// Every enemy that is not already fading out has its death played, which completes the
			// field clear-out.
			for (int m = 0; m < party.m_enemies.Count; m++)
			{
				SubChara subChara = party.m_enemies[m];
				if (!(subChara == null) && !subChara.isFadeOut)
				{
					subChara.isOverKill = false;
					subChara.OnDead();
				}
			}
			battle.SetOverKillFlag(false);
			// The victory jingle and win poses only play when the display is on and this is not a
			// boss event. The jingle start time is stored on the battle.
			if (SingletonMonoBehaviour<SubPartyMng>.instance.IsDispOn() && !battle.IsBossEvent())
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleBATTLEWIN");
				battle.jinglePlayedTime = Time.realtimeSinceStartup;
				int memberCount = party.GetMemberCount();
				for (int n = 0; n < memberCount; n++)
				{
					SubChara member = party.GetMember(n + 1);
					if (!(member == null))
					{
						member.ChangeIdleMotion();
						member.ChangeStatusEffect(true);
						member.PlayAnim(SubModelAnimator.eTag.Win);
					}
				}
			}
			Earth.LuaEvent.Battle.SendBattleEnd();
			break;
		}
		// When the whole party falls, enemies still held in an overkill state finish dying.
		case eCommand.FriendAllDead:
			for (int i = 0; i < party.m_enemies.Count; i++)
			{
				if (party.m_enemies[i] != null && party.m_enemies[i].isOverKill)
				{
					party.m_enemies[i].isFinish = false;
					party.m_enemies[i].isOverKill = false;
					party.m_enemies[i].OnDead();
				}
			}
			break;
		case eCommand.Resurrection:
			battle.CharaResurrection(party, chara1.index);
			if (Earth.BattleUI.Window.Get(1, out euiBattleWindow resurrectionWindow))
			{
				resurrectionWindow.UpdateCanUseItem();
			}
			break;
		// Friends using an item add to itemUseCt. The use notice and trigger effect need both an
		// actor and a target.
		case eCommand.UseItem:
			if (chara1 != null && chara2 != null)
			{
				if (!chara1.isEnemy)
				{
					party.resultData.itemUseCt++;
				}
				entityTriggerSkill skill = skillIDToentityTriggerSkill;
				SubPartyUI.OnUseSkill(1, chara1.index, chara2.index, skillID);
				chara1.ClearUseOrb();
				SubPartyUI.TriggerSkillEffect(1, skill.id, chara1.m_TransList[2]);
			}
			break;
		case eCommand.CallEnemy:
			callDirect = 0;
			callDirectCt = 0f;
			break;
		case eCommand.BattleEvent:
			StartEvent(battle, str1);
			break;
		// Handles a failed action the way a successful one would end: it sends the use notice,
		// releases the recast lock, resets the cast speed and clears the pending order effect.
		case eCommand.ActionFailed:
		{
			entityTriggerSkill skill = skillIDToentityTriggerSkill;
			if (chara1.m_useOrb != null)
			{
				if (chara2 != null)
				{
					SubPartyUI.OnUseSkill(1, chara1.index, chara2.index, chara1.m_useOrb);
				}
			}
			else if (chara2 != null)
			{
				SubPartyUI.OnUseSkill(1, chara1.index, chara2.index, skillID);
			}
			if (chara1.m_useOrb != null)
			{
				Earth.BattleUI.Chara.RequestSkillRecastLockRelease(1, chara1.index);
			}
			else if (chara1.isEnemy && chara1.hasSpecialSkill)
			{
				skill = skillIDToentityTriggerSkill;
				Earth.BattleUI.EnemyStatusUI.RequestSkillRecastLockRelease(1, chara1.index, skill.id);
				Earth.BattleUI.EnemyStatusUI.Disp(party.partyNum, chara1.index);
			}
			SkillCastSpeedReset();
			chara1.skillOrderEffect.Clear();
			if (skill != null)
			{
				party.effectManager.PlayEffect(skill.GetWaitEndEffectName(), chara1.offsetHit.position);
				SubPartyUI.TriggerSkillEffect(1, skillID, chara1.m_TransList[2]);
			}
			break;
		}
		case eCommand.TurnChange:
			// Clears the first-strike state, pauses the party cast speed and shows value1 as the
			// new turn number. TurnChangeEnd restores the cast speed.
			SingletonMonoBehaviour<svBattleMng>.instance.firstAttackKind = 0;
			Earth.BattleUI.Window.MasterSkillCastSpeedRate.Set(1, 0f);
			Earth.BattleUI.TurnLargeInfo.RequestUpdateTurnLargeCount(1, value1);
			if (battle.missionTurnKind == 1)
			{
				Earth.BattleUI.TurnInfo.RequestUpdateTurnCount(1, party.resultData.bossTurnCt, battle.missionTurn);
			}
			else if (battle.missionTurnKind == 2)
			{
				Earth.BattleUI.TurnInfo.RequestUpdateTurnCount(1, party.resultData.turnCt, battle.missionTurn);
			}
			break;
		case eCommand.TurnChangeEnd:
			Earth.BattleUI.Window.MasterSkillCastSpeedRate.Reset(1);
			break;
		}
		// The report is written after the command's effects. On ACTION_END the damage total is
		// cleared only after AddBattleReport has read it.
		AddBattleReport(party.partyNum, totalDmg);
		if (command == eCommand.ACTION_END)
		{
			totalDmg.Clear();
		}
	}

	/// <summary>
	/// Polled after StartTurn. It returns true while this step still needs frames and false once
	/// the caller can move on. Commands without a case here finish at once.
	/// </summary>
	public bool UpdateTurn(SubBattle battle)
	{
		if (party != null)
		{
			switch (command)
			{
			// Waits in three phases: first until chara1's fade has ended, then a phase that always
			// advances, then until chara2's fade has ended. A missing character or animator passes
			// its phase. For example, with no fades playing, a single call goes from 0 to 3 and
			// returns false.
			case eCommand.EffectiveHP:
			case eCommand.EffectiveMP:
				if (m_state == 0)
				{
					if (chara1 == null)
					{
						m_state++;
					}
					else if (chara1.anim == null)
					{
						m_state++;
					}
					else if (!chara1.anim.isPlayAlpha)
					{
						m_state++;
					}
				}
				if (m_state == 1)
				{
					if (chara2 == null)
					{
						m_state++;
					}
					else if (chara2.anim == null)
					{
						m_state++;
					}
					else
					{
						m_state++;
					}
				}
				if (m_state == 2)
				{
					if (chara2 == null)
					{
						m_state++;
					}
					else if (chara2.anim == null)
					{
						m_state++;
					}
					else if (!chara2.anim.isPlayAlpha)
					{
						m_state++;
					}
				}
				return m_state != 3;
			// Holds the step while the target's fade is playing. Once it ends, an avatar target is
			// switched to its casket and the step finishes.
			case eCommand.Dead:
				if (chara2 != null && chara2.anim != null)
				{
					if (chara2.anim.isPlayAlpha)
					{
						return true;
					}
					if (chara2.isAvatar)
					{
						chara2.SetCasket(true);
					}
				}
				break;
			// Holds the step only while a fade is already running. Otherwise an escaping enemy
			// starts its fade-out, hides its shadow and fires its one-shot dead-effect callback.
			// The callback is cleared before it is invoked, so it runs once. The step then returns
			// false.
			case eCommand.Escape:
				if (chara2 != null && chara2.anim != null)
				{
					if (chara2.anim.isPlayAlpha)
					{
						return true;
					}
					if (chara2.isEnemy)
					{
						chara2.isFadeOut = true;
						chara2.anim.PlayAlphaAnim(0f, 1f);
						chara2.SetShadowVisible(false);
						if (chara2.OnOneShotPlayDeadEffectCb != null)
						{
							Action onOneShotPlayDeadEffectCb = chara2.OnOneShotPlayDeadEffectCb;
							chara2.OnOneShotPlayDeadEffectCb = null;
							onOneShotPlayDeadEffectCb();
						}
						SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seESCAPE");
					}
				}
				break;
			// If CallEnemy_1 succeeds, living enemies fade out and phase 1 waits 0.5 seconds
			// before CallEnemy_2 places the new enemies, fades everyone back in and starts a
			// 1-second phase 2. If it fails, CallEnemy_2 runs at once and phase 3 shows the status
			// UI and ends. In phase 2 a call returns true on the frame the countdown reaches zero
			// and false on the earlier frames. A non-enemy or missing caller ends the step at
			// once.
			case eCommand.CallEnemy:
				if (chara1 != null && chara1.isEnemy)
				{
					if (callDirect == 0)
					{
						if (battle.CallEnemy_1(str1, defender))
						{
							for (int j = 0; j < party.m_enemies.Count; j++)
							{
								if (party.m_enemies[j] != null && !party.m_enemies[j].IsDead())
								{
									party.m_enemies[j].PlayAlphaAnim(0f, 4f);
									party.m_enemies[j].SetShadowVisible(false);
								}
							}
							callDirectCt = 0.5f;
							callDirect = 1;
							return true;
						}
						battle.CallEnemy_2(str1, defender);
						callDirect = 3;
						return true;
					}
					if (callDirect == 1)
					{
						callDirectCt -= EarthUtil.GetBattleDeltaTime();
						if (callDirectCt <= 0f)
						{
							battle.CallEnemy_2(str1, defender);
							SubPartyUI.ShowEnemyStatusUI(battle.partyNum, true);
							Earth.BattleUI.EnemyStatusUI.ShowHpGauge(1);
							for (int k = 0; k < party.m_enemies.Count; k++)
							{
								if (party.m_enemies[k] != null && !party.m_enemies[k].IsDead())
								{
									party.m_enemies[k].PlayAlphaAnim(1f, 4f);
									party.m_enemies[k].SetShadowVisible(true);
								}
							}
							callDirectCt = 1f;
							callDirect = 2;
						}
						return true;
					}
					if (callDirect == 2)
					{
						callDirectCt -= EarthUtil.GetBattleDeltaTime();
						if (callDirectCt <= 0f)
						{
							SubPartyUI.ShowEnemyStatusUI(battle.partyNum, true);
							Earth.BattleUI.EnemyStatusUI.ShowHpGauge(1);
							return true;
						}
					}
					else if (callDirect == 3)
					{
						SubPartyUI.ShowEnemyStatusUI(battle.partyNum, true);
						Earth.BattleUI.EnemyStatusUI.ShowHpGauge(1);
						return false;
					}
				}
				break;
			// Transforms the enemy on this call and ends the step.
			case eCommand.Metamo:
				if (chara1 != null)
				{
					battle.MetamoEnemy(chara1.index, str1);
				}
				break;
			// Advances the event director each frame and keeps the step alive while the battle
			// reports that the event is still waiting.
			case eCommand.BattleEvent:
				UpdateEvent(battle);
				if (battle.IsEventWait())
				{
					return true;
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Tells whether either character slot refers to the given character. Null never matches.
	/// </summary>
	public bool HasChara(SubChara chara)
	{
		if (chara == null)
		{
			return false;
		}
		if (chara1 == chara)
		{
			return true;
		}
		if (chara2 == chara)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Empties whichever slots hold the given character, so later StartTurn or UpdateTurn calls
	/// skip work tied to it.
	/// </summary>
	public void RemoveChara(SubChara chara)
	{
		if (chara != null)
		{
			if (chara1 == chara)
			{
				chara1 = null;
			}
			if (chara2 == chara)
			{
				chara2 = null;
			}
		}
	}

	/// <summary>
	/// Builds a battle log entry for the command and posts it only when a message ID was set. Some
	/// branches also change state: they accumulate multi-hit damage, refresh status icons and
	/// charge gauges, or end the message hold.
	/// </summary>
	public void AddBattleReport(int partyNum, SubBattle.TotalDamage totalDmg)
	{
		entityReport report = new entityReport();
		entityTriggerSkill skill = null;
		report.partynum = partyNum;
		report.msgid = null;
		int row = 0;
		switch (command)
		{
		// An enemy target uses value2 to choose between two messages naming the enemy and one with
		// no name. Other values leave the message unset. A friend target gets the back-attack
		// message.
		case eCommand.FirstAttack:
			if (chara2 != null && chara2.isEnemy)
			{
				if (value2 == 0)
				{
					SetReportCharaNameID(report, 1, "enemy", report.partynum, chara2);
					report.msgid = "RPT_BATTLE_FIRSTATTACK01";
				}
				else if (value2 == 1)
				{
					SetReportCharaNameID(report, 1, "enemy", report.partynum, chara2);
					report.msgid = "RPT_BATTLE_FIRSTATTACK02";
				}
				else if (value2 == 2)
				{
					report.msgid = "RPT_BATTLE_FIRSTATTACK03";
				}
			}
			else
			{
				SetReportCharaName(report, 1, "own", report.partynum, chara2);
				report.msgid = "RPT_BATTLE_FIRSTATTACK04";
			}
			break;
		case eCommand.NormalAttack:
			skill = skillIDToentityTriggerSkill;
			report.msgid = skill.GetSkillStartMessage("RPT_BATTLE_NORMALATTACK");
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			break;
		case eCommand.SkillAttack:
			skill = skillIDToentityTriggerSkill;
			report.msgid = skill.GetSkillStartMessage();
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			report.ins3_tag = "skill";
			report.ins3_msg = skill.GetSkillNameID();
			report.ins3_kind = 0;
			break;
		case eCommand.MagicAttack:
			skill = skillIDToentityTriggerSkill;
			report.msgid = skill.GetSkillStartMessage();
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			report.ins3_tag = "skill";
			report.ins3_msg = skill.GetSkillNameID();
			report.ins3_kind = 0;
			break;
		case eCommand.MagicHeal:
			skill = skillIDToentityTriggerSkill;
			report.msgid = skill.GetSkillStartMessage();
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			report.ins3_tag = "skill";
			report.ins3_msg = skill.GetSkillNameID();
			report.ins3_kind = 0;
			break;
		case eCommand.MagicSupport:
			skill = skillIDToentityTriggerSkill;
			report.msgid = skill.GetSkillStartMessage();
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			report.ins3_tag = "skill";
			report.ins3_msg = skill.GetSkillNameID();
			report.ins3_kind = 0;
			break;
		// With no status ID, value2 1 means healing, and value1 0 picks the excess-recovery
		// message. Under a combined message, hits are summed instead of reported. For example, 120
		// on A, 80 on B and 100 on A again give totalFirst A, targets {A, B} and a total of 300.
		case eCommand.EffectiveHP:
			if (string.IsNullOrEmpty(statusChangeID))
			{
				if (value2 == 1)
				{
					if (value1 != 0)
					{
						report.msgid = "SYS_RECOVERY";
						SetReportCharaName(report, 1, "own", party.partyNum, chara2);
					}
					else
					{
						report.msgid = "SYS_EXCESS_RECOVERY";
						SetReportCharaName(report, 1, "own", party.partyNum, chara2);
					}
				}
				else if (totalDmg.isTotalMsg)
				{
					if (chara2 != null)
					{
						if (totalDmg.totalFirst == null)
						{
							totalDmg.totalFirst = chara2;
							totalDmg.dmgIndex.Add((int)chara2.index);
						}
						else if (totalDmg.totalFirst != chara2 && !totalDmg.dmgIndex.Contains((int)chara2.index))
						{
							totalDmg.dmgIndex.Add((int)chara2.index);
						}
					}
					totalDmg.totalDamag += value1;
				}
				else if (value1 != 0)
				{
					report.msgid = "RPT_BATTLE_DAMAGE";
					SetReportCharaName(report, 2, "enemy", party.partyNum, chara2);
					report.ins3_tag = "damage";
					report.ins3_msg = value1.ToString();
					report.ins3_kind = 1;
				}
				else
				{
					report.msgid = "RPT_BATTLE_ZERODAMAGE";
					SetReportCharaName(report, 2, "enemy", party.partyNum, chara2);
					report.ins3_tag = "damage";
					report.ins3_msg = value1.ToString();
					report.ins3_kind = 1;
				}
			}
			else
			{
				// Damage or healing caused by a status uses column 2 of that status's messages.
				// The row is 0 for a friend source and 1 for an enemy source.
				if (chara1.isEnemy)
				{
					row = 1;
				}
				report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 2];
				SetReportCharaName(report, 1, "own", party.partyNum, chara1);
				SetReportCharaName(report, 2, "enemy", party.partyNum, chara2);
			}
			break;
		case eCommand.EffectiveMP:
			report.msgid = "SYS_RECOVERY_MP";
			SetReportCharaName(report, 2, "enemy", party.partyNum, chara2);
			report.ins3_tag = "damage";
			report.ins3_msg = value1.ToString();
			report.ins3_kind = 1;
			break;
		// The row follows the target's side, and value2 - value1 is the rank change. A new rank of
		// 0 uses column 3. A change where value2 or value3 reaches 2 in that direction uses column
		// 4 (raise) or 5 (lower), and other changes use column 0 or 1. No change with value4 0
		// uses column 6 or 7, and any other no-change case posts nothing. For example, rank 1 to 3
		// uses column 4.
		case eCommand.AddStatus:
			if (chara2 == null)
			{
				break;
			}
			if (chara2.isDeadCommand)
			{
				break;
			}
			if (chara2.isEnemy)
			{
				row = 1;
			}
			if (value2 - value1 > 0)
			{
				if (value2 == 0)
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 3];
				}
				else if (value2 >= 2 || value3 >= 2)
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 4];
				}
				else
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 0];
				}
			}
			else if (value2 - value1 < 0)
			{
				if (value2 == 0)
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 3];
				}
				else if (value2 <= -2 || value3 <= -2)
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 5];
				}
				else
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 1];
				}
			}
			else if (value4 == 0)
			{
				if (value2 > 0)
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 6];
				}
				else
				{
					report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 7];
				}
			}
			SetReportCharaName(report, 1, "own", report.partynum, chara2);
			if (chara2 != null)
			{
				chara2.ChangeIdleMotion();
				chara2.ChangeStatusEffect(true);
				// With value1 1, value2 0 and value3 above 1, all the target's status icons are
				// rebuilt. Otherwise only this status's icon is updated to rank value2.
				if (value1 == 1 && value2 == 0 && value3 > 1)
				{
					UpdateAllStatusIcon(party.partyNum, chara2);
				}
				else
				{
					UpdateStatusIcon(partyNum, chara2, statusChangeID, value2);
				}
			}
			break;
		// The message says whether the skill's rate or add value at the level in value4 and value3
		// is positive. An enemy target has its charged time read and written back unchanged; a
		// friend target has every skill recast set to zero.
		case eCommand.EffectiveCT:
		{
			if (chara2 == null)
			{
				break;
			}
			if (chara2.isDeadCommand)
			{
				break;
			}
			skill = skillIDToentityTriggerSkill;
			workObject work = chara2.GetWorkObject();
			if (work != null && skill != null)
			{
				string msgid = ((!(skill.GetValueRateWithLevel(value4, value3) > 0f) && !(skill.GetValueAddWithLevel(value4, value3) > 0f)) ? "RPT_BATTLE_CHARGE01" : "RPT_BATTLE_CHARGE02");
				report.msgid = msgid;
				SetReportCharaName(report, 1, "own", report.partynum, chara1);
				SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
				report.ins3_tag = "skill";
				report.ins3_msg = skillIDToentityTriggerSkill.GetSkillNameID();
				report.ins3_kind = 0;
				if (work.isEnemy)
				{
					float skillGaugeChargedTime = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeChargedTime(partyNum, work.battle_index);
					Earth.BattleUI.EnemyStatusUI.SetSkillGaugeChargedTime(partyNum, work.battle_index, skillGaugeChargedTime);
				}
				else
				{
					Earth.BattleUI.Chara.Get(partyNum, work.battle_index, out euiBattleChara battleChara);
					if ((bool)battleChara)
					{
						battleChara.ChangeSkillRecastAll(0f, 0f);
					}
				}
			}
			break;
		}
		// value2 0 uses column 3 and updates the icon. Any other value uses column 2, and with
		// value3 above 0 the icon shows count value4.
		case eCommand.EffectiveStatus:
			if (value2 == 0)
			{
				row = 0;
				if (chara2 != null && chara2.isEnemy)
				{
					row = 1;
				}
				report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 3];
				UpdateStatusIcon(partyNum, chara2, statusChangeID, value2);
			}
			else
			{
				row = 0;
				if (chara2 != null && chara2.isEnemy)
				{
					row = 1;
				}
				report.msgid = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).statusMsg[row, 2];
				if (value3 > 0 && chara2 != null)
				{
					workObject work = chara2.GetWorkObject();
					if (work != null)
					{
						StatusAddition statusChangeData = work.statusMng.GetStatusChangeData(statusChangeID);
						if (statusChangeData != null && statusChangeData.entity != null && !string.IsNullOrEmpty(statusChangeData.entity.iconId))
						{
							StatusAddition statusAddition = new StatusAddition(statusChangeData);
							statusAddition.count = value4;
							SubPartyUI.OnChangeStatus(partyNum, work, statusAddition);
						}
					}
					if (SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusChangeID).motionPattern == 1)
					{
						float minSize = 0.25f;
						// Effects with motionPattern 1 shrink as value4 approaches value3, never
						// going below 0.25. For example, value3 10 and value4 4 give 0.6, scaled
						// to 0.25 + 0.75 * 0.6 = 0.7; value4 0 gives 1.0.
						float size = (float)(value3 - value4) / (float)value3;
						size = minSize + (1f - minSize) * size;
						if (chara2 != null && chara2.effectDict.ContainsKey(statusChangeID) && chara2.effectDict[statusChangeID].effect != null)
						{
							chara2.effectDict[statusChangeID].effect.size = size;
						}
					}
				}
			}
			// For a target already handled by a Dead command, this skips inserting the name and
			// refreshing the motion, though a message chosen above is still posted.
			if (chara2 != null && chara2.isDeadCommand)
			{
				break;
			}
			SetReportCharaName(report, 1, "own", report.partynum, chara2);
			if (chara2 != null)
			{
				chara2.ChangeIdleMotion();
				chara2.ChangeStatusEffect(true);
			}
			break;
		case eCommand.CriticalAttack:
			if (!chara1.isEnemy)
			{
				report.msgid = "RPT_BATTLE_CRITICALATTACK01";
			}
			else
			{
				report.msgid = "RPT_BATTLE_CRITICALATTACK02";
			}
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			report.ins3_tag = "damage";
			report.ins3_msg = value1.ToString();
			report.ins3_kind = 1;
			break;
		case eCommand.MissAttack:
			report.msgid = "RPT_BATTLE_MISSATTACK";
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			break;
		case eCommand.MissStatus:
			break;
		case eCommand.Dead:
			// str1 supplies the death message ID, and the target fills both name slots.
			if (chara2 != null)
			{
				report.msgid = str1;
				SetReportCharaName(report, 1, "own", report.partynum, chara2);
				SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
				chara2.ChangeStatusEffect(true);
			}
			break;
		// An enemy-side finish uses value2 to choose the victory message. A friend-side finish
		// names the first party member.
		case eCommand.Finish:
			if (targetSide == eBATTLE_SIDE.ENEMY)
			{
				if (value2 == 0)
				{
					SetReportCharaNameID(report, 1, "enemy", report.partynum, chara2);
					report.msgid = "RPT_BATTLE_DEADALLENEMY01";
				}
				else if (value2 == 1)
				{
					SetReportCharaNameID(report, 1, "enemy", report.partynum, chara2);
					report.msgid = "RPT_BATTLE_DEADALLENEMY02";
				}
				else if (value2 == 2)
				{
					report.msgid = "RPT_BATTLE_DEADALLENEMY03";
				}
			}
			else
			{
				report.msgid = "RPT_BATTLE_DEADALLFRIEND";
				report.SetInsertMsg(1, "own", GetBattleFriendName(report.partynum, eBATTLE_INDEX.FRIEND_0), eMsgKind.NAME);
			}
			break;
		case eCommand.Resurrection:
			report.msgid = "RPT_BATTLE_RESURRECT";
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			break;
		case eCommand.UseItem:
			skill = skillIDToentityTriggerSkill;
			report.msgid = skill.GetSkillStartMessage();
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			report.ins3_tag = "skill";
			report.ins3_msg = skillIDToentityTriggerSkill.GetSkillNameID();
			report.ins3_kind = 0;
			break;
		case eCommand.DrawMessage:
			report.msgid = str1;
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			if (!string.IsNullOrEmpty(skillID))
			{
				report.ins3_tag = "skill";
				report.ins3_msg = skillIDToentityTriggerSkill.GetSkillNameID();
				report.ins3_kind = 0;
			}
			break;
		case eCommand.CriticalMagic:
			report.msgid = str1;
			SetReportCharaName(report, 1, "own", report.partynum, chara1);
			SetReportCharaName(report, 2, "enemy", report.partynum, chara2);
			if (!string.IsNullOrEmpty(skillID))
			{
				report.ins3_tag = "skill";
				report.ins3_msg = skillIDToentityTriggerSkill.GetSkillNameID();
				report.ins3_kind = 0;
			}
			break;
		// Ends the message hold and reports the combined damage. An all-range action across fewer
		// than two distinct targets posts nothing. Otherwise it reports the total divided by the
		// target count; for example, 301 over 3 targets shows 100. Other combined actions show the
		// whole sum, using a different message for more than one target.
		case eCommand.ACTION_END:
			Earth.BattleUI.Message.EndStaying(partyNum);
			if (totalDmg.isTotalMsg)
			{
				if (totalDmg.isAllRange)
				{
					if (totalDmg.dmgIndex.Count <= 1)
					{
						break;
					}
					int count = totalDmg.dmgIndex.Count;
					if (totalDmg.totalDamag != 0)
					{
						report.msgid = "RPT_BATTLE_ALL_DAMAGE";
					}
					else
					{
						report.msgid = "RPT_BATTLE_ZERODAMAGE2";
					}
					SetReportCharaName(report, 1, "own", report.partynum, chara1);
					SetReportCharaName(report, 2, "enemy", report.partynum, totalDmg.totalFirst);
					report.ins3_tag = "damage";
					report.ins3_msg = (totalDmg.totalDamag / count).ToString();
					report.ins3_kind = 1;
					break;
				}
				if (totalDmg.dmgIndex.Count > 1)
				{
					if (totalDmg.totalDamag != 0)
					{
						report.msgid = "RPT_BATTLE_MULTI2_DAMAGE";
					}
					else
					{
						report.msgid = "RPT_BATTLE_ZERODAMAGE2";
					}
					SetReportCharaName(report, 1, "own", report.partynum, chara1);
					SetReportCharaName(report, 2, "enemy", report.partynum, totalDmg.totalFirst);
					report.ins3_tag = "damage";
					report.ins3_msg = totalDmg.totalDamag.ToString();
					report.ins3_kind = 1;
					break;
				}
				if (totalDmg.totalDamag != 0)
				{
					report.msgid = "RPT_BATTLE_MULTI1_DAMAGE";
				}
				else
				{
					report.msgid = "RPT_BATTLE_ZERODAMAGE";
				}
				SetReportCharaName(report, 1, "own", report.partynum, chara1);
				SetReportCharaName(report, 2, "enemy", report.partynum, totalDmg.totalFirst);
				report.ins3_tag = "damage";
				report.ins3_msg = totalDmg.totalDamag.ToString();
				report.ins3_kind = 1;
			}
			totalDmg.isTotalMsg = false;
			break;
		case eCommand.BattleCommandEnd:
			Earth.BattleUI.Message.EndStaying(partyNum);
			break;
		}
		// A branch that set no message ID posts nothing. The side effects above still happen.
		if (report != null && !string.IsNullOrEmpty(report.msgid))
		{
			Earth.UI.AddReport(report);
		}
	}

	/// <summary>
	/// Pushes one status icon at the given rank. It copies the character's current entry, or builds
	/// a new one from the database when there is none, so the held entry itself is not changed.
	/// Statuses with no icon ID are skipped.
	/// </summary>
	private void UpdateStatusIcon(int partyNum, SubChara targetChara, string statusId, int newRnak)
	{
		if (targetChara != null)
		{
			entityStatusChange statusEntity = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusId);
			if (!string.IsNullOrEmpty(statusEntity.iconId))
			{
				workObject work = targetChara.GetWorkObject();
				if (work != null)
				{
					StatusAddition statusChangeData = work.statusMng.GetStatusChangeData(statusId);
					if (statusChangeData == null)
					{
						statusChangeData = new StatusAddition();
						statusChangeData.entity = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusId);
						statusChangeData.id = statusId;
					}
					else
					{
						statusChangeData = new StatusAddition(statusChangeData);
					}
					statusChangeData.rank = newRnak;
					SubPartyUI.OnChangeStatus(partyNum, work, statusChangeData);
				}
			}
		}
	}

	/// <summary>
	/// Clears the character's status icons in the UI and sends again every held status that has an
	/// icon, bringing the display back in line with statusMng.
	/// </summary>
	private void UpdateAllStatusIcon(int partyNum, SubChara targetChara)
	{
		if (targetChara != null)
		{
			workObject work = targetChara.GetWorkObject();
			if (work != null)
			{
				Earth.BattleUI.Chara.ClearChangeStatus(partyNum, work.battle_index);
				foreach (string key in work.statusMng.status.Keys)
				{
					entityStatusChange statusEntity = SingletonMonoBehaviour<dbStatusChange>.instance.Get(key);
					if (!string.IsNullOrEmpty(statusEntity.iconId))
					{
						StatusAddition statusAddition = work.statusMng.status[key];
						if (statusAddition != null)
						{
							SubPartyUI.OnChangeStatus(partyNum, work, statusAddition);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Inserts an enemy as its raw uniqueId with DIRECT kind, and a friend as its member name.
	/// </summary>
	public static void SetReportCharaNameID(entityReport report, int insNum, string tag, int partyNum, SubChara chara)
	{
		if (report != null && chara != null)
		{
			string insMsg = null;
			eMsgKind kind;
			if (chara.isEnemy)
			{
				insMsg = chara.uniqueId;
				kind = eMsgKind.DIRECT;
			}
			else
			{
				insMsg = GetBattleFriendName(partyNum, chara.index);
				kind = eMsgKind.NAME;
			}
			report.SetInsertMsg(insNum, tag, insMsg, kind);
		}
	}

	/// <summary>
	/// Inserts an enemy as the message looked up from its uniqueId, followed by the mark indexed by
	/// its nameKind, and a friend as its member name.
	/// </summary>
	public static void SetReportCharaName(entityReport report, int insNum, string tag, int partyNum, SubChara chara)
	{
		if (report != null && chara != null)
		{
			string insMsg = null;
			eMsgKind kind;
			if (chara.isEnemy)
			{
				insMsg = SingletonMonoBehaviour<msgMng>.instance.GetMsg(chara.uniqueId);
				insMsg += GAMEDEFINE.NAME_KIND_MARK[chara.GetWorkObject().nameKind];
				kind = eMsgKind.NAME;
			}
			else
			{
				insMsg = GetBattleFriendName(partyNum, chara.index);
				kind = eMsgKind.NAME;
			}
			report.SetInsertMsg(insNum, tag, insMsg, kind);
		}
	}

	/// <summary>
	/// Maps FRIEND_0 to FRIEND_3 onto member numbers 1 to 4. Any other index, a missing member or
	/// an invalid member database returns an empty string.
	/// </summary>
	private static string GetBattleFriendName(int partyNum, eBATTLE_INDEX index)
	{
		if (SingletonMonoBehaviour<dbMember>.instance.IsValid())
		{
			int memberNo = 0;
			switch (index)
			{
			case eBATTLE_INDEX.FRIEND_0:
				memberNo = 1;
				break;
			case eBATTLE_INDEX.FRIEND_1:
				memberNo = 2;
				break;
			case eBATTLE_INDEX.FRIEND_2:
				memberNo = 3;
				break;
			case eBATTLE_INDEX.FRIEND_3:
				memberNo = 4;
				break;
			}
			if (0 < memberNo)
			{
				entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, memberNo);
				if (member != null)
				{
					return member.name;
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// With a non-empty ID, this pauses the party cast speed, starts the battle event and loads a
	/// director that has access to this step's party and characters. An empty ID leaves director
	/// unset, so UpdateEvent does nothing.
	/// </summary>
	private void StartEvent(SubBattle battle, string id)
	{
		if (!string.IsNullOrEmpty(id))
		{
			Earth.BattleUI.Window.MasterSkillCastSpeedRate.Set(party.partyNum, 0f);
			battle.StartEvent(id);
			director = new SubBattleDirector(battle, party, chara1, chara2);
			director.Load(id);
		}
	}

	/// <summary>
	/// Runs the director with the battle delta time. When Run returns false, it unloads the
	/// director, ends the event and resets the cast speed; the director stays assigned.
	/// </summary>
	private void UpdateEvent(SubBattle battle)
	{
		if (director != null && !director.Run(EarthUtil.GetBattleDeltaTime()))
		{
			director.Unload();
			battle.EndEvent();
			SkillCastSpeedReset();
		}
	}
}
