/*
 * Shows a row of sparkle icons whose count follows the user's held count of one item, plus a label
 * counting down the time reported by the Scene singleton. SceneMain loads the UI and out-effect
 * assets once and builds KIRAKIRA_MAX KiraObject slots side by side. Showing the scene waits, in
 * Title, Party or Book mode, for the home top screen to be ready, then plays "open"; the "open"
 * event calls UpdateKirakira, which gains or loses one slot every 0.2 seconds until the active
 * count matches the item count. The static Kirakira class is how other code shows, hides, closes
 * and refreshes this scene.
 */
#define ENABLE_KIRAKIRA_UI

using System;
using System.Collections;
using Earth.Util;
using Earth.Util.Extentions;
using UnityEngine;
using UnityEngine.Extentions;
using Earth.TopUI.KirakiraUIInternal;

/// <summary>
/// キラキラの表示management
/// </summary>
public class euiTopKirakira : euiScene {
    private const float KirakiraScale = 0.8f;
    private const float KirakiraHeight = 43.2f;
    /// <summary>
    /// Horizontal offset used only in Title, Party and Book modes; every other mode centers the row
    /// at x 0.
    /// </summary>
    private const float KirakiraXOffset = -184f;
    /// <summary>
    /// Distances below the screen top, multiplied by the screen scale in UpdatePosition.
    /// </summary>
    private const float TopMenuMargin = 123.2f;
    private const float HomeMenuMargin = 203.2f;

    /// <summary>
    /// Read from the Scene singleton on every access; InitKiraObjects sizes the array from it once,
    /// and every loop assumes it still equals the array length.
    /// </summary>
    private int KiraObjectMax {
        get { return SingletonMonoBehaviour<Scene>.instance.KIRAKIRA_MAX; }
    }

    /// <summary>
    /// One-shot callback: it is cleared before it runs, either when the scene is hidden in
    /// DoDispOff or on the "close" animation event.
    /// </summary>
    public System.Action OnCloseUIAction;

    private nguiObject kirakiraUI;
    private nguiObject kirakiraOutEffectUI;

    private Transform kirakiraUIRootTrans;
    private Transform kirakiraOutEffectTrans;
    private EarthUILabel kirakiraTimeLabel;
    private CoroutineRunner runner;

    private KiraObject[] kiraObjects;
    /// <summary>
    /// Runner indices of the running update and show/hide coroutines; -1 means none is pending.
    /// </summary>
    private int updateKirakiraIndex = -1;
    private int setVisibleIndex = -1;
    /// <summary>
    /// Remaining time seen on the previous frame, used to detect a change of the seconds field and
    /// whether the time is counting down.
    /// </summary>
    private TimeSpan oldKirakiraUpdate = TimeSpan.Zero;

    /// <summary>
    /// Number of slots in the gained state; GainKirakira and OutKirakira keep it between 0 and
    /// KiraObjectMax.
    /// </summary>
    public int kirakiraActiveCount { get; private set; }

    /// <summary>
    /// Kirakira生成時に使う仮のスロット.
    /// </summary>
    private int kirakiraCurrentSlot { get { return Mathf.Clamp(kirakiraActiveCount, 0, KiraObjectMax - 1); } }
    /// <summary>
    /// Gates Update; while false, the time label is not refreshed.
    /// </summary>
    private bool updateKirakiraTime = true;

    /// <summary>
    /// キラキラの表示更新
    /// </summary>
    public void UpdateKirakira() {
        // Stops any earlier update run first, so two coroutines never adjust the count at the same
        // time.
        runner.DoRequestStop(updateKirakiraIndex);
        runner.DoExec(DoUpdateKirakira(), out updateKirakiraIndex);
        StopUpdateKirakiraTime();
        // The countdown label only runs while fewer than the maximum are active.
        if (kirakiraActiveCount < SingletonMonoBehaviour<Scene>.instance.KIRAKIRA_MAX) {
            StartUpdateKirakiraTime();
        }
    }

