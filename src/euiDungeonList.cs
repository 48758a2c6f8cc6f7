/*
 * Shows a scrollable, one-column list of dungeon plates, one per entry in DungeonList, and works
 * out which ones the player can enter. SceneMain loads the plate prefab and the icon sprites,
 * waits for the fade to end, then builds the empty list panel and sets isInit. SetVisible(true)
 * starts DispWait, which waits for isInit, then builds and fills the plates and plays their open
 * animations. SetVisible(false) stops that coroutine, plays the close animations and destroys the
 * plates. Animation callbacks count the finished opens against the plate count, and IsPlayOpenAnim
 * compares the two. euiDungeonListItem holds each plate's data and its rank, item and stamina
 * checks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiDungeonList : euiScene
{
    /// <summary>
    /// Sprite names queued by Load, each added once by LoadSpriteAndAddList. SceneMain waits on
    /// each name and Unload releases them all.
    /// </summary>
    private List<string> m_nguiSpriteList = new List<string>();

    /// <summary>
    /// Plate prefab created by whichever of preLoad or Load runs first. SceneMain waits on it and
    /// ends the scene if it fails to load.
    /// </summary>
    private nguiObject m_preLoadPanelUi = null;
    private nguiListPanel m_listPanel = null;
    /// <summary>
    /// m_PanelCnt is set from DungeonList.Count in DispWait, and m_PanelOpenCnt is raised by
    /// CallBackAnime. DispOffWait resets both to zero. For example, with 3 plates and 2 open
    /// animations done, IsPlayOpenAnim still reports true.
    /// </summary>
    private int m_PanelCnt;
    private int m_PanelOpenCnt;

    /// <summary>
    /// Non-null while DispWait runs. This stops SetVisible from starting a second run, and DispWait
    /// clears it when it finishes.
    /// </summary>
    private IEnumerator m_DispWaitCor = null;
    private IEnumerator m_LoadIconCor = null;

    /// <summary>
    /// Must be set before the scene runs, because Load, DispWait and AddPanelList read it with no
    /// null check.
    /// </summary>
    public List<entityDungeon> DungeonList
    {
        get;
        set;
    }

    /// <summary>
    /// Returns 0 before CreateList has run or after Unload has cleared the panel.
    /// </summary>
    public int GetListPanelCount()
    {
        if (m_listPanel != null)
        {
            return m_listPanel.Count;
        }
        return 0;
    }

    /// <summary>
    /// Returns true as soon as one plate is playable, and false when there is no panel or no
    /// plates. The cast relies on AddPanelList adding only euiDungeonListItem entries.
    /// </summary>
    public bool IsQuestEnabled()
    {
        if (m_listPanel != null)
        {
            foreach (nguiListItem item in m_listPanel.lists)
            {
                euiDungeonListItem listItem = item as euiDungeonListItem;
                if (listItem.IsEnable)
                {
                    return true;
                }
            }
        }
        return false;
    }

    //---------------------------------------------------
    //euiSceneのメイン処理関数
    //---------------------------------------------------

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

        // Load queues the prefab and sprite loads, and the waits below block until each one is
        // ready.
        this.Load();

        if (!m_preLoadPanelUi.isLoaded)
        {
            yield return WaitLoadObject(m_preLoadPanelUi);
        }

        //対象のアイコンスプライトをすべて展開
        List<string> tmp = new List<string>(m_nguiSpriteList);
        // Loops over a copy so that changes to m_nguiSpriteList during the yields cannot break the
        // loop.
        foreach (string spr in tmp)
        {
            if (!IsLoadedSprite(spr))
            {
                yield return WaitLoadSprite(spr);
            }
        }

        //エラー処理
        if (m_preLoadPanelUi.isError)
        {
            // Checks only the plate prefab's error flag, because the list cannot be built without
            // it.
            EndScene();
            yield break;
        }

        //待ち
        while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
        {
            // Holds Init back until nguiMng's current fade has finished.
            yield return null;
        }

        //初期化
        this.Init();

        //初期化完了
        isInit = true;
    }

    /// <summary>
    /// 表示状態の切り替え
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        // A call with the current state does nothing, so DispWait and DispOffWait run once per
        // real change.
        if (m_visible == visible)
        {
            return;
        }

        m_visible = visible;

        if (visible)
        {
            this.ChangeLoadPriority(m_preLoadPanelUi);

            // If a display run is already active, it is left alone rather than started again.
            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }

        }
        else
        {
            // Coroutines are stopped before DispOffWait removes the plates, so an unfinished
            // DispWait cannot add plates afterwards.
            if (m_LoadIconCor != null)
            {
                CoroutineMng.Stop(m_LoadIconCor);
                m_LoadIconCor = null;
            }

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
        // The fade starts at once. Showing the scene before SceneMain has finished only makes this
        // coroutine wait for isInit.
        SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

        while (!isInit)
        {
            yield return null;
        }

        // Sets the plate count that IsPlayOpenAnim compares against.
        m_PanelCnt = DungeonList.Count;

        if (m_listPanel != null)
        {
            // With no dungeons, no plates are added. The panel is still shown, and IsPlayOpenAnim
            // is false at once because 0 < 0 is false.
            if (m_PanelCnt != 0)
            {
                AddPanelList();
                UpdateListPanel();
            }
            m_listPanel.Disp();
            m_listPanel.Reposition();
        }

        SingletonMonoBehaviour<nguiMng>.instance.DispTopUI(this);

        // After the plates and top UI are shown, asks LuaMng to run its reserved
        // Object_DispMissionList function for nguiMng's mission object id.
        SingletonMonoBehaviour<LuaMng>.instance.CreateFromObjectId(SingletonMonoBehaviour<nguiMng>.instance.missionObjID, LuaMng.eReservedFunction.Object_DispMissionList);

        // Clearing this lets a later SetVisible(true) start a new run.
        m_DispWaitCor = null;
    }

    private void DispOffWait()
    {

        if (m_listPanel != null)
        {
            foreach (nguiListItem item in m_listPanel.lists)
            {
                euiDungeonListItem listItem = item as euiDungeonListItem;
                if (listItem.IsEnable)
                {
                    // Clears notices 1 and 2 on playable plates. UpdateListPanel reads these
                    // notices to choose the open2 or Clear animation, so these plates will not
                    // choose them again the next time the list is shown.
                    listItem.Dungeon.DelNotice(1);
                    listItem.Dungeon.DelNotice(2);
                    uiUtil.PlayAnim(listItem.transList, "close");
                }
                else
                {
                    uiUtil.PlayAnim(listItem.transList, "close2");
                }
            }

            m_listPanel.DispOff();
            
            // The plates are destroyed straight after their close animations start. AddPanelList
            // builds them again the next time the list is shown.
            AllRemovePanelList();
        }

        // Zeroing both counters makes IsPlayOpenAnim false until DispWait sets a new count.
        m_PanelCnt = 0;
        m_PanelOpenCnt = 0;

        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);

    }

    //---------------------------------------------------
    public override bool IsActive()
    {
        // Returns false when the panel or its GameObject is gone, for example after Unload.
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

    // Preload
    public void preLoad()
    {
        // Lets a caller start the prefab load early. Load makes the same null check, so the prefab
        // is never loaded twice.
        if (m_preLoadPanelUi == null)
        {
            m_preLoadPanelUi = LoadObject("Dungeon_Plate1_3");
        }
    }

    // Data -> UI
    private void Load()
    {
        if (m_preLoadPanelUi == null)
            m_preLoadPanelUi = LoadObject("Dungeon_Plate1_3");

        // For each dungeon, queues the boss sprite (passed through GetKindIdFromMonsterId, as
        // UpdateListPanel does when it sets the icon) and the item sprite.
        if (DungeonList.Count != 0)
        {
            foreach (entityDungeon dungeon in DungeonList)
            {
                string icon = SingletonMonoBehaviour<dbDungeon>.instance.GetBossIcon(dungeon);

                if (!string.IsNullOrEmpty(icon))
                    LoadSpriteAndAddList(SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(icon));

                if (!string.IsNullOrEmpty(dungeon.itemId))
                    LoadSpriteAndAddList(dungeon.itemId);
            }
        }
    }

    //破棄
    private void Unload()
    {
        // Frees the prefab, then the sprites, then the plates, and only then unloads the panel
        // itself.
        DestroyObject(ref m_preLoadPanelUi);

        //アイコンスプライトを破棄
        UnloadSprites(ref m_nguiSpriteList);

        if (m_listPanel != null)
        {
            AllRemovePanelList();
            m_listPanel.Unload();
        }
        // Setting this to null makes GetListPanelCount, IsActive and DispOffWait treat the panel
        // as gone.
        m_listPanel = null;
    }

    private void LoadSpriteAndAddList(string spritename)
    {
        // Empty names are skipped, and a name is loaded only once. For example, two dungeons that
        // share one itemId cause a single LoadSprite call.
        if (!string.IsNullOrEmpty(spritename))
        {
            // Makes a new list if it is null, because UnloadSprites receives the field by ref.
            if (m_nguiSpriteList == null)
            {
                m_nguiSpriteList = new List<string>();
            }

            if (!m_nguiSpriteList.Contains(spritename))
            {
                LoadSprite(spritename, 10);
                m_nguiSpriteList.Add(spritename);
            }
        }
    }

    //初期化
    private void Init()
    {
        this.CreateList();
    }

    /// <summary>
    /// Builds a vertical list with one item per row and a scroll bar, sorted by index. AddPanelList
    /// passes dungeon.index as that index. Init calls this after the prefab and sprites have
    /// loaded.
    /// </summary>
    public void CreateList()
    {
        nguiListInfo info = new nguiListInfo();
        info.clipRange = new Vector4(0, 5, 540, 640);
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
        m_listPanel = Earth.ListUI.Create("DungionList", transform, info);
        m_listPanel.colliderDepth = 0;
    }

    /// <summary>
    /// For each dungeon, loads and instantiates a separate plate and names it objectId_index, the
    /// same format as DungeonId. Touch handlers are linked only when an euiDungeon scene exists.
    /// </summary>
    public void AddPanelList()
    {
        foreach (entityDungeon dungeon in DungeonList)
        {
            nguiObject plate = LoadObject("Dungeon_Plate1_3");

            plate.Instantiate(gameObject);

            Transform trans = plate.transform;
            trans.localPosition = new Vector3(0, 0);
            trans.gameObject.name = dungeon.objectId + "_" + dungeon.index;

            euiDungeon scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeon>();
            if (scene != null)
            {
                euiButton.AddTouchEvent(trans, "Offset/Plate", scene.OnTouchPlate);

                // The detail button is linked with AddTouchEventOnce, while the plate itself uses
                // AddTouchEvent.
                euiButton.AddTouchEventOnce(trans, "Offset/Plate/Detail_Btn/Btn", scene.OnTouchDetail);
                euiButton.SetSE(trans, "Offset/Plate/Detail_Btn/Btn", "seQUEST_DETAIL");

                //クエスト不可
                if ((dungeon.enable == false))
                {
                    // Only dungeon.enable turns touch off here. The rank, item and stamina checks
                    // behind IsEnable affect only what UpdateListPanel shows.
                    euiButton.SetTouchEventEnable(trans, "Offset/Plate", false);
                    euiButton.SetTouchEventEnable(trans, "Offset/Plate/Detail_Btn/Btn", false);
                }
            }

            // These groups start hidden. UpdateListPanel shows each one only when the dungeon has
            // that data.
            uiUtil.SetActive(trans, "Offset/Plate/Appear_Info", false);
            uiUtil.SetActive(trans, "Offset/Day_Info", false);
            uiUtil.SetActive(trans, "Offset/Ticket_Info", false);

            Bounds bounds;
            // Plates with an itemId get taller bounds (220 instead of 160, centre moved down by
            // 20) to make room for the ticket row.
            if (string.IsNullOrEmpty(dungeon.itemId))
            {
                bounds = new Bounds(new Vector3(-15, 0), new Vector3(500, 160));
            }
            else
            {
                bounds = new Bounds(new Vector3(-15, -20), new Vector3(500, 220));
            }

            // SetDungeon runs here, so IsEnable is known before UpdateListPanel reads it.
            euiDungeonListItem addObj = m_listPanel.Add<euiDungeonListItem>(plate.gameObject, bounds, dungeon.index);
            addObj.transList = trans;
            addObj.plateObj = plate;
            addObj.SetDungeon(dungeon);
            // Registers every animation that UpdateListPanel and DispOffWait play, and sends their
            // callbacks to CallBackAnime.
            uiUtil.InitAnim(trans, new string[] { "open", "close", "idle_out", "open2", "Clear", "open3", "close2" });
            uiUtil.RegisterAnimCallBack(trans, CallBackAnime);
            uiUtil.SetActive(trans, false);
        }
    }

    public void AllRemovePanelList()
    {
        // Copies the items first, because Remove changes m_listPanel.lists and removing inside the
        // loop would break it.
        List<nguiListItem> delList = new List<nguiListItem>();

        m_listPanel.lists.ForEach((listItem) =>
        {
            delList.Add(listItem);
        });

        delList.ForEach((listItem) =>
        {
            euiDungeonListItem repItem = listItem as euiDungeonListItem;

            // Each plate's own prefab handle is unloaded before its item is removed from the panel
            // and destroyed.
            repItem.plateObj.Unload();
            repItem.plateObj = null;

            m_listPanel.Remove(repItem);
            Destroy(repItem.gameObject);
		});
    }

    /// <summary>
    /// With refresh true, IsEnable is worked out again for each plate before drawing, so changed
    /// rank, items or stamina show up.
    /// </summary>
    public void UpdateListPanel(bool refresh=false)
    {
        foreach (nguiListItem item in m_listPanel.lists)
        {
            euiDungeonListItem listItem = item as euiDungeonListItem;

            if (refresh == true)
            {
                listItem.RefreshDungeonEnable();
            }

            //New表示 	新規表示 => 初ハマクリアしていな且つプレイ可能
            uiUtil.SetActive(listItem.transList, "Offset/Plate/Appear_Info/New", ((listItem.Dungeon.clear_count == 0) && (listItem.IsEnable == true)) ? true : false);

            // クリア済み
            uiUtil.SetActive(listItem.transList, "Offset/Plate/Appear_Info/Clear_set", SingletonMonoBehaviour<dbDungeon>.instance.IsClear(listItem.Dungeon));

            //ダンジョン名
            uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Dg_Name/Name Label", listItem.Dungeon.caption);
            // Playable dungeons get a white name and the others a gray one.
            if (listItem.IsEnable == true)
            {
                uiUtil.SetLabelColor(listItem.transList, "Offset/Plate/Dg_Name/Name Label", Color.white);
            }
            else
            {
                uiUtil.SetLabelColor(listItem.transList, "Offset/Plate/Dg_Name/Name Label", Color.gray);
            }

            //危険度
            uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Difficult_Info/Num Label", listItem.Dungeon.difficulty.ToString());


            //スタミナ消費数
            uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Stamina_Info/Num Label", listItem.Dungeon.stamina.ToString());

            //戦闘回数
            uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Time_Info/Num Label", listItem.Dungeon.battleCnt.ToString());

            //------------------------------------------------------
            // 出現情報

            //モンスターアイコン

            string monsterId = SingletonMonoBehaviour<dbDungeon>.instance.GetBossIcon(listItem.Dungeon);
            // The appear info group stays hidden, as AddPanelList left it, when the dungeon has no
            // boss icon.
            if (!string.IsNullOrEmpty(monsterId))
            {
                string spriteName = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(monsterId);
                uiUtil.SetSprite(listItem.transList, "Offset/Plate/Appear_Info/Appear_Icon", spriteName);

                //モンスター名
                if ((listItem.Dungeon.bossBattleDt == 0) || (listItem.IsEnable == false))
                {
                    // An uncleared dungeon shows SYS_UNKNOWN and a darkened icon when bossBattleDt
                    // is 0 or the dungeon is not playable. For example, clear_count 0 with
                    // bossBattleDt 0 hides the name, while clear_count 1 shows monsterId.
                    if (listItem.Dungeon.clear_count == 0)
                    {
                        uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Appear_Info/Name_Label", "SYS_UNKNOWN");
                        uiUtil.SetSpriteColor(listItem.transList, "Offset/Plate/Appear_Info/Appear_Icon", new nguiColor(40, 40, 40));
                    }
                    else
                    {
                        uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Appear_Info/Name_Label", monsterId);
                    }
                }
                else
                {
                    uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Appear_Info/Name_Label", monsterId);
                }

                uiUtil.SetActive(listItem.transList, "Offset/Plate/Appear_Info", true);
            }

            //------------------------------------------------------
            // 交換
            if (!(string.IsNullOrEmpty(listItem.Dungeon.itemId)))
            {

                uiUtil.SetSprite(listItem.transList, "Offset/Ticket_Info/Offset/Ticket_Info/TicketIcon1", listItem.Dungeon.itemId);

                // The item and num values are inserted just before the SYS_DUNGEON_USE_ITEM label
                // is set, so they must stay in this order.
                SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", listItem.Dungeon.itemId);
                SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", listItem.Dungeon.itemCnt);
                uiUtil.SetLabelMsg(listItem.transList, "Offset/Ticket_Info/Offset/Ticket_Info/TicketIcon1/Num Label", "SYS_DUNGEON_USE_ITEM");

                string havetext = SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_SORT_HAVE_ASC") + "：";
                uiUtil.SetLabelMsg(listItem.transList, "Offset/Ticket_Info/Offset/Ticket_Info/Have_info/Static_Label", havetext);

                // An item the user does not hold shows as a count of 0.
                infoItem haveItem = SingletonMonoBehaviour<dbUser>.instance.GetItem(listItem.Dungeon.itemId);

                if (haveItem != null)
                {
                    uiUtil.SetLabelMsg(listItem.transList, "Offset/Ticket_Info/Offset/Ticket_Info/Have_info/Have_Label", haveItem.num.ToString());
                }
                else
                {
                    uiUtil.SetLabelMsg(listItem.transList, "Offset/Ticket_Info/Offset/Ticket_Info/Have_info/Have_Label", "0");
                }

                // When the user does not hold enough of the item, IsItem is false and the count is
                // shown in red.
                if (listItem.IsItem == false)
                {
                    uiUtil.SetLabelColor(listItem.transList, "Offset/Ticket_Info/Offset/Ticket_Info/Have_info/Have_Label", new nguiColor(255, 0, 0));
                }

                uiUtil.SetActive(listItem.transList, "Offset/Ticket_Info", true);
            }

            //------------------------------------------------------

            //デイリーミッション進行中	進行中の場合のみ表示
            if (listItem.Dungeon.dailyMission > 0)
            {
                // Shown only when dailyMission is above 0.
                uiUtil.SetLabelMsg(listItem.transList, "Offset/Day_Info/Offset/Mes Label", "SYS_DUNGEON_DAILY_MISSION");
                uiUtil.SetActive(listItem.transList, "Offset/Day_Info", true);
            }

            //詳しくはこちら ボタン	SYS_DETAIL
            if ((listItem.IsEnable == true))
            {
                // The detail button is shown only for playable dungeons.
                uiUtil.SetActive(listItem.transList, "Offset/Plate/Detail_Btn/Btn", true);
                uiUtil.SetLabelMsg(listItem.transList, "Offset/Plate/Detail_Btn/Btn/Label", "SYS_DETAIL");
            }
            else
            {
                uiUtil.SetActive(listItem.transList, "Offset/Plate/Detail_Btn/Btn", false);
            }

            //--------------------------------------
            //クエスト中のミッション達成状態
            for (int ii = 0; ii < 3; ii++)
            {
                // Reads indices 0 to 2, so missionTargetsProgress needs at least three entries.
                // For example, a nonzero value at index 1 shows Cap02 and hides Cap02_back.
                if (listItem.Dungeon.missionTargetsProgress[ii] != 0)
                {
                    uiUtil.SetActive(listItem.transList.FindChild("Offset/Plate/Icon_Cap_Set/Cap0" + (ii + 1)), true);
                    uiUtil.SetActive(listItem.transList.FindChild("Offset/Plate/Icon_Cap_Set/Cap0" + (ii + 1) + "_back"), false);
                }
                else
                {
                    uiUtil.SetActive(listItem.transList.FindChild("Offset/Plate/Icon_Cap_Set/Cap0" + (ii + 1)), false);
                    uiUtil.SetActive(listItem.transList.FindChild("Offset/Plate/Icon_Cap_Set/Cap0" + (ii + 1) + "_back"), true);
                }
            }

            //------------------------------------------------------
            //クエスト追加演出 クエスト達成時演出
            if ((listItem.Dungeon.IsNotice(1)) && (listItem.IsEnable == true))
            {
                // Checked in order: notice 1 on a playable plate plays open2 with a sound, an
                // unplayable plate plays open3, notice 2 plays Clear, and anything else plays
                // open. For example, a playable plate with only notice 2 plays Clear.
                uiUtil.PlayAnim(listItem.transList, "open2");
                //サウンド	プレート追加時SE	MISSIONLIST_ADD	
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSIONLIST_ADD");
            }
            else if ((listItem.IsEnable == false))
            {
                uiUtil.PlayAnim(listItem.transList, "open3");
            }
            else if ((listItem.Dungeon.IsNotice(2)))
            {
                uiUtil.PlayAnim(listItem.transList, "Clear");
            }
            else
            {
                uiUtil.PlayAnim(listItem.transList, "open");
            }
        }
    }

    /// <summary>
    /// All four open variants count as one finished open each. Close animations are not counted.
    /// </summary>
    private void CallBackAnime(GameObject obj, string tag)
    {
        if (tag == "open" || tag == "open2" || tag == "open3" || tag == "Clear")
        {
            m_PanelOpenCnt++;
        }
    }

    //メニューを開く演出中か？
    public override bool IsPlayOpenAnim()
    {
        // True while the panel is active and fewer opens have finished than there are plates.
        return (m_PanelOpenCnt < m_PanelCnt) && IsActive();
    }

}

/// <summary>
/// Holds one list row: its plate transform, its prefab handle, its dungeon data and the flags that
/// decide whether it can be played.
/// </summary>
public class euiDungeonListItem : nguiListItem
{
    /// <summary>
    /// リストTRANS
    /// </summary>
    public Transform transList
    {
        get;
        set;
    }
    /// <summary>
    /// 背景パネル
    /// </summary>
    public nguiObject plateObj
    {
        get;
        set;
    }
    /// <summary>
    /// 敵アイコン
    /// </summary>
    public nguiObject targetObj
    {
        get;
        set;
    }
    /// <summary>
    /// ダンジョンID
    /// </summary>
    public string DungeonId
    {
        get;
        set;
    }
    /// <summary>
    /// ダンジョン開催中
    /// </summary>
    public bool IsEnable
    {
        get;
        set;
    }
    /// <summary>
    /// 探索Rank条件
    /// </summary>
    public bool IsRank
    {
        get;
        set;
    }
    /// <summary>
    /// アイテム条件
    /// </summary>
    public bool IsItem
    {
        get;
        set;
    }
    /// <summary>
    /// スタミナ条件
    /// </summary>
    public bool IsStamina
    {
        get;
        set;
    }
    /// <summary>
    /// ダンジョンデータ(クエスト情報)
    /// </summary>
    public entityDungeon Dungeon
    {
        get;
        set;
    }

    public void SetDungeon(entityDungeon dungeon)
    {
        Dungeon = dungeon;
        // Uses the same objectId_index format that AddPanelList gives the plate's GameObject.
        DungeonId = dungeon.objectId + "_" + dungeon.index;

        // クエスト開催中
        IsEnable = ConfirmDungeonEnable();
    }

    /// <summary>
    /// Resets all three flags first. If dungeon.enable is false, it returns with all of them still
    /// false.
    /// </summary>
    private bool ConfirmDungeonEnable()
    {
        IsRank = false;
        IsItem = false;
        IsStamina = false;

        if (Dungeon.enable == false)
        {       
            return false;
        }

        // Rank is looked up from the user's count of ITMG0004. The result also supplies the
        // staminaMax used below.
        entityRank item = SingletonMonoBehaviour<dbRank>.instance.GetRank(
            SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0004"));

        // For example, a required rank of 5 against a user rank of 7 sets IsRank.
        if (Dungeon.rank <= item.rank)
        {
            IsRank = true;
        }
        else
        {
            IsRank = false;
        }

        // A dungeon with no itemId passes the item check. Otherwise the user must hold at least
        // itemCnt of the item, and an item they do not hold fails.
        if (string.IsNullOrEmpty(Dungeon.itemId))
        {
            IsItem = true;
        }
        else
        {
            infoItem dungeonitem = SingletonMonoBehaviour<dbUser>.instance.GetItem(Dungeon.itemId);
            if (dungeonitem != null)
            {
                if (Dungeon.itemCnt <= dungeonitem.num)
                {
                    IsItem = true;
                }
                else
                {
                    IsItem = false;
                }
            }
            else
            {
                IsItem = false;
            }
        }

        // Passes if the dungeon's stamina is within the rank's staminaMax, and otherwise falls
        // back to CheckStamina. For example, stamina 30 with staminaMax 20 still passes when the
        // user holds 35 of ITMG0006.
        if (Dungeon.stamina <= item.staminaMax)
        {
            IsStamina = true;
        }
        else if (this.CheckStamina())
        {
            IsStamina = true;
        }
        else
        {
            IsStamina = false;
        }

        // Playable only when the rank, item and stamina checks all pass.
        if ((IsRank == true) && (IsItem == true) && (IsStamina == true))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    //スタミナが足りているか
    public bool CheckStamina()
    {
        // Compares the dungeon's stamina cost with the user's count of ITMG0006. Equal amounts
        // pass.
        int ownedStamina = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0006");

        if(Dungeon.stamina <= ownedStamina)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// ダンジョン開催状況更新
    /// </summary>
    public void RefreshDungeonEnable()
    {
        // UpdateListPanel(true) calls this so the flags match the user's current rank, items and
        // stamina.
        IsEnable = this.ConfirmDungeonEnable();
    }
}
