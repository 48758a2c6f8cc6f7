using UnityEngine;
using System;											// TimeSpanの利用
using System.Collections.Generic;						// Listの利用

/* 戦闘進行管理クラス */
#region BattleMng

/* Rルール：　計算用の型はfloat？、表示用の型はint？ */
public partial class svBattleMng : SingletonMonoBehaviour<svBattleMng> {
	// Second copy of eBattleScriptFlag: the build uses the one in svBattleMng.Types.cs, which its callers use (README, "Files left out").
#if EARTH_SECOND_COPY
	public enum eBattleScriptFlag {
		IsOutMsg = 0,		// メッセージ画面が常時出力
		IsCostOrbUsed = 1,	// 消費オーブが実際に消費された
		IsResumedSubMng = 2,// 一度戦闘が終了しサブ戦闘エンジンに引継ぎを行ったかどうか

		Max,
	};
#endif

	/* 戦闘サーバレスポンス用の構造体定義 */
	#region paramResponseBattle

	paramResponseBattle response;

	public static readonly string[] BattleEvent = {
		"TIMING_START",
		"TIMING_DEAD",
		"TIMING_FIRST",
	};

	workObject[] friendWork = new workObject[4];
	workObject[] enemyWork = new workObject[4];
	workObject[] friendWorkBase = new workObject[4];
	workObject[] enemyWorkBase = new workObject[4];

	workObject[] enemy;

	workObject[] state = new workObject[8];
	workObject[] order = new workObject[8];

	eBATTLE_EXCEC_MODE mode;
	public int localTurn = 0;
	int oldTurn = 0;
	int actionUnit;
	int actionOrder;

	int enemynum;

	TimeSpan sceneID;
	workObject own;
	workObject ene;

	SubParty party;
	public SubBattle battle;

	[SerializeField]
	public int cmdPackId = 0;		// ローカルで発行するコマンドのID

	List<workObject> friendList = new List<workObject>();
	List<workObject> enemyList = new List<workObject>();
	#endregion

	int partyNum = 1;

	bool isLastAttack = false;
	public int firstAttackKind = 0;
	public int partyMsgKind = 0;

	bool isInit;

	public TimeSpan testSpan;

	int skillLv = 0;				///< 使用するスキルレベル

	public SubConnect.ConnectData receive;
	public bool isReceive = false;

	string battle_end_event_eventName;

	Dictionary<string, int> nameKindDict = new Dictionary<string, int>();

	// インプットスキル演出スキップフラグ
	private bool _inputSkillRush = true;
	public bool inputSkillRush {
		get{ return _inputSkillRush; }
		set {
			_inputSkillRush = value;
			// Turning the skip off clears the queued skill orders.
			if(_inputSkillRush == false && party != null) {
				// 1戦闘中1回でもスキル演出のスキップをしたら以後ずっとスキップしない設定にする
				party.ClearSkillOrder();
			}
		}
	}

	workObject[] lastAtkUnit = new workObject[4];

	public int COMBO_MAX = 4;
	public List<float> COMBO_RATE = new List<float>();

	public int overMinDmg = 110;
	public int overMaxDmg = 500;

	public float skillFinishRate = 0.1f;

	/// <summary>
	/// Of the units recorded as the last attackers, this marks the one with the highest
	/// battle_index as overkill. The flag is set both on the work copy and on the party's SubChara.
	/// If none are recorded, it does nothing.
	/// </summary>
	public void ResurrectLastAtkUnit() {
		int index=-1;
		int lastIndex = -1;
		for(int i=0;i<lastAtkUnit.Length;i++) {
			if(lastAtkUnit[i] != null) {
				if(index < (int)lastAtkUnit[i].battle_index) {
					index = (int)lastAtkUnit[i].battle_index;
					lastIndex = i;
				}
			}
		}
		if(lastIndex >= 0) {
			lastAtkUnit[lastIndex].isOverkill = true;
			party.GetSubCharaFromBattleID(lastAtkUnit[lastIndex].battle_index).isOverKill = true;
		}
	}

	public void ClearLastAtkUnit() {
		for(int i=0;i<lastAtkUnit.Length;i++) {
			lastAtkUnit[i] = null;
		}
	}
	public void ClearOverkillFlag() {
		for(int i=0;i<state.Length;i++) {
			if(state[i] != null) {
				state[i].isOverkill = false;
			}
		}
	}

	/// <summary>
	/// The array holds up to 4 distinct units. A duplicate is ignored, and once the array is full,
	/// any new unit is dropped without notice.
	/// </summary>
	public void AddLastAtkUnit(workObject obj) {
		for(int i=0;i<lastAtkUnit.Length;i++) {
			if(lastAtkUnit[i] != null && lastAtkUnit[i] == obj) {
				return;
			}
		}
		for(int i=0;i<lastAtkUnit.Length;i++) {
			if(lastAtkUnit[i] == null) {
				lastAtkUnit[i] = obj;
				return;
			}
		}
	}

