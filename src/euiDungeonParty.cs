/*
 * Shows multiplayer rooms in a scrolling list whose rows are filled only while they are on screen.
 * SceneMain loads the row prefab and the empty-room text prefab, waits for them and for any fade,
 * then builds the list panel, the hidden text object and the row template, and sets isInit.
 * SetVisible(true) starts DispWait, which waits for isInit, shows the panel and decides whether
 * the text appears. SetVisible(false) stops that coroutine and hides the panel. While the panel
 * scrolls it calls OnDispIn and OnDispOut, and both map a row index to RoomList[index - 1], so
 * RoomList has to be set before SceneMain reaches SetupPanel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Multiplayer room list screen. One registered template is reused through OnDispIn and OnDispOut
/// for every entry in RoomList, and a text message is shown when the list is empty.
/// </summary>
public class euiDungeonParty : euiScene
{

    /// <summary>
    /// Row prefab handle that SceneMain waits on and checks for errors; SetVisible raises its load
    /// priority when the screen is shown.
    /// </summary>
    private nguiObject m_preLoadPanelUi = null;

    /// <summary>
    /// Instance made by SetupPanel and registered as the row template; Unload releases it.
    /// </summary>
    private nguiObject m_PanelUi = null;
    /// <summary>
    /// Prefab for the empty-room message; InitText instantiates it under this scene's GameObject.
    /// </summary>
    private nguiObject m_TextUi = null;

    private euiListPanel m_listPanel = null;

    /// <summary>
    /// The DispWait coroutine while it runs, otherwise null; SetVisible uses it so only one runs
    /// and so it can be stopped on hide.
    /// </summary>
    private IEnumerator m_DispWaitCor = null;

    public List<commRoomInfo> RoomList
    {
        get;
        set;
    }

    protected override void FinalizeScene()
    {
        this.Unload();
    }

    /// <summary>
    /// シーン初期化
    /// </summary>
    protected override IEnumerator SceneMain()
    {

        //----------------------------------------------
        //----------------------------------------------
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        //----------------------------------------------
        isInit = false;

        // Load only requests prefabs whose handles are still null, so the isLoaded checks below
        // cover both of them.
        this.Load();

        if (!m_preLoadPanelUi.isLoaded)
        {
            yield return WaitLoadObject(m_preLoadPanelUi);
        }

        // The empty-room text prefab has to be loaded too, because DispWait toggles it.
        if (!m_TextUi.isLoaded)
        {
            yield return WaitLoadObject(m_TextUi);
        }

        //エラー処理
        if (m_preLoadPanelUi.isError)
        {
            // Ending here skips Init, so isInit stays false and neither the list nor the template
            // exists.
            EndScene();
            yield break;
        }

        //エラー処理
        if (m_TextUi.isError)
        {
            EndScene();
            yield break;
        }

        //待ち
        while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
        {
            // Init waits for any running fade so the list is built after the transition.
            yield return null;
        }

        //初期化
        this.Init();
        // InitText must run before DispWait, which reads m_TextUi. SetupPanel depends on the list
        // that Init creates.
        this.InitText();
        if (m_listPanel != null)
        {
            this.SetupPanel();
        }

        //初期化完了
        isInit = true;
    }

    /// <summary>
    /// 表示状態の切り替え
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        // A repeated call with the same state returns here, which keeps fades and coroutines from
        // starting twice.
        if (m_visible == visible)
        {
            return;
        }

        m_visible = visible;

        if (visible)
        {
            this.ChangeLoadPriority(m_preLoadPanelUi);
            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }

        }
        else
        {
            // Stopping DispWait first keeps it from showing the panel or changing the text after
            // DispOffWait has hidden everything.
            if (m_DispWaitCor != null)
            {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            this.DispOffWait();
        }
    }

    private IEnumerator DispWait()
    {
        // The fade starts before the isInit wait, so it runs alongside any loading that is still
        // going on.
        SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

        while (!isInit)
        {
            yield return null;
        }

        if (m_listPanel != null)
        {
            // Layout is recomputed before Disp so rows appear in their sorted positions.
            m_listPanel.Reposition();
        }

        if (m_listPanel != null)
        {
            m_listPanel.Disp();

            // The nothing-here message is shown only when the panel has no rows.
            if (m_listPanel.Count == 0)
            {
                uiUtil.SetActive(m_TextUi, true);
            }
            else
            {
                uiUtil.SetActive(m_TextUi, false);
            }
        }

        // Clearing the handle lets the next SetVisible(true) start a new DispWait.
        m_DispWaitCor = null;
    }

    /// <summary>
    /// Only the panel is hidden here and no rows are removed, so the next show reuses the rows
    /// built by SetupPanel.
    /// </summary>
    private void DispOffWait()
    {
        if (m_listPanel != null)
        {
            m_listPanel.DispOff();
        }

        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);

    }

    //---------------------------------------------------
    public override bool IsActive()
    {
        if (m_listPanel == null)
        {
            return false;
        }
        if (m_listPanel.gameObject == null)
        {
            return false;
        }
        return m_listPanel.gameObject.activeSelf;
    }
    //---------------------------------------------------

    // Data -> UI
    private void Load()
    {
        // Both handles are requested only when null, so repeat calls do not load the prefabs
        // again.
        if (m_preLoadPanelUi == null)
            m_preLoadPanelUi = LoadObject("Multi_Party_List");
        if (m_TextUi == null)
            m_TextUi = LoadObject("Mail_Txt_Ui");
    }

    //破棄
    private void Unload()
    {
        // Releases the preload handle, the template instance and the text prefab, then unloads the
        // list panel if one was created.
        DestroyObject(ref m_preLoadPanelUi);
        DestroyObject(ref m_PanelUi);
        DestroyObject(ref m_TextUi);
        if (m_listPanel != null)
        {
            m_listPanel.Unload();
            m_listPanel = null;
        }
    }

    // 初期化
    private void Init()
    {
        this.CreateList();
    }

    private void InitText()
    {
        // The text object is placed at the scene origin and stays hidden until DispWait finds the
        // list empty.
        m_TextUi.Instantiate(gameObject);
        Transform ObjTransForm = m_TextUi.transform;
        uiUtil.SetActive(ObjTransForm, false);
        ObjTransForm.localPosition = new Vector3(0, 0);

        uiUtil.SetLabelMsg(ObjTransForm, "Offset/Txt_label", "SYS_MULTI_ROOM_NOTHING");
        // The message uses font size 32.
        uiUtil.SetLabelFontSize(ObjTransForm, "Offset/Txt_label", 32);
    }


    //list
    public void CreateList()
    {
        nguiListInfo info = new nguiListInfo();
        // One column, vertical scrolling, sorted by index, with a scroll bar; the scene's
        // renderQueue is passed to the generic Create.
        info.clipRange = new Vector4(0, 10, 540, 640);
        info.softness = new Vector2(0, 16);
        info.movement = eNguiListMovement.Vertical;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.TopLeft;
        info.addPos = eNguiListAddPos.BottomRight;
        info.sortByIndex = true;
        info.xNum = 1;
        info.fitItem = false;
        info.scrollBar = true;
        info.loadPriority = 10;

        // The euiListPanel type supplies the Register and ranged Add calls that SetupPanel uses.
        m_listPanel = Earth.ListUI.Create<euiListPanel>("DungionPartyList", transform, info, renderQueue);
        m_listPanel.colliderDepth = 0;
    }

    //AddPanel
    private void SetupPanel()
    {
        // This is a second handle for the same prefab name as m_preLoadPanelUi; this one is
        // instantiated and becomes the template.
        m_PanelUi = LoadObject("Multi_Party_List");

        m_PanelUi.Instantiate(this.gameObject);
        Transform ObjTransForm = m_PanelUi.transform;
        // The template starts hidden, and OnDispIn activates each row once it has been filled.
        uiUtil.SetActive(ObjTransForm, false);

        // Each row is 530 wide and 190 tall, centred 20 units below its origin.
        Bounds memberBounds = new Bounds(new Vector3(0, -20), new Vector3(530, 190));
        // Register returns the first index for the template. Add then requests RoomList.Count rows
        // starting from it, and OnDispIn maps each index back with index - 1, so the first index
        // is taken to be 1.
        int count = m_listPanel.Register(m_PanelUi.gameObject, memberBounds, OnDispIn, OnDispOut);

        // With no rooms nothing is added, so the panel's Count stays at zero and DispWait shows
        // the empty-room message.
        if (0 < RoomList.Count)
        {
            m_listPanel.Add(count, RoomList.Count);
        }

        // Keeps the template's depth above the list colliders so its touch areas receive input.
        uiUtil.SetDepthMin(ObjTransForm, m_listPanel.colliderDepth + 1);
    }

    /// <summary>
    /// Fills one visible row from RoomList[index - 1]. Indexes outside the range are ignored. The
    /// row is activated only after it has been filled.
    /// </summary>
    private void OnDispIn(Transform trans, int index)
    {
        // Null transforms, a missing RoomList or an empty list leave the row untouched.
        if (trans != null && RoomList != null && RoomList.Count != 0)
        {
            int i = index - 1;

            // For example, with 3 rooms indexes 1 to 3 map to i = 0 to 2, while index 4 gives i =
            // 3 and returns before the row is filled or activated.
            if (i < 0 || i > RoomList.Count - 1)
            {
                return;
            }

            // The row object is renamed to its 1-based index.
            trans.gameObject.name = index.ToString();

            //タッチイベント登録
            euiDungeon scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeon>();
            // Touch handlers are attached only when a euiDungeon scene exists; without one the row
            // is still shown but does not respond to taps.
            if (scene != null)
            {
                euiButton.AddTouchEvent(trans, "Offset/Party_List", scene.OnTouchPartyPanel);
                euiButton.AddTouchEvent(trans, "Offset/Party_List/Zoom_Img", scene.OnTouchRoomDetail);
            }

            commRoomInfo roomInfo = RoomList[i];

            //パーティ人数
            uiUtil.SetLabelText(trans, "Offset/Party_List/List/Ticket_Info/Add_Label/Name_Label", roomInfo.partyCount + "/4");

            //クエスト名
            if (!string.IsNullOrEmpty(roomInfo.objectId))
            {
                // The quest and the map are both looked up by the room's objectId. The map
                // supplies the area name for category 3 and the floor label further down.
                entityQuest quest = SingletonMonoBehaviour<dbQuest>.instance.GetFromObjectId(roomInfo.objectId);
                objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(roomInfo.objectId);

                // When no quest is found, the quest label keeps whatever state the row had before.
                if (quest != null)
                {
                    uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Quest01_Label/Quest02_Label", true);
                    
                    string nameMsgId = null;
                    // Category 3 shows the map's area name, and category 4 shows the event chapter
                    // name only when that chapter is in the displayed multiplayer event list. Any
                    // other category passes a null text.
                    if (quest.category == 3) // マップのエリア名を取得
                    {
                        if (map != null)
                        {
                            nameMsgId = map.areaid;
                        }
                    }
                    else if (quest.category == 4) // イベント名を取得
                    {
                        List<int> dispMultiEventList = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiEvent();

                        if (dispMultiEventList.Contains(quest.chapter))
                        {
                            entityChapterMast eventMast = SingletonMonoBehaviour<dbChapterMast>.instance.Get(2, quest.chapter);
                            if(eventMast != null)
                            {
                                nameMsgId = eventMast.msgidName;
                            }                            
                        }                        
                    }
                    
                    // nameMsgId stays null unless one of the two category branches found a name.
                    uiUtil.SetLabelMsg(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Quest01_Label/Quest02_Label", nameMsgId);
                }

                //階層名
                if (map != null)
                {
                    uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Floor_Label/Floor02_Label", true);
                    uiUtil.SetLabelMsg(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Floor_Label/Floor02_Label", map.labelid);
                }

                // The difficulty label shows the caption of the dungeon found by objectId and the
                // room's index.
                entityDungeon dungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(roomInfo.objectId, roomInfo.index);
                if (dungeon != null)
                {
                    //難易度
                    uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Floor_Label/Floor03_Label", true);
                    uiUtil.SetLabelMsg(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Floor_Label/Floor03_Label", dungeon.caption);
                }
            }
            else
            {
                // A room with no objectId hides all three quest labels.
                uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Quest01_Label/Quest02_Label", false);
                uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Floor_Label/Floor02_Label", false);
                uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Quest_Info/Floor_Label/Floor03_Label", false);
            }

            // Face, level and name always come from the first character in the room.
            if (roomInfo.character.Count != 0)
            {
                //キャラの顔
                roomInfo.character[0].UpdateFaceImage();
                // UpdateFaceImage runs before faceImage is read, and OnDispOut releases it again
                // when the row leaves the screen.
                uiUtil.SetActive(trans, "Offset/Party_List/List/Chara_Set/Chara_Img", true);
                uiUtil.SetSprite(trans, "Offset/Party_List/List/Chara_Set/Chara_Img", roomInfo.character[0].faceImage, true);

                //レベル
                uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Name_Set/Level_Label", true);
                // The level is calculated from the first character's classId, cast to eCLASS, and
                // its exp.
                uiUtil.SetLabelText(trans, "Offset/Party_List/List/Ticket_Info/Name_Set/Level_Label", SingletonMonoBehaviour<dbLevel>.instance.GetLevel((eCLASS)roomInfo.character[0].classId, roomInfo.character[0].exp).level.ToString());

                //名前
                uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Name_Set/Name_Label", true);
                uiUtil.SetLabelText(trans, "Offset/Party_List/List/Ticket_Info/Name_Set/Name_Label", roomInfo.character[0].name);
            }
            else
            {
                // With no characters the face, level and name widgets are hidden so nothing stale
                // is shown.
                uiUtil.SetActive(trans, "Offset/Party_List/List/Chara_Set/Chara_Img", false);
                uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Name_Set/Level_Label", false);
                uiUtil.SetActive(trans, "Offset/Party_List/List/Ticket_Info/Name_Set/Name_Label", false);
            }

            // The row is activated only after every label and sprite has been set.
            uiUtil.SetActive(trans, true);
        }
    }

    /// <summary>
    /// Releases the first character's face image when a row scrolls out, then hides the row. Any
    /// exception during this is swallowed so scrolling carries on.
    /// </summary>
    private void OnDispOut(Transform trans, int index)
    {
        // Uses the same guards and index mapping as OnDispIn, so only rooms that could have been
        // filled are released.
        if (trans != null && RoomList != null && RoomList.Count != 0)
        {
            int i = index - 1;
            if (i < 0 || i > RoomList.Count - 1)
            {
                return;
            }

            try
            {
                commRoomInfo roomInfo = RoomList[i];

                if (roomInfo.character.Count != 0)
                {
                    // Releases the face image that OnDispIn loaded through UpdateFaceImage.
                    roomInfo.character[0].UnloadFaceImage();
                }

                uiUtil.SetActive(trans, false);
            }
            catch
            {
                // 何もしない
            }
        }
    }
}
