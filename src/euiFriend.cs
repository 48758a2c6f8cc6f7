using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class euiFriend : euiScene
{
    // サーバーリクエスト
    private enum eRequest : int {
        LIST,           // フレンド一覧
        APPLY_LIST,     // 申請一覧
        APPLIED_LIST,   // 申請待ち一覧
        SEARCH,         // ユーザーコード検索
        APPLY,          // フレンド申請
        ACCEPT,         // 申請承認
        DECLINE,        // 申請拒否
        CANCEL,         // 申請取り下げ
        MAX
    }

    // 通信状態
    private enum eState : int {
        NONE,       // 他処理中
        CONNECT,    // 通信中
        FAILED,     // 失敗
    }

    /// <summary>
    /// The order must match the insertion order of m_TabList in Init. Code indexes m_TabList and
    /// m_BadgeUi directly with these values, and calls such as UpdateWinInfo(1) use the raw
    /// numbers: 0 LIST, 1 PENDING, 2 REQUEST.
    /// </summary>
    public enum eFRIEND_TAB : int {
        LIST,
        PENDING,
        REQUEST,
        SEARCH,
        MAX,
    }

    private enum eLIST_SORT : int {
        LEVEL,
        CLASS,
        /// <summary>
        /// MAX sits between the user-selectable sorts and the time sorts. OnTouchSort cycles
        /// SortIdx over 0..1 only, and m_SortLabel has exactly two entries, so TIME_REQ and
        /// TIME_PEN are reachable only from UpdateWinInfo.
        /// </summary>
        MAX,
        TIME_REQ,
        TIME_PEN,
    }

    private class TabInfo {
        public Transform tab;
        public Transform obj;
        public string anim;
        public int type = -1;
        public bool isList;
        public bool isActive;
        public euiFriendList listUi;
        public TabInfo(int type, Transform tab, Transform obj, string anim, bool isList, bool isActive) {
            this.type = type;
            this.tab = tab;
            this.obj = obj;
            this.anim = anim;
            this.isList = isList;
            this.isActive = isActive;
        }
    }

    private nguiObject m_FriendUi;
    private Transform mTrans;
    private euiKeyboard m_keyboard;
    private GameObject m_CurrentTab;
    private euiBadge[] m_BadgeUi;
    private string[] m_SortLabel;
    private int SortIdx;
    private List<TabInfo> m_TabList = new List<TabInfo>();

    private Dictionary<eRequest, eState> m_eStateList = new Dictionary<eRequest, eState>();
    private commFriendInfo m_FriendInfo = new commFriendInfo();     // フレンド一覧
    private List<commMember> m_RequestList = new List<commMember>();    // 申請一覧
    private List<commMember> m_PendingList = new List<commMember>();    // 申請待ち一覧
    private commMember m_UserInfo = new commMember();       // 検索でヒットした個別ユーザー詳細
    private IEnumerator m_DispWaitCor;      // 表示状態監視コルーチン

    public Action OnCloseUI;

    public Transform cachedTransform { get { return mTrans; } }
    /// <summary>
    /// True while any request is in flight. Every touch handler returns early on it, so at most one
    /// user action is sent at a time.
    /// </summary>
    private bool isConnect { get {
            foreach(eState state in m_eStateList.Values) {
                if( state == eState.CONNECT ) return true;
            }
            return false;
        }
    }
    /// <summary>
    /// A FAILED state stays until DispOffWait clears the dictionary. Only SceneMain checks this;
    /// later failures do not close the scene.
    /// </summary>
    private bool isSuccess { get {
            foreach(eState state in m_eStateList.Values) {
                if( state == eState.FAILED ) return false;
            }
            return true;
        }
    }

    protected override void FinalizeScene()
    {
        if (m_keyboard != null) {
            // The keyboard scene is ended here because it was added separately in AddInput.
            m_keyboard.EndScene();
        }
        // 今のフレンド申請一覧をインスタンスに反映する
        UpdatePendingFriendList();
        if (m_FriendInfo.friends != null) {
            SingletonMonoBehaviour<euiSceneMng>.instance.FriendList = new List<commMember>( m_FriendInfo.friends );
        }
        SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
        Unload();
        SystemUtil.RunFullGC();
    }

    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        isInit = false;
        Load();

        if (!m_FriendUi.isLoaded) yield return WaitLoadObject(m_FriendUi);
        for (int i = 0; i < (int)euiFriend.eFRIEND_TAB.MAX; ++i) {
            while(!m_BadgeUi[i].isLoaded) yield return null;
        }

        if (m_FriendUi.isError) {
            EndScene();
            yield break;
        }
        for (int i = 0; i < (int)euiFriend.eFRIEND_TAB.MAX; ++i)
        {
            if (m_BadgeUi[i].isError) {
                EndScene();
                yield break;
            }
        }

        // サーバー取得が必要なデータ
        for (int i = 0; i < (int)eRequest.MAX; ++i) {
            // Dictionary.Add throws if a key already exists, so this only works while the
            // dictionary is empty. The Request methods assign through the indexer, which
            // re-creates keys after the Clear in DispOffWait.
            m_eStateList.Add( (eRequest)i, eState.NONE );
        }
        RequestFriendInfo();
        RequestFriendApplyInfo();
        RequestFriendAppliedInfo();

        while( isConnect ) yield return null;
        if (!isSuccess) {
            EndScene();
            yield break;
        }

        // Init reads the fetched lists for badges and counts, so it must come after the requests
        // succeed.
        Init();
        isInit = true;
    }

    protected override void SetVisible( bool visible )
    {
        // Skipping unchanged visibility keeps DispWait from being started twice and the close path
        // from running twice.
        if (m_visible == visible) return;

        m_visible = visible;
        if (visible) {
            ChangeLoadPriority(m_FriendUi);
            for (int i = 0; i < (int)euiFriend.eFRIEND_TAB.MAX; ++i) {
                m_BadgeUi[i].ChangeLoadPriority(10);
            }
            if (m_DispWaitCor == null) {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else {
            if (m_DispWaitCor != null) {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            DispOffWait();
        }
    }

    private IEnumerator DispWait()
    {
        // 背面で表示されているUIを非表示状態しながら表示する
        nguiMng.instance.DispOffTopUI(this);
        nguiMng.instance.FadeOut(this);

        while( !isInit ) yield return null;

        // キーボード入力をクリア
        if (m_keyboard.GetValue() != null) {
            m_keyboard.SetValue( string.Empty );
        }

        uiUtil.PlayAnim(mTrans, "open");
        foreach( var item in m_TabList ) {
            if( item.isActive ) {
                uiUtil.PlayAnim(mTrans, "Friend_UI_Offset/Tab_Offset", item.anim);
                if( item.obj != null) uiUtil.SetActive(item.obj, true);
                if( item.isList ) {
                    item.listUi.UserList = GetUserList(item.type);
                    item.listUi.Disp();
                }
            }
        }
        m_keyboard.Disp();
        // Cleared at the end so the next SetVisible(true) starts a new coroutine.
        // SetVisible(false) stops it if it is still waiting.
        m_DispWaitCor = null;
    }

    private void DispOffWait()
    {
        // Clearing drops any FAILED marks as well. isConnect and isSuccess read only the states
        // present, so an empty dictionary counts as idle and successful.
        m_eStateList.Clear();

        // スクロールビューの表示リストを消す
        foreach( var item in m_TabList ) {
            if( item.isList ) item.listUi.EndScene();
        }

        uiUtil.PlayAnim(mTrans, "close");
        uiUtil.SetActive(mTrans, false); // 終了処理

        nguiMng.instance.FadeIn(this);

        nguiMng.instance.DispTopUI(this);
    }

    public override bool IsActive()
    {
        return uiUtil.IsActive(m_FriendUi);
    }

    private void Load()
    {
        // The prefab is loaded only once, but the badges are recreated on every call.
        if (m_FriendUi == null) m_FriendUi = LoadObject("Friend_UI_4");
        
        m_BadgeUi = new euiBadge[(int)eFRIEND_TAB.MAX];
        for (int i = 0; i < (int)eFRIEND_TAB.MAX; ++i) {
            m_BadgeUi[i] = AddLayout<euiBadge>();
            m_BadgeUi[i].Load();
        }
    }

    private void Unload()
    {
        DestroyObject( ref m_FriendUi );
        for (int i = 0; i < (int)eFRIEND_TAB.MAX; ++i) {
            m_BadgeUi[i].Unload();
            m_BadgeUi[i] = null;
        }
        if( m_TabList != null) {
            m_TabList.Clear();
            m_TabList = null;
        }
        if( m_FriendInfo.friends != null) {
            m_FriendInfo.friends.Clear();
            m_FriendInfo.friends = null;
        }
        if( m_RequestList != null) {
            m_RequestList.Clear();
            m_RequestList = null;
        }
        if( m_PendingList != null) {
            m_PendingList.Clear();
            m_PendingList = null;
        }
    }

    private void Init()
    {
        m_FriendUi.Instantiate( gameObject );
        Transform trans = mTrans = m_FriendUi.transform;
        // Kept hidden here; DispWait makes it visible once isInit is true.
        uiUtil.SetActive(trans, false); // 表示はDispWaitで

        FitWin(trans);

        // タブデータ
        TabInfo tab0 = new TabInfo(
            (int)eFRIEND_TAB.LIST,
            trans.FindChild("Friend_UI_Offset/Tab_Offset/Tab1"),
            trans.FindChild("Friend_UI_Offset/Tab1_Obj"),
            "tab1", true, true);
        m_TabList.Add( tab0 );

        TabInfo tab1 = new TabInfo(
            (int)eFRIEND_TAB.PENDING,
            trans.FindChild("Friend_UI_Offset/Tab_Offset/Tab2"),
            trans.FindChild("Friend_UI_Offset/Tab2_Obj"),
            "tab2", true, false);
        m_TabList.Add( tab1 );

        TabInfo tab2 = new TabInfo(
            (int)eFRIEND_TAB.REQUEST,
            trans.FindChild("Friend_UI_Offset/Tab_Offset/Tab3"),
            null,
            "tab3", true, false);
        m_TabList.Add( tab2 );

        TabInfo tab3 = new TabInfo(
            (int)eFRIEND_TAB.SEARCH,
            trans.FindChild("Friend_UI_Offset/Tab_Offset/Tab4"),
            trans.FindChild("Friend_UI_Offset/Tab4_Obj"),
            "tab4", false, false);
        m_TabList.Add( tab3 );

        // タブ初期化
        foreach( var item in m_TabList ) {
            if( item.isList ) {
                // Only list tabs get an euiFriendList view, sized from the list background frame
                // scaled by its local scale.
                euiFriendList view = nguiMng.instance.AddScene<euiFriendList>();
                view.TabType = item.type;
                EarthUISprite panelFrame = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Friend_UI_Offset/ListBack_set/Background_Main");
                Vector3 panelSize = Vector3.zero;
                panelSize.x = panelFrame.width  * panelFrame.transform.localScale.x;
                panelSize.y = panelFrame.height * panelFrame.transform.localScale.y;
                view.CreateList(panelSize);
                view.StartScene();
                item.listUi = view;
            }

            // The badge array is indexed by tab type, which needs type to stay below
            // eFRIEND_TAB.MAX.
            m_BadgeUi[item.type].Initialize(new Vector3(45f, 30f), item.tab);
            euiButton.AddTouchEvent(item.tab, OnTouchTab);
            uiUtil.InitAnim(trans, "Friend_UI_Offset/Tab_Offset", item.anim);
            if( item.obj != null) uiUtil.SetActive(item.obj, item.isActive);
            UpdateWinInfo(item.type);
            UpdateTabBadge(item.type);
        }
        // The first entry is LIST, the only tab created with isActive true.
        m_CurrentTab = m_TabList[0].tab.gameObject;
        euiButton.AddTouchEvent(trans, "Friend_UI_Offset/Close_Button", OnTouchBack);
        euiButton.SetBackButton(trans, "Friend_UI_Offset/Close_Button");
        euiButton.AddTouchEvent(trans, "Friend_UI_Offset/Tab1_Obj/Sort_Button/Btn_Sort", OnTouchSort);
        euiButton.AddTouchEvent(trans, "Friend_UI_Offset/Tab2_Obj/Btn_AllLeave", OnTouchAllNg);
        euiButton.AddTouchEvent(trans, "Friend_UI_Offset/Tab2_Obj/Btn_AllOk", OnTouchAllOk);
        euiButton.AddTouchEvent(trans, "Friend_UI_Offset/Tab4_Obj/Search_Win/Btn_Status", OnTouchSearch);

        // アニメーションを初期化
        uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close" });

        // キーボード入力クラスを用意
        m_keyboard = AddInput();

        // ソートラベルテーブル
        m_SortLabel = new string[]{ "SYS_SORT_LEVEL", "SYS_CLASS" };

        // テキスト
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab_Offset/Tab1/Tab_Label", "SYS_FRIEND_TAB_1");
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab_Offset/Tab2/Tab_Label", "SYS_FRIEND_TAB_2");
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab_Offset/Tab3/Tab_Label", "SYS_FRIEND_TAB_3");
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab_Offset/Tab4/Tab_Label", "SYS_FRIEND_TAB_4");
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab1_Obj/Sort_Button/Btn_Sort/Sort_Label", "SYS_SORT_LABEL"); // ソートラベル
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab1_Obj/Sort_Button/SortCategory_Label", m_SortLabel[SortIdx]);
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab2_Obj/Btn_AllLeave/label_Leave", "SYS_FRIEND_NG_ALL");     // 全解除
        uiUtil.SetLabelMsg(trans, "Friend_UI_Offset/Tab2_Obj/Btn_AllOk/label_Ok", "SYS_FRIEND_OK_ALL");           // 全承諾
    }

    private euiKeyboard AddInput()
    {
        euiKeyboard keyboard = nguiMng.instance.AddScene<euiKeyboard>();
        keyboard.StartScene();

        EarthUIButton btn = euiLayoutBase.FindComponent<EarthUIButton>(m_FriendUi.transform, "Friend_UI_Offset/Tab4_Obj/Search_Win/input_Name");
        btn.touchScale = 1;
        Transform tran = m_FriendUi.transform.FindChild("Friend_UI_Offset/Tab4_Obj/Search_Win");

        keyboard.Init(
            euiLayoutBase.FindComponent<BoxCollider>(tran, "input_Name"),
            euiLayoutBase.FindComponent<EarthUILabel>(tran, "input_Name/label_Input"));

        keyboard.DispOff();

        keyboard.SetKeyboardType(UIInput.KeyboardType.Default); // キーボードの表示タイプ
        keyboard.SetDefaultMsg(string.Empty);   // デフォルト表示
        keyboard.SetValue(string.Empty);        // テキスト初期値
        keyboard.SetHankakuZenkakuOnly( 1 );     // 半角、全角 0:全角のみ 1:半角のみ 2:両方OK
        keyboard.SetAlphabetSizeOnly( 1 );       // アルファベット大文字、小文字 0:大文字のみ 1:小文字のみ 2:両方OK
        keyboard.useAlphabet = true;             // アルファベット使用
        keyboard.useNumber = true;               // 数字使用
        keyboard.useKana = false;                // ひらがな、かたかな使用
        keyboard.useAnything = false;             // すべて
        // At most 10 characters, limited to letters and digits.
        keyboard.SetLimit( 10 );                 // 入力文字最大数

        // キーボードが表示されても操作できる対象をセットする
        tran = m_FriendUi.transform;
        keyboard.SetBtnKeyboardScene(tran, "Friend_UI_Offset/Close_Button");
        keyboard.SetBtnKeyboardScene(tran, "Friend_UI_Offset/Close_Button");
        keyboard.SetBtnKeyboardScene(tran, "Friend_UI_Offset/Tab1_Obj/Sort_Button/Btn_Sort");
        keyboard.SetBtnKeyboardScene(tran, "Friend_UI_Offset/Tab2_Obj/Btn_AllLeave");
        keyboard.SetBtnKeyboardScene(tran, "Friend_UI_Offset/Tab2_Obj/Btn_AllOk");
        keyboard.SetBtnKeyboardScene(tran, "Friend_UI_Offset/Tab4_Obj/Search_Win/Btn_Status");

        // Both callbacks share one handler. The search button is yellow only while the input is
        // non-empty.
        keyboard.SetInputCB(InputChangeCB);
        keyboard.SetChangeCB(InputChangeCB);

        ChangeSerthBtnColor(false);

        return keyboard;
    }

    private void InputChangeCB(bool inputNow, string msg = null, bool check = true)
    {
        if (msg == null) {
            ChangeSerthBtnColor(false);
            return;
        }

        if (msg.Length < 1) {
            ChangeSerthBtnColor(false);
            return;
        }
        ChangeSerthBtnColor(true);
    }

    // 検索ボタン
    private void ChangeSerthBtnColor(bool enable)
    {
        if (m_FriendUi == null)
        { return; }

        if (enable) {
            euiButton.SetSprite(m_FriendUi.transform, "Friend_UI_Offset/Tab4_Obj/Search_Win/Btn_Status", euiButton.eType.Yellow, true);
            euiButton.SetLabel(m_FriendUi.transform, "Friend_UI_Offset/Tab4_Obj/Search_Win/Btn_Status/label_Status", euiButton.eType.Yellow, true);
        }
        else {
            euiButton.SetSprite(m_FriendUi.transform, "Friend_UI_Offset/Tab4_Obj/Search_Win/Btn_Status", euiButton.eType.Gray, true);
            euiButton.SetLabel(m_FriendUi.transform, "Friend_UI_Offset/Tab4_Obj/Search_Win/Btn_Status/label_Status", euiButton.eType.Gray, true);
        }
    }

    private void FitWin(Transform trans)
    {
        trans.localPosition = new Vector3(0, 480);  // 基準:高さ480ドット目

        trans.FindChild("Friend_UI_Offset/Close_Button").localPosition = new Vector3(-0, -900);

        trans.FindChild("Friend_UI_Offset/Have_Info").localPosition = new Vector3(-168, -810);

        trans.FindChild("Friend_UI_Offset/Footer_Set").localPosition = new Vector3(0, -165);
        trans.FindChild("Friend_UI_Offset/Tab1_Obj").localPosition = new Vector3(0, -163);
        trans.FindChild("Friend_UI_Offset/Tab2_Obj").localPosition = new Vector3(0, -925);
        trans.FindChild("Friend_UI_Offset/Tab4_Obj").localPosition = new Vector3(0, -160);

        EarthUISprite panelFrame = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Friend_UI_Offset/ListBack_set/Background_Main");
        if (panelFrame != null) panelFrame.SetDimensions(panelFrame.width, 1335);

        EarthUISprite mainFrame = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Friend_UI_Offset/Window_Set/Friend_InsideWin");
        if (mainFrame != null) mainFrame.SetDimensions(mainFrame.width, 1420);
    }

    // UI情報テキスト
    public void UpdateWinInfo(int tabType)
    {
        // フレンド所持数
        uiUtil.SetLabelMsg(mTrans, "Friend_UI_Offset/Have_Info/Have_Label", "SYS_FRIEND_NUM");
        // num and max are inserted right before the SYS_NUM_2 label is set. Keep that order.
        msgMng.instance.InsertMsg("num", m_FriendInfo.friendCnt);
        msgMng.instance.InsertMsg("max", m_FriendInfo.maxFriendCnt);
        uiUtil.SetLabelMsg(mTrans, "Friend_UI_Offset/Have_Info/Num Label", "SYS_NUM_2");

        switch( (euiFriend.eFRIEND_TAB)tabType ) {
        case eFRIEND_TAB.LIST:
            break;

        case eFRIEND_TAB.PENDING:
            // The bulk buttons are enabled and coloured only when there is something pending, and
            // the list is re-sorted newest first.
            if( m_PendingList.Count != 0) {
                ExecSort( (int)eLIST_SORT.TIME_PEN );

                euiButton.SetTouchEventEnable(mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllLeave", true, true);
                euiButton.SetTouchEventEnable(mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllOk", true, true);
                euiButton.Set( mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllLeave", euiButton.eType.Red, true );
                euiButton.Set( mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllOk", euiButton.eType.Yellow, true );
            }
            else {
                euiButton.SetTouchEventEnable(mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllLeave", false, true);
                euiButton.SetTouchEventEnable(mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllOk", false, true);
                euiButton.Set( mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllLeave", euiButton.eType.Gray, true );
                euiButton.Set( mTrans, "Friend_UI_Offset/Tab2_Obj/Btn_AllOk", euiButton.eType.Gray, true );
            }
            break;

        case eFRIEND_TAB.REQUEST:
            m_BadgeUi[(int)eFRIEND_TAB.REQUEST].DispOff();
            if( m_RequestList.Count != 0) {
                ExecSort( (int)eLIST_SORT.TIME_REQ );
            }
            break;

        case eFRIEND_TAB.SEARCH:
            m_BadgeUi[(int)eFRIEND_TAB.SEARCH].DispOff();
            uiUtil.SetLabelText(mTrans, "Friend_UI_Offset/Tab4_Obj/ID_Win/label_ID", SingletonMonoBehaviour<dbUser>.instance.GetUser().userCode);
            break;
        }
    }

    // バッジ更新
    public void UpdateTabBadge(int tabType) {
        switch( (euiFriend.eFRIEND_TAB)tabType ) {
        case eFRIEND_TAB.LIST:
            int listCnt = 0;
            // The badge counts members whose userCode is not yet a key in
            // persistentData.newFriends. Example: 5 friends with 3 of their codes stored gives a
            // badge of 2.
            if( m_FriendInfo.friends.Count != 0) {
                foreach(commMember data in m_FriendInfo.friends) {
                    if( !SingletonMonoBehaviour<SessionMng>.instance.persistentData.newFriends.ContainsKey(data.userCode)) listCnt++;
                }
            }
            if( listCnt != 0) {
                m_BadgeUi[(int)eFRIEND_TAB.LIST].Disp();
                m_BadgeUi[(int)eFRIEND_TAB.LIST].count = listCnt;
            }
            else m_BadgeUi[(int)eFRIEND_TAB.LIST].DispOff();
            break;

        case eFRIEND_TAB.PENDING:
            int pendingCnt = 0;
            if( m_PendingList.Count != 0) {
                foreach(commMember data in m_PendingList) {
                    // Same rule as the LIST tab, using persistentData.newPending.
                    if( !SingletonMonoBehaviour<SessionMng>.instance.persistentData.newPending.ContainsKey(data.userCode)) pendingCnt++;
                }
            }
            if( pendingCnt != 0) {
                m_BadgeUi[(int)eFRIEND_TAB.PENDING].Disp();
                m_BadgeUi[(int)eFRIEND_TAB.PENDING].count = pendingCnt;
            }
            else m_BadgeUi[(int)eFRIEND_TAB.PENDING].DispOff();
            break;

        case eFRIEND_TAB.SEARCH:
            m_BadgeUi[(int)eFRIEND_TAB.SEARCH].DispOff();
            break;

        case eFRIEND_TAB.REQUEST:
            m_BadgeUi[(int)eFRIEND_TAB.REQUEST].DispOff();
            break;
        }
    }
    /* panel */

    // 画面閉じる
    private void OnTouchBack(GameObject obj)
    {
        if (isConnect) {
            return;
        }
        EndScene();
        if (OnCloseUI != null) {
            // The handler is cleared before it is invoked, so it runs at most once per set.
            Action action = OnCloseUI;
            OnCloseUI = null;
            action();
        }
    }

    // 並び順めくり
    private void OnTouchSort(GameObject obj)
    {
        if (isConnect) {
            return;
        }
        // Sorting applies only while the friend list tab is shown.
        if( !m_TabList[(int)eFRIEND_TAB.LIST].listUi.IsActive() ) return;

        SortIdx++;
        // Wraps over LEVEL and CLASS only. Example: SortIdx 1 becomes 2, then resets to 0.
        if(2 <= SortIdx){ SortIdx = 0; }

        if( m_FriendInfo.friends.Count != 0) {
            ExecSort(SortIdx);

            //リストを作り直して表示
            m_TabList[(int)eFRIEND_TAB.LIST].listUi.RemovePanelList();
            m_TabList[(int)eFRIEND_TAB.LIST].listUi.UpdatePanelList();
        }

        // ラベル変更
        uiUtil.SetLabelMsg(mTrans, "Friend_UI_Offset/Tab1_Obj/Sort_Button/SortCategory_Label", m_SortLabel[SortIdx]);
    }

    // リストタブ
    private void OnTouchTab(GameObject obj)
    {
        // Touching the current tab does nothing, so its list is not rebuilt.
        if (m_CurrentTab.gameObject == obj) {
            return;
        }
        if (isConnect) {
            return;
        }

        //キーボード入力をクリア
        if (m_keyboard.GetValue() != null) {
            m_keyboard.SetValue( string.Empty );
        }

        // Every tab is hidden and its badge refreshed first, then only the touched tab is re-shown
        // and its panels rebuilt from a fresh list.
        m_TabList.ForEach( item => {
            if( item.obj != null) uiUtil.SetActive(item.obj, false);
            item.isActive = false;
            if( item.isList ) item.listUi.DispOff();

            UpdateTabBadge(item.type);

            if( item.tab.gameObject == obj ) {
                uiUtil.PlayAnim(mTrans, "Friend_UI_Offset/Tab_Offset" , item.anim);
                if( item.obj != null) uiUtil.SetActive(item.obj, true);
                item.isActive = true;
                m_CurrentTab = item.tab.gameObject;

                UpdateWinInfo(item.type);

                // パネル作成
                if( item.isList ) {
                    item.listUi.RemovePanelList();
                    item.listUi.UserList = GetUserList(item.type);
                    item.listUi.Disp();
                }
            }
        });
    }
    
    // 全て解除
    private void OnTouchAllNg(GameObject obj)
    {
        if (isConnect) {
            return;
        }
        if( m_PendingList.Count == 0 ) return;

        List<string> idList = new List<string>();
        m_PendingList.ForEach( delegate(commMember data) {
            idList.Add( data.userCode );
        });

        // The local pending list is emptied immediately, independent of the decline result, and
        // the PENDING and LIST badges are refreshed from it.
        RequestFriendDecline(idList);

        //リストを作り直して表示
        m_TabList[(int)eFRIEND_TAB.PENDING].listUi.RemovePanelList();
        m_PendingList.Clear();

        UpdateWinInfo(1);
        UpdateTabBadge(1);
        UpdateTabBadge(0);

        m_TabList[(int)eFRIEND_TAB.PENDING].listUi.UpdatePanelList();
    }

    // 全て承認
    private void OnTouchAllOk(GameObject obj)
    {
        if( isConnect ) return;
        if( m_PendingList.Count == 0) return;

        List<string> idList = new List<string>();
        m_PendingList.ForEach( delegate(commMember data) {
            idList.Add( data.userCode );
        });
        RequestFriendAccept(idList);
    }

    // ユーザー検索
    private void OnTouchSearch(GameObject obj)
    {
        if (isConnect) {
            return;
        }
        string userCode = m_keyboard.GetValue();
        RequestSearchUserCode(userCode);
    }

    // Ok：無名
    public void OnTouchOk(GameObject obj)
    {
        if (isConnect) {
            return;
        }
        // The user code is read from the name of the button's great-grandparent, so the list row
        // hierarchy must keep that depth and naming. The pending list changes only after the
        // server answers.
        string userCode = obj.transform.parent.parent.parent.name;
        List<string> idList = new List<string>();
        idList.Add(userCode);
        RequestFriendAccept(idList);
    }

    // Ng：無名
    public void OnTouchNg(GameObject obj)
    {
        if (isConnect) {
            return;
        }
        // Same hierarchy rule as OnTouchOk. Unlike accept, the row is removed locally right after
        // the request is sent, whatever the server answers.
        string userCode = obj.transform.parent.parent.parent.name;
        List<string> idList = new List<string>();
        idList.Add(userCode);
        RequestFriendDecline(idList);

        commMember remove = new commMember(); 
        foreach( var item in m_PendingList ) {
            if( userCode == item.userCode ) {
                remove = item;
                break;
            }
        }
        // Same not-found rule as in RequestFriendCancel: removal happens only when a member with a
        // non-empty name matched.
        if( !string.IsNullOrEmpty(remove.name) ) {
            //リストを作り直して表示
            m_TabList[(int)eFRIEND_TAB.PENDING].listUi.RemovePanelList();
            m_PendingList.Remove(remove);
            UpdateWinInfo(1);
            UpdateTabBadge(1);
            UpdateTabBadge(0);
            m_TabList[(int)eFRIEND_TAB.PENDING].listUi.UpdatePanelList();
        }
    }

    // 取り消し：ユーザーコード
    public void OnTouchCancel(GameObject obj)
    {
        if (isConnect) {
            return;
        }
        // Cancel rows are one level shallower: the user code is the grandparent's name.
        string userCode = obj.transform.parent.parent.name;
        Earth.Dialog.Disp( "SYS_FRIEND_REQUEST_STOP_CONFIRM", "SYS_YES", "SYS_NO", delegate(bool yes) {
            if (yes) {
                RequestFriendCancel(userCode);
            }
        });
    }

    // リクエスト(申請)：ユーザーコード
    public void OnTouchRequest(GameObject obj)
    {
        if (isConnect) {
            return;
        }

        euiFriendPopup popup = nguiMng.instance.GetScene<euiFriendPopup>();
        if (popup != null) popup.EndScene();
        
        //キーボード入力をクリア
        if (m_keyboard.GetValue() != null) {
            m_keyboard.SetValue( string.Empty );
        }
        
        RequestFriendApply(m_UserInfo.userCode);
    }
    /* request */
    // フレンド一覧
    private void RequestFriendInfo()
    {
        m_eStateList[eRequest.LIST] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.FriendGetFriendInfo(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.LIST] = eState.NONE;
                    m_FriendInfo = SessionUtil.JsonToFriendGetFriendInfo(data);
                    ExecSort(SortIdx);
                }
                else {
                    m_eStateList[eRequest.LIST] = eState.FAILED;
                }
            });
    }

    // 申請一覧
    private void RequestFriendApplyInfo()
    {
        m_eStateList[eRequest.APPLY_LIST] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.FriendApplyList(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.APPLY_LIST] = eState.NONE;
                    m_RequestList = SessionUtil.JsonToFriendApplyList(data);
                }
                else {
                    m_eStateList[eRequest.APPLY_LIST] = eState.FAILED;
                }
            });
    }

    // 申請待ち一覧
    private void RequestFriendAppliedInfo()
    {
        m_eStateList[eRequest.APPLIED_LIST] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.FriendAppliedList(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.APPLIED_LIST] = eState.NONE;
                    m_PendingList = SessionUtil.JsonToFriendAppliedList(data);
                }
                else {
                    m_eStateList[eRequest.APPLIED_LIST] = eState.FAILED;
                }
            });
    }

    // ユーザー検索
    private void RequestSearchUserCode(string userCode)
    {
        if (string.IsNullOrEmpty(userCode)) {
            Earth.Dialog.Disp( "ERROR_FRIEND_0001");
            return;
        }

        // 自身のＩＤは検索できないようにする
        if (SingletonMonoBehaviour<dbUser>.instance.GetUserCode() == userCode) {
            Earth.Dialog.Disp( "HDQ-100-016");
            return;
        }

        m_eStateList[eRequest.SEARCH] = eState.CONNECT;

        // The popup opens before the request is sent and is filled in only once details arrive.
        euiFriendPopup scene = nguiMng.instance.AddMissingScene<euiFriendPopup>();
        if (scene != null) {
            scene.StartScene();
        }
        SingletonMonoBehaviour<SessionMng>.instance.FriendGetDetail(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.SEARCH] = eState.NONE;
                    // エラー応答ならポップアップを閉じてメッセージを表示
                    if (data.handling) {
                        nguiMng.instance.EndScene<euiFriendPopup>();
                        Earth.Dialog.Disp( data.response );
                    }

                    // リクエスト処理が成功なら詳細ポップアップを表示
                    else {
                        SessionUtil.JsonToFriendGetDetail(data, ref m_UserInfo);

                        if (scene != null) {
                            scene.PopupType = 1;
                            scene.UserInfo = m_UserInfo;
                            scene.Disp();
                        }
                    }
                }
                else {
                    nguiMng.instance.EndScene<euiFriendPopup>();
                    m_eStateList[eRequest.SEARCH] = eState.FAILED;
                }
            }, userCode);
    }

    // フレンド申請
    private void RequestFriendApply(string userCode)
    {
        // 申請一覧に存在する場合はエラー
        foreach( var item in m_RequestList ) {
            if( item.userCode == userCode) { 
                Earth.Dialog.Disp( "HDQ-100-020");
                return;
            }
        }

        m_eStateList[eRequest.APPLY] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.FriendApply(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.APPLY] = eState.NONE;
                    if (data.handling) {
                        Earth.Dialog.Disp( data.response);
                    }

                    // リクエスト処理が成功なら申請一覧に追加
                    else {
                        m_UserInfo.regDt = EarthUtil.NowUnixTime();
                        // The searched member is added with the current time as regDt, which
                        // places it first under CompareTime.
                        m_RequestList.Add(m_UserInfo);
                        m_FriendInfo.applyCnt++;

                        // The tab's view gets the same list instance that was just appended to.
                        m_TabList[(int)eFRIEND_TAB.REQUEST].listUi.UserList = m_RequestList;

                        // メッセージ：「あなたは○○さんにフレンド申請しました」
                        msgMng.instance.InsertMsg("name", m_UserInfo.name, eMsgKind.TEXT);
                        Earth.Dialog.Disp( "SYS_FRIEND_REQUEST_END");
                    }
                }
                else {
                    m_eStateList[eRequest.APPLY] = eState.FAILED;
                }
            }, userCode);
    }

    // 申請承認
    private void RequestFriendAccept(List<string> idList)
    {
        m_eStateList[eRequest.ACCEPT] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.FriendAccept(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.ACCEPT] = eState.NONE;
                    if (data.handling) {
                        Earth.Dialog.Disp( data.response);
                        return;
                    }
                    commFriendAccept accept = SessionUtil.JsonToFriendAccept(data);
                    if (accept.success.Count != 0) {
                        List<commMember> stack = new List<commMember>();
                        // Only IDs the server reports as accepted are moved. They are collected
                        // first because m_PendingList cannot be modified while it is being
                        // enumerated. Moved members get the current time as regDt.
                        foreach( string id in accept.success ) {
                            foreach( commMember item in m_PendingList ) {
                                if( id == item.userCode ) {
                                    item.regDt = EarthUtil.NowUnixTime();
                                    stack.Add(item);
                                    break;
                                }
                            }
                        }

                        // リストウィンドウから消去
                        m_TabList[(int)eFRIEND_TAB.PENDING].listUi.RemovePanelList();
                        foreach( commMember item in stack ) {
                            m_FriendInfo.friends.Add(item);
                            ++m_FriendInfo.friendCnt;
                            m_PendingList.Remove(item);
                        }

                        UpdateWinInfo(1);
                        UpdateTabBadge(1);
                        UpdateTabBadge(0);

                        // リストウィンドウ再構築
                        m_TabList[(int)eFRIEND_TAB.PENDING].listUi.UpdatePanelList();
                    }
                    if (accept.error.Count != 0) {
                        // Only the first error is shown, even when several IDs failed.
                        Earth.Dialog.Disp( accept.error[0]);
                    }
                }
                else {
                    m_eStateList[eRequest.ACCEPT] = eState.FAILED;
                }
            }, idList);
    }

    // 申請拒否
    private void RequestFriendDecline(List<string> idList)
    {
        m_eStateList[eRequest.DECLINE] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.FriendDecline(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.DECLINE] = eState.NONE;
                    if (data.handling) {
                        Earth.Dialog.Disp( data.response);
                        return;
                    }
                }
                else {
                    m_eStateList[eRequest.DECLINE] = eState.FAILED;
                }
            }, idList);
    }

    // 申請取り消し
    private void RequestFriendCancel(string userCode)
    {
        m_eStateList[eRequest.CANCEL] = eState.CONNECT;
        SingletonMonoBehaviour<SessionMng>.instance.FriendCancel(
            delegate(CommData data) {
                if (data.IsSuccess()) {
                    m_eStateList[eRequest.CANCEL] = eState.NONE;

                    string errStr = null;
                    if (data.handling) {
                        Earth.Dialog.Disp( data.response);
                        errStr = data.response;
                    }

                    // リストウィンドウから消去
                    commMember remove = new commMember();
                    foreach( var item in m_RequestList ) {
                        if( userCode == item.userCode ) {
                            remove = item;
                            break;
                        }
                    }
                    // A fresh commMember acts as the "not found" marker, and being found is judged
                    // by a non-empty name. A matching member with an empty name is left in the
                    // list.
                    if( !string.IsNullOrEmpty(remove.name) ) {
                        m_TabList[(int)eFRIEND_TAB.REQUEST].listUi.RemovePanelList();
                        m_RequestList.Remove(remove);

                        // applyCnt is decremented only on a clean cancel. With HDQ-100-025 the
                        // member moves to friends instead, and with other errors it is just
                        // dropped from the request list.
                        if ( string.IsNullOrEmpty(errStr)) {
                            --m_FriendInfo.applyCnt;
                            UpdateWinInfo(2);
                            m_TabList[(int)eFRIEND_TAB.REQUEST].listUi.UpdatePanelList();

                            // メッセージ：「フレンド申請を取り消しました」
                            Earth.Dialog.Disp( "SYS_FRIEND_REQUEST_STOP");
                        }
                        // ユーザーのフレンド申請が承認された場合、APIリクエストは失敗するが、
                        // ローカルで一時的にフレンドリストに追加
                        else if (errStr == "HDQ-100-025") {
                            m_FriendInfo.friends.Add(remove);
                            ++m_FriendInfo.friendCnt;
                            UpdateWinInfo(2);
                            UpdateTabBadge(2);
                            UpdateTabBadge(0);
                            m_TabList[(int)eFRIEND_TAB.REQUEST].listUi.UpdatePanelList();
                        }
                    }
                }
                else {
                    m_eStateList[eRequest.CANCEL] = eState.FAILED;
                }
            }, userCode);
    }

    // フレンドを解除
    private void RequestFriendByebye()
    {
        // This reads the member built by BuiltMembarWithServerInfo in DispPartyView.
        entityMember setMember = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, GAMEDEFINE.PARTY_MEMBER_MAX);
        if (setMember != null) {
            // Sent with no callback. The friend is removed locally at once, and the request takes
            // no part in the isConnect guard.
            SingletonMonoBehaviour<SessionMng>.instance.FriendByebye(null, setMember.userid);

            commMember remove = new commMember();
            foreach( var item in m_FriendInfo.friends ) {
                if( setMember.userid == item.userCode ) {
                    remove = item;
                    break;
                }
            }
            if( !string.IsNullOrEmpty(remove.name) ) {

                // リストウィンドウから消去
                m_TabList[(int)eFRIEND_TAB.LIST].listUi.RemovePanelList();
                m_FriendInfo.friends.Remove(remove);
                --m_FriendInfo.friendCnt;
                UpdateWinInfo(0);

                // リストウィンドウ再構築
                m_TabList[(int)eFRIEND_TAB.LIST].listUi.UpdatePanelList();
            }
        }
    }

    /// <summary>
    /// SEARCH returns null. It is only called for tabs with isList set, which excludes SEARCH.
    /// </summary>
    private List<commMember> GetUserList(int type)
    {
        List<commMember> list = null;
        switch( (eFRIEND_TAB)type ) {
        case eFRIEND_TAB.LIST:
            list = m_FriendInfo.friends;
            break;

        case eFRIEND_TAB.PENDING:
            list = m_PendingList;
            break;
        
        case eFRIEND_TAB.REQUEST:
            list = m_RequestList;
            break;
        }
        return list;
    }
    /* sort */

    // 並び替え実行

    // 特殊：classIdの0もすべて末尾に移動させてあります
    private void ExecSort(int sort)
    {
        switch( (eLIST_SORT)sort ) {
        case eLIST_SORT.LEVEL:
            m_FriendInfo.friends.Sort(CompareLevel);
            break;
        
        case eLIST_SORT.CLASS:
            // classId 0 entries are pulled out, the rest sorted, then the zeros are re-appended in
            // the order they had before the sort, because endList is a snapshot of that order.
            // Example: classIds [0,3,1,0,2] become [1,2,3,0,0].
            List<commMember> endList = new List<commMember>(m_FriendInfo.friends);
            foreach( commMember item in endList ) {
                if( item.classId == 0 ) m_FriendInfo.friends.Remove(item);
            }
            m_FriendInfo.friends.Sort(CompareClass);
            foreach( commMember item in endList ) {
                if( item.classId == 0 ) m_FriendInfo.friends.Add(item);
            }
            break;
        
        case eLIST_SORT.TIME_REQ:
            m_RequestList.Sort(CompareTime);
            break;
        
        case eLIST_SORT.TIME_PEN:
            m_PendingList.Sort(CompareTime);
            break;
        }
    }

    // LEVEL比較
    private static int CompareLevel( commMember commX, commMember commY)
    {
        int levelX = 0;
        entityLevel entX = SingletonMonoBehaviour<dbLevel>.instance.GetLevel((eCLASS)commX.classId, commX.exp);
        if (entX != null) {
            levelX = entX.level;
        }
        else {
            levelX = 1;
        }
        
        int levelY = 0;
        entityLevel entY = SingletonMonoBehaviour<dbLevel>.instance.GetLevel((eCLASS)commY.classId, commY.exp);
        if (entY != null) {
            levelY = entY.level;
        }
        else {
            levelY = 1;
        }

        // Higher level sorts first. A missing level entry counts as level 1. On equal levels the
        // smaller regDt comes first.
        if (levelX < levelY) {
            return 1;
        }
        else if (levelX > levelY) {
            return -1;
        }

        if ( commX.regDt > commY.regDt) {
            return 1;
        }
        else if ( commX.regDt < commY.regDt) {
            return -1;
        }

        return 0;
    }

    // CLASS比較
    private static int CompareClass( commMember commX, commMember commY)
    {
        // classId ascending, then smaller regDt first. An explicit tie-break is needed because
        // List.Sort is not stable.
        if( commX.classId < commY.classId) {
            return -1;
        }
        else if( commX.classId > commY.classId) {
            return 1;
        }

        if( commX.regDt > commY.regDt) {
            return 1;
        }
        else if( commX.regDt < commY.regDt) {
            return -1;
        }

        return 0;
    }

    // 時間比較
    private static int CompareTime( commMember commX, commMember commY)
    {
        // Larger regDt first, so the newest entries lead.
        if( commX.regDt > commY.regDt) {
            return -1;
        }
        else if( commX.regDt < commY.regDt) {
            return 1;
        }

        return 0;
    }
    /* Util */

    public IEnumerator DispPartyView(commMember data)
    {
        if (data == null) {
            yield break;
        }

        // 自分自身なら詳細表示しない
        if (SingletonMonoBehaviour<dbUser>.instance.GetUserCode() == data.userCode) {
            yield break;
        }

        // Touch is blocked while member data is built from the server info.
        nguiMng.instance.canTouch = false;
        if (data != null) {
            yield return CoroutineMng.Start(SingletonMonoBehaviour<dbMember>.instance.BuiltMembarWithServerInfo(1, GAMEDEFINE.PARTY_MEMBER_MAX ,data, false));
            entityMember setMember = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, 4);
            if (setMember != null) {
                // Whether the LIST tab's view is active is passed as the isFriend flag.
                bool isFriend = m_TabList[(int)eFRIEND_TAB.LIST].listUi.IsActive();
                Earth.PartyUI.MemberView.OpenFriend( setMember, isFriend
                                                                 , null
                                                                 , RequestFriendByebye );
            }
        }
        nguiMng.instance.canTouch = true;
    }

    public void SetPendingFriendList(List<commMember> list)
    {
        // The list is taken by reference, not copied.
        m_PendingList = list;
    }

    // 申請待ち一覧をホーム情報にも反映する
    private void UpdatePendingFriendList()
    {
        if (m_PendingList != null && euiSceneMng.instance.homeInfo != null) {
            // A copy is stored, so later changes to m_PendingList do not reach homeInfo.
            euiSceneMng.instance.homeInfo.friends = new List<commMember>(m_PendingList);
        }
    }
}
