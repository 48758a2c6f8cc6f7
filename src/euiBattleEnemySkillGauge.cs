/*
 * Drives an enemy's skill charge gauge. It is built from a skill button prefab, a cut-off texture
 * drawn over the part not yet charged, and three particle effects for charging, ready and firing.
 * After Load has finished loading, Init instantiates the prefab and effects and resets the charge.
 * Setting skillId looks up the skill, copies its recastTime and shows the button. Each frame,
 * Update advances realTime while canCharge is true and pause is false, and sets charged once
 * realTime reaches recastTime. The charged and canCharge setters switch animations and raise
 * onSkillGauge events.
 */
using UnityEngine;
using System;
using Earth.Battle;
using Earth.BattleUI;

/// <summary>
/// スキルゲージUI制御
/// </summary>
public class euiBattleEnemySkillGauge : euiLayout
{
    /// <summary>
    /// Receives the gauge that changed and the kind of change. It is invoked only from the charged
    /// and canCharge setters.
    /// </summary>
    public delegate void CallBackOnGauge(euiBattleEnemySkillGauge skillGauge, eEventType eventType);

    /// <summary>ゲージ状態変化イベントタイプ</summary>
    public enum eEventType
    {
        /// <summary>スキルチャージ完了</summary>
        OnChargedSkill,
        /// <summary>条件によりスキルチャージ出来ない</summary>
        OnChargeNG,
    }

    public static readonly int ArrowDepth = 25;
    public static readonly int FadeDepth = 30;
    /// <summary>
    /// Depth given to the cut-off texture in Init.
    /// </summary>
    public static readonly int CutOffDepth = 20;

    public bool isInit = false;
    public int partyOrder;
    public Transform animTrans;
    /// <summary>
    /// Multiplies the time Update adds each frame. For example, 2.0 fills a gauge in half its
    /// recastTime.
    /// </summary>
    public float recastTimeSpeedRate = 1.0f;
    /// <summary>
    /// Charge target, copied from the skill when skillId is set. At zero or below, UpdateButton
    /// draws no covered area.
    /// </summary>
    public float recastTime;
    /// <summary>
    /// Records whether the last idle or charge animation picked the charged clip.
    /// </summary>
    public bool playingCharged = false;
    public Transform offsetTrans = null;
    public CallBackOnGauge onSkillGauge;
    /// <summary>スキルゲージボタンプレハブインスタンス</summary>
    private nguiObject m_objButton;
    /// <summary>スキルチャージバーUIインスタンス</summary>
    private euiCutOffTexture m_cutoffUI;
    /// <summary>現在設定されているスキルID文字列</summary>
    private string m_skillId;
    /// <summary>スキル背景ボタン { transform参考値 }</summary>
    private Transform m_buttonTrans;
    /// <summary>スキルチャージ状態</summary>
    private bool m_charged;
    /// <summary>
    /// m_time is the value UpdateButton draws from, and the realTime setter keeps it equal to
    /// m_realTime.
    /// </summary>
    private float m_time;
    private float m_realTime;
    private bool m_canCharge;
    private bool m_dark = false;
    private bool m_pause;
    private ChargeEffectSet m_effectSet;

    /// <summary>
    /// Setting realTime writes both fields, so the next UpdateButton draws the new time.
    /// </summary>
    public float realTime
    {
        get { return m_realTime; }
        set
        {
            m_realTime = value;
            m_time = value;
        }
    }

    /// <summary>
    /// UIインスタンス作成
    /// </summary>
    public void Load()
    {
        // Each part is created only when missing, so calling Load again makes no duplicates.
        if (m_objButton == null)
        {
            m_objButton = LoadObject("Battle_Enemy_SkillButton");
        }

        if (m_cutoffUI == null)
        {
            m_cutoffUI = AddLayout<euiCutOffTexture>(null);
            m_cutoffUI.Load();
        }

        if (m_effectSet == null)
        {
            // The constructor starts loading the three effect assets through this layout.
            m_effectSet = new ChargeEffectSet(this);
        }
    }

    /// <summary>
    /// UIインスタンス削除
    /// </summary>
    public override void Unload()
    {
        if (m_effectSet != null)
        {
            m_effectSet.Dispose();
            m_effectSet = null;
        }

        if (m_cutoffUI != null)
        {
            m_cutoffUI.Unload();
            m_cutoffUI = null;
        }

        UnloadObject(ref m_objButton);

        if (m_effectSet != null)
        {
            m_effectSet.Dispose();
            m_effectSet = null;
        }

        // With the callback cleared, later charged or canCharge changes raise no event.
        onSkillGauge = null;

        base.Unload();
    }

