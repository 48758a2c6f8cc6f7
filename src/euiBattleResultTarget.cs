/*
 * Shows the mission-target result panel after a dungeon and plays its reveal sequence. SceneMain
 * loads the window, title, cup and target prefabs and waits for them. InitTargetPanels then builds
 * one cup and one target panel for each mission target the mission-target table knows, filled from
 * the dungeon entity and the session's reward data. SetVisible starts the WaitVisible coroutine,
 * which waits on the isLoadStart, isLoadStartSpr and isInit flags before it opens or closes the
 * panel. Animation callbacks open each newly achieved cup in order and then enable the OK button.
 * The window's close animation ends the scene, or Close hands over to the full-clear scene when
 * one was created.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiBattleResultTarget : euiScene {
    /// <summary>
    /// Cup sprite used for progress 1; the next one is used for progress 2. SceneMain waits for
    /// both before building panels.
    /// </summary>
    private const string m_cupPic1 = "tt_Result_Target_cap_pat01";
    private const string m_cupPic2 = "tt_Result_Target_cap_pat02";
    /// <summary>
    /// References found under the window prefab plus the text it shows. msg keeps its default only
    /// when m_entDungeon is null at Update_Win.
    /// </summary>
    private class WINDOW {
        public  Transform trans;
        public EarthUIAnimator anim;
        public EarthUILabel label;
        public GameObject btn;
        public EarthUILabel btnLabel;
        //データ系
        public string msg = "missing 地下?階";
        public string btnMsg = "OK";
    }
    /// <summary>
    /// One instance per target panel. anim plays idle, idle2 or open, and clear is shown only while
    /// the target's progress is 1.
    /// </summary>
    private class CUP {
        public GameObject obj;
        public EarthUIAnimator anim;
        public EarthUISprite spr;
        public Transform clear;
    }
    /// <summary>
    /// Also used for the full-clear reward in m_targetComp, where only the data fields are filled
    /// and every UI reference stays null.
    /// </summary>
    public class TARGET {
        //データ系
        public int progress = 0;//0 未  1 達成 2 入手済み
        public GameObject obj;
        public EarthUILabel label;
        public EarthUILabel rewardName;
        public Transform item;
        public EarthUISprite itemSpr;
        public EarthUILabel itemLabelNum;
        public Transform itemNumOffset;
        public Transform skill;
        public EarthUISprite skillSpr;
        public EarthUISprite skillRank;
        //int値，max上限を超えた時の対応のためこの処理を行っている
        public int itemNum_;
        /// <summary>
        /// Assigning itemNum also resets realNum to the same value, so CheckLimitOver must run
        /// after the assignment or realNum stays the full count.
        /// </summary>
        public int itemNum
        {
            set { itemNum_ = realNum = value; }
            get { return itemNum_; }
        }
        /// <summary>
        /// Differs from itemNum only after CheckLimitOver finds that the reward would push the
        /// owned stack past its maximum.
        /// </summary>
        public int realNum { get; private set; } //実際取得出来る数
        public commUniqueItem uniqueItem;
        /// <summary>
        /// True when the unique-item data carries a non-empty id; this is what makes CheckLimitOver
        /// skip the limit test.
        /// </summary>
        public bool isUnique
        {
            get { return !string.IsNullOrEmpty(uniqueItem.itemId); }
        }
        public string msg = "????";
        public string itemID = string.Empty;
        public string itemPic = string.Empty;
        public Transform cupOff;
        public Transform cupOn;
        public Transform clear;
        public Transform carsol;
        public Transform grayOut;

        /// <summary>
        /// 上限オーバー返し用処理
        /// </summary>
        public bool CheckLimitOver()
        {         
            // Unique items and rewards with no id never count as over the limit.
            if (isUnique) return false;     //ユニーク品は例外
            if (string.IsNullOrEmpty(itemID)) return false;
            
            // No owned record, or an item without a limit, means the reward cannot overflow, so it
            // returns false.
            var userItemInfo = SingletonMonoBehaviour<dbUser>.instance.GetItem(itemID);
            if (userItemInfo == null) return false;
            if (!userItemInfo.HasLimit()) return false; //上限アイテム以外は無視
            
            // Compares owned count plus reward against the item's maximum; a total exactly at the
            // maximum is not an overflow.
            int total = userItemInfo.num + itemNum;
            int limit = userItemInfo.mItem.max;
            if (total > limit)
            {
                // Example: owned 95, reward 10, max 100 gives total 105 and realNum = -(105 - 100
                // - 10) = 5, which equals max minus owned, the part that still fits.
                realNum = -(total - limit - itemNum);
                return true;
            }
    
            return false;
        }
    }
    //遷移元からデータを受け取って接続するので
    public entityDungeon m_entDungeon = null;

    // 初期化フラグ
    private bool isLoadStart = false;
    /// <summary>
    /// Set in SceneMain once the panels exist and reward sprites are listed; WaitVisible waits for
    /// it before changing sprite priority.
    /// </summary>
    private bool isLoadStartSpr = false;

    // 新規クリアフラグ
    private bool isCrearFirst = false;
    // フルクリアフラグ
    private bool isComplete = false;
    /// <summary>
    /// Created in SceneMain only on a full clear with a complete reward; Close uses it to hand over
    /// instead of closing.
    /// </summary>
    euiBattleResultTargetComplete m_compScene;
    /// <summary>
    /// Created on the first reward that overflows and reused for later ones; WaitVisible opens the
    /// overflow dialog only when it is non-null.
    /// </summary>
    private Earth.BattleUI.ResultItemLimitOverDialog.MsgData limitOverMsgData = null;

    // コンポーネント
    nguiObject m_nobjWin = null;
    nguiObject m_nobjTitle = null;
    nguiObject m_nobjCup = null;
    nguiObject m_nobjTarget = null;
    /// <summary>
    /// Icon shown in place of the usual sprite when a category G reward's id is GemID; it is
    /// requested up front in Load.
    /// </summary>
    private const string GemPic = "de_icon_gem";
    private const string GemID = "ITMG0002";
    //UI部品
    private WINDOW m_win = new WINDOW();
    /// <summary>
    /// m_cup and m_target grow together through InitCup and InitTarget, so the same index names the
    /// same mission target in both lists.
    /// </summary>
    private List<CUP> m_cup = new List<CUP>();
    private List<TARGET> m_target = new List<TARGET>();
    public TARGET m_targetComp = null;
    /// <summary>
    /// Added to every hard-coded cup position in Update_Cup.
    /// </summary>
    public Vector3 m_vecCup = new Vector3(0, 30.0f, 0);
    public Vector3 m_vecWin = new Vector3(0, 0, 0);
    public Vector3 m_vecTitle = new Vector3(0, 0, 0);

    // 内部メンバ
    private System.Collections.Generic.List<entityMissionTarget> m_entTarget = new List<entityMissionTarget>();

    /// <summary>
    /// Handle of the running WaitVisible coroutine; StartVisible stops any earlier one first, so at
    /// most one runs.
    /// </summary>
    private System.Collections.IEnumerator m_WaitVisibleCor = null;

    // コールバック
    public System.Action m_closeCallBack = null;

    // スプライト
    List<string> m_spriteList = new List<string>();

    /// <summary>
    /// Runs the close callback at most once, clearing it before the rest of teardown. It stops the
    /// visibility coroutine before Unload releases the objects that coroutine works on.
    /// </summary>
    protected override void FinalizeScene()
    {
        if (m_closeCallBack != null) 
        {
            m_closeCallBack();
            m_closeCallBack = null;
        }

        StopVisible();

        Unload();
    }

    /// <summary>
    /// ロード済みのものを破棄する
    /// </summary>
    public void Unload()
    {
        // Releases the four prefabs and every sprite recorded in m_spriteList, then destroys this
        // scene's own GameObject.
        UnloadObject(ref m_nobjWin);                // window
        UnloadObject(ref m_nobjTitle);              // title
        UnloadObject(ref m_nobjCup);                // cup
        UnloadObject(ref m_nobjTarget);             // target
        UnloadSprites(ref m_spriteList);            // sprite

        Destroy(gameObject);
    }

    /// <summary>
    /// Applies to whichever prefabs have been requested so far, then to every listed sprite.
    /// SceneMain passes 50, and WaitVisible later passes 10 and then 40 with 20 for sprites.
    /// </summary>
    public void SetLoadPriority(int pri)
    {
        if (m_nobjWin != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nobjWin, pri);
        }
        if (m_nobjTitle != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nobjTitle, pri);
        }
        if (m_nobjCup != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nobjCup, pri);
        }
        if (m_nobjTarget != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nobjTarget, pri);
        }

        SetLoadPrioritySprite(pri);
    }

    public void SetLoadPrioritySprite(int pri)
    {
        foreach (var spr in m_spriteList)
        {
            euiLayoutBase.ChangeSpriteLoadPriority(spr, pri);
        }
    }

    /// <summary>
    /// リストにスプライトが登録されていなければロードしリストに登録
    /// </summary>
    private void LoadSpriteAddList(string sprite)
    {
        // Null names are skipped. A name is loaded and listed only the first time it is requested,
        // so each listed sprite is released once by Unload.
        if (sprite == null) return;

        if (m_spriteList.Contains(sprite) == false)
        {
            LoadSprite(sprite);
            m_spriteList.Add(sprite);
        }
    }
    /// <summary>
    /// リストに登録されているスプライトをアンロード、
    /// リストから削除
    /// </summary>
    private void UnloadSpriteRemoveList(string sprite)
    {
        // Counterpart of LoadSpriteAddList: unloads a name only if it is listed and then drops it
        // from the list.
        if (sprite == null) return;

        if (m_spriteList.Contains(sprite))
        {
            UnloadSprite(sprite);
            m_spriteList.Remove(sprite);
        }
    }

    /// <summary>初期化</summary>
    protected override IEnumerator SceneMain()
    {
        //初期化前フラグ
        isInit = false;

        // ロード
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
        // Load must run before SetLoadPriority and the waits below, since it creates the
        // nguiObjects they read.
        Load();
        SetLoadPriority(50);
        // Lets WaitVisible move past its first wait if SetVisible was called before loading began.
        isLoadStart = true;

        // ロード待ち
        while (m_nobjWin.isLoaded == false)
        {
            yield return new WaitForEndOfFrame();
        }
        while (m_nobjTitle.isLoaded == false)
        {
            yield return new WaitForEndOfFrame();
        }
        while (m_nobjCup.isLoaded == false)
        {
            yield return new WaitForEndOfFrame();
        }
        while (m_nobjTarget.isLoaded == false)
        {
            yield return new WaitForEndOfFrame();
        }
        // cupsprite
        while (IsLoadedIconSprite(m_cupPic1) == false)
        {
            yield return new WaitForEndOfFrame();
        }
        while (IsLoadedIconSprite(m_cupPic2) == false)
        {
            yield return new WaitForEndOfFrame();
        }
        // sprite
        foreach (var sprite in m_spriteList)
        {
            // Yields a single frame for each sprite not yet loaded without waiting for it to
            // finish; the loop after the panels are built waits fully.
            if (string.IsNullOrEmpty(sprite) == false && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(sprite) == false)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // 作成
        InitWin();
        InitTitle();
        InitTargetPanels();
        
        // Priority is applied again because InitTargetPanels and its helpers added reward sprites
        // to the list.
        SetLoadPrioritySprite(50);
        isLoadStartSpr = true;
        
        // Runs after each panel copied its progress, so panels still show 1 for a new clear while
        // the dungeon entity now records 2.
        GetFirstClearReward();
        
        //アイテム画像のひも付けが終わってから読み込ませないとエラー発生
        foreach (var sprite in m_spriteList)
        {
            // Each listed sprite is awaited fully before Update_Target assigns sprites to the
            // panels.
            while (string.IsNullOrEmpty(sprite) == false && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(sprite) == false)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // Update
        Update_Win();
        if (m_target != null)
        {
            for (int i = 0; i < m_target.Count; ++i)
            {
                // All cups are positioned and given sprites before the target panels are filled.
                Update_Cup(i);
            }
            for (int i = 0; i < m_target.Count; ++i)
            {
                Update_Target(i);
            }
        }

        // The full-clear scene is created only when no target remained unachieved and a complete
        // reward was read from the session.
        if (isComplete)
        {
            if (m_targetComp != null)
            {
                m_compScene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattleResultTargetComplete>(-1);
                m_compScene.m_parent = this;
                m_compScene.StartScene();
            }
        }

        // 初期化完了
        isInit = true; 

        if (m_target != null && m_target.Count < 0)
        {
            EndScene();
        }
    }

    /// <summary>
    /// Each prefab is requested only when its field is still null, so calling Load again does not
    /// load twice.
    /// </summary>
    private void Load()
    {
        if (m_nobjWin == null)
        {
            m_nobjWin = LoadObject("Result_Target_Clear");
        }
        if (m_nobjTitle == null)
        {
            m_nobjTitle = LoadObject("Result_Target_paper");
        }
        if (m_nobjCup == null)
        {
            m_nobjCup = LoadObject("Result_Target_Cap_Anime");
        }
        if (m_nobjTarget == null)
        {
            m_nobjTarget = LoadObject("Result_Target_Info_2");
        }

        LoadSpriteAddList(m_cupPic1);
        LoadSpriteAddList(m_cupPic2);
        LoadSpriteAddList(GemPic);
    }

    private void InitWin()
    {
        // Instantiated hidden; WaitVisible later calls Open or Close.
        m_nobjWin.Instantiate(m_transform);
        uiUtil.SetActive(m_nobjWin.gameObject, false);

        // 各種コンポーネント取得
        m_win.trans = m_nobjWin.transform;
        m_win.anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.trans, "Offset");
        m_win.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.trans, "Offset/Dungeon_Name/Label_Dungeon_Name");
        m_win.btn = euiLayoutBase.FindGameObject(m_win.trans, "Offset/Btn_Next");
        m_win.btnLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_win.btn.transform, "Label");

        // OnEndWinAnim reacts to the end of the open and close animations to drive the cup
        // sequence and end the scene.
        uiUtil.InitAnim(m_win.anim.transform, new string[] { "idle_out", "open", "close" });
        uiUtil.RegisterAnimCallBack(m_win.anim.transform, OnEndWinAnim);
        // TouchClose ignores taps until touchOK is set after every cup animation has run.
        euiButton.AddTouchEventOnce(m_win.btn, EarthUIButton.Trigger.OnClick, TouchClose);
        m_win.trans.localPosition = m_vecWin;
    }
    private void InitTitle()
    {
        m_nobjTitle.Instantiate(m_transform);
        uiUtil.SetActive(m_nobjTitle.gameObject, false);
        var titleLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_nobjTitle.transform, "Offset1/Dg_Label");//ラベル受け取る
        euiLayoutBase.SetLabelMsg(titleLabel, "SYS_RSLT_TRGT_0101");
        uiUtil.InitAnim(m_win.anim.transform, new string[] { "idle_out", "open", "close" });
        m_nobjTitle.transform.localPosition = m_vecTitle;
    }
    private void InitTargetPanels()
    {
        // panelIndex counts only targets found in dbMissionTarget. i indexes the dungeon arrays, so
        // the two can differ when an ID is missing from the table.
        int panelIndex = 0;
        // Without a dungeon entity no panels are built, m_target stays empty and isComplete stays
        // false.
        if (m_entDungeon == null) return;
        
        var targetCount = m_entDungeon.missionTargets.Count; //エンティティ内ミッションターゲット数

        // Full clear starts true when the dungeon has targets and is cleared by any unachieved
        // target or by a missing complete reward.
        if (targetCount > 0) isComplete = true;

        var sod = SingletonMonoBehaviour<svProgressMng>.instance.sessionData;
        if (sod == null) return;

        // ミッションターゲットの情報
        if (sod.missionTargetItems != null && sod.missionTargetItems.isExist)
        {
            //ミッションターゲット数分ループ
            for (int i = 0; i < targetCount; ++i)
            {
                var itemCount = sod.missionTargetItems.itemArr.Length;
                var sessionItem = new commMissionItem();
                // Searches for the session item whose ID matches this target. If nothing matches,
                // sessionItem is left as the last element scanned, or as a new empty item when the
                // array is empty.
                for (int j = 0; j < itemCount; ++j)
                {
                    sessionItem = sod.missionTargetItems.itemArr[j];
                    //同じIDのものが有ればループをぬける
                    if (string.Equals(sessionItem.missionTargetId, m_entDungeon.missionTargets[i]))
                    {
                        break;
                    }
                }
                //エンティティ内のid一致するミッションターゲットがあるか
                if (SingletonMonoBehaviour<dbMissionTarget>.instance.Is(m_entDungeon.missionTargets[i]))
                {
                    var missionTarget = SingletonMonoBehaviour<dbMissionTarget>.instance.Get(m_entDungeon.missionTargets[i]);
                    m_entTarget.Add(missionTarget);
                    InitCup(panelIndex);
                    InitTarget(panelIndex);

                    // The panel just added by InitTarget, at index panelIndex.
                    var target = m_target[panelIndex];
                    //クリア状態
                    if (i < m_entDungeon.missionTargetsProgress.Count)//ダンジョンのミッションターゲット進行の数をこえてないか
                    {
                        // Progress values past the end of the progress list are treated as 0.
                        target.progress = m_entDungeon.missionTargetsProgress[i];//ダンジョンのミッションターゲット進行数取得
                        if (target.progress == 1) isCrearFirst = true;    // 新規クリア
                        // A target counts as unachieved only when its progress is 0 or less and
                        // its id is non-null.
                        if (target.progress <= 0)  // 未達成
                        {
                            if (m_entDungeon.missionTargets[i] != null)
                                isComplete = false;    //一つでも未達成があればフルクリアにならない
                        }
                    }
                    else
                    {
                        target.progress = 0;
                    }
                    //エンティティ内のミッションターゲット取得アイテム使用
                    target.itemID = m_entDungeon.targetRewardItemId[i];
                    target.itemNum = m_entDungeon.targetRewardItemCnt[i];
                    // Called after itemNum is set, since that assignment resets realNum.
                    if(target.CheckLimitOver())
                    {
                        if(limitOverMsgData == null)
                            limitOverMsgData = new Earth.BattleUI.ResultItemLimitOverDialog.MsgData();
                        
                        limitOverMsgData.Add(target.itemID);
                    }

                    // ユニーク品
                    if (sessionItem.isUnique) target.uniqueItem = sessionItem.uniqueItem;

                    // 報酬画像
                    if (target.progress < 2)
                    {
                        // Rewards already taken get no picture, so itemPic stays empty and
                        // Update_Target hides their item icon.
                        LoadItemPicture(panelIndex, target.itemID);			
                    }

                    target.msg = missionTarget.message;
                    ++panelIndex;
                }
            }
        }
        // Only the first element of the complete-item array is read.
        if (sod.missionTargetAllCompleteItem.isExist)
        {
            var completeItem = sod.missionTargetAllCompleteItem.itemArr[0];
            m_targetComp = new TARGET();
            m_targetComp.itemID = completeItem.itemId;
            m_targetComp.itemNum = completeItem.itemCnt;
            // The full-clear reward gets its itemPic set directly, so RewardAnimation's dbItem
            // lookup can pass for it.
            m_targetComp.itemPic = Earth.Item.GetItemId(completeItem.itemId);
            // Marked as newly achieved so RewardAnimation plays its effect.
            m_targetComp.progress = 1;
            if (m_targetComp.CheckLimitOver())
            {
                if(limitOverMsgData == null)
                    limitOverMsgData = new Earth.BattleUI.ResultItemLimitOverDialog.MsgData();
                        
                limitOverMsgData.Add(m_targetComp.itemID);
            }
            if (completeItem.isUnique)
            {
                m_targetComp.uniqueItem = completeItem.uniqueItem;
            }
        }else
        {
            // With no complete reward there is no hand-over, so isComplete is forced false.
            isComplete = false;
        }
    }

    /// <summary>
    /// 報酬アイコンの作成
    /// </summary>
    /// <param name="i"></param>
    /// <param name="pic"></param>
    private void LoadItemPicture(int i,string pic)
    {
        // A null id becomes empty before it is mapped to an item id.
        if (string.IsNullOrEmpty(pic)) pic = string.Empty;
        pic = Earth.Item.GetItemId(pic);
        // When the mapped id differs from the stored one, sprites for both the stored and the new
        // id are requested; for a new panel the stored id is empty.
        if (m_target[i].itemPic != pic)
        {
            LoadSpriteAddList(GetSpriteFileName(m_target[i].itemPic));
            LoadSpriteAddList(GetSpriteFileName(pic));
        }
        m_target[i].itemPic = pic;
    }

    private void InitCup(int i)
    {
        // Must be called with i equal to the current count, since the new entry is read back by
        // that index.
        m_cup.Add(new CUP());
        if (i == 0)
        {
            m_cup[i].obj = m_nobjCup.Instantiate(m_transform);
        }
        else
        {
            // Later cups are cloned from the first cup rather than from the prefab, so the prefab
            // is instantiated once.
            m_cup[i].obj = Instantiate(m_cup[0].obj.gameObject);
            uiUtil.SetParent(m_cup[i].obj.transform, m_transform);
        }
        uiUtil.SetActive(m_cup[i].obj, false);

        var cur = m_cup[i].obj.transform;
        m_cup[i].anim = euiLayoutBase.FindComponent<EarthUIAnimator>(cur, "Cap_Offset");
        m_cup[i].spr = euiLayoutBase.FindComponent<EarthUISprite>(cur, "Cap_Offset/Icon_IMG");
        m_cup[i].clear = cur.Find("Cap_Offset/Clear_Set");

        uiUtil.InitAnim(m_cup[i].anim.transform, new string[] { "idle", "idle2", "open" });
        uiUtil.RegisterAnimCallBack(m_cup[i].anim.transform, OnEndCupAnim);
    }
    private void InitTarget(int i)
    {
        m_target.Add(new TARGET());

        //クローン
        if (i == 0)
        {
            // Panels sit under the window animator, so they move with the window's open and close
            // animations.
            m_target[i].obj = m_nobjTarget.Instantiate(m_win.anim.transform);
        }
        else
        {
            m_target[i].obj = Instantiate(m_target[0].obj);
            uiUtil.SetParent(m_target[i].obj.transform, m_win.anim.transform);
        }

        var cur = m_target[i].obj.transform;
        m_target[i].label = euiLayoutBase.FindComponent<EarthUILabel>(cur, "Offset/Cap_Set_01/Label_Target");
        m_target[i].rewardName = euiLayoutBase.FindComponent<EarthUILabel>(cur, "Offset/Cap_Set_01/Label_Item");
        m_target[i].item = cur.Find("Offset/Cap_Set_01/Item_Set_01");
        m_target[i].itemSpr = euiLayoutBase.FindComponent<EarthUISprite>(cur, "Offset/Cap_Set_01/Item_Set_01/Item_IMG");
        m_target[i].itemLabelNum = euiLayoutBase.FindComponent<EarthUILabel>(cur, "Offset/Cap_Set_01/Num_Back/Label_Num01");
        m_target[i].itemNumOffset = cur.Find("Offset/Cap_Set_01/Num_Back");
        m_target[i].skill = cur.Find("Offset/Cap_Set_01/Skill_Set_01");
        m_target[i].skillSpr = euiLayoutBase.FindComponent<EarthUISprite>(cur, "Offset/Cap_Set_01/Skill_Set_01/Skill_IMG");
        m_target[i].skillRank = euiLayoutBase.FindComponent<EarthUISprite>(cur, "Offset/Cap_Set_01/Skill_Set_01/Rank_IMG");
        m_target[i].cupOff = cur.Find("Offset/Cap_Set_01/Cap01_Img");
        m_target[i].cupOn = cur.Find("Offset/Cap_Set_01/Cap03_Img");
        m_target[i].clear = cur.Find("Offset/Cap_Set_01/Img_Settled");
        m_target[i].carsol = cur.Find("Offset/Info_Window_select");
        m_target[i].grayOut = cur.Find("Offset/Cap_Set_01/Target_bg_Shadow");
        // Depth order: panel 30, cursor 32, gray overlay 90, claimed stamp 91, so the stamp draws
        // above the overlay.
        uiUtil.SetDepth(m_target[i].obj, 30);
        uiUtil.SetDepth(m_target[i].grayOut, 90);
        uiUtil.SetDepth(m_target[i].clear, 91);
        uiUtil.SetDepth(m_target[i].carsol, 32);
    }
    /// <summary>
    /// Removing by index shifts later entries down; cups and targets must be removed at the same
    /// index to stay paired.
    /// </summary>
    private void DeleteCup(int i)
    {
        Destroy(m_cup[i].obj);
        m_cup.Remove(m_cup[i]);
    }
    private void DeleteTarget(int i)
    {
        Destroy(m_target[i].obj);
        UnloadSprite(m_target[i].itemPic);
        m_target.Remove(m_target[i]);
    }

    private void Update_Win()
    {
        if (m_entDungeon != null)
        {
            // The text is rebuilt from the dungeon data; if neither part resolves it stays empty.
            m_win.msg = string.Empty;
            if (!string.IsNullOrEmpty(m_entDungeon.objectId))
            {
                var map = SingletonMonoBehaviour<dbObjMap>.instance.Get(m_entDungeon.objectId);
                // プレイヤーの洞窟名称
                var nameMsgID = string.Empty;
                if(map != null) nameMsgID = map.labelid;
                // Dungeons whose map label is one of these two ids get no name, and only the
                // caption is shown.
                if (nameMsgID != "user_own_party1" && nameMsgID != "debugDungeon")
                {
                    m_win.msg = SingletonMonoBehaviour<msgMng>.instance.GetMsg(nameMsgID);
                }
            }
            if (!string.IsNullOrEmpty(m_entDungeon.caption))
            {
                // Name and caption are joined by one space, for example name "A" and caption "B"
                // give "A B".
                if (m_win.msg != string.Empty) m_win.msg += " ";
                m_win.msg += SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_entDungeon.caption);   // 洞窟階層ID
            }
        }

        if (m_win.label != null) euiLayoutBase.SetLabelMsg(m_win.label, m_win.msg);
        if (m_win.btnLabel != null) euiLayoutBase.SetLabelMsg(m_win.btnLabel, "SYS_RSLT_TRGT_0102");
    }

    private void Update_Cup(int i)
    {
        if (m_cup == null) return;
        if (i >= m_cup.Count) return;

        //進捗 0 達成前 1 達成済み 2 入手済み
        if (m_target[i].progress == 1)
        {
            // Progress 0 keeps whatever sprite the cup prefab has.
            SetSprite(m_cup[i].spr, m_cupPic1);
        }
        else if (m_target[i].progress == 2)
        {
            SetSprite(m_cup[i].spr, m_cupPic2);
        }

        uiUtil.SetActive(m_cup[i].clear, m_target[i].progress == 1);

        // Fixed layouts exist for one to three targets only; with more, cups keep their
        // instantiated positions.
        if (m_target.Count == 1)
        {
            m_cup[i].obj.transform.localPosition = new Vector3(0 + m_vecCup.x, 245 + m_vecCup.y);
        }
        else if (m_target.Count == 2)
        {
            if (i == 0)
            {
                m_cup[i].obj.transform.localPosition = new Vector3(-90 + m_vecCup.x, 245 + m_vecCup.y);
            }
            if (i == 1)
            {
                m_cup[i].obj.transform.localPosition = new Vector3(90 + m_vecCup.x, 245 + m_vecCup.y);
            }
        }
        else if (m_target.Count == 3)
        {
            // With three targets the cups sit at x -160, 0 and 160, the middle one 30 higher, and
            // the outer two tilted by 20 and -20 degrees.
            if (i == 0)
            {
                m_cup[i].obj.transform.localPosition = new Vector3(-160 + m_vecCup.x, 230 + m_vecCup.y);
                m_cup[i].obj.transform.localRotation = Quaternion.AngleAxis(20, Vector3.forward);
            }
            if (i == 1)
            {
                m_cup[i].obj.transform.localPosition = new Vector3(0 + m_vecCup.x, 260 + m_vecCup.y);
            }
            if (i == 2)
            {
                m_cup[i].obj.transform.localPosition = new Vector3(160 + m_vecCup.x, 230 + m_vecCup.y);
                m_cup[i].obj.transform.localRotation = Quaternion.AngleAxis(-20, Vector3.forward);
            }
        }
    }
    private void Update_Target(int i)
    {
        if (m_target == null) return;
        if (i >= m_target.Count) return;

        euiLayoutBase.SetLabelMsg(m_target[i].label, m_target[i].msg);

        // Branch order: taken or no picture hides the reward art; skills with a rank sprite use
        // the skill layout; category G shows its count inside the name; anything else shows icon
        // and count.
        if (m_target[i].progress >= 2 || string.IsNullOrEmpty(m_target[i].itemPic))
        {
            uiUtil.SetActive(m_target[i].item, false);
            uiUtil.SetActive(m_target[i].itemNumOffset, false);
            uiUtil.SetActive(m_target[i].skill, false);
            euiLayoutBase.SetLabelMsg(m_target[i].rewardName, m_target[i].itemPic);
        }
        else if (GetSpriteRankName(m_target[i].itemPic) != null)    // スキルを含む（汎用スキルは除く）
        {
            uiUtil.SetActive(m_target[i].item, false);
            uiUtil.SetActive(m_target[i].skill, true);
            SetSprite(m_target[i].skillSpr,GetSpriteFileName(m_target[i].itemPic));
            SetSprite(m_target[i].skillRank, GetSpriteRankName(m_target[i].itemPic));
            // A count of 1 or less hides the count badge, its label's parent, rather than showing
            // "1".
            if (m_target[i].itemNum <= 1)
            {
                uiUtil.SetActive(m_target[i].itemLabelNum.transform.parent, false);
            }
            else
            {
                uiUtil.SetLabelNum(m_target[i].itemLabelNum, m_target[i].itemNum);
            }
            uiUtil.SetLabelMsg(m_target[i].rewardName, m_target[i].itemPic);
            UpdatePanelSenyou(i, m_target[i].itemPic);
        }
        else if(SingletonMonoBehaviour<dbItem>.instance.Get(m_target[i].itemPic).category == (int)eITEMCATEGORY.G)
        {
            uiUtil.SetActive(m_target[i].item, true);
            uiUtil.SetActive(m_target[i].skill, false);
            //ジェムだけアイコン画像変更
            if (m_target[i].itemPic.GetHashCode() == GemID.GetHashCode())
            {
                SetSprite(m_target[i].itemSpr, GemPic);
            }else {
                SetSprite(m_target[i].itemSpr,GetSpriteFileName(m_target[i].itemPic));
            }
            // Category G hides the count badge and puts the count into the name text, for example
            // name, a space, 5, then the unit message.
            uiUtil.SetActive(m_target[i].itemNumOffset, false);
            string names = SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_target[i].itemPic) + " " + m_target[i].itemNum + SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetUnitMsgID(m_target[i].itemPic));
            euiLayoutBase.SetLabelMsg(m_target[i].rewardName, names);
        }else
        {
            uiUtil.SetActive(m_target[i].item, true);
            uiUtil.SetActive(m_target[i].skill, false);
            SetSprite(m_target[i].itemSpr, GetSpriteFileName(m_target[i].itemPic));
            uiUtil.SetLabelNum(m_target[i].itemLabelNum, m_target[i].itemNum);
            uiUtil.SetLabelMsg(m_target[i].rewardName, m_target[i].itemPic);
        }

        // Cursor and lit cup stay hidden until the cup animation for this target ends; taken
        // targets show the unlit cup, stamp and gray overlay.
        uiUtil.SetActive(m_target[i].carsol, false);
        uiUtil.SetActive(m_target[i].cupOn, false);
        uiUtil.SetActive(m_target[i].cupOff, m_target[i].progress >= 2);
        uiUtil.SetActive(m_target[i].clear, m_target[i].progress >= 2);
        uiUtil.SetActive(m_target[i].grayOut, m_target[i].progress >= 2);

        // 93ずらしは間隔の大きさ、-70は初期位置
        m_target[i].obj.transform.localPosition = new Vector3(0, -70.0f - 93.0f * i);
    }
    private void Update_TargetAfterAnim(int i)
    {
        uiUtil.SetActive(m_target[i].carsol, m_target[i].progress == 1);
        uiUtil.SetActive(m_target[i].cupOn, m_target[i].progress == 1);
    }

    //線装のアイテム情報
    private void UpdatePanelSenyou(int i, string itemId)
    {
        // Category comes from a trigger skill's equipment category, or is SHIELD for a passive
        // skill with PLUS_SENYOU content; anything else stays NONE and hides the icon.
        eEQUIPMENT_CATEGORY cat = eEQUIPMENT_CATEGORY.NONE;
        if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(itemId))
        {
            cat = (eEQUIPMENT_CATEGORY)SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(itemId).equipmentCategory;
        }
        else if(SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(itemId))
        {
            if ((eSKILL_CONTENT)SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(itemId).content == eSKILL_CONTENT.PLUS_SENYOU)
            {
                cat = eEQUIPMENT_CATEGORY.SHIELD;
            }
        }

        // Only categories strictly between NONE and EQUIP_MAX get an equipment icon.
        if (cat > eEQUIPMENT_CATEGORY.NONE && cat < eEQUIPMENT_CATEGORY.EQUIP_MAX)
        {
            // 線装用のアイコン
            string spriteName = GetSpriteEquipIcon(cat);
            LoadSpriteAddList(spriteName);
            SetSprite(m_target[i].itemSpr, spriteName);
            uiUtil.SetActive(m_target[i].item, true);
            // The label is first resized to fit its text; if that width exceeds 168 it is capped
            // at 168 by 16 and set to shrink the text.
            m_target[i].rewardName.overflowMethod = UILabel.Overflow.ResizeFreely;
            if (m_target[i].rewardName.GetComponent<UIWidget>().width > 168)
            {
                m_target[i].rewardName.overflowMethod = UILabel.Overflow.ShrinkContent;
                m_target[i].rewardName.SetDimensions(168, 16);
            }
            uiUtil.SetDepthMin(m_target[i].item, 40);
            // Positioning is deferred to a coroutine, since the icon's place depends on the
            // label's final width.
            CoroutineMng.Start(SetSenyouPostion(m_target[i].item.gameObject, m_target[i].rewardName));
        }
        else
        {
            uiUtil.SetActive(m_target[i].item, false);
        }
    }

    private IEnumerator SetSenyouPostion(GameObject obj, EarthUILabel label)
    {
        // Waits until the icon is active in the hierarchy, then one more frame so the label's
        // width reflects its text.
        while (obj != null && label != null && !obj.activeInHierarchy)
        {
            yield return null;
        }
        if (obj != null && label != null)
        {
            yield return null;
            // Places the icon left of the centred label, for example a width of 100 gives x = 45 -
            // 50 = -5.
            obj.transform.localPosition = new Vector3(45 - label.GetComponent<UIWidget>().width / 2, -22);
        }
    }

    private string GetSpriteEquipIcon(eEQUIPMENT_CATEGORY cat)
    {
        // 装備していない
        if (cat <= eEQUIPMENT_CATEGORY.NONE || cat >= eEQUIPMENT_CATEGORY.EQUIP_MAX)
            return null;

        // Helm, armour and body categories share icons across their two variants.
        switch (cat)
        {
            case eEQUIPMENT_CATEGORY.SHIELD:
                return "itemicon_blue_shield";
            case eEQUIPMENT_CATEGORY.HEAD:
                return "itemicon_blue_helm";
            case eEQUIPMENT_CATEGORY.M_HEAD:
                return "itemicon_blue_helm";
            case eEQUIPMENT_CATEGORY.P_ARMS:
                return "itemicon_blue_armor1";
            case eEQUIPMENT_CATEGORY.M_ARMS:
                return "itemicon_blue_armor1";
            case eEQUIPMENT_CATEGORY.P_BODY:
                return "itemicon_blue_armor2";
            case eEQUIPMENT_CATEGORY.M_BODY:
                return "itemicon_blue_armor2";
            case eEQUIPMENT_CATEGORY.ACCESSORY:
                return "itemicon_blue_accesary";
            default:
                // Any other in-range category uses a two-digit number, for example a category
                // valued 3 gives "itemicon_weapon_03".
                return "itemicon_weapon_" + string.Format("{0:00}", (int)cat);
        }
    }

    protected override void SetVisible(bool visible)
    {
        // Only an actual change restarts the visibility coroutine, so repeated calls with the same
        // value do nothing.
        if (m_visible != visible)
        {
            m_visible = visible;
            StartVisible();
        }
    }

    public override bool IsActive()
    {
        // Reports the window object's own active flag; false before the window prefab has been
        // requested.
        if (m_nobjWin == null) return false;
        if (m_nobjWin.gameObject == null) return false;
        return m_nobjWin.gameObject.activeSelf;
    }

    private void StartVisible()
    {
        // Stops the previous run first, so the null check below always passes.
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

    private IEnumerator WaitVisible()
    {
        // Each wait stage sets load priority as soon as its flag is up, so priorities change even
        // if SetVisible came before loading.
        while (isLoadStart == false)
        {
            yield return new WaitForEndOfFrame();
        }
        SetLoadPriority(10);
        while (isLoadStartSpr == false)
        {
            yield return new WaitForEndOfFrame();
        }
        SetLoadPrioritySprite(10);
        while (isInit == false)
        {
            yield return new WaitForEndOfFrame();
        }
        // After init, prefabs get 40 and sprites 20.
        SetLoadPriority(40);
        SetLoadPrioritySprite(20);
        
        //データ完了画面遷移でクリックで先の画面へ遷移しないように
        SetEnabledColliders(false);
        //フルクリアしていない場合
        if (m_visible == false && !isComplete && m_targetComp != null)
        {
            // Hiding when a complete reward exists without a full clear skips the reward effects
            // and only waits 0.1 seconds.
            yield return new WaitForSeconds(0.1f);//0.1秒後に処理スルー完了画面へ
        }
        else
        {
            if (m_target != null)
            {
                if (m_visible == false)
                {
                    foreach (TARGET target in m_target)
                    {
                        // Starts the scatter effect for each newly achieved reward;
                        // RewardAnimation records the effect count before the first one.
                        RewardAnimation(target);
                    }
                    // フレーム回すのに失敗することがあるので一回かます
                    yield return 0;
                }
            }
            // Waits until the effect's playing count drops back to the count recorded before these
            // rewards, giving up after 15 seconds.
            if (scatterEffect != null)
            {
                float timeoutCounter = 0;
                // A baseline of -99, or any value below 0, means none was recorded, so there is
                // nothing to wait for.
                while (scatterEffect.playingCount > scatterDefaultNum && scatterDefaultNum > -1)
                {
                    timeoutCounter += Time.deltaTime;
                    if (timeoutCounter > 15) break;
                    yield return 0;
                }
                // Reset to -99 so the next RewardAnimation records a fresh baseline.
                scatterDefaultNum = -99;
            }
            if (scatterEffect != null && m_visible == false)
            {
                yield return new WaitForSeconds(0.3f);
            }
            // When hiding, the overflow dialog is shown last and blocks until its callback fires.
            if (m_visible == false && limitOverMsgData != null)
            {
                var isOpenLimitOverDialog = true;
                Earth.BattleUI.ResultItemLimitOverDialog.Open(limitOverMsgData.Build(),
                (bool yes)=>
                {
                    isOpenLimitOverDialog = false;
                });

                while (isOpenLimitOverDialog) yield return 0;
            }
        }

        // The handle is cleared after Open or Close, so a later SetVisible can start a new run.
        if (m_visible) Open(); else Close();
        m_WaitVisibleCor = null;
    }

    void Open()
    {
        // The OK button stays hidden until the cup sequence started by OnEndWinAnim has finished.
        uiUtil.SetActive(m_win.btn, false);
        uiUtil.PlayAnim(m_win.anim.transform, "open");
        // The title only animates when some target was newly cleared.
        if (isCrearFirst)
        {
            uiUtil.PlayAnim(m_nobjTitle.transform, "open");
        }

        if (m_target == null) return;
        // Cups already taken rest in idle2; the others use idle until their open animation.
        for (int i = 0; i < m_cup.Count; ++i)
        {
            if (m_target[i].progress > 1) uiUtil.PlayAnim(m_cup[i].anim.transform, "idle2");
            else uiUtil.PlayAnim(m_cup[i].anim.transform, "idle");
        }
    }
    void Close()
    {
        //　フルクリアしてコンプがtrueならコンプ画面へ遷移,falseなら閉じる
        if (isComplete && m_targetComp != null && m_compScene != null)
        {
            // Clears touchOK and isComplete so the hand-over happens once, and keeps the scene
            // marked visible while the full-clear scene shows.
            touchOK = false;
            isComplete = false;
            m_visible = true;
            m_compScene.Disp();
        }
        else
        {
            //　完了画面
            uiUtil.PlayAnim(m_win.anim.transform, "close");
            // The title closes only if it was opened in Open.
            if (isCrearFirst)
            {
                uiUtil.PlayAnim(m_nobjTitle.transform, "close");
            }

            if (m_target == null) return;
            // Cups are hidden directly; they do not take part in the window's close animation.
            for (int i = 0; i < m_target.Count; ++i)
            {
                uiUtil.SetActive(m_cup[i].obj, false);
            }
        }
    }

    private void StartCupOpen()
    {
        // Stops any cup coroutine still running, so the null check below always passes.
        StopCupOpen();
        if (m_CupOpen == null)
        {
            m_CupOpen = CupOpen();
            CoroutineMng.Start(m_CupOpen);
        }
    }
    private void StopCupOpen()
    {
        if (m_CupOpen != null)
        {
            CoroutineMng.Stop(m_CupOpen);
            m_CupOpen = null;
        }
    }

    /// <summary>
    /// Handle of the running CupOpen coroutine; CupOpen clears it when done.
    /// </summary>
    System.Collections.IEnumerator m_CupOpen = null;
    /// <summary>
    /// Set when the OK button is shown; TouchClose needs both this and isInit.
    /// </summary>
    bool touchOK = false;
    //ミッションターゲット画面初回
    private IEnumerator CupOpen()
    {
        // Only the first cup waits one second after the window opens; later cups start at once.
        if (firstAnim)
        {
            yield return new WaitForSeconds(1.0f);
        }
        firstAnim = false;
        // Plays on the cup at animNum; its end calls OnEndCupAnim, which moves on to the next cup.
        uiUtil.PlayAnim(m_cup[animNum].anim.transform, "open");
        yield return new WaitForSeconds(0.2f);
        // The success sound plays 0.2 seconds into the cup animation.
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_TARGET_SUCCESS");
        // Lights this target's cup and cursor, shown only for progress 1.
        Update_TargetAfterAnim(animNum);
        m_CupOpen = null;
        yield break;
    }

    private void OnEndWinAnim(GameObject obj, string tag)
    {
        // On open, starts with the lowest-index cup whose progress is 1; if none, the OK button is
        // enabled straight away.
        if (tag == "open")
        {
            bool cupStarted = false;
            for (int i = 0; i < m_cup.Count; ++i)
            {
                if (m_target[i].progress == 1)
                {
                    animNum = i;
                    StartCupOpen();
                    cupStarted = true;
                    break;
                }
            }
            if (!cupStarted)
            {
                //OKボタン表示する前にアニメーション
                uiUtil.SetActive(m_win.btn, true);
                //OKボタン表示アニメ後にクリックしたらコンプ画面へ遷移する
                SetEnabledColliders(true);
                touchOK = true;
            }
        }
        // The close animation ends the scene.
        if (tag == "close")
        {
            EndScene();
        }
    }
    /// <summary>
    /// Index of the cup being opened, shared by OnEndWinAnim, CupOpen and OnEndCupAnim.
    /// </summary>
    int animNum = 0;
    private bool firstAnim = true;
    /// <summary>
    /// Set by RewardAnimation; WaitVisible waits on its playing count.
    /// </summary>
    public euiScatterEffect scatterEffect = null;
    /// <summary>
    /// -99 marks that no baseline count has been recorded.
    /// </summary>
    public int scatterDefaultNum = -99;

  　//ミッションターゲット取得後の手順
    private void OnEndCupAnim(GameObject obj, string tag)
    {
        if (tag == "open")
        {
            bool cupStarted = false;
            // The just-opened cup settles into idle2, the same pose Open uses for taken cups.
            uiUtil.PlayAnim(m_cup[animNum].anim.transform, "idle2");
            // Continues after animNum, so each achieved cup opens once in index order; for
            // progress 1, 0, 1 the sequence is cup 0, then cup 2, then the button.
            for (int i = animNum + 1; i < m_cup.Count; ++i)
            {
                if (m_target[i].progress == 1)
                {
                    animNum = i;
                    StartCupOpen();
                    cupStarted = true;
                    break;
                }
            }
            if (!cupStarted)
            {
                uiUtil.SetActive(m_win.btn, true);
                SetEnabledColliders(true);
                touchOK = true;
                // The complete sound plays when no target has progress below 1.
                bool allAchieved = true;
                foreach (TARGET target in m_target)
                {
                    if (target.progress < 1) allAchieved = false;
                }
                if (allAchieved)
                {
                    SingletonMonoBehaviour<SoundMng>.instance.PlaySEOneShotBySec("MISSION_TARGET_COMPLETE", 4.2f, 10);
                }
            }
        }
    }
    private void TouchClose(GameObject obj)
    {
        // Taps are ignored before init and before the button is enabled; colliders and the button
        // are turned off so a second tap cannot repeat this.
        if (isInit && touchOK)
        {
            SetEnabledColliders(false);
            uiUtil.SetActive(m_win.btn, false);
            DispOff();
        }
    }
    private void GetFirstClearReward()
    {
        // Promotes each new clear (1) to taken (2) on the dungeon entity, bounded by both the
        // panel count and the progress list length.
        if (m_entDungeon == null) return;
        // 達成数を超える値が返ってくることが確認されているので、ガードを付ける
        for (int i = 0; i < m_target.Count && i < m_entDungeon.missionTargetsProgress.Count; i++)
        {
            if (m_entDungeon.missionTargetsProgress[i] == 1)
                m_entDungeon.missionTargetsProgress[i] = 2;
        }
    }
	
    public void RewardAnimation(TARGET target)
    {
        // Only newly achieved rewards with a positive count whose itemPic is a known item play the
        // effect.
        if (target == null) return;
        if (target.progress != 1) return;
        if (target.itemNum <= 0) return;
        if (!SingletonMonoBehaviour<dbItem>.instance.Is(target.itemPic)) return;
        scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
        // Records the effect's count before the first reward of this pass is added.
        if (scatterDefaultNum == -99 && scatterEffect != null)
        {
            scatterDefaultNum = scatterEffect.playingCount;
        }

        if (scatterEffect != null)
        {
            var itemId = target.itemID;
            var scatterCount = target.itemNum;
            // Currencies scatter realNum, the capped count, so an overflowing reward scatters only
            // what fits, for example 5 instead of 10.
            if (Earth.Item.IsCurrency(itemId))
            {
                scatterCount = target.realNum;
            }
            // Starts from the skill icon when it is active, otherwise from the item icon.
            var worldV = Vector3.zero;
            if (target.skillSpr != null && target.skillSpr.isActiveAndEnabled)
            {
                worldV = target.skillSpr.transform.position;
            }
            if (target.itemSpr != null && worldV == Vector3.zero)
            {
                worldV = target.itemSpr.transform.position;
            }
            // A count of 0, such as a currency already at its maximum, skips the effect but still
            // hides the icons below.
            if(scatterCount > 0)
            {
                var desc = euiScatterEffect.GenerateDesc.Item.Generate(euiScatterEffect.GetItemType(itemId), worldV, null, itemId, scatterCount);
                if (target.isUnique)
                    desc.SetUnique(target.uniqueItem);
                scatterEffect.CreateFromUI(desc);
            }
            if (target.itemSpr != null)
            {
                // After the effect the item icon stays visible only when both it and the skill
                // icon were active; skill icon and rank are hidden.
                var isActive = false;
                if (target.skillSpr != null && target.itemSpr.isActiveAndEnabled && target.skillSpr.isActiveAndEnabled)
                {
                    isActive = true;
                }
                uiUtil.SetActive(target.itemSpr.transform, isActive);
            }
            if (target.skillSpr != null)
            {
                uiUtil.SetActive(target.skillSpr.transform, false);
            }
            if (target.skillRank != null)
            {
                uiUtil.SetActive(target.skillRank.transform, false);
            }
        }
    }

    /// <summary>
    /// itemIdの画像名の取得
    /// </summary>
    /// <param name="itemId"></param>
    /// <returns></returns>
    private string GetSpriteFileName(string itemId)
    {
        // Unknown ids give an empty name. An explicit icon file wins; skills map by skill
        // category; other items use their id as the sprite name.
        if (SingletonMonoBehaviour<dbItem>.instance.Is(itemId))
        {
            if (SingletonMonoBehaviour<dbItem>.instance.Get(itemId).iconFilename != null)
            {
                return SingletonMonoBehaviour<dbItem>.instance.Get(itemId).iconFilename;
            }
            else if (SingletonMonoBehaviour<dbItem>.instance.Get(itemId).category == (int)eITEMCATEGORY.SKILL)
            {
                // The rank sprite is requested here too, since skill layouts need both images.
                var skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(itemId);
                LoadSpriteAddList(GetSpriteRankName(itemId));

                if (skill != null)
                {
                    switch (skill.skillCategory)
                    {
                        case eSKILL_CATEGORY.VIT:
                            return "button_skill01";
                        case eSKILL_CATEGORY.STR:
                            return "button_skill02";
                        case eSKILL_CATEGORY.INT:
                            return "button_skill03";
                        case eSKILL_CATEGORY.AGI:
                            return "button_skill04";
                    }	
                }
                else
                {
                    // Items in the skill category that have no trigger-skill record use this
                    // generic icon; a trigger skill whose category is not listed falls through to
                    // the empty name.
                    return "button_skill05";
                }
            }
            else
            {
                // Non-skill items with no icon file use the item id itself as the sprite name.
                return itemId;
            }
        }
        return string.Empty;
    }
    /// <summary>
    //itemIdのランク画像名の取得
    /// </summary>
    /// <param name="itemId"></param>
    /// <returns></returns>
    private string GetSpriteRankName(string itemId)
    {
        // Null for unknown ids, for items with an icon file and for non-skills; Update_Target uses
        // a non-null result to choose the skill layout.
        if (SingletonMonoBehaviour<dbItem>.instance.Is(itemId))
        {
            if (SingletonMonoBehaviour<dbItem>.instance.Get(itemId).iconFilename != null)
            {
                return null;
            }
            else if (SingletonMonoBehaviour<dbItem>.instance.Get(itemId).category == (int)eITEMCATEGORY.SKILL)
            {
                // Trigger skills are checked before passive skills; the rank value is appended to
                // the sprite name.
                if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(itemId) != null)
                {
                    return "yk_skill_rank_text_" + SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(itemId).skillRank;
                }
                else if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(itemId) != null)
                {			
                	return "yk_skill_rank_text_" + SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(itemId).skillRank;
                }
            }
        }
        return null;
    }
}
