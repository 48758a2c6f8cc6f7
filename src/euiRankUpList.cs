/*
 * Works out and displays the icons for everything a rank unlocks. SetRank stores the rank, and
 * RankInit counts what it opens: dress-up at the activation rank, plants whose dispRank matches,
 * and reward items, along with the stamina gain. SceneMain loads the "RankUp_Info" icon prefab.
 * Showing the scene starts WaitVisible, which waits for the prefab and a rank and then rebuilds
 * the icons. Up to nine icons get fixed grid positions, while more than nine go into a scrolling
 * list panel. Loaded sprites are tracked so Unload can release them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiRankUpList : euiScene {

    /// <summary>
    /// Per-icon data, applied to obj by InitRankUpObj.
    /// </summary>
    public class Icon {
        public GameObject obj = null;
        public string sprite = null;
        public int spriteW = 64;
        public int spriteH = 64;
        public string msgDown = null;
        public string msgUp = null;
        public bool dispNew = false;
        public bool lineTwo = false;
    }

    /// <summary>
    /// Names of the sprites loaded, each only once, so that Unload can release them.
    /// </summary>
    List<string> m_spriteList = new List<string>();
    public List<Icon> m_icons = new List<Icon>();
    /// <summary>
    /// Plant ids whose dispRank equals the shown rank, in dbPlant order.
    /// </summary>
    public List<string> list_plant = new List<string>();
    /// <summary>
    /// Reward ids with their counts at the same index in list_rewardNum.
    /// </summary>
    public List<string> list_reward = new List<string>();
    public List<int> list_rewardNum = new List<int>();
    private entityRank m_entRank = null;

    /// <summary>
    /// Number of icons RankInit expects. It picks the fixed layout in SetInfoPosition and switches
    /// to the list panel above 9.
    /// </summary>
    public int icon_allnum = 0;
    /// <summary>
    /// Stamina gain over the previous rank, set only when RankInit succeeds.
    /// </summary>
    public int staminaUp = 0;
    /// <summary>
    /// True only when the rank equals DRESSUP_ACTIVATE_RANK. The dress-up icon then comes first.
    /// </summary>
    private bool openLooks = false;
    /// <summary>
    /// Set by the parent before StartScene. It hides the glow and "new" marks and lifts layouts of
    /// under four icons by 30.
    /// </summary>
    public bool unlockMode = false;

    private nguiListPanel m_ListPanel = null;
    private nguiObject m_nguiIcon = null;
    private IEnumerator m_WaitVisibleCor = null;

    /// <summary>
    /// Stops WaitVisible before unloading so it cannot use the prefab afterwards.
    /// </summary>
    protected override void FinalizeScene()
    {
        StopVisible();
        Unload();

        GameObject.Destroy(gameObject);
    }

    private void Unload()
    {
        if (m_ListPanel != null)
        {
            m_ListPanel.Unload();
        }
        UnloadObject(ref m_nguiIcon);
        UnloadIconSprites(ref m_spriteList);
    }

    public void ChangeLoadPriority(int pri)
    {
        if (m_nguiIcon != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nguiIcon, pri);
        }
    }




    /// <summary>
    /// If the prefab fails to load, the scene ends and isInit stays false, so WaitVisible never
    /// gets past its wait.
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        isInit = false;
        m_transform.localScale = Vector3.one;

        // load
        if (m_nguiIcon == null)
        {
            m_nguiIcon = LoadObject("RankUp_Info");
        }
        if (!m_nguiIcon.isLoaded)
        {
            yield return WaitLoadObject(m_nguiIcon);
        }

        if (m_nguiIcon.isError)
        {
            EndScene();
            yield break;
        }

        isInit = true;
    }
    /// <summary>
    /// Loads each sprite only once, at priority 10.
    /// </summary>
    private void LoadSpriteAddList(string sprite)
    {
        if (m_spriteList.Contains(sprite) == false) {
            LoadSprite(sprite, 10);
            m_spriteList.Add(sprite);
        }
    }

    /// <summary>
    /// The panel is built once, with 3 columns and vertical scrolling under this scene, drawing 100
    /// above it. Each call then hides and empties it, so a rebuild starts from no items.
    /// </summary>
    private void ListPanelCreate() {
        if (m_ListPanel == null) {
            nguiListInfo info = new nguiListInfo();
            info.clipRange = new Vector4(10,0, 500-26,425);
            info.xNum = 3;
            info.yNum = 1;
            info.movement = eNguiListMovement.Vertical;
            info.softness = new Vector2(0, 12);
            info.addPos = eNguiListAddPos.BottomRight;
            info.padding = Vector2.zero;
            info.pivot = UIWidget.Pivot.TopLeft;
            info.sortByIndex = true; // index が小さい物を優先して表示
            info.fitItem = false; // 画面外から入った場合リストをめり込ませない
            info.scrollBar = true;
            info.scrollBarScale = 1.0f;
            m_ListPanel = Earth.ListUI.Create("RankUpList", transform, info);
            m_ListPanel.colliderDepth = 0;
            m_ListPanel.renderQueue = renderQueue + 100;
            m_ListPanel.transform.localPosition = new Vector3(0,-130);
        }
        m_ListPanel.DispOff();
        m_ListPanel.RemoveAll();
    }
    /// <summary>
    /// Each item gets a 150x140 bounds. Nothing is added when no panel exists, so the caller must
    /// create one first.
    /// </summary>
    private void ListPanelAdd(GameObject obj) {
        if (m_ListPanel == null) {
            return;
        }
        var bounds = new Bounds(new Vector3(0, 0), new Vector3(150, 140));
        m_ListPanel.Add<nguiListItem>(obj, bounds);
    }


    /// <summary>
    /// The counts and lists are filled here, before the scene is shown; WaitVisible only builds the
    /// icons from them.
    /// </summary>
    public void SetRank(entityRank entrank)
    {
        m_entRank = entrank;
        RankInit();
    }

    /// <summary>
    /// Returns true only for rank 2 or higher with a previous rank row. It counts one icon for
    /// dress-up, one per matching plant, and one per reward id known to dbItem. Rewards come in two
    /// passes: non-zero categories first, then category 0, so those sort last. For example, rewards
    /// A (category 0) and B (category 2) are listed as B, A.
    /// </summary>
    private bool RankInit()
    {
        icon_allnum = 0;
    
        // For rank 1, or with no previous row, every count stays 0 and staminaUp keeps its old
        // value.
        if (2 <= m_entRank.rank)
        {
            entityRank preRankData = SingletonMonoBehaviour<dbRank>.instance.GetRank2(m_entRank.rank - 1);
            if (preRankData != null)
            {
                if (m_entRank.rank == GAMEDEFINE.DRESSUP_ACTIVATE_RANK)
                {
                    openLooks = true;
                    icon_allnum++;
                }
                int plantManagedMax = SingletonMonoBehaviour<dbPlant>.instance.GetCount();
                for (int i = 0; i < plantManagedMax; i++)
                {
                    entityPlant plant = SingletonMonoBehaviour<dbPlant>.instance.Get(i);
                    if (plant.dispRank == m_entRank.rank)
                    {
                        list_plant.Add(plant.id);
                        icon_allnum++;
                    }
                }

                bool is_costItem = false;
                for (int i = 0; i < entityRank.reward_max; i++)
                {
                    // Empty slots are skipped, and ids unknown to dbItem are dropped in both
                    // passes.
                    if (m_entRank.reward_id[i] != string.Empty && m_entRank.reward_id[i] != null)
                    {
                        string itemId = Earth.Item.GetItemId(m_entRank.reward_id[i]);
                        if( SingletonMonoBehaviour<dbItem>.instance.Is(itemId)){
                            if (SingletonMonoBehaviour<dbItem>.instance.Get(itemId).category == 0)
                            { 
                                is_costItem = true;
                            }
                            else
                            {
                                list_reward.Add(m_entRank.reward_id[i]);
                                list_rewardNum.Add(m_entRank.reward_num[i]);
                                icon_allnum++;
                            }
                        }
                    }
                }

                // The second pass adds only the category-0 rewards the first pass held back.
                if (is_costItem == true)
                {
                    for (int i = 0; i < entityRank.reward_max; i++)
                    {
                        if (m_entRank.reward_id[i] != string.Empty && m_entRank.reward_id[i] != null)
                        {
                            string itemId = Earth.Item.GetItemId(m_entRank.reward_id[i]);
                            if (SingletonMonoBehaviour<dbItem>.instance.Is(itemId) == false)
                            {
                                continue;
                            }

                            if (SingletonMonoBehaviour<dbItem>.instance.Get(itemId).category != 0)
                            {
                                continue;
                            }

                            list_reward.Add(m_entRank.reward_id[i]);
                            list_rewardNum.Add(m_entRank.reward_num[i]);
                            icon_allnum++;
                        }
                    }
                }

                // For example, staminaMax 50 against 45 gives 5. The parent shows the stamina line
                // only for values above 0.
                staminaUp = m_entRank.staminaMax - preRankData.staminaMax;
                return true;
            }
        }
        return false;
    }

    public override bool IsActive()
    {
        return m_visible;
    }

    /// <summary>
    /// Only showing starts WaitVisible. Hiding records the flag and leaves the icons as they are.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (m_visible != visible)
        {
            m_visible = visible;

            if( visible ){
                StartVisible();
            }
        }
    }

    private void StartVisible()
    {
        StopVisible();
        if (m_WaitVisibleCor == null)
        {
            m_WaitVisibleCor = WaitVisible();
            CoroutineMng.Start(m_WaitVisibleCor);
        }
    }

    private void StopVisible()
    {
        if (m_WaitVisibleCor != null)
        {
            CoroutineMng.Stop(m_WaitVisibleCor);
            m_WaitVisibleCor = null;
        }
    }

    /// <summary>
    /// Yields one frame when SceneMain has not yet requested the prefab, then raises its priority
    /// and waits for both the prefab and a rank. Old icon objects are destroyed before rebuilding,
    /// so showing the scene again does not stack copies.
    /// </summary>
    private IEnumerator WaitVisible()
    {
        if (m_nguiIcon == null) {
            yield return new WaitForEndOfFrame();
        }
        euiLayoutBase.ChangeLoadPriority(m_nguiIcon, 10);
        // Wait Loaded
        while (isInit == false || m_entRank == null)
        {
            yield return new WaitForEndOfFrame();
        }


        // More than nine icons go into the scrolling panel. The frame wait gives the new panel a
        // frame to reposition before items are added.
        if (icon_allnum > 9) {
            ListPanelCreate();
            yield return null;  // reposition
        }
        if (m_icons != null) {
            for (int i = 0; i < m_icons.Count; i++) {
                if (m_icons[i] != null && m_icons[i].obj != null) {
                    GameObject.Destroy(m_icons[i].obj);
                }
            }
            m_icons.Clear();
        }
        LoadRankUpObj();
        InitRankUpObj();

        if (m_ListPanel != null) {
            // The existing comment's reason: repositioning first keeps the panel from flickering.
            m_ListPanel.Reposition();   // セリフ表示の後、似たような場所にあるので、ちらつかないように
            m_ListPanel.Disp(false);
        }
        m_WaitVisibleCor = null;
    }

    /// <summary>
    /// Icons are added in the same order RankInit counts them: dress-up, then plants, then rewards.
    /// GetItemIconBeginIdx depends on that order. A reward's sprite falls back to its item id, and
    /// its lower label is the name, a line break, then the count with its unit.
    /// </summary>
    private void LoadRankUpObj()
    {
        if (openLooks)
        { // 見た目開放
            LoadAndAddListIcon("look_icon", "SYS_SCENE_MODE_HOME", "SYS_EQUIP_CHANGE_DRESSUP", true, 110, 110, true);
        }
        // plant
        for (int i = 0; i < list_plant.Count; i++)
        {
            LoadAndAddListIcon(GetPlantSprite(list_plant[i]), "SYS_SCENE_MODE_BASE", "SYS_" + list_plant[i], true);
        }

        // unlockreward
        for (int i = 0; i < list_reward.Count; i++)
        {
            string itemStrId = Earth.Item.GetItemId(list_reward[i]);
            string spriteFileName = null;
            if( SingletonMonoBehaviour<dbItem>.instance.Is(itemStrId) ){
                spriteFileName = SingletonMonoBehaviour<dbItem>.instance.Get(itemStrId).iconFilename;
            }
            if (spriteFileName == null) {
                spriteFileName = itemStrId;
            }
            LoadAndAddListIcon(spriteFileName, SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_REWARD"), SingletonMonoBehaviour<msgMng>.instance.GetMsg(itemStrId) + "\n" + list_rewardNum[i] + SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetUnitMsgID(itemStrId)), false, 64, 64, true);
        }
    }

    /// <summary>
    /// The first icon is instantiated from the prefab and has its labels adjusted. Later icons
    /// clone m_icons[0].obj, so they inherit those adjustments. Nothing is added when the prefab is
    /// missing.
    /// </summary>
    private void LoadAndAddListIcon(string sprite,string msgUp,string msgDown,bool dispNew = false,int spriteW = 64,int spriteH = 64,bool lineTwo = false)
    {
        if (m_nguiIcon == null)
        {
            return;
        }

        if (m_icons == null)
        {
            m_icons = new List<Icon>();
        }

        Icon icon = new Icon();
        if (m_icons.Count < 1)
        {
            icon.obj = m_nguiIcon.Instantiate(transform);
            EarthUILabel tag = euiLayoutBase.FindComponent<EarthUILabel>(icon.obj.transform, "Offset/Scroll/Label");
            if (tag != null) {
                tag.useRuby = false;
                tag.transform.localPosition = new Vector3(0, 8);
            }
            EarthUILabel tag2 = euiLayoutBase.FindComponent<EarthUILabel>(icon.obj.transform, "Offset/Img/Label");
            if (tag2 != null) {
                tag2.useRuby = false;
            }
        } else {
            icon.obj = GameObject.Instantiate(m_icons[0].obj) as GameObject;
            uiUtil.SetParent(icon.obj.transform, transform);
        }
        
        LoadSpriteAddList(sprite);
        icon.sprite = sprite;
        icon.spriteW = spriteW;
        icon.spriteH = spriteH;
        icon.msgDown = msgDown;
        icon.msgUp = msgUp;
        icon.dispNew = dispNew;
        icon.lineTwo = lineTwo;
        m_icons.Add(icon);
    }

    /// <summary>
    /// Applies each icon's data. Icons are placed through SetInfoPosition with a 1-based index, or
    /// added to the list panel when one exists.
    /// </summary>
    private void InitRankUpObj()
    {
        for (int i = 0; i < m_icons.Count; i++)
        {
            Icon icon = m_icons[i];
            if (icon != null && icon.obj != null)
            {
                // Unlock mode forces dispNew off, so the "New" mark below is hidden too.
                if (unlockMode) {
                    uiUtil.SetActive(icon.obj.transform.Find("Offset/Img/Glow"), false);
                    icon.dispNew = false;
                }
                uiUtil.SetLabelMsg(icon.obj.transform, "Offset/Scroll/Label", icon.msgUp);
                uiUtil.SetLabelMsg(icon.obj.transform, "Offset/Img/Label", icon.msgDown);
                if (!string.IsNullOrEmpty(icon.sprite))
                {
                    uiUtil.SetSprite(icon.obj.transform, "Offset/Img", icon.sprite);
                    uiUtil.SetSpriteSize(icon.obj.transform, "Offset/Img", icon.spriteW, icon.spriteH);
                    if (icon.sprite == "look_icon") // 見た目アイコンだけ調整
                    {
                        icon.obj.transform.Find("Offset/Img").localPosition = new Vector3(0, -60);
                    }
                }
                uiUtil.SetActive(icon.obj.transform, "Offset/New", icon.dispNew);
                //new icon 位置
                icon.obj.transform.Find("Offset/New").localPosition = new Vector3(-48, 18);
                // Two-line labels sit 10 units higher than single-line ones.
                if (icon.lineTwo)
                {
                    icon.obj.transform.Find("Offset/Img/Label").localPosition = new Vector3(0, -20);
                }
                else {
                    icon.obj.transform.Find("Offset/Img/Label").localPosition = new Vector3(0, -30);

                }
                if (0 < icon_allnum) {
                    if (m_ListPanel == null) {
                        SetInfoPosition(icon.obj, i + 1);
                    } else {
                        ListPanelAdd(icon.obj);
                    }
                }
                uiUtil.SetDepthMin(icon.obj, 20);
            }
        }
    }

    /// <summary>
    /// Index in m_icons of the first reward icon. For example, dress-up plus two plants gives 3.
    /// </summary>
    public int GetItemIconBeginIdx()
    {
        int idx = 0;

        if (openLooks)
        { // 見た目開放
            idx++;
        }
        idx += list_plant.Count;

        return idx;

    }


    /// <summary>
    /// Fixed grid for up to nine icons; num is 1-based. One to three icons form one row at -120
    /// (-90 in unlock mode), with x values 0, ±80 or -150/0/150. Four icons form 2+2 rows at
    /// -65/-210 with x ±80. Five icons are 3+2, six are 3+3, seven are 2+3+2 at -10/-145/-280,
    /// eight are 3+3+2, and nine are 3+3+3. Any count and index pair not listed keeps x at 0.
    /// </summary>
    private void SetInfoPosition(GameObject obj, int num)
    {
        float posX = 0;
        float posY = -120;

        if (icon_allnum == 4 && num == 3) {
            posY = -210;
        } else if (icon_allnum >= 4 && icon_allnum <= 6) {
            if (num <= 3) {
                posY = -65;
            } else {
                posY = -210;
            }
        } else if (icon_allnum == 7) {
            if (num <= 2) {
                posY = -10;
            } else if(num >= 6) {
                posY = -280;
            } else {
                posY = -145;
            }
        } else if (icon_allnum > 7) {
            if (num <= 3) {
                posY = -10;
            } else if(num >= 7) {
                posY = -280;
            } else {
                posY = -145;
            }
        }
        if (unlockMode && icon_allnum < 4 ) {
            posY += 30;
        }

        if(icon_allnum == 1){
            posX = 0;
        }
        if(icon_allnum == 2 && num == 1){
            posX = -80;
        }
        if(icon_allnum == 2 && num == 2){
            posX = 80;
        }
        if(icon_allnum == 3 && num == 1){
            posX = -150;
        }
        if (icon_allnum == 3 && num == 2) {
            posX = 0;
        }
        if(icon_allnum == 3 && num == 3){
            posX = 150;
        }
        if(icon_allnum == 4 && num == 1){
            posX = -80;
        }
        if(icon_allnum == 4 && num == 2){
            posX = 80;
        }
        if (icon_allnum == 4 && num == 3) {
            posX = -80;
        }
        if (icon_allnum == 4 && num == 4) {
            posX = 80;
        }
        if (icon_allnum == 5 && num == 1) {
            posX = -150;
        }
        if (icon_allnum == 5 && num == 2) {
            posX = 0;
        }
        if (icon_allnum == 5 && num == 3) {
            posX = 150;
        }
        if(icon_allnum == 5 && num == 4){
            posX = -80;
        }
        if (icon_allnum == 5 && num == 5) {
            posX = 80;
        }
        if ( icon_allnum == 6 && num == 1) {
            posX = -150;
        }
        if (icon_allnum == 6 && num == 2) {
            posX = 0;
        }
        if (icon_allnum == 6 && num == 3) {
            posX = 150;
        }
        if( icon_allnum == 6 && num == 4 ){
            posX = -150;
        }
        if (icon_allnum == 6 && num == 5) {
            posX = 0;
        }
        if (icon_allnum == 6 && num == 6) {
            posX = 150;
        }
        if (icon_allnum == 7 && num == 1) {
            posX = -80;
        }
        if (icon_allnum == 7 && num == 2) {
            posX = 80;
        }
        if (icon_allnum == 7 && num == 3) {
            posX = -150;
        }
        if (icon_allnum == 7 && num == 4) {
            posX = 0;
        }
        if (icon_allnum == 7 && num == 5) {
            posX = 150;
        }
        if (icon_allnum == 7 && num == 6) {
            posX = -80;
        }
        if (icon_allnum == 7 && num == 7) {
            posX = 80;
        }
        if (icon_allnum == 8 && num == 1) {
            posX = -150;
        }
        if (icon_allnum == 8 && num == 2) {
            posX = 0;
        }
        if (icon_allnum == 8 && num == 3) {
            posX = 150;
        }
        if (icon_allnum == 8 && num == 4) {
            posX = -150;
        }
        if (icon_allnum == 8 && num == 5) {
            posX = 0;
        }
        if (icon_allnum == 8 && num == 6) {
            posX = 150;
        }
        if (icon_allnum == 8 && num == 7) {
            posX = -80;
        }
        if (icon_allnum == 8 && num == 8) {
            posX = 80;
        }
        if (icon_allnum == 9 && num == 1) {
            posX = -150;
        }
        if (icon_allnum == 9 && num == 2) {
            posX = 0;
        }
        if (icon_allnum == 9 && num == 3) {
            posX = 150;
        }
        if (icon_allnum == 9 && num == 4) {
            posX = -150;
        }
        if (icon_allnum == 9 && num == 5) {
            posX = 0;
        }
        if (icon_allnum == 9 && num == 6) {
            posX = 150;
        }
        if (icon_allnum == 9 && num == 7) {
            posX = -150;
        }
        if (icon_allnum == 9 && num == 8) {
            posX = 0;
        }
        if (icon_allnum == 9 && num == 9) {
            posX = 150;
        }
        obj.transform.localPosition = new Vector3(posX, posY);
    }

    /// <summary>
    /// Unknown plant ids return null, and InitRankUpObj then leaves that icon's sprite unchanged.
    /// </summary>
    private string GetPlantSprite(string plantId)
    {
        switch(plantId){
            case "PLT_EQUIP":     return "pro_signboard01";
            case "PLT_ARMOR":     return "pro_signboard01";
            case "PLT_COOK":      return "pro_signboard04";
            case "PLT_ITEM":      return "pro_signboard03";
            case "PLT_ACCESSARY": return "pro_signboard02";
            case "PLT_SKILL":     return "pro_signboard05";
        }

        return null;
    }
}
