/*
 * Lists one tab's users in a scrolling panel, one row per user. SceneMain loads the row prefab,
 * and once it has loaded, Init builds the list panel and an inactive template copy. isInit gates
 * everything after that point. Showing the scene starts DispWait, which waits for isInit and then
 * calls UpdatePanelList. Hiding the scene stops that wait and clears the rows. As rows scroll in
 * and out, the list panel calls OnDispIn and OnDispOut with 1-based indexes into UserList. A row's
 * root is renamed to the user code, and OnTouchPanel reads that name back to find the user.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// フレンド画面(euiFriend)の一覧。タブ毎に1つ作られ、UserListのユーザーを1人1パネルで並べる。
/// パネルのルートはユーザーコード名にする（euiFriendのボタン処理が親をたどって名前を読む）。
/// </summary>
public class euiFriendList : euiScene
{
    private nguiObject m_PanelUi;
    private euiListPanel m_listPanel;
    private List<commMember> m_UserList = new List<commMember>();
    /// <summary>
    /// This is the default clip size, and CreateList only replaces the stored value.
    /// CreateListPanel reads it during Init for the clip range. UpdatePanelList reads only its x
    /// for the row width, so a later call changes the width but not the clip.
    /// </summary>
    private Vector3 m_PanelSize = new Vector3(540f, 900f);
    /// <summary>
    /// This holds the running DispWait coroutine and is null when none is running, so SetVisible
    /// starts at most one.
    /// </summary>
    private IEnumerator m_DispWaitCor;

    // euiFriend.eFRIEND_TAB
    public int TabType = (int)euiFriend.eFRIEND_TAB.LIST;

    // 表示するユーザー（Disp/UpdatePanelListで反映）
    public List<commMember> UserList {
        // Assigning null stores an empty list, so Count and indexing in the row callbacks never
        // meet null.
        set { m_UserList = (value != null) ? value : new List<commMember>(); }
        get { return m_UserList; }
    }

    protected override void FinalizeScene()
    {
        Unload();
    }

    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        // isInit is cleared before loading so that DispWait and UpdatePanelList do nothing until
        // Init has finished.
        isInit = false;
        Load();

        if (!m_PanelUi.isLoaded) yield return WaitLoadObject(m_PanelUi);
        // A failed load ends the scene without running Init. m_listPanel then stays null, so
        // IsActive returns false and UpdatePanelList returns early.
        if (m_PanelUi.isError) {
            EndScene();
            yield break;
        }

        Init();
        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        // A repeated call with the same value does nothing, which also keeps a second DispWait
        // from starting.
        if (m_visible == visible) return;

        m_visible = visible;
        if (visible) {
            ChangeLoadPriority(m_PanelUi);
            if (m_DispWaitCor == null) {
                // Rows are not built here because Init may still be pending; DispWait builds them
                // once isInit is set.
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else {
            if (m_DispWaitCor != null) {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            // Hiding removes every row, and the rows are rebuilt from UserList the next time the
            // scene is shown.
            RemovePanelList();
        }
    }

    private IEnumerator DispWait()
    {
        while (!isInit) yield return null;

        UpdatePanelList();
        // Clearing the handle lets the next SetVisible(true) start a fresh wait.
        m_DispWaitCor = null;
    }

    public override bool IsActive()
    {
        if (m_listPanel == null) return false;
        if (m_listPanel.gameObject == null) return false;
        return m_listPanel.gameObject.activeSelf;
    }

    // 一覧の大きさ（euiFriendの一覧背景の大きさ）
    public void CreateList(Vector3 panelSize)
    {
        m_PanelSize = panelSize;
    }

    // 表示中のパネルを消す
    public void RemovePanelList()
    {
        if (m_listPanel != null) {
            m_listPanel.DispOff();
            m_listPanel.RemoveAll();
        }
    }

    // UserListでパネルを作り直して表示
    public void UpdatePanelList()
    {
        // Before Init, or after a failed load, this returns without building anything; when the
        // scene is shown, DispWait calls it again after isInit is set.
        if (!isInit || m_listPanel == null) return;

        m_listPanel.RemoveAll();
        if (m_UserList.Count != 0) {
            // One row type is registered per rebuild, m_PanelSize.x wide and 125 high, and Add
            // receives the user count. With 3 users, OnDispIn is called with indexes 1 to 3. An
            // empty UserList registers nothing.
            int goid = m_listPanel.Register(m_PanelUi.gameObject, new Bounds(new Vector3(0f, 0f), new Vector3(m_PanelSize.x, 125f)), OnDispIn, OnDispOut);
            m_listPanel.Add(goid, m_UserList.Count);
        }
        // The rows exist either way, but they are only shown and laid out while the scene is
        // visible.
        if (m_visible) {
            m_listPanel.Disp();
            m_listPanel.Reposition();
        }
    }

    private void Load()
    {
        if (m_PanelUi == null) m_PanelUi = LoadObject("Friend_request_List_UI_1");
    }

    private void Unload()
    {
        if (m_listPanel != null) {
            m_listPanel.Unload();
            m_listPanel = null;
        }
        DestroyObject(ref m_PanelUi);
        m_UserList = new List<commMember>();
    }

    private void Init()
    {
        CreateListPanel();

        // The instance made here stays inactive. Its minimum depth is set to the list's collider
        // depth plus one, which is 1 with the 0 set in CreateListPanel.
        m_PanelUi.Instantiate(gameObject);
        Transform trans = m_PanelUi.transform;
        uiUtil.SetActive(trans, false);
        if (m_listPanel != null) {
            uiUtil.SetDepthMin(trans, m_listPanel.colliderDepth + 1);
        }
    }

    private void CreateListPanel()
    {
        // 一覧背景(euiFriendのListBack_set/Background_Main)の位置に合わせる
        Vector3 center = Vector3.zero;
        // The clip centre is the euiFriend background's world position converted into this scene's
        // local space. If that scene or that child is missing, the centre stays at the origin.
        euiFriend friend = nguiMng.instance.GetScene<euiFriend>();
        if (friend != null && friend.cachedTransform != null) {
            Transform frame = friend.cachedTransform.FindChild("Friend_UI_Offset/ListBack_set/Background_Main");
            if (frame != null) {
                center = m_transform.InverseTransformPoint(frame.position);
            }
        }

        nguiListInfo info = new nguiListInfo();
        // The clip rectangle is the centre x and y plus the width and height from m_PanelSize, so
        // the default size gives 540 by 900.
        info.clipRange = new Vector4(center.x, center.y, m_PanelSize.x, m_PanelSize.y);
        info.softness = new Vector2(0f, 20f);
        info.movement = eNguiListMovement.Vertical;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.TopLeft;
        info.addPos = eNguiListAddPos.BottomRight;
        info.sortByIndex = true;
        info.xNum = 1;
        info.fitItem = false;
        info.scrollBar = true;

        // The object name carries TabType, so each tab's list gets its own name.
        m_listPanel = Earth.ListUI.Create<euiListPanel>("FriendList" + TabType, this.transform, info, renderQueue);
        m_listPanel.colliderDepth = 0;
    }

    private void OnDispIn(Transform trans, int index)
    {
        // Row indexes start at 1, so index 1 reads UserList[0]. Indexes below 1 or above Count are
        // ignored.
        if (trans == null) return;
        // indexは1から
        if (index < 1 || m_UserList.Count < index) return;

        commMember data = m_UserList[index - 1];
        // Renaming the row root to the user code lets OnTouchPanel, and euiFriend's handlers that
        // walk up to this transform, find the user.
        trans.name = data.userCode;

        euiFriend friend = nguiMng.instance.GetScene<euiFriend>();
        PersistentData persistent = SingletonMonoBehaviour<SessionMng>.instance.persistentData;

        uiUtil.SetActive(trans, "Offset/Friend_List/Zoom_Img", false);
        uiUtil.SetActive(trans, "Offset/ID_Set", false);

        bool isNew = false;
        switch ((euiFriend.eFRIEND_TAB)TabType) {
        case euiFriend.eFRIEND_TAB.LIST:        // フレンド：詳細表示のみ
            uiUtil.SetActive(trans, "Offset/Btn_Stop", false);
            uiUtil.SetActive(trans, "Offset/Btn_Request", false);
            // MarkSeen returns true only the first time a user code is recorded in the persistent
            // dictionary, so the New badge shows once per user and list.
            isNew = MarkSeen(persistent.newFriends, data.userCode);
            break;

        case euiFriend.eFRIEND_TAB.PENDING:     // 申請待ち：承認・拒否
            uiUtil.SetActive(trans, "Offset/Btn_Stop", false);
            uiUtil.SetActive(trans, "Offset/Btn_Request", true);
            uiUtil.SetActive(trans, "Offset/Btn_Request/Btn_Ok", true);
            uiUtil.SetActive(trans, "Offset/Btn_Request/Btn_Ng", true);
            uiUtil.SetLabelMsg(trans, "Offset/Btn_Request/Btn_Ok/label_Ok", "SYS_FRIEND_OK");
            euiButton.Set(trans, "Offset/Btn_Request/Btn_Ok", euiButton.eType.Yellow, true);
            euiButton.Set(trans, "Offset/Btn_Request/Btn_Ng", euiButton.eType.Red, true);
            if (friend != null) {
                euiButton.AddTouchEvent(trans, "Offset/Btn_Request/Btn_Ok", friend.OnTouchOk);
                euiButton.AddTouchEvent(trans, "Offset/Btn_Request/Btn_Ng", friend.OnTouchNg);
            }
            isNew = MarkSeen(persistent.newPending, data.userCode);
            break;

        // This tab never marks rows as seen, so isNew stays false and no New badge shows.
        case euiFriend.eFRIEND_TAB.REQUEST:     // 申請中：取り消し
            uiUtil.SetActive(trans, "Offset/Btn_Stop", true);
            uiUtil.SetActive(trans, "Offset/Btn_Request", false);
            euiButton.Set(trans, "Offset/Btn_Stop", euiButton.eType.Red, true);
            if (friend != null) {
                euiButton.AddTouchEvent(trans, "Offset/Btn_Stop", friend.OnTouchCancel);
            }
            break;
        }
        uiUtil.SetActive(trans, "Offset/Firend_New", isNew);

        // 登録日時
        if (data.regDt > 0) {
            // A regDt of 0 or below hides the date. Otherwise the value is read as Unix time and
            // formatted as year/month/day hour:minute.
            DateTime dt = EarthUtil.FromUnixTime(data.regDt);
            uiUtil.SetActive(trans, "Offset/Firend_Date", true);
            uiUtil.SetLabelText(trans, "Offset/Firend_Date/Date_Label", dt.ToString("yyyy/MM/dd HH:mm"));
        }
        else {
            uiUtil.SetActive(trans, "Offset/Firend_Date", false);
        }

        // ユーザー情報
        Transform container = trans.FindChild("Offset/Friend_List/List");
        if (container != null) {
            // The face image is loaded when the row appears and released in OnDispOut, so only
            // rows in view hold one.
            data.UpdateFaceImage();
            if (data.faceImage != null) {
                uiUtil.SetSprite(container, "Chara_Set/Chara_Img", data.faceImage, true);
            }
            uiUtil.SetLabelText(container, "Name_Label", data.name);
            uiUtil.SetLabelText(container, "Level_Label", GetLevel(data).ToString());
            Earth.Class.SetName(container, "job_Label", (eCLASS)data.classId);
        }

        // パネルタッチで詳細
        euiButton.AddTouchEvent(trans, "Offset/Friend_List", OnTouchPanel);

        // The row is activated only after all its fields are filled.
        uiUtil.SetActive(trans, true);
    }

    private void OnDispOut(Transform trans, int index)
    {
        if (trans == null) return;
        // This uses the same 1-based range check as OnDispIn, and an out-of-range index still
        // deactivates the row.
        if (0 < index && index <= m_UserList.Count) {
            m_UserList[index - 1].UnloadFaceImage();
        }
        uiUtil.SetActive(trans, false);
    }

    // 未確認なら確認済みにしてtrue（バッジの数から外れる）
    private static bool MarkSeen(Dictionary<string, bool> seen, string userCode)
    {
        // A null dictionary or an empty code counts as not new. A code already present returns
        // false. A new code is added with true and returns true, so a second call for the same
        // code returns false.
        if (seen == null || string.IsNullOrEmpty(userCode)) return false;
        if (seen.ContainsKey(userCode)) return false;
        seen.Add(userCode, true);
        return true;
    }

    private static int GetLevel(commMember data)
    {
        entityLevel ent = SingletonMonoBehaviour<dbLevel>.instance.GetLevel((eCLASS)data.classId, data.exp);
        // With no level entry for the class and experience, the level shown is 1.
        return (ent != null) ? ent.level : 1;
    }

    private void OnTouchPanel(GameObject obj)
    {
        // Offset/Friend_List → パネルのルート（ユーザーコード名）
        Transform root = obj.transform.parent.parent;
        // The user is found by the row root's name. If no user matches, or euiFriend is not open,
        // the touch does nothing.
        commMember data = m_UserList.Find(item => item.userCode == root.name);
        euiFriend friend = nguiMng.instance.GetScene<euiFriend>();
        if (data != null && friend != null) {
            CoroutineMng.Start(friend.DispPartyView(data));
        }
    }
}
