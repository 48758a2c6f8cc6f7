/*
 * Shows the rank-up window in unlock mode and manages its lifetime. SceneMain starts loading the
 * window prefab and a child euiRankUpList scene, works out the current and next rank, and waits
 * until both are ready before Init lays out the window. Every visibility change runs WaitVisible,
 * which waits for loading and init and then calls Open or Close. The close animation event is what
 * ends the scene. The static Earth.RankUp helpers play the normal rank-up scene, raise and restore
 * the top bars' render queues, and open, close or look up this unlock scene.
 */
using System.Collections;
using UnityEngine;

public class euiRankUpUnlock : euiScene {
    /// <summary>
    /// Falls back to 1 in SetRank when the item or its rank row is missing.
    /// </summary>
    private int m_nowRank;
    /// <summary>
    /// Count of item "ITMG0004", treated as points. Open subtracts it from the next rank's point
    /// threshold.
    /// </summary>
    private int m_nowPoint;
    /// <summary>
    /// Null when no rank follows the current one. Open then switches to the "no next rank" layout,
    /// and the list is neither given a rank nor shown.
    /// </summary>
    private entityRank m_nextRank = null;
    /// <summary>
    /// Set at the end of Load. WaitVisible waits on it before raising load priorities.
    /// </summary>
    private bool isLoadStart = false;
    /// <summary>
    /// Child scene created by Load and ended in FinalizeScene, so its lifetime follows this scene.
    /// </summary>
    private euiRankUpList m_euiList = null;
    private nguiObject m_nguiWin = null;
    private Transform m_okButton = null;
    private GameObject m_winOffset = null;
    /// <summary>
    /// Handle of the running WaitVisible coroutine, or null when none is pending. It is cleared by
    /// StopVisible or at the end of WaitVisible itself.
    /// </summary>
    private IEnumerator m_WaitVisibleCor = null;