	/*!
	シーン読み込み前の最初の一回だけ呼ばれる関数
	*/
	protected override void Awake() {
		base.Awake();
		enemy = new workObject[GAMEDEFINE.PARTY_MEMBER_MAX];
	}

	#region 初期化

	/*!
	@brief				初期化
	 */
	public void Init() {
		if(!isInit) {
			float rate = 1f;

			// The combo rates are read as COMBO_1 to COMBO_MAX. Any missing key falls back to the
			// rate before it, starting from 1.0. For example, if only COMBO_1 is 1.2, every rate
			// becomes 1.2.
			COMBO_MAX = dbVariableMast.instance.GetInt("COMBO_MAX", 4);
			COMBO_RATE.Clear();
			for(int i=0;i<COMBO_MAX;i++) {
				rate = dbVariableMast.instance.GetFloat("COMBO_" + (i + 1), rate);
				COMBO_RATE.Add(rate);
			}

			overMinDmg = dbVariableMast.instance.GetInt("SKILL_FINISH_DMG_MIN", overMinDmg);
			overMaxDmg = dbVariableMast.instance.GetInt("SKILL_FINISH_DMG_MAX", overMaxDmg);

			skillFinishRate = dbVariableMast.instance.GetFloat("SKILL_FINISH_RATE", skillFinishRate);

			// The battle random stream is re-seeded from Unity's global seed. This happens once
			// per lifetime, because isInit guards it.
			RandSeed(UnityEngine.Random.seed);
			isInit = true;
		}
	}

	#endregion

	/// <summary>
	/// Maps damage to a gauge gain: below 250 gives 0.25, below 500 gives 0.5, and 500 or more
	/// gives 0.75. Negative damage gives 0.
	/// </summary>
	public float GetHealGaugeWithDmg(int dmg) {
		// ダメージ 0 以上 250 未満
		if(0 <= dmg && dmg < 250) {
			return 0.25f;
		}

		// ダメージ 250 以上 500 未満
		if(250 <= dmg && dmg < 500) {
			return 0.5f;
		}

		// ダメージ 500 以上
		if(500 <= dmg) {
			return 0.75f;
		}

		return 0f;
	}

	bool[] scriptFlag = new bool[5];			///< カートリッジ使用の際の一時保管用変数

	public void MakeCmdPackId() {			// コマンドパックIDの付与
		cmdPackId++;
	}

	#region 汎用関数

	/* ランダムシード */
	public static int RandSeed(int seed) {
		return svBattleMngCore.RandSeed(seed);
	}

	/* ランダム */
	public static int Rand(int min, int max) {
		return svBattleMngCore.Rand(min, max);
	}

	public static float RandF(float min, float max) {
		return svBattleMngCore.RandF(min, max);
	}

	/// <summary>
	/// The value is a percent from 0 to 100, and the test uses &lt;=. A value of 100 or more is
	/// always true. Whether 0 can ever be true depends on RandF's bounds.
	/// </summary>
	public static bool Rand100(float value) {
		if(RandF(0, 100.0f) <= value) {
			return true;
		}
		return false;
	}

	public static bool RandPercent(float percent) {
		if(RandF(0, 1.0f) <= percent) {
			return true;
		}
		return false;
	}

	/* カートリッジ使用に必要なスクリプトフラグ取得 */
	public bool GetScriptFlag(eBattleScriptFlag kind) {
		return scriptFlag[(int)kind];
	}

	/* カートリッジ使用に必要なスクリプトフラグ設定 */
	public void SetScriptFlag(eBattleScriptFlag kind, bool flag) {
		scriptFlag[(int)kind] = flag;
	}

	/* カートリッジ使用に必要なスクリプトフラグクリア */
	public void ClearScriptFlag() {
		// The count of 5 is fixed and must match the size of scriptFlag, one slot per
		// eBattleScriptFlag.
		for(int i = 0; i < 5; i++) {
			scriptFlag[i] = false;
		}
	}

	#endregion

	public bool IsFriendFirst() {
		if(firstAttackKind > 0) {
			return true;
		}
		return false;
	}

	public bool IsEnemyFirst() {
		if(firstAttackKind < 0) {
			return true;
		}
		return false;
	}

	static string GetEventTiming(entityTriggerSkill skill, eEventTiming timing) {
		if(skill.atkType == eSKILL_ATK_TYPE.TIMING &&
			skill.GetSkillMessage(eSKILL_MESSAGE.invokeMsg) == BattleEvent[(int)timing]) {
			return skill.GetSkillMessage(eSKILL_MESSAGE.increment);
		}
		return null;
	}

