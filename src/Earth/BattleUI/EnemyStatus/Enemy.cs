/*
 * Keeps one enemy's battle status display in step with its character, the SubChara, and that
 * character's work object. It rents a root view widget from the scene. It then takes an HP gauge,
 * status icons, a skill gauge and a name label from pools ("holders"), handing each holder a
 * layout callback. Each callback places its part in one of two ways: multi-gauge enemies are
 * anchored to the scene panel, and normal enemies follow the character through
 * EnemyStatusViewPositionUpdater components. HP is held locally and redrawn from the work object
 * or from deltas. Death starts a timed coroutine that closes the parts and hands this object to
 * scene.KillEnemy, and Dispose returns every pooled part. EnemyStatusUIInfoBuilder builds the
 * per-index "subChara" dictionaries that the constructor reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.UIUtil;
using Earth.Battle;


namespace Earth.BattleUI.EnemyStatus
{
    // 敵ステータスUIの状態
    public class Enemy : IDisposable
    {
        /// <summary>
        /// Picks which parts ShowUI switches on. Only HpGauge has an effect there; StatusIcon and
        /// SkillGauge are accepted and passed over.
        /// </summary>
        public enum UIVisibility
        {
            HpGauge,
            StatusIcon,
            SkillGauge,
        }

        /// <summary>
        /// Applied on top of scene.windowScale to a normal enemy's HP gauge only. For example, a
        /// window scale of 1 gives a gauge scale of 0.7.
        /// </summary>
        const float StatusUIScale = 0.7f;
        const int StatusIconSize = 32;
        const int StatusIconDepth = 50;
        /// <summary>
        /// Normal-enemy icons sit one icon height below their anchor, so this is -32.
        /// </summary>
        const float StatusIconY = -(StatusIconSize);

        // ボス敵の見出し背景UI
        const float BossSubjectUIWidth = 64f;

        // ボス敵3体時の見出し背景UI位置調整
        const float Boss3SubjectUIOffsetY = 20f;
        /// <summary>
        /// Used only for normal enemies, after scaling by scene.windowScale.y.
        /// </summary>
        const float SkillGaugeOffsetY = 16;
        /// <summary>
        /// Height of a normal enemy's name above the HP bar anchor, scaled by windowScale.y.
        /// Another 19 is added when the enemy has a special skill, so a scale of 1 gives 98, or 117
        /// with a skill.
        /// </summary>
        const float DispNameOffsetY = 98;
        /// <summary>
        /// Used only for multi-gauge enemies, scaled by uiUtil.screenScale and added to
        /// uiUtil.screenTop.
        /// </summary>
        const float DispNameBossOffsetY = 44;

        const int DeadType_None = -1;
        const int DeadType_Damage = 0;
        const int DeadType_Instant = 1;

        /// <summary>
        /// Set once from subChara.index. It is the key for continue data and for choosing a boss
        /// slot in the anchor layouts.
        /// </summary>
        public global::eBATTLE_INDEX battleIndex { get; private set; }

        /// <summary>
        /// Lends the root widget, runs the death coroutine, takes skill orders and receives
        /// KillEnemy.
        /// </summary>
        euiBattleEnemyStatus scene;
		SubChara subChara;
        /// <summary>
        /// The character's offsetHpBar transform, which the normal-enemy position updaters follow.
        /// </summary>
        Transform statusTrans;
        HpGaugeHolder hpGaugeHolder;
        IconStatusHolder iconStatusHolder;
        SkillGaugeHolder skillGaugeHolder;
        DispNameHolder dispNameHolder;
        /// <summary>
        /// The four ref* parts are pooled objects. Each one that is non-null is handed back to its
        /// holder in Dispose.
        /// </summary>
        EnemyHpGauge refHpGauge;
        euiIconStatus refIconStatus;
        euiBattleEnemySkillGauge refSkillGauge;
        euiBattleEnemyDispName refDispName;
		/// <summary>
		/// For multi-gauge enemies hpBarUpdater is left null and dispNameUpdater is kept disabled,
		/// because anchors place those parts instead.
		/// </summary>
		EnemyStatusViewPositionUpdater hpBarUpdater;
		EnemyStatusViewPositionUpdater skillGaugeUpdater;
		EnemyStatusViewPositionUpdater dispNameUpdater;
        /// <summary>
        /// Created only in setupSkillGaugeLayout, so it is null for enemies that never receive a
        /// skill gauge.
        /// </summary>
        SpecialSkillCall skillCaller;

        /// <summary>
        /// Holds a value only when the continue data has an entry for battleIndex.
        /// setupSkillGaugeLayout applies it to the new skill caller.
        /// </summary>
        Nullable<EnemyContinueData> continueData;

		// サーバから送られてきた情報を保持しておく
		int workCurrentHp = 0;
		/// <summary>
		/// AddHp changes these without reading the work object; SyncHpFromWork overwrites both.
		/// </summary>
		int workMaxHp = 0;


        // HPゲージが複数あるか
        bool isMultiGauge;

        // 死亡時に指定時間経過後にゲージOutアニメを再生する際のタイマー
        float dispOffMoreWaitSec;

        // 死亡キャラクターの削除を遅らせるコルーチン
        System.Collections.IEnumerator m_DeadWaitCoroutinue;

        /// <summary>
        /// Rebuilt by SetViewParent every time a part is parented, then passed to the position
        /// updaters.
        /// </summary>
        Bounds childBounds;
        /// <summary>
        /// Set in setupGaugeAnchor to euiBattleWindow.WindowRight minus a horizontal offset.
        /// setupDispNameLayout uses it as the base X of a boss name.
        /// </summary>
        float dispNamePosY;
        /// <summary>
        /// Borrowed from the scene in the constructor and returned in Dispose. SetViewParent puts
        /// every part under it, and ShowUI and HideUI switch its alpha.
        /// </summary>
        EarthUIWidget rootWidget;

        #region
        /// <summary>
        /// data must hold a non-null SubChara under "subChara", and holderInfo must contain all
        /// five keys, because the Dictionary indexer throws KeyNotFoundException when a key is
        /// missing.
        /// </summary>
        public Enemy(Dictionary<string, object> data, Dictionary<string, object> holderInfo,
                     euiBattleEnemyStatus scene)
        {
            // EnemyStatusUIInfoBuilder.AddEnemyData() で値がセットされてきます
            subChara = data["subChara"] as SubChara;
            statusTrans = subChara.offsetHpBar;
            this.battleIndex = subChara.index;

			// ワークから現在のＨＰなどを取得する
			global::workObject workObj = subChara.GetWorkObject();
			// Without a work object, HP stays 0/0 until SyncHpFromWork finds one.
			if(workObj != null) {
				workCurrentHp = workObj.hp;
				workMaxHp = workObj.maxhp;
			}

            // A gaugeKind above zero marks a multi-gauge enemy. This flag selects the anchored
            // boss layout in every setup method.
            isMultiGauge = (subChara.gaugeKind > 0);
            this.scene = scene;

            // Must come before any part is requested, because SetViewParent does nothing while
            // rootWidget is null.
            RentalViewWidget();

            // EnemyStatusUIInfoBuilder.AddHolderList()で値がセットされてきます
            hpGaugeHolder = holderInfo["hpGaugeHolder"] as HpGaugeHolder;
            iconStatusHolder = holderInfo["iconStatusHolder"] as IconStatusHolder;
            skillGaugeHolder = holderInfo["skillGaugeHolder"] as SkillGaugeHolder;
            dispNameHolder = holderInfo["dispNameHolder"] as DispNameHolder;

            // setupHpGaugeLayout is handed to the holder as the layout callback, and it in turn
            // requests the icon status and name parts.
            refHpGauge = hpGaugeHolder.GetUnUsedGauge(setupHpGaugeLayout);

            // A missing value or one of another type reads as null, and then no continue data is
            // kept.
            EnemyUIContinueData enemiesContinueData = holderInfo["continueData"] as EnemyUIContinueData;
            EnemyContinueData tempContinueData;
            if (enemiesContinueData != null &&
                enemiesContinueData.enemies.TryGetValue(battleIndex, out tempContinueData))
            {
                // Stored before the skill gauge is requested, because setupSkillGaugeLayout reads
                // it when it creates the skill caller.
                continueData = tempContinueData;
            }

            // Only characters with a special skill ask for a skill gauge. Without one,
            // refSkillGauge and skillCaller stay null.
            if (subChara.hasSpecialSkill)
            {
                refSkillGauge = skillGaugeHolder.GetUnUsedSkillGauge(setupSkillGaugeLayout);
            }

           // checkBoss defaults to false, so normal and multi-gauge enemies both start at alpha 0
           // until ShowUI is called.
           HideUI();
        }
        #endregion

        /// <summary>
        /// True only when a character is bound and its index equals the one given.
        /// </summary>
        public bool CheckUpdate(eBATTLE_INDEX index)
        {
            if (subChara == null) {
                return false;
            }

            if (subChara.index != index)
                return false;

            return true;
        }


        //-------------------------------------------------------------------

        public void UpdateStatus(bool isGaugeAnim = true)
        {
            // Reads the recast rate and charge permission from the work object into the skill
            // gauge, then re-enables the position updaters that exist.
            if (subChara == null) {
                return;
            }

            workObject work = subChara.GetWorkObject();
            if (work != null &&  refSkillGauge != null)
            {
                // RECAST is read as a percentage: 100 gives a speed rate of 1.0, and 150 gives
                // 1.5.
                refSkillGauge.recastTimeSpeedRate = work.GetParam(eWORK_PARAM.RECAST) / 100f;
                var canCharge = work.CanChargeSkill();
                refSkillGauge.canCharge = canCharge;

                // When charging is not allowed, the gauge idles, its effect stops, and the caller
                // drops its interval and any pending request. Otherwise the idle animation ends
                // and the interval restarts.
                if (!canCharge)
                {
                    refSkillGauge.PlayIdleAnim(true);
                    refSkillGauge.EffectDeactivate();
                    skillCaller.CancelUpdateInterval();
                    skillCaller.CancelRequestUseSkill();
                }
                else
                {
                    refSkillGauge.PlayIdleAnim(false);
                    skillCaller.ExternalStartUpdateInterval();
                }
            }

			if(hpBarUpdater != null) {
				hpBarUpdater.enabled = true;
			}

			// Enabled only for enemies with a special skill, which are the only ones that create
			// this updater.
			if(skillGaugeUpdater != null && subChara.hasSpecialSkill) {
				skillGaugeUpdater.enabled = true;
			}

			if(dispNameUpdater != null) {
				dispNameUpdater.enabled = true;
			}

        }


        /// <summary>
        /// Copies hp and maxhp from the work object and redraws the gauge. With no work object, the
        /// stored values and the gauge stay as they were, but the updater is still enabled.
        /// </summary>
        public void SyncHpFromWork(bool isGaugeAnim = true)
        {
            var work = subChara.GetWorkObject();
			if(work != null) {
				workCurrentHp = work.hp;
				workMaxHp = work.maxhp;
				UpdateHpGauge(isGaugeAnim);
			}
				
			if(hpBarUpdater != null) {
				hpBarUpdater.enabled = true;
			}
        }


        /// <summary>
        /// Applies a local HP change and clamps it to [0, workMaxHp]. With max 500 and current 120:
        /// -200 gives -80, clamped to 0; +450 gives 570, clamped to 500. If workMaxHp is 0, the
        /// result is always 0.
        /// </summary>
        public void AddHp(int value)
        {
			workCurrentHp += value;
			workCurrentHp = Mathf.Clamp(workCurrentHp, 0, workMaxHp);
			UpdateHpGauge(true);

			if(hpBarUpdater != null) {
				hpBarUpdater.enabled = true;
			}
        }

		void UpdateHpGauge(bool isGaugeAnim) {
			// Multi-gauge enemies pass gaugeKind as the gauge count, so gaugeKind 3 gives 3. Other
			// enemies pass 1.
			var gaugeValue = isMultiGauge ? subChara.gaugeKind : 1;

			if(refHpGauge != null) {
				// Animated updates use SetValue. The layout path passes false and draws at once
				// with SetValueDirect.
				if(isGaugeAnim) {
					refHpGauge.SetValue(workCurrentHp, workMaxHp, gaugeValue);
				} else {
					refHpGauge.SetValueDirect(workCurrentHp, workMaxHp, gaugeValue);
				}
			}
		}

        // work,charaとこのＵＩが対応しているかチェック。
        public bool IsWork(workObject work)
        {
			// The comparison is by reference against the work object the character returns now.
			if(subChara == null) {
				return false;
			}
            return subChara.GetWorkObject() == work;
        }

        public bool IsDead()
        {
			if(subChara == null) {
				return false;
			}
            return subChara.IsDead();
        }

        public bool CompareData(Dictionary<string, object> data)
        {
            // Compares SubChara references. A missing "subChara" key throws from the indexer.
            SubChara destData = data["subChara"] as SubChara;
            return (subChara == destData);
        }

        // ステータス異常
        public void ChangeStatus(StatusAddition addState)
        {
            // Updates the icon first, then re-reads the skill gauge state from the work object
            // through UpdateStatus.
            if (refIconStatus != null)
            {
                refIconStatus.SetStatus(addState.id, addState.GetRank(), addState.GetRestTurn());
            }
            UpdateStatus();
        }

        public void RequestUseSkill(string skillId, System.Action onUseSkillCallback)
        {
			// Unbound or dead enemies place no order. Otherwise the order goes to the scene under
			// this enemy's index.
			if(subChara == null) {
				return;
			}

            if (subChara.IsDead())
            {
                return;
            }

            scene.AddSkillOrder(skillId, subChara.index, onUseSkillCallback);
        }

        public void RequestUseSkill(string skillId, string aiId, eBATTLE_INDEX target,
                                    System.Action onUseSkillCallback)
        {
			// Same guards as the shorter overload; the order also carries an AI id and a target
			// index.
			if(subChara == null) {
				return;
			}

            if (subChara.IsDead())
            {
                return;
            }

            scene.AddSkillOrder(skillId, aiId, subChara.index, target, onUseSkillCallback);
        }

        public void CanUseSkill(bool use)
        {
            // SetSkillGaugeCanCharge reads canSkillCast later, so setting it to false also stops
            // the gauge from filling there.
            if (skillCaller == null) return;
            skillCaller.canSkillCast = use;
        }

        public void ForceChangeNextSkill()
        {
            if (skillCaller == null) return;
            skillCaller.ForceChangeNextSkill();
        }

        public void OnJustUseSkill()
        {
            // Plays only the gauge's fire effect; the gauge value itself is not touched here.
            if (refSkillGauge != null)
            {
                refSkillGauge.PlayFireEffect(true);
            }
        }

        #region 死亡終了後のフローに関する処理

        // 死んでから消えるまでの時間を計測するため、処理開始
        void startDeadWait()
        {
            // The null check keeps repeated OnDead calls from starting a second coroutine. The
            // wait length is read from scene.EnemyDeadWaitGaugeDispOff at the first call.
            if (m_DeadWaitCoroutinue == null)
            {
                dispOffMoreWaitSec = scene.EnemyDeadWaitGaugeDispOff;
                m_DeadWaitCoroutinue = DeadWaitCoroutinue();
                scene.StartCoroutine(m_DeadWaitCoroutinue);
            }
        }

        // 死んでから消えるまでの時間を計測するための処理
        IEnumerator DeadWaitCoroutinue()
        {
            // Counts down by battle delta time and yields once per pass. A 1.0 s wait at 0.016 s
            // per frame takes 63 passes.
            while (dispOffMoreWaitSec > 0f)
            {
                dispOffMoreWaitSec = dispOffMoreWaitSec - Earth.Battle.Time.deltaTime;
                yield return 0;
            }
            // Cleared before the parts close, so a later Dispose does not try to stop this
            // coroutine.
            m_DeadWaitCoroutinue = null;

            if (refHpGauge != null)
            {
                refHpGauge.CloseAnimation();
            }

            // 死んだ時、アイコンステータス表示もきえる
            if (refIconStatus != null)
            {
                refIconStatus.ClearStatus();
                refIconStatus.DispOff();
            }
            // 表示オフにして見えなくする
            if (refSkillGauge != null)
            {
                // Clears charged and canCharge before hiding, so the gauge does not keep a filled
                // state while it is off.
                refSkillGauge.charged = false;
                refSkillGauge.canCharge = false;
                refSkillGauge.DispOff();
            }
            if (refDispName != null)
            {
                refDispName.DispOff();
            }
            // Runs only after every part has been closed or turned off.
            scene.KillEnemy(this, true);


        }

        /// <summary>
        /// Starts the delayed close first, then stops skill timing and position tracking at once
        /// and ends any gauge flash.
        /// </summary>
        public void OnDead()
        {
            startDeadWait();

            if (skillCaller != null)
            {
                skillCaller.CancelUpdateInterval();
                skillCaller.CancelRequestUseSkill();
                // Also withdraws an order this enemy may already have queued with the scene.
                scene.CancelUseSkill(subChara.index);
            }

            if(hpBarUpdater != null) {
                hpBarUpdater.enabled = false;
            }

            if(skillGaugeUpdater != null) {
                skillGaugeUpdater.enabled = false;
            }

            if(dispNameUpdater != null) {
                dispNameUpdater.enabled = false;
            }

            if (refHpGauge != null)
            {
                refHpGauge.StopGaugeFlash();
            }
        }

        #endregion

        #region
        public void OnRevive()
        {
            // Reopens the gauge and icons. UpdateStatus then re-enables the updaters that OnDead
            // disabled.
            if (refHpGauge != null)
            {
                refHpGauge.OpenAnimation();
            }

            // 死亡から復帰した時にステータスを表示する
            if (refIconStatus != null)
            {
                refIconStatus.Disp();
            }

            // 表示オフにしていたスキルゲージを表示する
            if (refSkillGauge != null)
            {
                refSkillGauge.Disp();
            }

            UpdateStatus();
        }
        #endregion


        #region IDisposable の実装

        public void Dispose()
        {
            // Returns the root widget first. The parts under it go back to their holders below.
            BackViewWidget();

            hpBarUpdater = null;
            skillGaugeUpdater = null;
            dispNameUpdater = null;

            if (skillCaller != null)
            {
                // The skill caller is disposed before the skill gauge it drives is released.
                skillCaller.Dispose();
                skillCaller = null;
            }

            if (refHpGauge != null)
            {
                hpGaugeHolder.Release(refHpGauge);
                refHpGauge = null;
            }

            if (refIconStatus != null)
            {
                iconStatusHolder.Release(refIconStatus);
                refIconStatus = null;
            }

            if (refSkillGauge != null)
            {
                skillGaugeHolder.Release(refSkillGauge);
                refSkillGauge = null;
            }

            if (refDispName != null)
            {
                dispNameHolder.Release(refDispName);
                refDispName = null;
            }

            if (m_DeadWaitCoroutinue != null)
            {
                // If Dispose runs while the death wait is still counting, the coroutine is
                // stopped, so KillEnemy is never reached from it.
                scene.StopCoroutine(m_DeadWaitCoroutinue);
                m_DeadWaitCoroutinue = null;
            }
        }

        #endregion

        #region 部品初期化、設定の実装

        // ゲージ配置
        void setupHpGaugeLayout(EnemyHpGauge gauge)
        {
            // Parenting resets local position and scale, so every scale set below is applied after
            // it.
            SetViewParent(gauge.trans);
			EnemyStatusUI.AdjustWidgetDepth(gauge.trans);

            // ボスの時はゲージ数指定（通常敵の場合は欠片を扱わないので1本とする）
            if (isMultiGauge)
            {
                gauge.Init(subChara.gaugeKind);
            }
            else
            {
                gauge.Init(1);
            }

            // ボスと通常敵の配置判定と処理をする
            if (isMultiGauge ==  true)
            {
				// HP BAR位置判定処理が不要なので無効化
				if(hpBarUpdater != null) {
					// Bosses are placed by anchors, so any updater already here is switched off
					// and dropped.
					hpBarUpdater.enabled = false;
					hpBarUpdater = null;
				}

				// HP BARの位置をアンカーに依存させるため、アンカーの初期化を行う
				// ボスUI（HPゲージ）の拡大率の定義
                var scale = scene.windowScale;
                // z is kept from windowScale. A screenScale of 1.5 gives 0.77 × 1.5 = 1.155 on x
                // and y.
                scale.x = 0.77f * uiUtil.screenScale;
                scale.y = 0.77f * uiUtil.screenScale;
                gauge.trans.localScale = scale;
				// setupGaugeAnchor reads gauge.trans.localScale.x, so the scale has to be set
				// first.
				setupGaugeAnchor(gauge);
            }
            else
            {
				// ボス以外のゲージはいままでの場所でOKなので、アンカー外しを行う
				ignoreGaugeAnchor(gauge);
                // 破棄する処理の前に位置情報を更新するクラスを作る
                hpBarUpdater = gauge.GetStatusViewPositionUpdater();
				// The updater follows statusTrans on scene.windowWidget with no offset, using the
				// childBounds that SetViewParent set above.
				hpBarUpdater.Initialize(scene.partyNum, statusTrans, gauge.trans, scene.windowWidget, Vector3.zero, childBounds);

                // ゲージの幅をサーバから送られてきた最大値にあわせて調整する
                gauge.ResetWidth();

                gauge.trans.localScale = scene.windowScale * StatusUIScale;
            }

            // Dead enemies skip the open animation; OnRevive plays it later.
            if (subChara.IsDead() == false)
            {
                gauge.OpenAnimation();
            }

			// Dispose時にPoolに戻すので、HP BARを保持しておく
            refHpGauge = gauge;

			// ＨＰ系の情報は、ワークからとってくることにした
			SyncHpFromWork(false);

            UpdateStatus(false);

			// ステータス異常の表示
			refIconStatus = iconStatusHolder.GetUnUsedIconStatus(setupIconStatusLayout);

            // 敵の名前表示
            refDispName = dispNameHolder.GetUnUsedDispName(setupDispNameLayout);
        }

        // ステータス異常の配置
        void setupIconStatusLayout(euiIconStatus iconStatus)
        {
            // Bosses keep 32; normal enemies switch to 45 below.
            int iconSize = StatusIconSize;

            EnemyStatusUI.AdjustWidgetDepth(iconStatus.trans);

            if (isMultiGauge)
            {
                SetViewParent(iconStatus.trans);
                iconStatus.trans.localPosition = Vector3.zero;

				setupIconStatusAnchor(iconStatus);

                iconStatus.trans.localScale = scene.windowScale;
            }
            else
            {
				ignoreIconStatusAnchor(iconStatus);

				// 戦闘ゲージに対してアタッチして表示する
				refHpGauge.Attach(iconStatus.trans);

                iconSize = 45;
                // Centres the icon row on the gauge. If IconMax were 5, x would be -45 × 5 / 2 =
                // -112.5, with y at -32.
                iconStatus.trans.localPosition = new Vector3(-iconSize * euiIconStatus.IconMax / 2f, StatusIconY);
                iconStatus.trans.localScale = Vector3.one;
            }

            // 属性異常の表示位置初期化
            iconStatus.iconSize = iconSize;
            iconStatus.iconDepth = StatusIconDepth;

            // 前の状態を引き継がない様にするために、初期化しておく
            iconStatus.ClearStatus();

            // 表示する
            iconStatus.Disp();
        }

        // スキル予約ゲージの配置
        void setupSkillGaugeLayout(euiBattleEnemySkillGauge skillGauge)
        {
            SetViewParent(skillGauge.trans);
			EnemyStatusUI.AdjustWidgetDepth(skillGauge.trans);

            var t = skillGauge.trans;

            // ボスアイコン分下げたりスケールしたり

            Vector3 offset = Vector3.zero;
            // Only normal enemies are raised. A windowScale.y of 1.2 gives 16 × 1.2 = 19.2; bosses
            // keep zero.
            if (!isMultiGauge)
            {
                // 通常敵のみ追加オフセット
                offset.y = SkillGaugeOffsetY * scene.windowScale.y;
            }

            t.localScale = scene.windowScale;

            // AddMissingComponent reuses an updater already on a pooled gauge object instead of
            // adding a second one.
            skillGaugeUpdater = skillGauge.gameObject.AddMissingComponent<EnemyStatusViewPositionUpdater>();
			skillGaugeUpdater.Initialize(scene.partyNum, statusTrans, t, scene.windowWidget, offset, childBounds);

            // 実際にはスキルを発動しないクラスを作る
            skillCaller = new SpecialSkillCall(this, subChara.specialSkillList, skillGauge, scene);

            // Applied after the caller exists. A copy of the stored struct is passed by ref.
            if (continueData.HasValue)
            {
                EnemyContinueData ccd = continueData.Value;
                skillCaller.ApplyContinueData(ref ccd);
            }
        }

        // 敵の名前表示の配置
        void setupDispNameLayout(euiBattleEnemyDispName dispName)
        {
            var t = dispName.trans;

            bool isBossEnemy = subChara.isBoss;
            dispName.Init();
            // Added before branching, then disabled for bosses and enabled for normal enemies.
            dispNameUpdater = t.gameObject.AddMissingComponent<EnemyStatusViewPositionUpdater>();

            SetViewParent(dispName.trans);
			EnemyStatusUI.AdjustWidgetDepth(dispName.trans);

            // ボスと通常の敵で処理を分岐する
            if (isMultiGauge)
            {
                dispNameUpdater.enabled = false;

                // 一応初期化
                dispName.property = new DispNameHolder.BossAttribute();

                // ボスの数でX座標調整する
                int multinum = scene.GetMultiGaugeCount();
                // This is the static euiBattleWindow.WindowScale, not scene.windowScale.
                float windowScale = global::euiBattleWindow.WindowScale;
                // Boss names hang from the top of the screen. With screenTop 360 and screenScale
                // 1, posY is 404.
                float posY = uiUtil.screenTop + (DispNameBossOffsetY * uiUtil.screenScale);
                float posX = 0;
                // ボス3の場合、Yを調整する

                if(multinum == 3 && battleIndex != eBATTLE_INDEX.BOSS_1) {
                    // Every boss except BOSS_1 in a three-boss layout is lowered. With
                    // windowScale.y 1, that is 20 units.
                    posY -= Boss3SubjectUIOffsetY * scene.windowScale.y;
                }

                // ここからアンカー調整処理（HPバーとズレないようにする）
                if (multinum >= 2)
                {
                    // With two or more bosses, the name is right-aligned at dispNamePosY minus 75
                    // × WindowScale; for example, 800 − 75 gives 725. With a single boss, posX
                    // stays 0.
                    dispName.SetNamePivot(UIWidget.Pivot.Right);

                    // 右端 - アンカー設計値 - HP名前バーの半幅
                    if(battleIndex == scene.GetFirstBoss()) {
                        posX = dispNamePosY - (75f * windowScale);
                    }
                    else if(battleIndex == eBATTLE_INDEX.BOSS_1 && multinum == 3) {
                        posX = dispNamePosY - (75f * windowScale);
                    }
                    else {
                        posX = dispNamePosY - (75f * windowScale);
                    }
                }
                dispName.Setup(new Vector3(posX, posY), new Vector3(windowScale, windowScale, 1f),
                               subChara.GetMonsterName(), isBossEnemy);
            }
            else
            {
                // Normal names are centred and follow the HP bar anchor through the updater.
                dispName.SetNamePivot(UIWidget.Pivot.Center);

                dispNameUpdater.enabled = true;
                dispName.Setup(subChara.GetMonsterName(), isBossEnemy);

                {
                    float diffY = DispNameOffsetY * scene.windowScale.y;
                    // スキルゲージ描画位置をずらす
                    if (subChara.hasSpecialSkill)
                    {
                        diffY += 19 * scene.windowScale.y;
                    }
                    // An empty Bounds is passed here, unlike the gauge updaters, which receive
                    // childBounds.
                    dispNameUpdater.Initialize(scene.partyNum, subChara.offsetHpBar, t, scene.windowWidget, new Vector3(0, diffY, 0), new Bounds());
                }
            }
        }

        // ボスGAUGEのアンカー位置調整を行う
        void setupGaugeAnchor(EnemyHpGauge gauge)
        {
            // 体数UI配置決め引投わ数配置決め
            int multinum = scene.GetMultiGaugeCount();

            // Read after setupHpGaugeLayout set the scale, then passed to ApplyRootWidth at the
            // end.
            var scaleX = gauge.trans.localScale.x;
            var pivotX = 0.0f;
            // With windowScale.x 1, baseX is 580 × 1 × 0.5 = 290.
            var baseX = 580f * scene.windowScale.x * 0.5f;
            float posX = 0;
            float posY = 0;
            var root = gauge.GetRootWidget();


            // ボス3体の特定ケースの場合Yを下げる
            if(multinum == 3 && battleIndex != eBATTLE_INDEX.BOSS_1) {
                posY += Boss3SubjectUIOffsetY * scene.windowScale.y;
            }


            // A lone boss and BOSS_1 of three use the same offset on both sides. With
            // windowScale.x 1, that is 75 for one boss or 150 for BOSS_1, and dispNamePosY becomes
            // WindowRight minus that offset.
            if(multinum == 1 ||(multinum == 3 && battleIndex == eBATTLE_INDEX.BOSS_1) ) {
                // 小さいボスBARの場合未印した計部の設定。予備はスケールに応じて可変にする
                posY += 32 * scene.windowScale.y; // Icon分をを上にずらす

                float offsetX;
                if(multinum == 1) {
                    // ボスが1体のとき
                    offsetX = 75 * scene.windowScale.x;
                }
                else {
                    offsetX = 150 * scene.windowScale.x;
                }

                setupUIAnchor(root, new AnchorOffset(offsetX, offsetX, posY, posY));


                dispNamePosY = euiBattleWindow.WindowRight - offsetX;
            }
            else {
                // For the scene's first boss, two bosses give posX = 290 + 30 = 320 and three give
                // 345, at windowScale.x 1.
                if(multinum >= 2 && battleIndex == scene.GetFirstBoss()) {
                    posY += 32 * scene.windowScale.y; // Icon分をを上にずらす

                    if(multinum == 2) {
                        pivotX =  30 * scene.windowScale.x;
                        posX = baseX + pivotX;
                    }
                    else {
                        pivotX = 10 * scene.windowScale.x;
                        // 右端座標 - 直前のUIの右端
                        posX = 345 * scene.windowScale.x;
                    }

                    // The first boss passes (pivotX, posX) and the others pass them swapped.
                    // dispNamePosY follows the same choice, using posX here and pivotX below.
                    setupUIAnchor(root, new AnchorOffset(pivotX, posX, posY, posY));
                    dispNamePosY = euiBattleWindow.WindowRight - posX;
                }
                else {
                    posY += 32 * scene.windowScale.y; // Icon分をを上にずらす

                    if(multinum == 2) {
                        pivotX = 30 * scene.windowScale.x;
                        posX = baseX + pivotX;
                    }
                    else {
                        pivotX = 10 * scene.windowScale.x;
                        posX = 345 * scene.windowScale.x;
                    }

                    setupUIAnchor(root, new AnchorOffset(posX, pivotX, posY, posY));
                    dispNamePosY = euiBattleWindow.WindowRight - pivotX;
                }
            }

            // Applied after anchoring, with the x scale read at the start.
            gauge.ApplyRootWidth(scaleX);
        }

        // ボスStatus Iconのアンカー位置調整を行う
        void setupIconStatusAnchor(euiIconStatus iconStatus)
        {
            // 体数UI配置決め引投わ数配置決め
            int multinum = scene.GetMultiGaugeCount();

            var pivotX = 0.0f;
            var baseX = 580f * scene.windowScale.x * 0.5f;
            // Adds a root widget to the icon object if it has none, pivoted bottom-left, and
            // anchors it.
            var root = iconStatus.gameObject.AddMissingComponent<EarthUIWidget>();
            float posY = 0;

            root.pivot = UIWidget.Pivot.BottomLeft;

            // ボス3体の特定ケースの場合Yを下げる
            if(multinum == 3 && battleIndex != eBATTLE_INDEX.BOSS_1) {
                posY += Boss3SubjectUIOffsetY * scene.windowScale.y;
            }


            // One boss at scale 1: offsetX 75 gives 85, and posY 10 gives offsets (85, 85, 15,
            // 10).
            if(multinum == 1 || (multinum == 3 && battleIndex == eBATTLE_INDEX.BOSS_1) ) {
                float offsetX;
                if(multinum == 1) {
                    // ボスが1体のとき
                    offsetX = 75 * scene.windowScale.x;
                }
                else {
                    offsetX = 150 * scene.windowScale.x;
                }

                float xxx = offsetX + (10 * scene.windowScale.x);
                posY += 10 * scene.windowScale.y;
                setupUIAnchor(root, new AnchorOffset(xxx, xxx, posY + 5, posY));
            }
            else {
                if(multinum >= 2 && battleIndex == scene.GetFirstBoss()) {
                    if(multinum == 2) {
                        pivotX =  30 * scene.windowScale.x;
                    }
                    else {
                        pivotX = 10 * scene.windowScale.x;

                    }
                    // First of two bosses at scale 1: 30 − 10 = 20, and adding 20 gives 40. Here
                    // Boss3SubjectUIOffsetY is scaled by windowScale.x.
                    float xxx = (-10 * scene.windowScale.x) + pivotX ;
                    float yyy = xxx + Boss3SubjectUIOffsetY * scene.windowScale.x;

                    posY += 10 * scene.windowScale.y;
                    setupUIAnchor(root, new AnchorOffset(yyy, yyy, posY + 5, posY));
                }
                else {
                    // Other bosses at scale 1: two bosses give 290 − 10 + 20 = 300, and three give
                    // 345 − 10 + 20 = 355.
                    if(multinum == 3) {
                        baseX = 345 * scene.windowScale.x;
                    }
                    float xxx = baseX + (-10 * scene.windowScale.x);
                    float yyy = xxx + Boss3SubjectUIOffsetY * scene.windowScale.x;

                    posY += 10 * scene.windowScale.y;
                    setupUIAnchor(root, new AnchorOffset(yyy, yyy, posY + 5, posY));
                }
            }
        }

        // ウィジェットにアンカー情報をセットする
        void setupUIAnchor(EarthUIWidget widget, AnchorOffset absoluteOffset)
        {
            // All boss anchors are measured against scene.panel's transform through
            // SetAnchorWideTop.
            var baseW = new AnchorTarget(scene.panel.transform);
            widget.SetAnchorWideTop(baseW, absoluteOffset);
        }

        // アンカーの位置調整を止める
        void ignoreGaugeAnchor(EnemyHpGauge gauge)
        {
            // A gauge without a root widget is left as it is.
            var root = gauge.GetRootWidget();
            if(root == null) {
                return;
            }
        
            ignoreUIAnchor(root);
        }

        // ステータスUIのアンカーを殺す
        void ignoreIconStatusAnchor(euiIconStatus iconStatus)
        {
            // GetComponent does not add a widget here, so icons that never received one are left
            // untouched.
            var root = iconStatus.GetComponent<EarthUIWidget>();
            if(root == null) {
                return;
            }
            ignoreUIAnchor(root);
        }

        void ignoreUIAnchor(EarthUIWidget widget)
        {
            widget.UnSetAnchor();
        }


        #endregion

        #region 途中終了時の情報格納とその適応
        public EnemyContinueData StoreContinueData()
        {
            // Starts from Identity. Without a skill gauge, that is returned unchanged; without a
            // caller, only the charged time is filled.
            EnemyContinueData ecd = EnemyContinueData.Identity();
            if (refSkillGauge == null) return ecd;
            ecd.skillGaugeChargedTime = refSkillGauge.chargedTime;

            if (skillCaller == null) return ecd;
            ecd.currentUseSkillIndex = skillCaller.GetCurrentUseSkillListIndex();
            ecd.skillCastWaitRestTime = skillCaller.intervalSeconds;

            return ecd;
        }
        public void ApplyContinueData()
        {
        }
        #endregion

        #region 続きからの再開データコールバック
        public float GetSkillGaugeChargedTime()
        {
            // Enemies without a skill gauge report 0.
            if (refSkillGauge == null) return 0f;
            return refSkillGauge.chargedTime;
        }

        public float GetSkillGaugeRecastTime()
        {
            if (refSkillGauge == null) return 0f;
            return refSkillGauge.recastTime;
        }

        /// <summary>
        /// Zero or negative intervals report 0, so only time still to wait is returned.
        /// </summary>
        public float GetSkillIntervalTime()
        {
            float time = 0;
            if (skillCaller != null && skillCaller.intervalSeconds > 0)
            {
                time += skillCaller.intervalSeconds;
            }
            return time;
        }

        public void SetSkillGaugeChargedTime(float time)
        {
            // Writes only the charged time; SetSkillGaugeRealTime below sets the displayed time
            // instead.
            if (refSkillGauge == null) return;
            refSkillGauge.chargedTime = time;
        }

        public void SetSkillGaugeRealTime(float time)
        {
            if (refSkillGauge == null) return;
            refSkillGauge.SetRealTimeDirect(time);
        }

        public void SetSkillGaugeCanCharge(bool enable)
        {
            // Needs both the gauge and the caller. The interval starts or stops with enable, and
            // the gauge fills only when casting is also allowed.
            if (refSkillGauge != null && skillCaller != null)
            {
                if (enable)
                {
                    skillCaller.ExternalStartUpdateInterval();
                }
                else
                {
                    skillCaller.CancelUpdateInterval();
                }

                bool fill = (skillCaller.canSkillCast && enable);
                refSkillGauge.canCharge = fill;
            }
        }
        #endregion

        #region 親子視聴時に情報を伝えるためのメソッド
        // スキル使用タイミングのコールバック
        // サーバからコールバック前提
        public void OnUseSkillJustTimeCall()
        {
            // Resets the gauge's displayed time to 0. In a multi connection that is not the
            // parent, the gauge is also hidden.
            if (refSkillGauge != null)
            {
                refSkillGauge.SetRealTimeDirect(0);
                // チャージゲージのコールバック
                if (global::SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()
                    && !global::SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
                {
                    refSkillGauge.DispOff();
                }
            }
        }

        // いま使おうとしてる技のスキル名の取得
        public string GetUseSkillId()
        {
            // Returns null for enemies without a special skill; otherwise it asks the caller for
            // its current skill id.
            if (subChara.hasSpecialSkill)
            {
                string skillId = skillCaller.GetCurrentUseSkillId();
                return skillId;
            }
            return null;

        }

        // サーバからスキルの使用命令が来た際にフリーズせずにスキルの発射をするメソッド
        public void MultiOrbSkillUse(string skillId, float recast)
        {
            // Hands the skill id and recast value straight to the skill caller.
            skillCaller.useNextSkill(skillId, recast);
        }

        // スキル使用可能時に戦闘ゲージを光らせる処理をOn Offする処理
        public void FlashGauge(bool start)
        {
            // Turns the HP gauge flash on or off; nothing happens without a gauge.
            if (refHpGauge != null)
            {
                if (start)
                {
                    refHpGauge.StartGaugeFlash();
                }
                else
                {
                    refHpGauge.StopGaugeFlash();
                }
            }
        }

        #endregion

        #region UI配置親指定

        void SetViewParent(Transform child)
        {
            // Without a root widget the part is not parented, and childBounds keeps its earlier
            // value.
            if (rootWidget == null) return;

            uiUtil.SetParent(child, rootWidget.transform);

            // 念のために初期化
            child.localPosition = Vector3.zero;
            child.localScale = Vector3.one;

            Vector3 center = Vector3.zero;
            Vector3 size = new Vector3(150.0f, 125.0f);
            // Three multi-gauge enemies make the bounds 150 × 165 instead of 150 × 125.
            if(scene.GetMultiGaugeCount() == 3) {
                size.y += 40.0f;
            }
            childBounds = new Bounds(center, size);
        }

        void RentalViewWidget()
        {
            rootWidget = scene.UseViewWidget();
        }
        void BackViewWidget() {
            scene.UnUseViewWidget(rootWidget);
        }



        #endregion

        #region シーン制御系
        // 戦闘ゲージをONする処理
        public void ShowUI(bool checkBoss, params UIVisibility[] param)
        {

            // With checkBoss false, every enemy shows. With true, only multi-gauge enemies do.
            if (!checkBoss || checkBoss == isMultiGauge)
            {
                if (rootWidget != null)
                {
                    rootWidget.alpha = 1f;
                }

                if (refSkillGauge != null)
                {
                    refSkillGauge.ShowEffect();
                }

                // Only HpGauge triggers a call; the root alpha and skill effect are handled once,
                // above the loop.
                for (int i = 0; i < param.Length; ++i)
                {
                    switch (param[i])
                    {
                        case UIVisibility.HpGauge:
                            if (refHpGauge != null)
                            {
                                refHpGauge.Show();
                            }
                            break;
                        case UIVisibility.StatusIcon:
                            // ステータスアイコンなのでスルー
                            break;
                        case UIVisibility.SkillGauge:
                            // スキルゲージなのでスルー
                            break;
                    }
                }
            }
        }

        // 戦闘ゲージをOFFする処理
        public void HideUI(bool checkBoss = false)
        {
            // Same boss filter as ShowUI, called with checkBoss false from the constructor.
            if (!checkBoss || checkBoss == isMultiGauge)
            {
                if (rootWidget != null)
                {
                    rootWidget.alpha = 0f;
                }

                if (refSkillGauge != null)
                {
                    refSkillGauge.HideEffect();
                }
            }
        }

        // ボス用HIDE
        public void HideBossUI()
        {
            // Behaves like HideUI(true): only multi-gauge enemies are hidden.
            if (isMultiGauge) { 
                if (rootWidget != null) {
                    rootWidget.alpha = 0f;
                }

                if (refSkillGauge != null) {
                    refSkillGauge.HideEffect();
                }
            }
        }


        // 名前表示をOFFにする
        public void HideDispName()
        {
            // Hides only the name; the gauges and icons stay visible.
            refDispName.DispOff();
        }

        public void UpdateOffset()
        {
            // Asks each existing updater to recompute its offset; bosses have no HP bar updater.
            if (hpBarUpdater != null) {
                hpBarUpdater.UpdateOffset();
            }

            if (skillGaugeUpdater != null) {
                skillGaugeUpdater.UpdateOffset();
            }

            if (dispNameUpdater != null) {
                dispNameUpdater.UpdateOffset();
            }
        }

        #endregion
    }

    /// <summary>
    /// HP・ゲージ表示UIの配置状態の情報を生成する
    /// </summary>
    public class EnemyStatusUIInfoBuilder
    {
        // Widgetを生成するための情報をまとめたのがdata。このDictionaryのvalue.
        Dictionary<eBATTLE_INDEX, Dictionary<string, object>> infos;

        public EnemyStatusUIInfoBuilder()
        {
            infos = new Dictionary<eBATTLE_INDEX, Dictionary<string, object>>();
        }

        // UIを生成するために必要な情報をまとめる（subCharaのデータ）
        public EnemyStatusUIInfoBuilder AddEnemyData(SubChara subChara)
        {
            // Null characters are skipped, and the builder is returned so calls can be chained.
            if (subChara == null) return this;

            var data = new Dictionary<string, object>()
            {
                { "subChara" , subChara },
            };

            // The indexer replaces any earlier entry for the same index, so the last call for an
            // index wins.
            infos[subChara.index] = data;

            return this;
        }

        // Widgetを生成するための情報をまとめた「data」を、info[キャラid]の形で返してくる
        public Dictionary<eBATTLE_INDEX, Dictionary<string, object>> GetInfo()
        {
            // Returns the builder's own dictionary, so later AddEnemyData calls show through it.
            return infos;
        }
   }
}
