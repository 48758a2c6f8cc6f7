/*
 * Tracks whether each of a stage's mission targets has been met, and how each target counts as a
 * success. Init loads the targets by id and gives each non-empty id a false completion flag. The
 * public Check methods are then called from outside as battle actions, equipment, team size, clear
 * counters or rewards occur. Each one sets the flag of the matching entries through SetFlag.
 * GetSuccessFlag compares a flag against the target's success mode. All progress lives in the
 * nested Data object, which can be cloned or written to and read from a binary stream.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class SubMissionTarget
{
	// ミッション達成率計算用データ
	public Data data = new Data();

	//ミッションターゲットを格納しておく
	private List<entityMissionTarget> missionTargetList = new List<entityMissionTarget>();


	/// <summary>
	/// ミッションの死亡数
	/// </summary>
	/// <value><c>dead_ct</c>.</value>
	public int deadCt
	{
		set { data.deadCt = value; }
		get { return data.deadCt; }
	}

	/// <summary>
	/// ミッションのアイテム使用数
	/// </summary>
	/// <value><c>item_use_ct</c>.</value>
	public int itemUseCt
	{
		set { data.itemUseCt = value; }
		get { return data.itemUseCt; }
	}

	/// <summary>
	/// ミッションのパーティ数
	/// </summary>
	/// <value><c>party_max</c>.</value>
	public int partyMax
	{
		set { data.partyMax = value; }
		get { return data.partyMax; }
	}

	/// <summary>
	/// ミッションのボスターン数
	/// </summary>
	/// <value><c>boss_turn_ct</c>.</value>
	public int bossTurnCt
	{
		set { data.bossTurnCt = value; }
		get { return data.bossTurnCt; }
	}

	/// <summary>
	/// ミッションのターン数
	/// </summary>
	/// <value><c>turn_ct</c>.</value>
	public int turnCt
	{
		set { data.turnCt = value; }
		get { return data.turnCt; }
	}

	/// <summary>
	/// ミッションのスキル演出完了数
	/// </summary>
	/// <value><c>s_finish_ct</c>.</value>
	public int sFinishCt
	{
		set { data.sFinishCt = value; }
		get { return data.sFinishCt; }
	}

	/// <summary>
	/// フラグの出力
	/// </summary>
	/// <value><c>mission_comp_flag</c>.</value>
	private List<bool> missionCompFlag
	{
		// Read-only access to the list in data; Init clears and refills it through this property.
		get { return data.missionCompFlag; }
	}

	/// <summary>
	/// フラグ設定する
	/// </summary>
	/// <param name="n">Mission index.</param>
	/// <param name="completed">If set to <c>true</c> is set.</param>
	private void SetFlag(int n,  bool completed)
	{
		// Flags only go from false to true: after a check sets index 0 true, a later SetFlag(0,
		// false) leaves it true, so a condition met once during the run stays met.
		if (!missionCompFlag[n])
		{
			missionCompFlag[n] = completed;
		}
	}

	/// <summary>
	/// 成功フラグの取得
	/// </summary>
	public bool GetSuccessFlag(int n)
	{
		entityMissionTarget entity = missionTargetList[n];

		// Categories with no case below, such as ITM, keep flg true, so for them success just
		// means the flag was set.
		bool flg = true;
		switch (entity.category)
		{
		case eMIT_Category.BTL:
			flg = (entity.btlSuccess == eMIT_Success.ARRIVAL) ;
			break;

		case eMIT_Category.CLR:
			flg = (entity.clrSuccess == eMIT_Success.ARRIVAL);
			break;

		case eMIT_Category.EQU:
			flg = (entity.equSuccess == eMIT_Success.ARRIVAL);
			break;

		case eMIT_Category.TEM:
			flg = (entity.temSuccess == eMIT_Success.ARRIVAL);
			break;
		}

		// Success is equality, not the flag alone: with an ARRIVAL success mode the flag must be
		// true, with any other mode it must have stayed false.
		return missionCompFlag [n] == flg;
	}

	public entityMissionTarget GetMissionTarget(int n)
	{
		// A too-high index returns null instead of throwing; a negative index still reaches the
		// list indexer.
		if (n >= missionTargetList.Count)
			return null;
		return missionTargetList[n];
	}

	public int GetMissionCompFlagCount()
	{
		return missionCompFlag.Count;
	}

	/// <summary>
	/// ミッション達成率計算用データ初期化
	/// </summary>
	/// <param name="MITList">Mission target list.</param>
	public void Init(List<string> MITList, int memberNum)
	{
		// Stored in data; IsMemberCount compares against it for FULL team conditions.
		partyMax = memberNum;
				
		// Both lists are emptied so a repeated Init starts with no targets or flags; the counters
		// are not reset here.
		missionCompFlag.Clear();
		missionTargetList.Clear();

		// Null or empty ids add neither a target nor a flag.
		foreach (string entityId in MITList)
		{
			if (String.IsNullOrEmpty(entityId) == false)
			{
				entityMissionTarget entity = dbMissionTarget.instance.Get(entityId);
				if (entity != null)
				{
					missionTargetList.Add(entity);
				}
				// A flag is added for each non-empty id whether or not the lookup returned an
				// entity.
				missionCompFlag.Add(false);
			}
		}

		data.isReady = true;
	}

	/// <summary>
	/// 戦闘時のターゲット判定
	/// </summary>
	private bool IsTargetChara(entityMissionTarget entity, SubChara target)
	{
		// Matching by kind: ALL always; ONE when the target is not an enemy; MULTI when it is;
		// BOSS for bosses; MINION for non-boss enemies; SPECIAL_ONE when kindId equals btlEnemyId.
		// Any other kind fails.
		switch (entity.btlTargetKind)
		{
		case eMIT_TargetKind.ALL:
			return true;

		case eMIT_TargetKind.ONE:
			if (target.isEnemy == false)
			  return true;
			break;

		case eMIT_TargetKind.MULTI:
			if (target.isEnemy)
			  return true;
			break;

		case eMIT_TargetKind.BOSS:
			if (target.isBoss)
			  return true;
			break;
		
		case eMIT_TargetKind.MINION:
			if (target.isEnemy && target.isBoss == false)
			  return true;
			break;

		case eMIT_TargetKind.SPECIAL_ONE:
			if (target.kindId == entity.btlEnemyId)
			  return true;
			break;
		}
		return false;
	}

	/// <summary>
	/// 戦闘行動判定
	/// </summary>
	private bool IsAction(entityMissionTarget entity, entityTriggerSkill skill)
	{
		// フィールドスキルの場合
		if (skill == null)
		{
			// With no skill only the ACTION kind can match.
			if (entity.btlActionKind == eMIT_AttackKind.ACTION)
			  return true;

			// 行動内容を満たさない
			return false;
		}

		switch (entity.btlActionKind)
		{
		case eMIT_AttackKind.ACTION:
            return true;

		case eMIT_AttackKind.ATTACK:
			if (skill.IsDefaultSkill())
			  return true;
			break;

		case eMIT_AttackKind.PARTNER:
			if (skill.skillCategory == eSKILL_CATEGORY.PARTNER)
			  return true;
			break;

		case eMIT_AttackKind.COOPERATE:
			if (skill.skillCategory == eSKILL_CATEGORY.COOPERATE)
			  return true;
			break;

		case eMIT_AttackKind.ACTIVE_FREQ:
			// Default skills are excluded here; the ATTACK kind is the one that matches them.
			if (skill.skillCategory == eSKILL_CATEGORY.ACTIVE_FREQ && skill.IsDefaultSkill() == false)
			  return true;
			break;

		case eMIT_AttackKind.ACTIVE_ONES:
			if (skill.skillCategory == eSKILL_CATEGORY.ACTIVE_ONES)
			  return true;
			break;

		case eMIT_AttackKind.SPECIAL_ONE:
			if (skill.id == entity.btlSkillId)
			  return true;
			break;
		}
		return false;
	}

	/// <summary>
	/// 装備判定
	/// </summary>
	private bool IsEquipment(entityMember mem, entityMissionTarget entity)
	{
		// Walks each slot from WEAPON up to but not including MAX; the member passes as soon as
		// any single slot matches.
		for (eEQUIPMENT_SLOT eq_num = eEQUIPMENT_SLOT.WEAPON; eq_num < eEQUIPMENT_SLOT.MAX; eq_num++)
		{
			infoEquipmentUnique unique;
			if (eq_num == eEQUIPMENT_SLOT.WEAPON)
			{
			  // Weapons use their own lookup; other slots are first turned into a part with
			  // SlotToPart.
			  unique = dbUser.instance.GetEquipmentWeapon(mem.userid, mem.GetEquipmentUniqueId(eq_num));
			}
			else 
			{
				unique = dbUser.instance.GetEquipmentProtector(mem.userid, Earth.Equip.SlotToPart(eq_num), mem.GetEquipmentUniqueId(eq_num));
			}

			
			// Empty or unresolved slots are skipped.
			if (unique == null)
			  continue;

			if (entity.equItemKind == eMIT_Equipment.SPECIAL_ONE)
			{
				if (entity.equItemId == unique.id)
				  return true;
			}
			else if (entity.equItemKind < eMIT_Equipment.SPECIAL_ONE)
			{
				// Kinds below SPECIAL_ONE are compared as integers with the equipment category;
				// kinds above SPECIAL_ONE never match.
				if (unique.mEquipment.category == (int)entity.equItemKind)
				  return true;
			}
		}
		return false;
	}

	/// <summary>
	/// チーム人数判定
	/// </summary>
	private bool IsMemberCount(eMIT_Team entityNum, int teamNum)
	{
		bool passes = false;
		// DENY always passes, FULL needs teamNum to equal partyMax exactly, and any other value
		// acts as a minimum. For example, a value whose integer is 2 passes with teamNum 2 or 3
		// and fails with 1.
		if (entityNum == eMIT_Team.DENY)
		{
			passes = true;
		}
		else if (entityNum == eMIT_Team.FULL)
		{				
			passes = (partyMax == teamNum);
		}
		else
		{
			passes = (teamNum >= (int)entityNum);
		}
		return passes;
	}

	/// <summary>
	/// ミッション 戦闘成功判定
	/// </summary>
	public void CheckBattleMission(SubChara target, entityTriggerSkill skill, eMIT_Scene scene)
	{
		for (int i = 0; i < missionTargetList.Count; i++)
		{
			bool completed = false;
			entityMissionTarget entity = missionTargetList[i];
			if (entity.category != eMIT_Category.BTL)
				continue;
			else
			{
				// A scene mismatch still reaches SetFlag with false, which cannot clear an index
				// that is already true.
				if (scene == entity.btlScene)
				{
					if (IsTargetChara(entity, target) && IsAction(entity, skill))
					{
						completed = true;
					}
				}
				SetFlag(i, completed);
			}
		}
	}

	/// <summary>
	/// ミッション 装備成功判定
	/// </summary>
	public void CheckEquipMission()
	{
		for (int i = 0; i < missionTargetList.Count; i++)
		{
			bool completed = false;
			entityMissionTarget entity = missionTargetList[i];
			if (entity.category != eMIT_Category.EQU)
				continue;
			else
			{
				int teamNum = 0;
				// Asks GetMember for positions 1 through 4 with first argument 1; missing members
				// are skipped, and teamNum counts members with at least one matching item.
				for (int j =0;j < 4;j++)
				{
					entityMember mem = dbMember.instance.GetMember(1, j + 1);
					if (mem == null)
						continue;
					if (IsEquipment(mem, entity))
					{
						teamNum++;
					}
				}

				if(IsMemberCount(entity.equNum, teamNum))
				{
					completed = true;
				}
				SetFlag(i, completed);
			}
		}
	}


	/// <summary>
	/// ミッション チーム人数成功判定
	/// </summary>
	public void CheckTeamMission(int teamNum)
	{
		for (int i = 0; i < missionTargetList.Count; i++)
		{
			bool completed = false;
			entityMissionTarget entity = missionTargetList[i];
			if (entity.category != eMIT_Category.TEM)
				continue;
			else
			{
				// The team size comes from the caller, not from dbMember.
				if (IsMemberCount(entity.temNum, teamNum))
				{
					completed = true;
				}
				SetFlag(i, completed);
			}
		}
	}


	/// <summary>
	/// ミッション クリア条件での成功判定
	/// </summary>
	public void CheckClearMission()
	{
		for (int i = 0; i < missionTargetList.Count; i++)
		{
			
			entityMissionTarget entity = missionTargetList[i];
			if (entity.category != eMIT_Category.CLR)
				continue;
			else
			{
				// アイテム使用 
				if (entity.clrKind == eMIT_ClearKind.USE)
				{
					// Unlike the other checks, only true is ever passed, and the counters are read
					// from data, so callers must update them before calling. For example,
					// itemUseCt 3 against clrNum 2 sets the flag. Clear kinds other than these
					// four leave the flag untouched.
					if (this.itemUseCt>= entity.clrNum )
					{
						SetFlag(i, true);
					}
				}
				else if (entity.clrKind == eMIT_ClearKind.BOSS)		//ボス戦でのターン経過数
				{
					if (this.bossTurnCt >= entity.clrNum)
					{
						SetFlag(i, true);
					}
				}
				else if (entity.clrKind == eMIT_ClearKind.TURN)
				{
					if (this.turnCt   >= entity.clrNum)
					{
						SetFlag(i, true);
					}
				}
				else if (entity.clrKind == eMIT_ClearKind.S_FINISH)
				{
					if (this.sFinishCt >= entity.clrNum)
					{
						SetFlag(i, true);
					}
				}
			}
		}
	}
	/// <summary>
	/// ミッション 報酬成立判定
	/// </summary>
	public void CheckRewardMission(eMIT_Item item, string id)
	{
		for (int i = 0; i < missionTargetList.Count; i++)
		{
			bool completed = false;
			entityMissionTarget entity = missionTargetList[i];
			if (entity.category != eMIT_Category.ITM)
				continue;
			else
			{
				// SPECIAL_ONE compares the item id string; any other kind compares the kind passed
				// in.
				if (entity.itmKind == eMIT_Item.SPECIAL_ONE)
				{
					completed = (entity.itmItemId == id);
				}
				else
				{
					completed = (entity.itmKind == item);
				}
				SetFlag(i, completed);
			}
		}
	}

	/// <summary>
	/// クリアターン数ミッションが存在するかどうか
	/// </summary>
	/// <returns><c>true</c>, if a clear mission of the given kind exists, <c>false</c> otherwise.</returns>
	public bool IsClearTurnMission(eMIT_ClearKind kind, out int turn )
	{
		for (int i = 0; i < missionTargetList.Count; i++)
		{
			// Returns the first CLR entry with the requested kind. If none exists, including
			// before Init, it returns false with turn 0.
			entityMissionTarget entity = missionTargetList[i];
			if (entity.category != eMIT_Category.CLR)
				continue;
			else
			{
				if (entity.clrKind == kind) 
				{
					turn = entity.clrNum;
					return true;
				}
			}
		}
		turn = 0;
		return false;
	}

	/// <summary>
	/// ミッションターゲットデータ
	/// </summary>
	public class Data
	{
		public int deadCt;		// ミッションの死亡数
		public int itemUseCt;		// ミッションのアイテム使用数
		public int bossTurnCt;	// ミッションのボスターン数
		public int turnCt;		// ミッションのターン数
		public int sFinishCt;		// ミッションのスキル演出完了数

		public bool isReady;

		public List<bool> missionCompFlag = new List<bool>();

		/// <summary>
		/// Used until Init overwrites it with the member count.
		/// </summary>
		public int partyMax = 3;

		/// <summary>
		/// クローンの作成
		/// </summary>
		/// <returns>The clone.</returns>
		public Data Clone()
		{
			// The flag list is copied into a new list, so later changes to either object do not
			// affect the other.
			Data data = new Data();
			data.deadCt = deadCt;
			data.itemUseCt = itemUseCt;
			data.partyMax = partyMax;

			data.bossTurnCt = bossTurnCt;
			data.turnCt = turnCt;
			data.sFinishCt = sFinishCt;

			data.missionCompFlag.AddRange(missionCompFlag);
			return data;
		}

		/// <summary>
		/// データをバイナリ形式で出力する
		/// </summary>
		/// <param name="bw"></param>
		public void ToBinary(BinaryWriter bw)
		{
			// Layout: six Int32 counters in this order, then the flag count, the flags, and
			// isReady last. FromBinary must read in exactly the same order.
			bw.Write(this.deadCt);
			bw.Write(this.itemUseCt);
			bw.Write(this.partyMax);

			bw.Write(this.bossTurnCt);
			bw.Write(this.turnCt);
			bw.Write(this.sFinishCt);

			bw.Write(this.missionCompFlag.Count);
			foreach (var v in this.missionCompFlag)
			{
				bw.Write(v);
			}
			bw.Write(this.isReady);
		}

		/// <summary>
		/// バイナリデータを取り出す
		/// </summary>
		/// <param name="br"></param>
		public void FromBinary(BinaryReader br)
		{
			this.deadCt = br.ReadInt32();
			this.itemUseCt = br.ReadInt32();
			this.partyMax = br.ReadInt32();

			this.bossTurnCt = br.ReadInt32();
			this.turnCt = br.ReadInt32();
			this.sFinishCt = br.ReadInt32();

			int count = br.ReadInt32();
			// The existing flags are replaced rather than appended to, so reading into a used
			// object leaves only the stream's flags.
			this.missionCompFlag.Clear();
			{
				for (int i = 0; i < count; i++)
				{
					this.missionCompFlag.Add(br.ReadBoolean());
				}
			}
			this.isReady = br.ReadBoolean();
		}
	}
}