	/* 戦闘操作の判定 */
	public eBATTLE_OPERATIONS GetBattleOperations(int rate, bool isBoss = false) {
		if(isBoss) {
			return eBATTLE_OPERATIONS.BOSS;
		}
		// The rate bands are: above 75 is POWER, 51 to 75 is DIFFICULT, 26 to 50 is EASY, and 25
		// or below is VERY_EASY. A boss ignores the rate.
		if(rate > 75) {
			return eBATTLE_OPERATIONS.POWER;
		} else if(rate > 50) {
			return eBATTLE_OPERATIONS.DIFFICULT;
		} else if(rate > 25) {
			return eBATTLE_OPERATIONS.EASY;
		} else {
			return eBATTLE_OPERATIONS.VERY_EASY;
		}
	}

	public void CloneWorkObject(out workObject work, workObject baseObj) {
		work = baseObj.Clone();

		// These int arrays are copied into new arrays, so changes to the clone's tolerance and
		// attack values never reach the base object.
		work.tolerance = new int[baseObj.tolerance.Length];
		baseObj.tolerance.CopyTo(work.tolerance, 0);

		work.phenoAtk = new int[baseObj.phenoAtk.Length];
		baseObj.phenoAtk.CopyTo(work.phenoAtk, 0);

		work.phenoAtk_add = new int[baseObj.phenoAtk_add.Length];
		baseObj.phenoAtk_add.CopyTo(work.phenoAtk_add, 0);
	}

	private bool CanTarget(workObject work) {
		if(work != null && work.CanTarget()) {
			return true;
		}
		return false;
	}

	#region AI

	public svBattleAI aiMng = new svBattleAI();

	List<string>[] clearOnBattleEndListArray = new List<string>[(int)eBATTLE_INDEX.GUEST2 + 1];