    /// <summary>
    /// Stops any pending WaitVisible first, so it cannot touch the window after it is unloaded. It
    /// then ends the child list scene before destroying this object.
    /// </summary>
    protected override void FinalizeScene() {
        StopVisible();
        Unload();
        m_euiList.EndScene();
        GameObject.Destroy(gameObject);
        SystemUtil.RunFullGC();
    }
    private void Unload() {
        UnloadObject(ref m_nguiWin);
    }
    /// <summary>
    /// Only the window prefab takes the given priority; the list is always set to 10.
    /// </summary>
    public void ChangeLoadPriority(int pri)
    {
        if (m_nguiWin != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);
        }
        if (m_euiList != null)
        {
            m_euiList.ChangeLoadPriority(10);
        }
    }

    /// <summary>
    /// Load must come before the wait, and SetRank must come before Init, because Init hands
    /// m_nextRank to the list. The loop waits for both the window prefab and the list's own
    /// SceneMain.
    /// </summary>
    protected override IEnumerator SceneMain() {
        isInit = false;
        m_transform.localScale = Vector3.one * uiUtil.screenScale;

        Load();
        SetRank();

        while (!(m_nguiWin.isLoaded && m_euiList.isInit)){
            yield return null;
        }
        Init();

        isInit = true;
    }

    /// <summary>
    /// Each load is started only once. unlockMode is set before StartScene so the list's layout
    /// code sees it when the icons are built.
    /// </summary>
    private void Load() {
        if (m_nguiWin == null) {
            m_nguiWin = LoadObject("RankUp_Next_UI");
        }
        if (m_euiList == null) {
            // The list uses this scene's renderQueue; its list panel, if created, draws 100 above
            // that.
            m_euiList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiRankUpList>(renderQueue);
            m_euiList.unlockMode = true;
            m_euiList.StartScene();
        }
        isLoadStart = true;
    }

    /// <summary>
    /// Instantiates the window under this scene and overrides child positions and sizes for the
    /// unlock layout. The window and the OK button start inactive and are shown later by the
    /// visibility path. The list is parented under "Offset" so it moves and animates with the
    /// window.
    /// </summary>
    private void Init() {
        m_nguiWin.Instantiate(m_transform);
        m_nguiWin.transform.localPosition = new Vector3(0,10);

        m_winOffset = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset");
        m_winOffset.transform.Find("Img_Title").localPosition = new Vector3(0, 320);
        m_winOffset.transform.Find("Info_Title").localPosition = new Vector3(0, 214);
        m_winOffset.transform.Find("Stamina_Window").localPosition = new Vector3(0, 188);

        EarthUISprite eus1 = euiLayoutBase.FindComponent<EarthUISprite>(m_winOffset.transform, "Window_1");
        eus1.SetDimensions(1040, 1630);
        eus1.transform.localPosition = new Vector3(0, 370);
        EarthUISprite eus2 = euiLayoutBase.FindComponent<EarthUISprite>(m_winOffset.transform, "Window_2");
        eus2.SetDimensions(980, 1160);
        eus2.transform.localPosition = new Vector3(0, 220);
        EarthUISprite eus3 = euiLayoutBase.FindComponent<EarthUISprite>(m_winOffset.transform, "Window_Inside");
        eus3.SetDimensions(998, 1180);
        eus3.transform.localPosition = new Vector3(0, -68);

        // ok btn
        m_okButton = m_winOffset.transform.FindChild("Btn_Back");
        // The OK button only calls DispOff; the closing itself goes through the visibility path.
        euiButton.AddTouchEventOnce(m_okButton, EarthUIButton.Trigger.OnClick, OnTouchOk);
        euiButton.SetBackButton(m_okButton);
        m_okButton.localPosition = new Vector3(-186,-400,0);
        uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_okButton, "Label"), "SYS_BACK");

        // no click event
        var col = m_winOffset.AddComponent<BoxCollider>();
        // A 534x810 collider centred 40 units down on "Offset" catches touches on the window body.
        col.size = new Vector3(534, 810);
        col.center = new Vector3(0, -40f);

        // anim
        uiUtil.InitAnim(m_nguiWin.transform, new string[] { "open", "close" });
        // Open and close completion is handled by OnWindowAnimEvent.
        uiUtil.RegisterAnimCallBack(m_nguiWin.transform, OnWindowAnimEvent);

        uiUtil.SetActive(m_nguiWin.gameObject, false);
        uiUtil.SetActive(m_okButton, false);

        uiUtil.SetParent(m_euiList.gameObject, m_winOffset);

        if (m_nextRank != null) {
            m_euiList.SetRank(m_nextRank);
        }
    }
    
    /// <summary>
    /// Maps the item count to a rank row through GetRank, then looks up the following rank through
    /// GetRank2. For example, if GetRank returns rank 3, the next rank is GetRank2(4). If the item
    /// is absent, the rank stays 1, the points keep their previous value, and the next rank is
    /// GetRank2(2).
    /// </summary>
    public void SetRank() {
        m_nowRank = 1;
        infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0004");
        if (item != null) {
            entityRank rankdb = SingletonMonoBehaviour<dbRank>.instance.GetRank(item.num);
            if (rankdb != null) {
                m_nowRank = rankdb.rank;
            }
            m_nowPoint = item.num;
        }
        m_nextRank = SingletonMonoBehaviour<dbRank>.instance.GetRank2(m_nowRank+1);
    }

    public override bool IsActive() {
        return m_visible;
    }

    /// <summary>
    /// Acts only on a real change. Showing also starts a fade. Both directions restart WaitVisible,
    /// which picks Open or Close from m_visible once it finishes waiting.
    /// </summary>
    protected override void SetVisible(bool visible) {
        if (m_visible != visible) {
            m_visible = visible;
            if (m_visible)
            {
                SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
            }

            StartVisible();
        }
    }

    /// <summary>
    /// Stopping first means only the latest visibility request is carried out.
    /// </summary>
    private void StartVisible() {
        StopVisible();
        if (m_WaitVisibleCor == null) {
            m_WaitVisibleCor = WaitVisible();
            CoroutineMng.Start(m_WaitVisibleCor);
        }
    }

    private void StopVisible() {
        if (m_WaitVisibleCor != null) {
            CoroutineMng.Stop(m_WaitVisibleCor);
            m_WaitVisibleCor = null;
        }
    }

    /// <summary>
    /// m_visible is read only after both waits. So a show followed quickly by a hide ends up
    /// calling only Close.
    /// </summary>
    private IEnumerator WaitVisible() {
        while (!isLoadStart) {
            yield return new WaitForEndOfFrame();
        }
        // Loading is prioritised once the scene is actually asked to appear.
        ChangeLoadPriority(10);
        while (!isInit) {
            yield return new WaitForEndOfFrame();
        }

        if (m_visible) {
            Open();
            uiUtil.SetActive(m_okButton, true);
            euiButton.SetTouchEventEnable(m_transform, true, true);
            euiButton.SetTouchEventEnable(m_transform, true, true);
        } else {
            Close();
        }
        m_WaitVisibleCor = null;
    }

    /// <summary>
    /// Only the "close" tag acts. The fade back runs and the scene ends once the close animation
    /// reaches its event.
    /// </summary>
    private void OnWindowAnimEvent(GameObject obj, string tag) {
        if (tag == "open")
        {
        }
        else if (tag == "close")
        {
            SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
            EndScene();
        }
    }

    /// <summary>
    /// Fills the labels, then plays the open animation. With a next rank, it shows the points still
    /// needed: a threshold of 500 with 320 points gives "180". The stamina line appears only when
    /// the list's staminaUp is above 0. That value is ready here because the list's rank was set in
    /// Init, which runs before WaitVisible can call Open.
    /// </summary>
    private void Open() {
        euiLayoutBase.SetLabelMsg(m_winOffset.transform, "Img_Title/Rank_Title/Label", m_nowRank.ToString());
        if (m_nextRank != null) {
            euiLayoutBase.SetLabelMsg(m_winOffset.transform, "Img_Title/Rank_Title/NextRank_Label", "SYS_RANKUP_003");
            euiLayoutBase.SetLabelMsg(m_winOffset.transform, "Img_Title/Rank_Title/NextRank_Label/Num_Label", "" + (m_nextRank.point - m_nowPoint));

            // The "num" placeholder must be inserted before the label that uses it is set.
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_nextRank.rank);
            euiLayoutBase.SetLabelMsg(m_winOffset.transform, "Info_Title/Head Label", "SYS_RANKUP_004");
            if (m_euiList.staminaUp > 0) {
                Transform tf = m_winOffset.transform.Find("Stamina_Label");
                // Both placeholders, "msg" (the item's name) and "num" (the stamina gain), are
                // filled before SYS_RANKUP_005 is set.
                SingletonMonoBehaviour<msgMng>.instance.InsertMsg("msg", SingletonMonoBehaviour<msgMng>.instance.GetMsg("ITMG0006"), eMsgKind.ITEM);
                SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_euiList.staminaUp);
                euiLayoutBase.SetLabelMsg(tf, "SYS_RANKUP_005");
                tf.localPosition = new Vector3(0, 110);
                uiUtil.SetActive(tf,true);
            } else {
                Transform tf = m_winOffset.transform.Find("Stamina_Label");
                euiLayoutBase.SetLabelMsg(tf, string.Empty);
                tf.localPosition = new Vector3(0, 110);
                uiUtil.SetActive(tf, false);
            }
        } else {
            // At the last rank a dash replaces the point count, the stamina window is hidden, and
            // the message label moves down to -60.
            EarthUILabel rank = euiLayoutBase.FindComponent< EarthUILabel>(m_winOffset.transform, "Img_Title/Rank_Title/NextRank_Label");
            euiLayoutBase.SetLabelMsg(rank, "SYS_RANKUP_003");
            euiLayoutBase.SetLabelMsg(m_winOffset.transform, "Img_Title/Rank_Title/NextRank_Label/Num_Label", "ー");
            euiLayoutBase.SetLabelMsg(m_winOffset.transform, "Info_Title/Head Label", "SYS_RANKUP_006");
            Transform tf = m_winOffset.transform.Find("Stamina_Label");
            euiLayoutBase.SetLabelMsg(tf, "SYS_RANKUP_007");
            tf.localPosition = new Vector3(0,-60);
            uiUtil.SetActive(tf, true);
            uiUtil.SetActive(m_winOffset.transform.Find("Stamina_Window"), false);
        }
        // Touch is turned off while the animation starts; WaitVisible turns it back on as soon as
        // Open returns.
        euiButton.SetTouchEventEnable(m_transform, false, true);
        uiUtil.PlayAnim(m_nguiWin.transform, "open");

        if (m_nextRank != null) {
            m_euiList.Disp();
        }
    }
    /// <summary>
    /// Touch stays off; the scene ends through the "close" animation event.
    /// </summary>
    private void Close() {
        euiButton.SetTouchEventEnable(m_transform, false, true);
        uiUtil.PlayAnim(m_nguiWin.transform, "close");
        if (m_nextRank != null) {
            m_euiList.DispOff();
        }
    }

    public override void OnFallThroughPress(bool isDown) {
        if (isDown && isInit && (m_WaitVisibleCor == null)) {
        }
    }

    private void OnTouchOk(GameObject obj) {
        DispOff();
    }

}

