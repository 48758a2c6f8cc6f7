/*
 * Builds a scrolling player-information screen as a coroutine. It fetches friend counts from the
 * session, loads four UI prefabs and two gauges per party slot, and waits for all of them. It then
 * fills each prefab from the member, user, item and achievement singletons and adds it to a
 * vertical list panel. If any load fails, the scene ends early. SetVisible shows or hides that
 * list, and FinalizeScene releases the gauges, prefabs and list.
 */
using System.Collections;
using Earth.MenuUI.Extention;
using Earth.PartyUI.Extentions;
using UnityEngine;


/// <summary>
/// Scene that owns the gauges and list panel; they are created in SceneMain and released in
/// FinalizeScene.
/// </summary>
public class euiPlayerInfoList : euiScene
{
    /// <summary>
    /// Length of each inner gauge array; GaugeKindHp and GaugeKindExp index into it.
    /// </summary>
    public const int GaugeKind = 2;
    public const int GaugeKindHp = 0;
    public const int GaugeKindExp = 1;

    private nguiObject playerCharaInfoUI;
    private nguiObject playerUserInfoUI;
    private nguiObject playerItemInfoUI;
    private nguiObject playerAccountInfoUI;
    public euiPlayerInfo mainUI;

    /// <summary>
    /// Indexed as [party slot][gauge kind], so gaugeUIs[0][GaugeKindExp] is the EXP gauge of the
    /// first slot.
    /// </summary>
    private euiGauge[][] gaugeUIs;
    /// <summary>
    /// Stays null until CreateList runs, so SetVisible and FinalizeScene check it before use.
    /// </summary>
    private nguiListPanel m_listPanel;

    public override int loadPriority { get { return 10; } }

    /// <summary>
    /// The order is fixed: fetch data, start loads, wait, check errors, initialize gauges, build
    /// the list, then fill each section.
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        // 等倍にスケール調整
        m_transform.localScale = euiLayoutBase.screenScale * Vector3.one;

        // 友達情報取得
        var friendInfo = new commFriendInfo();
        // The request is polled once per frame until it finishes.
        var iconv = SingletonMonoBehaviour<SessionMng>.instance.FriendGetFriendInfo(null);
        while (iconv.IsConnecting()) yield return 0;

        // On failure friendInfo keeps the fresh default object, so the friend row still shows
        // whatever counts that object holds.
        if (iconv.IsSuccess())
        {
            friendInfo = SessionUtil.JsonToFriendGetFriendInfo(iconv);
        }
        string mao_chan_last_file_name = string.Format("Player_Info1_UI", 0);
        string mao_chan_user_file_name = string.Format("Player_Info_rank_UI", 0);
        string mao_chan_item_file_name = string.Format("Player_Info3_UI", 0);
        string mao_chan_account_file_name = string.Format("Player_Info4_UI", 0);

        // These calls only start loading; the isLoaded waits below finish them.
        playerCharaInfoUI = LoadObject(mao_chan_last_file_name);
        playerUserInfoUI = LoadObject(mao_chan_user_file_name);
        playerItemInfoUI = LoadObject(mao_chan_item_file_name);
        playerAccountInfoUI = LoadObject(mao_chan_account_file_name);

        // ゲージ
        gaugeUIs = new euiGauge[GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX][];
        // One HP and one EXP gauge per party slot, all parented to this scene until they are moved
        // under the character prefab below.
        for (int i = 0; i < gaugeUIs.Length; ++i)
        {
            gaugeUIs[i] = new euiGauge[GaugeKind];
            gaugeUIs[i][GaugeKindHp] = AddLayout<euiGauge>(m_transform);
            gaugeUIs[i][GaugeKindHp].Load(euiGauge.GaugeType.HP);
            gaugeUIs[i][GaugeKindExp] = AddLayout<euiGauge>(m_transform);
            gaugeUIs[i][GaugeKindExp].Load(euiGauge.GaugeType.EXP);
        }