    /// <summary>
    /// キラキラの更新処理
    /// </summary>
    /// <returns></returns>
    private IEnumerator DoUpdateKirakira() {
        int count = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0008");
        // Example: 3 active slots and a held count of 1 give diff 2, so isAdd is true and
        // OutKirakira runs twice.
        int diff = kirakiraActiveCount - count;

        if (diff == 0) {
            // Counts already match, so each slot only has its animation resynced with its icon.
            CheckActiveKirakira();
            yield break;
        }

        bool isAdd = (diff > 0);

        // Gain and Out return early at their limits but diff still moves toward zero, so the loop
        // always ends; a held count above the maximum just stops filling at the last slot.
        do {
            if (isAdd) {
                this.OutKirakira();
                diff--;
            }
            else {
                this.GainKirakira();
                diff++;
            }
            // The 0.2 s wait lets each slot's animation start in turn rather than all at once.
            yield return new WaitForSeconds(0.2f);
        } while (diff != 0);

        updateKirakiraIndex = -1;
    }

    /// <summary>
    /// キラキラのポジションを更新します
    /// </summary>
    public void UpdatePosition() {
        // Example at scale 1 in Party mode: the position is (-184, screenTop - 203.2); in any
        // other mode it is (0, screenTop - 123.2).
        float scale = uiUtil.screenScale;
        Vector3 position;

        switch (SingletonMonoBehaviour<euiSceneMng>.instance.mode) {
        case eUISceneMode.Title:
        case eUISceneMode.Party:
        case eUISceneMode.Book:
            position = new Vector3(KirakiraXOffset * scale, uiUtil.screenTop - (HomeMenuMargin * scale));
            break;

        default:
            position = new Vector3(0f, uiUtil.screenTop - (TopMenuMargin * scale));
            break;
        }

        m_transform.localPosition = position;
    }

