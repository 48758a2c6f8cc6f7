/*
 * Shows a window after a multiplayer battle listing the other human players, each on a panel with
 * a button that sends a friend request, above message text built from a contact count and bonus.
 * SceneMain loads the window and panel prefabs and builds the window. SetVisible(true) starts
 * DispWait, which waits for isInit and then builds one panel per distinct remote non-NPC player
 * under the window's Offset. Players already in the friend list get a greyed Ok button. Ok starts
 * one request coroutine at a time; while it runs, both Ok and Next are ignored, and Next calls
 * OnRequestEndAction and ends the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Earth.BattleUI.ResultInternal;


public class euiBattleResultFirstContact : euiScene
{
    private nguiObject m_ContactUi;
    private Transform transContact;
    
    private nguiObject m_prePanelUi;
    /// <summary>
    /// Holds one slot per panel, sized by PARTY_PLAYER_MEMBER_MAX. LoadAndUpdatePanel fills it in
    /// order by the count of panels built so far.
    /// </summary>
    private nguiObject[] m_PanelList = new nguiObject[GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX];
    /// <summary>
    /// Filled with the friend list's user codes in Init, and used to grey the Ok button of existing
    /// friends.
    /// </summary>
    private List<string> m_UserCodeList = new List<string>();

    /// <summary>
    /// Taken from the euiMulti scene when that scene exists. Otherwise it stays null and
    /// m_ContactCnt stays 0, which hides the text window.
    /// </summary>
    private List<string> m_ContactUserList;
    private int m_ContactCnt;
    private int m_ContactBonus;

    /// <summary>
    /// Non-null while a DispWait run is pending. SetVisible uses it to avoid starting a second run
    /// and to stop the pending one on hide.
    /// </summary>
    private IEnumerator m_DispWaitCor;
    /// <summary>
    /// Non-null while a friend request runs, and acts as the lock checked by both touch handlers.
    /// </summary>
    private IEnumerator m_RequestCor;
    public System.Action OnRequestEndAction;


    protected override void FinalizeScene()
    {
        Unload();
    }

    /// <summary>
    /// If either load reports an error, the end callback runs and the scene ends without Init, so
    /// isInit stays false.
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        isInit = false;

        Load();

        if (!m_ContactUi.isLoaded) { yield return WaitLoadObject(m_ContactUi); }
        if (!m_prePanelUi.isLoaded) { yield return WaitLoadObject(m_prePanelUi); }

        if (m_ContactUi.isError) {
            if (OnRequestEndAction != null) { OnRequestEndAction(); }
            EndScene();
            yield break;
        }
        if (m_prePanelUi.isError) {
            if (OnRequestEndAction != null)
            {
                OnRequestEndAction();
            }
            EndScene();
            yield break;
        }
        
        Init();

        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        // Repeated calls with the current visibility are ignored.
        if (m_visible == visible) { return; }
        m_visible = visible;

        if (visible)
        {
            this.ChangeLoadPriority(m_ContactUi);
            this.ChangeLoadPriority(m_prePanelUi);
            
            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else
        {
            // Hiding stops a pending DispWait before it builds panels, then hides the window and
            // fades in.
            if (m_DispWaitCor != null)
            {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }

            DispOffWait();
        }
    }

    private IEnumerator DispWait()
    {
        SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);

        // Panels are parented under transContact, which Init sets, so the coroutine polls isInit
        // once per frame first.
        while (!isInit) { yield return null; }

        // Any open stamp window is dismissed before the panels and window appear.
        var stampWindowUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiStampWindow>();
        if (stampWindowUI != null)
        {
            stampWindowUI.DispOff();
        }

        LoadAndUpdatePanel();

        uiUtil.SetActive(transContact, true);

        // Clearing the handle lets a later show start DispWait again.
        m_DispWaitCor = null;
    }

    private void DispOffWait()
    {
        uiUtil.SetActive(transContact, false);

        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
    }


    public override bool IsActive()
    {
        return uiUtil.IsActive(m_ContactUi);
    }

    private void Load()
    {
        if (m_ContactUi == null) { m_ContactUi = LoadObject("Multi_Result_Friend_UI"); }
        if (m_prePanelUi == null) { m_prePanelUi = LoadObject("Friend_request_List_UI_1"); }
    }

    private void Unload()
    {
        DestroyObject(ref m_ContactUi);
        DestroyObject(ref m_prePanelUi);

        DestroyObjects(ref m_PanelList);

        if (m_UserCodeList != null)
        {
            m_UserCodeList.Clear();
            m_UserCodeList = null;
        }
    }

    private void Init()
    {
        // The window starts hidden at y 280, with its animations starting from idle_out.
        m_ContactUi.Instantiate(gameObject);
        Transform trans = transContact = m_ContactUi.transform;

        uiUtil.SetActive(trans, false);

        trans.localPosition = new Vector3(0.0f, 280.0f);

        euiButton.AddTouchEvent(trans, "Offset/Btn_Next", OnTouchNext);

        uiUtil.InitAnim(trans, "idle_out", "open", "close");

        // フレンドリスト作成
        foreach (commMember member in SingletonMonoBehaviour<euiSceneMng>.instance.FriendList)
        {
            m_UserCodeList.Add(member.userCode);
        }
        
        var multiScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
        if (multiScene != null)
        {
            m_ContactUserList = multiScene.firstContactUser;
            // Keeps both the list itself, for marking panels, and its count for the message.
            m_ContactCnt = multiScene.firstContactUser.Count;
            m_ContactBonus = multiScene.firstContactBonus;
        }


        uiUtil.SetLabelMsg(trans, "Offset/Head_Offset/Head_Label", "SYS_MULTI_FIRST_CONTACT");
        // With no contacts the text window is hidden. Otherwise num and num2 are registered with
        // msgMng before the label message is set, so that message can use them.
        if (m_ContactCnt == 0)
        {
            uiUtil.SetActive(trans, "Offset/Txt_Window", false);
        }
        else
        {
            uiUtil.SetLabelMsg(trans, "Offset/Txt_Window/Bonus_Window/Bonus_Txt", "SYS_MULTI_FIRST_CONTACT_BONUS");

            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_ContactCnt);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2", m_ContactBonus);
            uiUtil.SetLabelMsg(trans, "Offset/Txt_Window/Label_Txt", "SYS_MULTI_FIRST_CONTACT_TEXT");
        }
    }


    /// <summary>
    /// Skips the local user, NPCs and user codes already handled. Only kept players advance idx, so
    /// panels stack without gaps; for example, three remote humans plus an NPC give indexes 0 to 2.
    /// </summary>
    private void LoadAndUpdatePanel()
    {
        var userCode = SingletonMonoBehaviour<dbUser>.instance.GetUserCode();

        List<string> tmpUserList = new List<string>();

        int idx = 0;
        var playerList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
        foreach (PlayerInfo player in playerList.Values)
        {
            if (player.userCode == userCode)
            {
                continue;
            }

            if (player.npc)
            {
                continue;
            }
            if (tmpUserList.Contains(player.userCode))
            {
                continue;
            }

            m_PanelList[idx] = LoadPanel(idx);
            // The panel root is named with the user code. OnTouchOk reads that name back three
            // parents above Btn_Ok (Btn_Request, Offset, panel root).
            m_PanelList[idx].transform.name = player.userCode;
            
            UpdatePanel(m_PanelList[idx].transform, player);

            idx++;

            tmpUserList.Add(player.userCode);
        }

        tmpUserList.Clear();
        tmpUserList = null;
    }


    // パネル1つ分のnguiObject作成
    private nguiObject LoadPanel(int idx)
    {
        nguiObject ui = LoadObject("Friend_request_List_UI_1");
        ui.Instantiate(gameObject);
        Transform trans = ui.transform;

        uiUtil.SetActive(trans, true);

        // Hides the parts of the shared prefab not used here. UpdatePanel re-enables Firend_New
        // for contact users.
        uiUtil.SetActive(trans, "Offset/Btn_Stop", false);
        uiUtil.SetActive(trans, "Offset/Btn_Request/Btn_Ng", false);
        uiUtil.SetActive(trans, "Offset/Firend_Date", false);
        uiUtil.SetActive(trans, "Offset/Firend_New", false);
        uiUtil.SetActive(trans, "Offset/Friend_List/Zoom_Img", false);
        uiUtil.SetActive(trans, "Offset/ID_Set", false);

        euiButton.AddTouchEvent(trans, "Offset/Btn_Request/Btn_Ok", OnTouchOk);

        euiButton.SetTouchEventEnable(trans, "Offset/Friend_List", false);

        uiUtil.SetLabelMsg(trans, "Offset/Btn_Request/Btn_Ok/label_Ok", "SYS_FRIEND_OK");


        if (transContact != null)
        {
            // Without transContact, the panel stays under the scene object.
            uiUtil.SetParent(trans, transContact.FindChild("Offset"));
        }

        // Panels step down 125 units from y 220: index 0 sits at 220, index 1 at 95 and index 2 at
        // -30.
        uiUtil.SetLocalPositionY(trans, 220.0f - 125.0f * idx);
        uiUtil.SetLocalPositionX(trans, "Offset/Btn_Request/Btn_Ok", 50.0f);
        
        trans.localScale = new Vector3(0.9f, 0.9f, 0.9f);

        return ui;
    }

    
    private void UpdatePanel(Transform trans, PlayerInfo player)
    {
        if (trans == null)
        {
            return;
        }

        // When no member record is found, the panel keeps its prefab defaults. Otherwise the face
        // image is unloaded and reloaded before it is assigned.
        entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(player.userCode, player.characterId);
        if (member == null)
        {
            return;
        }

        member.UnloadFaceImage();
        member.UpdateFaceImage();

        uiUtil.SetSprite(trans, "Offset/Friend_List/List/Chara_Set/Chara_Img", member.faceImage, true);

        uiUtil.SetLabelMsg(trans, "Offset/Friend_List/List/Name_Label", member.name);
        uiUtil.SetLabelMsg(trans, "Offset/Friend_List/List/Level_Label", member.mLevel.level.ToString());
        Earth.Class.SetName(trans, "Offset/Friend_List/List/job_Label", member.classid);
        

        // Ok is enabled only when the player's userid is not in the friend list.
        EnableOkButton(trans.FindChild("Offset/Btn_Request/Btn_Ok"), !m_UserCodeList.Contains(member.userid));

        if (m_ContactUserList != null && m_ContactUserList.Contains(member.userid))
        {
            uiUtil.SetActive(trans, "Offset/Firend_New", true);
        }
    }

    
    /// <summary>
    /// Enabled gives a yellow button with a white label and black outline; disabled gives a gray
    /// button, with its flag false, a grey label and a dark outline.
    /// </summary>
    private void EnableOkButton(Transform trans, bool enable)
    {
        if (enable)
        {
            euiButton.Set(trans, euiButton.eType.Yellow, true);
            uiUtil.SetLabelColor(trans, "label_Ok", new nguiColor(255, 255, 255));

            uiUtil.SetLabelOutlineColor(trans, "label_Ok", new nguiColor(0, 0, 0));
        }
        else
        {
            euiButton.Set(trans, euiButton.eType.Gray, false);
            uiUtil.SetLabelColor(trans, "label_Ok", new nguiColor(128, 128, 128));

            uiUtil.SetLabelOutlineColor(trans, "label_Ok", new nguiColor(64, 64, 64));
        }
    }

    
    /// <summary>
    /// Ignored while a request runs, so the scene cannot end mid-request.
    /// </summary>
    private void OnTouchNext(GameObject obj)
    {
        if (m_RequestCor != null)
        {
            return;
        }

        if (OnRequestEndAction != null)
        {
            OnRequestEndAction();
        }

        EndScene();
    }
    
    private void OnTouchOk(GameObject obj)
    {
        if (m_RequestCor != null) { return; }
        
        // The button is greyed immediately, whatever the request's outcome.
        EnableOkButton(obj.transform, false);

        var userCode = obj.transform.parent.parent.parent.name;
        if (m_RequestCor == null)
        {
            m_RequestCor = RequestFriendApply(userCode);
            CoroutineMng.Start(m_RequestCor);
        }
    }

    /// <summary>
    /// Sends the request only for the first member of party 1, slot 1 to PARTY_MEMBER_MAX, whose
    /// userid matches, polling each frame until the connection ends. On success it shows the server
    /// response when handling is set, and otherwise a confirmation containing the member's name.
    /// Nothing is shown on failure or when no member matches.
    /// </summary>
    private IEnumerator RequestFriendApply(string userCode)
    {
        for (int idx = 1; idx <= GAMEDEFINE.PARTY_MEMBER_MAX; idx++)
        {
            entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, idx);
            if (member != null && member.userid == userCode)
            {
                CommData data = SingletonMonoBehaviour<SessionMng>.instance.FriendApply(null, member.userid);
                while (data.IsConnecting()) { yield return null; }

                if (data.IsSuccess())
                {
                    if (data.handling)
                    {
                        Earth.Dialog.Disp(data.response);
                    }
                    else
                    {
                        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", member.name);
                        Earth.Dialog.Disp("SYS_FRIEND_REQUEST_END");
                    }
                }
                break;
            }
        }

        // Releases the lock whether or not a request was sent.
        m_RequestCor = null;
    }
}