        // 完了待ち
        if (!playerCharaInfoUI.isLoaded) yield return WaitLoadObject(playerCharaInfoUI);
        // Each wait runs only when its object is not yet loaded, so objects that are already
        // loaded cost no frame.
        if (!playerUserInfoUI.isLoaded) yield return WaitLoadObject(playerUserInfoUI);
        if (!playerItemInfoUI.isLoaded) yield return WaitLoadObject(playerItemInfoUI);
        if (!playerAccountInfoUI.isLoaded) yield return WaitLoadObject(playerAccountInfoUI);
        while (!gaugeUIs.gaugeIsLoaded()) yield return 0;

        // エラー
        if (playerCharaInfoUI.isError) { EndScene(); yield break; }
        // Any failed prefab ends the scene before gauges are initialized or the list is built.
        if (playerUserInfoUI.isError) { EndScene(); yield break; }
        if (playerItemInfoUI.isError) { EndScene(); yield break; }
        if (playerAccountInfoUI.isError) { EndScene(); yield break; }

        // Runs only after every gauge has loaded, and then polls until ready, ending the scene if
        // any gauge reports an error.
        gaugeUIs.gaugeInitialize();
        while (!gaugeUIs.gaugeIsReady())
        {
            if (gaugeUIs.gaugeIsError()) { EndScene(); yield break; }
            yield return 0;
        }

        // リスト
        CreateList();

