/*
 * Builds a scrollable detail panel for one dungeon, showing its boss, three mission targets, an
 * optional perfect-clear reward, the normal rewards, up to four encounter monsters and a boss rare
 * drop fetched from the server. SceneMain starts every asset load through Load, polls until the
 * loads finish, then creates the list panel, instantiates the layout and runs the Init methods,
 * which place and hide each section before setting isInit. DispWait, started from SetVisible,
 * waits for isInit, then fills each section through the Update methods and shows them.
 * DoDispRareDrop runs beside it, asking the server for the rare drop and adding that icon once
 * isInit is set. Unload releases every icon, sprite and the list panel when the scene finalizes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiDungeonDetailList : euiScene
{
    /// <summary>
    /// Slot indexes into the dungeon's reward id and count lists: index 0 holds the gold amount
    /// only, and indexes 1 to 3 hold items; Max (4) bounds the loop in LoadRewardItemIcon.
    /// </summary>
    private enum eReward
    {
        Gold1,
        Item1,
        Item2,
        Item3 ,
        Max,
    }

    /// <summary>
    /// Layout object for the panel; stays loaded across SceneMain runs because Load only requests
    /// it when it is still null.
    /// </summary>
    private nguiObject m_DetailUi;
    /// <summary>
    /// Root transform of the instantiated layout; null until Init runs, so every FindChild lookup
    /// in the Init and Update methods depends on Init having run first.
    /// </summary>
    private Transform mTrans;
    public Transform cachedTransform { get { return mTrans; } }
    private nguiListPanel m_listPanel;

    /// <summary>
    /// Names of sprites this scene has requested, so LoadSpriteAndAddList loads each name once and
    /// Unload can release exactly these.
    /// </summary>
    private List<string> m_nguiSpriteList = new List<string>();

    private euiIconMonster m_BossIcon;
    private euiIconItem m_RareItemIcon;
    private euiIconItem m_PerfectItemIcon;
    /// <summary>
    /// Reward item icons keyed by their slot index as a string; monster icons below are keyed by
    /// kind id, so one icon stands for every monster of the same kind.
    /// </summary>
    private Dictionary<string, euiIconItem> m_ItemIconList = new Dictionary<string, euiIconItem>();
    private Dictionary<string, euiIconMonster> m_MonsterIconList = new Dictionary<string, euiIconMonster>();
    /// <summary>
    /// Encounter group ids already expanded, so a group listed twice in Dungeon.encounters is read
    /// only once.
    /// </summary>
    private List<string> m_LoadGroupList = new List<string>();

    /// <summary>
    /// Handles to the running coroutines; SetVisible keeps them so it can stop both when the panel
    /// is hidden, and a non-null handle stops a second copy from starting.
    /// </summary>
    private IEnumerator m_DispWaitCor = null;
    private IEnumerator m_RareDorpCor = null;

    /// <summary>
    /// Must be set before SceneMain runs, because Load and every Init and Update method read it
    /// without a null check.
    /// </summary>
    public entityDungeon Dungeon { get; set; }

    protected override void FinalizeScene()
    {
        Unload();
    }

    protected override IEnumerator SceneMain()
    {
        // Scales the scene root by the global screen scale on all three axes so the fixed pixel
        // positions below stay in proportion.
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        // Cleared first so DispWait and DoDispRareDrop keep waiting while this run of SceneMain is
        // still building the layout.
        isInit = false;

        // リソース読み込み.
        Load();

        // Each wait below polls one frame at a time; the perfect-item icon exists only when
        // targetCompleteItemId is set, so its wait is skipped otherwise.
        if (!m_DetailUi.isLoaded)
        {
            yield return WaitLoadObject(m_DetailUi);
        }
        while (!isBossIconLoaded)
        {
            yield return null;
        }
        if (!string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            while (!isPerfectItemIconLoaded)
            {
                yield return null;
            }
        }
        while (!isRewardItemIconLoaded)
        {
            yield return null;
        }
        while(!isMonsterIconLoaded)
        {
            yield return null;
        }

        // The error check comes after all icon waits, so an asset failure still waits for the icon
        // loads before the scene ends.
        if (m_DetailUi.isError)
        {
            EndScene();
            yield break;
        }
        // CreateList must come before Init, because Init adds the instantiated layout to
        // m_listPanel.
        CreateList();

        Init();
        InitBoss();
        InitTarget();
        if (!string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            InitPerfect();
        }
        InitReward();
        InitMonster();

        // The rare-drop request starts only once per handle; it runs beside DispWait and waits for
        // isInit itself before touching the layout.
        if (m_RareDorpCor == null)
        {
            m_RareDorpCor = DoDispRareDrop();
            CoroutineMng.Start(m_RareDorpCor);
        }

        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        // Returns early when the state does not change, so showing twice does not start a second
        // DispWait and hiding twice does nothing.
        if (m_visible == visible)
        {
            return;
        }
        m_visible = visible;

        if (visible)
        {
            // Raises the layout and every icon to load priority 10 so a visible panel finishes
            // loading ahead of other requests.
            ChangeLoadPriority(m_DetailUi);
            m_BossIcon.ChangeLoadPriority(10);
            if (!string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
            {
                m_PerfectItemIcon.ChangeLoadPriority(10);
            }
            foreach(var item in m_ItemIconList.Values)
            {
                item.ChangeLoadPriority(10);
            }
            foreach (var item in m_MonsterIconList.Values)
            {
                item.ChangeLoadPriority(10);
            }

            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else
        {
            // Hiding stops both coroutines and clears their handles, so the next show starts a new
            // DispWait that refills every section.
            if (m_RareDorpCor != null)
            {
                CoroutineMng.Stop(m_RareDorpCor);
                m_RareDorpCor = null;
            }

            if (m_DispWaitCor != null)
            {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }

            if (m_listPanel != null)
            {
                m_listPanel.DispOff();
            }
        }
    }

    private IEnumerator DispWait()
    {
        // Waits until SceneMain has finished the Init methods, because the Update calls below look
        // up children of mTrans.
        while (!isInit)
        {
            yield return null;
        }

        uiUtil.PlayAnim(mTrans, "open");

        UpdateBoss();
        UpdateTarget();
        if (!string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            UpdatePerfect();
        }
        // A dungeon cleared at least once shows replay reward counts; otherwise first-clear
        // counts, which matches the id list Load chose, so counts and icons come from the same
        // set.
        if(Dungeon.clear_count > 0)
        {
            UpdateReward(Dungeon.replayItemNum);
        }
        else
        {
            UpdateReward(Dungeon.firstItemNum);
        }        
        UpdateMonster();

        m_BossIcon.Disp();
        if (!string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            m_PerfectItemIcon.Disp();
        }
        foreach (var item in m_ItemIconList.Values)
        {
            item.Disp();
        }
        foreach (var item in m_MonsterIconList.Values)
        {
            item.Disp();
        }

        // The list panel is shown only after every section and icon has been filled and displayed.
        m_listPanel.Disp(false);

        // Clearing the handle when finished lets a later SetVisible(true) start DispWait again.
        m_DispWaitCor = null;
    }

    public override bool IsActive()
    {
        // Reports inactive until CreateList has built the list panel and its game object exists.
        if (m_listPanel == null) { return false; }
        if (m_listPanel.gameObject == null) { return false; }
        return m_listPanel.gameObject.activeSelf;
    }

    // リソース読み込み.
    private void Load()
    {
        // The layout is requested only once; a later Load call reuses the existing object.
        if(m_DetailUi == null)
        {
            m_DetailUi = LoadObject("Dungeon_Dtl1_3");
        }

        // 報酬アイテムのアイコン画像を読み込み.
        foreach (var RewardId in Dungeon.targetRewardItemId)
        {
            // Target reward sprites are loaded by their iconFilename when one is set, or by the
            // item id itself; skill items with no iconFilename are skipped because UpdateTarget
            // draws them as skill icons instead of sprites.
            var id = Earth.Item.GetItemId(RewardId);
            var itemData = SingletonMonoBehaviour<dbItem>.instance.Get(id);
            if (itemData != null)
            {
                if (itemData.iconFilename != null)
                {
                    LoadSpriteAndAddList(itemData.iconFilename);
                }
                else
                {
                    if (itemData.category != (int)eITEMCATEGORY.SKILL) // トリガースキルではない.
                    {
                        LoadSpriteAndAddList(id);
                    }
                }
            }
        }

        LoadBossIcon(SingletonMonoBehaviour<dbDungeon>.instance.GetBossIcon(Dungeon));
        LoadPerfectItemIcon(Dungeon.targetCompleteItemId);        
        // Picks the replay reward set after any clear and the first-clear set otherwise, the same
        // choice DispWait makes for the counts.
        if(Dungeon.clear_count > 0)
        {
            LoadRewardItemIcon(Dungeon.replayItemId);
        }
        else
        {
            LoadRewardItemIcon(Dungeon.firstItemId);
        }        
        LoadMonsterIcon(Dungeon.encounters);
    }

    // リソース破棄.
    private void Unload()
    {
        // Releases the layout, every requested sprite, the list panel and each icon, then nulls
        // the references so a second Unload finds nothing left to release.
        DestroyObject(ref m_DetailUi);
        UnloadSprites(ref m_nguiSpriteList);
        if (m_listPanel != null)
        {
            m_listPanel.Unload();
            m_listPanel = null;
        }

        if (m_BossIcon != null)
        {
            m_BossIcon.Unload();
            m_BossIcon = null;
        }
        if (m_RareItemIcon != null)
        {
            m_RareItemIcon.Unload();
            m_RareItemIcon = null;
        }
        if (m_PerfectItemIcon != null)
        {
            m_PerfectItemIcon.Unload();
            m_PerfectItemIcon = null;
        }

        if(m_ItemIconList != null)
        {
            foreach(var item in m_ItemIconList.Values)
            {
                item.Unload();
            }
            m_ItemIconList.Clear();
            m_ItemIconList = null;
        }
        if(m_MonsterIconList != null)
        {
            foreach(var item in m_MonsterIconList.Values)
            {
                item.Unload();
            }
            m_MonsterIconList.Clear();
            m_MonsterIconList = null;
        }
        m_LoadGroupList.Clear();
        m_LoadGroupList = null;
    }

    private void LoadSpriteAndAddList(string spritename)
    {
        // Empty or null names are ignored, and a name already in the list is not loaded again, so
        // repeated rewards or equipment icons share one sprite request.
        if(string.IsNullOrEmpty(spritename) == false)
        {
            if(m_nguiSpriteList == null)
            {
                m_nguiSpriteList = new List<string>();
            }
            if(m_nguiSpriteList.Contains(spritename) == false)
            {
                LoadSprite(spritename, 10);
                m_nguiSpriteList.Add(spritename);
            }
        }

    }

    /// <summary>
    /// The boss icon is created only for a non-empty boss id; it shows the name, boss and dungeon
    /// styling with no collider or background.
    /// </summary>
    private void LoadBossIcon(string bossId)
    {
        if(string.IsNullOrEmpty(bossId) == false)
        {
            m_BossIcon = AddLayout<euiIconMonster>();
            m_BossIcon.dispFlag = euiIconMonster.eDispFlag.Name 
                | euiIconMonster.eDispFlag.Boss 
                | euiIconMonster.eDispFlag.Dungeon
                | euiIconMonster.eDispFlag.ColliderOff
                | euiIconMonster.eDispFlag.NonBack;
            // A bossBattleDt of 0 means the boss has not been fought, and the icon is then drawn
            // as a shadow, matching the hidden skills in UpdateBoss.
            if(Dungeon.bossBattleDt == 0)
            {
                m_BossIcon.dispFlag |= euiIconMonster.eDispFlag.Shadow;
            }
            m_BossIcon.LoadPanel();
            m_BossIcon.LoadIconSprite(bossId);
        }
    }
    /// <summary>
    /// True once the boss icon reports itself enabled; SceneMain polls this every frame.
    /// </summary>
    private bool isBossIconLoaded
    {
        get
        {
            if (m_BossIcon.isEnable == false) return false;
            return true;
        }
    }

    /// <summary>
    /// Created only when the dungeon has a perfect-clear reward; the NEW badge is turned off and
    /// the panel is filled with the normalised item id.
    /// </summary>
    private void LoadPerfectItemIcon(string itemId)
    {
        if (string.IsNullOrEmpty(itemId) == false)
        {
            m_PerfectItemIcon = AddLayout<euiIconItem>();
            m_PerfectItemIcon.useSkillPanel = true;
            m_PerfectItemIcon.dispSetting.dispNew = false;
            m_PerfectItemIcon.Load();
            m_PerfectItemIcon.UpdateIconPanel(Earth.Item.GetItemId(itemId));
        }
    }
    private bool isPerfectItemIconLoaded
    {
        get
        {
            if (m_PerfectItemIcon.isEnable == false) return false;
            return true;
        }
    }

    /// <summary>
    /// Reads idList[1] to idList[3], so the list must hold at least four entries; empty slots get
    /// no icon, which leaves gaps in the slot keys.
    /// </summary>
    private void LoadRewardItemIcon(List<string> idList)
    {
        for (int i = 0; i < (int)eReward.Max; i++)
        {
            if (i == (int)eReward.Gold1)
            {
                continue;
            }
            if (string.IsNullOrEmpty(idList[i]) == true)
            {
                continue;
            }
            var item = AddLayout<euiIconItem>();
            item.useSkillPanel = true;
            item.dispSetting.dispNew = false;
            item.Load();
            item.UpdateIconPanel(Earth.Item.GetItemId(idList[i]));
            // Icons are keyed by slot index, so UpdateReward can read each slot's count.
            m_ItemIconList.Add(i.ToString(), item);
        }
    }
    /// <summary>
    /// True when the dictionary is empty or every reward icon is enabled.
    /// </summary>
    private bool isRewardItemIconLoaded
    {
        get
        {
            foreach (var item in m_ItemIconList.Values)
            {
                if (item.isEnable == false) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Only ids that name an encounter group are expanded; other ids in the list add no icon, and
    /// each group's four enemy slots per encounter go through the single-monster overload.
    /// </summary>
    private void LoadMonsterIcon(List<string> idList)
    {
        foreach(var id in idList)
        {
            if(m_LoadGroupList.Contains(id))
            {
                continue;
            }
            // モンスターグループ.
            if (SingletonMonoBehaviour<dbEncounterEnemy>.instance.IsGroup(id) == true)
            {
                // 出現モンスター一覧読み込み.
                var encounterList = SingletonMonoBehaviour<dbEncounterEnemy>.instance.GetGroup(id);
                foreach (var encounter in encounterList)
                {
                    LoadMonsterIcon(encounter.enemy1);
                    LoadMonsterIcon(encounter.enemy2);
                    LoadMonsterIcon(encounter.enemy3);
                    LoadMonsterIcon(encounter.enemy4);
                }
                m_LoadGroupList.Add(id);
            }
        }
    }
    /// <summary>
    /// Adds at most four monster icons in encounter order and one per monster kind; the first
    /// monster id found for a kind decides which sprite that icon shows.
    /// </summary>
    private void LoadMonsterIcon(string monsterId)
    {
        if(string.IsNullOrEmpty(monsterId) == true)
        {
            return;
        }
        if(m_MonsterIconList.Count >= 4)    // 5匹目からのアイコンは描画しない
        {
            return;
        }
        string kindId = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(monsterId);
        if(kindId == null)
        {
            return;
        }
        if (m_MonsterIconList.ContainsKey(kindId) == true)
        {
            return;
        }

        var monsterIcon = AddLayout<euiIconMonster>();
        monsterIcon.dispFlag = euiIconMonster.eDispFlag.Name
            | euiIconMonster.eDispFlag.Dungeon
            | euiIconMonster.eDispFlag.ColliderOff
            | euiIconMonster.eDispFlag.NonBack;
        monsterIcon.LoadPanel();
        monsterIcon.LoadIconSprite(monsterId);
        m_MonsterIconList.Add(kindId, monsterIcon);
    }
    /// <summary>
    /// True when no monster icons exist or every one is enabled.
    /// </summary>
    private bool isMonsterIconLoaded
    {
        get
        {
            foreach (var item in m_MonsterIconList.Values)
            {
                if (item.isEnable == false) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// UI初期化.
    /// </summary>
    private void Init()
    {

        // GameObjectの作成
        m_DetailUi.Instantiate(gameObject);
        // mTrans is set here, so every later FindChild depends on Init having run first.
        mTrans = m_DetailUi.transform;

        var trans = mTrans;
        // The layout starts hidden with its animations registered; DispWait later plays open on
        // it.
        uiUtil.SetActive(trans, false);
        uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close", });

        // The list entry's bounds set the scroll height: 770 without a perfect-clear section and
        // 920 with one, giving 150 extra units for that section.
        if(string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            var bounds = new Bounds(new Vector3(0, 0), new Vector3(510, 770));
            m_listPanel.Add(trans.gameObject, bounds);
        }
        else
        {
            var bounds = new Bounds(new Vector3(0, 0), new Vector3(510, 920));
            m_listPanel.Add(trans.gameObject, bounds);
        }
    }

    /// <summary>
    /// ボス枠表示初期化.
    /// </summary>
    private void InitBoss()
    {
        // With a perfect-clear reward the boss row moves up by 80, from y 390 to 470, to make room
        // for the section placed in the middle.
        var bossInfo = mTrans.FindChild("Offset/Plate/Info_Boss");

        uiUtil.SetActive(bossInfo, false);
        if (string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            bossInfo.localPosition = new Vector3(-88, 390);
        }
        else
        {
            bossInfo.localPosition = new Vector3(-88, 470);
        }

        // All three skill slots start hidden with placeholder labels; UpdateBoss shows only the
        // slots whose skill exists and fills in real names after the boss has been fought.
        uiUtil.SetActive(bossInfo, "Boss_Skill/Skill_Set01", false);
        uiUtil.SetActive(bossInfo, "Boss_Skill/Skill_Set02", false);
        uiUtil.SetActive(bossInfo, "Boss_Skill/Skill_Set03", false);

        uiUtil.SetParent(m_BossIcon.trans, bossInfo);
        m_BossIcon.trans.localPosition = new Vector3(-100, -90);
        m_BossIcon.trans.localScale = new Vector3(0.9f, 0.9f, 0.9f);

        uiUtil.SetLabelMsg(bossInfo, "Label_Boss", "SYS_DUNGEON_BOSS");
        uiUtil.SetLabelMsg(bossInfo, "Boss_Skill/Skill_Set01/Skill_Label", "？？？？？？？？？");
        uiUtil.SetLabelMsg(bossInfo, "Boss_Skill/Skill_Set02/Skill_Label", "？？？？？？？？？");
        uiUtil.SetLabelMsg(bossInfo, "Boss_Skill/Skill_Set03/Skill_Label", "？？？？？？？？？");
    }

    /// <summary>
    /// 達成目標表示初期化.
    /// </summary>
    private void InitTarget()
    {
        // Shifted up by 80 when a perfect-clear section exists, the same offset as the boss and
        // rare rows.
        var targetInfo = mTrans.FindChild("Offset/Plate/Info_Target");

        uiUtil.SetActive(targetInfo, false);
        if (string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            targetInfo.localPosition = new Vector3(-8, 230);
        }
        else
        {
            targetInfo.localPosition = new Vector3(-8, 310);
        }

        // Each of the three target slots starts with its item image, count backing and skill image
        // hidden; UpdateTarget shows the one that fits each reward type.
        for (int i = 0; i < 3; ++i)
        {
            uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (i + 1) + "/Item_Set_0" + (i + 1)), false);
            uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (i + 1) + "/Num_Back"), false);
            uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (i + 1) + "/Skill_Set_0" + (i + 1)), false);
        }

        uiUtil.SetLabelMsg(targetInfo, "TargetLabel", "SYS_DUNGEON_ACHIEVE");
    }

    /// <summary>
    /// 完全クリア報酬表示初期化
    /// </summary>
    private void InitPerfect()
    {
        var perfectInfo = mTrans.FindChild("Offset/Plate/Info_Perfect");

        uiUtil.SetActive(perfectInfo, false);
        // Placed at y 0, between the target section above and the reward section below, which both
        // move apart when this section exists.
        perfectInfo.localPosition = new Vector3(-8, 0);

        uiUtil.SetParent(m_PerfectItemIcon.trans, perfectInfo);
        m_PerfectItemIcon.trans.localPosition = new Vector3(0, -85);
        m_PerfectItemIcon.trans.localScale = new Vector3(0.9f, 0.9f, 0.9f);

        m_PerfectItemIcon.gameObject.name = m_PerfectItemIcon.GetItemId;
        // Touch and long-touch handlers are cleared so the icon only displays and does not react
        // to taps.
        m_PerfectItemIcon.SetTouchEvent(null);
        m_PerfectItemIcon.SetTouchEventLong(null);

        uiUtil.SetLabelMsg(perfectInfo, "Label", "SYS_DUNGEON_PERFECT_REWARD");
    }

    /// <summary>
    /// 通常報酬表示初期化.
    /// </summary>
    private void InitReward()
    {
        var rewardInfo = mTrans.FindChild("Offset/Plate/Info_Reward");

        uiUtil.SetActive(rewardInfo, false);
        // Moved down by 75, from y -80 to -155, when the perfect-clear section exists; the monster
        // section moves by the same amount.
        if (string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            rewardInfo.localPosition = new Vector3(-8, -80);
        }
        else
        {
            rewardInfo.localPosition = new Vector3(-8, -155);
        }

        // Icons are spaced 110 apart from x -60 in dictionary order, so three icons sit at -60, 50
        // and 160.
        int iconNo = 0;
        foreach(var itemIcon in m_ItemIconList.Values)
        {
            iconNo++;
            uiUtil.SetParent(itemIcon.trans, rewardInfo);
            itemIcon.trans.localPosition = new Vector3(-60 + 110 * (iconNo-1), -85);
            itemIcon.trans.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            itemIcon.gameObject.name = itemIcon.GetItemId;
            itemIcon.SetTouchEvent(null);
            itemIcon.SetTouchEventLong(null);
        }

        if (Dungeon.clear_count > 0)
        {
            uiUtil.SetLabelMsg(rewardInfo, "Reward_Label", "SYS_DUNGEON_REPEAT_REWARD");
        }
        else
        {
            uiUtil.SetLabelMsg(rewardInfo, "Reward_Label", "SYS_DUNGEON_REWARD");
        }
    }

    /// <summary>
    /// モンスター情報表示初期化.
    /// </summary>
    private void InitMonster()
    {
        // Monster row moves down by 75 with a perfect-clear section, as the reward row does.
        var monsterInfo = mTrans.FindChild("Offset/Plate/Info_Monster");

        uiUtil.SetActive(monsterInfo, false);
        if (string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            monsterInfo.localPosition = new Vector3(-8, -235);
        }
        else
        {
            monsterInfo.localPosition = new Vector3(-8, -310);
        }

        int iconIndex = 0;
        foreach (var monsterIcon in m_MonsterIconList.Values)
        {
            // 親の設定
            uiUtil.SetParent(monsterIcon.trans, monsterInfo);
            // Centres the row on x 0 with 120 between icons: with three icons the x values are
            // -120, 0 and 120, and with four they are -180, -60, 60 and 180.
            monsterIcon.trans.localPosition = new Vector3((-60 * (m_MonsterIconList.Count - 1)) + (iconIndex * 120), -85);
            ++iconIndex;
            monsterIcon.trans.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        }

        uiUtil.SetLabelMsg(monsterInfo, "Label", "SYS_DUNGEON_MONSTER");
    }

    /// <summary>
    /// 表示位置などの初期化
    /// </summary>
    public void CreateList()
    {
        var listInfo = new nguiListInfo();
        // NGUI clip ranges give centre x, centre y, width and height, so the visible window is 510
        // by 650 centred at y -15; the 770 or 920 high content set in Init scrolls vertically
        // within it.
        listInfo.clipRange= new Vector4(0, -15, 510, 650);
        listInfo.softness = new Vector2(0, 20);
        listInfo.movement = eNguiListMovement.Vertical;
        listInfo.padding = Vector2.zero;                             // アイテム間の隙間
        listInfo.pivot = UIWidget.Pivot.Top;
        listInfo.addPos = eNguiListAddPos.BottomRight;
        listInfo.sortByIndex = true;
        listInfo.xNum = 1;                                          // 横に1列に並べる
        listInfo.fitItem = false;
        listInfo.scrollBar = true;

        m_listPanel = Earth.ListUI.Create("DungeonDetailList", transform, listInfo);
        m_listPanel.colliderDepth = 0;
    }

    /// <summary>
    /// ボス枠固有情報更新.
    /// </summary>
    private void UpdateBoss()
    {
        // 表示を強制ON
        Transform bossInfo = mTrans.FindChild("Offset/Plate/Info_Boss");
        // Shown even when no monster data is found, in which case the skill slots keep the hidden
        // state from InitBoss.
        uiUtil.SetActive(bossInfo, true);

        var bossData = SingletonMonoBehaviour<dbMonster>.instance.Get(SingletonMonoBehaviour<dbDungeon>.instance.GetBossIcon(Dungeon));
        if(bossData == null)
        {
            return;
        }

        var skillList = new List<string>();

        // Checks the boss's first three special skills; a slot whose skill id already appeared in
        // an earlier slot stays hidden, so a repeated skill is listed once.
        for (int index = 0; index < 3; ++index)
        {
            if (bossData.spSkills[index] == null) { continue; }
            if (skillList.Contains(bossData.spSkills[index].skillId)) { continue; }

            // 表示ONにする.
            uiUtil.SetActive(bossInfo, "Boss_Skill/Skill_Set0" + (index + 1), true);

            // Once the boss has been fought the slot shows the skill's icon, name and category
            // colour; before that only the placeholder label from InitBoss shows and the icon is
            // hidden.
            if (Dungeon.bossBattleDt != 0) // 戦闘済み.
            {
                // スキル情報取得.
                var skillData = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(bossData.spSkills[index].skillId);
                if (skillData == null) { continue; }

                uiUtil.SetSkillIconMini(bossInfo, "Boss_Skill/Skill_Set0" + (index + 1) + "/Skill_IMG", skillData.skillCategory, false);

                uiUtil.SetLabelMsg(bossInfo, "Boss_Skill/Skill_Set0" + (index + 1) + "/Skill_Label", skillData.id);
                uiUtil.SetSkillLabelColor(bossInfo, "Boss_Skill/Skill_Set0" + (index + 1) + "/Skill_Label", skillData.skillCategory, false);
            }
            else
            {
                uiUtil.SetActive(bossInfo, "Boss_Skill/Skill_Set0" + (index + 1) + "/Skill_IMG", false);
            }

            skillList.Add(bossData.spSkills[index].skillId);
        }
    }

    /// <summary>
    /// 達成目標表示更新.
    /// </summary>
    private void UpdateTarget()
    {
        // 表示を強制ON
        Transform targetInfo = mTrans.FindChild("Offset/Plate/Info_Target");
        uiUtil.SetActive(targetInfo, true);

        // Fills the three fixed target slots, so missionTargetsProgress, missionTargets,
        // targetRewardItemId and targetRewardItemCnt must each hold at least three entries.
        for (int count = 0; count < 3; ++count)
        {
            // 達成状態を表示
            bool isClear = Dungeon.missionTargetsProgress[count] > 0;
            uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (count + 1) + "/Cap"), isClear);
            uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (count + 1) + "/Cap_back"), !isClear);
            uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (count + 1) + "/Img_Settled"), isClear);
            uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (count + 1) + "/Target_bg_Shadow"), isClear);

            uiUtil.SetLabelMsg(targetInfo, "Cap_Set_0" + (count + 1) + "/Label_Target", Dungeon.missionTargets[count]);

            var rewardId = Earth.Item.GetItemId(Dungeon.targetRewardItemId[count]);
            var itemData = SingletonMonoBehaviour<dbItem>.instance.Get(rewardId);
            // A known non-gold reward shows its name from the message table, plus its count only
            // while the target is not cleared; gold or an unknown id instead gets one text line of
            // name, full-width space, count and unit, so a count of 500 reads name, space, 500,
            // then unit.
            if (itemData != null && itemData.category != (int)eITEMCATEGORY.G) // ゴールドではない.
            {
                uiUtil.SetLabelMsg(targetInfo, "Cap_Set_0" + (count + 1) + "/Label_Item", rewardId);
                if (isClear == false)
                {
                    uiUtil.SetActive(targetInfo, "Cap_Set_0" + (count + 1) + "/Num_Back", true);
                    uiUtil.SetLabelText(targetInfo, "Cap_Set_0" + (count + 1) + "/Num_Back/Label_Num01", Dungeon.targetRewardItemCnt[count].ToString());
                }
            }
            else
            {
                string itemText = SingletonMonoBehaviour<msgMng>.instance.GetMsg(rewardId) + "　" + Dungeon.targetRewardItemCnt[count] + SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetUnitMsgID(rewardId));
                uiUtil.SetLabelText(targetInfo, "Cap_Set_0" + (count + 1) + "/Label_Item", itemText);
            }

            // IMG
            if (itemData != null && itemData.category == (int)eITEMCATEGORY.SKILL && itemData.iconFilename == null)
            {
                // トリガースキル(iconFilenameが無いものがトリガースキル)
                uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (count + 1) + "/Skill_Set_0" + (count + 1)), true);
                var triggerData = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(rewardId);
                if (triggerData != null)
                {
                    uiUtil.SetSkillIcon(targetInfo, "Cap_Set_0" + (count + 1) + "/Skill_Set_0" + (count + 1) + "/Skill_IMG", triggerData.skillCategory, false);
                    uiUtil.SetSkillIconRank(targetInfo, "Cap_Set_0" + (count + 1) + "/Skill_Set_0" + (count + 1) + "/Rank_IMG", triggerData.skillRank, false);
                    // Trigger skills tied to an equipment category get a small equipment badge
                    // beside the label.
                    UpdatePanelSenyou(count, (eEQUIPMENT_CATEGORY)triggerData.equipmentCategory);
                }
                else
                {
                    // パッシブスキル
                    var passiveData = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(rewardId);
                    if (passiveData != null)
                    {
                        uiUtil.SetSkillIcon(targetInfo, "Cap_Set_0" + (count + 1) + "/Skill_Set_0" + (count + 1) + "/Skill_IMG", eSKILL_CATEGORY.PASSIVE, false);
                        uiUtil.SetSkillIconRank(targetInfo, "Cap_Set_0" + (count + 1) + "/Skill_Set_0" + (count + 1) + "/Rank_IMG", passiveData.skillRank, false);
                        // A passive that adds a trigger skill gets the shield badge.
                        if (passiveData.content == (int)(ePassiveContent.AddTriggerSkill))
                        {
                            UpdatePanelSenyou(count, eEQUIPMENT_CATEGORY.SHIELD);
                        }
                    }
                }
            }
            else
            {
                // アイテム
                uiUtil.SetActive(targetInfo, ("Cap_Set_0" + (count + 1) + "/Item_Set_0" + (count + 1)), true);
                // Plain items use the same sprite choice Load made: iconFilename when set,
                // otherwise the reward id as the sprite name.
                if (itemData != null && itemData.iconFilename != null)
                {
                    uiUtil.SetSprite(targetInfo, "Cap_Set_0" + (count + 1) + "/Item_Set_0" + (count + 1) + "/Item_IMG", itemData.iconFilename);
                }
                else
                {
                    uiUtil.SetSprite(targetInfo, "Cap_Set_0" + (count + 1) + "/Item_Set_0" + (count + 1) + "/Item_IMG", rewardId);
                }
            }
        }
    }

    /// <summary>
    /// 専用装備表示更新.
    /// </summary>
    private void UpdatePanelSenyou(int i, eEQUIPMENT_CATEGORY skillWepon)
    {
        // Uses the slot's Item_Set object as the equipment badge, even though the slot shows a
        // skill image; categories outside NONE to MAX hide it.
        var trans = mTrans.FindChild("Offset/Plate/Info_Target");
        var objItem = euiLayoutBase.FindGameObject(trans, "Cap_Set_0" + (i + 1) + "/Item_Set_0" + (i + 1));
        var sprite = euiLayoutBase.FindComponent<EarthUISprite>(objItem.transform, "Item_IMG");

        if (skillWepon > eEQUIPMENT_CATEGORY.NONE && skillWepon < eEQUIPMENT_CATEGORY.MAX)
        {
            string sprName = GetSpriteEquipIcon(skillWepon);
            // The badge sprite is requested here rather than in Load because its name depends on
            // skill data read only at update time.
            LoadSpriteAndAddList(sprName);
            SetSprite(sprite, sprName);
            uiUtil.SetActive(objItem, true);

            var label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Cap_Set_0" + (i + 1) + "/Label_Item");
            // The label first resizes to its text; if that is wider than 168 it switches to
            // shrinking within 168 by 16, so the badge placed next to it stays within the plate.
            label.overflowMethod = UILabel.Overflow.ResizeFreely;
            if (label.GetComponent<UIWidget>().width > 168)
            {
                label.overflowMethod = UILabel.Overflow.ShrinkContent;
                label.SetDimensions(168, 16);
            }
            uiUtil.SetDepthMin(objItem, 20);
            // Runs as a coroutine because the badge position depends on the label width, which is
            // read only after the object becomes active.
            CoroutineMng.Start(SetSenyouPostion(objItem, label));
        }
        else
        {
            uiUtil.SetActive(objItem, false);
        }
    }

    private IEnumerator SetSenyouPostion(GameObject obj, EarthUILabel label)
    {
        // Stops waiting if either object is destroyed; after activation one more frame passes
        // before the width is read.
        while (obj != null && label != null && !obj.activeInHierarchy)
        {
            yield return null;
        }
        if(obj != null && label != null)
        {
            yield return null;
            // UIWidget.width is an int, so the halving truncates: a width of 168 gives x = 45 - 84
            // = -39, and 101 gives 45 - 50 = -5.
            obj.transform.localPosition = new Vector3(45 - label.GetComponent<UIWidget>().width / 2, -22);
        }
    }

    private string GetSpriteEquipIcon(eEQUIPMENT_CATEGORY cat)
    {
        // Returns null for categories at or outside the NONE to MAX bounds; UpdatePanelSenyou
        // checks the same range before calling.
        if (!(cat > eEQUIPMENT_CATEGORY.NONE && cat < eEQUIPMENT_CATEGORY.MAX)) { return null; }

        switch (cat)
        {
            // 盾
            case eEQUIPMENT_CATEGORY.SHIELD:
                return "itemicon_blue_shield";

            // 兜
            case eEQUIPMENT_CATEGORY.HELM_NAKED:
            case eEQUIPMENT_CATEGORY.HELM_MAGIC:
                return "itemicon_blue_helm";

            // 鎧
            case eEQUIPMENT_CATEGORY.ARMOR_NAKED:
            case eEQUIPMENT_CATEGORY.ARMOR_MAGIC:
                return "itemicon_blue_armor1";

            // アクセサリ：腕
            case eEQUIPMENT_CATEGORY.ACCESSORY_NAKED:
            case eEQUIPMENT_CATEGORY.ACCESSORY_MAGIC:
                return "itemicon_blue_armor2";

            // アクセサリ：複数.
            case eEQUIPMENT_CATEGORY.ACCESSORY:
                return "itemicon_blue_accesary";

            // 装備武器.
            default:
                // Any other category gets its enum value padded to two digits, so a value of 7
                // yields the suffix 07.
                return "itemicon_weapon_" + string.Format("{0:00}", (int)cat);
        }
    }

    private void UpdatePerfect()
    {
        var perfectInfo = mTrans.FindChild("Offset/Plate/Info_Perfect");
        uiUtil.SetActive(perfectInfo, true);

        // Count display follows the item category: equipment and skills hide it, gold hides it but
        // still stores the count, and other items show the count from targetCompleteItemCnt.
        var itemData = SingletonMonoBehaviour<dbItem>.instance.Get(m_PerfectItemIcon.GetItemId);
        if (itemData != null)
        {
            if (itemData.category == (int)eITEMCATEGORY.EQUIPMENT
                || itemData.category == (int)eITEMCATEGORY.SKILL)
            {
                m_PerfectItemIcon.dispSetting.dispCount = false;
            }
            else
            {
                if (itemData.category == (int)eITEMCATEGORY.G)
                {
                    m_PerfectItemIcon.dispSetting.dispCount = false;
                    m_PerfectItemIcon.dispSetting.countNum = Dungeon.targetCompleteItemCnt;
                }
                else
                {
                    m_PerfectItemIcon.dispSetting.dispCount = true;
                    m_PerfectItemIcon.dispSetting.countNum = Dungeon.targetCompleteItemCnt;
                }
            }
        }
    }

    private void UpdateReward(List<int> numList)
    {
        var rewardInfo = mTrans.FindChild("Offset/Plate/Info_Reward");
        uiUtil.SetActive(rewardInfo, true);

        // gold1
        uiUtil.SetLabelText(rewardInfo, "Gold/Num Label", numList[(int)eReward.Gold1].ToString());
        uiUtil.SetLabelMsg(rewardInfo, "Gold/Unit Label", Earth.Item.GetUnitMsgID("ITMG0001"));

        int itemNum = 0;
        foreach (var pair in m_ItemIconList)
        {
            var itemIcon = pair.Value;
            // Slot keys come from LoadRewardItemIcon, so parsing the key recovers which count
            // entry in numList belongs to this icon.
            itemNum = int.Parse(pair.Key);
            var itemData = SingletonMonoBehaviour<dbItem>.instance.Get(itemIcon.GetItemId);
            if (itemData != null)
            {
                // Same count rules as UpdatePerfect: equipment and skills hide the count, and gold
                // hides it while still storing it.
                if (itemData.category == (int)eITEMCATEGORY.EQUIPMENT
                    || itemData.category == (int)eITEMCATEGORY.SKILL)
                {
                    itemIcon.dispSetting.dispCount = false;
                }
                else
                {
                    if (itemData.category == (int)eITEMCATEGORY.G)
                    {
                        itemIcon.dispSetting.dispCount = false;
                        // itemNum is the icon's own slot index, so each icon reads its own slot
                        // after Gold1.
                        itemIcon.dispSetting.countNum = numList[itemNum];
                    }
                    else
                    {
                        itemIcon.dispSetting.dispCount = true;
                        itemIcon.dispSetting.countNum = numList[itemNum];
                    }
                }
            }
        }
    }

    private void UpdateMonster()
    {
        var monsterInfo = mTrans.FindChild("Offset/Plate/Info_Monster");
        uiUtil.SetActive(monsterInfo, true);
    }

    private IEnumerator DoDispRareDrop()
    {
        // Asks the server for the boss drop of this dungeon and polls each frame until the request
        // stops connecting; a failed request leaves the rare section hidden.
        CommData data = SingletonMonoBehaviour<SessionMng>.instance.ExplorationCheckBossDrop(null, Dungeon.objectId, Dungeon.index);
        while (data.IsConnecting())
        {
            yield return 0;
        }

        if (data.IsSuccess())
        {
            SessionUtil.commTreasure comm = SessionUtil.JsonToExplorationCheckBossDrop(data);

            // An empty drop id creates no icon, so the coroutine ends and the rare section stays
            // hidden.
            LoadRareItemIcon(Earth.Item.GetItemId(comm.itemId1));
            if (m_RareItemIcon == null)
            {
                yield break;
            }
            while (!isRareItemIconLoaded)
            {
                yield return null;
            }
            // Waits for isInit because InitRareItem looks up children of mTrans, which exists only
            // after SceneMain has run Init.
            while (!isInit)
            {
                yield return null;
            }

            InitRareItem();
            UpdateRareItem();

            m_RareItemIcon.Disp();
        }
    }

    private void LoadRareItemIcon(string itemId)
    {
        // Empty ids are ignored, leaving m_RareItemIcon null for DoDispRareDrop to check; the icon
        // loads at priority 10 at once and never shows a count.
        if(string.IsNullOrEmpty(itemId) == true)
        {
            return;
        }
        m_RareItemIcon = AddLayout<euiIconItem>();
        m_RareItemIcon.useSkillPanel = true;
        m_RareItemIcon.dispSetting.dispNew = false;
        m_RareItemIcon.dispSetting.dispCount = false;
        m_RareItemIcon.ChangeLoadPriority(10);
        m_RareItemIcon.Load();
        m_RareItemIcon.UpdateIconPanel(Earth.Item.GetItemId(itemId));
    }
    /// <summary>
    /// Dereferences m_RareItemIcon, so DoDispRareDrop polls it only after checking the icon was
    /// created.
    /// </summary>
    private bool isRareItemIconLoaded
    {
        get
        {
            if (m_RareItemIcon.isEnable == false) return false;
            return true;
        }
    }

    private void InitRareItem()
    {
        var rareInfo = mTrans.FindChild("Offset/Plate/Info_Rare");

        uiUtil.SetActive(rareInfo, false);
        // Placed to the right of the boss row, at x 156, and moved up by the same 80 as the boss
        // row when a perfect-clear section exists.
        if (string.IsNullOrEmpty(Dungeon.targetCompleteItemId))
        {
            rareInfo.localPosition = new Vector3(156, 390);
        }
        else
        {
            rareInfo.localPosition = new Vector3(156, 470);
        }

        uiUtil.SetParent(m_RareItemIcon.trans, rareInfo);
        m_RareItemIcon.trans.localPosition = new Vector3(0, -90);
        m_RareItemIcon.trans.localScale = new Vector3(0.9f, 0.9f, 0.9f);

        m_RareItemIcon.gameObject.name = m_RareItemIcon.GetItemId;
        // Touch handlers are cleared, as for the other reward icons, so the rare icon only
        // displays.
        m_RareItemIcon.SetTouchEvent(null);
        m_RareItemIcon.SetTouchEventLong(null);

        uiUtil.SetLabelMsg(rareInfo, "Label_Rare", "SYS_DUNGEON_REWARD_BOSS");
    }

    private void UpdateRareItem()
    {
        var rareInfo = mTrans.FindChild("Offset/Plate/Info_Rare");
        // Shows the rare section once InitRareItem has placed the icon; DoDispRareDrop then
        // displays the icon itself.
        uiUtil.SetActive(rareInfo, true);
    }
}
