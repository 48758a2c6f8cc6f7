/// <summary>
/// Static entry point through which mission flow and battle logic drive the battle window UI for a
/// given party number. DownloadMission may download a first-time mission's files behind a fade and
/// a confirmation dialog before Glue.Mission.Start. PreLoadMission and SetupMission start sub-party
/// loading and sound. The coroutines StartMission, OpenBattleWindow, CloseBattleWindow and
/// EndMission each sequence UI state and then invoke an optional callback. Nearly every battle UI
/// method looks up the party's euiBattleWindow through GetWindowUI and forwards the call, doing
/// nothing when the window or its child UI is missing. State is shared through singletons: the
/// mission fields on nguiMng that InitMissionOnGameStart writes and the mission methods read, and
/// the InBattle state that OnBattleStart and OnBattleEnd toggle together with touch, targeting and
/// enemy status UI.
/// </summary>
public static class SubPartyUI
{
    #region Context

    /// <summary>
    /// Passes logError false, so a missing window for partyNum yields false without a log instead
    /// of an error entry.
    /// </summary>
    public static bool IsActiveWindow(int partyNum)
    {
        euiBattleWindow windowUI;
        if (Earth.BattleUI.Window.Get(partyNum, out windowUI, false))
        {
            return windowUI.IsActive();
        }
        return false;
    }

    #endregion Context

    #region Mission

    /// <summary>
    /// The check runs as a coroutine through CoroutineMng. This call returns before any fade,
    /// dialog or download happens, and the caller gets no completion signal.
    /// </summary>
    public static void DownloadMission()
    {
        CoroutineMng.Start(UpdateDownloadMission());
    }