        // キャラ情報
        Transform trans = playerCharaInfoUI.Instantiate(m_transform).transform;
        // Runs one behind index, so slot index 1 uses gaugeUIs[0].
        int gaugeCount = 0;
        // Slot numbers in the prefab paths are 1-based, for example index 2 finds
        // "Offset/Pr_Chara2" and "Offset/Status_Offset2".
        for (int index = 1; index <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; ++index)
        {
            Transform infoRootTrans = trans.FindChild( string.Format( "Offset/Pr_Chara{0}", index ));
            Transform statusRootTrans = trans.FindChild(string.Format("Offset/Status_Offset{0}", index));

            euiGauge hpGauge = gaugeUIs[gaugeCount][GaugeKindHp];
            euiGauge expGauge = gaugeUIs[gaugeCount][GaugeKindExp];
            // Moves the gauges under the slot's HP_Set and EXP_Set nodes, then offsets them 10 and
            // 40 units downward inside those nodes.
            uiUtil.SetParent(hpGauge.transform, statusRootTrans.FindChild("HP_Set"));
            uiUtil.SetParent(expGauge.transform, statusRootTrans.FindChild("EXP_Set"));
            hpGauge.transform.localPosition = new Vector3(0f, -10f);
            expGauge.transform.localPosition = new Vector3(0f, -40f);
            hpGauge.transform.SetDepth(10);
            expGauge.transform.SetDepth(10);
            // Gauges are shown for every slot, even when the slot has no member and no value is
            // set.
            hpGauge.Disp();
            expGauge.Disp();

            // A null result leaves that slot's name, face and labels as the prefab has them.
            entityMember presetmem = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, index);
            if (presetmem != null)
            {
                // 有効時データセット：左側のメンバーステータス
                infoRootTrans.SetLabelText("Name Label", presetmem.name);
                infoRootTrans.SetSprite("Face_Img", presetmem.faceImage, true);
                hpGauge.SetValueHP(presetmem);
                expGauge.SetValueExp(presetmem);
                // The HP label shows the maximum HP, and the label under EXP_Set shows the level.
                statusRootTrans.SetLabelNum("HP_Set/HP_Num_Label", presetmem.GetHpMax() );
                statusRootTrans.SetLabelNum("EXP_Set/EXP_Num_Label", presetmem.GetLevel() );

                // JOB開放状態による表示切替
                bool activate = Earth.PartyUI.Home.IsJobActivated;
                statusRootTrans.SetActive("job_Label", activate);
                statusRootTrans.SetActive("star_Label", false);

                // クラス名の設定
                presetmem.SetClassName(statusRootTrans, "job_Label");
            }
            ++gaugeCount;
        }
        trans.SetLabelMsg("Offset/Info_Title/Head Label", "SYS_PINFO_MEMBER_TITLE");
        // Each section is added with a hand-set bounds box, which the list uses to place it below
        // the previous entry.
        m_listPanel.Add(trans.gameObject, new Bounds(new Vector3(-13f, 50f), new Vector3(428f, 214f)), 0);

        // プレイヤー情報
        trans = playerUserInfoUI.Instantiate(m_transform).transform;
        entityRank rankEntity = SingletonMonoBehaviour<dbUser>.instance.GetRank();
        if (rankEntity != null)
        {
            // ランク
            trans.SetLabelNum("Offset/Rank_Title/Label", rankEntity.rank);
            int nextPoint = SingletonMonoBehaviour<dbUser>.instance.GetNextRankPoint();
            // A dash replaces the number when no next-rank points remain or the rank is maxed, for
            // example nextPoint 0 shows "ー".
            if (nextPoint < 1 || SingletonMonoBehaviour<dbUser>.instance.IsRankMax())
            {
                trans.SetLabelText("Offset/Info_Set/Txt03_Icon/Txt03B_Label", "ー");
            }
            else
            {
                trans.SetLabelCurrencyNum("Offset/Info_Set/Txt03_Icon/Txt03B_Label", nextPoint);
            }
        }
        // The confirm button opens the rank-up unlock view whenever it is touched, whether or not
        // rank data was found.
        trans.AddTouchEvent("Offset/Button_Confirm", (go) => Earth.RankUp.OpenUnlock() );
        // 友達数
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", friendInfo.friendCnt);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", friendInfo.maxFriendCnt);
        trans.SetLabelMsg("Offset/Info_Set/Txt04_Icon/Txt04B_Label", "SYS_NUM_2");
        // キズナ結晶
        var spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Info_Set/Txt05_Icon");
        // The icon is replaced only when the sprite component exists, and the count below uses the
        // same item code.
        if (spr != null)
        {
            spr.SetSprite("ITMG0001");
            spr.SetDimensions(40, 40);
        }
        trans.SetLabelCurrencyNum("Offset/Info_Set/Txt05_Icon/Txt05B_Label", SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001"));
        // ジェム
        trans.SetLabelNum("Offset/Info_Set/Txt07_Icon/Txt07B_Label", mainUI.gemInfo.hasCoins);
        trans.SetLabelMsg("Offset/Info_Set/Txt03_Icon/Txt03A_Label", "SYS_PINFO_NEXT_RANK");
        trans.SetLabelMsg("Offset/Info_Set/Txt04_Icon/Txt04A_Label", "SYS_PINFO_NOW_FRIEND");
        trans.SetLabelMsg("Offset/Info_Set/Txt05_Icon/Txt05A_Label", "SYS_PINFO_NOW_GOLD");
        trans.SetLabelMsg("Offset/Info_Set/Txt07_Icon/Txt07A_Label", "SYS_PINFO_NOW_JEM");
        m_listPanel.Add(trans.gameObject, new Bounds(new Vector3(-17f, -72f), new Vector3(452f, 288f)), 0);

        // アイテム系情報
        trans = playerItemInfoUI.Instantiate(m_transform).transform;
        // cnt and max are reused for the equip row and then the skill-material row, each followed
        // by its own InsertMsg pair.
        int cnt, max;
        cnt = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.EQUIP);
        max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.EQUIP);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", cnt);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", max);
        trans.SetLabelMsg("Offset/Info_Set/Txt03_Icon/Txt03B_Label", "SYS_NUM_2");

        cnt = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.SKILLMATERIAL);
        max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.SKILLMATERIAL);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", cnt);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", max);
        trans.SetLabelMsg("Offset/Info_Set/Txt04_Icon/Txt04B_Label", "SYS_NUM_2");
        
        // The non-equip item count and unlocked achievement count are plain numbers and need no
        // message template.
        int xtalCount = SingletonMonoBehaviour<dbUser>.instance.GetNonEquipItemCnt();
        trans.SetLabelNum("Offset/Info_Set/Txt05_Icon/Txt05B_Label", xtalCount);
        
        int achiveCnt = SingletonMonoBehaviour<dbAchievementUser>.instance.GetUnlockNum();
        trans.SetLabelNum("Offset/Info_Set/Txt06_Icon/Txt06B_Label", achiveCnt);

        trans.SetLabelMsg("Offset/Info_Set/Txt03_Icon/Txt03A_Label", "SYS_PINFO_NOW_EQUIP");
        trans.SetLabelMsg("Offset/Info_Set/Txt04_Icon/Txt04A_Label", "SYS_PINFO_NOW_SKILL");
        trans.SetLabelMsg("Offset/Info_Set/Txt05_Icon/Txt05A_Label", "SYS_PINFO_NOW_ITEM");
        trans.SetLabelMsg("Offset/Info_Set/Txt06_Icon/Txt06A_Label", "SYS_PINFO_NOW_ACHIEVE");
        m_listPanel.Add(trans.gameObject, new Bounds(new Vector3(-22f, -96f), new Vector3(446f, 208f)), 0);

        // アカウント情報
        trans = playerAccountInfoUI.Instantiate(m_transform).transform;
        trans.SetLabelMsg("Offset/Info_Set01/Label_title", "SYS_PINFO_ACCOUNT_ID_TITLE");
        trans.SetLabelMsg("Offset/Info_Set03/Txt03A_Label", "SYS_PINFO_ACCOUNT_NOTICE_TITLE");
        entityUser userEntity = SingletonMonoBehaviour<dbUser>.instance.GetUser();
        if (userEntity != null)
        {
            // The ID label is filled only when a user record exists.
            trans.SetLabelText("Offset/Info_Set02/label_ID01", userEntity.userCode );
        }
        m_listPanel.Add(trans.gameObject, new Bounds(new Vector3(-14f, -36f), new Vector3(462f, 280f)), 0);

        // Reached only when every step succeeded, since each error path returns before this, so
        // isInit is set only for a fully built screen.
        m_visible = false;
        isInit = true;
    }

    /// <summary>
    /// Acts only when visibility actually changes, so repeated calls with the same value do
    /// nothing.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (m_visible != visible)
        {
            m_visible = visible;

            // Before CreateList has run, only the flag changes.
            if (m_listPanel != null)
            {
                if ( visible )
                {
                    m_listPanel.Disp(false);
                }
                else
                {
                    m_listPanel.DispOff();
                }
            }
        }
    }

    protected override void FinalizeScene()
    {
        // Gauges are disposed before the field is cleared, then each prefab is unloaded through
        // its ref so the field is reset as well.
        gaugeUIs.gaugeDispose();
        gaugeUIs = null;

        UnloadObject(ref playerCharaInfoUI);
        UnloadObject(ref playerUserInfoUI);
        UnloadObject(ref playerItemInfoUI);
        UnloadObject(ref playerAccountInfoUI);

        // The list may not exist when the scene ended before CreateList.
        if (m_listPanel != null)
        {
            m_listPanel.Unload();
            m_listPanel = null;
        }
    }

    /// <summary>
    /// リスト作成
    /// </summary>
    private void CreateList()
    {
        // Single-column vertical list with a scroll bar, no padding or edge softness, with items
        // placed in index order from the top-left pivot.
        nguiListInfo info = new nguiListInfo();
        info.clipRange = new Vector4(0f, 40f, 490f, 500f);
        info.softness = Vector2.zero;
        info.movement = eNguiListMovement.Vertical;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.TopLeft;
        info.addPos = eNguiListAddPos.BottomRight;
        info.sortByIndex = true;
        info.xNum = 1;
        info.fitItem = false;
        info.scrollBar = true;
        info.scrollBarScale = 1f;

        // The list is parented to this scene's transform, and its collider depth is set to 0 once
        // created.
        m_listPanel = Earth.ListUI.Create("PlayerInfoList", this.transform, info);
        m_listPanel.colliderDepth = 0;
    }
}
