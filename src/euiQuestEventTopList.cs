/*
 * Builds a vertical, scrollable list with one panel per event chapter that can be shown, and lets
 * the player pick one chapter. SceneMain loads two UI prefabs and creates the list, then builds
 * the chapter panels and their paper and icon sprites. It waits for every sprite to load, then
 * sets up the empty-list label and finally sets isInit. When the scene is made visible, DispWait
 * waits for isInit, fills in each panel's names, badges and time info, and slides the queued
 * panels in one after another. A first touch records the chapter id and moves that panel to the
 * top, then OnEndAction receives the id. m_EventList (keyed by chapter id) and m_ViewList hold the
 * same EventPanel objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class euiQuestEventTopList : euiScene {
    nguiObject m_preLoadUi = null;
    nguiObject m_TextUi = null;
    /// <summary>
    /// Every sprite name requested through LoadSpriteAndAddList, without duplicates, so SceneMain
    /// can wait on each one and Unload can release them all.
    /// </summary>
    List<string> m_nguiSpriteList = new List<string>();

    private readonly string LimitPanel = "quest_paper_top4";
    private readonly string DayPanel = "quest_paper_top1";
    private readonly string GuerrillaPanel = "quest_paper_top5";

    private readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    nguiListPanel m_listPanel = null;

    /// <summary>
    /// Chapter picked by the first panel touch; zero means nothing has been picked yet, which
    /// OnTouchPanel uses to tell a first touch from later ones.
    /// </summary>
    int m_ChapterId;

    /// <summary>
    /// Receives m_ChapterId once the selected panel has finished its move to the top.
    /// </summary>
    public Action<int> OnEndAction;

    IEnumerator m_DispWaitCor = null;
    IEnumerator m_MoveWaitCor = null;

    /// <summary>
    /// Returns 0 before CreateList has run or after Unload has cleared the list.
    /// </summary>
    public int GetListPanelCount()
    {
        if (m_listPanel != null)
        {
            return m_listPanel.Count;
        }
        return 0;
    }

    Dictionary<int, EventPanel> m_EventList = new Dictionary<int, EventPanel>();
    /// <summary>
    /// Panels waiting to be revealed by DispWait, in the order they were added; DispWait empties
    /// the queue as it goes.
    /// </summary>
    Queue<EventPanel> m_ViewList = new Queue<EventPanel>();

    protected override void FinalizeScene()
    {
        Unload();
    }

    /// <summary>
    /// Both prefabs must finish loading without error before the list is built; if either one
    /// fails, the scene ends before isInit is ever set.
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        this.m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        isInit = false;

        Load();

        if (!m_preLoadUi.isLoaded) {
            yield return WaitLoadObject(m_preLoadUi);
        }
        if (!m_TextUi.isLoaded) {
            yield return WaitLoadObject(m_TextUi);
        }

        if(m_preLoadUi.isError) {
            EndScene();
            yield break;
        }
        if(m_TextUi.isError) {
            EndScene();
            yield break;
        }

        CreateList();

        if (m_listPanel != null) {
            LoadSpriteAndAddList(LimitPanel);
            LoadSpriteAndAddList(DayPanel);
            LoadSpriteAndAddList(GuerrillaPanel);
            LoadPanelAndAddList();

            // Loops over a copy so the waits are not affected if the tracked list changes in the
            // meantime.
            List<string> tmp = new List<string>(m_nguiSpriteList);
            foreach (string spr in tmp) {
                if (!IsLoadedSprite(spr)) {
                    yield return WaitLoadSprite(spr);
                }
            }
        }

        // Init runs only after all sprites have loaded, and setting isInit afterwards is what lets
        // a pending DispWait go on.
        Init();

        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        // Panels are hidden on every hide request, even when the scene is already invisible,
        // because this runs before the early return on an unchanged state.
        if (!visible) {
            foreach (EventPanel panel in m_EventList.Values) {
                uiUtil.SetActive(panel.nguiobj, false);
            }
        }
        if (m_visible == visible) {
            return;
        }
        m_visible = visible;

        if (visible) {
            this.ChangeLoadPriority(m_preLoadUi);
            // The null check keeps a second show from starting another display coroutine while one
            // is still waiting or revealing.
            if (m_DispWaitCor == null) {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        } else {
            // Stopping the move coroutine here can interrupt it only before it starts the tween,
            // since it clears its own field right after that.
            if (m_MoveWaitCor != null) {
                CoroutineMng.Stop(m_MoveWaitCor);
                m_MoveWaitCor = null;
            }
            if (m_DispWaitCor != null) {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            DispOffWait();
        }
    }

    private IEnumerator DispWait()
    {
        // SetVisible(true) can come before SceneMain has finished, so this waits frame by frame
        // until loading and Init are done.
        while (isInit == false) {
            yield return null;
        }

        if (m_listPanel != null) {
            // With no chapter panels, only the text label is shown; it is set up in Init with the
            // no-event message.
            if (m_listPanel.lists.Count == 0) {
                uiUtil.SetActive(m_TextUi.transform, true);
            } else {
                UpdateEventPanel();
                m_listPanel.Disp(false);
                uiUtil.SetActive(m_TextUi.transform, false);
            }
        }

        // Panels appear 0.1 s apart, so with three panels the last slide starts about 0.2 s after
        // the first. When IsBack is set, they appear at once with no tween. Because the queue is
        // drained here, a later show finds it empty and reveals no panel here.
        while(m_ViewList.Count > 0) {
            EventPanel panel = m_ViewList.Dequeue();
            if (IsBack == false) {
                uiUtil.SetActive(panel.nguiobj.transform, true);
                panel.tp.Play(true);
                yield return new WaitForSeconds(0.1f);
            } else {
                uiUtil.SetActive(panel.nguiobj.transform, true);
            }
        }

        // Clearing the field lets the next SetVisible(true) start a fresh coroutine.
        m_DispWaitCor = null;
    }
    private void DispOffWait() {
        if (m_listPanel != null) {
            m_listPanel.DispOff();
        }
    }

    public override bool IsActive()
    {
        return true;
    }

    public bool IsBack {
        get;
        set;
    }

    public bool IsMultiMode {
        get;
        set;
    }

    private void Load()
    {
        // The null checks keep a repeated call from loading a second copy of either prefab.
        if (m_preLoadUi == null) {
            m_preLoadUi = LoadObject("Quest_Top_Select");
        }
        if (m_TextUi == null) {
            m_TextUi = LoadObject("Quest_Info_Label");
        }
    }

    void Unload()
    {
        UnloadSprites(ref m_nguiSpriteList);
        DestroyObject(ref m_preLoadUi);

        DestroyObject(ref m_TextUi);

        // Every panel object is destroyed before the dictionary is dropped.
        if (m_EventList != null) {
            foreach (EventPanel panel in m_EventList.Values) {
                DestroyObject(ref panel.nguiobj);
            }
            m_EventList.Clear();
            m_EventList = null;
        }

        if (m_listPanel != null) {
            m_listPanel.Unload();

        }
        m_listPanel = null;
    }


    void LoadSpriteAndAddList(string spritename)
    {
        if (String.IsNullOrEmpty(spritename) == false) {
            if (m_nguiSpriteList == null) {
                m_nguiSpriteList = new List<string>();
            }
            if (m_nguiSpriteList.Contains(spritename) == false) {
                // The duplicate check means each sprite is loaded and tracked once, even when
                // several chapters share an image.
                LoadSprite(spritename, 10);
                m_nguiSpriteList.Add(spritename);
            }
        }
    }

    void LoadPanelAndAddList()
    {
        // IsMultiMode decides whether the single or the multi event source is queried, so it has
        // to be set before SceneMain runs.
        List<int> evList = (IsMultiMode == false) ? SingletonMonoBehaviour<dbQuestUser>.instance.GetDispEvent() : SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiEvent();
        foreach (var chapterId in evList) {
            entityChapterMast cpData = SingletonMonoBehaviour<dbChapterMast>.instance.Get((int)eCHAPTER.EVENT, chapterId);
            // A chapter is skipped when it has no chapter master entry, no quest list, or no quest
            // within its period.
            if (cpData == null) {
                continue;
            }

            List<entityQuestUser> list = (IsMultiMode == false) ? SingletonMonoBehaviour<dbQuestUser>.instance.GetDispEvent(chapterId) : SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiEvent(chapterId);
            if (list == null) {
                continue;
            }

            if (IsEnableChapterPanel(list) == false) {
                continue;
            }

            // Each panel gets its own instance of the prefab, named after its chapter id by the
            // EventPanel constructor.
            EventPanel item = new EventPanel(LoadObject("Quest_Top_Select"), this.gameObject, cpData);
            uiUtil.SetActive(item.nguiobj, false);

            LoadSpriteAndAddList(cpData.imageFilename);

            UIWidget bgWidget = item.trans.FindChild("Offset/Btn_Offset").GetComponent<UIWidget>();
            // The depth is based on the button background's depth plus one.
            uiUtil.SetDepth(item.trans, bgWidget.depth + 1);

            euiButton.AddTouchEvent(item.trans, "Offset/Btn_Offset", OnTouchPanel);
            // Each item takes a 500 by 140 slot, shifted 5 units left, in the one-column list.
            Bounds bounds = new Bounds(new Vector3(-5, 0), new Vector3(500, 140));
            m_listPanel.Add(item.nguiobj.gameObject, bounds, 0);

            m_EventList.Add(cpData.chapterId, item);
            m_ViewList.Enqueue(item);
        }
        // Reposition must come before the tweens below, because each tween ends at the laid-out
        // local position read after it.
        m_listPanel.Reposition();

        if (!IsBack) {
            foreach (EventPanel data in m_EventList.Values) {
                // Each panel slides in from x = 600 to its list position over 0.5 s; DispWait
                // plays the tween when it reveals the panel.
                data.tp = TweenPosition.Begin(data.nguiobj.gameObject, 0.5f, data.trans.localPosition);
                data.tp.tweenGroup = 0;
                data.tp.from = new Vector3(600, data.trans.localPosition.y, 0);
                data.tp.method = UITweener.Method.EaseInOut;
                data.tp.style = UITweener.Style.Once;
            }
        }
    }

    void Init()
    {
        // The label is instantiated under this scene, hidden, and shown only by DispWait when the
        // list is empty.
        m_TextUi.Instantiate(this.gameObject);

        Transform trans = m_TextUi.transform;
        
        uiUtil.SetActive(trans, false);
        uiUtil.InitAnim(trans, new[] { "open", "close", "idle_out" });

        uiUtil.SetLabelMsg(trans, "Offset/Label", "SYS_QST_NOTHING_EVENT");
    }

    void CreateList()
    {
        nguiListInfo info = new nguiListInfo();
        // In multi mode the clip range is 50 units shorter (570 instead of 620) and has y 25
        // higher (20 instead of -5).
        if (IsMultiMode) {
            info.clipRange = new Vector4(-5f, 20f, 510f, 570f);
        } else {
            info.clipRange = new Vector4(-5f, -5f, 510f, 620f);
        }
        info.softness = new Vector2(0, 20);
        info.movement = eNguiListMovement.Vertical;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.Top;

        info.addPos = eNguiListAddPos.BottomRight;
        info.sortByIndex = true;
        info.xNum = 1;
        info.fitItem = false;
        info.scrollBar = true;
        m_listPanel = Earth.ListUI.Create("QuestEventTopList", this.transform, info);
        m_listPanel.colliderDepth = 0;
    }

    void UpdateEventPanel()
    {
        // Every panel is reset to a single name and explain line first, and the optional labels
        // are then switched off.
        foreach(var panel in m_EventList.Values) {
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name1", true);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name2", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name2S", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name3", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name3S", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/ExLabel1", true);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/ExLabel2", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Term_Info", true);

            uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Icon", panel.entity.imageFilename);
            uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/Quest_Name1", panel.entity.msgidName);
            uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/ExLabel1", panel.entity.msgidText);

            // A chapter whose quest list is now null keeps the names set above but gets no badge
            // or time info.
            var list = (IsMultiMode == false) ? SingletonMonoBehaviour<dbQuestUser>.instance.GetDispEvent(panel.entity.chapterId) : SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiEvent(panel.entity.chapterId);
            if (list == null) {
                continue;
            }

            bool isNew = false;
            bool isClear = false;
            int compCnt = 0;
            int listCnt = list.Count;
            // The loop stops at the first quest with a receive notice, so a chapter marked New
            // never also counts as cleared. With three COMPLETE quests and no notices, compCnt
            // reaches 3, which equals listCnt, so Clear is shown.
            foreach (var evData in list) {
                if (evData.IsNotice(eQUEST_NOTICE.RECEIVE)) {
                    isNew = true;
                    break;
                }
                if (evData.progress == eQUEST_PROGRESS.COMPLETE) {
                    compCnt++;
                }
            }
            if (list.Count > 0 && compCnt == listCnt) {
                isClear = true;
            }
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/New", isNew);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Clear", isClear);

            // The time info comes from the display master of the chapter's first quest; without
            // it, Term_Info is hidden.
            var evDispMast = SingletonMonoBehaviour<dbQuestDispMast>.instance.Get(list[0].mQuest.id);
            if (evDispMast == null) {
                uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Term_Info", false);
                continue;
            }

            switch ((eQUEST_SUBCATEGORY)panel.entity.subCategory) {
            case eQUEST_SUBCATEGORY.LIMIT:
                // endDt is taken as seconds after the Unix epoch in UTC and shown in local time;
                // for example, 86400 gives 2 January 00:00 UTC before that conversion. The "00"
                // format pads each part, so 5 becomes "05".
                DateTime time = UnixEpoch.AddSeconds(evDispMast[0].endDt).ToLocalTime();
                SetEventPaner(panel.trans, LimitPanel, new nguiColor(74, 8, 102), time.Month.ToString("00"), time.Day.ToString("00"), time.Hour.ToString("00"), time.Minute.ToString("00"));
                break;
            case eQUEST_SUBCATEGORY.DAY:
                {
                    DateTime _now = EarthUtil.NowDateTime();
                    // Daily events start today at startHour:startMinute and end termMinute later.
                    // For example, a 22:30 start with 120 minutes ends at 00:30 the next day, so h
                    // is "00" and i is "30".
                    DateTime _start = new DateTime(_now.Year, _now.Month, _now.Day, evDispMast[0].startHour, evDispMast[0].startMinute, 0);
                    DateTime _end = _start.AddMinutes(evDispMast[0].termMinute);
                    SetEventPaner(panel.trans, DayPanel, new nguiColor(7, 86, 101), null, null, _end.Hour.ToString("00"), _end.Minute.ToString("00"));
                }
                break;
            case eQUEST_SUBCATEGORY.GUERRILLA:
                {
                    DateTime _now = EarthUtil.NowDateTime();
                    DateTime _start = new DateTime(_now.Year, _now.Month, _now.Day, evDispMast[0].startHour, evDispMast[0].startMinute, 0);
                    DateTime _end = _start.AddMinutes(evDispMast[0].termMinute);
                    SetEventPaner(panel.trans, GuerrillaPanel, new nguiColor(26, 86, 7), null, null, _end.Hour.ToString("00"), _end.Minute.ToString("00"));
                    // Guerrilla panels get the paper and colours, but their time info is hidden
                    // right after.
                    uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Term_Info", false);
                }
                break;
            default:
                break;
            }
        }
    }

    /// <summary>
    /// Each non-empty part is inserted under its one-letter key into the message manager before the
    /// label message is set below. Passing null for m and d, as the daily and guerrilla cases do,
    /// picks the short layout.
    /// </summary>
    void SetEventPaner(Transform trans, string sprName, nguiColor color, string m, string d, string h, string i)
    {
        uiUtil.SetSprite(trans, "Offset/Btn_Offset/Paper", sprName);
        uiUtil.SetSprite(trans, "Offset/Btn_Offset/Paper_Dark", sprName);
        uiUtil.SetLabelColor(trans, "Offset/Btn_Offset/Quest_Name1", color);
        uiUtil.SetLabelColor(trans, "Offset/Btn_Offset/ExLabel1", color);
        if (!String.IsNullOrEmpty(m)) {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", m, eMsgKind.NONE);
        }
        if (!String.IsNullOrEmpty(d)) {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("d", d, eMsgKind.NONE);
        }
        if (!String.IsNullOrEmpty(h)) {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("h", h, eMsgKind.NONE);
        }
        if (!String.IsNullOrEmpty(i)) {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("i", i, eMsgKind.NONE);
        }

        // With no month or day, the window is moved to x = 74 and narrowed to 340, the label is
        // narrowed to 130, and the short message id is used.
        if (String.IsNullOrEmpty(m) && String.IsNullOrEmpty(d)) {
            Transform window = trans.FindChild("Offset/Btn_Offset/Term_Info/Window");
            if (window != null) {
                window.localPosition = new Vector3(74f, 0f, 0f);
                EarthUISprite sprite = euiLayoutBase.FindComponent<EarthUISprite>(window, null);
                if (sprite != null) {
                    sprite.SetDimensions(340, sprite.height);
                }
            }
            Transform label = trans.FindChild("Offset/Btn_Offset/Term_Info/Label");
            if (label != null) {
                label.localPosition = new Vector3(76f, 6f, 0f);
                EarthUILabel uilabel = euiLayoutBase.FindComponent<EarthUILabel>(label, null);
                if (uilabel != null) {
                    uilabel.SetDimensions(130, uilabel.height);
                }
                uiUtil.SetLabelMsg(label, "SYS_QST_TIME_LIMIT_SHORT");
            }

        } else {
            uiUtil.SetLabelMsg(trans, "Offset/Btn_Offset/Term_Info/Label", "SYS_QST_TIME_LIMIT");
        }
    }

    void OnTouchPanel(GameObject obj)
    {
        if (m_ChapterId == 0) {
            // The touched button sits at Offset/Btn_Offset, so its grandparent is the panel root,
            // whose name the EventPanel constructor set to the chapter id.
            m_ChapterId = int.Parse(obj.transform.parent.parent.name);
            EventPanel panel = null;
            if (m_EventList.TryGetValue(m_ChapterId, out panel)) {
                if (m_MoveWaitCor == null) {
                    m_MoveWaitCor = MoveWait(panel);
                    CoroutineMng.Start(m_MoveWaitCor);
                }
            }

        } else {
            // Once a chapter has been picked, further touches go to euiQuest as a back action,
            // except in its two multi display modes.
            euiQuest quest = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuest>();
            if (quest != null) {
                if (quest.DispMode == euiQuest.eDispMode.MultiTop || quest.DispMode == euiQuest.eDispMode.MultiEventTop) {
                    return;
                }
                quest.OnTouchBack(obj);
            }
        }
    }

    IEnumerator MoveWait(EventPanel panel)
    {
        // The panel is re-parented to this scene with its world position kept, so it leaves the
        // list's clipping without jumping; the list is then hidden.
        Vector3 tmp = panel.trans.position;
        uiUtil.SetParent(panel.trans, this.trans);
        panel.trans.position = tmp;

        m_listPanel.DispOff();

        // The panel is turned off and on again and one frame is awaited before its local position
        // is read for the tween.
        uiUtil.SetActive(panel.trans, false);
        uiUtil.SetActive(panel.trans, true);
        yield return new WaitForEndOfFrame();

        uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/New", false);
        uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Clear", false);

        // The panel moves from where it is now to y = 330 over 0.3 s, and OnMoveFinishedPanel runs
        // when the tween ends.
        panel.tp = TweenPosition.Begin(panel.nguiobj.gameObject, 0.3f, new Vector3(panel.trans.localPosition.x, 330f, 0f));
        panel.tp.tweenGroup = 0;
        panel.tp.from = panel.trans.localPosition;
        panel.tp.method = UITweener.Method.EaseInOut;
        panel.tp.style = UITweener.Style.Once;
        panel.tp.AddOnFinished(new EventDelegate(OnMoveFinishedPanel));
        panel.tp.Play(true);

        m_MoveWaitCor = null;
    }
    void OnMoveFinishedPanel() {
        if (OnEndAction != null) {
            OnEndAction.Invoke(m_ChapterId);
        }
    }

    /// <summary>
    /// Shows the panel for a chapter again; unknown ids are ignored.
    /// </summary>
    public void SetPanelActive(int chapterId)
    {
        EventPanel panel = null;
        if (m_EventList.TryGetValue(chapterId, out panel)) {
            uiUtil.SetActive(panel.nguiobj, true);
        }
    }

    /// <summary>
    /// A chapter is listed if at least one of its quests is within its period; an empty list gives
    /// false.
    /// </summary>
    bool IsEnableChapterPanel(List<entityQuestUser> list)
    {
        foreach (var data in list) {
            if (data.mQuest.isWithinThePeriod) {
                return true;
            }
        }
        return false;
    }

    #region EventPanel
    /// <summary>
    /// Holds the instantiated prefab of one chapter, its transform, the slide tween created for it,
    /// and its chapter master row.
    /// </summary>
    class EventPanel
    {
        public nguiObject nguiobj;
        public Transform trans;
        public TweenPosition tp;
        public entityChapterMast entity;

        public EventPanel(nguiObject nguiobj, GameObject obj, entityChapterMast entity)
        {
            this.nguiobj = nguiobj;
            this.nguiobj.Instantiate(obj);
            this.trans = this.nguiobj.transform;
            // OnTouchPanel parses this name back into the chapter id.
            this.trans.gameObject.name = entity.chapterId.ToString();
            this.entity = entity;
        }
    }
    #endregion
}