    protected override IEnumerator SceneMain() {
        // Setup runs only once; later runs end immediately.
        if (isInit) {
            yield break;
        }

        // The whole scene follows the screen scale, and the icon root is further scaled by 0.8
        // below.
        m_transform.localScale = Vector3.one * uiUtil.screenScale;

        // load
        kirakiraUI = LoadObject("Kirakira_UI");
        kirakiraOutEffectUI = LoadObject("ef_Kirakira_out");

        if (kirakiraUI.isLoaded == false) {
            yield return WaitLoadObject(kirakiraUI);
        }
        if (kirakiraOutEffectUI.isLoaded == false) {
            yield return WaitLoadObject(kirakiraOutEffectUI);
        }

        // Without the main UI nothing can be shown, so the scene ends; a failed effect is only
        // unloaded, and the scene carries on without an out effect.
        if (kirakiraUI.isError) {
            EndScene();
            yield break;
        }

        if (kirakiraOutEffectUI.isError) {
            UnloadObject(ref kirakiraOutEffectUI);
        }

        kirakiraUIRootTrans = kirakiraUI.Instantiate(m_transform).transform;
        kirakiraTimeLabel = uiUtil.FindComponent<EarthUILabel>(kirakiraUIRootTrans, "Offset/At_Time");

        kirakiraTimeLabel.SafeSetEnable(false);

        uiUtil.InitAnim(kirakiraUIRootTrans, null, new string[] {
            "open", "idle", "close", "idle_out",
        });
        uiUtil.RegisterAnimCallBack(kirakiraUIRootTrans, OnAnimEvent);
        // Kept hidden and stopped until SetVisible(true) runs DoDisp.
        uiUtil.SetActive(kirakiraUIRootTrans, false);
        uiUtil.StopAnim(kirakiraUIRootTrans);

        kirakiraUIRootTrans.localScale = Vector3.one * KirakiraScale;

        if (kirakiraOutEffectUI != null) {
            kirakiraOutEffectTrans = kirakiraOutEffectUI.Instantiate(m_transform).transform;
            EffectUtil.SetScale(kirakiraOutEffectTrans, KirakiraScale);
        }
        uiUtil.SetActive(kirakiraOutEffectTrans, false);

        UpdatePosition();

        InitKiraObjects();

        isInit = true;
        yield break;
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    protected override void FinalizeScene() {
        FinalizeKiraObjects();

        UnloadObject(ref kirakiraOutEffectUI);
        UnloadObject(ref kirakiraUI);
    }

    /// <summary>
    /// 表示状態設定
    /// </summary>
    /// <param name="visible"></param>
    protected override void SetVisible(bool visible) {
        if (m_visible == visible) {
            return;
        }

        m_visible = visible;

        // Cancels a pending show or hide, so only the latest visibility request runs.
        runner.DoRequestStop(setVisibleIndex);

        uiUtil.StopAnim(kirakiraUIRootTrans);
        if (visible == true) {
            if (runner == null) {
                runner = new CoroutineRunner();
            }
            runner.DoExec(DoDisp(), out setVisibleIndex);
        } else {
            runner.DoExec(DoDispOff(), out setVisibleIndex);
        }
    }

    /// <summary>
    /// 有効状態チェック
    /// </summary>
    public override bool IsActive() {
        return uiUtil.IsActive(kirakiraUI);
    }

    /// <summary>
    /// Waits for SceneMain to finish, because the transforms and slots used below do not exist
    /// before then.
    /// </summary>
    private IEnumerator DoDisp() {
        while (!isInit) {
            yield return null;
        }

        if (Earth.UI.SceneMode == eUISceneMode.Party
            || Earth.UI.SceneMode == eUISceneMode.Title
            || Earth.UI.SceneMode == eUISceneMode.Book
            ) {
            // In these modes the row sits beside the home top screen, so it waits until that
            // screen is displayed and reports ready; a null scene skips the ready wait.
            while (!Earth.UI.IsDisp<euiPartyTop>()) {
                yield return 0;
            }

            euiPartyTop homeUI = nguiMng.instance.GetScene<euiPartyTop>();
            while (homeUI != null) {
                if (homeUI.IsDispReady == true) {
                    break;
                }
                yield return 0;
            }
        }
        
        UpdatePosition();
        StartUpdateKirakiraTime();
        // The "open" event from this animation triggers UpdateKirakira in OnAnimEvent, so counts
        // are synced after the open plays.
        uiUtil.PlayAnim(kirakiraUIRootTrans, "open");
        // Each slot shows the pose that matches its remembered state.
        DispStartKirakira();
        setVisibleIndex = -1;
    }

    private IEnumerator DoDispOff() {
        if (!isInit) {
            setVisibleIndex = -1;
            yield break;
        }

        // Hiding is immediate: the root is deactivated without a "close" animation, and the close
        // callback runs here.
        kirakiraTimeLabel.SafeSetEnable(false);

        StopUpdateKirakiraTime();

        uiUtil.SetActive(kirakiraUIRootTrans, false);

        if (OnCloseUIAction != null) {
            // Copied and cleared before the call, so the callback runs once and may set a new
            // action without it being wiped.
            var tmp = OnCloseUIAction;
            OnCloseUIAction = null;
            tmp();
        }

        uiUtil.SetActive(kirakiraOutEffectTrans, false);

        DispOffKirakira();
        setVisibleIndex = -1;
    }

    private void OnAnimEvent(GameObject sender, string tag) {

        // "open" starts the count sync; "close" hides the root and runs the pending close
        // callback.
        if (tag == "open") {
            UpdateKirakira();
        } else if (tag == "close") {
            uiUtil.SetActive(kirakiraUIRootTrans, false);

            if (OnCloseUIAction != null) {
                var tmp = OnCloseUIAction;
                OnCloseUIAction = null;
                tmp();
            }
        }
    }

    private void StartUpdateKirakiraTime() {
        this.updateKirakiraTime = true;
    }

    private void StopUpdateKirakiraTime() {
        this.updateKirakiraTime = false;
    }

    private void Update() {
        if (!this.updateKirakiraTime) {
            return;
        }

        if (!IsActive() || kirakiraTimeLabel == null) {
            return;
        }

        var isNotMax = kirakiraActiveCount < SingletonMonoBehaviour<Scene>.instance.KIRAKIRA_MAX;
        var time = TimeSpan.FromSeconds(SingletonMonoBehaviour<Scene>.instance.GetKirakiraTime());
        // The label is rewritten only when the seconds field changes, e.g. 65 s to 64 s (5 to 4);
        // it shows only below the maximum and while the time is decreasing.
        if (time.Seconds != oldKirakiraUpdate.Seconds) {
            var b = isNotMax && time < oldKirakiraUpdate;
            kirakiraTimeLabel.SafeSetEnable(b);
            uiUtil.SetUILabelTimeSpan(kirakiraTimeLabel, time, 2, true, false);
        }
        // Stored every frame, so the countdown test compares against the previous frame.
        this.oldKirakiraUpdate = time;

        if (isNotMax) {
            updateKirakiraTime = true;
        } else {
            // At the maximum there is nothing to count down, so the label is hidden every frame.
            kirakiraTimeLabel.SafeSetEnable(false);
        }
    }

    #region Kira Objects

    /// <summary>
    /// キラキラのオブジェクトを初期化する.
    /// </summary>
    private void InitKiraObjects() {
        Transform offsetTrans = uiUtil.FindTransform(kirakiraUIRootTrans, "Offset");

        Transform kirakiraTemplateTrans = uiUtil.FindTransform(kirakiraUIRootTrans, "Offset/Kirakira_set");
        // Without the template no slots are built and kiraObjects stays null.
        if (kirakiraTemplateTrans == null) {
            // テンプレートが無い
            return;
        }

        GameObject kirakiraGameObject = kirakiraTemplateTrans.gameObject;
        // The icon is turned off before cloning, so every slot starts with it inactive.
        uiUtil.SetActive(kirakiraGameObject.transform, "Icon", false);

        kiraObjects = new KiraObject[KiraObjectMax];
        // Slot 0 adopts the template itself instead of a copy, and slots 1 onward are clones.
        kiraObjects[0] = new KiraObject(kirakiraGameObject, offsetTrans, kirakiraOutEffectTrans, renderQueue, false);
        for (int i = 1; i < KiraObjectMax; i++) {
            kiraObjects[i] = new KiraObject(kirakiraGameObject, offsetTrans, kirakiraOutEffectTrans, renderQueue);
        }

        // Slots are 36 apart starting at -72; with KiraObjectMax 5 the x positions are -72, -36,
        // 0, 36, 72, centered on zero.
        const float StartPositionX = -36f * 1 * 2;
        const float PositionY = -14f;
        for (int i = 0; i < KiraObjectMax; i++) {
            kiraObjects[i].SetPosition(new Vector2(StartPositionX + (36f * i), PositionY));
        }

        kirakiraActiveCount = 0;
    }

    /// <summary>
    /// キラキラのオブジェクトの終了処理を行う.
    /// </summary>
    private void FinalizeKiraObjects() {
        // Null when the template was missing or setup never ran.
        if (kiraObjects != null) {
            for (int i = 0; i < KiraObjectMax; i++) {
                kiraObjects[i].Dispose();
                kiraObjects[i] = null;
            }
            kiraObjects = null;
        }
    }

    /// <summary>
    /// キラキラを獲得する
    /// </summary>
    [ContextMenu("Gain Kirakira")]
    private void GainKirakira() {
        if (kirakiraActiveCount >= KiraObjectMax) {
            return;
        }

        if (kiraObjects == null) {
            return;
        }

        // Uses the slot at the current count and then increments it: with 2 active, slot 2 is
        // gained and the count becomes 3.
        kiraObjects[kirakiraCurrentSlot].Gain();

        kirakiraActiveCount++;
    }

    /// <summary>
    /// キラキラを失う
    /// </summary>
    [ContextMenu("Out Kirakira")]
    private void OutKirakira() {
        if (kirakiraActiveCount <= 0) {
            return;
        }

        if (kiraObjects == null) {
            return;
        }

        // Decrements before picking the slot, so the most recently gained slot is the first one to
        // go out: with 3 active, slot 2 goes out.
        kirakiraActiveCount--;

        kiraObjects[kirakiraCurrentSlot].Out();
    }

    private void DispStartKirakira() {
        for (int i = 0; i < KiraObjectMax; i++) {
            kiraObjects[i].DispStart();
        }
    }

    private void DispOffKirakira() {
        for (int i = 0; i < KiraObjectMax; i++) {
            kiraObjects[i].DispOff();
        }
    }

    private void CheckActiveKirakira() {
        for (int i = 0; i < KiraObjectMax; i++) {
            kiraObjects[i].CheckState();
        }
    }

    #endregion
}

namespace Earth.TopUI {
    /// <summary>
    /// Entry points for other code; as Conditional methods, calls to them are compiled in only
    /// where ENABLE_KIRAKIRA_UI is defined.
    /// </summary>
    public static class Kirakira {
        /// <summary>
        /// Kirakira UI を表示する。
        /// </summary>
        [System.Diagnostics.Conditional(@"ENABLE_KIRAKIRA_UI")]
        public static void Disp() {
            // In Map mode the render queue is taken from the pre-location top scene, and from the
            // top status scene otherwise.
            bool isMap = Earth.UI.SceneMode == eUISceneMode.Map;
            Disp(isMap ? nguiMng.instance.GetRenderQueue<euiTopPreLocation>() : nguiMng.instance.GetRenderQueue<euiTopStatus>());
        }