	/// <summary>
	/// Returns the battle_index of the target the AI picks, or -1. For an enemy user, the lists are
	/// swapped, so the AI always sees its own side first.
	/// </summary>
	public int GetTargetWithAi(string id, eBATTLE_INDEX user) {
		workObject own =GetWorkObject(user);
		friendList.Clear();
		enemyList.Clear();
		for(int i = 0; i < friendWork.Length; i++) {
			if(friendWork[i] != null) {
				friendList.Add(friendWork[i]);
			}
		}
		for(int i = 0; i < enemyWork.Length; i++) {
			if(enemyWork[i] != null) {
				enemyList.Add(enemyWork[i]);
			}
		}
		
		if(!own.isEnemy) {
			aiMng.ioData.Init();
			aiMng.CalcAI(GetWorkObject(user), id, friendList, enemyList, aiMng.ioData);
			if(aiMng.ioData.target != null) {
				return (int)aiMng.ioData.target.battle_index;
			}
		} else {
			aiMng.ioData.Init();
			aiMng.CalcAI(GetWorkObject(user), id, enemyList, friendList, aiMng.ioData);
			if(aiMng.ioData.target != null) {
				return (int)aiMng.ioData.target.battle_index;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns false without acting if a queued skill order already has an orb, or if any living
	/// ally's auto skill is still running. It also returns false if the user has no charged skill,
	/// or if the AI's choice targets the wrong side.
	/// </summary>
	public bool doAIWithSkillOrb(eBATTLE_INDEX user) {

		int partyIndex = 1;
		if(party == null) {
			return false;
		}
		if(party != null) {
			partyIndex = party.partyNum;
		}

		for(int i = 0; i < party.skillOrderList.Count; i++) {
			var skill = party.skillOrderList[i];
			if(skill.orbId != null) {
				return false;
			}
		}

		for(int i = 0; i < friendWork.Length; i++) {
			euiBattleChara chara;
			if(friendWork[i] != null && friendWork[i].IsDead() == false
				&& Earth.BattleUI.Chara.Get(partyIndex, friendWork[i].battle_index, out chara) && chara != null) {
				
				if(chara.IsAutoUseSkillRunning() == true) {
					// だれか１人でも自動スキルを使用しようとしている場合はオーブ使用 AIをキャンセルする
					return false;
				}
			}
		}

		workObject workUserObj = GetWorkObject(user);
		bool find = false;
		List<string> skills = new List<string>();

		euiBattleChara uiUser;
		euiBattleSkillButton[] buttons =null;
		if(Earth.BattleUI.Chara.Get(partyIndex, user, out uiUser) == true) {
			buttons = uiUser.GetSkillButtons();
			for(int i = 0; i < buttons.Length; i++) {
				if(string.IsNullOrEmpty(buttons[i].skillId) == false
					&& buttons[i].charged == true) {

					skills.Add(buttons[i].skillId);
				}
			}
		}
		if(skills.Count <= 0) {
			return false;
		}

		friendList.Clear();
		enemyList.Clear();
		for(int i = 0; i < friendWork.Length; i++) {
			if(friendWork[i] != null) {
				friendList.Add(friendWork[i]);
			}
		}
		for(int i = 0; i < enemyWork.Length; i++) {
			if(enemyWork[i] != null) {
				enemyList.Add(enemyWork[i]);
			}
		}

		var aiId = workUserObj.skillAI;
		if(!workUserObj.isEnemy) {
			// 味方処理
			aiMng.ioData.Init();
			aiMng.ioData.skills = skills;
			find = aiMng.CalcAI(GetWorkObject(user), aiId, friendList, enemyList, aiMng.ioData);
		} else {
			// 敵処理
			aiMng.ioData.Init();
			aiMng.ioData.skills = skills;
			find = aiMng.CalcAI(GetWorkObject(user), aiId, enemyList, friendList, aiMng.ioData);
		}
		if(find) {
			var skill = dbTriggerSkill.instance.Get(aiMng.ioData.id);
			if(skill == null) {
				return false;
			}
			// 発動対象をチェック
			if(workUserObj.isEnemy != aiMng.ioData.target.isEnemy) {
				if(skill.IsTargetMember()) {
					return false;
				}
			} else {
				if(skill.IsTargetEnemy()) {
					return false;
				}
			}

			for(int i = 0; i < buttons.Length; i++) {
				if(buttons[i].skillId == aiMng.ioData.id) {
					if(buttons[i].charged == true) {
						uiUser.RequestUseSkill(buttons[i].skillOrbId, aiMng.ioData.target.battle_index);
						return true;
					}
				}
			}
		}
		return false;
	}

	public SpecialSkill doAISpecialSkill(eBATTLE_INDEX user, int useSkillIndex, ref float spIntervalTime, ref float recastTime, ref eBATTLE_INDEX target) {

		int partyIndex = 1;
		if(party == null) {
			return null;
		}
		if(party != null) {
			partyIndex = party.partyNum;
		}

		workObject workUserObj = GetWorkObject(user);
		if(workUserObj == null || workUserObj.IsDead() || workUserObj.overKillHp <= 0) {
			// 死亡状態なら何もしない
			return null;
		}

		SubChara subChara = party.GetSubCharaFromBattleID(user);
		entityMonster monster = subChara.GetMonsterEntity();

		List<string> useSkill = new List<string>();
		eBATTLE_INDEX fri = eBATTLE_INDEX.ERROR;
		for(fri = eBATTLE_INDEX.GUEST1; fri <= eBATTLE_INDEX.GUEST2; fri++) {
			var skill = Earth.BattleUI.EnemyStatusUI.GetUseSkillId(partyIndex, fri);
			useSkill.Add(skill);
		}

		int index;
		// On the first special, index starts at -1 so the scan begins at slot 0. After that it
		// begins just past useSkillIndex and wraps around. This ordering decides which skill the
		// AI sees first.
		if(workUserObj.firstSpSkill == true) {
			index = -1;
		} else {
			index = useSkillIndex;
		}

		List<string> skills = new List<string>();
		for(int i=0;i<monster.spSkills.Length;i++) {
			index++;
			if(index >= monster.spSkills.Length) {
				index = 0;
			}
			if(monster.spSkills[index] != null) {
				skills.Add(monster.spSkills[index].skillId);
			}
		}
		if(skills.Count <= 0) {
			// nullの場合は通常攻撃
			return null;
		}

		friendList.Clear();
		enemyList.Clear();
		for(int i = 0; i < friendWork.Length; i++) {
			if(friendWork[i] != null) {
				friendList.Add(friendWork[i]);
			}
		}
		for(int i = 0; i < enemyWork.Length; i++) {
			if(enemyWork[i] != null) {
				enemyList.Add(enemyWork[i]);
			}
		}

		bool find = false;
		var aiId = monster.selectSpSkillAi;

		if(workUserObj.isEnemy) {
			// 敵処理
			aiMng.ioData.Init();
			aiMng.ioData.skills = skills;
			aiMng.ioData.useSkills = useSkill;
			aiMng.ioData.firstSpSkill = workUserObj.firstSpSkill;
			aiMng.ioData.spRecastTime = 0.0f;
			aiMng.ioData.spIntervalTime = spIntervalTime;

			find = aiMng.CalcAI(GetWorkObject(user), aiId, enemyList, friendList, aiMng.ioData);

			// データを戻す
			spIntervalTime = aiMng.ioData.spIntervalTime;
			recastTime = aiMng.ioData.spRecastTime;
			// This reads ioData.target even when nothing was found. It relies on CalcAI setting a
			// target.
			target = aiMng.ioData.target.battle_index;
			if(find) {
				string id = aiMng.ioData.id;
				if(string.IsNullOrEmpty(id)) {
					workUserObj.firstSpSkill = false;
					return null;
				}
				for(int i=0;i<monster.spSkills.Length;i++) {
					if(monster.spSkills[i] != null) {
						var sid = monster.spSkills[i].skillId;
						if(sid == id) {
							workUserObj.firstSpSkill = false;
							return monster.spSkills[i];
						}
					}
				}
				// If the AI names a skill this monster lacks, it returns null and sets the
				// interval to 1 second.
				spIntervalTime = 1.0f;
				Debug.LogError("SkillID is Not Much : " + monster.id + " : " + id);
			} else {
				// なにもみつからない場合はリストの先頭を選択
				workUserObj.firstSpSkill = false;
				// If the AI finds nothing, the code falls back to the first slot, which may be
				// null.
				return monster.spSkills[0];
			}
		}
		return null;
	}

	#endregion

	public bool CanUseSkillType(workObject own, entityTriggerSkill skill) {
		if(skill.atkType == eSKILL_ATK_TYPE.ATTACK) {
			return true;
		}
		if(skill.atkType == eSKILL_ATK_TYPE.BREATH) {
			if(own.CanAction(workObject.eDO_ACTION.Breath)) {
				return true;
			}
		}
		if(skill.atkType == eSKILL_ATK_TYPE.DANCE) {
			if(own.CanAction(workObject.eDO_ACTION.Dance)) {
				return true;
			}
		}
		if(skill.atkType == eSKILL_ATK_TYPE.ITEM) {
			if(own.CanAction(workObject.eDO_ACTION.Item)) {
				return true;
			}
		}
		if(skill.atkType == eSKILL_ATK_TYPE.MAGIC) {
			if(own.CanAction(workObject.eDO_ACTION.Magic)) {
				return true;
			}
		}
		if(skill.atkType == eSKILL_ATK_TYPE.SKILL) {
			if(own.CanAction(workObject.eDO_ACTION.Skill)) {
				return true;
			}
		}
		if(skill.atkType == eSKILL_ATK_TYPE.ESCAPE) {
			if(own.CanAction(workObject.eDO_ACTION.Escape)) {
				return true;
			}
		}
		if(skill.atkType == eSKILL_ATK_TYPE.TIMING) {
			return false;
		}
		return false;
	}

	void DoTriggerAction(entityTriggerSkill skill, int skillLv, workObject own, workObject ene, List<workObject> targetList, int actionNo, float damageRate, ref TimeSpan timespan, float speed, ref paramRequestBattle request) {
		entityTriggerSkillAction skillAction = skill.GetSkillAction(actionNo);

		foreach(var target in targetList) {
			if(target == null) {
				continue;
			}
			if(target.CanTarget() == false) {
				if(skill.IsTargetDead() == false) {
					continue;
				}
			}

			// 攻撃の発生
			bool atkFlag=calcAction(skill, skillLv, skillAction, actionNo, own, target, damageRate, ref timespan, speed, ref request);
			if(atkFlag) {
				if(ene.isEnemy == target.isEnemy) {
					party.resultData.CheckBattleMission(party.GetSubCharaFromBattleID(target.battle_index), skill, eMIT_Scene.BATTLE);
				}
			}
		}
	}

	private bool IsOpponent(workObject own, workObject target) {
		if(own.isEnemy != target.isEnemy) {
			return true;
		}
		return false;
	}

	/* 戦闘計算：　スキルを元に計算する */
	void CalcSkill(entityTriggerSkill skill, int skillLv, workObject own,workObject ene, ref TimeSpan timespan, float speed, ref paramRequestBattle request, workObject[] teams, workObject[] enemys) {
		for(int i = 0; i < state.Length; i++) {
			if(state[i] != null) {
				state[i].isHit = false;
				state[i].coveredIndex = -1;
				state[i].actValue = 0;
				state[i].actValueSum = 0;
				state[i].doCounter = false;
				// An all-range magic skill takes its critical roll only on the first target. Every
				// other skill rolls criticals as normal.
				if(skill.IsAllRange() && skill.atkType == eSKILL_ATK_TYPE.MAGIC) {
					state[i].criticalKind = workObject.eCriticalCalc.FirstOnly;
				} else {
					state[i].criticalKind = workObject.eCriticalCalc.Normal;
				}
			}
		}

		int atkCount = 0;
		StatusAddition status = own.statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.ATK_COUNT);
		// Only a default skill gets the extra attacks from an active ATK_COUNT status. The status
		// must also fire at the AtkCount timing.
		if(status != null && status.entity.IsInvokeTiming(eStatusChangeTiming.AtkCount) && skill.IsDefaultSkill()) {
			atkCount = (int)status.GetValueAdd();
		}

		if(CanUseSkillType(own, skill) == false) {
			// スキルが使用できない
			List<string> invokes = own.statusMng.GetInvokeMessage(eStatusChangeTiming.CantSkill, own.isEnemy);
			for(int invokeIndex = 0; invokeIndex < invokes.Count; invokeIndex++) {
				GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, own.battle_index, eBATTLE_TARGET.Fir, eBATTLE_SIDE.Ene, ene.battle_index, 0, 0, 0, 0, invokes[invokeIndex], "", "", 0, false, 0));
				timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_MESSAGE * speed);
			}
			return;
		}