namespace Earth
{
    public static class RankUp
    {

        /// <summary>
        /// Plays the rank-up jingle and sets the top status and stamina bars 100 above euiRankUp's
        /// default queue so they draw over it. The rank-up scene is shown only if SetRank accepts
        /// the new rank. Afterwards it compares the base size of the two ranks.
        /// </summary>
        public static void Play(int prevRank, int nextRank)
        {
            SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleRANKUP");
            SingletonMonoBehaviour<SessionMng>.instance.UserCheckRankup();
            
            int defaultRenderQueue = euiSceneRenderQueue.GetDefault<euiRankUp>() + 100;
            SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStatus>(defaultRenderQueue);
            SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStamina>(defaultRenderQueue);
            UI.UpdateStamina(true);

            var euiRankUp = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiRankUp>();
            if (euiRankUp != null && euiRankUp.SetRank(nextRank)) {
                euiRankUp.Disp();
            }

            // Check Basesize
            entityRank prevRankData = SingletonMonoBehaviour<dbRank>.instance.GetRank2(prevRank);
            entityRank nextRankData = SingletonMonoBehaviour<dbRank>.instance.GetRank2(nextRank);

            // The flag is set when both ranks exist and their basesize differs, or when only the
            // new rank exists with a basesize above 0. For example, basesize 4 then 5 sets user
            // flag 30. Nothing here ever clears it.
            bool isChecekBasesize = false;
            if( prevRankData != null && nextRankData != null ){
                if( prevRankData.basesize != nextRankData.basesize ){
                    isChecekBasesize = true;
                }
            } else if( prevRankData == null && nextRankData != null ){
                if( nextRankData.basesize > 0 ){
                    isChecekBasesize = true;
                }
            }

            if(isChecekBasesize == true ) {
                SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(30,true);
            }
        }

        /// <summary>
        /// Undoes Play's stamina update and render-queue raise.
        /// </summary>
        public static void OnEndPlay(int rank)
        {
            UI.UpdateStamina(false);
            UI.StopStaminaAnim();

            SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiTopStatus>();
            SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiTopStamina>();
        }

        public static bool IsPlay()
        {
            return SingletonMonoBehaviour<nguiMng>.instance.IsDispScene<euiRankUp>();
        }

        public static void OpenUnlock()
        {
            // The scene is displayed only when StartMissingScene returns an instance.
            var euiRankUpUnlock = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiRankUpUnlock>();
            if (euiRankUpUnlock != null)
            {
                euiRankUpUnlock.Disp();
            }
        }

        public static void CloseUnlock()
        {
            SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiRankUpUnlock>();
        }

        public static bool ExistsUnlock()
        {
            var euiRankUpUnlock = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUpUnlock>();
            return euiRankUpUnlock != null;
        }
    }
}