    /// <summary>
    /// UIインスタンス準備状態取得
    /// </summary>
    /// <returns>true:UIインスタンス準備完了</returns>
    public override bool isLoaded
    {
        get
        {
            // A missing part counts as loaded. Only a part that exists and is still loading holds
            // isLoaded back, so the result is true before Load as well.
            if (m_objButton != null && !m_objButton.isLoaded) return false;

            if (m_cutoffUI != null && !m_cutoffUI.isLoaded) return false;

            if (m_effectSet != null && !m_effectSet.IsLoaded) return false;

            return true;
        }
    }

    /// <summary>
    /// UIインスタンスエラー状態取得
    /// </summary>
    /// <returns>true:UIインスタンスエラー発生中</returns>
    public override bool isError
    {
        get
        {
            if (m_objButton != null && m_objButton.isError) return true;
            if (m_cutoffUI != null && m_cutoffUI.isError) return true;
            if (m_effectSet != null && m_effectSet.IsError) return true;

            return false;
        }
    }

    /// <summary>
    /// UIインスタンス読み込み優先順位変更[内部処理用]
    /// </summary>
    /// <param name="pri">読み込み優先順位</param>
    public override void ChangeLoadPriority(int pri)
    {
        if (m_objButton != null) m_objButton.ChangeLoadPriority(pri);
        if (m_cutoffUI != null) m_cutoffUI.ChangeLoadPriority(pri);

        if (m_effectSet != null)
        {
            m_effectSet.ChangeLoadPriority(pri);
        }
    }

    /// <summary>
    /// 表示切替[内部処理用]
    /// </summary>
    /// <param name="visible">true/false</param>
    protected override void SetVisible(bool visible)
    {
        if (m_visible != visible)
        {
            m_visible = visible;
            // Runs after m_visible is updated. When showing, it picks idle or chargeidle from
            // m_charged; when hiding it does nothing, because PlayIdleAnim needs m_visible.
            PlayIdleAnim(false);

            uiUtil.SetActive(base.gameObject, m_visible);
        }
    }

    /// <summary>
    /// UIインスタンス初期構築
    /// </summary>
    public void Init(CallBackOnGauge callback)
    {

        if (m_objButton != null)
        {
            // The prefab is instantiated only once. offsetTrans and the skill button are both
            // found under "Anim_Scale_Pos/Offset".
            if (m_objButton.gameObject == null)
            {
                m_objButton.Instantiate(m_transform);
				offsetTrans = m_objButton.transform.FindChild("Anim_Scale_Pos/Offset");
				m_buttonTrans = offsetTrans.FindChild("SkillButton");

				// アニメーション初期化
                animTrans = m_objButton.transform.FindChild("Anim_Scale_Pos");
                if (animTrans != null)
                {
                    uiUtil.InitAnim(animTrans, new string[] { "chargemax", "chargeidle", "idle", "open", "close" });
                    uiUtil.PlayAnim(animTrans, "idle");
                }
            }

            // The button stays hidden until skillId names a skill that dbTriggerSkill returns.
            if (m_buttonTrans != null)
            {
				uiUtil.SetActive(m_buttonTrans, false);
            }

            if (m_cutoffUI != null)
            {
                if (offsetTrans != null)
                {
                    // Placing the cut-off texture under the skill button makes it move and scale
                    // with the button.
                    uiUtil.SetParent(m_cutoffUI.trans, m_buttonTrans);
                }

                if (m_cutoffUI.texUI != null)
                {
                    // The uncharged part is drawn as a 128 by 128 black texture at half alpha over
                    // the button.
                    m_cutoffUI.texUI.width = 128;
                    m_cutoffUI.texUI.height = 128;
                    m_cutoffUI.texUI.color = UnityEngine.Color.black;
                    m_cutoffUI.texUI.alpha = 0.5f;
                    m_cutoffUI.texUI.depth = CutOffDepth;
                }

                // The overlay stays hidden until UpdateButton shows it for an uncharged gauge.
                m_cutoffUI.DispOff();
            }

            if (m_effectSet != null)
            {
                // CreateInstance returns without doing anything while the effect assets are
                // unloaded or in error, so Init needs isLoaded to be true first to get effects.
                m_effectSet.CreateInstance();
            }

            // The callback is stored before the setters run. If canCharge was already true,
            // setting it false here reports OnChargeNG to the new callback; on a fresh gauge both
            // setters see no change.
            this.onSkillGauge = callback;
            this.charged = false;
            this.canCharge = false;
			
			// Zeroes the time and redraws. With recastTime above zero the overlay value becomes 1,
			// fully covered.
			ResetCharge();
        }

        // Set even when the button object is null and nothing was built.
        isInit = true;
    }