        /// <summary>
        /// Kirakira UI を表示する。
        /// </summary>
        /// <param name="renderQueue">
        /// RenderQueue
        /// </param>
        [System.Diagnostics.Conditional(@"ENABLE_KIRAKIRA_UI")]
        public static void Disp(int renderQueue) {
            if (User.FlagIsOff(eFLAGID.TOP_KIRAKIRA)) {
                // TOP_KIRAKIRA（キラキラ演出）を表示しないように設定されている。
                return;
            }

            euiTopKirakira kirakira = nguiMng.instance.GetScene<euiTopKirakira>();
            if (kirakira == null) {
                // Starts the scene if it is missing; otherwise it reuses the existing one and
                // updates its render queue.
                kirakira = nguiMng.instance.StartMissingScene<euiTopKirakira>(renderQueue);
            }
            else {
                kirakira.renderQueue = renderQueue;
            }

            kirakira.Disp();
        }

        /// <summary>
        /// Kirakira UI を消す。
        /// </summary>
        [System.Diagnostics.Conditional(@"ENABLE_KIRAKIRA_UI")]
        public static void DispOff() {
            euiTopKirakira kirakira = nguiMng.instance.GetScene<euiTopKirakira>();
            if (kirakira == null) {
                return;
            }

            if (!kirakira.IsDisp()) {
                return;
            }

            kirakira.DispOff();
        }

        /// <summary>
        /// Kirakira UI を削除する。
        /// </summary>
        [System.Diagnostics.Conditional(@"ENABLE_KIRAKIRA_UI")]
        public static void Close() {
            euiTopKirakira sceneUI = nguiMng.instance.GetScene<euiTopKirakira>();
            if (sceneUI == null) {
                // 画面が存在しない。
                return;
            }

            // A hidden scene ends at once; a shown one ends only after DispOff runs
            // OnCloseUIAction.
            if (!sceneUI.IsDisp()) {
                sceneUI.EndScene();
                return;
            }

            sceneUI.OnCloseUIAction = () => {
                sceneUI.EndScene();
            };

            sceneUI.DispOff();
        }

        /// <summary>
        /// Kirakira UI を更新する。
        /// </summary>
        [System.Diagnostics.Conditional(@"ENABLE_KIRAKIRA_UI")]
        public static void Update() {
            euiTopKirakira kirakira = nguiMng.instance.GetScene<euiTopKirakira>();
            if (kirakira == null) {
                return;
            }

            if (!kirakira.IsDisp()) {
                return;
            }

            // Resyncs the icon count first, then repositions the row for the current mode.
            kirakira.UpdateKirakira();
            kirakira.UpdatePosition();
        }
    }
}