    private static System.Collections.IEnumerator UpdateDownloadMission()
    {
        // The mission comes from nguiMng.missionEntity, which InitMissionOnGameStart stores. When
        // it is null the coroutine ends without starting anything.
        var mission = SingletonMonoBehaviour<nguiMng>.instance.missionEntity;
        if (mission != null)
        {
            var isNeedDL = false;
            var filemap = eLOAD_FILEMAP.NONE;
            // Files are only checked when the clear count is 0. A mission cleared before starts at
            // once, even if its file map is not downloaded.
            if (Glue.Mission.GetClearCount(mission.objectId, mission.index) == 0)
            {
                filemap = Earth.Download.Mission.GetFileMap(mission.objectId, mission.index);
                // Download is needed only when a file map exists and Earth.Download.IsDownloaded
                // reports it missing. A NONE file map counts as nothing to download.
                if (filemap != eLOAD_FILEMAP.NONE && !Earth.Download.IsDownloaded(filemap))
                {
                    isNeedDL = true;
                }
            }

            // The download path runs in strict order, and each wait yields one frame per poll:
            // fade out and wait, prioritise the file map and wait, ask the user and wait. Then it
            // either downloads with a progress display and starts the mission, or it cancels.
            if (isNeedDL)
            {
                var iFilemap = (int)filemap;
                // The same rq value is passed to both FadeTo calls, the fade-out below and the
                // fade back at the end.
                const int rq = 20000;
                SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, rq, 0.5f, 0.375f);
                while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
                {
                    yield return null;
                }

                Glue.File.DownloadPriority(iFilemap);
                while (Glue.File.WaitDownloadPriority())
                {
                    yield return null;
                }

                // GetDialogResult is read only after IsDispDialog turns false. A true result means
                // the download and mission start go ahead.
                Glue.UI.DispDialogDL("SYS_MISSION_DL");
                while (Glue.UI.IsDispDialog())
                {
                    yield return null;
                }

                if (Glue.UI.GetDialogResult())
                {
                    Glue.File.StartDownload();
                    Glue.UI.DispDownload(iFilemap);
                    while (Glue.UI.IsDispDownload())
                    {
                        yield return null;
                    }

                    // The mission starts only after the download display has closed.
                    Glue.Mission.Start();
                }
                else
                {
                    // Declining cancels the prioritised download and the mission is not started.
                    // The fade back below still runs, so the screen is restored either way.
                    Glue.File.CancelDownload();
                }
                // Runs after both the accept and the decline branch, with the same rq as the
                // fade-out.
                SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, rq, .0f, 0.5f);
            }
            else
            {
                // No download is needed here: the mission was cleared before, has no file map, or
                // is already downloaded. The mission starts with no fade or dialog.
                Glue.Mission.Start();
            }
        }
    }

    /// <summary>
    /// Starts three loads for partyNum and waits for none of them: the sub-party preload, the
    /// friend avatar when dbMember has one at slot PARTY_MEMBER_MAX, and the background for the
    /// current missionEntity.
    /// </summary>
    public static void PreLoadMission(int partyNum)
    {
        // サブパーティの先行ロードを開始
        SingletonMonoBehaviour<SubPartyMng>.instance.StartPreLoadSubParty(partyNum);

        // フレンドのロードを開始
        var member = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, GAMEDEFINE.PARTY_MEMBER_MAX);
        if (member != null)
        {
            // 前衛と被ってしまう場合は、ロードの優先度を下げてダウンロード時間短縮
            if (SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(3) != null)
            {
                // Avatar 3 gets load priority 10 before the friend load is queued. This happens
                // only when that avatar exists and a friend member was found.
                SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(3).SetLoadPriority(10);
            }
            SingletonMonoBehaviour<AvatarMng>.instance.LoadFriendAvatar(member);
        }

        // The background preload reads nguiMng.missionEntity, so it uses whatever mission
        // InitMissionOnGameStart last stored.
        SingletonMonoBehaviour<SubPartyMng>.instance.StartPreLoadBG(partyNum, SingletonMonoBehaviour<nguiMng>.instance.missionEntity, true);
    }

    public static void SetupMission(int partyNum, System.Collections.Generic.List<infoItem> items, System.Collections.Generic.List<string> cooking, string myselfCooking = null, bool isFriend = false, string userCode = null)
    {
        // Forwards missionObjID, missionEntity and missionLabelID as cached on nguiMng by
        // InitMissionOnGameStart, together with the item and cooking lists. The optional arguments
        // are passed on unchanged, with null and false as defaults.
        SingletonMonoBehaviour<SubPartyMng>.instance.StartSubParty(partyNum, SingletonMonoBehaviour<nguiMng>.instance.missionObjID, SingletonMonoBehaviour<nguiMng>.instance.missionEntity, SingletonMonoBehaviour<nguiMng>.instance.missionLabelID, items, cooking, myselfCooking, isFriend, userCode);

        // isMissionTypeField is also set in InitMissionOnGameStart. Field missions play
        // MISSION_START and all others play seMAPCHANGE. BGM is stopped in both cases.
        if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
        {
            SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_START");
        }
        else
        {
            SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seMAPCHANGE");
        }
        SingletonMonoBehaviour<SoundMng>.instance.StopBGM();

        var partyTopModelController = SingletonMonoBehaviour<nguiMng>.instance.modelController;
        // The party top model controller may be absent; its background is unloaded only when
        // nguiMng holds one.
        if (partyTopModelController != null)
        {
            partyTopModelController.UnloadBackground();
        }
    }

    /// <summary>
    /// Coroutine: nothing runs until it is iterated. Order: disconnect notices in multiplayer, a
    /// button lock while the stamina animation finishes plus one second, a fade of the battle
    /// window backdrop, waits for fades and for euiDungeon to close, then cb if it is not null.
    /// </summary>
    public static System.Collections.IEnumerator StartMission(int partyNum, System.Action cb)
    {
        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
        {
            var infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
            if (infoList != null)
            {
                // 切断メッセージのみ表示して、ゲスト情報は削除しない
                foreach (var map in infoList)
                {
                    // A notice is opened for each player whose entry is neither enabled nor an
                    // NPC, titled with the friend's name. Enabled players and NPCs get none.
                    if (map.Value.enable == false && map.Value.npc == false)
                    {
                        Earth.BattleUI.Disconnect.Open(map.Value.friend.name);
                    }
                }
            }
        }
        // 時間差が生まれるとボタンクリックが効いてしまうので、こちらでフラグを管理
        // ロビーのCClickボタンは、ラグのあるメソッドではロックできない
        euiButtonMng.instance.callbackEnabled = false;

        // entityDungeon を使わない場合、搭乗が残っていたら、強制的に停止
        var staminaUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStamina>();
        // staminaUI is fetched once. When it is null the loop is skipped; otherwise it yields one
        // frame at a time until IsPlayAnim returns false.
        while (staminaUI != null)
        {
            if (staminaUI.IsPlayAnim() == false)
            {
                break;
            }

            yield return null;
        }

        // callbackEnabled stays false through this fixed one-second wait and is restored only by
        // the next line, so stopping the coroutine before then leaves it false.
        yield return new UnityEngine.WaitForSeconds(1f);

        euiButtonMng.instance.callbackEnabled = true;

        // 右下のパーティ情報などを黒へ画像に切り替え
        SingletonMonoBehaviour<nguiMng>.instance.DispOffTopUI(null);

        // バトルウィンドウ背景
        var backUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleWindowBack>();
        // The backdrop fade happens only when a euiBattleWindowBack scene exists. Without it, the
        // code goes straight to waiting on any fade already playing.
        if (backUI != null)
        {
            SingletonMonoBehaviour<nguiMng>.instance.FadeIn(0.375f);
            SingletonMonoBehaviour<nguiMng>.instance.FadeOut(backUI, 1f, 0.375f);
            // These two yields put two frames between starting the fades above and the first
            // IsFadePlay poll below.
            yield return null;
            yield return null;
        }
        // Runs whether or not backUI exists, so any fade already in progress also delays cb.
        while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
        {
            yield return null;
        }

        // ダンジョン系のUIを全て閉じるまで待つ
        while (SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiDungeon>())
        {
            yield return null;
        }

        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// Coroutine that waits for the window's isInit and then calls Disp. If no window is found, the
    /// wait is skipped and cb still runs. If windowUI becomes null while waiting, Unity's null
    /// comparison for destroyed objects ends the loop without Disp.
    /// </summary>
    public static System.Collections.IEnumerator OpenBattleWindow(int partyNum, System.Action cb)
    {
        euiBattleWindow windowUI;
        if (Earth.BattleUI.Window.Get(partyNum, out windowUI, true))
        {
            while (windowUI != null)
            {
                if (windowUI.isInit)
                {
                    windowUI.Disp();
                    break;
                }
                yield return null;
            }
        }

        // FieldListenerScene.OnOpen で、キャラクタの回転を強制設定している
        // バトルウィンドウを開いた時に、キャラクタの向きを初期化して、フィールド時に戻っていくのを防止
        var maxCount = 4;
        // localRotation is recorded for avatars 0 to 3 in one pass and written back in a second
        // pass. Indices with no avatar are skipped in both passes, and their slots keep the
        // default quaternion.
        var saveRotation = new UnityEngine.Quaternion[maxCount];
        for (var i = 0; i < maxCount; ++i)
        {
            var avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(i);
            if (avatar != null)
            {
                saveRotation[i] = avatar.GetTransform().localRotation;
            }
        }
        for (var i = 0; i < maxCount; ++i)
        {
            var avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(i);
            if (avatar != null)
            {
                avatar.GetTransform().localRotation = saveRotation[i];
            }
        }

        // cb runs after the rotations are restored, whether or not a window was found.
        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// Although it is a coroutine, all the work happens on the first MoveNext, and yield break then
    /// ends it. Order: avatar display mode and revival, close or end the window scene and switch
    /// mode, clear status changes, unlock and force-close the battle menus, destroy the friend
    /// avatar, then cb.
    /// </summary>
    public static System.Collections.IEnumerator CloseBattleWindow(int partyNum, System.Action cb)
    {
        // アバターを、非表示モードに設定
        // 非表示モードなら、全ライトが表示されてしまうため、フィールドモードに変更
        SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Field);

        // バトル終了
        // 生きているキャラクタをkillして再生成すると、タグ違いでワープ移動などする
        // 死んでいるキャラクタだけ再生成
        SingletonMonoBehaviour<AvatarMng>.instance.ReviveAvatars();

        euiBattleWindow windowUI;
        // logError is false. Without a window, the scene close, FinalizeFieldMission and the
        // Switcher change are skipped, but the status clearing, forced closes and DestroyFriend
        // below still run.
        if (GetWindowUI(partyNum, out windowUI, false))
        {
            //ドラマロードでアクティブじゃないときに閉じられないのでここで初期化。 #2624
            windowUI.InitializeTargetCursor(Earth.Battle.SubPartyTargetInfoBuilder.None);

            //アイテムとクエストを同時にこなした際に、ここがバグ花パラメータ画面で閉じられなかったのでアクティブのチェックを追加 #2227
            //同じ理由で、非アクティブなら SetScene(false) と OnClose() を直接呼んで終了
            if (windowUI.IsDisp() == false)
            {
                windowUI.EndScene();
            }
            else
            {
                windowUI.DispOff();
            }
            // FinalizeFieldMission runs after either the EndScene or the DispOff branch.
            SingletonMonoBehaviour<earthUI>.instance.FinalizeFieldMission();

            // ダンジョンから飛んできた時は、メニューを復帰させる
            var sessionMission = SingletonMonoBehaviour<svProgressMng>.instance.sessionData;
            // A dungeon session from svProgressMng sends Switcher to Menu mode. A null session or
            // a non-dungeon session sends it to Field.
            if (sessionMission != null && sessionMission.isDungeon)
            {
                SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Menu);
            }
            else
            {
                SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Field);
            }
        }

        // Runs for partyNum even when no window was found above.
        Earth.BattleUI.Chara.ClearChangeStatusAll(partyNum);

        // 個別でメニュー等をオンオフしていると、同時に起動等が考慮されずに再開されていない場合がある
        // 問答無用で強制的にオンオフさせるメソッドを実行
        // バトル終了時に一番重い処理を行っていたので、初めに移動
        Earth.BattleUI.PauseMenu.DontOpen = false;
        // OnBattleStart sets these locks to true and OnBattleEnd also clears them. Clearing them
        // here as well means closing the window unlocks them even without OnBattleEnd.
        Earth.BattleUI.CookInfoWindow.Lock = false;
        Earth.BattleUI.CookInfo.Lock = false;
        Earth.Effect.BunchSelfManaged.RequestClose();   // エフェクトもほかのシーンに影響があるので、強制終了
        Earth.BattleUI.PauseMenu.ForceClose(partyNum);  // ポーズメニューは最後だったので投げなしで良し
        Earth.BattleUI.GiveupMenu.ForceClose(partyNum); // 同上
        Earth.BattleUI.GameOver.ForceClose(partyNum);   // 同上
        Earth.BattleUI.CookInfoWindow.DispOff();        // 説明ダイアログが出ていたら、強制終了

        // The friend avatar loaded by PreLoadMission through LoadFriendAvatar is destroyed before
        // cb runs.
        SingletonMonoBehaviour<AvatarMng>.instance.DestroyFriend();

        if (cb != null)
        {
            // cb中でSetupMissionが呼ばれた時NULLになってしまうので、先に処理
            var tmp = cb;
            cb = null;
            tmp();
        }
        yield break;
    }

    /// <summary>
    /// Coroutine. Order: capture a fade when a mission exists, wait for QuestMng, fade in, choose
    /// the next scene mode, notify Lua of the mission end and disable the Lua battle module, then
    /// cb if it is not null.
    /// </summary>
    public static System.Collections.IEnumerator EndMission(System.Action cb)
    {
        // 終了時、フェードさせていないとなぜか表示されたままになる件対応
        if(SingletonMonoBehaviour<nguiMng>.instance.missionEntity != null)
        {
            SingletonMonoBehaviour<nguiMng>.instance.FadeCapture();
        }

        // Questが終わるまで待つ
        // フィールドミッション終了後、menu用のDungeonが存在するため、ダンジョンシーンが終わるまで待つの意味がないため、Questのみ
        while (SingletonMonoBehaviour<QuestMng>.instance.IsWorking())
        {
            yield return null;
        }
        // 戦闘終了時、下で画面付かないようにとりあえず先にフェードイン
        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(0.375f);

        // Case table: missionEntity null gives Map. A non-dungeon type gives Map. Dungeon type
        // with an empty objId or one missing from dbObjMap gives Map. Dungeon in multiplayer gives
        // Party, and dungeonOpen true keeps Map from being set. Dungeon in single play gives Map
        // only when Disp.Dungeon returns false.
        var dungeonOpen = false;
        if (SingletonMonoBehaviour<nguiMng>.instance.missionEntity == null)
        {
            // 何もしない
        }
        else if (SingletonMonoBehaviour<nguiMng>.instance.missionEntity.type == eMISSION_TYPE.DUNGEON)
        {
            // ダンジョンから来ていた時は、ダンジョンを開く
            // 一応、objMapがあるか見て、存在しないobjIdなら開かないように
            var objId = SingletonMonoBehaviour<nguiMng>.instance.missionObjID;
            if (!string.IsNullOrEmpty(objId))
            {
                var map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objId);
                if (map != null)
                {
                    if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                    {
                        Earth.UI.SceneMode = eUISceneMode.Party;
                        dungeonOpen = true; // ダンジョンを開かない対策
                    }
                    else
                    {
                        // dungeonOpen takes the return value of Disp.Dungeon. False falls through
                        // to the Map assignment below.
                        dungeonOpen = Earth.DungeonUI.Disp.Dungeon(objId, map.labelid, false);
                    }
                }
            }
        }

        // ダンジョンから来ていない時は、マップに戻る
        if (dungeonOpen == false)
        {
            Earth.UI.SceneMode = eUISceneMode.Map;
        }

        // Sent in every case, after the scene mode has been chosen.
        Earth.LuaEvent.Battle.SendMissionEnd();
        Earth.Battle.LuaEvent.Module.Disable();

        if (cb != null)
        {
            cb();
        }
    }

    #endregion Mission

    #region BattleUI

    /// <summary>
    /// Same as the three-argument overload with no continue data. isMission is accepted by both
    /// overloads but not read in the shown body.
    /// </summary>
    public static void CreateWindowUI(int partyNum, bool isMission)
    {
        CreateWindowUI(partyNum, isMission, null);
    }

    public static void CreateWindowUI(int partyNum, bool isMission, Earth.Battle.WindowUIContinueData continueData)
    {
        // partyNum and continueData are assigned before StartScene, so the scene starts with them
        // already set. continueData may be null.
        var battleWindow = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattleWindow>();
        battleWindow.partyNum = partyNum;
        battleWindow.continueData = continueData;
        battleWindow.StartScene();
    }

    #region WindowUI
    /// <summary>
    /// The single lookup behind nearly every method below. logError defaults to true; callers that
    /// tolerate a missing window pass false.
    /// </summary>
    public static bool GetWindowUI(int partyNum, out euiBattleWindow windowUI, bool logError = true)
    {
        return Earth.BattleUI.Window.Get(partyNum, out windowUI, logError);
    }

    /// <summary>
    /// タブ表示のリザルト画面を表示。
    /// Retire() からのみコールする。
    /// </summary>
    /// <param name="partyNum"></param>
    public static void SetResultMode(int partyNum)
    {
        euiBattleWindow windowUI;
        // SetResultMode is applied before UnloadForResult. Nothing happens, apart from the
        // lookup's log, when the window is missing.
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            windowUI.SetResultMode();
            windowUI.UnloadForResult();
        }
    }
    #endregion WindowUI

    #region ProgressBarUI
    public static void CreateProgressBar(int partyNum, string filename)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // The progress bar is created from filename inside the window. GetProgressBar then
            // reads it through windowUI.progressBar.
            windowUI.CreateProgressBar(filename);
        }
    }

    /// <summary>
    /// Returns true only when both the window and its progressBar exist. On false, barUI is always
    /// null, so callers can rely on the out value.
    /// </summary>
    private static bool GetProgressBar(int partyNum, out euiProgressBar barUI, bool dispError = true)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, dispError))
        {
            barUI = windowUI.progressBar;
            if (barUI != null)
            {
                return true;
            }
        }
        barUI = null;
        return false;
    }

    public static euiProgressBarIcon AddIconUI(int partyNum, float time, SubScene.eKind kind, entityProgressDetails entity)
    {
        euiProgressBar barUI;
        if(GetProgressBar(partyNum, out barUI, true))
        {
            // Returns the icon from SetIcon. The method returns null when either the window or its
            // progress bar is missing.
            return barUI.SetIcon(time, kind, entity);
        }
        return null;
    }

    public static void SlideOutProgressBar(int partyNum)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Slide-out and slide-in go directly to the window and do not check that a progress
            // bar exists.
            windowUI.SlideOutProgressBar();
        }
    }

    public static void SlideInProgressBar(int partyNum)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            windowUI.SlideInProgressBar();
        }
    }

    #endregion ProgressBarUI

    #region ItemUI
    public static void AddItemReport(int partyNum, string itemId)
    {
        // A null or empty itemId produces no report. Otherwise the id fills insert slot 1 under
        // key "object" as a label id in the ITEM_GET message, and the report goes to
        // Earth.UI.AddReport for partyNum.
        if (!string.IsNullOrEmpty(itemId))
        {
            var entity = new entityReport();
            entity.partynum = partyNum;
            entity.msgid = "ITEM_GET";
            entity.SetInsertMsg(1, "object", itemId, eMsgKind.LABEL_ID);
            Earth.UI.AddReport(entity);
        }
    }

    public static void CreateBaggageItemUI(entityProgress progress)
    {
        euiBattleWindow windowUI;
        // The party comes from progress.partynum rather than a separate argument, so progress must
        // not be null.
        if (GetWindowUI(progress.partynum, out windowUI, true))
        {
            windowUI.CreateItemUI(progress);
        }
    }

    // 所持数を無限にする
    public static bool DebugBattleItemInfinity
    {
        // Reads and writes a static on euiBattleItem, so the flag is shared by every party number
        // and window.
        get { return euiBattleItem.DebugBattleItemInfinity; }
        set { euiBattleItem.DebugBattleItemInfinity = value; }
    }

    public static infoItem[] GetInfoItem(int partyNum)
    {
        euiBattleWindow windowUI;
        // Returns null when the window or its itemUI is missing. Otherwise it returns
        // GetItemInfo's array; ComebackNoUseItem skips null entries in that array.
        if (GetWindowUI(partyNum, out windowUI, true) && windowUI.itemUI != null)
        {
            return windowUI.itemUI.GetItemInfo();
        }
        return null;
    }

    public static void ComebackNoUseItem(int partyNum)
    {
        // For each non-null entry, item.num of item.mItem.id is added back to the user's inventory
        // through dbUser.AddItem. Calling this twice adds the counts twice. Nothing happens when
        // GetInfoItem returns null.
        var infoItemArray = GetInfoItem(partyNum);
        if (infoItemArray != null)
        {
            foreach (var item in infoItemArray)
            {
                if (item != null)
                {
                    SingletonMonoBehaviour<dbUser>.instance.AddItem( item.mItem.id, item.num);
                }
            }
        }
    }
    #endregion ItemUI

    #region SkillUI

    // skillId, SkillLevel, userIndex, targetIndex
    public delegate void CallBackOnTouchSkillButton(string skillId, int level, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex);

    // skillOrbId, userIndex, targetIndex
    public delegate void CallBackOnTouchSkillOrbButton(infoSkillOrb skillOrbId, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex);

    // skillOrbId, userIndex
    public delegate void CallBackOnMoveCenterSkillOrbButton(infoSkillOrb skillOrbId, eBATTLE_INDEX userIndex);

    // userIndex : 溜めているユーザ
    public delegate void CallBackOnSkillChargeUser(eBATTLE_INDEX userIndex);

    public static void RegisterCallBackOnItemButton(int partyNum, CallBackOnTouchSkillButton callback)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // The callback goes into onTouchSkillButton and replaces any earlier one. When the
            // window does not exist yet, the registration is dropped, so it has to follow
            // CreateWindowUI.
            windowUI.onTouchSkillButton = callback;
        }
    }

    public static void RegisterCallBackOnSkillOrbButton(int partyNum, CallBackOnTouchSkillOrbButton callback)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Replaces any earlier onTouchSkillOrbButton callback and is dropped when the window
            // is missing.
            windowUI.onTouchSkillOrbButton = callback;
        }
    }

    public static void RegisterCallBackOnMoveCenterSkillButton(int partyNum, CallBackOnMoveCenterSkillOrbButton callback)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Replaces any earlier onMoveCenterSkillOrbButton callback and is dropped when the
            // window is missing.
            windowUI.onMoveCenterSkillOrbButton = callback;
        }
    }

    public static void RegisterCallBackOnSkillChargeUser(int partyNum, CallBackOnSkillChargeUser callback)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Replaces any earlier onSkillChargeUser callback and is dropped when the window is
            // missing.
            windowUI.onSkillChargeUser = callback;
        }
    }

    public delegate int CallBackOnUseEnemySpecialSkill(string skillId, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex); // return : 消費プレイヤースキル

    /// <summary>敵特殊技を使った時のコールバックを登録</summary>
    /// <param name="partyNum"></param>
    /// <param name="callback"></param>
    public static void RegisterCallBackOnUseEnemySpecialSkill(int partyNum, CallBackOnUseEnemySpecialSkill callback)
    {
        euiBattleEnemyStatus enemyUI;
        // Unlike the registrations above, this lookup passes false, so a missing window or enemy
        // status UI drops the callback without a log.
        if (GetEnemyStatusUI(partyNum, out enemyUI, false))
        {
            enemyUI.OnUseEnemySkill = callback;
        }
    }

    /// <summary>
    /// スキルボタンが選択出来るか設定
    /// スキルボタン、フレンドスキル、小竜姫、ラピがタッチ操作出来るかを設定
    /// </summary>
    /// <param name="partyNum"></param>
    /// <param name="canTouch"></param>
    public static void CanTouchSkillButton(int partyNum, bool canTouch)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // OnBattleStart calls this with true and OnBattleEnd with false.
            windowUI.CanTouchSkillButton(canTouch);
        }
    }

    /// <summary>
    /// スキルゲージのためが出来るか設定
    /// </summary>
    /// <param name="partyNum"></param>
    /// <param name="canCharge"></param>
    public static void CanChargeSkillButton(int partyNum, bool canCharge)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // OnBattleStart enables charging through this and OnBattleEnd disables it.
            windowUI.CanChargeSkillButton(canCharge);
        }
    }

    /// <summary>
    /// スキルの選択をキャンセル
    /// UI上の強制的なスキルキャンセル
    /// </summary>
    /// <param name="partyNum"></param>
    public static void OnCancelSkill(int partyNum)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // OnBattleEnd calls this after hiding the target cursor and enemy status, so a pending
            // skill selection does not outlive the battle.
            windowUI.OnCancelSkill();
        }
    }
    /// <summary>
    /// スキル発動。
    /// skillId を指定する事で Trigger Skill も発動可能
    /// リザルトを受け取らない発生用の API
    /// （基本的に使わないはず）
    /// </summary>
    /// <param name="partyNum"></param>
    /// <param name="userIndex"></param>
    /// <param name="targetIndex"></param>
    /// <param name="skillId"></param>
    public static void OnUseSkill(int partyNum, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex, string skillId)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Forwards the string skill id overload. The window method chosen by the argument type
            // handles the skill.
            windowUI.OnUseSkill(userIndex, targetIndex, skillId);
        }
    }

    /// <summary>
    /// スキル発動
    /// オーブに紐づいているリザルトを返す場合のみ動作。
    /// 現状はめくったキッチンスキル、フレンドキッチンスキルのみ。
    /// 使う時は上期間に即した処理を追加すること。
    /// （基本的に使わないはず）
    /// </summary>
    /// <param name="partyNum"></param>
    /// <param name="userIndex"></param>
    /// <param name="targetIndex"></param>
    /// <param name="orbId"></param>
    public static void OnUseSkill(int partyNum, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex, infoSkillOrb orbId)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Forwards the infoSkillOrb overload of the window's OnUseSkill.
            windowUI.OnUseSkill(userIndex, targetIndex, orbId);
        }
    }

    /// <summary>
    /// スキルゲージを強制的にMAXにする
    /// 装備エフェクトによるMAX化などで使われる
    /// 
    /// <para>skillId は obsolete</para>
    /// </summary>
    /// <param name="partyNum"></param>
    /// <param name="index">省略時は全キャラのスキルゲージをMAXにする</param>
    /// <param name="skillId">下記メソッド参照</param>
    [System.Obsolete("use ForceChargeSkill (int partyNum, eBATTLE_INDEX index = eBATTLE_INDEX.NONE, long orbId = 0)")]
    public static void ForceChargeSkill(int partyNum, eBATTLE_INDEX index = eBATTLE_INDEX.NONE, string skillId = null)
    {
        euiBattleWindow windowUI;
        // logError is false here and in the orb overload below, so a missing window is silent.
        // index NONE is forwarded unchanged when omitted.
        if (GetWindowUI(partyNum, out windowUI, false))
        {
            windowUI.ForceChargeSkill(index, skillId);
        }
    }

    /// <summary>
    /// スキルゲージを強制的にMAXにする
    /// 装備エフェクトによるMAX化などで使われる
    /// </summary>
    /// <param name="partyNum"></param>
    /// <param name="index">省略時は全キャラのスキルゲージをMAXにする</param>
    /// <param name="orbId"></param>
    public static void ForceChargeSkill(int partyNum, eBATTLE_INDEX index = eBATTLE_INDEX.NONE, long orbId = 0)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, false))
        {
            // orbId 0 is the default and is forwarded as given, together with index.
            windowUI.ForceChargeSkill(index, orbId);
        }
    }
    #endregion SkillUI

    #region StatusUI
    public delegate void CallBackOnRetire(bool isRetire);
    public static void RegisterCallBackOnRetire(int partyNum, CallBackOnRetire onRetireCallkback)
    {
        euiBattleWindow windowUI;
        // logError is false, so a retire callback registered before the window exists is dropped
        // silently. It replaces any earlier onRetireCallback.
        if (GetWindowUI(partyNum, out windowUI, false))
        {
            windowUI.onRetireCallback = onRetireCallkback;
        }
    }

    #endregion StatusUI

    #region EffectUI
    /// <summary>
    /// Same contract as GetProgressBar: true only when the window's effectUI is not null, with
    /// effectUI null on false. dispError is passed on as the lookup's log flag.
    /// </summary>
    private static bool GetEffectUI(int partyNum, out euiBattleEffect effectUI, bool dispError = true)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, dispError))
        {
            effectUI = windowUI.effectUI;
            if (effectUI != null)
            {
                return true;
            }
        }
        effectUI = null;
        return false;
    }
    /// <summary>
    /// Returns battlePos unchanged when no window exists, so effects would then be drawn at the raw
    /// battle coordinates.
    /// </summary>
    private static UnityEngine.Vector3 BattlePosToScreenPos(int partyNum, UnityEngine.Vector3 battlePos)
    {
        euiBattleWindow windowUI;
        if(GetWindowUI(partyNum, out windowUI, false))
        {
            return windowUI.BattlePosToScreenPos(battlePos);
        }
        return battlePos;
    }
    public static void ShakeCharaInfo(int partyNum, eBATTLE_INDEX index)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // DamageEffect and DamageEffect2 also use this shake for positive damage.
            windowUI.ShakeCharaInfo(index);
        }
    }
    /// <summary>
    /// Pauses the effect UI and disables tap targeting. Every component under the window's
    /// transform receives OnBattleEffectPause(true); with DontRequireReceiver, objects without that
    /// method are skipped without error. The two lookups are independent, so the window part still
    /// runs when effectUI is missing.
    /// </summary>
    public static void PauseEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.Pause();
        }

        euiBattleWindow wnd;
        if (GetWindowUI(partyNum, out wnd))
        {
            wnd.tapTargetLogic.enabled = false;
            wnd.trans.BroadcastMessage("OnBattleEffectPause", true, UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
    }
    /// <summary>
    /// Mirror of PauseEffect with false. tapTargetLogic is set to enabled even if it had been
    /// disabled for some other reason before the pause.
    /// </summary>
    public static void ResumeEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.Resume();
        }

        euiBattleWindow wnd;
        if (GetWindowUI(partyNum, out wnd))
        {
            wnd.tapTargetLogic.enabled = true;
            wnd.trans.BroadcastMessage("OnBattleEffectPause", false, UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
    }
    public static void SetEffectSpeed(int partyNum, float speed)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            // speed is forwarded unchanged to the effect UI.
            eff.SetSpeed(speed);
        }   
    }
    /// <summary>
    /// The damage number is drawn at the window's screen position for worldPosition. The character
    /// info shakes only for positive damage, so 0 or a negative value shows a number without a
    /// shake. Both happen only when the effect UI exists.
    /// </summary>
    public static void DamageEffect(int partyNum, int damage, UnityEngine.Vector3 worldPosition, eBATTLE_INDEX index)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            if (eff != null)
            {
                eff.StartDamageEffect(damage, BattlePosToScreenPos(partyNum, worldPosition));
            }
            
            if(0 < damage)
            {
                ShakeCharaInfo(partyNum, index);
            }
        }
    }
    public static void DamageEffect(int partyNum, int damage, UnityEngine.Transform trans, eBATTLE_INDEX index)
    {
        // trans.position is read once at call time, and trans must not be null. The other
        // Transform overloads below do the same.
        DamageEffect(partyNum, damage, trans.position, index);
    }
    /// <summary>
    /// type is a raw int effect kind. For a player index, type 1 or 2 becomes 4 before drawing.
    /// Example: type 2 on a player draws as 4, type 2 on a non-player stays 2, and type 3 passes
    /// unchanged for both. Shaking follows the same positive-damage rule as DamageEffect.
    /// </summary>
    public static void DamageEffect2(int partyNum ,int damage, int type, UnityEngine.Vector3 worldPosition, eBATTLE_INDEX index)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            if (eff != null)
            {
                if (Earth.Battle.Index.IsPlayer(index))
                {
                    if (type == 2 || type == 1)
                    {
                        type = 4;
                    }
                }
                eff.StartDamageEffect2(damage , type, BattlePosToScreenPos(partyNum, worldPosition));
            }
            
            if (0 < damage)
            {
                ShakeCharaInfo(partyNum, index);
            }
        }   
    }
    public static void DamageEffect2(int partyNum, int damage, int type, UnityEngine.Transform trans, eBATTLE_INDEX index)
    {
        DamageEffect2(partyNum, damage, type, trans.position, index);
    }
    public static void NormalDamageEffect(int partyNum, int damage, UnityEngine.Vector3 pos, eBATTLE_INDEX index)
    {
        // The Normal, Weak, Critical and Guard wrappers all pass a DamageEffectType value cast to
        // int through DamageEffect2, so the player remapping applies to them too.
        DamageEffect2(partyNum, damage, (int)Earth.Battle.DamageEffectType.NORMAL, pos, index);
    }
    public static void NormalDamageEffect(int partyNum, int damage, UnityEngine.Transform trans, eBATTLE_INDEX index)
    {
        NormalDamageEffect(partyNum, damage, trans.position, index);
    }
    public static void WeakDamageEffect(int partyNum, int damage, UnityEngine.Vector3 pos, eBATTLE_INDEX index)
    {
        DamageEffect2(partyNum, damage, (int)Earth.Battle.DamageEffectType.WEAK, pos, index);
    }
    public static void WeakDamageEffect(int partyNum, int damage, UnityEngine.Transform trans, eBATTLE_INDEX index)
    {
        WeakDamageEffect(partyNum, damage, trans.position, index);
    }
    public static void CriticalDamageEffect(int partyNum, int damage, UnityEngine.Vector3 pos,  eBATTLE_INDEX index)
    {
        DamageEffect2(partyNum, damage, (int)Earth.Battle.DamageEffectType.CRITICAL, pos, index);
    }
    public static void CriticalDamageEffect(int partyNum, int damage, UnityEngine.Transform trans,  eBATTLE_INDEX index)
    {
        CriticalDamageEffect(partyNum, damage, trans.position, index);
    }

    public static void GuardDamageEffect(int partyNum, int damage, UnityEngine.Vector3 pos,  eBATTLE_INDEX index)
    {
        DamageEffect2(partyNum, damage, (int)Earth.Battle.DamageEffectType.GUARD, pos, index);
    }
    public static void GuardDamageEffect(int partyNum, int damage, UnityEngine.Transform trans, eBATTLE_INDEX index)
    {
        GuardDamageEffect(partyNum, damage, trans.position, index);
    }

    /// <summary>
    /// comboCount and damage_rate are forwarded unchanged and the position is converted to screen
    /// space. Unlike the damage effects, nothing shakes.
    /// </summary>
    public static void ComboEffect(int partyNum, int comboCount, int damage_rate, UnityEngine.Vector3 worldPosition)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            if (eff != null)
            {
                eff.StartComboEffect(comboCount, damage_rate, BattlePosToScreenPos(partyNum, worldPosition));
            }
        }  
    }
    public static void ComboEffect(int partyNum, int comboCount, int damage_rate, UnityEngine.Transform trans)
    {
        ComboEffect(partyNum, comboCount, damage_rate, trans.position);
    }
    public static void BossAppearEffect(int partyNum, string enemyId)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            // enemyId is forwarded unchanged. No position is involved.
            eff.StartBossAppearEffect(enemyId);
        }
    }
    /// <summary>
    /// Skills that dbTriggerSkill.isItemSkill reports as item skills show no effect, and an id that
    /// dbTriggerSkill.Get cannot find shows nothing. A guard skill is drawn with the GUARD category
    /// index regardless of its own skillCategory.
    /// </summary>
    public static void TriggerSkillEffect(int partyNum, string skillId, UnityEngine.Vector3 worldPosition)
    {
        if (!dbTriggerSkill.isItemSkill(skillId))
        {
            euiBattleEffect eff;
            if (GetEffectUI(partyNum, out eff))
            {
                var trigerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
                if (trigerSkill != null)
                {
                    var type = 0;
                    if (trigerSkill.IsGuardSkill())
                    {
                        type = Earth.Battle.SkillCategory.ToIndex(eBATTLE_SKILL_CATEGORY.GUARD);
                    }
                    else
                    {
                        type = Earth.Battle.SkillCategory.ToIndex(trigerSkill.skillCategory);
                    }
                    eff.StartTriggerSkillEffect(skillId, type, BattlePosToScreenPos(partyNum, worldPosition));
                }
            }
        }
    }
    public static void TriggerSkillEffect(int partyNum, string skillId, UnityEngine.Transform trans)
    {
        TriggerSkillEffect(partyNum, skillId, trans.position);
    }

    public static void CriticalHitEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            // Without a position, the effect UI's own default placement is used. The overloads
            // below convert a world position first.
            eff.StartCriticalHitEffect();
        }
    }
    public static void CriticalHitEffect(int partyNum, UnityEngine.Vector3 worldPosition)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.StartCriticalHitEffect(BattlePosToScreenPos(partyNum, worldPosition));
        }
    }
    public static void CriticalHitEffect(int partyNum, UnityEngine.Transform trans)
    {
        CriticalHitEffect(partyNum, trans.position);
    }
    public static void SkillFinishEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.StartSkillFinishEffect();
        }
    }

    /// <summary>
    /// Goes through Earth.BattleUI.Effect instead of the window's effect UI, so GetEffectUI is not
    /// consulted here. The same applies to SpeedClearTargetTurn.
    /// </summary>
    public static void SpeedClearEffect(int partyNum, int turnCount)
    {
        Earth.BattleUI.Effect.SpeedClear(partyNum, turnCount);
    }

    public static void SpeedClearTargetTurn(int partyNum, int turnCount)
    {
        Earth.BattleUI.Effect.SpeedClearTargetTurn(partyNum, turnCount);
    }

    public static void MissEffect(int partyNum, UnityEngine.Transform trans)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            // Both MissEffect overloads convert the position through BattlePosToScreenPos before
            // drawing.
            eff.StartMissEffect(BattlePosToScreenPos(partyNum, trans.position));
        }
    }
    public static void MissEffect(int partyNum, UnityEngine.Vector3 worldPosition)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.StartMissEffect(BattlePosToScreenPos(partyNum, worldPosition));
        }
    }
    public static void ClearEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.StartClearEffect();
        }
    }
    public static void ClearEffect(int partyNum, UnityEngine.Vector3 screenCenterOffset) 
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            // screenCenterOffset is passed as given, without conversion through
            // BattlePosToScreenPos.
            eff.StartClearEffect(screenCenterOffset);
        }
    }
    public static void EndClearEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            // The End methods stop effects started by their Start counterparts. Each does its own
            // lookup and does nothing when the effect UI is missing.
            eff.EndClearEffect();
        }
    }
    public static void GameOverEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.StartGameOverEffect();
        }
    }
    public static void EndGameOverEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.EndGameOverEffect();
        }
    }
    public static void CookStartEffect(int partyNum, string cookEffectId, float offsetX = 0.0f, int overrayCount = 0)
    {
        euiBattleEffect eff;
        // offset carries only offsetX on x. Field missions ignore both offset and overrayCount and
        // use only cookEffectId.
        UnityEngine.Vector3 offset = UnityEngine.Vector3.zero;
        offset.x = offsetX;
        if (GetEffectUI(partyNum, out eff))
        {
            // The field or dungeon choice comes from isMissionTypeField, set in
            // InitMissionOnGameStart.
            if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
            {
                eff.StartCookStartEffectOnField(cookEffectId);
            }
            else
            {
                eff.StartCookStartEffectOnDungeon(cookEffectId, offset, overrayCount);
            }
        }
    }
    public static void GogogoEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.StartGogogoEffect();
        }
    }
    public static void EndGogogoEffect(int partyNum)
    {
        euiBattleEffect eff;
        if (GetEffectUI(partyNum, out eff))
        {
            eff.EndGogogoEffect();
        }
    }

    public static void FocusEffect(int partyNum)
    {
        // The three FocusEffect overloads delegate to Earth.BattleUI.Effect.Focus: with no
        // position, with the transform's position read at call time, or with worldPos directly.
        Earth.BattleUI.Effect.Focus(partyNum);
    }

    public static void FocusEffect(int partyNum, UnityEngine.Transform trans)
    {
        Earth.BattleUI.Effect.Focus(partyNum, trans.position);
    }

    public static void FocusEffect(int partyNum, UnityEngine.Vector3 worldPos)
    {
        Earth.BattleUI.Effect.Focus(partyNum, worldPos);
    }

    public static void SkillRushDamageEffect(int partyNum , int damage)
    {
        // This method and the ones below go to Earth.BattleUI rather than the window's effect UI.
        // The charge bonus uses WindowEffect.SkillChargeBonus with percent passed unchanged.
        Earth.BattleUI.Effect.SkillRushDamage(partyNum, damage);
    }

    public static void SkillChargeTimeBonusEffect(int partyNum, int percent)
    {
        Earth.BattleUI.WindowEffect.SkillChargeBonus.Play(partyNum, percent);
    }
        
    public static void InitiativeAttackEffect(int partyNum)
    {
        Earth.BattleUI.Effect.InitiativeAttack(partyNum);
    }    

    public static void BackAttackEffect(int partyNum)
    {
        Earth.BattleUI.Effect.BackAttack(partyNum);
    }

    #endregion EffectUI

    #region EnemyStatusUI
    /// <summary>
    /// Same contract as GetEffectUI, but for the window's enemyStatusUI.
    /// </summary>
    private static bool GetEnemyStatusUI(int partyNum, out euiBattleEnemyStatus enemyStatusUI, bool dispError = true)
    {
        euiBattleWindow windowUI;
        if(GetWindowUI(partyNum, out windowUI, dispError))
        {
            enemyStatusUI = windowUI.enemyStatusUI;
            if (enemyStatusUI != null)
            {
                return true;
            }
        }
        enemyStatusUI = null;
        return false;
    }

    // Dictionary<string, object> の中身
    // id     : string
    // level  : int
    // maxhp  : int
    // hp     : int
    // status : array<string>
    public static void InitializeEnemyStatusInfos(int partyNum, System.Collections.Generic.Dictionary<eBATTLE_INDEX, System.Collections.Generic.Dictionary<string, object>> infos)
    {
        // OnBattleEnd calls this with an empty dictionary, so the enemy status UI is set up with
        // no enemies.
        euiBattleEnemyStatus eneUI;
        if (GetEnemyStatusUI(partyNum, out eneUI))
        {
            eneUI.SetupEnemyInfos(infos);
        }
    }

    public static void UpdateEnemyStatusInfos(int partyNum, System.Collections.Generic.Dictionary<eBATTLE_INDEX, System.Collections.Generic.Dictionary<string, object>> infos)
    {
        euiBattleEnemyStatus eneUI;
        // Unlike the initialise call above, this goes to UpdateEnemyStatusInfos with the same
        // dictionary shape.
        if (GetEnemyStatusUI(partyNum, out eneUI))
        {
            eneUI.UpdateEnemyStatusInfos(infos);
        }
    }    

    public static void UpdateEnemyStatus(int partyNum, eBATTLE_INDEX index)
    {
        euiBattleEnemyStatus eneUI;
        if (GetEnemyStatusUI(partyNum, out eneUI))
        {
            eneUI.UpdateStatus(index);
        }
    }
    public static void SyncEnemyHpFromWork(int partyNum, eBATTLE_INDEX index)
    {
        euiBattleEnemyStatus eneUI;
        // Both the HP sync and AddEnemyHp act on a single index. value is forwarded unchanged to
        // AddTargetHp.
        if (GetEnemyStatusUI(partyNum, out eneUI))
        {
            eneUI.SyncTargetHpFromWork(index);
        }
    }

    public static void AddEnemyHp(int partyNum, eBATTLE_INDEX index, int value)
    {
        euiBattleEnemyStatus eneUI;
        if (GetEnemyStatusUI(partyNum, out eneUI))
        {
            eneUI.AddTargetHp(index, value);
        }
    }

    public static void ShowEnemyStatusUI(int partyNum, bool isShow)
    {
        euiBattleEnemyStatus eneUI;
        if (GetEnemyStatusUI(partyNum, out eneUI))
        {
            // OnBattleStart shows the status view and OnBattleEnd hides it.
            eneUI.ShowStatusView(isShow);
        }
    }

    #endregion EnemyStatusUI

    #region TargetCursorUI
    /// <summary>
    /// Same contract as the other getters, but for the window's tapTargetLogic.
    /// </summary>
    private static bool GetTapTargetLogic(int partyNum, out BattleWindowTapTarget tapTargetLogic, bool dispError = true)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, dispError))
        {
            tapTargetLogic = windowUI.tapTargetLogic;
            if (tapTargetLogic != null)
            {
                return true;
            }
        }
        tapTargetLogic = null;
        return false;
    }

    public static void InitializeTarget(int partyNum, System.Collections.Generic.Dictionary<eBATTLE_INDEX, System.Collections.Generic.Dictionary<string, object>> infos)
    {
        euiBattleWindow windowUI;
        // CloseBattleWindow and OnBattleEnd pass SubPartyTargetInfoBuilder.None to reset the
        // cursors.
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            windowUI.InitializeTargetCursor(infos);
        }
    }

    public delegate void CallBackOnTouchTarget(int partyNum, int partyOrder, bool isSelect);
    public static void RegisterCallBackOnTouchTarget(int partyNum, CallBackOnTouchTarget callback)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Stores the callback in onTouchTarget and replaces any earlier one.
            windowUI.onTouchTarget = callback;
        }
    }

    public static void SetupTargetCursorRect(int partyNum)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            windowUI.SetupTargetCursorRect();
        }
    }

    public static void HideTargetCursor(int partyNum)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            windowUI.HideTargetCursor();
        }
    }

    public static void IgnoreTargetCursor(int partyNum, eBATTLE_INDEX index)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // The index is cast to int for the window methods, in both IgnoreTargetCursor and
            // ActiveTargetCursor.
            windowUI.IgnoreTargetCursor((int)index);
        }
    }

    public static void ActiveTargetCursor(int partyNum, eBATTLE_INDEX index)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            windowUI.ActiveTargetCursor((int)index);
        }
    }

    public static void SetEnableTargetLock(int partyNum, bool enable)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // Forwards to the window's SetEnableTapTarget. OnBattleStart, OnBattleEnd,
            // KillCharacter and ReviveCharacter all drive it.
            windowUI.SetEnableTapTarget(enable);
        }
    }

    public static void ClearTargetList(int partyNum)
    {
        euiBattleWindow windowUI;
        if(GetWindowUI(partyNum, out windowUI, true))
        {
            windowUI.ClearTargetList();
        }
    }

    #endregion TargetCursorUI

    #region StatusBonusUI
    public static void OnChangeStatus(int partyNum, workObject work, StatusAddition status)
    {
        euiBattleWindow windowUI;
        if (GetWindowUI(partyNum, out windowUI, true))
        {
            // work and status are forwarded unchanged. CloseBattleWindow clears all status changes
            // separately through ClearChangeStatusAll.
            windowUI.OnChangeStatus(work, status);
        }
    }
    #endregion StatusBonusUI

    #region Disconnect/Kill/Revive
    public static void KillCharacter(int partyNum, eBATTLE_INDEX index)
    {
        // An index whose int value is below 4 goes to the party character UI, and any other index
        // goes to the enemy status UI. For example, 2 calls Chara.Kill and 6 calls
        // EnemyStatusUI.Kill.
        if ((int)index < 4)
        {
            Earth.BattleUI.Chara.Kill(partyNum, index);
        }
        else
        {
            Earth.BattleUI.EnemyStatusUI.Kill(partyNum, index);
        }

        // Only in multiplayer, and only once no own character is alive: item UI closes, character
        // selection is cancelled, and the target cursor is hidden with tap targeting disabled.
        if (Earth.Battle.Multi.Enable && !Earth.BattleUI.Chara.IsAliveOwnChara(partyNum))
        {
            //マルチでしたいがHPゼロのとき(マルチでHPゼロはリトライ前しかないはだけど)は出さない
            Earth.BattleUI.Item.Close(partyNum, false);
            euiBattleWindow windowUI;
            if (Earth.BattleUI.Window.Get(partyNum, out windowUI, false))
            {
                windowUI.OnCancelSelectChara(null);
            }
            HideTargetCursor(partyNum);
            SetEnableTargetLock(partyNum, false);
        }
    }

    public static void ReviveCharacter(int partyNum, eBATTLE_INDEX index)
    {
        // Same index split as KillCharacter: below 4 revives a party character, otherwise an
        // enemy.
        if ((int)index < 4)
        {
            Earth.BattleUI.Chara.Revive(partyNum, index);
        }
        else
        {
            Earth.BattleUI.EnemyStatusUI.Revive(partyNum, index);
        }

        // Mirror of the multiplayer branch in KillCharacter. Item touch is re-enabled only when
        // the item UI is not open, and tap targeting is turned back on.
        if (Earth.Battle.Multi.Enable && Earth.BattleUI.Chara.IsAliveOwnChara(partyNum))
        {
            //かぶって大変な事になったので対策 #2427
            if (!Earth.BattleUI.Item.IsOpen(partyNum))
            {
                Earth.BattleUI.Item.EnableTouch(partyNum);
            }
            SetEnableTargetLock(partyNum, true);
        }
    }

    #endregion

    #endregion BattleUI

    #region dbCallBack
    // dbEvent(OnBattleStart)
    public static void InitMissionOnGameStart(int partyNum, entityDungeon entity,string objId)
    {
        // A null entity returns before any field is written, leaving the previous mission's id,
        // label, entity and field flag in place.
        if (entity == null)
        {
            return;
        }

        SingletonMonoBehaviour<nguiMng>.instance.missionObjID = objId;
        // An empty or null objId skips the dbObjMap lookup. For example, objId null leaves both
        // missionObjID and missionLabelID null while the entity is still stored.
        var objMap = !string.IsNullOrEmpty(objId) ? SingletonMonoBehaviour<dbObjMap>.instance.Get(objId) : null;
        SingletonMonoBehaviour<nguiMng>.instance.missionLabelID = objMap != null ? objMap.labelid : null; // Get() は存在しない場合でもnullに成らないため、objIdで判定
        SingletonMonoBehaviour<nguiMng>.instance.missionEntity = entity;
        // True only for FIELD missions. SetupMission and CookStartEffect read this flag.
        SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = (entity.type == eMISSION_TYPE.FIELD);
    }

    /// <summary>
    /// Re-entry guard: returns without doing anything if the InBattle state is already set, so a
    /// second start event for the same battle does not enable touch twice or clear cool times again.
    /// Setting InBattle also lets the battle items take touches (euiBattleItem.canTouch).
    /// </summary>
    public static void OnBattleStart(int partyNum)
    {
        if (Earth.Battle.LuaEvent.BattleStates.Is(Earth.Battle.LuaEvent.BattleStates.InBattle))
        {
            return;
        }
        if (Earth.Battle.LuaEvent.BattleStates.Is(Earth.Battle.LuaEvent.BattleStates.InBattle))
        {
            return;
        }
        // InBattle is set before any UI is enabled, so a repeated call during the enabling steps
        // already returns at the guard.
        Earth.Battle.LuaEvent.BattleStates.Set(Earth.Battle.LuaEvent.BattleStates.InBattle);

        // タッチを可能にする
        CanTouchSkillButton(partyNum, true);
        // Touch, charging, tap targeting, cursor rects, enemy status and HP gauge, and item touch
        // are all enabled for partyNum. Each step is skipped quietly when its UI is missing.
        CanChargeSkillButton(partyNum, true);
        SetEnableTargetLock(partyNum, true);
        SetupTargetCursorRect(partyNum);
        ShowEnemyStatusUI(partyNum, true);
        Earth.BattleUI.EnemyStatusUI.ShowHpGauge(partyNum);
        Earth.BattleUI.Item.EnableTouch(partyNum);

        // These locks stay set until OnBattleEnd or CloseBattleWindow clears them.
        Earth.BattleUI.CookInfoWindow.Lock = true;    // 説明ダイアログがアクティブならしまう
        Earth.BattleUI.CookInfo.Lock = true;          // 説明ダイアログ(小)を消す

        // キャラスキルクールタイムクリア
        Earth.BattleUI.Chara.ClearAllSkillCoolTime(partyNum);
    }


    /// <summary>
    /// The InBattle state is reset first so the next OnBattleStart can pass its guard, and once
    /// more last, after all battle UI is disabled and cleared.
    /// </summary>
    public static void OnBattleEnd(int partyNum)
    {
        Earth.Battle.LuaEvent.BattleStates.Reset(Earth.Battle.LuaEvent.BattleStates.InBattle);

        // Disables roughly what OnBattleStart enabled, and also hides the target cursor and
        // cancels any pending skill selection.
        CanTouchSkillButton(partyNum, false);
        CanChargeSkillButton(partyNum, false);
        SetEnableTargetLock(partyNum, false);
        HideTargetCursor(partyNum);
        ShowEnemyStatusUI(partyNum, false);
        OnCancelSkill(partyNum);
        // Item touch disabled here is turned back on by OnBattleStart, or by ReviveCharacter in
        // multiplayer.
        Earth.BattleUI.Item.DisableTouch(partyNum);

        Earth.BattleUI.CookInfoWindow.Lock = false;
        Earth.BattleUI.CookInfo.Lock = false;

        // A fresh empty dictionary clears enemy status, and SubPartyTargetInfoBuilder.None resets
        // the target cursors before the final reset.
        InitializeEnemyStatusInfos(partyNum, new System.Collections.Generic.Dictionary<eBATTLE_INDEX, System.Collections.Generic.Dictionary<string, object>>());
        InitializeTarget(partyNum, Earth.Battle.SubPartyTargetInfoBuilder.None);

        Earth.Battle.LuaEvent.BattleStates.Reset(Earth.Battle.LuaEvent.BattleStates.InBattle);
    }

    #endregion dbCallBack
}