    /// <summary>
    /// 削除
    /// </summary>
    public void DestroyOnly()
    {
        if (m_effectSet != null)
        {
            m_effectSet.DestroyInstance();
        }
    }

    /// <summary>
    /// スキルゲージリセット
    /// </summary>
    public void ResetCharge()
    {
        // Only the time changes; the charged state stays as it is.
        realTime = 0.0f;
        UpdateButton();
    }

    public void ForceCharge()
    {
        if (!this.charged)
        {
            // Fills the time first, so the charged setter, which raises OnChargedSkill and plays
            // chargemax, sees a full gauge. A gauge that is already charged is left alone.
            this.realTime = recastTime;
            this.charged = true;
        }
    }


    /// <summary>
    /// スキルステータスボタン変更反映
    /// </summary>
    private void SetButtonSprite(bool dark)
    {
        if (m_buttonTrans != null)
        {
            /// <summary>
            /// スキルアイコン変更
            /// </summary>
            uiUtil.SetEnemySkillIcon(m_buttonTrans, dark);

            // Darkening turns all three effects off. Turning dark off again does not restart any
            // of them.
            if (dark == true)
            {
                PlayChargeEffect( false );
                PlayReadyEffect( false );
                PlayFireEffect( false );
            }
        }
    }

    /// <summary>
    /// スキルステータスボタン変更反映
    /// </summary>
    private void UpdateButtonSprite()
    {
        SetButtonSprite(m_dark);
    }

    /// <summary>
    /// ゲージ状態反映
    /// </summary>
    public void UpdateButton()
    {
        if (m_cutoffUI != null)
        {
            if (m_charged)
            {
                m_cutoffUI.DispOff();
            }
            else
            {
                // The value is the covered fraction. With recastTime 10 and m_time 2.5 it is 1 -
                // 0.25 = 0.75; with m_time 12 it clamps to 0.
                m_cutoffUI.value = (0.0f < recastTime ? Mathf.Clamp01(1.0f - (m_time / recastTime)) : 0.0f);
                m_cutoffUI.Disp();
            }
        }

    }

    public void PlayIdleAnim( bool force = false )
    {
        if ( m_visible && animTrans != null)
        {
            // force makes a charged gauge play plain idle, as the canCharge setter does when
            // charging becomes impossible.
            playingCharged = ( m_charged && !force );
            uiUtil.PlayAnim(animTrans, playingCharged ? "chargeidle" : "idle");
        }
    }

    public void PlayChargeAnim()
    {
        if ( m_visible )
        {
            playingCharged = m_charged;
            // Plays chargemax only when charged and idle otherwise. Either way it turns on the
            // charge effect, which turns off ready and fire.
            uiUtil.PlayAnim(animTrans, playingCharged ? "chargemax" : "idle");

            PlayChargeEffect( true );
        }
    }

    public bool charged {
        get { return m_charged; }
        set
        {
            // ステータス変更処理
            if (m_charged != value)
            {
                // m_charged is updated before UpdateButton, so a newly charged gauge hides its
                // overlay. The event is raised before the charge animation starts.
                m_charged = value;
                UpdateButton();
                if (!m_charged) {
                    realTime = 0.0f;
                    PlayIdleAnim();
                } else {
                    if (onSkillGauge != null) {
                        onSkillGauge(this, eEventType.OnChargedSkill);
                    }
                    PlayChargeAnim();
                }
            }
        }
    }

    public bool canCharge
    {
        get { return m_canCharge; }
        set
        {
            // Losing canCharge plays plain idle and reports OnChargeNG. Regaining it while already
            // charged reports OnChargedSkill again.
            if (m_canCharge != value)
            {
                m_canCharge = value;
                if (!m_canCharge) {
                    PlayIdleAnim( true );
                    if (onSkillGauge != null)
                    {
                        onSkillGauge(this, eEventType.OnChargeNG);
                    }
                }
                else if (charged && onSkillGauge != null)
                {
                    onSkillGauge(this, eEventType.OnChargedSkill);
                }
            }
        }
    }

