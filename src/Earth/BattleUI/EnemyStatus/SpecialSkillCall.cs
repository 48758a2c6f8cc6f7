/*
 * Drives one enemy's special-skill cycle through its skill gauge. An interval coroutine waits
 * until canSkillCast is true and counts intervalSeconds down at the enemy cast-speed rate. It then
 * asks the battle manager for the next skill and arms the gauge. When the gauge reports a full
 * charge, a request coroutine plays the ready effect and has the enemy use the skill. It waits for
 * that to finish, then restarts the interval. In multiplayer only the host chooses skills and
 * sends each choice to peers, which apply it through the public useNextSkill overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Earth.Battle;
using UnityEngine;

namespace Earth.BattleUI.EnemyStatus {
	/// <summary>
	/// 必殺技呼び出し制御
	/// </summary>
	public class SpecialSkillCall : IDisposable {

		/// <summary>
		/// Seconds waited before the ready effect and then before the skill request, 1.2 seconds in
		/// total.
		/// </summary>
		private const float UseSkillBeforeWait = 0.4f;
		private const float UseSkillReadyWait = 0.8f;

		Enemy target;
		euiBattleEnemySkillGauge skillGaugeUI;
		List<SpecialSkill> useSkillList;
		SpecialSkill currentUseSkill;
		/// <summary>
		/// Passed to the battle manager as the current position in the skill list, then set to the
		/// index of the skill it returns.
		/// </summary>
		int useSkillIndex;
		/// <summary>
		/// Filled in by the battle manager when a skill is chosen, and passed on when that skill is
		/// requested.
		/// </summary>
		eBATTLE_INDEX spSkillTarget;
		MonoBehaviour coroutineRunner;
		bool m_canSkillCast;
		/// <summary>
		/// True while the enemy is in the wait between skills; while it is set, charging stays off.
		/// </summary>
		bool isUpdateInterval;
		/// <summary>
		/// Keeps DoUpdateInterval looping; StartUpdateInterval sets it while the coroutine is
		/// running, so another pass follows.
		/// </summary>
		bool runningUpdateInterval;
		/// <summary>
		/// Handles of the running coroutines, null when idle; a non-null m_DoRequestUseSkill also
		/// blocks a second skill request.
		/// </summary>
		IEnumerator doUpdateInterval_;
		IEnumerator m_DoRequestUseSkill;

		private SpecialSkillCall() {
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SpecialSkillCall(Enemy target, List<SpecialSkill> useSkillList, euiBattleEnemySkillGauge skillGaugeUI, MonoBehaviour coroutineRunner) {
			this.target = target;
			this.skillGaugeUI = skillGaugeUI;
			// The gauge is bound to OnSkillGaugeCallback and hidden, and the interval starts at
			// once from the first-interval time, on every peer.
			skillGaugeUI.Init(OnSkillGaugeCallback);
			skillGaugeUI.DispOff();
			useSkillIndex = 0;
			spSkillTarget = eBATTLE_INDEX.NONE;
			this.useSkillList = useSkillList;
			this.coroutineRunner = coroutineRunner;
			m_canSkillCast = false;
			intervalSeconds = GAMEDEFINE.TIME_SPSKILL_FIRST_INTERVAL;
			isUpdateInterval = true;
			StartUpdateInterval();
		}

		/// <summary>
		/// インターバル時間
		/// </summary>
		public float intervalSeconds { get; private set; }

		/// <summary>
		/// 必殺技チャージOK
		/// </summary>
		public bool canSkillCast {
			get {
				return m_canSkillCast;
			}
			set {
				// Only a real change resets the charge; charging is then allowed only when casting
				// is allowed and no interval is pending.
				if (m_canSkillCast != value) {
					m_canSkillCast = value;
					skillGaugeUI.charged = false;
					skillGaugeUI.canCharge = value && !isUpdateInterval;
				}
			}
		}

		/// <summary>
		/// 次へ移行するためのインターバルの開始を生成する
		/// </summary>
		public void ExternalStartUpdateInterval() {
			if (isUpdateInterval) {
				StartUpdateInterval();
			}
		}

		/// <summary>
		/// 次へ移行するためのインターバルの開始を生成する
		/// </summary>
		private void StartUpdateInterval() {
			// If the coroutine already exists, setting the flag makes its loop run another pass
			// instead of starting a second coroutine.
			if (doUpdateInterval_ == null) {
				runningUpdateInterval = true;
				doUpdateInterval_ = DoUpdateInterval();
				coroutineRunner.StartCoroutine(doUpdateInterval_);
			} else {
				runningUpdateInterval = true;
			}
		}

		/// <summary>
		/// インターバルの中止
		/// </summary>
		public void CancelUpdateInterval() {
			if (doUpdateInterval_ == null) {
				return;
			}
			// Clearing the handle lets the next StartUpdateInterval start a fresh coroutine.
			coroutineRunner.StopCoroutine(doUpdateInterval_);
			doUpdateInterval_ = null;
		}

		/// <summary>
		/// コルーチンで呼ぶ移行のためのインターバル
		/// </summary>
		private IEnumerator DoUpdateInterval() {
			// Each pass hides the gauge and clears its skill, waits until casting is allowed, then
			// counts the interval down. For example, at a rate of 1.5 a 3-second interval takes 2
			// seconds of battle time. A pass ends with both flags cleared, so the loop stops
			// unless useNextSkill finds no skill and calls StartUpdateInterval.
			while (runningUpdateInterval) {
				skillGaugeUI.Disp();
				skillGaugeUI.DispOff();
				skillGaugeUI.skillId = null;
				while (!m_canSkillCast) {
					yield return 0;
				}
				// A zero or negative interval still costs one frame.
				if (0f < intervalSeconds) {
					while (0f < intervalSeconds) {
						intervalSeconds -= Battle.Time.deltaTime * Window.MasterSkillCastSpeedRate.GetEnemy(1);
						yield return 0;
					}
				} else {
					yield return 0;
				}
				isUpdateInterval = false;
				runningUpdateInterval = false;
				// On the host, the choice is sent to peers only when useNextSkill found a skill;
				// other peers choose nothing here.
				if (!SubPartyMng.instance.connect.IsMulti()) {
					useNextSkill(skillGaugeUI);
				} else if (SubPartyMng.instance.connect.IsParent() && useNextSkill(skillGaugeUI)) {
					SubPartyMng.instance.connect.MultiSendOrbEnemy((int)target.battleIndex, skillGaugeUI.skillId, skillGaugeUI.recastTime);
				}
			}
			doUpdateInterval_ = null;
		}

		/// <summary>
		/// OrbGauge上での必殺技ゲージの状態遷移を受け取るCallback
		/// </summary>
		private void OnSkillGaugeCallback(euiBattleEnemySkillGauge skillGauge, euiBattleEnemySkillGauge.eEventType eventType) {
			// Only the OnChargedSkill event is handled; in multiplayer only the host requests the skill,
			// but charging is turned off on every peer.
			if (eventType == euiBattleEnemySkillGauge.eEventType.OnChargedSkill) {
				if (!SubPartyMng.instance.connect.IsMulti()) {
					StartRequestUseSkill(skillGauge);
				} else if (SubPartyMng.instance.connect.IsParent()) {
					StartRequestUseSkill(skillGauge);
				}
				skillGauge.canCharge = false;
			}
		}

		/// <summary>
		/// 必殺技の発動リクエスト
		/// </summary>
		/// <param name="skillGauge"></param>
		private void StartRequestUseSkill(euiBattleEnemySkillGauge skillGauge) {
			// Ignored while a request is running; when no skill has been chosen, the interval
			// restarts instead.
			if (m_DoRequestUseSkill == null && skillGauge != null) {
				if (currentUseSkill != null) {
					// The Request copies the skill and AI ids now, so a later change to
					// currentUseSkill does not alter this request.
					m_DoRequestUseSkill = DoRequestUseSkill(new Request(skillGauge, currentUseSkill.skillId, currentUseSkill.spSkillAi));
					coroutineRunner.StartCoroutine(m_DoRequestUseSkill);
				} else {
					StartUpdateInterval();
				}
			}
		}

		/// <summary>
		/// 必殺技の発動リクエスト中止
		/// </summary>
		public void CancelRequestUseSkill() {
			if (m_DoRequestUseSkill != null) {
				coroutineRunner.StopCoroutine(m_DoRequestUseSkill);
				m_DoRequestUseSkill = null;
			}
		}

		/// <summary>
		/// 必殺技の発動リクエスト
		/// </summary>
		private IEnumerator DoRequestUseSkill(Request request) {
			var skillGauge = request.skillGauge;
			yield return new WaitForSeconds(UseSkillBeforeWait);
			skillGauge.PlayReadyEffect(true);
			yield return new WaitForSeconds(UseSkillReadyWait);
			bool isEnd = false;
			// The loop below waits for the enemy's completion callback before the next interval
			// begins.
			target.RequestUseSkill(request.skillId, request.skillAiId, spSkillTarget, () => {
				isEnd = true;
			});
			while (!isEnd) {
				yield return null;
			}
			// The interval set by useNextSkill starts only after the skill has finished. The
			// handle is cleared last, so new requests are refused until then.
			isUpdateInterval = 0f < intervalSeconds ? true : false;
			StartUpdateInterval();
			m_DoRequestUseSkill = null;
		}

		/// <summary>
		/// 次の必殺技情報を使用する
		/// </summary>
		/// <returns>true:成功 false:失敗</returns>
		private bool useNextSkill(euiBattleEnemySkillGauge skillGauge) {
			return useNextSkill(skillGauge, false);
		}

		/// <summary>
		/// 次の必殺技情報を使用する
		/// </summary>
		/// <returns>true:成功 false:失敗</returns>
		private bool useNextSkill(euiBattleEnemySkillGauge skillGauge, bool isForceChange) {
			if (Input.GetKey(KeyCode.L)) {
				Debug.Log("useNextSkill");
			}
			skillGauge.charged = false;
			// The forced path only restarts an interval that is still pending; a new skill is
			// chosen only when no wait remains.
			if (isForceChange) {
				isUpdateInterval = 0f < intervalSeconds ? true : false;
				if (isUpdateInterval) {
					StartUpdateInterval();
					return true;
				}
			}
			spSkillTarget = eBATTLE_INDEX.NONE;
			float addInterval = 0f;
			float addRecast = 0f;
			int skillIndex = useSkillIndex;
			// The battle manager returns the skill and, through the ref arguments, the extra
			// interval, the extra recast and the target.
			currentUseSkill = svBattleMng.instance.doAISpecialSkill(target.battleIndex, skillIndex, ref addInterval, ref addRecast, ref spSkillTarget);
			if (currentUseSkill == null) {
				// With no skill, only the extra interval applies, charging is disabled and the
				// interval restarts. Returning false keeps the host from sending anything.
				intervalSeconds = addInterval;
				isUpdateInterval = 0f < intervalSeconds ? true : false;
				StartUpdateInterval();
				skillGauge.skillId = null;
				skillGauge.recastTime = addRecast;
				skillGauge.charged = false;
				skillGauge.ResetCharge();
				skillGauge.canCharge = false;
				return false;
			}
			useSkillIndex = GetCurrentUseSkillListIndex();
			// For example, intervalTime 5 with addInterval 1 sets a 6-second wait after this
			// skill, and recastTime 3 with addRecast 0.5 gives a recast of 3.5.
			intervalSeconds = currentUseSkill.intervalTime + addInterval;
			skillGauge.skillId = currentUseSkill.skillId;
			skillGauge.recastTime = currentUseSkill.recastTime + addRecast;
			skillGauge.charged = false;
			skillGauge.ResetCharge();
			skillGauge.canCharge = canSkillCast;
			skillGauge.Disp();
			return true;
		}

		/// <summary>
		/// 次の必殺技の同期を受け取る(クライアント用)
		/// <param name="skillId">必殺技ID</param>
		/// <param name="recast">リキャスト</param>
		/// </summary>
		public void useNextSkill(string skillId, float recast) {
			// Peers skip the interval phase and arm the gauge with the host's choice; whether it
			// charges follows canSkillCast.
			isUpdateInterval = false;
			skillGaugeUI.skillId = skillId;
			skillGaugeUI.recastTime = recast;
			skillGaugeUI.charged = false;
			skillGaugeUI.ResetCharge();
			skillGaugeUI.canCharge = isUpdateInterval ? false : canSkillCast;
			skillGaugeUI.Disp();
		}

		/// <summary>
		/// 次の必殺技を強制的に発動状態へと移行させる
		/// </summary>
		public void ForceChangeNextSkill() {
			// Both coroutines are stopped first, so neither can change the gauge while the next
			// skill is being forced.
			CancelUpdateInterval();
			CancelRequestUseSkill();
			useNextSkill(skillGaugeUI, true);
		}

		/// <summary>
		/// 継続コンテキストを適用する
		/// </summary>
		/// <param name="continueData"></param>
		public void ApplyContinueData(ref Battle.EnemyContinueData continueData) {
			CancelUpdateInterval();
			// The stored index must be within useSkillList, or the List indexer throws.
			currentUseSkill = useSkillList[continueData.currentUseSkillIndex];
			useSkillIndex = GetCurrentUseSkillListIndex();
			intervalSeconds = currentUseSkill.intervalTime;
			skillGaugeUI.skillId = currentUseSkill.skillId;
			skillGaugeUI.recastTime = currentUseSkill.recastTime;
			skillGaugeUI.charged = false;
			skillGaugeUI.ResetCharge();
			// This restored remaining wait replaces the skill's own intervalTime set above.
			intervalSeconds = continueData.skillCastWaitRestTime;
			isUpdateInterval = 0f < intervalSeconds ? true : false;
			skillGaugeUI.chargedTime = continueData.skillGaugeChargedTime;
			// A positive restored charge time overrides a pending wait. With rest 2 and charged 0,
			// the gauge is hidden and the interval restarts. With rest 2 and charged 0.5, the
			// gauge stays shown and keeps charging.
			isUpdateInterval = 0f < skillGaugeUI.chargedTime ? false : isUpdateInterval;
			skillGaugeUI.canCharge = isUpdateInterval ? false : canSkillCast;
			if (isUpdateInterval) {
				skillGaugeUI.DispOff();
				StartUpdateInterval();
			} else {
				skillGaugeUI.Disp();
			}
		}

		/// <summary>
		/// 必殺技インデックスを取得
		/// </summary>
		public int GetCurrentUseSkillListIndex() {
			// Compares entries with ==, and returns 0 when currentUseSkill is null or not found,
			// so 0 also stands for no match.
			for (int i = 0; i < useSkillList.Count; i++) {
				if (useSkillList[i] == currentUseSkill) {
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// 現在使用している必殺技のIDを返す(IDが存在しない場合NULL)
		/// </summary>
		public string GetCurrentUseSkillId() {
			if (skillGaugeUI.skillId != null) {
				return skillGaugeUI.skillId;
			}
			return null;
		}
		
		public void Dispose() {
			CancelUpdateInterval();
			CancelRequestUseSkill();
			if (skillGaugeUI != null) {
				// Clearing the gauge callback stops further charge events from reaching this
				// object.
				skillGaugeUI.onSkillGauge = null;
				skillGaugeUI = null;
			}
		}

	}

	/// <summary>
	/// Carries the gauge and ids of one skill request through DoRequestUseSkill.
	/// </summary>
	struct Request {
		public string skillId;
		public string skillAiId;
		public euiBattleEnemySkillGauge skillGauge;

		public Request(euiBattleEnemySkillGauge skillGauge, string skillId, string aiId) {
			this.skillGauge = skillGauge;
			this.skillId = skillId;
			skillAiId = aiId;
		}
	}
}