		// 各得物の行動
		for(int loopCount = 0; loopCount < skill.GetCountWithLevel(skillLv) + atkCount; loopCount++) {
			int actionIndex = 0;
			entityTriggerSkillAction skillAction = skill.GetSkillAction(actionIndex);
			if(skillAction.content == eSKILL_CONTENT.none) {
				continue;
			}

			List<workObject> targetList = GetTargetList(skill, skillLv, skillAction, own, ene, teams, enemys, 0);
			workObject target = null;
			int defDmgIpt = 0;
			bool isDefaultSkillAll = false;
			if(skill.IsDefaultSkill() && own.defAtkKind == eDefaultAttackKind.All) {
				isDefaultSkillAll = true;
			}
			for(int index = 0; index < targetList.Count; index++) {
				// defDmgIpt moves up one step per target, and only when a default attack hits all
				// enemies. Each later target then reads a later entry of DEFAULT_ATK_DEC. The
				// table must therefore hold at least as many entries as the enemy array has slots.
				float defDmg = GAMEDEFINE.DEFAULT_ATK_DEC[defDmgIpt];
				target = targetList[index];
				if(target == null) {
					continue;
				}
				if(target.CanTarget() == false) {
					if(skill.IsTargetDead() == false) {
						continue;
					}
				}
				if(isDefaultSkillAll) {
					defDmgIpt++;
				}

				// かばう処理
				if(skill.CanCover() && own.isEnemy != target.isEnemy) {
					// Parry is tried only when no ally covers the target. A parry hands the hit to
					// a random other living member of the target's side.
					if(GetCoverChara(target, out target) == false) {
						// 敵の場合のみ庇い可能
						if(skill.CanParry() && own.isEnemy != target.isEnemy) {
							// 引受処理
							workObject coverOrg = target;
							if(GetParryChara(coverOrg, out target) == true) {
								// 引き受け成功
								StatusAddition statusAddition = coverOrg.statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.PARRY);
								if(statusAddition != null) {
									eBATTLE_SIDE side = coverOrg.isEnemy != false ? eBATTLE_SIDE.Ene : eBATTLE_SIDE.Fir;
									string msg = statusAddition.entity.GetStatusMessage((int)side, eSTATUS_MESSAGE.invokeMsg);
									if(!string.IsNullOrEmpty(msg)) {
										GetLogBattle().Add(request.logid, new SubBattleTurn(timespan, SubBattleTurn.eCommand.DrawMessage, coverOrg.battle_index, eBATTLE_TARGET.Fir, side, target.battle_index, 0, 0, 0, 0, msg, "", "", 0, false, 0));
										timespan += System.TimeSpan.FromSeconds(GAMEDEFINE.TIME_MESSAGE * speed);
									}
								}
							}
						}
					}
				}

				// 攻撃アクションが変わった場合コンボをクリアする
				own.combo.ClearCombo();

				// 攻撃アクションが１アクション目と一緒か、２アクション目と一緒か
				bool isCombo = false;
				// The hit counts as a combo if the target's combo matches the first or the second
				// action of this skill. The combo stacks once per target, and only if the target
				// has not already been hit during this skill use.
				for(int combechk = 0; combechk < 2; combechk++) {
					entityTriggerSkillAction comboAction = skill.GetSkillAction(combechk);
					if(target.combo.IsCombo(skill, comboAction) == true) {
						isCombo = true;
						break;
					}
				}
				if(isCombo) {
					if(!target.isHit) {
						target.combo.StackCombo();
					}
				} else {
					// コンボ切れ
					target.combo.ClearCombo();
				}

				// 攻撃の発生
				bool atkFlag = calcAction(skill, skillLv, skillAction, actionIndex, own, target, defDmg, ref timespan, speed, ref request);
				if(atkFlag) {
					if(ene.isEnemy == target.isEnemy && party != null) {
						party.resultData.CheckBattleMission(party.GetSubCharaFromBattleID(target.battle_index), skill, eMIT_Scene.BATTLE);
						target.receiveSkillId = skill.id;
					}
					if(party != null) {
						workObject oneShotTarget=target;
						entityTriggerSkillAction actionData = skill.GetSkillAction(actionIndex + 1);
						// A follow-up action runs only after the first action has landed. If the
						// next action is none, the code goes on to the next target.
						if(actionData.content == eSKILL_CONTENT.none) {
							continue;
						}
						List<workObject> followTargets;
						// If the follow-up has the same range as the first action, it strikes only
						// the unit just hit, which may be the cover or parry unit. If the range
						// differs, a fresh target list is built.
						if(actionData.range != skillAction.range) {
							followTargets = GetTargetList(skill, skillLv, actionData, own, ene, teams, enemys, 0);
						} else {
							followTargets = new List<workObject>();
							followTargets.Add(target);
						}

						for(int targetIndex = 0; targetIndex < followTargets.Count; targetIndex++) {
							oneShotTarget = followTargets[targetIndex];
							if(oneShotTarget == null) {
								continue;
							}
							if(oneShotTarget.CanTarget() == false) {
								if(skill.IsTargetDead() == false) {
									continue;
								}
							}

							// 攻撃の発生
							bool followAtkFlag = calcAction(skill, skillLv, actionData, actionIndex + 1, own, oneShotTarget, defDmg, ref timespan, speed, ref request);

							if(followAtkFlag) {
								if(ene.isEnemy == oneShotTarget.isEnemy) {
									party.resultData.CheckBattleMission(party.GetSubCharaFromBattleID(oneShotTarget.battle_index), skill, eMIT_Scene.BATTLE);
									oneShotTarget.receiveSkillId = skill.id;
								}
							}
						}
					}
				}
			}
		}
		// This second pass takes the actions whose timing is 1. GetTargetList returns an empty
		// list for any action whose timing does not match.
		for(int actionIndex = 0; actionIndex < 2; actionIndex++) {
			entityTriggerSkillAction skillAction = skill.GetSkillAction(actionIndex);
			if(skillAction.content == eSKILL_CONTENT.none) {
				continue;
			}
			List<workObject> targetList = GetTargetList(skill, skillLv, skillAction, own, ene, teams, enemys, 1);
			DoTriggerAction(skill, skillLv, own, ene, targetList, actionIndex, 1.0f, ref timespan, speed, ref request);
		}

		for(int i = 0; i < state.Length; i++) {
			if(state[i] != null) {
				if(!state[i].isHit) {
					state[i].combo.ClearCombo();
				}
			}
		}
	}

	/// <summary>
	/// Sends one skill action to the handler for its skill kind. The normal-attack damage rate is
	/// kept only for a default skill; any other physical skill is reset to 1.0. A skill kind with
	/// no case here returns true, so the caller still counts it as a hit.
	/// </summary>
	public bool calcAction(entityTriggerSkill skill, int skillLv, entityTriggerSkillAction skillAction, int actionNo, workObject own, workObject target, float normalDmgRate, ref TimeSpan timespan, float speed, ref paramRequestBattle request) {
		bool battleFlag = true;
		switch(skillAction.skillKind) {
			case eSKILL_KIND.physics:
				if(!skill.IsDefaultSkill()) {
					normalDmgRate = 1.0f;
				}
				battleFlag = calcSkillAttack(skill, skillLv, actionNo, own, target, normalDmgRate, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.magic:
				battleFlag = calcMagicAttack(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.breath:
				battleFlag = calcBreathAttack(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.heal:
				battleFlag = calcMagicHeal(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.support:
				battleFlag = calcMagicSupport(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.healItem:
				battleFlag = calcHealItemUse(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.supportItem:
				battleFlag = calcSupportItemUse(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.etcSkill1:
				battleFlag = calcEtcSkill1(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
			case eSKILL_KIND.fixDamage:
				battleFlag = calcFixDamageSkill(skill, skillLv, actionNo, own, target, ref timespan, speed, ref request);
				break;
		}
		return battleFlag;
	}

	/// <summary>
	/// Builds targets only when the action's timing equals the given timing; otherwise the list
	/// comes back empty. A default attack by a unit with the All attack kind always targets every
	/// enemy slot, whatever the action's range. The whole-side ranges can add null or dead slots,
	/// and callers must skip those.
	/// </summary>
	public List<workObject> GetTargetList(entityTriggerSkill skill, int skillLv, entityTriggerSkillAction skillAction, workObject own, workObject ene, workObject[] teams, workObject[] enemys, int timing) {
		List<workObject> returnList = new List<workObject>();

		if(skillAction.timing == timing) {
			if(skill.IsDefaultSkill() && own.defAtkKind == eDefaultAttackKind.All) {
				returnList.AddRange(enemys);
			} else {
				switch(skillAction.range) {
					case eSKILL_RANGE.all:
						returnList.AddRange(teams);
						returnList.AddRange(enemys);
						break;
					case eSKILL_RANGE.allEnemy:
						returnList.AddRange(enemys);
						break;
					case eSKILL_RANGE.allFriend:
						returnList.AddRange(teams);
						break;
					case eSKILL_RANGE.enemy:
						returnList.Add(ene);
						break;
					case eSKILL_RANGE.friend:
						// The friend range adds ene as it is. The caller chooses which unit that
						// is.
						returnList.Add(ene);
						break;
					case eSKILL_RANGE.myself:
						returnList.Add(own);
						break;
					case eSKILL_RANGE.randEnemy:
						// A random range makes up to 20 tries and keeps the first slot that can be
						// targeted. If every try fails, the list stays empty.
						for(int count = 20; 0 < count; count--) {
							int indexRand = Rand(0, enemys.Length - 1);
							if(CanTarget(enemys[indexRand])) {
								returnList.Add(enemys[indexRand]);
								break;
							}
						}
						break;
					case eSKILL_RANGE.randFriend:
						for(int count = 20; 0 < count; count--) {
							int indexRand = Rand(0, teams.Length - 1);
							if(CanTarget(teams[indexRand])) {
								returnList.Add(teams[indexRand]);
								break;
							}
						}
						break;
					case eSKILL_RANGE.randAll:
						for(int count = 20; 0 < count; count--) {
							int indexRandSide = Rand(0, 1);
							if(indexRandSide == 0) {
								int indexRand = Rand(0, teams.Length - 1);
								if(CanTarget(teams[indexRand])) {
									returnList.Add(teams[indexRand]);
									break;
								}
							} else {
								// The index here is drawn from the friend array's length but used
								// on the enemy array, so the two arrays must be the same size.
								int indexRand = Rand(0, teams.Length - 1);
								if(CanTarget(enemys[indexRand])) {
									returnList.Add(enemys[indexRand]);
									break;
								}
							}
						}
						break;
				}
			}
		}
		return returnList;
	}

	public BattleLogReference battleLogRef = new BattleLogReference();
	private BattleLogReference GetLogBattle() {
		return battleLogRef;
	}

	#region private

	/// <summary>
	/// Looks through the living members of the target's side for one with ALL_COVER, or else COVER.
	/// The target's HP ratio must be at or below that status's rate, and the member's coverTarget
	/// must include the target. The scan does not stop at a match, so the last member that
	/// qualifies becomes the cover. Each check uses the HP of the unit chosen so far. It returns
	/// the target itself when no one covers.
	/// </summary>
	private bool GetCoverChara(workObject own, out workObject coverChara) {
		bool find = false;
		workObject[] param = null;
		coverChara = own;
		if(!own.isEnemy) {
			// 味方処理
			param = friendWork;
		} else {
			// 敵処理
			param = enemyWork;
		}

		for(int i = 0; i < param.Length; i++) {
			if(param[i] != null) {
				if(param[i].IsDead() == false) {
					StatusAddition statusAddition;
					statusAddition = param[i].statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.ALL_COVER);
					if(statusAddition == null) {
						statusAddition = param[i].statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.COVER);
					}
					if(statusAddition != null) {
						// The HP ratio is a float division. MAXHP must be non-zero, or the ratio
						// comes out as NaN or infinity.
						if((float)coverChara.GetParam(eWORK_PARAM.HP) / (float)coverChara.GetParam(eWORK_PARAM.MAXHP) <= statusAddition.GetValueRate()) {
							// 体力の条件を満たしている
							if(param[i].coverTarget[(int)coverChara.battle_index]) {
								// 現状同一対象をかばうのはなしにしておく・順番に依る
								if(param[i] != coverChara) {
									param[i].coveredIndex = (int)coverChara.battle_index;
									// かばう実行 引数のworkを参照渡しで書き換え
									coverChara = param[i];
									find = true;
								}
							}
						}
					}
				}
			}
		}

		return find;
	}

	/// <summary>
	/// かばうとは逆の敵の攻撃対象を設定する
	/// </summary>
	/// <param name="own">引き受ける側</param>
	/// <param name="targetChara"></param>
	/// <returns>かばう成功なら引き受ける側に対象を返す</returns>
	private bool GetParryChara(workObject own, out workObject targetChara) {
		bool find = false;
		targetChara = own;

		// ステータスデータのR（ランダム率）を参照する
		StatusAddition status = own.statusMng.GetActionStatusChange(eSTATUS_CHANGE_KIND.PARRY);
		if(status != null) {
			if(status.GetValueRate() > RandF(0, 1.0f)) {

				workObject[] param = null;
				if(!own.isEnemy) {
					// 味方処理
					param = friendWork;
				} else {
					// 敵処理
					param = enemyWork;
				}

				int aliveCount = 0;
				for(int i=0;i< param.Length;i++) {
					if(param[i] != null && param[i] != own && !param[i].IsDead()) {
						aliveCount++;
					}
				}

				// With aliveCount 0, this becomes Rand(0, -1), and no slot matches, so the call
				// returns false and targetChara stays as own. Example: with 3 allies and rand = 1,
				// the count passes the first ally and picks the second.
				int rand = Rand(0, aliveCount-1);
				for(int i = 0; i < param.Length; i++) {
					if(param[i] != null && param[i] != own && !param[i].IsDead()) {
						rand--;
						if(rand < 0) {
							targetChara = param[i];
							return true;
						}
					}
				}
			}
		}
		return find;
	}

	#endregion
}
#endregion