    /// <summary>
    /// ゲージの進行状態
    /// </summary>
    public float chargedTime
    {
        get { return realTime; }
        set
        {
            // Clamped to the range from 0 to recastTime: with recastTime 10, a value of 15 becomes
            // 10. Reaching recastTime here does not set charged; Update does that on its next
            // frame.
            realTime = Mathf.Clamp(value, 0, recastTime);
            // A time of 0 is stored without a redraw.
            if (realTime > 0)
            {
                UpdateButton();
            }
        }
    }


    /// <summary>
    /// 暗転表示有効・無効
    /// </summary>
    public bool dark
    {
        get { return m_dark; }
        set
        {
            // ステータス変更処理
            if (m_dark != value)
            {
                m_dark = value;
                UpdateButtonSprite();
            }
        }
    }

    /// <summary>
    /// 表示スキルID名
    /// </summary>
    public string skillId
    {
        get { return m_skillId; }
        set
        {
            // ステータス変更処理
            if (m_skillId != value)
            {
                // Any change of skill drops the charged state first. Setting the same id does
                // nothing.
                m_skillId = value;
                charged = false;
                if (m_buttonTrans != null)
                {
                    if (string.IsNullOrEmpty(m_skillId))
                    {
						uiUtil.SetActive(m_buttonTrans, false);
                    }
                    else
                    {
                        // When the id is not found, the button is hidden and recastTime keeps its
                        // previous value.
                        entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(m_skillId);

                        if (skill == null)
                        {
							uiUtil.SetActive(m_buttonTrans, false);
                        }
                        else
                        {
                            /// <summary>
                            /// スキル名変更
                            /// </summary>
							uiUtil.SetLabelMsg(m_buttonTrans, "Label", m_skillId);

                            /// <summary>
                            /// スキルゲージ背景をスキルゲージ円用に変更
                            /// </summary>
                            if (m_cutoffUI != null && m_cutoffUI.texUI != null && m_cutoffUI.texUI.mainTexture == null)
                            {
                                // The charge texture is loaded only when the cut-off texture has
                                // none yet.
                                m_cutoffUI.LoadTex("button_charge", eUIResType.Texture);
                            }

                            /// <summary>
                            /// スキル再利用時間
                            /// </summary>
                            this.recastTime = skill.recastTime;

                            // Redraws with the new recastTime, so the covered fraction matches the
                            // new skill.
                            UpdateButton();

							uiUtil.SetActive(m_buttonTrans, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 時間のポーズ
    /// </summary>
    public bool pause
    {
        get { return m_pause; }
        set
        {
            // ステータス変更処理
            if (m_pause != value)
            {
                m_pause = value;
                // Pausing plays the idle animation and pauses the active effects, moving them to
                // the "hidden" layer. Resuming redraws the gauge and restores the effects.
                if (m_pause)
                {
                    PlayIdleAnim();
                    PauseEffect();
                }
                else
                {
                    UpdateButton();
                    PlayIdleAnim();
                    ResumeEffect();
                }
            }
        }
    }

    public void SetRealTimeDirect(float time)
    {
        // Only m_realTime changes. m_time keeps its old value, so the overlay shows the old fill
        // until realTime is set again.
        m_realTime = time;
    }

    /// <summary>
    /// ゲーム処理
    /// </summary>
    void Update()
    {
        if (m_canCharge && !m_pause)
        {
            if( realTime < recastTime)
            {
                // For example, recastTime 5, deltaTime 0.1 and both rates at 1 give 0.1 per frame,
                // so 50 frames to charge.
                realTime += Earth.Battle.Time.deltaTime * recastTimeSpeedRate * Earth.BattleUI.Window.MasterSkillCastSpeedRate.GetEnemy(1);
                if( recastTime <= realTime )
                {
                    // The frame that crosses the target snaps realTime to recastTime before
                    // setting charged, so the time never rises above it here.
                    realTime = recastTime;
                    charged = true;
                }
                else
                {
                    UpdateButton();
                }
            }
            else
            {
                // Catches a time that is already full, for example one set through realTime or
                // chargedTime, and raises the charged event on the next frame.
                if( ! charged )
                {
                    charged = true;
                }
            }
        }
    }

    /// <summary>
    /// スキルチャージ中エフェクト制御
    /// </summary>
    public void PlayChargeEffect(bool active)
    {
        if (m_effectSet != null)
        {
            // Turning one effect on turns the other two off. Turning it off affects only that one
            // effect.
            m_effectSet.Charge( active );
            if( active )
            {
                m_effectSet.Ready( false );
                m_effectSet.Fire( false );
            }
        }
    }

    /// <summary>
    /// スキルチャージ完了待機中エフェクト制御
    /// </summary>
    public void PlayReadyEffect(bool active)
    {
        if (m_effectSet != null)
        {
            m_effectSet.Ready( active );
            if( active )
            {
                m_effectSet.Charge( false );
                m_effectSet.Fire( false );
            }
        }
    }

    /// <summary>
    /// スキル発動中エフェクト制御
    /// </summary>
    public void PlayFireEffect(bool active)
    {
        if (m_effectSet != null)
        {
            m_effectSet.Fire( active );
            if( active )
            {
                m_effectSet.Ready( false );
                m_effectSet.Charge( false );
            }
        }
    }

    /// <summary>
    /// 全エフェクト無効化
    /// </summary>
    public void EffectDeactivate()
    {
        if (m_effectSet != null)
        {
            m_effectSet.Fire( false );
            m_effectSet.Ready( false );
            m_effectSet.Charge( false );
        }
    }

    /// <summary>
    /// 全エフェクトポーズ
    /// </summary>
    private void PauseEffect()
    {
        if (m_effectSet != null)
        {
            m_effectSet.Pause();
        }
    }

    /// <summary>
    /// 全エフェクトポーズ再生
    /// </summary>
    private void ResumeEffect()
    {
        if (m_effectSet != null)
        {
            m_effectSet.Resume();
        }
    }

    /// <summary>
    /// 全エフェクト表示
    /// </summary>
    public void ShowEffect()
    {
        if (m_effectSet != null)
        {
            m_effectSet.Show();
        }
    }

    /// <summary>
    /// 全エフェクト隠蔽
    /// </summary>
    public void HideEffect()
    {
        if (m_effectSet != null)
        {
            m_effectSet.Hide();
        }
    }

    /// <summary>
    /// スキルステータスUIエフェクト群アニメーション開始・終了処理
    /// </summary>
    private class ChargeEffectSet : IDisposable
    {
        private euiBattleEnemySkillGauge layout = null;
        private nguiObject chargeUI = null;
        private nguiObject readyUI = null;
        private nguiObject fireUI = null;
        /// <summary>
        /// While false, SetEffectActive never activates anything, so Hide wins over later Play
        /// calls until Show.
        /// </summary>
        private bool isShow = true;

        public ChargeEffectSet(euiBattleEnemySkillGauge layout)
        {
            this.layout = layout;

            this.chargeUI = layout.LoadObject("ef_SkillShine");
            this.readyUI = layout.LoadObject("ef_SkillReady");
            this.fireUI = layout.LoadObject("ef_SkillStart");
        }

        public void ChangeLoadPriority(int prio)
        {
            if (chargeUI != null)
            {
                chargeUI.ChangeLoadPriority(prio);
            }
            if (readyUI != null)
            {
                readyUI.ChangeLoadPriority(prio);
            }
            if (fireUI != null)
            {
                fireUI.ChangeLoadPriority(prio);
            }
        }

        public bool IsLoaded
        {
            get
            {

                if (chargeUI != null && !chargeUI.isLoaded)
                {
                    return false;
                }
                if (readyUI != null && !readyUI.isLoaded)
                {
                    return false;
                }
                if (fireUI != null && !fireUI.isLoaded)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsError
        {
            get
            {
                if (chargeUI != null && chargeUI.isError)
                {
                    return true;
                }
                if (readyUI != null && readyUI.isError)
                {
                    return true;
                }
                if (fireUI != null && fireUI.isError)
                {
                    return true;
                }

                return false;
            }
        }

        public void CreateInstance()
        {
            if (IsLoaded == false)
            {
                return;
            }
            if (IsError)
            {
                return;
            }

            // All three effects get the same fixed scale, color and render queue.
            float scale = 0.3f;
            Color color = new Color32(114, 0, 255, 255);
            int renderQueue = euiSceneRenderQueue.GetDefault<euiBattleWindowFront>();

            // The parent is the skill button that Init finds, so effects follow the button.
            Transform parent = layout.m_buttonTrans;

            if (chargeUI.gameObject == null)
            {
                chargeUI.Instantiate(parent);
                EffectUtil.SetRenderQueue(chargeUI.transform, renderQueue);
                EffectUtil.SetScale(chargeUI.transform, scale);
                EffectUtil.SetColor(chargeUI.transform, color);
            }
            if (readyUI.gameObject == null)
            {
                readyUI.Instantiate(parent);
                EffectUtil.SetRenderQueue(readyUI.transform, renderQueue);
                EffectUtil.SetScale(readyUI.transform, scale);
                EffectUtil.SetColor(readyUI.transform, color);
            }
            if (fireUI.gameObject == null)
            {
                fireUI.Instantiate(parent);
                EffectUtil.SetRenderQueue(fireUI.transform, renderQueue);
                EffectUtil.SetScale(fireUI.transform, scale);
                EffectUtil.SetColor(fireUI.transform, color);
            }

            // Every effect starts inactive and is turned on only by the Play methods.
            SetEffectActive(chargeUI, false);
            SetEffectActive(readyUI, false);
            SetEffectActive(fireUI, false);
        }

        public void DestroyInstance()
        {
            if (IsLoaded == false)
            {
                return;
            }
            if (IsError)
            {
                return;
            }

            chargeUI.DestroyOnly();
            readyUI.DestroyOnly();
            fireUI.DestroyOnly();
        }

        public void Charge(bool active)
        {
            SetEffectActive(chargeUI, active);
        }

        public void Ready(bool active)
        {
            SetEffectActive(readyUI, active);
        }

        public void Fire(bool active)
        {
            SetEffectActive(fireUI, active);
        }

        public void Pause()
        {
            PauseEffect(chargeUI);
            PauseEffect(readyUI);
            PauseEffect(fireUI);
        }

        public void Resume()
        {
            ResumeEffect(chargeUI);
            ResumeEffect(readyUI);
            ResumeEffect(fireUI);
        }

        public void Show()
        {
            isShow = true;

            ShowEffect(chargeUI);
            ShowEffect(readyUI);
            ShowEffect(fireUI);
        }

        public void Hide()
        {
            isShow = false;


            HideEffect(chargeUI);
            HideEffect(readyUI);
            HideEffect(fireUI);
        }

        public void Dispose()
        {
            // The assets are released through the owning layout, which loaded them in the
            // constructor.
            layout.UnloadObject(ref chargeUI);
            layout.UnloadObject(ref readyUI);
            layout.UnloadObject(ref fireUI);
        }

        private void SetEffectActive(nguiObject ef, bool active)
        {
            if (ef != null && ef.gameObject != null)
            {
                // ※パーティクルエフェクトは、表示と同時に初期化しないと
                // 初回の待ちからループしてしまう。
                if (ef.gameObject.activeSelf)
                {
                    uiUtil.SetActive(ef.gameObject, false);
                }

                // Activation also requires the layout to be displayed and isShow to be true;
                // otherwise the effect stays off after the reset above.
                if (active && isShow && layout.IsDisp())
                {
                    uiUtil.SetActive(ef.gameObject, true);
                }
            }
        }

        private void PauseEffect(nguiObject ef)
        {
            if (ef != null && ef.gameObject != null)
            {
                // Only active effects are paused and moved to the "hidden" layer. ResumeEffect
                // returns them to the scene layer.
                if (ef.gameObject.activeSelf)
                {
                    AnimationUtil.Pause(ef.gameObject);
                    uiUtil.SetLayer(ef.transform, LayerMask.NameToLayer("hidden"));
                }
            }
        }

        private void ResumeEffect(nguiObject ef)
        {
            if (ef != null && ef.gameObject != null)
            {
                if (ef.gameObject.activeSelf)
                {
                    AnimationUtil.Play(ef.gameObject);
                    uiUtil.SetLayer(ef.transform, this.layout.m_scene.layer);
                }
            }
        }


        private void ShowEffect(nguiObject ef)
        {
            if (ef != null && ef.gameObject != null)
            {
                // Only the layer is restored. An effect deactivated by Hide stays inactive until a
                // Play method turns it on.
                uiUtil.SetLayer(ef.transform, this.layout.m_scene.layer);
            }
        }

        private void HideEffect(nguiObject ef)
        {
            if (ef != null && ef.gameObject != null)
            {
                uiUtil.SetLayer(ef.transform, LayerMask.NameToLayer("hidden"));
                // Hiding also deactivates the effect, so its particles restart when shown again.
                SetEffectActive(ef, false);
            }
        }
    }
}
